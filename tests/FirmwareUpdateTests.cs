/*
 * Tests firmware programming end to end: XSVF files played onto the FPGA board's JTAG port, whose
 * recorded shifts are then checked, the XSVF handler's failure paths and the ILB bus they must
 * release, T2 FPGA images stored in on-disk slots and loaded into reconfiguration latches, and
 * PSoC hex files parsed and programmed over a four-device chain. Each test starts the hardware
 * host with TestHost.Start and shuts it down in finally. The static helpers reach latches through
 * the HardwareManager singleton, so they only work between a start and its shutdown.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Program FPGA/CPLD/PROM/PSoC firmware from a file.</summary>
    public class FirmwareUpdateTests
    {
        /// <summary>
        /// Looks up the named EEPROM latch on the running host and casts it to the JTAG port, which
        /// records every shift in Shifted and holds the chain's devices.
        /// </summary>
        private static HwMgr.Latches.JtagPort Port(string name)
        {
            return (HwMgr.Latches.JtagPort)HwMgr.HardwareManager.Instance.GetEepromLatch(name);
        }

        /// <summary>
        /// Turns each recorded shift into text such as "Set 8 bits: 00 03", so a whole JTAG
        /// sequence can be compared as one string array.
        /// </summary>
        private static string[] Shifted(string name)
        {
            return Port(name).Shifted.Select(t => t.ToString()).ToArray();
        }

        /// <summary>
        /// Firmware fixtures live in a firmware folder under the test host's directory.
        /// </summary>
        private static string Firmware(string file)
        {
            return Path.Combine(TestHost.Dir, "firmware", file);
        }

        /// <summary>Writes an .xsvf file of the given bytes and gives its path.</summary>
        private static string Xsvf(params byte[] bytes)
        {
            // A GUID in the name keeps files from separate tests, or from repeated runs, from
            // overwriting each other.
            string path = Path.Combine(Path.GetTempPath(), "hads-test-" + Guid.NewGuid().ToString("N") + ".xsvf");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void AnFpgaBoardOnAJtagBusIsProgrammedFromAnXsvfFile()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FPGAUpdate fpga = (FPGAUpdate)hardwareManager.GetHardware("FpgaUpdate_1A03", null);
                // The board reports that it can be programmed, and its control code version,
                // before any update runs.
                Assert.True(fpga.IsProgramable());
                Assert.Equal(0x0100, fpga.ControlCodeVersion);

                // The whole file is run at once; the expected list that follows is the complete
                // set of shifts the port recorded, from its reset to its final release.
                fpga.UpdateAssembly(Firmware("fpga.xsvf"));

                // Reset, then the 8-bit instruction 0xFE and the 32-bit data 0x12345678 (its last bit
                // with the exit from the shift), each scan followed by Update and Run-Test/Idle.
                Assert.Equal(new[]
                {
                    "Set 0 bits: 00",
                    "Set 8 bits: 00 03", "Set 3 bits: 00 03", "Set 1 bits: 00 01", "Set 2 bits: 00 03", "Set 2 bits: 00 01",
                    "Get 7 bits: 01 03 FE 01",
                    "Set 1 bits: 00 03", "Set 1 bits: 00 01",
                    "Set 1 bits: 00 03", "Set 2 bits: 00 01",
                    "Get 31 bits: 00 03 12 34 56 78 01",
                    "Set 1 bits: 00 03", "Set 1 bits: 00 01",
                    "Set 0 bits: 00",
                }, Shifted("FpgaJtagPort"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnXsvfCommentIsSkippedWithItsTextUpToTheZeroByte()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The test has no assertion: it passes if the comment's text and terminator are
                // consumed and the XCOMPLETE after them ends the run without an exception.
                FPGAUpdate fpga = (FPGAUpdate)hardwareManager.GetHardware("FpgaUpdate_1A03", null);
                // XCOMMENT "hi", then XCOMPLETE.
                fpga.UpdateAssembly(Xsvf(0x16, (byte)'h', (byte)'i', 0x00, 0x00));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AMissingXsvfFileFailsTheUpdateAndItsHandlerIsFinalizedQuietly()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                FPGAUpdate fpga = (FPGAUpdate)hardwareManager.GetHardware("FpgaUpdate_1A03", null);
                string missing = Path.Combine(Path.GetTempPath(), "hads-test-missing.xsvf");
                // The missing file surfaces as FileNotFoundException from UpdateAssembly, not as a
                // wrapped handler error.
                Assert.Throws<FileNotFoundException>(() => fpga.UpdateAssembly(missing));
                // The half-made handler's finalizer runs with no reader to close.
                GC.Collect();
                // Forcing collection runs the finalizer now; an exception thrown on the finalizer
                // thread would end the test process, so finishing here shows the finalizer copes
                // with a reader that was never opened.
                GC.WaitForPendingFinalizers();
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public async Task XsvfFailuresThrowTheirErrorAndLeaveTheBusFree()
        {
            HardwareManager hardwareManager = TestHost.Start();
            FPGAUpdate fpga = (FPGAUpdate)hardwareManager.GetHardware("FpgaUpdate_1A03", null);
            // The bus object is fetched up front because the last step shuts it down and calls it
            // directly.
            ILBControl bus = (ILBControl)hardwareManager.GetHardware("ILBControl_1", null);
            try
            {
                // The message names the XSVF command index at which execution stopped, counted by
                // the handler.
                Exception ex = Assert.Throws<Exception>(() => fpga.UpdateAssembly(Firmware("fpga-reject.xsvf")));
                Assert.Contains("Unsupported XSVF command ERROR at or near XSVF command 3", ex.Message);

                // The chain hands back what it is given, so a scan that expects other bits fails.
                string mismatch = Xsvf(0x08, 0, 0, 0, 0x08, 0x01, 0xFF, 0x09, 0x5A, 0xA5, 0x00);
                // The test port echoes the bits it is given, so an expected TDO that differs from
                // what was shifted in is enough to force a mismatch.
                ex = Assert.Throws<Exception>(() => fpga.UpdateAssembly(mismatch));
                Assert.Contains("ERROR: TDO mismatch ERROR at or near XSVF command 3", ex.Message);

                // With a wait and a repeat limit the scan is tried again (through Pause-DR) before
                // giving up.
                int before = Port("FpgaJtagPort").Shifted.Count;
                string retries = Xsvf(0x04, 0, 0, 0, 0x0A, 0x07, 0x02, 0x08, 0, 0, 0, 0x08, 0x01, 0xFF, 0x09, 0x5A, 0xA5, 0x00);
                ex = Assert.Throws<Exception>(() => fpga.UpdateAssembly(retries));
                Assert.Contains("exceeded max retries", ex.Message);
                // Three Get scans in all: the first attempt plus the retries the file allows
                // before the handler gives up.
                Assert.Equal(3, Port("FpgaJtagPort").Shifted.Skip(before).Count(t => t.Call == "Get"));

                // A file that ends before XCOMPLETE.
                ex = Assert.Throws<Exception>(() => fpga.UpdateAssembly(Xsvf(0x12, 0x00)));
                // A file that runs out of bytes before XCOMPLETE is reported through the handler's
                // catch-all wrapper, not by a message of its own.
                Assert.Contains("XsvfHandler.XsvfExecute() - Unhandled exception occurred", ex.Message);

                // Each failure released the bus, so another thread can still program the board.
                Task update = Task.Run(() => fpga.UpdateAssembly(Firmware("fpga.xsvf")));
                // WhenAny gives back whichever task ends first; if a failed update had kept the
                // bus held, the five-second delay would win and Assert.Same would fail.
                Assert.Same(update, await Task.WhenAny(update, Task.Delay(5000)));

                // A stopped bus runs no update and reports the status -1.
                bus.Shutdown();
                // With the bus stopped, AssemblyUpdate gets status -1 and turns it into this exact
                // message.
                ex = Assert.Throws<Exception>(() => bus.AssemblyUpdate(Firmware("fpga.xsvf"), fpga.m_JTAGPort));
                Assert.Equal("ILBControl.AssemblyUpdate() - Error Code: -1", ex.Message);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnFpgaImageIsKeptInASlotAndLoadedWordByWord()
        {
            HardwareManager hardwareManager = TestHost.Start();
            T2FpgaControl fpga = (T2FpgaControl)hardwareManager.GetHardware("T2Fpga", null);
            // Stored images go to an FPGA folder under the model path; finally deletes it so no
            // slot carries over into the next test.
            string slots = Path.Combine(PathModelOptions.Instance.Path, "FPGA");
            try
            {
                fpga.StoreImage(Firmware("t2image.bin"), 1, "Demo");
                // Slot 6 is rejected with a report rather than an exception, so only slot 1 is
                // listed below.
                fpga.StoreImage(Firmware("t2image.bin"), 6, "Other");
                Assert.Contains(Agilent.Physics.HadsErrorBuilder.Instance.Reports, r => r.Contains("slot number is out of range"));
                System.Collections.Hashtable image = (System.Collections.Hashtable)Assert.Single(fpga.getInstalledFpgaImages());
                Assert.Equal("1", image["ImageNumber"]);
                Assert.Equal("Demo", image["ImageName"]);

                // Slot 2 was never stored, so the load returns -1 and writes nothing.
                Assert.Equal(-1, fpga.loadFpgaImage(2));
                Assert.Equal(0, fpga.loadFpgaImage(1));
                // All ten 32-bit words of the image, each in network byte order.
                byte[] data = new byte[44];
                // Four bytes more than the ten words are read; they come back zero, which shows
                // the load wrote nothing past the image.
                hardwareManager.GetLatch("T2ReconfigData").Get(data.Length, data, 0);
                // Each word's bytes are reversed: the first two words come out as 4,3,2,1 and
                // 8,7,6,5.
                Assert.Equal(new byte[] { 4, 3, 2, 1, 8, 7, 6, 5 }, data.Take(8).ToArray());
                Assert.Equal(new byte[] { 40, 39, 38, 37, 0, 0, 0, 0 }, data.Skip(36).ToArray());
                // The enable latch reads 0 again once the load has finished.
                Assert.Equal(0ul, hardwareManager.GetLatch("T2ReconfigEnable").Value);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
                if (Directory.Exists(slots))
                    Directory.Delete(slots, true);
            }
        }

        [Fact]
        public void AnFpgaImageStoredBeforeARestartStillLoads()
        {
            HardwareManager hardwareManager = TestHost.Start();
            string slots = Path.Combine(PathModelOptions.Instance.Path, "FPGA");
            try
            {
                ((T2FpgaControl)hardwareManager.GetHardware("T2Fpga", null)).StoreImage(Firmware("t2image.bin"), 1, "Demo");
                // The variable is reassigned to the new start below, so finally shuts down the
                // second host, not the first.
                hardwareManager.ShutdownHardware();
                // The new start reads the slot index from disk before it loads the slot.
                hardwareManager = TestHost.Start();
                // A return of 0 shows the new host found slot 1 from the index saved on disk, with
                // nothing stored since the restart.
                Assert.Equal(0, ((T2FpgaControl)hardwareManager.GetHardware("T2Fpga", null)).loadFpgaImage(1));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
                if (Directory.Exists(slots))
                    Directory.Delete(slots, true);
            }
        }

        [Fact]
        public void APsocIsProgrammedFromAHexFileAndVerified()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The PSoC updater takes Intel hex files, not XSVF.
                Assert.Equal("hex", ((Aif255PsocUpdate)hardwareManager.GetHardware("PsocUpdateA_1A04", null)).UpdateFormat());
                // TestHost.Run gives one result per command; "done" means the update returned
                // without error.
                Assert.Equal(new[] { "done" }, TestHost.Run(hardwareManager, "PsocUpdateA_1A04.UpdateAssembly(" + Firmware("psoc.hex") + ")"));

                // PSoC A, first on the chain, holds the file's 64 rows (byte i of row r is r + i) and its
                // user NVL (ECC on); the three PSoCs after it were bypassed.
                var devices = Port("AifJtagPort").Devices;
                // 64 rows of 256 bytes are 16384 bytes; address a holds a/256 + a%256, so address
                // 0x101 (257) holds 1 + 1 = 2.
                Assert.Equal(Enumerable.Range(0, 16384).Select(a => (byte)(a / 256 + a % 256)), devices[0].Flash.Values);
                Assert.Equal(new byte[] { 0, 0, 0, 8 }, devices[0].Nvl(0x80));
                // Bypassed devices end with empty flash.
                Assert.All(devices.Skip(1), d => Assert.Empty(d.Flash));
                // The chain is given back to all devices, and the PSoCs were reset.
                Assert.Equal(3ul, hardwareManager.GetLatch("AifJtagChainSelect").Value);
                Assert.Equal(1ul, hardwareManager.GetLatch("AifPsocsReset").Value);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AFileForAnotherPsocOrWithoutAllItsRowsIsRefusedOnTheChain()
        {
            HardwareManager hardwareManager = TestHost.Start();
            ILBControl bus = (ILBControl)hardwareManager.GetHardware("ILBControl_1", null);
            EepromLatch port = ((Aif255PsocUpdate)hardwareManager.GetHardware("PsocUpdateA_1A04", null)).m_JTAGPort;
            // The good file is read once, and each case below writes a changed copy of it to one
            // temporary path.
            string[] good = File.ReadAllLines(Firmware("psoc.hex"));
            string path = Path.Combine(Path.GetTempPath(), "hads-test-" + Guid.NewGuid().ToString("N") + ".hex");
            try
            {
                // The IDCODE of another part.
                File.WriteAllLines(path, good.Select(l => l == ":040002001E07B069BC" ? ":040002001E099069DA" : l));
                // The last two arguments are the chain length and the target's position on it, as
                // in the position-4 call below.
                Exception ex = Assert.Throws<Exception>(() => bus.AssemblyUpdate(path, port, UpdateDevice.PSoC3Flash, 4, 1));
                Assert.Equal("File IDCODE 0x1e099069 incorrect for device with IDCODE 0x1e07b069", ex.Message);

                // 32 bytes of row 12 missing: the erased device keeps only the rows before it.
                File.WriteAllLines(path, good.Where((l, i) => i != 101));
                ex = Assert.Throws<Exception>(() => bus.AssemblyUpdate(path, port, UpdateDevice.PSoC3Flash, 4, 1));
                // The address 0xc80 is 3200 = 12 × 256 + 128, so it lies in row 12; the error
                // names the first address the file lacks.
                Assert.Equal("Flash Data at address 0x     c80 missing from Hex file", ex.Message);
                // The device was erased before programming, and rows 0 to 11 (12 × 256 = 3072
                // bytes) were written before the gap stopped it.
                Assert.Equal(12 * 256, Port("AifJtagPort").Devices[0].Flash.Count);
            }
            finally
            {
                File.Delete(path);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AHexFileThatDoesNotParseStopsBeforeTheChain()
        {
            HardwareManager hardwareManager = TestHost.Start();
            ILBControl bus = (ILBControl)hardwareManager.GetHardware("ILBControl_1", null);
            EepromLatch port = ((Aif255PsocUpdate)hardwareManager.GetHardware("PsocUpdateA_1A04", null)).m_JTAGPort;
            string[] good = File.ReadAllLines(Firmware("psoc.hex"));
            string path = Path.Combine(Path.GetTempPath(), "hads-test-" + Guid.NewGuid().ToString("N") + ".hex");
            try
            {
                // A wrong record checksum.
                Exception ex = Assert.Throws<Exception>(() => bus.AssemblyUpdate(Firmware("psoc-reject.hex"), port, UpdateDevice.PSoC3Flash, 4, 1));
                // The 1-based line number of the bad record is named along with the file path.
                Assert.Equal("Error at line 3 in " + Firmware("psoc-reject.hex"), ex.Message);
                // Only the single zero-length Set reached the port, so parsing failed before any
                // programming scan.
                Assert.Equal(new[] { "Set 0 bits: 00" }, Shifted("AifJtagPort"));

                // No end-of-file record; a line without the leading colon.
                File.WriteAllLines(path, good.Take(good.Length - 1));
                ex = Assert.Throws<Exception>(() => bus.AssemblyUpdate(path, port, UpdateDevice.PSoC3Flash, 4, 1));
                // Without the end-of-file record the error points at the file's last line: a file
                // of N lines cut to N − 1 fails at line N − 1.
                Assert.Equal("Error at line " + (good.Length - 1) + " in " + path, ex.Message);
                File.WriteAllLines(path, good.Take(1).Concat(new[] { good[1].Substring(1) }).Concat(good.Skip(2)));
                ex = Assert.Throws<Exception>(() => bus.AssemblyUpdate(path, port, UpdateDevice.PSoC3Flash, 4, 1));
                Assert.Equal("Error at line 2 in " + path, ex.Message);
                // Three rejected files in this test and three recorded entries: each failure added
                // only the one entry seen after the first.
                Assert.Equal(3, Port("AifJtagPort").Shifted.Count);

                // What follows the end-of-file record is not read: the file programs PSoC D, last on the
                // chain (position 4 of 4), and no other.
                File.WriteAllLines(path, good.Concat(new[] { "garbage" }));
                // Position 4 of 4 selects the last device; the garbage line after the end-of-file
                // record is never parsed, so the call succeeds.
                bus.AssemblyUpdate(path, port, UpdateDevice.PSoC3Flash, 4, 4);
                // Device index 3 holds all 16384 bytes, while the first device, not targeted,
                // stays empty.
                Assert.Equal(16384, Port("AifJtagPort").Devices[3].Flash.Count);
                Assert.Empty(Port("AifJtagPort").Devices[0].Flash);
            }
            finally
            {
                File.Delete(path);
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
