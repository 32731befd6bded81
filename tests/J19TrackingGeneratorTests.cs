using System.Collections.Generic;
using HADS;
using HADS.TrackingGeneratorEnums;
using Xunit;

namespace HadsTests
{
    /// <summary>J19: run the tracking generator.</summary>
    public class J19TrackingGeneratorTests
    {
        /// <summary>The sweep's input: an LO data segment of the swept range (the TG follows its TG
        /// start, stop and sweep time); applying it to the LO is not part of this job.</summary>
        private class SweptLOSegment : LODataAcqSegment
        {
            public SweptLOSegment(double tgStart, double tgStop, double sweepTime, int buckets)
                : base(buckets, 322.5e6, 1, 1, default(Agilent.Physics.LOMode))
            {
                TGStart = tgStart;
                TGStop = tgStop;
                m_TGSweepTime = sweepTime;
                RFBand = 0;
            }

            public override double RefFreq { get { return 0; } }

            public override void Apply()
            {
            }
        }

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

        /// <summary>Previews and starts a sweep of one segment at a flat -10 dBm.</summary>
        private static void Sweep(TrackingGeneratorLite tg, double start, double stop)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.InternalTGState = true;
            segment.InternalTGRFOn = true;
            segment.SweepTime = 0.1;
            segment.LOSegments.Add(new SweptLOSegment(start, stop, 0.1, 1000));
            tg.UserStartCenterFreq = start;
            tg.UserStopCenterFreq = stop;
            tg.UserStartCenterAmpl = -10;
            tg.UserStopCenterAmpl = -10;
            List<SweepSegmentInfo> segments = new List<SweepSegmentInfo> { segment };
            tg.PreviewFullSweep(segments);
            tg.InitializeFullSweep(segments);
        }

        [Fact]
        public void ASweepIsCutAtTheCalPointsAndLoadedIntoTheSegmentTable()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                TrackingGeneratorLiteRev0 tg = (TrackingGeneratorLiteRev0)hardwareManager.GetHardware("TrackingGenerator", null);
                tg.InternalTGState = true;
                Sweep(tg, 100e6, 2e9);

                // The 1 GHz cal point cuts the sweep in two. At 100 MHz the limits interpolate to
                // DAC 30099 (upper, -5 dBm) and 20099 (lower, -15 dBm): -10 dBm is half way, 25099;
                // at 1 GHz 26000 and at 2 GHz 27000. The steps carry 12 fraction bits per clock and
                // bit 24 for a rising ramp.
                Assert.Equal(new ulong[] { 25099, 26000, 0 }, Elements("TGALCStart", 3));
                Assert.Equal(new ulong[] { (901 << 12) / 2960 | 1 << 24, (1000 << 12) / 3289 | 1 << 24 }, Elements("TGALCStep", 2));
                Assert.Equal(new ulong[] { 2960, 3289 }, Elements("TGClockNumber", 2));
                Assert.Equal(new ulong[] { 800, 800 }, Elements("TGClockStep", 2));
                ulong[] clocks = Elements("TGClockTotal", 2);
                Assert.InRange(clocks[0] + clocks[1], 4999998ul, 5000000ul);
                // The last piece carries the count of pieces and the clocks of the whole segment.
                Assert.Equal(new ulong[] { 0, 2 }, Elements("TGSegmentCounter", 2));
                Assert.Equal(new ulong[] { 0, 5000000 }, Elements("TGSegmentClockTotal", 2));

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
                TrackingGeneratorLiteRev0 tg = (TrackingGeneratorLiteRev0)hardwareManager.GetHardware("TrackingGenerator", null);
                tg.InternalTGState = true;
                // The piece above the 1 GHz cal point lasts less than a clock.
                Sweep(tg, 100e6, 1.0000001e9);

                // The last piece takes over the first: its start level, its clocks and one piece
                // less in the group; the first is left without clocks.
                ulong[] clocks = Elements("TGClockTotal", 2);
                Assert.Equal(0ul, clocks[0]);
                Assert.InRange(clocks[1], 4999998ul, 5000000ul);
                Assert.Equal(25099ul, Elements("TGALCStart", 2)[1]);
                Assert.Equal(1ul, Elements("TGSegmentCounter", 2)[1]);
                Assert.InRange(Elements("TGClockNumber", 2)[1], 3124ul, 3125ul);
            }
            finally
            {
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
