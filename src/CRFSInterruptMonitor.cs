/*
 * Runs a background thread that waits for service requests from the RF source and turns the
 * interrupt latches into status-reporter flags. Bind resolves the source API wrapper and latches,
 * Init creates the wake handle, and Start launches the thread. The thread arms the interrupt
 * sources once and then loops on WaitForEvent, sending PrelevelComp to ReportSrqStatus and Fault
 * to ReportError. Other threads pause it with BlockInterruptThread and ReleaseInterruptThread.
 * Read-modify-write of the enable latch is serialized by a named mutex, always taken after the
 * control stream lock.
 */
using System;
using System.Threading;
using Agilent.CommonBaseband.Instruments.VXG.RF ;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Services.Applications;

namespace HADS
{
    public class CRFSInterruptMonitor : LogicalMeasHW
    {
        #region Physical Addresses
        /// <summary>
        /// Bit positions in these latches are given by the INT_* constants below; Bind must run
        /// before any Get or Set on them.
        /// </summary>
        public StreamableLatch CRFSIntEnableAll = default(StreamableLatch);
        public StreamableLatch CRFSIntClearAll = default(StreamableLatch);
        public StreamableLatch CRFSIntStatusAll = default(StreamableLatch);
        public StreamableLatch CRFSIntAll = default(StreamableLatch);
        public StreamableLatch ILBctrlVersion = default(StreamableLatch);

        #endregion

        #region Local Variables
        private SourceApiWrapper SourceApi;
        private Thread m_eventThread = null;
        private bool m_monitorRunning = false;
        /// <summary>
        /// Manual-reset handle passed to WaitForEvent; while it stays set, the wait returns so the
        /// thread can reach Monitor.Exit or see the cleared run flag.
        /// </summary>
        private EventWaitHandle m_blockInterrupt = null;
        /// <summary>
        /// Guards the read-modify-write sequences on CRFSIntEnableAll so the SRQ mask methods and
        /// ReportSrqStatus never overwrite each other's bits. Being named, it is shared by every
        /// instance.
        /// </summary>
        private Mutex m_CRFSInterruptEnableLock;
        #endregion

        public override void Bind(HardwareManager hwMgr)
        {
            SourceApi = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
            m_CRFSInterruptEnableLock = new Mutex(false, "CRFSInterruptEnableLock");

            m_StatusReporter = StatusReporter.Instance;
            CRFSIntEnableAll.Bind(hwMgr);
            CRFSIntClearAll.Bind(hwMgr);
            CRFSIntStatusAll.Bind(hwMgr);
            CRFSIntAll.Bind(hwMgr);
            ILBctrlVersion.Bind(hwMgr);
        }

        public override void Init()
        {
            // Init Interrupt Support
            m_blockInterrupt = new EventWaitHandle(false, EventResetMode.ManualReset);
        }

        public override void Shutdown()
        {
            // Clean Up Interrupt Support
            if (m_eventThread != null)
            {
                // Clear the run flag and signal the block handle so a thread parked in
                // WaitForEvent wakes and falls out of its loop. Thread.Abort is not supported on
                // this runtime: a thread idling on an old slug (a background thread) is left to
                // the process's end.
                m_monitorRunning = false;
                // Without this Set, a thread parked on an infinite wait would never re-check
                // m_monitorRunning and the Join would always time out.
                m_blockInterrupt.Set();
                // Bounded to five seconds; the result is ignored, so Shutdown returns even if the
                // thread is still running.
                m_eventThread.Join(5000);
            }
        }

        /// <summary>
        /// Idempotent while a thread exists, and always returns true. Shutdown does not null
        /// m_eventThread, so calling Start after Shutdown does not relaunch the monitor.
        /// </summary>
        public bool Start()
        {
            // Start Slug Interrupt Monitoring
            if (m_eventThread == null)
            {
                m_monitorRunning = true;
                m_eventThread = new Thread(MonitorSlugSrq);
                m_eventThread.Priority = ThreadPriority.AboveNormal;
                m_eventThread.CurrentCulture = PhysicsCulture.DefaultCulture;
                m_eventThread.Name = "CRFSSlugSrqMonitor";
                // A background thread cannot keep the process alive, which matters because the
                // version check can leave it sleeping forever.
                m_eventThread.IsBackground = true;
                m_eventThread.Start();
            }
            return true;
        }

