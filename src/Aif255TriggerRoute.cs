using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Class for controlling the Aif Trigger Route hardware
    /// </summary>
    public class Aif255TriggerRoute : AifTriggerRoute
    {
        /// <summary>
        /// Data Receiver logical hardware class
        /// </summary>
        Aif255DataReceiver m_MarkMuxControl;

        /// <summary>
        /// Cache the last RF marker select (which is also the mark mux)
        /// </summary>
        private byte? m_MarkerSelectCache = null;

        /// <summary>
        /// Valid hardware boolean.  True if hardware exists.
        /// </summary>
        private bool m_ValidHardware;

        /// <summary>
        /// Trigger 1 Disable Latch
        /// </summary>
        public Latch ml_Trig1Disable;

        /// <summary>
        /// Trigger 2 Disable Latch
        /// </summary>
        public Latch ml_Trig2Disable;

        /// <summary>
        /// CodeRevision Latch
        /// </summary>
        public Latch ml_CodeRevision;

        /// <summary>
        /// HardwareConfiguration Latch
        /// </summary>
        public Latch ml_HardwareConfiguration;

        /// <summary>
        /// Returns true if all hardware exists
        /// </summary>
        public override bool ValidHardware
        {
            // True only after Init found the required latches and the data receiver.
            get { return m_ValidHardware; }
        }

        /// <summary>
        /// Implementation of LogicalHardware.Bind
        /// </summary>
        /// <param name="hwMgr">Logicall hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            ml_Trig1Disable.Bind(hwMgr);
            ml_Trig2Disable.Bind(hwMgr);
            ml_CodeRevision.Bind(hwMgr);
            ml_HardwareConfiguration.Bind(hwMgr);
            // The mark mux is controlled through the data receiver's MarkerSelect; a null result
            // makes Init leave the hardware invalid.
            m_MarkMuxControl = hwMgr.GetHardware("Aif255DataReceiver") as Aif255DataReceiver;
        }

        /// <summary>
        /// Implementation of LogicalHardware.Init
        /// </summary>
        public override void Init()
        {
            // Check to see if all the hardware exists.  If so initialize them.
            if ((ml_Trig1Disable != null) &&
                ml_Trig2Disable.Bound &&
                (ml_CodeRevision != null) &&
                ml_CodeRevision.Bound &&
                (m_MarkMuxControl != null))
            {
                m_ValidHardware = true;
                base.Init();

                // Update the configuration register for revision 67
                // Configuration set to driving only the scpi_trigger
                // Not driving the bus trigger.
                // This line can be removed when the latch files are update to include this value.
                ushort readValue = 0;
                // The configuration write happens only when the revision read succeeds and reports
                // 67; other revisions keep their latch file default.
                if (ml_CodeRevision.Get(ref readValue) && readValue == 67)
                {
                    ml_HardwareConfiguration.Set(0X51F801);
                }
            }
        }

        /// <summary>
        /// Sets the selected trigger.
        /// </summary>
        /// <param name="value">The new setting value</param>
        protected override void SetSignal(Agilent.Physics.SharedCardCageTrigger value)
        {
            switch (value)
            {
                case SharedCardCageTrigger.NONE: // Trig Port Disabled          
                    // Restores the marker selection saved when a trigger port was enabled; if no
                    // port was enabled since the last restore there is nothing to restore.
                    if (m_MarkerSelectCache.HasValue)
                    {
                        m_MarkMuxControl.MarkerSelect = m_MarkerSelectCache.Value;
                        m_MarkerSelectCache = null;
                    }
                    ml_Trig1Disable.Set(1);  // Trigger 1 disabled
                    ml_Trig2Disable.Set(1);  // Trigger 2 disabled
                    break;

                case SharedCardCageTrigger.TRIG_1: // Trigger 1 Enabled
                    // Enabling a port does not disable the other one, so TRIG_1 then TRIG_2 leaves
                    // both enabled.
                    ml_Trig1Disable.Set(0);  // Trigger 1 enabled
                    // Only the first enable saves the selection, so NONE restores the original value.
                    if (!m_MarkerSelectCache.HasValue)
                        m_MarkerSelectCache = m_MarkMuxControl.MarkerSelect;
                    m_MarkMuxControl.MarkerSelect = 7; // Set the disable ADC path, drive with +8V
                    break;

                case SharedCardCageTrigger.TRIG_2: //Trigger 2 Enabled
                    ml_Trig2Disable.Set(0);  //Trigger 2 enabled
                    if (!m_MarkerSelectCache.HasValue)
                        m_MarkerSelectCache = m_MarkMuxControl.MarkerSelect;
                    m_MarkMuxControl.MarkerSelect = 7; // Set the disable ADC path, drive with +8V
                    break;
            }
        }
    }
}
