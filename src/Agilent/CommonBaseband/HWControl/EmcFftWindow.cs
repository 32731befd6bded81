using System;
using System.Linq;

namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// Represents the Emc FFT window
    /// </summary>
    public interface IEmcFftWindow
    {
        /// <summary>
        /// The taps of the FFT window for the FFT calculation
        /// </summary>
        int[] Taps { get; set; }
    }

    /// <summary>
    /// Static class that provides extension methods for IEmcFftWindow.
    /// </summary>
    public static class IEmcFftWindowExtension
    {
        /// <summary>
        /// The gain of this window.
        /// </summary>
        public static double ComputeGain(this IEmcFftWindow fftWindow)
        {
            // Normalizes the tap sum by 131072 per tap, so a window whose taps all equal 131072
            // has a gain of 1.0. An empty Taps array divides zero by zero and returns NaN.
            return fftWindow.Taps.Sum(x => (long)x) / (Convert.ToDouble(131072) * fftWindow.Taps.Length);
        }

        /// <summary>
        /// The area of this window.
        /// </summary>
        public static double ComputeWindowArea(this IEmcFftWindow fftWindow)
        {
            double power = fftWindow.Taps.Select(x => ((double)x) * ((double)x)).Sum();
            double amplsum = fftWindow.Taps.Select(x => Convert.ToDouble(x)).Sum();
            // Equals N * sum(x^2) / (sum x)^2. Taps {1, 1, 1, 1} give 4 * 4 / 16 = 1.0, and any
            // tapering pushes the result above 1.
            return fftWindow.Taps.Length * power / (amplsum * amplsum);
        }

        /// <summary>
        /// Compute the frequency response of this window (in dB) if there's an offset in bins.
        /// A nuance in discrete-time Fourier transforms is that an integer offset lands on other window samples, whereas
        /// a fractional offset is likely to land between samples.  Use 0.5 for worst case.
        /// </summary>
        public static double ComputeFreqResponse_dB(this IEmcFftWindow fftWindow, double binOffset)
        {
            // The phase step per sample is 2*pi*offset/N, so an offset of 1 bin completes exactly
            // one cycle across the N taps.
            var angle = 2.0 * Math.PI * binOffset / fftWindow.Taps.Length;
            double re = 0;
            double im = 0;
            double t = 0;
            for (int i = 0; i < fftWindow.Taps.Length; i++)
            {
                // The DTFT is taken at the offset frequency and the sign of the imaginary part is
                // irrelevant because only the magnitude is used.
                re += fftWindow.Taps[i] * Math.Cos(angle * i);
                im += fftWindow.Taps[i] * Math.Sin(angle * i);
                t += fftWindow.Taps[i];
            }
            // Result is the power relative to the DC response t^2. An offset of 0 gives 0 dB, and
            // a zero tap sum makes Log10 return negative infinity or NaN.
            return 10.0 * Math.Log10(re * re + im * im) - 20.0 * Math.Log10(t);
        }

        /// <summary>
        /// Compute the scalloping loss of this window (in dB).
        /// </summary>
        public static double ComputeScallopingLoss_dB(this IEmcFftWindow fftWindow)
        {
            // Half a bin is the worst case between two bins, so this is the loss at the midpoint.
            return fftWindow.ComputeFreqResponse_dB(0.5);
        }
    }
}
