/*
 * Programs a YTF preselector's hardware latches from calibration files and corrects its tuning
 * slope for measured frequency drift. Bind looks up the bypass switches and filter assembly,
 * subscribes handlers to each calibration file's ItemChanged event, binds the extra
 * delay-compensation latches and builds the index-to-latch map. Init then sizes the drift queues,
 * reads the enable flags and pushes the aligned delay coefficients, so Bind must run first. Delay
 * coefficients share one flat index space, 4 to 51, used alike by FindDelayCompLatchIndex,
 * ConvertDelayCompLatchIndexToCoeffTypes, the latch map and the m_CurrentDelayCoefficients write
 * cache. AdjustPreselectorSlope turns the filter's drift history into a slope correction factor.
 */
using System;
using System.Collections.Generic;

using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.SAPhysics.Common;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

using HADS.SA.HwDrivers;

namespace HADS
{
   /// <summary>
   /// YTF driver that adds drift-based tuning-slope correction and a two-table (backed-up-to-start
   /// and scan) delay-compensation scheme on top of Ytf; most configuration arrives through
   /// calibration-file ItemChanged handlers rather than method calls.
   /// </summary>
   public class uWaveYtf : Ytf
   {

      /// <summary>
      /// AddRamp and AddRampTime latches for bands 1 to 4 in the backed-up-to-start table;
      /// SetupDelayCompLatchMapping places them at flat indexes 8, 9, 14, 15, 20, 21, 26 and 27.
      /// </summary>
      public Latch YtfDelayCompBand1AddRampLatch;
      public Latch YtfDelayCompBand1AddRampTimeLatch;
      public Latch YtfDelayCompBand2AddRampLatch;
      public Latch YtfDelayCompBand2AddRampTimeLatch;
      public Latch YtfDelayCompBand3AddRampLatch;
      public Latch YtfDelayCompBand3AddRampTimeLatch;
      public Latch YtfDelayCompBand4AddRampLatch;
      public Latch YtfDelayCompBand4AddRampTimeLatch;

      /// <summary>
      /// Scan counterparts of the latches above, used when a segment is not backed up to start;
      /// they map to the same slots plus 24 (for example band 1 AddRamp at 32).
      /// </summary>
      public Latch YtfDelayCompBand1AddRampScanLatch;
      public Latch YtfDelayCompBand1AddRampTimeScanLatch;
      public Latch YtfDelayCompBand2AddRampScanLatch;
      public Latch YtfDelayCompBand2AddRampTimeScanLatch;
      public Latch YtfDelayCompBand3AddRampScanLatch;
      public Latch YtfDelayCompBand3AddRampTimeScanLatch;
      public Latch YtfDelayCompBand4AddRampScanLatch;
      public Latch YtfDelayCompBand4AddRampTimeScanLatch;

      /// <summary>
      /// Set to 1 by UpdateDelayCompLatches while aligned delay coefficients are in use and to 0
      /// otherwise.
      /// </summary>
      public Latch m_YtfDelayCompForceCobaltCoeffsLatch;
      /// <summary>
      /// Receives m_DelayCompSpeedAdjustDivider while aligned coefficients are on, and 0 when they
      /// are off.
      /// </summary>
      public Latch YtfDelayCompSpeedAdjustDividerLatch;

      /// <summary>
      /// Narrow and wideband bypass controls are both looked up under the same hardware name; the
      /// route property prefers this one when it is non-null.
      /// </summary>
      protected PreselectorBypassSwitch m_YtfBypassSwitch;

      protected WidebandPreselectorBypassSwitchControl m_WBYtfBypassSwitch;

      protected BasicYigFilterAssy m_YigFilter;

      /// <summary>
      /// Name of the calibration file holding the aligned delay coefficients; row 1 is the on/off
      /// flag and rows 4 to 51 are the coefficients.
      /// </summary>
      protected string m_YtfAlignedDelayCalFileName;

      /// <summary>
      /// Clamp limits applied by SetDelayCompLatch, chosen by coefficient type. Step is the only
      /// signed range (-256 to 255); RampTime allows 14337 to 16384 and AddRampTime 8193 to 16384.
      /// </summary>
      public const int MAX_STEP_COEFF = 0xFF;
      public const int MIN_STEP_COEFF = -0x100;
      public const int MAX_SLOPE_COEFF = 0x1FF;
      public const int MIN_SLOPE_COEFF = 0x000;
      public const int MAX_RAMP_COEFF = 0xFF;
      public const int MIN_RAMP_COEFF = 0x00;
      public const int MAX_RAMP_TIME_COEFF = 16 << 10;
      public const int MIN_RAMP_TIME_COEFF = (14 << 10) + 1;
      public const int MAX_ADD_RAMP_COEFF = 0xFF;
      public const int MIN_ADD_RAMP_COEFF = 0x00;
      public const int MAX_ADD_RAMP_TIME_COEFF = 16 << 10;
      public const int MIN_ADD_RAMP_TIME_COEFF = (8 << 10) + 1;

      // Time intervals between each datapoint in the drift
      // history. 1.6777216 seconds (2^24 * 100ns)
      private readonly double DRIFT_HIST_TIME_INTERVAL = 1.6777216;
      /// <summary>
      /// Drift history samples read from the filter, and a parallel queue of computed self-heating
      /// deltas; they are enqueued together so ConvolveDrift can pair them by position. Both are
      /// created in Init with the size from row 0 of YtfFreqDriftMeasurement.
      /// </summary>
      private DriftQueue m_FreqDriftQueue;
      private DriftQueue m_SelfHeatQueue;

      /// <summary>
      /// Gain and time-constant parameters of the frequency-drift impulse response, from rows 1 to
      /// 6 of YtfFreqDriftImpulseResponse.
      /// </summary>
      private double m_ImpK1;
      private double m_ImpK2;
      private double m_ImpK3;
      private double m_ImpT1;
      private double m_ImpT2;
      private double m_ImpT3;
      /// <summary>
      /// Amplitude and time-constant parameters of the self-heating impulse response, from rows 8
      /// to 13 of the same file.
      /// </summary>
      private double m_Temp1;
      private double m_Temp2;
      private double m_Temp3;
      private double m_TempTau1;
      private double m_TempTau2;
      private double m_TempTau3;
      /// <summary>
      /// Ambient response scale and time constant, from rows 6 and 5 of YtfFreqDriftMeasurement.
      /// </summary>
      private double m_AmbDelta;
      private double m_AmbTau;

      /// <summary>
      /// Tuning slope with the drift correction backed out; AdjustPreselectorSlope multiplies it by
      /// m_AdjustFactor to get the slope it writes.
      /// </summary>
      private int m_OrigTuningSlope;
      /// <summary>
      /// 1 minus total drift at 26.5 GHz as a fraction of 26500 MHz; stays 0.0 until the first
      /// convolution completes.
      /// </summary>
      private double m_AdjustFactor;
      private double m_AmbientDriftAt26pt5GHz_MHz;
      private double m_DriftAt26pt5GHz_MHz;
      /// <summary>
      /// Thermometer reading at the last tuning-slope change; ambient drift is measured relative to
      /// it.
      /// </summary>
      private double m_TempAtLastTwoPoint;
      /// <summary>
      /// Ambient drift recorded right after a tuning-slope change and subtracted later, so ambient
      /// correction starts from zero after each change.
      /// </summary>
      private double m_AmbientZeroOffset;

      /// <summary>
      /// Cached impulse responses, rebuilt only when flagged or when the queue's maximum size
      /// differs from the array length.
      /// </summary>
      private double[] m_Impulse;
      private double[] m_AmbientImpulse;
      private double[] m_SelfHeatImpulse;
      /// <summary>
      /// Rebuild flags for the frequency, self-heating and ambient impulse arrays. They start false
      /// except m_RecalcImpulse, but a null array also forces a build.
      /// </summary>
      private bool m_RecalcImpulse;
      private bool m_RecalcTempImp;
      private bool m_RecalcAmbImp;
      /// <summary>
      /// Enabled unless row 0 of YtfFreqDrift (or YtfFreqTempDrift for the second flag) is -1; Init
      /// also treats NaN as disabled. When disabled, ConvolveDrift forces the matching drift term
      /// to 0.
      /// </summary>
      private bool m_PreselDriftAdjEnabled;
      private bool m_PreselTempDriftAdjEnabled;

      /// <summary>
      /// Time of the last drift recalculation; it limits AdjustPreselectorSlope to one pass per
      /// drift-history interval.
      /// </summary>
      private DateTime m_AdjustmentTime;

      /// <summary>
      /// Set only while TuningSlopeChanged runs, to recompute drift immediately without writing
      /// TuningSlope.
      /// </summary>
      private bool m_ForcePreselectorCalculation;

      /// <summary>
      /// Weighted average of recent filter temperatures from ConvolveDrift, and its value when
      /// UpdateTwoPointCoilTemp last ran; their difference is YtfTempDeltaSinceAlign.
      /// </summary>
      private double m_CoilTempEstimate;
      private double m_CoilTempAtLastAlign;

      /// <summary>
      /// Slope used the last time the tuning offset was written, so a slope change alone triggers a
      /// rewrite of the offset.
      /// </summary>
      private double m_PreselAdjustPrevSlope;

      /// <summary>
      /// Per-band scale factors indexed by band number 1 to 4 and filled from calibration rows;
      /// programRampAdjustRegisters multiplies them by the segment's offset from the band edge.
      /// </summary>
      private double[] m_RampAdjustments;
      private double[] m_AddRampAdjustments;
      private double[] m_RampTimeAdjustments;

      /// <summary>
      /// Value from row 1 of YtfDelayCompSpeedAdjustDivider.
      /// </summary>
      private int m_DelayCompSpeedAdjustDivider;


      /// <summary>
      /// Leaves the drift adjustment disabled and the queues null until Init. The three adjustment
      /// arrays are sized for calibration rows below 22, and the aligned-delay file name is set
      /// here so Init and PullDelayCompCalFiles read the same file.
      /// </summary>
      public uWaveYtf()
         : base()
      {
         m_PreselDriftAdjEnabled = false;
         m_AdjustFactor = 0.0;
         m_OrigTuningSlope = 0;

         m_RecalcImpulse = true;

         m_AdjustmentTime = DateTime.Now;
         m_AmbientZeroOffset = 0.0;

         m_ForcePreselectorCalculation = false;

         m_PreselAdjustPrevSlope = 0;

         m_YtfAlignedDelayCalFileName = "YtfAlignedDelayComp";

         m_RampAdjustments = new double[22];
         m_AddRampAdjustments = new double[22];
         m_RampTimeAdjustments = new double[22];
      }

