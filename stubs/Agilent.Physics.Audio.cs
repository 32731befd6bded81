// Stand-in for the host framework: the types of namespace Agilent.Physics.Audio that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Audio
{
    /// <summary>The framework's 10 MHz time base, counted from the machine's clock.</summary>
    public partial class TimeBase
    {
        public static int TimeBaseFreq { get { return 10000000; } }
        public static long TimeBaseCount { get { return (long)(global::System.Diagnostics.Stopwatch.GetTimestamp() * (10000000.0 / global::System.Diagnostics.Stopwatch.Frequency)); } }
    }

}
