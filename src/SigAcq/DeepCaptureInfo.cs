using Agilent.Physics;


namespace HADS.SigAcq
{
    /// <summary>
    /// All deep capture drivers should hold an object derived from this class to hold information concerning what channels are enabled and the capture size expected
    /// </summary>
    public class DeepCaptureInfo
    {
        /// <summary>
        /// CaptureSize array ordered
        /// byte 0, byte 1, byte2, byte3
        /// </summary>
       protected int[] m_CaptureSize;
        /// <summary>
        /// IsChannelEnabled treats channels 0 to this value minus 1 as enabled.
        /// </summary>
        private int m_ActiveChannels;
        private IFTypes m_IFType;
        private double m_ReceiverGainCompensation;
        private bool m_InternalCapture;
        private SacqGenerator m_Generator;
        private bool m_IsDualAcquisition;

        public DeepCaptureInfo()
        {
            m_ActiveChannels = 0;
            // Two entries, one per channel. Subclasses replace this with a longer array.
            m_CaptureSize = new int[2];
            // Defaults to a normal capture; calibration captures must clear it.
            m_InternalCapture = true;
            m_IsDualAcquisition = false;
        }

        /// <summary>
        /// Number of channels the hardware driver is expecting to return data
        /// </summary>
        public virtual int ActiveChannels
        {
            get { return m_ActiveChannels; }
            set { m_ActiveChannels = value; }
        }

        /// <summary>
        /// IfType needed when capturing and packing data to build extended CIQ correctly.
        /// </summary>
        public virtual IFTypes IFType
        {
            get { return m_IFType; }
            set { m_IFType = value; }
        }

        /// <summary>
        /// Gain applied to the IF when capturing. It is used to maintain accurate power levels.
        /// </summary>
        public double ReceiverGainCompensation
        {
            get { return m_ReceiverGainCompensation; }
            set { m_ReceiverGainCompensation = value; }
        }

        /// <summary>
        /// Flag indicating if the calibration path was used to capture
        /// true indicates normal capture when measuring a valid input
        /// false indicates special capture used during calibration from internal data collectors & calibration paths.
        /// </summary>
        public bool InternalCapture
        {
            get { return m_InternalCapture; }
            set { m_InternalCapture = value; }
        }

        public SacqGenerator Generator
        {
            get { return m_Generator; }
            set { m_Generator = value; }
        }

        /// <summary>
        /// For dual captures, set to true, otherwise false.
        /// </summary>
        public bool IsDualAcquisition
        {
            get { return m_IsDualAcquisition; }
            set { m_IsDualAcquisition = value; }
        }


        /// <summary>
        /// Looks at the m_ActiveChannels for determining which channels are active.
        /// This can be overridden on any derived instrument driver if it supports more channels.
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public virtual bool IsChannelEnabled(uint num)
        {
            // A negative or zero count enables no channel.
            if (num < m_ActiveChannels)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual int[] CaptureSize
        {
            get{ return m_CaptureSize;} 
        }

        public virtual int MaxChannels
        {
            get{ return 2;}
        }

        /// <summary>
        /// Adds to one size entry, capping it at int.MaxValue. A negative extra wraps when cast to
        /// ulong, and the large result then also hits the cap.
        /// </summary>
        protected void AddToCaptureSize(int index, int extraCaptureSize)
        {
            ulong tempCaptureSize = (ulong)m_CaptureSize[index];
            tempCaptureSize += (ulong)extraCaptureSize;
            if (tempCaptureSize > int.MaxValue)
            {
                m_CaptureSize[index] = int.MaxValue;
            }
            else
            {
                m_CaptureSize[index] = (int)tempCaptureSize;
            }
        }
    }
}
