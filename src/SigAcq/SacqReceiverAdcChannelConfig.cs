namespace HADS.SigAcq
{
    /// <summary>
    /// Parameters for a single ADC converter.
    /// </summary>
    public class SacqReceiverAdcChannelConfig
    {
        #region Fields -----------------------------------------------------------------------------

		private int m_BlockSize;
		private double m_SampleRate;
		private double m_CenterFrequency;

        #endregion Fields


        #region Constructors -----------------------------------------------------------------------

        public SacqReceiverAdcChannelConfig()
        {
            m_BlockSize = 1024;
            m_SampleRate = 625.0e3;
            m_CenterFrequency = 0;
        }

        #endregion Constructors


        #region Properties -------------------------------------------------------------------------

		/// <summary>
		/// Block size for the whole block of data.
		/// </summary>
        public int BlockSize
        {
            get { return m_BlockSize; }
            set { m_BlockSize = value; }
        }

		/// <summary>
		/// Sample Rate in Hz for this ADC.
		/// </summary>
        public double SampleRate
        {
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }

		/// <summary>
		/// Center frequency for this ADC.
		/// </summary>
        public double CenterFrequency
        {
            get { return m_CenterFrequency; }
            set { m_CenterFrequency = value; }
        }

        #endregion Properties


        #region Methods ----------------------------------------------------------------------------

        /// <summary>
        /// This copies every field, so a null source throws.
        /// </summary>
        public virtual void copyFrom( SacqReceiverAdcChannelConfig source)
        {
            m_BlockSize = source.m_BlockSize;
            m_SampleRate = source.m_SampleRate;
            m_CenterFrequency = source.m_CenterFrequency;
        }

        #endregion Methods
    }
}
