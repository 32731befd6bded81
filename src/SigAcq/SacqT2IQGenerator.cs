using System;
using Agilent.Physics;
using Agilent.SAPhysics.BBIQ;

namespace HADS.SigAcq
{
	//
	// Summary:
	//     Encapulates the division of labor in the IQ generation process across a set
	//     of cooperating IQ hardware
	public class SacqT2IQGenerator : SacqIQGenerator
    {
		//
		// Description:
		//     Maximum IF bandwidth that can be sampled by the data interface with option
		//     DP2 and without option H21.
		protected const double sm_MaxIFBW_DIF25 = 2.5e7;

		//
		// Description:
		//     Maximum IF bandwidth that can be sampled by the data interface with option
		//     DP2 and with option H21.
		protected const double sm_MaxIFBW_DIF40 = 40e6;

		//
		// Description:
		//     Upper limit for the video decimation rate defined by analog demodulator control.
		private const double sm_videoDecBWLimit = 3e6;

		//
		// Description:
		//     Calcultion constants
		private const double sm_OverSampleRatio = 1.25;

		private const double sm_flatTopBwRatio = 1.65;
		private const double sm_MediumBandIFBWThesholdInHz = 10e6;
		private const double sm_MediumBandSampleRateInHz = 15e6;
		private const double sm_WideBandIFBWInHz = 25e6;
		private const double sm_WideBandSampleRateInHz = 45e6;
		private const double sm_DIF40SampleRateInHz = 60e6;

		//
		// Description:
		//     Maximum IF bandwidth that can be sampled by the BBIF1 data interface.
		private const double sm_MaxIFBW_DIF10 = 10e6;

		//
		// Description:
		//     The max sample rate achievable by the BBIF1 data interface.
		private const double sm_MaxSampleRate_DIF10 = 12.5e6;

		//
		// Description:
		//     The max sample rate achievable by the data interface with option DP2 and without
		//     option H21.
		private const double sm_MaxSampleRate_DIF25 = 31.25e6;

		//
		// Description:
		//     The max sample rate achievable by the data interface with option DP2 and with
		//     option H21.
		private const double sm_MaxSampleRate_DIF40 = 50e6;

		//
		// Description:
		//     The min sample rate achievable by the data interface.
		private const double sm_MinSampleRate = 10.0;

		private const int sm_minimumShortNyquistTaps = 16;
		private const int sm_maximumShortNyquistTaps = 256;
		private const double sm_filterConstant = 6.592;
		private const double sm_bwToAcqPtsRatioThreshold = 50.0;

		/// <summary>
		/// The number of additional samples to be added when calculating the sync trigger delay if the 
		/// trigger is the T/R
		/// </summary>
		private const double sm_hierarchicalSyncAdditionalSamples = 40;

		//
		// Description:
		//     Latch used to select the source of data that will be stored into the acquisition
		//     memory ahead of the DSP.
		public Latch ml_CaptureMemorySelect;

		//
		// Description:
		//     Used to reset that DSP capture memory.
		public Latch ml_CaptureMemoryReset;

		//
		// Description:
		//     Latch used to select the source of the IF signal: the data interface or demodulation
		//     generator.
		public Latch ml_DifSourceSelect;

		//
		// Description:
		//     Latch used to select the source of the IF signal: the DIF DSP or nothing.
		public Latch ml_AdcSelect;

		/// <summary>
		/// Used to select the output of the TSP
		/// </summary>
		public Latch ml_ReconSourceSelect;

		//
		// Description:
		//     Fifo Reset latch
		public Latch ml_DifFifoReset;

		/// <summary>
		/// Provides control over the ReSync and the DifDspEnable
		/// </summary>
		public Latch ml_ReSyncDifDspEnable;

		//
		// Description:
		//     The ToronadoReceiver hardware module for this object.
		protected T2Receiver m_T2Receiver;

		//
		// Description:
		//     The FeldsparT2Trigger hardware module for this object.
		protected FeldsparT2Trigger m_FeldsparT2Trigger;

		//
		// Description:
		//     The IfBwSwitchingGain hardware module for this object.
		protected IfBwSwitchingGain m_IfBwAlignment;

		//
		// Description:
		//     The DifCapabilitiesManager hardware module for this object.
		protected DifCapabilitiesManager m_DifCapabilitiesManager;

		protected FeldsparIfFreqRespCompensator m_DIF25FreqRespCompensator;

		protected FeldsparIfFreqRespCompensator m_DIF40FreqRespCompensator;

		protected WidebandRFtoIFCompensator m_DIF25RFtoIFCompensator;

		protected WidebandRFtoIFCompensator m_DIF40RFtoIFCompensator;

		//
		// Description:
		//     Software gain multiplier used to compensate the scaling introduced when the
		//     receiver gain needs to be increased to compensate for the peak amplitude error.
		protected double m_RxGainCompensation;

		//
		// Description:
		//     Gain adjust used to compensate for the peak amplitude error caused by IF BW
		//     switch.
		protected double m_AmpErrorsIfbwGain;

		//
		// Description:
		//     Current trigger delay used to compensate for the signal loss of the ref10Meg.
		protected double m_CurrentRef10TriggerDelay;

		//
		// Description:
		//     Reset the data interface fifo when analog demodulation is enabled.
		protected bool m_ResetDifFifoForAnalogDemod;

		//
		// Description:
		//     IQ acquisition configuration.
		protected SacqIQConfig m_IQConfig;

		//
		// Description:
		//     IQ acquisition result.
		protected SacqIQResult m_IQResult;

		/// <summary>
		/// Hardware object controlling the route of the signal from the AIF to the DIF.
		/// </summary>
		private SAAifSignalRoute m_AifSignalRoute;

		/// <summary>
		/// The IF digital control hardware module for this object.
		/// </summary>
		private ToronadoDigitalIf m_DigitalIf;

		/// <summary>
		/// The DMA driver control hardware module for this object.
		/// </summary>
		private ToronadoDmaDriver m_DmaDriver;

		/// <summary>
		/// The ADC dither object.
		/// </summary>
		private AdcDither m_AdcDither;

		/// <summary>
		/// The T2 DIF25 fractional trigger to adjust the boundary between ADC and DSP clock
		/// domains.
		/// </summary>
		private ReceiverFractionalTrigger m_T2Dif25FractionalTrigger;

		/// <summary>
		/// The T2 DIF40 fractional trigger to adjust the boundary between ADC and DSP clock
		/// domains.
		/// </summary>
		private ReceiverFractionalTrigger m_T2Dif40FractionalTrigger;

		/// <summary>
		/// The OverloadDetector object.
		/// </summary>
		private OverloadDetector m_OverloadDetector;

		/// <summary>
		/// Instance of the DigitalBusOut object.
		/// </summary>
		private DigitalBusOut m_DigitalBusOut;

		/// <summary>
		/// Instance of the HWCapabilitiesContainer object.
		/// </summary>
		private HWCapabilitiesContainer m_HWCapabilitiesContainer;

		/// <summary>
		/// Instance of the trigger out router, if this project is using it.
		/// </summary>
		private TriggerOutRouter m_TrigOutRouter;

		/// <summary>
		/// Instance of the hardware object that models the analog demodulator control.
		/// </summary>
		private ToronadoAnalogDemodControl m_ToronadoAnalogDemodControl;

		/// <summary>
		/// Instance of the software filter to be applied to the data
		/// </summary>
		private SoftwareFilter m_swFilter;

		/// <summary>
		/// Instance of the system delay compensator.
		/// </summary>
		private SystemDelayCompensator m_SystemDelayCompensator;

		private FeldsparT2PreFilterFreqRespCompensator m_PreFilterFreqRespCompensator;

		private FeldsparWBDIFRfFreqRespCompensator m_RfFreqRespCompensator;

		private ToronadoIfBwTables m_IfBwInfoTable;

		/// <summary>
		/// Instance of the hardware module that enables/disables external RF preselector.
		/// </summary>
		RFPreselInputControl m_rfpreselInputControl;

		/// <summary>
		/// Instance of the hardware module representing RF preselector.
		/// </summary>
		RFPreselector m_rfPreselector;

		/// <summary>
		/// Bandwidth option active
		/// </summary>
		private DifCapabilitiesManager.BandwidthOptions m_BandwidthOption;

		/// <summary>
		/// This constructor configures the the object for an IQ acquisition mode.
		/// </summary>
		public SacqT2IQGenerator()
		{
            // Interface to FELDSPAR is mandatory for this object to be used.
            m_T2Receiver = null;

			m_BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B10;
			m_RxGainCompensation = 1.0;
			this.m_ResetDifFifoForAnalogDemod = true;
			m_IfBwInfoTable = new ToronadoIfBwTables();
		}

