/*
 * Each test loads words into the simulated digital IF device's capture memory with SetSamples,
 * runs a SacqGenerator through the whole acquisition sequence and compares the signal it returns
 * with the loaded words. Run calls the generator's stages in their required order, and a hook lets
 * a test set latches between trigger verification and retrieval. IQ results are checked in words
 * by dividing by the scaling that ToronadoIQCompensator derives, which covers wrapping,
 * pre-trigger rotation and the zero-pair rule. ADC tests check how packed 16-bit samples are
 * unpacked at full and decimated rates. Two tests need no data: one checks that a config of the
 * wrong type is refused, and the other checks the deep copy of an ADC result.
 */
using System;
using System.Collections;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>IQ and raw ADC capture through the digital IF.</summary>
    public class CaptureTests
    {
        /// <summary>
        /// Device path under which the digital IF driver device is looked up to preload capture
        /// memory.
        /// </summary>
        private const string Toronado = @"\\.\Toronado";

        /// <summary>
        /// Calls every acquisition stage from support check to final post-processing in sequence
        /// and asserts each one succeeds, using one AbortHandler throughout; beforeRetrieval runs
        /// after VerifyTrigger and before AutoRetrieval, so a test can set a latch, such as the
        /// trigger address, that retrieval then reads.
        /// </summary>
        private static void Run(SacqGenerator generator, SacqBaseConfig config, SacqBaseResult result, Action beforeRetrieval = null)
        {
            AbortHandler abort = new AbortHandler();
            Assert.True(generator.SupportedAcquisition(config));
            Assert.True(generator.PreviewSetupData(config, result));
            Assert.True(generator.EarlyConfigure(config, result));
            Assert.True(generator.LateConfigure(abort));
            Assert.True(generator.PreAlign(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.ArmTrigger(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.VerifyTrigger(abort));
            beforeRetrieval?.Invoke();
            Assert.True(generator.AutoRetrieval(abort));
            Assert.True(generator.PostAcquire());
            Assert.True(generator.DoneWithHw());
            Assert.True(generator.FinalPostProcess());
        }

        /// <summary>
        /// A 1 MHz Gaussian IQ capture with corrections and prefilter compensation off and a
        /// free-running trigger, so no trigger event is needed and the tests can compare the output
        /// with the scaled words.
        /// </summary>
        private static SacqIQConfig IQConfig(int points)
        {
            SacqIQConfig config = new SacqIQConfig();
            config.AcquisitionPoints = points;
            config.IfBw = 1e6;
            config.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
            config.UseCorrections = false;
            config.UsePrefilterCompensation = false;
            config.TriggerConfig.TriggerType = TriggerSource.TriggerFreeRun;
            return config;
        }

        /// <summary>
        /// SetDataBufferSize sizes the buffer from the config, so the config must be complete
        /// before this is called.
        /// </summary>
        private static SacqIQResult IQResult(SacqIQConfig config)
        {
            SacqIQResult result = new SacqIQResult();
            result.Signal = new IQSignal();
            result.SetDataBufferSize(config);
            return result;
        }

        /// <summary>
        /// The signal's buffer can hold more than its data, so the values are taken from Offset for
        /// Length entries.
        /// </summary>
        private static double[] Values(Signal signal)
        {
            return ((double[])signal.Data.Buffer).Skip(signal.Data.Offset).Take(signal.Data.Length).ToArray();
        }

        [Fact]
        public void AnIQCaptureOfAToneGivesItsPairsInVolts()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // Without the wideband IQ options the generator offers the narrowband IQ of the
                // digital IF on two IF types.
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                Assert.Equal(new[] { "NarrowBandIF", "DIF10MHz" }, capabilities.GetDifCapabilitiesContainers()
                    .Where(c => c.Name == "ToronadoNominalIQ").Select(c => c.IFType));

                // A complex tone of four samples a cycle, amplitude 2^24 words.
                int[] words = { 1 << 24, 0, 0, 1 << 24, -(1 << 24), 0, 0, -(1 << 24) };
                // The first argument selects the capture source; IQ uses source 1, which matches
                // the DifCbSource latch asserted below.
                HwMgr.HardwareManager.Instance.GetDriverDevice(Toronado).SetSamples(1, words);
                SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("SacqIQGenerator", null);
                SacqIQConfig config = IQConfig(16);
                SacqIQResult result = IQResult(config);
                Run(generator, config, result);

                // The IF flatness compensator is on, so the capture is longer by its window; the
                // 1 MHz filter does not decimate: a pair every 2 clocks of 30 MHz.
                int points = 16 + IFFreqRespCompensator.CalculateExtraPairsRequired(1e6);
                // For example, 16 requested pairs plus the compensator's extra pairs for 1 MHz
                // gives the acquired count.
                Assert.Equal(points, result.AcquiredPoints);
                Assert.Equal(1, result.DecimationRatio);
                // Two clocks of 30 MHz are about 66.7 ns per pair, compared to 15 decimal places.
                Assert.Equal(2 / 30e6, result.ActualSamplePeriod, 15);
                Assert.Equal(1u, (uint)hardwareManager.GetLatch("DifCbSource").Value);

                double scale = ((ToronadoIQCompensator)hardwareManager.GetHardware("ToronadoIQCompensator", null)).DeriveScaling(0);
                double[] expected = Enumerable.Range(0, 2 * points).Select(i => words[i % words.Length] * scale).ToArray();
                Assert.Equal(expected, Values(result.Signal));
                // The tone's amplitude of 2^24 words comes out near 0.1790 after scaling.
                Assert.Equal(0.1790, words[0] * scale, 4);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void APreTriggerIQCaptureStartsItsPairsBeforeTheTriggerAddress()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ((CompensatorHw)hardwareManager.GetHardware("IFFreqRespCompensator", null)).CompensationState = false;
                // Words 0, 2, 4, ... 62: 16 pairs of capture memory.
                HwMgr.HardwareManager.Instance.GetDriverDevice(Toronado).SetSamples(1, Enumerable.Range(0, 32).Select(i => 2 * i).ToArray());
                SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("SacqIQGenerator", null);
                SacqIQConfig config = IQConfig(16);
                // A negative delay asks for pre-trigger data: 4 pairs at 2 clocks each of 30 MHz,
                // about -266.7 ns.
                config.TriggerDelaySec = -4 * 2 / 30e6;
                SacqIQResult result = IQResult(config);
                // The trigger came at word 10 (byte 40): the 4 pairs before it come first.
                Run(generator, config, result, () => hardwareManager.GetLatch("DifCb0Trigger").Set(40u));

                double scale = ((ToronadoIQCompensator)hardwareManager.GetHardware("ToronadoIQCompensator", null)).DeriveScaling(0);
                // Dividing by the scale and rounding turns the output back into words.
                double[] words = Values(result.Signal).Select(v => Math.Round(v / scale)).ToArray();
                // For example, the trigger at word 10 is pair 5, and 4 pairs earlier is pair 1,
                // word 2, so the first value is 2*2 = 4; the index wraps after word 31 back to
                // word 0.
                Assert.Equal(Enumerable.Range(0, 32).Select(i => (double)(2 * ((i + 2) % 32))), words);
                // The delay is a whole number of pairs, so no fractional remainder is left.
                Assert.Equal(0.0, result.TriggerDelayRemainderInSecs, 15);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnIQPairOfZerosGetsASmallRandomI()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ((CompensatorHw)hardwareManager.GetHardware("IFFreqRespCompensator", null)).CompensationState = false;
                // Bit 0 is the old resolution bit: 1 and -1 read as 0 and -2.
                HwMgr.HardwareManager.Instance.GetDriverDevice(Toronado).SetSamples(1, new[] { 1, 1, 0, -1 });
                SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("SacqIQGenerator", null);
                SacqIQConfig config = IQConfig(2);
                SacqIQResult result = IQResult(config);
                Run(generator, config, result);

                double scale = ((ToronadoIQCompensator)hardwareManager.GetHardware("ToronadoIQCompensator", null)).DeriveScaling(0);
                double[] values = Values(result.Signal);
                // The zero pair gets an I of 8 to 24 words either way, so a single tone
                // calibration never sees a zero.
                Assert.InRange(Math.Abs(values[0] / scale), 8.0, 24.0);
                Assert.Equal(0.0, values[1]);
                // The second pair, 0 and -1, reads back as 0 and -2 under the bit 0 rule.
                Assert.Equal(new[] { 0.0, -2.0 }, values.Skip(2).Select(v => Math.Round(v / scale)));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AFirstEarlyConfigureWithAConfigOfAnotherTypeIsRefused()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // Each generator's first EarlyConfigure gets a config of another acquisition type,
                // and both return false.
                Assert.False(((SacqGenerator)hardwareManager.GetHardware("SacqIQGenerator", null)).EarlyConfigure(new SacqADCConfig(), new SacqADCResult()));
                Assert.False(((SacqGenerator)hardwareManager.GetHardware("SacqAdcGenerator", null)).EarlyConfigure(new SacqBucketConfig(), new SacqBucketResult()));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ADeepCopyIntoAFreshADCResultTakesTheSourceSignal()
        {
            SacqADCResult source = new SacqADCResult { Signal = new ADCSignal() };
            SacqADCResult copy = new SacqADCResult();
            // A deep copy into a result with no signal takes the source's signal instance itself,
            // as Assert.Same checks.
            copy.copyFrom(source, SacqCopyType.Deep);
            Assert.Same(source.Signal, copy.Signal);
        }

        [Fact]
        public void ADCWordsAreUnpackedByRateAndRotatedToThePreTrigger()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("SacqAdcGenerator", null);
                // Runs an 8-point ADC capture with the given decimation ratio and trigger delay
                // and returns the first 8 ints of the result buffer.
                Func<int, double, int[]> capture = (decimation, delay) =>
                {
                    SacqADCConfig config = new SacqADCConfig();
                    config.AcquisitionPoints = 8;
                    config.DecimationRatio = decimation;
                    config.TriggerDelaySec = delay;
                    config.TriggerConfig.TriggerType = TriggerSource.TriggerFreeRun;
                    SacqADCResult result = new SacqADCResult();
                    result.Signal = new ADCSignal();
                    result.SetDataBufferSize(config);
                    Run(generator, config, result);
                    return ((int[])result.Signal.Data.Buffer).Take(8).ToArray();
                };

                // Full rate (90 MHz, source 3): two samples a word, the earlier in the low half.
                HwMgr.HardwareManager.Instance.GetDriverDevice(Toronado).SetSamples(3, new[] { 0x00020001, 0x0004FFFD, 0x00060005, 0x0008FFF9 });
                // For example, 0x0004FFFD gives -3 from the low half, read as a signed 16-bit
                // value, then 4 from the high half.
                Assert.Equal(new[] { 1, 2, -3, 4, 5, 6, -7, 8 }, capture(1, 0));
                // Decimated (30 MHz, source 2): one sample in the high half of each word.
                HwMgr.HardwareManager.Instance.GetDriverDevice(Toronado).SetSamples(2, Enumerable.Range(1, 8).Select(i => i << 16 | 0x1234).ToArray());
                // The low half 0x1234 of each word is filler; the samples 1 to 8 are read from the
                // high halves only.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8 }, capture(3, 0));
                // Two samples of pre-trigger: the ring (16 words, a whole 64 bytes) is read from the
                // trigger address (0) less the two plus one, word 15, which holds the last sample.
                Assert.Equal(new[] { 8, 1, 2, 3, 4, 5, 6, 7 }, capture(3, -2 / 30e6));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
