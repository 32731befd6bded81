using System;
using System.Collections.Generic;

using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using static Agilent.CommonBaseband.HWControl.IFCalibration;

namespace HADS.SigAcq
{
    /// <summary>
    /// Helper class to encapsualte two captures for tracking purpose
    /// </summary>
    public class DualDeepCaptureInfo : DeepCaptureInfo
    {
        /// <summary>
        /// Two entries are expected, LOW IF then HIGH IF; the overrides below rely on that order.
        /// </summary>
        private List<DeepCaptureInfo> m_DeepCaptureInfos;
        private long[] m_SampleOffsets;
        private double[] m_DeltaFreqs;
        private double[] m_FeldsparDelays;
        private CalibrationFilterType m_FilterType;
        private double m_SampleRate;
        private double m_ADCClockRate;
        private double m_PhaseDeltaFactor;
        private bool m_SpectralInversion;
        private int m_ReferenceBin;
        private double m_FilterDelayAdjust;
        private int[] m_PackingDelays;
        private FeldsparWBDIFDualIFCompensatorLOAlignInfo m_LOAlignment;
        private long[] m_AcquiredPoints;

        public DualDeepCaptureInfo()
        {
            m_DeepCaptureInfos = new List<DeepCaptureInfo>();
            // Six entries: two combined sizes plus two for each of the two sub-captures.
            m_CaptureSize = new int[6];
        }

        /// <summary>
        /// List of captures. Should always contain exactly 2 entries for LOW & HIGH
        /// </summary>
        public List<DeepCaptureInfo> CaptureInfos
        {
            get { return m_DeepCaptureInfos; }
        }

        public override IFTypes IFType
        {
            get
            {
                // Needs at least two sub-captures; with fewer it throws.
                if (m_DeepCaptureInfos.Count > 1)
                {
                    return m_DeepCaptureInfos[0].IFType;
                }
                else
                {
                    throw new Exception("No subcaptures available");
                }
            }
            set
            {
                // The value is pushed down to each sub-capture; with none present it is lost.
                foreach (DeepCaptureInfo info in m_DeepCaptureInfos)
                {
                    info.IFType = value;
                }
            }
        }

        public override int[] CaptureSize
        {
            get
            {
                // Two combined entries plus two per sub-capture. For 2 sub-captures: 2 + 4 = 6.
                int expectedLength = (m_DeepCaptureInfos.Count * 2) + 2;
                // The array only grows; extra entries stay zero.
                if (m_CaptureSize.Length < expectedLength)
                {
                    // make sure the array is the correct size
                    m_CaptureSize = new int[expectedLength];
                }
                
                // clear out any existing values
                for (int i = 0; i < m_CaptureSize.Length; i++)
                {
                    m_CaptureSize[i] = 0;
                }

                for (int i = 0; i < m_DeepCaptureInfos.Count; i++)
                {
                    // Each sub-capture adds its size minus 256 to the combined size; for example
                    // two 1024 sizes give 768 + 768 = 1536.
                    if (m_DeepCaptureInfos[i].IsChannelEnabled(0))
                    {
                        AddToCaptureSize(0, m_DeepCaptureInfos[i].CaptureSize[0] - 256);
                    }
                    if (m_DeepCaptureInfos[i].IsChannelEnabled(1))
                    {
                        AddToCaptureSize(1, m_DeepCaptureInfos[i].CaptureSize[1] - 256);
                    }
                    // Raw per-capture sizes go at index 2 onward, whether or not the channel is
                    // enabled.
                    m_CaptureSize[(i * 2) + 2] = m_DeepCaptureInfos[i].CaptureSize[0];
                    m_CaptureSize[(i * 2) + 3] = m_DeepCaptureInfos[i].CaptureSize[1];
                }
                // Returns the shared array that this getter just refilled; callers get the same
                // instance each time.
                return base.CaptureSize;
            }
        }

        public override int ActiveChannels
        {
            get
            {
                int activeChannels = 0;
                foreach (DeepCaptureInfo info in m_DeepCaptureInfos)
                {
                    activeChannels += info.ActiveChannels;
                }

                // debug write to the 2nd channel byte
                if (activeChannels == 2)
                {
                    activeChannels += 1;
                }
                else if (activeChannels == 4)
                {
                    activeChannels += 2;
                }
                return activeChannels;
            }
            // The count is derived from the sub-captures, so setting it always throws.
            set { throw new Exception("Can not change number of active channels"); }
        }