      /// <summary>
      /// Preselector adjust in Hz. Used to tune the center of the YTF, which typically only
      /// required the slope to be updated. However some modes (e.g. MKR_BAND_RES_MARKER)
      /// need to tune the center around 26.5GHz
      /// </summary>
      public override double PreselectorAdjustInHz
      {
         // Returns the last value accepted by the setter, already clamped to ±500 MHz.
         get
         {
            return m_PreselectorAdjustInHz;
         }
         // Clamps to ±500 MHz, then rewrites the tuning-offset latch when the value or the tuning
         // slope changed or a sync is forced. If either latch is missing or unbound, nothing is
         // stored and the next call will try again.
         set
         {
            //check the value received is less than max autotune limit
            //if it is then reset the value to auto max limit
            if (value > 500e6)
               value = 500e6;
            //check the value received is greater than min autotune limit
            //if it is then reset the value to auto min limit
            if (value < -500e6)
               value = -500e6;

            // Comparing the slope as well lets a new tuning slope shift the offset even when the
            // requested adjust is unchanged.
            if (value != m_PreselectorAdjustInHz ||
                m_PreselAdjustPrevSlope != m_TuningSlope ||
                m_sync)
            {
               if ((YtfTuningSlopeLatch != null) &&
                   (YtfTuningSlopeLatch.Bound == true) &&
                   (YtfTuningOffsetLatch != null) &&
                   (YtfTuningOffsetLatch.Bound == true))
               {
                  // physics has already adjusted the relative Offset value
                  // to allow for all these adjustments, so you don't need to do
                  // much in HWDriver
                  m_PreselectorAdjustInHz = value;
                  m_PreselAdjustPrevSlope = m_TuningSlope;
                  // Since this is registervalue rather than Hz
                  // we must convert.
                  short tunOffsetCount = (short)Math.Round((m_TuningOffset + (m_PreselectorAdjustInHz * m_TuningSlope / 4.0) / 27e9));
                  // 4.0 is a hardcoded constant and 27e9 the constant
                  // converting count to Hz
                  YtfTuningOffsetLatch.Set((int)tunOffsetCount);
               }
            }
         }
      }

      /// <summary>
      /// Sets presel route based on available switches, this is verified at startup
      /// </summary>
      public override Preselector.PreselectorRouteSelectEnum PreselectorRoute
      {
         // Reads the live switch position so the route tracks the hardware; a position that is
         // neither Opened nor Closed leaves the cached route unchanged. With no switch present,
         // the cached value is returned.
         get
         {
            if (m_YtfBypassSwitch != null)
            {
               BasicSwitch.PositionEnum thisPosEnum = m_YtfBypassSwitch.SwitchPosition;
               if (thisPosEnum == BasicSwitch.PositionEnum.Opened)
               {
                  m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.PreselBypass;
               }
               else if (thisPosEnum == BasicSwitch.PositionEnum.Closed)
               {
                  m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.Presel;
               }
            }
            else if (m_WBYtfBypassSwitch != null)
            {
               BasicSwitch.PositionEnum thisPosEnum = m_WBYtfBypassSwitch.SwitchPosition;
               if (thisPosEnum == BasicSwitch.PositionEnum.Opened)
               {
                  m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.PreselBypass;
               }
               else if (thisPosEnum == BasicSwitch.PositionEnum.Closed)
               {
                  m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.Presel;
               }
            }

            return m_PreselectorRoute;

         }

         // Writes only on a change or when syncing. The narrow switch wins if both are present,
         // and every write increments the bypass-switch statistic. Without any switch the route is
         // forced to Presel, whatever value was requested.
         set
         {
            if (value != m_PreselectorRoute ||
                m_sync)
            {
               if (m_YtfBypassSwitch != null)
               {
                  if (value == Preselector.PreselectorRouteSelectEnum.PreselBypass)
                  {
                     m_YtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                     m_hardwareStatistics.IncrementPreselectorBypassSwith();
                  }
                  else
                  {
                     m_YtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                     m_hardwareStatistics.IncrementPreselectorBypassSwith();
                  }
                  m_PreselectorRoute = value;
               }
               else if (m_WBYtfBypassSwitch != null)
               {
                  if (value == Preselector.PreselectorRouteSelectEnum.PreselBypass)
                  {
                     m_WBYtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                     m_hardwareStatistics.IncrementPreselectorBypassSwith();
                  }
                  else
                  {
                     m_WBYtfBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                     m_hardwareStatistics.IncrementPreselectorBypassSwith();
                  }
                  m_PreselectorRoute = value;
               }
               else
               {
                  m_PreselectorRoute = Preselector.PreselectorRouteSelectEnum.Presel;
               }
            }
         }

      }

      /// <summary>
      /// True if either switch reports bypass capability; false when no switch is bound.
      /// </summary>
      public override bool PreselectorBypassPresent
      {
         get
         {
            bool preselectorBypassPresent = false;
            if (m_YtfBypassSwitch != null)
            {
               preselectorBypassPresent = m_YtfBypassSwitch.PreselectorBypass;
            }
            if (m_WBYtfBypassSwitch != null)
            {
               preselectorBypassPresent = preselectorBypassPresent || m_WBYtfBypassSwitch.PreselectorBypass;
            }
            return preselectorBypassPresent;
         }
      }

      /// <summary>
      /// Ratio applied to the stored original slope; 0.0 before the first drift calculation.
      /// </summary>
      public double AdjustFactor
      {
         get
         {
            return m_AdjustFactor;
         }
      }

      public override double YtfTempDeltaSinceAlign
      {
         get
         {
            // Refreshes the coil temperature estimate first, so reading this property may also
            // rewrite TuningSlope as a side effect.
            AdjustPreselectorSlope();
            return m_CoilTempEstimate - m_CoilTempAtLastAlign;
         }
      }

      /// <summary>
      /// Getter returns the cached last-written value (-1 if never written), not a hardware read.
      /// Setter clamps and writes only on change. Both pick the table from m_BackedUpToStart, which
      /// ProgramPreselector sets before calling programRampAdjustRegisters.
      /// </summary>
      protected virtual int Ramp1Value
      {
         get
         {
            return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(1, DelayCoefficientType.Ramp, m_BackedUpToStart)];
         }
         set
         {
            SetDelayCompLatch(value, 1, DelayCoefficientType.Ramp, m_BackedUpToStart);
         }
      }

