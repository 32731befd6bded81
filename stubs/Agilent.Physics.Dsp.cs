// Stand-in for the host framework: the types of namespace Agilent.Physics.Dsp that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Dsp
{
    public partial class Complex
    {
        public double re { get; set; }
        public double im { get; set; }
        public global::Agilent.Physics.Dsp.Complex Conj() { return default; }
        public static global::Agilent.Physics.Dsp.LogBase LogBase { get; set; }
        public static global::Agilent.Physics.Dsp.LogAngle LogAngle { get; set; }
        public global::Agilent.Physics.Dsp.Complex Log(object logBase2, object logAngle2) { return default; }
    }
    /// <summary>Transforms of the DSP library (real FFT).</summary>
    public static class Dsp
    {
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
    public partial class LogAngle
    {
        public object LogAngle2 { get; set; }
    }
    public partial class LogBase
    {
        public object LogBase2 { get; set; }
    }
    public partial class RealFilter
    {
        public void SetTaps(double[] coefficients) { }
        public void Offset(double arg0) { }
        public void DownSampleBy2() { }
        public void Synthesize(double[] rfToIfCorrections, int rfToIfCorrectionsSize, double arg2, double arg3) { }
    }

}
