/*
 * Turns per-port calibration data into receive losses and transmit attenuator settings for an
 * eight-port external switch box. Bind fetches the hardware objects, the option flags and the cal
 * data, and Init initializes them. GetRxLoss adds receive loss terms in mDb and returns dB.
 * GetTxResultAndLossmdB picks a bias attenuator step, and GetTxComp takes the enabled port with
 * the greatest loss as the reference ("golden") port and searches steps for every other enabled
 * port so their losses match it; disabled ports then copy steps from neighbouring ports.
 * Temperature compensation reads an ADC tick from the port-0 sensor, refreshed at most once per
 * timer delay unless forced. Changes to watched cal items, or to the tx temperature, trigger the
 * CRFS calibrator's change callback.
 */
using System;
using System.Text;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Logging;
using Agilent.Physics.Hardware;
using Agilent.Physics.Timing;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using SMath = System.Math;
using Agilent.SAPhysics.PhysicsCalib;

namespace HADS
{
  /// <summary>
  /// Bind must run before Init, because Init uses the control, EEPROM and calibrator objects that
  /// Bind fetches from the hardware manager.
  /// </summary>
  public class RFIO8Compensator : LogicalMeasHW 
  {
    /// <summary>
    /// Every per-port array here is sized or walked with this count, and the pair tables in
    /// GetTxOffStep and the arrays in TxReport also assume exactly eight ports.
    /// </summary>
    public const int MAX_PORTS = 8;
    private bool m_txTempCompOn;
    private bool m_rxTempCompOn;
    /// <summary>
    /// These flags are static because the static LimitExternalTxAmpCorrection reads them. Each
    /// constructor clears them and each Bind sets them, so the last instance to run either one
    /// decides their values.
    /// </summary>
    private static bool m_OptionPB1;
    private static bool m_OptionPB2;
    /// <summary>
    /// Bind replaces this default object with the one from the hardware manager. m_calData is
    /// replaced only when that EEPROM object is found.
    /// </summary>
    RFIO8EepromAccess m_RFIO8EepromAccess = new RFIO8EepromAccess();
    RFIO8Control m_RFIO8Control = new RFIO8Control();
    RFIO8CalData m_calData = new RFIO8CalData();
    /// <summary>
    /// Null until Bind runs, and GetTempTickSnapShot dereferences it, so no temperature reading may
    /// happen before Bind.
    /// </summary>
    RFIO8PwrDetector m_RFIO8PwrDetector;
    DelayTimer m_DelayTimer = new DelayTimer();
    /// <summary>
    /// May be null; every use in this class checks for null before calling the change callback.
    /// </summary>
    CRFSCalibrator m_CRFSCalibrator;
    BasicCalFile.ItemChangedEventHandler m_dbChanged;
    /// <summary>
    /// Cal file item numbers whose ItemChanged events Init forwards to the calibrator. Dismiss
    /// walks the same list to unhook them, so both must use this one array.
    /// </summary>
    readonly int[] m_dbChangedItems = { 5010, 5011, 5012, 5013, 5014, 5015, 5016, 5017, 5018, 5219, 5209, 5220, 5221, 5222, 5223, 5224, 5225, 5230, 5231, 5232, 5233, 5234, 5235, 5236, 5237 };

    // some temporary praalloc'ed arrays to prohinbit memory leaks
    double[] m_biasLoss;
    /// <summary>
    /// Both arrays are reused across calls. GetTxComp reads whatever UpdateTempCompArray last
    /// wrote, so the two must run in that order within one computation.
    /// </summary>
    double[] m_tempCompmDb;

    /// <summary>
    /// Latest port-0 sensor tick from GetTempTickSnapShot; receive temperature compensation reads
    /// it directly.
    /// </summary>
    ushort m_TempSensorTick;
    /// <summary>
    /// Baseline tick for transmit compensation. UpdateTxTemperature moves it only on a forced
    /// update or a change of more than 6 ticks.
    /// </summary>
    ushort m_TxCurrentTempSensorTick = 0;

    /// <summary>
    /// Option flags stay false until Bind reads the path model options.
    /// </summary>
    public RFIO8Compensator()
    {
      m_biasLoss = new double[MAX_PORTS];
      m_tempCompmDb = new double[MAX_PORTS];
      m_DelayTimer = new DelayTimer();
      m_OptionPB1 = false;
      m_OptionPB2 = false;
    }

    public bool TxTempCompOn
    {
      get
      {
        return m_txTempCompOn;
      }
      set
      {
        // Turning compensation on forces a fresh tick and a calibrator callback. Turning it off
        // calls the callback directly, so the calibrator recomputes without the temperature term.
        m_txTempCompOn = value;
        if (value)
        {
          UpdateTxTemperature(true);
        }
        else
        {
          if (m_CRFSCalibrator != null)
          {
            m_CRFSCalibrator.Rfio8DatbaseChangeCallback(null, null);
          }
        }
      }
    }

