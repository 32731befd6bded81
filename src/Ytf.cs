using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Xml.Serialization;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.Constants;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.ResourceManager;
using Agilent.Physics.HardwareStatistics;
using HADS.SigAcq;

namespace HADS
{
	// <summary>
	//  YTF base class, used as a base
	//  class for all three hardware YTF generations, 9217v1, 9217v2 and M9217wtf/M9036wtf.
	// <summary>
	public abstract class Ytf : Preselector
	{
		/// <summary>
		/// Time interval of one delay comp RAM entry in seconds.
		/// </summary>
		public const double DELAY_COMP_RAM_INTERVAL = 0.0001024;

		/// <summary>
		/// Span limit in Hz below which the YTF is stepped instead of swept.
		/// </summary>
		protected const double sm_steppedYtfSpanLimit = 1e+07;

		/// <summary>
		/// Number of entries in the delay comp RAM.
		/// </summary>
		public const int DELAY_COMP_RAM_SIZE = 512;

		/// <summary>
		/// Largest value that can be written to the delay comp RAM.
		/// </summary>
		public readonly ushort MAX_DELAY_COMP_RAM = (ushort)(Math.Pow(2d, 16d) - 1d);

		#region Abstract members

		/// <summary>
		/// YTF temperature change since the last alignment.
		/// </summary>
		public abstract double YtfTempDeltaSinceAlign { get; }

		/// <summary>
		/// Updates the two point coil temperature.
		/// </summary>
		public abstract void UpdateTwoPointCoilTemp();

		/// <summary>
		/// Writes a delay compensation coefficient to its latch.
		/// </summary>
		protected abstract void SetDelayCompLatch(int value, int band, Ytf.DelayCoefficientType type, bool backedUpToStart);

		/// <summary>
		/// Finds the index of the delay compensation coefficient latch.
		/// </summary>
		protected abstract int FindDelayCompLatchIndex(int band, Ytf.DelayCoefficientType type, bool backedUpToStart);

		#endregion

		#region Constructors and destructors

			//
		// <summary>
		// Default copy constructor
		// </summary>
		public Ytf()
		{
			PhysicsTrace.Trace(TraceEventType.Information, "Constructing YTF object");
			m_tuningOffsetLookupTableDataSize = 64;
			m_postDehysteresisSettlingTimeDataSize = 64;
			m_tuningTemperatureErrorsDataSize = 23;
			m_firstSegmentWithPreselectorInfo = false;
			// These defaults apply until rows 30 and 31 of the delay comp defaults file arrive.
			m_ytfThresholdTempForDelayCompTempCorrInDegC = 40.0;
			m_ytfDelayCompTempCorrRatio = 0.7;
			m_ArrTuningOffsetLookupTableData = new Dictionary<int, int>((int)m_tuningOffsetLookupTableDataSize);
			m_ArrPostDehysteresisSettlingTimeDataInMilliSecs = new Dictionary<int, double>((int)m_postDehysteresisSettlingTimeDataSize);
			m_ArrTuningTemperatureErrorsDataInMHz = new Dictionary<int, double>((int)m_tuningTemperatureErrorsDataSize);
			m_PreSweepFreqCoeff = new double[4];
			m_hardwareStatistics = null;
			m_highBandScanUpTimeInMilliSecs = 10;
			m_defaultScanUpTimeInMilliSecs = 4;
			
			DelayCompRamBand1 = new ushort[DELAY_COMP_RAM_SIZE];
			DelayCompRamBand2 = new ushort[DELAY_COMP_RAM_SIZE];
			DelayCompRamBand3 = new ushort[DELAY_COMP_RAM_SIZE];
			DelayCompRamBand4 = new ushort[DELAY_COMP_RAM_SIZE];
			DelayCompRamRateDividers = new Dictionary<int, byte>();
			// A divider of 1 makes the rate divider latch receive 0 when the RAM is loaded.
			DelayCompRamRateDividers[1] = 1;
			DelayCompRamRateDividers[2] = 1;
			DelayCompRamRateDividers[3] = 1;
			DelayCompRamRateDividers[4] = 1;

			m_LastStartFreqForBand = new Dictionary<int, double>();

			// Defaults are below, these aren't cal files yet
			// see PreselStartFreqStep8565E for usage
			m_BandStartFrequencies = new double[27];
			// Every band start defaults to 50 GHz until the mixing band breaks file supplies
			// indices 0..6. Until then every start frequency falls in band 1.
			for (int i = 0; i < 27; i++)
			{
				m_BandStartFrequencies[i] = 50e9;
			}

			m_stepFactors = new Hashtable();			// for SetStepFactor() and RetrieveStepFactor()
			m_AdditionalStepAdjust = new int[27];		// for DetermineAdditionalStepAdjust() function
			m_AlignedDelayCoefficients = new Dictionary<int, int>();
			m_UseAlignedDelayCoefficients = false;
		}
		#endregion
		
		#region The public interfaces properties

		// <summary>
		// This function is from IPreselector, used to set and get the YTF YTF Freq Reg.
		// </summary>
		// <value>Frequency to write to YTF Freq Reg.</value>
		public override uint FreqReg
		{
			get
			{
				// With ReadLatchValue set, the getter refreshes the cache from hardware. Otherwise
				// it returns the last value written, which can differ from hardware if another
				// module wrote the latch.
				if (ReadLatchValue && YtfFrequencyLatch != null && YtfFrequencyLatch.Bound)
				{
					uint value = 0;
					YtfFrequencyLatch.Get(ref value);
					m_FreqReg = value;
				}
				return m_FreqReg;
			}

			set
			{
				this.LimitFreq(ref value);
				// && binds tighter than ||, so m_sync forces the write even when the value is
				// unchanged or the latch is locked. Without m_sync, a locked latch is never
				// rewritten.
				if (value != m_FreqReg && !YtfFrequencyLatch.Lock || m_sync)
				{
					if (YtfFrequencyLatch != null && YtfFrequencyLatch.Bound)
					{
						YtfFrequencyLatch.Set(value);
						m_FreqReg = value;

						// Setting the FreqReg zeros the StartFreqReg, StopFreqReg, and Band0ParkFreqReg
						// registers.
						m_StartFreqReg = 0; m_StopFreqReg = 0; m_Band0ParkFreqReg = 0;
					}
				}
			}
		}

