using System;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    public class SecondLOPLLControllerP2 : SecondLOPLLController
    {
        /// <summary>
        /// Poll interval in seconds; a 0.8 s timeout gives Ceiling(0.8 / 0.2) = 4 polls.
        /// </summary>
        private const double LockWaitPeriod = 0.2;
        private System.EventHandler m_EventHandler;
        private ILBControl m_BusCtrl;
        private ushort m_FE_SRQnMask;

        public Latch InterruptsStatusLatch;
        public Latch SRQ_StatusLatch;

        public Latch InterruptsEnableLatch;
        public Latch SRQ_EnableLatch;
        public Latch Unlock_EnableLatch;
        public Latch Relock_EnableLatch;
        public Latch InterruptsClearLatch;

        public Latch SecondLOStatusLatch;
        /// <summary>
        /// Bit 0 is the SRQ enable, bits 1 and 2 are the unlock and relock sources;
        /// MaskUnusedIntBits keeps only the two source bits.
        /// </summary>
        private enum FEInterrupts
        {
            // These are the required values for beta support
            SRQEnable = 0x0001,
            SecondLOUnlocked = 0x0002,
            SecondLORelocked = 0x0004,

            MaskUnusedIntBits = 0x0006,
        };

        public SecondLOPLLControllerP2()
        {
            m_EventHandler = null;
            m_FE_SRQnMask = 0;
            m_BusCtrl = null;

            SecondLOFreqInHz = 0;

            m_StatusReporter = StatusReporter.Instance;
        }

        protected ushort FEInterruptEnableMask
        {
            get { return m_FE_SRQnMask; }

            // This sets or clears the SRQ and LO lock control latches
            set
            {
                // SRQ is switched off first so that no interrupt is raised while the individual
                // enables are being rewritten.
                SRQ_EnableLatch.Set((ushort)0);

                value &= (ushort)FEInterrupts.MaskUnusedIntBits;  // Clear uncertain values
                // The stored mask keeps only source bits; the SRQ enable is derived below and is
                // set exactly when some source is enabled, e.g. 0x0002 drives SRQ 1, Unlock 1,
                // Relock 0.
                ushort enableMask = m_FE_SRQnMask = (ushort)(value & ~1);  // remove enable bit during setting as we will shortly set it

                if (enableMask != 0)
                    enableMask |= (ushort)FEInterrupts.SRQEnable;
                
                // Enable SRQnInterrupt to Agilent.Physics.HardwareManager
                if ((enableMask & (ushort)FEInterrupts.SRQEnable) != 0)
                    SRQ_EnableLatch.Set((ushort)1);
                else
                    SRQ_EnableLatch.Set((ushort)0);
                
                // Enable SecondLOUnlocked to SRQnInterrupt in hardware latch
                if ((enableMask & (ushort)FEInterrupts.SecondLOUnlocked) != 0)
                    Unlock_EnableLatch.Set((ushort)1);
                else
                    Unlock_EnableLatch.Set((ushort)0);

                // Enable SecondLORelocked to SRQnInterrupt in hardware latch
                if ((enableMask & (ushort)FEInterrupts.SecondLORelocked) != 0)
                    Relock_EnableLatch.Set((ushort)1);
                else
                    Relock_EnableLatch.Set((ushort)0);
            }
        }

        protected ushort FEInterruptRegister
        {
            // This will always do a fresh read
            get
            {
                ushort interruptVal = 0;
                InterruptsStatusLatch.Get(ref interruptVal);
                interruptVal &= (ushort)FEInterrupts.MaskUnusedIntBits;  // Mask off unrelated, uncertain bits
                return interruptVal;
            }
        }

        protected ushort SRQStatus
        {
            // This will always do a fresh read
            get
            {
                ushort SRQ_status = 0;

                SRQ_StatusLatch.Get(ref SRQ_status);
                return SRQ_status;
            }
        }

        protected ushort FEInterruptClear
        {
            // Write a 1 to clear the corresponding event. To clear the PLL_SRQn interrupt, clear all other bits
            set
            {
                // Clear uncertain values
                value = (ushort)(value & ~(ushort)FEInterrupts.SRQEnable);

                // A zero argument means "clear whatever is pending": the status register is read
                // back and only the bits found set are written.
                if (value == 0)  // We are doing a fresh (or SRQ clear) bit only read/write, and need to update the value local to here
                {
                    value = (ushort)(FEInterruptRegister & ~(ushort)FEInterrupts.SRQEnable);
                    value &= (ushort)FEInterrupts.MaskUnusedIntBits;  // Clear uncertain values

                    // update BB after HW, we are just doing status update, interested only in new lock transitions after this
                    if (value != 0)  // this is the unusuall case of some interrupt arriving between routing and clearing the interrupt
                        InterruptsClearLatch.Set(value);
                } // mask out appropriate bits and clear them
                else  // normal case - known events are being cleared 
                {
                    value &= (ushort)FEInterrupts.MaskUnusedIntBits;  // Clear uncertain values
                    InterruptsClearLatch.Set(value);
                }
            }
        }

        /// <summary>
        /// The interrupt handler is attached only when the bus controller for Suffix exists;
        /// without it lock changes are never reported asynchronously.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            InterruptsStatusLatch.Bind(hwMgr);
            SRQ_StatusLatch.Bind(hwMgr);

            InterruptsEnableLatch.Bind(hwMgr);
            SRQ_EnableLatch.Bind(hwMgr);
            Unlock_EnableLatch.Bind(hwMgr);
            Relock_EnableLatch.Bind(hwMgr);
            InterruptsClearLatch.Bind(hwMgr);

            SecondLOStatusLatch.Bind(hwMgr);

            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            if (m_BusCtrl != null)
            {
                // Register Interrupt Handler
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);
            }

            // Cannot do initialization here as may be nested inner to a peer class bind.
        }

        public override void Init()
        {
            m_sync = true;

            Init2LOAndSetupInterruptRegisters();

            m_sync = false;
        }

        public virtual void Init2LOAndSetupInterruptRegisters()
        {
            uint hwInitialInterruptEnab = 0x0; 

            SecondLOFreqInHz = 0;  // force the PLL command list to be written even if 4 GHz is already stored
            SetupSecondLOFreq(4E9);

            // Writing a zero mask also turns SRQ off, so no lock interrupt fires while the PLL is
            // retuned and polled.
            FEInterruptEnableMask = 0;  // Reset interrupts in case this was not a cold boot 
            SRQ_EnableLatch.Set(0u);

            // Only the transition opposite to the current state is enabled: relock when unlocked,
            // unlock when locked.
            if (!WaitForSecondLOLock(0.8))
            {
                m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.UnlockedUnknownCause);
                // Stale pending events are cleared before the new source is enabled so they cannot
                // raise an immediate interrupt.
                FEInterruptClear = 0;
                FEInterruptEnableMask = (ushort)(hwInitialInterruptEnab | (uint)FEInterrupts.SecondLORelocked);
            }
            else
            {
                m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.LockedFullValidation);
                FEInterruptClear = 0;
                FEInterruptEnableMask = (ushort)(hwInitialInterruptEnab | (uint)FEInterrupts.SecondLOUnlocked);
            }
        }

        public virtual void StatusInterrupt(object obj, EventArgs ev)
        {
            // A zero mask means interrupts are off (for example during Init), so spurious SRQs are
            // ignored.
            if (m_FE_SRQnMask != 0 )
            {
                if (SRQStatus != 0)
                {
                    // Disable interrupt while we're processing it
                    SRQ_EnableLatch.Set((ushort)0);

                    ushort interruptSource = FEInterruptRegister;
                    // Don't service masked interrupt sources
                    // Disable (mask) sources like SecondLOUnlocked in hardware or risk a run away processing loop
                    interruptSource = (ushort)(interruptSource & FEInterruptEnableMask);

                    if ((interruptSource & (ushort)FEInterrupts.SecondLOUnlocked) != 0)  // LO Unlock
                    {
                        m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.UnlockedUnknownCause);

                        FEInterruptClear = (ushort)(FEInterruptRegister & (ushort)FEInterrupts.SecondLOUnlocked);  // we have done setting of interrupt enables, responded to known, clear chip
                        // Swapping the enabled source also re-enables SRQ through the mask setter,
                        // which ends the disable made at entry.
                        FEInterruptEnableMask = (ushort)((FEInterruptEnableMask | (ushort)FEInterrupts.SecondLORelocked) & ~(ushort)FEInterrupts.SecondLOUnlocked);  // only look for Relock
                    }
                    else if ((interruptSource & (ushort)FEInterrupts.SecondLORelocked) != 0)  // LO Re-lock
                    {
                        m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.LockedFullValidation);

                        FEInterruptClear = (ushort)(FEInterruptRegister & (ushort)FEInterrupts.SecondLORelocked);  // we have done setting of interrupt enables, responded to known, clear chip
                        FEInterruptEnableMask = (ushort)((FEInterruptEnableMask | (ushort)FEInterrupts.SecondLOUnlocked) & ~(ushort)FEInterrupts.SecondLORelocked);  // only look for Unlock
                    }
                    else
                    {
                        // Something unexpected happened, do a resetting of the control register
                        // That way, if we stumble across an interrupt processing loop, we clear  
                        // outstanding requests to avert a tight loop that consumes 100% of the cpu
                        FEInterruptClear = (ushort)(interruptSource & ~(ushort)(FEInterrupts.SecondLORelocked | FEInterrupts.SecondLOUnlocked));  // we have done setting of interrupt enables, responded to known, clear chip
                        // The mask already holds only source bits, so this keeps the current
                        // sources enabled and re-enables SRQ only if one remains.
                        FEInterruptEnableMask &= (ushort)(FEInterrupts.MaskUnusedIntBits);

                        // Leave other sources masked (disabled) to prevent further processing loops
                    }
                }
            }
        }

        /// <summary>  Wait for Second LO PLL lock
        /// 
        /// </summary>
        private bool WaitForSecondLOLock(double timeoutSeconds)
        {
            ushort SecondLoStatus = 0;
            bool locked = false;
            int loopRound = 0;

            // Math.Abs keeps a negative timeout from producing zero polls; a zero timeout still
            // gives no polls and reports unlocked.
            int totalCount = (int)Math.Ceiling(Math.Abs(timeoutSeconds) / SecondLOPLLControllerP2.LockWaitPeriod);

            // Allow the LO to lock
            SystemTimer.Tarry(1.0);

            while (loopRound++ < totalCount)
            {
                SecondLOStatusLatch.Get(ref SecondLoStatus);
                // A nonzero status is treated as not locked; zero ends the wait as locked.
                if (SecondLoStatus != 0)
                {
                    // At the middle poll, e.g. poll index 2 of 4, the command list is resent;
                    // SetupSecondLOFreq returns early when the frequency is unchanged, so this
                    // writes nothing unless the stored frequency differs.
                    if ((loopRound - 1) == (totalCount / 2))
                    {
                        // halfway through the wait, send the PLL setup once more
                        SetupSecondLOFreq(SecondLOFreqInHz);
                    }

                    SystemTimer.Tarry(SecondLOPLLControllerP2.LockWaitPeriod);
                    continue;
                }
                else
                {
                    locked = true;
                    break;
                }
            }
            
            return locked;
        }
    }
}  // namespace HADS
