using System;
using System.Linq.Expressions;

using Agilent.SAPhysics.AlignData;
using ArrayExtensions;

namespace HADS
{
    /// <summary>
    /// Updated wideband compensator to deal with external mixers that use two adcs (dual Adc mode) to produce an
    /// IF sweep.  Will use to adc calibration files (applied in dif path) to compensate the data correctly.  These
    /// values are dependent on the delta nco freq as the sampling rate is not correct for that freq unlike in dual
    /// normal compensation.
    /// </summary>
    public class DualExtMixWbPhaseCompensation : DualWidebandRFtoIFPhaseCompensator
    {

        public bool NegativeMixing
        {
            // Both per-ADC compensators must share the same mixing sign.
            set
            {
                (m_lowCompensator as ExternalMixerRfToIfPhaseCompensator).NegativeMixing = value;
                (m_highCompensator as ExternalMixerRfToIfPhaseCompensator).NegativeMixing = value;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            (m_lowCompensator as ExternalMixerRfToIfPhaseCompensator).UsedInDualDifCompensation = true;
            (m_highCompensator as ExternalMixerRfToIfPhaseCompensator).UsedInDualDifCompensation = true;
        }


        /// <summary>
        /// Apply any compensation at the given center freq.
        /// </summary>
        /// <param name="freq">Swept frequency for the corrections.</param>
        /// <param name="band">LO Band.</param>
        /// <param name="freqPoints">Array/Segment of Frequency offset points.</param>
        /// <param name="ifFreq">The IF frequency</param>
        /// <returns></returns>
        public bool Apply(double freq, MixFreqBandRouteSelectEnum band, ArraySegment<double> freqPoints, double ifFreq)
        {
            double adcRate = m_ReceiverApis[0].AdcSampleRate;
            // The correction offset is each NCO's delta frequency as a fraction of the ADC sample
            // rate, because the sampling rate does not match that frequency. Both compensators use
            // the sample rate of the first receiver.
            m_lowCompensator.CorrectionOffset = m_LowNcoControl.DeltaFrequency / adcRate;
            m_highCompensator.CorrectionOffset = m_HighNcoControl.DeltaFrequency / adcRate;

            bool useCorrection = m_lowCompensator.Apply(freq, band, freqPoints, ifFreq);
            // Both compensators are always applied. The result is true only if both succeed.
            useCorrection &= m_highCompensator.Apply(freq, band, freqPoints, ifFreq);
            return useCorrection;
        }        
    }
}
