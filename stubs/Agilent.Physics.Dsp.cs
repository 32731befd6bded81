// Stand-in for the host framework: the types of namespace Agilent.Physics.Dsp that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Dsp
{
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
    /// <summary>
    /// A filter with a real frequency response, kept as its taps in packed form: the centre tap c0, then the real and
    /// imaginary parts of the taps t1, t2, ... above the centre (those below are their conjugates). Its response at a
    /// normalized frequency x (cycles per sample) is H(x) = c0 + 2 * sum over k of (re(tk) cos(2 pi k x) + im(tk) sin(2 pi k x)).
    /// </summary>
    public partial class RealFilter
    {
        private double[] m_Taps = new double[0];
        private double m_Offset;
        private double m_Scale = 1.0;

        /// <summary>Takes new taps; the offset and the rate go back to none and the full rate.</summary>
        public void SetTaps(double[] coefficients)
        {
            m_Taps = (double[])coefficients.Clone();
            m_Offset = 0.0;
            m_Scale = 1.0;
        }

        /// <summary>Adds a constant to the response.</summary>
        public void Offset(double offset) { m_Offset += offset; }

        /// <summary>Halves the sample rate: the response at x becomes the one at x / 2 of the full rate.</summary>
        public void DownSampleBy2() { m_Scale *= 0.5; }

        /// <summary>Writes the response at x = start + i * step into the first rfToIfCorrectionsSize entries.</summary>
        public void Synthesize(double[] rfToIfCorrections, int rfToIfCorrectionsSize, double start, double step)
        {
            for (int i = 0; i < rfToIfCorrectionsSize; i++)
            {
                double x = (start + i * step) * m_Scale;
                double value = m_Taps.Length > 0 ? m_Taps[0] : 0.0;
                for (int k = 1; 2 * k - 1 < m_Taps.Length; k++)
                {
                    double re = m_Taps[2 * k - 1];
                    double im = 2 * k < m_Taps.Length ? m_Taps[2 * k] : 0.0;
                    value += 2.0 * (re * global::System.Math.Cos(2.0 * global::System.Math.PI * k * x) + im * global::System.Math.Sin(2.0 * global::System.Math.PI * k * x));
                }
                rfToIfCorrections[i] = value + m_Offset;
            }
        }
    }

}
