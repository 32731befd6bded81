namespace HADS
{
    using System;
    using System.Diagnostics;

    using Agilent.Physics;
    using Agilent.Physics.Logging;
    using Agilent.SAPhysics.AlignData;
    using Keysight.Physics;
    using CalFileItem = Agilent.SAPhysics.AlignData.CalFileItem;
    using CalFiles = Agilent.SAPhysics.AlignData.CalFiles;

    /// <summary>
    /// This is an implementation of the ILogicalHardware interface representing the
    ///  logical path through the IF Mux side of the IF board.
    /// </summary>
    public class IFMuxSignalRoute : LogicalMeasHW
    {
        /// <summary>
        /// Number of entries in the AuxIFOutAttenuator calibration table; row 0 is never stored
        /// because the row-changed handler ignores index 0, so usable rows are 1 to 4.
        /// </summary>
        private readonly int SIZEOFCALTABLE;
        private const double WB_IF_255 = 750000000.0;               // 750 MHz Wide Band IF first IF
        /// <summary>
        /// Compared for exact equality with FirstIFFrequency in SetupIFMuxRoute, so the configured
        /// value must match these constants bit for bit for the WBIF and dual-WBIF paths to be
        /// chosen.
        /// </summary>
        private const double DOUBLE_WB_IF_255 = 877148437.5;        // 877.1484375 MHz Wide Band IF
        /// <summary>
        /// Represents the IF mixing frequency (optional default: 785 MSa), which is a hardware latch
        /// </summary>
        public Latch m_IFMuxArbIFVcoFreq;

        /// <summary>
        /// Hardware statistics reference
        /// </summary>        
        protected HardwareStatistics m_hardwareStatistics;

        protected IFTypes m_IFType;                 // member value for IFType property
        protected IFMuxInput m_IFInputType;         // member value for IFInputMux property 
        protected IFMuxOutput m_IFOutputType;       // member value for IFOutputMux property 
        protected AuxIFOutType m_AuxIFOutType;      // member value for AuxIFOutputMux property 
        protected double m_ArbAuxIFOutFreq;         // member value for ArbAuxIFOutFreq property
        protected double m_AuxIFOutAttenCurrent;    // member value for AuxIFOutAtten property
        /// <summary>
        /// Fractional part of the requested attenuation that the whole-dB attenuator could not
        /// apply, so it lies in [0,1) when the request is at or above the minimum. Below the
        /// minimum it holds the positive shortfall.
        /// </summary>
        protected double m_AuxIFOutAttenErr;        // member value for AuxIFOutAtten property

        private BasicMux m_IFMuxInputSel;
        private BasicMux m_IFMuxOutputSel;
        private Dac12Bit m_IFMuxExtMixBiasDac;
        private Gain m_IFMuxIFOutAtten;
        private BasicMux m_IFMuxAuxIFOutSel;
        private BasicSwitch m_IFMuxLogAmpFilterSel;
        private BasicSwitch m_IFMuxArbIFVcoBiasEn;
        private Dac12Bit m_IFMuxRFBurstTrigLevelDac;
        private BasicMux m_IFMuxRFBurstTrigOutSel;
        private SAFecDiagnostics m_SaFecDiag;
        private GainCompensator m_GainCompensator;
        private FreqRespCompensator m_FreqRespCompensator;
        private MoMuxSignalRoute m_moMuxSignalRoute;
        private HWCapabilitiesContainer m_HwCapabilities;

        // Calfile object
        private CalFileItem.CalFileDoubleItem m_NBIF_HighBandNominalPathSystemGain;
        private CalFileItem.CalFileDoubleItem m_MBIF_HighBandNominalPathSystemGain;
        private CalFileItem.CalFileDoubleItem m_WBIF_HighBandNominalPathSystemGain;
        private CalFileItem.CalFileDoubleItem m_NBIF_LowBandNominalPathSystemGain;
        private CalFileItem.CalFileDoubleItem m_MBIF_LowBandNominalPathSystemGain;
        private CalFileItem.CalFileDoubleItem m_WBIF_LowBandNominalPathSystemGain;
        private CalFileItem.CalFileDoubleItem m_DualWBIF_LowBandNominalPathSystemGain;

        private double[] m_IFMuxAuxIFOutAttenValues;               // Used to store AuxIFOutAttenuator CalFile data
        private double[] m_IFMuxAuxIFOutAttenDefaultsValues;       // Used to store AuxIFOutAttenuatorDefaults CalFile data
        private double[] m_ExtMixIFMuxAuxIFOutAttenuator;          // Used to store AuxIFOutAttenuator CalFile data
        private double m_ifmux_opt_ref_atten_dB;                    // Used to store the reference level 
        private double m_ExtMixBias;

        /// <summary>
        /// Written only through AuxIFAttenuatorActive; read in SetupSweep to decide whether
        /// flatness-based attenuation applies outside external-mixing bands.
        /// </summary>
        private bool m_AuxIFAttenActive;
        private bool m_isDualWBIF;

        /// <summary>
        /// Constructor sets all controls to default states, used by unit test.
        /// </summary>
        public IFMuxSignalRoute()
        {
            this.SIZEOFCALTABLE = 5;

            PhysicsTrace.Trace(TraceEventType.Information, "Constructing IFMuxSignalRoute object");
            this.m_IFType = IFTypes.NBIF;                                               // Extended Tuning, Normal Mode
            this.m_IFInputType = IFMuxInput.IFPathSyntOutput;                            // IF Path, Driven by Synth
            this.m_IFOutputType = IFMuxOutput.NbIFOutput;                                // IF Output
            this.m_AuxIFOutType = AuxIFOutType.Off;                                      // Aux At Output.
            this.m_ArbAuxIFOutFreq = 70000000.0;                                          // Aux IF VCO Frequency
            this.m_ExtMixBias = 0.0;                                                    // No external mixer bias
            this.m_isDualWBIF = false;                                              // always default to false

            this.m_IFMuxAuxIFOutAttenValues = new double[SIZEOFCALTABLE];               // allocate size for array
            // Defaults table is read at indices 1 to 3 by IFMuxAuxIFOutAttenAlign; index 0 is
            // never filled by the row-changed handler.
            this.m_IFMuxAuxIFOutAttenDefaultsValues = new double[6];
            // Only index 1 is written (handler rejects 0 and 2+) and read by SetupSweep for
            // external-mixing bands.
            this.m_ExtMixIFMuxAuxIFOutAttenuator = new double[2];   // allocate size for array
            this.m_hardwareStatistics = null;
        }

        /// <summary>
        /// Sets the value of the input side mux.
        /// </summary>
        public IFMuxInput IFInputMux
        {
            get
            {
                return this.m_IFInputType;
            }

            set
            {
                // Unlike the other mux setters this always writes the hardware, even when the
                // value is unchanged.
                this.m_IFMuxInputSel.CurrentMuxValue = (int)value;     // Set the mux hardware
                this.m_IFInputType = value;  // store the property
            }
        }

        /// <summary>
        /// Sets the value of the output side mux.
        /// </summary>
        public IFMuxOutput IFOutputMux
        {
            get
            {
                return this.m_IFOutputType;
            }

            set
            {
                // Skipping unchanged values avoids redundant hardware writes. The stored value and
                // the hardware must stay in step, so do not write the mux anywhere else.
                if (this.m_IFOutputType != value)
                {
                    m_IFMuxOutputSel.CurrentMuxValue = (int)value;
                    this.m_IFOutputType = value;
                }
            }
        }

        /// <summary>
        /// Sets the value of the Aux IF Output mux.
        /// </summary>
        public AuxIFOutType AuxIFOutputMux
        {
            get
            {
                return this.m_AuxIFOutType;
            }

            set
            {
                if (this.m_AuxIFOutType != value)
                {
                    // The relay statistics below compare against the old value, so m_AuxIFOutType
                    // must be updated only after tracRelayChange runs.
                    m_IFMuxAuxIFOutSel.CurrentMuxValue = (int)value;
                    if (value != AuxIFOutType.IF)
                    {
                        m_IFMuxArbIFVcoBiasEn.SwitchPosition = BasicSwitch.PositionEnum.Opened;  // turn off aux if, while using any log vid
                    }
                    else
                    {
                        m_IFMuxArbIFVcoBiasEn.SwitchPosition = BasicSwitch.PositionEnum.Closed;  // turn on aux if when using the IF
                    }

                    tracRelayChange(value);
                    this.m_AuxIFOutType = value;
                }
            }
        }

        /// <summary>
        /// Sets the value of the Aux IF VCO frequency, which is actually the delta over the synth.
        /// </summary>
        public double ArbAuxIFOutFreq
        {
            get
            {
                return this.m_ArbAuxIFOutFreq;
            }

            set
            {
                // The synthesizer frequency the VCO offset is added to depends on the IF type, so
                // IFType must be set before this property.
                double fixedFreq;
                switch (this.m_IFType)
                {
                    case IFTypes.WBIF:
                    case IFTypes.MBIF2Cascaded:
                        fixedFreq = 300000000.0;
                        break;
                    case IFTypes.MBIF1Cascaded:
                        fixedFreq = 250000000.0;
                        break;
                    default:
                        fixedFreq = 322500000.0;
                        break;
                }

                // Negative sums wrap when cast to uint and then clamp to the maximum, not the
                // minimum. Example: NBIF with value 70 MHz gives 392.5 MHz, latch 785, stored 70
                // MHz.
                uint ulongFrequency = (uint)((double)fixedFreq + value);
                const uint GRID = 500000;  // Grid is 500 Khz.
                const uint MAXFREQHZ = 450000000; // max freq is 450.000000 Mhz
                const uint MINFREQHZ = 150000000; // min freq is 150.000000 Mhz

                if (ulongFrequency > MAXFREQHZ)
                {
                    this.m_IFMuxArbIFVcoFreq.Set(MAXFREQHZ / GRID);
                }
                else if (ulongFrequency < MINFREQHZ)
                {
                    this.m_IFMuxArbIFVcoFreq.Set(MINFREQHZ / GRID);
                }
                else
                {
                    // Integer division truncates to the 500 kHz grid, so the frequency is always
                    // rounded down. 392.7 MHz becomes latch 785.
                    this.m_IFMuxArbIFVcoFreq.Set(ulongFrequency / GRID);
                }

                // Get the actual freq from the latch.
                this.m_IFMuxArbIFVcoFreq.Get(ref ulongFrequency);
                // The stored value is read back from the latch, so the getter returns the
                // frequency actually applied after clamping and gridding rather than the request.
                this.m_ArbAuxIFOutFreq = (ulongFrequency * GRID) - fixedFreq;
            }
        }

        /// <summary>
        /// Gets or Sets the IFType
        /// </summary>
        public IFTypes IFType
        {
            get
            {
                return this.m_IFType;
            }

            set
            {
                this.m_IFType = value;
            }
        }

        /// <summary>
        /// Sets the value of the AuxIF Output attenuator.
        /// </summary>
        public double AuxIFOutAtten
        {
            /// <summary>
            /// Gets the value of the AuxIF Output attenuation.
            ///     Aux Out Attenuation (range 0db-103db in 1db steps) 
            ///      Note: This property returns the integer part only. 
            ///        If you want to know the attenuation setting use the 
            ///        property AttenErr to get the extra 1.0 > AttenErr >= 0.0 attenuation.
            /// </summary> 
            get
            {
                return this.m_AuxIFOutAttenCurrent;
            }

            /// <summary>
            /// Sets the value of the AuxIF Output attenuation.
            /// </summary>
            /// <param name="value">
            ///     Aux Out Attenuation (range 0.0db-103.0db)
            /// </param>
            set
            {
                double i;

                double min = this.m_IFMuxIFOutAtten.MinValueInDB;

                if (value < min)
                {
                    // Requests below the hardware minimum are clamped; the error below is then
                    // negated so it stays positive.
                    i = min;
                }
                else
                {
                    // Example: 12.7 dB sets 12 dB on the attenuator and records 0.7 dB as the
                    // error.
                    i = Math.Floor(value);   // Round down to a whole dB
                }

                m_IFMuxIFOutAtten.CurrentValueInDB = i;
                this.m_AuxIFOutAttenCurrent = i;
                this.m_AuxIFOutAttenErr = value - i;
                if (value < min)
                {
                    // Example: minimum 0 dB, request -2.5 dB gives i = 0, error +2.5.
                    this.m_AuxIFOutAttenErr *= -1;
                }
            }
        }

        /// <summary>
        /// Sets the value of the IF Mux RF Burst Trigger output.
        /// </summary>
        public IFMuxRFBurstTrigOut IFMuxRFBurstTrigOut
        {
            #region Get IF Mux RF Burst Trig Output
            /// <summary>
            /// Gets the value of the IF Mux RF Burst Trig output.
            ///     IF Mux RF Burst Trig Output (enum) 
            /// </summary> 
            get
            {
                return (IFMuxRFBurstTrigOut)this.m_IFMuxRFBurstTrigOutSel.CurrentMuxValue;
            }
            #endregion

            #region Set IF Mux RF Burst Trigger Output
            /// <summary>
            /// Sets the value of the IF Mux RF Burst Trigger output.
            /// </summary>
            /// <param name="value">
            ///     IF Mux RF Burst Trig Output (enum)
            /// </param>
            set
            {
                this.m_IFMuxRFBurstTrigOutSel.CurrentMuxValue = (int)value;
            }
            #endregion
        }

        /// <summary>
        /// Sets the value of the IFMux ExtMix mixer bias.
        /// </summary>
        public double IFMuxExtMixBias
        {
            /// <summary>
            /// Sets the value of the IFMux ExtMix mixer bias.
            ///     IF Mux power supply bias (range +- 10V steps of 10mV)
            /// </summary> 
            get
            {
                return this.m_ExtMixBias;
            }

            /// <summary>
            /// Sets the value of the IFMux ExtMix mixer bias.
            /// </summary>
            /// <param name="value">
            ///     IF Mux power supply bias (range +- 10V steps of 10mV)
            /// </param>
            set
            {
                int dacValue;
                double fullScale = 20.0;
                // The ±10 V span is spread over MaxDacValue steps; the bias is offset by half
                // scale so -10 V maps to 0. With a 4095 maximum, 0 V gives about code 2048, the
                // value Init writes.
                double unitsPerDACStep = fullScale / m_IFMuxExtMixBiasDac.MaxDacValue;

                this.m_ExtMixBias = value;

                // The addition of 0.5 is to allow the (int) typecast to round rather than truncate.
                dacValue = (int)((this.m_ExtMixBias + (fullScale / 2.0)) / unitsPerDACStep + 0.5);

                // Values outside ±10 V are clamped to the DAC range, but m_ExtMixBias keeps the
                // unclamped request, so the getter can differ from the hardware.
                if (dacValue > m_IFMuxExtMixBiasDac.MaxDacValue)
                {
                    dacValue = m_IFMuxExtMixBiasDac.MaxDacValue;    // Clamp to MAX_DAC_VALUE
                }

                if (dacValue < m_IFMuxExtMixBiasDac.MinDacValue)
                {
                    dacValue = m_IFMuxExtMixBiasDac.MinDacValue;    // Clamp to ZERO
                }

                this.m_IFMuxExtMixBiasDac.CurrentDacValue = dacValue;
            }
        }

        /// <summary>
        /// Sets the value of the IF Mux RF Burst Trigger Level
        /// </summary>
        public int IFMuxRFBurstTrigLevel
        {
            /// <summary>
            /// Gets the value of the IF Mux RF Burst Trigger Level
            /// </summary>
            get
            {
                return this.m_IFMuxRFBurstTrigLevelDac.CurrentDacValue;
            }

            /// <summary>
            /// Sets the value of the IF Mux RF Burst Trigger Level
            /// </summary>
            /// <param name="value">
            /// Controls the level when the RF Burst is triggered
            /// Range 0 - 4095
            /// </param>
            set
            {
                this.m_IFMuxRFBurstTrigLevelDac.CurrentDacValue = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance AuxIFAttenuator is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if AuxIFAttenuator is active; otherwise, <c>false</c>.
        /// </value>
        public bool AuxIFAttenuatorActive
        {
            set
            {
                this.m_AuxIFAttenActive = value;
            }
        }

        /*
          ===================================================================================
          METHODS
          ===================================================================================
        */

        #region Binding
        /// <summary>
        /// This method associates the logical IF Mux driver object with the actual IF Mux hardware.
        /// </summary>
        /// <param name="hwMgr">
        ///     A reference to the hardware manager.
        /// </param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Bound first, before the logical hardware below is looked up.
            this.m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;

            // The VCO latch must be bound before Init or ArbAuxIFOutFreq use it.
            m_IFMuxArbIFVcoFreq.Bind(hwMgr);

            this.m_IFMuxInputSel = hwMgr.GetHardware("IFMuxInputSel") as BasicMux;
            this.m_IFMuxOutputSel = hwMgr.GetHardware("IFMuxOutputSel") as BasicMux;
            this.m_IFMuxExtMixBiasDac = hwMgr.GetHardware("IFMuxExtMixBiasDac") as Dac12Bit;
            this.m_IFMuxIFOutAtten = hwMgr.GetHardware("IFMuxIFOutAtten") as Gain;
            this.m_IFMuxAuxIFOutSel = hwMgr.GetHardware("IFMuxAuxIFOutSel") as BasicMux;
            this.m_IFMuxLogAmpFilterSel = hwMgr.GetHardware("IFMuxLogAmpFilterSel") as BasicSwitch;
            this.m_IFMuxArbIFVcoBiasEn = hwMgr.GetHardware("IFMuxArbIFVcoBiasEn") as BasicSwitch;
            this.m_IFMuxRFBurstTrigLevelDac = hwMgr.GetHardware("IFMuxRFBurstTrigLevelDac") as Dac12Bit;
            this.m_IFMuxRFBurstTrigOutSel = hwMgr.GetHardware("IFMuxRFBurstTrigOutSel") as BasicMux;
            this.m_SaFecDiag = hwMgr.GetHardware("SAFecDiagnostics") as SAFecDiagnostics;
            this.m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            this.m_FreqRespCompensator = hwMgr.GetHardware("FrequencyResponseCompensator") as FreqRespCompensator;
            this.m_moMuxSignalRoute = hwMgr.GetHardware("MoMuxSignalRoute") as MoMuxSignalRoute;
            this.m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;

            this.m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

            // For Restore Align Values
            m_NBIF_LowBandNominalPathSystemGain =
                                AlignDataFactory.Instance.CalFileDoubleItemFactory("LowBandNominalPathSystemGain", 1, false);
            m_MBIF_LowBandNominalPathSystemGain =
                                AlignDataFactory.Instance.CalFileDoubleItemFactory("LowBandNominalPathSystemGain", 2, false);
            m_WBIF_LowBandNominalPathSystemGain =
                                AlignDataFactory.Instance.CalFileDoubleItemFactory("LowBandNominalPathSystemGain", 3, false);
            m_DualWBIF_LowBandNominalPathSystemGain =
                                AlignDataFactory.Instance.CalFileDoubleItemFactory("LowBandNominalPathSystemGain", 4, false);
            m_NBIF_HighBandNominalPathSystemGain =
                                AlignDataFactory.Instance.CalFileDoubleItemFactory("HighBandNominalPathSystemGain", 1, false);
            m_MBIF_HighBandNominalPathSystemGain =
                                AlignDataFactory.Instance.CalFileDoubleItemFactory("HighBandNominalPathAlignedSystemGain", 1, false);
            m_WBIF_HighBandNominalPathSystemGain =
                                AlignDataFactory.Instance.CalFileDoubleItemFactory("HighBandNominalPathAlignedSystemGain", 2, false);

            CalFiles.BasicCalFile totalInfo = AlignDataFactory.Instance.GetCalFile("IFMuxAuxIFOutAttenuator") as CalFiles.BasicCalFile;
            if (null != totalInfo)
            {
                // Subscribing keeps the cached arrays in step with cal-file edits; these handlers
                // are the only writers of the arrays apart from the constructor allocation.
                totalInfo.ItemChanged += this.IFMuxAuxIFOutAttenuatorRowChanged;
            }

            totalInfo = AlignDataFactory.Instance.GetCalFile("IFMuxAuxIFOutAttenuatorDefaults") as CalFiles.BasicCalFile;
            if (null != totalInfo)
            {
                totalInfo.ItemChanged += this.IFMuxAuxIFOutAttenuatorDefaultsRowChanged;
            }

            totalInfo = AlignDataFactory.Instance.GetCalFile("ExtMixIFMuxAuxIFOutAttenuator") as CalFiles.BasicCalFile;
            if (null != totalInfo)
            {
                totalInfo.ItemChanged += this.ExtMixIFMuxAuxIFOutAttenuatorRowChanged;
            }
        }
        #endregion

        #region Init Method
        /// <summary>
        /// Initializes the driver and hardware.
        /// Set all controls to their defaults (power up) states.
        /// Does not reset the counter.
        /// </summary>
        public override void Init()
        {
            // Latch value is in 500 kHz grid units, so 785 corresponds to 392.5 MHz, the NBIF
            // default offset of 70 MHz over 322.5 MHz.
            m_IFMuxArbIFVcoFreq.Set(785);                                              // Set Aux VCO to 785MHz

            this.m_IFMuxOutputSel.CurrentMuxValue = 0;
            this.m_IFOutputType = (IFMuxOutput)0;
            this.m_IFMuxInputSel.CurrentMuxValue = 0;
            // Uses the last reference attenuation from calibration or setup, so cal data loaded
            // before Init takes effect here.
            this.m_IFMuxIFOutAtten.CurrentValueInDB = m_ifmux_opt_ref_atten_dB;

            m_IFMuxLogAmpFilterSel.SwitchPosition = BasicSwitch.PositionEnum.Opened;  // Open switch
            this.m_IFMuxRFBurstTrigOutSel.CurrentMuxValue = 0;
            // Mid-scale code, which the bias setter maps to about 0 V.
            this.m_IFMuxExtMixBiasDac.CurrentDacValue = 2048;
            this.m_IFMuxRFBurstTrigLevelDac.CurrentDacValue = 4095;
            this.m_IFMuxArbIFVcoBiasEn.SwitchPosition = BasicSwitch.PositionEnum.Opened;  // Open Switch
            this.m_IFMuxAuxIFOutSel.CurrentMuxValue = 0;
            this.m_AuxIFOutType = (AuxIFOutType)0;
            // Init bypasses the property setters, so the cached output and aux types are reset
            // here to match the hardware.
            this.m_HwCapabilities.AuxIFOutPresent = true;
        } 
        #endregion


        #region Clear ADC Read

        /// <summary>
        /// Sets the FEC channel to 7 and issue a read. It is normally
        /// done to clear a 'stale' value in the ADC reading.
        /// </summary>
        public void ClearAdcRead()
        {
            // Only the Rev3 diagnostics support the channel-7 read; other revisions skip it
            // silently.
            if (this.m_SaFecDiag is SAFecDiagnosticsRev3)
            {
                ((SAFecDiagnosticsRev3)this.m_SaFecDiag).DiagADCChannel7Read();
            }
        }

        #endregion

        /// <summary>
        /// Sets up the IF mux path for GSA mode.
        /// </summary>
        /// <param name="feConfig">FESignalRouteConfig object</param>
        public void SetupIFMuxRoute(FESignalRouteConfig feConfig)
        {
            if (feConfig.ImageShiftType == ImageShiftFrequency.NB_IF)
            {
                this.IFInputMux = IFMuxInput.LoOutput;
            }
            else
            { 
                this.IFInputMux = feConfig.IFMuxInput;
            }
            this.IFMuxExtMixBias = feConfig.ExternalMixerSetup.MixerBias;

            // Must be set before ArbAuxIFOutFreq at the end, because that setter picks its fixed
            // frequency from the IF type.
            this.m_IFType = feConfig.IFType;

            switch (this.m_IFType)
            {
                case IFTypes.MBIF1Cascaded:
                case IFTypes.WBIF:
                case IFTypes.MBIF2Cascaded:
                    this.IFOutputMux = IFMuxOutput.WBIFOutput;
                    break;
                case IFTypes.NBIF:
                default:
                    // always use NBIF output
                    this.IFOutputMux = IFMuxOutput.NbIFOutput;
                    break;
            }
  
            if (feConfig.IFPathSelection == null)
            {
                // In Rsa mode open a switch in the IFMux for WB VBW
                this.m_IFMuxLogAmpFilterSel.SwitchPosition = BasicSwitch.PositionEnum.Opened; // Init normally
                // Row 1 of the attenuator table is the normal reference; row 4 is the WBIF
                // reference.
                this.m_ifmux_opt_ref_atten_dB = this.m_IFMuxAuxIFOutAttenValues[1];           // Normal Reference atten setting
                this.m_isDualWBIF = false;                                                    // WBIF can't be dual WBIF
            }
            else
            {
                // Check for DualWBIF
                if ( ( feConfig.IFPathSelection.FirstIFFrequency == WB_IF_255 ) || ( feConfig.IFPathSelection.FirstIFFrequency == DOUBLE_WB_IF_255 ) )
                {
                    this.m_IFMuxLogAmpFilterSel.SwitchPosition = BasicSwitch.PositionEnum.Closed; // Switch is closed for all WBIF modes (9 Series 3) 
                    this.m_ifmux_opt_ref_atten_dB = this.m_IFMuxAuxIFOutAttenValues[4];           // WBIF Reference atten setting 
                    if ( feConfig.IFPathSelection.FirstIFFrequency == DOUBLE_WB_IF_255 )          // Check for DualWBIF 
                    {
                        this.m_isDualWBIF = true;
                    }
                    else
                    {
                        this.m_isDualWBIF = false;
                    }
                }               
                else
                {
                    // In Gsa mode open a switch in the IFMux for WBIF VBW
                    this.m_IFMuxLogAmpFilterSel.SwitchPosition = BasicSwitch.PositionEnum.Opened; // Open in all other modes
                    this.m_ifmux_opt_ref_atten_dB = this.m_IFMuxAuxIFOutAttenValues[1];           // Normal Reference atten setting
                    this.m_isDualWBIF = false;                                                    // Always NBIF or MBIF for non-WBIF paths
                }
            }

            // Check for AuxIFOut values
            this.AuxIFOutputMux = feConfig.AuxIFOutType;
            // Runs last so the aux mux and VCO use the IF type and path chosen above.
            this.ArbAuxIFOutFreq = feConfig.ArbIFOutFreq;
        }

        /// <summary>
        /// Setup the IF mux.
        /// </summary>
        /// <param name="segmentInfo">Info on band, IF type.</param>
        public void SetupSweep(SweepSegmentInfo segmentInfo)
        {
            // If image shift is False (i.e. False Image condition), set IFMux to input from 
            // downconverter
            if (segmentInfo.ImageShiftType == ImageShiftFrequency.NB_IF ||
                segmentInfo.SoftwarePreselectionState == SoftwarePreselectionType.Alternate3225Segment ||
                segmentInfo.ImageShiftType == ImageShiftFrequency.LOW_BAND_INTERNAL_MIXING ||
                segmentInfo.SoftwarePreselectionState == SoftwarePreselectionType.Alternate99225Segment)
            {
                // A bound MoMux route means the synth output path is used even in image-shift and
                // alternate preselection segments.
                if (m_moMuxSignalRoute != null)
                {
                    this.IFInputMux = IFMuxInput.IFPathSyntOutput;
                }
                else
                {
                    this.IFInputMux = IFMuxInput.LoOutput;
                }
            }
            else
            {
                if (ExternalMixLo.IsExtMixBand(segmentInfo.MixFreqBandRoute))
                {
                    this.IFInputMux = IFMuxInput.LoOutput;
                }
                else
                {
                    this.IFInputMux = IFMuxInput.IFPathSyntOutput;
                }
            }
            
            // Variables for TG when ExtMixer
            double preampBypassGainComp = 0.0, minLoss = 0.0, tempComp = 0.0, systemGainCalGain = 0.0;

            // The reference attenuation is used when flatness corrections are off, or when the aux
            // attenuator is inactive on a non-external-mixing band.
            if ( !m_FreqRespCompensator.FlatnessCorrections || (!this.m_AuxIFAttenActive && !ExternalMixLo.IsExtMixBand(segmentInfo.MixFreqBandRoute)))
            {
                this.AuxIFOutAtten = this.m_ifmux_opt_ref_atten_dB;
            }
            else
            {
                if (ExternalMixLo.IsExtMixBand(segmentInfo.MixFreqBandRoute))
                {
                    // The cast to int drops the fraction before the setter, so the recorded
                    // attenuation error is always zero here.
                    this.AuxIFOutAtten = (int) this.m_ExtMixIFMuxAuxIFOutAttenuator[1]; 
                }
                else
                {   
                    // FreqRespComp Min Loss
                    if ((segmentInfo.MinFlatnessLoss == double.MaxValue) || (segmentInfo.MinFlatnessLoss == double.MinValue))
                    {
                        minLoss = 0.0;
                    }
                    else
                    {
                        minLoss = segmentInfo.MinFlatnessLoss;
                    }       
                    
                    // FreqRespComp TempComp
                    if ((segmentInfo.FlatnessTempComp == double.MaxValue) || (segmentInfo.FlatnessTempComp == double.MinValue))
                    {
                        tempComp = 0.0;
                    }
                    else
                    {
                        tempComp = segmentInfo.FlatnessTempComp;
                    }
                    
                    // GainCompensator CurrentSystemGain
                    preampBypassGainComp = m_GainCompensator.CurrentSystemGainInDB;
                    
                    // CalFile System Gain
                    switch (this.m_IFType)
                    {
                        case IFTypes.WBIF:
                        case IFTypes.MBIF2Cascaded:
                            if ( this.m_isDualWBIF == true)
                            {
                                // DualWBIF IFType
                                systemGainCalGain = this.m_DualWBIF_LowBandNominalPathSystemGain.Value - preampBypassGainComp;  
                            }
                            else
                            {
                                // WBIF IFType
                                systemGainCalGain = this.m_WBIF_LowBandNominalPathSystemGain.Value - preampBypassGainComp; 
                            }
                            break;
                               
                        case IFTypes.MBIF1Cascaded:
                            systemGainCalGain = this.m_MBIF_LowBandNominalPathSystemGain.Value - preampBypassGainComp;   
                            break;
     
                        case IFTypes.NBIF:
                        default:
                            systemGainCalGain = this.m_NBIF_LowBandNominalPathSystemGain.Value - preampBypassGainComp;   
                            break;
                    }
                    
                    // Example: reference 20 dB, minLoss 3, tempComp 1, systemGainCalGain 5 gives
                    // 11 dB.
                    this.AuxIFOutAtten = this.m_ifmux_opt_ref_atten_dB - (minLoss + tempComp) - systemGainCalGain; 
                }
            }
        }
        
        #region Aux If  Attenuator set Methods
        /// <summary>
        /// Will set the AuxIF attenuator to the Reference Level.
        /// </summary>
        public void SetAuxIFOutAttenToRefValue()
        {
            this.AuxIFOutAtten = this.m_ifmux_opt_ref_atten_dB;
        }

        /// <summary>
        /// Will Return the Reference Attenuation for the AuxIFOutAttenuator.
        /// </summary>
        /// <returns> Returns the Reference Level </returns>
        public double GetAuxIFOutAttenRefValue()
        {
            return this.m_ifmux_opt_ref_atten_dB;
        }

        /// <summary>
        /// This will return the current attenuation error.
        /// </summary>
        /// <returns> The attenuation error </returns>
        public double GetAuxIFOutAttenErr()
        {
            return this.m_AuxIFOutAttenErr;
        }
        #endregion

        /// <summary>
        /// Calibrate the IF Mux AuxIFOutAtten.
        /// </summary>
        public void IFMuxAuxIFOutAttenAlign()
        {
            // Defaults rows: 1 is the starting attenuation, 2 the target log video voltage, 3 the
            // expected voltage step per dB used when readings tie.
            int NominalSetting = (int)this.m_IFMuxAuxIFOutAttenDefaultsValues[1];
            double RefLevelSystemVoltage = this.m_IFMuxAuxIFOutAttenDefaultsValues[2];
            double step = this.m_IFMuxAuxIFOutAttenDefaultsValues[3];

            int maxAtten = (int)this.m_IFMuxIFOutAtten.MaxValueInDB;
            int minAtten = (int)this.m_IFMuxIFOutAtten.MinValueInDB;

            int i = maxAtten;
            int j = minAtten;

            double y1 = -9999.0;
            double y2 = -9999.0;

            int x1 = -9999;
            int x2 = -9999;

            // Routes the log video through the aux relays, which also counts relay switches and
            // changes the relay state seen by later callers.
            this.AuxIFOutputMux = AuxIFOutType.LogVideo;         // Connect Log Video to Aux IF Out.
            this.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.RFI_Q;            // Connect LogAmp to SA Trigger for test.
            this.AuxIFOutAtten = NominalSetting;                            // set initial attenuator setting

            double dcVolts;
            dcVolts = this.m_SaFecDiag.FecLogVideoVolts;

            // Binary search for the attenuation where the log video voltage crosses the reference:
            // higher voltage means too little attenuation, so the lower bound moves up.
            while (maxAtten >= minAtten)
            {
                // Midpoint rounds half up, e.g. bounds 0 and 5 test 3.
                NominalSetting = (int)(((maxAtten + minAtten) / 2.0) + 0.5);
                this.AuxIFOutAtten = NominalSetting;                   // modify the attenuator setting
                dcVolts = this.m_SaFecDiag.FecLogVideoVolts;          // Get DC voltage

                if (dcVolts > RefLevelSystemVoltage)
                {
                    minAtten = NominalSetting + 1;      // move min attenuator setting up
                    y1 = dcVolts;                   // store off voltage
                    x1 = NominalSetting;                  // store the att setting
                }
                else
                {
                    maxAtten = NominalSetting - 1;      // move max attenuator setting down
                    y2 = dcVolts;                   // store off voltage
                    x2 = NominalSetting;                  // store the attenuator setting            
                }
            }

            double optAtten;

            // If the search ran off either end, no bracketing pair exists and the attenuator limit
            // is used.
            if (minAtten >= i)
            {
                optAtten = i;
                PhysicsTrace.Trace(TraceEventType.Information, "WARNING: IFMuxAuxIFOutAtten alignment, result out of range, attenuator set to maximum! ");
            }
            else if (maxAtten <= j)
            {
                optAtten = j;
                PhysicsTrace.Trace(TraceEventType.Information, "WARNING: IFMuxAuxIFOutAtten alignment, result out of range, attenuator set to minimum! ");
            }
            else
            {
                if (y1 == y2)
                {
                    // Equal readings would divide by zero in the interpolation; half a step nudges
                    // y1 apart.
                    y1 = y1 + (step / 2);
                    PhysicsTrace.Trace(TraceEventType.Information, "Error: IFMuxAuxIFOutAtten alignment, a 1dB step change produced identical voltage readings at the Log Video Amp out! ");
                }

                // Linear interpolation between the readings either side of the reference. (x2-x1)
                // is an integer division before multiplying, so with adjacent settings the slope
                // is ±1 or 0 dB per volt step ratio. Example: x1=10, y1=1.2, x2=9, y2=1.0, ref 1.1
                // gives 10 + (-0.1)(-1/0.2) = 10.5.
                optAtten = x1 + ((RefLevelSystemVoltage - y1) * ((x2 - x1) / (y2 - y1)));
            }

            // The aligned value becomes the reference used by later setups and sweeps until the
            // cal file changes row 1.
            this.m_ifmux_opt_ref_atten_dB = optAtten;

            this.AuxIFOutAtten = optAtten;
        }

        // tracking the actual changes of the relays
        private void tracRelayChange(AuxIFOutType arg)
        {
            // Counts relay operations from the old state to the new one: leaving or entering Off
            // moves one relay, swapping IF and log video moves both. ArbIF to IF moves none.
            switch (m_AuxIFOutType)
            {
                case AuxIFOutType.Off:
                    if ((arg == AuxIFOutType.ArbIF) || (arg == AuxIFOutType.IF))
                    {
                        this.m_hardwareStatistics.IncrementAuxIFOutRelayIF();
                        this.m_SaFecDiag.IncrementAuxIFOutRelayIF();
                    }
                    else
                    {
                        this.m_hardwareStatistics.IncrementAuxIFOutRelayLogVideo();
                        this.m_SaFecDiag.IncrementAuxIFOutRelayLogVideo();
                    }

                    break;

                case AuxIFOutType.ArbIF:
                case AuxIFOutType.IF:
                    if (arg == AuxIFOutType.Off)
                    {
                        this.m_hardwareStatistics.IncrementAuxIFOutRelayIF();
                        this.m_SaFecDiag.IncrementAuxIFOutRelayIF();
                    }
                    else if (arg == AuxIFOutType.LogVideo)
                    {
                        this.m_hardwareStatistics.IncrementAuxIFOutRelayIF();
                        this.m_hardwareStatistics.IncrementAuxIFOutRelayLogVideo();
                        this.m_SaFecDiag.IncrementAuxIFOutRelayIF();
                        this.m_SaFecDiag.IncrementAuxIFOutRelayLogVideo();
                    }

                    break;

                case AuxIFOutType.LogVideo:
                    if (arg == AuxIFOutType.Off)
                    {
                        this.m_hardwareStatistics.IncrementAuxIFOutRelayLogVideo();
                        this.m_SaFecDiag.IncrementAuxIFOutRelayLogVideo();
                    }
                    else
                    {
                        this.m_hardwareStatistics.IncrementAuxIFOutRelayIF();
                        this.m_hardwareStatistics.IncrementAuxIFOutRelayLogVideo();
                        this.m_SaFecDiag.IncrementAuxIFOutRelayIF();
                        this.m_SaFecDiag.IncrementAuxIFOutRelayLogVideo();
                    }

                    break;

                default:
                    break;
            }
        }
        #region Calfile Monitoring
        private void IFMuxAuxIFOutAttenuatorRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            int index = e.Index;
            // Index 0 and out-of-range rows are ignored, so a malformed cal row never throws.
            if ((index <= 0) || (index >= this.m_IFMuxAuxIFOutAttenValues.Length))
            {
                return;
            }
            double value = e.Value;
            this.m_IFMuxAuxIFOutAttenValues[index] = value;
            if (1 == index)
            {
                this.m_ifmux_opt_ref_atten_dB = value;
            }
        }

        private void IFMuxAuxIFOutAttenuatorDefaultsRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if ((index <= 0) || (index >= this.m_IFMuxAuxIFOutAttenDefaultsValues.Length))
            {
                return;
            }
            double value = e.Value;
            this.m_IFMuxAuxIFOutAttenDefaultsValues[index] = value;
        }

        private void ExtMixIFMuxAuxIFOutAttenuatorRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if ((index <= 0) || (index >= this.m_ExtMixIFMuxAuxIFOutAttenuator.Length))
            {
                return;
            }
            double value = e.Value;
            this.m_ExtMixIFMuxAuxIFOutAttenuator[index] = value;
        }
        #endregion
    }
}
