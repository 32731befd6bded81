using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Dsp;
using Agilent.Physics.Hardware;
using System;

namespace HADS
{
    /// <summary>
    /// Frequency response compensation for IF chirp.
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.IFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class AuxWBDIFChirpIfFreqRespCompensator : FeldsparChirpIfFreqRespCompensator
    {
        /// <summary>
        /// The sample rate for the WBDIF ADC.
        /// </summary>
        protected double m_adcSampleRate = 1600e6;

        private SigAcq.AuxWBDIFReceiver m_AuxWbdifReceiver;
        private int m_currentDecimation;
        private double[] m_flatnessCorrection;
        private double[] m_phaseCorrection;
        private Complex[] m_frequencyResponse;

        /// <summary>
        /// Part of the IReBind interface.  Each compensator is expected to implement this method.
        /// </summary>
        /// <param name="hardwareManager">Hardware manafger object</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            m_IfStepAttenuator = (Gain)hardwareManager.GetHardware("AuxWideBandAifVarAttenuator");
            m_AuxWbdifReceiver = (SigAcq.AuxWBDIFReceiver)hardwareManager.GetHardware("AuxWBDIFReceiver");

        }

        #region IStreamAdapterInit implemenation

        /// <summary>
        /// sets up the arrays corrctioin and crrection for the WBDIF
        /// </summary>
        public override void Init()
        {
            // All three arrays are sized from the receiver's current filter size. Init must run
            // after Bind, and again if that size changes.
            m_flatnessCorrection = new double[NumberOfTaps];
            m_phaseCorrection = new double[NumberOfTaps];
            m_frequencyResponse = new Complex[NumberOfTaps];
        }
        #endregion

        /// <summary>
        /// The auxiliary receiver has no IF calibrator: this compensator computes and applies its
        /// corrections itself, through the receiver.
        /// </summary>
        public override IFCalibration Calibration { get { return null; } }

        /// <summary>
        /// Sample rate for the WBDIF ADC.
        /// </summary>
        public override double AdcSampleRate
        {
            get
            {
                return m_adcSampleRate;
            }
        }

        /// <summary>
        /// Returns the current size of the WBDIF FFIR correction filter.
        /// </summary>
        public override int NumberOfTaps
        {
            get
            {
                // Read live from the receiver on each access, so it can differ from the array
                // sizes fixed in Init.
                return m_AuxWbdifReceiver.CorrectionFilterSize;
            }
        }

        /// <summary>
        /// The number of amplitude path states for this IF channel's chirp calibration.
        /// </summary>
        public override int NumberOfStates
        {
            get { return m_IfStepAttenuator.NumberOfAttenuatorSteps; }
        }

        /// <summary>
        /// Always returns true for an IF path frequency response compensator.
        /// </summary>
        public override Boolean IsBaseband { get { return true; } }

        /// <summary>
        /// The WBDIF reverses the frequency span.
        /// </summary>
        public override Boolean ReverseFrequency { get { return true; } }

        /// <summary>
        /// True if we want the compensator to compensate, false if we want to "remove" compensation.
        /// </summary>
        public override Boolean CompensationState
        {
            get { return m_CompensationState; }
            set
            {
                m_CompensationState = value;
                // Turning compensation off removes corrections from hardware immediately. Turning
                // it on applies nothing until DoFreqRespCompensation runs.
                if (!m_CompensationState)
                {
                    RemoveCorrections();
                }
            }
        }

        #region - Hardware specific code -

