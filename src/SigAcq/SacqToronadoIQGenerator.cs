/*
 * Runs a narrowband IQ acquisition on the digital IF hardware, or hands each step to the wideband
 * IQ creator when that object is bound and GoIntoWideBandMode accepts the requested bandwidth.
 * Bind looks up the hardware objects by name and subscribes to calibration row changes, and Init
 * publishes capability containers. EarlyConfigure and LateConfigure turn the IQ config into
 * decimation, IF bandwidth, trigger timing, gate counts and a DMA capture setup, shared through
 * m_Config, m_Result and m_CaptureConfig. SetupTrigger, ArmTrigger and VerifyTrigger drive the
 * trigger. AutoRetrieval then reads the circular capture, reorders it around the trigger and
 * scales it into the result signal.
 */
using Agilent.Physics;
using Agilent.Common.MemoryManager;
using System;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.PhysicsServices.CommonUtilities;
#region additional SPL25 namespaces
using Keysight.SAPhysics;
using Agilent.AlignData;
using System.Numerics;
#endregion

namespace HADS.SigAcq
{
    public class SacqToronadoIQGenerator : SacqIQGenerator
    {
        /// <summary>
        /// Bandwidth limit of 3 MHz at or below which auto video decimation picks 2 for flat-top
        /// filters; see LimitVideoDecimation.
        /// </summary>
        private const double m_videoDecBWLimit = 3e6;
        /// <summary>
        /// Largest pretrigger depth in samples; LateConfigure multiplies it by the sample period to
        /// clamp negative trigger delays.
        /// </summary>
        private const int sm_MaxPreTriggerCount = 0x3D0D00;

        protected ToronadoDigitalIf m_ToronadoDigitalIf;
        private ToronadoIQCompensator m_ToronadoIQCompensator;
        private ToronadoDmaDriver m_ToronadoDmaDriver;
        private ToronadoMemoryController m_ToronadoMemoryController;
        private ToronadoTrigger m_ToronadoTrigger;
        private SAAifSignalRoute m_AifSignalRoute;
        private ToronadoOverloadDetector m_OverloadDetector;
        private ToronadoFractionalTrigger m_ToronadoFractionalTrigger;
        private ToronadoWideBandIQCreator m_ToronadoWideBandIQCreator;
        private IFFreqRespCompensator m_IFFreqRespCompensator;
        private IfBwSwitchingGain m_IfBwAlignment;
        private SystemDelayCompensator m_SystemDelayCompensator;
        private ToronadoAnalogDemodControl m_ToronadoAnalogDemodControl;
        private ToronadoGate m_ToronadoGate;
        private AdcDither m_AdcDither;
        private DigitalBusOut m_DigitalBusOut;
        private ToronadoTriggerOutRouter m_ToronadoTriggerOutRouter;
        private HWCapabilitiesContainer m_HWCapabilitiesContainer;
        private SacqIQConfig m_Config;
        private SacqIQResult m_Result;
        /// <summary>
        /// Created once in the constructor, then reset and refilled by each narrowband
        /// LateConfigure; AutoRetrieval reads its point counts afterwards, so it must not change
        /// between those calls.
        /// </summary>
        private ToronadoDmaDriver.CaptureConfig m_CaptureConfig;
        private RFPreselInputControl m_rfpreselInputControl;
        private RFPreselector m_rfPreselector;
        private Synthesizer m_Synthesizer;
        /// <summary>
        /// Gain error from PreAlign, added to front-end gain in SetupTrigger and AutoRetrieval.
        /// LateConfigure zeroes it, so it only holds a value if PreAlign runs after LateConfigure.
        /// </summary>
        private double m_AmpErrorsIfbwGain;
        /// <summary>
        /// Narrowband path delay in seconds, changed only by its calibration row handler and added
        /// by CalculateExtraTriggerDelay for every trigger type except video.
        /// </summary>
        private double m_DifNarrowBandwidthDelay;
        /// <summary>
        /// Video trigger delay added directly as seconds for video triggers.
        /// </summary>
        private double m_DifNarrowBandwidthVideoTriggerDelayAnalog;
        /// <summary>
        /// Video trigger delay multiplied by the sample period, so it is held as a count of
        /// samples.
        /// </summary>
        private double m_DifNarrowBandwidthVideoTriggerDelayDigital;
        /// <summary>
        /// Raw capture buffer kept between acquisitions; AutoRetrieval only asks the memory manager
        /// for a new one when it is missing or too small.
        /// </summary>
        private ArraySegmentEx<int> m_RawData;

        /// <summary>
        /// Needs Bind to have set both fields; no other hardware is checked here.
        /// </summary>
        override public bool ValidHardware
        {
            get { return (m_ToronadoDmaDriver.ValidHardware && m_ToronadoTrigger.ValidHardware); }
        }

        override public SacqBaseConfig CurrentConfig
        {
            get { return m_Config; }
        }

        override public SacqBaseResult CurrentResult
        {
            get { return m_Result; }
        }

        /// <summary>
        /// Hardware references start null until Bind fills them; only the capture config object is
        /// created here.
        /// </summary>
        public SacqToronadoIQGenerator(): base()
        {
            m_ToronadoDigitalIf = null;
            m_ToronadoIQCompensator = null;
            m_ToronadoDmaDriver = null;
            m_ToronadoTrigger = null;
            m_ToronadoFractionalTrigger = null;
            m_ToronadoGate = null;
            m_AdcDither = null;
            m_Config = null;
            m_Result = null;
            m_CaptureConfig = new ToronadoDmaDriver.CaptureConfig();
        }

