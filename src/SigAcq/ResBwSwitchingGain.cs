using System;
using System.Collections;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.DSPSignal;
using HADS;
using HADS.AifSignalRouteEnums;

namespace HADS.SigAcq
{
  //  Gain compensation algorithm for non-nominal resolution bandwidths.
  //  This class has all the common methods and data.
  public class ResBwSwitchingGain : SnapshotAlignment
  {
    private SacqBucketGenerator m_BucketGenerator;
    private SAAifSignalRoute m_AifSignalRoute;
    private AlignmentSequenceGenerator m_SequenceGenerator;
    private GainCompensator m_GainCompensator;
    private TriggerOutManager m_TriggerOutManager;
    ToronadoAnalogDemodControl m_ToronadoAnalogDemodControl;
    /// <summary>
    /// Cached gains older than this 600 s (ten minutes) are treated as expired and measured again.
    /// </summary>
    private readonly TimeSpan sm_AlignInterval = new TimeSpan(0, 0,
      600);
    private Hashtable m_SavedGains;
    private double m_DroopCorrectionSlope;
    private double m_DroopCorrectionOffset;
    private int[] m_index;
    private double[] m_value;
    /// <summary>
    /// Number of samples averaged per acquisition; the mean and the deviation both use exactly this
    /// many points from the buffer offset.
    /// </summary>
    private const int sm_AcqCount = 19;
    /// <summary>
    /// A measurement is accepted only when the sample standard deviation is at or below this value.
    /// </summary>
    private const double sm_DeviationTolerance = 0.1;
    /// <summary>
    /// Seconds added to the settling time each time an acquisition is too noisy.
    /// </summary>
    private const double sm_SettlingTimeIncrease = 0.001;
    /// <summary>
    /// After this many noisy retries the measurement is marked failed; the loop can therefore run
    /// at most eleven acquisitions.
    /// </summary>
    private const int sm_MaxLoopCount = 10;

    /// <summary>
    /// Cal file use to store results
    /// </summary>
    public string CalFileName;
    /// <summary>
    /// Begining index in cal file to store sweep gain
    /// </summary>
    public int CalFileIndex;
    /// <summary>
    /// Begining index in cal file to store slope
    /// </summary>
    public int CalFileSlopeIndex;
    /// <summary>
    /// Begining index in cal file to store offset
    /// </summary>
    public int CalFileOffsetIndex;

    /// <summary>
    /// When set, only start segments measure; other segments return the cached delta (plus the
    /// current reference path gain delta) so a sweep is not interrupted mid-way.
    /// </summary>
    protected bool nedFirSegCheck;

    // Initializes a new instance of the bandwidth switching gain compensation class.
    public ResBwSwitchingGain()
    {
      // Slope 0 and offset 0 are the defaults used when the cal file gives no droop correction.
      m_DroopCorrectionSlope = 0.0;
      m_DroopCorrectionOffset = 0.0;
      nedFirSegCheck = false;
      m_SavedGains = new Hashtable();
      m_index = new int[1];
      m_value = new double[1];
    }

    public override void Bind(HardwareManager hwMgr)
    {
      base.Bind(hwMgr);

      m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute")
        as SAAifSignalRoute;
      m_BucketGenerator = hwMgr.GetHardware("SacqBucketGenerator")
        as SacqBucketGenerator;
      m_SequenceGenerator = hwMgr.GetHardware("SequenceGenerator")
        as AlignmentSequenceGenerator;
      m_GainCompensator = hwMgr.GetHardware("GainCompensator")
        as GainCompensator;
      m_TriggerOutManager = hwMgr.GetHardware("TriggerOutManager")
        as TriggerOutManager;
      m_ToronadoAnalogDemodControl = hwMgr.GetHardware("ToronadoAnalogDemodControl")
        as ToronadoAnalogDemodControl;
    }
    public override void Init()
    {
      // Both indices must be positive, so an index of zero means the droop correction is not read
      // from the file.
      if ((CalFileName != null) && (CalFileSlopeIndex > 0) &&
          (CalFileOffsetIndex > 0))
      {
        m_DroopCorrectionSlope = GetCalFileDatum(CalFileSlopeIndex);
        m_DroopCorrectionOffset = GetCalFileDatum(CalFileOffsetIndex);
      }
    }

    public virtual void Clear()
    {
      m_SavedGains.Clear();
    }

