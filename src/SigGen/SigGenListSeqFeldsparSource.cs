/*
 * Turns an array of per-entry source configurations into a hardware sequence list and a recorded
 * control stream that plays the entries in order, optionally looping back to the first.
 * SetupFeldsparSource stores the array in m_Config and preloads waveforms. It then builds the
 * sequence list, and only if that succeeds walks the entries again to program the control stream.
 * The sequence list pass decides for each entry whether it plays for a bounded sample count or
 * runs until aborted, adding the mark periods of following NoWaveform entries to the preceding
 * waveform's duration. The control stream pass drives the source, trigger and CRFS hardware entry
 * by entry, waits on source events, and records three stream positions that callers read back.
 * Bind fetches the trigger and CRFS objects that Init then checks for.
 */
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.CRFSControlLib;
using Agilent.SAPhysics.Interfaces10;
using Agilent.SAPhysics.Interfaces17;
using System;
using HADS.Core;

namespace HADS.SigGen
{
    /// <summary>
    /// Plays a list of entries through one sequence list and a control stream. It binds a trigger
    /// object and a second CRFS hardware object on top of what the base class binds, and exposes
    /// where the control stream's main, loopback and end sections begin.
    /// </summary>
    public class SigGenListSeqFeldsparSource : SigGenBaseFeldsparSource
    {
        /// <summary>
        /// Trigger object fetched by name in Bind. It sets trigger sources and outputs, and blocks
        /// in WaitForTrigger while the control stream is programmed.
        /// </summary>
        private SigGenTrigger m_SigGenTrig;
        /// <summary>
        /// CRFS hardware fetched by name in Bind, used for the state move and IQ programming of
        /// every entry after the first; the base class's m_CRFSHardware is used for the first
        /// entry, the settling delays and the loopback.
        /// </summary>
        private CRFSHardware m_CRFSHardwareLocal;

        /// <summary>
        /// Control stream Count recorded on the first loop pass, after entry 0's marker settings
        /// are applied and before its index is written to user register 0. All three indices stay
        /// at their previous values until SetupControlStream reaches the point that records them.
        /// </summary>
        private int m_CSMainSectionIndex = 0;
        /// <summary>
        /// Count recorded when the last entry finishes under repeat, before the steps that lead
        /// back to entry 0 are recorded.
        /// </summary>
        private int m_CSLoopbackSectionIndex = 0;
        /// <summary>
        /// Count recorded after the last entry has been fully handled, in both the finite and the
        /// repeating case.
        /// </summary>
        private int m_CSEndSectionIndex = 0;

        /// <summary>
        /// These three values are written only by SetupControlStream and are not reset when it
        /// starts, so after a failed run they may still hold values from an earlier run or a
        /// partial one.
        /// </summary>
        public int CSMainSectionIndex
        {
            get { return m_CSMainSectionIndex; }
        }

        public int CSLoopbackSectionIndex
        {
            get { return m_CSLoopbackSectionIndex; }
        }

        public int CSEndSectionIndex
        {
            get { return m_CSEndSectionIndex; }
        }


        /// <summary>
        /// Looks up the two extra hardware objects by name after the base binding. The direct casts
        /// throw InvalidCastException if a name maps to another type, but a missing object (null)
        /// passes through the cast and is caught later by Init.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_SigGenTrig = (SigGenTrigger)(hwMgr.GetHardware("SigGenTrigger"));
            m_CRFSHardwareLocal = (CRFSHardware)hwMgr.GetHardware("CRFSHardware");
        }


        /// <summary>
        /// Runs the base checks first, then marks the hardware invalid if either object from Bind
        /// is missing; otherwise the base class's verdict in m_ValidHardware is kept.
        /// </summary>
        public override void Init()
        {
            base.Init();
            // Perform more hwMgr.GetHardware() checks than the base class -
            // specifically do a check for the required HW Managers for this
            // class.
            if (m_SigGenTrig == null || m_CRFSHardwareLocal == null)
            {
                m_ValidHardware = false;
            }
            else
            {
                m_ValidHardware = m_ValidHardware;
            }
        }


        /// <summary>
        /// Builds the sequence list and programs the control stream for the
        /// given source configurations.
        /// </summary>
        public override SigGenReturnCode SetupFeldsparSource(SigGenFeldsparSourceConfig[] config,
                                                       SigGenBaseConfig sigGenConfig)
        {
            SigGenReturnCode rc = SigGenReturnCode.Success;

            // SetupSequenceList and SetupControlStream both read the entries from m_Config, so it
            // must be stored before either runs; only the array reference is kept, so later
            // changes by the caller to the same array are seen here.
            m_Config = config;

            // Preload any waveforms that are needed
            PreloadWaveformData();

            // Setup the sequence list
            rc = SetupSequenceList(sigGenConfig);

            // Setup the control stream
            if (rc == SigGenReturnCode.Success)
            {
                // The control stream is programmed only when the sequence list was built
                // successfully; otherwise the sequence list's return code is passed back
                // unchanged.
                rc = SetupControlStream(sigGenConfig);
            }

            return rc;
        }

