/*
 * Programs a clock distribution device and its 10 MHz card cage output through individually bound
 * latches. The two private enable properties write a level latch and then pulse the register
 * update latch 1 then 0, the same pulse StrobeClockDistributionChip gives. PreInit uses them to
 * enable distribution with card cage output held off. Init turns card cage output on and
 * initializes the diagnostics object if Bind found one. Initialize switches on the 100 MHz
 * reference, polls the lock latch when it is bound, and records success in Initialized, reporting
 * failure through a critical trace rather than an exception.
 */
using System;
using Agilent.Physics.Hardware;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using System.Diagnostics;

namespace HADS
{
    /// <summary>
    /// Controls the clock distribution and the 10 MHz card cage distribution.
    /// </summary>
    public class T2ClockDistribution : LogicalMeasHW
    {
        public Latch TenMHzShapeLatch;
        public Latch Ref100Locked;
        public Latch Ref10Locked;
        public Latch SoftReset;
        public Latch ClocksDistributionRefPowerDown;
        public Latch ClocksRegisterUpdateLatch;
        public Latch ClocksDistribution10MHzCardCage;
        public Latch ClockDistributionPhaseStrobe;
        public Latch ClockDistribution10MHzOutPhaseOffset;
        public Latch TenMHzCardCageDistribution;
        public Latch TenMHzOutputDelayFineAdj;
        public Latch Output5RampCurrent;
        public Latch Output5RampCapacitor;
        public Latch Output5FineDelayAdjustEnable;

        SignalConnection m_Ref100MHzClock;
        SAFecDiagnosticsRev3 m_SAFecDiagnosticsRev3;

        /// <summary>
        /// Cleared at the start of every Initialize call, so it reads false while Initialize runs
        /// and after a failed lock.
        /// </summary>
        private bool m_Initialized;

        /// <summary>
        /// Initialized - true when initialize routine has been called
        /// </summary>
        public bool Initialized
        {
            get { return m_Initialized; }
        }

        /// <summary>
        /// 10 MHz Card Cage Distribution enable. True to enable. 
        /// </summary>
        bool Enable10MHzCardCageDistribution
        {
            // The latch level is the inverse of the flag: true writes 0 and false writes 1. Each
            // write is followed by a register update pulse when that latch is bound.
            set
            {
                if(value)
                {
                    if (TenMHzCardCageDistribution != null && TenMHzCardCageDistribution.Bound==true)
                    {
                        TenMHzCardCageDistribution.Set(0);
                    }
                }
                else
                {
                    if (TenMHzCardCageDistribution != null && TenMHzCardCageDistribution.Bound == true)
                    {
                        TenMHzCardCageDistribution.Set(1);
                    }
                }

                if (ClocksRegisterUpdateLatch != null && ClocksRegisterUpdateLatch.Bound==true)
                {
                    ClocksRegisterUpdateLatch.Set(1);
                    ClocksRegisterUpdateLatch.Set(0);
                }
            }
        }

        /// <summary>
        /// Clock distribution enable. True to enable. 
        /// </summary>
        bool EnableClockDistribution
        {
            // Uses the same inverted sense on the reference power-down latch: enabling writes 0
            // and disabling writes 1, then the register update latch is pulsed.
            set
            {
                if (value)
                {
                    if (ClocksDistributionRefPowerDown != null && ClocksDistributionRefPowerDown.Bound==true)
                    {
                        ClocksDistributionRefPowerDown.Set(0);
                    }
                }
                else
                {
                    if (ClocksDistributionRefPowerDown != null && ClocksDistributionRefPowerDown.Bound == true)
                    {
                        ClocksDistributionRefPowerDown.Set(1);
                    }
                }

                if (ClocksRegisterUpdateLatch != null && ClocksRegisterUpdateLatch.Bound==true)
                {
                    ClocksRegisterUpdateLatch.Set(1);
                    ClocksRegisterUpdateLatch.Set(0);
                }
            }
        }

        public T2ClockDistribution()
        {
            m_Initialized = false;
        }

        /// <summary>
        /// Binds the various hardwares
        /// </summary>
        /// <param name="hardwareManager"></param>
        public override void Bind(HardwareManager hardwareManager)
        {
            // Each of these latches is bound without a null check, so all of them must be assigned
            // before Bind runs. Ref10Locked is not bound here.
            ClocksDistributionRefPowerDown.Bind(hardwareManager);
            ClocksRegisterUpdateLatch.Bind(hardwareManager);
            ClocksDistribution10MHzCardCage.Bind(hardwareManager);
            ClockDistributionPhaseStrobe.Bind(hardwareManager);
            ClockDistribution10MHzOutPhaseOffset.Bind(hardwareManager);
            TenMHzShapeLatch.Bind(hardwareManager);
            SoftReset.Bind(hardwareManager);
            TenMHzCardCageDistribution.Bind(hardwareManager);
            TenMHzOutputDelayFineAdj.Bind(hardwareManager);
            Output5RampCurrent.Bind(hardwareManager);
            Output5RampCapacitor.Bind(hardwareManager);
            Output5FineDelayAdjustEnable.Bind(hardwareManager);

            try
            {
                // If binding Ref100Locked throws, the exception is dropped, and Initialize then
                // skips lock polling whenever the latch does not report bound.
                if (Ref100Locked != null)
                {
                    Ref100Locked.Bind(hardwareManager);
                }
            }
            catch (Exception) { }

            // Either lookup may yield null. Initialize skips the reference when it is null, and
            // Init skips diagnostics.
            m_Ref100MHzClock = hardwareManager.GetHardware("Ref100MHzSweptDIF") as SignalConnection;
            m_SAFecDiagnosticsRev3 = hardwareManager.GetHardware("SAFecDiagnostics") as SAFecDiagnosticsRev3;
        }

