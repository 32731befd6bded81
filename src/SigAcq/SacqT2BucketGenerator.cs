/*
 * Sets up the narrowband digital-IF hardware for a swept bucket acquisition, runs the capture, and
 * turns the raw bucket words into gain-corrected result signals. Bind fetches each hardware object
 * by name. Init publishes capabilities and subscribes IncrementalUpdate to the DMA driver.
 * EarlyConfigure stores the config and result and shuts down any earlier trigger. LateConfigure,
 * or LateConfigureForAnalogDemod, then programs receiver, digital IF, timing, DMA capture, trigger
 * and gate. SetupTrigger, ArmTrigger and VerifyTrigger start the capture, and AutoRetrieval or
 * IncrementalUpdate copy buckets into m_Result through ScaleAndCopy. Every step after
 * EarlyConfigure reads the shared m_Config, m_Result and m_CaptureConfig fields, so EarlyConfigure
 * has to run first.
 */
using System;
using System.IO;
using System.Collections;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics.Timing;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.RFModel;
using Agilent.Common.MemoryManager;

namespace HADS.SigAcq
{
	/// <summary>
	/// Acquisition-step overrides for this hardware. All per-acquisition state lives in the fields
	/// below and is reused from one acquisition to the next rather than rebuilt.
	/// </summary>
	public class SacqT2BucketGenerator : SacqBucketGenerator
	{
		// Variables
		private const int tapCount = 256;	// Table taps count

		/// <summary>
		/// Public latches that are assigned from outside. Bind calls Bind on each one without a
		/// null check, so all six must exist before Bind runs. Later code tests Bound before most
		/// Set calls.
		/// </summary>
		public Latch ml_CaptureMemorySelect;
		public Latch ml_DifSourceSelect;
		public Latch ml_ReconSourceSelect;
		public Latch ml_AdcSelect;
		public Latch ml_DifFifoReset;			// Pulse can be used to reset the Dif FIFO before data is set to it.
		public Latch ml_ReSyncDifDspEnable;		// Setting this to 1 means the dif data is going into the interpolator DSP

		// Variables
		protected int m_OverLoadDelayFactor;
		/// <summary>
		/// Read in Init only, to report whether high ADC dither is available.
		/// </summary>
		protected AdcDither m_AdcDither;
		/// <summary>
		/// Table delay for the current RBW, possibly scaled by sweep rate. The result is copied
		/// into m_OverLoadDelayFactor.
		/// </summary>
		protected int m_delay;
		/// <summary>
		/// Ascending RBW keys in Hz, walked to find the next larger table entry when the configured
		/// bandwidth is not an exact key.
		/// </summary>
		protected int[] m_rbws;
		/// <summary>
		/// Both tables are keyed by the same RBW values in Hz. The first gives an integer delay and
		/// the second the ST value that divides 1e9 in the sweep-rate factor.
		/// </summary>
		private Hashtable m_RBWOverloadTable;
		private Hashtable m_RBWOverloadTableST;
		
		/// <summary>
		/// Hardware objects filled by Bind. They are null until then, and ValidHardware and the
		/// late-configure methods test some of them.
		/// </summary>
		private T2Receiver m_T2Receiver = null;
		private T2AdcSystem m_T2AdcSystem = null;
		private T2DigitalIf m_T2DigitalIf = null;
		private ToronadoTrigger m_ToronadoTrigger = null;
		private ToronadoGate m_ToronadoGate = null;
		private ToronadoDmaDriver m_T2DmaDriver = null;
		private ToronadoBucketCompensator m_T2BucketCompensator = null;
		private SAAifSignalRoute m_AifSignalRoute;
		private ResBwSwitchingGain m_RbwAlignment;
		private ToronadoOverloadDetector m_OverloadDetector = null;
		private ToronadoTriggerOutRouter m_TrigOutRouter = null;
		private ClearDetectors m_clearDetectors = null;
		private RFPreselInputControl m_rfpreselInputControl = null;
		private RFPreselector m_rfPreselector = null;
		private Synthesizer m_Synth;
		private Preselector m_Preselector = null;
		private ExtSourceControl m_ExtSourceControl;
		private ToronadoVideoOut m_ToronadoVideoOut = null;
		private HWCapabilitiesContainer m_HWCapabilitiesContainer = null;
		private Interpolator m_Interpolator;
		private FeldsparInputFilterTaps m_FeldsparInputFilterTaps = null;
		private SacqBucketConfig m_Config = null;
		private SacqBucketResult m_Result = null;
		
		/// <summary>
		/// One capture description reused across acquisitions. Both late-configure methods Reset
		/// and refill it, and AutoRetrieval adjusts its PostTriggerCount and StaleDataCount after a
		/// pretrigger capture.
		/// </summary>
		private ToronadoDmaDriver.CaptureConfig m_CaptureConfig = new ToronadoDmaDriver.CaptureConfig();
		/// <summary>
		/// Created once in the constructor and handed to the DMA driver whenever stepped or
		/// software gate control is used.
		/// </summary>
		private GateControlDelegate	m_GateControlCallback;
		/// <summary>
		/// RBW switching gain error in dB. PreAlign sets it, each late-configure zeroes it, and it
		/// is added in every gain sum.
		/// </summary>
		private double m_AmpErrorsRbwGain;
		/// <summary>
		/// Over-sweep amplitude compensation in dB, capped at 2.5. It is subtracted in the gain
		/// used by both scaling paths.
		/// </summary>
		private double m_AmpErrorsOverSweepComp;
		/// <summary>
		/// True when a RosenFell detector is among the first three and the acquisition is not
		/// interpolating. It controls FirstBucketOdd and is passed to FirstSampleIndex.
		/// </summary>
		private bool m_RosenFell_Active;
		/// <summary>
		/// Fixed value subtracted from FeGain in every gain sum in this class.
		/// </summary>
		private double m_AmplitudeAdjustmentForT2 = -11.12;
		/// <summary>
		/// Cached complex filter taps stored as interleaved real and imaginary pairs. GetFilterTaps
		/// fills it, and it is reloaded only when the tap file's write time changes.
		/// </summary>
		private double[] m_FilterTaps;
		private DateTime m_LastDateTime;
		/// <summary>
		/// Raw capture buffer. AutoRetrieval reallocates it only when TotalPoints exceeds its
		/// capacity, and otherwise resizes it in place.
		/// </summary>
		private ArraySegmentEx<int> m_RawData;
		/// <summary>
		/// Output of the interpolator, sized as TotalPoints divided by the channels used, and grown
		/// the same way as m_RawData.
		/// </summary>
		private ArraySegmentEx<double> m_InterpolatedData;
		private ChirpSweepConfig m_chirpConfig;
		private SavedRbwParameters m_savedRbwParameters;
		private SegmentedMemoryPool<double> m_SegmentedMemoryPool;

		// Constructor
		public SacqT2BucketGenerator() : base()
		{
			m_T2DigitalIf = null;
			m_T2AdcSystem = null;
			m_T2Receiver = null;
			m_ToronadoTrigger = null;
			m_ToronadoGate = null;
			m_T2DmaDriver = null;
			m_T2BucketCompensator = null;
			m_OverloadDetector = null;
			m_Config = null;
			m_Result = null;

			// The interpolator is built once and reused for every interpolating retrieval.
			m_Interpolator = new Interpolator();

			// Binding the delegate here keeps one callback instance. LateConfigure registers it
			// with the DMA driver only when gating needs per-gate setup.
			m_GateControlCallback = new GateControlDelegate(this.SetupNextGate);

			// Default overload delay factor, used whenever IfBw is at most 390 kHz or the sweep
			// rate is zero.
			m_OverLoadDelayFactor = 300;

			m_delay = 450;
			
			m_RBWOverloadTable = new Hashtable();
			m_RBWOverloadTableST = new Hashtable();
			// Must stay ascending and match the table keys, because the lookup in LateConfigure
			// takes the first entry strictly greater than the requested RBW.
			m_rbws = new int[] {	430000, 470000, 510000, 560000, 620000, 680000,
									750000, 820000, 910000, 1000000, 1100000, 1200000,
									1300000, 1500000, 1600000, 1800000, 2000000, 2200000,
									2400000, 2700000, 3000000, 4000000, 5000000, 6000000, 8000000};

			// Each RBW gets one entry in both tables. The integer tables map to ints and the ST
			// tables to doubles, and LateConfigure casts them back to those types.
			m_RBWOverloadTable.Add(430000, 2190); m_RBWOverloadTableST.Add(430000, 0.05469666667);
			m_RBWOverloadTable.Add(470000, 1880); m_RBWOverloadTableST.Add(470000, 0.04573);
			m_RBWOverloadTable.Add(510000, 1670); m_RBWOverloadTableST.Add(510000, 0.03891533333);
			m_RBWOverloadTable.Add(560000, 1440); m_RBWOverloadTableST.Add(560000, 0.03228);
			m_RBWOverloadTable.Add(620000, 1250); m_RBWOverloadTableST.Add(620000, 0.026362);
			m_RBWOverloadTable.Add(680000, 1110); m_RBWOverloadTableST.Add(680000, 0.022058);
			m_RBWOverloadTable.Add(750000,  970); m_RBWOverloadTableST.Add(750000, 0.01811266667);
			m_RBWOverloadTable.Add(820000,  880); m_RBWOverloadTableST.Add(820000, 0.01524333333);
			m_RBWOverloadTable.Add(910000,  780); m_RBWOverloadTableST.Add(910000, 0.012374);
			m_RBWOverloadTable.Add(1000000, 710); m_RBWOverloadTableST.Add(1000000, 0.010222);
			m_RBWOverloadTable.Add(1100000, 660); m_RBWOverloadTableST.Add(1100000, 0.008428666667);
			m_RBWOverloadTable.Add(1200000, 610); m_RBWOverloadTableST.Add(1200000, 0.007173333333);
			m_RBWOverloadTable.Add(1300000, 570); m_RBWOverloadTableST.Add(1300000, 0.006097333333);
			m_RBWOverloadTable.Add(1500000, 520); m_RBWOverloadTableST.Add(1500000, 0.004662666667);
			m_RBWOverloadTable.Add(1600000, 510); m_RBWOverloadTableST.Add(1600000, 0.004124666667);
			m_RBWOverloadTable.Add(1800000, 480); m_RBWOverloadTableST.Add(1800000, 0.003228);
			m_RBWOverloadTable.Add(2000000, 460); m_RBWOverloadTableST.Add(2000000, 0.00269);
			m_RBWOverloadTable.Add(2200000, 450); m_RBWOverloadTableST.Add(2200000, 0.002152);
			m_RBWOverloadTable.Add(2400000, 450); m_RBWOverloadTableST.Add(2400000, 0.001793333333);
			m_RBWOverloadTable.Add(2700000, 430); m_RBWOverloadTableST.Add(2700000, 0.001434666667);
			m_RBWOverloadTable.Add(3000000, 430); m_RBWOverloadTableST.Add(3000000, 0.001255333333);
			m_RBWOverloadTable.Add(4000000, 420); m_RBWOverloadTableST.Add(4000000, 0.001076);
			m_RBWOverloadTable.Add(5000000, 420); m_RBWOverloadTableST.Add(5000000, 0.001076);
			m_RBWOverloadTable.Add(6000000, 420); m_RBWOverloadTableST.Add(6000000, 0.001076);
			m_RBWOverloadTable.Add(8000000, 420); m_RBWOverloadTableST.Add(8000000, 0.001076);

			m_SegmentedMemoryPool = new SegmentedMemoryPool<double>(Agilent.Physics.MemoryManager.ArrayManagerDouble);
		}

