/*
 * Extends the IQ result with per-detector meter and bar readings and a 16-entry ring of bar values
 * that VoltAvgDetAverage averages in the linear domain. All readings start at double.MinValue. The
 * ring's count, index and limit are public, so the averaging state can be read or reset from
 * outside. copyFrom carries this state over along with the base IQ fields.
 */
namespace HADS.SigAcq
{
    using System;
    using Agilent.Physics;
    using Agilent.Physics.Logging;

    // EMC monitor spectrum result structure
    // This class has a method to copy from anoter EMCMonitorSpectrum result instance
    public class SacqEMCMonitorSpectrumResult : SacqIQResult
    {
        double[] m_MeterReadings;
        double[] m_BarReadings;
        double[] m_VoltAvgBarData;
        double m_MinValue;

        int m_currAvgIndex;
        int m_currAvgCount;
        int m_maxAvgCount;

        bool m_meterUpdated;

        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            SacqEMCMonitorSpectrumResult src = source as SacqEMCMonitorSpectrumResult;
            if (src != null)  // verify dynamic cast
            {
                // Values are copied element by element into this object's own arrays, using this
                // object's lengths, so no array is shared with the source whatever copyType says.
                for (int i = 0; i < m_MeterReadings.Length; i++)
                {
                    m_MeterReadings[i] = src.m_MeterReadings[i];
                }
                for (int i = 0; i < m_BarReadings.Length; i++)
                {
                    m_BarReadings[i] = src.m_BarReadings[i];
                }
                for (int i = 0; i < m_VoltAvgBarData.Length; i++)
                {
                    m_VoltAvgBarData[i] = src.m_VoltAvgBarData[i];
                }
                m_MinValue = src.m_MinValue;
                m_currAvgCount = src.m_currAvgCount;
                m_maxAvgCount = src.m_maxAvgCount;
                m_currAvgIndex = src.m_currAvgIndex;
                m_meterUpdated = src.m_meterUpdated;
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, "Warning: SacqEMCMonitorSpectrumResult::copyFrom()source not same type.");
            }
            base.copyFrom(source, copyType);
        }

        public SacqEMCMonitorSpectrumResult()
        {
            m_MeterReadings = new double[SacqEMCTimeDomainConfig.MaxNumDetectors];
            m_BarReadings = new double[SacqEMCTimeDomainConfig.MaxNumDetectors];
            // Sized to match m_maxAvgCount below, since the ring writes slots 0 up to the limit
            // minus one.
            m_VoltAvgBarData = new double[16];

            for (int i = 0; i < SacqEMCTimeDomainConfig.MaxNumDetectors; i++)
            {
                m_MeterReadings[i] = double.MinValue;
                m_BarReadings[i] = double.MinValue;
            }
            for (int i = 0; i < 16; i++)
            {
                m_VoltAvgBarData[i] = double.MinValue;
            }
            m_MinValue = double.MinValue;

            m_currAvgIndex = 0;
            m_currAvgCount = 0;
            m_maxAvgCount = 16;

            m_meterUpdated = false;
        }

        public double VoltAvgDetAverage(double input)
        {
            double sum = 0;

            // Add the new reading and calculate the average
            // The average is calculated by taking the log mean value.
            // Example:  The average of 0.15 and 0.6 is
            //  20 log( (10^(0.15/20)+10^(0.6/20)) / 2 )
            // Since there is a maximum number of entries in the array 
            // an index points to the next entry that will be replaced.
            if (m_currAvgCount < m_maxAvgCount)
            {
                // The count grows to the limit and then stays there. While the ring is filling,
                // the newest value sits at index count-1, so the sum below covers only filled
                // slots.
                m_currAvgCount++;
            }

            // After 16 readings the index reaches 16, so the 17th reading wraps to slot 0 and
            // replaces the oldest value.
            if (m_currAvgIndex >= m_maxAvgCount)
            {
                // Wrap around
                m_currAvgIndex = 0;
            }

            m_VoltAvgBarData[m_currAvgIndex] = input;
            for (int i = 0; i < m_currAvgCount; i++)
            {
                sum += Math.Pow(10.0f, m_VoltAvgBarData[i] / 20.0f);
            }
            // Each value is turned from dB into a linear voltage, averaged, and turned back. For
            // example, inputs 20 and 0 give 10 and 1, whose mean is 5.5, so the result is 20
            // log10(5.5), about 14.8.
            double sum2 = 20.0f * Math.Log10(sum / (double)m_currAvgCount);

            // Incremented after the write, so the next call's wrap check sees where the following
            // value will go.
            m_currAvgIndex++;

            return sum2;
        }

        public double[] MeterReadings
        {
            get { return m_MeterReadings; }
            set { m_MeterReadings = value; }
        }

        public double[] BarReadings
        {
            get { return m_BarReadings; }
            set { m_BarReadings = value; }
        }

        public double MinValue
        {
            get { return m_MinValue; }
        }

        public int CurrAvgCount
        {
            get { return m_currAvgCount; }
            set { m_currAvgCount = value; }
        }

        public int MaxAvgCount
        {
            get { return m_maxAvgCount; }
            set { m_maxAvgCount = value; }
        }
        public int CurrAvgIndex
        {
            get { return m_currAvgIndex; }
            set { m_currAvgIndex = value; }
        }
        public double[] VoltAvgBarData
        {
            get { return m_VoltAvgBarData; }
            set { m_VoltAvgBarData = value; }
        }
        public bool MeterUpdated
        {
            get { return m_meterUpdated; }
            set { m_meterUpdated = value; }
        }
    }
}