        public void BlockInterruptThread()
        {
            // Signal first so the monitor thread leaves WaitForEvent and releases the monitor at
            // the end of its iteration; only then can Enter succeed.
            m_blockInterrupt.Set();
            // Held until ReleaseInterruptThread, which must run on this same thread because
            // Monitor.Exit requires the owning thread.
            Monitor.Enter(this);
        }

        public void ReleaseInterruptThread()
        {
            // Reset before giving the monitor back, so the next WaitForEvent blocks instead of
            // returning at once on a still-set handle.
            m_blockInterrupt.Reset();
            Monitor.Exit(this);
        }


        public void LockInterruptEnable()
        {
            m_CRFSInterruptEnableLock.WaitOne();
        }

        public void UnLockInterruptEnable()
        {
            m_CRFSInterruptEnableLock.ReleaseMutex();
        }


        public void MaskStatusInterrupts()
        {

            // Lock order is the control stream lock first, then the enable mutex, matching the
            // monitor loop where ReportSrqStatus takes the mutex inside the control stream lock.
            SourceApi.LockControlStreamMode();
            LockInterruptEnable();

            byte intEnable = 0;

            CRFSIntEnableAll.Get(ref intEnable);
            // Clears only bit 0, the SRQ enable, and keeps the per-source enables, e.g. 0x3D
            // becomes 0x3C.
            intEnable &= (byte)~(1 << INT_SRQ_EN_BIT);
            CRFSIntEnableAll.Set((UInt16)intEnable, true);

            UnLockInterruptEnable();

            SourceApi.UnlockControlStreamMode();
        }

        public void EnableStatusInterrupts()
        {
            SourceApi.LockControlStreamMode();
            LockInterruptEnable();


            byte intEnable = 0;

            CRFSIntEnableAll.Get(ref intEnable);

            intEnable |= (byte)(1 << INT_SRQ_EN_BIT);
            CRFSIntEnableAll.Set((UInt16)intEnable, true);

            UnLockInterruptEnable();
            SourceApi.UnlockControlStreamMode();
        }


        static int INT_ALC_ABUS_ADC_DONE_BIT = 7;
        static int INT_ALC_SERIAL_DAC_DONE_BIT = 6;
        static int INT_ALC_UNLEVELED_BIT = 5;
        static int INT_ALC_LEVELED_BIT = 4;
        static int INT_SYNTH_OOL_BIT = 3;
        static int INT_SYNTH_NOT_OOL_BIT = 2;
        static int INT_SYNTH_PD_UNDER_BIT = 3;
        static int INT_SYNTH_PD_OVER_BIT = 2;
        static int INT_SRQ_EN_BIT = 0;

        /// <summary>
        /// Bits 7 and 6 (0xC0) are cleared on every valid SRQ, whichever state change was handled.
        /// </summary>
        static int INT_CLEAR_DEFAULT_BITS = 1 << INT_ALC_ABUS_ADC_DONE_BIT |
                                            1 << INT_ALC_SERIAL_DAC_DONE_BIT;

