namespace HADS
{
    using Agilent.Physics;
    using Agilent.Physics.ExternalMixerUSBMonitor;
    using Agilent.Physics.NativeWrapper;
    using Agilent.Physics.RFModel;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using Keysight.Physics;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;


    /// <summary>
    /// This is the basic Frequency Response Compensation class (used for Flatness, Coupling, and Instrument Transfer functions)
    /// </summary>
    public class RFPreselFreqRespCompensator : FreqRespCompensator
    {
        #region Class Variables

        /// <summary>
        /// Member _rfpCurrentTemperature represents the current Temperature in degree Centigrade.
        /// Initial current temperature is set to 25C
        /// </summary>
        private double m_rfpCurrentTemperature;

        /// <summary>
        /// Member m_getInputThruFlatness is used to enquiry rf presel thru path flatness for RF1 and RF2.
        /// This variable is reset once CAL is done. 
        /// This variable is used to avoid multiple reads of RF thru path flatness from cal file.
        /// </summary>
        private bool m_getInputThruFlatness;

        /// <summary>
        /// array to hold passband limits
        /// </summary>
        private double[] m_rfpRBandBorders;

        /// <summary>
        /// array to hold passband RBW
        /// </summary>
        private double[] m_rfpRBandRBW;

        /// <summary>
        /// array to hold passband center frequencies
        /// </summary>
        private double[] m_rfpRBandCenterFreq;

        /// <summary>
        /// array of exponent 0 values of radiated passband band
        /// </summary>
        private double[] m_alpha0;

        /// <summary>
        /// array of exponent 1 values of radiated passband band
        /// </summary>
        private double[] m_alpha1;

        /// <summary>
        /// array of exponent 2 values of radiated passband band
        /// </summary>
        private double[] m_alpha2;

        /// <summary>
        /// array of exponent 3 values of radiated passband band
        /// </summary>
        private double[] m_alpha3;

        /// <summary>
        /// array of exponent 4 values of radiated passband band
        /// </summary>
        private double[] m_alpha4;

        /// <summary>
        /// array of adjusted center frequencies of radiated passband band
        /// </summary>
        private double[] m_rfpAdjustedRBandCenterFreq;

        /// <summary>
        /// Member m_RBandCorrectionState specifies arrow state checked/unchecked state of flatness for method RFPreselRBand Radiated Band flatness correction.
        /// If m_RBandCorrectionState is false, Radiated Band Flatness correction is not incorporated in the RF Path Flatness correction.
        /// If m_RBandCorrectionState is true, Radiated Band Flatness correction is accounted for in the RF Path Flatness correction.
        /// </summary>
        private bool m_RBandCorrectionState;

        /// <summary>
        /// Member which keeps the RBandIndex for setting RF Rbands on the PCBA
        /// </summary>
        private int m_RBandIndex;

        /// <summary>
        /// Member which keeps the number of passband centers to correct path flatness while switching passband.
        /// </summary>
        private int m_RBandPassbandsNumber;

        /// <summary>
        /// RF Preselector hardware object.
        /// </summary>
        private RFPreselector m_RFPreselector = null;

        /// <summary>
        /// Member to hold 1 flatness for AC~DC 
        /// </summary>
        private List<double> m_rfPreselRF1InputThruFlatness;

        /// <summary>
        /// Member to hold 2 flatness for AC~DC
        /// </summary>
        private List<double> m_rfPreselRF2InputThruFlatness;

        /// <summary>
        /// Hash table of Temperature of RF LNIP at time of flatness for rf thru path.
        /// </summary>
        private Hashtable m_rfpTempAtTimeOfFlatnessHT;

        /// <summary>
        /// Hash table of flatness temperature slope for rf thru path
        /// </summary>
        private Hashtable m_rfpFlatnessTempSlopeHT;

        /// <summary>
        /// Hash table of Temperature of LNIP at time of flatness for bypass rf2 path
        /// </summary>
        private Hashtable m_rfpBypassRf2TempAtTimeOfFlatnessHT;

        /// <summary>
        /// Hash table of Flatness temperature slope for Bypass RF2 path
        /// </summary>
        private Hashtable m_rfpBypassRf2FlatnessTempSlopeHT;

        /// <summary>
        /// Hash Table for Flatness Corrections
        /// used in RF LNIP path, RF input 1.
        /// </summary>
        protected Hashtable m_RFPreselFlatnessCorrectionsHT = null;

        /// <summary>
        /// Hold a number of the maximum size of a vector.
        /// </summary>
        protected const int RFPreselMaxNumFlatnessVecton = 2800;
        #endregion

        #region Construction
        /// <summary>
        /// RF Preselector Response Compensator Constructor.
        /// </summary>
        public RFPreselFreqRespCompensator()
        {
            m_rfpTempAtTimeOfFlatnessHT = new Hashtable();
            m_rfpFlatnessTempSlopeHT = new Hashtable();
            m_rfpBypassRf2TempAtTimeOfFlatnessHT = new Hashtable();
            m_rfpBypassRf2FlatnessTempSlopeHT = new Hashtable();
            m_rfPreselRF1InputThruFlatness = new List<double>();
            m_rfPreselRF2InputThruFlatness = new List<double>();

            //
            // Default temperature.
            //
            m_rfpCurrentTemperature = 25;
            // True means the RF1/RF2 input-thru flatness must be reread from the cal file on the
            // next preselected, non-electronic-atten request.
            m_getInputThruFlatness = true;
            m_RBandCorrectionState = true;
            m_RBandIndex = 0;

            m_RBandPassbandsNumber = 135;

            // The cache is capped at RFPreselMaxNumFlatnessVecton entries. When full it is cleared
            // entirely rather than trimmed.
            m_RFPreselFlatnessCorrectionsHT = new Hashtable(RFPreselMaxNumFlatnessVecton);
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Property CurrentTemperature specifies the System Temperature for flatness correction of RF LNIP State.
        /// </summary>
        public override double CurrentTemperature
        {
            get
            {
                return m_rfpCurrentTemperature;
            }
            set
            {
                if (m_rfpCurrentTemperature != value)
                {
                    m_rfpCurrentTemperature = value;
                }
            }
        }

        /// <summary>
        /// Get or set Radiated Band flatness correction state.
        /// </summary>
        public virtual bool RBandCorrectionState
        {
            get
            {
                return this.m_RBandCorrectionState;
            }
            set
            {
                if (this.m_RBandCorrectionState != value)
                {
                    this.m_RBandCorrectionState = value;
                }
            }
        }

        /// <summary>
        /// Reads radiated band index value.
        /// </summary>
        public virtual int RBandIndex
        {
            get
            {
                return this.m_RBandIndex;
            }
        }
        #endregion

        #region Binding
        /// <summary>
        /// Binding RF Preselector Response Compensator Package to hardware manager.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // extraction RF Preselector hardware object.
            m_RFPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;

            AlignDataFactory alignFactory = AlignDataFactory.Instance;
            BasicCalFile rfpCalFile = alignFactory.GetCalFile("RFPreselTempAtTimeOfFlatness") as BasicCalFile;
            if (rfpCalFile != null)
            {
                rfpCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselTempAtTimeOfFlatnessRowChanged);
            }

            rfpCalFile = alignFactory.GetCalFile("RFPreselFlatnessTemperatureSlope") as BasicCalFile;
            if (rfpCalFile != null)
            {
                rfpCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselFlatnessTemperatureSlopeRowChanged);
            }