        /// <summary>
        /// Walks the entries in order and appends sequences for each one that carries a waveform,
        /// with seqIndex as a counter shared by all appends. An entry either plays continuously
        /// until aborted or for a bounded number of samples. NoWaveform entries add nothing
        /// themselves, but they lengthen a bounded predecessor by their mark periods.
        /// </summary>
        private SigGenReturnCode SetupSequenceList(SigGenBaseConfig sigGenConfig)
        {
            // Only channel 0's sequence list is built, and sequences are appended to whatever the
            // list already holds.
            SequenceList seqList = m_SourceApi.SourceApi.Channels[0].Arb.SequenceList;

            // Create the sequence list
            int seqIndex = 0;
            for (int x=0; x<m_Config.Length; x++)
            {
                switch (m_Config[x].WaveformType)
                {
                    case CRFSWaveformType.NoWaveform:
                        break;

                    case CRFSWaveformType.BlockRAM:
                        ulong totalSamples = 0;
                        // For block RAM, AbortAlways and AlwaysExact go straight to continuous
                        // play, and only Exact looks ahead for a bounded duration; arb waveforms
                        // and sequences below treat AlwaysExact like Exact instead.
                        bool continuousPlay = (m_Config[x].PlaybackMode == CRFSPlaybackMode.AbortAlways ||
                                                   m_Config[x].PlaybackMode == CRFSPlaybackMode.AlwaysExact);

                        // Mark period specified, try to find any remaining
                        // entries.
                        if (m_Config[x].PlaybackMode == CRFSPlaybackMode.Exact)
                        {
                            // A final Exact entry with no repeat has nothing to hand over to, so
                            // it runs continuously. With a nonzero RepeatCount the same entry gets
                            // a bounded duration instead, so the list can loop back after it.
                            if (x == (m_Config.Length - 1) && sigGenConfig.RepeatCount == 0)
                            {
                                // If last, always play, just setup a continuous playback
                                continuousPlay = true;
                            }
                            else
                            {
                                // Worked example: entries [BlockRAM Exact mark 1000, NoWaveform
                                // Exact mark 500, ArbWaveform …] give 1000 + 500 = 1500 samples.
                                // The scan stops at the ArbWaveform entry with index 2, not the
                                // array length, so the block RAM plays for 1500 samples.
                                totalSamples = m_Config[x].SourceChannelConfig[0].MarkPeriod;

                                // Loop through the remaining entries
                                int index = x + 1;
                                for (; index < m_Config.Length; index++)
                                {
                                    // The scan covers only the run of NoWaveform entries directly
                                    // after this one; the next real waveform ends it.
                                    if (m_Config[index].WaveformType != CRFSWaveformType.NoWaveform) break;

                                    // For block RAM, following NoWaveform entries in AlwaysExact
                                    // or Immediate mode neither add samples nor stop the scan.
                                    if (m_Config[index].PlaybackMode == CRFSPlaybackMode.Exact)
                                    {
                                        totalSamples += m_Config[index].SourceChannelConfig[0].MarkPeriod;
                                    }
                                    else if (m_Config[index].PlaybackMode == CRFSPlaybackMode.AbortAlways)
                                    {
                                        // AbortAlways, fall through to setup sequence list
                                        continuousPlay = true;
                                        break;
                                    }
                                } // end for (; index < config.Length; index++)

                                // index equals the length only if the scan ran off the end without
                                // a break, meaning every later entry was a NoWaveform entry that
                                // did not force continuous play. With no repeat nothing follows
                                // them, so the waveform runs continuously.
                                if (index == m_Config.Length && sigGenConfig.RepeatCount == 0)
                                {
                                    // Reached last waveform
                                    continuousPlay = true;
                                }
                            }
                        }

                        if (continuousPlay)
                        {
                            SetupPlayContinuous(m_Config[x].WaveformType, null, null, seqList,
                                                 ref seqIndex, false);
                        }
                        else
                        {
                            SetupPlayDuration(m_Config[x].WaveformType, null, null, totalSamples,
                                               seqList, ref seqIndex);
                        }

                        break;

                    case CRFSWaveformType.ArbWaveform:

                        // Get the waveform
                        SigGenArbWaveform waveform = m_SigGenFeldsparArbManager.FindArbWaveform(m_Config[x].ID);
                        totalSamples = 0;

                        // Only Immediate sets the continuous-abort flag passed on to
                        // SetupPlayContinuous, while both AbortAlways and Immediate make the entry
                        // run until aborted.
                        bool continuousWaveformPlay = m_Config[x].PlaybackMode == CRFSPlaybackMode.Immediate;

                        bool runToAbortWaveform = (m_Config[x].PlaybackMode == CRFSPlaybackMode.AbortAlways ||
                                             m_Config[x].PlaybackMode == CRFSPlaybackMode.Immediate);

                        // Mark period specified, try to find any remaining
                        // entries.
                        if (m_Config[x].PlaybackMode == CRFSPlaybackMode.Exact || 
                                m_Config[x].PlaybackMode == CRFSPlaybackMode.AlwaysExact)
                        {
                            // This is the same last-entry rule as for block RAM: a final bounded
                            // entry switches to running until aborted only when there is no
                            // repeat.
                            if (x == (m_Config.Length - 1) && sigGenConfig.RepeatCount == 0)
                            {
                                runToAbortWaveform = true;
                            }
                            else
                            {
                                // Example: [ArbWaveform Exact mark 2000, NoWaveform AlwaysExact
                                // mark 300, NoWaveform Immediate …] sums to 2300, then the
                                // Immediate entry breaks the scan and forces run-to-abort, so the
                                // sum is not used.
                                totalSamples = m_Config[x].SourceChannelConfig[0].MarkPeriod;

                                // Loop through the remaining entries
                                int index = x + 1;
                                for (; index < m_Config.Length; index++)
                                {
                                    if (m_Config[index].WaveformType != CRFSWaveformType.NoWaveform) break;

                                    if (m_Config[index].PlaybackMode == CRFSPlaybackMode.Exact || 
                                        m_Config[index].PlaybackMode == CRFSPlaybackMode.AlwaysExact)
                                    {
                                        totalSamples += m_Config[index].SourceChannelConfig[0].MarkPeriod;
                                    }
                                    else if (m_Config[index].PlaybackMode == CRFSPlaybackMode.AbortAlways ||
                                               m_Config[index].PlaybackMode == CRFSPlaybackMode.Immediate)
                                    {
                                        // AbortAlways / Immediate, fall through to setup sequence list
                                        runToAbortWaveform = true;
                                        break;
                                    }
                                } // end for (; index < config.Length; index++)

                                // Without the break, all following entries were NoWaveform; as
                                // with block RAM, a non-repeating list then runs this entry until
                                // aborted.
                                if (index == m_Config.Length && sigGenConfig.RepeatCount == 0)
                                {
                                    // Reached last waveform
                                    runToAbortWaveform = true;
                                }
                            }
                        }


                        if (runToAbortWaveform)
                        {
                            SetupPlayContinuous(m_Config[x].WaveformType, waveform, null, seqList, ref seqIndex, 
                                                continuousWaveformPlay);
                        }
                        else
                        {
                            SetupPlayDuration(m_Config[x].WaveformType, waveform, null, totalSamples,
                                               seqList, ref seqIndex);
                        }
                        break;

                    // A named sequence follows the arb waveform rules exactly, but passes the
                    // SigGenSequence to the play helpers instead of a single waveform.
                    case CRFSWaveformType.Sequence:

                        SigGenSequence seq = m_SigGenFeldsparArbManager.FindSequence(m_Config[x].ID);
                        totalSamples = 0;

                        bool continuousSequencePlay = m_Config[x].PlaybackMode == CRFSPlaybackMode.Immediate;

                        bool runToAbortSequence = (m_Config[x].PlaybackMode == CRFSPlaybackMode.AbortAlways ||
                                             m_Config[x].PlaybackMode == CRFSPlaybackMode.Immediate);

                        // Mark period specified, try to find any remaining
                        // entries.
                        if (m_Config[x].PlaybackMode == CRFSPlaybackMode.Exact || 
                            m_Config[x].PlaybackMode == CRFSPlaybackMode.AlwaysExact)
                        {
                            if (x == (m_Config.Length - 1) && sigGenConfig.RepeatCount == 0)
                            {
                                // If last, always play, just setup a continuous playback
                                runToAbortSequence = true;
                            }
                            else
                            {
                                totalSamples = m_Config[x].SourceChannelConfig[0].MarkPeriod;

                                // Loop through the remaining entries
                                int index = x + 1;
                                for (; index < m_Config.Length; index++)
                                {
                                    if (m_Config[index].WaveformType != CRFSWaveformType.NoWaveform) break;

                                    if (m_Config[index].PlaybackMode == CRFSPlaybackMode.Exact ||
                                        m_Config[index].PlaybackMode == CRFSPlaybackMode.AlwaysExact)
                                    {
                                        totalSamples += m_Config[index].SourceChannelConfig[0].MarkPeriod;
                                    }
                                    else if (m_Config[index].PlaybackMode == CRFSPlaybackMode.AbortAlways ||
                                               m_Config[index].PlaybackMode == CRFSPlaybackMode.Immediate)
                                    {
                                        // AbortAlways / Immediate, fall through to setup sequence list
                                        runToAbortSequence = true;
                                        break;
                                    }
                                } // end for (; index < config.Length; index++)

                                if (index == m_Config.Length && sigGenConfig.RepeatCount == 0)
                                {
                                    // Reached last waveform
                                    runToAbortSequence = true;
                                }
                            }
                        }

                        if (runToAbortSequence)
                        {
                            SetupPlayContinuous(m_Config[x].WaveformType, null, seq, seqList, ref seqIndex, 
                                                continuousSequencePlay);
                        }
                        else
                        {
                            SetupPlayDuration(m_Config[x].WaveformType, null, seq, totalSamples,
                                               seqList, ref seqIndex);
                        }

                        break;
                } //end switch (config[i].WaveformType)
            }

            // The last sequence is pointed back to sequence 0, so playback returns to the first
            // sequence after the last. Any nonzero RepeatCount is handled the same way, and no
            // count is applied here.
            if (sigGenConfig.RepeatCount != 0)
            {
                // Set the repeat sequence to go back to the first sequence
                seqList[seqList.Count - 1].NextSequence = 0;
            }

            // The return value comes from CheckSequenceAndFieldCounts on the finished list.
            return CheckSequenceAndFieldCounts(seqList);
        }


