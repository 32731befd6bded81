using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Timing;
using Agilent.SA.BackusDsp;
using Agilent.SA.BackusDsp.IQTunnel;
using Agilent.SA.BackusDsp.Optimzer;
using Agilent.SAPhysics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.HADS;
using Agilent.SAPhysics.IF;
using Agilent.SAPhysics.RealTimeSA;
using Agilent.SAPhysics.SignalRouting;

namespace HADS.SigAcq
{
    /// <summary>
    /// This class defines the RT-SA FeldsparWBDIF generator.
    /// </summary>
    public class FeldsparWBDIFDualRealTimeSAGenerator : FeldsparWBDIFDualIQGenerator
    {
        private const long MAX_ROLLOVERS = 1099511627775;

        #region Properties and Fields
        /// <summary>
        /// Data used to determine what to read for the capture
        /// </summary>
        private RealTimeSADualCaptureInfo m_RealTimeSACaptureInfo;
        /// <summary>
        /// Real time SA configuration information.
        /// </summary>
        private SacqRealTimeSAConfig m_RealTimeSAConfig;
        /// <summary>
        /// Real time SA result information.
        /// </summary>
        private SacqRealTimeSAResult m_RealTimeSAResult;
        /// <summary>
        /// Whether to switch FFT buffers
        /// </summary>
        private int m_WhichFFTBuffer;
        /// <summary>
        /// Whether to apply correction gain offset to traces
        /// </summary>
        private bool m_ApplyCorrectionGainOffset;
        /// <summary>
        /// A linear offset to apply to traces (For debugging)
        /// </summary>
        private double m_DebugLinearOffset;
        /// <summary>
        /// A timer that sets the rate at which persistence traces swap
        /// with the display traces when data is collected manually
        /// </summary>
        private Agilent.Physics.Timing.IntervalTimer m_PersistenceTimer;
        private long m_CaptureOffset = 0;


        /// <summary>
        /// The current swap number.
        /// </summary>
        private long[] m_SwapNumber;

        /// <summary>
        /// The swap number at the end of the previous capture
        /// </summary>
        private long[] m_PreviousSwaps;

        private long[] m_PvTSwapNumber;

        private long[] m_LastSwapRegNumber;

        private long[] m_LastPvTSwapRegNumber;
        /// <summary>
        /// This counter is used to keep track of how many times our swap number rolls over
        /// </summary>
        private uint[] m_SwapNumberRollCount;

        private uint[] m_PvTSwapNumberRollCount;

        private bool m_TriggerVerifyNeeded;

        /// <summary>
        /// Whether to apply correction gain offset to traces
        /// </summary>
        public bool ApplyCorrectionGainOffset
        {
            get
            {
                return m_ApplyCorrectionGainOffset;
            }
            set
            {
                m_ApplyCorrectionGainOffset = value;
            }
        }

        /// <summary>
        /// A linear offset to apply to traces (For debugging)
        /// </summary>
        public double DebugLinearOffset
        {
            get
            {
                return m_DebugLinearOffset;
            }
            set
            {
                m_DebugLinearOffset = value;
            }
        }

        /// <summary>
        /// IQ Configuration that is common to all acquisitions
        /// </summary>
        protected override SacqIQConfig IQConfig
        {
            get
            {
                return this.m_RealTimeSAConfig;
            }
        }

        /// <summary>
        /// IQ Result that is common to all acquisitions
        /// </summary>
        protected override SacqIQResult IQResult
        {
            get
            {
                return this.m_RealTimeSAResult;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        public FeldsparWBDIFDualRealTimeSAGenerator() : base()
        {
            m_ApplyCorrectionGainOffset = true;
            this.m_PersistenceTimer = null;
        }

        #endregion

        #region HardManager

        /// <summary>
        /// Binding function to HWManager.
        /// </summary>
        /// <param name="hwMgr">Associated HW manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            this.ReBind(hwMgr);
        }
        /// <summary>
        /// Rebinding function.
        /// </summary>
        /// <param name="hwMgr">Associated HW manager.</param>
        public override bool ReBind(HardwareManager hwMgr)
        {
            base.ReBind(hwMgr);
            this.m_FeldsparWBDIFTrigger = hwMgr.GetHardware("FeldsparWBDIFRealTimeSADualTrigger") as FeldsparWBDIFTrigger;
            // The trigger is looked up again on every rebind, but false is always returned.
            return false; // Rebind is not supported by the hardware manager
        }

        public override void Init()
        {
            base.Init();
            if (m_FeldsparWBDIFReceiver != null)
            {
                // The per-receiver counter arrays are sized to the receiver count. They stay null
                // when there are no receivers.
                this.m_SwapNumber = new long[this.m_FeldsparWBDIFReceiver.Count];
                this.m_PreviousSwaps = new long[this.m_FeldsparWBDIFReceiver.Count];
                this.m_PvTSwapNumber = new long[this.m_FeldsparWBDIFReceiver.Count];
                this.m_LastSwapRegNumber = new long[this.m_FeldsparWBDIFReceiver.Count];
                this.m_LastPvTSwapRegNumber = new long[this.m_FeldsparWBDIFReceiver.Count];
                this.m_SwapNumberRollCount = new uint[this.m_FeldsparWBDIFReceiver.Count];
                this.m_PvTSwapNumberRollCount = new uint[this.m_FeldsparWBDIFReceiver.Count];
            }
        }
        #endregion

        #region Check configuration capabilities

        /// <summary>
        /// Whether or not the Acquisition Type specified is supported.
        /// </summary>
        /// <param name="config">Base acquisition configuration information.</param>
        /// <returns>True if the acquisition is supported.</returns>
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            if ((config.SacqReqType == SacqReqTypes.RealTimeSAAcq) && (config.IFType == IFTypes.Type4kMHz))
            {
                SacqRealTimeSAConfig realTimeSAConfig = (SacqRealTimeSAConfig)config;
                if (realTimeSAConfig == null)
                {
                    return false;
                }

                // Auxiliary mode is not supported by this generator.
                if (realTimeSAConfig.AuxiliaryMode)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the acquisition setup is following specified guidelines.
        /// </summary>
        /// <param name="config">Associated acquisition configuration.</param>
        /// <param name="result">Associated acquisition result.</param>
        /// <returns>True if acquisition setup is following specified guidelines.</returns>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            SacqRealTimeSAConfig realTimeSA = config as SacqRealTimeSAConfig;

            if (realTimeSA != null)
            {
                DifCapabilitiesContainer difCapabilities = this.m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Type4kMHz, realTimeSA.ExtendIfFlatness));
                // The RBW limit is written into the config before base validation runs, so the
                // check uses the RTSA limit.
                realTimeSA.MaxRBWSetting = difCapabilities.MaxRTSARBW;
            }