        public override int MaxChannels
        {
            get
            {
                // two for each lo, hi, two lo, two hi
                return 6;
            }
        }

        /// <summary>
        /// Array of offsets in LO samples for the start of capture (to judge low verses high overlap)
        /// </summary>
        public long[] SampleOffsets
        {
            get { return m_SampleOffsets; }
            set { m_SampleOffsets = value; }
        }

        /// <summary>
        /// Difference between the channel's LO & HI tunings.
        /// </summary>
        public double[] DeltaFreqs
        {
            get { return m_DeltaFreqs; }
            set { m_DeltaFreqs = value; }
        }

        /// <summary>
        /// Array of delays to align to one LO in relation to the other
        /// </summary>
        public double[] FeldsparDelays
        {
            get { return m_FeldsparDelays; }
            set { m_FeldsparDelays = value; }
        }

        /// <summary>
        /// Caal or Cal+ determined by tuning.
        /// </summary>
        public CalibrationFilterType FilterType
        {
            get { return m_FilterType; }
            set { m_FilterType = value; }
        }

        /// <summary>
        /// First IF Sample Rate
        /// </summary>
        public double SampleRate
        {
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }

        /// <summary>
        /// ADC clock rate
        /// </summary>
        public double ADCClockRate
        {
            get { return m_ADCClockRate; }
            set { m_ADCClockRate = value; }
        }

        /// <summary>
        /// Big endian/little endian correction factor.
        /// </summary>
        public double PhaseDeltaFactor
        {
            get { return m_PhaseDeltaFactor; }
            set { m_PhaseDeltaFactor = value; }
        }

        public bool SpectralInversion
        {
            get { return m_SpectralInversion; }
            set { m_SpectralInversion = value; }
        }

        public int ReferenceBin
        {
            get { return m_ReferenceBin; }
            set { m_ReferenceBin = value; }
        }

        public double FilterDelayAdjust
        {
            get { return m_FilterDelayAdjust; }
            set { m_FilterDelayAdjust = value; }
        }

        public int[] PackingDelays
        {
            get { return m_PackingDelays; }
            set { m_PackingDelays = value; }
        }

        public FeldsparWBDIFDualIFCompensatorLOAlignInfo LOAlignment
        {
            get { return m_LOAlignment; }
            set { m_LOAlignment = value; }
        }

        /// <summary>
        /// The number of real samples acquired.
        /// </summary>
        public long[] AcquiredPoints
        {
            get { return m_AcquiredPoints; }
            set { m_AcquiredPoints = value; }
        }

        // Override IsChannelEnabled so that it checks based on the LOW and HIGH IF captures
        public override bool IsChannelEnabled(uint num)
        {
            // Returns false unless there are exactly two sub-captures. Channels 0 and 1 need both
            // sub-captures enabled; 2 to 5 map to one sub-capture each.
            bool channelEnabled = false;
            if (m_DeepCaptureInfos.Count == 2)
            {
                switch (num)
                {
                    case 0: // LOW LOW
                        channelEnabled = (m_DeepCaptureInfos[0].IsChannelEnabled(0) && m_DeepCaptureInfos[1].IsChannelEnabled(0));
                        break;
                    case 1: // LOW HIGH
                        channelEnabled = (m_DeepCaptureInfos[0].IsChannelEnabled(1) && m_DeepCaptureInfos[1].IsChannelEnabled(1));
                        break;
                    case 2: // HIGH LOW
                        channelEnabled = (m_DeepCaptureInfos[0].IsChannelEnabled(0));
                        break;
                    case 3: // HIGH HIGH
                        channelEnabled = (m_DeepCaptureInfos[0].IsChannelEnabled(1));
                        break;
                    case 4: // LOW LOW
                        channelEnabled = (m_DeepCaptureInfos[1].IsChannelEnabled(0));
                        break;
                    case 5: // HIGH HIGH
                        channelEnabled = (m_DeepCaptureInfos[1].IsChannelEnabled(1));
                        break;
                }
            }

            return channelEnabled;
        }
    }
}
