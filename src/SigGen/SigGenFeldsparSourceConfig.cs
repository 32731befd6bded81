/*
 * Describes one waveform playback setup for a source: an ID, waveform type, playback mode with
 * count and duration, trigger input and output choices, routing bytes, marker polarity, and an
 * array of per-channel settings. The constructor fills in defaults and allocates two channel
 * configs. CopyFrom overwrites an existing instance in place and descends into each channel's own
 * CopyFrom. The receiving object therefore keeps its own channel objects and takes only their
 * values.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics;

namespace HADS.SigGen
{
    public class SigGenFeldsparSourceConfig
    {
        /// <summary>
        /// The constructor allocates this many channels. CopyFrom requires the source and
        /// destination arrays to have equal length, so two default-built instances copy cleanly
        /// only while their arrays stay at this size.
        /// </summary>
        private const int sm_DefaultNumberOfChannels = 2;

        /// <summary>
        /// The getter and setter hand out the array itself, so callers can replace it with one of
        /// another length or share channel objects between configs.
        /// </summary>
        private SigGenFeldsparSourceChannelConfig[] m_SourceChannelConfig;

        private string m_ID;
        private CRFSWaveformType m_WaveformType;
        private CRFSPlaybackMode m_PlaybackMode;
        private int m_PlayCount;
        private double m_PlayDuration;
        private CRFSTriggerSource m_TriggerSource;
        private CRFSNextTriggerAction m_NextTriggerAction;
        private CRFSTriggerOutput m_TriggerOut;
        private CRFSTriggerOutSelection m_TriggerOutSelection;
        private byte m_ALCHoldRouting;
        private byte m_PulseRouting;
        private short m_MarkerPolarity;

        public SigGenFeldsparSourceConfig()
        {
            m_WaveformType = CRFSWaveformType.NoQualifier;
            m_ID = "";
            m_PlaybackMode = CRFSPlaybackMode.Repeat;
            m_PlayCount = 0;
            m_PlayDuration = 0;
            m_TriggerSource = CRFSTriggerSource.NoTrigWaitOrIQDACData;
            m_NextTriggerAction = CRFSNextTriggerAction.ContinueFromCurrentTimeStep;
            m_TriggerOut = CRFSTriggerOutput.NoTrigger;
            m_TriggerOutSelection = CRFSTriggerOutSelection.SequenceOrUserData;
            m_ALCHoldRouting = 0;
            m_PulseRouting = 0;
            m_MarkerPolarity = 0;

            // Every slot gets its own object, because CopyFrom calls CopyFrom on each element and
            // a null element would throw there.
            m_SourceChannelConfig = new SigGenFeldsparSourceChannelConfig[sm_DefaultNumberOfChannels];
            for (int i = 0; i < sm_DefaultNumberOfChannels; i++)
            {
                m_SourceChannelConfig[i] = new SigGenFeldsparSourceChannelConfig();
            }
           
        }

        /// <summary>
        /// Setting this swaps the whole array. A later CopyFrom throws if the other side has a
        /// different length; otherwise it writes into whatever channel objects the new array holds.
        /// </summary>
        public SigGenFeldsparSourceChannelConfig[] SourceChannelConfig
        {
            get { return m_SourceChannelConfig; }
            set { m_SourceChannelConfig = value; }
        }

        public CRFSWaveformType WaveformType
        {
            get { return m_WaveformType; }
            set { m_WaveformType = value; }
        }

        public string ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public CRFSPlaybackMode PlaybackMode
        {
            get { return m_PlaybackMode; }
            set { m_PlaybackMode = value; }
        }

        public int PlayCount
        {
            get { return m_PlayCount; }
            set { m_PlayCount = value; }
        }

        public double PlayDuration
        {
            get { return m_PlayDuration; }
            set { m_PlayDuration = value; }
        }

        public CRFSTriggerSource TriggerSource
        {
            get { return m_TriggerSource; }
            set { m_TriggerSource = value; }
        }

        public CRFSNextTriggerAction NextTriggerAction
        {
            get { return m_NextTriggerAction; }
            set { m_NextTriggerAction = value; }
        }

        public CRFSTriggerOutput TriggerOut
        {
            get { return m_TriggerOut; }
            set { m_TriggerOut = value; }
        }

        public CRFSTriggerOutSelection TriggerOutSelection
        {
            get { return m_TriggerOutSelection; }
            set { m_TriggerOutSelection = value; }
        }

        public byte ALCHoldRouting
        {
            get { return m_ALCHoldRouting; }
            set { m_ALCHoldRouting = value; }
        }

        public byte PulseRouting
        {
            get { return m_PulseRouting; }
            set { m_PulseRouting = value; }
        }

        public short MarkerPolarity
        {
            get { return m_MarkerPolarity; }
            set { m_MarkerPolarity = value; }
        }

        /// <summary>
        /// Lengths are compared before anything is copied, so a mismatch leaves this object
        /// unchanged. The channel loop writes into the existing elements of this array, which must
        /// therefore be non-null.
        /// </summary>
        public virtual void CopyFrom(SigGenFeldsparSourceConfig source)
        {
            if (m_SourceChannelConfig.Length != source.SourceChannelConfig.Length)
                throw new Exception("SigGenFeldsparSourceConfig::CopyFrom() - SourceChannelConfig array sizes do not match between source and destination");

            for (int i = 0; i < source.SourceChannelConfig.Length; i++)
                m_SourceChannelConfig[i].CopyFrom(source.SourceChannelConfig[i]);

            m_WaveformType = source.WaveformType;
            // Only the string reference is copied; strings are immutable, so sharing it between
            // configs has no side effects.
            m_ID = source.ID;
            m_PlaybackMode = source.PlaybackMode;
            m_PlayCount = source.PlayCount;
            m_PlayDuration = source.PlayDuration;
            m_TriggerSource = source.TriggerSource;
            m_NextTriggerAction = source.NextTriggerAction;
            m_TriggerOut = source.TriggerOut;
            m_TriggerOutSelection = source.TriggerOutSelection;
            m_ALCHoldRouting = source.ALCHoldRouting;
            m_PulseRouting = source.PulseRouting;
            m_MarkerPolarity = source.MarkerPolarity;
        }
    }  
}