            bool valid = base.PreviewSetupData(config, result);
            if (valid)
            {
                DifCapabilitiesContainer difCaps = this.m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(realTimeSA.IFType, realTimeSA.ExtendIfFlatness));
                if (difCaps != null)
                {
                    SacqRealTimeSAResult realTimeSAResult = result as SacqRealTimeSAResult;
                    if (realTimeSAResult != null)
                    {
                        // The storage slice count is set only when validation passes and
                        // capabilities exist.
                        realTimeSAResult.NumStorageSlices = (uint)difCaps.MaxStoredSlices;
                    }
                }
            }
            return valid;
        }
        #endregion

        #region Configure

        /// <summary>
        /// Updates the acquisition session settings before acquiring next block of data.
        /// This function must be called before a call to the Configure function.
        /// </summary>
        /// <param name="config">Associated acquisition configuration.</param>
        /// <param name="result">Associated acquisition result.</param>
        /// <param name="loopCount">This is the number of times we have looped on the acquisition</param>
        /// <returns>True if successful.</returns>
        public override bool NextConfigure(SacqBaseConfig config, SacqBaseResult result, int loopCount = 0)
        {
            bool status = true;

            try
            {
                // Don't call SetConfig on the first iteration because it's already set
                if (loopCount > 0)
                {
                    // On loop 0 the config was already set during setup. Later loops pick up a
                    // config that may have changed, and a wrong config type returns false.
                    this.SetConfig(config);
                }
            }
            catch (InvalidCastException)
            {
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Sets up the settings of the hardware in order to acquire the next data block.
        /// Calling this function after a call to Setup and before a call to Acquire is required.
        /// </summary>
        /// <param name="abortHandler">Abort handler.</param>
        /// <returns>True if successful; false if otherwise.</returns>
        public override bool LateConfigure(AbortHandler abortHandler)
        {

            // Clear event state and registers for each receiver
            if (this.m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
            {
                for (int i = 0; i < this.m_FeldsparWBDIFReceiver.Count; i++)
                {
                    // Receiver buffers are flushed before the counters are zeroed and the base
                    // late configure runs.
                    this.m_FeldsparWBDIFReceiver[i].FlushRTSABuffers(this.m_RealTimeSAResult, abortHandler);
                }
            }

            // Each configure starts the capture offset from the configured spectrogram offset.
            // Re-arms then add to it.
            this.m_CaptureOffset = this.m_RealTimeSAConfig.SpectrogramCaptureOffset;
            for (int receiverIdx = 0; receiverIdx < this.m_FeldsparWBDIFReceiver.Count; receiverIdx++)
            {
                // All swap bookkeeping is zeroed for a new acquisition. The chained assignment
                // sets roll count, last register value and running count to 0.
                this.m_SwapNumber[receiverIdx] = this.m_LastSwapRegNumber[receiverIdx] = (long)(this.m_SwapNumberRollCount[receiverIdx] = 0);
                this.m_PvTSwapNumber[receiverIdx] = this.m_LastPvTSwapRegNumber[receiverIdx] = (long)(this.m_PvTSwapNumberRollCount[receiverIdx] = 0);
                this.m_PreviousSwaps[receiverIdx] = 0;
            }

            // A fresh acquisition is verified by the loopCount == 0 path, not by this flag.
            this.m_TriggerVerifyNeeded = false;

            // Run late configure tasks
            bool result = base.LateConfigure(abortHandler);


            // Configure external trigger sync timing
            ToronadoTrigger.TimingConfig triggerTiming = new ToronadoTrigger.TimingConfig();

            // The sample period is 1 / (2 × IQ rate). For example, a 100 MHz rate gives 5 ns.
            double samplePeriod = 1.0d / (2.0 * this.m_FeldsparWBDIFReceiver[0].ReceiverApi.GetSampleRate((int)ReceiverChannel.ChannelTypes.IQ));
            double acqPoints = (double)this.IQConfig.AcquisitionPoints;

            triggerTiming.CompLeadDelay = (uint)this.IQConfig.CompLeadDelayForChirp;
            triggerTiming.CompLagDelay = (uint)this.IQConfig.CompLagDelayForChirp;
            // Sweep length in sample clocks is acquisition points × sample period × clock rate,
            // plus 30. For example, 1000 points at 5 ns with a 1 GHz clock give 5000 + 30 = 5030.
            triggerTiming.SweepLength = (UInt64)(acqPoints * samplePeriod * ToronadoDigitalIf.SampleClockRate) + 30;
            // The trigger delay in seconds is turned into whole sample clocks. The cast drops any
            // fraction.
            triggerTiming.PostTriggerDelay = (uint)(this.IQConfig.TriggerConfig.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);
            this.m_FeldsparWBDIFTrigger.SetupTiming(triggerTiming);


            return result;
        }

        /// <summary>
        /// Sets the trigger to its configured state  and reset any history for new acquisitions.
        /// </summary>
        /// <param name="abortHandler">Abort handler.</param>
        /// <returns>Result of setup trigger operation.</returns>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            // Slice time tables are cleared at the current capture offset before every arm,
            // including re-arms from ArmNextTrigger.
            this.SetupSliceTimeResults();

            return base.SetupTrigger(abortHandler);
        }
        #endregion

        #region Data Acquisition

        /// <summary>
        /// Arms the trigger for the next acquisition.
        /// </summary>
        /// <param name="abortHandler">Abort handler.</param>
        /// <param name="loopCount">This is the number of times we have looped on the acquisition</param>
        /// <returns>Result of the arm trigger operation.</returns>
        public override SacqReturnCODE ArmNextTrigger(AbortHandler abortHandler, int loopCount)
        {
            int receiverCount = this.m_FeldsparWBDIFReceiver.Count;
            bool [] newTriggerRequiredPerReceiver = new bool [receiverCount];
            bool [] newFMTPollRequiredPerReceiver = new bool [receiverCount];

            Parallel.For(0, receiverCount,
                i =>
                {
                    newTriggerRequiredPerReceiver[i] = this.NewTriggerRequired(i, loopCount, true); // Arming
                    newFMTPollRequiredPerReceiver[i] = this.NewFMTPollRequired(i, loopCount);
                });

            // A new trigger or FMT poll is needed when any one receiver asks for it. The results
            // are ORed after the parallel pass so the receivers never write to a shared flag.
            bool newTriggerRequired = false;
            bool newFMTPollRequired = false;
            for (int i = 0; i < receiverCount; i++)
            {
                newTriggerRequired |= newTriggerRequiredPerReceiver[i];
                newFMTPollRequired |= newFMTPollRequiredPerReceiver[i];
            }

            // If 'auto' mode, then require a new trigger only after 'UpdatesPerTrigger' FFT's are complete
            if (newTriggerRequired)
            {
                bool aborted = false;

                // This flag makes the next VerifyNextTrigger verify the new trigger, restart the
                // persistence timer and re-stamp the slice times at the new capture offset.
                this.m_TriggerVerifyNeeded = true;

                try
                {
                    SacqRealTimeSATriggerConfig rtsaTrigConfig = this.m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;

                    // Instruct the receivers to stop Radar IO and wait for completion
                    Parallel.For(0, receiverCount,
                        i =>
                        {
                            // Spectrogram IO is stopped on every receiver before RTSA is shut
                            // down. Each receiver waits up to 1000 for its IO to finish.
                            this.m_FeldsparWBDIFReceiver[i].WaitForRTSASpectrogramIO(1000);
                        });

                    // Shutdown Real Time SA
                    this.ShutdownRTSA(abortHandler.getAbortEvent(ref aborted));

                    // Run receiver shutdown for persistence data (aka Histogram)
                    Parallel.For(0, receiverCount,
                        i =>
                        {
                            // Turn off the receivers
                            this.m_FeldsparWBDIFReceiver[i].Stop();
                            this.m_FeldsparWBDIFReceiver[i].CleanUpAcquisition(false);
                            // Reset counting up in between trigger
                            this.m_PreviousSwaps[i] += rtsaTrigConfig.UpdatesPerTrigger;

                            // All swap bookkeeping for this receiver is zeroed to match the
                            // hardware counters, which restart after Stop and CleanUpAcquisition.
                            // The chained assignment clears the roll count first, then the last
                            // register value and the running count.
                            this.m_SwapNumber[i] = this.m_LastSwapRegNumber[i] = (long)(this.m_SwapNumberRollCount[i] = 0);
                            this.m_PvTSwapNumber[i] = this.m_LastPvTSwapRegNumber[i] = (long)(this.m_PvTSwapNumberRollCount[i] = 0);
                        });

                    // Shutdown the arbitrary trigger source
                    this.m_FeldsparWBDIFTrigger.ShutdownTrigger(this.m_RealTimeSAConfig.TriggerConfig);

                    // The capture offset also moves forward by the trigger's UpdatesPerTrigger,
                    // read before the trim below changes it. Slice times recorded in
                    // VerifyNextTrigger are keyed by this offset.
                    this.m_CaptureOffset += ((SacqRealTimeSATriggerConfig)this.m_RealTimeSAConfig.TriggerConfig).UpdatesPerTrigger;

                    // Don't fetch extra slices
                    if (this.m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture != 0 && rtsaTrigConfig.UserUpdatesPerTrigger != 0)
                    {
                        // Don't fetch more slices than requested
                        if ((this.m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].MaxSliceAvailable + rtsaTrigConfig.UserUpdatesPerTrigger) > this.m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture)
                        {
                            // Trim the next trigger so the total does not pass the requested slice
                            // count. For example, with 90 slices available, 20 per trigger and 100
                            // requested, the next trigger collects 10.
                            rtsaTrigConfig.UpdatesPerTrigger = (uint)(this.m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture - this.m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].MaxSliceAvailable);
                        }
                    }
                    else
                    {
                        // With no capture limit or no user setting, every trigger goes back to the
                        // user's per-trigger count.
                        rtsaTrigConfig.UpdatesPerTrigger = rtsaTrigConfig.UserUpdatesPerTrigger;
                    }

                    // Clear event state and registers for each receiver
                    if (this.m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                    {
                        for (int i = 0; i < this.m_FeldsparWBDIFReceiver.Count; i++)
                        {
                            this.m_FeldsparWBDIFReceiver[i].FlushRTSABuffers(this.m_RealTimeSAResult, abortHandler);
                        }
                    }

                    // Arm the trigger
                    this.SetupTrigger(abortHandler);

                }
                finally
                {
                    // The abort event taken for ShutdownRTSA is released before ArmTrigger runs,
                    // so ArmTrigger can take it again.
                    abortHandler.releaseAbortEvent();
                }

                // Only this path re-arms the hardware. The FMT path below only resets trigger
                // state, and the hardware starts the next acquisition itself.
                return this.ArmTrigger(abortHandler);
            }
            else if (newFMTPollRequired) // If 'auto' mode is OFF, and FMT is being used
            {
                // Reset trigger registers. This kicks off another acquisition
                if (loopCount != 0)
                {
                    this.m_TriggerVerifyNeeded = true;
                }
                // Clearing the triggered state and setting wait-for-trigger is what starts the
                // next FMT acquisition.
                this.m_RealTimeSAConfig.TriggerConfig.SignalTriggeredState(false);
                this.m_RealTimeSAConfig.TriggerConfig.SignalWaitForTriggerState(true);
            }
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Verifies trigger to ensure it has occurred. This method should only
        /// be called once per set of acquistions.
        /// </summary>
        /// <param name="abortHandler">Abort handler.</param>
        /// <returns>Result of the VerifyTrigger operation.</returns>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE result = base.VerifyTrigger(abortHandler);
            // After the first verify, the trigger watches the common receiver event.
            this.m_FeldsparWBDIFTrigger.AlternateRunEvent = ReceiverEvents.CommonEvent;
            return result;
        }

        /// <summary>
        /// Verifies trigger to ensure it has occurred before collecting the next block of data.
        /// This method must be called prior to a call to the WaitForAcquisitionComplete function.
        /// </summary>
        /// <param name="abortHandler">Abort handler.</param>
        /// <param name="loopCount">This is the number of times we have looped on the acquisition</param>
        /// <returns>True if successful.</returns>
        public override SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
        {
            SacqReturnCODE result = SacqReturnCODE.sacqReturnOK;

            FeldsparWBDIFReceiver rx1 = this.m_FeldsparWBDIFReceiver[0];

            bool useAutoSwap = rx1.ReceiverApi.ReceiverApi.RTSA.AutoSwapping;
            if ((loopCount == 0) || this.m_TriggerVerifyNeeded)
            {
                result = this.VerifyTrigger(abortHandler);
                if (!useAutoSwap)
                {
                    // The old timer is disposed before a new one is made, so a re-verify never
                    // leaves two timers running.
                    if (this.m_PersistenceTimer != null)
                    {
                        this.m_PersistenceTimer.Dispose();
                    }
                    // HistogramUpdateRate is in seconds. It is turned into milliseconds for the
                    // timer.
                    this.m_PersistenceTimer = new IntervalTimer(this.m_RealTimeSAConfig.HistogramUpdateRate * 1000.0);
                    this.m_PersistenceTimer.Enabled = true;
                }
            }

            if (loopCount == 0)
            {
                // The first slice times take the hardware trigger time, in DateTime ticks.
                DateTime currentTime = rx1.ReceiverApi.ReceiverApi.RxFpga.TrigTime.ReadTime();
                // Have have time of trigger so far
                this.m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].FirstSliceTime = (ulong)currentTime.Ticks;
                this.m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].FirstSliceNumber = this.m_RealTimeSAConfig.SpectrogramSliceNumber;
                this.m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].FirstSliceTime = (ulong)currentTime.Ticks;
                this.m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].FirstSliceNumber = this.m_RealTimeSAConfig.PowerVsTimeSliceNumber;
                // Slice times are keyed by the capture offset, which moves forward on each re-arm.
                this.m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.Spectrogram, (ulong)this.m_CaptureOffset, (ulong)currentTime.Ticks);
                this.m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.PvT, (ulong)this.m_CaptureOffset, (ulong)currentTime.Ticks);
            }
            else if (this.m_TriggerVerifyNeeded) // new acq, so reset the times
            {
                // The flag is cleared so later loops of this trigger do not re-verify.
                this.m_TriggerVerifyNeeded = false;
                DateTime currentTime = rx1.ReceiverApi.ReceiverApi.RxFpga.TrigTime.ReadTime();

                // only the fist slice time needs to be updated
                // there should be no need for updating the trigger time for a new acquisition
                this.m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.Spectrogram, (ulong)this.m_CaptureOffset, (ulong)currentTime.Ticks);
                this.m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.PvT, (ulong)this.m_CaptureOffset, (ulong)currentTime.Ticks);
            }

            return result;
        }

        /// <summary>
        /// Waits until an acquisition is complete.
        /// This method must be called prior to a call to the AutoRetrieval function.
        /// </summary>
        /// <param name="abortHandler">Abort handler.</param>
        /// <param name="loopCount">This is the number of times we have looped on the acquisition</param>
        /// <returns>Result of the wait operation.</returns>
        public override SacqReturnCODE WaitForAcquisitionComplete(AbortHandler abortHandler, int loopCount)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;
            int receiverCount = this.m_FeldsparWBDIFReceiver.Count;
            bool eventReceived = false;
            bool waitForHistogramPeriod = true;
            bool[] postTriggerCompletePerReceiver = new bool[receiverCount];

            var rx1 = this.m_FeldsparWBDIFReceiver[0];
            // Wait for Frame_Avail interrupt until the properly number of slices come in
            if (rx1.ReceiverApi.ReceiverApi.RTSA.AutoSwapping == true)
            {
                while ((returnCode == SacqReturnCODE.sacqReturnOK) && !this.RequiredSlicesReceived())
                {
                    bool postTrigCompleteForAll = true;

                    Parallel.For(0, receiverCount,
                        i =>
                        {
                            postTriggerCompletePerReceiver[i] = this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSAPostTriggerComplete();
                        });

                    // Determine if the RT-SA triggering has completed
                    for (int i = 0; i < receiverCount; i++)
                    {
                        postTrigCompleteForAll = postTrigCompleteForAll && postTriggerCompletePerReceiver[i];
                    }

                    if (postTrigCompleteForAll)
                    {
                        // Adjust number of slices to return
                        this.ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram);
                        // endSlice is the first requested slice on the same scale as the swap
                        // count, which starts at the capture offset.
                        long endSlice = this.m_RealTimeSAConfig.SpectrogramSliceNumber - this.m_RealTimeSAConfig.SpectrogramCaptureOffset;
                        long curMaxSlice = this.GetMinSwapNumber(); // moved logic up to include immediate slices onto sweep list
                        // curMaxSlice - endSlice is the number of slices present past the start.
                        // If fewer than requested have arrived, the count to return is cut to what
                        // is there.
                        if (this.m_RealTimeSAConfig.NumSpectrogramSlicesToReturn > (curMaxSlice - endSlice))
                        {
                            // When no slices are past the start, one slice is still returned so
                            // the spectrum fetch always has at least one slice.
                            if ((curMaxSlice - endSlice) <= 0)  // The two fftswap counters are going to be off by 1, leaving us with 0 slices avail on the spectrum funtion. Making one slice available to get rid of the segmentation fault.
                            {
                                this.m_RealTimeSAConfig.NumSpectrogramSlicesToReturn = 1;
                            }

                            else
                            {
                                this.m_RealTimeSAConfig.NumSpectrogramSlicesToReturn = (uint)(curMaxSlice - endSlice);
                            }

                        }

                        // Adjust number of slices to return
                        if (this.m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                        {
                            this.ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.pvt);
                            // PvT uses its own capture offset and slice number, not the
                            // spectrogram ones.
                            endSlice = this.m_RealTimeSAConfig.PowerVsTimeSliceNumber - this.m_RealTimeSAConfig.PvTCaptureOffset;
                            curMaxSlice = this.GetMinPvTSwapNumber(); // moved logic up to include immediate slices onto sweep list
                            if (this.m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn > (curMaxSlice - endSlice))
                            {
                                if ((curMaxSlice - endSlice) <= 0)  // The two fftswap counters are going to be off by 1, leaving us with 0 slices avail on the spectrum funtion. Making one slice available to get rid of the segmentation fault.
                                {
                                    this.m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn = 1;
                                    // This break leaves the wait loop at once, just as the break
                                    // after this block does, but it skips nothing that follows.
                                    break;
                                }

                                else
                                {
                                    this.m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn = (uint)(curMaxSlice - endSlice);
                                }
                            }
                        }
                        // Once every receiver reports post-trigger complete, no more slices will
                        // arrive, so the loop ends with the counts trimmed above.
                        break;
                    }
                    else
                    {
        

                        // Wait for the expected interrupt
                        try
                        {
                            bool aborted = false;
                            var aborthand = abortHandler.getAbortEvent(ref aborted);
                            if (aborted)
                            {
                                returnCode = SacqReturnCODE.sacqReturnABORTED;
                                break;
                            }

                            // On the first loop with no persistence trace active, the first pass
                            // does not wait for DataReady. It only reads the counters, and every
                            // later pass waits, since waitForHistogramPeriod is then false.
                            if (loopCount != 0 || waitForHistogramPeriod == false || m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                            {
                                for (int i = 0; i < this.m_FeldsparWBDIFReceiver.Count; i++)
                                {
                                      // A timeout of -1 waits with no limit, so only the abort
                                      // handle or an exception ends this wait. The receivers are
                                      // waited on one after another.
                                      this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.DataReady,
                                    -1, aborthand);
                                      
                                }
                            }

                            waitForHistogramPeriod = false;

                            // Determine if we need to adjust number of slices to return
                            this.ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram);
                            if (this.m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                            {
                                this.ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.pvt);
                            }
                            eventReceived = true;
                        }
                        catch (Agilent.CommonBaseband.HWControl.AbortException)
                        {
                            // Abort and timeout set the return code, which ends the loop on its
                            // next check. The finally block still releases the abort event.
                            returnCode = SacqReturnCODE.sacqReturnABORTED;
                        }
                        catch (Agilent.CommonBaseband.HWControl.TimeoutException)
                        {
                            returnCode = SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT;
                        }
                        catch
                        {
                            // Any other exception returns at once. The finally block still runs
                            // first, so the abort event is always released.
                            return SacqReturnCODE.sacqReturnACQ_FAILURE;
                        }
                        finally
                        {
                            abortHandler.releaseAbortEvent();
                        }
                    }
                } // end while-loop

                // If no event was ever waited for (for example, post-trigger was already complete
                // on the first pass), the counters are still read once. This makes the slice
                // totals below reflect the hardware.
                if (eventReceived == false)
                {
                    this.ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram);
                    if (this.m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                    {
                        this.ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType.pvt);
                    }
                }
            }
            // Wait for a fixed amount of time to wait for counters to increment
            else
            {
                bool aborted = false;
                WaitHandle abortEvent = null;
                if (abortHandler != null)
                {
                    abortEvent = abortHandler.getAbortEvent(ref aborted);
                }
                try
                {
                    if (!aborted)
                    {
                        double timeout;
                        // This samplePeriod has no factor of 2, unlike LateConfigure and
                        // ActualSamplePeriod.
                        double samplePeriod = 1.0 / this.m_FeldsparWBDIFReceiver[0].ReceiverApi.GetSampleRate((int)ReceiverChannel.ChannelTypes.IQ);

                        if (loopCount == 0)
                        {
                            // The first loop waits for 1024 samples. Later loops wait for only the
                            // new samples per FFT. For example, with 256 overlap points the wait
                            // is 768 sample periods.
                            timeout = samplePeriod * 1024;
                        }
                        else
                        {
                            timeout = samplePeriod * (1024 - m_RealTimeSAConfig.FFTOverlapPoints);
                        }
                        // Don't abort the timer
                        if (abortEvent != null)
                        {
                            // m_PersistenceTimer is created by VerifyNextTrigger when auto
                            // swapping is off, so it must have run before this branch. The timer
                            // wait is not ended by abort.
                            this.m_PersistenceTimer.Wait(timeout, -1, abortEvent, true);
                        }
                        else
                        {
                            this.m_PersistenceTimer.Wait(timeout, -1, true);
                        }
                    }
                    else
                    {
                        returnCode = SacqReturnCODE.sacqReturnABORTED;
                    }
                }
                finally
                {
                    if (abortHandler != null)
                    {
                        abortHandler.releaseAbortEvent();
                    }
                }
            }

            return returnCode;
        }

        /// <summary>
        /// Does whatever is required after verifying whether or not acquisition is complete.
        /// By default, this function gets the acquired data for the specified acquisition.
        /// </summary>
        /// <returns>True if successful.</returns>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool status = true;
            bool aborted = false;
            bool fftFftFifoOverflow = false;

            IMergedDataBuffer histogramBuffer = null;
            IMergedDataBuffer overflowHistogramBuffer = null;
            IMergedDataBuffer spectrumBuffer = null;
            IMergedDataBuffer spectrogramBuffer = null;
            IMergedDataBuffer pvtRawBuffer = null;
            IMergedDataBuffer pvtBuffer = null;

            // Turn signals to data types
            if (this.IQConfig != null && this.IQResult != null && this.m_FeldsparWBDIFReceiver != null)
            {
                int receiverCount = this.m_FeldsparWBDIFReceiver.Count;

                FeldsparWBDIFReceiver FirstReceiver = this.m_FeldsparWBDIFReceiver[0];

                bool useAutoSwap = FirstReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping;

                if (this.IQConfig.HardbopControl != null)
                {
                    this.IQConfig.HardbopControl.IsSubscribed(Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType.SacqGetData);
                }

                try
                {
                    int[] fftCounts = new int[receiverCount];

                    var abortw = abortHandler.getAbortEvent(ref aborted);
                    if (aborted)
                    {
                        // The method returns before the finally block has run, but the finally
                        // still releases the abort event.
                        return status;
                    }

                    // Alternates between 0 and 1 on each retrieval.
                    this.m_WhichFFTBuffer = (this.m_WhichFFTBuffer + 1) % 2;
                    for (int i = 0; i < receiverCount; i++)
                    {
                        if (!useAutoSwap)
                        {
                            // In manual mode the buffer swap returns the FFT count, and it also
                            // reports an FFT FIFO overflow for that receiver.
                            fftCounts[i] = this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.SwapRTSABuffers(abortw, out fftFftFifoOverflow);
                            this.m_RealTimeSAResult.AutoSwapMode = false;
                        }
                        else
                        {
                            fftCounts[i] = this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate;
                            this.m_RealTimeSAResult.AutoSwapMode = true;
                        }
                    }


                    int iqCount;
                    ReceiverChannel.DataTypes iqType = ReceiverChannel.DataTypes.REAL;
                    int iqSampleRate;
                    int iqPointsPerAcq;
                    FirstReceiver.ReceiverApi.ReceiverApi.Channels[(int)ReceiverChannel.ChannelTypes.IQ].GetDataInfo(out iqCount, out iqType, out iqSampleRate, out iqPointsPerAcq);
                    // Indexes 0 and 1 mean this needs at least two receivers. The smaller FFT
                    // count is reported, so the value matches the receiver with less data.
                    this.m_RealTimeSAResult.HistogramFFTCounts = Math.Min(fftCounts[0], fftCounts[1]);
                    // This holds the overflow flag from the last receiver swapped. It stays false
                    // in auto swap mode, where no swap is made here.
                    this.m_RealTimeSAResult.FMTTriggerPresent = fftFftFifoOverflow;
                    // The scale is 2 raised to the preshift factor. For example, a factor of 3
                    // gives 8.
                    this.m_RealTimeSAResult.AverageDetectorScale = 1 << FirstReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTControl.FFTTracePreshiftFactor;

                }
                finally
                {
                    abortHandler.releaseAbortEvent();
                }

                if (m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Histogram))
                {
                    if (useAutoSwap)
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.HistogramAutoMode;
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.HistogramAutoMode].CurrentSliceNumber = m_RealTimeSAConfig.HistogramNumber;
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.HistogramAutoMode].CurrentNumberOfSlices = m_RealTimeSAConfig.NumberOfHistogramsToReturn;
                    }
                    else
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.Histogram;
                        // In manual mode a single persistence trace is returned, with no earlier
                        // slices available.
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.HistogramAutoMode].CurrentSliceNumber = 1;
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.HistogramAutoMode].CurrentNumberOfSlices = 1;
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.HistogramAutoMode].MaxSliceAvailable = 0;
                    }
                    histogramBuffer = this.m_RealTimeSAResult.HistogramSignal.Data as IMergedDataBuffer;
                    if (histogramBuffer != null)
                    {
                        try
                        {
                            Parallel.For(0, receiverCount,
                                i =>
                                {
                                    // Each parallel worker tags the shared merged buffer with its
                                    // receiver slot (1-based), so GetData writes into that
                                    // receiver's part. The finally block resets the tags to no
                                    // thread (-1) and buffer 0.
                                    histogramBuffer.ActiveBuffer = (uint)(i + 1);
                                    histogramBuffer.ThreadBuffer = i + 1;
                                    using (ParallelAbortHandler parallelAbortHandler = new ParallelAbortHandler(abortHandler))
                                    {
                                        // status is overwritten by each worker, so it holds
                                        // whichever receiver's GetData finished last.
                                        status = this.m_FeldsparWBDIFReceiver[i].GetData(1, this.m_RealTimeSAResult.HistogramSignal.NumberOfPoints, this.m_RealTimeSAResult,
                                                                 this.m_RxGainCompensation[i], parallelAbortHandler);
                                       }
                                });
                        }
                        finally
                        {
                            histogramBuffer.ThreadBuffer = -1;
                            histogramBuffer.ActiveBuffer = 0;
                        }
                    }

                    // Flip overflow histograms
                    if (useAutoSwap)
                    {
                        this.m_RealTimeSAResult.CurrentResult = ResultType.OverflowHistogramAutoMode;
                    }
                    else
                    {
                        this.m_RealTimeSAResult.CurrentResult = ResultType.OverflowHistogram;
                    }

                    overflowHistogramBuffer = this.m_RealTimeSAResult.OverflowHistogramSignal.Data as IMergedDataBuffer;
                    if (overflowHistogramBuffer != null)
                    {
                        try
                        {
                            Parallel.For(0, receiverCount,
                                i =>
                                {
                                    overflowHistogramBuffer.ActiveBuffer = (uint)(i + 1);
                                    overflowHistogramBuffer.ThreadBuffer = i + 1;
                                    using (ParallelAbortHandler parallelAbortHandler = new ParallelAbortHandler(abortHandler))
                                    {
                                        status = this.m_FeldsparWBDIFReceiver[i].GetData(0, this.m_RealTimeSAResult.OverflowHistogramSignal.NumberOfPoints, this.m_RealTimeSAResult,
                                                                 this.m_RxGainCompensation[i], parallelAbortHandler);
                                    }
                                });
                        }
                        finally
                        {
                            overflowHistogramBuffer.ThreadBuffer = -1;
                            overflowHistogramBuffer.ActiveBuffer = 0;
                        }
                    }

                    // max slice available is max swap number minus 1
                    long curMaxSlice = GetMinSwapNumber();
                    // The highest complete slice is one below the slowest receiver's swap count.
                    // For example, a count of 5 gives 4, and a count of 0 or 1 gives 0.
                    if (curMaxSlice <= 1)
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.HistogramAutoMode].MaxSliceAvailable = 0;
                    }
                    else
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.HistogramAutoMode].MaxSliceAvailable = curMaxSlice - 1;
                    }

                    FirstReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Read();
                    // This uses receiver 0's raw register only, with no rollover handling, plus
                    // the re-arm total and capture offset, cut to 32 bits.
                    UInt32 swapCount = (UInt32)(FirstReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Counter + this.m_PreviousSwaps[0] + m_RealTimeSAConfig.SpectrogramCaptureOffset);
                    // Example: 3 histograms to return, a swap count of 40 and histogram number 38
                    // give 3 + 40 - 38 = 5 buffers in flight.
                    this.m_RealTimeSAResult.NumHistogramBuffersInFlight = (UInt32)(this.m_RealTimeSAConfig.NumberOfHistogramsToReturn + swapCount - this.m_RealTimeSAConfig.HistogramNumber);
                    this.m_RealTimeSAResult.MaxAutoSwapHistogramBuffers = 5;
                }


                if (this.m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrum))
                {
                    if (useAutoSwap)
                    {
                        this.m_RealTimeSAResult.CurrentResult = ResultType.SpectrumAutoMode;
                        bool histo = this.m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Histogram);
                        bool spec = this.m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrogram);
                        // Spectrum slices follow the histogram numbering unless raw FFT IO is
                        // active and persistence is off. In that case they follow the spectrogram
                        // slices.
                        if (FirstReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(RTSA.MeasurementType.RawFFTBufferIO) == false || histo)
                        {
                            this.m_RealTimeSAResult.SliceInfo[(int)ResultType.SpectrumAutoMode].CurrentSliceNumber = this.m_RealTimeSAConfig.HistogramNumber;
                            this.m_RealTimeSAResult.SliceInfo[(int)ResultType.SpectrumAutoMode].CurrentNumberOfSlices = this.m_RealTimeSAConfig.NumberOfHistogramsToReturn;
                        }
                        else
                        {
                            this.m_RealTimeSAResult.SliceInfo[(int)ResultType.SpectrumAutoMode].CurrentSliceNumber = this.m_RealTimeSAConfig.SpectrogramSliceNumber;
                            this.m_RealTimeSAResult.SliceInfo[(int)ResultType.SpectrumAutoMode].CurrentNumberOfSlices = this.m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;
                        }

                        // In auto swap mode with the spectrogram required, the spectrum shares the
                        // spectrogram data, so the separate spectrum fetch below is skipped.
                        this.m_RealTimeSAResult.SharedSpectrumSpectrogram = spec;
                    }
                    else
                    {
                        this.m_RealTimeSAResult.CurrentResult = ResultType.Spectrum;
                        this.m_RealTimeSAResult.SliceInfo[(int)ResultType.SpectrumAutoMode].CurrentNumberOfSlices = 1;
                        this.m_RealTimeSAResult.SharedSpectrumSpectrogram = false;
                    }
                    if (this.m_RealTimeSAResult.SharedSpectrumSpectrogram == false)
                    {
                        spectrumBuffer = this.m_RealTimeSAResult.SpectrumSignal.Data as IMergedDataBuffer;
                        if (spectrumBuffer != null)
                        {
                            try
                            {
                                Parallel.For(0, receiverCount,
                                    i =>
                                    {
                                        spectrumBuffer.ActiveBuffer = (uint)(i + 1);
                                        spectrumBuffer.ThreadBuffer = i + 1;
                                        using (ParallelAbortHandler parallelAbortHandler = new ParallelAbortHandler(abortHandler))
                                        {
                                            // Spectrum, spectrogram and PvT fetches all read 2048
                                            // points from buffer 1 of each receiver.
                                            status = this.m_FeldsparWBDIFReceiver[i].GetData(1, 2048,
                                                                     this.m_RealTimeSAResult, this.m_RxGainCompensation[i], parallelAbortHandler);
                                        }
                                    });
                            }
                            finally
                            {
                                spectrumBuffer.ThreadBuffer = -1;
                                spectrumBuffer.ActiveBuffer = 0;
                            }
                        }
                    }
                }

                // This block runs when spectrogram or PvT is active, even if not required, so
                // slice availability is always updated for either trace.
                if (this.m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram) || this.m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                {
                    this.m_RealTimeSAResult.MarkSpectrogram = true;
                    this.m_RealTimeSAResult.CurrentResult = ResultType.Spectrogram;
                    this.m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].CurrentSliceNumber = this.m_RealTimeSAConfig.SpectrogramSliceNumber;
                    this.m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].CurrentNumberOfSlices = this.m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;
                    if (this.m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrogram))
                    {
                        // When a separate spectrum fetch already ran, the spectrogram is not
                        // marked.
                        if (this.m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrum) && !this.m_RealTimeSAResult.SharedSpectrumSpectrogram)
                        {
                            this.m_RealTimeSAResult.MarkSpectrogram = false;
                        }
                        spectrogramBuffer = this.m_RealTimeSAResult.SpectrogramSignal.Data as IMergedDataBuffer;
                        if (spectrogramBuffer != null)
                        {
                            try
                            {
                                Parallel.For(0, receiverCount,
                                    i =>
                                    {
                                        spectrogramBuffer.ActiveBuffer = (uint)(i + 1);
                                        spectrogramBuffer.ThreadBuffer = i + 1;
                                        using (ParallelAbortHandler parallelAbortHandler = new ParallelAbortHandler(abortHandler))
                                        {
                                            status = this.m_FeldsparWBDIFReceiver[i].GetData(1, 2048, this.m_RealTimeSAResult,
                                             this.m_RxGainCompensation[i], parallelAbortHandler);
                                        }
                                    });
                                                
                            }
                            finally
                            {
                                spectrogramBuffer.ThreadBuffer = -1;
                                spectrogramBuffer.ActiveBuffer = 0;
                            }
                        }
                    }

                    // max slice available is max swap number minus 1
                    long curMaxSlice = GetMinSwapNumber(); // moved logic up to include immediate slices onto sweep list
                    if (curMaxSlice <= 1)
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].MaxSliceAvailable = 0;
                    }
                    else
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].MaxSliceAvailable = curMaxSlice - 1;
                    }

                    this.m_RealTimeSAResult.FFTsPerSlice = (uint)FirstReceiver.ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate;
                }

                if (this.m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.PowerVsTime) || this.m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.PowerVsTimeRaw))
                {
                    this.m_RealTimeSAResult.CurrentResult = ResultType.PowerVsTime;
                    this.m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].CurrentSliceNumber = this.m_RealTimeSAConfig.PowerVsTimeSliceNumber;
                    this.m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].CurrentNumberOfSlices = this.m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn;
                    pvtRawBuffer = this.m_RealTimeSAResult.RawPowerVsTimeSignal.Data as IMergedDataBuffer;
                    pvtBuffer = this.m_RealTimeSAResult.PowerVsTimeSignal.Data as IMergedDataBuffer;
                    // PvT is fetched only when both the raw and processed PvT buffers are merged
                    // buffers. Both are tagged with the receiver slot at once.
                    if (pvtRawBuffer != null && pvtBuffer != null)
                    {
                        try
                        {
                            Parallel.For(0, receiverCount,
                                i =>
                                {
                                    pvtRawBuffer.ActiveBuffer = (uint)(i + 1);
                                    pvtRawBuffer.ThreadBuffer = (i + 1);
                                    pvtBuffer.ActiveBuffer = (uint)(i + 1);
                                    pvtBuffer.ThreadBuffer = (i + 1);
                                    using (ParallelAbortHandler parallelAbortHandler = new ParallelAbortHandler(abortHandler))
                                    {
                                        status = this.m_FeldsparWBDIFReceiver[i].GetData(1, 2048, this.m_RealTimeSAResult,
                                                                 this.m_RxGainCompensation[i], parallelAbortHandler);
                                    }
                                });
                        }
                        finally
                        {
                            pvtRawBuffer.ThreadBuffer = -1;
                            pvtRawBuffer.ActiveBuffer = 0;
                            pvtBuffer.ThreadBuffer = -1;
                            pvtBuffer.ActiveBuffer = 0;
                        }
                    }

                    // max slice available is max swap number minus 1
                    long curMaxSlice = GetMinPvTSwapNumber();
                    if (curMaxSlice <= 1)
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].MaxSliceAvailable = 0;
                    }
                    else
                    {
                        m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].MaxSliceAvailable = curMaxSlice - 1;
                    }
                }

                // Overflow flags are left as they were when an abort is pending.
                if (!abortHandler.abortRequested())
                {
                    // Check for overload
                    bool overflow = false;
                    bool memReadModeOverflow = false;
                    for (int i = 0; i < receiverCount; i++)
                    {
                        this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RxFpga.Status.Read();
                        overflow |= (this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RxFpga.Status.FFTFifoOverflow != 0);

                        this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RxFpga.Event.Read();
                        // The memory-read-mode overflow event is cleared once it has been seen, so
                        // the next retrieval reports only new overflows.
                        if (this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RxFpga.Event.FFTMemoryReadModeOverflow == 0x01)
                        {
                            this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.FFTMemoryUnderflow);
                            memReadModeOverflow = true;
                        }
                    }
                    this.m_RealTimeSAResult.FFTFifoOverflow = overflow;
                    this.m_RealTimeSAResult.FFTMemoryReadModeOverflow = memReadModeOverflow;

                }//end aborted

                this.IQResult.ReceiverGainCompensation = this.m_RxGainCompensation[0];

                // The IQ stream compensation is receiver 0's gain compensation divided by its cal
                // filter scale factor.
                this.IQResult.IQStreamGainCompensation = this.m_RxGainCompensation[0] / this.m_FeldsparWBDIFReceiver[0].ReceiverApi.ReceiverApi.GetCalFilterScaleFactor();

                this.IQResult.ActualIFBW = this.IQConfig.IfBw;
                this.IQResult.ActualIFType = this.IQConfig.IFType;
                // Half the reciprocal of the IQ rate, the same period used for trigger timing in
                // LateConfigure.
                this.IQResult.ActualSamplePeriod = 1.0 / (2.0 * FirstReceiver.ReceiverApi.GetSampleRate((int)ReceiverChannel.ChannelTypes.IQ));

                if (this.m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram) || this.m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                {
                    // A new capture info object is made here on each retrieval. CurrentCaptureInfo
                    // dereferences it, so it needs at least one retrieval with spectrogram or PvT
                    // active.
                    this.m_RealTimeSACaptureInfo = new RealTimeSADualCaptureInfo();
                    this.m_RealTimeSACaptureInfo.SingleDifFrequencyBins = this.m_RealTimeSAResult.SingleDifFrequencyBins;
                    this.m_RealTimeSACaptureInfo.DisplayFrequencyBins = this.m_RealTimeSAResult.DisplayFrequencyBins;
                    this.m_RealTimeSACaptureInfo.EdgeFrequencyBinsOffset = this.m_RealTimeSAResult.EdgeFrequencyBinsOffset;
                    this.m_RealTimeSACaptureInfo.CenterFrequencyBinsOffset = this.m_RealTimeSAResult.CenterFrequencyBinsOffset;
                }

                this.IQResult.TriggerDelayRemainderInSecs = 0.0;
                this.IQResult.TriggerInterpTimeInSecs = 0.0;

                if (this.IQConfig.HardbopControl != null)
                {
                    this.IQConfig.HardbopControl.IsSubscribed(Agilent.SAPhysics.IQPairs.FeldsparHardbopControl.HardbopEventType.IQRetrieval);

                }
            }

            return status;
        }

        /// <summary>
        /// Stops the last acquisition and publishes the available slices.
        /// </summary>
        /// <param name="abortHandler">Abort handler.</param>
        /// <param name="loopCount">This is the number of times we have looped on the acquisition</param>
        /// <returns>Result of the stop operation.</returns>
        public override SacqReturnCODE StopLastAcquisition(AbortHandler abortHandler, int loopCount)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;

            // With a null handle, the shutdown waits a fixed short delay and cannot be aborted.
            this.ShutdownRTSA(null);

            if (this.m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
            {
                // Published slices are limited by the slowest receiver. SpillOver is how far the
                // fastest receiver ran past it.
                this.m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].MaxSliceAvailable = this.GetMinSwapNumber() - 1;
                this.m_RealTimeSAResult.SliceInfo[(int)ResultType.Spectrogram].SpillOver = this.GetMaxSwapNumber() - this.GetMinSwapNumber();
            }

            if (this.m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
            {
                this.m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].MaxSliceAvailable = this.GetMinPvTSwapNumber() - 1;
                this.m_RealTimeSAResult.SliceInfo[(int)ResultType.PowerVsTime].SpillOver = this.GetMaxPvTSwapNumber() - this.GetMinPvTSwapNumber();
            }

            return returnCode;
        }

        /// <summary>
        /// Releases the hardware once the acquisition is done.
        /// </summary>
        /// <returns>True if successful.</returns>
        public override bool DoneWithHw()
        {
            // When spectrogram or PvT is active, RTSA is left running here and is shut down by
            // StopLastAcquisition.
            if (!this.m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram) && !this.m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
            {
                this.ShutdownRTSA(null);
            }

            base.DoneWithHw();

            // Timer disposal is locked on this instance and nulled, so a second call does nothing.
            lock (this)
            {
                if (this.m_PersistenceTimer != null)
                {
                    this.m_PersistenceTimer.Dispose();
                    this.m_PersistenceTimer = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets the smallest spectrogram swap number over all receivers
        /// </summary>
        public long GetMinSwapNumber()
        {
            // With no receivers, this returns Int64.MaxValue.
            long minSwapNumber = Int64.MaxValue;
            long swapNumber = 0;
            for (int i = 0; i < this.m_FeldsparWBDIFReceiver.Count; i++)
            {
                swapNumber = this.GetSwapNumber(i);
                if (swapNumber < minSwapNumber)
                {
                    minSwapNumber = swapNumber;
                }
            }
            return minSwapNumber;
        }

        /// <summary>
        /// Gets the largest spectrogram swap number over all receivers
        /// </summary>
        public long GetMaxSwapNumber()
        {
            // With no receivers, this returns Int64.MinValue.
            long maxSwapNumber = Int64.MinValue;
            long swapNumber = 0;
            for (int i = 0; i < this.m_FeldsparWBDIFReceiver.Count; i++)
            {
                swapNumber = this.GetSwapNumber(i);
                if (swapNumber > maxSwapNumber)
                {
                    maxSwapNumber = swapNumber;
                }
            }
            return maxSwapNumber;
        }

        /// <summary>
        /// Gets the spectrogram swap number of a single receiver
        /// </summary>
        /// <param name="whichReceiver">Which receiver letter we are interested in</param>
        public long GetSwapNumber(int whichReceiver)
        {
            // The per-receiver counters restart at zero on every re-arm, so the slices counted
            // under earlier triggers (m_PreviousSwaps) are added back. This keeps the swap number
            // rising across the whole capture.
            return this.m_SwapNumber[whichReceiver] + this.m_PreviousSwaps[whichReceiver];
        }

        /// <summary>
        /// Gets the smallest PvT swap number over all receivers
        /// </summary>
        public long GetMinPvTSwapNumber()
        {
            long minSwapNumber = Int64.MaxValue;
            long swapNumber = 0;
            for (int i = 0; i < this.m_FeldsparWBDIFReceiver.Count; i++)
            {
                swapNumber = this.GetPvTSwapNumber(i);
                if (swapNumber < minSwapNumber)
                {
                    minSwapNumber = swapNumber;
                }
            }
            return minSwapNumber;
        }

        /// <summary>
        /// Gets the largest PvT swap number over all receivers
        /// </summary>
        public long GetMaxPvTSwapNumber()
        {
            long maxSwapNumber = Int64.MinValue;
            long swapNumber = 0;
            for (int i = 0; i < this.m_FeldsparWBDIFReceiver.Count; i++)
            {
                swapNumber = this.GetPvTSwapNumber(i);
                if (swapNumber > maxSwapNumber)
                {
                    maxSwapNumber = swapNumber;
                }
            }
            return maxSwapNumber;
        }

        /// <summary>
        /// Gets the PvT swap number of a single receiver
        /// </summary>
        /// <param name="whichReceiver">Which receiver letter we are interested in</param>
        public long GetPvTSwapNumber(int whichReceiver)
        {
            // The PvT count shares m_PreviousSwaps with the spectrogram count, so both advance by
            // the same UpdatesPerTrigger on each re-arm.
            return this.m_PvTSwapNumber[whichReceiver] + this.m_PreviousSwaps[whichReceiver];
        }

        /// <summary>
        /// Performs data retrieval operation.
        /// </summary>
        /// <param name="settings">Capture playback settings</param>
        /// <param name="results">Capture playback results</param>
        public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
        {
            System.Collections.Generic.SortedList<RtsaCaptureRange, RtsaCaptureInfo> sl = settings.ReadInfo as System.Collections.Generic.SortedList<RtsaCaptureRange, RtsaCaptureInfo>;
            if (sl == null)
            {
                return;
            }

            // Zero length returns without reading, and SamplesRead is left unset.
            if (settings.Length == 0)
            {
                return;
            }

            bool overRange = false;
            int numOfReceivers = this.m_FeldsparWBDIFReceiver.Count;
            // Each slice is 2048 ints per receiver. Receivers sit back to back in the raw buffer.
            // For example, a length of 10 with two receivers needs 40960 ints, and receiver 1
            // starts at 20480.
            long fetchLength = settings.Length * 2048;
            long rawFetchLength = numOfReceivers * fetchLength;


            // The buffer mode comes from the first capture entry only, and is applied to every
            // receiver.
            bool spectrogramReadMode = sl.Values[0].BufferMode.HasFlag(RtsaCaptureInfo.CaptureBufferMode.Spectrogram);
            bool pvtReadMode = sl.Values[0].BufferMode.HasFlag(RtsaCaptureInfo.CaptureBufferMode.PvT);

            // The raw buffer is reused when its size matches. Otherwise it is replaced with a new
            // segment.
            if (settings.RawBuffer == null || settings.RawBuffer.Count != rawFetchLength)
            {
                settings.RawBuffer = Agilent.Physics.MemoryManager.GetSegmentInt((int)rawFetchLength);
            }

            for (int receiverNum = 0; receiverNum < numOfReceivers; receiverNum++)
            {
                this.m_FeldsparWBDIFReceiver[receiverNum].SetRTSABufferMode(spectrogramReadMode, pvtReadMode, false, settings.AbortHandler);

                ArraySegment<int> fetchBuffer = new ArraySegment<int>(settings.RawBuffer.InnerArray(), settings.RawBuffer.InnerLowerBound + (int)(receiverNum * fetchLength), (int)fetchLength);

                // Channel 0 reads raw spectrogram data unpacked into the fetch buffer. Other
                // channels turn the raw data into PvT doubles section by section.
                if (settings.Channel == (int)PostCaptureReceiver.Channel0)
                {
                    this.m_FeldsparWBDIFReceiver[receiverNum].GetRTSASpectrogramData(
                        fetchBuffer,
                        settings.Offset,
                        (uint)settings.Length,
                        checkForStale: false,
                        markData: true,
                        settings.AbortHandler);
                }
                else
                {
                    RtsaCaptureSectionIterator sections = new RtsaCaptureSectionIterator((uint) settings.Offset, (uint) settings.Length, sl, false);

                    while (sections.MoveNext())
                    {
                        RtsaCaptureSection section = sections.Current;
                        uint captureLength = (uint)(section.End - section.Start);

                        // If a double[] was passed directly as the destination buffer then its range will not be within memory manager
                        //      'dirty block' and thus not be writeable by native code.  In this case we cannot get an ArraySegment<double>
                        //      (at the offset we need below for each slice) to represent a function of our destination buffer. 
                        //      so as opposed to using the generating an ArraySegmentEx for the destination 
                        //      we'll just pass in the whole array and the one from the read functions will always have an offset of 0.

                        if (settings.OutputBuffer.GetType().Equals(typeof(double[])))
                        {
                            // The PvT output is 1024 doubles per slice, starting at the section
                            // start. For example, start 3 with length 2 covers doubles 3072 to
                            // 5119.
                            ArraySegment<double> outbuf = new ArraySegment<double>((double[])settings.OutputBuffer, (int)section.Start * 1024, (int)captureLength * 1024);
                        
                            this.m_FeldsparWBDIFReceiver[receiverNum].GetRTSAPowerVsTimeData(
                                fetchBuffer,  // InputBuffer
                                outbuf,  // OutputBuffer
                                ref overRange, // OverRange
                                section.Info.PvTGainCompensation,
                                sliceNumber: (uint)section.Slice, // IndexSlice
                                captureLength, // SliceCount
                                checkForStale: false,// ReSpecLogCenter
                                section.Info.PvTAverageDetector,
                                section.Info.PvTAverageScale,
                                section.Info.PvTFirstSliceAverageScale,
                                sliceTimeInfo: null, // ReusedResultBuffer
                                settings.AbortHandler);
                        }
                        else if (settings.OutputBuffer.GetType().Equals(typeof(Agilent.Common.MemoryManager.ArraySegmentEx<double>)))
                        {
                            Agilent.Common.MemoryManager.ArraySegmentEx<double> outbuf = (Agilent.Common.MemoryManager.ArraySegmentEx<double>)settings.OutputBuffer;
                            // For a segment, the slice offset is added to the segment's own lower
                            // bound.
                            ArraySegment<double> outSeg = new ArraySegment<double>(outbuf.InnerArray(), outbuf.InnerLowerBound + (int)section.Start * 1024, (int)captureLength * 1024);
                            
                            this.m_FeldsparWBDIFReceiver[receiverNum].GetRTSAPowerVsTimeData(
                                fetchBuffer,  // InputBuffer
                                outSeg,  // OutputBuffer
                                ref overRange, // OverRange
                                section.Info.PvTGainCompensation,
                                sliceNumber: (uint)section.Slice, // IndexSlice
                                captureLength, // SliceCount
                                checkForStale: false,// ReSpecLogCenter
                                section.Info.PvTAverageDetector,
                                section.Info.PvTAverageScale,
                                section.Info.PvTFirstSliceAverageScale,
                                sliceTimeInfo: null, // ReusedResultBuffer
                                settings.AbortHandler);
                        }
                        else
                        {
                            SpectrogramPlaybackBuffer outbuf = settings.OutputBuffer as SpectrogramPlaybackBuffer;
                            ArraySegment<double> outSeg = new ArraySegment<double>(outbuf.SliceData, (int)section.Start * 1024, (int)captureLength * 1024);
                        
                            this.m_FeldsparWBDIFReceiver[receiverNum].GetRTSAPowerVsTimeData(
                                fetchBuffer,  // InputBuffer
                                outSeg,  // OutputBuffer
                                ref overRange, // OverRange
                                section.Info.PvTGainCompensation,
                                sliceNumber: (uint)section.Slice, // IndexSlice
                                captureLength, // SliceCount
                                checkForStale: false,// ReSpecLogCenter
                                section.Info.PvTAverageDetector,
                                section.Info.PvTAverageScale,
                                section.Info.PvTFirstSliceAverageScale,
                                sliceTimeInfo: null, // ReusedResultBuffer
                                settings.AbortHandler);
                        }
                    }

                    // Over-range builds up across all sections and receivers and is never cleared
                    // here.
                    results.OverRange |= overRange;
                }
            }

            // The sample count is one receiver's worth (length × 2048), not the raw total.
            results.SamplesRead = settings.Length * 2048;
        }

        #endregion

        #region public methods

        /// <summary>
        /// This is to alert things what mode/numbers of slices/etc. it is capturing
        /// </summary>
        public override DeepCaptureInfo CurrentCaptureInfo
        {
            get
            {
                if (this.m_FeldsparWBDIFReceiver != null)
                {
                    // The receiver list is rebuilt on each read, one entry per receiver, all
                    // sharing the result's slice info.
                    this.m_RealTimeSACaptureInfo.RealTimeSACaptureInfos.Clear();

                    for (int receiverNum = 0; receiverNum < this.m_FeldsparWBDIFReceiver.Count; receiverNum++)
                    {
                        RealTimeSACaptureInfo aSetOfInfo = new RealTimeSACaptureInfo();
                        aSetOfInfo.ActiveChannels = 0;

                        // ActiveChannels counts spectrogram and PvT, so it is 0 to 2.
                        if (this.m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram)) aSetOfInfo.ActiveChannels++;
                        if (this.m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime)) aSetOfInfo.ActiveChannels++;

                        aSetOfInfo.CaptureSize[(int)PostCaptureReceiver.Channel0] = 4096;
                        aSetOfInfo.IFType = IFTypes.Type4kMHz;
                        aSetOfInfo.ReceiverGainCompensation = m_RxGainCompensation[receiverNum];
                        aSetOfInfo.SliceInfo = m_RealTimeSAResult.SliceInfo;
                        m_RealTimeSACaptureInfo.RealTimeSACaptureInfos.Add(aSetOfInfo);
                    }
                }

                this.m_RealTimeSACaptureInfo.ReceiverGainCompensation = m_RxGainCompensation[0];
                this.m_RealTimeSACaptureInfo.Generator = this;
                this.m_RealTimeSACaptureInfo.IsDualAcquisition = true;

                return this.m_RealTimeSACaptureInfo;
            }
        }
        #endregion

        #region easy lab stuff

        public double GetCorrectionGainOffset(int whichReceiver)
        {
            // Linear gain to dB. For example, a compensation of 10 gives 20 dB.
            return 20 * Math.Log10(this.m_RxGainCompensation[whichReceiver]);
        }

        public double GetFinalCorrectionGainOffset(int whichReceiver)
        {
            // Example: a compensation of 1 gives 45.826 - 60 = -14.174.
            return 45.826 - (20 * Math.Log10(this.m_RxGainCompensation[whichReceiver] * 1000.0));
        }
        #endregion

        #region Acquisition-specific methods

        #region Set Acquisition Parameters (post-frequency-band-change sensitive)

        /// <summary>
        /// Sets the current acquisition config information.
        /// </summary>
        /// <param name="configIn">Acquisition configuration information.</param>
        protected override void SetConfig(SacqBaseConfig configIn)
        {
            this.m_RealTimeSAConfig = (SacqRealTimeSAConfig)configIn;
        }

        /// <summary>
        /// Sets the current acquisition result information.
        /// </summary>
        /// <param name="resultIn">Acquisition result information.</param>
        protected override void SetResult(SacqBaseResult resultIn)
        {
            this.m_RealTimeSAResult = (SacqRealTimeSAResult)resultIn;
        }

        /// <summary>
        /// Setup Receiver
        /// </summary>
        /// <param name="abortHandler">Abort handler.</param>
        protected override bool SetupReceiver(AbortHandler abortHandler)
        {
            this.m_WhichFFTBuffer = 0;
            // For real-time SA this is the right auto scaling mode
            this.IQConfig.CalFilterAutoScaling = true;
            if (this.m_RealTimeSAConfig != null)
            {
                DifCapabilitiesContainer difCapabilities = this.m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Type4kMHz, this.m_RealTimeSAConfig.ExtendIfFlatness));
                this.m_RealTimeSAConfig.MaxRBWSetting = difCapabilities.MaxRTSARBW;
            }

            bool state = true;

            // Setup the current receiver
            for (int i = 0; i < this.m_FeldsparWBDIFReceiver.Count; i++)
            {
                state = state && this.m_FeldsparWBDIFReceiver[i].SetupReceiver(this.m_RealTimeSAConfig);
            }
            return state;
        }

        protected override void FinishTriggerSetup(AbortHandler abortHandler)
        {
            base.FinishTriggerSetup(abortHandler);

            Int32 displayAmplitudeBinsReceiver1 = 0;
            Int32 displayFrequencyBinsReceiver1 = 0;
            Int32 singleDifFrequencyBinsReceiver1 = 0;
            Int32 edgeFrequencyBinsOffsetReceiver1 = 0;
            Int32 centerFrequencyBinsOffsetReceiver1 = 0;

            for (int i = 0; i < this.m_FeldsparWBDIFReceiver.Count; i++)
            {
                // Determine Display parameters
                double iqSampleRate = this.m_FeldsparWBDIFReceiver[i].ReceiverApi.GetSampleRate((int)ReceiverChannel.ChannelTypes.IQ);
                double ampBinsToLeftEdgeOfPanadapter = this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.Channels[(int)ReceiverChannel.ChannelTypes.IQ].DisplayedFrequencyBins;
                // The displayed bins over 1024 give the share of the IQ rate that is shown. For
                // example, 800 bins give 0.78125.
                double difBwMultiplier = ampBinsToLeftEdgeOfPanadapter / 1024.0;  // Converts iqSampleRate Hz to DIF BW in PAF MHz
                double difBw = (difBwMultiplier * iqSampleRate);
                double panadapterCenter = difBw / 2;

                // This equals iqSampleRate / 1024, the width of one bin.
                double timeRBW = difBw / ampBinsToLeftEdgeOfPanadapter;
                double positionDifOffset = 0;

                // Receiver 1 takes its offset from the high NCO and every other receiver from the
                // low NCO. The center moves by the reference bin's distance from bin 434, times
                // the bin width.
                if (i == 1)
                {
                    positionDifOffset = timeRBW * (434.0 - this.m_HighNcoControl.ReferenceBin);
                }
                else
                {
                    positionDifOffset = timeRBW * (434.0 - this.m_LowNcoControl.ReferenceBin);
                }
                panadapterCenter -= positionDifOffset;

                // displayAmplitudeBinsReceiver1 is temp container of current rx.
                displayAmplitudeBinsReceiver1 = this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.Channels[(int)ReceiverChannel.ChannelTypes.IQ].DisplayedAmplitudeBins;
                // whether receiver is first (i=0)   then displayFrequencyBinsReceiver1 is temp container. if it's not first receiver(i=1) then display BinsReceiver1 is not temp.
                this.m_FeldsparWBDIFReceiver[i].GetDisplayFrequencyBins(this.IQConfig.IfBw, iqSampleRate, this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.WindowLength, AIFSignalRouteConfig.DualIFConfiguration.Dual, ref displayFrequencyBinsReceiver1, ref singleDifFrequencyBinsReceiver1, ref edgeFrequencyBinsOffsetReceiver1, ref centerFrequencyBinsOffsetReceiver1);

                if (this.m_ApplyCorrectionGainOffset)
                {
                    // The video shift per receiver comes from applying that receiver's gain
                    // compensation.
                    this.m_RealTimeSAResult.DualVideoShift[i] = this.m_FeldsparWBDIFReceiver[i].SetRtsaGainCompensation(this.m_RxGainCompensation[i]);
                }
                else  // for debugging
                {
                    this.m_RealTimeSAResult.DualVideoShift[i] = 0.0;
                    // When correction is off, the debug linear offset and a zero gain shift are
                    // written straight to the hardware.
                    this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.LinearMultiplier = this.m_DebugLinearOffset;
                    this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.GainShiftFactor = 0;
                }

                this.m_FeldsparWBDIFReceiver[i].SetupFMTFrequencyAndAmplitudeBinOffsets(i, edgeFrequencyBinsOffsetReceiver1, centerFrequencyBinsOffsetReceiver1, singleDifFrequencyBinsReceiver1,
                    this.IQConfig.TriggerConfig.UserCenterFrequency, panadapterCenter, this.IQConfig.TriggerConfig.UserAmplitudeOffset, this.m_RealTimeSAResult.DualVideoShift[i], true);
            }

            this.m_RealTimeSAResult.DualIFSetting = AIFSignalRouteConfig.DualIFConfiguration.Dual;
            this.m_RealTimeSAResult.DisplayAmplitudeBins = displayAmplitudeBinsReceiver1;    // display # traces at the left edge.
            this.m_RealTimeSAResult.DisplayFrequencyBins = displayFrequencyBinsReceiver1;         // display trace BW
            this.m_RealTimeSAResult.SingleDifFrequencyBins = singleDifFrequencyBinsReceiver1;
            this.m_RealTimeSAResult.EdgeFrequencyBinsOffset = edgeFrequencyBinsOffsetReceiver1;    // For adustments, but not used in DUAL MODE
            this.m_RealTimeSAResult.CenterFrequencyBinsOffset = centerFrequencyBinsOffsetReceiver1;
            // The single-trace video shift is receiver 0's shift.
            this.m_RealTimeSAResult.VideoShift = this.m_RealTimeSAResult.DualVideoShift[0];

            // Trigger mode is forced to Normal after every trigger setup.
            this.IQConfig.TriggerConfig.TriggerMode = Agilent.Physics.TriggerModeEnum.Normal;

        }

        /// <summary>
        /// Checks for IFBW limitations based upon iftype specified.
        /// </summary>
        /// <param name="bw">IF bw requested.</param>
        /// <param name="extendFlatness">Should we use extended flatness?</param>
        /// <returns>Limited IF bw.</returns>
        protected virtual double LimitIFBw(double bw, bool extendFlatness)
        {
            DifCapabilitiesContainer difCapabilities = this.m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Type4kMHz, extendFlatness));
            bw = base.LimitIFBw(bw);
            // The base limit is applied first, then the real-time IF bandwidth cap.
            if (bw > difCapabilities.MaxRealTimeIFBw)
            {
                bw = difCapabilities.MaxRealTimeIFBw;
            }


            return bw;
        }

        /// <summary>
        /// Checks the sample time against IF type.
        /// </summary>
        /// <param name="st">Requested sample time.</param>
        /// <param name="extendFlatness">Should we use extended flatness?</param>
        /// <returns>Limited(if needed) sample time.</returns>
        protected virtual double LimitSampleTime(double st, bool extendFlatness)
        {
            FeldsparWBDIFReceiver firstReceiver = this.m_FeldsparWBDIFReceiver[0];
            DifCapabilitiesContainer difCapabilities = this.m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Type4kMHz, extendFlatness));
            st = base.LimitSampleTime(st);
            if ((firstReceiver.OverSampleRatio / st) > difCapabilities.MaxRealTimeIFBw)
            {
                // The sample time is raised so oversample ratio / st does not pass the cap. For
                // example, a 2x ratio with a 100 MHz cap gives 1/(100e6 × 2).
                st = 1 / (difCapabilities.MaxRealTimeIFBw * firstReceiver.OverSampleRatio);
            }
            return st;
        }
        #endregion

        protected bool ShutdownRTSA(WaitHandle handle)
        {
            DelayWaitHandle waitHandle;
            if (handle == null)
            {
                // With no abort handle, there is a fixed 0.2 delay. With a handle, there is a 2.0
                // delay that the abort event can end early.
                waitHandle = new DelayWaitHandle(false, 0.2);
            }
            else
            {
                waitHandle = new DelayWaitHandle(2.0, handle as EventWaitHandle);
            }
            Parallel.For(0, this.m_FeldsparWBDIFReceiver.Count,
                i =>
                {
                    if (this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.StopRTSA(waitHandle))
                    {
                        // In manual mode, persistence data is read right after a successful stop,
                        // before ResetRTSA clears it.
                        if (this.m_RealTimeSAConfig.IsActive(ActiveResults.Histogram) && !this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                        {
                            // Fetch Main signal (Persistence tab)
                            int[] histData = (int[])this.m_RealTimeSAResult.HistogramSignal.Data.Buffer;
                            int histOffset = this.m_RealTimeSAResult.HistogramSignal.Data.Offset;
                            int histSize = this.m_RealTimeSAResult.HistogramSignal.HistogramMemorySize;

                            // Fetch Overflow signal.
                            int[] overflowData = (int[])this.m_RealTimeSAResult.OverflowHistogramSignal.Data.Buffer;
                            int overflowoffset = this.m_RealTimeSAResult.OverflowHistogramSignal.Data.Offset;
                            int overflowsize = this.m_RealTimeSAResult.OverflowHistogramSignal.HistogramMemorySize;

                            // Read half as much data for the overflow histogram data
                            if (this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.CompressOverflowHistogram)
                            {
                                // With compression on, only half of the overflow histogram is
                                // read.
                                overflowsize /= 2;
                            }

                            ArraySegment<int> histBuffer = new ArraySegment<int>(histData, histOffset, histSize);
                            ArraySegment<int> overflowBuffer = new ArraySegment<int>(overflowData, overflowoffset, overflowsize);

                            this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.GetRawData(1, histBuffer, waitHandle.TimeRemainingMs, handle);
                            this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.GetRawData(0, overflowBuffer, waitHandle.TimeRemainingMs, handle);
                        }

                        if (this.m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum) && !this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                        {
                            ArraySegment<int> fftBuffer = new ArraySegment<int>((int[])this.m_RealTimeSAResult.SpectrumSignal.Data.Buffer, this.m_RealTimeSAResult.SpectrumSignal.Data.Offset, 2048);
                            this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.GetRawData(1, fftBuffer, waitHandle.TimeRemainingMs, handle);
                        }
                    }

                    bool autoSwapPersistDuringFetch = this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(RTSA.MeasurementType.RawFFTBufferIO) && this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.AutoSwapping;
                    bool needPvtWhileFetching = this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(RTSA.MeasurementType.RawPvTBufferIO);

                    // Spectrogram IO is stopped and polling set to 0 only when it was running for
                    // auto-swap spectrogram or PvT.
                    if (autoSwapPersistDuringFetch || needPvtWhileFetching)
                    {
                        this.m_FeldsparWBDIFReceiver[i].StopRTSASpectrogramIO();
                        this.m_FeldsparWBDIFReceiver[i].SetRTSAPollRate(0, (uint)ReceiverEvents.DataReady, null);
                    }

                    if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
                    {
                        // Final counters are read before ResetRTSA, so the last slice counts
                        // survive the reset.
                        this.ReadSwapCounter(i, FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram);
                    }
                    if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                    {
                        this.ReadSwapCounter(i, FeldsparWBDIFRealTimeSAGenerator.CounterType.pvt);
                    }

                    this.m_FeldsparWBDIFReceiver[i].ReceiverApi.ReceiverApi.ResetRTSA();
                });
            return true;
        }

        protected override SacqReturnCODE StartReceiver(AbortHandler abortHandler, int whichReceiver)
        {
            FeldsparWBDIFReceiver receiver = this.m_FeldsparWBDIFReceiver[whichReceiver];
            SacqRealTimeSATriggerConfig rtsaTrigConfig = this.m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;
  
            bool useAutoSwap = receiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping;
            bool spectrogramEnabled = receiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(RTSA.MeasurementType.RawFFTBufferIO) && useAutoSwap;
            bool pvtEnabled = receiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(RTSA.MeasurementType.RawPvTBufferIO);
            bool histogramEnabled = receiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(RTSA.MeasurementType.HistogramFFTBufferIO);

            this.m_RealTimeSAResult.SpectrogramBufferMode = spectrogramEnabled;
            this.m_RealTimeSAResult.PvTBufferMode = pvtEnabled;
            this.m_RealTimeSAResult.HistogramBufferMode = histogramEnabled;

            if (spectrogramEnabled || pvtEnabled)
            {
                receiver.SetRTSABufferMode(spectrogramEnabled, pvtEnabled, histogramEnabled, abortHandler);
                receiver.StartRTSASpectrogramIO(this.m_RealTimeSAConfig.NumberOfSpectrogramSlices, rtsaTrigConfig.UpdatesPerTrigger, this.m_CaptureOffset, m_RealTimeSAConfig.HistogramUpdateRate, abortHandler);
  
                // Tell the receiver to poll for Persistence updates faster if its > than 1ms
                // You should typically use the histogram update rate for the polling rate
                // However, the polling rate must be equal or faster than ~17ms in a 4Mhz system for a 50,000 slice capture

                uint histCount = this.m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn;
                // The poll count follows the spectrogram slices when spectrogram IO is on, and the
                // PvT slices otherwise.
                if (spectrogramEnabled)
                {
                    histCount = this.m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;
                }
                // Fast update rates with more than 10 slices poll every rate × 1000 × count. For
                // example, 0.0005 s × 1000 × 100 gives 50.
                if (this.m_RealTimeSAConfig.HistogramUpdateRate < 0.001 && histCount > 10)
                {
                    receiver.SetRTSAPollRate((uint)(this.m_RealTimeSAConfig.HistogramUpdateRate * 1000.0 * histCount), (uint)ReceiverEvents.DataReady, abortHandler);
                }
            }

            return base.StartReceiver(abortHandler, whichReceiver);
        }

        /// <summary>
        /// Determines if a new trigger is required
        /// </summary>
        /// <param name="whichReceiver">Which receiver letter we are interested in</param>
        /// <param name="loopCount">Current loop count</param>
        /// <param name="arming">Whether or not this method is being called in the arming path</param>
        /// <returns>Whether or not to generate a new trigger</returns>
        private bool NewTriggerRequired(int whichReceiver, int loopCount, bool arming)
        {
            SacqRealTimeSATriggerConfig rtsaTrigConfig = this.m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;
            FeldsparWBDIFReceiver receiver = this.m_FeldsparWBDIFReceiver[whichReceiver];

            // If 'auto' mode is ON, then trigger a new aquisition every so often or when finished
            if (loopCount != 0 && rtsaTrigConfig != null)
            {
                if (!receiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                {
                    // In manual mode, a trigger is due every UpdatesPerTrigger loops. Zero turns
                    // this off.
                    if (rtsaTrigConfig.UpdatesPerTrigger != 0 &&
                        loopCount % rtsaTrigConfig.UpdatesPerTrigger == 0)
                    {
                        // Arm only happens once to start the trigger and this is inside a loop so always false
                        if (!arming)
                        {
                            // we need to aquire for Persistence 
                            // let PvT and Spectrogram stop collecting  ACPmode why is PvT added here 
                            return true;
                        }

                        // Arming
                        // This condition must have been here to consume the data
                        // I didn't consume the data because this generator doesn't have uData to consume
                        if (!receiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping && this.m_RealTimeSAConfig.TriggerConfig.TriggerType !=
                            TriggerSource.FrameMultiplexedTrigger)
                        {
                            // Was here originally when you get the uData, maybe here because getting data overwrote it
                            // Now you don't get the uData and this is brought up.
                            return true;
                        }
                    }
                }
                else
                {
                    // In auto swap mode, a new trigger follows post-trigger completion.
                    bool newTrigger = receiver.ReceiverApi.ReceiverApi.RTSAPostTriggerComplete();

                    // check to see if we collected the slices before returning new trigger
                    if (newTrigger && (!this.m_RealTimeSAConfig.IsRequired(ActiveResults.Spectrogram)) &&
                       !this.m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                    {
                        newTrigger = false;
                        if (rtsaTrigConfig.UpdatesPerTrigger != 0 &&
                          loopCount % rtsaTrigConfig.UpdatesPerTrigger == 0)
                        {
                            return true;
                        }
                    }
                        // max swap number to return was met
                    else if (newTrigger && m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture != 0)
                    {
                        this.ReadSwapCounter(whichReceiver, FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram);
                        // Once this receiver's total reaches the slice count to capture, no new
                        // trigger is requested.
                        if (this.GetSwapNumber(whichReceiver) >= m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture)
                        {
                            newTrigger = false;
                        }
                    }

                    return newTrigger;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if an FMT trigger is required (only for non-AutoSwap mode)
        /// </summary>
        /// <param name="whichReceiver">Which receiver letter we are interested in</param>
        /// <param name="loopCount">Current loop count</param>
        /// <returns>Whether or not to generate a new FMT trigger</returns>
        private bool NewFMTPollRequired(int whichReceiver, int loopCount)
        {
            SacqRealTimeSATriggerConfig rtsaTrigConfig = this.m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;

            // If 'auto' mode is OFF, and FMT is being used
            if (!this.m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.AutoSwapping &&
                this.m_RealTimeSAConfig.TriggerConfig.TriggerType == TriggerSource.FrameMultiplexedTrigger)
            {
                // Under the frame multiplexed trigger in manual mode, loop 0 always polls, and
                // later loops poll every UpdatesPerTrigger loops.
                if (loopCount == 0)
                {
                    return true;
                }

                if (rtsaTrigConfig.UpdatesPerTrigger != 0 &&
                    loopCount % rtsaTrigConfig.UpdatesPerTrigger == 0)
                {
                    return true;
                }
            }  

            return false;
        }

        /// <summary>
        /// Reads a given swap counter from all available receivers
        /// </summary>
        /// <param name="whichCounter">Which counter register to poll</param>
        private void ReadSwapCounter(FeldsparWBDIFRealTimeSAGenerator.CounterType whichCounter)
        {
            for (int i = 0; i < this.m_FeldsparWBDIFReceiver.Count; i++)
            {
                this.ReadSwapCounter(i, whichCounter);
            }
        }

        /// <summary>
        /// Reads a given swap counter from a single receiver
        /// </summary>
        /// <param name="whichReceiver">Which receiver letter we are interested in</param>
        /// <param name="whichCounter">Which swap count register to read</param>
        /// <returns>The swap count after taking into account the register rollovers</returns>
        private long ReadSwapCounter(int whichReceiver, FeldsparWBDIFRealTimeSAGenerator.CounterType whichCounter)
        {
            UInt32 counter;
            long swapNumber = 0;
            if (whichCounter == FeldsparWBDIFRealTimeSAGenerator.CounterType.spectrogram)
            {
                this.m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Read();
                counter = (uint)this.m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Counter;

                // When PostTriggerSlices is nonzero, the register value is capped at it before the
                // rollover check. A count that runs past the post-trigger length therefore reads
                // as a steady value and is never taken for a wrap.
                if (this.m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices != 0)
                {
                    if (counter > this.m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices)
                    {
                        counter = (uint)this.m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices;
                    }
                }

                if (counter < this.m_LastSwapRegNumber[whichReceiver])
                {
                    this.m_SwapNumberRollCount[whichReceiver]++;

                    if (this.m_SwapNumberRollCount[whichReceiver] > MAX_ROLLOVERS)
                    {
                        this.m_SwapNumberRollCount[whichReceiver] = 0;
                    }
                }

                //update 
                swapNumber = this.m_SwapNumber[whichReceiver] = counter + (m_SwapNumberRollCount[whichReceiver] * 8388608u);
                // The clamped value is stored, not the raw register, so the next call compares
                // like with like.
                this.m_LastSwapRegNumber[whichReceiver] = counter;
            }
            else if (whichCounter == FeldsparWBDIFRealTimeSAGenerator.CounterType.pvt)
            {
                this.m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Read();
                counter = (uint)this.m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Counter;

                if (this.m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices != 0)
                {
                    if (counter > this.m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices)
                    {
                        counter = (uint)this.m_FeldsparWBDIFReceiver[whichReceiver].ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices;
                    }
                }

                // This mirrors the spectrogram rollover rule for the PvT register. The PvT roll
                // count, last value and running count are kept apart from the spectrogram ones.
                if (counter < this.m_LastPvTSwapRegNumber[whichReceiver])
                {
                    this.m_PvTSwapNumberRollCount[whichReceiver]++;

                    if (this.m_PvTSwapNumberRollCount[whichReceiver] > MAX_ROLLOVERS)
                    {
                        this.m_PvTSwapNumberRollCount[whichReceiver] = 0;
                    }
                }

                //update 
                swapNumber = this.m_PvTSwapNumber[whichReceiver] = counter + (m_PvTSwapNumberRollCount[whichReceiver] * 8388608u);
                this.m_LastPvTSwapRegNumber[whichReceiver] = counter;
            }
            return swapNumber;
        }

        /// <summary>
        /// Determines if all the required slices to our requested slice number for each enabled trace have arrived or not
        /// </summary>
        /// <returns>Whether or not we can stop reading slices from the RTSA hardware</returns>
        private bool RequiredSlicesReceived()
        {
            bool ret = false;
            long requiredSlice;
            if (this.m_RealTimeSAConfig.IsActive(ActiveResults.Histogram) ||
                this.m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum) ||
                this.m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
            {
                // Max slice is only used (and VERY IMPORTANT) when we need to collect spectrum or persistence
                // traces.  If we are only collecting the PvT trace, we would like to wait till
                // the very last slice to to collect the end of the PvT at the user specified
                // end slice rather than the end of the spectrum/persistence trace.

                // The minimum is the min trace requirement.  For instance, if only the spectrum trace
                // is selected, then we will return the minimum of the spectrum slice and the end slice.
                // If persistence and spectrum are the traces, then both must be able to get the required
                // number of slices for us to stop waiting for additional slices.
                // This leaves a lot of room for a hang waiting for slices to come in, but numSlicesReceived
                // gets to the number that it needs to end.
                long maxSlice = Int64.MinValue;
                long minSlice = Int64.MinValue;


                // Compute the required slices requested to fufill our requirements

                if (this.m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                {
                    // Persistence needs the slice after the histogram number on the swap scale.
                    // For example, histogram 10 with offset 4 gives 7.
                    minSlice = this.m_RealTimeSAConfig.HistogramNumber + 1 - this.m_RealTimeSAConfig.SpectrogramCaptureOffset;
                }

                if (this.m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum) || this.m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
                {
                    // Spectrum and spectrogram need the end of the requested range. For example,
                    // slice 10 plus 5 slices with offset 4 gives 11.
                    maxSlice = this.m_RealTimeSAConfig.SpectrogramSliceNumber + this.m_RealTimeSAConfig.NumSpectrogramSlicesToReturn - this.m_RealTimeSAConfig.SpectrogramCaptureOffset;
                }

                // Unset needs stay at Int64.MinValue, so the larger active need wins.
                requiredSlice = Math.Max(maxSlice, minSlice);

                if (this.GetMinSwapNumber() >= requiredSlice)
                {
                    if (this.m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                    {
                        // PvT, when active, must also reach its own end slice before waiting
                        // stops.
                        requiredSlice = this.m_RealTimeSAConfig.PowerVsTimeSliceNumber + this.m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn - this.m_RealTimeSAConfig.PvTCaptureOffset;
                        if (this.GetMinPvTSwapNumber() >= requiredSlice)
                        {
                            ret = true;
                        }
                    }
                    else
                    {
                        ret = true;
                    }
                }
            }
            else
            {
                // With only PvT active, waiting runs to the PvT end slice.
                requiredSlice = this.m_RealTimeSAConfig.PowerVsTimeSliceNumber + this.m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn - this.m_RealTimeSAConfig.PvTCaptureOffset;
                if (this.GetMinPvTSwapNumber() >= requiredSlice)
                {
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Set up the results that wave form package needs to draw traces out of order on a stopped autopeek capture
        /// </summary>
        private void SetupSliceTimeResults()
        {
            var rx1 = this.m_FeldsparWBDIFReceiver[0];
            bool useAutoSwap = rx1.ReceiverApi.ReceiverApi.RTSA.AutoSwapping;
            bool spectrogramEnabled = rx1.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(RTSA.MeasurementType.RawFFTBufferIO) && useAutoSwap;
            bool pvtEnabled = rx1.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(RTSA.MeasurementType.RawPvTBufferIO);
            bool histogramEnabled = rx1.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(RTSA.MeasurementType.HistogramFFTBufferIO);

            m_RealTimeSAResult.SliceTimes.SetMode(spectrogramEnabled, pvtEnabled);
            if (spectrogramEnabled || pvtEnabled)
            {
                // Both tables are sized from the spectrogram capture count, starting at the
                // current capture offset.
                m_RealTimeSAResult.SliceTimes.ClearTimes(SliceTimeInfo.SliceType.Spectrogram, (ulong)this.m_CaptureOffset, m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture);
                m_RealTimeSAResult.SliceTimes.ClearTimes(SliceTimeInfo.SliceType.PvT, (ulong)this.m_CaptureOffset, (ulong)this.m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture);
            }
        }
        #endregion
    }
}
