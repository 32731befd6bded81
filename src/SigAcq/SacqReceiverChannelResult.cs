/*
 * Adds an IQ signal to the per-channel result; copyFrom and SetBufferRef hand over the reference,
 * so several results can point at one buffer.
 */
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    public class SacqReceiverChannelResult : SacqBaseReceiverChannelResult
    {
        #region data
        private IQSignal m_ReceiverSignal;
        #endregion

        #region constructor
        public SacqReceiverChannelResult()
        {
        }
        #endregion
        #region property accessors
        public IQSignal ReceiverSignal { get { return m_ReceiverSignal; } set { m_ReceiverSignal = value; } }
        #endregion

        /// <summary>
        /// Only the two-argument call reaches this signal copy. copyType is ignored, the reference
        /// is taken from a source of this same type, and the base fields are copied in every case.
        /// </summary>
        public virtual void copyFrom(SacqBaseReceiverChannelResult source, SacqCopyType copyType)
        {
            SacqReceiverChannelResult castSource = source as SacqReceiverChannelResult;
            if (castSource != null)
            {
                m_ReceiverSignal = castSource.m_ReceiverSignal;
            }
            else
            {
                Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Warning: SacqReceiverChannelResult::copyFrom source was set to null.");
            }

            base.copyFrom(source);
        }

        public virtual void SetBufferRef(SacqReceiverChannelResult SacqReceiverChannelResult)
        {
            this.m_ReceiverSignal = SacqReceiverChannelResult.m_ReceiverSignal;
        }

        public virtual void SetDataBufferSize(int size)
        {
            // Resizing here changes the buffer for every result that shares it.
            this.m_ReceiverSignal.Resize(size);
        }

    }
}
