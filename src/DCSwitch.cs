using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Used for Comanche DC switch that controls input Preamp (Standard/Thru), relay protect bypass, IF select, DT-add, microwave dither
    /// on/off, IF Select, Bias Enable.
    /// </summary>
    public class DCSwitch : BasicSwitch
    {
        public DCSwitch()
        {
        }

        #region IInitializable methods

        public override void Bind(HardwareManager hwMgr)
        {
            // The subscription is made before base.Bind, so a change event that arrives during
            // binding can set the time before the settling latch is bound. In that case the time
            // is only stored.
            BasicCalFile mechanicalAttenuatorSettlingTime = AlignDataFactory.Instance.GetCalFile("MechanicalAttenuatorSettlingTime") as BasicCalFile;
            if (mechanicalAttenuatorSettlingTime != null)
            {
                mechanicalAttenuatorSettlingTime.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MechanicalAttenuatorSettlingTimeRowChanged);
            }

            base.Bind(hwMgr);
        }

        private void MechanicalAttenuatorSettlingTimeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            const int column = 1;
            // Only column 1 of the changed row carries the settling time.
            if (e.Index != column)
            {
                return;
            }

            double newSettlingTime = e.Value;
            // The cal file holds seconds, so the value is scaled to milliseconds. For example,
            // 0.05 becomes 50 ms.
            SettlingInMilliSecs = newSettlingTime * 1000;
        }

        #endregion
    }
}
