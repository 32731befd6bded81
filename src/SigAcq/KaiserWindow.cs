using Agilent.CommonBaseband.HWControl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HADS.SigAcq
{
    /// <summary>
    /// Kaiser FFT window held as integer taps; the scalloping estimate uses fitted polynomials
    /// instead of a curvature derived from the RBW.
    /// </summary>
    class KaiserWindow : IEmcFftWindow, IFftScallopingLoss
    {
        /// <summary>
        /// These are values for beta tailored to 
        /// windows functioning in continuous mode and occupying an instrument IF bandwidth (255 bins) exactly,
        /// Experimentted with a bunch of other values and they're not better
        /// </summary>
        static Dictionary<int, double> dictRbwToBeta = new Dictionary<int, double>(1)
        {
            { 2,    13.31606 }
        };

        // Kaiser window code translated from https://ccrma.stanford.edu/~jos/parshl/Matlab_Kaiser_Window_Code_Fctn.html

        public int[] Taps { get; set; }

        /// <summary>
        /// Gain and area are worked out from the integer taps, so they include the rounding.
        /// </summary>
        public double Gain { get; private set; }

        public double WindowArea { get; private set; }

        public bool NeedsApply { get; set; }

        public KaiserWindow(int windowLength, double beta)
        {
            // Generate the window and convert the values to integer numbers so that the FPGA coarse multiplier can handle the values.
            double[] tmpWindow = GenerateKaiserWindow(windowLength, beta);

            double max = tmpWindow.Max();

            // This means the max coefficient will just barely not overrun the max positie value for a 18-bit signed integer.
            double windowScale = (double)((1 << 17) - 1) / max;

            Taps = tmpWindow.Select(x => Convert.ToInt32(x * windowScale)).ToArray();

            Gain = this.ComputeGain();

            WindowArea = this.ComputeWindowArea();

            NeedsApply = true;
        }

        /// <summary>
        /// This ctor has the beta gotten by experimentation rather than calculation
        /// </summary>
        /// <param name="windowLength"></param>
        /// <param name="rbw_bins"></param>
        /// <returns></returns>
        public static KaiserWindow CreateForGivenRbw(int windowLength, int rbw_bins)
        {
            double beta;
            if (dictRbwToBeta.ContainsKey(rbw_bins))
            {
                beta = dictRbwToBeta[rbw_bins];
            }
            else
            {
                // Only an RBW of 2 bins has a beta; other values throw.
                throw new ArgumentOutOfRangeException(String.Format("rbw_bins of {0} not found in dictionary", rbw_bins));
            }

            return new KaiserWindow(windowLength, beta);
        }

        /// <summary>
        /// Modified Bessel Function of the first kind
        /// This is translated from http://lib.stat.cmu.edu/apstat/97
        /// using the shortcut that some of the polynomial values are 0.39894228, 
        /// which is 1.0/Math.Sqrt(2.0 * Math.PI)
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public static double BesselI0(double x)
        {
            double absX;
            double Bessel_i0;
            // Polynomial approximations on two ranges split at |x| = 3.75; the small range uses x
            // itself because I0 is even.
            if ((absX = Math.Abs(x)) < 3.75)
            {
                double y = x / 3.75;
                y *= y;
                Bessel_i0 = 1.0 + y * (3.5156229 + y * (3.0899424 + y * (1.2067492
                        + y * (0.2659732 + y * (0.360768e-1 + y * 0.45813e-2)))));
            }
            else
            {
                double y = 3.75 / absX;
                Bessel_i0 = (Math.Exp(absX) / Math.Sqrt(absX))
                    * (0.39894228 + y * (0.1328592e-1 + y * (0.225319e-2
                        + y * (
                        -0.157565e-2 + y * (0.916281e-2 + y * (-0.2057706e-1 + y * (0.2635537e-1
                                + y * (
                                        -0.1647633e-1 + y * 0.392377e-2))))))));
            }

            return Bessel_i0;
        }

        public static double[] GenerateKaiserWindow(int windowLength, double beta)
        {
            double[] window = new double[windowLength];

            // Half-width (L-1)/2, so the end taps come out at I0(0)/I0(beta) and the middle tap at
            // 1.
            double length = (double)(windowLength - 1) / 2.0;
            double betaInv = beta / length;
            // This is I0(beta), the normaliser that sets the centre tap to 1.
            double betaInvBessel = BesselI0(betaInv * length);

            for (int i = 0; i < windowLength; i++)
            {
                // The radicand is zero at the ends and never negative for i in 0..L-1.
                double weird_ratio = BesselI0(betaInv * Math.Sqrt(length * length - (i - length) * (i - length)));
                window[i] = weird_ratio / betaInvBessel;
            }

            return window;
        }

        #region IFftScallopingLoss Members

        public double EstimateFftScallopingLoss_dB(double left2BinsPower_dBm, double leftBinPower_dBm, double peakBinPower_dBm, double rightBinPower_dBm, 
                                                    double right2BinsPower_dBm, out double fractionalBin)
        {
            fractionalBin = 0;

            if ((!double.IsNaN(left2BinsPower_dBm) && left2BinsPower_dBm >= leftBinPower_dBm) || (!double.IsNaN(right2BinsPower_dBm) && right2BinsPower_dBm >= rightBinPower_dBm))
            {
                return 0.0; // peakbin is a distant local max
            }

            // The sign is the opposite of the Gaussian version; it is flipped back when
            // fractionalBin is set below.
            double del = rightBinPower_dBm - leftBinPower_dBm;
            if (double.IsInfinity(del))
            {
                return 0.0;
            }
            // Cubic fit in the dB difference between neighbours, e.g. del = 10 gives 0.01548 -
            // 0.8196 = -0.804 bins.
            double fracBin = 15.48e-6*del*del*del - 0.08196*del;
            if (Math.Abs(fracBin) >= 1.0)
            {
                return 0.0; // we can't locate peak by interpolating
            }

            // A positive loss, e.g. fracBin 0.5 gives 2.978 * 0.25 = 0.7445 dB.
            double estimatedEnvelopeLoss_dB = 2.978 * (fracBin * fracBin);
            double estimatedPeakPower_dBm = peakBinPower_dBm + estimatedEnvelopeLoss_dB;
            // form parabola from  peak and distance to fractional peak
            // then use that parabola to calculate estimated point, and subtract it 
            // to determine delta, and sum those deltas
            double estLeft2BinPower_dBm = estimatedPeakPower_dBm + -4.232 * fracBin * fracBin + 13.42 * fracBin - 12.56;
            double estLeftBinPower_dBm = estimatedPeakPower_dBm + -3.227 * fracBin * fracBin + 6.127 * fracBin - 3.01;
            double estRightBinPower_dBm = estimatedPeakPower_dBm + -3.227 * fracBin * fracBin - 6.127 * fracBin - 3.01;
            double estRight2BinPower_dBm = estimatedPeakPower_dBm + -4.232 * fracBin * fracBin - 13.42 * fracBin - 12.56;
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

            // Negated to undo the reversed del above, so the sign agrees with the Gaussian
            // window's result.
            fractionalBin = -fracBin;
            return estimatedEnvelopeLoss_dB;
        }

        #endregion
    }
}
