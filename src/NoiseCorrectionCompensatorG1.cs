namespace HADS
{
    using Agilent.Physics;
    using Agilent.SA.CommonBaseband.HWControl;
    using Agilent.SAPhysics.Interfaces.Signal;
    using Keysight.Physics;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Combines the per band/path noise model with attenuation, gain, temperature, preamp and
    /// detector offsets to give per-bucket noise corrections.
    /// </summary>
    public class NoiseCorrectionCompensatorG1 : NoiseCorrectionCompensatorBase
    {
        protected double[] m_BandStopFrequencies;
        protected double m_ExcessADCNoiseDensityNPRU;
        protected System.Collections.Hashtable m_NoiseModelParameters;
        protected double m_rfPreselSecondInputOffset;
        protected GainCompensator m_GainComp;
        protected FreqRespCompensator m_FreqRespComp;
        protected ExternalUsbPreampCompensator m_ExtUsbComp;

        public NoiseCorrectionCompensatorG1()
        {
            this.m_ExcessADCNoiseDensityNPRU = 0.0;
            this.m_rfPreselSecondInputOffset = 0.0;
            this.m_NoiseModelParameters = new System.Collections.Hashtable();
            // 27 slots; the band enum value is used directly as an index into this array.
            this.m_BandStopFrequencies = new double[0x1b];
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            this.m_GainComp = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            this.m_FreqRespComp = hwMgr.GetHardware("FrequencyResponseCompensator") as FreqRespCompensator;
        }

        /// <summary>
        /// Fills NoiseCorrectionForDetector1 to 3 for the buckets from startIdx onward.
        /// Band-dependent terms are recomputed only when the mixing band changes between
        /// consecutive buckets.
        /// </summary>
        public override void CalculateDANL(NoiseCorrectionCompensatorParams parms, List<DataBucket> bucketList, SweepSegmentLookupTable segmentTable, int startIdx, bool flagError)
        {
            double num = 0.0;
            double num2 = 0.0;
            double num3 = 0.0;
            double num4 = 0.0;
            double num5 = 0.0;
            double num6 = 0.0;
            double num7 = 0.0;
            double num8 = 0.0;
            double num9 = 0.0;
            double num10 = 0.0;
            double num11 = 0.0;
            double num12 = 0.0;
            double num13 = 0.0;
            double num14 = 0.0;
            double num15 = 0.0;
            double num16 = 0.0;
            double num17 = 0.0;
            double num18 = 0.0;
            double num19 = 0.0;
            double num20 = 0.0;
            double num21 = 0.0;
            double num22 = 0.0;
            double num23 = 0.0;
            double num24 = 0.0;
            double num25 = 0.0;
            double num26 = 0.0;
            double num27 = 1.0;
            DataBucket bucket = null;
            string key = null;
            int num28 = 0;
            int num29 = 0;
            if (bucketList.Count < 1)
            {
                return;
            }
            double[] numArray = this.CalculateAttenuationCorrection(parms);
            double[] numArray2 = this.CalculateMarkerNoiseCorrection(parms);
            // Excess ADC noise counts only while IF step gain is off.
            if (!parms.IFStepGainState)
            {
                num14 = this.m_ExcessADCNoiseDensityNPRU;
            }
            else
            {
                num14 = 0.0;
            }
            NoiseModelParameters parameters = null;
            MixFreqBandRouteSelectEnum invalidBand = MixFreqBandRouteSelectEnum.InvalidBand;
            bool flag4 = false;
            bool flag5 = (parms.SweptMode == AcquisitionType.FFTMeasurement) ? true : false;
            // The 1024-entry zero array is replaced only in FFT measurement mode; it is read one
            // entry per bucket, and buckets past its end get 0.
            double[] ifFlatnessCorr = new double[0x400];
            if (flag5)
            {
                ifFlatnessCorr = parms.GetIfFlatnessCorr();
            }
            double num31 = 0.0;
            for (num28 = startIdx; num28 < bucketList.Count; num28++)
            {
                bucket = bucketList[num28];
                if (invalidBand != bucket.MixFreqBand)
                {
                    invalidBand = bucket.MixFreqBand;
                    double num30 = parms.GetFlatnessVariation(invalidBand);
                    double num32 = Math.Ceiling(parms.GetAifAtten(bucket, segmentTable));
                    double referenceAifAttenValueInDB = this.m_GainComp.ReferenceAifAttenValueInDB;
                    // The AIF attenuation is rounded up to whole dB before lookup; num5 is its
                    // measured offset from the reference setting.
                    num4 = this.m_GainComp.GetMeasuredAifAttenValueInDB((int) num32);
                    num5 = num4 - this.m_GainComp.GetMeasuredAifAttenValueInDB((int) referenceAifAttenValueInDB);
                    if (invalidBand == MixFreqBandRouteSelectEnum.RFBand0)
                    {
                        num13 = numArray[0];
                    }
                    else
                    {
                        num13 = numArray[1];
                    }
                    num20 = Math.Pow(10.0, num13 / 10.0);
                    num26 = this.m_BandStopFrequencies[(int) invalidBand];
                    bool flag6 = (parms.GetPreampGain(invalidBand) == 0.0) ? false : true;
                    bool preSelectorState = parms.PreSelectorState;
                    bool eAttenState = parms.EAttenState;
                    bool lowBandSwitchOff = parms.LowBandSwitchOff;
                    key = BandPathHashKey.BuildBandPathHashKey(invalidBand, preSelectorState, flag6, eAttenState, lowBandSwitchOff, false);
                    // The entry must exist; a key with no calibration rows gives null and the next
                    // line throws.
                    parameters = (NoiseModelParameters) this.m_NoiseModelParameters[key];
                    num7 = parameters.InputNoiseDensity;
                    num8 = parameters.BackEndNoiseDensity;
                    double flatInputNoiseDensity = parameters.FlatInputNoiseDensity;
                    num10 = parameters.SlopedInputNoiseDensity;
                    // The temperature term is in dB, converted to a power ratio below.
                    num11 = (this.m_FreqRespComp.CurrentTemperature - parameters.TempAtNoiseCorrectionAdj) * parameters.NoiseCorrectionTempSlope;
                    num15 = Math.Pow(10.0, num11 / 10.0);
                    // The system gain is fetched again whenever the band changes.
                    num17 = this.m_GainComp.GetSystemGainInDBPerPath(invalidBand, preSelectorState, flag6, eAttenState, lowBandSwitchOff, IFTypes.Signal, AIFSignalRouteConfig.DualIFConfiguration.Single, SoftwarePreselectionType.none, ImageShiftFrequency.None);
                    num16 = parms.GetPreampGain(invalidBand);
                    num19 = flatInputNoiseDensity;
                    // When flatness variation exceeds 1 dB and the back-end density is negative,
                    // that density is folded into the flat term and the gain-scaled back-end term
                    // is dropped.
                    if ((num30 > num27) && (num8 < 0.0))
                    {
                        num19 += num8;
                        flag4 = true;
                    }
                    else
                    {
                        flag4 = false;
                    }
                }
                num = 0.0;
                if (this.m_FreqRespComp.FlatnessCorrections)
                {
                    num += bucket.FlatnessCorrection;
                }
                if (this.m_FreqRespComp.TemperatureCorrections)
                {
                    num += bucket.TemperatureCorrection;
                }
                num2 = num - num17;
                if (flag5 && (ifFlatnessCorr != null))
                {
                    if (num29 <= (ifFlatnessCorr.Length - 1))
                    {
                        num31 = ifFlatnessCorr[num29];
                        num29++;
                    }
                    else
                    {
                        num31 = 0.0;
                    }
                    num9 = (num2 + num5) + num31;
                    num3 = ((num2 + num5) + num31) - num16;
                }
                else
                {
                    num9 = num2 + num5;
                    num3 = (num2 + num5) - num16;
                }
                num3 += RfPreselSecondInputOffset;
                num6 = Math.Pow(10.0, num2 / 10.0);
                num21 = Math.Pow(10.0, num3 / 10.0);
                num12 = Math.Pow(10.0, num9 / 10.0);
                double num33 = num7 * num6;
                if (flag4)
                {
                    num24 = 0.0;
                }
                else
                {
                    num24 = num8 * num12;
                }
                // Frequency is clamped to at least 1 so the sloped term is never zero or negative;
                // the stop frequency of the band sets the slope scale.
                double num34 = Math.Max(bucket.Frequency, 1.0);
                num18 = num10 * (num34 / num26);
                num22 = num14 * num21;
                num23 = (num33 + num24) + num19 + num18 + num22;
                num23 = (num23 * num15) * num20;
                if ((this.m_ExtUsbComp != null) && (parms.SignalInput == 0))
                {
                    // With the external USB preamp on input 0, the internal noise is referred back
                    // through the preamp gain and the preamp's own noise density is added.
                    if (num23 == 0.0)
                    {
                        num23 = this.m_ExtUsbComp.GetNoiseDensity_NPRU(bucket.Frequency);
                    }
                    else
                    {
                        num23 = ((num23 - 0.005) / this.m_ExtUsbComp.GetPreampGainAsPower(bucket.Frequency)) + this.m_ExtUsbComp.GetNoiseDensity_NPRU(bucket.Frequency);
                    }
                }
                // Floors the density at 0.001 so Log10 stays finite: 10*log10(0.001) - 150 = -180
                // dB.
                num23 = Math.Max(num23, 0.001);
                num25 = (10.0 * Math.Log10(num23)) + -150.0;
                bucket.NoiseCorrectionForDetector1 = num25 + numArray2[0];
                if (parms.NumDetectors >= 2)
                {
                    bucket.NoiseCorrectionForDetector2 = num25 + numArray2[1];
                }
                if (parms.NumDetectors >= 3)
                {
                    bucket.NoiseCorrectionForDetector3 = num25 + numArray2[2];
                }
            }
        }

        /// <summary>
        /// Slot 1 holds mechanical attenuation only; slot 0 adds electronic attenuation when it is
        /// on, and is used for the low band.
        /// </summary>
        protected virtual double[] CalculateAttenuationCorrection(NoiseCorrectionCompensatorParams parms)
        {
            double[] numArray = new double[2];
            double num = this.m_GainComp.GetMeasuredMechAttenValueInDB(parms.MechAttenSetting);
            numArray[1] = num;
            if (parms.EAttenState)
            {
                num += this.m_GainComp.GetMeasuredElecAttenValueInDB(parms.EAttenSetting);
            }
            numArray[0] = num;
            return numArray;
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
        /// The external USB preamp compensator is fetched again at every rebind; null means no
        /// preamp correction.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            this.m_ExtUsbComp = hwMgr.GetHardware("ExternalUsbPreampCompensator") as ExternalUsbPreampCompensator;
            return base.ReBind(hwMgr);
        }
    }
}