        /// <summary>
        /// This gets calculates the proper filter coefficients to load into the IF FIR, combining the 
        /// FIR with the digital IF to produce a flat IF frequency response.  The input array comes into 
        /// this method as the "raw frequency response" as measured by the digital CalTone measurement.
        /// 
        /// The WBDIF has a flatness resolution of 1 MHz, i.e. it is a 200-tap FFIR with the filter taps
        /// representing flatness correction at 1 MHz intervals, with the tap coeffiients equal
        /// to the device frequency response at the given frequency.
        /// 
        /// </summary>
        /// <param name="frequencyResponse">The difference between what is measured and what is expected.</param>
        /// <returns>Coefficients the inverse of the frequency response if value returned is not null</returns>
        public override ChirpCalResult CalculateCorrectionFilter(Complex[] frequencyResponse)
        {
            var resp = frequencyResponse;

            Int32 count = resp.Length;
            // The response is multiplied by a linear phase ramp that advances 2π·512/count per
            // bin. This is an e^{-jωτ} delay of 512 samples, scaled by 1/count for the inverse
            // FFT. For example, with count = 1024 the step is π per bin.
            Complex slope = (Complex)(1.0 / (Double)count);
            Int32 ii;
            Int32 jj;
            Complex complex;
            double delta = 2.0 * Math.PI * 512.0 / (Double)count;
            complex.re = Math.Cos(delta);
            complex.im = -Math.Sin(delta);

            resp[0] *= slope;

            // Positive bins get the ramp and the mirrored negative bins get its conjugate, so the
            // phase is symmetric about DC. The Nyquist bin count/2 is handled after the loop.
            // count must be even.
            for (ii = 1, jj = count - 1; ii < count / 2; ii++, jj--)
            {
                slope *= complex;
                resp[ii] *= slope;
                resp[jj] *= slope.Conj();
            }

            slope *= complex;
            resp[count / 2] *= slope;

            // The input array is transformed in place, so the caller's frequencyResponse is
            // overwritten.
            Dsp.fft(resp, count, -1);

            Complex[] filterCoeffs = new Complex[NumberOfTaps];
            // Only the first NumberOfTaps time samples are kept, which assumes count >=
            // NumberOfTaps. The delay of 512 is recorded with them.
            for (ii = 0; ii < NumberOfTaps; ii++)
            {
                filterCoeffs[ii] = resp[ii];
            }
            return new ChirpCalResult(new StepCalComplexResult(filterCoeffs, 0, 512));
        }

        /// <summary>
        /// Perform the calculation and application of frequency response correction as
        /// implemented on the audio platform -- getting the proper coefficents to load to the
        /// FIR after collecting the data points from cal and correcting using the digital IF
        /// correction scalers.  Has to support forward and reverse filters (negative IF frequencies).
        /// </summary>
        public override void DoFreqRespCompensation(bool doReverseFilter)
        {
            if (ValidCorrections && CompensationState)
            {
                int stateIndex = GetState(); // make sure we don't have a bad value

                ChirpCalResult selectExpected = CurrentCorrections[stateIndex];
                if (selectExpected != null)
                {
                    // The coarse decimation is part of the cache key, because the stored filter is
                    // downsampled by it before being applied.
                    int decimation = (int)Math.Round(m_AuxWbdifReceiver.DriverAdapter.DownconverterCoarseDecimation(0));

                    // Hardware is rewritten only when the state, band, decimation or reverse flag
                    // changed. Otherwise the current correction is already loaded.
                    if (stateIndex != m_CurrentState ||
                        m_CurrentCorrectionBand != m_CurrentFrequencyBand ||
                        m_currentDecimation != decimation ||
                        doReverseFilter != m_CurrentFilterIsReversed)
                    {
                        //Remove the current filter
                        RemoveCorrections();

                        //add the new filter
                        ComputeAndApplyFinalCorrection(
                            selectExpected.ChirpResult.Coefficients,
                            selectExpected.ChirpResult.Delay,
                            decimation, doReverseFilter);
                        m_CurrentState = stateIndex;
                        m_currentDecimation = decimation;
                        m_CurrentCorrectionBand = m_CurrentFrequencyBand;
                        m_CurrentFilterIsReversed = doReverseFilter;
                    }
                }
                else
                {
                    // A state with no stored result clears the hardware correction rather than
                    // leaving a stale one in place.
                    RemoveCorrections();
                }
            }
        }
        #endregion

        #region - Correction helper functions -
        /// <summary>
        /// Removes all applied correction, i.e. flatness from the WB ifreceiver
        /// </summary>
        private void RemoveCorrections()
        {
            // Let's remove all correction, even if we didn't add them.
            m_CurrentState = -1;
            m_CurrentCorrectionBand = MixFreqBandRouteSelectEnum.InvalidBand;
            if (m_AuxWbdifReceiver != null)
            {
                // Removal passes the same arrays that were last added, so they must still hold the
                // values that were applied.
                m_AuxWbdifReceiver.RemoveFlatnessCorrection(0, m_flatnessCorrection);
                m_AuxWbdifReceiver.RemovePhaseCorrection(0, m_phaseCorrection);
            }
        }

