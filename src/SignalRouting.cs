/*
 * Groups switches and routing handlers so one call enables or disables a whole signal route,
 * binding and initializing every member in array order. Switches are set first, then handlers.
 * Settling can be done per member, once for the group, both or neither.
 */
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Used when mutliple switches and/or other routing types need to be used.
    /// </summary>
    public class SignalRouting : LogicalMeasHW
    {
        public SpecifiedValueSwitch[] RouteSwitches;
        public bool SettleIndividually;
        public int SettlingInMillisecs;
        public RoutingHandler[] RouteHandlers;

        public SignalRouting()
        {
            SettleIndividually = false;
            SettlingInMillisecs = 0;

            // Empty arrays by default make every loop run zero times when no members are
            // configured.
            RouteSwitches = new SpecifiedValueSwitch[0]; 
            RouteHandlers = new RoutingHandler[0];
        }
    
        public override void Bind(HardwareManager hwMgr)
        {
            for (int i = 0; i < RouteSwitches.Length; ++i)
            {
                RouteSwitches[i].Bind(hwMgr);
            }
            for (int i = 0; i < RouteHandlers.Length; ++i)
            {
                RouteHandlers[i].Bind(hwMgr);
            }
        }

        public override void Init()
        {
            for (int i = 0; i < RouteSwitches.Length; ++i)
            {
                RouteSwitches[i].Init();
            }
            for (int i = 0; i < RouteHandlers.Length; ++i)
            {
                RouteHandlers[i].Init();
            }
        }

        public void EnableRoute(bool arg)
        {
            EnableRoute(arg, false);
        }

        public void EnableRoute(bool arg, bool settleNow)
        {
            // True closes every switch and false opens them; handlers receive the same flag.
            BasicSwitch.PositionEnum switchPos = BasicSwitch.PositionEnum.Closed;
            if (arg == false)
            {
                switchPos = BasicSwitch.PositionEnum.Opened;
            }
            for (int i = 0; i < RouteSwitches.Length; ++i)
            {
                // Individual settling waits out each switch's own time immediately. Otherwise each
                // switch queues its time or relies on its settling latch.
                if (SettleIndividually)
                {
                    RouteSwitches[i].SetSwitchPosition(switchPos, true);
                }
                else
                {
                    RouteSwitches[i].SetSwitchPosition(switchPos, false);
                }
            }
            for (int i = 0; i < RouteHandlers.Length; ++i)
            {
                RouteHandlers[i].EnableRoute(arg);
                if (SettleIndividually)
                {
                    FlushIoBuffers();
                    // SettlingInMillisecs is an int, so a value of 5 becomes a 0.005 s wait after
                    // this handler.
                    Agilent.Physics.Timing.SystemTimer.Tarry(RouteHandlers[i].SettlingInMillisecs / 1000.0);
                }
            }
            // The group wait uses this object's SettlingInMillisecs and is skipped when settleNow
            // is false, even if members queued times.
            if (settleNow)
            {
                FlushIoBuffers();
                Agilent.Physics.Timing.SystemTimer.Tarry(SettlingInMillisecs / 1000.0);
            }
        }
    }
}
