/*
 * Applies a chirp-measured IF frequency-response correction to two wideband receiver paths, each
 * driven by its own NCO, instead of the single path of the base class. Bind and ReBind gather the
 * receiver wrappers and the low and high NCO controls. DoFreqRespCompensation picks the correction
 * for the current state and rebuilds filters only when something they depend on has changed. For
 * each path, ComputeFinalCorrection resamples the shared raw response at that path's NCO offset by
 * linear interpolation, and the calibrator turns the result into a correction filter. The
 * last-applied state, band, NCO deltas and reversal flag are cached in fields so repeated calls do
 * no work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    /// <summary>
    /// Hardware compensator for the dual wideband path; wrapper index 0 is paired with the low NCO
    /// delta and index 1 with the high NCO delta.
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.IFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class FeldsparDualWBDIFChirpIfFreqRespCompensator : FeldsparWBDIFChirpIfFreqRespCompensator
    {
        /// <summary>
        /// Filled and reversed in ReBind; the code indexes entries 0 and 1, so at least two
        /// wrappers must be registered.
        /// </summary>
        private List<ReceiverApiWrapper> m_ReceiverApiWrappers;
        private Aif255NCOControl m_LowNcoControl = null;
        private Aif255NCOControl m_HighNcoControl = null;

        /// <summary>
        /// Holds the low [0] and high [1] NCO deltas last applied; allocated only in Bind, so Bind
        /// must run before DoFreqRespCompensation.
        /// </summary>
        double[] m_CurrentNcoFrequencies;

        /// <summary>
        /// ReBind runs first so the wrapper list exists before base.Bind; base.Bind calls ReBind
        /// again, and virtual dispatch brings that call back to this override.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            ReBind(hardwareManager);

            m_LowNcoControl = hardwareManager.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
            m_HighNcoControl = hardwareManager.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;

            m_CurrentNcoFrequencies = new double[2];

            base.Bind(hardwareManager);
        }

        public override bool ReBind(HardwareManager hardwareManager)
        {
            m_ReceiverApiWrappers = hardwareManager.GetHardwareList<ReceiverApiWrapper>("FeldsparWBDIFReceiverApiWrapper");

            // Reversing the order of the iterator list is intentional. We want high band compensation first
            m_ReceiverApiWrappers.Reverse();

            return (base.ReBind(hardwareManager));
        }

        /// <summary>
        /// The dual path reports twice the base ADC rate, for example a base rate of 1e9 gives 2e9.
        /// </summary>
        public override double AdcSampleRate
        {
            get
            {
                return base.AdcSampleRate * 2;
            }
        }

        public override int NumberOfTaps
        {
            get
            {
                return base.NumberOfTaps;
            }
        }

        /// <summary>
        /// Returns the measured response wrapped unchanged, skipping the base filter design; the
        /// per-path filters are derived later from DualChirpRawResult.
        /// </summary>
        public override ChirpCalResult CalculateCorrectionFilter(Complex[] frequencyResponse)
        {
            return new ChirpCalResult(frequencyResponse);
        }

        /// <summary>
        /// A correction is applied only when corrections are valid, compensation is on and the
        /// current state has a non-null entry; otherwise every calibrator is disabled and the
        /// cached state is set to -1.
        /// </summary>
        public override void DoFreqRespCompensation(bool doReverseFilter)
        {
            if (ValidCorrections && CompensationState)
            {
                // calculate current state
                int state = GetState();
                ChirpCalResult corr = CurrentCorrections[state];
                if (corr != null)
                {
                    double lowNcoFreqDelta = m_LowNcoControl.DeltaFrequency;
                    double highNcoFreqDelta = m_HighNcoControl.DeltaFrequency;

                    bool doComputation = false;
                    // If any calibrator is disabled, for example after an earlier clear, the
                    // filters are rebuilt even when nothing else changed.
                    foreach (ReceiverApiWrapper rxApiWrapper in m_ReceiverApiWrappers)
                    {
                        doComputation = doComputation || !(rxApiWrapper.Calibrator.CorrectionEnabled);
                    }

                    // check for state, band or NCO frequency change
                    if ((state != m_CurrentState ||
                        m_CurrentCorrectionBand != m_CurrentFrequencyBand ||
                        lowNcoFreqDelta != m_CurrentNcoFrequencies[0] ||
                        highNcoFreqDelta != m_CurrentNcoFrequencies[1] ||
                        doReverseFilter != m_CurrentFilterIsReversed) || doComputation)
                    {
                        // Compute the final filter to apply

                        // NCO Low Compensator
                        ComputeAndApplyFinalCorrection(corr.DualChirpRawResult, lowNcoFreqDelta, m_ReceiverApiWrappers[0].Calibrator as IFCalibration, doReverseFilter);

                        // NCO High Compensator
                        ComputeAndApplyFinalCorrection(corr.DualChirpRawResult, highNcoFreqDelta, m_ReceiverApiWrappers[1].Calibrator as IFCalibration, doReverseFilter);

                        // The cache is updated only after both paths are applied, so an exception
                        // part-way leaves the old values and forces a rebuild next time.
                        m_CurrentState = state;
                        m_CurrentNcoFrequencies[0] = lowNcoFreqDelta;
                        m_CurrentNcoFrequencies[1] = highNcoFreqDelta;
                        m_CurrentCorrectionBand = m_CurrentFrequencyBand;
                        m_CurrentFilterIsReversed = doReverseFilter;
                    }
                }
                else
                {
                    // clear correction
                    foreach (ReceiverApiWrapper rxApiWrapper in m_ReceiverApiWrappers)
                    {
                        rxApiWrapper.Calibrator.CorrectionEnabled = false;
                    }

                    // -1 never matches a real state, and InvalidBand never matches a real band, so
                    // the next valid call always recomputes.
                    m_CurrentState = -1;
                    m_CurrentCorrectionBand = MixFreqBandRouteSelectEnum.InvalidBand;
                }
            }
            else
            {
                // clear correction
                foreach (ReceiverApiWrapper rxApiWrapper in m_ReceiverApiWrappers)
                {
                    rxApiWrapper.Calibrator.CorrectionEnabled = false;
                }

                // The band is not reset here; state -1 alone is enough to force the next rebuild.
                m_CurrentState = -1;
            }
        }
        /// <summary>
        /// Builds the correction for one path, reverses its taps when asked, loads it into the
        /// calibrator and enables it.
        /// </summary>
        private void ComputeAndApplyFinalCorrection(Complex[] filter, double FreqOffset, IFCalibration cal, bool doReverseFilter)
        {
            StepCalComplexResult finalCorr = ComputeFinalCorrection(filter, FreqOffset, cal);
            if (doReverseFilter)
            {
                finalCorr = finalCorr.CloneReversed();
            }

            cal.SetCorrectionFilter(finalCorr);
            cal.CorrectionEnabled = true;
        }

        /// <summary>
        /// Builds a spectrum in FFT order, with bins 0..N/2 at positive frequencies and N/2+1..N-1
        /// at negative ones, each shifted by FreqOffset. The calibrator then designs the filter
        /// from it.
        /// </summary>
        private StepCalComplexResult ComputeFinalCorrection(Complex[] filter, double FreqOffset, IFCalibration cal)
        {
            double sampleRateRaw = m_ReceiverApiWrappers[0].AdcSampleRate;

            // The values of the raw filter itself don't hold any meaning, it is computed for the Chirp sample rate, which is fs/L
            // where L is the length of filter taps*2. We will do this computation further in the last computation.

            // Since the correction calculations work by hardware, we need the 0 dc component at index 0
            Complex[] correctionFilter = new Complex[filter.Length];

            // Bin spacing of the output spectrum; for N=8 and a raw rate of 1e9 it is 125 MHz, so
            // bin 5 sits at (5-8)*125 = -375 MHz plus the offset.
            double sampleRateWide = sampleRateRaw / filter.Length;
            for (int i = 0; i <= filter.Length / 2; i++)
            {
                correctionFilter[i] = GetResponse(filter, (sampleRateWide) * i + FreqOffset); //Computing the positive frequency values 
            }
            for (int i = (filter.Length / 2 + 1); i < filter.Length; i++)
            {
                // Computes the negative part of the frequency scale
                correctionFilter[i] = GetResponse(filter, (sampleRateWide) * (i - filter.Length) + FreqOffset);
            }

            StepCalComplexResult stepCalRst = cal.CalculateCorrectionFilter(correctionFilter, true);

            return stepCalRst;
        }

        /// <summary>
        /// Reads the raw response at freqVal by linear interpolation between its two neighbouring
        /// bins. The raw bins are twice as wide as the output bins: N=8 at 1e9 gives 250 MHz. So
        /// 375 MHz maps to index 1.5 and returns the midpoint of filter[1] and filter[2]. -375 MHz
        /// maps to -1.5, floors to -2 and wraps to the midpoint of filter[6] and filter[7].
        /// </summary>
        private Complex GetResponse(Complex[] filter, double freqVal)
        {
            // This fetches the frequency response of the filter at the frequency freqVal using linear interpolation
            double sampleRateWide = m_ReceiverApiWrappers[0].AdcSampleRate * 2 / filter.Length;
            double frqIndex = freqVal / sampleRateWide;
            int ind = (int)Math.Floor(frqIndex);
            double tFrac = frqIndex - ind;
            //Get response
            Complex returnVal = filter[(ind + (filter.Length)) % (filter.Length)];

            // Fractions of 1e-6 or less are treated as an exact bin hit, so no interpolation step
            // is taken.
            if (tFrac > 0.000001)
            {
                // Adding Length before the modulo wraps negative indices down to -Length; the
                // ind+1 neighbour past the top wraps to bin 0.
                returnVal = returnVal + (filter[((ind + 1) + (filter.Length)) % (filter.Length)] - filter[(ind + (filter.Length)) % (filter.Length)]) * tFrac;
            }
            return returnVal;
        }

        /// <summary>
        /// Computes the low-path correction that DoFreqRespCompensation would apply, without
        /// loading it; freqOffset stays 0 and null is returned when the state has no correction.
        /// </summary>
        public StepCalComplexResult GetFinalLowCorrection(int which, out double freqOffset)
        {
            freqOffset = 0.0;

            // calculate current state
            ChirpCalResult corr = CurrentCorrections[which];
            if (corr != null)
            {
                freqOffset = m_LowNcoControl.DeltaFrequency;
                return ComputeFinalCorrection(corr.DualChirpRawResult, freqOffset, m_ReceiverApiWrappers[0].Calibrator as IFCalibration);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// High-path counterpart of GetFinalLowCorrection, using wrapper 1 and the high NCO delta.
        /// </summary>
        public StepCalComplexResult GetFinalHighCorrection(int which, out double freqOffset)
        {
            freqOffset = 0.0;

            // calculate current state
            ChirpCalResult corr = CurrentCorrections[which];
            if (corr != null)
            {
                freqOffset = m_HighNcoControl.DeltaFrequency;
                return ComputeFinalCorrection(corr.DualChirpRawResult, freqOffset, m_ReceiverApiWrappers[1].Calibrator as IFCalibration);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up the stored correction for the given state and delegates to the ChirpCalResult
        /// overload; a null entry throws at the Length access.
        /// </summary>
        public StepCalComplexResult GetOverallCorrection(int which)
        {
            //Get correction filter
            ChirpCalResult corr = CurrentCorrections[which];

            //Clone it
            Complex[] dualChirpRawResult = new Complex[corr.DualChirpRawResult.Length];
            corr.DualChirpRawResult.CopyTo(dualChirpRawResult, 0);

            //Fetch overall correction
            return GetOverallCorrection(corr);

        }

        /// <summary>
        /// Runs the base filter design on the combined raw response, treating both paths as one
        /// correction.
        /// </summary>
        public StepCalComplexResult GetOverallCorrection(ChirpCalResult correction)
        {
            // THIS CODE ONLY WORKS IF THE TWO COMPENSATORS ARE LOGICALLY ORTHOGONAL!!!
            Complex[] response = new Complex[correction.DualChirpRawResult.Length];
            //Create copy
            for (int i = 0; i < response.Length; i++)
            {
                // The element-wise copy keeps the base design from working on the stored
                // DualChirpRawResult array itself.
                response[i].re = correction.DualChirpRawResult[i].re;
                response[i].im = correction.DualChirpRawResult[i].im;
            }

            //Fetch Overall correction
            return base.CalculateCorrectionFilter(response).ChirpResult;
        }
    }
}
