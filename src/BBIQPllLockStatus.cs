/*
 * Holds two PLL lock-status latches as public fields and binds them; the class itself reads
 * neither latch.
 */
using Agilent.Physics;
using Agilent.SAPhysics;

namespace HADS
{
    /// <summary>
    /// Check for pll lock
    /// </summary>
    public class BBIQPllLockStatus : LogicalMeasHW
    {
        #region Data
        public Latch FeldsparLvdsPllLockStatus;
        public Latch FpgaLvdsPllLockStatus;
        #endregion // Data

        #region Constructors
        public BBIQPllLockStatus()
        {
        }
        #endregion // Constructors

        /// <summary>
        /// Both latch fields must be assigned before Bind.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            FeldsparLvdsPllLockStatus.Bind(hardwareManager);
            FpgaLvdsPllLockStatus.Bind(hardwareManager);
        }
    }
}
