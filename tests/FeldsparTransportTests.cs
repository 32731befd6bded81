using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using HADS;
using HwMgr.Devices;
using Xunit;

namespace HadsTests
{
    /// <summary>
    /// The wideband digitizer card's transport over its PCIe bridge: register and FIFO ports, event
    /// channel, remote shell and file transfer, syslog relay, hot plug, primary and secondary cards. The
    /// start plays the card's shell from card.Example.xml; the tests play the card's other channels.
    /// </summary>
    public class FeldsparTransportTests
    {
        private static readonly uint ChannelA = Port.BuildTarget(1, 2, 0);
        private static readonly uint ChannelB = Port.BuildTarget(1, 3, 0);

        private static NonTransparentBridgeDevice Bridge()
        {
            return (NonTransparentBridgeDevice)HwMgr.HardwareManager.Instance.GetPciDeviceExtension("WbdifBridge", "");
        }

        private static FeldsparWBDIFDriverPort PortOf(HardwareManager hardwareManager)
        {
            return (FeldsparWBDIFDriverPort)((ReceiverApiWrapper)hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper", null)).DevicePort;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        [Fact]
        public void TheStartRunsShellCommandsOnTheCardAndRegisterAccessThroughThePort()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFUtil util = (FeldsparWBDIFUtil)hardwareManager.GetHardware("FeldsparWBDIFUtil", null);
                Assert.Equal(2048ul << 20, util.CaptureMemorySize);
                Assert.Equal(512ul << 20, util.CPUMemorySize);
                Assert.Equal(1u, util.getCurrentFpgaImage());
                // The remote exit status comes back: image 3 is not installed on the card.
                Assert.Equal(0, util.loadFpgaImage(2));
                Assert.Equal(1, util.loadFpgaImage(3));
                System.Collections.ArrayList images = util.getInstalledFpgaImages();
                Assert.Equal(new[] { "ADSP_WBIF_SPECAN", "ADSP_WBIF_RTSA" }, images.Cast<System.Collections.Hashtable>().Select(h => (string)h["DesignName"]));
                Assert.StartsWith("date -s ", HadsExample.CardScript.Running["WbdifBridge"].Commands[0]);

                // A register write and read through the driver port land in the receiver's register block.
                FeldsparWBDIFDriverPort port = PortOf(hardwareManager);
                port.WriteRegister(Port.BuildTarget(1, 0, 0x104), 0x55);
                Assert.Equal(0x55, port.ReadRegister(Port.BuildTarget(1, 0, 0x104)));
                uint[] control = new uint[2];
                hardwareManager.GetLatch("WBDIFRxControlRegisters").Get(2, control, 0);
                Assert.Equal(0x55u, control[1]);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void RegistersResolveOnlyInsideARegisterBlockAndWritesGoOnlyToTheReceiverOrSourceCrossbar()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFDriverPort port = PortOf(hardwareManager);
                Exception ex = Assert.Throws<Exception>(() => port.ReadRegister(Port.BuildTarget(1, 1, 0)));
                Assert.Contains("invalid latch index", ex.Message);
                // Crossbar 2 is neither receiver nor source: the write is dropped without an error.
                port.WriteRegister(Port.BuildTarget(2, 0, 0x20), 7);
                Assert.Equal(0, port.ReadRegister(Port.BuildTarget(1, 0, 0x20)));
                // Configured for the source, the same register is reached through crossbar 3.
                port.ConfigureForSource();
                port.WriteRegister(Port.BuildTarget(3, 0, 0x20), 9);
                Assert.Equal(9, port.ReadRegister(Port.BuildTarget(3, 0, 0x20)));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheFifosOfTheDataChannelsCarryTheCardsWordsAndOtherTargetsAreLeftAlone()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFDriverPort port = PortOf(hardwareManager);
                // The start's card put its capture into channel A.
                int[] capture = new int[8];
                port.Read(ChannelA, 8, capture);
                Assert.Equal(new[] { 0x7FFF, 0x7FFF0000 }, capture.Take(2));

                Bridge().CardWriteData(1, new[] { 11, 12, 13, 14 });
                Assert.Equal(16u, port.CheckFifo(ChannelB, 0, null));
                int[] buffer = new int[4];
                port.ReadFifo(ChannelB, 2, buffer, 1, 0, null);
                port.FlushFifo(ChannelB, 1, 0, null);
                port.ReadFifo(ChannelB, 1, buffer, 3, 0, null);
                Assert.Equal(new[] { 0, 11, 12, 14 }, buffer);

                // Not a data channel: nothing is read. An empty channel times out.
                port.ReadFifo(Port.BuildTarget(1, 4, 0), 1, buffer, 0, 0, null);
                Assert.Equal(0, buffer[0]);
                Assert.Throws<Agilent.CommonBaseband.HWControl.TimeoutException>(() => port.ReadFifo(ChannelB, 1, buffer, 0, 10, null));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnEventWordFromTheCardWakesItsWaitAndTheGeneratedEventsAreClearedByRegister()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFDriverPort port = PortOf(hardwareManager);
                NonTransparentBridgeDevice.NonTransparentBridgeChannel events = Bridge().CardChannel("feldsparReceiver-event");

                // A poll subscribes the events of the mask: the card gets the growing interrupt mask,
                // the reserved low nibble cleared, after the channel's opening message.
                Assert.Equal(0, port.WaitForEvent(0x10, 0, null));
                byte[] masks = events.CardRead(1000);
                int[] words = Enumerable.Range(0, masks.Length / 4).Select(i => BitConverter.ToInt32(masks, 4 * i)).ToArray();
                Assert.All(words, w => Assert.Equal(0, w & 0xF));
                Assert.Equal(0x10, words[0]);
                Assert.Equal(new[] { 1 }, events.OutOfBand);

                events.CardWrite(BitConverter.GetBytes(0x10));
                Assert.Equal(0x10, port.WaitForEvent(0x10, 2000, null));
                // The word goes to every subscription of its bit; once it is delivered, clearing resets the waits.
                Thread.Sleep(100);
                port.ClearEvents(0x10);
                Assert.Throws<Agilent.CommonBaseband.HWControl.TimeoutException>(() => port.WaitForEvent(0x10, 20, null));
                using (ManualResetEvent abort = new ManualResetEvent(true))
                    Assert.Throws<AbortException>(() => port.WaitForEvent(0x10, 1000, abort));

                // Either generated event (bits 5 and 6) clears both through the event clear register.
                port.ClearEvents(0x40);
                Assert.Equal(0x60, port.ReadRegister(Port.BuildTarget(1, 0, 0x18)));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AShellCommandTheCardDoesNotAnswerOrThatIsTooLongFails()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFUtil util = (FeldsparWBDIFUtil)hardwareManager.GetHardware("FeldsparWBDIFUtil", null);
                HadsExample.CardScript card = HadsExample.CardScript.Running["WbdifBridge"];
                int sent = card.Commands.Count;
                StringBuilder reply = new StringBuilder();
                Assert.Equal(-1, util.SendCommand("/bin/unknown", reply, 100));
                Assert.Equal(-1, util.SendCommand(new string('x', 122), reply, 100));
                Assert.Equal("", reply.ToString());
                Thread.Sleep(100);
                Assert.Equal(new[] { "/bin/unknown" }, card.Commands.Skip(sent));

                // Without its readDimm answer the capture memory size is the 2 GB default.
                card.Set("/flash/opt/feldspar/bin/readDimm -a 82", "many", 0);
                Assert.Equal(2048ul << 20, util.CaptureMemorySize);
                card.Set("/flash/opt/feldspar/bin/readDimm -a 82", "4096MB", 0);
                Assert.Equal(4096ul << 20, util.CaptureMemorySize);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AShellCommandWhoseReplyDoesNotEndInTimeFails()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFUtil util = (FeldsparWBDIFUtil)hardwareManager.GetHardware("FeldsparWBDIFUtil", null);
                // The card names a pipe and sends part of the output, but the command does not exit.
                Bridge().CardChannel("hostShell-control").CardWrite("pipeSlow\n");
                Bridge().CardChannel("pipeSlow").CardWrite("20");
                Assert.Equal(-1, util.SendCommand("/bin/slow", new StringBuilder(), 100));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void FilesGoToTheCardWholeInBlocksAndAFileSentWithEndOfMessageWaitsForTheCopy()
        {
            HardwareManager hardwareManager = TestHost.Start();
            string local = Path.GetTempFileName();
            try
            {
                FeldsparWBDIFUtil util = (FeldsparWBDIFUtil)hardwareManager.GetHardware("FeldsparWBDIFUtil", null);
                HadsExample.CardScript card = HadsExample.CardScript.Running["WbdifBridge"];
                Assert.True(util.SendBytesToFile(new byte[] { 1, 2, 3 }, "/tmp/bytes"));
                WaitUntil(() => { lock (card.Files) return card.Files.ContainsKey("/tmp/bytes") && card.Files["/tmp/bytes"].Length == 3; });

                byte[] content = Enumerable.Range(0, 1300).Select(i => (byte)i).ToArray();
                File.WriteAllBytes(local, content);
                Assert.True(util.SendFile(local, "/tmp/fpga.bit"));
                lock (card.Files)
                    Assert.Equal(content, card.Files["/tmp/fpga.bit"]);
            }
            finally
            {
                File.Delete(local);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AFileTheCardFailsToWriteIsNotReportedAsSent()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFUtil util = (FeldsparWBDIFUtil)hardwareManager.GetHardware("FeldsparWBDIFUtil", null);
                // The card names a pipe whose copy exits with status 1 (the write failed).
                Bridge().CardChannel("pipeFull").CardExit(1);
                Bridge().CardChannel("hostShell-control").CardWrite("pipeFull\n");
                Assert.False(util.SendFile(Path.Combine(TestHost.Dir, "firmware", "fpga.xsvf"), "/tmp/fpga.bit"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheSyslogRelayTakesWholeRecordsOffTheChannelWhereTheSystemHasNoEventLog()
        {
            // The relay runs for the first card utility of the process; this start's is made the first.
            FeldsparWBDIFUtil.instanceCount = 0;
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The start's card sent one record (card.Example.xml); the relay takes it off the channel.
                HadsExample.CardScript card = HadsExample.CardScript.Running["WbdifBridge"];
                Assert.Equal(new[] { "syslog-relay" }, card.Records);
                WaitUntil(() => card.Unread("syslog-relay") == 0);
                NonTransparentBridgeDevice.NonTransparentBridgeChannel log = Bridge().CardChannel("syslog-relay");
                // An error record of 1300 bytes (read in pieces of 512) and a warning of 5 bytes.
                log.CardWrite(new byte[] { 3 }.Concat(BitConverter.GetBytes(1300)).Concat(Enumerable.Repeat((byte)'e', 1300)).ToArray());
                log.CardWrite(new byte[] { 4 }.Concat(BitConverter.GetBytes(5)).Concat(Encoding.ASCII.GetBytes("warn!")).ToArray());
                // Nothing is left unread: on this system the entries cannot be written and are dropped.
                WaitUntil(() => log.Unread == 0);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AHotPlugMessageOfTheCardIsParsedAndNotified()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFHotPlugMonitor monitor = (FeldsparWBDIFHotPlugMonitor)hardwareManager.GetHardware("FeldsparWBDIFHotPlugMonitor", null);
                // The start's card reported its removal (card.Example.xml); the host's callback gets it.
                lock (HadsExample.Callbacks.Calls)
                    HadsExample.Callbacks.Calls.Clear();
                TestHost.Run(hardwareManager, "FeldsparWBDIFHotPlugMonitor.Monitor(HotPlug)");
                WaitUntil(() => { lock (HadsExample.Callbacks.Calls) return HadsExample.Callbacks.Calls.Count == 1; });
                Assert.Equal("HotPlug(remove,103C,1A2B,0b4000,8086,1234,PciNTB)", HadsExample.Callbacks.Calls[0]);
                // Monitoring goes on: the next message is parsed and notified too.
                Bridge().CardChannel("hotplug").CardWrite("NTB hotplug:add 103C 1A2B 0b4000 8086 1235");
                WaitUntil(() => { lock (HadsExample.Callbacks.Calls) return HadsExample.Callbacks.Calls.Count == 2; });
                Assert.Equal(new[] { "add", "1235" }, new[] { monitor.Action, monitor.Device });
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheExtensionChannelAsksForTheStreamMarksAndSwitchesTheirInterrupts()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFExtensionChannel extension = (FeldsparWBDIFExtensionChannel)hardwareManager.GetHardware("FeldsparWBDIFExtensionChannel", null);
                NonTransparentBridgeDevice bridge = Bridge();
                bridge.Channel.CardWrite(new byte[] { 0, 1 });
                bool mark1, mark2;
                extension.GetStreamMarks(out mark1, out mark2);
                Assert.False(mark1);
                Assert.True(mark2);
                extension.EnableMarks();
                extension.DisableMarks();
                Assert.Equal(new byte[] { 0x40, 0 }, bridge.Written[bridge.Written.Count - 3]);
                Assert.Equal(new byte[] { 0x41, 1, 1 }, bridge.Written[bridge.Written.Count - 2]);
                Assert.Equal(new byte[] { 0x41, 1, 0 }, bridge.Written[bridge.Written.Count - 1]);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ThePrimaryCardComesFirstByItsIdEepromOrByWhatItsShellSays()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFUtil util = (FeldsparWBDIFUtil)hardwareManager.GetHardware("FeldsparWBDIFUtil", null);
                // The card's ID EEPROM (slot 0) says secondary, then primary; anything else is unknown.
                util.DifType = "Secondary";
                Assert.Equal("Secondary", util.DifType);
                util.DifType = "none";
                Assert.Equal("Unknown", util.DifType);
                util.DifType = "Primary";

                // Slot 0 is primary: it keeps object suffix 0 and slot 1 (erased EEPROM) gets 1.
                FeldsparWBDIFSelector selector = new FeldsparWBDIFSelector("WbdifIdEeprom");
                List<string> boards = new List<string> { "Wbdif_0", "Wbdif_1" };
                Func<int[], string[]> suffixes = list => selector.GetSuffixes(boards, list).Select(i => i.BoardIndex + ":" + i.LatchSuffix + ":" + i.LHWOSuffix).ToArray();
                Assert.Equal(new[] { "0:0:0", "1:1:1" }, suffixes(new[] { 0, 1 }));
                // Without a primary the last card is put first; a single card is suffix 0 unread.
                util.DifType = "Secondary";
                Assert.Equal(new[] { "1:1:0", "0:0:1" }, suffixes(new[] { 0, 1 }));
                Assert.Equal(new[] { "0:0:0" }, suffixes(new[] { 1 }));

                // The comparer asks the card's shell (boardInfo -c says 1: primary); an object without a
                // card is not primary.
                LogicalMeasHW other = hardwareManager.GetHardware("MechAtten2", null);
                FeldsparWBDIFComparer comparer = new FeldsparWBDIFComparer();
                Assert.Equal(-1, comparer.Compare(util, other));
                Assert.Equal(1, comparer.Compare(other, util));
                Assert.Equal(0, comparer.Compare(other, other));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheCardThatReportsIsPrimaryAndTheSorterPutsItFirstOnceTheDataReceiverIsUp()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.DualWbdif.xml");
            Func<int, byte> idEeprom = slot =>
            {
                byte[] data = new byte[4];
                HwMgr.HardwareManager.Instance.GetEepromLatch("DualWbdifIdEeprom_" + slot).Get(4, data, 0);
                return data[0];
            };
            try
            {
                TestHost.Run(hardwareManager, "DualWbdifReceiverApiWrapper_0.InstantiateReceiverApi(Wideband)",
                    "DualWbdifReceiverApiWrapper_1.InstantiateReceiverApi(Wideband)", "DualWbdifReceiverApiWrapper_1.ReceiverApi.RaiseEvent(NoOverloadStatusChanged)");
                // Nothing is sorted while the AIF255 data receiver is down.
                TestHost.Run(hardwareManager, "FeldsparDualWBDIFSorter.FindPrimary()");
                Assert.Equal(0xFF, idEeprom(0));

                HadsErrorBuilder.Instance.Clear();
                TestHost.Run(hardwareManager, "Aif255DataReceiver.Initialize()", "FeldsparDualWBDIFSorter.FindPrimary()");
                // The card in slot 1 reported its overload status: it is primary, and object _0 now.
                Assert.Equal((byte)'S', idEeprom(0));
                Assert.Equal((byte)'P', idEeprom(1));
                Assert.Equal(new[] { "1", "0" }, TestHost.Run(hardwareManager,
                    "DualWbdifReceiverApiWrapper_0.HardwareSuffix", "DualWbdifReceiverApiWrapper_1.HardwareSuffix"));
                // The sort had the objects bound again, so the next initialisation re-initialises those
                // that asked for it (the licence reporter warns again).
                Assert.Empty(HadsErrorBuilder.Instance.ConstructionReports);
                TestHost.Run(hardwareManager, "HardwareManager.InitHardware()");
                Assert.Single(HadsErrorBuilder.Instance.ConstructionReports);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
