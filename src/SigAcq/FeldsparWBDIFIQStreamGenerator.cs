/*
 * Records an IQ stream from the receiver's INTERNAL1 IF path into a storage array while a fast I/O
 * control sends it on, then reads captured samples back and scales them into the caller's buffer.
 * Bind finds the optional storage and I/O hardware, and SetConfig/SetResult hold the stream config
 * that SetupReceiver, FinishTriggerSetup and ArmTrigger read. ArmTrigger starts recording, sending
 * and an optional overload polling timer before it arms the receiver. VerifyNextTrigger re-arms on
 * each later loop until the measurement leaves idle. StopRecording, reached from VerifyNextTrigger
 * or DoneWithHw, halts both devices and fills the capture info that CurrentCaptureInfo exposes.
 */
using System;
using System.Threading;

using Agilent.CommonBaseband.HWControl;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Logging;
using Agilent.Physics.Trace;
using Agilent.SAPhysics;

using ReceiverApi.API;
using System.Linq;


namespace HADS.SigAcq
{
  public class FeldsparWBDIFIQStreamGenerator : FeldsparWBDIFIQGenerator
  {
    #region Private Members
    private SacqIQStreamConfig m_IQStreamConfig; 
    private SacqIQStreamResult m_IQStreamResult;
    /// <summary>
    /// Created in ArmTrigger only when the polling rate is nonzero, and disposed and nulled in
    /// DoneWithHw.
    /// </summary>
    private Timer m_overloadStatusTimer;
    private ConduantStorageArray m_StorageArray;
    private FastIoControl m_FastIoControl;
    /// <summary>
    /// Made once here, refilled by each StopRecording and handed out by CurrentCaptureInfo.
    /// </summary>
    private DeepCaptureInfo m_CaptureInfo;
    #endregion

    #region Constructors
    public FeldsparWBDIFIQStreamGenerator()
    {
      m_overloadStatusTimer = null;
      m_CaptureInfo = new DeepCaptureInfo();
    }
    #endregion

    #region Overriding LogicalMeasHW
    public override void Bind(HardwareManager hwMgr)
    {
      base.Bind(hwMgr);

      // The as-casts give null when the hardware is absent or of another type, which is why every
      // use below except ReadData checks for null first.
      m_StorageArray = hwMgr.GetHardware(typeof(ConduantStorageArray).Name) as ConduantStorageArray;
      m_FastIoControl = hwMgr.GetHardware(typeof(FastIoControl).Name) as FastIoControl;
    }

    public override void Init()
   {
      this.m_DifCapabilitiesManager.AddSupportedRequest("WBDIF",
        IFTypes.INTERNAL1,
        DifCapabilitiesManager.BandwidthOptions.B140,
        "IQPairsStream");
    }
    #endregion

    #region Overriding DataAcquisitionBaseHW
    public override bool SupportedAcquisition(SacqBaseConfig config)
    {
      return (config.SacqReqType == SacqReqTypes.IQStreamAcq) && (config.IFType == IFTypes.INTERNAL1);
    }
    
    public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
    {
      return base.EarlyConfigure(config, result);
    }

    public override SacqReturnCODE ArmTrigger(Agilent.Physics.AbortHandler abortHandler)
    {
      // A rate of 0 turns overload polling off. Otherwise, overloads latched before this point are
      // cleared first so the first poll reports only new ones.
      if (m_IQStreamConfig.OverloadStatusPollingRate != 0)
      {
        // Check for overloads on external channel which is #1
        m_FeldsparWBDIFReceiver.CheckAndClearOverloads(1);

        // The rate is scaled by 1000 into the timer's millisecond period, so 0.5 polls every 500
        // ms. A due time of 0 runs the first check at once.
        m_overloadStatusTimer = new Timer(new TimerCallback(CheckForOverload),  this,  0, (int)(m_IQStreamConfig.OverloadStatusPollingRate * 1000));
      }

      if (m_StorageArray != null)
      {
        // Recording starts before sending and before the receiver is armed.
        m_StorageArray.StartRecording();
      }

      if (m_FastIoControl != null && m_StorageArray != null)
      {
        // The stream length is scaled by 8 for the third argument, so a StreamLength of 1000
        // passes 8000.
        m_FastIoControl.StartSending(m_StorageArray.PhysicalRecorderAddress, m_StorageArray.PhysicalRecorderSize, (uint)((int)m_IQStreamConfig.StreamLength * 8));
      }
      
      //Call the Arm Trigger
      m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.TriggerArm(2);

      return base.ArmTrigger(abortHandler);
    }

