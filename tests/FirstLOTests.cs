using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Tune the first LO for a sweep-segment list.</summary>
    public class FirstLOTests
    {
        private const double TwoTo48 = 281474976710656.0;

        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        /// <summary>The numeric fraction (frequency over reference) of a FracN register word.</summary>
        private static double NF(HardwareManager hardwareManager, string name)
        {
            return Latch(hardwareManager, name) / TwoTo48;
        }

        private static SweepSegmentInfo Segment(double start, double stop, int bandBreak, LOMode loMode)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.StartFreq = start;
            segment.StopFreq = stop;
            segment.SweepTime = 1e-3;
            segment.NBuckets = 401;
            segment.BandBreakIndex = bandBreak;
            segment.LOMode = loMode;
            return segment;
        }

        private static void Run(Synthesizer synthesizer, List<SweepSegmentInfo> segments)
        {
            synthesizer.PreviewFullSweep(segments);
            synthesizer.PostPreviewFullSweep(segments);
            synthesizer.InitializeFullSweep(segments);
            synthesizer.InitNewSweep(segments[0]);
        }

        private static LODataAcqSegment LOSegment(Synthesizer synthesizer, int index)
        {
            return synthesizer.LOSegments.GetPage(0)[index];
        }

        [Fact]
        public void ASegmentListOnTheYTOSynthesizerProgramsTheSegmentPageAndTheFracN()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Synthesizer yto = (Synthesizer)hardwareManager.GetHardware("Synthesizer", null);
                // The cal file's band 0 (to 10 MHz, kept only with LO nulling) is joined to the low band.
                Assert.Equal(2, yto.BandBreaks.Count);
                Assert.Equal(0.0, yto.BandBreaks[0].Start);
                Assert.Equal(3.6e9, yto.BandBreaks[0].Stop);

                List<SweepSegmentInfo> segments = new List<SweepSegmentInfo>
                {
                    Segment(1e9, 2e9, 0, LOMode.SingleSlow),
                    Segment(4e9, 6e9, 1, LOMode.SingleSlow)
                };
                Run(yto, segments);

                // Each data segment is followed by a transition to the next one (the last back to
                // the first); one page of four FracN sweeps of five Hop RAM slots each.
                Assert.Equal(1, yto.LOSegments.NumPages);
                Assert.Equal(4, yto.LOSegments.GetPage(0).Count);
                LODataAcqSegment low = LOSegment(yto, 0);
                LODataAcqSegment high = LOSegment(yto, 2);
                Assert.Equal(SegmentType.Transition, LOSegment(yto, 1).SegmentType);
                Assert.Equal(SegmentType.Transition, LOSegment(yto, 3).SegmentType);
                // Low band: the LO is above the RF by the IF and the 4.8 GHz second LO.
                Assert.Equal(0, low.LOHarmonic);
                Assert.Equal(1e9 + 322.5e6 + 4.8e9, low.DataAcqStart.LOFreq, 0);
                // Fundamental band: LO = RF - IF.
                Assert.Equal(1, high.LOHarmonic);
                Assert.Equal(4e9 - 322.5e6, high.DataAcqStart.LOFreq, 0);
                Assert.Equal(19ul, Latch(hardwareManager, "YTOPrestoHopStopLatch"));
                // The first segment is loaded into the FracN registers: half the LO over the
                // 50 MHz reference.
                Assert.Equal(low.Start.LOFreq / 2 / 50e6, NF(hardwareManager, "YTOPrestoStartFreqLatch"), 9);
                // The SLN rate (5e11 Hz/s) is halved until the 2 GHz fundamental sweep's
                // increment fits; the slowest segment limits the sweep.
                Assert.True(high.MaximumSweepRate < 5e11);
                Assert.Equal(high.MaximumSweepRate, yto.MaximumSweepRate(segments));
                Assert.Equal(5e11, low.MaximumSweepRate);

                // A dual-loop segment after a single-loop one switches the 4800 MHz reference on.
                Run(yto, new List<SweepSegmentInfo> { Segment(1e9, 2e9, 0, LOMode.SingleSlow), Segment(5e9, 5e9, 1, LOMode.DualWide) });
                Assert.Equal(1ul, Latch(hardwareManager, "Ref4800MHzToLOSwitch"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TuneLoadsEachFamilysFrequencyRegisters()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // YTO: LO 6.1225 GHz, the FracN at half the LO over 50 MHz.
                Synthesizer yto = (Synthesizer)hardwareManager.GetHardware("Synthesizer", null);
                yto.Tune(1e9);
                Assert.Equal(6.1225e9, LOSegment(yto, 0).Start.LOFreq, 0);
                Assert.Equal(61.225, NF(hardwareManager, "YTOPrestoStartFreqLatch"), 9);
                // Main loop pretune DAC: 122.45 (LO over 50 MHz) x 9050 / 64 - 9600.
                Assert.Equal(7715ul, Latch(hardwareManager, "YTOPretuneOffsetLatch"));

                // VCO (VCO harmonic 2): the FracN at the LO over 50 MHz.
                Synthesizer vco = (Synthesizer)hardwareManager.GetHardware("VCOSynthesizer_1B10", null);
                vco.Tune(1e9);
                Assert.Equal(122.45, NF(hardwareManager, "VCOPrestoStartFreqLatch"), 9);
                Assert.Equal(NF(hardwareManager, "VCOPrestoStartFreqLatch"), NF(hardwareManager, "VCOPrestoStopFreqLatch"));

                // DDS: the 48-bit start word in three 16-bit registers, over the 7.2 GHz reference.
                Synthesizer dds = (Synthesizer)hardwareManager.GetHardware("DDSSynthesizer_1D10", null);
                dds.Tune(1e9);
                DDSSynthLOFreqInfo ddsStart = (DDSSynthLOFreqInfo)LOSegment(dds, 0).Start;
                ulong word = (Latch(hardwareManager, "DDSSegStartFreqHigh") << 32) | (Latch(hardwareManager, "DDSSegStartFreqMid") << 16)
                    | Latch(hardwareManager, "DDSSegStartFreqLow");
                Assert.Equal((double)ddsStart.DDSFreq, word / TwoTo48 * 7.2e9, 0);

                // Double VCO: LO above the RF by its 822.5 MHz IF and the 4 GHz second LO; the FracN
                // at half the LO over 100 MHz.
                Synthesizer doubleVco = (Synthesizer)hardwareManager.GetHardware("DoubleVCOSynthesizer_1C10", null);
                doubleVco.Tune(1e9);
                Assert.Equal(5.8225e9, LOSegment(doubleVco, 0).Start.LOFreq, 0);
                Assert.Equal(29.1125, NF(hardwareManager, "DVCOPrestoStartFreqLatch"), 9);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void EachFamilyTakesItsLoopSettingsFromTheLOMode()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // YTO: a dual-loop mode divides the comb by 3 and switches the 4.8 GHz reference on.
                Synthesizer yto = (Synthesizer)hardwareManager.GetHardware("Synthesizer", null);
                yto.Tune(5e9, LOMode.DualWide);
                Assert.Equal(100e6 / 3, LOSegment(yto, 0).RefFreq, 0);
                Assert.Equal(5e9, LOSegment(yto, 0).MaximumSweepRate);
                Assert.Equal(1ul, Latch(hardwareManager, "Ref4800MHzToLOSwitch"));
                yto.Tune(5e9, LOMode.SingleWide);
                Assert.Equal(50e6, LOSegment(yto, 0).RefFreq, 0);
                Assert.Equal(0ul, Latch(hardwareManager, "Ref4800MHzToLOSwitch"));

                // Double VCO: Tune runs in the wide loop (20 us cycle slip, SLW); the low phase
                // noise mode in the narrow loop (100 us, SLN) at the SLN sweep rate.
                Synthesizer doubleVco = (Synthesizer)hardwareManager.GetHardware("DoubleVCOSynthesizer_1C10", null);
                doubleVco.Tune(1e9);
                Assert.Equal(200ul, Latch(hardwareManager, "DVCOCycleSlipTimerCountLatch"));
                Assert.Equal(1ul, Latch(hardwareManager, "DVCOLoSLW_SLN_LoopBWSelectLatch"));
                doubleVco.Tune(1e9, LOMode.LowPhaseNoise_200MHz);
                Assert.Equal(1000ul, Latch(hardwareManager, "DVCOCycleSlipTimerCountLatch"));
                Assert.Equal(6ul, Latch(hardwareManager, "DVCOLoSLW_SLN_LoopBWSelectLatch"));
                Assert.Equal(5e11, LOSegment(doubleVco, 0).MaximumSweepRate);

                // DDS: a PLL segment sweeps the DDS in the wideband PLL mode at its rate.
                Synthesizer dds = (Synthesizer)hardwareManager.GetHardware("DDSSynthesizer_1D10", null);
                List<SweepSegmentInfo> segments = new List<SweepSegmentInfo> { Segment(1e9, 2e9, 0, LOMode.PLL) };
                dds.PreviewFullSweep(segments);
                Assert.Equal(LOMode.WBPLLSweptDDS, ((LODataAcqSegment)segments[0].LOSegments[0]).LOMode);
                Assert.Equal(2e12, dds.MaximumSweepRate(segments));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithoutThePhaseNoiseOptionsTheYTOKeepsLevel3()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Synthesizer yto = (Synthesizer)hardwareManager.GetHardware("Synthesizer", null);
                BasicCalFile fmCoil = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOFMCoilAdjust");
                Assert.Equal("YTO_EP3", yto.LOCapabilityContainer[0]);
                Assert.Equal(3ul, Latch(hardwareManager, "YTOControlNoiseEnableLatch"));
                // The EP1 (0) and EP2 (1) codes of the FM coil row are refused.
                foreach (double code in new[] { 0.0, 1.0 })
                {
                    fmCoil.SetValue(1, code, true);
                    Assert.Equal("YTO_EP3", yto.LOCapabilityContainer[0]);
                    Assert.Equal(3ul, Latch(hardwareManager, "YTOControlNoiseEnableLatch"));
                }
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AFrequencyOrBandOutsideTheTablesIsRefused()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Synthesizer yto = (Synthesizer)hardwareManager.GetHardware("Synthesizer", null);
                Assert.Throws<Exception>(() => yto.Tune(9e9));
                Exception noFactors = Assert.Throws<Exception>(() => yto.PreviewFullSweep(
                    new List<SweepSegmentInfo> { Segment(1e9, 2e9, 2, LOMode.SingleSlow) }));
                Assert.Contains("no synthesizer factors for band break 2", noFactors.Message);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ARemappedSegmentStopsOnTheBandThatKeepsItsOriginalRoute()
        {
            // The segment (3-8 GHz, route UWBand1) sits in the normal band 0 to 10 GHz. In the
            // alternate table band 0 holds only its start (route RFBand0), while bands 1 and 2
            // both hold it; band 1 gives back the original route UWBand1.
            BandTableMapper mapper = new BandTableMapper();
            Synthesizer.InternalTableContainer factors = new Synthesizer.InternalTableContainer();
            for (int index = 0; index < 3; index++)
            {
                factors.Add(index, new Synthesizer.InternalTable { Index = index, RFBand = index });
            }
            mapper.AddBand(HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.Normal,
                new Dictionary<int, BandBreakInfo> { { 0, new BandBreakInfo { Start = 0, Stop = 10e9 } } }, factors);
            mapper.AddBand(HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState.MixAlternate,
                new Dictionary<int, BandBreakInfo>
                {
                    { 0, new BandBreakInfo { Start = 0, Stop = 5e9 } },
                    { 1, new BandBreakInfo { Start = 2e9, Stop = 12e9 } },
                    { 2, new BandBreakInfo { Start = 3e9, Stop = 20e9 } },
                }, factors);
            SweepSegmentInfo segment = Segment(3e9, 8e9, 0, LOMode.SingleSlow);
            segment.MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand1;
            HADS.SigAcq.SoftwarePreselectionConfig config = new HADS.SigAcq.SoftwarePreselectionConfig();
            config.ImageShiftType = Keysight.Physics.ImageShiftFrequency.Lower;
            mapper.RemapSegment(segment, config, 0);
            Assert.Equal(1, segment.BandBreakIndex);
            Assert.Equal(MixFreqBandRouteSelectEnum.UWBand1, segment.MixFreqBandRoute);
        }

        /// <summary>Reads the loop gain the synthesizer picks for an LO segment.</summary>
        private class LoopGainProbe : DoubleVCOSynthesizerRev3
        {
            public int Gain(LODataAcqSegment loSegment)
            {
                return LoopGain(loSegment);
            }
        }

        [Fact]
        public void TheLowestVCORangeTakesItsLoopGainInATrackingLOMode()
        {
            // 2.0 GHz at the VCO (IF 0, harmonic 1) is in the lowest range, below 2.1 GHz.
            DoubleVCOSynthLODataAcqSegment loSegment = new DoubleVCOSynthLODataAcqSegment(401, 0, 1, 1, LOMode.Norm, false);
            loSegment.DataAcqStart.Freq = 2.0e9;
            loSegment.DataAcqStop.Freq = 2.0e9;
            Assert.Equal(6, new LoopGainProbe().Gain(loSegment));
            loSegment.LOMode = LOMode.NormalNonTracking;
            Assert.Equal(7, new LoopGainProbe().Gain(loSegment));
        }

        [Fact]
        public void ASlowNarrowTGSweepOnTheVCOSynthesizerSteps()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // 10 Hz in 100 s: the FracN increment quantizes to zero, so the LO steps.
                Synthesizer vco = (Synthesizer)hardwareManager.GetHardware("VCOSynthesizer_1B10", null);
                vco.TGState = true;
                SweepSegmentInfo segment = Segment(1e9, 1e9 + 10, 0, LOMode.SingleSlow);
                segment.SweepTime = 100;
                vco.PreviewFullSweep(new List<SweepSegmentInfo> { segment });
                Assert.Equal(LOSweepMode.Stepped, ((LODataAcqSegment)segment.LOSegments[0]).SweepMode);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