    public bool RxTempCompOn
    {
      get
      {
        return m_rxTempCompOn;
      }
      set
      {
        // Enabling refreshes the shared tick, but only if the delay timer has expired.
        m_rxTempCompOn = value;
        if (value)
        {
          UpdateRxTemperature();
        }
      }
    }

    public bool OptionPB1
    {
      get
      {
        return m_OptionPB1;
      }
    }

    public bool OptionPB2
    {
      get
      {
        return m_OptionPB2;
      }
    }

    /// <summary>
    /// Clamps enabled ports' corrections in place and returns true only when nothing was changed.
    /// With PB1 the range is 0..20 and the allowed spread 8; with PB2 the range is 0..100 and the
    /// spread 20; with neither, 0..20 and 20. For example, with PB1 and {25, 5} both on: the first
    /// pass sets 25 to 20, making biggest 20, and the second pass raises 5 to 12 because 15 &gt; 8;
    /// the method returns false.
    /// </summary>
    static public bool LimitExternalTxAmpCorrection(bool[] externalTxOn, double[] externalTxAmpCorrection)
    {
      bool limited = true;
      double minLoss     = 0.0;
      double maxLoss;
      double maxChangePerCall;

      if (m_OptionPB1)
      {
        maxChangePerCall = 8.0;
        maxLoss = 20.0;
      }
      else if (m_OptionPB2)
      {
        maxChangePerCall = 20.0;
        maxLoss = 100.0;
      }
      else
      {
        maxChangePerCall = 20.0;
        maxLoss = 20.0;
      }


      // A null correction array is left untouched and reported as not limited.
      if (externalTxAmpCorrection != null)
      {
        double biggestLoss = minLoss;
        int length = externalTxAmpCorrection.Length;
        for (int i = 0; i < length; ++i)
        {
          // Ports beyond the end of externalTxOn, or all ports when it is null, count as off and
          // are skipped.
          if (GetFromArraySafely(externalTxOn, i, false))
          {
            if (externalTxAmpCorrection[i] > maxLoss)
            {
              externalTxAmpCorrection[i] = maxLoss;
              limited = false;
            }
            else if (externalTxAmpCorrection[i] < minLoss)
            {
              externalTxAmpCorrection[i] = minLoss;
              limited = false;
            }
            if (externalTxAmpCorrection[i] > biggestLoss)
            {
              biggestLoss = externalTxAmpCorrection[i];
            }
          }
        }
        // biggestLoss is the maximum over enabled ports, so this pass only ever raises lower
        // values up to biggestLoss - maxChangePerCall.
        for (int i = 0; i < length; ++i)
        {
          if (GetFromArraySafely(externalTxOn, i, false))
          {
            if (SMath.Abs(biggestLoss - externalTxAmpCorrection[i]) > maxChangePerCall)
            {
              externalTxAmpCorrection[i] = biggestLoss - maxChangePerCall; 
              limited = false;
            }
          }
        }

      }

      return limited;
    }

    public override void Bind(HardwareManager hwMgr)
    {
      PathModelOptions pmo = PathModelOptions.Instance;
      m_OptionPB1 = pmo.IsOption("PB1");
      m_OptionPB2 = pmo.IsOption("PB2");
      m_RFIO8EepromAccess = (RFIO8EepromAccess)hwMgr.GetHardware("RFIO8EepromAccess");
      if (m_RFIO8EepromAccess != null)
      {
        m_calData = m_RFIO8EepromAccess.GetCalData();
      }
      m_CRFSCalibrator = (CRFSCalibrator)hwMgr.GetHardware("CRFSCalibrator");
      m_RFIO8Control = (RFIO8Control)hwMgr.GetHardware("RFIO8Control");
      m_RFIO8PwrDetector = (RFIO8PwrDetector)hwMgr.GetHardware("RFIO8PwrDetector");
    }

