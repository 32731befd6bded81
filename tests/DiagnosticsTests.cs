using System;
using System.Collections;
using System.IO;
using System.Linq;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Read diagnostics, run self-tests, keep relay statistics.</summary>
    public class DiagnosticsTests
    {
        [Fact]
        public void DiagnosticsScaleTheirAdcCountsAndTheSelfTestPassesAGoodBoardAndStopsAtTheFirstNodeOutOfLimits()
        {
            string log = Path.Combine(Path.GetTempPath(), "hads-j39-fec-selftest.log");
            File.Delete(log);
            Environment.SetEnvironmentVariable("HADS_EXTCFrontEndSelfTestFile", log);
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SAAifDiagnostics aif = (SAAifDiagnostics)hardwareManager.GetHardware("SAAifDiagnostics", null);
                // 2.5 V over 4096 counts, then the test point's divider: 1975 counts on the
                // -5 V point is 1975 * 2.5 / 4096 * 4.149 - 10 V.
                Assert.Equal(-4.9987, aif.AifMinus5VRegulatorVolts, 4);
                Assert.Equal(37.48, aif.AifTemperatureCelsius, 2);
                // Init opens both detector switches; enabling the RF detector closes its switch.
                Assert.Equal((ulong)BasicSwitch.PositionEnum.Opened, hardwareManager.GetLatch("AifRFDetectorSwitch").Value);
                aif.RFDetectorEnabled = true;
                Assert.Equal((ulong)BasicSwitch.PositionEnum.Closed, hardwareManager.GetLatch("AifRFDetectorSwitch").Value);

                // The self-test reads each node through the diagnostic mux; each channel reads the node
                // the mux selects (devices file: a good board). All 39 nodes pass: false, no failure.
                EXTCFrontEndSelfTest selfTest = (EXTCFrontEndSelfTest)hardwareManager.GetHardware("EXTCFrontEndSelfTest", null);
                EXTCFrontEndSelfTestUtils utils = (EXTCFrontEndSelfTestUtils)hardwareManager.GetHardware("EXTCFrontEndSelfTestUtils", null);
                Assert.Equal(new[] { "False" }, TestHost.Run(hardwareManager, "EXTCFrontEndSelfTest.PowerSupplyTest()"));
                Assert.Equal(70ul, hardwareManager.GetLatch("ExtcDiagMux").Value);
                // 2048 counts on node 3 (channel 0) is 1.25 V, scaled by 100 125 mA, above its 115 mA
                // limit: the test fails (true) and reads no node after that one.
                hardwareManager.GetLatch("ExtcDiagMux").Set((byte)3);
                hardwareManager.GetLatch("ExtcDiagAdcChan0").Set((ushort)2048);
                Assert.True(selfTest.PowerSupplyTest());
                Assert.Equal(3ul, hardwareManager.GetLatch("ExtcDiagMux").Value);
                // Without the front end FPGA's update object the version test reports true.
                Assert.True(selfTest.FpgaVersionTest());
                utils.WriteCurrentTestResultString();
                selfTest.CleanUp();
                string[] lines = File.ReadAllLines(log);
                // The 39 nodes of the good board, then +1.25 V of the second run.
                Assert.Equal(40, lines.Count(l => l.EndsWith("Pass")));
                Assert.Contains(lines, l => l.StartsWith("-10 V") && l.Contains("-9.999") && l.EndsWith("Pass"));
                Assert.Contains(lines, l => l.StartsWith("SAFE ICC3") && l.Contains("125.000") && l.EndsWith("Fail"));
                Assert.Single(lines, l => l.StartsWith("SAFE ICC5"));
                Assert.Contains(lines, l => l == "Test for FpgaVersionTest:");
            }
            finally
            {
                Environment.SetEnvironmentVariable("HADS_EXTCFrontEndSelfTestFile", null);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheBctGainCurveRoundTripsThroughItsEepromAndAChecksumOrRowCountMismatchIsRefused()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SAAifDiagnostics aif = (SAAifDiagnostics)hardwareManager.GetHardware("SAAifDiagnostics", null);
                BasicCalFile file = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("AifBctGainCurve");
                aif.WriteCalFile(407, file);
                // Stored big endian in hundredths, thousandths (rounded away from zero) and
                // ten-thousandths: 12.35 is 1235 (0x04D3) at byte 10.
                byte[] eeprom = new byte[18];
                HwMgr.HardwareManager.Instance.GetEepromLatch("AifBctGainCurveData").Get(18, eeprom, 0);
                Assert.Equal(new byte[] { 0x04, 0xD3 }, new[] { eeprom[10], eeprom[11] });

                for (int i = 0; i < 5; i++)
                    file.SetValue(i, 0.0, false);
                aif.ReadCalFile(407, file);
                Assert.Equal(45306.5, file.GetValue(0));
                Assert.Equal(12.35, file.GetValue(1), 9);
                Assert.Equal(-1.235, file.GetValue(2), 9);
                Assert.Equal(0.1235, file.GetValue(3), 9);
                Assert.Equal(512.0, file.GetValue(4));

                // A changed byte fails the checksum and leaves the file as it was.
                eeprom[16] ^= 0x01;
                HwMgr.HardwareManager.Instance.GetEepromLatch("AifBctGainCurveData").Set(18, eeprom, 0);
                file.SetValue(4, 0.0, false);
                Exception checksum = Assert.Throws<Exception>(() => aif.ReadCalFile(407, file));
                Assert.Contains("Checksum failure", checksum.Message);
                Assert.Equal(0.0, file.GetValue(4));

                file.SetValue(5, 1.0, false);
                Exception count = Assert.Throws<Exception>(() => aif.WriteCalFile(407, file));
                Assert.Contains("table count error", count.Message);
            }
            finally
            {
                AlignDataFactory.Instance.GetCalFile("AifBctGainCurve").Refresh();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnOverTemperatureLatchedBeforeInitStaysReported()
        {
            HardwareManager hardwareManager = TestHost.Start();
            // Every latch of the Rev2 diagnostics on one spare latch, its interrupt status on another.
            string latches = string.Concat(typeof(SAFecDiagnosticsEconUWRev2).GetFields().Where(f => f.FieldType == typeof(Latch)).Select(f =>
                "<" + f.Name + "><Name>" + (f.Name == "InterruptsStatusLatch" ? "FecDiagSelCsTemperature" : "FecDiagPsControl") + "</Name></" + f.Name + ">"));
            SAFecDiagnosticsEconUWRev2 diagnostics = (SAFecDiagnosticsEconUWRev2)TestHost.Construct(
                "<Hardware><SAFecDiagnosticsEconUWRev2><Name>Rev2</Name>" + latches + "</SAFecDiagnosticsEconUWRev2></Hardware>")[0];
            try
            {
                diagnostics.Bind(hardwareManager);
                hardwareManager.GetLatch("FecDiagSelCsTemperature").Set((byte)0x02);
                diagnostics.Init();
                Assert.True(StatusReporter.Instance.GetModuleOverTemperatureStatus());
            }
            finally
            {
                StatusReporter.Instance.SetModuleOverTemperatureStatus(false);
                diagnostics.Shutdown();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void RelayStatisticsListInAFixedOrderAndEachCardGroupZeroesItsOwnCounters()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                HardwareStatistics statistics = (HardwareStatistics)hardwareManager.GetHardware("HardwareStatistics", null);
                statistics.ZeroInstrumentStatus(HardwareStatistics.CardGroups.All);
                statistics.IncrementCalSwitch();
                statistics.Increment2dBAttenB();
                statistics.Increment6dBAtten();
                statistics.IncrementAuxIFOutRelayIF();
                statistics.IncrementVWAttenuator();
                statistics.TempRefClockOutput = 31.5;

                // Group A is the input card: calibrator, coupling and both 2 dB pads.
                statistics.ZeroInstrumentStatus(HardwareStatistics.CardGroups.A);
                Assert.Equal(0, statistics.CalSwitch);
                Assert.Equal(0, statistics.AttenB2dB);
                Assert.Equal(1, statistics.Atten6dB);
                statistics.ZeroInstrumentStatus(HardwareStatistics.CardGroups.B);
                Assert.Equal(0, statistics.Atten6dB);
                Assert.Equal(1, statistics.AuxIFOutRelayIF);
                // Only All zeroes the aux IF out relays; nothing zeroes the VW attenuator.
                statistics.ZeroInstrumentStatus(HardwareStatistics.CardGroups.All);
                Assert.Equal(0, statistics.AuxIFOutRelayIF);
                Assert.Equal(1, statistics.VWAtten);

                // Not a CXA (no fixed pad line) nor an MXE (no RF preselector lines), no NF2.
                ArrayList list = statistics.GetStatsList();
                Assert.Equal("Calibrator Switch Cycles,0", list[0]);
                Assert.Equal("AC/DC Switch Cycles,0", list[1]);
                Assert.Equal("2 dB #1 Mechanical Atten Cycles,0", list[2]);
                Assert.Equal("Temperature Of Last Reference Clock Output Alignment,31.5", list[list.Count - 2]);
                Assert.Equal("VW Mechanical Atten Cylces,1", list[list.Count - 1]);
                Assert.Equal(16, list.Count);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
