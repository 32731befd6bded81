// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.CapturePlayback that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.CapturePlayback
{
    /// <summary>A stored capture; it is kept (serialised) in the stream store's user directory.</summary>
    [global::System.Serializable]
    public partial class Capture
    {
    }
    public enum CapturePlaybackDataSourceEnum { CPDS_BUFFER_IQ_TOANALYZER }

}
