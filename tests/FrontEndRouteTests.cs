/*
 * Each test starts a hardware host, drives the front-end signal route, hop RAM or a route built
 * from XML, and then checks the raw latch words those objects wrote, always shutting the host down
 * in a finally block. The state under test is carried by the named latches, so each assertion sees
 * whatever the previous step on the same host left behind. Sweep segments are run in the order
 * preview, initialize and then set up for each segment. Some steps are typed C# calls on the
 * hardware objects, and others are text commands passed through TestHost.Run.
 */
using Agilent.Physics;
using Agilent.Physics.Logging;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Route and bias the RF front end for a band or sweep segment.</summary>
    public class FrontEndRouteTests
    {
        /// <summary>
        /// Builds a bare segment for one band and preamp mode, with a single stepped YTO LO
        /// segment; the hardware access list is only assigned when entries are passed, so a call
        /// without entries leaves HWAccListSweep untouched.
        /// </summary>
        private static SweepSegmentInfo Segment(MixFreqBandRouteSelectEnum band, PreAmpMode preamp, params HWAccListInfo[] list)
        {
            SweepSegmentInfo segment = new SweepSegmentInfo();
            segment.MixFreqBandRoute = band;
            segment.PreAmpModeSetting = preamp;
            segment.LOSegments.Add(new YTOSynthLODataAcqSegment(100, 322.5e6, 1, LOMode.Stepped));
            if (list.Length > 0)
                segment.HWAccListSweep = new System.Collections.ArrayList(list);
            return segment;
        }

        /// <summary>
        /// Reads a latch's current value by name; every assertion in the file compares these raw
        /// words rather than the objects' properties.
        /// </summary>
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        [Fact]
        public void ASegmentListSetsTheRouteWordTheBandDacsAndTheHopRam()
        {
            HardwareManager hardwareManager = TestHost.Start();
            // The finally block shuts the host down even when an assertion throws, so a failing
            // test does not leave hardware objects running.
            try
            {
                // The start routes the low noise input switch to RF.
                Assert.Equal(14ul, Latch(hardwareManager, "LowNoiseSwitch"));
                // The start's sweep "hopram": band 0 with a three-entry hardware list (5 dB,
                // attenuator bypass, preamp on), then microwave band 2 with the preamp on and no list.
                TestHost.Run(hardwareManager, "FESignalRoute.PreviewFullSweep(@hopram)", "FESignalRoute.InitializeFullSweep(@hopram)", "FESignalRoute.SetupSweep(@hopram[0])");
                // Band 0 bypass route 0x2602 with the attenuator's 24 dB bits (52 << 2).
                Assert.Equal(0x26D2ul, Latch(hardwareManager, "FESwitchControlAll"));
                Assert.Equal(120ul, Latch(hardwareManager, "MixerBiasDac"));
                Assert.Equal(1000ul, Latch(hardwareManager, "LO2SweptPowerControlDac"));
                // While band 0's three-entry list is set up the hop RAM is enabled; after the
                // list-less band 2 segment, the check further down expects the same latch back at
                // zero.
                Assert.Equal(0x7FFFFul, Latch(hardwareManager, "HopRamEnableAll"));
                Assert.Equal(3ul, Latch(hardwareManager, "HopRamStopAddress"));
                Assert.Equal(2ul, Latch(hardwareManager, "HopRamAddress"));
                // The last entry is the band 0 preamp word.
                Assert.Equal(0x2500ul, Latch(hardwareManager, "HopRamWriteSafeSwitchControlAll"));
                // TestHost.Run returns one string per command: "done" for calls and the value as
                // text for property reads, which is how PreampRoute is checked here.
                Assert.Equal(new[] { "done", "done", "Preamp" }, TestHost.Run(hardwareManager, "FESignalRoute.Launch()", "FESignalRoute.SetupSweep(@hopram[1])", "FESignalRoute.PreampRoute"));
                Assert.Equal(1ul, Latch(hardwareManager, "HopRamResetSweepStrobe"));
                // The band 2 word keeps the same attenuator bits as band 0: 52 << 2 is 0xD0, which
                // sits in the low byte of both 0x26D2 and 0x0AD0.
                Assert.Equal(0x0AD0ul, Latch(hardwareManager, "FESwitchControlAll"));
                Assert.Equal(142ul, Latch(hardwareManager, "MixerBiasDac"));
                Assert.Equal(1200ul, Latch(hardwareManager, "LO2SweptPowerControlDac"));
                // The low noise input switch takes the high band preamp path, its preamp off, so
                // the low noise preamp adds no gain.
                Assert.Equal(5ul, Latch(hardwareManager, "LowNoiseSwitch"));
                Assert.Equal(0ul, Latch(hardwareManager, "LowNoisePreampAttenControl"));
                // The gain property is read back through the command runner, so it comes back as
                // the string "0", not as a number.
                Assert.Equal(new[] { "0" }, TestHost.Run(hardwareManager, "LowNoiseInputSwitch.LowNoisePreampRouteGain"));
                Assert.Equal(0ul, Latch(hardwareManager, "HopRamEnableAll"));
                // High path normal plus high path preamp delay (RFPathDelays rows 4 and 5).
                Assert.Equal(2.9e-8, ((FESignalRoute)hardwareManager.GetHardware("FESignalRoute", null)).SystemDelay, 15);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheBand0RouteWordTakesECalThenPreampThenAttenuatorThenBypass()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SAFecSignalRoute route = (SAFecSignalRoute)hardwareManager.GetHardware("FESignalRoute", null);
                route.ElecAttenValueInDB = 10;
                route.ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten;
                // Through the attenuator the word carries its 10 dB bits (2 << 2).
                Assert.Equal(0x2408ul, Latch(hardwareManager, "FESwitchControlAll"));
                // The expected delay is written as a sum of two terms, with a tolerance of fifteen
                // decimal places.
                Assert.Equal(1.2e-8 + 2e-9, route.SystemDelay, 15);
                route.PreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
                // The mask 0x3F03 clears bits 2 to 7, where the attenuator's dB bits sit, so the
                // check sees only the route bits; for example, 0x26D2 & 0x3F03 gives 0x2602.
                Assert.Equal(0x2500ul, Latch(hardwareManager, "FESwitchControlAll") & 0x3F03);
                route.ECalRoute = FESignalRoute.ECalRouteSelectEnum.ECal;
                // With the preamp route still selected, choosing ECal drops the 0x0100 preamp bit
                // (0x2500 becomes 0x2401), so ECal takes precedence over the preamp.
                Assert.Equal(0x2401ul, Latch(hardwareManager, "FESwitchControlAll") & 0x3F03);
                route.ECalRoute = FESignalRoute.ECalRouteSelectEnum.FEInput;
                route.PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
                route.ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
                // Returning all three routes to input and bypass gives 0x2602, the same band 0
                // bypass word as in the first test.
                Assert.Equal(0x2602ul, Latch(hardwareManager, "FESwitchControlAll") & 0x3F03);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void SetupFESignalRouteDrivesTheInputCouplingAndAttenuatorOrLeavesThemToTheGainSchedule()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SAFecSignalRoute route = (SAFecSignalRoute)hardwareManager.GetHardware("FESignalRoute", null);
                // The start's @feConfig: the calibration diode, DC coupled, electronic attenuator at 6 dB.
                Assert.Equal(new[] { "done", "ElecAtten", "6" }, TestHost.Run(hardwareManager,
                    "FESignalRoute.SetupFESignalRoute(@feConfig)", "FESignalRoute.ElecAttenRoute", "FESignalRoute.ElecAttenValueInDB"));
                Assert.Equal(1ul, Latch(hardwareManager, "RFCalInputSwitch"));
                Assert.Equal(0ul, Latch(hardwareManager, "DCSwitch"));

                // With auto front end gain the attenuator is left alone here and the segment's gain
                // is scheduled instead (gain -10: 8 dB electronic, 2 dB mechanical).
                TestHost.Run(hardwareManager, "@feConfig.SignalInput=RFIO1MainInput", "@feConfig.AutoFEGainEnabled=true",
                    "@feConfig.EAttenSetting=12", "FESignalRoute.SetupFESignalRoute(@feConfig)");
                // Switching the config to RFIO1MainInput moves the calibration input switch back
                // to 0.
                Assert.Equal(0ul, Latch(hardwareManager, "RFCalInputSwitch"));
                // With auto front end gain, the new EAttenSetting of 12 is not applied here, so
                // the attenuator keeps the 6 dB set before.
                Assert.Equal(6.0, route.ElecAttenValueInDB);
                SweepSegmentInfo segment = Segment(MixFreqBandRouteSelectEnum.RFBand0, PreAmpMode.Off);
                segment.AutoFEGainEnabled = true;
                segment.AutoFEGain = -10;
                route.SetupSweep(segment);
                // These two values are raw latch codes for the scheduled split of the -10 gain,
                // checked as written.
                Assert.Equal(25ul, Latch(hardwareManager, "ElecAttenValue"));
                Assert.Equal(1ul, Latch(hardwareManager, "MechAtten2Value"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AVWRouteWithAnIFAmplifierRouteButNoInternalIFSwitchStillSetsItsWaveguideInput()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The V/W route, its IF amplifier route and its input switch (on the example's DC
                // switch latch); the hardware has no internal IF switch.
                LogicalMeasHW[] objects = TestHost.Construct("<Hardware><VWFeSignalRoute><Name>VWFeSignalRoute</Name></VWFeSignalRoute>"
                    + "<IFSwitchAmplifierRoute><Name>IFSwitchAmplifierRoute</Name></IFSwitchAmplifierRoute>"
                    + "<BasicSwitch><Name>VWFrontEndSwitch</Name><SwitchLatch><Name>DCSwitch</Name></SwitchLatch></BasicSwitch></Hardware>");
                // The constructed objects are registered with the host before any of them is
                // bound; the switch is bound before the route that drives it.
                hardwareManager.AddHardware(objects, new System.Text.StringBuilder());
                objects[2].Bind(hardwareManager);
                VWFeSignalRoute route = (VWFeSignalRoute)objects[0];
                route.Bind(hardwareManager);

                route.SetupSignalRoute(Segment(MixFreqBandRouteSelectEnum.UWBand1, PreAmpMode.Off));
                // Setting up the UWBand1 segment must still close the waveguide input switch, even
                // though the hardware has no internal IF switch.
                Assert.Equal(BasicSwitch.PositionEnum.Closed, ((BasicSwitch)objects[2]).SwitchPosition);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AHopRamListNeedsTwoEntriesAndAPlainEntryMakesItAttenuatorOnly()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SAFecHopRam hopRam = (SAFecHopRam)hardwareManager.GetHardware("FECHopRam", null);
                hopRam.SetupSweep(Segment(MixFreqBandRouteSelectEnum.RFBand0, PreAmpMode.Off,
                    new HWAccListSweepInfoForLS { EAtten = 20 }, new HWAccListInfo { EAtten = 1 }));
                // With one sweep entry followed by a plain entry, full hop RAM stays off, and only
                // the electronic attenuator enable 0xFC is set.
                Assert.Equal(0ul, Latch(hardwareManager, "HopRamEnableAll"));
                Assert.Equal(0xFCul, Latch(hardwareManager, "HopRamEnableElecAttenAll"));
                Assert.Equal(0x2420ul, Latch(hardwareManager, "HopRamWriteSafeSwitchControlAll"));

                hopRam.SetupSweep(Segment(MixFreqBandRouteSelectEnum.RFBand0, PreAmpMode.Off,
                    new HWAccListSweepInfoForLS { EAtten = 3 }));
                // A list with a single entry leaves the hop RAM disabled.
                Assert.Equal(0ul, Latch(hardwareManager, "HopRamEnableAll"));
                hopRam.ResetSweep();
                // Resetting the sweep while the hop RAM is off leaves the strobe at 0, whereas
                // after the launch in the first test it reads 1.
                Assert.Equal(0ul, Latch(hardwareManager, "HopRamResetSweepStrobe"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
