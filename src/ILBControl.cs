using System;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// Gives function for servicing the ILB SRQn interrupt
    /// </summary>
    /// <remarks>
    /// The ILB (Instrument Local Bus) uses Interrupts 
    /// for alerting software that the ILB system controller 
    /// (DSB, or TE control board) needs attention.  By 
    /// definition, Physics software is a secondary state machine
    /// running within a primary state machine.  The ILB code
    /// provides a way to alter the primary execution in 
    /// response to an asynchronous ILB interrupt.  As a result, 
    /// the software is able to service the request without
    /// waiting for the primary state machine to check some
    /// sort of ILB requested flag.
    /// </remarks>
    public class ILBControl : LogicalMeasHW
    {
		/// <summary>
		/// VendorId and DeviceId overlay the low and high 16 bits of LongField, so one 32-bit read
		/// fills both. This assumes a little-endian layout.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 4)]
        private class UIntToPciIds
        {
            [FieldOffset(0)]
            public UInt32 LongField;

            [FieldOffset(0)]
            public UInt16 VendorId;
            [FieldOffset(2)]
            public UInt16 DeviceId;
        }

        /// <summary>
        /// Passed as the wait time, -1 blocks until an interrupt arrives. LO_UNLOCK_WAIT limits the
        /// wait to 700 while an LO unlock abort is pending.
        /// </summary>
        private const Int32 INFINITE_WAIT = -1;
        private const Int32 LO_UNLOCK_WAIT = 700;

        private const UInt16 WBU_ILB_ID = 0xd04;
        private const UInt16 AGILENT_ID = 0x15bc;

        #region Private Thread Management
        private enum ThreadState
        {
            Undefined = 0,
            Shuttingdown,
            Running
        };
        #endregion


         #region Constructors
        /// <summary>
        /// Constructor 
        /// </summary>
        public ILBControl()
        {
            //
            //	This thread manages the ILB interrupts
            //
            m_Thread = new Thread(new ThreadStart(this.QueueOnInterrupt));
            m_Thread.CurrentCulture = PhysicsCulture.DefaultCulture;
            //
            //	Looks like we are starting out undefined...
            //
            m_State = ThreadState.Undefined;
            // Shutdown waits this long (ms) for the thread to exit before it interrupts the thread
            // and waits without limit.
            m_JoinWaitMs = 1000;
        }
        #endregion

        // =====================================================================
        // Overrides:
        // =====================================================================

        #region Overrides
        public override void Bind(HardwareManager hardwareManager)
        {
            IlbSrqnLatch.Bind(hardwareManager);
            IlbSyncLatch.Bind(hardwareManager);
            IlbWaitLatch.Bind(hardwareManager);
            return;
        }

        public override void Init()
        {
            // A Thread can only be started once. After Shutdown the state goes back to Undefined,
            // so calling Init again makes a new thread when the old one has already been started.
            if (m_Thread != null && m_State != ThreadState.Running)
            {
                if (this.m_Thread.ThreadState != System.Threading.ThreadState.Unstarted)
                {
                    this.m_Thread = new Thread(new ThreadStart(this.QueueOnInterrupt));
                }
                this.m_Thread.Name = "SRQnInterrupt" + this.Suffix;
                this.m_Thread.Priority = ThreadPriority.Normal;
                this.m_Thread.CurrentCulture = PhysicsCulture.DefaultCulture;
                this.m_State = ThreadState.Running;

                this.m_Thread.Start();
            }
            return;
        }

        public override void Shutdown()
        {
            // Setting Shuttingdown first makes the loop in QueueOnInterrupt exit. Cancelling the
            // queue then releases the blocking wait so the Join can finish.
            if (m_Thread != null && ThreadState.Running == m_State)
            {
                m_State = ThreadState.Shuttingdown;

                CancelInterruptQueue();
                StopQueueThread();

                m_State = ThreadState.Undefined;
            }
        }
        #endregion

        public void AssemblyUpdate(string sourceFile, EepromLatch JTAGIoPort, UpdateDevice deviceType, Int32 numChainDevices, Int32 deviceChainPosition)
        {
            Int32 status = INFINITE_WAIT;
            // The monitor is entered here, and every exit path below releases it exactly once: the
            // catch path, the status check, and the final exit.
            Monitor.Enter(this);

            // only perform update if object is is running.
            if (ThreadState.Running == m_State)
            {
                try
                {
                    // disable SRQn interrupt to avoid crash if scpi command received.
                    SRQDisable();

                    // tell the hardware to isolate the TE board from the ILB and set the port to output as we are going to drive it
                    byte zero = 0;
                    JTAGIoPort.Set(1, BitConverter.GetBytes((Int16)zero), 0);

                    switch (deviceType)
                    {
                        case UpdateDevice.XilinxPROM:
                            XsvfHandler handler = new XsvfHandler(sourceFile, JTAGIoPort);
                            status = handler.XsvfExecute();
                            break;
                        case UpdateDevice.PSoC3Flash:

                            PSoC3HexJtagParser parser = new PSoC3HexJtagParser(JTAGIoPort);
                            status = parser.PsocJtagProgram(sourceFile, numChainDevices, deviceChainPosition);
                            break;
                        default:
                            throw new Exception("ILBControl.AssemblyUpdate() - Unsupported device type");
                    }

                    SyncIo();
                    SRQEnable();
                }
                catch (Exception ex)
                {
                    // The lock is released before SyncIo and SRQEnable run. Both of them take the
                    // lock again themselves.
                    Monitor.Exit(this);
                    SyncIo();
                    SRQEnable();
                    // Rethrowing with "throw ex" resets the stack trace to this point.
                    throw ex;
                }
            }

            // A status of 0 means success. Any other value, including -1 when the object is not
            // running, throws with that code.
            if (status != 0)
            {
                Monitor.Exit(this);
                throw new Exception(String.Format("ILBControl.AssemblyUpdate() - Error Code: {0}", status.ToString()));
            }

            Monitor.Exit(this);
        }

        public void AssemblyUpdate(string sourceFile, EepromLatch JTAGIoPort)
        {
            AssemblyUpdate(sourceFile, JTAGIoPort, UpdateDevice.XilinxPROM, 0, 0);
        }

        public Boolean JTAGcapable()
        {

            UIntToPciIds idStruct = new UIntToPciIds();

            try
            {
                // If the identify call fails or throws, the ids are left as zero, so the method
                // reports that the device is not JTAG capable.
                if (IlbSyncLatch.Ctrl(SyncIoCmdCodes.SyncIo_Identify_Device, ref idStruct.LongField) != 0)
                {
                    idStruct.LongField = 0;
                }

            }
            catch
            {
                idStruct.LongField = 0;
            }

            if (idStruct.VendorId == AGILENT_ID && idStruct.DeviceId == WBU_ILB_ID)
            {
                return true;
            }
            else
            {
                return false;
            }      
        }

        public void SRQEnable()
        {
            Monitor.Enter(this);

            try
            {
                Int32 en = 1;   // enable SRQn interrupt
                IlbSrqnLatch.Ctrl(SrqnCmdCodes.Write_ConfigReg, ref en);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public void SRQDisable()
        {
            Monitor.Enter(this);

            try
            {
                Int32 dis = 0;	// disable SRQn interrupt
                IlbSrqnLatch.Ctrl(SrqnCmdCodes.Write_ConfigReg, ref dis);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// FlushIo - Flush Instrument Local Bus I/O.
        /// </summary>
        /// <remarks>
        /// DSB sends a stream of ILB register settings on every update.
        /// These register settings control the Digital Up Converter, 
        /// Attenuators, RF Switches, and other devices.  The UliX ILB 
        /// driver uses buffering so that cumulative changes can be sent 
        /// quickly, rather than on almost every function call.  Physics
        /// software calls this function at points where any delay or 
        /// latency in execution must not occur.
        /// </remarks>
        public void FlushIo()
        {
            // SyncIo runs only when the driver reports a positive count for the flush begin.
            if(0 < IlbSyncLatch.Ctrl(SyncIoCmdCodes.SyncIo_FlushBegin))
            {
                SyncIo();
            }
        }

        /// <summary>
        /// Tell the ULIx driver to buffer I/O operations until SyncIo().
        /// </summary>
        /// <remarks>
        /// DSB sends a stream of ILB register settings.  Those register 
        /// settings control the Digital Up Converter, Attenuators, RF 
        /// Switches, and other devices.  However, the ILB driver provides 
        /// a port for sending only a request to write to a hardware 
        /// register.  The request calls take time to send, many though the 
        /// settings are the same as those already sent.  Our solution is 
        /// to enable our driver buffering which accumulates the unique 
        /// register write changes between calls to SyncIo() or FlushIo().
        /// </remarks>
        public void EnableBufferQueue()
        {
            IlbSyncLatch.Ctrl(SyncIoCmdCodes.SyncIo_EnableCmdLog);
        }

        /// <summary>
        /// Tell the ULIx driver to stop buffering I/O operations until SyncIo().
        /// </summary>
        /// <remarks>
        /// In the ULIx driver implementation, a call to DisableBufferQueue
        /// requires a buffer flush of its cumulative writes, prior to disabling 
        /// the buffering.
        /// </remarks>
        public void DisableBufferQueue()
        {
            IlbSyncLatch.Ctrl(SyncIoCmdCodes.SyncIo_DisableCmdLog);
        }

        /// <summary>
        /// Send buffered I/O operations.
        /// SyncIo - Synchronize Instrument Local Bus I/O.
        /// </summary>
        /// <remarks>
        /// DSB sends a stream of ILB register settings.  Those register settings
        /// control the Digital Up Converter, Attenuators, RF Switches, and other
        /// devices.  However, the ILB driver provides a port for sending only a 
        /// request to write to hardware register, These requests calls take time 
        /// to send, many though the settings are the same as those already sent.
        /// Our solution is to buffer the write AND make this new function for 
        /// Physics to call at key delay points to flush the unique cumulative 
        /// register write changes, on demand.
        ///
        /// In the ULIx driver the EnableBufferQueue() and QueueSyncIo() are both
        /// implemented in the SyncIo function.
        /// It's expected that SyncIo will always return success 
        /// (SyncIo_Err_Success == 0).
        /// </remarks>
        public void SyncIo()
        {
            try
            {
                // Get stores the result in er, and a value of 0 after the call is treated as a
                // SyncIo failure.
                byte er = 0;        // Don't perform any SyncIo operation
                IlbSyncLatch.Get(ref er);
                if (er == 0)
                {
                    throw new Exception("ILBControl.SyncIo() - IlbSyncLatch.Get() error");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ILBControl.SyncIo() - Exception occurred: ", ex);
            }
        }

        /// <summary>
        /// Delay by a number of seconds.
        /// </summary>
        /// <remarks>
        /// This is the preferred way to delay because the delay
        /// is constrained to the device and not the processing time of 
        /// opening a process space and returning.  As a result, the 
        /// amount of time the instrument will actually delay is 
        /// predictable because it is hardware driven.
        /// </remarks>
        public void IoWait(double seconds)
        {
            try
            {
                // The double's raw bits are sent as a UInt64, so the latch gets its IEEE 754 bit
                // pattern and not a converted integer. For example, 1.0 is sent as
                // 0x3FF0000000000000.
                LogicalMeasHW.DoubleToUInt64 u = new LogicalMeasHW.DoubleToUInt64();

                u.DoubleField = seconds;

                IlbWaitLatch.Set(u.UInt64Field);
            }
            catch (Exception ex)
            {
                throw new Exception("ILBControl.IoWait() - Exception occurred: ", ex);
            }
        }
        #region Private Implementation

        #region Thread Functions
        /// <summary>
        /// Service ILB requests
        /// </summary>
        private void QueueOnInterrupt()
        {
            // The loop keeps running after an exception, which is reported and traced, so a driver
            // error that repeats every time would be reported on every pass.
            while (m_State == ThreadState.Running)
            {
                Int32 waitTime;
                try
                {
                    // if LOUnlockAbortPending, then wait until timer expires
                    if (m_StatusReporter.GetLOUnlockAbortPending())
                    {
                        waitTime = LO_UNLOCK_WAIT;
                    }
                    else
                    {
                        waitTime = INFINITE_WAIT;
                    }

                    // A result of 0 means an SRQn interrupt arrived within waitTime, so the event
                    // is raised.
                    if (this.IlbSrqnLatch.Ctrl(SrqnCmdCodes.Read_Wait_Pending_LastShot, ref waitTime) == 0)
                    {
                        this.FireIlbEvent(SRQnInterrupt);    // fire ilb interrupt    
                    }

                    // The LO unlock timeout is checked on every pass, including passes after the
                    // 700 wait expired with no interrupt.
                    if (m_StatusReporter.LOUnlockTimedOut())
                    {
                        FireIlbEvent(LOUnlockAbort);    // fire ilb LOUnlockAbort
                    }
                }
                catch (Exception ex)
                {
                    insertError(ReportEnumType.REPORT_MEAS_CFGR_ERROR_TUNING_TIMED_OUT, ex.Message);
                    PhysicsTrace.Trace(TraceEventType.Critical, "ILBControl.QueueOnInterrupt() - Unhandled exception occurred: " + ex.Message);
                }
            }
        }

        private void FireIlbEvent(EventHandler eventHandler)
        {
            //
            //	A critical section that has many critical sections inside. Ugly but unavoidable
            //
            Monitor.Enter(this);

            try
            {
                LogicalMeasHW.FireEvent(eventHandler, this);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        private void CancelInterruptQueue()
        {
            Monitor.Enter(this);
            try
            {
                SRQDisable();
                IlbSrqnLatch.Ctrl(SrqnCmdCodes.Off_Queue_Active);
            }
            catch (Exception ex)
            {
                throw new Exception("ILBControl.CancelInterruptQueue() - Unhandled exception: ", ex);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        private void StopQueueThread()
        {
            try
            {
                if (m_Thread != null)
                {
                    // If the thread does not exit within m_JoinWaitMs, Interrupt only breaks a
                    // managed wait and the following Join has no timeout.
                    if (!m_Thread.Join(m_JoinWaitMs))
                    {
                        m_Thread.Interrupt();
                        m_Thread.Join();
                    }
                }
                else
                {
                    throw new Exception("ILBControl.StopQueueThread() - SRQ_n thread is null");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ILBControl.StopQueueThread() - Unhandled exception: ", ex);
            }
        }
        #endregion

        /// <summary>
        /// Callers must pair true and false calls on the same thread. An unmatched false throws
        /// SynchronizationLockException.
        /// </summary>
        public void LockIlbThread(Boolean lockState)
        {
            if (lockState)
            {
                Monitor.Enter(this);
            }
            else
            {
                Monitor.Exit(this);
            }
        }
        #endregion

        #region Public Member Data
        //
        //	Sending anything to this latch writes a 0 to the ILB configuration
        //	register. That registers the SRQn interrupt.
        //
        public Latch	IlbSrqnLatch;
        //
        //	Sending anything to this latch does an ILB SyncIo.  This can be 
        //	notified by returning an error to this latch's ctrl method.
        //
        public Latch	IlbSyncLatch;
        //
        //	Sending a Uint64 containing bit-wise representation of a delay,
        //	to this latch will cause the ILB to wait for the given interval.
        //
        public Latch	IlbWaitLatch;

        public event EventHandler SRQnInterrupt;

        public event EventHandler LOUnlockAbort;
        #endregion

        #region Private Member Data
        private Thread              m_Thread;
        private ThreadState         m_State;
        private int                 m_JoinWaitMs;
        #endregion
    }
}
