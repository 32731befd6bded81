// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.External that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.External
{
    public partial class IntegerCalFileChangedEventArgs : global::System.EventArgs
    {
        public int Index { get; set; }
        public int Value { get; set; }
    }

}
