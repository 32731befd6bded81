// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.AlignData.Service that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.AlignData.Service
{
    public partial class RFPresel_RouteEnum
    {
        public static object RFPresel { get; set; }
    }

}