		/// <summary>
		/// Fields filled with a direct cast must exist under that name with that type or the cast
		/// throws; fields filled with as become null when missing, and later code checks some of
		/// them for null before use.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
			m_ToronadoDigitalIf = (ToronadoDigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
			m_ToronadoIQCompensator = (ToronadoIQCompensator)hwMgr.GetHardware("ToronadoIQCompensator");
			m_ToronadoDmaDriver = (ToronadoDmaDriver)hwMgr.GetHardware("ToronadoDmaDriver");
			m_ToronadoMemoryController = (ToronadoMemoryController)hwMgr.GetHardware("ToronadoMemoryController");
			m_ToronadoTrigger = (ToronadoTrigger)hwMgr.GetHardware("ToronadoTrigger");
			m_ToronadoGate = (ToronadoGate)hwMgr.GetHardware("ToronadoGate");
			m_AifSignalRoute = (SAAifSignalRoute)hwMgr.GetHardware("AifSignalRoute");
			m_OverloadDetector = (ToronadoOverloadDetector)hwMgr.GetHardware("OverloadDetector");
			m_ToronadoWideBandIQCreator = (ToronadoWideBandIQCreator)hwMgr.GetHardware("ToronadoWideBandIQCreator");
			m_ToronadoFractionalTrigger = (ToronadoFractionalTrigger)hwMgr.GetHardware("ToronadoFractionalTrigger");
			m_IFFreqRespCompensator = (IFFreqRespCompensator)hwMgr.GetHardware("IFFreqRespCompensator");
			m_IfBwAlignment = (IfBwSwitchingGain)hwMgr.GetHardware("IfBwSwitchingGain");
			// m_BusCtrl is declared in the base class; EarlyConfigure uses it to resync the bus.
			m_BusCtrl = (ILBControl)hwMgr.GetHardware("ILBControl");
			m_SystemDelayCompensator = (SystemDelayCompensator)hwMgr.GetHardware("SystemDelayCompensator");
			m_ToronadoAnalogDemodControl = (ToronadoAnalogDemodControl)hwMgr.GetHardware("ToronadoAnalogDemodControl");
			m_ToronadoTriggerOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as ToronadoTriggerOutRouter;
			m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
			m_AdcDither = hwMgr.GetHardware("AdcDither") as AdcDither;
			m_DigitalBusOut = hwMgr.GetHardware("DigitalBusOut") as DigitalBusOut;

			// SPL25 hardware devices for HW accelerated list mode
			m_rfpreselInputControl = hwMgr.GetHardware("InputControl") as RFPreselInputControl;
			// m_rfpreselInputControl and m_rfPreselector are only used in PostAcquire for the
			// preselector overload report; m_Synthesizer only decides in Init whether list mode is
			// advertised.
			m_rfPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;
			m_Synthesizer = hwMgr.GetHardware("Synthesizer") as Synthesizer;

			// The three delay tables are only subscribed to here, not read; each cached delay
			// field changes when its matching row changes and keeps its last value otherwise, and
			// a missing table leaves its field untouched.
			BasicCalFile file = AlignDataFactory.Instance.GetCalFile("DigitalIfPathDelays") as BasicCalFile;
			if (file != null)
			{
				file.ItemChanged += DigitalIfPathDelaysRowChanged;
			}

			file = AlignDataFactory.Instance.GetCalFile("DigitalIfPathVideoTriggerDelaysAnalog") as BasicCalFile;
			if (file != null)
			{
				file.ItemChanged += DigitalIfPathVideoTriggerDelaysAnalogRowChanged;
			}

			file = AlignDataFactory.Instance.GetCalFile("DigitalIfPathVideoTriggerDelaysDigital") as BasicCalFile;
			if (file != null)
			{
				file.ItemChanged += DigitalIfPathVideoTriggerDelaysDigitalRowChanged;
			}
		}

