// Stand-in for the host framework: the types of namespace Agilent.Physics.AdvancedMath that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.AdvancedMath
{
    public partial class PolynomialFit
    {
        public static double SecondOrderLagrangeInterpolation(double[] myTemps, double[] myAttens, double currentTemperature) { return default; }
        /// <summary>Removes the least-squares straight line (against the point index) from count values of data from offset.</summary>
        public static void Detrend(double[] data, int offset, int count)
        {
            if (count < 2) return;
            double sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int i = 0; i < count; i++) { double y = data[offset + i]; sx += i; sy += y; sxx += (double)i * i; sxy += i * y; }
            double slope = (count * sxy - sx * sy) / (count * sxx - sx * sx);
            double intercept = (sy - slope * sx) / count;
            for (int i = 0; i < count; i++) data[offset + i] -= intercept + slope * i;
        }
    }

}
