/*
 * Computes the complex frequency response of a fixed filter cascade and writes it, or its inverse,
 * into a spectrum buffer. FrequencyResponse, MagResponsePoint and PhaseResponsePoint all go
 * through FrequencyResponsePoint. That method multiplies a Hilbert tap response, optional peaking
 * and flattop tap responses, and two sinc products whose powers are decimal digits that
 * SincFactorsFromAlignCodes unpacks from info.alignCode. Frequencies passed to it are scaled so
 * 1.0 is half the sample clock. With band limiting, FrequencyResponse replaces bins past the IF
 * edge with a sine-shaped magnitude fit that settles to 1.
 */
using System;

namespace HADS.SigAcq {
    public class ToronadoIfBwFreqResponse {
        private const double T_SAMPLECLOCKRATE = 30.0 * (1000.0 * 1000.0);
        /// <summary>
        /// Baseline magnitude: the value the out-of-band fit settles to, and the starting value
        /// before a response is computed.
        /// </summary>
        private const double sm_ConstMag = 1.0;

        /// <summary>
        /// Parameters of A*sin(omega*x + theta) + C, where x counts bins past the snapped band edge
        /// and xEnd is where the curve reaches its floor.
        /// </summary>
        private struct BandEdge {
            public double A;
            public double C;
            public double theta;
            public double omega;
            public double xEnd;
        };
        /// <summary>
        /// Each tap set is divided by its own sum (144, -3 and 6), so every stage has a gain of
        /// exactly 1+0j at zero frequency; the negative peaking sum keeps that gain positive.
        /// </summary>
        private readonly double[] sm_HilbertTaps = new double[] { 1, 6, 17, 30, 36, 30, 17, 6, 1 }; // 3P6
        private readonly double[] sm_HilbPeakingTaps = new double[] { 1, -5, 1 }; // Alpha-Beta Peaking
        private readonly double[] sm_FlattopTaps = new double[] { 5, -26, 48, -26, 5 }; // Flattop

