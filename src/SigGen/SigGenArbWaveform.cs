/*
 * Holds what is known about one ARB waveform: its ID, sample count, samples loaded so far, any
 * held-back data, data type and format, and the memory segment that stores it. The sequence
 * builder reads NumberOfSamples and MemorySegment to size and place each playback field.
 */
using System;
using Agilent.Common.MemoryManager;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics;

namespace HADS.SigGen
{
    public class SigGenArbWaveform
    {
        private string m_ID;
        private ulong m_NumberOfSamples;
        /// <summary>
        /// Starts at 0 in both constructors and changes only through the SamplesLoaded property.
        /// </summary>
        private ulong m_SamplesLoaded;

        /// <summary>
        /// Null until a caller assigns it.
        /// </summary>
        private ArraySegmentEx<int> m_HeldBackData;
        private CRFSArbMemoryConfigure.DataType m_DataType;
        private ArbDataFormat m_DataFormat;
        private MemorySegment m_MemorySegment;

        public SigGenArbWaveform()
        {
            m_ID = "";
            m_NumberOfSamples = 0;
            m_SamplesLoaded = 0;
            m_HeldBackData = null;
            // The defaults are IQ modulation in TwoI_16Q_16Mark format, the same format the
            // feldspar source uses for every field it builds.
            m_DataType = CRFSArbMemoryConfigure.DataType.IQModulation;
            m_DataFormat = Agilent.CommonBaseband.HWControl.ArbDataFormat.TwoI_16Q_16Mark;
            // Null until assigned, so a default-built waveform has no memory to play from.
            m_MemorySegment = null;
        }

        public SigGenArbWaveform(string id, ulong numberOfSamples, CRFSArbMemoryConfigure.DataType dataType, ArbDataFormat dataFormat, MemorySegment memorySegment)
        {
            m_ID = id;
            m_NumberOfSamples = numberOfSamples;
            m_SamplesLoaded = 0;
            m_HeldBackData = null;
            m_DataType = dataType;
            m_DataFormat = dataFormat;
            m_MemorySegment = memorySegment;
        }

        public string ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public UInt64 NumberOfSamples
        {
            get { return m_NumberOfSamples; }
            set { m_NumberOfSamples = value; }
        }

        public UInt64 SamplesLoaded
        {
            get { return m_SamplesLoaded; }
            set { m_SamplesLoaded = value; }
        }

        public ArraySegmentEx<int> HeldBackData
        {
            get { return m_HeldBackData; }
            set { m_HeldBackData = value; }
        }


        public UInt64 SizeInBytes
        {
            // Counts 8 bytes per sample whatever the DataFormat is; for example, 1000 samples give
            // 8000 bytes.
            get { return m_NumberOfSamples * 8; }
        }


        public CRFSArbMemoryConfigure.DataType DataType
        {
            get { return m_DataType; }
            set { m_DataType = value; }
        }

        public ArbDataFormat DataFormat
        {
            get { return m_DataFormat; }
            set { m_DataFormat = value; }
        }

        public MemorySegment MemorySegment
        {
            get { return m_MemorySegment; }
            set { m_MemorySegment = value; }
        }

    }
}
