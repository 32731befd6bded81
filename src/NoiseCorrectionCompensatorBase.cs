/*
 * Declares the DANL calculation that concrete noise compensators implement, and supplies two
 * stateless numeric helpers. CalculateMarkerNoiseCorrection turns RBW, VBW, span, sweep time,
 * point count, averaging type and each active detector's mode into one dB offset per detector. It
 * adds the noise-bandwidth term 10·log10(factor·RBW) to every entry it fills. norminv evaluates a
 * piecewise rational approximation that only the FFT sample-detector branch uses. Neither helper
 * keeps state, so they may be called in any order.
 */
namespace HADS
{
    using Agilent.Physics;
    using System;
    using System.Collections.Generic;

    public abstract class NoiseCorrectionCompensatorBase : CompensatorHw
    {
        /// <summary>
        /// Sizes the attenuation-correction array: index 0 serves RFBand0 and index 1 serves every
        /// other band.
        /// </summary>
        public const int FREQBANDGROUPS = 2;
        /// <summary>
        /// Sizes the marker-correction array; detectors 1 to 3 map to indices 0 to 2.
        /// </summary>
        public const int MAXDETECTORS = 3;

        public NoiseCorrectionCompensatorBase()
        {
        }

        /// <summary>
        /// The G1 implementation writes per-detector noise corrections into each bucket from
        /// startIdx to the end of bucketList.
        /// </summary>
        public abstract void CalculateDANL(NoiseCorrectionCompensatorParams parms, List<DataBucket> bucketList, SweepSegmentLookupTable segmentTable, int startIdx, bool flagError);
        /// <summary>
        /// Entries at or beyond NumDetectors stay 0. Example: a Gaussian RBW of 1000 gives nbwInDB
        /// = 10·log10(1.0559 × 1000) ≈ 30.24 dB, which is added to each detector's mode-specific
        /// term.
        /// </summary>
        protected virtual double[] CalculateMarkerNoiseCorrection(NoiseCorrectionCompensatorParams parms)
        {
            double[] corrections = new double[MAXDETECTORS];
            double nbwInDB = 0.0;
            double correction = 0.0;
            double num4 = 0.0;
            double num5 = 0.0;
            double num6 = 0.0;
            double num7 = 0.0;
            double num8 = 0.0;
            double num9 = 0.0;
            double pointIntervals = 0.0;
            double rbw = 0.0;
            double vbw = 0.0;
            double span = 0.0;
            double sweepTime = 0.0;
            double num16 = 0.0;
            double num17 = 0.0;
            double num18 = 0.0;
            double nbwFactor = 0.0;
            double num20 = 0.0;
            DetectorMode mode = DetectorMode.RMSAVG;
            VBWAverageType avgType = VBWAverageType.Power;
            rbw = parms.RBW;
            vbw = parms.VBW;
            avgType = parms.AvgType;
            AcquisitionType sweptMode = parms.SweptMode;
            span = parms.Span;
            sweepTime = parms.SweepTime;
            // Sweep points minus one is the number of intervals between points. It is clamped to
            // 1, so one or zero points still give a positive divisor.
            pointIntervals = parms.SweepPoints - 1;
            if (pointIntervals < 1.0)
            {
                pointIntervals = 1.0;
            }
            // FFT acquisitions take their noise-bandwidth factor from the parameters. Swept ones
            // use a fixed factor per RBW filter shape, with 1.0 for any other shape.
            if ((sweptMode == AcquisitionType.FFTMeasurement) || (sweptMode == AcquisitionType.FFTSweep))
            {
                nbwFactor = parms.NBWFactor;
            }
            else
            {
                switch (parms.RBWType)
                {
                    case RBWType.Gaussian:
                        nbwFactor = 1.0559;
                        break;

                    case RBWType.FFT:
                        nbwFactor = 1.013;
                        break;

                    default:
                        nbwFactor = 1.0;
                        break;
                }
            }
            nbwInDB = 10.0 * Math.Log10(nbwFactor * rbw);
            // Detector index 2 and above all read Detector3.
            for (int i = 0; i < parms.NumDetectors; i++)
            {
                if (i == 0)
                {
                    mode = parms.Detector1;
                }
                else if (i == 1)
                {
                    mode = parms.Detector2;
                }
                else
                {
                    mode = parms.Detector3;
                }
                switch (mode)
                {
                    case DetectorMode.Normal:
                    case DetectorMode.SampleWB:
                    case DetectorMode.SampleNB:
                    case DetectorMode.EnvelopeNB:
                        // For sample-style detectors, the three constants chosen by averaging type
                        // feed both the swept and the FFT formulas below.
                        switch (avgType)
                        {
                            case VBWAverageType.Voltage:
                                num6 = 2.7182799999999998;
                                num9 = 4.3499999999999996;
                                num20 = 0.0;
                                break;

                            case VBWAverageType.Log:
                                num6 = 2.1933199999999999;
                                num9 = 4.8600000000000003;
                                num20 = -1.049;
                                break;

                            case VBWAverageType.Power:
                                num6 = 1.75381;
                                num9 = 5.5700000000000003;
                                num20 = -2.5059999999999998;
                                break;
                        }
                        if ((sweptMode != AcquisitionType.FFTMeasurement) && (sweptMode != AcquisitionType.FFTSweep))
                        {
                            // num17 is a whole-number count from the RBW/VBW ratio, and is at
                            // least 1 because 1.3 truncates to 1. For example, rbw = vbw gives
                            // trunc(1.68) = 1, and rbw = 10·vbw gives trunc(5.1) = 5.
                            num17 = Math.Truncate(1.3 + ((0.38 * rbw) / vbw));
                            correction = 10.0 * Math.Log10(Math.Log(num6 + ((1.35 * span) / ((num17 * rbw) * pointIntervals))));
                        }
                        else
                        {
                            num4 = ((2.0 * Math.PI) * 1.499) * rbw;
                            num5 = 10.0 * Math.Log10(Math.Log(num6 + ((num4 * sweepTime) / pointIntervals)));
                            // The norminv argument 1 − 1/(2 + 3·vbw·sweepTime/points) is 0.5 when
                            // that product is 0 and moves toward 1 as it grows. For non-negative
                            // inputs it stays in [0.5, 1) and never reaches the −999 fallback.
                            num7 = (num9 / Math.Sqrt(1.0 + ((1.056 * rbw) / (vbw * Math.PI)))) * this.norminv(1.0 - (1.0 / (2.0 + (((3.0 * vbw) * sweepTime) / pointIntervals))));
                            // When both inputs are positive, the −4 power mean of (num5 − num20)
                            // and num7 is no larger than the smaller of the two and approaches it
                            // as they diverge. The result therefore blends the two estimates
                            // before num20 is added back.
                            correction = num20 + (1.0 / Math.Pow(Math.Pow(num5 - num20, -4.0) + Math.Pow(num7, -4.0), 0.25));
                        }
                        break;

                    case DetectorMode.PosPeak:
                    case DetectorMode.AVPeak:
                        switch (avgType)
                        {
                            case VBWAverageType.Voltage:
                                num8 = 0.79098999999999999;
                                break;

                            case VBWAverageType.Log:
                                num8 = 0.91900000000000004;
                                break;

                            case VBWAverageType.Power:
                                num8 = 1.16365;
                                break;
                        }
                        if ((sweptMode != AcquisitionType.FFTMeasurement) && (sweptMode != AcquisitionType.FFTSweep))
                        {
                            num17 = Math.Truncate(1.3 + ((0.38 * rbw) / vbw));
                            num18 = num8 + ((1.35 * span) / ((num17 * rbw) * pointIntervals));
                            // num8 alone exceeds 0.5, so for positive span, RBW and point
                            // intervals the value 1 − 1/(2·num18) lies in (0, 1). The negated log
                            // is then positive, and the correction grows as num18 shrinks.
                            correction = 10.0 * Math.Log10(-Math.Log(1.0 - (1.0 / (2.0 * num18))));
                        }
                        else
                        {
                            // 1/sqrt(1/a² + 1/b²) lies below the smaller of the RBW and VBW terms,
                            // so the narrower filter dominates num16.
                            num16 = 1.0 / Math.Sqrt((1.0 / Math.Pow(((2.0 * Math.PI) * 1.499) * rbw, 2.0)) + (1.0 / Math.Pow((vbw * Math.PI) / 2.0, 2.0)));
                            num18 = num8 + (num16 * sweepTime) / pointIntervals;
                            correction = 10.0 * Math.Log10(-Math.Log(1.0 - (1.0 / (2.0 * num18))));
                        }
                        break;

                    case DetectorMode.RMSAVG:
                    case DetectorMode.CAvg:
                    case DetectorMode.EnvelopeWB:
                        switch (avgType)
                        {
                            case VBWAverageType.Voltage:
                                correction = 0.0;
                                break;

                            case VBWAverageType.Log:
                                correction = -1.049;
                                // Log averaging switches constants only for FFTMeasurement, not
                                // for FFTSweep.
                                if (sweptMode == AcquisitionType.FFTMeasurement)
                                {
                                    correction = -1.351;
                                }
                                break;

                            case VBWAverageType.Power:
                                correction = -2.5059999999999998;
                                break;
                        }
                        break;

                    case DetectorMode.QPeak:
                        correction = -1.049;
                        break;

                    case DetectorMode.Voltmeter:
                        // A constant is picked by RBW range and then 6.4 is subtracted. RBW 1000
                        // falls below 1410 and gives 2.858 − 6.4 = −3.542 dB; 1410 to 70700
                        // inclusive gives −0.651 dB; anything above gives 0.37 dB.
                        if (rbw < 1410.0)
                        {
                            correction = 2.8580000000000001;
                        }
                        else if (rbw <= 70700.0)
                        {
                            correction = 5.7489999999999997;
                        }
                        else
                        {
                            correction = 6.7699999999999996;
                        }
                        correction -= 6.4000000000000004;
                        break;

                    default:
                        correction = 0.0;
                        break;
                }
                correction += nbwInDB;
                corrections[i] = correction;
            }
            return corrections;
        }

