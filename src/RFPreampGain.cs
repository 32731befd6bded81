/*
 * Models an RF preamp as a two-state gain, with 0 dB on latch code 0 and 20 dB on code 1. It
 * publishes its range to the front-end capabilities container during Init when Bind found that
 * container. RFPreampGainLite skips rewriting a gain that matches the last request, unless a
 * hardware read since then showed a different value.
 */
using Agilent.Physics;

namespace HADS
{
    public class RFPreampGain : Gain
    {
        private FECapabilitiesContainer m_FrontEndCapabilitiesContainer;
        private FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;
        public RFPreampGain()
        {
            InitValueMap(0, 0, true);
            InitValueMap(20, 1, true);
            MaxValueInDB = 20;
            MinValueInDB = 0;
            StepValueInDB = 20;
        }

        #region HardwareObject Members

        public override void Bind(HardwareManager hardwareManager)
        {
            BindBaseLatches(hardwareManager);

            m_FrontEndCapabilitiesContainer = (FECapabilitiesContainer)(hardwareManager.GetHardware("FECapabilitiesContainer"));
            if (m_FrontEndCapabilitiesContainer != null)
            {
                m_FrontEndCapabilityDelegate = new FrontEndCapabilityHandler(m_FrontEndCapabilitiesContainer.AddFrontEndCapability);
            }
        }

        public override void Init()
        {
            // Sync is held only around the initial 0 dB write, and ReadLatchValue is set
            // afterward.
            Sync = true;
            CurrentValueInDB = 0;

            if (m_FrontEndCapabilityDelegate != null)
            {
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampMaxGain, MaxValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampMinGain, MinValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampStepInDB, StepValueInDB);
            }

            Sync = false;
            ReadLatchValue = true;
        }
        #endregion
    }

    public class RFPreampGainLite : RFPreampGain
    {
        protected double m_CurrentValueInDB;
        protected double m_LastRequestedValueInDB;
        public override double CurrentValueInDB
        {
            get
            {
                // Each read queries the hardware and refreshes the cached value that the setter
                // compares against.
                m_CurrentValueInDB = GetCurrentValueInDB();
                return m_CurrentValueInDB;
            }

            set
            {
                if(value != m_LastRequestedValueInDB)
                {
                    SetCurrentValueInDB(value, false);
                }
                else if (m_CurrentValueInDB != value)
                {

                    // A repeated request whose cached value no longer matches is rewritten with
                    // 0.05 ms settling, then settling is set to 600 whatever it was before.
                    // Example: set 20, a read returns 0, set 20 again, and this branch runs.
                    SettlingInMilliSecs = 0.05;
                    SetCurrentValueInDB(value, false);
                    SettlingInMilliSecs = 600;
                }
                m_CurrentValueInDB = value;
                m_LastRequestedValueInDB = value;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
        }

        public override void Init()
        {
            // NaN never equals a number, so the first request after Init always takes the full
            // path.
            m_LastRequestedValueInDB = double.NaN;
            base.Init();
        }
    }
}
