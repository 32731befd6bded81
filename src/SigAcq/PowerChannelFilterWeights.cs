using System;
using System.Linq;
using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Class that supports the configuration of filter weights for weighted power
    /// measurements.  The channelMask can be changed to select different FFT weights
    /// for a channel, which is useful for measurements like ACLR.
    /// </summary>
    public abstract class PowerChannelFilterWeights
    {
        protected double m_fftBinSpacing_Hz;
        protected int m_startBin;
        protected int m_numBins;
        private double m_gainCompensationSquared = 1.0;

        private double[] m_flatnessSquaredCompensations;

        /// <summary>
        /// Returns an array of double representing the frequncies (in
        /// Hz) corresponding to the bins in the weightsSquared array.
        /// </summary>
        public abstract double [] BinFrequencies {get;}

        /// <summary>
        /// Only BoxCar and RootRaisedCosine are built. Any other filter type throws
        /// NotImplementedException.
        /// </summary>
        public static PowerChannelFilterWeights GenerateChannelFilterWeights(SacqPowerChannelConfig channelParameters, int fftLength, double fftBinSpacing_Hz, double fftCenterFrequency, double offset_dB)
        {
            switch (channelParameters.FilterType)
            {
                case PowerChannelFilterType.BoxCar:
                    return new BoxCarChannelFilterWeights(channelParameters, fftLength,fftBinSpacing_Hz, fftCenterFrequency, offset_dB);

                case PowerChannelFilterType.RootRaisedCosine:
                    return new RootRaisedCosineFilterWeights(channelParameters, fftLength, fftBinSpacing_Hz, fftCenterFrequency, offset_dB);

                default:
                    throw new NotImplementedException();
            }
        }

        public PowerChannelFilterWeights(double offset_dB)
        {
            // A dB offset becomes a power ratio. For example, +3 dB gives about 1.995.
            m_gainCompensationSquared = Math.Pow(10.0, offset_dB / 10.0);
        }

        public double FftBinSpacing_Hz
        {
            get { return m_fftBinSpacing_Hz; }
        }

        public int StartBin
        {
            get { return m_startBin; }
        }

        public int NumBins
        {
            get { return m_numBins; }
            set
            {
                m_numBins = value;
            }
        }

        /// <summary>
        /// Get the weight for the specified channel
        /// </summary>
        /// <param name="index"> index into weight array to weight</param>
        /// <param name="fftIndex">1-half index into FFT for the given bin</param>
        /// <param name="weightSquared">squared weight for the given bin</param>
        public abstract void GetWeightSquared(int index, out int fftIndex, out double weightSquared);

        /// <summary>
        /// NumBins must already be final. The segment has to hold at least m_numBins values from
        /// its Offset, otherwise indexing throws.
        /// </summary>
        public void SetFlatnessCompensations(ArraySegment<double> flatnessCompensation_dB)
        {
            m_flatnessSquaredCompensations = new double[m_numBins];

            for (int i = 0; i < m_numBins; i++)
            {
                double comp_dB = flatnessCompensation_dB.Array[i + flatnessCompensation_dB.Offset];

                double compSquared = Math.Pow(10, comp_dB / 10);

                m_flatnessSquaredCompensations[i] = compSquared;
            }
        }

        public double GetCompensationSquared(int index)
        {
            double compensation1 = m_gainCompensationSquared;
            if (m_flatnessSquaredCompensations != null)
            {
                // Flatness is applied only after SetFlatnessCompensations has been called. Before
                // that, only the gain offset is used.
                compensation1 *= m_flatnessSquaredCompensations[index];
            }
            return compensation1;
        }
    }

    public class BoxCarChannelFilterWeights : PowerChannelFilterWeights
    {
        private int m_fftLength;  // Number of bins in the FFT

        private double m_startBinWeight;
        private double m_stopBinWeight;

        private int m_numBinsMinus1;

        private double m_offsetFrequency_Hz;

        private double m_fftCenterFrequency_Hz;

        private double [] m_binFrequencies_Hz;

        public BoxCarChannelFilterWeights(SacqPowerChannelConfig channelParameters, int fftLength, double fftBinSpacing_Hz, double fftCenterFrequency, double offset_dB)
            : base(offset_dB)
        {
            m_fftLength = fftLength;

            m_fftBinSpacing_Hz = fftBinSpacing_Hz;

            m_offsetFrequency_Hz = channelParameters.OffsetFreq_Hz;

            m_fftCenterFrequency_Hz = fftCenterFrequency;

            // the bounds of coverage of the channel in Hz
            double startFrequency_Hz = m_offsetFrequency_Hz - channelParameters.Bandwidth_Hz / 2;
            double stopFrequency_Hz = m_offsetFrequency_Hz + channelParameters.Bandwidth_Hz / 2;

            // the corresponding nominl starting and stopping bins
            double startBin = (startFrequency_Hz) / m_fftBinSpacing_Hz;

            // Rounding to the nearest bin centre puts each edge inside a bin. The fractional part
            // becomes that edge bin's weight.
            m_startBin = (int)Math.Round(startBin);
                
            // Valid signed bins run from -N/2 to ceil(N/2)-1. For example, N=8 gives -4..3.
            if (m_startBin < -fftLength / 2 || m_startBin > (fftLength+1)/2-1)
            {
                throw new ArgumentOutOfRangeException();
            }
            
            double stopBin = (stopFrequency_Hz) / m_fftBinSpacing_Hz;
            int stopBin2 = (int)Math.Round(stopBin);

            if (stopBin2 < -fftLength / 2 || stopBin2 > (fftLength+1)/2-1)
            {
                throw new ArgumentOutOfRangeException();
            }

            if (channelParameters.Function == PowerRequestFunction.WeightedHardware ||
                channelParameters.Function == PowerRequestFunction.WeightedSoftware || 
                channelParameters.Function == PowerRequestFunction.SoftwareBoxCar)
            {
                // Start bin of 0.2 means that we will average start bin with the next 80%, and underweight the
                // center frequency.
                //
                // Start bin of -0.2 means that we will average start bin with the previous 20%, and overweight the
                // center frequency.

                // the fractional weights of the edge bins
                m_startBinWeight = (m_startBin + 0.5 - startBin);

                // For example, a start of 2.3 gives start bin 2 with weight 0.2, and a stop of 5.6
                // gives stop bin 6 with weight 0.1.
                m_stopBinWeight = (stopBin - (stopBin2 - 0.5));

                if (m_startBin == stopBin2)
                {
                    // When both edges fall in the same bin, the two partial weights overlap by one
                    // whole bin. That overlap is removed and the combined weight is kept on the
                    // start bin.
                    m_startBinWeight = m_startBinWeight + m_stopBinWeight - 1;
                    m_stopBinWeight = 0;
                }

            }
            else
            {
                // Unweighted functions count the edge bins in full.
                m_startBinWeight = 1.0;
                m_stopBinWeight = 1.0;
            }
            
            m_numBinsMinus1 = Math.Abs(stopBin2 - m_startBin);
            m_numBins = m_numBinsMinus1 + 1;

            // The frequency is absolute, meaning the bin offset plus the FFT centre frequency.
            m_binFrequencies_Hz = Enumerable.Range(m_startBin, m_numBins).Select(bin => (double)bin * m_fftBinSpacing_Hz + m_fftCenterFrequency_Hz).ToArray();
        }

        public override double[] BinFrequencies
        {
            get
            {
                return m_binFrequencies_Hz;
            }
        }

        /// <summary>
        /// Get the weight for the specified channel
        /// </summary>
        /// <param name="index"> index into weight array to weight</param>
        /// <param name="fftIndex">double-half index into FFT for the given bin</param>
        /// <param name="weightSquared">squared weight for the given bin</param>
        public override void GetWeightSquared(int index, out int fftIndex, out double weightSquared)
        {
            fftIndex = m_startBin + index;

            // A negative bin wraps to the upper half of the FFT. For example, -3 with N=8 becomes
            // index 5.
            if (fftIndex < 0)
            {
                fftIndex += m_fftLength;
            }

            // Index 0 is checked first, so a single-bin channel uses the start weight.
            if (index == 0)
            {
                weightSquared = m_startBinWeight;

            }
            else if (index == m_numBinsMinus1)
            {
                weightSquared = m_stopBinWeight;
            }
            else
            {
                weightSquared = 1.0;
            }
        }
    }


    public class RootRaisedCosineFilterWeights : PowerChannelFilterWeights
    {
        private RootRaisedCosineFilter m_RootRaisedCosineFilter;
        private double m_channelFreq_Hz;
        private int m_fftLength;

        private double m_offsetFrequency_Hz;

        private double m_fftCenterFrequency_Hz;

        private double[] m_binFrequencies_Hz;

        public RootRaisedCosineFilterWeights(SacqPowerChannelConfig channelParameters, int fftLength, double fftBinSpacing_Hz, double fftCenterFrequency, double offset_dB)
            : base(offset_dB)
        {
            m_RootRaisedCosineFilter = new RootRaisedCosineFilter(channelParameters.Bandwidth_Hz, channelParameters.FilterAlpha);

            m_channelFreq_Hz = channelParameters.OffsetFreq_Hz;

            m_fftLength = fftLength;

            m_fftBinSpacing_Hz = fftBinSpacing_Hz;

            m_fftCenterFrequency_Hz = fftCenterFrequency;

            // We need to get any weights that could contribute to the measuement, and since
            // we extend the filter beyond its nominal bandwidth by the filter alpha
            double extendedFactor = 1.0 + channelParameters.FilterAlpha;

            m_offsetFrequency_Hz = channelParameters.OffsetFreq_Hz;

            // the bounds of coverage of the channel in Hz
            double startFrequency_Hz = m_offsetFrequency_Hz - extendedFactor * channelParameters.Bandwidth_Hz / 2;
            double stopFrequency_Hz = m_offsetFrequency_Hz + extendedFactor * channelParameters.Bandwidth_Hz / 2;

            // Ceiling and floor keep only bins that lie entirely within the extended span.
            m_startBin = (int)Math.Ceiling(startFrequency_Hz / m_fftBinSpacing_Hz);

            if (m_startBin < -fftLength / 2 || m_startBin > (fftLength + 1) / 2 - 1)
            {
                throw new ArgumentOutOfRangeException();
            }

            int stopBin = (int)Math.Floor(stopFrequency_Hz / m_fftBinSpacing_Hz);

            if (stopBin < -fftLength / 2 || stopBin > (fftLength + 1) / 2 - 1)
            {
                throw new ArgumentOutOfRangeException();
            }


            m_numBins = Math.Abs(stopBin - m_startBin) + 1;

            m_binFrequencies_Hz = Enumerable.Range(m_startBin, m_numBins).Select(bin => (double)bin * m_fftBinSpacing_Hz + m_fftCenterFrequency_Hz).ToArray();
        }


        public override double[] BinFrequencies
        {
            get
            {
                return m_binFrequencies_Hz;
            }
        }

        /// <summary>
        /// Get the weight for the specified channel
        /// </summary>
        /// <param name="index"> index into weight array to weight</param>
        /// <param name="fftIndex">double-half index into FFT for the given bin</param>
        /// <param name="weightSquared">squared weight for the given bin</param>
        public override void GetWeightSquared(int index, out int fftIndex, out double weightSquared)
        {
            // Adding the FFT length before the modulo keeps the index non-negative for bins down
            // to -N.
            fftIndex = (m_startBin + index + m_fftLength) % m_fftLength;

            // The frequency is relative to the channel centre and excludes the FFT centre
            // frequency, unlike BinFrequencies.
            double freq = (double)(m_startBin + index) * m_fftBinSpacing_Hz - m_channelFreq_Hz;

            double magnitude = m_RootRaisedCosineFilter.GetMagnitude(freq);

            weightSquared = magnitude * magnitude;
        }

        private class RootRaisedCosineFilter
        {
            double m_symbolRate;
            double m_alpha;

            double m_lowerBreakPoint_Hz;
            double m_upperBreakPoint_Hz;

            double m_cosineScale;
            double m_cosineOffset_Hz;

            public RootRaisedCosineFilter(double symbolRate, double alpha)
            {
                m_symbolRate = symbolRate;

                m_alpha = alpha;

                // The flat passband ends at (1-alpha)Rs/2 and the response reaches zero at
                // (1+alpha)Rs/2. For example, Rs=1 MHz with alpha=0.22 gives 390 kHz and 610 kHz.
                m_lowerBreakPoint_Hz = (1 - alpha) * symbolRate / 2;
                m_upperBreakPoint_Hz = (1 + alpha) * symbolRate / 2;

                // If alpha is 0, this constant is infinite. The cosine branch is then never
                // reached because both break points are equal.
                m_cosineScale = Math.PI / (2* symbolRate * alpha);

                m_cosineOffset_Hz = symbolRate * (1 - alpha) / 2;
            }

            public double GetMagnitude(double freq)
            {
                double f = Math.Abs(freq);

                double magnitude;

                if (f <= m_lowerBreakPoint_Hz)
                {
                    magnitude = 1.0;
                }
                else if (f <= m_upperBreakPoint_Hz)
                {
                    // The cosine argument runs from 0 at the lower break point to pi/2 at the
                    // upper one, so the magnitude falls from 1 to 0.
                    magnitude = Math.Cos(m_cosineScale * (f - m_cosineOffset_Hz));
                }
                else
                {
                    magnitude = 0;
                }

                return magnitude;
            }
        }
    }

}
