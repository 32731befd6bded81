/*
 * Builds a complex correction kernel for one channel, with the real and imaginary parts
 * interleaved, from sampled magnitudes and phases called seeds. Setting Bandwidth chooses 256 or
 * 2048 FFT points and points every working buffer at the matching preallocated set. It must be set
 * before any other member is used: until then the FFT count is zero and the buffers are null.
 * CreateFlatnessCorrection clamps and extends the seeds and resamples them onto FFT bins with a
 * cubic. It rolls magnitudes off with a sine outside the channel, optionally applies low-pass
 * coefficients, and then either windows the result through WindowResponse or copies it into
 * Kernel.
 */
using System;
using System.Linq;
using Agilent.SA.BackusDsp;

namespace HADS
{
    public class CorrectionKernel
    {
        #region Private Constants
        /// <summary>
        /// Bandwidths at or below this value use the small arrays; CalculateWindowSize applies the
        /// same test.
        /// </summary>
        private const double m_IfbwForSmallArrays = 2000.0;
        /// <summary>
        /// FFT point counts; the kernel and response buffers hold interleaved real and imaginary
        /// values, so they are twice this length.
        /// </summary>
        private const int m_FftCountLarge = 2048;
        private const int m_FftCountSmall = 256;
        #endregion

        #region Private Variables
        /// <summary>
        /// Zero until Bandwidth is first set.
        /// </summary>
        private int m_FftCount;
        private double m_Bandwidth;
        /// <summary>
        /// When true, CreateFlatnessCorrection multiplies the response by the low-pass coefficients
        /// it is given.
        /// </summary>
        private bool m_Wideband;
        /// <summary>
        /// Refers to either the small or the large kernel buffer, so each CreateFlatnessCorrection
        /// call overwrites the array returned by an earlier Kernel get of the same size.
        /// </summary>
        private double[] m_Kernel;
        private double[] m_KernelLarge;
        private double[] m_KernelSmall;
        /// <summary>
        /// Per-bin magnitudes and phases, stored in FftShift order with DC at index 0.
        /// </summary>
        private double[] m_InterpMags;
        private double[] m_InterpMagsLarge;
        private double[] m_InterpMagsSmall;
        private double[] m_InterpPhases;
        private double[] m_InterpPhasesLarge;
        private double[] m_InterpPhasesSmall;
        private double[] m_ImpulseResponse;
        private double[] m_ImpulseResponseLarge;
        private double[] m_ImpulseResponseSmall;
        private DspVector m_Dsp;
        #endregion

        /// <summary>
        /// Allocates both array sets up front, so changing Bandwidth only swaps references and
        /// never allocates.
        /// </summary>
        public CorrectionKernel()
        {
            // New DspVector object.
            if (m_Dsp == null)
            {
                m_Dsp = new DspVector();
            }

            // Create all possible response arrays, and both magnitude and phase interpolation arrays.
            m_KernelLarge = new double[m_FftCountLarge * 2];
            m_ImpulseResponseLarge = new double[m_FftCountLarge * 2];
            m_InterpMagsLarge = new double[m_FftCountLarge];
            m_InterpPhasesLarge = new double[m_FftCountLarge];
            m_KernelSmall = new double[m_FftCountSmall * 2];
            m_ImpulseResponseSmall = new double[m_FftCountSmall * 2];
            m_InterpMagsSmall = new double[m_FftCountSmall];
            m_InterpPhasesSmall = new double[m_FftCountSmall];
        }

        #region Public Properties
        /// <summary>
        /// A value assigned here is replaced by an internal buffer on the next Bandwidth set.
        /// </summary>
        public double[] Kernel
        {
            get { return m_Kernel; }
            set { m_Kernel = value; }
        }

