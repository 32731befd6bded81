/*
 * Holds receiver acquisition settings: an array of per-channel configurations plus flags for
 * ADC-direct mode, reversed frequency, receiver synchronisation, multi-capture and calibration
 * filter auto scaling, and a predicted transit delay. The constructor builds two channel entries
 * and leaves the request type unknown, for the caller to set through RequestType. copyFrom copies
 * the channel entries in place, then the flags, then the base settings.
 */
using Agilent.Physics.Logging;
using System.Diagnostics;

namespace HADS.SigAcq
{
    public class SacqReceiverConfig : SacqBaseConfig
    {
        private const int sm_DefaultNumberOfChannels = 2;
        private SacqReceiverChannelConfig[] m_ReceiverChannelConfigArray;
        private bool m_AdcDirect;
        private bool m_ReverseFrequency;
        private bool m_SynchUpReceiver;
        private bool m_MultiCapture;
        private bool m_CalFilterAutoScaling;
        private double m_PredictedTransitDelay;
        public SacqReceiverConfig() : base()
        {
            m_AdcDirect = false;
            m_ReverseFrequency = false;
            m_SynchUpReceiver = true;
            m_CalFilterAutoScaling = false;
            m_PredictedTransitDelay = 0;
            // UnknownAcq stays until a caller assigns RequestType, which reads and writes the
            // inherited m_SacqReqType.
            m_SacqReqType = SacqReqTypes.UnknownAcq;
            // Two channel configs are created so that copyFrom has non-null entries to copy into,
            // and each index holds a separate instance.
            m_ReceiverChannelConfigArray = new SacqReceiverChannelConfig[2];
            for (int i = 0; i < 2; ++i)
            {
                m_ReceiverChannelConfigArray[i] = new SacqReceiverChannelConfig();
            }
        }
        public SacqReceiverChannelConfig[] ReceiverChannelConfigArray
        {
            get
            {
                return m_ReceiverChannelConfigArray;
            }
            // The setter replaces the array outright; copyFrom calls copyFrom on entries of this
            // array, so a null entry there throws NullReferenceException.
            set
            {
                m_ReceiverChannelConfigArray = value;
            }
        }
        public SacqReqTypes RequestType
        {
            get
            {
                return m_SacqReqType;
            }
            set
            {
                m_SacqReqType = value;
            }
        }
        public bool SynchUpReceiver
        {
            get
            {
                return m_SynchUpReceiver;
            }
            set
            {
                m_SynchUpReceiver = value;
            }
        }
        public bool ReverseFrequency
        {
            get
            {
                return m_ReverseFrequency;
            }
            set
            {
                m_ReverseFrequency = value;
            }
        }
        public bool AdcDirect
        {
            get
            {
                return m_AdcDirect;
            }
            set
            {
                m_AdcDirect = value;
            }
        }
        public bool MultiCapture
        {
            get
            {
                return m_MultiCapture;
            }
            set
            {
                m_MultiCapture = value;
            }
        }
        public bool CalFilterAutoScaling
        {
            get
            {
                return m_CalFilterAutoScaling;
            }
            set
            {
                m_CalFilterAutoScaling = value;
            }
        }
        public double PredictedTransitDelay
        {
            get
            {
                return m_PredictedTransitDelay;
            }
            set
            {
                m_PredictedTransitDelay = value;
            }
        }
        public override void copyFrom(SacqBaseConfig source)
        {
            SacqReceiverConfig receiverSource = source as SacqReceiverConfig;
            if (receiverSource != null)
            {
                // Channel entries are copied only when the source has no more entries than this
                // config. For example, a 1-entry source copied into 2 entries updates index 0 and
                // leaves index 1 as it was, while a 3-entry source copied into 2 entries copies
                // none and logs a trace.
                if (receiverSource.m_ReceiverChannelConfigArray.Length <= m_ReceiverChannelConfigArray.Length)
                {
                    for (int i = 0; i < receiverSource.m_ReceiverChannelConfigArray.Length; ++i)
                    {
                        // Each entry is copied into the existing object, so this config keeps its
                        // own channel instances rather than taking the source's.
                        m_ReceiverChannelConfigArray[i].copyFrom(receiverSource.m_ReceiverChannelConfigArray[i]);
                    }
                }
                else
                {

                    PhysicsTrace.Trace(TraceEventType.Information, "SacqReceiverConfig::copyFrom() tried to copy into more configurations than available.");
                }
                // The five boolean flags are copied whenever the source is a SacqReceiverConfig,
                // even when the channel copy was skipped.
                m_AdcDirect = receiverSource.m_AdcDirect;
                m_ReverseFrequency = receiverSource.m_ReverseFrequency;
                m_SynchUpReceiver = receiverSource.m_SynchUpReceiver;
                m_MultiCapture = receiverSource.m_MultiCapture;
                m_CalFilterAutoScaling = receiverSource.m_CalFilterAutoScaling;
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Information, "SacqReceiverConfig::copyFrom() source not same type.");
            }
            // Runs for any source, including one of another type, after this class's own fields
            // have been handled.
            base.copyFrom(source);
        }
    }
}
