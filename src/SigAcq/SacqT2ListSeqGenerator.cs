/*
 * Runs a list-sequence acquisition on the T2 receiver. Bind looks up hardware by name and Init
 * registers the DIF bandwidths allowed by the installed options. PreviewSetupData and
 * EarlyConfigure predict and allocate results. LateConfigure programs the receiver through
 * SetupReceiver. ArmTrigger starts the control stream and an overlapped power-data read.
 * VerifyTrigger follows the hardware step counter and fires the config's callbacks. AutoRetrieval
 * turns raw power data into dB results, and DoneWithHw tears everything down. ComputeIFType sets
 * m_MaxIFBW and m_MaxSampleRate, which PreviewIfBandwidth and ComputeSampleRate clamp against, so
 * it must run before them.
 */
using System;
using System.Linq;
using System.Threading;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics;
using Agilent.Common.HSSignal;
using Agilent.Physics.AlignData;
using Agilent.Physics.NativeWrapper;
using HADS.Registers;
using Agilent.CommonBaseband.HWControl;
using System.Numerics;

namespace HADS.SigAcq
{
  /// <summary>
  /// List-sequence generator for the T2 receiver path, built on SacqListSeqGenerator and driven
  /// through its overridden configure, trigger and retrieval steps.
  /// </summary>
  public class SacqT2ListSeqGenerator : SacqListSeqGenerator
  {
    #region [Internal Constants]

    /// <summary>
    /// In auto video-decimation mode, a flattop IFBW at or below this value (3 MHz) selects
    /// decimation 2; anything else selects 1.
    /// </summary>
    protected const double sm_videoDecBWLimit = 3.0e6;
    /// <summary>
    /// Ratio between sample rate and IFBW. ComputeSampleRate multiplies IFBW by it (8 MHz gives 10
    /// MHz), and PreviewIfBandwidth divides a sample rate by it (10 MHz gives 8 MHz).
    /// </summary>
    protected const double sm_OverSampleRatio = 1.25;
    protected const double sm_MediumBandIFBWThesholdInHz = 1.0e7;
    protected const double sm_MediumBandSampleRateInHz = 1.5e7;

    protected const double sm_WideBandIFBWInHz = 2.5e7;
    protected const double sm_WideBandSampleRateInHz = 4.5e7;

    /// <summary>
    /// Per-option IFBW ceilings returned by MaximumSupportedIFBW. The DIF10 value is also the
    /// threshold ComputeIFType uses to promote to DigitalIFMB, and the DIF40 value becomes the
    /// receiver's flat bandwidth in Init.
    /// </summary>
    protected const double sm_MaxIFBW_DIF10 = 1e7;
    protected const double sm_MaxIFBW_DIF25 = 2.5e7;
    protected const double sm_MaxIFBW_DIF40 = 4e7;
    
    /// <summary>
    /// Each sample-rate ceiling equals the matching IFBW ceiling times sm_OverSampleRatio: 1e7 ×
    /// 1.25 = 1.25e7, 2.5e7 × 1.25 = 3.125e7 and 4e7 × 1.25 = 5e7.
    /// </summary>
    protected const double sm_MaxSampleRate_DIF10 = 1.25e7;
    protected const double sm_MaxSampleRate_DIF25 = 3.125e7;
    protected const double sm_MaxSampleRate_DIF40 = 5.0e7;

    /// <summary>
    /// This value is used as the factor 10 in the 10·log10 power-to-dB conversions in LateConfigure
    /// and AutoRetrieval, and as a +10 dB term in AutoRetrieval.
    /// </summary>
    protected const double sm_MinSampleRate = 10.0;


    /// <summary>
    /// Receiver channel indices. Channel 0 carries the power-accumulation data and the trigger
    /// setup; channel 1 is the IQ channel queried for trigger adjustments. Both get the same IF
    /// center frequency in SetupReceiver.
    /// </summary>
    protected const int powAccChannel = 0;
    protected const int iqChannel = 1;
    #endregion

    #region Latches

    /// <summary>
    /// Latches bound in Bind. SetupReceiver refuses to run unless the select latches it uses are
    /// non-null and Bound.
    /// </summary>
    public Latch ml_CaptureMemorySelect;
    public Latch ml_CaptureMemoryReset;
    public Latch ml_DifSourceSelect;
    public Latch ml_AdcSelect;
    #endregion

    #region [Internal Tools]

    protected T2Receiver m_T2Receiver;
    protected ListSeqTrigger m_ListSeqTrigger;
    protected ToronadoGate m_ToronadoGate;
    protected SAAifSignalRoute m_AifSignalRoute;
    protected IfBwSwitchingGain m_IfBwAlignment;
    protected ToronadoDigitalIf m_DigitalIf;
    protected ToronadoDmaDriver m_DmaDriver;
    protected AdcDither m_AdcDither;
    protected ReceiverFractionalTrigger m_T2FractionalTrigger;
    protected OverloadDetector m_OverloadDetector;

    protected DigitalBusOut m_DigitalBusOut;
    protected HWCapabilitiesContainer m_HWCapabilitiesContainer;
    protected FeldsparIfFreqRespCompensator m_DIF25FreqRespCompensator;
    protected FeldsparIfFreqRespCompensator m_DIF40FreqRespCompensator;
    protected FeldsparWBDIFRfFreqRespCompensator m_RfFreqRespCompensator;
    protected FeldsparFlatnessSetCompensator m_FlatnessSetCompensator;
    protected DifCapabilitiesManager m_DifCapabilitiesManager;
    protected ToronadoIfBwTables m_IfBwInfoTable;
    #endregion


    #region [Internal Data]

    protected SacqReceiverConfig m_ReceiverConfig;

    protected SacqListSeqConfig m_Config;
    protected SacqListSeqResult m_Result;
    protected ReceiverInputFilter inputFilter;

    /// <summary>
    /// Overlap descriptors created in Init. The control-stream one is used by ArmTrigger and
    /// DoneWithHw; the power-data one by ReadOverlapPowerData, AutoRetrieval and DoneWithHw.
    /// </summary>
    protected HwMgr.OverlapInfo<int> m_ControlStreamDma;
    protected HwMgr.OverlapInfo<int> m_PowerDataDma;

    /// <summary>
    /// Raw power-accumulation buffer holding two ints per accumulated point, sized from
    /// m_powerAccumulationCount when the read is posted.
    /// </summary>
    protected int[] m_rawPowerData;
    /// <summary>
    /// Total of PwrAccBlockSize over every power accumulation of every acquisition, computed in
    /// ArmTrigger. Zero means no power read is posted and AutoRetrieval skips the power conversion.
    /// </summary>
    protected int m_powerAccumulationCount;

    #endregion

    /// <summary>
    /// Gain term reset to 0 in LateConfigure and passed into the receiver setup. PreviewSetupData
    /// also adds it to the front-end gain point.
    /// </summary>
    protected double m_AmpErrorsIfbwGain;
    /// <summary>
    /// Linear gain compensation, one entry per acquisition. It is allocated in LateConfigure before
    /// the receiver's SetupReceiver receives it, and read afterwards by FillAcqResult and
    /// AutoRetrieval.
    /// </summary>
    protected double[] m_RxGainCompensation;
    /// <summary>
    /// dB form of m_RxGainCompensation, 10·log10(g²). For example, a gain of 2 gives about 6.02 dB.
    /// </summary>
    protected double[] m_RxGainCompensationInDB;
    /// <summary>
    /// Per-acquisition trigger adjustment in seconds, set in VerifyTrigger to the maximum
    /// adjustment the receiver reports for that acquisition's capture.
    /// </summary>
    protected double[] m_TriggerAdjustment;