    public override void Init()
    {
      m_RFIO8Control.DoOrderedInit();
      m_RFIO8EepromAccess.DoOrderedInit();
      // Both tx and rx temperature compensation start enabled unless the marker file exists.
      bool tempCompOff = File.Exists(@"E:\AlignDataStorage\MPATempCompOff.txt");
      m_txTempCompOn = !tempCompOff;
      m_rxTempCompOn = !tempCompOff;

      // generate a parallel switch cal report
      if (File.Exists(@"E:\AlignDataStorage\gubbins.txt"))
      {
        // Diagnostic report, built only when a second marker file exists. Any exception is traced
        // and Init carries on.
        try
        {
          PhysicsTrace.Trace(TraceEventType.Critical, "Doing RFIO8 Cal Report");

          StringBuilder builder = new StringBuilder();
          builder.AppendLine("Tx Deltas 60e6 to 3.8e9 Hz");
          // The last argument, portDeltaType, is 0 for zero per-port corrections and 1 for 0.5 dB
          // per port index.
          m_calData.DumpTxAllPortDeltas(builder, 60e6, 3.8e9, 100, 450);
          builder.AppendLine("------------------------------");

          builder.AppendLine("Test Compensator zero user deltas");
          TxReport(builder, 0.0, 100e6, 3.8e9, 100e6, 0);
          builder.AppendLine("------------------------------");
          builder.AppendLine("Test Compensator .5 user deltas");
          TxReport(builder, 0.0, 100e6, 3.8e9, 100e6, 1);
          builder.AppendLine("------------------------------");
          builder.AppendLine("Test Compensator low power, zero user deltas");
          TxReport(builder, -52.0, 100e6, 3.8e9, 100e6, 0);
          builder.AppendLine("------------------------------");
          builder.AppendLine("Test Compensator low power, .5 user deltas");
          TxReport(builder, -52.0, 100e6, 3.8e9, 100e6, 1);
          builder.AppendLine("------------------------------");
          builder.AppendLine("Dump normal bias step data");
          TxReportStep(builder, 8, 100e6, 3.8e9, 100e6);
          builder.AppendLine("------------------------------");
          builder.AppendLine("Dump low power bias step data");
          TxReportStep(builder, 72, 100e6, 3.8e9, 100e6);
          builder.AppendLine("------------------------------");

          RFIO8Logger logger = new RFIO8Logger();
          logger.CreateLog(@"E:\AlignDataStorage\RFIO8Report.txt", false);
          logger.Write(builder.ToString(), TraceEventType.Information);

          PhysicsTrace.Trace(TraceEventType.Critical, "Finished RFIO8 cal Report");
        }
        catch (System.Exception ex)
        {
          PhysicsTrace.TraceException("RFIO8Compensator error creating cal log report", ex);
        }
      }
      // A forced snapshot seeds the tx baseline, so later UpdateTxTemperature calls compare
      // against a real reading.
      m_TxCurrentTempSensorTick = GetTempTickSnapShot(true);
      if (m_CRFSCalibrator != null)
      {
        // One delegate is kept in a field so Dismiss can remove the same handler. The direct call
        // afterwards makes the calibrator start from the current data.
        m_dbChanged = new BasicCalFile.ItemChangedEventHandler(m_CRFSCalibrator.Rfio8DatbaseChangeCallback);
        for (int i = 0; i < m_dbChangedItems.Length; ++i )
        {
          m_calData.GetCalFile(m_dbChangedItems[i]).ItemChanged += m_dbChanged;
        }
        m_CRFSCalibrator.Rfio8DatbaseChangeCallback(null, null);
      }
    }

    public override void Dismiss()
    {
      // m_dbChanged is non-null only if Init subscribed, so a Dismiss without a calibrator skips
      // unhooking.
      if (m_dbChanged != null)
      {
        for (int i = 0; i < m_dbChangedItems.Length; ++i)
        {
          var calFile = m_calData.GetCalFile(m_dbChangedItems[i]);
          if (calFile != null )
            calFile.ItemChanged -= m_dbChanged;
        }
        m_dbChanged = null;
      }
      m_RFIO8EepromAccess.DoUnplug();
      // Loss queries read m_calData, so none may run after Dismiss.
      m_calData = null;
    }

    /// <summary>
    /// Returns dB; it returns 0 for External_NONE. Frequency is truncated to kHz, so 1.5e9 Hz
    /// becomes 1500000. The five terms are in mDb: for example, 3200 path loss plus 800 cable loss
    /// with the other terms at zero gives 4.0 dB.
    /// </summary>
    public double GetRxLoss(double frequency, ExternalSignalInput inputPath, bool mpaPaOn, bool fePreampOn, bool doSysAlignPreAmpCorr)
    {
      double totalLoss = 0;
      if (inputPath != ExternalSignalInput.External_NONE)
      {
        int frequencykHz = (int)(frequency / 1000);
        double mpaPreampFreqIndex = m_calData.GetRxFreqTargetIndex(frequencykHz);
        double mpaLossmDb = m_calData.GetRxPathLossmDb(mpaPreampFreqIndex, inputPath, mpaPaOn);

        double cableLossmDb = m_calData.GetCableLossmDb(frequencykHz);

        double sysAlignCorrmDb = 0.0;
        double mpaPreampOffAlignmDb = 0.0;
        // On MAKINEN hardware the preamp-off alignment is always added and the system alignment
        // only when mpaPaOn is set. On other hardware, only the caller's doSysAlignPreAmpCorr
        // decides whether the system alignment is added.
        if (m_RFIO8Control.GetRFIO8HwType() == RFIO8Control.Rfio8HwTypeEnum.RFIO8_MAKINEN)
        {
          mpaPreampOffAlignmDb = m_calData.GetMpaPreampOffAlignmDb(frequencykHz);

          if (mpaPaOn)
          {
            sysAlignCorrmDb = m_calData.GetRxSysAlignCorrmDb(frequencykHz, inputPath, fePreampOn);
          }
        }
        else
        {
          if (doSysAlignPreAmpCorr)
          {
            sysAlignCorrmDb = m_calData.GetRxSysAlignCorrmDb(frequencykHz, inputPath, fePreampOn);
          }
        }

        double tempCompmDb = 0.0;
        if (m_rxTempCompOn)
        {
          // Receive compensation uses the latest snapshot tick, not the tx baseline tick.
          double rxTempSlope = m_calData.GetRxTempSlope(frequencykHz, mpaPaOn);
          tempCompmDb = m_calData.GetRxTempCorrection(rxTempSlope, inputPath, m_TempSensorTick);
        }

        totalLoss = (mpaLossmDb + cableLossmDb + tempCompmDb + sysAlignCorrmDb + mpaPreampOffAlignmDb) / 1000.0;
      }
      return totalLoss;
    }

