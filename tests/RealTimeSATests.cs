/*
 * Drives the real-time spectrum analysis, IQ streaming, hardware FFT and stream-store recorder
 * code in the simulated host. Each result is checked by the latches, receiver settings, host
 * variables or byte traffic it leaves behind. Each hardware test starts the host with
 * TestHost.Start and shuts it down in a finally block, so a failed assertion still releases the
 * hardware. Acquisition tests run generator steps as text through Run in one fixed order:
 * supported check, early and late configure, trigger setup, an armed-trigger event raised on the
 * receiver, then arm, verify, retrieval and done. Recorder tests queue their replies on the bridge
 * channel before the first call. The capture-range and slice-time tests need no host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;
using static HadsTests.TestHost;

namespace HadsTests
{
    /// <summary>Real-time spectrum analysis, IQ streaming marks and the stream-store recorder.</summary>
    public class RealTimeSATests
    {
        /// <summary>A reply argument of the recorder's remote calls: 16-bit type, 32-bit length, value (big-endian).</summary>
        private static byte[] Reply(short type, byte[] value)
        {
            // Each integer goes through HostToNetworkOrder before BitConverter.GetBytes, so the
            // bytes come out big-endian on any host. For example, Reply(0, new byte[] { 1 }) gives
            // 0 0, then 0 0 0 1, then 1: seven bytes in all.
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(type))
                .Concat(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value.Length)))
                .Concat(value).ToArray();
        }

        private static byte[] IntReply(int value)
        {
            // The value gets the same big-endian treatment and is wrapped in a type-0 argument
            // whose length is 4. So IntReply(3) gives 0 0, then 0 0 0 4, then 0 0 0 3.
            return Reply(0, BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)));
        }

        /// <summary>A recorder built on the tests' bridge, whose channel gets the replies handed in.</summary>
        private static ConduantStorageArray TestRecorder(HardwareManager hardwareManager, out HwMgr.Devices.NonTransparentBridgeDevice.NamedChannel channel, params byte[][] replies)
        {
            // Construct builds hardware from the XML and returns a list; index 0 is the single
            // device this XML declares.
            ConduantStorageArray recorder = (ConduantStorageArray)TestHost.Construct(
                "<Hardware><ConduantStorageArray><Name>TestRecorder</Name><DeviceName>TestRecorder</DeviceName></ConduantStorageArray></Hardware>")[0];
            recorder.Bind(hardwareManager);
            // The channel is found by the DeviceName given in the XML, so the name here and in the
            // XML must match.
            channel = ((HwMgr.Devices.NonTransparentBridgeDevice)HwMgr.HardwareManager.Instance.GetPciDeviceExtension("TestRecorder", "")).GetChannel("StreamStoreRpc");
            // The recorder takes the queued replies in the order it makes its calls, so callers
            // must list them in that call order.
            foreach (byte[] reply in replies)
                channel.Put(reply);
            return recorder;
        }

        [Fact]
        public void TheRecorderFromTheStartOpensItsStoreAndReadsTheStoredCapture()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // These steps go to the host's own recorder, named ConduantStorageArray, not to a
                // TestRecorder; its traffic is on the channel of the Recorder device read below.
                Assert.Equal("True", HadsExample.Program.RunStep(hardwareManager, "ConduantStorageArray.ValidHardware"));
                Assert.Equal("[Agilent.SAPhysics.CapturePlayback.Capture]", HadsExample.Program.RunStep(hardwareManager, "ConduantStorageArray.GetCaptures()"));
                Assert.Equal("2147483648", HadsExample.Program.RunStep(hardwareManager, "ConduantStorageArray.PhysicalRecorderAddress"));
                Assert.Equal("268435456", HadsExample.Program.RunStep(hardwareManager, "ConduantStorageArray.PhysicalRecorderSize"));

                // The calls as the recorder received them: a 0 byte, function, argument and reply
                // counts (16 bits each), then each argument as type, length and value, big-endian.
                byte[] written = ((HwMgr.Devices.NonTransparentBridgeDevice)HwMgr.HardwareManager.Instance.GetPciDeviceExtension("Recorder", ""))
                    .GetChannel("StreamStoreRpc").Written.ToArray();
                // The first two calls are 17 bytes each; comparing whole prefixes checks the
                // header and the argument together.
                Assert.Equal(new byte[] { 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 4, 0, 0, 0, 1 }, written.Take(17).ToArray());
                Assert.Equal(new byte[] { 0, 0, 1, 0, 1, 0, 1, 0, 1, 0, 0, 0, 4, 0, 0, 0, 1 }, written.Skip(17).Take(17).ToArray());
                // The user directory read last: handle 7, length 161, offset 0.
                Assert.Equal(new byte[] { 0, 0, 6, 0, 3, 0, 1, 0, 0, 0, 0, 0, 4, 0, 0, 0, 7, 0, 1, 0, 0, 0, 4, 0, 0, 0, 161, 0, 1, 0, 0, 0, 4, 0, 0, 0, 0 },
                    written.Skip(written.Length - 37).ToArray());
            }
            finally
            {
                // Shutdown runs even when an assertion fails, so the next test can start the host
                // again.
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ASilentRecorderIsNotValidAndARefusedOpenKeepsNoAddresses()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // No reply to the connection test: not valid, no capture, and the test is not repeated.
                HwMgr.Devices.NonTransparentBridgeDevice.NamedChannel channel;
                // No replies are queued, so the connection test gets no answer.
                ConduantStorageArray silent = TestRecorder(hardwareManager, out channel);
                Assert.Empty(silent.GetCaptures());
                Assert.False(silent.ValidHardware);
                // 17 bytes is one call with one 4-byte integer argument: 7 header bytes plus 2, 4
                // and 4 for the argument's type, length and value. That is a single call, even
                // though both GetCaptures and ValidHardware were asked.
                Assert.Equal(17, channel.Written.Count);

                // The recorder answers the test but refuses the open (result code 5).
                ConduantStorageArray refused = TestRecorder(hardwareManager, out channel, Reply(0, new byte[] { 1 }), IntReply(3), IntReply(5));
                // After Setup, the refused open leaves both address and size at 0, while the
                // answered connection test still makes the hardware valid.
                refused.Setup(null);
                Assert.True(refused.ValidHardware);
                Assert.Equal(0u, refused.PhysicalRecorderAddress);
                Assert.Equal(0u, refused.PhysicalRecorderSize);

                // A directory read answered with an integer instead of a buffer is rejected.
                ConduantStorageArray mismatched = TestRecorder(hardwareManager, out channel, Reply(0, new byte[] { 1 }), IntReply(3), IntReply(0),
                    IntReply(0x1000), IntReply(0x2000), IntReply(0x3000), IntReply(8), IntReply(8), IntReply(0));
                // Set beside the next test's reply list, the eighth reply is where a type-3 buffer
                // goes; here it is IntReply(8), of type 0, so the type check throws.
                ArgumentException ex = Assert.Throws<ArgumentException>(() => mismatched.GetCaptures());
                Assert.Contains("Argument type mismatch", ex.Message);
                // The address from the fourth reply, 0x1000, is kept even though the later
                // directory read throws.
                Assert.Equal(0x1000u, mismatched.PhysicalRecorderAddress);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ARecorderThatRefusesTheOpenHasNoCaptures()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The recorder answers the test but refuses the open (result code 5).
                HwMgr.Devices.NonTransparentBridgeDevice.NamedChannel channel;
                ConduantStorageArray refused = TestRecorder(hardwareManager, out channel, Reply(0, new byte[] { 1 }), IntReply(3), IntReply(5));
                // A refused open yields an empty list, not an exception.
                Assert.Empty(refused.GetCaptures());
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ARecorderDirectoryHoldingAnotherTypeMakesNoObject()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // A user directory that another party wrote: the formatter's name, then a list of
                // numbers where the capture belongs.
                MemoryStream stream = new MemoryStream();
#pragma warning disable SYSLIB0011
                // The payload is a list of integers in BinaryFormatter's format, not a capture.
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, new List<int> { 1, 2 });
#pragma warning restore SYSLIB0011
                byte[] name = System.Text.Encoding.ASCII.GetBytes("BinaryFormatter");
                // The layout is the name length and the payload length as 4-byte integers in host
                // order (no network conversion here), then the name, then the payload. Here the
                // first four bytes hold 15, the length of "BinaryFormatter".
                byte[] directory = BitConverter.GetBytes(name.Length).Concat(BitConverter.GetBytes((int)stream.Length))
                    .Concat(name).Concat(stream.ToArray()).ToArray();
                HwMgr.Devices.NonTransparentBridgeDevice.NamedChannel channel;
                // The payload length, and then the directory as a type-3 buffer, take the places
                // that the integer 8s hold in the mismatched case of the previous test.
                ConduantStorageArray recorder = TestRecorder(hardwareManager, out channel, Reply(0, new byte[] { 1 }), IntReply(3), IntReply(0),
                    IntReply(0x1000), IntReply(0x2000), IntReply(0x3000), IntReply(directory.Length), Reply(3, directory), IntReply(0));
                // The wrong content surfaces from GetCaptures as a SerializationException rather
                // than as a list.
                Assert.Throws<System.Runtime.Serialization.SerializationException>(() => recorder.GetCaptures());
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        private static SacqIQConfig StreamingConfig(TriggerSource mark1, TriggerSource mark2)
        {
            // Streaming is switched on here; a caller that needs it off sets IQStreaming after the
            // call, as the last case of the mark test does.
            SacqIQConfig config = new SacqIQConfig();
            config.IQStreaming = IQStreamingState.On;
            config.TriggerConfig.StreamingMark1Setup.Source = mark1;
            config.TriggerConfig.StreamingMark2Setup.Source = mark2;
            return config;
        }

        [Fact]
        public void StreamingMarksTakeTheirSourcesAndTheVideoTriggerServesOneMarkOnly()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFStreamMarkRouter router = (FeldsparWBDIFStreamMarkRouter)hardwareManager.GetHardware("FeldsparWBDIFStreamMarkRouter", null);
                FeldsparWBDIFFastIOControl fastIO = (FeldsparWBDIFFastIOControl)hardwareManager.GetHardware("FeldsparWBDIFFastIOControl", null);

                // Immediate and magnitude marks on the second receiver channel.
                SacqIQConfig config = StreamingConfig(TriggerSource.Immediate, TriggerSource.Magnitude);
                // The second argument picks the receiver channel, 1 here. SetupMarks returns true
                // and writes both mark multiplexer latches.
                Assert.True(router.SetupMarks(config, 1, null));
                Assert.Equal(4ul, hardwareManager.GetLatch("WbdifFastIOMark1Mux").Value);
                Assert.Equal(2ul, hardwareManager.GetLatch("WbdifFastIOMark2Mux").Value);
                // The router writes the mark type back into the caller's config object.
                Assert.Equal(TriggerSource.FeldsparDSub2Adc, config.TriggerConfig.FeldsparMarkType);
                // ShutdownMarks turns both fast-IO marks off, so the next case starts from Off.
                Assert.True(router.ShutdownMarks(config));
                Assert.Equal(FeldsparWBDIFFastIOControl.MarkSource.Off, fastIO.FastIOMark1);
                Assert.Equal(FeldsparWBDIFFastIOControl.MarkSource.Off, fastIO.FastIOMark2);

                // Two magnitude marks: the first takes the video trigger, the second is turned off
                // and reported.
                int reports = HadsErrorBuilder.Instance.Reports.Count;
                config = StreamingConfig(TriggerSource.Magnitude, TriggerSource.Magnitude);
                // Setup still returns true even though one mark is refused. The report count taken
                // before it lets Skip(reports).Single() demand exactly one new report.
                Assert.True(router.SetupMarks(config, 0, null));
                Assert.Equal(FeldsparWBDIFFastIOControl.MarkSource.Mag, fastIO.FastIOMark1);
                Assert.Equal(FeldsparWBDIFFastIOControl.MarkSource.Off, fastIO.FastIOMark2);
                Assert.Equal(TriggerSource.FeldsparDSub2Main, config.TriggerConfig.FeldsparMarkType);
                Assert.Contains("video trigger is already in use", HadsErrorBuilder.Instance.Reports.Skip(reports).Single());

                // Without streaming the marks are left as they are.
                config = StreamingConfig(TriggerSource.ApbFMT, TriggerSource.Immediate);
                config.IQStreaming = IQStreamingState.Off;
                // Mark 1 still reads Mag, left over from the previous case, which shows this
                // set-up wrote nothing.
                Assert.True(router.SetupMarks(config, 0, null));
                Assert.Equal(FeldsparWBDIFFastIOControl.MarkSource.Mag, fastIO.FastIOMark1);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AHardbopStateIsReadAppliedAndRestoredOnTheReceiver()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ReceiverApiWrapper wrapper = (ReceiverApiWrapper)hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper", null);
                // The receiver API has to be instantiated for the wideband hardware type before
                // ReceiverApi is read.
                wrapper.InstantiateReceiverApi(Agilent.CommonBaseband.HWControl.HardwareType.Wideband);
                Agilent.CommonBaseband.HWControl.Receiver receiver = wrapper.ReceiverApi;
                receiver.Channels[1].SampleRate = 10e6;
                receiver.Channels[0].ChannelFilter.Bandwidth = 0.8;
                HardbopControl hardbop = (HardbopControl)TestHost.Construct("<Hardware><HardbopControl><Name>HardbopControl</Name></HardbopControl></Hardware>")[0];
                Agilent.SAPhysics.IQPairs.FeldsparHardbopControl control = new Agilent.SAPhysics.IQPairs.FeldsparHardbopControl();

                // The current state: each value setting of the receiver, per channel, the filters by
                // instance.
                hardbop.SetCurrentState(control, receiver);
                // Keys name a channel as ReceiverChannel.[n] and a filter as Filter.<name>[n],
                // with the setting after the final dot; SetCurrentState has to run before
                // ApplyNewState for the restore to have values.
                Assert.Equal(10e6, control.CurrentStateTable["ReceiverChannel.[1].SampleRate"]);
                Assert.Equal(0.8, control.CurrentStateTable["Filter.ChannelFilter[0].Bandwidth"]);

                // A new state sets a channel's rate and its filter's taps; the restore puts the
                // settings saved before the first change back.
                control.NewStateTable["ReceiverChannel.[1].SampleRate"] = 2.5e6;
                control.NewStateTable["Filter.ChannelFilter[0].Bandwidth"] = 0.5;
                // ApplyNewState writes the new table's values to the live receiver channel and
                // filter, as the two checks below read them from the receiver itself.
                hardbop.ApplyNewState(control, receiver);
                Assert.Equal(2.5e6, receiver.Channels[1].SampleRate);
                Assert.Equal(0.5, receiver.Channels[0].ChannelFilter.Bandwidth);
                // RestoreState is given the wrapper, not the control, yet brings back 10 MHz and
                // 0.8, the values from before ApplyNewState.
                hardbop.RestoreState(wrapper);
                Assert.Equal(10e6, receiver.Channels[1].SampleRate);
                Assert.Equal(0.8, receiver.Channels[0].ChannelFilter.Bandwidth);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        /// <summary>Runs the host's steps and gives their results.</summary>
        private const string Rtsa = "WBDIFRealTimeSAGenerator_0";
        /// <summary>
        /// Rtsa and Rx are prefixes for the step strings: the first is the generator instance, the
        /// second is the receiver API reached through its wrapper.
        /// </summary>
        private const string Rx = "FeldsparWBDIFReceiverApiWrapper.ReceiverApi";

        [Fact]
        public void ARealTimeHistogramFromTheStartRunsThroughTheGeneratorProtocolAndReadsTheReceiverMemory()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The board's FPGA image has the real-time engine; the histogram (8 frequency by 4
                // amplitude bins) that the engine gathered is in the receiver's channel 1 memory.
                Run(hardwareManager, Rx + ".RTSA.Available=True");
                // The board reports channel A's trigger armed.
                Assert.Equal(new[] { "True", "True", "True", "sacqReturnOK", "done", "sacqReturnOK" }, Run(hardwareManager,
                    Rtsa + ".SupportedAcquisition(@rtsaConfig)", Rtsa + ".EarlyConfigure(@rtsaConfig,@rtsaResult)",
                    Rtsa + ".LateConfigure(@abort)", Rtsa + ".SetupTrigger(@abort)", Rx + ".RaiseEvent(TriggerArmedA)", Rtsa + ".ArmTrigger(@abort)"));
                // The 32 values fill the 8 x 4 bins and come back unchanged as the histogram
                // buffer checked below.
                Run(hardwareManager, Rx + ".Channels[1].Put(0;0;0;25;0;0;25;0;0;0;0;25;25;0;0;0;0;0;0;25;0;0;25;0;0;0;0;25;25;0;0;0)");
                // Verify, retrieval and done run after the data is placed in memory, so retrieval
                // reads those values.
                Assert.Equal(new[] { "sacqReturnAUTOTRIGGERED", "True", "True" }, Run(hardwareManager,
                    Rtsa + ".VerifyTrigger(@abort)", Rtsa + ".AutoRetrieval(@abort)", Rtsa + ".DoneWithHw()"));

                // The ActualSamplePeriod checked after this, 8E-08 s, is 1 / 12.5 MHz, the rate
                // named in the comment that follows.
                Assert.Equal("[0, 0, 0, 25, 0, 0, 25, 0, 0, 0, 0, 25, 25, 0, 0, 0, 0, 0, 0, 25, 0, 0, 25, 0, 0, 0, 0, 25, 25, 0, 0, 0]",
                    HadsExample.Program.RunStep(hardwareManager, "@rtsaResult.HistogramSignal.Data.Buffer"));
                // The engine was set to the histogram's bins; each update takes the FFTs of 1 ms at
                // 512 new samples an FFT, 12.5 MHz (1.25 x the 10 MHz IF bandwidth): ceil(24.4) = 25.
                Assert.Equal(new[] { "8", "4", "25", "8E-08", "Normal" }, Run(hardwareManager, Rx + ".RTSA.FrequencyBins",
                    Rx + ".RTSA.AmplitudeBins", "@rtsaResult.HistogramFFTCounts", "@rtsaResult.ActualSamplePeriod", "@rtsaResult.HistogramEncoding"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithoutTheRealTimeOptionsTheRbwStopsAt10MHzAndAnImageWithoutTheEngineRefusesTheSetup()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // No RT2/FT2 option: the wide IF's real-time RBW limit is the 10 MHz band select filter.
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                // Every wide IF in the capabilities must report a limit of 1e7 Hz.
                Assert.All(capabilities.GetAllDifsByType(IFTypes.WideIF), dif => Assert.Equal(1e7, dif.MaxRTSARBW));

                // More overlap, more FFTs an update: 256 new samples an FFT give ceil(48.8) = 49.
                Run(hardwareManager, Rx + ".RTSA.Available=True", "@rtsaConfig.FFTOverlapPoints=768",
                    Rtsa + ".EarlyConfigure(@rtsaConfig,@rtsaResult)", Rtsa + ".LateConfigure(@abort)");
                // The update is still 1 ms at 12.5 MHz, which is 12,500 samples; 12,500 / 256 =
                // 48.8, rounded up to 49.
                Assert.Equal("49", HadsExample.Program.RunStep(hardwareManager, Rx + ".RTSA.NumFFTsPerUpdate"));

                // An FPGA image without the real-time engine: the receiver set-up refuses.
                Run(hardwareManager, Rx + ".RTSA.Available=False");
                // The earlier configuration stays in place and only the availability flag changes,
                // so this LateConfigure fails on that flag alone.
                Exception refused = Assert.ThrowsAny<Exception>(() => HadsExample.Program.RunStep(hardwareManager, Rtsa + ".LateConfigure(@abort)"));
                // The exact message text is compared, so any change to its wording fails here.
                Assert.Equal("DIF FPGA does not support RTSA", refused.Message);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnIqStreamFromTheStartPullsOnTheMeasurementTriggerAndGoesOnWhileMeasurementZeroIsIdle()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                const string stream = "WBDIFIQStreamGenerator";
                // The first pass of the stream ends at VerifyTrigger with AUTOTRIGGERED; later
                // passes go through VerifyNextTrigger with a pass number.
                Assert.Equal(new[] { "True", "True", "True", "sacqReturnOK", "done", "sacqReturnOK", "sacqReturnAUTOTRIGGERED" }, Run(hardwareManager,
                    stream + ".SupportedAcquisition(@streamConfig)", stream + ".EarlyConfigure(@streamConfig,@streamResult)",
                    stream + ".LateConfigure(@abort)", stream + ".SetupTrigger(@abort)", Rx + ".RaiseEvent(TriggerArmedA)",
                    stream + ".ArmTrigger(@abort)", stream + ".VerifyTrigger(@abort)"));

                // The data channel (RF) streams a bounded length, both channels off free run; the IF
                // channel triggers itself repeatedly to pull the data.
                Agilent.CommonBaseband.HWControl.Receiver receiver = ((ReceiverApiWrapper)hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper", null)).ReceiverApi;
                Agilent.CommonBaseband.HWControl.ReceiverChannel rf = receiver.Channels[Agilent.CommonBaseband.HWControl.ReceiverChannel.RF];
                Agilent.CommonBaseband.HWControl.ReceiverChannel pull = receiver.Channels[Agilent.CommonBaseband.HWControl.ReceiverChannel.IF];
                // The RF data channel must not be in continuous mode; that bounds the length it
                // streams.
                Assert.False(rf.ContinuousMode);
                Assert.False(rf.SyncFreeRun || pull.SyncFreeRun);
                Assert.Equal(Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerModes.Repetitive, pull.TriggerMode);
                Assert.Equal(Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.FreeRun, pull.TriggerSource);

                // Later passes: measurement 0 idle (3) re-arms, any other state ends the stream.
                receiver.RxFpga.Status.Meas0State = 3;
                // Meas0State is set directly on the receiver FPGA status before each pass is
                // verified.
                Assert.Equal("sacqReturnOK", HadsExample.Program.RunStep(hardwareManager, stream + ".VerifyNextTrigger(@abort,1)"));
                receiver.RxFpga.Status.Meas0State = 1;
                // State 1 is not idle, so pass 2 reports the acquisition already done instead of
                // re-arming.
                Assert.Equal("sacqReturnACQ_ALREADYDONE", HadsExample.Program.RunStep(hardwareManager, stream + ".VerifyNextTrigger(@abort,2)"));
                // DoneWithHw still returns true after the stream has ended.
                Assert.Equal("True", HadsExample.Program.RunStep(hardwareManager, stream + ".DoneWithHw()"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AHardwareFftFromTheStartSetsTheFrequencyDomainProcessorAndReadsTheSpectrumWords()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                const string fft = "WBDIFHardwareFFTGenerator";
                Assert.Equal(new[] { "True", "True", "True", "sacqReturnOK", "done", "sacqReturnOK" }, Run(hardwareManager,
                    fft + ".SupportedAcquisition(@fftConfig)", fft + ".EarlyConfigure(@fftConfig,@fftResult)",
                    fft + ".LateConfigure(@abort)", fft + ".SetupTrigger(@abort)", Rx + ".RaiseEvent(TriggerArmedA)", fft + ".ArmTrigger(@abort)"));

                // Channel 0 gives 512 complex spectrum points a block at 400/3 MHz through the
                // frequency-domain processor.
                Agilent.CommonBaseband.HWControl.Receiver receiver = ((ReceiverApiWrapper)hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper", null)).ReceiverApi;
                Assert.Equal(Agilent.CommonBaseband.HWControl.ReceiverChannel.DataTypes.Spectrum, receiver.Channels[0].OutputDataType);
                Assert.Equal(1, receiver.RxFpga.FreqDomain.FiltEn);
                // C0 must equal this exact coefficient value after set-up.
                Assert.Equal(-127213, receiver.RxFpga.FreqDomain.C0);

                // Eight words are placed in channel 0's memory; they come back unchanged as the
                // signal buffer.
                Run(hardwareManager, Rx + ".Channels[0].Put(100;-100;200;0;0;50;10;10)");
                Assert.Equal(new[] { "sacqReturnAUTOTRIGGERED", "True", "True" }, Run(hardwareManager,
                    fft + ".VerifyTrigger(@abort)", fft + ".AutoRetrieval(@abort)", fft + ".DoneWithHw()"));
                // AcquiredPoints reports the 512-point block, not the 8 words put in. The period
                // is 3 / 400 MHz = 7.5 ns, printed with the last-digit rounding of double
                // arithmetic.
                Assert.Equal(new[] { "[100, -100, 200, 0, 0, 50, 10, 10]", "512", "7.500000000000001E-09" }, Run(hardwareManager,
                    "@fftResult.Signal.Data.Buffer", "@fftResult.AcquiredPoints", "@fftResult.ActualSamplePeriod"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        /// <summary>
        /// Builds capture info in PvT buffer mode from a first slice, a slice count and the number
        /// of spill-over slices after the data.
        /// </summary>
        private static RtsaCaptureInfo Info(long firstSlice, long slices, long spillOver)
        {
            RtsaCaptureInfo info = new RtsaCaptureInfo();
            info.FirstPvTSlice = firstSlice;
            info.NumPvTSlices = slices;
            info.PvTSlicesSpillOver = spillOver;
            info.BufferMode = RtsaCaptureInfo.CaptureBufferMode.PvT;
            return info;
        }

        [Fact]
        public void CaptureRangesSortSpectrumFirstAndARecordSplitsIntoTheSectionsOfItsRanges()
        {
            RtsaCaptureInfo early = Info(100, 10, 2);
            RtsaCaptureInfo late = Info(115, 20, 0);
            RtsaCaptureRange earlyRange = new RtsaCaptureRange(early, false);
            // LastSlice is 100 + 10 - 1 = 109; EndingSlice adds the 2 spill-over slices, giving
            // 111.
            Assert.Equal(109, earlyRange.LastSlice);
            Assert.Equal(111, earlyRange.EndingSlice);

            // SortedList orders its keys by the ranges' own comparison, so the order of insertion
            // does not matter.
            SortedList<RtsaCaptureRange, RtsaCaptureInfo> list = new SortedList<RtsaCaptureRange, RtsaCaptureInfo>();
            list.Add(new RtsaCaptureRange(late, false), late);
            list.Add(earlyRange, early);
            list.Add(new RtsaCaptureRange(120, 130, true), new RtsaCaptureInfo());
            // The spectrum range sorts first, even though its slices, 120 to 130, come after both
            // PvT ranges.
            Assert.True(list.Keys[0].IsSpectrum);
            Assert.Equal(100, list.Keys[1].FirstSlice);
            Assert.Equal(115, list.Keys[2].FirstSlice);

            // Slices 105..119 of the PvT data: 105..109 from the first range, a one-slice gap for
            // each of 110..114 (the spill-over is not data), then 115..119 from the second.
            RtsaCaptureSectionIterator sections = new RtsaCaptureSectionIterator(105, 15, list, false);
            List<RtsaCaptureSection> found = new List<RtsaCaptureSection>();
            // Start and End are offsets within the 15 requested slices, and Slice is the absolute
            // slice where a section begins.
            while (sections.MoveNext())
                found.Add(sections.Current);
            Assert.Equal(7, found.Count);
            // The first section covers offsets 0 to 5, which are slices 105 to 109, and carries
            // the early range's info.
            Assert.Equal(new long[] { 0, 5, 105 }, new[] { found[0].Start, found[0].End, found[0].Slice });
            Assert.Same(early, found[0].Info);
            // Slices 110 to 114 each give their own one-slice null section rather than one merged
            // gap.
            Assert.True(found.Skip(1).Take(5).All(s => s.IsNull && s.End - s.Start == 1));
            // Offsets 10 to 15 are slices 115 to 119, which come from the late range.
            Assert.Equal(new long[] { 10, 15, 115 }, new[] { found[6].Start, found[6].End, found[6].Slice });
            Assert.Same(late, found[6].Info);
        }

        [Fact]
        public void ASliceBelowEveryRecordedTriggerTimeFindsNoTrigger()
        {
            SliceTimeInfo times = new SliceTimeInfo();
            times.SetMode(true, false);
            times.SetSliceTime(SliceTimeInfo.SliceType.Spectrogram, 3, 1000);
            // For slice 5, FindTrigger returns 3, the recorded trigger slice at or below the slice
            // asked for.
            Assert.Equal(3ul, times.FindTrigger(SliceTimeInfo.SliceType.Spectrogram, 5));
            // Slice 2 is below slice 3, and no PvT time is kept: no trigger is found for either.
            Assert.Equal(ulong.MaxValue, times.FindTrigger(SliceTimeInfo.SliceType.Spectrogram, 2));
            // ulong.MaxValue is the not-found result.
            Assert.Equal(ulong.MaxValue, times.FindTrigger(SliceTimeInfo.SliceType.PvT, 5));
        }
    }
}
