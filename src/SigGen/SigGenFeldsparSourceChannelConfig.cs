/*
 * Holds the per-channel settings of a source as plain mutable values: centre frequency, level,
 * modulation, phase-noise breakpoints, sample rate, mark period, and input and output modes. The
 * constructor sets the defaults, and CopyFrom overwrites one channel's settings from another.
 * SigGenFeldsparSourceConfig keeps an array of these, one per channel, and copies them through
 * CopyFrom.
 */
using Agilent.Physics;
using Agilent.SAPhysics;

namespace HADS.SigGen
{
    public class SigGenFeldsparSourceChannelConfig
    {
        private double m_CenterFrequency;
        private double m_DeviationScale;
        private CRFSourceInputMode m_InputMode;
        private double m_Level;
        private double m_ModulationDepth;
        private CRFSModulationType m_ModulationType;
        private CRFSourceOutputMode m_OutputMode;
        private double m_PhaseNoiseBreakHigh;
        private double m_PhaseNoiseBreakLow;
        private double m_PhaseNoiseLevel;
        private double m_SampleRate;
        private uint m_MarkPeriod;

        /// <summary>
        /// The defaults are unity level, a 200E6 sample rate, a mark period of 1024, and a high
        /// phase-noise break (20E6) above the low one (10E6). Centre frequency, deviation scale and
        /// modulation depth start at zero.
        /// </summary>
        public SigGenFeldsparSourceChannelConfig()
        {
            m_CenterFrequency = 0;
            m_DeviationScale = 0;
            m_InputMode = CRFSourceInputMode.Immediate;
            m_Level = 1;
            m_MarkPeriod = 1024;
            m_ModulationDepth = 0;
            m_ModulationType = CRFSModulationType.ImmMaximum;
            m_OutputMode = CRFSourceOutputMode.Normal;
            m_PhaseNoiseBreakHigh = 20E6;
            m_PhaseNoiseBreakLow = 10E6;
            m_PhaseNoiseLevel = -1000;
            m_SampleRate = 200E6;
        }  

        public double CenterFrequency
        {
            get { return m_CenterFrequency; }
            set { m_CenterFrequency = value; }
        }

        public double DeviationScale
        {
            get { return m_DeviationScale; }
            set { m_DeviationScale = value; }
        }

        public CRFSourceInputMode InputMode
        {
            get { return m_InputMode; }
            set { m_InputMode = value; }
        }

        public double Level
        {
            get { return m_Level; }
            set { m_Level = value; }
        }

        public uint MarkPeriod
        {
            get { return m_MarkPeriod; }
            set { m_MarkPeriod = value; }
        }

        public double ModulationDepth
        {
            get { return m_ModulationDepth; }
            set { m_ModulationDepth = value; }
        }

        public CRFSModulationType ModulationType
        {
            get { return m_ModulationType; }
            set { m_ModulationType = value; }
        }

        public CRFSourceOutputMode OutputMode
        {
            get { return m_OutputMode; }
            set { m_OutputMode = value; }
        }

        public double PhaseNoiseBreakHigh
        {
            get { return m_PhaseNoiseBreakHigh; }
            set { m_PhaseNoiseBreakHigh = value; }
        }

        public double PhaseNoiseBreakLow
        {
            get { return m_PhaseNoiseBreakLow; }
            set { m_PhaseNoiseBreakLow = value; }
        }

        public double PhaseNoiseLevel
        {
            get { return m_PhaseNoiseLevel; }
            set { m_PhaseNoiseLevel = value; }
        }

        public double SampleRate
        {
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }

        /// <summary>
        /// Overwrites every field of this instance in place rather than replacing the object, so
        /// anything already holding this reference, such as a parent config's channel array, sees
        /// the new values. A null source throws NullReferenceException on the first read, before
        /// any field changes.
        /// </summary>
        public virtual void CopyFrom(SigGenFeldsparSourceChannelConfig source)
        {
            m_CenterFrequency = source.CenterFrequency;
            m_DeviationScale = source.DeviationScale;
            m_InputMode = source.InputMode;
            m_Level = source.Level;
            m_MarkPeriod = source.MarkPeriod;
            m_ModulationDepth = source.ModulationDepth;
            m_ModulationType = source.ModulationType;
            m_OutputMode = source.OutputMode;
            m_PhaseNoiseBreakHigh = source.PhaseNoiseBreakHigh;
            m_PhaseNoiseBreakLow = source.PhaseNoiseBreakLow;
            m_PhaseNoiseLevel = source.PhaseNoiseLevel;
            m_SampleRate = source.SampleRate;
        }
    }
}
