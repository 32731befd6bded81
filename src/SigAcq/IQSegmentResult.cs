namespace HADS.SigAcq
{
    using System;

    /// <summary>
    /// Per-segment trigger statistics of an IQ capture, read from a raw byte buffer.
    /// </summary>
    public class IQSegmentResult
    {
        int m_TriggerAssertionPoint;
        int m_TriggerDeassertionPoint;
        long m_TriggerAssertionCount;
        long m_AccumulatedMagnitude;

        public IQSegmentResult()
        {
        }

        public int TriggerAssertionPoint
        {
            get { return this.m_TriggerAssertionPoint; }
            set { this.m_TriggerAssertionPoint = value; }
        }

        public int TriggerDeassertionPoint
        {
            get { return this.m_TriggerDeassertionPoint; }
            set { this.m_TriggerDeassertionPoint = value; }
        }

        public long TriggerAssertionCount
        {
            get { return this.m_TriggerAssertionCount; }
            set { this.m_TriggerAssertionCount = value; }
        }

        public long AccumulatedMagnitude
        {
            get { return this.m_AccumulatedMagnitude; }
            set { this.m_AccumulatedMagnitude = value; }
        }

        /// <summary>
        /// Returns the size of the buffer required for the method to copy the contents of this object to the buffer argument.
        /// </summary>
        /// <remarks>
        /// If contents of the structure of this class change, verify that the correct size is returned in this function.
        /// </remarks>
        /// <returns>Size of buffer needed to hold the values of this object.</returns>
        public int BufferSize()
        {
            return 24;
        }

        /// <summary>
        /// Reads 24 bytes from offset in the machine's byte order; the buffer must hold offset + 24
        /// bytes or BitConverter throws.
        /// </summary>
        public void CopyFrom(byte[] buffer, int offset)
        {
            this.m_TriggerAssertionPoint = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            this.m_TriggerDeassertionPoint = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            this.m_TriggerAssertionCount = BitConverter.ToInt64(buffer, offset);
            offset += 8;
            this.m_AccumulatedMagnitude = BitConverter.ToInt64(buffer, offset);
        }
    }
}