    // Determines the gain error switching from the nominal resolution bandwidth
    // to the current resolution bandwidth.  The gain delta is returned.
    public virtual double getGainError(
      Agilent.Physics.AbortHandler abortHandler)
    {
      // The internal sweep is disabled during the measurement unless the caller says otherwise.
      return getGainError(abortHandler, false);
    }

    // Determines the gain error switching from the nominal resolution bandwidth
    // to the current resolution bandwidth.  The gain delta is returned.
    public virtual double getGainError(
      Agilent.Physics.AbortHandler abortHandler,
      bool intSweepOnDuringAlignment)
    {
      // Setup local references to shorten the code
      SacqBucketConfig currentConfig = m_BucketGenerator.CurrentConfig as SacqBucketConfig;
      SacqBucketResult currentResult = m_BucketGenerator.CurrentResult as
        SacqBucketResult;

      Agilent.Physics.ADCDitherMode refAifDitherMode = m_AifSignalRoute.AifDitherMode;
      AifSignalRouteEnums.AifSignalRouteSelectEnum
        refAifSignalRoute = m_AifSignalRoute.AifSignalRoute;
      // Already in the reference bandwidth, dither and route, so there is no switching gain to
      // measure and only the reference path delta applies.
      if ((currentConfig.IfBw == m_AifSignalRoute.ReferenceIFBWInHz) &&
          (refAifDitherMode == Agilent.Physics.ADCDitherMode.AdcDitherEnabled)
          && (refAifSignalRoute == AifSignalRouteEnums.AifSignalRouteSelectEnum.
          NarrowBandSwept3))
      {
        return m_GainCompensator.GetCurrentAifRefPathGainDelta();
      }

      // Use the current IF Bandwidth, Gain, Dither, and Bandwidth Type as the key
      HashtableKey key = new HashtableKey(currentConfig.IfBw,
        refAifSignalRoute, refAifDitherMode);

      // Retrieve the stored gain and time for the key
      // If a previous gain is available but it's too old,
      // remember the old value, 
      BandwidthInfo bwInfo = m_SavedGains[key] as BandwidthInfo;
      // Create new if not already stored in the table 
      // New entries will be quickly updated
      if (bwInfo == null)
      {
        // A fresh entry is created expired, so it is measured at once below.
        bwInfo = new BandwidthInfo(sm_AlignInterval);
      }

      // Non-start segments never measure; a brand-new entry here returns its default delta. The
      // current reference path gain delta is added as on every other path.
      if (nedFirSegCheck && (!currentConfig.StartSegment))
      {

        return bwInfo.Delta + m_GainCompensator.GetCurrentAifRefPathGainDelta(); //returning the saved value.
      }

      // Every setting changed from here on is saved first and restored in finally, even when the
      // measurement throws.
      if (bwInfo.Expired)
      {
        //
        // Resbw compensation will be performed if bwInfo has expired
        //
        StepGainSelectEnum refStepGain = StepGainSelectEnum.StepGainDisabled;
        IFInputRouteSelectEnum
          refIFInputRoute = IFInputRouteSelectEnum.UserInput;
        IFCalSignalLevelSelectEnum
          refIFCalSignalLevel = IFCalSignalLevelSelectEnum.IFCalSignalHigh;
        AlignmentSequenceGenerator.AlignmentSequenceTypes
          refAlignmentSequenceType =
            AlignmentSequenceGenerator.AlignmentSequenceTypes.CW22pt5MHzSignal;
        bool refEnableAlignmentSequence = false;
        double refRBWSettlingTime = 0.0;
        TriggerOutConfig t1Cfg = new TriggerOutConfig();
        TriggerOutConfig t2Cfg = new TriggerOutConfig();
        Agilent.Physics.TriggerOutType refTrigger1OutSetting = default(Agilent.Physics.TriggerOutType);
        Agilent.Physics.TriggerOutType refTrigger2OutSetting = default(Agilent.Physics.TriggerOutType);
        try
        {
          Boolean success = true;

          if (!intSweepOnDuringAlignment)
          {
            // Paired with the re-enable in finally under the same condition.
            ml_IntSwpEnable.Set(0); // Disable the int sweep
          }

          // Save trigger configurations
          t1Cfg.copyFrom(m_TriggerOutManager.CurrentTrigger1OutConfig);
          t2Cfg.copyFrom(m_TriggerOutManager.CurrentTrigger2OutConfig);

          refTrigger1OutSetting = t1Cfg.TriggerOutSetting;
          refTrigger2OutSetting = t2Cfg.TriggerOutSetting;

          // Update trigger outs
          t1Cfg.TriggerOutSetting = Agilent.Physics.TriggerOutType.TriggerOutOff;
          t2Cfg.TriggerOutSetting = Agilent.Physics.TriggerOutType.TriggerOutOff;

          m_TriggerOutManager.SetupTrigger1Out(t1Cfg);
          m_TriggerOutManager.SetupTrigger2Out(t2Cfg);

          // Save current settings to restore later
          refStepGain = m_AifSignalRoute.StepGain;
          refIFInputRoute = m_AifSignalRoute.IFInputRoute;
          refIFCalSignalLevel = m_AifSignalRoute.IFCalSignalLevel;
          refAlignmentSequenceType = m_SequenceGenerator.AlignmentSequence;
          refEnableAlignmentSequence = m_SequenceGenerator.EnableAlignmentSequence;
          refRBWSettlingTime = HadsHardwareSettling.Instance.RBWSettlingTimeSec;

          // Save more states if needed
          saveCurrentState();

          // Prepare for the 22.5 MHz acquisition
          m_AifSignalRoute.AifDitherMode = Agilent.Physics.ADCDitherMode.AdcDitherEnabled; // Enabled
          m_AifSignalRoute.AifSignalRoute =
            AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept3;
          m_AifSignalRoute.StepGain = AifSignalRouteEnums.StepGainSelectEnum.StepGainDisabled;

          // Something need to be done for enable cal signal.
          EnableCalibaratorForFastAlingment();

          // Save the current configuration but make a few adjustments
          // for the bandwidth switched gain acquisition
          SacqBucketConfig srcConfig = new SacqBucketConfig();
          srcConfig.AcquisitionPoints = sm_AcqCount;
          srcConfig.BucketLengthCount = 2;
          srcConfig.PostSweepCapture = 0;
          srcConfig.CompLagDelay = 0;
          srcConfig.CompLeadDelay = 1276;
          srcConfig.DetectionMode = Agilent.Physics.DetectorMode.OffSample;
          srcConfig.DiscardBuckets = 1;
          srcConfig.IfBw = m_AifSignalRoute.ReferenceIFBWInHz;
          srcConfig.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
          srcConfig.IfWideMax = false;
          srcConfig.Interpolating = false;
          srcConfig.SegSweeptime = 1.5e-6;
          srcConfig.SweepLength = 97;
          srcConfig.VideoBandwidths[0] = ToronadoDigitalIf.ReferenceIFBWInHz;
          srcConfig.VideoBandwidths[1] = 0.0;
          srcConfig.VideoBandwidths[2] = 0.0;
          srcConfig.VideoDecimation = 1;
          srcConfig.VideoDecimationMode = Agilent.Physics.AutoManual.AutoMode;
          srcConfig.UseCorrections = false;
          srcConfig.TriggerDelaySec = 0.0;
          srcConfig.TriggerConfig.TriggerType = Agilent.Physics.TriggerSource.FreeRun;
          srcConfig.TriggerConfig.UseSettled = true;
          srcConfig.TriggerConfig.AutoTrigger = 0;
          srcConfig.AnalogOutType = currentConfig.AnalogOutType;
          srcConfig.AnalogOutZeroSpanState = currentConfig.AnalogOutZeroSpanState;
          srcConfig.FeGain = m_GainCompensator.CurrentDitherLevelFractionInDB;

          // Hook for subclasses to change the alignment acquisition before it is configured.
          AdjustSettingInAcq(srcConfig);

          SacqBucketResult srcResult = new SacqBucketResult();
          srcResult.Signal = new BucketSignal(srcConfig.AcquisitionPoints, m_SegmentedMemoryPool);

          double mean = 0, stddev = 0;
          double refSettlingTime = ToronadoDigitalIf.ReferenceIFBWSettlingInSecs;
          int loopCount = 0;
          success &= m_BucketGenerator.EarlyConfigure(srcConfig, srcResult);

          // Each pass retries with 1 ms more settling until the samples settle or the retry limit
          // is reached.
          do
          {
            success &= m_BucketGenerator.LateConfigure(abortHandler);

            HadsHardwareSettling.Instance.RBWSettlingTimeSec = refSettlingTime;

            success &= (m_BucketGenerator.SetupTrigger(abortHandler)
              == SacqReturnCODE.sacqReturnOK);

            success &= (m_BucketGenerator.ArmTrigger(abortHandler) ==
              SacqReturnCODE.sacqReturnOK);

            success &= (m_BucketGenerator.VerifyTrigger(abortHandler) ==
              SacqReturnCODE.sacqReturnOK);

            success &= m_BucketGenerator.AutoRetrieval(abortHandler);

            success &= m_BucketGenerator.DoneWithHw();

            // Convert to Magn/Volts
            success &= m_BucketGenerator.FinalPostProcess();

            // Average everything
            double[] signal = (double[])srcResult.Signal.Data.Buffer;
            int offset = srcResult.Signal.Data.Offset;
            double sum = 0;
            for (int i = 0; i < sm_AcqCount; ++i)
            {
              sum += signal[offset + i];
            }
            sum /= sm_AcqCount;
            mean = sum;

            // Find standard deviation
            stddev = FindStandardDeviation(mean, srcResult.Signal, sm_AcqCount);

            if (stddev > sm_DeviationTolerance)
            {
              refSettlingTime += sm_SettlingTimeIncrease;
              // Zeroed so a failed run never leaves a partial mean behind.
              mean = 0.0;

              ++loopCount;

              if (loopCount > sm_MaxLoopCount)
              {
                success = false;
              }
            }

          } while ((stddev > sm_DeviationTolerance) && success);

          // Perform a second acquisition at the current bandwidth
          m_AifSignalRoute.AifDitherMode = refAifDitherMode;
          m_AifSignalRoute.AifSignalRoute = refAifSignalRoute;

          // Restore the original Acquisition parameters
          srcConfig.IfBw = currentConfig.IfBw;
          srcConfig.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
          srcConfig.IfWideMax = currentConfig.IfWideMax;
          srcConfig.CompLeadDelay = currentConfig.CompLeadDelay;
          srcConfig.VideoBandwidths[0] = currentConfig.VideoBandwidth;
          srcConfig.VideoBandwidths[1] = 0.0;
          srcConfig.VideoBandwidths[2] = 0.0;

          // FE gain doesn't change between bandwidth groups.
          srcConfig.FeGain = m_GainCompensator.CurrentDitherLevelFractionInDB;

          // Calculate 4 bucket settling time
          double refAcqSettlingTime = (1.28060 / srcConfig.IfBw +
            1.0 / (Math.PI * srcConfig.VideoBandwidth))
            * ToronadoDigitalIf.SampleClockRate;
          if (refAcqSettlingTime < 0)
          {
            refAcqSettlingTime = 0;
          }
          if (refAcqSettlingTime > int.MaxValue)
          {
            refAcqSettlingTime = int.MaxValue;
          }

          // Two bucket lengths are subtracted from the settling count, and the lead delay is never
          // allowed below 3.
          int compLead = (int)refAcqSettlingTime - 2 * (int)srcConfig.BucketLengthCount;
          if (compLead < 3)
          {
            compLead = 3;
          }
          srcConfig.CompLeadDelay = compLead;

          double bwMean = 0.0;
          loopCount = 0;

          // Start from the larger of the caller's settling time and the reference settling time.
          refSettlingTime = Math.Max(refRBWSettlingTime,
            ToronadoDigitalIf.ReferenceIFBWSettlingInSecs);

          success &= m_BucketGenerator.EarlyConfigure(srcConfig, srcResult);

          do
          {
            success &= m_BucketGenerator.LateConfigure(abortHandler);

            HadsHardwareSettling.Instance.RBWSettlingTimeSec = refSettlingTime;

            success &= (m_BucketGenerator.SetupTrigger(abortHandler) ==
              SacqReturnCODE.sacqReturnOK);
            success &= (m_BucketGenerator.ArmTrigger(abortHandler) ==
              SacqReturnCODE.sacqReturnOK);
            success &= (m_BucketGenerator.VerifyTrigger(abortHandler) ==
              SacqReturnCODE.sacqReturnOK);

            success &= m_BucketGenerator.AutoRetrieval(abortHandler);

            success &= m_BucketGenerator.DoneWithHw();

            // Convert to Magn/Volts
            success &= m_BucketGenerator.FinalPostProcess();

            // Average everything
            double[] signal = (double[])srcResult.Signal.Data.Buffer;
            int offset = srcResult.Signal.Data.Offset;
            double sum = 0;
            for (int i = 0; i < sm_AcqCount; ++i)
            {
              sum += signal[offset + i];
            }
            sum /= sm_AcqCount;
            bwMean = sum;

            // Find standard deviation
            stddev = FindStandardDeviation(bwMean, srcResult.Signal, sm_AcqCount);

            if (stddev > sm_DeviationTolerance)
            {
              refSettlingTime += sm_SettlingTimeIncrease;
              bwMean = 0.0;

              ++loopCount;

              if (loopCount > sm_MaxLoopCount)
              {
                success = false;
              }
            }

          } while ((stddev > sm_DeviationTolerance) && success);

          if (!success)
          {
            // Any failed step or too many retries ends in the catch below, which stores a zero
            // delta.
            throw new Exception();
          }

          // Gain delta between current and reference bandwidth, in the units produced by
          // FinalPostProcess.
          bwInfo.Delta = bwMean - mean;

          // Adjustment for 500 Hz (+0.170dB relative to nominal) resbw in Flexible
          // or any Chui products based on the calibration file
          string currProdFamily = PathModelOptions.Instance.ProductFamily;
          // Families other than CXA and CXA_m get a linear droop correction for bandwidths of 1
          // kHz or less; for example 500 Hz with slope s and offset o adds 500*s + o.
          if ((currProdFamily.CompareTo("CXA") != 0) && (currProdFamily.CompareTo("CXA_m") != 0))
          {
            if (currentConfig.IfBw <= 1000.0)
            {
              // The droop bandwidth is the current bandwidth
              bwInfo.Delta = bwInfo.Delta + (currentConfig.IfBw *
                m_DroopCorrectionSlope) + m_DroopCorrectionOffset;
            }
          }
          else if (currProdFamily.CompareTo("CXA_m") == 0)   // M-Series cal with graph
          {
            //
            // In 3.16 revB, the CXA micro will have nominal ResBw ranging from 1 int RBW to 20KHz int RBW
            // While the Gain Ref Path driftiness compensation is done on a combined bandwidth group basis, we will handle
            // switching for the back ResBw resolutions (1Hz AIf BW up to 30KHz) only. This is because the above resolutions
            // all fall in the 1Hz Bandwidth group. And for those large ResBw, the sweep switching interpolation algorithm
            // in action when they are swept.
            //
            if ((currentConfig.IfBw > 0.0) && (currentConfig.IfBw <= 30e+3))
            {
              // For CXA_m, bandwidths up to 30 kHz get no switching correction.
              bwInfo.Delta = 0.0;
            }
          }
          m_SavedGains[key] = bwInfo;
          // The time is stamped only after a successful measurement, so the entry is valid for the
          // next ten minutes.
          bwInfo.StampTime();

          SetCalFileDatum(bwInfo.Delta);
        }
        catch (Exception e)
        {
          // On failure a zero delta is cached with its time reset, so the next call measures
          // again, and the exception is passed to the caller.
          bwInfo.Delta = 0.0;
          m_SavedGains[key] = bwInfo;
          bwInfo.ResetTime();
          throw e;
        }
        finally
        {
          // Restore current states
          HadsHardwareSettling.Instance.RBWSettlingTimeSec = refRBWSettlingTime;
          m_AifSignalRoute.StepGain = refStepGain;
          m_AifSignalRoute.IFInputRoute = refIFInputRoute;
          m_AifSignalRoute.IFCalSignalLevel = refIFCalSignalLevel;
          m_SequenceGenerator.AlignmentSequence = refAlignmentSequenceType;
          m_SequenceGenerator.EnableAlignmentSequence = refEnableAlignmentSequence;
          RecallCurrentState();

          // Update the hardware if needed to restore original states
          currentConfig.IsFirstAcquisition = true;
          currentConfig.TriggerDelaySec = currentConfig.UserTriggerDelay;

          m_BucketGenerator.EarlyConfigure(currentConfig, currentResult);
          m_BucketGenerator.LateConfigure(abortHandler);

          if (!intSweepOnDuringAlignment)
          {
            ml_IntSwpEnable.Set(1); // Enable the int sweep
          }

          // Restore trigger outs
          t1Cfg.TriggerOutSetting = refTrigger1OutSetting;
          t2Cfg.TriggerOutSetting = refTrigger2OutSetting;

          m_TriggerOutManager.SetupTrigger1Out(t1Cfg);
          m_TriggerOutManager.SetupTrigger2Out(t2Cfg);
          // enable the demod sync.

          if ((m_ToronadoAnalogDemodControl != null) && (m_ToronadoAnalogDemodControl.GetDemodStatus() == true))
          {
            m_ToronadoAnalogDemodControl.ADemodSync = true;
          }
        }
      }
      // The result always adds the current reference path gain delta, for both measured and cached
      // values.
      return bwInfo.Delta + m_GainCompensator.GetCurrentAifRefPathGainDelta();
    }

