/*
 * Holds the ordered list of schedule items plus the gain range (minimum, maximum and step)
 * deserialized from the schedule XML. GetSettings collects each item's setting for one gain into a
 * dictionary keyed by logical hardware name. BindToHardware passes the hardware manager to every
 * item in list order.
 */
using System;
using System.Collections.Generic;

namespace HADS
{
    public class GainSchedule
    {
        protected List<ScheduleItem> m_Items;
        /// <summary>
        /// These stay zero when the XML omits them; GainScheduler publishes them as front-end gain
        /// capabilities.
        /// </summary>
        protected double m_MaxValueInDB = 0;
        protected double m_MinValueInDB = 0;
        protected double m_StepValueInDB = 0;

        public GainSchedule()
        {
            m_Items = new List<ScheduleItem>();
        }

        public List<ScheduleItem> Items
        {
            get
            {
                return m_Items;
            }
            set
            {
                m_Items = value;
            }
        }

        public double MaxValueInDB
        {
            get
            {
                return m_MaxValueInDB;
            }
            set
            {
                m_MaxValueInDB = value;
            }
        }

        public double MinValueInDB
        {
            get
            {
                return m_MinValueInDB;
            }
            set
            {
                m_MinValueInDB = value;
            }
        }

        public double StepValueInDB
        {
            get
            {
                return m_StepValueInDB;
            }
            set
            {
                m_StepValueInDB = value;
            }
        }

        public Dictionary<string, Object> GetSettings(double gain)
        {
            Dictionary<string, Object> settings = new Dictionary<string, Object>(Items.Count);
            for (int i = 0; i < Items.Count; i++)
			{
                ScheduleItem item = Items[i];

				string name = item.LogicalHardwareName;
                Object obj = item.GetSetting(gain);

                // Items with no name or a null setting, such as BandPathScheduleItem, are left
                // out; two items with the same name make Add throw ArgumentException.
                if (name != null && obj != null)
                {
                    settings.Add(name, obj);
                }
            }

            return settings;
        }

        public virtual void BindToHardware(HardwareManager hwMgr)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].BindToHardware(hwMgr);
            }
        }
    }
}