    public override SacqReturnCODE VerifyNextTrigger(Agilent.Physics.AbortHandler abortHandler, int LoopCount)
    {
      SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;

      if (LoopCount == 0)
      {
        // The first loop uses the base trigger check. Later loops poll the FPGA status instead.
        returnCode = base.VerifyTrigger(abortHandler);
      }
      else
      {
        // Any meas0 state other than 'idle (3)' ends the acquisition
        m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.Status.Read();
        // Read() refreshes the status first, so Meas0State reflects the current hardware state
        // rather than a stale one.
        if (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RxFpga.Status.Meas0State != 3)
        {
          returnCode = SacqReturnCODE.sacqReturnACQ_ALREADYDONE;
          StopRecording();
        }
        else
        {
          // While idle, the receiver is re-armed so the next repetitive trigger can fire.
          m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.TriggerArm(2);
          returnCode = SacqReturnCODE.sacqReturnOK;
        }
      }

      return returnCode;
    }

    public override bool AutoRetrieval(Agilent.Physics.AbortHandler abortHandler)
    {
      return true;
    }

    public override bool DoneWithHw()
    {
      StopRecording();

      if (m_overloadStatusTimer != null)
      {
        var cleanup = new AutoResetEvent(false);
        m_overloadStatusTimer.Dispose(cleanup);
        // Dispose(WaitHandle) signals only after any running CheckForOverload callback ends.
        // Waiting keeps the callback from touching the receiver after DoneWithHw returns.
        cleanup.WaitOne();
        m_overloadStatusTimer = null;
      }

      base.DoneWithHw();

      return true;
    }

    #endregion

