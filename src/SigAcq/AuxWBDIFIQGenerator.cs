/*
 * Runs IQ captures for EWB requests on the auxiliary wideband digital IF receiver and its digital
 * trigger. Bind and ReBind look up the receiver, the trigger and helper parts by name.
 * EarlyConfigure stores the config and result that later steps read through IQConfig and IQResult.
 * LateConfigure clamps bandwidth and sample time and programs the receiver. SetupTrigger computes
 * the gain compensation and starts the receiver, ArmTrigger and VerifyTrigger drive the trigger,
 * and AutoRetrieval pulls the data. DoneWithHw and PostAcquire then stop the hardware and report
 * overload and dBFS.
 */
using System;
using Agilent.Physics;

namespace HADS.SigAcq
{
  public class AuxWBDIFIQGenerator : SacqIQGenerator
  {
    // Hardware we manage
    protected AuxWBDIFReceiver m_AuxWBDIFReceiver;
    protected AuxWBDIFTrigger m_AuxWBDIFTrigger;
    protected DifCapabilitiesManagerAuxWBDIF m_DifCapabilitiesManager;
    protected HWCapabilitiesContainer m_HWCapabilitiesContainer;

    // Helpful hardware
    protected AifSignalRoute m_AuxWideBandAifSignalRoute;
    protected AuxWBDIFRfFreqRespCompensator m_AuxWBDIFRfFreqRespCompensator;
    protected AuxWBDIFAdcScaleCompensator m_AuxWBDIFAdcScaleCompensator;
    protected OverloadDetector m_OverloadDetector;
    protected AuxWBDIFDBFSDetector m_DBFSDetector;
    protected AuxWBDIFChirpIfFreqRespCompensator m_AuxWBDIFChirpIfFreqRespCompensator;

    // Operational parameters
    protected double m_RxGainCompensation;
    protected T2DigitalIf m_T2DigitalIf;

    private SacqIQConfig m_IQConfig;
    private SacqIQResult m_IQResult;

    #region SacqIQGenerator Members

    public AuxWBDIFIQGenerator()
    {
      // Starts at unity, so AutoRetrieval has a neutral scale if it runs before FinishTriggerSetup
      // computes the real value.
      m_RxGainCompensation = 1.0;
    }

    /// <summary>
    /// Null until a receiver has been found by Bind or ReBind.
    /// </summary>
    public override DeepCaptureInfo CurrentCaptureInfo { get { return m_AuxWBDIFReceiver != null ? m_AuxWBDIFReceiver.CurrentCaptureInfo : null; } }

    public override SacqBaseConfig CurrentConfig { get { return IQConfig; } }

    public override SacqBaseResult CurrentResult { get { return IQResult; } }

    protected virtual SacqIQConfig IQConfig { get { return m_IQConfig; } }

    protected virtual SacqIQResult IQResult { get { return m_IQResult; } }

    public override bool ValidHardware { get { return m_AuxWBDIFReceiver != null && m_AuxWideBandAifSignalRoute != null && m_AuxWBDIFReceiver.ValidHardware; } }

    public override void Bind(HardwareManager hwMgr)
    {
      base.Bind(hwMgr);

      // ReBind fetches the receiver and trigger, and Bind then fetches the rest. Each lookup uses
      // "as", so a missing or mistyped entry leaves the field null instead of throwing; most later
      // methods check for that.
      ReBind(hwMgr);

      m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
      m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerAuxWBDIF") as DifCapabilitiesManagerAuxWBDIF;
      m_AuxWideBandAifSignalRoute = hwMgr.GetHardware("AuxWideBandAifSignalRoute") as AifSignalRoute;
      m_AuxWBDIFChirpIfFreqRespCompensator = hwMgr.GetHardware("AuxWBDIFChirpIfFreqRespCompensator") as AuxWBDIFChirpIfFreqRespCompensator;
      m_AuxWBDIFRfFreqRespCompensator = hwMgr.GetHardware("AuxWBDIFRfFreqRespCompensator") as AuxWBDIFRfFreqRespCompensator;
      m_AuxWBDIFAdcScaleCompensator = hwMgr.GetHardware("AuxWBDIFAdcScaleCompensator") as AuxWBDIFAdcScaleCompensator;
      m_OverloadDetector = hwMgr.GetHardware("AuxWBDIFOverloadDetector") as OverloadDetector;
      m_DBFSDetector = hwMgr.GetHardware("AuxWBDIFDBFSDetector") as AuxWBDIFDBFSDetector;
    }

