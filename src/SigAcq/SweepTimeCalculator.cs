/*
 * Summarises a list of sweep segments into timing totals in a single pass in the constructor. It
 * totals data-acquisition, dead and retrace time from the DDS, VCO and YTO LO segments, and counts
 * buckets and accumulation segments. It also tracks the longest dead gap before an accumulation
 * segment, counts attenuator and band changes, and adds up active preselector overheads. Two
 * settling times are read once, in the static constructor, from the global-constants cal file;
 * only CompleteSweepTime combines them with the change counts.
 */
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using System.Collections.Generic;

namespace HADS.SigAcq
{
    public class SweepTimeCalculator
    {
        #region Private Data
        private static double sm_AifAttenSettlingTime; // constants get read from the align file on the system
        private static double sm_RFBandSwitchSettlingTime;

        private double m_TotalSweepTime;
        private double m_TotalDeadTime;
        private double m_TotalRetraceTime;
        private double m_MaxDeadTime;
        private int m_NumAccumulationSegments;
        private int m_TotalBuckets;

        private int m_TotalAifAttenChanges;
        private int m_TotalRFBandChanges;
        private double m_DehysteresisPulsePeriod;
        private double m_PreselectorPreSweep;

        #endregion

        #region Properties
        public double TotalSweepTime
        {
            get { return (m_TotalSweepTime); }
        }

        public double TotalDeadTime
        {
            get { return (m_TotalDeadTime); }
        }

        public double TotalRetraceTime
        {
            get { return (m_TotalRetraceTime); }
        }

        public double MaxDeadTime
        {
            get { return (m_MaxDeadTime); }
        }

        /// <summary>
        /// The first segment always counts as one attenuator change and one band change, so even a
        /// one-segment list adds each settling time once.
        /// </summary>
        public double CompleteSweepTime
        {
            get
            {
                return (m_TotalSweepTime + m_TotalDeadTime + m_TotalRetraceTime +
                        m_DehysteresisPulsePeriod + m_PreselectorPreSweep 
                        +sm_AifAttenSettlingTime * m_TotalAifAttenChanges + sm_RFBandSwitchSettlingTime * m_TotalRFBandChanges);
            }
        }

        public int NumAccumulationSegments
        {
            get { return (m_NumAccumulationSegments); }
        }

        public int TotalBuckets
        {
            get { return (m_TotalBuckets); }
        }
        #endregion

        /// <summary>
        /// Static constructor initializes settling constants.
        /// </summary>
        static SweepTimeCalculator()
        {
            // The as-cast yields null for anything other than a BasicCalFile, and the indexer then
            // throws inside the try. Any failure inside the try leaves both settling times at
            // their default of zero, so CompleteSweepTime then adds nothing for them.
            BasicCalFile bf = AlignDataFactory.Instance.GetCalFile(Keysight.Physics.FileId.GlobalConstants) as BasicCalFile;
            try
            {
                sm_AifAttenSettlingTime = bf[0];
                sm_RFBandSwitchSettlingTime = bf[1];
            }
            catch
            {   // whatever, we just don't use fixed values
            }
        }

