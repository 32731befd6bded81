// Stand-in for the host framework: the types of namespace Agilent.Physics.AdvancedMath that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.AdvancedMath
{
    public partial class PolynomialFit
    {
        public static double SecondOrderLagrangeInterpolation(double[] myTemps, double[] myAttens, double currentTemperature) { return default; }
        public static void Detrend(object arg0, object innerLowerBound, int numEntries) { }
    }

}