		public DifCapabilitiesManager.BandwidthOptions BandwidthOption
		{
			set
			{
				m_BandwidthOption = value;
			}
			get
			{
				return m_BandwidthOption;
			}
		}

		/// <summary>
		/// Reset the data interface fifo when analog demodulation is enabled
		/// </summary>
		public bool ResetDifFifoForAnalogDemod
		{
			set
			{
				m_ResetDifFifoForAnalogDemod = value;
			}
			get
			{
				return m_ResetDifFifoForAnalogDemod;
			}
		}

		public double MaximumSupportedSampleRate
		{
			get
			{
				double maximumSupportedSampleRate = 0.0;

				switch (BandwidthOption)
				{
					case DifCapabilitiesManager.BandwidthOptions.B10:
						maximumSupportedSampleRate = sm_MaxSampleRate_DIF10;
						break;
					case DifCapabilitiesManager.BandwidthOptions.B25:
						maximumSupportedSampleRate = sm_MaxSampleRate_DIF25;
						break;
					case DifCapabilitiesManager.BandwidthOptions.B40:
						maximumSupportedSampleRate = sm_MaxSampleRate_DIF40;
						break;
				}

				return maximumSupportedSampleRate;
			}
		}

		public double MaximumSupportedIFBW
		{
			get
			{
				double maximumSupportedIFBW = 0.0;

				switch (BandwidthOption)
				{
					case DifCapabilitiesManager.BandwidthOptions.B10:
						maximumSupportedIFBW = sm_MaxIFBW_DIF10;
						break;
					case DifCapabilitiesManager.BandwidthOptions.B25:
						maximumSupportedIFBW = sm_MaxIFBW_DIF25;
						break;
					case DifCapabilitiesManager.BandwidthOptions.B40:
						maximumSupportedIFBW = sm_MaxIFBW_DIF40;
						break;
				}

				return maximumSupportedIFBW;
			}
		}

		public override bool ValidHardware
		{
			get
			{
				bool ret = true;

				// A missing trigger module does not invalidate the hardware.
				if (m_FeldsparT2Trigger != null)
				{
					ret = ret && m_FeldsparT2Trigger.ValidHardware;
				}

				return ret;
			}
		}

		public override SacqBaseConfig CurrentConfig
		{
			get
			{
				return IQConfig;
			}
		}
		public override SacqBaseResult CurrentResult
		{
			get
			{
				return IQResult;
			}
		}

		public override DeepCaptureInfo CurrentCaptureInfo
		{
			get 
			{
				if (m_T2Receiver != null)
					return m_T2Receiver.CurrentCaptureInfo;
				return null;
			}
		}

		protected virtual SacqIQConfig IQConfig
		{
			get
			{
				return m_IQConfig;
			}
		}

		protected virtual SacqIQResult IQResult
		{
			get
			{
				return m_IQResult;
			}
		}

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
			m_T2Receiver = hwMgr.GetHardware("T2Receiver") as T2Receiver;
			m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
			m_FeldsparT2Trigger = hwMgr.GetHardware("FeldsparT2Trigger") as FeldsparT2Trigger;
			m_IfBwAlignment = (IfBwSwitchingGain)hwMgr.GetHardware("IfBwSwitchingGain");
			m_DigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            m_DmaDriver = hwMgr.GetHardware("ToronadoDmaDriver") as ToronadoDmaDriver;
			m_AdcDither = (AdcDither)hwMgr.GetHardware("AdcDither");
			m_OverloadDetector = hwMgr.GetHardware("T2IQOverloadDetector") as OverloadDetector;
			m_DigitalBusOut = hwMgr.GetHardware("DigitalBusOut") as DigitalBusOut;
			m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
			m_TrigOutRouter = hwMgr.GetHardware("FeldsparT2TriggerOutRouter") as TriggerOutRouter;
			m_ToronadoAnalogDemodControl = (ToronadoAnalogDemodControl)hwMgr.GetHardware("ToronadoAnalogDemodControl");
			m_SystemDelayCompensator = hwMgr.GetHardware("SystemDelayCompensator") as SystemDelayCompensator;
			m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerT2") as DifCapabilitiesManager;
			m_swFilter = hwMgr.GetHardware("T2SoftwareFilter") as SoftwareFilter;
			m_DIF25FreqRespCompensator = hwMgr.GetHardware("FeldsparT2DIF25FreqRespCompensator") as FeldsparIfFreqRespCompensator;
			m_DIF40FreqRespCompensator = hwMgr.GetHardware("FeldsparT2DIF40FreqRespCompensator") as FeldsparIfFreqRespCompensator;
			m_DIF25RFtoIFCompensator = hwMgr.GetHardware("FeldsparT2DIF25RFtoIFCompensator") as WidebandRFtoIFCompensator;
			m_DIF40RFtoIFCompensator = hwMgr.GetHardware("FeldsparT2DIF40RFtoIFCompensator") as WidebandRFtoIFCompensator;
			m_PreFilterFreqRespCompensator = hwMgr.GetHardware("FeldsparT2PreFilterFreqRespCompensator") as FeldsparT2PreFilterFreqRespCompensator;
			m_RfFreqRespCompensator = hwMgr.GetHardware("FeldsparT2RfFreqRespCompensator") as FeldsparWBDIFRfFreqRespCompensator;
			m_T2Dif25FractionalTrigger = hwMgr.GetHardware("T2Dif25FractionalTrigger") as ReceiverFractionalTrigger;
			m_T2Dif40FractionalTrigger = hwMgr.GetHardware("T2Dif40FractionalTrigger") as ReceiverFractionalTrigger;
			m_rfpreselInputControl = hwMgr.GetHardware("InputControl") as RFPreselInputControl;
			m_rfPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;
            m_BusCtrl = hwMgr.GetHardware("ILBControl") as ILBControl;
			ml_CaptureMemorySelect.Bind(hwMgr);
			ml_CaptureMemoryReset.Bind(hwMgr);
			ml_DifSourceSelect.Bind(hwMgr);
			ml_AdcSelect.Bind(hwMgr);
			ml_ReconSourceSelect.Bind(hwMgr);
			ml_DifFifoReset.Bind(hwMgr);
			ml_ReSyncDifDspEnable.Bind(hwMgr);
		}

		public override void Init()
		{
			this.AddSupportedRequest("IQPairs");

			if (m_T2Receiver != null && m_T2Receiver.ReceiverApi != null)
			{
				// Receiver flatness is set for the widest path, 40 MHz.
				m_T2Receiver.ReceiverApi.FlatBandwidth = sm_MaxIFBW_DIF40;
			}

			if (m_DIF25RFtoIFCompensator != null)
			{
				m_DIF25RFtoIFCompensator.FlatBandwidth = sm_WideBandIFBWInHz;
			}

			if (m_DIF40RFtoIFCompensator != null)
			{
				m_DIF40RFtoIFCompensator.FlatBandwidth = sm_MaxIFBW_DIF40;
			}
		}

		public override bool SupportedAcquisition(SacqBaseConfig config)
		{
			if (config.SacqReqType == SacqReqTypes.IQAcq || config.SacqReqType == SacqReqTypes.RepeatedIQAcq)
			{
				// Auto and analog IF types are left to other generators.
				if ((config.IFType != IFTypes.Auto) && (config.IFType != IFTypes.AnalogDefault) &&
                    (config.IFType != IFTypes.AnalogWideBand))
				{
					return true;
				}
			}

			return false;
		}

		public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
		{
			bool retn = true;

            try
            {
                // A bad config type is reported as false, but the trigger shutdown below still
                // runs, with the trigger config of the config passed in.
                SetConfig(config);
                SetResult(result);
            }
            catch (InvalidCastException)
            {
                retn = false;
            }

            if (m_FeldsparT2Trigger != null)
			{
				m_FeldsparT2Trigger.ShutdownTrigger(config.TriggerConfig);
			}
        	if (m_BusCtrl != null)
            {
                m_BusCtrl.SyncIo();
            }
            return retn;
		}

		public override bool NextConfigure(SacqBaseConfig config, SacqBaseResult result, int loopCount)
		{
			// The config from EarlyConfigure is reused on loop 0.
			if (loopCount > 0)
            {
				SetConfig(config);
			}
			return base.NextConfigure(config, result, loopCount);
		}