    protected DifCapabilitiesManager.BandwidthOptions m_BandwidthOption;
    /// <summary>
    /// Limits derived from hardware capabilities for the current IF type, written only by
    /// ComputeIFType. They are 0 when no capability entry is found.
    /// </summary>
    protected double m_MaxIFBW;
    protected double m_MaxSampleRate;

    /// <summary>
    /// Callbacks copied from the config in EarlyConfigure. The config must supply them, because
    /// ArmTrigger and VerifyTrigger invoke them directly.
    /// </summary>
    protected DataAvailableDelegate m_DataAvailableDelegate;
    protected AcquisitionCompleteDelegate m_AcquisitionCompleteDelegate;
    protected EventHandler m_SequencePreparedDelegate;
    /// <summary>
    /// Queried in AutoRetrieval: unless "NOISE" is selected, each power accumulation's scale factor
    /// is corrected for its input attenuation.
    /// </summary>
    public SourceSelectSpectrum m_SourceSelectSpectrum = new SourceSelectSpectrum();

    /// <summary>
    /// Starts at B10 and is raised by Init to the widest option that is installed.
    /// </summary>
    public DifCapabilitiesManager.BandwidthOptions BandwidthOption
    {
      get { return m_BandwidthOption; }
      set { m_BandwidthOption = value; }
    }

    /// <summary>
    /// Maps the bandwidth option to its sample-rate ceiling. Any option other than the three listed
    /// yields 0.
    /// </summary>
    public double MaximumSupportedSampleRate
    {
      get
      {
        double retVal = 0;

        switch (BandwidthOption)
        {
          case DifCapabilitiesManager.BandwidthOptions.B10:
            retVal = sm_MaxSampleRate_DIF10;
            break;
          case DifCapabilitiesManager.BandwidthOptions.B25:
            retVal = sm_MaxSampleRate_DIF25;
            break;
          case DifCapabilitiesManager.BandwidthOptions.B40:
            retVal = sm_MaxSampleRate_DIF40;
            break;
        }

        return retVal;
      }
    }

    /// <summary>
    /// Maps the bandwidth option to its IFBW ceiling. Any option other than the three listed yields
    /// 0.
    /// </summary>
    public double MaximumSupportedIFBW
    {
      get
      {
        double retVal = 0;

        switch (BandwidthOption)
        {
          case DifCapabilitiesManager.BandwidthOptions.B10:
            retVal = sm_MaxIFBW_DIF10;
            break;
          case DifCapabilitiesManager.BandwidthOptions.B25:
            retVal = sm_MaxIFBW_DIF25;
            break;
          case DifCapabilitiesManager.BandwidthOptions.B40:
            retVal = sm_MaxIFBW_DIF40;
            break;
        }

        return retVal;
      }
    }

    #region Constructor
    /// <summary>
    /// Hardware references stay null until Bind. The receiver config and IFBW table are created
    /// here so preview calls can use the table before any hardware is bound.
    /// </summary>
    public SacqT2ListSeqGenerator()
    {
      m_T2Receiver = null;
      m_ToronadoGate = null;
      
      m_Config = null;
      m_Result = null;

      m_BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B10;
      m_ReceiverConfig = new SacqReceiverConfig();
      m_IfBwInfoTable = new ToronadoIfBwTables();
    }

    #endregion

    #region Hardware Setup

    /// <summary>
    /// Depends only on the list-sequence trigger being present and reporting valid hardware.
    /// </summary>
    public override bool ValidHardware
    {
      get { return m_ListSeqTrigger != null && m_ListSeqTrigger.ValidHardware; }
    }

    /// <summary>
    /// Every lookup uses 'as', so a missing or differently typed entry leaves its field null. Later
    /// code null-checks several of these, for example the DMA driver, the compensators and the
    /// overload detector.
    /// </summary>
    public override void Bind(HardwareManager hwMgr)
    {
      base.Bind(hwMgr);

      m_T2Receiver = hwMgr.GetHardware("T2Receiver") as T2Receiver;
      m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
      m_ListSeqTrigger = hwMgr.GetHardware("ListSeqTrigger") as ListSeqTrigger;
      m_ToronadoGate = hwMgr.GetHardware("ToronadoGate") as ToronadoGate;
      m_IfBwAlignment = hwMgr.GetHardware("IfBwSwitchingGain") as IfBwSwitchingGain;

      m_DigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
      m_DmaDriver = hwMgr.GetHardware("ToronadoDmaDriver") as ToronadoDmaDriver;
      m_T2FractionalTrigger = hwMgr.GetHardware("T2FractionalTrigger") as ReceiverFractionalTrigger;
      m_AdcDither = hwMgr.GetHardware("AdcDither") as AdcDither;
      m_OverloadDetector = hwMgr.GetHardware("T2IQOverloadDetector") as OverloadDetector;
      m_DigitalBusOut = hwMgr.GetHardware("DigitalBusOut") as DigitalBusOut;
      m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

      m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerT2") as DifCapabilitiesManager;
      m_DIF25FreqRespCompensator = hwMgr.GetHardware("FeldsparT2DIF25FreqRespCompensator") as FeldsparIfFreqRespCompensator;
      m_DIF40FreqRespCompensator = hwMgr.GetHardware("FeldsparT2DIF40FreqRespCompensator") as FeldsparIfFreqRespCompensator;
      m_RfFreqRespCompensator = hwMgr.GetHardware("FeldsparT2RfFreqRespCompensator") as FeldsparWBDIFRfFreqRespCompensator;
      m_FlatnessSetCompensator = hwMgr.GetHardware("FeldsparT2FlatnessSetCompensator") as FeldsparFlatnessSetCompensator;
      m_BusCtrl = hwMgr.GetHardware("ILBControl") as ILBControl;

      ml_CaptureMemorySelect.Bind(hwMgr);
      ml_CaptureMemoryReset.Bind(hwMgr);
      ml_DifSourceSelect.Bind(hwMgr);
      ml_AdcSelect.Bind(hwMgr);
    }

