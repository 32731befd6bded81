namespace HADS
{
    using Agilent.Physics.Blocks;
    using Agilent.Physics.Blocks.ElecAtten;

    /// <summary>
    /// EconomyRFFrontEnd model
    /// </summary>
    public class EconomyUWaveSAFrontEndRev4 : EconomyUWaveSAFrontEndRev3
    {     
        /// <summary>
        /// Initializes a new instance of the <see cref="EconomyUWaveSAFrontEndRev4"/> class.
        /// </summary>
        public EconomyUWaveSAFrontEndRev4()
            : base()
        {
        }

        /// <summary>
        /// enable or disable cal source 22.5ptmhz for aif frequency response and phase
        /// </summary>
        public virtual int EnableComb22PtMHz
        {
            // Reads the live preamp latch. While enabled this returns the calibration value, not a
            // 0 or 1 flag.
            get
            {
                return this.m_RFPreampGain1.GetLatchValue();
            }

            set
            {
                // Only exactly 1 enables. Every other value disables and restores the saved latch.
                if (value == 1)
                {
                    this.EnableCalibratorForAifFlatnessPhase();
                }
                else
                {
                    this.DisableCalibratorForAifFlatnessPhase();
                }
            }
        }

        /// <summary>
        /// enable CAL source for fast alignment
        /// </summary>
        public override void EnableCalibratorForFastAlign()
        {
            this.EATT_PA_CAL_ChannelValue = this.m_RFPreampGain1.GetLatchValue();
            this.m_PSSel50MHzOr22P5MHz.CalSignalSelect50MHz_22P5MHz = 3;
            // Same order as the base method. Only the latch value written for the calibration path
            // differs in this revision.
            this.m_RFPreampGain1.SetLatchValueForEATT_CAL(7);
        }

        /// <summary>
        /// enable CAL source for aif frequency response and phase
        /// </summary>
        public override void EnableCalibratorForAifFlatnessPhase()
        {
            this.EATT_PA_CAL_ChannelValue = this.m_RFPreampGain1.GetLatchValue();
            this.m_PSSel50MHzOr22P5MHz.CalSignalSelect50MHz_22P5MHz = 0;
            this.m_RFPreampGain1.SetLatchValueForEATT_CAL(7);
        }
    }
}
