/*
 * Computes displayed average noise level corrections for a list of data buckets from a
 * per-band-path noise model. Bind fetches the gain and frequency-response compensators, and ReBind
 * fetches an optional external USB preamp compensator. CalculateDANL needs the first two bound,
 * plus the noise table and band stop frequencies filled by subclasses from cal file events. For
 * each bucket it sums five linear noise densities, scales them by temperature and attenuation
 * factors, and converts the total to dB. It then adds the base class's per-detector marker
 * correction.
 */
namespace HADS
{
    using Agilent.Physics;
    using Agilent.SA.CommonBaseband.HWControl;
    using Agilent.SAPhysics.Interfaces.Signal;
    using Keysight.Physics;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class NoiseCorrectionCompensatorG1 : NoiseCorrectionCompensatorBase
    {
        /// <summary>
        /// 27 slots indexed by the numeric value of the mixing band; each serves as the divisor of
        /// the sloped noise term.
        /// </summary>
        protected double[] m_BandStopFrequencies;
        /// <summary>
        /// A single excess ADC density shared by every band path.
        /// </summary>
        protected double m_ExcessADCNoiseDensityNPRU;
        /// <summary>
        /// Maps band-path key strings to NoiseModelParameters; the table stays empty until cal file
        /// rows arrive.
        /// </summary>
        protected System.Collections.Hashtable m_NoiseModelParameters;
        /// <summary>
        /// dB offset added to the excess ADC gain; it stays 0 unless a subclass sets
        /// RfPreselSecondInputOffset.
        /// </summary>
        protected double m_rfPreselSecondInputOffset;
        protected GainCompensator m_GainComp;
        protected FreqRespCompensator m_FreqRespComp;
        protected ExternalUsbPreampCompensator m_ExtUsbComp;

        public NoiseCorrectionCompensatorG1()
        {
            this.m_ExcessADCNoiseDensityNPRU = 0.0;
            this.m_rfPreselSecondInputOffset = 0.0;
            this.m_NoiseModelParameters = new System.Collections.Hashtable();
            this.m_BandStopFrequencies = new double[0x1b];
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            this.m_GainComp = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            this.m_FreqRespComp = hwMgr.GetHardware("FrequencyResponseCompensator") as FreqRespCompensator;
        }

        /// <summary>
        /// Band-dependent values are recomputed only when a bucket's MixFreqBand differs from the
        /// previous bucket's, so runs of same-band buckets reuse them. Per-bucket work covers the
        /// flatness and temperature corrections, the gains derived from them, the sloped term and
        /// the external preamp adjustment. Buckets before startIdx are left untouched.
        /// </summary>
        public override void CalculateDANL(NoiseCorrectionCompensatorParams parms, List<DataBucket> bucketList, SweepSegmentLookupTable segmentTable, int startIdx, bool flagError)
        {
            double corrInDB = 0.0;
            double inputNoiseGainInDB = 0.0;
            double excessAdcNoiseGainInDB = 0.0;
            double measuredAifAttenInDB = 0.0;
            double aifAttenOffsetInDB = 0.0;
            double inputNoiseGain = 0.0;
            double inputNoiseDensity = 0.0;
            double backEndNoiseDensity = 0.0;
            double backEndNoiseGainInDB = 0.0;
            double slopedInputNoiseDensity = 0.0;
            double tempCorrInDB = 0.0;
            double backEndNoiseGain = 0.0;
            double attenCorrInDB = 0.0;
            double excessAdcNoiseDensity = 0.0;
            double tempCorr = 0.0;
            double preampGainInDB = 0.0;
            double systemGainInDB = 0.0;
            double slopedInputNoise = 0.0;
            double flatInputNoise = 0.0;
            double attenCorr = 0.0;
            double excessAdcNoiseGain = 0.0;
            double excessAdcNoise = 0.0;
            double noiseDensity = 0.0;
            double backEndNoise = 0.0;
            double noiseCorrInDB = 0.0;
            double bandStopFrequency = 0.0;
            double flatnessVariationLimit = 1.0;
            DataBucket bucket = null;
            string key = null;
            int bucketIndex = 0;
            int ifFlatnessIndex = 0;
            if (bucketList.Count < 1)
            {
                return;
            }
            // Both correction arrays depend only on parms, so they are computed once per call.
            double[] attenCorrections = this.CalculateAttenuationCorrection(parms);
            double[] markerCorrections = this.CalculateMarkerNoiseCorrection(parms);
            // With IF step gain on, the excess ADC term adds nothing to the sum.
            if (!parms.IFStepGainState)
            {
                excessAdcNoiseDensity = this.m_ExcessADCNoiseDensityNPRU;
            }
            else
            {
                excessAdcNoiseDensity = 0.0;
            }
            NoiseModelParameters parameters = null;
            MixFreqBandRouteSelectEnum currentBand = MixFreqBandRouteSelectEnum.InvalidBand;
            bool backEndInFlatTerm = false;
            bool fftMeasurement = (parms.SweptMode == AcquisitionType.FFTMeasurement) ? true : false;
            // Non-FFT calls keep this 1024-entry zero array, which is never read because the IF
            // flatness branch also requires fftMeasurement.
            double[] ifFlatnessCorr = new double[0x400];
            if (fftMeasurement)
            {
                ifFlatnessCorr = parms.GetIfFlatnessCorr();
            }
            double ifFlatness = 0.0;
            // ifFlatnessIndex starts at 0 whatever startIdx is, so the first processed bucket
            // takes the first IF flatness entry.
            for (bucketIndex = startIdx; bucketIndex < bucketList.Count; bucketIndex++)
            {
                bucket = bucketList[bucketIndex];
                if (currentBand != bucket.MixFreqBand)
                {
                    currentBand = bucket.MixFreqBand;
                    double flatnessVariation = parms.GetFlatnessVariation(currentBand);
                    double aifAttenInDB = Math.Ceiling(parms.GetAifAtten(bucket, segmentTable));
                    double referenceAifAttenValueInDB = this.m_GainComp.ReferenceAifAttenValueInDB;
                    // The AIF attenuation is rounded up to whole dB before lookup; aifAttenOffsetInDB
                    // is its measured offset from the reference setting.
                    measuredAifAttenInDB = this.m_GainComp.GetMeasuredAifAttenValueInDB((int) aifAttenInDB);
                    aifAttenOffsetInDB = measuredAifAttenInDB - this.m_GainComp.GetMeasuredAifAttenValueInDB((int) referenceAifAttenValueInDB);
                    // RFBand0 uses mechanical plus electronic attenuation; all other bands use
                    // mechanical only.
                    if (currentBand == MixFreqBandRouteSelectEnum.RFBand0)
                    {
                        attenCorrInDB = attenCorrections[0];
                    }
                    else
                    {
                        attenCorrInDB = attenCorrections[1];
                    }
                    // dB to linear power is 10^(x/10); for example, 3 dB gives about 2.0.
                    attenCorr = Math.Pow(10.0, attenCorrInDB / 10.0);
                    bandStopFrequency = this.m_BandStopFrequencies[(int) currentBand];
                    bool preampOn = (parms.GetPreampGain(currentBand) == 0.0) ? false : true;
                    bool preSelectorState = parms.PreSelectorState;
                    bool eAttenState = parms.EAttenState;
                    bool lowBandSwitchOff = parms.LowBandSwitchOff;
                    key = BandPathHashKey.BuildBandPathHashKey(currentBand, preSelectorState, preampOn, eAttenState, lowBandSwitchOff, false);
                    // The key combines band, preselector, preamp, electronic attenuator and
                    // low-band switch state with a final false flag. It must equal a key filled by
                    // a row-change handler for this path's terms to be found.
                    parameters = (NoiseModelParameters) this.m_NoiseModelParameters[key];
                    inputNoiseDensity = parameters.InputNoiseDensity;
                    backEndNoiseDensity = parameters.BackEndNoiseDensity;
                    double flatInputNoiseDensity = parameters.FlatInputNoiseDensity;
                    slopedInputNoiseDensity = parameters.SlopedInputNoiseDensity;
                    // Temperature model in dB: a current temperature of 35, a reference of 25 and
                    // a slope of 0.02 give 0.2 dB, a factor of about 1.047.
                    tempCorrInDB = (this.m_FreqRespComp.CurrentTemperature - parameters.TempAtNoiseCorrectionAdj) * parameters.NoiseCorrectionTempSlope;
                    tempCorr = Math.Pow(10.0, tempCorrInDB / 10.0);
                    // The system gain is fetched again whenever the band changes.
                    systemGainInDB = this.m_GainComp.GetSystemGainInDBPerPath(currentBand, preSelectorState, preampOn, eAttenState, lowBandSwitchOff, IFTypes.Signal, AIFSignalRouteConfig.DualIFConfiguration.Single, SoftwarePreselectionType.none, ImageShiftFrequency.None);
                    preampGainInDB = parms.GetPreampGain(currentBand);
                    flatInputNoise = flatInputNoiseDensity;
                    // When flatness variation exceeds 1.0 and the back-end density is negative,
                    // that density is moved into the flat term, which carries no bucket gain. The
                    // gain-scaled back-end term is then zeroed below.
                    if ((flatnessVariation > flatnessVariationLimit) && (backEndNoiseDensity < 0.0))
                    {
                        flatInputNoise += backEndNoiseDensity;
                        backEndInFlatTerm = true;
                    }
                    else
                    {
                        backEndInFlatTerm = false;
                    }
                }
                // Bucket corrections count only when the frequency-response compensator has them
                // switched on. The input noise gain is their sum minus the path's system gain.
                corrInDB = 0.0;
                if (this.m_FreqRespComp.FlatnessCorrections)
                {
                    corrInDB += bucket.FlatnessCorrection;
                }
                if (this.m_FreqRespComp.TemperatureCorrections)
                {
                    corrInDB += bucket.TemperatureCorrection;
                }
                inputNoiseGainInDB = corrInDB - systemGainInDB;
                // IF flatness entries are used one per bucket, and once they run out the term is
                // 0. A null array falls back to the gains used for non-FFT acquisitions.
                if (fftMeasurement && (ifFlatnessCorr != null))
                {
                    if (ifFlatnessIndex <= (ifFlatnessCorr.Length - 1))
                    {
                        ifFlatness = ifFlatnessCorr[ifFlatnessIndex];
                        ifFlatnessIndex++;
                    }
                    else
                    {
                        ifFlatness = 0.0;
                    }
                    backEndNoiseGainInDB = (inputNoiseGainInDB + aifAttenOffsetInDB) + ifFlatness;
                    excessAdcNoiseGainInDB = ((inputNoiseGainInDB + aifAttenOffsetInDB) + ifFlatness) - preampGainInDB;
                }
                else
                {
                    backEndNoiseGainInDB = inputNoiseGainInDB + aifAttenOffsetInDB;
                    // The excess ADC gain equals the back-end gain minus the preamp gain; the
                    // second-input offset is added next.
                    excessAdcNoiseGainInDB = (inputNoiseGainInDB + aifAttenOffsetInDB) - preampGainInDB;
                }
                excessAdcNoiseGainInDB += RfPreselSecondInputOffset;
                inputNoiseGain = Math.Pow(10.0, inputNoiseGainInDB / 10.0);
                excessAdcNoiseGain = Math.Pow(10.0, excessAdcNoiseGainInDB / 10.0);
                backEndNoiseGain = Math.Pow(10.0, backEndNoiseGainInDB / 10.0);
                double inputNoise = inputNoiseDensity * inputNoiseGain;
                if (backEndInFlatTerm)
                {
                    backEndNoise = 0.0;
                }
                else
                {
                    backEndNoise = backEndNoiseDensity * backEndNoiseGain;
                }
                // Bucket frequency is floored at 1.0 before scaling. For example, a sloped density
                // of 0.2 at half the band stop frequency contributes 0.1.
                double bucketFrequency = Math.Max(bucket.Frequency, 1.0);
                slopedInputNoise = slopedInputNoiseDensity * (bucketFrequency / bandStopFrequency);
                excessAdcNoise = excessAdcNoiseDensity * excessAdcNoiseGain;
                // All five terms are linear densities and add directly; the temperature and
                // attenuation factors then scale the total.
                noiseDensity = (inputNoise + backEndNoise) + flatInputNoise + slopedInputNoise + excessAdcNoise;
                noiseDensity = (noiseDensity * tempCorr) * attenCorr;
                // This adjustment applies only when ReBind found the preamp and SignalInput is 0.
                // An exactly zero density is replaced by the preamp's own density. Otherwise 0.005
                // is subtracted, the remainder is divided by the preamp power gain, and the preamp
                // density is added.
                if ((this.m_ExtUsbComp != null) && (parms.SignalInput == 0))
                {
                    if (noiseDensity == 0.0)
                    {
                        noiseDensity = this.m_ExtUsbComp.GetNoiseDensity_NPRU(bucket.Frequency);
                    }
                    else
                    {
                        noiseDensity = ((noiseDensity - 0.005) / this.m_ExtUsbComp.GetPreampGainAsPower(bucket.Frequency)) + this.m_ExtUsbComp.GetNoiseDensity_NPRU(bucket.Frequency);
                    }
                }
                // The floor keeps Log10 defined and bounds the result: 0.001 gives 10·log10(0.001)
                // − 150 = −180 dB.
                noiseDensity = Math.Max(noiseDensity, 0.001);
                noiseCorrInDB = (10.0 * Math.Log10(noiseDensity)) + -150.0;
                bucket.NoiseCorrectionForDetector1 = noiseCorrInDB + markerCorrections[0];
                // The detector 2 and 3 fields are written only when that many detectors are
                // active; otherwise they keep the bucket's existing values.
                if (parms.NumDetectors >= 2)
                {
                    bucket.NoiseCorrectionForDetector2 = noiseCorrInDB + markerCorrections[1];
                }
                if (parms.NumDetectors >= 3)
                {
                    bucket.NoiseCorrectionForDetector3 = noiseCorrInDB + markerCorrections[2];
                }
            }
        }

        /// <summary>
        /// Index 1 holds mechanical attenuation only, and index 0 adds electronic attenuation when
        /// it is on. For example, a measured 10.2 dB mechanical and 6.1 dB electronic give [16.3,
        /// 10.2].
        /// </summary>
        protected virtual double[] CalculateAttenuationCorrection(NoiseCorrectionCompensatorParams parms)
        {
            double[] corrections = new double[FREQBANDGROUPS];
            double attenInDB = this.m_GainComp.GetMeasuredMechAttenValueInDB(parms.MechAttenSetting);
            corrections[1] = attenInDB;
            if (parms.EAttenState)
            {
                attenInDB += this.m_GainComp.GetMeasuredElecAttenValueInDB(parms.EAttenSetting);
            }
            corrections[0] = attenInDB;
            return corrections;
        }

        protected double RfPreselSecondInputOffset
        {
            get
            {
                return this.m_rfPreselSecondInputOffset;
            }
            set
            {
                this.m_rfPreselSecondInputOffset = value;
            }
        }

        /// <summary>
        /// The preamp compensator is fetched again before the base rebind. If the device is absent
        /// or of another type, the field is null and CalculateDANL skips the USB adjustment.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            this.m_ExtUsbComp = hwMgr.GetHardware("ExternalUsbPreampCompensator") as ExternalUsbPreampCompensator;
            return base.ReBind(hwMgr);
        }
    }
}
