using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.HWControl.Registers;
using static Agilent.Physics.RTSA;
using Agilent.Common.MemoryManager;
using Agilent.Levski;
using Agilent.Physics;
using Agilent.Physics.Extensions;
using Agilent.Physics.RFModel;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.IQPairs;
using Agilent.SAPhysics.RealTimeSA;
using Agilent.SAPhysics.Multiport;

namespace HADS.SigAcq
{
    public class FeldsparWBDIFRealTimeSAGenerator : FeldsparWBDIFIQGenerator
    {
        public enum CounterType { spectrogram, pvt };

        /// <summary>
        /// This is the upper bound checked on the roll counters. It is far above what a uint roll
        /// count can hold.
        /// </summary>
        const long MAX_ROLLOVERS = 0xFFFFFFFFFFL;

        // Positions of the individual results in the SliceInfo array
        private const int HistogramSliceIndex = 1;
        private const int SpectrumSliceIndex = 5;
        private const int SpectrogramSliceIndex = 6;
        private const int PowerVsTimeSliceIndex = 7;

        /// <summary>
        /// To be set in the .rsm, or any LHWO derived it, to know which trigger LHWO it should use if for Rev2 the generator were to
        /// use the Stefan trigger, then the rsm should include <AttributeValue Entry="TriggerLHWOName" Value="FeldsparWBDIFStefanTrigger[0]"> 
        /// </summary>
        public string TriggerLHWOName;

        #region Local data
        private FeldsparWBDIFDualRealTimeSAGenerator m_FeldsparWBDIFDualRealTimeSAGenerator;
        private FeldsparWBDIFExtensionChannel m_FeldsparWBDIFExtensionChannel;
        private FeldsparWBDIFUtil m_FeldsparWBDIFUtil;

        private SacqRealTimeSAConfig m_RealTimeSAConfig;
        private SacqRealTimeSAResult m_RealTimeSAResult;

        private int m_WhichFFTBuffer;
        private bool m_ApplyCorrectionGainOffset = true;
        private double m_DebugLinearOffset = 0.0;
        private IntervalTimer m_PersistenceTimer = null;

        private long m_CaptureOffset;				// When 0 is capture location of Spectrogam/Histogram, when 1 is signal line = -10dBm
        private long m_SwapNumber;					// Internal swap counting variable
        private long m_PreviousSwaps;				// Internal variable for counting swaps since last arm
        private long m_PvTSwapNumber;
        private long m_LastSwapRegNumber;			// Internal variable for the last swap register
        private long m_LastPvTSwapRegNumber;		// Internal variable for the last PvT swap register
        private uint m_SwapNumberRollCount;			// Internal variable to roll swap count
        private uint m_PvTSwapNumberRollCount;		// Internal variable to roll PvT swap count

        private bool m_TriggerVerifyNeeded;			// After the next/new trigger arm this flag will be set to true so VerifyNextTrigger knows to run VerifyTrigger.

        private BasicCalFile m_CalFile;
        private double[] m_RtsaMinAcqTimes = new double[8];
        #endregion

        #region Public properties
        public override DeepCaptureInfo CurrentCaptureInfo
        {
            get
            {
                RealTimeSACaptureInfo captureData = new RealTimeSACaptureInfo();
                captureData.ActiveChannels = 0;
                if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
                {
                    captureData.ActiveChannels++;
                }
                if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                {
                    captureData.ActiveChannels++;
                }
                // Each slice holds 2048 values, so the capture size is 2048 * 2.
                captureData.CaptureSize[0] = 2048 * 2;
                captureData.IFType = IFTypes.WideIF;
                captureData.ReceiverGainCompensation = m_RealTimeSAResult.ReceiverGainCompensation;
                captureData.SliceInfo = m_RealTimeSAResult.SliceInfo;
                captureData.Generator = this;
                return captureData;
            }
        }

        /// <summary>
        /// The swap count is the count since the last arm plus the swaps carried over from earlier
        /// triggers. ShutdownForNextTrigger zeroes m_SwapNumber and moves the total into
        /// m_PreviousSwaps.
        /// </summary>
        public long SwapNumber { get { return m_SwapNumber + m_PreviousSwaps; } }
        public long PvTSwapNumber { get { return m_PvTSwapNumber + m_PreviousSwaps; } }

        //  Needed to correctly do the Level Offset correction
        public double CorrectionGainOffset
        {
            // m_RxGainCompensation is used for this calculation because the FeldsparWBDIFReceiver.SetRtsaGainCompensation
            // does the Math.Sqrt if needed.
            get { return 20 * Math.Log10(m_RxGainCompensation); }
        }
        public double FinalCorrectionGainOffset
        {
            // This is the 45.826 magic number minus the gain compensation (scaled by 1000) in dB.
            // Again, m_RxGainCompensation is used in this calculation because the Sqrt already done on FeldsparWBDIFReceiver.SetRtsaGainCompensation
            get { return 45.826 - 20 * Math.Log10(m_RxGainCompensation * 1000); }
        }
        public bool ApplyCorrectionGainOffset
        {
            get { return m_ApplyCorrectionGainOffset; }
            set { m_ApplyCorrectionGainOffset = value; }
        }
        public double DebugLinearOffset
        {
            get { return m_DebugLinearOffset; }
            set { m_DebugLinearOffset = value; }
        }

        protected override SacqIQConfig IQConfig { get { return m_RealTimeSAConfig; } }
        protected override SacqIQResult IQResult { get { return m_RealTimeSAResult; } }

        public bool TriggerVerifyNeeded
        {
            get { return m_TriggerVerifyNeeded; }
            set { m_TriggerVerifyNeeded = value; }
        }
        #endregion

        #region Execution method overrides
        public override void Init()
        {
            // set up DIF capabilities
            m_DifCapabilitiesManager.AddSupportedRequest("WBDIF", IFTypes.WideIF, DifCapabilitiesManager.BandwidthOptions.B140, "RealTimeSA");

            if (m_FeldsparWBDIFReceiver != null && m_FeldsparWBDIFReceiver.ReceiverApi != null && m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi != null)
            {
                PathModelOptions opts = PathModelOptions.Instance;
                bool rtHasOpt = opts.IsOption("RT2");
                bool ftHasOpt = opts.IsOption("FT2");
                double maxRTSAIFBW = double.MinValue;
                double maxIFBW = double.MinValue;
                double maxBandSelectFilterBwHz = 1.0e7; //10MHz
                DifCapabilitiesContainer[] difCapabilities = m_HWCapabilitiesContainer.GetAllDifsByType(IFTypes.WideIF);
                for (int i = 0; i < difCapabilities.Length; i++)
                {
                    difCapabilities[i].MaxRealTimeIFBw = difCapabilities[i].MaxIFBw;
                    if (m_DifCapabilitiesManager.Doubler)
                    {
                        // In doubler mode, the bin spacing is half the maximum sample rate over a
                        // 1024-point FFT. The real-time bandwidth is the number of dual display
                        // bins times that spacing.
                        double sampleRate = difCapabilities[i].MaxSampleRate / 2 / 1024;				// Make sure we are in double based on the 1024 ratio
                        difCapabilities[i].MaxRealTimeIFBw = m_FeldsparWBDIFReceiver.MaxDualDisplayFrequencyBins * sampleRate;	// One additional bin in each direction from the center
                    }
                    difCapabilities[i].MaxStoredSlices = 10000UL;
                    if (SimulatedHardware && PathModelOptions.Instance.IsOption("DP4"))
                    {
                        difCapabilities[i].MaxStoredSlices = 50000UL;
                    }
                    else if (m_FeldsparWBDIFUtil != null && m_FeldsparWBDIFUtil.CPUMemorySize > 134217728UL && PathModelOptions.Instance.IsOption("DP4"))
                    {
                        difCapabilities[i].MaxStoredSlices = 50000UL;
                    }
                    difCapabilities[i].MinRealTimeAmplitudeScale = (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi as ReceiverSettings).RTSA.MinAmplitudeScale();

                    if (rtHasOpt || ftHasOpt)
                    {
                        // CDMA options don't limit the bandwidth
                        difCapabilities[i].MaxRTSARBW = difCapabilities[i].MaxRealTimeIFBw;
                        if (m_DifCapabilitiesManager.Doubler)
                        {
                            difCapabilities[i].MaxRTSARBW /= 2.0;
                        }
                    }
                    else
                    {
                        difCapabilities[i].MaxRTSARBW = maxBandSelectFilterBwHz; // 10MHz bw just like MXA
                    }

                    if (maxRTSAIFBW < difCapabilities[i].MaxRealTimeIFBw)
                    {
                        maxRTSAIFBW = difCapabilities[i].MaxRealTimeIFBw;
                    }
                    if (maxIFBW < difCapabilities[i].MaxIFBw)
                    {
                        maxIFBW = difCapabilities[i].MaxIFBw;
                    }

                    difCapabilities[i].MinRTSAAcquisitionTimes = CreateMinAcquisitionTimeInfo(difCapabilities[i].MaxRealTimeIFBw, difCapabilities[i].MaxIFBw, m_DifCapabilitiesManager.Doubler);

                    // If it's a 255-DIF, replace the RTSAIFGainOffset with what's in the new calibration table
                    if (m_DifCapabilitiesManager.Is255)
                    {
                        BasicCalFile scaleFile = AlignDataFactory.Instance.GetCalFile("WBDIFAdcScaleFactor") as BasicCalFile;
                        // The scale factor replaces the gain offset only when entry 2 of the table
                        // is present and not NaN.
                        if (scaleFile != null && !double.IsNaN(scaleFile.GetValue(2)))
                        {
                            difCapabilities[i].RTSAIFGainOffset = scaleFile[2];
                        }
                    }
                }

                //since both PVT and Standard Spectrogram need to be kept away from edge, use the lower IF BW to calculate slice times
                double ifBW = maxRTSAIFBW;
                // In doubler mode, slice times use half of the full IF bandwidth, which keeps both
                // PvT and spectrogram away from the band edge.
                if (m_DifCapabilitiesManager.Doubler)
                {
                    ifBW = maxIFBW / 2;
                }
                AddFFTWindowInfoToHWCapability(ifBW, 0, false);
                if (m_DifCapabilitiesManager.Doubler)
                {
                    AddFFTWindowInfoToHWCapability(maxRTSAIFBW, 64, true);
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Bind to our parent
            base.Bind(hwMgr);
            m_CalFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("RtsaMinimumAcquisitionTimes");
            if (m_CalFile != null)
            {
                m_CalFile.ItemChanged += CalFileChanged;
            }

            // Share any results managed by the this class.
            ReBind(hwMgr);
            m_FeldsparWBDIFDualRealTimeSAGenerator = hwMgr.GetHardware("WBDIFDualRealTimeSAGenerator") as FeldsparWBDIFDualRealTimeSAGenerator;
            m_FeldsparWBDIFExtensionChannel = hwMgr.GetHardware("FeldsparWBDIFExtensionChannel") as FeldsparWBDIFExtensionChannel;
            m_FeldsparWBDIFUtil = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            // Bind to our parent
            base.ReBind(hwMgr);


            // bind to the specified trigger if any.
            if (TriggerLHWOName != null)
            {
                m_FeldsparWBDIFTrigger = hwMgr.GetHardware(TriggerLHWOName) as FeldsparWBDIFTrigger;
            }
            return false;
            }

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            if (config.SacqReqType == SacqReqTypes.RealTimeSAAcq && config.IFType == IFTypes.WideIF)
            {
                SacqRealTimeSAConfig realTimeConfig = (SacqRealTimeSAConfig)config;
                // A direct cast throws rather than returning null, so this check never catches a
                // mismatched config.
                if (realTimeConfig == null)
                {
                    return false;
            }

                // Only available if this is the zero suffix
                if (!string.Equals(this.Suffix, "0", StringComparison.Ordinal))
                {
                    return false;
                }

                // Auxiliary Mode is the low power DF channel and can not support RTSA or DF 140
                if (realTimeConfig.AuxiliaryMode)
                {
                    return false;
                }
                if (m_FeldsparWBDIFDualRealTimeSAGenerator != null)
                {
                    DifCapabilitiesSpecifier specifier = new DifCapabilitiesSpecifier(IFTypes.WideIF, realTimeConfig.ExtendIfFlatness);
                    DifCapabilitiesContainer difContainer = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(specifier);
                    double maxDifIfBw = difContainer.MaxIFBw;
                    double maxDifSampleRate = difContainer.MaxSampleRate;
                    // With a dual generator present, each path gets half the bandwidth and half
                    // the sample rate. A request above either limit is refused.
                    if (m_DifCapabilitiesManager.Doubler)
                    {
                        maxDifIfBw /= 2.0;				// For dual though we only get half the bw
                        maxDifSampleRate /= 2.0;
                    }
                    if (config.IfBw > 0)
                    {
                        if (config.IfBw > maxDifIfBw)
                        {
                            // This DIF can not support dual and still hit the requested bw.
                            // Return false to leave this legacy DIF unconfigured.
                            return false;
                        }
                    }
                    else if (config.SampleTime > 0)
                    {
                        if (1.0 / config.SampleTime > maxDifSampleRate)
                        {
                            // This DIF can not support dual and still hit the requested bw.
                            // Return false to leave this legacy DIF unconfigured.
                            return false;
                        }
                    }
                }
                return true;
            }
            return false;
        }
            /// <summary>
        /// Call back invoked before configuring the instruments
        /// Used by the PreviewSetupData Method to correct the rounding of the bandwidths to the nearest configured RBw setting in Range
        /// there is no range bandwidth setting when RealTime are on.
        /// </summary>
        /// <param name="config">acquisition configuration object</param>
        /// <param name="result">result object that may be prepared for access by a client</param>
        /// <returns>bool true sets up for optimal dynamic range </returns>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
                {
            // we need to override this and provide the correct max Rbw setting, since the range Rbw is not intialized in Config when the Rtsa Max rbw are allocated.
            SacqRealTimeSAConfig realTimeConfig = config as SacqRealTimeSAConfig;
            if (realTimeConfig != null)
            {
                DifCapabilitiesSpecifier specifier = new DifCapabilitiesSpecifier(IFTypes.WideIF, realTimeConfig.ExtendIfFlatness);
                DifCapabilitiesContainer difContainer = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(specifier);
                realTimeConfig.MaxRBWSetting = difContainer.MaxRTSARBW;
            }

            bool status = base.PreviewSetupData(config, result);

            if (status)
            {
                // This line assumes config was a SacqRealTimeSAConfig. A different type would be
                // null here when the base call succeeds.
                DifCapabilitiesContainer container = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(realTimeConfig.IFType, realTimeConfig.ExtendIfFlatness));
                if (container != null)
        {
                    SacqRealTimeSAResult realTimeResult = result as SacqRealTimeSAResult;
                    if (realTimeResult != null)
            {
                        realTimeResult.NumStorageSlices = (uint)container.MaxStoredSlices;
            }
        }
            }
            return status;
        }

