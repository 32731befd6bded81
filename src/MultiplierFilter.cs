/*
 * Chooses a band setting for a multiplier filter from the upper edge of a frequency range and
 * turns that setting into a hardware value through an integer map. SetFilter records the choice in
 * m_CurrentFilter, and CurrentFilter and GetFilterSetting look values up in the map under the
 * enum's integer value. LowPassMultiplierFilter narrows the choice to Low or High.
 */
using System;

namespace HADS
{
    public class LowPassMultiplierFilter : MultiplierFilter
    {
        /// <summary>
        /// Ignores the bypass flag: highFreq at or below LowStop gives Low and anything above gives
        /// High, so Medium is never chosen.
        /// </summary>
        public override void SetFilter(double lowFreq, double highFreq, bool bypass)
        {
            if (highFreq <= LowStop)
            {
                m_CurrentFilter = FilterSetting.Low;
            }
            else
            {
                m_CurrentFilter = FilterSetting.High;
            }
        }
    }

    public class MultiplierFilter : LogicalMeasHW
    {
        [System.Serializable]
        public enum FilterSetting
        {
            Bypass = 0,
            Low,
            Medium,
            High,
            Invalid = -1
        };

        /// <summary>
        /// Holds Bypass (0) until SetFilter runs.
        /// </summary>
        protected FilterSetting m_CurrentFilter;
        /// <summary>
        /// Keyed by FilterSetting's integer value, e.g. Medium is 2 and Invalid is -1. The setter
        /// replaces the whole map, so its entries are supplied from outside this class.
        /// </summary>
        SerializableDictionary<int, int> m_ValueMap;

        public SerializableDictionary<int, int> valuemap
        {
            get { return m_ValueMap; }
            set { m_ValueMap = value; }
        }

        public int GetFilterSetting(FilterSetting setting)
        {
            return m_ValueMap[(int)setting];
        }

        double m_bypassStart;
        public double BypassStart
        {
            get { return m_bypassStart; }
            set { m_bypassStart = value; }
        }

        double m_bypassStop;
        public double BypassStop
        {
            get { return m_bypassStop; }
            set { m_bypassStop = value; }
        }

        double m_lowStart;
        public double LowStart
        {
            get { return m_lowStart; }
            set { m_lowStart = value; }
        }

        double m_lowStop;
        public double LowStop
        {
            get { return m_lowStop; }
            set { m_lowStop = value; }
        }

        double m_mediumStart;
        public double MediumStart
        {
            get { return m_mediumStart; }
            set { m_mediumStart = value; }
        }

        double m_mediumStop;
        public double MediumStop
        {
            get { return m_mediumStop; }
            set { m_mediumStop = value; }
        }

        double m_highStart;
        public double HighStart
        {
            get { return m_highStart; }
            set { m_highStart = value; }
        }

        double m_highStop;
        public double HighStop
        {
            get { return m_highStop; }
            set { m_highStop = value; }
        }

        public FilterSetting CurrentFilterSetting
        {
            get
            {
                return m_CurrentFilter;
            }
        }

        public int CurrentFilter
        {
            get
            {
                return m_ValueMap[(int)m_CurrentFilter];
            }
        }

        /// <summary>
        /// Returns the enum name, e.g. "High", the same text the path keys are built from.
        /// </summary>
        public string FilterPathSetting(FilterSetting setting)
        {
            return setting.ToString();
        }

        public MultiplierFilter()
        {
            m_ValueMap = new SerializableDictionary<int, int>();
        }

        public override void Bind(HardwareManager hardwareManager)
        {
        }

        /// <summary>
        /// The bypass flag wins over the frequencies; otherwise thresholds are checked in rising
        /// order with inclusive stops. With LowStop 10 and MediumStop 20, highFreq 10 gives Low, 15
        /// gives Medium and 25 gives High. Only highFreq is compared.
        /// </summary>
        public virtual void SetFilter(double lowFreq, double highFreq, bool bypass)
        {
            if (bypass)
            {
                m_CurrentFilter = FilterSetting.Bypass;
            }
            else
            if (highFreq <= LowStop)
            {
                m_CurrentFilter = FilterSetting.Low;
            }
            else
            if (highFreq <= MediumStop)
            {
                m_CurrentFilter = FilterSetting.Medium;
            }
            else
            {
                m_CurrentFilter = FilterSetting.High;
            }
        }

    }
}
