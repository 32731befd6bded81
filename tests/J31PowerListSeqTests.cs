using System;
using System.Linq;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>J31: channel power, list sequences, EMC, APD and frequency count acquisitions.</summary>
    public class J31PowerListSeqTests
    {
        private static double[] Weights(PowerChannelFilterWeights weights, out int[] fftIndexes)
        {
            double[] squared = new double[weights.NumBins];
            fftIndexes = new int[weights.NumBins];
            for (int i = 0; i < weights.NumBins; i++)
                weights.GetWeightSquared(i, out fftIndexes[i], out squared[i]);
            return squared;
        }

        [Fact]
        public void BoxCarChannelsWeighTheirEdgeBinsByTheFractionCoveredUnlessUnweighted()
        {
            // A 2.6 kHz channel at -3.9 kHz on 1 kHz bins of a 16-point FFT: edges at -5.2 and -2.6
            // bins, so bin -5 holds 0.7 of the channel and bin -3 0.9; the negative bins wrap to the
            // top of the FFT.
            SacqPowerChannelConfig channel = new SacqPowerChannelConfig(2600, -3900, PowerChannelFilterType.BoxCar, 0.22, PowerRequestFunction.WeightedSoftware);
            int[] fft;
            PowerChannelFilterWeights weights = PowerChannelFilterWeights.GenerateChannelFilterWeights(channel, 16, 1000, 1e9, 3.0);
            double[] squared = Weights(weights, out fft);
            Assert.Equal(new[] { 11, 12, 13 }, fft);
            Assert.Equal(0.7, squared[0], 9);
            Assert.Equal(1.0, squared[1], 9);
            Assert.Equal(0.9, squared[2], 9);
            Assert.Equal(new[] { 0.999995e9, 0.999996e9, 0.999997e9 }, weights.BinFrequencies);
            // The offset is a power ratio (3 dB: about 2); flatness in dB multiplies in per bin.
            Assert.Equal(Math.Pow(10, 0.3), weights.GetCompensationSquared(1), 9);
            weights.SetFlatnessCompensations(new ArraySegment<double>(new[] { 9.0, 0.0, 10.0, 0.0 }, 1, 3));
            Assert.Equal(Math.Pow(10, 0.3) * 10, weights.GetCompensationSquared(1), 9);

            // Both edges in bin 2 (2.15 and 2.45): the overlap of the two partial weights (0.35 and 0.95) is removed.
            channel = new SacqPowerChannelConfig(300, 2300, PowerChannelFilterType.BoxCar, 0.22, PowerRequestFunction.WeightedHardware);
            squared = Weights(PowerChannelFilterWeights.GenerateChannelFilterWeights(channel, 16, 1000, 0, 0), out fft);
            Assert.Equal(new[] { 2 }, fft);
            Assert.Equal(0.3, squared[0], 9);

            // A plain power function counts the edge bins in full.
            channel = new SacqPowerChannelConfig(2600, -3900, PowerChannelFilterType.BoxCar, 0.22, PowerRequestFunction.Power);
            Assert.Equal(new[] { 1.0, 1.0, 1.0 }, Weights(PowerChannelFilterWeights.GenerateChannelFilterWeights(channel, 16, 1000, 0, 0), out fft));
        }

        [Fact]
        public void RootRaisedCosineChannelsFollowTheFilterShapeAndAChannelOffTheFftIsRefused()
        {
            // 4 kHz symbols, alpha 0.5: flat to 1 kHz, zero beyond 3 kHz; the bins from -3 to 3.
            SacqPowerChannelConfig channel = new SacqPowerChannelConfig(4000, 0, PowerChannelFilterType.RootRaisedCosine, 0.5);
            int[] fft;
            double[] squared = Weights(PowerChannelFilterWeights.GenerateChannelFilterWeights(channel, 16, 1000, 0, 0), out fft);
            Assert.Equal(new[] { 13, 14, 15, 0, 1, 2, 3 }, fft);
            Assert.Equal(0.0, squared[0], 9);
            Assert.Equal(0.5, squared[1], 9);
            Assert.Equal(1.0, squared[2], 9);
            Assert.Equal(1.0, squared[3], 9);
            Assert.Equal(0.5, squared[5], 9);

            // Bins run from -8 to 7 on a 16-point FFT.
            channel = new SacqPowerChannelConfig(2000, 7500, PowerChannelFilterType.BoxCar);
            Assert.Throws<ArgumentOutOfRangeException>(() => PowerChannelFilterWeights.GenerateChannelFilterWeights(channel, 16, 1000, 0, 0));
            channel = new SacqPowerChannelConfig(2000, 0, PowerChannelFilterType.Fast);
            Assert.Throws<NotImplementedException>(() => PowerChannelFilterWeights.GenerateChannelFilterWeights(channel, 16, 1000, 0, 0));
        }
    }
}
