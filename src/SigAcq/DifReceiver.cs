using System;
using System.Collections.Generic;
using System.Collections;

using Agilent.Physics.Data;

using Agilent.Physics;
using Agilent.Physics.Abstractions;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.Interfaces.Digital;
using Agilent.SAPhysics.Interfaces.Mixers;
using Agilent.SAPhysics.Interfaces.Instrument;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Data.MsgData;
using Agilent.Physics.Utility;
using Agilent.SAPhysics.ExternalSourceDriver;

using Measurements;
using HADS.MeasHWLogical;


namespace HADS.SigAcq {
    /// <summary>
    /// Base for a digital IF receiver that combines stored per-channel amplitude and phase
    /// corrections into one normalized complex correction filter and tracks the level offset that
    /// normalization introduces.
    /// </summary>
    public abstract class DIFReceiver : LogicalMeasHW {
        protected ReceiverFlatnessSet m_FlatnessSet;
        /// <summary>
        /// Set by every add or remove of a correction so the combined filter is known to need
        /// recomputing.
        /// </summary>
        protected bool m_correctionFilterStale;

        protected double[] m_FinalFlatness;
        protected double[] m_FinalPhase;
        protected double m_FlatnessVideoShift;
        protected double[] m_FinalFlatnessPower;
        protected double[] m_window;
        protected double[] m_ExtendedWindow;
        protected bool m_UseChannelFilterForFlatness;
        protected bool m_rotateSpectrum;
        protected double[] m_ShiftedArray;
        protected double[] m_FlatnessFilterInitialTaps;
        protected double[] m_FlatnessFilterTaps;
        protected double[] m_Filter;
        protected double[] m_ResultantFlatnessFilter;
        protected double[] m_ResultantPhaseFilter;
        protected double m_FlatnessFilterGain;
        protected double[] m_realData;
        protected double[] m_imgData;
        //these are for anialias correction
        protected double[] m_antiAliasLogAmpData;
        protected double[] m_antiAliasPhaseData;
        protected double[] m_antiAliasRealData;
        protected double[] m_antiAliasImgData;
        protected int[] m_FIRRealData;
        protected int[] m_FIRImgData;
        protected double m_AntiAliasMaxValue;

        /// <summary>
        /// All per-point work arrays are sized from CorrectionFilterSize, so a subclass that
        /// overrides it gets matching buffers here.
        /// </summary>
        public DIFReceiver() : base() {
            m_FlatnessSet = new ReceiverFlatnessSet();

            m_realData = new double[CorrectionFilterSize];
            m_imgData = new double[CorrectionFilterSize];
            m_antiAliasLogAmpData = new double[CorrectionFilterSize];
            m_antiAliasPhaseData = new double[CorrectionFilterSize];
            m_antiAliasRealData = new double[CorrectionFilterSize];
            m_antiAliasImgData = new double[CorrectionFilterSize];
            m_FIRRealData = new int[CorrectionFilterSize];
            m_FIRImgData = new int[CorrectionFilterSize];
            for (int n = 0; n < CorrectionFilterSize; n++) {
                m_realData[n] = 0;
                m_imgData[n] = 0;
                m_antiAliasLogAmpData[n] = 0;
                m_antiAliasPhaseData[n] = 0;
                m_antiAliasRealData[n] = 0;
                m_antiAliasImgData[n] = 0;
                m_FIRRealData[n] = 0;
                m_FIRImgData[n] = 0;
            }

            m_UseChannelFilterForFlatness = true;
        }
        ~DIFReceiver() {
        }

        public override void Bind(HardwareManager hwMgr) {
            ReBind(hwMgr);
        }
        public override bool ReBind(HardwareManager hwMgr) {
            return false;
        }

        public override void Init() {
            InitHardware();
        }

        private void InitHardware() {
        }

        public virtual int CorrectionFilterSize {
            get {
                return 2048;
            }
        }

        public virtual double GetBW {
            get {
                return 10e6;
            }
        }

        public double FlatnessVideoShift {
            get { return m_FlatnessVideoShift; }
        }

