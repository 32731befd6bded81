/*
 * Reports the lock state of five PLL status latches, read through the hardware manager after Bind
 * has bound each one. AnyUnlocked reads them in a fixed order and returns true at the first latch
 * reading zero, so the later latches are not read then. The per-PLL properties return each latch's
 * raw value through one shared helper, and every access reads the hardware again.
 */
namespace HADS
{
    public class SRCCPllLockStatus : LogicalMeasHW
    {
        // Presto PLL and lock status
        public Latch FeldsparCclkPllLockStatus;
        public Latch FeldsparLvdsPllLockStatus;
        public Latch Fpga100MHzPllLockStatus;
        public Latch FpgaLvdsPllLockStatus;
        public Latch Fpga200MHzPllLockStatus;


        public bool AnyUnlocked
        {
            get
            {
                // Shared by all five reads; each Get overwrites it. If the 100 MHz latch reads 0,
                // the two FPGA latches after it are never read.
                int latchvalue = 0;

                FeldsparCclkPllLockStatus.Get(ref latchvalue);
                if (latchvalue == 0)
                    return true;

                FeldsparLvdsPllLockStatus.Get(ref latchvalue);
                if (latchvalue == 0)
                    return true;

                Fpga100MHzPllLockStatus.Get(ref latchvalue);
                if (latchvalue == 0)
                    return true;

                FpgaLvdsPllLockStatus.Get(ref latchvalue);
                if (latchvalue == 0)
                    return true;

                Fpga200MHzPllLockStatus.Get(ref latchvalue);
                if (latchvalue == 0)
                    return true;

                // Reached only when all five latches read nonzero.
                return false;
            }
        }


        public int FeldsparCclkPllLock
        {
            get
            {
                return get_lockedStatus(FeldsparCclkPllLockStatus);
            }
        }


        public int FeldsparLvdsPllLock
        {
            get
            {
                return get_lockedStatus(FeldsparLvdsPllLockStatus);
            }
        }

        public int Fpga100MHzPllLock
        {
            get
            {
                return get_lockedStatus(Fpga100MHzPllLockStatus);
            }
        }


        public int FpgaLvdsPllLock
        {
            get
            {
                return get_lockedStatus(FpgaLvdsPllLockStatus);
            }
        }


        public int Fpga200MHzPllLock
        {
            get
            {
                return get_lockedStatus(Fpga200MHzPllLockStatus);
            }
        }


        public override void Bind(HardwareManager hwMgr)
        {

            FeldsparCclkPllLockStatus.Bind(hwMgr);
            FeldsparLvdsPllLockStatus.Bind(hwMgr);
            Fpga100MHzPllLockStatus.Bind(hwMgr);
            FpgaLvdsPllLockStatus.Bind(hwMgr);
            Fpga200MHzPllLockStatus.Bind(hwMgr);
        }

        /// <summary>
        /// Returns whatever value the latch writes into result; there is no caching, so each
        /// property access is a new hardware read.
        /// </summary>
        private int get_lockedStatus(Latch latch)
        {
            int result = 0;
            latch.Get(ref result);
            return result;
        }
    }
}
