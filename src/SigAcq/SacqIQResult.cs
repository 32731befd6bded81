/*
 * Carries an IQ acquisition result: one IQSignal plus ADC range, gain compensation, streaming mark
 * and capture-limit fields. copyFrom always copies the scalar fields from a matching source and
 * then handles the signal according to copyType. SetBufferRef only shares the source's signal.
 * SetDataBufferSize resizes the signal to the configured point count unless deep capture is set.
 */
namespace HADS.SigAcq
{
    using Agilent.CommonBaseband.HWControl;
    using Agilent.Physics;
    using Agilent.SAPhysics.DSPSignal;
    using Agilent.SAPhysics.Interfaces12;
    using Agilent.Physics.Logging;

    // IQ acquisition result structure
    // This class has a method to copy from anoter IQResult instance
    public class SacqIQResult : SacqBaseResult
    {
        private SacqAdcGainSELECT m_AdcRangePeakOut;
        private IQSignal m_Signal;
        private double m_ReceiverGainCompensation;   // [linear] gain compensation at receiver [0...1]
        private double m_IQStreamGainCompensation;   // [linear] gain compensation in iqpacket/dspreadstreaming modules [0...1]
        private bool m_StreamingMark1;				// Streaming trigger status from captured stream
        private bool m_StreamingMark2;				// Streaming trigger status from captured stream
        private ulong m_ActualMaxCaptureSamples;		// [samples]  // Actual multiple acquisition max sample count limited by hardware

        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            SacqIQResult src = source as SacqIQResult;
            if (src != null)  // verify dynamic cast
            {
                // The scalar fields are copied for every copyType, including ShallowNoSignal.
                ActualSamplePeriod = src.ActualSamplePeriod;
                m_AdcRangePeakOut = src.m_AdcRangePeakOut;
                m_ReceiverGainCompensation = src.m_ReceiverGainCompensation;
                m_IQStreamGainCompensation = src.m_IQStreamGainCompensation;
                m_StreamingMark1 = src.m_StreamingMark1;
                m_StreamingMark2 = src.m_StreamingMark2;							// Streaming trigger status from captured stream
                m_ActualMaxCaptureSamples = src.m_ActualMaxCaptureSamples;		// Actual multiple acquisition max sample count limited by hardware

                // ShallowNoSignal skips the switch, so the current m_Signal stays in place.
                if (copyType != SacqCopyType.ShallowNoSignal)
                    switch (copyType)
                    {
                        case SacqCopyType.Deep:

                            // A deep copy writes samples into the signal this result already owns.
                            // With no signal of its own, it takes the source's reference instead,
                            // so the two results then share one signal.
                            if (m_Signal != null)   // valid signal structure
                            {
                                // A failed copy is only traced; the method still goes on to the
                                // base copy.
                                if (!m_Signal.CopyFrom(src.m_Signal))
                                {
                                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "SacqIQResult::copyFrom IQSignal copy returned error.");
                                }
                            }
                            else
                            {
                                m_Signal = src.m_Signal;
                            }
                            break;

                        case SacqCopyType.Shallow:
                        default:
                            // Shallow and any other value share the source's IQSignal object.
                            m_Signal = src.m_Signal;
                            break;
                    }
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, "Warning: SacqIQResult::copyFrom()source not same class.");
            }
            base.copyFrom(source, copyType);
        }

        public override void SetBufferRef(SacqBaseResult src)
        {
            // A direct cast: a source of another type throws rather than being traced. No base
            // call follows, so only the signal reference changes.
            SacqIQResult source = (SacqIQResult)src;
            m_Signal = source.m_Signal;      // completion signal returned to App side
        }

        public override void SetDataBufferSize(SacqBaseConfig config)
        {
            // The cast throws for another config type, so the null check below only catches a null
            // config.
            SacqIQConfig iqConfig = (SacqIQConfig)config;
            if (iqConfig != null) // valid new type
                if (!iqConfig.DeepCapture)
                    if (m_Signal != null)   // valid signal structure
                    {
                        // A deep-capture configuration leaves the signal size unchanged; otherwise
                        // the length becomes config.AcquisitionPoints.
                        m_Signal.Resize(config.AcquisitionPoints);
                    }
        }

        public IQSignal Signal
        {
            get { return m_Signal; }
            set { m_Signal = value; }
        }

        public SacqAdcGainSELECT AdcRangePeakOut
        {
            get { return m_AdcRangePeakOut; }
            set { m_AdcRangePeakOut = value; }
        }

        public double ReceiverGainCompensation
        {
            get { return m_ReceiverGainCompensation; }
            set { m_ReceiverGainCompensation = value; }
        }

        public double IQStreamGainCompensation
        {
            get { return m_IQStreamGainCompensation; }
            set { m_IQStreamGainCompensation = value; }
        }

        public bool StreamingMark1
        {
            get { return m_StreamingMark1; }
            set { m_StreamingMark1 = value; }
        }

        public bool StreamingMark2
        {
            get { return m_StreamingMark2; }
            set { m_StreamingMark2 = value; }
        }

        public ulong ActualMaxCaptureSamples
        {
            get { return m_ActualMaxCaptureSamples; }
            set { m_ActualMaxCaptureSamples = value; }
        }
    }
}
