/*
 * Moves FIFO data and waits for hardware interrupts through an overlapped driver session,
 * m_Session, and sends a DMA channel control request before every read or write. Each read or
 * write takes the shared Mutex and reads the abort event from m_currentAbortHandler. It then
 * issues the channel request and the transfer on the same overlap context, and waits in EndIO
 * unless that context is in no-wait mode. In no-wait mode the call returns with I/O still in
 * flight and the buffer still pinned; the caller finishes it with WaitForReadOverlapDone or
 * WaitForWriteOverlapDone and releases it with PostAcqCleanup. Callers can swap in their own
 * overlap contexts through the Set...OverlapInfo methods, and the FIFO target addresses change
 * when ConfigureForSource runs.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;



namespace HADS
{
    /// <summary>
    /// Implements a driver port specific to the Feldspar compatible hardware.
    /// </summary>
    public class FeldsparDirectDriverPort: DriverPort
    {
        /// <summary>
        /// Device control codes passed to BeginControl: the first starts the interrupt wait in
        /// WaitForEvent, the second selects the DMA channel in SetDmaChannel.
        /// </summary>
        private const uint IOCTL_PHYSICS_WAIT4IRQ = 2252820;
        private const uint IOCTL_PHYSICS_SET_DMA_CHANNEL = 2269208;
        /// <summary>
        /// Compared with GetLastError after a read fails, so that a cancelled read counts as
        /// success.
        /// </summary>
        private const int ERROR_OPERATION_ABORTED = 995;

        /// <summary>
        /// FIFO target addresses compared with == by the channel B test in ReadFifo and by the two
        /// FIFO check methods; the constructor builds them with first argument 1 and
        /// ConfigureForSource rebuilds them with 3.
        /// </summary>
        private uint m_dataMaskWrite;
        private uint m_dataMaskChA;
        private uint m_dataMaskChB;


        /// <summary>
        /// Each direction has a default and an active context; the I/O methods use the active one,
        /// and the Set...OverlapInfo methods point it at a caller's context or back at the default.
        /// </summary>
        private HwMgr.OverlapInfo<int> m_DefaultWriteFifoContext;
        private HwMgr.OverlapInfo<int> m_WriteFifoContext;

        private HwMgr.OverlapInfo<int> m_DefaultReadFifoContext;
        private HwMgr.OverlapInfo<int> m_ReadFifoContext;

        private HwMgr.OverlapInfo<int> m_DefaultEventContext;
        private HwMgr.OverlapInfo<int> m_EventContext;


        /// <summary>
        /// Constructor
        /// </summary>
        public FeldsparDirectDriverPort()
		{
            m_dataMaskWrite = Port.BuildTarget(1u, 1u, 0u);
            m_dataMaskChA = Port.BuildTarget(1u, 2u, 0u);
            m_dataMaskChB = Port.BuildTarget(1u, 3u, 0u);

            m_DefaultWriteFifoContext = new HwMgr.OverlapInfo<int>();
            // Until a Set...OverlapInfo call, the active context is the default object itself.
            m_WriteFifoContext = m_DefaultWriteFifoContext;

            m_DefaultReadFifoContext = new HwMgr.OverlapInfo<int>();
            m_ReadFifoContext = m_DefaultReadFifoContext;

            m_DefaultEventContext = new HwMgr.OverlapInfo<int>();
            m_EventContext = m_DefaultEventContext;
        }

        /// <summary>
        /// Ignores its argument, so GetDeviceInfo has nothing to return but null.
        /// </summary>
        public override void SetDeviceInfo(HwMgr.Devices.HardwareDevice devInfoIn)
        {
            //----
            //  We leave setting the device info to feldspar until later.
            //----
        }

        public override HwMgr.Devices.HardwareDevice GetDeviceInfo()
        {
            return null;
        }

        /// <summary>
        /// Reads data from a FIFO.
        /// </summary>
        /// <param name="target"> Port Address</param>
        /// <param name="length">Number of int to read</param>
        /// <param name="data">Data Array for the data to read.  </param>
        /// <param name="offset">Start index</param>
        public override void ReadFifo(uint target, int length, int[] data, int offset)
        {
            // A zero timeout reaches the inner read, which turns it into an infinite wait.
            ReadFifo(target, length, data, offset, 0, null);
        }


        public override void ReadFifo(uint target, int length, int[] data, int offset, int msTimeout, System.Threading.WaitHandle abortEvent)
        {
            // Mutex is held from pinning the buffer through the whole read; the inner overload
            // takes it again and releases that hold before this finally releases this one.
            Mutex.WaitOne();
            try
            {
                // Pins the array from offset in the read context so the driver can DMA into it;
                // the inner read unpins it with CleanupBuffer only when the context waits for
                // completion.
                m_ReadFifoContext.SetupBuffer(data, offset);
                HwMgr.SafePinnedObject dest = m_ReadFifoContext.PinnedDataBuffer;

                ReadFifo(target, length, dest, msTimeout, abortEvent);
            }
            finally
            {
                Mutex.ReleaseMutex();
            }
        }

        public override void FlushFifo(uint target, int length, int msTimeout, System.Threading.WaitHandle abortEvent)
        {
            // Nothing is flushed; the call returns at once.
            return;
        }

        /// <summary>
        /// This hardware reports no FIFO fill level, so no data is reported as waiting.
        /// </summary>
        public override uint CheckFifo(uint target, int msTimeout, System.Threading.WaitHandle abortEvent)
        {
            return 0;
        }

        public void ReadFifo(uint target, int length, HwMgr.SafePinnedObject data, int msTimeout, System.Threading.WaitHandle abortEvent)
        {
            // Channel 3 is used only for the channel B target; every other target, the write
            // target included, reads on channel 2.
            uint dmaChannel = 2;        // Channel A is the default
            if (target == m_dataMaskChB)
            {
                dmaChannel = 3;
            }
            // Holds only the current abort handler's event, so EndIO wakes on it as well as on I/O
            // completion.
            List<WaitHandle> waitHandles = new List<WaitHandle>();
            bool abortHdlrFault = false;

            try
            {
                Mutex.WaitOne();
                if (m_currentAbortHandler != null)
                    waitHandles.Add(m_currentAbortHandler.getAbortEvent(ref abortHdlrFault));
                // If getting the abort event faulted, the read returns without error and without
                // touching the device; the finally still releases the handler.
                if (abortHdlrFault)
                    return;

                // First, tell the DD which VD_DMA_CHANNEL_A or VD_DMA_CHANNEL_B to use.
                if (!SetDmaChannel(dmaChannel, m_ReadFifoContext, msTimeout))
                    return;

                // The channel request ran on this same overlap context, so it has to complete
                // before the overlap is cleared for the read; a failed channel request already
                // returned silently above.
                m_ReadFifoContext.ClearOverlap();

                // Length counts 32-bit values, so the byte count is four times it, e.g. 1024
                // values ask for 4096 bytes.
                NativeWrapper.IOResult ioResult = m_Session.BeginRead(data, (uint)length * 4, m_ReadFifoContext);
                if (ioResult.IOPending)
                {
                    // In no-wait mode nothing below waits: the read stays in flight after return,
                    // and WaitForReadOverlapDone finishes it.
                    if (m_ReadFifoContext.WaitForCompletion)
                    {
                        // A timeout of zero or below means wait without limit.
                        int waitMsTimeout = msTimeout > 0 ? msTimeout : System.Threading.Timeout.Infinite;
                        int result = m_Session.EndIO(ioResult, waitHandles, waitMsTimeout);
                        switch (result)
                        {
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Completion:
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Abort:
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Timeout:
                                
                                // if we Timed out or Aborted, then cancel io. Otherwise, don't, because we've already done it.
                                if (result != (int)NativeWrapper.WaitForCompletionOrAbort.Completion)
                                {
                                    m_Session.CancelIO();
                                }

                                uint retVal;
                                // GetResult reports the outcome of the transfer itself, also after
                                // a cancel.
                                if (!m_Session.GetResult(ioResult, out retVal))
                                {
                                    int le = m_Session.GetLastError();
                                    // A transfer cancelled after a timeout or abort fails with
                                    // this code and ends like a success, so the caller gets no
                                    // exception.
                                    if (le == ERROR_OPERATION_ABORTED)
                                    {
                                        /* if we're aborting for some reason, return as if successful */
                                        break;
                                    }
                                    else
                                    {
                                        throw new System.Exception("FeldsparDirectDriverPort::ReadFifo: DMA failed");
                                    }
                                }
                                break;

                            // Any other EndIO result is an error and throws.
                            default:
                                throw new System.Exception("FeldsparDirectDriverPort::ReadFifo: EndIO failed");
                        }
                    }
                }
                else
                {
                    if (ioResult.CompletedSynchronously)
                    {
                        // it completed already as a success;
                        return;
                    }
                    // A read that neither went pending nor completed is only traced; the method
                    // returns normally.
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("DriverPort::ReadFromFifo - Read error: {0}", ioResult.ErrorCode));
                }
            }
            finally
            {
                // Runs on every path, the early returns included, balancing the getAbortEvent call
                // made at the start.
                if (m_currentAbortHandler != null)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }

                // Unpins the buffer only after a waited read; in no-wait mode it stays pinned for
                // the running DMA until PostAcqCleanup.
                if (m_ReadFifoContext.WaitForCompletion)
                {
                    m_ReadFifoContext.CleanupBuffer();
                }

                Mutex.ReleaseMutex();
            }
        }
       	
        
        /// <summary>
        /// These three wait on the active context for their direction to finish I/O started in
        /// no-wait mode; see WaitForOverlapDone.
        /// </summary>
        public override bool WaitForReadOverlapDone(int msTimeout)
        {
            return WaitForOverlapDone(msTimeout, m_ReadFifoContext);
        }

        public override bool WaitForWriteOverlapDone(int msTimeout)
        {
            return WaitForOverlapDone(msTimeout, m_WriteFifoContext);
        }


        public override bool WaitForEventOverlapDone(int msTimeout)
        {
            return WaitForOverlapDone(msTimeout, m_EventContext);
        }

        /// <summary>
        /// Same steps as the SafePinnedObject overload, but into caller-owned memory at data, which
        /// must stay valid until the read ends, also after return in no-wait mode.
        /// </summary>
        public override void ReadFifo(uint target, int length, IntPtr data, int msTimeout, System.Threading.WaitHandle abortEvent)
        {
            uint dmaChannel = 2;        // Channel A is the default
            if (target == m_dataMaskChB)
            {
                dmaChannel = 3;
            }
            List<WaitHandle> waitHandles = new List<WaitHandle>();
            bool abortHdlrFault = false;

            try
            {
                Mutex.WaitOne();
                if (m_currentAbortHandler != null)
                    waitHandles.Add(m_currentAbortHandler.getAbortEvent(ref abortHdlrFault));
                if (abortHdlrFault)
                    return;

                // First, tell the DD which VD_DMA_CHANNEL_A or VD_DMA_CHANNEL_B to use.
                if (!SetDmaChannel(dmaChannel, m_ReadFifoContext, msTimeout))
                    return;

                m_ReadFifoContext.ClearOverlap();

                NativeWrapper.IOResult ioResult = m_Session.BeginRead(data, (uint)length * 4, m_ReadFifoContext);
                if (ioResult.IOPending)
                {
                    if (m_ReadFifoContext.WaitForCompletion)
                    {
                        int waitMsTimeout = msTimeout > 0 ? msTimeout : System.Threading.Timeout.Infinite;
                        int result = m_Session.EndIO(ioResult, waitHandles, waitMsTimeout);
                        switch (result)
                        {
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Completion:
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Abort:
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Timeout:
                                
                                // if we Timed out or Aborted, then cancel io. Otherwise, don't, because we've already done it.
                                if (result != (int)NativeWrapper.WaitForCompletionOrAbort.Completion)
                                {
                                    m_Session.CancelIO();
                                }

                                uint retVal;
                                if (!m_Session.GetResult(ioResult, out retVal))
                                {
                                    int le = m_Session.GetLastError();
                                    if (le == ERROR_OPERATION_ABORTED)
                                    {
                                        /* if we're aborting for some reason, return as if successful */
                                        break;
                                    }
                                    else
                                    {
                                        throw new System.Exception("FeldsparDirectDriverPort::ReadFifo: DMA failed");
                                    }
                                }
                                break;

                            default:
                                throw new System.Exception("FeldsparDirectDriverPort::ReadFifo: EndIO failed");
                        }
                    }
                }
                else
                {
                    if (ioResult.CompletedSynchronously)
                    {
                        // it completed already as a success;
                        return;
                    }
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("DriverPort::ReadFromFifo - Read error: {0}", ioResult.ErrorCode));
                }
            }
            finally
            {
                if (m_currentAbortHandler != null)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }

                if (m_ReadFifoContext.WaitForCompletion)
                {
                    m_ReadFifoContext.CleanupBuffer();
                }

                Mutex.ReleaseMutex();
            }
        }
       	
        
        /// <summary>
        /// Writes data to the FIFO
        /// </summary>
        /// <param name="target">Data Port to write to</param>
        /// <param name="length">Length of the data array.  </param>
        /// <param name="data">Array containing the data to write</param>
        /// <param name="offset">Start Index</param>
        public override void WriteFifo(uint target, int length, int[] data, int offset, int msTimeout, System.Threading.WaitHandle abortEvent)
        {
            // Takes the channel from bits 24 and 25 of target, e.g. a target of 0x03000000 selects
            // channel 3; unlike reads, no stored target is compared.
            uint dmaChannel = (target >> 24) & 3u;

            bool abortHdlrFault1 = false;


            try
            {
                // Mutex is taken before the abort event and channel request, so no other transfer,
                // all of which take it, can change the DMA channel between the request and the
                // write.
                Mutex.WaitOne();

                List<WaitHandle> waitHandles = new List<WaitHandle>();
                
                if (m_currentAbortHandler != null)
                    waitHandles.Add(m_currentAbortHandler.getAbortEvent(ref abortHdlrFault1));
                if (abortHdlrFault1)
                    return;

                // First, tell the DD which VD_DMA_CHANNEL_A or VD_DMA_CHANNEL_B to use.
                if (!SetDmaChannel(dmaChannel, m_WriteFifoContext, msTimeout))
                    return;
                // Pins data from offset for the DMA; as for reads, the finally unpins it only when
                // the context waits for completion.
                m_WriteFifoContext.SetupBuffer(data, offset);

                m_WriteFifoContext.ClearOverlap();

                // The byte count is four per value, as for reads.
                NativeWrapper.IOResult ioResult = m_Session.BeginWrite(m_WriteFifoContext.PinnedDataBuffer, (uint) length * 4, m_WriteFifoContext);
                if (ioResult.IOPending)
                {
                    if (m_WriteFifoContext.WaitForCompletion)
                    {
                        int waitMsTimeout = msTimeout > 0 ? msTimeout : System.Threading.Timeout.Infinite;
                        int result = m_Session.EndIO(ioResult, waitHandles, waitMsTimeout);
                        switch (result)
                        {
                            // Unlike ReadFifo, no outcome of the wait throws; a timeout, abort or
                            // unexpected result is traced and the write is cancelled.
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Completion:
                                break;
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Abort:
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Timeout:
                            default:
                                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "FeldsparDirectDriverPort::WriteFifo - A time out, abort, or something unexpected happened while waiting for event");
                                if (!m_Session.CancelIO())
                                {
                                    int nError = m_Session.GetLastError();
                                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("FeldsparDirectDriverPort::WriteFifo - CancelIo failed with error: {0}", nError));
                                    // If the cancel itself fails, the error is traced and the
                                    // method still returns normally.
                                    return;
                                }
                                break;
                        }
                    }
                }
                else
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("FeldsparDirectDriverPort::WriteFifo - WriteFile failed with error: {0}", ioResult.ErrorCode));
                }
            }
            finally
            {
                if (m_currentAbortHandler != null)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }

                if (m_WriteFifoContext.WaitForCompletion)
                {
                    m_WriteFifoContext.CleanupBuffer();
                }

                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Wait a given number of microseconds.  
        /// </summary>
        /// <param name="microSeconds">number of microseconds to wait.</param>
        public override void Wait(int microSeconds)
        {
            // Converts to seconds, e.g. 250 microseconds become 0.00025.
            Agilent.Physics.Timing.SystemTimer.Tarry(microSeconds * 1E-6);
        }

        /// <summary>
        /// Clears the events raised by the hardware.
        /// </summary>
        public override void ClearEvents(int eventMask)
        {

            // The mask goes to a target built with Port.BuildTarget, whereas ClearEventsExt writes
            // the same mask to the raw target value 24.
            WriteRegister(Port.BuildTarget(1u, 0u, 24u), eventMask);
        }

        public void ClearEventsExt(int eventMask)
        {
            uint target = 24;
            WriteRegister(target, eventMask);
        }

        /// <summary>
        /// Cancels the async read through the driver. 
        /// </summary>
        public void CancelIO()
        {
            // Does not take Mutex, so it can run while another thread waits inside a read or write
            // that holds it; failures are traced and exceptions swallowed, never passed on.
            try
            {
                if (!m_Session.CancelIO())
                {
                    int nError = m_Session.GetLastError();
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("FeldsparDirectDriverPort::CancelIO() - Failed with error: {0}", nError));
                }
            }
            catch (System.Exception ex)
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("FeldsparDirectDriverPort::CancelIO() - {0}", ex.Message.ToString()));
            }
        }

        public void PostAcqCleanup()
        {
            try
            {
                Mutex.WaitOne();
                // Cancels only when either direction is in no-wait mode, because only then can a
                // transfer still be outstanding after its call returned.
                if (!m_WriteFifoContext.WaitForCompletion || !m_ReadFifoContext.WaitForCompletion)
                {
                    if (!m_Session.CancelIO())
                    {
                        int nError = m_Session.GetLastError();
                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("FeldsparDirectDriverPort::PostAcqCleanup - CancelIo failed with error: {0}", nError));
                    }
                }
            }
            finally
            {
                // Always unpins both buffers, after the cancel request above, releasing buffers
                // that no-wait transfers left pinned.
                m_WriteFifoContext.CleanupBuffer();
                m_ReadFifoContext.CleanupBuffer();

                Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Waits for the occurrence of an event given in eventmask, with a time out 
        /// given by msTimeout.
        /// </summary>
        /// <param name="eventMask">Mask of the event to wait for</param>
        /// <param name="msTimeout">Time out in milliseconds</param>
        /// <returns>-1 Time out; >=0 Event occurred</returns>
        public override int WaitForEvent(int eventMask, int msTimeout, System.Threading.WaitHandle abortEvent)
        {
            // Stays 0 unless a waited request completes, so 0 comes back with no session, on an
            // abort request, on unexpected results and in no-wait mode.
            int dwStatus = 0;

	        if (m_Session != null)
	        {
		        List<WaitHandle> waitHandles = new List<WaitHandle>();
		        Mutex mtx = Mutex;

                // Mutex is held only to take and reset the shared state, and is released before
                // the wait, which can last up to msTimeout.
                mtx.WaitOne();

                HwMgr.OverlapInfo<int> ctxEventP = m_EventContext;
                //We need to take a local copy of the AbortHandler.  Otherwise its possible the m_currentAbortHandler could be set to null
                //in another thread, and an exception would be thrown.
                Agilent.Physics.AbortHandler tempCurrentAbortHandler = m_currentAbortHandler;

                //Get the overlapped info back to default
                // A non-default event context is set by a DriverPortContext, whose Dispose releases
                // the hold it took on the mutex; only the one taken above is released here.
                m_EventContext = m_DefaultEventContext;
                // Both resets make a set event context and abort handler apply to this one wait
                // only; the next call starts from the defaults.
                m_currentAbortHandler = null;
                mtx.ReleaseMutex();

                //If an abort has been requested, don't do anything.
                if ((tempCurrentAbortHandler != null) && tempCurrentAbortHandler.abortRequested())
                {
                    // Returns 0 without issuing the request when an abort was already requested.
                    return 0;
                }

		        // wait for the Wait event to be signalled (by ISR).
		        uint eventMaskT = (uint)eventMask;	// fool the compiler.
                
                if (abortEvent != null)
                {
                    // Here the caller's abortEvent is a wake-up handle; the FIFO methods use only
                    // the abort handler's event.
                    waitHandles.Add(abortEvent);
                }

                ctxEventP.ClearOverlap();
                // The driver writes its result into this two-int buffer; only the first int is
                // read back.
                ctxEventP.SetupBuffer(new int[2], 0);

                // The event mask travels as the input buffer of the interrupt-wait control
                // request.
                NativeWrapper.IOResult ioResult = m_Session.BeginControl(
                    IOCTL_PHYSICS_WAIT4IRQ,
                    new HwMgr.SafePinnedObject(eventMaskT, 0, 0),
                    ctxEventP.PinnedDataBuffer,
                    ctxEventP);

                if (ioResult.IOPending)
                {
                    // In no-wait mode the request stays pending and 0 is returned;
                    // WaitForEventOverlapDone finishes it.
                    if (ctxEventP.WaitForCompletion)
                    {
                        // msTimeout goes to EndIO unchanged, unlike the FIFO paths, which turn
                        // zero or below into an infinite wait.
                        int result = m_Session.EndIO(ioResult, waitHandles, msTimeout);
                        switch (result)
                        {
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Completion:
                                dwStatus = ctxEventP.Data[0];
                                break;
                            // Abort and timeout cancel the pending request and surface as
                            // exceptions rather than as a return value.
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Abort:
                                m_Session.CancelIO();
                                throw new Agilent.CommonBaseband.HWControl.AbortException();
                            case (int)NativeWrapper.WaitForCompletionOrAbort.Timeout:
                                m_Session.CancelIO();
                                throw new Agilent.CommonBaseband.HWControl.TimeoutException();
                            // Any other result cancels the request and returns 0.
                            default:
                                m_Session.CancelIO();
                                break;
                        }
                    }
                }
                else
                {
                    if (!ioResult.CompletedSynchronously)
                    {
                        // A request that neither went pending nor completed is traced and reported
                        // as 0.
                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("INTERRUPT_SIGNAL error: {0}", ioResult.ErrorCode));
                        return 0;
                    }
                }
            }

            return dwStatus;
        }
        /// <summary>
        /// Rebuilds the three FIFO targets with first argument 3 after the base targets, so
        /// RXOutFIFOCheck, RXInFIFOCheck and the channel B test in ReadFifo compare against the new
        /// values.
        /// </summary>
        public override void ConfigureForSource()
        {
            // Call the base class's ConfigureForSource to build the base class's port targets
            base.ConfigureForSource();

            // Now build the target addresses for the FIFO IO ports
            m_dataMaskWrite = Port.BuildTarget(3u, 1u, 0u);
            m_dataMaskChA = Port.BuildTarget(3u, 2u, 0u);
            m_dataMaskChB = Port.BuildTarget(3u, 3u, 0u);
        }

        /// <summary>
        /// A null context, or one that is not an OverlapInfo&lt;int&gt;, fails the as cast and
        /// restores the default context.
        /// </summary>
        public override void SetWriteOverlapInfo(HwMgr.OverlapInfoBase overlapInfo)
        {
            if (overlapInfo as HwMgr.OverlapInfo<int> != null)
            {
                m_WriteFifoContext = overlapInfo as HwMgr.OverlapInfo<int>;
            }
            else
            {
                m_WriteFifoContext = m_DefaultWriteFifoContext;
            }
        }

        /// <summary>
        /// Same rule as SetWriteOverlapInfo, for reads.
        /// </summary>
        public override void SetReadOverlapInfo(HwMgr.OverlapInfoBase overlapInfo)
        {
            if (overlapInfo as HwMgr.OverlapInfo<int> != null)
            {
                m_ReadFifoContext = overlapInfo as HwMgr.OverlapInfo<int>;
            }
            else
            {
                m_ReadFifoContext = m_DefaultReadFifoContext;
            }
        }

        /// <summary>
        /// Same rule again; WaitForEvent also resets the event context to the default after each
        /// use.
        /// </summary>
        public override void SetEventOverlapInfo(HwMgr.OverlapInfoBase overlapInfo)
        {
            if (overlapInfo as HwMgr.OverlapInfo<int> != null)
            {
                m_EventContext = overlapInfo as HwMgr.OverlapInfo<int>;
            }
            else
            {
                m_EventContext = m_DefaultEventContext;
            }
        }

        /// <summary>
        /// Method that determines if the given port is an input on the hardware
        /// </summary>
        protected override bool RXOutFIFOCheck(uint target)
        {
            // True only for the channel A and channel B targets current at the time of the call.
            bool retVal = false;
            if (target == m_dataMaskChA ||
                target == m_dataMaskChB)
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Method that determines if the given port is an output on the hardware
        /// </summary>
        protected override bool RXInFIFOCheck(uint target)
        {
            // True only for the write target.
            bool retVal = false;
            if (target == m_dataMaskWrite)
            {
                retVal = true;
            }

            return retVal;
        }
        

        /// <summary>
        /// Callers hold Mutex; the request runs on the overlap context the following transfer uses,
        /// and this method gets and releases the abort event again itself.
        /// </summary>
        private bool SetDmaChannel(uint dmaChannelNumber, HwMgr.OverlapInfoBase overlapInfo, int msTimeout)
        {
            List<WaitHandle> waitHandles = new List<WaitHandle>();
            bool abortHdlrFault = false;

            try
            {
                NativeWrapper.IOResult ioResult = null;

                if (m_currentAbortHandler != null)
                    waitHandles.Add(m_currentAbortHandler.getAbortEvent(ref abortHdlrFault));
                if (abortHdlrFault)
                    return false;


                overlapInfo.ClearOverlap();
                // The channel number is the input buffer; no output buffer is given.
                ioResult = m_Session.BeginControl(
                        IOCTL_PHYSICS_SET_DMA_CHANNEL,
                        new HwMgr.SafePinnedObject(dmaChannelNumber, 0, 0),
                        new HwMgr.SafePinnedObject(null, 0, 0),
                        overlapInfo);
                if (ioResult.IOPending)
                {
                    int waitMsTimeout = msTimeout > 0 ? msTimeout : System.Threading.Timeout.Infinite;
                    int result = m_Session.EndIO(ioResult, waitHandles, waitMsTimeout);

                    switch (result)
                    {
                        case (int)NativeWrapper.WaitForCompletionOrAbort.Completion:
                            // it is done, we are okay to go on
                            break;
                        // Timeout, abort or any other result cancels and returns false, which
                        // makes the calling transfer return without error.
                        default:
                            if (!m_Session.CancelIO())
                            {
                                int lastError = m_Session.GetLastError();
                            }
                            return false;
                    }
                }
                else
                {
                    // A synchronous completion counts as success; anything else that did not go
                    // pending is traced and fails.
                    if (!ioResult.CompletedSynchronously)
                    {
                        PhysicsTrace.Trace(
                             System.Diagnostics.TraceEventType.Critical,
                             string.Format("FeldsparDirectDriverPort::WriteFifo - DeviceIoControl failed with error: {0}", ioResult.ErrorCode));
                        return false;
                    }
                }
            }
            finally
            {
                if (m_currentAbortHandler != null)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }
            }
            return true;

        }

        /// <summary>
        /// Waits on the context itself rather than on an IOResult; it takes no Mutex and unpins
        /// nothing, leaving that to PostAcqCleanup.
        /// </summary>
        private bool WaitForOverlapDone(int msTimeout, HwMgr.OverlapInfoBase overlapInfo)
        {
            bool abortHdlrFault = false;

            try
            {
                List<WaitHandle> waitHandles = new List<WaitHandle>();                
                if (m_currentAbortHandler != null)
                    waitHandles.Add(m_currentAbortHandler.getAbortEvent(ref abortHdlrFault));
                if (abortHdlrFault)
                    return false;

                // msTimeout is passed unchanged.
                int result = m_Session.EndIO(overlapInfo, waitHandles, msTimeout);
                switch (result)
                {
                    case (int)NativeWrapper.WaitForCompletionOrAbort.Completion:
                        break;
                    case (int)NativeWrapper.WaitForCompletionOrAbort.Abort:
                    case (int)NativeWrapper.WaitForCompletionOrAbort.Timeout:
                    default:
                        // Every outcome other than completion gives false, as does an abort-event
                        // fault above.
                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "FeldsparDirectDriverPort::WaitForOverlapDone - A time out, abort, or something unexpected happened while waiting for event");

                        return false;
                }
            }
            finally
            {
                if (m_currentAbortHandler != null)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }
            }
            return true;
        }
    }
}
