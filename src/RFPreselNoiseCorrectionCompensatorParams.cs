using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// This class contains RFPresel variations in addition to noise correction compensation params
    /// </summary>
    public class RFPreselNoiseCorrectionCompensatorParams : NoiseCorrectionCompensatorParams
    {
        // this is an array of doubles that will store values indexed by RFPresel band as index. 
        //This will store the preamp gain for each RFPresel band.
        private double[] m_RFPreselPreampGain;
        //This stores the flatness variation for each band.
        private double[] m_RFPreselFlatnessVariation;
        private bool m_RfPreselSecondInputSelected;

        /// <summary>
        /// Constructor
        /// </summary>
        public RFPreselNoiseCorrectionCompensatorParams()
        {
            // One slot per enum value, so indexing by (int)band assumes the band values run from 0
            // to count-1 without gaps.
            Array RFPreselBands = Enum.GetValues(typeof(RFPresel_BandLockEnum));
            m_RFPreselPreampGain = new double[RFPreselBands.Length];
            m_RFPreselFlatnessVariation = new double[RFPreselBands.Length];
            for (int bandIndex = 0; bandIndex < RFPreselBands.Length; bandIndex++)
            {
                // Every band starts with zero gain and zero flatness variation until a setter
                // fills it in.
                m_RFPreselPreampGain[bandIndex] = 0.0;
                m_RFPreselFlatnessVariation[bandIndex] = 0.0;
            }
        }

        /// <summary>
        /// Added Property for currently selected input
        /// </summary>
        public bool RfPreselSecondInputSelected
        {
            get
            {
                return m_RfPreselSecondInputSelected;
            }
            set
            {
                m_RfPreselSecondInputSelected = value;
            }
        }

        /// <summary>
        /// Copies the base params and the selected input from the source
        /// </summary>
        public void CopyFrom(RFPreselNoiseCorrectionCompensatorParams source)
        {
            // Only the base settings and the input flag are copied; this object keeps its own
            // per-band gain and flatness arrays.
            base.CopyFrom(source);
            this.m_RfPreselSecondInputSelected = source.m_RfPreselSecondInputSelected;
        }

        /// <summary>
        /// This function copies the source noise cor params into the subclass
        /// </summary>
        /// <param name="Params"></param>
        public void CopyNoiseCorrParams(NoiseCorrectionCompensatorParams Params)
        {
            // Copies just these listed fields from a base-class object, leaving the input flag and
            // the per-band arrays as they are.
            this.AvgType = Params.AvgType;
            this.Detector1 = Params.Detector1;
            this.Detector2 = Params.Detector2;
            this.Detector3 = Params.Detector3;
            this.Detector4 = Params.Detector4;
            this.EAttenSetting = Params.EAttenSetting;
            this.EAttenState = Params.EAttenState;
            this.MechAttenSetting = Params.MechAttenSetting;
            this.PreSelectorState = Params.PreSelectorState;
            this.RBW = Params.RBW;
            this.Span = Params.Span;
            this.SweepPoints = Params.SweepPoints;
            this.SweepTime = Params.SweepTime;
            this.SweptMode = Params.SweptMode;
            this.VBW = Params.VBW;
            this.RBWType = Params.RBWType;
            this.NumDetectors = Params.NumDetectors;
            this.NBWFactor = Params.NBWFactor;
            this.LowBandSwitchOff = Params.LowBandSwitchOff;
            this.IFStepGainState = Params.IFStepGainState;
        }

        /// <summary>
        /// stores the preamp gain for the passed in RFPresel band.
        /// </summary>
        /// <param name="band"></param>
        /// <param name="preampInDB"></param>
        public void SetRFPreselPreampGain(RFPresel_BandLockEnum band, double preampInDB)
        {
            // There is no range check here, so a band cast at or beyond the array length, or a
            // negative one, throws IndexOutOfRangeException.
            this.m_RFPreselPreampGain[(int)band] = preampInDB;
        }

        /// <summary>
        /// Returns the preamp gain for the passed in RFPresel band.
        /// </summary>
        /// <param name="band"></param>
        /// <returns></returns>
        public double GetRFPreselPreampGain(RFPresel_BandLockEnum band)
        {
            // A band past the array end reads as 0 dB instead of throwing; a negative cast still
            // throws.
            if ((int)band < m_RFPreselPreampGain.Length)
            {
                return this.m_RFPreselPreampGain[(int)band];
            }
            return 0;
        }

        /// <summary>
        /// stores the flatness variation for the passed in RFPresel band.
        /// </summary>
        /// <param name="band"></param>
        /// <param name="flatnessVar"></param>
        public void SetRFPreselFlatnessVariation(RFPresel_BandLockEnum band, double flatnessVar)
        {
            // As with the preamp gain, an out-of-range band throws here instead of being ignored.
            this.m_RFPreselFlatnessVariation[(int)band] = flatnessVar;
        }

        /// <summary>
        /// Returns the flatness variation for the passed in RFPresel band.
        /// </summary>
        /// <param name="band"></param>
        /// <returns></returns>
        public double GetRFPreselFlatnessVariation(RFPresel_BandLockEnum band)
        {
            // A band past the array end reads as zero variation, the same as an unset band.
            if ((int)band < m_RFPreselFlatnessVariation.Length)
            {
                return this.m_RFPreselFlatnessVariation[(int)band];
            }
            return 0;
        }
    }
}
