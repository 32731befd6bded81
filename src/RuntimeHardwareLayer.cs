using System.Diagnostics;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.PhysicsServices.Project;
using Agilent.Physics.Logging;
using Agilent.Physics.Device;
using Agilent.SA.CommonBaseband.Control;
using Agilent.SA.CommonBaseband.HWControl;
using Agilent.SA.CommonBaseband.Measure;
using Agilent.SAPhysics.DeviceAdapter;
using Agilent.SAPhysics.Measurements.MeasResources;
using Agilent.SAPhysics.Digitizers;
using Agilent.Physics.Audio;
using Agilent.Physics.Timing;
using Agilent.Physics.NativeWrapper;
using System.Threading;

namespace HADS
{
  public class uWaveSAFrontEnd2 : RFSAFrontEnd2
  {
    //Switches and Latches
    protected static uint Band1 = 1;
    protected static uint Band2 = 1;
    protected static uint Band3 = 1;
    protected static uint Band4 = 1;
    protected static uint ExtMixLoX1 = 4609;
    protected static uint ExtMixLoX2 = 6657;
    protected static uint Band0ShiftRegister = 66826;
    protected static uint Band1ShiftRegister = 0x508;
    protected static uint Band2ShiftRegister = 0x4481;
    protected static uint Band3ShiftRegister = 0x30E;
    protected static uint Band4ShiftRegister = 0x4287;
    protected static uint ExtMixLoX1ShiftRegister = 2316;
    protected static uint ExtMixLoX2AShiftRegister = 6421;
    protected static uint ExtMixLoX2BShiftRegister = 51269;
    protected static uint ExtMixLoX2LShiftRegister = 18565;


    #region External Mixer Switching Frequency consts

    private static class ExtMixConsts
    {
      public const int CalFileBandAStartIndx = 4;
      public const int CalFileBandAStopIndx = 5;
      public const int CalFileBandBStartIndx = 6;
      public const int CalFileBandBStopIndx = 7;
      public const int FullBandStartIndx = 0;
      public const int FullBandStopIndx = 0;
      public const int BandAStartIndx = 1;
      public const int BandAStopIndx = 1;
      public const int BandBStartIndx = 2;
      public const int BandBStopIndx = 2;
    }

    #endregion

    protected BasicSwitch m_RFSwitch;

    /// <summary>
    /// The three entries are full band, Band A and Band B, in that order, as indexed by
    /// ExtMixConsts. The values are LO frequencies in Hz. Only the cal file handler rewrites
    /// entries 1 and 2.
    /// </summary>
    protected double[] m_WaimeaDoublerMinYTOLOFreq =
      new double[3] { 3.9e9, 3.9e9, 5.125e9 };

    protected double[] m_WaimeaDoublerMaxYTOLOFreq =
      new double[3] { 7.05e9, 5.175e9, 7.05e9 };

    public uWaveSAFrontEnd2()
    {
    }

