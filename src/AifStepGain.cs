using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.PhysicsServices;

namespace HADS
{
    /// <summary>
    /// Used on V4(and later) preselectorless instruments.
    /// AIH or AIHRF slots do not have vernier controls. This
    /// gain handler sets the fine latch to zero before using
    /// the coarse latch.
    /// </summary>
    public class AifStepGain : Gain
    {
        /// <summary>
        /// Latch 0 selects 0 dB and latch 1 selects 10 dB, so the range is 0 to 10 dB in a single
        /// 10 dB step.
        /// </summary>
        public AifStepGain()
        {
            InitValueMap(0, 0, true);
            InitValueMap(10.0, 1, true);
            MinValueInDB = 0;
            MaxValueInDB = 10.0;
            StepValueInDB = 10.0;
        }

        #region IInitializable

        /// <summary>
        /// Sync forces the write even when the cached value already reads 0 dB, so the hardware is
        /// driven to a known state.
        /// </summary>
        public override void Init()
        {
            // this IS Init because initial gain may not be Min
            Sync = true;
            CurrentValueInDB = 0.0;
            Sync = false;
        }

        #endregion
    }
}