    public override bool ReBind(HardwareManager hwMgr)
    {
      m_AuxWBDIFReceiver = hwMgr.GetHardware("AuxWBDIFReceiver") as AuxWBDIFReceiver;
      m_AuxWBDIFTrigger = hwMgr.GetHardware("AuxWBDIFTrigger") as AuxWBDIFTrigger;

      return false; // No changes custom HW
    }

    public override void Init()
    {
      // Add all supported acquisition types to the DifCapabilitiesManager
      if (m_AuxWideBandAifSignalRoute is Aif1GHzSignalRoute)
      {
        // Only a 1 GHz route registers a capability, and any other route throws. This line uses
        // m_DifCapabilitiesManager without a null check, so Bind must have found it.
        m_DifCapabilitiesManager.AddSupportedRequest("AuxWBDIF", IFTypes.EWB, DifCapabilitiesManager.BandwidthOptions.B1G, "IQPairs");
      }
      else
      {
        throw new Exception("AuxWBDIFIQGenerator::Init() - Wide band analog IF not currently supported");
      }
    }

    public override bool SupportedAcquisition(SacqBaseConfig config)
    {
      // Because && binds tighter than ||, this accepts IQAcq or ChirpCalAlignmentAcq, each only
      // with the EWB IF type.
      if (config.SacqReqType == SacqReqTypes.IQAcq && config.IFType == IFTypes.EWB || config.SacqReqType == SacqReqTypes.ChirpCalAlignmentAcq && config.IFType == IFTypes.EWB)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
    {
      // These direct casts throw for other types, unlike EarlyConfigure, which catches the cast
      // failure.
      var res = (SacqIQResult)result;
      var iqConfig = (SacqIQConfig)config;

      var chirpConfig = config as SacqChirpCalConfig;
      if (chirpConfig != null)
      {
        // Chirp calibration keeps its aligned bandwidth as given; every other request goes through
        // LimitIFBw.
        res.ActualIFBW = chirpConfig.AlignedIFBW;
      }
      else
      {
        res.ActualIFBW = LimitIFBw(config.IfBw, iqConfig.ExtendIfFlatness);
      }

      res.ActualIFType = IFTypes.EWB;
      res.ActualVideoDecimation = 1;
      // The clamped bandwidth and sample time are written back into the config, so the receiver
      // preview and later setup see the limited values.
      iqConfig.IfBw = res.ActualIFBW;
      iqConfig.SampleTime = LimitSampleTime(iqConfig.SampleTime, iqConfig.ExtendIfFlatness);

      if (m_AuxWBDIFReceiver != null)
      {
        m_AuxWBDIFReceiver.PreviewSetup(iqConfig, res);
      }

      return true;
    }

    public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
    {
      bool success = true;

      // SetConfig and SetResult cast, so a wrong type gives false instead of an exception. If only
      // SetResult fails, the new config is already stored.
      try
      {
        SetConfig(config);
        SetResult(result);
      }
      catch (InvalidCastException)
      {
        success = false;
      }

      return success;
    }

    public override bool LateConfigure(AbortHandler abortHandler)
    {
      if (m_AuxWBDIFReceiver == null)
      {
        return false;
      }

      // SetupReceiver clamps bandwidth and sample time again and then programs the receiver. A
      // false result stops configuration here.
      if (!SetupReceiver(abortHandler))
      {
        return false;
      }

      HadsHardwareSettling.Instance.RBWSettlingTimeSec = 0;

      // Both values come from the rate the receiver settled on. For example, a rate of 1.25e9 with
      // OverSampleRatio 1.25 gives a 0.8 ns period and a 1e9 IF bandwidth.
      IQResult.ActualSamplePeriod = 1.0/m_AuxWBDIFReceiver.GetSampleRate();
      IQResult.ActualIFBW = m_AuxWBDIFReceiver.GetSampleRate()/m_AuxWBDIFReceiver.OverSampleRatio;
      IQResult.ActualIFType = IFTypes.EWB;

      if (IQConfig.TriggerConfig.TriggerType == TriggerSource.SACQ_Immediate)
      {
        var timing = new ToronadoTrigger.TimingConfig();

        var samples = (double)IQConfig.AcquisitionPoints;
        timing.CompLeadDelay = (uint)IQConfig.CompLeadDelayForChirp;
        timing.CompLagDelay = (uint)IQConfig.CompLagDelayForChirp;

        // Points times the sample period gives the capture duration, and multiplying by
        // SampleClockRate turns it into clock ticks; the cast drops any fractional tick before 30
        // is added. Only immediate triggers get this timing.
        timing.SweepLength = (ulong) (samples*IQResult.ActualSamplePeriod*ToronadoDigitalIf.SampleClockRate) + 30u;

        m_AuxWBDIFTrigger.SetupTiming(timing);
      }

      return true;
    }

    public override bool PreAlign(AbortHandler abortHandler)
    {
      //Digitized IF freq response compensator
      if (m_AuxWBDIFChirpIfFreqRespCompensator != null && m_AuxWBDIFChirpIfFreqRespCompensator.CompensationState)
      {
        // The compensator is passed the inverse of the configured SpectralInversion flag.
        m_AuxWBDIFChirpIfFreqRespCompensator.DoFreqRespCompensation(!IQConfig.SpectralInversion);
      }

      m_AuxWBDIFReceiver.SetupFIRFilter();
      m_AuxWBDIFReceiver.ApplyFlatness();

      return true;
    }

    public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
    {
      var rc = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;

      if (IQConfig != null && m_AuxWBDIFTrigger != null && m_AuxWBDIFReceiver != null)
      {
        // This must run before the trigger is programmed, because it writes PairedSync,
        // TriggerMode and ReceiverALevelCompensation into the TriggerConfig that SetupTrigger
        // reads next.
        FinishTriggerSetup(abortHandler);

        // Set up the digital trigger
        if (m_AuxWBDIFTrigger.SetupTrigger(IQConfig.TriggerConfig, abortHandler))
        {
          // Start the receiver so that the tune occurs during settling
          m_AuxWBDIFReceiver.Start(false);

          rc = SacqReturnCODE.sacqReturnOK;
        }
      }

      return rc;
    }

    public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
    {
      // Arm the digital trigger
      if (m_AuxWBDIFTrigger != null && m_AuxWBDIFTrigger.ArmTrigger(IQConfig.TriggerConfig, abortHandler))
      {
        return SacqReturnCODE.sacqReturnOK;
      }

      return SacqReturnCODE.sacqReturnFAILURE;
    }

    public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
    {
      var rc = SacqReturnCODE.sacqReturnACQ_FAILURE;

      if (m_AuxWBDIFTrigger != null)
      {
        // With no trigger the call reports an acquisition failure; otherwise the trigger's own
        // code is returned.
        rc = m_AuxWBDIFTrigger.VerifyTrigger(IQConfig.TriggerConfig, abortHandler);
      }

      return rc;
    }

    public override bool AutoRetrieval(AbortHandler abortHandler)
    {
      bool retVal = true;

      if (IQConfig != null && IQResult != null && m_AuxWBDIFReceiver != null)
      {
        // Get the data
        retVal = m_AuxWBDIFReceiver.GetData(0, IQResult, m_RxGainCompensation, abortHandler);

        // The result records the same compensation that was passed to GetData and that
        // FinishTriggerSetup put into the trigger level.
        IQResult.ReceiverGainCompensation = m_RxGainCompensation;
        // Both trigger times are reset here, so after the subtraction below
        // TriggerInterpTimeInSecs equals minus the compensation samples times the period. For
        // example, 8 samples at 0.8 ns gives -6.4 ns.
        IQResult.TriggerDelayRemainderInSecs = 0;
        IQResult.TriggerInterpTimeInSecs = 0;

        double sampleRate = m_AuxWBDIFReceiver.GetSampleRate();
        double actualSamplePeriod = 1.0 / sampleRate;

        IQResult.ActualSamplePeriod = actualSamplePeriod;
        // The period is read again from the receiver and stored in both the result and its signal,
        // so the two stay consistent.
        IQResult.Signal.SamplePeriod = actualSamplePeriod;

        if (m_AuxWBDIFTrigger != null)
        {
          // All trigger durations are already decimated by the sample rate ratio of the DDC we used. But here we need to compensate for any difference of a different sample rate.
          IQResult.TriggerInterpTimeInSecs -=  ((m_AuxWBDIFTrigger.GetTriggerCompensationInSamples()) * IQResult.ActualSamplePeriod);
        }
      }

      return retVal;
    }

    public override bool DoneWithHw()
    {
      if (m_AuxWBDIFReceiver != null)
      {
        // In deep capture mode the receiver keeps running and the trigger is not shut down.
        // CleanUpAcquisition runs in both cases.
        if (!IQConfig.DeepCapture)
          m_AuxWBDIFReceiver.Stop();

        m_AuxWBDIFReceiver.CleanUpAcquisition();
      }

      if (m_AuxWBDIFTrigger != null && !IQConfig.DeepCapture)
      {
        m_AuxWBDIFTrigger.ShutdownTrigger(IQConfig.TriggerConfig);
      }

      return true;
    }

    public override bool PostAcquire()
    {
      // Report Overloads
      if (m_OverloadDetector != null)
      {
        // The overload flag is the one the receiver set in the result during retrieval.
        m_OverloadDetector.UpdatedStatus = IQResult.ADCOverRange;
        m_OverloadDetector.ReportStatus();
      }

      if (m_DBFSDetector != null)
      {
        IQResult.DBFS = m_DBFSDetector.DBFS;
      }

      return true;
    }

    public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
    {
      // A zero-length request returns without touching the receiver.
      if (settings.Length == 0)
      {
        return;
      }

      m_AuxWBDIFReceiver.ReadData(settings, results);
    }

    protected virtual void SetConfig(SacqBaseConfig configIn)
    {
      // Throws InvalidCastException for other config types, and EarlyConfigure turns that into
      // false.
      m_IQConfig = (SacqIQConfig)configIn;
    }

    protected virtual void SetResult(SacqBaseResult resultIn)
    {
      m_IQResult = (SacqIQResult)resultIn;
    }

    protected virtual bool SetupReceiver(AbortHandler abortHandler)
    {
      bool retVal = false;

      IQConfig.IfBw = LimitIFBw(IQConfig.IfBw, IQConfig.ExtendIfFlatness);
      IQConfig.SampleTime = LimitSampleTime(IQConfig.SampleTime, IQConfig.ExtendIfFlatness);

      if (m_AuxWBDIFReceiver != null)
      {
        // Stays false when there is no receiver, and LateConfigure then fails.
        retVal = m_AuxWBDIFReceiver.SetupReceiver(IQConfig);
      }

      return retVal;
    }

    /// <summary>
    /// Computes the gain compensation and normalizes the trigger settings for SetupTrigger.
    /// </summary>
    protected virtual void FinishTriggerSetup(AbortHandler abortHandler)
    {
      // Compute the overall receiver gain compensation
      m_RxGainCompensation = ComputeReceiverGainCompensation(IQConfig);

      // Fix up local paired triggers
      TriggerSource srcType = IQConfig.TriggerConfig.TriggerType;
      if (srcType == TriggerSource.LocalPairedSth1 || srcType == TriggerSource.RemotePairedSth1)
      {
        // For paired sources, the frame sync speed selects a replacement source in srcType. SLOW
        // ORs the RemoteFpgaMaskBase flag onto ARB_0, and any mode not listed keeps the requested
        // source.
        switch (IQConfig.TriggerConfig.FrameSyncMode)
        {
          case PeriodTrigSyncSource.SACQ_SENT_SPEED_FAST:
            {
              srcType = TriggerSource.SACQ_Line;
              break;
            }
          case PeriodTrigSyncSource.SACQ_SENT_SPEED_FASTEST:
            {
              srcType = TriggerSource.SACQ_Frame;
              break;
            }
          case PeriodTrigSyncSource.SACQ_SENT_SPEED_NORMAL:
            {
              srcType = TriggerSource.SACQ_ARB_0;
              break;
            }
          case PeriodTrigSyncSource.SACQ_SENT_SPEED_SLOW:
            {
              srcType = TriggerSource.RemoteFpgaMaskBase |  TriggerSource.SACQ_ARB_0;
              break;
            }
          case PeriodTrigSyncSource.SACQ_SENT_SPEED_SLOWEST:
            {
              srcType = TriggerSource.SACQ_ARB_1;
              break;
            }
          case PeriodTrigSyncSource.SACQ_SENT_PERIOD_FROM_RECEIVER:
            {
              srcType = TriggerSource.SACQ_Immediate;
              break;
            }
        }
      }

      // Paired sync is turned off and rising edge is forced for every acquisition, whatever the
      // request asked for.
      IQConfig.TriggerConfig.PairedSync = false;
      IQConfig.TriggerConfig.TriggerMode = TriggerModeEnum.SACQ_RISING_EDGE;

      IQConfig.TriggerConfig.ReceiverALevelCompensation = m_RxGainCompensation;
    }

    protected virtual double LimitIFBw(double bw, bool extendFlatness)
    {
      DifCapabilitiesContainer container = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.EWB));

