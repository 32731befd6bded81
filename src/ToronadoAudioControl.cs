namespace HADS
{
    /// <summary>
    /// This class encapsulates the Toronado audio and reconstructed IF controls. 
    /// </summary>
    public class ToronadoAudioControl : LogicalMeasHW
    {
        #region Public Hardware Latch Variables

        /// <summary>
        /// Written with 1 or 0 by ReconstructedIfEnabled; SetVideoOut sets it true and
        /// CleanVideoOut sets it false.
        /// </summary>
        public Latch ml_recon_enable;

        public Latch ml_audio_enable;

        public Latch ml_recon_gain;

        #endregion



        #region Private data members

        /// <summary>
        /// These cache the last written values. The getters return the cache and never read the
        /// hardware back.
        /// </summary>
        private bool m_AudioEnable = false;
        private bool m_ReconIfEnable = false;
        private uint m_ReconGain = 0;

        #endregion Private data members



        #region Properties
        /// <summary>
        /// AudioEnable gets and sets the Toronado audio enable hardware register.
        /// </summary>
        public bool AudioEnable
        {
            get
            {
                return m_AudioEnable;
            }
            set
            {
                m_AudioEnable = value;

                if (m_AudioEnable)
                {
                    ml_audio_enable.Set(1);
                }
                else
                {
                    ml_audio_enable.Set(0);
                }
            }
        }

        /// <summary>
        /// ReconstructedIfEnabled gets and sets the Toronado reconstructed IF enable hardware register.
        /// </summary>
        public bool ReconstructedIfEnabled
        {
            get
            {
                return m_ReconIfEnable;
            }
            set
            {
                m_ReconIfEnable = value;

                if (m_ReconIfEnable)
                {
                    ml_recon_enable.Set(1);
                }
                else
                {
                    ml_recon_enable.Set(0);
                }
            }
        }

        /// <summary>
        /// ReconGain gets and sets the Toronado ReconGain hardware register.
        /// </summary>
        public uint ReconGain
        {
            get
            {
                return m_ReconGain;
            }
            set
            {
                m_ReconGain = value;
                // The raw value goes straight to the latch with no range check. SetVideoOut only
                // passes values it has already clamped to 0..255.
                ml_recon_gain.Set(value);

            }
        }
        #endregion Properties

        #region Overrides
        /// <summary>
        /// All three latches must be bound before any property setter runs, because every setter
        /// writes to its latch.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            ml_recon_enable.Bind(hardwareManager);
            ml_audio_enable.Bind(hardwareManager);
            ml_recon_gain.Bind(hardwareManager);

        }

        /// <summary>
        /// Init turns off both audio and reconstructed IF. ReconGain is left at whatever value it
        /// already had.
        /// </summary>
        public override void Init()
        {
            AudioEnable = false;
            ReconstructedIfEnabled = false;
        }
        #endregion Overrides
    }



}
