/*
 * Adds two latches to the PXI-capable trigger class, bound and zeroed before the base class does
 * its own setup, then driven together to 1 or 0 from CalSourceTGState ahead of each base trigger
 * setup.
 */
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class DifTriggerLite1 : DifTriggerLite
    {

        // Latches
        public Latch ml_TgExternalSwitch;
        public Latch ml_TgIntsweepLatch;
        public override void Bind(HardwareManager hwMgr)
        {
            this.ml_TgExternalSwitch.Bind(hwMgr);
            this.ml_TgIntsweepLatch.Bind(hwMgr);
            base.Bind(hwMgr);
        }

        public override void Init()
        {
            this.ml_TgExternalSwitch.Set(0);
            this.ml_TgIntsweepLatch.Set(0);
            base.Init();
        }

        public override bool SetupTrigger(SacqTriggerConfig trigger)
        {
            // Both latches are written on every call, without the read-and-compare the base
            // setters use to skip unchanged values.
            if (trigger.CalSourceTGState)
            {
                this.ml_TgExternalSwitch.Set(1);
                this.ml_TgIntsweepLatch.Set(1);
            }
            else
            {
                this.ml_TgExternalSwitch.Set(0);
                this.ml_TgIntsweepLatch.Set(0);
            }

            return base.SetupTrigger(trigger);
        }

    }


}