        /// <summary>
        /// Publishes what this path supports as capability containers; nothing is published when
        /// PathModelOptions.Instance is null.
        /// </summary>
        public override void Init()
        {
            //Log capability container.
            PathModelOptions opt = PathModelOptions.Instance;
            if (opt != null)
            {
                // Each call returns a new container that is then filled in place through this
                // reference.
                DifCapabilitiesContainer ref_DifContainer = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
                string[] supportedAcquisitionRequests = new string[] { "IQPairs" };
                string[] supportedFilterShapes = new string[] { "Gaussian", "FlatTop" };

                //SPL25 - determine list mode support
                bool useListMode = false;
                // List mode is advertised only when a synthesizer is bound and reports hardware
                // accelerated list IQ support.
                if (m_Synthesizer != null)
                {
                    useListMode = m_Synthesizer.HwAccListIqConfigSupported;
                }

                // Without options B25 and S40 two containers are published, a NarrowBandIF one
                // here and the DIF10MHz one below; with either option only the DIF10MHz container
                // is filled.
                if (!(opt.IsOption("B25")) && !(opt.IsOption("S40")))
                {

                    ref_DifContainer.Name = "ToronadoNominalIQ";
                    ref_DifContainer.ADCDitherHighAvailable = m_AdcDither.HighAvailable;
                    ref_DifContainer.CapturePlaybackSupported = false;
                    ref_DifContainer.IFType = "NarrowBandIF";
                    ref_DifContainer.IFFreq = 322500000;
                    ref_DifContainer.ADCScaleBits = 14;
                    ref_DifContainer.MaxCaptureSamples = m_ToronadoMemoryController.MaxCaptureSamples;
                    ref_DifContainer.MaxIQPoints = ToronadoDigitalIf.MaxSamples;
                    ref_DifContainer.MaxSampleRate = ToronadoDigitalIf.MaxSampleRate;
                    ref_DifContainer.MinSampleRate = ToronadoDigitalIf.MinSampleRate;
                    ref_DifContainer.SupportedAcquisitionRequests = supportedAcquisitionRequests;
                    ref_DifContainer.SupportedFilterShapes = supportedFilterShapes;
                    ref_DifContainer.HwAccListIQConfigSupported = useListMode;

                    if (m_DigitalBusOut != null)
                        ref_DifContainer.DigitalIQOutputBus = "LVDS";
                    else
                        ref_DifContainer.DigitalIQOutputBus = "None";

                    // MaxIFBw depends on whether a wideband IQ creator is bound: its medium band
                    // threshold if so, the plain IF bandwidth threshold otherwise.
                    if (m_ToronadoWideBandIQCreator != null)
                        ref_DifContainer.MaxIFBw = ToronadoWideBandIQCreator.MediumBandIFBWThresholdInHz;
                    else
                        ref_DifContainer.MaxIFBw = ToronadoWideBandIQCreator.ToronadoIFBWThresholdInHz;

                    // A fresh container is fetched so the DIF10MHz fields below do not overwrite
                    // the narrowband one just filled.
                    ref_DifContainer = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();

                }

                ref_DifContainer.Name = "ToronadoNominalIQ";
                ref_DifContainer.ADCDitherHighAvailable = m_AdcDither.HighAvailable;
                ref_DifContainer.CapturePlaybackSupported = false;
                ref_DifContainer.IFType = "DIF10MHz";
                ref_DifContainer.IFFreq = 322500000;
                ref_DifContainer.ADCScaleBits = 14;
                ref_DifContainer.MaxCaptureSamples = m_ToronadoMemoryController.MaxCaptureSamples;
                ref_DifContainer.MaxIQPoints = ToronadoDigitalIf.MaxSamples;
                ref_DifContainer.MaxSampleRate = ToronadoDigitalIf.MaxSampleRate;
                ref_DifContainer.MinSampleRate = ToronadoDigitalIf.MinSampleRate;
                ref_DifContainer.SupportedAcquisitionRequests = supportedAcquisitionRequests;
                ref_DifContainer.SupportedFilterShapes = supportedFilterShapes;
                ref_DifContainer.HwAccListIQConfigSupported = useListMode;

                if (m_DigitalBusOut != null)
                    ref_DifContainer.DigitalIQOutputBus = "LVDS";
                else
                    ref_DifContainer.DigitalIQOutputBus = "None";

                if (m_ToronadoWideBandIQCreator != null)
                    ref_DifContainer.MaxIFBw = ToronadoWideBandIQCreator.MediumBandIFBWThresholdInHz;
                else
                    ref_DifContainer.MaxIFBw = ToronadoWideBandIQCreator.ToronadoIFBWThresholdInHz;
            }
        }

