/*
 * Wraps a DAC behind one latch, clamping each requested code to a minimum and maximum before
 * writing it at the width chosen by m_Size. SetCurrentDacValue is the main path: it skips locked
 * latches and unchanged values. It then either waits out the settling time at once or queues it
 * with the shared settling object. ForceCurrentDacValue writes without those checks or any
 * settling. Dac12Bit and Dac16Bit only raise the maximum and switch to two-byte writes.
 */
using Agilent.Physics;

namespace HADS
{
    public class Dac8Bit : LogicalMeasHW
    {
        public Latch DacLatch;

        /// <summary>
        /// Latch write width in bytes; 1, 2, 4 and 8 select the matching unsigned cast, and any
        /// other size writes the int.
        /// </summary>
        protected int m_Size = 1;
        private int m_MinDacValue = 0;
        private int m_MaxDacValue = 255; //0xFF

        private double m_SettlingInMilliSecs;

        #region public property definitions

        public int CurrentDacValue
        {

            get
            {

                int val = 0;
                DacLatch.Get(ref val);
                return val;
            }

            // Goes through SetCurrentDacValue with settleNow false, so settling is queued rather
            // than waited.
            set
            {
                SetCurrentDacValue(value, false);
            }
        }

        public int ForceCurrentDacValue
        {
            // Bypasses the lock check, the unchanged-value check and settling; only clamping
            // applies.
            set
            {
                if (value > m_MaxDacValue)
                {
                    value = m_MaxDacValue;
                }
                //Clip if too small
                if (value < m_MinDacValue)
                {
                    value = m_MinDacValue;
                } 

                switch (m_Size)
                {
                    case 1:
                        DacLatch.Set((byte)value);
                        break;
                    case 2:
                        DacLatch.Set((ushort)value);
                        break;
                    case 4:
                        DacLatch.Set((uint)value);
                        break;
                    case 8:
                        DacLatch.Set((ulong)value);
                        break;
                    default:
                        DacLatch.Set(value);
                        break;
                }

            }
        }

        public int MinDacValue
        {
            get
            {
                return (m_MinDacValue);
            }
            set
            {
                // Changing a limit does not rewrite the latch; the new range applies from the next
                // write.
                if(value != m_MinDacValue || this.Sync){
                    m_MinDacValue = value;
                }
            }
        }

        public int MaxDacValue
        {
            get
            {

                return (m_MaxDacValue);
            }
            set
            {
                if (value != m_MaxDacValue || this.Sync)
                {
                    m_MaxDacValue = value;
                }

            }
        }

        public double SettlingInMilliSecs
        {
            get
            {
                return (m_SettlingInMilliSecs);
            }
            set
            {
                if (value != m_SettlingInMilliSecs || m_sync)
                {
                    m_SettlingInMilliSecs = value;
                }
            }
        }
        #endregion

        #region HardwareObject Members

        public override void Bind(HardwareManager hardwareManager)
        {
            DacLatch.Bind(hardwareManager);
        }
        #endregion
        #region public method definitions

        public void SetCurrentDacValue(int value, bool settleNow)
        {

            // A locked latch makes the call a silent no-op, with no clamping or settling.
            if (DacLatch.Lock)
                return;

            if (value > m_MaxDacValue)
            {
                value = m_MaxDacValue;
                

            }
            //Clip if too small
            if (value < m_MinDacValue)
            {
                value = m_MinDacValue;  
            } 

            // The latch is read back so that an unchanged code causes no write and no settling
            // delay.
            int currentValue = 0;
            DacLatch.Get(ref currentValue);
            
            if ((currentValue != value)){

                switch (m_Size)
                {
                    case 1:
                        DacLatch.Set((byte)value);
                        break;
                    case 2:
                        DacLatch.Set((ushort)value);
                        break;
                    case 4:
                        DacLatch.Set((uint)value);
                        break;
                    case 8:
                        DacLatch.Set((ulong)value);
                        break;
                    default:
                        DacLatch.Set(value);
                        break;
                }
            


            // Settling runs only after an actual write. Example: 1.5 ms either waits 0.0015 s
            // after flushing buffered I/O, or queues 1500 microseconds.
            if (SettlingInMilliSecs > 0)
            {
                if (settleNow)
                {
                    // Flushing first makes the wait follow the buffered writes.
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

    public class Dac12Bit : Dac8Bit
    {
        public Dac12Bit()
        {
            // Both subclasses keep the inherited minimum of 0 and write two bytes, which hold
            // codes up to 65535.
            MaxDacValue = 4095;
            m_Size = 2;
        }
    }

    public class Dac16Bit : Dac8Bit
    {
        public Dac16Bit()
        {
            MaxDacValue = 65535;
            m_Size = 2;
        }
    }
}