        /// <summary>
        /// For example, 1500 or exactly 2000 selects 256 points, and 2000.1 selects 2048.
        /// </summary>
        public double Bandwidth
        {
            get { return m_Bandwidth; }
            set
            {
                m_Bandwidth = value;
                if (m_Bandwidth <= m_IfbwForSmallArrays) // Small Fft mode for bandwidth less than 2 kHz.
                {
                    m_FftCount = m_FftCountSmall;
                    m_Kernel = m_KernelSmall;
                    m_ImpulseResponse = m_ImpulseResponseSmall;
                    m_InterpMags = m_InterpMagsSmall;
                    m_InterpPhases = m_InterpPhasesSmall;
                }
                else // Large Fft mode for bandwidth greater than or equal to 2 kHz.
                {
                    m_FftCount = m_FftCountLarge;
                    m_Kernel = m_KernelLarge;
                    m_ImpulseResponse = m_ImpulseResponseLarge;
                    m_InterpMags = m_InterpMagsLarge;
                    m_InterpPhases = m_InterpPhasesLarge;
                }
            }
        }

        public bool Wideband
        {
            get { return m_Wideband; }
            set { m_Wideband = value; }
        }

        public static int FftCountLarge
        {
            get { return m_FftCountLarge; }
        }

        public static int FftCountSmall
        {
            get { return m_FftCountSmall; }
        }

        public int FftCount
        {
            get { return m_FftCount; }
        }

        /// <summary>
        /// Half the FFT count: 128 or 1024.
        /// </summary>
        public int FftOneSide
        {
            get { return FftCount / 2; }
        }

        /// <summary>
        /// The number of bins WindowResponse keeps: 129 or 1025.
        /// </summary>
        public int WindowSize
        {
            get { return FftOneSide + 1; }
        }

