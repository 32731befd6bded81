using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.ExternalMixing;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>External mixing (the external mixer LO and its corrections).</summary>
    public class ExternalMixingTests
    {
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        /// <summary>A sweep segment on an external mixer band with one LO segment from startLo to stopLo
        /// (LO frequencies) at an RF sweep rate of 1.2 GHz/s on the given harmonic.</summary>
        private static SweepSegmentInfo Segment(MixFreqBandRouteSelectEnum band, double startLo, double stopLo, int harmonic)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.MixFreqBandRoute = band;
            segment.StartFreq = startLo * harmonic;
            segment.StopFreq = stopLo * harmonic;
            YTOSynthLODataAcqSegment lo = new YTOSynthLODataAcqSegment(100, 322.5e6, harmonic, LOMode.Stepped);
            lo.Start.LOFreq = startLo;
            lo.Stop.LOFreq = stopLo;
            lo.SweepRate = 1.2e9;
            segment.LOSegments.Add(lo);
            return segment;
        }

        [Fact]
        public void ASegmentListProgramsTheLOSweepAndLoadsTheTemperatureCorrectedHopRam()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ExternalMixLo lo = (ExternalMixLo)hardwareManager.GetHardware("ExternalMixLo", null);
                List<SweepSegmentInfo> segments = new List<SweepSegmentInfo>
                {
                    Segment(MixFreqBandRouteSelectEnum.ExMxBandX1, 4.0e9, 4.1e9, 6),
                    Segment(MixFreqBandRouteSelectEnum.ExMxBandX2, 4.0e9, 4.1e9, 8),
                    Segment(MixFreqBandRouteSelectEnum.UWBand2, 4.0e9, 4.1e9, 1),
                };

                // 1x path: 25 MHz steps of 1/4096 from 3.5 GHz; the LO sweeps at 1.2 GHz/s / 6.
                lo.SetupSweep(segments[0]);
                Assert.Equal(1ul, Latch(hardwareManager, "ExtLOSweepEnable"));
                Assert.Equal(20ul * 4096, Latch(hardwareManager, "ExtLOStartFreq"));
                Assert.Equal(24ul * 4096, Latch(hardwareManager, "ExtLOStopFreq"));
                // The next segment (the same one again) starts at 4.0 GHz.
                Assert.Equal(20ul * 4096, Latch(hardwareManager, "ExtLONextStartFreq"));
                Assert.Equal(109951ul, Latch(hardwareManager, "ExtLOSweepRate"));
                Assert.Equal(1ul, Latch(hardwareManager, "ExtLOResetSweepStrobe"));
                Assert.Equal(4.0e9, lo.StartFreq);
                // The hop RAM was loaded: 1x table at 0-255 (x1.05 for 30 deg C against 25 at cal),
                // then the 2x table at 256-511 (x1.1); the last entry is 3540 * 1.1.
                Assert.Equal(511ul, Latch(hardwareManager, "ExtLORamAddress"));
                Assert.Equal(3894ul, Latch(hardwareManager, "ExtLORamWrite"));
                Assert.False(lo.ExtLoHopRamDirty);

                // 2x path: the doubled LO from 7.75 GHz, tagged with bit 20; the rate is doubled too.
                hardwareManager.GetLatch("ExtLORamAddress").Set(0u);
                lo.SetupSweep(segments[1]);
                Assert.Equal(0x100000ul + 10 * 4096, Latch(hardwareManager, "ExtLOStartFreq"));
                Assert.Equal(0x100000ul + 18 * 4096, Latch(hardwareManager, "ExtLOStopFreq"));
                Assert.Equal(164927ul, Latch(hardwareManager, "ExtLOSweepRate"));
                Assert.Equal(8.0e9, lo.StartFreq);
                // Same table, same temperature: the hop RAM is not reloaded.
                Assert.Equal(0ul, Latch(hardwareManager, "ExtLORamAddress"));

                // An internal band turns the LO sweep off and holds the LO2 power DAC.
                hardwareManager.GetLatch("LO2SweptPowerControlDac").Set((ushort)1234);
                lo.SetupSweep(segments[2]);
                Assert.Equal(0ul, Latch(hardwareManager, "ExtLOSweepEnable"));
                Assert.Equal(1234ul, Latch(hardwareManager, "LO2SweptPowerControlDac"));
                // On an internal band the LO frequencies cannot be set; the start says why.
                Assert.Equal("PathRouting: invalid at this time",
                    Assert.Throws<System.Exception>(() => TestHost.Run(hardwareManager, "ExternalMixLo.StartFreq=5e9")).Message);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ATemperatureChangeReloadsTheHopRamAndCalModeLeavesTheSweepOff()
        {
            HardwareManager hardwareManager = TestHost.Start();
            BasicCalFile temperature = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("SystemTemperature");
            try
            {
                ExternalMixLo lo = (ExternalMixLo)hardwareManager.GetHardware("ExternalMixLo", null);
                SweepSegmentInfo x1 = Segment(MixFreqBandRouteSelectEnum.ExMxBandX1, 4.0e9, 4.1e9, 6);
                lo.SetupSweep(x1);

                // 35 deg C: the 2x table is 1.2 times its cal values, clipped at the DAC's 4095.
                temperature.SetValue(1, 35.0, true);
                hardwareManager.GetLatch("ExtLORamAddress").Set(0u);
                lo.SetupSweep(x1);
                Assert.Equal(511ul, Latch(hardwareManager, "ExtLORamAddress"));
                Assert.Equal(4095ul, Latch(hardwareManager, "ExtLORamWrite"));

                // In cal mode the LO power is set through the DAC: no sweep, no frequency writes.
                lo.ExtMixLoState = ExternalMixLo.ExtMixLoStateEnum.ExtMixLoCal;
                hardwareManager.GetLatch("ExtLOStartFreq").Set(0u);
                lo.SetupSweep(x1);
                Assert.Equal(0ul, Latch(hardwareManager, "ExtLOSweepEnable"));
                Assert.Equal(0ul, Latch(hardwareManager, "ExtLOStartFreq"));
            }
            finally
            {
                temperature.SetValue(1, 30.0, true);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheIFCorrectionIsInterpolatedHeldAtTheEndsMirroredWhenReversedAndAddsTheCableLoss()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ExternalMixCompensator compensator = (ExternalMixCompensator)hardwareManager.GetHardware("ExternalMixCompensator", null);
                // The wideband IF route is the 255 MHz one: its centre (750 MHz) is a cal point.
                Assert.Equal(2.0, compensator.GetCenterRFFlatnessCorrection(IFTypes.DIF_160_Wide, 60e9, false));
                // The narrow IF centre 322.5 MHz, plus the cable loss.
                compensator.CableIFLossFp = 1.5;
                Assert.True(compensator.Expired);
                Assert.Equal(2.5, compensator.GetCenterRFFlatnessCorrection(IFTypes.DIF_25_Narrow, 60e9, false));
                compensator.CableIFLossFp = 0;

                // A sweep point 50 MHz above the LO harmonic: 800 MHz IF, halfway from 2.0 to 1.6 dB.
                compensator.LOFreq = 10e9;
                compensator.Harmonic = 6;
                AIFSignalRouteConfig.DualIFConfiguration single = AIFSignalRouteConfig.DualIFConfiguration.Single;
                Assert.Equal(1.8, compensator.GetRFFlatnessCorrection(IFTypes.DIF_160_Wide, 1, 60.05e9, false, single, 0), 10);
                // Beyond the last cal point the end correction is held.
                Assert.Equal(1.6, compensator.GetRFFlatnessCorrection(IFTypes.DIF_160_Wide, 1, 60.2e9, false, single, 0), 10);
                // Reversed, the point mirrors about the centre: 700 MHz, halfway from 2.5 to 2.0 dB.
                compensator.ReverseCorrection = true;
                Assert.Equal(2.25, compensator.GetRFFlatnessCorrection(IFTypes.DIF_160_Wide, 1, 60.05e9, false, single, 0), 10);
                // Dual IF takes the dual 255 MHz table (centre 877.1 MHz, a cal point).
                Assert.Equal(2.9, compensator.GetRFFlatnessCorrection(IFTypes.DIF_160_Wide, 1, 60e9, false,
                    AIFSignalRouteConfig.DualIFConfiguration.Dual, 0), 10);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithoutAUsbMixerTheLevelSearchEndsAtTheLowestDacAndNoSecondLOFrequencyIsReported()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ExternalMixLo lo = (ExternalMixLo)hardwareManager.GetHardware("ExternalMixLo", null);
                lo.LODacReadSettlingTimeSec = 0.004;
                hardwareManager.GetLatch("ExtLOSweepEnable").Set((byte)1);
                // The detector reads nothing (0 V), below any target: the binary search walks down.
                Assert.Equal(0, lo.ExtMixLoLevelAlign(0.5));
                Assert.Equal(0ul, Latch(hardwareManager, "ExtLOSweepEnable"));
                Assert.Equal(0ul, Latch(hardwareManager, "LO2SweptPowerControlDac"));
                Assert.Equal(-1.0, lo.SecondLoFrequency);
                Assert.False(lo.InvertSweepDirection(new MixerSetup()));
                Assert.True(ExternalMixLo.IsExtMixBand(MixFreqBandRouteSelectEnum.ExMxBandX2C));
                Assert.False(ExternalMixLo.IsExtMixBand(MixFreqBandRouteSelectEnum.UWBand2));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        private static MixerSetup Bands(params double[] minMax)
        {
            MixerSetup setup = new MixerSetup();
            setup.MixerID = MixerSelection.UserDefined;
            setup.NumBands = minMax.Length / 2;
            for (int band = 0; band < setup.NumBands; band++)
            {
                setup.Harmonic[band] = 6 + 2 * band;
                setup.MinFreq[band] = minMax[2 * band];
                setup.MaxFreq[band] = minMax[2 * band + 1];
            }
            return setup;
        }

        [Fact]
        public void AMixerModelsBandTableGivesTheSetupItsBandsAndRangeOncePerIF()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Synthesizer synthesizer = (Synthesizer)hardwareManager.GetHardware("Synthesizer", null);
                Assert.True(synthesizer.ExternalMixingSupported);

                // Mixer model 0 has a band table (ExternalMixerDefaultedTableNames): harmonic 6 for
                // 26.5-40 GHz, harmonic 8 for 40-60 GHz; the cutoffs clip the range.
                MixerSetup setup = new MixerSetup();
                setup.MixerID = (MixerSelection)0;
                MixerSetup configured = synthesizer.ConfigureMixerSetup(322.5e6, setup);
                Assert.Equal(2, configured.NumBands);
                Assert.Equal(new[] { 6, 8 }, new[] { configured.Harmonic[0], configured.Harmonic[1] });
                Assert.Equal(new[] { 26.5e9, 40e9, 40e9, 60e9 },
                    new[] { configured.MinFreq[0], configured.MaxFreq[0], configured.MinFreq[1], configured.MaxFreq[1] });
                Assert.Equal(26.5e9, configured.ClipMinFreq);
                Assert.Equal(60e9, configured.ClipMaxFreq);
                Assert.NotEqual(System.Guid.Empty, configured.LOBandID);

                // The tables of that IF are kept: the same setup comes back. Another IF rebuilds them.
                Assert.Same(configured, synthesizer.ConfigureMixerSetup(322.5e6, configured));
                System.Guid tables = configured.LOBandID;
                Assert.NotEqual(tables, synthesizer.ConfigureMixerSetup(750e6, configured).LOBandID);

                // A user-defined 4th harmonic mixer spans what the LO reaches: 3.75 to 8.7225 GHz.
                MixerSetup user = new MixerSetup();
                user.MixerID = MixerSelection.UserDefined;
                user.NumBands = 1;
                user.Harmonic[0] = 4;
                MixerSetup userConfigured = synthesizer.ConfigureMixerSetup(322.5e6, user);
                Assert.Equal(15.3225e9, userConfigured.MinFreq[0], 3);
                Assert.Equal(34.5675e9, userConfigured.MaxFreq[0], 3);

                // A model without a table and without bands cannot be set up.
                MixerSetup unknown = new MixerSetup();
                unknown.MixerID = (MixerSelection)6;
                Assert.Equal("Unsupportable MixerSetup MixerID",
                    Assert.Throws<System.Exception>(() => synthesizer.ConfigureMixerSetup(322.5e6, unknown)).Message);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheMixerParametersTakeOnlyContiguousRisingBandsAndKeepThePreviousSetupOtherwise()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Synthesizer synthesizer = (Synthesizer)hardwareManager.GetHardware("Synthesizer", null);
                MixerSetup valid = Bands(26.5e9, 40e9, 40e9, 60e9);
                synthesizer.SetMixerParameters(SignalInput.ExternalMixer, valid, false);
                Assert.Same(valid, synthesizer.ExternalMixerSetup);
                Assert.True(synthesizer.ExternalMixingEnabled);

                (MixerSetup setup, string warning)[] invalid =
                {
                    (Bands(75e9, 75e9), "Min Frequency >= Max Frequency"),
                    (Bands(26.5e9, 40e9, 41e9, 60e9), "Frequency Bands Not Contiguous"),
                    (Bands(26.5e9, 40e9, 26.5e9, 60e9), "Invalid Min Frequency"),
                    (Bands(26.5e9, 40e9, 30e9, 40e9), "Invalid Max Frequency"),
                    (Bands(26.5e9, 40e9, 20e9, 30e9), "Invalid Min & Max Frequencies"),
                };
                foreach (var (setup, warning) in invalid)
                {
                    Assert.Equal(warning, Assert.Throws<System.Exception>(
                        () => synthesizer.SetMixerParameters(SignalInput.ExternalMixer, setup, false)).Message);
                    Assert.Same(valid, synthesizer.ExternalMixerSetup);
                }
                // No mixer, or a user mixer without bands, is refused before anything changes.
                Assert.Equal("Unsupportable MixerSetup Parameter", Assert.Throws<System.Exception>(
                    () => synthesizer.SetMixerParameters(SignalInput.ExternalMixer, Bands(), false)).Message);
                Assert.Equal("Unsupportable MixerSetup Parameter", Assert.Throws<System.Exception>(
                    () => synthesizer.SetMixerParameters(SignalInput.ExternalMixer, new MixerSetup(), false)).Message);

                // Another input leaves external mixing and drops the setup.
                synthesizer.SetMixerParameters(SignalInput.RfIn, null, false);
                Assert.Null(synthesizer.ExternalMixerSetup);
                Assert.False(synthesizer.ExternalMixingEnabled);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
