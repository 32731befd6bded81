// Stand-in for the host framework: the types of namespace Agilent.Physics.CRFSControlLib that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.CRFSControlLib
{
    public partial class DelayedLoad
    {
        public static object ControlStreamLoad { get; set; }
        public static object None { get; set; }
    }

}