		public override bool LateConfigure(AbortHandler abortHandler)
		{
			bool retn = true;

			// Determine the amplitude error based on the IFBW for the 70 MHz path only.
			m_AmpErrorsIfbwGain = 0;

			// SetupReceiver also routes the IF signal and fixes the channel filter fields in
			// IQConfig; the decimation and timing steps below read the config it leaves behind.
			if (!SetupReceiver(IQConfig, IQResult))
			{
				return false;
			}

			// This divides by the rate the receiver reports for channel 0; AutoRetrieval later
			// overwrites the period with the rate actually used.
			IQResult.ActualSamplePeriod = 1 / m_T2Receiver.ReceiverApi.GetSampleRate(0);

			HadsHardwareSettling.Instance.RBWSettlingTimeSec = 0;

			m_DigitalIf.CurrentAcquisitionType = IQConfig.SacqReqType;

            IQResult.ActualVideoDecimation = LimitVideoDecimation(IQConfig);

            IQResult.DecimationRatio = ComputeDecimationRate(IQConfig);

			ToronadoTrigger.TimingConfig tTiming = new ToronadoTrigger.TimingConfig();
			// The sweep length counts two clock periods per decimated sample. Example: ratio 4 and
			// 1000 points gives 8000. The casts reinterpret a negative ratio or point count as a
			// huge unsigned value.
			tTiming.SweepLength = 2UL * (ulong)IQResult.DecimationRatio * (ulong)IQConfig.AcquisitionPoints;
			tTiming.CompLeadDelay = (uint)(IQConfig.CompLeadDelayForChirp);
			tTiming.CompLagDelay = (uint)(IQConfig.CompLagDelayForChirp);
			m_FeldsparT2Trigger.SetupTiming(tTiming);

			ReceiverFractionalTrigger rt = null;
			if (IQConfig.IFType == IFTypes.DigitalWideBand)
			{
				rt = m_T2Dif40FractionalTrigger;
			}
			else
			{
				rt = m_T2Dif25FractionalTrigger;
			}
			if (rt != null)
			{
				rt.SetupPulseStretcherForMeas(true);
			}

			return retn;
		}

		public override bool PreAlign(AbortHandler abortHandler)
		{
			bool retn = true;
			if (IQConfig.UseCorrections && (m_IfBwAlignment != null))
			{
				try
				{
					if (IQConfig.IFType != IFTypes.DigitalWideBand)
					{
						m_AmpErrorsIfbwGain = m_IfBwAlignment.getGainError(abortHandler, true);
					}
				}
				catch (Exception)
				{
					retn = false;
				}
			}
			return retn;
		}

		public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
		{
			double videoScale = 1.0;
			double videoOffset = 0.0f;

			// Compensate the receiver gain only once per acquisition.
			m_RxGainCompensation = m_T2Receiver.ComputeGainCompensation(
                IQConfig.FeGain - m_T2Receiver.ReceiverApi.FlatnessVideoShift + m_AmpErrorsIfbwGain);
			IQConfig.TriggerConfig.ReceiverALevelCompensation = m_RxGainCompensation;

            TriggerSource tDelayComputationTriggerType = IQConfig.TriggerConfig.TriggerType;
            // For external triggers, the delay tables are indexed by the frame-sync source
            // instead. Sync modes not listed keep the external type.
            if ((tDelayComputationTriggerType == TriggerSource.External) ||
				(tDelayComputationTriggerType == TriggerSource.ExternalWithSync))
			{
				switch (IQConfig.TriggerConfig.FrameSyncMode)
				{
					case PeriodTrigSyncSource.Internal:
						tDelayComputationTriggerType = TriggerSource.Internal;
						break;
					case PeriodTrigSyncSource.Lan:
						tDelayComputationTriggerType = TriggerSource.Gpib;
						break;
					case PeriodTrigSyncSource.VideoTrig:
						tDelayComputationTriggerType = TriggerSource.Video;
						break;
					case PeriodTrigSyncSource.AoTimerTrig:
						tDelayComputationTriggerType = TriggerSource.EssentialIF;
						break;
					case PeriodTrigSyncSource.BackPlaneTrig:
						tDelayComputationTriggerType = TriggerSource.LineTrigger;
						break;
					case PeriodTrigSyncSource.GetFrameSyncFromFPGA:
						tDelayComputationTriggerType = TriggerSource.FpgaFrameSync;
						break;
				}
            }

			// The extra 40-sample latency is written to the receiver only for hierarchical sync on
			// a Gpib trigger with predicted delay applied.
			if (IQConfig.TriggerConfig.CurrentSyncRoute == SyncConfig.SyncHierarchical &&
				IQConfig.TriggerConfig.TriggerType == TriggerSource.Gpib &&
				IQConfig.TriggerConfig.ApplyPredictedTriggerDelay == true)
			{
				m_T2Receiver.ReceiverApi.ReceiverApi.HierarchicalSyncLatency = sm_hierarchicalSyncAdditionalSamples;
			}

			//Setup the Trigger Latency values
			IQConfig.TriggerConfig.TriggerLatencyAdjust = m_SystemDelayCompensator.GetIQTriggerLatency(IQConfig.IFType, tDelayComputationTriggerType);
			// The ref10 delay is stored on the object and is not read in this class.
			m_CurrentRef10TriggerDelay = m_SystemDelayCompensator.GetSyncRef10SystemDelay
                (IQConfig.IFType, tDelayComputationTriggerType, IQConfig.SampleTime);

			IQConfig.TriggerConfig.TriggerMode = TriggerModeEnum.Normal;
			if (!m_FeldsparT2Trigger.SetupTrigger(IQConfig.TriggerConfig, 0, abortHandler))
			{
				return SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
			}

			// The gain compensation and trigger scaling will be successively applied to these values.
			IQConfig.TriggerConfig.VideoScale = videoScale;
			IQConfig.TriggerConfig.VideoOffset = videoOffset;

			if (null != m_rfPreselector)
			{
				// Preselector presence is tested, but it is the input control that is called; the
				// two are bound separately.
				m_rfpreselInputControl.ResetHardwareOverload();
			}

			if (null != m_DigitalBusOut)
			{
				m_DigitalBusOut.ResetMessengerFIFO();
			}

			if (m_T2Receiver != null)
			{
				// Applying only the receiver leaves it unstarted. This is used for holdoff and
				// delay alignment runs.
				if (IQConfig.TriggerConfig.ApplyReceiverOnly == true)
				{
					// We need to apply only the receiver in the case of Trigger Holdoff determination and det/trig delay alignment
					m_T2Receiver.ReceiverApi.ReceiverApi.Apply();
				}
				else
				{
					m_T2Receiver.Start(true);
				}
			}

			if (IQConfig.TriggerConfig.ApplyPredictedTriggerDelay == true)
			{
				if (IQConfig.TriggerConfig.TriggerType != TriggerSource.Gpib)
				{
					IQResult.SyncTriggerDelayInSecs = m_FeldsparT2Trigger.PredictedTriggerDelay(IQConfig.TriggerConfig);
				}
				else  // the trigger is the T/R change resulting in additional 40 samples
				{
					// The T/R path counts the delay in samples first: 40, plus the user's negative
					// delay converted to samples, plus transit delay. The total is then divided by
					// the channel-0 rate. Example: 40 + 10 samples at 50 MHz gives 1 µs.
					double hierachicalSyncLatency = sm_hierarchicalSyncAdditionalSamples;
					if (IQConfig.TriggerConfig.TriggerDelaySec < 0)
					{
						//if the time is negative then we need to account for the negative delay added by the user
						// we convert the negative time (which is negative) using the sampling rate
						hierachicalSyncLatency += -1 * IQConfig.TriggerConfig.TriggerDelaySec * ((Agilent.CommonBaseband.HWControl.ReceiverSettings)m_T2Receiver.ReceiverApi.ReceiverApi).Channels[0].SampleRate;
					}

					//then we add the other delays
					IQResult.SyncTriggerDelayInSecs = hierachicalSyncLatency + m_T2Receiver.ReceiverApi.ReceiverApi.EstimateTransitDelay(0);
					IQResult.SyncTriggerDelayInSecs *= 1 / ((Agilent.CommonBaseband.HWControl.ReceiverSettings)m_T2Receiver.ReceiverApi.ReceiverApi).Channels[0].SampleRate;
				}
			}

			// The sign is flipped on every path, including when no delay was predicted, so callers
			// always receive the negated delay.
			IQResult.SyncTriggerDelayInSecs *= -1.0;

			return SacqReturnCODE.sacqReturnOK;
        }

		public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
		{
			if (m_FeldsparT2Trigger.ArmTrigger(IQConfig.TriggerConfig, 0, abortHandler))
			{
				return SacqReturnCODE.sacqReturnOK;
			}
			return SacqReturnCODE.sacqReturnFAILURE;
		}