    public override MixFreqBandRouteSelectEnum MixFreqBandRoute
    {
      get
      {
        // The cached route is refreshed from hardware only when ReadLatchValue is set and the
        // latch is bound. Otherwise the last value set is returned.
        if (ReadLatchValue)
        {
          if (null != SwitchControlAllLatch && SwitchControlAllLatch.Bound)
          {
            uint latched = 0;
            SwitchControlAllLatch.Get(ref latched);
            // The attenuator bits are masked off before comparing, so only the route bits decide
            // the band. Band1 through Band4 share the same value, so a latched 1 always decodes as
            // UWBand1. Any value that matches no entry falls back to RFBand0.
            latched &= m_clearAttenBits;

            if (latched == Band1)
            {
              m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand1;
            }
            else if (latched == Band2)
            {
              m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand2;
            }
            else if (latched == Band3)
            {
              m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand3;
            }
            else if (latched == Band4)
            {
              m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand4;
            }
            else if (latched == ExtMixLoX1)
            {
              m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.ExMxBandX1;
            }
            else if (latched == ExtMixLoX2)
            {
              m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.ExMxBandX2;
            }
            else
            {
              m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
            }
          }
        }
        return m_MixFreqBandRoute;
      }

      set
      {
        // The base setter stores the route first, because everything below reads
        // m_MixFreqBandRoute.
        base.MixFreqBandRoute = value;
        SetLowNoisePreampPath();

        // If no present switch, don't do anything.
        if (m_RFSwitch != null)
        {
          if (m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
          {
            m_RFSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
          }
          else
          {
            m_RFSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
          }
        }

        // The high-band preamp switch follows the preamp route only off RFBand0. Any preamp route
        // not listed leaves the switch as it was.
        if (m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
        {
          switch (m_PreampRoute)
          {
            case FESignalRoute.PreampRouteSelectEnum.Preamp:
            case FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp:
              SetHBPreampSwitch(true);
              break;

            case FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp:
            case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
              SetHBPreampSwitch(false);
              break;
          }
        }
      }
    }


    public override double[] MinLOFreqForFrontEndDoubler
    {
      get { return m_WaimeaDoublerMinYTOLOFreq; }
    }

    public override double[] MaxLOFreqForFrontEndDoubler
    {
      get { return m_WaimeaDoublerMaxYTOLOFreq; }
    }

    public override bool HasMultipleLoDoublerPaths
    {
      get { return true; }
    }

    public override void Bind(HardwareManager hdwMgr)
    {
      base.Bind(hdwMgr);
      // The RFSwitch is optional. A missing item or one of another type leaves it null, and the
      // route setter then skips the switch.
      this.m_RFSwitch = hdwMgr.GetHardware("RFSwitch") as BasicSwitch;

      BasicCalFile extmix2XcalFile = AlignDataFactory.Instance.GetCalFile("ExtMix2XPathBandWidths") as BasicCalFile;
      if (null != extmix2XcalFile)
      {
        // The handler is attached only when the cal file exists. Without it, the LO limits stay at
        // their initial values.
        extmix2XcalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMix2XBandWidthRowChanged);
      }
    }

    public override uint GetFERouteLatchSetting(
     FESignalRoute.ECalRouteSelectEnum eCalRoute,
     FESignalRoute.PreampRouteSelectEnum preampRoute,
     FESignalRoute.ElecAttenRouteSelectEnum eAttenRoute,
     MixFreqBandRouteSelectEnum mixBand)
    {
      uint latchSetting = 0;

      if (mixBand == MixFreqBandRouteSelectEnum.RFBand0)
      {
        latchSetting = base.GetFERouteLatchSetting(eCalRoute, preampRoute, eAttenRoute, mixBand);
      }
      else
      {
        // ExMxBandX2A and ExMxBandX2B share the ExMxBandX2 latch value, while the shift register
        // setting has distinct values for them.
        switch (mixBand)
        {
          case MixFreqBandRouteSelectEnum.UWBand1:
            latchSetting = Band1;
            break;
          case MixFreqBandRouteSelectEnum.UWBand2:
            latchSetting = Band2;
            break;
          case MixFreqBandRouteSelectEnum.UWBand3:
            latchSetting = Band3;
            break;
          case MixFreqBandRouteSelectEnum.UWBand4:
            latchSetting = Band4;
            break;
          case MixFreqBandRouteSelectEnum.ExMxBandX1:
            latchSetting = ExtMixLoX1;
            break;
          case MixFreqBandRouteSelectEnum.ExMxBandX2:
          case MixFreqBandRouteSelectEnum.ExMxBandX2A:
          case MixFreqBandRouteSelectEnum.ExMxBandX2B:
            latchSetting = ExtMixLoX2;
            break;
        }
      }

      return latchSetting;
    }

    protected override uint GetFERouteLatchSetting()
    {
      uint latchSetting = 0;

      if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
      {
        latchSetting = base.GetFERouteLatchSetting();
      }
      else
      {
        latchSetting = GetFERouteLatchSetting(ECalRoute, PreampRoute,
          ElecAttenRoute, MixFreqBandRoute);
      }
      return latchSetting;
    }

    protected override void SetFEControlLatches()
    {
      base.SetFEControlLatches();

      // The base latches are set first, and then the second switch latch is set for the non-RF
      // routes.
      uint fe2RouteVal = GetFERouteShiftRegisterLatchSetting();
      // The shift register is written only when the value changes and the route is a microwave or
      // external mixer band. m_FeRouteRF2 is updated only after a write, so a skipped write keeps
      // the old cached value.
      if (m_FeRouteRF2 != fe2RouteVal && null != SwitchControl2AllLatch && SwitchControl2AllLatch.Bound &&
        m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
      {
        SwitchControl2AllLatch.Set(fe2RouteVal);
        if (m_settlingTimeInMilliSecs > 0)
          HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(m_settlingTimeInMilliSecs * 1000.0));
        m_FeRouteRF2 = fe2RouteVal;
      }
    }

    protected override uint GetFERouteShiftRegisterLatchSetting()
    {
      uint latchSetting = 0;

      if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
      {
        latchSetting = Band0ShiftRegister;
      }
      else
      {
        switch (m_MixFreqBandRoute)
        {
          case MixFreqBandRouteSelectEnum.UWBand1:
            latchSetting = Band1ShiftRegister;
            break;
          case MixFreqBandRouteSelectEnum.UWBand2:
            latchSetting = Band2ShiftRegister;
            break;
          case MixFreqBandRouteSelectEnum.UWBand3:
            latchSetting = Band3ShiftRegister;
            break;
          case MixFreqBandRouteSelectEnum.UWBand4:
            latchSetting = Band4ShiftRegister;
            break;
          case MixFreqBandRouteSelectEnum.ExMxBandX1:
            latchSetting = ExtMixLoX1ShiftRegister;
            break;
          case MixFreqBandRouteSelectEnum.ExMxBandX2:
            latchSetting = ExtMixLoX2LShiftRegister;
            break;
          case MixFreqBandRouteSelectEnum.ExMxBandX2A:
            latchSetting = ExtMixLoX2AShiftRegister;
            break;
          case MixFreqBandRouteSelectEnum.ExMxBandX2B:
            latchSetting = ExtMixLoX2BShiftRegister;
            break;
        }
      }
      return latchSetting;
    }

    /// <summary>
    /// Cal file rows 4 through 7 map onto the LO limit arrays. Index 0 is the full band, 1 is Band
    /// A and 2 is Band B. Any other row index is ignored. The arrays are changed in place, so
    /// callers holding the arrays returned by the Min/Max properties see the new limits.
    /// </summary>
    void ExtMix2XBandWidthRowChanged(object sender, CalFileChangedEventArgs e)
    {
      int index = e.Index;
      double value = e.Value;

      switch (index)
      {
        case ExtMixConsts.CalFileBandAStartIndx:
          {
            // The Band A start in the cal file is an RF frequency, and half of it becomes the
            // doubled LO limit. It is clamped up to twice the full-band minimum, so the Band A
            // minimum LO never falls below the full-band minimum. Example: a cal value of 7.0e9 is
            // raised to 7.8e9, which stores 3.9e9.
            if (value < (m_WaimeaDoublerMinYTOLOFreq[0] * 2))
              value = m_WaimeaDoublerMinYTOLOFreq[0] * 2;
            m_WaimeaDoublerMinYTOLOFreq[ExtMixConsts.BandAStartIndx] = value * 0.5;
          }
          break;

        case ExtMixConsts.CalFileBandAStopIndx:
          m_WaimeaDoublerMaxYTOLOFreq[ExtMixConsts.BandAStopIndx] = value * 0.5;
          break;

        case ExtMixConsts.CalFileBandBStartIndx:
          m_WaimeaDoublerMinYTOLOFreq[ExtMixConsts.BandBStartIndx] = value * 0.5;
          break;

        case ExtMixConsts.CalFileBandBStopIndx:
          // The Band B stop is clamped down to twice the full-band maximum LO, so Band B never
          // exceeds the full-band limit. Example: a cal value of 15e9 is clipped to 14.1e9, which
          // stores 7.05e9.
          if (value > (m_WaimeaDoublerMaxYTOLOFreq[0] * 2))
            value = m_WaimeaDoublerMaxYTOLOFreq[0] * 2;
          m_WaimeaDoublerMaxYTOLOFreq[ExtMixConsts.BandBStopIndx] = value * 0.5;
          break;
      }
    }

  } // class uWaveSAFrontEnd2


