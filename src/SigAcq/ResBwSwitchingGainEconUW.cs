/*
 * Specializes the base resolution-bandwidth gain measurement for an economy microwave front end by
 * filling the hooks that base getGainError calls in a fixed order: saveCurrentState before any
 * routing change, EnableCalibaratorForFastAlingment after dither and route are set,
 * AdjustSettingInAcq on the acquisition config, and RecallCurrentState in its finally block. The
 * fields below hold the snapshot taken by saveCurrentState, and RecallCurrentState writes them
 * back.
 */
using Agilent.Physics.Abstract;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Datums;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics.RFModel;
using HADS;
using HADS.AifSignalRouteEnums;


namespace HADS.SigAcq
{
  //  Gain compensation algorithm for non-nominal resolution bandwidths.
  //  This class is specialized for Economy Microwave based front-end.
  public class ResBwSwitchingGainEconUW : ResBwSwitchingGain
  {
    private RFCalInputSwitch m_RFCalInputSwitch;
    private EconomyUWaveSAFrontEndRev1 m_FrontEnd;
    private CalSignalsLite m_CalSignal;
    private DoubleVCOSynthesizer m_synth;
    private Gain m_MechAtt;
    private BasicSwitch.PositionEnum currentRfinput;
    private MixFreqBandRouteSelectEnum currentMixFreqBand;
    private HADS.FESignalRoute.PreampRouteSelectEnum currentPreampRount;
    double currentMachAtt;
    private LOFilterOnFrontEnd m_LOFilterOnFrontEnd;
    private SecondLO m_SecondLO;
    private Gain m_AifVarAttenuator;
    int currentSegIndex;
    double currentAifVarAtt;

    //Hads 3.17
    public ResBwSwitchingGainEconUW()
      : base()
    {
      nedFirSegCheck = true;
    }

    /// <summary>
    /// Hardware is looked up before base.Bind; because of the as casts, a missing or differently
    /// typed entry leaves its field null, and only m_SecondLO is checked for null later.
    /// </summary>
    public override void Bind(HardwareManager hwMgr)
    {
      m_RFCalInputSwitch = hwMgr.GetHardware("RFCalInputSwitch") as RFCalInputSwitch;
      m_FrontEnd = hwMgr.GetHardware("FrontEnd") as
        EconomyUWaveSAFrontEndRev1;
      m_CalSignal = hwMgr.GetHardware("CalSignals")
        as CalSignalsLite;
      m_synth = hwMgr.GetHardware("Synthesizer") as
        DoubleVCOSynthesizer;
      m_MechAtt = hwMgr.GetHardware("MechAttenuator") as Gain;
      m_LOFilterOnFrontEnd = hwMgr.GetHardware("LOFilterOnFrontEnd")
        as LOFilterOnFrontEnd;

      m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLO;
      m_AifVarAttenuator = hwMgr.GetHardware("AifVarAttenuator") as Gain;

      base.Bind(hwMgr);
    }
    /// <summary>
    /// Goes through the one-argument base overload, which passes false, so the internal sweep is
    /// turned off for the whole measurement.
    /// </summary>
    public override double getGainError(Agilent.Physics.AbortHandler abortHandler)
    {
      return base.getGainError(abortHandler);
    }
    /// <summary>
    /// Every front-end, attenuator and synthesizer change made here is undone by
    /// RecallCurrentState.
    /// </summary>
    public override void EnableCalibaratorForFastAlingment()
    {
      m_FrontEnd.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
      m_FrontEnd.EnableCalibratorForFastAlign();

      m_LOFilterOnFrontEnd.RouteLOFilter(0);

      m_AifVarAttenuator.CurrentValueInDB = 0;

      // set up the synthsizer
      m_synth.BandLock = -1;
      m_synth.LOBandLock = -1;
      m_synth.TGState = false;
      // set tracking generator state to OFF for faster tune time
      m_synth.Tune(50e6);

      // Hads 3.18 X series 1875 sweep on wide lo path improvment
      //Set the 2nd LO frequency as high as possible 
      //prior to the acquisition on a gain compensation path
      if (m_SecondLO != null)
      {
        double highVCO2LO = 4.000e9;
        m_SecondLO.SetupSecondLOFreq(highVCO2LO);
      }

      // Waits 0.002 s after the routing and tuning changes before the base class starts acquiring.
      SystemTimer.Tarry(0.002);
    }

    /// <summary>
    /// The switch, routes, attenuator values and synthesizer state captured here are what
    /// RecallCurrentState restores.
    /// </summary>
    public override void saveCurrentState()
    {
      currentRfinput = m_RFCalInputSwitch.SwitchPosition;
      currentMixFreqBand = m_FrontEnd.MixFreqBandRoute;
      currentSegIndex = m_LOFilterOnFrontEnd.CurrentSegIndex;
      currentPreampRount = m_FrontEnd.PreampRoute;
      currentMachAtt = m_MechAtt.CurrentValueInDB;
      currentAifVarAtt = m_AifVarAttenuator.CurrentValueInDB;
      m_synth.SaveSynthesizerState();
    }

    public override void RecallCurrentState()
    {
      // The calibrator is disabled before the saved switch position and routes are written back.
      m_FrontEnd.DisableCalibratorForFastAlign();
      m_RFCalInputSwitch.SwitchPosition = currentRfinput;
      m_FrontEnd.MixFreqBandRoute = currentMixFreqBand;
      m_LOFilterOnFrontEnd.RouteLOFilter(currentSegIndex);
      m_FrontEnd.PreampRoute = currentPreampRount;
      m_MechAtt.CurrentValueInDB = currentMachAtt;
      m_AifVarAttenuator.CurrentValueInDB = currentAifVarAtt;

      //Hads 3.18 X series 1875 sweep on wide lo path improvment
      //restore the 2nd LO setting back.
      m_synth.RecallSynthesizerState();
      if (m_SecondLO != null)
      {
        // Runs after the synthesizer state is recalled, so the second LO returns to the first
        // segment's variable frequency instead of the 4 GHz set for the acquisition.
        m_SecondLO.SetupSecondLOFreq(m_synth.m_SegmentsInfo[0].VariableSecondLOFreq);
      }

      SystemTimer.Tarry(0.002);
    }

    /// <summary>
    /// Base sets UseSettled to true. The bandwidth acquisition reuses the same config object, so it
    /// also runs with false.
    /// </summary>
    public override void AdjustSettingInAcq(SacqBucketConfig alignConfig)
    {
      alignConfig.TriggerConfig.UseSettled = false;
    }
  }
}
