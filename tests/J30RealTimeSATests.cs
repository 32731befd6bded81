using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>J30: real-time spectrum analysis, IQ streaming marks and the stream-store recorder.</summary>
    public class J30RealTimeSATests
    {
        /// <summary>A reply argument of the recorder's remote calls: 16-bit type, 32-bit length, value (big-endian).</summary>
        private static byte[] Reply(short type, byte[] value)
        {
            return BitConverter.GetBytes(IPAddress.HostToNetworkOrder(type))
                .Concat(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value.Length)))
                .Concat(value).ToArray();
        }

        private static byte[] IntReply(int value)
        {
            return Reply(0, BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value)));
        }

        /// <summary>A recorder built on the tests' bridge, whose channel gets the replies handed in.</summary>
        private static ConduantStorageArray TestRecorder(HardwareManager hardwareManager, out HwMgr.Devices.NonTransparentBridgeDevice.NamedChannel channel, params byte[][] replies)
        {
            ConduantStorageArray recorder = (ConduantStorageArray)TestHost.Construct(
                "<Hardware><ConduantStorageArray><Name>TestRecorder</Name><DeviceName>TestRecorder</DeviceName></ConduantStorageArray></Hardware>")[0];
            recorder.Bind(hardwareManager);
            channel = ((HwMgr.Devices.NonTransparentBridgeDevice)HwMgr.HardwareManager.Instance.GetPciDeviceExtension("TestRecorder", "")).GetChannel("StreamStoreRpc");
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
                Assert.Equal("True", HadsExample.Program.RunStep(hardwareManager, "ConduantStorageArray.ValidHardware"));
                Assert.Equal("[Agilent.SAPhysics.CapturePlayback.Capture]", HadsExample.Program.RunStep(hardwareManager, "ConduantStorageArray.GetCaptures()"));
                Assert.Equal("2147483648", HadsExample.Program.RunStep(hardwareManager, "ConduantStorageArray.PhysicalRecorderAddress"));
                Assert.Equal("268435456", HadsExample.Program.RunStep(hardwareManager, "ConduantStorageArray.PhysicalRecorderSize"));

                // The calls as the recorder received them: a 0 byte, function, argument and reply
                // counts (16 bits each), then each argument as type, length and value, big-endian.
                byte[] written = ((HwMgr.Devices.NonTransparentBridgeDevice)HwMgr.HardwareManager.Instance.GetPciDeviceExtension("Recorder", ""))
                    .GetChannel("StreamStoreRpc").Written.ToArray();
                Assert.Equal(new byte[] { 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 4, 0, 0, 0, 1 }, written.Take(17).ToArray());
                Assert.Equal(new byte[] { 0, 0, 1, 0, 1, 0, 1, 0, 1, 0, 0, 0, 4, 0, 0, 0, 1 }, written.Skip(17).Take(17).ToArray());
                // The user directory read last: handle 7, length 161, offset 0.
                Assert.Equal(new byte[] { 0, 0, 6, 0, 3, 0, 1, 0, 0, 0, 0, 0, 4, 0, 0, 0, 7, 0, 1, 0, 0, 0, 4, 0, 0, 0, 161, 0, 1, 0, 0, 0, 4, 0, 0, 0, 0 },
                    written.Skip(written.Length - 37).ToArray());
            }
            finally
            {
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
                ConduantStorageArray silent = TestRecorder(hardwareManager, out channel);
                Assert.Empty(silent.GetCaptures());
                Assert.False(silent.ValidHardware);
                Assert.Equal(17, channel.Written.Count);

                // The recorder answers the test but refuses the open (result code 5).
                ConduantStorageArray refused = TestRecorder(hardwareManager, out channel, Reply(0, new byte[] { 1 }), IntReply(3), IntReply(5));
                refused.Setup(null);
                Assert.True(refused.ValidHardware);
                Assert.Equal(0u, refused.PhysicalRecorderAddress);
                Assert.Equal(0u, refused.PhysicalRecorderSize);

                // A directory read answered with an integer instead of a buffer is rejected.
                ConduantStorageArray mismatched = TestRecorder(hardwareManager, out channel, Reply(0, new byte[] { 1 }), IntReply(3), IntReply(0),
                    IntReply(0x1000), IntReply(0x2000), IntReply(0x3000), IntReply(8), IntReply(8), IntReply(0));
                ArgumentException ex = Assert.Throws<ArgumentException>(() => mismatched.GetCaptures());
                Assert.Contains("Argument type mismatch", ex.Message);
                Assert.Equal(0x1000u, mismatched.PhysicalRecorderAddress);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        private static SacqIQConfig StreamingConfig(TriggerSource mark1, TriggerSource mark2)
        {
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
                Assert.True(router.SetupMarks(config, 1, null));
                Assert.Equal(4ul, hardwareManager.GetLatch("WbdifFastIOMark1Mux").Value);
                Assert.Equal(2ul, hardwareManager.GetLatch("WbdifFastIOMark2Mux").Value);
                Assert.Equal(TriggerSource.FeldsparDSub2Adc, config.TriggerConfig.FeldsparMarkType);
                Assert.True(router.ShutdownMarks(config));
                Assert.Equal(FeldsparWBDIFFastIOControl.MarkSource.Off, fastIO.FastIOMark1);
                Assert.Equal(FeldsparWBDIFFastIOControl.MarkSource.Off, fastIO.FastIOMark2);

                // Two magnitude marks: the first takes the video trigger, the second is turned off
                // and reported.
                int reports = HadsErrorBuilder.Instance.Reports.Count;
                config = StreamingConfig(TriggerSource.Magnitude, TriggerSource.Magnitude);
                Assert.True(router.SetupMarks(config, 0, null));
                Assert.Equal(FeldsparWBDIFFastIOControl.MarkSource.Mag, fastIO.FastIOMark1);
                Assert.Equal(FeldsparWBDIFFastIOControl.MarkSource.Off, fastIO.FastIOMark2);
                Assert.Equal(TriggerSource.FeldsparDSub2Main, config.TriggerConfig.FeldsparMarkType);
                Assert.Contains("video trigger is already in use", HadsErrorBuilder.Instance.Reports.Skip(reports).Single());

                // Without streaming the marks are left as they are.
                config = StreamingConfig(TriggerSource.ApbFMT, TriggerSource.Immediate);
                config.IQStreaming = IQStreamingState.Off;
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
                wrapper.InstantiateReceiverApi(Agilent.CommonBaseband.HWControl.HardwareType.Wideband);
                Agilent.CommonBaseband.HWControl.Receiver receiver = wrapper.ReceiverApi;
                receiver.Channels[1].SampleRate = 10e6;
                receiver.Channels[0].ChannelFilter.Bandwidth = 0.8;
                HardbopControl hardbop = (HardbopControl)TestHost.Construct("<Hardware><HardbopControl><Name>HardbopControl</Name></HardbopControl></Hardware>")[0];
                Agilent.SAPhysics.IQPairs.FeldsparHardbopControl control = new Agilent.SAPhysics.IQPairs.FeldsparHardbopControl();

                // The current state: each value setting of the receiver, per channel, the filters by
                // instance.
                hardbop.SetCurrentState(control, receiver);
                Assert.Equal(10e6, control.CurrentStateTable["ReceiverChannel.[1].SampleRate"]);
                Assert.Equal(0.8, control.CurrentStateTable["Filter.ChannelFilter[0].Bandwidth"]);

                // A new state sets a channel's rate and its filter's taps; the restore puts the
                // settings saved before the first change back.
                control.NewStateTable["ReceiverChannel.[1].SampleRate"] = 2.5e6;
                control.NewStateTable["Filter.ChannelFilter[0].Bandwidth"] = 0.5;
                hardbop.ApplyNewState(control, receiver);
                Assert.Equal(2.5e6, receiver.Channels[1].SampleRate);
                Assert.Equal(0.5, receiver.Channels[0].ChannelFilter.Bandwidth);
                hardbop.RestoreState(wrapper);
                Assert.Equal(10e6, receiver.Channels[1].SampleRate);
                Assert.Equal(0.8, receiver.Channels[0].ChannelFilter.Bandwidth);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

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
            Assert.Equal(109, earlyRange.LastSlice);
            Assert.Equal(111, earlyRange.EndingSlice);

            SortedList<RtsaCaptureRange, RtsaCaptureInfo> list = new SortedList<RtsaCaptureRange, RtsaCaptureInfo>();
            list.Add(new RtsaCaptureRange(late, false), late);
            list.Add(earlyRange, early);
            list.Add(new RtsaCaptureRange(120, 130, true), new RtsaCaptureInfo());
            Assert.True(list.Keys[0].IsSpectrum);
            Assert.Equal(100, list.Keys[1].FirstSlice);
            Assert.Equal(115, list.Keys[2].FirstSlice);

            // Slices 105..119 of the PvT data: 105..109 from the first range, a one-slice gap for
            // each of 110..114 (the spill-over is not data), then 115..119 from the second.
            RtsaCaptureSectionIterator sections = new RtsaCaptureSectionIterator(105, 15, list, false);
            List<RtsaCaptureSection> found = new List<RtsaCaptureSection>();
            while (sections.MoveNext())
                found.Add(sections.Current);
            Assert.Equal(7, found.Count);
            Assert.Equal(new long[] { 0, 5, 105 }, new[] { found[0].Start, found[0].End, found[0].Slice });
            Assert.Same(early, found[0].Info);
            Assert.True(found.Skip(1).Take(5).All(s => s.IsNull && s.End - s.Start == 1));
            Assert.Equal(new long[] { 10, 15, 115 }, new[] { found[6].Start, found[6].End, found[6].Slice });
            Assert.Same(late, found[6].Info);
        }
    }
}
