using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Provides basic control of the Presto FracN ASIC when installed in a FracNcrusher.
    /// </summary>
    public class PrestoForCrusher : Presto
    {
        /// <summary>
        /// Constructs a <c>PrestoForCrusher</c> instance.
        /// </summary>
        public PrestoForCrusher()
            : base()
        {
            // Set after the base constructor has already computed the set count from 2048. The
            // larger size takes effect when InitForSynth or InitForRef recomputes it.
            m_HopRamSize = 16384;
        }

        /// <summary>
        /// Sets prescaler value.
        /// </summary>
        public override int PreScaler  // property writer
        {
            set
            {
                // The value is written straight to the latch with no range check.
                PrescalerControlLatch.Set(value);
            }
        }

        /// <summary>
        /// Sets dither run state.
        /// </summary>
        /// <remarks>This property is specific to the use of the Crusher LOs.</remarks>
        public override int DitherRun  // property writer
        {
            set
            {
                // Orders 1 to 4 (1, 3, 7, 15) and reset (0) are passed through. Any other value
                // leaves the latch unchanged.
                if (value == (int)SetValue.DitherOrder4)
                {
                    DeltaSigmaOrderLatch.Set((int)SetValue.DitherOrder4);
                }
                else if (value == (int)SetValue.DitherOrder3)
                {
                    DeltaSigmaOrderLatch.Set((int)SetValue.DitherOrder3);
                }
                else if (value == (int)SetValue.DitherOrder2)
                {
                    DeltaSigmaOrderLatch.Set((int)SetValue.DitherOrder2);
                }
                else if (value == (int)SetValue.DitherOrder1)
                {
                    DeltaSigmaOrderLatch.Set((int)SetValue.DitherOrder1);
                }
                else if (value == (int)SetValue.DitherReset)
                {
                    DeltaSigmaOrderLatch.Set((ushort)SetValue.DitherReset);
                }
            }
        }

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
        /// <remarks>Selects the ESOT divider before setting up the sweep.
        /// <see cref="PrestoLite"/></remarks>
        public override void SetupSweep(FracNSweepInfo sweepInfo)
        {
            // The ESOT divider and prescaler are selected on every SetupSweep call, before the
            // base class loads the registers.
            DividerSelectLatch.Set((int)SetValue.DividerSelectESOT);
            PrescalerControlLatch.Set((int)SetValue.OctanePulseWidth58);

            if (true == sweepInfo.Start.Active)
            {
                // With an active start, dither is reset here. The base class later suspends it,
                // strobes LDFREQ and releases it.
                DitherRunLatch.Set((ushort)SetValue.DitherReset);
                DitherResetLatch.Set((ushort)SetValue.DitherReset);
            }

            base.SetupSweep(sweepInfo);
        }
    }
}
