using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using Agilent.Common.DataTypes;
using Agilent.Common.Diagnostics;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.Physics.AdvancedMath;
using Agilent.Physics.Dsp;
using Agilent.Physics.Dsp.Dcma;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.CompensationFiles;
using Agilent.CommonBaseband.DspLib;
using C=Agilent.CommonBaseband.DspLib.Complex;

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator,
                     CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class ExternalMixerRfToIfPhaseCompensator : WidebandRFtoIFPhaseCompensator
    {
        private const double MIXER_IF_CAL_FREQ = 1E9;

        /// <summary>
        /// Coefficients are cached per mixer correction set, mixing sense, fit order, IF frequency and span, and shared by
        /// every instance; an entry holding null is also cached, so a failed fit is not retried
        /// until the key changes.
        /// </summary>
        protected static Dictionary<MixerCorrectionIdentifier, WidebandRfToIfCorrectionPoint> sm_CalculatedCoeffs = new Dictionary<MixerCorrectionIdentifier, WidebandRfToIfCorrectionPoint>();

        private int m_AdjustmentFitCount;

        /// <summary>
        /// Identifies one cached fit: any change to the mixer correction data, the mixing sense, the
        /// fit order, the IF frequency or the span produces a new key and a fresh fit.
        /// </summary>
        public struct MixerCorrectionIdentifier
        {
            public int MixerCorrectionHashCode;
            public bool NegativeMixing;
            public int FitOrder;
            public double IfFrequency;
            public double Bandwidth;

            public static bool operator == (MixerCorrectionIdentifier a, MixerCorrectionIdentifier b)
            {
                // Doubles are compared exactly, so a span that differs only by rounding misses the
                // cache and triggers a new fit.
                return a.MixerCorrectionHashCode == b.MixerCorrectionHashCode && a.NegativeMixing == b.NegativeMixing && a.FitOrder == b.FitOrder &&
                       a.IfFrequency == b.IfFrequency && a.Bandwidth == b.Bandwidth;
            }

            public static bool operator != (MixerCorrectionIdentifier a, MixerCorrectionIdentifier b)
            {
                return !(a == b);
            }

            public override bool Equals(object obj)
            {
                return obj is MixerCorrectionIdentifier && this == (MixerCorrectionIdentifier)obj;
            }

            public override int GetHashCode()
            {
                return MixerCorrectionHashCode ^ NegativeMixing.GetHashCode() ^ FitOrder.GetHashCode() ^ IfFrequency.GetHashCode() ^ Bandwidth.GetHashCode();
            }
        }

        public int AdjustmentFilterFitOrder { get { return m_AdjustmentFitCount; } }

        public bool NegativeMixing { protected get; set; }

        /// <summary>
        /// When used in dual-IF compensation the effective rate is twice the receiver ADC rate, and
        /// the filter fit is designed against that doubled rate.
        /// </summary>
        public virtual double AdcSampleRate { get { return m_ReceiverApi.AdcSampleRate*(UsedInDualDifCompensation?2:1); } }

        internal bool UsedInDualDifCompensation { get; set; }

        public override void Bind(HardwareManager hwMgr)
        {
            // The fit order is not read here; it arrives through row-changed events on this cal
            // file, and stays zero until row 1 changes.
            BasicCalFile cf = m_AlignDataFactory.GetCalFile("UsbMixerPhaseCompensator") as BasicCalFile;
            if (cf != null)
            {
                cf.ItemChanged += UsbMixerPhaseRowChanged;
            }
            ReBind(hwMgr);
        }

        public override bool Apply(double freq, MixFreqBandRouteSelectEnum band, ArraySegment<double> freqPoints, double ifFreq)
        {
            // Note: do not call base.Apply, because this compensator should 
            // apply for any frequency on external mixers, as defined by the cal file.

            if (!ExternalMixLo.IsExtMixBand(band) || (ExternalMixerUSB.ExtMixState != ExternalMixerUSB.ExternalMixerState.ExternalMixer &&
                ExternalMixerUSB.ExtMixState != ExternalMixerUSB.ExternalMixerState.ExternalMixerCalibration))
            {
                // Only active on external mixer bands while the mixer is in normal or calibration
                // state; every other case leaves the correction untouched.
                return false;
            }

            if (!ExternalMixerUSB.Instance.CombinedXmlFormatProvided)
            {
                m_correctionValid = false;
                return false;
            }

            // lock down the modes and frequencies we are calibrating.
            // everything else is considered junk.
            double bw = freqPoints.Array[freqPoints.Offset + freqPoints.Count - 1] - freqPoints.Array[freqPoints.Offset];
            // The span is taken from the first and last frequency points, so freqPoints is
            // expected to be ascending and non-empty.
            var mcid = new MixerCorrectionIdentifier { MixerCorrectionHashCode = ExternalMixerUSB.Instance.CorrectionHashCode, 
                                                       NegativeMixing = NegativeMixing, FitOrder = AdjustmentFilterFitOrder,
                                                       IfFrequency = ifFreq, Bandwidth = bw };
            WidebandRfToIfCorrectionPoint cp;
            if (sm_CalculatedCoeffs.ContainsKey(mcid))
            {
                cp = sm_CalculatedCoeffs[mcid];
            }
            else
            {
                cp = CalculateCoefficients(NegativeMixing, ifFreq, bw);
                sm_CalculatedCoeffs[mcid] = cp;
            }

            // A null point means no phase data, or fewer than three points in the span; the
            // correction is then marked invalid rather than applied.
            if (cp == null)
            {
                m_correctionValid = false;
                return false;
            }

            // fill the m_RfIfCorrection array with the correction for this compensator.
            CalculateCorrectionArray(m_RfIfCorrection, cp);

            m_correctionValid = true;
            addCorrection(0, m_RfIfCorrection); // add the correction to the correction engine for the HAL to use.
            return true;
        }

        /// <summary>
        /// Removes the DC term so the adjustment filter adds no net phase offset: the sum of all
        /// taps is subtracted from the centre tap, e.g. taps summing to 0.3 lower the centre tap by
        /// 0.3.
        /// </summary>
        private static void NormalizeAdjustment(C[] adjustmentTaps)
        {
            C sum = 0.0;

            for (int i = 0; i < adjustmentTaps.Length; i++)
            {
                sum += adjustmentTaps[i];
            }

            // adjust the center tap by the DC term
            adjustmentTaps[adjustmentTaps.Length >> 1] -= sum.re;// subtract the real part.  Should not have an imaginary part.
        }

        private void UsbMixerPhaseRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Row 1 of the cal file carries the polynomial fit order used for the adjustment
            // filter.
            if (e.Index == 1)
            {
                m_AdjustmentFitCount = (int) e.Value;
            }
        }

        /// <summary>
        /// Calculates the adjustment filter from the external mixer phase corrections that lie within the given IF bandwidth.
        /// </summary>
        private WidebandRfToIfCorrectionPoint CalculateCoefficients(bool negativeMixing, double ifFreq, double bw)
        {
            var angles = ExternalMixerUSB.Instance.GetPhaseCorrections(negativeMixing);
            if (angles == null)
            {
                return null;
            }

            int startIdx = -1, stopIdx = -1;
            // Phase table frequencies are in MHz, so the span edges are converted from Hz; e.g. 1
            // GHz IF with 100 MHz span searches 950 to 1050 MHz.
            double startFreq = (ifFreq - bw/2.0)/1.0E6, stopFreq = (ifFreq + bw/2.0)/1.0E6;
            for (int i = 0; i < angles.Count; i++)
            {
                if (startIdx == -1 && angles[i].Item1 >= startFreq)
                {
                    startIdx = i;
                }

                // The stop index is the last entry at or below the upper edge; if no entry exceeds
                // it, stopIdx stays -1 and the fit is abandoned below.
                if (startIdx != -1 && angles[i].Item1 > stopFreq)
                {
                    stopIdx = i - 1;
                }

                if (startIdx != -1 && stopIdx != -1)
                {
                    break;
                }
            }

            int numEntries = stopIdx - startIdx + 1;
            // At least three points are needed for the fit; this also rejects spans with no start
            // or no stop found.
            if (numEntries < 3)
            {
                return null;
            }


            // adjust X axis to Hz instead of MHz
            var x_axisH = MemoryManager.GetSegmentDouble(numEntries);
            var y_axisD = MemoryManager.GetSegmentDouble(numEntries);
            for (int i = 0; i < numEntries; i++)
            {
                // Done a little differently from the original external USB mixer compensation.  We will adjust the X axis to
                // be relative to the IF since the HAL applies the phase adjustment to the I/Q stream instead of the X axis actually
                // changing the frequency as in the DAC solution.
                x_axisH[i] = angles[i + startIdx].Item1*1.0E6 - ifFreq;
                y_axisD[i] = angles[i + startIdx].Item2*Math.PI/180.0; // put in radian format (required for phase comps)
            }

            // The order is capped at (n-1)/2 so it stays below the point count; e.g. 7 points
            // allow order 3 at most.
            int fitOrder = Math.Min(AdjustmentFilterFitOrder, (numEntries - 1)/2);
            // Detrending strips the linear phase (delay) term so only the residual phase shape is
            // fitted.
            PolynomialFit.Detrend(y_axisD.InnerArray(), y_axisD.InnerLowerBound, numEntries);
            C[] adjustment = FilterDesign.MagnitudeFilterFit(x_axisH, y_axisD, AdcSampleRate, fitOrder, false);
            NormalizeAdjustment(adjustment);
            return ConvertToCorrectionPoint(adjustment, ifFreq);
        }

        private WidebandRfToIfCorrectionPoint ConvertToCorrectionPoint(C[] adjustmentTaps, double ifFreq)
        {
            // Taps are symmetric about the centre, so 2n+1 taps give the centre real part then n
            // real/imaginary pairs from the upper half.
            int num = (adjustmentTaps.Length - 1)/2;
            double[] coefs = new double[2*num + 1];
            int idx = 0;

            coefs[idx++] = adjustmentTaps[num].re;

            for (int i = 1; i <= num; i++)
            {
                coefs[idx++] = adjustmentTaps[num + i].re;
                coefs[idx++] = adjustmentTaps[num + i].im;
            }

            return new WidebandRfToIfCorrectionPoint(ifFreq, coefs);
        }

        private double[] CreateAdjustmentFromTaps(C[] adjustmentTaps)
        {
            int wrkSize = 128;
            double[] magWrk = new double[wrkSize];
            double rad2deg = 180.0/Math.PI;

            int numUsbAdj = (adjustmentTaps.Length - 1) / 2;
            //  The original external mixer solution takes the AC coefficients directly from the adjustment filter algorithm.
            //  Since the FCF and HAL are using the complex time domain AC coefficients, they are multiplied by 2 below due to the aliasing/mirroring of the spectrum.
            //  1. Add the first coefficients, these are the DC components.
            magWrk[0] = adjustmentTaps[numUsbAdj].re * 2 * rad2deg;
            //  2. Then, the rest of the terms mirroring each other in spectrum. BUT, since we have magnitude phase instead of real/imaginariy (usually the case)
            //  we have multiple the weighted phase down by 2 (since it appears in the spectrum twice) and convert it back to degrees.
            for (int i = 1, k = 2; i <= numUsbAdj; i++)
            {
                magWrk[k++] = adjustmentTaps[numUsbAdj - i].re * 2 * rad2deg;
                magWrk[k++] = adjustmentTaps[numUsbAdj - i].im * 2 * rad2deg;
            }
            
            Dsp.FftReal(magWrk, wrkSize, -1);  // compute in reverse sense.
            return magWrk;
        }
    }
}
