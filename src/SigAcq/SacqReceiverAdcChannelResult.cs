/*
 * Extends the channel result with an ADC signal that copyFrom and SetBufferRef pass by reference
 * rather than duplicate.
 */
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    public class SacqReceiverAdcChannelResult : SacqBaseReceiverChannelResult
    {
        #region data
        private ADCSignal m_ReceiverSignal;
        #endregion

        #region constructor
        public SacqReceiverAdcChannelResult()
        {
        }
        #endregion
        #region property accessors
        public ADCSignal ReceiverSignal { get { return m_ReceiverSignal; } set { m_ReceiverSignal = value; } }
        #endregion

        /// <summary>
        /// An overload, not an override: a call with only a source runs the base copy and leaves
        /// the signal alone. copyType is not read; the reference comes from a matching source, and
        /// base fields are copied even when the cast fails.
        /// </summary>
        public virtual void copyFrom(SacqBaseReceiverChannelResult source, SacqCopyType copyType)
        {
            SacqReceiverAdcChannelResult castSource = source as SacqReceiverAdcChannelResult;
            if (castSource != null)
            {
                m_ReceiverSignal = castSource.m_ReceiverSignal;
            }
            else
            {
                Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Warning: SacqReceiverAdcChannelResult::copyFrom source was set to null.");
            }

            base.copyFrom(source);
        }

        public virtual void SetBufferRef(SacqReceiverAdcChannelResult SacqReceiverAdcChannelResult)
        {
            this.m_ReceiverSignal = SacqReceiverAdcChannelResult.m_ReceiverSignal;
        }

        public virtual void SetDataBufferSize(int size)
        {
            // Resizes the shared signal object, so every result holding the same reference sees
            // the new size; with no signal set this throws.
            this.m_ReceiverSignal.Resize(size);
        }

    }
}