    public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
    {
      bool overrange = false;

      ReceiverChannel.DataSizes dataSize = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[settings.Channel].DataSampleSize;

      // A zero length returns before any buffer is taken and leaves results unchanged.
      if (settings.Length == 0)
        return;

      // Two ints are taken per requested sample, so a length of 1000 reads 2000 ints.
      ArraySegmentEx<int> intData = MemoryManager.GetSegmentInt((int)settings.Length * 2);
      var rawData = new ArraySegment<Int32>(intData.InnerArray(), intData.InnerLowerBound, intData.Count);

      m_StorageArray.ReadCapture(settings, results, intData);

      // Types must match exactly, so a subclass of one of these four buffer types falls through to
      // the trace.
      if (settings.OutputBuffer.GetType().Equals(typeof(double[])))
      {
        var data = new ArraySegment<Double>((double[])settings.OutputBuffer);

        ReceiverChannel.ScaleData(rawData, data, ReceiverChannel.DataTypes.InShort, dataSize, settings.GainCompensation, ref overrange);
      }
      else if (settings.OutputBuffer.GetType().Equals(typeof(float[])))
      {
        var data = new ArraySegment<float>((float[])settings.OutputBuffer);

        ReceiverChannel.ScaleData(rawData, data, ReceiverChannel.DataTypes.InShort, dataSize, settings.GainCompensation, ref overrange);
      }
      else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<double>)))
      {
        var outputData = (ArraySegmentEx<double>)settings.OutputBuffer;
        var data = new ArraySegment<double>(outputData.InnerArray(), outputData.InnerLowerBound, outputData.Count);

        ReceiverChannel.ScaleData(rawData, data, ReceiverChannel.DataTypes.InShort, dataSize, settings.GainCompensation, ref overrange);
      }
      else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<float>)))
      {
        var outputData = (ArraySegmentEx<float>)settings.OutputBuffer;
        var data = new ArraySegment<float>(outputData.InnerArray(), outputData.InnerLowerBound, outputData.Count);

        ReceiverChannel.ScaleData(rawData, data, ReceiverChannel.DataTypes.InShort, dataSize, settings.GainCompensation, ref overrange);
      }
      else
      {
        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "FeldsparWBDIFReceiver::ReadData() - Output buffer data type is not supported");
      }

      // These fields are set for every nonzero length, including when no branch above scaled any
      // data.
      results.SamplesRead = settings.Length;
      results.OverRange = overrange;
    }

    protected override void SetConfig(SacqBaseConfig configIn)
    {
      // The cast throws if the config is not an IQ stream config. SupportedAcquisition screens for
      // IQStreamAcq before this is reached.
      m_IQStreamConfig = (SacqIQStreamConfig)configIn;
    }

    protected override void SetResult(SacqBaseResult resultIn)
    {
      m_IQStreamResult = (SacqIQStreamResult)resultIn;
    }

    protected override bool SetupReceiver(AbortHandler abortHandler)
    {
      if (m_StorageArray != null)
      {
        m_StorageArray.Setup(abortHandler);
      }

      return m_FeldsparWBDIFReceiver.SetupReceiver(m_IQStreamConfig);
    }

    protected override void FinishTriggerSetup(AbortHandler abortHandler)
    {
      base.FinishTriggerSetup(abortHandler);

      // IQStream requires Free Run to be false on each channel.
      m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[ReceiverChannel.RF].SyncFreeRun = false;
      m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[ReceiverChannel.IF].SyncFreeRun = false;
      
      // A stream length of 0 puts the RF channel in continuous mode instead of a fixed length.
      if (m_IQStreamConfig.StreamLength == 0)
        m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[ReceiverChannel.RF].ContinuousMode = true;

      // The IQ Stream Generator does not trigger on a real trigger. Rather to pull the data it triggers on the PMAP meas trigger.
      m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[ReceiverChannel.IF].TriggerMode = ReceiverChannel.TriggerModes.Repetitive;
      m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[ReceiverChannel.IF].TriggerArmRequired = true;
      m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[ReceiverChannel.IF].TriggerSource = ReceiverChannel.TriggerSources.FreeRun; 
      // The period is the update rate times the IF sample rate, truncated to int. For example,
      // 0.001 × 200000000 gives 200000.
      m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[ReceiverChannel.IF].TriggerPeriod = (int)(m_IQStreamConfig.UpdateRate * m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[ReceiverChannel.IF].SampleRate);
      
      IQConfig.TriggerConfig.SyncScope = SacqTriggerConfig.SyncScopeType.Local;
      IQConfig.TriggerConfig.ForceTriggerArm = true;
    }

    #region Private Member Functions
    protected void CheckForOverload(Object state)
    {
        // Runs on a thread-pool thread from the timer and passes the cleared overload flag to the
        // detector.
        m_OverloadDetector.ReportAdcOverloadStatus(m_FeldsparWBDIFReceiver.CheckAndClearOverloads(1));
    }

    protected void StopRecording()
    {
      if (m_FastIoControl != null)
      {
        // Sending is stopped before recording. This method can run from both VerifyNextTrigger and
        // DoneWithHw in one acquisition.
        m_FastIoControl.StopSending();
      }

      if (m_StorageArray != null)
      {
        m_StorageArray.StopRecording();
      }

      m_CaptureInfo.ActiveChannels = 1;  //We always pull data from Channel 0
      // Read after StopRecording, so the size is that of the finished recording. The size is 0
      // when no storage array was bound.
      m_CaptureInfo.CaptureSize[0] = m_StorageArray != null ? (int)m_StorageArray.RecordSize : 0;
      m_CaptureInfo.IFType = IFTypes.INTERNAL1;
      m_CaptureInfo.ReceiverGainCompensation = base.m_RxGainCompensation;
      m_CaptureInfo.InternalCapture = false;
    }
    #endregion

    #region Private Properties
    public override DeepCaptureInfo CurrentCaptureInfo
    {
      get { return m_CaptureInfo; }
    }
    protected override SacqIQConfig IQConfig
    {
      get { return m_IQStreamConfig; }
    }
    protected override SacqIQResult IQResult
    {
      get { return m_IQStreamResult; }
    }
    #endregion
  }
}