        public override void PreInit()
        {
            // Distribution is enabled with the card cage 10 MHz held off; Init later turns the
            // card cage output on.
            EnableClockDistribution = true;
            Enable10MHzCardCageDistribution = false;
        }

        public override void Init()
        {
            Enable10MHzCardCageDistribution = true;

            if (m_SAFecDiagnosticsRev3 != null)
            {
                m_SAFecDiagnosticsRev3.Initialize();
            }
        }
        /// <summary>
        /// Initialize the clock distribution and the DCM SYNC. Completing without 
        /// an exceptions doesn't mean that the DCM is actually in an operational 
        /// state. Verify Ready-To-Test was be called by TestManager as shipped 
        /// App would do.
        /// </summary>
        public void Initialize()
        {
            // Starts true, so a missing reference or an unbound lock latch counts as locked.
            bool locked = true;

            Sync = true;
            m_Initialized = false;

            if (m_Ref100MHzClock != null)
            {
                m_Ref100MHzClock.SignalOn = true;
                SystemTimer.Tarry(0.1e-3);      // wait 100us for 100M reference to stabilize

                if (Ref100Locked != null && Ref100Locked.Bound)
                {
                    int lockState = 0;
                    int jj = 0;
                    // Each pass waits 100 µs and then reads the lock latch. The condition jj++ <=
                    // 100 allows up to 102 passes, about 10.2 ms, before giving up.
                    do
                    {
                        // Don't know how long it might take before we become locked.
                        // Give it a reasonable amount of time, but don't wait forever.
                        SystemTimer.Tarry(1e-4);
                        Ref100Locked.Get(ref lockState);
                        if (lockState != 0)
                        {
                            break;
                        }
                    }
                    while (jj++ <= 100);

                    // A zero status after the last read marks the reference as not locked.
                    if (lockState == 0)
                    {
                        locked = false;
                    }
                }
            }

            // Shape conversion is enabled only when locked, while the soft reset after the 100 µs
            // wait is written either way.
            if (locked && TenMHzShapeLatch != null && TenMHzShapeLatch.Bound)
            {
                TenMHzShapeLatch.Set(1);        // FxP to FxT square wave conversions
            }

            SystemTimer.Tarry(0.1e-3);      // wait 100us

            if (SoftReset != null && SoftReset.Bound)
            {
                SoftReset.Set(1);
            }

            // For example, with no reference connection, locked stays true, so the shape latch is
            // set and Initialized becomes true.
            if (locked)
            {
                m_Initialized = true;
            }
            else
            {
                m_Initialized = false;
                PhysicsTrace.Trace(TraceEventType.Critical, "T2ClockDistribution.Initialize() - Clock distribution initialization failed");
            }

            Sync = false;
        }

        /// <summary>
        /// Toggle bit to strobe the strobe register clock bit
        /// </summary>
        public void StrobeClockDistributionChip()
        {
            // Pulses 1 then 0, leaving the latch at 0. The enable properties and
            // Route10MHzToCardCage give the same pulse after changing a level latch.
            if (ClocksRegisterUpdateLatch != null && ClocksRegisterUpdateLatch.Bound==true)
            {
                ClocksRegisterUpdateLatch.Set(1);
                ClocksRegisterUpdateLatch.Set(0);
            }
        }

        /// <summary>
        /// Toggle bit to strobe the clock distribution phase strobe bit
        /// </summary>
        public void StrobeClockDistributionPhaseOffset()
        {
            // Gives the same 1-then-0 pulse on the phase strobe latch, with no register update
            // pulse afterwards.
            if (ClockDistributionPhaseStrobe != null && ClockDistributionPhaseStrobe.Bound==true)
            {
                ClockDistributionPhaseStrobe.Set(1);
                ClockDistributionPhaseStrobe.Set(0);
            }

        }

        /// <summary>
        /// Toggle bit to route from chirp loops
        /// </summary>
        public void Route10MHzToCardCage()   
        {
            // When this latch is null or unbound, nothing is written and no register update pulse
            // is sent either.
            if (ClocksDistribution10MHzCardCage != null && ClocksDistribution10MHzCardCage.Bound == true)
            {
                ClocksDistribution10MHzCardCage.Set(0);
                StrobeClockDistributionChip();
            }
        }
    }
}