		public override SacqReturnCODE ArmNextTrigger(AbortHandler abortHandler, int loopCount)
		{
			// Single acquisitions and the first loop are armed by ArmTrigger; only later loops of
			// a repeated config re-trigger the receiver here.
			if (((IQConfig is SacqRepeatedIQConfig) == false) || loopCount == 0)
			{
				// The first loop is taken care of by the arm in ::ArmTrigger
				return SacqReturnCODE.sacqReturnOK;
			}
            // Get a handle to the repeated config
			SacqRepeatedIQConfig repeatedConfig = (SacqRepeatedIQConfig)IQConfig;

			// Arm the trigger for the next blocksize of this iteration
			m_T2Receiver.ReceiverApi.ReceiverApi.Trigger();

			return SacqReturnCODE.sacqReturnOK;
		}

		public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
		{
			SacqReturnCODE ret = SacqReturnCODE.sacqReturnRESOURCE_MISSING;
			if (m_FeldsparT2Trigger != null && m_T2Receiver != null)
			{
				ret = m_FeldsparT2Trigger.VerifyTrigger(IQConfig.TriggerConfig, 0, abortHandler);
			}
			// Zero is sacqReturnOK; the trigger-out router is started only after a successful
			// verify.
			if ((ret == 0) && (m_TrigOutRouter != null))
			{
				m_TrigOutRouter.MeasuringStarted();
			}
			return ret;
		}

		public override SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
		{
			return VerifyTrigger(abortHandler);
		}

		public override bool AutoRetrieval(AbortHandler abortHandler)
		{
			bool retn = false;
			if ((IQConfig != null) && (IQResult != null) && (m_T2Receiver != null))
			{
				SacqReceiverChannelResult results = new SacqReceiverChannelResult();
                // With the software filter on, the receiver writes into the filter's input buffer.
                // FilterData then writes the filtered samples into IQResult.Signal.
                if (m_swFilter != null && m_swFilter.Enabled)
                {
                    results.ReceiverSignal = m_swFilter.InputSignal;
                }
                else
                {
                    results.ReceiverSignal = IQResult.Signal;
                }

				if (m_T2Receiver.CurrentConfig != null)
				{
					// The AutoScaling of the calfile filter (fast) was done in the monitor action
					// when the acquisition configuration was done.
					m_T2Receiver.CurrentConfig.ReceiverChannelConfigArray[0].GainCompensation = m_RxGainCompensation;
				}

				retn = m_T2Receiver.GetData(0, results, abortHandler);

				if (m_TrigOutRouter != null)
				{
					// Stop the generation of the Trigger Out pulse
					m_TrigOutRouter.MeasuringStopped();
				}

				// Sort out to display the samples, once read from the buffer.
				if (m_swFilter != null && m_swFilter.Enabled)
				{
					m_swFilter.FilterData(IQResult.Signal);
					results.ReceiverSignal = IQResult.Signal;
				}
				// A missing rate is replaced by the receiver minimum, so the else branch below is
				// not reached.
				if (results.SampleRate <= 0)
				{
					results.SampleRate = m_T2Receiver.MinSampleRate;
				}

				IQResult.AcquiredPoints = results.AcquiredPoints;
				IQResult.ActualIFBW = PreviewIfBandwidth(IQConfig.IfBw, IQConfig.SampleTime, IQConfig.IfBwType, IQConfig.IfWideMax, IQConfig.IFType, IQConfig.ArbitrarySampleRate);
				IQResult.ActualIFType = IQConfig.IFType;

				if (results.SampleRate != 0)
                {
                    IQResult.ActualSamplePeriod = 1 / results.SampleRate;
                }
                else //impossible
                {
                    IQResult.ActualSamplePeriod = 1 / ComputeSampleRate(IQConfig);
                }

				IQResult.Signal.SamplePeriod = IQResult.ActualSamplePeriod;
				IQResult.ReceiverGainCompensation = m_RxGainCompensation;
				IQResult.ADCOverRange = results.OverLoadDetected;

				// Retrieve the receiver trigger delay for GetTriggerAlignmentRatioForDecimatedClocks().
				IQResult.TriggerDelayRemainderInSecs = 0;
				IQResult.TriggerInterpTimeInSecs = 0;
				if (m_FeldsparT2Trigger != null)
				{
					IQResult.TriggerDelayRemainderInSecs = 
						m_FeldsparT2Trigger.GetTriggerDelayRemainderInSecs(0);
				}

				// T2DifXXFractionalTrigger trigger alignment correction,
				// pulse stretcher trigger interpolation,
				// DIFDSP decimation mux trigger interpolation.
				double tTriggerInterpTimeEst = 0.0;
				ReceiverFractionalTrigger rt = null;
				if (IQConfig.IFType == IFTypes.DigitalWideBand)
				{
					rt = m_T2Dif40FractionalTrigger;
				}
				else
				{
					rt = m_T2Dif25FractionalTrigger;
				}
				if (rt != null)
				{
					// This is the fractional alignment converted to seconds by the actual sample
					// period, so the period must already be set above.
					double ftca = rt.GetTriggerAlignmentRatioForDecimatedClocks(0) *
						IQResult.ActualSamplePeriod;
					IQResult.TriggerInterpTimeInSecs -= rt.GetPulseStretcherTriggerDelay();
					tTriggerInterpTimeEst += rt.GetPulseStretcherTriggerDelay();
					// For T/R (Gpib) with non-normal sync, the predicted delay is dropped and
					// replaced by the fractional contribution. InsyncIn zeroes both terms whatever
					// the predicted-delay flag.
					if ((IQConfig.TriggerConfig.TriggerType == TriggerSource.Gpib) &&
						(IQConfig.TriggerConfig.CurrentSyncRoute != SyncConfig.SyncNormal))
					{
						// The FpgaMeas object added the Receiver's T/R delay to the
						// predicted trigger delay.  Revert this and add the estimated
						// contribution of the fractional trigger to be subtracted later.
						IQResult.SyncTriggerDelayInSecs = 0;
						IQResult.TriggerInterpTimeInSecs -= ftca;
					}
					else
					{
                        if (IQConfig.TriggerConfig.CurrentSyncRoute != SyncConfig.SyncNormal)
                        {
                            if ((IQConfig.TriggerConfig.CurrentSyncRoute == SyncConfig.SyncWithInsyncIn) &&
                                (IQConfig.TriggerConfig.ApplyPredictedTriggerDelay == true))
                            {
                                IQResult.TriggerInterpTimeInSecs = 0;
                                IQResult.SyncTriggerDelayInSecs = 0;
                            }
                            else if ((IQConfig.TriggerConfig.CurrentSyncRoute == SyncConfig.SyncWithInsyncIn) &&
                                     (IQConfig.TriggerConfig.ApplyPredictedTriggerDelay == false))
                            {
                                IQResult.TriggerInterpTimeInSecs = 0;
                                IQResult.SyncTriggerDelayInSecs = 0;
                            }
                            else
                            {
                                IQResult.SyncTriggerDelayInSecs = 0;
                                IQResult.TriggerInterpTimeInSecs -= ftca;
                            }
                        }
                        else
                        {
                            IQResult.TriggerInterpTimeInSecs -= ftca;
                        }
                        // Normal and InsyncIn routes always end with no sync delay, overriding the
                        // negated prediction set in SetupTrigger.
                        if (((IQConfig.TriggerConfig.CurrentSyncRoute == SyncConfig.SyncWithInsyncIn ) ||
                             (IQConfig.TriggerConfig.CurrentSyncRoute == SyncConfig.SyncNormal)) )
						{
							IQResult.SyncTriggerDelayInSecs = 0.0;
						}
					}

					// This undoes the pulse-stretcher setting enabled in LateConfigure.
					rt.SetupPulseStretcherForMeas(false);
				}

				// Record global inputs
				this.SetCalFileDatum(IQResult.ReceiverGainCompensation / 2147483648.0);
			}
			return retn;
		}

		public override bool PostAcquire()
		{
			if ((m_OverloadDetector != null))
			{
				m_OverloadDetector.UpdatedStatus = IQResult.ADCOverRange;
				m_OverloadDetector.ReportStatus();
			}

			// If RF preselector exists, update its overload status.
			if (m_rfpreselInputControl != null						// There's an RF presel InputControl.
				&& m_rfPreselector != null							// There's an RF presel LodoController.
				&& m_rfPreselector.RFPreselectorRoute == RFPreselector.RFPreselectorRouteSelectEnum.Preselected)	// SA path is enabled.
			{
				m_rfpreselInputControl.QueryRFPreselOverloadStatus();
				m_rfpreselInputControl.ReportRFPreselOverloadStatus();
				IQResult.RFPreselOverloaded = m_rfpreselInputControl.RFPreselectorOverloaded;
			}

			return true;
		}

		public override bool FinalPostProcess()
		{
			return true;
		}

