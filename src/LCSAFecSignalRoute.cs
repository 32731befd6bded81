namespace HADS
{
    using System.Collections.Generic;
    using Keysight.SAPhysics.Interfaces30;

    /// <summary>
    /// This is the LcSAFecSignalRoute driver
    /// </summary>
    public class LCSAFecSignalRoute : FESignalRoute
    {
        /// <summary>
        /// Represents the RF band control in the harware which supports 4 mixing bands
        /// which is a hardware latch
        /// </summary>
        public Latch RfBandControl;
        
        /// <summary>
        /// Represents the band select available for a variable LO.
        /// </summary>
        private static class RfBandSelect
        {
            /// <summary>
            /// Disable LO Band 0
            /// </summary>
            public const ushort LODisableBand0 = 0x0000;

            /// <summary>
            /// 80 MHz to 300 MHz RF band
            /// </summary>
            public const ushort Band1 = 0x0001;

            /// <summary>
            /// 751 MHz to 1500 MHz RF band
            /// </summary>
            public const ushort Band2 = 0x0002;

            /// <summary>
            /// 1450 MHz to 2250 MHz RF band
            /// </summary>
            public const ushort Band3 = 0x0003;
        }

        /// <summary>
        /// The electronic attenuation
        /// </summary>
        private double m_electronicAttenuation;

        /// <summary>
        /// Current preamp route selection.
        /// </summary>
        private PreampRouteSelectEnum m_preampRoute;

        /// <summary>
        /// Current mixing band selection.
        /// </summary>
        private MixFreqBandRouteSelectEnum m_currentMixingBand;

        /// <summary>
        /// Current input route selction
        /// </summary>
        private InputRouteSelectEnum m_currentInputRoute;

        /// <summary>
        /// Calibrator Switch driver member
        /// </summary>
        private BasicSwitch m_calibratorSwitch;

        /// <summary>
        /// Preamp Gain driver member
        /// </summary>
        private Gain m_preampGain;

        /// <summary>
        /// Input Gain driver member
        /// </summary>
        private LCSAFeInputGain m_inputGain;

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public LCSAFecSignalRoute() 
            : base()
        {
        }
        #endregion
        #region Public Properites
        /// <summary>
        /// Gets or sets the InputRoute Switch
        /// </summary>
        public override InputRouteSelectEnum InputRoute
        {
            get
            {
                return this.m_currentInputRoute;
            }

            set
            {
                // Without a bound calibrator switch the route is not recorded, so the getter keeps
                // reporting the old value.
                if (this.m_calibratorSwitch != null && this.m_currentInputRoute != value)
                {
                    this.m_currentInputRoute = value;
                    switch (value)
                    {
                        case InputRouteSelectEnum.UserInput:
                            this.m_calibratorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            // Input routes other than these two update the stored route without
                            // moving the switch.
                            break;
                        case InputRouteSelectEnum.Cal:
                            this.m_calibratorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the input attenuation in electronic attenuator steps
        /// </summary>
        public override double ElecAttenValueInDB
        {
            get
            {
                return this.m_electronicAttenuation;
            }

            set
            {
                // Both checks also make Init's 0 dB a no-op on first call, because the field
                // starts at 0.
                if (this.m_inputGain != null && this.m_electronicAttenuation != value)
                {
                    this.m_electronicAttenuation = value;
                    this.m_inputGain.Gain = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the PreampRoute Switch
        /// </summary>
        public override PreampRouteSelectEnum PreampRoute
        {
            get
            {
                return this.m_preampRoute;
            }

            set
            {
                if (this.m_preampGain != null && this.m_preampRoute != value)
                {
                    if (value == FESignalRoute.PreampRouteSelectEnum.Preamp)
                    {
                        this.m_preampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
                        // The preamp is switched by driving the gain to its extreme values rather
                        // than through a separate switch.
                        this.m_preampGain.CurrentValueInDB = this.m_preampGain.MaxValueInDB;
                    }
                    else
                    {
                        this.m_preampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
                        this.m_preampGain.CurrentValueInDB = this.m_preampGain.MinValueInDB;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the MixFreqBandRoute Switch
        /// </summary>
        public override MixFreqBandRouteSelectEnum MixFreqBandRoute
        {
            get
            {
                return this.m_currentMixingBand;
            }

            set
            {
                // Stored band only changes when the latch is bound, so the getter matches what the
                // hardware was given.
                if (this.RfBandControl != null && 
                    this.RfBandControl.Bound && 
                    value != this.m_currentMixingBand)
                {
                    ushort b = 0x0000;
                    this.m_currentMixingBand = value;
                    switch (value)
                    {
                        case MixFreqBandRouteSelectEnum.RFBand0:
                            // OR-ing into zero just selects the code; unlisted bands send 0, the
                            // same as band 0.
                            b |= LCSAFecSignalRoute.RfBandSelect.LODisableBand0;
                            break;
                        case MixFreqBandRouteSelectEnum.UWBand1:
                            b |= LCSAFecSignalRoute.RfBandSelect.Band1;
                            break;
                        case MixFreqBandRouteSelectEnum.UWBand2:
                            b |= LCSAFecSignalRoute.RfBandSelect.Band2;
                            break;
                        case MixFreqBandRouteSelectEnum.UWBand3:
                            b |= LCSAFecSignalRoute.RfBandSelect.Band3;
                            break;
                    }

                    this.RfBandControl.Set(b);
                }
            }
        }
        #endregion
        #region Logical Interface methods
        /// <summary>
        /// Binds the specified hardware manager.
        /// </summary>
        /// <param name="hdwMgr">The hardware manager.</param>
        public override void Bind(HardwareManager hdwMgr)
        {
            this.m_calibratorSwitch = hdwMgr.GetHardware("LCFecSignalRouteCalSwitch") as BasicSwitch;
            this.m_preampGain = hdwMgr.GetHardware("LCFecSignalRoutePreamp") as Gain;
            this.m_inputGain = hdwMgr.GetHardware("LCSAFeInputAttenuation") as LCSAFeInputGain;
            this.RfBandControl.Bind(hdwMgr);
        }

        /// <summary>
        /// Initializes the FE signal route driver settings.
        /// </summary>
        public override void Init()
        {
            this.ElecAttenValueInDB = 0.0d;
            this.InputRoute = FESignalRoute.InputRouteSelectEnum.UserInput;
            this.PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
            // Band 0 is also the default field value, so this call writes nothing to the latch on
            // first Init.
            this.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
        }
        #endregion

        /// <summary>
        /// Pre-sweep actions - Before ADC is initialized.
        /// </summary>
        /// <param name="segments">SweepSegmentInfo collection to be swept.</param>
        public override void PreviewFullSweep(IList<SweepSegmentInfo> segments)
        {
            return;
        }

        /// <summary>
        /// Initializes the full sweep.
        /// </summary>
        /// <param name="segments">The segments.</param>
        public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {
            return;
        }

        /// <summary>
        /// Setup sweep for one segment
        /// </summary>
        /// <param name="segmentInfo">The segment info.</param>
        public override void SetupSweep(SweepSegmentInfo segmentInfo)
        {
            return;
        }

        /// <summary>
        /// Setups the FE signal route.
        /// </summary>
        /// <param name="feConfig">FESignalRouteConfig object</param>
        public override void SetupFESignalRoute(FESignalRouteConfig feConfig)
        {
        }

        /// <summary>
        /// Sets up the LCSA FEC for sweeping.
        /// </summary>
        /// <param name="startFreq">The Start frequency.</param>
        /// <param name="stopFreq">The Stop frequency.</param>
        /// <param name="sweepTime">The sweep time.</param>
        /// <param name="nBuckets">The data buckets.</param>
        public override void SetupSweep(double startFreq, double stopFreq, double sweepTime, int nBuckets)
        {
        }

        /// <summary>
        /// Configures the FE Routes for a specified state.
        /// </summary>
        /// <param name="centerFreq">The center Freq.</param>
        public override void Tune(double centerFreq)
        {
        }
    }
}
