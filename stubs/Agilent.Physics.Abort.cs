// Stand-in for the host framework: the types of namespace Agilent.Physics.Abort that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Abort
{
    public enum RFPresel_OptionEnum { occ_None, occ526, occ513, occ508, occ507, occ506, occ503 }
    public partial class VCOSynthMode
    {
        public static ushort Step { get; set; }
        public static ushort StepWithoutSettle { get; set; }
        public static ushort Sweep { get; set; }
        public static ushort FlybackMode { get; set; }
    }

}
