using System;
using System.Linq;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>Channel power, list sequences, EMC, APD and frequency count acquisitions.</summary>
    public class PowerListSeqTests
    {
        private static double[] Weights(PowerChannelFilterWeights weights, out int[] fftIndexes)
        {
            double[] squared = new double[weights.NumBins];
            fftIndexes = new int[weights.NumBins];
            for (int i = 0; i < weights.NumBins; i++)
                weights.GetWeightSquared(i, out fftIndexes[i], out squared[i]);
            return squared;
        }

        private static readonly string[] s_FreqCount =
        {
            "SacqFreqCountGenerator.EarlyConfigure(@fcConfig,@fcResult)", "SacqFreqCountGenerator.LateConfigure(@abort)",
            "SacqFreqCountGenerator.SetupTrigger(@abort)", "SacqFreqCountGenerator.ArmTrigger(@abort)",
            "SacqFreqCountGenerator.VerifyTrigger(@abort)", "SacqFreqCountGenerator.AutoRetrieval(@abort)",
            "SacqFreqCountGenerator.PostAcquire()", "SacqFreqCountGenerator.DoneWithHw()",
        };

        [Fact]
        public void ADeepCopyIntoAFreshResultWithNoSignalOfItsOwnTakesTheSourceSignal()
        {
            SacqReceiverChannelPowerAccResult powerSource = new SacqReceiverChannelPowerAccResult { ReceiverSignal = new Agilent.SAPhysics.DSPSignal.TimeRecordSignal() };
            SacqReceiverChannelPowerAccResult powerCopy = new SacqReceiverChannelPowerAccResult();
            powerCopy.copyFrom(powerSource, SacqCopyType.Deep);
            Assert.Same(powerSource.ReceiverSignal, powerCopy.ReceiverSignal);

            SacqListSeqResult listSource = new SacqListSeqResult { Acquisitions = new SacqListSeqAcqResult[0], Signal = new Agilent.SAPhysics.DSPSignal.TimeRecordSignal() };
            SacqListSeqResult listCopy = new SacqListSeqResult();
            listCopy.copyFrom(listSource, SacqCopyType.Deep);
            Assert.Same(listSource.Signal, listCopy.Signal);
        }

        [Fact]
        public void AFrequencyCountFromTheStartGivesTheCountedIfFrequency()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                string[] results = s_FreqCount.Select(step => HadsExample.Program.RunStep(hardwareManager, step)).ToArray();
                Assert.Equal(new[] { "True", "True", "sacqReturnOK", "sacqReturnOK", "sacqReturnOK", "True", "True", "True" }, results);
                // 100000 zero crossings and half a cycle over 300000 clocks of 30 MHz.
                Assert.Equal("10000050", HadsExample.Program.RunStep(hardwareManager, "@fcResult.IFFreqCount"));
                Assert.Equal(300000ul, hardwareManager.GetLatch("DifGateGateLength").Value);
                // The counter is left disabled and cleared.
                Assert.Equal(0ul, hardwareManager.GetLatch("DifFreqCountCntEn").Value);
                Assert.Equal(0ul, hardwareManager.GetLatch("DifFreqCountCntClr").Value);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        private static SacqFreqCountConfig FreqCountConfig(double ifBw, double gate, GateMethod method)
        {
            SacqFreqCountConfig config = new SacqFreqCountConfig();
            config.IfBw = ifBw;
            config.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
            config.TriggerConfig.TriggerType = TriggerSource.TriggerFreeRun;
            config.GateConfig.GateMethod = method;
            config.GateConfig.GateSource = GateSource.GateAndImmediateTrigger;
            config.GateConfig.GateDuration = gate;
            return config;
        }

        [Fact]
        public void TheCountGateIsHeldWithinItsLimitsAndSignedCountsAreUnpacked()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqFreqCountGenerator generator = (SacqFreqCountGenerator)hardwareManager.GetHardware("SacqFreqCountGenerator", null);
                AbortHandler abort = new AbortHandler();

                // A gate shorter than 0.15 / IF bandwidth is lengthened to it (150 us at 1 kHz), a
                // longer one than 0.559 s cut to that; the config keeps the gate used.
                SacqFreqCountConfig config = FreqCountConfig(1e3, 10e-6, GateMethod.TriggeredGate);
                SacqFreqCountResult result = new SacqFreqCountResult();
                Assert.True(generator.EarlyConfigure(config, result));
                Assert.True(generator.LateConfigure(abort));
                Assert.Equal(150e-6, config.GateConfig.GateDuration, 12);
                Assert.Equal(4500ul, hardwareManager.GetLatch("DifGateGateLength").Value);
                config = FreqCountConfig(1e6, 2.0, GateMethod.TriggeredGate);
                Assert.True(generator.EarlyConfigure(config, result));
                Assert.True(generator.LateConfigure(abort));
                Assert.Equal(0.559, config.GateConfig.GateDuration, 12);

                // The counter's fields are signed: 29 bits of zero crossings, 17 bits of phase (a
                // fraction of a cycle). -2 crossings and -0.25 cycle over 30000 clocks: -2250 Hz.
                hardwareManager.GetLatch("DifFreqCountZeroCrossCount").Set(0x1FFFFFFEu);
                hardwareManager.GetLatch("DifFreqCountDeltaPhase").Set(0x1C000u);
                hardwareManager.GetLatch("DifFreqCountCountPeriod").Set(30000u);
                Assert.True(generator.AutoRetrieval(abort));
                Assert.Equal(-2250.0, result.IFFreqCount, 6);

                // A gate that is not the triggered one cannot give a count.
                config = FreqCountConfig(1e6, 0.01, GateMethod.FSM);
                Assert.True(generator.EarlyConfigure(config, result));
                Assert.Equal(SacqReturnCODE.sacqReturnSPEC_INVALID, generator.VerifyTrigger(abort));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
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