    /// <summary>
    /// Each detected option overwrites BandwidthOption, so the widest wins. With B25 and DP2
    /// installed, the option ends as B40, DigitalIFMB and DigitalIF are registered as DIF25, and
    /// DigitalIFWB as DIF40. With no options, only DIF10 is registered, for DigitalIFNB and
    /// DigitalIF.
    /// </summary>
    public override void Init()
    {
      var model = PathModelOptions.Instance;
      
      if (m_DifCapabilitiesManager != null)
      {
        var option25MHz = false;
        var option40MHz = false;

        if (model != null)
        {
          option25MHz = model.IsOption("B25") || model.IsOption("S40");
          option40MHz = model.IsOption("B40") || model.IsOption("DP2");
        }
             
        BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B10;
        m_DifCapabilitiesManager.AddSupportedRequest("DIF10", IFTypes.DigitalIFNB, BandwidthOption, "ListSequence");

        if (option25MHz)
        {
          BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B25;
          m_DifCapabilitiesManager.AddSupportedRequest("DIF25", IFTypes.DigitalIFMB, BandwidthOption, "ListSequence");
          m_DifCapabilitiesManager.AddSupportedRequest("DIF25", IFTypes.DigitalIF, BandwidthOption, "ListSequence");
        }
        else
        {
          m_DifCapabilitiesManager.AddSupportedRequest("DIF10", IFTypes.DigitalIF, BandwidthOption, "ListSequence");
        }

        if (option40MHz)
        {
          BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B40;
          m_DifCapabilitiesManager.AddSupportedRequest("DIF40", IFTypes.DigitalIFWB, BandwidthOption, "ListSequence");
        }
      }
      
      // The flat bandwidth is set to the 40 MHz ceiling whatever option is installed. The overlap
      // descriptors are created here, so Init must precede ArmTrigger, AutoRetrieval and
      // DoneWithHw.
      m_T2Receiver.ReceiverApi.FlatBandwidth = sm_MaxIFBW_DIF40;
      m_ControlStreamDma = new HwMgr.OverlapInfo<int>();
      m_PowerDataDma = new HwMgr.OverlapInfo<int>();
    }

    #endregion

    #region General API routines

    public override SacqBaseConfig CurrentConfig
    {
      get { return m_Config as SacqBaseConfig; }
    }

    public override SacqBaseResult CurrentResult
    {
      get { return m_Result as SacqBaseResult; }
    }

    /// <summary>
    /// Accepts list-sequence requests on any IF type except RF and Synthetic.
    /// </summary>
    public override bool SupportedAcquisition(SacqBaseConfig config)
    {
      if (config.SacqReqType == SacqReqTypes.ListSeqAcq &&
        config.IFType != IFTypes.RF && config.IFType != IFTypes.Synthetic)
      {
        return true;
      }
      return false;
    }

    #endregion

    /// <summary>
    /// Returns 1 for every config; the config is not read.
    /// </summary>
    protected int ComputeDecimationRate(SacqListSeqConfig config)
    {
      return 1;
    }

    #region Routines used in PreviewSetupData section

    /// <summary>
    /// Fills predicted IFBW, sample period and gain compensation for each acquisition and power
    /// accumulation without arming anything. It does call ComputeIFType, which updates the shared
    /// limits. Any exception, such as a config or result of the wrong type, makes it return false.
    /// </summary>
    public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
    {
      var retVal = true;

      try
      {
        var listSeqConfig = (SacqListSeqConfig)config;
        var listSeqResult = (SacqListSeqResult)result;

        listSeqResult.ActualIFType = ComputeIFType(listSeqConfig);

        // Counts are the smaller of the declared number and the array length, so a NumAcquisitions
        // larger than the array never indexes past it.
        var numAcqs = Math.Min(listSeqConfig.NumAcquisitions, listSeqConfig.Acquisitions.Length);
        if (listSeqResult.Acquisitions == null || listSeqResult.Acquisitions.Length != numAcqs)
        {
          listSeqResult.Acquisitions = new SacqListSeqAcqResult[numAcqs];
        }

        for (int acqIndex = 0; acqIndex < numAcqs; acqIndex++)
        {
          // Each entry is replaced by a new result object on every call.
          listSeqResult.Acquisitions[acqIndex] = new SacqListSeqAcqResult();
          var cfgAcq = listSeqConfig.Acquisitions[acqIndex];
          var resAcq = listSeqResult.Acquisitions[acqIndex];

          var numPwrAccs = Math.Min(cfgAcq.NumPowerAccumulations, cfgAcq.PowerAccumulations.Length);
          if (resAcq.PwrAccResults == null || resAcq.PwrAccResults.Length != numPwrAccs)
          {
            resAcq.PwrAccResults = new SacqListSeqPwrAccResult[numPwrAccs];
          }

          // Written to the shared result on each pass; the value depends only on the config.
          result.ActualVideoDecimation = LimitVideoDecimation(config);
          // With IFBW and SampleRate both 0, the sample time is +infinity, and PreviewIfBandwidth
          // then returns 1/(∞·1.25) = 0.
          resAcq.ActualIFBW = PreviewIfBandwidth(cfgAcq.IFBW, 1.0 / cfgAcq.SampleRate,
            listSeqConfig.IfBwType, listSeqConfig.IfWideMax, listSeqResult.ActualIFType, listSeqConfig.ArbitrarySampleRate);
          // The acquisition's sample period comes from the requested IFBW. The power accumulations
          // below use their resolved ActualIFBW instead.
          resAcq.ActualSamplePeriod = 1.0 / ComputeSampleRate(cfgAcq.IFBW, cfgAcq.SampleRate, listSeqResult.ActualIFType);
          resAcq.ActualGainCompensation = m_T2Receiver.ComputeGainCompensation(
            cfgAcq.FeGainPoint - m_T2Receiver.ReceiverApi.FlatnessVideoShift + m_AmpErrorsIfbwGain);

          for (int pwrAccIndex = 0; pwrAccIndex < numPwrAccs; pwrAccIndex++)
          {
            resAcq.PwrAccResults[pwrAccIndex] = new SacqListSeqPwrAccResult();
            var cfgPwrAcc = cfgAcq.PowerAccumulations[pwrAccIndex];
            var resPwrAcc = resAcq.PwrAccResults[pwrAccIndex];
            resPwrAcc.ActualIFBW = PreviewIfBandwidth(cfgPwrAcc.IFBW, 1.0 / cfgPwrAcc.SampleRate,
              config.IfBwType, config.IfWideMax, listSeqResult.ActualIFType, listSeqConfig.ArbitrarySampleRate);
            resPwrAcc.ActualSamplePeriod = 1.0 / ComputeSampleRate(resPwrAcc.ActualIFBW, cfgPwrAcc.SampleRate, listSeqResult.ActualIFType);
          }
        }
      }
      catch (Exception)
      {
        retVal = false;
      }

      return retVal;
    }

