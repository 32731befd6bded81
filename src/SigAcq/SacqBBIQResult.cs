/*
 * Holds per-channel receiver results for a baseband IQ acquisition, two by default, and passes
 * copy and buffer-sharing calls on to each channel result in turn. Each of the three overrides
 * first checks that the other object is of the matching BBIQ type and has no more channels than
 * this one. On a mismatch it writes a trace and leaves every channel untouched.
 */
namespace HADS.SigAcq
{
    using Agilent.Physics;
    using Agilent.Physics.Logging;
    public class SacqBBIQResult : SacqBaseResult
    {
        /// <summary>
        /// Fixed at construction. The array can still be replaced through
        /// ReceiverChannelResultArray, which changes the channel count the checks below compare
        /// against.
        /// </summary>
        const int sm_DefaultNumberOfChannels = 2;
        SacqReceiverChannelResult[] m_ReceiverChannelResultArray;

        public SacqBBIQResult()
        {
            // Instantiate channel results
            m_ReceiverChannelResultArray = new SacqReceiverChannelResult[sm_DefaultNumberOfChannels];

            for (int i = 0; i < sm_DefaultNumberOfChannels; i++)
            {
                m_ReceiverChannelResultArray[i] = new SacqReceiverChannelResult();
            }
        }

        // BBIQ structure fields ReceiverChannelResultArray
        public SacqReceiverChannelResult[] ReceiverChannelResultArray
        {
            get { return this.m_ReceiverChannelResultArray; }
            set { this.m_ReceiverChannelResultArray = value; }
        }

        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            SacqBBIQResult src = source as SacqBBIQResult;
            if (src != null)
            {
                // A source with fewer channels is allowed: only its channels are copied and the
                // rest keep their values. For example, a one-channel source updates index 0 and
                // leaves index 1 as it was.
                if (src.m_ReceiverChannelResultArray.Length <= this.m_ReceiverChannelResultArray.Length)
                {
                    for (int i = 0; i < src.m_ReceiverChannelResultArray.Length; i++)
                    {
                        this.m_ReceiverChannelResultArray[i].copyFrom(src.m_ReceiverChannelResultArray[i], copyType);
                    }
                }
                else
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Warning: SacqBBIQResult::copyFrom() tried to copy into more results than available.");
                }
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Warning: SacqBBIQResult::copyFrom() source not same class.");
            }
            // Runs even when the type or channel check failed, so the base fields are copied in
            // every case.
            base.copyFrom(source, copyType);
        }
        /// <summary>
        /// Unlike copyFrom, no base call follows, so only the channel results are repointed.
        /// </summary>
        public override void SetBufferRef(SacqBaseResult src)
        {
            SacqBBIQResult result = src as SacqBBIQResult;
            if (result != null)
            {
                if (result.m_ReceiverChannelResultArray.Length <= this.m_ReceiverChannelResultArray.Length)
                {
                    for (int i = 0; i < result.m_ReceiverChannelResultArray.Length; i++)
                    {
                        this.m_ReceiverChannelResultArray[i].SetBufferRef(result.m_ReceiverChannelResultArray[i]);
                    }
                }
                else
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Warning: SacqBBIQResult::SetBufferRef() tried to configure more results than available.");
                }
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Warning: SacqBBIQResult::SetBufferRef() source not same class.");
            }
        }

        /// <summary>
        /// Resizes nothing; it only reports a configuration that asks for more channels than exist,
        /// such as three channel configs against the default two results.
        /// </summary>
        public override void SetDataBufferSize(SacqBaseConfig config)
        {
            // Check types
            SacqBBIQConfig resultConfig = config as SacqBBIQConfig;
            if (resultConfig != null)
            {
                // Check configuration parameters
                if (resultConfig.ReceiverChannelConfigArray.Length > this.m_ReceiverChannelResultArray.Length)
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Warning: SacqBBIQResult::SetDataBufferSize() tried to configure more results than available.");
                }
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Warning: SacqBBIQResult::SetDataBufferSize() source not same class.");
            }
        }
    }
}
