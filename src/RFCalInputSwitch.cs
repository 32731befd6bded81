using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Used for RF input calibrator switch.
    /// </summary>
    public class RFCalInputSwitch : BasicSwitch
    {
        public RFCalInputSwitch()
        {
        }

        /// <summary>
        /// Use this when you want to force a settling time different from the one
        /// in the calfile. Mainly, this is useful when doing T&amp;E path tuning in the
        /// factory.
        /// </summary>
        public bool IgnoreCalFileSettlingValue
        {
            get;
            set;
        }

        #region IInitializable methods

        public override void Bind(HardwareManager hwMgr)
        {
            // This flag is read at Bind, so it must be set before Bind runs to stop the cal-file
            // subscription.
            if (!IgnoreCalFileSettlingValue)
            {
                BasicCalFile mechanicalAttenuatorSettlingTime = AlignDataFactory.Instance.GetCalFile("MechanicalAttenuatorSettlingTime") as BasicCalFile;
                if (mechanicalAttenuatorSettlingTime != null)
                {
                    mechanicalAttenuatorSettlingTime.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MechanicalAttenuatorSettlingTimeRowChanged);
                }
            }

            base.Bind(hwMgr);
        }

        private void MechanicalAttenuatorSettlingTimeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            const int column = 1;
            // Only column 1 carries the settling time.
            if (e.Index != column)
            {
                return;
            }

            double newSettlingTime = e.Value;
            // Seconds are converted to milliseconds. For example, 0.02 becomes 20 ms.
            SettlingInMilliSecs = newSettlingTime * 1000;
        }

        #endregion
    }
}
