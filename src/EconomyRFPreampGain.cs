using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.HardwareLogicalManagement;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Base class for Preamps in the frequency range 9kHz to 50MHz
    /// support: 2001 Rev.C and Q
    /// support: 2003 Rev.B and Q
    /// </summary>
    public class EconomyRFPreampGain : DoubleSwitchPreampGain
    {
        /// <summary>
        /// Config 2 (high switch on) enables the preamp and config 1 (low switch on) disables it,
        /// mapped to 20 dB and 0 dB.
        /// </summary>
        private static uint EnablePALatchValue = 0x02;    //latch via: nA9331, 69, Bit1(old value)
        private static uint DisablePALatchValue = 0x01;  //latch via: nA9331, 69, Bit1(old value)
        private FECapabilitiesContainer m_FECapabilitiesContainer;
        private FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;

        /// <summary>
        /// Initialize class data
        /// Sets the default value for the Preamp Gain
        /// </summary>
        public EconomyRFPreampGain()
            : base()
        {
            this.InitValueMap(0.0, (int)DisablePALatchValue, true);
            this.InitValueMap(20.0, (int)EnablePALatchValue, true);

            MaxValueInDB = 20.0;
            MinValueInDB = 0.0;
            StepValueInDB = 20.0;
        }

        public override void Bind(HardwareManager hdwMgr)
        {
            base.Bind(hdwMgr);
            // The container is needed by Init to report RF preamp limits; if it is missing Init
            // skips that report.
            m_FECapabilitiesContainer = (FECapabilitiesContainer)hdwMgr.GetHardware("FECapabilitiesContainer");

            if (m_FECapabilitiesContainer != null)
                m_FrontEndCapabilityDelegate = m_FECapabilitiesContainer.AddFrontEndCapability;
        }

        /// <summary>
        /// Forces the initial gain setting to hardware and reports the preamp capabilities to the front end.
        /// </summary>
        public override void Init()
        {
            // Sync makes Init force the 0 dB state to the hardware.
            m_sync = true;

            CurrentValueInDB = 0.0;

            if (m_FrontEndCapabilityDelegate != null)
            {
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampMaxGain, MaxValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampMinGain, MinValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampStepInDB, StepValueInDB);
            }

            m_sync = false;

            ReadLatchValue = true; //This is because the pre-amp state may have been lost during log mode.
        }
    }
}
