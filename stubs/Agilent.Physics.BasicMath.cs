// Stand-in for the host framework: the types of namespace Agilent.Physics.BasicMath that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.BasicMath
{
    public partial class CitoTriggerConfig
    {
        /// <summary>The bucket trigger source.</summary>
        public const global::Agilent.Physics.TriggerSource Bucket = global::Agilent.Physics.TriggerSource.Bucket;
    }
    public partial class MathFunctions
    {
        /// <summary>y at x on the line through (x0, y0) and (x1, y1); y0 when x0 equals x1.</summary>
        public static double LinearInterpolate(double x0, double y0, double x1, double y1, double x) { return x1 == x0 ? y0 : y0 + (y1 - y0) * (x - x0) / (x1 - x0); }
        /// <summary>value limited to lower..upper.</summary>
        public static T Bound<T>(T value, T lower, T upper) where T : global::System.IComparable<T> { return value.CompareTo(lower) < 0 ? lower : (value.CompareTo(upper) > 0 ? upper : value); }
        /// <summary>Base-2 logarithm.</summary>
        public static double logTwo(double value) { return global::System.Math.Log(value, 2.0); }
        /// <summary>x raised to a whole power.</summary>
        public static double FastPow(double x, int power)
        {
            double result = 1.0, b = power < 0 ? 1.0 / x : x;
            for (int n = global::System.Math.Abs(power); n > 0; n >>= 1, b *= b)
                if ((n & 1) != 0) result *= b;
            return result;
        }
        /// <summary>value rounded up to a whole multiple of unit (value itself when unit is 0).</summary>
        public static uint RoundToNearestMultiple(uint value, uint unit) { return unit == 0 ? value : (value + unit - 1) / unit * unit; }
    }

}
