/*
 * Holds per-ADC channel settings for an MMRX input digitizer acquisition, with one channel by
 * default. It copies them from another config of the same type into its existing channel objects,
 * then runs the base copy.
 */
using Agilent.Physics;
using Agilent.Physics.Logging;


namespace HADS.SigAcq
{
    /// <summary>
    /// IQ digitizer parameters.
    /// </summary>
    public class SacqMMRXInputDigitizerConfig : SacqBaseConfig
    {
        #region Fields -----------------------------------------------------------------------------

        private const int sm_DefaultNumberOfChannels = 1;
        private SacqReceiverAdcChannelConfig[] m_MMRXInputDigitizerConfigArray;

        #endregion Fields



        #region Constructors -----------------------------------------------------------------------

        public SacqMMRXInputDigitizerConfig()
        {
            m_SacqReqType = SacqReqTypes.MMRXInputDigitizerAcq;
            // Each slot is filled so that copyFrom can call copyFrom on existing elements without
            // a null check.
            m_MMRXInputDigitizerConfigArray = new SacqReceiverAdcChannelConfig[sm_DefaultNumberOfChannels];

            for (int channel = 0; channel < sm_DefaultNumberOfChannels; channel++)
            {
                m_MMRXInputDigitizerConfigArray[channel] = new SacqReceiverAdcChannelConfig();
            }
        }

        #endregion Constructors


        #region Properties -------------------------------------------------------------------------

        /// <summary>
        /// The setter replaces the whole array, and its length caps how many channels copyFrom will
        /// accept.
        /// </summary>
        public SacqReceiverAdcChannelConfig[] MMRXInputDigitizerConfigArray
        {
            get
            {
                return m_MMRXInputDigitizerConfigArray;
            }
            set
            {
                m_MMRXInputDigitizerConfigArray = value;
            }
        }

        #endregion Properties


        #region Methods ----------------------------------------------------------------------------

        /// <summary>
        /// Copy a config structure to this config.
        /// </summary>
        /// <param name="source">Config structure to use as the source for copying all config data.</param>
        public override void copyFrom( SacqBaseConfig source )
        {
            SacqMMRXInputDigitizerConfig config = source as SacqMMRXInputDigitizerConfig;

            if (config != null)
            {
                // Copies only when the source has no more channels than this config; channels past
                // the source's length keep their values. A larger source is traced and no channel
                // is copied.
                if (config.m_MMRXInputDigitizerConfigArray.Length <= m_MMRXInputDigitizerConfigArray.Length)
                {
                    // copy each member of config array contents
                    for (int i = 0; i < config.m_MMRXInputDigitizerConfigArray.Length; i++)
                    {
                        m_MMRXInputDigitizerConfigArray[i].copyFrom( config.m_MMRXInputDigitizerConfigArray[i] );
                    }
                }
                else
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                                       "SacqMMRXInputDigitizerConfig::copyFrom() tried to copy into more configurations than available.");
                }
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                                    "SacqMMRXInputDigitizerConfig::copyFrom() source not same type.");
            }

            // Runs in every case, including a null or wrong-type source.
            base.copyFrom( source );
        }

        #endregion Methods
    }
}
