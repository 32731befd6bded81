/*
 * Drives the swept (bucket) acquisition generator against the simulated digital IF driver and
 * checks the latches it writes and the trace it builds. Config and Result build an 11-bucket
 * free-run acquisition. Words inverts the compensator's slope and offset so that the driver's
 * samples read back as chosen dBm levels. Configure and Acquire run the generator calls in the
 * protocol's order, split at the armed trigger so a test can load samples or hold interrupts in
 * between. Trace then reads the scaled levels. Each test starts its own hardware manager and shuts
 * it down in a finally block.
 */
using System;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>Swept (bucket) acquisition through the digital IF, and the snapshot alignments.</summary>
    public class SweptAcquisitionTests
    {
        /// <summary>
        /// Device path of the simulated digital IF driver, through which tests load capture samples
        /// and hold interrupts.
        /// </summary>
        private const string Toronado = @"\\.\Toronado";

        /// <summary>
        /// Reads a latch's current value, which is how the tests see what the generator wrote to
        /// the hardware.
        /// </summary>
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        /// <summary>11 buckets over a 1 ms sweep (30000 clocks), 1 MHz Gaussian RBW, free run.</summary>
        private static SacqBucketConfig Config()
        {
            SacqBucketConfig config = new SacqBucketConfig();
            config.AcquisitionPoints = 11;
            config.IfBw = 1e6;
            config.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
            // Both the total and the segment sweep time are 1 ms, so the single segment is the
            // whole sweep.
            config.SweepTime = config.SegSweeptime = 1e-3;
            config.SweepRate = 1e10;
            config.SweepLength = 30000;
            // 30000 / 11 = 2727.27, truncated; the latch later receives 2726, one less than this
            // count.
            config.BucketLengthCount = 2727;
            // With corrections and prefilter compensation off, a bucket's level depends only on
            // the log scaling, so Words can predict it exactly.
            config.UseCorrections = false;
            config.UsePrefilterCompensation = false;
            // Free run needs no trigger signal from the simulated driver.
            config.TriggerConfig.TriggerType = TriggerSource.TriggerFreeRun;
            return config;
        }

        private static SacqBucketResult Result(SacqBucketConfig config)
        {
            SacqBucketResult result = new SacqBucketResult();
            result.Signal = new BucketSignal();
            // Sizes the result's buffers from the config before any generator call uses them.
            result.SetDataBufferSize(config);
            return result;
        }

        /// <summary>The raw log-magnitude words that the compensator turns into these levels (dBm).</summary>
        private static int[] Words(HardwareManager hardwareManager, double extGain, params double[] dBm)
        {
            // Filled by DeriveSlopeAndOffset for the given external gain; a level is then word *
            // slope + offset.
            double slope = 0, offset = 0;
            ((ToronadoBucketCompensator)hardwareManager.GetHardware("ToronadoBucketCompensator", null)).DeriveSlopeAndOffset(ref slope, ref offset, extGain);
            // Inverts that line: word = round((level - offset) / slope). The cast through uint
            // keeps the bit pattern of words beyond the int range.
            return dBm.Select(level => (int)(uint)Math.Round((level - offset) / slope)).ToArray();
        }

        /// <summary>The generator protocol up to the trigger: early and late configure, pre-align, trigger setup.</summary>
        private static void Configure(SacqGenerator generator, SacqBaseConfig config, SacqBaseResult result, AbortHandler abort)
        {
            // Every step is asserted, so a failure names the step; NextConfigure and
            // NextConfigureBeforeSignalPathSetup are called for segment 0 only.
            Assert.True(generator.SupportedAcquisition(config));
            Assert.True(generator.PreviewSetupData(config, result));
            Assert.True(generator.EarlyConfigure(config, result));
            Assert.True(generator.NextConfigureBeforeSignalPathSetup(config, 0));
            Assert.True(generator.NextConfigure(config, result, 0));
            Assert.True(generator.LateConfigure(abort));
            Assert.True(generator.PreAlign(abort));
            // The trigger is set up and armed but not waited for; tests load samples or hold
            // interrupts before Acquire.
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.ArmTrigger(abort));
        }

        /// <summary>The rest of the protocol: the trigger, the capture and the hardware release.</summary>
        private static void Acquire(SacqGenerator generator, AbortHandler abort)
        {
            // Waits for the trigger, then the capture, retrieves and post-processes it, stops,
            // releases the hardware and finishes the post-processing, in this order.
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.VerifyTrigger(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.WaitForAcquisitionComplete(abort, 0));
            Assert.True(generator.AutoRetrieval(abort));
            Assert.True(generator.PostAcquire());
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.StopLastAcquisition(abort, 0));
            Assert.True(generator.DoneWithHw());
            Assert.True(generator.FinalPostProcess());
        }

        private static double[] Trace(BucketSignal signal)
        {
            // The data buffer holds doubles from Offset on; only NumberOfPoints of them belong to
            // the trace.
            return ((double[])signal.Data.Buffer).Skip(signal.Data.Offset).Take(signal.NumberOfPoints).ToArray();
        }

        [Fact]
        public void AFirstEarlyConfigureWithAConfigOfAnotherTypeIsRefused()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("SacqBucketGenerator", null);
                // An ADC config passed to the bucket generator's first EarlyConfigure returns
                // false rather than throwing.
                Assert.False(generator.EarlyConfigure(new SacqADCConfig(), new SacqADCResult()));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ABucketAcquisitionOfAToneFillsTheTraceInDBm()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("SacqBucketGenerator", null);
                SacqBucketConfig config = Config();
                SacqBucketResult result = Result(config);
                AbortHandler abort = new AbortHandler();
                Configure(generator, config, result, abort);

                // The digital IF took the 1 MHz row (no decimation), the trigger the sweep and bucket
                // lengths, the DMA the bucket source, one channel and 11 buckets after the discarded one.
                Assert.Equal(1e6, result.ActualIFBW);
                // A coarse decimation of 0 means the 1 MHz row needs none.
                Assert.Equal(0ul, Latch(hardwareManager, "DifRbwSclDecCoarse"));
                Assert.Equal(30000ul, Latch(hardwareManager, "DifTrgSweepLength"));
                // One less than the configured 2727 bucket length count.
                Assert.Equal(2726ul, Latch(hardwareManager, "DifTrgBucketLength"));
                Assert.Equal(0ul, Latch(hardwareManager, "DifCbSource"));
                // 12 = the 11 acquisition points plus the discarded first bucket.
                Assert.Equal(12ul, Latch(hardwareManager, "DifCb0Count"));

                // The capture memory: the discarded bucket, then a -20 dBm tone over a -90 dBm floor.
                // The slow sweep through the 1 MHz filter costs a few 1e-5 dB, which the scaling adds back.
                double[] levels = { -90, -90, -90, -89, -80, -60, -20, -60, -80, -89, -90, -90 };
                // Worked: 0.4413 * 1e10 / 1e12 = 0.004413, squared about 1.95e-5, so the first
                // term is about 4.2e-5 dB; the second is 0.304 * (1e-3)^2, about 3e-7 dB.
                double sweepLoss = 5.0 * Math.Log10(1.0 + Math.Pow(0.4413 * 1e10 / 1e12, 2)) + 0.304 * Math.Pow(1e10 / (1e6 * 1e7), 2) / (1.0 + Math.Pow(0.4413 * 1e10 / 1e12, 2));
                // Encoding with an external gain of -sweepLoss offsets the loss that the scaling
                // adds back, so the trace matches the levels to six decimals.
                HwMgr.HardwareManager.Instance.GetDriverDevice(Toronado).SetSamples(0, Words(hardwareManager, -sweepLoss, levels));
                Acquire(generator, abort);

                double[] trace = Trace(result.Signal);
                // The first level is the discarded bucket and does not reach the trace.
                Assert.Equal(levels.Skip(1).ToArray(), trace.Select(v => Math.Round(v, 6)).ToArray());
                // Xincrement is the sweep time divided by the 11 points.
                Assert.Equal(1e-3 / 11, result.Signal.Xincrement, 12);
                Assert.False(result.ADCOverRange);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
        [Fact]
        public void AT2BucketAcquisitionFromTheStartReadsTheBucketsBelowTheT2Gain()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                const string G = "SacqBucketGenerator.";
                // The T2 hardware file makes the same name resolve to the T2 bucket generator.
                Assert.IsType<SacqT2BucketGenerator>(hardwareManager.GetHardware("SacqBucketGenerator", null));
                // Run returns one string per statement, "done" for a call with no result;
                // VerifyTrigger and AutoRetrieval come after arming and no samples are loaded
                // here.
                Assert.Equal(new[] { "done", "True", "True", "sacqReturnOK", "sacqReturnOK", "sacqReturnOK", "True", "True" }, TestHost.Run(hardwareManager,
                    "@bucketResult.SetDataBufferSize(@bucketConfig)", G + "EarlyConfigure(@bucketConfig,@bucketResult)", G + "LateConfigure(@abort)",
                    G + "SetupTrigger(@abort)", G + "ArmTrigger(@abort)", G + "VerifyTrigger(@abort)", G + "AutoRetrieval(@abort)", G + "DoneWithHw()"));

                // The free-run sweep through the T2 sweep-trigger modes; the buckets of the driver's words
                // (the Toronado trace -90 ... -20 ... -90 dBm) read 11.12 dB lower: the T2 path's extra gain.
                Assert.Equal(1ul, Latch(hardwareManager, "T2DifExtSweepTrigMode"));
                Assert.Equal(30000ul, Latch(hardwareManager, "DifTrgSweepLength"));
                // The buffer comes back as bracketed comma-separated text, parsed with the
                // invariant culture so the decimal point does not depend on the machine.
                double[] trace = TestHost.Run(hardwareManager, "@bucketResult.Signal.Data.Buffer")[0].Trim('[', ']').Split(',')
                    .Select(v => Math.Round(double.Parse(v, System.Globalization.CultureInfo.InvariantCulture), 3)).ToArray();
                // Each level is 11.12 dB below the expected one, rounded to three decimals as the
                // trace is.
                Assert.Equal(new double[] { -90, -90, -89, -80, -60, -20, -60, -80, -89, -90, -90 }.Select(l => Math.Round(l - 11.12, 3)), trace);
                Assert.Equal((1e-3 / 11).ToString(System.Globalization.CultureInfo.InvariantCulture), TestHost.Run(hardwareManager, "@bucketResult.Signal.Xincrement")[0]);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void FastSweepsAreCompensatedUpTo2Point5DBForTheNormalDetectorOnly()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("SacqBucketGenerator", null);
                AbortHandler abort = new AbortHandler();
                // A -30 dBm word with no external gain, so a sweep that needs no compensation
                // reads -30.
                HwMgr.HardwareManager.Instance.GetDriverDevice(Toronado).SetSamples(0, Words(hardwareManager, 0, -30));
                // Builds a fresh config each call, so only the detector and sweep rate differ,
                // runs the whole protocol and returns the first trace point.
                Func<DetectorMode, double, double> level = (detector, sweepRate) =>
                {
                    SacqBucketConfig config = Config();
                    config.DetectionMode = detector;
                    config.SweepRate = sweepRate;
                    SacqBucketResult result = Result(config);
                    Configure(generator, config, result, abort);
                    Acquire(generator, abort);
                    return Trace(result.Signal)[0];
                };

                // 1e14 Hz/s through 1 MHz loses 5*log10(1 + 44^2) = 16 dB in the filter: the
                // correction stops at 2.5 dB. The peak detector is not corrected.
                Assert.Equal(-27.5, level(DetectorMode.Normal, 1e14), 6);
                Assert.Equal(-30.0, level(DetectorMode.POS, 1e14), 6);
                // A slow sweep barely needs any.
                Assert.Equal(-30.0, level(DetectorMode.Normal, 1e10), 3);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void IncrementalUpdatesAreScaledIntoTheTraceAndReportedToTheCaller()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqBucketGenerator generator = (SacqBucketGenerator)hardwareManager.GetHardware("SacqBucketGenerator", null);
                SacqBucketConfig config = Config();
                // A sweep rate of 0 takes the sweep correction out, so the words read back
                // exactly.
                config.SweepRate = 0;
                var updates = new System.Collections.Generic.List<string>();
                // Records the segment, bucket count and return code of each update the generator
                // reports.
                config.UpdateIntervalMethod = (segment, buckets, code) => updates.Add(segment + "," + buckets + "," + code);
                SacqBucketResult result = Result(config);
                AbortHandler abort = new AbortHandler();
                Configure(generator, config, result, abort);

                // The DMA hands the generator its buffer as the buckets come in: the discarded
                // bucket, then the first five of the trace.
                int[] words = Words(hardwareManager, 0, -99, -70, -60, -50, -40, -30, -99, -99, -99, -99, -99, -99);
                var buffer = new Agilent.Common.MemoryManager.ArraySegmentEx<int>(words, 0, words.Length);
                // Stands in for the DMA event: segment 1, five buckets, the whole word buffer.
                generator.IncrementalUpdate(this, new IncrementalUpdateEventArgs(1, 5, buffer));

                Assert.Equal(new[] { "1,5,sacqReturnOK" }, updates);
                Assert.Equal(new[] { -70.0, -60, -50, -40, -30 }, Trace(result.Signal).Take(5).Select(v => Math.Round(v, 6)));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheIfResponseOfAPlainRowAndPowerAveragesBelowTheirCountAreComputed()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The example's IF bandwidth rows have align code 0: the response comes back.
                ToronadoDigitalIf digitalIf = (ToronadoDigitalIf)hardwareManager.GetHardware("ToronadoDigitalIf", null);
                // Run on a task with a 10 s wait, so a hang fails the test instead of blocking it.
                var response = System.Threading.Tasks.Task.Run(() => digitalIf.PreviewIfBwMagResponsePoint(1e5, IfBwTypeSELECT.ifbwGAUSSIAN, 1, false, false, 1e4));
                Assert.True(response.Wait(10000));
                Assert.Equal(1.0, response.Result, 4);

                // Sums with exponents 1, 2 and 3 over a count with exponent 2 step evenly (6.02 dB an
                // exponent), also where the sum's exponent is below the count's.
                int count = (2 << 23 | 0x400000) << 5;
                int[] words = { (1 << 20 | 0x80000) << 5, count, (2 << 20 | 0x80000) << 5, count, (3 << 20 | 0x80000) << 5, count };
                BucketSignal averages = new BucketSignal(3, null);
                // Scales three power averages of the word pairs into the three-point signal.
                Assert.True(((ToronadoBucketCompensator)hardwareManager.GetHardware("ToronadoBucketCompensator", null)).ScaleAndCopy(
                    new Agilent.Common.MemoryManager.ArraySegmentEx<int>(words, 0, words.Length), 0, 3, 2, averages, 0, 0,
                    DetectorMode.AverageVoltageLinear, VBWAverageType.Power, 1));
                double[] trace = Trace(averages);
                // 20 * log10(2) = 6.0206, the same step from exponent 1 to 2 as from 2 to 3.
                Assert.Equal(new[] { 6.0206, 6.0206 }, new[] { trace[1] - trace[0], trace[2] - trace[1] }.Select(d => Math.Round(d, 4)));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithoutATriggerTheAutoTriggerStartsTheSweepAndAnAbortEndsTheWait()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("SacqBucketGenerator", null);
                // The sweep trigger interrupt (0x20) does not come.
                HwMgr.HardwareManager.Instance.GetDriverDevice(Toronado).HeldInterrupts = 0x20;
                AbortHandler abort = new AbortHandler();

                // No trigger comes within the auto-trigger time: the trigger is switched off and
                // the CPU starts the sweep.
                SacqBucketConfig config = Config();
                // Without a trigger, the auto-trigger takes over after 0.02 s.
                config.TriggerConfig.AutoTrigger = 0.02;
                Configure(generator, config, Result(config), abort);
                Assert.Equal(SacqReturnCODE.sacqReturnAUTOTRIGGERED, generator.VerifyTrigger(abort));
                // 0x0F in the sweep trigger mux is the state the generator leaves after
                // auto-triggering.
                Assert.Equal(0x0Ful, Latch(hardwareManager, "DifTrgSweepTrigMux"));
                // Releases the hardware so the next Configure starts afresh.
                Assert.True(generator.DoneWithHw());

                // An abort ends the wait for a trigger that does not come.
                config = Config();
                Configure(generator, config, Result(config), abort);
                bool aborted = false;
                // Setting the event that getAbortEvent returns signals the abort; the flag it
                // fills is not used.
                abort.getAbortEvent(ref aborted).Set();
                Assert.Equal(SacqReturnCODE.sacqReturnABORTED, generator.VerifyTrigger(abort));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ClearDetectorsRunsADummySweepAndGivesTheAcquisitionBack()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("SacqBucketGenerator", null);
                ToronadoTriggerOutRouter triggerOut = (ToronadoTriggerOutRouter)hardwareManager.GetHardware("ToronadoTriggerOutRouter", null);
                // Trigger out 1 and the internal sweep are set on beforehand, so the test can see
                // that Clear puts them back.
                triggerOut.EnableTrigger1Out = true;
                hardwareManager.GetLatch("DifTrgIntSwpEnable").Set(1);
                SacqBucketConfig config = Config();
                // Clear resets this flag afterwards.
                config.ClearDetectorsFromPriorAbort = true;
                SacqBucketResult result = Result(config);
                ((ClearDetectors)hardwareManager.GetHardware("ClearDetectors", null)).Clear(config, result, new AbortHandler());

                // The dummy sweep (82 clocks, 10 points) ran with trigger out 1 and the internal
                // sweep off; both are back and the generator holds the caller's acquisition again.
                Assert.Equal(82ul, Latch(hardwareManager, "DifTrgSweepLength"));
                Assert.True(triggerOut.EnableTrigger1Out);
                Assert.Equal(1ul, Latch(hardwareManager, "DifTrgIntSwpEnable"));
                // The generator holds the caller's config and result again after the dummy sweep.
                Assert.Same(config, generator.CurrentConfig);
                Assert.Same(result, generator.CurrentResult);
                Assert.False(config.ClearDetectorsFromPriorAbort);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
