/*
 * Abstract base for a signal-generator measurement object. It binds its collaborators by name from
 * the hardware manager, records whether the core ones exist, and on the first Init publishes the
 * internal source's nominal capabilities and output ports. Derived classes implement the request
 * steps declared here. The shared helper SetupFeldsparSource turns each source segment of m_Config
 * into a SigGenFeldsparSourceConfig, passing the previous segment's config along for gated
 * sequences, then computes every segment's mark period and hands the array, with m_Config, to the
 * Feldspar source. Stop returns that source and the CRFS hardware to a single-setpoint,
 * non-sequencer state before shutting the hardware down.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.InstrObj;
using Agilent.SAPhysics.CRFSPlay;
using Agilent.SAPhysics;
using System.Diagnostics;

namespace HADS.SigGen
{
    public abstract class SigGenBaseGenerator
        : LogicalMeasHW
    {
        /// <summary>
        /// Indices into SourceChannelConfig: SetupFeldspar fills the main channel (0) from the
        /// segment, and the alternate channel (1) with a fixed digital CW setting on the alternate
        /// path.
        /// </summary>
        protected const int sm_MainChannel = 0;
        protected const int sm_AlternateChannel = 1;

        /// <summary>
        /// Written only by Init, and true only when all six core collaborators checked there were
        /// bound. Optional devices such as m_RFIOControl and m_FeGpsRouting do not affect it; they
        /// only change which output ports Init advertises.
        /// </summary>
        protected bool m_ValidHardware;
        protected CRFSHardware m_CRFSHardware;

        protected RFIOControl m_RFIOControl;
        protected RFIO8Control m_RFIO8Control;
        protected BasicSwitch m_FeGpsRouting;

        protected CRFSCalibrator m_CRFSCalibrator;
        protected SigGenTrigger m_SigGenTrigger;
        protected SigGenFeldsparArbManager m_SigGenFeldsparArbManager;
        protected SigGenDmaThread m_SigGenDmaThread;
        /// <summary>
        /// Used by SetupFeldsparSource, by CW modulation setup (for CwSampleRate) and by Stop, none
        /// of which check it for null, so it has to be set before any of them run.
        /// </summary>
        protected SigGenBaseFeldsparSource m_SigGenBaseFeldsparSource;
        protected SigGenService m_SigGenService;  // contains current step settings

        protected HWCapabilitiesContainer m_HWCapabilitiesContainer;

        /// <summary>
        /// SetupFeldsparSource reads SourceSegmentInfoList from it, and SetupFeldspar copies its
        /// NextTriggerAction into every segment's config, so it must be non-null before either of
        /// them runs.
        /// </summary>
        protected SigGenBaseConfig m_Config;
        protected SigGenBaseResult m_Result;

        CRFSInterruptMonitor m_InterruptMonitor;

        /// <summary>
        /// Each request step returns a SigGenReturnCode. Only PreviewSetup and PreConfigure receive
        /// the config and result objects; the later steps receive at most an abort handler.
        /// </summary>
        public abstract SigGenReturnCode PreviewSetup(SigGenBaseConfig config,
                                                      SigGenBaseResult result);

        public abstract SigGenReturnCode PreConfigure(SigGenBaseConfig config,
                                                      SigGenBaseResult result,
                                                      AbortHandler abortHandler);

        public abstract SigGenReturnCode Configure(AbortHandler abortHandler);

        public abstract SigGenReturnCode SetupTrigger(AbortHandler abortHandler);

        public abstract SigGenReturnCode ArmTrigger(AbortHandler abortHandler);

        public abstract SigGenReturnCode VerifyTrigger(AbortHandler abortHandler);

        public abstract SigGenReturnCode RetrieveResults(AbortHandler abortHandler);

        public abstract SigGenReturnCode PostConfigure();

        public bool ValidHardware
        {
            get { return m_ValidHardware; }
        }


        /// <summary>
        /// Looks up every collaborator by its registered name. A direct cast leaves a field null
        /// when the lookup returns null, which Init turns into ValidHardware false for the core
        /// objects. A direct cast throws InvalidCastException if a name maps to an object of
        /// another type.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
           m_CRFSHardware = (CRFSHardware)hwMgr.GetHardware("CRFSHardware");
           m_RFIOControl = (RFIOControl)hwMgr.GetHardware("RFIOControl");
           m_RFIO8Control = (RFIO8Control)hwMgr.GetHardware("RFIO8Control");
           // Will return null if the switch does not exist and this is expected.
           m_FeGpsRouting = (BasicSwitch)hwMgr.GetHardware("FeGpsRouting");

           m_SigGenTrigger = (SigGenTrigger)hwMgr.GetHardware("SigGenTrigger");
           m_SigGenDmaThread = (SigGenDmaThread)hwMgr.GetHardware("SigGenDmaThread");
           m_SigGenFeldsparArbManager = (SigGenFeldsparArbManager)hwMgr.GetHardware("SigGenFeldsparArbManager");
           m_SigGenService = (SigGenService)hwMgr.GetHardware("SigGenService");
           m_CRFSCalibrator = (CRFSCalibrator)hwMgr.GetHardware("CRFSCalibrator");
           m_InterruptMonitor = (CRFSInterruptMonitor)hwMgr.GetHardware("CRFSInterruptMonitor");
           // The 'as' cast yields null instead of throwing on a type mismatch. Init dereferences
           // this field without a check, so a container of this type has to be registered.
           m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
        }

        /// <summary>
        /// Refreshes only the RFIO8Control reference, which becomes null if the lookup finds
        /// nothing of that type. It returns false whatever the lookup finds.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_RFIO8Control = hwMgr.GetHardware("RFIO8Control") as RFIO8Control;
            return false;
        }

        /// <summary>
        /// Recomputes ValidHardware on every call. The capability block below, by contrast, runs
        /// once per container, because its guard flag is set on entry.
        /// </summary>
        public override void Init()
        {
            // Only these six are required. The RFIO controls, the GPS routing switch, the
            // interrupt monitor and the capabilities container are not part of the test.
            if ((m_CRFSHardware == null) || (m_SigGenTrigger == null) || (m_SigGenDmaThread == null) || (m_SigGenFeldsparArbManager == null) || (m_SigGenService == null) || (m_CRFSCalibrator == null))
            {
                m_ValidHardware = false;
            }
            else
            {
                m_ValidHardware = true;
            }
            
            // Update the HWCapabilitiesContainer 
            if (!m_HWCapabilitiesContainer.InternalSourcePresent)
            {
                // Setting this first means a later Init skips the whole block, so output ports are
                // never added twice. The 0x80000000 below is 2^31 bytes, 2 GiB of arb memory.
                m_HWCapabilitiesContainer.InternalSourcePresent = true;

                // Nominal values
                m_HWCapabilitiesContainer.SourceArbMemorySizeBytes = 0x80000000;
                m_HWCapabilitiesContainer.SourceArbSampleRateMaximum = 125e6;
                m_HWCapabilitiesContainer.SourceListSequence = true;
                m_HWCapabilitiesContainer.SourcePowerSearch = true;
                m_HWCapabilitiesContainer.SourceRepeatSupported = true;
                m_HWCapabilitiesContainer.SourceRuntimeScalingSupported = true;

                // Route output possibilities
                m_HWCapabilitiesContainer.AddSourceOutputPort(CRFSourceRFIO.Output, 20.0);
                m_HWCapabilitiesContainer.AddSourceOutputPort(CRFSourceRFIO.RF2_Output, 20.0);

                // The Output and RF2_Output ports above are advertised unconditionally. RF0 and
                // RF1 are offered only when an RFIOControl was bound.
                if (m_RFIOControl != null)
                {
                    m_HWCapabilitiesContainer.AddSourceOutputPort(CRFSourceRFIO.RF0_Output, 0.0);
                    m_HWCapabilitiesContainer.AddSourceOutputPort(CRFSourceRFIO.RF1_Output, 0.0);
                }

                // The JTAG-test direct output is offered only when the optional FeGpsRouting
                // switch was found at Bind.
                if (m_FeGpsRouting != null)
                {
                    m_HWCapabilitiesContainer.AddSourceOutputPort(CRFSourceRFIO.Direct_JtagTest_Output, -40.0);
                }
            }
        }

    /// <summary>
    /// Delegates to the DMA thread, whose SWTrigger blocks until its worker thread pulses back
    /// after handling an event.
    /// </summary>
    public virtual void SwTrigger()
    {
        m_SigGenDmaThread.SWTrigger();
    }

    /// <summary>
    /// Resets the Feldspar source first, then sets the CRFS hardware to one setpoint, hardware
    /// state 0 and sequencer mode off before calling Shutdown. The DMA thread is not stopped here.
    /// </summary>
    public virtual void Stop()
    {
        m_SigGenBaseFeldsparSource.ResetState();
        // Reinitialize the CRFSHardware to prepare for next usage.
        m_CRFSHardware.SetNumberOfSetpoints(1);
        m_CRFSHardware.SetHardwareState(0);
        m_CRFSHardware.ApplySequencerMode(false);
        m_CRFSHardware.Shutdown();
    }

    /// Perform the Feldspar specific setup for source output.
    protected virtual SigGenReturnCode SetupFeldsparSource()
    {
       // One config per segment, in the same order as SourceSegmentInfoList. An empty list yields
       // an empty array, which SetupPeriodicMark and the source still receive.
       var configs = new SigGenFeldsparSourceConfig[m_Config.SourceSegmentInfoList.Count];

       // Null for the first segment. A GatedSequence segment copies its main channel from this
       // config, so a gated segment needs another segment before it in the list.
       SigGenFeldsparSourceConfig previousConfig = null;
       for (int i = 0; i < m_Config.SourceSegmentInfoList.Count; i++)
       {
          configs[i] = new SigGenFeldsparSourceConfig();
          // Process one segment at a time.
          // Note that there is no error checking at this point it is assumed that
          // that all values passed in are valid. Any necessary checking should be
          // be done when the HADS requests are parsed.
          SetupFeldspar(configs[i], previousConfig, m_Config.SourceSegmentInfoList[i]);
          // Passed on so that the next segment can inherit from the config just built.
          previousConfig = configs[i];
       }

       // Now setup the periodic Mark and controls
       SetupPeriodicMark(configs);

       // Mark periods are filled only after all configs exist, because a gated segment looks back
       // at earlier configs. The Feldspar source's return code becomes this method's result, while
       // SetupPeriodicMark reports an oversized period by throwing.
       return m_SigGenBaseFeldsparSource.SetupFeldsparSource(configs, m_Config);
    } // SetupFeldsparSource

    /// <summary>
    /// Fills one segment's config from its requested time step. It always returns Success, because
    /// nothing in it changes feldsparReturnCode. Problems show only as the debug assert on an
    /// unknown waveform type, or as exceptions.
    /// </summary>
    protected SigGenReturnCode SetupFeldspar(SigGenFeldsparSourceConfig configs, SigGenFeldsparSourceConfig previousConfigs, CWSourceSegmentInfo segmentInfo)
    {
        SigGenReturnCode feldsparReturnCode = SigGenReturnCode.Success;
        // Shared state: the service sees each segment while it is processed, so after the loop in
        // SetupFeldsparSource it holds the last one.
        m_SigGenService.CurrentStepSettings = segmentInfo;
        
        TimeStepData tsd = segmentInfo.RequestedSourceStep;
            // Common parameters for all Feldspar modes.
            configs.WaveformType = tsd.WaveformType;
            // These values come straight from the time step, except NextTriggerAction. That one
            // comes from m_Config and is therefore the same for all segments.
            configs.ID = tsd.ID;
            configs.PlaybackMode = tsd.PlaybackMode;
            configs.PlayCount = tsd.PlayCount;
            configs.PlayDuration = tsd.Duration;
            configs.TriggerSource = tsd.TriggerSource;
            configs.NextTriggerAction = m_Config.NextTriggerAction;
            configs.TriggerOut = tsd.TriggerOut;
            configs.TriggerOutSelection = tsd.TriggerOutSelection;
            configs.ALCHoldRouting = tsd.ALCHoldRouting;
            configs.PulseRouting = tsd.PulseRouting;
            // The polarity enum is stored in the config as a short.
            configs.MarkerPolarity = (short) tsd.MarkerPolarity;

            // Setup the source output level
            this.SetupSourceLevel(configs, segmentInfo);

            // CW & Modulated parameters only for CW mode.
            // Arb waveforms are handled in the FeldsparArbManager when downloading waveforms.
            // Sequences are handled in the FeldsparArbManager when downloading sequences.
            // Gated Sequences are handled by the FeldsparArbManager when downloading gated sequences.
            switch (tsd.WaveformType)
            {
                // CW plays at zero frequency offset on the main channel. Modulation type, depth,
                // deviation and sample rate come from SetupModulationParameters.
                case CRFSWaveformType.CW:
                    configs.SourceChannelConfig[sm_MainChannel].CenterFrequency = 0.0;
                    SetupModulationParameters(configs, tsd);
                    break;
                // Arb and Sequence share one setup: the frequency offset becomes the center
                // frequency, modulation is cleared, and the step's own sample rate is used.
                case CRFSWaveformType.Arb:
                case CRFSWaveformType.Sequence:
                    configs.SourceChannelConfig[sm_MainChannel].CenterFrequency = tsd.FrequencyOffset;
                    configs.SourceChannelConfig[sm_MainChannel].DeviationScale = 0.0;
                    configs.SourceChannelConfig[sm_MainChannel].ModulationDepth = 0.0;
                    configs.SourceChannelConfig[sm_MainChannel].ModulationType = CRFSModulationType.None;
                    configs.SourceChannelConfig[sm_MainChannel].SampleRate = tsd.SampleRate;
                    break;
                case CRFSWaveformType.GatedSequence:
                    // A gated sequence copies the previous segment's main channel (index 0, the
                    // same as sm_MainChannel) rather than reading these settings from its own
                    // step. previousConfigs is null for the first segment.
                    configs.SourceChannelConfig[sm_MainChannel].CopyFrom(previousConfigs.SourceChannelConfig[0]);
                    break;
                default:
                    // Any other waveform type trips the assert only in debug builds. In release
                    // builds the main channel then gets no frequency or modulation settings from
                    // this switch.
                    Debug.Assert(false);
                    break;
            }

            // Common settings.
            configs.SourceChannelConfig[sm_MainChannel].InputMode = CRFSourceInputMode.IQ;
            // Set after the switch, so these input, output and phase-noise values hold for every
            // waveform type, including a gated segment's copied channel.
            configs.SourceChannelConfig[sm_MainChannel].OutputMode = CRFSourceOutputMode.MainPath;
            configs.SourceChannelConfig[sm_MainChannel].PhaseNoiseBreakHigh = 20e6;
            configs.SourceChannelConfig[sm_MainChannel].PhaseNoiseBreakLow = 10e6;
            configs.SourceChannelConfig[sm_MainChannel].PhaseNoiseLevel = -1000.0;

            // The alternate channel always gets a digital CW input on the alternate path. No other
            // alternate-channel field is set here.
            configs.SourceChannelConfig[sm_AlternateChannel].InputMode = CRFSourceInputMode.Digital_CW;
            configs.SourceChannelConfig[sm_AlternateChannel].OutputMode = CRFSourceOutputMode.AlternatePath;

        return feldsparReturnCode;
    }

    /// <summary>
    /// Sets main-channel modulation for CW segments. For AM, FM and PM, the sample rate is the
    /// modulation rate times the arb manager's sample count for that type: a rate of 1e3 with 100
    /// AM samples gives 1e5. Modulation types not listed leave these fields unchanged.
    /// </summary>
    void SetupModulationParameters(SigGenFeldsparSourceConfig config, TimeStepData tsd)
    {
        switch (tsd.ModulationType)
        {
            // No modulation, just continuous waves
            case CRFSModulationType.None:
                // Plain CW uses the Feldspar source's CW sample rate.
                config.SourceChannelConfig[sm_MainChannel].DeviationScale = 0.0;
                config.SourceChannelConfig[sm_MainChannel].ModulationDepth = 0.0;
                config.SourceChannelConfig[sm_MainChannel].ModulationType = tsd.ModulationType;
                config.SourceChannelConfig[sm_MainChannel].SampleRate = m_SigGenBaseFeldsparSource.CwSampleRate;
                break;

            // Amplitude modulation
            case CRFSModulationType.Amplitude:
                config.SourceChannelConfig[sm_MainChannel].DeviationScale = 0.0;
                config.SourceChannelConfig[sm_MainChannel].ModulationDepth = tsd.ModulationDepth;
                config.SourceChannelConfig[sm_MainChannel].ModulationType = tsd.ModulationType;
                config.SourceChannelConfig[sm_MainChannel].SampleRate
                    = tsd.ModulationRate * m_SigGenFeldsparArbManager.AmModulationSamples;
                break;
    
            // Frequency modulation
            case CRFSModulationType.Frequency:
                // FM and PM put the deviation in DeviationScale and set the depth to zero; AM does
                // the reverse.
                config.SourceChannelConfig[sm_MainChannel].DeviationScale = tsd.Deviation;
                config.SourceChannelConfig[sm_MainChannel].ModulationDepth = 0.0;
                config.SourceChannelConfig[sm_MainChannel].ModulationType = tsd.ModulationType;
                config.SourceChannelConfig[sm_MainChannel].SampleRate
                    = tsd.ModulationRate * m_SigGenFeldsparArbManager.FmModulationSamples;
                break;

            // Phase modulation
            case CRFSModulationType.Phase:
                config.SourceChannelConfig[sm_MainChannel].DeviationScale = tsd.Deviation;
                config.SourceChannelConfig[sm_MainChannel].ModulationDepth = 0.0;
                config.SourceChannelConfig[sm_MainChannel].ModulationType = tsd.ModulationType;
                config.SourceChannelConfig[sm_MainChannel].SampleRate
                    = tsd.ModulationRate * m_SigGenFeldsparArbManager.PmModulationSamples;
                break;
        }
    }

    /// <summary>
    /// Computes each segment's MarkPeriod as a sample count at the main channel's sample rate.
    /// Time-based segments use duration times sample rate. Record-count segments use the sample
    /// count of the referenced arb or sequence times PlayCount.
    /// </summary>
    void SetupPeriodicMark(SigGenFeldsparSourceConfig[] configs)
    {

        for (int i = 0; i < configs.Length; i++)
        {
            // Default for a playback mode or waveform type that matches none of the cases below.
            UInt64 period = 1;
            var playbackmode = configs[i].PlaybackMode;
            var waveformtype = configs[i].WaveformType;
            string waveformID = configs[i].ID;
            int playCount = configs[i].PlayCount;
            double playDuration = configs[i].PlayDuration;
            double sampleRate = configs[i].SourceChannelConfig[sm_MainChannel].SampleRate;

            // For a gated sequence, only the waveform type is taken from the nearest earlier
            // non-gated segment. Playback mode, ID, play count, duration and sample rate still
            // come from the gated config itself. The backward walk needs a non-gated segment
            // earlier in the array.
            if (waveformtype == CRFSWaveformType.GatedSequence)
            {
                int j = i;
                while (waveformtype == CRFSWaveformType.GatedSequence)
                {
                    --j;
                    waveformtype = configs[j].WaveformType;
                }
            }
            switch (playbackmode)
            {
                case CRFSPlaybackMode.TimeBased:
                    // Rounded to the nearest sample: 0.001 s at a sample rate of 125e6 gives
                    // 125000.
                    period = (UInt64)Math.Round(playDuration * sampleRate);
                    break;
                case CRFSPlaybackMode.RecordCount:
                    // Only Arb and Sequence are handled here; a record-count segment of any other
                    // type keeps period 1.
                    if (waveformtype == CRFSWaveformType.Arb)
                    {
                        // The arb must already be known to the arb manager under this ID. Its
                        // per-play sample count is multiplied by PlayCount.
                        var arbWaveform = m_SigGenFeldsparArbManager.FindArbWaveform(waveformID);
                        // Number of samples in each play * the number of plays
                        period = (UInt64)playCount * arbWaveform.NumberOfSamples;
                    }
                    else if (waveformtype == CRFSWaveformType.Sequence)
                    {
                        // A sequence's length is the sum, over its records, of each record's arb
                        // samples times its repetitions. Records of 1000 samples x3 and 500
                        // samples x2 give 4000, and a PlayCount of 5 makes the period 20000.
                        var sequence = m_SigGenFeldsparArbManager.FindSequence(waveformID);
                        UInt64 totalSamplesInSequence = 0;
                        for (int j = 0; j < sequence.SequenceRecords.Count; ++j)
                        {
                            var arbWaveform = m_SigGenFeldsparArbManager.FindArbWaveform(sequence.SequenceRecords[j].ID);
                            int repetitions = (int)(sequence.SequenceRecords[j].Repetitions);
                            totalSamplesInSequence += (arbWaveform.NumberOfSamples * (UInt64)repetitions); 
                        }
                        // Number of samples in each play * the number of plays
                        period = (UInt64)playCount * totalSamplesInSequence;
                    }
                    break;
            }

           // 4294967295 is UInt32.MaxValue, the largest value MarkPeriod can hold. A larger period
           // throws, leaving earlier configs already updated and this config and later ones
           // unchanged.
           if (period > 4294967295UL)
           {
              throw new Exception("Mark period exceeds maximum size of unsigned int");
           }
           configs[i].SourceChannelConfig[sm_MainChannel].MarkPeriod = (UInt32)period;
        }
    }

    /// <summary>
    /// Takes the main channel's Level from the calibrator's cached IQ runtime scaling for this
    /// segment. It falls back to 1.0 when no cached result exists.
    /// </summary>
    private void SetupSourceLevel(SigGenFeldsparSourceConfig config, CWSourceSegmentInfo segmentInfo)
    {
        // Get the source play level. The information should be available in the
        // calibration results at this point. Unfortunately there is no good way
        // to specify a user defined level, the nominal or leveled level is the only measured
        // values.
        var result = m_CRFSCalibrator.GetCacheResult(segmentInfo);
        if (result != null)
        {
            config.SourceChannelConfig[sm_MainChannel].Level = result.iqRuntimeScaling;
        }
        else
        {
            // set it to full by default.
            config.SourceChannelConfig[sm_MainChannel].Level = 1.0;
        }
    }

    }

}
