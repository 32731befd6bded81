using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Upper Frequency Band preamp with a single 20 dB gain step and no EEPROM cal data
    /// </summary>
    public class UWPreampGainLite : UWPreampGain
    {
        /// <summary>
        /// The fields below shadow the base class's private capability fields, since those are not
        /// reachable from here.
        /// </summary>
        protected double m_CurrentValueInDB;
        protected double m_LastRequestedValueInDB;
        private FECapabilitiesContainer m_FECapabilitiesContainer;
        private FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;

        /// <summary>
       /// Initialize class data
       /// Sets the default value for the Preamp Gain
       /// </summary>
        public UWPreampGainLite()
            : base()
        {
            // Drops the 35 dB mapping added by the base constructor before the 20 dB map is set
            // up.
            this.m_ValueMap.Clear();

            this.InitValueMap(0.0, 0, true);
            this.InitValueMap(20.0, 1, true);

            MaxValueInDB = 20.0;
            MinValueInDB = 0.0;
            StepValueInDB = 20.0;
        }

        public override double CurrentValueInDB
        {
            // The getter also caches the value it reads.
            get { return m_CurrentValueInDB = base.CurrentValueInDB; }

            set
            {
                // A new request, differing from the last value requested, passes straight through
                // with the current settling time.
                if (value != m_LastRequestedValueInDB)
                {
                    base.CurrentValueInDB = value;
                }

                else if (m_sync || this.CurrentValueInDB != value)
                {
                    this.SettlingInMilliSecs = .05;
                    base.CurrentValueInDB = value;
                    this.SettlingInMilliSecs = 600.0;
                }
                m_CurrentValueInDB = value;
                m_LastRequestedValueInDB = value;
            }
        }

        /// <summary>
        /// Binds the base latches and the front end capability container
        /// </summary>
        /// <param name="hwMgr">Parent hardware collection <see cref="HADS.HardwareManager"/></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Only base latches are bound; this preamp has no EEPROM latches, so the inherited
            // EEPROM latch fields are never bound here.
            this.BindBaseLatches(hwMgr);
            m_FECapabilitiesContainer = (FECapabilitiesContainer)hwMgr.GetHardware("FECapabilitiesContainer");
            if (m_FECapabilitiesContainer != null)
                m_FrontEndCapabilityDelegate = m_FECapabilitiesContainer.AddFrontEndCapability;
        }

        /// <summary>
        /// Forces the initial gain setting to hardware and reports the preamp capabilities to the front end.
        /// </summary>
        public override void Init()
        {
            // Sync makes the initial 0 dB write reach the hardware even if the cached value
            // matches.
            m_sync = true;
            CurrentValueInDB = 0.0;
            if (m_FrontEndCapabilityDelegate != null)
            {
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMaxGain, MaxValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMinGain, MinValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampStepInDB, StepValueInDB);
            }

            m_sync = false;
            ReadLatchValue = true; //This is because the pre-amp state may have been lost during log mode.
        }

        /// <summary>
        /// This preamp has no cal data to write; does nothing.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
        }

        /// <summary>
        /// This preamp has no cal data to read; does nothing.
        /// </summary>
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
        }
    }
}
