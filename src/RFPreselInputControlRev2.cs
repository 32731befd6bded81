using System.Runtime.InteropServices;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.Interfaces10;

namespace HADS
{
    /// <summary>
    /// This class provides an interface for configuring RevA Preselector Overload hardware.
    /// </summary>
    public class RFPreselInputControlRev2 : RFPreselInputControl
    {

        #region Local enums and variables

        /// <summary>
        /// Bit masks for the Rev2 interrupt status register.
        /// </summary>
        enum OverloadStatusBitsRegisterRev2
        {
            ConductedOverloadINT = 0x0002,
            RadiatedOverloadINT = 0x0004,
            BypassSWErrorINT = 0x0008,
            RF2SWErrorINT = 0x0010
        };

        private Dac12Bit m_conductedOverloadDacLatch = null;
        private Dac12Bit m_radiatedOverloadDacLatch = null;
        public Latch RFPreselINBHopRamModeSelectLatch = null;
        private BasicSwitch m_preampAllSwitch = null;

        protected bool m_rfPreselPreampState;
        protected bool m_rfPreselFilterHopRamMode;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public RFPreselInputControlRev2() { }

        #region RF Input Preselector Config & Overload

        /// <summary>
        /// Gets or sets the Radiated Overload threshold as a DAC value.
        /// </summary>
        public override int RadiatedOverloadThreshold
        {
            get
            {
                return m_RadOvdDac;
            }

            set
            {
                if (null != m_radiatedOverloadDacLatch)
                {
                    //In Rev2.0 of the RFPreselInput Board, the INT signal is active low. To ensure that we catch the condition
                    //at which the preselector overload changes to overload from non-overload, we need to clear the status before
                    //setting the new DAC value.
                    InterruptStatusClear();

                    m_radiatedOverloadDacLatch.CurrentDacValue = value;
                    m_RadOvdDac = value;
                }                
            }
        }

        /// <summary>
        /// Gets or sets the Conducted Overload threshold as a DAC value.
        /// </summary>
        public override int ConductedOverloadThreshold
        {
            get
            {
                return m_CondOvdDac;
            }

            set
            {
                if (null != m_conductedOverloadDacLatch)
                {
                    //In Rev2.0 of the RFPreselInput Board, the INT signal is active low. To ensure that we catch the condition
                    //at which the preselector overload changes to overload from non-overload, we need to clear the status before
                    //setting the new DAC value.
                    InterruptStatusClear();

                    m_conductedOverloadDacLatch.CurrentDacValue = value;
                    m_CondOvdDac = value;
                }
            }
        }

         /// <summary>
        /// Gets or sets the Preselector Hop Ram Mode for adcamp Block. 
        /// This method can be used to enable/disable Hop Ram Mode
        /// for adcamp Block.
        /// </summary>
        public bool RFPreselFilterHopRamMode
        {
            get
            {
                return m_rfPreselFilterHopRamMode;
            }
            set
            {
                //Write to HW is done when a new valid hop ram description is applied
                if ((m_rfPreselFilterHopRamMode != value) || m_sync)
                {
                    if (null != RFPreselINBHopRamModeSelectLatch)
                    {
                        m_rfPreselFilterHopRamMode = value;

                        RFPreselINBHopRamModeSelectLatch.Set((true == value) ? 1 : 0);
                    }
                }
            }

        }

        /// <summary>
        /// Gets or sets the Preselector Preamp state. This method can be used to enable/disable the preselector preamp.
        /// </summary>
        public override bool RFPreselPreampState
        {
            get
            {
                return m_rfPreselPreampState;
            }
            set
            {
                if ((m_rfPreselPreampState != value) || m_sync)
                {
                    m_rfPreselPreampState = value;

                    // The cached state is updated even when the switch is missing. In that case
                    // only the delay runs, and the preamp latches are not written.
                    if (null != m_preampAllSwitch)
                    {
                        if (m_rfPreselPreampState)
                        {
                            //Configuration Mode: Conducted: Bypass, Radiated Preamp 
                            m_preampAllSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            this.CondPreampLatch.Set(1);
                            this.RadPreampLatch.Set(1);
                        }
                        else
                        {
                            m_preampAllSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            this.CondPreampLatch.Set(0);
                            this.RadPreampLatch.Set(0);
                        }
                    }
                    // The 20 ms settle runs on every state change or forced sync, with or without
                    // the switch.
                    SystemTimer.Tarry(0.02);
                }
            }
        }
        #endregion

        #region Logical HW interface

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            RFPreselINBHopRamModeSelectLatch.Bind(hwMgr);
            m_conductedOverloadDacLatch = hwMgr.GetHardware("ConductedOverloadDacLatch") as Dac12Bit;
            m_radiatedOverloadDacLatch = hwMgr.GetHardware("RadiatedOverloadDacLatch") as Dac12Bit;
            m_preampAllSwitch = hwMgr.GetHardware("INBPreampAllSwitch") as BasicSwitch;
        }

        public override void Init()
        {
            // Three error flags: [0] overload, [1] bypass switch error, [2] RF2 switch error, as
            // set in QueryRFPreselOverloadStatus.
            m_InterruptErrorRegister = new bool[3];
            m_PreviousInterruptErrorRegister = new bool[3];

            // m_sync forces the preamp setter to write hardware. Hop RAM mode is only reset in the
            // cache here, not written to the latch.
            m_sync = true;

            //Disable the preselector RAM Mode.
            m_rfPreselFilterHopRamMode = false;

            //Disable the preselector preamp.
            this.RFPreselPreampState = false;

            //Turn off the DDS by first turning it on and then off.
            DDSPowerOn = true;
            // The DDS is turned on and then off so that the off state is actually written,
            // whatever the cached value was.
            DDSPowerOn = false;

            DisableInterrupts();
            // Sync is cleared unconditionally rather than restored to its earlier value.
            m_sync = false;
        }

        public override void QueryRFPreselOverloadStatus()
        {
            uint status = InterruptStatusRegister;
            if (((uint)(OverloadStatusBitsRegisterRev2.ConductedOverloadINT) & status) > 0 ||
                ((uint)(OverloadStatusBitsRegisterRev2.RadiatedOverloadINT) & status) > 0)
            {
                m_InterruptErrorRegister[0] = true;
                RFPreselectorOverloaded = true;
            }
            else
            {
                RFPreselectorOverloaded = false;
            }

            // Switch error flags only latch true here. They are never cleared by this method.
            if (((uint)(OverloadStatusBitsRegisterRev2.BypassSWErrorINT) & status) > 0) m_InterruptErrorRegister[1] = true;
            if (((uint)(OverloadStatusBitsRegisterRev2.RF2SWErrorINT) & status) > 0) m_InterruptErrorRegister[2] = true;
        }

        #endregion
    }
}
