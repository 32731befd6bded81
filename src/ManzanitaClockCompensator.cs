/*
 * Keeps a set of ADC clock-timing settings in a cal file of doubles and pushes them into the ADC's
 * timing registers. Each timing setting occupies a pair of adjacent slots, a compensated value
 * followed by its default, and the compensation state picks which half of every pair Synchronize
 * writes. Bind must run before Init, which hooks the cal file's change event so that an edit to
 * the active half of a pair reaches hardware at once. The typed properties and indexed accessors
 * read and write slots directly. RevertToDefaults copies every default over its value and then
 * resynchronizes once.
 */
using System;
using System.Linq;
using Agilent.PhysicsServices;
using Agilent.Physics.HardwareManager;
using System.Diagnostics.CodeAnalysis;
using Agilent.Physics;
using Agilent.PhysicsServices.state;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	[CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.AdcCompensator,
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)
	]
	public class ManzanitaClockCompensator : Compensator
	{
		/// <summary>
		/// Each member's numeric value is its slot in the cal file: RealignmentInterval is 0,
		/// RefDelayAdj is 3 and CkPhaseRefDelayDefault is 58. From RefDelayAdj through
		/// CkPhaseRefDelayDefault, every odd slot is a value and the even slot after it is its
		/// default. RevertToDefaults, Synchronize and the change handler all do arithmetic on this
		/// layout, so members in that range must not be reordered or inserted.
		/// </summary>
		private enum CalFileIndex
		{
			RealignmentInterval,
			DualVoltmeterAlignmentAverages,
			ClockAlignmentAverages,
			RefDelayAdj,
			RefDelayAdjDefault,
			Ck2gDDACDel,
			Ck2gDDACDelDefault,
			Ck1gDDMxDelay,
			Ck1gDDMxDelayDefault,
			Ck2gInBias,
			Ck2gInBiasDefault,
			TH1SwDC,
			TH1SwDCDefault,
			TH1CmDC,
			TH1CmDCDefault,
			Ck2gTH1CmDel,
			Ck2gTH1CmDelDefault,
			Th2Duty,
			Th2DutyDefault,
			/// <summary>
			/// The indexed groups place item i at base + 2*i, with its default one slot later:
			/// Ck6mDelay_0 is slot 19, Ck6mDelay_1 is 19 + 2 = 21, and its default is 22.
			/// </summary>
			Ck6mDelay_0,
			Ck6mDelayDefault_0,
			Ck6mDelay_1,
			Ck6mDelayDefault_1,
			Ck3mADCDelay_0,
			Ck3mADCDelayDefault_0,
			Ck3mADCDelay_1,
			Ck3mADCDelayDefault_1,
			Ck3mADCDelay_2,
			Ck3mADCDelayDefault_2,
			Ck3mADCDelay_3,
			Ck3mADCDelayDefault_3,
			Ck3mADCDelay_4,
			Ck3mADCDelayDefault_4,
			Ck3mADCDelay_5,
			Ck3mADCDelayDefault_5,
			Ck3mADCDelay_6,
			Ck3mADCDelayDefault_6,
			Ck3mADCDelay_7,
			Ck3mADCDelayDefault_7,
			Ck3mTH2Delay_0,
			Ck3mTH2DelayDefault_0,
			Ck3mTH2Delay_1,
			Ck3mTH2DelayDefault_1,
			Ck3mTH2Delay_2,
			Ck3mTH2DelayDefault_2,
			Ck3mTH2Delay_3,
			Ck3mTH2DelayDefault_3,
			Ck3mTH2Delay_4,
			Ck3mTH2DelayDefault_4,
			Ck3mTH2Delay_5,
			Ck3mTH2DelayDefault_5,
			Ck3mTH2Delay_6,
			Ck3mTH2DelayDefault_6,
			Ck3mTH2Delay_7,
			Ck3mTH2DelayDefault_7,
			Ck3mSXClkDelay,
			Ck3mSXClkDelayDefault,
			CkPhaseRefDelay,
			CkPhaseRefDelayDefault,
			/// <summary>
			/// From this slot (59) on, entries are single values without a default partner. They
			/// lie outside the range the change handler reacts to, so editing them never triggers a
			/// hardware write.
			/// </summary>
			TH1SamplingClockDutyCycleLowerLimit,
			TH1SamplingClockDutyCycleUpperLimit,
			TH1CompensationClockDutyCycleLowerLimit,
			TH1CompensationClockDutyCycleUpperLimit,
			TH1SamplingClockMeasurementRangeLowerLimit,
			TH1SamplingClockMeasurementRangeUpperLimit,
			TH1SamplingClockTH2SamplingClockMeasurementRangeLowerLimit,
			TH1SamplingClockTH2SamplingClockMeasurementRangeUpperLimit,
			Ck3mTh2DelayBackOff,
			ChopClockTH2SamplingClockMeasurementCliff,
			ChopClockTH2SamplingClockCliffOffset,
			SliceToSliceMaxTries,
			SliceToSlicePreferredThreshold,
			SliceToSliceSpreadOverallThreshold,
			SliceToSliceSearchRangeStart,
			SliceToSliceSearchRangeStop,
			TH2toADCThreshold,
			TH2toADCBackoff,
			ClockAlignmentGood,
			SeasoningTime,
			SliceToSliceThresholdStart,
			SliceToSliceThresholdStop,
			SliceToSliceThresholdStep,
			SliceToSliceSpreadSliceThreshold,
			SliceToSliceTrustThreshold,
			SliceToSliceFineSearchRange,
			PowerDetectorSizeExponent,
			SliceToSliceGoodDacSpread,
			SliceToSliceBestDacSpread,
		};

		#region PROPERTIES
		/// <summary>
		/// Properties are typed views over the cal file's double slots. The integer getters use
		/// Convert, which rounds to the nearest integer, with halves going to even so 2.5 reads as
		/// 2. Convert throws OverflowException when the result does not fit, for example a negative
		/// slot read through a uint property.
		/// </summary>
		public double ReAlignmentInterval
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.RealignmentInterval];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.RealignmentInterval] = value;
			}
		}

		/// <summary>
		/// Convert.ToByte accepts only values that round into 0 to 255 and throws for anything
		/// else.
		/// </summary>
		public byte DualVoltmeterAlignmentAverages
		{
			get
			{
				return Convert.ToByte(this.m_calFile[(int)CalFileIndex.DualVoltmeterAlignmentAverages]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.DualVoltmeterAlignmentAverages] = value;
			}
		}

		public byte ClockAlignmentAverages
		{
			get
			{
				return Convert.ToByte(this.m_calFile[(int)CalFileIndex.ClockAlignmentAverages]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.ClockAlignmentAverages] = value;
			}
		}

		/// <summary>
		/// Writing a paired timing slot does not touch hardware directly. After Init has hooked the
		/// change event, the write reaches the registers only through
		/// ManzanitaClockAlignmentItemChanged, and only when it is the half of the pair the current
		/// state uses.
		/// </summary>
		public uint RefDelayAdj
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.RefDelayAdj]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.RefDelayAdj] = value;
			}
		}

		public uint RefDelayAdjDefault
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.RefDelayAdjDefault]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.RefDelayAdjDefault] = value;
			}
		}

		public uint Ck1gDDMxDelay
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck1gDDMxDelay]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Ck1gDDMxDelay] = value;
			}
		}

		public uint Ck1gDDMxDelayDefault
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck1gDDMxDelayDefault]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Ck1gDDMxDelayDefault] = value;
			}
		}

		public uint Ck2gDDACDel
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck2gDDACDel]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Ck2gDDACDel] = value;
			}
		}

		public uint Ck2gDDACDelDefault
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck2gDDACDelDefault]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Ck2gDDACDelDefault] = value;
			}
		}

		public int Ck2gInBias
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.Ck2gInBias]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Ck2gInBias] = value;
			}
		}

		public int Ck2gInBiasDefault
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.Ck2gInBiasDefault]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Ck2gInBiasDefault] = value;
			}
		}

		public int TH1SwDC
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.TH1SwDC]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1SwDC] = value;
			}
		}

		public int TH1SwDCDefault
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.TH1SwDCDefault]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1SwDCDefault] = value;
			}
		}

		public int TH1CmDC
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.TH1CmDC]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1CmDC] = value;
			}
		}

		public int TH1CmDCDefault
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.TH1CmDCDefault]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1CmDCDefault] = value;
			}
		}

		public uint Ck2gTH1CmDel
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck2gTH1CmDel]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Ck2gTH1CmDel] = value;
			}
		}

		public uint Th2Duty
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Th2Duty]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Th2Duty] = value;
			}
		}

		public uint Th2DutyDefault
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Th2DutyDefault]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Th2DutyDefault] = value;
			}
		}

		public uint Ck3mSXClkDelay
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck3mSXClkDelay]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Ck3mSXClkDelay] = value;
			}
		}

		public uint Ck3mSXClkDelayDefault
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck3mSXClkDelayDefault]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Ck3mSXClkDelayDefault] = value;
			}
		}

		public uint CkPhaseRefDelay
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.CkPhaseRefDelay]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.CkPhaseRefDelay] = value;
			}
		}

		public uint CkPhaseRefDelayDefault
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.CkPhaseRefDelayDefault]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.CkPhaseRefDelayDefault] = value;
			}
		}

		public double TH1SamplingClockDutyCycleLowerLimit
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.TH1SamplingClockDutyCycleLowerLimit];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1SamplingClockDutyCycleLowerLimit] = value;
			}
		}

		public double TH1SamplingClockDutyCycleUpperLimit
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.TH1SamplingClockDutyCycleUpperLimit];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1SamplingClockDutyCycleUpperLimit] = value;
			}
		}

		public double TH1CompensationClockDutyCycleLowerLimit
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.TH1CompensationClockDutyCycleLowerLimit];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1CompensationClockDutyCycleLowerLimit] = value;
			}
		}

		public double TH1CompensationClockDutyCycleUpperLimit
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.TH1CompensationClockDutyCycleUpperLimit];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1CompensationClockDutyCycleUpperLimit] = value;
			}
		}

		public double TH1SamplingClockMeasurementRangeLowerLimit
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.TH1SamplingClockMeasurementRangeLowerLimit];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1SamplingClockMeasurementRangeLowerLimit] = value;
			}
		}

		public double TH1SamplingClockMeasurementRangeUpperLimit
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.TH1SamplingClockMeasurementRangeUpperLimit];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1SamplingClockMeasurementRangeUpperLimit] = value;
			}
		}

		public double TH1SamplingClockTH2SamplingClockMeasurementRangeLowerLimit
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.TH1SamplingClockTH2SamplingClockMeasurementRangeLowerLimit];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1SamplingClockTH2SamplingClockMeasurementRangeLowerLimit] = value;
			}
		}

		public double TH1SamplingClockTH2SamplingClockMeasurementRangeUpperLimit
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.TH1SamplingClockTH2SamplingClockMeasurementRangeUpperLimit];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH1SamplingClockTH2SamplingClockMeasurementRangeUpperLimit] = value;
			}
		}

		public int Ck3mTh2DelayBackOff
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.Ck3mTh2DelayBackOff]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.Ck3mTh2DelayBackOff] = value;
			}
		}

		public double ChopClockTH2SamplingClockMeasurementCliff
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.ChopClockTH2SamplingClockMeasurementCliff];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.ChopClockTH2SamplingClockMeasurementCliff] = value;
			}
		}

		public int ChopClockTH2SamplingClockCliffOffset
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.ChopClockTH2SamplingClockCliffOffset]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.ChopClockTH2SamplingClockCliffOffset] = value;
			}
		}

		public uint SliceToSliceMaxTries
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.SliceToSliceMaxTries]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceMaxTries] = value;
			}
		}

		public double SliceToSlicePreferredThreshold
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.SliceToSlicePreferredThreshold];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSlicePreferredThreshold] = value;
			}
		}

		public double SliceToSliceSpreadOverallThreshold
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.SliceToSliceSpreadOverallThreshold];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceSpreadOverallThreshold] = value;
			}
		}

		public double SliceToSliceSpreadSliceThreshold
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.SliceToSliceSpreadSliceThreshold];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceSpreadSliceThreshold] = value;
			}
		}

		public int SliceToSliceSearchRangeStart
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.SliceToSliceSearchRangeStart]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceSearchRangeStart] = value;
			}
		}

		public int SliceToSliceSearchRangeStop
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.SliceToSliceSearchRangeStop]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceSearchRangeStop] = value;
			}
		}

		public double SliceToSliceThresholdStart
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.SliceToSliceThresholdStart];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceThresholdStart] = value;
			}
		}

		public double SliceToSliceThresholdStop
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.SliceToSliceThresholdStop];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceThresholdStop] = value;
			}
		}

		public double SliceToSliceThresholdStep
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.SliceToSliceThresholdStep];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceThresholdStep] = value;
			}
		}

		public double SliceToSliceTrustThreshold
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.SliceToSliceTrustThreshold];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceTrustThreshold] = value;
			}
		}

		public int SliceToSliceFineSearchRange
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.SliceToSliceFineSearchRange]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceFineSearchRange] = value;
			}
		}

		public double SliceToSliceGoodDacSpread
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.SliceToSliceGoodDacSpread];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceGoodDacSpread] = value;
			}
		}

		public double SliceToSliceBestDacSpread
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.SliceToSliceBestDacSpread];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SliceToSliceBestDacSpread] = value;
			}
		}

		public int TH2toADCThreshold
		{
			get
			{
				return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.TH2toADCThreshold]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH2toADCThreshold] = value;
			}
		}

		public uint TH2toADCBackoff
		{
			get
			{
				return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.TH2toADCBackoff]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.TH2toADCBackoff] = value;
			}
		}

		/// <summary>
		/// Stored as 1 or 0. Any other stored value, even 0.999, reads as false. Synchronize checks
		/// this flag before it runs data-receiver alignment.
		/// </summary>
		public bool ClockAlignmentGood
		{
			get
			{
				return (this.m_calFile[(int)CalFileIndex.ClockAlignmentGood] == 1);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.ClockAlignmentGood] = value ? 1 : 0;
			}
		}

		public double SeasoningTime
		{
			get
			{
				return this.m_calFile[(int)CalFileIndex.SeasoningTime];
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.SeasoningTime] = value;
			}
		}

		public byte PowerDetectorSizeExponent
		{
			get
			{
				return Convert.ToByte(this.m_calFile[(int)CalFileIndex.PowerDetectorSizeExponent]);
			}
			set
			{
				this.m_calFile[(int)CalFileIndex.PowerDetectorSizeExponent] = value;
			}
		}


		/// <summary>
		/// Gets the current state.
		/// </summary>
		/// <value>The current state.</value>
		public override Boolean CompensationState
		{
			get
			{
				return this.m_CompensationState;
			}
			set
			{
				// BEWARE: because this is an API to the Hw/scpi layer we must handle it like state change
				// all other variables really are calFile backed setting the hardware state in the driver
				// so we get alignment history from PA, etc

				if (!(this.m_CompensationState == value))
				{
					// Only an actual change is stored and resynchronized, so setting the same
					// state twice causes no register traffic. The field must be updated before
					// Synchronize, because Synchronize picks the value or default half of each
					// pair from it.
					this.m_CompensationState = value;
					this.Synchronize();
				}
			}
		}

		#endregion PROPERTIES

		#region PUBLIC_METHODS
		public override void Bind(HardwareManager hwMgr)
		{
			// Both as casts yield null when the named hardware is missing or of another type.
			// Synchronize dereferences both fields without checks.
			this.m_manzanita = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
			this.m_dataReceiver = hwMgr.GetHardware("Aif255DataReceiver") as Aif255DataReceiver;
			// get calfile directly instead of going through SeasoningState.TriggerClockDescription because
			// we can bind before everything is initialized. We do not really know whether the calfile is good though
			this.m_calFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcClockAlignment");
		}

		/// <summary>
		/// Initializes the compensator.
		/// </summary>
		public override void Init()
		{
			// Relies on Bind having set m_calFile. From here on, every ItemChanged raised by the
			// cal file runs ManzanitaClockAlignmentItemChanged.
			this.m_skipSynchronize = false;
			this.m_calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ManzanitaClockAlignmentItemChanged);
		}

		public void RevertToDefaults()
		{
			// Mutes the change handler while the copies below run, so hardware is written once by
			// the final Synchronize rather than once per slot.
			this.m_skipSynchronize = true;
			// x visits every odd slot from RefDelayAdj (3) to CkPhaseRefDelay (57) and copies the
			// default at x + 1 over it. For example, slot 18 (Th2DutyDefault) is copied into 17
			// (Th2Duty). All twenty-eight pairs revert, while slots 0 to 2 and 59 onward stay
			// untouched.
			for (int x = 3; x <= 57; x += 2)
			{
				this.m_calFile[x] = this.m_calFile[x + 1];
			}

			this.m_skipSynchronize = false;
			// Called explicitly because the handler was muted during the copies. The compensation
			// state still decides which half of each pair is written, though both halves are now
			// equal.
			this.Synchronize();
		}

		/// <summary>
		/// Persists all via BasicCalFile.Update()
		/// </summary>
		public void UpdateDatabase()
		{
			// Nothing in this class writes the cal file back by itself. Changes made through the
			// properties, the indexed setters or RevertToDefaults stay in memory until this call.
			this.m_calFile.Update();
		}

		// CK6M delay setter/getter
		public void SetCk6mDelay(int index, uint value)
		{
			// Valid indexes are 0 and 1, matching the two Ck6mDelay pairs; index 1 writes slot 21.
			this.m_calFile[(int)CalFileIndex.Ck6mDelay_0 + 2 * index] = value;
		}

		/// <summary>
		/// Reads the value half of pair index, not the one Synchronize would choose, so the result
		/// ignores the compensation state.
		/// </summary>
		public uint GetCk6mDelay(int index)
		{
			return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck6mDelay_0 + 2 * index]);
		}

		public void SetCk6mDelayDefault(int index, uint value)
		{
			// Index 0 writes slot 20. While compensation is off, this default is the active half,
			// so the change handler pushes it to hardware.
			this.m_calFile[(int)CalFileIndex.Ck6mDelayDefault_0 + 2 * index] = value;
		}

		public uint GetCk6mDelayDefault(int index)
		{
			return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck6mDelayDefault_0 + 2 * index]);
		}

		// CK3M_ADC delay setter/getter
		public void SetCk3mADCDelay(int index, uint value)
		{
			// Valid indexes are 0 to 7, matching the eight ADC delay pairs; index 3 writes slot 23
			// + 6 = 29.
			this.m_calFile[(int)CalFileIndex.Ck3mADCDelay_0 + 2 * index] = value;
		}

		public uint GetCk3mADCDelay(int index)
		{
			return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck3mADCDelay_0 + 2 * index]);
		}

		public void SetCk3mADCDelayDefault(int index, uint value)
		{
			this.m_calFile[(int)CalFileIndex.Ck3mADCDelayDefault_0 + 2 * index] = value;
		}

		public uint GetCk3mADCDelayDefault(int index)
		{
			return Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck3mADCDelayDefault_0 + 2 * index]);
		}

		// CK3M_THRSHLD_II delay setter/getter
		public void SetCk3mTH2Delay(int index, int value)
		{
			// Unlike the other delay arrays, these values are signed. Valid indexes are 0 to 7;
			// index 7 writes slot 39 + 14 = 53.
			this.m_calFile[(int)CalFileIndex.Ck3mTH2Delay_0 + 2 * index] = value;
		}

		public int GetCk3mTH2Delay(int index)
		{
			return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.Ck3mTH2Delay_0 + 2 * index]);
		}

		public void SetCk3mTH2DelayDefault(int index, int value)
		{
			this.m_calFile[(int)CalFileIndex.Ck3mTH2DelayDefault_0 + 2 * index] = value;
		}

		public int GetCk3mTH2DelayDefault(int index)
		{
			return Convert.ToInt32(this.m_calFile[(int)CalFileIndex.Ck3mTH2DelayDefault_0 + 2 * index]);
		}

		#endregion PUBLIC_METHODS

		#region PRIVATE_METHODS
		/// <summary>
		/// Synchronizes the compensation state to the hardware.
		/// </summary>
		public void Synchronize()
		{
			// 0 selects the value half of each pair and 1 its default. With compensation off,
			// RefDelayAdj is read from slot 4 instead of slot 3.
			int index = m_CompensationState ? 0 : 1;

			// These assignments fill the register objects. The BufferChanged check below decides
			// whether anything is pushed to the device.
			this.m_manzanita.AnalogTimingRegister.RefDelayAdj.Value = Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.RefDelayAdj + index]);
			this.m_manzanita.AnalogTimingRegister.Ck2gDDACDel.Value = Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck2gDDACDel + index]);
			this.m_manzanita.AnalogTimingRegister.Ck1gDDMxDelay.Value = Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck1gDDMxDelay + index]);
			this.m_manzanita.AnalogTimingRegister.Ck2gInBias.Value = Convert.ToInt32(this.m_calFile[(int)CalFileIndex.Ck2gInBias + index]);
			this.m_manzanita.AnalogSpare0Register.Th1SwDC.Value = Convert.ToInt32(this.m_calFile[(int)CalFileIndex.TH1SwDC + index]);
			this.m_manzanita.AnalogSpare0Register.Th1CmDC.Value = Convert.ToInt32(this.m_calFile[(int)CalFileIndex.TH1CmDC + index]);
			this.m_manzanita.AnalogTimingRegister.Ck2gTH1CmDel.Value = Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck2gTH1CmDel + index]);
			// The single Th2Duty pair feeds both the p and n duty fields, so they always receive
			// the same value.
			this.m_manzanita.AnalogSpare4Register.Th2Dutyp.Value = Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Th2Duty + index]);
			this.m_manzanita.AnalogSpare4Register.Th2Dutyn.Value = Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Th2Duty + index]);

			// The slot for item i is base + 2*i + index. With compensation off, TH2 item 2 is read
			// from 39 + 4 + 1 = 44. The loop bound comes from the register array, while the enum
			// reserves eight TH2 pairs, two Ck6m pairs and eight ADC pairs.
			for (int i = 0; i < this.m_manzanita.AnalogTimingRegister.Ck3mTH2Delay.Items.Length; i++)
			{
				this.m_manzanita.AnalogTimingRegister.Ck3mTH2Delay.Items[i].Value = Convert.ToInt32(this.m_calFile[(int)CalFileIndex.Ck3mTH2Delay_0 + 2 * i + index]);
			}

			for (int i = 0; i < this.m_manzanita.AnalogTimingRegister.Ck6mDelay.Items.Length; i++)
			{
				this.m_manzanita.AnalogTimingRegister.Ck6mDelay.Items[i].Value = Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck6mDelay_0 + 2 * i + index]);
			}

			for (int i = 0; i < this.m_manzanita.AnalogTimingRegister.Ck3mADCDelay.Items.Length; i++)
			{
				this.m_manzanita.AnalogTimingRegister.Ck3mADCDelay.Items[i].Value = Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck3mADCDelay_0 + 2 * i + index]);
			}

			this.m_manzanita.AnalogTimingRegister.Ck3mSXClkDelay.Value = Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.Ck3mSXClkDelay + index]);
			this.m_manzanita.AnalogTimingRegister.CkPhaseRefDelay.Value = Convert.ToUInt32(this.m_calFile[(int)CalFileIndex.CkPhaseRefDelay + index]);

			// The device is written only when at least one of the three registers reports a
			// changed buffer. A Synchronize that stages nothing new skips the glitch-free write
			// and the data-receiver alignment.
			if (m_manzanita.AnalogTimingRegister.BufferChanged || m_manzanita.AnalogSpare4Register.BufferChanged ||
				m_manzanita.AnalogSpare0Register.BufferChanged)
			{
				// The three register writes sit between GlitchFreeMode on and off, and the Xsync
				// interface is resynchronized only after the mode is cleared. Keep this order when
				// adding registers.
				m_manzanita.GlitchFreeMode = true;
				m_manzanita.AnalogTimingRegister.Synchronize(false);
				m_manzanita.AnalogSpare4Register.Synchronize(false);
				m_manzanita.AnalogSpare0Register.Synchronize(false);
				m_manzanita.GlitchFreeMode = false;
				m_manzanita.SynchronizeXsyncInterface();

				// Data-receiver alignment runs only when the receiver is initialized and the cal
				// file marks clock alignment as good. Timing changes made before that point do not
				// start it.
				if (m_dataReceiver.Initialized && ClockAlignmentGood)
				{
					m_dataReceiver.ExecuteDataReceiverAlignment();
				}
			}
		}

		/// <summary>
		/// Handling changes to the cal file.
		/// </summary>
		private void ManzanitaClockAlignmentItemChanged(object sender, CalFileChangedEventArgs e)
		{
			// Odd slots give 0 (value) and even slots give 1 (default), matching Synchronize's
			// index: slot 17 gives 0 and 18 gives 1. Below slot 3 the remainder can be negative,
			// but the range check below excludes those slots.
			int index = (e.Index - 3) % 2; // calfile is storing entries pairs of state

			// Reacts only to the paired timing slots 3 to 58, and never while RevertToDefaults is
			// copying.
			if (!this.m_skipSynchronize && (e.Index) >= 3 && (e.Index) <= (int)CalFileIndex.CkPhaseRefDelayDefault)
			{
				// Resynchronizes only when the changed half is the one currently in hardware.
				// Editing a default while compensation is on, such as slot 18 with the state true,
				// is stored but not written.
				if ((this.m_CompensationState && (index == 0)) ||
					(!this.m_CompensationState && (index == 1)))
				{
					this.Synchronize();
				}
			}
		}
		#endregion PRIVATE_METHODS

		#region PRIVATE_FIELDS
		private ManzanitaAdc m_manzanita;
		private Aif255DataReceiver m_dataReceiver;
		/// <summary>
		/// Shared by every accessor and by Synchronize; assigned in Bind and holds all the slots
		/// listed in CalFileIndex.
		/// </summary>
		private BasicCalFile m_calFile;
		/// <summary>
		/// Set true only inside RevertToDefaults, and read by the change handler to skip per-slot
		/// hardware writes.
		/// </summary>
		private bool m_skipSynchronize;
		#endregion PRIVATE_FIELDS
	}
}