            rfpCalFile = alignFactory.GetCalFile("RFPreselBypassRf2TempAtTimeOfFlatness") as BasicCalFile;
            if (rfpCalFile != null)
            {
                rfpCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselBypassRf2TempAtTimeOfFlatnessRowChanged);
            }

            rfpCalFile = alignFactory.GetCalFile("RFPreselBypassRF2FlatnessTemperatureSlope") as BasicCalFile;
            if (rfpCalFile != null)
            {
                rfpCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselBypassRf2FlatnessTemperatureSlopeRowChanged);
            }

            rfpCalFile = alignFactory.GetCalFile("SystemTemperature") as BasicCalFile;
            if (rfpCalFile != null)
            {
                rfpCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemTemperatureRowChanged);
            }

            // Changes to RFFlatness clear the cached correction vectors so stale flatness is never
            // served.
            FlatnessCalFile fFile = alignFactory.GetCalFile("RFFlatness") as FlatnessCalFile;
            // If present, every change to this HashTable will notify and invalidate this HashTable.
            if (fFile != null)
            {
                fFile.ItemChanged += new FlatnessCalFile.ItemChangedEventHandler(RFFlatnessValuesRowChanged);
            }
        }

        /// <summary>
        /// RF Preselector frequency response compensator package initialization.
        /// </summary>
        public override void Init()
        {
            base.Init();

            BasicCalFile tmpCalFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RFPreselRBandNumOfPassbands");
            if (tmpCalFile == null)
            {
                throw new System.IO.FileNotFoundException("Unable to load RFPreselRBandNumOfPassbands cal file");
            }
            else
            {
                // This overrides the constructor default of 135. A missing count file is fatal,
                // while missing factor or exponent files only leave the arrays null.
                m_RBandPassbandsNumber = Convert.ToInt32(tmpCalFile[1]);
            }

            tmpCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRBandCompensationFactors") as BasicCalFile;
            if (tmpCalFile != null)
            {
                // Cal file index 0 is skipped. The data is read in triples per passband: border,
                // RBW, center. The passband count from RFPreselRBandNumOfPassbands must be loaded
                // first, because it sizes these arrays.
                int counter = 1;
                this.m_rfpRBandBorders = new double[m_RBandPassbandsNumber];
                this.m_rfpRBandRBW = new double[m_RBandPassbandsNumber];
                this.m_rfpRBandCenterFreq = new double[m_RBandPassbandsNumber];

                for (int i = 0; i < m_RBandPassbandsNumber; i++)
                {
                    m_rfpRBandBorders[i] = tmpCalFile[counter];
                    m_rfpRBandRBW[i] = tmpCalFile[counter + 1];
                    m_rfpRBandCenterFreq[i] = tmpCalFile[counter + 2];
                    counter = counter + 3;
                }
            }
            // The exponents use the same passband count and so must load after it. If either file
            // is absent, ComputeRBandCompensationFactors will fail on the null arrays.
            LoadRBandCompensationExponents();
        }
        #endregion

        #region RFPreselectorCorrections
        /// <summary>
        /// This function retrieves the Calibration factors (flatness correction vectors) for specified signal route configuration in the list format by recalculating flatness correction.
        /// </summary>
        /// <param name="flatnessSignalRouteConfig">
        /// flatness signal Route Configuration.
        /// </param>
        /// <param name="bands">
        /// specifies a list of Frequency response band location comprising a start frequency, stop frequency, resolution bandwidth and mixing band band.
        /// </param>
        /// <param name="preamps">
        /// specifies the LNA (Low Noise Amplifier) State.
        /// </param>
        /// <param name="rfPreselPreamps">
        /// specifies the LNIP (Low Noise Input) state.
        /// </param>
        /// <param name="rfFilterPaths">
        /// specifies evenly list of filter path.
        /// </param>
        /// <param name="rfPreselRBandCompensationFactors">
        /// specifies the Radiated Band Compensation factors for RF Preselector instrument.
        /// </param>
        /// <param name="SweptMode">
        /// defines one of the possible operation modes of the spectrum analyzer.
        /// </param>
        /// <param name="CenterFrequency">
        /// "Frequency Response compensation at given frequency function" 
        /// </param>
        /// <returns>
        /// On success, this function returns a valid flatness correction vector.
        /// </returns>
        public virtual CorrectionVector GetRFFlatnessCorrection(FlatnessSignalRouteConfig flatnessSignalRouteConfig, IList<FreqRespBand> bands, bool[] preamps, bool[] rfPreselPreamps, ArrayList rfFilterPaths, List<double> rfPreselRBandCompensationFactors, AcquisitionType SweptMode, double CenterFrequency)
        {
#pragma warning disable 168, 219
            //
            // pragma directive removes compiler warnings about assigned/unused variables.
            //
            CorrectionVector flatnessCF = new CorrectionVector();
            //
            // Avoid changes to class passed by value parameters.
            //
            RFPreselFreqRespBand currentReturnRFPreselRBand = new RFPreselFreqRespBand();
            List<double> tmpRFReferenceFlatness = new List<double>();
            List<double> tmpRFRelativeFlatness = new List<double>();
            List<double> tmpCouplingFlatness = new List<double>();
            List<double> tmpRFPreselThruPathFlatness = new List<double>();
            List<double> tmpRFPreselReferenceEAttenFlatness = new List<double>();
            List<double> tmpRFPreselRelativeEAttenFlatness = new List<double>();
            List<double> bandFlatness = new List<double>();
            StringBuilder message = new StringBuilder();
            string attenType;
            int atten;
            bool DDS_flagforpath = false;

            if (flatnessSignalRouteConfig.EAtten)
            {
                attenType = "elec";
                atten = flatnessSignalRouteConfig.EAttenSetting;
            }
            else
            {
                attenType = "mech";
                atten = flatnessSignalRouteConfig.MAttenSetting;
            }

            RFPreselFreqRespBand internalRFPreselRBand = new RFPreselFreqRespBand();

            int searchRangeCount = 0;
            if (flatnessSignalRouteConfig.RfPreselected == true)
            {
                if (rfFilterPaths.Count > 0)
                {
                    currentReturnRFPreselRBand.CopyParameters((RFPreselFreqRespBand)rfFilterPaths[0]);
                    searchRangeCount = rfFilterPaths.Count;
                }
            }
            else
            {
                currentReturnRFPreselRBand.CopyParameters(bands[0]);
                searchRangeCount = bands.Count;
            }

            //
            // Corrections.
            //
            RFPreselFlatnessCorrectionKey RFPreselCorrectionKey = null;

#pragma warning restore 168, 219

            for (int i = 0; i < searchRangeCount; i++)
            {
                //
                // MXG signal source has different mixing bands to be used in flatness path calc. Regardless of 
                // type of instruments, this algorithm uses a list of bands to set a path in the real world and 
                // calculates combined flatness correction for all bands in the list.
                // If a list includes more than one band, that means the swept mode is in effect.

                if (i > 0)
                {
                    currentReturnRFPreselRBand.CopyParameters(internalRFPreselRBand);
                }

                if (flatnessSignalRouteConfig.RfPreselected == false)
                {
                    //
                    // This flag is used exclusively for high band calibration.
                    //
                    flatnessCF.MixingModeType = bands[i].SMixingMode;
                    internalRFPreselRBand.CopyParameters(bands[i]);
                }
                else
                {
                    //
                    // This flag is used exclusively for high band calibration.
                    //
                    flatnessCF.MixingModeType = UserSweepTypeEnum.UsEd_LSSwept;
                    internalRFPreselRBand.CopyParameters((RFPreselFreqRespBand)rfFilterPaths[i]);
                }

                // When a Band3 segment follows another Band3 segment, the rest of the list is
                // skipped, so consecutive Band3 entries are processed only once.
                if (i > 0 && currentReturnRFPreselRBand.FilterBand == internalRFPreselRBand.FilterBand && currentReturnRFPreselRBand.FilterBand == RFPresel_BandLockEnum.Band3)
                {
                    break;
                }

                //
                // RfPreselPreamps indicates if any band needs to use a preselector preamp.
                // In the case where preselector preamp is only used for a subset of bands, one can
                // use this array and the array of preamps to determine if a preamp should be set for a given band.
                //

                bool preamp = false;
                // In auto front-end gain mode the preamp stays false for key building. It is
                // overwritten from rfPreselPreamps before any cal data is read, which requires
                // that array to have an entry per band.
                if(flatnessSignalRouteConfig.AutoFeGainMode == false)

                {
                    preamp = rfPreselPreamps[i];
                }
                string currHashKey;
                string gainSwtchKey;
                double sysGainTEmpSlpe = 0;
                double currSysGainTEmp = 0;
                double gainMeasTemp = 0;
                double currTemp = 0;
                MixFreqBandRouteSelectEnum testBand = MixFreqBandRouteSelectEnum.RFBand0;
                if (flatnessSignalRouteConfig.AutoFeGainMode == true && m_GainScheduler != null)
                {
                    currHashKey = BandPathHashKey.BuildBandPathHashKey(internalRFPreselRBand.FreqRespBand.MixingBand, m_GainScheduler.GetBandPathIndex(flatnessSignalRouteConfig.AutoFeGain));
                    
                }
                else
                {
                    currHashKey = BandPathHashKey.BuildBandPathHashKey(internalRFPreselRBand.FreqRespBand.MixingBand, DDS_flagforpath, preamp, flatnessSignalRouteConfig.EAtten, flatnessSignalRouteConfig.LowBandSwitchOff, flatnessSignalRouteConfig.UlnpEnabled);
                }
                testBand = ConfigureTemCompRefBandRoute(internalRFPreselRBand.FreqRespBand.MixingBand);
                gainSwtchKey = BandPathHashKey.BuildBandPathHashKey(testBand, DDS_flagforpath, preamp, flatnessSignalRouteConfig.EAtten, flatnessSignalRouteConfig.LowBandSwitchOff, flatnessSignalRouteConfig.UlnpEnabled);
                sysGainTEmpSlpe = m_GainComp.GetSystemGainTemperatureSlope(gainSwtchKey);
                
                MixFreqBandRouteSelectEnum mixerBand = internalRFPreselRBand.FreqRespBand.MixingBand;
                currSysGainTEmp = ConfigureRefSystGainTemp(flatnessSignalRouteConfig, mixerBand, currHashKey, testBand, preamp, DDS_flagforpath, false);
                gainMeasTemp = Convert.ToDouble(m_TempAtTimeOfFlatnessHT[gainSwtchKey]);
                currTemp = m_GainComp.GetTemperatureOfSystemGain(flatnessSignalRouteConfig, internalRFPreselRBand.FreqRespBand.MixingBand, preamp, DDS_flagforpath, false);

                double currSlope = Convert.ToDouble(m_FlatnessTempSlopeHT[currHashKey]);
                double currFlatTemp = Convert.ToDouble(m_TempAtTimeOfFlatnessHT[currHashKey]);
                double currGainTemp = (double)m_GainComp.GetSystemGainTemperatureSlope(currHashKey);

                // The cache is used only for single-band swept requests that add no radiated-band
                // data. The key covers every input that changes the result, including temperatures
                // and slopes, so a temperature change produces a new key instead of a stale hit.
                if (bands.Count == 1 && SweptMode == AcquisitionType.Swept && (rfPreselRBandCompensationFactors.Count == 0 || m_RBandCorrectionState == false))
                {
                    //
                    // RFPresel path exhibit extremely long flatness corrections calculation time in a swept mode invoked by SA measurement
                    // thread. It's easy to check how long time does it take for a single pan update, making it noticeable for a user.
                    // In order to avoid unnecessary recalculations, check a correction hash.
                    //
                    // In non-swept SA modes or SCPI measurement state, presel path flatness correction is called infrequently.
                    // Bypass a hash check and recalculate each time the correction is needed.
                    //
                    RFPreselCorrectionKey = new RFPreselFlatnessCorrectionKey(flatnessSignalRouteConfig, preamps[0], internalRFPreselRBand.FreqRespBand.MixingBand, DDS_flagforpath, false,
                                                                              (int)internalRFPreselRBand.FilterBand, 
                                                                              CenterFrequency,
                                                                              RFIOLoopbackCorrections,
                                                                              currSlope, currFlatTemp,
                                                                              currTemp,
                                                                              currSysGainTEmp, currGainTemp,
                                                                              sysGainTEmpSlpe, gainMeasTemp,
                                                                              m_UseHighBandCalibrator,
                                                                              AlignHighBandPaths);
                    if (m_RFPreselFlatnessCorrectionsHT.ContainsKey(RFPreselCorrectionKey))
                    {
                        flatnessCF = (CorrectionVector)m_RFPreselFlatnessCorrectionsHT[RFPreselCorrectionKey];
                        return flatnessCF;
                    }
                }

                //
                // When a saturation evaluation is on, all previous bands (except the very 
                // first one) and flatnesses for them must be dropped.
                //

                //
                // 1) MixingBand == 0
                //    Preselected and non-preselected compensation factors saved to
                //    temporary lists.
                // 2) MixingBand != 0
                //

                if (internalRFPreselRBand.FreqRespBand.MixingBand != MixFreqBandRouteSelectEnum.RFBand0)
                {

                    if (i > 0 && internalRFPreselRBand.FreqRespBand.MixingBand == MixFreqBandRouteSelectEnum.UWBand1)
                    {
                        bandFlatness.Clear();

                        // Using current spectrum segment, remove tails of flatness data arrays from the previous sweep segment.
                        tmpRFReferenceFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpRFReferenceFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                        tmpRFRelativeFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpRFRelativeFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                        tmpCouplingFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpCouplingFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                        tmpRFPreselThruPathFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpRFPreselThruPathFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                        tmpRFPreselReferenceEAttenFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpRFPreselReferenceEAttenFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                        tmpRFPreselRelativeEAttenFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpRFPreselRelativeEAttenFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                    }
                    break;
                }

                //
                // Now process corrections for the return band = zero (or there is only one such 
                // mixing band).
                //
                if (internalRFPreselRBand.FreqRespBand.MixingBand == MixFreqBandRouteSelectEnum.RFBand0)
                {
                    DDS_flagforpath = true;
                }

                preamp = rfPreselPreamps[i];
                // Cal data lookups that fail are swallowed, so the band contributes nothing and
                // the loop goes on to the next one.
                try
                {
                    //
                    // Non-preselected path
                    //

                    if (flatnessSignalRouteConfig.RfPreselected == false && attenType.CompareTo("elec") == 0)
                    {
                        tmpRFReferenceFlatness.AddRange(GetRFPreselFlatnessData(attenType, false, preamp, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, atten, true, false, 0, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                        tmpRFRelativeFlatness.AddRange(GetRFPreselFlatnessData("mech", true, preamp, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, flatnessSignalRouteConfig.MAttenSetting, true, false, 0, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                    }
                    else
                    {
                        if (attenType.CompareTo("elec") == 0)
                        {
                            //
                            // This code assumes elec atten first and mech atten second.
                            //
                            bandFlatness = GetRFPreselFlatnessData(attenType, false, false, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, 0, flatnessSignalRouteConfig.RfPreselSecondInputSelected, true, (int)RFPresel_BandLockEnum.RF1_InputThru, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled);

                            if (FlatnessPieces.VectorIsNonZero(bandFlatness))
                            {
                                tmpRFPreselThruPathFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpRFPreselThruPathFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                            }

                            bandFlatness = GetRFPreselFlatnessData(attenType, false, preamp, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, 99, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.RfPreselected, (int)internalRFPreselRBand.FilterBand, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled);

                            // Using current spectrum segment, remove tails of flatness data arrays from the previous sweep segment.
                            if (FlatnessPieces.VectorIsNonZero(bandFlatness))
                            {
                                tmpRFReferenceFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpRFReferenceFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                            }

                            if (internalRFPreselRBand.FilterBand != RFPresel_BandLockEnum.RF1_InputThru)
                            {
                                bandFlatness = GetRFPreselFlatnessData(attenType, false, preamp, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, flatnessSignalRouteConfig.EAttenSetting, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.RfPreselected, (int)internalRFPreselRBand.FilterBand, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled);

                                if (FlatnessPieces.VectorIsNonZero(bandFlatness))
                                {
                                    tmpRFPreselRelativeEAttenFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpRFPreselRelativeEAttenFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                                }
                            }

                            bandFlatness = GetRFPreselFlatnessData("mech", DDS_flagforpath, preamp, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, flatnessSignalRouteConfig.MAttenSetting, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.RfPreselected, (int)internalRFPreselRBand.FilterBand, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled);

                            if (FlatnessPieces.VectorIsNonZero(bandFlatness))
                            {
                                tmpRFRelativeFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpRFRelativeFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                            }
                        }
                        else
                        {

                            if (flatnessSignalRouteConfig.RfPreselected == true)
                            {
                                // The thru flatness for both inputs is read once and reused until
                                // RFFlatness changes. The input actually selected is then chosen
                                // per call.
                                if (m_getInputThruFlatness == true)
                                {
                                    m_rfPreselRF2InputThruFlatness.Clear();
                                    m_rfPreselRF2InputThruFlatness.AddRange(GetRFPreselFlatnessData(attenType, true, false, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, 10, true, true, (int)RFPresel_BandLockEnum.RF1_InputThru, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                                    m_rfPreselRF1InputThruFlatness.Clear();
                                    m_rfPreselRF1InputThruFlatness.AddRange(GetRFPreselFlatnessData(attenType, true, false, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, 10, false, true, (int)RFPresel_BandLockEnum.RF1_InputThru, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                                    m_getInputThruFlatness = false;
                                }
                                bandFlatness.Clear();
                                if (flatnessSignalRouteConfig.RfPreselSecondInputSelected)
                                {
                                    bandFlatness.AddRange(m_rfPreselRF2InputThruFlatness);
                                }
                                else
                                {
                                    bandFlatness.AddRange(m_rfPreselRF1InputThruFlatness);
                                }
                                if (FlatnessPieces.VectorIsNonZero(bandFlatness))
                                {
                                    tmpRFPreselThruPathFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpRFPreselThruPathFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                                }

                            }

                            bandFlatness.Clear();

                            if (flatnessSignalRouteConfig.RfPreselected == true)
                            {
                                bandFlatness.AddRange(GetRFPreselFlatnessData(attenType, true, preamp, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, 99, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.RfPreselected, (int)internalRFPreselRBand.FilterBand, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                            }
                            else
                            {
                                bandFlatness.AddRange(GetRFPreselFlatnessData(attenType, true, preamp, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, 99, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.RfPreselected, (int)RFPresel_BandLockEnum.NotLocked, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                            }


                            //Remove overlapping region data only for RF1
                            if (SweptMode == AcquisitionType.Swept)
                            {
                                RemoveOverlapRegionCorrection(bandFlatness, internalRFPreselRBand.FilterBand);
                            }


                            // Using current spectrum segment, remove tails of flatness data arrays from the previous sweep segment.
                            bandFlatness = FlatnessPieces.TrimFlatnessData(tmpRFReferenceFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand);
                            if (bandFlatness.Count > 0)
                            {
                                tmpRFReferenceFlatness.AddRange(bandFlatness);
                            }

                            bandFlatness.Clear();

                            if (flatnessSignalRouteConfig.RfPreselected == true)
                            {
                                bandFlatness.AddRange(GetRFPreselFlatnessData(attenType, true, preamp, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, atten, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.RfPreselected, (int)internalRFPreselRBand.FilterBand, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                            }
                            else
                            {
                                bandFlatness.AddRange(GetRFPreselFlatnessData(attenType, true, preamp, false, flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, atten, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.RfPreselected, (int)RFPresel_BandLockEnum.NotLocked, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                            }

                            if (FlatnessPieces.VectorIsNonZero(bandFlatness))
                            {
                                //Remove overlapping region data only for RF1
                                if (SweptMode == AcquisitionType.Swept)
                                {
                                    RemoveOverlapRegionCorrection(bandFlatness, internalRFPreselRBand.FilterBand);
                                }

                                tmpRFRelativeFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpRFRelativeFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                            }
                        }
                    }

                    if (flatnessSignalRouteConfig.DCCoupling == false)
                    {
                        bandFlatness.Clear();
                        if (flatnessSignalRouteConfig.RfPreselected == true)
                        {
                            bandFlatness.AddRange(GetRFPreselFlatnessData(attenType, true, preamp, (flatnessSignalRouteConfig.DCCoupling == false), flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, 98, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.RfPreselected, (int)internalRFPreselRBand.FilterBand, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                        }
                        else
                        {
                            bandFlatness.AddRange(GetRFPreselFlatnessData(attenType, true, preamp, (flatnessSignalRouteConfig.DCCoupling == false), flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, 98, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.RfPreselected, (int)RFPresel_BandLockEnum.NotLocked, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                        }

                        if (FlatnessPieces.VectorIsNonZero(bandFlatness))
                        {
                            //Remove overlapping region data only for RF1
                            if (SweptMode == AcquisitionType.Swept)
                            {
                                RemoveOverlapRegionCorrection(bandFlatness, internalRFPreselRBand.FilterBand);
                            }

                            tmpCouplingFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpCouplingFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                        }
                    }
                    else
                    {
                        bandFlatness.Clear();
                        if (flatnessSignalRouteConfig.RfPreselected == true)
                        {
                            bandFlatness.AddRange(GetRFPreselFlatnessData(attenType, true, preamp, (flatnessSignalRouteConfig.DCCoupling == false), flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, 97, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.RfPreselected, (int)internalRFPreselRBand.FilterBand, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                        }
                        else
                        {
                            bandFlatness.AddRange(GetRFPreselFlatnessData(attenType, true, preamp, (flatnessSignalRouteConfig.DCCoupling == false), flatnessSignalRouteConfig.LowBandSwitchOff, false, (int)internalRFPreselRBand.FreqRespBand.MixingBand, 97, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.RfPreselected, (int)RFPresel_BandLockEnum.NotLocked, IFTypes.IFType1, flatnessSignalRouteConfig.UlnpEnabled));
                        }

                        //Remove overlapping region data only for RF1
                        if (FlatnessPieces.VectorIsNonZero(bandFlatness))
                        {
                            if (SweptMode == AcquisitionType.Swept)
                            {
                                RemoveOverlapRegionCorrection(bandFlatness, internalRFPreselRBand.FilterBand);
                            }
                            tmpCouplingFlatness.AddRange(FlatnessPieces.TrimFlatnessData(tmpCouplingFlatness, currentReturnRFPreselRBand.FreqRespBand, bandFlatness, internalRFPreselRBand.FreqRespBand));
                        }
                    }

                    //
                    // Include Temperature compensation constants
                    MixFreqBandRouteSelectEnum currTestBand = MixFreqBandRouteSelectEnum.RFBand0;
                    currTestBand = MixFreqBandRouteSelectEnum.RFBand0;
                    // Log hash generation for system gain temperature compensation for sys gain temperature compensation. 
                    string currentHashKeyLogNormalSweep = BandPathHashKey.BuildRFPreselInputPathHashKey(flatnessSignalRouteConfig.EAtten, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.UlnpEnabled);
                    sysGainTEmpSlpe = m_GainComp.GetRFPreselSystemGainTemperatureSlope(currentHashKeyLogNormalSweep);

                    if (flatnessSignalRouteConfig.RfPreselected == true)
                    {
                        string currentkey = BandPathHashKey.BuildRFPreselInputPathHashKey(flatnessSignalRouteConfig.EAtten, flatnessSignalRouteConfig.RfPreselSecondInputSelected, flatnessSignalRouteConfig.UlnpEnabled);
                        // This changes the caller's route config, so LowBandSwitchOff stays false
                        // after the call.
                        flatnessSignalRouteConfig.LowBandSwitchOff = false;
                        currSysGainTEmp = m_GainComp.GetTemperatureOfSystemGain(flatnessSignalRouteConfig, currTestBand, false, DDS_flagforpath, false);
                        gainMeasTemp = Convert.ToDouble(m_rfpTempAtTimeOfFlatnessHT[currentkey]);
                        currTemp = currSysGainTEmp;

                        ConfigureTemperatureCompensation(flatnessCF, Convert.ToDouble(m_rfpFlatnessTempSlopeHT[currentHashKeyLogNormalSweep]), Convert.ToDouble(m_rfpTempAtTimeOfFlatnessHT[currentHashKeyLogNormalSweep]),
                                                            currTemp, currSysGainTEmp, Convert.ToDouble(m_GainComp.GetRFPreselSystemGainTemperatureSlope(currentkey)),
                                                            sysGainTEmpSlpe, gainMeasTemp, internalRFPreselRBand.FreqRespBand.MixingBand, flatnessSignalRouteConfig.Presel, preamp, flatnessSignalRouteConfig.LowBandSwitchOff, flatnessSignalRouteConfig.UlnpEnabled);
                    }
                    else if (flatnessSignalRouteConfig.RfPreselected == false && flatnessSignalRouteConfig.RfPreselSecondInputSelected == true)
                    {
                        string currentKey = BandPathHashKey.BuildBandPathHashKey(currTestBand, DDS_flagforpath, preamp, flatnessSignalRouteConfig.EAtten, false, false);
                        sysGainTEmpSlpe = m_GainComp.GetRFPreselBypassRf2SystemGainTemperatureSlope(currentKey);
                        flatnessSignalRouteConfig.LowBandSwitchOff = false;
                        currSysGainTEmp = m_GainComp.GetTemperatureOfSystemGain(flatnessSignalRouteConfig, currTestBand, preamp, DDS_flagforpath, false);
                        gainMeasTemp = Convert.ToDouble(m_rfpBypassRf2TempAtTimeOfFlatnessHT[currentKey]);

                        ConfigureTemperatureCompensation(flatnessCF, Convert.ToDouble(m_rfpBypassRf2FlatnessTempSlopeHT[currentKey]), Convert.ToDouble(m_rfpBypassRf2TempAtTimeOfFlatnessHT[currentKey]),
                                                            m_GainComp.GetTemperatureOfSystemGain(flatnessSignalRouteConfig, currTestBand, preamp, DDS_flagforpath, false), currSysGainTEmp,
                                                            Convert.ToDouble(m_GainComp.GetRFPreselBypassRf2SystemGainTemperatureSlope(currentKey)),
                                                            sysGainTEmpSlpe, gainMeasTemp, currTestBand, DDS_flagforpath,
                                                            preamp, false, flatnessSignalRouteConfig.UlnpEnabled);
                    }
                }
                catch (Exception)
                {
                    // Don't do anything.
                }
            }

            ParseRFPreselCalFileVector(flatnessCF, tmpRFReferenceFlatness, FlatnessCorrFactors.ReferenceData);
            ParseRFPreselCalFileVector(flatnessCF, tmpRFRelativeFlatness, FlatnessCorrFactors.RelativeData);
            ParseRFPreselCalFileVector(flatnessCF, tmpCouplingFlatness, FlatnessCorrFactors.CouplingData);
            ParseRFPreselCalFileVector(flatnessCF, tmpRFPreselThruPathFlatness, FlatnessCorrFactors.RFPreselThruPathData);
            ParseRFPreselCalFileVector(flatnessCF, tmpRFPreselReferenceEAttenFlatness, FlatnessCorrFactors.RFPreselRefEAttenData);
            ParseRFPreselCalFileVector(flatnessCF, tmpRFPreselRelativeEAttenFlatness, FlatnessCorrFactors.RFPreselRelEAttenData);

            // Radiated-band data is added only when the caller supplies factors and the correction
            // state is on.
            if (rfPreselRBandCompensationFactors.Count != 0 && m_RBandCorrectionState == true)
            {
                ParseRFPreselCalFileVector(flatnessCF, rfPreselRBandCompensationFactors, FlatnessCorrFactors.RFPreselRBandCompensationData);
            }

            flatnessCF.CreateRFPreselFlatnessCorrection();

            // The cache is written only after the vector is fully built. RFPreselCorrectionKey is
            // set whenever this condition held in the loop, unless the loop exited earlier.
            if (bands.Count == 1 && SweptMode == AcquisitionType.Swept && RFPreselCorrectionKey != null && !(flatnessSignalRouteConfig.RfPreselected && bands[0].MixingBand != MixFreqBandRouteSelectEnum.RFBand0))
            {
                if (m_RFPreselFlatnessCorrectionsHT.Count >= RFPreselMaxNumFlatnessVecton)
                {
                    m_RFPreselFlatnessCorrectionsHT.Clear();
                }
                if (m_RFPreselFlatnessCorrectionsHT.ContainsKey(RFPreselCorrectionKey) == false)
                {
                    m_RFPreselFlatnessCorrectionsHT.Add(RFPreselCorrectionKey, flatnessCF);
                }
            }

            //This section is to cover the RFPresel frequencies that lie in the overlapping regions of RF1 and RF2.
            FreqRespBand internalRFBand = new FreqRespBand();
            CorrectionVector tempFlatCF = new CorrectionVector();
            searchRangeCount = bands.Count;
            bool m_RF0Flag = false;
            bool m_nonRF0Flag = false;
            bool m_sweepflagLogNormal = false;
            for (int i = 0; i < searchRangeCount; i++)
            {
                internalRFBand.CopyParameters(bands[i]);
                if (internalRFBand.MixingBand == MixFreqBandRouteSelectEnum.RFBand0)
                {
                    m_RF0Flag = true;
                }
                else
                {
                    m_nonRF0Flag = true;
                }
            }
            // A sweep that spans both RF0 and non-RF0 bands needs the base-class non-RF0
            // correction appended to the RF0 part built above.
            m_sweepflagLogNormal = m_RF0Flag && m_nonRF0Flag;

            if (flatnessSignalRouteConfig.RfPreselected && m_sweepflagLogNormal)
            {
                base.GetRFFlatnessCorrection(flatnessSignalRouteConfig, bands, preamps);
                tempFlatCF = this.Flatness;
                /*
                 * This section of code is written specifically for Log-Normal sweep scenario.
                 * The base correction is trimmed after calling the base function so that RF0's overlap section is removed.
                 */
                int noOfIteration = 0;
                // Base points below the last RF0 segment's start are counted and removed, along
                // with RF0's temperature entry, so the overlap is not corrected twice. This relies
                // on FrequencyList being sorted ascending.
                for (int i = 0; i < tempFlatCF.FrequencyList.Count; i++)
                {
                    if (Convert.ToDouble(tempFlatCF.FrequencyList[i]) < (internalRFPreselRBand.FreqRespBand.Start))
                    {
                        noOfIteration++;
                    }
                }
                tempFlatCF.FrequencyList.RemoveRange(0, noOfIteration);
                tempFlatCF.AmplitudeList.RemoveRange(0, noOfIteration);
                int DDSkey = BandPathHashKey.BuildMixingModePathHashKey(MixFreqBandRouteSelectEnum.RFBand0, UserSweepTypeEnum.UsEd_LSSwept);
                if (tempFlatCF.TempCompensation.ContainsKey(DDSkey))
                {
                    tempFlatCF.TempCompensation.Remove(DDSkey);
                }

                flatnessCF.FrequencyList.AddRange(tempFlatCF.FrequencyList);
                flatnessCF.AmplitudeList.AddRange(tempFlatCF.AmplitudeList);
                foreach (KeyValuePair<int, TemperatureCompensation> item in tempFlatCF.TempCompensation)
                {
                    flatnessCF.TempCompensation.Add(item.Key, item.Value);
                }
            }
            else if (flatnessSignalRouteConfig.RfPreselected && m_nonRF0Flag)
            {
                // With only non-RF0 bands and preselection on, the base result replaces everything
                // built above.
                base.GetRFFlatnessCorrection(flatnessSignalRouteConfig, bands, preamps);
                flatnessCF = this.Flatness;
            }
            return flatnessCF;
        }
        #endregion

        #region Wrappers
        /// <summary>
        /// This function returns RF Preselector correction vector
        /// This function retrieves the Calibration factors (flatness correction vectors) for specified signal route configuration in the list format.
        /// </summary>
        /// <param name="flatnessSignalRouteConfig">
        /// flatness signal Route Configuration.
        /// </param>
        /// <param name="preamp">
        /// specifies the LNA (Low Noise Amplifier) State.
        /// </param>
        /// <param name="rfPreselPreamp">
        /// specifies the LNIP (Low Noise Input) state.
        /// </param>
        /// <param name="frequency">
        /// specifies frequency for frequency response compensation at given frequency
        /// </param>
        /// <param name="band">
        /// Specifies the mixer band.
        /// </param>
        /// <param name="rfPreselRBandCompensationFactors">
        /// specifies the Radiated Band Compensation factors for RF Preselector instrument.
        /// </param>
        /// <param name="SweptMode">
        /// defines one of the possible operation modes of the spectrum analyzer.
        /// </param>
        /// <returns>
        /// On success, this function returns a valid RF Preselector correction vector.
        /// </returns>
        public virtual CorrectionVector GetRFFlatnessCorrection(FlatnessSignalRouteConfig flatnessSignalRouteConfig, bool preamp, bool rfPreselPreamp, double frequency, MixFreqBandRouteSelectEnum band, List<double> rfPreselRBandCompensationFactors, AcquisitionType SweptMode)
        {

            List<FreqRespBand> bandsList = new List<FreqRespBand>();
            bool[] preamps = new bool[1];
            bool[] rfPreselPreamps = new bool[1];
            ArrayList rfFilterPaths = new ArrayList();

            bandsList.Add(new FreqRespBand(band, frequency, frequency));
            preamps[0] = preamp;
            rfPreselPreamps[0] = rfPreselPreamp;
            // Start and stop equal the frequency, so a single-point band is passed to the list
            // overload.
            rfFilterPaths.Add(new RFPreselFreqRespBand(flatnessSignalRouteConfig.RfPreselFilterPath, band, frequency, frequency));
            return GetRFFlatnessCorrection(flatnessSignalRouteConfig, bandsList, preamps, rfPreselPreamps, rfFilterPaths, rfPreselRBandCompensationFactors, SweptMode, frequency);
        }
        #endregion

        #region Reading cal file vectors
        /// <summary>
        /// This method parses a vector from cal file to the corrections data structure, evenly splitting up a vector into separate frequency point and amplitude correction point.
        /// </summary>
        /// <param name="correction">
        /// specifies the calibration factors for the spectrum analyzer for RF Preselector Instrument.
        /// </param>
        /// <param name="list">
        /// specifies a list of vector from cal file.
        /// </param>
        /// <param name="flatnessType">
        /// specifies a flatness correction type from the possible list.        
        /// </param>
        public void ParseRFPreselCalFileVector(CorrectionVector correction, List<double> list, FlatnessCorrFactors flatnessType)
        {
            List<double> tFreq = new List<double>();
            List<double> tAmpl = new List<double>();

            // Data must come as (frequency, amplitude) pairs. Empty or odd-length input is ignored
            // silently, leaving that correction type empty.
            if (list.Count % 2 != 0 || list.Count == 0)
            {
                return;
            }

            for (int i = 0; i < list.Count; i += 2)
            {
                tFreq.Add((double)list[i]);
                tAmpl.Add((double)list[i + 1]);

            }

            switch (flatnessType)
            {
                case FlatnessCorrFactors.ReferenceData:
                    correction.ReferenceCorrectionFreq.AddRange(tFreq);
                    correction.ReferenceCorrectionAmp.AddRange(tAmpl);
                    break;
                case FlatnessCorrFactors.RelativeData:
                    correction.RelativeCorrectionFreq.AddRange(tFreq);
                    correction.RelativeCorrectionAmp.AddRange(tAmpl);
                    break;
                case FlatnessCorrFactors.CouplingData:
                    correction.CouplingCorrectionFreq.AddRange(tFreq);
                    correction.CouplingCorrectionAmp.AddRange(tAmpl);
                    break;
                case FlatnessCorrFactors.RFPreselThruPathData:
                    correction.RFPreselThruPathCorrectionFreq.AddRange(tFreq);
                    correction.RFPreselThruPathCorrectionAmp.AddRange(tAmpl);
                    break;
                case FlatnessCorrFactors.RFPreselRefEAttenData:
                    correction.RFPreselReferenceEAttenCorrectionFreq.AddRange(tFreq);
                    correction.RFPreselReferenceEAttenCorrectionAmp.AddRange(tAmpl);
                    break;
                case FlatnessCorrFactors.RFPreselRelEAttenData:
                    correction.RFPreselRelativeEAttenCorrectionFreq.AddRange(tFreq);
                    correction.RFPreselRelativeEAttenCorrectionAmp.AddRange(tAmpl);
                    break;
                case FlatnessCorrFactors.RFPreselRBandCompensationData:
                    correction.RFPreselRadiatedBandCorrectionFreq.AddRange(tFreq);
                    correction.RFPreselRadiatedBandCorrectionAmp.AddRange(tAmpl);
                    break;
            }
        }
        #endregion

        #region Radiated Bands
        /// <summary>
        /// Computes compensation factors for radiated band
        /// </summary>
        /// <param name="CenterFreq">
        /// offset frequency from the current center frequency
        /// </param>
        /// <param name="Span">
        /// current span
        /// </param>
        /// <param name="FFTSize">
        ///  FFT size of the current measurement
        /// </param>
        /// <returns> 
        /// correction vector of compensation values for that offset
        /// </returns>
        public List<double> ComputeRBandCompensationFactors(double CenterFreq, double Span, int FFTSize)
        {
            List<double> rbCompensationFactors = new List<double>();

            //
            //CenterFreq could be also 0 if center freq is the same as start freq
            //
            if (CenterFreq < m_rfpRBandBorders[0] || CenterFreq > 1000000000)
            {
                m_RBandIndex = 0;
                return rbCompensationFactors;
            }

            // Frequency step between compensation points, one FFT bin. FFTSize must be non-zero,
            // otherwise the step becomes infinite.
            double tempFreq = Span / FFTSize;
            m_RBandIndex = ComputeRBandIndex(CenterFreq);

            // A center frequency between the borders that matches no passband yields no
            // compensation. m_RBandIndex is left at -1 in that case, so
            // ApplyRFPreselCenteringforTDS must not run before a valid index exists.
            if (m_RBandIndex == -1)
            {
                return rbCompensationFactors;
            }

            double offsetFreq;
            double loopAmp = 0;

            // Only the middle 80% of the span is compensated, further clipped to ±RBW/2 of the
            // passband around CenterFreq. For example, with Span 10 MHz and RBW 4 MHz, ±4 MHz is
            // clipped to ±2 MHz.
            double startCompFreq = CenterFreq - Span * 0.8 / 2;
            double stopCompFreq = CenterFreq + Span * 0.8 / 2;
            double PassBandStart = CenterFreq - m_rfpRBandRBW[m_RBandIndex] / 2;
            double PassBandStop = CenterFreq + m_rfpRBandRBW[m_RBandIndex] / 2;
            if (startCompFreq < PassBandStart)
            {
                startCompFreq = PassBandStart;
            }

            if (stopCompFreq > PassBandStop)
            {
                stopCompFreq = PassBandStop;
            }

            offsetFreq = startCompFreq;
            // Reference level of the radiated passband: the fourth-order polynomial alpha0..alpha4
            // evaluated at the adjusted center frequency of the selected passband. Each point's
            // compensation is this reference minus the same polynomial at the point, so the point
            // at the adjusted center gets exactly zero.
            double passBandCenter = m_alpha0[m_RBandIndex] + m_alpha1[m_RBandIndex] * m_rfpAdjustedRBandCenterFreq[m_RBandIndex] + m_alpha2[m_RBandIndex] * Math.Pow(m_rfpAdjustedRBandCenterFreq[m_RBandIndex], 2) + m_alpha3[m_RBandIndex] * Math.Pow(m_rfpAdjustedRBandCenterFreq[m_RBandIndex], 3) + m_alpha4[m_RBandIndex] * Math.Pow(m_rfpAdjustedRBandCenterFreq[m_RBandIndex], 4);

            // Five guard points are prepended below the start, at startCompFreq - 5*step up to
            // startCompFreq - step. All of them carry the amplitude at startCompFreq, because the
            // polynomial here is evaluated at startCompFreq and not at offsetFreq, so the edge
            // value is held flat outside the window.
            for (int i = 5; i > 0; i--)
            {
                offsetFreq = startCompFreq - tempFreq * i;
                rbCompensationFactors.Add(offsetFreq);
                loopAmp = m_alpha0[m_RBandIndex] + m_alpha1[m_RBandIndex] * startCompFreq + m_alpha2[m_RBandIndex] * Math.Pow(startCompFreq, 2) + m_alpha3[m_RBandIndex] * Math.Pow(startCompFreq, 3) + m_alpha4[m_RBandIndex] * Math.Pow(startCompFreq, 4);
                loopAmp = passBandCenter - loopAmp;
                rbCompensationFactors.Add(loopAmp);
            }

            // The start point reuses the amplitude of the last guard point, which is the value at
            // startCompFreq. Output is a flat list of (frequency, amplitude) pairs, the layout
            // ParseRFPreselCalFileVector expects.
            rbCompensationFactors.Add(startCompFreq);
            rbCompensationFactors.Add(loopAmp);

            // The test runs before offsetFreq is advanced, so the last point written can lie up to
            // one step past stopCompFreq. With Span = 1 MHz and FFTSize = 1000 the step is 1 kHz.
            for (int i = 1; offsetFreq <= stopCompFreq && tempFreq > 0; i++)
            {
                offsetFreq = startCompFreq + tempFreq * i;
                rbCompensationFactors.Add(offsetFreq);
                loopAmp = m_alpha0[m_RBandIndex] + m_alpha1[m_RBandIndex] * offsetFreq + m_alpha2[m_RBandIndex] * Math.Pow(offsetFreq, 2) + m_alpha3[m_RBandIndex] * Math.Pow(offsetFreq, 3) + m_alpha4[m_RBandIndex] * Math.Pow(offsetFreq, 4);
                loopAmp = passBandCenter - loopAmp;
                rbCompensationFactors.Add(loopAmp);
            }

            // Trailing guard points hold the last computed amplitude. The increment grows with i,
            // so the offsets are 1, 3, 6, 10 and 15 steps past the last point, not evenly spaced.
            for (int i = 1; i < 6; i++)
            {
                offsetFreq = offsetFreq + tempFreq * i;
                rbCompensationFactors.Add(offsetFreq);
                rbCompensationFactors.Add(loopAmp);
            }

            return rbCompensationFactors;
        }

        /// <summary>
        /// Computes the index
        /// </summary>
        /// <param name="CenterFreq"> 
        /// current center frequency
        /// </param>
        /// <returns> 
        /// index of the passband that has the current center frequency
        /// </returns>
        public int ComputeRBandIndex(double CenterFreq)
        {
            // The last passband has no upper border in the table, so it is closed at 1 GHz.
            // Borders are assumed ascending, and a frequency exactly on a shared border belongs to
            // the lower passband because the loop returns on the first match.
            double topFreqBoundary = 1000000000;
            for (int i = 0; i < m_rfpRBandBorders.Length; i++)
            {
                if (i == m_rfpRBandBorders.Length - 1)
                {
                    if (CenterFreq >= m_rfpRBandBorders[i] && CenterFreq <= topFreqBoundary)
                    {
                        return i;
                    }
                }
                else if (CenterFreq >= m_rfpRBandBorders[i] && CenterFreq <= m_rfpRBandBorders[i + 1])
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Loads radiated band compensation exponents from cal file
        /// </summary>
        public void LoadRBandCompensationExponents()
        {
            BasicCalFile tmpCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRBandCompensationExponents") as BasicCalFile;
            if (tmpCalFile != null)
            {
                // Cal file index 0 is skipped. The data is read in groups of six per passband:
                // adjusted center, then alpha0 to alpha4. The file must hold at least 6 *
                // m_RBandPassbandsNumber values after index 0.
                int counter = 1;
                this.m_alpha0 = new double[m_RBandPassbandsNumber];
                this.m_alpha1 = new double[m_RBandPassbandsNumber];
                this.m_alpha2 = new double[m_RBandPassbandsNumber];
                this.m_alpha3 = new double[m_RBandPassbandsNumber];
                this.m_alpha4 = new double[m_RBandPassbandsNumber];
                this.m_rfpAdjustedRBandCenterFreq = new double[m_RBandPassbandsNumber];

                for (int i = 0; i < m_RBandPassbandsNumber; i++)
                {
                    m_rfpAdjustedRBandCenterFreq[i] = tmpCalFile[counter];
                    m_alpha0[i] = tmpCalFile[counter + 1];
                    m_alpha1[i] = tmpCalFile[counter + 2];
                    m_alpha2[i] = tmpCalFile[counter + 3];
                    m_alpha3[i] = tmpCalFile[counter + 4];
                    m_alpha4[i] = tmpCalFile[counter + 5];
                    counter = counter + 6;
                }
            }
        }

        /// <summary>
        /// Sets the RF Preselector for radiated band correction in the TDS mode
        /// </summary>
        public void ApplyRFPreselCenteringforTDS()
        {
            // Index 0 is also the value set for out-of-range frequencies, so with index 0 and a
            // tuning frequency above 1 GHz the preselector is left untouched rather than moved to
            // passband 0.
            if (m_RBandIndex == 0 && m_RFPreselector.RadiatedFilterTuningFrequency > 1000000000)
            {
                return;
            }
            // The preselector is tuned to the adjusted passband center, the same point where the
            // compensation polynomial is referenced, so the correction is zero there.
            m_RFPreselector.MapRBandRFPreselectorCenterFrequency(m_rfpAdjustedRBandCenterFreq[m_RBandIndex]);
            m_RFPreselector.ConfigurePreselOverloadDACforTDS(m_rfpAdjustedRBandCenterFreq[m_RBandIndex], 120000);
        }
        #endregion

        #region Get Specific Flatness Data from Flatness Cal File
        /// <summary>
        /// This method gets RF Preselector Flatness Data from Flatness calibration file.
        /// </summary>
        /// <param name="attenType">
        /// specifies an attenuator type.
        /// </param>
        /// <param name="preselector">
        /// specifies an internal preselector.
        /// </param>
        /// <param name="pa">
        /// specifies a preamp.
        /// </param>
        /// <param name="ac">
        /// specifies an AC coupling condition.
        /// </param>
        /// <param name="LowBandSwitchOff">
        /// defines state of Low band switch state.
        /// </param>
        /// <param name="preselectorAbsent">
        /// specifies the presence of internal preselector.
        /// </param>
        /// <param name="band">
        /// specifies a band configuration index.
        /// </param>
        /// <param name="atten">
        /// specifies attenuation level.
        /// </param>
        /// <param name="rfPreselected">
        /// specifies a flatness type with RF Preselector.
        /// </param>
        /// <param name="rfPreselSecondInputSelected">
        /// specify a second input configuration.
        /// </param>
        /// <param name="rfPreselFilterPath">
        /// specify a filter path configuration.
        /// </param>
        /// <param name="ifType">
        /// specify an IF Path selection.
        /// </param>
        /// <param name="lowNoisePA">
        /// specify LNIP state.
        /// </param>
        /// <returns>
        /// On success, this function returns a RF Preselector flatness data of a certain type.
        /// </returns>
        private List<double> GetRFPreselFlatnessData(string attenType, bool preselector, bool pa, bool ac, bool LowBandSwitchOff, bool preselectorAbsent, int band, int atten, bool rfPreselSecondInputSelected, bool rfPreselected, int rfPreselFilterPath, IFTypes ifType, bool lowNoisePA)
        {
            bool option = false;
            bool flatnessSegmentAdjusted = false;

            // Each vector is a triple of frequency, amplitude and a segment type
            List<RFFlatnessValue> vector = (AlignDataFactory.Instance.GetCalFile("RFFlatness") as FlatnessCalFile).FlatnessEntityQuery(FlatnessCalFile.GetEntityParameters(attenType, preselector, pa, ac, LowBandSwitchOff, preselectorAbsent, band, atten, flatnessSegmentAdjusted, option, ifType, lowNoisePA, rfPreselSecondInputSelected, rfPreselected, rfPreselFilterPath));

            List<double> tmpCorr = new List<double>();
            if (vector.Count > 0)
            {
                //
                // Separate flatness values from the triples into a single list.
                //
                for (int i = 0; i < vector.Count; i++)
                {
                    tmpCorr.Add(vector[i].Value);
                }

                bool shrinkEnd = true;
                int size = tmpCorr.Count - 1;
                // Trailing -9999 entries are padding in the cal vector and are stripped from the
                // end only. An odd count after stripping cannot form (frequency, amplitude) pairs,
                // so the whole vector is discarded and an empty list returned.
                while (shrinkEnd == true && tmpCorr.Count > 0)
                {
                    if (Convert.ToDouble(tmpCorr[size]) == -9999)
                    {
                        tmpCorr.RemoveAt(size);
                        size--;
                    }
                    else
                    {
                        shrinkEnd = false;
                    }
                }
                if (tmpCorr.Count > 0)
                {
                    if (tmpCorr.Count % 2 != 0)
                    {
                        tmpCorr.Clear();
                    }
                }
            }
            return tmpCorr;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Event Handlers for RF Presel Temperature At Of Flatness.
        /// </summary>
        private void RFPreselTempAtTimeOfFlatnessRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int eventParam = e.Index;
            double tmpObject = e.Value;
            string key;

            // In the case the event is from DateTime
            if (eventParam == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildRFPreselInputPathHashKey(eventParam);
            }
            m_rfpTempAtTimeOfFlatnessHT[key] = tmpObject;
        }

        /// <summary>
        /// Event Handlers for RF Preselector FlatnessTemperature Slope Table.
        /// </summary>
        private void RFPreselFlatnessTemperatureSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int eventParam = e.Index;
            double tmpObject = e.Value;
            string key;

            // In the case the event is from DateTime
            if (eventParam == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildRFPreselInputPathHashKey(eventParam);
            }
            m_rfpFlatnessTempSlopeHT[key] = tmpObject;
        }

        /// <summary>
        /// Event Handlers for current temperature.
        /// </summary>
        private void SystemTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int eventParam = e.Index;
            double tmpObject = e.Value;
            // Only item 2 of the SystemTemperature file is taken as the current temperature.
            if (eventParam == 2)
            {
                this.CurrentTemperature = tmpObject;
            }
        }

        /// <summary>
        /// Event Handlers for RFPreselBypassRf2 Temperature At Of Flatness.
        /// </summary>
        private void RFPreselBypassRf2TempAtTimeOfFlatnessRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int eventParam = e.Index;
            double tmpObject = e.Value;
            string key;

            // In the case the event is from DateTime
            if (eventParam == 0)
            {
                key = "DateTime";
            }
            else
            {
                // Bypass RF2 tables use band-path keys, not the input-path keys used by the
                // preselected tables. The lookups in GetRFFlatnessCorrection build keys the same
                // way.
                key = BandPathHashKey.BuildBandPathHashKey(eventParam);
            }
            m_rfpBypassRf2TempAtTimeOfFlatnessHT[key] = tmpObject;
        }

        /// <summary>
        /// Event Handlers for RF Preselector Bypass Rf2 FlatnessTemperature Slope Table.
        /// </summary>
        private void RFPreselBypassRf2FlatnessTemperatureSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int eventParam = e.Index;
            double tmpObject = e.Value;
            string key;

            // In the case the event is from DateTime
            if (eventParam == 0)
            {
                key = "DateTime";
            }
            else
            {
                key = BandPathHashKey.BuildBandPathHashKey(eventParam);
            }
            m_rfpBypassRf2FlatnessTempSlopeHT[key] = tmpObject;
        }

        /// <summary>
        /// Event Handlers for RF FlatnessCorrection
        /// </summary>
        private void RFFlatnessValuesRowChanged(object sender, FlatnessCalFileChangedEventArgs e)
        {
            // Any RFFlatness change invalidates both the swept-mode correction cache and the
            // cached input-thru flatness, forcing both to be rebuilt on the next request.
            if (m_RFPreselFlatnessCorrectionsHT.Count > 0)
            {
                m_RFPreselFlatnessCorrectionsHT.Clear();
            }

            if (m_getInputThruFlatness == false)
            {
                m_getInputThruFlatness = true;
            }
        }
        #endregion

        #region Auxiliary
        /// <summary>
        /// Exclude flatness data at in band overlapping regions.
        /// </summary>
        /// <param name="list">
        /// specifies a list of data corresponding the range of 1.8~5.5MHz
        /// </param>
        /// <param name="rfPreselFilterPath">
        /// specifies a filter path configuration.
        /// </param>
        private void RemoveOverlapRegionCorrection(List<double> list, RFPresel_BandLockEnum rfPreselFilterPath)
        {
            double limitStart = 0;
            double limitStop = 0;

            if (rfPreselFilterPath == RFPresel_BandLockEnum.Band5)
            {
                limitStart = 1.8E6;
                limitStop = 5.5E6;
                double tmpMHzStep = 0;

                // Only Band5 is filtered. Amplitudes of points outside 1.8 to 5.5 MHz are zeroed,
                // but the frequencies are kept, so vector length and pairing stay unchanged.
                for (int i = 0; i < list.Count; i = i + 2)
                {
                    tmpMHzStep = list[i];
                    if (tmpMHzStep < limitStart || tmpMHzStep > limitStop)
                    {
                        list[i + 1] = 0;
                    }
                }
            }
        }
        #endregion
    }
}
