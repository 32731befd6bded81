/*
 * Variant compensator whose Bind subscribes to the DoubleVCOMixingBandBreaks calibration file and
 * fills the inherited band stop frequency slots from its rows.
 */
namespace HADS
{
    using Agilent.Physics;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;

    public class NoiseCorrectionCompensatorEconomy : NoiseCorrectionCompensator
    {
        public override void Bind(HardwareManager hwMgr)
        {
            BasicCalFile file = AlignDataFactory.Instance.GetCalFile("DoubleVCOMixingBandBreaks") as BasicCalFile;
            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.DoubleVCOMixingBandBreaksRowChanged);
            }
        }

        /// <summary>
        /// Same mapping as MixingBandBreaksRowChanged: rows 1, 4, ..., 25 go to slot index / 3, so
        /// row 25 lands in slot 8. Other rows are ignored.
        /// </summary>
        private void DoubleVCOMixingBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            switch (index)
            {
                case 1:
                case 4:
                case 7:
                case 10:
                case 13:
                case 16:
                case 19:
                case 22:
                case 25:
                    double value = e.Value;
                    int slot = index / 3;
                    this.m_BandStopFrequencies[slot] = value;
                    break;
            }
        }
    }
}