      /// <summary>
      /// Same cache-and-clamp pattern as Ramp1Value; RampTime values are limited to 14337 to 16384.
      /// </summary>
      protected virtual int RampTime1Value
      {
         get
         {
            return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(1, DelayCoefficientType.RampTime, m_BackedUpToStart)];
         }
         set
         {
            SetDelayCompLatch(value, 1, DelayCoefficientType.RampTime, m_BackedUpToStart);
         }
      }

      protected virtual int RampTime2Value
      {
         get
         {
            return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(2, DelayCoefficientType.RampTime, m_BackedUpToStart)];
         }
         set
         {
            SetDelayCompLatch(value, 2, DelayCoefficientType.RampTime, m_BackedUpToStart);
         }
      }

      protected virtual int RampTime3Value
      {
         get
         {
            return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(3, DelayCoefficientType.RampTime, m_BackedUpToStart)];
         }
         set
         {
            SetDelayCompLatch(value, 3, DelayCoefficientType.RampTime, m_BackedUpToStart);
         }
      }

      protected virtual int RampTime4Value
      {
         get
         {
            return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(4, DelayCoefficientType.RampTime, m_BackedUpToStart)];
         }
         set
         {
            SetDelayCompLatch(value, 4, DelayCoefficientType.RampTime, m_BackedUpToStart);
         }
      }

      /// <summary>
      /// AddRamp accessors for bands 1 to 4, limited to 0 to 255; the table is chosen by
      /// m_BackedUpToStart as for the ramp properties.
      /// </summary>
      protected int AddRamp1Value
      {
         get
         {
            return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(1, DelayCoefficientType.AddRamp, m_BackedUpToStart)];
         }
         set
         {
            SetDelayCompLatch(value, 1, DelayCoefficientType.AddRamp, m_BackedUpToStart);
         }
      }

      protected int AddRamp2Value
      {
         get
         {
            return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(2, DelayCoefficientType.AddRamp, m_BackedUpToStart)];
         }
         set
         {
            SetDelayCompLatch(value, 2, DelayCoefficientType.AddRamp, m_BackedUpToStart);
         }
      }

      protected int AddRamp3Value
      {
         get
         {
            return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(3, DelayCoefficientType.AddRamp, m_BackedUpToStart)];
         }
         set
         {
            SetDelayCompLatch(value, 3, DelayCoefficientType.AddRamp, m_BackedUpToStart);
         }
      }

      protected int AddRamp4Value
      {
         get
         {
            return m_CurrentDelayCoefficients[FindDelayCompLatchIndex(4, DelayCoefficientType.AddRamp, m_BackedUpToStart)];
         }
         set
         {
            SetDelayCompLatch(value, 4, DelayCoefficientType.AddRamp, m_BackedUpToStart);
         }
      }

      /// <summary>
      /// Must run before Init, which uses m_YtfTherm and the latch map built here. Each ItemChanged
      /// subscription is made only if the named file exists.
      /// </summary>
      public override void Bind(HardwareManager hwMgr)
      {
         base.Bind(hwMgr);

         // added to enable bypass to be changed after preselector calibration is run
         m_YtfTherm = hwMgr.GetHardware("ByfaThermometer") as Thermometer;
         // Both lookups use the same hardware name; an as-cast leaves a field null when the object
         // is not of that type.
         m_YtfBypassSwitch = hwMgr.GetHardware("YtfBypassSwitch") as PreselectorBypassSwitch;
         m_WBYtfBypassSwitch = hwMgr.GetHardware("YtfBypassSwitch") as WidebandPreselectorBypassSwitchControl;
         m_YigFilter = hwMgr.GetHardware("BasicYigFilter") as BasicYigFilterAssy;


         BasicCalFile dehysteresisPulseWidthFile = AlignDataFactory.Instance.GetCalFile("YtfDehysteresisPulseWidth") as BasicCalFile;
         if (dehysteresisPulseWidthFile != null)
         {
            dehysteresisPulseWidthFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDehysteresisPulseWidthRowChanged);
         }

         BasicCalFile tuningSlopeFile = AlignDataFactory.Instance.GetCalFile("YtfTuningCoefficients") as BasicCalFile;
         if (tuningSlopeFile != null)
         {
            tuningSlopeFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfTuningCoefficientsRowChanged);
         }

         BasicCalFile delayCoefficientsFile = AlignDataFactory.Instance.GetCalFile("YtfDelayCoefficients") as BasicCalFile;
         if (delayCoefficientsFile != null)
         {
            delayCoefficientsFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCoefficientsRowChanged);
         }

         BasicCalFile bwModelFile = AlignDataFactory.Instance.GetCalFile("YtfBandwidthModel") as BasicCalFile;
         if (bwModelFile != null)
         {
            bwModelFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfBandwidthModelRowChanged);
         }

         BasicCalFile maxSweepRateFile = AlignDataFactory.Instance.GetCalFile("MaximumSweepRate") as BasicCalFile;
         if (maxSweepRateFile != null)
         {
            maxSweepRateFile.ItemChanged += MaximumSweepRateRowChanged;
         }

         BasicCalFile ytfBfcSettleTimesFile = AlignDataFactory.Instance.GetCalFile("YtfBfcSettleTimes") as BasicCalFile;
         if (ytfBfcSettleTimesFile != null)
         {
            ytfBfcSettleTimesFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfBfcSettleTimesRowChanged);
         }

         BasicCalFile ytfOffFrequencyFile = AlignDataFactory.Instance.GetCalFile("YtfOffFrequency") as BasicCalFile;
         if (ytfOffFrequencyFile != null)
         {
            ytfOffFrequencyFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfOffFrequencyRowChanged);
         }

         BasicCalFile ytfDriftImpulseResponseFile = AlignDataFactory.Instance.GetCalFile("YtfFreqDriftImpulseResponse") as BasicCalFile;
         if (ytfDriftImpulseResponseFile != null)
         {
            ytfDriftImpulseResponseFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfFreqDriftImpulseResponseRowChanged);
         }

         // skip all of the rest of the work if this is Spec being bound
         if (Name.IndexOf("PredictSettings") >= 0)
         {
            return;
         }

         BasicCalFile stepFactorsFile = AlignDataFactory.Instance.GetCalFile("YtfDelayCompStepScanAdjust") as BasicCalFile;
         if (stepFactorsFile != null)
         {
            stepFactorsFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCompStepScanAdjustRowChanged);
         }

         BasicCalFile rampAdjustFile = AlignDataFactory.Instance.GetCalFile("YtfDelayCompAlignedRampAdjust") as BasicCalFile;
         if (rampAdjustFile != null)
         {
            rampAdjustFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCompAlignedRampAdjust);
         }

         BasicCalFile additionalStepAdjustFile = AlignDataFactory.Instance.GetCalFile("YtfDelayCompAdditionalStepAdjust") as BasicCalFile;
         if (additionalStepAdjustFile != null)
         {
            additionalStepAdjustFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCompAdditionalStepAdjustRowChanged);
         }

         BasicCalFile addRampAdjustFile = AlignDataFactory.Instance.GetCalFile("YtfDelayCompAddRampAdjust") as BasicCalFile;
         if (addRampAdjustFile != null)
         {
            addRampAdjustFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCompAddRampAdjustRowChanged);
         }

         BasicCalFile rampTimeAdjustFile = AlignDataFactory.Instance.GetCalFile("YtfDelayCompRampTimeAdjust") as BasicCalFile;
         if (rampTimeAdjustFile != null)
         {
            rampTimeAdjustFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCompRampTimeAdjustRowChanged);
         }

         BasicCalFile speedAdjustDividerFile = AlignDataFactory.Instance.GetCalFile("YtfDelayCompSpeedAdjustDivider") as BasicCalFile;
         if (speedAdjustDividerFile != null)
         {
            speedAdjustDividerFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfDelayCompSpeedAdjustDividerRowChanged);
         }

         // These latches are declared in this class, so they are bound here rather than by
         // base.Bind.
         YtfDelayCompBand1AddRampLatch.Bind(hwMgr);
         YtfDelayCompBand1AddRampTimeLatch.Bind(hwMgr);
         YtfDelayCompBand2AddRampLatch.Bind(hwMgr);
         YtfDelayCompBand2AddRampTimeLatch.Bind(hwMgr);
         YtfDelayCompBand3AddRampLatch.Bind(hwMgr);
         YtfDelayCompBand3AddRampTimeLatch.Bind(hwMgr);
         YtfDelayCompBand4AddRampLatch.Bind(hwMgr);
         YtfDelayCompBand4AddRampTimeLatch.Bind(hwMgr);

         YtfDelayCompBand1AddRampScanLatch.Bind(hwMgr);
         YtfDelayCompBand1AddRampTimeScanLatch.Bind(hwMgr);
         YtfDelayCompBand2AddRampScanLatch.Bind(hwMgr);
         YtfDelayCompBand2AddRampTimeScanLatch.Bind(hwMgr);
         YtfDelayCompBand3AddRampScanLatch.Bind(hwMgr);
         YtfDelayCompBand3AddRampTimeScanLatch.Bind(hwMgr);
         YtfDelayCompBand4AddRampScanLatch.Bind(hwMgr);
         YtfDelayCompBand4AddRampTimeScanLatch.Bind(hwMgr);


         m_YtfDelayCompForceCobaltCoeffsLatch.Bind(hwMgr);

         YtfDelayCompSpeedAdjustDividerLatch.Bind(hwMgr);

         // Built last, after every latch field has been bound.
         SetupDelayCompLatchMapping();

      }

      /// <summary>
      /// Creates the drift queues and connects the drift and aligned-delay files. Unlike Bind, it
      /// does not null-check the calibration files it fetches.
      /// </summary>
      public override void Init()
      {
         base.Init();

         BasicCalFile freqDriftMeasurementCalFile = AlignDataFactory.Instance.GetCalFile("YtfFreqDriftMeasurement") as BasicCalFile;
         freqDriftMeasurementCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfFreqDriftMeasurementRowChanged);

         // Row 0 gives the queue length; it is read only here, so a later change to that row has
         // no effect until Init runs again.
         m_FreqDriftQueue = new DriftQueue((int)freqDriftMeasurementCalFile[0]);
         m_SelfHeatQueue = new DriftQueue((int)freqDriftMeasurementCalFile[0]);
         m_AmbTau = freqDriftMeasurementCalFile[5];
         m_AmbDelta = freqDriftMeasurementCalFile[6];

         // Sets the ambient baseline before any drift is measured.
         m_TempAtLastTwoPoint = m_YtfTherm.TemperatureReading;

         BasicCalFile freqDriftCalFile = AlignDataFactory.Instance.GetCalFile("YtfFreqDrift") as BasicCalFile;
         freqDriftCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfFreqDriftRowChanged);
         BasicCalFile ambientFreqDriftCalFile = AlignDataFactory.Instance.GetCalFile("YtfFreqTempDrift") as BasicCalFile;
         ambientFreqDriftCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfFreqTempDriftRowChanged);

         // skip all of the rest of the work if this is Spec being bound
         if (Name.IndexOf("PredictSettings") >= 0)
         {
            return;
         }

         // A NaN or -1 in row 0 disables the adjustment.
         m_PreselDriftAdjEnabled = !Double.IsNaN(freqDriftCalFile.GetValue(0)) && !(freqDriftCalFile.GetValue(0) == -1.0);
         m_PreselTempDriftAdjEnabled = !Double.IsNaN(ambientFreqDriftCalFile.GetValue(0)) && !(ambientFreqDriftCalFile.GetValue(0) == -1.0);

         // Clears the step-scan adjust register before the delay coefficients are pushed.
         if ((YtfDelayCompStepScanAdjust != null) &&
             (YtfDelayCompStepScanAdjust.Bound == true))
         {
            YtfDelayCompStepScanAdjust.Set(0);
         }

         // Loads the aligned coefficients and flag, then writes them to the latches. The
         // ItemChanged subscription comes afterward, so later edits are applied one row at a time.
         PullDelayCompCalFiles();
         UpdateDelayCompLatches();

         BasicCalFile alignedDelayCoefficientsCalFile = AlignDataFactory.Instance.GetCalFile(m_YtfAlignedDelayCalFileName) as BasicCalFile;
         alignedDelayCoefficientsCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(YtfAlignedDelayCoefficientsRowChanged);
      }

      /// <summary>
      /// With aligned coefficients on, a segment that actually sweeps gets its band-select
      /// register, step-scan adjust and ramp coefficients written before the base class programs
      /// it. A zero-span segment, or aligned coefficients off, goes straight to the base class.
      /// </summary>
      protected override void ProgramPreselector(PreselectorSegment preselectorSegment, int preselectorSegmentCount)
      {
         if (m_UseAlignedDelayCoefficients == true)
         {
            int band = preselectorSegment.Band;
            // Id like to use the typical preselector settling algorithm when TQA results are bad, or nonexistent, but that seems difficult to do when the alignment fills
            // already fills all the settling coefficient tables for cobalt with values. So, just take new values and bang into the cobalt tables.
            // The LO must move in order to get new values of these coefficients written for some reason.

            if (preselectorSegment.StartFreq != preselectorSegment.StopFreq)
            {
               if (preselectorSegment.BackedUpToStart == true)
               {
                  // Example: band 3 backed up to start selects 3 | 8 = 11. m_BackedUpToStart is
                  // also recorded so the ramp properties later address the matching table.
                  band = band | 0x8;  // mask to bit 3 to say it was backed up to
                                      // start so COBALT can use the tuning coeffecients
                  m_BackedUpToStart = true;
               }
               else
               {
                  m_BackedUpToStart = false;
               }

               PreselectorDelayCompBandSelect = band;

               if (EnableDebugOutput == true)
               {
                  System.Text.StringBuilder s = new System.Text.StringBuilder();
                  s.Append("Additional Step Adjust: ");
                  s.Append(preselectorSegment.AdditionalStepAdjust.ToString());
                  s.Append("\n\n");
               }

               // Sum the delay comp step scan adjust with the additional step adjust for backup presets.
               Int32 stepScanAdj = preselectorSegment.DelayCompStepAdjustScan + preselectorSegment.AdditionalStepAdjust;

               if (stepScanAdj > 127)
               {
                  stepScanAdj = 127;
               }
               else if (stepScanAdj < -128)
               {
                  stepScanAdj = -128;
               }

               // After clamping the value fits a signed byte; the byte cast stores it in two's
               // complement, so -1 is written as 0xFF.
               YtfDelayCompStepScanAdjust.Set((byte)stepScanAdj);

               // The clamped sum goes on to the ramp calculation as well, so the register and the
               // ramp adjustments use the same value.
               programRampAdjustRegisters(preselectorSegment, DisableStepScanAdjust, stepScanAdj);

            }
         }

         base.ProgramPreselector(preselectorSegment, preselectorSegmentCount);
      }

      /// <summary>
      /// Writes the ramp, ramp-time and add-ramp coefficients for the segment's band, either
      /// straight from the aligned table or shifted by the step adjust and a band-edge correction.
      /// Bands outside 1 to 4 write nothing.
      /// </summary>
      private void programRampAdjustRegisters(PreselectorSegment segment, Boolean disableStepAdjust, Int32 stepScanAdjust)
      {
         // Start of the band 1 Ramp entry in the flat index space: 6 is 4 + Ramp(2) in the
         // backed-up table, and 30 adds the 24-slot offset of the scan table. Each later band is
         // another 6 slots on.
         int coeffOffset = 6;

         if (segment.BackedUpToStart == false)
         {
            coeffOffset = 30;
         }

         // Coefficient type offset should be as follows.
         // band1(step,slope,ramp,rampTime,addRamp,addRampTime)
         // Backed up to start band1
         // (step,slope,ramp,rampTime,addRamp,addRampTime)
         // band2(step,slope,ramp,rampTime,addRamp,addRampTime)
         // band3(step,slope,ramp,rampTime,addRamp,addRampTime)
         // band4(step,slope,ramp,rampTime,addRamp,addRampTime)
         // Backed up to start band2-4
         // (step,
         // slope,ramp,rampTime,addRamp,addRampTime)...

         Dictionary<int, int> coefficients = m_AlignedDelayCoefficients;

         // With step adjust disabled, the aligned values are written unchanged; the setters still
         // clamp them and skip unchanged writes.
         if (disableStepAdjust == true)
         {
            switch (segment.Band)
            {
               case 1:
                  Ramp1Value = coefficients[coeffOffset];
                  RampTime1Value = coefficients[coeffOffset + 1];
                  AddRamp1Value = coefficients[coeffOffset + 2];

                  break;

               case 2:
                  Ramp2Value = coefficients[coeffOffset + 6];
                  RampTime2Value = coefficients[coeffOffset + 7];
                  AddRamp2Value = coefficients[coeffOffset + 8];

                  break;

               case 3:
                  Ramp3Value = coefficients[coeffOffset + 12];
                  RampTime3Value = coefficients[coeffOffset + 13];
                  AddRamp3Value = coefficients[coeffOffset + 14];

                  break;

               case 4:
                  Ramp4Value = coefficients[coeffOffset + 18];
                  RampTime4Value = coefficients[coeffOffset + 19];
                  AddRamp4Value = coefficients[coeffOffset + 20];
                  break;
            }
         }
         else
         {
            // Otherwise Ramp gains the step adjust and AddRamp loses it, and both add a per-band
            // factor times the GHz distance from the band edge times the sweep-rate factor.
            // RampTime uses its own factor without the sweep-rate factor. Example: ramp 100,
            // adjust 10, factor 2, 1.5 GHz, rate factor 1 gives 113.
            Double offsetFromEdgeGHz = GetSegmentOffsetFromBandEdge_GHz(segment);

            switch (segment.Band)
            {
               case 1:
                  // The int cast truncates toward zero before the setter applies the type's clamp
                  // limits.
                  Ramp1Value = (int)(coefficients[coeffOffset] + stepScanAdjust + (m_RampAdjustments[1] * offsetFromEdgeGHz * segment.SweepRateFactor));
                  RampTime1Value = (int)(coefficients[coeffOffset + 1] + (m_RampTimeAdjustments[1] * offsetFromEdgeGHz));

                  AddRamp1Value = (int)(coefficients[coeffOffset + 2] - stepScanAdjust + m_AddRampAdjustments[1] * offsetFromEdgeGHz * segment.SweepRateFactor);
                  break;

               case 2:
                  Ramp2Value = (int)(coefficients[coeffOffset + 6] + stepScanAdjust + (m_RampAdjustments[2] * offsetFromEdgeGHz * segment.SweepRateFactor));
                  RampTime2Value = (int)(coefficients[coeffOffset + 7] + (m_RampTimeAdjustments[2] * offsetFromEdgeGHz));

                  AddRamp2Value = (int)(coefficients[coeffOffset + 8] - stepScanAdjust + (m_AddRampAdjustments[2] * offsetFromEdgeGHz * segment.SweepRateFactor));
                  break;

               case 3:
                  Ramp3Value = (int)(coefficients[coeffOffset + 12] + stepScanAdjust + (m_RampAdjustments[3] * offsetFromEdgeGHz * segment.SweepRateFactor));
                  RampTime3Value = (int)(coefficients[coeffOffset + 13] + (m_RampTimeAdjustments[3] * offsetFromEdgeGHz));

                  AddRamp3Value = (int)(coefficients[coeffOffset + 14] - stepScanAdjust + m_AddRampAdjustments[3]* offsetFromEdgeGHz * segment.SweepRateFactor);
                  break;

               case 4:
                  Ramp4Value = (int)(coefficients[coeffOffset + 18] + stepScanAdjust + (m_RampAdjustments[4] * offsetFromEdgeGHz * segment.SweepRateFactor));
                  RampTime4Value = (int)(coefficients[coeffOffset + 19] + (m_RampTimeAdjustments[4] * offsetFromEdgeGHz));

                  AddRamp4Value = (int)(coefficients[coeffOffset + 20] - stepScanAdjust + (m_AddRampAdjustments[4] * offsetFromEdgeGHz * segment.SweepRateFactor));
                  break;
            }
         }
      }

      /// <summary>
      /// Call to recalculate the tuning parameters for a new slope
      /// </summary>
      public override void AdjustPreselectorSlope()
      {
         if (AdjustmentTimeElapsed() ||
             m_ForcePreselectorCalculation)
         {
            m_AdjustmentTime = DateTime.Now;

            // Keeps reading until two samples in a row report AlreadyRetrieved. Each new sample is
            // queued with a self-heating delta computed from the frequency queue after that sample
            // was added, which keeps the two queues the same length.
            DriftElement driftHistoryElement = new DriftElement(m_YigFilter.ByfaDriftHistory);
            while (true)
            {
               if (driftHistoryElement.AlreadyRetrieved == true)
               {
                  driftHistoryElement = new DriftElement(m_YigFilter.ByfaDriftHistory);
                  if (driftHistoryElement.AlreadyRetrieved == true)
                     break;
               }

               if (driftHistoryElement.AlreadyRetrieved == false)
               {
                  m_FreqDriftQueue.Enqueue(driftHistoryElement);
                  m_SelfHeatQueue.Enqueue(new DriftElement(0.0, 0.0, CalculateSelfHeatingDelta()));
               }

               driftHistoryElement = new DriftElement(m_YigFilter.ByfaDriftHistory);
            }

            // Example: frequency drift 13.25 MHz and ambient 0 give factor 1 - 13.25/26500 =
            // 0.9995, so an original slope of 20000 becomes 19990.
            if (ConvolveDrift(m_FreqDriftQueue.ToArray(), m_SelfHeatQueue.ToArray()) == true)
            {
               m_AdjustFactor = 1.0 - ((m_DriftAt26pt5GHz_MHz + m_AmbientDriftAt26pt5GHz_MHz) / 26500.0);

               int adjustedTuningSlope = (int)Math.Round(m_OrigTuningSlope * m_AdjustFactor);
               // A forced pass only refreshes the drift figures; TuningSlopeChanged runs it right
               // after the slope was set from calibration data.
               if (m_ForcePreselectorCalculation == false)
               {
                  TuningSlope = adjustedTuningSlope;
               }
            }
         }
      }

      /// <summary>
      /// Samples ComputeSettlingCurve with zero offset at each time, converting seconds to ms for
      /// the input and MHz to Hz for the output. The result has one entry per input time.
      /// </summary>
      public override double[] GenerateSettlingCurve_Hz(double ampl_MHz, double tau, double[] timeArray_s)
      {
         double[] curve = new double[timeArray_s.Length];
         double time_ms;

         for (int offset = 0; offset < timeArray_s.Length; offset++)
         {
            time_ms = timeArray_s[offset] * 1e3;

            double drift_MHz = ComputeSettlingCurve(ampl_MHz, tau, 0.0, time_ms);
            curve[offset] = drift_MHz * 1e6;
         }

         return curve;
      }

      // Uses the default cobalt delay comp RAM size 
      public override double[] GenerateSettlingCurve_Hz(double ampl_MHz, double tau)
      {
         // Samples are spaced 0.4096 ms apart, so sample 10 is at 4.096 ms.
         double[] time_s = new double[DELAY_COMP_RAM_SIZE];
         double timeInc_s = 0.0004096;

         for (int offset = 0; offset < DELAY_COMP_RAM_SIZE; offset++)
         {
            double time = offset * timeInc_s;
            time_s[offset] = time;
         }

         double[] result = GenerateSettlingCurve_Hz(ampl_MHz, tau, time_s);

         // The value at the end of the settling curve must always be zero. This is 
         // because a settling sweep command will stop sweeping at ramp completion.
         // If the last value is non-zero the LO will slightly finish a sweep short
         // of the stop frequency.
         result[MAX_SLOPE_COEFF] = 0.0;

         return result;

      }

      /// <summary>
      /// ampl * exp(-sqrt(t)/tau) + offset, with t in ms. Example: ampl 2 MHz, tau 2, t 4 ms gives
      /// sqrt 2, exp(-1) ≈ 0.368, about 0.736 MHz.
      /// </summary>
      public override double ComputeSettlingCurve(double ampl_MHz, double tau, double offset_MHz, double time_ms)
      {
         return ampl_MHz * Math.Exp((-Math.Sqrt(time_ms)) / tau) + offset_MHz;
      }

      /// <summary>
      /// Makes the current coil estimate the new reference, so YtfTempDeltaSinceAlign reads zero
      /// until the temperature moves again.
      /// </summary>
      public override void UpdateTwoPointCoilTemp()
      {
         m_CoilTempAtLastAlign = m_CoilTempEstimate;
      }

      /// <summary>
      /// Null checks allow calls before Init has created the queues.
      /// </summary>
      public void ClearDriftQueues()
      {
         if (m_FreqDriftQueue != null)
         {
            m_FreqDriftQueue.Clear();
         }
         if (m_SelfHeatQueue != null)
         {
            m_SelfHeatQueue.Clear();
         }
      }

      /// <summary>
      /// Scales frequency to an 18-bit fraction of 27 GHz: 13.5 GHz gives 0.5 * 262144 = 131072.
      /// </summary>
      public override UInt32 ComputeFreqCount4Register(double freqInHz)
      {
         return (UInt32)Math.Round(freqInHz / 27.0e9 * Math.Pow(2, 18));
      }

      protected override void LimitFreq(ref UInt32 freq)
      {
         // 0x3FFFF is the largest 18-bit count; 27 GHz would round to 262144 and is held at
         // 262143.
         if (freq > 0x3ffff)
            freq = 0x3ffff;

         if (freq < 0) freq = 0;
      }

      /// <summary>
      /// Weights the drift history with the cached impulse responses and sets the frequency drift,
      /// ambient drift and coil temperature estimates. It returns false only when the two queues
      /// differ in length, which leaves every field unchanged.
      /// </summary>
      private Boolean ConvolveDrift(DriftElement[] drift, DriftElement[] tempDrift)
      {
         if (drift.Length != tempDrift.Length)
         {
            return false;
         }
         double driftx = 0.0;
         double tempDriftx = 0.0;
         m_CoilTempEstimate = 0.0;
         double impulseSum = 0.0;
         double ambientImpulseSum = 0.0;

         // The given impulse responses only apply for a queue of a certain size.
         if ((m_RecalcImpulse == true) ||
             (m_Impulse == null) ||
             (m_Impulse.Length != m_FreqDriftQueue.MaxSize()))
         {
            // A sum of three decaying exponentials in K1 to K3 and T1 to T3, sampled at the
            // history interval and scaled by it.
            m_Impulse = new double[m_FreqDriftQueue.MaxSize()];

            for (int offset = 0; offset < m_Impulse.Length; ++offset)
            {
               double time = offset * DRIFT_HIST_TIME_INTERVAL;

               m_Impulse[offset] = DRIFT_HIST_TIME_INTERVAL * ((m_ImpK1 + m_ImpK2 + m_ImpK3) / (2 * m_ImpK1 * m_ImpT1) * Math.Exp(-time / m_ImpT1) + (m_ImpK1 - m_ImpK2 + m_ImpK3) / (2 * m_ImpK1 * m_ImpT2) * Math.Exp(-time / m_ImpT2) - m_ImpK3 / (m_ImpK1 * m_ImpT3) * Math.Exp(-time / m_ImpT3));
            }

            m_RecalcImpulse = false;
         }

         // The given impulse responses only apply for a queue of a certain size.
         if ((m_RecalcAmbImp == true) ||
             (m_AmbientImpulse == null) ||
             (m_AmbientImpulse.Length != m_FreqDriftQueue.MaxSize()))
         {
            // A first-order response dt * exp(-t/tau) / tau; for tau much longer than the interval
            // its samples add up to about 1.
            m_AmbientImpulse = new double[m_FreqDriftQueue.MaxSize()];

            for (int offset = 0; offset < m_AmbientImpulse.Length; ++offset)
            {
               double time = offset * DRIFT_HIST_TIME_INTERVAL;

               m_AmbientImpulse[offset] = DRIFT_HIST_TIME_INTERVAL * Math.Exp(-time / m_AmbTau) / m_AmbTau;
            }

            m_RecalcAmbImp = false;
         }

         // The last array element pairs with impulse index 0 and earlier elements with larger
         // indexes, so only indexes 0 to Length-1 of each impulse are used.
         int i = drift.Length - 1;

         for (int offset = i; offset >= 0; --offset)
         {
            int index = i - offset; // Since I move convolution calculations toward the beginning of the queue,
            // this index is necessary to keep the impulse response array in the right place
            double impVal = m_Impulse[index];

            impulseSum += impVal;

            driftx += drift[offset].ExpectedOffset_MHz * impVal;

            impVal = m_AmbientImpulse[index];
            ambientImpulseSum += impVal;

            // Ambient input is filter temperature above the last tuning-change baseline minus the
            // self-heating share, scaled by m_AmbDelta.
            tempDriftx += (drift[offset].ByfaTemp_C - m_TempAtLastTwoPoint - tempDrift[offset].ByfaTemp_C) * m_AmbDelta * impVal;

            m_CoilTempEstimate += drift[offset].ByfaTemp_C * impVal;
         }

         if (m_PreselDriftAdjEnabled == true)
         {
            // Dividing by the impulse sum normalizes the weighted average. A zero sum or unset
            // parameters yield NaN or infinity, which is then replaced by 0.
            m_DriftAt26pt5GHz_MHz = driftx / impulseSum;

            if ((Double.IsNaN(m_DriftAt26pt5GHz_MHz) == true) ||
                (Double.IsPositiveInfinity(m_DriftAt26pt5GHz_MHz)) ||
                (Double.IsNegativeInfinity(m_DriftAt26pt5GHz_MHz)))
            {
               m_DriftAt26pt5GHz_MHz = 0;
            }
         }
         else
         {
            m_DriftAt26pt5GHz_MHz = 0;
         }

         // The coil estimate uses the ambient weights, so it is a weighted average of filter
         // temperature.
         m_CoilTempEstimate /= ambientImpulseSum;

         if (m_PreselTempDriftAdjEnabled == true)
         {
            // m_AmbientZeroOffset is the reading taken right after the last slope change, so
            // ambient drift is counted from that point.
            m_AmbientDriftAt26pt5GHz_MHz = tempDriftx / ambientImpulseSum - m_AmbientZeroOffset;

            if ((Double.IsNaN(m_AmbientDriftAt26pt5GHz_MHz) == true) ||
                (Double.IsPositiveInfinity(m_AmbientDriftAt26pt5GHz_MHz)) ||
                (Double.IsNegativeInfinity(m_AmbientDriftAt26pt5GHz_MHz)))
            {
               m_AmbientDriftAt26pt5GHz_MHz = 0;
            }
         }
         else
         {
            m_AmbientDriftAt26pt5GHz_MHz = 0;
         }

         return true;
      }

      /// <summary>
      /// Estimates the self-heating temperature change from the expected temperature drift of the
      /// samples in the frequency queue, using a three-exponential response whose amplitudes are
      /// normalized by their total.
      /// </summary>
      private double CalculateSelfHeatingDelta()
      {
         double yTemp = 0.0;
         double selfHeatImpulseSum = 0.0;


         // The given impulse responses only apply for a queue of a certain size.
         if ((m_RecalcTempImp == true) ||
             (m_SelfHeatImpulse == null) ||
             (m_SelfHeatImpulse.Length != m_SelfHeatQueue.MaxSize()))
         {
            m_SelfHeatImpulse = new double[m_SelfHeatQueue.MaxSize()];

            // Index 0 is zeroed, so the newest sample contributes nothing to its own self-heating
            // estimate.
            m_SelfHeatImpulse[0] = 0;

            for (int offset = 1; offset < m_SelfHeatImpulse.Length; ++offset)
            {
               double time = offset * DRIFT_HIST_TIME_INTERVAL;

               m_SelfHeatImpulse[offset] = DRIFT_HIST_TIME_INTERVAL * (m_Temp1 / m_TempTau1 *
                                           Math.Exp(-time / m_TempTau1) + m_Temp2 / m_TempTau2 *
                                           Math.Exp(-time / m_TempTau2) + m_Temp3 / m_TempTau3 *
                                           Math.Exp(-time / m_TempTau3)) / (m_Temp1 + m_Temp2 + m_Temp3);
            }

            m_RecalcTempImp = false;
         }


         DriftElement[] driftHistory = m_FreqDriftQueue.ToArray();

         int i = driftHistory.Length - 1;

         for (int offset = i; offset >= 0; --offset)
         {
            int index = i - offset;
            double impVal = m_SelfHeatImpulse[index];
            selfHeatImpulseSum += impVal;
            yTemp += driftHistory[offset].ExpectedTempDrift_C * impVal;
         }

         // Divides by the weight sum only when it exceeds 1; a sum of 0.6, for example, leaves the
         // total unscaled.
         return yTemp / (selfHeatImpulseSum > 1.0 ? selfHeatImpulseSum : 1.0);
      }

      /// <summary>
      /// True once more than 1.6777216 s have passed since the last recalculation.
      /// </summary>
      private Boolean AdjustmentTimeElapsed()
      {
         TimeSpan elapsedTime = DateTime.Now - m_AdjustmentTime;

         if (elapsedTime.TotalSeconds > DRIFT_HIST_TIME_INTERVAL)
         {
            return true;
         }

         return false;
      }

      /// <summary>
      /// Called when a new tuning slope arrives from calibration. It backs the current
      /// frequency-drift correction out of that slope to get the original slope, and then resets
      /// the ambient baseline.
      /// </summary>
      private void TuningSlopeChanged(int newSlope)

      {
         if ((m_OrigTuningSlope == 0) || (m_AdjustFactor == 0.0) ||
             (!m_PreselDriftAdjEnabled))
         {
            m_OrigTuningSlope = newSlope;
         }
         else
         {
            // Example: new slope 19990 with 13.25 MHz drift gives 19990 / 0.9995 = 20000. Only
            // frequency drift is removed here, not ambient drift.
            m_OrigTuningSlope = (int)(newSlope / (1.0 - (m_DriftAt26pt5GHz_MHz / 26500.0)));
         }

         m_TempAtLastTwoPoint = m_YtfTherm.TemperatureReading;

         // Skipped before Init. The forced pass runs with a zero ambient offset, and its result
         // becomes the new offset so later ambient drift is measured from this slope change.
         if (m_FreqDriftQueue != null)
         {
            m_AmbientZeroOffset = 0.0;
            m_ForcePreselectorCalculation = true;
            AdjustPreselectorSlope();
            m_ForcePreselectorCalculation = false;
            m_AmbientZeroOffset = m_AmbientDriftAt26pt5GHz_MHz;
         }
      }

      /// <summary>
      /// Copies the aligned flag (row 1) and coefficients (rows 4 to 51) from the calibration
      /// table, truncating each to int. The Dictionary indexer throws KeyNotFoundException if any
      /// of those rows is missing.
      /// </summary>
      protected void PullDelayCompCalFiles()
      {
         BasicCalFile alignedDelayCoefficientsCalFile = m_AlignDataFactory.GetCalFile(m_YtfAlignedDelayCalFileName) as BasicCalFile;
         Dictionary<int, double> alignedDelayCoefficientsTable = alignedDelayCoefficientsCalFile.GetTable();

         // Yes, this boolean is derived from the same double that is used for the 
         // coeffs, but that's just the way the cal file mechanism works :(
         if (alignedDelayCoefficientsTable[1] == 1)
         {
            m_UseAlignedDelayCoefficients = true;
         }
         else
         {
            m_UseAlignedDelayCoefficients = false;
         }

         for (int i = 4; i < 52; ++i)
         {
            m_AlignedDelayCoefficients[i] = (int)alignedDelayCoefficientsTable[i];
         }
      }

      /// <summary>
      /// Converts a flat index to band, type and table before clamping and writing; indexes outside
      /// 4 to 51 are ignored.
      /// </summary>
      protected void SetDelayCompLatch(int value, int latchIndex)
      {
         int band;
         DelayCoefficientType type;
         bool backedUpToStart;

         bool result = ConvertDelayCompLatchIndexToCoeffTypes(latchIndex, out band, out type, out backedUpToStart);
         if (result == false)
         {
            return;
         }

         SetDelayCompLatch(value, band, type, backedUpToStart);
      }

      /// <summary>
      /// Clamps the value to its type's range and writes the latch only if the value differs from
      /// the cache and the latch is bound. The cache is updated only on a write, so an unbound
      /// latch keeps the -1 it was given at setup.
      /// </summary>
      protected override void SetDelayCompLatch(int value, int band, DelayCoefficientType type, bool backedUpToStart)
      {
         int index = FindDelayCompLatchIndex(band, type, backedUpToStart);

         int maxValue = 0x7fff;
         int minValue = 0;

         // Subtracting 4 and taking the remainder mod 6 recovers the type slot. This works only
         // while DelayCoefficientType's numeric values run Step 0 through AddRampTime 5, as
         // FindDelayCompLatchIndex's offsets assume.
         switch ((index - 4) % 6)
         {
            case (int)DelayCoefficientType.Step:
               maxValue = MAX_STEP_COEFF;
               minValue = MIN_STEP_COEFF;
               break;
            case (int)DelayCoefficientType.Slope:
               maxValue = MAX_SLOPE_COEFF;
               minValue = MIN_SLOPE_COEFF;
               break;
            case (int)DelayCoefficientType.Ramp:
               maxValue = MAX_RAMP_COEFF;
               minValue = MIN_RAMP_COEFF;
               break;
            case (int)DelayCoefficientType.AddRamp:
               maxValue = MAX_ADD_RAMP_COEFF;
               minValue = MIN_ADD_RAMP_COEFF;
               break;
            case (int)DelayCoefficientType.RampTime:
               maxValue = MAX_RAMP_TIME_COEFF;
               minValue = MIN_RAMP_TIME_COEFF;
               break;
            case (int)DelayCoefficientType.AddRampTime:
               maxValue = MAX_ADD_RAMP_TIME_COEFF;
               minValue = MIN_ADD_RAMP_TIME_COEFF;
               break;
         }


         // Use these values to limit the parameters
         value = value > maxValue ? maxValue : value;
         value = value < minValue ? minValue : value;

         Latch latch = m_DelayCoeffIndexLatchMapping[index];

         if (m_CurrentDelayCoefficients[index] != value &&
             latch != null && latch.Bound == true)
         {
            m_CurrentDelayCoefficients[index] = value;

            latch.Set(value);
         }
      }

      /// <summary>
      /// Index = 4 + type slot + 24 if not backed up + 6 * (band - 1). Example: band 3 RampTime in
      /// the scan table gives 4 + 3 + 24 + 12 = 43; band 1 Step backed up gives 4.
      /// </summary>
      protected override int FindDelayCompLatchIndex(int band, DelayCoefficientType type, bool backedUpToStart)
      {
         // From 4-27 are the backed up to start latches
         // Band1_Step, Band1_Slope, Band1_Ramp, Band1_RampTime, Band1_AddRamp, Band1_AddRampTime, Band2_Step ... Band4_AddRampTime
         // From 28-51 are the latches that are not backed up to start
         // Band1_Step, Band1_Slope, Band1_Ramp, Band1_RampTime, Band1_AddRamp, Band1_AddRampTime, Band2_Step ... Band4_AddRampTime

         int retVal = 4;  //0-3 are band comp latches

         switch (type)
         {
            case DelayCoefficientType.Step:
               break;
            case DelayCoefficientType.Slope:
               retVal += 1;
               break;
            case DelayCoefficientType.Ramp:
               retVal += 2;
               break;
            case DelayCoefficientType.RampTime:
               retVal += 3;
               break;
            case DelayCoefficientType.AddRamp:
               retVal += 4;
               break;
            case DelayCoefficientType.AddRampTime:
               retVal += 5;
               break;
         }

         if (backedUpToStart == false)
         {
            retVal += 24;
         }

         retVal += (band - 1) * 6;

         return retVal;
      }

      /// <summary>
      /// Inverts FindDelayCompLatchIndex. Example: 43 becomes 39, which is at least 24, so the scan
      /// table and 15 remain; 15 mod 6 = 3 is RampTime and 15 / 6 + 1 is band 3. Out-of-range input
      /// returns false with zeroed outputs.
      /// </summary>
      protected bool ConvertDelayCompLatchIndexToCoeffTypes(int latchIdx, out int band, out DelayCoefficientType type, out bool backedUpToStart)
      {
         if (latchIdx < 4 || latchIdx > 51)
         {
            band = 0;
            type = DelayCoefficientType.Step;
            backedUpToStart = false;

            return false;
         }

         latchIdx -= 4;

         if (latchIdx >= 24)
         {
            backedUpToStart = false;
            latchIdx -= 24;
         }
         else
         {
            backedUpToStart = true;
         }

         type = (DelayCoefficientType)(latchIdx % 6);
         band = (latchIdx / 6) + 1;

         return true;
      }

      /// <summary>
      /// With aligned coefficients off, only the force and divider latches are cleared and the
      /// coefficient latches keep their last values. With them on, every cached aligned coefficient
      /// goes through the clamping, change-checking setter.
      /// </summary>
      protected void UpdateDelayCompLatches()
      {
         Dictionary<int, int> coefficients;

         if (m_UseAlignedDelayCoefficients == true)
         {
            coefficients = m_AlignedDelayCoefficients;

            m_YtfDelayCompForceCobaltCoeffsLatch.Set(1);
            YtfDelayCompSpeedAdjustDividerLatch.Set(m_DelayCompSpeedAdjustDivider);
         }
         else
         {
            m_YtfDelayCompForceCobaltCoeffsLatch.Set(0);
            YtfDelayCompSpeedAdjustDividerLatch.Set(0);
            return;
         }

         foreach (int index in coefficients.Keys)
         {
            SetDelayCompLatch(coefficients[index], index);
         }
      }

      /// <summary>
      /// Maps the delay comp index for SetDelayCompLatch to the corresponding Latch
      /// and initializes the coeff index to coefficient hash table
      /// </summary>
      private void SetupDelayCompLatchMapping()
      {
         m_DelayCoeffIndexLatchMapping = new Dictionary<int, Latch>(48);

         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Step + 4] = YtfDelayCompBand1StepLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Slope + 4] = YtfDelayCompBand1SlopeLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Ramp + 4] = YtfDelayCompBand1RampLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.RampTime + 4] = YtfDelayCompBand1RampTimeLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRamp + 4] = YtfDelayCompBand1AddRampLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRampTime + 4] = YtfDelayCompBand1AddRampTimeLatch;

         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Step + 4 + 6] = YtfDelayCompBand2StepLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Slope + 4 + 6] = YtfDelayCompBand2SlopeLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Ramp + 4 + 6] = YtfDelayCompBand2RampLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.RampTime + 4 + 6] = YtfDelayCompBand2RampTimeLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRamp + 4 + 6] = YtfDelayCompBand2AddRampLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRampTime + 4 + 6] = YtfDelayCompBand2AddRampTimeLatch;

         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Step + 4 + 12] = YtfDelayCompBand3StepLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Slope + 4 + 12] = YtfDelayCompBand3SlopeLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Ramp + 4 + 12] = YtfDelayCompBand3RampLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.RampTime + 4 + 12] = YtfDelayCompBand3RampTimeLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRamp + 4 + 12] = YtfDelayCompBand3AddRampLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRampTime + 4 + 12] = YtfDelayCompBand3AddRampTimeLatch;

         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Step + 4 + 18] = YtfDelayCompBand4StepLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Slope + 4 + 18] = YtfDelayCompBand4SlopeLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Ramp + 4 + 18] = YtfDelayCompBand4RampLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.RampTime + 4 + 18] = YtfDelayCompBand4RampTimeLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRamp + 4 + 18] = YtfDelayCompBand4AddRampLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRampTime + 4 + 18] = YtfDelayCompBand4AddRampTimeLatch;

         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Step + 4 + 24] = YtfDelayCompBand1StepScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Slope + 4 + 24] = YtfDelayCompBand1SlopeScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Ramp + 4 + 24] = YtfDelayCompBand1RampScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.RampTime + 4 + 24] = YtfDelayCompBand1RampTimeScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRamp + 4 + 24] = YtfDelayCompBand1AddRampScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRampTime + 4 + 24] = YtfDelayCompBand1AddRampTimeScanLatch;

         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Step + 4 + 24 + 6] = YtfDelayCompBand2StepScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Slope + 4 + 24 + 6] = YtfDelayCompBand2SlopeScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Ramp + 4 + 24 + 6] = YtfDelayCompBand2RampScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.RampTime + 4 + 24 + 6] = YtfDelayCompBand2RampTimeScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRamp + 4 + 24 + 6] = YtfDelayCompBand2AddRampScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRampTime + 4 + 24 + 6] = YtfDelayCompBand2AddRampTimeScanLatch;

         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Step + 4 + 24 + 12] = YtfDelayCompBand3StepScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Slope + 4 + 24 + 12] = YtfDelayCompBand3SlopeScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Ramp + 4 + 24 + 12] = YtfDelayCompBand3RampScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.RampTime + 4 + 24 + 12] = YtfDelayCompBand3RampTimeScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRamp + 4 + 24 + 12] = YtfDelayCompBand3AddRampScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRampTime + 4 + 24 + 12] = YtfDelayCompBand3AddRampTimeScanLatch;

         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Step + 4 + 24 + 18] = YtfDelayCompBand4StepScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Slope + 4 + 24 + 18] = YtfDelayCompBand4SlopeScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.Ramp + 4 + 24 + 18] = YtfDelayCompBand4RampScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.RampTime + 4 + 24 + 18] = YtfDelayCompBand4RampTimeScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRamp + 4 + 24 + 18] = YtfDelayCompBand4AddRampScanLatch;
         m_DelayCoeffIndexLatchMapping[(int)DelayCoefficientType.AddRampTime + 4 + 24 + 18] = YtfDelayCompBand4AddRampTimeScanLatch;


         m_CurrentDelayCoefficients = new Dictionary<Int32, Int32>(48);

         for (int i = 4; i < 52; ++i)
         {
            m_CurrentDelayCoefficients[i] = -1;
         }
      }

      /// <summary>
      /// Row 0 is ignored. Row 1 is a pulse width in ms, raised to at least 1; rows 2, 4 and 5 are
      /// MHz scaled to Hz, and row 3 is scaled by 1e9.
      /// </summary>
      private void YtfDehysteresisPulseWidthRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;

         if (index <= 0)
         {
            return;
         }

         double value = e.Value;

         switch (index)
         {
            case 1:
               ////  dehysteresisPulseWidthInMilliSecs - parm1 of definition file.
               if (value < 1)
               {
                  value = 1;
               }

               m_dehysteresisPulseWidthInMilliSecs = value;
               break;
            case 2:
               ////  dehysteresisPulseMinSpanInHz - parm2 of definition file.
               m_dehysteresisPulseMinSpanInHz = value * 1e6;
               break;
            case 3:
               ////  dehysteresisPulseMinSweepRateInHz - parm3 of definition file.
               m_sweepRateInHzPerSecDehysterisisThreshold = value * 1e9;
               break;
            case 4:
               ////  minPreSweepRangeInHz   - parm4 of definition file
               m_backupPresweepFrequencyInHzDehysterisisThreshold = value * 1e6;
               break;
            case 5:
               ////  retraceFrequencyDeltaInHzDehysterisisThreshold   - parm5 of definition file
               m_retraceFrequencyDeltaInHzDehysterisisThreshold = value * 1e6;
               break;
         }
      }

      /// <summary>
      /// Rows 4 to 23 each feed one delay-comp latch, written only when bound. Rows 1 to 3 match no
      /// case and are ignored.
      /// </summary>
      private void YtfDelayCoefficientsRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;

         if (index <= 0)
         {
            return;
         }

         double value = e.Value;

         switch (index)
         {
            case 4:
               ////    parm1 slowSweepRate
               if (YtfDelayCompSlowSweepRateLatch != null &&
                   YtfDelayCompSlowSweepRateLatch.Bound == true)
               {
                  YtfDelayCompSlowSweepRateLatch.Set((UInt32)value);
               }
               break;
            case 5:
               ////    parm2 slowSweepStep.
               if (YtfDelayCompSlowSweepStepLatch != null &&
                   YtfDelayCompSlowSweepStepLatch.Bound == true)
               {
                  YtfDelayCompSlowSweepStepLatch.Set((UInt32)value);
               }
               break;

            case 6:
               ////    parm3 lf_freq
               if (YtfDelayCompLowFreqLatch != null && YtfDelayCompLowFreqLatch.Bound == true)
               {
                  YtfDelayCompLowFreqLatch.Set((UInt32)value);
               }
               break;
            case 7:
               ////    parm4 lf_preset_step.
               if (YtfDelayCompLowFreqStepLatch != null &&
                   YtfDelayCompLowFreqStepLatch.Bound == true)
               {
                  YtfDelayCompLowFreqStepLatch.Set((Int32)value);
               }

               break;

            case 8:
               ////    parm5 preset_rate1
               if (YtfDelayCompSweepRate1Latch != null &&
                   YtfDelayCompSweepRate1Latch.Bound == true)
               {
                  YtfDelayCompSweepRate1Latch.Set((UInt32)value);
               }
               break;
            case 9:
               ////    parm6 preset_freq1
               if (YtfDelayCompFreq1Latch != null && YtfDelayCompFreq1Latch.Bound == true)
               {
                  YtfDelayCompFreq1Latch.Set((UInt32)value);
               }
               break;


            case 10:
               ////    parm7 preset_step1. delay_comp_ram->presetEndStep is the relative ram offset for the starting rounding point
               if (YtfDelayCompFreqStep1Latch != null &&
                   YtfDelayCompFreqStep1Latch.Bound == true)
               {
                  YtfDelayCompFreqStep1Latch.Set((Int32)value);
               }
               break;

            case 11:
               ////    parm8 preset_rate2
               if (YtfDelayCompSweepRate2Latch != null &&
                   YtfDelayCompSweepRate2Latch.Bound == true)
               {
                  YtfDelayCompSweepRate2Latch.Set((UInt32)value);
               }
               break;
            case 12:
               ////    parm9 preset_freq2
               if (YtfDelayCompFreq2Latch != null && YtfDelayCompFreq2Latch.Bound == true)
               {
                  YtfDelayCompFreq2Latch.Set((UInt32)value);
               }
               break;
            case 13:
               ////    parm10 preset_step2. second rounding point
               if (YtfDelayCompFreqStep2Latch != null &&
                   YtfDelayCompFreqStep2Latch.Bound == true)
               {
                  YtfDelayCompFreqStep2Latch.Set((Int32)value);
               }
               break;

            case 14:
               ////    parm11 preset_rate3
               if (YtfDelayCompSweepRate3Latch != null &&
                   YtfDelayCompSweepRate3Latch.Bound == true)
               {
                  YtfDelayCompSweepRate3Latch.Set((UInt32)value);
               }
               break;
            case 15:
               ////    parm12 preset_freq3
               if (YtfDelayCompFreq3Latch != null && YtfDelayCompFreq3Latch.Bound == true)
               {
                  YtfDelayCompFreq3Latch.Set((UInt32)value);
               }
               break;
            case 16:
               ////    parm13 preset_step3 third rounding point
               if (YtfDelayCompFreqStep3Latch != null &&
                   YtfDelayCompFreqStep3Latch.Bound == true)
               {
                  YtfDelayCompFreqStep3Latch.Set((Int32)value);
               }
               break;

            case 17:
               ////    parm14 ramp_freq
               if (YtfDelayCompSlopeRampFreqLatch != null &&
                   YtfDelayCompSlopeRampFreqLatch.Bound == true)
               {
                  YtfDelayCompSlopeRampFreqLatch.Set((UInt32)value);
               }
               break;


            case 18:
               ////    parm15 slope_ramp
               if (YtfDelayCompSlopeRampLatch != null &&
                   YtfDelayCompSlopeRampLatch.Bound == true)
               {
                  YtfDelayCompSlopeRampLatch.Set((UInt32)value);
               }
               break;
            case 19:
               ////    parm16 slope_reg.
               DelayCompSlopeReg = (UInt32)value;
               // The slope register value is also kept as it came from the calibration file.
               ytfDelayCompSlopeCalFileValue = (UInt32)value;
               break;

            case 20:
               ////    parm17 reserved1
               if (YtfDelayCompReserved1Latch != null &&
                   YtfDelayCompReserved1Latch.Bound == true)
               {
                  YtfDelayCompReserved1Latch.Set((UInt32)value);
               }
               break;
            case 21:
               ////    parm18 reserved2
               if (YtfDelayCompReserved2Latch != null &&
                   YtfDelayCompReserved2Latch.Bound == true)
               {
                  YtfDelayCompReserved2Latch.Set((UInt32)value);
               }
               break;
            case 22:
               ////    parm19 reserved3
               if (YtfDelayCompReserved3Latch != null &&
                   YtfDelayCompReserved3Latch.Bound == true)
               {
                  YtfDelayCompReserved3Latch.Set((UInt32)value);
               }
               break;
            case 23:
               ////  parm20 reserved4
               if (YtfDelayCompReserved4Latch != null &&
                   YtfDelayCompReserved4Latch.Bound == true)
               {
                  YtfDelayCompReserved4Latch.Set((UInt32)value);
               }

               break;
         }
      }

      /// <summary>
      /// Rows 0 to 3 set characterization data, slope and offset; every other row goes to the
      /// tuning-offset lookup table. Example: row 10 fills table entry 6.
      /// </summary>
      private void YtfTuningCoefficientsRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         double value = e.Value;

         switch (index)
         {
            case 0:
               TemperatureOfCharacterization = value;
               break;
            case 1:
               DateTimeOfCharacterization = value;
               break;
            case 2:
               TuningSlope = (int)value;
               // The slope is set first and then TuningSlopeChanged backs out the drift; reversing
               // the two would use stale slope data.
               TuningSlopeChanged((int)value);
               break;
            case 3:
               TuningOffset = (short)value;
               break;
            default:
               // TuningOffset lookup table index starts at 4
               index -= 4;
               SetArrTuningOffsetLookupTableData((UInt32)index, (int)value);
               break;
         }
      }

      /// <summary>
      /// Gets called whenever a row in the yttBandwidthModel is changed
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void YtfBandwidthModelRowChanged(object sender, CalFileChangedEventArgs e)
      {
         // Rows 1 to 3 are the zero-, first- and second-order bandwidth coefficients; other rows
         // are ignored.
         int index = e.Index;

         if (index <= 0)
         {
            return;
         }

         double value = e.Value;

         switch (index)
         {

            case 1:
               m_zeroOrderCoeff = value;
               break;

            case 2:
               m_firstOrderCoeff = value;
               break;

            case 3:
               m_secondOrderCoeff = value;
               break;

            default:
               break;
         }

      }

      /// <summary>
      /// The 32 rows form four groups of 8; each group sets a different pair of flags for the hash
      /// key, and the position within the group is passed as the first argument. Example: row 12
      /// gives position 3 with flags true, false.
      /// </summary>
      private void MaximumSweepRateRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;

         if (index <= 0)
         {
            return;
         }

         int bit = 0;

         switch (index)
         {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
            case 6:
            case 7:
            case 8:
               bit = AssembleMaximumSweepRatesHashKey(index - 1, false, false);
               break;
            case 9:
            case 10:
            case 11:
            case 12:
            case 13:
            case 14:
            case 15:
            case 16:
               bit = AssembleMaximumSweepRatesHashKey(index - 9, true, false);
               break;
            case 17:
            case 18:
            case 19:
            case 20:
            case 21:
            case 22:
            case 23:
            case 24:
               bit = AssembleMaximumSweepRatesHashKey(index - 17, false, true);
               break;
            case 25:
            case 26:
            case 27:
            case 28:
            case 29:
            case 30:
            case 31:
            case 32:
               bit = AssembleMaximumSweepRatesHashKey(index - 25, true, true);
               break;
         }

         double sweepRate = e.Value;

         // The stored rate is the calibration value times 1e9.
         sweepRate *= 1e9;

         m_SavedMaxSweepRates[bit] = sweepRate;

      }

      /// <summary>
      /// Rows 2 to 4 give settling times for normal, accuracy and alignment modes. Convert.ToInt32
      /// rounds halves to even.
      /// </summary>
      private void YtfBfcSettleTimesRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         if (index < 2)
         {
            return;
         }

         double value = e.Value;

         switch (index)
         {
            case 2:
               // Normal mode
               BfcSettlingNormalMode = Convert.ToInt32(value);
               break;
            case 3:
               // Accuracy
               BfcSettlingAccuracyMode = Convert.ToInt32(value);
               break;
            case 4:
               // Alignment
               BfcSettlingAlignmentMode = Convert.ToInt32(value);
               break;
         }
      }

      private void YtfOffFrequencyRowChanged(object sender, CalFileChangedEventArgs e)
      {
         if (e.Index == 1)
         {
            m_ytfOffFrequency = e.Value;
         }
      }

      /// <summary>
      /// Only -1 in row 0 disables frequency drift adjustment; any other value enables it.
      /// </summary>
      private void YtfFreqDriftRowChanged(object sender, CalFileChangedEventArgs e)
      {
         if (e.Index == 0)
         {
            m_PreselDriftAdjEnabled = !(e.Value == -1.0);
         }
      }

      /// <summary>
      /// Called whenever a row changes in the YtfFreqDriftImpulseResponse table
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void YtfFreqDriftImpulseResponseRowChanged(object sender, CalFileChangedEventArgs e)
      {
         // Rows 1 to 6 set the frequency-drift response and rows 8 to 13 the self-heating
         // response. Any row, even an unmatched one, flags both arrays for rebuild on the next
         // calculation.
         switch (e.Index)
         {
            case 1:
               m_ImpK1 = e.Value;
               break;
            case 2:
               m_ImpK2 = e.Value;
               break;
            case 3:
               m_ImpK3 = e.Value;
               break;
            case 4:
               m_ImpT1 = e.Value;
               break;
            case 5:
               m_ImpT2 = e.Value;
               break;
            case 6:
               m_ImpT3 = e.Value;
               break;

            case 8:
               m_Temp1 = e.Value;
               break;
            case 9:
               m_Temp2 = e.Value;
               break;
            case 10:
               m_Temp3 = e.Value;
               break;
            case 11:
               m_TempTau1 = e.Value;
               break;
            case 12:
               m_TempTau2 = e.Value;
               break;
            case 13:
               m_TempTau3 = e.Value;
               break;
         }

         m_RecalcImpulse = true;
         m_RecalcTempImp = true;
      }

      private void YtfFreqTempDriftRowChanged(object sender, CalFileChangedEventArgs e)
      {
         if (e.Index == 0)
         {
            m_PreselTempDriftAdjEnabled = !(e.Value == -1);
         }
      }

      /// <summary>
      /// Only the ambient rows are handled here; they flag the ambient impulse for rebuild.
      /// </summary>
      private void YtfFreqDriftMeasurementRowChanged(object sender, CalFileChangedEventArgs e)
      {
         switch (e.Index)
         {
            case 5:
               m_AmbTau = e.Value;
               m_RecalcAmbImp = true;
               break;
            case 6:
               m_AmbDelta = e.Value;
               m_RecalcAmbImp = true;
               break;
         }
      }

      /// <summary>
      /// Row 0 sets m_MaxStartDelta; rows 1 to 7 map to superband and band pairs, for example row 3
      /// to superband 2, band 1. Every row, including row 0 and unlisted rows, then stores its
      /// value under the resulting key; rows that match no pair use key (0, 0).
      /// </summary>
      private void YtfDelayCompStepScanAdjustRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         double value = e.Value;

         int m_superbandTemp = 0;
         int m_bandTemp = 0;

         switch (index)
         {
            case 0:
               m_MaxStartDelta = value;
               break;
            case 1:
               m_superbandTemp = 1;
               m_bandTemp = 1;
               break;
            case 2:
               m_superbandTemp = 2;
               m_bandTemp = 2;
               break;
            case 3:
               m_superbandTemp = 2;
               m_bandTemp = 1;
               break;
            case 4:
               m_superbandTemp = 3;
               m_bandTemp = 3;
               break;
            case 5:
               m_superbandTemp = 3;
               m_bandTemp = 2;
               break;
            case 6:
               m_superbandTemp = 4;
               m_bandTemp = 4;
               break;
            case 7:
               m_superbandTemp = 4;
               m_bandTemp = 3;
               break;
            default:
               m_superbandTemp = 0;
               m_bandTemp = 0;
               break;
         }

         UInt32 key = ConstructHashKey(m_superbandTemp, m_bandTemp);
         m_stepFactors[key] = value;
      }

      /// <summary>
      /// Rows 1 to 21 are stored; programRampAdjustRegisters reads rows 1 to 4 by band number.
      /// </summary>
      private void YtfDelayCompAlignedRampAdjust(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         double value = e.Value;

         if ((index > 0) && (index < m_RampAdjustments.Length))
         {
            m_RampAdjustments[index] = value;
         }
      }

      private void YtfDelayCompAdditionalStepAdjustRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         // The value is truncated to int before it is stored.
         int value = (int)e.Value;

         if (index < 27)
         {
            m_AdditionalStepAdjust[index] = value;
         }
      }

      /// <summary>
      /// Row 1 turns aligned coefficients on or off and refreshes the latches only when the setting
      /// changes. Rows 4 to 51 update the cache and are written at once when aligned mode is on.
      /// Other rows are ignored.
      /// </summary>
      private void YtfAlignedDelayCoefficientsRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;

         if (index <= 0)
         {
            return;
         }

         int value = (int)e.Value;

         // This is kind of hackish, but since they decided to take the latch *values* from a CalFile,
         // I couldn't put the "should we use aligned coefficients" in HCobalt's configuration. That
         // would seem so much more sane.
         if (index == 1)
         {
            bool oldVal = m_UseAlignedDelayCoefficients;

            if (value == 1)
            {
               m_UseAlignedDelayCoefficients = true;
            }
            else
            {
               m_UseAlignedDelayCoefficients = false;
            }

            if (oldVal != m_UseAlignedDelayCoefficients)
            {
               UpdateDelayCompLatches();
            }
         }
         else if ((index == 2) ||
                  (index <= 3) ||
                  (index >= 52))
         {
            // Just ignore these since they correspond to coefficients we don't actually care about.
         }
         else
         {
            m_AlignedDelayCoefficients[index] = value;

            if (m_UseAlignedDelayCoefficients == true)
            {
               SetDelayCompLatch(value, index);
            }
         }
      }

      /// <summary>
      /// Rows 1 to 21 are stored as per-band add-ramp factors, again read by band number.
      /// </summary>
      private void YtfDelayCompAddRampAdjustRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         double value = e.Value;

         if ((index > 0) && (index < m_AddRampAdjustments.Length))
         {
            m_AddRampAdjustments[index] = value;
         }
      }

      /// <summary>
      /// Rows 1 to 21 are stored as per-band ramp-time factors, applied without the sweep-rate
      /// factor.
      /// </summary>
      private void YtfDelayCompRampTimeAdjustRowChanged(object sender, CalFileChangedEventArgs e)
      {
         int index = e.Index;
         double value = e.Value;

         if ((index > 0) && (index < m_RampTimeAdjustments.Length))
         {
            m_RampTimeAdjustments[index] = value;
         }
      }

      private void YtfDelayCompSpeedAdjustDividerRowChanged(object sender, CalFileChangedEventArgs e)
      {
         // Ignore index 0, it's just the memory bank location
         if (e.Index == 1)
         {
            // The value is always stored, but the latch is written only in aligned mode and only
            // when it differs. The byte cast keeps only the low 8 bits, so 300 would be written as
            // 44.
            m_DelayCompSpeedAdjustDivider = (Int32)e.Value;
            if (m_UseAlignedDelayCoefficients && ((Int32)YtfDelayCompSpeedAdjustDividerLatch.Value != m_DelayCompSpeedAdjustDivider))
            {
               YtfDelayCompSpeedAdjustDividerLatch.Set((Byte)m_DelayCompSpeedAdjustDivider);
            }
         }
      }
   }
}