        /// <summary>
        /// response holds interleaved real/imag pairs, so it has response.Length/2 complex bins; it
        /// is overwritten from the middle outward in both directions.
        /// </summary>
        public void FrequencyResponse(ref ToronadoIfBwInfo info, bool flattop, bool peaking, int videoDecimation, bool forCompensation, bool bandLimit, bool removePhaseShift, double[] response) {
            int totalDec = (info.coarseDec + 1) * (info.fineDec + 1) * videoDecimation;
            double nyquist = 1.0 / 2.0 / totalDec;
            // Example: coarseDec 1, fineDec 0, videoDecimation 2 give totalDec 4 and nyquist
            // 0.125; with 16 doubles (8 bins) freqScale is 1/4/8 = 0.03125.
            double freqScale = 1.0 / totalDec / (response.Length / 2);
            
            double freqOffset = info.ifBw / 2.0 / (T_SAMPLECLOCKRATE / 2.0);
            // Counts bins down from nyquist to the edge, rounded up, so the snapped edge on the
            // next line never lies above the true edge: ifBw 3 MHz gives 0.1, (0.125-0.1)/0.03125
            // = 0.8, startIndex 1, edge 0.09375.
            int startIndex = (int)Math.Ceiling((nyquist - freqOffset) / freqScale);
            freqOffset = nyquist - startIndex * freqScale;

            double respReal, respImag;
            FrequencyResponsePoint(ref info, flattop, peaking, forCompensation, freqOffset, out respReal, out respImag);
            double bandstop = Math.Sqrt(respReal * respReal + respImag * respImag);

            double prevOffset = freqOffset - freqScale;
            FrequencyResponsePoint(ref info, flattop, peaking, forCompensation, prevOffset, out respReal, out respImag);
            double transition = Math.Sqrt(respReal * respReal + respImag * respImag);

            double extrapOffset = info.ifBw * 1.05 / 2.0 / (T_SAMPLECLOCKRATE / 2.0);
            FrequencyResponsePoint(ref info, flattop, peaking, forCompensation, extrapOffset, out respReal, out respImag);
            double inband = Math.Sqrt(respReal * respReal + respImag * respImag);

            BandEdge edge = new BandEdge();
            // The first argument becomes the fit value at x = -1 (one bin inside the edge), the
            // second the value at x = 0, and the third the far bound of the sine.
            InitializeEdge(ref edge, transition, bandstop, inband);

            double outReal = sm_ConstMag;
            double outImag = 0.0;
            double outOfBandMag = 1.0;
            // i = Length/4 is offset 0 when Length is a multiple of 4 (0.125 - 4*0.03125 = 0 in
            // the example), and i = 0 is nyquist.
            for (int i = response.Length / 4; i >= 0; i--) {
                double binOffset = nyquist - i * freqScale;
                // Bins with i >= startIndex lie at or inside the snapped edge and use the model
                // directly.
                if (bandLimit == false || binOffset <= freqOffset) {
                    FrequencyResponsePoint(ref info, flattop, peaking, forCompensation, binOffset, out outReal, out outImag);
                    if (removePhaseShift) {
                        // We're forcibly removing phase shift originating from the Hilbert and Alpha-Beta filters
                        //  Could instead do a full calculation with phase shift then remove after the fact, or could flip
                        //  for negative frequencies to negate phase shift (negating phase shift can be non-causal, and wouldn't work for phase insertion)
                        outReal = Math.Sqrt(outReal * outReal + outImag * outImag);
                        outImag = 0.0;
                    }
                } else {
                    // startIndex - i is 1 for the first bin past the edge and grows outward,
                    // matching the x used in InitializeEdge.
                    outOfBandMag = FindOutOfBandValue(edge, startIndex - i);
                    if (removePhaseShift) {
                        outReal = outOfBandMag;
                        outImag = 0.0;
                    } else {
                        // Keeps the model's phase at each out-of-band bin but replaces its
                        // magnitude with the fitted one.
                        FrequencyResponsePoint(ref info, flattop, peaking, forCompensation, binOffset, out respReal, out respImag);
                        double outPhase = Math.Atan2(respImag, respReal);
                        outReal = outOfBandMag * Math.Cos(outPhase);
                        outImag = outOfBandMag * Math.Sin(outPhase);
                    }
                }

                // With 16 doubles: outIndex is 8 - i, so i = 0 gives 8 and is skipped; i = 4 gives
                // bin 4, which the positive-frequency write below then overwrites with the
                // conjugate.
                int outIndex = (response.Length / 2 & -2) - i; // negative frequency; minimizes error wrt generating negative frequencies
                if (outIndex < response.Length / 2) {
                    response[outIndex * 2] = outReal;
                    response[outIndex * 2 + 1] = outImag;
                }
                response[i * 2] = outReal;
                response[i * 2 + 1] = -outImag; // positive frequency conjugate
            }
        }

        /// <summary>
        /// frequencyOffset is in Hz; 3 MHz scales to 2*3e6/30e6 = 0.2 before the cascade is
        /// evaluated.
        /// </summary>
        public double MagResponsePoint(ref ToronadoIfBwInfo info, bool flattop, bool peaking, int videoDecimation, bool forCompensation, bool bandLimit, double frequencyOffset) {
            double totalDec = (info.coarseDec + 1) * (info.fineDec + 1);
            double freqOffset = 2.0 * frequencyOffset / T_SAMPLECLOCKRATE; // scale to include complex

            double respReal = sm_ConstMag;
            double respImag = 0.0;
            FrequencyResponsePoint(ref info, flattop, peaking, forCompensation, freqOffset, out respReal, out respImag);
            
            return Math.Sqrt(respReal * respReal + respImag * respImag);
        }

        /// <summary>
        /// Returns the cascade phase in radians, from -pi to pi, at a frequency offset given in Hz.
        /// </summary>
        public double PhaseResponsePoint(ref ToronadoIfBwInfo info, bool flattop, bool peaking, int videoDecimation, bool forCompensation, bool bandLimit, double frequencyOffset)
        {
            double totalDec = (info.coarseDec + 1) * (info.fineDec + 1);
            double freqOffset = 2.0 * frequencyOffset / T_SAMPLECLOCKRATE; // scale to include complex

            double respReal = sm_ConstMag;
            double respImag = 0.0;
            FrequencyResponsePoint(ref info, flattop, peaking, forCompensation, freqOffset, out respReal, out respImag);
            
            return Math.Atan2(respImag, respReal);
        }

#region Band-Limit-Extension Fit