    public bool SysAlignPreAmpCorr(bool preampOn, int mechAtten, bool eAtenBypass)
    {
      return preampOn && (mechAtten == 0) && eAtenBypass;
    }

    /// <summary>
    /// Returns true only when the tick moved more than 6 from the baseline. With a baseline of 500,
    /// 507 counts as updated and 506 does not. force still rebaselines and notifies, but the result
    /// reflects only the size of the change. The ushort + 6 is computed as an int, so nothing
    /// wraps; with a baseline of 3 the lower test can never be true.
    /// </summary>
    public bool UpdateTxTemperature(bool force)
    {
      ushort currentTxTick = GetTempTickSnapShot(force);

      bool updated = (currentTxTick > (m_TxCurrentTempSensorTick + 6)) ||
                      (currentTxTick < (m_TxCurrentTempSensorTick - 6));

      if ( updated || force)
      {
        m_TxCurrentTempSensorTick = currentTxTick;
        if (m_CRFSCalibrator != null)
        {
          m_CRFSCalibrator.Rfio8DatbaseChangeCallback(null, null);
        }
      }
      return updated;
    }

    /// <summary>
    /// Refreshes the shared m_TempSensorTick that GetRxLoss reads, and only once the delay timer
    /// has run out.
    /// </summary>
    public void UpdateRxTemperature()
    {
      ushort currentRxTick = GetTempTickSnapShot(false);
    }

    public RFIO8CalData GetCalData()
    {
      return m_calData;
    }

