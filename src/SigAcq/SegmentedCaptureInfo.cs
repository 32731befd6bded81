/*
 * Describes a segmented capture: up to four channels, pre- and post-trigger sizes, and settings
 * copied from another capture info.
 */
namespace HADS.SigAcq
{
    public class SegmentedCaptureInfo : DeepCaptureInfo
    {
        private int m_PostTriggerSize;
        private int m_PreTriggerSize;
        public SegmentedCaptureInfo()
        {
            // Replaces the two-entry size array made by the base constructor with one sized for
            // four channels.
            m_CaptureSize = new int[4];
        }

        public override int MaxChannels
        {
            get
            {
                return 4;
            }
        }

        public virtual int PostTriggerSize
        {
            get { return m_PostTriggerSize; }
            set { m_PostTriggerSize = value; }
        }

        public virtual int PreTriggerSize
        {
            get { return m_PreTriggerSize; }
            set { m_PreTriggerSize = value; }
        }

        public void CopyFrom(DeepCaptureInfo src)
        {
            // Only these four settings are copied; channel counts and capture sizes are not.
            this.Generator = src.Generator;
            this.IFType = src.IFType;
            this.InternalCapture = src.InternalCapture;
            this.ReceiverGainCompensation = src.ReceiverGainCompensation;
        }

        public override bool IsChannelEnabled(uint num)
        {
            // Channels 0 and 2 always report as enabled, whatever ActiveChannels holds.
            if (num == 0 || num == 2)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
