using System;
using Agilent.Physics;
using Agilent.SAPhysics.HardwareDescriptions;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
  /// <summary>
  /// Contains the settings for a data accquisition segment in DDS Synthesizer.
  /// </summary>
  public class DDSSynthLODataAcqSegment : LODataAcqSegment, ICloneable
  {
    /// <summary>
    /// Fixed limits that bound segment control settings; shared by the sweep, divider and step-rate
    /// calculations below.
    /// </summary>
    private class SegControlConsts
    {
      //minimum allowable size of retrace patch
      public const int MinRetracePatchBkts = 100;
      /// <summary>
      /// Frequency division in the wideband path; the wideband divider ratio is this times (1 +
      /// 1/R), so R = 8 gives 4 * 1.125 = 4.5.
      /// </summary>
      public const int WBPathFreqDivide = 4;

      // maximum allowed ssmrate count for step mode operation.
      // Even though it is a 32 bit number only lower
      // 24 bits are used
      public const int MaxStepRateCount = 0xffffff;
    }

    /// <summary>
    /// Signed R is chosen by the search routines, but only its magnitude is stored here; DDSFreq
    /// divides LOFreq by ESOT over R, so both must be set together.
    /// </summary>
    private int m_Divider_R = 0;
    private int m_ESOT_N = 0;
    private double m_DDSRefFreq = 0.0;
    private double m_DDSUpdateClkFreq = 0.0;
    private bool m_NoiseFilterOn = false;
    /// <summary>
    /// Each redo of a sweep lowers the sweep rate to 90% of its last value, so 1e9 Hz/s becomes 9e8
    /// Hz/s.
    /// </summary>
    private const double SweepRateReductionFactor = 0.9;
    private bool m_BandLock = false;
    protected bool m_LoDitherOn;
    protected DDSSynthLOFreqInfo m_LoDitherStartFreq;


    /// <summary>
    /// 
    /// </summary>
    /// <param name="nBuckets"></param>
    /// <param name="ifFreq"></param>
    /// <param name="loHarmonic"></param>
    public DDSSynthLODataAcqSegment(int nBuckets,
                                    double ifFreq,
                                    int loHarmonic,
                                    int loBand,
                                    LOMode loMode)
      : base(nBuckets, ifFreq, loHarmonic, 1, loMode)
    {
      // Setting RefSelect also derives the DDS reference and update clock frequencies, so it must
      // run before any spur or DDSFreq calculation.
      RefSelect = 1;
      m_LOBand = loBand;
      m_BandLock = false;

      // Maps incoming modes onto the swept DDS modes this segment supports; any mode not listed
      // passes through unchanged and may later reach the "Unexpected LO mode" throw in Apply.
      switch (m_LOMode)
      {
        case LOMode.PLL:
        case LOMode.PLLAmplitudeCorrected:
        case LOMode.PLLSweptDDS:
          m_LOMode = LOMode.WBPLLSweptDDS;
          break;

        case LOMode.XOnly:
          m_LOMode = LOMode.XOnlySweptDDS;
          break;

        case LOMode.DDS:
          // NoiseFilter currently not allowed in DDS mode
          m_LOMode = LOMode.WBPLL;
          break;

        default:
          break;
      }

      m_GateBackupNFStep = 0.0;
      m_StepRateCount = 1;
      m_NoiseFilterOn = false;

      // Pre-sweep time depends on the mode, so it is taken after the mode has been remapped above.
      this.PreSweepTime = DDSSynthesizer.GetPreSweepTime(m_LOMode);
      m_DataAcqStart = new DDSSynthLOFreqInfo(this);
      m_DataAcqStop = new DDSSynthLOFreqInfo(this);
      m_Start = new DDSSynthLOFreqInfo(this);
      m_Stop = new DDSSynthLOFreqInfo(this);

      // Every frequency holder is created with this segment as owner, because DDSFreq reads
      // Divider and ESOT back from it.
      m_LoDitherStartFreq = new DDSSynthLOFreqInfo(this);
      m_LoDitherOn = false;
    }


    /// <summary>
    /// Gets the reference frequency, in Hertz, of the DDS mode of the LO.
    /// This value depends on the selection of RefSelect which can be either
    /// 40 MHz or 60 MHz.
    /// </summary>
    public override double RefFreq
    {
      get { return m_DDSRefFreq; }
    }

    /// <summary>
    /// Selection value for 40 MHz or 60 MHz reference frequency.
    /// </summary>
    public override int RefSelect
    {
      set
      {
        if (0 == value)
        {
          m_RefSelect = 0;
          m_DDSRefFreq = 4.8e9;
        }
        else
        {
          m_RefSelect = 1;
          m_DDSRefFreq = 7.2e9;
        }

        // The update clock is the reference divided by 24: 7.2e9 / 24 = 300 MHz, or 4.8e9 / 24 =
        // 200 MHz.
        m_DDSUpdateClkFreq = m_DDSRefFreq / 24.0;
      }
    }

    /// <summary>
    /// Lets the caller know whether the Noise Filter has been selected.
    /// </summary>
    public bool NoiseFilterOn
    {
      get { return m_NoiseFilterOn; }
      set { m_NoiseFilterOn = value; }

    }

    /// <summary>
    /// 
    /// </summary>
    public int Divider
    {
      get { return m_Divider_R; }
    }

    /// <summary>
    /// 
    /// </summary>
    public int ESOT
    {
      get { return m_ESOT_N; }
    }


    /// <summary>
    /// If the ShortSegments length is longer than this, then we do not even
    /// set ShortSegments.
    /// </summary>
    public override double ShortGateLengthSwitchPoint
    {
      get { return 0; }
    }

    /// <summary>
    /// 
    /// </summary>
    public bool BandLock
    {
      get { return m_BandLock; }
      set { m_BandLock = value; }
    }

    /// <summary>
    /// 
    /// </summary>
    public int LODithering_Multiplier
    {
      get
      {
        // Counts dither states: 2 by default, doubled in the higher band, then scaled by the
        // harmonic or by the multiplier chain. For example, band 1 with harmonic 3 gives 2 * 2 * 3
        // = 12.
        int mult = 2; //two branches, 2 states each
        if (0 < LOBand) //XBand
          mult *= 2;

        if (1 == LOMultiplier)
        {
          if (Math.Abs(LOHarmonic) > 1)
            mult *= Math.Abs(LOHarmonic);
        }
        else
        {
          mult *= LOMultiplier * Math.Abs(LOMultiplierHarmonic);
        }

        return mult;
      }
    }

    /// <summary>
    /// Device a LODataAcqSegment can have up to two additional
    /// OnAir files set up for the purpose of dithering LO frequencies.
    /// There are certain requirements for an LO to be able to dither.
    /// From the LO's point of view - the SweptCoarsePLLs, 1 of the
    /// 3 sub sweep segments of the LO's segment needs to be done in
    /// LOMode.PLLSweptDDS or Mult011 mode.
    /// 
    /// </summary>
    virtual public bool LoDitherOn
    {
      get { return m_LoDitherOn; }
      set { m_LoDitherOn = value; }
    }

    /// <summary>
    /// The Start of the LO frequency to use for dithering.
    /// </summary>
    public DDSSynthLOFreqInfo LoDitherStartFreq
    {
      get { return m_LoDitherStartFreq; }
      set { m_LoDitherStartFreq = value; }

    }

    public override void Apply()
    {

      // In band swept segments, Avoiding at all costs is not allowed.
      // Therefore - don't allow XOnly mode.
      if (m_LOMode == LOMode.XOnlySweptDDS)
      {
        // If the crystal-only mode is locked out for this span, switch to low-noise PLL first and
        // recompute the sweep rate limit and pre-sweep time before any timing is worked out.
        if (DDSSynthesizer.LockoutXO(m_DataAcqStart.Freq, m_DataAcqStop.Freq) == true)
        {
          m_LOMode = LOMode.LowNoisePLLSweptDDS;
          m_MaximumSweepRate = DDSSynthesizer.MaximumDDSSweepRate(m_GateMethod, m_LOMode, m_NoiseFilterOn);
          m_PreSweepTime = DDSSynthesizer.GetPreSweepTime(m_LOMode);
        }
      }

      // The maximum sweep rate may be lowered below whenever the sweep has
      // to be redone.  It is written back in the end.
      double maxSweepRate;
      
      bool redo, mult011Lockout;
      // The outer loop repeats when a mode falls back to another mode, so timing is worked out
      // again for the new mode; the inner loop repeats when a sweep end point crosses the YTO band
      // edge.
      do
      {
        mult011Lockout = false;
        // Restarting from the current maximum means a fallback mode starts from its own sweep rate
        // limit.
        maxSweepRate = MaximumSweepRate;
        int divider;

        do
        {
          redo = false;
          
          #region "Calculate Start, Stop, SweepTime, SweepRate, Start.Freq, Stop.Freq..."
          if (this.SegmentType == SegmentType.DataAcq)
          {
            if (m_DataAcqStart.Freq != m_DataAcqStop.Freq)
            {
              // Changes so that the values invalidate properly
              double sweepRateValue = (m_DataAcqStop.Freq - m_DataAcqStart.Freq) / m_DataAcqSweepTime;

              // Changed following to limit possible divider settings inside LO chain
              if (System.Math.Abs(sweepRateValue) > maxSweepRate)
              {
                // Stretch the sweep time so the rate never exceeds the limit; the sign of the rate
                // still follows the sweep direction.
                m_DataAcqSweepTime = (Math.Abs(m_DataAcqStop.Freq - m_DataAcqStart.Freq) / maxSweepRate);
                sweepRateValue = (m_DataAcqStop.Freq - m_DataAcqStart.Freq) / m_DataAcqSweepTime;
              }

              // extended factor adding to LO NF hardware
              double retraceExtendFactor = 0.0;
              // The retrace extension is one bucket's worth of time and is added only when there
              // are more than 100 buckets.
              if (SegControlConsts.MinRetracePatchBkts < NBuckets)
                retraceExtendFactor = m_DataAcqSweepTime / NBuckets;

              m_SweepMode = LOSweepMode.Swept;
              // Start and stop are pushed out along the sweep by the pre-sweep time, post-sweep
              // time, extension time and retrace time, so the acquired span is swept at a steady
              // rate.
              m_Start.Freq = m_DataAcqStart.Freq - (sweepRateValue * PreSweepTime);
              m_Stop.Freq = m_DataAcqStop.Freq + (sweepRateValue 
                                                  * (PostSweepTime
                                                     + ExtendSweepTime
                                                     + retraceExtendFactor));

              if (UseYTOLoop() == true)
              {
                //
                // When one endpoint is in the YTO operating band and the
                // other isn't, the endpoint that is off the operating band
                // gets a negative cval.  In that case the sweep is redone
                // with a reduced sweep rate.
                //
                if (DDSSynthesizer.MinLOFreq > m_Start.LOFreq
                      && DDSSynthesizer.MinLOFreq < m_DataAcqStart.LOFreq
                      || DDSSynthesizer.MaxLOFreq < m_Start.LOFreq
                      && DDSSynthesizer.MaxLOFreq > m_DataAcqStart.LOFreq)
                {
                  redo = true;
                }

                if (DDSSynthesizer.MaxLOFreq < m_Stop.LOFreq
                      && DDSSynthesizer.MaxLOFreq > m_DataAcqStop.LOFreq
                      || DDSSynthesizer.MinLOFreq > m_Stop.LOFreq
                      && DDSSynthesizer.MinLOFreq < m_DataAcqStop.LOFreq)
                {
                  redo = true;
                }
              }

              m_SweepRate = System.Math.Abs(sweepRateValue);
              // Dividing by the signed rate keeps the sweep time positive for both up and down
              // sweeps.
              m_SweepTime = (m_Stop.Freq - m_Start.Freq) / sweepRateValue;
              m_ActualSweepTime = m_SweepTime;

              if (LOSweepMode.Swept == m_SweepMode)
              {
                  m_ResolutionStatus = ResolutionStatus.OK;
                  m_NFStep = 0.0;
              }
              else if (LOSweepMode.Stepped == m_SweepMode)
              {
                m_ResolutionStatus = ResolutionStatus.Stepped;
                CalcStepParameters();
              }
            }
            else
            {
              m_ResolutionStatus = ResolutionStatus.NA;

              ApplyDelayCompensation = false;
              m_Start.Freq = m_DataAcqStart.Freq;
              m_Stop.Freq = m_DataAcqStop.Freq;
              // A zero-span segment with no dwell time is tuned to the frequency, unless the
              // segment is software preselected, and always runs with the noise filter on.
              if (0.0 == m_DataAcqSweepTime)
              {
                m_SweepMode = LOSweepMode.ZeroSpan;
                if (!SwPreselectedSegment)
                  m_SweepMode |= LOSweepMode.Tune;
                // when zerospan mode - always set NoiseFilterOn
                m_NoiseFilterOn = true;
              }
              else
              {
                m_SweepMode = LOSweepMode.ZeroSpan;
                m_SweepTime = m_DataAcqSweepTime;
              }
              m_SweepRate = 0.0;
              m_ActualSweepTime = m_SweepTime;
            }
          }

          else if ((this.SegmentType == SegmentType.Transition)
                   || (this.SegmentType == SegmentType.Retrace))
          {
            // Transition and retrace segments take their acquisition bounds from Start and Stop,
            // and reuse the sweep rate already held in m_SweepRate, which must be nonzero when
            // Start and Stop differ.
            m_DataAcqStart = (DDSSynthLOFreqInfo)m_Start.Clone();
            m_DataAcqStop = (DDSSynthLOFreqInfo)m_Stop.Clone();

            if (m_Stop.Freq != m_Start.Freq)
            {
              m_SweepMode = LOSweepMode.Swept;
              m_SweepTime = Math.Abs(m_Stop.LOFreq - m_Start.LOFreq) / m_SweepRate;
            }
            else
            {
              if (0.0 != m_DataAcqSweepTime)
                m_SweepTime = m_DataAcqSweepTime;

              m_SweepMode = LOSweepMode.ZeroSpan;
              ApplyDelayCompensation = false;

              // Lets not go overkill.
              // In an OAL retrace Wideband Digitizer Accquisition session
              // we don't expect to see the wideband decimation filter
              // ripple go away with PCAL unless we do the 2nd
              // PCAL stage during the retrace.  So lets NOT always turn
              // off the noise filter in retraces and dwells, instead do it on
              // a capability client by client basis.
              //
              // Lets let the user decide and live/die with his/her choice.
            }
          }
          else
          {
            throw new Exception("DDSSynthLODataAcqSegment::Apply(): Unsupported SegmentType");
          }
          #endregion

          if (redo == true)
          {
            // Lengthen the acquisition time so the next pass runs at 90% of the present rate.
            // Lower the ceiling too, so the rate limit check does not undo the change.
            m_DataAcqSweepTime = Math.Abs(m_DataAcqStop.Freq - m_DataAcqStart.Freq) / (m_SweepRate * SweepRateReductionFactor);

            if (maxSweepRate > (m_SweepRate * SweepRateReductionFactor))
              maxSweepRate = m_SweepRate * SweepRateReductionFactor;
          }

        } while (redo == true); // repeat while redo is true

        switch (m_LOMode)
        {
          case LOMode.XOnlyDDS:
          case LOMode.XOnlySweptDDS:
            double maxLOSpurOff = 0.0;
            DDSSynthLOFreqInfo startSegInfo = (DDSSynthLOFreqInfo)m_DataAcqStart.Clone();
            DDSSynthLOFreqInfo stopSegInfo = (DDSSynthLOFreqInfo)m_DataAcqStop.Clone();

            double startLoFreq = (double)startSegInfo.DDSFreq;
            double stopLoFreq = (double)stopSegInfo.DDSFreq;

            // When the span is zero, spurs are checked over a small window centred on the
            // frequency instead of over a single point.
            if (startLoFreq == stopLoFreq)
            {
              double zsSpurSpan = DDSSynthesizer.ZeroSpanEffectiveSpurSpan() / 2.0;
              startSegInfo.Freq -= zsSpurSpan;
              stopSegInfo.Freq += zsSpurSpan;
            }
            DDSStandardSpurDataCalRow spurEntry =
                GetSpurHarmonic((double)startSegInfo.DDSFreq, (double)stopSegInfo.DDSFreq,
                                DDSSynthesizer.XOnly_EffectiveBW, ref maxLOSpurOff);
            if ((DDSSynthesizer.XModeClkHarmSpurLimit() > spurEntry.SpurClkHarm)
                || (DDSSynthesizer.DDSSpurToAvoid(DDSSynthesizer.XOnly_EffectiveBW,
                                                  spurEntry)))
            {
              // A spur that must be avoided forces a fallback to low-noise PLL, but only for the
              // swept crystal-only mode and only when no debug mode is forced. Otherwise the
              // segment is kept in crystal-only DDS.
              if ((-1 == DDSSynthesizer.DebugLoMode())
                  && (m_LOMode == LOMode.XOnlySweptDDS))
              {
                m_LOMode = LOMode.LowNoisePLLSweptDDS;
                m_MaximumSweepRate = DDSSynthesizer.MaximumDDSSweepRate(m_GateMethod, m_LOMode, m_NoiseFilterOn);
                m_PreSweepTime = DDSSynthesizer.GetPreSweepTime(m_LOMode);
                // The break leaves only the switch; mult011Lockout makes the outer loop run again
                // with the new mode.
                mult011Lockout = true;
                break;
              }
            }

            m_LOMode = LOMode.XOnlyDDS;
            spurEntry.SpurLoLimitDdsFreq = startLoFreq;
            spurEntry.SpurHiLimitDdsFreq = stopLoFreq;
            spurEntry.AvoidXOnly = 1;
            DDSSynthesizer.SaveSegmentSpurData(spurEntry,
                                               DDSSynthesizer.XOnly_EffectiveBW,
                                               maxLOSpurOff);
            DDSSynthesizer.SaveRN(0,0);
            break;

          case LOMode.StandardDDS:
            // Standard DDS mode, So set the values to N=68, R=16.
            m_Divider_R = 16;
            m_ESOT_N = 68;

            DDSSynthesizer.ClearSpurData();

            DDSSynthesizer.SaveRN(m_Divider_R, m_ESOT_N);
            break;

          case LOMode.LowNoisePLLSweptDDS:
            #region "PLL mode"
            try
            {
              divider = BestLNPLL_Rvalue();

              // The sign of the divider is passed on to SaveRN, while the stored R and N keep only
              // the magnitude. N = multiplier * R + 1, so band 0 with R = -20 gives |-39| = 39.
              m_Divider_R = Math.Abs(divider);
              m_ESOT_N = Math.Abs((LOBand == 0 ? 2 : 4) * divider + 1);
              DDSSynthesizer.SaveRN(divider, m_ESOT_N);
            } // end try
            catch
            {
              // If no usable R is found, fall back to the wideband PLL mode and run the outer loop
              // again.
              m_LOMode = LOMode.WBPLLSweptDDS;
              m_PreSweepTime = DDSSynthesizer.GetPreSweepTime(m_LOMode);
              mult011Lockout = true;
            } // end catch
            #endregion
            break;

          #region "WBPLL and WBPLLSweptDDS mode"
          case LOMode.WBPLL:
            if (DDSSynthesizer.LockoutWBM(m_DataAcqStart.Freq,
                                          m_DataAcqStop.Freq))
            {
              m_LOMode = LOMode.WBPLLSweptDDS;
              m_PreSweepTime = DDSSynthesizer.GetPreSweepTime(m_LOMode);
              mult011Lockout = true;
            }
            else
            {
              divider = BestWBPLL_Rval();

              m_Divider_R = Math.Abs(divider);
              // In wideband modes N = 4 * (R + 1), so R = -8 gives |-28| = 28.
              m_ESOT_N = Math.Abs(SegControlConsts.WBPathFreqDivide * (divider + 1));
              DDSSynthesizer.SaveRN(divider, m_ESOT_N);
            }
            break;

          case LOMode.WBPLLSweptDDS:
            divider = BestWBPLL_Rval();

            m_Divider_R = Math.Abs(divider);
            m_ESOT_N = Math.Abs(SegControlConsts.WBPathFreqDivide * (divider + 1));
            DDSSynthesizer.SaveRN(divider, m_ESOT_N);
            break;
          #endregion

          default:
            throw new Exception("DDSSynthLODataAcqSegment.Apply(): Unexpected LO mode");
        } // end of switch statement
      } while (mult011Lockout == true);

      if ((this.SegmentType == SegmentType.DataAcq)
          && ((LOSweepMode.Swept == m_SweepMode)
              || (LOSweepMode.Stepped == m_SweepMode)))
      {
        CalculateGateParameters();
      }
      else
      {
        m_StepStrobeCount = 0;
        m_GateBackupNFStep = 0.0;
      }
      MaximumSweepRate = maxSweepRate;
      AdjustPostSweepDelay();
    }

    /// <summary>
    /// This method will calculate parameters needed for doing stepped gate
    /// splitted in two steps.
    /// </summary>
    protected override void CalculateGateParameters()
    {
      double deltaGate = 0.0;

      m_GateBackupNFStep = 0.0;

      // Gate backup stepping applies only to peak-type gating; for any other gate method, both the
      // step and the strobe count are left as they were.
      if ((GateMethod.Gate == GateMethod)
            && (GateType.Peak == this.GateType))
      {
        if (true == TGState || true == RFPreselStepMode)
        {
          if ( 1 < NBuckets)
          {
            m_Start.Freq = (double)m_DataAcqStart.Freq;
            m_SweepRate = m_MaximumSweepRate;
            m_SweepTime = 5e-6;
            m_Stop.Freq = m_Start.Freq + (m_SweepTime * m_SweepRate);
            m_ActualSweepTime = m_SweepTime;
            ApplyDelayCompensation = false;
            deltaGate = (double)(((DDSSynthLOFreqInfo)m_DataAcqStop).DDSFreq
                        - ((DDSSynthLOFreqInfo)m_DataAcqStart).DDSFreq);

            // Spread the acquired DDS span over the gaps between buckets, which number one fewer
            // than the buckets. The guard above makes sure this never divides by zero.
            deltaGate /= NBuckets - 1;
          }
        }
        else
        {
          deltaGate = (double)(((DDSSynthLOFreqInfo)m_Start).DDSFreq
                         - ((DDSSynthLOFreqInfo)m_Stop).DDSFreq)
                       / SweepTime * GatedBackupTime;
        }

        if (0.0 != deltaGate)
        {
          double maxStepSize = DDSSynthesizer.MaxStepSize(LOMode);

          if (0.0 == maxStepSize)
          {
            m_StepStrobeCount = 1;
            m_GateBackupNFStep = deltaGate;
          }
          else
          {
            // Split the backup move into equal steps, none larger than the hardware maximum: a
            // move of 2.5 units with a maximum of 1 gives 3 steps of about 0.833.
            int steps = (int)Math.Ceiling(Math.Abs(deltaGate / maxStepSize));

            m_GateBackupNFStep = deltaGate / steps;
            m_StepStrobeCount = steps;
          }
        }
      }
    }

    private void CalcStepParameters()
    {
      double deltaGate = (double)(((DDSSynthLOFreqInfo)m_Stop).DDSFreq - ((DDSSynthLOFreqInfo)m_Start).DDSFreq);
      // Starts at 4, so the first count that is tried is 5. The count then rises until the step
      // count fits within the hardware limit or the count passes its 24-bit ceiling.
      m_StepRateCount = 4;

      // work the step rate count
      do
      {
        m_StepRateCount++;
        m_NFStep = (double)m_StepRateCount * (double)deltaGate
                     / (m_SweepTime
                        * DDSSynthesizer.SsmClockFreq
                        * DDSSynthesizer.SsmClockFreq);
      }
      while ((m_StepRateCount <= SegControlConsts.MaxStepRateCount)
              && (StepCount > DDSSynthesizer.MaxStepCount));
    }

    /// <summary>
    ///
    /// </summary>
    /// <returns></returns>
    private int BestLNPLL_Rvalue()
    {
      int Rvalue = 0;
      double beatOffsetMin = 0;
      double maxVerscreenPoint = double.MaxValue;
      double incomingPLLStart, incomingPLLStop;

      DDSStandardSpurDataCalRow spurData;
      DDSStandardSpurDataCalRow maxSpurData = null;

      int multiplier = (0 == LOBand) ? 2 : 4;
      double hwMinRefFreq = DDSSynthesizer.XBandLOStartFreq(LOBand) / multiplier;
      double hwMaxRefFreq = DDSSynthesizer.XBandLOStopFreq(LOBand) / multiplier;

      for (int valB = DDSSynthesizer.MinRValue; valB <= DDSSynthesizer.MaxRValue; valB++)
      {
        // Every divider up to 31 is tried, and above that only the even ones.
        if ((31 >= valB) || (0 >= valB % 2)) // finding all valB. Only even dividers from 32 up
        {
        // A negative LOSide gives a divider of multiplier - 1/R and a positive one gives
        // multiplier + 1/R; the chosen R keeps this sign.
        for (int LOSide = -1; LOSide <= 1; LOSide += 2)  // LOSide should be either -1 or 1
        {
          double divM = (double)multiplier + (double)LOSide / (double)valB;

          incomingPLLStart = m_Start.LOFreq / divM;
          incomingPLLStop = m_Stop.LOFreq / divM;

          // The reference frequency rises as R rises, so once one R is out of range, larger R are
          // not tried for this side. Odd dividers are also rejected when the incoming frequency is
          // at or above 1.6 GHz.
          if (((0 < valB % 2) && ((incomingPLLStart >= 1.6e9) || (incomingPLLStop >= 1.6e9)))
            || ((incomingPLLStop / valB > DDSSynthesizer.MaxRefFreq) || (incomingPLLStart / valB > DDSSynthesizer.MaxRefFreq)
            || (incomingPLLStop / valB < DDSSynthesizer.MinRefFreq) || (incomingPLLStart / valB < DDSSynthesizer.MinRefFreq)))
          {
            // forget this as it is outside the ddsmin..max freew range,
            // now go loop for larger valB
            break;
          }

          // Choosing a band 
          if (InBand(incomingPLLStart, incomingPLLStop, hwMinRefFreq, hwMaxRefFreq) || m_BandLock == true)
          {
            DDSSynthLOFreqInfo loStartInfo = (DDSSynthLOFreqInfo)m_DataAcqStart.Clone();
            DDSSynthLOFreqInfo loStopInfo = (DDSSynthLOFreqInfo)m_DataAcqStop.Clone();

            if (incomingPLLStart == incomingPLLStop)
            {
              double zsSpurSpan = DDSSynthesizer.ZeroSpanEffectiveSpurSpan() / 2.0;
              loStartInfo.Freq -= zsSpurSpan;
              loStopInfo.Freq += zsSpurSpan;
            }

            // if this combination causes drops the limit checking
            if (false == LNPLLResidual(loStartInfo.LOFreq, loStopInfo.LOFreq, DDSSynthesizer.LNPLL_EffectiveBW, LOSide * valB))
            {
              spurData = GetSpurHarmonic(loStartInfo.LOFreq / divM, loStopInfo.LOFreq / divM, DDSSynthesizer.LNPLL_EffectiveBW, ref beatOffsetMin);

              // save the larger dds harmonic number
              if ((null == maxSpurData) || (maxSpurData.SpurDdsHarm <= spurData.SpurDdsHarm))
              {
                if (false == DDSSynthesizer.PLLSpurToAvoid(DDSSynthesizer.LNPLL_EffectiveBW, spurData))
                {
                  spurData.SpurLoLimitDdsFreq = m_DataAcqStart.LOFreq / divM;
                  spurData.SpurHiLimitDdsFreq = m_DataAcqStop.LOFreq / divM;
                  maxSpurData = spurData;
                  maxVerscreenPoint = beatOffsetMin;
                  Rvalue = LOSide * valB;
                }
              }
            }
          }
        }
      }
      }

      if (null != maxSpurData)
      {
        maxSpurData.AvoidXOnly = 0;
        DDSSynthesizer.SaveSegmentSpurData(maxSpurData,
                                           DDSSynthesizer.LNPLL_EffectiveBW,
                                           maxVerscreenPoint);
      }
      else
      {
        // When no divider passes, the caller catches this exception and falls back to another
        // mode.
        throw new Exception("DDSSynthLODataAcqSegment::Apply(): No R Value found");
      }

      return (Rvalue);
    }

    private int BestWBPLL_Rval()
    {
      int Rvalue = 0;
      double beatOffsetMin = 0;
      double maxVerscreenPoint = double.MaxValue;
      double incomingPLLStart, incomingPLLStop, hwMinRefFreq, hwMaxRefFreq;
      DDSStandardSpurDataCalRow spurData;
      DDSStandardSpurDataCalRow maxSpurData = null;
      double bw = 0.0;

      if (LOMode.WBPLL == LOMode)
      {
        bw = DDSSynthesizer.WBPLLN_EffectiveBW;
      }
      else
      {
        bw = DDSSynthesizer.WBPLLW_EffectiveBW;
      }

      for (int valB = DDSSynthesizer.MinRValue; valB <= DDSSynthesizer.MaxRValue; valB++)
      {
        if ((31 >= valB) || (0 >= valB % 2)) // finding all valB. Only even dividers from 32 up
        {
          for (int LO = -1; LO <= 1; LO += 2) 
          {
            // Wideband divider for a signed R: 4 * (1 + LO/R), so R = 8 with LO = -1 gives 3.5.
            double divM = SegControlConsts.WBPathFreqDivide * (1.0 + (double)LO / (double)valB);
            incomingPLLStart = m_Start.LOFreq / divM;
            incomingPLLStop = m_Stop.LOFreq / divM;

            if ((((0 < valB % 2) && ((incomingPLLStart >= 1.6e9) || (incomingPLLStop >= 1.6e9)))
             || ((incomingPLLStop / valB > DDSSynthesizer.MaxRefFreq) 
             || (incomingPLLStart / valB > DDSSynthesizer.MaxRefFreq)
             || (incomingPLLStop / valB < DDSSynthesizer.MinRefFreq) 
             || (incomingPLLStart / valB < DDSSynthesizer.MinRefFreq))))
            {
              //forget this as it is outside the ddsmin..max freew range,
              // now go loop for larger valB.
              break;
            }

            hwMinRefFreq = valB * DDSSynthesizer.MinRefFreq;
            hwMaxRefFreq = valB * DDSSynthesizer.MaxRefFreq;

            // Choosing a band by (LO_Start+LO_Stop)/2 and then
            // wait for another calculation for convenance(?) 
            // in case that it has to choose another band
            if (InBand(incomingPLLStart, incomingPLLStop, hwMinRefFreq, hwMaxRefFreq) || m_BandLock == true)
            {
              DDSSynthLOFreqInfo loStartInfo = (DDSSynthLOFreqInfo)m_DataAcqStart.Clone();
              DDSSynthLOFreqInfo loStopInfo = (DDSSynthLOFreqInfo)m_DataAcqStop.Clone();

              if (incomingPLLStart == incomingPLLStop)
              {
                double zsSpurSpan = DDSSynthesizer.ZeroSpanEffectiveSpurSpan() / 2.0;
                loStartInfo.Freq -= zsSpurSpan;
                loStopInfo.Freq += zsSpurSpan;
              }
              spurData = GetSpurHarmonic(loStartInfo.LOFreq / divM, loStopInfo.LOFreq / divM, bw, ref beatOffsetMin);
              bool Residential = WBPLLResidual(loStartInfo.LOFreq, loStopInfo.LOFreq, bw, LO * valB);

              /*****
               * if adjacent bands are also part of SweptCoarseSegment, this limit check is not needed
               * to be included as of now, but will be open for debugging for odd cases......
               ******/


              // save the larger dds harmonic number
              if ((null == maxSpurData) || (maxSpurData.SpurDdsHarm <= spurData.SpurDdsHarm))
              {
                if ((false == DDSSynthesizer.PLLSpurToAvoid(bw, spurData)) && (false == Residential))
                {
                  spurData.SpurLoLimitDdsFreq = m_DataAcqStart.LOFreq / divM;
                  spurData.SpurHiLimitDdsFreq = m_DataAcqStop.LOFreq / divM;
                  maxSpurData = spurData;
                  maxVerscreenPoint = beatOffsetMin;
                  Rvalue = LO * valB;
                }
              }
            }
          }
        }
      }

      if (null != maxSpurData)
      {
        maxSpurData.AvoidXOnly = 0;
        DDSSynthesizer.SaveSegmentSpurData(maxSpurData, bw, maxVerscreenPoint);
      }
      else
      {
        DDSSynthesizer.ClearSpurData();
        // When no divider passes, spur data is cleared and a fixed R is picked by how high the LO
        // span reaches in band 0: -8 up to 4.2 GHz, -12 up to 6.6 GHz, and -16 above that.
        if (InBand(m_Start.LOFreq, m_Stop.LOFreq, DDSSynthesizer.XBandLOStartFreq(0), 4.2e9))
          Rvalue = -8;
        else
          if (InBand(m_Start.LOFreq, m_Stop.LOFreq, DDSSynthesizer.XBandLOStartFreq(0), 6.6e9))
            Rvalue = -12;
          else
            Rvalue = -16;
      }

      return (Rvalue);
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="start"></param>
    /// <param name="stop"></param>
    /// <param name="bandLimLow"></param>
    /// <param name="bandLimHigh"></param>
    /// <returns></returns>
    private bool InBand(double start, double stop, double bandLimLow, double bandLimHigh)
    {
      // The end points may come in either order; the range is inclusive at both edges.
      double min = Math.Min(start, stop);
      double max = Math.Max(start, stop);

      if ((min >= bandLimLow) && (max <= bandLimHigh))
        return (true);

      return (false);
    }

    private bool WBPLLResidual(double loStart, double loStop, double effectiveBW, int r)
    {
      //To get fractional spurs in LO path which may appear same frequency as IFFreq
      // (wide band osc is a free running VCO)
      bool Residential = false;
      double LeftLo, RightLo, FractBand;
      // Wideband divider ratio for the signed R, matching the one used in BestWBPLL_Rval.
      double BASIC_FREQ = SegControlConsts.WBPathFreqDivide * (1.0 + 1.0 / r);

      if (loStart < loStop) 
      {
        LeftLo = (loStart - effectiveBW) / BASIC_FREQ;
        RightLo = (loStop + effectiveBW) / BASIC_FREQ;
      } 
      else 
      {
        LeftLo = (loStop - effectiveBW) / BASIC_FREQ;
        RightLo = (loStart + effectiveBW) / BASIC_FREQ;
      }
      
      for (int n = -5; n <= 5; n++) 
      {
        // Marks the candidate as unusable if any of the eleven fractional bands, n from -5 to 5,
        // falls strictly inside the widened LO range.
        FractBand = IFFreq / (3.0 + (double)(SegControlConsts.WBPathFreqDivide + n) / r);
        if (FractBand > LeftLo && FractBand < RightLo) 
        {
          Residential = true;
          break;
        }
      }

      if (!Residential )
      {
        double fract;
        // check DC-IFFreq leakage in fractional
        // Is this for zero IF IQ data? Or may be signal at center appears 
        // at few Hertz off center of the IF (probably high end)?
        // case for narrow final IF filter (less than 75 KHz)
        double HIGHEST_FRCT_REG = 5.0;     // +ve multiplier
        // Then checks multiples z/R, for z from 5 down to 1, of the range edges, to see if either
        // lands within half the user IF span of the IF.
        for (int z = (int)HIGHEST_FRCT_REG; z >= 1; z--)
        {
          fract = Math.Abs(z / (double)r);
          double zLeftLo  = LeftLo * fract;
          double zRightLo = RightLo * fract;
        
          if (Math.Min(Math.Abs(zLeftLo - IFFreq), Math.Abs(zRightLo - IFFreq)) < DDSSynthesizer.HalfUserIFSpan)
          {
            Residential = true;
            break;
          }
        }
      }
      return Residential;

    }

    private bool LNPLLResidual(double loStart, double loStop, double effectiveBW, int r)
    {
      //To remove residual spurs in LO path
      bool Residential = false;
      double LeftLo, RightLo;
      // Low-noise PLL ratio for the signed R: |2R + 1| in band 0 or |4R + 1| otherwise, the same
      // formula as ESOT.
      double BASIC_FREQ = Math.Abs((LOBand == 0 ? 2.0 : 4.0) * r + 1.0);

      if (loStart < loStop)
      {
        LeftLo = (loStart - effectiveBW) / BASIC_FREQ;
        RightLo = (loStop + effectiveBW) / BASIC_FREQ;
      }
      else
      {
        LeftLo = (loStop - effectiveBW) / BASIC_FREQ;
        RightLo = (loStart + effectiveBW) / BASIC_FREQ;
      }
      // Rejects the candidate if IF/2, IF/3 or IF/4 falls strictly inside the widened LO range.
      for (int n = 2; n <= 4; n++)
      {
        double fractBand = IFFreq / n;
        if (fractBand > LeftLo && fractBand < RightLo)
        {
          Residential = true;
          break;
        }
      }
      return Residential;
    }

    /// <summary>
    ///
    /// </summary>
    /// <param name="ddsStart"></param>
    /// <param name="ddsStop"></param>
    /// <param name="offsetLimit"></param>
    /// <param name="spurOffset"></param>
    /// <returns></returns>
    private DDSStandardSpurDataCalRow GetSpurHarmonic(double ddsStart, double ddsStop, double offsetLimit, ref double spurOffset)
    {
      double specAnTuningFreq;
      double ddsStartClkHarm;
      double ddsStopClkHarm;
      double beatOffsetLeft;
      double beatOffsetRight;
      // Clock harmonics are tried from 1 up to MaxClkHarmonic + 1.
      int maxClkHarm = 1 + DDSSynthesizer.MaxClkHarmonic();

      DDSStandardSpurDataCalRow spurEntry = new DDSStandardSpurDataCalRow();
      spurEntry.SpurClkHarm = 1;
      while (true)
      {
        specAnTuningFreq = spurEntry.SpurClkHarm * m_DDSUpdateClkFreq;
        ddsStartClkHarm = specAnTuningFreq / ddsStart;
        ddsStopClkHarm = specAnTuningFreq / ddsStop;
        // Rounds the mean of the two clock-to-DDS ratios to the nearest DDS harmonic, so end-point
        // ratios of 3.2 and 3.6 give harmonic 3.
        spurEntry.SpurDdsHarm = (int)((ddsStartClkHarm + ddsStopClkHarm) / 2.0 + 0.5);
        beatOffsetLeft = (spurEntry.SpurDdsHarm * ddsStart) - specAnTuningFreq;
        beatOffsetRight = (spurEntry.SpurDdsHarm * ddsStop) - specAnTuningFreq;

        // Is there a crossover within the range
        if (Math.Sign(beatOffsetLeft) != Math.Sign(beatOffsetRight))
        {
          spurOffset = 0.0;
        }
        else
        {
          double LOleftOffset = double.MaxValue;
          double LOrightOffset = double.MaxValue;

          // In crystal-only modes the beat is also measured relative to the IF, and whichever
          // offset is closer is kept.
          if ((m_LOMode == LOMode.XOnlySweptDDS) || (m_LOMode == LOMode.XOnlyDDS))
          {
            LOleftOffset = Math.Abs(beatOffsetLeft) - IFFreq;
            LOrightOffset = Math.Abs(beatOffsetRight) - IFFreq;
            beatOffsetLeft = Math.Abs(beatOffsetLeft) > Math.Abs(LOleftOffset) ? LOleftOffset : beatOffsetLeft;
            beatOffsetRight = Math.Abs(beatOffsetRight) > Math.Abs(LOrightOffset) ? LOrightOffset : beatOffsetRight;
          }

          // Is there a crossover within the range (X mode or using LO freq)
          if (Math.Sign(LOleftOffset) != Math.Sign(LOrightOffset))
          {
            spurOffset = 0.0;
          }
          else if (Math.Abs(beatOffsetLeft) < Math.Abs(beatOffsetRight))
          {
            spurOffset = beatOffsetLeft;
          }
          else
          {
            spurOffset = beatOffsetRight;
          }
        }

        // Stops at the first harmonic within the limit. If it reaches the last harmonic without
        // finding one, the offset is set to double.MaxValue to signal that no spur is near.
        if ((Math.Abs(spurOffset) <= offsetLimit) || (spurEntry.SpurClkHarm >= maxClkHarm))
        {
          if (Math.Abs(spurOffset) > offsetLimit)
          {
            spurOffset = double.MaxValue;
          }
          break;
        }
        spurEntry.SpurClkHarm++;
      }

      return spurEntry;

    }

    /// <summary>
    /// Should we use the YTO loop or not.
    /// </summary>
    private bool UseYTOLoop()
    {
      // The YTO band edge check applies to every mode except the crystal-only DDS modes.
      if (m_LOMode == LOMode.XOnlyDDS || m_LOMode == LOMode.XOnlySweptDDS)
      {
        return false;
      }

      return true;
    }
    

  }
}
