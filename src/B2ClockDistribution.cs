/*
 * Drives an eight-output clock distribution device through latches. Bind binds every latch and
 * collects the per-output power and divider-bypass latches into two lists indexed by output
 * number, so Bind must run before any other method. Initialize turns on the 100 MHz reference,
 * fills the shared power and bypass arrays, and pushes them to hardware through
 * UpdateClockOutputState. It then configures the input side and pulses the DCM reset until the
 * lock status latch reads 1. Disable100MHzClock holds the DCM in reset, switches the reference off
 * and clears the initialized flag, so the next Initialize runs the whole sequence again.
 */
using System;
using System.Collections;
using Agilent.Physics;
using Agilent.Physics.Hardware;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// The BBIQClockDistribution class is used to control the BBIQ Clock Distrubution module.
    /// The hardware uses a DCM PLL to distribute clocks and sync signals throughout the 
    /// BBIQ modules at 250 MHz, 125 MHz, 50 MHz, and 10 Mhz.
    /// However, digitizer SystemFw (Bilbo/Renoir) uses only the 50 Mhz channel.
    /// </summary>
    public class B2ClockDistribution : LogicalMeasHW
    {
        /// <summary>
        /// Per-output latches, numbered 0 to 7. Bind adds each group to its list in this order, so
        /// a list position equals the output number used by the state arrays.
        /// </summary>
        public Latch ClockOutput0PowerControlLatch;
        public Latch ClockOutput1PowerControlLatch;
        public Latch ClockOutput2PowerControlLatch;
        public Latch ClockOutput3PowerControlLatch;
        public Latch ClockOutput4PowerControlLatch;
        public Latch ClockOutput5PowerControlLatch;
        public Latch ClockOutput6PowerControlLatch;
        public Latch ClockOutput7PowerControlLatch;
        public Latch ClockOutput0DividerBypassLatch;
        public Latch ClockOutput1DividerBypassLatch;
        public Latch ClockOutput2DividerBypassLatch;
        public Latch ClockOutput3DividerBypassLatch;
        public Latch ClockOutput4DividerBypassLatch;
        public Latch ClockOutput5DividerBypassLatch;
        public Latch ClockOutput6DividerBypassLatch;
        public Latch ClockOutput7DividerBypassLatch;
        public Latch ClockInputSelectLatch;
        public Latch ClockInput1PowerControlLatch;
        public Latch ClockInput2PowerControlLatch;
        public Latch ClockPllPrescalePowerControlLatch;
        public Latch ClockRefinPowerControlLatch;
        public Latch ClocksRegisterUpdateLatch;
        public Latch ClockDcmResetLatch;
        public Latch ClockLockStatusLatch;

        /// <summary>
        /// Initialize and Disable100MHzClock dereference this directly, so Bind must have found it
        /// by name.
        /// </summary>
        SignalConnection m_Ref100MHzClock;

        GenovaFrequencyReference m_FreqReference;

        /// <summary>
        /// One flag per output, indexed 0 to 7. UpdateClockOutputState turns each flag into a
        /// power-up or power-down pattern on the matching power latch.
        /// </summary>
        private bool[] m_ClockOutputPowerState;

        /// <summary>
        /// Clock Output power state - true for on, false for off.
        /// </summary>
        public bool[] ClockOutputPowerState
        {
            // Returns the array held internally, so a caller can change an element and then call
            // UpdateClockOutputState to apply it.
            get { return m_ClockOutputPowerState; }
        }

        private bool[] m_ClockOutputDividerBypass;
        /// <summary>
        /// Clock Output divider bypass - true for bypassed.
        /// </summary>
        public bool[] ClockOutputDividerBypass
        {
            // The same array held internally: true makes UpdateClockOutputState write 1 to that
            // output's bypass latch, and false writes 0.
            get { return m_ClockOutputDividerBypass; }
        }

        /// <summary>
        /// Filled only by Bind, in output order. UpdateClockOutputState reads these lists by index,
        /// so calling it before Bind indexes an empty list and throws.
        /// </summary>
        ArrayList m_OutputPowerLatches;
        ArrayList m_OutputDividerLatches;

        /// <summary>
        /// Outputs 0 to 3 take the LVPECL pair and outputs 4 to 7 the LVDS pair, split by the ii
        /// &lt; 4 test in UpdateClockOutputState.
        /// </summary>
        private const int PWR_UP_PATTERN_LVPECL = 8;
        private const int PWR_DOWN_PATTERN_LVPECL = 11;
        private const int PWR_UP_PATTERN_LVDS = 2;
        private const int PWR_DOWN_PATTERN_LVDS = 3;

        /// <summary>
        /// Sizes both state arrays and bounds the update loop, so it has to stay equal to the eight
        /// latches Bind adds to each list.
        /// </summary>
        private int m_NumberOfOutputs;

        /// <summary>
        /// Makes a second Initialize call do nothing until Disable100MHzClock clears the flag. It
        /// stays false when every lock attempt fails.
        /// </summary>
        private bool m_Initialized;

        /// <summary>
        /// Create the BBIQClockDistribution object. 
        /// </summary>
        public B2ClockDistribution()
        {
            m_Initialized = false;
            m_NumberOfOutputs = 8;
            m_ClockOutputPowerState = new bool[m_NumberOfOutputs];
            m_ClockOutputDividerBypass = new bool[m_NumberOfOutputs];
            m_OutputPowerLatches = new ArrayList();
            m_OutputDividerLatches = new ArrayList();
        }

        /// <summary>
        /// Bind: use the hardwareManager to bind the device
        /// </summary>
        /// <param name="hardwareManager"></param>
        public override void Bind(HardwareManager hardwareManager)
        {
            ClockOutput0PowerControlLatch.Bind(hardwareManager);
            ClockOutput1PowerControlLatch.Bind(hardwareManager);
            ClockOutput2PowerControlLatch.Bind(hardwareManager);
            ClockOutput3PowerControlLatch.Bind(hardwareManager);
            ClockOutput4PowerControlLatch.Bind(hardwareManager);
            ClockOutput5PowerControlLatch.Bind(hardwareManager);
            ClockOutput6PowerControlLatch.Bind(hardwareManager);
            ClockOutput7PowerControlLatch.Bind(hardwareManager);

            m_OutputPowerLatches.Add(ClockOutput0PowerControlLatch); 
            m_OutputPowerLatches.Add(ClockOutput1PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput2PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput3PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput4PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput5PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput6PowerControlLatch);
            m_OutputPowerLatches.Add(ClockOutput7PowerControlLatch);

            ClockOutput0DividerBypassLatch.Bind(hardwareManager);
            ClockOutput1DividerBypassLatch.Bind(hardwareManager);
            ClockOutput2DividerBypassLatch.Bind(hardwareManager);
            ClockOutput3DividerBypassLatch.Bind(hardwareManager);
            ClockOutput4DividerBypassLatch.Bind(hardwareManager);
            ClockOutput5DividerBypassLatch.Bind(hardwareManager);
            ClockOutput6DividerBypassLatch.Bind(hardwareManager);
            ClockOutput7DividerBypassLatch.Bind(hardwareManager);

            m_OutputDividerLatches.Add(ClockOutput0DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput1DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput2DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput3DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput4DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput5DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput6DividerBypassLatch);
            m_OutputDividerLatches.Add(ClockOutput7DividerBypassLatch);

            ClockInputSelectLatch.Bind(hardwareManager);
            ClockInput1PowerControlLatch.Bind(hardwareManager);
            ClockInput2PowerControlLatch.Bind(hardwareManager);
            ClockPllPrescalePowerControlLatch.Bind(hardwareManager);
            ClockRefinPowerControlLatch.Bind(hardwareManager);
            ClocksRegisterUpdateLatch.Bind(hardwareManager);
            ClockDcmResetLatch.Bind(hardwareManager);
            ClockLockStatusLatch.Bind(hardwareManager);

            m_Ref100MHzClock = hardwareManager.GetHardware("Ref100MHzBBIQ") as SignalConnection;

            m_FreqReference  = hardwareManager.GetHardware("FrequencyReference") as GenovaFrequencyReference;
        }

        /// <summary>
        /// Initialize the hardware by resetting the DCM and verifying lock.
        /// </summary>
        public void Initialize()
        {
            if (!m_Initialized)
            {
                // Sync is held true for the whole configuration and is set back to false only
                // after lock is confirmed.
                this.Sync = true;

                // The reference is switched on before any clock latch is written, with a 10 ms
                // pause before the first write.
                m_Ref100MHzClock.SignalOn = true;

                SystemTimer.Tarry(10000e-6);        // wait 10 ms

                // Outputs 2 and 3 are not set here, so they keep their current flags: false from
                // the constructor unless a caller changed the array.
                m_ClockOutputPowerState[0] = true;
                m_ClockOutputPowerState[1] = true;
                m_ClockOutputPowerState[4] = true;
                m_ClockOutputPowerState[5] = true;
                m_ClockOutputPowerState[6] = true;
                m_ClockOutputPowerState[7] = true;

                for (int ii = 0; ii < m_NumberOfOutputs; ii++)
                {
                    m_ClockOutputDividerBypass[ii] = true;
                }

                // Output power and bypass latches are written first. UpdateClockOutputState ends
                // each pass with a register update and a 10 ms wait.
                UpdateClockOutputState();

                // On the input side, input 1, the PLL prescaler and the reference input are
                // written 1, while input select and input 2 are written 0. The register update
                // latch is then set, the same step UpdateClockOutputState ends with.
                ClockInput1PowerControlLatch.Set(1);
                ClockPllPrescalePowerControlLatch.Set(1);
                ClockRefinPowerControlLatch.Set(1);

                ClockInputSelectLatch.Set(0);
                ClockInput2PowerControlLatch.Set(0);

                ClocksRegisterUpdateLatch.Set(1);

                SystemTimer.Tarry(10000e-6);        // wait for 10 ms

                bool locked = false;

                // Makes up to 50 attempts, each a reset pulse (1 then 0), a 5 ms wait and one
                // status read. Without lock, this spends at least 250 ms before the failure path.
                for (int ii = 0; ii < 50; ii++)
                {
                    int lockStatus = 0;
                    ClockDcmResetLatch.Set(1);
                    ClockDcmResetLatch.Set(0);
                    SystemTimer.Tarry(5000e-6);     // wait 5 ms
                    ClockLockStatusLatch.Get(ref lockStatus);
                    // Only a status of exactly 1 counts as locked; any other value leads to
                    // another attempt.
                    if (lockStatus == 1)
                    {
                        locked = true;
                        break;
                    }
                }

                // On failure the unlock is reported through m_StatusReporter before throwing, and
                // m_Initialized stays false.
                if (!locked)
                {
                    m_StatusReporter.SetBBIQ100MHzDcmPllUnlock();
                    throw new Exception("BBIQClockDistribution.Initialize() - BBIQ 100MHz DCM PLL failed to lock");
                }
                this.Sync = false;
                m_Initialized = true;
            }
        }

        /// <summary>
        /// Disable the 100Mhz reference. NOTE: The system will crash 
        /// coming out of hard reset if this is called in the WBIQManager,
        /// after Initialize and not changed afterwards. Has to do with 
        /// chirp cal initialization and reference crystal phase noise.
        /// </summary>
        public void Disable100MHzClock()
        {
            // The DCM reset is set to 1 and left there before the reference turns off. Only the
            // reset pulses of the next Initialize take it back to 0.
            ClockDcmResetLatch.Set(1);
            SystemTimer.Tarry(1000e-6);         // wait a ms
            m_Ref100MHzClock.SignalOn = false;
            SystemTimer.Tarry(10000e-6);        // wait 10 ms

            // Clearing the flag lets the next Initialize turn the reference back on and relock.
            m_Initialized = false;
        }

        /// <summary>
        /// Update the clock output state via the latches. 
        /// </summary>
        public void UpdateClockOutputState()
        {
            // Position ii in both latch lists and both state arrays refers to the same output.
            for (int ii = 0; ii < m_NumberOfOutputs; ii++)
            {
                Latch lt;

                lt = m_OutputDividerLatches[ii] as Latch;
                // A null or unbound latch is skipped, so that output keeps whatever its latch last
                // held.
                if (lt != null && lt.Bound==true)
                {
                    if (m_ClockOutputDividerBypass[ii])
                    {
                        lt.Set(1);
                    }
                    else
                    {
                        lt.Set(0);
                    }
                }

                lt = m_OutputPowerLatches[ii] as Latch;
                if (lt != null && lt.Bound==true)
                {
                    if (m_ClockOutputPowerState[ii])
                    {
                        // For example, output 2 powered on gets PWR_UP_PATTERN_LVPECL (8), while
                        // output 6 powered off gets PWR_DOWN_PATTERN_LVDS (3).
                        if (ii < 4)
                        {
                            lt.Set(PWR_UP_PATTERN_LVPECL);
                        }
                        else
                        {
                            lt.Set(PWR_UP_PATTERN_LVDS);
                        }
                    }
                    else
                    {
                        if (ii < 4)
                        {
							lt.Set(PWR_DOWN_PATTERN_LVPECL);
                        }
                        else
                        {
                            lt.Set(PWR_DOWN_PATTERN_LVDS);
                        }
                    }
                }
            }

            // The register update latch is set once, after all per-output writes, and then 10 ms
            // is allowed before returning.
            ClocksRegisterUpdateLatch.Set(1);
            SystemTimer.Tarry(10e-3);           // wait for 10 ms
        }
    }
}
