/*
 * Extends the IQ acquisition settings with the parameters of an APD acquisition. These are sample
 * rate, histogram size and out-of-range handling, block size and blocks per capture, continuous or
 * single capture, shift, offset, centre amplitude, amplitude bin resolution and measurement time.
 * The constructor marks the request as an APD acquisition and fills in defaults. copyFrom copies
 * the inherited IQ settings first and then the APD fields.
 */
using System;
using Agilent.Physics.Logging;

namespace HADS.SigAcq
{
    public class SacqApdConfig : SacqIQConfig
    {
        private Double m_SampleRate;
        private Double m_HistogramSize;
        private bool m_HistogramOutOfRange;
        private Double m_BlockSize;
        private int m_BlocksPerCapture;
        private bool m_ContinuousCapture;
        private Double m_Shift;
        private Double m_Offset;
        private Double m_CenterAmptd;
        private Double m_AmptdBinRes;
        private Double m_MeasTime;
        private bool m_SingleCapture;

        /// <summary>
        /// The SacqIQConfig parameterless constructor runs before this body, so the ApdAcq request
        /// type set here replaces whatever that constructor chose.
        /// </summary>
        public SacqApdConfig()
        {
            m_SacqReqType = SacqReqTypes.ApdAcq;
            m_SampleRate = 50e6;
            m_HistogramSize = 10;
            m_HistogramOutOfRange = true;
            m_BlockSize = 50e6;
            m_BlocksPerCapture = 1;
            // By default continuous capture is on and single capture is off; these are separate
            // fields, each changed only by its own setter.
            m_ContinuousCapture = true;
            m_Shift = 0;
            m_Offset = 0;
            // These three are set through their properties, whose setters only store the value, so
            // the effect is the same as a direct field write.
            CenterAmptd = 0;
            AmptdBinRes = 0;
            MeasTime = 0;
            m_SingleCapture = false;
        }

        /// <summary>
        /// None of the setters below check their values, so ranges are left to the callers.
        /// </summary>
        public double SampleRate
        {
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }

        public double HistogramSize
        {
            get { return m_HistogramSize; }
            set { m_HistogramSize = value; }
        }
        public double BlockSize
        {
            get { return m_BlockSize; }
            set { m_BlockSize = value; }
        }
        public int BlocksPerCapture
        {
            get { return m_BlocksPerCapture; }
            set { m_BlocksPerCapture = value; }
        }
        public double Shift
        {
            get { return m_Shift; }
            set { m_Shift = value; }
        }
        public double Offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }
        public double CenterAmptd
        {
            get { return m_CenterAmptd; }
            set { m_CenterAmptd = value; }
        }
        public double AmptdBinRes
        {
            get { return m_AmptdBinRes; }
            set { m_AmptdBinRes = value; }
        }
        public double MeasTime
        {
            get { return m_MeasTime; }
            set { m_MeasTime = value; }
        }
        public bool HistogramOutOfRange
        {
            get { return m_HistogramOutOfRange; }
            set { m_HistogramOutOfRange = value; }
        }
        public bool ContinuousCapture
        {
            get { return m_ContinuousCapture; }
            set { m_ContinuousCapture = value; }
        }
        public bool SingleCapture
        {
            get { return m_SingleCapture; }
            set { m_SingleCapture = value; }
        }



        /// <summary>
        /// Base settings are copied first for any source. The APD fields follow only when the
        /// source is a SacqApdConfig, and a source of another type is passed over here without a
        /// trace.
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            base.copyFrom(source);
            SacqApdConfig apdConfigSource = source as SacqApdConfig;
            if (apdConfigSource != null)
            {
                m_SampleRate = apdConfigSource.m_SampleRate;
                m_HistogramSize = apdConfigSource.m_HistogramSize;
                m_HistogramOutOfRange = apdConfigSource.m_HistogramOutOfRange;
                m_BlockSize = apdConfigSource.m_BlockSize;
                m_BlocksPerCapture = apdConfigSource.m_BlocksPerCapture;
                m_ContinuousCapture = apdConfigSource.m_ContinuousCapture;
                m_Shift = apdConfigSource.m_Shift;
                m_Offset = apdConfigSource.m_Offset;
                m_AmptdBinRes = apdConfigSource.m_AmptdBinRes;
                m_MeasTime = apdConfigSource.m_MeasTime;
                m_CenterAmptd = apdConfigSource.m_CenterAmptd;
                m_SingleCapture = apdConfigSource.m_SingleCapture;
            }
        }
    }
}