        /// <summary>
        /// Accepts IQ requests on every IF type except WBandIF70, NBandIF70 and ESG_SNBandIF70; any
        /// other request type is rejected.
        /// </summary>
        override public bool SupportedAcquisition( SacqBaseConfig config)
        {
            if (config.SacqReqType == SacqReqTypes.IQAcq)
            {
                if ((config.IFType != IFTypes.WBandIF70) &&
                    (config.IFType != IFTypes.NBandIF70) &&
                    (config.IFType != IFTypes.ESG_SNBandIF70))
                {
                   return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Casts the generic config and result; a failed cast returns false at once, as m_Config and
        /// m_Result are then null or left from an earlier call.
        /// </summary>
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            bool status = true;
            try
            {
                m_Config = (SacqIQConfig)config;
                m_Result = (SacqIQResult)result;
            }
            catch (InvalidCastException)
            {
                return false;
            }

            // Wideband mode is judged from IfBw and IfWideMax; when it holds, the creator does all
            // early setup and none of the narrowband steps below run.
            if (m_ToronadoWideBandIQCreator != null && 
                m_ToronadoWideBandIQCreator.GoIntoWideBandMode(m_Config.IfBw, m_Config.IfWideMax))
            {
                return m_ToronadoWideBandIQCreator.EarlyConfigure(m_Config, m_Result);
            }	
            
                int points = m_Config.AcquisitionPoints;
                // With IF frequency response compensation on, extra IQ pairs are captured for it
                // and the result signal is resized to match. Writing the count back makes
                // LateConfigure size the capture and sweep with it: 1000 requested points and 24
                // extra pairs give 1024.
                if (m_IFFreqRespCompensator.CompensationState)
                {
                    int extraPairs;
                    extraPairs = IFFreqRespCompensator.CalculateExtraPairsRequired(
                        m_ToronadoDigitalIf.PreviewIfBandwidth(config.IfBw, config.IfBwType));

                    points += extraPairs;
                    ((Signal)m_Result.Signal).Resize(points);
                }
                m_Config.AcquisitionPoints = points;

                // Trigger and gate are shut down before LateConfigure loads new timing; the gate
                // then receives the new gate config at once.
                if (m_ToronadoTrigger != null)
                {
                    m_ToronadoTrigger.ShutdownTrigger(m_Config.TriggerConfig);
                }

                if (m_ToronadoGate != null)
                {
                    m_ToronadoGate.ShutdownGate();
                    m_ToronadoGate.EarlyConfigure(m_Config.GateConfig);
                }

                // Sync bus in case video trigger pulses were locked out due to overload.
                if (m_BusCtrl != null)
                {
                    m_BusCtrl.SyncIo();
                }
            

            return status;
        }

        /// <summary>
        /// Needs EarlyConfigure to have set m_Config and m_Result, and fails at once if trigger,
        /// digital IF or DMA driver is missing. Video decimation is written before SetIfBandwidth
        /// and DecimationRatio is read from IQDecRate only after both, so the sample period
        /// reflects the final decimation.
        /// </summary>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            bool status = true;
            m_AmpErrorsIfbwGain = 0;
            bool allowLargeFreqSteps = true;

            if (m_ToronadoTrigger==null || m_ToronadoDigitalIf==null || m_ToronadoDmaDriver==null)
                return false;

            if (m_ToronadoDigitalIf!=null && m_AifSignalRoute!=null)
            {
                // Prefilter compensation is applied only when the signal route is bound and the
                // config asks for it.
                if (m_Config.UsePrefilterCompensation)
                {
                    m_ToronadoDigitalIf.SetPrefilterCompensation(m_Config.IfBw,
                                                                 m_Config.IfBwType,
                                                                 m_AifSignalRoute.PrefilterBandWidthInHz,
                                                                 m_AifSignalRoute.Prefilter);
                }
            }

            // Limit Video Decimation to a valid value

            m_Result.ActualVideoDecimation = LimitVideoDecimation(m_Config);
            // Set before SetIfBandwidth so the IQ decimation chosen there takes this video
            // decimation into account.
            m_ToronadoDigitalIf.VideoDecimation = (uint)m_Result.ActualVideoDecimation;

            // Note: noDelay = !TRUE need to compensate for analog demod
            bool noDelay = !m_ToronadoAnalogDemodControl.GetDemodStatus();      // noDelay tells iIfBandwidth object not to adjust the timing for delay

            m_Result.ActualIFBW =
                        m_ToronadoDigitalIf.SetIfBandwidth(    m_Config.IfBw,
                                                            m_Config.IfBwType,
                                                            m_Config.SacqReqType, noDelay);
            // Spectral inversion maps to InvQ here; the two derived generators overwrite InvQ
            // afterwards from the front end band.
            if (m_Config.SpectralInversion)
            {
                m_ToronadoDigitalIf.InvQ = 1;
            }
            else
            {
                m_ToronadoDigitalIf.InvQ = 0;
            }

            m_Result.ActualIFType = IFTypes.NBandIF;

            // In wideband mode the creator completes the setup and only the gate counts are
            // computed here; the narrowband trigger timing and DMA setup below are skipped.
            if (m_ToronadoWideBandIQCreator != null && 
                m_ToronadoWideBandIQCreator.GoIntoWideBandMode(m_Config.IfBw, m_Config.IfWideMax))
            {
                bool isSuccessful;
                isSuccessful = m_ToronadoWideBandIQCreator.LateConfigure(abortHandler);
                ConfigureGate();
                
                return (isSuccessful);
            }	
            //disable large frequency steps, as it exists python calibration code not ready to work wit hmix>1
            if ((uint)GateMethod.SupersweepGate == (uint)m_Config.GateConfig.GateMethod)
            {
                allowLargeFreqSteps = false;
            }
            m_ToronadoDigitalIf.MixMod = 0;
            m_Result.DecimationRatio = m_ToronadoDigitalIf.IQDecRate;
            ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();


            m_CaptureConfig.Reset();
            m_CaptureConfig.AcqType = ToronadoDmaDriver.AcqSource.IQAcq;
            m_CaptureConfig.Channels = 2;
            // Two channels per sample: with a decimation ratio of 4 the period is 2 * 4 /
            // SampleClockRate, that is eight sample clock periods.
            m_Result.ActualSamplePeriod = m_CaptureConfig.Channels * m_Result.DecimationRatio /
                                        ToronadoDigitalIf.SampleClockRate ;

            // Starts as the whole requested length; a pretrigger below takes its samples out of
            // this count.
            m_CaptureConfig.PostTriggerCount = (uint)m_Config.AcquisitionPoints;

            double triggerDelaySec = m_Config.TriggerDelaySec;
            double auxTriggerDelay = CalculateExtraTriggerDelay(m_Config, m_Result.ActualSamplePeriod);

            // With aux delay enabled the compensation is added to the requested delay; otherwise a
            // positive delay is replaced by the master/slave post-trigger delay for this trigger
            // type, and a zero or negative delay stays as requested.
            if (m_Config.TriggerConfig.EnableAuxTriggerDelay)
            {
                triggerDelaySec = triggerDelaySec + auxTriggerDelay;
            }
            else if (triggerDelaySec > 0.0)
            {
                triggerDelaySec = m_ToronadoTrigger.GetMasterSlavePostTriggerDelay(m_Config.TriggerConfig.TriggerType);
            }

            // The reported aux delay is the compensation minus the master/slave narrow delay,
            // whether or not aux delay is enabled.
            m_Result.AuxTriggerDelayInSecs = auxTriggerDelay - m_ToronadoTrigger.GetMasterSlaveTriggerDelayNarrow(m_Config.TriggerConfig.TriggerType);
            
            // Load in the new trigger delay value
            m_Result.TriggerDelayRemainderInSecs = 0;
            // A negative delay is a pretrigger and is realised by capturing samples before the
            // trigger.
            if (triggerDelaySec < 0)
            {
                // The limit is negative, sm_MaxPreTriggerCount samples before the trigger; a
                // request further back is clamped to it with a warning.
                double maxPretrigger = -sm_MaxPreTriggerCount * m_Result.ActualSamplePeriod;
                if (triggerDelaySec < maxPretrigger)
                {
                    insertWarning(ReportEnumType.RE_BinarySacq_BackEnd_Adjusted_Value, 
                        String.Format("SacqToronadoIQGenerator::LateConfigure() - Requested pretrigger delay of {0} sec exceeds acquisition constraints. Reducing delay to {1} sec",
                        triggerDelaySec.ToString(), maxPretrigger.ToString()));
                    triggerDelaySec = maxPretrigger;
                }

                // For example, an auto trigger of 0.1 s with a delay of -0.001 s becomes 0.101 s.
                if (m_Config.TriggerConfig.AutoTrigger > 0.0)
                {
                    // autotrigger happens after prior trigger, so need to adjust trigger time by the pretrigger delay
                    m_Config.TriggerConfig.AutoTrigger += -triggerDelaySec;
                }

                // Rounded to the nearest sample: a delay of -1.04 µs with a 0.1 µs period gives
                // (uint)(10.4 + 0.5) = 10 pretrigger samples.
                m_CaptureConfig.PreTriggerCount = (UInt32)(-triggerDelaySec / m_Result.ActualSamplePeriod + 0.5);
                // Pretrigger samples come out of the requested length, floored at zero: 1000
                // points with 10 pretrigger samples leave 990 after the trigger, while 10 points
                // with 20 pretrigger samples leave 0.
                if (m_CaptureConfig.PostTriggerCount > m_CaptureConfig.PreTriggerCount)
                {
                    m_CaptureConfig.PostTriggerCount -= m_CaptureConfig.PreTriggerCount;
                }
                else
                {
                    m_CaptureConfig.PostTriggerCount = 0;
                }
                // Store 10 ns that correspond to 10 us of PreTriggerDelay
                timingConfig.PreTriggerDelay = (uint)System.Math.Ceiling(-triggerDelaySec * ToronadoDigitalIf.SampleClockRate);

                // What the whole-sample pretrigger does not cover: -1.04 µs + 10 * 0.1 µs = -0.04
                // µs in the example above.
                m_Result.TriggerDelayRemainderInSecs = triggerDelaySec + (m_CaptureConfig.PreTriggerCount * m_Result.ActualSamplePeriod);
            }
            else
            {
                // Post-trigger delay is counted in sample clock periods, rounded up, and the
                // remainder is the delay minus those whole periods; at a clock rate of 1e8 per
                // second, 25.3 ns gives 3 counts and a remainder of 25.3 - 30 = -4.7 ns.
                timingConfig.PostTriggerDelay = (uint)System.Math.Ceiling(triggerDelaySec * ToronadoDigitalIf.SampleClockRate);
                m_Result.TriggerDelayRemainderInSecs = triggerDelaySec - timingConfig.PostTriggerDelay / ToronadoDigitalIf.SampleClockRate;
            }


            // Sweep length in sample clock periods, two channels times decimation per point: 2 * 4
            // * 1000 = 8000. The capture config and result share it, and ConfigureGate reads the
            // result copy, so it must be set before that call.
            timingConfig.SweepLength    = 2 * (ulong)m_Result.DecimationRatio * (ulong)m_Config.AcquisitionPoints;
            m_CaptureConfig.SweepLength = timingConfig.SweepLength;
            m_Result.SweepLength    = timingConfig.SweepLength;

            // Gate counts are written into m_Config.GateConfig here and handed to the gate
            // hardware later in SetupTrigger.
            ConfigureGate();

            m_ToronadoTrigger.SetupTiming(timingConfig);

            // allowLargeFreqSteps is false only for supersweep gating.
            if (!m_ToronadoDmaDriver.SetupCapture(m_CaptureConfig, allowLargeFreqSteps))
            {
                return false;
            }

            return status;
        }
        public override bool PreAlign(AbortHandler abortHandler)
        {
            bool isSuccessful = true;
            // The gain error is read only when IF bandwidth alignment is bound and corrections are
            // on; any exception fails the step and leaves the zero LateConfigure set. In wideband
            // mode the value is also handed to the creator.
            if (m_IfBwAlignment != null && m_Config.UseCorrections)
            {
                try
                {
                    m_AmpErrorsIfbwGain = m_IfBwAlignment.getGainError(abortHandler);
                }
                catch (Exception)
                {
                    isSuccessful = false;
                }
                if(isSuccessful && m_ToronadoWideBandIQCreator != null && 
                    m_ToronadoWideBandIQCreator.GoIntoWideBandMode(m_Config.IfBw, m_Config.IfWideMax))
                {
                    m_ToronadoWideBandIQCreator.AmpErrorsIfbwGain = m_AmpErrorsIfbwGain;
                }
            }
            return isSuccessful;
        }

        // configure trigger & gates for this acquistion - no parameters, but hardware parameter values that were loaded in by
        // verify trigger
        public override SacqReturnCODE SetupTrigger( AbortHandler abortHandler)
        {
            double videoScale = 0;
            double videoOffset = 0;


            // Trigger and gate setup must both succeed before video scaling is derived from the
            // loaded hardware state.
            if (!m_ToronadoTrigger.SetupTrigger(m_Config.TriggerConfig,abortHandler) ||
                !m_ToronadoGate.SetupGate(m_Config.GateConfig))
            {
                return SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
            }

            // Scale and offset come from front-end gain, start frequency flatness gain and the
            // PreAlign gain error summed, and are stored in the trigger config for video
            // triggering.
            bool factorStatus = m_ToronadoIQCompensator.LogMag_dBm_Factors(ref videoScale, ref videoOffset, m_Config.FeGain+m_Config.StartFreqRfFlatGain+m_AmpErrorsIfbwGain);

            if (!factorStatus)
            {
                return SacqReturnCODE.sacqReturnRESOURCE_MISSING;
            }

            m_Config.TriggerConfig.VideoScale = videoScale;
            m_Config.TriggerConfig.VideoOffset = videoOffset;
            // The overload detector is armed here and read back in PostAcquire.
            m_OverloadDetector.Arm();

            {
                if (!m_ToronadoGate.EnableGate(m_Config.GateConfig, abortHandler))
                {
                    return SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
                }
            }
            return SacqReturnCODE.sacqReturnOK;
        }


        // generate exciter pulses and wait for trigger
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            // The trigger call's own outcome is not checked; this step reports OK.
            m_ToronadoTrigger.ArmTrigger(m_Config.TriggerConfig,abortHandler);
            return SacqReturnCODE.sacqReturnOK;
        }