        /// <summary>
        /// A and C make the sine swing between exactly sm_ConstMag (C - A) and outBandMag (C + A);
        /// theta puts bandEdgeMag at x = 0 and omega puts inBandMag at x = -1.
        /// </summary>
        private void InitializeEdge(ref BandEdge edge, double inBandMag, double bandEdgeMag, double outBandMag) {
            edge.A = (outBandMag - sm_ConstMag) / 2.0;
            edge.C = edge.A + sm_ConstMag;
            edge.theta = Math.Asin((bandEdgeMag - edge.C) / edge.A);
            edge.omega = -Math.Asin((inBandMag - edge.C) / edge.A) + edge.theta;
            // At phase 3*pi/2 the sine is -1, so the curve equals C - A = sm_ConstMag there.
            edge.xEnd = (3.0 * Math.PI / 2.0 - edge.theta) / edge.omega; // edge required to approach sm_ConstMag (only 1 solution of A*sin(omega * x + theta) + baseline = outOfBandMag, is sm_ConstMag)
        }

        private double FindOutOfBandValue(BandEdge edge, int offset) {
            double val = sm_ConstMag;
            // Past xEnd the value is held at sm_ConstMag rather than letting the sine swing back
            // up.
            if (offset <= edge.xEnd) { // x-coordinate where function approaches sm_ConstMag
                val = edge.A * Math.Sin(edge.omega * offset + edge.theta) + edge.C;
            } else {
                val = sm_ConstMag;
            }
            return val;
        }

#endregion

        /// <summary>
        /// Evaluates the full cascade at one scaled frequency; disabled peaking or flattop stages
        /// stay at 1+0j, so they drop out of the product.
        /// </summary>
        private void FrequencyResponsePoint(ref ToronadoIfBwInfo info, bool flattop, bool peaking, bool forCompensation, double offset, out double responseReal, out double responseImag) {
            int totalDec = (info.coarseDec + 1) * (info.fineDec + 1); // total decimation
            int codeMSD, codeLSD;
            SincFactorsFromAlignCodes(out codeMSD, out codeLSD, info.alignCode);
            // Above 3.11 MHz the flattop taps are spaced by 0.5 (angle 2*pi*f*i, like the peaking
            // taps); otherwise by totalDec.
            double flatScale = (info.ifBw > 3110000.0) ? 0.5 : totalDec; // Account for adjustment to where flattop symmetric inversion occurs, due to peaking

            double hilbReal = sm_ConstMag;
            double hilbImag = 0.0;
            double hilbPeakingReal = sm_ConstMag;
            double hilbPeakingImag = 0.0;
            double presincProd = 1.0;
            double postsincProd = 1.0;
            double flatReal = 1.0;
            double flatImag = 0.0;
            double tempReal = 1.0;
            double tempImag = 0.0;

            Hilbert(offset, ref hilbReal, ref hilbImag);
            if (peaking) {
                HilbertPeaking(offset, ref hilbPeakingReal, ref hilbPeakingImag);
            }

            // The sinc stages use coarse and fine decimation only; videoDecimation does not enter
            // here.
            presincProd = PreDecSinc5(offset, totalDec, codeLSD);
            postsincProd = PostDecSinc3(offset, totalDec, codeMSD);

            if (flattop) {
                Flattop(offset, flatScale, out flatReal, out flatImag);
            }

            Multiply(out tempReal, out tempImag, hilbReal, hilbImag, hilbPeakingReal, hilbPeakingImag);
            Multiply(out tempReal, out tempImag, tempReal, tempImag, flatReal, flatImag);
            tempReal *= presincProd * postsincProd;
            tempImag *= presincProd * postsincProd;
            // Inverts the product as 1/z, e.g. 0.5+0j becomes 2+0j.
            if (forCompensation) { // compute the inverse
                Reciprocal(out tempReal, out tempImag, tempReal, tempImag);
            }

            responseReal = tempReal; // total cascade response to point
            responseImag = tempImag;
        }

