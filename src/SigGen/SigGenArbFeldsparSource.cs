/*
 * Programs ARB playback on the source's first channel. SetupFeldsparSource stores the config,
 * preloads waveform data, sets up each source channel and the marker routing, and then builds the
 * channel-0 sequence list. It sets the trigger-related signals and controls only if that list
 * passes the count check. SetupSequenceList chooses one of three layouts by waveform type.
 * SetupSignalsAndControls then edits that same list's marks and advance flags, together with the
 * source's signal marks, queue flags and user register 3. Only element 0 of the stored config
 * array is ever read here.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;

namespace HADS.SigGen
{
    public class SigGenArbFeldsparSource : SigGenBaseFeldsparSource
    {
        // Public methods
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
        }
        public override void Init()
        {
            base.Init();
        }
        /// <summary>
        /// The order is required: SetupSignalsAndControls indexes sequList[0] and sets flags on the
        /// sequences that SetupSequenceList has just added. The method returns the first
        /// non-Success code, and signal setup is skipped when the sequence check fails.
        /// </summary>
        public override SigGenReturnCode SetupFeldsparSource(SigGenFeldsparSourceConfig[] config, SigGenBaseConfig sigGenConfig)
        {
            SigGenReturnCode srt = SigGenReturnCode.Success;
            // Stored in the field that the rest of this class reads; only m_Config[0] is used.
            m_Config = config;
            PreloadWaveformData();
            // Each SourceChannelConfig entry is set up in turn, and its array index is passed as
            // the channel index.
            for (int i = 0; i < m_Config[0].SourceChannelConfig.Length; i++)
            {
                SetupFeldsparChannel(m_Config[0].SourceChannelConfig[i], i);
            }
            SetupMarkerRoutingAndPolarity(m_Config[0]);
            srt = SetupSequenceList();
            if (srt == SigGenReturnCode.Success)
            {
                srt = SetupSignalsAndControls(m_Config[0].TriggerSource, m_Config[0].PlaybackMode, m_Config[0].NextTriggerAction);
            }
            return (srt);
        }
        // Private methods
        private SigGenReturnCode SetupSequenceList()
        {
            //Preliminaries
            SequenceList sequList = m_SourceApi.SourceApi.Channels[0].Arb.SequenceList;
            //Setup the waveform playback mode
            switch (m_Config[0].WaveformType)
            {
                case CRFSWaveformType.Block:
                    //Check to see if there is limitation on setting the first field in the sequence
                    //If done, the minimum unwanted data should be inserted at the beginning of a block RAM.
                    //So, the field for the true block RAM is shifted toward the end of the memory space.
                    bool addUnwantedOne = (m_BlockRamMemorySegment.Length == 1) ? true : false;
                    // The worked case for the comment above: a one-sample segment gives a flagged
                    // field of sm_MinimumTriggerAdvanceFieldLength samples. A 4096-sample segment
                    // instead gives an unflagged field of exactly 4096 samples.
                    uint fieldLength = addUnwantedOne ? sm_MinimumTriggerAdvanceFieldLength : m_BlockRamMemorySegment.Length;
                    FieldList blockFieldList = new FieldList();
                    blockFieldList.Add(new Field(
                        addUnwantedOne,
                        ArbDataFormat.TwoI_16Q_16Mark,
                        ArbDataSource.Memory,
                        fieldLength,
                        0,
                        0,
                        m_BlockRamMemorySegment,
                        0));
                    // The block layout is a single sequence with next index 0 and a repeat count
                    // of 1. Its last argument is true, whereas both other layouts pass false.
                    sequList.Add(new Sequence(blockFieldList, 0, 0, 1, true));
                    break;
                // Looks up the waveform by the config ID and plays all of its samples. Because the
                // cast to uint is unchecked, a count above uint.MaxValue keeps only its low 32
                // bits.
                case CRFSWaveformType.OneWaveform:
                    SigGenArbWaveform arbWaveform = m_SigGenFeldsparArbManager.FindArbWaveform(m_Config[0].ID);
                    UInt64 numOfSamples = arbWaveform.NumberOfSamples;
                    FieldList singleFieldList = new FieldList();
                    // Unlike the block case, this field reads from SrcMem0 and uses the fixed mark
                    // mask 15.
                    singleFieldList.Add(new Field(
                        false,
                        ArbDataFormat.TwoI_16Q_16Mark,
                        ArbDataSource.SrcMem0,
                        (uint)numOfSamples,
                        0,
                        0,
                        arbWaveform.MemorySegment,
                        15));
                    sequList.Add(new Sequence(singleFieldList, 0, 0, 1, false));
                    break;
                // Builds one single-field sequence per record and links them in a ring. For
                // example, with 3 records the next indices are 1, 2 and 0, so the last record
                // loops back to the first.
                case CRFSWaveformType.Sequence:
                    SigGenSequence sequence = m_SigGenFeldsparArbManager.FindSequence(m_Config[0].ID);
                    for (int i = 0; i < sequence.SequenceRecords.Count; i++)
                    {
                        SigGenArbWaveform arbWfm = m_SigGenFeldsparArbManager.FindArbWaveform(sequence.SequenceRecords[i].ID);
                        UInt64 numOfSamples2 = arbWfm.NumberOfSamples;
                        int repetition = (int)sequence.SequenceRecords[i].Repetitions;
                        // Each record gets its own mark mask from the manager instead of the fixed
                        // 15 used for a single waveform.
                        int dataMask = m_SigGenFeldsparArbManager.GetDataMarkMask(sequence.SequenceRecords[i]);
                        int nextSequenceIndex = (i == sequence.SequenceRecords.Count - 1) ? 0 : i + 1;
                        FieldList sequenceFieldList = new FieldList();
                        sequenceFieldList.Add(new Field(
                            false,
                            ArbDataFormat.TwoI_16Q_16Mark,
                            ArbDataSource.SrcMem0,
                            (uint)numOfSamples2,
                            0,
                            0,
                            arbWfm.MemorySegment,
                            dataMask));
                        sequList.Add(new Sequence(sequenceFieldList, 0, nextSequenceIndex, repetition, false));
                    }
                    break;
            }
            // The method's result is this count check on the finished list. A waveform type
            // outside the three cases adds nothing, but the list is still checked.
            return (CheckSequenceAndFieldCounts(sequList));
        }
        /// <summary>
        /// Chooses its settings by trigger source, then playback mode, then next-trigger action. It
        /// writes to the same sequence list that SetupSequenceList filled.
        /// </summary>
        private SigGenReturnCode SetupSignalsAndControls(CRFSTriggerSource trigSource, CRFSPlaybackMode playbackMode, CRFSNextTriggerAction nextTrigAct)
        {
            //Preliminaries
            SigGenReturnCode srt = SigGenReturnCode.Success;
            Source sourceApi = m_SourceApi.SourceApi;
            SequenceList sequList = sourceApi.Channels[0].Arb.SequenceList;
            //Setup the control signals based on specific configuration
            if (trigSource != CRFSTriggerSource.NoArbTrig)
            {
                // Auto-advance modes with an ARB trigger take this branch.
                if (playbackMode == CRFSPlaybackMode.TriggeredAutoAdvance ||
                    playbackMode == CRFSPlaybackMode.ContinuousAutoAdvance)
                {
                    switch (nextTrigAct)
                    {
                        // With AbortSignal, a trigger drives Stop and ArbRestart. CtrlMark is used
                        // for Ctrl, and TrigMark for TriggerIn or Keyboard. Any other source sets
                        // neither mark but still enables both queues and writes 2 to user register
                        // 3.
                        case CRFSNextTriggerAction.AbortSignal:
                            switch (trigSource)
                            {
                                case CRFSTriggerSource.Ctrl:
                                    sourceApi.Signal.Stop.CtrlMark = 1;
                                    sourceApi.Signal.ArbRestart.CtrlMark = 1;
                                    break;
                                case CRFSTriggerSource.TriggerIn:
                                case CRFSTriggerSource.Keyboard:
                                    sourceApi.Signal.Stop.TrigMark = 1;
                                    sourceApi.Signal.ArbRestart.TrigMark = 1;
                                    break;
                            }
                            sourceApi.SyncAssertQueueEnabled = true;
                            sourceApi.TriggerQueueEnabled = true;
                            sourceApi.WriteUserRegister(3, 2);
                            break;
                        // Every sequence is switched to triggered advance, and SeqAdvance takes
                        // the mark that matches the source. A next-trigger action not listed here
                        // changes nothing in these modes.
                        case CRFSNextTriggerAction.CompleteCurrentSequence:
                            //Reset all sequences to "triggered advance"
                            for (int i = 0; i < sequList.Count; i++)
                            {
                                sequList[i].TriggeredAdvance = true;
                            }
                            switch (trigSource)
                            {
                                case CRFSTriggerSource.Ctrl:
                                    sourceApi.Signal.SeqAdvance.CtrlMark = 1;
                                    break;
                                case CRFSTriggerSource.TriggerIn:
                                case CRFSTriggerSource.Keyboard:
                                    sourceApi.Signal.SeqAdvance.TrigMark = 1;
                                    break;
                            }
                            break;
                    }
                }
                else
                {
                    // Outside the auto-advance modes, the first sequence is marked and Pause is
                    // driven by the sequence mark. This happens before the next-trigger action is
                    // considered.
                    sequList[0].Marks = 1;
                    sourceApi.Signal.Pause.SequenceMark = 1;
                    switch (nextTrigAct)
                    {
                        case CRFSNextTriggerAction.AbortSignal:
                            switch (trigSource)
                            {
                                case CRFSTriggerSource.Ctrl:
                                    sourceApi.Signal.Stop.CtrlMark = 1;
                                    sourceApi.Signal.ArbRestart.CtrlMark = 1;
                                    break;
                                case CRFSTriggerSource.TriggerIn:
                                case CRFSTriggerSource.Keyboard:
                                    sourceApi.Signal.Stop.TrigMark = 1;
                                    sourceApi.Signal.ArbRestart.TrigMark = 1;
                                    break;
                            }
                            sourceApi.SyncAssertQueueEnabled = true;
                            sourceApi.TriggerQueueEnabled = true;
                            sourceApi.WriteUserRegister(3, 2);
                            break;
                        // Only the sync-assert queue is enabled here and user register 3 gets 1;
                        // the trigger queue is left as it was.
                        case CRFSNextTriggerAction.CompleteCurrentSignal:
                            sourceApi.SyncAssertQueueEnabled = true;
                            sourceApi.WriteUserRegister(3, 1);
                            break;
                        // The loop starts at 1 because sequList[0].Marks was already set above.
                        // Afterwards every sequence in the list has Marks set to 1.
                        case CRFSNextTriggerAction.CompleteCurrentSequence:
                            //Reset all sequences
                            for (int i = 1; i < sequList.Count; i++)
                            {
                                sequList[i].Marks = 1;
                            }
                            sourceApi.SyncAssertQueueEnabled = true;
                            sourceApi.WriteUserRegister(3, 1);
                            break;
                    }
                }
            }
            else
            {
                // With no ARB trigger, only the auto-advance modes mark the first sequence; other
                // modes leave the list untouched.
                if (playbackMode == CRFSPlaybackMode.TriggeredAutoAdvance ||
                    playbackMode == CRFSPlaybackMode.ContinuousAutoAdvance)
                {
                    sequList[0].Marks = 1;
                }
            }
            // srt is never reassigned, so this method always returns Success.
            return (srt);
        }
    }
}
