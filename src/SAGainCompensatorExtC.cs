using System;
using System.Collections.Generic;
using HADS.AifSignalRouteEnums;
using HADS.FESignalRouteEnums;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;


namespace HADS
{
    /// <summary>
    /// This is the derived class that handles all the gain compensation operations providing
    /// interafce to GainController class.
    /// </summary>
    public class SAGainCompensatorExtC : SAGainCompensator
    {
        protected GainScheduler m_GainScheduler;
        protected FECapabilitiesContainer m_FECapabilitiesContainer;
        protected double[] m_measuredAutoGainValueInDB_extC;
        protected double[] m_lowBandAutoFrontEndSystemGain;
        protected double[] m_MBIF_lowBandAutoFrontEndSystemGain;

        /// <summary>
        /// Constructor
        /// </summary>
        public SAGainCompensatorExtC()
            : base()
        {
        }

        /// <summary>
        /// Bind
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_GainScheduler = hwMgr.GetHardware("GainScheduler") as GainScheduler;
            // Without a gain scheduler the auto-gain cal handlers and arrays are never set up, so
            // the auto-gain lookups below throw if they are used.
            if (m_GainScheduler == null)
                return;

            // add call backs for new cals
            BasicCalFile mcal = AlignDataFactory.Instance.GetCalFile("AutoFEGainMeasuredGain") as BasicCalFile;
            if (mcal != null)
            {
                mcal.ItemChanged += AutoGainMeasuredGainRowChanged;
            }

            mcal = AlignDataFactory.Instance.GetCalFile("LowBandAutoFrontEndSystemGain") as BasicCalFile;
            if (mcal != null)
            {
                mcal.ItemChanged += LowBandAutoFrontEndSystemGainRowChanged;
            }

            // create arrays for new cals
            int numEntries = (int)((m_GainScheduler.MaxValueInDB - m_GainScheduler.MinValueInDB) / m_GainScheduler.StepValueInDB) + 1;
            m_measuredAutoGainValueInDB_extC = new double[numEntries];
            m_lowBandAutoFrontEndSystemGain = new double[numEntries];
            m_MBIF_lowBandAutoFrontEndSystemGain = new double[numEntries];

            // This is a direct cast, so a component of the wrong type throws here. A missing one
            // leaves the field null, and Init then fails.
            m_FECapabilitiesContainer = (FECapabilitiesContainer)hwMgr.GetHardware("FECapabilitiesContainer");
        }