        /// <summary>
        /// Evaluates the 9-tap transfer function at exp(-j*pi*freq*i) and also returns its
        /// magnitude.
        /// </summary>
        private double Hilbert(double freq, ref double real, ref double imag) {
            double retMag;
            double gainSum = 0.0;
            real = 0.0;
            imag = 0.0;
            for (int i = 0; i < 9; ++i) {
                real += sm_HilbertTaps[i] * Math.Cos(-1 * Math.PI * freq * i);
                imag += sm_HilbertTaps[i] * Math.Sin(-1 * Math.PI * freq * i);
                gainSum += sm_HilbertTaps[i];
            }
            real = real / gainSum;
            imag = imag / gainSum;
            retMag = Math.Sqrt(real * real + imag * imag);
            return retMag;
        }

        /// <summary>
        /// The doubled angle treats the three taps as spaced two samples apart in the units used by
        /// Hilbert.
        /// </summary>
        private double HilbertPeaking(double freq, ref double real, ref double imag) {
            double retMag;
            double gainSum = 0.0;
            real = 0.0;
            imag = 0.0;
            for (int i = 0; i < 3; ++i) {
                real += sm_HilbPeakingTaps[i] * Math.Cos(-2 * Math.PI * freq * i);
                imag += sm_HilbPeakingTaps[i] * Math.Sin(-2 * Math.PI * freq * i);
                gainSum += sm_HilbPeakingTaps[i];
            }
            real = real / gainSum;
            imag = imag / gainSum;
            retMag = Math.Sqrt(real * real + imag * imag);
            return retMag;
        }

        /// <summary>
        /// Multiplies presinc(i*scale) for i = 2..5, each raised to one digit of codeLSD (thousands
        /// down to units); code 50 gives presinc(4*scale)^5.
        /// </summary>
        private double PreDecSinc5(double freq, int scale, int codeLSD) {
            double mag = 1.0;

            // At freq 0 every sinc ratio is 0/0, so the limit 1 is returned directly.
            if (freq != 0.0) {
                for (int i = 2; i <= 5; ++i) {
                    mag *= Math.Pow(presinc(i * scale, freq), floor5(codeLSD, i) - 10 * floor6(codeLSD, i));
                }
            }
            return mag;
        }

        /// <summary>
        /// Same digit-power scheme as PreDecSinc5, applied to postsinc with codeMSD; code 1200
        /// gives postsinc(dec,2) * postsinc(dec,3)^2.
        /// </summary>
        private double PostDecSinc3(double freq, int dec, int codeMSD) {
            double mag = 1.0;

            if (freq != 0.0) {
                for (int i = 2; i <= 5; ++i) {
                    mag *= Math.Pow(postsinc(dec, i, freq), floor5(codeMSD, i) - 10 * floor6(codeMSD, i));
                }
            }
            return mag;
        }

        /// <summary>
        /// Evaluates the 5 flattop taps with spacing set by dec (angle 4*dec*pi*f*i) and returns
        /// the magnitude as well.
        /// </summary>
        private double Flattop(double freq, double dec, out double real, out double imag) {
            double retMag;
            double gainSum = 0.0;
            real = 0.0;
            imag = 0.0;
            for (int i = 0; i < 5; ++i) {
                real += sm_FlattopTaps[i] * Math.Cos(-4 * dec * Math.PI * freq * i);
                imag += sm_FlattopTaps[i] * Math.Sin(-4 * dec * Math.PI * freq * i);
                gainSum += sm_FlattopTaps[i];
            }
            real = real / gainSum;
            imag = imag / gainSum;
            retMag = Math.Sqrt(real * real + imag * imag);
            return retMag;
        }

