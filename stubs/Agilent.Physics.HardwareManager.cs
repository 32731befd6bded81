// Stand-in for the host framework: the types of namespace Agilent.Physics.HardwareManager that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.HardwareManager
{
    /// <summary>A channel of the source API: its signal settings, the mark period and its ARB (memory and sequence list). It keeps what it is given.</summary>
    public partial class SourceChannel
    {
        public double CenterFrequency { get; set; }
        public double DeviationScale { get; set; }
        public global::Agilent.CommonBaseband.HWControl.Source.Inputs Input { get; set; }
        public double Level { get; set; }
        public global::Agilent.CommonBaseband.HWControl.Source.ModulationTypes Modulation { get; set; }
        public global::Agilent.CommonBaseband.HWControl.Source.Outputs Output { get; set; }
        /// <summary>Samples between periodic marks.</summary>
        public ulong MarkPeriod { get; set; }
        public global::Agilent.Physics.Manager.HardwareManager.Arb Arb { get; } = new global::Agilent.Physics.Manager.HardwareManager.Arb();
        public double PhaseNoiseBreakHigh { get; set; }
        public double PhaseNoiseBreakLow { get; set; }
        public double PhaseNoiseLevel { get; set; }
        public double SampleRate { get; set; }
    }
    /// <summary>Errors a source reports, one bit each; All is every bit.</summary>
    [global::System.Flags]
    public enum SourceError { DacSat = 1 << 0, All = ~0 }

}