      // Limit the IF BW
      if (container.MaxIFBw < 140.0e+06 && container.MaxIFBw < bw)
      {
        // Clamping happens only when the hardware maximum is below 140 MHz. A 100 MHz maximum
        // turns a 160 MHz request into 100 MHz, while a 160 MHz maximum never clamps, even for a
        // 200 MHz request.
        bw = container.MaxIFBw;
      }

      return bw;
    }

    protected virtual double LimitSampleTime(double st, bool extendFlatness)
    {
      // Falls back to 1.25 when no receiver is bound.
      double oversampleRatio = 1.25;
      if (m_AuxWBDIFReceiver != null)
        oversampleRatio = m_AuxWBDIFReceiver.OverSampleRatio;

      DifCapabilitiesContainer container = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.EWB, extendFlatness));

      double lowBand = 140.0e+06 * oversampleRatio;
      double minSampleTime = 1.0/container.MaxSampleRate;
      // With ratio 1.25, lowBand is 175 MS/s. Below that, a too-short sample time is raised: a 100
      // MS/s maximum gives a 10 ns minimum, so a 5 ns request becomes 10 ns.
      if (container.MaxSampleRate < lowBand && st < minSampleTime)
      {
        st = minSampleTime;
      }

      return st;
    }

    private double ComputeReceiverGainCompensation(SacqIQConfig config)
    {
      // Get MCAL gain compensation
      double scale = 0.1;

      // Falls back to 0.1 when no ADC scale compensator is bound.
      if (m_AuxWBDIFAdcScaleCompensator != null)
        scale = m_AuxWBDIFAdcScaleCompensator.Scale;

      // Compute a gain for the difference from the achieved front end gain
      // Video flatness shift from correction to NFC flatness
      double feGainCompValue = -(config.FeGain);

      // The dB offset is the negated front-end gain plus the receiver's flatness shift, and it is
      // converted to a linear factor below. For example, scale 0.1, FeGain 20 and shift 0 give 0.1
      // × 10^(-20/20) = 0.01.
      feGainCompValue += m_AuxWBDIFReceiver.FlatnessVideoShift;

      // Apply the front end gain compensation
      scale = scale*Math.Pow(10, feGainCompValue/20);

      // Error checking - never set to zero
      if (scale == 0)
      {
        // A zero result is replaced with 1, so the data and trigger level are never scaled by
        // zero.
        scale = 1;
      }

      return scale;
    }
    #endregion
  }
}