    // foundBiasPort index starts at 0
    public int GetTxResultAndLossmdB(CRFSCalibrationResult result, CWSourceSegmentInfo requestedState, ref int foundBiasPort)
    {
      // Returns the system loss in mDb, truncated to an int: the golden port's loss plus cable and
      // delta loss. It fills ExternalTxAttenStep for all eight ports, may set
      // ExternalTxLowPowerPath, and reports the golden port through foundBiasPort.
      bool diagTrace = PhysicsTrace.TraceLevel >= SourceLevels.Warning;

      // The GPS output bypasses the switch balancing entirely and reports port 0.
      if (result.UseExternalGpsOut)
      {
        foundBiasPort = 0;
        return GetTxGpsOutResultAndLossmdB(result, requestedState);
      }

      int frequencykHz = (int)(result.Frequency / 1000);
      double txFreqIndex = m_calData.GetTxFreqTargetIndex(frequencykHz);

      // get the bias step
      int biasAttenStep = m_calData.GetNormalPowerBiasStep();
      // Only an amplitude below -50 considers a low-power bias step. PB2 can also raise the step
      // to cover large per-port corrections, and otherwise the low-power step is used only when
      // the biggest correction is at most 10.
      if (result.UserAmplitude < -50.0)
      {
        if (m_OptionPB2)
        {
          double biggestTxAmpCorrection = GetBiggestTxAmpCorrection(requestedState.ExternalTxOutOn, requestedState.ExternalTxAmpCorrection);
          if ( biggestTxAmpCorrection <= 8.0)
          {
            biasAttenStep = m_calData.GetLowPowerBiasStep();
            result.ExternalTxLowPowerPath = true;
          }
          else
          {
            result.ExternalTxLowPowerPath = true;
            int minAttenStep = biasAttenStep;
            double biggestAmpCorrectionDelta = GetBiggestDeltaTxAmpCorrection(requestedState.ExternalTxOutOn, requestedState.ExternalTxAmpCorrection, biggestTxAmpCorrection);
            if (biggestAmpCorrectionDelta > 8.0)
            {
              // Converts the correction spread beyond 8 into steps at four steps per dB. For
              // example, with a low-power step of 72 and a delta of 10: (72/4 - 2) * 4 = 64. The
              // result never drops below the normal step.
              biasAttenStep = (int)((((m_calData.GetLowPowerBiasStep() / 4.0) - (biggestAmpCorrectionDelta - 8.0)) * 4.0));
              if (biasAttenStep < minAttenStep)
              {
                biasAttenStep = minAttenStep;
              }
            }
            else
            {
              biasAttenStep = m_calData.GetLowPowerBiasStep();
            }
            // Port-0 attenuator loss at the chosen step, converted from mDb to dB, plus 1.
            double overrangingLoss = m_calData.GetTxAttenLossmDb(txFreqIndex, 0, biasAttenStep, ExternalSignalInput.External_NONE, true) * 0.001 + 1;
            double totalOverrangedFrequency = result.UserAmplitude + biggestTxAmpCorrection + overrangingLoss;
            // If amplitude plus biggest correction plus that loss reaches -10, the step is lowered
            // by four per dB over. For example, -55 + 12 + 35 = -8 is 2 dB over, so the step drops
            // by 8. If that would go below the normal step, the low-power path is dropped and the
            // check repeats with normal-path loss, clamping at the normal step.
            if ( totalOverrangedFrequency >= -10.0)
            {
              int overbiasStepDelta = (int)(( totalOverrangedFrequency - -10.0) * 4.0);
              int overrangedBiasStep = biasAttenStep - overbiasStepDelta;
              if ( overrangedBiasStep >= minAttenStep)
              {
                biasAttenStep = overrangedBiasStep;
              }
              else
              {
                result.ExternalTxLowPowerPath = false;
                overrangingLoss = m_calData.GetTxAttenLossmDb(txFreqIndex, 0, biasAttenStep, ExternalSignalInput.External_NONE, false) * 0.001 + 1;
                totalOverrangedFrequency = result.UserAmplitude + biggestTxAmpCorrection + overrangingLoss;
                if (totalOverrangedFrequency >= -10.0)
                {
                  overbiasStepDelta = (int)((totalOverrangedFrequency - -10.0) * 4.0);
                  overrangedBiasStep = biasAttenStep - overbiasStepDelta;
                  if (overrangedBiasStep >= minAttenStep)
                  {
                    biasAttenStep = overrangedBiasStep;
                  }
                  else
                  {
                    biasAttenStep = minAttenStep;
                  }
                }
              }
            }
          }
        }
        else if (GetBiggestTxAmpCorrection(requestedState.ExternalTxOutOn, requestedState.ExternalTxAmpCorrection) <= 10.0)
        {
          biasAttenStep = m_calData.GetLowPowerBiasStep();
          if (m_OptionPB1)
          {
            result.ExternalTxLowPowerPath = true;
          }
        }
      }

      double cableLossmDb = m_calData.GetCableLossmDb(frequencykHz);
      double deltaLossmDb = m_calData.GetTxDeltaLossmDb(frequencykHz);
      double sysLossmDb = cableLossmDb + deltaLossmDb;

      // Must run before GetTxComp, which reads m_tempCompmDb for every port.
      UpdateTempCompArray(result, frequencykHz, m_tempCompmDb, diagTrace);

      double biggestError = 0.0;
      int returnSysLossmDb = 0;
      returnSysLossmDb = GetTxComp(result, requestedState, biasAttenStep, sysLossmDb,
                                   txFreqIndex, diagTrace, ref foundBiasPort, ref biggestError);

      // If the worst port mismatch exceeds 200 mDb, up to three higher bias steps are tried,
      // stopping at the first under 200. For example, a base error of 350, then 420 at +1 and 180
      // at +2, keeps +2. If the base step was better than the last step tried, it is recomputed so
      // result holds its steps.
      if (biggestError > 200.0)
      {
        double similarBiggestError = 0.0;
        for (int plusOne = 1; plusOne < 4; ++plusOne)
        {
          returnSysLossmDb = GetTxComp(result, requestedState, biasAttenStep + plusOne, sysLossmDb,
                                   txFreqIndex, diagTrace, ref foundBiasPort, ref similarBiggestError);
          if (similarBiggestError < 200.0)
          {
            break;
          }
        }
        if (biggestError < similarBiggestError)
        {
          returnSysLossmDb = GetTxComp(result, requestedState, biasAttenStep, sysLossmDb,
                                     txFreqIndex, diagTrace, ref foundBiasPort, ref similarBiggestError);
        }
        biggestError = similarBiggestError;
      }

      // Runs after balancing, so disabled ports copy final steps from enabled neighbours.
      for (int i = 0; i < MAX_PORTS; ++i)
      {
        if (result.ExternalTxOutOn[i] == false)
        {
          result.ExternalTxAttenStep[i] = GetTxOffStep(i, result); // this makes the switch path happy
        }
      }
      return returnSysLossmDb;
    }

    /// <summary>
    /// Sum of output attenuator loss and cable loss in mDb, truncated toward zero.
    /// </summary>
    public int GetTxGpsOutResultAndLossmdB(CRFSCalibrationResult result, CWSourceSegmentInfo requestedState)
    {
      int frequencykHz = (int)(result.Frequency / 1000);
      double pmAttenLossmDb = m_calData.GetTxGpsOutAttenLossmDb(frequencykHz);
      double cableLossmDb = m_calData.GetCableLossmDb(frequencykHz);
      double sysLossmDb = pmAttenLossmDb + cableLossmDb;
      return (int)(sysLossmDb);
    }

