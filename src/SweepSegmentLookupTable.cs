/*
 * Maps a frequency to the sweep segments that cover it. SetSegments cuts each incoming segment,
 * together with the stored ranges it overlaps, at all of their edges. Each resulting range keeps
 * the segments that enclose it. GetSegments looks a frequency up as a zero-width range, which the
 * custom ordering treats as equal to any stored range that contains it. A list of exactly one
 * segment bypasses the table and is returned for any frequency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics.ModelObject.SegmentSweepObjects;

namespace HADS
{
    public class SweepSegmentLookupTable
    {
        /// <summary>
        /// Key type of the sorted table; its CompareTo, not Equals, decides key lookup, because
        /// SortedList orders keys through IComparable by default.
        /// </summary>
        private class SegmentFrequencyRange : IComparable<SegmentFrequencyRange>,
                                              IEqualityComparer<SegmentFrequencyRange>
        {
            private double m_StartFrequency;
            private double m_StopFrequency;
            /// <summary>
            /// Segments that fully enclose this range; the same list object is stored as the table
            /// value for this key.
            /// </summary>
            private List<SweepSegmentInfo> m_Segments;
            public double StartFrequency
            {
                get
                {
                    return m_StartFrequency;
                }
            }
            public double StopFrequency
            {
                get
                {
                    return m_StopFrequency;
                }
            }
            public IList<SweepSegmentInfo> Segments
            {
                get
                {
                    return m_Segments;
                }
            }

            /// <summary>
            /// SegmentFrequencyRange constructor.
            /// </summary>
            /// <param name="startFreqIn">Start frequency of this segment range.</param>
            /// <param name="stopFreqIn">Stop frequency of this segment range.</param>
            public SegmentFrequencyRange(double startFreqIn, double stopFreqIn)
            {
                m_StartFrequency = startFreqIn;
                m_StopFrequency = stopFreqIn;
                m_Segments = new List<SweepSegmentInfo>();
            }

            /// <summary>
            /// A set of segments to add to this object.
            /// </summary>
            /// <param name="segments">Segments to add.</param>
            public void AddSegments(IList<SweepSegmentInfo> segments)
            {
                m_Segments.AddRange(segments);
            }

            /// <summary>
            /// Add segment to this object.
            /// </summary>
            /// <param name="segment">Sweep segment to add.</param>
            public void AddSegment(SweepSegmentInfo segment)
            {
                m_Segments.Add(segment);
            }

            /// <summary>
            /// Compare function for the sorted list.
            /// </summary>
            /// <param name="other">Other SegmentFrequencyRange to compare.</param>
            /// <returns>
            /// -1) If this object encapsulates a lesser frequency range, e.g., it's "less" than "other".
            /// 0) If the two objects are considered equal.
            /// 1) If "other" encapsulates a lesser frequency range, e.g., it is "less" than this object.</returns>
            public int CompareTo(SegmentFrequencyRange other)
            {
                // A zero-width range lying inside a wider one compares equal to it, which is what
                // lets GetSegments find the enclosing range, e.g. (1.5e9,1.5e9) against [1e9,2e9]
                // gives 0.
                if (other.StartFrequency == other.StopFrequency &&
                    other.StartFrequency >= m_StartFrequency &&
                    other.StopFrequency <= m_StopFrequency)
                {
                    return 0;
                }
                else if (m_StartFrequency == m_StopFrequency &&
                         m_StartFrequency >= other.StartFrequency &&
                         m_StopFrequency <= other.StopFrequency)
                {
                    return 0;
                }
                else if (m_StopFrequency < other.m_StartFrequency)
                {
                    // The ranges are disjoint and this one lies wholly below.
                    return -1;
                }
                else if (m_StartFrequency > other.m_StopFrequency)
                {
                    return 1;
                }
                else if (m_StartFrequency < other.m_StartFrequency)
                {
                    // Overlapping ranges are ordered by start, then by stop; adjacent ranges such
                    // as [1,2] and [2,3] reach here and give -1, so both can be keys.
                    return -1;
                }
                else if (m_StopFrequency > other.m_StopFrequency)
                {
                    return 1;
                }

                // Only identical non-point ranges, or point ranges at the same frequency, end up
                // equal here.
                return 0;
            }

            /// <summary>
            /// Exact equality of both edges, unlike CompareTo, which also matches a point inside a
            /// range.
            /// </summary>
            public bool Equals(SegmentFrequencyRange band1, SegmentFrequencyRange band2)
            {
                return band1.m_StartFrequency == band2.m_StartFrequency &&
                       band1.m_StopFrequency == band2.m_StopFrequency;
            }

            public override bool Equals(object obj)
            {
                SegmentFrequencyRange other = obj as SegmentFrequencyRange;
                // ReferenceEquals is used because the overloaded == reads fields from both
                // operands.
                return !ReferenceEquals(other, null) && Equals(this, other);
            }

            public override int GetHashCode()
            {
                return GetHashCode(this);
            }

            public static bool operator ==(SegmentFrequencyRange band1, SegmentFrequencyRange band2)
            {
                return band1.m_StartFrequency == band2.m_StartFrequency &&
                       band1.m_StopFrequency == band2.m_StopFrequency;
            }

            public static bool operator !=(SegmentFrequencyRange band1, SegmentFrequencyRange band2)
            {
                return !(band1 == band2);
            }

            public int GetHashCode(SegmentFrequencyRange band)
            {
                // The hash comes from the stop frequency, so ranges that are Equal always hash
                // alike.
                return (band.m_StopFrequency.GetHashCode() | band.m_StopFrequency.GetHashCode());
            }
        }

        /// <summary>
        /// Keys are non-overlapping ranges apart from shared edges; each value is the list of
        /// segments covering that key.
        /// </summary>
        private SortedList<SegmentFrequencyRange, IList<SweepSegmentInfo>> m_LookupTable;
        /// <summary>
        /// Set only when SetSegments received exactly one segment; while set, the table is not
        /// consulted.
        /// </summary>
        private IList<SweepSegmentInfo> m_SingleSegmentCase;
        /// <summary>
        /// Raised when any segment passed to SetSegments carries a non-empty hardware list sweep.
        /// </summary>
        private bool m_HWAccelerationActive;
        public bool HWAccelerationActive
        {
            get
            {
                return m_HWAccelerationActive;
            }
        }

        public SweepSegmentLookupTable()
        {
            m_LookupTable = new SortedList<SegmentFrequencyRange, IList<SweepSegmentInfo>>();
            m_HWAccelerationActive = false;
        }

        /// <summary>
        /// Get the segments at a certain frequency range.
        /// </summary>
        /// <param name="freq">Some frequency in a sweep segment.</param>
        /// <returns>All the segments for the given frequency range.</returns>
        public IList<SweepSegmentInfo> GetSegments(double freq)
        {
            IList<SweepSegmentInfo> info = null;
            // One segment covers every frequency, so no range check is made, even for frequencies
            // outside it.
            if (m_SingleSegmentCase != null)
            {
                info = m_SingleSegmentCase;
            }
            else
            {
                // A zero-width probe compares equal to the stored range containing freq; a
                // frequency on an edge shared by two ranges matches both, and the binary search
                // returns whichever it meets first.
                SegmentFrequencyRange lookFor = new SegmentFrequencyRange(freq, freq);
                // A miss leaves info null, so callers get null for uncovered frequencies or before
                // any segments are set.
                if (m_LookupTable.TryGetValue(lookFor, out info))
                {
                }
            }

            return info;
        }

        /// <summary>
        /// Set the segments for the lookup table.
        /// </summary>
        /// <param name="segments">A list of segments.</param>
        public void SetSegments(IList<SweepSegmentInfo> segments)
        {
            // An empty list takes the else path, clears the table and adds nothing, so later
            // lookups return null.
            if (segments.Count == 1)
            {
                m_SingleSegmentCase = segments;
                SweepSegmentInfo info = segments[0];
                if (info.HWAccListSweep != null &&
                    info.HWAccListSweep.Count > 0)
                {
                    m_HWAccelerationActive = true;
                }
            }
            else
            {
                m_SingleSegmentCase = null;
                m_LookupTable.Clear();

                for (Int32 idx = 0; idx < segments.Count; ++idx)
                {
                    SweepSegmentInfo segInfo = segments[idx];
                    if (segInfo.HWAccListSweep != null &&
                        segInfo.HWAccListSweep.Count > 0)
                    {
                        m_HWAccelerationActive = true;
                    }

                    // Zero-width probes that locate the stored ranges holding the segment's start
                    // and stop.
                    SegmentFrequencyRange startFreqRange = new SegmentFrequencyRange
                                                               (segInfo.StartFreq,
                                                               segInfo.StartFreq);

                    SegmentFrequencyRange stopFreqRange = new SegmentFrequencyRange
                                                              (segInfo.StopFreq,
                                                              segInfo.StopFreq);

                    List<SegmentFrequencyRange> existingRangeList =
                        new List<SegmentFrequencyRange>();

                    List<SegmentFrequencyRange> newRangeList =
                        new List<SegmentFrequencyRange>();

                    // Edges at which the segment and the overlapped stored ranges are cut into new
                    // ranges.
                    List<double> freqList = new List<double>();
                    freqList.Add(segInfo.StartFreq);
                    freqList.Add(segInfo.StopFreq);

                    Int32 idxOfCollToStart = m_LookupTable.IndexOfKey(startFreqRange);
                    Int32 idxOfCollToStop = m_LookupTable.IndexOfKey(stopFreqRange);

                    // An end that lies in no stored range takes the first (or last) stored range
                    // inside the segment instead, so that ranges the segment encloses are split too.
                    if (idxOfCollToStart == -1)
                    {
                        idxOfCollToStart = m_LookupTable.Keys.ToList().FindIndex(range =>
                            range.StartFrequency >= segInfo.StartFreq && range.StopFrequency <= segInfo.StopFreq);
                    }
                    if (idxOfCollToStop == -1)
                    {
                        idxOfCollToStop = m_LookupTable.Keys.ToList().FindLastIndex(range =>
                            range.StartFrequency >= segInfo.StartFreq && range.StopFrequency <= segInfo.StopFreq);
                    }

                    // All ranges between the one holding (or first inside) the start and the one
                    // holding (or last inside) the stop overlap this segment and must be split again.
                    if (idxOfCollToStart != -1 && idxOfCollToStop != -1)
                    {
                        for (Int32 collIdx = idxOfCollToStart; collIdx <= idxOfCollToStop; ++collIdx)
                        {
                            existingRangeList.Add(m_LookupTable.Keys[collIdx]);
                            freqList.Add(m_LookupTable.Keys[collIdx].StartFrequency);
                            freqList.Add(m_LookupTable.Keys[collIdx].StopFrequency);
                        }
                    }
                    else if (idxOfCollToStart != -1)
                    {
                        existingRangeList.Add(m_LookupTable.Keys[idxOfCollToStart]);
                        freqList.Add(m_LookupTable.Keys[idxOfCollToStart].StartFrequency);
                        freqList.Add(m_LookupTable.Keys[idxOfCollToStart].StopFrequency);
                    }
                    else if (idxOfCollToStop != -1)
                    {
                        existingRangeList.Add(m_LookupTable.Keys[idxOfCollToStop]);
                        freqList.Add(m_LookupTable.Keys[idxOfCollToStop].StartFrequency);
                        freqList.Add(m_LookupTable.Keys[idxOfCollToStop].StopFrequency);
                    }

                    // Example: stored [1,3] holding A, new segment B of [2,5]. The start matches
                    // [1,3], the stop finds nothing, so freqList becomes 1,2,3,5.
                    freqList.Sort();
                    // sort keeps duplicates, so remove the dups
                    // people do have inclusive frequency
                    // ranges where one ends and another begins.
                    freqList = freqList.Distinct().ToList();

                    // Each pass pairs the two lowest remaining edges; with 1,2,3,5 it yields
                    // [1,2], [2,3] and [3,5]. A single distinct edge yields one zero-width range.
                    do
                    {
                        double startFreq = freqList[0];
                        // set it to the same so we don't
                        // worry about an exception
                        double stopFreq = freqList[0];

                        // The removed edge's successor stays in the list, so it becomes the start
                        // of the next range and consecutive ranges share edges.
                        freqList.RemoveAt(0);
                        if (freqList.Count > 0)
                        {
                            stopFreq = freqList[0];
                        }

                        SegmentFrequencyRange newRange = new
                            SegmentFrequencyRange(startFreq, stopFreq);

                        // The new segment goes only to pieces inside it: B joins [2,3] and [3,5]
                        // but not [1,2].
                        if (segInfo.StartFreq <= startFreq &&
                            segInfo.StopFreq >= stopFreq)
                        {
                            newRange.AddSegment(segInfo);
                        }

                        // Old ranges pass their segments to each piece they enclose: A from [1,3]
                        // joins [1,2] and [2,3] but not [3,5].
                        foreach (SegmentFrequencyRange currRange in existingRangeList)
                        {
                            if (currRange.StartFrequency <= startFreq &&
                                currRange.StopFrequency >= stopFreq)
                            {
                                newRange.AddSegments(currRange.Segments);
                            }
                        }
                        newRangeList.Add(newRange);
                    } while (freqList.Count >= 2);

                    // Remove the old ranges that we'll fix
                    foreach (SegmentFrequencyRange old in existingRangeList)
                    {
                        // Replaced ranges are removed before the pieces are added, since an
                        // overlapped old key could compare equal to a new piece and make Add
                        // throw.
                        m_LookupTable.Remove(old);
                    }
                    foreach (SegmentFrequencyRange newRange in newRangeList)
                    {
                        m_LookupTable.Add(newRange, newRange.Segments);
                    }
                }
            }
        }
    }
}
