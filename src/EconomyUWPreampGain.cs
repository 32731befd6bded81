/*
 * A two-state microwave preamp gain of 0 or 20 dB, where each state is one latch code: the disable
 * code for 0 dB and the enable code for 20 dB. The codes are mapped in Bind rather than the
 * constructor. So values set by a subclass constructor, or through the properties before Bind, are
 * the ones used. Init writes 0 dB and publishes the gain range to the front-end capabilities
 * container when one exists.
 */
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class EconomyUWPreampGain : DoubleSwitchPreampGain
    {
        protected FECapabilitiesContainer m_FECapabilitiesContainer;
        protected FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;

        protected uint m_EnablePALatchValue;
        protected uint m_DisablePALatchValue;

        public EconomyUWPreampGain()
        {
            m_EnablePALatchValue = 3;
            m_DisablePALatchValue = 0;

            MaxValueInDB = 20;
            MinValueInDB = 0;
            StepValueInDB = 20;
        }

        public virtual uint EnablePALatchValue
        {
            get { return m_EnablePALatchValue; }
            set { m_EnablePALatchValue = value; }
        }

        public virtual uint DisablePALatchValue
        {
            get { return m_DisablePALatchValue; }
            set { m_DisablePALatchValue = value; }
        }

        public override void Bind(HardwareManager hdwMgr)
        {
            // Example with the default codes: 0 dB maps to code 0, and 20 dB maps to code 3.
            InitValueMap(0, (int)m_DisablePALatchValue, true);
            InitValueMap(20, (int)m_EnablePALatchValue, true);
            // The limits were set before the map held their codes, so their codes are set here.
            m_MinLatchSetting = (int)m_DisablePALatchValue;
            m_MaxLatchSetting = (int)m_EnablePALatchValue;
            
            base.Bind(hdwMgr);

            m_FECapabilitiesContainer = (FECapabilitiesContainer)(hdwMgr.GetHardware("FECapabilitiesContainer"));
            if (m_FECapabilitiesContainer != null)
            {
                m_FrontEndCapabilityDelegate = new FrontEndCapabilityHandler(m_FECapabilitiesContainer.AddFrontEndCapability);
            }
        }

        public override void Init()
        {
            // The initial 0 dB write is made with m_sync set, and ReadLatchValue is turned on only
            // after it.
            m_sync = true;
            CurrentValueInDB = 0;

            if (m_FrontEndCapabilityDelegate != null)
            {
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMaxGain, MaxValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMinGain, MinValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampStepInDB, StepValueInDB);
            }

            m_sync = false;
            ReadLatchValue = true;
        }

        #region Backward Compatibility
        /// <summary>
        /// These overrides do nothing, so cal file reads and writes through them have no effect on
        /// this gain.
        /// </summary>
        public override void WriteCalFile(int calFileNumber, System.Data.DataTable calFile)
        { }
        public override void WriteCalFile(int calFileNumber, BasicCalFile calFile)
        { }
        public override void ReadCalFile(int calFileNumber, System.Data.DataTable calFile)
        { }
        public override void ReadCalFile(int calFileNumber, BasicCalFile calFile)
        { }
        #endregion
    }
}