    public virtual void EnableCalibaratorForFastAlingment()
    {
      // The 22.5 MHz CW calibration signal is routed in to keep unwanted harmonics out of the RBW
      // and detection chain; dither alone did not remove them.
      m_AifSignalRoute.IFInputRoute = AifSignalRouteEnums.IFInputRouteSelectEnum.
        IF22pt5MHzCWCal; //Hads 3.18 C cal improvement
      //
      //The above change is to eliminate unwanted harmonics from reaching the RBW and the detection sub-chain
      //enabling dither with the calibration signal was not effective in reducing the potential harmomics.
      //
      m_AifSignalRoute.IFCalSignalLevel =
        AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalHigh;

    }

    public virtual void saveCurrentState()
    {
    }

    public virtual void RecallCurrentState()
    {
    }

    public virtual void AdjustSettingInAcq(SacqBucketConfig alignConfig)
    {
    }

    /// <summary>
    /// Population standard deviation (divided by count, not count minus one) of count samples
    /// starting at the buffer offset; count must be positive.
    /// </summary>
    public double FindStandardDeviation(double average, BucketSignal srcData,
                                        int count)
    {
      double stddev = 0.0;
      double[] srcTrace = (double[])srcData.Data.Buffer;
      int srcOffset = srcData.Data.Offset;
      for (int i = 0; i < count; ++i)
      {
        stddev += ((srcTrace[srcOffset + i] - average) *
          (srcTrace[srcOffset + i] - average));
      }
      stddev /= count;
      stddev = Math.Sqrt(stddev);
      return stddev;
    }

