/*
 * Holds the settings for one power accumulation within a list-sequence acquisition: timing, sample
 * counts and offsets, sample rate and IF bandwidth, its own channel filter, combining and gap
 * values, and the input attenuation applied to it. Properties are plain field accessors without
 * validation. copyFrom overwrites every field from another instance and gives this one its own
 * copy of the tap array; SacqListSeqAcqConfig.copyFrom calls it once per accumulation.
 */
using System;

namespace HADS.SigAcq
{
    public class SacqListSeqPowerAccConfig
    {
        /// <summary>
        /// Delay and time are doubles, while offset, sample and block counts are ints; all of them
        /// default to zero until set.
        /// </summary>
        double m_PwrAccDelay = 0;
        double m_PwrAccTime = 0;
        int m_PwrAccOffset = 0;
        int m_PwrAccSamples = 0;
        int m_PwrAccBlockSize = 0;
        double m_IFBW = 0;
        double m_SampleRate = 0;
        double m_ChannelFilterAlpha = 0;
        double m_ChannelFilterBandwidth = 0;
		double m_ChannelFilterDelay = 0;
        Agilent.Physics.ChannelFilterShapeEnum m_ChannelFilterShape = 0;
        /// <summary>
        /// Kept separately from the tap array and not derived from its length; copyFrom copies both
        /// without comparing them.
        /// </summary>
        int m_ChannelFilterTapCount = 0;
        /// <summary>
        /// Exposed as ChannelFilterTaps. The property stores and returns this reference, so callers
        /// share the array with this object.
        /// </summary>
        double[] m_ChannelFilterTapsChA = null;
        /// <summary>
        /// This flag, along with the gap, holdoff and combined sample counts, is copied as a plain
        /// value; nothing here relates them to one another.
        /// </summary>
        bool m_Combine = false;
        int m_GapCount = 0;
        int m_HoldoffCount = 0;
        int m_CombinedInSampleCount = 0;
        int m_CombinedOutSampleCount = 0;
        int m_OutSampleCount = 0;
        double m_ActualInputAttenuation = 0;
       
        public double PwrAccDelay
        {
            get { return m_PwrAccDelay; }
            set { m_PwrAccDelay = value; }
        }

        public double PwrAccTime
        {
            get { return m_PwrAccTime; }
            set { m_PwrAccTime = value; }
        }

        public int PwrAccOffset
        {
            get { return m_PwrAccOffset; }
            set { m_PwrAccOffset = value; }
        }

        public int PwrAccSamples
        {
            get { return m_PwrAccSamples; }
            set { m_PwrAccSamples = value; }
        }

        public int PwrAccBlockSize
        {
            get { return m_PwrAccBlockSize; }
            set { m_PwrAccBlockSize = value; }
        }
      
        public double IFBW
        {
            get { return m_IFBW; }
            set { m_IFBW = value; }
        }

        public double SampleRate
        {
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }

        public double ChannelFilterAlpha
        {
            get { return m_ChannelFilterAlpha; }
            set { m_ChannelFilterAlpha = value; }
        }

        public double ChannelFilterBandwidth
        {
            get { return m_ChannelFilterBandwidth; }
            set { m_ChannelFilterBandwidth = value; }
        }

        public double ChannelFilterDelay
        {
            get { return m_ChannelFilterDelay; }
            set { m_ChannelFilterDelay = value; }
        }

        public Agilent.Physics.ChannelFilterShapeEnum ChannelFilterShape
        {
            get { return m_ChannelFilterShape; }
            set { m_ChannelFilterShape = value; }
        }

        public int ChannelFilterTapCount
        {
            get { return m_ChannelFilterTapCount; }
            set { m_ChannelFilterTapCount = value; }
        }

        public double[] ChannelFilterTaps
        {
            get { return m_ChannelFilterTapsChA; }
            set { m_ChannelFilterTapsChA = value; } 
        }

        public bool Combine
        {
            get { return m_Combine; }
            set { m_Combine = value; }
        }        

        public int GapCount
        {
            get { return m_GapCount; }
            set { m_GapCount = value; }
        }
       
        public int HoldoffCount
        {
            get { return m_HoldoffCount; }
            set { m_HoldoffCount = value; }
        }

        public int CombinedInSampleCount
        {
            get { return m_CombinedInSampleCount; }
            set { m_CombinedInSampleCount = value; }
        }

        public int CombinedOutSampleCount
        {
            get { return m_CombinedOutSampleCount; }
            set { m_CombinedOutSampleCount = value; }
        }

        public int OutSampleCount
        {
            get { return m_OutSampleCount; }
            set { m_OutSampleCount = value; }
        }

        /// <summary>
        /// The input attenuation (dB) in the path of this power accumulation. Unless the NOISE
        /// source is selected, the power's scale factor is multiplied by 10^(-attenuation/20).
        /// </summary>
        public double ActualInputAttenuation
        {
            get { return m_ActualInputAttenuation; }
            set { m_ActualInputAttenuation = value; }
        }

        /// <summary>
        /// Overwrites this object's settings with those of src, which must not be null. Scalars are
        /// assigned directly, and only the tap array needs a separate allocation.
        /// </summary>
        public void copyFrom(SacqListSeqPowerAccConfig src)
        {
            m_PwrAccDelay = src.m_PwrAccDelay;
            m_PwrAccTime = src.m_PwrAccTime;
            m_PwrAccOffset = src.m_PwrAccOffset;
            m_PwrAccSamples = src.m_PwrAccSamples;
            m_PwrAccBlockSize = src.m_PwrAccBlockSize;
            m_IFBW = src.m_IFBW;
            m_SampleRate = src.m_SampleRate;

            m_ChannelFilterAlpha = src.m_ChannelFilterAlpha;
            m_ChannelFilterBandwidth = src.m_ChannelFilterBandwidth;
            m_ChannelFilterDelay = src.m_ChannelFilterDelay;
            m_ChannelFilterShape = src.m_ChannelFilterShape;
            m_ChannelFilterTapCount = src.m_ChannelFilterTapCount;

            // Array.Copy fills a new array of src's length, so the two objects hold independent
            // taps; for example, a 64-tap source gives a new 64-element array.
            if (src.m_ChannelFilterTapsChA != null)
            {
                m_ChannelFilterTapsChA = new double[src.m_ChannelFilterTapsChA.Length];
                Array.Copy(src.m_ChannelFilterTapsChA, m_ChannelFilterTapsChA, m_ChannelFilterTapsChA.Length);
            }
            
            m_Combine = src.m_Combine;
            m_GapCount = src.m_GapCount;
            m_HoldoffCount = src.m_HoldoffCount;
            m_CombinedInSampleCount = src.m_CombinedInSampleCount;
            m_CombinedOutSampleCount = src.m_CombinedOutSampleCount;
            m_OutSampleCount = src.m_OutSampleCount;
            m_ActualInputAttenuation = src.m_ActualInputAttenuation;
        }
    }
}
