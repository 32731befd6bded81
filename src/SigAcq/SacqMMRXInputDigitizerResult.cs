using Agilent.Physics;
using Agilent.Physics.Logging;


namespace HADS.SigAcq
{
    /// <summary>
    /// Result object for common SACQ infrastructure results shared between all SACQ boards. This class should only 
    /// contain common data and it should not contain configuration data or changeable parameters.
    /// </summary>
    /// <remarks>The base class MMRX results are used directly instead of overriding the DSP results,
    /// which avoids duplicated code.</remarks>
    public class SacqMMRXInputDigitizerResult : SacqBaseResult
    {
        #region Fields -----------------------------------------------------------------------------

        private const int sm_DefaultNumberOfChannels = 1;
      	private SacqReceiverAdcChannelResult[] m_MMRXInputDigitizerResultArray;

        #endregion Fields


        #region Constructors -----------------------------------------------------------------------

        public SacqMMRXInputDigitizerResult()
        {
            m_MMRXInputDigitizerResultArray = new SacqReceiverAdcChannelResult[sm_DefaultNumberOfChannels];

            for (int channel = 0; channel < sm_DefaultNumberOfChannels; channel++)
            {
                m_MMRXInputDigitizerResultArray[channel] = new SacqReceiverAdcChannelResult();
            }
        }
        #endregion Constructors


        #region Properties -------------------------------------------------------------------------

        public SacqReceiverAdcChannelResult[] MMRXInputDigitizerResultArray
        {
            get
            {
                return m_MMRXInputDigitizerResultArray;
            }
            set
            {
                m_MMRXInputDigitizerResultArray = value;
            }
        }

        #endregion Properties


        #region Methods ----------------------------------------------------------------------------
        public override void copyFrom( SacqBaseResult source, SacqCopyType copyType )
        {
            SacqMMRXInputDigitizerResult result = source as SacqMMRXInputDigitizerResult;

            if (result != null)
            {
                // This follows the same rule as the config copy: a larger source skips all
                // per-channel copying, but the base copy still runs.
                if (result.m_MMRXInputDigitizerResultArray.Length <= m_MMRXInputDigitizerResultArray.Length)
                {
                    // copy each member of receiverResult contents
                    for (int i = 0; i < result.m_MMRXInputDigitizerResultArray.Length; i++)
                    {
                        m_MMRXInputDigitizerResultArray[i].copyFrom( result.m_MMRXInputDigitizerResultArray[i], copyType );
                    }
                }
                else
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical,
                                       "Warning: SacqMMRXInputDigitizerResult::copyFrom() tried to copy into more results than available.");
                }
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical,
                                   "Warning: SacqMMRXInputDigitizerResult::copyFrom() source not same class.");
            }

            base.copyFrom( source, copyType );
        }

        /// <summary>
        /// Set our (IQ) data buffers to point to the specified source (per-ADC). This is used to clear the
        /// buffer pointers for secondary acquisitions (i.e., ACPR alt adjacent).  This should only be called by
        /// the base class, by the specific board result classes that support this operation.
        /// </summary>
        public override void SetBufferRef( SacqBaseResult src )
        {
            // Unlike copyFrom, this does not call the base class, so only the per-ADC buffer
            // references are set here.
            SacqMMRXInputDigitizerResult result = src as SacqMMRXInputDigitizerResult;
            // ensure that we can find DSP results
            if (result != null)
            {
                if (result.m_MMRXInputDigitizerResultArray.Length <= m_MMRXInputDigitizerResultArray.Length)
                {
                    // copy each member of receiverResult contents
                    for (int i = 0; i < result.m_MMRXInputDigitizerResultArray.Length; i++)
                    {
                        m_MMRXInputDigitizerResultArray[i].SetBufferRef( result.m_MMRXInputDigitizerResultArray[i] );
                    }
                }
                else
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical,
                                        "Warning: SacqMMRXInputDigitizerResult::SetBufferRef() tried to configure more results than available.");
                }
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical,
                                    "Warning: SacqMMRXInputDigitizerResult::SetBufferRef() source not same class.");
            }
        }

        /// <summary>
        /// A call to check the result set lengths against the config request.
        /// </summary>
        /// <param name="config">The config request that must be checked against the result set.</param>
        public override void SetDataBufferSize( SacqBaseConfig config )
        {
            // This only checks and logs. No buffer is resized and nothing is thrown when the
            // config asks for more channels than exist.
            SacqMMRXInputDigitizerConfig tempConfig = config as SacqMMRXInputDigitizerConfig;

            // If we can find digitizer results & config
            if (tempConfig != null)
            {
                if (tempConfig.MMRXInputDigitizerConfigArray.Length > m_MMRXInputDigitizerResultArray.Length)
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical,
                                       "Warning: SacqMMRXInputDigitizerResult::SetDataBufferSize() tried to configure more results than available.");
                }
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical,
                                    "Warning: SacqMMRXInputDigitizerResult::SetDataBufferSize() source not same class.");
            }
        }
        #endregion Methods
    }
}
