using Agilent.Physics;
using Agilent.Physics.Parameter;
using Agilent.Physics.Timing;

namespace HADS.SigAcq
{
    /// <summary>
    /// Classs IfBwSwitchingGainEconUW is designed for IF bandwidth switching gain adjustment.
    /// </summary>
    /// <remarks>
    /// The calibration routes the internal calibrator through RF band 0, sets the AIF var
    /// attenuator to 0 dB and tunes the synthesizer, so that the IF bandwidth switching gain
    /// can be measured while the normal operational configuration is saved and recalled.
    /// </remarks>

    public class IfBwSwitchingGainEconUW : IfBwSwitchingGain
    {
        #region Private member variables

        private RFCalInputSwitch m_RFCalInputSwitch;
        private EconomyUWaveSAFrontEndRev1 m_FrontEnd;
        private CalSignalsLite m_CalSignal;
        private DoubleVCOSynthesizer m_synth;
        private Gain m_MechAtt;
        private ToronadoDigitalIf m_Dif;
        private SecondLO m_SecondLO;
        private LOFilterOnFrontEnd m_LOFilterOnFrontEnd;
        private BasicSwitch.PositionEnum currentRfinput;
        private MixFreqBandRouteSelectEnum currentMixFreqBand;
        private int currentSegIndex;
        private FESignalRoute.PreampRouteSelectEnum currentPreampRount;
        private Gain m_AifVarAttenuator;
        private double currentMachAtt;
        private uint Current_Invq;
        private double currentAifVarAtt;
        #endregion


        /// <summary>
        /// Default constructor
        /// </summary>
        public IfBwSwitchingGainEconUW()
        {
            // m_AmplitudeDelta is set to 0.1 for this board; the base class decides how it is
            // applied.
            m_AmplitudeDelta = 0.1;
        }

        /// <summary>
        /// Binds hardware.
        /// </summary>
        /// <param name="hwMgr">Hardware manager to use.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            m_RFCalInputSwitch = hwMgr.GetHardware("RFCalInputSwitch") as RFCalInputSwitch;
            m_FrontEnd = hwMgr.GetHardware("FrontEnd") as EconomyUWaveSAFrontEndRev1;
            m_CalSignal = hwMgr.GetHardware("CalSignals") as CalSignalsLite;
            m_synth = hwMgr.GetHardware("Synthesizer") as DoubleVCOSynthesizer;
            m_MechAtt = hwMgr.GetHardware("MechAttenuator") as Gain;
            m_Dif = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLO;
            m_LOFilterOnFrontEnd = hwMgr.GetHardware("LOFilterOnFrontEnd") as LOFilterOnFrontEnd;
            m_AifVarAttenuator = hwMgr.GetHardware("AifVarAttenuator") as Gain;
            base.Bind(hwMgr);

        }

        #region pulicly methods
        /// <summary>
        /// decoupling common hardare resource from front end switch since the IFGain calibration also utilize some hardware, such as
        /// Synthesizer, front end input route, cal source without mix down, via this method we can achieve IF Gain calibration and daily
        /// operation at the same time.
        /// </summary>
        public override void EnableCalibaratorForFastAlingment()
        {
            m_FrontEnd.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
            m_FrontEnd.EnableCalibratorForFastAlign();

            m_LOFilterOnFrontEnd.RouteLOFilter(0);

            m_AifVarAttenuator.CurrentValueInDB = 0.0;

            // Negative band locks release any band or LO band lock, and the tracking generator is
            // turned off, so Tune picks its own band for the 50 MHz calibration frequency.
            m_synth.BandLock = -1;
            m_synth.LOBandLock = -1;
            m_synth.TGState = false;
            m_synth.Tune(50e6);
            // Some hardware has no second LO, so Bind leaves this field null and the step is
            // skipped.
            if (m_SecondLO != null)
            {
                double f = 4000.0e6;
                m_SecondLO.SetupSecondLOFreq(f);
            }
            // The 2 ms pause gives the rerouted front end and the newly tuned synthesizer and
            // second LO time to settle before any acquisition starts.
            SystemTimer.Tarry(0.002);
        }

        /// <summary>
        /// Saves the states changed in IF Bw Gain Alignment.
        /// </summary>
        public override void saveCurrentState()               // to protect normal operational config
        {
            currentRfinput = m_RFCalInputSwitch.SwitchPosition;
            currentMixFreqBand = m_FrontEnd.MixFreqBandRoute;
            currentSegIndex = m_LOFilterOnFrontEnd.CurrentSegIndex;
            currentPreampRount = m_FrontEnd.PreampRoute;
            currentMachAtt = m_MechAtt.CurrentValueInDB;
            currentAifVarAtt = m_AifVarAttenuator.CurrentValueInDB;
            Current_Invq = m_Dif.InvQ;
            m_synth.SaveSynthesizerState();
        }

        /// <summary>
        /// Recalls the states changed in IF Bw Gain Alignment.
        /// </summary>
        public override void RecallCurrentState()           // to protect normal operational config
        {
            // The calibrator is disabled before the saved routes are restored, so the fast-align
            // path is never left active on top of the recalled front-end configuration.
            m_FrontEnd.DisableCalibratorForFastAlign();
            m_RFCalInputSwitch.SwitchPosition = currentRfinput;
            m_FrontEnd.MixFreqBandRoute = currentMixFreqBand;
            m_LOFilterOnFrontEnd.RouteLOFilter(currentSegIndex);
            m_FrontEnd.PreampRoute = currentPreampRount;
            m_MechAtt.CurrentValueInDB = currentMachAtt;
            m_AifVarAttenuator.CurrentValueInDB = currentAifVarAtt;
            m_synth.RecallSynthesizerState();
            if (m_SecondLO != null)
            {
                // The second LO is retuned from segment 0 of the recalled synthesizer state, so
                // RecallSynthesizerState must run first or the old 4 GHz alignment setting would
                // remain.
                m_SecondLO.SetupSecondLOFreq(m_synth.m_SegmentsInfo[0].VariableSecondLOFreq);
            }
            SystemTimer.Tarry(0.002);
            // InvQ is restored last, after the settling pause; saveCurrentState must have run
            // beforehand or this writes the default of zero.
            m_Dif.InvQ = Current_Invq;
        }

        /// <summary>
        /// Adjust settings of sacq for alignment
        /// </summary>
        /// <param name="alignConfig">SacqConifg for alignment</param>
        public override void AdjustSettingInAcq(SacqIQConfig alignConfig)
        {
            alignConfig.TriggerConfig.UseSettled = false;
        }
        #endregion

    }

}
