using System;

using Agilent.SAPhysics.CapturePlayback;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.DataMarshalling;
using Agilent.Physics;
using Agilent.Common.MemoryManager;

namespace HADS.SigAcq
{
    /// <summary>
    /// The CapturePlaybackSettings class
    /// Used to encapsulate all settings necessary for sample based capture & restore.
    /// </summary>
    public class CapturePlaybackSettings
    {
        // all settings for save and restore
        private int m_Channel;
        /// <summary>
        /// Start position within the capture, as a count of samples.
        /// </summary>
        private Int64 m_Offset;
        /// <summary>
        /// The constructor stores this as a sample count, even though the property text says bytes.
        /// </summary>
        private Int64 m_Length;
        private CapturePlaybackDataSourceEnum m_DataSource;
        private double m_GainCompensation;
        /// <summary>
        /// Typed object so that each data source can pass its own buffer kind.
        /// </summary>
        private object m_OutputBuffer;
        private object m_ReadInfo;
        /// <summary>
        /// Not set by the constructor; stays null until assigned.
        /// </summary>
        private ArraySegmentEx<int> m_RawBuffer;
        private CaptureSettings m_CaptureSettings;
        private AbortHandler m_AbortHandler;
        private DataMarshallingObject m_DataMarshaller;
        private DeepCaptureInfo m_CaptureInfo;
        private SacqGenerator m_Generator;

        /// <summary>
        /// Constructor
        /// </summary>
        public CapturePlaybackSettings
            (
            int channel,
            Int64 offset,
            Int64 length,
            CapturePlaybackDataSourceEnum dataSource,
            double gainCompensation,
            object outputBuffer,
            object readInfo,
            CaptureSettings captureSettings,
            DataMarshallingObject marshaller,
            DeepCaptureInfo cap,
            SacqGenerator generator,
            AbortHandler abortHandler
            ) // end list of parameters
        {
            // Every constructor argument is stored by reference, as given; no argument is checked.
            this.m_Channel = channel;
            this.m_Offset = offset;
            this.m_Length = length; // Number of samples
            this.m_DataSource = dataSource;
            this.m_GainCompensation = gainCompensation;
            this.m_OutputBuffer = outputBuffer;
            this.m_ReadInfo = readInfo;
            this.m_CaptureSettings = captureSettings;
            this.m_AbortHandler = abortHandler;
            this.m_DataMarshaller = marshaller;
            this.m_CaptureInfo = cap;
            this.m_Generator = generator;
        }


        /// <summary>
        /// Return the integer with Channel
        /// </summary>
        public int Channel
        {
            get { return m_Channel; }
            set { m_Channel = value; }
        }

        /// <summary>
        /// Return the long with Offset
        /// </summary>
        public Int64 Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        /// <summary>
        /// Get and set the Int64 with Data Length in bytes
        /// </summary>
        public Int64 Length
        {
            get { return m_Length; }
            set { m_Length = value; }
        }

        /// <summary>
        /// Get and set the CapturePlaybackDataSource Enumeration that indicates the type of deep memory data transfer operation, such as capture and restore
        /// </summary>
        public CapturePlaybackDataSourceEnum DataSource
        {
            get { return m_DataSource; }
            set { m_DataSource = value; }
        }

        /// <summary>
        /// Return the double with Gain compensation.
        /// </summary>
        public double GainCompensation
        {
            get { return m_GainCompensation; }
            set { m_GainCompensation = value; }
        }

        /// <summary>
        /// Returns the IOBuffer object, used by restore call
        /// </summary>
        public object OutputBuffer
        {
            get { return m_OutputBuffer; }
            set { m_OutputBuffer = value; }
        }

        /// <summary>
        /// Returns object containing infomation about raw read by restore call
        /// </summary>
        public object ReadInfo
        {
            get { return m_ReadInfo; }
            set { m_ReadInfo = value; }
        }

        /// <summary>
        /// Raw sample segment; only set through this property, never by the constructor.
        /// </summary>
        public ArraySegmentEx<int> RawBuffer
        {
            get { return m_RawBuffer; }
            set { m_RawBuffer = value; }
        }

        public CaptureSettings CaptureSettings
        {
            get { return m_CaptureSettings; }
            set { m_CaptureSettings = value; }
        }

        public SacqGenerator Generator
        {
            get { return m_Generator; }
            set { m_Generator = value; }
        }

        public DeepCaptureInfo CaptureInfo
        {
            get { return m_CaptureInfo; }
            set { m_CaptureInfo = value; }
        }

        public AbortHandler AbortHandler
        {
            get { return m_AbortHandler; }
            set { m_AbortHandler = value; }
        }
    }
}