    /// <summary>
    /// calculate requested bandwidth from the availble fixed IFBW filter
    /// by using a bisection search
    /// </summary>
    /// <param name="requestedBw">available bandwidth for search</param>
    /// <param name="requestedSampleTime">requested time data interval, used to compute
    /// the internal processing bandwidth in case IFBW is un-defined</param>
    /// <param name="ifBwType">bandwidth type, such as flattop, gaussin .... </param>
    /// <param name="ifWideMax">flag indicates using widest possible IFBW available, nilled in Toronado Release 1</param>
    /// <param name="ifPath">IF type, flows as Baseband, IF, RF types in Toronado.  given based on IFBW bandwidth or sample rate.</param> 
    public override double PreviewIfBandwidth(double requestedBw, double requestedSampleTime, IfBwTypeSELECT ifBwType,
      bool ifWideMax, IFTypes ifPath, bool arbitrary)
    {
      // Resolution order: a positive IFBW wins over a sample time. A non-arbitrary request within
      // the table maximum is looked up in the table, and stays 0 if the lookup fails. An arbitrary
      // request is clamped to m_MaxIFBW. A non-arbitrary request above the table maximum but at or
      // below 10 MHz becomes 10 MHz, and anything higher becomes m_MaxIFBW.
      double retVal = 0.0;
      if (requestedBw > 0.0)
      {
        // Search discrete IF bandwidth
        if (arbitrary == false && requestedBw <= m_IfBwInfoTable.GetMaxBandwidth(ifBwType))
        {
          // Natively supported. Find the right bandwidth.
          ToronadoIfBwInfo info = new ToronadoIfBwInfo();
          if (m_IfBwInfoTable.GetIfBwInfo(ref info, requestedBw, ifBwType))
          {
            retVal = info.ifBw;
          }
        }
        else if (arbitrary == true)
        {
          // Arbitrary sample rate. The requested IFBW is use directly. Limit by the max supported by hardware.
          retVal = requestedBw;
          // Example: arbitrary 3e7 with m_MaxIFBW 2.5e7 gives 2.5e7.
          if (retVal > m_MaxIFBW)
            retVal = m_MaxIFBW;
        }
        else if (requestedBw <= sm_MaxIFBW_DIF10)
        {
          // Beyond maximum supported bandwidth. Use the next IFBW.
          retVal = sm_MaxIFBW_DIF10;
        }
        else
        {
          retVal = m_MaxIFBW;
        }
      }
      else if (requestedSampleTime > 0)
      {
        // No IFBW, so it is derived from the sample interval. A 1e-7 s interval (10 MHz) gives
        // 1/(1e-7·1.25) = 8 MHz before clamping.
        retVal = 1.0 / (requestedSampleTime * sm_OverSampleRatio);
        if (retVal > m_MaxIFBW)
          retVal = m_MaxIFBW;
      }

      return retVal;
    }

    /// <summary>
    /// Valid only for acquisitions VerifyTrigger has already processed. The array is allocated in
    /// LateConfigure, so entries not yet reached read 0.
    /// </summary>
    public override double GetTriggerAdjustment(int acqNum)
    {
      return m_TriggerAdjustment[acqNum];
    }

    /// <summary>
    /// Manual mode returns the configured decimation unchanged. Auto mode picks 2 for flattop at or
    /// below 3 MHz (for example 1 MHz) and 1 otherwise.
    /// </summary>
    protected int LimitVideoDecimation(SacqBaseConfig config)
    {
      int limitVideoDecimation = config.VideoDecimation;
      if (config.VideoDecimationMode == AutoManual.autom)
      {
        if (config.IfBwType == IfBwTypeSELECT.ifbwFLATTOP && config.IfBw <= sm_videoDecBWLimit)
        {
          limitVideoDecimation = 2;
        }
        else
        {
          limitVideoDecimation = 1;
        }
      }
      return limitVideoDecimation;
    }

    /// <summary>
    /// IFBW takes priority: 8 MHz gives 10 MHz. Otherwise the requested rate is used. Both are
    /// clamped to m_MaxSampleRate, and with neither set the rate is 1 Hz. A zero m_MaxSampleRate
    /// clamps every positive request to 0.
    /// </summary>
    protected double ComputeSampleRate(double requestedIFBW, double requestedSampleRate, IFTypes ifType)
    {
      double retVal = 0.0;

      if (requestedIFBW > 0)
      {
        retVal = requestedIFBW * sm_OverSampleRatio;
        if (retVal > m_MaxSampleRate)
          retVal = m_MaxSampleRate;
      }
      else if (requestedSampleRate > 0)
      {
        retVal = requestedSampleRate;
        if (retVal > m_MaxSampleRate)
          retVal = m_MaxSampleRate;
      }
      else
      {
        retVal = 1.0;
      }

      return retVal;
    }

    /// <summary>
    /// Only DigitalIF can be promoted, and only with the 25 MHz option. Any acquisition or power
    /// accumulation with IFBW above 10 MHz, or with IFBW 0 and sample rate above 12.5 MHz (e.g.
    /// 2e7), selects DigitalIFMB. It then refreshes m_MaxIFBW and m_MaxSampleRate for the resulting
    /// type, which is why callers run it before previewing.
    /// </summary>
    protected IFTypes ComputeIFType(SacqListSeqConfig listSeqConfig)
    {
      // Determine if we're either DIF25 or DIF10 based on important cases
      // if not explicitly defined
      var model = PathModelOptions.Instance;
      var option25MHz = model.IsOption("B25") || model.IsOption("S40");

      var computedIfType = listSeqConfig.IFType;

      if (listSeqConfig.IFType == IFTypes.DigitalIF && option25MHz)
      {
        var numAcqs = Math.Min(listSeqConfig.NumAcquisitions, listSeqConfig.Acquisitions.Length);
        // The outer loop also stops once promotion happens, because the inner break only leaves
        // the power-accumulation loop.
        for (int i = 0; i < numAcqs && computedIfType == IFTypes.DigitalIF; i++ )
        {
          var acq = listSeqConfig.Acquisitions[i];
          if (acq.IFBW > sm_MaxIFBW_DIF10 || (acq.IFBW == 0 && acq.SampleRate > sm_MaxSampleRate_DIF10))
          {
            computedIfType = IFTypes.DigitalIFMB;
            break;
          }

          var numPwrAccs = Math.Min(acq.NumPowerAccumulations, acq.PowerAccumulations.Length);
          for (int j = 0; j < numPwrAccs; j++ )
          {
            var pwrAccCfg = acq.PowerAccumulations[j];
            if (pwrAccCfg.IFBW > sm_MaxIFBW_DIF10 || (pwrAccCfg.IFBW == 0 && pwrAccCfg.SampleRate > sm_MaxSampleRate_DIF10))
            {
              computedIfType = IFTypes.DigitalIFMB;
              break;
            }
          }
        }
      }

      m_MaxIFBW = GetMaximumIFBW(computedIfType);
      m_MaxSampleRate = GetMaximumSampleRate(computedIfType);

      return computedIfType;
    }

