/*
 * Controls a two-position switch through one latch, turning Opened and Closed into latch values
 * chosen by the switch logic sense. Bind marks the hardware valid only when the switch latch
 * bound; every read and write is skipped while it is not, so Init has no hardware effect before
 * Bind. Init pushes the settling time, fixes the latch value for each position and forces the
 * switch Open. Each position change then either relies on an optional settling latch or waits or
 * queues the settling time in software.
 */
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Interface to a two position switch. MMIC Atten/Switch blocks, mechanical
    /// switch bars, or latched relays basically.
    /// </summary>
    public class BasicSwitch : LogicalMeasHW
    {
        public Latch SwitchLatch;
        public Latch SettlingLatch;

        protected bool m_ValidHardware;
        /// <summary>
        /// Latch codes for each position. In this class only Init sets them, so both read as 0
        /// until Init runs.
        /// </summary>
        protected int m_latchValueForOpened;
        protected int m_latchValueForClosed;
        SenseEnum m_SwitchLogic;

        double m_SettlingInMilliSecs;
        /// <summary>
        /// Length of one settling-latch count, 1.6 microseconds by default, used to turn
        /// milliseconds into counts.
        /// </summary>
        double m_SettlingPeriodDurationInSecs;

        public BasicSwitch()
        {
            SettlingPeriodDurationInSecs = 1.6e-6;
            SwitchLogic = SenseEnum.Positive;
        }

        #region public properties

        public PositionEnum SwitchPosition
        {
            get
            {
                // Without bound hardware the position reads as Opened. Otherwise only the exact
                // opened code reads as Opened, and any other latch value reads as Closed.
                PositionEnum switchPosition = PositionEnum.Opened;
                if (m_ValidHardware)
                {
                    int latchValue = 0;
                    SwitchLatch.Get(ref latchValue);
                    if (latchValue == m_latchValueForOpened)
                    {
                        switchPosition = PositionEnum.Opened;
                    }
                    else
                    {
                        switchPosition = PositionEnum.Closed;
                    }
                }
                return switchPosition;
            }
            set
            {
                SetSwitchPosition(value, false);
            }
        }

        public SenseEnum SwitchLogic
        {
            get
            {
                return m_SwitchLogic;
            }
            set
            {
                m_SwitchLogic = value;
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
                m_SettlingInMilliSecs = value;
                if (m_ValidHardware && (SettlingLatch != null) && SettlingLatch.Bound)
                {
                    // Milliseconds become a truncated count of periods: 2 ms with the default
                    // 1.6e-6 s period gives 0.002/1.6e-6 = 1250.
                    uint settlingTime = (uint)((m_SettlingInMilliSecs / 1000.0) / m_SettlingPeriodDurationInSecs);
                    SettlingLatch.Set(settlingTime);
                }
            }
        }

        public double SettlingPeriodDurationInSecs
        {
            get { return m_SettlingPeriodDurationInSecs; }
            set { m_SettlingPeriodDurationInSecs = value; }
        }

        #endregion

        #region ILatched (inherited interface of LogicalMeasHW)

        public override void Bind(HardwareManager hwMgr)
        {
            SwitchLatch.Bind(hwMgr);
            if (SettlingLatch != null)
            {
                SettlingLatch.Bind(hwMgr);
            }
            if (SwitchLatch.Bound)
            {
                m_ValidHardware = true;
            }
            else
            {
                m_ValidHardware = false;
            }
        }

        #endregion

        #region IInitializable methods

        public override void Init()
        {
            SettlingInMilliSecs = SettlingInMilliSecs;      // Has calfile info that must be Inited before SwitchPos below
            // Positive sense writes 0 for Opened and 1 for Closed; Negative swaps them.
            if (m_SwitchLogic == SenseEnum.Positive)
            {
                m_latchValueForOpened = 0;
                m_latchValueForClosed = 1;
            }
            else
            {
                m_latchValueForOpened = 1;
                m_latchValueForClosed = 0;
            }

            // this IS Init because initial switch pos may not be Open
            m_sync = true;
            // With sync set, the Open write happens even if the latch already reads as Opened.
            SwitchPosition = PositionEnum.Opened;
            m_sync = false;
        }

        #endregion
        
        public virtual void SetSwitchPosition(PositionEnum arg, bool settleNow = false)
        {
            if (m_ValidHardware)
            {
                // A locked switch latch makes the request a silent no-op.
                if (SwitchLatch.Lock) return;

                // The current position comes from a fresh latch read, so an unchanged position
                // skips the write and any settling.
                PositionEnum currentPos = SwitchPosition;
                if ((arg != currentPos) || m_sync)
                {
                    if (arg == PositionEnum.Opened)
                    {
                        Open(settleNow);
                    }
                    else
                    {
                        Close(settleNow);
                    }
                }
            }
        }

        protected void Open(bool settleNow)
        {
            if (m_ValidHardware)
            {
                SwitchLatch.Set(m_latchValueForOpened);
                // With a settling latch present, no software wait or queued time is added and only
                // the I/O buffers are flushed. Without one, settleNow waits here and false queues
                // the time in microseconds, for example 3 ms as 3000.
                if (SettlingInMilliSecs > 0.0)
                {
                    if (SettlingLatch == null)
                    {
                        if (settleNow)
                        {
                            FlushIoBuffers();
                            Agilent.Physics.Timing.SystemTimer.Tarry(SettlingInMilliSecs / 1000.0);
                        }
                        else
                        {
                            HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(SettlingInMilliSecs * 1000.0));
                        }
                    }
                    else
                    {
                        FlushIoBuffers();
                    }
                }
            }
        }

        /// <summary>
        /// Works like Open but writes the closed code.
        /// </summary>
        protected void Close(bool settleNow)
        {
            if (m_ValidHardware)
            {
                SwitchLatch.Set(m_latchValueForClosed);
                if (SettlingInMilliSecs > 0.0)
                {
                    if (SettlingLatch == null)
                    {
                        if (settleNow)
                        {
                            FlushIoBuffers();
                            Agilent.Physics.Timing.SystemTimer.Tarry(SettlingInMilliSecs / 1000.0);
                        }
                        else
                        {
                            HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(SettlingInMilliSecs * 1000.0));
                        }
                    }
                    else
                    {
                        FlushIoBuffers();
                    }
                }
            }
        }

        public enum PositionEnum
        {
            Opened,
            Closed
        }

        public enum SenseEnum
        {
            Positive,
            Negative
        }
    }
}
