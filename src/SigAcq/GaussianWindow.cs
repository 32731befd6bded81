using Agilent.CommonBaseband.HWControl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HADS.SigAcq
{
    /// <summary>
    /// Gaussian FFT window held as integer taps, plus a parabolic scalloping-loss estimate that
    /// works in dB.
    /// </summary>
    class GaussianWindow : IEmcFftWindow, IFftScallopingLoss
    {
        /// <summary>
        /// These are the narrowband RBW for which we have the spectral impulse response functions that we calculated in MATLAB
        /// Keys are RBW, numbers are sigma, which represents number <= 0.5, and linked to a width-at-half-maximum 
        /// Theoretically some approach should be able to capture 68.3% of the energy between 0 and 0.5.
        /// However we experimentally found that captures about 66.7% of it, 
        /// which is why the FWHMs are about 0.5303 bins at full RBW-N1250 and 0.6377 at other RBWs
        /// </summary>
        static Dictionary<int, double> dictRbwToSigma = new Dictionary<int, double>(20)
        {
            { 10,   0.053002072 },
            { 15,   0.035334715 },
            { 20,   0.026501036 },
            { 30,   0.017667358 },
            { 50,   0.010600415 },
            { 75,   0.007066943 },
            { 100,  0.005300207 },
            { 150,  0.003533472 },
            { 200,  0.002650103 },
            { 300,  0.001766763 },
            { 500,  0.001110943 },
            { 750,  0.000922844 },
            { 2,    0.265157068 },
            { 3,    0.176673579 },
            { 4,    0.132505182 },
            { 5,    0.106004145 },
            { 6,    0.088336788 },
            { 7,    0.075717247 },
            { 8,    0.066252591 },
            { 9,    0.058891192 },
        };

        public int[] Taps { get; set; }

        public double Gain { get; private set; }

        public double WindowArea { get; private set; }

        public bool NeedsApply { get; set; }

        private double m_rbw_bins = 0;
        private double m_parabolicCurvature = 0;

        public GaussianWindow(int windowLength, double sigma)
        {
            // Generate the window and convert the values to integer numbers so that the FPGA coarse multiplier can handle the values.

            double[] tmpWindow = GenerateGaussianWindow(windowLength, sigma);

            double max = tmpWindow.Max();

            // This means the max coefficient will just barely not overrun the max positie value for a 18-bit signed integer.
            double window_scale = (double)((1 << 17) - 1) / max; 

            // Convert.ToInt32 rounds half to even, so the taps are rounded rather than truncated.
            Taps = tmpWindow.Select(x => Convert.ToInt32(x * window_scale)).ToArray();

            Gain = this.ComputeGain();

            WindowArea = this.ComputeWindowArea();

            // RBW width in bins comes from sigma, e.g. sigma 0.265157068 gives 0.53031 /
            // 0.265157068 = 2.0 bins.
            m_rbw_bins = 0.53031 / sigma;
            // Curvature in dB per bin² puts -3.01 dB at half the RBW away from the peak; for 2
            // bins it is -3.0103 / 1 = -3.0103.
            m_parabolicCurvature = 10 * Math.Log10(0.5) /((m_rbw_bins/2)*(m_rbw_bins/2));

            NeedsApply = true;
        }

        /// <summary>
        /// This ctor has the data file with the spectral impluse response for the RBW in the center of the IF by design.
        /// That is not a valid RBW except for the default filter shape in the SA so it will just be zeros.
        /// </summary>
        /// <param name="windowLength">Integration points</param>
        /// <param name="rbw_bins">RBW (in bins) to look up in the dictionary for sigma</param>
        /// <returns>GaussianWindow object</returns>
        public static GaussianWindow CreateForGivenRbw(int windowLength, int rbw_bins)
        {
            double sigma;
            if (dictRbwToSigma.ContainsKey(rbw_bins))
            {
                sigma = dictRbwToSigma[rbw_bins];
            }
            else
            {
                // Only the RBW values in the table are supported; any other value throws instead
                // of interpolating sigma.
                throw new ArgumentOutOfRangeException(String.Format("rbw_bins of {0} not found in dictionary", rbw_bins));
            }

            return new GaussianWindow(windowLength, sigma);
        }

        public static double[] GenerateGaussianWindow(int windowLength, double sigma)
        {
            double[] kernel = new double[windowLength];
            // Samples are centred on length/2, so for an even length the peak lands on index N and
            // index 0 sits at the normalised -1.
            double N = (double)windowLength / 2.0;
            for (int n = 0; n < windowLength; n++)
            {
                double nn = ((n - N) / N) / sigma;
                double nn_sq = nn * nn;
                kernel[n] = Math.Exp(-1 * nn_sq / 2);

            }

            return kernel;
        }

        #region IFftScallopingLoss Members

        public double EstimateFftScallopingLoss_dB(double left2BinsPower_dBm, double leftBinPower_dBm, double peakBinPower_dBm, double rightBinPower_dBm, 
                                                    double right2BinsPower_dBm, out double fractionalBin)
        {
            fractionalBin = 0;

            // A neighbour two bins out at least as high as the one next to it means the peak bin
            // is not the local maximum, so no correction is made; NaN marks an outer bin that is
            // not available.
            if ((!double.IsNaN(left2BinsPower_dBm) && left2BinsPower_dBm >= leftBinPower_dBm) || (!double.IsNaN(right2BinsPower_dBm) && right2BinsPower_dBm >= rightBinPower_dBm))
            {
                return 0.0; // peakbin is a distant local max
            }

            double del = leftBinPower_dBm - rightBinPower_dBm;
            // An infinite difference comes from a -inf dBm bin, and no interpolation is possible
            // then.
            if (double.IsInfinity(del))
            {
                return 0.0;
            }
            // Offset of the true peak from the bin centre, in bins; positive when the left bin is
            // stronger, as the sign of del shows.
            double fracBin = del / (4.0 * m_parabolicCurvature);
            if (Math.Abs(fracBin) >= 1.0)
            {
                return 0.0; // we can't locate peak by interpolating
            }

            // The curvature is negative, so this loss is zero or positive and is added back to the
            // peak bin.
            double estimatedEnvelopeLoss_dB = -m_parabolicCurvature * (fracBin * fracBin);
            double estimatedPeakPower_dBm = peakBinPower_dBm + estimatedEnvelopeLoss_dB;
            
            // form parabola from  peak and distance to fractional peak
            // then use that parabola to calculate estimated point, and subtract it 
            // to determine delta, and sum those deltas
            double estLeft2BinPower_dBm = estimatedPeakPower_dBm + m_parabolicCurvature * (-2 - fracBin) * (-2 - fracBin);
            double estLeftBinPower_dBm = estimatedPeakPower_dBm + m_parabolicCurvature * (-1 - fracBin) * (-1 - fracBin);
            double estRightBinPower_dBm = estimatedPeakPower_dBm + m_parabolicCurvature * (+1 - fracBin) * (+1 - fracBin);
            double estRight2BinPower_dBm = estimatedPeakPower_dBm + m_parabolicCurvature * (+2 - fracBin) * (+2 - fracBin);
            double sumDelta = 0;
            if (!double.IsNaN(left2BinsPower_dBm))
                sumDelta += Math.Abs(Math.Pow(10.0, estLeft2BinPower_dBm / 10.0) - Math.Pow(10.0, left2BinsPower_dBm / 10.0));
            sumDelta += Math.Abs(Math.Pow(10.0, estLeftBinPower_dBm / 10.0) - Math.Pow(10.0, leftBinPower_dBm / 10.0));
            sumDelta += Math.Abs(Math.Pow(10.0, estRightBinPower_dBm / 10.0) - Math.Pow(10.0, rightBinPower_dBm / 10.0));
            if (!double.IsNaN(right2BinsPower_dBm))
                sumDelta += Math.Abs(Math.Pow(10.0, estRight2BinPower_dBm / 10.0) - Math.Pow(10.0, right2BinsPower_dBm / 10.0));

            // the sum of the deltas should be smaller than a fraction of the estimated peak power
            double gaussianEnergy95 = 0.272 * Math.Pow(10.0, estimatedPeakPower_dBm / 10);
            if (sumDelta >= gaussianEnergy95)
                return 0.0;

            // Set only on success, so callers see 0 for every rejected case.
            fractionalBin = fracBin;
            return estimatedEnvelopeLoss_dB;
        }

        #endregion
    }
}
