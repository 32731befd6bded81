/*
 * Drives a multiplexer select latch. Requested selections are clamped to a configurable range, and
 * the latch is written only when the selection changes. After a write, a positive settling time is
 * either waited out at once or queued with the settling service, depending on the caller's
 * settleNow flag.
 */
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Interface to Basic Multiplexor.
    /// </summary>
    public class BasicMux : LogicalMeasHW
    {
        public Latch MuxSelectLatch;

        /// <summary>
        /// The constructor sets the range to 0 to 3. The settling time defaults to 0, which means
        /// no wait.
        /// </summary>
        protected int m_MinMuxValue;
        protected int m_MaxMuxValue;
        protected double m_SettlingInMilliSecs;

        public BasicMux()
        {
            m_MinMuxValue = 0;
            m_MaxMuxValue = 3;
        }

        public virtual int CurrentMuxValue
        {
            get
            {
                int currentMuxValue=0;
                // Reads the select latch each time rather than caching the last value written.
                MuxSelectLatch.Get(ref currentMuxValue);
                return currentMuxValue;
            }
            set
            {
                SetCurrentMuxValue(value, false);
            }
        }

        public int MinMuxValue
        {
            get
            {
                return m_MinMuxValue;
            }
            set
            {
                if ((value != m_MinMuxValue) || Sync)
                {
                    m_MinMuxValue = value;
                }
            }
        }

        public int MaxMuxValue
        {
            get
            {
                return m_MaxMuxValue;
            }
            set
            {
                if ((value != m_MaxMuxValue) || Sync)
                {
                    m_MaxMuxValue = value;
                }
            }
        }

        public double SettlingInMilliSecs
        {
            get
            {
                return m_SettlingInMilliSecs;
            }
            set
            {
                if ((value != m_SettlingInMilliSecs) || Sync)
                {
                    m_SettlingInMilliSecs = value;
                }
            }
        }

        #region ILatched

        public override void Bind(HardwareManager hardwareManager)
        {
            MuxSelectLatch.Bind(hardwareManager);
        }

        #endregion

        #region IMux

        public virtual void SetCurrentMuxValue(int value, bool settleNow)
        {
            // A locked latch leaves the selection unchanged and raises no error.
            if (MuxSelectLatch.Lock)
            {
                return;
            }

            // Out-of-range requests are clamped, not rejected: with the 0 to 3 range, 5 selects 3
            // and -1 selects 0.
            if (value > m_MaxMuxValue)
            {
                value = m_MaxMuxValue;
            }
            if (value < m_MinMuxValue)
            {
                value = m_MinMuxValue;
            }

            int currentMuxValue = 0;
            MuxSelectLatch.Get(ref currentMuxValue);

            // Rewriting the same selection is skipped, so no settling happens when nothing
            // changes.
            if (currentMuxValue != value)
            {
                MuxSelectLatch.Set(value);

                if (SettlingInMilliSecs > 0.0)
                {
                    // For a 2.5 ms settling time, settleNow flushes pending I/O and waits 0.0025 s
                    // here. Otherwise 2500 microseconds are queued and the caller does not wait.
                    if (settleNow)
                    {
                        FlushIoBuffers();
                        Agilent.Physics.Timing.SystemTimer.Tarry(SettlingInMilliSecs / 1000.0);
                    }
                    else
                    {
                        m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(SettlingInMilliSecs * 1000.0));
                    }
                }
            }
        }

        #endregion
    }
}
