// Stand-in for the host framework: the types of namespace Keysight.SAPhysics.SweptBuckets that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Keysight.SAPhysics.SweptBuckets
{
    /// <summary>The image-protection shifts a swept trace is taken with; several may be combined.</summary>
    [global::System.Flags]
    public enum ImageProtectedTraceMode { LowerShift = 1, LowerAndHigher = 2, IFShift = 4, Mixer_9_222_5 = 8 }
    public partial class SoftwareImageSuppressionInfo
    {
        public global::Keysight.SAPhysics.SweptBuckets.SoftwareImageSuppressionInfo Clone() { return default; }
        public global::Keysight.SAPhysics.SweptBuckets.ImageProtectedTraceMode ImageProtectedTraceType { get; set; }
    }

}
