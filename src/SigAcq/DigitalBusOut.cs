namespace HADS.SigAcq
{
    /// <summary>
    /// DigitalBusOut is used to help communication from the VEX to a MIB.
    /// It is initially for MIBs like SYNTHESIZERDATA
    /// </summary>
    public abstract class DigitalBusOut : LogicalMeasHW
    {
        private bool m_Enabled;
        public DigitalBusOut()
        {
            m_Enabled = false;
        }

        /// <summary>
        /// Used to turn ON/OFF output for this MIB
        /// </summary>
        public virtual bool Enabled
        {
            // Only stores the flag; subclasses override to drive the hardware.
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>
        /// Does nothing here; subclasses with a FIFO override it.
        /// </summary>
        public virtual void ResetMessengerFIFO()
        {

        }
    }
}