        /// <summary>
        /// Constructor takes a sweep segment list and calculates the total sweep, total dead, and total retrace
        /// times; the number of accumulation segments; the maximum dead segment time; and the total buckets.
        /// </summary>
        /// <param name="segments"></param>
        public SweepTimeCalculator(IList<SweepSegmentInfo> segments)
        {
            // These two hold only the gap built up since the last accumulation segment, not
            // running totals.
            double deadTime = 0.0;
            double retraceTime = 0.0;

            for (int i = 0; i < segments.Count; i++)
            {
                SweepSegmentInfo ssif = segments[i];

                // Assume first sweep segment always changes att and band
                if (i == 0) 
                {
                    m_TotalAifAttenChanges++;
                    m_TotalRFBandChanges++;
                }
                // Check if att changes or band changes compared to previous segments
                else
                {
                    if (segments[i].AifAttenValue != segments[i - 1].AifAttenValue)
                    {
                        m_TotalAifAttenChanges++;
                    }
                    if (segments[i].MixFreqBandRoute != segments[i - 1].MixFreqBandRoute)
                    {
                        m_TotalRFBandChanges++;
                    }
                }

                m_TotalBuckets += ssif.NBuckets;

				// The gap is closed before this segment's own LO segments are added, so an
				// accumulation segment's dead time counts toward the next gap. Example: an
				// accumulation segment with 1 ms dead, then an alternate segment with 2 ms dead
				// and 3 ms retrace, then another accumulation segment gives a maximum gap of 6 ms.
				// Time after the last accumulation segment is never compared.
				if (ssif.SoftwarePreselectionState == SoftwarePreselectionType.AccumulationSegment)
				{
					m_NumAccumulationSegments++;
					double totalDeadTime = retraceTime + deadTime;

                    if (totalDeadTime > 0.0 && totalDeadTime > m_MaxDeadTime)
						m_MaxDeadTime = totalDeadTime;
					retraceTime = deadTime = 0.0;
				}

                for (int j = 0; j < ssif.LOSegments.Count; j++)
				{
                    // The three LO types are handled identically. A data-acquisition segment adds
                    // its acquisition time to the sweep total and the rest of its sweep time to
                    // dead time; any other segment type counts in full as retrace.
                    if (ssif.LOSegments[j] is DDSSynthLODataAcqSegment)
					{
                        DDSSynthLODataAcqSegment ddsds = ssif.LOSegments[j] as DDSSynthLODataAcqSegment;
                        if (ddsds.SegmentType == SegmentType.DataAcq)
						{
							m_TotalSweepTime += ddsds.DataAcqSweepTime;
							m_TotalDeadTime += (ddsds.SweepTime - ddsds.DataAcqSweepTime);
							deadTime += (ddsds.SweepTime - ddsds.DataAcqSweepTime);
						}
						else
						{
							m_TotalRetraceTime += ddsds.SweepTime;
							retraceTime += ddsds.SweepTime;
						}
					}
					else if (ssif.LOSegments[j] is VCOSynthLODataAcqSegment)
					{
                        VCOSynthLODataAcqSegment vcods = ssif.LOSegments[j] as VCOSynthLODataAcqSegment;
                        if (vcods.SegmentType == SegmentType.DataAcq)
						{
							m_TotalSweepTime += vcods.DataAcqSweepTime;
							m_TotalDeadTime += (vcods.SweepTime - vcods.DataAcqSweepTime);
							deadTime += (vcods.SweepTime - vcods.DataAcqSweepTime);
						}
						else
						{
							m_TotalRetraceTime += vcods.SweepTime;
							retraceTime += vcods.SweepTime;
						}
					}

					else if (ssif.LOSegments[j] is YTOSynthLODataAcqSegment)
					{
						YTOSynthLODataAcqSegment ytods = ssif.LOSegments[j] as YTOSynthLODataAcqSegment;
						if (ytods.SegmentType == SegmentType.DataAcq)
						{
							m_TotalSweepTime += ytods.DataAcqSweepTime;
							m_TotalDeadTime += (ytods.SweepTime - ytods.DataAcqSweepTime);
							deadTime += (ytods.SweepTime - ytods.DataAcqSweepTime);
						}
						else
						{
							m_TotalRetraceTime += ytods.SweepTime;
							retraceTime += ytods.SweepTime;
						}
					}
					else
					{
						// An LO segment of any other type ends the scan for this sweep segment, so
						// its remaining LO segments are not counted.
						break;
					}
				}
                // Only active preselector segments add their dehysteresis period and pre-sweep
                // time. These totals feed CompleteSweepTime but not the properties EvaluateSweep
                // reads.
                if (ssif.PreselectorSegments != null)
                {
                    foreach (PreselectorSegment ps in ssif.PreselectorSegments)
                    {
                        if (ps.PreselectorActive)
                        {
                            m_DehysteresisPulsePeriod += ps.DehysteresisPulsePeriod;
                            m_PreselectorPreSweep += ps.PreSweepTime;
                        }
                    }
                }
            }
        }
    }
}