        /// <summary>
        /// Length in doubles of the interleaved kernel: 512 or 4096.
        /// </summary>
        public int KernelSize
        {
            get { return m_FftCount * 2; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Maps a centered bin index, where count/2 is DC, to FFT storage order. With 256 points,
        /// 128→0, 0→128 and 200→72; index 256 also gives 128. Indices below -count/2 give negative
        /// results, because C# % keeps the sign.
        /// </summary>
        public int FftShift(int index)
        {
            return (m_FftCount / 2 + index) % m_FftCount;
        }

        /// <summary>
        /// Parameters of the roll-off A·sin(omega·x + theta) + C, where x counts bins outward from
        /// the channel edge; past xEnd the value is held at constant.
        /// </summary>
        struct BandEdge
        {
            public double A;
            public double C;
            public double theta;
            public double omega;
            public double constant;
            public double xEnd;
        }
        /// <summary>
        /// Seed magnitudes above this multiple of the center seed magnitude are clamped to it.
        /// </summary>
        private const double sm_MaxSeedMag = 4.0;
        private const double sm_ConstMag = 1.0;
        /// <summary>
        /// Number of extra points kept on each side of the channel seeds.
        /// </summary>
        private const int sm_SeedMargin = 3;
        /// <summary>
        /// seedMags and seedPhases are parallel and centered on the channel. channelWidth is
        /// measured in seeds and ptsBetweenSeeds in FFT bins per seed. Bandwidth must already be
        /// set.
        /// </summary>
        public void CreateFlatnessCorrection(double[] seedMags, double[] seedPhases, double channelWidth,
            double ptsBetweenSeeds, bool window, double[] coeffsLPF)
        {
            int i;
            double minSeed, maxSeed;
            // Rounds the channel down to an odd seed count, for example width 10 → (int)4.5 = 4 →
            // 9, and width 11 → 11.
            int totalPtsAcrossChannel = (int) ((channelWidth - 1) / 2.0) * 2 + 1;
            int ptsToLimitMag = totalPtsAcrossChannel + 6; // Includes 3 pts. on either side of channel.

            double[] limitedMagsWithMargin = new double[ptsToLimitMag]; // Magnitudes of channel + 3-pt. margins limited to 4x.
            double[] phasesWithMargin = new double[ptsToLimitMag]; // Phases of channel + margins of 2 pts. beyond the edges.
            // Reference level for both the clamp and the out-of-band floor.
            double centerMag = seedMags[seedMags.Length / 2];
            // With 21 seeds and 9 channel points, firstSeed is 6 and lastSeed is 14.
            int firstSeed = (seedMags.Length - totalPtsAcrossChannel) / 2;
            int lastSeed = seedMags.Length - firstSeed - 1;

            // Generate limited seed magnitudes, and seed phases.
            for (i = 0; i < ptsToLimitMag; i++)
            {
                // The seed index is i - 3 + firstSeed. Positions before seed 0 come from a
                // parabola through seeds 0, 1 and 2 evaluated at that negative index; these
                // extrapolated values are not clamped.
                if (i - sm_SeedMargin + (seedMags.Length - totalPtsAcrossChannel) / 2 < 0)
                {
                    Parabola p = new Parabola();
                    InitializeParabola(ref p, seedMags[0], seedMags[1], seedMags[2]);
                    limitedMagsWithMargin[i] = FindParabolaValue(ref p, i - sm_SeedMargin + (seedMags.Length - totalPtsAcrossChannel) / 2);
                }
                else if (i - sm_SeedMargin + (seedMags.Length - totalPtsAcrossChannel) / 2 >= seedMags.Length)
                {
                    Parabola p = new Parabola();
                    int seedEnd = seedMags.Length - 1;
                    InitializeParabola(ref p, seedMags[seedEnd], seedMags[seedEnd - 1], seedMags[seedEnd - 2]);
                    // The parabola puts the last seed at x = 0 and steps inward, so seedEnd minus
                    // the index is a negative x beyond the end.
                    limitedMagsWithMargin[i] = FindParabolaValue(ref p, seedEnd - (i - sm_SeedMargin + (seedMags.Length - totalPtsAcrossChannel) / 2));
                }
                else if (seedMags[i - sm_SeedMargin + (seedMags.Length - totalPtsAcrossChannel) / 2] <= (sm_MaxSeedMag * centerMag))
                {
                    limitedMagsWithMargin[i] = seedMags[i - sm_SeedMargin + (seedMags.Length - totalPtsAcrossChannel) / 2];
                }
                else
                {
                    // For example, a center magnitude of 2 and a seed of 9 give 8.
                    limitedMagsWithMargin[i] = sm_MaxSeedMag * centerMag;
                }

                // Margin phases outside the seed range are zero. Positions 1 and Length-2 repeat
                // the phases at positions 2 and Length-3, which are seeds firstSeed-1 and
                // lastSeed+1. Positions 0 and Length-1 stay zero.
                if (i - sm_SeedMargin + (seedMags.Length - totalPtsAcrossChannel) / 2 < 0 ||
                    i - sm_SeedMargin + (seedMags.Length - totalPtsAcrossChannel) / 2 >= seedMags.Length)
                {
                    // Out of seed range.
                    phasesWithMargin[i] = 0;
                }
                else if (i >= 2 && i < phasesWithMargin.Length - sm_SeedMargin + 1)
                {
                    // Seed Phases
                    phasesWithMargin[i] = seedPhases[i - sm_SeedMargin + (seedMags.Length - totalPtsAcrossChannel) / 2];
                }
                else if (i == 1)
                {
                    phasesWithMargin[i] = seedPhases[firstSeed - 1];
                }
                else if (i == phasesWithMargin.Length - sm_SeedMargin + 1)
                {
                    phasesWithMargin[i] = seedPhases[lastSeed + 1];
                }
                else
                {
                    phasesWithMargin[i] = 0;
                }
            }

            // These constants map bin index to margin-array position as (index -
            // minSeed)/ptsBetweenSeeds + maxSeed. With 256 bins, width 9, 20 bins per seed and 15
            // margin points, minSeed is 38 and maxSeed is 2.5, so bin 128 maps to position 7, the
            // middle. The tiny offsets shift the mapped value before it is truncated.
            minSeed = (m_FftCount - channelWidth * ptsBetweenSeeds) / 2.0;
            maxSeed = (limitedMagsWithMargin.Length - channelWidth - 1) / 2.0;
            minSeed += 1E-10;
            maxSeed += 1E-10;
            // Symmetrical part of the whole channel, within a width of (size of seeds - 3).
            int symmetricalPointsAcrossChannel = (int) (channelWidth * ptsBetweenSeeds / 2.0) * 2;
            int begin = (m_FftCount - symmetricalPointsAcrossChannel) / 2;
            int end = begin + symmetricalPointsAcrossChannel - 1;
            // Bins that no later loop writes keep a zero phase.
            Array.Clear(m_InterpPhases, 0, m_InterpPhases.Length);
            
            double multFactor = 1.0 / ptsBetweenSeeds;
            for (i = 0; i < symmetricalPointsAcrossChannel; i++)
            {
                int index = i + begin;
                // Only taken when the channel is wider than the FFT, which makes begin negative.
                if (index < 0 || index >= m_FftCount)
                {
                    continue;
                }
                // Bin 38 maps to about 2.5, so intInd is 2 with fraction 0.5, and the cubic uses
                // positions 1 to 4.
                double ind = (index - minSeed) * multFactor + maxSeed;
                Int32 intInd = (Int32)ind;
                double fraction = ind - intInd;
                // Position 0 has no left neighbour, so the cubic is anchored at position 1 and
                // evaluated at a fraction between -1 and 0.
                if (intInd == 0)
                {
                    intInd = 1;
                    fraction -= 1;
                }

                // Values that land on a margin point use it directly.
                if (Math.Abs(fraction) > 1E-10)
                {
                    m_InterpMags[FftShift(index)] = Interpolate(fraction, limitedMagsWithMargin[intInd - 1], limitedMagsWithMargin[intInd], 
                        limitedMagsWithMargin[intInd + 1], limitedMagsWithMargin[intInd + 2]);
                    m_InterpPhases[FftShift(index)] = Interpolate(fraction, phasesWithMargin[intInd - 1], phasesWithMargin[intInd], 
                        phasesWithMargin[intInd + 1], phasesWithMargin[intInd + 2]);
                }
                else
                {
                    m_InterpMags[FftShift(index)] = limitedMagsWithMargin[intInd];
                    m_InterpPhases[FftShift(index)] = phasesWithMargin[intInd];
                }
            }

            // The edge roll-off runs only when the whole channel fits inside the FFT.
            if (begin >= 0 && end < m_FftCount)
            {
                // Asymmetrical part of channel.
                // Get left band edge magnitude.
                double bandEdgeLeftMag;
                // Margin-array position 5% of the channel width beyond the left edge. With 15
                // points and width 9 it is 2.275, which interpolates positions 1 to 4 at 0.275; at
                // 1.0 or below, a parabola through the first three points is used instead.
                double halfSeedWidth = ((long)limitedMagsWithMargin.Length - channelWidth * 1.05 - 1.0) / 2.0;
                if (halfSeedWidth > 1.0)
                {
                    int intHW = (int)halfSeedWidth;
                    double fraction = halfSeedWidth - intHW;
                    bandEdgeLeftMag = Interpolate(fraction, limitedMagsWithMargin[intHW - 1], limitedMagsWithMargin[intHW], 
                        limitedMagsWithMargin[intHW + 1], limitedMagsWithMargin[intHW + 2]);
                }
                else
                {
                    Parabola p = new Parabola();
                    InitializeParabola(ref p, limitedMagsWithMargin[0], limitedMagsWithMargin[1], limitedMagsWithMargin[2]);
                    bandEdgeLeftMag = FindParabolaValue(ref p, halfSeedWidth);
                }
                // Extrapolate sine.
                BandEdge leftEdge = new BandEdge();
                // Anchors the sine so that it passes through the bin just inside begin (x = -1)
                // and the begin bin (x = 0). From there it falls to its minimum C - A, which
                // always equals centerMag. If these magnitudes lie outside the span between
                // centerMag and the far-edge value, Math.Asin returns NaN.
                InitializeEdge(ref leftEdge, m_InterpMags[FftShift(begin + 1)], m_InterpMags[FftShift(begin)], bandEdgeLeftMag, centerMag);
                // Extrapolate the left band edge mags
                for (int i1 = 0; i1 < begin; i1++)
                {
                    // i1 = begin - 1 is offset 1, just outside the channel, and i1 = 0 is the
                    // farthest.
                    m_InterpMags[FftShift(i1)] = FindOutOfBandValue(leftEdge, (begin - i1));
                }
                // Interpolate all left band edge phases
                for (int i1 = 0; i1 < begin; i1++)
                {
                    double phase2 = 0, phase1 = 0, phase0 = 0, phaseNeg = 0;
                    double l = (i1 - minSeed) * multFactor + maxSeed;
                    // Negative positions round downward, so -0.3 gives -1 with fraction 0.7.
                    int intL = l >= 0 ? (int)l : (int)(l - 1.0);
                    double frac = l - intL;

                    // Neighbours that fall before the margin array count as zero phase. Bins
                    // mapping below -2 keep the zero from the earlier clear.
                    if (intL >= -2)
                    { // Check whether intL + 2 is larger than -1.
                        if (intL > 1)
                        { // Check whether intL - 1 is bigger than -1.
                            phase2 = phasesWithMargin[intL - 1];
                        }
                        if (intL > 0)
                        {
                            phase1 = phasesWithMargin[intL];
                        }
                        if (intL > -1)
                        {
                            phase0 = phasesWithMargin[intL + 1];
                        }
                        if (intL > -2)
                        {
                            phaseNeg = phasesWithMargin[intL + 2];
                        }
                    
                        if (Math.Abs(frac) > 1E-10)
                        {
                            m_InterpPhases[FftShift(i1)] = Interpolate(frac, phase2, phase1, phase0, phaseNeg);
                        }
                        else
                        {
                            m_InterpPhases[FftShift(i1)] = phase1;
                        }
                    }
                }

                // Right band edge.
                double bandEdgeRightMag;
                // Mirrors the left case. 11.725 in the example gives intHW 12 and fraction 0.275,
                // and the cubic is fed points 13 down to 10. Near the end, a parabola through the
                // last three points is used, measured from position Length-3.
                halfSeedWidth = ((long)limitedMagsWithMargin.Length + channelWidth * 1.05 - 1.0) / 2.0;
                // Get right band edge magnitude at x=Pts_Width * 1.05 + seedWidth
                if (halfSeedWidth < limitedMagsWithMargin.Length - 1 - 1.0)
                {
                    int intHW = (int)halfSeedWidth + 1;
                    double ltFrac = intHW - halfSeedWidth;
                    bandEdgeRightMag = Interpolate(ltFrac, limitedMagsWithMargin[intHW + 1], limitedMagsWithMargin[intHW],
                        limitedMagsWithMargin[intHW - 1], limitedMagsWithMargin[intHW - 2]);
                }
                else
                {
                    Parabola p = new Parabola();
                    InitializeParabola(ref p, limitedMagsWithMargin[limitedMagsWithMargin.Length - 3],
                        limitedMagsWithMargin[limitedMagsWithMargin.Length - 2], limitedMagsWithMargin[limitedMagsWithMargin.Length - 1]);
                    bandEdgeRightMag = FindParabolaValue(ref p, halfSeedWidth - (limitedMagsWithMargin.Length - 3));
                }

                // Extrapolate sine.
                BandEdge rightEdge = new BandEdge();
                // Here x = -1 is the bin inside end, and offsets count outward to the right.
                InitializeEdge(ref rightEdge, m_InterpMags[FftShift(end - 1)], m_InterpMags[FftShift(end)], bandEdgeRightMag, centerMag);
                // Extrapolate right band edge mags. 
                for (int i1 = 0; i1 < (m_InterpMags.Length - end); i1++)
                {
                    // The final pass writes index FftCount, which FftShift maps to the same stored
                    // bin as index 0. The right-edge value therefore replaces the left-edge one
                    // there.
                    int mag = FftShift(i1 + end + 1);
                    m_InterpMags[mag] = FindOutOfBandValue(rightEdge, (i1 + 1));
                }

                // Interpolate right band edge phases.
                for (int i1 = 0; i1 < m_InterpPhases.Length - end; i1++)
                {
                    int index;
                    double phase2 = 0, phase1 = 0, phase0 = 0, phaseNeg = 0;
                    index = end + i1;
                    // The loop stops once the mapped position passes the array length. Neighbours
                    // at or beyond the end count as zero.
                    double d = (index - minSeed) * multFactor + maxSeed;
                    int intD = (int)d;
                    double fraction = d - intD;

                    if (intD > phasesWithMargin.Length)
                    {
                        break;
                    }

                    if (intD <= phasesWithMargin.Length)
                    {
                        phase2 = phasesWithMargin[intD - 1];
                    }
                    if (intD < phasesWithMargin.Length)
                    {
                        phase1 = phasesWithMargin[intD];
                    }
                    if (intD < phasesWithMargin.Length - 1)
                    {
                        phase0 = phasesWithMargin[intD + 1];
                    }
                    if (intD < phasesWithMargin.Length - 2)
                    {
                        phaseNeg = phasesWithMargin[intD + 2];
                    }
                    if (Math.Abs(fraction) > 1E-10)
                    {
                        m_InterpPhases[FftShift(index)] = Interpolate(fraction, phase2, phase1, phase0, phaseNeg);
                    }
                    else
                    {
                        m_InterpPhases[FftShift(index)] = phase1;
                    }
                }
            }

            // Create complex response array from magnitudes and phases.
            for (int i1 = 0; i1 < m_InterpMags.Length; i1++)
            {
                // Converts polar form to interleaved complex values, still in FftShift order.
                m_ImpulseResponse[i1 * 2] = (m_InterpMags[i1] * Math.Cos(m_InterpPhases[i1]));
                m_ImpulseResponse[i1 * 2 + 1] = (m_InterpMags[i1] * Math.Sin(m_InterpPhases[i1]));
            }

            if (Wideband && coeffsLPF != null)
            {
                // The coefficients are applied bin by bin in storage order, and only when there is
                // one per FFT bin; any other length skips them.
                if (m_ImpulseResponse.Length == coeffsLPF.Length * 2)
                {
                    for (int w = 0; w < coeffsLPF.Length; w++)
                    {
                        m_ImpulseResponse[w * 2] = m_ImpulseResponse[w * 2] * coeffsLPF[w];
                        m_ImpulseResponse[w * 2 + 1] = m_ImpulseResponse[w * 2 + 1] * coeffsLPF[w];
                    }
                }
            }

            // Either path fills the Kernel buffer chosen by Bandwidth.
            if (window)
            {
                WindowResponse(m_ImpulseResponse, m_Kernel);
            }
            else
            {
                Array.Copy(m_ImpulseResponse, m_Kernel, m_ImpulseResponse.Length);
            }
        }

        /// <summary>
        /// Uses m_Dsp for a forward FFT over the input's complex points and reads halfNumber bins
        /// taken from centered positions. It tapers them with a Tukey window into the start of
        /// output, zeroes the rest of output, and then inverse-transforms output. The output array
        /// must hold at least 2·(FftCount/2 + 1) doubles.
        /// </summary>
        public void WindowResponse(double[] input, double[] output)
        {
            // take fft of response and window.
            m_Dsp.SetData(input);
            m_Dsp.IsComplex = true;
            m_Dsp.Delta = SigAcq.ToronadoDigitalIf.UndecimatedSampleClockRate / m_FftCount;
            m_Dsp.Points = input.Length / 2;
            m_Dsp.Inplace_FFT(DirectionType.Forward);
            int halfNumber = (m_FftCount / 2 + 1);
            // With 256 points, halfNumber is 129 and start1 is 63, so centered bins 63 to 191
            // around bin 128 are kept.
            int start1 = (input.Length / 2 - halfNumber) / 2;
            for (int i = 0; i < halfNumber; i++)
            {
                double wind = TukeyWindow(i, halfNumber, 0.2); // ratio = 0.2
                output[i * 2] = input[FftShift(i + start1) * 2] * wind;
                output[i * 2 + 1] = input[FftShift(i + start1) * 2 + 1] * wind;
            }
            for (int i = halfNumber; i < output.Length / 2; i++)
            {
                output[i * 2] = 0.0; // real part
                output[i * 2 + 1] = 0.0; // imag part
            }

            // Take inverse fft.
            m_Dsp.SetData(output);
            m_Dsp.IsComplex = true;
            m_Dsp.Delta = 1 / SigAcq.ToronadoDigitalIf.UndecimatedSampleClockRate;
            m_Dsp.Points = output.Length / 2;
            m_Dsp.Inplace_FFT(DirectionType.Inverse);
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// Returns the WindowSize that a Bandwidth of ifbw would select, 128+1 or 1024+1, without
        /// needing an instance.
        /// </summary>
        public static int CalculateWindowSize(double ifbw)
        {
            if (ifbw <= m_IfbwForSmallArrays)
            {
                return 129;
            }
            else
            {
                return 1025;
            }
        }

        #endregion

        #region Static Methods
        /// <summary>
        /// A cubic through current at fraction 0 and next at fraction 1. Its slopes there are (next
        /// - previous)/2 and (nextAfter - current)/2. For 0, 1, 2, 3 it reduces to 1 + fraction, so
        /// 0.5 gives 1.5.
        /// </summary>
        public static double Interpolate(double fraction, double previous, double current, double next, double nextAfter)
        {
            double C = current;
            double B = (next - previous) / 2.0;
            double A = B + 2.0 * C + (nextAfter - current) / 2.0 - 2.0 * next;
            double D = next - A - B - C;
            return A * fraction * fraction * fraction + D * fraction * fraction + B * fraction + C;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The ratio is the tapered fraction of the window. For size 129 and ratio 0.2, indices 0
        /// to 12 rise from 0, indices 116 to 128 fall back to 0, and the indices between are 1.
        /// </summary>
        private double TukeyWindow(int current, int size, double ratio)
        {
            double a = ratio / 2.0 * (size - 1);
            double b = size - ratio / 2.0 * (size - 1) - 1.0;

            double returnValue = 0.0;

            if (current < a)
            {
                returnValue = .5 * (1.0 + Math.Cos(2 * Math.PI / (ratio) * ((double)current / (size - 1.0)) - Math.PI));
            }
            else if (current > b)
            {
                returnValue = .5 * (1.0 + Math.Cos(2 * Math.PI / ratio - (2 * Math.PI / ratio * ((double)current / (size - 1.0)) - Math.PI)));
            }
            else
            {
                returnValue = 1;
            }

            return returnValue;
        }

        /// <summary>
        /// Solves the sine so that x = 0 gives bandEdgeMag and x = -1 gives inBandMag. xEnd is
        /// where the phase reaches 3π/2, the minimum, at which the curve equals the constant floor.
        /// </summary>
        private void InitializeEdge(ref BandEdge edge, double inBandMag, double bandEdgeMag, double outBandMag, double offset)
        {
            edge.constant = sm_ConstMag * offset;
            edge.A = (outBandMag - edge.constant) / 2.0;
            edge.C = edge.A + edge.constant;
            edge.theta = Math.Asin((bandEdgeMag - edge.C) / edge.A);
            edge.omega = -Math.Asin((inBandMag - edge.C) / edge.A) + edge.theta;
            edge.xEnd = (270.0 * Math.PI / 180.0 - edge.theta) / edge.omega; // 3*PI/2 = 270 deg
        }

        /// <summary>
        /// Beyond xEnd the curve is held at the floor, which prevents it from rising again.
        /// </summary>
        private double FindOutOfBandValue(BandEdge edge, int offset)
        {
            double result = sm_ConstMag;
            if (offset <= edge.xEnd)
            {
                result = edge.A * Math.Sin(edge.omega * offset + edge.theta) + edge.C;
            }
            else
            {
                result = edge.constant;
            }
            return result;
        }

        /// <summary>
        /// Fits a parabola with point0 at x = 0, point1 at x = 1 and point2 at x = 2. For 1, 2, 3
        /// this gives a = 0, b = 1 and c = 1, so x = -1 gives 0.
        /// </summary>
        private void InitializeParabola(ref Parabola parabola, double point0, double point1, double point2)
        {
            parabola.a = point2 / 2.0 - point1 + point0 / 2.0;
            parabola.b = -point2 / 2.0 + 2.0 * point1 - 3.0 * point0 / 2.0;
            parabola.c = point0;
        }

        struct Parabola
        {
            public double a;
            public double b;
            public double c;
        }

        private double FindParabolaValue(ref Parabola parabola, double xvalue)
        {
            return parabola.a * xvalue * xvalue + parabola.b * xvalue + parabola.c;
        }
        #endregion
    }
}