        // wait for the trigger period then verify that a trigger has occurred.
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            // A failed verification is passed through without signalling MeasuringStarted; the
            // matching MeasuringStopped comes in AutoRetrieval.
            SacqReturnCODE returnStatus = m_ToronadoTrigger.VerifyTrigger(m_Config.TriggerConfig,abortHandler);
            if (returnStatus != SacqReturnCODE.sacqReturnOK)
            {
                return returnStatus;
            }

            if (m_ToronadoTriggerOutRouter != null)
            {
                m_ToronadoTriggerOutRouter.MeasuringStarted();
            }

            return SacqReturnCODE.sacqReturnOK;
        }
        /// <summary>
        /// Returns false when config or result is missing; relies on m_CaptureConfig as
        /// LateConfigure left it.
        /// </summary>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool status = false;
            if (m_Config != null
                && m_Result != null)
                
            {
                if (m_ToronadoWideBandIQCreator != null && m_ToronadoWideBandIQCreator.GoIntoWideBandMode(m_Config.IfBw, m_Config.IfWideMax))
                {
                    status = m_ToronadoWideBandIQCreator.AutoRetrieval(abortHandler);
                    return status;
                }

                // The buffer is reallocated only when missing or smaller than TotalPoints,
                // otherwise resized in place to that length.
                if (m_RawData == null
                    || m_RawData.MaxLength < m_CaptureConfig.TotalPoints)
                {
                    m_RawData = MemoryManager.GetSegmentInt((int)m_CaptureConfig.TotalPoints);
                }
                else
                {
                    m_RawData.Resize((int)m_CaptureConfig.TotalPoints);
                }

                // The trigger router is told measuring stopped whether or not GetData succeeded.
                status = m_ToronadoDmaDriver.GetData(m_RawData, m_CaptureConfig.TotalPoints, true, abortHandler);

                if (m_ToronadoTriggerOutRouter != null)
                {
                    m_ToronadoTriggerOutRouter.MeasuringStopped();
                }

                // A result signal shorter than the requested points fails the retrieval, although
                // the data has already been read.
                if (((Signal)m_Result.Signal).Data.Length < m_Config.AcquisitionPoints)
                {
                    status = false;
                }

                if (status)
                {
                    // trace effect: trigger is placed between captured data points at this index, not at the trigger index as happens in
                    // old hardware
                    int triggerIndex;
                    // assume total points is a multiple of 2
                    triggerIndex = (int)((Int64)(((m_ToronadoDmaDriver.TriggerOffset & (~(UInt64)1))
                                        - m_CaptureConfig.PreTriggerPoints) + m_CaptureConfig.TotalPoints)
                                        % (Int64)(m_CaptureConfig.TotalPoints));
                                        
                    // The capture buffer is circular: triggerIndex is where the trace starts, the
                    // hardware trigger offset rounded down to even minus the pretrigger points,
                    // wrapped by adding TotalPoints before the modulo. With TotalPoints 2000 and
                    // 20 pretrigger points, offset 101 becomes 100 and gives 80, and offset 10
                    // gives (10 - 20 + 2000) % 2000 = 1990. For index 80 the 1920 values from
                    // there to the end go first.
                    int afterTriggerPoints = (int)m_CaptureConfig.TotalPoints - triggerIndex;

                    // cannot copy more points than are in the result trace
                    afterTriggerPoints = Math.Min(((Signal)m_Result.Signal).Data.Length, afterTriggerPoints);

                    // correct for cal and other gain corrections. Ensure only in normal IF, not IFMON

                    double totalGain = m_Config.FeGain + m_AmpErrorsIfbwGain;

                    // Values from triggerIndex to the buffer end fill the start of the signal,
                    // scaled by total gain; indices are shifted by the segment's lower bound
                    // because InnerArray is the backing array.
                    status = m_ToronadoIQCompensator.ScaleAndCopy(m_RawData.InnerArray(), triggerIndex + m_RawData.InnerLowerBound, afterTriggerPoints, m_Result.Signal, 0, totalGain);

                    // read pre trigger data
                    // Compute pre-trigger points
                    int preTriggerPoints = (int)m_CaptureConfig.TotalPoints - afterTriggerPoints;
                    //Ensure that we do not ever read more points from the result signal than we have room for in the output
                    //arrays.
                    preTriggerPoints = Math.Min(((Signal)m_Result.Signal).Data.Length - afterTriggerPoints, preTriggerPoints);

                    // Values at the buffer start, written after the wrap, follow them, capped by
                    // the room left in the signal: with triggerIndex 80 these are 80 values placed
                    // at signal offset 1920.
                    status = m_ToronadoIQCompensator.ScaleAndCopy(m_RawData.InnerArray(), m_RawData.InnerLowerBound, preTriggerPoints, m_Result.Signal, afterTriggerPoints, totalGain);

                    // actual acquire points should be acquisition points, there is a language problem when number of points is zero
                    m_Result.AcquiredPoints = m_Config.AcquisitionPoints;

                    m_Result.Signal.SamplePeriod = m_Result.ActualSamplePeriod;

                    // Set trigger interpolation time by multiplying the interpolation ratio by the sample period.
                    // Correct signs (e.g. don't subtract!).  For the future when we actually implement interpolation.
                    m_Result.TriggerInterpTimeInSecs = m_ToronadoFractionalTrigger.TriggerInterpolatorRatioForDecimatedClocks * m_Result.ActualSamplePeriod;

                    // Compensation runs on AcquiredPoints * 2 values, two per IQ point, after the
                    // copy and sample period are set.
                    m_IFFreqRespCompensator.Compensate(m_Result.Signal, m_Result.AcquiredPoints * 2);

                    // Update 322.5MHz scale factor
                    double calFactor = m_ToronadoIQCompensator.DeriveScaling(totalGain);
                    // The scaling derived from total gain is written to the calibration file datum
                    // on every successful narrowband retrieval.
                    SetCalFileDatum(calFactor);

                    // Receiver gain compensation takes the flatness at center out of the gain used
                    // for the copy.
                    double rcvrGainComMath = totalGain - m_Config.RfFlatnessAtCenter;
                    m_Result.ReceiverGainCompensation = m_ToronadoIQCompensator.DeriveADCScaling(rcvrGainComMath);
                }
            }

