/*
 * Builds a noise model per band path from calibration tables, then computes per-bucket noise
 * correction values in dB from it. Bind fetches the gain and frequency-response compensators and
 * subscribes to the alignment-info cal file. Init then loads the model, so Bind must come first.
 * Static flags shared by every instance gate the work: CalculateDANL does nothing until the model
 * is marked aligned, and the change handler reloads the model when a new alignment timestamp
 * arrives. CalculateDANL walks the buckets once per active sweep type and finds each bucket's
 * sweep segment. It combines the model densities with gain, attenuation, preamp and temperature
 * factors, then stores one value per detector on the bucket.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;
using Keysight.Physics;

namespace HADS
{
    /// <summary>
    /// Turns the band-path noise model into per-bucket dB corrections. The model is keyed by the
    /// same hash key that CalculateDANL builds from the current band and path states.
    /// </summary>
    public class NoiseCorrectionCompensatorG2 : NoiseCorrectionCompensatorBase
    {
        /// <summary>
        /// Starts at -1, meaning no timestamp has been seen yet. The first timestamp change only
        /// records the value, and only later changes trigger a reload. Being static, it is shared
        /// by every instance.
        /// </summary>
        protected static double m_LastAlignTimeStamp = -1;
        /// <summary>
        /// Static, so every instance sees it. Init sets it from the alignment-info file and the
        /// change handler updates it. CalculateDANL returns at once while it is false.
        /// </summary>
        protected static bool m_Aligned = false;
        /// <summary>
        /// When true, CalculateDANL uses a zero temperature slope, so the temperature factor
        /// becomes 10^0 = 1 whatever the current temperature.
        /// </summary>
        protected static bool m_NotApplyTC = false;
        /// <summary>
        /// Set by Init before LoadNoiseModelParameters runs. The loader adds the bypass slope
        /// adjustment only when this is true, so that order in Init matters.
        /// </summary>
        protected static bool m_PreselBypassExist = false;
        /// <summary>
        /// Read by index through Enum_AlignmentInfo. Bind subscribes to its ItemChanged event so
        /// that alignment changes reach SystemNoiseModelAlignmentInfoRowChanged.
        /// </summary>
        protected BasicCalFile AlignmentInfo;
        /// <summary>
        /// Maps an int band-path hash key to a NoiseModelParamsG2. Only LoadNoiseModelParameters
        /// creates entries, and on later loads it updates them in place without removing any.
        /// </summary>
        protected Hashtable m_NoiseModelParameters;
        protected HardwareManager m_HwMgr;

        /// <summary>
        /// Fetched by name with an as-cast, so each of these is null when the hardware manager has
        /// no matching object. CalculateDANL applies m_ExtUsbComp only when it is non-null.
        /// </summary>
        protected GainCompensator m_GainComp = null;
        protected FreqRespCompensator m_FreqRespComp = null;
        protected ExternalUsbPreampCompensator m_ExtUsbComp = null;

        public NoiseCorrectionCompensatorG2()
            : base()
        {
            // An empty table makes CalculateDANL return early until a load has filled it.
            m_NoiseModelParameters = new Hashtable();
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // Kept so that Init can fetch the capabilities container later.
            m_HwMgr = hwMgr;

            //bind existing compensators
            m_GainComp = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_FreqRespComp = hwMgr.GetHardware("FrequencyResponseCompensator") as FreqRespCompensator;

            // The alignment-info file is fetched once here. Init and the change handler both work
            // against this same object.
            AlignDataFactory af = AlignDataFactory.Instance;
            AlignmentInfo = af.GetCalFile("SystemNoiseModelAlignmentInfo") as BasicCalFile;
            // With no alignment-info file, no change notifications are wired up, so alignment
            // flags and timestamps only come from Init.
            if (AlignmentInfo != null)
            {
                AlignmentInfo.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.SystemNoiseModelAlignmentInfoRowChanged);
            }
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            // Refreshed on every rebind, so an external USB preamp compensator that appears or
            // disappears after Bind is picked up before base rebinding runs.
            m_ExtUsbComp = hwMgr.GetHardware("ExternalUsbPreampCompensator") as ExternalUsbPreampCompensator;
            return base.ReBind(hwMgr);
        }
        public override void Init()
        {
            base.Init();

            HWCapabilitiesContainer hwCapabilitySettings = m_HwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            // Copied into the static flag so the loader can decide whether to apply the bypass
            // temperature-slope adjustment.
            if (hwCapabilitySettings.PreselectorBypassPresent == true)
            {
                m_PreselBypassExist = true;
            }
            else
            {
                m_PreselBypassExist = false;
            }

            // Init loads the model only when the flag equals exactly 1, while the change handler
            // treats any value of 1 or more as aligned.
            if (AlignmentInfo[(int)Enum_AlignmentInfo.Bool_NoiseModelAlignmentData] == 1)
            {
                m_Aligned = true;

                LoadNoiseModelParameters();
            }
        }

        /// <summary>
        /// Writes NoiseCorrectionForDetector1..3 on buckets from startIdx onward. Each early return
        /// leaves every bucket untouched. flagError only decides whether the not-aligned case is
        /// reported. Segment-dependent terms are cached across buckets and recomputed only when the
        /// segment changes.
        /// </summary>
        public override void CalculateDANL(NoiseCorrectionCompensatorParams parms, List<DataBucket> bucketList, SweepSegmentLookupTable segmentTable, int startIdx, bool flagError)
        {
            double totalCorr = 0;
            double attenCorrInDB = 0;
            double gainCorrInDB = 0;
            double systemNoise = 0;

            double LogNpru_backend = 0;
            double temperatureCorrInDB = 0;
            double temperatureCorrInLinear = 0;
            // Accumulates a linear noise density through the per-bucket steps and is converted to
            // dB at the end.
            double M = 0;
            double m = 0; //excess ADC noise density
            double d = 0;//dither noise density
            double p = 0;//prefilter noise density
            double gainCorrInLinear = 0;
            double systemGainInDB = 0;
            double aifAttenValueInDB = 0;
            double frontEndAttenCorrInDB = 0;
            double attenCorrInLinear = 0;
            double preampCorrInDB = 0;
            double preampCorrInLinear = 0;

            double[] NoiseCorrections = null;
            Dictionary<MixFreqBandRouteSelectEnum, double> frontEndAtten = null;

            NoiseModelParamsG2 modelParams = null;
            MixFreqBandRouteSelectEnum currentBand=MixFreqBandRouteSelectEnum.InvalidBand;
            SweepSegmentInfo lastSegment = null;
            int index;
            int frontEndSearchIdx = 0;
            
            int ditherType;
            int prefilterType;

            // Without an alignment there is no model to use, so nothing is computed; the user
            // message is raised only when the caller asks for it.
            if (m_Aligned == false)
            {
                if (flagError == true)
                {
                    HadsErrorBuilder builder = HadsErrorBuilder.Instance;
                    builder.insertReport(ReportEnumType.ERRORMSG, "Please run the SystemNoiseDensityModelAlignment before turning on the Noise Reduction feature");
                }
                return;
            }
            if (bucketList.Count < 1)
            {
                return;
            }
            // An aligned state whose load produced no entries also yields no corrections.
            if (m_NoiseModelParameters.Count < 1)
            {
                return;
            }
            

            // Indexed by detector number minus one when the per-detector values are written at the
            // end.
            NoiseCorrections = CalculateMarkerNoiseCorrection(parms);
            frontEndAtten = new Dictionary<MixFreqBandRouteSelectEnum, double>();


            // Scans all buckets, including those before startIdx, so that every band met later is
            // already in the dictionary. Each band's attenuation correction is computed once per
            // call.
            for (int i = 0; i < bucketList.Count; i++)
            {
                DataBucket bucket = bucketList[i];
                if (frontEndAtten.ContainsKey(bucket.MixFreqBand) == false)
                {
                    frontEndAtten.Add(bucket.MixFreqBand,
                        CalculateAttenuationCorrection(parms, bucket.MixFreqBand));
                }
            }


            // Chooses the index into DitherNoiseNPRU, which holds four entries (0..3), from the
            // dither mode and the IF step gain state. For example, ADC_DITHER_IF_STEP_GAIN with
            // step gain off gives 3. Any other mode gives -1, and the dither term is then 0.
            switch (parms.ADCDither)
            {
                case ADCDitherMode.ADC_DITHER_NO_IF_STEP_GAIN:
                    if (parms.IFStepGainState == true)
                    {
                        ditherType = 0; // AMP on
                    }
                    else
                    {
                        ditherType = 2;
                    }
                    break;
                case ADCDitherMode.ADC_DITHER_IF_STEP_GAIN:
                    if (parms.IFStepGainState == true)
                    {
                        ditherType = 1; // AMP on
                    }
                    else
                    {
                        ditherType = 3;
                    }
                    break;
                default:
                    ditherType = -1;
                    break;
            }

            // Chooses the index into PrefilterNoiseNPRU from RBW. For example, RBW 30000 falls in
            // the third bracket and gives 1, while RBW 200000 gives -1, so that range adds no
            // prefilter term. Values above 411920 use index 0.
            if (parms.RBW <= 4008)
            {
                prefilterType = 3;
            }
            else if (parms.RBW <= 28816)
            {
                prefilterType = 2;
            }
            else if (parms.RBW <= 167360)
            {
                prefilterType = 1;
            }
            else if (parms.RBW <= 411920)
            {
                prefilterType = -1;
            }
            else
            {
                prefilterType = 0;
            }

            modelParams = m_NoiseModelParameters[0] as NoiseModelParamsG2;

            currentBand = MixFreqBandRouteSelectEnum.InvalidBand; //invalid
            lastSegment = null;     //invalid
            // Buckets are processed once per sweep type in list order. A later sweep type
            // overwrites a bucket's corrections wherever it also has a matching segment.
            // lastSegment carries across sweep types.
            for (int sweepTypeIdx = 0; sweepTypeIdx < parms.ActiveSweepTypes.Count; sweepTypeIdx++)
            {
                UserSweepTypeEnum mixerType = parms.ActiveSweepTypes[sweepTypeIdx];
                for (index = startIdx; index < bucketList.Count; index++)
                {
                    DataBucket currentBucket = bucketList[index];

                    // Set before GetSegment, which matches segments by the bucket's current mixing
                    // mode.
                    currentBucket.CurrentMixingMode = mixerType;
                    // A null segment skips the bucket and leaves lastSegment unchanged.
                    SweepSegmentInfo currentSegment = parms.GetSegment(currentBucket, segmentTable);

                    if (currentSegment != null)
                    {
                        // Everything inside this block depends only on the segment and its band,
                        // so it runs when the segment differs from the last fully processed one
                        // and is reused for the buckets after it.
                        if (currentSegment != lastSegment)
                        {
                            // update efa dependent correction like attenuation, gain, preamp gain and flatness
                            currentBand = currentBucket.MixFreqBand;
                            // Rounded up to a whole dB before the measured-value lookup, so 2.3
                            // becomes 3.
                            aifAttenValueInDB = Math.Ceiling(currentSegment.AifAttenValue);
                            attenCorrInDB = m_GainComp.GetMeasuredAifAttenValueInDB((int)aifAttenValueInDB);
                            // Always present, because the pre-scan added every bucket band.
                            frontEndAttenCorrInDB = frontEndAtten[currentBucket.MixFreqBand];
                            attenCorrInLinear = Math.Pow(10, (frontEndAttenCorrInDB / 10));

                            // Any nonzero preamp gain for the band counts as the preamp being on,
                            // which selects a different band path.
                            bool lowNoisePreampEnabled = (parms.GetPreampGain(currentBand) == 0) ? false : true;

                            bool preselectorState = parms.PreSelectorState;
                            bool eAttenState = parms.EAttenState;
                            bool lbStatus = parms.LowBandSwitchOff;

                            // Must produce the same keys as those stored by
                            // LoadNoiseModelParameters, otherwise the lookup below finds nothing.
                            int hashKey = BandPathHashKey.BuildBandPathHashKeyInt(currentBand, preselectorState,
                                lowNoisePreampEnabled, eAttenState, lbStatus, mixerType);

                            // Cleared so that a missing key leaves it null. The continue then
                            // skips the bucket without setting lastSegment, so the next bucket
                            // retries the lookup.
                            modelParams = null;

                            if (m_NoiseModelParameters.ContainsKey(hashKey))
                            {
                                modelParams = m_NoiseModelParameters[hashKey] as NoiseModelParamsG2;
                            }

                            if (modelParams == null)
                            {
                                continue;
                            }

                            // With IF step gain on, the excess ADC density is left out of the sum.
                            if (parms.IFStepGainState == false)
                            {
                                m = modelParams.ExcessADCNoiseNPRU;
                            }
                            else
                            {
                                m = 0;
                            }
                            LogNpru_backend = modelParams.BackEndNoiseNPRU;
                            if (ditherType >= 0)
                            {
                                d = modelParams.DitherNoiseNPRU[ditherType];
                            }
                            else
                            {
                                d = 0;
                            }
                            if (prefilterType >= 0)
                            {
                                p = modelParams.PrefilterNoiseNPRU[prefilterType];
                            }
                            else
                            {
                                p = 0;
                            }
                            
                            // Holds the alignment temperature for one step and is then reused for
                            // the dB correction. For example, alignment at 25, current 35 and
                            // slope 0.02 give (35-25)*0.02 = 0.2 dB, a factor of about 1.047.
                            temperatureCorrInDB = modelParams.TempOfAlign;
                            double tempSlope = modelParams.TempSlope;

                            // Read once per segment change, not per bucket.
                            double currTemp = m_FreqRespComp.CurrentTemperature;
                         
                            if (m_NotApplyTC == true)
                            {
                                tempSlope = 0;
                            }

                            temperatureCorrInDB = (currTemp - temperatureCorrInDB) * tempSlope;
                            temperatureCorrInLinear = Math.Pow(10, (temperatureCorrInDB / 10));

                            // System gain is fetched again for every new segment.
                            systemGainInDB = m_GainComp.GetSystemGainInDBPerPath(currentBand, preselectorState,
                                lowNoisePreampEnabled, eAttenState, lbStatus, IFTypes.IF_10p7MHz, AIFSignalRouteConfig.DualIFConfiguration.Single, SoftwarePreselectionType.none, ImageShiftFrequency.None);

                            preampCorrInDB = parms.GetPreampGain(currentBand);
                            preampCorrInLinear = Math.Pow(10, (preampCorrInDB / 10));
                            // Reset because the front-end table search only moves forward. Within
                            // a segment the buckets are expected in rising frequency.
                            frontEndSearchIdx = 0;
                        }

                        if (modelParams == null)
                        {
                            continue;
                        }

                        // Sums, in dB, only the bucket corrections whose kind is enabled on the
                        // frequency-response compensator; with both off it stays 0.
                        totalCorr = 0;
                        if (m_FreqRespComp.FlatnessCorrections == true)
                        {
                            totalCorr = totalCorr + currentBucket.FlatnessCorrection;
                        }
                        if (m_FreqRespComp.TemperatureCorrections == true)
                        {
                            totalCorr = totalCorr + currentBucket.TemperatureCorrection;
                        }

                        // For example, totalCorr 0.5, system gain 20 and AIF correction 3 give
                        // (0.5-20+3) = -16.5 dB, about 0.0224 linear.
                        gainCorrInDB = totalCorr - systemGainInDB;
                        gainCorrInLinear = Math.Pow(10, (gainCorrInDB + attenCorrInDB) / 10);
                        double frontEndNoiseDensity;

                        // Passes the search index by reference so the next bucket resumes where
                        // this one stopped.
                        frontEndNoiseDensity = ComputeFrontEndNoiseDensity(currentBucket.Frequency, modelParams.FrontEndNoiseNPRU, ref frontEndSearchIdx);

                        // The back-end, excess ADC, dither and prefilter densities are added as
                        // linear values before scaling.
                        systemNoise = LogNpru_backend + m + d + p;

                        // Only these back-end terms are scaled by system gain and AIF attenuation.
                        M = systemNoise * gainCorrInLinear;


                        // The front-end density gets only the flatness and temperature correction,
                        // not system gain or AIF attenuation.
                        frontEndNoiseDensity = frontEndNoiseDensity * Math.Pow(10.0, totalCorr / 10.0);

                        M = frontEndNoiseDensity + M;
                        // Dividing by the linear preamp gain moves the sum to the input, then the
                        // temperature and front-end attenuation factors are applied. A 0 dB preamp
                        // divides by 1.
                        M = M / preampCorrInLinear;
                        M = M * temperatureCorrInLinear;
                        M = M * attenCorrInLinear;

                        // Applied only for RF input with an external USB preamp bound. It
                        // subtracts 0.005, divides by that preamp's power gain at the bucket
                        // frequency, then adds its own noise density there.
                        if (m_ExtUsbComp != null && parms.SignalInput == SignalInput.RFInput) 
                        {
                            M = (M - 0.005) / m_ExtUsbComp.GetPreampGainAsPower(currentBucket.Frequency) + m_ExtUsbComp.GetNoiseDensity_NPRU(currentBucket.Frequency);
                        }

                        // The clamp keeps the log finite; the lowest possible result is
                        // 10*log10(0.001) - 150 = -180 dB.
                        M = Math.Max(M, 0.001);
                        // For example, M = 2 gives 3.01 - 150 = -146.99.
                        M = 10 * Math.Log10(M) + -150;

                        // Each detector gets the same model value plus its own entry from
                        // NoiseCorrections. Detectors 2 and 3 are written only when NumDetectors
                        // reaches them.
                        currentBucket.NoiseCorrectionForDetector1 = M + NoiseCorrections[0];


                        if (parms.NumDetectors >= 2)
                        {

                            currentBucket.NoiseCorrectionForDetector2 = M + NoiseCorrections[1];

                        }

                        if (parms.NumDetectors >= 3)
                        {
                            currentBucket.NoiseCorrectionForDetector3 = M + NoiseCorrections[2];

                        }

                        // Set only after a bucket has been fully processed, so a skipped bucket
                        // never becomes the cached segment.
                        lastSegment = currentSegment;
                    }
                }
            }
        }

        /// <summary>
        /// freqAmpl is a flat list of pairs: frequency at even indexes, density at the odd index
        /// after each. The density at freq is found by linear interpolation in dB between the
        /// neighbouring pairs. startSearchIdx carries the even index forward between calls, so the
        /// search never goes back.
        /// </summary>
        protected double ComputeFrontEndNoiseDensity(double freq, double[] freqAmpl, ref int startSearchIdx)
        {
           
            // Resumes the search at the index left by the previous call for this segment.
            int i = startSearchIdx;
            double density ;

            // A band path without a front-end table contributes no front-end density.
            if (freqAmpl == null)
            {
                return 0;
            }

            // A previous call ran past the last frequency, so the last element, which is the final
            // pair's density, is returned without searching.
            if (i >= freqAmpl.Length)
            {
                startSearchIdx = i;
                density = freqAmpl[i - 1];
                return density;
            }

            try
            {
                // Steps one pair at a time and stops at the first pair whose frequency is at or
                // above freq.
                while (freq > freqAmpl[i])
                {
                    // find the index i where f1 <= freq <= f2
                    i += 2;
                }

                // At or below the first frequency, the first pair's density is used as is, without
                // extrapolation.
                if (i == 0)
                {
                    // handling for the case where we have only one point in the freqAmpl input valid for segmentation...
                    // it is a special case, be cautious.....
                    density = freqAmpl[i+1];
                }
                else
                {
                    // we should have a valid point.
                    double f1 = freqAmpl[i];
                    // freqAmpl[i] is the upper frequency and freqAmpl[i-2] the lower one. The
                    // densities beside them are interpolated in dB.
                    double f2 = freqAmpl[i-2];
                    double log_a2 = 10.0 * Math.Log10(freqAmpl[i+1]);
                    double log_a1 = 10.0 * Math.Log10(freqAmpl[i-1]);
                    // For example, pairs (1e9, 2) and (2e9, 4) at freq 1.5e9 give 3.01 + 0.5*3.01
                    // = 4.515 dB, which is 2.83 linear.
                    double log_a = log_a1 + (freq - f2) * (log_a2 - log_a1) / (f1 - f2);
                    density = Math.Pow(10.0, log_a / 10.0);
                }

                startSearchIdx = i;
            }
            catch
            {
                // Reached when freq is above the last table frequency and the loop indexes past
                // the end. The element before that index, the final density, is returned, and the
                // stored index makes later calls take the early past-end branch.
                startSearchIdx = i;
                density = freqAmpl[i-1];
            }

            return density;
        }

        /// <summary>
        /// Starts from the measured mechanical attenuation for the current setting and adjusts it
        /// by band. RFBand0 adds the AC-path delta when not DC coupled and the electronic
        /// attenuation when that is on. UWBand1-6 add the full-band setting on External input,
        /// while UWBand7-8 replace the value with it. Other bands keep the mechanical value.
        /// Virtual so derived classes can change the rule.
        /// </summary>
        protected virtual double CalculateAttenuationCorrection(NoiseCorrectionCompensatorParams parms, MixFreqBandRouteSelectEnum rfBand)
        {
            double attenCorr=0;
            attenCorr = m_GainComp.GetMeasuredMechAttenValueInDB(parms.MechAttenSetting);
            switch (rfBand)
            {
                case MixFreqBandRouteSelectEnum.RFBand0:
                    if (parms.DCCoupled == false)
                    {
                        attenCorr += m_GainComp.MeasuredMechAttenACPathValueInDB - m_GainComp.ReferenceMechAttenValueInDB;
                    }
                    if (parms.EAttenState == true)
                    {
                        attenCorr += m_GainComp.GetMeasuredElecAttenValueInDB(parms.EAttenSetting);
                    }

                    if (parms.SignalInput == SignalInput.External)
                    {
                        attenCorr += parms.FullBandMechAttenSetting;
                    }
                    break;
                // full band mechanical attenuation correction
                case MixFreqBandRouteSelectEnum.UWBand1:
                case MixFreqBandRouteSelectEnum.UWBand2:
                case MixFreqBandRouteSelectEnum.UWBand3:
                case MixFreqBandRouteSelectEnum.UWBand4:
                case MixFreqBandRouteSelectEnum.UWBand5:
                case MixFreqBandRouteSelectEnum.UWBand6:
                    if (parms.SignalInput == SignalInput.External)
                    {
                        attenCorr += parms.FullBandMechAttenSetting;
                    }
                    break;
                case MixFreqBandRouteSelectEnum.UWBand7:
                case MixFreqBandRouteSelectEnum.UWBand8:
                    if (parms.SignalInput == SignalInput.External)
                    {
                        // Assignment rather than addition: on External input these bands use the
                        // full-band setting alone.
                        attenCorr = parms.FullBandMechAttenSetting;
                    }
                    break;
                default:
                    break;
            }
            return attenCorr;
        }

        /// <summary>
        /// Keeps the static alignment state in step with edits to the alignment-info file, row by
        /// row. Indexes not listed are ignored.
        /// </summary>
        protected void SystemNoiseModelAlignmentInfoRowChanged(object sender, CalFileChangedEventArgs e)
        {

            int itemIndex = e.Index;
            double itemValue = e.Value;

            switch (itemIndex)
            {
                case (int)Enum_AlignmentInfo.Ts_NoiseModelAlignmentData:
                    // Reloads only when the new timestamp exceeds 1 and an earlier one was
                    // recorded. For example, a first event of 5 with the stored -1 just stores 5;
                    // a later event of 6 reloads.
                    if (itemValue > 1 && m_LastAlignTimeStamp >= 0)
                    {  //time stamp valid
                        LoadNoiseModelParameters();
                    }
                    m_LastAlignTimeStamp = itemValue;
                    break;
                case (int)Enum_AlignmentInfo.Bool_NoiseModelAlignmentData:
                    // Any value of 1 or more counts as true.
                    m_Aligned = (itemValue >= 1) ? true : false;
                    break;
                case (int)Enum_AlignmentInfo.Bool_NotApplyTC:
                    m_NotApplyTC = (itemValue >= 1) ? true : false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads seven tables and fills m_NoiseModelParameters. The back-end table defines which
        /// band-path keys exist, so its loop must run first. Every later table writes into entries
        /// that loop created.
        /// </summary>
        private void LoadNoiseModelParameters()
        {
            AlignDataFactory af = AlignDataFactory.Instance;
            BasicCalFile cv;

            //back end
            cv = af.GetCalFile("SystemNoiseModelBackEndNoiseDensity") as BasicCalFile;
            Dictionary<int, double> bandpathInfo = cv.GetTable();

            //ADC noise excess
            cv = af.GetCalFile("SystemNoiseModelExcessADCNoiseDensity") as BasicCalFile;
            Dictionary<int, double> excessADCInfo = cv.GetTable();

            //Dither noise
            cv = af.GetCalFile("SystemNoiseModelDitherNoiseDensity") as BasicCalFile;
            Dictionary<int, double> ditherInfo = cv.GetTable();

            //Prefilter noise
            cv = af.GetCalFile("SystemNoiseModelPrefilterNoiseDensity") as BasicCalFile;
            Dictionary<int, double> prefInfo = cv.GetTable();

            //Temperature of Alignment
            cv = af.GetCalFile("TempOfSystemNoiseModelAlignment") as BasicCalFile;
            Dictionary<int, double> tempOfAlignInfo = cv.GetTable();

            //Temperature slope 
            cv = af.GetCalFile("SystemNoiseTemperatureSlope") as BasicCalFile;
            Dictionary<int, double> tempSlopeInfo = cv.GetTable();

            //Temp Slope Adjust for Mpb opt
            cv = af.GetCalFile("SystemNoiseTemperatureSlopeMPBAdjust") as BasicCalFile;
            Dictionary<int,double> preselBypassTempSlopeInfo = cv.GetTable();


            NoiseModelParamsG2 modelPara;
            
            // Each back-end key gets an entry. An existing entry is updated in place, so fields
            // missing from the new tables keep their earlier values.
            foreach (KeyValuePair<int, double> band in bandpathInfo)
            {
                if (m_NoiseModelParameters.ContainsKey(band.Key))
                {
                    modelPara = m_NoiseModelParameters[band.Key] as NoiseModelParamsG2;
                }
                else
                {
                    modelPara = new NoiseModelParamsG2();
                    m_NoiseModelParameters.Add(band.Key, modelPara);
                }

                modelPara.BackEndNoiseNPRU = band.Value;

                StringBuilder sb = new StringBuilder();

                // The key becomes the file-name suffix with at least two digits: key 7 gives
                // "...Density07", key 123 gives "...Density123".
                sb.AppendFormat("SystemNoiseModelFrontEndNoiseDensity{0:D2}", band.Key);

                cv = af.GetCalFile(sb.ToString()) as BasicCalFile;

                // Without a front-end file the entry keeps its previous table, or null for a new
                // entry, and a null table adds no front-end density.
                if (cv != null)
                {
                    Dictionary<int, double> freqAmptTable = cv.GetTable();
                    modelPara.FrontEndNoiseNPRU = new double[freqAmptTable.Count];
                    // The values are copied in the dictionary's enumeration order and read later
                    // as frequency/density pairs.
                    freqAmptTable.Values.CopyTo(modelPara.FrontEndNoiseNPRU, 0);
                }

            }

            foreach (KeyValuePair<int, double> ADC in excessADCInfo)
            {
                modelPara = m_NoiseModelParameters[ADC.Key] as NoiseModelParamsG2;
                modelPara.ExcessADCNoiseNPRU = ADC.Value;
            }


            foreach (KeyValuePair<int, double> dither in ditherInfo)
            {
                // Keys pack the dither type above the band path: 2005 splits into band path 5 and
                // dither type 2. The type must fit the four-entry array.
                int bandPath = dither.Key % 1000;
                int ditherType = dither.Key / 1000;
                modelPara = m_NoiseModelParameters[bandPath] as NoiseModelParamsG2;
                modelPara.DitherNoiseNPRU[ditherType] = dither.Value;
            }


            foreach (KeyValuePair<int, double> prefilter in prefInfo)
            {
                // Same packing as the dither keys: 1012 gives band path 12 and prefilter type 1.
                int bandPath = prefilter.Key % 1000;
                int prefType = prefilter.Key / 1000;
                modelPara = m_NoiseModelParameters[bandPath] as NoiseModelParamsG2;
                modelPara.PrefilterNoiseNPRU[prefType] = prefilter.Value;
            }

            foreach (KeyValuePair<int, double> tempOfAlign in tempOfAlignInfo)
            {
                modelPara = m_NoiseModelParameters[tempOfAlign.Key] as NoiseModelParamsG2;
                modelPara.TempOfAlign = tempOfAlign.Value;
            }

            foreach (KeyValuePair<int, double> tempSlope in tempSlopeInfo)
            {
                // Unlike the other tables, these keys go through BuildBandPathHashKeyInt first.
                // Paths without an entry are skipped, and any failure in the lookup is swallowed.
                int hashKey = BandPathHashKey.BuildBandPathHashKeyInt(tempSlope.Key);
                try
                {
                    modelPara = m_NoiseModelParameters[hashKey] as NoiseModelParamsG2;
                    if (modelPara != null)
                    {
                        modelPara.TempSlope = tempSlope.Value;
                    }
                }
                catch
                {
                }
            }

            // Adds the bypass adjustment on top of the slope just loaded, so it must follow that
            // loop. Because the base loop reassigns TempSlope first, repeated loads don't stack
            // the adjustment for keys present in both tables.
            if (m_PreselBypassExist == true)
            {
                foreach (KeyValuePair<int, double> pbTempSlope in preselBypassTempSlopeInfo)
                {
                    int hashKey = BandPathHashKey.BuildBandPathHashKeyInt(pbTempSlope.Key);
                    try
                    {
                        modelPara = m_NoiseModelParameters[hashKey] as NoiseModelParamsG2;
                        if (modelPara != null)
                        {
                            modelPara.TempSlope = modelPara.TempSlope + pbTempSlope.Value;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    }


    /// <summary>
    /// Holds the noise model for one band path. It is filled piecewise by LoadNoiseModelParameters
    /// and read by CalculateDANL.
    /// </summary>
    public class NoiseModelParamsG2
    {
        private double[] m_frontEndNoiseNPRU;
        private double m_backEndNoiseNPRU;
        private double m_excessADCNoiseNPRU;
        private double[] m_ditherNoiseNPRU;
        private double[] m_prefilterNoiseNPRU;
        private double m_tempOfAlign;
        private double m_tempSlope;

        public NoiseModelParamsG2()
        {
            // Null means the path has no front-end table, and ComputeFrontEndNoiseDensity then
            // returns 0.
            m_frontEndNoiseNPRU = null;
            m_backEndNoiseNPRU = 0;
            m_excessADCNoiseNPRU = 0;
            // Four entries each, matching the dither and prefilter indexes 0..3 that CalculateDANL
            // can select.
            m_ditherNoiseNPRU = new double[4];
            m_prefilterNoiseNPRU = new double[4];
            m_tempOfAlign = 0;
            m_tempSlope = 0;
        }

        public double[] FrontEndNoiseNPRU
        {
            get { return m_frontEndNoiseNPRU; }
            set { m_frontEndNoiseNPRU = value; }
        }

        public double BackEndNoiseNPRU
        {
            get { return m_backEndNoiseNPRU; }
            set { m_backEndNoiseNPRU = value; }
        }

        public double ExcessADCNoiseNPRU
        {
            get { return m_excessADCNoiseNPRU; }
            set { m_excessADCNoiseNPRU = value; }
        }

        public double[] DitherNoiseNPRU
        {
            get { return m_ditherNoiseNPRU; }
            set { m_ditherNoiseNPRU = value; }
        }

        public double[] PrefilterNoiseNPRU
        {
            get { return m_prefilterNoiseNPRU; }
            set { m_prefilterNoiseNPRU = value; }
        }

        public double TempOfAlign
        {
            get { return m_tempOfAlign; }
            set { m_tempOfAlign = value; }
        }

        public double TempSlope
        {
            get { return m_tempSlope; }
            set { m_tempSlope = value; }
        }

    }

    /// <summary>
    /// Carries the settings that CalculateDANL and the attenuation correction read: attenuator,
    /// input, detector, RBW, dither and preamp states, plus the list of active sweep types.
    /// </summary>
    public class NoiseCorrectionCompensatorParams
    {
        /// <summary>
        /// Sizes the per-band preamp and flatness arrays, which are indexed by the integer value of
        /// MixFreqBandRouteSelectEnum.
        /// </summary>
        private const int NumBands = 27;

        // HwState values
        int m_MechAttenSetting;
        int m_FullBandMechAttenSetting;
        int m_EAttenSetting;
        bool m_EAttenState;
        bool m_DCCoupled;
        AcquisitionType m_SweptMode;
        int m_NumDetectors;
        DetectorMode m_Detector1;
        DetectorMode m_Detector2;
        DetectorMode m_Detector3;
        DetectorMode m_Detector4;
        VBWAverageType m_AvgType;
        double m_VBW;
        double m_RBW;
        RBWType m_RBWType;
        double m_NBWFactor;
        double m_Span;
        double m_SweepTime;
        int m_SweepPoints;

        // Aux signals
        bool m_IFStepGainState;
        bool m_PreSelectorState;
        bool m_LowBandSwitchOff;
        ADCDitherMode m_ADCDither;

        // Other values needed to calculate the noise
        double[] m_FlatnessVariation;
        double[] m_PreampGain;
        double m_NoiseCorrectionLimit;
        bool m_lowNoisePreampEnabled;
        SignalInput m_SignalInput;
        double[] m_IfFlatnessCorr;
        List<UserSweepTypeEnum>  m_ActiveSweepTypes;

        /// Initializes a new instance of the <see cref="NoiseCorrectionCompensatorParams"/> class.
        public NoiseCorrectionCompensatorParams()
        {
            m_MechAttenSetting = 0;
            m_FullBandMechAttenSetting = 0;
            m_EAttenSetting = 0;
            m_NumDetectors = 0;
            m_IFStepGainState = false;
            // The preselector starts on, and SignalInput starts as RFInput, so the external USB
            // preamp term applies by default when that compensator is bound.
            m_PreSelectorState = true;
            m_EAttenState = false;
            m_LowBandSwitchOff = false;
            m_ADCDither = ADCDitherMode.ADC_DITHER_NO_IF_STEP_GAIN;            
            m_PreampGain = new double[NumBands];
            m_FlatnessVariation = new double[NumBands];
            for (int i = 0; i < NumBands; i++)
            {
                m_PreampGain[i] = 0;
                m_FlatnessVariation[i] = 0;
            }
            m_SignalInput = SignalInput.RFInput;
            m_ActiveSweepTypes = new List<UserSweepTypeEnum>();
        }

        public int MechAttenSetting
        {
            get { return m_MechAttenSetting; }
            set { m_MechAttenSetting = value; }
        }
        public int FullBandMechAttenSetting
        {
            get { return m_FullBandMechAttenSetting; }
            set { m_FullBandMechAttenSetting = value; }
        }        
        public int EAttenSetting
        {
            get { return m_EAttenSetting; }
            set { m_EAttenSetting = value; }
        }
        public bool EAttenState
        {
            get { return m_EAttenState; }
            set { m_EAttenState = value; }
        }
        public bool DCCoupled
        {
            get { return m_DCCoupled; }
            set { m_DCCoupled = value; }
        }
        public AcquisitionType SweptMode
        {
            get { return m_SweptMode; }
            set { m_SweptMode = value; }
        }
        public int NumDetectors
        {
            get { return m_NumDetectors; }
            set { m_NumDetectors = value; }
        }
        public int SweepPoints
        {
            get { return m_SweepPoints; }
            set { m_SweepPoints = value; }
        }
        public double SweepTime
        {
            get { return m_SweepTime; }
            set { m_SweepTime = value; }
        }
        public double Span
        {
            get { return m_Span; }
            set { m_Span = value; }
        }
        public double RBW
        {
            get { return m_RBW; }
            set { m_RBW = value; }
        }
        public double VBW
        {
            get { return m_VBW; }
            set { m_VBW = value; }
        }
        public double NBWFactor
        {
            get { return m_NBWFactor; }
            set { m_NBWFactor = value; }
        }
        public RBWType RBWType
        {
            get { return m_RBWType; }
            set { m_RBWType = value; }
        }
        public VBWAverageType AvgType
        {
            get { return m_AvgType; }
            set { m_AvgType = value; }
        }
        public DetectorMode Detector1
        {
            get { return m_Detector1; }
            set { m_Detector1 = value; }
        }
        public DetectorMode Detector2
        {
            get { return m_Detector2; }
            set { m_Detector2 = value; }
        }
        public DetectorMode Detector3
        {
            get { return m_Detector3; }
            set { m_Detector3 = value; }
        }
        public DetectorMode Detector4
        {
            get { return m_Detector4; }
            set { m_Detector4 = value; }
        }
        public bool IFStepGainState
        {
            get { return m_IFStepGainState; }
            set { m_IFStepGainState = value; }
        }
        public double NoiseCorrectionLimit
        {
            get { return m_NoiseCorrectionLimit; }
            set { m_NoiseCorrectionLimit = value; }
        }
        public bool PreSelectorState
        {
            get { return m_PreSelectorState; }
            set { m_PreSelectorState = value; }
        }
        public bool LowBandSwitchOff
        {
            get { return m_LowBandSwitchOff; }
            set { m_LowBandSwitchOff = value; }
        }
        public ADCDitherMode ADCDither
        {
            get { return m_ADCDither; }
            set { m_ADCDither = value; }
        }
        public bool LowNoisePreampEnabled
        {
            get { return m_lowNoisePreampEnabled; }
            set { m_lowNoisePreampEnabled = value; }
        }
        public SignalInput SignalInput
        {
            get { return m_SignalInput; }
            set { m_SignalInput = value; }
        }

        /// <summary>
        /// Returns the live list without a copy. AddMixerType keeps it free of duplicates, and its
        /// order sets the order in which CalculateDANL processes sweep types.
        /// </summary>
        public IList<UserSweepTypeEnum> ActiveSweepTypes
        {
            get { return m_ActiveSweepTypes; }
        }

        public void CopyFrom(NoiseCorrectionCompensatorParams source)
        {
            m_MechAttenSetting = source.m_MechAttenSetting;
            m_EAttenSetting = source.m_EAttenSetting;
            m_EAttenState = source.m_EAttenState;
            m_SweptMode = source.m_SweptMode;
            m_NumDetectors = source.m_NumDetectors;
            m_SweepPoints = source.m_SweepPoints;
            m_SweepTime = source.m_SweepTime;
            m_Span = source.m_Span;
            m_RBW = source.m_RBW;
            m_VBW = source.m_VBW;
            m_NBWFactor = source.m_NBWFactor;
            m_RBWType = source.m_RBWType;
            m_AvgType = source.m_AvgType;
            m_Detector1 = source.m_Detector1;
            m_Detector2 = source.m_Detector2;
            m_Detector3 = source.m_Detector3;
            m_Detector4 = source.m_Detector4;
            m_IFStepGainState = source.m_IFStepGainState;
            m_NoiseCorrectionLimit = source.m_NoiseCorrectionLimit;
            m_PreSelectorState = source.m_PreSelectorState;
            m_LowBandSwitchOff = source.m_LowBandSwitchOff;
            m_ADCDither = source.m_ADCDither;
            m_SignalInput = source.m_SignalInput;
            // A new list is made, so adding or clearing sweep types on one object later does not
            // change the other.
            m_ActiveSweepTypes = new List<UserSweepTypeEnum>(source.m_ActiveSweepTypes);
            m_FullBandMechAttenSetting = source.m_FullBandMechAttenSetting;
        }

        public void SetPreampGain(MixFreqBandRouteSelectEnum band, double preampInDB)
        {
            m_PreampGain[(int)band] = preampInDB;
        }

        public double GetPreampGain(MixFreqBandRouteSelectEnum band)
        {
            // Band values of 27 or more read as 0 dB, which CalculateDANL treats as the preamp
            // being off.
            if ((int)band < m_PreampGain.Length)
                return m_PreampGain[(int)band];
            return 0;
        }

        public void SetFlatnessVariation(MixFreqBandRouteSelectEnum band, double flatnessVar)
        {
            m_FlatnessVariation[(int)band] = flatnessVar;
        }

        public double GetFlatnessVariation(MixFreqBandRouteSelectEnum band)
        {
            // Band values past the array read as 0.
            if ((int)band < m_FlatnessVariation.Length)
                return m_FlatnessVariation[(int)band];
            return 0;
        }

        public void SetIfFlatnessCorr(double[] ifFlatnessCorrArg)
        {
            m_IfFlatnessCorr = ifFlatnessCorrArg;
        }

        public double[] GetIfFlatnessCorr()
        {
            return m_IfFlatnessCorr;
        }

        public void ClearMixerTypes()
        {
            m_ActiveSweepTypes.Clear();
        }

        public void AddMixerType(UserSweepTypeEnum sweepType)
        {
            // Duplicates are ignored, and the position of the first addition is kept.
            if (!m_ActiveSweepTypes.Contains(sweepType))
            {
                m_ActiveSweepTypes.Add(sweepType);
            }
        }

        /// <summary>
        /// Get Active Segment
        /// </summary>
        public SweepSegmentInfo GetSegment(DataBucket bucket, SweepSegmentLookupTable segmentTable)
        {
            // Asks the lookup table for candidate segments at the bucket frequency and returns the
            // first one that matches the bucket's current mixing mode and contains the frequency,
            // with both ends inclusive. With no table, no candidates or no match it returns null.
            if (segmentTable != null)
            {
                IList<SweepSegmentInfo> segments = segmentTable.GetSegments(bucket.Frequency);
                if (segments != null)
                {
                    for (int i = 0; i < segments.Count; i++)
                    {
                        SweepSegmentInfo segment = segments[i];
                        if (segment.UserSweepType == bucket.CurrentMixingMode &&
                            bucket.Frequency >= segment.StartFreq && bucket.Frequency <= segment.StopFreq)
                        {
                            return segment;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Get the Atten Optimization value for the specified bucket
        /// </summary>
        public double GetAifAtten(DataBucket bucket, SweepSegmentLookupTable segmentTable)
        {
            // Stays 0 when there is no table or no segment matches the bucket.
            double aifAtten = 0.0f;
            if (segmentTable != null)
            {
                SweepSegmentInfo info = GetSegment(bucket, segmentTable);
                if (info != null)
                {
                    aifAtten = info.AifAttenValue;
                }
            }
            return aifAtten;
        }
    }
}
