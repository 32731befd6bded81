/*
 * Extends the real-time capture info with a list of sub-captures, created empty in the
 * constructor. Captures returns the list itself, so callers add entries to it directly.
 */
using System.Collections.Generic;
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class RealTimeSADuplexCaptureInfo : RealTimeSACaptureInfo
    {
        private List<RealTimeSACaptureInfo> m_RealTimeSACaptureInfos;

        public RealTimeSADuplexCaptureInfo()
            : base()
        {
            m_RealTimeSACaptureInfos = new List<RealTimeSACaptureInfo>();
        }

        // Holds collection of Captures
        public List<RealTimeSACaptureInfo> Captures
        {
            get { return m_RealTimeSACaptureInfos; }
        }
    }
}
