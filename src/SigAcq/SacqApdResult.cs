using Agilent.Physics.Logging;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Amplitude-statistics result, adding a histogram and a receiver signal to the IQ result.
    /// </summary>
    public class SacqApdResult : SacqIQResult
    {
        private HistogramSignal m_HistogramSignal;
        private IQSignal m_ReceiverSignal;

        public SacqApdResult() : base()
        {
        }

        #region Properties

        public HistogramSignal HistogramSignal
        {
            get
            {
                return m_HistogramSignal;
            }
            set
            {
                m_HistogramSignal = value;
            }
        }
        public IQSignal ReceiverSignal
        {
            get
            {
                return m_ReceiverSignal;
            }
            set
            {
                m_ReceiverSignal = value;
            }
        }
        #endregion
        #region PublicMethods:
        /// <summary>
        ///  copy the source sacqresult object to the existing one
        ///  option1:  copy no buffer, just copy other stuff
        ///  option2:  copy the buffer of the Iqsignal
        ///  option3:  copy by references, do NOT create new.  If reset is called the buffer will be dereferenced
        /// </summary>
        /// <param name="source"></param>
        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            // IQ data follows the copy type in the base class, but both signals below are always
            // shared by reference, whatever the copy type.
            base.copyFrom(source, copyType);
            SacqApdResult apdSource = source as SacqApdResult;
            if (apdSource != null)
            {
                m_ReceiverSignal = apdSource.m_ReceiverSignal;
                m_HistogramSignal = apdSource.m_HistogramSignal;
            }
        }
        /// <summary>
        /// used to set the signal buffers to reference the existing source
        /// </summary>
        /// <param name="src"></param>
        public override void SetBufferRef(SacqBaseResult src)
        {
            // A source of the wrong type makes the cast throw, and a null source is skipped; the
            // base buffers are not re-referenced here.
            SacqApdResult apdSrc = (SacqApdResult)src;
            if (apdSrc != null)
            {
                m_ReceiverSignal = apdSrc.m_ReceiverSignal;
                m_HistogramSignal = apdSrc.m_HistogramSignal;
            }
        }

        #endregion PublicMethods

    }
}