        /// <summary>
        /// Thread body: version gate, one-time arming of the interrupt latches, then the event loop
        /// until m_monitorRunning is cleared.
        /// </summary>
        private void MonitorSlugSrq()
        {
            UInt16 ILBctrlVersionMinr = 23;      // Minimum version of ILBctrl.slug that supports INT_SRQ_EN_BIT
            UInt16 ILBctrlVersionRead = 0;
            ILBctrlVersion.Get(ref ILBctrlVersionRead);

            // Below the minimum version the thread idles forever and never touches the interrupt
            // registers until the process ends.
            if (ILBctrlVersionRead < ILBctrlVersionMinr)
            {
                // Slug does not support SRQ.  Sleep forever;  The HW group needs to update
                //   slug via JTAG before SRQ can be supported.
                while (true)
                    Thread.Sleep(5000);
            }

            UInt32 sourceIntEnableOrgState = 0;
            // Bits 5, 4, 3, 2 and 0 give 0x3D. Both halves of each ALC and synth pair start
            // enabled, so the first SRQ reports whichever state is current.
            UInt32 source_all_int_en = ((UInt32)(1 << INT_ALC_UNLEVELED_BIT | 1 << INT_ALC_LEVELED_BIT | 1 << INT_SYNTH_OOL_BIT | 1 << INT_SYNTH_NOT_OOL_BIT | 1 << INT_SRQ_EN_BIT));

            try
            {
                SourceApi.LockControlStreamMode();
                // These need to be called specifically for the source
                SourceApi.SetControlStreamMode(false);
                // Pending interrupts for these sources are cleared before they are enabled, so
                // stale latched bits do not raise an immediate SRQ.
                CRFSIntClearAll.Set(source_all_int_en, true);
                CRFSIntEnableAll.Get(ref sourceIntEnableOrgState);
                // ORs onto the existing enables so other bits already set in the register are
                // kept.
                CRFSIntEnableAll.Set(sourceIntEnableOrgState | source_all_int_en, true);
                // Clear the slug fault and interrupts
                SourceApi.SourceApi.ClearEvents(SourceEvent.PrelevelComp);
                SourceApi.SourceApi.ClearErrors(SourceError.DacSat);
                SourceApi.SourceApi.ErrorMask |= SourceError.DacSat;

            }
            catch
            {
            }
            // Outside the try, so the lock is released even when the empty catch swallows a
            // failure during arming.
            SourceApi.UnlockControlStreamMode();

            while (m_monitorRunning)
            {
                // Loop monitoring Source SRQ
                Monitor.Enter(this);

                try
                {
                    SourceEvent sourceEvent;

                    // A timeout of -1 waits with no limit; only the block handle or one of the two
                    // events ends the wait.
                    sourceEvent = SourceApi.SourceApi.WaitForEvent(SourceEvent.Fault | SourceEvent.PrelevelComp, -1, m_blockInterrupt);

                    SourceApi.LockControlStreamMode();
                    try
                    {
                        bool cs_mode = SourceApi.GetCurrentControlStreamMode();

                        // Events that arrive while control stream mode is active are dropped
                        // without touching the latches.
                        if (cs_mode != true)
                        {
                            if ((sourceEvent & SourceEvent.PrelevelComp) == SourceEvent.PrelevelComp)
                            { 
                                ReportSrqStatus();
                            }
                            if ((sourceEvent & SourceEvent.Fault) == SourceEvent.Fault)
                            {
                                ReportError();
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Reached even when a handler throws, because the inner catch swallows
                    // everything.
                    SourceApi.UnlockControlStreamMode();
                }
                catch (AbortException)
                {
                }

                Monitor.Exit(this);

                // Limits handling to about one event per second and leaves a window after
                // Monitor.Exit for BlockInterruptThread to take the monitor.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// intRead holds the live status and intAll holds the latched interrupt bits. Each handled
        /// pair swaps which edge is enabled. Example: enable 0x3D with leveled bit 4 latched gives
        /// enable 0x2D and clear 0xD0.
        /// </summary>
        private bool ReportSrqStatus()
        {
            byte intRead = 0;
            CRFSIntStatusAll.Get(ref intRead);

            byte intAll = 0;
            CRFSIntAll.Get(ref intAll);

            byte intClear = (byte)(INT_CLEAR_DEFAULT_BITS);

            byte sourceIntEnableUpdated = 0;
            LockInterruptEnable();
            CRFSIntEnableAll.Get(ref sourceIntEnableUpdated);

            // Without the SRQ bit latched, nothing is cleared or re-enabled and the method returns
            // false.
            if ((intAll & (1 << INT_SRQ_EN_BIT)) == 0)
            {
                // Release the interrupt enable lock
                UnLockInterruptEnable();

                // False SRQ
                return false;
            }

            // The leveled branch wins when both ALC bits are latched; the unleveled bit then stays
            // latched and is handled on a later SRQ.
            if (((intAll & (1 << INT_ALC_LEVELED_BIT)) != 0) &&
                ((sourceIntEnableUpdated & (1 << INT_ALC_LEVELED_BIT)) != 0))
            {
                if ((intRead & (1 << INT_ALC_LEVELED_BIT)) != 0)
                {
                    // ALC in leveled state
                    m_StatusReporter.ClearCRFSourceALCUnlevelled();
                }

                // Update Interrupt Enable to monitor Unleveled State
                sourceIntEnableUpdated &= (byte)~(1 << INT_ALC_LEVELED_BIT);
                sourceIntEnableUpdated |= (byte)(1 << INT_ALC_UNLEVELED_BIT);
                intClear |= (byte)(1 << INT_ALC_LEVELED_BIT);
            }
            else if (((intAll & (1 << INT_ALC_UNLEVELED_BIT)) != 0) &&
                     ((sourceIntEnableUpdated & (1 << INT_ALC_UNLEVELED_BIT)) != 0))
            {
                if ((intRead & (1 << INT_ALC_UNLEVELED_BIT)) != 0)
                {
                    // ALC Unleveled State
                    if (m_StatusReporter.GetSourceWaitingForTrigger() == false)
                    {
                        // While the source waits for a trigger, the unleveled flag is not raised,
                        // but the enable still flips to watch for leveling.
                        m_StatusReporter.SetCRFSourceALCUnlevelled();
                    }
                }

                // Update Interrupt Enable to monitor Leveled State
                sourceIntEnableUpdated &= (byte)~(1 << INT_ALC_UNLEVELED_BIT);
                sourceIntEnableUpdated |= (byte)(1 << INT_ALC_LEVELED_BIT);
                intClear |= (byte)(1 << INT_ALC_UNLEVELED_BIT);
            }

            // PD over and under share bit positions 2 and 3 with the OOL pair but are read from
            // the status latch, not from the latched interrupts.
            bool synthPdOver = (((intRead & (1 << INT_SYNTH_PD_OVER_BIT)) != 0) ? true : false);
            bool synthPdUnder = (((intRead & (1 << INT_SYNTH_PD_UNDER_BIT)) != 0) ? true : false);

            if (((intAll & (1 << INT_SYNTH_NOT_OOL_BIT)) != 0) &&
                ((sourceIntEnableUpdated & (1 << INT_SYNTH_NOT_OOL_BIT)) != 0))
            {
                // A not-out-of-lock interrupt clears the unlock flag only if neither
                // phase-detector bit is currently set.
                if ((!synthPdOver) && (!synthPdUnder))
                {
                    // Synth NOT OOL
                    m_StatusReporter.ClearCRFSourceFreqUnlock();
                }

                // Update Interrupt Enable to monitor OOL State
                sourceIntEnableUpdated &= (byte)~(1 << INT_SYNTH_NOT_OOL_BIT);
                sourceIntEnableUpdated |= (byte)(1 << INT_SYNTH_OOL_BIT);
                intClear |= (byte)(1 << INT_SYNTH_NOT_OOL_BIT);
            }
            else if (((intAll & (1 << INT_SYNTH_OOL_BIT)) != 0) &&
                     ((sourceIntEnableUpdated & (1 << INT_SYNTH_OOL_BIT)) != 0))
            {
                if ((synthPdOver) || (synthPdUnder))
                {
                    // Synth OOL
                    m_StatusReporter.SetCRFSourceFreqUnlock();
                }

                // Update Interrupt Enable to monitor Locked State
                sourceIntEnableUpdated &= (byte)~(1 << INT_SYNTH_OOL_BIT);
                sourceIntEnableUpdated |= (byte)(1 << INT_SYNTH_NOT_OOL_BIT);
                intClear |= (byte)(1 << INT_SYNTH_OOL_BIT);
            }

            // Update Interrupt Enable State
            CRFSIntEnableAll.Set((UInt16)sourceIntEnableUpdated, true);

            // Clear Interrupt
            CRFSIntClearAll.Set((UInt16)intClear, true);

            UnLockInterruptEnable();

            // Valid SRQ
            return true;
        }

        private bool ReportError()
        {
            // refresh the instrument copy of the TxFpga from the hardware
            this.SourceApi.SourceApi.TxFpga.UpdateFromHardware();
            // Any nonzero overload count sets the DAC overload flag; zero clears it, so the flag
            // follows the latest hardware read.
            if (this.SourceApi.SourceApi.TxFpga.Error.DacOvld > 0)
            {
                this.m_StatusReporter.SetCRFSourceDACOverload();
            }
            else
            {
                this.m_StatusReporter.ClearCRFSourceDACOverload();
            }

            // Clearing DacSat after the check lets a new saturation raise a fresh Fault event.
            this.SourceApi.SourceApi.ClearErrors(SourceError.DacSat);

            return true;        // Valid SRQ
        }
    }
}
