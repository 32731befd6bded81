/*
 * Runs one background worker thread that owns the source's control-stream DMA and its driver
 * events. Callers of StartCS, StopActivity and SWTrigger take this object's lock, set a request
 * event and call Monitor.Wait. The worker wakes from WaitAny on four request events and four
 * overlapped-I/O handles, takes the same lock, handles the event, then pulses and releases the
 * lock so the waiting caller can return. StartNonCS arms its trigger event waits directly. After a
 * start, only the stop request returns m_DmaThreadStatus to Idle.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Agilent.Physics;
using Agilent.Physics.InstrObj;
using Agilent.SAPhysics.CRFSPlay;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigGen
{

    public class SigGenDmaThread : LogicalMeasHW
    {
        /// <summary>
        /// Written by the worker on a stop: first with a fixed control value when in CS mode, then
        /// always with uint.MaxValue.
        /// </summary>
        public Latch m_FeldsparDmaControlLatch;
        /// <summary>
        /// How long Shutdown waits for the worker to exit after the kill event before aborting it.
        /// </summary>
        private const int sm_KillThreadTimeout = 2000; // in ms

        private SourceApiWrapper m_SourceApi;
        private SigGenTrigger m_SigGenTrigger;
        private CRFSInterruptMonitor m_CRFSInterruptMonitor;
        private Thread m_DmaThread;
        /// <summary>
        /// StartCS and StartNonCS refuse any state but Idle. EndOfCS is set when the hardware
        /// reports that the control stream finished, and it too blocks new starts until
        /// StopActivity resets the state to Idle.
        /// </summary>
        private DmaThreadStatus m_DmaThreadStatus;
        /// <summary>
        /// Manual-reset events stay signaled until their handler in ProcessRequest resets them. A
        /// handler that skipped its Reset would be picked again by every WaitAny.
        /// </summary>
        private ManualResetEvent m_StartCSEvent;
        private ManualResetEvent m_StopActivityEvent;
        private ManualResetEvent m_KillThreadEvent;
        private ManualResetEvent m_SWTriggerEvent;

        /// <summary>
        /// Overlap objects whose wait handles the worker watches alongside the request events. They
        /// cover CS write completion, waiting-for-trigger, triggered, and control-stream state
        /// change.
        /// </summary>
        private HwMgr.OverlapInfo<int> m_CSWriteOverlapInfo;
        private HwMgr.OverlapInfo<int> m_WaitingForTriggerOverlapInfo;
        private HwMgr.OverlapInfo<int> m_TriggeredOverlapInfo;
        private HwMgr.OverlapInfo<int> m_CSStatusOverlapInfo;
        /// <summary>
        /// Remaining resends of the main CS segment. 0 means none, and positive values count down
        /// once per completed write. Negative values never change, so resends continue until a
        /// stop.
        /// </summary>
        private int m_RepeatCount;
        /// <summary>
        /// Indices into the control-stream int buffer, saved by StartCS. The main and last indices
        /// bound the segment that is repeated.
        /// </summary>
        private int m_CSMainIndex;
        private int m_CSLoopbackIndex;
        private int m_CSLastIndex;


        /// <summary>
        /// All four overlap objects are created with WaitForCompletion false. Their wait handles
        /// are what ProcessRequest watches.
        /// </summary>
        public SigGenDmaThread()
        {
            m_StartCSEvent = new ManualResetEvent(false);
            m_StopActivityEvent = new ManualResetEvent(false);
            m_SWTriggerEvent = new ManualResetEvent(false);
            m_KillThreadEvent = new ManualResetEvent(false);
            m_CSWriteOverlapInfo = new HwMgr.OverlapInfo<int>();
            m_CSWriteOverlapInfo.WaitForCompletion = false;
            m_WaitingForTriggerOverlapInfo = new HwMgr.OverlapInfo<int>();
            m_WaitingForTriggerOverlapInfo.WaitForCompletion = false;
            m_TriggeredOverlapInfo = new HwMgr.OverlapInfo<int>();
            m_TriggeredOverlapInfo.WaitForCompletion = false;
            m_CSStatusOverlapInfo = new HwMgr.OverlapInfo<int>();
            m_CSStatusOverlapInfo.WaitForCompletion = false;
            m_DmaThreadStatus = DmaThreadStatus.Idle;
        }

        public DmaThreadStatus ThreadStatus
        {
            get { return m_DmaThreadStatus; }
        }

        /// <summary>
        /// Binds the latch and looks up collaborators. The direct casts throw on a type mismatch.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_FeldsparDmaControlLatch.Bind(hwMgr);
            m_SourceApi = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
            m_SigGenTrigger = (SigGenTrigger)hwMgr.GetHardware("SigGenTrigger");
            m_StatusReporter = global::StatusReporter.Instance;   // NOTE - can't do this in Init() because Shutdown() is called prior to Init() and the Status class falls apart if Sigen is not defined yet
            m_CRFSInterruptMonitor = (CRFSInterruptMonitor)hwMgr.GetHardware("CRFSInterruptMonitor");
        }

        /// <summary>
        /// Creates and starts the worker only once, however often Init runs; as a background thread
        /// it does not keep the process alive. The interrupt monitor is started on every call.
        /// </summary>
        public override void Init()
        {
            if (m_DmaThread == null)
            {
                m_DmaThread = new Thread(ProcessRequest);
                m_DmaThread.Priority = ThreadPriority.AboveNormal;
                m_DmaThread.CurrentCulture = PhysicsCulture.DefaultCulture;
                m_DmaThread.Name = "CRFSDma";
                m_DmaThread.IsBackground = true;
                m_DmaThread.Start();
            }

            m_CRFSInterruptMonitor.Start();
        }

        /// <summary>
        /// An active CS session is first stopped through the normal request path, then the kill
        /// event asks the worker to return. Because WaitAny reports the lowest signaled index,
        /// pending start, stop or trigger requests are still served first. A worker still running
        /// after 2000 ms is aborted.
        /// </summary>
        public override void Shutdown()
        {
            if ((m_DmaThread != null) && (m_DmaThread.IsAlive == true))
            {
                if (m_DmaThreadStatus == DmaThreadStatus.InCSMode)
                {
                    this.StopActivity();
                }
                m_KillThreadEvent.Set();
                if (m_DmaThread.Join(sm_KillThreadTimeout) == false)
                {
                    m_DmaThread.Abort();
                }
            }
        }

        /// <summary>
        /// Stores the CS indices, optionally pre-stuffs the buffer, then hands the start to the
        /// worker and waits for its pulse. Unless the thread is Idle it fails without changing
        /// anything. Exceptions are reported as HWFailure and returned as Failure.
        /// </summary>
        public SigGenReturnCode StartCS(int repeatCount, int mainIndex, int loopbackIndex, int lastIndex)
        {
            SigGenReturnCode retCode = SigGenReturnCode.Success;

            lock (this)
            {
                try
                {
                    if (m_DmaThreadStatus != DmaThreadStatus.Idle)
                    {
                        retCode = SigGenReturnCode.Failure;
                    }
                    else
                    {
                        m_RepeatCount = repeatCount;
                        m_CSMainIndex = mainIndex;
                        m_CSLoopbackIndex = loopbackIndex;
                        m_CSLastIndex = lastIndex;

                        // Do CS pre-stuffing.
                        if (repeatCount != 0)
                        {
                            Source source = m_SourceApi.SourceApi;
                            int[] buffer = source.ControlStream.Buffer;

                            // Pre-stuffing fills the free tail of the buffer with whole copies of
                            // the main segment [mainIndex, lastIndex). With length 1000, main 100
                            // and last 300: remaining is 700, the segment is 200, 3 copies fit,
                            // and Count becomes 900. mainIndex must be below lastIndex so the
                            // segment length is not zero.
                            int remaining = buffer.Length - lastIndex;
                            int lenToRepeat = lastIndex - mainIndex;
                            int repeatCopies = remaining / lenToRepeat;
                            // Buffer.BlockCopy works in bytes, so the int indices and lengths are
                            // multiplied by 4.
                            int mainStartOffset = mainIndex*4;
                            int lastStartOffset = lastIndex*4;
                            int lengthInByte = lenToRepeat*4;

                            for (int i = 0; i < repeatCopies; i++)
                            {
                                Buffer.BlockCopy(buffer, mainStartOffset, buffer, lastStartOffset, lengthInByte);
                                lastStartOffset += lengthInByte;
                            }
                            // Count now covers the original stream plus the copies, so the
                            // worker's first send and every resend include them.
                            source.ControlStream.Count = lastIndex + repeatCopies*lenToRepeat;
                        }

                        // Monitor.Wait releases the lock so the worker can enter it, and
                        // reacquires the lock after the worker's pulse.
                        m_StartCSEvent.Set();
                        Monitor.Wait(this);
                    }
                }
                catch (Exception exc)
                {
                    insertError(ReportEnumType.HWFailure, exc.Message.ToString());
                    retCode = SigGenReturnCode.Failure;
                }
            }

            return retCode;
        }

        /// <summary>
        /// Bypasses the worker's request events: it marks non-CS mode and arms the driver's
        /// waiting-for-trigger and triggered waits, which the worker handles as cases 5 and 6. Each
        /// call arms one wait of each kind, and the handlers do not re-arm them.
        /// </summary>
        public SigGenReturnCode StartNonCS()
        {
            SigGenReturnCode retCode = SigGenReturnCode.Success;

            lock (this)
            {
                try
                {
                    if (m_DmaThreadStatus != DmaThreadStatus.Idle)
                    {
                        retCode = SigGenReturnCode.Failure;
                    }
                    else
                    {
                        m_DmaThreadStatus = DmaThreadStatus.InNonCSMode;

                        WaitForEvent(m_WaitingForTriggerOverlapInfo, SourceEvent.WaitingForTrigger);
                        WaitForEvent(m_TriggeredOverlapInfo, SourceEvent.Triggered);
                    }
                }
                catch (Exception exc)
                {
                    insertError(ReportEnumType.HWFailure, exc.Message.ToString());
                    retCode = SigGenReturnCode.Failure;
                }
            }

            return retCode;
        }

        /// <summary>
        /// Signals stop whatever the current state. The worker's stop handler also resets an idle,
        /// non-CS or end-of-CS thread to Idle.
        /// </summary>
        public SigGenReturnCode StopActivity()
        {
            SigGenReturnCode retCode = SigGenReturnCode.Success;

            lock (this)
            {
                try
                {
                    m_StopActivityEvent.Set();
                    Monitor.Wait(this);
                }
                catch (Exception exc)
                {
                    insertError(ReportEnumType.HWFailure, exc.Message.ToString());
                    retCode = SigGenReturnCode.Failure;
                }
            }

            return retCode;
        }

        /// <summary>
        /// Has the worker fire the trigger through SigGenTrigger, then waits for the worker's
        /// pulse.
        /// </summary>
        public SigGenReturnCode SWTrigger()
        {
            SigGenReturnCode retCode = SigGenReturnCode.Success;

            lock (this)
            {
                try
                {
                    m_SWTriggerEvent.Set();
                    Monitor.Wait(this);
                }
                catch (Exception exc)
                {
                    insertError(ReportEnumType.HWFailure, exc.Message.ToString());
                    retCode = SigGenReturnCode.Failure;
                }
            }

            return retCode;
        }

        /// <summary>
        /// Monitors status during sweeps and triggers additional stuffing of the FPGA
        /// if in CS mode.
        /// </summary>
        private void ProcessRequest()
        {
            // Set by hand so that the first loop pass takes case 7 and arms the control-stream
            // state wait at once. Every later arming happens at the end of case 7.
            m_CSStatusOverlapInfo.WaitHandle.Set();
            Int32 i = -1;
            while (true)
            {
                try
                {
                    int repeated = 0;

                    // Order matters: WaitAny returns the lowest index among signaled handles, so
                    // request events are served before hardware completions. The returned index
                    // selects the switch case.
                    WaitHandle[] waitHandles = new WaitHandle[] {
                       m_StartCSEvent
                       ,m_StopActivityEvent
                       ,m_SWTriggerEvent
                       , m_KillThreadEvent
                       ,m_CSWriteOverlapInfo.WaitHandle
                       ,m_WaitingForTriggerOverlapInfo.WaitHandle
                       ,m_TriggeredOverlapInfo.WaitHandle
                       ,m_CSStatusOverlapInfo.WaitHandle
                    };

                    i = WaitHandle.WaitAny(waitHandles, -1);

                    // Taken after the wait, so the worker holds the lock only while handling an
                    // event, and callers can set events and wait in the meantime.
                    Monitor.Enter(this);

                    switch (i)
                    {
                            // Start CS request.
                        case 0:
                            // The interrupt thread stays blocked for the whole control stream. It
                            // is released on a stop, or when the status shows that the stream
                            // ended.
                            m_CRFSInterruptMonitor.BlockInterruptThread();

                            m_DmaThreadStatus = DmaThreadStatus.InCSMode;
                            // Raised to Highest only when resends are requested. A stop or the end
                            // of the stream restores AboveNormal.
                            if (m_RepeatCount != 0)
                            {
                                Thread.CurrentThread.Priority = ThreadPriority.Highest;
                            }

                            m_SourceApi.SourceApi.ControlStream.Connect();
                            using (
                                new DriverPortContext(m_SourceApi.DevicePort, null, m_CSWriteOverlapInfo,
                                                      DriverPortContext.OverlapType.writeOverlap))
                            {
                                repeated = 0;
                                int[] buffer = m_SourceApi.SourceApi.ControlStream.Buffer;
                                // The first send covers the whole stream from index 0, including
                                // any pre-stuffed copies. Its completion arrives on the CS write
                                // handle, case 4.
                                int count = m_SourceApi.SourceApi.ControlStream.Count;

                                // Send out the entire buffer and leave it open-ended
                                m_SourceApi.SourceApi.ControlStream.Send(buffer, 0, count);

                                m_StartCSEvent.Reset();

                                this.m_StatusReporter.SetSourceInControlStream(true);
                            }
                            break;

                            // Stop CS operation.
                        case 1:
                            // The stream is stopped and the interrupt thread released only while a
                            // CS session is active. After the end of a stream, case 7 has already
                            // disconnected and released.
                            if (m_DmaThreadStatus == DmaThreadStatus.InCSMode)
                            {
                               m_SourceApi.SourceApi.Stop();
                               m_SourceApi.SourceApi.ControlStream.Disconnect();
                               // Force the termination and idle instruction to notify the source
                               // waiting for a trigger that the sequence is done.
                                m_FeldsparDmaControlLatch.Set(36);
                                m_CRFSInterruptMonitor.MaskStatusInterrupts();
                                m_CRFSInterruptMonitor.ReleaseInterruptThread();
                            }
                            // Whatever the prior state, the thread ends Idle, with the latch at
                            // uint.MaxValue, normal priority and both status flags cleared.
                            m_DmaThreadStatus = DmaThreadStatus.Idle;
                            // Set the status. Don't leave the source in waiting for trigger state.
                            m_FeldsparDmaControlLatch.Set(uint.MaxValue);
                            Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                            this.m_StatusReporter.SetSourceWaitingForTrigger(false);
                            this.m_StatusReporter.SetSourceInControlStream(false);

                            m_StopActivityEvent.Reset();
                            break;

                            // Trigger the sweep
                        case 2:
                            m_SigGenTrigger.SwTrigger();
                            m_SWTriggerEvent.Reset();
                            break;

                            // Thread or application shutdown
                        case 3:
                            return;

                            // CS write completes.
                        case 4:
                            // Each completed write decrements a positive repeat count and resends
                            // from the main index to the end of Count. A count of 3 gives three
                            // resends after the first send; the decrement before the third resend
                            // leaves the count at 0.
                            m_CSWriteOverlapInfo.WaitHandle.Reset();
                            if (m_DmaThreadStatus == DmaThreadStatus.InCSMode && m_RepeatCount != 0)
                            {
                                // Notify slave the number of times the CS buffer received.
                                if (repeated < Int32.MaxValue)
                                    repeated++;

                                // Record and decrement the repeat count.
                                m_RepeatCount = (m_RepeatCount >= 0) ? m_RepeatCount - 1 : m_RepeatCount;

                                using (new DriverPortContext(m_SourceApi.DevicePort, null, m_CSWriteOverlapInfo,
                                                             DriverPortContext.OverlapType.writeOverlap))
                                {
                                    repeated = 0;
                                    int[] buffer = m_SourceApi.SourceApi.ControlStream.Buffer;
                                    int startIndex = m_CSMainIndex;

                                    // Let index m_CSMainIndex read until the last index of the CS buffer.
                                    int count = m_SourceApi.SourceApi.ControlStream.Count - m_CSMainIndex;

                                    m_SourceApi.SourceApi.ControlStream.Send(buffer, startIndex, count);
                                }
                            }
                            break;

                            // Waiting for trigger event.
                        case 5:
                            // Acted on only in non-CS mode. The handle is reset either way and is
                            // not re-armed here, so a further waiting-for-trigger event needs a
                            // new StartNonCS.
                            if (m_DmaThreadStatus == DmaThreadStatus.InNonCSMode)
                            {
                                if (m_SourceApi.SourceApi.ReadUserRegister(2) != 2)
                                {
                                    // Assert the TriggerOut so the scope will capture the rising edge.
                                    m_SigGenTrigger.SetTriggerOut();
                                    this.m_StatusReporter.SetSourceWaitingForTrigger(true);
                                }
                            }
                            m_WaitingForTriggerOverlapInfo.WaitHandle.Reset();
                            break;

                            // Triggered event.
                        case 6:
                            // Also non-CS only. The waiting-for-trigger status is cleared under
                            // the same register test that set it in case 5.
                            if (m_DmaThreadStatus == DmaThreadStatus.InNonCSMode)
                            {
                                if (m_SourceApi.SourceApi.TriggerGenerator[0].Mask.DataMark == 0)
                                {
                                    // If no marker event it starts immediately after the pulse is released,
                                    // if marker event is present the TriggerOut will be released by the
                                    // MarkerEvent WaitAny handler.
                                    m_SigGenTrigger.ClearTriggerOut();
                                }

                                if (m_SourceApi.SourceApi.ReadUserRegister(2) != 2)
                                {
                                    this.m_StatusReporter.SetSourceWaitingForTrigger(false);
                                }
                            }
                            m_TriggeredOverlapInfo.WaitHandle.Reset();
                            break;

                            // CS status change.
                        case 7:
                            if (m_DmaThreadStatus == DmaThreadStatus.InCSMode)
                            {
                                // Bit 0 of user register 1 sets the waiting-for-trigger flag. Bit
                                // 1 marks the end of the control stream: CS mode ends as EndOfCS
                                // rather than Idle, priority is restored, status interrupts are
                                // re-enabled and the interrupt thread is released.
                                Int32 status = m_SourceApi.SourceApi.ReadUserRegister(1);
                                if ((status & 1) != 0)
                                {
                                    this.m_StatusReporter.SetSourceWaitingForTrigger(true);
                                }
                                else
                                {
                                    this.m_StatusReporter.SetSourceWaitingForTrigger(false);
                                }

                                if ((status & 2) != 0)
                                {
                                    m_SourceApi.SourceApi.ControlStream.Disconnect();
                                    m_DmaThreadStatus = DmaThreadStatus.EndOfCS;
                                    Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                                    this.m_StatusReporter.SetSourceInControlStream(false);

                                    m_CRFSInterruptMonitor.EnableStatusInterrupts();
                                    m_CRFSInterruptMonitor.ReleaseInterruptThread();
                                }
                            }

                            // Re-armed after every status event in any state, so a state-change
                            // wait is always pending.
                            SourceEvent eventMask = SourceEvent.ControlStreamState;
                            WaitForEvent(m_CSStatusOverlapInfo, eventMask);
                            break;

                        default:
                            Debug.Fail("Unrecognized type of event!");
                            break;
                    }
                }

                catch (Exception exc)
                {
                    // Keep the thread running when a request fails; the failed request is reported
                    // and cleared so it is not handled again.
                    insertError(ReportEnumType.HWFailure, exc.Message.ToString());
                    if (i == 0) m_StartCSEvent.Reset();
                    else if (i == 1) m_StopActivityEvent.Reset();
                    else if (i == 2) m_SWTriggerEvent.Reset();
                }

                finally
                {
                    // Always release the lock.
                    Monitor.Pulse(this);
                    // The pulse follows every handled event, request or hardware, and wakes one
                    // waiting caller once Exit releases the lock.
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// Arms a driver wait for one SourceEvent. The event mask's numeric value goes to the
        /// device port inside a DriverPortContext with event overlap, which ties the wait to the
        /// given overlap object whose handle the worker watches.
        /// </summary>
        private void WaitForEvent(HwMgr.OverlapInfoBase overlapInfo, SourceEvent eventMask)
        {
            int i;
            i = (int)eventMask;

            using(new DriverPortContext(m_SourceApi.DevicePort, null, overlapInfo,
                DriverPortContext.OverlapType.eventOverlap))
            {
                m_SourceApi.DevicePort.WaitForEvent(i, -1, null);
            }
        }

    }
}
