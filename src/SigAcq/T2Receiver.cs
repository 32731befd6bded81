/*
 * Drives a digitizing receiver board: it binds hardware latches and peer devices, brings up
 * clocks, memory and the receiver FPGA, programs channels for plain IQ, real-time spectrum
 * histogram, APD histogram, EMC detector, repeated IQ and timed list-sequence captures, and reads
 * the results back. Bind must run before Init, because Bind reads the FPGA revision into
 * m_Revision and fetches the ReceiverApiWrapper that every later call goes through. A
 * SetupReceiver overload must run before any read, since it stores m_Config, which
 * GetInputSampleRate, GetData and VerifyCaptureComplete read. The list-sequence setup walks its
 * acquisitions in order and carries forward the previous acquisition, its transit delays and the
 * static Receiver.FeldsparTapCount, so it can derive trigger holdoffs and check recovery times.
 */
using System;
using System.IO;
using System.Text;
using Agilent.Common.MemoryManager;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.BBIQ;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
	/// <summary>
	/// Revision-dependent properties branch on m_Revision: 0, the value before Bind reads the
	/// revision latch, selects the original constants, and any value of 1 or more selects the Rev1
	/// constants.
	/// </summary>
	public class T2Receiver : LogicalMeasHW
	{
		#region constants
		public const int NumberOfBitsNarrowBandAdc = 16;
		public const int NumberOfBitsWideBandAdc = 14;

		/// <summary>
		/// The three maximum rates feed MaxSampleRateNarrowBand and MaxSampleRateWideBand and
		/// through them LimitSampleRate; all three are 1e8, so the clamp is the same for either IF
		/// type and revision.
		/// </summary>
		protected const double sm_T2MaxSampleRateNarrowBand = 1.0e8;

		protected const double sm_T2MaxSampleRateNarrowBandRev1 = 1.0e8;

		protected const double sm_T2MaxSampleRateWideBandRev1 = 1.0e8;

		/// <summary>
		/// Exposed as MinSampleRate, and also used as the base of the power in
		/// ComputeGainCompensation, where its value of 10 turns a dB figure into a linear factor.
		/// </summary>
		protected const double sm_T2MinSampleRate = 1.0e1;

		/// <summary>
		/// Pre-Rev1 input sample rate; Rev1 input rates are half the clock rate, so 1e8 / 2 = 5e7
		/// for narrow band and 2e8 / 2 = 1e8 for wide band.
		/// </summary>
		protected const double sm_T2AdcClockRateNarrowBand = 1.0e8;

		protected const double sm_T2AdcClockRateNarrowBandRev1 = 1.0e8;

		protected const double sm_T2AdcClockRateWideBandRev1 = 2.0e8;

		/// <summary>
		/// Effective ADC bits that BitPacking32Bits starts from before adding the gain in bits from
		/// decimation.
		/// </summary>
		protected const double sm_T2AdcEffectiveNumberOfBitsNarrowBandRev1 = 14;

		protected const double sm_T2AdcEffectiveNumberOfBitsWideBandRev1 = 12;

		/// <summary>
		/// Loaded as the centre frequency of both channels in the list-sequence setup: -22.5 MHz
		/// for narrow IF, 250 MHz for wide IF.
		/// </summary>
		protected const double sm_LowBandwidthIfFrequency = -2.25e7;
        
		protected const double sm_LowBandwidthIfFrequencyRev1 = -2.25e7;

		protected const double sm_WideBandwidthIfFrequencyRev1 = 2.5e8;

		protected const double sm_SweptBucketIfFrequency = 1.5e7;

		protected const double sm_SweptBucketMediumIfFrequency = 2.425e8;

		protected const double sm_MaxRamAccumulatorRate = 4.0e7;

		/// <summary>
		/// Written to the ADC system's Dif40Adc2Gain at the end of InitHardware.
		/// </summary>
		protected const int sm_T2Adc2Gain_0dB = 8;

		/// <summary>
		/// Floor on the required recovery time whenever the centre frequency changes between list
		/// acquisitions.
		/// </summary>
		protected const double sm_NominalLOSettingTime = 500e-6;   // 500us

		/// <summary>
		/// Scales channel 1 transit delays in CheckRecoveryTime, so an estimate of 100 samples is
		/// counted as 150.
		/// </summary>
		protected const double sm_TransitTimeScaling = 1.5;
		#endregion

		#region Public attributes
		public string DriverName;
		/// <summary>
		/// The latches from here to ml_FeldsparCClkLocked are bound in Bind without a null check,
		/// so they must be assigned before Bind is called.
		/// </summary>
		public Latch ml_AdcDcmReset = null;
		public Latch ml_AdcDcmLocked = null;
		public Latch ml_ReceiverCommand = null;
		public Latch ml_FeldsparCtrlReset = null;
		public Latch ml_FeldsparPllReset = null;
		public Latch ml_ReceiverDcmReset = null;
		public Latch ml_FeldsparPllLocked = null;
		public Latch ml_FeldsparCClkLocked = null;
		/// <summary>
		/// These latches are bound only when the revision is 1 or more; InitClocksRev1 pulses the
		/// resets and polls the locked and ready latches.
		/// </summary>
		public Latch ml_SysDcmReset;
		public Latch ml_SysDcmLocked;
		public Latch ml_MemDcmReset;
		public Latch ml_MemDcmLocked;
		public Latch ml_IDelayCtrlReset;
		public Latch ml_IDelayCtrlReady;
		public Latch ml_Adc1DelayReset;
		public Latch ml_Adc2DelayReset;
		public Latch ml_ReceiverDcmPhaseReset;
		public Latch ml_FeldsparPllLvds;
		/// <summary>
		/// Read once in Bind; if it does not bind, m_Revision stays 0 and every property falls back
		/// to the pre-Rev1 constants.
		/// </summary>
		public Latch ml_FpgaRevision;

		/// <summary>
		/// When set, acquisitions after the first that have power accumulations get a scaling
		/// factor derived from TailCompensationData.
		/// </summary>
		public bool m_TurnOnTailCompensation = true;

		#endregion

		#region Protected attributes
		protected ArraySegmentEx<int> m_ArraySegment = null;

		/// <summary>
		/// Tap count used by the previous list acquisition; a change from it forces calibration
		/// attenuation scaling to be reapplied, and CalcFeldsparTapCount checks it for the 128-tap
		/// case.
		/// </summary>
		protected int m_PrevFeldsparTapCount;

		protected GenovaFrequencyReference m_GenovaFrequencyReference = null;

		protected Synthesizer m_Synthesizer = null;

		protected ReceiverApiWrapper m_ReceiverApi = null;

		protected T2ClockDistribution m_T2ClockDistribution = null;

		protected MemoryController m_T2MemoryController = null;

		protected T2AdcSystem m_T2AdcSystem = null;

		protected HWCapabilitiesContainer m_hwCapability = null;

		protected FeldsparT2Trigger m_FeldsparT2Trigger = null;

		protected TriggerOutManager m_TriggerOutManager = null;

		protected ListSeqTrigger m_ListSeqTrig = null;

		/// <summary>
		/// Stored by SetCurrentConfig from the SetupReceiver overloads; the readers of m_Config
		/// throw NullReferenceException if no setup has run.
		/// </summary>
		protected SacqReceiverConfig m_Config;

		/// <summary>
		/// Set from the receiver's channel count in Init; while it stays 0, every per-channel loop
		/// does nothing.
		/// </summary>
		protected int m_AvailableChannels = 0;

		protected bool m_Dither;

		/// <summary>
		/// Read from the FPGA revision latch in Bind.
		/// </summary>
		protected int m_Revision = 0;

		/// <summary>
		/// Sized to the channel count in Init.
		/// </summary>
		protected double[] m_GainCompensationPerChannel;

		/// <summary>
		/// Sized in Init and kept in step with each channel's input selection by
		/// SetupReceiverInput, which therefore needs Init to have run.
		/// </summary>
		protected bool[] m_EnabledChannels;

		/// <summary>
		/// Created once from the wrapper's factory in Init and reused by every setup call.
		/// </summary>
		protected ReceiverInputFilter m_MyInputFilter;

		/// <summary>
		/// Reset to null at the start of each GetData and set by VerifyCaptureComplete only once
		/// the completion event has arrived.
		/// </summary>
		protected DeepCaptureInfo m_CurrentCaptureInfo = null;

		protected double m_GainAdjustment = 0.1; // the 0.1 came from the initial full scale 1 volts with IF switch to 0 dB

		/// <summary>
		/// When false, a short recovery time in CheckRecoveryTime neither throws nor triggers a
		/// retry with fewer taps.
		/// </summary>
		protected bool m_CheckRecoveryTimeWithException = true;

		/// <summary>
		/// When true, CalcFeldsparTapCount always picks 1024 taps.
		/// </summary>
		protected bool m_Force1024 = false;
		#endregion
		#region constructor/destructor
		public T2Receiver()
		{
		}
		#endregion
		#region public properties
		public bool Dither
		{
			get
			{
				return m_Dither;
			}
			set
			{
				// Hardware is written when the value changes, and also while m_sync is true, which
				// Init holds for its whole run, so the register can be forced even when the value
				// is unchanged.
				if (value != m_Dither || m_sync)
				{

					m_Dither = value;
					if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
					{
						if (m_Dither)
						{
							m_ReceiverApi.ReceiverApi.RxFpga.Adc.DitherCtrl = 1;
						}
						else
						{
							m_ReceiverApi.ReceiverApi.RxFpga.Adc.DitherCtrl = 0;
						}

						// Without this Apply the DitherCtrl value stays staged and does not reach
						// the ADC.
						m_ReceiverApi.ReceiverApi.RxFpga.Adc.Apply(true);
					}
				}
			}
		}

		public SacqReceiverConfig CurrentConfig
		{
			get
			{
				return m_Config;
			}
		}

		public double InputSampleRateNarrowBand
		{
			get
			{
				// Pre-Rev1 boards return the 1e8 clock rate; Rev1 boards return half their clock,
				// 5e7.
				if (m_Revision < 1)
				{
					return sm_T2AdcClockRateNarrowBand;
				}

				return sm_T2AdcClockRateNarrowBandRev1 / 2.0;
			}
		}

		public double InputSampleRateWideBand
		{
			get
			{
				return sm_T2AdcClockRateWideBandRev1 / 2.0;
			}
		}

		public double MaxSampleRateNarrowBand
		{
			get
			{
				if (m_Revision < 1)
				{
					return sm_T2MaxSampleRateNarrowBand;
				}

				return sm_T2MaxSampleRateNarrowBandRev1;
			}
		}

		public double MaxSampleRateWideBand
		{
			get
			{
				return sm_T2MaxSampleRateWideBandRev1;
			}
		}

		public double MinSampleRate
		{
			get
			{
				return sm_T2MinSampleRate;
			}
		}

		public double LowBandwidthIfFrequency
		{
			get
			{
				if (m_Revision < 1)
				{
					return sm_LowBandwidthIfFrequency;
				}
				
				return sm_LowBandwidthIfFrequencyRev1;
			}
		}

		public double WideBandwidthIfFrequency
		{
			get
			{
				return sm_WideBandwidthIfFrequencyRev1;
			}
		}

		public double SweptBucketIfFrequency
		{
			get
			{
				return sm_SweptBucketIfFrequency;
			}
		}

		public double SweptBucketMediumIfFrequency
		{
			get
			{
				return sm_SweptBucketMediumIfFrequency;
			}
		}

		public int AvailableChannels
		{
			get
			{
				return m_AvailableChannels;
			}
		}

		public double MaxRamAccumulatorRate
		{
			get
			{
				return sm_MaxRamAccumulatorRate;
			}

		}

		public InputModeEnum InputMode
		{
			get
			{
				// Pre-Rev1 boards take in-phase input; Rev1 boards take real input.
				if (m_Revision < 1)
				{
					return InputModeEnum.IN_PHASE_IN;
				}

				return InputModeEnum.REAL_IN;
			}
		}

		public ulong MaxCaptureSamples
		{
			get
			{
				ulong samples = 0;
				if (m_T2MemoryController != null)
				{
					// The division runs first in integer arithmetic: 1024 MB / 8 = 128, times
					// 1048576, gives 134217728 samples. Without a memory controller the result is
					// 0.
					samples = m_T2MemoryController.AvailableMemoryInMegaBytes / (ulong)sizeof(double) * 1048576;					
				}

				return samples;
			}
		}

		public uint MinCaptureSamples
		{
			get { return 1; }
		}

		public ReceiverApiWrapper ReceiverApi
		{
			get
			{
				return m_ReceiverApi;
			}
		}

		public DeepCaptureInfo CurrentCaptureInfo
		{
			get
			{
				return m_CurrentCaptureInfo;
			}
			set
			{
				m_CurrentCaptureInfo = value;
			}
		}
		#endregion

		#region public methods
		public override void Bind(HardwareManager hwMgr)
		{
			// Bind order matters: the revision must be read before the Rev1-only latches are
			// bound, and the Rev1 latches are bound only when it is 1 or more.
			ml_AdcDcmReset.Bind(hwMgr);
			ml_AdcDcmLocked.Bind(hwMgr);
			ml_ReceiverCommand.Bind(hwMgr);
			ml_FeldsparCtrlReset.Bind(hwMgr);
			ml_FeldsparPllReset.Bind(hwMgr);
			ml_ReceiverDcmReset.Bind(hwMgr);
			ml_FeldsparPllLocked.Bind(hwMgr);
			ml_FeldsparCClkLocked.Bind(hwMgr);

			ml_FpgaRevision.Bind(hwMgr);
			if (ml_FpgaRevision != null && ml_FpgaRevision.Bound)
			{
				int revision = 0;
				ml_FpgaRevision.Get(ref revision);
				m_Revision = revision;
			}

			if (m_Revision >= 1)
			{
				ml_SysDcmReset.Bind(hwMgr);
				ml_SysDcmLocked.Bind(hwMgr);
				ml_MemDcmReset.Bind(hwMgr);
				ml_MemDcmLocked.Bind(hwMgr);
				ml_IDelayCtrlReset.Bind(hwMgr);
				ml_IDelayCtrlReady.Bind(hwMgr);
				ml_Adc1DelayReset.Bind(hwMgr);
				ml_Adc2DelayReset.Bind(hwMgr);
				ml_ReceiverDcmPhaseReset.Bind(hwMgr);
				ml_FeldsparPllLvds.Bind(hwMgr);
			}

			// Each lookup uses as, so a missing device, or one of another type, leaves its field
			// null. The setup methods use m_TriggerOutManager and m_ListSeqTrig without a check,
			// so those devices must be present for them.
			m_GenovaFrequencyReference = hwMgr.GetHardware("FrequencyReference") as GenovaFrequencyReference;
			m_Synthesizer = hwMgr.GetHardware("Synthesizer") as Synthesizer;			
			m_ReceiverApi = hwMgr.GetHardware("T2ReceiverApiWrapper") as ReceiverApiWrapper;
			m_T2ClockDistribution = hwMgr.GetHardware("T2ClockDistribution") as T2ClockDistribution;
			m_T2MemoryController = hwMgr.GetHardware("T2MemoryController") as MemoryController;
			m_T2AdcSystem = hwMgr.GetHardware("T2AdcSystem") as T2AdcSystem;
			m_FeldsparT2Trigger = hwMgr.GetHardware("FeldsparT2Trigger") as FeldsparT2Trigger;
			m_TriggerOutManager = hwMgr.GetHardware("TriggerOutManager") as TriggerOutManager;
			m_ListSeqTrig = hwMgr.GetHardware("ListSeqTrigger") as ListSeqTrigger;
			m_hwCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
		}

		public override void Init()
		{
			// m_sync stays true until the end of Init so that synchronised setters write to
			// hardware even when their value does not change.
			m_sync = true;
			if(m_ReceiverApi != null)
			{
				if(m_ReceiverApi.Calibrator == null)
				{
					// A default calibrator is created only if none was set, so one set earlier is
					// kept.
					m_ReceiverApi.Calibrator = new Dif40Calibration();					
				}

				// InitHardware can create the receiver API object, which is why ReceiverApi is
				// tested only after this call.
				InitHardware();

				if(m_ReceiverApi.ReceiverApi != null)
				{
					// The per-channel arrays are sized from the live channel count, so
					// AvailableChannels and these arrays always agree.
					m_AvailableChannels = m_ReceiverApi.ReceiverApi.Channels.Length;
					m_GainCompensationPerChannel = new double[m_AvailableChannels];
					m_EnabledChannels = new bool[m_AvailableChannels];

					m_ReceiverApi.ReceiverApi.Reset();
					m_ReceiverApi.ReceiverApi.Configuration = Receiver.Configurations.ST;
					m_ReceiverApi.ReceiverApi.DigitalInput = Receiver.DigitalInputs.ADC;
					 
					for(int index = 0; index < AvailableChannels; index++)
					{
						// Only channel 0 is enabled, with IQ input; every other channel starts
						// switched off.
						if(index == 0)
						{
							m_ReceiverApi.ReceiverApi.Channels[index].InputDataSelect = ReceiverChannel.DataSelection.INPHASE_QUADRATURE;
						}
						else
						{
							m_ReceiverApi.ReceiverApi.Channels[index].InputDataSelect = ReceiverChannel.DataSelection.OFF;
						}

						m_ReceiverApi.ReceiverApi.Channels[index].InputFilter.Shape = Filter.FilterShapes.OFF;
						m_ReceiverApi.ReceiverApi.Channels[index].BlockSize = 1024;
						m_ReceiverApi.ReceiverApi.Channels[index].BlocksPerCapture = 1;
						m_ReceiverApi.ReceiverApi.Channels[index].InputSampleRate = InputSampleRateNarrowBand;
						m_ReceiverApi.ReceiverApi.Channels[index].SampleRate = MaxSampleRateNarrowBand;
						m_ReceiverApi.ReceiverApi.Channels[index].CenterFrequency = 0.0;
						m_ReceiverApi.ReceiverApi.Channels[index].ChannelFilter.Alpha = 0.2;
						m_ReceiverApi.ReceiverApi.Channels[index].ChannelFilter.Bandwidth = 0.8;
						m_ReceiverApi.ReceiverApi.Channels[index].ChannelFilter.Delay = 0.0;
						m_ReceiverApi.ReceiverApi.Channels[index].ChannelFilter.Shape = Filter.FilterShapes.OFF;
						m_ReceiverApi.ReceiverApi.Channels[index].ChannelFilter.TapCount = 256;
						m_ReceiverApi.ReceiverApi.Channels[index].OutputDataType = ReceiverChannel.DataTypes.IQ;
					}

					// Apply(true) pushes these defaults, and Stop leaves the receiver idle until a
					// setup call and Start run it.
					m_ReceiverApi.ReceiverApi.Apply(true);
					m_ReceiverApi.ReceiverApi.Stop();
				}

				if(m_MyInputFilter == null)
				{
					m_MyInputFilter = m_ReceiverApi.InputFilterFactory();							
				}
			}

			m_sync = false;
		}

		public bool PreSetupReceiver()
		{
			// Resets each channel filter object before SetupReceiver loads new settings with
			// AddChannelSettings; it always returns true and needs m_ReceiverApi to be set.
			for (int i = 0; i < AvailableChannels; i++)
			{
				m_ReceiverApi.ChannelFilters(i).Reset();
			}

			return true;
		}
        
		/// <summary>
		/// Programs every channel from config for an ordinary capture. It returns false, with
		/// nothing programmed, when the receiver is missing, and returns false after clearing
		/// events and storing config when the config has fewer channel entries than
		/// AvailableChannels.
		/// </summary>
		public bool SetupReceiver(SacqReceiverConfig config) 
		{
			bool retVal = false;

			if(m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				SetCurrentConfig(config);
				// Clears the pending FPGA events selected by this mask before the receiver is
				// reprogrammed.
				m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write(0x38E0087F);
                m_ReceiverApi.ReceiverApi.MultiCaptureMode = false;
				// RTSA is switched off here on every call; the RTSA overload switches it back on
				// after this method returns, so that order must be kept.
				m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = RTSA.MeasurementType.None;

				// The EMC measurement survives only for the two EMC request types, which lets the
				// EMC overload set it up and then call this method.
				if (config.RequestType != SacqReqTypes.EMCTimeDomainAcq && config.RequestType != SacqReqTypes.EMCMonitorSpectrumAcq)
				{
					m_ReceiverApi.ReceiverApi.EMC.ActiveMeasurement = EMC.MeasurementType.None;
				}

				m_ReceiverApi.ReceiverApi.CalFilterAutoScaling = config.CalFilterAutoScaling;

				if (AvailableChannels <= config.ReceiverChannelConfigArray.Length)
				{
					m_ReceiverApi.ReceiverApi.Configuration = Receiver.Configurations.ST;
					m_ReceiverApi.ReceiverApi.DigitalInput = Receiver.DigitalInputs.ADC;

					Dif40Calibration calObj = m_ReceiverApi.ReceiverApi.Calibration as Dif40Calibration;
					if (calObj != null)
					{
						calObj.ReverseFrequency = config.ReverseFrequency;
					}

					for (int i = 0; i < AvailableChannels; i++)
					{
						m_ReceiverApi.ReceiverApi.Channels[i].ContinuousMode = false;
						// Each channel follows the front end's automatching trigger when Trigger1
						// out has automatching on, and otherwise triggers immediately.
						if (m_TriggerOutManager.CurrentTrigger1OutConfig.AutomatchingEnabled)
						{
							m_ReceiverApi.ReceiverApi.Channels[i].TriggerSource = ReceiverChannel.TriggerSources.FEG_AUTOMATCHING;
						}
						else
						{
							m_ReceiverApi.ReceiverApi.Channels[i].TriggerSource = ReceiverChannel.TriggerSources.IMMEDIATE;
						}
						
						SetupReceiverInput(config.ReceiverChannelConfigArray[i].ChannelDataInput, i);
						// The requested rate is clamped, so 1.5e8 becomes 1e8, and AdcDirect
						// forces the maximum whatever was asked.
						m_ReceiverApi.ReceiverApi.Channels[i].SampleRate = LimitSampleRate(config.ReceiverChannelConfigArray[i].SampleRate, config.AdcDirect, config.IFType);
						// GetInputSampleRate reads m_Config, which SetCurrentConfig has just set
						// to this config.
						m_ReceiverApi.ReceiverApi.Channels[i].InputSampleRate = GetInputSampleRate();
						m_ReceiverApi.ReceiverApi.Channels[i].SyncFreeRun = false;

						m_MyInputFilter.SetShape((uint)i, ReceiverApiWrapper.GetFilterShapeSetting(config.ReceiverChannelConfigArray[i].InputFilterShape));
						// The shape is always written; mode, alpha, bandwidth and delay only when
						// a shape is active, and tap count and taps only for a USER shape.
						if(config.ReceiverChannelConfigArray[i].InputFilterShape != ChannelFilterShapeEnum.OFF)
						{
							m_MyInputFilter.SetMode((uint)i, Filter.FilterModes.AUTO);
							m_MyInputFilter.SetAlpha((uint)i, config.ReceiverChannelConfigArray[i].InputFilterAlpha);
							m_MyInputFilter.SetBandwidth((uint)i, config.ReceiverChannelConfigArray[i].InputFilterBandwidth);
							m_MyInputFilter.SetDelay((uint)i, config.ReceiverChannelConfigArray[i].InputFilterDelay);

							if(config.ReceiverChannelConfigArray[i].InputFilterShape == ChannelFilterShapeEnum.USER)
							{                              
								m_MyInputFilter.SetTapCount((uint)i, config.ReceiverChannelConfigArray[i].InputFilterTapCount);
								m_MyInputFilter.SetTaps((uint)i, config.ReceiverChannelConfigArray[i].InputFilterTaps);
							}
						}

						// Minimum number of ADC samples is 2
						m_ReceiverApi.ReceiverApi.Channels[i].BlockSize = LimitAcquiredPoints(config, i);
						m_ReceiverApi.ReceiverApi.Channels[i].BlocksPerCapture = config.ReceiverChannelConfigArray[i].BlocksPerCapture;
						m_ReceiverApi.ReceiverApi.Channels[i].CenterFrequency = config.ReceiverChannelConfigArray[i].CenterFrequency;

						m_ReceiverApi.ChannelFilters(i).AddChannelSettings(
							config.ReceiverChannelConfigArray[i].ChannelFilterAlpha,
							config.ReceiverChannelConfigArray[i].ChannelFilterBandwidth,
							config.ReceiverChannelConfigArray[i].ChannelFilterShape,
							config.ReceiverChannelConfigArray[i].ChannelFilterTapCount,
							config.ReceiverChannelConfigArray[i].ChannelFilterMode,
							config.ReceiverChannelConfigArray[i].ChannelFilterDelay,
							config.ReceiverChannelConfigArray[i].ChannelFilterTaps);

						// Filter settings are staged first and then applied in this order: channel
						// filter, flatness, input filter.
						m_ReceiverApi.ApplyChannelFilter(i);
						m_ReceiverApi.ApplyFlatness(i, false);
						m_ReceiverApi.SetupInputFilter(i);

						SetupReceiverOutput(config.ReceiverChannelConfigArray[i].OutputDataType, i);

						// Packed 32-bit samples use INT and unpacked ones use LONG; GetData trusts
						// the driver's overload flag only for LONG.
						if(BitPacking32Bits(config, i))
						{
							m_ReceiverApi.ReceiverApi.Channels[i].DataSampleSize = ReceiverChannel.DataSizes.INT;
						}
						else
						{
							m_ReceiverApi.ReceiverApi.Channels[i].DataSampleSize = ReceiverChannel.DataSizes.LONG;
						}

						// Deep captures turn automatic data output off, so GetData waits on the
						// completion event instead of reading samples.
						m_ReceiverApi.ReceiverApi.Channels[i].AutoDataOutput = !config.ReceiverChannelConfigArray[i].DeepCapture;
						m_ReceiverApi.ReceiverApi.Channels[i].Accumulation.Mode = config.ReceiverChannelConfigArray[i].AccumulationMode;
						if(config.ReceiverChannelConfigArray[i].AccumulationMode != AccumulationModeEnum.OFF)
						{
							// With accumulation on, AccumulationCount and AccumulationPeriod
							// replace the BlocksPerCapture set above; with it off, TriggerPeriod
							// is 0.
							m_ReceiverApi.ReceiverApi.Channels[i].BlocksPerCapture = config.ReceiverChannelConfigArray[i].AccumulationCount;
							m_ReceiverApi.ReceiverApi.Channels[i].TriggerPeriod = config.ReceiverChannelConfigArray[i].AccumulationPeriod;
						}
						else
						{
							m_ReceiverApi.ReceiverApi.Channels[i].TriggerPeriod = 0;
						}
					}
					SetupReceiverAuxiliaryMux(config);

					// AdcDirect also forces the maximum sample rate in LimitSampleRate and turns
					// 32-bit packing off in BitPacking32Bits.
					if(config.AdcDirect)
					{
						m_ReceiverApi.ReceiverApi.Options = ReceiverOptions.IF10000;
					}
					else
					{
						m_ReceiverApi.ReceiverApi.Options = ReceiverOptions.NORMAL;
					}

					if(config.SynchUpReceiver)
					{
						// Without SynchUpReceiver the settings stay staged until a later Apply,
						// for example Start(true).
						m_ReceiverApi.ReceiverApi.Apply();
					}

					retVal = true;

				}
			}

			return retVal;
		}

		/// <summary>
		/// Runs a whole list sequence on the hardware acquisition by acquisition. For each one it
		/// programs channel 1 with the IQ block and channel 0 with power accumulations, sets the
		/// triggers and holdoff from the previous acquisition, starts the capture, walks the power
		/// gates and checks recovery time. One retry with 128 taps is allowed. rxGainCompensation,
		/// flatnessSet and listResult.Acquisitions need one entry per acquisition run.
		/// </summary>
		public virtual bool SetupReceiver(SacqReceiverConfig config, SacqListSeqConfig listConfig, SacqListSeqResult listResult, double[] rxGainCompensation, double ampErrorsIfbwGain, System.Collections.ArrayList flatnessSet, AbortHandler abortHandler)
		{
			bool retVal = false;

			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				Receiver receiver = m_ReceiverApi.ReceiverApi;

				// FeldsparTapCount is a type-level member of Receiver, so it is shared by every
				// receiver. It is reset to 1024 here and at each acquisition, and lowered to 128
				// only by CheckRecoveryTime for a retry.
				Receiver.FeldsparTapCount = 1024;

				ReceiverChannel chan0 = receiver.Channels[0]; // 2nd channel is init as power channel for peak detect

				// Channels[1], held in powerChannel, receives each acquisition's IQ block settings
				// and capture segment, while chan0 is set up for power accumulations by
				// SetupPowerChannel.
				ReceiverChannel powerChannel = receiver.Channels[1];

				SetCurrentConfig(config);

				receiver.Stop();
				// Let's get the Anti-Alias taps for point by point processing
				m_MyInputFilter.SetShape(0, Filter.FilterShapes.OFF);
				m_MyInputFilter.SetShape(1, Filter.FilterShapes.OFF);

				m_TriggerOutManager.SetupTrigger1Out(m_TriggerOutManager.CurrentTrigger1OutConfig);
				m_TriggerOutManager.SetupTrigger2Out(m_TriggerOutManager.CurrentTrigger2OutConfig);
				m_ListSeqTrig.SetupT2InternalTrigOutput(listConfig.InternalTriggerOutput);

				Dif40Calibration calObj = receiver.Calibration as Dif40Calibration;
				// The calibration is cast and used with no null check here, so the receiver's
				// calibration must be a Dif40Calibration for list sequences.
				calObj.ReverseFrequency = true;

				m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = RTSA.MeasurementType.None;
				m_ReceiverApi.ReceiverApi.EMC.ActiveMeasurement = EMC.MeasurementType.None;

                // IAR and IAF configuration for wideband
				if (listConfig.IFType == IFTypes.Wide)
				{
					// Both channels are tuned to the IF of the chosen IF width, and the
					// calibration path follows the same choice.
					chan0.CenterFrequency = WideBandwidthIfFrequency;
					powerChannel.CenterFrequency = WideBandwidthIfFrequency;
					calObj.Path = Dif40Calibration.Paths.IAR_IAF;
				}
				else
				{
					chan0.CenterFrequency = LowBandwidthIfFrequency;
					powerChannel.CenterFrequency = LowBandwidthIfFrequency;
					calObj.Path = Dif40Calibration.Paths.SAR_SAF;
				}

				chan0.TriggerMode = ReceiverChannel.TriggerModes.Immediate;
				chan0.TriggerHoldoff = 0;
				// These chan0 values are defaults; an acquisition with power accumulations
				// overwrites its block size and filter through SetupPowerChannel.
				chan0.BlockSize = 4;
				chan0.OutputDataType = ReceiverChannel.DataTypes.I;
				chan0.DataSampleSize = ReceiverChannel.DataSizes.LONG;
				chan0.Accumulation.Mode = AccumulationModes.Sum;
				// One persistent 2048-unit segment is allocated for chan0 on each call of this
				// method.
				chan0.CaptureSegment =
					receiver.MemoryManager.Allocate(2048, CaptureMemoryType.Persistent);

				receiver.SyncScope = SyncScopes.Acquisition;
				powerChannel.SyncFreeRun = true;
				receiver.MultiCaptureMode = true;
				receiver.Stop();

				// Clears the pending receiver events selected by this mask before the sequence
				// starts.
				ReceiverEvents clearEvents = unchecked((ReceiverEvents)0x9C703000);
				receiver.ClearEvents(clearEvents);
				receiver.Configuration = Receiver.Configurations.ST;
				receiver.DigitalInput = Receiver.DigitalInputs.ADC;

				SetupReceiverInput(InputModeEnum.REAL_IN, 0);
				SetupReceiverInput(InputModeEnum.REAL_IN, 1);

				chan0.InputSampleRate = GetInputSampleRate();
				powerChannel.InputSampleRate = GetInputSampleRate();

				receiver.AuxiliaryMuxConnections = MuxConnections.Off;
				receiver.Options = ReceiverOptions.NORMAL;

				// The same calibration object is fetched again, this time guarded, and reverse
				// frequency is set once more after the input reconfiguration.
				calObj = receiver.Calibration as Dif40Calibration;
				if (calObj != null)
				{
					calObj.ReverseFrequency = true;
				}

				// User registers 0 to 3 start at zero; register 0 then counts finished
				// acquisitions and register 1 carries the stage codes written below.
				for (int i = 0; i < 4; ++i)
				{
					receiver.WriteUserRegister(i, 0);
				}

				// A list shorter than NumAcquisitions caps the loop, so the loop never reads past
				// Acquisitions.
				int numAcqs = Math.Min(listConfig.NumAcquisitions, listConfig.Acquisitions.Length);
				// A fresh object on the first pass; it is read only when acqIndex is above 0, by
				// which point it holds a copy of the last acquisition.
				SacqListSeqAcqConfig prevAcquisition = new SacqListSeqAcqConfig();

				// These are used in the CheckRecoveryTime function
				double transitDelay = 0;
				// prevTransitDelay holds the current acquisition's channel 1 transit delay in
				// samples after EstimateTransitDelay(1); lastTransitDelay0 and lastTransitDelay1
				// keep the previous acquisition's two delays for CheckRecoveryTime.
				double prevTransitDelay = 0;
				double lastTransitDelay0 = 0;
				double lastTransitDelay1 = 0;
				double prevSampleRate = 0;

				for (int acqIndex = 0; acqIndex < numAcqs; acqIndex++)
				{
					SacqListSeqAcqConfig acquisition = listConfig.Acquisitions[acqIndex];

					// The reset happens once per acquisition, outside the retry loop, so a retry
					// asked for by CheckRecoveryTime keeps its 128 taps.
					Receiver.FeldsparTapCount = 1024;

					// Saved so a retry can restore the control stream count, which the first
					// acquisition sets to 0.
					int digFiltTaps = receiver.ControlStream.Count; //number of taps for the digital filter

					bool reTuneFEA = false;
					do
					{
						if (reTuneFEA)
						{
							receiver.ControlStream.Count = digFiltTaps; //restore number of digital filter taps
						}

						m_ReceiverApi.CurrentReceiverFlatnessSet = flatnessSet[acqIndex] as ReceiverFlatnessSet;
						m_ReceiverApi.ApplyFlatness(0, false);
						m_ReceiverApi.ApplyFlatness(1, false);

						// The attenuation-scaling request is OR-ed into the pending mask, keeping
						// other pending flags, on the first acquisition or when the tap count
						// differs from the previous acquisition's.
						if (Receiver.FeldsparTapCount != m_PrevFeldsparTapCount
							|| acqIndex == 0)
						{
							calObj.NeedApply = CalApplyMask.ATTEN_SCALING_IN_TABLE | calObj.NeedApply;
						}

						m_ReceiverApi.SetupInputFilter(0);
						m_ReceiverApi.SetupInputFilter(1);

						powerChannel.SampleRate = acquisition.SampleRate;

						// Packed is requested and ADC-direct is off, so packing depends only on IF
						// width and rate (see BitPacking32Bits); the choice is recorded in the
						// result for the reader.
						bool bit32Packing = BitPacking32Bits(CaptureBitPackingEnum.Packed, listConfig.IFType, acquisition.SampleRate, false);
						
						powerChannel.DataSampleSize =
							bit32Packing ? ReceiverChannel.DataSizes.INT : ReceiverChannel.DataSizes.LONG;
						listResult.Acquisitions[acqIndex].BitPacking32Bits = bit32Packing;

						powerChannel.BlockSize = acquisition.AcquisitionPoints;

						// Out put samples must be even if 32 bit packing is used
						if (bit32Packing)
						{
							// Adds the low bit to make the count even, so 1001 points become 1002
							// and 1000 stay 1000.
							powerChannel.BlockSize += (acquisition.AcquisitionPoints & 0x1);
						}

						powerChannel.CaptureSegment = acquisition.CaptureSegment;

						// A USER filter uses its own delay; any other shape uses half its tap
						// count, e.g. 256 taps give a delay of 128.
						double tapDelay =
							acquisition.ChannelFilterShape == ChannelFilterShapeEnum.USER ? acquisition.ChannelFilterDelay : acquisition.ChannelFilterTapCount / 2;

						m_ReceiverApi.ChannelFilters(1).SetChannelSettings(
							acquisition.ChannelFilterAlpha,
							acquisition.ChannelFilterBandwidth,
							acquisition.ChannelFilterShape,
							acquisition.ChannelFilterTapCount,
							Filter.FilterModes.MANUAL,
							tapDelay,
							acquisition.ChannelFilterTaps);

						powerChannel.TriggerDelay = 0;
						chan0.TriggerDelay = 0;

						powerChannel.TriggerHoldoff = 0;
						chan0.TriggerHoldoff = 0;

						powerChannel.TriggerSource = ReceiverChannel.TriggerSources.IMMEDIATE;
						chan0.TriggerSource = ReceiverChannel.TriggerSources.IMMEDIATE;
						receiver.Apply(reTuneFEA);
						m_ReceiverApi.ApplyChannelFilter(1);

						// The front-end gain is corrected by the flatness video shift and the
						// IF-bandwidth amplitude error; a net 20 dB gives 0.1 * 10^(-20/20) =
						// 0.01, stored for both trigger level compensations.
						rxGainCompensation[acqIndex] = ComputeGainCompensation(acquisition.FeGainPoint - m_ReceiverApi.FlatnessVideoShift + ampErrorsIfbwGain);

						acquisition.TriggerConfig.ReceiverALevelCompensation = rxGainCompensation[acqIndex];
						acquisition.TriggerConfig.ReceiverBLevelCompensation = rxGainCompensation[acqIndex];

						SetTriggerOut(receiver, acquisition);

						SacqListSeqPowerAccConfig firstPower = null;
						// With power accumulations, chan0 takes IQ input, is delayed by the first
						// accumulation's offset and gets its filter; its scale factor goes into
						// PwrAccResults[0], which is created here if missing.
						if (acquisition.PowerAccumulations.Length != 0)
						{
							// Power channel must be last one because accumulation will not re-enable
							// until last sample is read ("count" value is set to "blockSize - 1").
							firstPower = acquisition.PowerAccumulations[0];
							chan0.InputDataSelect = ReceiverChannel.DataSelection.INPHASE_QUADRATURE;

							// zero trigger values
							chan0.TriggerHoldoff = 0;
							chan0.TriggerDelay = firstPower.PwrAccOffset;
							SetupPowerChannel(chan0, firstPower);

							// record accumulation scale factor
							if (listResult.Acquisitions[acqIndex].PwrAccResults[0] == null)
							{
								listResult.Acquisitions[acqIndex].PwrAccResults[0] = new SacqListSeqPwrAccResult();
							}
							listResult.Acquisitions[acqIndex].PwrAccResults[0].ScaleFactor =
								chan0.AccumulationScaleFactor;
						}
						else
						{
							// Disable channel to avoid triggering toggling between channels.
							chan0.InputDataSelect = ReceiverChannel.DataSelection.OFF;
							// A disabled chan0 still gets a cleared channel filter, so settings
							// from an earlier acquisition do not carry over.
							m_ReceiverApi.ChannelFilters(0).SetChannelSettings(0.0, 0.0, ChannelFilterShapeEnum.OFF, 0, Filter.FilterModes.MANUAL, 0.0, null);
							m_ReceiverApi.ApplyChannelFilter(0);
						}

						SacqTriggerConfig triggerConfig = acquisition.TriggerConfig;

						double dTriggerHoldoff = 0.0;
						// Holdoff is measured from the previous trigger. For example, with a
						// previous time of 1 ms, recovery of 100 us, a 10 us trigger delay and no
						// power accumulations, it is 1.11 ms; the first acquisition uses 0.
						if (acqIndex != 0)
						{
							dTriggerHoldoff = prevAcquisition.AcquisitionTime;
							dTriggerHoldoff += prevAcquisition.AcquisitionRecovery;

							// all power acc have been completed
							if (prevAcquisition.PowerAccumulations.Length < 2)
							{
								// With fewer than two previous power accumulations the previous
								// trigger delay is added; with more, the last accumulation's delay
								// is subtracted instead.
								dTriggerHoldoff += prevAcquisition.TriggerConfig.TriggerDelaySec;

								//Offset the Trigger Delay at 2nd channel FE Auto-tune
								if (prevAcquisition.TriggerConfig.TriggerType == TriggerSource.FeAutoMatching)
								{
									// For a previous automatching trigger, its transit delay in
									// samples divided by its rate is taken back out of the
									// holdoff.
									dTriggerHoldoff -= prevTransitDelay / prevAcquisition.SampleRate;
								}
							}
							else
							{
								SacqListSeqPowerAccConfig prevLastPowerConfig = prevAcquisition.PowerAccumulations[
									prevAcquisition.PowerAccumulations.Length - 1];
								dTriggerHoldoff -= prevLastPowerConfig.PwrAccDelay;
							}
						}
						triggerConfig.TriggerHoldoff = dTriggerHoldoff;

						// Setup power chanel trigger from listseqacqConfig
						SacqTriggerConfig powerTrigger = new SacqTriggerConfig();
						// The power trigger is a copy, so the power accumulation delay and the
						// automatching replacement below leave the IQ trigger untouched.
						powerTrigger.copyFrom(triggerConfig);
						if (acquisition.PowerAccumulations.Length != 0)
						{
							powerTrigger.TriggerDelaySec += firstPower.PwrAccDelay;
						}

						if (acquisition.TriggerConfig.TriggerType == TriggerSource.FeAutoMatching)
						{
							// Automatching is kept only on the IQ trigger; the power channel gets
							// an automatic trigger in its place.
							powerTrigger.TriggerType = TriggerSource.TriggerAuto;
						}

						// Setup point by point capture for the power triggers
						SetupReceiverTriggerForList(powerTrigger, 0, abortHandler);

						// Setup IQ trigger from listseqacqConfig
						SetupReceiverTriggerForList(triggerConfig, 1, abortHandler);

						// With 32-bit packing the offset is truncated toward zero to an even
						// count, so 7 becomes 6 and -7 becomes -6.
						int adc_offset = (int)powerChannel.TriggerDelay;
						if (bit32Packing)
						{
							adc_offset = Math.Abs(adc_offset) / 2 * 2 * Math.Sign(adc_offset);
						}

						// Record the trigger delay valie after needed adjustments
						double deltaADCoffset = adc_offset / powerChannel.SampleRate;
						// The part of the trigger delay that the sample offset did not cover is
						// recorded; e.g. a 7e-6 s delay at 1e6 with packing keeps an offset of 6
						// and records a remainder of 1e-6 s.
						listResult.Acquisitions[acqIndex].TriggerDelayRemainderInSecs =
							triggerConfig.TriggerDelaySec - deltaADCoffset;

						m_ReceiverApi.ReceiverApi.SyncScope = SyncScopes.Acquisition;
						chan0.TriggerArmRequired = false;

						receiver.Apply();
						listResult.Acquisitions[acqIndex].CaptureSettings = receiver.GetCaptureSettings();
						// Only the first acquisition enables and connects the control stream, with
						// a count of 0, and waits until it is done.
						if (acqIndex == 0)
						{
							receiver.ControlStream.Enabled = true;
							receiver.ControlStream.Count = 0;
							receiver.ControlStream.Connect();
							receiver.WaitForEvent(ReceiverEvents.ControlStreamDone);
						}

						receiver.WriteUserRegister(1, 1);

						m_ReceiverApi.ReceiverApi.Apply();

						// EstimateTransitDelay(1) gives channel 1's delay in samples; dividing by
						// the IQ rate turns it into seconds.
						prevTransitDelay = receiver.EstimateTransitDelay(1);
						double transitDelaySecs = prevTransitDelay / powerChannel.SampleRate;

						if (acquisition.PowerAccumulations.Length != 0)
						{
							// check at least 2 events are passed chan0 gate count
							if (triggerConfig.TriggerType == TriggerSource.FeAutoMatching)
							{
								// fromula assumes 2 sample blocks (minimum size)
								int accBlockSize = 1022;
								// The first power gate must start late enough after an
								// automatching trigger: transit time minus 1021 samples at the
								// power rate minus the trigger delay. With 50 us transit at 1e6,
								// that minimum is negative and any delay passes.
								double minPowerDelay = (transitDelaySecs - ((accBlockSize - 1) / (firstPower.SampleRate)) - triggerConfig.TriggerDelaySec);

								if (firstPower.PwrAccDelay < minPowerDelay)
								{
									StringBuilder message = new StringBuilder();
									message.Append(string.Format("At Acquisition {0}, ", (acqIndex + 1).ToString()));
									message.Append(string.Format("the Power accumulation delay time ({0:e}s) at #1 is less than the minimum delay time {1:e}s",
										firstPower.PwrAccDelay,
										minPowerDelay));
									throw new Exception(message.ToString());
								}
							}
						}

						// Close to start point for recovery calcs
						receiver.Start();

						int userReg2 = 1;
						// Arms trigger bit 1, i.e. the mask value 2.
						receiver.TriggerArm(1 << userReg2);

						receiver.WriteUserRegister(1, 2);

						if (acquisition.PowerAccumulations.Length != 0)
						{

							if (acqIndex > 0)
							{
								if (m_TurnOnTailCompensation)
								{
									double offset = 0;
									// The tail value is in dB and becomes a linear factor applied
									// to both channels, so 6 dB gives about 1.995; when there is
									// no tail data, scaling is switched off.
									if (TailCompensationData(acquisition, prevAcquisition, prevAcquisition.AcquisitionRecovery, out offset))
									{
										powerChannel.ScalingFactorOn = true;
										chan0.ScalingFactorOn = true;
										double sample_rate_level = Math.Pow(1e1, offset / 20.0);

										powerChannel.ScalingFactor = sample_rate_level;
										chan0.ScalingFactor = sample_rate_level;
										receiver.Apply();
									}
									else
									{
										powerChannel.ScalingFactorOn = false;
										chan0.ScalingFactorOn = false;
										receiver.Apply();
									}
								}
							}

							// Waits for this receiver event before the stepped tail compensation
							// starts.
							receiver.WaitForEvent((ReceiverEvents)0x400000);

							if (acqIndex > 0)
							{
								if (m_TurnOnTailCompensation)
								{

									// sampleRate here is 10.0, and with the 1e-6 factor it sets a
									// 10e-6 s step. A 1000-sample gate at 1e6 lasts 1 ms and gives
									// 100 steps.
									double sampleRate = 10.0;
									int nSteps = (int)Math.Floor((firstPower.PwrAccSamples / firstPower.SampleRate) / (sampleRate * 1e-6));

									// pulse modulation
									for (int s = 0; s < nSteps; s++)
									{
										// Each step's time is the gate offset plus the previous
										// recovery plus the steps so far, which is the offsetSecs
										// that TailCompensationData evaluates.
										double currOffset = firstPower.PwrAccOffset / firstPower.SampleRate + prevAcquisition.AcquisitionRecovery + s * sampleRate * 1e-6;
										double offset = 0;
										if (TailCompensationData(acquisition, prevAcquisition, currOffset, out offset))
										{
											double sample_rate_level = Math.Pow(1e1, offset / 20.0);

											powerChannel.ScalingFactorOn = true;
											chan0.ScalingFactorOn = true;
											powerChannel.ScalingFactor = sample_rate_level;
											chan0.ScalingFactor = sample_rate_level;

											receiver.Apply();

											// periglen works out to 100, the timer length loaded
											// before waiting for AuxilliaryTimer0 between scaling
											// updates.
											double periglen = 1e7 * sampleRate / 1e6;
											uint uLength = (uint)periglen;
											receiver.ClearEvents(ReceiverEvents.AuxilliaryTimer0);
											receiver.SetTimer(uLength);
											receiver.WaitForEvent(ReceiverEvents.AuxilliaryTimer0);
											receiver.Apply();
										}
										else
										{
											powerChannel.ScalingFactorOn = false;
											chan0.ScalingFactorOn = false;

											receiver.Apply();
											// Once the time is past the tail data, scaling is
											// switched off and no further steps run.
											break;
										}

									}
								}
							}

							// Switch over to IQ trigger
							powerChannel.TriggerSource = ReceiverChannel.TriggerSources.NONE;
							// After the power gates, channel 1 stops triggering and chan0 moves to
							// normal triggering for the IQ capture.
							chan0.TriggerSource = ReceiverChannel.TriggerSources.NORMAL;
						}

						receiver.WriteUserRegister(1, 3);

						int adcOffset = 0;
						// With more than one power accumulation, the start offset in chan0 input
						// samples is the negative trigger delay plus the transit time for
						// automatching, and SetupPowerAcc counts later holdoffs from it.
						if (listConfig.Acquisitions[acqIndex].PowerAccumulations.Length > 1)
						{
							double headDelay = -(triggerConfig.TriggerDelaySec);
							if (triggerConfig.TriggerType == TriggerSource.FeAutoMatching)
							{
								headDelay += transitDelaySecs;
							}
							adcOffset = (int)(headDelay * chan0.InputSampleRate);
						}

						SetupPowerAcc(receiver, acquisition, listResult.Acquisitions[acqIndex], ref adcOffset, acqIndex);

						// Channel 0 transit delay, passed on to CheckRecoveryTime and kept for the
						// next acquisition.
						transitDelay = Receiver.EstimateTransitDelay( receiver, 0, 0 );

						if (acqIndex > 0)
						{
							// Recovery is checked only against a previous acquisition; a true
							// result repeats this acquisition's setup, now with 128 taps.
							reTuneFEA = CheckRecoveryTime(receiver, acquisition, prevAcquisition,
								transitDelay, prevTransitDelay,
								lastTransitDelay0, lastTransitDelay1,
								chan0.SampleRate, powerChannel.SampleRate, prevSampleRate,
								m_PrevFeldsparTapCount, acqIndex,
								dTriggerHoldoff);
						}
					}
					while (reTuneFEA);

					// User Bit update for debugging
					receiver.WriteUserRegister(1, 4);

					if (acquisition.PowerAccumulations.Length != 0)
					{
						// With power accumulations, the last power gate must finish before the IQ
						// wait below.
						receiver.WaitForEvent((ReceiverEvents)0x100000);
					}

					// Capture the IQ, wait for the last gated power measurement if needed
					receiver.WriteUserRegister(1, 5);

					// The receiver events are awaited in this order before the acquisition counts
					// as done.
					receiver.WaitForEvent(unchecked((ReceiverEvents)0x80000000));

					receiver.WriteUserRegister(1, 6);

					receiver.SaveTriggerState(1);

					receiver.WaitForEvent( ReceiverEvents.AcquisitionDataAvailable );

					receiver.WriteUserRegister(1, 7);

					// Indicate acquisition progress to driver. 
					receiver.WriteUserRegister(0, acqIndex + 1);

					// Marks the end of this acquisition for the reader after register 0 has been
					// bumped.
					receiver.SetMarkEvent();

					// State is copied forward so the next pass computes holdoff and recovery from
					// this acquisition.
					prevAcquisition.copyFrom(acquisition);
					m_PrevFeldsparTapCount = Receiver.FeldsparTapCount;
					lastTransitDelay0 = transitDelay;
					lastTransitDelay1 = prevTransitDelay;
					prevSampleRate = chan0.SampleRate;
				}

				// Indicate acquisition sequence is complete to driver
				receiver.WriteUserRegister(1, 30);
				// Register 1 set to 30 and a mark event signal that the whole sequence is
				// finished.
				receiver.SetMarkEvent();

				retVal = true;
			}

			return retVal;
		}

		public bool SetupReceiver(SacqReceiverConfig config, SacqRealTimeSAConfig rtsaConfig)
		{
			// Throws before touching any setting when the FPGA has no RTSA block.
			if (m_ReceiverApi.ReceiverApi.RTSA.Available != true)
			{
				throw new Exception("DIF FPGA does not support RTSA");
			}

			// The base setup sets RTSA to None, so the RTSA settings must come after it.
			bool retVal = SetupReceiver(config);

			if (retVal)
			{
				m_ReceiverApi.ReceiverApi.RTSA.ActiveMeasurements = RTSA.MeasurementType.RTSA;
				m_ReceiverApi.ReceiverApi.RTSA.FrequencyBins = rtsaConfig.HistogramFrequencySize;
				m_ReceiverApi.ReceiverApi.RTSA.AmplitudeBins = rtsaConfig.HistogramMagnitudeSize;
				m_ReceiverApi.ReceiverApi.RTSA.DisplayMultiplier = m_ReceiverApi.ReceiverApi.RTSA.AmplitudeScaleToDisplayMultiplier(rtsaConfig.AmplitudeScale);
				m_ReceiverApi.ReceiverApi.RTSA.DisplayOffset = m_ReceiverApi.ReceiverApi.RTSA.AmplitudeOffsetToDisplayOffset(rtsaConfig.AmplitudeOffset);

				m_ReceiverApi.ReceiverApi.AuxiliaryMuxConnections = MuxConnections.A2I; // DIF Front End A to histogram generator

				// Channel 0 captures 25600 blocks of 1024 points for the histogram.
				m_ReceiverApi.ReceiverApi.Channels[0].BlockSize = 1024;

				m_ReceiverApi.ReceiverApi.Channels[0].BlocksPerCapture = 25600;
			}

			return retVal;
		}

		public bool SetupReceiver(SacqReceiverConfig config, SacqApdConfig ApdConfig)
		{
			// The histogram is cleared before setup, since ClearHistogram saves and restores the
			// registers it changes.
			ClearHistogram();

			bool retVal = SetupReceiver(config);

			if (retVal)
			{
				m_ReceiverApi.ReceiverApi.Channels[0].ChannelFilter.Shape = Filter.FilterShapes.NOT_SPECIFIED; //Specified Tap filter chan0.  Only need to load the taps once.
				m_ReceiverApi.ReceiverApi.APD.ApdRunning = true;

				m_ReceiverApi.ReceiverApi.APD.FeldsparOffsetOutA = (int)ApdConfig.Offset;
				m_ReceiverApi.ReceiverApi.APD.IShift = (int)ApdConfig.Shift;
				double sampleRate = m_ReceiverApi.ReceiverApi.Channels[0].SampleRate;

				m_ReceiverApi.ReceiverApi.Channels[0].ContinuousMode = true;
				m_ReceiverApi.ReceiverApi.Channels[0].OutputDataType = ReceiverChannel.DataTypes.STRENGTH_PHASE;
				m_ReceiverApi.ReceiverApi.Channels[0].Accumulation.Mode = AccumulationModes.Histogram;
				m_ReceiverApi.ReceiverApi.Channels[0].Accumulation.HistogramISize = 10;
				m_ReceiverApi.ReceiverApi.Channels[0].Accumulation.HistogramOutOfRange = ApdConfig.HistogramOutOfRange;

				m_ReceiverApi.ReceiverApi.Apply(true);

				// Splits the total into at most 1e9 points per block by halving and doubling the
				// block count; 5e7 for 60 s is 3e9, which gives 7.5e8 per block and 4 blocks.
				double n = sampleRate * ApdConfig.MeasTime;
				int m = 1;
				while (n > 1e9) {n = n / 2.0; m = m * 2;}

				m_ReceiverApi.ReceiverApi.Channels[0].BlockSize = (int)n;
				m_ReceiverApi.ReceiverApi.Channels[0].BlocksPerCapture = m;

				m_ReceiverApi.ReceiverApi.Channels[0].TriggerMode = ReceiverChannel.TriggerModes.Immediate;
				m_ReceiverApi.ReceiverApi.Channels[0].TriggerArmRequired = false;

				m_ReceiverApi.ReceiverApi.Apply(true);

				m_ReceiverApi.ReceiverApi.RxFpga.Meas0.IShift = NumberOfBitsNarrowBandAdc + (int)ApdConfig.Shift; //ADC bits+Shift
				m_ReceiverApi.ReceiverApi.RxFpga.Meas0.QShift = NumberOfBitsNarrowBandAdc; //no shift

				m_ReceiverApi.ReceiverApi.RxFpga.Apply(false);

				m_ReceiverApi.ReceiverApi.Feldspar.OffsetOutA.I = (int)ApdConfig.Offset;

				m_ReceiverApi.ReceiverApi.Feldspar.Apply();

				m_ReceiverApi.ReceiverApi.ClearEvents((ReceiverEvents)0xF00000); //clear any leftover accumulation done flags
			}

			return retVal;
		}

		public bool SetupReceiver(SacqReceiverConfig config, SacqEMCMonitorSpectrumConfig emcMonitorSpectrumConfig)
		{
			// Sets the spectrum-only values, then reuses the time-domain setup, which also sets
			// the active measurement to MonitorSpectrum.
			m_ReceiverApi.ReceiverApi.EMC.MeterBinSwappedIndex = emcMonitorSpectrumConfig.MeterBinSwappedIndex;

			m_ReceiverApi.ReceiverApi.EMC.SetReprogramFPGA(emcMonitorSpectrumConfig.ResetFPGA);

			return SetupReceiver(config, (SacqEMCTimeDomainConfig)emcMonitorSpectrumConfig);
		}

		public bool SetupReceiver(SacqReceiverConfig config, SacqEMCTimeDomainConfig emcTimeDomainConfig)
		{
			// Throws before any setting when the FPGA has no EMC block.
			if (m_ReceiverApi.ReceiverApi.EMC.Available != true)
			{
				throw new Exception("DIF FPGA does not support the EMC block");
			}

			m_ReceiverApi.ReceiverApi.EMC.NumberOfDetectors = emcTimeDomainConfig.NumDetectors;

			bool retVal = false;
			EMC.EMIDetectorModeType detectorType = EMC.EMIDetectorModeType.RMS;

			// Slots below NumDetectors get the mapped detector and every later slot gets RMS;
			// CISPR maps to Average, and a mode missing from the switch repeats the previous
			// slot's type.
			for (int i = 0; i < emcTimeDomainConfig.DetectionModes.Length; i++)
			{
				if (i < emcTimeDomainConfig.NumDetectors)
				{
					switch (emcTimeDomainConfig.DetectionModes[i])
					{
						case EMIDetector.Peak:
							detectorType = EMC.EMIDetectorModeType.Peak;
							break;

						case EMIDetector.QPeak:
							detectorType = EMC.EMIDetectorModeType.QPeak; //CISPR detectors.  measure overlap in the detector.  
							break;
						case EMIDetector.Average:
							detectorType = EMC.EMIDetectorModeType.Average;
							break;

						case EMIDetector.RMS:
							detectorType = EMC.EMIDetectorModeType.RMS;
							break;

						case EMIDetector.Sample:
							detectorType = EMC.EMIDetectorModeType.Sample;
							break;

						case EMIDetector.PeakHold:
							detectorType = EMC.EMIDetectorModeType.PeakHold;
							break;

						case EMIDetector.NegativePeak:
							detectorType = EMC.EMIDetectorModeType.NPeak;
							break;

						case EMIDetector.Detector_CISPR:
							detectorType = EMC.EMIDetectorModeType.Average;
							break;
					}
				}
				else
				{
					detectorType = EMC.EMIDetectorModeType.RMS;
				}

				bool valid = m_ReceiverApi.ReceiverApi.EMC.SetDetectorModes(detectorType, i);
				// The result is true if any slot was accepted; later it also becomes gaussianOnly
				// for the window setup.
				retVal |= valid;
			}

			m_ReceiverApi.ReceiverApi.EMC.NumberOfDetectors = emcTimeDomainConfig.NumDetectors;
			m_ReceiverApi.ReceiverApi.EMC.NumberOfCaptureBlock = emcTimeDomainConfig.NumberOfIteration;

			m_ReceiverApi.ReceiverApi.EMC.SetCenterFrequency(emcTimeDomainConfig.CenterFrequency);

			m_ReceiverApi.ReceiverApi.EMC.FindCISPRDetectors(emcTimeDomainConfig.RBW);

			// A window of two FFT lengths is used when there are fewer than two bins per RBW.
			int fftlength = 1;

			//Measure 2x number of FFT samples if FFT bins/RBW is less than 2. Windowfft in WindowFFTs.cs performs extra windowing over 2x window length to remove extra distoration. 
			if (emcTimeDomainConfig.NumberOfBinsPerRBW < 2)
			{
				fftlength = 2;
			}

			double windowLength = emcTimeDomainConfig.FFTSize * fftlength; 

			//Find the overlap percentage based on RBW
			double specOverlap = m_ReceiverApi.ReceiverApi.EMC.FindMaxOverlap(emcTimeDomainConfig.NumberOfBinsPerRBW, emcTimeDomainConfig.RBW, emcTimeDomainConfig.FFTSize);

			//Overlap sent to DIF FPGA
			double overLap = Math.Ceiling(windowLength / (1 / ((1 - (specOverlap / 100))))); //% Overlap

			// overLap above is ceil(windowLength * (1 - specOverlap/100)); 2048 points at 75% give
			// 512, and a 100% overlap, which gives 0, is raised to 1 here.
			if (overLap < 1)
			{
				overLap = 1;
			}

			// Lengths are sent as base-2 exponents: an FFT of 1024 gives 10, and a window factor
			// of 1 or 2 gives 0 or 1.
			m_ReceiverApi.ReceiverApi.EMC.FFTLength = (int)(Math.Ceiling(Math.Log(emcTimeDomainConfig.FFTSize, 2)));
			m_ReceiverApi.ReceiverApi.EMC.WindowLength = (int)(Math.Ceiling(Math.Log(fftlength, 2)));

			m_ReceiverApi.ReceiverApi.EMC.SetSampleRate(config.ReceiverChannelConfigArray[0].SampleRate);
			m_ReceiverApi.ReceiverApi.EMC.SetDwellTime(emcTimeDomainConfig.DwellTime);

			bool gaussianOnly = false;
			gaussianOnly = retVal;

			bool spectrumOnly = false;

			//RBW<100kHz
			if (emcTimeDomainConfig.RBW < 100000 || emcTimeDomainConfig.SacqReqType == SacqReqTypes.EMCMonitorSpectrumAcq)
			{
				// Below 100 kHz RBW, and for every monitor-spectrum request, the window taps take
				// the overlap factor; monitor spectrum also sets spectrumOnly.
				if (emcTimeDomainConfig.SacqReqType == SacqReqTypes.EMCMonitorSpectrumAcq)
				{					
					spectrumOnly = true;
				}

				m_ReceiverApi.ReceiverApi.EMC.OverlapFactor = (int)overLap;
				m_ReceiverApi.ReceiverApi.EMC.SetWindowTaps((int)(windowLength), emcTimeDomainConfig.FFTSize, emcTimeDomainConfig.NumberOfBinsPerRBW, emcTimeDomainConfig.RBW, spectrumOnly, gaussianOnly);					
			}
			//gaussian tuckey filter at 120kHz RBW
			else if ((emcTimeDomainConfig.RBW == 120000) && (emcTimeDomainConfig.FFTSize == 256))
			{
				// The 120 kHz, 256-point case always sets spectrumOnly and writes GaussianOnly
				// back into the caller's config.
				spectrumOnly = true;
				m_ReceiverApi.ReceiverApi.EMC.OverlapFactor = (int)overLap;				
				m_ReceiverApi.ReceiverApi.EMC.SetWindowTaps((int)windowLength, emcTimeDomainConfig.FFTSize, emcTimeDomainConfig.NumberOfBinsPerRBW, emcTimeDomainConfig.RBW, spectrumOnly, gaussianOnly);
				emcTimeDomainConfig.GaussianOnly = spectrumOnly;
			}
			else
			{
				// Tukey window parameters alpha
				m_ReceiverApi.ReceiverApi.EMC.SetTukeyWindowTaps((int)windowLength, emcTimeDomainConfig.FFTSize, emcTimeDomainConfig.NumberOfBinsPerRBW, (int)overLap, emcTimeDomainConfig.RBW, gaussianOnly);
			}			

			// Commits the EMI parameters staged above before the measurement type is chosen.
			m_ReceiverApi.ReceiverApi.EMC.ConfigEMIParameters();

			if (emcTimeDomainConfig.SacqReqType == SacqReqTypes.EMCMonitorSpectrumAcq)
			{
				m_ReceiverApi.ReceiverApi.EMC.ActiveMeasurement = EMC.MeasurementType.MonitorSpectrum;
			}
			else
			{
				m_ReceiverApi.ReceiverApi.EMC.ActiveMeasurement = EMC.MeasurementType.EMIDetector;
			}

			// The base setup runs last and keeps the EMC measurement only when config.RequestType
			// is one of the two EMC types.
			return SetupReceiver(config);
		}

		public bool SetupReceiver(SacqReceiverConfig config, SacqRepeatedIQConfig repeatedIQConfig)
		{
			bool success = SetupReceiver(config);

			if (success == false)
			{
				return false;
			}

			ReceiverChannel chan0 = m_ReceiverApi.ReceiverApi.Channels[0];

			chan0.ContinuousMode = true;
			// The retrigger period is turned from seconds into samples, so 1e-3 s at 1e6 gives
			// 1000.
			chan0.TriggerPeriod = (int)(repeatedIQConfig.FeldsparRetriggerPeriod * chan0.SampleRate);

			return true;
		}

		public void Start(bool doApply)
		{
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				// doApply flushes settings still staged, for example by a setup run without
				// SynchUpReceiver.
				if (doApply)
				{
					m_ReceiverApi.ReceiverApi.Apply();
				}
				m_ReceiverApi.ReceiverApi.Start();
			}
		}

		public void Stop()
		{
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				// The control stream is disabled and disconnected before the receiver stops.
				m_ReceiverApi.ReceiverApi.ControlStream.Enabled = false;
				m_ReceiverApi.ReceiverApi.ControlStream.Disconnect();
				m_ReceiverApi.ReceiverApi.Stop();
			}
		}

		/// <summary>
		/// Zeroes the histogram memory by running one measurement block through a fixed mux and
		/// capture setup, then restores every register it touched.
		/// </summary>
		public void ClearHistogram()
		{
			// Save old values so we can restore them.
			int ctrl = m_ReceiverApi.ReceiverApi.RxFpga.Control.Value;
			MuxConnections mux = m_ReceiverApi.ReceiverApi.RxFpga.Mux.Enable;

			int meas0_ctrl = m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Ctrl;
			int meas0_blockfill = m_ReceiverApi.ReceiverApi.RxFpga.Meas0.BlockFill;
			int meas0_blocks = m_ReceiverApi.ReceiverApi.RxFpga.Meas0.BlocksRegister;
			int meas0_hist = m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Hist;
			int meas0_trigDelay = m_ReceiverApi.ReceiverApi.RxFpga.Meas0.TrigDelay;

			int fastcap_ctrl = m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Ctrl;
			int fastcap_len = m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Len;

			// Must put the measurement instances into idle before writing to Mux
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Meas0_ForceIdle = 1;
			// Both measurement instances must be forced idle before the mux is written.
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Meas1_ForceIdle = 1;
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Apply(false);

			// Sets the mux to this value for the clearing pass.
			m_ReceiverApi.ReceiverApi.RxFpga.Mux.Enable = (MuxConnections)0x440000;
			m_ReceiverApi.ReceiverApi.RxFpga.Mux.Apply(false);

			// Measurement0 or 1 Setup
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Ctrl = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.MagTrigMode = 3;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Pack = 1;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.BlockFill = 1;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Blocks = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Accumulate = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Hist = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.TrigDelay = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Apply(false);

			// FastCap
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Ctrl = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.DblBuf = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Len = 2047;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.ReadClr = 1;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Apply(true);

			// Only Meas0 is released from idle, so Meas1 stays idle during the clearing block.
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Meas0_ForceIdle = 0;
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Apply(false);

			// Perform one block with double buffer mode
			m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x40);

			// Gives the triggered block time to finish before the registers are restored.
			m_ReceiverApi.ReceiverApi.IOPort.Wait(100);

			// Restore old values
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Ctrl = meas0_ctrl;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.BlockFill = meas0_blockfill;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.BlocksRegister = meas0_blocks;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Hist = meas0_hist;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.TrigDelay = meas0_trigDelay;
			m_ReceiverApi.ReceiverApi.RxFpga.Meas0.Apply(false);

			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Ctrl = fastcap_ctrl;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Len = fastcap_len;
			m_ReceiverApi.ReceiverApi.RxFpga.FastCap.Apply(false);

			m_ReceiverApi.ReceiverApi.RxFpga.Mux.Enable = mux;
			m_ReceiverApi.ReceiverApi.RxFpga.Mux.Apply(false);
			// Control is restored last, which also brings back the original force-idle bits of
			// both measurement instances.
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Value = ctrl;
			m_ReceiverApi.ReceiverApi.RxFpga.Control.Apply(false);
		}

		/// <summary>
		/// Reads one channel's capture into output. A deep capture only waits for completion and
		/// records its info, while other captures are read and scaled into the caller's buffer. Any
		/// exception gives false, and the finally block fills output either way.
		/// </summary>
		public bool GetData(int channel, SacqReceiverChannelResult output, AbortHandler abortHandler)
		{
			bool retVal = true;
			bool overLoadBitSet = false;
			bool aborted = false;

			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				try
				{
					// Cleared first so a failed wait leaves no stale capture info.
					CurrentCaptureInfo = null;

					if (m_Config.ReceiverChannelConfigArray[channel].DeepCapture)
					{
						if(channel == 0)
						{
							retVal = VerifyCaptureComplete(abortHandler, ReceiverEvents.AcquisitionChannel0);
						}
						else
						{
							// Channel 0 waits on its own acquisition event; every other channel
							// waits on this event mask.
							retVal = VerifyCaptureComplete(abortHandler, (ReceiverEvents)0x20000000);
						}

						if (CurrentCaptureInfo != null)
						{
							// With auto-scaling on, the gain compensation is divided by the
							// calibration filter's scale factor.
							if (m_ReceiverApi.ReceiverApi.CalFilterAutoScaling)
							{
								CurrentCaptureInfo.ReceiverGainCompensation = m_Config.ReceiverChannelConfigArray[channel].GainCompensation / m_ReceiverApi.ReceiverApi.GetCalFilterScaleFactor();
							}
							else
							{
								CurrentCaptureInfo.ReceiverGainCompensation = m_Config.ReceiverChannelConfigArray[channel].GainCompensation;
							}
						}	
					}
					else
					{
						using (DriverPortContext myPortContext = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
						{         
							switch (output.ReceiverSignal.Data.DataType)
							{
								case DataType.Double:
									ArraySegment<double> outputArray = new ArraySegment<double>((double[])output.ReceiverSignal.Data.Buffer, output.ReceiverSignal.Data.Offset, output.ReceiverSignal.Data.Length);
									m_ReceiverApi.ReceiverApi.GetData(channel, outputArray, out overLoadBitSet, m_Config.ReceiverChannelConfigArray[channel].GainCompensation, -1, abortHandler.getAbortEvent(ref aborted));
									break;

								case DataType.Float:
									ArraySegment<float> outputArrayFloat = new ArraySegment<float>((float[])output.ReceiverSignal.Data.Buffer, output.ReceiverSignal.Data.Offset, output.ReceiverSignal.Data.Length);
									m_ReceiverApi.ReceiverApi.GetData(channel, outputArrayFloat, out overLoadBitSet, m_Config.ReceiverChannelConfigArray[channel].GainCompensation, -1, abortHandler.getAbortEvent(ref aborted));
									break;

								default:
									// This throw, like a driver error, is caught below and becomes
									// a false result.
									throw new Exception("T2Receiver::GetData() - Signal buffer data type is unsupported. Use double or float");
							}
						}
					}
				}
				catch(Exception)
				{
					retVal = false;
				}
				finally
				{
					// The abort event is released on every path out of the method.
					abortHandler.releaseAbortEvent();

					if (retVal && !aborted)
					{	
						// Points per block: BlockSize 4096 with 4 blocks per capture gives 1024,
						// and a block count of 0 counts as 1.
						int refChan = (m_ReceiverApi.ReceiverApi.Channels[channel].BlocksPerCapture == 0) ? 1 : m_ReceiverApi.ReceiverApi.Channels[channel].BlocksPerCapture;
						output.AcquiredPoints = m_ReceiverApi.ReceiverApi.Channels[channel].BlockSize / refChan;
						output.SampleRate = m_ReceiverApi.GetSampleRate(channel);
						output.ReceiverSignal.SamplePeriod = 1.0 / output.SampleRate;
					}
					else
					{
						output.AcquiredPoints = 0;
						// MinValue marks the rate and period as invalid after a failure or an
						// abort.
						output.SampleRate = double.MinValue;
						output.ReceiverSignal.SamplePeriod = double.MinValue;
					}

					// The driver's overload flag is used only for unpacked, non-deep reads;
					// otherwise the ADC over-range event bits are read.
					if (m_ReceiverApi.ReceiverApi.Channels[channel].DataSampleSize == ReceiverChannel.DataSizes.LONG &&
						!m_Config.ReceiverChannelConfigArray[channel].DeepCapture)
					{
						output.OverLoadDetected = overLoadBitSet;
					}
					else
					{
						output.OverLoadDetected = CheckADCOverloadBits();
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Copies raw histogram words for one channel into the overflow or the normal histogram
		/// buffer. With no catch, a driver exception propagates once the abort event is released;
		/// otherwise it returns true when the receiver exists.
		/// </summary>
		public bool GetData(int channel, int dataSize, SacqRealTimeSAResult output,
			bool useOverflow, double scale, AbortHandler abortHandler)
		{
			bool aborted = false;
			bool retVal = false;

			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				try
				{
					using (DriverPortContext myPortContext = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
					{
						if (useOverflow)
						{
							ArraySegment<int> realtimeArrayOverflow =
								new ArraySegment<int>(
								(int[])output.OverflowHistogramSignal.Data.Buffer,
								output.OverflowHistogramSignal.Data.Offset,
								output.OverflowHistogramSignal.Data.Length);

							m_ReceiverApi.ReceiverApi.GetRawData(channel, realtimeArrayOverflow, -1, abortHandler.getAbortEvent(ref aborted));
						}
						else
						{
							ArraySegment<int> realtimeArray =
								new ArraySegment<int>(
								(int[])output.HistogramSignal.Data.Buffer,
								output.HistogramSignal.Data.Offset,
								output.HistogramSignal.Data.Length);

							m_ReceiverApi.ReceiverApi.GetRawData(channel, realtimeArray, -1, abortHandler.getAbortEvent(ref aborted));
						}
					}
				}
				finally
				{
					abortHandler.releaseAbortEvent();
				}

				output.ADCOverRange = CheckADCOverloadBits();
				retVal = true;
			}

			return retVal;
		}

		/// <summary>
		/// Copies the APD histogram words into the result buffer and reports ADC over-range;
		/// exceptions propagate once the abort event is released.
		/// </summary>
		public bool GetData(int channel, int dataSize, SacqApdResult output,
			bool useOverflow, double scale, AbortHandler abortHandler)
		{
			bool aborted = false;
			bool retVal = false;

			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{				
				using (DriverPortContext myPortContext = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
				{
					try
					{
						ArraySegment<int> apdHistogram =
							new ArraySegment<int>(
							(int[])output.HistogramSignal.Data.Buffer,
							output.HistogramSignal.Data.Offset,
							output.HistogramSignal.Data.Length);

						m_ReceiverApi.ReceiverApi.GetRawData(channel, apdHistogram, -1, abortHandler.getAbortEvent(ref aborted));
					}
					finally
					{
						abortHandler.releaseAbortEvent();						
					}
					output.ADCOverRange = CheckADCOverloadBits();
					retVal = true;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Copies raw samples into the result buffer; returns false only when aborted, so it
		/// returns true when no receiver exists.
		/// </summary>
		public bool GetRawData(int channel, SacqADCResult output, AbortHandler abortHandler)
		{
			bool aborted = false;

			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				try
				{
					using (DriverPortContext myPortContext = new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
					{
						ArraySegment<int> adcRawData =
							new ArraySegment<int>(
							(int[])output.Signal.Data.Buffer,
							output.Signal.Data.Offset,
							output.Signal.Data.Length);

						m_ReceiverApi.ReceiverApi.GetRawData(channel, adcRawData, -1, abortHandler.getAbortEvent(ref aborted));
					}
				}
				finally
				{
					abortHandler.releaseAbortEvent();
				}
			}

			return !aborted;
		}

		public double GetInputSampleRate()
		{
			double inputSampleRate = 1.0;

			// Depends on m_Config, so it is valid only after a setup call; wide IF gives
			// InputSampleRateWideBand, anything else the narrow rate.
			if (m_Config.IFType == IFTypes.Wide)
			{
				inputSampleRate = InputSampleRateWideBand;
			}
			else
			{
				inputSampleRate = InputSampleRateNarrowBand;
			}

			return inputSampleRate;
		}

		/// <summary>
		/// Sends the control stream under a write-overlap port context so the transfer can overlap
		/// other work described by overlapInfo.
		/// </summary>
		public void StartControlStream(AbortHandler abortHandler, HwMgr.OverlapInfoBase overlapInfo)
		{
			bool aborted = false;

			try
			{
				using (DriverPortContext myPortContext = new DriverPortContext(m_ReceiverApi.DevicePort,
					abortHandler,
					overlapInfo,
					DriverPortContext.OverlapType.writeOverlap))
				{
					m_ReceiverApi.ReceiverApi.ControlStream.Send(-1, (abortHandler.getAbortEvent(ref aborted)));
				}
			}
			finally
			{
				abortHandler.releaseAbortEvent();
			}
		}


		public bool VerifyCaptureComplete(AbortHandler abortHandler, ReceiverEvents chanDone)
		{
			bool complete = false;
			bool aborted = false;
			DeepCaptureInfo capInfo = new DeepCaptureInfo();

			if(m_ReceiverApi != null)
			{
				capInfo.IFType = m_Config.IFType;
				// Capture info always describes one active channel whose size is block size times
				// block count; 1024 by 4 gives 4096.
				capInfo.ActiveChannels = 1;

				if (chanDone == ReceiverEvents.AcquisitionChannel0)
				{
					capInfo.CaptureSize[0] =
						m_ReceiverApi.ReceiverApi.Channels[0].BlockSize *
						m_ReceiverApi.ReceiverApi.Channels[0].BlocksPerCapture;
				}
				else
				{
					capInfo.CaptureSize[0] =
						m_ReceiverApi.ReceiverApi.Channels[1].BlockSize *
						m_ReceiverApi.ReceiverApi.Channels[1].BlocksPerCapture;					
				}

				try
				{
					// This waits on the requested channel's completion event. Every
					// exception is swallowed and leads to a false result, leaving no capture info
					// set.
					m_ReceiverApi.ReceiverApi.WaitForEvent(chanDone, -1, abortHandler.getAbortEvent(ref aborted));

					complete = true;

					CurrentCaptureInfo = capInfo;
				}
				catch(Agilent.CommonBaseband.HWControl.AbortException)
				{
				}
				catch(Agilent.CommonBaseband.HWControl.TimeoutException)
				{
				}
				catch
				{
				}
				finally
				{
					abortHandler.releaseAbortEvent();
				}
			}

			return complete;
		}
       
		/// <summary>
		/// Reads part of a finished capture from the FIFO, scales it into settings.OutputBuffer and
		/// reports samples read and over-range. In packed mode, whole words are read and the window
		/// is then trimmed to the requested samples.
		/// </summary>
		public void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
		{
			bool aborted = false;
			bool overlap = false;
			bool sucessful = true;

			int channel = settings.Channel;
			ReceiverChannel.DataSizes getDataFmt = ReceiverChannel.DataSizes.INT;

			// Packing comes from the saved capture settings when given (Pack 2 means packed), and
			// otherwise from the channel's current sample size.
			bool rxIn32Bit = settings.CaptureSettings == null
				? ( m_ReceiverApi.ReceiverApi.Channels[channel].DataSampleSize == ReceiverChannel.DataSizes.INT)
				: ( settings.CaptureSettings.Channel[channel].Pack == 2 ) ;

			int len;
			int offset;
			int remainder;
			int multiplier = 2;

			// For packed data, Offset 3 and Length 4 give remainder 1, a word offset of 1 and
			// ((4|1)+1)/2 = 3 words; Offset 2 and Length 5 give 0, 1 and 3.
			if (rxIn32Bit)
			{
				getDataFmt = ReceiverChannel.DataSizes.INT;
				remainder = (int)settings.Offset & 1;
				len = (((int)settings.Length | remainder) + 1) / 2;
				offset = (int)(settings.Offset / 2);
				multiplier = 2;
			}
			else
			{
				getDataFmt = ReceiverChannel.DataSizes.LONG;
				remainder = 0;
				len = (int)settings.Length;
				offset = (int)settings.Offset;
				multiplier = 1;
			}

			// NOTE: because of the FEGAIN register bit assignment we can't do sign extension
			// on the left side quadrature sample read from the FIFO.  64-bit DataSample size
			// cases required for playback do not require overflow compensation, but in order to
			// guarantee a whole 32-bit word from the stream FIFO the offset and length must be
			// even.  We read this data from a fifo regardless of the returned offset and deal
			// with the even-ness here only.
			ArraySegmentEx<int> readBufMemMgr = Agilent.Physics.MemoryManager.GetSegmentInt(len * 2);

			// Plain view over the pooled buffer, which is twice len ints long, as the driver reads
			// into it.
			ArraySegment<int> readBuf = new ArraySegment<int>(readBufMemMgr.InnerArray(), readBufMemMgr.InnerLowerBound, readBufMemMgr.Count);

			try
			{
				using (DriverPortContext myPortContext = new DriverPortContext(m_ReceiverApi.DevicePort, settings.AbortHandler))
				{
                    // With saved capture settings, word offset and length are passed with them;
                    // otherwise they are scaled back by the multiplier.
                    if (settings.CaptureSettings != null)
                    {
                        m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel, settings.CaptureSettings, offset, len);
                    }
                    else
                    {
					    m_ReceiverApi.ReceiverApi.StartDataOutput(settings.Channel, offset * multiplier, len * multiplier);
                    }

					m_ReceiverApi.ReceiverApi.GetRawData(settings.Channel, readBuf, -1, settings.AbortHandler.getAbortEvent(ref aborted));

					if (rxIn32Bit)
					{
						// The view is moved forward by the remainder and cut to Length, so the odd
						// starting sample lines up.
						readBuf = new ArraySegment<int>(readBufMemMgr.InnerArray(), readBufMemMgr.InnerLowerBound + remainder, (int)settings.Length);
					}

					// The buffer is matched on its exact type; four kinds are supported and any
					// other only logs a trace and fails.
					if (settings.OutputBuffer.GetType().Equals(typeof(Double[])))
					{
						
						ArraySegment<double> segment = new ArraySegment<double>((Double[])settings.OutputBuffer);
						
						ReceiverChannel.ScaleData<Double>(readBuf, segment, ReceiverChannel.DataTypes.IQ, getDataFmt, settings.GainCompensation, ref overlap);
					}
						
					else if (settings.OutputBuffer.GetType().Equals(typeof(float[])))
					{
						
						ArraySegment<float> segment = new ArraySegment<float>((float[])settings.OutputBuffer);
						ReceiverChannel.ScaleData<float>(readBuf, segment, ReceiverChannel.DataTypes.IQ, getDataFmt, settings.GainCompensation, ref overlap);
					}
						
					else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<double>)))
					{
						ArraySegmentEx<double> source = (ArraySegmentEx<double>)settings.OutputBuffer;
						ArraySegment<double> segment = new ArraySegment<double>(source.InnerArray(), source.InnerLowerBound, source.Count);
						ReceiverChannel.ScaleData<double>(readBuf, segment, ReceiverChannel.DataTypes.IQ, getDataFmt, settings.GainCompensation, ref overlap);
					}
						
					else if (settings.OutputBuffer.GetType().Equals(typeof(ArraySegmentEx<float>)))
					{
						ArraySegmentEx<float> source = (ArraySegmentEx<float>)settings.OutputBuffer;
						ArraySegment<float> segment = new ArraySegment<float>(source.InnerArray(), source.InnerLowerBound, source.Count);
						ReceiverChannel.ScaleData<float>(readBuf, segment, ReceiverChannel.DataTypes.IQ, getDataFmt, settings.GainCompensation, ref overlap);
					}
						
					else
					{
						PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "T2Receiver::ReadData() - Output buffer data type is not supported");
							sucessful = false;
					}									
				}
			}
			catch(Exception ex)
			{
					PhysicsTrace.TraceException("", ex);
					sucessful = false;
			}
			finally
			{
				settings.AbortHandler.releaseAbortEvent();
				// The pooled buffer is returned whether or not the read succeeded.
				Agilent.Physics.MemoryManager.ClearSegment(readBufMemMgr);
				
				// Results are written only on success, so a failure leaves the caller's result
				// fields as they were.
				if(sucessful)
				{
					results.SamplesRead = settings.Length;
					results.OverRange = overlap;
				}
			}

		}

		public double ComputeGainCompensation(double feGainInDB)
		{
			// With sm_T2MinSampleRate equal to 10 this is m_GainAdjustment * 10^(-gain/20): 0 dB
			// gives 0.1 and 20 dB gives 0.01.
			return 1.0 * (m_GainAdjustment * Math.Pow(T2Receiver.sm_T2MinSampleRate, -(feGainInDB) / 20.0));
		}

		public bool TailCompensationData(SacqListSeqAcqConfig acquisition, SacqListSeqAcqConfig prevAcquisition, double offsetSecs, out double value)
		{
			// The time is counted in 5e-6 s steps from 5e-5 s, truncated, so 1e-4 s gives 10 and
			// 4e-5 s gives -2.
			int num = (int)((offsetSecs - 5e-5) / 5e-6);

			// Tail data is used only before 2e-3 s, and TailData needs at least four coefficients.
			if (acquisition.TailData != null && offsetSecs < 2e-3)
			{
				double offset0 = acquisition.TailData[0];
				double offset1 = acquisition.TailData[1];
				double offset2 = acquisition.TailData[2];
				double offset3 = acquisition.TailData[3];

				// Cubic in the step count: at 10 steps, t0 + 10*t1 + 100*t2 + 1000*t3, in dB.
				value = offset0 + offset1 * num + offset2 * num * num + offset3 * num * num * num;
				return true;
			}
			else
			{
				value = 0.0;
				return false;
			}
		}

		public bool BitPacking32Bits(SacqReceiverConfig config, int channel)
		{
			// Uses the clamped rate, so the packing decision agrees with the rate actually
			// programmed.
			double sampleRate = LimitSampleRate(config.ReceiverChannelConfigArray[channel].SampleRate, config.AdcDirect, config.IFType);
			return BitPacking32Bits(config.ReceiverChannelConfigArray[channel].BitPacking,
				config.IFType, sampleRate, config.AdcDirect);
		}

		/// <summary>
		/// AdcDirect always disables packing, On always enables it, and Packed enables it only when
		/// the effective bits after decimation fit in 16; any other request gives false.
		/// </summary>
		public bool BitPacking32Bits(CaptureBitPackingEnum requestedPacking,
			IFTypes ifType, double sampleRate, bool adcDirect)
		{
			bool result = false;

			if (adcDirect)
			{
				result = false;
			}
			else if (requestedPacking == CaptureBitPackingEnum.On)
			{
				result = true;
			}
			else if (requestedPacking == CaptureBitPackingEnum.Packed)
			{
				// Narrow band uses the pre-Rev1 clock constant, whose value equals the Rev1 one.
				double adcClockRate = T2Receiver.sm_T2AdcClockRateNarrowBand;
				double effectiveNumOfBits = T2Receiver.sm_T2AdcEffectiveNumberOfBitsNarrowBandRev1;
				if (ifType == IFTypes.Wide)
				{
					adcClockRate = T2Receiver.sm_T2AdcClockRateWideBandRev1;
					effectiveNumOfBits = T2Receiver.sm_T2AdcEffectiveNumberOfBitsWideBandRev1;
				}

				double effectiveBitAfterDecimate = effectiveNumOfBits +
					Math.Log(adcClockRate / (2.0 * sampleRate)) / Math.Log(4.0);

				// Narrow at 2.5e7 gives 14 + log4(2) = 14.5, so it packs; at 1e6 it gives 14 +
				// log4(50), about 16.8, so it does not. Narrow packs only at or above 3.125e6.
				result = (effectiveBitAfterDecimate <= 16.0);
			}

			return result;
		}

		/// <summary>
		/// Pairs with SetupDebugCapture: it waits for channel 0, reads BlockSize IQ pairs with unit
		/// gain and a timeout of 1000 but no abort handle, and writes them out.
		/// </summary>
		public void RetreiveDebugCapture()
		{
			// Wait for capture to finish.
			Receiver receiver = m_ReceiverApi.ReceiverApi;

			receiver.WaitForEvent(ReceiverEvents.AcquisitionChannel0);
			int numPoints = receiver.Channels[0].BlockSize;

			receiver.StartDataOutput(0, 0, numPoints);

			bool overLoadBitSet;

			double[] dataBuf = new double[numPoints * 2];

			receiver.GetData(0, dataBuf, out overLoadBitSet, 1.0, 1000, null);

			// Send to file
			using (StreamWriter ofile = File.CreateText("iqdata.csv"))
			{
				// File.CreateText above creates or overwrites iqdata.csv in the working directory;
				// each row holds one I,Q pair from the interleaved buffer.
				for (int i = 0; i < numPoints; ++i)
				{
					double realValue = dataBuf[i * 2];
					double imagValue = dataBuf[i * 2 + 1];

					StringBuilder outStrBld = new StringBuilder();
					outStrBld.Append(realValue);
					outStrBld.Append(",");
					outStrBld.Append(imagValue);

					ofile.WriteLine(outStrBld);
				}
			}

		}

		/// <summary>
		/// Arms channel 0 for a single capture on external trigger 0 with automatic output off, so
		/// RetreiveDebugCapture can read it afterwards.
		/// </summary>
		public void SetupDebugCapture(int numPoints)
		{
			Receiver receiver = m_ReceiverApi.ReceiverApi;

			receiver.MultiCaptureMode = false;

			ReceiverChannel chan = receiver.Channels[0];

			chan.AutoDataOutput = false;
			chan.BlockSize = numPoints;
			chan.TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.TRIG0_IN;
			receiver.ExternalTriggerSelect = ReceiverExternalTrigger.Trigger0;

			receiver.Apply();

			// The selected events are cleared before Start, so only this capture's events are
			// seen.
			receiver.ClearEvents((ReceiverEvents)(0x0B << 20));
			receiver.Start();
		}

		public void SetDetectorGain(double detGain)
		{
			m_ReceiverApi.ReceiverApi.EMC.SetDetectorCompensation(detGain);
		}

		/// <summary>
		/// Looks up a transit delay, in seconds, for a sample rate from per-IF tables. It
		/// interpolates in samples and subtracts 15 before dividing by the rate.
		/// </summary>
		public double EstimateTransitDelayFromTable(double sampleRate, bool secondChannel, IFTypes ifType)
		{
			// Table of ADC clock frequencies in MHz
			double[] freqTbl;
			if (ifType == IFTypes.Wide)
			{
				freqTbl = new double[] {
					0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1.0, 2.0,
					3.0, 3.5, 4.0, 4.5, 4.9, 5.0, 5.0, 5.1,
					10.0, 10.0,
					15.0, 20.0, 20.0, 25.0, 30.0, 35.0, 40.0, 45.0, 50.0,
					55.0, 60.0, 65.0, 70.0, 75.0, 80.0, 85.0, 90.0, 95.0, 100.0
				};
			}
			else
			{
				freqTbl = new double[] {
					0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1.0, 2.0,
					2.5, 3.0, 3.5, 4.0, 4.5, 4.9, 5.0, 5.0, 5.1, 7.5,
					10.0, 10.0,
					12.5, 15.0, 17.5, 20.0, 20.0, 22.5, 25.0, 27.5, 30.0,
					32.5, 35.0, 37.5, 40.0, 42.5, 45.0, 47.5, 50.0
				};
			}

			int index = 0;
			// The loop stops at the first entry at or above the rate and takes the entry below it.
			// Equal neighbours such as 5.0, 5.0 therefore never form a zero-width interval.
			for (int i = 0; i < freqTbl.Length; i++)
			{
				if (freqTbl[i] * 1e6 >= sampleRate)
				{
					if (i > 0)
					{
						index = i - 1;
					}
					break;
				}
			}

			// Table of transit delay in samples, linearly interpolated.
			double[] delayTbl;
			// Each delay table has the same length as the frequency tables and shares their index;
			// a non-wide IF with secondChannel false uses the last table.
			if (ifType == IFTypes.Wide && secondChannel)
			{
				delayTbl = new double[] {
					41, 41, 43, 45, 50, 63, 82, 119,
					153, 170, 187, 204, 218, 221, 221, 225,
					390, 390,
					558, 726, 726, 889, 1057, 1225, 1393, 1561, 1708,
					1875, 2043, 2211, 2379, 2547, 2715, 2883, 3051, 3219, 3345
				};
			}
			else if (ifType == IFTypes.Wide)
			{
				delayTbl = new double[] {
					57, 57, 58, 60, 63, 73, 90, 125,
					157, 174, 191, 207, 221, 224, 224, 227,
					392, 392,
					559, 727, 727, 890, 1058, 1226, 1394, 1562, 1708,
					1876, 2044, 2212, 2380, 2548, 2716, 2884, 3052, 3220, 3345
				};
			}
			else if (ifType == IFTypes.Narrow && secondChannel)
			{
				delayTbl = new double[] {
					41, 42, 45, 49, 57, 80, 118, 187,
					222, 257, 291, 325, 360, 387, 394, 394,
					401, 564,
					735, 735, 901, 1072, 1243, 1413, 1413, 1584, 1733,
					1904, 2074, 2245, 2415, 2586, 2756, 2927, 3097, 3268, 3396
				};
			}
			else
			{
				delayTbl = new double[] {
					57, 58, 60, 63, 70, 91, 126, 193,
					227, 261, 295, 329, 363, 390, 397, 397,
					404, 566,
					737, 737, 903, 1073, 1244, 1414, 1414, 1585, 1734,
					1904, 2075, 2245, 2416, 2586, 2757, 2927, 3098, 3268, 3396
				};
			}

			double ret;
			if (index == delayTbl.Length - 1)
			{
				ret = delayTbl[index];  // we've gone too far - use last value
			}
			else if (index == 0)
			{
				ret = delayTbl[index];
			}
			else
			{
				// interpolate
				double delayUpper = delayTbl[index + 1];
				double delayLower = delayTbl[index];
				// Narrow, first channel at 1.5e6: index 6 (1.0 MHz) gives 126 + 0.5 * (193 - 126)
				// = 159.5 samples, then 144.5 after the subtraction, then about 96.3e-6 s.
				ret = (delayTbl[index] + (sampleRate * 1e-6 - freqTbl[index]) * (delayUpper - delayLower) / (freqTbl[index + 1] - freqTbl[index]));
			}

			ret -= 15; //original table has 15 more samples 
			ret /= sampleRate;

			return ret; // convert to time
		}

		#endregion

		#region Protected methods
		protected void SetupReceiverInput(InputModeEnum arg, int index)
		{
			// REAL_IN and every unlisted mode map to INPHASE_QUADRATURE, so only OFF disables a
			// channel.
			ReceiverChannel.DataSelection result = ReceiverChannel.DataSelection.INPHASE_QUADRATURE;
			switch (arg)
			{
				case InputModeEnum.OFF:
					result = ReceiverChannel.DataSelection.OFF;
					break;
				case InputModeEnum.IN_PHASE_IN:
					result = ReceiverChannel.DataSelection.INPHASE_IN;
					break;
				case InputModeEnum.QUADRATURE_IN:
					result = ReceiverChannel.DataSelection.QUADRATURE_IN;
					break;
				case InputModeEnum.REAL_IN:
					result = ReceiverChannel.DataSelection.INPHASE_QUADRATURE;
					break;
				default:
					result = ReceiverChannel.DataSelection.INPHASE_QUADRATURE;
					break;
			}

			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				m_ReceiverApi.ReceiverApi.Channels[index].InputDataSelect = result;
			}

			// m_EnabledChannels is updated even without a receiver, so it must already be sized,
			// which Init does.
			if (result != ReceiverChannel.DataSelection.OFF)
			{
				m_EnabledChannels[index] = true;
			}
			else
			{
				m_EnabledChannels[index] = false;
			}
		}

		protected void SetupReceiverOutput(OutputDataTypeEnum arg, int index)
		{
			// POLAR becomes strength and phase; IQ and every other value give IQ.
			ReceiverChannel.DataTypes result = ReceiverChannel.DataTypes.IQ;
			switch (arg)
			{
				case OutputDataTypeEnum.POLAR:
					result = ReceiverChannel.DataTypes.STRENGTH_PHASE;
					break;
				case OutputDataTypeEnum.I_ONLY:
					result = ReceiverChannel.DataTypes.I;
					break;
				case OutputDataTypeEnum.Q_ONLY:
					result = ReceiverChannel.DataTypes.Q;
					break;
				case OutputDataTypeEnum.IQ:
				default:
					result = ReceiverChannel.DataTypes.IQ;

					break;
			}

			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				m_ReceiverApi.ReceiverApi.Channels[index].OutputDataType = result;
			}
		}

		protected void SetupReceiverAuxiliaryMux(SacqReceiverConfig config)
		{
			// The mux bits of every channel entry are OR-ed together, so two channels can route
			// both front ends to the outputs at once.
			MuxConnections result = 0;

			for(int i = 0; i < config.ReceiverChannelConfigArray.Length; i++)
			{
				switch(config.ReceiverChannelConfigArray[i].AuxiliaryMuxConnection)
				{
					case AuxiliaryMuxConnections.FromFeldA_ToExt0:
						result |= MuxConnections.A2T;
					break;
					case AuxiliaryMuxConnections.FromFeldB_ToExt1:
						result |= MuxConnections.B2T;
					break;
					default:
						result |= MuxConnections.Off;
					break;
				}
			}

			if(m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				m_ReceiverApi.ReceiverApi.AuxiliaryMuxConnections = result;
			}
		}
		/// <summary>
		/// Initializes clocks and ADC (including synthesizers and IF), Memory, Digital CLocks, FPGA and user Bit Registers.
		/// </summary>
		protected void InitHardware()
		{
			// Stops only when the wrapper exists and reports invalid hardware; a missing wrapper
			// still lets clock setup run.
			if (m_ReceiverApi != null && !m_ReceiverApi.ValidHardware)
			{
				return;
			}
						
			if (m_T2ClockDistribution != null)
			{
				// Clock distribution is initialised only once, the first time this runs.
				if (!m_T2ClockDistribution.Initialized)
				{
					m_T2ClockDistribution.Initialize();
				}								
			}

			// Initializes reciever FPGA, memory and user bit registers.
			if (m_Revision >= 1)
			{
				// Revision 1 or more uses the Rev1 clock sequence; both sequences create the
				// receiver API object.
				InitClocksRev1();
			}
			else
			{
				InitClocks();
			}
			
			// Checked after clock setup because InitClocks and InitClocksRev1 create ReceiverApi.
			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x20000000);
				m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0xa);
				// Writing -1 sets every bit, clearing all pending FPGA events before the ADC gain
				// is set.
				m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write(-1);
				m_ReceiverApi.Wait(100);
				m_T2AdcSystem.Dif40Adc2Gain = T2Receiver.sm_T2Adc2Gain_0dB;
			}
		}		

		protected void InitClocks()
		{
			if (ml_AdcDcmReset != null && ml_AdcDcmReset.Bound)
			{
				// Pulses the ADC DCM reset high then low.
				ml_AdcDcmReset.Set(1);
				ml_AdcDcmReset.Set(0);
			}

			if (ml_AdcDcmLocked != null && ml_AdcDcmLocked.Bound)
			{
				// Polls lock up to 2500 times with a Wait between reads; a board that never locks
				// still continues.
				for (int i = 0; i < 2500; i++)
				{
					int locked = 0;
					m_ReceiverApi.Wait(100);
					ml_AdcDcmLocked.Get(ref locked);

					if (locked == 1)
					{
						break;
					}
				}
			}

			// With no memory controller, 1024 MB is assumed.
			uint availMemMbytes = 1024;

			if (m_T2MemoryController != null)
			{
				m_T2MemoryController.SetupMemoryController();
				m_T2MemoryController.InitMemCtrl();

				availMemMbytes = (uint)m_T2MemoryController.AvailableMemoryInMegaBytes;
			}

			if (m_ReceiverApi != null)
			{
				// The memory size must be set before the receiver API object is created from it.
				m_ReceiverApi.MemorySizeMB = availMemMbytes;

				m_ReceiverApi.InstantiateReceiverApi(HardwareType.ST);

				if (m_ReceiverApi.ReceiverApi != null)
				{
					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x6000000);

					m_ReceiverApi.Wait(100);
					if (m_ReceiverApi.PLLLVDSLatch != null && m_ReceiverApi.PLLLVDSLatch.Bound)
					{
						// Loads the PllSettings value before polling the Feldspar PLL lock.
						m_ReceiverApi.PLLLVDSLatch.Set(PllSettings.pllForCmult1);					
					}					

					// As above, each lock poll gives up after 2500 tries without error and setup
					// goes on.
					for (int i = 0; i < 2500; i++)
					{
						int locked = 0;
						m_ReceiverApi.Wait(100);

						if (ml_FeldsparPllLocked != null && ml_FeldsparPllLocked.Bound)
						{
							ml_FeldsparPllLocked.Get(ref locked);
						}

						if (locked == 1)
						{
							break;
						}
					}

					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x2000000);	//25
					m_ReceiverApi.Wait(100);
					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x8000000); //27
					for (int i = 0; i < 2500; i++)
					{
						int locked = 0;
						m_ReceiverApi.Wait(100);
						if (ml_FeldsparCClkLocked != null && ml_FeldsparCClkLocked.Bound)
						{
							ml_FeldsparCClkLocked.Get(ref locked);
						}

						if (locked == 1)
						{
							break;
						}
					}
				}
			}

			
		}

		protected void InitClocksRev1()
		{
			bool valid = true;
            const int maxTries = 5;

			// The reset sequence runs only when clock distribution is initialised and all five
			// reset latches are bound; if not, it is skipped and setup still continues.
			if (m_T2ClockDistribution.Initialized && ml_SysDcmReset != null && ml_SysDcmReset.Bound
				&& ml_MemDcmReset != null && ml_MemDcmReset.Bound 
				&& ml_IDelayCtrlReset != null && ml_IDelayCtrlReset.Bound
				&& ml_Adc1DelayReset != null && ml_Adc1DelayReset.Bound
				&& ml_Adc2DelayReset != null && ml_Adc2DelayReset.Bound)
			{
				// All three resets are asserted together and released one at a time, each as its
				// lock or ready signal is awaited.
				ml_SysDcmReset.Set(1);
				ml_MemDcmReset.Set(1);
				ml_IDelayCtrlReset.Set(1);

				if (valid)
				{
                   
					int locked = 0;
					int tries = 0;
					// The post-increment test lets the body run up to seven times, each after a
					// 200 ms sleep, before giving up.
					do
					{
						System.Threading.Thread.Sleep(200);
						ml_SysDcmReset.Set(0);
						ml_SysDcmLocked.Get(ref locked);
						if (locked != 0)
						{
							break;
						}
					} while (tries++ <= maxTries);

					// An unlocked system DCM marks setup invalid, which skips every later stage,
					// API creation included.
					if (locked == 0)
					{
						valid = false;
					}
				}

               
				if (valid)
				{
					int ready = 0;
					int tries = 0;
					do
					{
						// The IDELAY control uses the same seven tries, with a short Wait in place
						// of a sleep.
						m_ReceiverApi.Wait(1);
						ml_IDelayCtrlReset.Set(0);
						ml_IDelayCtrlReady.Get(ref ready);
						if (ready != 0)
						{
							break;
						}
					} while (tries++ <= maxTries);

					if (ready == 0)
					{
						valid = false;
					}
				}

				if (valid)
				{
					int locked = 0;
					int tries = 0;
					do
					{
						System.Threading.Thread.Sleep(200);
						ml_MemDcmReset.Set(0);
						ml_MemDcmLocked.Get(ref locked);
						if (locked != 0)
						{
							break;
						}
					} while ( tries++ <= maxTries);

					if (locked == 0)
					{
						valid = false;
					}
				}

				if (valid)
				{
					//only enable these resets when the other clocks are stable.
					ml_Adc1DelayReset.Set(1);
					ml_Adc2DelayReset.Set(1);
				}
			}

			// Memory, clock rates and the receiver API are set up only if every lock stage
			// succeeded.
			if (valid)
			{
				uint availMemMbytes = 1024;

				if (m_T2MemoryController != null)
				{
					m_T2MemoryController.SetupMemoryController();
					m_T2MemoryController.InitMemCtrl();

					availMemMbytes = (uint)m_T2MemoryController.AvailableMemoryInMegaBytes;
				}
												
				m_ReceiverApi.MemorySizeMB = availMemMbytes;

				// Rev1 clock rates handed to the wrapper: ADC 5e7, and the sandbox, Feldspar and
				// memory clocks 2e8.
				m_ReceiverApi.AdcClockRate = sm_T2AdcClockRateNarrowBand / 2.0;
				m_ReceiverApi.FpgaSandboxClockRate = T2Receiver.sm_T2AdcClockRateWideBandRev1;
				m_ReceiverApi.FeldsparClockRate = sm_T2AdcClockRateWideBandRev1;
				m_ReceiverApi.MemoryClockRate = sm_T2AdcClockRateWideBandRev1;

				m_ReceiverApi.InstantiateReceiverApi(HardwareType.ST);

				if (m_ReceiverApi.ReceiverApi != null)
				{
					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x6000000);
					m_ReceiverApi.Wait(100);

					if (ml_FeldsparPllLvds != null && ml_FeldsparPllLvds.Bound)
					{						
						ml_FeldsparPllLvds.Set(57766);
					}

					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x2000000);	//25
					m_ReceiverApi.Wait(100);
					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x8000000); //27
                    
					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x20000000);
					m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0xa);
					m_ReceiverApi.ReceiverApi.RxFpga.EventClear.Write(-1);
					m_ReceiverApi.Wait(100);
					
					
					// Pulses the receiver DCM phase reset with 200 ms held high.
					if (ml_ReceiverDcmPhaseReset != null && ml_ReceiverDcmPhaseReset.Bound)
					{

						ml_ReceiverDcmPhaseReset.Set(1);
						System.Threading.Thread.Sleep(200);
						ml_ReceiverDcmPhaseReset.Set(0);
					}

				}
			}
		}

		protected void SetCurrentConfig(SacqReceiverConfig arg)
		{
			m_Config = arg;
		}

		/// <summary>
		/// Limits the sample rate to the maximum for the IF type.
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		protected double LimitSampleRate(double arg, bool adcDirect, IFTypes ifType)
		{
			double result = arg; // Note: legal values are impacted by wideband IF frequency

			// Values above the IF type's maximum are clamped, and adcDirect forces the maximum;
			// e.g. 2e8 on narrow IF gives 1e8.
			double maxSampleRate =  (ifType == IFTypes.Wide) ? MaxSampleRateWideBand : MaxSampleRateNarrowBand ;
			
			if (arg > maxSampleRate || adcDirect)
			{
				result = maxSampleRate;
			}
			return result;
		}

		protected int LimitAcquiredPoints(SacqReceiverConfig config, int channel)
		{
			// With 32-bit packing an odd block size is rounded up, so 1001 becomes 1002; a block
			// size of 0 becomes 2.
			int result = config.ReceiverChannelConfigArray[channel].BlockSize;
			if (BitPacking32Bits(config, channel))
			{				
				if ((result & 1) != 0) // packing into 32-bit words is 2 per sample 
				{
					result += 1;
				}
			}

			if (result == 0)
			{
				result = 2;
			}
			return (result);
		}

		protected bool CheckADCOverloadBits()
		{
			bool adcOverRangeDetected = false;

			if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
			{
				m_ReceiverApi.ReceiverApi.RxFpga.Event.Read();

				adcOverRangeDetected = (m_ReceiverApi.ReceiverApi.RxFpga.Event.AdcIOverRange == 1)
					|| (m_ReceiverApi.ReceiverApi.RxFpga.Event.AdcQOverRange == 1);
			}

			return adcOverRangeDetected;
		}

		protected void SetupReceiverTriggerForList(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
		{
			m_ListSeqTrig.SetupReceiverTrigger(trigConfig, chanIdx, abortHandler);
		}

		protected void SetTriggerOut(Receiver receiver, SacqListSeqAcqConfig acquisition)
		{
			// Output 0 is cleared first, then given the one source Trigger1Output selects; OFF and
			// RUN0_1 both pick Run1.
			ReceiverTriggerRegister trigOut1 = null;
			trigOut1 = receiver.TriggerOutput[0];
			trigOut1.Mask = 0;
			trigOut1.Level = false;
			trigOut1.Stretch = 0;
			trigOut1.Invert = false;
			if ((acquisition.Trigger1Output == TriggerOutType.OFF) || (acquisition.Trigger1Output == TriggerOutType.RUN0_1))
			{
				trigOut1.MaskField.Run1 = 1;
				trigOut1.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.TRIG1)
			{
				trigOut1.MaskField.Trig1 = 1;
				trigOut1.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.IDLE1)
			{
				trigOut1.MaskField.Idle1 = 1;
				trigOut1.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.RUN0)
			{
				trigOut1.MaskField.Run0 = 1;
				trigOut1.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.TRIG0)
			{
				trigOut1.MaskField.Trig0 = 1;
				trigOut1.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.IDLE0)
			{
				trigOut1.MaskField.Idle0 = 1;
				trigOut1.Level = true;
			}
			else if (acquisition.Trigger1Output == TriggerOutType.SYNC0)
			{
				trigOut1.MaskField.SyncTrig = 1;
				// SYNC0 uses a stretched sync pulse and leaves Level false, unlike the level
				// sources above.
				trigOut1.Stretch = 30;
			}

			// Output 1 is always Run1 as a level.
			trigOut1 = m_ReceiverApi.ReceiverApi.TriggerOutput[1];
			trigOut1.Mask = 0;
			trigOut1.MaskField.Run1 = 1;
			trigOut1.Level = true;

			// Output 2 carries the stretched sync trigger only when InternalTriggerOutput is set,
			// and is otherwise masked off.
			trigOut1 = m_ReceiverApi.ReceiverApi.TriggerOutput[2];
			trigOut1.Mask = 0;
			if (acquisition.InternalTriggerOutput)
			{
				trigOut1.MaskField.SyncTrig = 1;
				trigOut1.Stretch = 30;
			}
			trigOut1.Level = false;
		}

		protected virtual void SetupPowerChannel(ReceiverChannel powerChannel, SacqListSeqPowerAccConfig power)
		{
			powerChannel.BlockSize = power.PwrAccBlockSize;
			// The block count is samples over block size, so 4096 samples in 1024-sample blocks
			// give 4.
			powerChannel.BlocksPerCapture = (power.PwrAccSamples / powerChannel.BlockSize);
			powerChannel.SampleRate = power.SampleRate;

			// A USER filter supplies its delay; any other shape uses half its tap count.
			double tapDelay =
				power.ChannelFilterShape == ChannelFilterShapeEnum.USER ? power.ChannelFilterDelay : power.ChannelFilterTapCount / 2;

			m_ReceiverApi.ChannelFilters(0).SetChannelSettings(
				power.ChannelFilterAlpha,
				power.ChannelFilterBandwidth,
				power.ChannelFilterShape,
				power.ChannelFilterTapCount,
				Filter.FilterModes.MANUAL,
				tapDelay,
				power.ChannelFilterTaps);

			m_ReceiverApi.ApplyChannelFilter(0);
		}

		protected void SetupPowerAcc(Receiver receiver, SacqListSeqAcqConfig acquisition, SacqListSeqAcqResult acqResult, ref int previousAdcOffset, int acqIndex)
		{
			ReceiverChannel chan0 = receiver.Channels[0];
			// Starts at 1 because the caller programs accumulation 0; each later gate waits for
			// the previous one, reprograms chan0, checks the spacing and restarts.
			for (int i = 1; i < acquisition.PowerAccumulations.Length; i++)
			{
				SacqListSeqPowerAccConfig powerCfg = acquisition.PowerAccumulations[i];

				// Holdoff is measured from the previous gate's offset; a 100e-6 s delay at 5e7
				// gives 5000, and with a previous offset of -250 the holdoff is 5250.
				int adc_offset = (int)(powerCfg.PwrAccDelay * chan0.InputSampleRate);
				chan0.TriggerHoldoff = (uint)(adc_offset - previousAdcOffset);

				// The previous gate must finish before chan0 is reprogrammed.
				receiver.WaitForEvent((ReceiverEvents)0x100000);

				chan0.TriggerDelay = 0;
				receiver.Apply();

				SetupPowerChannel(chan0, powerCfg);

				receiver.Channels[1].ScalingFactorOn = false;
				chan0.ScalingFactorOn = false;

				// Only index 0 is created by the caller, so PwrAccResults[i] for later gates must
				// already exist.
				acqResult.PwrAccResults[i].ScaleFactor =
					chan0.AccumulationScaleFactor;

				receiver.Apply();

				// Minimum recovery is twice six plus the transit samples at this gate's rate: a
				// transit of 44 gives 50, so 100e-6 s at 1e6.
				int deltaDelay = (int)(6 + Receiver.EstimateTransitDelay( receiver, 0, 0 ) );
				double minRecovery = ((double)deltaDelay) * 2.0 / powerCfg.SampleRate;

				acqResult.PwrAccResults[i - 1].MinRecovery = minRecovery;

				SacqListSeqPowerAccConfig prevPowerCfg = acquisition.PowerAccumulations[i - 1];

				double minDelay = prevPowerCfg.PwrAccDelay
					+ prevPowerCfg.PwrAccTime
					+ minRecovery;

				// Each gate must start no earlier than the previous gate's delay plus its time
				// plus the minimum recovery.
				CheckPowerAccDelay(powerCfg.PwrAccDelay, minDelay, acqIndex, i);

				receiver.Start();
				receiver.WaitForEvent((ReceiverEvents)0x400000);

				// This offset becomes the reference for the next gate's holdoff and is handed back
				// to the caller by ref.
				previousAdcOffset = adc_offset;
			}
		}



		/// <summary>
		/// Works out the shortest recovery the previous acquisition needed before this one and
		/// compares it with the configured recovery. It returns true to ask for a retry with 128
		/// taps, throws when no retry applies, and returns false otherwise. The caller passes
		/// chan0's rate as powerChannelSampleRate.
		/// </summary>
		protected bool CheckRecoveryTime(Receiver receiver, SacqListSeqAcqConfig acquisition, SacqListSeqAcqConfig prevAcquisition,
			double arg_transitDelay0, double arg_transitDelay1, double arg_prevTransitDelay0, double arg_prevTransitDelay1,
			double powerChannelSampleRate, double iqChannelSampleRate, double prevPowerSampleRate, int prevFeldsparTapCount,
			int acqIndex, double dTriggerHoldoff)
		{
			double tDelayCh0 = arg_transitDelay0;
			double tDelayCh1 = arg_transitDelay1 * sm_TransitTimeScaling;

			double prevTDelayCh0 = arg_prevTransitDelay0;
			double prevtDelayCh1 = arg_prevTransitDelay1 * sm_TransitTimeScaling;

			double dAcqRecovTail = dTriggerHoldoff - prevAcquisition.AcquisitionRecovery;

			// Holdoff is turned into ADC clocks; e.g. 1.11e-3 s at 5e7 times one sample per clock
			// gives 55500, and a value that does not fit in a uint throws.
			dTriggerHoldoff = dTriggerHoldoff * receiver.Channels[1].InputSampleRate * m_ReceiverApi.AdcSamplesPerClock;
			const uint maxTriggerHoldoff = uint.MaxValue;

			if (dTriggerHoldoff >= maxTriggerHoldoff)
			{
				double maxOffsetTime = maxTriggerHoldoff / (receiver.Channels[1].InputSampleRate * m_ReceiverApi.AdcSamplesPerClock) - dAcqRecovTail;

				throw new Exception(string.Format("The recovery time at acquisition #{0} is larger than the maximum acquisition recovery time {1}",
					acqIndex.ToString(), maxOffsetTime.ToString()));
			}

			bool reTuneFEA = false;

			// Channel 1 delays, already scaled by 1.5, are turned into seconds at the current and
			// previous acquisition rates.
			double tDelayCh1_end = tDelayCh1 / acquisition.SampleRate;
			double prevtDelayCh1_end = prevtDelayCh1 / prevAcquisition.SampleRate;

			double minimumWaitTime = prevtDelayCh1_end;
			double dMinimumStartupTime = tDelayCh1_end;
			double dCurrentTime = dMinimumStartupTime;

			// With power accumulations, start-up also covers the power channel delay, and the wait
			// covers the previous power delay minus the time left after its last gate.
			if (acquisition.NumPowerAccumulations > 0)
			{
				double recovThdhPwr = tDelayCh0 / powerChannelSampleRate;

				double prevThdhPwr = 0;
				double prevMinTime = 0;
				if (prevAcquisition.NumPowerAccumulations > 0)
				{
					prevThdhPwr = prevTDelayCh0 / prevPowerSampleRate;
					//calculate last power accumulation scale avail time
					SacqListSeqPowerAccConfig lastPwrAcc = prevAcquisition.PowerAccumulations[prevAcquisition.NumPowerAccumulations - 1];
					double prevTimeConsumed = (lastPwrAcc.PwrAccDelay + lastPwrAcc.PwrAccTime);
					prevMinTime = prevAcquisition.AcquisitionTime - prevTimeConsumed;
				}

				// and recovery is also based on power accumulation scale avail time
				minimumWaitTime = Math.Max(prevtDelayCh1_end, prevThdhPwr - prevMinTime);

				dMinimumStartupTime = Math.Max(dMinimumStartupTime, recovThdhPwr);
			}

			dCurrentTime = dMinimumStartupTime + minimumWaitTime;

			// A previous automatching trigger adds its channel 1 delay once more; a previous
			// accumulation trigger adds its power channel delay.
			if (prevAcquisition.TriggerConfig.TriggerType == TriggerSource.FeAutoMatching)
			{
				// Automatching on 2nd trigger channel reduces the actual time available
				dCurrentTime += prevtDelayCh1_end;
			}
			else if (prevAcquisition.TriggerConfig.TriggerType == TriggerSource.Accumulation)
			{
				//Automatch FEA in Power accumulation reduce power tigger time
				dCurrentTime += prevTDelayCh0 / prevPowerSampleRate;
			}

			// A front-end change, a first power accumulation, or the IF bandwidth crossing 2e7 in
			// either direction adds 245.76e-6 s per 1024 taps; at 128 taps that is 30.72e-6 s.
			if ((acquisition.SameAsPrevFrontEnd == false)					
				// check for power gate or the 2nd IF channel stuff after this point since the power acc may be skipped
				|| ((prevAcquisition.NumPowerAccumulations == 0) && (acquisition.NumPowerAccumulations > 0))
				|| ((prevAcquisition.IFBW <= 2e7) && (acquisition.IFBW > 2e7))
				|| ((prevAcquisition.IFBW > 2e7) && (acquisition.IFBW <= 2e7)))
			{
				dCurrentTime += 245.76e-6 * Receiver.FeldsparTapCount / 1024.0;
			}

			SacqListSeqPowerAccConfig currentPowerChannel = null;
			SacqListSeqPowerAccConfig prevPowerChannel = null;

			if (prevAcquisition.NumPowerAccumulations > 0)
			{
				prevPowerChannel = prevAcquisition.PowerAccumulations[
						prevAcquisition.NumPowerAccumulations - 1];
			}

			if (acquisition.NumPowerAccumulations > 0)
			{
				currentPowerChannel = acquisition.PowerAccumulations[0];
			}

			bool powerFilterRetuned = false;
			// A power filter that differs from the previous last gate's, or that has no previous
			// gate, adds 15.36e-6 s per 256 taps, e.g. 61.44e-6 s for 1024.
			if (currentPowerChannel != null && currentPowerChannel.ChannelFilterShape != ChannelFilterShapeEnum.OFF)
			{
				// the current or previous power filter is/was turned off, we need to retune always
				if (prevPowerChannel == null || !PowerChannelFilterEquals(prevPowerChannel, currentPowerChannel))
				{
					dCurrentTime += 15.36e-6 * currentPowerChannel.ChannelFilterTapCount / 256.0;
					powerFilterRetuned = true;
				}
			}

			// The IQ filter retune is counted only when no power filter retune was counted.
			if (!powerFilterRetuned)
			{
				// no power filter concern, turn on iq filter tune
				if (!IQChannelFilterEquals(prevAcquisition, acquisition))
				{
					dCurrentTime += 15.36e-6 * acquisition.ChannelFilterTapCount / 256.0;
				}
			}

			const double fpgaGuardTime = 5e-6;
			// A fixed 5e-6 s guard plus two samples at each rate; 1e6 and 2e6 add 2e-6 s and 1e-6
			// s.
			dCurrentTime += fpgaGuardTime + (2.0 / prevAcquisition.SampleRate) + (2.0 / acquisition.SampleRate);

			double lnoEnableWaitTime = 0;
			if (m_Synthesizer != null)
			{
				lnoEnableWaitTime = m_Synthesizer.ExtraGateRecoveryTime;
			}

			if (acquisition.CenterFrequency != prevAcquisition.CenterFrequency)
			{
				// A centre-frequency change needs at least the nominal 500e-6 s LO settling time.
				dCurrentTime = Math.Max(dCurrentTime, sm_NominalLOSettingTime);
			}

			// We should be fail safe by now, but analysis above are base of measurement can not caver all the cases. We
			// will retry if this error happens.
			if (prevAcquisition.AcquisitionRecovery < dCurrentTime
				|| prevAcquisition.AcquisitionRecovery < lnoEnableWaitTime)
			{
				string message;
				// The message reports whichever limit was missed, the computed time first and then
				// the synthesizer's gate recovery.
				if (prevAcquisition.AcquisitionRecovery < dCurrentTime)
				{
					message = string.Format("The recovery time at acquisition #{0} is less than the minimum acquisition recovery time {1} with TapCount {2}",
					acqIndex.ToString(), dCurrentTime.ToString(), Receiver.FeldsparTapCount.ToString());
				}
				else
				{
					message = string.Format("The recovery time at acquisition #{0} is less than the minimum acquisition recovery time {1} with TapCount {2}",
					acqIndex.ToString(), lnoEnableWaitTime.ToString(), Receiver.FeldsparTapCount.ToString());
				}

				if (m_CheckRecoveryTimeWithException)
				{
					// A retry is allowed only from 1024 taps, for a burst with power
					// accumulations. The retry already runs at 128, so a second miss throws.
					if (Receiver.FeldsparTapCount == 1024 &&
						acquisition.NumPowerAccumulations > 0 &&
						acquisition.CaptureType == CaptureType.Burst)
					{
						Receiver.FeldsparTapCount = 128;
						reTuneFEA = true;
					}
					else
					{
						throw new Exception(message);
					}
				}
			}
			return reTuneFEA;
		}

		protected void CheckPowerAccDelay(double requestedDelay, double minDelay, int acqIndex, int powerIndex)
		{
			// A 1e-9 s tolerance keeps floating-point rounding from rejecting a delay equal to the
			// minimum.
			if (requestedDelay < minDelay - 1e-9)
			{
				StringBuilder message = new StringBuilder();
				message.Append(string.Format("At Acquisition {0}, ", (acqIndex + 1).ToString()));
				message.AppendFormat("the Power accumulation delay time ({0:e}s) at #{1} is less than the minimum delay time {2:e}s",
					requestedDelay,
					(powerIndex + 1).ToString(),
					minDelay);
				throw new Exception(message.ToString());
			}
		}

		/// <summary>
		/// Equal shapes compare as equal when OFF. Otherwise tap counts must match; USER shapes
		/// then compare delay and the first TapCount taps, and other shapes compare alpha and
		/// bandwidth.
		/// </summary>
		protected virtual bool PowerChannelFilterEquals(SacqListSeqPowerAccConfig pwrConfig1, SacqListSeqPowerAccConfig pwrConfig2)
		{
			if (pwrConfig1.ChannelFilterShape != pwrConfig2.ChannelFilterShape)
			{
				return false;
			}
			else if (pwrConfig1.ChannelFilterShape == ChannelFilterShapeEnum.OFF)
			{
				return true;
			}
			else if (pwrConfig1.ChannelFilterTapCount != pwrConfig2.ChannelFilterTapCount)
			{
				return false;
			}
			else if (pwrConfig1.ChannelFilterShape == ChannelFilterShapeEnum.USER)
			{
				if (pwrConfig1.ChannelFilterDelay != pwrConfig2.ChannelFilterDelay)
				{
					return false;
				}

				for (int i = 0; i < pwrConfig1.ChannelFilterTapCount; i++)
				{
					if (pwrConfig1.ChannelFilterTaps[i] != pwrConfig2.ChannelFilterTaps[i])
					{
						return false;
					}
				}
				return true;
			}
			return (pwrConfig1.ChannelFilterAlpha == pwrConfig2.ChannelFilterAlpha) &&
				   (pwrConfig1.ChannelFilterBandwidth == pwrConfig2.ChannelFilterBandwidth);
		}

		/// <summary>
		/// Same rules as PowerChannelFilterEquals, applied to the IQ filter fields of two
		/// acquisitions.
		/// </summary>
		protected bool IQChannelFilterEquals(SacqListSeqAcqConfig iqConfig1, SacqListSeqAcqConfig iqConfig2)
		{
			if (iqConfig1.ChannelFilterShape != iqConfig2.ChannelFilterShape)
			{
				return false;
			}
			else if (iqConfig1.ChannelFilterShape == ChannelFilterShapeEnum.OFF)
			{
				return true;
			}
			else if (iqConfig1.ChannelFilterTapCount != iqConfig2.ChannelFilterTapCount)
			{
				return false;
			}
			else if (iqConfig1.ChannelFilterShape == ChannelFilterShapeEnum.USER)
			{
				if (iqConfig1.ChannelFilterDelay != iqConfig2.ChannelFilterDelay)
				{
					return false;
				}

				for (int i = 0; i < iqConfig1.ChannelFilterTapCount; i++)
				{
					if (iqConfig1.ChannelFilterTaps[i] != iqConfig2.ChannelFilterTaps[i])
					{
						return false;
					}
				}
				return true;
			}
			return (iqConfig1.ChannelFilterAlpha == iqConfig2.ChannelFilterAlpha) &&
				   (iqConfig1.ChannelFilterBandwidth == iqConfig2.ChannelFilterBandwidth);
		}

		/// <summary>
		/// Chooses 1024 or 128 Feldspar taps for one acquisition from table-estimated transit
		/// delays. 128 is chosen when this recovery is too short for the next acquisition, or the
		/// previous recovery is too short for this one.
		/// </summary>
		protected void CalcFeldsparTapCount(Receiver receiver, SacqListSeqConfig listConfig, int acqIndex, int numAcquisitions)
		{
			if (m_Force1024)
			{
				Receiver.FeldsparTapCount = 1024;
				return;
			}

			SacqListSeqAcqConfig curAcq = listConfig.Acquisitions[acqIndex];
			SacqListSeqAcqConfig prevAcq = null;

			if (acqIndex == 0)
			{
				// The first acquisition always starts at 1024; a single-acquisition list returns
				// right after this.
				Receiver.FeldsparTapCount = 1024;
			}
			else
			{
				prevAcq = listConfig.Acquisitions[acqIndex - 1];
			}

			if (numAcquisitions == 1 || listConfig.Acquisitions.Length == 1)
			{
				return;
			}

			double nextCheckTime = 0;

			// guard tune
			if (acqIndex < (numAcquisitions - 1))
			{
				SacqListSeqAcqConfig nextAcq = listConfig.Acquisitions[acqIndex + 1];

				// The next acquisition needs its transit delay, plus 245e-6 s for a front-end
				// change, plus the larger of its IQ and first power delays.
				nextCheckTime = EstimateTransitDelayFromTable(
					nextAcq.SampleRate,
					(nextAcq.PowerAccumulations.Length != 0),
					listConfig.IFType);

				if (nextAcq.SameAsPrevFrontEnd == false)
				{
					nextCheckTime += 245e-6;
				}

				if (nextAcq.PowerAccumulations.Length != 0)
				{
					SacqListSeqPowerAccConfig firstPwr = nextAcq.PowerAccumulations[0];
					double iqDelayTime = EstimateTransitDelayFromTable(
						nextAcq.SampleRate,
						nextAcq.PowerAccumulations.Length != 0,
						listConfig.IFType);

					double pwrDelayTime = EstimateTransitDelayFromTable(
						firstPwr.SampleRate,
						nextAcq.PowerAccumulations.Length != 0,
						listConfig.IFType);

					nextCheckTime += Math.Max(iqDelayTime, pwrDelayTime);
				}
			}


			double prevCheckTime = 0;

			// guard tune
			if (acqIndex > 0)
			{
				// The current acquisition needs twice its transit delay, plus 245e-6 s for a
				// front-end change, from the previous recovery.
				prevCheckTime = 2 * EstimateTransitDelayFromTable(
					curAcq.SampleRate,
					(curAcq.PowerAccumulations.Length != 0),
					listConfig.IFType);

				if (acqIndex > 0 && (curAcq.SameAsPrevFrontEnd == false))
				{
					prevCheckTime += 245e-6;
				}
			}

			if ((curAcq.AcquisitionRecovery < nextCheckTime) && (acqIndex < numAcquisitions - 1))
			{
				Receiver.FeldsparTapCount = 128;
				return;
			}
			else if ((acqIndex > 0) && (m_PrevFeldsparTapCount == 128) && prevAcq.AcquisitionRecovery < prevCheckTime)
			{
				Receiver.FeldsparTapCount = 128;
				return;
			}
			else if ((acqIndex > 0) && (prevAcq.AcquisitionRecovery < prevCheckTime))
			{
				// this case will only happen when the FEG on anti-alias filters are off but not
				// in the anti-alias filtering skip criteria
				Receiver.FeldsparTapCount = 128;
				return;
			}

			Receiver.FeldsparTapCount = 1024;
		}

		#endregion

		#region helper struct
		/// <summary>
		/// Values for the PLL LVDS latch; InitClocks writes pllForCmult1.
		/// </summary>
		protected class PllSettings
		{
			public const int pllForCmult0 = 50214;
			public const int pllForCmult1 = 49766;
			public const int pllForCmult2 = 57766;
			public const int pllForCmult3 = 57766;
		}
		#endregion
	}
}