    /// <summary>
    /// Largest correction among enabled ports; never below 0, and 0 for a null array.
    /// </summary>
    private static double GetBiggestTxAmpCorrection(bool[] externalTxOn, double[] externalTxAmpCorrection)
    {
      double biggestLoss = 0.0;
      if (externalTxAmpCorrection != null)
      {
        int length = externalTxAmpCorrection.Length;
        for (int i = 0; i < length; ++i)
        {
          if (GetFromArraySafely(externalTxOn, i, false) && externalTxAmpCorrection[i] > biggestLoss)
          {
            biggestLoss = externalTxAmpCorrection[i];
          }
        }
      }
      return biggestLoss;
    }

    /// <summary>
    /// Largest absolute distance from biggestLoss over enabled ports, or 0 if none are enabled.
    /// </summary>
    private static double GetBiggestDeltaTxAmpCorrection(bool[] externalTxOn, double[] externalTxAmpCorrection, double biggestLoss)
    {
      double biggestDelta = 0.0;
      if (externalTxAmpCorrection != null)
      {
        int length = externalTxAmpCorrection.Length;
        for (int i = 0; i < length; ++i)
        {
          if (GetFromArraySafely(externalTxOn, i, false))
          {
            double delta = SMath.Abs(biggestLoss - externalTxAmpCorrection[i]);
            if (delta > biggestDelta)
            {
              biggestDelta = delta;
            }
          }
        }
      }
      return biggestDelta;
    }

    private static bool GetFromArraySafely(bool[] valueArray, int index, bool defaultValue)
    {
      bool value = defaultValue;
      if (valueArray != null && index < valueArray.Length)
      {
        value = valueArray[index];
      }
      return value;
    }

    /// <summary>
    /// Reads the sensor when forced or when the delay has expired, then re-arms the 900 delay.
    /// Otherwise it returns the cached tick.
    /// </summary>
    private ushort GetTempTickSnapShot(bool force)
    {
      if (force || m_DelayTimer.DelayDone())
      {
        m_TempSensorTick = m_RFIO8PwrDetector.GetPort0TempSensorAdcTick();
        m_DelayTimer.SetDelay(900.0);
      }
      return m_TempSensorTick;
    }

    /// <summary>
    /// Per-port tx temperature corrections in mDb use the tx baseline tick; they are zero for
    /// disabled ports or when tx compensation is off.
    /// </summary>
    private void UpdateTempCompArray(CRFSCalibrationResult result, int frequencykHz, double[] tempCompmDb, bool diagTrace)
    {
      if (m_txTempCompOn)
      {
        double txTempSlope = m_calData.GetTxTempSlope(frequencykHz);
        for (int i = 0; i < MAX_PORTS; ++i)
        {
          if (result.ExternalTxOutOn[i])
          {
            double tempCorrection = m_calData.GetTxTempCorrection(txTempSlope, i, m_TxCurrentTempSensorTick);
            tempCompmDb[i] = tempCorrection;
            if (diagTrace)
            {
              PhysicsTrace.Trace(TraceEventType.Information, string.Format(" RFIO8 temp comp path {0}: {1}", i, tempCorrection));
            }
          }
          else
          {
            tempCompmDb[i] = 0.0;
          }
        }
      }
      else
      {
        for (int i = 0; i < MAX_PORTS; ++i)
        {
          tempCompmDb[i] = 0.0;
        }
      }
    }

