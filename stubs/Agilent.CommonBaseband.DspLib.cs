// Stand-in for the host framework: the types of namespace Agilent.CommonBaseband.DspLib that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.CommonBaseband.DspLib
{
    /// <summary>A complex number as the DSP library keeps it.</summary>
    public struct Complex
    {
        public double re;
        public double im;
        public Complex(double real, double imaginary) { re = real; im = imaginary; }
        public static implicit operator Complex(double real) { return new Complex(real, 0.0); }
        public static Complex operator +(Complex a, Complex b) { return new Complex(a.re + b.re, a.im + b.im); }
        public static Complex operator -(Complex a, Complex b) { return new Complex(a.re - b.re, a.im - b.im); }
        public static Complex operator *(Complex a, Complex b) { return new Complex(a.re * b.re - a.im * b.im, a.re * b.im + a.im * b.re); }
        public static Complex operator /(Complex a, Complex b)
        {
            double d = b.re * b.re + b.im * b.im;
            return new Complex((a.re * b.re + a.im * b.im) / d, (a.im * b.re - a.re * b.im) / d);
        }
        /// <summary>The complex conjugate.</summary>
        public Complex Conj() { return new Complex(re, -im); }
        /// <summary>The magnitude.</summary>
        public double Mag() { return global::System.Math.Sqrt(re * re + im * im); }
        /// <summary>The logarithm of the complex number in a base: the real part is the log of the magnitude in that
        /// base, the imaginary part the angle (LogAngle2: in radians, from -pi to pi).</summary>
        public Complex Log(LogBase logBase, LogAngle logAngle)
        {
            return new Complex(global::System.Math.Log(Mag(), 2.0), global::System.Math.Atan2(im, re));
        }
        public enum LogBase { LogBase2 }
        public enum LogAngle { LogAngle2 }
        public override string ToString() { return "(" + re.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + ", " + im.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + ")"; }
    }

}
