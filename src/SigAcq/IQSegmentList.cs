/*
 * Presents a receiver's captured segments as a list that reads each segment lazily, with sample
 * boundaries derived from per-segment trigger points. The indexer returns a new
 * IQSegmentListElement view on each call. An element's EndSample comes through GetSegment, which
 * reads a segment from the receiver on first use and caches it by number for the life of the list.
 * StartSample is the previous element's EndSample + 1, so boundaries chain from segment 0.
 * GetSegments uses a binary search over these boundaries to return every segment between two
 * samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Agilent.Physics;

namespace HADS.SigAcq
{
    // This class stores IQSegmentResults, reading each one from the
    // receiver on first use and caching it afterwards.
    public class IQSegmentList
    {
        private const int m_CacheSize = 1000;
        private int m_NumSegments;
        private int m_PostTriggerSize;
        private FeldsparWBDIFReceiver m_Receiver;
        private AbortHandler m_AbortHandler;

        private Dictionary<int, IQSegmentResult> m_Cache;

        public IQSegmentList(int numElements, int postTriggerSize, FeldsparWBDIFReceiver receiverIn, AbortHandler abortHandlerIn)
        {
            m_NumSegments = numElements;
            m_Cache = new Dictionary<int, IQSegmentResult>();
            m_PostTriggerSize = postTriggerSize;
            m_Receiver = receiverIn;
            m_AbortHandler = abortHandlerIn;
        }

        public int NumSegments
        {
            get
            {
                return m_NumSegments;
            }
        }

        public int PostTriggerSize
        {
            get
            {
                return m_PostTriggerSize;
            }
        }

        public IQSegmentListElement this[int num]
        {
            get
            {
                if (num < 0 || num >= m_NumSegments)
                    throw new ArgumentException("indexer out of range");
                // Element-level caches live only as long as the returned object; the parent
                // dictionary is what keeps receiver reads to one per segment.
                return new IQSegmentListElement(this, num);
            }
        }

        public List<IQSegmentListElement> GetSegments(int startSample, int endSample)
        {
            // The range is inclusive at both ends: the segments holding startSample and endSample
            // and every segment between them.
            int startSegment = FindSegment(startSample);
            int endSegment = FindSegment(endSample);
            List<IQSegmentListElement> list = new List<IQSegmentListElement>();
            for (int i = startSegment; i <= endSegment; i++)
				list.Add(this[i]);
			return list;
        }

        /// <summary>
        /// A binary search works here because boundaries chain contiguously and ascend. Example:
        /// segments 0–99, 100–199, 200–299 and sample 150; the checks on segments 0 and 2 fail, the
        /// middle index (0+2)/2 = 1 contains it, so the method returns 1.
        /// </summary>
        private int FindSegment(int sample)
        {
            int startNdx = 0;
            int endNdx = m_NumSegments - 1;
            int currentNdx = (startNdx + endNdx) / 2;
            if (IsInSegment(sample, startNdx))
                return startNdx;
            if (IsInSegment(sample, endNdx))
                return endNdx;
            while (startNdx != endNdx)
            {
                if (IsInSegment(sample, currentNdx))
                    return currentNdx;
                // Middle segment starts after the sample: keep the lower half, including the
                // middle. Middle ends before it: drop everything through the middle.
                if (this[currentNdx].StartSample > sample)
                    endNdx = currentNdx;
                else if (this[currentNdx].EndSample < sample)
                    startNdx = currentNdx + 1;
                else
                    break;
                currentNdx = (startNdx + endNdx) / 2;
            }
            // Returned when no segment contains the sample.
            return -1;
        }

        private bool IsInSegment(int sample, int segment)
        {
            return this[segment].StartSample <= sample &&
                   this[segment].EndSample >= sample;
        }

        internal IQSegmentResult GetSegment(int num)
        {
            if (num < 0 || num >= m_NumSegments)
                throw new ArgumentException("index out of range");
            if (!m_Cache.ContainsKey(num))
                AddToCache(num);
            return m_Cache[num];
        }

        private void AddToCache(int num)
        {
            // A one-element list and the segment number go to the receiver, and the same result
            // object is cached, so later reads see whatever the receiver wrote into it.
            IQSegmentResult segment = new IQSegmentResult();
            List<IQSegmentResult> list = new List<IQSegmentResult>();
            list.Add(segment);
            m_Receiver.GetSegmentInfo(list, num, m_AbortHandler);
            m_Cache.Add(num, segment);
        }        
    }

    public class IQSegmentListElement
    {
        private IQSegmentList m_ParentList;
        private int m_ElementNum;
        private int m_StartSample;
        private int m_EndSample;
        private int m_TriggerPoint;

        /// <summary>
        /// -1 marks each value as not yet computed.
        /// </summary>
        internal IQSegmentListElement(IQSegmentList parent, int num)
        {
            m_ParentList = parent;
            m_ElementNum = num;
            m_StartSample = -1;
            m_EndSample = -1;
            m_TriggerPoint = -1;
        }

        public int StartSample
        {
            get
            {
                // Example: PostTriggerSize 10 and segment 0 deasserting at 89 give EndSample 99,
                // so segment 1 starts at 100.
                if (m_StartSample == -1)
                {
                    if (m_ElementNum == 0)
                        m_StartSample = 0;
                    else
                        m_StartSample = m_ParentList[m_ElementNum - 1].EndSample + 1;
                }
                return m_StartSample;
            }
        }

        public int EndSample
        {
            get
            {
                // End = trigger deassertion point + the list's post-trigger size.
                if (m_EndSample == -1)
                    m_EndSample = m_ParentList.GetSegment(m_ElementNum).TriggerDeassertionPoint + m_ParentList.PostTriggerSize;
                return m_EndSample;
            }
        }

        public int TriggerPoint
        {
            get
            {
                if (m_TriggerPoint == -1)
                    m_TriggerPoint = m_ParentList.GetSegment(m_ElementNum).TriggerAssertionPoint;
                return m_TriggerPoint;
            }
        }

        public int SegmentNumber
        {
            get
            {
                return m_ElementNum;
            }
        }
    }
}
