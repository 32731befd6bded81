using System;
using Agilent.Common.MemoryManager;

namespace HADS.SigAcq
{
    /// <summary>
    /// Event data for an incremental acquisition update.
    /// </summary>
    public class IncrementalUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Segment number is the 1-based count of bucket interrupts handled so far in one GetData
        /// call, so the first update carries 1.
        /// </summary>
        private int m_IncDataSegment;
        /// <summary>
        /// Bucket count added by this update only, not the running total; listeners must keep their
        /// own offset.
        /// </summary>
        private int m_NewIncrementalBuckets;
        /// <summary>
        /// The whole acquisition buffer is passed, not a slice holding only the new buckets.
        /// </summary>
        private ArraySegmentEx<int> m_Buffer;
        
        /// <summary>
        /// Constructor for the IncrementalUpdateEventArgs class.
        /// </summary>
        /// <param name="incDataSegment">the number of the data segment being read for this incremental update</param>
        /// <param name="newIncrementalBuckets">the quantity of buckets to be read by this incremental update</param>
        /// <param name="buffer">Array buffer to store data</param>
        public IncrementalUpdateEventArgs(int incDataSegment, int newIncrementalBuckets, ArraySegmentEx<int> buffer)
        {
            m_IncDataSegment = incDataSegment;
            m_NewIncrementalBuckets = newIncrementalBuckets;
            m_Buffer = buffer;
        }

        /// <summary>
        /// Property to access the data segment number.
        /// </summary>
        public int IncDataSegment
        {
            get { return m_IncDataSegment; }
        }
        
        /// <summary>
        /// Property to access the incremental update bucket count.
        /// </summary>
        public int NewIncrementalBuckets
        {
            get { return m_NewIncrementalBuckets; }
        }

        /// <summary>
        /// Property to acces the data buffer.
        /// </summary>
        public ArraySegmentEx<int> Buffer
        {
            get { return m_Buffer; }
        }
    }
}