    public void SetCalFileDatum(double datum)
    {
      if (CalFileName != null)
      {
        BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(CalFileName)
          as BasicCalFile;
        // Always writes at CalFileIndex, whatever bandwidth was measured.
        calFile.SetValue(CalFileIndex, datum, true);
      }
    }

    public double GetCalFileDatum(int index)
    {
      double retVal = 0.0;

      if (CalFileName != null)
      {
        BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile(CalFileName)
          as BasicCalFile;
        try
        {
          // ArrayIndex out of range can be thrown here, so handled
          retVal = calFile[index];
        }
        catch (Exception)
        {
        }
      }
      return retVal;
    }

    // Hashtable key used to remember the gain error per IF Bandwidth
    public class HashtableKey
    {
      private short m_ResBwIndex;
      private short m_GainPathIndex;
      private short m_Dither;

      // Initializes a new instance of key used indirectly remember the gain error per
      // nondefault RBW.
      public HashtableKey(double resBw, AifSignalRouteEnums.AifSignalRouteSelectEnum route,
                          Agilent.Physics.ADCDitherMode dither)
      {
        // RBW varies by (db/d10),
        m_ResBwIndex = (short)(10.0 * Math.Log((resBw), 1.1) + 0.5);

        m_GainPathIndex = (short)(route);
        m_Dither = (short)dither;
      }

      // Returns the hash code for a key used indirectly remember the gain error per
      // nondefault RBW.
      public override int GetHashCode()
      {
        // The RBW index goes in the high 16 bits; route and dither may overlap in the low bits,
        // which only adds collisions that Equals resolves.
        return ((ushort)m_ResBwIndex << 16) | ((ushort)m_GainPathIndex << 2) | (ushort)m_Dither;
      }

      // Determines if the supplied key is the same and the existing key.
      public override bool Equals(object arg)
      {
        // Only HashtableKey instances may be compared; any other type throws.
        HashtableKey key = (HashtableKey)arg;

        return (m_ResBwIndex == key.m_ResBwIndex) &&
               (m_GainPathIndex == key.m_GainPathIndex) &&
               (m_Dither == key.m_Dither);
      }
    } // end class HashtableKey
  }
}