  //*************************************************************************************************

  /// <summary>
  /// Class used to manage hardware settling time need not associated with RF tuning.
  /// </summary>
  public class HadsHardwareSettling
  {
    static HadsHardwareSettling()
    {
      m_Instance = new HadsHardwareSettling();
    }

    private HadsHardwareSettling()
    {
      m_MaxSettleTimeCounts = 0;
      m_VbwSettlingTimeCounts = 0;
      m_RbwSettlingTimeCounts = 0;
      m_SettlingExpirationTimeCounts = 0;
      m_NonRbwExpirationTimeCounts = 0;

      // this time will be used for catching any possible degenerate cases
      m_MaxSettleTimeCounts = (uint)(60 * TimeBase.TimeBaseFreq);
    }

    public static HadsHardwareSettling Instance { get { return m_Instance; } }

    /// <summary>
    /// RBW settling time required by external settling circuitry.
    /// </summary>
    public double RBWSettlingTimeSec
    {
      get { return m_RbwSettlingTimeSec; }
      set
      {
        double tbf = TimeBase.TimeBaseFreq;
        m_RbwSettlingTimeSec = value;
        // The seconds value is converted to timebase counts and truncated. Example: 1 ms at a 10
        // MHz timebase gives 10000 counts. The expiration is recalculated at once so the RBW time
        // takes effect.
        m_RbwSettlingTimeCounts = (uint)(value * tbf);
        RecalculateSettlingExpirationTimeCounts(/*rbw active*/true);
      }
    }

