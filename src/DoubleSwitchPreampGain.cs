/*
 * Drives a preamp whose state is held in two one-bit switch latches, combined into a two-bit
 * configuration with the high latch as bit 1 and the low latch as bit 0; the inherited value map
 * ties each configuration to a gain in dB. Reads rebuild the configuration from both latches and
 * search the map. Writes split a configuration back into its two bits, then settle by waiting, by
 * queuing settling time or by only flushing. A lock on either latch blocks both write paths.
 */
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.HardwareLogicalManagement;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Base class for Preamps in the frequency range 9kHz to 50MHz
    /// support: 2001 and 2003 Rev.A Hardware
    /// </summary>
    public class DoubleSwitchPreampGain : Gain
    {
        public Latch LowSwitchLatch;
        public Latch HighSwitchLatch;

        enum LatchBits
        {
            EnableLowLatchBits = 1,
            EnableHighLatchBits = 2,
            LowLatchShift = 0,
            HighLatchShift = 1
        }

        public override double CurrentValueInDB
        {
            get
            {
                int lowValue = 0;
                int highValue = 0;
                int switchValue = 0;
                double retVal = 0.0;



                LowSwitchLatch.Get(ref lowValue);
                HighSwitchLatch.Get(ref highValue);

                // Example: low latch 1 and high latch 0 give configuration 1; both latches set
                // give 3.
                switchValue = ((highValue << 1) | lowValue);

                // Returns the first map key whose latch value matches; if no entry matches, the
                // getter reports 0.0 dB and raises no error.
                foreach (var item in m_ValueMap)
                {
                    if (item.Value == switchValue)
                    {
                        retVal = item.Key;
                        break;
                    }
                }

                return retVal;
            }
            // Setting the property never settles immediately: settleNow is false, so any settling
            // time is queued instead of waited out.
            set { SetCurrentValueInDB(value, false); }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Only the two switch latches are bound here.
            LowSwitchLatch.Bind(hwMgr);
            HighSwitchLatch.Bind(hwMgr);
        }

        //
        // refer to the listing of configurations in Gain.tml for corresponding latches
        // NOT LATCH VALUES
        //
        public override void SetCurrentValueInDB(double arg, bool settleNow)
        {
            // A lock on either latch leaves both latches untouched, so the two bits are never
            // written separately.
            if (LowSwitchLatch.Lock || HighSwitchLatch.Lock)
                return;

            // Requests outside the range are pinned to the nearest limit before mapping; e.g. with
            // a maximum of 20 dB, a request of 25 becomes 20.
            if (arg >= m_MaxValueInDB)
                arg = m_MaxValueInDB;
            else if (arg <= m_MinValueInDB)
                arg = m_MinValueInDB;

            int configurationToSetFor = GetLatchMapping(arg);

            int currentLow = 0;
            LowSwitchLatch.Get(ref currentLow); //Path for 1
            int currentHigh = 0;
            HighSwitchLatch.Get(ref currentHigh);   //Path for current and high freq band

            // Hardware is written only when the wanted configuration differs, so repeated requests
            // for the same gain cost no latch writes and no settling.
            int currentConfigurationSet = (currentHigh << 1) | currentLow;

            if (configurationToSetFor != currentConfigurationSet)
            {
                // Bit 0 of the configuration goes to the low latch and bit 1 to the high latch;
                // e.g. configuration 2 writes 0 to the low latch and 1 to the high latch.
                int switchBit = configurationToSetFor & 1;
                LowSwitchLatch.Set(switchBit);
                switchBit = (configurationToSetFor & 2) >> 1;
                HighSwitchLatch.Set(switchBit);

                if (SettlingInMilliSecs > 0.0)
                {
                    // With no settling latch, settling is handled here: an immediate flush and
                    // wait when settleNow is set, or a queued delay otherwise. With a settling
                    // latch the buffers are only flushed.
                    if (SettlingLatch == null)
                    {
                        if (settleNow)
                        {
                            FlushIoBuffers();

                            // Milliseconds are divided by 1000 for the timer; e.g. 600 ms becomes
                            // a wait of 0.6.
                            SystemTimer.Tarry(m_SettlingInMilliSecs / 1000.0);
                        }
                        else
                        {
                            // Queued time is in microseconds, so 600 ms is queued as 600000; the
                            // cast drops any fraction.
                            this.m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(m_SettlingInMilliSecs * 1000.0)); // Add-In Hardware Settling
                        }
                    }
                    else
                        FlushIoBuffers();
                } //if (m_SettlingInMilliSecs > 0.0)
            } //if (configurationToSetFor != currentConfigurationSet)
        } // setCurrentValueInDB()

        /// <summary>
        /// Returns the same two-bit configuration that the CurrentValueInDB getter builds; e.g. low
        /// 1 and high 1 give 3.
        /// </summary>
        public override int GetLatchValue()
        //
        // Old latch = EnableLowLatch + (EnableHighLatch << 1)
        // There is no relationship between the old latch and frequency band or path 
        // Choose from the following, NOT LATCH VALUE
        //
        //       Low Freq <-> High Freq
        //--------------------------------------------------------
        //       PreOff_0   PreOff_2 (inductor)
        //       PreOff_0   PreOnHigh_3 (inductor)
        //       PreOn_1    PreOff_2 (inductor)
        //       PreOn_1    PreOnHigh_3 (inductor)

        {
            int low = 0;
            int high = 0;
            this.LowSwitchLatch.Get(ref low);
            this.HighSwitchLatch.Get(ref high); // Establish latched state
            return (high << 1) | low;
        }

        public override void SetLatchValue(int arg, bool settleNow)
        {
            if (LowSwitchLatch.Lock || HighSwitchLatch.Lock)
                return;

            // Only a value present in the map is written; an unknown value is ignored without
            // error. There is no comparison with the current latches here, so a matching value
            // always rewrites both bits and triggers settling.
            foreach (var valuePair in m_ValueMap)
            {
                if (valuePair.Value == arg)
                {
                    int switchBit = arg & 1;
                    LowSwitchLatch.Set(switchBit);
                    switchBit = (arg & 2) >> 1;
                    HighSwitchLatch.Set(switchBit);

                    if (this.SettlingInMilliSecs > 0.0)
                    {
                        if (this.SettlingLatch == null)
                        {
                            if (settleNow)
                            {
                                FlushIoBuffers();

                                SystemTimer.Tarry(m_SettlingInMilliSecs / 1000.0);
                            }
                            else
                            {
                                this.m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(m_SettlingInMilliSecs * 1000.0)); // Add-In Hardware Settling
                            }
                        }
                        else
                            FlushIoBuffers();
                    } //if (this.SettlingInMilliSecs > 0.0)
                    // Stops at the first matching entry, so a value mapped by more than one gain
                    // is written and settled only once.
                    break;
                } //if (node.Value == arg)
            } //foreach
        }
    }
}
