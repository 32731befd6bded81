/*
 * Keeps two front-end latches that select the trigger source for MPA auxiliary inputs 0 and 1.
 * Each enum value is written to its latch as a byte, but only once that latch exists and has been
 * bound.
 */
using Agilent.PhysicsServices;

using Agilent.Physics;
using Agilent.Physics.Data;
using Agilent.Physics.NativeWrapper;
using BlockMemoryManagerWrapper;

namespace HADS
{
    public class FeTriggerOutRouter: LogicalMeasHW

    {
        public enum FeTriggerSource
        {
            INT_SWP = 0x0,
            CcTRIG_1 = 0x1,
            CcTRIG_2 = 0x2,
            SYNC = 0x3,
            IntSwp = 0x4,
            ConstantLow = 0x5,
            ConstantHigh = 0x6
        }

        public Latch FeMPAAuxIn0TriggerSource;
        public Latch FeMPAAuxIn1TriggerSource;
        /// <summary>
        /// The property has only a setter. The value is silently dropped while the latch is null or
        /// not yet bound, so it reaches hardware only after Bind.
        /// </summary>
        public FeTriggerSource MpaAuxIn0TrigSource
        {
            set
            {
                if (FeMPAAuxIn0TriggerSource != null)
                {
                    if (FeMPAAuxIn0TriggerSource.Bound)
                        FeMPAAuxIn0TriggerSource.Set((byte)value);
                }
            }
        }

        public FeTriggerSource MpaAuxIn1TrigSource
        {
            set
            {
                if (FeMPAAuxIn1TriggerSource != null)
                {
                    if (FeMPAAuxIn1TriggerSource.Bound)
                        FeMPAAuxIn1TriggerSource.Set((byte)value);
                }
            }
        }

        /// <summary>
        /// Both latches must be assigned before this runs, because Bind is called on them without
        /// the null check the setters use.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            FeMPAAuxIn0TriggerSource.Bind(hwMgr);
            FeMPAAuxIn1TriggerSource.Bind(hwMgr);
        }

        public override void Init()
        {
            MpaAuxIn0TrigSource = FeTriggerSource.INT_SWP;
        }

    }
}