    /// <summary>
    /// VBW settling time required by external settling circuitry.
    /// </summary>
    public double VBWSettlingTimeSec
    {
      get { return m_VbwSettlingTimeSec; }
      set
      {
        double tbf = TimeBase.TimeBaseFreq;
        m_VbwSettlingTimeSec = value;
        m_VbwSettlingTimeCounts = (uint)(value * tbf);
      }
    }

    /// <summary>
    /// Method to allow outside routines to enter settling time on demand.
    /// Expiration time will be independent of tuning time (no extra settling
    /// time added to delay if current tuning takes longer than settling time.
    /// At the end of the tuning process, the CPU timer will be sampled and
    /// extra settling time will be added (if needed) to meet the expiration time.
    /// </summary>
    public void QueueSettlingTimemSec(uint settlingTime)
    {
      // The milliseconds are multiplied in uint arithmetic, so values above about 4.29 million ms
      // wrap around.
      QueueSettlingTimeuSec(settlingTime * 1000u);
    }

    /// <summary>
    /// Method to allow outside routines to enter settling time on demand.
    /// Expiration time will be independent of tuning time (no extra settling
    /// time added to delay if current tuning takes longer than settling time.
    /// At the end of the tuning process, the CPU timer will be sampled and
    /// extra settling time will be added (if needed) to meet the expiration time.
    /// </summary>
    public void QueueSettlingTimeuSec(uint settlingTime)
    {
      System.Threading.Monitor.Enter(this);
      // The expiration is an absolute time, so overlapping requests are not added together. The
      // latest expiration wins.
      ulong expTime = CalculateAbsoluteCountsFromuS(settlingTime);

      // we want to store largest expiration time encountered,
      // external (non-tune dependent) settling delays should be fixed
      // length so there should not be many changes in the expiration
      // value but even if that occurs we want to just use the largest.
      if (expTime > m_NonRbwExpirationTimeCounts)
      {
        m_NonRbwExpirationTimeCounts = expTime;
      }
      m_SettlePending = true;
      System.Threading.Monitor.Exit(this);
    }

    /// <summary>
    /// Cause the executing thread to wait for an HW settling time before returning
    /// </summary>
    public void WaitForSettling(bool isVbwActive)
    {
      WaitForSettling(isVbwActive, true);
    }

    /// <summary>
    /// Cause the executing thread to wait for an HW settling time before returning
    /// </summary>
    public void WaitForSettling(bool isVbwActive, bool isRbwActive)
    {
      ulong settlingInProgressTime = 0;

      // Recalculating sets m_SettlePending, so the pending branch below always runs.
      RecalculateSettlingExpirationTimeCounts(isRbwActive);

      if (m_SettlePending)
      {
        ulong timeNow = CalculateAbsoluteCountsFromuS(0);
        // An expiration already in the past contributes zero rather than wrapping the unsigned
        // subtraction.
        if (m_SettlingExpirationTimeCounts > timeNow)
          settlingInProgressTime = m_SettlingExpirationTimeCounts - timeNow;
      }

      // we want to add in the VBW settling time even if we have already settled
      // from the queued expiration time.  The VBW settling is present iff the
      // VBW is active, but not vs. the measurement action (ASWP0, ASWP1).
      if (isVbwActive)
      {
        settlingInProgressTime += m_VbwSettlingTimeCounts;
      }

      if (settlingInProgressTime > m_MaxSettleTimeCounts)
      {
        PhysicsTrace.Trace(TraceEventType.Critical, "HadsHardwareSettling.WaitForSettling() - Queued settling time exceeds limits, clipping");
        settlingInProgressTime = m_MaxSettleTimeCounts;
      }

      // The wait is converted from counts back to seconds.
      SystemTimer.Tarry(settlingInProgressTime / (double)TimeBase.TimeBaseFreq);

      // we want to just clear the count (especially for VBW active counts)
      m_SettlingExpirationTimeCounts = 0;
      m_SettlePending = false;
    }

