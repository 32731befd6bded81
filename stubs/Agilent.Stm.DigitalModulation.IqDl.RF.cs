// Stand-in for the host framework: the types of namespace Agilent.Stm.DigitalModulation.IqDl.RF that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Stm.DigitalModulation.IqDl.RF
{
    public partial class AIFMarkerType
    {
        public static int FMT { get; set; }
        public static int Sample { get; set; }
    }

}
