using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.PhysicsServices;

namespace HADS
{
    /// <summary>
    /// for V2 step gain blocks: vga section (value 0 or 10) and atten fine (value 0-10).
    /// </summary>
    public class LCStepGain : Gain
    {
        /// <summary>
        /// Latch 0 selects 0 dB and latch 1 selects 10 dB.
        /// </summary>
        public LCStepGain()
        {
            InitValueMap(0, 0, true);
            InitValueMap(10.0, 1, true);
            this.MaxValueInDB = 10.0;
            this.MinValueInDB = 0;
            this.StepValueInDB = 10.0;
        }

        #region IInitializable

        // used to initialize hardware to a known & desired state.
        public override void Init()
        {
            // this IS Init because initial gain may not be Min
            this.Sync = true;
            this.CurrentValueInDB = 0.0;
            this.Sync = false;
            this.ReadLatchValue = true;
        }

        #endregion
    }
}
