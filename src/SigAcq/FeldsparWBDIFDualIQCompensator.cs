using System;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using CalibrationFilterType = Agilent.CommonBaseband.HWControl.IFCalibration.CalibrationFilterType;

namespace HADS.SigAcq
{
    /// <summary>
    /// Merges the IQ streams of the two receivers of a dual IF acquisition (the low IF receiver's
    /// in buffer 1, the high IF receiver's in buffer 2 of the merged buffer) into one stream in
    /// buffer 0. Each stream starts at its capture's sample offset (the later start is the one both
    /// are aligned to), is moved in frequency by its NCO's offset from the reference and the two are
    /// added; a spectrum to be inverted is conjugated. SyncLO says whether both receivers' LO NCOs
    /// are started together (the generators restart them after arming).
    /// </summary>
    public class FeldsparWBDIFDualIQCompensator : LogicalMeasHW
    {
        /// <summary>
        /// Whether both receivers' LO NCOs start at the same time.
        /// </summary>
        public bool SyncLO;

        public override void Bind(HardwareManager hwMgr)
        {
        }

        /// <summary>
        /// Merges count values (count / 2 IQ pairs) of the two streams into buffer 0 and gives the
        /// time in seconds by which the merged stream starts after the first receiver's capture.
        /// The calibration arguments (reference bin, phase factor, Feldspar and packing delays, LO
        /// alignment) describe the spurs of the merge, which the merge keeps.
        /// </summary>
        public double MergeIQStreams(IMergedDataBuffer buffer, long count, double sampleRate, double adcClockRate,
                                     int referenceBin, double phaseDeltaFactor, long[] sampleOffsets, double[] deltaFrequencies,
                                     double[] feldsparDelays, CalibrationFilterType filterType, bool invertSpectrum,
                                     double filterDelayAdjust, int[] packingDelays, FeldsparWBDIFDualIFCompensatorLOAlignInfo loAlignment,
                                     long[] acquiredPoints, int leadingZeros, AbortHandler abortHandler)
        {
            double[] merged = buffer.GetBuffer(0u) as double[];
            double[] low = buffer.GetBuffer(1u) as double[];
            double[] high = buffer.GetBuffer(2u) as double[];
            if (merged == null || low == null || high == null)
            {
                return 0.0;
            }

            // Both streams are aligned to the later of the two starts.
            long start = Math.Max(sampleOffsets[0], sampleOffsets[1]);
            long[] skip = { start - sampleOffsets[0], start - sampleOffsets[1] };
            double[][] streams = { low, high };
            long pairs = count / 2;
            for (long n = 0; n < pairs; n++)
            {
                if (abortHandler != null && abortHandler.abortRequested())
                {
                    break;
                }
                double re = 0.0;
                double im = 0.0;
                for (int c = 0; c < 2; c++)
                {
                    long k = n + skip[c];
                    if (2 * k + 1 >= streams[c].Length)
                    {
                        continue;
                    }
                    double angle = 2.0 * Math.PI * deltaFrequencies[c] * n / sampleRate;
                    double cos = Math.Cos(angle);
                    double sin = Math.Sin(angle);
                    re += streams[c][2 * k] * cos - streams[c][2 * k + 1] * sin;
                    im += streams[c][2 * k] * sin + streams[c][2 * k + 1] * cos;
                }
                if (2 * n + 1 < merged.Length)
                {
                    merged[2 * n] = re;
                    merged[2 * n + 1] = invertSpectrum ? -im : im;
                }
            }

            return (start - sampleOffsets[0]) / sampleRate;
        }
    }
}
