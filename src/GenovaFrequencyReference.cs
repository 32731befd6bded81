/*
 * Drives a frequency-reference board through hardware latches. Each cached property setter writes
 * its latch only when the value changes or when m_sync forces a resync, and Init uses that to push
 * every setting once. Timebase changes go through SetTimebaseState: it masks SRQ, reroutes the RF
 * path and bias power, has ProgramDividerAndPresto choose the divider and FracN setup, then clears
 * and re-enables interrupts and reports the new source. UpdateExternalReferenceState re-evaluates
 * the source and recomputes PLL gain from tables that cal-file change events fill in. Bind must
 * run before any latch is used, because it binds the latches and hooks the SRQ handler that feeds
 * HandleSRQ. ReadCalFile and WriteCalFile move calibration records between cal files and
 * checksummed EEPROM latches.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.Numerics;
using System.Threading;
using Agilent.SAPhysics;
using Agilent.SAPhysics.Interfaces;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	/// An abstract root class for genova timebase reference
	/// hardware layer (LogicalHardware)
	/// </summary>
	public abstract class GenovaFrequencyReference : LogicalMeasHW
	{
		public enum CounterClockSource
		{
			Default							= 0,  // System100MHzRefClock
			System100MHzRefClock			= 1,
			Internal10MHzTimebase			= 2,
			ExternalReference				= 3,
			PhaseDet4800MHzOutput			= 4,
		}
		public enum CounterGateClockSource
		{
			Default							= 0,  // System100MHzRefClock
			System100MHzRefClock			= 1,
			Internal10MHzTimebase			= 2,
			ExternalRFReference				= 3,
			PhaseDet4800MHzOutput			= 4,
			ExternalPPSReference			= 5,
		}
		public enum CounterGateLength
		{
			Div100000						= 0,
			Div1000000						= 1,
			Div10000000						= 2,
			Div100000000					= 3,
		}
		/// <summary>
		/// Kept through CurrentReference. When auto-detecting, UpdateExternalReferenceState turns
		/// ExternalRF into ExternalReference only while ExternalFrequencyValid is set. It turns
		/// ExternalPPS into ExternalPulseReference and anything else into InternalReference.
		/// </summary>
		protected enum DetectedRefSource
		{
			None							= 0,
			ExternalRF						= 1,
			ExternalPPS						= 2
		}
		public enum Ref100MHZTuneSource
		{
			InternalPLL						= 0,
			StaticTune						= 1,
		}
		/// <summary>
		/// TimebaseSelection never stores AutoSenseExternalReference in m_TimebaseSource. It only
		/// sets m_AutoDetect, so the stored source stays one of the other three.
		/// </summary>
		public enum TimebaseSource
		{
			InternalReference				= 0,
			ExternalReference				= 1,
			AutoSenseExternalReference		= 2,
			ExternalPulseReference			= 3,
		}
		public enum Vcxo100MHzPLLMode
		{
			NarrowLoopBW					= 0,
			WideLoopBW						= 1,
			ManualTuning					= 2,
			XWideLoopBW						= 3,
		}
		/// <summary>
		/// Members share values because the first group are row indices inside one cal file and the
		/// last four are file numbers. WriteCalFile and ReadCalFile dispatch on those file numbers.
		/// Each Read/Write method switches on the row index, and case 0 is the DateTime row in
		/// every file.
		/// </summary>
		private enum EepromCalDataEnum
		{
		  Timebase10MHzFreqDACIndex			= 1,
		  RefLOCenteringPotIndex			= 1,
		  LOMultALCLevelPotIndex			= 2,
		  LODROALCLevelPotIndex				= 3,
		  RefCWALCLevelPotIndex				= 4,
		  LoPhaseDetSenseIndex				= 1,
		  TimebaseFreqFileNum				= 600,
		  FaultDetectiveFileNum				= 610,
		  LoPhaseDetSenseFileNum			= 611,
		  PotsAdjustFileNum					= 612
		}

		/// <summary>
		/// Bit 0 of the enable latches is the SRQ master enable. For that reason the interrupt mask
		/// and clear paths strip bit 0 with 0xfffffffe before using a value as an event mask.
		/// </summary>
		protected static class StatusBitsEnable
		{
			public const uint SRQEnable = 1;
		}

		/// <summary>
		/// Interrupt enable/clear bits of the reference board; each is the status bit of the event
		/// it arms. The RF/PPS names tell that event. The lock and frequency-valid names tell the
		/// state in which they are armed, so their bit is the opposite edge: VCXOLockedIntEnable
		/// (armed while locked) is the unlock bit 0x1000.
		/// </summary>
		public enum InterruptEnums : uint
		{
			ExternalRFReferenceDetectedIntEnable			= 0x00000002,
			ExternalRFReferenceNoLongerDetectedIntEnable	= 0x00000004,
			ExternalPPSReferenceDetectedEnable				= 0x00000008,
			ExternalPPSReferenceNoLongerDetectedIntEnable	= 0x00000010,
			VCXOLockOKIntEnable								= 0x00000800,
			VCXOLockedIntEnable								= 0x00001000,
			SecondLOLockOKIntEnable							= 0x00020000,
			SecondLOUnlockedIntEnable						= 0x00040000,
			ExternalFreqRefNotValidEnable					= 0x08000000,
			ExternalFreqRefValidEnable						= 0x10000000,
			InternalREFTimebaseDACUpdated					= 0x80000000
		}

		/// <summary>
		/// Values written to TimebaseRfPathLatch by SetTimebaseState: the first for internal and
		/// pulse routing, the second for external routing.
		/// </summary>
		public const int						InternalReferenceLatchValue				= 0;
		public const int						ExternalReferenceLatchValue				= 2;
		/// <summary>
		/// Values for Ref100MHZTuneSelLatch, chosen by the Ref100MHZTuneSelect setter.
		/// </summary>
		public const int						Internal100MHZPllLatchValue				= 0;
		public const int						Static100MHZLatchValue					= 1;
		/// <summary>
		/// Selections written to DiagMuxLatch before ReadDiagADC samples channel 0. Each selection
		/// has its own scaling constant below.
		/// </summary>
		public const int						DiagMux100MHZTuneVoltageLatchValue		= 3;
		public const int						DiagMux300MHZALCDetVoltageLatchValue	= 5;
		public const int						DiagMux300MHZALCDriveVoltageLatchValue	= 6;
		/// <summary>
		/// ReadDiagADC returns count × this × the per-channel scaling. For example, a count of 2048
		/// on the 100 MHz tune channel gives 2048 × 0.00122073 × 6.0 ≈ 15.0 V.
		/// </summary>
		public const double						DiagADCCountToVoltScaling				= 0.00122073;
		public const double						DiagMux300MHZALCDetScaling				= 0.3597;
		public const double						DiagMux300MHZALCDriveScaling			= 3.15;
		public const double						DiagMux100MHZTuneVoltageScaling			= 6.0;
		public const double						ExternalReferenceSwitchingSettlingTime	= 0.300;  // nominally 20ms per spec, compromise to 300ms
		/// <summary>
		/// Half-width of the window used for the external count limits. At 10 MHz it gives
		/// 1e14/(1e7 × 0.99999468) ≈ 10000053.2 and 1e14/(1e7 × 1.00000532) ≈ 9999946.8.
		/// </summary>
		public const double						ExternalReferenceAutoDetectWindowInPPM	= 5.32;
		//nominal pot values
		public const int						LO100MHZCENTERPOTVALUE					= 1;
		public const int						ALC300MHZPOTVALUE						= 2;

		protected const int						DiagMuxSyncAlignPhaseDetectorMuxValue	= 2;
		/// <summary>
		/// Used both as the FracN reference for the internal timebase and as the 5 MHz ceiling in
		/// FindFreqDividerNumber.
		/// </summary>
		private const double					InitialRefFreq							= 5.000000e6;
		private const double					InitialStartFreq						= 1.000000e8;	// arbitrary, just to be in the 100M range
		/// <summary>
		/// Byte layout of the EEPROM records: DateTime sits at bytes 2–9, the 16-bit value at bytes
		/// 10–11, and the four pot bytes at 10–13. The pot record is 14 bytes in memory, while the
		/// latch record length given to the base class is 10.
		/// </summary>
		private const int
			FREQDACBYTELEN							= 12,
			FREQDACINDEX							= 10,
			LOPHASEDETSENSEBYTELEN					= 12,
			LOPHASEDETSENSEINDEX					= 10,
			POTSDATABYTELEN							= 14,
			POTSEEPROMBYTELEN						= 10,
			REFLOCENTERINGINDEX						= 10,
			LOMULTALCLEVELINDEX						= 11,
			LODROALCLEVELINDEX						= 12,
			REFCWALCLEVELINDEX						= 13;

		public Latch InterruptsStatusLatch;				// 0x1800
		public Latch SRQ_StatusLatch;					// 0x1c00
		public Latch InterruptsEnableLatch;				// 0x1801
		public Latch SRQ_EnableLatch;					// 0x1c01
		public Latch InterruptsClearLatch;				// 0x1802
		public Latch RealTimeStatusLatch;				// 0x5200
		public Latch TimebaseRfPathLatch;				// 0xa200
		public Latch ReferenceAuxOutALatch;				// 0xa201
		public Latch ReferenceAuxOutBLatch;				// 0xa202
		public Latch DiagADCChan0Latch;					// 0xa203
		public Latch DiagADCChan1Latch;					// 0xa204
		public Latch DiagADCChan2Latch;					// 0xa205
		public Latch DiagADCChan3Latch;					// 0xa206
		public Latch DiagADCChan7Latch;					// 0xa208
		public Latch DiagMuxLatch;						// 0xa215
		public Latch Ref100MHZTuneSelLatch;				// 0xa220
		public Latch Ref10MHZTuneDacLatch;				// 0xa221
		/// <summary>
		/// Optional latch. Init reads it only when it is present and bound, and forwards the value
		/// to the status reporter.
		/// </summary>
		public Latch Ref10MHZTuneDacShadowLatch;		// 0x1c80
		public Latch Ref100MHZTuneDacLatch;				// 0xa222
		public Latch RefDividerLatch;					// 0xa223
		public Latch Ref300MHZAuxOutAAmpLatch;			// 0xa224
		public Latch Ref300MHZAuxOutASwLatch;			// 0xa225
		public Latch Ref300MHZOutAmpLatch;				// 0xa226
		public Latch Ref300MHZOutSwLatch;				// 0xa227
		public Latch Ref100MHZAuxOutALatch;				// 0xa228
		public Latch Ref100MHZPllGainLatch;				// 0xa230
		public Latch Ref100MHZPLLGainRangeLatch;		// 0xa231
		public Latch ReferenceLOBiasPwrLatch;			// 0xa500
		public Latch Ref100MHZSynOutAmpPwrLatch;		// 0xa501
		public Latch Ref100MHZVCXOTankDac;				// 0x7500
		public EepromLatch Ref100MHZVCXOTankEeprom;		// 0x8a80
		public Latch Ref300MHZALCDac;					// 0xa701
		public EepromLatch Ref300MHZALCEeprom;			// 0x8880
		public Latch RefExtCountLowLimit;				// 0xa702
		public Latch RefExtCountHighLimit;				// 0xa703
		public EepromLatch Ref4800MHZDROALCEeprom;		// 0x8b80
		public EepromLatch Ref4800MHZREFALCEeprom;		// 0x8a00
		public Latch RefGeneralCounterGateLength;		// 0xae00
		public Latch RefGeneralCounterGateClockSource;	// 0xae01
		public Latch RefGeneralCounterClockSource;		// 0xae02
		public Latch RefGeneralPurposeCounter;			// 0x5001
		public Latch RefFpgaCodeRev;					// 0x4800  //Changed to 16 Bit in Firmware
		public EepromLatch RefFaultDetLatch;			// 0x8c00
		public EepromLatch Ref10MHzFreqDACAdjustLatch;	// 0x8fc0
		public EepromLatch RefPotsAdjustLatch;			// 0x8c80
		public EepromLatch RefLoPhaseDetSenseLatch; // 0x8f00
		public Latch RefSyncPhaseEnableLatch;       // 0xa20D
		public Latch RefSelectPulseLatch;           // 0xA20F
		public Latch TimebaseDACUpdateStatusLatch;  // 0xA70F

		protected T2ClockDistribution				m_T2ClockDistribution;
		protected CounterGateLength					m_RefGeneralPurposeCounterGateLength;
		protected CounterClockSource				m_RefGeneralPurposeCounterClockSource;
		protected CounterGateClockSource			m_RefGeneralPurposeCounterGateClockSource;
		protected Vcxo100MHzPLLMode					m_Ref100MHZPLLAmpMode;
		protected ILBControl						m_BusCtrl;
		/// <summary>
		/// Event bits currently armed, with bit 0 removed. StatusInterrupt ignores SRQs while this
		/// is zero.
		/// </summary>
		protected uint								m_SRQnMask;
		protected IFracN							m_FracN;
		/// <summary>
		/// Polynomial coefficients c0..cn of the VCXO tuning curve. DetermineSlopeAtTuneVoltage
		/// reads .Length, so the array must be assigned before any PLL gain calculation.
		/// </summary>
		protected double[]							m_TuningCurveCoefficients;
		protected int								m_RefTimebaseDACBitness;
		protected bool								m_IsExtRefLockBWPathWideAvailable;
		/// <summary>
		/// Starts true so that the first SetTimebaseState call runs even when the requested source
		/// equals the default one.
		/// </summary>
		protected bool								m_NeedPllGainCalc;
		protected bool								m_ExtFreqRefValid;
		/// <summary>
		/// Set by the ExternalReferenceFrequency setter. It is consumed and cleared by
		/// UpdateExternalReferenceState once the external path has been reprogrammed.
		/// </summary>
		protected bool								m_ExtRefFreqChanged;
		protected bool								m_RefSyncPhaseEnable;
		protected double							m_ExternalReferenceFrequency;
		protected double							m_ExtCountLowLimit;
		protected double							m_ExtCountHighLimit;
		/// <summary>
		/// Phase-detector frequency chosen by ProgramDividerAndPresto. It is 0 until that runs, and
		/// it feeds Calculate100MHZPllGainSetting.
		/// </summary>
		protected double							m_PhaseDetFreq;
		protected double							m_MinExtRefFreq;
		protected double							m_MaxExtRefFreq;
		protected bool								m_ExtRefPulseCapable;
		protected bool								m_AdjustPhase;
		protected TimebaseSource					m_TimebaseSource;
		protected bool								m_AutoDetect;
		/// <summary>
		/// Target that AdjustInternalRefWithBackplane10MHz converges to. Init copies it from the
		/// long- or short-chassis value, so later row changes to those values do not reach it until
		/// Init runs again.
		/// </summary>
		protected double							m_refPrestoDeltaPhaseTargetInVolts;
		protected double							m_refPrestoDeltaPhaseTargetShortChassis;
		protected double							m_refPrestoDeltaPhaseTargetLongChassis;
		protected double							m_fineDelayAdjust;
		protected double							m_lastDateTime10MHzOuputAdjust;
		protected double							m_temp10MHzOutputAdjust;
		protected uint                              m_InternalTimebaseDacValue; 
		protected FrequencyRefCapabilitiesContainer m_FreqRefCapabilitiesContainer;
		protected HardwareStatistics				m_hardwareStatistics;
		/// <summary>
		/// Last value requested through SetPulseRefStateMachine, kept even when the latch is absent
		/// or the pulse is not valid.
		/// </summary>
		protected bool                              m_PulseRefRequested;

		/// <summary>
		/// PLL gain tables for gain range 0 and 1. They are filled by cal-file row events for
		/// indices 1–6; slot 0 is never read, and unset slots stay 0.
		/// </summary>
		private double[]							m_rangeZeroValues;
		private double[]							m_rangeOneValues;
		private bool								m_ExtRefPulseEnabled;
		private DetectedRefSource					m_DetectedRefSource;
		private bool								m_ReferenceAuxOutA;
		private bool								m_ReferenceAuxOutB;
		private Ref100MHZTuneSource					m_Ref100MHZTuneSelect;
		private int									m_ReferenceDivider;
		private bool								m_Ref300MHZOutput;
		private bool								m_Ref100MHZAuxOutA;
		private double								m_RefVCXOTuneVoltage;
		/// <summary>
		/// Desired 100 MHz loop bandwidth used in the PLL gain formula. The constructor sets it to
		/// 15.
		/// </summary>
		private double                              m_Target100MHzLoopBW;
		private int									m_Ref100MHZPllGain;
		private int									m_Ref100MHZPllGainRange;
		private int									m_Ref100MHZLoCenterPotValue;
		private int									m_Ref300MHZALCPotValue;
		private bool								m_Ref100MHZOutput;
		private bool								m_PulseRefStateMachineEnabled;
		/// <summary>
		/// True while the FracN delta phase and T2 offset are at their restored values. It lets
		/// SetRefPrestoDeltaPhaseToDefault skip redundant hardware writes.
		/// </summary>
		private	bool								m_PrestoInDefault;
		/// <summary>
		/// Holds the delegate attached in Bind so that Shutdown can detach the same instance.
		/// </summary>
		private EventHandler						m_EventHandler;

		/// <summary>
		/// EEPROM record for the 10 MHz timebase DAC: DateTime at bytes 2–9 and the DAC word at
		/// bytes 10–11, 12 bytes in total.
		/// </summary>
		private class FreqDacData : EepromCalData
		{
			public ulong DateTime;
			public ushort FreqDac;

			public FreqDacData(EepromLatch eepromLatch)
				: base(eepromLatch, FREQDACBYTELEN)
			{ }

			/// <summary>
			/// Copies in either direction between m_EepromData and the fields, using BitConverter's
			/// host byte order. Callers swap the DAC word to network order before Write and after
			/// Read.
			/// </summary>
			public override void Synchronize(EepromCalDataSyncOptions direction)
			{
				if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					DateTime = BitConverter.ToUInt64(m_EepromData, 2);
					FreqDac = BitConverter.ToUInt16(m_EepromData, FREQDACINDEX);
				}
				else
				{
					Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, sizeof(ulong));
					Buffer.BlockCopy(BitConverter.GetBytes(FreqDac), 0, m_EepromData, FREQDACINDEX, sizeof(ushort));
				}
			}
		}
		/// <summary>
		/// Same 12-byte layout as FreqDacData, holding the LO phase-detector sense value scaled by
		/// 10000.
		/// </summary>
		private class LoPhaseDetSenseData : EepromCalData
		{
			public ulong DateTime;
			public ushort LoPhaseDetSense;

			public LoPhaseDetSenseData(EepromLatch eepromLatch)
				: base(eepromLatch, LOPHASEDETSENSEBYTELEN)
			{ }

			public override void Synchronize(EepromCalData.EepromCalDataSyncOptions direction)
			{
				if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					DateTime = BitConverter.ToUInt64(m_EepromData, 2);
					LoPhaseDetSense = BitConverter.ToUInt16(m_EepromData, LOPHASEDETSENSEINDEX);
				}
				else
				{
					Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, sizeof(ulong));
					Buffer.BlockCopy(BitConverter.GetBytes(LoPhaseDetSense), 0, m_EepromData, LOPHASEDETSENSEINDEX, sizeof(ushort));
				}
			}
		}
		/// <summary>
		/// Pot record. The base class is given a 10-byte length, but the buffer is replaced with 14
		/// bytes so the four pot bytes at offsets 10–13 fit.
		/// </summary>
		private class PotsData : EepromCalData
		{
			public ulong DateTime;
			public byte RefLoCenterPot;
			public byte LoMultAlcLevelPot;
			public byte LoDroAlcLevelPot;
			public byte RefCwAlcLevelPot;

			public PotsData(EepromLatch eepromLatch)
				: base(eepromLatch, POTSEEPROMBYTELEN)
			{
				// Replaces the buffer the base constructor sized, so offsets up to index 13 are
				// addressable in Synchronize.
				m_EepromData = new byte[POTSDATABYTELEN];
			}

			public override void Synchronize(EepromCalData.EepromCalDataSyncOptions direction)
			{
				if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
				{
					DateTime = BitConverter.ToUInt64(m_EepromData, 2);
					RefLoCenterPot = m_EepromData[REFLOCENTERINGINDEX];
					LoMultAlcLevelPot = m_EepromData[LOMULTALCLEVELINDEX];
					LoDroAlcLevelPot = m_EepromData[LODROALCLEVELINDEX];
					RefCwAlcLevelPot = m_EepromData[REFCWALCLEVELINDEX];
				}
				else
				{
					Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, sizeof(ulong));
					// Each pot widens to a two-byte short and only the first byte is copied. On a
					// little-endian host that first byte is the pot value itself.
					Buffer.BlockCopy(BitConverter.GetBytes((short)RefLoCenterPot), 0, m_EepromData, REFLOCENTERINGINDEX, sizeof(byte));
					Buffer.BlockCopy(BitConverter.GetBytes((short)LoMultAlcLevelPot), 0, m_EepromData, LOMULTALCLEVELINDEX, sizeof(byte));
					Buffer.BlockCopy(BitConverter.GetBytes((short)LoDroAlcLevelPot), 0, m_EepromData, LODROALCLEVELINDEX, sizeof(byte));
					Buffer.BlockCopy(BitConverter.GetBytes((short)RefCwAlcLevelPot), 0, m_EepromData, REFCWALCLEVELINDEX, sizeof(byte));
				}
			}

			/// <summary>
			/// Temporarily widens m_ByteCount to 14 around ComputeCheckSum and then restores it.
			/// The checksum therefore covers the pot bytes, while the plain ComputeCheckSum keeps
			/// the shorter count.
			/// </summary>
			public short ComputeFullChecksum()
			{
				int byteCount = m_ByteCount;
				m_ByteCount = POTSDATABYTELEN;
				short checksum = ComputeCheckSum();
				m_ByteCount = byteCount;

				return checksum;
			}
		}

		/// <summary>
		/// Only sets software defaults; no latch is touched until Bind and Init. The pulse
		/// reference starts enabled but not capable, and phase adjustment starts armed.
		/// </summary>
		public GenovaFrequencyReference()
		{	
		    m_BusCtrl = null;
			m_SRQnMask = 0;
			m_FracN = null;
			m_EventHandler = null;

			m_AutoDetect = false;
			ExternalFrequencyValid = false;
			m_sync = false;
			m_NeedPllGainCalc = true;
			m_RefSyncPhaseEnable = false;

			m_StatusReporter = StatusReporter.Instance;

			m_ExtRefPulseCapable = false;
			m_ExtRefPulseEnabled = true;
			m_AdjustPhase = true;

			m_PrestoInDefault = true;

			m_rangeZeroValues = new double[7];
			m_rangeOneValues = new double[7];
			m_PhaseDetFreq = 0.0;

			m_Target100MHzLoopBW = 15.0;

			m_PulseRefRequested = false;
		}

		/// <summary>
		/// FPGA Bitfile revision
		/// </summary>
		public override ushort ControlCodeVersion
		{
			// Returns 0 when the FPGA revision latch is not bound, so callers cannot tell an
			// unbound latch from revision 0.
			get
			{
				ushort version = 0;

				if (RefFpgaCodeRev.Bound)
					RefFpgaCodeRev.Get(ref version);

				return version;
			}
		}

		public abstract Vcxo100MHzPLLMode Ref100MHZPLLAmpMode
		{
			get;
			set;
		}

		public abstract CounterGateLength RefGeneralPurposeCounterGateLength
		{
			get;
			set;
		}

		public abstract CounterClockSource RefGeneralPurposeCounterClockSource
		{
			get;
			set;
		}

		public abstract CounterGateClockSource RefGeneralPurposeCounterGateClockSource
		{
			get;
			set;
		}

		/// <summary>
		/// Reads the raw 32-bit counter and widens it to double. Its meaning depends on the gate
		/// length and clock source set through the abstract counter properties.
		/// </summary>
		public double RefCounterValue
		{
			get
			{
				uint counterVal = 0;
				RefGeneralPurposeCounter.Get(ref counterVal);
				return counterVal;
			}
		}

		/// <summary>
		/// The setter is empty here, so the limits that UpdateExternalReferenceState computes only
		/// take effect where an override stores them.
		/// </summary>
		public virtual double ExtCountLowLimit
		{
			get
			{
				return m_ExtCountHighLimit;
			}
			set {}
		}

		public virtual double ExtCountHighLimit
		{
			get
			{
				return m_ExtCountHighLimit;
			}
			set { }
		}

		public abstract int RefTimebaseDACBitness
		{
			get;
		}

		public abstract bool IsExtRefLockBWPathWideAvailable
		{
			get;
		}

		/// <summary>
		/// Scaling 1.0 means the result is the ADC count × 0.00122073. The call leaves DiagMuxLatch
		/// on the sync-align selection.
		/// </summary>
		public virtual double RefSyncAlignPhaseDetVoltage
		{
			get
			{
				return ReadDiagADC(DiagMuxSyncAlignPhaseDetectorMuxValue, 1.0);
			}
		}

		public virtual bool RefSyncPhaseEnable
		{
			get
			{
				return m_RefSyncPhaseEnable;
			}
			// Does nothing when the optional latch is missing or unbound, and the cached value is
			// then left unchanged. Unlike the other setters, m_sync does not force a write here.
			set
			{
				if ((m_RefSyncPhaseEnable != value) && (RefSyncPhaseEnableLatch != null) && RefSyncPhaseEnableLatch.Bound)
				{
					m_RefSyncPhaseEnable = value;
					if (value)
						RefSyncPhaseEnableLatch.Set(1);
					else
						RefSyncPhaseEnableLatch.Set(0);
				}
			}
		}

		public virtual bool Ref100MHZOutput
		{
			get
			{
				return m_Ref100MHZOutput;
			}
			set
			{
				// Cached-setter pattern used throughout: skip the hardware write when the value is
				// unchanged, unless m_sync is set. In that case the latch is rewritten so hardware
				// matches the cache after Init.
				if (m_Ref100MHZOutput != value || m_sync)
				{
					m_Ref100MHZOutput = value;
					Ref100MHZSynOutAmpPwrLatch.Set(value ? 1 : 0);
				}
			}
		}

		[AnalogDebugTestpoint("Ref100MHZTuneVolts")]
		public virtual double Ref100MHZTuneVoltage
		{
			get
			{
				// Each read reprograms DiagMuxLatch before sampling. Interleaved calls from
				// different threads could therefore read another channel's value.
				return ReadDiagADC(DiagMux100MHZTuneVoltageLatchValue, DiagMux100MHZTuneVoltageScaling);
			}
		}

		[AnalogDebugTestpoint("Ref300MHZALCDriveVolts")]
		public virtual double Ref300MHZALCDriveVoltage
		{
			get
			{
				return ReadDiagADC(DiagMux300MHZALCDriveVoltageLatchValue, DiagMux300MHZALCDriveScaling);
			}
		}

		[AnalogDebugTestpoint("Ref300MHZMultDetVolts")]
		public virtual double Ref300MHZMultDetVoltage
		{
			get
			{
				return ReadDiagADC(DiagMux300MHZALCDetVoltageLatchValue, DiagMux300MHZALCDetScaling);
			}
		}

		/// <summary>
		/// Writes the volatile DAC latch only. The stored pot value lives in Ref300MHZALCEeprom and
		/// is copied here by Init through ReadDigitalPotEEPROM.
		/// </summary>
		public virtual int Ref300MHZALCPotValue
		{
			get
			{
				return m_Ref300MHZALCPotValue;
			}
			set
			{
				if (m_Ref300MHZALCPotValue != value || m_sync)
				{
					m_Ref300MHZALCPotValue = value;
					Ref300MHZALCDac.Set(value);
				}
			}
		}

		public virtual int Ref100MHZLoCenterPotValue
		{
			get
			{
				return m_Ref100MHZLoCenterPotValue;
			}
			set
			{
				if (m_Ref100MHZLoCenterPotValue != value || m_sync)
				{
					m_Ref100MHZLoCenterPotValue = value;
					Ref100MHZVCXOTankDac.Set(value);
				}
			}
		}

		public virtual int Ref100MHZPllGain
		{
			get
			{
				return m_Ref100MHZPllGain;
			}
			set
			{
				if (m_Ref100MHZPllGain != value || m_sync)
				{
					m_Ref100MHZPllGain = value;
					Ref100MHZPllGainLatch.Set(value);
				}
			}
		}

		public virtual int Ref100MHZPllGainRange
		{
			get
			{
				return m_Ref100MHZPllGainRange;
			}
			set
			{
				if (m_Ref100MHZPllGainRange != value || m_sync)
				{
					m_Ref100MHZPllGainRange = value;
					Ref100MHZPLLGainRangeLatch.Set(value);
				}
			}
		}

		public virtual bool ReferenceAuxOutA
		{
			get
			{
				return m_ReferenceAuxOutA;
			}
			set
			{
				if (m_ReferenceAuxOutA != value || m_sync)
				{
					m_ReferenceAuxOutA = value;
					ReferenceAuxOutALatch.Set(value ? 1 : 0);
				}
			}
		}

		public virtual bool ReferenceAuxOutB
		{
			get
			{
				return m_ReferenceAuxOutB;
			}
			set
			{
				if (m_ReferenceAuxOutB != value || m_sync)
				{
					m_ReferenceAuxOutB = value;
					ReferenceAuxOutBLatch.Set(value ? 1 : 0);
				}
			}
		}

		/// <summary>
		/// The getter returns the stored source, never AutoSenseExternalReference.
		/// </summary>
		public virtual TimebaseSource TimebaseSelection
		{
			get
			{
				return m_TimebaseSource;
			}
			set
			{
				// Auto-sense only arms detection and re-enables the external path. The actual
				// switch happens later in UpdateExternalReferenceState, so the stored source keeps
				// its previous value until then.
				if ( value == TimebaseSource.AutoSenseExternalReference)
				{
					m_AutoDetect = true;
					// Re-enable the external path if initially disabled
					DisableExternalReferencePath = false;
				}
				else
				{
					m_AutoDetect = false;
					// Every other source switches immediately. A repeated value is skipped by
					// SetTimebaseState unless m_sync or m_NeedPllGainCalc is set.
					SetTimebaseState(value);
				}
			}
		}

		public virtual Ref100MHZTuneSource Ref100MHZTuneSelect
		{
			get
			{
				return m_Ref100MHZTuneSelect;
			}
			set
			{
				if (m_Ref100MHZTuneSelect != value || m_sync)
				{
					m_Ref100MHZTuneSelect = value;
					// A value outside the two members updates the cache but writes nothing.
					switch (m_Ref100MHZTuneSelect)
					{
						case Ref100MHZTuneSource.InternalPLL:
							Ref100MHZTuneSelLatch.Set(Internal100MHZPllLatchValue);
							break;
						case Ref100MHZTuneSource.StaticTune:
							Ref100MHZTuneSelLatch.Set(Static100MHZLatchValue);
							break;
					}
				}
			}
		}


		/// <summary>
		/// Writes to the 10 MHz tune DAC are dropped while the pulse reference is active. The cache
		/// is then not updated either, so the value is lost rather than deferred.
		/// </summary>
		public virtual uint InternalTimebaseDacValue
		{
			get
			{
				return m_InternalTimebaseDacValue;
			}

			set
			{
				if (!PulseRefActive)
				{
					if (m_InternalTimebaseDacValue != value || m_sync)
					{
						m_InternalTimebaseDacValue = value;
						Ref10MHZTuneDacLatch.Set(value);
					}
				}
			}
		}

		public virtual int Ref100MHZDacValue
		{
			get
			{
				return (int)Ref100MHZTuneDacLatch.Value;
			}

			set
			{
				// Compares against the latch's own Value rather than a cached field. m_sync
				// therefore has no effect here.
				if ((int)Ref100MHZTuneDacLatch.Value != value)
				{
					Ref100MHZTuneDacLatch.Set(value);
				}
			}
		}

		/// <summary>
		/// Locked on the instance so this flag and CurrentReference are read and written under the
		/// same monitor.
		/// </summary>
		public virtual bool ExternalFrequencyValid
		{
			get
			{
                lock (this)
                {
                    bool extFreqRefValid;
                    extFreqRefValid = m_ExtFreqRefValid;
                    return extFreqRefValid;
                }
			}

			set
			{
                lock (this)
                {
				    if ((m_ExtFreqRefValid != value) || m_sync)
				    {
					    m_ExtFreqRefValid = value;
				    }
                }
			}
		}

		/// <summary>
		/// True only when the pulse state machine was enabled with a valid pulse. The base
		/// ExternalPulseValid is always false, so in this class it is false.
		/// </summary>
		public bool PulseRefActive
		{
			get
			{
				return m_PulseRefStateMachineEnabled && ExternalPulseValid;
			}
		}

		public virtual int TimeBaseSourceAttenuation
		{
			get
			{
				return 0;
			}
		}

		protected virtual bool ExternalPulseValid
		{
			get
			{
				return false;
			}
		}

		protected virtual DetectedRefSource CurrentReference
		{
			get
			{
                lock (this)
                {
                    DetectedRefSource res;
                    res = m_DetectedRefSource;
                    return res;
                }
			}

			set
			{
                lock (this)
                {
                    if ((m_DetectedRefSource != value) || m_sync)
				    {
					    m_DetectedRefSource = value;
				    }
                }
			}
		}

		/// <summary>
		/// A real change, or m_sync, raises m_ExtRefFreqChanged. That makes the next
		/// UpdateExternalReferenceState reprogram the divider when the external source is selected.
		/// </summary>
		public virtual double ExternalReferenceFrequency
		{
			get
			{
				return m_ExternalReferenceFrequency;
			}
			set
			{
				if (m_ExternalReferenceFrequency != value || m_sync)
				{
					m_ExternalReferenceFrequency = value;
					m_ExtRefFreqChanged = true;
				}
			}
		}

		public virtual int ReferenceDivider
		{
			get
			{
				return m_ReferenceDivider;
			}
			set
			{
				if (m_ReferenceDivider != value || m_sync)
				{
					// Only dividers 1–16 are accepted, and the latch takes the value minus one.
					// For example, 2 writes 1 and 16 writes 15; 0 or 17 is ignored without error.
					if (value >= 1 && value <= 16)
					{
						m_ReferenceDivider = value;
						RefDividerLatch.Set(value - 1);
					}
				}
			}
		}

		public virtual bool Ref300MHZOutput
		{
			get
			{
				return m_Ref300MHZOutput;
			}
			set
			{
				if (m_Ref300MHZOutput != value || m_sync)
				{
					m_Ref300MHZOutput = value;
					// Amplifier and switch always move together, both to 1 or both to 0.
					if (m_Ref300MHZOutput)
					{
						Ref300MHZOutAmpLatch.Set(1);
						Ref300MHZOutSwLatch.Set(1);
					}
					else
					{
						Ref300MHZOutAmpLatch.Set(0);
						Ref300MHZOutSwLatch.Set(0);
					}
				}
			}
		}

		public virtual bool Ref100MHZAuxOutA
		{
			get
			{
				return m_Ref100MHZAuxOutA;
			}
			set
			{
				if (m_Ref100MHZAuxOutA != value || m_sync)
				{
					m_Ref100MHZAuxOutA = value;
					if (value)
						Ref100MHZAuxOutALatch.Set(1);
					else
						Ref100MHZAuxOutALatch.Set(0);
					// Waits 10 ms after each actual change, so a burst of toggles costs 10 ms
					// each.
					SystemTimer.Tarry(0.010);
				}
			}
		}

		/// <summary>
		/// Cache only; no hardware is written. DetermineSlopeAtTuneVoltage uses it, and a value of
		/// 0 makes that method fall back to its default slope.
		/// </summary>
		public virtual double RefVCXOTuneVoltage
		{
			get
			{
				return m_RefVCXOTuneVoltage;
			}

			set
			{
				if (m_RefVCXOTuneVoltage != value || m_sync)
				{
					m_RefVCXOTuneVoltage = value;
				}
			}
		}

        public virtual bool ExtRefPulseEnabled
        {
            get
            {
                return m_ExtRefPulseEnabled;
            }
            set
            {
                m_ExtRefPulseEnabled = value;
            }
        }

        /// <summary>
        /// Requires both the hardware capability flag and the user enable. This decides whether
        /// SetFrequencyRefCapabilities advertises ExternalPulse.
        /// </summary>
        public virtual bool ExtRefPulseCapable
        {
            get
            {
                return m_ExtRefPulseCapable && m_ExtRefPulseEnabled;
            }
        }

		public virtual bool TuningCurveCoefficientsValid
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The setter also copies the value to m_hardwareStatistics, which Bind fetches. A row
		/// event arriving before Bind, or with no statistics hardware present, would find it null.
		/// </summary>
		protected virtual double DateTime10MHzOutputAdjust
		{
			get
			{
				return m_lastDateTime10MHzOuputAdjust;
			}
			set
			{
				m_hardwareStatistics.DateTimeRefClockOutput = value;
				m_lastDateTime10MHzOuputAdjust = value;
			}
		}

		protected virtual double Temp10MHzOutputAdjust
		{
			get
			{
				return m_temp10MHzOutputAdjust;
			}
			set
			{
				m_hardwareStatistics.TempRefClockOutput = value;
				m_temp10MHzOutputAdjust = value;
			}
		}

		/// <summary>
		/// A no-op here. SetTimebaseState and TimebaseSelection call it to open or close the
		/// external path, so the behaviour comes from overrides.
		/// </summary>
		public virtual bool DisableExternalReferencePath
		{
			set { }
		}

		public virtual bool MaskOscillatorUnlocks
		{
			set { }
		}

		public virtual double RefLoopLockingSettlingTime
		{
			get
			{
				return ExternalReferenceSwitchingSettlingTime;
			}
		}

        //beginning with 617L FPGA codes
		public virtual bool IsExtRefLockBWPathXWideAvailable
		{
			get { return false; }
		}

		public virtual BasicCalFile TuningCurveEepromCalFile
		{
			get { return null; }
		}

		public abstract void			    SetupInterruptRegister();

		/// <summary>
		/// Turns the SRQ master off first and strips bit 0. It writes the enable latch only for a
		/// non-zero mask, adding the SRQ bit: 0x1003 stores mask 0x1002 and writes 0x1003. SRQ
		/// itself stays off until EnableInterrupts runs.
		/// </summary>
		protected virtual uint InterruptEnableMask
		{
			get
			{
				return m_SRQnMask;
			}
			set
			{
				SRQ_EnableLatch.Set(0);			// turn off interrupt enable
				m_SRQnMask = value & 0xfffffffe;
				if (m_SRQnMask != 0)
					InterruptsEnableLatch.Set(m_SRQnMask | StatusBitsEnable.SRQEnable);
			}
		}

		protected uint InterruptRegister
		{
			get
			{
				uint register = 0;
				InterruptsStatusLatch.Get(ref register);
				return register;
    		}
			set
			{
				// The SRQ bit is never written as an event bit to clear.
				value = value & 0xfffffffe;

				// If zero, read register and clear; eliminates
				// problem where hardware gets locked in SRQ  mode and never clears;
				// I think the main problem is a race where Physics disables the SRQ
				// interrupt about the same time it is being executed so it never
				// gets cleared, leaving the external hardware (D2A) stuck in SRQ mode
				
				if (value == 0)
				{
					value = InterruptRegister & 0xfffffffe;
					if (value != 0)
						InterruptsClearLatch.Set(value);
				}
				else
					InterruptsClearLatch.Set(value);
			}
		}

		/// <summary>
		/// Write-only twin of the InterruptRegister setter. ClearInterrupts writes 0 here to
		/// acknowledge everything pending.
		/// </summary>
		protected uint InterruptClear
		{
			set
			{
				// If zero, read register and clear; eliminates
				// problem where hardware gets locked in SRQ  mode and never clears;
				// I think the main problem is a race where Physics disables the SRQ
				// interrupt about the same time it is being executed so it never
				// gets cleared, leaving the external hardware (D2A) stuck in SRQ mode				
				
				value = value & 0xfffffffe;
				
				if ( value == 0 )
				{
					value = InterruptRegister & 0xfffffffe;
					if (value != 0)
						InterruptsClearLatch.Set(value);
				}	
				else
					InterruptsClearLatch.Set(value);
			}
		}
		
		/// <summary>
		/// The required latches are bound unconditionally, so each must be non-null. The optional
		/// ones are guarded below.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{
			// Old ones
			InterruptsStatusLatch.Bind(hwMgr);
			SRQ_StatusLatch.Bind(hwMgr);
			InterruptsEnableLatch.Bind(hwMgr);
			SRQ_EnableLatch.Bind(hwMgr);
			InterruptsClearLatch.Bind(hwMgr);
			RealTimeStatusLatch.Bind(hwMgr);
			TimebaseRfPathLatch.Bind(hwMgr);
			ReferenceAuxOutALatch.Bind(hwMgr);
			ReferenceAuxOutBLatch.Bind(hwMgr);
			DiagADCChan0Latch.Bind(hwMgr);
			DiagADCChan1Latch.Bind(hwMgr);
			DiagADCChan2Latch.Bind(hwMgr);
			DiagADCChan3Latch.Bind(hwMgr);
			DiagADCChan7Latch.Bind(hwMgr);
			DiagMuxLatch.Bind(hwMgr);
			Ref100MHZTuneSelLatch.Bind(hwMgr);
			Ref10MHZTuneDacLatch.Bind(hwMgr);
			Ref100MHZTuneDacLatch.Bind(hwMgr);
			RefDividerLatch.Bind(hwMgr);
			Ref300MHZAuxOutAAmpLatch.Bind(hwMgr);
			Ref300MHZAuxOutASwLatch.Bind(hwMgr);
			Ref300MHZOutAmpLatch.Bind(hwMgr);
			Ref300MHZOutSwLatch.Bind(hwMgr);
			Ref100MHZAuxOutALatch.Bind(hwMgr);
			Ref100MHZPllGainLatch.Bind(hwMgr);
			Ref100MHZPLLGainRangeLatch.Bind(hwMgr);
			ReferenceLOBiasPwrLatch.Bind(hwMgr);
			Ref100MHZSynOutAmpPwrLatch.Bind(hwMgr);
			Ref100MHZVCXOTankDac.Bind(hwMgr);
			Ref100MHZVCXOTankEeprom.Bind(hwMgr);
			Ref300MHZALCDac.Bind(hwMgr);
			Ref300MHZALCEeprom.Bind(hwMgr);
			Ref4800MHZDROALCEeprom.Bind(hwMgr);
			Ref4800MHZREFALCEeprom.Bind(hwMgr);
			RefFaultDetLatch.Bind(hwMgr);
			Ref10MHzFreqDACAdjustLatch.Bind(hwMgr);
			RefPotsAdjustLatch.Bind(hwMgr);
			RefGeneralCounterGateLength.Bind(hwMgr);
			RefGeneralCounterGateClockSource.Bind(hwMgr);
			RefGeneralCounterClockSource.Bind(hwMgr);
			RefGeneralPurposeCounter.Bind(hwMgr);
			RefFpgaCodeRev.Bind(hwMgr);

			// Optional latches are only bound when present
			if (RefLoPhaseDetSenseLatch != null)
				RefLoPhaseDetSenseLatch.Bind(hwMgr);
			if (Ref10MHZTuneDacShadowLatch != null)
				Ref10MHZTuneDacShadowLatch.Bind(hwMgr);
			if (RefSyncPhaseEnableLatch != null)
				RefSyncPhaseEnableLatch.Bind(hwMgr);
            // Only available in 617L and newer FPGA codes
            if (RefSelectPulseLatch != null)
                RefSelectPulseLatch.Bind(hwMgr);

            // Only available in 817L and newer FPGA codes
            if (TimebaseDACUpdateStatusLatch != null)
                TimebaseDACUpdateStatusLatch.Bind(hwMgr);

			// Each collaborator is looked up by name and cast with 'as', so a missing one leaves
			// its field null. Later code checks some of these fields for null and not others.
			m_FracN = hwMgr.GetHardware("RefFracN") as IFracN;
			m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
			m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
			m_FreqRefCapabilitiesContainer = hwMgr.GetHardware("FrequencyRefCapabilitiesContainer") as FrequencyRefCapabilitiesContainer;
			m_T2ClockDistribution = hwMgr.GetHardware("T2ClockDistribution") as T2ClockDistribution;
			// Storing the delegate in m_EventHandler while attaching it lets Shutdown detach it
			// later.
			if (m_BusCtrl != null)
				m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);

			// Subscribes to cal-file row changes. The handlers fill timebase DAC, phase-target and
			// PLL gain tables, so those values arrive through events rather than through direct
			// reads.
			BasicCalFile calFile;
			
			// Only available for 306T and newer FPGA codes
			calFile = AlignDataFactory.Instance.GetCalFile("Timebase10MHz") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(Timebase10MHzRowChanged);

			// Only available for 608Z and newer FPGA codes
			calFile = AlignDataFactory.Instance.GetCalFile("RefPrestoDeltaPhaseTarget") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(PrestoDeltaPhaseRowchanged);

			// Only available for 617L and newer FPGA codes
			calFile = AlignDataFactory.Instance.GetCalFile("VCXOPllGainRangeLow") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(VCXOPllGainRangeLowRowChanged);
			// Only available for 617L and newer FPGA codes
			calFile = AlignDataFactory.Instance.GetCalFile("VCXOPllGainRangeHigh") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(VCXOPllGainRangeHighRowChanged);
			
			// HW capability rows set the external reference range that SetFrequencyRefCapabilities
			// publishes.
			HwCapabilitiesCalFile capabilitiesCalFile = AlignDataFactory.Instance.GetCalFile("HWCapabilities") as HwCapabilitiesCalFile;
			if (capabilitiesCalFile != null)
				capabilitiesCalFile.ItemChanged += new HwCapabilitiesCalFile.ItemChangedEventHandler(HwCapabilitiesRowChanged);
		}

		/// <summary>
		/// Turns the 100 MHz output on and Aux Out B off before Init.
		/// </summary>
		public override void PreInit()
		{
			Ref100MHZOutput = true;
			ReferenceAuxOutB = false;
		}

		public override void Init()
		{
			// With m_sync set, each cached setter below writes its latch even when the value
			// matches, so hardware is forced to the cached state.
			m_sync = true;

			// Self-assignment pushes the cached timebase DAC word to the latch. It is skipped if
			// the pulse reference is already active.
			InternalTimebaseDacValue = InternalTimebaseDacValue;

			if (m_FracN != null)
				m_FracN.InitForRole(FracNrole.ReferenceLO, InitialStartFreq, InitialRefFreq);

			MaskOscillatorUnlocks = false;
			Ref100MHZTuneSelect  = Ref100MHZTuneSource.InternalPLL;
			Ref100MHZPllGain = 4;
			// Runs a full SetTimebaseState for the internal source: it routes the path, programs
			// the divider to 2, and clears and re-arms interrupts.
			TimebaseSelection = TimebaseSource.InternalReference;
			// Marks the external frequency as changed, so a later UpdateExternalReferenceState
			// with the external source selected reprograms the divider.
			ExternalReferenceFrequency = 10.000000e6;

			// Samples the live tune voltage and stores it in the VCXOLoopBandwidth cal file at
			// index 1.
			Store100MHzTuneVoltage(Ref100MHZTuneVoltage);

			// Copies the stored pot EEPROM bytes into the working DAC latches.
			Ref100MHZLoCenterPotValue = ReadDigitalPotEEPROM(LO100MHZCENTERPOTVALUE);
			Ref300MHZALCPotValue = ReadDigitalPotEEPROM(ALC300MHZPOTVALUE);

			ReferenceLOBiasPwrLatch.Set(0);		// internal timebase bias power, turn off
			Ref100MHZTuneDacLatch.Set(0);		// 100 MHz VCXO Vtune, 0V tune

			// The shadow DAC word is reported only when the optional latch exists, is bound and is
			// read successfully.
			uint dac = 0x0;
			if (Ref10MHZTuneDacShadowLatch != null)
				if ((Ref10MHZTuneDacShadowLatch.Bound) && Ref10MHZTuneDacShadowLatch.Get(ref dac))
					m_StatusReporter.SetTimebaseDacValue(dac);

			// Runs after the cal-file events subscribed in Bind have had the chance to fill
			// m_MinExtRefFreq and m_MaxExtRefFreq.
			SetFrequencyRefCapabilities();
			
			// Chooses which phase target the backplane alignment uses. It is fixed here until the
			// next Init.
			if (PathModelOptions.Instance.LongChassis())
			{
				m_refPrestoDeltaPhaseTargetInVolts = m_refPrestoDeltaPhaseTargetLongChassis;
			}
			else
			{
				m_refPrestoDeltaPhaseTargetInVolts = m_refPrestoDeltaPhaseTargetShortChassis;
			}
		}

		/// <summary>
		/// Switches SRQ off before detaching the handler, so no interrupt arrives half-torn-down.
		/// Nulling the delegate makes a second Shutdown a no-op for the event.
		/// </summary>
		public override void Shutdown()
		{
			if (SRQ_EnableLatch != null)
				SRQ_EnableLatch.Set(0);
			if (m_BusCtrl != null && m_EventHandler != null)
				m_BusCtrl.SRQnInterrupt -= m_EventHandler;
			m_EventHandler = null;
		}
		
		/// <summary>
		/// One-shot alignment. It runs only for a locked external reference with alignment armed
		/// and both collaborators present, and it clears m_AdjustPhase at the end.
		/// SetRefPrestoDeltaPhaseToDefault re-arms it.
		/// </summary>
		public virtual void AdjustInternalRefWithBackplane10MHz()
		{
			//Added new condition when IF freq has extref as reference. 
			if ((m_TimebaseSource == TimebaseSource.ExternalReference) && (m_AdjustPhase == true)
				&& (m_StatusReporter.GetFreqRefLockStatus() == FrequencyReferenceLockStatus.Locked) && (m_T2ClockDistribution != null) && (m_FracN != null))
			{
				//program the 10MHz Fine Tune0 register in the T2 clock distribution chip
				m_T2ClockDistribution.ClockDistribution10MHzOutPhaseOffset.Set((int)m_fineDelayAdjust);
				// Programs the fine offset, routes the 10 MHz to the card cage, then strobes
				// offset and chip. The pair is strobed a second time below.
				m_T2ClockDistribution.Route10MHzToCardCage();
				m_T2ClockDistribution.StrobeClockDistributionPhaseOffset();
			
				m_T2ClockDistribution.StrobeClockDistributionChip();

				m_T2ClockDistribution.StrobeClockDistributionPhaseOffset();
				m_T2ClockDistribution.StrobeClockDistributionChip();
				
				// Writes the latch directly rather than through RefSyncPhaseEnable, so that
				// property's cached value is left as it was.
				RefSyncPhaseEnableLatch.Set(1);
				DiagMuxLatch.Set(DiagMuxSyncAlignPhaseDetectorMuxValue);
				
				bool atTarget = false;
				// Example: with a 3.0 V target, phaseTarget is −(3.0−2.5)×74.1 = −37.05° and the
				// tolerance is 3.0×0.002 = 0.006 V. Convergence therefore means a reading within
				// 2.994–3.006 V.
				double targetPhaseVoltage = m_refPrestoDeltaPhaseTargetInVolts;
				
				//phaseTarget
				double phaseTarget = -1 * (m_refPrestoDeltaPhaseTargetInVolts - 2.5) * 74.1;
				double tempDeltaPhaseAdjust = targetPhaseVoltage * 0.002;
				double tempWrappedRefPhaseMuxVoltage = RefSyncAlignPhaseDetVoltage;
				double tempWrappedRefPhaseIndegrees;
			
				//check to see if we are at the target
				if ((tempWrappedRefPhaseMuxVoltage >= targetPhaseVoltage - tempDeltaPhaseAdjust) &&
								(tempWrappedRefPhaseMuxVoltage <= targetPhaseVoltage + tempDeltaPhaseAdjust))
					atTarget = true;

				int timeOut = 0;
			
				while (atTarget == false)
				{
					double deltaPhase = 0.0;
					// The reading is converted on the same scale as the target. Example: 2.0 V
					// gives 37.05°; it is not below −37.05°, so deltaPhase = −37.05 − 37.05 =
					// −74.1°.
					tempWrappedRefPhaseIndegrees = (-1)*(tempWrappedRefPhaseMuxVoltage - 2.5) * 74.1;

					// For a reading below the target and below zero, −reading + target equals
					// target − reading. Both branches therefore produce the same signed
					// difference.
					if (tempWrappedRefPhaseIndegrees < phaseTarget)
					{
						if (tempWrappedRefPhaseIndegrees < 0.0)
							deltaPhase = ((-1)*(tempWrappedRefPhaseIndegrees) + phaseTarget);
						else
							deltaPhase = (phaseTarget - tempWrappedRefPhaseIndegrees);
					}
					else
					{
						deltaPhase = (phaseTarget - tempWrappedRefPhaseIndegrees);
					}
			
					// Each step applies the full remaining difference, then waits 50 ms before
					// resampling the detector.
					SetRefPrestoDeltaPhase(deltaPhase);
					Thread.Sleep(50);
					tempWrappedRefPhaseMuxVoltage = RefSyncAlignPhaseDetVoltage;
					Trace.WriteLine("VoltageReading: " + tempWrappedRefPhaseMuxVoltage.ToString());

					timeOut++;
			
					//check to see if we are at the target
					if ((tempWrappedRefPhaseMuxVoltage >= targetPhaseVoltage - tempDeltaPhaseAdjust) &&
							(tempWrappedRefPhaseMuxVoltage <= targetPhaseVoltage + tempDeltaPhaseAdjust))
					{
						atTarget = true;
					}

					// Stops after 21 attempts without convergence. It only traces this, and still
					// marks the alignment done.
					if (timeOut > 20)
					{
						Trace.WriteLine("NO CONVERGENCE FOR REF10!!!!");
						atTarget = true;
					}
				}

				// Clearing these prevents repeated alignment. It also makes the next
				// SetRefPrestoDeltaPhaseToDefault restore hardware.
				m_AdjustPhase = false;
				m_PrestoInDefault = false;
			}

		}
		/// <summary>
		/// Called repeatedly to follow the reference state. It recomputes count limits, switches
		/// the source when auto-detecting, reprograms for a new external frequency, and always
		/// recomputes PLL gain.
		/// </summary>
		public virtual void UpdateExternalReferenceState()
		{
			// Evaluate
			ExtCountLowLimit =
				1.0e14 / (m_ExternalReferenceFrequency * (1.0 - (ExternalReferenceAutoDetectWindowInPPM / 1.0e6)));
			ExtCountHighLimit =
				Math.Pow(10, 14) / (m_ExternalReferenceFrequency * (1.0 + (ExternalReferenceAutoDetectWindowInPPM / 1.0e6)));

			// Auto-detect picks external RF only while ExternalFrequencyValid is set, and external
			// pulse whenever PPS is detected. Otherwise it falls back to internal;
			// SetTimebaseState skips any choice equal to the current source.
			if (m_AutoDetect)
			{
				if (ExternalFrequencyValid && CurrentReference == DetectedRefSource.ExternalRF)
				{
					SetTimebaseState(TimebaseSource.ExternalReference);
				}
				else if (CurrentReference == DetectedRefSource.ExternalPPS)
				{
					SetTimebaseState(TimebaseSource.ExternalPulseReference);
				}
				else
				{
					SetTimebaseState(TimebaseSource.InternalReference);
				}
			}
			else
			{
				// Either external or externalpulse, if there is a different var api
				// was called do in sequnce, other wise re-lock up no VCXO if
				// available
				if (TimebaseSelection == TimebaseSource.ExternalReference && m_ExtRefFreqChanged)
				{
					// Reprograms with SRQ masked, so the expected VCXO relock does not raise a
					// stray interrupt. The flag is cleared only after re-enabling.
					DisableInterrupts();
					ProgramDividerAndPresto();
					WaitForVCXOUnlockStatus();
					ClearInterrupts();
					EnableInterrupts();
					m_ExtRefFreqChanged = false;
				}
			}

			// Uses the phase-detector frequency of the last ProgramDividerAndPresto. If that never
			// ran, m_PhaseDetFreq is 0 and the gain formula divides by zero.
			Calculate100MHZPllGainSetting(m_PhaseDetFreq);
		}

		/// <summary>
		/// Always re-arms backplane alignment. The FracN delta phase (1000) and T2 offset (1) are
		/// restored only if an alignment has changed them.
		/// </summary>
		public virtual void SetRefPrestoDeltaPhaseToDefault()
		{
			m_AdjustPhase = true;

			if (!m_PrestoInDefault)
			{
				if (m_FracN != null)
				{
					m_FracN.DeltaPhase = 1000;
				}

				if (m_T2ClockDistribution != null)
				{
					//Restore the 10MHz Fine Tune0 register in the T2 clock distribution chip
					m_T2ClockDistribution.ClockDistribution10MHzOutPhaseOffset.Set(1);
					m_T2ClockDistribution.StrobeClockDistributionPhaseOffset();
					m_T2ClockDistribution.StrobeClockDistributionChip();
				}

				m_PrestoInDefault = true;
			}

		}
		// Physics Status Interrupt Handler Interface Members
		//
		public virtual void StatusInterrupt(object obj, EventArgs ev)
		{
			// Pending status is read only while some event is armed. HandleSRQ is responsible for
			// clearing it.
			if (m_SRQnMask != 0)
			{
				uint statusWord = InterruptRegister;
				HandleSRQ(statusWord);
			}
		}

		protected abstract void HandleSRQ(uint SRQstatus);

		/// <summary>
		/// Only the SRQ master is turned off; the armed event mask is kept, so EnableInterrupts
		/// resumes the same events.
		/// </summary>
		public virtual void DisableInterrupts()
		{
			SRQ_EnableLatch.Set(0u);
		}

		public virtual void EnableInterrupts()
		{
			SRQ_EnableLatch.Set(StatusBitsEnable.SRQEnable);
		}

		public virtual void ClearInterrupts()
		{
			InterruptClear = 0;
		}

		/// <summary>
		/// Update Frequency Reference Capabilities Associated
		/// data to the model, and all capability dependent
		/// objects -- called in init and upon new cal data
		/// </summary>
		protected virtual void SetFrequencyRefCapabilities()
		{
			// Nothing is published without the container from Bind. The ExtRefPulseCapable setting
			// decides between three and four advertised source types.
			if (m_FreqRefCapabilitiesContainer != null)
			{
				m_FreqRefCapabilitiesContainer.RefTimebaseDACBitness = RefTimebaseDACBitness;
				m_FreqRefCapabilitiesContainer.IsExtRefLockBWPathWideAvailable =
					this.IsExtRefLockBWPathWideAvailable;


				m_FreqRefCapabilitiesContainer.IsExtRefLockBWPathXWideAvailable = 
					 IsExtRefLockBWPathXWideAvailable;


				m_FreqRefCapabilitiesContainer.MinExtRefFreq = m_MinExtRefFreq;
				m_FreqRefCapabilitiesContainer.MaxExtRefFreq = m_MaxExtRefFreq;
				m_FreqRefCapabilitiesContainer.ExtRefPulseCapable = ExtRefPulseCapable;

				if (ExtRefPulseCapable)
				{
					FrequencyReferenceType[] freqTypes = new FrequencyReferenceType[] { FrequencyReferenceType.Internal10MHz, FrequencyReferenceType.ExternalRF,
                                                                                        FrequencyReferenceType.ExternalPPS, FrequencyReferenceType.ExternalPulse };
					m_FreqRefCapabilitiesContainer.RefFreqSource = freqTypes;
				}
				else
				{
					FrequencyReferenceType[] freqTypes = new FrequencyReferenceType[] { FrequencyReferenceType.Internal10MHz, FrequencyReferenceType.ExternalRF, FrequencyReferenceType.ExternalPPS };
					m_FreqRefCapabilitiesContainer.RefFreqSource = freqTypes;
				}
			}
		}

		/// <summary>
		/// The main source switch. Interrupts stay masked from the first latch write until pending
		/// status is cleared, so path glitches are not reported.
		/// </summary>
		protected virtual void SetTimebaseState(TimebaseSource arg)
		{
			if (m_TimebaseSource != arg || m_sync || m_NeedPllGainCalc)
			{
				m_TimebaseSource = arg;
				m_NeedPllGainCalc = false;
				this.DisableInterrupts();
				switch (m_TimebaseSource)
				{
					case TimebaseSource.InternalReference:
					case TimebaseSource.ExternalPulseReference:
						{
							// Internal and pulse routing power the bias down, wait for the
							// internal power hook, and switch the path. Only after that is the
							// divider reprogrammed, so the loop never runs from an unrouted
							// reference.
							ReferenceLOBiasPwrLatch.Set(0);
							WaitForInternal10MHzPower();

							TimebaseRfPathLatch.Set(InternalReferenceLatchValue);
							ProgramDividerAndPresto();

							// The external path stays open for the pulse source and while
							// auto-detecting, so detection keeps working.
							if (!m_AutoDetect && m_TimebaseSource != TimebaseSource.ExternalPulseReference)
								DisableExternalReferencePath = true;

							break;
						}

					case TimebaseSource.ExternalReference:
						{
							// External routing reverses the internal order: open the path, program
							// the divider for the external frequency, switch the path, then power
							// the bias.
							if (!m_AutoDetect)
								DisableExternalReferencePath = false;

							ProgramDividerAndPresto();
							TimebaseRfPathLatch.Set(ExternalReferenceLatchValue);
							ReferenceLOBiasPwrLatch.Set(1);

							break;
						}
				}

				// Re-Init Interrupt status latches to make sure we don't have 
				// any strays later don't enable till we get here, stops stray
				// interrupts IncludingVCXO unlock
				WaitForVCXOUnlockStatus();
				ClearInterrupts();
				this.EnableInterrupts();

				switch (m_TimebaseSource)
				{
					case TimebaseSource.InternalReference:
						m_StatusReporter.SetTimebaseState(FrequencyReferenceType.Internal10MHz);
						break;

					case TimebaseSource.ExternalReference:
						m_StatusReporter.SetTimebaseState(FrequencyReferenceType.ExternalRF);
						break;

					case TimebaseSource.ExternalPulseReference:
						m_StatusReporter.SetTimebaseState(FrequencyReferenceType.ExternalPulse);
						break;
				}

				// Pulse state is updated last, after interrupts are live, and is disabled for
				// every non-pulse source.
				if (m_TimebaseSource == TimebaseSource.ExternalPulseReference)
				{
					SetPulseRefStateMachine(true);
				}
				else
				{
					SetPulseRefStateMachine(false);
				}
			}
		}

		/// <summary>
		/// No-op hook, called before interrupts are cleared after a reference change.
		/// </summary>
		protected virtual void WaitForVCXOUnlockStatus()
		{
		}

		/// <summary>
		/// The request is kept even when it cannot be honoured. With no latch the machine stays
		/// off, and with a latch it turns on only if the pulse is currently valid.
		/// </summary>
		protected virtual void SetPulseRefStateMachine(bool enabled)
		{
			m_PulseRefRequested = enabled;

			if (RefSelectPulseLatch == null)
			{
				m_PulseRefStateMachineEnabled = false;
				return;
			}

			bool select = enabled && ExternalPulseValid;
			m_PulseRefStateMachineEnabled = select;
			if (select)
				RefSelectPulseLatch.Set(1);
			else
				RefSelectPulseLatch.Set(0);
		}

		/// <summary>
		/// Deselects the pulse reference in hardware only. m_PulseRefStateMachineEnabled keeps its
		/// value.
		/// </summary>
		protected virtual void PulseRefLost()
		{
			RefSelectPulseLatch.Set(0);
		}

		/// <summary>
		/// Requires m_FracN, which is dereferenced directly. The input is scaled by 10, then split
		/// into whole 360-unit rotations plus a remainder.
		/// </summary>
		protected virtual void SetRefPrestoDeltaPhase(double phaseOffsetDeg)
		{
			// Example: 40° becomes 400, giving one full rotation and a remainder of 40. −40°
			// becomes −400, which also gives one rotation and a remainder of −40, since C# % keeps
			// the sign.
			double phaseOffset = phaseOffsetDeg * 10;

			// Determine how many full 360 degree rotations to do first using
			// max delta phase steps (32768 counts)
			int rotationsCount = Math.Abs((int)(phaseOffset / 360.0));
			double tempPhase = phaseOffset;
			tempPhase = tempPhase % 360.0;

			// To maximize sensitivity, run backward if less than zero
			if (phaseOffset < 0.0) 
				m_FracN.DeltaPhase = 32767;	
			else
				m_FracN.DeltaPhase = 32768;	

			int i;
			for (i = 0; i < rotationsCount; i++)
			{
				StrobePrestoDeltaPhase();

				// The service does not need to be so fast, so sleep to give
				// other threads an opportunity to run.
				Thread.Sleep(1);
			}

			// The remainder goes to the accumulator, and one final strobe applies it.
			SetRefPrestoDeltaAccumulator(tempPhase);

			StrobePrestoDeltaPhase();
		}

		/// <summary>
		/// Converts the remainder to a 32767-per-turn count. Example: 40 gives 40/360 × 32767 ≈
		/// 3640.8, rounded to 3641; masking the low 4 bits gives 3632, written as −3632.
		/// </summary>
		protected virtual void SetRefPrestoDeltaAccumulator(double phaseOffset)
		{
			uint tempDeltaAux = 0;
			double tempAbsPhase = Math.Abs(phaseOffset) / 360.0;

			Int32 tempSign;
			// The sign is inverted relative to the input: a positive remainder writes a negative
			// count and a negative remainder a positive one.
			if (phaseOffset < 0.0)
			{
				tempSign = 1;
			}
			else
			{
				tempSign = -1;
			}

			tempDeltaAux = Convert.ToUInt32(tempAbsPhase * 32767.0);

			// Mask off the 4 LSBs.
			tempDeltaAux = tempDeltaAux & 0xFFFFFFF0;
			m_FracN.DeltaPhase = Convert.ToInt32(tempDeltaAux) * tempSign;
		}

		/// <summary>
		/// Silently skipped when no FracN was found in Bind.
		/// </summary>
		protected virtual void StrobePrestoDeltaPhase()
		{
			if (m_FracN != null)
			{
				m_FracN.StrobePhaseAccumulator();
			}
		}

		/// <summary>
		/// Only row 1 of the timebase cal file updates the DAC. The update goes through the setter,
		/// so it is dropped while the pulse reference is active.
		/// </summary>
		protected virtual void Timebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
		{
			if (e.Index == (int)EepromCalDataEnum.Timebase10MHzFreqDACIndex)
			{
				InternalTimebaseDacValue = (UInt32)e.Value;
			}
		}
		protected virtual void ProgramDividerAndPresto()
		{
			// Switches on the stored source, so SetTimebaseState must store the new source before
			// calling this.
			switch (TimebaseSelection)
			{
				default:
					return;
				case TimebaseSource.InternalReference:
				case TimebaseSource.ExternalPulseReference:
					// Internal and pulse sources divide the 10 MHz by 2, giving a 5 MHz phase
					// detector. FracN is set up with a 5 MHz reference and a 100 MHz start.
					ReferenceDivider = 2;
					ReferenceLOFracNSweepInfo fracNSweepInfo = new ReferenceLOFracNSweepInfo(InitialRefFreq);
					fracNSweepInfo.Start.Freq = InitialStartFreq;
					if (m_FracN != null)
						m_FracN.SetupSweep(fracNSweepInfo);

					m_PhaseDetFreq = 10.0e6 / ReferenceDivider;
					break;
				case TimebaseSource.ExternalReference:
					// External example: 10 MHz gives divider 2 and 5 MHz, while 13 MHz gives
					// divider 3 and about 4.333 MHz. FracN is given that phase-detector frequency
					// as its reference.
					ReferenceDivider = FindFreqDividerNumber(ExternalReferenceFrequency);
					m_PhaseDetFreq = ExternalReferenceFrequency / ReferenceDivider;
					fracNSweepInfo = new ReferenceLOFracNSweepInfo(m_PhaseDetFreq);
					fracNSweepInfo.Start.Freq = InitialStartFreq;
					if (m_FracN != null)
						m_FracN.SetupSweep(fracNSweepInfo);
					break;
				case TimebaseSource.AutoSenseExternalReference:	//nothing to do for this one, just cannot forget it.
					break;
			}
		}

		/// <summary>
		/// A no-op when the VCXOLoopBandwidth cal file is not available.
		/// </summary>
		protected void Store100MHzTuneVoltage(double arg)
		{
			// timebase calibration file support
			BasicCalFile VCXOTimebaseCalFile = AlignDataFactory.Instance.GetCalFile("VCXOLoopBandwidth") as BasicCalFile;

			if (VCXOTimebaseCalFile != null)
			{
				VCXOTimebaseCalFile.SetValue(1, arg, true);
			}
		}

		/// <summary>
		/// Converts the loop-bandwidth target into a dB value. It then picks the nearest entry from
		/// the two cal tables, and the chosen slot index plus one becomes the gain.
		/// </summary>
		protected virtual void Calculate100MHZPllGainSetting(double phaseDetectorFreq)
		{
			// Example with a 5 MHz phase detector, the 15 bandwidth target and the default slope
			// 170: 20 × 15 / 136 ≈ 2.206. Dividing by 4.44 and 1.305 gives ≈ 0.381, and 20·log10
			// gives ≈ −8.39.
			double value = 100.0e6 / phaseDetectorFreq * m_Target100MHzLoopBW / (.8*DetermineSlopeAtTuneVoltage());

			value = value / 4.44;
			value = value / 1.3050;
			value = 20.0 * System.Math.Log10(value);

			// gain[i] = i + 1, and the search starts at slot 1, so the chosen gain falls in 2–7.
			int[] gain = new int[7];
			for (int i = 0; i < gain.Length; i++)
			{
				gain[i] = i+1;
			}

			RatioIndex lowRange = FindBestRatioLowRange(value);
			RatioIndex highRange = FindBestRatioHighRange(value);

			// Picks the table whose best entry is strictly closer to the target. On a tie, range 1
			// wins.
			if (lowRange.Ratio < highRange.Ratio)
			{
				Ref100MHZPllGainRange = 0;
				Ref100MHZPllGain = gain[lowRange.Index];
			}
			else
			{
				Ref100MHZPllGainRange = 1;
				Ref100MHZPllGain = gain[highRange.Index];
			}
		}

		protected virtual void WaitForInternal10MHzPower()
		{
		}

		/// <summary>
		/// Derivative of the tuning polynomial at the cached tune voltage, Σ i·c[i]·v^(i−1).
		/// Example: c = {c0, 2, 3} at v = 1 gives 2 + 6 = 8.
		/// </summary>
		protected virtual double DetermineSlopeAtTuneVoltage()
		{
			double slope = 0.0;
			double voltage = RefVCXOTuneVoltage;
			int power = 1;

			for (int i = 1; i < m_TuningCurveCoefficients.Length; i++)
			{
				slope += m_TuningCurveCoefficients[i] * power * System.Math.Pow(voltage, (power - 1));
				power++;
			}

			//Default result if slope is zero.
			if (slope == 0.0 || voltage == 0.0)
			{
				// Fallback slope used when the coefficients give zero, or when the tune voltage is
				// still 0.
				return 170;
			}
			else
			{
				return slope;
			}
		}

		/// <summary>
		/// Leaves the multiplexer on the selected channel, and always samples channel 0.
		/// </summary>
		protected virtual double ReadDiagADC(int diagMuxSelection, double scalingValue)
		{
			uint adcCount = 0;

			DiagMuxLatch.Set(diagMuxSelection);
			DiagADCChan0Latch.Get(ref adcCount);

			return adcCount * DiagADCCountToVoltScaling * scalingValue;
		}

		/// <summary>
		/// Same mux-and-sample sequence as ReadDiagADC, but returns the raw count with no scaling.
		/// </summary>
		protected virtual uint ReadDiagADCRaw(int diagMuxSelection)
		{
			uint adcCount = 0;

			DiagMuxLatch.Set(diagMuxSelection);
			DiagADCChan0Latch.Get(ref adcCount);

			return (adcCount);
		}
		#region Event Handlers

		private void VCXOPllGainRangeLowRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double value = e.Value;

			// Only rows 1–6 are stored. Row 0 and out-of-range rows are ignored, which keeps slot
			// 0 at zero.
			if (m_rangeZeroValues != null && index > 0 && index < m_rangeZeroValues.Length)
			{
				m_rangeZeroValues[index] = value;
			}
		}

		private void VCXOPllGainRangeHighRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double value = e.Value;

			if (m_rangeOneValues != null && index > 0 && index < m_rangeOneValues.Length)
			{
				m_rangeOneValues[index] = value;
			}
		}

		/// <summary>
		/// Rows map to 0 temperature, 1 adjust time, 2 long-chassis target, 3 fine delay and 4
		/// short-chassis target. Only fine delay is used directly by the next alignment; the
		/// targets wait for Init.
		/// </summary>
		private void PrestoDeltaPhaseRowchanged(object sender, CalFileChangedEventArgs e)
		{
			if (e.Index == 0)
			{

				Temp10MHzOutputAdjust = (double)e.Value;
			}
			if (e.Index == 1)
			{

				DateTime10MHzOutputAdjust = (double)e.Value;
			}
			if (e.Index == 2)
			{

				m_refPrestoDeltaPhaseTargetLongChassis = (double)e.Value;
			}
			if (e.Index == 3)
			{

				m_fineDelayAdjust = (double)e.Value;
			}
			if (e.Index == 4)
			{

				m_refPrestoDeltaPhaseTargetShortChassis = (double)e.Value;
			}
		}

		/// <summary>
		/// Stores the range for the next SetFrequencyRefCapabilities call. It does not republish by
		/// itself.
		/// </summary>
		private void HwCapabilitiesRowChanged(object sender, HwCapabilitiesChangedEventArgs e)
		{
			if ( e != null)
			{
				m_MinExtRefFreq = e.Row.MinExtRefFreq;
				m_MaxExtRefFreq = e.Row.MaxExtRefFreq;
			}
		}
		#endregion


		#region Cal File Interface
		/// <summary>
		/// Dispatches on the file numbers in EepromCalDataEnum. Unknown numbers are only traced,
		/// not treated as errors.
		/// </summary>
		public override void WriteCalFile(int fileN, BasicCalFile file)
		{
			switch (fileN)
			{
				case (int)EepromCalDataEnum.TimebaseFreqFileNum:
					Write10MHzFreqDACAdjust(file);
					break;

				case (int)EepromCalDataEnum.PotsAdjustFileNum:
					WritePotsAdjust(file);
					break;

				case (int)EepromCalDataEnum.FaultDetectiveFileNum:
					WriteFaultDetectiveData(file, this.RefFaultDetLatch);
					break;

				case (int)EepromCalDataEnum.LoPhaseDetSenseFileNum:
					WriteLoPhaseDetSenseAdjust(file);
					break;

				default:
					PhysicsTrace.Trace(TraceEventType.Information, String.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
					break;
			}
		}

		public override void ReadCalFile(int fileN, BasicCalFile file)
		{
			switch (fileN)
			{
				case (int)EepromCalDataEnum.TimebaseFreqFileNum:
					Read10MHzFreqDACAdjust(file);
					break;

				case (int)EepromCalDataEnum.PotsAdjustFileNum:
					ReadPotsAdjust(file);
					break;

				case (int)EepromCalDataEnum.FaultDetectiveFileNum:
					ReadFaultDetectiveData(file, this.RefFaultDetLatch);
					break;

				case (int)EepromCalDataEnum.LoPhaseDetSenseFileNum:
					ReadLoPhaseDetSenseAdjust(file);
					break;

				default:
					PhysicsTrace.Trace(TraceEventType.Information, String.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported", fileN));
					break;
			}
		}

		/// <summary>
		/// Needs exactly two rows, 0 for DateTime and 1 for the DAC word. Any other row index
		/// throws before anything is written.
		/// </summary>
		protected void Write10MHzFreqDACAdjust(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 2)
			{
				throw new Exception(String.Format("GenovaFrequencyReference::Write10MHzFreqDACAdjust: {0}; DataTable count error", file.FileName));
			}

			FreqDacData eepromData = new FreqDacData(this.Ref10MHzFreqDACAdjustLatch);
			double itemValue;

			foreach (int indx in file.Indices)
			{
				itemValue = file.GetValue(indx);

				switch ((EepromCalDataEnum)indx)
				{
					case 0:
						{
							eepromData.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(itemValue, EepromConverter.EepromDataType.UInt64);

							break;
						}

					case EepromCalDataEnum.Timebase10MHzFreqDACIndex:
						{
							// Stores the DAC in network order through the short overload. On a
							// little-endian host, 0x1234 lands in EEPROM as bytes 0x12 then 0x34.
							eepromData.FreqDac = (ushort)IPAddress.HostToNetworkOrder((short)((ushort)itemValue));
							break;
						}

					default:
						{
							throw new Exception(String.Format("GenovaFrequencyReference::Write10MHzFreqDACAdjust: {0}; DataTable overflow", file.FileName));
						}
				}
			}

			// The checksum is computed over the already swapped bytes, then stored in network
			// order itself.
			eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeCheckSum());
			eepromData.Write();
		}

		/// <summary>
		/// Verifies the checksum before touching the file, so a corrupt record throws and leaves
		/// the file unchanged.
		/// </summary>
		protected virtual void Read10MHzFreqDACAdjust(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 2)
			{
				throw new Exception(String.Format("GenovaFrequencyReference::Read10MHzFreqDACAdjust: {0}; DataTable count error", file.FileName));
			}

			FreqDacData eepromData = new FreqDacData(this.Ref10MHzFreqDACAdjustLatch);
			eepromData.Read();

			// Operate on unwrapped value
			if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) != eepromData.ComputeCheckSum())
				throw new Exception(String.Format("GenovaFrequencyReference::Read10MHzFreqDACAdjust: {0} Checksum failure", this.Ref10MHzFreqDACAdjustLatch.Name));

			// Find the field with a matching index and return type to assign
			foreach (int index in file.Indices)
			{
				switch ((EepromCalDataEnum)index)
				{
					case 0:
						{
							file[index] = EepromConverter.ConvertEepromDataToCalData(eepromData.DateTime);
							break;
						}

					case EepromCalDataEnum.Timebase10MHzFreqDACIndex:
						{
							// The word goes in as UInt16Field and is swapped through Int16Field,
							// because IPAddress offers no unsigned overload. This undoes the
							// write-side swap.
							Int16ToUInt16 inputData = new Int16ToUInt16();
							inputData.UInt16Field = eepromData.FreqDac;
							inputData.Int16Field = IPAddress.NetworkToHostOrder(inputData.Int16Field);
							file[index] = (double)inputData.UInt16Field;
							break;
						}

					default:
						{
							throw new Exception(String.Format("GenovaFrequencyReference::Read10MHzFreqDACAdjust: {0}; DataTable overflow", file.FileName));
						}
				}
			}
		}

		/// <summary>
		/// Same two-row contract as the timebase DAC. Row 1 is a fraction stored as an integer
		/// scaled by 10000.
		/// </summary>
		protected virtual void WriteLoPhaseDetSenseAdjust(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 2)
			{
				throw new Exception(String.Format("GenovaFrequencyReference::WriteLoPhaseDetSenseAdjust: {0}; DataTable count error", file.FileName));
			}

			LoPhaseDetSenseData eepromData = new LoPhaseDetSenseData(this.RefLoPhaseDetSenseLatch);
			double itemValue;

			foreach (int indx in file.Indices)
			{
				itemValue = file[indx];

				switch ((EepromCalDataEnum)indx)
				{
					case 0:
						{
							eepromData.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(itemValue, EepromConverter.EepromDataType.UInt64);

							break;
						}

					case EepromCalDataEnum.LoPhaseDetSenseIndex:
						{
							Int16ToUInt16 tempInt16ToUInt16 = new Int16ToUInt16();
							// Scales by 10000 with rounding, so 0.12345 becomes 1235 and reads
							// back as 0.1235. Only values up to 6.5535 fit the 16-bit field.
							tempInt16ToUInt16.UInt16Field = (ushort)((itemValue * 10000) + 0.5);
							tempInt16ToUInt16.Int16Field = IPAddress.HostToNetworkOrder(tempInt16ToUInt16.Int16Field);
							eepromData.LoPhaseDetSense = tempInt16ToUInt16.UInt16Field;
							break;
						}

					default:
						{
							throw new Exception(String.Format("GenovaFrequencyReference::WriteLoPhaseDetSenseAdjust: {0}; DataTable overflow", file.FileName));
						}
				}
			}

			eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeCheckSum());
			eepromData.Write();
		}

		/// <summary>
		/// Checksum-verified read, mirroring WriteLoPhaseDetSenseAdjust.
		/// </summary>
		protected virtual void ReadLoPhaseDetSenseAdjust(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 2)
			{
				throw new Exception(String.Format("GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0}; DataTable count error", file.FileName));
			}

			LoPhaseDetSenseData eepromData = new LoPhaseDetSenseData(this.RefLoPhaseDetSenseLatch);
			eepromData.Read();

			// Operate on unwrapped value
			if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) != eepromData.ComputeCheckSum())
				throw new Exception(String.Format("GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0} Checksum failure", this.RefLoPhaseDetSenseLatch.Name));

			// Find the field with a matching index and return type to assign
			foreach (int indx in file.Indices)
			{
				if (indx == 0)
					file[indx] = EepromConverter.ConvertEepromDataToCalData(eepromData.DateTime);
				else if (indx == (int)EepromCalDataEnum.LoPhaseDetSenseIndex)
				{
					Int16ToUInt16 inputData = new Int16ToUInt16();

					inputData.UInt16Field = eepromData.LoPhaseDetSense;
					inputData.Int16Field = IPAddress.NetworkToHostOrder(inputData.Int16Field);
					file[indx] = (double)inputData.UInt16Field / 10000;
				}
				else
				{
					throw new Exception(String.Format("GenovaFrequencyReference::ReadLoPhaseDetSenseAdjust: {0}; DataTable overflow", file.FileName));
				}
			}
		}

		/// <summary>
		/// Needs five rows: DateTime and four pots. Each pot value is cast to a byte, truncating
		/// any fraction.
		/// </summary>
		private void WritePotsAdjust(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 5)
			{
				throw new Exception(String.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable count error", file.FileName));
			}

			PotsData eepromData = new PotsData(this.RefPotsAdjustLatch);
			double itemValue;

			foreach (int indx in file.Indices)
			{
				itemValue = file[indx];

				switch ((EepromCalDataEnum)indx)
				{
					case 0:
						{
							eepromData.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(itemValue, EepromConverter.EepromDataType.UInt64);
							break;
						}

					case EepromCalDataEnum.RefLOCenteringPotIndex:
						{
							eepromData.RefLoCenterPot = (byte)itemValue;
							break;
						}

					case EepromCalDataEnum.LOMultALCLevelPotIndex:
						{
							eepromData.LoMultAlcLevelPot = (byte)itemValue;
							break;
						}

					case EepromCalDataEnum.LODROALCLevelPotIndex:
						{
							eepromData.LoDroAlcLevelPot = (byte)itemValue;
							break;
						}

					case EepromCalDataEnum.RefCWALCLevelPotIndex:
						{
							eepromData.RefCwAlcLevelPot = (byte)itemValue;
							break;
						}

					default:
						{
							throw new Exception(String.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable overflow", file.FileName));
						}
				}
			}

			// The full 14-byte checksum is computed before the writes below and covers all four
			// pot bytes.
			eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeFullChecksum());

			// Each pot also goes to its own pot EEPROM at offset LO100MHZCENTERPOTVALUE. Init
			// later reads these bytes back as working DAC values.
			Ref100MHZVCXOTankEeprom.Set(LO100MHZCENTERPOTVALUE, new byte[] { eepromData.RefLoCenterPot }, 0);

			Ref4800MHZREFALCEeprom.Set(LO100MHZCENTERPOTVALUE, new byte[] { eepromData.LoMultAlcLevelPot }, 0);

			Ref4800MHZDROALCEeprom.Set(LO100MHZCENTERPOTVALUE, new byte[] { eepromData.LoDroAlcLevelPot }, 0);

			Ref300MHZALCEeprom.Set(LO100MHZCENTERPOTVALUE, new byte[] { eepromData.RefCwAlcLevelPot }, 0);

			// The record itself is written last, after all four pot EEPROMs.
			eepromData.Write();
		}

		/// <summary>
		/// The record's pot bytes are replaced with the live pot EEPROM contents before
		/// verification. The checksum therefore validates the pot EEPROMs against the stored
		/// record.
		/// </summary>
		private void ReadPotsAdjust(BasicCalFile file)
		{
			if (file.Indices == null || file.Indices.Count != 5)
			{
				throw new Exception(String.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable count error", file.FileName));
			}

			PotsData eepromData = new PotsData(this.RefPotsAdjustLatch);
			eepromData.Read();

			// One buffer is reused for all four reads, each copied out before the next read.
			byte[] byteData = new byte[1];
			Ref100MHZVCXOTankEeprom.Get(LO100MHZCENTERPOTVALUE, byteData,0);
			eepromData.RefLoCenterPot = byteData[0];

			Ref4800MHZREFALCEeprom.Get(LO100MHZCENTERPOTVALUE, byteData,0);
			eepromData.LoMultAlcLevelPot = byteData[0];

			Ref4800MHZDROALCEeprom.Get(LO100MHZCENTERPOTVALUE, byteData, 0);
			eepromData.LoDroAlcLevelPot = byteData[0];

			Ref300MHZALCEeprom.Get(LO100MHZCENTERPOTVALUE, byteData, 0);
			eepromData.RefCwAlcLevelPot = byteData[0];

			// Operate on unwrapped value
			if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) != eepromData.ComputeFullChecksum())
			{
				// A record that matches only the 10-byte checksum is accepted and rewritten with
				// the 14-byte checksum. Failing both checks throws.
				if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) == eepromData.ComputeCheckSum())
				{
					eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeFullChecksum());
					eepromData.Write();
				}
				else
					throw new Exception(String.Format("GenovaFrequencyReference::ReadPotsAdjust: {0} Checksum failure", this.RefPotsAdjustLatch.Name));
			}

			// Find the field with a matching index and return type to assign
			foreach (int indx in file.Indices)
			{
				switch ((EepromCalDataEnum)indx)
				{
					case 0:
						{
							file[indx] = EepromConverter.ConvertEepromDataToCalData(eepromData.DateTime);
							break;
						}

					case EepromCalDataEnum.RefLOCenteringPotIndex:
						{
							file[indx] = (double)eepromData.RefLoCenterPot;
							break;
						}

					case EepromCalDataEnum.LOMultALCLevelPotIndex:
						{
							file[indx] = (double)eepromData.LoMultAlcLevelPot;
							break;
						}

					case EepromCalDataEnum.LODROALCLevelPotIndex:
						{
							file[indx] = (double)eepromData.LoDroAlcLevelPot;
							break;
						}

					case EepromCalDataEnum.RefCWALCLevelPotIndex:
						{
							file[indx] = (double)eepromData.RefCwAlcLevelPot;
							break;
						}

					default:
						{
							throw new Exception(String.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable overflow", file.FileName));
						}
				}
			}
		}
		#endregion //Cal File Interface

		/// <summary>
		/// Linear nearest-match search over slots 1–6. The strict comparison keeps the first slot
		/// on ties, and with an empty table every distance is the same.
		/// </summary>
		private RatioIndex FindBestRatioLowRange(double gainValue)
		{
			RatioIndex retVal = new RatioIndex();
			double temp = 0;

			for (int i = 1; i < m_rangeZeroValues.Length; i++)
			{
				if (i == 1)
				{
					retVal.Index = i;
					retVal.Ratio = System.Math.Abs(gainValue - m_rangeZeroValues[i]);
				}
				else
				{
					temp = System.Math.Abs(gainValue - m_rangeZeroValues[i]);
					if (retVal.Ratio > temp)
					{
						retVal.Ratio = temp;
						retVal.Index = i;
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Same search as FindBestRatioLowRange, run over the range-1 table.
		/// </summary>
		private RatioIndex FindBestRatioHighRange(double gainValue)
		{
			RatioIndex retVal = new RatioIndex();
			double temp = 0;

			for (int i = 1; i < m_rangeOneValues.Length; i++)
			{
				if (i == 1)
				{
					retVal.Index = i;
					retVal.Ratio = System.Math.Abs(gainValue - m_rangeOneValues[i]);
				}
				else
				{
					temp = System.Math.Abs(gainValue - m_rangeOneValues[i]);
					if (retVal.Ratio > temp)
					{
						retVal.Ratio = temp;
						retVal.Index = i;
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Find the smallest divider that brings the external reference
		/// down to the 5 MHz phase detector frequency or below
		/// </summary>
		private int FindFreqDividerNumber(double externalRefFreq)
		{
			// Stays 1 only when even /16 exceeds 5 MHz, for example 100 MHz, since 100/16 = 6.25.
			// Any input of 10 MHz or less returns 2, never 1.
			int divider = 1;

			// The first j that brings the frequency to 5 MHz or below wins. For example, 13 MHz
			// gives j = 3 (≈ 4.33 MHz) and 80 MHz gives j = 16.
			for (int j = 2; j <= 16; j++)
			{
				if (((externalRefFreq / j) <= InitialRefFreq))
				{
					divider = j;
					break;
				}
			}

			return divider;
		}

        /// <summary>
        /// Both selections read offset LO100MHZCENTERPOTVALUE of their EEPROM.
        /// </summary>
        private int ReadDigitalPotEEPROM(int digPotSelection)
		{
			byte[] potValue = new byte[1];
			switch (digPotSelection)
			{
				case LO100MHZCENTERPOTVALUE:
					{
						Ref100MHZVCXOTankEeprom.Get(LO100MHZCENTERPOTVALUE, potValue,0);
						break;
					}

				case ALC300MHZPOTVALUE:
					{
						Ref300MHZALCEeprom.Get(LO100MHZCENTERPOTVALUE, potValue, 0);
						break;
					}
			}

			// An unrecognised selection reads nothing and returns 0, the buffer's default.
			return potValue[0];
		}
	}
}