    /// <summary>
    /// For each enabled port, loss is correction * 1000 + attenuator loss at the bias step +
    /// temperature term, and the largest is golden. Every other enabled port is stepped toward the
    /// golden loss. biggestError gets the worst remaining distance. The return value is golden loss
    /// plus sysLossmDb, truncated to an int.
    /// </summary>
    private int GetTxComp(CRFSCalibrationResult result, CWSourceSegmentInfo requestedState, 
                          int biasAttenStep, double sysLossmDb, double freqIndex, bool diagTrace, 
                          ref int foundBiasPort, ref double biggestError)
    {
      TraceEventType diagTraceType = TraceEventType.Warning;
      biggestError = 0.0;
      // The low-power loss table is used only when PB2 is set and the path flag was chosen.
      bool lowPowerPath = ((m_OptionPB2 == true) && (result.ExternalTxLowPowerPath == true));
      // Determine the port with the most (most positive) ampLossmDb
      double maxPortLossmdB = 0.0;
      int goldenPort = -1;
      for (int i = 0; i < MAX_PORTS; ++i)
      {
        // Every port starts at the bias step, so disabled ports have a value until GetTxOffStep
        // overwrites them.
        result.ExternalTxAttenStep[i] = biasAttenStep;
        if (result.ExternalTxOutOn[i])
        {
          double portAmpError = requestedState.GetExternalTxAmpCorrection(i) * 1000; // positive amp error here means more output power than requested
          double steppedAttenLossmDb = m_calData.GetTxAttenLossmDb(freqIndex, i, biasAttenStep, requestedState.ExternalInputHint, lowPowerPath);
          double portLossmdB = portAmpError + steppedAttenLossmDb + m_tempCompmDb[i];
          m_biasLoss[i] = portLossmdB;
          // The goldenPort < 0 test makes the first enabled port the candidate even when its loss
          // is negative, since maxPortLossmdB starts at 0.
          if ((goldenPort < 0) || (portLossmdB > maxPortLossmdB))
          {
            goldenPort = i;
            maxPortLossmdB = portLossmdB;
          }
        }
        else
        {
          m_biasLoss[i] = 0.0;
        }
      }
      
      // With no port enabled, port 0 is used; its m_biasLoss is 0, so the path loss equals
      // sysLossmDb.
      if (goldenPort < 0)
      {
        PhysicsTrace.Trace(TraceEventType.Warning, "RFIO8 all tx paths are off...");
        goldenPort = 0;
      }

      requestedState.GetExternalTxAmpCorrection(goldenPort);
      double goldenPortBiasLoss = m_biasLoss[goldenPort];
      double pathLossmDb = goldenPortBiasLoss + sysLossmDb;
      if (diagTrace)
      {
        PhysicsTrace.Trace(diagTraceType, string.Format("RFIO8 goldenpath: {0}, PathLossmdB: {1}", goldenPort, pathLossmDb));
      }

      // Using the max port as a guide calculate attenuator steps to balance the bias losses on the other ports.
      for (int i = 0; i < MAX_PORTS; ++i)
      {
        double minDelta = 0.0;
        if (result.ExternalTxOutOn[i])
        {
          if (i == goldenPort)
          {
            // we know this can be done, so don't bother searching
            result.ExternalTxAttenStep[goldenPort] = biasAttenStep;
          }
          else
          {
            double portRequestAmpLoss = requestedState.GetExternalTxAmpCorrection(i) * 1000;
            int minStep = biasAttenStep - 1; // to CRFS claim; -1 allows for loss gain tilt/deviation due to temperature
            minDelta = 999999;
            int errorHitcount = 0;
            // The search starts one step below the bias step. It stops after the second
            // non-improving step whose loss already exceeds the golden loss. For example, with
            // golden 30000 and losses of 29000, 29800, 30300 and 30600, the second step wins and
            // the search breaks at the fourth.
            for (int step = biasAttenStep - 1; step < 128; ++step)
            {
              double steppedAttenLossmDb = m_calData.GetTxAttenLossmDb(freqIndex, i, step, requestedState.ExternalInputHint, lowPowerPath);
              double acResultPortLossmdB = steppedAttenLossmDb + portRequestAmpLoss + m_tempCompmDb[i];
              double deltaLoss = ((goldenPortBiasLoss) - acResultPortLossmdB);
              double newDelta = SMath.Abs(deltaLoss);
              if (newDelta < minDelta)
              {
                minStep = step;
                minDelta = newDelta;
              }
              // logging shows that the steps scatter a little bit around the converged step below the max port,
              // so we can save some CPU by ignoring the shallow disequalibrium
              else
              {
                if (deltaLoss < 0.0)
                {
                  ++errorHitcount;
                  if (errorHitcount > 1)
                  {
                    break;
                  }
                }
              }
            }
            result.ExternalTxAttenStep[i] = minStep; 
          }
          // The golden port leaves minDelta at 0, so only the other ports can raise biggestError.
          if (minDelta > biggestError)
          {
            biggestError = minDelta;
          }
          if (diagTrace)
          {
            PhysicsTrace.Trace(diagTraceType, string.Format(" RFIO8 path {0}: step = {1}. delta {2}", i, result.ExternalTxAttenStep[i], minDelta));
          }
        }
      }
      foundBiasPort = goldenPort;
      return (int)(pathLossmDb);
    }

    /// <summary>
    /// Fallback order: first the pair port; then the cross pair and the port after it; then four
    /// ports of the other group in order; and finally the low-power step. For port 5, for example,
    /// the order is 4, then 6 and 7, then 0 to 3.
    /// </summary>
    private int GetTxOffStep(int port, CRFSCalibrationResult result)
    {
      int[] pairPort = { 1, 0, 3, 2, 5, 4, 7, 6 };
      int[] xPairPort = { 2, 2, 0, 0, 6, 6, 4, 4 };

      // use the paired connection for most cases
      int pair = pairPort[port];
      if (result.ExternalTxOutOn[pair])
      {
        return result.ExternalTxAttenStep[pair];
      }

      // if that didn't work, use the xpair, P1 -> P3;  P2 -> P4; P5 -> P7; P6 -> P8
      pair = xPairPort[port];
      if (result.ExternalTxOutOn[pair])
      {
        return result.ExternalTxAttenStep[pair];
      }

      pair = pair + 1;
      if (result.ExternalTxOutOn[pair])
      {
        return result.ExternalTxAttenStep[pair];
      }

      // and if that didn't work, use the same indexed port in the other group
      pair = port < 4 ? 4 : 0;
      if (result.ExternalTxOutOn[pair])
      {
        return result.ExternalTxAttenStep[pair];
      }

      pair = pair + 1;
      if (result.ExternalTxOutOn[pair])
      {
        return result.ExternalTxAttenStep[pair];
      }

      pair = pair + 1;
      if (result.ExternalTxOutOn[pair])
      {
        return result.ExternalTxAttenStep[pair];
      }

      pair = pair + 1;
      if (result.ExternalTxOutOn[pair])
      {
        return result.ExternalTxAttenStep[pair];
      }

      // and if that still didn't work ...
      return m_calData.GetLowPowerBiasStep();
    }

