namespace HADS
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Text;

  using Agilent.Physics;
  using Agilent.Physics.Logging;

  // base class holds and sets data acq segment parameters

  public abstract class LODataAcqSegment : ICloneable
  {
    public abstract double RefFreq {
      get;
    }

    public bool HWBandCrossing;
    public bool HwAccListSweep;

    public const uint StepRateCountInit = 1;

    //
    // ------ members ------
    //

    protected const double TwoRaisedTo32 = 4294967296.0;
    protected const double TwoRaisedTo24 = 16777216.0;

    protected LOFreqInfo m_DataAcqStart;
    protected LOFreqInfo m_DataAcqStop;
    protected bool StayOutOfStepped;
    protected double m_DataAcqSweepTime;
    protected LOFreqInfo m_Start;
    protected LOFreqInfo m_Stop;
    protected double m_SweepTime;
    protected double m_SweepRate;
    protected int m_LOBandIndex;
    protected int m_LOBand;
    protected int m_VCOBand;
    protected int m_RFBand;
    protected int m_LOMultiplier;
    protected int m_LOMultiplierHarmonic;
    protected MixingType m_PosNegMixing;
    protected int m_firstLOMultiplier;
    protected int m_secondLOMultiplier;
    protected int m_vDubbyaMultiplier;
    protected StepResolutionStatus m_StepResolutionStatus;
    protected LOSweepMode m_SweepMode;
    protected ResolutionStatus m_ResolutionStatus;
    protected StepRateStatus m_StepRateStatus;
    protected bool m_ExtendLOReady;
    protected double m_GateBackupNFStep;
    protected int m_SkipIntSwpCount;

    //
    // ------ actual sweep items ------
    //
    protected double m_NFStep = 0;
    protected decimal m_NFIncrement = 0;

    // This may not be the same as the increment written to SA-Physics if the former
    // has more significant bits than the NFLO can specify.
    protected decimal m_ActualNFIncrement = 0;

    // A nonzero value indicates the quantized increment lost significant bits.
    protected ulong m_IncrementError = 0;
    
    protected int m_NBuckets;
    protected int m_RefSelect;
    protected uint m_StepRateCount;
    protected bool m_LOReadyEnable;
    protected bool m_ApplyDelayCompensation;
    protected double m_LoadTimer;
    protected int m_LoopControlBandwidth;
    protected uint m_SweepDelay;
    protected uint m_PostSweepDelay;

    protected Sync m_Sync;
    protected SegmentType m_SegmentType;
    protected ConfigureRefSelect m_ConfigureRefSelect;
    protected LOSegmentErrorMode m_LOSegmentErrorMode;
    protected uint m_NFreqStepsPerBucket;
    protected ConfigureLOBand m_ConfigureLOBand;
    protected PLLMode m_PLLMode;
    protected double m_ActualSweepTime;
    protected double m_ActualDataAcqTime;
    protected double m_PreSweepTime;
    protected double m_PostSweepTime;
    protected double m_ExtendSweepTime;
    protected bool m_FastLockEnable;
    protected bool m_DitherResetEnable;
    protected Agilent.Physics.LOMode m_LOMode;

    protected double m_ResBw;
    protected double m_MaximumSweepRate;
    protected int m_StepStrobeCount;

    // Time between strobeless sweeps.
    protected double m_GatedBackupTime;

    // Total time actual UI set to.
    protected double m_GateLengthUISecs;

    // Total time DataAcqSweepTime is rounded to.  m_GateLengthUISecs / m_GateLengthQuantizedSecs
    // is the number of buckets at the display UI points.
    protected double m_GateLengthQuantizedSecs;

    // Appears last to make merge easier.
    protected Agilent.Physics.GateMethod m_GateMethod;
    protected Agilent.Physics.GateType m_GateType;

    // Needed for display memory width calculation.
    protected bool m_TGState = false;
    protected bool m_RFPreselStepMode = false;

    // Hz
    protected double m_TGStart;
    protected double m_TGStop;
    protected double m_TGSweepTime;

    public LODataAcqSegment()
    {
    }

    
    protected LODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, int vcoHarmonic, Agilent.Physics.LOMode loMode)
    {
      // initialize the LO band index
      m_LOBandIndex = 0;

      NFreqStepsPerBucket = 4;
      ConfigureRefSelect = HADS.ConfigureRefSelect.Auto;
      LoadTimer = 50e-06;
      Sync = HADS.Sync.IntSweep;
      LOReadyEnable = true;
      LOSegmentErrorMode = HADS.LOSegmentErrorMode.LockError | HADS.LOSegmentErrorMode.UnlockTimer;
      ConfigureLOBand = HADS.ConfigureLOBand.Manual;
      ApplyDelayCompensation = true;
      ExtendLOReady = false;
      SegmentType = HADS.SegmentType.DataAcq;
      m_PostSweepDelay = 0;

      LOHarmonic = loHarmonic;
      VCOHarmonic = vcoHarmonic;
      IFFreq = ifFreq;
      m_StepStrobeCount = 0;

      SkipIntSwpCount = 0;
      HwAccListSweep = false;
      m_LOMode = loMode;

      PostSweepTime = 0;
      m_NBuckets = nBuckets;

      m_TGState = false;
      m_RFPreselStepMode = false;
      m_swPreselectedSegment = false;
    }

    protected bool m_swPreselectedSegment;

    /// <summary>
    /// This property controls use of the new Preselector software engine vs the older firmware based methods.  This just
    /// sets a value, the segments using it are responsible for behavior based on the value to minimize effort at this level.
    /// </summary>
    public bool SwPreselectedSegment
    {
      get { return m_swPreselectedSegment; }
      set { m_swPreselectedSegment = value; }
    }

    // Harmonic multiplier of sweep dwell frequency (Start/Stop) vs sweep generator dwell frequency (Start/StopLOFreq).
    // For banded sweeps, it is the same as FSimParameters.LOMultiplier - Plus/Minus mixing flag > 0.
    // For preselector center sweeps, it is the opposite - Plus/Minus mixing flag <= 0.
    public int LOMultiplier
    {
      get
      {
        return m_LOMultiplier;
      }
      set
      {
        m_LOMultiplier = value;
      }
    }

    public MixingType PosNegMixing
    {
      get
      {
        return m_PosNegMixing;
      }
      set
      {
        m_PosNegMixing = value;
      }
    }

    public int LOMultiplierHarmonic
    {
      get
      {
        return m_LOMultiplierHarmonic;
      }
      set
      {
        m_LOMultiplierHarmonic = value;
      }
    }

    public int FirstLOMultiplier
    {
      get
      {
        return m_firstLOMultiplier;
      }
      set
      {
        m_firstLOMultiplier = value;
      }
    }

    public int SecondLOMultiplier
    {
      get
      {
        return m_secondLOMultiplier;
      }
      set
      {
        m_secondLOMultiplier = value;
      }
    }

    public int VDubbyaMultiplier
    {
      get
      {
        return m_vDubbyaMultiplier;
      }
      set
      {
        m_vDubbyaMultiplier = value;
      }
    }

    public virtual double ShortGateLengthSwitchPoint
    {
      get
      {
        return 1.0e-06; // Time at which to use short gate lengths
      }
    }

    public ResolutionStatus ResolutionStatus
    {
      get
      {
        return m_ResolutionStatus;
      }
    }

    // For determining sweep versus stepped.
    public LOSweepMode SweepMode
    {
      get
      {
        return m_SweepMode;
      }
    }

    public Agilent.Physics.LOMode LOMode
    {
      get
      {
        return m_LOMode;
      }
      set
      {
        m_LOMode = value;
      }
    }

    #region LO frequency info

    public virtual LOFreqInfo DataAcqStart
    {
      get
      {
        return m_DataAcqStart;
      }
      set
      {
        m_DataAcqStart = value;
      }
    }

    public virtual LOFreqInfo DataAcqStop
    {
      get
      {
        return m_DataAcqStop;
      }
      set
      {
        m_DataAcqStop = value;
      }
    }

    public double DataAcqSweepTime
    {
      get
      {
        return m_DataAcqSweepTime;
      }
      set
      {
        m_DataAcqSweepTime = value;
      }
    }

    public virtual double SweepRate
    {
      get
      {
        return m_SweepRate;
      }
      set
      {
        m_SweepRate = value;
      }
    }

    public virtual LOFreqInfo Start
    {
      get
      {
        return m_Start;
      }
      set
      {
        m_Start = value;
      }
    }

    public virtual LOFreqInfo Stop
    {
      get
      {
        return m_Stop;
      }
      set
      {
        m_Stop = value;
      }
    }

    public virtual double TGStart
    {
      get
      {
        return m_TGStart;
      }
      set
      {
        m_TGStart = value;
      }
    }

    public virtual double TGStop
    {
      get
      {
        return m_TGStop;
      }
      set
      {
        m_TGStop = value;
      }
    }

    public virtual double SweepTime
    {
      get
      {
        return m_SweepTime;
      }
    }

    public virtual double TGSweepTime
    {
      get
      {
        return m_TGSweepTime;
      }
    }

    #endregion

    #region Band/path info

    // LO band index (the actual cal set slot into which the LO band calibration data is saved)
    public virtual int LOBandIndex
    {
      get
      {
        return m_LOBandIndex;
      }
      set
      {
        m_LOBandIndex = value;
      }
    }

    // LO Band - GHz to volts number
    public virtual int LOBand
    {
      get
      {
        return m_LOBand;
      }
      set
      {
        m_LOBand = value;
      }
    }

    // VCO Band - GHz to volts number
    public virtual int VCOBand
    {
      get
      {
        return m_VCOBand;
      }
      set
      {
        m_VCOBand = value;
      }
    }

    // Path select; this could be a sum of bit fields
    // as each component of the RF path is added, such as
    // path divider, 
    public virtual int RFBand
    {
      get
      {
        return m_RFBand;
      }
      set
      {
        m_RFBand = value;
      }
    }

    // 0 = A = primary, 1 = B, 2 = C, 3 = D, 4 = narrow (prototype)
    public virtual int LoopControlBandWidth
    {
      get
      {
        return m_LoopControlBandwidth;
      }
      set
      {
        m_LoopControlBandwidth = value;
      }
    }

    // resolution bandwidth
    public double ResBw
    {
      get
      {
        return m_ResBw;
      }
      set
      {
        m_ResBw = value;
      }
    }


    // Maximum allowed sweep rate based on digitizer limitations
    public double MaximumSweepRate
    {
      get
      {
        return m_MaximumSweepRate;
      }
      set
      {
        m_MaximumSweepRate = value;
      }
    }

    public int SkipIntSwpCount
    {
      get
      {
        return m_SkipIntSwpCount;
      }

      set
      {
        m_SkipIntSwpCount = value;
      }
    }
    
    #endregion

    #region NF step

    // This is the value writen to SA-Physics.
    // Virtual for derived classes (GatedLOSegment) so they can return a different value.
    public virtual decimal NFIncrement
    {
      get
      {
        return m_NFIncrement;
      }
    }

    // Output ref clk divide by n ( 4, 5, 6 or 7 )
    // 4 = not divided
    public virtual int RefSelect {
      get {
        return m_RefSelect;
      }
      // The value passed in is not stored; the setter only writes a critical trace entry.
      set {
        PhysicsTrace.Trace(TraceEventType.Critical, "Using abstract base class get_RefSelect");
      }
    }

    #endregion

    #region count of parts

    // checked
    public int LOHarmonic
    {
      get
      {
        return m_LOHarmonic;
      }
      set
      {
        m_LOHarmonic = value;
      }
    }

    // checked
    public int VCOHarmonic
    {
      get
      {
        return m_VCOHarmonic;
      }
      set
      {
        m_VCOHarmonic = value;
      }
    }

    public double IFFreq
    {
      get
      {
        return m_IFFreq;
      }
      set
      {
        m_IFFreq = value;
      }
    }

    public int NBuckets
    {
      get
      {
        return m_NBuckets;
      }
    }

    #endregion

    // Virtual for derived classes so they can return a different value.
    public virtual double NFStep
    {
      get
      {
        return m_NFStep;
      }
    }

    public virtual double GateBackupNFStep
    {
      get
      {
        return m_GateBackupNFStep;
      }
    }

    // Total number of steps
    public ulong StepCount
    {
      // Zero unless StepRateCount > 1, and zero in modes other than stepped and zero-span. For
      // example, SweepTime = 1e-3 s, RefFreq = 1e8 and StepRateCount = 100 give 1000 steps. The
      // cast truncates.
      get
      {
        ulong stepCount = 0;

        if (StepRateCount > 1)
        {
          if ((m_SweepMode & LOSweepMode.Stepped) != 0)
          {
            stepCount = (ulong)(SweepTime * RefFreq / StepRateCount);
          }
          else if ((m_SweepMode & LOSweepMode.ZeroSpan) != 0)
          {
            stepCount = (ulong)(m_DataAcqSweepTime * RefFreq / StepRateCount);
          }
        }

        return stepCount;
      }
    }

    // desired step rate, Hz, to be calculated
    public double StepRate
    {
      get
      {
        // The guard avoids dividing by a zero count. For example, RefFreq = 1e8 and a count of 100
        // give 1e6 steps per second.
        if (StepRateCount > 0)
        {
          return RefFreq / StepRateCount;
        }
        else
        {
          return 0;
        }
      }
    }

    public uint StepRateCount
    {
      get
      {
        return m_StepRateCount;
      }
    }

    public StepResolutionStatus StepResolutionStatus
    {
      get
      {
        return m_StepResolutionStatus;
      }
    }

    public StepRateStatus StepRateStatus
    {
      get
      {
        return m_StepRateStatus;
      }
    }

    #region LO service routines

    // LOREADY
    // 0 = Disable, 1 = Enable
    public bool LOReadyEnable
    {
      get
      {
        return m_LOReadyEnable;
      }
      set
      {
        m_LOReadyEnable = value;
      }
    }

    // LOACQ sync mode
    public Sync Sync
    {
      get
      {
        return m_Sync;
      }
      set
      {
        m_Sync = value;
      }
    }

    // PLLMODE
    public PLLMode PLLMode
    {
      get
      {
        return m_PLLMode;
      }
      set
      {
        m_PLLMode = value;
      }
    }

    // SEGTYPE
    public SegmentType SegmentType
    {
      get
      {
        return m_SegmentType;
      }
      set
      {
        m_SegmentType = value;
      }
    }

    // APDC
    public bool ApplyDelayCompensation
    {
      get
      {
        return m_ApplyDelayCompensation;
      }
      set
      {
        m_ApplyDelayCompensation = value;
      }
    }

    // Extend LO READY using LOREADYX.
    public bool ExtendLOReady
    {
      get
      {
        return m_ExtendLOReady;
      }
      set
      {
        m_ExtendLOReady = value;
      }
    }

    // Sets VTUNE load time in secs.
    public double LoadTimer
    {
      get
      {
        return m_LoadTimer;
      }
      set
      {
        m_LoadTimer = value;
      }
    }

    // Ref Sel
    public ConfigureRefSelect ConfigureRefSelect
    {
      get
      {
        return m_ConfigureRefSelect;
      }
      set
      {
        m_ConfigureRefSelect = value;
      }
    }

    public uint NFreqStepsPerBucket
    {
      get
      {
        return m_NFreqStepsPerBucket;
      }
      set
      {
        m_NFreqStepsPerBucket = value;
      }
    }

    public LOSegmentErrorMode LOSegmentErrorMode
    {
      get
      {
        return m_LOSegmentErrorMode;
      }
      set
      {
        m_LOSegmentErrorMode = value;
      }
    }

    // LODATBN mode; we only use automatic for now
    public ConfigureLOBand ConfigureLOBand
    {
      get
      {
        return m_ConfigureLOBand;
      }
      set
      {
        m_ConfigureLOBand = value;
      }
    }

    #endregion

    #region Sweep timing

    // SWPDLY
    // Counts X 10ns from trigger to start of sweep. 
    public uint SweepDelay
    {
      get
      {
        return m_SweepDelay;
      }
      set
      {
        m_SweepDelay = value;
      }
    }

    // POSTSWP  (PRESWPX  was superceded).
    // Counts x 100ns to delay after sweep before ADC becomes available for next trigger.
    public uint PostSweepDelay
    {
      get
      {
        return m_PostSweepDelay;
      }
      set
      {
        m_PostSweepDelay = value;
      }
    }

    // This is the sweep time reported by SA-Physics.
    // It is only known after the sweep ramp is generated;
    // however, for gated sweeps we return the gated (short) ramp sweep time.
    public double ActualSweepTime
    {
      get
      {
        return m_ActualSweepTime;
      }
    }

    public double ActualDataAcqTime
    {
      get
      {
        return m_ActualDataAcqTime;
      }
    }

    // Time from LO ready to start of sweep.
    public double PreSweepTime
    {
      get
      {
        return m_PreSweepTime;
      }
      set
      {
        m_PreSweepTime = value;
      }
    }

    // Used to scale Post sweep delay values.
    public virtual double RatioRefFreq
    {
      get
      {
        return 1;
      }
    }

    // Set PostSweepDelay from PostSweepTime and SweepMode.
    protected void AdjustPostSweepDelay()
    {
      // Exact comparisons are used: a SweepMode with combined flags falls through to the later
      // branches.
      if (SweepMode == LOSweepMode.Swept)
      {
        if (Agilent.Physics.GateMethod.Normal == GateMethod && Agilent.Physics.GateType.Pulsed == GateType)
        {
          // If using a gate to blank the sweep fly-back.
          // Short gate needs no post-sweep delay.
          if (TGState || GateLengthUISecs < ShortGateLengthSwitchPoint || RFPreselStepMode)
          {
            m_PostSweepDelay = 0;
            m_PostSweepTime = 0;
            return;
          }
        
        }

        // Divide by 100ns.
        m_PostSweepDelay = (uint) (RatioRefFreq * m_PostSweepTime / 1e-07);
      }
      else if (SweepMode == LOSweepMode.Stepped)
      {
        // Stepped mode uses DataAcq time.
        m_PostSweepDelay = (uint) (m_PostSweepTime / 1e-07);
      }
      else if (HwAccListSweep)
      {
        // Divide by 100ns.
        m_PostSweepDelay = (uint)(2 * m_PostSweepTime / 1e-07);
      }
      else
      {
        // Any other mode has no post-sweep delay, and the stored time is cleared to match.
        m_PostSweepDelay = 0;
        m_PostSweepTime = 0;
      }
    }

    // to be added to measured time to account for time after sweep before ready to trigger again
    public double PostSweepTime
    {
      get
      {
        return m_PostSweepTime;
      }
      set
      {
        m_PostSweepTime = value;
      }
    }

    #endregion

    // DREsetEn
    public bool DitherResetEnable {
      get {
        return m_DitherResetEnable;
      }
      set {
        m_DitherResetEnable = value;
      }
    }

    // FLEnable
    public bool FastLockEnable {
      get {
        return m_FastLockEnable;
      }
      set {
        m_FastLockEnable = value;
      }
    }

    // Must be called after setting the segment's other parameters.
    // throws Exception if any setup errors occur
    public abstract void Apply();

    // Extend sweep time in order to gate out unwanted power.
    // Gate width will automatically include the extended length.
    public double ExtendSweepTime
    {
      get
      {
        return m_ExtendSweepTime;
      }
      set
      {
        m_ExtendSweepTime = value;
      }
    }

    public int StepStrobeCount
    {
      get
      {
        return m_StepStrobeCount;
      }
      set
      {
        m_StepStrobeCount = value;
      }
    }

    public double GatedBackupTime
    {
      get
      {
        return m_GatedBackupTime;
      }
      set
      {
        m_GatedBackupTime = value;
      }
    }

    public double GateLengthUISecs
    {
      get
      {
        return m_GateLengthUISecs;
      }
      set
      {
        m_GateLengthUISecs = value;
      }
    }

    public double GateLengthQuantizedSecs
    {
      get
      {
        return m_GateLengthQuantizedSecs;
      }
      set
      {
        m_GateLengthQuantizedSecs = value;
      }
    }

    public Agilent.Physics.GateMethod GateMethod
    {
      get
      {
        return m_GateMethod;
      }
      set
      {
        m_GateMethod = value;
      }
    }

    public Agilent.Physics.GateType GateType
    {
      get
      {
        return m_GateType;
      }
      set
      {
        m_GateType = value;
      }
    }

    // For calculating display memory width required.
    public bool TGState
    {
      get
      {
        return m_TGState;
      }
      set
      {
        m_TGState = value;
      }
    }

    // For calculating display memory width required.
    public bool RFPreselStepMode
    {
      get
      {
        return m_RFPreselStepMode;
      }
      set
      {
        m_RFPreselStepMode = value;
      }
    }

    #region virtual functions

    private int m_LOHarmonic;

    // Harmonic of VCO tuning frequency vs RF center frequency.
    private int m_VCOHarmonic;

    private double m_IFFreq;

    public virtual bool AdjustBucketLengthForQuantization
    {
      get
      {
        return false;
      }
    }

    #endregion


    /// <summary>
    /// Clone this object for caching via the Memento pattern.
    /// Need a deep clone here since DataAcqStart/Stop are not value types!
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
      // MemberwiseClone is shallow. The four LOFreqInfo objects are reference types, so they are
      // cloned separately; otherwise the cached copy would share them with the live segment. All
      // four must be non-null, or this throws.
      LODataAcqSegment clonedSegment = (LODataAcqSegment) this.MemberwiseClone();

      clonedSegment.DataAcqStart = (LOFreqInfo) this.DataAcqStart.Clone();
      clonedSegment.DataAcqStop = (LOFreqInfo) this.DataAcqStop.Clone();
      clonedSegment.Start = (LOFreqInfo) this.Start.Clone();
      clonedSegment.Stop = (LOFreqInfo) this.Stop.Clone();

      // The cloned LOFreqInfo objects still point back to the original segment. They are
      // redirected here so that the copy refers only to itself.
      clonedSegment.DataAcqStart.LOSegment = clonedSegment;
      clonedSegment.DataAcqStop.LOSegment = clonedSegment;
      clonedSegment.Start.LOSegment = clonedSegment;
      clonedSegment.Stop.LOSegment = clonedSegment;

      return (object) clonedSegment;
    }


    #region Protected functions

    // Returns a string describing segment state. Used for unit testing.
    public override string ToString()
    {
      // Every LOFreqInfo and abstract member is read here, so Start, Stop, DataAcqStart and
      // DataAcqStop must be set before calling this.
      var bldr = new StringBuilder();

      bldr.AppendFormat(" ActualSweepTime {0} \r\n", ActualSweepTime);
      bldr.AppendFormat(" ApplyDelayCompensation {0} \r\n", ApplyDelayCompensation);
      bldr.AppendFormat(" ConfigureLOBand {0} \r\n", ConfigureLOBand);
      bldr.AppendFormat(" ConfigureRefSelect {0} \r\n", ConfigureRefSelect);
      bldr.AppendFormat(" DataAcqStart->Freq {0} \r\n", DataAcqStart.Freq);
      bldr.AppendFormat(" DataAcqStop->Freq {0} \r\n", DataAcqStop.Freq);
      bldr.AppendFormat(" DataAcqSweepTime {0} \r\n", DataAcqSweepTime);
      bldr.AppendFormat(" DitherResetEnable {0} \r\n", DitherResetEnable);
      bldr.AppendFormat(" ExtendLOReady {0} \r\n", ExtendLOReady);
      bldr.AppendFormat(" ExtendSweepTime {0} \r\n", ExtendSweepTime);
      bldr.AppendFormat(" FastLockEnable {0} \r\n", FastLockEnable);
      bldr.AppendFormat(" GateBackupNFStep {0} \r\n", GateBackupNFStep);
      bldr.AppendFormat(" GatedBackupTime {0} \r\n", GatedBackupTime);
      bldr.AppendFormat(" GateLengthQuantizedSecs {0} \r\n", GateLengthQuantizedSecs);  
      bldr.AppendFormat(" GateLengthUISecs {0} \r\n", GateLengthUISecs);
      bldr.AppendFormat(" GateMethod {0} \r\n", GateMethod);
      bldr.AppendFormat(" GateType {0} \r\n", GateType);
      bldr.AppendFormat(" HwAccListSweep {0} \r\n", HwAccListSweep);
      bldr.AppendFormat(" HWBandCrossing {0} \r\n", HWBandCrossing);
      bldr.AppendFormat(" IFFreq {0} \r\n", IFFreq);
      bldr.AppendFormat(" LoadTimer {0} \r\n", LoadTimer);
      bldr.AppendFormat(" LOBand {0} \r\n", LOBand);
      bldr.AppendFormat(" LOBandIndex {0} \r\n", LOBandIndex);
      bldr.AppendFormat(" LOHarmonic {0} \r\n", LOHarmonic);
      bldr.AppendFormat(" LOMode {0} \r\n", LOMode);
      bldr.AppendFormat(" LoopControlBandWidth {0} \r\n", LoopControlBandWidth);
      bldr.AppendFormat(" LOReadyEnable {0} \r\n", LOReadyEnable);
      bldr.AppendFormat(" LOSegmentErrorMode {0} \r\n", LOSegmentErrorMode);
      bldr.AppendFormat(" MaximumSweepRate {0} \r\n", MaximumSweepRate);
      bldr.AppendFormat(" NBuckets {0} \r\n", NBuckets);
      bldr.AppendFormat(" NFIncrement {0} \r\n", NFIncrement);
      bldr.AppendFormat(" NFreqStepsPerBucket {0} \r\n", NFreqStepsPerBucket);
      bldr.AppendFormat(" NFStep {0} \r\n", NFStep);
      bldr.AppendFormat(" PostSweepDelay {0} \r\n", PostSweepDelay);
      bldr.AppendFormat(" PostSweepTime {0} \r\n", PostSweepTime);
      bldr.AppendFormat(" PreSweepTime {0} \r\n", PreSweepTime);
      bldr.AppendFormat(" RefFreq {0} \r\n", RefFreq);
      bldr.AppendFormat(" RefSelect {0} \r\n", RefSelect);
      bldr.AppendFormat(" ResBw {0} \r\n", ResBw);
      bldr.AppendFormat(" ResolutionStatus {0} \r\n", ResolutionStatus);
      bldr.AppendFormat(" SegmentType {0} \r\n", SegmentType);
      bldr.AppendFormat(" ShortGateLengthSwitchPoint {0} \r\n", ShortGateLengthSwitchPoint);
      bldr.AppendFormat(" SkipIntSwp {0} \r\n", SkipIntSwpCount);
      bldr.AppendFormat(" Start->Freq {0} \r\n", Start.Freq);
      bldr.AppendFormat(" Start->FracNFreq {0} \r\n", Start.FracNFreq);
      bldr.AppendFormat(" Start->LOFreq {0} \r\n", Start.LOFreq);
      bldr.AppendFormat(" Start->VCOFreq {0} \r\n", Start.VCOFreq);
      bldr.AppendFormat(" StepCount {0} \r\n", StepCount);
      bldr.AppendFormat(" StepRate {0} \r\n", StepRate);
      bldr.AppendFormat(" StepRateCount {0} \r\n", StepRateCount);
      bldr.AppendFormat(" StepRateStatus {0} \r\n", StepRateStatus);
      bldr.AppendFormat(" StepResolutionStatus {0} \r\n", StepResolutionStatus);
      bldr.AppendFormat(" StepStrobeCount {0} \r\n", StepStrobeCount);
      bldr.AppendFormat(" Stop->Freq {0} \r\n", Stop.Freq);
      bldr.AppendFormat(" Stop->FracNFreq {0} \r\n", Stop.FracNFreq);
      bldr.AppendFormat(" Stop->LOFreq {0} \r\n", Stop.LOFreq);
      bldr.AppendFormat(" Stop->VCOFreq {0} \r\n", Stop.VCOFreq);
      bldr.AppendFormat(" SweepDelay {0} \r\n", SweepDelay);
      bldr.AppendFormat(" SweepMode {0} \r\n", SweepMode);
      bldr.AppendFormat(" SweepRate {0} \r\n", SweepRate);
      bldr.AppendFormat(" SweepTime {0} \r\n", SweepTime);
      bldr.AppendFormat(" Sync {0} \r\n", Sync);
      bldr.AppendFormat(" TGState {0} \r\n", TGState);
      bldr.AppendFormat(" RFPreselStepMode {0} \r\n", RFPreselStepMode);
      bldr.AppendFormat(" VCOHarmonic {0} \r\n", VCOHarmonic);
      return bldr.ToString();
    }
        
    // This function replaces a lot of the complexity in several other segment classes.
    // It ignores the m_Start/m_Stop values.  It uses the passed ones (which may or may not be the same for frequency, time).
    // The upshot is the effect of this is it should only incorproate the bit precision of the NFLO,
    // whereas srcadj (m_Start/m_Stop) needs to incorporate the full precision of the segment.
    protected virtual void CalcNFIncrement(double StartFracNFreq, double StopFracNFreq, double sweepTime)
    {
      // Free Fractional-N
      double deltaNFreq = StopFracNFreq - StartFracNFreq;

      // Equal start and stop mean no sweep. Both increments are zeroed, and quantization is not
      // run.
      if (0 == deltaNFreq)
      {
        m_NFIncrement = 0;
        m_ActualNFIncrement = 0;
      }
      else
      {
        try
        {
          // The increment is normalized twice by RefFreq. For example, deltaNFreq = 1e6 Hz,
          // sweepTime = 1e-3 s and RefFreq = 100e6 give 1e5 samples and 10 Hz per sample, so
          // m_NFIncrement = 1e-7.
          double sweepSampleCount = sweepTime * RefFreq;
          double increment = deltaNFreq / sweepSampleCount;

          // If sweepTime is zero, the result is infinite, and the decimal cast throws. That
          // exception is wrapped below, so a zero sweep time with a nonzero span always ends in an
          // exception.
          m_NFIncrement = (decimal) (increment / RefFreq);

          m_ActualNFIncrement = QuantizeNFIncrement(m_NFIncrement);
        }
        catch (Exception ex)
        {
          throw new Exception("LODataAcqSegment::CalcNFIncrement()", ex);
        }

        // QuantizeNFIncrement works on the magnitude, so a downward sweep gets its sign back here.
        if (0 > m_NFIncrement)
        {
          m_ActualNFIncrement = -m_ActualNFIncrement;
        }
      }
    }

    // Counts are an integer multiple of increment rate.  Find the actual sweep time so
    // rounding the sweep time doesn't also cause an error.
    //
    // This is a lot of calculations!
    protected virtual void CalcActualSweepTime()
    {
      // From the perspective of the NFLO, Fractional-N..
      double deltaFracNFreq = Stop.FracNFreq - Start.FracNFreq;
        
      if (m_SweepMode == LOSweepMode.Swept)
      {
        if (m_ActualNFIncrement != 0)
        {
          // This is the inverse of CalcNFIncrement using the quantized increment. With the numbers
          // above: 1e6 / (1e-7 * 1e8 * 1e8) = 1e-3 s. The result shows the timing error that
          // quantization adds.
          m_ActualSweepTime = (double) ((decimal) Math.Abs(deltaFracNFreq) / (Math.Abs(m_ActualNFIncrement) * (decimal) RefFreq * (decimal) RefFreq));
        }
        else
        {
          // Only a nonzero actual increment gives a time; a zero one reports 0.
          m_ActualSweepTime = 0;
        }
      }
      else if (m_SweepMode == LOSweepMode.Stepped)
      {
        // Collapsed the division...
        // (double) m_StepRateCount / m_RefFreq = Sample interval

        NFflt64 fltNFstep = new NFflt64(NFStep);
        // NFStep bits are scaled by 2^48. The result depends on StepCount, which is 0 unless
        // StepRateCount > 1; with a zero StepCount the divisor is zero.
        double deltatDeltaf = fltNFstep.getBits() / 281474976710656.0;

        // We should be using the new sweep time here as well.
        m_ActualSweepTime = Math.Abs((SweepTime * deltaFracNFreq) / (deltatDeltaf * StepCount * RefFreq));
      }
      else if ((m_SweepMode & LOSweepMode.ZeroSpan) != 0)
      {
        // Might have slight inaccuracies from rounding.
        m_ActualSweepTime = m_DataAcqSweepTime;
      }
    }


    protected virtual void ClearNFIncrements()
    {
      m_NFIncrement = 0;
      m_ActualNFIncrement = 0;
    }


    /// <summary>
    /// Takes actual increment and cuts off less significant bits,
    /// normalized to 1 (Freq = x/refFreq)
    /// </summary>
    /// <returns></returns>
    protected decimal QuantizeNFIncrement(decimal increment)
    {
      // Splits the increment, scaled to 2^80 and rounded, into a high part and a low part, then
      // rebuilds it. The return value is the magnitude (never negative); callers restore the sign
      // themselves. m_IncrementError is reset on every call, so it only describes the latest
      // quantization.
      ulong lsbits;
      ulong msbits = 0;

      // Conditions
      m_IncrementError = 0;
      decimal increment80DynamicRange;
      decimal inpower;

      // signed magnitude here, as the NFLO can convert from increment normally just as well.
      increment80DynamicRange = Math.Abs(increment) * NFInfo.TwoRaisedTo80D + 0.5m;
      inpower = increment80DynamicRange / NFInfo.TwoRaisedTo9D;

      bool overflowCondition = false;
      try
      {
        // The explicit decimal-to-ulong conversion throws OverflowException when the value is out
        // of range, even in unchecked code. Here that happens when inpower is 2^64 or more. The
        // mask keeps only the top 9 bits of the 64-bit word.
        msbits = (ulong) inpower & 0xFF80000000000000;
      }
      catch (OverflowException)
      {
        overflowCondition = true;
      }

      // If the value overflows or the top bit is set, the increment is clamped to the largest
      // allowed high part with all low bits set. m_IncrementError records which limit was hit.
      if (overflowCondition || ((msbits & 0x8000000000000000) != 0))
      {
        PhysicsTrace.Trace(TraceEventType.Critical,
                                 "Sweep increment limited.  LODataAcqSegment::QuantizeNFIncrement()");
        msbits = 0x7F80000000000000;

        // special marker
        m_IncrementError = 0x7F80000000000000;
        lsbits = 0xFfFfFfFFFfFfFfFf;
        inpower = msbits * NFInfo.TwoRaisedTo9D;
      }
      else
      {
        // Rebuild the high part on the 2^80 scale so that only the remainder goes into lsbits.
        inpower = msbits * NFInfo.TwoRaisedTo9D;
        try
        {
          // This throws if the remainder below the high part does not fit in 64 bits.
          lsbits = (ulong) (increment80DynamicRange - inpower);
        }
        catch(OverflowException)
        {
          PhysicsTrace.Trace(TraceEventType.Critical,
                                   "Sweep increment calculation error.  LODataAcqSegment::QuantizeNFIncrement()");
          lsbits = 0xFfFfFfFFFfFfFfFf;
          m_IncrementError = 0xFfFfFfFFFfFfFfFf;
        }
      }

      // Put high and low parts back together and return to the normalized scale (the fraction of
      // RefFreq per sample, per sample).
      decimal quantizedIncrement = (inpower + lsbits)/NFInfo.TwoRaisedTo80D;

      return quantizedIncrement;
    }

    #endregion 


    protected virtual void SetupShortGate(double nfStep)
    {
      // Prevent firmware throw.
      ClearNFIncrements();
      m_NFStep = 0;
      m_GateBackupNFStep = nfStep;
    }

    protected virtual void CalculateGateParameters()
    {
      // Cleared first, so a non-gated or non-pulsed segment never keeps a backup step from an
      // earlier call.
      m_GateBackupNFStep = 0;

      if (Agilent.Physics.GateMethod.Normal == GateMethod && Agilent.Physics.GateType.Pulsed == GateType)
      {
        // Input in s; Convert to NFLO incr for branch comparison (don't want to subtract time things from reg. inc. things),
        // but leave register unquatized (SetGated will do this for us)
        double backupBackupNFStep = ((m_Start.FracNFreq - m_Stop.FracNFreq) / SweepTime) * GatedBackupTime;

        // Also normalized here for firmware.
        m_GateBackupNFStep = backupBackupNFStep / RefFreq;

        // Will not count up.
        StepStrobeCount = 1;

        int sweepSamples;

        if(! TGState && ! RFPreselStepMode)
        {
          // This is the number of gate buckets. For example, 1e-3 s / 1e-6 s = 1000.
          // GateLengthQuantizedSecs must be nonzero.
          sweepSamples = (int) Math.Round(m_DataAcqSweepTime / GateLengthQuantizedSecs);
        }
        else
        {
          sweepSamples = NBuckets;
        }

        // At least two samples are needed because the step divides by sweepSamples - 1.
        if (1 < sweepSamples)
        {
          // The step per sample spans the data-acquisition range over sweepSamples - 1 intervals,
          // normalized by RefFreq.
          double calcNFStep = (m_DataAcqStop.FracNFreq - m_DataAcqStart.FracNFreq) / ((sweepSamples - 1) * RefFreq);


          // If in RF preselector step mode force shortgates.
          if (RFPreselStepMode ||
              (TGState || (GateLengthUISecs < ShortGateLengthSwitchPoint && Math.Abs(calcNFStep) * 281474976710656.0 >= IncrementResolutionLimit)))
          {
            // If the total sweep time (data acq sweep time) is the same as the short gate length,
            // then the short gate details width will be one bucket and hence the increment is zero (divide by zero).
            SetupShortGate(calcNFStep);
          }
        }
      }
    }

    // The smallest increment in NFI that can cause a change in frequency less than 1000 Hz.
    protected virtual double IncrementResolutionLimit
    {
      get
      {
        return 1000;
      }
    }
  }
}
