using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Real-time SA capture info that adds per-slice CaptureIndex ranges.
    /// </summary>
    public class RealTimeSACaptureInfo : DeepCaptureInfo
    {

        /// <summary>
        ///  Min and max CaptureIndex from Captures
        ///  Total number of captures that makes up a full stripe
        /// </summary>
        private SliceInfo[] m_SliceInfo;

        public RealTimeSACaptureInfo()
            : base()
        { }

        /// <summary>
        /// Min and max valid CaptureIndex from Captures
        /// </summary>
        public SliceInfo[] SliceInfo
        {
            get { return m_SliceInfo; }
            set { m_SliceInfo = value; }
        }
    }
}