        /// <summary>
        /// Programs the first entry directly, starts the source, then walks every entry. Each pass
        /// waits for the entry's trigger and applies its marker and channel settings. It then
        /// prepares the next entry's abort interval, trigger, signal masks, mark period and sample
        /// rate before waiting for the current entry's mark. The thrust count in user register 1,
        /// the entry index in user register 0 and several flags carry state from one pass to the
        /// next. Any exception becomes Failure, and control stream mode is switched off and
        /// unlocked on every exit.
        /// </summary>
        private SigGenReturnCode SetupControlStream(SigGenBaseConfig sigGenConfig)
        {
            int i;
            // Mirrored to user register 1 before each Thrust. It rises by one to advance, drops by
            // one to undo a pending advance, and rises by two at the end of a finite run.
            int thrustCount = 0;

            // True while a thrust has been issued whose count must be taken back at the top of the
            // next pass.
            bool assertTriggerOut = false;
            // Set when an AbortAlways or Immediate entry borders a NoWaveform entry. It survives
            // into later passes so that an Exact NoWaveform entry leading into a waveform can
            // start a long field sequence transition. It is cleared once a NoWaveform entry hands
            // over to a waveform.
            bool makeSequenceCompleteTransition = false;
            // Decides whether the pass blocks for apoPreLoadPulse after programming.
            bool waitForSeqComplete = false;
            // Set when a transition lowered or left the mark period changed; the next pass
            // restores the current entry's own mark period right after its trigger arrives.
            bool longFieldTransition = false;
            // Requests the extra sequence-advance handshake after the mark wait;
            // longFieldTrigSource records which trigger the next entry uses for it.
            bool longFieldSequenceTransition = false;

            ulong markPeriod;
            CRFSTriggerSource longFieldTrigSource = CRFSTriggerSource.Continuous;
            SigGenFeldsparSourceConfig currentConfig = null;
            SigGenFeldsparSourceConfig nextConfig = null;
            // Set the return code to success by default, and use the control
            // stream mode logic to adjust the given config.
            SigGenReturnCode rc = SigGenReturnCode.Success;

            Source source = m_SourceApi.SourceApi;
            // Mask of trigger generator 0. Its mark bits choose which event drives the trigger
            // output for the next entry, and it is cleared at the start of each pass.
            SourceMarkMask waitEvents = source.TriggerGenerator[0].Mask;

            // Any nonzero RepeatCount counts as endless repeat here, matching the loop-back set up
            // in the sequence list.
            bool infiniteRepeat = sigGenConfig.RepeatCount != 0;

            // Entry 0 is set up outside the loop. An empty m_Config makes the first index throw,
            // which the catch turns into Failure.
            try
            {
                // Store the current configuration locally
                currentConfig = m_Config[0];

                // Setup the control stream prerequisite settings
                SetupMarkerRoutingAndPolarity(currentConfig);
                source.Apply();

                // Mask the status interrupt so that it won't interfere with
                // the sequencing below.
                m_InterruptMonitor.MaskStatusInterrupts();

                // Need to force an initial CS state change for correct signal polarity
                m_CRFSHardware.Move2NextState();

                // Prevent state transitions CRFS state machine state and
                // control stream mode state until disposal
                m_SourceApi.LockControlStreamMode();

                // Ensure the control stream does not stream automatically
                m_SourceApi.SetControlStreamMode(true);

                // Reset the indices
                source.ControlStream.Count = 0; 

                // If needed, resize the control stream buffer
                if (infiniteRepeat && source.ControlStream.Buffer.Length < 524288)
                {
                    // The buffer is enlarged only for the repeating case, and only when it holds
                    // fewer than 524288 entries; a larger buffer is left alone.
                    source.ControlStream.Buffer = new int[524288];
                }

                // Program the FPGA for this waveform
                m_CRFSHardware.ProgramIQ(0);

                // Set DAC scale/offset/dig gain in the waveform source 
                for (i = 0; i < (currentConfig.SourceChannelConfig.Length); i++)
                {
                    SetupFeldsparChannel(currentConfig.SourceChannelConfig[i], i);
                }

                // Apply the trigger configuration
                m_SigGenTrig.SetupTrigger(currentConfig.TriggerSource);

                // Determine the sequence abort interval
                uint abortInterval = 0;
                // Only Immediate entries get a nonzero abort interval. Example: PlayDuration 0.5
                // and SampleRate 100 give 50 clocks. A product that rounds below 2, such as 0.4,
                // is raised to 2, and anything above uint.MaxValue is clamped before the cast.
                // Math.Round rounds halves to even, so 2.5 becomes 2.
                if (currentConfig.PlaybackMode == CRFSPlaybackMode.Immediate)
                {
                    double dwellClocks = Math.Round(currentConfig.PlayDuration *
                            currentConfig.SourceChannelConfig[0].SampleRate);

                    // Sequence abort interval should be at least 2
                    abortInterval = (uint)Math.Max(2, Math.Min(dwellClocks, uint.MaxValue));
                }

                // Configure the sequence abort interval via the app layer
                source.SequenceAbortInterval = abortInterval;

                // Program the mark period for the Feldspar source channel
                markPeriod = currentConfig.SourceChannelConfig[0].MarkPeriod;
                // Entry 0 starts with its own mark period; transitions in the loop may lower it to
                // 1 and restore it later.
                source.Channels[0].MarkPeriod = markPeriod;

                // Apply the source settings
                source.Apply(true);

                // Start the source
                source.Start();

                // Free-running entries only need the trigger output set and a finished load.
                // Triggered entries are released by a thrust that raises user register 1, then
                // wait for the sync point before the trigger output is set.
                if (currentConfig.TriggerSource == CRFSTriggerSource.Continuous)
                {
                    // TRIGGER MODE - FREE RUN
                    m_SigGenTrig.SetTriggerOut(currentConfig.TriggerOut, CRFSTriggerSource.Continuous);
                    source.Apply();

                    // Wait for the load to complete
                    source.WaitForEvent(SourceEvent.apoLoadComplete);
                }
                else
                {
                    // All other trigger modes - advance the trigger count
                    // register and thrust.
                    thrustCount++;
                    // thrustCount becomes 1 here, and the matching undo in the first loop pass
                    // brings it back to 0.
                    source.WriteUserRegister(1, thrustCount);

                    source.Command(SourceCommand.Thrust);
                    assertTriggerOut = true;

                    // Wait for the sync point
                    source.WaitForEvent(SourceEvent.apoSyncPoint);

                    // Setup the trigger out
                    m_SigGenTrig.SetTriggerOut(currentConfig.TriggerOut, currentConfig.TriggerSource);
                    source.Apply();
                }
            
                // Load through the control stream
                source.DelayedLoad = DelayedLoad.ControlStreamLoad;

                // Program the control stream for each entry
                for (i = 0; i < (m_Config.Length); i++)
                {
                    // Wait for the trigger of the current entry
                    m_SigGenTrig.WaitForTrigger(currentConfig.TriggerSource);

                    // Throughout a pass, currentConfig is entry i and nextConfig is the entry
                    // after it, or entry 0 again when repeating. From here on, loads go through
                    // the control stream until the final non-repeating entry switches delayed
                    // loading off.
                    if (longFieldTransition)
                    {
                        source.Channels[0].MarkPeriod = currentConfig.SourceChannelConfig[0].MarkPeriod;
                        longFieldTransition = false;
                    }

                    // Program some things the next loop otherwise
                    waitEvents.Mask = 0;
                    // Marker routing is reapplied on every pass; channel settings are reapplied
                    // only after entry 0, because the code before the loop already set them for
                    // entry 0.
                    SetupMarkerRoutingAndPolarity(currentConfig);

                    if (i != 0)
                    {
                        for (int j = 0; j < currentConfig.SourceChannelConfig.Length; j++)
                        {
                            SetupFeldsparChannel(currentConfig.SourceChannelConfig[j], j);
                        }
                    }

                    source.Apply();

                    // Each later entry moves the CRFS state machine on and loads the IQ data for
                    // entry i. For entry 0 the code before the loop already did this, so this pass
                    // records the start of the main section instead.
                    if (i != 0)
                    {
                        // Change to the next CRFS state and program IQ for
                        // the next data file.
                        m_CRFSHardwareLocal.Move2NextState();
                        m_CRFSHardwareLocal.ProgramIQ(i);
                    }
                    else
                    {
                        m_CSMainSectionIndex = source.ControlStream.Count;
                    }
                    // end  if (i != 0)
                    source.WriteUserRegister(0, i);

                    // Undo the pending thrust count
                    if (assertTriggerOut)
                    {
                        // A thrust issued earlier is taken back by lowering the count and
                        // thrusting again.
                        thrustCount--;
                        source.WriteUserRegister(1, thrustCount);
                        source.Command(SourceCommand.Thrust);

                        assertTriggerOut = false;
                    }

                    // Wait for any following level changes to the CRFS
                    // interface (and any other relays) to settle
                    m_CRFSHardware.DelayForSettling(300);

                    // The final entry is the one whose successor would be past the end of
                    // m_Config.
                    bool lastWaveform = (i + 1 == m_Config.Length);

                    // The else branch handles only the final entry of a finite run. With repeat,
                    // the final entry is set up like any other, with entry 0 as its successor.
                    if (!lastWaveform || infiniteRepeat)
                    {
                        // Setup for the next waveform
                        nextConfig = lastWaveform ? m_Config[0] : m_Config[i + 1];


                        // A NoWaveform successor leaves the abort interval from the previous
                        // programming in place.
                        if (nextConfig.WaveformType != CRFSWaveformType.NoWaveform)
                        {
                            if (nextConfig.PlaybackMode != CRFSPlaybackMode.Immediate)
                            {
                                abortInterval = 0;
                            }
                            else
                            {
                                double dwellClocks = Math.Round(nextConfig.PlayDuration *
                                        nextConfig.SourceChannelConfig[0].SampleRate);

                                // Sequence abort interval should be at least 2
                                abortInterval = (uint)Math.Max(2, Math.Min(dwellClocks, uint.MaxValue));
                            }

                            source.SequenceAbortInterval = abortInterval;
                        }

                        // Setup the Feldspar trigger
                        m_SigGenTrig.SetupTrigger(nextConfig.TriggerSource);

                        // Setup the sequence advance mask
                        source.Signal.User0.Mask = 0;
                        source.Signal.SeqAdvance.Mask = 0;
                        source.Signal.Pause.Mask = 0;

                        // All three masks are already cleared at this point. The flag set here is
                        // not reset by a waveform-to-waveform transition, so it stays raised until
                        // a NoWaveform entry hands over to a waveform.
                        if (currentConfig.PlaybackMode == CRFSPlaybackMode.AbortAlways
                            || currentConfig.PlaybackMode == CRFSPlaybackMode.Immediate)
                        {
                            if (currentConfig.WaveformType == CRFSWaveformType.NoWaveform ||
                                nextConfig.WaveformType == CRFSWaveformType.NoWaveform)
                            {
                                makeSequenceCompleteTransition = true;
                            }
                        }

                        // Run-to-abort entries with a waveform successor mark User0 on the
                        // sequence mark and arm sequence advance from the next entry's trigger:
                        // PXI and PXI0 use TrigMark, Controller uses CtrlMark, and None and
                        // Continuous need nothing. A NoWaveform successor leaves every mask clear
                        // and skips the mark wait. In both cases longFieldTransition makes the
                        // next pass rewrite the mark period.
                        switch (currentConfig.PlaybackMode)
                        {
                            case CRFSPlaybackMode.AbortAlways:
                            case CRFSPlaybackMode.Immediate:
                                if (nextConfig.WaveformType == CRFSWaveformType.NoWaveform)
                                {
                                    source.Signal.User0.Mask = 0;
                                    waitForSeqComplete = false;
                                    source.Signal.SeqAdvance.Mask = 0;
                                }
                                else
                                {
                                    source.Signal.User0.SequenceMark = 1;
                                    waitForSeqComplete = true;

                                    switch (nextConfig.TriggerSource)
                                    {
                                        case CRFSTriggerSource.None:
                                        case CRFSTriggerSource.Continuous:
                                            break;

                                        case CRFSTriggerSource.PXI:
                                        case CRFSTriggerSource.PXI0:
                                            source.Signal.SeqAdvance.TrigMark = 1;
                                            break;

                                        case CRFSTriggerSource.Controller:
                                            source.Signal.SeqAdvance.CtrlMark = 1;
                                            break;
                                    }
                                }

                                source.Signal.Pause.Mask = 0;
                                longFieldTransition = true;
                                break;

                            // Bounded entries always wait for their mark. They use the period mark
                            // when a NoWaveform entry sits on either side of a non-final
                            // transition, and the sequence mark otherwise.
                            case CRFSPlaybackMode.Exact:
                            case CRFSPlaybackMode.AlwaysExact:
                                if ((currentConfig.WaveformType == CRFSWaveformType.NoWaveform ||
                                     nextConfig.WaveformType == CRFSWaveformType.NoWaveform) && !lastWaveform)
                                {
                                    source.Signal.User0.PeriodMark = 1;
                                }
                                else
                                {
                                    source.Signal.User0.SequenceMark = 1;
                                }
                                waitForSeqComplete = true;

                                // A NoWaveform entry that follows a run-to-abort neighbour and
                                // leads into a waveform is handed over through the long field
                                // sequence transition after the mark wait, using the next entry's
                                // trigger.
                                if (currentConfig.WaveformType == CRFSWaveformType.NoWaveform &&
                                    nextConfig.WaveformType != CRFSWaveformType.NoWaveform &&
                                    makeSequenceCompleteTransition)
                                {
                                    // Setup for a long field transition
                                    longFieldSequenceTransition = true;
                                    longFieldTrigSource = nextConfig.TriggerSource;
                                }

                                source.Signal.SeqAdvance.Mask = 0;

                                // When the next entry is NoWaveform, runs free, or uses the long
                                // field transition, the source only pauses, and user register 3 is
                                // 0. Otherwise it pauses on the sequence mark with the sync assert
                                // queue on and register 3 at 1.
                                if ((nextConfig.WaveformType == CRFSWaveformType.NoWaveform) ||
                                    (nextConfig.TriggerSource == CRFSTriggerSource.Continuous) ||
                                    longFieldSequenceTransition)
                                {
                                    // Just pause, wait for next event
                                    source.Signal.Pause.Mask = 0;
                                    source.SyncAssertQueueEnabled = false;
                                    source.WriteUserRegister(3, 0);
                                }
                                else
                                {
                                    // Pause & assert the sync line until the control stream
                                    // has made it to the next entry
                                    source.Signal.Pause.SequenceMark = 1;
                                    source.SyncAssertQueueEnabled = true;
                                    source.WriteUserRegister(3, 1);
                                }

                                // A free-running successor gets its full mark period at once.
                                // Every other case drops the period to 1 here, and
                                // longFieldTransition makes the next pass restore the entry's own
                                // period.
                                if (longFieldSequenceTransition)
                                {
                                    source.Channels[0].MarkPeriod = 1;
                                    longFieldTransition = true;
                                }
                                else if (nextConfig.TriggerSource == CRFSTriggerSource.Continuous)
                                {
                                    // use a full mark period for a free running next entry
                                    source.Channels[0].MarkPeriod = nextConfig.SourceChannelConfig[0].MarkPeriod;
                                }
                                else
                                {
                                    source.Channels[0].MarkPeriod = 1;
                                    longFieldTransition = true;
                                }

                                break;
                        }

                        // Apply the waveform's settings
                        source.Apply();

                        // Reset the pre-load status bit before programming
                        // next file
                        source.ClearEvents(SourceEvent.apoPreLoadPulse);

                        // The flag is cleared once a NoWaveform entry leads into a waveform. The
                        // Exact branch above has already read it, so this pass's long field
                        // request is unaffected.
                        if (currentConfig.WaveformType == CRFSWaveformType.NoWaveform &&
                            nextConfig.WaveformType != CRFSWaveformType.NoWaveform)
                        {
                            makeSequenceCompleteTransition = false;
                        }

                        // Setup the trigger output events for the next entry
                        if (nextConfig.TriggerOut != CRFSTriggerOutput.None)
                        {
                            // For a NoWaveform successor, the trigger output fires on the period
                            // mark after a bounded entry, or is set directly on the trigger object
                            // after a run-to-abort entry. For a waveform successor it fires on the
                            // sequence mark in both modes.
                            if (nextConfig.WaveformType == CRFSWaveformType.NoWaveform)
                            {
                                switch (currentConfig.PlaybackMode)
                                {
                                    case CRFSPlaybackMode.Exact:
                                    case CRFSPlaybackMode.AlwaysExact:
                                        waitEvents.PeriodMark = 1;
                                        break;

                                    case CRFSPlaybackMode.AbortAlways:
                                    case CRFSPlaybackMode.Immediate:
                                        m_SigGenTrig.SetTriggerOut(nextConfig.TriggerOut, nextConfig.TriggerSource, 
                                            nextConfig.TriggerOutSelection);
                                        break;
                                }
                            }
                            else
                            {
                                switch (currentConfig.PlaybackMode)
                                {
                                    case CRFSPlaybackMode.Exact:
                                    case CRFSPlaybackMode.AlwaysExact:
                                        waitEvents.SequenceMark = 1;
                                        break;

                                    case CRFSPlaybackMode.AbortAlways:
                                    case CRFSPlaybackMode.Immediate:
                                        waitEvents.SequenceMark = 1;
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // No trigger output is wanted for the next entry, so no mark drives
                            // the generator.
                            waitEvents.Mask = 0;
                        }

                        // Set the sample rate of the next entry
                        if (nextConfig.WaveformType != CRFSWaveformType.NoWaveform)
                        {
                            // A waveform successor takes its own sample rate and enables the
                            // FeldMrk0 marker on the sequence mark; a NoWaveform successor keeps
                            // the current rate and turns that marker off.
                            source.Channels[0].SampleRate = nextConfig.SourceChannelConfig[0].SampleRate;
                            source.Signal.FeldMrk0.SequenceMark = 1;
                        }
                        else
                        {
                            source.Signal.FeldMrk0.Mask = 0;
                        }

                        source.Apply();

                        // Only bounded entries whose successor is not Continuous issue a thrust
                        // after the mark; the thrust is undone at the top of the next pass.
                        if ((currentConfig.PlaybackMode != CRFSPlaybackMode.AbortAlways) &&
                            (currentConfig.PlaybackMode != CRFSPlaybackMode.Immediate) &&
                            (nextConfig.TriggerSource != CRFSTriggerSource.Continuous))
                        {
                            assertTriggerOut = true;
                        }
                    }
                    else
                    {
                        // There is no next waveform
                        // Reset
                        m_SigGenTrig.SetupTrigger(CRFSTriggerSource.Continuous);

                        // Final entry of a finite run: the trigger returns to continuous, and a
                        // bounded entry waits for its period mark while a run-to-abort entry does
                        // not wait. Every mask, the mark period and delayed loading are then
                        // switched off.
                        if ((currentConfig.PlaybackMode != CRFSPlaybackMode.AbortAlways) &&
                            (currentConfig.PlaybackMode != CRFSPlaybackMode.Immediate))
                        {
                            source.Signal.User0.PeriodMark = 1;
                            source.ClearEvents(SourceEvent.apoPreLoadPulse);
                            waitForSeqComplete = true;
                        }
                        else
                        {
                            source.Signal.User0.Mask = 0;
                            waitForSeqComplete = false;
                        }

                        source.Signal.SeqAdvance.Mask = 0;
                        source.Signal.Pause.Mask = 0;
                        source.Channels[0].MarkPeriod = 1;
                        waitEvents.Mask = 0;
                        source.Signal.FeldMrk0.Mask = 0;
                        source.DelayedLoad = DelayedLoad.None;
                        source.Apply();
                    }

                    // Wait for the mark to pass
                    if (waitForSeqComplete)
                    {
                        // Blocks until the mark chosen above has produced apoPreLoadPulse.
                        source.WaitForEvent(SourceEvent.apoPreLoadPulse);
                    }


                    // Advance the trigger count and thrust
                    if (assertTriggerOut)
                    {
                        thrustCount++;
                        source.WriteUserRegister(1, thrustCount);
                        source.Command(SourceCommand.Thrust);
                    }

                    // Do long field transition
                    if (longFieldSequenceTransition)
                    {
                        // Unmask the interrupts
                        source.Signal.User0.Mask = 0;
                        source.Signal.SeqAdvance.Mask = 0;

                        // Continuous and Controller both advance on the controller mark, and PXI
                        // and PXI0 advance on the trigger mark; a None source arms neither.
                        switch (longFieldTrigSource)
                        {
                            case CRFSTriggerSource.Continuous:
                                source.Signal.SeqAdvance.CtrlMark = 1;
                                break;

                            case CRFSTriggerSource.PXI:
                            case CRFSTriggerSource.PXI0:
                                source.Signal.SeqAdvance.TrigMark = 1;
                                break;

                            case CRFSTriggerSource.Controller:
                                source.Signal.SeqAdvance.CtrlMark = 1;
                                break;
                        }

                        source.Signal.User0.SequenceMark = 1;

                        source.Apply();

                        // The pulse is cleared before waiting, so the wait is for a pulse after
                        // this point. For a continuous source the code raises the controller mark
                        // itself through LaunchCtrlMark.
                        source.ClearEvents(SourceEvent.apoPreLoadPulse);

                        // Wait until the trigger comes
                        if (longFieldTrigSource == CRFSTriggerSource.Continuous)
                        {
                            source.LaunchCtrlMark();
                        }
                        source.WaitForEvent(SourceEvent.apoPreLoadPulse);

                        // Sequence advance is disarmed again once the handshake has completed.
                        source.Signal.SeqAdvance.Mask = 0;
                        source.Apply();

                        longFieldSequenceTransition = false;
                    }


                    if (lastWaveform)
                    {
                        // A finite run ends by adding two to the thrust count and thrusting once
                        // more.
                        if (!infiniteRepeat)
                        {
                            // If this is the last waveform with a repeat count
                            thrustCount += 2;
                            source.WriteUserRegister(1, thrustCount);
                            source.Command(SourceCommand.Thrust);
                        }
                        else
                        {
                            // Infinite repeat implementation
                            m_CSLoopbackSectionIndex = source.ControlStream.Count;
                            // After the loopback position is recorded, this waits for entry 0's
                            // trigger. It reapplies entry 0's marker routing with the final
                            // entry's mark period and channel 0 settings, then moves the CRFS
                            // state on and loads entry 0's IQ data.
                            m_SigGenTrig.WaitForTrigger(nextConfig.TriggerSource);

                            source.Channels[0].MarkPeriod = currentConfig.SourceChannelConfig[0].MarkPeriod;
                            waitEvents.Mask = 0;

                            //Restore prevConfig's trigger settings
                            SetupMarkerRoutingAndPolarity(nextConfig);

                            // Restore prevConfig's waveform src parameters 
                            SetupFeldsparChannel(currentConfig.SourceChannelConfig[0], 0);

                            source.Apply();

                            m_CRFSHardware.Move2NextState();
                            // The loopback returns to entry 0, so ProgramIQ gets entry 0's index.
                            m_CRFSHardware.ProgramIQ(0);
                        }

                        m_CSEndSectionIndex = source.ControlStream.Count;
                    }
                    else
                    {
                        // currentConfig moves on only in non-final passes; after the final pass
                        // the loop ends.
                        currentConfig = nextConfig;
                    }
                }
            }
            catch (System.Exception)
            {
                // Any exception becomes Failure and is neither rethrown nor logged here.
                rc = SigGenReturnCode.Failure;
            }
            finally
            {
                // Put the system back in control stream mode
                m_SourceApi.SetControlStreamMode(false);

                // Allow state machine state transitions and control stream
                // modes normally
                m_SourceApi.UnlockControlStreamMode();
            } 

            // By this point the finally block has turned control stream mode off and released the
            // lock, on success and on failure.
            return rc;
        }

        // Play the entire duration and stop
        private void SetupPlayDuration(CRFSWaveformType waveformType, SigGenArbWaveform arbWaveform,
                                SigGenSequence seq, ulong totalSamples, SequenceList seqList,
                                ref int seqIndex)
        {
            // Appends sequences that together play totalSamples samples. The first sequence of an
            // entry gets 1 as its second constructor argument, and split or remainder sequences
            // get 0. Repeat counts are capped by sm_MaximumSequenceRepeats, and field lengths are
            // held within the uint range.
            ulong samplesRemaining;
            int repetitions;

            switch (waveformType)
            {
                // Block RAM repeats one field of up to uint.MaxValue samples. Example:
                // totalSamples of 1.5 × uint.MaxValue gives repetitions 1, a first field of
                // uint.MaxValue samples and a remainder field of half that. Below uint.MaxValue
                // there is one pass of exactly totalSamples.
                case CRFSWaveformType.BlockRAM:

                    // Determine the # of repetitions and if any proportion is needed
                    repetitions = (int)Math.Min(sm_MaximumSequenceRepeats,
                                  Math.Max(1, Math.Floor((double)totalSamples / (double)uint.MaxValue)));

                    samplesRemaining = (totalSamples < uint.MaxValue) ? 0 :
                                                (ulong)totalSamples - ((ulong)repetitions * (ulong)uint.MaxValue);

                    // Adjust the total samples for this sequence based on the possible size restriction
                    ulong adjustedTotal = Math.Min(totalSamples, uint.MaxValue);

                    // Create the field list.
                    FieldList fields = new FieldList();
                    fields.Add(new Field(true, ArbDataFormat.IQWithMarkers,
                                         ArbDataSource.Memory,
                                         (uint)adjustedTotal,
                                         0, 0, m_BlockRamMemorySegment, 0));

                    // Create the sequence
                    // One block RAM sample section
                    seqList.Add(new Sequence(fields, 1, ++seqIndex, repetitions, false));

                    // Create a sequence with the remaining samples (if any)
                    if (samplesRemaining > 0)
                    {
                        fields = new FieldList();
                        fields.Add(new Field(true, ArbDataFormat.IQWithMarkers,
                                             ArbDataSource.Memory,
                                             (uint)samplesRemaining,
                                             0, 0, m_BlockRamMemorySegment, 0));

                        // Create the sequence
                        // One block RAM sample section
                        seqList.Add(new Sequence(fields, 0, ++seqIndex, 1, false));
                    }
                    break;

                case CRFSWaveformType.ArbWaveform:
                    // Example: a 1000-sample waveform with totalSamples 2500 gives
                    // totalRepetitions 2, one sequence of the full 1000 samples played twice, and
                    // a 500-sample remainder. With totalSamples 600, the single pass is cut to 600
                    // samples and nothing remains.
                    ulong totalWaveformSamples = arbWaveform.NumberOfSamples;

                    // Determine the # of repetitions and if any proportion is needed
                    int totalRepetitions = (int)Math.Max(1,
                                        Math.Floor((double)totalSamples / (double)totalWaveformSamples));
                    // Repetitions are split across sequences of at most sm_MaximumSequenceRepeats
                    // each. The loop below hands out that maximum until only the rest is left for
                    // the last sequence.
                    int seqRepetitions = (int)Math.Max(1, Math.Ceiling((double)totalRepetitions / sm_MaximumSequenceRepeats));

                    samplesRemaining = (totalSamples < totalWaveformSamples) ? 0:
                                    (ulong)totalSamples - (ulong)totalRepetitions * totalWaveformSamples;

                    adjustedTotal = Math.Min(totalSamples, totalWaveformSamples);

                    for (int i = 0; i < seqRepetitions; i++)
                    {
                        repetitions = Math.Min(totalRepetitions, sm_MaximumSequenceRepeats);
                        int codeEntryIndex = (i == 0) ? 1 : 0;

                        // Create the field list.
                        fields = new FieldList();
                        fields.Add(new Field(false,
                                ArbDataFormat.IQWithMarkers,
                                ArbDataSource.LongWaveform,
                                (uint)adjustedTotal, 0, 0,
                                arbWaveform.MemorySegment,15));

                        // Create the sequence
                        // One arb waveform
                        seqList.Add(new Sequence(fields, codeEntryIndex, ++seqIndex, repetitions, false));

                        totalRepetitions -= repetitions;
                    }// End for (int i = 0; i < seqRepetitions; i++)

                    // Create a sequence with the remaining samples (if any)
                    if (samplesRemaining > 0)
                    {
                        fields = new FieldList();
                        fields.Add(new Field(false, ArbDataFormat.IQWithMarkers, ArbDataSource.LongWaveform,
                                     (uint)samplesRemaining, 0, 0, arbWaveform.MemorySegment, 15));

                        // Create the sequence
                        // One arb waveform
                        seqList.Add(new Sequence(fields, 0, ++seqIndex, 1, false));
                    }
                    break;

                case CRFSWaveformType.Sequence:
                    // One pass of the sequence lasts the sum of each record's samples times its
                    // repetitions; the repetition and remainder figures below are all derived from
                    // this value.
                    ulong cumulativeSampleCount = 0;

                    // Get the length of the sequence
                    for (int i = 0; i < seq.SequenceRecords.Count; i++)
                    {
                        SigGenArbWaveform item = m_SigGenFeldsparArbManager.FindArbWaveform(seq.SequenceRecords[i].ID);
                        int entryRepetitions = (int)seq.SequenceRecords[i].Repetitions;

                        // Count the number of samples, not the repetitions
                        cumulativeSampleCount += item.NumberOfSamples * (ulong)entryRepetitions;
                    }

                    // Example: records of 100 samples ×2 and 50 samples ×1 give 250 per pass, so
                    // 600 total samples give totalRepetitions 2 and samplesRemaining 100.
                    totalRepetitions = (int)Math.Max(1, Math.Floor((double)totalSamples / (double)cumulativeSampleCount));
                    seqRepetitions = (int)Math.Max(1, Math.Ceiling((double)totalRepetitions / sm_MaximumSequenceRepeats));

                    samplesRemaining = (totalSamples < cumulativeSampleCount) ? 0 :
                                    (ulong)totalSamples - (ulong)totalRepetitions * cumulativeSampleCount;

                    // Generate the sequence list once for each loop of the whole sequence
                    ulong totalSequenceSamples = 0; //running total
                    ulong itemSampleCount = 0;

                    for (int j = 0; j < seqRepetitions; j++)
                    {
                        // Play the sequence N times, split into several
                        // sequences for large repetition counts.
                        repetitions = Math.Min(totalRepetitions, sm_MaximumSequenceRepeats);
                        int codeEntryIndex = (j == 0) ? 1 : 0;
                        // Marks where this chunk's running total begins, so the scaling after the
                        // chunk multiplies only this chunk's single pass.
                        ulong chunkStart = totalSequenceSamples;

                        // Create the field list.
                        fields = new FieldList();

                        for (int i = 0; i < seq.SequenceRecords.Count; i++)
                        {
                            SigGenArbWaveform arb = m_SigGenFeldsparArbManager.FindArbWaveform(seq.SequenceRecords[i].ID);
                            int entryRepetitions = (int)seq.SequenceRecords[i].Repetitions;
                            int seqMarkMask = m_SigGenFeldsparArbManager.GetDataMarkMask(seq.SequenceRecords[i]);

                            // Play this waveform in the sequence N times
                            for (int k = 0; k < entryRepetitions; k++)
                            {
                                // Each field is clipped to the samples still owed, and a field
                                // that would be empty is left out, so one pass never goes past
                                // totalSamples.
                                itemSampleCount = Math.Min(arb.NumberOfSamples, totalSamples - totalSequenceSamples);

                                if (itemSampleCount > 0)
                                {
                                    fields.Add(new Field(false,
                                        ArbDataFormat.IQWithMarkers,
                                        ArbDataSource.LongWaveform,
                                        (uint)itemSampleCount, 0, 0,
                                        arb.MemorySegment, seqMarkMask));

                                    totalSequenceSamples += itemSampleCount;
                                }
                            } //end for(int k = 0...
                        } //end for (int i = 0...

                        // Create the sequence
                        // One sequence
                        seqList.Add(new Sequence(fields, codeEntryIndex, ++seqIndex, repetitions, false));
                        // Scales this sequence's single pass into the samples it plays in all,
                        // added to the running total. With 250 samples and 2 repetitions this gives 500, so the remainder
                        // pass below is limited to 600 - 500 = 100 samples.
                        totalSequenceSamples = chunkStart + (totalSequenceSamples - chunkStart) * (ulong)repetitions;
                        totalRepetitions -= repetitions;
                    }// End for (int j = 0; j < seqReps; j++)

                    // Add the remaining seq to the sequence
                    if (samplesRemaining > 0)
                    {
                        fields = new FieldList();

                        for (int j = 0; j < seq.SequenceRecords.Count; j++)
                        {
                            SigGenArbWaveform arb = m_SigGenFeldsparArbManager.FindArbWaveform(seq.SequenceRecords[j].ID);
                            int entryRepetitions = (int)seq.SequenceRecords[j].Repetitions;
                            int seqMarkMask = m_SigGenFeldsparArbManager.GetDataMarkMask(seq.SequenceRecords[j]);

                            // Play this waveform in the sequence N times
                            for (int k = 0; k < entryRepetitions; k++)
                            {
                                // In the example, the remainder pass starts at 500. The first
                                // 100-sample field takes min(100, 600 - 500) = 100, and every
                                // later field gets 0 and is left out, so the remainder sequence
                                // holds one 100-sample field.
                                itemSampleCount = Math.Min(arb.NumberOfSamples, totalSamples - totalSequenceSamples);

                                if (itemSampleCount > 0)
                                {
                                    fields.Add(new Field(false,
                                        ArbDataFormat.IQWithMarkers,
                                        ArbDataSource.LongWaveform,
                                        (uint)itemSampleCount, 0, 0,
                                        arb.MemorySegment, seqMarkMask));

                                    totalSequenceSamples += itemSampleCount;
                                }
                            } //end for (int k = 0...
                        } //end for (int j = 0...

                        // Create the sequence
                        // One sequence
                        seqList.Add(new Sequence(fields, 0, ++seqIndex, 1, false));
                    }// End if (samplesRemaining > 0)

                    break;

            } //end switch (waveformTypes)
        }

        // Play continuously
        private void SetupPlayContinuous(CRFSWaveformType waveformType, SigGenArbWaveform arbWaveform,
                                  SigGenSequence seq, SequenceList seqList, ref int seqIndex,
                                  bool continuousAbort)
        {
            // Appends exactly one sequence for the entry, with true as its fifth constructor
            // argument. Arb waveforms and sequences also pass continuousAbort, which
            // SetupSequenceList sets only for Immediate entries; block RAM does not use it.
            uint length;

            switch (waveformType)
            {
                // Block RAM plays a short field of sm_MinimumTriggerAdvanceFieldLength samples
                // rather than a length computed from the entry.
                case CRFSWaveformType.BlockRAM:
                    // Use a short block RAM field of the minimum trigger
                    // advance length
                    length = sm_MinimumTriggerAdvanceFieldLength;

                    // Create the field list.
                    FieldList fields = new FieldList();
                    fields.Add(new Field(true, ArbDataFormat.IQWithMarkers,
                                         ArbDataSource.Memory,
                                         length,
                                         0, 0, m_BlockRamMemorySegment, 0));

                    // Create the sequence
                    // One block RAM sample section
                    seqList.Add(new Sequence(fields, 1, ++seqIndex, 1, true));
                    break;

                case CRFSWaveformType.ArbWaveform:
                    // The length equals the total # of samples
                    length = (uint)arbWaveform.NumberOfSamples;

                    // Create the field list.
                    fields = new FieldList();
                    // The whole waveform forms the single field, so one pass lasts NumberOfSamples
                    // samples.
                    fields.Add(new Field(false, ArbDataFormat.IQWithMarkers, ArbDataSource.LongWaveform,
                                 length, 0, 0, arbWaveform.MemorySegment, 15));

                    // Create the sequence
                    // One arb waveform
                    seqList.Add(new Sequence(fields, 1, ++seqIndex, 1, true, continuousAbort));
                    break;

                case CRFSWaveformType.Sequence:

                    // Create the field list.
                    fields = new FieldList();

                    // Go through the list of waveforms and add them to the field list
                    for (int y = 0; y < seq.SequenceRecords.Count; y++)
                    {
                        SigGenArbWaveform item = m_SigGenFeldsparArbManager.FindArbWaveform(seq.SequenceRecords[y].ID);
                        length = (uint)item.NumberOfSamples;
                        int reps = (int)seq.SequenceRecords[y].Repetitions;
                        int seqMarkMask = m_SigGenFeldsparArbManager.GetDataMarkMask(seq.SequenceRecords[y]);

                        // Each record is expanded into one field per repetition, so a record with
                        // 3 repetitions adds three identical fields to the one sequence.
                        for (int rep = 0; rep < reps; rep++)
                        {
                            fields.Add(new Field(false, ArbDataFormat.IQWithMarkers, ArbDataSource.LongWaveform,
                                          length, 0, 0, item.MemorySegment, seqMarkMask));
                        }
                    }

                    // Play the sequence continously
                    seqList.Add(new Sequence(fields, 1, ++seqIndex, 1, true, continuousAbort));
                    break;
            }
        }

        /// <summary>
        /// Appends a one-sample sequence whose single field uses the TerminateCode data source with
        /// no memory segment, passing 3 and 0 as its second and third constructor arguments.
        /// </summary>
        private void TerminateSequenceList(SequenceList seqList)
        {
            // Insert the termination code
            FieldList fields = new FieldList();
            fields.Add(new Field(false, ArbDataFormat.IQWithMarkers, ArbDataSource.TerminateCode,
                                                (uint)1, 0, 0, (MemorySegment)null, 0));
            seqList.Add(new Sequence(fields, 3, 0, 1, false));
        }
    }
}
