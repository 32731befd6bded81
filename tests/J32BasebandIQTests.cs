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
    /// J32: the baseband I/Q inputs of the start: the B2 board brought up (clocks, capture memory, PLL
    /// locks), the Rev1 input route with the 10:1 probe of the I input, probe identification by SRQ and
    /// probe calibration data, the input overload SRQ, and an acquisition through the B2 receiver.
    /// </summary>
    public class J32BasebandIQTests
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

        private static SacqReceiverChannelResult Channel(int points)
        {
            return new SacqReceiverChannelResult
            {
                ReceiverSignal = new IQSignal { Data = new Data { Buffer = new double[2 * points], Offset = 0, Length = 2 * points, DataType = DataType.Double } }
            };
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
                BBIQProbeManager probes = (BBIQProbeManager)hardwareManager.GetHardware("BBIQProbeManager", null);
                Probe probe = probes.ConnectedProbesPerInputPort[0];
                Assert.Equal(new object[] { 32, 10.0, "Coupling1MOhm" }, new object[] { probe.Id, probe.Attenuation, probe.Coupling });
                IBBIQSignalRoute route = (IBBIQSignalRoute)hardwareManager.GetHardware("BBIQSignalRoute", null);
                Assert.Equal(new[] { InputImpedanceEnum.Input1MegaOhm, InputImpedanceEnum.Input50pt0Ohms }, route.InputImpedance);
                Assert.Equal(new[] { 0x3C, 0xA3C }, new[] { Latch(hardwareManager, "BBIQRelayControl"), Latch(hardwareManager, "BBIQSpiRelayControl") });

                // An acquisition on channel A only, asking 200 MS/s (the B2 limit is 100 MS/s).
                SacqB2BBIQGenerator generator = (SacqB2BBIQGenerator)hardwareManager.GetHardware("SacqB2BBIQGenerator", null);
                B2Receiver receiver = (B2Receiver)hardwareManager.GetHardware("B2Receiver", null);
                SacqBBIQConfig config = new SacqBBIQConfig();
                config.ReceiverChannelConfigArray[0].ChannelDataInput = InputModeEnum.MeasurementCapture;
                config.ReceiverChannelConfigArray[0].SampleRate = 200e6;
                config.ReceiverChannelConfigArray[0].BlockSize = 1001;
                config.ReceiverChannelConfigArray[1].ChannelDataInput = InputModeEnum.Off;
                SacqBBIQResult result = new SacqBBIQResult { ReceiverChannelResultArray = new[] { Channel(1001), Channel(1001) } };
                AbortHandler abort = new AbortHandler();

                Assert.True(generator.EarlyConfigure(config, result));
                Assert.True(generator.LateConfigure(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
                // The board arms and triggers channel A.
                Receiver board = ((ReceiverApiWrapper)hardwareManager.GetHardware("BBIQReceiverApiWrapper", null)).ReceiverApi;
                board.RaiseEvent(ReceiverEvents.TriggerArmedA);
                board.RaiseEvent(ReceiverEvents.TriggerA);
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.ArmTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.VerifyTrigger(abort));
                Assert.True(generator.AutoRetrieval(abort));
                Assert.True(generator.PostAcquire());

                ReceiverChannel channelA = board.Channels[0];
                Assert.Equal(new[] { true, false }, receiver.EnabledChannels);
                Assert.Equal(100e6, channelA.SampleRate);
                Assert.Equal(1001, channelA.BlockSize);
                Assert.True(channelA.AutoDataOutput);
                Assert.Equal(ReceiverChannel.DataSelection.MeasurementCaptureA, channelA.InputDataSelect);
                SacqReceiverChannelResult a = result.ReceiverChannelResultArray[0];
                Assert.Equal(new object[] { 100e6, 1001, 1e-8, false }, new object[] { a.SampleRate, a.AcquiredPoints, a.ReceiverSignal.SamplePeriod, a.OverLoadDetected });
                Assert.False(result.ADCOverRange);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
