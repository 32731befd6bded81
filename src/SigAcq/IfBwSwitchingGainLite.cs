/*
 * Caches an IF bandwidth switching gain error and measures it again only when the cached entry has
 * expired. getGainError builds a key from the current acquisition and AIF settings, and on a miss
 * or expiry saves the front end, attenuator, calibrator, synthesizer, digital IF and tracking
 * generator settings. It then routes the 22.5 MHz comb calibrator through RF band 0, lets the base
 * class measure, and caches the result. A finally block puts every saved setting back, whether or
 * not the measurement succeeded. Bind must run before getGainError, and Clear empties the cache
 * together with the base state.
 */
using System;
using System.Collections;

using Agilent.Physics;
using Agilent.Physics.Parameter;
using Agilent.Physics.Timing;

namespace HADS.SigAcq
{
    /// <summary>
    /// Classs IfBwSwitchingGainLite is designed for IF bandwidth switching gain adjustment.
    /// </summary>
    /// <remarks>
    /// The gain error is measured with the 22.5 MHz comb calibration signal through RF band 0,
    /// and cached per IF bandwidth, AIF signal route, dither mode and AIF var attenuation.
    /// A cached value is measured again once its alignment interval has expired.
    /// </remarks>

    public class IfBwSwitchingGainLite : IfBwSwitchingGain
    {
        #region Private member variables
        private SacqIQGenerator m_IQGenerator;
        private SAAifSignalRoute m_AifSignalRoute;
        private AlignmentSequenceGenerator m_SequenceGenerator;
        private GainCompensator m_GainCompensator;
        private IFFreqRespCompensator m_IFFreqRespCompensator;
        private RFCalInputSwitch m_RFCalInputSwitch;
        private SAFrontEndLite m_FrontEnd;
        private CalSignalsLite m_CalSignal;
        private SynergyVCOSynthesizer m_synthSynergyVCO;
        private DoubleVCOLiteSynthesizer m_synthDoubleVCO;
        private Gain m_MechAtt;
        private Gain m_ElecAtt;
        private ToronadoDigitalIf m_Dif;
        private SecondLO m_SecondLO;

        /// <summary>
        /// Maps each HashtableKey to the BandwidthInfo measured for that combination of settings;
        /// it is created in the constructor and emptied only by Clear.
        /// </summary>
        private System.Collections.Hashtable m_SavedGains = null;

        private TrackingGeneratorLite m_TrackingGeneratorLite;

        /// <summary>
        /// TimeSpan normalizes the 600 seconds to 10 minutes; each new BandwidthInfo is built with
        /// this interval.
        /// </summary>
        private readonly TimeSpan sm_AlignInterval = new TimeSpan(0, 0, 600);   // 600 seconds

        #endregion


        /// <summary>
        /// Default constructor
        /// </summary>
        public IfBwSwitchingGainLite()
        {
            m_SavedGains = new Hashtable();
            m_AmplitudeDelta = 0.1;
        }

        /// <summary>
        /// Binds hardware.
        /// </summary>
        /// <param name="hwMgr">Hardware manager to use.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
            m_IQGenerator = hwMgr.GetHardware("SacqIQGenerator") as SacqIQGenerator;
            m_SequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
            m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_IFFreqRespCompensator = hwMgr.GetHardware("IFFreqRespCompensator") as IFFreqRespCompensator;
            m_RFCalInputSwitch = hwMgr.GetHardware("RFCalInputSwitch") as RFCalInputSwitch;
            m_FrontEnd = hwMgr.GetHardware("FrontEnd") as SAFrontEndLite;
            m_CalSignal = hwMgr.GetHardware("CalSignals") as CalSignalsLite;
            // Both fields come from the same "Synthesizer" object, and 'as' yields null for a type
            // that does not match; getGainError uses the SynergyVCO field whenever it is non-null
            // and otherwise the DoubleVCOLite one.
            m_synthSynergyVCO = hwMgr.GetHardware("Synthesizer") as SynergyVCOSynthesizer;
            m_synthDoubleVCO = hwMgr.GetHardware("Synthesizer") as DoubleVCOLiteSynthesizer;
            m_MechAtt = hwMgr.GetHardware("MechAttenuator") as Gain;
            m_ElecAtt = hwMgr.GetHardware("ElecAttenuator") as Gain;
            m_Dif = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLO;
            m_TrackingGeneratorLite = hwMgr.GetHardware("TrackingGenerator") as TrackingGeneratorLite;
            base.Bind(hwMgr);
        }

        #region pulicly methods

        /// <summary>
        /// Drops every cached gain error so each key is measured again on its next request.
        /// </summary>
        public override void Clear()
        {
            m_SavedGains.Clear();
            base.Clear();
        }