		/// <summary>
		/// False before Bind has run or when any of the DMA driver, trigger or gate is missing or
		/// reports invalid hardware.
		/// </summary>
		public override bool ValidHardware
		{
			get
			{
				return (	(m_T2DmaDriver != null)
					&&		(m_ToronadoTrigger != null)
					&&		(m_ToronadoGate != null)
					&&		(m_T2DmaDriver.ValidHardware)
					&&		(m_ToronadoTrigger.ValidHardware)
					&&		(m_ToronadoGate.ValidHardware)
					);
			}
		}

		public override SacqBaseConfig CurrentConfig
		{
			get
			{
				return m_Config;
			}
		}

		public override SacqBaseResult CurrentResult
		{
			get
			{
				return m_Result;
			}
		}

		////////////////////////////////////////////////////////////////////////
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			// Each hardware object is looked up by name. A direct cast throws if the object has
			// another type, while an as cast yields null. A missing (null) entry stays null under
			// either cast.
			m_T2DigitalIf = (T2DigitalIf) hwMgr.GetHardware("ToronadoDigitalIf");
			m_T2AdcSystem = (T2AdcSystem) hwMgr.GetHardware("T2AdcSystem");
			m_T2Receiver = (T2Receiver) hwMgr.GetHardware("T2Receiver");

			m_ToronadoTrigger = (ToronadoTrigger) hwMgr.GetHardware("ToronadoTrigger");
			m_ToronadoGate = (ToronadoGate) hwMgr.GetHardware("ToronadoGate");
			m_T2DmaDriver = (ToronadoDmaDriver) hwMgr.GetHardware("ToronadoDmaDriver");
			m_T2BucketCompensator = (ToronadoBucketCompensator) hwMgr.GetHardware("T2BucketCompensator");
  	        m_AifSignalRoute = (SAAifSignalRoute)hwMgr.GetHardware("AifSignalRoute");
			m_RbwAlignment = (ResBwSwitchingGain)hwMgr.GetHardware("ResBwSwitchingGain");
            m_OverloadDetector = (ToronadoOverloadDetector)hwMgr.GetHardware("OverloadDetector");
			m_BusCtrl = (ILBControl)hwMgr.GetHardware("ILBControl");
            m_Synth = (Synthesizer)hwMgr.GetHardware("Synthesizer");
			m_Preselector = hwMgr.GetHardware("Preselector") as Preselector;
			m_ExtSourceControl = (ExtSourceControl) hwMgr.GetHardware("ExtSourceControl");
			m_ToronadoVideoOut = (ToronadoVideoOut) hwMgr.GetHardware("ToronadoVideoOut");
			m_AdcDither = (AdcDither) hwMgr.GetHardware("AdcDither");
			m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
			m_FeldsparInputFilterTaps = hwMgr.GetHardware("FeldsparInputFilterTaps") as FeldsparInputFilterTaps;
			m_TrigOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as ToronadoTriggerOutRouter;
			m_clearDetectors = hwMgr.GetHardware("ClearDetectors") as ClearDetectors;
			m_rfpreselInputControl = hwMgr.GetHardware("InputControl") as RFPreselInputControl;
            m_rfPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;
			m_chirpConfig = hwMgr.GetHardware("ChirpSweepConfig") as ChirpSweepConfig;

			// The latches are bound after the hardware objects, through the same manager.
			ml_CaptureMemorySelect.Bind(hwMgr);
			ml_DifSourceSelect.Bind(hwMgr);
			ml_ReconSourceSelect.Bind(hwMgr);
			ml_AdcSelect.Bind(hwMgr);
			ml_DifFifoReset.Bind(hwMgr);
			ml_ReSyncDifDspEnable.Bind(hwMgr);
		}

		////////////////////////////////////////////////////////////////////////
		public override void Init()
		{
			// Dereferences m_HWCapabilitiesContainer and m_AdcDither without checks, so Bind must
			// have found both.
			SweptDifCapabilitiesContainer container = m_HWCapabilitiesContainer.GetNewSweptDifCapabilityContainer();
			
			// The capability container advertises swept-bucket requests and these three filter
			// shapes under the name SweptT2.
			string[] supportedAcquisitionRequests = new string[] {"SweptBuckets"};
			string[] supportedFilterShapes = new string[] {"Gaussian", "Flattop", "Custom"};

            m_savedRbwParameters = new SavedRbwParameters();
			container.Name = "SweptT2";
			container.ADCDitherHighAvailable = m_AdcDither.HighAvailable;
			container.IFType = "NarrowBandIF";
			container.HardwareCorrectionsSupported = true;
			container.SupportedAcquisitionRequests = supportedAcquisitionRequests;
			container.SupportedFilterShapes = supportedFilterShapes;
			container.ToronadoDif = m_T2DigitalIf;
			container.ToronadoTrigger = m_ToronadoTrigger;

			if (m_T2DmaDriver != null)
			{
                // Partial DMA data is delivered to IncrementalUpdate through this event.
                m_T2DmaDriver.OnIncrementalUpdate += 
					new ToronadoDmaDriver.IncrementalUpdateHandler(this.IncrementalUpdate);
			}

			// The flag is set only when the full chain from receiver to ReceiverApi is present. It
			// is set through the type name, so the value is shared rather than held per instance.
			if (m_chirpConfig != null && m_T2Receiver != null && m_T2Receiver.ReceiverApi != null &&  m_T2Receiver.ReceiverApi.ReceiverApi != null)
			{
				ChirpSweepConfig.LowSampleRateFilterAvailable = m_T2Receiver.ReceiverApi.ReceiverApi.RxFpga.HaveCapability(Agilent.CommonBaseband.HWControl.RxFpga.Capability.HighPerformance);
			}
		}

		////////////////////////////////////////////////////////////////////////
		public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
		{
			// Returns false if config or result has the wrong type. If the config cast succeeds
			// and the result cast fails, m_Config is new while m_Result keeps its earlier value.
			bool ret = true;

			try
			{
				m_Config = (SacqBucketConfig) config;
				m_Result = (SacqBucketResult) result;
				// LateConfigure later adds latency and filter delays to TriggerDelaySec, so the
				// user's value is copied first.
				m_Config.UserTriggerDelay = m_Config.TriggerDelaySec;	// Preserve the TD entered by user for use later.
			}
			catch (System.InvalidCastException)
			{
				ret = false;
			}

			// If any prior triggering system left armed-and-ready, clean things up here...
			if (m_ToronadoTrigger != null)
			{
				// Any trigger still armed from a previous acquisition is shut down before this one
				// is configured, with the trigger config passed in even if the cast above failed.
				m_ToronadoTrigger.ShutdownTrigger(config.TriggerConfig);
			}
			// When bus control is bound, its I/O is synchronised after any trigger shutdown.
			if (m_BusCtrl != null)
			{
				m_BusCtrl.SyncIo();
			}

			return ret;
		}

		////////////////////////////////////////////////////////////////////////
		public override void ClearDetectors(AbortHandler abortHandler)
		{
			// Uses m_Config from EarlyConfigure. Detectors are cleared only when the config asks
			// for it after a prior abort.
			if (m_Config.ClearDetectorsFromPriorAbort)
			{
				m_clearDetectors.Clear(m_Config, m_Result, abortHandler);
			}
		}

