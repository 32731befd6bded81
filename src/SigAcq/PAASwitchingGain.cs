/*
 * Measures front-end gain at a set of calibration frequencies using the internal calibration
 * source. Each reading is compared with a stored calibrated amplitude, and the offsets, relative
 * to the 50 MHz point, are written into an alignment data file and appended to a text history log.
 * Bind must run before Init, and both before getGainError, which is the entry point. getGainError
 * keys a cache on preamp route, amplitude delta and a temperature bucket. It runs the measurement
 * only at a start segment when the cached entry has expired. Around each run it saves and later
 * restores the hardware routing, trigger outputs and the caller's acquisition configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using Agilent.Physics;
using Agilent.Physics.Interfaces;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;


namespace HADS.SigAcq
{
    /// <summary>
    /// Also relies on ml_IntSwpEnable and m_SegmentedMemoryPool, which it uses but does not
    /// declare.
    /// </summary>
    public class PAASwitchingGain : SnapshotAlignment
    {
        /// <summary>
        /// Number of acquisition points taken per measurement and averaged by DoCalculateResult.
        /// </summary>
        private const int sm_AcqCount = 20;
        private bool m_PAAAlignmentFinished;
        public bool PAAAlignmentFinished
        {
            get { return m_PAAAlignmentFinished; }
            set { m_PAAAlignmentFinished = value; }
        }
        
        /// <summary>
        /// When true, getGainError measures nothing on a segment that is not a start segment. It
        /// returns the route's delta straight away and leaves the cache untouched.
        /// </summary>
        protected bool needFirSegCheck;
        private int currentSegIndex;
        private double currentMachAtt;
        private double currentAifVarAtt;
        /// <summary>
        /// Temperature read once in Init. Later readings are bucketed against it by
        /// GetTemperatureFactor to build the cache key.
        /// </summary>
        private double m_SystemTemperature;
        private string m_alignHistoryFilename;
        /// <summary>
        /// Cache of BandwidthInfo entries keyed by HashtableKey(route, delta, temperature factor).
        /// Each entry holds the delta that getGainError returns and the time it was last stamped.
        /// </summary>
        private System.Collections.Hashtable m_SavedKeys;
        private System.Collections.ArrayList m_PAACalDataList;
        private PAADefaultSetting m_DefaultSetting;
        private SacqBucketGenerator m_BucketGenerator;
        private SecondLO m_SecondLO;
        private Gain m_AifVarAttenuator;
        private CALSource m_CALSource;
        private CalSignalsLiteP2 m_CalSignal;
        private DoubleVCOSynthesizer m_Synth;
        private FESignalRoute m_SAFecSignalRoute;
        private GainCompensator m_GainCompensator;
        private CompensatorList m_CompensatorList;
        private RFCalInputSwitch m_RFCalInputSwitch;
        private TriggerOutManager m_TriggerOutManager;
        private LOFilterOnFrontEnd m_LOFilterOnFrontEnd;
        private EconomyUWaveSAFrontEndRev3 m_UWFrontEnd;
        private AnalogThermometerLite1 m_AnalogThermometer;
        private IFFreqRespCompensator m_IFFreqRespCompensator;
        private ToronadoAnalogDemodControl m_ToronadoAnalogDemodControl;
        /// <summary>
        /// The current* fields are a single snapshot slot filled by saveCurrentState and consumed
        /// by RecallCurrentState. A second save before a recall overwrites the first.
        /// </summary>
        private BasicSwitch.PositionEnum currentRfinput;
        private MixFreqBandRouteSelectEnum currentMixFreqBand;
        private FESignalRoute.PreampRouteSelectEnum currentPreampRoute;
        private FESignalRoute.CouplingRouteSelectEnum currentCouplingRoute;

        public PAASwitchingGain()
        {
            needFirSegCheck = true;
            m_SavedKeys = new Hashtable();
        }

        /// <summary>
        /// Resolves every collaborator by name with "as", so a missing or differently typed device
        /// leaves its field null. Only m_SecondLO and m_ToronadoAnalogDemodControl are null-checked
        /// where they are used.
        /// </summary>
        public override void  Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_CALSource = hwMgr.GetHardware("CALSource") as CALSource;
            m_SAFecSignalRoute = hwMgr.GetHardware("FESignalRoute") as FESignalRoute;
            m_UWFrontEnd = hwMgr.GetHardware("FrontEnd") as EconomyUWaveSAFrontEndRev3;
            m_AnalogThermometer = hwMgr.GetHardware("SafeLiteThermometer") as AnalogThermometerLite1;
            m_RFCalInputSwitch = hwMgr.GetHardware("RFCalInputSwitch") as RFCalInputSwitch;
            m_CalSignal = hwMgr.GetHardware("CalSignals") as CalSignalsLiteP2;
            m_Synth = hwMgr.GetHardware("Synthesizer") as DoubleVCOSynthesizer;
            m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLO;
            m_LOFilterOnFrontEnd = hwMgr.GetHardware("LOFilterOnFrontEnd") as LOFilterOnFrontEnd;
            m_AifVarAttenuator = hwMgr.GetHardware("AifVarAttenuator") as Gain;
            m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_CompensatorList = hwMgr.GetHardware("CompensatorList") as CompensatorList;
            m_BucketGenerator = hwMgr.GetHardware("SacqBucketGenerator") as SacqBucketGenerator;
            m_TriggerOutManager = hwMgr.GetHardware("TriggerOutManager") as TriggerOutManager;
            m_IFFreqRespCompensator = hwMgr.GetHardware("IFFreqRespCompensator") as IFFreqRespCompensator;
            m_ToronadoAnalogDemodControl = hwMgr.GetHardware("ToronadoAnalogDemodControl") as ToronadoAnalogDemodControl;
        }
         
        public override void Init()
        {
            // Calibration points are loaded first; GetAlignmentPoints and buildSegments later both
            // expand this same list.
            m_PAACalDataList = GetCalDataFromFile("PAACalibrationData");
            // Supplies the temperature bucket width, the cache lifetime in seconds, the reference
            // RBW and the base sleep time.
            m_DefaultSetting = GetPAADefaultSettings("PAADefaultSettings");
            PAAAlignmentFinished = false;
            // Reference temperature for all later cache keys. It is taken here and not refreshed
            // when an alignment runs.
            m_SystemTemperature = m_AnalogThermometer.TemperatureReading;

            m_alignHistoryFilename = Agilent.Physics.RegistryAccess.Instance.GetStringSAPhysicsRegistryValue("AlignHistoryFile");

            // For one product family model, the model and serial number are inserted after
            // "AlignmentHistory" in the file name. For example, ".../AlignmentHistory.txt" becomes
            // ".../AlignmentHistory" + model + serial + ".txt", so each unit keeps its own log.
            if (PathModelOptions.Instance.ProductFamilyModel == "M9290A" && m_alignHistoryFilename != null)
            {
                m_alignHistoryFilename = m_alignHistoryFilename.Replace("AlignmentHistory", "AlignmentHistory" + PathModelOptions.Instance.ProductFamilyModel + PathModelOptions.Instance.SerialNumber);
            }

        }

        /// <summary>
        /// Drops every cached entry, so the next call for any key starts from a newly built
        /// BandwidthInfo.
        /// </summary>
        public virtual void Clear()
        {
            m_SavedKeys.Clear();
        }

        /// <summary>
        /// Uses the bound bucket generator and turns internal sweep off during any alignment that
        /// runs.
        /// </summary>
        public virtual double getGainError(AbortHandler abortHandler)
        {
            return getGainError(m_BucketGenerator, abortHandler, false);
        }

        /// <summary>
        /// Returns the amplitude delta for the current preamp route and runs a fresh alignment when
        /// needed. Preamp (or the enum's default value) gives 30 dB, and any other route is treated
        /// as PreampBypass with 10 dB. When the cached entry for this route, delta and temperature
        /// bucket has expired and the caller's config is a start segment, the hardware is
        /// reconfigured and every alignment point is measured. The results are written to file and
        /// the caller's config is restored. Otherwise the cached delta is returned without touching
        /// hardware. Any failure during the run is rethrown after the restore in finally.
        /// </summary>
        public virtual double getGainError(SacqBucketGenerator generator, AbortHandler abortHandler, bool intSweepOnDuringAlignment)
        {
            DateTime startTime = DateTime.Now;
            FESignalRoute.PreampRouteSelectEnum newPreampRoute;
            SacqBucketConfig config = generator.CurrentConfig as SacqBucketConfig;
            SacqBucketResult result = generator.CurrentResult as SacqBucketResult;
            // Always zero here. It is passed to GetAlignmentPoints as the electronic attenuator
            // value, so the attenuation sum equals ampDelta.
            double timeDelta = 0.0;
            double ampDelta = 0.0;
            if ((m_UWFrontEnd.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                || m_UWFrontEnd.PreampRoute == default(FESignalRoute.PreampRouteSelectEnum))
            {
                ampDelta = 30.0;
                newPreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
            }
            else
            {
                ampDelta = 10.0;
                newPreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
            }
            double delta = ampDelta + timeDelta;
            // Worked example: TemperatureDelta 5, reference 25.0 and current 32.5 give (int)1.5 =
            // 1. Current 20.0 gives (int)-1.0 = -1. Readings within 4.99 degrees either way share
            // bucket 0 and so share one cache entry.
            int temperatureFactor = GetTemperatureFactor(m_AnalogThermometer.TemperatureReading, m_SystemTemperature
                , m_DefaultSetting.TemperatureDelta);
            HashtableKey key = new HashtableKey(newPreampRoute, delta, temperatureFactor);
            BandwidthInfo info = (BandwidthInfo)m_SavedKeys[key];
            // A key not yet cached gets an entry whose lifetime is TimeDeltaInSecond seconds,
            // truncated to whole seconds.
            if (info == null)
            {
                info = new BandwidthInfo(new TimeSpan(0,0, (int)m_DefaultSetting.TimeDeltaInSecond));
            }

            // Not a start segment while the check is enabled: the delta is returned without
            // touching the cache or the hardware.
            if (needFirSegCheck && !config.StartSegment)
            {
                return ampDelta + timeDelta;
            }

            // Alignment runs only at a start segment, so it never interrupts a sweep that is
            // already in progress.
            if (info.Expired && (((object)generator.CurrentConfig) as SacqBucketConfig).StartSegment)
            {
                double waitTime = 0.0;
                // Bypass with ampDelta 10 and timeDelta 0 gives GetIndex 9, so each point takes
                // the PreampOff_10dB amplitude. Preamp gives index 3 (PreampOn_30dB).
                PAAAlignmentPointInformation[] alignmentPoints = (PAAAlignmentPointInformation[])
                       GetAlignmentPoints(m_PAACalDataList, newPreampRoute, ampDelta, timeDelta).ToArray(typeof(PAAAlignmentPointInformation));
                TriggerOutConfig trigger1Config = new TriggerOutConfig();
                TriggerOutConfig trigger2Config = new TriggerOutConfig();
                TriggerOutType trigger1Out = TriggerOutType.outputOff;
                TriggerOutType trigger2Out = TriggerOutType.outputOff;

                try
                {
                    // Do alignments.
                    bool status = true;
                    // The internal sweep is disabled for the duration and re-enabled in finally
                    // under the same condition, so the two calls stay paired.
                    if (!intSweepOnDuringAlignment)
                    {
                        ml_IntSwpEnable.Set(0);
                    }
                    // The trigger configs are copied and their original output types are kept in
                    // locals. Both outputs are then switched to marker trigger, and finally puts
                    // the original types back.
                    trigger1Config.copyFrom(m_TriggerOutManager.CurrentTrigger1OutConfig);
                    trigger2Config.copyFrom(m_TriggerOutManager.CurrentTrigger2OutConfig);
                    trigger1Out = trigger1Config.TriggerOutSetting;
                    trigger2Out = trigger2Config.TriggerOutSetting;
                    trigger1Config.TriggerOutSetting = TriggerOutType.outputMarkerTrigger;
                    trigger2Config.TriggerOutSetting = TriggerOutType.outputMarkerTrigger;
                    m_TriggerOutManager.SetupTrigger1Out(trigger1Config);
                    m_TriggerOutManager.SetupTrigger2Out(trigger2Config);

                    // The current RBW settling time is remembered so that finally can restore it.
                    // DoMeasurement overwrites it for every reading.
                    waitTime = HadsHardwareSettling.Instance.RBWSettlingTimeSec;
                    // Snapshot must precede EnablePAAAlingment and CurrentGroupSetting, which
                    // change the same routes that RecallCurrentState later puts back.
                    saveCurrentState();

                    SacqBucketConfig alignConfig = new SacqBucketConfig();

                    // Fixed acquisition for alignment: 20 sample-detected points at the reference
                    // RBW with a Gaussian IF filter and no corrections. PAA corrections are off
                    // too, so the measurement is not skewed by the data it is about to produce.
                    alignConfig.AcquisitionPoints = sm_AcqCount;
                    alignConfig.BucketLengthCount = 2;
                    alignConfig.PostSweepCapture = 0;
                    alignConfig.CompLagDelay = 0;
                    alignConfig.DetectionMode = DetectorMode.sample;
                    alignConfig.DiscardBuckets = 1;
                    alignConfig.IfBw = m_DefaultSetting.RBWReferenceInHz;
                    alignConfig.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
                    alignConfig.IfWideMax = false;
                    alignConfig.Interpolating = false;
                    alignConfig.SegSweeptime = 1.5e-6;
                    alignConfig.SweepLength = 97;
                    alignConfig.VideoBandwidths[0] = m_DefaultSetting.RBWReferenceInHz;
                    alignConfig.VideoBandwidths[1] = 0;
                    alignConfig.VideoBandwidths[2] = 0;
                    alignConfig.VideoDecimation = 1;
                    alignConfig.VideoDecimationMode = AutoManual.manual;
                    alignConfig.UseCorrections = false;
                    alignConfig.UsePAACorrections = false;
                    alignConfig.TriggerDelaySec = 0;
                    alignConfig.TriggerConfig.TriggerType = default(TriggerSource);
                    alignConfig.TriggerConfig.UseSettled = false;
                    alignConfig.TriggerConfig.AutoTrigger = 0;
                    alignConfig.AnalogOutType = config.AnalogOutType;
                    alignConfig.AnalogOutZeroSpanState = config.AnalogOutZeroSpanState;
                    alignConfig.FeGain = m_GainCompensator.CurrentDitherLevelFractionInDB;
                    alignConfig.CompLeadDelay = GetCompLeadDelay(alignConfig.IfBw, alignConfig.VideoBandwidth,
                        alignConfig.BucketLengthCount);
                    // Settling uses whichever is longer: the caller's RBW settling time or the
                    // reference IF bandwidth settling time.
                    double bwSettlingTime = Math.Max(waitTime, ToronadoDigitalIf.ReferenceIFBWSettlingInSecs);

                    SacqBucketResult alignResult = new SacqBucketResult();
                    // Result buffer sized for sm_AcqCount points. DoCalculateResult reads it
                    // through Data.Buffer and Data.Offset after each measurement.
                    alignResult.Signal = new BucketSignal(alignConfig.AcquisitionPoints, m_SegmentedMemoryPool);

                    // EarlyConfigure is called once for the whole loop. Each measurement then only
                    // repeats LateConfigure and the trigger sequence in DoMeasurement.
                    status &= generator.EarlyConfigure(alignConfig, alignResult);

                    EnablePAAAlingment();

                    // For each point, the synthesizer is locked to the point's frequency and band
                    // so that CalculateCapability returns the LO capability that buildSegments and
                    // GetBandBreakIndex use.
                    for (int i = 0; i < alignmentPoints.Length; i++)
                    {
                        int sleepFactor = 1;
                        bool isConverge = true;

                        double initAlignedErrorValue = 0;
                        m_Synth.UserStartCenterFreq = alignmentPoints[i].Frequency;
                        m_Synth.UserStopCenterFreq = alignmentPoints[i].Frequency;
                        m_Synth.BandLock = (int)alignmentPoints[i].FrequencyBand;
                        IList<CapabilityItem> capability = m_Synth.CalculateCapability(0, 0);

                        IList<SweepSegmentInfo> calibrationSegments = buildSegments(
                            capability, m_PAACalDataList, m_GainCompensator.CurrentFlatnessLossInDB);

                        // Points whose calibrated amplitude equals 999.0 are not measured.
                        // SetAlignmentDataToFile also skips them when writing.
                        if (alignmentPoints[i].AmplitudeCalibrated != 999.0)
                        {
                            // Retry loop. A reading converges when point i's error (calibrated
                            // minus measured) is within 20 dB of point 0's error. For point 0 the
                            // difference is always zero, so it converges on the first pass. Each
                            // retry adds one base sleep period: 1x, 2x, and so on up to 10x. After
                            // the tenth failed reading sleepFactor reaches 11 and the loop stops,
                            // keeping the last reading.
                            do
                            {
                                CurrentGroupSetting(alignmentPoints[i], calibrationSegments[i]);
                                System.Threading.Thread.Sleep((int)m_DefaultSetting.SleepTimeInMilliSecond * sleepFactor);

                                // The running status is threaded through so that any failed step
                                // in any reading makes the whole run throw below.
                                status = DoMeasurement(status, generator, abortHandler, bwSettlingTime);

                                alignmentPoints[i].AmplitudeMeasured = DoCalculateResult(
                                    sm_AcqCount, generator, alignResult.Signal.Data.Buffer, alignResult.Signal.Data.Offset);
                                initAlignedErrorValue = alignmentPoints[0].AmplitudeCalibrated - alignmentPoints[0].AmplitudeMeasured;
                                if (Math.Abs(alignmentPoints[i].AmplitudeCalibrated - alignmentPoints[i].AmplitudeMeasured - initAlignedErrorValue) < 20.0)
                                {
                                    isConverge = true;
                                }
                                else
                                {
                                    isConverge = false;
                                    sleepFactor++;
                                    if (sleepFactor > 10)
                                    {
                                        break;
                                    }

                                }
                            }
                            while (!isConverge);
                        }
                    }

                    // The entry is stored and time-stamped before the status check, so it is
                    // recorded even when the exception below is thrown.
                    DisablePAAAlignment();
                    info.Delta = ampDelta + timeDelta;
                    m_SavedKeys[key] = info;
                    info.StampTime();

                    if (!status)
                    {
                        // Thrown only after caching. The finally block still restores hardware,
                        // and the history log below is skipped.
                        throw new Exception();
                    }

                    // Write-back uses the Index chosen in GetAlignmentPoints plus a 40-slot stride
                    // per point.
                    SetAlignmentDataToFile("PAAAlignmentData", alignmentPoints);

                    PAAAlignmentFinished = true;
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // Restore order: RBW settling and the saved hardware snapshot come first. The
                    // caller's config is then re-applied as a first acquisition with its user
                    // trigger delay, through EarlyConfigure and LateConfigure, so the next normal
                    // sweep starts from the caller's setup rather than the alignment setup.
                    HadsHardwareSettling.Instance.RBWSettlingTimeSec = waitTime;
                    RecallCurrentState();
                    config.IsFirstAcquisition = true;
                    config.TriggerDelaySec = config.UserTriggerDelay;
                    generator.EarlyConfigure(config, result);
                    generator.LateConfigure(abortHandler);
                    if (!intSweepOnDuringAlignment)
                    {
                        ml_IntSwpEnable.Set(1);
                    }
                    trigger1Config.TriggerOutSetting = trigger1Out;
                    trigger2Config.TriggerOutSetting = trigger2Out;
                    m_TriggerOutManager.SetupTrigger1Out(trigger1Config);
                    m_TriggerOutManager.SetupTrigger2Out(trigger2Config);
                    // The alignment modifies the ADD configuration. To avoid disturbing a new
                    // measurement right after the alignment, resync the ADD if it is still running.
                    if (m_ToronadoAnalogDemodControl != null && m_ToronadoAnalogDemodControl.GetDemodStatus())
                    {
                        m_ToronadoAnalogDemodControl.ADemodSync = true;
                    }
                }

                // Log history file.
                WriteAlignmentDataToAlignFile(m_alignHistoryFilename, alignmentPoints, startTime);
            }

            // The stored delta of the cached or just-refreshed entry. On the early exit at the
            // start segment check, the computed delta is returned instead.
            return info.Delta;
        }

        /// <summary>
        /// Must be paired with RecallCurrentState. The synthesizer and CAL source keep their own
        /// saved state through their matching Save and Recall calls.
        /// </summary>
        public virtual void saveCurrentState()
        {
            currentMixFreqBand = m_UWFrontEnd.MixFreqBandRoute;
            currentPreampRoute = m_UWFrontEnd.PreampRoute;
            currentRfinput = m_RFCalInputSwitch.SwitchPosition;
            currentSegIndex = m_LOFilterOnFrontEnd.CurrentSegIndex;
            currentMachAtt = m_SAFecSignalRoute.MechAttenValueInDB;
            currentAifVarAtt = m_AifVarAttenuator.CurrentValueInDB;
            currentCouplingRoute = m_SAFecSignalRoute.CouplingRoute;
            m_Synth.SaveSynthesizerState();
            m_CALSource.SaveCurrentState();
        }

        /// <summary>
        /// Restores the fields in the same order they were saved. The second LO is re-derived from
        /// the synthesizer's first segment after its state is recalled, followed by a 2 ms wait.
        /// </summary>
        public virtual void RecallCurrentState()
        {
            m_UWFrontEnd.MixFreqBandRoute = currentMixFreqBand;
            m_UWFrontEnd.PreampRoute = currentPreampRoute;
            m_RFCalInputSwitch.SwitchPosition = currentRfinput;
            m_LOFilterOnFrontEnd.RouteLOFilter(currentSegIndex);
            m_SAFecSignalRoute.MechAttenValueInDB = currentMachAtt;
            m_AifVarAttenuator.CurrentValueInDB = currentAifVarAtt;
            m_SAFecSignalRoute.CouplingRoute = currentCouplingRoute;
            m_Synth.RecallSynthesizerState();
            m_CALSource.RecallCurrentState();
            if (m_SecondLO != null)
            {
                m_SecondLO.SetupSecondLOFreq(m_Synth.m_SegmentsInfo[0].VariableSecondLOFreq);
            }
            SystemTimer.Tarry(0.002);
        }

        /// <summary>
        /// "&amp;=" on bool always evaluates its right side, so every step runs even after an
        /// earlier one fails. The returned flag is true only if the incoming status and all steps
        /// succeeded.
        /// </summary>
        private bool DoMeasurement(bool status, SacqGenerator generator, AbortHandler abortHandler, double settlingTime)
        {
            status &= generator.LateConfigure(abortHandler);
            // instead of using PifSettling of LateConfigure()
            // do follow setting to use only RBW setting time.
            HadsHardwareSettling.Instance.RBWSettlingTimeSec = settlingTime;
            status &= generator.SetupTrigger(abortHandler)
                == SacqReturnCODE.sacqReturnOK;
            status &= generator.ArmTrigger(abortHandler)
                == SacqReturnCODE.sacqReturnOK;
            status &= generator.VerifyTrigger(abortHandler)
                == SacqReturnCODE.sacqReturnOK;
            status &= generator.AutoRetrieval(abortHandler);
            status &= generator.DoneWithHw();
            status &= generator.FinalPostProcess();

            return status;
        }
                
        /// <summary>
        /// Sets up the cal path. The AIF attenuator is locked at the reference value and the band
        /// locks are released (-1). The tracking generator is turned off and the 50-ohm cal output
        /// latch and CAL source RF are enabled. The RF cal input switch is closed and the
        /// electronic attenuator bypassed, followed by a 2 ms wait.
        /// </summary>
        private void EnablePAAAlingment()
        {
            m_LOFilterOnFrontEnd.RouteLOFilter(0);
            m_AifVarAttenuator.CurrentValueInDB = m_GainCompensator.ReferenceAifAttenValueInDB;
            m_AifVarAttenuator.Locked = true;
            m_Synth.BandLock = -1;
            m_Synth.LOBandLock = -1;
            m_Synth.TGState = false;
            m_CalSignal.Cal50OutputLatch.Set(1);
            m_CALSource.CALSourceRFOn = true;
            m_RFCalInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            m_UWFrontEnd.ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;

            SystemTimer.Tarry(0.002);
        }

        /// <summary>
        /// Undoes only the lock, RF and latch settings. The routes changed by EnablePAAAlingment
        /// are put back by RecallCurrentState in getGainError's finally block.
        /// </summary>
        private void DisablePAAAlignment()
        {
            m_AifVarAttenuator.Locked = false;
            m_CALSource.CALSourceRFOn = false;
            m_CalSignal.Cal50OutputLatch.Set(0);
        }

        /// <summary>
        /// Programs one alignment point. First the CAL source level and frequency, then the second
        /// LO (8 GHz for UWBand1, 4 GHz for every other band), then the front-end routes. The
        /// single segment then goes through the synthesizer's preview, post-preview and init steps,
        /// with the preamp mode set in between to match the point's route. The segment is applied
        /// to signal routing and the gain compensator before InitNewSweep.
        /// </summary>
        private void CurrentGroupSetting(PAAAlignmentPointInformation alignPoint, SweepSegmentInfo segmentInfo)
        {
            m_CALSource.DACValue = alignPoint.DACValue;
            m_CALSource.OutputFrequency = alignPoint.Frequency;

            if (m_SecondLO != null)
            {
                if (alignPoint.FrequencyBand != MixFreqBandRouteSelectEnum.UWBand1)
                {
                    m_SecondLO.SetupSecondLOFreq(4000000000.0);
                }
                else
                {
                    m_SecondLO.SetupSecondLOFreq(8000000000.0);
                }
            }

            m_UWFrontEnd.PreampRoute = alignPoint.PreampRoute;
            m_UWFrontEnd.MixFreqBandRoute = alignPoint.FrequencyBand;
            m_SAFecSignalRoute.MechAttenValueInDB = alignPoint.MechAttenuator;
            m_SAFecSignalRoute.ElecAttenValueInDB = alignPoint.ElecAttenuator;
            m_SAFecSignalRoute.CouplingRoute = FESignalRoute.CouplingRouteSelectEnum.AC;

            List<SweepSegmentInfo> cals = new List<SweepSegmentInfo>();
            cals.Add(segmentInfo);
            m_Synth.PreviewFullSweep(cals);
            SweepSegmentInfo[] calInfos = cals.ToArray();
            if (alignPoint.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
            {
                calInfos[0].PreAmpModeSetting = PreAmpMode.preAmpOn;
            }
            else
            {
                calInfos[0].PreAmpModeSetting = PreAmpMode.preAmpOff;
            }
            m_Synth.PostPreviewFullSweep(calInfos);
            m_Synth.InitializeFullSweep(calInfos);

            m_SAFecSignalRoute.SetupSweep(calInfos[0]);
            m_GainCompensator.IFType = IFTypes.wideIfPulse;
            m_GainCompensator.DualIFSetting = AIFSignalRouteConfig.DualIFConfiguration.Single;
            m_GainCompensator.SetupSweep(calInfos[0]);
            m_Synth.InitNewSweep(calInfos[0]);

        }
        
        /// <summary>
        /// Reads the first four values of the named cal file, in order: temperature delta, cache
        /// time in seconds, reference RBW in Hz, and base sleep in milliseconds.
        /// </summary>
        private PAADefaultSetting GetPAADefaultSettings(string calFileName)
        {
            BasicCalFile calFile
                = AlignDataFactory.Instance.GetCalFile(calFileName) as BasicCalFile;

            PAADefaultSetting data = new PAADefaultSetting();
            data.TemperatureDelta = calFile[0];
            data.TimeDeltaInSecond = calFile[1];
            data.RBWReferenceInHz = calFile[2];
            data.SleepTimeInMilliSecond = calFile[3];

            return data;
        }

        /// <summary>
        /// Writes each point's error relative to the 50 MHz point. Example: at 50 MHz, calibrated
        /// -10.0 and measured -10.4 give a reference of 0.4. At i = 2, with calibrated -10.0,
        /// measured -11.0 and Index 9, the value 1.0 - 0.4 = 0.6 goes to slot 9 + 2*40 = 89. Points
        /// before the 50 MHz point in the array use a reference of 0.
        /// </summary>
        private void SetAlignmentDataToFile(string calFileName, PAAAlignmentPointInformation[] alignData)
        {
            int index = 0;
            double initfactorValue = 0;
            double factorValue = 0;
            BasicCalFile calFile
                = AlignDataFactory.Instance.GetCalFile(calFileName) as BasicCalFile;

            for (int i = 0; i < alignData.Length; i++)
            {
                if (alignData[i].Frequency == 50000000.0)
                {
                    initfactorValue = alignData[i].AmplitudeCalibrated - alignData[i].AmplitudeMeasured;
                }

                index = alignData[i].Index + i * 40;
                if (alignData[i].AmplitudeCalibrated != 999.0)
                {
                    factorValue = (alignData[i].AmplitudeCalibrated - alignData[i].AmplitudeMeasured) - initfactorValue;
                    calFile.SetValue(index, factorValue, true);
                }
            }
        }

        /// <summary>
        /// Appends one block to the history log: a start-time line, a header, one comma-and-tab row
        /// per point and a stop-time line. A null or empty name writes nothing, and a missing file
        /// is created first. Rows for 999.0 points are still written; their last column repeats the
        /// previous row's value (0 before any measured row).
        /// </summary>
        private void WriteAlignmentDataToAlignFile(string alignHistoryFilename, PAAAlignmentPointInformation[] alignData, DateTime startTime)
        {
            double initfactorValue = 0;
            double factorValue = 0;
            StreamWriter fileWriter = null;

            if (alignHistoryFilename != null && !alignHistoryFilename.Equals(""))
            {
                bool doesNeedToCreateNew = false;
                if (File.Exists(alignHistoryFilename) == false)
                {
                    doesNeedToCreateNew = true;
                }
                if (doesNeedToCreateNew == true)
                {
                    fileWriter = File.CreateText(alignHistoryFilename);
                }
                else
                {
                    fileWriter = File.AppendText(alignHistoryFilename);
                }
            }

            if (fileWriter == null)
            {
                return;
            }

            StringBuilder startTimeString = new StringBuilder();
            startTimeString.Append("Start Time -> ");
            startTimeString.Append(startTime.ToString());
            startTimeString.Append(Environment.NewLine);
            startTimeString.Append("Frequency" + "," + "\t\t" + "AmplitudeCalibrated" + ",\t" + "AmplitudeMeasured" + ",\t\t" + "alignmentData");
            startTimeString.Append(Environment.NewLine);
            
            fileWriter.Write(startTimeString.ToString());
            fileWriter.Flush();

            for (int i = 0; i < alignData.Length; i++)
            {
                if (alignData[i].Frequency == 50000000.0)
                {
                    initfactorValue = alignData[i].AmplitudeCalibrated - alignData[i].AmplitudeMeasured;
                }
                if (alignData[i].AmplitudeCalibrated != 999.0)
                {
                    factorValue = (alignData[i].AmplitudeCalibrated - alignData[i].AmplitudeMeasured) - initfactorValue;
                }
                
                StringBuilder dataString = new StringBuilder();
                dataString.Append(alignData[i].Frequency);
                dataString.Append(",\t\t");
                dataString.Append(alignData[i].AmplitudeCalibrated);
                dataString.Append(",\t\t");
                dataString.Append(alignData[i].AmplitudeMeasured);
                dataString.Append(",\t\t");
                dataString.Append(factorValue);
                dataString.Append(Environment.NewLine);

                fileWriter.Write(dataString.ToString());
                fileWriter.Flush();
            }

            StringBuilder stopTimeString = new StringBuilder();
            stopTimeString.Append("Stop Time -> ");
            stopTimeString.Append(DateTime.Now.ToString());
            stopTimeString.Append(Environment.NewLine);
            stopTimeString.Append(Environment.NewLine);

            fileWriter.Write(stopTimeString.ToString());
            fileWriter.Flush();
            fileWriter.Close();
        }

        /// <summary>
        /// Parsing of the file into PAACalibrationDataInformation entries is done by the CAL
        /// source.
        /// </summary>
        private ArrayList GetCalDataFromFile(string calFileName)
        {
            BasicCalFile calFile
                = AlignDataFactory.Instance.GetCalFile(calFileName) as BasicCalFile;

            return m_CALSource.GetCalDataFromFile(2012, calFile);
        }

        /// <summary>
        /// Builds one alignment point per cal entry that passes the frequency and band limits of at
        /// least one installed option (the four checks are ORed). Each point takes its calibrated
        /// amplitude from the column chosen by GetIndex. An index outside 3..39 matches no case and
        /// leaves AmplitudeCalibrated at its default.
        /// </summary>
        private ArrayList GetAlignmentPoints(ArrayList calData, FESignalRoute.PreampRouteSelectEnum PreampRoute, double mechAttenuator, double elecAttenuator)
        {
            ArrayList alignData = new ArrayList();
            PathModelOptions pathModelOption = PathModelOptions.Instance;

            int index = GetIndex(PreampRoute, mechAttenuator + elecAttenuator);

            PAACalibrationDataInformation[] item = (PAACalibrationDataInformation[])calData.ToArray(typeof(PAACalibrationDataInformation));

            for (int i = 0; i < item.Length; i++)
            {
                if ((pathModelOption.IsOption("503") && item[i].Frequency <= 3.08e9 && item[i].FrequencyBand < MixFreqBandRouteSelectEnum.UWBand1) ||
                    (pathModelOption.IsOption("507") && item[i].Frequency <= 7.58e9 && item[i].FrequencyBand < MixFreqBandRouteSelectEnum.UWBand2) ||
                    (pathModelOption.IsOption("513") && item[i].Frequency <= 1.38e10 && item[i].FrequencyBand < MixFreqBandRouteSelectEnum.UWBand6) ||
                    (pathModelOption.IsOption("526") && item[i].Frequency <= 2.655e10 && item[i].FrequencyBand <= MixFreqBandRouteSelectEnum.UWBand10))
                {
                    PAAAlignmentPointInformation data = new PAAAlignmentPointInformation();
                    data.MechAttenuator = mechAttenuator;
                    data.ElecAttenuator = elecAttenuator;
                    data.PreampRoute = PreampRoute;
                    data.Frequency = item[i].Frequency;
                    data.FrequencyBand = item[i].FrequencyBand;
                    data.DACValue = item[i].DACValue;
                    data.Index = index;

                    switch (index)
                    {
                        case 3: data.AmplitudeCalibrated = item[i].PreampOn_30dB; break;
                        case 4: data.AmplitudeCalibrated = item[i].PreampOff_0dB; break;
                        case 5: data.AmplitudeCalibrated = item[i].PreampOff_2dB; break;
                        case 6: data.AmplitudeCalibrated = item[i].PreampOff_4dB; break;
                        case 7: data.AmplitudeCalibrated = item[i].PreampOff_6dB; break;
                        case 8: data.AmplitudeCalibrated = item[i].PreampOff_8dB; break;
                        case 9: data.AmplitudeCalibrated = item[i].PreampOff_10dB; break;
                        case 10: data.AmplitudeCalibrated = item[i].PreampOff_12dB; break;
                        case 11: data.AmplitudeCalibrated = item[i].PreampOff_14dB; break;
                        case 12: data.AmplitudeCalibrated = item[i].PreampOff_16dB; break;
                        case 13: data.AmplitudeCalibrated = item[i].PreampOff_18dB; break;
                        case 14: data.AmplitudeCalibrated = item[i].PreampOff_20dB; break;
                        case 15: data.AmplitudeCalibrated = item[i].PreampOff_22dB; break;
                        case 16: data.AmplitudeCalibrated = item[i].PreampOff_24dB; break;
                        case 17: data.AmplitudeCalibrated = item[i].PreampOff_26dB; break;
                        case 18: data.AmplitudeCalibrated = item[i].PreampOff_28dB; break;
                        case 19: data.AmplitudeCalibrated = item[i].PreampOff_30dB; break;
                        case 20: data.AmplitudeCalibrated = item[i].PreampOff_32dB; break;
                        case 21: data.AmplitudeCalibrated = item[i].PreampOff_34dB; break;
                        case 22: data.AmplitudeCalibrated = item[i].PreampOff_36dB; break;
                        case 23: data.AmplitudeCalibrated = item[i].PreampOff_38dB; break;
                        case 24: data.AmplitudeCalibrated = item[i].PreampOff_40dB; break;
                        case 25: data.AmplitudeCalibrated = item[i].PreampOff_42dB; break;
                        case 26: data.AmplitudeCalibrated = item[i].PreampOff_44dB; break;
                        case 27: data.AmplitudeCalibrated = item[i].PreampOff_46dB; break;
                        case 28: data.AmplitudeCalibrated = item[i].PreampOff_48dB; break;
                        case 29: data.AmplitudeCalibrated = item[i].PreampOff_50dB; break;
                        case 30: data.AmplitudeCalibrated = item[i].PreampOff_52dB; break;
                        case 31: data.AmplitudeCalibrated = item[i].PreampOff_54dB; break;
                        case 32: data.AmplitudeCalibrated = item[i].PreampOff_56dB; break;
                        case 33: data.AmplitudeCalibrated = item[i].PreampOff_58dB; break;
                        case 34: data.AmplitudeCalibrated = item[i].PreampOff_60dB; break;
                        case 35: data.AmplitudeCalibrated = item[i].PreampOff_62dB; break;
                        case 36: data.AmplitudeCalibrated = item[i].PreampOff_64dB; break;
                        case 37: data.AmplitudeCalibrated = item[i].PreampOff_66dB; break;
                        case 38: data.AmplitudeCalibrated = item[i].PreampOff_68dB; break;
                        case 39: data.AmplitudeCalibrated = item[i].PreampOff_70dB; break;
                    }

                    alignData.Add(data);
                }
            }

            return alignData;
        }


        /// <summary>
        /// Truncates toward zero. Temperatures within one TemperatureDelta of the reference on
        /// either side all map to 0.
        /// </summary>
        private int GetTemperatureFactor(double CurrentTemperature, double SystemTemperature, double TemperatureDelta)
        {
            return (int)((CurrentTemperature - SystemTemperature) / TemperatureDelta);
        }

        /// <summary>
        /// Preamp always maps to 3. Bypass maps even steps of attenuation from 4 upward: 0 dB gives
        /// 4, 10 dB gives 9, 70 dB gives 39. Odd values round down, for example 11 dB gives 9.
        /// </summary>
        private int GetIndex(FESignalRoute.PreampRouteSelectEnum PreampRoute, double AttenuatorValue)
        {
            int index = 3;

            if (PreampRoute == FESignalRoute.PreampRouteSelectEnum.PreampBypass)
            {
                index = (int)(AttenuatorValue / 2) + 4;
            }

            return index;
        }

        /// <summary>
        /// Lead delay in sample clocks is (1.2806/IfBw + 1/(pi*VBW)) * SampleClockRate, floored at
        /// 0, minus two per bucket and then floored at 3. With BucketLengthCount 2, a product of 10
        /// gives 6, and a product of 5 gives 1, which is raised to 3.
        /// </summary>
        private int GetCompLeadDelay(double IfBw, double VideoBandwidth, uint BucketLengthCount)
        {
            int CompLeadDelay = (int)((1.2806 / IfBw + 1 / (Math.PI * VideoBandwidth)) * ToronadoDigitalIf.SampleClockRate);

            if (CompLeadDelay < 0)
            {
                CompLeadDelay = 0;
            }
            else if (CompLeadDelay > Int32.MaxValue)
            {
                CompLeadDelay = Int32.MaxValue;
            }

            int compLeadDelay = CompLeadDelay - 2 * (int)BucketLengthCount;

            if (compLeadDelay < 3)
            {
                compLeadDelay = 3;
            }

            return compLeadDelay;
        }

        /// <summary>
        /// Averages the first "account" values from the offset. The bucket generator's values are
        /// summed as-is. The IQ generator's interleaved I,Q pairs become 10*log10(I^2+Q^2) + 10
        /// each, and a zero pair counts as -174. Example: I = 0.1, Q = 0 gives -20 + 10 = -10. Any
        /// other generator type returns 0.
        /// </summary>
        private double DoCalculateResult(int account, SacqGenerator generator, Array buffer, int offset)
        {
            double mean = 0;
            double[] aBucketCollectBuffer = (double[])buffer;
            int index = offset;

            if (generator is SacqToronadoBucketGenerator)
            {
                for (int i = 0; i < account; i++)
                    mean += aBucketCollectBuffer[index + i];
            }
            if (generator is SacqToronadoIQGenerator)
            {
                double[] powerBucket = new double[account];
                for (int i = 0; i < account; i++)
                {
                    double ivalue = aBucketCollectBuffer[index + i * 2];
                    double qvalue = aBucketCollectBuffer[index + i * 2 + 1];

                    double tempValue = ivalue * ivalue + qvalue * qvalue;
                    if (tempValue != 0)
                    {
                        powerBucket[i] = 10.0 * Math.Log10(tempValue) + 10;
                        mean += powerBucket[i];
                    }
                    else
                    {
                        powerBucket[i] = -174;
                        mean += -174;
                    }
                }
            }

            mean /= account;

            return mean;
        }

        /// <summary>
        /// One zero-span segment per cal entry, at that entry's frequency, with fixed AutoFEGain
        /// -10, ResBw 1000 and the current flatness loss. The index in the returned list matches
        /// the index in the cal data.
        /// </summary>
        private IList<SweepSegmentInfo> buildSegments(IList<CapabilityItem> capability, ArrayList calData, double currentFlatnessLossInDB)
        {
            List<SweepSegmentInfo> cals = new List<SweepSegmentInfo>();

            PAACalibrationDataInformation[] item = (PAACalibrationDataInformation[])calData.ToArray(typeof(PAACalibrationDataInformation));

            for (int i = 0; i < item.Length; i++)
            {
                SweepSegmentInfo info = new SweepSegmentInfo();
                info.StartFreq = item[i].Frequency;
                info.StopFreq = item[i].Frequency;
                info.RequestedStartFreq = item[i].Frequency;
                info.RequestedStopFreq = item[i].Frequency;
                info.FirstBucketOdd = true;
                info.IQPairs = true;
                info.SegmentCount = capability.Count;
                info.MixFreqBandRoute = item[i].FrequencyBand;

                info.BandBreakIndex = GetBandBreakIndex(item[i].Frequency, capability, info.MixFreqBandRoute);
                info.AutoFEGain = -10;
                info.ResBw = 1000;
                info.MinFlatnessLoss = currentFlatnessLossInDB;
                cals.Add(info);
            }

            return cals;
        }

        /// <summary>
        /// Combines two searches. fst is the first LO band whose harmonic band routes to the
        /// requested mix band. scd is the first capability interval (low, high] that contains the
        /// frequency. Either one stays 0 when nothing matches, and the larger is returned. Example:
        /// fst 1 and a frequency in interval 2 give 2.
        /// </summary>
        private int GetBandBreakIndex(double frequency, IList<CapabilityItem> capability, MixFreqBandRouteSelectEnum frequencyBand)
        {
            int fst = 0;
            for (int i = 0; i < capability.Count - 1; i++)
            {
                if (m_SAFecSignalRoute.GetMixFreqBandRoute(m_Synth.MapLOBandToHarmonicBand(i)) == frequencyBand)
                {
                    fst = i;
                    break;
                }
            }
            int scd = 0;
            for (int i = 0; i < capability.Count - 1; i++)
            {
                double low = (double)capability[i].Frequency;
                double high = (double)capability[i + 1].Frequency;
                if (frequency > low && frequency <= high)
                {
                    scd = i;
                    break;
                }
            }


            return Math.Max(fst, scd);
        }
    }
}