        #region private functions ported from PCl code
        private double presinc(int scale, double freq) {
            // Ratio of sines of the scaled and unscaled angles, divided by scale; it tends to 1 as
            // freq approaches 0.
            return ((Math.Sin(scale * Math.PI * freq)) / (scale * Math.Sin(Math.PI * freq)));
        }
        private double postsinc(int scale, int delay, double freq) {
            return ((Math.Sin(scale * delay * Math.PI * freq)) / (delay * Math.Sin(scale * Math.PI * freq)));
        }
        // Port from PCL. Ported floor5 and floor6 according to my understanding of the PCL code
        private int floor5(int code, int i4) {
            // floor5 minus 10*floor6 is the decimal digit at place 10^(5-i4) for non-negative
            // codes: code 1200, i4 3 gives 12 - 10*1 = 2.
            return (int)Math.Floor(code / Math.Pow(10, 5 - i4));
        }
        private int floor6(int code, int i4) {
            return (int)Math.Floor(code / Math.Pow(10, 6 - i4));
        }

        // Port from PCL of HwCompensationHandler::SincFactorsFromAlignCodes
        void SincFactorsFromAlignCodes(out int codeMSD, out int codeLSD, int alignCode) {
            double weight = 10000.0; // Units place is largest digit that can be placed in either 5 or 6 place number, Hundred's place is designated
            // Reads alignCode as five 4-bit counts from bits 16-19 down to 0, worth 10000, 1000,
            // 100, 10 and 1; three counts go to codeMSD, then five to codeLSD.
            int align = 0xF << (weight >= 10000.0 ? 16 : 12);
            int it5 = 3, it6 = 5;
            int shift = 16;
            int codeIt; // alignCode iterator bitmasked
            int weightRem; // iteration remainder
            double nextCode5 = 0.0, nextCode6 = 0.0;

            // Example 0x01250: counts 0,1,2,5,0; the first loop takes 0, 1 and 2 (codeMSD 1200),
            // the second takes 5 at the tens place (codeLSD 50).
            codeIt = (alignCode & align) >> shift;
            while (it5 > 0 && align != 0) {
                weightRem = codeIt - it5;
                if (weightRem < 0) { // More 5 factors than 6 factors
                    nextCode5 += weight * codeIt;
                    it5 -= codeIt;
                    align >>= 4;
                    shift -= 4;
                    codeIt = (alignCode & align) >> shift;
                    weight *= 0.1;
                } else if (weightRem > 0) { // More 6 factors than 5 factors
                    nextCode5 += weight * it5;
                    // A count larger than what remains is split: the rest stays in codeIt and the
                    // second loop continues at the same weight.
                    it5 = 0;
                    codeIt = weightRem;
                } else { // weightRem == 0 means equal factors
                    nextCode5 += weight * it5;
                    it5 = 0;
                    align >>= 4;
                    shift -= 4;
                    codeIt = (alignCode & align) >> shift;
                    weight *= 0.1;
                }
            }
            while (it6 > 0 && align != 0) {
                weightRem = codeIt - it6;
                if (weightRem < 0) { // More 6 factors than 4 factors
                    nextCode6 += weight * codeIt;
                    it6 -= codeIt;
                    align >>= 4;
                    shift -= 4;
                    codeIt = (alignCode & align) >> shift;
                    weight *= 0.1;
                } else if (weightRem == 0) { // equal factors
                    nextCode6 += weight * it6;
                    it6 = 0;
                } else { // weightRem > 0 More 4 factors than 6 factors
                    // A count larger than the remaining factors zeroes both codes, so every sinc
                    // power becomes 0 and both sinc products are 1.
                    codeMSD = 0;
                    codeLSD = 0;
                    return;
                }
            }
            codeMSD = (int)nextCode5;
            codeLSD = (int)nextCode6;
        }

        // Port from PCL of HwCompensationHandler::Multiply
        void Multiply(out double outReal, out double outImag, double in1Real, double in1Imag, double in2Real, double in2Imag) {
            // Complex product (a+bj)(c+dj) = (ac-bd) + (ad+bc)j.
            outReal = in1Real * in2Real - in1Imag * in2Imag;
            outImag = in1Real * in2Imag + in1Imag * in2Real;
        }
        // Port from PCL of HwCompensationHandler::Reciprocal
        void Reciprocal(out double outReal, out double outImag, double inReal, double inImag) {
            // Reciprocal as the conjugate divided by the squared magnitude.
            double denominator = inReal * inReal + inImag * inImag;
            outReal = inReal / denominator;
            outImag = -inImag / denominator;
        }
        #endregion
    }
}