		////////////////////////////////////////////////////////////////////////
		public override bool LateConfigure(AbortHandler abortHandler)
		{
			// ret is never changed. Every failure inside returns false directly.
			bool ret = true;
			bool tgSupported = true;

			// DacOutputHold is set to 1 here and back to 0 near the end of this method under the
			// same condition, so it brackets the reprogramming below.
			if (m_Config.AnalogOutZeroSpanState == AnalogOutZeroSpanState.KeepTargetSweepTime &&
				m_Config.AnalogOutType != AnalogOutType.CwFrequency)
			{
				m_T2DigitalIf.DacOutputHold = 1;
			}

			if (	(m_ToronadoTrigger == null)
				||	(m_ToronadoGate == null)
				||	(m_T2DigitalIf == null)
				||	(m_T2DmaDriver == null)
				)
				return false;

			// The chirp configuration is computed first because UseChirpFilter and its rates, taps
			// and decimation are read by SetupReceiver and by the steps below.
			m_chirpConfig.Configure(m_Config, m_AifSignalRoute);

			// Filter type 0 selects the custom Feldspar input taps in SetupReceiver.
			if (false == SetupReceiver(0))
				return false;

			// Both amplitude corrections start at zero on every configure. PreAlign may set the
			// RBW gain later.
			m_AmpErrorsRbwGain = 0.0;
			m_AmpErrorsOverSweepComp = 0.0;

			// for sweeped, calculate 5LOG{1 + (swprt/Fif^2)^2} + 0.304(swprt/(bw*vb))^2
			// for zero span, vbw smaller than 3*bw, and swprt < 304*vbw/bw: calculate 5LOG{1 + (swprt/Fif^2)^2}
			// null otherwise
			if (m_Config.IfBwType == IfBwTypes.PossibleValues.Explicit && m_Config.SweepRate > 0)
				if (m_Config.DetectionMode == DetectorMode.AverageBase2 ||
					m_Config.DetectionMode == DetectorMode.LogAmp_PosPeakBase2 ||
					m_Config.DetectionMode == DetectorMode.PosPeakBase2)
				{
					// The over-sweep correction is computed only without gating or RF preselector
					// stepping. With the chirp filter, the chirp configuration's value is used
					// instead of the formula.
					if (m_Config.GateConfig.TGState == false && m_Config.GateConfig.RFPreselStepMode == false)
					{
						if (m_chirpConfig.UseChirpFilter)
						{
							m_AmpErrorsOverSweepComp = m_chirpConfig.OverSweepCompensation_dB;
						}
						else
						{
							// term5 is 5·log10(1 + term1²) and term6 is 0.304·term2²/(1 + term1²).
							// For example, term1 = 1 and term2 = 0.5 give term5 ≈ 1.505 and term6
							// = 0.304·0.25/2 = 0.038, about 1.54 dB in total, which is under the
							// 2.5 dB cap.
							double actualBW = m_T2DigitalIf.PreviewSweepCompFactor(m_Config.IfBw, m_Config.IfBwType) * m_Config.IfBw;
							double term1 = 0.4413 * m_Config.SweepRate / (actualBW * actualBW);
							double term2 = m_Config.SweepRate / (m_Config.IfBw * m_Config.VideoBandwidth);
							double term3 = 1 + term1 * term1;
							double term4 = term2 * term2;
							double term5 = 5 * Math.Log10(term3);
							double term6 = 0.304 * term4/term3;

							m_AmpErrorsOverSweepComp = term5 + term6;
							if (m_AmpErrorsOverSweepComp > 2.5) m_AmpErrorsOverSweepComp = 2.5;
						}
					}
				}

			if (m_Config.Interpolating == false)
			{
				// Only detector slots 0 to 2 are checked, and only up to NumDetectors, so a
				// RosenFell detector in a later slot does not set the flag.
				m_RosenFell_Active = (m_Config.NumDetectors >= 1 && m_Config.DetectionModes[0] == DetectorMode.RosenFell) ||
									(m_Config.NumDetectors >= 2 && m_Config.DetectionModes[1] == DetectorMode.RosenFell) ||
									(m_Config.NumDetectors >= 3 && m_Config.DetectionModes[2] == DetectorMode.RosenFell);
			}
			else
			{
				m_RosenFell_Active = false;
			}

			if (m_AifSignalRoute != null)
			{
				// Prefilter compensation needs the signal route for the prefilter bandwidth, so it
				// is skipped when no route is bound.
				if (m_Config.UsePrefilterCompensation)
				{
					m_T2DigitalIf.SetPrefilterCompensation(	m_Config.IfBw, 
															m_Config.IfBwType, 
															m_AifSignalRoute.PrefilterBandWidthInHz, 
															m_AifSignalRoute.Prefilter);
				}
			}

			m_T2DigitalIf.VideoDecimation = (uint)m_Config.VideoDecimation;

			// Only the first acquisition programs the IF bandwidth. Later continuous acquisitions
			// keep the existing filter and just keep the chirp filter from being force-cleared.
			if (m_Config.IsFirstAcquisition)
			{
				// The force-clear flag is set before SetIfBandwidth is called, true when the chirp
				// filter is not in use.
				if (m_chirpConfig.UseChirpFilter == true)
				{
					m_T2DigitalIf.ForceClearChirpFilter = false;
				}
				else
				{
					m_T2DigitalIf.ForceClearChirpFilter = true;
				}

				m_Result.ActualIFBW = m_T2DigitalIf.SetIfBandwidth(
					m_Config.IfBw, m_Config.IfBwType, m_Config.SacqReqType);
				m_Result.ActualIFType = IFTypes.NarrowBandIF;

				if (m_chirpConfig.UseChirpFilter == true)
				{
					// Chirp decimation is applied after the IF bandwidth has been set.
					m_T2DigitalIf.SetDecimation(m_chirpConfig.DecCoarse, m_chirpConfig.DecFine);
				}
			}
			else
			{
				m_T2DigitalIf.ForceClearChirpFilter = false;
			}
			m_T2DigitalIf.MixMod = 0;
			m_T2DigitalIf.SetEMIBand(m_Config.emiBand);

			// The first acquisition programs full video processing, with the DAC needed for the
			// three external analog-out types. Later acquisitions only apply VBW settling.
			if (m_Config.IsFirstAcquisition)
			{
				bool DAC_needed = false;

				if (m_Config.AnalogOutType == AnalogOutType.ExtAmplitude ||
					m_Config.AnalogOutType == AnalogOutType.ExtFrequency ||
					m_Config.AnalogOutType == AnalogOutType.ExtOptimizedSpan)
					DAC_needed = true;

				m_T2DigitalIf.SetVideoProcessing(
					m_Config.VideoBandwidths, 
					m_Config.DetectionModes,
					m_Config.AverageTypes,
					m_Config.NumDetectors,
					m_Config.Interpolating,
					DAC_needed);
			}
			else
			{
				m_T2DigitalIf.SetVBWSettling();
			}

			if (m_chirpConfig.UseChirpFilter)
			{
				// setup the re-sync dif
				if (this.ml_ReSyncDifDspEnable != null && this.ml_ReSyncDifDspEnable.Bound &&
					this.ml_DifFifoReset != null && this.ml_DifFifoReset.Bound)
				{
					// The FIFO is reset with a 1 then 0 pulse on a non-continuous or first
					// acquisition. The re-sync DSP is disabled only in KeepTargetSweepTime
					// zero-span analog-out.
					if (m_Config.ContinuousCapture == false || m_Config.IsFirstAcquisition == true)
					{
						if (m_Config.AnalogOutZeroSpanState == AnalogOutZeroSpanState.KeepTargetSweepTime)
						{
							this.ml_ReSyncDifDspEnable.Set(0);
							this.ml_DifFifoReset.Set(1);
							this.ml_DifFifoReset.Set(0);							
						}	
						else
						{
							this.ml_ReSyncDifDspEnable.Set(1);
							this.ml_DifFifoReset.Set(1);
							this.ml_DifFifoReset.Set(0);				
						}
					}
				}
			}

			// Interpolator state is kept across continuous acquisitions and cleared only when a
			// capture starts fresh.
			if ((m_Config.ContinuousCapture == false) || (m_Config.IsFirstAcquisition == true))
			{
				m_T2DigitalIf.ClearInterpolator();
			}

			if (m_chirpConfig.UseChirpFilter == true)
			{
				// The detector source follows chirp mode: 1 with the chirp filter, 0 without it.
				m_T2DigitalIf.DetSource = 1;
			}
			else
			{
				m_T2DigitalIf.DetSource = 0;
			}
			if (	m_Config.AnalogOutZeroSpanState == AnalogOutZeroSpanState.KeepTargetSweepTime &&
					m_Config.AnalogOutType != AnalogOutType.CwFrequency)
			{
				m_T2DigitalIf.DacOutputHold = 0;
			}

			// A fresh timing description is built on each call, and the shared capture description
			// is reset before being refilled.
			ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();
			timingConfig.Reset();
			m_CaptureConfig.Reset();

			m_CaptureConfig.ContinuousCapture = m_Config.ContinuousCapture;
			m_CaptureConfig.IsFirstAcquisition = m_Config.IsFirstAcquisition;

			m_CaptureConfig.Channels = (uint)m_T2DigitalIf.ChannelsUsed;
			m_CaptureConfig.AcqType = ToronadoDmaDriver.AcqSource.BktAcq;
			m_CaptureConfig.UpdateInterval = m_Config.UpdateInterval;

			m_CaptureConfig.SoftwareGateCtrl = m_Config.GateConfig.SoftwareGateControl;
			m_CaptureConfig.TGState = m_Config.GateConfig.TGState;
			m_CaptureConfig.TGTriggerType = m_Config.GateConfig.TGTriggerType;
			m_CaptureConfig.RFPreselStepMode = m_Config.GateConfig.RFPreselStepMode;
			// The same condition is tested in SetupNextGate. The callback is installed only for
			// software gate control, or for gating or RF preselector stepping paced by a TSPoint
			// trigger.
			if (m_CaptureConfig.SoftwareGateCtrl || ((m_Config.GateConfig.TGState || m_Config.GateConfig.RFPreselStepMode) && (m_Config.GateConfig.TGTriggerType == SourceTriggerSource.TSPoint)))
				m_T2DmaDriver.SetGateControlMethod(m_GateControlCallback);

			m_CaptureConfig.BucketLength = m_Config.BucketLengthCount;
			m_CaptureConfig.AutoDiscardedCount = (uint)m_Config.AutoDiscardBuckets;

			m_Config.TriggerConfig.VbwActive = true;
			this.m_Config.TriggerConfig.ContinuousCapture = m_Config.ContinuousCapture;
			this.m_Config.TriggerConfig.IsFirstAcquisition = m_Config.IsFirstAcquisition;

			// With a variable first bucket, the trigger is still given the regular bucket length.
			if (m_Config.VariableFirstBucketLengthCount > 0)
				m_Config.TriggerConfig.BucketLength = m_Config.BucketLengthCount;
			
			// Accumulates, in seconds, how far the data lags the trigger. It starts at the
			// negative trigger latency, and the blocks below add filter delays that apply only to
			// a real trigger.
			double weArePastOurTrigger = -m_ToronadoTrigger.GetSweptTriggerLatency(m_Config.TriggerConfig.TriggerType, m_Config.TriggerConfig.FrameSyncMode);
			
			// In zero span with a real trigger, the Feldspar delay is always added. The IF
			// bandwidth delay is added too when the config asks for zero-span trigger delay
			// compensation.
			if(m_Config.SweepRate == 0 && m_Config.TriggerConfig.TriggerType != SweptTriggerSource.PossibleValues.FreeRun &&
				m_Config.TriggerConfig.TriggerType != SweptTriggerSource.PossibleValues.None)
			{
				weArePastOurTrigger += m_T2DigitalIf.GetSweptFeldsparDelay();
				if(m_Config.CompensateZeroSpanTriggerDelay)
				{
					weArePastOurTrigger += m_T2DigitalIf.PreviewIfBwDelayInSec(m_Config.IfBw, m_Config.IfBwType, SacqCaptureSELECT.sacqBUCKETcapture);
				}
			}

			if(m_chirpConfig.UseChirpFilter == true && m_Config.TriggerConfig.TriggerType != SweptTriggerSource.PossibleValues.FreeRun &&
				m_Config.TriggerConfig.TriggerType != SweptTriggerSource.PossibleValues.None)
			{
				weArePastOurTrigger += m_T2DigitalIf.PreviewTriggerDelayDueToChirpInSec(m_Config.IfBw, m_Config.IfBwType, SacqCaptureSELECT.sacqBUCKETcapture, m_Config.SweepRate);
			}

			// From here on, TriggerDelaySec includes the latency and filter delays. The user's
			// value remains in UserTriggerDelay.
			m_Config.TriggerDelaySec += weArePastOurTrigger;

			// Trigger and gate level detection use log-magnitude data when an average detector is
			// active, and video data otherwise.
			if (m_T2DigitalIf.AverageDetectorInUse != 0)
			{
				m_Config.TriggerConfig.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
				m_Config.GateConfig.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
			}
			else
			{
				m_Config.TriggerConfig.TrigData = SacqTriggerConfig.TrigDataType.Video;
				m_Config.GateConfig.TrigData = SacqTriggerConfig.TrigDataType.Video;
			}

			// Seconds are converted to sample clocks and rounded by adding 0.5 before the int
			// cast. For example, 2.4 samples become (int)2.9 = 2.
			int offsetInSamples = (int) (weArePastOurTrigger * ToronadoDigitalIf.SampleClockRate + 0.5);

			// The sweep is lengthened by the same offset so the captured window still covers the
			// whole sweep after the trigger shift.
			timingConfig.SweepLength = m_Config.SweepLength + (ulong) offsetInSamples;
			timingConfig.BucketLength = m_Config.BucketLengthCount;
			timingConfig.CompLagDelay = (uint)m_Config.CompLagDelay;
			timingConfig.CompLeadDelay = (uint)m_Config.CompLeadDelay;
			timingConfig.PostSweepCapture = (uint) m_Config.PostSweepCapture;
			timingConfig.VariableFirstBucketLength = m_Config.VariableFirstBucketLengthCount;

			// FirstBucketOdd is set only when RosenFell detection is active and the config
			// requests an odd first bucket.
			if(m_RosenFell_Active && m_Config.FirstBucketOdd)
			{
				timingConfig.FirstBucketOdd = 1;
			}
			
			if ((m_chirpConfig.UseChirpFilter) && (m_Config.SweepRate != 0))
			{
				// CompLagDelay is normally set to the complete value from 451 samples (ASA) plus the Min IF delay from 
				// pSA/ASA frequency dependent equation.
				// If we are not using ASA, and thus running in pSA mode, then we need to subtract off the Min IF delay from
				// the CompLagDelay.
				uint MinIFDelayForTriggerSource = (uint)m_T2DigitalIf.PreviewMinDelayIF(m_Config.IfBw);

				// protect against a negative delay value, which can occur if we are not in ILS (ASA _toronado DLL), but
				// we are in pSA.
				if (timingConfig.CompLagDelay > MinIFDelayForTriggerSource)
				{
					// CompLagDelay is unsigned, so the subtraction happens only when it stays
					// positive. Otherwise the lag delay is left unchanged.
					timingConfig.CompLagDelay -= MinIFDelayForTriggerSource;
				}
			}
			
			m_CaptureConfig.SweepLength = timingConfig.SweepLength;

			if (m_Config.Interpolating == true)
			{
				// When interpolating, the post-trigger count is the number of whole buckets in the
				// sweep less 10 samples. For example, a sweep of 10010 samples with 100-sample
				// buckets gives 100.
				m_CaptureConfig.PostTriggerCount = (uint) ((timingConfig.SweepLength - 10) / timingConfig.BucketLength);
			}
			else
			{
				m_CaptureConfig.PostTriggerCount = (uint) m_Config.AcquisitionPoints;
			}

			m_Result.TriggerDelayRemainderInSecs = 0;
			if(m_Config.TriggerDelaySec < 0)
			{
				// negative delay: assert pretrig, perform prefix acq of 1 bucket, then keep discarding preTrigger buckets.
				m_CaptureConfig.PreTriggerCount = (uint) ((-m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate) / timingConfig.BucketLength + 0.5);
				if(m_CaptureConfig.PostTriggerCount > m_CaptureConfig.PreTriggerCount)
				{
					m_CaptureConfig.PostTriggerCount -= m_CaptureConfig.PreTriggerCount;
				}
				else
				{
					m_CaptureConfig.PostTriggerCount = 0;
				}
				// The extra bucket is the prefix bucket. AutoRetrieval takes it back off
				// PostTriggerCount and counts it as stale data.
				m_CaptureConfig.PostTriggerCount += 1;

				// The pretrigger delay is rounded up to whole samples. The remainder is what whole
				// buckets miss: in the example above, -1030 + 10·100 = -30 sample clocks,
				// expressed in seconds.
				timingConfig.PreTriggerDelay = (uint) Math.Ceiling(-m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);	// Preserve as an int
				m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec + (m_CaptureConfig.PreTriggerCount * timingConfig.BucketLength) / ToronadoDigitalIf.SampleClockRate;
				m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
			}
			else
			{
				// A positive delay is truncated to whole samples, leaving under one sample period
				// in TriggerDelayRemainderInSecs.
				timingConfig.PostTriggerDelay = (uint) (m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);
				m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec - timingConfig.PostTriggerDelay/ToronadoDigitalIf.SampleClockRate;
				m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
			}

			// tgSupported is passed to SetupCapture and is false when gating is done by
			// hardware-triggered mode.
			if (GateMethod.TriggeredModeHardware == m_Config.GateConfig.GateMethod)
				tgSupported = false;

			// Timing is programmed before capture, and capture before trigger and gate. Any
			// failure aborts the configure with false.
			if(!m_ToronadoTrigger.SetupTiming(timingConfig))
				return false;

			if(!m_T2DmaDriver.SetupCapture(m_CaptureConfig, tgSupported))
				return false;

			m_Config.GateConfig.ContinuousCapture = m_Config.ContinuousCapture;

			// Gate durations are converted from seconds to rounded sample counts. With a negative
			// trigger delay, the rounded delay in samples is added to the first gate only.
			if (m_Config.GateConfig.GateDurationsSec != null && m_Config.GateConfig.GateDurationsSec.Length != 0)
			{
				m_Config.GateConfig.GateDurationsCount = new uint[m_Config.GateConfig.GateDurationsSec.Length];
				double gt;
				for(int i = 0; i < m_Config.GateConfig.GateDurationsSec.Length; i++)
				{
					gt = m_Config.GateConfig.GateDurationsSec[i] * ToronadoDigitalIf.SampleClockRate;
					gt = Math.Round(gt);
					uint g = (uint) gt;
					if(i == 0 && m_Config.TriggerDelaySec < 0)
					{
						g += (uint) Math.Round(m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);
					}
					m_Config.GateConfig.GateDurationsCount[i] = g;
				}
			}
			m_Config.GateConfig.AvgDetectorChannels = m_T2DigitalIf.AverageDetectorInUse;
			// Gates use the same average-detector channels as the IF, and detectors are cleared
			// between gates.
			m_Config.GateConfig.ClearDetectorsBetweenGates = true;

			// QPD constants are loaded only on the first acquisition and only for quasi-peak
			// detection.
			if ((m_Config.DetectionMode == DetectorMode.QuasiPeak) && (m_Config.IsFirstAcquisition == true))
			{
				// set up the qpd constants for dwell/crest detection
				m_T2DigitalIf.ClearAndSetQPD(m_chirpConfig.UseChirpFilter);
			}
                
			// Short-circuit evaluation means the gate is not set up when trigger setup fails.
			if (	m_ToronadoTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler) == false ||
					m_ToronadoGate.SetupGate(m_Config.GateConfig) == false
				)
			{
				return false;
			}

