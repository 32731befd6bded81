/*
 * Decodes packed 32-bit latch words into drift readings: a frequency offset, a temperature drift
 * and a temperature. DriftQueue keeps a first-in-first-out history of them and drops its oldest
 * element when full. It therefore holds at most the chosen number of the most recent entries.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace HADS
{
    public class DriftElement
    {
        private double m_ExpectedOffset_MHz;
        private double m_ExpectedTempDrift_C;
        private double m_ByfaTemp_C;
        
        private bool m_AlreadyRetrieved;

        public DriftElement(UInt32 latchValue)
        {
            // True when bit 31 is clear.
            m_AlreadyRetrieved = ((latchValue >> 31) == 0); //The C++ Code we're basing this on calls this valid.
            // Bits 19–30 form a 12-bit signed field. Shifting it up to bit 31 and
            // arithmetic-shifting back sign-extends it, so 0x190 gives 400/16 = 25.0 and 0xFF0
            // gives −16/16 = −1.0.
            m_ByfaTemp_C = (Int32)(((latchValue & 0x7FF80000) >> 19) << 20) >> 20; //Convert to 12 bit two's complement            
            m_ByfaTemp_C /= 16.0;                                                  //Divide by 2^4
            // Bits 12–18 are unsigned, so the drift ranges from 0 to 127/16 = 7.9375.
            m_ExpectedTempDrift_C = ((latchValue & 0x0007F000) >> 12) / 16.0;
            // Bits 0–11 are sign-extended the same way as the temperature, so 0xFE0 gives −32/16 =
            // −2.0.
            m_ExpectedOffset_MHz = (Int32)((latchValue & 0x00000FFF) << 20) >> 20;
            m_ExpectedOffset_MHz /= 16.0;
        }

        public DriftElement (double ExpectedOffset_MHz, double ExpectedTempDrift_C, double ByfaTemp_C)
        {
            m_ExpectedOffset_MHz = ExpectedOffset_MHz;
            m_ExpectedTempDrift_C = ExpectedTempDrift_C;
            m_ByfaTemp_C = ByfaTemp_C;
            m_AlreadyRetrieved = false;
        }

        public double ExpectedOffset_MHz { get { return m_ExpectedOffset_MHz; } }
        public double ExpectedTempDrift_C { get { return m_ExpectedTempDrift_C; } }
        public double ByfaTemp_C { get { return m_ByfaTemp_C; } }
        public bool AlreadyRetrieved { get { return m_AlreadyRetrieved; } }
    }
    public class DriftQueue
    {
        int m_MaxQueueSize;
        DriftElement m_LastItemAdded;
        Queue<DriftElement> m_Queue;

        public DriftQueue(int queueSize)
        {
            m_MaxQueueSize = queueSize;
            m_Queue = new Queue<DriftElement>(m_MaxQueueSize);
            m_LastItemAdded = null;
        }

        /// <summary>
        /// When the queue is full, the oldest element is discarded first. With a size of zero, that
        /// Dequeue runs on an empty queue and throws InvalidOperationException. Returns true in
        /// every other case.
        /// </summary>
        public bool Enqueue(DriftElement newItem) //Add an item to the end of the queue
        {
            if ( m_Queue.Count >= m_MaxQueueSize)
            {
                m_Queue.Dequeue();
            }

            m_Queue.Enqueue(newItem);
            m_LastItemAdded = newItem;
            return true;
        }
        /// <summary>
        /// Throws InvalidOperationException on an empty queue, as Peak does.
        /// </summary>
        public DriftElement Dequeue() //Remove Item from the front of the Queue
        {
            return m_Queue.Dequeue();
        }

        public DriftElement Peak()
        {           
            return m_Queue.Peek();
        }
        public void Clear()
        {
            if (m_Queue != null)
            {
                m_Queue.Clear();
            }
        }
        public DriftElement [] ToArray()
        {
            return  m_Queue.ToArray();
        }
        public int MaxSize() { return m_MaxQueueSize; }
    }
}
