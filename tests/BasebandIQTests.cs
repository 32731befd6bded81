using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.BBIQ;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.ProbeSetup;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>
    /// The baseband I/Q inputs of the start: the B2 board brought up (clocks, capture memory, PLL
    /// locks), the Rev1 input route with the 10:1 probe of the I input, probe identification by SRQ and
    /// probe calibration data, the input overload SRQ, and an acquisition through the B2 receiver.
    /// </summary>
    public class BasebandIQTests
    {
        private static int Latch(HardwareManager hardwareManager, string name)
        {
            int value = 0;
            hardwareManager.GetLatch(name).Get(ref value);
            return value;
        }

        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
                System.Threading.Thread.Sleep(10);
        }

        [Fact]
        public void TheStartBringsUpTheB2BoardRoutesTheProbedInputAt1MegohmAndAcquiresIQ()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The board: the mainframe LVDS PLL setting, and the capture memory sized from the SPD.
                Assert.Equal(0xC1C6, Latch(hardwareManager, "BBIQRxFeldsparPLLLVDS"));
                Assert.Equal(512ul, ((B2MemoryController)hardwareManager.GetHardware("B2MemoryController", null)).AvailableMemoryInMegaBytes);

                // The probe of resistor ID 32 on I wants 1 megohm: input 1 goes differential 1 megohm,
                // input 2 stays differential 50 ohm (relay words 0x20 | 0x1C and 0x20C | 0x830).
                BBIQProbeManager probes = (BBIQProbeManager)hardwareManager.GetHardware("ProbeManager", null);
                Probe probe = probes.ConnectedProbesPerInputPort[0];
                Assert.Equal(new object[] { 32, 10.0, "Coupling1MOhm" }, new object[] { probe.Id, probe.Attenuation, probe.Coupling });
                IBBIQSignalRoute route = (IBBIQSignalRoute)hardwareManager.GetHardware("BBIQSignalRoute", null);
                Assert.Equal(new[] { InputImpedanceEnum.Input1MegaOhm, InputImpedanceEnum.Input50pt0Ohms }, route.InputImpedance);
                Assert.Equal(new[] { 0x3C, 0xA3C }, new[] { Latch(hardwareManager, "BBIQRelayControl"), Latch(hardwareManager, "BBIQSpiRelayControl") });

                // The start's acquisition (@bbiqConfig: channel A, 8 pairs at 10 MS/s, channel B off): a step
                // puts the board's words (data/bbiq-iq.txt) in channel A and raises its armed and trigger events.
                const string G = "SacqB2BBIQGenerator", Rx = "BBIQReceiverApiWrapper.ReceiverApi";
                Assert.Equal(new[] { "done", "True", "True", "sacqReturnOK", "done", "sacqReturnOK", "done", "sacqReturnOK", "True", "True", "True" },
                    TestHost.Run(hardwareManager, Rx + ".Channels[0].Put(<data/bbiq-iq.txt)", G + ".EarlyConfigure(@bbiqConfig,@bbiqResult)",
                        G + ".LateConfigure(@abort)", G + ".SetupTrigger(@abort)", Rx + ".RaiseEvent(TriggerArmedA)", G + ".ArmTrigger(@abort)",
                        Rx + ".RaiseEvent(TriggerA)", G + ".VerifyTrigger(@abort)", G + ".AutoRetrieval(@abort)", G + ".PostAcquire()", G + ".DoneWithHw()"));
                B2Receiver receiver = (B2Receiver)hardwareManager.GetHardware("B2Receiver", null);
                ReceiverChannel channelA = ((ReceiverApiWrapper)hardwareManager.GetHardware("BBIQReceiverApiWrapper", null)).ReceiverApi.Channels[0];
                Assert.Equal(new[] { true, false }, receiver.EnabledChannels);
                Assert.Equal(new object[] { 10e6, 8, true, ReceiverChannel.DataSelection.MeasurementCaptureA },
                    new object[] { channelA.SampleRate, channelA.BlockSize, channelA.AutoDataOutput, channelA.InputDataSelect });
                // The IQ pairs in volts (counts times the gain compensation 1/32768): a 0.5 V tone, 8 pairs a cycle.
                Assert.Equal("[0.5, 0, 0.353546142578125, 0.353546142578125, 0, 0.5, -0.353546142578125, 0.353546142578125, -0.5, 0, -0.353546142578125, -0.353546142578125, 0, -0.5, 0.353546142578125, -0.353546142578125]",
                    HadsExample.Program.RunStep(hardwareManager, "@bbiqResult.ReceiverChannelResultArray[0].ReceiverSignal.Data.Buffer"));
                SacqReceiverChannelResult a = (SacqReceiverChannelResult)((SacqBBIQResult)((SacqB2BBIQGenerator)hardwareManager.GetHardware(G, null)).CurrentResult).ReceiverChannelResultArray[0];
                Assert.Equal(new object[] { 10e6, 8, 1e-7, false }, new object[] { a.SampleRate, a.AcquiredPoints, a.ReceiverSignal.SamplePeriod, a.OverLoadDetected });

                // Above the B2 limit (100 MS/s) the rate is clamped; an odd deep capture packed to 16 bits grows by one point.
                SacqReceiverChannelConfig fast = new SacqReceiverChannelConfig { SampleRate = 200e6, BlockSize = 1001, DeepCapture = true };
                Assert.Equal(100e6, receiver.LimitSampleRate(fast.SampleRate, false));
                Assert.Equal(1002, receiver.LimitAcquiredPoints(fast, 100e6));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AProbeOnQIsReportedBySrqAndCouplingAndCalibrationReachTheBoardAndTheProbeTable()
        {
            string table = Path.Combine(TestHost.Dir, "caldata", "Probes.xml");
            string saved = File.ReadAllText(table);
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                BBIQProbeManager probes = (BBIQProbeManager)hardwareManager.GetHardware("ProbeManager", null);

                // The board: a probe of ID 32 appears on Q and raises SRQ (status: SRQ 1, Q change 8).
                hardwareManager.GetLatch("BBIQQProbeResistorId").Set((byte)32);
                hardwareManager.GetLatch("BBIQProbeIntStatus").Set(0x09);
                hardwareManager.GetLatch("IlbSrqn1").Set((byte)1);
                WaitFor(() => StatusReporter.Instance.GetProbeConnected()[2]);
                Assert.Equal(new[] { true, false, true, false }, StatusReporter.Instance.GetProbeConnected());
                Assert.Equal(new[] { false, false, true, false }, StatusReporter.Instance.GetProbeConnectionChange());
                // The table has no row for it on Q: detected, but no probe is recorded there.
                Assert.True(probes.UpdateStateAndSetupHW(2));
                Assert.Null(probes.ConnectedProbesPerInputPort[2]);

                // Coupling is clocked into the I probe (50 ohm: data 0, clock 1); the same coupling again writes nothing.
                probes.CouplingSetup(0, ProbeCouplingEnum.Coupling50Ohm);
                Assert.Equal(new[] { 1, 0 }, new[] { Latch(hardwareManager, "BBIQIProbeClock"), Latch(hardwareManager, "BBIQIProbeData") });
                Assert.Equal("Coupling50Ohm", probes.ConnectedProbesPerInputPort[0].Coupling);
                hardwareManager.GetLatch("BBIQIProbeClock").Set((byte)7);
                probes.CouplingSetup(0, ProbeCouplingEnum.Coupling50Ohm);
                Assert.Equal(7, Latch(hardwareManager, "BBIQIProbeClock"));

                // Calibration at 1 megohm, gain 4 (a new row of the table): the filter taps come back without
                // the step magnitude, delay and offset stored after them; the gain compensation is the
                // attenuation times the path's step magnitude now over the calibrated one, over the nominal
                // attenuation: 10 * 0.99 / 0.9 / 10 = 1.1.
                Assert.Null(probes.GetCalibrationData(0, 1e6, 4.0));
                Assert.Equal(128.0, probes.GetProbeCorrectionFilterDelay(0, 1e6, 4.0));
                StepCalResult cal = new StepCalResult { Coefficients = new[] { 0.5, 0.25 }, StepMagnitude = 0.9, Delay = 3 };
                probes.StoreCalibrationData(0, 1e6, 4.0, cal, 0, 45000.0, 0.0);
                Assert.Equal(new[] { 0.5, 0.25 }, probes.GetCalibrationData(0, 1e6, 4.0));
                Assert.Equal(3.0, probes.GetProbeCorrectionFilterDelay(0, 1e6, 4.0));
                IBBIQSignalRoute route = (IBBIQSignalRoute)hardwareManager.GetHardware("BBIQSignalRoute", null);
                probes.StoreCableCalStepMagnitude(route.GenerateHashKey(HADS.BBIQSignalRouteEnums.BBIQInputEnum.I_Input, InputImpedanceEnum.Impedance1M, 4.0), 0.99);
                Assert.Equal(1.1, probes.GetProbeGainCompensation(0, 1e6, 1.0, 0), 12);
                Assert.Contains("Calibrated=\"45000\"", File.ReadAllText(table));

                // Cleared, the probe is uncalibrated and has no data.
                probes.ClearCalibrationData(0);
                Assert.Null(probes.GetCalibrationData(0, 1e6, 4.0));
                // The cal files stay loaded for the next start: the I probe goes back to 1 megohm.
                probes.CouplingSetup(0, ProbeCouplingEnum.Coupling1MOhm);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
                File.WriteAllText(table, saved);
            }
        }

        [Fact]
        public void AnInputOverloadIsReportedOnItsOnEdgeAndClearedOnItsOffEdge()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                BBIQInputOverloadHandler handler = (BBIQInputOverloadHandler)hardwareManager.GetHardware("BBIQInputOverloadHandler", null);
                // The gain compensator's Init seeded the handler from a status with both inputs clear
                // (I off 4, Q off 16): both on edges are armed (with SRQ enable 1).
                Assert.Equal(0x0B, Latch(hardwareManager, "BBIQOverloadIntEnable"));

                // I overloads (SRQ 1, I on 2): reported; its off edge is armed and Q's on edge stays armed.
                hardwareManager.GetLatch("BBIQOverloadIntStatus").Set(0x03);
                hardwareManager.GetLatch("IlbSrqn1").Set((byte)1);
                WaitFor(() => StatusReporter.Instance.GetBBIQInputOverload());
                Assert.True(StatusReporter.Instance.GetBBIQInputOverload());
                Assert.Equal(new[] { true, false }, handler.InputOverload);
                Assert.Equal(0x0D, Latch(hardwareManager, "BBIQOverloadIntEnable"));

                // A Q overload is reported too and keeps the I overload; each off edge clears its input.
                hardwareManager.GetLatch("BBIQOverloadIntStatus").Set(0x09);
                hardwareManager.GetLatch("IlbSrqn1").Set((byte)1);
                WaitFor(() => Latch(hardwareManager, "BBIQOverloadIntEnable") == 0x15);
                Assert.Equal(new[] { true, true }, handler.InputOverload);
                Assert.Equal(0x15, Latch(hardwareManager, "BBIQOverloadIntEnable"));
                hardwareManager.GetLatch("BBIQOverloadIntStatus").Set(0x05);
                hardwareManager.GetLatch("IlbSrqn1").Set((byte)1);
                WaitFor(() => Latch(hardwareManager, "BBIQOverloadIntEnable") == 0x13);
                Assert.Equal(new[] { false, true }, handler.InputOverload);
                Assert.True(StatusReporter.Instance.GetBBIQInputOverload());
                hardwareManager.GetLatch("BBIQOverloadIntStatus").Set(0x11);
                hardwareManager.GetLatch("IlbSrqn1").Set((byte)1);
                WaitFor(() => !StatusReporter.Instance.GetBBIQInputOverload());
                Assert.False(StatusReporter.Instance.GetBBIQInputOverload());
                Assert.Equal(new[] { false, false }, handler.InputOverload);
                WaitFor(() => Latch(hardwareManager, "BBIQOverloadIntEnable") == 0x0B);
                Assert.Equal(0x0B, Latch(hardwareManager, "BBIQOverloadIntEnable"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnUnlockedPllStopsTheBringUpAndABadAcquisitionSetupIsRefused()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // A config describing more channels than the board's two: both channels are set up from it.
                B2Receiver receiver = (B2Receiver)hardwareManager.GetHardware("B2Receiver", null);
                SacqBBIQConfig wide = new SacqBBIQConfig();
                wide.ReceiverChannelConfigArray = new[] { new SacqReceiverChannelConfig { SampleRate = 10e6 }, new SacqReceiverChannelConfig { SampleRate = 20e6 }, new SacqReceiverChannelConfig { SampleRate = 40e6 } };
                Assert.True(receiver.SetupReceiver(wide));
                ReceiverChannel[] channels = ((ReceiverApiWrapper)hardwareManager.GetHardware("BBIQReceiverApiWrapper", null)).ReceiverApi.Channels;
                Assert.Equal(new[] { 10e6, 20e6 }, new[] { channels[0].SampleRate, channels[1].SampleRate });

                // The Feldspar LVDS PLL never locks: reported, then the bring-up throws.
                hardwareManager.GetLatch("BBIQFeldsparLvdsPllLock").Set((byte)0);
                Assert.Equal("BBIQ Feldspar LVDS PLL failed to lock", Assert.Throws<Exception>(() => receiver.InitHardware()).Message);
                Assert.True(StatusReporter.Instance.GetBBIQFeldsparLvdsPllUnlock());
                StatusReporter.Instance.ClearBBIQFeldsparLvdsPllUnlock();

                // A config that does not describe both receiver channels: the receiver refuses the setup,
                // but the result is clamped to what the board can do.
                SacqB2BBIQGenerator generator = (SacqB2BBIQGenerator)hardwareManager.GetHardware("SacqB2BBIQGenerator", null);
                SacqBBIQConfig config = new SacqBBIQConfig();
                config.ReceiverChannelConfigArray = new[] { new SacqReceiverChannelConfig { SampleRate = 1e9 } };
                SacqBBIQResult result = new SacqBBIQResult();
                Assert.True(generator.EarlyConfigure(config, result));
                Assert.False(generator.LateConfigure(new AbortHandler()));
                Assert.Equal(100e6, result.ReceiverChannelResultArray[0].SampleRate);

                // An undefined dither mode is refused too.
                config = new SacqBBIQConfig { AdcDitherMode = ADCDitherMode.ENUM_UNDEF };
                Assert.True(generator.EarlyConfigure(config, new SacqBBIQResult()));
                Assert.False(generator.LateConfigure(new AbortHandler()));

                // So is a config with more channels than the result holds; the result's two are still clamped.
                result = new SacqBBIQResult();
                Assert.True(generator.EarlyConfigure(wide, result));
                Assert.False(generator.LateConfigure(new AbortHandler()));
                Assert.Equal(20e6, result.ReceiverChannelResultArray[1].SampleRate);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheGainCompensatorCorrectsTheReceiverFromThePathGainsTheIQGainRatioAndTheProbe()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                BBIQGainCompensator compensator = (BBIQGainCompensator)hardwareManager.GetHardware("BBIQGainCompensator", null);
                BBIQSignalRoute route = (BBIQSignalRoute)hardwareManager.GetHardware("BBIQSignalRoute", null);
                BbiqCalibration calibration = (BbiqCalibration)((ReceiverApiWrapper)hardwareManager.GetHardware("BBIQReceiverApiWrapper", null)).ReceiverApi.Calibration;
                Assert.True(route.SetupInputSignalRoute(HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs,
                    new[] { InputConfigEnum.Double, InputConfigEnum.Double }, new[] { InputImpedanceEnum.Input50pt0Ohms, InputImpedanceEnum.Input50pt0Ohms }));
                compensator.SetIQGains(1.0, 2.0);
                Assert.Equal(new[] { 0, 1 }, new[] { Latch(hardwareManager, "BBIQGainIValue"), Latch(hardwareManager, "BBIQGainQValue") });

                // 50 ohm path gains: I x1 1.02, I-bar x1 0.98, Q x2 2.02, Q-bar x2 1.98; offset DACs I x1, Q x2.
                compensator.CompensateCurrentPaths(false, true);
                Assert.Equal(new[] { 32800, 32680 }, new[] { Latch(hardwareManager, "BBIQVoltageOffsetIDacValue"), Latch(hardwareManager, "BBIQVoltageOffsetQDacValue") });
                Assert.Equal(new[] { 1.0, 1.02 / 0.98, 1.02 / 2.02 * 2, 1.02 / 1.98 * 2 },
                    new[] { calibration.GainIp, calibration.GainIn, calibration.GainQp, calibration.GainQn }, new RoundedComparer());
                // The input correction: the probe's attenuation (10:1 on I) over the path gain of
                // channel A (Q: times the I/Q gain ratio), halved without low frequency scaling.
                Assert.Equal(10 / 1.02, compensator.GetGainCompForInput(0), 12);
                Assert.Equal(1 / 2.04, compensator.GetGainCompForInput(1), 12);
                compensator.CompensateCurrentPaths(false, false);
                Assert.Equal(5 / 1.02, compensator.GetGainCompForInput(0), 12);

                // ADC direct: no correction; the receiver gains are 1.
                compensator.CompensateCurrentPaths(true, true);
                Assert.Equal(new[] { 1.0, 1.0, 1.0, 1.0 }, new[] { calibration.GainIp, calibration.GainIn, calibration.GainQp, calibration.GainQn });
                Assert.Equal(1.0, compensator.GetGainCompForInput(0));

                // At 1 megohm no offset DAC code is stored: both DACs go to their midpoint.
                Assert.True(route.SetupInputSignalRoute(HADS.BBIQSignalRouteEnums.BBIQInputRouteEnum.BothInputs,
                    new[] { InputConfigEnum.Double, InputConfigEnum.Double }, new[] { InputImpedanceEnum.Input1MegaOhm, InputImpedanceEnum.Input1MegaOhm }));
                compensator.CompensateCurrentPaths(false, true);
                Assert.Equal(new[] { 32768, 32768 }, new[] { Latch(hardwareManager, "BBIQVoltageOffsetIDacValue"), Latch(hardwareManager, "BBIQVoltageOffsetQDacValue") });
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AFailedDeepCaptureReadReportsNoSamplesInsteadOfThoseOfTheLastRead()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // A read of 8 samples of channel A, then one that fails (no output buffer: the read throws).
                SacqB2BBIQGenerator generator = (SacqB2BBIQGenerator)hardwareManager.GetHardware("SacqB2BBIQGenerator", null);
                TestHost.Run(hardwareManager, "BBIQReceiverApiWrapper.ReceiverApi.Channels[0].Put(<data/bbiq-iq.txt)");
                CapturePlaybackResults results = new CapturePlaybackResults();
                generator.ReadData(new CapturePlaybackSettings(0, 0, 8, default, 1.0, new double[16], null, null, null, null, null, new AbortHandler()), results);
                Assert.Equal(8, results.SamplesRead);
                generator.ReadData(new CapturePlaybackSettings(0, 0, 8, default, 1.0, null, null, null, null, null, null, new AbortHandler()), results);
                Assert.Equal(0, results.SamplesRead);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        private class RoundedComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-12; }
            public int GetHashCode(double a) { return 0; }
        }
    }
}