			// For RBWs above 390 kHz while sweeping, the delay comes from the tables. An RBW with
			// no exact key takes the next larger key, and anything above 6 MHz without a key takes
			// the 8 MHz entry.
			if (m_Config.IfBw <= 390000 || m_Config.SweepRate == 0)
				m_OverLoadDelayFactor = 300;
			else
			{
				int bw = Convert.ToInt32(m_Config.IfBw);
				// Convert.ToInt32 rounds IfBw to an int key. For example, 900000 has no key, and
				// the loop picks 910000, giving a delay of 780 and an ST value of 0.012374.
				if (m_RBWOverloadTable.ContainsKey(bw) == false)
				{
					bool found = false;
					for (int i = 0; i < m_rbws.Length; i++)
						if (m_rbws[i] > bw)
						{
							bw = m_rbws[i];
							found = true;
							break;
						}

					if (found == false) bw = 8000000;
				}
				m_delay = (int) m_RBWOverloadTable[bw];
				double ST_factor = (double) m_RBWOverloadTableST[bw];
				// The delay is scaled only when the factor is below 10. For 910 kHz at a sweep
				// rate of 1e10, the factor is (1e9/0.012374)/1e10 ≈ 8.08, so the delay becomes
				// (int)(780·8.08) ≈ 6303.
				double factor = (1e9 / ST_factor) / m_Config.SweepRate;
				if (factor < 10)
				{
					m_delay = (int) (((double) m_delay) * factor);
				}

				m_OverLoadDelayFactor = m_delay;
			}

			// Delay plus receiver transit delay, both in channel 1 receiver samples, converted to
			// digital-IF sample clocks by the ratio of the two sample rates.
			int feldSize = (int)((m_OverLoadDelayFactor + m_T2Receiver.ReceiverApi.ReceiverApi.EstimateTransitDelay(1)) /
				m_T2Receiver.ReceiverApi.ReceiverApi.Channels[1].SampleRate * ToronadoDigitalIf.SampleClockRate);

            // Below 30 kHz IF bandwidth, no receiver delay is added to the overload mask.
            if (m_Config.IfBw < 30e3) feldSize = 0;

			// Overload is masked over the discarded buckets, the lead delay and the receiver
			// delay. For example, 100-sample buckets, 2 discarded buckets, a lead of 50 and
			// feldSize 0 give 250 samples.
			this.m_OverloadDetector.OverloadMaskDelay = (int) (double) (m_Config.BucketLengthCount * m_Config.DiscardBuckets + m_Config.CompLeadDelay + feldSize);
			// At the end of the sweep, overload is masked again over the buckets discarded there.
			this.m_OverloadDetector.OverloadRemaskDelay = m_Config.BucketLengthCount * m_Config.DiscardBucketsAtEndOfSweepCount;

