using Agilent.Physics.Timing;
using Agilent.Physics;


namespace HADS
{
    /// <summary>
    /// CalSignalsPerfP3 extends CalSignalsPerfP2 in performance 3. If the hardware has a flat
    /// gain for the external 322Mhz comb, then code related to the new control latch is placed
    /// in this class. Otherwise, it can be placed in CalSignalsPerfP2.cs.
    /// 
    /// </summary>

    public class CalSignalsPerfP3 : CalSignalsPerfP2
    {
        #region Fields


        #endregion

        #region Properties

        /// <summary>
        /// Controls the drive level of the 322MHz comb.
        /// For CalSignalsT2Setup, we must toggle the cal signal off and on when changing the VGA's value.
        /// </summary>
        public override int Cal322CombDriveLevel
        {
            get 
            { 
                // Reads back 0 when the latch is missing or unbound, so callers cannot tell an
                // unbound latch from a drive level of zero.
                int value = 0;
                if (Cal322VGADriveLevelLatch != null && Cal322VGADriveLevelLatch.Bound)
                {
                    Cal322VGADriveLevelLatch.Get(ref value);
                }
                return value; 
            }

            set 
            { 
                // An unbound or missing latch makes the setter a silent no-op; no value is cached
                // for a later bind.
                if (Cal322VGADriveLevelLatch != null && Cal322VGADriveLevelLatch.Bound)
                {
                    //NOTE: There does not seem to be a simple way to know when the gain has been 
                    //adjusted, so we always toggle the signal to get the adjustment applied.
                    Cal322VGADriveLevelLatch.Set(0);
                    SystemTimer.Tarry(2e-6);    //NOTE: Just a guess that 2uS is enough, since register write takes 1uS.
                    // Writing 0 first and then the requested level forces a change on the latch,
                    // so the new gain takes effect even when the same value is written again.
                    Cal322VGADriveLevelLatch.Set(value);
                }
            }
        }

        #endregion //Properties
    }
}
