/*
 * Exercises the wideband digitizer card's memory controller, its receiver and a second receiver
 * reached through its own driver, all from a freshly started hardware manager. The memory tests
 * feed the controller scripted readDimm answers through the running card script, building SPD
 * listings with Spd, and then check the timing latches and the reported module size. The receiver
 * tests set up IQ captures and read back the sample rate, the block settings and the words
 * delivered through the device port. Error reports pile up in the shared HadsErrorBuilder, so the
 * calibration test takes the count first and inspects only what comes after.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>
    /// The digitizer receivers, DMA and capture memory, on the wideband digitizer card of the start:
    /// its receiver sets up the capture memory from the DIMM's SPD (read by the card's readDimm tool) and
    /// its IQ captures; the samples come by DMA through the driver port.
    /// </summary>
    public class ReceiverDmaMemoryTests
    {
        /// <summary>
        /// The exact command line the card script answers; replacing its reply with Set changes the
        /// SPD listing the controller reads on its next set-up.
        /// </summary>
        private const string SpdCommand = "/flash/opt/feldspar/bin/readDimm -a 82 -r";

        /// <summary>
        /// Reads a latch through Get(ref) into a uint, the width these latches are asserted in.
        /// </summary>
        private static uint Latch(HardwareManager hardwareManager, string name)
        {
            uint value = 0;
            hardwareManager.GetLatch(name).Get(ref value);
            return value;
        }

        /// <summary>The readDimm listing of 64 SPD bytes: "index: hex" per line.</summary>
        private static string Spd(Action<byte[]> change)
        {
            // Starts from 64 zero bytes and copies the 43-byte known prefix over the front,
            // leaving the remaining bytes zero.
            byte[] spd = new byte[64];
            byte[] known = { 0x80, 0x08, 0x08, 0x0E, 0x0A, 0x60, 0x40, 0x00, 0x05, 0x30, 0x45, 0x00, 0x82, 0x08, 0x00, 0x00, 0x0C, 0x08, 0x38, 0x00,
                0x02, 0x00, 0x03, 0x3D, 0x50, 0x50, 0x60, 0x3C, 0x1E, 0x3C, 0x2D, 0x02, 0x20, 0x27, 0x10, 0x17, 0x3C, 0x1E, 0x1E, 0x00, 0x06, 0x3C, 0x7F };
            known.CopyTo(spd, 0);
            spd[62] = 0x12;
            // Byte 63 is the checksum: the sum of bytes 0 to 62, cut to its low byte by the cast,
            // so it has to be computed after byte 62 is set.
            spd[63] = (byte)spd.Take(63).Sum(b => b);
            // The caller's change runs after the checksum, so altering any of bytes 0 to 62 leaves
            // a mismatched checksum unless byte 63 is changed to match.
            change(spd);
            // Each line is the two-digit decimal index, a colon and two hex digits, such as "00:
            // 80", joined by newlines.
            return string.Join("\n", spd.Select((b, i) => i.ToString("D2") + ": " + b.ToString("X2")));
        }

        [Fact]
        public void TheStartSetsUpTheCaptureMemoryFromTheSpdAndAnIqCaptureWhoseSamplesComeByDma()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The card's 2 GB DDR2 module at the memory controller's 200 MHz: tRAS 45 ns = 9 clocks,
                // tRC 60 ns = 12, tRFC 127 ns = 26, refresh code 2 = half of 3125 clocks, CAS latency 5.
                FeldsparWBDIFMemoryController memory = (FeldsparWBDIFMemoryController)hardwareManager.GetHardware("FeldsparWBDIFMemoryController", null);
                Assert.Equal(2048ul, memory.AvailableMemoryInMegaBytes);
                // The values follow the order of the names, each read from latch WBDIFMemCtrl plus
                // that name; 127 ns at 200 MHz is 25.4 clocks and becomes 26, rounded up, while
                // 3125 / 2 = 1562.5 becomes 1562.
                Assert.Equal(new uint[] { 9, 12, 26, 1562, 5, 28, 8, 3, 1 },
                    new[] { "tRAS", "tRC", "tRFC", "RefPeriod", "CASlat", "tXSNR", "tFAW", "RTT", "SetupEnable" }.Select(n => Latch(hardwareManager, "WBDIFMemCtrl" + n)));
                // The digital IF memory is refreshed every 15.625 us: 1406 clocks of the 90 MHz memory clock.
                Assert.Equal(1406u, Latch(hardwareManager, "DifMemCtrlRefPeriod"));

                FeldsparWBDIFReceiver receiver = (FeldsparWBDIFReceiver)hardwareManager.GetHardware("FeldsparWBDIFReceiver", null);
                // 40 MHz of IF bandwidth gives a 50 MHz sample rate, 1.25 times the bandwidth, and
                // a 4096-point block with automatic data output.
                SacqIQConfig config = new SacqIQConfig { AcquisitionPoints = 4096, IfBw = 40e6 };
                Assert.True(receiver.SetupReceiver(config));
                ReceiverChannel channel = receiver.ReceiverApi.ReceiverApi.Channels[0];
                Assert.Equal(50e6, receiver.ReceiverApi.GetSampleRate(0));
                Assert.Equal(4096, channel.BlockSize);
                Assert.True(channel.AutoDataOutput);

                int[] samples = new int[4];
                // Four words are read from the device port at the target built from 1, 2 and 0 and
                // compared as raw ints; the last needs unchecked because as unsigned hex it
                // exceeds int.MaxValue.
                receiver.ReceiverApi.DevicePort.Read(Port.BuildTarget(1, 2, 0), 4, samples);
                Assert.Equal(new[] { 0x00007FFF, 0x7FFF0000, 0x00008001, unchecked((int)0x80010000) }, samples);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnSpdWithABadChecksumIsRejectedAndABlankOneMeansA256MegabyteModule()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFMemoryController memory = (FeldsparWBDIFMemoryController)hardwareManager.GetHardware("FeldsparWBDIFMemoryController", null);
                HadsExample.CardScript card = HadsExample.CardScript.Running["WbdifBridge"];
                // tRAS is zeroed first so the asserts can tell whether set-up wrote the timing
                // latches.
                hardwareManager.GetLatch("WBDIFMemCtrltRAS").Set(0u);

                // Byte 30 changes after the checksum was computed, so the checksum fails; set-up
                // throws that message and tRAS is still 0, so the check comes before any timing
                // write.
                card.Set(SpdCommand, Spd(spd => spd[30] = 0x3C), 0);
                Exception ex = Assert.Throws<Exception>(() => memory.SetupMemoryController());
                Assert.Equal("SPD EPROM Checksum error", ex.Message);
                Assert.Equal(0u, Latch(hardwareManager, "WBDIFMemCtrltRAS"));

                // Bytes 17, 18 and the checksum are zeroed; this listing is accepted, the module
                // is read as 256 MB and tRAS stays 0.
                card.Set(SpdCommand, Spd(spd => { spd[17] = 0; spd[18] = 0; spd[63] = 0; }), 0);
                memory.SetupMemoryController();
                Assert.Equal(256ul, memory.AvailableMemoryInMegaBytes);
                Assert.Equal(0u, Latch(hardwareManager, "WBDIFMemCtrltRAS"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheMemoryControllerNeedsReadDimm111AndRetriesItsInitUntilTheDqCalibrationIsDone()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                HadsExample.CardScript.Running["WbdifBridge"].Set("/flash/opt/feldspar/bin/readDimm -a 82 -v", "readDimm version A.1.1.0", 0);
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(TestHost.Dir, "hardware.Example.xml"));
                // A second controller is built from the memory controller element of the example
                // hardware file and bound to the running manager, so the started controller is
                // left as it was.
                FeldsparWBDIFMemoryController old = (FeldsparWBDIFMemoryController)TestHost.Construct("<Hardware>" + doc.SelectSingleNode("//FeldsparWBDIFMemoryController").OuterXml + "</Hardware>")[0];
                old.Bind(hardwareManager);
                // SetupEnable is cleared first so it shows whether this controller's set-up or
                // init writes it; it stays 0, and the controller reports 0 MB.
                hardwareManager.GetLatch("WBDIFMemCtrlSetupEnable").Set(0u);
                old.SetupMemoryController();
                old.InitMemCtrl(true);
                Assert.Equal(0ul, old.AvailableMemoryInMegaBytes);
                Assert.Equal(0u, Latch(hardwareManager, "WBDIFMemCtrlSetupEnable"));

                // With the DQ calibration monitor on, an unfinished calibration is tried ten times and
                // then reported; a finished one passes at once.
                FeldsparWBDIFMemoryController memory = (FeldsparWBDIFMemoryController)hardwareManager.GetHardware("FeldsparWBDIFMemoryController", null);
                // The report count is taken first so only reports added afterwards are inspected;
                // Single demands exactly one.
                int reports = HadsErrorBuilder.Instance.Reports.Count;
                memory.InitMemCtrl(true);
                Assert.Contains("Memory DQ cal did not finish properly", HadsErrorBuilder.Instance.Reports.Skip(reports).Single());
                // With DqCalDone set, init passes without a report, so the count stays one above
                // the start, and SetupEnable reads 1.
                hardwareManager.GetLatch("WBDIFMemCtrlDqCalDone").Set(1u);
                memory.InitMemCtrl(true);
                Assert.Equal(reports + 1, HadsErrorBuilder.Instance.Reports.Count);
                Assert.Equal(1u, Latch(hardwareManager, "WBDIFMemCtrlSetupEnable"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheReceiverRateIsTheIfBandwidthOversampledUpToTheSandboxClock()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FeldsparWBDIFReceiver receiver = (FeldsparWBDIFReceiver)hardwareManager.GetHardware("FeldsparWBDIFReceiver", null);
                ReceiverChannel channel = receiver.ReceiverApi.ReceiverApi.Channels[0];
                // 1.25 times 400 MHz would be 500 MHz, but the rate is held at 200 MHz, and the
                // 1024 points take one block per capture.
                Assert.True(receiver.SetupReceiver(new SacqIQConfig { AcquisitionPoints = 1024, IfBw = 400e6 }));
                Assert.Equal(200e6, receiver.ReceiverApi.GetSampleRate(0));
                Assert.Equal(1, channel.BlocksPerCapture);
                // No IF bandwidth: the rate given by the sample time.
                Assert.True(receiver.SetupReceiver(new SacqIQConfig { AcquisitionPoints = 1024, IfBw = 0, SampleTime = 1e-7 }));
                // 1 / 1e-7 s = 10 MHz; the comparison is to three decimal places because the rate
                // comes out of a division.
                Assert.Equal(10e6, receiver.ReceiverApi.GetSampleRate(0), 3);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheScarletReceiverOpensItsDriverAndReadsItsRegistersAndSystemMonitor()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // Bind opened \\.\ScarletDIF; the system monitor's temperature word 0x9C40 is
                // 501.37 * 40000 / 65536 - 273.67 = 32.34 degrees. Its set-up keeps the config; no
                // data moves.
                string[] results = TestHost.Run(hardwareManager, "ScarletDIFReceiver.ValidHardware", "ScarletDIFReceiver.FPGARevision",
                    "ScarletDIFReceiver.DateCode", "ScarletDIFReceiver.SetupReceiver(@adcConfig)", "ScarletDIFReceiver.GetData(null,16,true,@abort)",
                    "ScarletDIFReceiver.ScarletDIFTemperature");
                Assert.Equal(new[] { "True", "258", "539166229", "True", "False" }, results.Take(5));
                // The temperature text is parsed with the invariant culture so its decimal point
                // reads the same under any machine locale.
                Assert.Equal(32.342, double.Parse(results[5], System.Globalization.CultureInfo.InvariantCulture), 3);

                // A driver that does not open leaves the receiver without hardware.
                ScarletDIFReceiver receiver = (ScarletDIFReceiver)hardwareManager.GetHardware("ScarletDIFReceiver", null);
                // Rebinding with a driver name that does not open clears ValidHardware, and
                // GetData then returns false.
                receiver.DriverName = "none";
                receiver.Bind(hardwareManager);
                Assert.False(receiver.ValidHardware);
                Assert.False(receiver.GetData(null, 16, true, null));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