			return ret;
		}

		/// <summary>
		/// Counterpart of LateConfigure for analog demodulation. It uses filter type 1 and programs
		/// channel 1 streaming video. It does not configure the chirp settings, convert gate
		/// durations or derive the overload delays, and its over-sweep correction ignores gating
		/// and chirp mode.
		/// </summary>
		public override bool LateConfigureForAnalogDemod(AbortHandler abortHandler)
		{
			bool ret = true;
			bool tgSupported = true;

			if ((m_ToronadoTrigger == null) || (m_ToronadoGate == null) || (m_T2DigitalIf == null) || (m_T2DmaDriver == null))
				return false;

			// Filter type 1 selects the Gaussian input filter with zero input filter delay.
			if (false == SetupReceiver(1))
				return false;

			m_AmpErrorsRbwGain = 0.0;
			m_AmpErrorsOverSweepComp = 0.0;

			// for sweeped, calculate 5LOG{1 + (swprt/Fif^2)^2} + 0.304(swprt/(bw*vb))^2
			// for zero span, vbw smaller than 3*bw, and swprt < 304*vbw/bw: calculate 5LOG{1 + (swprt/Fif^2)^2}
			// null otherwise
			if (m_Config.IfBwType == IfBwTypes.PossibleValues.Explicit && m_Config.SweepRate > 0)
				if (m_Config.DetectionMode == DetectorMode.AverageBase2 ||
					m_Config.DetectionMode == DetectorMode.LogAmp_PosPeakBase2 ||
					m_Config.DetectionMode == DetectorMode.PosPeakBase2)
				{
					// Same over-sweep formula and 2.5 dB cap as LateConfigure, but applied even
					// with gating or the chirp filter enabled.
					double actualBW = m_T2DigitalIf.PreviewSweepCompFactor(m_Config.IfBw, m_Config.IfBwType) * m_Config.IfBw;
					double term1 = 0.4413 * m_Config.SweepRate / (actualBW * actualBW);
					double term2 = m_Config.SweepRate / (m_Config.IfBw * m_Config.VideoBandwidth);
					double term3 = 1 + term1 * term1;
					double term4 = term2 * term2;
					double term5 = 5 * Math.Log10(term3);
					double term6 = 0.304 * term4/term3;

					m_AmpErrorsOverSweepComp = term5 + term6;
					if (m_AmpErrorsOverSweepComp > 2.5) m_AmpErrorsOverSweepComp = 2.5;
				}

			if (m_AifSignalRoute != null)
			{
				if (m_Config.UsePrefilterCompensation)
				{
					m_T2DigitalIf.SetPrefilterCompensation(	m_Config.IfBw, 
															m_Config.IfBwType, 
															m_AifSignalRoute.PrefilterBandWidthInHz, 
															m_AifSignalRoute.Prefilter);
				}
			}

			m_T2DigitalIf.VideoDecimation = (uint)m_Config.VideoDecimation;

			if (m_Config.Interpolating == false)
			{
				m_RosenFell_Active = (m_Config.NumDetectors >= 1 && m_Config.DetectionModes[0] == DetectorMode.RosenFell) ||
									(m_Config.NumDetectors >= 2 && m_Config.DetectionModes[1] == DetectorMode.RosenFell) ||
									(m_Config.NumDetectors >= 3 && m_Config.DetectionModes[2] == DetectorMode.RosenFell);
			}
			else
			{
				m_RosenFell_Active = false;
			}

			m_Result.ActualIFBW = m_T2DigitalIf.SetIfBandwidth(m_Config.IfBw, m_Config.IfBwType, m_Config.SacqReqType, false);			// No side-effects for AnalogDemod
			m_Result.ActualIFType = IFTypes.NarrowBandIF;			
		
			m_T2DigitalIf.MixMod = 0;

			// Streaming video processing on channel 1 is programmed on every call, not only on the
			// first acquisition.
			m_T2DigitalIf.SetVideoProcessingStreamCh1(m_Config.VideoBandwidths, m_Config.DetectionModes, m_Config.AverageTypes,
				m_Config.NumDetectors, m_Config.Interpolating);

			m_Config.TriggerConfig.VbwActive = true;

			ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();
			timingConfig.Reset();
			m_CaptureConfig.Reset();

			if (m_Config.VariableFirstBucketLengthCount > 0)
				m_Config.TriggerConfig.BucketLength = m_Config.BucketLengthCount;

			m_CaptureConfig.Channels = (uint)m_T2DigitalIf.ChannelsUsed;
			m_CaptureConfig.AcqType = ToronadoDmaDriver.AcqSource.BktAcq;
			m_CaptureConfig.UpdateInterval = m_Config.UpdateInterval;
			m_CaptureConfig.SoftwareGateCtrl = m_Config.GateConfig.SoftwareGateControl;
			m_CaptureConfig.TGState = m_Config.GateConfig.TGState;
			m_CaptureConfig.TGTriggerType = m_Config.GateConfig.TGTriggerType;
			m_CaptureConfig.RFPreselStepMode = m_Config.GateConfig.RFPreselStepMode;
			if (m_CaptureConfig.SoftwareGateCtrl || ((m_Config.GateConfig.TGState || m_Config.GateConfig.RFPreselStepMode) && (m_Config.GateConfig.TGTriggerType == SourceTriggerSource.TSPoint)))
				m_T2DmaDriver.SetGateControlMethod(m_GateControlCallback);
			m_CaptureConfig.BucketLength = m_Config.BucketLengthCount;
			m_CaptureConfig.AutoDiscardedCount = (uint)m_Config.AutoDiscardBuckets;

			// Trigger latency and filter delays are accumulated exactly as in LateConfigure and
			// folded into TriggerDelaySec and the sweep length.
			double weArePastOurTrigger = -m_ToronadoTrigger.GetSweptTriggerLatency(m_Config.TriggerConfig.TriggerType, m_Config.TriggerConfig.FrameSyncMode);

			if (m_Config.SweepRate == 0 && m_Config.TriggerConfig.TriggerType != SweptTriggerSource.PossibleValues.FreeRun &&
				m_Config.TriggerConfig.TriggerType != SweptTriggerSource.PossibleValues.None)
			{
				weArePastOurTrigger += m_T2DigitalIf.GetSweptFeldsparDelay();
				if(m_Config.CompensateZeroSpanTriggerDelay)
				{
					weArePastOurTrigger += m_T2DigitalIf.PreviewIfBwDelayInSec(m_Config.IfBw, m_Config.IfBwType, SacqCaptureSELECT.sacqBUCKETcapture);
				}
			}

			if(m_chirpConfig.UseChirpFilter == true && m_Config.TriggerConfig.TriggerType != SweptTriggerSource.PossibleValues.FreeRun &&
				m_Config.TriggerConfig.TriggerType != SweptTriggerSource.PossibleValues.None)
			{
				weArePastOurTrigger += m_T2DigitalIf.PreviewTriggerDelayDueToChirpInSec(m_Config.IfBw, m_Config.IfBwType, SacqCaptureSELECT.sacqBUCKETcapture, m_Config.SweepRate);
			}

			m_Config.TriggerDelaySec += weArePastOurTrigger;

			int offsetInSamples = (int) (weArePastOurTrigger * ToronadoDigitalIf.SampleClockRate + 0.5);

			timingConfig.SweepLength = m_Config.SweepLength + (ulong) offsetInSamples;

			m_CaptureConfig.SweepLength = timingConfig.SweepLength;
			timingConfig.BucketLength = m_Config.BucketLengthCount;
			timingConfig.CompLagDelay = (uint)m_Config.CompLagDelay;
			timingConfig.CompLeadDelay = (uint)m_Config.CompLeadDelay;
			timingConfig.PostSweepCapture = (uint)m_Config.PostSweepCapture;
			timingConfig.VariableFirstBucketLength = m_Config.VariableFirstBucketLengthCount;

			if (m_Config.Interpolating == true)
			{
				m_CaptureConfig.PostTriggerCount = (uint) ((timingConfig.SweepLength - 10) / timingConfig.BucketLength);
			}
			else
			{
				m_CaptureConfig.PostTriggerCount = (uint) m_Config.AcquisitionPoints;
			}

			m_Result.TriggerDelayRemainderInSecs = 0;
			// Same pretrigger split as LateConfigure, including the extra prefix bucket that
			// AutoRetrieval later removes.
			if(m_Config.TriggerDelaySec < 0)
			{
				// negative delay: assert pretrig, perform prefix acq of 1 bucket, then keep discarding preTrigger buckets.
				m_CaptureConfig.PreTriggerCount = (uint) ((-m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate) / timingConfig.BucketLength + 0.5);
				if(m_CaptureConfig.PostTriggerCount > m_CaptureConfig.PreTriggerCount)
				{
					m_CaptureConfig.PostTriggerCount -= m_CaptureConfig.PreTriggerCount;
				}
				else
				{
					m_CaptureConfig.PostTriggerCount = 0;
				}
				m_CaptureConfig.PostTriggerCount += 1;

				timingConfig.PreTriggerDelay = (uint) Math.Ceiling(-m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);	// Preserve as an int
				m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec + (m_CaptureConfig.PreTriggerCount * timingConfig.BucketLength) / ToronadoDigitalIf.SampleClockRate;
				m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
			}
			else
			{
				timingConfig.PostTriggerDelay = (uint) (m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);
				m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec - timingConfig.PostTriggerDelay/ToronadoDigitalIf.SampleClockRate;
				m_CaptureConfig.DiscardedCount = (uint)m_Config.DiscardBuckets;
			}

			if (m_T2DigitalIf.AverageDetectorInUse != 0)
			{
				m_Config.TriggerConfig.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
				m_Config.GateConfig.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
			}
			else
			{
				m_Config.TriggerConfig.TrigData = SacqTriggerConfig.TrigDataType.Video;
				m_Config.GateConfig.TrigData = SacqTriggerConfig.TrigDataType.Video;
			}
			
			if (GateMethod.TriggeredModeHardware == m_Config.GateConfig.GateMethod)
				tgSupported = false;

			if(m_RosenFell_Active && m_Config.FirstBucketOdd)
			{
				timingConfig.FirstBucketOdd = 1;
			}
			
			// Same order as LateConfigure: timing, capture, then trigger and gate.
			if(!m_ToronadoTrigger.SetupTiming(timingConfig))
				return false;

			if(!m_T2DmaDriver.SetupCapture(m_CaptureConfig, tgSupported))
				return false;
                
			if (m_ToronadoTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler) == false ||
				m_ToronadoGate.SetupGate(m_Config.GateConfig) == false)
			{
				return false;
			}

			return ret;
		}
		
		public override bool PreAlign(AbortHandler abortHandler)
		{
			bool ret = true;

			// Without an RBW alignment object, or with corrections off, the gain error stays at
			// the zero set by the late-configure step.
			if (m_RbwAlignment != null)
			{
				if (m_Config.UseCorrections)
				{
					try
					{
						// Any exception from the alignment is reported as false and leaves the
						// previous gain error in place. The late-configure methods reset this
						// value, so it only holds if PreAlign runs after them.
						m_AmpErrorsRbwGain = m_RbwAlignment.getGainError(abortHandler,
																			false);
					}
					catch (Exception)
					{
						ret = false;
					}
				}
			}

			return ret;
		}

		////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// SetupTrigger does everything it needs to do to prepare for the next acquisition.
		///
		/// The testing/retry cycle has all been subsumed here.
		/// </summary>
		/// <returns></returns>
		public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
		{
			// Both values are filled by the compensator through ref parameters.
			double ampErrors = 0;
			double offsetErrors = 0;

			// The external analog-out types derive slope and offset from the global gain sum
			// before the video output is programmed. Analog out Off only clears the video output.
			if(m_Config.AnalogOutType == AnalogOutType.ExtAmplitude ||
				m_Config.AnalogOutType == AnalogOutType.ExtFrequency ||
				m_Config.AnalogOutType == AnalogOutType.ExtOptimizedSpan)
			{
				m_T2BucketCompensator.DeriveSlopeAndOffset(ref ampErrors, ref offsetErrors,
					m_Config.FeGain - m_AmplitudeAdjustmentForT2 + m_Config.StartFreqRfFlatGain + m_AmpErrorsRbwGain);	// Global compensation

				bool eitherZeroSpanKeepSweepTimeOrCw;
				// Both zero-span sweep-time states count as zero span for the video output.
				// KeepUserSweepTime also clears the video output first.
				switch (m_Config.AnalogOutZeroSpanState)
				{
					case AnalogOutZeroSpanState.KeepUserSweepTime:
						m_ToronadoVideoOut.CleanVideoOut ();
						eitherZeroSpanKeepSweepTimeOrCw = true;
						break;
					case AnalogOutZeroSpanState.KeepTargetSweepTime:
						eitherZeroSpanKeepSweepTimeOrCw = true;
						break;
					default:
						eitherZeroSpanKeepSweepTimeOrCw = false;
						break;
				}
				
				m_ToronadoVideoOut.SetVideoOut(	m_Config.AnalogOutType, 
													m_Config.ScaleType, 
													m_Config.ScalePerDiv, 
													m_Config.RefLevel, 
													offsetErrors, 
													m_Config.AttenuationValue, 
													eitherZeroSpanKeepSweepTimeOrCw);
			}
			else if(m_Config.AnalogOutType == AnalogOutType.Off)
			{
				m_ToronadoVideoOut.CleanVideoOut();
			}

			// Video hold is suppressed whenever gating or RF preselector stepping is active.
			if(m_Config.GateConfig.RFPreselStepMode || m_Config.GateConfig.TGState)
				m_T2DigitalIf.SuppressHoldVideo = 1;
			
			// The log-magnitude scale and offset are required. Without them the step fails with
			// RESOURCE_MISSING before any gate is enabled.
			if (!m_T2BucketCompensator.LogMag_dBm_Factors(ref ampErrors, ref offsetErrors,
				m_Config.FeGain - m_AmplitudeAdjustmentForT2 + m_Config.StartFreqRfFlatGain + m_AmpErrorsRbwGain))	// Global compensation
			{
				return SacqReturnCODE.sacqReturnRESOURCE_MISSING;
			}

			// Trigger and gate level detection both use the same scale and offset as the captured
			// data.
			m_Config.TriggerConfig.VideoScale = ampErrors;
			m_Config.GateConfig.VideoScale = ampErrors;
			m_Config.TriggerConfig.VideoOffset = offsetErrors;
			m_Config.GateConfig.VideoOffset = offsetErrors;

			// The overload detector is armed here and read back later by CheckOverloadStatus.
			if (m_OverloadDetector != null)
			{
				m_OverloadDetector.Arm();
			}
			// RF preselector overload is reset only when the signal actually goes through the RF
			// preselection path, the same test CheckOverloadStatus uses.
			if ((m_rfpreselInputControl != null) && (m_rfPreselector != null) &&
				((ResultRFPreselectorRouteTypes) m_rfPreselector.RFPreselectorRoute == ResultRFPreselectorRouteTypes.RFPreselectionPath))
			{
				m_rfpreselInputControl.ResetHardwareOverload();
			}

			if(false == m_ToronadoGate.EnableGate(m_Config.GateConfig, abortHandler))
			{
				return SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
			}
			
			return SacqReturnCODE.sacqReturnOK;
		}

		public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
		{
			// Any failure during arming is not reported here. This always returns OK.
			m_ToronadoTrigger.ArmTrigger(m_Config.TriggerConfig, abortHandler);
			return SacqReturnCODE.sacqReturnOK;
		}

		public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
		{
			 // Trigger events are held back while verifying for exact-gate-count or continuous
			 // captures. Every path out releases them with SignalDelayedTriggerEvents and clears
			 // the flag.
			 m_Config.TriggerConfig.DelayTriggerEvents = m_Config.GateConfig.ExactNumberOfGates || m_Config.ContinuousCapture;
			SacqReturnCODE ret = m_ToronadoTrigger.VerifyTrigger(m_Config.TriggerConfig, abortHandler);
			// When the DMA driver adjusted the pretrigger, the capture start address and late DMA
			// setup are applied. Otherwise the 64-byte boundary alignment is cleared.
			if (m_CaptureConfig.PreTriggerAdjusted)
			{
				m_ToronadoTrigger.SetCaptureStartAddress();
				m_T2DmaDriver.LateDMASetup();
			}
			else
				m_ToronadoTrigger.SixtFourByteBoundaryAlignment = 0;
		
			if(ret != SacqReturnCODE.sacqReturnOK)
			{
				m_Config.TriggerConfig.SignalDelayedTriggerEvents();
				m_Config.TriggerConfig.DelayTriggerEvents = false;
				return ret;
			}

			// Continuous capture also requires the trigger to be reported valid.
			if(m_Config.ContinuousCapture == true)
			{
				ret = m_ToronadoTrigger.VerifyTrigValid(abortHandler);
				if(ret != SacqReturnCODE.sacqReturnOK)
				{
					m_Config.TriggerConfig.SignalDelayedTriggerEvents();
					m_Config.TriggerConfig.DelayTriggerEvents = false;
					return ret;
				}
			}

			if ((m_CaptureConfig.TGState && m_Config.GateConfig.TGTriggerType == SourceTriggerSource.TSPoint) || m_CaptureConfig.RFPreselStepMode)
			{
				// Gate armed, trigger enabled, then a 0-1-0 pulse on the CPU trigger latch starts
				// the first stepped gate.
				m_ToronadoGate.ml_GateArmCpuRdy.Set(1);
				m_ToronadoGate.ml_GateTrigEnable.Set(1);
				m_ToronadoGate.ml_GateCpuTrig.Set(0);
				m_ToronadoGate.ml_GateCpuTrig.Set(1);
				m_ToronadoGate.ml_GateCpuTrig.Set(0);

				// wait until one segment has finished
				double delay;
				// The wait covers the first listed gate duration, or the single gate duration,
				// plus 1 ms plus 7.68/IfBw. At 1 MHz IF bandwidth that last term is 7.68 µs.
				if((m_Config.GateConfig.GateDurationsSec != null) && (m_Config.GateConfig.GateDurationsSec.Length != 0))
					delay = m_Config.GateConfig.GateDurationsSec[0];
				else
					delay = m_Config.GateConfig.GateDuration;

				delay += 0.001 + 7.68 / m_Config.IfBw;
				Agilent.Physics.Timing.SystemTimer.Tarry(delay);
			}
			else
			if (m_Config.GateConfig.ExactNumberOfGates)
			{
				// when ExactNumberOfGates is ON, we should Fill Up Discarded Buckets With an 
				// external trigger, because with SRQ gating, we may get more buckets than asked,
				// so wait till all the required buckets are captured.
				bool	trigOut1 = (m_TrigOutRouter != null) && m_TrigOutRouter.EnableTrigger1Out;
				bool	trigOut2 = (m_TrigOutRouter != null) && m_TrigOutRouter.EnableTrigger2Out;
				if (m_TrigOutRouter != null)
				{
					m_TrigOutRouter.EnableTrigger1Out = false;
					m_TrigOutRouter.EnableTrigger2Out = false;
				}
				m_ToronadoGate.FillUpDiscardedBucketsWithCPUGateTrigger(this.m_Config, abortHandler);
				if (m_TrigOutRouter != null)
				{
					m_TrigOutRouter.EnableTrigger1Out = trigOut1;
					m_TrigOutRouter.EnableTrigger2Out = trigOut2;
				}
			}



			m_Config.TriggerConfig.SignalDelayedTriggerEvents();
			m_Config.TriggerConfig.DelayTriggerEvents = false;

			// When this is the start segment, the trigger-out router is told that measuring has
			// started.
			if (m_TrigOutRouter != null)
			{
				if (m_Config.StartSegment == true)
				{
					m_TrigOutRouter.MeasuringStarted();
				}
			}

			return SacqReturnCODE.sacqReturnOK;
		}

		////////////////////////////////////////////////////////////////////////
		public override bool AutoRetrieval(AbortHandler abortHandler)
		{
			// Returns false without touching hardware when EarlyConfigure has not set both config
			// and result.
			bool ret = false;

			if (m_Config != null && m_Result != null)
			{
				// The raw buffer is reused whenever it is large enough, so repeated acquisitions
				// of equal or smaller size do not allocate.
				if (m_RawData == null ||
					(uint) m_RawData.MaxLength < m_CaptureConfig.TotalPoints)
				{
					m_RawData = Agilent.Physics.MemoryManager.GetSegmentInt((int) m_CaptureConfig.TotalPoints);
				}
				else
				{
					m_RawData.Resize((int) m_CaptureConfig.TotalPoints);
				}

                // always assumes BktAcq for the current branch
                // so we don't need to check acquisition type
				ret = m_T2DmaDriver.GetData(m_RawData, m_CaptureConfig.TotalPoints, true, abortHandler);

				// The sweep end is verified only after a good transfer, and not for
				// hardware-triggered gating or strip-chart mode.
				if(ret == true && m_Config.GateConfig.GateMethod != GateMethod.TriggeredModeHardware && m_Config.TriggerConfig.StripChartMode == false)
				{
					ret = m_ToronadoTrigger.VerifySweepEnd(abortHandler);
				}

				if (m_TrigOutRouter != null)
				{
					// At the end segment, the router is told that measuring has stopped, even if
					// the data transfer failed.
					if (m_Config.EndSegment == true)
					{
						m_TrigOutRouter.MeasuringStopped();
					}
				}

				// A result signal shorter than the requested points fails the retrieval.
				if (m_Result.Signal.Data.Length < m_Config.AcquisitionPoints)
					ret = false;

				if (ret == true)
				{
					// Undoes the prefix bucket added in the late-configure step, counting it as
					// stale so it is not copied.
					if (m_Config.TriggerDelaySec < 0)
					{
						m_CaptureConfig.PostTriggerCount -= 1;
						m_CaptureConfig.StaleDataCount += 1;
					}

					if (m_Config.Interpolating == true)
					{
						ToronadoDmaDriver.CaptureConfig captureConfig = new ToronadoDmaDriver.CaptureConfig();
						
						// Despite its name, this holds raw buckets per output point interval:
						// sweep samples / bucket length / (points - 1). For example, 1000 buckets
						// over 501 points give 2.
						double timePerBucket = m_Config.SweepTime * (ToronadoDigitalIf.SampleClockRate / m_Config.BucketLengthCount);
						if (m_Config.AcquisitionPoints > 1) timePerBucket /= m_Config.AcquisitionPoints - 1;

						// Bucket counts are rescaled to output points. With 2 buckets per point,
						// 10 pretrigger buckets become (uint)(5 + 0.5) = 5 points.
						captureConfig.PreTriggerCount = (uint) ((double) m_CaptureConfig.PreTriggerCount / timePerBucket + 0.5);

						// An adjusted pretrigger count is used unscaled. Otherwise the rescaled
						// count is used.
						uint srcPretrigCount = 0;

						//the adjustment may occur due to new 64 byte alignment, or due to pretrigger holdoff
						if (m_CaptureConfig.PreTriggerAdjusted == true)
						{
							srcPretrigCount = m_CaptureConfig.PreTriggerCount;
						}
						else
						{
							srcPretrigCount = captureConfig.PreTriggerCount;
						}

						// Post-trigger points fill the rest of AcquisitionPoints, and drop to zero
						// when the pretrigger already covers them all.
						if (srcPretrigCount < (uint)m_Config.AcquisitionPoints)
						{
							captureConfig.PostTriggerCount = ((uint)m_Config.AcquisitionPoints) - srcPretrigCount;
						}
						else
						{
							captureConfig.PostTriggerCount = 0;
						}

						// Discarded and stale counts are rounded up in output points. Stale is
						// whatever of the rescaled total is not pretrigger, post-trigger or
						// discarded.
						captureConfig.DiscardedCount = (uint) Math.Ceiling(m_CaptureConfig.DiscardedCount / timePerBucket);
						captureConfig.StaleDataCount = (uint) Math.Ceiling(m_CaptureConfig.TotalCount / timePerBucket) - srcPretrigCount - captureConfig.PostTriggerCount - captureConfig.DiscardedCount;
						captureConfig.Channels = m_CaptureConfig.Channels;

						// The value RawFromDecibel returns for 2 is passed to the interpolator on
						// every call.
						uint linearOffset = m_T2BucketCompensator.RawFromDecibel(2);

						// The first valid sample is found in raw buckets from the DMA trigger
						// offset per channel, then mapped to output points with rounding up.
						int index = (int) m_ToronadoTrigger.FirstSampleIndex(m_CaptureConfig, m_T2DmaDriver.TriggerOffset / m_CaptureConfig.Channels, m_RosenFell_Active);

						index = (int) (Math.Ceiling((double) index / timePerBucket));

						DetectorInfo[] detectorInfo = m_T2DigitalIf.DetectorInfo;
						int channelsUsed = m_T2DigitalIf.ChannelsUsed;
						// The interpolator is given the longer of the pretrigger time and the
						// segment sweep time.
						double seg = -1 * m_Config.TriggerDelaySec;

						if (m_Config.SegSweeptime > seg)
						{
							seg = m_Config.SegSweeptime;
						}

						if (m_InterpolatedData == null ||
							(uint) m_InterpolatedData.MaxLength < (uint)(captureConfig.TotalPoints / (uint)channelsUsed))
						{
							m_InterpolatedData = Agilent.Physics.MemoryManager.GetSegmentDouble((int)(captureConfig.TotalPoints / (uint)channelsUsed));
						}
						else
						{
							m_InterpolatedData.Resize((int)(captureConfig.TotalPoints / (uint)channelsUsed));
						}

						int maxInterpolatedPoints;
						for (int ch = 0; ch < channelsUsed; ch++)
						{
							int detectorIndex = detectorInfo[ch].index;

							// The first copy runs from index to the end of the interpolated
							// buffer, limited to pretrigger plus post-trigger points and then to
							// the result length.
							maxInterpolatedPoints = (int) Math.Min(captureConfig.TotalCount - index, srcPretrigCount + captureConfig.PostTriggerCount);

							if (detectorIndex != -1)
							{
								m_Interpolator.Interpolate(	    m_RawData,
																ch,
																(int)m_CaptureConfig.TotalCount,	// Total count
																channelsUsed,				// Count of Signal Adc Channel
																m_InterpolatedData,				// On top of the prefix/prexif seg is appended.
																(int)(srcPretrigCount + captureConfig.PostTriggerCount),
																seg,
																ToronadoDigitalIf.SampleClockRate,
																(int)(captureConfig.DiscardedCount + captureConfig.StaleDataCount),
																m_Config.DetectionModes[detectorIndex],
																m_Config.AverageTypes[detectorIndex],
																linearOffset);

								// Channels with a detector index of -1 produce no output.
								maxInterpolatedPoints = (int) Math.Min(m_Result.Signals[detectorIndex].Data.Length, 
																		maxInterpolatedPoints);

								ret = m_T2BucketCompensator.ScaleAndCopy(m_InterpolatedData,
                                                                            index,
                                                                            maxInterpolatedPoints,
                                                                            m_Result.Signals[detectorIndex],
                                                                            0,
                                                                            m_Config.FeGain - m_AmplitudeAdjustmentForT2 + m_AmpErrorsRbwGain - m_AmpErrorsOverSweepComp);


								// The wrapped remainder is copied from the start of the
								// interpolated buffer to follow the first part, excluding
								// discarded and stale points. It is clamped to zero and to the
								// space left in the result.
								int secondPartPoints = ((int) captureConfig.TotalCount) - maxInterpolatedPoints -
													(int) captureConfig.DiscardedCount - (int) captureConfig.StaleDataCount;
								if (secondPartPoints < 0) secondPartPoints = 0;							
								secondPartPoints = (int) Math.Min(m_Result.Signals[detectorIndex].Data.Length - maxInterpolatedPoints, secondPartPoints);
								ret = m_T2BucketCompensator.ScaleAndCopy(m_InterpolatedData,
                                                                            0,
                                                                            secondPartPoints,
                                                                            m_Result.Signals[detectorIndex],
                                                                            maxInterpolatedPoints,
                                                                            m_Config.FeGain - m_AmplitudeAdjustmentForT2 + m_AmpErrorsRbwGain - m_AmpErrorsOverSweepComp);
							}
						}
					}
					else
					{
						ret = ScaleAndCopy(m_RawData);
					}
				
					if (ret)
					{
						// Only on success is each non-null signal given its point spacing, segment
						// sweep time divided by AcquisitionPoints.
						for (int i = 0; i < m_Result.Signals.Length; i++)
						{
							if (m_Result.Signals[i] != null)
							{
								// Side-effect: set the time increment between points in the output signal
								((DSPSignal) m_Result.Signals[i]).Xincrement = (m_Config.SegSweeptime / m_Config.AcquisitionPoints);
							}
						}
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Called by the DMA driver for partial data. Only the non-interpolating path copies data
		/// and checks overload here.
		/// </summary>
		public override void IncrementalUpdate(object sender, IncrementalUpdateEventArgs eventArgs)
		{
			bool ret = false;

			SacqReturnCODE retCode = SacqReturnCODE.sacqReturnOK;

			int thisIncDataSegment = eventArgs.IncDataSegment;
			int thisCurrentIncBuckets = eventArgs.NewIncrementalBuckets;

			ArraySegmentEx<int> inputBuffer = eventArgs.Buffer;

			// Interpolating acquisitions are copied only in AutoRetrieval.
			if (m_Config.Interpolating != true)//in Interpolator mode there is a delay between case caller use samples
			{
				ret = ScaleAndCopy(inputBuffer);

				if (ret)
				{
					for (int i = 0; i < m_Result.Signals.Length; i++)
					{
						if (m_Result.Signals[i] != null)
						{
							// Side-effect: set the time increment between points in the output signal
							((DSPSignal) m_Result.Signals[i]).Xincrement = (m_Config.SegSweeptime / m_Config.AcquisitionPoints);
						}
					}
				}

				CheckOverloadStatus();
			}

			// The caller's update callback gets the segment, the new bucket count, and OK or
			// ACQ_FAILURE depending on ret.
			if (m_Config.UpdateIntervalMethod != null)
			{
				retCode = (ret) ? (SacqReturnCODE)(SacqReturnCODE.sacqReturnOK) : 
									(SacqReturnCODE)(SacqReturnCODE.sacqReturnACQ_FAILURE);
				
				m_Config.UpdateIntervalMethod(thisIncDataSegment, thisCurrentIncBuckets, retCode);
			}
		}

		public override bool PostAcquire()
		{
			bool ret = true;

			// Overload status is read after each acquisition and copied into the result.
			CheckOverloadStatus();

			return ret;
		}

		public override bool DoneWithHw()
		{
			bool ret = true;

			// The trigger is shut down first. For a multi-segment sweep, the holdoff is reloaded
			// at the end segment when it is positive.
			if (m_ToronadoTrigger != null)
			{
				m_ToronadoTrigger.ShutdownTrigger(m_Config.TriggerConfig);

				double triggerHoldoff = m_Config.TriggerConfig.TriggerHoldoff;
				if (m_Config.MultiSegmentSweep == true && m_Config.EndSegment == true && triggerHoldoff > 0)
				{
					m_ToronadoTrigger.ReloadTriggerHoldoff(triggerHoldoff);
				}
			}

			// The receiver is stopped and the gate shut down when present. The method always
			// returns true.
			if(m_T2Receiver != null)
			{
				m_T2Receiver.Stop();
			}

			if(m_ToronadoGate != null)
				m_ToronadoGate.ShutdownGate();

			return ret;
		}

		public override bool FinalPostProcess()
		{
			bool ret = true;

			return ret;
		}

		/// <summary>
		/// Previews IF bandwidth, decimation ratio and IF bandwidth delay without programming
		/// hardware.
		/// </summary>
		public virtual bool PreviewSetupData(SacqBucketConfig config, SacqBaseResult result)
		{
			bool ret = true;

			try
			{
				// This cast makes a result of another type, or any preview exception, return
				// false.
				SacqBucketResult bucketResult = (SacqBucketResult) result;

				result.ActualIFBW = m_T2DigitalIf.PreviewIfBandwidth(config.IfBw, config.IfBwType);
				result.ActualIFType = IFTypes.NarrowBandIF;

				result.DecimationRatio = m_T2DigitalIf.PreviewIQDecRate(config.IfBw, config.IfBwType, config.VideoDecimation);
				result.IfBwDelay = m_T2DigitalIf.PreviewIfBwDelay(config.IfBw, config.IfBwType, SacqCaptureSELECT.sacqBUCKETcapture, config.SweepRate);
			}
			catch (Exception)
			{
				ret = false;
			}

			return ret;
		}

		public override void ClearAlignments()
		{
			if (m_RbwAlignment != null) m_RbwAlignment.Clear();
		}


		// treatment after setup the Receiver
		public bool SetupReceiver(int filterType)
		{
			bool ret = true;
			SacqReceiverConfig receiverConfig = new SacqReceiverConfig();

			if (ret)
			{
				// The ADC select latch is set to 0 only when bound. Otherwise the IF type keeps
				// its default.
				if (this.ml_AdcSelect != null && this.ml_AdcSelect.Bound)
				{
					receiverConfig.IFType = IFTypes.NarrowBandIF;
					this.ml_AdcSelect.Set(0);
				}

					// Mimics an SA acquisition rather than a pretrigger one in every case.
					receiverConfig.RequestType = SacqReqTypes.SAAcq;						// Need to mimic SA, not pretrigger in this case.

				receiverConfig.ReceiverChannelConfigArray[1].SampleRate = ToronadoDigitalIf.SampleClockRate;
				receiverConfig.ReceiverChannelConfigArray[1].ChannelDataInput = Agilent.SAPhysics.BBIQ.InputModeEnum.BBIQ;
				receiverConfig.ReceiverChannelConfigArray[1].AuxiliaryMuxConnection = AuxiliaryMuxConnections.FromFeldB_ToExt1;

				// default center frequency. The LO shift battery modifies the LO frequency, so if there's a need to alter it, we should copy
				// the frequency to the receiver
				receiverConfig.ReceiverChannelConfigArray[1].CenterFrequency = m_T2Receiver.SweptBucketIfFrequency;
				// A software preselection LO shift moves the receiver center frequency by the same
				// amount.
				if (m_Config.SoftwarePreselection != null)
				{
					receiverConfig.ReceiverChannelConfigArray[1].CenterFrequency += m_Config.SoftwarePreselection.LOShift;
				}

				if (filterType == 0)
				{
					// feldspar output, if we are not in chirp capture mode.
					// filter is flat top to generate overscan, sample rate depedent bandwidth
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterShape = ChannelFilterShapeEnum.Custom;
					// The custom Feldspar taps are used at bandwidth 1. Their delay is compensated
					// as half the tap count.
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterBandwidth = 1;	// 0.4 at the old rate of 1250000
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterTaps = m_FeldsparInputFilterTaps.Taps;
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterTapCount = m_FeldsparInputFilterTaps.Taps.Length;
                    // This is to compensate the real amount of filter delay
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterDelay = m_FeldsparInputFilterTaps.Taps.Length / 2;
				}
				else if (filterType == 1)
				{
					// feldspar zero span
					// best case rbw filter, no overscan
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterShape = ChannelFilterShapeEnum.Gaussian;
					// Filter type 1 uses a Gaussian filter at 0.4 bandwidth with no delay
					// compensation.
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterBandwidth = 0.4;
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterDelay = 0;
				}
				else if (filterType == 2)
				{
					// analog demodulator
					// filter has zero overshoot
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterShape = ChannelFilterShapeEnum.Boxcar;
					// Filter type 2 uses a Boxcar shape at 0.4 bandwidth, and leaves the input
					// filter delay untouched.
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterBandwidth = 0.4;
				}
				else if (filterType == 3)
				{
					// analog demodulator
					// filter taps come from the disk file
					double[] taps = GetFilterTaps();
					// Filter type 3 loads the taps from the tap file through GetFilterTaps.
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterShape = ChannelFilterShapeEnum.Custom;
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterBandwidth = 1;
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterTaps = taps;
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterTapCount = taps.Length;
                    // This is to compensate the real amount of filter delay
					receiverConfig.ReceiverChannelConfigArray[1].InputFilterDelay = 0;
				}

                // Make sure CH0 is off. We do not want it to mess with the trigger.
                if (m_T2Receiver != null && m_T2Receiver.ReceiverApi != null && m_T2Receiver.ReceiverApi.ReceiverApi != null)
                {
                    // Channel 0 is given a void trigger source with no arm required.
                    m_T2Receiver.ReceiverApi.ReceiverApi.Channels[0].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.Void;
                    m_T2Receiver.ReceiverApi.ReceiverApi.Channels[0].TriggerArmRequired = false;
                }

                if (m_chirpConfig.UseChirpFilter == true)
                {
                    // The chirp filter needs the calibrator on the low-sample-rate high-filter
                    // path. The path is written only when it differs.
                    if (((m_T2Receiver.ReceiverApi.Calibrator as Agilent.CommonBaseband.HWControl.Dif40Calibration).Path != Agilent.CommonBaseband.HWControl.Dif40Calibration.Paths.LowSrHiFilt))
                    {
                        (m_T2Receiver.ReceiverApi.Calibrator as Agilent.CommonBaseband.HWControl.Dif40Calibration).Path = Agilent.CommonBaseband.HWControl.Dif40Calibration.Paths.LowSrHiFilt;
                    }
                    // In chirp mode, channel 1 runs at the chirp sample rate centered at 22.5e6
                    // plus any LO shift. It uses either a Gaussian channel filter or the chirp's
                    // own custom taps.
                    if (m_chirpConfig.BypassFeldsparChannelFilter == true)
                    {
                        receiverConfig.ReceiverChannelConfigArray[1].SampleRate = m_chirpConfig.FeldsparSampleRate_Hz;
                        receiverConfig.ReceiverChannelConfigArray[1].CenterFrequency = 22.5e6;
                        receiverConfig.ReceiverChannelConfigArray[1].ChannelFilterShape = ChannelFilterShapeEnum.Gaussian;

                        if (m_Config.SoftwarePreselection != null)
                        {
                            receiverConfig.ReceiverChannelConfigArray[1].CenterFrequency += m_Config.SoftwarePreselection.LOShift;
                        }
                    }
                    else
                    {
                        receiverConfig.ReceiverChannelConfigArray[1].SampleRate = m_chirpConfig.FeldsparSampleRate_Hz;
                        receiverConfig.ReceiverChannelConfigArray[1].CenterFrequency = 22.5e6;

                        if (m_Config.SoftwarePreselection != null)
                        {
                            receiverConfig.ReceiverChannelConfigArray[1].CenterFrequency += m_Config.SoftwarePreselection.LOShift;
                        }
                        receiverConfig.ReceiverChannelConfigArray[1].ChannelFilterShape = ChannelFilterShapeEnum.Custom;
                        receiverConfig.ReceiverChannelConfigArray[1].ChannelFilterMode = Agilent.CommonBaseband.HWControl.Filter.FilterModes.Realtime;
                        receiverConfig.ReceiverChannelConfigArray[1].ChannelFilterTapCount = tapCount;
                        receiverConfig.ReceiverChannelConfigArray[1].ChannelFilterTaps = m_chirpConfig.ChannelFilterTaps;
                        // 128 is half of the 256-tap count, used as the channel filter delay.
                        receiverConfig.ReceiverChannelConfigArray[1].ChannelFilterDelay = 128;
                    }
                }
                else
                {
                    // Without chirp, the channel filter mode is Void with a Gaussian shape.
                    receiverConfig.ReceiverChannelConfigArray[1].ChannelFilterMode = Agilent.CommonBaseband.HWControl.Filter.FilterModes.Void;
                    receiverConfig.ReceiverChannelConfigArray[1].ChannelFilterShape = ChannelFilterShapeEnum.Gaussian;
                    receiverConfig.ReceiverChannelConfigArray[1].ChannelFilterTapCount = tapCount;
                }

                ret = m_T2Receiver.PreSetupReceiver();

                // When switching into chirp mode from another acquisition type, the FIFO is
                // flushed first. The source mux is disabled, the receiver runs at max narrowband
                // rate without the aux mux for 14 µs, then it is set up again at the chirp rate.
                if (m_chirpConfig.UseChirpFilter == true && m_T2DigitalIf.CurrentAcquisitionType != SacqReqTypes.SAAcq)
                {
                    //EnableTheFifo muxes to prevent bad data getting to the interpolator/dif and prevent triggers from getting through
                    ml_DifSourceSelect.Set((int)DifSourceSelect.FifoDisabled);
                    // then setup the receiver at a higher sample rate to flush out the FIFO.
                    receiverConfig.ReceiverChannelConfigArray[1].SampleRate = m_T2Receiver.MaxSampleRateNarrowBand;
                    receiverConfig.ReceiverChannelConfigArray[1].AuxiliaryMuxConnection = AuxiliaryMuxConnections.None;
                    // perform a weakly synchro setup now.
                    receiverConfig.SynchUpReceiver = true;
                    ret = m_T2Receiver.SetupReceiver(receiverConfig);

                    Agilent.Physics.Timing.SystemTimer.Tarry(14e-6);

                    // then setup the receiver at a the lower sample rate and connected to the FIFO.
                    receiverConfig.ReceiverChannelConfigArray[1].SampleRate = m_chirpConfig.FeldsparSampleRate_Hz;
                    receiverConfig.ReceiverChannelConfigArray[1].AuxiliaryMuxConnection = AuxiliaryMuxConnections.FromFeldB_ToExt1;
                    // Bug where the receiver needs to set the LPF for these filters as predictively as possible, so we need to call PreSetupReceiver just to get it to set
                    // the lowpass filter based on the custom taps that can potential be quite different from the other custom chirp taps.
                    receiverConfig.SynchUpReceiver = true;
                    // PreSetupReceiver runs again before the second setup so the receiver low-pass
                    // follows the chirp taps.
                    ret = m_T2Receiver.PreSetupReceiver();
                    ret = m_T2Receiver.SetupReceiver(receiverConfig);

                }
                else
                {
                    // perform a weakly synchro setup
                    receiverConfig.SynchUpReceiver = true;
                    // Outside that switch, one synchronised setup is enough.
                    ret = m_T2Receiver.SetupReceiver(receiverConfig);
                }
			}

            // The Dif40 filters are used only without chirp. In chirp mode, the filter after Dif40
            // is chosen instead.
            if (m_chirpConfig.UseChirpFilter == true)
            {
                m_chirpConfig.SetupFilterRoute(false);      // Use the filter that follows the Dif40 (old filter set), since we have the Chirp Filter in the DigitalIF.
            }
            else
            {
                m_chirpConfig.SetupFilterRoute(true);       // Use the Dif40 filters when no chirp is present.
            }

			// The routing latches are set only after a successful receiver setup, and each only
			// when bound.
			if (ret)
			{
				if (this.ml_CaptureMemorySelect != null && this.ml_CaptureMemorySelect.Bound)
				{
					this.ml_CaptureMemorySelect.Set((int)CapMemSelect.FromDif);
				}

				if (this.ml_DifSourceSelect != null && this.ml_DifSourceSelect.Bound)
				{
					this.ml_DifSourceSelect.Set((int)DifSourceSelect.IterpolatorChirpSourceDirect);//must be a direct connection for Chirp mode.
				}

				// Outside chirp mode, the FIFO is pulsed on a fresh capture. In chirp mode,
				// LateConfigure pulses it.
				if (this.ml_DifFifoReset != null && this.ml_DifFifoReset.Bound && m_chirpConfig.UseChirpFilter == false)
				{
					if ((m_Config.ContinuousCapture == false) || (m_Config.IsFirstAcquisition == true))
					{
						this.ml_DifFifoReset.Set(1);
						this.ml_DifFifoReset.Set(0);
					}
				}

				if (this.ml_ReconSourceSelect != null && this.ml_ReconSourceSelect.Bound)
				{
					this.ml_ReconSourceSelect.Set((int)ReconSourceSelect.ToWBIfIfShaper);
				}
			}
			
			return ret;
		}
	/// <summary>
	/// put digital if into Gate CW Trigger mode for one gate for step gate.
	/// </summary>
		protected void SetupNextGate(AbortHandler abortHandler)
		{
			// Runs between gates through the DMA driver callback. TSPoint gating steps the
			// external source, and software gate control steps the synthesizer back.
			if (m_Config.GateConfig.SoftwareGateControl || 
				(m_Config.GateConfig.TGState && m_Config.GateConfig.TGTriggerType == SourceTriggerSource.TSPoint) || m_Config.GateConfig.RFPreselStepMode)
			{
				if (m_Config.GateConfig.TGState && m_Config.GateConfig.TGTriggerType == SourceTriggerSource.TSPoint)
				{
					m_ExtSourceControl.PointTriggerSource();
				}
				else if (m_Config.GateConfig.SoftwareGateControl)
				{
					m_Synth.SoftwareGateControlBackupStep();
				}

				// Backup timing when reaching high-impedance band edges
				double seg = 0;
				// In RF preselector step mode, the wait is the holdoff left after delay and
				// duration, never negative, and 1.3 times longer below 1 kHz IF bandwidth. For
				// example, 0.010 - 0.002 - 0.005 = 0.003 s, or 0.0039 s at 300 Hz.
				if (m_Config.GateConfig.RFPreselStepMode)
				{
					seg = m_Config.GateConfig.GateHoldoff - m_Config.GateConfig.GateDelay - m_Config.GateConfig.GateDuration;
					if (seg < 0) seg = 0;
					if (m_Config.IfBw < 1000.0)
						seg *= 1.3;
				}
				else
				{
					// Other modes wait 7.68/IfBw, which is 7.68 µs at 1 MHz.
					seg = 7.68 / m_Config.IfBw;
				}

				Agilent.Physics.Timing.SystemTimer.Tarry(seg);

				// The gate is re-armed only after the wait.
				m_ToronadoGate.AssertGateArmSignal(abortHandler);
			}
		}

		/// <summary>
		/// Copies interleaved raw buckets into each detector's result signal in two parts, because
		/// the capture wraps around. Returns false without a config or result, or when no detector
		/// is copied.
		/// </summary>
		private bool ScaleAndCopy(ArraySegmentEx<int> input)
		{
			bool ret = false;

			if (m_Config != null && m_Result != null)
			{
				int beginIndex;
				// Continuous captures start at index 0. Free-run zero span ignores the DMA trigger
				// offset, and everything else starts from it, per channel.
				if (m_Config.ContinuousCapture == true)
				{
					beginIndex = 0;
				}
				else
				{
					if ((m_Config.TriggerConfig.TriggerType == SweptTriggerSource.PossibleValues.FreeRun) &&
						(m_Config.SweepRate == 0))
					{
						beginIndex = (int) m_ToronadoTrigger.FirstSampleIndex(m_CaptureConfig, 0, m_RosenFell_Active);
					}
					else
					{
						beginIndex = (int) m_ToronadoTrigger.FirstSampleIndex(m_CaptureConfig, m_T2DmaDriver.TriggerOffset / m_CaptureConfig.Channels, m_RosenFell_Active);
					}
				}

				// The raw data interleaves channels, so bucket i of channel ch sits at i·Channels
				// + ch.
				int beginNextIndex = beginIndex * (int) (m_CaptureConfig.Channels);

				DetectorInfo[] detectorInfo = m_T2DigitalIf.DetectorInfo;
				int channelsUsed = m_T2DigitalIf.ChannelsUsed;
				for (int ch = 0; ch < channelsUsed; ch++)
				{
					// The first part covers the pretrigger and post-trigger buckets that fit
					// before the end of the buffer.
					int points = (int) Math.Min(m_CaptureConfig.TotalCount - beginIndex, 
						m_CaptureConfig.PreTriggerCount + m_CaptureConfig.PostTriggerCount);
					int averageCountOffset = detectorInfo[ch].avgCntOffset;
					int detectorIndex = detectorInfo[ch].index;
					// Detectors with index -1 or bitfield 6 or 14 are not copied.
					if (detectorIndex != -1 && detectorInfo[ch].bitfield != 6 && detectorInfo[ch].bitfield != 14)
					{
						double gainError = m_Config.FeGain - m_AmplitudeAdjustmentForT2 + m_AmpErrorsRbwGain - m_AmpErrorsOverSweepComp;

						points = (int) Math.Min(m_Result.Signals[detectorIndex].Data.Length, points);
						ret = m_T2BucketCompensator.ScaleAndCopy(input,
																	beginNextIndex + ch,
																	points,
																	channelsUsed,
																	m_Result.Signals[detectorIndex],
																	0,
																	gainError, 
																	m_Config.DetectionModes[detectorIndex],
																	m_Config.AverageTypes[detectorIndex],
																	averageCountOffset);

						// The wrapped remainder starts at buffer index ch. For example, TotalCount
						// 1000, start 900 and pre plus post 500 give points = 100. Then 1000 - 100
						// - 20 discarded - 30 stale = 850, clamped to the 400 left in a 500-point
						// result.
						int secondPartPoints = (int) m_CaptureConfig.TotalCount - points - (int) m_CaptureConfig.DiscardedCount - (int) m_CaptureConfig.StaleDataCount;
						if (secondPartPoints < 0) secondPartPoints = 0;
						secondPartPoints = (int) Math.Min(m_Result.Signals[detectorIndex].Data.Length - points, secondPartPoints);
						// ret is AND-ed so either failing copy reports failure for this channel. A
						// later channel's first copy overwrites ret again.
						ret &= m_T2BucketCompensator.ScaleAndCopy(input,
																	ch,
																	secondPartPoints,
																	channelsUsed,
																	m_Result.Signals[detectorIndex],
																	points,
																	gainError, 
																	m_Config.DetectionModes[detectorIndex],
																	m_Config.AverageTypes[detectorIndex],
																	averageCountOffset);
					}
				}
			}

			return ret;
		}
		
		/// <summary>
		/// Clear masked overload on work around hardware, but read over load bit
		/// Report overload from hardware
		/// </summary>
		private void CheckOverloadStatus()
		{
			// The overload detector is read after ReportStatus, and its Overloaded flag becomes
			// the result's ADC over-range flag.
			if (m_OverloadDetector != null)
			{
				m_OverloadDetector.ReportStatus();

				m_Result.ADCOverRange = m_OverloadDetector.Overloaded;
			}

			// RF preselector overload is queried only on the preselection path, the same test
			// SetupTrigger uses to reset it.
			if ((m_rfpreselInputControl != null) && (m_rfPreselector != null) &&
				((ResultRFPreselectorRouteTypes) m_rfPreselector.RFPreselectorRoute == ResultRFPreselectorRouteTypes.RFPreselectionPath))
			{
				m_rfpreselInputControl.QueryRFPreselOverloadStatus();
				m_rfpreselInputControl.ReportRFPreselOverloadStatus();

				m_Result.RFPreselOverloaded = m_rfpreselInputControl.RFPreselectorOverloaded;
			}
		}

		/// <summary>
		/// Returns the cached interleaved taps, reloading them from a fixed network text file only
		/// when its write time differs from the last load.
		/// </summary>
		private double[] GetFilterTaps()
		{
			System.IO.FileInfo file = new System.IO.FileInfo("\\\\filehost.example\\sampleuser\\My Documents\\MATLAB\\Toronado Decimator\\CurrentFilter.txt");
			DateTime currentDateTime = file.LastWriteTime;

			if (this.m_LastDateTime != currentDateTime)
			{
				StreamReader sr = new StreamReader("\\\\filehost.example\\sampleuser\\My Documents\\MATLAB\\Toronado Decimator\\CurrentFilter.txt");
				if (m_FilterTaps == null)
				{
					// The buffer holds 512 doubles: tapCount pairs of real and imaginary parts.
					m_FilterTaps = new double[512];
				}

				string s;
				for (int i = 0; i < SacqT2BucketGenerator.tapCount; i++)
				{
					s = sr.ReadLine();
					if (s == null)
					{
						break;
					}

					// Each line is split at the first space from position 2 on. The text before it
					// is parsed as the real part and the rest as the imaginary part. Reading stops
					// early at end of file.
					int spaceIndex = s.IndexOf(' ', 2);
					string realString = s.Substring(0, spaceIndex);
					string imagString = s.Substring(spaceIndex + 1, s.Length - spaceIndex - 1);
					this.m_FilterTaps[i * 2] = double.Parse(realString);
					this.m_FilterTaps[i * 2 + 1] = double.Parse(imagString);
				}

				// The write time is recorded only after parsing, so a load that throws is retried
				// on the next call.
				m_LastDateTime = currentDateTime;
				sr.Close();
			}

			return m_FilterTaps;
		}

    }
}
