/*
 * Tests the YIG preselector against a started hardware host. Each test builds sweep segments, runs
 * them through PreviewFullSweep and then InitializeFullSweep, sets up one segment, and checks the
 * register latches and the preselector segments attached to each SweepSegmentInfo. Segment and
 * Sweep build these inputs, and Latch reads back a named latch's value. The two tests that write
 * cal file values fetch the file before the try block and refresh it in finally. Every test shuts
 * the hardware down in its finally block.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Tune and track the YIG preselector during sweeps.</summary>
    public class PreselectorTests
    {
        /// <summary>A sweep segment with the one LO segment the synthesizer makes for it.</summary>
        private static SweepSegmentInfo Segment(double start, double stop, MixFreqBandRouteSelectEnum route, int rfBand, LOMode loMode, double sweepTime)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.StartFreq = start;
            segment.StopFreq = stop;
            // Every segment has 401 buckets, which matches the 401 points given to its LO segment
            // below; the caller chooses the route, LO mode and sweep time.
            segment.NBuckets = 401;
            segment.SweepTime = sweepTime;
            segment.MixFreqBandRoute = route;
            segment.LOMode = loMode;
            YTOSynthLODataAcqSegment lo = new YTOSynthLODataAcqSegment(401, 322.5e6, 1, loMode);
            // The LO starts 10 MHz below the data acquisition start, while the data acquisition
            // span is exactly the segment's span.
            lo.Start.Freq = start - 10e6;
            lo.Stop.Freq = stop;
            lo.DataAcqStart.Freq = start;
            lo.DataAcqStop.Freq = stop;
            // The sweep rate is in Hz per second over the data span: a 200 MHz segment in 0.01 s
            // gives 2e10 Hz/s, which is 20 MHz/ms.
            lo.SweepRate = (stop - start) / sweepTime;
            lo.DataAcqSweepTime = sweepTime;
            // The tests pass RFBand and the route as a pair: UWBand1 with 1, UWBand4 with 4,
            // UWBand7 with 7, and RFBand0 with 0.
            lo.RFBand = rfBand;
            segment.LOSegments.Add(lo);
            return segment;
        }

        private static Ytf Sweep(HardwareManager hardwareManager, double start, double stop, params SweepSegmentInfo[] segments)
        {
            Ytf ytf = (Ytf)hardwareManager.GetHardware("Preselector", null);
            // BandLock -1 and the user window are set before the preview and initialize calls. For
            // 5 to 5.2 GHz this gives a center of 5.1 GHz and a span of 200 MHz.
            ytf.BandLock = -1;
            ytf.UserStartFrequency = start;
            ytf.UserStopFrequency = stop;
            ytf.UserCenterFrequencyInHz = (start + stop) / 2;
            ytf.UserSpanInHz = stop - start;
            // The same list goes to both calls, and the tests later read PreselectorSegments from
            // these same segment objects.
            List<SweepSegmentInfo> list = new List<SweepSegmentInfo>(segments);
            ytf.PreviewFullSweep(list);
            ytf.InitializeFullSweep(list);
            return ytf;
        }

        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            // This is the latch's current value, so it reflects whatever the last setup call or
            // setter wrote.
            return hardwareManager.GetLatch(name).Value;
        }

        [Fact]
        public void ASegmentListFromTheStartProgramsTheYtfRegistersAndGivesTheSweepRateLimit()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The same setup runs here as text steps through the example program. It sets the
                // user window to 5 to 9.2 GHz, then previews, initializes and sets up @ytf[1], the
                // second segment of the list the start produced.
                foreach (string step in new[] { "Preselector.BandLock=-1", "Preselector.UserStartFrequency=5e9", "Preselector.UserStopFrequency=9.2e9",
                                                "Preselector.UserCenterFrequencyInHz=7.1e9", "Preselector.UserSpanInHz=4.2e9",
                                                "Preselector.PreviewFullSweep(@ytf)", "Preselector.InitializeFullSweep(@ytf)", "Preselector.SetupSweep(@ytf[1])" })
                    HadsExample.Program.RunStep(hardwareManager, step);

                // 9.0..9.2 GHz on the 54 GHz / 2^19 scale, 200 MHz in 10 ms (20 MHz/ms), band 2
                // backed up to its start (band select 2 | 8).
                Assert.Equal(87381ul, Latch(hardwareManager, "YtfStartFreq"));
                // On the scale the comment above gives, 9.2 / 54 * 2^19 is about 89323.1, giving
                // 89323; in the same way, 9.0 GHz gives 87381.
                Assert.Equal(89323ul, Latch(hardwareManager, "YtfStopFreq"));
                Assert.Equal(83399358ul, Latch(hardwareManager, "YtfSweepRate"));
                Assert.Equal(1ul, Latch(hardwareManager, "YtfSweepEnable"));
                Assert.Equal(10ul, Latch(hardwareManager, "YtfDelayCompBandSelect"));
                Assert.Equal(18750ul, Latch(hardwareManager, "YtfScanUpSettleTime"));
                // MaximumSweepRate over the whole segment list returns Hz/s as text.
                Assert.Equal("1029968300000", HadsExample.Program.RunStep(hardwareManager, "Preselector.MaximumSweepRate(@ytf)"));
                // For band 1 at 5.2 GHz with preselection on, the limit is the 1000 GHz/s that the
                // last test also expects below 49 GHz.
                Assert.Equal("1000000000000", HadsExample.Program.RunStep(hardwareManager, "Preselector.GetMaximumSweepRate(1,false,false,5.2e9,true)"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void NarrowDualLoopSpansAreSteppedAtTheMidpointWithTheBfcAndWideFastSweepsBackUpTheStart()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // 500 kHz with a dual-loop LO: one fixed tune at the middle with the sweep state
                // machine off, and the BFC on (enabled by its cal file, user span within 600 kHz).
                SweepSegmentInfo narrow = Segment(5.0e9, 5.0005e9, MixFreqBandRouteSelectEnum.UWBand1, 1, LOMode.FilteredDualYTO, 0.01);
                // The user window equals the segment, so the user span of 500 kHz lies within the
                // 600 kHz that the comment above names for the BFC.
                Ytf ytf = Sweep(hardwareManager, 5.0e9, 5.0005e9, narrow);
                ytf.SetupSweep(narrow);
                Assert.True(((PreselectorSegment)narrow.PreselectorSegments[0]).SteppedSegment);
                Assert.Equal(0ul, Latch(hardwareManager, "YtfSweepEnable"));
                // The midpoint of 5.0 and 5.0005 GHz is 5.00025 GHz. Comparing against
                // ComputeFreqCount4Register keeps the check independent of the register scale.
                Assert.Equal((ulong)ytf.ComputeFreqCount4Register(5.00025e9), Latch(hardwareManager, "YtfFrequency"));
                Assert.Equal(1ul, Latch(hardwareManager, "YtfBfcEnable"));
                // A 1 MHz step tunes 1 MHz above the midpoint.
                ytf.RFPreselFreqStep = 1e6;
                // The setter reprograms the frequency latch directly, with no further SetupSweep.
                // The expected count is the midpoint's count plus the count for 1 MHz.
                Assert.Equal((ulong)(ytf.ComputeFreqCount4Register(5.00025e9) + ytf.ComputeFreqCount4Register(1e6)), Latch(hardwareManager, "YtfFrequency"));

                // 200 MHz in 1 ms is 200 MHz/ms, above the 100 MHz/ms where the presweep backup
                // starts: 0.001*5*200 + 0.5*5 + 0.05*200 + 1 = 14.5 MHz below the data start.
                SweepSegmentInfo wide = Segment(5.0e9, 5.2e9, MixFreqBandRouteSelectEnum.UWBand1, 1, LOMode.SingleLoop, 0.001);
                // A fresh Sweep on the same hardware previews and initializes the wide segment
                // alone.
                ytf = Sweep(hardwareManager, 5.0e9, 5.2e9, wide);
                ytf.SetupSweep(wide);
                PreselectorSegment swept = (PreselectorSegment)wide.PreselectorSegments[0];
                Assert.False(swept.SteppedSegment);
                Assert.Equal(5.0e9 - 14.5e6, swept.StartFreq, 3);
                Assert.Equal(1ul, Latch(hardwareManager, "YtfSweepEnable"));
                Assert.Equal((ulong)ytf.ComputeFreqCount4Register(5.0e9 - 14.5e6), Latch(hardwareManager, "YtfStartFreq"));
                // With a 200 MHz user span and a single-loop LO, the BFC latch reads 0.
                Assert.Equal(0ul, Latch(hardwareManager, "YtfBfcEnable"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void EveryMicrowaveBandIsPreselectedAndTheLowBandParksTheYtf()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SweepSegmentInfo band4 = Segment(20e9, 20.2e9, MixFreqBandRouteSelectEnum.UWBand4, 4, LOMode.SingleLoop, 0.01);
                SweepSegmentInfo band7 = Segment(52e9, 52.2e9, MixFreqBandRouteSelectEnum.UWBand7, 7, LOMode.SingleLoop, 0.01);
                SweepSegmentInfo low = Segment(1e9, 1.2e9, MixFreqBandRouteSelectEnum.RFBand0, 0, LOMode.SingleLoop, 0.01);
                // A single full sweep holds three segments, listed as band 4, band 7 and then the
                // low band, and each receives its own preselector segment.
                Ytf ytf = Sweep(hardwareManager, 1e9, 52.2e9, band4, band7, low);
                Assert.True(((PreselectorSegment)band4.PreselectorSegments[0]).PreselectorActive);
                Assert.True(((PreselectorSegment)band7.PreselectorSegments[0]).PreselectorActive);
                Assert.False(((PreselectorSegment)low.PreselectorSegments[0]).PreselectorActive);

                // The low band segment parks the YTF at its off frequency (2 GHz) with the sweep off.
                ytf.SetupSweep(band4);
                Assert.Equal(1ul, Latch(hardwareManager, "YtfSweepEnable"));
                ytf.SetupSweep(low);
                Assert.Equal(0ul, Latch(hardwareManager, "YtfSweepEnable"));
                Assert.Equal((ulong)ytf.ComputeFreqCount4Register(2e9), Latch(hardwareManager, "YtfBand0ParkFrequency"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void SwitchingBackToTheOriginalDelayCoefficientsRestoresARampThatTheAlignedTableChanged()
        {
            HardwareManager hardwareManager = TestHost.Start();
            BasicCalFile aligned = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("CobaltYtfAlignedDelayComp");
            try
            {
                // The sweep programs the band 2 ramp (22) from the original table; the aligned
                // table's 40 replaces it, and going back to the original table puts 22 back.
                TestHost.Run(hardwareManager, "Preselector.BandLock=-1", "Preselector.UserSpanInHz=4.2e9", "Preselector.PreviewFullSweep(@ytf)",
                             "Preselector.InitializeFullSweep(@ytf)", "Preselector.SetupSweep(@ytf[1])");
                // Entry 12 of the aligned table gets 40. Entry 2 then selects which table is used:
                // 1 picks the aligned table and 0 the original, as the ramp latch shows after each
                // write with no new SetupSweep.
                aligned.SetValue(12, 40, true);
                aligned.SetValue(2, 1, true);
                Assert.Equal(40ul, Latch(hardwareManager, "YtfDelayCompBand2Ramp"));
                aligned.SetValue(2, 0, true);
                Assert.Equal(22ul, Latch(hardwareManager, "YtfDelayCompBand2Ramp"));
            }
            finally
            {
                aligned.Refresh();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ASlowerBandRateAbove49GHzIsKeptRatherThanRaisedTo300GHzPerSecond()
        {
            HardwareManager hardwareManager = TestHost.Start();
            // The rate table is changed in memory only for this test and refreshed in finally. Row
            // 7 lowers band 6 below the 300 GHz/s that applies above 49 GHz.
            BasicCalFile rates = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("MaximumSweepRateMMWave");
            try
            {
                // Row 7 is band 6 in normal mode: 200 GHz/s stays 200 above 49 GHz.
                rates.SetValue(7, 200, true);
                Preselector ytf = (Preselector)hardwareManager.GetHardware("Preselector", null);
                Assert.Equal(200e9, ytf.GetMaximumSweepRate(6, false, false, 50e9, true));
            }
            finally
            {
                rates.Refresh();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheSweepRateLimitIsClampedAbove49GHzOutsideAccuracyModeAndAbsentWhenNotPreselected()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Preselector ytf = (Preselector)hardwareManager.GetHardware("Preselector", null);
                // Band 6 normal is 300 GHz/s, accuracy half of it; band 1 normal 1000 GHz/s.
                Assert.Equal(300e9, ytf.GetMaximumSweepRate(6, false, false, 50e9, true));
                // Accuracy mode halves the band 6 rate from 300 to 150 GHz/s.
                Assert.Equal(150e9, ytf.GetMaximumSweepRate(6, true, false, 50e9, true));
                Assert.Equal(300e9, ytf.GetMaximumSweepRate(1, false, false, 50e9, true));
                // Band 1 keeps 1000 GHz/s at 49 GHz but reads 300 GHz/s at 50 GHz, so the clamp
                // applies only above 49 GHz.
                Assert.Equal(1000e9, ytf.GetMaximumSweepRate(1, false, false, 49e9, true));
                // Band 7, and any request with preselection off, both return double.MaxValue
                // rather than a table rate.
                Assert.Equal(double.MaxValue, ytf.GetMaximumSweepRate(7, false, false, 50e9, true));
                Assert.Equal(double.MaxValue, ytf.GetMaximumSweepRate(1, false, false, 5e9, false));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
