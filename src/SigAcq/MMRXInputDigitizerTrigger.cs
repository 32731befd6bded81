/*
 * Drives the digitizer's trigger settings through three latches: pretrigger-data disable,
 * auto-arm, and an external trigger mux word. Bind looks up the receiver and binds the latches.
 * Unless hardware is simulated, Bind also opens a read/write I/O session on the receiver's driver
 * name. ValidHardware reports whether that session is non-null, and Init, SetupTrigger and
 * ShutdownTrigger touch latches only when it is. Init puts the latches into a known state,
 * SetupTrigger turns auto-arm on with pretrigger data disabled and the external trigger cleared,
 * and ShutdownTrigger turns auto-arm off again.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using NativeWrapper;
using Agilent.Physics.Timing;

namespace HADS.SigAcq
{
    public class MMRXInputDigitizerTrigger : LogicalMeasHW
    {
        /// <summary>
        /// These latches start null and are assigned from outside. Bind calls Bind on all three
        /// without a null check, so they must be set before Bind runs.
        /// </summary>
        public Latch ml_DisablePretriggerData = null;
        public Latch ml_TriggerMux = null;
        public Latch ml_AutoArm = null;

        private MMRXInputDigitizerReceiver m_MMRXInputDigitizerReceiver;
        private IOSession m_MMRXInputDigitizerIOSession;

        /// <summary>
        /// Reading gives 0 when the latch is null or unbound, the same value as a cleared mux.
        /// Writing is then skipped without any error.
        /// </summary>
        public uint ExternalTrigger
        {
            get
            {
                uint value = 0x0;

                if (ml_TriggerMux != null && ml_TriggerMux.Bound)
                {
                    ml_TriggerMux.Get(ref value);
                    // Each latch read or write is followed by a SystemTimer.Tarry(0.004) wait,
                    // which also makes every property access cost one wait.
                    SystemTimer.Tarry(0.004);
                }
                return value;
            }

            set
            {
                if (ml_TriggerMux != null && ml_TriggerMux.Bound)
                {
                    ml_TriggerMux.Set(value);
                    SystemTimer.Tarry(0.004);
                }

            }
        }

        public bool ValidHardware
        {
            get
            {
                // True only after Bind opened the session, so in simulated mode this stays false.
                return (m_MMRXInputDigitizerIOSession != null) ? true : false;
            }
        }

        /// <summary>
        /// Only a latch byte of exactly 0x01 reads as true. Any other byte, or a null or unbound
        /// latch, reads as false. Writes store 0x01 or 0x00.
        /// </summary>
        private bool MMRXInputDigitizerDisablePreTriggerData
        {
            get
            {
                if (ml_DisablePretriggerData != null && ml_DisablePretriggerData.Bound)
                {
                    byte value = 0x00;
                    ml_DisablePretriggerData.Get(ref value);
                    SystemTimer.Tarry(0.004);
                    if (value == 0x01)
                    {
                        return true;
                    }

                    return false;
                }
                return false;
            }
            set
            {
                if (ml_DisablePretriggerData != null && ml_DisablePretriggerData.Bound)
                {
                    if (value == true)
                    {
                        ml_DisablePretriggerData.Set(0x01);
                    }
                    else
                    {
                        ml_DisablePretriggerData.Set(0x00);
                    }

                    SystemTimer.Tarry(0.004);
                }
            }
        }

        /// <summary>
        /// Uses the same byte-to-bool rule as the pretrigger property: only 0x01 is true, and a
        /// missing latch reads false and ignores writes.
        /// </summary>
        private bool MMRXInputDigitizerAutoArm
        {
            get
            {
                if (ml_AutoArm != null && ml_AutoArm.Bound)
                {
                    byte value = 0x00;
                    ml_AutoArm.Get(ref value);
                    SystemTimer.Tarry(0.004);
                    if (value == 0x01)
                    {
                        return true;
                    }

                    return false;
                }
                return false;
            }
            set
            {
                if (ml_AutoArm != null && ml_AutoArm.Bound)
                {
                    if (value == true)
                    {
                        ml_AutoArm.Set(0x01);
                    }
                    else
                    {
                        ml_AutoArm.Set(0x00);
                    }

                    SystemTimer.Tarry(0.004);
                }
            }
        }

        public MMRXInputDigitizerTrigger()
        {
            m_MMRXInputDigitizerReceiver = null;
        }

        /// <summary>
        /// The finalizer releases the driver session if Bind opened one.
        /// </summary>
        ~MMRXInputDigitizerTrigger()
        {

            if (m_MMRXInputDigitizerIOSession != null)
                m_MMRXInputDigitizerIOSession.Dispose();
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // A direct cast, so a registered object of another type throws InvalidCastException
            // here. The receiver's DriverName is needed to open the session below.
            m_MMRXInputDigitizerReceiver = (MMRXInputDigitizerReceiver)hwMgr.GetHardware("MMRXInputDigitizerReceiver");
            ml_DisablePretriggerData.Bind(hwMgr);
            ml_TriggerMux.Bind(hwMgr);
            ml_AutoArm.Bind(hwMgr);

            // Reset first so that a Bind in simulated mode always leaves the session null.
            m_MMRXInputDigitizerIOSession = null;

            if (!SimulatedHardware)
            {
                try
                {
                    m_MMRXInputDigitizerIOSession = new IOSession(m_MMRXInputDigitizerReceiver.DriverName,
                                                                System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite, true);
                }
                catch
                {
                    // Any exception from opening the driver is turned into a null session, so the
                    // single throw below reports every open failure the same way.
                    m_MMRXInputDigitizerIOSession = null;
                }

                if (m_MMRXInputDigitizerIOSession == null)
                {
                    throw new Exception("Unable to open MMRX Input Digitizer trigger device driver ");
                }
            }
        }

        public override void Init()
        {
            // Nothing happens without an open session, so simulated hardware keeps whatever latch
            // state it has.
            if (m_MMRXInputDigitizerIOSession != null)
            {
                // Disable Pre Trigger Data Mode

                MMRXInputDigitizerDisablePreTriggerData = true;

                // Disable AutoArm Mode

                MMRXInputDigitizerAutoArm = false;

                // Disable External Trigger Mode

                ExternalTrigger = 0x00000000;
            }
        }

        /// <summary>
        /// Each latch is read first and written only if it differs from the wanted value, which
        /// skips the write and its wait. The arguments are not used. Returns false only when no I/O
        /// session is open.
        /// </summary>
        public bool SetupTrigger(SacqTriggerConfig config, int rxChan, AbortHandler abortHandler)
        {
            bool status = false;

            if (m_MMRXInputDigitizerIOSession != null)
            {
                // Disable Pre Trigger Data Mode

                if (MMRXInputDigitizerDisablePreTriggerData == false)
                {
                    MMRXInputDigitizerDisablePreTriggerData = true;
                }

                // Enable AutoArm Mode

                if (MMRXInputDigitizerAutoArm == false)
                {
                    MMRXInputDigitizerAutoArm = true;
                }

                // Disable External Trigger Mode

                if (ExternalTrigger != 0x00000000)
                {
                    ExternalTrigger = 0x00000000;
                }

                status = true;
            }

            return status;
        }

        /// <summary>
        /// Returns true without using its arguments or touching hardware.
        /// </summary>
        public bool ArmTrigger(SacqTriggerConfig trigger, int rxChan, AbortHandler abortHandler)
        {
            return true;
        }


        /// <summary>
        /// Always reports OK, whatever the arguments.
        /// </summary>
        public SacqReturnCODE VerifyTrigger(SacqTriggerConfig trigger, int rxChan, AbortHandler abortHandler)
        {
            return SacqReturnCODE.sacqReturnOK;
        }


        /// <summary>
        /// The trigger config is not used. The result only tells whether a session was open, and
        /// auto-arm is written only when it currently reads true.
        /// </summary>
        public bool ShutdownTrigger(SacqTriggerConfig trigger)
        {
            if (m_MMRXInputDigitizerIOSession != null)
            {
                // Disable AutoArm Mode

                if (MMRXInputDigitizerAutoArm == true)
                {
                    MMRXInputDigitizerAutoArm = false;
                }
                return true;
            }
            return false;
        }
    }
}
