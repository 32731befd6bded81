/*
 * Configures a swept bucket acquisition on the digital IF, trigger, gate and DMA capture hardware,
 * then turns the captured integer bucket data into scaled detector traces in the result. Bind
 * looks up every hardware object by name and subscribes to three calibration files whose rows feed
 * the trigger path delays. EarlyConfigure stores the config and result, and every later step reads
 * them, so it has to come first. LateConfigure (or LateConfigureForAnalogDemod) derives the
 * amplitude correction, trigger delay and capture counts into the shared m_CaptureConfig.
 * SetupTrigger, ArmTrigger and VerifyTrigger then start the sweep, and AutoRetrieval or
 * IncrementalUpdate copy the data out through ScaleAndCopy or the interpolator.
 */
using System;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.Physics.BasicMath;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS.SigAcq {
  /// <summary>
  /// Bucket generator for the narrow-band digital IF path; state computed during configuration
  /// (capture counts, dB corrections, the RosenFell flag) is reused by the retrieval and copy
  /// methods of the same acquisition.
  /// </summary>
  public class SacqToronadoBucketGenerator : SacqBucketGenerator {
    private AdcDither                       m_AdcDither;
    private SAAifSignalRoute                m_AifSignalRoute;
    /// <summary>
    /// Over-sweep amplitude correction in dB, set by the configure methods and capped at 2.5; it is
    /// subtracted from the magnitude offset on every copy path.
    /// </summary>
    private double                          m_AmpErrorsOverSweepComp;
    /// <summary>
    /// RBW switching gain error in dB, zeroed by the configure methods and filled by PreAlign when
    /// corrections are on; it only reaches the copies if PreAlign runs after that reset.
    /// </summary>
    private double                          m_AmpErrorsRbwGain;
    /// <summary>
    /// Single capture description reused across acquisitions: Reset and refilled by the configure
    /// methods, read by ScaleAndCopy and FirstSampleIndex, and changed in place by AutoRetrieval's
    /// RosenFell adjustment until the next Reset.
    /// </summary>
    private ToronadoDmaDriver.CaptureConfig m_CaptureConfig = new ToronadoDmaDriver.CaptureConfig();
    /// <summary>
    /// Set only by EarlyConfigure; every method that dereferences it depends on EarlyConfigure
    /// having succeeded first.
    /// </summary>
    private SacqBucketConfig                m_Config = null;
    /// <summary>
    ///   This is the delay from the RF input to video data out
    /// </summary>
    private double                          m_DifNarrowBandwidthDelay;
    /// <summary>
    ///   This is the delay from the RF input to a fullbandwidth
    ///   trigger input for TV trigger
    /// </summary>
    private double                          m_DifNarrowBandwidthTVTriggerDelay;
    /// <summary>
    ///   This is the delay from the RF input to a fullbandwidth
    ///   trigger input for trigger from video
    /// </summary>
    private double                          m_DifNarrowBandwidthVideoTriggerDelayAnalog;
    /// <summary>
    ///   This is the delay from the RF input to a fullbandwidth
    ///   trigger input for trigger from digital video
    /// </summary>
    private double                          m_DifNarrowBandwidthVideoTriggerDelayDigital;
    private ExtSourceControl                            m_ExtSourceControl;
    /// <summary>
    /// Created once in the constructor so the same delegate instance is handed to the DMA driver
    /// each time gate control by software is needed.
    /// </summary>
    private GateControlDelegate                         m_GateControlCallback;
    private HWCapabilitiesContainer                     m_HWCapabilitiesContainer;
    /// <summary>
    /// Interpolator output buffer, grown only when too small and otherwise resized, so its storage
    /// is kept across acquisitions.
    /// </summary>
    private ArraySegmentEx<double>                      m_InterpolatedData;
    private Interpolator                                m_Interpolator = new Interpolator();
    private ToronadoOverloadDetector                    m_OverloadDetector;
    private Preselector                                 m_Preselector;
    /// <summary>
    /// Raw DMA buffer for AutoRetrieval; like the interpolated buffer it is reallocated only when a
    /// capture needs more points than it can hold.
    /// </summary>
    private ArraySegmentEx<int>                         m_RawData;
    private ResBwSwitchingGain                          m_RbwAlignment;
    private PAASwitchingGain                            m_PAAAlignment;
    private SacqBucketResult                            m_Result = null;
    private RFPreselector                               m_rfPreselector;
    private RFPreselInputControl                        m_rfpreselInputControl;
    /// <summary>
    /// True only when not interpolating and one of the first three detectors (bounded by
    /// NumDetectors) is RosenFell; it selects odd first-bucket timing, changes FirstSampleIndex and
    /// shifts one bucket to stale data on negative trigger delay.
    /// </summary>
    private bool                                        m_RosenFell_Active;
    private Synthesizer                                 m_Synth;
    private ToronadoBucketCompensator                   m_ToronadoBucketCompensator = null;
    private ToronadoDigitalIf                           m_ToronadoDigitalIf = null;
    private ToronadoDmaDriver                           m_ToronadoDmaDriver = null;
    private ToronadoFractionalTrigger                   m_ToronadoFractionalTrigger = null;
    private ToronadoGate                                m_ToronadoGate = null;
    private ToronadoTrigger                             m_ToronadoTrigger = null;
    private ToronadoTriggerOutRouter                    m_ToronadoTriggerOutRouter;
    private ToronadoVideoOut                            m_ToronadoVideoOut;
    /// <summary>
    /// Running sum of preselector step frequency across SetupNextGate calls; it is pushed to the
    /// preselector and cleared once it reaches the threshold there.
    /// </summary>
    private double                                      m_YTFMinStepSize;
    #region Constructor
    /// <summary>
    /// The gate callback is bound here rather than per configure so repeated SetGateControlMethod
    /// calls pass the same delegate.
    /// </summary>
    public SacqToronadoBucketGenerator() {
      m_GateControlCallback = new GateControlDelegate(SetupNextGate);
    }
    #endregion //Constructor
    #region Methods From Base Class
    /// <summary>
    /// Returns null until EarlyConfigure has stored a bucket config.
    /// </summary>
    public override SacqBaseConfig CurrentConfig {
      get {
        return m_Config;
      }
    }
    public override SacqBaseResult CurrentResult {
      get {
        return m_Result;
      }
    }
    /// <summary>
    /// Verifies that we are bound to the necessary hardware.
    /// </summary>
    public override bool ValidHardware {
      get {
        // The null checks come first so the short-circuit stops before any ValidHardware property
        // is read on a missing object; only the DMA driver, trigger and gate are checked, and
        // other bound objects may still be null.
        return (null != m_ToronadoDmaDriver &&
                null != m_ToronadoTrigger &&
                null != m_ToronadoGate &&
                m_ToronadoDmaDriver.ValidHardware &&
                m_ToronadoTrigger.ValidHardware &&
                m_ToronadoGate.ValidHardware) ?
                true : false;
      }
    }

    /// <summary>
    /// Arms with the trigger config prepared in LateConfigure; a false from the hardware becomes a
    /// trigger configuration failure code.
    /// </summary>
    public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler) {
      if (false == m_ToronadoTrigger.ArmTrigger(m_Config.TriggerConfig, abortHandler)) {
        return (SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE);
      }
      return (SacqReturnCODE.sacqReturnOK);
    }

    /// <summary>
    /// Reads the finished capture from DMA and fills the result signals, either by interpolation or
    /// by direct bucket copy. It returns false without doing anything when config or result is
    /// missing, and any failed step clears success so the later copy blocks are skipped.
    /// </summary>
    public override bool AutoRetrieval(AbortHandler abortHandler) {
      bool success = false;

      if ((null != m_Config) && (null != m_Result)) {
        // The buffer only grows. For example, a 4000-point buffer followed by a 3000-point capture
        // is resized in place, while a later 5000-point capture gets a new segment.
        if ((null == m_RawData) || (m_RawData.MaxLength < m_CaptureConfig.TotalPoints)) {
          m_RawData = MemoryManager.GetSegmentInt((int)m_CaptureConfig.TotalPoints);
        }
        else {
          m_RawData.Resize((int)m_CaptureConfig.TotalPoints);
        }
        success = m_ToronadoDmaDriver.GetData(m_RawData, m_CaptureConfig.TotalPoints, true, abortHandler);
        // LODivert gating and strip chart mode skip the sweep-end check; for every other case a
        // failed check fails the retrieval.
        if (success && GateMethod.LODivert != m_Config.GateConfig.GateMethod && false == m_Config.TriggerConfig.StripChartMode) { // verify sweep end for the other gate methods
          success = m_ToronadoTrigger.VerifySweepEnd(abortHandler);
        }


        if (m_ToronadoTriggerOutRouter != null) {
          // The stop notification is sent only on the last segment, matching MeasuringStarted in
          // VerifyTrigger, which fires only on the first.
          if (m_Config.EndSegment) {
            m_ToronadoTriggerOutRouter.MeasuringStopped();
          }
        }

        // A primary signal shorter than AcquisitionPoints fails the retrieval even though the data
        // was already read from DMA.
        if (m_Result.Signal.Data.Length < m_Config.AcquisitionPoints) {
          success = false;
        }
        if (success) {
          // With RosenFell and a negative trigger delay, one post-trigger bucket is reclassified
          // as stale. The change is written into m_CaptureConfig itself, so ScaleAndCopy below
          // sees the shifted counts.
          if ((m_Config.TriggerDelaySec < 0) && (m_RosenFell_Active)) {
            m_CaptureConfig.PostTriggerCount -= 1;
            m_CaptureConfig.StaleDataCount += 1;
          }
          // The interpolating path converts every bucket-clock count of the capture into
          // output-sample units before interpolating.
          if (m_Config.Interpolating) { // interpolating method
            ToronadoDmaDriver.CaptureConfig toronadoCaptureConfigForInterpolator = new ToronadoDmaDriver.CaptureConfig();
            // Sample clocks per output point: SweepTime × SampleClockRate ÷ BucketLengthCount,
            // spread over the AcquisitionPoints − 1 gaps. If the first product is 10000 and
            // AcquisitionPoints is 1001, the ratio is 10.
            double sampleClocksPerSample = (m_Config.SweepTime * (ToronadoDigitalIf.SampleClockRate /  m_Config.BucketLengthCount));

            if (m_Config.AcquisitionPoints > 1) {
              sampleClocksPerSample /= (m_Config.AcquisitionPoints - 1);
            }
            // Rounded to nearest; with a ratio of 10, a pre-trigger count of 25 becomes 3.
            toronadoCaptureConfigForInterpolator.PreTriggerCount = (uint)((double)m_CaptureConfig.PreTriggerCount / sampleClocksPerSample + 0.5);

            // Post-trigger points fill the window up to AcquisitionPoints, so 1001 points with 3
            // pre-trigger gives 998; if pre-trigger already covers the window, post-trigger is 0.
            if (toronadoCaptureConfigForInterpolator.PreTriggerCount < m_Config.AcquisitionPoints) {
              toronadoCaptureConfigForInterpolator.PostTriggerCount = (uint)(m_Config.AcquisitionPoints - toronadoCaptureConfigForInterpolator.PreTriggerCount);
            } else {
              toronadoCaptureConfigForInterpolator.PostTriggerCount = 0;
            }

            // Discarded points are rounded up so a partly discarded point is never treated as
            // valid.
            toronadoCaptureConfigForInterpolator.DiscardedCount = (uint)Math.Ceiling((double)m_CaptureConfig.DiscardedCount / sampleClocksPerSample);
            // Stale points are whatever remains of the rounded-up total after pre-trigger,
            // post-trigger and discarded points are taken out.
            toronadoCaptureConfigForInterpolator.StaleDataCount = (uint)Math.Ceiling((double)m_CaptureConfig.TotalCount / sampleClocksPerSample)
                                                                  - toronadoCaptureConfigForInterpolator.PreTriggerCount
                                                                  - toronadoCaptureConfigForInterpolator.PostTriggerCount
                                                                  - toronadoCaptureConfigForInterpolator.DiscardedCount;

            toronadoCaptureConfigForInterpolator.Channels = m_CaptureConfig.Channels;

            // The raw value corresponding to 2.0 on the compensator's decibel scale, passed to the
            // interpolator as its offset.
            uint offset = m_ToronadoBucketCompensator.RawFromDecibel(2.0);

            // The first valid sample is found in bucket units from the per-channel trigger offset,
            // then rounded up into interpolated-sample units by the same ratio.
            int index = (int)(m_ToronadoTrigger.FirstSampleIndex(m_CaptureConfig, m_ToronadoDmaDriver.TriggerOffset /  m_CaptureConfig.Channels, m_RosenFell_Active));
            index = (int)Math.Ceiling((double)index / sampleClocksPerSample);

            DetectorInfo[] detectorInfo = m_ToronadoDigitalIf.DetectorInfo;
            int channels = m_ToronadoDigitalIf.ChannelsUsed;
            // The recovery delay is the larger of the negated trigger delay and SegSweeptime; a
            // delay of −0.002 s with SegSweeptime 0.001 s gives 0.002 s.
            double downChirpRecoveryDelayInSeconds = -1.0 * m_Config.TriggerDelaySec;

            if (m_Config.SegSweeptime > downChirpRecoveryDelayInSeconds) {
              downChirpRecoveryDelayInSeconds = m_Config.SegSweeptime;
            }

            // One channel of interpolated data is held at a time, so the buffer is sized to
            // TotalPoints divided by the channel count.
            if ((null == m_InterpolatedData) || 
                (m_InterpolatedData.MaxLength < (toronadoCaptureConfigForInterpolator.TotalPoints / channels))) {
              m_InterpolatedData = MemoryManager.GetSegmentDouble((int)(toronadoCaptureConfigForInterpolator.TotalPoints / channels));
            } else {
              m_InterpolatedData.Resize((int)(toronadoCaptureConfigForInterpolator.TotalPoints / channels));
            }

            for(int ch = 0;ch < channels;++ch) {
              int detectorIndex = detectorInfo[ch].index;
              // Valid points after the trigger index, limited to the pre- plus post-trigger
              // window.
              int samplesAvailable = Math.Min((int)toronadoCaptureConfigForInterpolator.TotalCount - index, 
                                              (int)(toronadoCaptureConfigForInterpolator.PreTriggerCount + toronadoCaptureConfigForInterpolator.PostTriggerCount));
              // Channels whose detector index is −1 have no result signal and are skipped.
              if (-1 != detectorIndex) {
                m_Interpolator.Interpolate(m_RawData, 
                                          ch, 
                                          (int)m_CaptureConfig.TotalCount,
                                          channels,
                                          m_InterpolatedData,
                                          (int)(toronadoCaptureConfigForInterpolator.PreTriggerCount + toronadoCaptureConfigForInterpolator.PostTriggerCount),
                                          downChirpRecoveryDelayInSeconds,
                                          ToronadoDigitalIf.SampleClockRate,
                                          (int)(toronadoCaptureConfigForInterpolator.DiscardedCount + toronadoCaptureConfigForInterpolator.StaleDataCount),
                                          m_Config.DetectionModes[detectorIndex],
                                          m_Config.AverageTypes[detectorIndex],
                                          offset);

                // Limits the first copy to the length of the destination signal.
                samplesAvailable = Math.Min(m_Result.Signals[detectorIndex].Data.Length, samplesAvailable);

                // The first copy takes interpolated data from the trigger index onward into the
                // start of the trace.
                success = m_ToronadoBucketCompensator.ScaleAndCopy(m_InterpolatedData, 
                                                              index,
                                                              samplesAvailable,
                                                              m_Result.Signals[detectorIndex], 
                                                              0,
                                                              m_Config.FeGain + m_AmpErrorsRbwGain - m_AmpErrorsOverSweepComp);

                // Points left after the first copy, excluding discarded and stale ones, never
                // below zero.
                int remainingSamples = Math.Max(0, ((int)toronadoCaptureConfigForInterpolator.TotalCount - samplesAvailable
                                                                                   - (int)toronadoCaptureConfigForInterpolator.DiscardedCount
                                                                                   - (int)toronadoCaptureConfigForInterpolator.StaleDataCount));

                // The second copy is limited to the room left in the trace after the first.
                remainingSamples = Math.Min(m_Result.Signals[detectorIndex].Data.Length - samplesAvailable, remainingSamples);

                // The second copy takes data from the start of the interpolated buffer and appends
                // it after the first block, completing the trace.
                success = m_ToronadoBucketCompensator.ScaleAndCopy(m_InterpolatedData, 
                                                                 0,
                                                                 remainingSamples,
                                                                 m_Result.Signals[detectorIndex], 
                                                                 samplesAvailable,
                                                                 m_Config.FeGain + m_AmpErrorsRbwGain - m_AmpErrorsOverSweepComp);
              }
            }
          } else { // regular data collection
            // The direct path copies bucket data without interpolation, using the same
            // first-sample and wrap logic in ScaleAndCopy.
            success = ScaleAndCopy(m_RawData);
          }

          if (success) {
            // The x spacing is SegSweeptime ÷ AcquisitionPoints for every non-null signal; 0.01 s
            // over 1000 points gives 1e-5 s.
            for (int i = 0; i < m_Result.Signals.Length; ++i) {
              if (null != m_Result.Signals[i]) {
                m_Result.Signals[i].Xincrement = m_Config.SegSweeptime / (double)m_Config.AcquisitionPoints;
              }
            }
          }
          // Converts the fractional-trigger ratio from sample clocks to seconds; it is written
          // whenever the read succeeded, even if a copy failed.
          m_Result.TriggerInterpTimeInSecs = m_ToronadoFractionalTrigger.TriggerInterpolatorRatioForDecimatedClocks / ToronadoDigitalIf.SampleClockRate;
        }
      }

      return (success);
    }
    /// <summary>
    /// Binds the sweeper to the the Hardware classes it needs.
    /// </summary>
    /// <param name="hwMgr">The hardware manager.</param>
    public override void Bind(HardwareManager hwMgr) {
      // Each lookup uses "as", so a missing object or one of another type leaves the field null;
      // later methods null-check only some of these fields.
      base.Bind(hwMgr);
      m_ToronadoDigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
      m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
      m_ToronadoGate = hwMgr.GetHardware("ToronadoGate") as ToronadoGate;
      m_ToronadoDmaDriver = hwMgr.GetHardware("ToronadoDmaDriver") as ToronadoDmaDriver;
      m_ToronadoBucketCompensator = hwMgr.GetHardware("ToronadoBucketCompensator") as ToronadoBucketCompensator;
      m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
      m_RbwAlignment = hwMgr.GetHardware("ResBwSwitchingGain") as ResBwSwitchingGain;
      m_PAAAlignment = hwMgr.GetHardware("PAASwitchingGain") as PAASwitchingGain;
      m_OverloadDetector = hwMgr.GetHardware("OverloadDetector") as ToronadoOverloadDetector;
      m_ToronadoFractionalTrigger = hwMgr.GetHardware("ToronadoFractionalTrigger") as ToronadoFractionalTrigger;

      // m_BusCtrl is declared in the base class; EarlyConfigure uses it for SyncIo.
      m_BusCtrl = hwMgr.GetHardware("ILBControl") as ILBControl;
      m_Synth = hwMgr.GetHardware("Synthesizer") as Synthesizer;
      m_ExtSourceControl = hwMgr.GetHardware("ExtSourceControl") as ExtSourceControl;
      m_ToronadoTriggerOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as ToronadoTriggerOutRouter;
      m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
      m_Preselector = hwMgr.GetHardware("Preselector") as Preselector;
      m_ToronadoVideoOut = hwMgr.GetHardware("ToronadoVideoOut") as ToronadoVideoOut;
      m_AdcDither = hwMgr.GetHardware("AdcDither") as AdcDither;
      m_rfpreselInputControl = hwMgr.GetHardware("InputControl") as RFPreselInputControl;
      m_rfPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;
      // The path delay fields are updated only through these ItemChanged events and stay at 0
      // until the matching calibration row is reported.
      BasicCalFile difCalFile = AlignDataFactory.Instance.GetCalFile("DigitalIfPathDelays") as BasicCalFile;

      if (null != difCalFile) {
        difCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DigitalIfPathDelaysRowChanged);
      }

      difCalFile = AlignDataFactory.Instance.GetCalFile("DigitalIfPathVideoTriggerDelaysAnalog") as BasicCalFile;

      if (null != difCalFile) {
        difCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DigitalIfPathVideoTriggerDelaysAnalogRowChanged);
      }

      difCalFile = AlignDataFactory.Instance.GetCalFile("DigitalIfPathVideoTriggerDelaysDigital") as BasicCalFile;

      if (null != difCalFile) {
        difCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DigitalIfPathVideoTriggerDelaysDigitalRowChanged);
      }
    }

    /// <summary>
    /// Only the RBW alignment is cleared; the PAA alignment is left as it is.
    /// </summary>
    public override void ClearAlignments() {
      if (null != m_RbwAlignment) {
        m_RbwAlignment.Clear();
      }
    }

    /// <summary>
    /// Tears down trigger, gate and overload masking after an acquisition; it always returns true.
    /// A positive holdoff is reloaded only on the end segment of a multi-segment sweep, so holdoff
    /// applies between complete sweeps.
    /// </summary>
    public override bool DoneWithHw() {
      bool success = true;

      if (m_ToronadoTrigger != null) {
        m_ToronadoTrigger.ShutdownTrigger(m_Config.TriggerConfig);
        double OldTriggerHoldoff = m_Config.TriggerConfig.TriggerHoldoff;

        if (m_Config.MultiSegmentSweep && m_Config.EndSegment && (0 < OldTriggerHoldoff)) {
          m_ToronadoTrigger.ReloadTriggerHoldoff(OldTriggerHoldoff);
        }
      }
      
      if (m_ToronadoGate != null) {
        m_ToronadoGate.ShutdownGate();
      }

      if (m_OverloadDetector != null) {
        // Clears the mask delay that LateConfigure set from the bucket and discard counts.
        m_OverloadDetector.OverloadMaskDelay = 0;
      }

      return (success);
    }

    /// <summary>
    /// Stores the config and result for all later steps; a config or result of the wrong type makes
    /// it return false, but the trigger shutdown and bus sync still run.
    /// </summary>
    public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result) {
      bool success = true;

      try {
        m_Config = (SacqBucketConfig)config;
        m_Result = (SacqBucketResult)result;
        // The user's delay is saved because LateConfigure adds the digital IF path delays to
        // TriggerDelaySec in place.
        m_Config.UserTriggerDelay = m_Config.TriggerDelaySec;
      } catch (InvalidCastException) {
        success = false;
      }

      // If the cast failed, m_Config may still be null or from a previous call, so the trigger
      // config of the config passed in is used here.
      if (null != m_ToronadoTrigger) {
        m_ToronadoTrigger.ShutdownTrigger(config.TriggerConfig);
      }
      if (null != m_BusCtrl) {
        // Synchronises pending bus I/O after the trigger shutdown.
        m_BusCtrl.SyncIo();
      }

      return (success);
    }

    /// <summary>
    /// No post-processing is needed; it always reports success.
    /// </summary>
    public override bool FinalPostProcess() {
      bool success = true;

      return (success);
    }

    /// <summary>
    /// Handler for the DMA driver's incremental data event, registered in Init. In interpolating
    /// mode nothing is copied and success stays false, so the interval callback receives
    /// sacqReturnACQ_FAILURE.
    /// </summary>
    public override void IncrementalUpdate(object sender, IncrementalUpdateEventArgs eventArgs) {
      bool success = false;
      SacqReturnCODE hreturn = SacqReturnCODE.sacqReturnOK;
      int incDataSegment = eventArgs.IncDataSegment;
      int nextIncDataSegment = eventArgs.NewIncrementalBuckets;
      // The event carries its own buffer, so incremental copies do not use m_RawData.
      ArraySegmentEx<int> input = eventArgs.Buffer;

      if (false == m_Config.Interpolating) {
        success = ScaleAndCopy(input);

        if (success) {
          for (int i = 0; i < m_Result.Signals.Length; ++i) {
            if (null != m_Result.Signals[i]) {
              // Same x spacing as in AutoRetrieval: SegSweeptime over AcquisitionPoints.
              m_Result.Signals[i].Xincrement = m_Config.SegSweeptime / m_Config.AcquisitionPoints;
            }
          }
        }
        // Overload state is refreshed on each incremental block so partial results carry current
        // ADC overload flags.
        CheckOverloadStatus();
      }

      if (null != m_Config.UpdateIntervalMethod) {
        hreturn = success ? SacqReturnCODE.sacqReturnOK : SacqReturnCODE.sacqReturnACQ_FAILURE;
        // The segment indices from the event are passed through unchanged together with the copy
        // outcome.
        m_Config.UpdateIntervalMethod(incDataSegment, nextIncDataSegment, hreturn);
      }
    }

    /// <summary>
    /// Publishes this generator's capabilities and subscribes to incremental DMA updates; the
    /// capability container and ADC dither must already be bound, since both are dereferenced
    /// without a null check.
    /// </summary>
    public override void Init() {
      SweptDifCapabilitiesContainer cap = m_HWCapabilitiesContainer.GetNewSweptDifCapabilityContainer();
      string [] suppAcqReqStrings = { "SweptBuckets" };
      string [] filterShapes = {"Gaussian", "Flattop", "Custom"};

      cap.Name = "SweptToronado";
      cap.ADCDitherHighAvailable = m_AdcDither.HighAvailable;
      cap.IFType = "NarrowBandIF";
      cap.HardwareCorrectionsSupported = false;
      cap.SupportedAcquisitionRequests = suppAcqReqStrings;
      cap.SupportedFilterShapes = filterShapes;
      cap.ToronadoDif = m_ToronadoDigitalIf;

      if (null != m_ToronadoDmaDriver) {
        // Incremental updates are only received when the DMA driver was bound.
        m_ToronadoDmaDriver.OnIncrementalUpdate += new ToronadoDmaDriver.IncrementalUpdateHandler(IncrementalUpdate);
      }
    }

    /// <summary>
    /// Builds the full hardware setup for a bucket sweep from m_Config. The order is: dB
    /// corrections, digital IF bandwidth and video processing, capture and timing counts, trigger
    /// delay compensation, then SetupTiming, SetupCapture, SetupTrigger and SetupGate. Any hardware
    /// setup failure returns false at once, leaving the later steps undone.
    /// </summary>
    public override bool LateConfigure(AbortHandler abortHandler) {
      bool success = true;
      bool tgGatedPerChannelStorage = true;
      
      if ((null == m_ToronadoTrigger) || (null == m_ToronadoGate) || (null == m_ToronadoDigitalIf) || (null == m_ToronadoDmaDriver)) {
        return false;
      }
      
      // The corrections are cleared for each configure so values from a previous sweep never carry
      // over; PreAlign refills the RBW error.
      m_AmpErrorsRbwGain = 0.0;
      m_AmpErrorsOverSweepComp = 0.0;
      m_YTFMinStepSize = 0.0;

      // Over-sweep compensation applies only to a Gaussian filter with a positive sweep rate, for
      // Normal, Average or RosenFell detection, and only when neither TG nor RF preselector step
      // mode is on.
      if((m_Config.IfBwType == IfBwTypeSELECT.ifbwGAUSSIAN) &&
        (0.0 < m_Config.SweepRate)) { // We're doing delayed decimation 
        if (m_Config.DetectionMode == DetectorMode.Normal || 
            m_Config.DetectionMode == DetectorMode.Average ||
            m_Config.DetectionMode == DetectorMode.RosenFell) //Don't compensate for WideNormal, Positive, Sample detectors
        {
          if ((false == m_Config.GateConfig.TGState) && (false == m_Config.GateConfig.RFPreselStepMode))
          {
            // V = 0.4413 × SweepRate ÷ B², where B is the IF bandwidth times the digital IF's
            // compensation factor, and W = SweepRate ÷ (IfBw × VideoBandwidth). The error is
            // 5·log10(1 + V²) + 0.304·W² ÷ (1 + V²); with V = 1 and W = 1 that is 1.505 + 0.152 ≈
            // 1.66 dB.
            double compensationFilterBandWidthInHz = m_ToronadoDigitalIf.PreviewSweepCompFactor(m_Config.IfBw, m_Config.IfBwType) * m_Config.IfBw;
            double V = 0.4413 * (m_Config.SweepRate / (compensationFilterBandWidthInHz * compensationFilterBandWidthInHz));
            double W = m_Config.SweepRate / (m_Config.IfBw * m_Config.VideoBandwidth);
            double A_term1_term = 1.0 + (V * V);
            double B2 = (W * W);
            double A_term1 = 5.0 * Math.Log10(A_term1_term);
            double A_term2 = ((0.304 * B2) / A_term1_term);
            m_AmpErrorsOverSweepComp = A_term1 + A_term2;

            // Clamped to 2.5 dB; any larger computed value is replaced by the limit.
            if (m_AmpErrorsOverSweepComp > 2.5) {
              m_AmpErrorsOverSweepComp = 2.5;
            }
          }
        }
      }

      // Prefilter compensation needs both the signal route object and the config flag.
      if (null != m_AifSignalRoute) {
        if (m_Config.UsePrefilterCompensation) {
          m_ToronadoDigitalIf.SetPrefilterCompensation(m_Config.IfBw, m_Config.IfBwType, m_AifSignalRoute.PrefilterBandWidthInHz, m_AifSignalRoute.Prefilter);
        }
      }

      m_ToronadoDigitalIf.VideoDecimation = (uint) m_Config.VideoDecimation;

      // IF bandwidth is set only on the first acquisition; later acquisitions leave the result's
      // ActualIFBW and ActualIFType unwritten here.
      if (m_Config.IsFirstAcquisition) {
        m_Result.ActualIFBW = m_ToronadoDigitalIf.SetIfBandwidth(m_Config.IfBw, m_Config.IfBwType, m_Config.SacqReqType);
        m_Result.ActualIFType = IFTypes.NarrowBandIF;
      }
      m_ToronadoDigitalIf.MixMod = 0;
      m_ToronadoDigitalIf.SetEMIBand(m_Config.emiBand);

      if (m_Config.IsFirstAcquisition) {
        bool enableMinMax = false;

        // Min/max video processing is enabled only when the analog output carries screen, log or
        // linear video.
        if (AnalogOutType.ScreenVideo == m_Config.AnalogOutType ||
            AnalogOutType.LogVideo == m_Config.AnalogOutType ||
            AnalogOutType.LinearVideo == m_Config.AnalogOutType) {
          enableMinMax = true;
        }

        m_ToronadoDigitalIf.SetVideoProcessing(m_Config.VideoBandwidths, 
          m_Config.DetectionModes, 
          m_Config.AverageTypes, 
          m_Config.NumDetectors,
          m_Config.Interpolating,
          enableMinMax);
      } else {
        // Later acquisitions keep the existing video processing and only reapply VBW settling.
        m_ToronadoDigitalIf.SetVBWSettling();
      }
      m_Config.TriggerConfig.VbwActive = true;

      ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();

      // configure the timing
      timingConfig.Reset();

      // configure the DMA card
      m_CaptureConfig.Reset();
      // The continuous capture and first-acquisition flags are copied into the capture, gate and
      // trigger configs so all three see the same mode.
      m_CaptureConfig.ContinuousCapture = m_Config.ContinuousCapture;
      m_CaptureConfig.IsFirstAcquisition = m_Config.IsFirstAcquisition;
      m_Config.GateConfig.ContinuousCapture = m_Config.ContinuousCapture;
      m_Config.TriggerConfig.ContinuousCapture = m_Config.ContinuousCapture;
      m_Config.TriggerConfig.IsFirstAcquisition = m_Config.IsFirstAcquisition;

      // Only the first three detector modes are checked, each guarded by NumDetectors so short
      // arrays are not indexed past their count.
      m_RosenFell_Active = (false == m_Config.Interpolating) && 
                           ((m_Config.NumDetectors >= 1 && DetectorMode.RosenFell == m_Config.DetectionModes[0]) ||
                           (m_Config.NumDetectors >= 2 && DetectorMode.RosenFell == m_Config.DetectionModes[1]) ||
                           (m_Config.NumDetectors >= 3 && DetectorMode.RosenFell == m_Config.DetectionModes[2]));

      timingConfig.SweepLength = m_Config.SweepLength;
      timingConfig.BucketLength = m_Config.BucketLengthCount;
      timingConfig.CompLagDelay = (uint)m_Config.CompLagDelay;
      timingConfig.CompLeadDelay = (uint)m_Config.CompLeadDelay;
      timingConfig.PostSweepCapture = (uint)m_Config.PostSweepCapture;
      timingConfig.VariableFirstBucketLength = m_Config.VariableFirstBucketLengthCount;

      // With a variable first bucket, the trigger config also needs the regular bucket length.
      if (m_Config.VariableFirstBucketLengthCount > 0) {
        m_Config.TriggerConfig.BucketLength = m_Config.BucketLengthCount;
      }

      m_CaptureConfig.Channels = (uint)m_ToronadoDigitalIf.ChannelsUsed;
      m_CaptureConfig.AcqType = ToronadoDmaDriver.AcqSource.BktAcq;
      m_CaptureConfig.UpdateInterval = m_Config.UpdateInterval;
      m_CaptureConfig.SoftwareGateCtrl = m_Config.GateConfig.SoftwareGateControl;
      m_CaptureConfig.TGState = m_Config.GateConfig.TGState;
      m_CaptureConfig.TGTriggerType = m_Config.GateConfig.TGTriggerType;
      m_CaptureConfig.RFPreselStepMode = m_Config.GateConfig.RFPreselStepMode;
      // The gate callback is installed for software gate control, for TG with a preselector step
      // or an external TG trigger, and for RF preselector step mode; && binds first, so TGState
      // pairs only with the inner condition.
      if (m_CaptureConfig.SoftwareGateCtrl || 
                   (m_Config.GateConfig.TGState && 
                    (m_Config.PreselectorStepFreq > 0.0 ||
                     m_Config.GateConfig.TGTriggerType == SourceTriggerSource.External) ||
                    m_Config.GateConfig.RFPreselStepMode)) {
        m_ToronadoDmaDriver.SetGateControlMethod(m_GateControlCallback);
      }

      // leave these for the backwards comp.
      m_CaptureConfig.BucketLength = timingConfig.BucketLength;

      // Interpolating captures span the sweep less 10 clocks, in whole buckets: a SweepLength of
      // 100010 with BucketLength 100 gives 1000. Otherwise one bucket per acquisition point.
      if (m_Config.Interpolating) { // Width of the window in the interpolated case is pretty much the sweep length
        m_CaptureConfig.PostTriggerCount = (uint)((timingConfig.SweepLength - 10)/ timingConfig.BucketLength);
      } else {
        m_CaptureConfig.PostTriggerCount = (uint)m_Config.AcquisitionPoints;
      }
      m_CaptureConfig.AutoDiscardedCount = (uint)m_Config.AutoDiscardBuckets;

      // Start Trigger Delay Compensation
      // calculate digitalIF delays

      m_Result.TriggerDelayRemainderInSecs = 0;

      double digitalIfDelay = 0.0;

      // A video trigger uses the analog delay plus the digital delay converted to seconds as value
      // × BucketLength ÷ SampleClockRate; every other trigger uses the narrow-band path delay.
      if(m_Config.TriggerConfig.TriggerType == TriggerSource.VID) {
        digitalIfDelay += m_DifNarrowBandwidthVideoTriggerDelayAnalog;
        digitalIfDelay += (m_DifNarrowBandwidthVideoTriggerDelayDigital * m_CaptureConfig.BucketLength) / ToronadoDigitalIf.SampleClockRate;
      } else {
        digitalIfDelay += m_DifNarrowBandwidthDelay;
      }
      // The IF bandwidth delay is added only in zero span, when compensation is requested, and for
      // triggers other than bucket and video.
      if((m_Config.SweepRate == 0) && (m_Config.CompensateZeroSpanTriggerDelay) && (CitoTriggerConfig.Bucket != (m_Config.TriggerConfig.TriggerType)) && (m_Config.TriggerConfig.TriggerType != TriggerSource.VID)) {
          digitalIfDelay += m_ToronadoDigitalIf.PreviewIfBwDelayInSec(m_Config.IfBw, m_Config.IfBwType, SacqCaptureSELECT.sacqBUCKETcapture);
        }
      if(m_Config.TriggerConfig.TriggerType == TriggerSource.TV) {
          digitalIfDelay += m_DifNarrowBandwidthTVTriggerDelay;
        }
        // The total delay is added into TriggerDelaySec itself, which is why EarlyConfigure saved
        // UserTriggerDelay.
        m_Config.TriggerDelaySec +=  digitalIfDelay;
      // Delay rounded to whole sample clocks, so 12.4 clocks becomes 12; the hardware sweep and
      // the capture are both lengthened by that amount.
      int digitalIfDelayInSamples = (int)((digitalIfDelay * ToronadoDigitalIf.SampleClockRate) + 0.5);

      timingConfig.SweepLength = m_Config.SweepLength + (ulong) digitalIfDelayInSamples;
      m_CaptureConfig.SweepLength = timingConfig.SweepLength;

      // A negative delay means capturing before the trigger: the pre-trigger buckets are rounded
      // to nearest and taken from the post-trigger count, which stops at 0 and then gets one extra
      // bucket. For 20.3 buckets of delay and 1000 points: pre 20, post 980 + 1 = 981.
      if (m_Config.TriggerDelaySec < 0) {
        m_CaptureConfig.PreTriggerCount = (uint)((-m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate / timingConfig.BucketLength) + 0.5);

        if (m_CaptureConfig.PostTriggerCount > m_CaptureConfig.PreTriggerCount) {
          m_CaptureConfig.PostTriggerCount -= m_CaptureConfig.PreTriggerCount;
        } else {
          m_CaptureConfig.PostTriggerCount = 0;
        }
        m_CaptureConfig.PostTriggerCount += 1;

        // The hardware pre-trigger delay is in sample clocks and rounded up, unlike the bucket
        // count.
        timingConfig.PreTriggerDelay = (uint)Math.Ceiling(-m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);
        // The remainder is the part of the delay lost by rounding to whole buckets: for −20.3
        // buckets with 20 taken it equals −0.3 bucket periods in seconds.
        m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec + ((m_CaptureConfig.PreTriggerCount * timingConfig.BucketLength) / ToronadoDigitalIf.SampleClockRate);
        m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
      } else {
        // A positive delay is truncated to whole sample clocks and the leftover fraction is
        // reported as the remainder.
        timingConfig.PostTriggerDelay = (uint)(m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);
        m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec - (timingConfig.PostTriggerDelay / ToronadoDigitalIf.SampleClockRate);
        m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
      }

      // End Trigger Delay Compensation
      if (0 != m_ToronadoDigitalIf.AverageDetectorInUse) {
        m_Config.TriggerConfig.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
        m_Config.GateConfig.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
      }
      else {
        m_Config.TriggerConfig.TrigData = SacqTriggerConfig.TrigDataType.Video;
        m_Config.GateConfig.TrigData = SacqTriggerConfig.TrigDataType.Video;
      }

      // Only LODivert turns off per-channel storage for the capture.
      if (GateMethod.LODivert == m_Config.GateConfig.GateMethod) {
        tgGatedPerChannelStorage = false;
      }

      // Odd first-bucket alignment is requested only when RosenFell is active and the config asks
      // for it.
      if (m_RosenFell_Active && m_Config.FirstBucketOdd) {
        timingConfig.FirstBucketOdd = 1;
      }

      // Timing must be set up before capture, and capture before trigger and gate; each failure
      // returns false with the later setup skipped.
      if (false == m_ToronadoTrigger.SetupTiming(timingConfig)) {
        return (false);
      }

      if (false == m_ToronadoDmaDriver.SetupCapture(m_CaptureConfig, tgGatedPerChannelStorage)) {
        return (false);
      }

      m_Config.GateConfig.AvgDetectorChannels = m_ToronadoDigitalIf.AverageDetectorInUse;
      m_Config.GateConfig.ClearDetectorsBetweenGates = false;

      // Gate durations in seconds become sample-clock counts. With a negative trigger delay, the
      // first count gets the rounded delay added, which shortens it by the pre-trigger time.
      if (null != m_Config.GateConfig.GateDurationsSec) {
        if (0 != m_Config.GateConfig.GateDurationsSec.Length) {
          m_Config.GateConfig.GateDurationsCount = new uint[m_Config.GateConfig.GateDurationsSec.Length];

          for (int i = 0; (i < m_Config.GateConfig.GateDurationsSec.Length); ++i) {
            uint tempCount = (uint)Math.Round(m_Config.GateConfig.GateDurationsSec[i] * ToronadoDigitalIf.SampleClockRate);

            if ((0 == i) && (m_Config.TriggerDelaySec < 0.0)) {
              tempCount += (uint)Math.Round(m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);
            }
            m_Config.GateConfig.GateDurationsCount[i] = tempCount;
          }
        }
      }

      // The quasi-peak detector is cleared only when a new measurement starts, not between
      // acquisitions.
      if (DetectorMode.QuasiPeak == m_Config.DetectionMode) {
        if (m_Config.IsFirstAcquisition) {
          m_ToronadoDigitalIf.ClearAndSetQPD(false);
        }
      }

      if (false == m_ToronadoTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler)) {
        return (false);
      }

      if (false == m_ToronadoGate.SetupGate(m_Config.GateConfig)) {
        return (false);
      }

      // The overload mask covers the discarded buckets plus lead delay, times 3, less 2:
      // BucketLength 100, two discards and lead 10 give 210 × 3 − 2 = 628. The remask delay covers
      // the end-of-sweep discards.
      m_OverloadDetector.OverloadMaskDelay = (int)(((m_Config.BucketLengthCount * m_Config.DiscardBuckets + m_Config.CompLeadDelay) * 3) - 2);
      m_OverloadDetector.OverloadRemaskDelay = (ulong)(m_Config.BucketLengthCount * m_Config.DiscardBucketsAtEndOfSweepCount);

      return (success);
    }

    /// <summary>
    /// Configures the same hardware for the analog demod path. Compared with LateConfigure, it
    /// always sets the IF bandwidth, uses channel-1 stream video processing, and keeps over-sweep
    /// compensation even with TG or RF preselector step mode. It also does not reset the
    /// preselector step sum, copy the capture mode flags, lengthen the sweep by the path delay,
    /// convert gate durations, clear the quasi-peak detector or set the remask delay.
    /// </summary>
    public override bool LateConfigureForAnalogDemod(AbortHandler abortHandler) {
      bool success = true;
      bool tgGatedPerChannelStorage = true;

      if ((null == m_ToronadoTrigger) || (null == m_ToronadoGate) || (null == m_ToronadoDigitalIf) || (null == m_ToronadoDmaDriver)) {
        return false;
      }

      m_AmpErrorsRbwGain = 0.0;
      m_AmpErrorsOverSweepComp = 0.0;

      if ((m_Config.IfBwType == IfBwTypeSELECT.ifbwGAUSSIAN) &&
        (0.0 < m_Config.SweepRate)) { // We're doing delayed decimation 
        if (m_Config.DetectionMode == DetectorMode.Normal ||
            m_Config.DetectionMode == DetectorMode.Average ||
            m_Config.DetectionMode == DetectorMode.RosenFell) //Don't compensate for WideNormal, Positive, Sample detectors
        {
          double compensationFilterBandWidthInHz = m_ToronadoDigitalIf.PreviewSweepCompFactor(m_Config.IfBw, m_Config.IfBwType) * m_Config.IfBw;
          double V = 0.4413 * (m_Config.SweepRate / (compensationFilterBandWidthInHz * compensationFilterBandWidthInHz));
          double W = m_Config.SweepRate / (m_Config.IfBw * m_Config.VideoBandwidth);
          double A_term1_term = 1.0 + (V * V);
          double B2 = (W * W);
          double A_term1 = 5.0 * Math.Log10(A_term1_term);
          double A_term2 = ((0.304 * B2) / A_term1_term);
          m_AmpErrorsOverSweepComp = A_term1 + A_term2;

          if (m_AmpErrorsOverSweepComp > 2.5) {
            m_AmpErrorsOverSweepComp = 2.5;
          }
        }
      }

      if (null != m_AifSignalRoute) {
        if (m_Config.UsePrefilterCompensation) {
          m_ToronadoDigitalIf.SetPrefilterCompensation(m_Config.IfBw, m_Config.IfBwType, m_AifSignalRoute.PrefilterBandWidthInHz, m_AifSignalRoute.Prefilter);
        }
      }

      m_ToronadoDigitalIf.VideoDecimation = (uint)m_Config.VideoDecimation;

      // Unlike LateConfigure, the bandwidth is programmed on every call, with the extra false
      // argument.
      m_Result.ActualIFBW = m_ToronadoDigitalIf.SetIfBandwidth(m_Config.IfBw, m_Config.IfBwType, m_Config.SacqReqType, false);
      m_Result.ActualIFType = IFTypes.NarrowBandIF;
      m_ToronadoDigitalIf.MixMod = 0;

      m_ToronadoDigitalIf.SetVideoProcessingStreamCh1(m_Config.VideoBandwidths,
        m_Config.DetectionModes,
        m_Config.AverageTypes,
        m_Config.NumDetectors,
        m_Config.Interpolating);

      m_Config.TriggerConfig.VbwActive = true;

      ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();

      // configure the timing
      timingConfig.Reset();

      // configure the DMA card
      m_CaptureConfig.Reset();

      m_RosenFell_Active = (false == m_Config.Interpolating) && 
                           ((m_Config.NumDetectors >= 1 && DetectorMode.RosenFell == m_Config.DetectionModes[0]) ||
                           (m_Config.NumDetectors >= 2 && DetectorMode.RosenFell == m_Config.DetectionModes[1]) ||
                           (m_Config.NumDetectors >= 3 && DetectorMode.RosenFell == m_Config.DetectionModes[2]));

      timingConfig.SweepLength = m_Config.SweepLength;
      timingConfig.BucketLength = m_Config.BucketLengthCount;
      timingConfig.CompLagDelay = (uint)m_Config.CompLagDelay;
      timingConfig.CompLeadDelay = (uint)m_Config.CompLeadDelay;
      timingConfig.PostSweepCapture = (uint)m_Config.PostSweepCapture;
      timingConfig.VariableFirstBucketLength = m_Config.VariableFirstBucketLengthCount;

      if (m_Config.VariableFirstBucketLengthCount > 0) {
        m_Config.TriggerConfig.BucketLength = m_Config.BucketLengthCount;
      }

      m_CaptureConfig.Channels = (uint)m_ToronadoDigitalIf.ChannelsUsed;
      m_CaptureConfig.AcqType = ToronadoDmaDriver.AcqSource.BktAcq;
      m_CaptureConfig.UpdateInterval = m_Config.UpdateInterval;
      m_CaptureConfig.SoftwareGateCtrl = m_Config.GateConfig.SoftwareGateControl;
      m_CaptureConfig.TGState = m_Config.GateConfig.TGState;
      m_CaptureConfig.TGTriggerType = m_Config.GateConfig.TGTriggerType;
      m_CaptureConfig.RFPreselStepMode = m_Config.GateConfig.RFPreselStepMode;
      // The same gate-callback test as LateConfigure but without the preselector step frequency
      // case; RF preselector step mode is read from the capture config.
      if (m_CaptureConfig.SoftwareGateCtrl || 
                   (m_Config.GateConfig.TGState && 
                    ((m_Config.GateConfig.TGTriggerType == SourceTriggerSource.External)) ||
                    m_CaptureConfig.RFPreselStepMode)) {
        m_ToronadoDmaDriver.SetGateControlMethod(m_GateControlCallback);
      }

      // leave these for the backwards comp.
      m_CaptureConfig.BucketLength = timingConfig.BucketLength;

      if (m_Config.Interpolating) { // Width of the window in the interpolated case is pretty much the sweep length
        // Same window width rule as LateConfigure: whole buckets over the sweep less 10 clocks.
        m_CaptureConfig.PostTriggerCount = (uint)((timingConfig.SweepLength - 10) / timingConfig.BucketLength);
      } else {
        m_CaptureConfig.PostTriggerCount = (uint)m_Config.AcquisitionPoints;
      }
      m_CaptureConfig.AutoDiscardedCount = (uint)m_Config.AutoDiscardBuckets;

      // calculate digitalIF delays
      m_Result.TriggerDelayRemainderInSecs = 0;

      // The zero-span IF bandwidth delay is added directly to TriggerDelaySec, before the path
      // delays.
      if (m_Config.SweepRate == 0 && m_Config.CompensateZeroSpanTriggerDelay
                && m_Config.TriggerConfig.TriggerType != CitoTriggerConfig.Bucket
                && m_Config.TriggerConfig.TriggerType != TriggerSource.VID) {
        m_Config.TriggerDelaySec += m_ToronadoDigitalIf.PreviewIfBwDelayInSec(m_Config.IfBw, m_Config.IfBwType, SacqCaptureSELECT.sacqBUCKETcapture);
        
      }

      // Path delays are added only when the trigger type needs them, as decided by
      // SystemPathDelayCompRequired; the summed delay is never added to the sweep length here.
      if (ToronadoTrigger.SystemPathDelayCompRequired(m_Config.TriggerConfig.TriggerType)) {
        if (m_Config.TriggerConfig.TriggerType == TriggerSource.VID) {
          m_Config.TriggerDelaySec += m_DifNarrowBandwidthVideoTriggerDelayAnalog;
          m_Config.TriggerDelaySec += (m_DifNarrowBandwidthVideoTriggerDelayDigital * m_CaptureConfig.BucketLength) / ToronadoDigitalIf.SampleClockRate;
        } else {
          m_Config.TriggerDelaySec += m_DifNarrowBandwidthDelay;
        }
      }

      // Same pre- and post-trigger split and remainder rules as in LateConfigure, applied to the
      // compensated delay.
      if (m_Config.TriggerDelaySec < 0) {
        m_CaptureConfig.PreTriggerCount = (uint)((-m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate / timingConfig.BucketLength) + 0.5);

        if (m_CaptureConfig.PostTriggerCount > m_CaptureConfig.PreTriggerCount) {
          m_CaptureConfig.PostTriggerCount -= m_CaptureConfig.PreTriggerCount;
        } else {
          m_CaptureConfig.PostTriggerCount = 0;
        }
        m_CaptureConfig.PostTriggerCount += 1;

        timingConfig.PreTriggerDelay = (uint)Math.Ceiling(-m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);
        m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec + ((m_CaptureConfig.PreTriggerCount * timingConfig.BucketLength) / ToronadoDigitalIf.SampleClockRate);

        m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
      } else {
        timingConfig.PostTriggerDelay = (uint)(m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);
        m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec - (timingConfig.PostTriggerDelay / ToronadoDigitalIf.SampleClockRate);
        m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
      }

      // End Trigger Delay Compensation
      if (0 != m_ToronadoDigitalIf.AverageDetectorInUse) {
        m_Config.TriggerConfig.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
        m_Config.GateConfig.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
      }
      else {
        m_Config.TriggerConfig.TrigData = SacqTriggerConfig.TrigDataType.Video;
        m_Config.GateConfig.TrigData = SacqTriggerConfig.TrigDataType.Video;
      }

      // Per-channel storage is off for LODivert, as in LateConfigure.
      if (GateMethod.LODivert == m_Config.GateConfig.GateMethod) // Only LoDivert mode uses Sweep Buffer
        tgGatedPerChannelStorage = false;

      // Add  Odd bucket conditioning for RosenFell bucket alignment on bucket generator
      if (m_RosenFell_Active && m_Config.FirstBucketOdd) {
        timingConfig.FirstBucketOdd = 1;
      }
      //Tell CaptureConfig total point to collect
      m_CaptureConfig.SweepLength = m_Config.SweepLength;
      // The capture length is the unmodified config sweep length.
      if (false == m_ToronadoTrigger.SetupTiming(timingConfig)) {
        return (false);
      }

      if (false == m_ToronadoDmaDriver.SetupCapture(m_CaptureConfig, tgGatedPerChannelStorage)) {
        return (false);
      }

      m_Config.GateConfig.AvgDetectorChannels = m_ToronadoDigitalIf.AverageDetectorInUse;

      if (false == m_ToronadoTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler)) {
        return (false);
      }

      if (false == m_ToronadoGate.SetupGate(m_Config.GateConfig)) {
        return (false);
      }

      // Same mask delay formula as LateConfigure; the remask delay keeps whatever value it had
      // before.
      m_OverloadDetector.OverloadMaskDelay = (int)(((m_Config.BucketLengthCount * m_Config.DiscardBuckets + m_Config.CompLeadDelay) * 3) - 2);

      return (success);
    }

    /// <summary>
    /// Check for HW failures after acquisition.
    /// </summary>
    public override bool PostAcquire() {
      // Always reports a complete sweep; overload state is recorded into the result as a side
      // effect.
      bool isSweepComplete = true;

      CheckOverloadStatus();

      return (isSweepComplete);
    }

    /// <summary>
    /// Any hardware that should be prepped to prior for measurement
    /// before starting changes to the board start beibg made.
    /// </summary>
    /// <returns>False if reading a gain error failed.</returns>
    public override bool PreAlign(AbortHandler abortHandler) {
      bool success = true;

      // The RBW gain error is read only when corrections are enabled; an exception makes the
      // method return false but the PAA read still follows.
      if (null != m_RbwAlignment && m_Config.UseCorrections) {
        try {
          m_AmpErrorsRbwGain = m_RbwAlignment.getGainError(abortHandler);
        } catch (Exception) {
          success = false;
        }
      }
      // The PAA gain error is read only when that path option exists and PAA corrections are on,
      // and an exception there also makes the method return false.
      if (PathModelOptions.Instance.IsOption("PAA")) {
        if (null != m_PAAAlignment && m_Config.UsePAACorrections) {
          try {
            m_PAAAlignment.getGainError(abortHandler);
          } catch (Exception) {
            success = false;
          }
        }
      }
      return success;   
    }

    /// <summary>
    /// Fills the result with the IF bandwidth, decimation ratio and bandwidth delay the digital IF
    /// would use, without storing the config. A result of the wrong type or any exception in the
    /// queries returns false.
    /// </summary>
    public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result) {
      bool success = true;

      try {
        SacqBucketResult bresult = (SacqBucketResult)result;

        result.ActualIFBW = m_ToronadoDigitalIf.PreviewIfBandwidth(config.IfBw, config.IfBwType);
        result.ActualIFType = IFTypes.NarrowBandIF;
        result.DecimationRatio = m_ToronadoDigitalIf.PreviewIQDecRate(config.IfBw, config.IfBwType, config.VideoDecimation);
        result.IfBwDelay = m_ToronadoDigitalIf.PreviewIfBwDelay(config.IfBw, config.IfBwType, SacqCaptureSELECT.sacqBUCKETcapture);
      } catch (Exception) {
        success = false;
      }

      return (success);
    }

    public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler) {
      double scale = 0.0;
      double offset = 0.0;

      if ((AnalogOutType.ScreenVideo == m_Config.AnalogOutType) ||
          (AnalogOutType.LogVideo == m_Config.AnalogOutType) ||
          (AnalogOutType.LinearVideo == m_Config.AnalogOutType)) {
        // Video output scaling uses front-end gain, start-frequency flatness gain and RBW error,
        // but not the over-sweep correction.
        m_ToronadoBucketCompensator.DeriveSlopeAndOffset(ref scale, ref offset, m_Config.FeGain + m_Config.StartFreqRfFlatGain + m_AmpErrorsRbwGain);
        bool padAnalogOut = true;

        // PlusPadded cleans the video output before enabling padding, Padded only pads, and NoPad
        // or any other state disables padding.
        switch (m_Config.AnalogOutZeroSpanState) {
          case AnalogOutZeroSpanState.PlusPadded:
            m_ToronadoVideoOut.CleanVideoOut();
            padAnalogOut = true;
            break;
          case AnalogOutZeroSpanState.Padded:
            padAnalogOut = true;
            break;
          case AnalogOutZeroSpanState.NoPad:
          default:
            padAnalogOut = false;
            break;
        }
        m_ToronadoVideoOut.SetVideoOut(m_Config.AnalogOutType, m_Config.ScaleType, m_Config.ScalePerDiv, m_Config.RefLevel, offset, m_Config.AttenuationValue, padAnalogOut);
      }
      if (m_Config.GateConfig.TGState) {
        // Hold video is suppressed only when TG is off.
        m_ToronadoDigitalIf.SuppressHoldVideo = 0;
      } else {
        m_ToronadoDigitalIf.SuppressHoldVideo = 1;
      }
      if (m_Config.AnalogOutType == AnalogOutType.None) {
        m_ToronadoVideoOut.CleanVideoOut();
      }
      // The same scale and offset variables are recomputed as log-magnitude factors here; those
      // values, not the video output ones, go to the trigger and gate configs.
      if (false == m_ToronadoBucketCompensator.LogMag_dBm_Factors(ref scale, ref offset, m_Config.FeGain + m_Config.StartFreqRfFlatGain + m_AmpErrorsRbwGain)) {
        return (SacqReturnCODE.sacqReturnRESOURCE_MISSING);
      }
      m_Config.TriggerConfig.VideoScale = scale;
      m_Config.GateConfig.VideoScale = scale;
      m_Config.TriggerConfig.VideoOffset = offset;
      m_Config.GateConfig.VideoOffset = offset;

      // The overload detector is armed before the sweep; the preselector overload latch is reset
      // only when the preselected route is active and both objects are bound.
      m_OverloadDetector.Arm();
      if (null != this.m_rfpreselInputControl && 
          null != this.m_rfPreselector && 
          m_rfPreselector.RFPreselectorRoute == RFPreselector.RFPreselectorRouteSelectEnum.Preselected) {
        m_rfpreselInputControl.ResetHardwareOverload();
      }

      // The gate is enabled here only when an exact number of gates is not required; otherwise
      // VerifyTrigger drives it with CPU gate triggers.
      if (m_Config.GateConfig.ExactNumberOfGates == false) {
        if (false == m_ToronadoGate.EnableGate(m_Config.GateConfig, abortHandler)) {
          return (SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE);
        }
        return (SacqReturnCODE.sacqReturnOK);
      } else {
        return (SacqReturnCODE.sacqReturnOK);
      }
    }


    /// <summary>
    /// Verify that the Trigger has happened.
    /// </summary>
    public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler) {
      SacqReturnCODE hreturn;

      if (m_Config.GateConfig.ExactNumberOfGates == true || m_Config.ContinuousCapture == true) {
        m_Config.TriggerConfig.DelayTriggerEvents = true;
      } else {
        m_Config.TriggerConfig.DelayTriggerEvents = false;
      }

      hreturn = m_ToronadoTrigger.VerifyTrigger(m_Config.TriggerConfig, abortHandler);

      if (hreturn != SacqReturnCODE.sacqReturnOK) {
        m_Config.TriggerConfig.SignalDelayedTriggerEvents();
        m_Config.TriggerConfig.DelayTriggerEvents = false;
        return (hreturn);
      }
      if (m_Config.ContinuousCapture == true) {
        // Continuous capture also requires the trigger to be confirmed valid.
        hreturn = m_ToronadoTrigger.VerifyTrigValid(abortHandler);
        if (hreturn != SacqReturnCODE.sacqReturnOK) {
          m_Config.TriggerConfig.SignalDelayedTriggerEvents();
          m_Config.TriggerConfig.DelayTriggerEvents = false;
          return (hreturn);
        }
      }

      // For TG with an external trigger or RF preselector step mode, the gate is armed and
      // enabled, then the CPU gate trigger is pulsed 0, 1, 0 to produce one edge.
      if ((m_CaptureConfig.TGState && 
           ((m_Config.GateConfig.TGTriggerType == SourceTriggerSource.External))) || 
                  m_CaptureConfig.RFPreselStepMode) {
        // we need to assert the gate arm
        m_ToronadoGate.ml_GateArmCpuRdy.Set(1);
        m_ToronadoGate.ml_GateTrigEnable.Set(1);
        // assert the gate trigger
        m_ToronadoGate.ml_GateCpuTrig.Set(0);
        m_ToronadoGate.ml_GateCpuTrig.Set(1);  
        m_ToronadoGate.ml_GateCpuTrig.Set(0);  
      }
      else if (true == m_Config.GateConfig.ExactNumberOfGates) {
        // Both trigger output enables are saved and turned off while the CPU gate triggers fill
        // the discarded buckets, then restored.
        bool trigger1Out = (m_ToronadoTriggerOutRouter != null) && m_ToronadoTriggerOutRouter.EnableTrigger1Out;
        bool trigger2Out = (m_ToronadoTriggerOutRouter != null) && m_ToronadoTriggerOutRouter.EnableTrigger2Out;
        if (m_ToronadoTriggerOutRouter != null) {
          m_ToronadoTriggerOutRouter.EnableTrigger1Out = false;
          m_ToronadoTriggerOutRouter.EnableTrigger2Out = false;
        }
        m_ToronadoGate.FillUpDiscardedBucketsWithCPUGateTrigger(m_Config, abortHandler);
        if (m_ToronadoTriggerOutRouter != null) {
          m_ToronadoTriggerOutRouter.EnableTrigger1Out = trigger1Out;
          m_ToronadoTriggerOutRouter.EnableTrigger2Out = trigger2Out;
        }
      }

      m_Config.TriggerConfig.SignalDelayedTriggerEvents();
      m_Config.TriggerConfig.DelayTriggerEvents = false;

      if (m_ToronadoTriggerOutRouter != null) {
        // Measurement start is reported only on the first segment, paired with the end-segment
        // notification in AutoRetrieval.
        if (m_Config.StartSegment) {
          m_ToronadoTriggerOutRouter.MeasuringStarted();
        }
      }

      return (SacqReturnCODE.sacqReturnOK);
    }
    #endregion //Methods From Base Class
    #region Hardware Callback Functions
    /// <summary>
    /// Called by the DMA driver before each gate when the callback was installed. Preselector steps
    /// are added up and pushed only once the sum reaches 27e9 ÷ 2^18 (about 102,997): steps of
    /// 40,000 push 120,000 on the third call, then the sum restarts at 0.
    /// </summary>
    protected void SetupNextGate(AbortHandler abortHandler) {
      if((m_Config.GateConfig.RFPreselStepMode) && (m_Config.PreselectorStepFreq > 0)) {
         m_YTFMinStepSize += m_Config.PreselectorStepFreq;
         if(m_YTFMinStepSize >= (27000000000.0 / Agilent.Physics.BasicMath.MathFunctions.FastPow(2.0, 18))) {
             m_Preselector.RFPreselFreqStep = m_YTFMinStepSize;
             m_YTFMinStepSize = 0.0;
            }
      }

      // The gate is rearmed only for the same modes that installed this callback.
      if (m_Config.GateConfig.SoftwareGateControl || 
          (m_Config.GateConfig.TGState && 
           ((m_Config.GateConfig.TGTriggerType == SourceTriggerSource.External))) || 
                  m_Config.GateConfig.RFPreselStepMode) {
        // perform the CUSTOM mode
        if (m_Config.GateConfig.TGState && (( m_Config.GateConfig.TGTriggerType == SourceTriggerSource.External))) {
          // we want new gate arm to generate new trigger edges since discontinuities at gate boundaries causes chirp
          m_ExtSourceControl.PointTriggerSource();
        }
        else if (m_Config.GateConfig.SoftwareGateControl) {
          // Without external TG, software gate control steps the synthesizer back instead.
          m_Synth.SoftwareGateControlBackupStep();
        }
        // need to tarry for condtion to before asserting the arm
        double tarryDelay;
        // In RF preselector step mode the wait is the holdoff left after gate delay and duration,
        // never negative, plus 10% below 1000 IF bandwidth; otherwise the wait is 7.68 ÷ IfBw, for
        // example 7.68e-6 at an IfBw of 1e6.
        if (m_Config.GateConfig.RFPreselStepMode) {
          tarryDelay =
            (m_Config.GateConfig.GateHoldoff) - m_Config.GateConfig.GateDelay - m_Config.GateConfig.GateDuration;
          if (tarryDelay < 0) {
            tarryDelay = 0;
          }
          if (m_Config.IfBw < 1000) {
            tarryDelay *= 1.1; // add 10% since we bypassed delay in VERIFY_TRIGGER phase due for CPU_GATING
          }
        }
        else {
          tarryDelay = 7.68 / m_Config.IfBw;
        }

        SystemTimer.Tarry(tarryDelay);
        // The gate arm is asserted only after the wait.
        m_ToronadoGate.AssertGateArmSignal(abortHandler);
      }
    }
    #endregion //Hardware Callback Functions
    #region Event handlers

    /// <summary>
    /// Copies overload flags into the result; ADCOverRange is written on every call, while
    /// RFPreselOverloaded is queried and written only when the preselected route is active, and is
    /// otherwise left unchanged.
    /// </summary>
    private void CheckOverloadStatus() {
      m_OverloadDetector.ReportStatus();
      m_Result.ADCOverRange = m_OverloadDetector.Overloaded;

      if (null != m_rfpreselInputControl &&
          null != m_rfPreselector &&
          m_rfPreselector.RFPreselectorRoute == RFPreselector.RFPreselectorRouteSelectEnum.Preselected) {
        m_rfpreselInputControl.QueryRFPreselOverloadStatus();
        m_rfpreselInputControl.ReportRFPreselOverloadStatus();
        m_Result.RFPreselOverloaded = m_rfpreselInputControl.RFPreselectorOverloaded;
      }
    }

    #region Calibration file handlers

    /// <summary>
    /// Stores calibration values by row index; other rows are ignored, and the values take effect
    /// at the next configure.
    /// </summary>
    private void DigitalIfPathDelaysRowChanged(object sender, CalFileChangedEventArgs e) {
      int itemIndex = e.Index;

      switch (itemIndex) {
        case 3: // path delay, video value, not swept
          this.m_DifNarrowBandwidthDelay = e.Value;
          break;

        case 5: // TV Trigger, video value, not swept
          this.m_DifNarrowBandwidthTVTriggerDelay = e.Value;
          break;
      }
    }

    /// <summary>
    /// Only row 3 of the analog video trigger delays is used; it is added as seconds in
    /// LateConfigure.
    /// </summary>
    private void DigitalIfPathVideoTriggerDelaysAnalogRowChanged(object sender, CalFileChangedEventArgs e) {

      if (e.Index == 3) { // Video trigger, video value, not swept
        this.m_DifNarrowBandwidthVideoTriggerDelayAnalog = e.Value;
      }
    }

    /// <summary>
    /// Only row 3 of the digital video trigger delays is used; it is scaled by bucket length over
    /// sample clock rate before use.
    /// </summary>
    private void DigitalIfPathVideoTriggerDelaysDigitalRowChanged(object sender, CalFileChangedEventArgs e) {

      if (e.Index == 3) { // Video trigger, video value, not swept
        this.m_DifNarrowBandwidthVideoTriggerDelayDigital = e.Value;
      }
    }
    #endregion
    #endregion
    #region Data Result method
    /// <summary>
    /// Copies interleaved bucket data into the result signals in two blocks per channel: from the
    /// trigger index to the end of the valid data, then from the buffer start into the rest of the
    /// trace. It returns false when config or result is missing or no channel was copied.
    /// </summary>
    private bool ScaleAndCopy(ArraySegmentEx<int> input) {
      bool success = false;
      if ((null != m_Config) && (null != m_Result)) {
        int index;
        int inputMaxOffset;
        int remainingSamples;
        int samplesAvailable;

        // Continuous capture data starts at the buffer start; otherwise the first sample follows
        // the trigger, and the offset is multiplied by the channel count because the channels are
        // interleaved.
        if (m_Config.ContinuousCapture) {
          index = inputMaxOffset = 0;
        } else {
          index = (int)m_ToronadoTrigger.FirstSampleIndex(m_CaptureConfig, (m_ToronadoDmaDriver.TriggerOffset / m_CaptureConfig.Channels), m_RosenFell_Active);
          inputMaxOffset = (int)(index * m_CaptureConfig.Channels);
        }

        DetectorInfo[] detInfo = m_ToronadoDigitalIf.DetectorInfo;
        {
          int channels = m_ToronadoDigitalIf.ChannelsUsed;

          for (int i = 0; (i < channels); ++i) {
            //
            // Figure out how many time domain points we can fit in our DataBuffers
            //
            remainingSamples = Math.Min((int)m_CaptureConfig.TotalCount - index, (int)(m_CaptureConfig.PreTriggerCount + m_CaptureConfig.PostTriggerCount));
            int avgCntOffset = detInfo[i].avgCntOffset;
            int detectorIndex = detInfo[i].index;

            if ((-1 != detectorIndex) && (6 != detInfo[i].bitfield) && (14 != detInfo[i].bitfield)) { // We don't need the QPD or STF detectors.
              // The over-sweep correction is subtracted and the RBW error added to the front-end
              // gain, as in the interpolating path.
              double magOffsetInDb = m_Config.FeGain + m_AmpErrorsRbwGain - m_AmpErrorsOverSweepComp;
              //
              // At this point, we know, for sure, that there is no missing data.
              //
              samplesAvailable = Math.Min(m_Result.Signals[detectorIndex].Data.Length, remainingSamples);

              // Example: TotalCount 1200, trigger index 300, window 1001 and trace length 1001
              // give 900 points copied from the trigger onward.
              success = m_ToronadoBucketCompensator.ScaleAndCopy(input,
                                                            inputMaxOffset + i,
                                                            samplesAvailable,
                                                            channels,
                                                            m_Result.Signals[detectorIndex],
                                                            0,
                                                            magOffsetInDb,
                                                            m_Config.DetectionModes[detectorIndex],
                                                            m_Config.AverageTypes[detectorIndex],
                                                            avgCntOffset);

              // Continuing the example with 100 discarded and 100 stale, 1200 − 900 − 200 leaves
              // 100 points, within the 101 free, copied from the buffer start to positions 900
              // onward.
              remainingSamples = Math.Max(0, ((int)m_CaptureConfig.TotalCount - samplesAvailable
                                                                              - (int)m_CaptureConfig.DiscardedCount
                                                                              - (int)m_CaptureConfig.StaleDataCount));

              remainingSamples = Math.Min(m_Result.Signals[detectorIndex].Data.Length - samplesAvailable, remainingSamples);

              // Both copies must succeed for the channel to count; a later channel's first copy
              // overwrites the flag.
              success &= m_ToronadoBucketCompensator.ScaleAndCopy(input,
                                                        i,
                                                        remainingSamples,
                                                        channels,
                                                        m_Result.Signals[detectorIndex],
                                                        samplesAvailable,
                                                        magOffsetInDb,
                                                        m_Config.DetectionModes[detectorIndex],
                                                        m_Config.AverageTypes[detectorIndex],
                                                        avgCntOffset);
            }
          }
        }
      }
      return (success);
    }
    #endregion //Data Result method
  }
}
