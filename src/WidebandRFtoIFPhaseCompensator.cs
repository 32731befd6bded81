/*
 * A phase variant of the wideband compensator. At bind time it swaps the receiver's add and remove
 * delegates for the phase-correction ones. It turns a calibration point into a phase curve by
 * loading the point's coefficients as filter taps and synthesizing samples across the output
 * array. CalculateCompensation finds the points around the frequency, interpolates when both
 * exist, synthesizes the curve, and then negates and reverses it if ReverseCorrection is set.
 * CorrectionOffset and CorrectionScale default to 0 and 1.0 and shift and stretch the synthesis.
 * The one filter field is reused on every call, so its taps and settings are shared state.
 */
using System;
using System.Collections;
using System.Linq;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Keysight.Physics;

using CompensatorType = HADS.CompensatorAttributeType.CompensatorType;
using ImplementationType = HADS.CompensatorAttributeType.CompensatorImplementationType;

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class WidebandRFtoIFPhaseCompensator : WidebandRFtoIFCompensator
    {
        private Agilent.Physics.Dsp.RealFilter m_phaseGenerator = new Agilent.Physics.Dsp.RealFilter();
        protected WidebandRFtoIFPhaseCompensator(bool addVWBands)
            : base(addVWBands)
        {
            CorrectionOffset = 0;
            CorrectionScale = 1.0;
        }

        public WidebandRFtoIFPhaseCompensator() :
            this(false)
        {
        }

        public double CorrectionOffset { get; set; }
        public double CorrectionScale { get; set; }

        public override bool BindReceiver(ReceiverApiWrapper receiver)
        {
            bool rc = base.BindReceiver(receiver);
            // The delegates are replaced only when the base bind left a receiver API; otherwise
            // the base ones stay.
            if (m_ReceiverApi != null)
            {
                addCorrection = m_ReceiverApi.AddPhaseCorrection;
                removeCorrection = m_ReceiverApi.RemovePhaseCorrection;
            }
            return rc;
        }

        public override bool CalculateCompensation(
            double freq,
            ArraySegment<double> freqPoints,
            ArrayList corrections,
            double[] rfToIfCorrections)
        {
            WidebandRfToIfCorrectionPoint upperCorrection;
            WidebandRfToIfCorrectionPoint lowerCorrection;
            double difference;

            FindCorrections(freq, corrections, out upperCorrection, out lowerCorrection, out difference);

            // With no upper point the frequency is not covered, so the method returns false and
            // leaves the output array untouched.
            if (upperCorrection == null)
            {
                return false;
            }

            WidebandRfToIfCorrectionPoint interpolatedPoint;
            if (lowerCorrection != null)
            {
                interpolatedPoint = WidebandRfToIfCorrectionPoint.Interpolate(freq, lowerCorrection, upperCorrection);
            }
            else
            {
                interpolatedPoint = upperCorrection;
            }

            CalculateCorrectionArray(rfToIfCorrections, interpolatedPoint);

            ReversePhaseCorrectionIfNeeded(rfToIfCorrections);


            return true;
        }

        protected virtual void ReversePhaseCorrectionIfNeeded(double[] rfToIfCorrections)
        {
            if (ReverseCorrection)
            {
                for (int i = 0; i < rfToIfCorrections.Length; i++)
                {
                    rfToIfCorrections[i] *= -1;
                }
                // Negating and then reversing mirrors the curve both in value and in sample order.
                Array.Reverse(rfToIfCorrections);
            }
        }

        protected void CalculateCorrectionArray(double[] rfToIfCorrections, WidebandRfToIfCorrectionPoint correction)
        {
            m_phaseGenerator.SetTaps(correction.Coefficients);

            // The offset is multiplied by the scale before it is applied, so with the default
            // scale of 1.0 it is applied unchanged.
            m_phaseGenerator.Offset(-CorrectionScale*CorrectionOffset);
            double downspoolFactor = CorrectionScale;
            // Example: a scale of 0.3 halves the rate twice (0.3 to 0.6 to 1.2), ending with a
            // factor of 1.2. The loop needs a positive scale to end.
            while (downspoolFactor < 0.75)
            {
                m_phaseGenerator.DownSampleBy2();
                downspoolFactor *= 2.0;
            }

            int rfToIfCorrectionsSize = rfToIfCorrections.Length;

            // Sampling starts at -0.5 times the factor and steps by factor/N. For example, a
            // factor of 1.2 with 100 points runs from -0.6 in steps of 0.012, ending just below
            // 0.6.
            m_phaseGenerator.Synthesize(rfToIfCorrections, rfToIfCorrectionsSize, -0.5 * downspoolFactor, downspoolFactor / rfToIfCorrectionsSize);


        }
    }
}
