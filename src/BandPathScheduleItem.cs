/*
 * Holds a table from gain value to band path index, read from the schedule file. It drives no
 * hardware, so SetGain and ProgramHopRam do nothing and GetSetting returns null, which
 * GainSchedule.GetSettings leaves out.
 */
namespace HADS
{
    public class BandPathScheduleItem : ScheduleItem
    {
        SerializableDictionary<double,int> m_BandPaths;

        public BandPathScheduleItem()
        {
            m_BandPaths = new SerializableDictionary<double, int>();
        }

        /// <summary>
        /// GainScheduler.GetBandPathIndex indexes this by the exact double gain, so the keys must
        /// match the gains that are requested.
        /// </summary>
        public SerializableDictionary<double, int> BandPaths
        {
            get 
            {
                return m_BandPaths;
            }
            set
            {
                m_BandPaths = value;
            }
        }

        public override void SetGain(double systemGain)
        {
        }

        public override void ProgramHopRam(double systemGain)
        {
        }

        public override object GetSetting(double systemGain)
        {
            return null;
        }
    }
}