    //----------------------------------------------------------------------------

    void TxReport(StringBuilder builder, double userAmp, double startFreq, double stopFreq, double stepFreq, int portDeltaType)
    {
      // some set up for an RFIO8 switch box router
      CWSourceSegmentInfo cwSegmentInfo = new CWSourceSegmentInfo();
      // Enables all eight ports and runs the full tx computation at each frequency. Each row
      // prints the bias port, each port's loss difference from it in truncated mDb, and the eight
      // steps.
      CRFSCalibrationResult calResult = new CRFSCalibrationResult();
      cwSegmentInfo.UseExternalSwitchBox = true;
      cwSegmentInfo.ExternalTxOutOn = new bool[] { true, true, true, true, true, true, true, true };
      cwSegmentInfo.ExternalTxAmpCorrection = new double[MAX_PORTS];
      for (int i = 0; i < MAX_PORTS; ++i )
      {
        if (portDeltaType == 1)
        {
          cwSegmentInfo.ExternalTxAmpCorrection[i] = i * 0.5;
        }
        else
        {
          cwSegmentInfo.ExternalTxAmpCorrection[i] = 0.0;
        }
      }

      calResult.SetExternalSwitchDefault(cwSegmentInfo);
      // generate report using handshake buffer
      calResult.Frequency = 1e9;
      calResult.UserAmplitude = userAmp;

      builder.AppendLine("Frequency,bias port,Delta0,Delta1,Delta2,Delta3,Delta4,Delta5,Delta6,Delta7,step0,step1,step2,step3,step4,step5,step6,step7");
      // From 100e6 to 3.8e9 in 100e6 steps gives 38 rows; these sums are exact in double
      // precision.
      for (double freq = startFreq; freq <= stopFreq; freq += stepFreq)
      {
        calResult.Frequency = freq;
        int foundBiasPort = 0;
        GetTxResultAndLossmdB(calResult, cwSegmentInfo, ref foundBiasPort);
        int freqkHz = (int)(calResult.Frequency / 1000);
        double txFreqIndex = m_calData.GetTxFreqTargetIndex(freqkHz);

        double portAmpError = cwSegmentInfo.GetExternalTxAmpCorrection(foundBiasPort) * 1000; // positive amp error here means more output power than requested
        // These deltas leave out temperature compensation and always read the normal-power table.
        double steppedAttenLossmDb = m_calData.GetTxAttenLossmDb(txFreqIndex, foundBiasPort, calResult.ExternalTxAttenStep[foundBiasPort], ExternalSignalInput.External_NONE, false);
        double portLossmdB = portAmpError + steppedAttenLossmDb;

        builder.AppendFormat("{0}, {1}, ", freq, foundBiasPort);
        for (int port = 0; port < MAX_PORTS; ++port)
        {
          int deltaLoss = 0;
          if ( port != foundBiasPort)
          {
            double portAmpErrorX = cwSegmentInfo.GetExternalTxAmpCorrection(port) * 1000; // positive amp error here means more output power than requested
            double steppedAttenLossmDbX = m_calData.GetTxAttenLossmDb(txFreqIndex, port, calResult.ExternalTxAttenStep[port], ExternalSignalInput.External_NONE, false);
            double portLossmdBX = portAmpErrorX + steppedAttenLossmDbX;
            deltaLoss = (int)(portLossmdB - portLossmdBX);
          }
          builder.AppendFormat("{0}, ", deltaLoss);
        }
        for (int step = 0; step < 8; ++step)
        {
          builder.AppendFormat("{0}, ", calResult.ExternalTxAttenStep[step]);
        }
        builder.AppendLine("");
      }
    }

    /// <summary>
    /// For each frequency, prints each port's raw attenuator loss in mDb at one fixed step from the
    /// normal-power table.
    /// </summary>
    void TxReportStep(StringBuilder builder, int step, double startFreq, double stopFreq, double stepFreq)
    {
      for ( double freq = startFreq; freq <= stopFreq; freq += stepFreq)
      {
        builder.AppendFormat( "{0}, ", freq);
        int freqkHz = (int)(freq / 1000);
        double txFreqIndex = m_calData.GetTxFreqTargetIndex(freqkHz);
        for (int port = 0; port < MAX_PORTS; ++port)
        {
          double attenLossmDb = m_calData.GetTxAttenLossmDb(txFreqIndex, port, step, ExternalSignalInput.External_NONE, false);
          builder.AppendFormat( "{0}, ", attenLossmDb);
        }
        builder.AppendLine("");
      }
    }
  }
}
