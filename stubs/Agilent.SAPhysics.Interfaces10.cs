// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.Interfaces10 that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.Interfaces10
{
    public partial class SRQ_BaseBoardLatch
    {
        public static global::Agilent.SAPhysics.Interfaces10.SRQnStatusSelection SRQnStatusSelection { get; set; }
    }
    public partial class SRQnStatusSelection
    {
        public uint N { get; set; }
    }

}
