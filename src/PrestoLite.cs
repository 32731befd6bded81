using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Provides basic control of the Presto FracN ASIC.
    /// </summary>
    public class PrestoLite : Presto
    {
        /// <summary>
        /// Constructs a <c>PrestoLite</c> instance.
        /// </summary>
        public PrestoLite()
            : base() { }

        /// <summary>
        /// Binds pokes for the device driver.
        /// </summary>
        /// <param name="hwMgr">The hardware manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
        }

        /// <summary>
        /// Sets the sweep start, increment, and stop points in the FracN ASIC.
        /// </summary>
        /// <remarks>Used for FracNs without an external divider.
        /// <see cref="PrestoForCrusher"/></remarks>
        public override void SetupSweep(FracNSweepInfo sweepInfo)
        {
            // Same dither reset as PrestoForCrusher, but without the divider or prescaler
            // selection.
            if (true == sweepInfo.Start.Active)
            {
                DitherRunLatch.Set((ushort)SetValue.DitherReset);
                DitherResetLatch.Set((ushort)SetValue.DitherReset);
            }

            base.SetupSweep(sweepInfo);
        }
    }
}
