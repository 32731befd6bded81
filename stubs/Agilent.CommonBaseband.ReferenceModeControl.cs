// Stand-in for the host framework: the types of namespace Agilent.CommonBaseband.ReferenceModeControl that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.CommonBaseband.ReferenceModeControl
{
    public partial class InterruptEnums
    {
        public static uint InternalREFTimebaseDACUpdated { get; set; }
    }

}
