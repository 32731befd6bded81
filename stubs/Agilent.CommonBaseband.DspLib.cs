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
    }

}