		// <summary>
		// YtfFilterSelect - a mechanism for changing the YTF Sweep Ramp LPF filter BW.
		// ON/OFF state: WideFilter/NarrowFilter, Reg value 1/0. Required for development only.
		// </summary>
		// <value></value>
		public Ytf.YtfFilterSelectEnum FilterSelect
		{
			get
			{
				if (ReadLatchValue && YtfFilterSelectLatch != null && YtfFilterSelectLatch.Bound)
				{
					int value = 0;
					m_FilterSelect = YtfFilterSelectEnum.Wide10kHzLPF;
					YtfFilterSelectLatch.Get(ref value);
					if (value == 0)
					{
						m_FilterSelect = YtfFilterSelectEnum.Narrow100HzLPF;
					}
				}
				return m_FilterSelect;
			}

			set
			{
				if (value != m_FilterSelect || m_sync)
				{
					if (YtfFilterSelectLatch != null && YtfFilterSelectLatch.Bound)
					{
						switch (value)
						{
							case YtfFilterSelectEnum.Narrow100HzLPF:
								YtfFilterSelectLatch.Set(0);
								break;
							case YtfFilterSelectEnum.Wide10kHzLPF:
								YtfFilterSelectLatch.Set(1);
								break;
							default:
								break;
						}
						m_FilterSelect = value;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine drive enable control. This is used to toggle between the YTF Sweep mode
		// of operation and single frequency mode.  The state is toggled by writing a 0/1 to the Latch,
		// resulting in a False/True for this property.
		// </summary>
		// <value></value>
		public bool DriveEnable
		{
			get
			{
				if (ReadLatchValue && YtfDriveEnableLatch != null && YtfDriveEnableLatch.Bound)
				{
					int value = 1;
					m_DriveEnable = true;
					YtfDriveEnableLatch.Get(ref value);
					if (value == 0)
					{
						m_DriveEnable = false;
					}
				}
				return m_DriveEnable;
			}

			set
			{
				if (value != m_DriveEnable || m_sync)
				{
					if (YtfDriveEnableLatch != null && YtfDriveEnableLatch.Bound)
					{
						int data = 0;
						if (value)
						{
							data = 1;
						}
						YtfDriveEnableLatch.Set(data);
						m_DriveEnable = value;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine sweep enable control.
		// </summary>
		// <value></value>
		public bool SweepEnable
		{
			get
			{
				if (ReadLatchValue && YtfSweepEnableLatch != null && YtfSweepEnableLatch.Bound)
				{
					int value = 1;
					m_SweepEnable = true;
					YtfSweepEnableLatch.Get(ref value);
					if (value == 0)
					{
						m_SweepEnable = false;
					}
				}
				return m_SweepEnable;
			}

			set
			{
				if (value != m_SweepEnable && !YtfSweepEnableLatch.Lock || m_sync)
				{
					if (YtfSweepEnableLatch != null && YtfSweepEnableLatch.Bound)
					{
						int data = 0;
						if (value)
						{
							data = 1;
						}
						YtfSweepEnableLatch.Set(data);
						m_SweepEnable = value;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine dehysteresis enable control.
		// </summary>
		// <value></value>
		public bool DehysteresisEnable
		{
			get
			{
				if (ReadLatchValue && YtfDehysteresisEnableLatch != null && YtfDehysteresisEnableLatch.Bound)
				{
					int value = 1;
					m_DehysteresisEnable = true;
					YtfDehysteresisEnableLatch.Get(ref value);
					if (value == 0)
					{
						m_DehysteresisEnable = false;
					}
				}
				return m_DehysteresisEnable;
			}

			set
			{
				if (value != m_DehysteresisEnable || m_sync)
				{
					if (YtfDehysteresisEnableLatch != null && YtfDehysteresisEnableLatch.Bound)
					{
						int data = 0;
						if (value)
						{
							data = 1;
						}
						YtfDehysteresisEnableLatch.Set(data);
						m_DehysteresisEnable = value;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine post dehysteresis settling time control.
		// </summary>
		// <value></value>
		public bool PostDehysteresisSettlingEnable
		{
			get
			{
				if (ReadLatchValue && YtfPostDehysteresisSettlingEnableLatch != null && YtfPostDehysteresisSettlingEnableLatch.Bound)
				{
					int value = 1;
					m_PostDehysteresisSettlingEnable = true;
					YtfPostDehysteresisSettlingEnableLatch.Get(ref value);
					if (value == 0)
					{
						m_PostDehysteresisSettlingEnable = false;
					}
				}
				return m_PostDehysteresisSettlingEnable;
			}

			set
			{
				if (value != m_PostDehysteresisSettlingEnable  || m_sync)
				{
					if (YtfPostDehysteresisSettlingEnableLatch != null && YtfPostDehysteresisSettlingEnableLatch.Bound)
					{
						int data = 0;
						if (value)
						{
							data = 1;
						}
						YtfPostDehysteresisSettlingEnableLatch.Set(data);
						m_PostDehysteresisSettlingEnable = value;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine temperature compensation enable control.
		// </summary>
		// <value></value>
		public bool TemperatureCompensationEnable
		{
			get
			{
				if (ReadLatchValue && YtfTemperatureCompensationEnableLatch != null && YtfTemperatureCompensationEnableLatch.Bound)
				{
					int value = 1;
					m_TemperatureCompensationEnable = true;
					YtfTemperatureCompensationEnableLatch.Get(ref value);
					if (value == 0)
					{
						m_TemperatureCompensationEnable = false;
					}
				}
				return m_TemperatureCompensationEnable;
			}

			set
			{
				if (value != m_TemperatureCompensationEnable || m_sync)
				{
					if (YtfTemperatureCompensationEnableLatch != null && YtfTemperatureCompensationEnableLatch.Bound)
					{
						int data = 0;
						if (value)
						{
							data = 1;
						}
						YtfTemperatureCompensationEnableLatch.Set(data);
						m_TemperatureCompensationEnable = value;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine delay compensation enable control.
		// </summary>
		// <value></value>
		public bool DelayCompensationEnable
		{
			get
			{
				if (ReadLatchValue && YtfDelayCompensationEnableLatch != null && YtfDelayCompensationEnableLatch.Bound)
				{
					int value = 1;
					m_DelayCompensationEnable = true;
					YtfDelayCompensationEnableLatch.Get(ref value);
					if (value == 0)
					{
						m_DelayCompensationEnable = false;
					}
				}
				return m_DelayCompensationEnable;
			}

			set
			{
				if (value != m_DelayCompensationEnable || m_sync)
				{
					if (YtfDelayCompensationEnableLatch != null && YtfDelayCompensationEnableLatch.Bound)
					{
						int data = 0;
						if (value)
						{
							data = 1;
						}
						YtfDelayCompensationEnableLatch.Set(data);
						m_DelayCompensationEnable = value;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine hysteresis compensation enable control.
		// </summary>
		// <value></value>
		public bool HysteresisCompensationEnable
		{
			get
			{
				if (ReadLatchValue && YtfHysteresisCompensationEnableLatch != null && YtfHysteresisCompensationEnableLatch.Bound)
				{
					int value = 1;
					m_HysteresisCompensationEnable = true;
					YtfHysteresisCompensationEnableLatch.Get(ref value);
					if (value == 0)
					{
						m_HysteresisCompensationEnable = false;
					}
				}
				return m_HysteresisCompensationEnable;
			}

			set
			{
				if (value != m_HysteresisCompensationEnable || m_sync)
				{
					if (YtfHysteresisCompensationEnableLatch != null && YtfHysteresisCompensationEnableLatch.Bound)
					{
						int data = 0;
						if (value)
						{
							data = 1;
						}
						YtfHysteresisCompensationEnableLatch.Set(data);
						m_HysteresisCompensationEnable = value;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine segment start frequency registry.
		// </summary>
		// <value></value>
		public uint StartFreqReg
		{
			get
			{
				if (ReadLatchValue && YtfStartFreqLatch != null && YtfStartFreqLatch.Bound)
				{
					uint value = 0;
					YtfStartFreqLatch.Get(ref value);
					m_StartFreqReg = value;
				}
				return m_StartFreqReg;
			}

			set
			{
				this.LimitFreq(ref value);
				if (value != m_StartFreqReg && !YtfStartFreqLatch.Lock || m_sync)
				{
					if (YtfStartFreqLatch != null && YtfStartFreqLatch.Bound)
					{
						YtfStartFreqLatch.Set(value);
						m_StartFreqReg = value;
						// Start, stop and step writes mark FreqReg as 0. The next fixed tune then
						// differs from the cache and reaches the latch.
						m_FreqReg = 0;

						// Start and Stop only active in state machine mode and backed up and
						// Band0ParkFrequency shared with Freq and Start/Stop modes of operation.
						m_Band0ParkFreqReg = 0;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine segment stop frequency registry.
		// </summary>
		// <value></value>
		public uint StopFreqReg
		{
			get
			{
				if (ReadLatchValue && YtfStopFreqLatch != null && YtfStopFreqLatch.Bound)
				{
					uint value = 0;
					YtfStopFreqLatch.Get(ref value);
					m_StopFreqReg = value;
				}
				return m_StopFreqReg;
			}

			set
			{
				this.LimitFreq(ref value);
				if (value != m_StopFreqReg && !YtfStopFreqLatch.Lock || m_sync)
				{
					if (YtfStopFreqLatch != null && YtfStopFreqLatch.Bound)
					{
						YtfStopFreqLatch.Set(value);
						m_StopFreqReg = value;
						m_FreqReg = 0;

						// Start and Stop only active in state machine mode and backed up and
						// Band0ParkFrequency shared with Freq and Start/Stop modes of operation.
						m_Band0ParkFreqReg = 0;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine sweep step frequency registry.
		// </summary>
		// <value></value>
		public uint StepFreqReg
		{
			get
			{
				if (ReadLatchValue && YtfStepFreqLatch != null && YtfStepFreqLatch.Bound)
				{
					uint value = 0;
					YtfStepFreqLatch.Get(ref value);
					m_StepFreqReg = value;
				}
				return m_StepFreqReg;
			}

			set
			{
				if (value != m_StepFreqReg || m_sync)
				{
					if (YtfStepFreqLatch != null && YtfStepFreqLatch.Bound)
					{
						YtfStepFreqLatch.Set(value);
						m_StepFreqReg = value;
						m_FreqReg = 0;

						// Start and Stop only active in state machine mode and backed up and
						// Band0ParkFrequency shared with Freq and Start/Stop modes of operation.
						m_Band0ParkFreqReg = 0;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine sweep rate registry.
		// </summary>
		// <value></value>
		public uint SweepRateReg
		{
			get
			{
				if (ReadLatchValue && YtfSweepRateLatch != null && YtfSweepRateLatch.Bound)
				{
					uint value = 0;
					YtfSweepRateLatch.Get(ref value);
					m_SweepRateReg = value;
				}
				return m_SweepRateReg;
			}

			set
			{
				if (value != m_SweepRateReg && !YtfSweepRateLatch.Lock || m_sync)
				{
					if (YtfSweepRateLatch != null && YtfSweepRateLatch.Bound)
					{
						// A zero rate is raised to 1 before it is written.
						if (value < 1)
						{
							value = 1;
						}
						if (value > uint.MaxValue)
						{
							value = uint.MaxValue;
						}
						YtfSweepRateLatch.Set(value);
						m_SweepRateReg = value;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine segment trigger delay register.
		// </summary>
		// <value></value>
		public uint DelayReg
		{
			get
			{
				if (ReadLatchValue && YtfDelayLatch != null && YtfDelayLatch.Bound)
				{
					uint value = 0;
					YtfDelayLatch.Get(ref value);
					m_DelayReg = value;
				}
				return m_DelayReg;
			}

			set
			{
				if (value != m_DelayReg && !YtfDelayLatch.Lock || m_sync)
				{
					if (YtfDelayLatch != null && YtfDelayLatch.Bound)
					{
						YtfDelayLatch.Set(value);
						m_DelayReg = value;
					}
				}
			}
		}

		// <summary>
		// YTF FYIG State Machine sweep dehysteresis pulse period register.
		// </summary>
		// <value></value>
		public uint DehysteresisPulsePeriodReg
		{
			get
			{
				if (ReadLatchValue && YtfDehysteresisPulsePeriodLatch != null && YtfDehysteresisPulsePeriodLatch.Bound)
				{
					uint value = 0;
					YtfDehysteresisPulsePeriodLatch.Get(ref value);
					m_DehysteresisPulsePeriodReg = value;
				}
				return m_DehysteresisPulsePeriodReg;
			}

			set
			{
				if (value != m_DehysteresisPulsePeriodReg || m_sync)
				{
					if (YtfDehysteresisPulsePeriodLatch != null && YtfDehysteresisPulsePeriodLatch.Bound)
					{
						YtfDehysteresisPulsePeriodLatch.Set(value);
						m_DehysteresisPulsePeriodReg = value;
					}
				}
			}
		}

		// <summary>
		// YTF State Machine scan up settle time register.
		// </summary>
		// <value></value>
		public uint ScanUpSettleTimeReg
		{
			get
			{
				if (ReadLatchValue && YtfScanUpSettleTimeLatch != null && YtfScanUpSettleTimeLatch.Bound)
				{
					uint value = 0;
					YtfScanUpSettleTimeLatch.Get(ref value);
					m_ScanUpSettleTimeReg = value;
				}
				return m_ScanUpSettleTimeReg;
			}

			set
			{
				if (value != m_ScanUpSettleTimeReg || m_sync)
				{
					if (YtfScanUpSettleTimeLatch != null && YtfScanUpSettleTimeLatch.Bound)
					{
						YtfScanUpSettleTimeLatch.Set(value);
						m_ScanUpSettleTimeReg = value;
					}
				}
			}
		}

		// <summary>
		// YTF Tuning Slope.
		// </summary>
		// <value></value>
		public int TuningSlope
		{
			get
			{
				if (ReadLatchValue && YtfTuningSlopeLatch != null && YtfTuningSlopeLatch.Bound)
				{
					uint value = 0;
					YtfTuningSlopeLatch.Get(ref value);
					m_TuningSlope = (int)value;
				}
				return m_TuningSlope;
			}

			set
			{
				if (value != m_TuningSlope || m_sync)
				{
					if (YtfTuningSlopeLatch != null && YtfTuningSlopeLatch.Bound)
					{
						YtfTuningSlopeLatch.Set(value);
						m_TuningSlope = value;
					}
				}
			}
		}

		// <summary>
		// YTF Tuning Offset.
		// </summary>
		// <value></value>
		public short TuningOffset
		{
			get
			{
				if (ReadLatchValue && YtfTuningOffsetLatch != null && YtfTuningOffsetLatch.Bound)
				{
					uint value = 0;
					YtfTuningOffsetLatch.Get(ref value);
					m_TuningOffset = (short)value;
				}
				return m_TuningOffset;
			}

			set
			{
				if (value != m_TuningOffset || m_sync)
				{
					if (YtfTuningOffsetLatch != null && YtfTuningOffsetLatch.Bound)
					{
						YtfTuningOffsetLatch.Set((int)value);
						m_TuningOffset = value;
					}
				}
			}
		}

		// <summary>
		// YTF Band0ParkFreqReg.
		// </summary>
		// <value></value>
		public uint Band0ParkFreqReg
		{
			get
			{
				if (ReadLatchValue && YtfBand0ParkFrequencyLatch != null && YtfBand0ParkFrequencyLatch.Bound)
				{
					uint value = 0;
					YtfBand0ParkFrequencyLatch.Get(ref value);
					m_Band0ParkFreqReg = value;
				}
				return m_Band0ParkFreqReg;
			}

			set
			{
				this.LimitFreq(ref value);
				if (value != m_Band0ParkFreqReg || m_sync)
				{
					if (YtfBand0ParkFrequencyLatch != null && YtfBand0ParkFrequencyLatch.Bound)
					{
						YtfBand0ParkFrequencyLatch.Set(value);
						m_Band0ParkFreqReg = value;

						// Band0ParkFreqReg zeros the FreqReg, StartFreqReg, and StopFreqReg
						// registers.
						m_FreqReg = 0; m_StartFreqReg = 0; m_StopFreqReg = 0;
					}
				}
			}
		}

		// <summary>
		// YTF Delay Compensation Slope Register.
		// Value = (rampOffsetInHz * 2^30 / 6.75e9 / tauyinHz).
		// </summary>
		// <value></value>
		public uint DelayCompSlopeReg
		{
			get
			{
				if (ReadLatchValue && YtfDelayCompSlopeLatch != null && YtfDelayCompSlopeLatch.Bound)
				{
					uint value = 0;
					YtfDelayCompSlopeLatch.Get(ref value);
					m_DelayCompSlopeReg = value;
				}
				return m_DelayCompSlopeReg;
			}

			set
			{
				if (value != m_DelayCompSlopeReg || m_sync)
				{
					if (YtfDelayCompSlopeLatch != null && YtfDelayCompSlopeLatch.Bound)
					{
						YtfDelayCompSlopeLatch.Set(value);
						m_DelayCompSlopeReg = value;
					}
				}
			}
		}
		// <summary>
		// The dc intercept in the tuning slope for the delay compensation.  This number shifts the yig
		// off of the incoming signal frequency.
		// </summary>
		// <value></value>
		public override double SystemDelay
		{
			get
			{
				double fc = 0;
				// In bypass the delay is the fixed bypass path delay. Otherwise it is linear in
				// the user center frequency, using the intercept and slope from the delay
				// parameters file.
				if (PreselectorRouteSelectEnum.PreselBypass == this.PreselectorRoute)
				{
					fc += this.PreselectorBypassDelay;
				}
				else
				{
					// delay = YtfDelayDcIntercept + ytfDelaySlope * center frequency
					fc += m_ytfDelayDcIntercept + m_ytfDelaySlope * UserCenterFrequencyInHz;
				}
				return fc;
			}
		}

		// <summary>
		// This function is from IPreselector,
		// and used to set the YTF YTF Frequency Step
		// The YTF HAL doesn't have Freq step latch, so this
		// function just add the input step freq to the Freq Reg.
		// It assumes that the FreqReg is initialized in prior.
		// </summary>
		// <value>Frequency step to be set.</value>
		public override double FreqStep
		{
			set
			{
				// The step is added to the cached FreqReg, which FreqReg's setter may have
				// clamped. This depends on FreqReg having been set to the start frequency first.
				this.FreqReg = this.FreqReg + this.ComputeFreqCount4Register(value);
			}
		}

		// <summary>
		// This function is from IPreselector. It used to set YTF start frequency.
		// </summary>
		// <value>YTF start frequency to set.</value>
		public virtual double RFPreselStartFreq
		{
			set
			{
				m_RFPreselStartFreq = value;
			}
		}

		// <summary>
		// This function is from IPreselector. It used to set preselector
		// frequency step size.
		// </summary>
		// <value>Frequency step to be set.</value>
		public override double RFPreselFreqStep
		{
			set
			{
				// ensure that each data bucket doesn't inherit a frequency offset from its last count. 
				// if this occurs, it will shift an entire sweep if digital capture starts on the first vs second sweep bucket.
				m_RFPreselStepFreq += value;
				// The offset is accumulated in Hz and the register is recomputed from start plus
				// total offset on every step. This keeps rounding from adding up across buckets.
				this.FreqReg = ComputeFreqCount4Register(m_RFPreselStartFreq) + ComputeFreqCount4Register(m_RFPreselStepFreq);
			}
		}

		// <summary>
		// This function is from IPreselector,
		// and used to reset YTF Frequency Step.
		// </summary>
		// <value>Frequency step to going to reset.</value>
		public virtual double ResetRFPreselFreqStep
		{
			set
			{
				m_RFPreselStepFreq = value;
			}
		}

		// <summary>
		// Date and time of the preselector characterization.
		// </summary>
		// <value></value>
		public virtual double DateTimeOfCharacterization
		{
			get
			{
				return m_dateTimeOfCharacterization;
			}
			set
			{
				m_dateTimeOfCharacterization = value;

				// Store the values in the HardwareStatistics when they changed
				if (m_hardwareStatistics != null)
				{
					m_hardwareStatistics.DateTimePreselectorCharacterization = value;
				}
			}
		}
		
		// <summary>
		// Temperature of YTF at characterization.
		// </summary>
		// <value></value>
		public virtual double TemperatureOfCharacterization
		{
			get
			{
				return m_tempOfCharacterization;
			}
			set
			{
				m_tempOfCharacterization = value;

				// Store the values in the HardwareStatistics when they changed
				if (m_hardwareStatistics != null)
				{
					m_hardwareStatistics.TemperaturePreselectorCharacterization = value;
				}
			}
		}

		// <summary>
		// Delay of YTF bypass path.
		// </summary>
		// <value></value>
		public virtual double PreselectorBypassDelay
		{
			// Row 6 of the RF path delays file holds the bypass delay. This needs Bind to have
			// loaded that file first.
			get { return this.m_RFPathDelays[6]; }
		}

		// <summary>
		// Current route.
		// @see PreselectorRouteSelectEnum.
		// </summary>
		// <value></value>
		public override PreselectorRouteSelectEnum PreselectorRoute
		{
			get { return PreselectorRouteSelectEnum.Presel; }
			set
			{

			}
		}

		// <summary>
		// PreselectorBypassPresent.
		// </summary>
		// <value>PreselectorBypassPresent.</value>
		public override bool PreselectorBypassPresent
		{
			get { return true; }
		}

		// <summary>
		// User set center frequency in Hz.
		// </summary>
		// <value></value>
		public override double UserCenterFrequencyInHz
		{
			get { return m_UserCenterFrequencyInHz; }
			set { m_UserCenterFrequencyInHz = value; }
		}

		// <summary>
		// User set span in Hz.
		// </summary>
		// <value></value>
		public override double UserSpanInHz
		{
			get { return m_UserSpanInHz; }
			set { m_UserSpanInHz = value; }
		}

		// <summary>
		// Park preselctor.
		// </summary>
		// <value></value>
		public override bool ParkPreselector
		{
			get { return m_ParkPreselector; }
			set { m_ParkPreselector = value; }
		}

		// <summary>
		// PreselectorCurrentTemperatureInDegC sets the value for the current temperature sensor chip frim preselector and returns that value when get.
		// </summary>
		// <value></value>
		public override double PreselectorCurrentTemperatureInDegC
		{
			get
			{
				// read the temp value.
				if (ReadLatchValue && YtfCurrentTemperatureLatch != null
					&& YtfCurrentTemperatureLatch.Bound)
				{
					int value = 0;
					YtfCurrentTemperatureLatch.Get(ref value);
					// Counts from the temperature latch convert as 64 counts per 5 deg C from a
					// floor of -10 deg C. For example, a reading of 512 gives 512 * 5 / 64 - 10 =
					// 30 deg C, and a reading of 0 gives -10 deg C.
					m_PreselectorCurrentTemperatureInDegC = (double)value * 5 / 64 - 10;
				}
				return m_PreselectorCurrentTemperatureInDegC;
			}
			set
			{
				// set the temp value
				if (value > 149) 
					value = 149;
				// The temperature is clamped to the latch's -10..149 deg C range before
				// conversion.
				if (value < -10) 
					value = -10;
				if (value != m_PreselectorCurrentTemperatureInDegC || m_sync)
				{
					if (YtfCurrentTemperatureLatch != null && YtfCurrentTemperatureLatch.Bound)
					{
						// -10 to +149 deg C, 64 counts per 5 deg C
						int data = (int)(Math.Floor((value + 10) / 5 * 64));
						// This is the inverse of the getter's scaling. The input is first clamped
						// to -10..149 deg C, so data stays within 0..2035. For example, 30 deg C
						// gives floor(40 / 5 * 64) = 512, and 149 deg C gives floor(2035.2) =
						// 2035.
						YtfCurrentTemperatureLatch.Set(data); 
						m_PreselectorCurrentTemperatureInDegC = value;
					}
				}
			}
		}

		// <summary>
		// Set or get preselector sweep accuracy mode.
		// </summary>
		// <value>sweep accuracy mode.</value>
		public override PreselectorSweepAccuracyModeEnum PreselectorSweepAccuracyMode
		{
			get
			{
				if (ReadLatchValue && YtfAccuracyModeLatch != null && YtfAccuracyModeLatch.Bound)
				{
					int value = 0;
					YtfAccuracyModeLatch.Get(ref value);
					switch (value)
					{
						case 0:
							m_PreselectorSweepAccuracyMode = PreselectorSweepAccuracyModeEnum.NormalSweepAccuracyMode;
							break;
						case 1:
							m_PreselectorSweepAccuracyMode = PreselectorSweepAccuracyModeEnum.AccuracySweepAccuracyMode;
							break;
						case 2:
							m_PreselectorSweepAccuracyMode = PreselectorSweepAccuracyModeEnum.AlignmentSweepAccuracyMode;
							break;
					}
				}
				return m_PreselectorSweepAccuracyMode;
			}
			set
			{
				// set the mode
				if (value != m_PreselectorSweepAccuracyMode || m_sync)
				{
					switch (value)
					{
						case PreselectorSweepAccuracyModeEnum.NormalSweepAccuracyMode:
							YtfAccuracyModeLatch.Set(0);
							break;
						case PreselectorSweepAccuracyModeEnum.AccuracySweepAccuracyMode:
							YtfAccuracyModeLatch.Set(1);
							break;
						case PreselectorSweepAccuracyModeEnum.AlignmentSweepAccuracyMode:
							YtfAccuracyModeLatch.Set(2);
							break;
					}
					m_PreselectorSweepAccuracyMode = value;
				}
			}
		}

		// <summary>
		// This function determines, in milliseconds, how long the AlgYTF Network will leave the Bfc disabled
		// after a previous enable command was performed.
		// </summary>
		public uint BfcDisableSettlingMSec { get; set; }

		// <summary> 
		// the band that we started the sweep in by a user function call
		// </summary>
		// <value></value>
		protected int UserStartedInBand
		{
			// we start the preselector in the band where we started and then may HOP to another.
			get { return m_UserStartedBand; }
			set { m_UserStartedBand = value; }
        }

        // <summary>
        // For legacy support of the predictor & to support linking to 3.x versions of the AlgYTF.dll
        // </summary>
        // <value></value>
        public virtual int BfcSettlingAccuracyMode
		{
			get { return 0; }
			set { return; }
		}

		// <summary>
		// For legacy support of the predictor & to support linking to 3.x versions of the AlgYTF.dll
		// </summary>
		// <value></value>
		public virtual int BfcSettlingNormalMode
		{
			get { return 0; }
			set { return; }
		}

		// <summary>
		// For legacy support of the predictor & to support linking to 3.x versions of the AlgYTF.dll
		// </summary>
		// <value></value>
		public virtual int BfcSettlingAlignmentMode
		{
			get { return 0; }
			set { return; }
		}

		// <summary>
		// Return true if the preselector h/w and firmware supports the additional
		// delay compensation coefficients scan adjust, band ramp and band ramp time.
		// </summary>
		/// <value></value>
		public virtual bool SupportsAdditionalDelayCompCoefficients
		{
			get { return false; }
		}

		// <summary>
		// Set to true to disable the behavior that sets the step adjust to something other than zero
		// during scanned sweeps.
		// </summary>
		/// <value></value>
		public bool DisableStepScanAdjust { get; set; }

		/// <value></value>
		public ushort[] DelayCompRamBand1 { get; set; }
		/// <value></value>
		public ushort[] DelayCompRamBand2 { get; set; }
		/// <value></value>
		public ushort[] DelayCompRamBand3 { get; set; }
		/// <value></value>
		public ushort[] DelayCompRamBand4 { get; set; }
		/// <value></value>
		public Dictionary<int, byte> DelayCompRamRateDividers { get; private set; }

		// <summary>
		// 24-jan-2012
		// added to satisfy requirement that we maintain backwards compatibiity (v 27.8.3 and earlier) of the HardwareCalibrationAlgorithm calAlgos
		// This function returns the "m_LastStartFreqForBand" dictionary, which is set elsewhere in the code,
		// specifically the ProgramPreselector() function.
		// </summary>
		// <value></value>
		public Dictionary<int, double> PreselStartFreqForLastBandRequest
		{
			get { return m_LastStartFreqForBand; }
		}

		// <summary>
		// Controls the use of the delay comp RAM. This must be enabled-
		//	in order for the programmed values in the delay comp RAM to outweigh
		//	the currently set delay comp coefficients.
		public bool DelayCompRamEnabled
		{
			get { return m_UseDelayCompRam; }
			set { m_UseDelayCompRam = value; }
		}
	
		// <summary>
		//  Controls whether the delay comp RAM adjusts the ramp slope or the ramp offset
		// </summary>
		// <value></value>
		public DelayCompAdjustType DelayCompRamAdjustmentType
		{
			get 
            { 
                // The adjust type is read straight from the latch with no cache, so each get is a
                // hardware read.
                byte adjustType =0;
			    m_YtfDelayCompensationRamSlopeAdjustLatch.Get(ref adjustType);
                return (DelayCompAdjustType)adjustType; 
            }
			set 
            { 
                byte data = (byte)value;
			    m_YtfDelayCompensationRamSlopeAdjustLatch.Set(data); 
            }
		}

		// 
		public virtual int PreselectorDelayCompBandSelect 
		{
			get { return m_DelayCompBandSelect;  }
			set 
			{
				// Both the field and the latch change only when the latch is bound. An unbound
				// latch leaves the previous band select.
				if (YtfDelayCompBandSelectLatch != null && YtfDelayCompBandSelectLatch.Bound)
				{
					m_DelayCompBandSelect = value;
					YtfDelayCompBandSelectLatch.Set(value);
				}
			}
		}

		/// <summary>
		/// This function returns if the BFC filter is locked for alignment.
		/// This is not a hardware setting, so don't write to Latch 
		/// </summary>
		/// <value>true if the BFC filter is locked for alignment.</value>
		public virtual bool LockBfcForAlignment
		{
			get
			{
				return m_BfcLockOverrideForAlign;
			}
			set
			{
			}
		}

		/// <summary>
		/// This function returns the band 2 ramp delay compensation coefficient.
		/// </summary>
		/// <value>Band 2 ramp coefficient.</value>
		protected virtual int Ramp2Value
		{
			get
			{
				// The coefficient is looked up through the generation specific latch index for
				// band 2 ramp, honoring whether the current segment backed up to start.
				return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(2, DelayCoefficientType.Ramp, m_BackedUpToStart)];
			}
			set
			{
				SetDelayCompLatch(value, 2, DelayCoefficientType.Ramp, m_BackedUpToStart);
			}
		}

		/// <summary>
		/// This function returns the band 3 ramp delay compensation coefficient.
		/// </summary>
		/// <value>Band 3 ramp coefficient.</value>
		protected virtual int Ramp3Value
		{
			get
			{
				return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(3, DelayCoefficientType.Ramp, m_BackedUpToStart)];
			}
			set
			{
				SetDelayCompLatch(value, 3, DelayCoefficientType.Ramp, m_BackedUpToStart);
			}
		}

		/// <summary>
		/// This function returns the band 4 ramp delay compensation coefficient.
		/// </summary>
		/// <value>Band 4 ramp coefficient.</value>
		protected virtual int Ramp4Value
		{
			get
			{
				return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(4, DelayCoefficientType.Ramp, m_BackedUpToStart)];
			}
			set
			{
				SetDelayCompLatch(value, 4, DelayCoefficientType.Ramp, m_BackedUpToStart);
			}
		}

		/// <summary>
		/// This function sets the delay comp slope value from the calfile, used as the base
		/// for the temperature corrected delay comp slope.
		/// </summary>
		/// <value>Delay comp slope calfile value.</value>
		protected uint ytfDelayCompSlopeCalFileValue
		{
			set { m_ytfDelayCompSlopeCalFileValue = value; }
		}

		#endregion

		#region Public functions that publich user API

		/// <summary>
		/// The binder functions for the HAL member variables
		/// </summary>
		/// <param name="hwMgr"></param>
		public override void Bind(HardwareManager hwMgr)
		{
			// bind the calfile value used to calculate the delay slope 
			BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(@"YtfPostDehysteresisSettlingTime") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfPostDehysteresisSettlingTimeRowChanged);

			calFile = AlignDataFactory.Instance.GetCalFile(@"YtfTuningTemperatureErrors") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfTuningTemperatureErrorsRowChanged);

			// Supports changes to the end of sweep default amplitudes
			calFile = AlignDataFactory.Instance.GetCalFile(@"YTFPresweepFreqCoeffs") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YTFPresweepFreqCoeffsRowChanged);

            calFile = AlignDataFactory.Instance.GetCalFile(@"YtfDelayCompDefaults") as BasicCalFile;
            if (calFile != null)
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCompDefaultsRowChanged);

			// Using calFile for diagnostics will use system temperature to write
			// the new slope to the filter
			calFile = AlignDataFactory.Instance.GetCalFile(@"SystemTemperature") as BasicCalFile;
            if (calFile != null)
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemTemperatureRowChanged);

			// handle changes to system delay parameterss
			calFile = AlignDataFactory.Instance.GetCalFile(@"YTFDelayParameters") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YTFDelayParametersRowChanged);

			// RFPathDelays
			m_RFPathDelays = AlignDataFactory.Instance.GetCalFile(@"RFPathDelays") as BasicCalFile;

			// write the actual breakpoints for mixing bands to this module as they change in the mixing band breaks cal file
			calFile = AlignDataFactory.Instance.GetCalFile(@"MixingBandBreaks") as BasicCalFile;
			if (calFile != null)
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MixingBandBreaksRowChanged);

			//Forward binding for PredictSettings
			if (this.Name.IndexOf(@"PredictSettings") >= 0)
				{return;}

			this.YtfFilterSelectLatch.Bind(hwMgr);
			this.YtfDriveEnableLatch.Bind(hwMgr);
			this.YtfSweepEnableLatch.Bind(hwMgr);
			this.YtfDehysteresisEnableLatch.Bind(hwMgr);
			this.YtfPostDehysteresisSettlingEnableLatch.Bind(hwMgr);
			this.YtfTemperatureCompensationEnableLatch.Bind(hwMgr);
			this.YtfDelayCompensationEnableLatch.Bind(hwMgr);
			this.YtfHysteresisCompensationEnableLatch.Bind(hwMgr);
			this.YtfResetSweepStrobeLatch.Bind(hwMgr);
			this.YtfStartFreqLatch.Bind(hwMgr);
			this.YtfStopFreqLatch.Bind(hwMgr);
			this.YtfStepFreqLatch.Bind(hwMgr);
			this.YtfSweepRateLatch.Bind(hwMgr);
			this.YtfDelayLatch.Bind(hwMgr);
			this.YtfDehysteresisPulsePeriodLatch.Bind(hwMgr);
			this.YtfFrequencyLatch.Bind(hwMgr);
			this.YtfTuningSlopeLatch.Bind(hwMgr);
			this.YtfTuningOffsetLatch.Bind(hwMgr);
			this.YtfCurrentTemperatureLatch.Bind(hwMgr);
			this.YtfTableOffsetAddressLatch.Bind(hwMgr);
			this.YtfTableOffsetWriteDataLatch.Bind(hwMgr);
			this.YtfTableOffsetReadDataLatch.Bind(hwMgr);
			this.YtfPostDehysteresisSettlingAddressLatch.Bind(hwMgr);
			this.YtfPostDehysteresisSettlingWriteDataLatch.Bind(hwMgr);
			this.YtfPostDehysteresisSettlingReadDataLatch.Bind(hwMgr);
			this.YtfTemperatureCompensationAddressLatch.Bind(hwMgr);
			this.YtfTemperatureCompensationWriteDataLatch.Bind(hwMgr);
			this.YtfTemperatureCompensationReadDataLatch.Bind(hwMgr);
			this.YtfDelayCompensationAddressLatch.Bind(hwMgr);
			this.YtfDelayCompensationWriteDataLatch.Bind(hwMgr);
			this.YtfDelayCompensationReadDataLatch.Bind(hwMgr);
			this.YtfDelayCompensationRamEnable.Bind(hwMgr);
			this.m_YtfDelayCompensationRamSlopeAdjustLatch.Bind(hwMgr);
			this.m_YtfDelayCompensationRamRateDividerLatch.Bind(hwMgr);
			this.YtfScanUpSettleTimeLatch.Bind(hwMgr);
			this.YtfScanUpSweepRateNormalLatch.Bind(hwMgr);
			this.YtfScanUpSweepRateAccuracyLatch.Bind(hwMgr);
			this.YtfScanUpSweepRateAlignmentLatch.Bind(hwMgr);
			this.YtfAccuracyModeLatch.Bind(hwMgr);
			this.YtfDelayCompSlowSweepRateLatch.Bind(hwMgr);
			this.YtfDelayCompSlowSweepStepLatch.Bind(hwMgr);
			this.YtfDelayCompLowFreqLatch.Bind(hwMgr);
			this.YtfDelayCompLowFreqStepLatch.Bind(hwMgr);
			this.YtfDelayCompSweepRate1Latch.Bind(hwMgr);
			this.YtfDelayCompFreq1Latch.Bind(hwMgr);
			this.YtfDelayCompFreqStep1Latch.Bind(hwMgr);
			this.YtfDelayCompSweepRate2Latch.Bind(hwMgr);
			this.YtfDelayCompFreq2Latch.Bind(hwMgr);
			this.YtfDelayCompFreqStep2Latch.Bind(hwMgr);
			this.YtfDelayCompSweepRate3Latch.Bind(hwMgr);
			this.YtfDelayCompFreq3Latch.Bind(hwMgr);
			this.YtfDelayCompFreqStep3Latch.Bind(hwMgr);
			this.YtfDelayCompSlopeRampFreqLatch.Bind(hwMgr);
			this.YtfDelayCompSlopeRampLatch.Bind(hwMgr);
			this.YtfDelayCompSlopeLatch.Bind(hwMgr);
			this.YtfDelayCompReserved1Latch.Bind(hwMgr);
			this.YtfDelayCompReserved2Latch.Bind(hwMgr);
			this.YtfDelayCompReserved3Latch.Bind(hwMgr);
			this.YtfDelayCompReserved4Latch.Bind(hwMgr);
			this.YtfBand0ParkFrequencyLatch.Bind(hwMgr);
			this.YtfRampDacLatch.Bind(hwMgr);
			this.YtfRampDacReadbackLatch.Bind(hwMgr);
			this.YtfDehysteresisPulseShapeLatch.Bind(hwMgr);
			this.YtfDehysteresisMaxFreqLatch.Bind(hwMgr);
			this.YtfDelayCompBandSelectLatch.Bind(hwMgr);
			this.YtfDelayCompBand1StepLatch.Bind(hwMgr);
			this.YtfDelayCompBand1SlopeLatch.Bind(hwMgr);
			this.YtfDelayCompBand1RampLatch.Bind(hwMgr);
			this.YtfDelayCompBand1RampTimeLatch.Bind(hwMgr);
			this.YtfDelayCompBand2StepLatch.Bind(hwMgr);
			this.YtfDelayCompBand2SlopeLatch.Bind(hwMgr);
			this.YtfDelayCompBand2RampLatch.Bind(hwMgr);
			this.YtfDelayCompBand2RampTimeLatch.Bind(hwMgr);
			this.YtfDelayCompBand3StepLatch.Bind(hwMgr);
			this.YtfDelayCompBand3SlopeLatch.Bind(hwMgr);
			this.YtfDelayCompBand3RampLatch.Bind(hwMgr);
			this.YtfDelayCompBand3RampTimeLatch.Bind(hwMgr);
			this.YtfDelayCompBand4StepLatch.Bind(hwMgr);
			this.YtfDelayCompBand4SlopeLatch.Bind(hwMgr);
			this.YtfDelayCompBand4RampLatch.Bind(hwMgr);
			this.YtfDelayCompBand4RampTimeLatch.Bind(hwMgr);
			//  binder functions for PRISM additional latches - see above
			this.YtfDelayCompBand1StepScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand1SlopeScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand1RampScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand1RampTimeScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand2StepScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand2SlopeScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand2RampScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand2RampTimeScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand3StepScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand3SlopeScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand3RampScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand3RampTimeScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand4StepScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand4SlopeScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand4RampScanLatch.Bind(hwMgr);
			this.YtfDelayCompBand4RampTimeScanLatch.Bind(hwMgr);
			this.YtfDelayCompStepScanAdjust.Bind(hwMgr);

			m_Synth = hwMgr.GetHardware("Synthesizer") as Synthesizer;
			m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
			m_FECapabilitiesContainer = hwMgr.GetHardware("FECapabilitiesContainer") as FECapabilitiesContainer;
			m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
			if (null != m_FECapabilitiesContainer)
			{
				m_FrontEndComponentDelegate = new FrontEndComponentHandler(m_FECapabilitiesContainer.AddFrontEndCapability);
			}

			m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
		}
		#endregion
		
		#region Public function that conform to the IHardware interface


		// <summary>
		// Initialize YTF: route, sweep enable, post dehysteresis settling, temperature compensation,
		// filter select, drive enable, dehysteresis, delay and hysteresis compensation and accuracy mode.
		// </summary>
		public override void Init()
		{
			// m_sync is held true so that every setter below writes its latch even when the cached
			// value already matches. This brings the hardware and the cache into agreement after
			// power-up.
			m_sync = true;

			//Forward binding for PredictSettings
			if (this.Name.IndexOf(@"PredictSettings") >= 0)
				{return;}

			this.PreselectorRoute = PreselectorRouteSelectEnum.Presel;
			this.SweepEnable = false;
			this.PostDehysteresisSettlingEnable = true;
			this.TemperatureCompensationEnable = false;
			this.FilterSelect = YtfFilterSelectEnum.Wide10kHzLPF;
			this.DriveEnable = true;
			this.DehysteresisEnable = true;
			this.DelayCompensationEnable = true;
			this.HysteresisCompensationEnable = true;
			this.m_RFPreselStepFreq = 0;
			this.m_RFPreselStartFreq = 0.0;
			this.PreselectorSweepAccuracyMode = PreselectorSweepAccuracyModeEnum.NormalSweepAccuracyMode;


			// Set Front End Component capabilities for Relevant Items
			if (m_FrontEndComponentDelegate != null)
			{
				m_FrontEndComponentDelegate(FrontEndCapabilityEnum.Preselector, true);
				m_FrontEndComponentDelegate(FrontEndCapabilityEnum.PreselectorBypass, this.PreselectorBypassPresent);
			}

			// This must be cleared on exit. If it were left true, every later setter would write
			// hardware on each call.
			m_sync = false;
		}

		/// <summary>
		/// PreviewFullSweep() is called on all objects in the chain to allow each module to access the full sweep data
		/// before InitializeFullSweep is called.
		/// </summary>
		/// <param name="segments">sweep segments received from unit manager</param>
		public override void PreviewFullSweep(IList<SweepSegmentInfo> segments)
		{
			IEnumerator segitr = segments.GetEnumerator();
			m_firstSegmentWithPreselectorInfo = true;

			// move the the first bucket.
			segitr.MoveNext();
			SweepSegmentInfo segment = (SweepSegmentInfo) segitr.Current;
			bool dualLoop = Synthesizer.DualLoop(segment.LOMode);
			segitr = segments.GetEnumerator();

			if (ParkPreselector || this.ExternalMixingBypass || this.PreselectorRoute == PreselectorRouteSelectEnum.PreselBypass)
			{
				bool alreadyDoneSetup = false;
				if (this.ExternalMixingBypass || this.PreselectorRoute == PreselectorRouteSelectEnum.PreselBypass)
					alreadyDoneSetup = true;

				while (segitr.MoveNext())
				{
					segment = (SweepSegmentInfo) segitr.Current;
					PreselectorSegment preselectorSegment = new PreselectorSegment();

					preselectorSegment.ScanUpSweepRateNormal = m_scanUpRateNormal;
					preselectorSegment.DelayCompStepAdjustScan = 0;

					// we just want one good segment for now
					if (!alreadyDoneSetup)
					{
						preselectorSegment.PreselectorActive = true;
						SweepSegmentInfo lastSegment = segments[segments.Count - 1];
						preselectorSegment.StartFreq = UserCenterFrequencyInHz;
						preselectorSegment.StopFreq = UserCenterFrequencyInHz;
						preselectorSegment.DataAcqStartFreq = UserCenterFrequencyInHz;
						preselectorSegment.DataAcqStopFreq = UserCenterFrequencyInHz;
						// Start and stop are equal here, so the step is 0. With one bucket the
						// division is 0 / 0, which gives NaN.
						preselectorSegment.StepFreq = (preselectorSegment.DataAcqStopFreq - preselectorSegment.DataAcqStartFreq) / (segment.NBuckets - 1);
						preselectorSegment.SteppedSegment = false;
						// The acquisition time is the longer of the last segment's sweep time and
						// this segment's.
						double dataAcqSweepTime = lastSegment.SweepTime;
                        if (dataAcqSweepTime < segment.SweepTime)
                        {
                            dataAcqSweepTime = segment.SweepTime;
                        }
                        preselectorSegment.DataAcqSweepTime = dataAcqSweepTime;
						alreadyDoneSetup = true; // do this for the first segment only
					}
					
					segment.PreselectorSegments.Add(preselectorSegment);
				}
			}
			else
			{
				// Spans of 10 MHz or less with a dual loop LO are stepped at the midpoint of each
				// LO segment. Wider spans or a single loop LO go through YtfSweep.
				if ((this.UserSpanInHz <= sm_steppedYtfSpanLimit) && dualLoop)
				{
					while (segitr.MoveNext())
					{
						segment = (SweepSegmentInfo)segitr.Current;
						IEnumerator loitr = segment.LOSegments.GetEnumerator();
						while (loitr.MoveNext())
						{
							LODataAcqSegment loDataAcqSegment = (LODataAcqSegment)loitr.Current;
							PreselectorSegment preselectorSegment = new PreselectorSegment();
							preselectorSegment.ScanUpSweepRateNormal = m_scanUpRateNormal;
							preselectorSegment.DelayCompStepAdjustScan = 0;

							// A positive BandLock always enables the preselector. With BandLock at
							// -1, every band except RFBand0 does. Segments that fail this test get
							// an inactive PreselectorSegment, so the preselector list still lines
							// up one-to-one with the LO segments.
							if (this.BandLock > 0 || (this.BandLock == -1 && segment.MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0))
							{
								if (PreselectorAvailable(segment.MixFreqBandRoute))
								{
									preselectorSegment.PreselectorActive = true;

									double freq = (loDataAcqSegment.DataAcqStop.Freq +  loDataAcqSegment.DataAcqStart.Freq) / 2; 
									preselectorSegment.StartFreq = freq;
									preselectorSegment.StopFreq = freq;
									preselectorSegment.DataAcqStartFreq = freq;
									preselectorSegment.DataAcqStopFreq = freq;
									preselectorSegment.StepFreq = (preselectorSegment.DataAcqStopFreq - preselectorSegment.DataAcqStartFreq) / (segment.NBuckets - 1);
									preselectorSegment.SteppedSegment = true;
									double sweepTime = loDataAcqSegment.DataAcqSweepTime;
									if (sweepTime < segment.SweepTime)
									{
										sweepTime = segment.SweepTime;
									}
									preselectorSegment.DataAcqSweepTime = sweepTime;
									
									// This is the same 49 GHz clamp as in the swept path.
									if (preselectorSegment.StartFreq > 4.9e10)
									{
										preselectorSegment.ScanUpSweepRateNormal = m_scanUpRateNormalClampedRate;
									}
								}
							}
							segment.PreselectorSegments.Add(preselectorSegment);
						}
					}
				}
				else
				{
					YtfSweep(segitr);
				}
			}
		}

		private bool PreselectorAvailable(MixFreqBandRouteSelectEnum band)
		{
			bool preselectorAvailable = true;

			// Routes strictly between the last microwave band (UWBand10) and the first external
			// mixing band (ExMxBandX1) have no preselector; every declared band route has one.
			if (band > MixFreqBandRouteSelectEnum.UWBand10 && band < MixFreqBandRouteSelectEnum.ExMxBandX1)
			{
				preselectorAvailable = false;
			}
			return preselectorAvailable;
		}

		// <summary>
		// InitializeFullSweep() is called on all objects in the chain to allow each module to do calculations on the full sweep data
		// which requires having all data.  Modules may reorganize the segments based on settling time and performance needs.
		// </summary>
		// <param name="segments">Uncompressed segment infromation for the sweep modification</param>
		public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
		{
			m_firstSegmentWithPreselectorInfo = true;

			ArrayList preselectorSegments = new ArrayList();
			for (int segCtr = 0; segCtr < segments.Count; segCtr++)
			{
				SweepSegmentInfo segment = segments[segCtr];

				// full compress for bands
				for (int ctr = 0; ctr < segment.PreselectorSegments.Count; ctr++)
				{
					PreselectorSegment preselectorSegment = (PreselectorSegment) segment.PreselectorSegments[ctr];
					if (preselectorSegment.PreselectorActive)
					{
						LODataAcqSegment lO_DataAcqSegment = (LODataAcqSegment)segment.LOSegments[ctr];

						// Dehysteresis setup is computed for the first active segment and for
						// segments whose sweep rate or backed-up presweep span exceeds the
						// thresholds. Other segments instead add the LO versus preselector
						// presweep difference to their delay.
						if (m_firstSegmentWithPreselectorInfo ||
							(preselectorSegment.SweepRate > this.m_sweepRateInHzPerSecDehysterisisThreshold) ||
							(preselectorSegment.PreSweepTime * preselectorSegment.SweepRate > this.m_backupPresweepFrequencyInHzDehysterisisThreshold))
						{
							// all segments need an init
							preselectorSegment.DelayAfterSweepBeforeDataAcq = this.ComputeDelayAfterINT_SWPInSecs(false, preselectorSegment, lO_DataAcqSegment);
							preselectorSegment.DehysteresisPulsePeriod = this.m_dehysteresisPulseWidthInMilliSecs/1000.0; 
							// The pulse width is held in ms, converted here to seconds, then
							// converted to 1.6 us register ticks. For example, a 2 ms pulse gives
							// 0.002 / 1.6e-06 = 1250.
							preselectorSegment.DehysteresisPulsePeriodRegister = this.ComputeDehysteresisPeriod4Register(preselectorSegment.DehysteresisPulsePeriod);
							m_firstSegmentWithPreselectorInfo = false;
						}
						else
						{
							preselectorSegment.DelayAfterSweepBeforeDataAcq = this.ComputeDelayAfterINT_SWPInSecs(true, preselectorSegment, lO_DataAcqSegment);
						}

						preselectorSegment.StartFreqRegister = this.ComputeFreqCount4Register(preselectorSegment.StartFreq);
						preselectorSegment.StopFreqRegister = this.ComputeFreqCount4Register(preselectorSegment.StopFreq);
						// The delay register counts 100 ns ticks. ComputeDelayAfterINT_SWPInSecs
						// caps the delay at 1.68 s, so the largest value written is 16,800,000.
						preselectorSegment.DelayAfterINT_SWPRegister = this.ComputeDelayAfterINT_SWP4Register(preselectorSegment.DelayAfterSweepBeforeDataAcq);
						preselectorSegment.SweepRateRegister = this.ComputeSweepRate4Register(preselectorSegment.SweepRate/1e9);
						preselectorSegment.ScanUpSettlingTimeRegister = this.ComputeScanUpSettlingTime(segment.MixFreqBandRoute, lO_DataAcqSegment.RFPreselStepMode);
						
						if (DisableStepScanAdjust == false)
						{
							if (DelayCompRamEnabled == false)
							{
								// The segment's own band is passed as the start band, and the
								// harmonic band comes from the user start frequency.
								int userStartBand = preselectorSegment.Band; // best to use the current band... 
								double userStartFreq = UserCenterFrequencyInHz - (UserSpanInHz / 2.0);
								int harmonicBand = MapUserStartFreqToHarmonicBand(userStartFreq);
								double deltaStepAdjustForScan = CalculateDelayCompStepAdjustScan(userStartFreq, harmonicBand, userStartBand);
								// Only a positive adjust is scaled by SweepRateFactor. Zero and
								// negative results give no scan step adjust.
								if (deltaStepAdjustForScan > 0)
								{
									preselectorSegment.DelayCompStepAdjustScan = (int)Math.Round(preselectorSegment.SweepRateFactor * deltaStepAdjustForScan);
								}
								else
								{
									preselectorSegment.DelayCompStepAdjustScan = 0;
								}

								// if we backed up by X amount, adjust the step adjust to compensate accordingly.
								if (preselectorSegment.BackedUpToStart == true)
								{
									preselectorSegment.AdditionalStepAdjust = DetermineAdditionalStepAdjust(preselectorSegment);
								}
							}
						}
						preselectorSegments.Add(preselectorSegment);
					}			
				}
			}
			this.m_PreselectorSegments = (PreselectorSegment[])preselectorSegments.ToArray(typeof(PreselectorSegment));
		}

		// <summary>
		// Programs the preselector for each preselector segment of the sweep segment.
		// </summary>
		/// <param name="segment">the sweep segment information</param>
		public override void SetupSweep(SweepSegmentInfo segment)
		{
			// determine the correct adjustment based on the last segment's
			// sweep parameters before setting the next segment.
			if ((segment.PreselectorSegments.Count > 0) && ((PreselectorSegment)segment.PreselectorSegments[0]).PreselectorActive)
			{
				// The slope is adjusted only when the first preselector segment is active, before
				// any of this segment's registers are written.
				this.AdjustPreselectorSlope();
			}

			for (int ctr = 0; ctr < segment.PreselectorSegments.Count; ctr++)
			{
				LODataAcqSegment LO_DataAcqSegment = (LODataAcqSegment) segment.LOSegments[ctr];
				// This searches forward from this position for the first Normal LO segment. If
				// none is found, the LO segment at the same index is used.
				for (int i = ctr; i < segment.LOSegments.Count; i++)
				{
					if (((LODataAcqSegment) segment.LOSegments[i]).SegmentType == SegmentType.DataAcq)
					{
						LO_DataAcqSegment = (LODataAcqSegment) segment.LOSegments[i];
						break;
					}
				}
				
				PreselectorSegment preselectorSegment = (PreselectorSegment) segment.PreselectorSegments[ctr];
				if (LO_DataAcqSegment.TGState 
					|| LO_DataAcqSegment.RFPreselStepMode)
				{
					if (preselectorSegment.PreselectorActive)
					{
						this.ScanUpSettleTimeReg = preselectorSegment.ScanUpSettlingTimeRegister;
						this.DehysteresisPulsePeriodReg = preselectorSegment.DehysteresisPulsePeriodRegister;

						// Forcing the writes here ensures each register is written for this
						// segment even if the cached value matches a previous segment's. The sweep
						// is disabled first so the new frequencies are loaded while the state
						// machine is stopped.
						m_sync = true;
						this.SweepEnable = false;
						this.SweepRateReg = preselectorSegment.SweepRateRegister;
						// The step register counts in units of 6.75e9 / 2^32 Hz. For example, a 1
						// MHz step gives round(1e6 * 4294967296 / 6.75e9) = 636. A zero step
						// (start equal to stop) writes 0.
						this.StepFreqReg = (uint)System.Math.Round(preselectorSegment.StepFreq * System.Math.Pow(2,32) / 6.75e9);
						this.FreqReg = ComputeFreqCount4Register(preselectorSegment.StartFreq);
						if (LO_DataAcqSegment.RFPreselStepMode)
						{
							this.ResetRFPreselFreqStep = 0.0;
							this.RFPreselStartFreq = preselectorSegment.StartFreq;
						}
						m_sync = false;
						// Tracking generator and RF step mode segments are programmed as a fixed
						// tune. They skip the BFC choice and ProgramPreselector.
						continue;
					}
				}

				if (preselectorSegment.PreselectorActive)
				{
					if (Synthesizer.DualLoop(LO_DataAcqSegment.LOMode)
						&& segment.PreselectorSegments.Count == 1
						&& this.UserStopFrequency - this.UserStartFrequency <= this.BfcSpanLimit
						&& this.PreselectorRoute != PreselectorRouteSelectEnum.PreselBypass
						&& preselectorSegment.UseBfcIfDesired)
					{
						setupBfc(true);
					}
					else if (!m_Synth.DualLoopCapable()
						&& LO_DataAcqSegment.LOMode == LOMode.SingleLoop
						&& segment.PreselectorSegments.Count == 1
						&& this.UserStopFrequency - this.UserStartFrequency > 0d
						&& this.UserStopFrequency - this.UserStartFrequency <= this.BfcSpanLimit
						&& this.PreselectorRoute != PreselectorRouteSelectEnum.PreselBypass
						&& preselectorSegment.UseBfcIfDesired
						)
					{
						setupBfc(true);
					}
					else
					{
						setupBfc(false);
					}
				}

				ProgramPreselector(preselectorSegment, ctr);
			}
		}

		// <summary>
		// Place preselector in a disabled state
		// </summary>
		public override void DisableStateMachine()
		{
			// The park register is written before the sweep is disabled. Writing it also marks the
			// other frequency registers as cleared in the cache.
			this.Band0ParkFreqReg = this.ComputeFreqCount4Register(this.m_ytfOffFrequency);
			this.SweepEnable = false;
		}

		// <summary>
		// This function sets up a constant sweep to a frequency
		// It is used in tuning HAL and some alignment applications.
		// </summary>
		// <param name="startFrequency">Start frequency of this fixed frequency sweep.</param>
		// <param name="stopFrequency">Stop frequency of this fixed frequency sweep.</param>
		// <param name="sweepTime">Sweep time in second.</param>
		// <param name="nBuckets">numbers of sweep buckets to be set in this sweep.</param>
		public override void SetupSweep(double startFrequency,double stopFrequency,double sweepTime,int nBuckets)
		{
			// the following logic that is placed here allows the imitation of the normal
			// sweep setup logic.  the data acquisition sweep hooks are thus processed with 
			// the synthesizer and preselector modules.
			SweepSegmentInfo [] segments = new SweepSegmentInfo[1];
			IEnumerator segitr;

			if (m_Synth != null)
			{
				SweepSegmentInfo segInfo = new SweepSegmentInfo();
				segInfo.StartFreq = startFrequency;
				segInfo.StopFreq = stopFrequency;
				segInfo.SweepTime = sweepTime;
				System.Collections.Generic.List<SweepSegmentInfo> segInfoList = new System.Collections.Generic.List<SweepSegmentInfo>();
				segInfoList.Add(segInfo);

				// forcing this module to generate synthesizer data.
				m_Synth.PreviewFullSweep(segInfoList);
				segments = segInfoList.ToArray();
			}

			// Preview and initialization run on this module after the synthesizer's preview, so
			// the LO segments it produced exist when preselector segments are built.
			this.PreviewFullSweep(segments);
			this.InitializeFullSweep(segments);
			segitr = segments.GetEnumerator();

			while (segitr.MoveNext())
			{
				double packetTime = 0.0;
				double delayAfterBurstInSec = 0.0;
				double delayAfterSweepInSec = 0.0; 
				bool firstSegment = true;

				SweepSegmentInfo segment = (SweepSegmentInfo) segitr.Current;
				for (int ctr = 0; ctr < segment.PreselectorSegments.Count; ctr++)
				{
					PreselectorSegment preselectorSegment = (PreselectorSegment) segment.PreselectorSegments[ctr];
					this.ProgramPreselector(preselectorSegment, ctr);

					if (firstSegment)
					{
						packetTime = preselectorSegment.DataAcqSweepTime * 2;
						delayAfterBurstInSec = preselectorSegment.PreSweepTime;
						firstSegment = false;																																		
					}
					else
					{
						packetTime = (preselectorSegment.DataAcqSweepTime + preselectorSegment.DelayAfterSweepBeforeDataAcq) * 2;
						delayAfterBurstInSec = delayAfterSweepInSec;
					}

					// The first packet waits the presweep time, and later packets wait the
					// previous packet's length. After each trigger the loop waits one packet time,
					// which is twice the acquisition time, before programming the next segment.
					SystemTimer.Tarry(delayAfterBurstInSec);
					this.TriggerIntSweep(packetTime,
						null);
					delayAfterSweepInSec = packetTime;
					// tarry till the next packet
					SystemTimer.Tarry(packetTime);
				}
			}
		}

		// <summary>
		// This function sets the YTF center frequency of center frequency
		// </summary>
		// <param name="centerFrequency">Start frequency of YTF fixed frequency tune.</param>
		public override void Tune(double centerFrequency)
		{
			// the following logic that is placed here allows the imitation of the normal
			// sweep setup logic.  the data acquisition sweep hooks are thus processed with 
			// the synthesizer and preselector modules.
			SweepSegmentInfo [] segments = new SweepSegmentInfo[1];
			IEnumerator segitr;

			if (m_Synth != null)
			{
				SweepSegmentInfo segment = new SweepSegmentInfo();
				segment.StartFreq = centerFrequency;
				segment.StopFreq = centerFrequency;
				System.Collections.Generic.List<SweepSegmentInfo> segmentList = new System.Collections.Generic.List<SweepSegmentInfo>();
				segmentList.Add(segment);

				// forcing this module to generate synthesizer data.
				m_Synth.PreviewFullSweep(segmentList);
				segments = segmentList.ToArray();
			}

			this.PreviewFullSweep(segments);
			this.InitializeFullSweep(segments);
			segitr = segments.GetEnumerator();

			while (segitr.MoveNext())
			{
				this.SetupSweep((SweepSegmentInfo)segitr.Current);
			}
		}

		// <summary>
		// Get the backup frequency that is caused by PreSweep
		// </summary>
		// <param name="preselectorSegment">Preselector segment info</param>
		// <returns>backup freq in Hz</returns>
		public double BackupFreq(PreselectorSegment preselectorSegment)
		{
			// get the coefficient assuming arguments are in GHz.
			double x1 = m_PreSweepFreqCoeff[0];
			double x2 = m_PreSweepFreqCoeff[1];
			double x3 = m_PreSweepFreqCoeff[2];
			double x4 = m_PreSweepFreqCoeff[3];

			// preselectorsweeprate is in Hz/sec
			double preselectorSweepRateInHzPerNanoSec = (preselectorSegment.SweepRate / 1e9);
			double startFreqInGHz = preselectorSegment.DataAcqStartFreq / 1e9;
			double backupFreqMHz;

			// Rates below 100 MHz/ms, that is below 1e11 Hz/s, get no backup at all. A negative
			// fit is clamped to zero, so the start frequency is never moved upward.
			if (preselectorSweepRateInHzPerNanoSec < 100)
			{
				backupFreqMHz = 0.0;
			}
			else
			{
				// The coefficients are applied with frequency in GHz and rate in Hz per ns, which
				// is the same as MHz per ms. The polynomial's result is treated as MHz, and the
				// multiply by 1e6 below turns it into Hz.
				backupFreqMHz = x1 * startFreqInGHz * preselectorSweepRateInHzPerNanoSec + x2 * startFreqInGHz + x3 * preselectorSweepRateInHzPerNanoSec + x4;
				if (backupFreqMHz < 0 )  { backupFreqMHz = 0;}
			}

			return backupFreqMHz * 1e6;
		}

        /// <summary>
        /// Implementation of YTF scale cal where we needed to estimate the new rate of the YTF
        /// </summary>
		public virtual void AdjustPreselectorSlope()
		{
			return;
		}

		/// <summary>
		/// This function is used in alignment code that generates ideal HW related curves.
		/// </summary>
		/// <param name="ampl_MHz"> amplitude in MHz</param>
		/// <param name="tau"></param>
		/// <param name="timeArray_s"> array of times in seconds</param>
		/// <returns>Array of doubles</returns>
		public virtual double[] GenerateSettlingCurve_Hz(double ampl_MHz, double tau, double[] timeArray_s)
		{
			return null;
		}

		/// <summary>
		/// This function is used in alignment code to collect YTF predict settling time
		/// </summary>
		/// <param name="ampl_MHz"> amplitude in MHz</param>
		/// <param name="tau"></param>
		/// <returns>Array of doubles</returns>
			public virtual double[] GenerateSettlingCurve_Hz(double ampl_MHz, double tau)
		{
			return null;
		}

		/// <summary>
		/// This function is used in alignment code to compute settling curve 
		/// </summary>
		/// <param name="ampl_MHz"> amplitude in MHz</param>
		/// <param name="tau"></param>
		/// <param name="offset_MHz">offset in MHz</param>
		/// <param name="time_ms">time in ms</param>
		/// <returns>double</returns>
		public virtual double ComputeSettlingCurve(double ampl_MHz, double tau, double offset_MHz, double time_ms)
		{
			return 0.0;
		}
	
		/// <summary>
		/// Modules need to compute the maximum sweep rate they can provide and must post this as an exception
		/// if the user requests a sweep rate not supported by the hardware
		/// </summary>
		/// <param name="segments">Sweep segments</param>
		/// <returns>sweepRate Maximum sweep rate</returns>
		public override double MaximumSweepRate(SweepSegmentInfo[] segments)
		{
			double sweepRate = -1d;

			IEnumerator segItr = segments.GetEnumerator();

			while (segItr.MoveNext())
			{
				SweepSegmentInfo segment = (SweepSegmentInfo) segItr.Current;
				for (int ctr = 0; ctr < segment.PreselectorSegments.Count; ctr++)
				{
					PreselectorSegment preselectorSegment = (PreselectorSegment) segment.PreselectorSegments[ctr];
					if (preselectorSegment.PreselectorActive)
					{
						// There is only one valid sweep rate.
						// And preselector do not allow zero span.
						if(preselectorSegment.StartFreq != preselectorSegment.StopFreq)
						{
							// A single fixed rate is reported as soon as any active segment has
							// nonzero width. -1 means no active swept segment was found.
							sweepRate = 1.0299683e12;
							break;
						}
					}
				}
			}
			return sweepRate;
		}

		/// <summary>
		/// Compute the expected bandwidth for input center frequency.
		/// </summary>
		/// <param name="centerFrequencyInHz">center frequency of the sweep.</param>
		/// <returns>expected bandwidth in Hz.</returns>
		public double ExpectedBandwidthInHz(double centerFrequencyInHz)
		{
			// convert to the specialized parameters for this preselector.
			double centerFreqInGHz = centerFrequencyInHz / 1e9;
			// The polynomial takes the frequency in GHz and yields MHz, which is converted to Hz.
			// For example, coefficients 10, 2 and 0 at 5 GHz give 20 MHz, returned as 2e7 Hz.
			return ((double) (m_zeroOrderCoeff + m_firstOrderCoeff * centerFreqInGHz + m_secondOrderCoeff * centerFreqInGHz * centerFreqInGHz) * 1e6);
		}

		/// <summary>
		/// Returns the scan up time required by the preselectors to retune
		/// </summary>
		/// <param name="tgStartFreq">Start frequency of the sweep used for tracking gen calculations</param>
		/// <param name="tgStopFreq">Stop frequency of the sweep used for tracking gen calculations</param>
		/// <returns>Total time in seconds used by the preselector to perform its retune</returns>
		public override double GetScanUpTimeForESCInSecs(double tgStartFreq, double tgStopFreq)
		{
			// default values
			double scanUpTimeMs = 0;
			if (tgStartFreq != tgStopFreq)
			{
				// The default scan-up time applies only when both ends are at or below 8.4 GHz.
				// Otherwise the high band time plus 0.2 ms is used. A zero-width sweep needs no
				// scan-up time.
				if (tgStartFreq <= 8.400e9 && tgStopFreq <= 8.400e9)
				{
					scanUpTimeMs = m_defaultScanUpTimeInMilliSecs;
				}
				else
				{
					scanUpTimeMs = m_highBandScanUpTimeInMilliSecs + 0.2;
				}
			}
			return (scanUpTimeMs / 1000d);
		}

		/// <summary>
		/// Uploads the delay comp RAM from an array of the proper size
		/// </summary>
		/// <param name="values"></param>
		public void LoadDelayCompRam(ushort[] values)
		{
		    m_BusCtrl.EnableBufferQueue();
		    // Only up to DELAY_COMP_RAM_SIZE entries are written, and each is clamped to 65535.
		    // Addresses beyond the supplied data are filled with the last value written, or with 0
		    // when values is empty. All writes are queued between enabling and disabling the bus
		    // buffer.
		    int lengthToLoad = Math.Min(values.Length, DELAY_COMP_RAM_SIZE);
		    ushort index;
		    ushort value = 0;
		    for (index = 0; index < lengthToLoad; index++)
		    {
		        value = values[index];
		        if (value > MAX_DELAY_COMP_RAM)
		        {
		            value = MAX_DELAY_COMP_RAM;
		        }
                YtfDelayCompensationAddressLatch.Set(index);
                YtfDelayCompensationWriteDataLatch.Set(value);
		    }
		    while (index < DELAY_COMP_RAM_SIZE)
		    {
                YtfDelayCompensationAddressLatch.Set(index++);
                YtfDelayCompensationWriteDataLatch.Set(value);
		    }
		    m_BusCtrl.DisableBufferQueue();
		}

		/// <summary>
		/// Computes the sweep rate register value.
		/// </summary>
		/// <param name="sweepRateInMHzPerMilliSecs">sweep rate in MHz per ms</param>
		/// <returns>register value</returns>
		public uint ComputeSweepRate4Register(double sweepRateInMHzPerMilliSecs)
		{
			// The input is in MHz per ms, and callers pass SweepRate in Hz/s divided by 1e9, which
			// is the same number. One register count is 2.3981e-07 MHz/ms. For example, 1e9 Hz/s
			// gives 1.0 / 2.3981e-07, about 4,169,968 counts.
			return (uint) System.Math.Round(sweepRateInMHzPerMilliSecs / 2.3981e-07);
		}
		#endregion

		#region Protected Functions
		/// <summary>
		/// This function sets the Bfc.filter, usually used to let YTF ramp
		/// move off its slope-affecting band boundary
		/// <param name="bfcRequested">bool, true if bfc desired</param>
		/// </summary>
		protected virtual void setupBfc(bool bfcRequested)
		{
			return;
		}

		/// <summary>
		/// The YTF delay is not able to be predicted for all delays as the delay isn't linear over band crossings.
		/// This function is used to predict a number for the dictionaries that correct this problem in sweeps.
		/// </summary>
		/// <param name="userStartFreq">start freq of a scanned sweep in the analyzer</param>
		/// <param name="userStartBand">the starting harmonic band in the scanned sweep</param>
		/// <param name="band">the resulting harmonic band</param>
		/// <returns>delta over true 0 for step adjustment in a scanned sweep in GHz</returns>
		protected virtual double CalculateDelayCompStepAdjustScan(double userStartFreq, int userStartBand, int band)
		{
			double retVal = 0.0;
			double stepFactor = 0.0;

			// get factor from hash table;
			object hashKey = ConstructHashKey(band, userStartBand);
			// A missing table or key falls back to a factor of 0.
			if (m_stepFactors != null
				&& m_stepFactors.ContainsKey(hashKey))
			{
				stepFactor = Convert.ToDouble(m_stepFactors[hashKey]);
			}
			else
			{ 
				// assume 0 this combo is not implemented
				stepFactor = 0d;
			}

			// compare the start freque with the boundary for the start band
			retVal =  (userStartFreq / 1E9) - (m_BandStartFrequencies[userStartBand] / 1E9);
			// The delta is in GHz above the start band's edge. It is clamped to 0..m_MaxStartDelta
			// before the fixed minimums for the 3-to-4 and 5-to-6 crossings are applied. Those
			// minimums are applied after the upper clamp, so they can exceed it.
			if (retVal < 0.0) retVal = 0.0;
			if (retVal > m_MaxStartDelta) retVal = m_MaxStartDelta;
			if (userStartBand == 3 && band == 4 && retVal <= 1.5)
				retVal = 1.5;
			if (userStartBand == 5 && band == 6 && retVal <= 4)
				retVal = 4;
			// multiply factor by delta and return value
			retVal = stepFactor * retVal;
			return retVal;
		}

		/// <summary>
		/// Writes one entry of the tuning offset lookup table to the hardware.
		/// </summary>
		/// <param name="index">table index</param>
		/// <param name="value">table value</param>
		protected void SetArrTuningOffsetLookupTableData(uint index, int value)
		{
			if (YtfTableOffsetAddressLatch != null &&
				YtfTableOffsetAddressLatch.Bound &&
				YtfTableOffsetWriteDataLatch != null &&
				YtfTableOffsetWriteDataLatch.Bound)
				{ 
					YtfTableOffsetAddressLatch.Set(index);
					YtfTableOffsetWriteDataLatch.Set(value);
					// The cache is updated only after both latches are bound and written, so an
					// unbound table leaves the cache unchanged.
					m_ArrTuningOffsetLookupTableData[(int)index] = value;
				}
		}

		/// <summary>
		/// This function performs preselector setup for each preselector
		/// segment,  
		/// </summary>
		/// <param name="preselectorSegment">Preselector segment to be set</param>
		/// <param name="preselectorSegmentCount">Current position in the array of preselector segments</param>
		protected virtual void ProgramPreselector(PreselectorSegment preselectorSegment, 
			int preselectorSegmentCount)
		{
			this.StepFreqReg = 0;
			if (preselectorSegment.PreselectorActive)
			{
				ScanUpSettleTimeReg = preselectorSegment.ScanUpSettlingTimeRegister;
				DehysteresisPulsePeriodReg = preselectorSegment.DehysteresisPulsePeriodRegister;

				// This records the last start frequency per band. It is read back through
				// PreselStartFreqForLastBandRequest.
				m_LastStartFreqForBand[preselectorSegment.Band] = preselectorSegment.StartFreq;

				// Narrow spans, parking, and stepped segments are tuned to the midpoint of the
				// segment as one fixed frequency with the state machine disabled. Everything else
				// runs the hardware sweep.
				if(UserSpanInHz <= m_dehysteresisPulseMinSpanInHz || ParkPreselector || preselectorSegment.SteppedSegment == true)
				{
					SweepEnable = false;
					double freq = preselectorSegment.StartFreq + (preselectorSegment.StopFreq - preselectorSegment.StartFreq) * 0.5;
					uint tmpStartFreqReg = ComputeFreqCount4Register(freq);
					SweepRateReg = preselectorSegment.SweepRateRegister;
					FreqReg = tmpStartFreqReg;
					RFPreselStartFreq = freq;
				}
				else
				{
					SweepEnable = true;
					StartFreqReg = preselectorSegment.StartFreqRegister;
					StopFreqReg = preselectorSegment.StopFreqRegister;
					SweepRateReg = preselectorSegment.SweepRateRegister;
					DelayReg = preselectorSegment.DelayAfterINT_SWPRegister;

					if (preselectorSegmentCount == 0)
					{
						// This is done only for the first segment of a sweep, and only when this
						// span or the previous one reached the dehysteresis minimum. Narrow spans
						// following narrow spans never strobe the reset.
						if ((UserSpanInHz >= m_dehysteresisPulseMinSpanInHz) || (m_previousSweepSpanInHz >= m_dehysteresisPulseMinSpanInHz))
							YtfResetSweepStrobeLatch.Set(0);
					}
					if (DelayCompRamEnabled)
					{
						YtfDelayCompensationRamEnable.Set((byte)1);

						// Load Delay Comp RAM
						switch (preselectorSegment.Band)
						{
							case 1:
								LoadDelayCompRam(this.DelayCompRamBand1);
								// The register takes the divider minus one, so the default divider
								// of 1 writes 0. A divider of 0 would make the subtraction go
								// below zero.
								m_YtfDelayCompensationRamRateDividerLatch.Set(DelayCompRamRateDividers[1] - 1);
								break;
							case 2:
								LoadDelayCompRam(this.DelayCompRamBand2);
								m_YtfDelayCompensationRamRateDividerLatch.Set(DelayCompRamRateDividers[2] - 1);
								break;
							case 3:
								LoadDelayCompRam(this.DelayCompRamBand3);
								m_YtfDelayCompensationRamRateDividerLatch.Set(DelayCompRamRateDividers[3] - 1);
								break;
							case 4:
								LoadDelayCompRam(this.DelayCompRamBand4);
								m_YtfDelayCompensationRamRateDividerLatch.Set(DelayCompRamRateDividers[4] - 1);
								break;
						}
					}
                    else
                    {
                        YtfDelayCompensationRamEnable.Set((byte)0);
                    }
				}
			}
			else
			{
				if (!ParkPreselector)
				{
					setupBfc(false);
					// Inactive segments park the filter at the off frequency with the sweep
					// disabled, unless the preselector is being parked deliberately.
					Band0ParkFreqReg = ComputeFreqCount4Register(m_ytfOffFrequency);	// band0ParkFrequency
					SweepEnable = false; //ys Enable
				}
			}
			// This is recorded for every segment, active or not, so the next sweep's first-segment
			// reset check compares against this span.
			m_previousSweepSpanInHz = this.UserSpanInHz;
		}

		// <summary>
		// 5-Dec-2011
		// Determines the value to use for scan up settling time in YTF hardware.
		// </summary>
		// <param name="mixFreqBandRoute">mixing band route of the segment</param>
		// <returns>uint scanUpSettlingTimeHardwareRegister</returns>
		protected virtual uint ComputeScanUpSettlingTime(MixFreqBandRouteSelectEnum mixFreqBandRoute, bool stepMode)
		{
			double scanUpTimeMs = 0;
			if (stepMode == false)
			{
				if (mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand6 ||
					mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand5 ||
					mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand4 ||
					mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand3 ||
					mixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand2)
				{
					scanUpTimeMs = this.m_highBandScanUpTimeInMilliSecs;
				}
				else
				{
					scanUpTimeMs = this.m_defaultScanUpTimeInMilliSecs;
				}
			}

			// The register counts 1.6 us ticks, and 0.0016 ms is one tick. For example, the high
			// band default of 10 ms gives 6250 and the 4 ms default gives 2500. Step mode leaves
			// the time at 0, so the register is written as 0.
			return((uint)(scanUpTimeMs/0.0016));
		}

		/// <summary>
		/// This function converts the current and the starting band to a hash key to allow multiple bands 
		/// to be used for step factors.
		/// </summary>
		/// <param name="currentlyInBand"></param>
		/// <param name="startedInBand"></param>
		/// <returns>uint</returns>
		protected uint ConstructHashKey(int currentlyInBand, int startedInBand)
		{
			// The current band goes in the high nibble and the starting band in the low nibble.
			// For example, currently in band 4 having started in band 3 gives 0x43 = 67. Keys are
			// unique only while the start band is below 16.
			return (uint)((((byte)0 | currentlyInBand) << 4) | startedInBand);
		}

		// <summary>
		// Additional step adjust added in an intermediate solution to deal 
		// with the special case of preselector characterization.
		//
		// Determines the preselector delay step to be added based up the sweeprate
		// and current harmonic band. 26-Feb-2013.
		// </summary>
		/// <value></value>
		protected virtual int DetermineAdditionalStepAdjust(PreselectorSegment preselectorSegment)
		{
			double startOffsetFromBandEdge = GetSegmentOffsetFromBandEdge_GHz(preselectorSegment);

			// sweeprate is in a different form than the preselectorSegment.sweeprate
			return (int)Math.Round((this.RetrieveAdditionalStepAdjust(preselectorSegment.Band)) * preselectorSegment.SweepRateFactor * startOffsetFromBandEdge);
		}

		/// <summary>
		/// Offset of the segment data acquisition start frequency from its band start, in GHz.
		/// </summary>
		/// <param name="preselectorSegment">Preselector segment</param>
		/// <returns>offset in GHz</returns>
		protected double GetSegmentOffsetFromBandEdge_GHz(PreselectorSegment preselectorSegment)
		{
			// Both frequencies are in Hz and the result is in GHz. For example, a start of 8.0 GHz
			// with a band start of 7.5 GHz gives 0.5. A start below the band edge gives a negative
			// offset.
			return ((preselectorSegment.DataAcqStartFreq - this.m_BandStartFrequencies[preselectorSegment.Band]) / 1E9);
		}

		// <summary>
		/// Looks up the delta step required to adjust from one delay comp slope
		/// to another in scanned sweeps.
		/// </summary>
		/// <value></value>
		protected virtual int RetrieveAdditionalStepAdjust(int band)
		{
			return this.m_AdditionalStepAdjust[band];
		}

		/// <summary>
		/// Uses the band start frequency table to figure out the band that the start 
		/// freq is in; returns the index in m_BandStartFrequencies, in effect a band index.
		/// </summary>
		protected virtual int MapUserStartFreqToHarmonicBand(double startFreq)
		{
			    int band = 0;
				// If startFreq is at or above the last table entry, band 6 is returned. Otherwise
				// the result is the index just below the first entry that exceeds startFreq. Band
				// 0 is promoted to 1, so the result is never 0. With the 50 GHz defaults still in
				// place, every start below 50 GHz maps to band 1.
				if (startFreq >= this.m_BandStartFrequencies[this.m_BandStartFrequencies.Length -1])
				{
					band = 6;
				}
				else
				{
					for (int i=1; i < this.m_BandStartFrequencies.Length ; i++)
					{
						if (startFreq < this.m_BandStartFrequencies[i])
						{
							band = i - 1;
							break;
						}
					}
				}
				if (band == 0) band = 1;
				return band;
		}

		#endregion

		#region Utility functions
		// <summary>
		// compute the delay after INT_SWP in register for hardware.
		// </summary>
		// <value></value>
		private uint ComputeDelayAfterINT_SWP4Register(double delayInSecs)
		{
			// the register is a 100 ns clock
			return (uint) System.Math.Round(delayInSecs/1.0e-07);
		}

		// <summary>
		// compute the dehysteresis pulse period in register for hardware.
		// </summary>
		// <value></value>
		private uint ComputeDehysteresisPeriod4Register(double dehysterisisPeriodInSecs)
		{
			// the register is a 1.6 us clock
			return (uint) System.Math.Round(dehysterisisPeriodInSecs/1.6e-06);
		}

		/// <summary>
		/// This routine computes the length of time before the first sweep as a function of start frequency.
		/// </summary>
		/// <param name="segmentStartFreqInHz">Start frequency of the segment.</param>
		/// <returns>First sweep time delay in seconds.</returns>
		private double ComputeFirstSweepTimeDelay(double segmentStartFreqInHz)
		{
			// Min time is the dehysteresis pulse width
			double firstSweepDelayInMilliSecs = this.m_dehysteresisPulseWidthInMilliSecs;
			// The settling table spreads 0..27 GHz over m_postDehysteresisSettlingTimeDataSize
			// entries, 64 by default. For example, 13.5 GHz gives floor(13.5e9 / 2.7e10 * 64) =
			// 32. Anything at or above 27 GHz is clamped to the last entry, 63.
			uint tableIndex = (uint) System.Math.Floor(segmentStartFreqInHz / 2.7e10 * this.m_postDehysteresisSettlingTimeDataSize);
			if (tableIndex >= this.m_postDehysteresisSettlingTimeDataSize)
			{
				tableIndex = this.m_postDehysteresisSettlingTimeDataSize - 1;
			}

			// Add the table value to the dehyst pulse width.
			firstSweepDelayInMilliSecs += this.m_ArrPostDehysteresisSettlingTimeDataInMilliSecs[(int) tableIndex];

			// Convert to seconds.
			return (firstSweepDelayInMilliSecs/1000.0);
		}

		/// <summary>
		/// Computes the delay from the end of the YTF sweep before data acquisition.
		/// </summary>
		/// <param name="addPresweep">true to add the difference of the LO and preselector presweep times</param>
		/// <param name="preselectorSegment">Preselector segment.</param>
		/// <param name="loSegment">LO data acquisition segment.</param>
		/// <returns>Delay time in seconds.</returns>
		private double ComputeDelayAfterINT_SWPInSecs(bool addPresweep, PreselectorSegment preselectorSegment, LODataAcqSegment loSegment)
		{
			double delayInSecs = 0.0;

			if (addPresweep == true)
			{
				// The difference can be negative when the preselector presweep is longer than the
				// LO's. The result is clamped to 0..1.68 s so it fits the 100 ns delay register.
				delayInSecs += loSegment.PreSweepTime - preselectorSegment.PreSweepTime;
			}
			delayInSecs += preselectorSegment.GateDiscardedBucketsDelay;

			if (delayInSecs < 0.0)
				delayInSecs = 0.0;
			if (delayInSecs > 1.68)
				delayInSecs = 1.68;
			return delayInSecs;
		}


		private void SetArrPostDehysteresisSettlingTimeData(uint index, double value)
		{
			// A write happens when the index is new, the value changed, or m_sync forces it. The
			// cache stores the clamped value.
			if (!m_ArrPostDehysteresisSettlingTimeDataInMilliSecs.ContainsKey((int)index) || (value != m_ArrPostDehysteresisSettlingTimeDataInMilliSecs[(int)index]) || m_sync)
			{
				if (YtfPostDehysteresisSettlingAddressLatch != null && YtfPostDehysteresisSettlingAddressLatch.Bound && YtfPostDehysteresisSettlingWriteDataLatch != null && YtfPostDehysteresisSettlingWriteDataLatch.Bound)
				{
					if (value < 0.0)
					{
						value = 0;
					}
					if (value > 104.86)
					{
						value = 104.86;
					}
					// Values are held in ms and written as 1.6 us ticks after clamping to
					// 0..104.86 ms. For example, 1 ms gives 625 and 104.86 ms gives (int)65537.5 =
					// 65537. The cache keeps the clamped ms value, not the tick count.
					int convertedValue = (int)(value / 0.0016);
					YtfPostDehysteresisSettlingAddressLatch.Set(index);
					YtfPostDehysteresisSettlingWriteDataLatch.Set(convertedValue);
					m_ArrPostDehysteresisSettlingTimeDataInMilliSecs[(int)index] = value;
				}
			}
		}

		private void SetArrTuningTemperatureErrorsData(uint index, double value)
		{
			if (!m_ArrTuningTemperatureErrorsDataInMHz.ContainsKey((int)index) || (value != m_ArrTuningTemperatureErrorsDataInMHz[(int)index]) || m_sync)
			{
                if (YtfTemperatureCompensationAddressLatch != null && YtfTemperatureCompensationAddressLatch.Bound && YtfTemperatureCompensationWriteDataLatch != null && YtfTemperatureCompensationWriteDataLatch.Bound)
                {
                    // The error in MHz is scaled by the current tuning slope into a signed count,
                    // then clamped to -128..127. This makes the result depend on TuningSlope at
                    // the moment the cal row arrives. A later slope change does not rewrite the
                    // entries already in the table.
                    int convertedValue = (int)Math.Round(value * m_TuningSlope * 9.6154e-06);
                    if (convertedValue < -128)
                    {
                        convertedValue = -128;
                    }
                    if (convertedValue > 127)
                    {
                        convertedValue = 127;
                    }
                    YtfTemperatureCompensationAddressLatch.Set(index);
                    YtfTemperatureCompensationWriteDataLatch.Set(convertedValue);
                    m_ArrTuningTemperatureErrorsDataInMHz[(int)index] = value;
                }
			}
		}

		private void TriggerIntSweep(double sweepLengthInSecs, AbortHandler abortHandler)
		{
			if (m_ToronadoTrigger != null)
			{
				ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();
				SacqTriggerConfig triggerConfig = new SacqTriggerConfig();
				triggerConfig.TriggerType = TriggerSource.FreeRun;
				// The sweep length is converted from seconds to sample clock counts for the
				// trigger timing.
				timingConfig.SweepLength = (ulong)(sweepLengthInSecs * ToronadoDigitalIf.SampleClockRate);
				m_ToronadoTrigger.SetupTiming(timingConfig);
				m_ToronadoTrigger.SetupTrigger(triggerConfig, abortHandler);
				m_ToronadoTrigger.ArmTrigger(triggerConfig, abortHandler);
			}
		}

		private void YtfSweep(IEnumerator ctr)
		{	
			IEnumerator segctr;
			bool backedUpToStart = false;
			while (ctr.MoveNext())
			{
				SweepSegmentInfo segment = (SweepSegmentInfo) ctr.Current;
				segctr = segment.LOSegments.GetEnumerator();

				while (segctr.MoveNext())
				{
					LODataAcqSegment lODataAcqSegment = (LODataAcqSegment) segctr.Current;
					PreselectorSegment preselectorSegment = new PreselectorSegment();
					preselectorSegment.ScanUpSweepRateNormal = m_scanUpRateNormal;
					
					if (this.BandLock > 0 || (this.BandLock == -1 && segment.MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0))
					{
                        if (PreselectorAvailable(segment.MixFreqBandRoute))
						{
							preselectorSegment.PreselectorActive = true;

							preselectorSegment.StopFreq = lODataAcqSegment.DataAcqStop.Freq;
							preselectorSegment.DataAcqStartFreq = lODataAcqSegment.DataAcqStart.Freq;
							preselectorSegment.DataAcqStopFreq = lODataAcqSegment.DataAcqStop.Freq;
							preselectorSegment.DataAcqSweepTime = lODataAcqSegment.DataAcqSweepTime;
							preselectorSegment.Band = lODataAcqSegment.RFBand;

							preselectorSegment.SteppedSegment = false;
							preselectorSegment.StepFreq =  (preselectorSegment.DataAcqStopFreq - preselectorSegment.DataAcqStartFreq)
								/((double) (segment.NBuckets - 1));

							// every active segment after the first one backs up to start.
							preselectorSegment.BackedUpToStart = backedUpToStart;
							backedUpToStart = true;

							// For a zero-width segment, the start is the single frequency and no
							// backup is applied.
							if (lODataAcqSegment.DataAcqStart.Freq == lODataAcqSegment.DataAcqStop.Freq)
							{ 
								m_firstSegmentWithPreselectorInfo = false;
								preselectorSegment.StartFreq = lODataAcqSegment.DataAcqStart.Freq;
							}
							else
							{
								if (m_firstSegmentWithPreselectorInfo)
								{
									m_firstSegmentWithPreselectorInfo = false;
								}
								preselectorSegment.StartFreq = preselectorSegment.DataAcqStartFreq;

								// Backup is skipped for tracking generator and RF step mode
								// segments, so those start exactly at the data acquisition start.
								if (lODataAcqSegment.TGState == false && lODataAcqSegment.RFPreselStepMode == false)
								{
									preselectorSegment.StartFreq -= BackupFreq(preselectorSegment);
								}
							}

							// Segments that start above 49 GHz use the clamped scan-up rate
							// instead of the normal one.
							if (preselectorSegment.StartFreq > 4.9e10)
							{
								preselectorSegment.ScanUpSweepRateNormal = m_scanUpRateNormalClampedRate;
							}
						}
					}
				
					segment.PreselectorSegments.Add(preselectorSegment);
				}
			}
		}
		#endregion

		#region CalFiles row change event handling
		//
		// Define callback functions here
		//
		// <summary>
		// <para>Responsible for updating post dehysteresis settling time data as calfiles are updated.</para>
		// </summary>
		// <param name="sender"></param>
		// <param name="e"></param>
		private void YtfPostDehysteresisSettlingTimeRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			// Row 0 of the settling time file carries no table data. Row n is stored at table
			// index n - 1.
			if (index == 0)
				return;
			double value = e.Value;

			index--;
			SetArrPostDehysteresisSettlingTimeData((uint)index, value);
		}

		// <summary>
		// <para>Responsible for updating tuning temperature errors data as calfiles are updated.</para>
		// </summary>
		// <param name="sender"></param>
		// <param name="e"></param>
		private void YtfTuningTemperatureErrorsRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			// This uses the same row n to index n - 1 shift as the settling table. Zero and
			// negative rows are ignored.
			if (index <= 0)
				return;
			double value = e.Value;

			index--;
			SetArrTuningTemperatureErrorsData((uint)index, value);
		}
		// <summary>
		// Responsible for storing YTF presweep frequency modeling coefficent values as the
		// cal file is read, or its value changes.
		// </summary>
		// <param name="sender"></param>
		// <param name="e"></param>
		private void YTFPresweepFreqCoeffsRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if ((index > 0) && (index <= 4))
			{
				// Cal rows 1..4 fill coefficients 0..3, and row 0 is ignored. Any higher row
				// aborts by throwing, because BackupFreq reads exactly four coefficients.
				m_PreSweepFreqCoeff[index-1] = e.Value;
			}
			else if (index > 4) 
			{
				throw new Exception("Invalid index in Presweep freq coefficients table");
			}
		}

		private void YtfDelayCompDefaultsRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			// Only rows 30 and 31 are used here, for the temperature threshold and the correction
			// ratio. Lower rows are ignored, and the constructor defaults of 40 deg C and 0.7 stay
			// in effect until these rows arrive.
			if (index <= 29)
				return;

			double value = e.Value;
			switch (index)
			{
				case 30:
					m_ytfThresholdTempForDelayCompTempCorrInDegC = value;
					break;
				case 31:
					m_ytfDelayCompTempCorrRatio = value;
					break;
				default:
					break;
			}
		}

        // <summary>
        // <para>Responsible for updating the delay comp when the temperature setting changes.</para>
        // </summary>
        // <param name="sender"></param>
        // <param name="e"></param>
        private void SystemTemperatureRowChanged(object sender, CalFileChangedEventArgs e)
        {
			if (m_YtfTherm != null)
			{
				double temp = m_YtfTherm.TemperatureReading;
				// This always starts from the stored cal file value rather than the current
				// register. Repeated temperature events therefore never compound their
				// corrections.
				uint newDelayCompSlope = m_ytfDelayCompSlopeCalFileValue;

				if (temp >= m_ytfThresholdTempForDelayCompTempCorrInDegC)
				{
					// The correction applies only at or above the threshold temperature, which
					// defaults to 40 deg C. It subtracts round(ratio * degrees above threshold)
					// from the cal file slope. For example, with a cal slope of 1000, ratio 0.7
					// and 50 deg C, 7 is subtracted and 993 is written.
					newDelayCompSlope -= (uint)(Math.Round(m_ytfDelayCompTempCorrRatio * (temp - m_ytfThresholdTempForDelayCompTempCorrInDegC)));
				}

				this.DelayCompSlopeReg = newDelayCompSlope;
            }
		}

        /// <summary>
        /// Stores the delay dc intercept and delay slope as the cal file is read or changes.
        /// </summary>
		private void YTFDelayParametersRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			if (index <= 0)
				return;
			
			double value = e.Value;
			switch (index)
			{
				case 1: // 
					m_ytfDelayDcIntercept = value;
					break;
				case 2: // 
					m_ytfDelaySlope = value;
					break;
			}
		}

        /// <summary> 
        /// On calibration, write the new band start frequencies out to this module.
        /// </summary>
        private void MixingBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index != 0 &&
                index != 3 &&
                index != 6 &&
                index != 9 &&
                index != 12 &&
                index != 15 &&
                index != 18)
            {
                return;
            }
            
            double value = e.Value;
            // The mixing band breaks file holds band starts on every third row. Rows 0, 3, ..., 18
            // map to indices 0..6, and every other row is ignored. Indices 7..26 keep their 50 GHz
            // default.
            index = index / 3;

            this.m_BandStartFrequencies[index] = value;
        }
        #endregion

		#region Protected and Private fields
		/// <summary>
		/// Values of the DelayCoefficientIndex Latch
		/// </summary>
		public enum DelayCoefficientType
		{
			/// <summary>
			/// The band step value
			/// </summary>
			Step = (0),
			/// <summary>
			/// The band slope value
			/// </summary>
			Slope,
			/// <summary>
			/// The band Ramp offset
			/// </summary>
			Ramp,
			/// <summary>
			/// The band ramp time
			/// </summary>
			RampTime,
			/// <summary>
			/// The band additional ramp offset
			/// </summary>
			AddRamp,
			/// <summary>
			/// The band additional ramp time
			/// </summary>
			AddRampTime
		}

		/// <summary>
		/// <para>This enum identified the choices for YTF filter selction.</para>
		/// <para>Specific frequency requirements related to filter are private.</para>
		/// </summary>
		public enum YtfFilterSelectEnum : int
		{
			/// <summary>
			/// <para>Narrow Low Pass Filter to set YTF yig ramp.</para>
			/// </summary>
			Narrow100HzLPF = 0,
			/// <summary>
			/// <para>Wide Low Pass Filter to set YTF yig ramp.</para>
			/// </summary>
			Wide10kHzLPF = 1
		}

		/// <summary>
		/// DelayCompAdjustType
		/// This enum helps identify when to activate the step or slope
		/// ram adjustment.
		/// </summary>
		public enum DelayCompAdjustType : int
		{
			/// <summary>
			/// Ramp slope adjust in delay compensation RAM
			/// </summary>
			Slope = 0,
			/// <summary>
			/// Ramp offset adjust in delay compensation RAM
			/// </summary>
			Step = 1
		}	

		// <summary>
		// Ramp Filter
		// </summary>
		public Latch YtfFilterSelectLatch;

		// <summary>
		// 
		// YTF Drive Enable, YTF Control Write Reg Bit13
		// </summary>
		public Latch YtfDriveEnableLatch;
		// <summary>
		// 
		// YTF State Machine Sweep Enable, YTF Control Write Reg Bit14
		// </summary>
		public Latch YtfSweepEnableLatch;
		// <summary>
		// 
		// YTF State Machine dehysteresis Enable, YTF Control Write Reg Bit10
		// </summary>
		public Latch YtfDehysteresisEnableLatch;
		// <summary>
		// 
		// YTF State Machine post dehysteresis settling Enable, YTF Control Write Reg Bit11
		// </summary>
		public Latch YtfPostDehysteresisSettlingEnableLatch;
		// <summary>
		// 
		// YTF State Machine temperature compensation Enable, YTF Control Write Reg Bit12
		// </summary>
		public Latch YtfTemperatureCompensationEnableLatch;
		// <summary>
		// 
		// YTF State Machine delay compensation Enable, YTF Control Write Reg Bit15
		// </summary>
		public Latch YtfDelayCompensationEnableLatch;
		// <summary>
		// 
		// YTF State Machine hysteresis compensation Enable, YTF Control Write Reg Bit16
		// </summary>
		public Latch YtfHysteresisCompensationEnableLatch;
		// <summary>
		// 
		// YTF State Machine reset sweep strobe, YTF Control Write Reg Bit0
		// </summary>
		public Latch YtfResetSweepStrobeLatch;
		// <summary>
		// 
		// YTF State Machine segment start freqency,YTF Reg Write Reg A
		// </summary>
		public Latch YtfStartFreqLatch;
		// <summary>
		// 
		// YTF State Machine segment stop freqency, YTF Reg Write Reg B
		// </summary>
		public Latch YtfStopFreqLatch;
		// <summary>
		// 
		// YTF State Machine sweep step freqency, YTF Reg Write Reg C
		// </summary>
		public Latch YtfStepFreqLatch;
		// <summary>
		// 
		// YTF State Machine sweep rate, YTF Reg Write Reg D
		// </summary>
		public Latch YtfSweepRateLatch;
		// <summary>
		// 
		// YTF State Machine segment trigger delay, YTF Reg Write Reg F
		// </summary>
		public Latch YtfDelayLatch;
		// <summary>
		// 
		// YTF FYIG State Machine sweep dehysteresis pulse period, YTF Reg Write Reg 10
		// </summary>
		public Latch YtfDehysteresisPulsePeriodLatch;
		// <summary>
		// 
		// YTF Freq Reg Latch
		// </summary>
		public Latch YtfFrequencyLatch;
		// 
		// YTF Tuning Slope Latch
		// </summary>
		public Latch YtfTuningSlopeLatch;
		// 
		// YTF Tuning Offset Latch
		// </summary>
		public Latch YtfTuningOffsetLatch;
		// <summary>
		// 
		// YTF Current Average Temp
		// </summary>
		public Latch YtfCurrentTemperatureLatch;
		// <summary>
		// 
		// YTF offset lookup table index Latch
		// </summary>
		public Latch YtfTableOffsetAddressLatch;
		// <summary>
		// 
		// YTF offset lookup table writing data Latch
		// </summary>
		public Latch YtfTableOffsetWriteDataLatch;
		// <summary>
		// 
		// YTF offset lookup table reading data Latch
		// </summary>
		public Latch YtfTableOffsetReadDataLatch;
		// <summary>
		// 
		// YTF FYIG State Machine post dehysteresis index Latch
		// </summary>
		public Latch YtfPostDehysteresisSettlingAddressLatch;
		// <summary>
		// 
		// YTF FYIG State Machine post dehysteresis writing data Latch
		// </summary>
		public Latch YtfPostDehysteresisSettlingWriteDataLatch;
		// <summary>
		// 
		// YTF FYIG State Machine post dehysteresis reading data Latch
		// </summary>
		public Latch YtfPostDehysteresisSettlingReadDataLatch;
		// <summary>
		// 
		// YTF State Machine temperature compensation index Latch
		// </summary>
		public Latch YtfTemperatureCompensationAddressLatch;
		// <summary>
		// 
		// YTF State Machine temperature compensation writing data Latch
		// </summary>
		public Latch YtfTemperatureCompensationWriteDataLatch;
		// <summary>
		// 
		// YTF State Machine temperature compensation reading data Latch
		// </summary>
		public Latch YtfTemperatureCompensationReadDataLatch;
		// <summary>
		// 
		// YTF State Machine delay compensation index Latch
		// </summary>
		public Latch YtfDelayCompensationAddressLatch;
		// <summary>
		// 
		// YTF State Machine delay compensation writing data Latch
		// </summary>
		public Latch YtfDelayCompensationWriteDataLatch;
		// <summary>
		// 
		// YTF State Machine delay compensation reading data Latch
		// </summary>
		public Latch YtfDelayCompensationReadDataLatch;
		// <summary>
		// 
		// YTF State Machine delay compensation algorithm, write 1 to use the delay compensation ram
		// </summary>
		public Latch YtfDelayCompensationRamEnable;		
		// <summary>
		// 
		//YTF Scan Up Settling Time
		// </summary>
		public Latch YtfScanUpSettleTimeLatch;		
		// <summary>
		// 
		// YTF Scan Up Sweeprate Normal
		// </summary>
		public Latch YtfScanUpSweepRateNormalLatch;		
		// <summary>
		// 
		// YTF Scan Up Sweeprate Accuracy
		// </summary>
		public Latch YtfScanUpSweepRateAccuracyLatch;
		// <summary>
		// 
		// YTF Scan Up Sweeprate alignment
		// </summary>
		public Latch YtfScanUpSweepRateAlignmentLatch;
		// <summary>
		// 
		// YTF Accuracy Mode
		// </summary>
		public Latch YtfAccuracyModeLatch;
		// <summary>
		// 
		// YTF Delay Comp Sweep Rate
		// </summary>
		public Latch YtfDelayCompSlowSweepRateLatch;		
		// <summary>
		// 
		// YTF Delay Comp Step
		// </summary>
		public Latch YtfDelayCompSlowSweepStepLatch;		
		// <summary>
		// 
		// YTF Delay Comp Low Frequency
		// </summary>
		public Latch YtfDelayCompLowFreqLatch;		
		// <summary>
		// 
		// YTF Delay Comp Low Frequency Step
		// </summary>
		public Latch YtfDelayCompLowFreqStepLatch;		
		// <summary>
		// 
		// YTF Delay Comp First Sweep Rate
		// </summary>
		public Latch YtfDelayCompSweepRate1Latch;		
		// <summary>
		// 
		// YTF Delay Comp First Frequency
		// </summary>
		public Latch YtfDelayCompFreq1Latch;		
		// <summary>
		// 
		// YTF Delay Comp First Frequency Step
		// </summary>
		public Latch YtfDelayCompFreqStep1Latch;		
		// <summary>
		// 
		// YTF Delay Comp Second Sweep Rate
		// </summary>
		public Latch YtfDelayCompSweepRate2Latch;		
		// <summary>
		// 
		// YTF Delay Comp Second Frequency
		// </summary>
		public Latch YtfDelayCompFreq2Latch;		
		// <summary>
		// 
		// YTF Delay Comp Second Frequency Step
		// </summary>
		public Latch YtfDelayCompFreqStep2Latch;		
		// <summary>
		// 
		// YTF Delay CompThird Sweep Rate
		// </summary>
		public Latch YtfDelayCompSweepRate3Latch;		
		// <summary>
		// 
		// YTF Delay Comp Third Frequency
		// </summary>
		public Latch YtfDelayCompFreq3Latch;		
		// <summary>
		// 
		// YTF Delay Comp Third Frequency Step
		// </summary>
		public Latch YtfDelayCompFreqStep3Latch;		
		// <summary>
		// 
		// YTF Delay Comp Begining Ramp Freqeuncy
		// </summary>
		public Latch YtfDelayCompSlopeRampFreqLatch;
		// <summary>
		// 
		// YTF Delay Comp Ramp In Frequency
		// </summary>
		public Latch YtfDelayCompSlopeRampLatch;		
		// <summary>
		// 
		// YTF Delay Comp Final Slope
		// </summary>
		public Latch YtfDelayCompSlopeLatch;		
		// <summary>
		// 
		// YTF Delay Comp Reserved 1
		// </summary>
		public Latch YtfDelayCompReserved1Latch;		
		// <summary>
		// 
		// YTF Delay Comp Reserved 2
		// </summary>
		public Latch YtfDelayCompReserved2Latch;
		// <summary>
		// 
		// YTF Delay Comp Reserved 3
		// </summary>
		public Latch YtfDelayCompReserved3Latch;
		// <summary>
		// 
		// YTF Delay Comp Reserved 4
		// </summary>
		public Latch YtfDelayCompReserved4Latch;
		// <summary>
		//
		// YTF Band0 Park Frequency Latch
		// </summary>
		public Latch YtfBand0ParkFrequencyLatch;
		// <summary>
		//
		// YTF Ramp DAC Latch
		// </summary>
		public Latch YtfRampDacLatch;
		// <summary>
		//
		// YTF Ramp DAC Readback Latch
		// </summary>
		public Latch YtfRampDacReadbackLatch;
		// <summary>
		//
		// YTF dehysteresis pulse shapelatch
		// </summary>
		public Latch YtfDehysteresisPulseShapeLatch;
		// <summary>
		//
		// YTF dehysteresis latch
		// </summary>
		public Latch YtfDehysteresisMaxFreqLatch;
		// <summary>
		//
		// YTF Hardware slope adjust latch for the delay comp word ram
		// </summary>
		public Latch m_YtfDelayCompensationRamSlopeAdjustLatch;
		/// <summary>
		///
		/// YTF Hardware Sweep Clock Rate Divider for the Delay Comp RAM
		/// </summary>
		public Latch m_YtfDelayCompensationRamRateDividerLatch;

		// <summary>
		// Determines which delay comp band to use for dat params.
		/// </summary>
		public Latch YtfDelayCompBandSelectLatch;

		// <summary>
		// The following latches are for delay comp, per band.
		//
		//  BAND1_STEP		-> Latch.YtfDelayCompBand1Step
		//  BAND1_SLOPE		-> Latch.YtfDelayCompBand1Slope
		//  BAND1_RAMP		-> Latch.YtfDelayCompBand1Ramp
		//  BAND1_RAMP_TIME	-> Latch.YtfDelayCompBand1RampTime
		/// </summary>
		public Latch YtfDelayCompBand1StepLatch;
		public Latch YtfDelayCompBand1SlopeLatch;
		public Latch YtfDelayCompBand1RampLatch;
		public Latch YtfDelayCompBand1RampTimeLatch;

		public Latch YtfDelayCompBand2StepLatch;
		public Latch YtfDelayCompBand2SlopeLatch;
		public Latch YtfDelayCompBand2RampLatch;
		public Latch YtfDelayCompBand2RampTimeLatch;
		
		public Latch YtfDelayCompBand3StepLatch;
		public Latch YtfDelayCompBand3SlopeLatch;
		public Latch YtfDelayCompBand3RampLatch;
		public Latch YtfDelayCompBand3RampTimeLatch;

		public Latch YtfDelayCompBand4StepLatch;
		public Latch YtfDelayCompBand4SlopeLatch;
		public Latch YtfDelayCompBand4RampLatch;
		public Latch YtfDelayCompBand4RampTimeLatch;

		public Latch YtfDelayCompBand5StepLatch;
		public Latch YtfDelayCompBand5SlopeLatch;
		public Latch YtfDelayCompBand5RampLatch;
		public Latch YtfDelayCompBand5RampTimeLatch;

		public Latch YtfDelayCompBand6StepLatch;
		public Latch YtfDelayCompBand6SlopeLatch;
		public Latch YtfDelayCompBand6RampLatch;
		public Latch YtfDelayCompBand6RampTimeLatch;

		// <summary>
		// Additional delay comp latches for scanned sweeps.
		//
		//  BAND1_STEP_SCAN		-> Latch.YtfDelayCompBand1StepScan
		//  BAND1_SLOPE_SCAN	-> Latch.YtfDelayCompBand1SlopeScan
		//  BAND1_RAMP_SCAN		-> Latch.YtfDelayCompBand1RampScan
		//  BAND1_RAMP_TIME_SCAN-> Latch.YtfDelayCompBand1RampTimeScan
	/// </summary>
		public Latch YtfDelayCompBand1StepScanLatch;
		public Latch YtfDelayCompBand1SlopeScanLatch;
		public Latch YtfDelayCompBand1RampScanLatch;
		public Latch YtfDelayCompBand1RampTimeScanLatch;

		public Latch YtfDelayCompBand2StepScanLatch;
		public Latch YtfDelayCompBand2SlopeScanLatch;
		public Latch YtfDelayCompBand2RampScanLatch;
		public Latch YtfDelayCompBand2RampTimeScanLatch;
		
		public Latch YtfDelayCompBand3StepScanLatch;
		public Latch YtfDelayCompBand3SlopeScanLatch;
		public Latch YtfDelayCompBand3RampScanLatch;
		public Latch YtfDelayCompBand3RampTimeScanLatch;

		public Latch YtfDelayCompBand4StepScanLatch;
		public Latch YtfDelayCompBand4SlopeScanLatch;
		public Latch YtfDelayCompBand4RampScanLatch;
		public Latch YtfDelayCompBand4RampTimeScanLatch;

		public Latch YtfDelayCompBand5StepScanLatch;
		public Latch YtfDelayCompBand5SlopeScanLatch;
		public Latch YtfDelayCompBand5RampScanLatch;
		public Latch YtfDelayCompBand5RampTimeScanLatch;

		public Latch YtfDelayCompBand6StepScanLatch;
		public Latch YtfDelayCompBand6SlopeScanLatch;
		public Latch YtfDelayCompBand6RampScanLatch;
		public Latch YtfDelayCompBand6RampTimeScanLatch;

		// <summary>
		// Delay comp step adjust for scanned sweeps.
		/// </summary>
		public Latch YtfDelayCompStepScanAdjust;

        // <summary>
        // YTF Presel Temperture Sensor link for binding.
        // </summary>
        protected Thermometer m_YtfTherm;

		// <summary>
		// Hardware statistics module.
		// </summary>
		protected HardwareStatistics m_hardwareStatistics;

		// <summary>
		// Bus controller used for buffered register writes.
		// </summary>
		protected ILBControl m_BusCtrl;

		// <summary>
		// This is stored the require that we only program it when it has changed!
		// </summary>
		protected double m_PreselectorAdjustInHz;
		// <summary>
		// This is the Current Tuning slope in hardware, so we 
		// only program it when it has changed!
		// </summary>
		protected int m_TuningSlope;
		// <summary>
		// This is the Current Tuning offset in hardware,
		// so we only program it when it has changed!
		// </summary>
		protected short m_TuningOffset;
		// <summary>
		// DateTime cal table was written
		// </summary>
		protected double m_dateTimeOfCharacterization;

		/// <summary>
		/// TemperatureOfCharacterization - Taken from the last run of the calibration"
		/// </summary>
		/// <remarks></remarks>
		protected double m_tempOfCharacterization;

		// <summary>
		// YTFBfcSettlingAccuracyMode determines the Bfc filter
		// length in accuracy mode, and is measured in ms.
		// </summary>
		protected int m_YtfBfcSettlingAccuracyMode;

		// <summary>
		// YTFBfcSettlingNormalMode determines the Bfc filter
		// length in normal mode, and is measured in ms.
		// </summary>
		protected int m_YtfBfcSettlingNormalMode;

		// <summary>
		// YTFBfcSettlingAlignmentMode determines the Bfc filter
		// length in alignment mode, and is measured in ms.
		// </summary>
		protected int m_YtfBfcSettlingAlignmentMode;

		/// <summary>
		/// Used to determine the dehysteresis pulse width in mSecs.
		/// </summary>
		protected double m_dehysteresisPulseWidthInMilliSecs;
			
		/// <summary>
		/// Used to determine the dehysteresis minimum span in hz.
		/// </summary>
		protected double m_dehysteresisPulseMinSpanInHz;
			
		/// <summary>
		/// Used to determine if a preselector segment will include the PresweepTime.
		/// </summary>
		protected double m_sweepRateInHzPerSecDehysterisisThreshold;

		/// <summary>
		/// Used to determine if a preselector segment will include the PresweepTime.
		/// </summary>
		protected double m_backupPresweepFrequencyInHzDehysterisisThreshold;

		/// <summary>
		/// Used to determine if a preselector segment will include the PresweepTime.
		/// </summary>
		protected double m_retraceFrequencyDeltaInHzDehysterisisThreshold;

		/// <summary>
		/// Preselector route.
		/// </summary>
		protected Preselector.PreselectorRouteSelectEnum m_PreselectorRoute;

		// <summary>
		// m_zeroOrderCoeff of MAP bandpass.
		// </summary>
		protected double m_zeroOrderCoeff;
		// <summary>
		// m_firstOrderCoeff of MAP bandpass.
		// </summary>
		protected double m_firstOrderCoeff;
		// <summary>
		// m_secondOrderCoeff of MAP bandpass.
		// </summary>
		protected double m_secondOrderCoeff;
		// <summary>
		// Frequency the preselector is parked at when it is turned off
		// </summary>
		protected double m_ytfOffFrequency;
		// <summary>
		// The synthesizer, used to generate the synthesizer data of tune and fixed sweeps.
		// </summary>
		protected Synthesizer m_Synth;

		/// <summary>
		///  this value is defined in order to clamp the preselector sweep rate to the correct MHz / ms rate when
		///  the start frequency of the sweep is high.
		/// </summary>
		protected double m_scanUpRateNormalClampedRate;
		/// <summary>
		/// used to store the last normal sweep rate segment for scan up clamping on high frequency band crossings, as well as cases were we start in the slower sweep port.
		/// </summary>
		protected double m_scanUpRateNormal;
		/// <summary>
		/// the scan up time for high bands.
		/// </summary>
		protected double m_highBandScanUpTimeInMilliSecs;
		/// <summary>
		/// the default scan up time
		/// </summary>
		protected double m_defaultScanUpTimeInMilliSecs;

		/// <summary>
		/// Determines if RAM is being used for delay comp on 9217v3+
		/// </summary>
		protected bool m_UseDelayCompRam;

		// ###############################
		// M9036/7wtf start freq step adjustment logic
		// ##############################

		/// <summary>
		/// Array of band start frequencies, grabbed from mixoing band breaks cal
		/// file automatically.
		/// </summary>
		protected double[] m_BandStartFrequencies;

		/// <summary>
		/// Delay comp band select, access through property only. 
		/// </summary>
		protected int m_DelayCompBandSelect;

		/// <summary>
		/// The dictionary mapping the delay coefficient index to the latch used to set it.
		/// </summary>
		protected Dictionary<int, Latch> m_DelayCoeffIndexLatchMapping;

		/// <summary>
		/// Dictionary mapping the delay coefficient index to the aligned value.
		/// </summary>
		protected Dictionary<int, int> m_AlignedDelayCoefficients;

		/// <summary>
		/// Dictionary mapping the delay coefficient index to the unmodified value.
		/// </summary>
		protected Dictionary<int, int> m_CurrentDelayCoefficients;

		/// <summary>
		/// Flag that identifies when to use the aligned delay coefficients
		/// </summary>
		protected bool m_UseAlignedDelayCoefficients;

		/// <summary>
		/// Flag that identifies whether the preselector backed up to start.
		/// </summary>
		protected bool m_BackedUpToStart;

		protected double m_MaxStartDelta;  // max scanned sweep start freq over harmonic band bounds

		protected Hashtable m_stepFactors;  // Hash table to hold delay corrections for scan up sweeps
		protected int[] m_AdditionalStepAdjust;  // Array to hold additional delay corrections for scan up sweeps

		// This value is set while on an alignment path
		protected bool m_BfcLockOverrideForAlign;

		// ###############



		/// <summary>
		/// Private data
		/// YTF specinfo 
		/// </summary>
		private FrontEndComponentHandler m_FrontEndComponentDelegate;
		private FECapabilitiesContainer m_FECapabilitiesContainer;

		// This stores the specan's center frequency and span setting in Hz
		private double m_UserCenterFrequencyInHz;
		private double m_UserSpanInHz;
		private int m_UserStartedBand;

		// This controls whether or not the analyzer sets the preselector to a band-specific frequency
		private bool m_ParkPreselector;

		private double m_PreselectorCurrentTemperatureInDegC;
		// This is used by the alignments
		private Preselector.PreselectorSweepAccuracyModeEnum m_PreselectorSweepAccuracyMode;



		// *************************************
		// These are described in the schema
		private Ytf.YtfFilterSelectEnum m_FilterSelect;
		private bool m_DriveEnable;
		private bool m_SweepEnable;
		private bool m_DehysteresisEnable;
		private bool m_PostDehysteresisSettlingEnable;
		private bool m_TemperatureCompensationEnable;
		private bool m_DelayCompensationEnable;
		private bool m_HysteresisCompensationEnable;

		//
		// YTF registers that are programmable by cal files.
		//
		private uint m_StartFreqReg;
		private uint m_StopFreqReg;
		private uint m_StepFreqReg;
		private uint m_FreqReg;
		private uint m_Band0ParkFreqReg;
		private uint m_SweepRateReg;
		private uint m_DelayReg;
		private uint m_DehysteresisPulsePeriodReg;
		private uint m_ScanUpSettleTimeReg;
		//
		// End registers that are programmable by cal files
		private Dictionary<int, int> m_ArrTuningOffsetLookupTableData;
		private Dictionary<int, double> m_ArrPostDehysteresisSettlingTimeDataInMilliSecs;
		private Dictionary<int, double> m_ArrTuningTemperatureErrorsDataInMHz;
		private uint m_tuningOffsetLookupTableDataSize;
		private uint m_postDehysteresisSettlingTimeDataSize;
		private uint m_tuningTemperatureErrorsDataSize;
		// END: describe these while in the schema
		// ***************************

		// Custom latch used to adjust Yig Ramp
		// based upon current calfile values
		private uint m_DelayCompSlopeReg;
		private uint m_ytfDelayCompSlopeCalFileValue;
		private double m_ytfThresholdTempForDelayCompTempCorrInDegC;
		private double m_ytfDelayCompTempCorrRatio;

		// Preselector defaults for WSM mode support
		private double m_RFPreselStartFreq;
		private double m_RFPreselStepFreq;

		// STEP: PRESELECTOR DELAY CORRECTION
		private bool m_firstSegmentWithPreselectorInfo;

		// Span of the previous sweep
		private double m_previousSweepSpanInHz;

		// Delay Comp Coefficients
		private double m_ytfDelayDcIntercept;
		private double m_ytfDelaySlope;

		// Presweep caldata values
		private double[] m_PreSweepFreqCoeff;

		// ******************
		// STEP: DELAY_COMP
		// ******************
		private BasicCalFile m_RFPathDelays;

		// Communicates with the toronado
		private ToronadoTrigger m_ToronadoTrigger;

		// Last start frequency requested per band
		private Dictionary<int, double> m_LastStartFreqForBand;

		#endregion
	}
}
