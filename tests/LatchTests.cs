/*
 * Exercises named latches through a started hardware manager. The cal DAC and the cal output
 * switch write their latches, and PrintLatches dumps every latch as name,value lines. A locked
 * latch ignores writes, unknown names throw, and int arrays are copied into and out of a latch's
 * bits. Each test shuts the manager down in a finally block.
 */
using System;
using System.IO;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Read and write named latches, DACs and signal connections.</summary>
    public class LatchTests
    {
        [Fact]
        public void DacAndSignalConnectionWriteTheirLatchesAndPrintLatchesListsThem()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Dac8Bit dac = (Dac8Bit)hardwareManager.GetHardware("CalDac", null);
                // The DAC clamps to its 8-bit range, so 300 reads back as 255 and -4 as 0.
                dac.CurrentDacValue = 300;
                Assert.Equal(255, dac.CurrentDacValue);
                dac.CurrentDacValue = -4;
                Assert.Equal(0, dac.CurrentDacValue);
                dac.CurrentDacValue = 77;
                // An in-range value goes straight into the CalDac latch.
                Assert.Equal(77ul, hardwareManager.GetLatch("CalDac").Value);

                SignalConnection calOut = (SignalConnection)hardwareManager.GetHardware("CalOut", null);
                calOut.SignalOn = true;
                Assert.Equal(1ul, hardwareManager.GetLatch("CalOutSwitch").Value);
                calOut.SignalOn = false;
                Assert.False(calOut.SignalOn);

                string file = Path.Combine(Path.GetTempPath(), "hads-test-latches.csv");
                // Each latch is written as a name,value line; IlbSync reads 1 straight after the
                // start.
                hardwareManager.PrintLatches(file);
                string[] lines = File.ReadAllLines(file);
                Assert.Contains("CalDac,77", lines);
                Assert.Contains("IlbSync,1", lines);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ALockedDacKeepsItsValue()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Dac8Bit dac = (Dac8Bit)hardwareManager.GetHardware("CalDac", null);
                dac.CurrentDacValue = 10;
                // With the latch locked, the DAC's write of 20 is dropped and it still reads 10.
                hardwareManager.GetLatch("CalDac").Lock = true;
                dac.CurrentDacValue = 20;
                Assert.Equal(10, dac.CurrentDacValue);
            }
            finally
            {
                // The lock is released here, before shutdown, even when the assertion above fails.
                hardwareManager.GetLatch("CalDac").Lock = false;
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void UnknownLatchNamesAreRefused()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Assert.Equal("", hardwareManager.CheckLatchName("NoSuchLatch"));
                // GetLatch throws a plain Exception whose message reports the invalid latch name.
                Exception ex = Assert.Throws<Exception>(() => hardwareManager.GetLatch("NoSuchLatch"));
                Assert.Contains("Invalid latch name", ex.Message);
                Latch latch = new Latch("NoSuchLatch");
                // Binding a latch to an unknown name throws and leaves the latch unbound.
                Assert.Throws<Exception>(() => latch.Bind(hardwareManager));
                Assert.False(latch.Bound);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void IntRangesAreWrittenBitForBitFromTheirOffset()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Latch wait = hardwareManager.GetLatch("IlbWait");
                // Only the -1 reaches the latch, stored as its 32-bit pattern 0xFFFFFFFF; the 7 is
                // never written.
                Assert.True(wait.Set(1, new[] { 7, -1 }, 0, 1));
                Assert.Equal(0xFFFFFFFFul, wait.Value);
                int[] back = new int[3];
                // Reading back puts -1 in the last slot and leaves 0 in the first two.
                Assert.True(wait.Get(1, back, 0, 2));
                Assert.Equal(new[] { 0, 0, -1 }, back);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
