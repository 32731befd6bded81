/*
 * Drives one switch from a table that maps each system gain value to a position, where true means
 * closed and false means opened. BindToHardware finds the BasicSwitch by LogicalHardwareName.
 * After that, SetGain moves the switch and ProgramHopRam writes the matching bit to the hop RAM
 * latch. With no switch bound, both do nothing.
 */
using System.Xml.Serialization;

namespace HADS
{
    public class SwitchScheduleItem : ScheduleItem
    {
        private SerializableDictionary<double, bool> m_SwitchPositions;
        private BasicSwitch m_Switch;

        public SwitchScheduleItem()
            : base()
        {
            m_SwitchPositions = new SerializableDictionary<double, bool>();
        }

        #region Properties
        /// <summary>
        /// The SwitchPositions property
        /// </summary>
        public SerializableDictionary<double, bool> SwitchPositions
        {
            get { return m_SwitchPositions; }
            set { m_SwitchPositions = value; }
        }

        #endregion

        public override void BindToHardware(HardwareManager hwMgr)
        {
            // Allow up the chain for null checking
            base.BindToHardware(hwMgr);

            // The as cast leaves m_Switch null when the named hardware is missing or is not a
            // BasicSwitch.
            m_Switch = hwMgr.GetHardware(this.LogicalHardwareName) as BasicSwitch;
        }

        public override void SetGain(double systemGain)
        {
            if (m_Switch != null)
            {
                bool value = SwitchPositions[systemGain];

                if (value == true)
                {
                    m_Switch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                }
                else
                {
                    m_Switch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
            }
        }

        public override void ProgramHopRam(double systemGain)
        {
            if (m_Switch != null)
            {
                // The bit depends on the switch sense. With Negative logic, closed (true) writes 1
                // and opened writes 0. Any other sense inverts this, so closed writes 0 and opened
                // writes 1.
                int value;
                if (SwitchPositions[systemGain] == true)
                {
                    if (m_Switch.SwitchLogic == BasicSwitch.SenseEnum.Negative)
                    {
                        value = 1;
                    }
                    else
                    {
                        value = 0;
                    }
                }
                else
                {
                    if (m_Switch.SwitchLogic == BasicSwitch.SenseEnum.Negative)
                    {
                        value = 0;
                    }
                    else
                    {
                        value = 1;
                    }
                }

                // The bit is computed even when no bound latch exists, but it is written only to a
                // latch that bound successfully.
                if (this.HopRamWriteLatch != null && this.HopRamWriteLatch.Bound == true)
                {
                    this.HopRamWriteLatch.Set(value);
                }
            }
        }

        public override object GetSetting(double systemGain)
        {
            // Returns the bool from the table, boxed, and needs no bound switch.
            return SwitchPositions[systemGain];
        }
    }
}