    /// <summary>
    /// Acquisition 0 becomes the base receiver config. Capture is disabled before any latch is set,
    /// and a missing DMA driver or unbound latch returns false with capture still off. The computed
    /// IF type, sample rates and IFBWs are written back into the caller's config, so later preview
    /// calls see resolved values.
    /// </summary>
    protected virtual bool SetupReceiver(SacqListSeqConfig listSeqConfig, SacqListSeqResult listSeqResult, AbortHandler abortHandler)
    {
      // First, Copy the Acquisition configuration into the base receiver config
      listSeqConfig.SetBaseFromAcquisition(0);
      m_ReceiverConfig.copyFrom(listSeqConfig as SacqBaseConfig);

      if (m_DmaDriver == null) return false;

      // Disable Capture prior to configuration
      m_DmaDriver.CaptureEnable = false;

      if (ml_CaptureMemorySelect == null || !ml_CaptureMemorySelect.Bound)
        return false;

      // Capture Memory Select - 1 means use capture Filter memory
      ml_CaptureMemorySelect.Set(1);

      if (ml_DifSourceSelect == null || !ml_DifSourceSelect.Bound)
        return false;

      // Set DIF Source to WB ADC
      ml_DifSourceSelect.Set(0);

      if (ml_AdcSelect == null || !ml_AdcSelect.Bound)
        return false;

      // Determine the operating if type
      listSeqConfig.IFType = ComputeIFType(listSeqConfig);
      
      // Only DigitalIFWB uses the wide-band ADC and IF frequency. DigitalIF and DigitalIFMB both
      // take the low-band path with ADC select 0.
      if (listSeqConfig.IFType == IFTypes.DigitalIFWB)
      {
        // DIF40 case
        // Use the Wide Bandwidth type
        m_ReceiverConfig.IFType = IFTypes.DigitalIFWB;
        m_ReceiverConfig.ReceiverChannelConfigArray[iqChannel].CenterFrequency = m_T2Receiver.WideBandwidthIfFrequency;
        m_ReceiverConfig.ReceiverChannelConfigArray[powAccChannel].CenterFrequency = m_T2Receiver.WideBandwidthIfFrequency;

        ml_AdcSelect.Set(1);
        if (m_DIF40FreqRespCompensator != null)
        {
          m_DIF40FreqRespCompensator.DoFreqRespCompensation(false);
        }
      }
      else
      {
        // DIF10 and DIF25 case
        // Use Med Bandwidth types
        m_ReceiverConfig.IFType = IFTypes.DigitalIF;
        m_ReceiverConfig.ReceiverChannelConfigArray[iqChannel].CenterFrequency = m_T2Receiver.LowBandwidthIfFrequency;
        m_ReceiverConfig.ReceiverChannelConfigArray[powAccChannel].CenterFrequency = m_T2Receiver.LowBandwidthIfFrequency;

        ml_AdcSelect.Set(0);
        if (m_DIF25FreqRespCompensator != null)
        {
          m_DIF25FreqRespCompensator.DoFreqRespCompensation(false);
        }
      }

      // Do Bandwidth Calculations

      int numAcqs = Math.Min(listSeqConfig.NumAcquisitions, listSeqConfig.Acquisitions.Length);
      for (int acqIndex = 0; acqIndex < numAcqs; acqIndex++)
      {
        var acq = listSeqConfig.Acquisitions[acqIndex];
        // The sample rate is resolved first, and IFBW is then derived from it when no IFBW was
        // given. Example: IFBW 0 and SampleRate 2e7 under a 3.125e7 limit keeps 2e7, and IFBW
        // becomes 1/(5e-8·1.25) = 1.6e7.
        acq.SampleRate = ComputeSampleRate(acq.IFBW, acq.SampleRate, listSeqConfig.IFType);
        acq.IFBW = PreviewIfBandwidth(acq.IFBW, 1 / acq.SampleRate, listSeqConfig.IfBwType, false, listSeqConfig.IFType, listSeqConfig.ArbitrarySampleRate);
        
        var numPwrAccs = Math.Min(acq.NumPowerAccumulations, acq.PowerAccumulations.Length);
        for (int pwrAccIndex = 0; pwrAccIndex < numPwrAccs; pwrAccIndex++)
        {
          var pwrAccCfg = acq.PowerAccumulations[pwrAccIndex];
          pwrAccCfg.SampleRate = ComputeSampleRate(pwrAccCfg.IFBW, pwrAccCfg.SampleRate, listSeqConfig.IFType);
          pwrAccCfg.IFBW = PreviewIfBandwidth(pwrAccCfg.IFBW, 1 / pwrAccCfg.SampleRate, listSeqConfig.IfBwType, false, listSeqConfig.IFType, listSeqConfig.ArbitrarySampleRate);
        }
      }

        
      // The external trigger route is set up before the receiver is programmed.
      m_ListSeqTrigger.SetupRxExtTrigRoute(listSeqConfig);

      // The receiver receives the gain-compensation array allocated by LateConfigure. The flatness
      // compensator must be bound here, since its FlatnessSet is read directly.
      var retVal = m_T2Receiver.SetupReceiver(m_ReceiverConfig, listSeqConfig, listSeqResult, m_RxGainCompensation,
                                              m_AmpErrorsIfbwGain, m_FlatnessSetCompensator.FlatnessSet, abortHandler);

      // Copy over the trigger config
      m_Config.TriggerConfig.copyFrom(listSeqConfig.Acquisitions[0].TriggerConfig);
      
      return retVal;
    }

    /// <summary>
    /// Returns 0 when no capability entry exists for the IF type.
    /// </summary>
    protected double GetMaximumIFBW(IFTypes ifType)
    {
      var retVal = 0.0;

      var hwSpec = new DifCapabilitiesSpecifier(ifType);
      var hwCaps = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(hwSpec);
      if (hwCaps != null)
      {
        retVal = hwCaps.MaxIFBw;
      }

      return retVal;
    }

    /// <summary>
    /// Returns 0 when no capability entry exists for the IF type.
    /// </summary>
    protected double GetMaximumSampleRate(IFTypes ifType)
    {
      var retVal = 0.0;

      var hwSpec = new DifCapabilitiesSpecifier(ifType);
      var hwCaps = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(hwSpec);
      if (hwCaps != null)
      {
        retVal = hwCaps.MaxSampleRate;
      }

      return retVal;
    }

    #endregion

    #region [Asynchronous DMA Callback Routines]

    /// <summary>
    /// Posts an overlapped read of the power-accumulation channel into a fresh buffer of two ints
    /// per point and returns without waiting. AutoRetrieval later waits for the read to finish and
    /// decodes the buffer.
    /// </summary>
    protected void ReadOverlapPowerData(AbortHandler abortHandler)
    {
      if (m_powerAccumulationCount == 0)
        return;
      
      m_rawPowerData = new int[2 * m_powerAccumulationCount];
      m_PowerDataDma.WaitForCompletion = false;

      using (new DriverPortContext(m_T2Receiver.ReceiverApi.DevicePort, abortHandler, m_PowerDataDma, DriverPortContext.OverlapType.readOverlap))
      {
        m_T2Receiver.ReceiverApi.ReceiverApi.GetRawData(powAccChannel, new ArraySegment<int>(m_rawPowerData), -1, null);
      }
    }

    #endregion


    /// <summary>
    /// PreviewSetupData's return value is not checked. ComputeIFType is re-run on the stored config
    /// so the limits match it. Only an invalid cast is caught; the trigger, gate and bus are shut
    /// down in either case.
    /// </summary>
    public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
    {
      var retVal = true;
      
      try
      {
        PreviewSetupData(config, result);

        m_Config = (SacqListSeqConfig)config;
        m_Result = (SacqListSeqResult)result;

        ComputeIFType(m_Config);

        // Initialize the Output Acquisitions collection
        var numAcqs = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
        // The result collections are rebuilt from scratch, so nothing from a previous sequence
        // survives into this one.
        m_Result.Acquisitions = new SacqListSeqAcqResult[numAcqs];
        for(int acqIndex = 0; acqIndex < numAcqs; acqIndex++)
        {
          m_Result.Acquisitions[acqIndex] = new SacqListSeqAcqResult();
          m_Result.Acquisitions[acqIndex].PwrAccResults = new SacqListSeqPwrAccResult[m_Config.Acquisitions[acqIndex].NumPowerAccumulations];
          for(int pwrAccIndex = 0; pwrAccIndex < m_Result.Acquisitions[acqIndex].PwrAccResults.Length; pwrAccIndex++)
          {
            m_Result.Acquisitions[acqIndex].PwrAccResults[pwrAccIndex] = new SacqListSeqPwrAccResult();
          }
        }

        // convenience only
        m_DataAvailableDelegate = m_Config.DataAvailableMethod;
        m_SequencePreparedDelegate = m_Config.SequencePreparedMethod;
        m_AcquisitionCompleteDelegate = m_Config.AcquisitionCompleteMethod;
      }
      catch(InvalidCastException)
      {
        retVal = false;
      }

      // All this hardware is touched in DoneWithHw, so initialize it
      // to a known state at EarlyConfigure time.
      if (m_ListSeqTrigger != null)
      {
        // DoneWithHw touches the trigger, the gate and the bus, so each is brought to a known
        // state before the sequence starts.
        m_ListSeqTrigger.ShutdownTrigger(m_Config.TriggerConfig);
      }

      if (m_ToronadoGate != null)
      {
        m_ToronadoGate.ShutdownGate();
      }

      if (m_BusCtrl != null)
      {
        m_BusCtrl.SyncIo();
      }
      
      return retVal;
    }