                /// <summary>
        /// Configure a measurement for an acquisition in a multi-configure loop.
        /// </summary>
        /// <param name="config">acquisition configuration object</param>
        /// <param name="result">result object that may be prepared for access by a client</param>
        /// <param name="loopCount">number of configures done so far in a loop session
        /// loopcount is zero for the first config</param>
        public override bool NextConfigure(SacqBaseConfig config, SacqBaseResult result, int loopCount)
        {
            bool success = true;
            try
            {
                if (loopCount > 0)
            {
                    // only need to re-config in a loop
                    SetConfig(config);
            }
            }
            catch (InvalidCastException)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Configure just before arming, reset all state vars
        /// Warning: Do NOT call HardbopControl.LateConfigure()!
        /// </summary>
        /// <returns>true if success, false if fail</returns>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            // This seems the correct place to read out any lingering data
            // Previously this was at the end of prev. acquisition, but
            //	that can be too early if trigtype is EXT and YIG comes into play
            if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
            {
                m_FeldsparWBDIFReceiver.FlushRTSABuffers(m_RealTimeSAResult, abortHandler);
            }
            // Reset our counter evaluation items
            m_CaptureOffset = m_RealTimeSAConfig.SpectrogramCaptureOffset;
            if (!m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
            {
                m_CaptureOffset = m_RealTimeSAConfig.PvTCaptureOffset;
            }
            m_SwapNumber = m_LastSwapRegNumber = 0;
            m_PreviousSwaps = 0;
            m_PvTSwapNumber = m_LastPvTSwapRegNumber = 0;
            m_SwapNumberRollCount = m_PvTSwapNumberRollCount = 0;
            m_TriggerVerifyNeeded = false;

            // Call the base class implementation
            bool status = base.LateConfigure(abortHandler);

            // Configure the DIF trigger's timing parameters for this trigger
            ToronadoTrigger.TimingConfig timing = new ToronadoTrigger.TimingConfig();

            double acqPointsMinusDelayPoints = IQConfig.AcquisitionPoints;
            timing.CompLeadDelay = (uint)IQConfig.CompLeadDelayForChirp;
            timing.CompLagDelay = (uint)IQConfig.CompLagDelayForChirp;

            // The sweep length is converted to sample clock ticks, with 30 ticks of margin.
            timing.SweepLength = ((ulong)(acqPointsMinusDelayPoints * IQResult.ActualSamplePeriod * ToronadoDigitalIf.SampleClockRate)) + 30UL;

            if (IQConfig.TriggerConfig.TriggerDelaySec > 0.0)
            {
                timing.PostTriggerDelay = (uint)(IQConfig.TriggerConfig.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);
            }
            else
            {
                timing.PostTriggerDelay = 0;
            }

            // Configure the hardware
            m_FeldsparWBDIFTrigger.SetupTiming(timing);

            return status;
        }

        /// <summary>
        /// Called by the feldspar Generator after each configure is performed to shutdown the DIF in preparation for the next 
        /// (hopefully!) trigger.
        ///
        /// **SIDE EFFECT WARNING**
        /// A side effect of calling this method is that the 'm_PreviousSwaps' member are updated with each call, and the 
        /// Spectrogram/Histogram/PvT Slice numbers are updated if needed.  
        /// </summary>
        /// <param name="abortHandler">Common Thread AbortHandler used between the two Generator classes, both must honor the QA7 SHutdown.</param>
        public void ShutdownForNextTrigger(AbortHandler abortHandler)
        {
            // Make sure we are done before shutting eveything down
            bool abortFlag = false;
            try
            {
                // trigConfig is dereferenced below without a null check, so the trigger config
                // must be a SacqRealTimeSATriggerConfig.
                SacqRealTimeSATriggerConfig trigConfig = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;

                m_FeldsparWBDIFReceiver.WaitForRTSASpectrogramIO(1000);

            // The abort event taken here is released in the finally block. ShutdownRTSA passes it
            // as the wait handle, so an abort shortens the stop wait to the abort signal rather
            // than 0.2 s.
            ShutdownRTSA(abortHandler.getAbortEvent(ref abortFlag));

                m_FeldsparWBDIFReceiver.Stop();

            // Clean up base acquisition
                m_FeldsparWBDIFReceiver.CleanUpAcquisition(false);
                m_FeldsparWBDIFTrigger.ShutdownTrigger(m_RealTimeSAConfig.TriggerConfig);

            // Update the swap and slice numbers for the next trigger
                m_CaptureOffset += (long)trigConfig.UpdatesPerTrigger;
                // These are carried forward by the updates of the finished trigger, so slice
                // numbers keep increasing across re-arms. The per-trigger counters below are
                // cleared to match, so SwapNumber stays continuous.
                m_PreviousSwaps += (long)trigConfig.UpdatesPerTrigger;
                m_SwapNumberRollCount = 0;
                m_SwapNumber = m_LastSwapRegNumber = 0;
                m_PvTSwapNumberRollCount = 0;
                m_PvTSwapNumber = m_LastPvTSwapRegNumber = 0;
                // This happens when a spectrogram capture limit is set. The next trigger is asked
                // only for the slices still missing. Example: a limit of 1000, 950 slices
                // available and 100 user updates per trigger give UpdatesPerTrigger = 50. Without
                // a limit it goes back to the user value.
                if (m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture != 0 && trigConfig.UserUpdatesPerTrigger != 0)
            {
                        if ((m_RealTimeSAResult.SliceInfo[SpectrogramSliceIndex].MaxSliceAvailable + trigConfig.UserUpdatesPerTrigger) > m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture)
            {
                            trigConfig.UpdatesPerTrigger = (uint)(m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture - m_RealTimeSAResult.SliceInfo[SpectrogramSliceIndex].MaxSliceAvailable);
                }
            }
            else
            {
                    trigConfig.UpdatesPerTrigger = trigConfig.UserUpdatesPerTrigger;
        }

            if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
        {
                    m_FeldsparWBDIFReceiver.FlushRTSABuffers(m_RealTimeSAResult, abortHandler);
            }
        }
            finally
            {
                abortHandler.releaseAbortEvent();
            }
}

        /// <summary>
        /// Arm the next trigger for ext-fmt multi-config.
        /// Only used for Multi Configure or Live Stream LoopCount > 0
        /// </summary>
        /// <param name="abortHandler">The Generator abort handler </param>
        /// <param name="loopCount">Which trigger loop this is (zero-based)</param>
        /// <returns>whether we so sacqReturnOK or sacqReturnFAIL</returns>
        public override SacqReturnCODE ArmNextTrigger(AbortHandler abortHandler, int loopCount)
        {
            bool arming = true;
            if (NewTriggerRequired(loopCount, arming))
            {
                // After the first arm this function is called each time new
                // trigger is required until we are finished or have aborted
                m_TriggerVerifyNeeded = true;			// We are re-triggering so we must call VerifyNextTrigger in order to arm or call VerifyTrigger

                // The shutdown must run before SetupTrigger and ArmTrigger, because it updates the
                // capture offset and UpdatesPerTrigger that the new arm uses.
                ShutdownForNextTrigger(abortHandler); // this falls through even with an abort, cleaning up the acq correctly and updating member variables for arming.
                SetupTrigger(abortHandler);
                return ArmTrigger(abortHandler);
            }
            else if (NewFMTPollRequired(loopCount))
            {
                //With New Fmt polling mode, state machine is set up after GetData
                //so we need to check to make sure loopcount is not 0 before
                //setting the the new trigger verify needed flag.
                if (loopCount != 0)
                {
                    m_TriggerVerifyNeeded = true;
                }
                // For poll FMT triggering we just need to explicitly tell the receiver 
                // that the current trigger is complete and we are now waiting for
                // the next one.
                m_RealTimeSAConfig.TriggerConfig.SignalTriggeredState(false);
                m_RealTimeSAConfig.TriggerConfig.SignalWaitForTriggerState(true);
            }
            // No new trigger required
            return SacqReturnCODE.sacqReturnOK;
        }

                /// <summary>
        /// Verify that the last called trigger is active.
        /// At the end of this function triggering is complete.
        /// Called from VerifyNextTrigger, see there for more details.
        /// </summary>
        /// <param name="abortHandler">AbortHandler instance for this measurement</param>
        /// <returns>SacqReturnCODE containing both success and trigger along with the time offset used.</returns>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            // This enures the receiver isn't trigger locked if we now have a negative trigger offset, we have to manually lock after verifying for negative offsets.
            if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices < 0)
            {
                m_RealTimeSAConfig.TriggerConfig.LockTriggerState(SacqTriggerConfig.TriggerStateType.WaitForTrigger);
            }

