namespace HADS.SigAcq
{
    using System;
    using Agilent.Physics.Logging;

    /// <summary>
    /// Baseband IQ capture config with one receiver channel config per channel, two by default.
    /// </summary>
    public class SacqBBIQConfig : SacqBaseConfig
    {
        const int sm_DefaultNumberOfChannels = 2;
        SacqReceiverChannelConfig[] m_ReceiverChannelConfigArray;   // Array for Receiver Channel Config structs 

        private bool m_AdcDirect;
        // Set true if Adc is to be driven directly from the QSA module
        // This bypasses QAT and looses all the built-in functionality of QAT

        private bool m_SynchUpReceiver;
        // Set true if you want receiver (ADC) to synchup on resource acquisition

        public SacqBBIQConfig()
        {
            // Defaults: ADC goes through QAT, and the receiver synchs up when the resource is
            // acquired.
            this.m_AdcDirect = false;
            this.m_SynchUpReceiver = true;
            m_SacqReqType = SacqReqTypes.BBIQAcq;
            // Instantiate channel configs
            m_ReceiverChannelConfigArray = new SacqReceiverChannelConfig[sm_DefaultNumberOfChannels];

            for (int i = 0; i < sm_DefaultNumberOfChannels; i++)
            {
                m_ReceiverChannelConfigArray[i] = new SacqReceiverChannelConfig();
            }
        }

        // BBIQ structure fields ReceiverChannelConfigArray
        public SacqReceiverChannelConfig[] ReceiverChannelConfigArray
        {
            get { return this.m_ReceiverChannelConfigArray; }
            set { this.m_ReceiverChannelConfigArray = value; }
        }

        // BBIQ structure fields synchReceiver 
        public bool SynchUpReceiver
        {
            get { return this.m_SynchUpReceiver; }
            set { this.m_SynchUpReceiver = value; }
        }

        // BBIQ structure fields adcDirect 
        public bool AdcDirect
        {
            get { return this.m_AdcDirect; }
            set { this.m_AdcDirect = value; }
        }

        /// <summary>
        /// Channel configs are copied element-wise into existing objects, so this array keeps its
        /// own instances.
        /// </summary>
        public override void copyFrom(SacqBaseConfig source)
        {
            SacqBBIQConfig src = source as SacqBBIQConfig;
            if (src != null)
            {
                // A source with more channels than this object skips the channel copy entirely,
                // but the flags and base fields are still copied.
                if (src.m_ReceiverChannelConfigArray.Length <= this.m_ReceiverChannelConfigArray.Length)
                {
                    for (int i = 0; i < src.m_ReceiverChannelConfigArray.Length; i++)
                    {
                        this.m_ReceiverChannelConfigArray[i].copyFrom(src.m_ReceiverChannelConfigArray[i]);
                    }
                }
                else
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "SacqBBIQConfig::copyFrom() tried to copy into more configurations than available.");
                }

                this.m_AdcDirect = src.m_AdcDirect;
                this.m_SynchUpReceiver = src.m_SynchUpReceiver;
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "SacqBBIQConfig::copyFrom() source not same type.");
            }
            base.copyFrom(source);
        }
    }
}
