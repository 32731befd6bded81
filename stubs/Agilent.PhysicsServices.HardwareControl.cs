// Stand-in for the host framework: the types of namespace Agilent.PhysicsServices.HardwareControl that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.PhysicsServices.HardwareControl
{
    public partial class LowPassFilterTaps
    {
        public static double[] ComplexCoeffs { get; set; }
        public static double[] MagOnlyCoeffs { get; set; }
    }

}
