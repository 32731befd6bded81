// Stand-in for the host framework: the types of namespace Agilent.SAPhysics that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics
{
    /// <summary>
    /// The host's description of what an ARB memory download holds: the kind of data and, for a
    /// sequence, its records (a waveform by ID, how often it plays, and which of its four markers
    /// it raises).
    /// </summary>
    public partial class CRFSArbMemoryConfigure
    {
        public enum DataType { IQModulation }
        public partial class SequenceRecord
        {
            public string ID { get; set; }
            public uint Repetitions { get; set; }
            public bool Marker4Enabled { get; set; }
            public bool Marker3Enabled { get; set; }
            public bool Marker2Enabled { get; set; }
            public bool Marker1Enabled { get; set; }
        }
    }
}
