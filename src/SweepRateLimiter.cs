/*
 * Computes the highest sweep rate the preselector allows for a set of sweep segments, taking the
 * tightest limit among the bands involved. Bind looks up the preselector by name; without one, the
 * rate is unlimited (double.MaxValue).
 */
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    public class SweepRateLimiter:LogicalMeasHW
    {
        Preselector m_preselector;

        public override void Bind(HardwareManager hwMgr)
        {
            m_preselector = hwMgr.GetHardware("Preselector") as Preselector;
        }

        public double GetMaximumSweepRateInHzPerSec(IList<SweepSegmentInfo> segments, int bandLock,  bool accuracyMode, bool gatedMode, bool usePreselector)
        {
            double retVal = double.MaxValue;

            if (m_preselector != null)
            {
                // A bandLock of -1 means each segment uses its own mix band, and the result is the
                // minimum over segments; for example, limits of 5e9 and 2e9 give 2e9. Bands
                // outside 0 to 21 are skipped.
                if (-1 == bandLock)
                {
                    for (int iLcv = 0; iLcv < segments.Count; iLcv++)
                    {
                        int mixBand = (int)segments[iLcv].MixFreqBandRoute;
                        double stopFreq = segments[iLcv].StopFreq;
                        if ((mixBand >= 0) && (mixBand < 22))
                        {
                            double maxRate = m_preselector.GetMaximumSweepRate(mixBand, accuracyMode, gatedMode, stopFreq, usePreselector);
                            if (maxRate < retVal)
                            {
                                retVal = maxRate;
                            }
                        }
                    }
                }
                else if ((bandLock >= 0) && (bandLock < 22))
                {
                    // A locked band uses only the first segment's stop frequency, so at least one
                    // segment is required. A bandLock other than -1 or 0 to 21 leaves
                    // double.MaxValue.
                    double stopFreq = segments[0].StopFreq;
                    retVal = m_preselector.GetMaximumSweepRate(bandLock, accuracyMode, gatedMode, stopFreq, usePreselector);
                }
            }

            return retVal;
        }

    }
}