		public override bool DoneWithHw()
		{
			bool retn = true;

			// Deep captures leave the receiver running and the trigger armed, so the data can be
			// read later through ReadData.
			if ((m_T2Receiver != null) && (IQConfig.DeepCapture == false))
			{
				m_T2Receiver.Stop();
			}

			if ((m_FeldsparT2Trigger != null) && (IQConfig.DeepCapture == false))
			{
				m_FeldsparT2Trigger.ShutdownTrigger(IQConfig.TriggerConfig);
			}

            return retn;
        }

		public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
		{
            bool retn = true;

			try
			{
				// The casts throw for non-IQ types; the catch turns that into a false return.
				SacqIQConfig conf = (SacqIQConfig)config;
				SacqIQResult res = (SacqIQResult)result;
				
				result.ActualVideoDecimation = LimitVideoDecimation(config);

				result.ActualIFBW = PreviewIfBandwidth(config.IfBw, config.SampleTime, config.IfBwType, config.IfWideMax, config.IFType, config.ArbitrarySampleRate);
				
				result.ActualIFType = config.IFType;
				
				// Calculate decimation ratio.
				result.DecimationRatio = ComputeDecimationRate(conf);

				// Calculate sample rate.
				double sampleRate = ComputeSampleRate(conf);
			
				// Calculate sample time.
				res.ActualSamplePeriod = 1 / sampleRate;

				if (m_T2Receiver != null)
				{
					// Setup the receiver to measure the currently configured data interface.
					SacqReceiverConfig recConf = new SacqReceiverConfig();

					if (conf.IFType == IFTypes.DigitalWideBand)
                    {
                        recConf.IFType = IFTypes.DigitalWideBand;
                    }
                    else
                    {
                        recConf.IFType = IFTypes.DigitalLowDefault;
                    }

					recConf.ReceiverChannelConfigArray[0].SampleRate = sampleRate;
					recConf.ReceiverChannelConfigArray[0].BitPacking = conf.BitPacking;
					res.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(recConf, 0);

                    // Determine max capture size
                    DifCapabilitiesContainer dcc = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(recConf.IFType));
                    if (dcc != null)
                    {
                        if (res.BitPacking32Bits)
                        {
                            res.ActualMaxCaptureSamples = dcc.MaxCaptureSamples32BitPacking;
                        }
                        else
                        {
                            res.ActualMaxCaptureSamples = dcc.MaxCaptureSamples;
                        }
                    }
				}
			}
			catch (Exception)
			{
				retn = false;
			}