        /// <summary>
        /// Registers the electronic attenuator capabilities
        /// </summary>
        new public void Init()
        {
            base.Init();

            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.FeElectAttenuatorPresent, true);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.FeElectAttenuatorStepInDB, 1.0);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.FeElectAttenuatorMin, 0.0);
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.FeElectAttenuatorMax, 31.0);
            
        }
        /// <summary>
        /// Parses the calibration cals and populate them in here. This list stores the gain given by the AGC during
        /// the measurement state while Demod board BIT measurement. This by far the replacement logic used for the 
        /// MXA ECU platform.
        /// </summary>
        /// <param name="gainValue"></param>
        /// <returns></returns>
        public override double GetMeasuredAutoGainValueInDB(double gainValue)
        {
            double atten = 0.0;
            
            if (m_measuredAutoGainValueInDB_extC != null)
            {
                // Get the index 
                int index = (int)(( m_GainScheduler.MaxValueInDB - gainValue) / m_GainScheduler.StepValueInDB);
                atten = m_measuredAutoGainValueInDB_extC[index];
            }
            return atten;
        }

        /// <summary>
        /// Performs a look up on the cals data based on the AGC gain value.
        /// The cal should hold a 32 row entires form -25dB(min value) to 7dB(Max value) to accommodate
        /// all possible combination of mech, elect atten and preamp states. Based on these input configurations
        /// AGC currently would program a particular gain value.
        /// </summary>
        /// <returns></returns>
        public virtual double LowBandAutoFrontEndSystemGainInDB(Agilent.Physics.IFTypes ifType, double gainValue)
        {
            // Unlike the measured-gain table, this one is indexed from the minimum upward. For
            // example, with min -25 and step 1, a gain of -25 reads index 0.
            int index = (int)((gainValue - m_GainScheduler.MinValueInDB)/m_GainScheduler.StepValueInDB);
            switch (ifType)
            {
                case IFTypes.MBIF:
                    return m_MBIF_lowBandAutoFrontEndSystemGain[index];
                
                default:
                    return m_lowBandAutoFrontEndSystemGain[index];
            }
        }

        /// <summary>
        /// Gets the system gain for the current input path based on the one of the 4 input configurations 
        /// e.g : MixFreqBandRouteSelectEnum.Band0, MixFreqBandRouteSelectEnum.Band0 with Preamp, MixFreqBandRouteSelectEnum.UW, MixFreqBandRouteSelectEnum.UW with Preamp.
        /// However for Marconic we are adding a new inline-switch to selectively block uW signals from passing through the preamp.
        /// Thus MixFreqBandRouteSelectEnum.UW was processed as MixFreqBandRouteSelectEnum.UW with Preamp now MixFreqBandRouteSelectEnum.UW with Preamp becomes  MixFreqBandRouteSelectEnum.UW without Preamp due to the loss of the uW signals thru it
        /// </summary>
        /// <param name="freqBand"></param>
        /// <param name="preselector"></param>
        /// <param name="preamp"></param>
        /// <returns></returns>
        public override double GetSystemGainInDBPerPath(MixFreqBandRouteSelectEnum freqBand,
            bool preselector, 
            bool preamp, 
            bool eAtten, 
            bool lowBandSwitchOff,
            Agilent.Physics.IFTypes ifType,
            AIFSignalRouteConfig.DualIFConfiguration dualConfig,
            SoftwarePreselectionType segmentType,
            Keysight.Physics.ImageShiftFrequency imageShiftType)
        {

            // This check is inherited from the old MXA ECU platform. The new field in ECU called AutoFeGain
            // would always be set to a non-zero value and thus system gain look up would be based on this value.
            if ((m_FESignalRoute != null) && m_FESignalRoute.AutoFEGainEnabled)
            {

                return LowBandAutoFrontEndSystemGainInDB(ifType, m_FESignalRoute.AutoFEGainValueInDB);

            }
            else
            {
                    // The base lookup always receives the Single dual-IF configuration, whatever
                    // dualConfig is passed.
                    return base.GetSystemGainInDBPerPath(freqBand, preselector, preamp, eAtten, lowBandSwitchOff, ifType, AIFSignalRouteConfig.DualIFConfiguration.Single, segmentType, imageShiftType);
            }
        }


        public override double GetTemperatureOfSystemGain(Agilent.SAPhysics.AlignData.FlatnessSignalRouteConfig flatnessSignalPathConfig, MixFreqBandRouteSelectEnum signalPath, bool preamp, bool preselector, bool preselectorAbsent)
        {
            // This check is inherited from the old MXA ECU platform. The new field in ECU called AutoFeGain
            // would always be set to a non-zero value and thus system gain look up would be based on this value.
            if ((m_FESignalRoute != null) && m_FESignalRoute.AutoFEGainEnabled)
            {
                // In auto-gain mode the temperature matches the low-band nominal system gain
                // entry.
                return m_tempLowBandNominalSystGainInC;
            }
            else
            {
                return base.GetTemperatureOfSystemGain(flatnessSignalPathConfig, signalPath, preamp, preselector, preselectorAbsent);
            }
        }

        /// <summary>
        /// This function is inherited from the old MXA ECU platform. Due to the new fast sweep algorithm
        /// timing budget(Faster sweep rates) was an issue and hence they had added this function where
        /// the AIF atten was red of the match UI selections and kept constant.
        /// </summary>
        public override void PreviewAifAttenForAllSegments(IList<SweepSegmentInfo> segments, bool preselector, bool eAtten, int eAttenValue, bool lowNoisePath, Agilent.Physics.IFTypes ifType, bool useRfPreselector, AIFSignalRouteConfig.DualIFConfiguration dualConfig, bool lowNoisePreampEnabled)
        {
            // The preview skips IF gain tracking, unlike the public compute overload. lowNoisePath
            // is passed into the lowBandSwitchOff slot.
            ComputeAifAttenForAllSegments(segments, preselector, eAtten, eAttenValue, lowNoisePath, false, ifType, m_freqRespComp.FlatnessCorrections, m_freqRespComp.TemperatureCorrections);
        }

        /// <summary>
        /// Computes Burst AIF value assuming preselector is in and preamp is out
        /// </summary>
        /// <param name="segments">Sweep segments</param>
        public override void ComputeAifAttenForAllSegments(IList<SweepSegmentInfo> segments, bool preselector, bool eAtten, int eAttenValue, bool lowBandSwitchOff, AIFSignalRouteConfig.DualIFConfiguration dualConfig, bool lowNoisePreampEnabled)
        {
            // The compute overload tracks IF gain adjustment and uses the bound IF type.
            ComputeAifAttenForAllSegments(segments, preselector, eAtten, eAttenValue, lowBandSwitchOff, true, m_IFType, m_freqRespComp.FlatnessCorrections, m_freqRespComp.TemperatureCorrections);
        }

        /// <summary>
        /// Computes Burst AIF value assuming preselector is in and preamp is out
        /// </summary>
        /// <param name="segments">Sweep segments</param>
        protected virtual void ComputeAifAttenForAllSegments(IList<SweepSegmentInfo> segments, 
            bool preselector, 
            bool eAtten, 
            int eAttenValue, 
            bool lowBandSwitchOff, 
            bool trackIFGain,
            Agilent.Physics.IFTypes ifType,
            bool flatnessCorrections,
            bool temperatureCorrections)
        {
            MixFreqBandRouteSelectEnum currentMixFreqBand = MixFreqBandRouteSelectEnum.InvalidBand;

            double flatnessLoss = 0.0;
            double systemGain = 0.0;
            double clippingHeadroom = 0.0;
            double autoGainValue = 0.0;
            double tempAifAttenValue = Double.MinValue;

            double aifAttenMaxValue = 0.0;
            double aifAttenMinValue = 0.0;
            double defaultRefAifAttenValueInDB = 0.0;

 
            // determine which of the IF paths we are using for gain range
            switch (ifType)
            {
                case IFTypes.AuxilliaryWBIF:
                    // The auxiliary wideband path is optional. Without it the range and reference
                    // stay 0, so every computed value clamps to 0.
                    if (m_AuxWBAifVarAtten != null)
                    {
                        aifAttenMaxValue = m_AuxWBAifVarAtten.MaxValueInDB;
                        aifAttenMinValue = m_AuxWBAifVarAtten.MinValueInDB;
                        defaultRefAifAttenValueInDB = ReferenceAuxWBAifAttenValueInDB;
                    }
                    break;
                case IFTypes.WBIF:
                    aifAttenMaxValue = m_WBAifVarAtten.MaxValueInDB;
                    aifAttenMinValue = m_WBAifVarAtten.MinValueInDB;
                    defaultRefAifAttenValueInDB = ReferenceWBAifAttenValueInDB;
                    break;
                case IFTypes.MBIF:
                    aifAttenMaxValue = m_Dif40AifVarAttenuator.MaxValueInDB;
                    aifAttenMinValue = m_Dif40AifVarAttenuator.MinValueInDB;
                    defaultRefAifAttenValueInDB = ReferenceDif40AifAttenValueInDB;
                    break;
                default:
                    aifAttenMaxValue = m_AifVarAttenuator.MaxValueInDB;
                    aifAttenMinValue = m_AifVarAttenuator.MinValueInDB;
                    defaultRefAifAttenValueInDB = ReferenceAifAttenValueInDB;                    
                    break;
            }

            int numSegments = segments.Count;
            for (int i = 0; i < numSegments; i++)
            {
                SweepSegmentInfo segment = segments[i];

                MixFreqBandRouteSelectEnum segmentMixFreqBand = segment.MixFreqBandRoute;
                if (tempAifAttenValue == Double.MinValue || currentMixFreqBand != segmentMixFreqBand)
                {
                    currentMixFreqBand = segmentMixFreqBand;

                    if (CompensationState)
                    {
                        flatnessLoss = 0.0;

                        if (flatnessCorrections)
                        {
                            flatnessLoss = segment.MinFlatnessLoss;
                        }
                        if (temperatureCorrections)
                        {
                            flatnessLoss += segment.FlatnessTempComp;
                        }
                        // Preamp is always passed as false, matching the assumption that the
                        // preamp is out.
                        systemGain = GetSystemGainInDBPerPath(currentMixFreqBand, preselector, false, eAtten, lowBandSwitchOff, ifType, AIFSignalRouteConfig.DualIFConfiguration.Single, SoftwarePreselectionType.none, default(Keysight.Physics.ImageShiftFrequency));
                        clippingHeadroom = GetClippingHeadroomPerPathInDB(currentMixFreqBand);

                        autoGainValue = 0.0;
                        if (segment.AutoFEGainEnabled)
                        {
                            // Auto gain replaces flatness compensation. The programmed gain minus
                            // its measured value is subtracted from the attenuation, and flatness
                            // loss is zeroed. autoGainValue is reset per band, so a band without
                            // auto gain subtracts nothing.
                            autoGainValue = segment.AutoFEGain - GetMeasuredAutoGainValueInDB(segment.AutoFEGain);
                            flatnessLoss = 0.0;
                        }

                        // Attenuation equals system gain plus headroom minus auto gain minus
                        // flatness. For example, 10 + 6 - 3 - 1 gives 12 dB, before IF tracking
                        // and clamping.
                        tempAifAttenValue = systemGain + clippingHeadroom - autoGainValue - flatnessLoss;

                        if (trackIFGain)
                        {
                            if (ifType == IFTypes.MBIF)
                            {
                                tempAifAttenValue -= m_Dif40SignalRoute.IFGainAdjust;
                            }
                            else
                            {
                                tempAifAttenValue -= m_AifSignalRoute.IFGainAdjust;
                            }
                        }

                        // The value is clamped to the range of the IF path chosen above.
                        if (tempAifAttenValue < aifAttenMinValue)
                            tempAifAttenValue = aifAttenMinValue;
                        else if (tempAifAttenValue > aifAttenMaxValue)
                            tempAifAttenValue = aifAttenMaxValue;

                        segment.AifAttenValue = tempAifAttenValue;
                    }
                    else
                    {
                        // With compensation off, each new band gets the reference for the chosen
                        // IF path.
                        segment.AifAttenValue = defaultRefAifAttenValueInDB;
                    }

                }
                else
                {
                    segment.AifAttenValue = tempAifAttenValue;
                }
            } // for loop for segments

        }

        /// <summary>
        /// Update the current sweep segments gain compensation
        /// </summary>
        /// <param name="segment">Sweep segment used to set the gain compensation hw</param>
        protected override void SetupSystemGain(SweepSegmentInfo segment)
        {
            // Without auto gain, the base handles the full path-dependent setup.
            if (!m_FESignalRoute.AutoFEGainEnabled)
            {
                // current rf path does not apply preselector, preselector low band, or preamp
                // so we didn't have to update m_FESignalRoute or m_FilterSignalRoute
                base.SetupSystemGain(segment);
                return;
            }

            // In auto-gain mode the system gain, temperature and path delta all come from the
            // low-band nominal auto-gain data.
            m_CurrentSystemGainInDB = LowBandAutoFrontEndSystemGainInDB(m_IFType, m_FESignalRoute.AutoFEGainValueInDB);
            m_CurrentSystemGainTempInC = m_tempLowBandNominalSystGainInC;
            m_CurrentSysGainAifPathGainDelta = m_LowBandNominalSysGainAifPathGainDelta;
        }

        /// <summary>
        /// Parse call values and add to the new arrays
        /// </summary>
        /// <param name="e"></param>
        protected void AutoGainMeasuredGainRowChanged(object sender,
            Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;

            // Cal row 0 holds no gain entry, so row n is stored at array index n-1 and rows past
            // the array are dropped.
            if (rowIndex <= 0)
            {
                return;
            }

            if (m_measuredAutoGainValueInDB_extC != null)
            {
                rowIndex--;
                double value = e.Value;
                if (rowIndex < m_measuredAutoGainValueInDB_extC.Length)
                {
                    m_measuredAutoGainValueInDB_extC[rowIndex] = e.Value;
                }
            }
        }

        /// <summary>
        /// Parse call values and add to the new arrays
        /// </summary>
        /// <param name="e"></param>
        protected void LowBandAutoFrontEndSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;

            if (rowIndex <= 0)
            {
                return;
            }

            // The arrays exist only when a scheduler is bound, which is why the scheduler is
            // checked rather than the array.
            if (m_GainScheduler != null)
            {
                rowIndex--;
                int arrayLength = m_lowBandAutoFrontEndSystemGain.Length;
                double value = e.Value;
                // The cal file stacks two tables. The first array-length rows fill the standard IF
                // table, the next ones fill the MBIF table, and anything further is ignored.
                if (rowIndex < arrayLength)
                {
                    m_lowBandAutoFrontEndSystemGain[rowIndex] = value;
                }
                else if (rowIndex < (2 * arrayLength))
                {
                    m_MBIF_lowBandAutoFrontEndSystemGain[rowIndex - arrayLength] = value;
                }
            }
        }
    }
}
