// Stand-in for the host framework: the types of namespace Agilent.Physics.Dsp that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Dsp
{
    /// <summary>Transforms of the DSP library (real FFT).</summary>
    public static class Dsp
    {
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
    }
    /// <summary>Filter design helpers of the DSP library.</summary>
    public static class FilterDesign
    {
        public static global::Agilent.CommonBaseband.DspLib.Complex[] MagnitudeFilterFit(global::Agilent.Common.MemoryManager.ArraySegmentEx<double> x_axisH, global::Agilent.Common.MemoryManager.ArraySegmentEx<double> y_axisD, double adcSampleRate, int fitOrder, bool arg4) { return default; }
        /// <summary>
        /// Halves the sample rate of a filter's taps in place: the tap at the delay stays, and the taps at offsets
        /// k on either side of it (circularly) become those at 2k; the taps that have no source are zero.
        /// </summary>
        public static void DownSampleBy2(global::Agilent.CommonBaseband.DspLib.Complex[] taps, int delay)
        {
            int n = taps.Length;
            var result = new global::Agilent.CommonBaseband.DspLib.Complex[n];
            for (int k = -(n - 1) / 2; k <= n / 2; k++)
            {
                if (2 * k > -n / 2 && 2 * k <= n / 2)
                {
                    result[((delay + k) % n + n) % n] = taps[((delay + 2 * k) % n + n) % n];
                }
            }
            global::System.Array.Copy(result, taps, n);
        }
    }
    public partial class RealFilter
    {
        public void SetTaps(double[] coefficients) { }
        public void Offset(double arg0) { }
        public void DownSampleBy2() { }
        public void Synthesize(double[] rfToIfCorrections, int rfToIfCorrectionsSize, double arg2, double arg3) { }
    }

}
