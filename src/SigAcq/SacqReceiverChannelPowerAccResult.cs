using System.Diagnostics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    public class SacqReceiverChannelPowerAccResult : SacqBaseReceiverChannelResult
    {
        #region data
        private TimeRecordSignal m_ReceiverSignal;
        #endregion

        #region constructor
        public SacqReceiverChannelPowerAccResult()
        {
        }
        #endregion
        #region property accessors
        public TimeRecordSignal ReceiverSignal { get { return m_ReceiverSignal; } set { m_ReceiverSignal = value; } }
        #endregion

        /// <summary>
        /// ShallowNoSignal keeps this signal and copies only base fields; DeepSignal copies samples
        /// into the existing buffer, or shares the source buffer when this result has none yet;
        /// anything else shares the source buffer.
        /// </summary>
        public virtual void copyFrom(SacqBaseReceiverChannelResult source, SacqCopyType copyType)
        {
            SacqReceiverChannelPowerAccResult castSource = source as SacqReceiverChannelPowerAccResult;
            if (castSource != null)
            {
                if (copyType != SacqCopyType.ShallowNoSignal)
                {
                    // A deep copy needs a signal of our own to copy into; without one it falls to
                    // the reference branch and shares the source signal. With a null source signal
                    // it does so too, and this result ends up with a null signal.
                    if ((copyType == SacqCopyType.Deep) && (castSource.m_ReceiverSignal != null) && (m_ReceiverSignal != null))
                    {
                        // A failed copy is only traced; base fields are still copied below.
                        if (!m_ReceiverSignal.CopyFrom(castSource.m_ReceiverSignal))
                        {
                            PhysicsTrace.Trace(TraceEventType.Critical, "SacqReceiverChannelPowerAccResult::copyFrom ReceiverSignal copy returned error.");
                        }
                    }
                    else
                    {
                        m_ReceiverSignal = castSource.m_ReceiverSignal;
                    }
                }
            }
            else
            {
                Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Warning: SacqReceiverChannelPowerAccResult::copyFrom source was set to null.");
            }

            base.copyFrom(source);
        }

        public virtual void SetBufferRef(SacqReceiverChannelPowerAccResult result)
        {
            this.m_ReceiverSignal = result.m_ReceiverSignal;
        }

        public virtual void SetDataBufferSize(int size)
        {
            this.m_ReceiverSignal.Resize(size);
        }

    }
}