    /// <summary>
    /// The gain arrays must exist before SetupReceiver because the receiver setup receives
    /// m_RxGainCompensation. A false from SetupReceiver returns false directly. An exception
    /// reports an error and calls DoneWithHw before returning false.
    /// </summary>
    public override bool LateConfigure(AbortHandler abortHandler)
    {
      var retVal = true;
      m_AmpErrorsIfbwGain = 0;
      
      try
      {
        // Set up Receiver - use information from each acquisition to setup
        // lowest values with suficient bw and clock rate to achieve the objective.
        var numAcqs = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
        m_RxGainCompensation = new double[numAcqs];
        m_RxGainCompensationInDB = new double[numAcqs];
        m_TriggerAdjustment = new double[numAcqs];

        if (!SetupReceiver(m_Config, m_Result, abortHandler))
        {
          return false;
        }

        for (int i = 0; i < numAcqs; i++)
        {
          // 10·log10(g²) = 20·log10(g); a gain of 0.5 gives about -6.02 dB.
          m_RxGainCompensationInDB[i] = sm_MinSampleRate * Math.Log10(m_RxGainCompensation[i] * m_RxGainCompensation[i]);
        }

        HadsHardwareSettling.Instance.RBWSettlingTimeSec = 0;

        m_DigitalIf.CurrentAcquisitionType = m_Config.SacqReqType;
      }
      catch (Exception configException)
      {
        insertError(ReportEnumType.eRptListSeqResultsInvalid, configException.Message.ToString());
        DoneWithHw();
        retVal = false;
      }      

      return retVal;
    }

    #region Acquire routines

    /// <summary>
    /// No alignment is done before acquiring.
    /// </summary>
    public override bool PreAlign(AbortHandler abortHandler)
    {
      return true;
    }

    /// <summary>
    /// This function just sets up (makes ready to arm) the trigger.
    /// </summary>
    /// <param name="abortHandler">Information for aborting if requested by the user.</param>
    /// <returns>sacqReturnOK.</returns>
    public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
    {
      //...and now, set all our trigger stuff up...
      m_ListSeqTrigger.SetupTrigger(m_Config.TriggerConfig, powAccChannel, abortHandler);
      return SacqReturnCODE.sacqReturnOK;
    }

    /// <summary>
    /// This function starts the receiver control stream and arms the trigger.
    /// </summary>
    /// <param name="abortHandler">Information for aborting if requested by the user.</param>
    /// <returns>sacqReturnOK on success, otherwise the reason of the failure.</returns>
    public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
    {
      // Start the receiver control stream
      m_ControlStreamDma.WaitForCompletion = false;
      // The control stream is started without waiting for completion; DoneWithHw later cleans up
      // this overlap.
      m_T2Receiver.StartControlStream(abortHandler, m_ControlStreamDma);

      //calculate how much storage we need to store the power accumulator data
      var numAcqs = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
      m_powerAccumulationCount = 0;
      for (int acqIndex = 0; acqIndex < numAcqs; acqIndex++)
      {
        var numPwrAccs = Math.Min(m_Config.Acquisitions[acqIndex].NumPowerAccumulations, m_Config.Acquisitions[acqIndex].PowerAccumulations.Length);
        for (int pwrAccIndex = 0; pwrAccIndex < numPwrAccs; pwrAccIndex++)
        {
          // Example: block sizes 100, 50 and 50 give 200 points, so ReadOverlapPowerData allocates
          // 400 ints.
          m_powerAccumulationCount += m_Config.Acquisitions[acqIndex].PowerAccumulations[pwrAccIndex].PwrAccBlockSize;
        }
      }

      if (abortHandler.abortRequested())
        return SacqReturnCODE.sacqReturnABORTED;

      // Signal that the sequence is prepared
      m_SequencePreparedDelegate(null, null);
      if (abortHandler.abortRequested())
        return SacqReturnCODE.sacqReturnABORTED;

      // Arm the trigger
      if (!m_ListSeqTrigger.ArmTrigger(m_Config.TriggerConfig, 1, abortHandler))
        return SacqReturnCODE.sacqReturnFAILURE;

      //Register for the power Accumulator data acquisition
      if (m_powerAccumulationCount > 0)
      {
        // The power read is posted only after the trigger is armed successfully.
        ReadOverlapPowerData(abortHandler);
      }
      
      // Success
      return SacqReturnCODE.sacqReturnOK;
    }

    /// <summary>
    /// Polls user register 0 as the count of completed steps. Each newly completed acquisition is
    /// filled, its trigger adjustment recorded and the completion callback run. While userReturn
    /// lags acqSequenced, the data-available callback runs instead. It returns OK once every
    /// acquisition is done and the step count equals numAcqs.
    /// </summary>
    public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
    {
      var retVal = SacqReturnCODE.sacqReturnOK;
      var receiver = m_T2Receiver.ReceiverApi.ReceiverApi;
      var numAcqs = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
      
      var stepNumber = 0;
      var acqSequenced = 0;
      bool allAcqDone = false;
      var userReturn = 0;

      do
      {
        // Read the step the hardware has reached
        stepNumber = m_T2Receiver.ReceiverApi.ReceiverApi.ReadUserRegister(0);
        // A step count outside 0 to numAcqs is treated as a hardware failure.
        if (stepNumber < 0 || stepNumber > numAcqs)
          return SacqReturnCODE.sacqReturnFAILURE;

        if (abortHandler.abortRequested())
          return SacqReturnCODE.sacqReturnABORTED;

        if (stepNumber == numAcqs && allAcqDone == true)
          return SacqReturnCODE.sacqReturnOK;

        // just need to signal the data avaible event till the first data segment is processed
        if (allAcqDone == false && userReturn < acqSequenced)
        {
          // Trace: after acquisition 0 completes, acqSequenced is 1 and userReturn 0, so this runs
          // with index 0. A return of -1, or reaching the last acquisition, ends further data
          // callbacks. The continue re-tests the loop condition, which is still OK here.
          userReturn = m_DataAvailableDelegate(stepNumber - 1, acqSequenced - 1, m_Result);
          allAcqDone = (userReturn == -1 || acqSequenced == numAcqs);
          if (abortHandler.abortRequested())
            return SacqReturnCODE.sacqReturnABORTED;
          continue;
        }

        if (stepNumber > acqSequenced)
        {
          double minTriggerAdjustmentInSeconds;
          double maxTriggerAdjustmentInSeconds;
          var acqIndex = acqSequenced;
          // Acquisitions are processed strictly in order, one per pass, even if the hardware has
          // moved several steps ahead.
          receiver.GetTriggerAdjustments(iqChannel, m_Config.Acquisitions[acqIndex].CaptureSegment, 
            m_Result.Acquisitions[acqIndex].CaptureSettings, out minTriggerAdjustmentInSeconds, out maxTriggerAdjustmentInSeconds);

          m_TriggerAdjustment[acqIndex] = maxTriggerAdjustmentInSeconds;
          retVal = FillAcqResult(acqIndex, abortHandler);
          if (retVal != SacqReturnCODE.sacqReturnOK)
            return retVal;

          if (abortHandler.abortRequested())
            return SacqReturnCODE.sacqReturnABORTED;

          m_AcquisitionCompleteDelegate(acqIndex, m_Result);
          acqSequenced++;
          if (abortHandler.abortRequested())
            return SacqReturnCODE.sacqReturnABORTED;
          continue;
        }
        
        // Wait for the hardware to reach the next step
        retVal = WaitForSequenceStep(stepNumber, abortHandler);
      } while (retVal == SacqReturnCODE.sacqReturnOK);

      return retVal;
    }

