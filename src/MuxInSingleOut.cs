using Agilent.Physics.Tracing;
using Agilent.Physics.Logging;

namespace HADS 
{
    /// <summary>
    /// Used to implement a Multiplexer hardware element.  Things are just slightly
    /// different enough, that this adds incrementally to the existing MUX class
    /// </summary>

    public class MuxInSingleOut : BasicMux
    {
        //In addition to the standard mux select latch, we have an input/output enable latch to enumerate.
        //this latch and the state of our mux select latch support 3 different states. 
        public Latch InputOutputLatch = null;  //Set to route mux's selected input source to the ouput
        protected int m_InputEnabledLatchValue;
        protected int m_OutputEnabledLatchValue;
        protected int m_MuxNotRoutedLatchValue;
        /// <summary>
        /// -1 by default, so a request for -1 means the mux is not routed, never a real input.
        /// </summary>
        protected int m_MuxNotRoutedFlag;
        public MuxInSingleOut()
            : base()
        {
            m_InputEnabledLatchValue = (0);
            m_OutputEnabledLatchValue = (0);
            m_MuxNotRoutedLatchValue = (0);
            m_MuxNotRoutedFlag = (-1);
        }

        /// <summary>
        /// True only when the I/O latch reads back InputEnabledLatchValue. It is false when that
        /// latch is absent.
        /// </summary>
        public bool MuxRouted
        {
            get
            {
                bool routed = (false);
                int currentSetting = 0;
                if (InputOutputLatch != null)
                {
                    this.InputOutputLatch.Get(ref currentSetting);
                    if (currentSetting == m_InputEnabledLatchValue)
                    {
                        routed = true;
                    }
                }
                return routed;
            }
        }

        public int InputEnabledLatchValue
        {
            get
            {
                return m_InputEnabledLatchValue;
            }
            set
            {
                m_InputEnabledLatchValue = value;
            }
        }


        public int OutputEnabledLatchValue
        {
            get
            {
                return m_OutputEnabledLatchValue;
            }
            set
            {
                m_OutputEnabledLatchValue = value;
            }
        }


        public int MuxNotRoutedLatchValue
        {
            get
            {
                return m_MuxNotRoutedLatchValue;
            }
            set
            {
                m_MuxNotRoutedLatchValue = value;
            }
        }

        public override int CurrentMuxValue
        {
            get
            {
                // Reports MuxNotRoutedFlag unless the input path is enabled and the select latch
                // is present.
                int muxValue = m_MuxNotRoutedFlag;
                                
                if (MuxRouted)  //This checks if we have switched to input mode
                {
                    if (MuxSelectLatch != null)  //if the mux select latch doesn't exist, we are always in the MuxNotRouted state
                    { 
                        this.MuxSelectLatch.Get(ref muxValue);
                    }
                }
                return muxValue;
            }
            set
            {
                SetCurrentMuxValue(value, (false));

            }
        }
        public int MuxNotRoutedFlag
        {
            get
            {
                return m_MuxNotRoutedFlag;
            }
            set
            {
                m_MuxNotRoutedFlag = value;
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            base.Bind(hardwareManager);
            // InputOutputLatch is optional, as in the other uses of it, so it is bound only when
            // present.
            if (this.InputOutputLatch != null)
            {
                this.InputOutputLatch.Bind(hardwareManager);
            }
        }

        /// <summary>
        /// The mux select latch is always written before the I/O latch. In the not-routed case it
        /// is parked at MuxNotRoutedLatchValue.
        /// </summary>
        public override void SetCurrentMuxValue(int value, bool settleNow)
        {
            
            if (value == this.m_MuxNotRoutedFlag) //special value is set here indicating we want to disable our input path
                {                
                base.SetCurrentMuxValue(m_MuxNotRoutedLatchValue, settleNow);
                this.SetInputOutputLatch(m_OutputEnabledLatchValue);
            }
            else
            {

                base.SetCurrentMuxValue(value, (settleNow));
                this.SetInputOutputLatch(m_InputEnabledLatchValue);
            }
                            
        }

        /// <summary>
        /// Reads the input/output latch. If the latch value is different than
        /// the given value it writes the new value to the latch.
        /// </summary>
        private void SetInputOutputLatch(int value)
        {
            // Reads first so the latch is written only when its value differs.
            if (this.InputOutputLatch != null)
            {
                int currentStatus = 0;
                this.InputOutputLatch.Get(ref currentStatus);

                if (currentStatus != value)
                {
                    this.InputOutputLatch.Set(value);
                }
            }
        }


    }
}
