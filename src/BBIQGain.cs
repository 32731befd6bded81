using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Keysight Harmony interim SA baseband IQ gain (IFGAIN node).
    /// </summary>
    public class BBIQGain : GainRatio
    {
        /// <summary>
        /// Latch codes 0 to 3 select ratios of 1, 2, 4 and 8. Each code doubles the previous ratio,
        /// which matches the Multiplier of 2.
        /// </summary>
        public BBIQGain()
        {
            InitValueMap(1.0, 0);
            InitValueMap(2.0, 1);
            InitValueMap(4.0, 2);
            InitValueMap(8.0, 3);

            MinValue = 1.0;
            MaxValue = 8.0;
            Multiplier = 2.0;
        }

        #region IInitializeable

        /// <summary>
        /// Sync forces the ratio 1.0 to be written even when the cache already matches it.
        /// </summary>
        public override void Init()
        {
            // +this+ IS Init because initial gain may not be Min
            Sync = true;
            CurrentValue = 1.0;
            Sync = false;
        }

        #endregion
    }
}
