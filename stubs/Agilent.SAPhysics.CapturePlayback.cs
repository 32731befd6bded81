// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.CapturePlayback that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.CapturePlayback
{
    public partial class Capture
    {
    }
    public enum CapturePlaybackDataSourceEnum { CPDS_BUFFER_IQ_TOANALYZER }

}
