/*
 * Sets and reads the LO and IF signal routes of a diplexer front end through three switch latches.
 * The LO route is one latch, written open first and then to the target position. The IF route
 * setter moves the LO2 and IF1 latches with 10 ms settle pauses and then sets the LO route. The IF
 * getter works out the route from all three readbacks. ReBind must bind the latches before any
 * route is used, and Init then selects the Standard route.
 */
using System.Threading;

using Agilent.Physics.Logging;
using Agilent.Physics;
using Agilent.Physics.SignalControl;
using Agilent.Physics.Frontend;
using Agilent.Physics.Backend;
using Agilent.Physics.HardwareManagement;
using Agilent.Physics.UninstrumentedCommand;
using Agilent.Physics.Utilities;
using Agilent.PhysicsServices;


namespace HADS
{
    /// <summary>
    /// Measurement class for Diplexer Switches.
    /// </summary>
    public class DiplexerFESignalRoute : LogicalMeasHW
    {
        public enum IfRoute
        {
            Standard = 0,
            VBand = 1,
            WBand = 2
        }

        /// <summary>
        /// The numeric values double as switch positions: WBand writes 1 (J1), VBand writes 2 (J2)
        /// and None writes 0 (Open).
        /// </summary>
        public enum LoRoute
        {
            WBand = 1,
            VBand = 2,
            None = 0
        }

        private enum SwitchPos
        {
            J1 = 1,
            J2 = 2,
            Open = 0
        }

        /// <summary>
        /// These public latches are bound in ReBind, and every route property reads or writes them,
        /// so they must be bound first.
        /// </summary>
        public Latch ml_L01Switch;
        public Latch ml_LO2Switch;
        public Latch ml_IF1Switch;

        public LoRoute LORoute
        {
            get
            {
                byte lo = 3;
                ml_L01Switch.Get(ref lo);
                return (LoRoute)lo;
            }
            set
            {
                // Opening the switch first keeps the latch from moving straight from one thru
                // position to the other.
                ml_L01Switch.Set((byte)LoRoute.None);
                ml_L01Switch.Set((byte)value);
            }
        }

        public IfRoute IFRoute
        {
            get
            {
                SwitchPos lo2swPos;
                SwitchPos if1swPos;

                // The same byte is reused for both reads, and each value is cast before the next
                // read overwrites it.
                byte newpos = 0;
                ml_LO2Switch.Get(ref newpos);
                lo2swPos = (SwitchPos)newpos;
                ml_IF1Switch.Get(ref newpos);
                if1swPos = (SwitchPos)newpos;
                // LORoute reads the LO1 latch again here, and an Open LO switch means Standard
                // whatever the other two positions are.
                if (LORoute == LoRoute.None)
                {
                    return IfRoute.Standard;
                } 
                else if (lo2swPos == SwitchPos.J1 && if1swPos == SwitchPos.J2 && LORoute == LoRoute.VBand)
                {
                    // VBand needs LO2 at J1, IF1 at J2 and an LO route of VBand. Every other
                    // combination falls through to Standard.
                    return IfRoute.VBand;
                }
                else if (lo2swPos == SwitchPos.J1 && if1swPos == SwitchPos.J1 && LORoute == LoRoute.WBand)
                {
                    return IfRoute.WBand;
                }
                else return IfRoute.Standard;
            }
            set
            {
                switch (value)
                {
                    // Any value outside the three members leaves the switches untouched.
                    default:
                        return;
                    case IfRoute.Standard:
                        // LoRoute values are used as switch positions here: VBand is 2, so LO2 and
                        // IF1 both go to J2, and then the LO switch opens.
                        ml_LO2Switch.Set((byte)LoRoute.VBand);
                        Thread.Sleep(10);  // settle distance (ms)
                        ml_IF1Switch.Set((byte)LoRoute.None);
                        ml_IF1Switch.Set((byte)LoRoute.VBand);
                        Thread.Sleep(10);  // settle distance (ms)
                        LORoute = LoRoute.None;
                        break;
                    case IfRoute.VBand:
                        // LO2 opens and then goes to J1 (WBand = 1). IF1 opens and goes to J2
                        // (VBand = 2), which is the combination the getter reports as VBand.
                        ml_LO2Switch.Set((byte)LoRoute.None);
                        ml_LO2Switch.Set((byte)LoRoute.WBand);
                        Thread.Sleep(10);  // settle distance (ms)
                        ml_IF1Switch.Set((byte)LoRoute.None);
                        ml_IF1Switch.Set((byte)LoRoute.VBand);
                        Thread.Sleep(10);  // settle distance (ms)
                        LORoute = LoRoute.VBand;
                        break;
                    case IfRoute.WBand:
                        ml_LO2Switch.Set((byte)LoRoute.None);
                        ml_LO2Switch.Set((byte)LoRoute.WBand);
                        Thread.Sleep(10);  // settle distance (ms)
                        ml_IF1Switch.Set((byte)LoRoute.None);
                        ml_IF1Switch.Set((byte)LoRoute.WBand);
                        Thread.Sleep(10);  // settle distance (ms)
                        LORoute = LoRoute.WBand;
                        break;
                }
            }
        }

        public override void Bind(HardwareManager hdwMgr)
        {
        }

        public override bool ReBind(HardwareManager hardwareManager)
        {
            ml_L01Switch.Bind(hardwareManager);
            ml_LO2Switch.Bind(hardwareManager);
            ml_IF1Switch.Bind(hardwareManager);

            return base.ReBind(hardwareManager);
        }

        public override void Init()
        {
            IFRoute = IfRoute.Standard;
        }
    }
}
