using System.Collections.Generic;
using Agilent.Physics;
using HADS;
using HADS.TrackingGeneratorEnums;
using Xunit;

namespace HadsTests
{
    /// <summary>Run the tracking generator.</summary>
    public class TrackingGeneratorTests
    {
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        private static ulong[] Elements(string name, int count)
        {
            ulong[] values = new ulong[count];
            HwMgr.HardwareManager.Instance.GetLatch(name).Get(count, values, 0);
            return values;
        }

        /// <summary>The TG's user range and its flat -10 dBm, as steps of the start.</summary>
        private static readonly string[] s_Level = { "TrackingGenerator.InternalTGState=True",
            "TrackingGenerator.UserStartCenterFreq=100e6", "TrackingGenerator.UserStopCenterFreq=1.2e9",
            "TrackingGenerator.UserStartCenterAmpl=-10", "TrackingGenerator.UserStopCenterAmpl=-10" };

        [Fact]
        public void ASweepIsCutAtTheCalPointsAndLoadedIntoTheSegmentTable()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The double VCO synthesizer makes the LO segments of the sweep "tg" (100.5-739.5
                // MHz and 740.5 MHz-1.1995 GHz: bucket centres at 10 GHz/s) and the TG follows them.
                TestHost.Run(hardwareManager, "DoubleVCOSynthesizer_1C10.TGState=True", "DoubleVCOSynthesizer_1C10.PreviewFullSweep(@tg)");
                TestHost.Run(hardwareManager, s_Level);
                Assert.Equal(new[] { "done", "done" }, TestHost.Run(hardwareManager, "TrackingGenerator.PreviewFullSweep(@tg)", "TrackingGenerator.InitializeFullSweep(@tg)"));

                // The 1 GHz cal point cuts the second segment in two. At 100.5 MHz the limits
                // interpolate to DAC 30099 (upper, -5 dBm) and 20099 (lower, -15 dBm): -10 dBm is
                // half way, 25099; at 740.5 MHz 25740 and at 1 GHz 26000. 50 MHz clocks.
                Assert.Equal(new ulong[] { 25099, 25740, 26000, 0 }, Elements("TGALCStart", 4));
                Assert.Equal(new ulong[] { 3195000, 1297500, 997500 }, Elements("TGClockTotal", 3));
                Assert.Equal(new ulong[] { 3993, 3243, 2493 }, Elements("TGClockNumber", 3));
                // The last piece of a segment carries its count of pieces and the segment's clocks.
                Assert.Equal(new ulong[] { 1, 0, 2 }, Elements("TGSegmentCounter", 3));
                Assert.Equal(new ulong[] { 3195000, 0, 2295000 }, Elements("TGSegmentClockTotal", 3));

                // The first piece set the output: RFBand0 (first LO mux 2, band switch closed), the
                // cal data's 10 dB on the direct path and the ALC DAC at its start.
                Assert.Equal(2ul, Latch(hardwareManager, "TGFirstLOBandSwitch"));
                Assert.Equal(1ul, Latch(hardwareManager, "TGBandSwitch"));
                Assert.Equal((ulong)OutputChannelEnum.DirectChannel, Latch(hardwareManager, "TGOutputSwitch"));
                Assert.Equal(0x48ul, Latch(hardwareManager, "TGATTControlAll"));
                Assert.Equal(25099ul, Latch(hardwareManager, "TGALCLevel"));
                Assert.Equal(1ul, Latch(hardwareManager, "TGSweepEnable"));
                Assert.Equal(0ul, Latch(hardwareManager, "TGPower"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void APieceTooShortForTheControllerIsJoinedToItsNeighbour()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // One segment of LO band 1 whose last bucket centre is 5 kHz above the 1 GHz cal
                // point (741.005 MHz-1.000005 GHz at 10 GHz/s): the piece above lasts 25 clocks.
                Synthesizer synthesizer = (Synthesizer)hardwareManager.GetHardware("DoubleVCOSynthesizer_1C10", null);
                synthesizer.TGState = true;
                SweepSegmentInfo segment = new SweepSegmentInfo { StartFreq = 740.505e6, StopFreq = 1.000505e9, NBuckets = 261,
                    SweepTime = 0.026, BandBreakIndex = 1, LOMode = LOMode.Fast, InternalTGState = true, InternalTGRFOn = true };
                List<SweepSegmentInfo> segments = new List<SweepSegmentInfo> { segment };
                synthesizer.PreviewFullSweep(segments);
                TestHost.Run(hardwareManager, s_Level);
                TrackingGeneratorLite tg = (TrackingGeneratorLite)hardwareManager.GetHardware("TrackingGenerator", null);
                tg.PreviewFullSweep(segments);
                tg.InitializeFullSweep(segments);

                // The last piece takes over the first: its start level, its clocks and one piece
                // less in the group; the first is left without clocks.
                Assert.Equal(new ulong[] { 0, 1295000 }, Elements("TGClockTotal", 2));
                Assert.Equal(25740ul, Elements("TGALCStart", 2)[1]);
                Assert.Equal(1ul, Elements("TGSegmentCounter", 2)[1]);

                // A fixed 500 kHz point, below the cal table's first point (1 MHz): -10 dBm lies
                // half way between that point's limits (30000 and 20000).
                segments = new List<SweepSegmentInfo> { new SweepSegmentInfo { StartFreq = 0.5e6, StopFreq = 0.5e6,
                    NBuckets = 11, SweepTime = 0.001, BandBreakIndex = 0, LOMode = LOMode.Fast, InternalTGState = true, InternalTGRFOn = true } };
                synthesizer.PreviewFullSweep(segments);
                tg.PreviewFullSweep(segments);
                tg.InitializeFullSweep(segments);
                Assert.Equal(25000ul, Latch(hardwareManager, "TGALCLevel"));
                Assert.Equal(2ul, Latch(hardwareManager, "TGFirstLOBandSwitch"));

                // RF off takes the PLL off its band: the band muxes go to 0.
                tg.InternalTGRFOn = false;
                Assert.Equal(0ul, Latch(hardwareManager, "TGFirstLOBandSwitch"));
                Assert.Equal(0ul, Latch(hardwareManager, "TGPreselectSwitch"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void LimitTablesOfDifferentLengthFailTheSweepSetUpInsteadOfLeavingTheSegmentTableUnloaded()
        {
            HardwareManager hardwareManager = TestHost.Start();
            Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile lower = (Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile)
                Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("TGCalDataOfRFBand0AttBand2LowerLimit");
            try
            {
                // The lower limit counts two points, the upper three.
                lower.SetValue(0, 2, true);
                TestHost.Run(hardwareManager, "DoubleVCOSynthesizer_1C10.TGState=True", "DoubleVCOSynthesizer_1C10.PreviewFullSweep(@tg)");
                TestHost.Run(hardwareManager, s_Level);
                TestHost.Run(hardwareManager, "TrackingGenerator.PreviewFullSweep(@tg)");
                System.Exception error = Assert.ThrowsAny<System.Exception>(() => TestHost.Run(hardwareManager, "TrackingGenerator.InitializeFullSweep(@tg)"));
                Assert.Contains("different length", error.Message);
            }
            finally
            {
                lower.SetValue(0, 3, true);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AttenuationBridgeAndRFOffRouteTheOutput()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                TrackingGeneratorLiteRev0 tg = (TrackingGeneratorLiteRev0)hardwareManager.GetHardware("TrackingGenerator", null);
                tg.InternalTGState = true;
                tg.FrequencyBand = FrequencyBandEnum.UWBand3;
                tg.InternalTGRFOn = true;
                Assert.Equal(3ul, Latch(hardwareManager, "TGPreselectSwitch"));
                Assert.Equal(1ul, Latch(hardwareManager, "TGSecondLOBandSwitch"));

                // Above 50 dB the attenuation is held at 50: the 25 dB path and 25 dB of steps.
                tg.AttenuatorValue = 60;
                Assert.Equal(50, tg.AttenuatorValue);
                Assert.Equal((ulong)OutputChannelEnum.Att25dBChannel, Latch(hardwareManager, "TGOutputSwitch"));
                Assert.Equal(0x98ul, Latch(hardwareManager, "TGATTControlAll"));

                tg.Bridge = BridgeChannelEnum.ReflectedToRFBoard;
                Assert.Equal((ulong)OutputChannelEnum.BridgeChannel, Latch(hardwareManager, "TGOutputSwitch"));
                Assert.Equal(1ul, Latch(hardwareManager, "TGBridgeRSwitch"));
                tg.Bridge = BridgeChannelEnum.InvalidChannel;
                Assert.Equal((ulong)OutputChannelEnum.Att25dBChannel, Latch(hardwareManager, "TGOutputSwitch"));

                // RF off opens the ALC loop's power latch, sets 31 dB and takes the PLL off its band.
                tg.InternalTGRFOn = false;
                Assert.Equal(1ul, Latch(hardwareManager, "TGPower"));
                Assert.Equal(31u, ((TrackingGeneratorAmplitude)hardwareManager.GetHardware("TrackingGeneratorAmplitude", null)).AttValue);
                Assert.Equal(FrequencyBandEnum.InvalidBand, ((TrackingGeneratorFrequency)hardwareManager.GetHardware("TrackingGeneratorFrequency", null)).FrequencyBand);
                Assert.Equal(1ul, Latch(hardwareManager, "TGDACConfigFlag"));
                // With RF off a new attenuation is only kept.
                tg.AttenuatorValue = 10;
                Assert.Equal(0x98ul, Latch(hardwareManager, "TGATTControlAll"));

                // The diagnostics: temperature sensor, second LO and ALC level.
                Assert.Equal(35.0, tg.CheckTemperature);
                Assert.Equal(1500.0, tg.CheckNPINeed2LOLevel);
                Assert.Equal(1700.0, tg.CheckNPINeedALCLevel);
                Assert.Equal(new double[] { -40, -25, -10, 0 }, tg.CalculateAttenuatorCapability());
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
