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
        /// <summary>The squared magnitude.</summary>
        public double MagSqr() { return re * re + im * im; }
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

    /// <summary>The DSP library's transforms (complex and real FFT) and standard filter shapes.</summary>
    public static class Dsp
    {
        /// <summary>The standard filter shapes of FilterStdResponse.</summary>
        public enum FilterTypes { KaiserWindow }
        /// <summary>
        /// The magnitude response of a standard low-pass shape over bins 0..correctionFilterSize-1: 1 up to the cutoff
        /// bin, a raised-cosine roll-off over width times the cutoff (bins) after it, and 0 beyond.
        /// </summary>
        public static double[] FilterStdResponse(FilterTypes filterType, double cutoff, double width, int correctionFilterSize)
        {
            double[] response = new double[correctionFilterSize];
            double transition = width * cutoff;
            for (int i = 0; i < correctionFilterSize; i++)
            {
                response[i] = i <= cutoff ? 1.0
                    : i >= cutoff + transition ? 0.0
                    : 0.5 * (1.0 + global::System.Math.Cos(global::System.Math.PI * (i - cutoff) / transition));
            }
            return response;
        }
        /// <summary>
        /// In-place discrete Fourier transform of length complex points held as interleaved real and imaginary
        /// parts. Sign 1 is the forward transform (exp(-j2 pi kn/N)), sign -1 the inverse (exp(+j2 pi kn/N)); neither
        /// is scaled.
        /// </summary>
        public static void fft(double[] data, int length, int sign)
        {
            double[] result = new double[2 * length];
            for (int k = 0; k < length; k++)
            {
                double re = 0, im = 0;
                for (int n = 0; n < length; n++)
                {
                    double a = -sign * 2.0 * global::System.Math.PI * (((long)k * n) % length) / length;
                    double c = global::System.Math.Cos(a), s = global::System.Math.Sin(a);
                    re += data[2 * n] * c - data[2 * n + 1] * s;
                    im += data[2 * n] * s + data[2 * n + 1] * c;
                }
                result[2 * k] = re;
                result[2 * k + 1] = im;
            }
            global::System.Array.Copy(result, data, 2 * length);
        }
    
        /// <summary>
        /// In-place discrete Fourier transform of the first n points. Sign 1 is the forward transform
        /// (exp(-j2 pi kn/N)), sign -1 the inverse (exp(+j2 pi kn/N)); neither is scaled.
        /// </summary>
        public static void fft(global::Agilent.CommonBaseband.DspLib.Complex[] data, int n, int sign)
        {
            var result = new global::Agilent.CommonBaseband.DspLib.Complex[n];
            for (int k = 0; k < n; k++)
            {
                double re = 0, im = 0;
                for (int j = 0; j < n; j++)
                {
                    double a = -sign * 2.0 * global::System.Math.PI * (((long)k * j) % n) / n;
                    double c = global::System.Math.Cos(a), s = global::System.Math.Sin(a);
                    re += data[j].re * c - data[j].im * s;
                    im += data[j].re * s + data[j].im * c;
                }
                result[k] = new global::Agilent.CommonBaseband.DspLib.Complex(re, im);
            }
            global::System.Array.Copy(result, data, n);
        }

        /// <summary>
        /// In-place transform of n real values. Packed spectrum: data[0] the DC term, data[1] the n/2 term, then
        /// the real and imaginary parts of bins 1 to n/2-1. Sign 1 turns values into that spectrum; sign -1
        /// turns such a spectrum back into values (scaled by 1/n, so the two are inverse).
        /// </summary>
        public static void FftReal(double[] data, int n, int sign)
        {
            double[] result = new double[n];
            if (sign >= 0)
            {
                for (int k = 0; k <= n / 2; k++)
                {
                    double re = 0, im = 0;
                    for (int j = 0; j < n; j++) { double a = -2 * global::System.Math.PI * j * k / n; re += data[j] * global::System.Math.Cos(a); im += data[j] * global::System.Math.Sin(a); }
                    if (k == 0) result[0] = re; else if (k == n / 2) result[1] = re; else { result[2 * k] = re; result[2 * k + 1] = im; }
                }
            }
            else
            {
                for (int j = 0; j < n; j++)
                {
                    double v = data[0] + ((j & 1) == 0 ? data[1] : -data[1]);
                    for (int k = 1; k < n / 2; k++) { double a = 2 * global::System.Math.PI * j * k / n; v += 2 * (data[2 * k] * global::System.Math.Cos(a) - data[2 * k + 1] * global::System.Math.Sin(a)); }
                    result[j] = v / n;
                }
            }
            global::System.Array.Copy(result, data, n);
        }
    
        /// <summary>The discrete Fourier transform of all the points of data as a new array (data is left as it was); sign as in fft(data, n, sign).</summary>
        public static global::Agilent.CommonBaseband.DspLib.Complex[] fft(global::Agilent.CommonBaseband.DspLib.Complex[] data, int sign)
        {
            var result = (global::Agilent.CommonBaseband.DspLib.Complex[])data.Clone();
            fft(result, result.Length, sign);
            return result;
        }
    }
}
