/*
 * Drives one triggered capture from the input digitizer through a native driver session and
 * unpacks the samples into a float signal buffer. Bind binds the register latches and, unless
 * hardware is simulated, opens the session. SetupReceiver enables and clears the trigger-detect
 * and data-lost interrupts, and Stop disables and clears them. GetData issues the start IOCTL,
 * sizes and pins a raw Int32 buffer, queues a read, and runs StartAcquisition; it then waits for
 * completion, abort, trigger or timeout, gates the FIR and ADC clock off, and unpacks the words
 * with ScaleAndCopy. Each register property skips its access when the latch is null or unbound,
 * and otherwise pauses 4 ms after it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Diagnostics;
using HwIoControl = Agilent.Physics.IOControl;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.Physics.IOControl;
using Agilent.Common.MemoryManager;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.HardwareControl.BasebandController;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    public class MMRXInputDigitizerReceiver : LogicalMeasHW
    {
        /// <summary>
        /// LimitAcquiredPoints compares BlockSize*2 against this, so the largest block accepted
        /// without truncation is 4,000,000 points.
        /// </summary>
        private const UInt32 MAX_READ_COUNT_BYTES = 8000000;// 8MB
        //The MMRXInputDigitizer has interrupt driven functionality.  When FIR Enable is set,
        //the IRQ_INT output is driven by a trigger event.   This trigger event is set
        //when the FIFO state machine has detected a rising edge on Lf__Int_Trig (Int Trig)
        //and Lf__Ena_FIR_TRIG is set.  IRQ_INT will be cleared by the FIR Enable bit, or by 
        //writing a 1 to the Clear Trigger Detect bit.
        private const UInt32 TRIGGER_DETECT_INTERRUPT_BIT = 0x00000001;// Trigger detect interrupt bit.
        /// <summary>
        /// Used only as the upper clamp in LimitSampleRate; capture timing uses the fixed 625 kHz
        /// rate instead.
        /// </summary>
        private const double MaxSampleClockRate = 1e8; // 100 MSPS shortly.

        //The Audio digitizer works at 625 KSPS regardless of the settings.
        private const double AUDIO_DIGITIZER_SAMPLE_CLOCK_RATE = 625e3;

        // Registers.
        // Interrupt registers IOCTL assignments
        public Latch ml_IntTriggerDetectStatus;
        public Latch ml_IntTriggerDetectEnable;
        public Latch ml_IntClearTriggerDetect;
        public Latch ml_IntDataLostStatus;
        public Latch ml_IntDataLostEnable;
        public Latch ml_IntClearDataLost;
        public Latch ml_ditherEnable;
        public Latch ml_FirEnable;
        public Latch ml_IntTrigger;
        public Latch ml_TriggerArm;
        public Latch ml_AdcClockDisable;
        /// <summary>
        /// The base device name; Bind appends HardwareSuffix to it before opening the session.
        /// </summary>
        public string DriverName;


        /// <summary>
        /// Stays null when hardware is simulated or opening throws. GetData then returns false at
        /// once, and ValidHardware reports false.
        /// </summary>
        private NativeWrapper.IOSession m_MMRXInputDigitizerIOSession = null;
        /// <summary>
        /// These are compared with the index EndIO returns. 0 means the read completed, the abort
        /// and trigger-detect indices are set per call in GetData, and 258 is treated as a timeout.
        /// </summary>
        private Int32 m_IOCompletionEvent = 0;
        private Int32 m_AbortEvent = 0;
        private Int32 m_TriggerDetectEvent = 0;
        private Int32 m_TimeoutEvent = 258;

        // MMRXInputDigitizer independent registers
        byte m_DitherEnable = 0;
        
        private SacqMMRXInputDigitizerConfig m_Config;
        private double m_CaptureTimeout;
        /// <summary>
        /// The raw packed words, sized by GetSizeOfRead. GetData resets this to null on exit, so
        /// each call takes a fresh segment from MemoryManager.
        /// </summary>
        ArraySegmentEx<Int32> m_RawData = null;

        public MMRXInputDigitizerReceiver()
        {
        }

        /// <summary>
        /// The finalizer is the only place in this class where the session is disposed.
        /// </summary>
        ~MMRXInputDigitizerReceiver()
        {
            if (m_MMRXInputDigitizerIOSession != null)
                m_MMRXInputDigitizerIOSession.Dispose();
        }

        public bool ValidHardware
        {
            get { return m_MMRXInputDigitizerIOSession != null; }
        }

        
        public bool Dither 
        {
            get 
            {
                if (this.ml_ditherEnable != null && this.ml_ditherEnable.Bound)
                {
                    // The value read is kept in m_DitherEnable; only exactly 1 reports dither as
                    // on.
                    this.ml_ditherEnable.Get(ref m_DitherEnable);
                    SystemTimer.Tarry(.004);
                    if (m_DitherEnable == 1)
                        return true;
                    else
                        return false;
                }

                return false;
            }
            set 
            {
                if (ml_ditherEnable != null && ml_ditherEnable.Bound)
                {
                    if(value)
                        this.ml_ditherEnable.Set(1);
                    else
                        this.ml_ditherEnable.Set(0);
                    SystemTimer.Tarry(.004);
                }

            }
        }

        // The Audio Digitizer is working at a fixed 625 KSPS.
        public static double MMRXInputDigitizerSampleClockRate
        {
            get { return AUDIO_DIGITIZER_SAMPLE_CLOCK_RATE; }
        }

        // Disable the external clock input from propagating to the ADC
        // Clearing this bit enables clock passthrough; setting this bit
        // disables clock passthrough.
        public bool AdcClockDisable
        {
            // StartAcquisition writes false to pass the clock before capture, and
            // AcquisitionCompleted writes true afterwards; a missing or unbound latch reads as
            // false.
            get 
            {
                byte result = 0;
                if (this.ml_AdcClockDisable != null && this.ml_AdcClockDisable.Bound)
                {
                    this.ml_AdcClockDisable.Get(ref result);
                    SystemTimer.Tarry(.004);
                    if (result == 1)
                        return true;
                    else
                        return false;
                }
                return false;
            }
            set 
            {
                if (this.ml_AdcClockDisable != null && this.ml_AdcClockDisable.Bound)
                {
                    if (value == true)
                        this.ml_AdcClockDisable.Set(1);
                    else
                        this.ml_AdcClockDisable.Set(0);
                    SystemTimer.Tarry(.004);
                }
            }
        }

        /// <summary>
        /// Writing and reading the FIR enable bit are split into two properties so StartAcquisition
        /// can write the bit and then poll it.
        /// </summary>
        public bool SetFirEnable
        {
            set
            {
                if (this.ml_FirEnable != null && this.ml_FirEnable.Bound)
                {
                    if (value == true)
                        this.ml_FirEnable.Set(1);
                    else
                        this.ml_FirEnable.Set(0);
                    SystemTimer.Tarry(.004);
                }
            }
        }

        public bool GetFirEnable
        {
            get 
            {
                if (this.ml_FirEnable != null && this.ml_FirEnable.Bound)
                {
                    byte result = 0;
                    this.ml_FirEnable.Get(ref result);
                    SystemTimer.Tarry(.004);
                    if (result == 1)
                        return true;
                    else
                        return false;
                }
                return false;
            }
        }

        // Starts the capture process
        public bool IntTrigger
        {
            // StartAcquisition writes true only after the FIR enable bit reads back set.
            set 
            {
                if (this.ml_IntTrigger != null && this.ml_IntTrigger.Bound == true)
                {
                    if (value == true)
                        this.ml_IntTrigger.Set(1);
                    else
                        this.ml_IntTrigger.Set(0);
                    SystemTimer.Tarry(.004);
                }
            }
        }

        /// <summary>
        /// Written true right after IntTrigger, in the same pass of StartAcquisition.
        /// </summary>
        public bool TriggerArm
        {
            set 
            {
                if (this.ml_TriggerArm != null && this.ml_TriggerArm.Bound == true)
                {
                    if (value == true)
                        this.ml_TriggerArm.Set(1);
                    else
                        this.ml_TriggerArm.Set(0);
                    SystemTimer.Tarry(.004);
                }
            }
        }


        // Get/set interrupt on trigger detect event.
        public bool MMRXInputDigitizerTriggerDetectInterruptEnable
        {
            get
            {
                bool result = false;
                byte data = 0;
                if (this.ml_IntTriggerDetectEnable != null && this.ml_IntTriggerDetectEnable.Bound)
                {
                    this.ml_IntTriggerDetectEnable.Get(ref data);
                    SystemTimer.Tarry(.004);
                    if (data == 1)
                        result = true;
                }
                return result;
            }
            set
            {
                if (this.ml_IntTriggerDetectEnable != null && this.ml_IntTriggerDetectEnable.Bound)
                {
                    if(value)
                        this.ml_IntTriggerDetectEnable.Set(1);
                    else
                        this.ml_IntTriggerDetectEnable.Set(0);
                    SystemTimer.Tarry(.004);
                }
            }
        }

        // Get/set interrupt on data lost.
        public bool MMRXInputDigitizerDataLostInterruptEnable
        {
            get
            {
                bool result = false;
                byte data = 0;
                if (this.ml_IntDataLostEnable != null && this.ml_IntDataLostEnable.Bound)
                {
                    this.ml_IntDataLostEnable.Get(ref data);
                    SystemTimer.Tarry(.004);
                    if (data == 1)
                        result = true;
                }
                return result;
            }
            set
            {
                if (this.ml_IntDataLostEnable != null && this.ml_IntDataLostEnable.Bound)
                {
                    if (value)
                        this.ml_IntDataLostEnable.Set(1);
                    else
                        this.ml_IntDataLostEnable.Set(0);
                    SystemTimer.Tarry(.004);
                }
            }
        }

        // Clear interrupt on hypertrigger found event.
        public bool MMRXInputDigitizerClearTriggerDetectInterrupt
        {
            set
            {
                if (this.ml_IntClearTriggerDetect != null && this.ml_IntClearTriggerDetect.Bound)
                {
                    if (value)
                        this.ml_IntClearTriggerDetect.Set(1);
                    else
                        this.ml_IntClearTriggerDetect.Set(0);
                    SystemTimer.Tarry(.004);
                }
            }
        }

        // Clear interrupt on data lost event.
        public bool MMRXInputDigitizerClearDataLostInterrupt
        {
            set
            {
                if (this.ml_IntClearDataLost != null && this.ml_IntClearDataLost.Bound)
                {
                    if(value)
                        this.ml_IntClearDataLost.Set(1);
                    else
                        this.ml_IntClearDataLost.Set(0);
                    SystemTimer.Tarry(.004);
                }
            }
        }

        public bool MMRXInputDigitizerDataLostStatus
        {
            get
            {
                bool result = false;
                byte data = 0;
                if (this.ml_IntDataLostStatus != null && this.ml_IntDataLostStatus.Bound)
                {
                    this.ml_IntDataLostStatus.Get(ref data);
                    SystemTimer.Tarry(.004);
                    if (data == 1)
                        result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// All eleven latches are bound here, and the driver session is opened last.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            this.ml_IntTriggerDetectStatus.Bind(hardwareManager);
            this.ml_IntTriggerDetectEnable.Bind(hardwareManager);
            this.ml_ditherEnable.Bind(hardwareManager);
            this.ml_IntClearTriggerDetect.Bind(hardwareManager);
            this.ml_IntDataLostStatus.Bind(hardwareManager);
            this.ml_IntDataLostEnable.Bind(hardwareManager);
            this.ml_IntClearDataLost.Bind(hardwareManager);
            this.ml_FirEnable.Bind(hardwareManager);
            this.ml_IntTrigger.Bind(hardwareManager);
            this.ml_TriggerArm.Bind(hardwareManager);
            this.ml_AdcClockDisable.Bind(hardwareManager);
            
            
            m_MMRXInputDigitizerIOSession = null;

            // The suffix is appended to the current value, so each further Bind call appends it
            // again.
            DriverName += HardwareSuffix;

            if (!SimulatedHardware)
            {
                try
                {
                    // Any failure to open is caught, and the null session makes GetData return
                    // false instead of throwing.
                    m_MMRXInputDigitizerIOSession = new NativeWrapper.IOSession(DriverName, FileAccess.ReadWrite, FileShare.ReadWrite, true);
                }
                catch
                {
                    m_MMRXInputDigitizerIOSession = null;
                }
            }
        }

        // Sets bit to enable interrupts o both trigger detect and data lost events for
        // main processor.  Clears pending interrupts on both events.
        public bool SetupReceiver(SacqMMRXInputDigitizerConfig config)
        {
            m_Config = config;

            // Enable trigger detect interrupts for main processor.
            if (!this.MMRXInputDigitizerTriggerDetectInterruptEnable)
                this.MMRXInputDigitizerTriggerDetectInterruptEnable = true;

            // Clear any pending trigger detect interrupts.
            this.MMRXInputDigitizerClearTriggerDetectInterrupt = true;

            // Enable data lost interrupts for main processor.
            if (!this.MMRXInputDigitizerDataLostInterruptEnable)
                this.MMRXInputDigitizerDataLostInterruptEnable = true;

            // Clear any pending data lost interrupts.
            this.MMRXInputDigitizerClearDataLostInterrupt = true;

            // Always returns true; the register writes report no failure here.
            return true;
        }

        // Clears bit to disable interrupts on trigger detect and data lost events for 
        // main processor.  Clears pending interrupts on both events
        public void Stop()
        {
            // Check to see if trigger detect interrupts for main processor are enable.
            if (this.MMRXInputDigitizerTriggerDetectInterruptEnable)
                this.MMRXInputDigitizerTriggerDetectInterruptEnable = false;

            // Clear pending hypertrigger found interrupt.
            this.MMRXInputDigitizerClearTriggerDetectInterrupt = true;

            // Check to see if data lost interrupts for main processor are enable.
            if (this.MMRXInputDigitizerDataLostInterruptEnable)
                this.MMRXInputDigitizerDataLostInterruptEnable = false;

            // Clear pending hypertrigger data lost interrupt.
            this.MMRXInputDigitizerClearDataLostInterrupt = true;
        }

        // Captures samples synchronous with trigger signal.  Prior to calling this method, 
        // the call to SetupReceiver should be made, to put the driver into the correct state, 
        // with the known configuration to capture.  Also the confguration of the driver 
        // or hardware should not be changed after the call to SetupReceiver, until the
        // responsibility for acquisition is relinquished (typically accomplished by calling
        // Stop).
        public bool GetData(SacqReceiverAdcChannelResult output, int count, bool waitForCompletion,
                            Agilent.Physics.AbortHandler abortHandler)
        {
            if (m_MMRXInputDigitizerIOSession == null)
                return false;

            bool success = false;
            bool bAbortFromEvent = false;

            try
            {
                List<WaitHandle> events = new List<WaitHandle>();

                NativeWrapper.IOResult controlResult = null;
                NativeWrapper.IOResult readResult1 = null;

                // With an abort handler, abort is index 1 and trigger detect is 2. Without one,
                // abort becomes 0, the same as read completion (which the wait loop tests first),
                // and trigger detect is 1.
                m_AbortEvent = abortHandler == null ? 0 : (m_IOCompletionEvent + 1);
                m_TriggerDetectEvent = m_AbortEvent + 1;

                if (abortHandler != null)
                {
                    // An abort already signalled before capture starts ends the call with false,
                    // and the finally block still releases the abort event.
                    events.Add(abortHandler.getAbortEvent(ref bAbortFromEvent));
                    if (bAbortFromEvent == true)
                        return false;
                }
                // This IOCTL starts capture.
                controlResult = m_MMRXInputDigitizerIOSession.BeginControl(2252820u,
                    new HwMgr.SafePinnedObject((uint)1, 0, 0), new HwMgr.SafePinnedObject(null, 0, 0), null);
                // The start IOCTL counts as failed only when it is neither pending nor completed
                // synchronously.
                if(!controlResult.IOPending && !controlResult.CompletedSynchronously)
				{
					PhysicsTrace.Trace(TraceEventType.Critical, "MMRXInputDigitizerReceiver.GetData() - Device I/O control request failed with error: " + controlResult.ErrorCode);
                    return false;
                }
                events.Add(controlResult.AsyncWaitHandle);

                // The read result driver code will returns how many successful I and Q pair are in the buffer not how many bytes.
                uint readCount = GetSizeOfRead(output, count);

                // Pins the segment from its lower bound over its current length as the read
                // target; readCount, not the pinned length, sets how many bytes are requested.
                HwMgr.SafePinnedObject inBuffer = new HwMgr.SafePinnedObject(m_RawData.InnerArray(), m_RawData.Length, m_RawData.InnerLowerBound);

                readResult1 = m_MMRXInputDigitizerIOSession.BeginRead(inBuffer, readCount);

                // Only a pending read runs the start sequence, the wait loop and
                // AcquisitionCompleted.
                if (readResult1.IOPending)
                {
                    bool loop = true;
                    int dataReadTimeoutLength = DataReadTimeoutLength(output);
                    // A true result means the FIR enable bit was never confirmed; the loop then
                    // cancels on the first event that is not read completion.
                    bool bStartState = StartAcquisition();

                    do
                    {
                        // Each wait gets the full timeout again, so a trigger-detect event
                        // restarts the clock.
                        int eventIndex = m_MMRXInputDigitizerIOSession.EndIO(readResult1, events, dataReadTimeoutLength);

                        // Read completion is checked first, so it counts as success even when
                        // StartAcquisition reported a failed start.
                        if(eventIndex == m_IOCompletionEvent)
                        {
                            success = true;
                            loop = false;
                        }
                        else if (((eventIndex == m_TimeoutEvent) || (eventIndex == m_AbortEvent)) || bStartState)
                        {
                            if(eventIndex == m_TimeoutEvent)
								PhysicsTrace.Trace(TraceEventType.Critical, "MMRXInputDigitizerReceiver.GetData() - Device I/O control request timed out");

                            // A timeout, an abort or a failed start cancels the outstanding read;
                            // a failed cancel is only traced, and the call still ends with false.
                            if(!m_MMRXInputDigitizerIOSession.CancelIO())
                            {
                                int lastError = m_MMRXInputDigitizerIOSession.GetLastError();
                                PhysicsTrace.Trace(TraceEventType.Critical, "MMRXInputDigitizerReceiver.GetData() - Read request cancellation failed with error: " + lastError);
                            }
                            // code added to abort caputure mode
                            loop = false;
                            success = false;
                            //end of added code
                        }
                        else if(eventIndex == m_TriggerDetectEvent)
                        {
                            // Attempt to wait for capture complete (i.e. the read IOCTL)
                            loop = true;
                        }
                        else
                        {
                            // Any other index ends the wait with false.
                            loop = false;
                            success = false;
                        }
                    } while (loop);

                    // Runs on every exit from the loop, successful or not, so the FIR is turned
                    // off and the ADC clock gated after each pending read.
                    AcquisitionCompleted(); // Clear any pending interrupts.
                }
                else if(!readResult1.CompletedSynchronously)
                {
					PhysicsTrace.Trace(TraceEventType.Critical, "MMRXInputDigitizerReceiver.GetData() - Read request failed with error: " + readResult1.ErrorCode);
                    return false;
                }

                // Unpacks the whole destination length. Each Int32 word yields two floats, so
                // Data.Length floats need Data.Length/2 words, the size GetSizeOfRead gave the
                // buffer.
                if(success == true)
                    success = ScaleAndCopy(m_RawData, 0, output.ReceiverSignal.Data.Length, output.ReceiverSignal, 0);
            }
            finally
            {
                // Runs on every path inside the try, including its early false returns.
                if (abortHandler != null)
                    abortHandler.releaseAbortEvent();
                m_RawData = null;
            }

            return success;
        }


        /// <summary>
        /// Calculate DataReadTimeoutLength
        /// </summary>
        int DataReadTimeoutLength(SacqReceiverAdcChannelResult output)
        {
            // Capture time at the fixed 625 kHz rate plus a 20 s margin, in milliseconds rounded
            // up; e.g. 1,250,000 points give 2 s + 20 s, so 22000 ms. The seconds value is also
            // kept in m_CaptureTimeout.
            this.m_CaptureTimeout = (((double)output.ReceiverSignal.Data.Length / MMRXInputDigitizerSampleClockRate) + 20.0);
            int timeout = (int)Math.Ceiling(this.m_CaptureTimeout * 1000.0);
            // A non-positive result becomes -1 before it reaches EndIO.
            timeout = (timeout > 0) ? timeout : -1;

            return timeout;
        }

        uint GetSizeOfRead(SacqReceiverAdcChannelResult output, int count)
        {
            // The read size is twice count in bytes, while the buffer is sized from the output
            // length; e.g. count 1000 asks for 2000 bytes, and 1000 output floats need 500 Int32
            // words, also 2000 bytes.
            int readBytes = count * 2;
            //Calculate sample count
            int sampleCount = (output.ReceiverSignal.Data.Length) / 2;
            // A new segment is taken when none is held or the held one is too short; otherwise the
            // current one is resized.
            if (m_RawData == null || m_RawData.MaxLength < sampleCount)
            {
                m_RawData = MemoryManager.GetSegmentInt(sampleCount);
            }
            else
            {
                m_RawData.Resize(sampleCount);
            }

            return (uint)readBytes;
        }

        /// <summary>
        /// Turns off the FIR enable bit first and then blocks the ADC clock, the reverse of the
        /// order in StartAcquisition.
        /// </summary>
        void AcquisitionCompleted()
        {
            this.SetFirEnable = false;
            this.AdcClockDisable = true;

        }

        // method to abort post tiggering capture in post tiggering mode
        bool StartAcquisition()
        {
            // Passes the ADC clock and enables the FIR, then polls the FIR enable bit for up to
            // ten passes, rewriting it each time it reads clear. Once it reads set, IntTrigger and
            // TriggerArm are written 1. Each pass reads the bit twice, and each access adds a 4 ms
            // pause.
            int countFIREnable = 0;
            bool abortFromEvent = false;
            
            this.AdcClockDisable = false;
            this.SetFirEnable = true;
            do
            {
                countFIREnable++;
                if (this.GetFirEnable)
                {
                    // Start trigger capture.
                    this.IntTrigger = true;
                    this.TriggerArm = true;
                }
                else { this.SetFirEnable = true; }
            } while ((!this.GetFirEnable) && (countFIREnable < 10));

            // Any run that reaches ten passes reports a failed start, even when the tenth read
            // found the bit set and the trigger was written.
            if (countFIREnable == 10) { abortFromEvent = true; }

            return abortFromEvent;
        }

        public double LimitSampleRate(double sampleRate)
        {
            double retSampleRate = sampleRate;
            // E.g. 2e8 is limited to 1e8; rates at or below the limit are returned unchanged.
            if ( sampleRate > MaxSampleClockRate)
            {
                retSampleRate = MaxSampleClockRate;
            }
            return retSampleRate;
        }

        public int LimitAcquiredPoints(SacqReceiverAdcChannelConfig config, double actualSampleRate)
        {
            // Each point is counted as two bytes against MAX_READ_COUNT_BYTES; e.g. 5,000,000
            // points is 10,000,000 bytes, so a warning is raised and 4,000,000 is returned.
            int totalAcquisitionPoints = config.BlockSize;
            // there are some corner cases in triggered cal that pass 0 for some reason
            if (totalAcquisitionPoints == 0)
            {
                totalAcquisitionPoints = 2;
            }
            // at most read 4M from the audio digitizer
            else if ((totalAcquisitionPoints * 2) > MAX_READ_COUNT_BYTES)
            {
                insertWarning(ReportEnumType.AudioDigitizerRecieverTruncation, "MMRXInputDigitizerReceiver.LimitAcquiredPoints() - Reached maximum amount to be read at once from driver; acquisition truncated");
                totalAcquisitionPoints = 4000000;
            }

            return totalAcquisitionPoints;
        }

        public bool BitPacking32Bits(SacqReceiverAdcChannelConfig config, double actualSampleRate)
        {
            // Returns true whatever the config or rate.
            return true;
        }

        public bool ScaleAndCopy(ArraySegmentEx<Int32> source, int sourceOffset, int totalAcquisitionPoints, 
                                    Agilent.SAPhysics.DSPSignal.ADCSignal destination, 
                                    int destinationOffset, double scaleFactor = 1.0)
        {
            // Configure post trigger capture for packed data.
            destination.ScaleValue = scaleFactor;
            // Marks the destination as packed and records the scale factor, 1.0 by default; the
            // samples themselves are copied unscaled.
            destination.Packed = true;

            // The cast requires the destination buffer to be a float array; writing starts at the
            // buffer's offset plus destinationOffset.
            float[] dest = (float[])destination.Data.Buffer;
            int currDestAddr = destination.Data.Offset + destinationOffset;

            // Processes totalAcquisitionPoints/2 words, so with an odd count the last destination
            // slot is not written.
            for (int i = 0; i < totalAcquisitionPoints / 2;i++ )
            {
                // The upper 16 bits go to the even slot and the lower 16 bits to the odd slot,
                // both as signed values; e.g. word 0x0001FFFF gives 1.0, then -1.0.
                Int16 aq1 = (short)((source[i] >> 16) & 0xffff);
                Int16 aq2 = (short)((source[i]) & 0xffff);

                dest[currDestAddr + i * 2] = (float)aq1;
                dest[currDestAddr + i * 2 + 1] = (float)aq2;
            }

            return true;
        }
    }
}
