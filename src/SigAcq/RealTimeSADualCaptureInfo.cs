/*
 * Combines two real-time sub-captures, meant as a LOW and a HIGH pair, into one capture
 * description. The IF type is read from the first sub-capture and written to all of them. Capture
 * sizes and active channels are summed across the list, and channel numbers 0 to 3 map onto the
 * two sub-captures' channels 0 and 1. The list is exposed by reference and filled by callers.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;


namespace HADS.SigAcq
{
    /// <summary>
    /// Helper class to encapsualte two captures for tracking purpose
    /// </summary>
    public class RealTimeSADualCaptureInfo : RealTimeSACaptureInfo
    {
        /// <summary>
        /// Sub-captures in order: index 0 serves channels 0 and 1, and index 1 serves channels 2
        /// and 3 in IsChannelEnabled.
        /// </summary>
        private List<RealTimeSACaptureInfo> m_RealTimeSACaptureInfos;
        private int m_SingleDifFrequencyBins;
        private int m_DisplayFrequencyBins;
        private int m_EdgeFrequencyBinsOffset;
        private int m_CenterFrequencyBinsOffset;

        public RealTimeSADualCaptureInfo():base()
        {
            m_RealTimeSACaptureInfos = new List<RealTimeSACaptureInfo>();
        }

        /// <summary>
        /// List of captures. Should always contain exactly 2 entries for LOW & HIGH
        /// </summary>
        public List<RealTimeSACaptureInfo> RealTimeSACaptureInfos
        {
            get { return m_RealTimeSACaptureInfos; }
        }

        public override IFTypes IFType
        {
            get
            {
                // At least two entries are needed; with zero or one entry the getter throws.
                if (m_RealTimeSACaptureInfos.Count > 1)
                {
                    return m_RealTimeSACaptureInfos[0].IFType;
                }
                else
                {
                     throw new Exception("No subcaptures available");
                }
            }
            set
            {
                // With an empty list, the value is not stored anywhere.
                foreach (RealTimeSACaptureInfo info in m_RealTimeSACaptureInfos)
                {
                    info.IFType = value;
                }
            }
        }

        /// <summary>
        /// The two-entry array from the base constructor is zeroed, then each enabled sub-capture
        /// channel adds its size through AddToCaptureSize, which stops at int.MaxValue. For
        /// example, channel 0 sizes of 1000 and 1500 in both sub-captures give 2500 in entry 0.
        /// </summary>
        public override int[] CaptureSize
        {
            get
            {
                // clear out any existing values
                for (int i = 0; i < m_CaptureSize.Length; i++)
                {
                    m_CaptureSize[i] = 0;
                }

                for (int i = 0; i < m_RealTimeSACaptureInfos.Count; i++)
                {
                    if (m_RealTimeSACaptureInfos[i].IsChannelEnabled(0))
                    {
                        AddToCaptureSize(0, m_RealTimeSACaptureInfos[i].CaptureSize[0]);
                    }
                    if (m_RealTimeSACaptureInfos[i].IsChannelEnabled(1))
                    {
                        AddToCaptureSize(1, m_RealTimeSACaptureInfos[i].CaptureSize[1]);
                    }
                }
                return base.CaptureSize;
            }
        }

        public override int ActiveChannels
        {
            get
            {
                // The sum of the sub-captures' counts; for example, two sub-captures with 2 each
                // give 4. Setting the count always throws.
                int activeChannels = 0;
                foreach (RealTimeSACaptureInfo info in m_RealTimeSACaptureInfos)
                {
                    activeChannels += info.ActiveChannels;
                }
                return activeChannels;
            }
            set { throw new Exception("Can not change number of active channels"); }
        }

        public override int MaxChannels
        {
            get
            {
                // two for each lo, hi, two lo, two hi
                return 4;
            }
        }

        /// <summary>
        /// Single Dif will collapse the FFT output to 3201 bins instead of 6402
        /// because the imaginary terms are being discarded
        /// </summary>
        public int SingleDifFrequencyBins
        {
            get { return m_SingleDifFrequencyBins; }
            set { m_SingleDifFrequencyBins = value; }
        }

        public int DisplayFrequencyBins
        {
            get { return m_DisplayFrequencyBins; }
            set { m_DisplayFrequencyBins = value; }
        }

        public int EdgeFrequencyBinsOffset
        {
            get { return m_EdgeFrequencyBinsOffset; }
            set { m_EdgeFrequencyBinsOffset = value; }
        }

        public int CenterFrequencyBinsOffset
        {
            get { return m_CenterFrequencyBinsOffset; }
            set { m_CenterFrequencyBinsOffset = value; }
        }

        // Override IsChannelEnabled so that it checks based on the LOW and HIGH IF captures
        public override bool IsChannelEnabled(uint num)
        {
            bool channelEnabled = false;
            // Any list size other than 2, or a channel number above 3, reports the channel as
            // disabled.
            if (m_RealTimeSACaptureInfos.Count == 2)
            {
                switch (num)
                {
                    case 0: // LOW LOW
                        channelEnabled = (m_RealTimeSACaptureInfos[0].IsChannelEnabled(0));
                        break;
                    case 1: // LOW HIGH
                        channelEnabled = (m_RealTimeSACaptureInfos[0].IsChannelEnabled(1));
                        break;
                    case 2: // HIGH LOW
                        channelEnabled = (m_RealTimeSACaptureInfos[1].IsChannelEnabled(0));
                        break;
                    case 3: // HIGH HIGH
                        channelEnabled = (m_RealTimeSACaptureInfos[1].IsChannelEnabled(1));
                        break;
                }
            }

            return channelEnabled;
        }
    }
}