            return status;
        }

        public override bool PostAcquire()
        {
            // Reports the overload state armed in SetupTrigger and copies it into the result;
            // preselector overload is queried only when both preselector objects are bound and the
            // route passes through the preselector. This step returns true.
            bool status = true;

            // report overload status
            m_OverloadDetector.ReportStatus();
            m_Result.ADCOverRange = m_OverloadDetector.Overloaded;
		
            if ((m_rfpreselInputControl != null)
                && (m_rfPreselector != null)
		        && ((uint)RFPreselectorRouteSELECT.passPreselector == (uint)(m_rfPreselector.RFPreselectorRoute)))
            {
                // query and report RF preselector overload status
                m_rfpreselInputControl.QueryRFPreselOverloadStatus();
                m_rfpreselInputControl.ReportRFPreselOverloadStatus();
            }

            return status;
        }

        public override bool FinalPostProcess()
        {
            return true;
        }

        public override bool DoneWithHw()
        {
            return true;
        }

        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            // Fills the result fields LateConfigure would produce without touching hardware; the
            // sample period 2 * ratio / SampleClockRate matches the two-channel capture. Any
            // exception, including a result that is not an SacqIQResult, returns false and may
            // leave some fields already set.
            bool status = true;
            try
            {
                if (m_ToronadoWideBandIQCreator != null && 
                    m_ToronadoWideBandIQCreator.GoIntoWideBandMode(config.IfBw, config.IfWideMax))
                {
                    return m_ToronadoWideBandIQCreator.PreviewSetupData(config, result);
                }	
                SacqIQResult iqResult = (SacqIQResult)result;
            
                result.ActualVideoDecimation = LimitVideoDecimation(config);
                    result.ActualIFBW = m_ToronadoDigitalIf.PreviewIfBandwidth(config.IfBw, config.IfBwType);
                    result.ActualIFType = IFTypes.NBandIF;
                    result.DecimationRatio = m_ToronadoDigitalIf.PreviewIQDecRate(config.IfBw, config.IfBwType, result.ActualVideoDecimation);
                    iqResult.ActualSamplePeriod = 2 * result.DecimationRatio / ToronadoDigitalIf.SampleClockRate;
                    result.IfBwDelay = m_ToronadoDigitalIf.PreviewIfBwDelay(config.IfBw, config.IfBwType, SacqCaptureSELECT.sacqIQcapture);

				}
            catch (Exception)
            {
                status = false;
            }
            return status;
        }

    #region Preview functions
        public override double PreviewIfBandwidth(double  requestedBw,
                                                    double  requestedSampleTime,
                                                    IfBwTypeSELECT ifBwType,
                                                    bool    ifWideMax,
                                                    IFTypes   ifPath,
                                                    bool    arbitrary    )
        {
            // Returns 0 when the preview throws; the wideband creator answers when it is bound and
            // accepts the bandwidth.
            double actualBw = 0;
            try
            {
                if (m_ToronadoWideBandIQCreator != null && m_ToronadoWideBandIQCreator.GoIntoWideBandMode(requestedBw,ifWideMax))
                {
                    actualBw = m_ToronadoWideBandIQCreator.PreviewIfBandwidth(requestedBw, ifPath);
                }
                else
                {
                    actualBw = m_ToronadoDigitalIf.PreviewIfBandwidth(requestedBw, ifBwType);
                }
            }
            catch (Exception)
            {
                actualBw = 0.0;
            }

            return actualBw;
        }
    #endregion // Preview functions

        public override void ClearAlignments()
        {
            // clear all alignments.
            if (m_IfBwAlignment != null)
            {
                m_IfBwAlignment.Clear();
            }
        }
        /// <summary>
        /// Each row change handler keeps only its narrowband row and ignores every other row of its
        /// table.
        /// </summary>
        void DigitalIfPathDelaysRowChanged(object sender, CalFileChangedEventArgs e)
        {
                if (e.Index != (uint)DigitalIfPathPERows.DifNarrowBandwidthDelay)
                {
                    return;
                }
            m_DifNarrowBandwidthDelay = e.Value;
        }

		void DigitalIfPathVideoTriggerDelaysAnalogRowChanged(object sender, CalFileChangedEventArgs e)
		{
			if (e.Index != (uint)DigitalIfPathVideoTriggerDelaysAnalogRows.DifNarrowBandwidthVideoTriggerDelayAnalog)
			{
				return;
			}
			m_DifNarrowBandwidthVideoTriggerDelayAnalog = e.Value;
		}

		void DigitalIfPathVideoTriggerDelaysDigitalRowChanged(object sender, CalFileChangedEventArgs e)
		{
			if (e.Index != (uint)DigitalIfPathVideoTriggerDelaysDigitalRows.DifNarrowBandwidthVideoTriggerDelayDigital)
			{
				return;
			}
			m_DifNarrowBandwidthVideoTriggerDelayDigital = e.Value;
		}

        /// <summary>
        /// Manual mode returns the configured value unchanged. Auto mode picks 1 with analog demod
        /// on, 2 for flat-top filters up to 3 MHz and 1 otherwise: flat-top at 1 MHz with demod off
        /// gives 2, Gaussian at 1 MHz gives 1.
        /// </summary>
        private int LimitVideoDecimation(SacqBaseConfig config)
        {
            int videoDecimation = config.VideoDecimation;

            if (config.VideoDecimationMode == AutoManual.Auto)
            {
                if (m_ToronadoAnalogDemodControl.GetDemodStatus())
                {
                    videoDecimation = 1;
                }
                else if (config.IfBwType == IfBwTypeSELECT.ifbwFLATTOP &&
                         config.IfBw <= m_videoDecBWLimit)
                {
                    videoDecimation = 2;
                }
                else
                {
                    videoDecimation = 1;
                }
            }

            return videoDecimation;
        }

        /// <summary>
        /// Delay in seconds that LateConfigure adds to the trigger delay when aux delay is enabled.
        /// Periodic and pseudo-external triggers are treated as their frame sync source so the path
        /// delays match that source; sync modes not listed leave the type unchanged.
        /// </summary>
        private double CalculateExtraTriggerDelay(SacqBaseConfig config, double samplePeriod)
        {
            double extraDelay = 0;
            TriggerSource triggerType = config.TriggerConfig.TriggerType;
            if (triggerType == TriggerSource.PERIODIC || 
                triggerType == TriggerSource.PSEUDOEXTERNAL)
            {
                switch (config.TriggerConfig.FrameSyncMode)
                {
                    case PeriodTrigSyncSource.FrameSyncGSM:
                        triggerType = TriggerSource.FRAMEgsm;
                        break;
                    case PeriodTrigSyncSource.FrameSyncEDGE:
                        triggerType = TriggerSource.FRAMEedge;
                        break;
                    case PeriodTrigSyncSource.FrameSyncNADC:
                        triggerType = TriggerSource.NADCpdc;
                        break;
                    case PeriodTrigSyncSource.FrameSyncVideo:
                        triggerType = TriggerSource.VIDEO;
                        break;
                }
            }

            // The IF flatness delay is removed first, converted from samples: 16 samples at a 0.1
            // µs period subtract 1.6 µs.
            extraDelay -= m_IFFreqRespCompensator.IfFlatnessDelayCount * samplePeriod;

            // Video triggers get the system path delay but not the IF bandwidth delay.
            if (ToronadoTrigger.SystemPathDelayCompRequired(triggerType))
            {
                if (triggerType != TriggerSource.VIDEO)
                {
                    extraDelay += m_ToronadoDigitalIf.PreviewIfBwDelayInSec(config.IfBw, config.IfBwType, SacqCaptureSELECT.sacqIQcapture);
                }

                extraDelay += m_SystemDelayCompensator.GetSystemDelay(triggerType);
            }

			// Add in delay required by trigger source/path  
			if (triggerType == TriggerSource.VIDEO)
			{
				// Video triggers add the analog delay as seconds and the digital delay as samples;
				// every other type adds the narrowband path delay.
				extraDelay += m_DifNarrowBandwidthVideoTriggerDelayAnalog;
				extraDelay += m_DifNarrowBandwidthVideoTriggerDelayDigital * samplePeriod;  //= 0 delta for 3.9 release
			}
			else
			{
            extraDelay += m_DifNarrowBandwidthDelay;
			}
			return extraDelay;
		}

        // Last minute adjustment to gate count, taking into account pretrigger delays since we don't officially support negative gate delays.
        private void ConfigureGate()
        {
            // Converts each gate duration to sample clock counts, rounded up, into a new array
            // that replaces earlier counts; with no durations nothing changes.
            if (m_Config.GateConfig.GateDurationsSec != null &&
                m_Config.GateConfig.GateDurationsSec.Length != 0)
            {
                m_Config.GateConfig.GateDurationsCount = new UInt32[m_Config.GateConfig.GateDurationsSec.Length];
                ulong totalGatingSamples = 0;
                for (int i = 0; i < m_Config.GateConfig.GateDurationsSec.Length; ++i)
                {
                    UInt32 gateCounts = (UInt32)Math.Ceiling(m_Config.GateConfig.GateDurationsSec[i] * ToronadoDigitalIf.SampleClockRate);

                    // Apply pretrigger delay to first gate.  
                    // The first gate in the gate schedule must not be a gap.
                    if (i == 0 
                        && m_Config.TriggerDelaySec < 0.0)
                    {
                        // Ceiling of a negative product rounds toward zero: -20.4 becomes -20.
                        gateCounts += (UInt32)Math.Ceiling(m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);   // negative value
                    }

                    totalGatingSamples += gateCounts;

                    // Update the last gate to account for rounding errors in the durations.
                    if (i == m_Config.GateConfig.GateDurationsCount.Length - 1)
                    {
                        // The last gate absorbs the difference between SweepLength and the running
                        // total, which already includes the last gate here: counts summing to 300
                        // against a sweep of 320 make the last gate 20 counts longer.
                        UInt32 roundingError = (UInt32)(m_Result.SweepLength - totalGatingSamples);
                        if (roundingError > 0)
                        {
                            gateCounts += roundingError;
                        }
                    }

                    m_Config.GateConfig.GateDurationsCount[i] = gateCounts;
                }
            }
        }
    }
}