        /// <summary>
        /// Takes measurement of Gain error relative to tracking BW
        /// </summary>
        /// <param name="abortHandler">Abort handler.</param>
        /// <returns>gain error.</returns>
        public override double getGainError(AbortHandler abortHandler)
        {
            // issue sacq for getting gain error.
            SacqIQConfig alignConfig = m_IQGenerator.CurrentConfig as SacqIQConfig;
            SacqIQResult alignResult = m_IQGenerator.CurrentResult as SacqIQResult;

            Agilent.Physics.ADCDitherMode aifDitherMode = m_AifSignalRoute.AifDitherMode;
            HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum aifInputPath = m_AifSignalRoute.AifSignalRoute;
            // The cast truncates toward zero, so 6.7 dB and 6.2 dB both give 6 and share one cache
            // entry.
            int varAttenValue = (int)m_AifSignalRoute.AifVarAttenInDB;

            // The key uses the bandwidth the generator previews for the current config rather than
            // the requested IfBw, so two requests that resolve to the same bandwidth share a
            // cached value.
            double bw =
                m_IQGenerator.PreviewIfBandwidth(alignConfig.IfBw, alignConfig.SampleTime, alignConfig.IfBwType,
                                                 alignConfig.IfWideMax, alignConfig.IFType,
                                                 alignConfig.ArbitrarySampleRate);

            HashtableKey key = new HashtableKey(bw, aifInputPath, aifDitherMode, varAttenValue);
            BandwidthInfo bandwidthInfo = (BandwidthInfo)m_SavedGains[key];
            // A key seen for the first time gets a fresh entry; that entry is stored only after
            // the measurement below, whether it succeeds or fails.
            if (bandwidthInfo == null)
            {
                bandwidthInfo = new BandwidthInfo(sm_AlignInterval);
            }

            // When the entry has not expired, the whole save, configure and restore sequence is
            // skipped and the cached Delta is returned.
            if (bandwidthInfo.Expired)
            {
                //save additional states
                AlignmentSequenceGenerator.AlignmentSequenceTypes sequenceType = m_SequenceGenerator.AlignmentSequence;
                // The alignment sequence settings and InvQ are saved and restored here even though
                // this method never sets them, so any change made during the base measurement is
                // undone.
                bool alignState = m_SequenceGenerator.EnableAlignmentSequence;
                BasicSwitch.PositionEnum rfCalSwitchValue = m_RFCalInputSwitch.SwitchPosition;
                SAFrontEndLite.FETGCalSelectEnum calInputRoute = m_FrontEnd.CalInputRoute;
                MixFreqBandRouteSelectEnum mixFreqBandRoute = m_FrontEnd.MixFreqBandRoute;
                FESignalRoute.PreampRouteSelectEnum preampRoute = m_FrontEnd.PreampRoute;
                FESignalRoute.ElecAttenRouteSelectEnum elecAttenRouteSelect = m_FrontEnd.ElecAttenRoute;
                double elecAttenDB = m_ElecAtt.CurrentValueInDB;
                CalSignals.CalSignalTypes calSignalTypes = m_CalSignal.CalSignalSelection;
                uint invq = m_Dif.InvQ;
                // Assumes one of the two synthesizer fields is bound; the same null test picks the
                // synthesizer for saving, tuning and recalling.
                if (m_synthSynergyVCO != null)
                {
                    m_synthSynergyVCO.SaveSynthesizerState();
                }
                else
                {
                    m_synthDoubleVCO.SaveSynthesizerState();
                }
                bool cal5GHzState = m_CalSignal.CalSignalState;
                double mechAttenDB = m_MechAtt.CurrentValueInDB;
                uint tgAtten = 0;
                HADS.TrackingGeneratorEnums.FrequencyBandEnum tgBand = HADS.TrackingGeneratorEnums.FrequencyBandEnum.RFBand0;
                // Tracking generator settings are saved only when an internal TG is present,
                // enabled and RF on; otherwise the defaults below are kept, and the restore
                // applies the same test again.
                if (m_TrackingGeneratorLite != null && m_TrackingGeneratorLite.InternalTGState && m_TrackingGeneratorLite.InternalTGRFOn)
                {
                    tgBand = m_TrackingGeneratorLite.FrequencyBand;
                    tgAtten = (uint)m_TrackingGeneratorLite.AttenuatorValue;
                }
                try
                {
                    // The measurement route is the cal input through band 0 with the preamp and
                    // electronic attenuator bypassed, 10 dB mechanical attenuation and 0 dB
                    // electronic attenuation.
                    m_RFCalInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed; //always close rf cal switch
                    m_FrontEnd.CalInputRoute = SAFrontEndLite.FETGCalSelectEnum.CalInput;
                    m_FrontEnd.PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
                    m_FrontEnd.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0; //always use band 0 for this alignment
                    // Set before the calibrator is switched on, so the comb meets 10 dB of
                    // mechanical attenuation from the moment it is enabled.
                    m_MechAtt.CurrentValueInDB = 10;
                    m_FrontEnd.ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
                    m_ElecAtt.CurrentValueInDB = 0;
                    m_CalSignal.CalSignalSelection = CalSignals.CalSignalTypes.Cal22pt5MHzComb;
                    m_CalSignal.CalSignalState = true;

                    // Clearing both band locks and the TG state before tuning to 22.5 MHz lets the
                    // synthesizer pick its own band for the comb frequency.
                    if (m_synthSynergyVCO != null)
                    {
                        m_synthSynergyVCO.BandLock = -1;
                        m_synthSynergyVCO.LOBandLock = -1;
                        m_synthSynergyVCO.TGState = false;
                        m_synthSynergyVCO.Tune(22.5e6);
                    }
                    else
                    {
                        m_synthDoubleVCO.BandLock = -1;
                        m_synthDoubleVCO.LOBandLock = -1;
                        m_synthDoubleVCO.TGState = false;
                        m_synthDoubleVCO.Tune(22.5e6);
                    }
                    if (m_SecondLO != null)
                    {
                        double f = 3625e6;
                        m_SecondLO.SetupSecondLOFreq(f);
                    }
                    // With the TG active, it is moved to band 0 at attenuator value 50 for the
                    // measurement.
                    if (m_TrackingGeneratorLite != null && m_TrackingGeneratorLite.InternalTGState && m_TrackingGeneratorLite.InternalTGRFOn)
                    {
                        m_TrackingGeneratorLite.FrequencyBand = HADS.TrackingGeneratorEnums.FrequencyBandEnum.RFBand0;
                        m_TrackingGeneratorLite.AttenuatorValue = 50;
                    }

                    // The entry is stored and its time stamped only after the base measurement
                    // returns, so an abort or error never marks it as fresh.
                    bandwidthInfo.Delta = base.getGainError(abortHandler);

                    m_SavedGains[key] = bandwidthInfo;
                    bandwidthInfo.StampTime();
                }
                catch (Exception)
                {
                    // On failure a zero Delta is cached and ResetTime is called in place of
                    // StampTime before the exception is rethrown; the finally block still restores
                    // the hardware.
                    bandwidthInfo.Delta = 0;
                    m_SavedGains[key] = bandwidthInfo;
                    bandwidthInfo.ResetTime();
                    throw;
                }
                finally
                {
                    // teardown
                    m_SequenceGenerator.AlignmentSequence = sequenceType;
                    // Restores the settings in roughly the reverse of their setup, with the
                    // calibrator switched off before its selection is put back.
                    m_SequenceGenerator.EnableAlignmentSequence = alignState;
                    m_RFCalInputSwitch.SwitchPosition = rfCalSwitchValue;
                    m_FrontEnd.CalInputRoute = calInputRoute;
                    m_FrontEnd.PreampRoute = preampRoute;
                    m_FrontEnd.MixFreqBandRoute = mixFreqBandRoute;
                    m_MechAtt.CurrentValueInDB = mechAttenDB;
                    m_FrontEnd.ElecAttenRoute = elecAttenRouteSelect;
                    m_ElecAtt.CurrentValueInDB = elecAttenDB;
                    m_CalSignal.CalSignalState = cal5GHzState;
                    m_CalSignal.CalSignalSelection = calSignalTypes;
                    if (m_synthSynergyVCO != null)
                    {
                        m_synthSynergyVCO.RecallSynthesizerState();
                    }
                    else
                    {
                        m_synthDoubleVCO.RecallSynthesizerState();
                    }
                    // The second LO frequency is read from segment 0 after the synthesizer state
                    // has been recalled, so it follows the recalled settings and not the 22.5 MHz
                    // tuning.
                    if (m_SecondLO != null)
                    {
                        double varSecondLOFreq;
                        if (m_synthSynergyVCO != null)
                        {
                            varSecondLOFreq = m_synthSynergyVCO.m_SegmentsInfo[0].VariableSecondLOFreq;
                        }
                        else
                        {
                            varSecondLOFreq = m_synthDoubleVCO.m_SegmentsInfo[0].VariableSecondLOFreq;
                        }
                        m_SecondLO.SetupSecondLOFreq(varSecondLOFreq);
                    }
                    // InvQ is written back last, after all routing and LO settings have been
                    // restored.
                    m_Dif.InvQ = invq;
                    if (m_TrackingGeneratorLite != null && m_TrackingGeneratorLite.InternalTGState && m_TrackingGeneratorLite.InternalTGRFOn)
                    {
                        m_TrackingGeneratorLite.FrequencyBand = tgBand;
                        m_TrackingGeneratorLite.AttenuatorValue = (int)tgAtten;
                    }
                }
            }

            // Returns either the cached Delta or the value just measured.
            return bandwidthInfo.Delta;
        }
        /// <summary>
        /// Adjust settings of sacq for alignment
        /// </summary>
        /// <param name="alignConfig">SacqConifg for alignment</param>
        public override void AdjustSettingInAcq(SacqIQConfig alignConfig)
        {
            // Alignment acquisitions run with UseSettled off; the caller's config object is
            // changed in place.
            alignConfig.TriggerConfig.UseSettled = false;
        }
        #endregion

    }

}