    /// <summary>
    /// Waits for the overlapped power read and converts each power-accumulation block to a dB
    /// value. It then refreshes the predicted per-acquisition values and waits until user register
    /// 1 reads 30 or an abort is requested. It returns true on every path except a failed wait for
    /// the read.
    /// </summary>
    public override bool AutoRetrieval(AbortHandler abortHandler)
    {
      
      if (m_Result != null)
      {
        m_Result.ADCOverRange = false;
      }

      if (m_powerAccumulationCount != 0)
      {
        try
        {
          var linearPowData = new double[m_powerAccumulationCount];

          using (new DriverPortContext(m_T2Receiver.ReceiverApi.DevicePort, abortHandler,
              this.m_PowerDataDma, DriverPortContext.OverlapType.readOverlap))
          {
            if(!m_T2Receiver.ReceiverApi.DevicePort.WaitForReadOverlapDone(-1))
            {
              return false;
            }

            
            var k = 0;
            var resIndex = 0;
            var numAcqs = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
            for (int i = 0; i < numAcqs; i++)
            {
              var numPwrAccs = Math.Min(m_Config.Acquisitions[i].NumPowerAccumulations, m_Config.Acquisitions[i].PowerAccumulations.Length);
              m_Result.Acquisitions[i].ADCOverRange = false;
              for (int j = 0; j < numPwrAccs; j++)
              {
                var offset = 0.0;
                if (false == m_SourceSelectSpectrum.IsSelected("NOISE"))
                {
                  var pwrAccCfg = m_Config.Acquisitions[i].PowerAccumulations[j];
                  // The offset is 0, so the factor is 10^(-attenuation/20). For 10 dB of
                  // attenuation, the scale factor is multiplied by about 0.316.
                  var factorInDB = offset - pwrAccCfg.ActualInputAttenuation;
                  var factor = Math.Pow(10, factorInDB / 20);
                  m_Result.Acquisitions[i].PwrAccResults[j].ScaleFactor *= factor;
                }
                
                // convert from raw data
                var scale = m_Result.Acquisitions[i].PwrAccResults[j].ScaleFactor;
                var pwrAccCount = m_Config.Acquisitions[i].PowerAccumulations[j].PwrAccBlockSize;
                // Blocks sit back to back in the raw buffer at two ints per point, so block k
                // starts at element k·2.
                var rawSegment = new ArraySegment<int>(m_rawPowerData, k * 2, pwrAccCount * 2);
                var linealSegment = new ArraySegment<double>(linearPowData, k, pwrAccCount);
                bool areAllDone = false;
                // The flag ScaleData sets in areAllDone is taken as this block's ADC over-range
                // indicator and ORed into the acquisition and sequence flags.
                ReceiverChannel.ScaleData<double>(rawSegment, linealSegment, ReceiverChannel.DataTypes.power, ReceiverChannel.DataSizes.data16, scale, ref areAllDone);

                double acc = 0;
                // Sums the block's linear powers and advances k, so the next block starts right
                // after this one.
                for (int pwrIndex = 0; pwrIndex < pwrAccCount; pwrIndex++)
                {
                  acc += linearPowData[k];
                  k++;
                }

                var adcOverRange = areAllDone;
                m_Result.Acquisitions[i].PwrAccResults[j].ADCOverRange = adcOverRange;
                m_Result.Acquisitions[i].ADCOverRange |= adcOverRange;
                m_Result.ADCOverRange |= adcOverRange;

                // Mean linear power to dB plus 10 dB plus the acquisition's gain compensation. A
                // mean of 0.01 with 6.02 dB of gain gives -20 + 10 + 6.02 = -3.98. resIndex runs
                // over all power accumulations of all acquisitions in order.
                m_Result.Signal.DefaultData[resIndex] = sm_MinSampleRate * Math.Log10(acc / pwrAccCount) + sm_MinSampleRate + m_RxGainCompensationInDB[i];
                resIndex++;
              }
            }
          }
        }
        catch (Exception)
        {
          //nothing to do
        }
      }

      // Re-resolves the IF type and its limits before recomputing actual IFBW and sample period,
      // as FillAcqResult does, now including each power accumulation.
      m_Result.ActualIFType = ComputeIFType(m_Config);
      var acqNum = Math.Min(m_Config.NumAcquisitions, m_Config.Acquisitions.Length);
      for (int i = 0; i < acqNum; i++)
      {
        var resAcq = m_Result.Acquisitions[i];
        var cfgAcq = m_Config.Acquisitions[i];

        resAcq.PreviewOnly = false;
        resAcq.AcquiredPoints = cfgAcq.AcquisitionPoints;
        resAcq.ActualIFBW = PreviewIfBandwidth(cfgAcq.IFBW, 1.0 / cfgAcq.SampleRate,
          m_Config.IfBwType, false, m_Result.ActualIFType, m_Config.ArbitrarySampleRate);
        resAcq.ActualSamplePeriod = 1.0 / ComputeSampleRate(cfgAcq.IFBW, cfgAcq.SampleRate, m_Result.ActualIFType);
        resAcq.ActualGainCompensation = m_RxGainCompensation[i];

        var numPwrAccs = Math.Min(m_Config.Acquisitions[i].NumPowerAccumulations, m_Config.Acquisitions[i].PowerAccumulations.Length);
        for (int j = 0; j < numPwrAccs; j++)
        {
          var resPwrAcc = resAcq.PwrAccResults[j];
          var cfgPwrAcc = cfgAcq.PowerAccumulations[j];
          resPwrAcc.ActualIFBW = PreviewIfBandwidth(cfgPwrAcc.IFBW, 1.0 / cfgPwrAcc.SampleRate,
            m_Config.IfBwType, false, m_Result.ActualIFType, m_Config.ArbitrarySampleRate);
          resPwrAcc.ActualSamplePeriod = 1.0 / ComputeSampleRate(resPwrAcc.ActualIFBW, cfgPwrAcc.SampleRate, m_Result.ActualIFType);
        }
      }

          
      // wait for all hardware data transfers to finishe      
      while (abortHandler.abortRequested() == false )
      {
        var receiver = m_T2Receiver.ReceiverApi.ReceiverApi;
        
        // Leaves once user register 1 reads 30. Otherwise it waits on the register-0 status event,
        // and any exception from the wait is ignored.
        if (receiver.ReadUserRegister(1) == 30)
          break;
        try
        {
          bool acquisitionWasAbortedEvent = false;
          receiver.WaitForEvent(ReceiverEvents.userReg0Sts, -1, abortHandler.getAbortEvent(ref acquisitionWasAbortedEvent));
        }
        catch (Exception)
        {
        }
        finally
        {
          abortHandler.releaseAbortEvent();
        }
      }
      return true;
    }