        /// <summary>
        /// The centre formula in p − 0.5 covers p in [0.02425, 0.97575]. The low tail uses
        /// sqrt(−2·ln p), and the high tail reuses it with 1 − p and negates it, so results are
        /// odd-symmetric and p = 0.5 gives 0. Exact 0 and 1 return ∓double.MaxValue. Any other
        /// value outside (0, 1), NaN included, falls through every comparison to −999.
        /// </summary>
        protected double norminv(double p)
        {
            double[] centreNumerator = new double[] { -39.696830286653759, 220.94609842452049, -275.92851044696868, 138.357751867269, -30.66479806614716, 2.5066282774592391 };
            double[] centreDenominator = new double[] { -54.476098798224058, 161.58583685804089, -155.6989798598866, 66.80131188771972, -13.280681552885721 };
            double[] tailNumerator = new double[] { -0.0077848940024302925, -0.32239645804113648, -2.400758277161838, -2.5497325393437338, 4.3746641414649678, 2.9381639826987831 };
            double[] tailDenominator = new double[] { 0.0077846957090414623, 0.32246712907003982, 2.4451341371429958, 3.7544086619074162 };
            double q = 0.0;
            double r = 0.0;
            double x = 0.0;
            if ((p > 0.0) && (p < 0.02425))
            {
                q = Math.Sqrt((-2.0 * Math.Log(p)));
                x = (((((tailNumerator[0] * q + tailNumerator[1]) * q + tailNumerator[2]) * q + tailNumerator[3]) * q + tailNumerator[4]) * q + tailNumerator[5]) / ((((tailDenominator[0] * q + tailDenominator[1]) * q + tailDenominator[2]) * q + tailDenominator[3]) * q + 1.0);
            }
            else if ((p > 0.97575) && (p < 1.0))
            {
                q = Math.Sqrt(-2.0 * Math.Log(1.0 - p));
                x = -(((((tailNumerator[0] * q + tailNumerator[1]) * q + tailNumerator[2]) * q + tailNumerator[3]) * q + tailNumerator[4]) * q + tailNumerator[5]) / ((((tailDenominator[0] * q + tailDenominator[1]) * q + tailDenominator[2]) * q + tailDenominator[3]) * q + 1.0);
            }
            else if ((p >= 0.02425) && (p <= 0.97575))
            {
                q = p - 0.5;
                r = q * q;
                x = (((((centreNumerator[0] * r + centreNumerator[1]) * r + centreNumerator[2]) * r + centreNumerator[3]) * r + centreNumerator[4]) * r + centreNumerator[5]) * q / (((((centreDenominator[0] * r + centreDenominator[1]) * r + centreDenominator[2]) * r + centreDenominator[3]) * r + centreDenominator[4]) * r + 1.0);
            }
            else if (p == 0.0)
            {
                x = -double.MaxValue;
            }
            else if (p == 1.0)
            {
                x = double.MaxValue;
            }
            else
            {
                x = -999.0;
            }
            return x;
        }
    }
}