    /// <summary>
    /// Calculates the elapsed settling time from "now" for external settling circuitry
    /// </summary>
    public double CurrentSettlingTimeSec(bool isVbwActive)
    {
      return CurrentSettlingTimeSec(isVbwActive, true);
    }

    /// <summary>
    /// Calculates the elapsed settling time from "now" for external settling circuitry
    /// </summary>
    public double CurrentSettlingTimeSec(bool isVbwActive, bool isRbwActive)
    {
      long settlingInProgressTime = 0;

      RecalculateSettlingExpirationTimeCounts(isRbwActive);

      if (m_SettlePending)
      {
        ulong timeNow = CalculateAbsoluteCountsFromuS(0);
        // The subtraction is unsigned and then cast to a signed value, so a past expiration
        // becomes negative and is clamped to zero below.
        settlingInProgressTime = (long)(m_SettlingExpirationTimeCounts - timeNow);

        // cover the case where the expiration time was in the past
        if (settlingInProgressTime < 0)
          settlingInProgressTime = 0;
      }

      // we want to add in the VBW settling time even if we have already settled
      // from the queued expiration time.  The VBW settling is present iff the
      // VBW is active, but not vs. the measurement action (ASWP0, ASWP1).
      if (isVbwActive)
      {
        settlingInProgressTime += m_VbwSettlingTimeCounts;
      }

      if (settlingInProgressTime > m_MaxSettleTimeCounts)
      {
        PhysicsTrace.Trace(TraceEventType.Critical, "HadsHardwareSettling.CurrentSettlingTimeSec() - Remaining settling time exceeds limits, clipping");
        settlingInProgressTime = (long)m_MaxSettleTimeCounts;
      }

      return (settlingInProgressTime / (double)TimeBase.TimeBaseFreq);
    }

    #region Private internals
    private void RecalculateSettlingExpirationTimeCounts(bool isRbwActive)
    {
      // The lock keeps the two expiration fields consistent with QueueSettlingTimeuSec on other
      // threads.
      System.Threading.Monitor.Enter(this);

      ulong timeNow = CalculateAbsoluteCountsFromuS(0);

      // The non-RBW expiration is pulled forward to now, so the RBW time is always counted from
      // the present and never from a stale past expiration.
      if (timeNow > m_NonRbwExpirationTimeCounts)
      {
        m_NonRbwExpirationTimeCounts = timeNow;
      }

      m_SettlingExpirationTimeCounts = m_NonRbwExpirationTimeCounts;

      if (isRbwActive)
        m_SettlingExpirationTimeCounts += m_RbwSettlingTimeCounts;

      m_SettlePending = true;

      System.Threading.Monitor.Exit(this);
    }

    private ulong CalculateAbsoluteCountsFromuS(uint extraMicroSeconds)
    {
      long timeCounts = TimeBase.TimeBaseCount;

      // The extra time is truncated to whole counts. Example: 250 µs at 10 MHz gives 2500 counts.
      uint extTimeConts = (uint)((double)TimeBase.TimeBaseFreq * extraMicroSeconds * 1e-6);

      return (ulong)timeCounts + extTimeConts;
    }

    private double ConvertCountToSec(ulong count)
    {
      long tbf = TimeBase.TimeBaseFreq;
      return (count / (double)tbf);
    }

    private bool m_SettlePending;
    private static HadsHardwareSettling m_Instance;

    private uint m_MaxSettleTimeCounts;

    private uint m_VbwSettlingTimeCounts;
    private double m_VbwSettlingTimeSec;

    private uint m_RbwSettlingTimeCounts;
    private double m_RbwSettlingTimeSec;

    private ulong m_SettlingExpirationTimeCounts;
    private ulong m_NonRbwExpirationTimeCounts;
    #endregion
  }
}//namespace