    /// <summary>
    /// Publishes the sequence-level over-range flag gathered in AutoRetrieval to the overload
    /// detector, when one is bound.
    /// </summary>
    public override bool PostAcquire()
    {
      if (m_OverloadDetector != null)
      {
        m_OverloadDetector.UpdatedStatus = m_Result.ADCOverRange;
        m_OverloadDetector.ReportStatus();
      }
      
      return true;
    }

    /// <summary>
    /// No final processing is needed.
    /// </summary>
    public override bool FinalPostProcess()
    {
      return true;
    }

    #endregion

    #region Routines related to prepare the SAA for a new measurement or after an abort

    /// <summary>
    /// DoneWithHw, Init and InitSourcesAsync are the routines that gets called by default
    /// when aquisition is finished or if an abort is called.
    /// </summary>
    /// <returns>true if everything went well otherwise false.</returns>
    public override bool DoneWithHw()
    {
      // retVal is never changed, so the method returns true whenever it completes.
      var retVal = true;

      if (m_T2Receiver != null)
      {
        // The nested contexts clean up the control-stream write overlap and then the power-data
        // read overlap before the sequence is stopped.
        using (new DriverPortContext(m_T2Receiver.ReceiverApi.DevicePort, null, m_ControlStreamDma, DriverPortContext.OverlapType.writeOverlap))
        {
          m_T2Receiver.ReceiverApi.DevicePort.PostAcqCleanup();
          
          using (new DriverPortContext(m_T2Receiver.ReceiverApi.DevicePort, null, m_PowerDataDma, DriverPortContext.OverlapType.readOverlap))
          {
            m_T2Receiver.ReceiverApi.DevicePort.PostAcqCleanup();

            // Stop the main sequence
            m_T2Receiver.Stop();

            // Workaround for returning prism back in compatible mode patch for firmware rev 0.20
            Agilent.CommonBaseband.HWControl.Receiver.FeldsparTapCount = 1024;

            // Unless user register 1 reads 30, the receiver settings are applied again, and
            // failures of that call are ignored.
            if (m_T2Receiver.ReceiverApi.ReceiverApi.ReadUserRegister(1) != 30)
            {
              try
              {
                m_T2Receiver.ReceiverApi.ReceiverApi.Apply(true);
              }
              catch (Exception)
              {
              }
            }
          }
        }
      }

      if (m_ListSeqTrigger != null)
      {
        // The trigger is shut down with the stored sequence trigger config, so m_Config must have
        // been set by EarlyConfigure.
        m_ListSeqTrigger.ShutdownTrigger(m_Config.TriggerConfig);
      }

      if (m_FlatnessSetCompensator != null)
      {
        m_FlatnessSetCompensator.Flush();
      }
     
      return retVal;
    }

    /// <summary>
    /// Fills one acquisition's result as soon as VerifyTrigger sees it complete. Re-running
    /// ComputeIFType also refreshes the shared limits. Power-accumulation results are left to
    /// AutoRetrieval. It is virtual, so derived generators can add to or replace it.
    /// </summary>
    protected virtual SacqReturnCODE FillAcqResult(int acqIndex, AbortHandler abortHandler)
    {
      var resAcq = m_Result.Acquisitions[acqIndex];
      var cfgAcq = m_Config.Acquisitions[acqIndex];
      m_Result.ActualIFType = ComputeIFType(m_Config);
      resAcq.PreviewOnly = false;
      resAcq.AcquiredPoints = cfgAcq.AcquisitionPoints;
      resAcq.ActualIFBW = PreviewIfBandwidth(cfgAcq.IFBW, 1.0 / cfgAcq.SampleRate,
          m_Config.IfBwType, false, m_Result.ActualIFType, m_Config.ArbitrarySampleRate);
      resAcq.ActualSamplePeriod = 1.0 / ComputeSampleRate(cfgAcq.IFBW, cfgAcq.SampleRate, m_Result.ActualIFType);
      resAcq.ActualGainCompensation = m_RxGainCompensation[acqIndex];

      return SacqReturnCODE.sacqReturnOK;
    }

    /// <summary>
    /// Waits for the given step's completion event. The trigger config's AutoTrigger in seconds is
    /// converted to milliseconds and truncated: 0.5 s gives 500 ms, while 0.0004 s gives 0 and
    /// therefore an unbounded wait.
    /// </summary>
    protected SacqReturnCODE WaitForSequenceStep(int acqIndex, AbortHandler abortHandler)
    {
      var retVal = SacqReturnCODE.sacqReturnOK;
      WaitHandle abortEvent;

      var autoTriggerMs = (int) (m_Config.Acquisitions[acqIndex].TriggerConfig.AutoTrigger * 1000);
      var evenMask = ReceiverEvents.userReg0Sts;
      int timeoutMs = -1;

      // With auto trigger on, the wait also ends on the triggered event, and the wait-for-trigger
      // state is raised for the duration and cleared afterwards.
      if (autoTriggerMs != 0)
      {
        evenMask = ReceiverEvents.userReg0Sts | ReceiverEvents.triggered;
        m_Config.Acquisitions[acqIndex].TriggerConfig.SignalWaitForTriggerState(true);
        timeoutMs = autoTriggerMs;
      }
      
      try
      {
        bool acquisitionWasAborted = false;
        abortEvent = abortHandler.getAbortEvent(ref acquisitionWasAborted);
        m_T2Receiver.ReceiverApi.ReceiverApi.WaitForEvent(evenMask, timeoutMs, abortEvent);
      }
      catch (Agilent.CommonBaseband.HWControl.TimeoutException)
      {
        // Receiver exceptions map to return codes: timeout to trigger timeout, abort to aborted,
        // anything else to failure. The abort event is released in every case.
        retVal = SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT;
      }
      catch (Agilent.CommonBaseband.HWControl.AbortException)
      {
        retVal = SacqReturnCODE.sacqReturnABORTED;
      }
      catch 
      {
        retVal = SacqReturnCODE.sacqReturnFAILURE;
      }
      finally
      {
        abortHandler.releaseAbortEvent();
      }


      if (autoTriggerMs != 0)
      {
        m_Config.Acquisitions[acqIndex].TriggerConfig.SignalWaitForTriggerState(false);
      }

      return retVal;
    }

    #endregion
  }
}