            SacqReturnCODE status = base.VerifyTrigger(abortHandler);

            if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices < 0)
            {
                m_RealTimeSAConfig.TriggerConfig.UnlockTriggerState(SacqTriggerConfig.TriggerStateType.WaitForTrigger);
                m_RealTimeSAConfig.TriggerConfig.SignalTriggeredState(true);
            }
            m_FeldsparWBDIFTrigger.AlternateRunEvent = ReceiverEvents.None;

            // Now let's correct the SliceNumbers, take the various offsets into account
            if (status == SacqReturnCODE.sacqReturnOK || status == SacqReturnCODE.sacqReturnAUTOTRIGGERED)
            {
                // PvT slice numbers are moved by the pre-trigger slices and the (negative or zero)
                // trigger delay, so slice numbering lines up with the trigger point. Example: 20
                // pre-trigger slices and a delay of -5 add 15.
                if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PreTriggerSlicesCollected() != 0)
                {
                    m_RealTimeSAResult.SliceInfo[PowerVsTimeSliceIndex].CurrentSliceNumber += m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PreTriggerSlicesCollected();
                    m_RealTimeSAResult.SliceInfo[PowerVsTimeSliceIndex].CurrentSliceNumber += m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices;

                }
            }
            return status;
        }

        /// <summary>
        /// Verifies subsequent FMT triggers. With New FMT polling, this function arms the DIF every time.
        /// Re-arming the DIF more often reduces chances of missing FMT triggers.
        /// </summary>
        /// <param name="abortHandler">AbortHandler for this Generator instance.</param>
        /// <param name="loopCount">The Loop Count for this measurement; must be zero if the DIF has been initially trigger, otherwise
        /// you will not get the Pre-TriggerSliceNumber and TriggerTime on the Result Block, therefore misaligning the results.</param>
        /// <returns>SacqReturnCODE with sacqReturnOk</returns>
        public override SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
        {
            // No need to check for abort at this point, because the abort handler doesn't work until you try and gather data.
            // Checking for abort when trigger is being verified can cause errors where the user can
            // get out of sync data and possible lock the DIF hardware.
            SacqReturnCODE verifyResult = SacqReturnCODE.sacqReturnOK;  // Will eventually call on VerifyTrigger, we need to read it and see the results
            // Only the first sweep and the first sweep after a re-arm pay for VerifyTrigger. Later
            // loops return OK straight away.
            if (loopCount == 0 || m_TriggerVerifyNeeded)
            {
                // First sweep or one after a new arm, make sure we are triggered
                verifyResult = VerifyTrigger(abortHandler);

                // Setup the polling for non-AM data conditions
                if (!m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                {
                    if (m_PersistenceTimer != null)
                    {
                        m_PersistenceTimer.Dispose();
                    }
                    m_PersistenceTimer = new IntervalTimer(m_RealTimeSAConfig.HistogramUpdateRate * 1000);
                    m_PersistenceTimer.Enabled = true;
                }
            }

            if (loopCount == 0)
            {
                // Set the time and ignore any error that would happen if VerifyTrigger had to wait until the
                // overall trigger timeout to correctly verify the trigger.  If VerifyTrigger returned FALSE
                // after the trigger timeout, the timestamps on the results will be wrong.

                DateTime trigTime = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.TrigTime.ReadTime();

                // First store time for a Spectrogram
                m_RealTimeSAResult.SliceInfo[SpectrogramSliceIndex].FirstSliceTime = (ulong)trigTime.Ticks;
                m_RealTimeSAResult.SliceInfo[SpectrogramSliceIndex].FirstSliceNumber = m_RealTimeSAConfig.SpectrogramSliceNumber;

                // Next, store it for PowerVs Spectrogram 
                // NOTE: current code counts sweeps, not spectrums.
                m_RealTimeSAResult.SliceInfo[PowerVsTimeSliceIndex].FirstSliceTime = (ulong)trigTime.Ticks;
                // The PvT first slice number includes the pre-trigger slices, so it matches the
                // adjustment made in VerifyTrigger.
                m_RealTimeSAResult.SliceInfo[PowerVsTimeSliceIndex].FirstSliceNumber = m_RealTimeSAConfig.PowerVsTimeSliceNumber + (long)(m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PreTriggerSlicesCollected());

                // After setting up the DIF, this is the first time through here, so let's store the current time for setting the slice locations accordingly.
                m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.Spectrogram, (ulong) m_CaptureOffset, (ulong)trigTime.Ticks);
                m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.PvT, (ulong) m_CaptureOffset, (ulong)trigTime.Ticks);
            }
            else if (m_TriggerVerifyNeeded)
            {
                // The flag is cleared here, so later loops skip both VerifyTrigger and the time
                // stamp until the next ArmNextTrigger.
                m_TriggerVerifyNeeded = false;
                DateTime currentHwTime = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.TrigTime.ReadTime();
                m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.Spectrogram, (ulong)m_CaptureOffset, (ulong)currentHwTime.Ticks);
                m_RealTimeSAResult.SliceTimes.SetSliceTime(SliceTimeInfo.SliceType.PvT, (ulong)m_CaptureOffset, (ulong)currentHwTime.Ticks);
            }
            return verifyResult;
        }

        /// <summary>
        /// Does polling based on the user updates per trigger value or waits for an event to signify the Automatic 
        /// Memory swapping is complete.
        /// </summary>
        /// <param name="abortHandler">This is the Generator Abort handler.</param>
        /// <param name="loopCount">The loop count is used to see if this we called VerifyTrigger, which means we can simply wait
        /// for the added time before data is ready.</param>
        /// <returns></returns>
        public override SacqReturnCODE WaitForAcquisitionComplete(AbortHandler abortHandler, int loopCount)
        {
            // Check arguments
            SacqReturnCODE retval = SacqReturnCODE.sacqReturnOK;
            bool updated = false;
            bool firstTriggerCall = true;

            if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
            {
                // Operate in automatic mode with modern code, it still polls, but waits for the 'assumed' last event, if it times out, we
                // can get out of sync, so an inner while loop exits out.
                // If return value was sacqReturnOK, then just exit with a break, otherwise fall down to outer loop and keep trying this.
                while (retval == SacqReturnCODE.sacqReturnOK  && !RequiredSlicesReceived())
                {
                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSAPostTriggerComplete())
                    {
                        // Slice numbers may not increment enough
                        // Read our associated counters, We  will break at the end adding little time 
                        ReadSwapCounter(CounterType.spectrogram);
                        // The next spectrogram slice is counted in swap units from the capture
                        // offset. If fewer swaps arrived than were requested, the return count is
                        // reduced, with a floor of 1.
                        long nextSliceNumber = (m_RealTimeSAConfig.SpectrogramSliceNumber - m_RealTimeSAConfig.SpectrogramCaptureOffset);
                        // A negative difference (no new swaps) also trims the request, to 1.
                        if (m_RealTimeSAConfig.NumSpectrogramSlicesToReturn > (SwapNumber - nextSliceNumber))
                        {
                            if (SwapNumber - nextSliceNumber <= 0)
                            {
                                m_RealTimeSAConfig.NumSpectrogramSlicesToReturn = 1;
                            }
                            else
                            {
                                m_RealTimeSAConfig.NumSpectrogramSlicesToReturn = (uint)(SwapNumber - nextSliceNumber);
                            }
                        }
                        // PvT slice numbers may not increment enough
                        if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                        {
                            // Read our associated counters, We  will break at the end adding little time 
                            ReadSwapCounter(CounterType.pvt);
                            nextSliceNumber = (m_RealTimeSAConfig.PowerVsTimeSliceNumber - m_RealTimeSAConfig.PvTCaptureOffset);
                            
                            // With a negative delay, the PvT counter includes pre-trigger slices,
                            // as ReadSwapCounter leaves it unclamped. The expected slice number is
                            // moved the same way so that the two compare like with like.
                            if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices < 0)
                            {
                                nextSliceNumber += m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PreTriggerSlicesCollected();
                                nextSliceNumber += m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices;
                            }
                            // If fewer slices than requested were captured, reduce the count to what is available; exit either way.
                            if (m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn > (PvTSwapNumber - nextSliceNumber))
                            {
                                if (PvTSwapNumber - nextSliceNumber <= 0)
                                {
                                    m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn = 1;
                                    break;
                                }   // There is an ABA problem here, when DIF trigger delay is less than trigger time increase, but trust it gets picked up
                                    // or the UUT fixes it, but we must compensate to make sure no false abort due to not enough slices happen.
                                else
                                {
                                    uint backedSlices = (uint)(PvTSwapNumber - nextSliceNumber);
                                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices < 0)
                                    {
                                        // The trimmed PvT count is capped at PostTriggerSlices
                                        // minus the negative delay, which is the most slices one
                                        // trigger can hold. Example: 100 post-trigger slices and a
                                        // delay of -10 give a cap of 110.
                                        int MalleableBackedSlices = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices - m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices;
                                        if (backedSlices > (uint)MalleableBackedSlices)
                                        {
                                            backedSlices = (uint)MalleableBackedSlices;
                                        }
                                    }

                                    m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn = backedSlices;
                                    break;
                                }

                            }
                            break;
                        }
                        else
                        {
                            break;  // No PVT, exit instead of continuing to loop
                        }
                    }
                    try
                    {
                        // This is a failsafe; tests indicate that the hardware does
                        // promptly generate an event, but currently there's a single event
                        // for all measurements; with a Pvt running along with e.g., Spectrogram,
                        // for a very long acquisition, an extra pass through this loop is
                        // possible.                          
                        bool abortFlag = false;
                        AutoResetEvent abortEvent = abortHandler.getAbortEvent(ref abortFlag);
                        if (abortFlag)
                        {
                            retval = SacqReturnCODE.sacqReturnABORTED;
                            break;
                        }

                        // The very first pass of loop 0 skips the swap event wait, unless a
                        // histogram is active, so an event that fired before this call does not
                        // block. Later passes wait with no timeout and only an abort ends them.
                        if (loopCount != 0 || !firstTriggerCall || m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                        {
                            m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.FFTBufferSwapIndicator,
                                -1, abortEvent);
                        }
                        firstTriggerCall = false;

                        ReadSwapCounter(CounterType.spectrogram);
                        if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                        {
                            ReadSwapCounter(CounterType.pvt);
                        }
                        updated = true;

                        // Loop now boils down to one or more swaps without handling the event, if you
                        // shut down and we already swapped, your asking for more swaps than you may be
                        // able to return before wrapping, and slices have been lost
                    }
                    catch (Agilent.CommonBaseband.HWControl.AbortException)
                    {
                        retval = SacqReturnCODE.sacqReturnABORTED;
                    }
                    catch (Agilent.CommonBaseband.HWControl.TimeoutException)
                    {
                        retval = SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT;
                    }
                    catch
                    {
                        return SacqReturnCODE.sacqReturnACQ_FAILURE;
                    }
                    finally
                    {
                        abortHandler.releaseAbortEvent();
                    }
                }

                // If we did not have a Memory to store our slices into, make sure
                // SwapNumbers are current. This is used to calculate Slice numbers
                // in the StopLastAcquisition() function.
                // On the other hand, if so we have valid flags and counters already.
                if (!updated)
                {
                    ReadSwapCounter(CounterType.spectrogram);

                    if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                    {
                        ReadSwapCounter(CounterType.pvt);
                    }
                }
            }
            else
        {
                // Operate manually (AutoSwapping=false), update the histogram and or spectrum with calculated
                // sleeptime, returning back to the client when PVT is complete.
                bool aborting = false;

                WaitHandle abortEvent = null;
                if (abortHandler != null)
                {
                    abortEvent = abortHandler.getAbortEvent(ref aborting);
                }
                    try
                    {
                    //Ignore the abort event if it requested it is done with wait, this avoids a race condtion where the trace is by passed
                    //after the fft results are avaialble on OverlapCumulative Mode, which increases a lag between emiting UpdatePlot(EndAcq), and OnStopCompleted

                    if (!aborting)
                    {
                        double sleepTime;
                        // The first loop waits one full 1024-point FFT. Later loops wait only for
                        // the non-overlapped part. Example: 512 overlap points wait 512 sample
                        // periods.
                        if (loopCount == 0)
                        {
                            sleepTime = m_RealTimeSAResult.ActualSamplePeriod * 1024 /*fftSize */;
                        }
                        else
                        {
                            sleepTime = m_RealTimeSAResult.ActualSamplePeriod * (1024 - m_RealTimeSAConfig.FFTOverlapPoints)/*NonOverlapFftSize */;
                        }
                        if (abortEvent != null)
                        {
                            // m_PersistenceTimer is only created in VerifyNextTrigger for manual
                            // swap mode, so this path assumes that has already run.
                            m_PersistenceTimer.Wait(sleepTime, -1, abortEvent, true);
                        }
                        else
                        {
                            m_PersistenceTimer.Wait(sleepTime, -1, true);
                        }
                    }
                    else
                    {
                        retval = SacqReturnCODE.sacqReturnABORTED;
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

            return retval;
}

        /// <summary>
        /// Called after each FMT trigger by the FeldsparWBDIFGenerator.  This method looks at the ReceiverApi.ActiveResult to see
        /// which channels of data to retrieve and does GetData on the appropiate channels based on the results returned by 
        /// ActiveResult, which is dependent on what was previously configured
        /// </summary>
        /// <param name="abortHandler">The abort handler used to signal if a fault has occured</param>
        /// <returns>True on a good capture or false on a Fault</returns>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool status = true;

            bool aborting = false;
            bool fmtTriggerDetected = false;

            if (IQConfig != null && IQResult != null && m_FeldsparWBDIFReceiver != null)
            {
                if (IQConfig.HardbopControl != null && IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.OnCaptureDataSamples))
                {
                    ProcessHardbopDataEvent(abortHandler);
                }

                // Ping-pong between histogram/spectrum buffers
                // Get histogram data first, preserving histCounts for return value
                try
                {
                    AutoResetEvent abortEvent = abortHandler.getAbortEvent(ref aborting);
                // On abort, this returns true with no data read. The finally block still releases
                // the event.
                if (aborting)
                {
                    return true;
                }

                // This toggles between 0 and 1 to track which FFT buffer of the ping-pong pair is
                // current.
                m_WhichFFTBuffer = (m_WhichFFTBuffer + 1) % 2;

                    int histCounts = 0;
                if (!m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                {
                        // In manual mode the swap itself yields the number of FFTs in the
                        // histogram. In auto mode the configured FFTs per update is reported
                        // instead.
                        histCounts = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.SwapRTSABuffers(abortEvent, out fmtTriggerDetected);
                        m_RealTimeSAResult.AutoSwapMode = false;
                }
                else
                {
                        histCounts = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate;
                        m_RealTimeSAResult.AutoSwapMode = true;
                }

                // Expose the number of FFTs that went into the histogram
                // and the averaging scale
                    int dataPoints;
                    ReceiverChannel.DataTypes dataType;
                    int dataWidth, dataOffset;
                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[0].GetDataInfo(out dataPoints, out dataType, out dataWidth, out dataOffset);
                    m_RealTimeSAResult.HistogramFFTCounts = histCounts;
                m_RealTimeSAResult.FMTTriggerPresent = fmtTriggerDetected;
                // The average detector scale is 2 raised to the FPGA preshift factor. For example,
                // a factor of 3 gives 8.
                m_RealTimeSAResult.AverageDetectorScale = (1 << m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTControl.FFTTracePreshiftFactor);
            }
                finally
                {
                    abortHandler.releaseAbortEvent();
                }

                if (m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Histogram))
                {
                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.HistogramAutoMode;
                        m_RealTimeSAResult.SliceInfo[HistogramSliceIndex].CurrentSliceNumber = m_RealTimeSAConfig.HistogramNumber;
                        m_RealTimeSAResult.SliceInfo[HistogramSliceIndex].CurrentNumberOfSlices = m_RealTimeSAConfig.NumberOfHistogramsToReturn;
                    }
                    else
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.Histogram;
                        m_RealTimeSAResult.SliceInfo[HistogramSliceIndex].CurrentSliceNumber = 1;
                        m_RealTimeSAResult.SliceInfo[HistogramSliceIndex].CurrentNumberOfSlices = 1;
                        m_RealTimeSAResult.SliceInfo[HistogramSliceIndex].MaxSliceAvailable = 0;
                }
                    // Channel 1 carries the histogram and channel 0 the overflow histogram.
                    // CurrentResult must be set before each GetData, because it selects where the
                    // data lands.
                    status = m_FeldsparWBDIFReceiver.GetData(1, ((Signal)m_RealTimeSAResult.HistogramSignal).NumberOfPoints,
                                                             m_RealTimeSAResult, m_RxGainCompensation, abortHandler);
                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.OverflowHistogramAutoMode;
                    }
                    else
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.OverflowHistogram;
                }

                    status &= m_FeldsparWBDIFReceiver.GetData(0, ((Signal)m_RealTimeSAResult.OverflowHistogramSignal).NumberOfPoints,
                                                             m_RealTimeSAResult, m_RxGainCompensation, abortHandler);
                    // The newest swap may still be filling, so only SwapNumber - 1 slices are
                    // reported complete, with a floor of 0.
                    if (SwapNumber <= 1)
                    {
                        m_RealTimeSAResult.SliceInfo[HistogramSliceIndex].MaxSliceAvailable = 0;
                    }
                    else
                    {
                        m_RealTimeSAResult.SliceInfo[HistogramSliceIndex].MaxSliceAvailable = (SwapNumber - 1);
                    }

                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Read();
                    // This is a raw register value with no roll correction, cast to uint, so it is
                    // only meaningful within one counter wrap.
                    uint lastHistogramSwapRegister = (uint)(m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Counter + m_PreviousSwaps + m_RealTimeSAConfig.SpectrogramCaptureOffset); // do not care rolls here
                    m_RealTimeSAResult.NumHistogramBuffersInFlight = (uint)((m_RealTimeSAConfig.NumberOfHistogramsToReturn + lastHistogramSwapRegister) - m_RealTimeSAConfig.HistogramNumber);
                    m_RealTimeSAResult.MaxAutoSwapHistogramBuffers = 5;
                }

                if (m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrum))
                {
                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.SpectrumAutoMode;
                        bool histogramRequired = m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Histogram);
                        bool spectrogramRequired = m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrogram);

                        // When the spectrum shares the spectrogram buffer, the spectrum read is
                        // skipped, and the spectrogram GetData below fills both.
                        if (!m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Spectrogram) || histogramRequired)
                        {
                            // copy histogram info into spectrum if we aren't the active
                            // SWP related measurement or we need to collect
                            // histograms.
                            m_RealTimeSAResult.SliceInfo[SpectrumSliceIndex].CurrentSliceNumber = m_RealTimeSAConfig.HistogramNumber;
                            m_RealTimeSAResult.SliceInfo[SpectrumSliceIndex].CurrentNumberOfSlices = m_RealTimeSAConfig.NumberOfHistogramsToReturn;
                        }
                        else
                        {
                            // copy spectrogram info into spectrum
                            m_RealTimeSAResult.SliceInfo[SpectrumSliceIndex].CurrentSliceNumber = m_RealTimeSAConfig.SpectrogramSliceNumber;
                            m_RealTimeSAResult.SliceInfo[SpectrumSliceIndex].CurrentNumberOfSlices = m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;
                        }

                        m_RealTimeSAResult.SharedSpectrumSpectrogram = spectrogramRequired;
                    }
                    else
                    {
                        m_RealTimeSAResult.CurrentResult = ResultType.Spectrum;
                        m_RealTimeSAResult.SliceInfo[SpectrumSliceIndex].CurrentNumberOfSlices = 1;
                        m_RealTimeSAResult.SharedSpectrumSpectrogram = false;
                    }
                    if (!m_RealTimeSAResult.SharedSpectrumSpectrogram)
                    {
                        status &= m_FeldsparWBDIFReceiver.GetData(1, 2048, m_RealTimeSAResult, m_RxGainCompensation, abortHandler);
                    }
                }

                if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram) || m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                {
                    m_RealTimeSAResult.MarkSpectrogram = true;
                    m_RealTimeSAResult.CurrentResult = ResultType.Spectrogram;
                    m_RealTimeSAResult.SliceInfo[SpectrogramSliceIndex].CurrentSliceNumber = m_RealTimeSAConfig.SpectrogramSliceNumber;
                    m_RealTimeSAResult.SliceInfo[SpectrogramSliceIndex].CurrentNumberOfSlices = m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;

                    if (m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrogram))
                    {
                        // Check if spectrum has called GetData() already
                        if (m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Spectrum) && !m_RealTimeSAResult.SharedSpectrumSpectrogram)
                        {
                            // MarkSpectrogram is cleared when the spectrum already did its own
                            // GetData on this pass.
                            m_RealTimeSAResult.MarkSpectrogram = false;
                        }

                        status &= m_FeldsparWBDIFReceiver.GetData(1, 2048, m_RealTimeSAResult, m_RxGainCompensation, abortHandler);
                    }

                    if (SwapNumber <= 1)
                    {
                        m_RealTimeSAResult.SliceInfo[SpectrogramSliceIndex].MaxSliceAvailable = 0;
                    }
                    else
                    {
                        m_RealTimeSAResult.SliceInfo[SpectrogramSliceIndex].MaxSliceAvailable = (SwapNumber - 1);
                    }

                    m_RealTimeSAResult.FFTsPerSlice = (uint)m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.NumFFTsPerUpdate;
                }

                if (m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.PowerVsTime) || m_RealTimeSAConfig.IsActiveAndRequired(ActiveResults.Pvt))
                {
                    m_RealTimeSAResult.CurrentResult = ResultType.PowerVsTime;
                    m_RealTimeSAResult.SliceInfo[PowerVsTimeSliceIndex].CurrentSliceNumber = m_RealTimeSAConfig.PowerVsTimeSliceNumber;
                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices < 0)
                    {
                        m_RealTimeSAResult.SliceInfo[PowerVsTimeSliceIndex].CurrentSliceNumber += m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PreTriggerSlicesCollected();
                        m_RealTimeSAResult.SliceInfo[PowerVsTimeSliceIndex].CurrentSliceNumber += m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices;
                    }
                    m_RealTimeSAResult.SliceInfo[PowerVsTimeSliceIndex].CurrentNumberOfSlices = m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn;

                    // This read sits outside the check for an active spectrogram, so PvT data is
                    // fetched even when only PvT is running.
                    status &= m_FeldsparWBDIFReceiver.GetData(1, 2048, m_RealTimeSAResult, m_RxGainCompensation, abortHandler);
                    if (PvTSwapNumber <= 1)
                    {
                        m_RealTimeSAResult.SliceInfo[PowerVsTimeSliceIndex].MaxSliceAvailable = 0;
                    }
                    else
                    {
                        m_RealTimeSAResult.SliceInfo[PowerVsTimeSliceIndex].MaxSliceAvailable = PvTSwapNumber - 1;
                    }

                    // The overflow flags are only read when not aborting.
                    // FFTMemoryReadModeOverflow is a latched event, so it is cleared here to
                    // report each overflow once.
                    m_RealTimeSAResult.PvTTriggerBin = (int)(m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PreTriggerSliceBin());
                }
                if (!abortHandler.abortRequested())
                {
                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.Status.Read();
                    m_RealTimeSAResult.FFTFifoOverflow = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.Status.FFTFifoOverflow != 0;

                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.Event.Read();
                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.Event.FFTMemoryReadModeOverflow == 1)
                    {
                        m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.FFTMemoryReadModeOverflowIndicator);
                        m_RealTimeSAResult.FFTMemoryReadModeOverflow = true;
                    }
                    else
                    {
                        m_RealTimeSAResult.FFTMemoryReadModeOverflow = false;
                    }
                }

                IQResult.ReceiverGainCompensation = m_RxGainCompensation;
                SetStreamingResults();

                IQResult.ActualIFBW = IQConfig.IfBw;
                IQResult.ActualIFType = IQConfig.IFType;


                // The following are done only to keep M10302's oscllascope plot from crashing
                IQResult.TriggerDelayRemainderInSecs = 0.0;
                IQResult.TriggerInterpTimeInSecs = 0.0;

                if (IQConfig.HardbopControl != null && IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.AutoAttenuationReaction))
                {
                    ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.AutoAttenuationReaction);
                }
            }

            return status;
        }

        /// <summary>
        /// Streaming Results control outputs for Ext Trigger Edge marking  and Gain Compensation adjustments
        /// </summary>
        private void SetStreamingResults()
        {
            if (IQConfig.IQStreaming == IQStreamingState.On)
            {
                // This scales raw 32-bit ADC counts to a 16-bit full scale after undoing the cal
                // filter gain: gain * (1/calFilter) * 2^16 / 2^31.
                double calFltr = 1.0 / m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.GetCalFilterScaleFactor();
                double adcScale = 1.0 / (Math.Pow(2, 31));
                double fullScale = Math.Pow(2, 16);
                IQResult.IQStreamGainCompensation = m_RxGainCompensation * calFltr * adcScale * fullScale;
            }

            // The following stores off the values of the User Defined Bits
            if (IQConfig.IQStreaming == IQStreamingState.On && m_FeldsparWBDIFExtensionChannel != null)
            {
                bool mark1;
                bool mark2;
                m_FeldsparWBDIFExtensionChannel.GetStreamMarks(out mark1, out mark2);
                IQResult.StreamingMark1 = mark1;
                IQResult.StreamingMark2 = mark2;
            }
            else
            {
                IQResult.StreamingMark1 = false;
                IQResult.StreamingMark2 = false;
            }
        }

        public override SacqReturnCODE StopLastAcquisition(AbortHandler abortHandler, int loopCount)
        {
            int status = (int)SacqReturnCODE.sacqReturnOK;

            // ShutdownRTSA with a null handle waits at most 0.2 s and also refreshes the swap
            // counters used just below.
            ShutdownRTSA(null);

            if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
            {
                // These lines run with no guard on SwapNumber, so a count of 0 gives -1 here,
                // unlike the clamped values in AutoRetrieval.
                m_RealTimeSAResult.SliceInfo[SpectrogramSliceIndex].MaxSliceAvailable = SwapNumber - 1;
            }

            if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime ))
            {
                m_RealTimeSAResult.SliceInfo[PowerVsTimeSliceIndex].MaxSliceAvailable = PvTSwapNumber - 1;
            }

            return (SacqReturnCODE)status;
        }

        public override bool DoneWithHw()
        {
            // When a spectrogram or PvT is active, DIF memory holds the captured slices for
            // replay, so RTSA is not reset here.
            if (!m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram) && !m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
            {
                ShutdownRTSA(null);
            }
            // Release the boards
            base.DoneWithHw();
            lock (this)
            {
                if (m_PersistenceTimer != null)
                {
                    m_PersistenceTimer.Dispose();
                    m_PersistenceTimer = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads captured real time spectrogram data to replay upon request.
        /// 
        /// m_FeldsparWBDIFReceiver.GetRTSASpectrogramData(int[]) only gets slice times 2048 bytes
        ///     and we can write the results into a SpectrogramPlaybackBuffer or into an array
        ///     IdArray, i & q
        /// </summary>
        /// <param name="settings">integer slice start time of first slice to read, and 
        /// number of slices to retrieve.</param>
        /// <param name="results"></param>
        public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
        {
            // Nothing is read when the replay info is missing or the length is zero. The buffer
            // mode is taken from the first capture range only.
            var info = settings.ReadInfo as SortedList<RtsaCaptureRange, RtsaCaptureInfo>;
            if (info == null)
            {
                return;
            }
            if (settings.Length == 0)
            {
                return;
            }
            bool overRange = false;
            //Check if we need to turn on Spectrogram or PvT
            bool sgram = info.Values[0].BufferMode.HasFlag(RtsaCaptureInfo.CaptureBufferMode.Spectrogram);
            bool pvt = info.Values[0].BufferMode.HasFlag(RtsaCaptureInfo.CaptureBufferMode.PvT);

            //When playing back Spectrogram Buffers, we want to turn off Histogram or Spectrum accordingly.
            m_FeldsparWBDIFReceiver.SetRTSABufferMode(sgram, pvt, false, settings.AbortHandler);

            if (settings.RawBuffer == null)
            {
                // WBDIF NB is 2048 values
                settings.RawBuffer = MemoryManager.GetSegmentInt((int)(settings.Length * 2048));
            }
            ArraySegment<int> outputSegment = new ArraySegment<int>(settings.RawBuffer.InnerArray(), settings.RawBuffer.InnerLowerBound, settings.RawBuffer.Count);

            if (settings.Channel == 0)                  // Spectrogram/Spectrum are on same buffer so we use channel 0
            {
                m_FeldsparWBDIFReceiver.GetRTSASpectrogramData(outputSegment, settings.Offset, (uint)settings.Length, false, true, settings.AbortHandler);
            }
            else                                        // PvT buffer is separate so we use channel 1
            {
                // PvT replay is split into capture sections, because each section may have its own
                // gain compensation and detector scaling. Each slice yields 1024 doubles at
                // position Start * 1024.
                RtsaCaptureSectionIterator sectionIterator = new RtsaCaptureSectionIterator((uint)settings.Offset, (uint)settings.Length, info, false);
                while (sectionIterator.MoveNext())
                {
                    RtsaCaptureSection section = sectionIterator.Current;

                    uint length = (uint)(section.End - section.Start);
                    if (settings.OutputBuffer.GetType().Equals(typeof(double[])))
            {
                        ArraySegment<double> outputSection = new ArraySegment<double>((double[])settings.OutputBuffer, (int)section.Start * 1024, (int)length * 1024);
                        m_FeldsparWBDIFReceiver.GetRTSAPowerVsTimeData(outputSegment, outputSection, ref overRange, section.Info.PvTGainCompensation,
                            section.Slice, length, false, section.Info.PvTAverageDetector, section.Info.PvTAverageScale, section.Info.PvTFirstSliceAverageScale, null, settings.AbortHandler);
                    }
                    else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<double>)))
                    {
                        ArraySegmentEx<double> outputSection = (ArraySegmentEx<double>)settings.OutputBuffer;
                        ArraySegment<double> arraySegEnd = new ArraySegment<double>(outputSection.InnerArray(), (outputSection.InnerLowerBound + ((int)section.Start * 1024)), ((int)length * 1024));
                        m_FeldsparWBDIFReceiver.GetRTSAPowerVsTimeData(outputSegment, arraySegEnd, ref overRange, section.Info.PvTGainCompensation,
                            section.Slice, length, false, section.Info.PvTAverageDetector, section.Info.PvTAverageScale, section.Info.PvTFirstSliceAverageScale, null, settings.AbortHandler);
                    }
                    else
                    {
                        var specTrace = settings.OutputBuffer as SpectrogramPlaybackBuffer;
                        ArraySegment<double> spectrogramPlaybackOutputSection = new ArraySegment<double>(specTrace.SliceData, (int)section.Start * 1024, (int)length * 1024);
                        m_FeldsparWBDIFReceiver.GetRTSAPowerVsTimeData(outputSegment, spectrogramPlaybackOutputSection, ref overRange, section.Info.PvTGainCompensation,
                            section.Slice, length, false, section.Info.PvTAverageDetector, section.Info.PvTAverageScale, section.Info.PvTFirstSliceAverageScale, null, settings.AbortHandler);
                    }
                }
                results.OverRange = overRange;
        }
            // This is reported as Length * 2048 on both channels, even though a PvT slice yields
            // 1024 output values.
            results.SamplesRead = settings.Length * 2048;
}

        protected override void SetConfig(SacqBaseConfig configIn)
        {
            m_RealTimeSAConfig = (SacqRealTimeSAConfig)configIn;
        }

        protected override void SetResult(SacqBaseResult resultIn)
        {
            m_RealTimeSAResult = (SacqRealTimeSAResult)resultIn;
        }

        /// <summary>
        /// Pass setup to FeldsparWBDIFReceiver and handle the remaining acquisition result data
        /// (ChannelCount and filter bank indexes).
        /// </summary>
        /// <param name="abortHandler">AbortHandler</param>
        /// <returns>true if success, false if fail</returns>
        protected override bool SetupReceiver(AbortHandler abortHandler)
        {
            // The ping-pong index is reset, so the first AutoRetrieval toggles it to 1.
            m_WhichFFTBuffer = 0;
            // Basic work on configuration
            IQConfig.CalFilterAutoScaling = true;

            if (m_RealTimeSAConfig != null)
            {
                DifCapabilitiesSpecifier specifier = new DifCapabilitiesSpecifier(IFTypes.WideIF, m_RealTimeSAConfig.ExtendIfFlatness);
                DifCapabilitiesContainer difContainer = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(specifier);
                // MaxRBWSetting is refreshed from the DIF capabilities each time, because the
                // config may not carry it yet.
                m_RealTimeSAConfig.MaxRBWSetting = difContainer.MaxRTSARBW;
            }

            // Now tell the hardware what to do (and generate bank indexes)
            return m_FeldsparWBDIFReceiver.SetupReceiver(m_RealTimeSAConfig);
        }

        /// <summary>
        /// Complete trigger setup based upon configuration and results that have been changed after initial config.
        /// </summary>
        /// <param name="abortHandler">AbortHandler used for this acquisition</param>
        public void DoFinishTriggerSetup(AbortHandler abortHandler)
        {
            FinishTriggerSetup(abortHandler);
        }

        /// <summary>
        /// Complete trigger setup based upon configuration and results that have
        /// been changed after initial config and are required for triggering.
        /// </summary>
        protected override void FinishTriggerSetup(AbortHandler abortHandler)
        {
            // Let the Feldspar class handle the basic setup
            base.FinishTriggerSetup(abortHandler);
            int displayedAmplitudeBins = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[0].DisplayedAmplitudeBins;

            int displayFrequencyBins = 0, singleDifFrequencyBins = 0, edgeFrequencyBins = 0, centerFrequencyBins = 0;
            m_FeldsparWBDIFReceiver.GetDisplayFrequencyBins(IQConfig.IfBw,
                                                            m_FeldsparWBDIFReceiver.ReceiverApi.GetSampleRate(0),
                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength,  
                                                            AIFSignalRouteConfig.DualIFConfiguration.Single,
                                                            ref displayFrequencyBins,
                                                            ref singleDifFrequencyBins,
                                                            ref edgeFrequencyBins,
                                                            ref centerFrequencyBins);
                    
            // Setup gain compensation for single and dual paths.
            if (m_ApplyCorrectionGainOffset)
            {
                // SetRtsaGainCompensation returns the video shift, which feeds the FMT amplitude
                // bin offsets below. With correction off, the debug linear multiplier is used with
                // no shift.
                m_RealTimeSAResult.VideoShift = m_FeldsparWBDIFReceiver.SetRtsaGainCompensation(m_RxGainCompensation);
            }
            else
            {
                m_RealTimeSAResult.VideoShift = 0.0;
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.LinearMultiplier = m_DebugLinearOffset;
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.GainShiftFactor = 0;
            }
            m_FeldsparWBDIFReceiver.SetupFMTFrequencyAndAmplitudeBinOffsets(0,
                                                                    edgeFrequencyBins,
                                                                    centerFrequencyBins,
                                                                    singleDifFrequencyBins,
                                                                    IQConfig.TriggerConfig.UserCenterFrequency,
                                                                    0.0,
                                                                    IQConfig.TriggerConfig.UserAmplitudeOffset,
                                                                    m_RealTimeSAResult.VideoShift,
                                                                    false);

            // Certain results get filled in at the very last hardware setup stage, although some data
            // and/or calculations may need to be supplied prior (e.g., at acq result configure time)
            // so that the client can use the results for display setup (which must be done BEFORE
            // acq start)
            m_RealTimeSAResult.DualIFSetting = AIFSignalRouteConfig.DualIFConfiguration.Single;
            m_RealTimeSAResult.DisplayAmplitudeBins = displayedAmplitudeBins;
            m_RealTimeSAResult.DisplayFrequencyBins = displayFrequencyBins;
            m_RealTimeSAResult.SingleDifFrequencyBins = singleDifFrequencyBins;
            m_RealTimeSAResult.EdgeFrequencyBinsOffset = edgeFrequencyBins;
            m_RealTimeSAResult.CenterFrequencyBinsOffset = centerFrequencyBins;

            // Don't ask for trigger if we have attached to the RFIN event
            IQConfig.TriggerConfig.TriggerMode = TriggerModeEnum.External;  // Only TriggerModeEnum.External supported on DIF
        }

        // Model the limits based on the DIF product used
        protected override double LimitIFBw(double bw, bool extendFlatness)
        {
            DifCapabilitiesSpecifier specifier = new DifCapabilitiesSpecifier(IFTypes.WideIF, extendFlatness);
            DifCapabilitiesContainer difContainer = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(specifier);
            bw = base.LimitIFBw(bw, extendFlatness);

            if (bw > difContainer.MaxRealTimeIFBw)
            {
                bw = difContainer.MaxRealTimeIFBw;
            }

            return bw;
        }

        // Model the limits based on the DIF product used
        protected override double LimitSampleTime(double st, bool extendFlatness)
        {
            DifCapabilitiesSpecifier specifier = new DifCapabilitiesSpecifier(IFTypes.WideIF, extendFlatness);
            DifCapabilitiesContainer difContainer = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(specifier);
            st = base.LimitSampleTime(st, extendFlatness);
            // The IF bandwidth, 1 / (st * oversample), must not exceed the real-time IF bandwidth. If it
            // does, st is raised to 1 / (maxRtBw * oversample).
            if (1.0 / (st * m_FeldsparWBDIFReceiver.OverSampleRatio) > difContainer.MaxRealTimeIFBw )
            {
                st = 1.0 / (difContainer.MaxRealTimeIFBw * m_FeldsparWBDIFReceiver.OverSampleRatio);
            }
            return st;
        }


        protected bool ShutdownRTSA(WaitHandle handle)
        {
            DelayWaitHandle timeRemaining;
            if (handle == null)
            {
                // With no abort handle, the stop waits a fixed 0.2 s. With a handle, it waits up
                // to 2 s or until the handle is signalled.
                timeRemaining = new DelayWaitHandle(false, 0.200);
            }
            else
            {
                timeRemaining = new DelayWaitHandle(2.000, handle as EventWaitHandle);
            }

            // Stop any/all remaining RTSA data collection activity
            if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.StopRTSA(timeRemaining))
            {
                if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram) && !m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                {
                    // Leave the DIF memories in a known state
                    Int32[] histBuffer = (Int32[])((Signal)m_RealTimeSAResult.HistogramSignal).Data.Buffer;
                    int histOffset = ((Signal)m_RealTimeSAResult.HistogramSignal).Data.Offset;
                    int histNumElements = m_RealTimeSAResult.HistogramSignal.HistogramMemorySize;

                    Int32[] overflowBuffer = (Int32[])((Signal)m_RealTimeSAResult.OverflowHistogramSignal).Data.Buffer;
                    int overflowOffset = ((Signal)m_RealTimeSAResult.OverflowHistogramSignal).Data.Offset;
                    int overflowNumElements = m_RealTimeSAResult.OverflowHistogramSignal.HistogramMemorySize;
                    if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.CompressOverflowHistogram)
                    {
                        // A compressed overflow histogram uses half of the memory size.
                        overflowNumElements /= 2;
                    }
                    ArraySegment<Int32> histogramSegment = new ArraySegment<Int32>(histBuffer, histOffset, histNumElements);
                    ArraySegment<Int32> overflowSegment = new ArraySegment<Int32>(overflowBuffer, overflowOffset, overflowNumElements);
                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.GetRawData(1, histogramSegment, timeRemaining.TimeRemainingMs, handle);
                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.GetRawData(0, overflowSegment, timeRemaining.TimeRemainingMs, handle);
                }
                if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum) && !m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                {
                    // Leave the DIF memories in a known state
                    ArraySegment<Int32> spectrumSegment = new ArraySegment<int>((int[])((Signal)m_RealTimeSAResult.SpectrumSignal).Data.Buffer,
                                                                             ((Signal)m_RealTimeSAResult.SpectrumSignal).Data.Offset, 2048);
                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.GetRawData(1, spectrumSegment, timeRemaining.TimeRemainingMs, handle);
                }
            }

            // Hmm make sure an abort request didn't cause things to wind up before spec/PvT setup, which means
            // the MeasurementType would be None instead of SpectrogramMode or whatever..
            bool manualModeRTSAMeasurementActive = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Spectrogram) &&
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping;
            bool autoModeRTSAMeasurementActive = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.PowerVsTime);
            if (manualModeRTSAMeasurementActive || autoModeRTSAMeasurementActive)
            {
                m_FeldsparWBDIFReceiver.StopRTSASpectrogramIO();

                // Restore SNU
                m_FeldsparWBDIFReceiver.SetRTSAPollRate(0, (uint)ReceiverEvents.RTSAPostTriggerComplete, null);
            }

            if (m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
            {
                ReadSwapCounter(CounterType.spectrogram);
            }
            if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
            {
                ReadSwapCounter(CounterType.pvt);
            }

            // The counters are read before ResetRTSA, which clears the hardware state they come
            // from.
            m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.ResetRTSA();
            return true;
        }
            /// <summary>
        /// Issue 2 register reads to work around a DIF issue
        /// </summary>
        public void SyncHardware()
        {
            // The double register read is deliberate, so it must not be merged into a single read.
            m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.Control.Read();
            m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.Control.Read();
        }

                /// <summary>
        /// Wrapper for StartReceiver so we can engage the syncHardware flag, required on FPGA rev. 19.
        /// </summary>
        /// <param name="abortHandler">AbortHandler used for this acq.</param>
        /// <param name="syncHardware">Whether or not to call SyncHardware() call.</param>
        /// <returns>SacqReturnCODE code containing sacqOk or acqErrors</returns>
        public SacqReturnCODE DoStartReceiver(AbortHandler abortHandler, bool syncHardware)
        {
            SacqReturnCODE status = StartReceiver(abortHandler);
            if (status == SacqReturnCODE.sacqReturnOK && syncHardware)
            {
                SyncHardware();
            }
            return status;
        }

        /// <summary>
        /// Protected Start of the Receiver, subclasses can override this to configure triggers, timing, etc... 
        /// </summary>
        /// <param name="abortHandler">AbortHandler used for this acq.</param>
        /// <returns>SacqReturnCODE containing sacqReturnOK or acqErrors</returns>
        protected override SacqReturnCODE StartReceiver(AbortHandler abortHandler)
        {

            SacqReturnCODE status = m_FeldsparWBDIFTrigger.WaitForSettled(IQConfig.TriggerConfig, abortHandler, -1);
            if (status == SacqReturnCODE.sacqReturnOK)
            {
                SacqRealTimeSATriggerConfig trigConfig = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;
                bool automodeRTSAMeasurementActive = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping && m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Spectrogram);
                bool pvtRTSAMeasurementActive = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.PowerVsTime);
                
                bool requiredHistogram = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.IsMeasurementActive(MeasurementType.Histogram);
                m_RealTimeSAResult.SpectrogramBufferMode = automodeRTSAMeasurementActive;
                m_RealTimeSAResult.PvTBufferMode = pvtRTSAMeasurementActive;
                m_RealTimeSAResult.HistogramBufferMode = requiredHistogram;

                m_RealTimeSAResult.SliceTimes.SetMode(automodeRTSAMeasurementActive, pvtRTSAMeasurementActive);
                if (automodeRTSAMeasurementActive || pvtRTSAMeasurementActive)
                {
                    // Next tell the Receiver to start the collection of the Spectrogram/Histogram/PvT
                    m_FeldsparWBDIFReceiver.SetRTSABufferMode(automodeRTSAMeasurementActive, pvtRTSAMeasurementActive, requiredHistogram, abortHandler);
                    m_RealTimeSAResult.SliceTimes.ClearTimes(SliceTimeInfo.SliceType.Spectrogram, (ulong)m_CaptureOffset, m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture);
                    m_RealTimeSAResult.SliceTimes.ClearTimes(SliceTimeInfo.SliceType.PvT, (ulong)m_CaptureOffset, m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture);

                    uint numUpdatesPerTrigger = trigConfig.UpdatesPerTrigger;
                    if (trigConfig.TriggerDelaySlices < 0)
                    {
                        // If trigger delay slices are less than zero we don't allow SPG slices to accumulate until we have our necessary pre-trigger slices, so we can get things done as fast as possible.
                        numUpdatesPerTrigger = 0;
                    }

                    m_FeldsparWBDIFReceiver.StartRTSASpectrogramIO(m_RealTimeSAConfig.NumberOfSpectrogramSlices, numUpdatesPerTrigger,
                                                                    m_CaptureOffset, m_RealTimeSAConfig.HistogramUpdateRate, abortHandler);

                    int numSlicesToReturn = (int)m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn;
                    if (automodeRTSAMeasurementActive)
                    {
                        numSlicesToReturn = (int)m_RealTimeSAConfig.NumSpectrogramSlicesToReturn;
                    }

                    // At update rates below 1 ms with more than 10 slices, the poll interval in ms
                    // is rate * 1000 * slices. Example: 0.0005 s and 100 slices give 50.
                    if ((m_RealTimeSAConfig.HistogramUpdateRate <  0.001) && (numSlicesToReturn > 10))
                    {
                        m_FeldsparWBDIFReceiver.SetRTSAPollRate((uint)((m_RealTimeSAConfig.HistogramUpdateRate * 1000) * numSlicesToReturn), (uint)ReceiverEvents.RTSAPostTriggerComplete, abortHandler);
                    }
                }
                m_FeldsparWBDIFReceiver.Start(true);
            }
            return status;
        }

              /// <summary>
        /// Check if a trigger is required. Retrigger check is bypassed when
        /// loopCount is zero, which corresponds to arming the measurement.
        /// </summary>
        /// <param name="loopCount">which trigger loop this is (zero-based)</param>
        /// <param name="arming">whether we have yet to armed</param>
        /// <returns>bool indicating the need for another trigger</returns>
        public bool NewTriggerRequired(Int32 loopCount, bool arming)
        {
            SacqRealTimeSATriggerConfig tcfg = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;
            

            if (loopCount != 0 && tcfg != null)
            {
                if (!m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                {
                    // In manual mode a re-trigger falls every UpdatesPerTrigger loops. A zero
                    // value disables it and also prevents division by zero.
                    if (tcfg.UpdatesPerTrigger != 0 && loopCount % ((long)tcfg.UpdatesPerTrigger) == 0)
                    {
                        if (!arming)
                        {
                            // Return true if triggered.
                            return true;
                        }
                        else if (!m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping && m_RealTimeSAConfig.TriggerConfig.TriggerType != TriggerSource.Ext_frame)
                        {
                            // Return true if not triggered... Allows a restart of the AMB Trace data collection in ShutdownForNextTrigger()
                            // Bypassed if AutoSwap is on, or we are using FMT triggering (which is very unusual).
                            return true;
                        }
                    }
                }
                else
                {
                    // Auto mode - what we really need to know is when a histogram is done being captured...
                    // while still making sure we have all the requested spectrogram slices collected
                    // if spectrogram is configured and we have NumberOfSpectrogramSlicesToCapture set.
                    bool newTrigRequired = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSAPostTriggerComplete();
                    // For the case where we're not returning a spectrogram at all or
                    // not setup for PwtT triggering, ignore spectrogram and always
                    // request new trigger.
                    if (newTrigRequired && m_RealTimeSAConfig.ActiveResults != ActiveResults.None &&
                        !m_RealTimeSAConfig.IsRequired(ActiveResults.Spectrogram) &&
                        !m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                    {
                        newTrigRequired = false;
                        if (tcfg.UpdatesPerTrigger != 0 && loopCount % ((long)tcfg.UpdatesPerTrigger) == 0)
                        {
                            return true;
                        }
                    }
                    else if (newTrigRequired && m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture != 0)
                    {
                        ReadSwapCounter(CounterType.spectrogram);
                        // Once the capture limit is reached, no further triggers are requested.
                        if (SwapNumber >= m_RealTimeSAConfig.NumberOfSpectrogramSlicesToCapture)
                        {
                            newTrigRequired = false;
                        }
                    }
                    return newTrigRequired;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if a new poll is required to complete both DU wait times and
        /// new triggers when using the manual FMT poll.
        /// </summary>
        /// <param name="loopCount">which trigger loop this is (zero-based)</param>
        /// <returns>bool indicating the need for another trigger</returns>
        public bool NewFMTPollRequired(int loopCount)
        {
            SacqRealTimeSATriggerConfig tcfg = m_RealTimeSAConfig.TriggerConfig as SacqRealTimeSATriggerConfig;

            if (!m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.AutoSwapping &&
                m_RealTimeSAConfig.TriggerConfig.TriggerType == TriggerSource.Ext_frame)
            {
                if (loopCount == 0)
                {
                    return true;
                }
                else
                {
                    if (tcfg.UpdatesPerTrigger != 0 && loopCount % ((long)tcfg.UpdatesPerTrigger) == 0)
                    {
                        // Return true if triggered.
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// This reads one FPGA swap counter and turns it into a running 64-bit swap number. It has
        /// the side effect of updating m_SwapNumber or m_PvTSwapNumber and the matching
        /// last-register and roll-count fields. Callers usually ignore the return value and read
        /// SwapNumber or PvTSwapNumber instead.
        /// </summary>
        private long ReadSwapCounter(CounterType which)
        {
            uint test;
            long ret = 0;

            // Read registers and handle buffer-full slice numbers.
            if (which == CounterType.spectrogram)
            {
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Read();
                test = (uint)m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.FFTBufferSwapCounter.Counter;

                // The register is clamped to PostTriggerSlices when that is nonzero, so the swap
                // number never reports more slices than the post-trigger capture holds.
                if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices != 0 && test > m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices)
            {
                    test = (uint)m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices;
            }

            // Roll (overflow) detection
                if (test < m_LastSwapRegNumber)
            {
                    m_SwapNumberRollCount++;
                    // MAX_ROLLOVERS is far larger than any uint roll count, so this reset never
                    // triggers in practice.
                    if (m_SwapNumberRollCount > MAX_ROLLOVERS)
                    {
                        m_SwapNumberRollCount = 0;
                    }
            }
            // The hardware counter rolls over at 8388608 (2^23) swaps, so each detected roll adds
            // that much. Example: roll count 2 and register 100 give 2 * 8388608 + 100 = 16777316.
            // The product is a uint multiply, so it wraps past 511 rolls.
            ret = m_SwapNumber = (long)(test + (m_SwapNumberRollCount * 8388608u));
            m_LastSwapRegNumber = test;
        }
            else if (which == CounterType.pvt)
        {
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Read();
                test = (uint)m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Counter;
                // In Auto FMT mode, there is no way to know if the trigger delay count is negative, or in the offset calculation, yet we are including the 
                // post trigger slices regardless, when we speify 0, we get the correct offset (i.e. Swap number = slice number)
                // when we specify the correct trigger delay with the correct 'negative value' then the other offset must also be included.
                // Maybe this should be its own case statement, as the Spectrogram/Histogram don't observe it.
                if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices >= 0 && m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices != 0 && test > m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices)
            {
                    test = (uint)m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices;
            }
                if (test < m_LastPvTSwapRegNumber)
                {
                    m_PvTSwapNumberRollCount++;
                    if (m_PvTSwapNumberRollCount > MAX_ROLLOVERS)
                    {
                        m_PvTSwapNumberRollCount = 0;
                    }
                }
                // This uses the same 2^23 roll arithmetic as the spectrogram counter, but it has
                // its own roll count and last-register state.
                ret = m_PvTSwapNumber = (long)(test + (m_PvTSwapNumberRollCount * 8388608u));
                m_LastPvTSwapRegNumber = test;
            }
            return ret;
        }

                /// <summary>
        /// Check if we have received all of the slices that were requested in the trigger setup.
        /// </summary>
        /// <returns>true if all slices have been received</returns>
        private bool RequiredSlicesReceived()
        {
            bool isComplete = false;
            long sliceNumber;
            if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram) || m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum) ||
                m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram))
            {
                long spectrogramFinalSlice = long.MinValue;
                long histogramFinalSlice = long.MinValue;

                if (m_RealTimeSAConfig.IsActive(ActiveResults.Histogram))
                {
                    // The histogram is complete when the swap after its number has happened,
                    // counted from the capture offset.
                    histogramFinalSlice = (m_RealTimeSAConfig.HistogramNumber + 1) - m_RealTimeSAConfig.SpectrogramCaptureOffset;
                }
                if ((m_RealTimeSAConfig.IsActive(ActiveResults.Spectrum) || m_RealTimeSAConfig.IsActive(ActiveResults.Spectrogram)))
                {
                    spectrogramFinalSlice = m_RealTimeSAConfig.SpectrogramSliceNumber + m_RealTimeSAConfig.NumSpectrogramSlicesToReturn - m_RealTimeSAConfig.SpectrogramCaptureOffset;
                }

                // Swaps must cover the later of the spectrogram and histogram end points. Unset
                // ones stay at long.MinValue and do not count.
                sliceNumber = Math.Max(spectrogramFinalSlice, histogramFinalSlice);
                // Start with our swap number and make sure it has completed all
                if (SwapNumber >= sliceNumber)
                {
                    // Next check for the possibility of a PowerVsTime term
                    if (m_RealTimeSAConfig.IsActive(ActiveResults.PowerVsTime))
                    {
                        // Check slice numbers and trigger correctly in this case
                        sliceNumber = m_RealTimeSAConfig.PowerVsTimeSliceNumber + m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn - m_RealTimeSAConfig.PvTCaptureOffset;
                        if (PvTSwapNumber >= sliceNumber)
                        {
                            isComplete = true;
                        }
                    }
                    else
                    {
                        isComplete = true;
                    }
                }
            }
            else
            {
                // For PvT only, the end point includes the pre-trigger slices, because the PvT
                // counter counts them.
                sliceNumber = m_RealTimeSAConfig.PowerVsTimeSliceNumber + m_RealTimeSAConfig.NumPowerVsTimeSlicesToReturn - m_RealTimeSAConfig.PvTCaptureOffset;
                sliceNumber += PreTriggerSlicesCollected();
                if (PvTSwapNumber >= sliceNumber)
                {
                    isComplete = true;
                }
            }

            return isComplete;
        }

        private long PreTriggerSlicesCollected()
        {
            // we must call this method because the EventType can now be 'None'.
            return m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.PreTriggerSlicesCollected();
        }

        private void AddFFTWindowInfoToHWCapability(double maxIFBW, int minLength, bool doubleRatio)
        {
            FFTWindowType[] FFTWindowList = (FFTWindowType[])Enum.GetValues(typeof(FFTWindowType));
            for (int i = 0; i < FFTWindowList.Length; i++)
            {
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.Window = FFTWindowList[i];
                int[] lengths = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLengths;

                for (int j = 0; j < lengths.Length; j++)
                {
                    // The length is read back after it is set, because the receiver may adjust the
                    // requested value.
                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength = lengths[j];
                    int windowLength = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength;
                    double rbwRatio = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowRbwRatio;
                    if (doubleRatio)
                    {
                        rbwRatio *= 2;
                    }
                    // Filter out shorter window lenths used for the doubler
                    if (windowLength > minLength)
                    {
                        m_HWCapabilitiesContainer.AddRtsaWindow(FFTWindowList[i].ToString(), FFTWindowList[i],
                                                                windowLength, rbwRatio, maxIFBW);
                            }
                        }
                    }
                }

        /// <summary>
        /// Sets up an array of RTSA Acquisition time information for the current set of hardware options.
        /// </summary>
        /// <param name="maxRTSAIFBW">maximum real time IF BW</param>
        /// <param name="maxIFBW">maximum IF bw required for hardware</param>
        /// <param name="dualAcquisition">Indicates whether or not the DIF is a legacy Zero Suffix DIF, sometimes without H100S</param>
        /// <returns>Information based upon the measurement types activated, with a Maximum Acquisition time for 
        /// that measurement type, along with the IFBw, and Hardware option that provides the maximum IFBW</returns>
        private ArrayList CreateMinAcquisitionTimeInfo(double maxRTSAIFBW, double maxIFBW, bool dualAcquisition)
        {
            ArrayList minAcqTimes = new ArrayList();
            int limit = 4;
            double spectrogramBW = maxRTSAIFBW;
            double pvtBW = maxRTSAIFBW;
            if (dualAcquisition)
            {
                // Dual acquisition adds entries 4 to 6 using the PvT bandwidth, while entries 0 to
                // 3 use half the IF bandwidth. Entry 7 of m_RtsaMinAcqTimes is never used.
                limit = 7;
                spectrogramBW = maxIFBW / 2.0;
            }
            for (int idx = 0; idx < limit; ++idx)
            {
                Hashtable minAcq = new Hashtable();
                ActiveResults rslt = ActiveResults.Histogram;
                double limitAcqTime = m_RtsaMinAcqTimes[idx];
                double maxIfBwSupported = spectrogramBW;
                switch (idx)
            {
                case 0: rslt = ActiveResults.Histogram | ActiveResults.Spectrum;
                        maxIfBwSupported = spectrogramBW;
                    break;
                case 4: rslt = ActiveResults.Histogram | ActiveResults.Spectrum;
                        maxIfBwSupported = pvtBW;
                    break;
                case 1: rslt = ActiveResults.Spectrum | ActiveResults.Spectrogram;
                        maxIfBwSupported = spectrogramBW;
                    break;
                case 5: rslt = ActiveResults.Spectrum | ActiveResults.Spectrogram;
                        maxIfBwSupported = pvtBW;
                    break;
                case 2: rslt = ActiveResults.Histogram | ActiveResults.Spectrogram;
                        maxIfBwSupported = spectrogramBW;
                    break;
                case 6: rslt = ActiveResults.Histogram | ActiveResults.Spectrogram;
                        maxIfBwSupported = pvtBW;
                    break;
                case 3: rslt = ActiveResults.PowerVsTime;
                        maxIfBwSupported = spectrogramBW;
                    break;
            }
                minAcq.Add("ActiveResults", rslt);
                minAcq.Add("MinAcquisitionTime", limitAcqTime);
                minAcq.Add("MaxIFBWSupported", maxIfBwSupported);
                minAcqTimes.Add(minAcq);
            }
            return minAcqTimes;
        }

        private void CalFileChanged(object sender, CalFileChangedEventArgs args)
        {
            BasicCalFile minAcqTimesForRTSA = (BasicCalFile)sender;
            // args could be null (new file -not good, but it happens!)
            // So if args is null, update each array value
            if (args == null)
            {
                for (int idx = 0; idx < m_RtsaMinAcqTimes.Length; ++idx)
            {
                    try
                    {
                        // Cal file entries are 1-based, so entry idx + 1 fills slot idx.
                        // Unreadable entries keep their old value.
                        m_RtsaMinAcqTimes[idx] = minAcqTimesForRTSA[idx + 1];
                    }
                    catch
                    {
                    }                    
                }
            }
            else
            {
                // Args values indexed postively 1 through 8 respectively
                // So as usual, we are indexed 0..7 therefore we subtract 1
                int index = args.Index - 1;
                // Indexes outside 1 to 8 are ignored.
                if (index < m_RtsaMinAcqTimes.Length && index >= 0)
                {
                    // Puts us at the right position
                    m_RtsaMinAcqTimes[args.Index - 1] = args.Value;
                }
            }
        }        
    }
    #endregion
}