        /// <summary>
        /// Only arrays of exactly CorrectionFilterSize points are accepted, because ComputeFlatness
        /// sums them index by index into arrays of that size.
        /// </summary>
        public bool AddFlatnessCorrection(int channel, double[] values) {
            if (channel >= 0 && channel < m_FlatnessSet.FlatnessData.Length) {
                if (values.Length != CorrectionFilterSize) {
                    return false;
                }
                m_FlatnessSet.FlatnessData[channel].Add(values);
                m_correctionFilterStale = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for any valid channel even when the array was not stored.
        /// </summary>
        public bool RemoveFlatnessCorrection(int channel, double[] values) {
            if (channel >= 0 && channel < m_FlatnessSet.FlatnessData.Length) {
                m_FlatnessSet.FlatnessData[channel].Remove(values);
                m_correctionFilterStale = true;
                return true;
            }
            return false;
        }

        public bool AddPhaseCorrection(int channel, double[] values) {
            if (channel >= 0 && channel < m_FlatnessSet.PhaseData.Length) {
                if (values.Length != CorrectionFilterSize) {
                    return false;
                }
                m_FlatnessSet.PhaseData[channel].Add(values);
                m_correctionFilterStale = true;
                return true;
            }
            return false;
        }

        public bool RemovePhaseCorrection(int channel, double[] values) {
            if (channel >= 0 && channel < m_FlatnessSet.PhaseData.Length) {
                m_FlatnessSet.PhaseData[channel].Remove(values);
                m_correctionFilterStale = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scales the last computed complex filter so that its largest real or imaginary magnitude
        /// maps to 2^23 - 1 (8388607), the largest signed 24-bit value. For example, if the peak is
        /// 2.0, an element of 1.0 becomes 4194304.
        /// </summary>
        public bool PushFinalCorrection(ref int[] realValues, ref int[] imgValues) {
            double realAndImgValuesMaxValue = 0.0;
            double maxValue = 0.0;

            for (int loop = 0; loop < m_realData.Length; loop++) {
                maxValue = Math.Max(Math.Abs(m_realData[loop]), Math.Abs(m_imgData[loop])); //Max value of real and img array
                if (maxValue > realAndImgValuesMaxValue)
                    realAndImgValuesMaxValue = maxValue; //Find biggest of all the elements.
            }
            // Output arrays shorter than the filter are rejected and left untouched.
            if (realValues.Length >= m_realData.Length && imgValues.Length >= m_imgData.Length) {
                for (int loop = 0; loop < m_realData.Length; loop++) {
                    realValues[loop] = Convert.ToInt32(Math.Round((Math.Pow(2, 23) - 1) * m_realData[loop] / realAndImgValuesMaxValue));
                    imgValues[loop] = Convert.ToInt32(Math.Round((Math.Pow(2, 23) - 1) * m_imgData[loop] / realAndImgValuesMaxValue));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the log-magnitude and phase of the anti-alias response so ComputeFlatness can add
        /// them. The peak kept here is signed, so negative values never raise it above zero.
        /// </summary>
        public bool FetchAntiAliasCorrection(double[] realValues, double[] imgValues) {
            double maxValue = 0.0;

            for (int loop = 0; loop < realValues.Length; loop++) {
                ConvertRealImgToLogAmpPhase(realValues[loop], imgValues[loop], ref m_antiAliasLogAmpData[loop], ref m_antiAliasPhaseData[loop]);
                if (realValues[loop] > maxValue)
                    maxValue = realValues[loop]; //Find biggest of all the elements in realValue
                if (imgValues[loop] > maxValue)
                    maxValue = imgValues[loop];  //Find biggest of all the elements in imgValue
            }
            m_AntiAliasMaxValue = maxValue;
            return true;
        }

        /// <summary>
        /// Takes the log-mag and phase values and converts them into real-img values
        /// </summary>
        /// <param name="logAmpValues">log-mag values to be converted into real and img values</param>
        /// <param name="phaseValues">phase values to be converted into real and img values</param>
        /// <param name="realValues">the converted real values</param>
        /// <param name="imgValues">the converted img values</param>
        /// <returns>true for success, false for errors</returns>
        public bool ConvertLogAmpPhaseToRealImg(double[] logAmpValues, double[] phaseValues, ref double[] realValues, ref double[] imgValues) {
            // Only the input lengths are compared; the loop runs over the length of realValues.
            if (logAmpValues.Length == phaseValues.Length) {
                for (int loop = 0; loop < realValues.Length; loop++) {
                    ConvertLogAmpPhaseToRealImg(logAmpValues[loop], phaseValues[loop], ref realValues[loop], ref imgValues[loop]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Convert 1 log-mag and 1 phase value into a real and img value
        /// </summary>
        /// <param name="logAmpValue">the log-mag value to be converted</param>
        /// <param name="phaseValue">the phase value to be converted</param>
        /// <param name="realValue">converted real value</param>
        /// <param name="imgValue">converted img value</param>
        /// <returns>always true</returns>
        public bool ConvertLogAmpPhaseToRealImg(double logAmpValue, double phaseValue, ref double realValue, ref double imgValue) {
            // The log value is in dB of amplitude, so 20 dB gives a factor of 10 and -6 dB gives
            // about 0.5. The phase is in radians.
            double ampValue = Math.Pow(10.0, logAmpValue / 20.0);
            realValue = ampValue * Math.Cos(phaseValue);
            imgValue = ampValue * Math.Sin(phaseValue);
            return true;
        }

        /// <summary>
        /// Takes the real and img values and converts them into log-mag and phase values
        /// </summary>
        /// <param name="realValues">real values to convert</param>
        /// <param name="imgValues">img values to convert</param>
        /// <param name="logAmpValues">converted log-mag values returned</param>
        /// <param name="phaseValues">converted phase values returned</param>
        /// <returns>true for success, false for errors</returns>
        public bool ConvertRealImgToLogAmpPhase(double[] realValues, double[] imgValues, ref double[] logAmpValues, ref double[] phaseValues) {
            if (realValues.Length == imgValues.Length) {
                for (int loop = 0; loop < realValues.Length; loop++) {
                    ConvertRealImgToLogAmpPhase(realValues[loop], imgValues[loop], ref logAmpValues[loop], ref phaseValues[loop]);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Convert the values of a single index in the arrays
        /// </summary>
        /// <param name="realValue">the real value</param>
        /// <param name="imgValue">the img value</param>
        /// <param name="logAmpValue">converted log mag value</param>
        /// <param name="phaseValue">converted phase value</param>
        public void ConvertRealImgToLogAmpPhase(double realValue, double imgValue, ref double logAmpValue, ref double phaseValue) {
            // A zero magnitude yields negative infinity dB.
            logAmpValue = 20.0 * Math.Log10(Math.Sqrt(realValue * realValue + imgValue * imgValue));
            phaseValue = Math.Atan2(imgValue, realValue);
        }

        /// <summary>
        /// Builds the combined filter for channel 0. Flatness corrections are summed in dB and
        /// phase corrections are summed, then anti-alias data is added. The result is converted to
        /// complex form and normalized. Returns false only when channel 0 has neither flatness nor
        /// phase data.
        /// </summary>
        protected bool ComputeFlatness() {
            int channel = 0;
            m_FinalFlatness = new double[CorrectionFilterSize];
            m_FinalPhase = new double[CorrectionFilterSize];

            System.Collections.IEnumerator flatNessEnumerator = (System.Collections.IEnumerator)m_FlatnessSet.FlatnessData[channel].GetEnumerator();
            System.Collections.IEnumerator phaseFlatnessEnumerator = (System.Collections.IEnumerator)m_FlatnessSet.PhaseData[channel].GetEnumerator();
            bool flatOK = false;
            bool phaseOK = false;
            m_FlatnessVideoShift = 0.0;
            while (flatNessEnumerator.MoveNext()) {
                double[] flatness = flatNessEnumerator.Current as double[];
                for (int l = 0; l < flatness.Length; l++)
                    m_FinalFlatness[l] += flatness[l];
                flatOK = true;
            }
            if (flatOK == false) {
                // When there is phase data but no flatness data, a flat 0 dB amplitude is used so
                // the phase correction can still be applied.
                if (m_FlatnessSet.PhaseData[channel].Count != 0) { // there's no flatness adjustment needed, just a phase adjustment
                    for (int m = 0; m < m_FinalFlatness.Length; m++)
                        m_FinalFlatness[m] = 0.0;
                    flatOK = true;
                } else
                    return false;
            }
            while (phaseFlatnessEnumerator.MoveNext()) {
                double[] phase = phaseFlatnessEnumerator.Current as double[];
                for (int n = 0; n < phase.Length; n++)
                    m_FinalPhase[n] += phase[n]; // sum all the stored values of the interpolated phases
                phaseOK = true;
            }
            // now subtract the video shift
            m_FlatnessVideoShift = m_FinalFlatness[m_FinalFlatness.Length / 2];
            for (int ch = 0; ch < m_FinalFlatness.Length; ch++)
                m_FinalFlatness[ch] -= m_FlatnessVideoShift; // subtract video shift from each channel

            // start calculating the composite filter shape

            double[] shiftedPhase = m_FinalPhase;
            m_FinalFlatnessPower = m_FinalFlatness;
            // ShiftSpectrum rotates its argument in place. After this step m_FinalFlatness and
            // m_FinalFlatnessPower refer to the same array.
            if (m_UseChannelFilterForFlatness || m_rotateSpectrum) {
                // The filter is the inverse of the channel power and phase --- rotate frequency
                // so that correction is applied properly.
                m_FinalFlatnessPower = ShiftSpectrum(m_FinalFlatness);
                if (phaseOK)
                    shiftedPhase = ShiftSpectrum(m_FinalPhase);
            }

            // add the anti-alias correction to the flatness and phase
            for (int n = 0; n < m_FinalFlatness.Length; n++) {
                // Adding dB values multiplies the amplitudes. Adding radians adds the phases.
                m_FinalFlatnessPower[n] += m_antiAliasLogAmpData[n];
                shiftedPhase[n] += m_antiAliasPhaseData[n];
            }

            ConvertLogAmpPhaseToRealImg(m_FinalFlatnessPower, shiftedPhase, ref m_realData, ref m_imgData);


            //The following is for FIR correction. DE reads values within -1 to 1, therefore normalization needs to be done.
            //#1 - Find max value among m_realData and m_imgData
            double realAndImgValuesMaxValue = 0.0;
            // The peak is taken over both the real and imaginary parts, so every scaled integer
            // stays within plus or minus 2^23 - 1.
            double maxValue = 0.0;

            for (int loop = 0; loop < m_realData.Length; loop++) {
                maxValue = Math.Max(Math.Abs(m_realData[loop]), Math.Abs(m_imgData[loop])); //Max value of real and img array
                if (maxValue > realAndImgValuesMaxValue)
                    realAndImgValuesMaxValue = maxValue; //Find biggest of all the elements.
            }
            //#2 - Normalize values
            for (int loop = 0; loop < m_realData.Length; loop++) {
                m_FIRRealData[loop] = Convert.ToInt32(Math.Round((Math.Pow(2, 23) - 1) * m_realData[loop] / realAndImgValuesMaxValue));              
                m_FIRImgData[loop] = Convert.ToInt32(Math.Round((Math.Pow(2, 23) - 1) * m_imgData[loop] / realAndImgValuesMaxValue));
            }
            //END FIR

            // Because the FIR filter normalizes the gain correctly, we have to adjust the
            // reported instrument flatness so that it matches what the user expects
            double normalizedFlatnessMultiplyer = 1.0 / realAndImgValuesMaxValue;
            double normalizedFlatnessdB = 20.0 * Math.Log10(normalizedFlatnessMultiplyer);
            m_FlatnessVideoShift -= normalizedFlatnessdB;

            return true;
        }

        /// <summary>
        /// Shifts the vector by 1/2 the length of the vector.  This is used to make the double
        /// sided spectrum (a fft output) correspond to the one-sided filter (real, imag, or mag
        /// phase) for proper filtering.  This "rotation of the frequency axis" is a symmetry
        /// theorem of the fourier transform
        /// </summary>
        /// <param name="inArray">the array to rotate in place</param>
        /// <returns>the rotated input array</returns>
        protected double[] ShiftSpectrum(double[] inArray) {
            // Element i takes input element i + N/2, wrapping around. With N = 2048, output 0 is
            // input 1024 and output 1024 is input 0.
            m_ShiftedArray = new double[inArray.Length];
            for (int i = 0; i < inArray.Length; i++) {
                m_ShiftedArray[i] = inArray[(i + inArray.Length / 2) % inArray.Length];
            }
            System.Array.Copy(m_ShiftedArray, inArray, inArray.Length);
            return inArray;
        }
    }
}