        /// <summary>
        /// Computes the final filter for the WBDIF IF from the Audio IF and the digital IF
        /// as previously described in CalculateCorrectionFilter( ), but then saves
        /// the final flatness and phase corrections to m_flatnessCorrection
        /// and m_phaseCorrection respectively.  Then applies those corrections to the HW.
        /// </summary>
        /// <param name="filter">The Audio IF Filter -- result of cal and transform DC FFIR</param>
        /// <param name="delay">Delay of the audio IF Filter</param>
        /// <param name="decimation">Decimation rate of the IQ correction block before the IF, as determined in</param>
        /// the IRBind method.
        /// <param name="doReverseFilter"></param>
        private void ComputeAndApplyFinalCorrection(Complex[] filter, int delay,
            int decimation, bool doReverseFilter)
        {
            ComputeFinalCorrection(filter, delay, decimation, doReverseFilter);

            //Apply flatness and phase corrections to the HW
            m_AuxWbdifReceiver.AddFlatnessCorrection(0, m_flatnessCorrection);
            m_AuxWbdifReceiver.AddPhaseCorrection(0, m_phaseCorrection);
        }

        /// <summary>
        /// Computes the final filter for the WBDIF IF from the Audio IF and the digital IF
        /// as previously described in CalculateCorrectionFilter( ), but then saves
        /// the final flatness and phase corrections to m_flatnessCorrection
        /// and m_phaseCorrection respectively.
        /// </summary>
        /// <param name="filter">The Audio IF Filter -- result of cal and transform DC FFIR</param>
        /// <param name="delay">Delay of the audio IF Filter</param>
        /// <param name="decimation">Decimation rate of the IQ correction block before the IF, as determined in</param>
        /// <param name="doReverseFilter"></param>
        private void ComputeFinalCorrection(Complex[] filter, int delay,
            int decimation, bool doReverseFilter)
        {
            Array.Clear(m_frequencyResponse, 0, m_frequencyResponse.Length);
            // Rotates the filter so that the sample at index delay lands at index 0, with the
            // preceding samples wrapped to the end. This centres the impulse at 0 before
            // resampling. The rotation is circular, so delay is taken modulo the filter length.
            delay %= filter.Length;
            Array.Copy(filter, delay, m_frequencyResponse, 0, filter.Length - delay);
            Array.Copy(filter, 0, m_frequencyResponse, filter.Length - delay, delay);
            delay = 0;

            // Halves the rate once per factor of two, so decimation is assumed to be a power of
            // two. For example, 8 gives three passes and 1 gives none.
            while (decimation > 1)
            {
                Agilent.Physics.Dsp.FilterDesign.DownSampleBy2(m_frequencyResponse, delay);
                decimation >>= 1;
            }

            // Conjugating the time-domain taps mirrors the frequency response for the reversed
            // (negative-IF) filter.
            if (doReverseFilter)
            {
                for (Int32 ii = 0; ii < NumberOfTaps; ii++)
                {
                    m_frequencyResponse[ii] = m_frequencyResponse[ii].Conj();
                }
            }

            Dsp.fft(m_frequencyResponse, m_frequencyResponse.Length, 1);

            for (Int32 ii = 0; ii < NumberOfTaps; ii++)
            {
                // fftshift: output index 0 takes bin NumberOfTaps/2, so the arrays run from
                // negative to positive frequency. For example, with 200 taps, index 0 takes bin
                // 100.
                Int32 jj = (ii + NumberOfTaps / 2) % NumberOfTaps;
                // A base-2 log splits each complex bin into a log-magnitude part for flatness and
                // a phase part. Both are stored for the receiver.
                Complex response = m_frequencyResponse[jj].Log(Complex.LogBase.LogBase2, Complex.LogAngle.LogAngle2);
                m_flatnessCorrection[ii] = response.re;
                m_phaseCorrection[ii] = response.im;
            }
        }
        #endregion //- Correction helper functions -
    }
}
