/*
 * Carries the ADC signal produced by an acquisition together with the base result data. copyFrom
 * chooses by SacqCopyType whether the signal is skipped, copied into the existing buffer or shared
 * by reference. SetBufferRef shares the source buffer directly, and SetDataBufferSize resizes the
 * signal to the configured point count.
 */
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics.Logging;
using System.Diagnostics;

namespace HADS.SigAcq
{
    public class SacqADCResult : SacqBaseResult
    {
        private ADCSignal m_Signal;
        public SacqADCResult() : base()
        {
        }
        public ADCSignal Signal
        {
            get { return m_Signal; }
            set { m_Signal = value; }
        }
        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            SacqADCResult adcSource = source as SacqADCResult;
            if (adcSource != null)
            {
                // The sample period is copied for every copy type, ShallowNoSignal included.
                ActualSamplePeriod = adcSource.ActualSamplePeriod;
                if (copyType != SacqCopyType.ShallowNoSignal)
                {
                    switch (copyType)
                    {
                        case SacqCopyType.Deep:
                            // A deep copy writes into the existing signal; with no signal of its
                            // own the result falls back to sharing the source signal.
                            if (m_Signal == null)
                            {
                                m_Signal = adcSource.m_Signal;
                            }
                            else if (!m_Signal.CopyFrom(adcSource.m_Signal))
                            {
                                PhysicsTrace.Trace(TraceEventType.Critical, "SacqIQResult::copyFrom IQSignal copy returned error.");
                            }
                            break;
                        // Any copy type other than Deep and ShallowNoSignal shares the source
                        // signal, so both results then point at the same buffer.
                        default:
                            m_Signal = adcSource.m_Signal;
                            break;
                    }
                }
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Error, "Warning: SacqADCResult::copyFrom()source not same class.");
            }
            // Runs even when the source was of another class, so the base fields are copied in
            // every case.
            base.copyFrom(source, copyType);

        }
        public override void SetBufferRef(SacqBaseResult source)
        {
            // A source of another result type makes this cast throw InvalidCastException, and a
            // null source throws on the field access below.
            SacqADCResult adcResult = (SacqADCResult)source;
            m_Signal = adcResult.m_Signal;
        }
        public override void SetDataBufferSize(SacqBaseConfig config)
        {
            // With no signal yet, nothing is resized; config.AcquisitionPoints is passed on as
            // given.
            if(m_Signal!=null)
            {
                m_Signal.Resize(config.AcquisitionPoints);
            }
        }
    }
}
