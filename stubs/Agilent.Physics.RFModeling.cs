// Stand-in for the host framework: the types of namespace Agilent.Physics.RFModeling that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.RFModeling
{
    public partial interface IRFStateContainer
    {
    }
    public partial class RFState
    {
        public double this[string arg0] { get => default; set { } }
    }

}