			return retn;
		}

		public override double PreviewIfBandwidth(double requestedBw, double requestedSampleTime, IfBwTypeSELECT ifBwType, bool ifWideMax, IFTypes ifPath,  bool arbitrary)
		{
			double actualIfBw = 0.0;

            if (requestedBw > 0.0)
            {
                // A bandwidth at or below zero takes the sample-time branch below; when both are
                // zero or negative the result is 0.
                if (((!arbitrary) && (requestedBw <= m_IfBwInfoTable.GetMaxBandwidth(ifBwType))))
                {
                    // Need to lookup the actual IF BW from the bandpass filters defined in ToronadoIfBwInfoTable.cs.
                    // You can get the valid IF BW's from there.
                    ToronadoIfBwInfo tTempIfBwInfo = new ToronadoIfBwInfo();
                    // If the lookup fails, the result stays 0.
                    if (m_IfBwInfoTable.GetIfBwInfo(ref tTempIfBwInfo, requestedBw, ifBwType))
                        actualIfBw = tTempIfBwInfo.ifBw;
                }
                else if (arbitrary)
                {
                    //  The rest of the algorithm use the specified BW as the IfBw.
                    actualIfBw = requestedBw;

                    //  Limit the BW to the maximum defined by the front end.
                    if (actualIfBw > GetMaximumIFBW(ifPath))
                    {
                        actualIfBw = GetMaximumIFBW(ifPath);
                    }
                }
                else  //  Use the bypass filter when no other bandpass filter suits the requested bandwidth (or is > 10MHz).
                {
                    // Requests up to 10 MHz that the table cannot serve are reported as exactly 10
                    // MHz; wider requests get the path maximum.
                    if (requestedBw <= sm_MediumBandIFBWThesholdInHz)
                    {
                        actualIfBw = sm_MediumBandIFBWThesholdInHz;
                    }
                    else
                    {
                        actualIfBw = GetMaximumIFBW(ifPath);
                    }
                }
            }
            else if (requestedSampleTime > 0.0)
            {
                // With no bandwidth given, it is derived from the sample time as 1 / (T * 1.25).
                // Example: T = 100 ns gives 8 MHz, capped to the path maximum.
                actualIfBw = 1 / (requestedSampleTime * sm_OverSampleRatio);
                if (actualIfBw > GetMaximumIFBW(ifPath))
                {
                    // Use the maximum IF bandwidth for a given signaling path.
                    actualIfBw = GetMaximumIFBW(ifPath);
                }
            }

			return actualIfBw;
		}

		public override void ClearAlignments()
		{
			if (m_IfBwAlignment != null)
			{
				m_IfBwAlignment.Clear();
			}
		}

		//
		// Description:
		//     Routes (routable elements) enabling the path from the T2 receiver to the PMT
		//     IF IQ output.
		public virtual void RouteIFSignal(IFTypes ifType)
		{
			bool tUseAnalogDemod = m_ToronadoAnalogDemodControl.GetDemodStatus();
            
            if (m_DmaDriver != null)
            {
                m_DmaDriver.CaptureEnable = false;
            }

			// Capture DMA is disabled before the source latches change.
			if ((ml_CaptureMemorySelect != null) && ml_CaptureMemorySelect.Bound)
			{
				ml_CaptureMemorySelect.Set(1);
			}

			if ((ml_DifSourceSelect != null) && ml_DifSourceSelect.Bound)
			{
				if (tUseAnalogDemod == false)
				{
					ml_DifSourceSelect.Set(0);
				}
				else
				{
					// Value 2 selects the demodulation generator; value 0 selects the data
					// interface.
					ml_DifSourceSelect.Set(2);
				}
			}

			if ((ml_AdcSelect != null) && ml_AdcSelect.Bound)
			{
				if (ifType == IFTypes.DigitalWideBand)
				{
					// Value 1 is used for the wideband (DIF40) ADC path; all other IF types use 0.
					ml_AdcSelect.Set(1);
				}
				else
				{
					ml_AdcSelect.Set(0);
				}
			}
			
			if (tUseAnalogDemod == true)
			{
				m_DigitalIf.DetSource = 0;

				// Set the analog demodulation decimation rate. The minimum is 2.
				m_DigitalIf.SetIfBandwidth(m_ToronadoAnalogDemodControl.IfBW,
					                       m_ToronadoAnalogDemodControl.IfBWType,
					                       IQConfig.SacqReqType,
					                       false);

				// Reset the FIFO to synchronize the that the decimator and the FFT processor
				// once per sweep.
				if (m_ResetDifFifoForAnalogDemod &&
					(ml_ReSyncDifDspEnable != null) && ml_ReSyncDifDspEnable.Bound &&
					(ml_DifFifoReset != null) && ml_DifFifoReset.Bound)
				{
					// The order matters: resync disable, then a FIFO reset pulse (1 then 0), keeps
					// the decimator and the FFT processor aligned each sweep.
					ml_ReSyncDifDspEnable.Set(0);
					ml_DifFifoReset.Set(1);
					ml_DifFifoReset.Set(0);
				}

				if ((ml_ReconSourceSelect != null) && ml_ReconSourceSelect.Bound)
				{
					ml_ReconSourceSelect.Set(3);
				}
			}
		}

		public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
		{
			// Make sure its not a zero length capture
			if (settings.Length == 0)
			{
				return;
			}

			m_T2Receiver.ReadData(settings, results);
		}

		//
		// Description:
		//     Sets the config object.
		protected virtual void SetConfig(SacqBaseConfig configIn)
		{
			m_IQConfig = (SacqIQConfig)configIn;
		}

		//
		// Description:
		//     Sets the result object.
		protected virtual void SetResult(SacqBaseResult resultIn)
		{
			m_IQResult = (SacqIQResult)resultIn;
		}

		//
		// Description:
		//     Registers the supported request for each data interface bandwidth option
		//     that is installed.
		protected virtual void AddSupportedRequest(string request)
		{
			PathModelOptions pathModelOptions = PathModelOptions.Instance;

			if (m_DifCapabilitiesManager != null)
			{
				bool hasH21 = false;
				bool hasDp2 = false;

				if (pathModelOptions != null)
				{
					// H21 is implied by B25, S40 or B40; DP2 is implied by B40 or DP2. B40
					// therefore implies both.
					hasH21 = pathModelOptions.IsOption("B25") ||
						pathModelOptions.IsOption("S40") ||
						pathModelOptions.IsOption("B40");
					hasDp2 = pathModelOptions.IsOption("B40") ||
						pathModelOptions.IsOption("DP2");
				}
 
				// BBIF1 always exists
				BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B10;
				m_DifCapabilitiesManager.AddSupportedRequest(
					"DIF10", IFTypes.DigitalLowNarrow, BandwidthOption, request);

				if (hasH21)
				{
					BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B25;
					m_DifCapabilitiesManager.AddSupportedRequest(
						"DIF25", IFTypes.DigitalLowAuxiliary, BandwidthOption, request);
					m_DifCapabilitiesManager.AddSupportedRequest(
						"DIF25", IFTypes.DigitalLowDefault, BandwidthOption, request);
				}
				else
				{
					// Without H21, the default low path is served by DIF10.
					m_DifCapabilitiesManager.AddSupportedRequest(
						"DIF10", IFTypes.DigitalLowDefault, BandwidthOption, request);
				}

				if (hasDp2)
				{
					BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B40;
					m_DifCapabilitiesManager.AddSupportedRequest(
						"DIF40", IFTypes.DigitalWideBand, BandwidthOption, request);
				}
			}
		}

		//
		// Description:
		//     This is a helper method for other ConfigureSacqHw fuctionarity.
        protected virtual bool SetupReceiver(SacqIQConfig iqConfig, SacqIQResult iqResult)
		{
			bool retn = true;

			// Setup the Receiver for the acquisition
			SacqReceiverConfig receiverConfig = PrepareReceiver(iqConfig);

			if ((receiverConfig != null) && (m_T2Receiver != null))
			{
                // With predicted delay, the receiver is synched up with predicted values only.
                if (iqConfig.TriggerConfig.ApplyPredictedTriggerDelay == true)
				{
					// Need to configure the Receiver with predicted values only.
					receiverConfig.SynchUpReceiver = true;
				}
				else
				{
					receiverConfig.SynchUpReceiver = false;
				}

				// Need to configure the receiver that accounts for the arming the trigger is a specific way
				// The trigger of BBAPI is armed in a synchronous way, with all receivers on.
				// For the IQ mode, we require that trigger arming be done independently of other receivers being on.
				// So the T2 receiver is configured for repeated acq in IQ.  
				SacqRepeatedIQConfig iqRepeatedConfig = iqConfig as SacqRepeatedIQConfig;
				if (iqRepeatedConfig != null)
                {
					retn = m_T2Receiver.SetupReceiver(receiverConfig, iqRepeatedConfig);
				}
				else
				{
             	   retn = m_T2Receiver.SetupReceiver(receiverConfig);
				}
                // The 32-bit packing flag is taken from the same config that was just applied.
                iqResult.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(receiverConfig, 0);
			}
			else
			{
				retn = false;
			}

			return retn;
		}

        //
		// Description:
		//     Configure the external receiver based on the signal path and configuration
		//     command used.
		protected virtual SacqReceiverConfig PrepareReceiver(SacqIQConfig iqConfig)
		{
			bool retn = true;
			SacqReceiverConfig receiverConfig = new SacqReceiverConfig();

			// I will set the calfilter to autoscale
			receiverConfig.CalFilterAutoScaling = true;

			if (m_T2Receiver != null)
			{
				// If pre-setup fails, routing is skipped and null is returned, which makes
				// SetupReceiver report failure.
				retn = m_T2Receiver.PreSetupReceiver();
			}

			//
			// Route the signal from the tuner to the IF and the approriate IF.
			//
			if (retn == true)
			{
				RouteIFSignal(iqConfig.IFType);

				if (iqConfig.IFType == IFTypes.DigitalWideBand)  // was "IfMode.Wide"
				{
					receiverConfig.IFType = IFTypes.DigitalWideBand;
				}
				else // was "IfMode.Normal" or "IfMode.Direct"
				{
					receiverConfig.IFType = IFTypes.DigitalLowDefault;
				}
			}


			//
			// Construct a receiver channel config object supporting the I/Q config and result.
			//
			if (retn == true)
			{
				double tTmpSampleRate = ComputeSampleRate(iqConfig);
				double tTmpIfBw = iqConfig.IfBw;

				receiverConfig.RequestType = SacqReqTypes.IQAcq;
				receiverConfig.ReverseFrequency = iqConfig.SpectralInversion;
				receiverConfig.ReceiverChannelConfigArray[0].BlockSize = iqConfig.AcquisitionPoints;
				receiverConfig.ReceiverChannelConfigArray[0].SampleRate = tTmpSampleRate;
				receiverConfig.ReceiverChannelConfigArray[0].ChannelDataInput = m_T2Receiver.InputMode;
				receiverConfig.ReceiverChannelConfigArray[0].DeepCapture = iqConfig.DeepCapture;
				receiverConfig.ReceiverChannelConfigArray[0].BitPacking = iqConfig.BitPacking;

				if (iqConfig.IFType == IFTypes.DigitalWideBand) // was "IfMode.Wide"
				{
					//Configure for maximum supported IF path
					if (iqConfig.ArbitrarySampleRate == false)
					{
						tTmpIfBw = PreviewIfBandwidth(iqConfig.IfBw, iqConfig.SampleTime,
							iqConfig.IfBwType, iqConfig.IfWideMax, iqConfig.IFType, false);
						if (iqConfig.IfBwType == IfBwTypeSELECT.ifbwAPPROXIMATE)
						{
					 		iqConfig.ChannelFilterShape = ChannelFilterShapeEnum.Gaussian;
	        				// Gaussian channel filter bandwidth is normalised to the sample rate.
	        				// Example: 5 MHz / 15 MHz = 0.333.
	        				iqConfig.ChannelFilterBandwidth = tTmpIfBw/tTmpSampleRate;
					 		iqConfig.ChannelFilterAlpha = 0.2;
						}
						else if (iqConfig.IfBwType == IfBwTypeSELECT.ifbwFLATTOP)
						{
							SetupElDiabloFilter(iqConfig, tTmpIfBw, tTmpSampleRate);
						}
					}
					receiverConfig.ReceiverChannelConfigArray[0].CenterFrequency = m_T2Receiver.WideBandwidthIfFrequency;
					if (m_DIF40FreqRespCompensator != null)
					{
						// The negation passes true when there is no spectral inversion; the low
						// band path below does the same.
						m_DIF40FreqRespCompensator.DoFreqRespCompensation(!iqConfig.SpectralInversion);
					}
				}
				else //Configure for low IFBW limited IF path and spectral emission output option
				{
					if (iqConfig.ArbitrarySampleRate == false)
					{
						tTmpIfBw = PreviewIfBandwidth(iqConfig.IfBw, iqConfig.SampleTime, iqConfig.IfBwType, iqConfig.IfWideMax, iqConfig.IFType, false);
						if (iqConfig.IfBwType == IfBwTypeSELECT.ifbwAPPROXIMATE)
						{
							iqConfig.ChannelFilterShape = ChannelFilterShapeEnum.Gaussian;
							iqConfig.ChannelFilterBandwidth = tTmpIfBw / tTmpSampleRate;
							iqConfig.ChannelFilterAlpha = 0.2;
						}
						else if (iqConfig.IfBwType == IfBwTypeSELECT.ifbwFLATTOP)
						{
							SetupElDiabloFilter(iqConfig, tTmpIfBw, tTmpSampleRate);
						}
					}

                    // In Data Interface systems, the details below are important for matching the
                    // interface frequency to the spectrum position. In DSA systems, the FPGA/DSP
                    // demodulator and receiver do the frequency shift and inversion, so we must
                    // configure the DSP to match the T2Receiver.
                    if (receiverConfig.ReverseFrequency == true)
                    {
                        // The sign of the low IF centre follows the frequency reversal so the
                        // spectrum lands at zero.
                        receiverConfig.ReceiverChannelConfigArray[0].CenterFrequency =
                            m_T2Receiver.LowBandwidthIfFrequency;
                    }
                    else
                    {
                        receiverConfig.ReceiverChannelConfigArray[0].CenterFrequency =
                            -m_T2Receiver.LowBandwidthIfFrequency;
                    }

					if (m_DIF25FreqRespCompensator != null)
					{
						m_DIF25FreqRespCompensator.DoFreqRespCompensation(!iqConfig.SpectralInversion);
					}

					if (m_PreFilterFreqRespCompensator != null)
					{
						m_PreFilterFreqRespCompensator.DoFreqRespCompensation(iqConfig.UsePrefilterCompensation,
							0, receiverConfig.ReceiverChannelConfigArray[0].SampleRate);
					}
				}
				
				receiverConfig.ReceiverChannelConfigArray[0].OutputDataType = OutputDataTypeEnum.Complex;

				if ((m_DigitalBusOut != null) && m_DigitalBusOut.Enabled)
				{
					receiverConfig.ReceiverChannelConfigArray[0].AuxiliaryMuxConnection = AuxiliaryMuxConnections.FromFeldA_ToExt0;
				}
				else
				{
					receiverConfig.ReceiverChannelConfigArray[0].AuxiliaryMuxConnection = AuxiliaryMuxConnections.None;
				}

				receiverConfig.ReceiverChannelConfigArray[0].ChannelFilterAlpha = iqConfig.ChannelFilterAlpha;
				receiverConfig.ReceiverChannelConfigArray[0].ChannelFilterBandwidth = iqConfig.ChannelFilterBandwidth;
	            receiverConfig.ReceiverChannelConfigArray[0].ChannelFilterDelay = iqConfig.ChannelFilterDelay;
				receiverConfig.ReceiverChannelConfigArray[0].ChannelFilterShape = iqConfig.ChannelFilterShape;
				receiverConfig.ReceiverChannelConfigArray[0].ChannelFilterTaps = iqConfig.ChannelFilterTaps;
				receiverConfig.ReceiverChannelConfigArray[0].ChannelFilterTapCount = iqConfig.ChannelFilterTapCount;
				receiverConfig.ReceiverChannelConfigArray[0].ChannelFilterMode = iqConfig.ChannelFilterMode;
				receiverConfig.ReceiverChannelConfigArray[0].InputFilterShape = ChannelFilterShapeEnum.None;
				receiverConfig.TriggerConfig = iqConfig.TriggerConfig;
				receiverConfig.TriggerDelaySec = iqConfig.TriggerDelaySec;
		        receiverConfig.ApdMode = iqConfig.ApdMode;

				// The FPGA channel can't support any type of accumulation,
				// so Only configure the ram channel for the kind of accumulation the user wants.
				receiverConfig.ReceiverChannelConfigArray[0].AccumulationMode = iqConfig.AccumulationMode;
				receiverConfig.ReceiverChannelConfigArray[0].AccumulationCount = iqConfig.AccumulationCount;
				receiverConfig.ReceiverChannelConfigArray[0].AccumulationPeriod = iqConfig.AccumulationPeriod;

				if (m_ToronadoAnalogDemodControl.GetDemodStatus() == true)
				{
					// If analog demodulation is enabled, use the FPGA channel to move
					// the tuned spectrum to 0.  This required other hardware support to
					// match the ADC DSP LO to the tuned equipment.
					receiverConfig.ReceiverChannelConfigArray[1].AuxiliaryMuxConnection = AuxiliaryMuxConnections.FromFeldB_ToExt1;
					// Channel 1 captures 1024-sample blocks at the full clock rate, triggered
					// immediately, for the demodulator.
					receiverConfig.ReceiverChannelConfigArray[1].BlockSize = 1<<10;
					receiverConfig.ReceiverChannelConfigArray[1].BlocksPerCapture = 1;
					receiverConfig.ReceiverChannelConfigArray[1].ChannelDataInput = m_T2Receiver.InputMode;
					receiverConfig.ReceiverChannelConfigArray[1].ChannelFilterShape = ChannelFilterShapeEnum.None;
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterShape = ChannelFilterShapeEnum.EqualIntegerOSR;
					receiverConfig.ReceiverChannelConfigArray[1].SampleRate = ToronadoDigitalIf.SampleClockRate;
					if (iqConfig.IFType == IFTypes.DigitalWideBand) // was "IfMode.Wide"
					{
						receiverConfig.ReceiverChannelConfigArray[1].CenterFrequency = -m_T2Receiver.SweptBucketMediumIfFrequency;
					}
					else
					{
						receiverConfig.ReceiverChannelConfigArray[1].CenterFrequency = -m_T2Receiver.SweptBucketIfFrequency;
					}
					if (m_T2Receiver != null && m_T2Receiver.ReceiverApi != null && m_T2Receiver.ReceiverApi.ReceiverApi != null)
					{
						((Agilent.CommonBaseband.HWControl.ReceiverSettings)m_T2Receiver.ReceiverApi.ReceiverApi).Channels[1].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.Immediate;
						((Agilent.CommonBaseband.HWControl.ReceiverSettings)m_T2Receiver.ReceiverApi.ReceiverApi).Channels[1].TriggerArmRequired = false;
					}
				}
				else
				{
					receiverConfig.ReceiverChannelConfigArray[1].ChannelDataInput = InputModeEnum.Invalid;
					receiverConfig.ReceiverChannelConfigArray[1].AuxiliaryMuxConnection = AuxiliaryMuxConnections.None;
				}
				receiverConfig.ReceiverChannelConfigArray[1].AccumulationMode = AccumulationModeEnum.None;

				// This must run last because it reads the finished channel-0 and trigger settings
				// and writes the block size and trigger delay adjustments.
				ShouldWeUseSoftwareFilter(receiverConfig, iqConfig.DisableSoftwareFilter);
			}

			if (retn)
            {
                return receiverConfig;
            }
            return null;
		}

		//
		// Description:
		//     For the given sample time, which is specified as a maximum, calculates
		//     the desired sampling frequency. The actual sampling frequency may be bound
		//     by the IF path specified in ifPath. Sample time limits are defined in
		//     DifCapabilitiesManager.
		protected virtual double ComputeSampleRate(SacqIQConfig config)
		{
			double sampleRate = 0.0;

			if (config.IfBw > 0.0)
			{
				if (config.ArbitrarySampleRate)
				{
					// In arbitrary mode the rate is the IF bandwidth times 1.25, clamped to the
					// path limits. Example: 8 MHz gives 10 MHz.
					sampleRate = config.IfBw * sm_OverSampleRatio;
					if (sampleRate > GetMaximumSampleRate(config.IFType))
					{
						sampleRate = GetMaximumSampleRate(config.IFType);
					}
					else if (sampleRate < GetMinimumSampleRate(config.IFType))
					{
						sampleRate = GetMinimumSampleRate(config.IFType);
					}
				}
				// Need to lookup the sampleRate from the bandpass filters defined in ToronadoIfBwInfoTable.cs
				else if (config.IfBw <= m_IfBwInfoTable.GetMaxBandwidth(config.IfBwType))
				{
					ToronadoIfBwInfo tTmpIfBwInfo = new ToronadoIfBwInfo();
					// The looked-up table entry is not used here; the rate comes from
					// ComputeDecimationRate alone.
					m_IfBwInfoTable.GetIfBwInfo(ref tTmpIfBwInfo, config.IfBw, config.IfBwType);

					double tTmpDecRate = ComputeDecimationRate(config);
					// The rate is the sample clock divided by twice the decimation ratio. This
					// matches SweepLength in LateConfigure, which counts 2 * DecimationRatio clock
					// periods per sample.
					sampleRate = ToronadoDigitalIf.SampleClockRate / (2.0 * tTmpDecRate);
				}
				else if (config.IFType == IFTypes.DigitalWideBand) // was "IfMode.Wide"
				{
					//Use wideband sampling when wideband IF path is specified.
					sampleRate = sm_DIF40SampleRateInHz;
				}
				else if (config.IfBw <= sm_MediumBandIFBWThesholdInHz)
				{
					//When a normal bandwidth is specified, the DP2 option defaults
					//to medium band sampling.
					// sm_MediumBandSampleRateInHz = 15MHz
					sampleRate = sm_MediumBandSampleRateInHz;
				}
				else if (GetMaximumIFBW(config.IFType) >= sm_WideBandIFBWInHz)
				{
					//If the instrument supports 25MHz+ IFBW, the sampling rate
					//is limited only by the SA bandwidth
					sampleRate = sm_WideBandSampleRateInHz;
				}
				else
				{
					//The instrument supports less than 25MHz IFBW
					sampleRate = sm_MediumBandSampleRateInHz;
				}
			}
			else if (config.SampleTime > 0.0)
			{
				// A zero or negative SampleTime never reaches this division; such a config falls
				// through to the minimum rate.
				sampleRate = 1.0 / (config.SampleTime);
				if (sampleRate > GetMaximumSampleRate(config.IFType))
				{
					//Use the maximum sampling rate for a given signaling path.
					sampleRate = GetMaximumSampleRate(config.IFType);
				}
				else if (sampleRate < GetMinimumSampleRate(config.IFType))
				{
					//Use the minimum sampling rate for a given signaling path.
					sampleRate = GetMinimumSampleRate(config.IFType);
				}
			}
			else
			{
				// no requested dims, do minimum
				sampleRate = GetMinimumSampleRate(config.IFType);
			}

			// Accumulation on captures longer than 2048 points caps the rate at the RAM
			// accumulator limit. This check runs after every branch above, so it can lower a rate
			// that was already clamped to the path minimum.
			if (config.AccumulationMode != AccumulationModeEnum.None &&
				config.AcquisitionPoints > 2048 &&
				sampleRate > m_T2Receiver.MaxRamAccumulatorRate)
			{
				sampleRate = m_T2Receiver.MaxRamAccumulatorRate;
			}

			return sampleRate;
		}

		//
		// Description:
		//     Max sample rate for a given IF path
		protected double GetMaximumSampleRate(IFTypes ifType)
		{
			double maximumSampleRate = 0;

			DifCapabilitiesContainer dcc = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(
                new DifCapabilitiesSpecifier(ifType));
			if (dcc != null)
			{
				maximumSampleRate = dcc.MaxSampleRate;
			}

			return maximumSampleRate;
		}

		//
		// Description:
		//     Min sample rate for a given IF path
		protected double GetMinimumSampleRate(IFTypes ifType)
		{
			double minimumSampleRate = 0;

			DifCapabilitiesContainer dcc = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(
                new DifCapabilitiesSpecifier(ifType));
			if (dcc != null)
			{
				minimumSampleRate = dcc.MinSampleRate;
			}

			return minimumSampleRate;
		}

		//
		// Description:
		//     Determines the video decimation. In auto mode it is 2 for flat-top
		//     bandwidths up to the video decimation limit, otherwise 1.
		private int LimitVideoDecimation(SacqBaseConfig config)
		{
			int videoDecimation = config.VideoDecimation;

			if (config.VideoDecimationMode == AutoManual.Auto)
			{
				// Each successive video decimation filter narrows the BW at Fs/2. Set Decrate to 2.
				if ((config.IfBwType == IfBwTypeSELECT.ifbwFLATTOP) && (config.IfBw <= sm_videoDecBWLimit))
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

		//
		// Description:
		//     Calculates decimation ratio.
		private int ComputeDecimationRate(SacqIQConfig config)
		{
			int decimationRate = 1;

			// Arbitrary rates and bandwidths above the table maximum always use ratio 1.
			if ((config.IfBw <= m_IfBwInfoTable.GetMaxBandwidth(config.IfBwType)) && (!config.ArbitrarySampleRate))
			{
				int vd = LimitVideoDecimation(config);

				decimationRate = m_DigitalIf.PreviewIQDecRate(config.IfBw, config.IfBwType, vd);
			}

			return decimationRate;
		}

		//
		// Description:
		//     Max if bandwidth for a given IF path
		private double GetMaximumIFBW(IFTypes ifType)
		{
			double maximumIFBW = 0.0;

			DifCapabilitiesContainer dcc = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(
                new DifCapabilitiesSpecifier(ifType));
			if (dcc != null)
			{
				maximumIFBW = dcc.MaxIFBw;
			}

			return maximumIFBW;
		}

		private int FindShortNiquistTaps(double filterBW, double filterAlpha)
		{
			// Taps = ceil(6.592 / (bw * alpha)), clamped to 16..256. Example: bw 0.55, alpha 0.394
			// gives ceil(30.4) = 31. A bw or alpha of zero makes the quotient infinite, and the
			// cast to int then falls into one of the clamps.
			int filterTaps = (int)Math.Ceiling(sm_filterConstant / (filterBW * filterAlpha));
			if (filterTaps <= sm_minimumShortNyquistTaps)
			{
				filterTaps = sm_minimumShortNyquistTaps;
			}
			else if (filterTaps >= sm_maximumShortNyquistTaps)
			{
				filterTaps = sm_maximumShortNyquistTaps;
			}
			return filterTaps;
		}

        private void ShouldWeUseSoftwareFilter(SacqReceiverConfig config, bool disableSoftwareFilter)
        {
            SacqReceiverChannelConfig receiverChannelConfig = config.ReceiverChannelConfigArray[0];
			SacqTriggerConfig triggerConfig = config.TriggerConfig;

			// Check to see if we've got the software filter configured
			if ((m_T2Receiver != null) && (m_swFilter != null))
			{
				// Configure & calculate the filter
                FeldsparFilterEnsemble filterEnsemble = m_T2Receiver.ReceiverApi.ChannelFilters(0);
				filterEnsemble.AddChannelSettings(receiverChannelConfig.ChannelFilterAlpha,
					                              receiverChannelConfig.ChannelFilterBandwidth,
					                              receiverChannelConfig.ChannelFilterShape,
					                              receiverChannelConfig.ChannelFilterTapCount,
					                              receiverChannelConfig.ChannelFilterMode,
					                              receiverChannelConfig.ChannelFilterDelay,
					                              receiverChannelConfig.ChannelFilterTaps);
				m_swFilter.Filter = filterEnsemble.CalculateFilter();

				// Are we using free run or external synchronized BBPLL mode?
				bool tExternalSync = (triggerConfig.InternalFreeRun == true) ||
					!(triggerConfig.TriggerType == TriggerSource.FrameTags     ||
					 triggerConfig.TriggerType == TriggerSource.FalseColorTag ||
					 triggerConfig.TriggerType == TriggerSource.RfAndIfRF     ||
					 triggerConfig.TriggerType == TriggerSource.RfAndIfAndFrameTags ||
					 triggerConfig.TriggerType == TriggerSource.QualifiedContinuousCal ||
					 triggerConfig.TriggerType == TriggerSource.RfOversweep ||
					 triggerConfig.TriggerType == TriggerSource.Gpib);
				
				// Figure out if it is even worth trying to use the software filter
				// NOTE: The software filter expects all samples, so kill it w/ decimate.
				bool trySwFilter = (receiverChannelConfig.AccumulationMode == AccumulationModeEnum.None) &&
								   (!receiverChannelConfig.DeepCapture) &&
								   (tExternalSync) &&
					(disableSoftwareFilter == false);

				// Now, is the filter worth using?
				double filterCost = m_swFilter.CalculateCost(receiverChannelConfig.BlockSize,
															 receiverChannelConfig.SampleRate);
				double triggerCost = FeldsparReceiverTrigger.CalculateTriggerCost(triggerConfig,
														 m_swFilter.Filter.TapCount,
														 receiverChannelConfig.SampleRate);
			 
				// Configure the filter
				m_swFilter.SetEnabled(trySwFilter && (filterCost < triggerCost), receiverChannelConfig.BlockSize);
				filterEnsemble.SetImplemented(m_swFilter.Enabled, m_swFilter);

				// Update the various configurations
				receiverChannelConfig.BlockSizeAdjust = m_swFilter.ExtraAcqPoints;
				//trigger delay adjust is handled in the BBAPI trigger as "filter taps"
				triggerConfig.TriggerFilterDelayAdjust = (triggerConfig.TriggerType == TriggerSource.Internal) ? 0 : m_swFilter.ExtraDelay;
			}
        }

		private void SetupElDiabloFilter(SacqIQConfig iqConfig, double ifBw, double sampleRate)
		{
			// The flat-top branch is taken only when ((1 + a) / (1 - a)) * ifBw / sampleRate <= 1,
			// with a = 0.3939...; that ratio is 2.3 (1.3939 / 0.6061), so ifBw must be no more
			// than about 0.435 of the sample rate. Example: ifBw 5 MHz at 15 MHz gives 2.3 * 0.333
			// = 0.77, so flat-top is used. Otherwise the channel filter settings already in
			// iqConfig are left unchanged.
			double time_constant = 0.3939393939393939;
			// if user specifies big enough bw, turn into a flattop filter
			if (((1.0 + time_constant) / (1.0 - time_constant)) * ifBw / sampleRate <= 1.0)
			{
				// The normalised bandwidth is widened by sm_flatTopBwRatio. Example: 5 MHz / 15
				// MHz * 1.65 = 0.55.
				double channel_bw = (ifBw / sampleRate) * sm_flatTopBwRatio;
				iqConfig.ChannelFilterShape = ChannelFilterShapeEnum.FLATTOP;
				iqConfig.ChannelFilterBandwidth = channel_bw;
				iqConfig.ChannelFilterAlpha = time_constant;
				// The tap count is computed only after ChannelFilterBandwidth and
				// ChannelFilterAlpha have been written, because it reads both back from iqConfig.
				iqConfig.ChannelFilterTapCount = FindShortNiquistTaps(iqConfig.ChannelFilterBandwidth, iqConfig.ChannelFilterAlpha);
			}
		}
	}
}
