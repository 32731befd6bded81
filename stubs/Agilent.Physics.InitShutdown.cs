// Stand-in for the host framework: the types of namespace Agilent.Physics.InitShutdown that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.InitShutdown
{
    /// <summary>Row indices of the DDS configuration-options cal file (used in case labels; the
    /// rows 8 and 9 are the ones DDSSynthesizerRev1 reads as min/max reference frequency).</summary>
    public enum ConfigOptions
    {
        DDSMinRefFreq = 8,
        DDSMaxRefFreq = 9,
    }
}
