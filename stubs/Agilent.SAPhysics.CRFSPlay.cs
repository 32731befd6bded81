// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.CRFSPlay that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.CRFSPlay
{
    public partial class TimeStepData
    {
        public double Frequency { get; set; }
        public double Amplitude { get; set; }
        /// <summary>The waveform's name; a step made without one names none (empty).</summary>
        public string ID { get; set; } = "";
        public double RMS { get; set; }
        public double RuntimeScaling { get; set; }
        public global::Agilent.Physics.CRFSWaveformType WaveformType { get; set; }
        public global::Agilent.Physics.CRFSPlaybackMode PlaybackMode { get; set; }
        public int PlayCount { get; set; }
        public double Duration { get; set; }
        public global::Agilent.Physics.CRFSTriggerSource TriggerSource { get; set; }
        public global::Agilent.Physics.CRFSTriggerOutput TriggerOut { get; set; }
        public global::Agilent.Physics.CRFSTriggerOutSelection TriggerOutSelection { get; set; }
        public byte ALCHoldRouting { get; set; }
        public byte PulseRouting { get; set; }
        public short MarkerPolarity { get; set; }
        public byte UserDefinedDataMarkRouting { get; set; }
        public double FrequencyOffset { get; set; }
        public double SampleRate { get; set; }
        public global::Agilent.Physics.CRFSModulationType ModulationType { get; set; }
        public double ModulationDepth { get; set; }
        public uint ModulationRate { get; set; }
        public double Deviation { get; set; }
    }

}
