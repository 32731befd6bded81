/*
 * Drives one gain hardware element from a table that maps each system gain value to a gain in dB.
 * It either sets that gain directly or writes the matching latch code into hop RAM. BindToHardware
 * must run first: it binds the inherited latch and finds the Gain by LogicalHardwareName. Until
 * then SetGain and ProgramHopRam do nothing.
 */
using System.Xml.Serialization;

namespace HADS
{
    public class GainScheduleItem : ScheduleItem
    {
        private SerializableDictionary<double, double> m_ValuesInDB;
        private Gain m_Gain;

        public GainScheduleItem()
            : base()
        {
            m_ValuesInDB = new SerializableDictionary<double, double>();
        }

        #region Properties
        /// <summary>
        /// The ValuesInDB property
        /// </summary>
        public SerializableDictionary<double, double> ValuesInDB
        {
            get { return m_ValuesInDB; }
            set { m_ValuesInDB = value; }
        }

        #endregion
        
        public override void BindToHardware(HardwareManager hwMgr)
        {
            // Allow up the chain for null checking
            base.BindToHardware(hwMgr);

            // The as cast leaves m_Gain null when the named hardware is missing or is not a Gain,
            // and that turns SetGain and ProgramHopRam into no-ops.
            m_Gain = hwMgr.GetHardware(this.LogicalHardwareName) as Gain;
        }

        public override void SetGain(double systemGain)
        {
            if (m_Gain != null)
            {
                m_Gain.CurrentValueInDB = ValuesInDB[systemGain];
            }
        }

        public override void ProgramHopRam(double systemGain)
        {
            if (m_Gain != null)
            {
                double valueInDB = ValuesInDB[systemGain];
                // The dB value is mapped to a latch code even when no bound latch exists to
                // receive it.
                int value = m_Gain.GetLatchMapping(valueInDB);

                if (HopRamWriteLatch != null && HopRamWriteLatch.Bound == true)
                {
                    this.HopRamWriteLatch.Set(value);
                }
            }
        }

        public override object GetSetting(double systemGain)
        {
            // Reads only the table, so it works before BindToHardware has run.
            return ValuesInDB[systemGain];
        }
    }
}
