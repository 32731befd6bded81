// Stand-in for the host framework: the types of namespace Agilent.Physics.HardwareManager that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.HardwareManager
{
    public partial class SourceChannel
    {
        public double CenterFrequency { get; set; }
        public double DeviationScale { get; set; }
        public object Input { get; set; }
        public double Level { get; set; }
        public object Modulation { get; set; }
        public object Output { get; set; }
        public double PhaseNoiseBreakHigh { get; set; }
        public double PhaseNoiseBreakLow { get; set; }
        public double PhaseNoiseLevel { get; set; }
        public double SampleRate { get; set; }
    }
    /// <summary>Errors a source reports, one bit each; All is every bit.</summary>
    [global::System.Flags]
    public enum SourceError { DacSat = 1 << 0, All = ~0 }

}
