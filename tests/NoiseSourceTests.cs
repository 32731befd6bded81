using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Agilent.SAPhysics.NoiseSource;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Drive the noise sources and the USB accessories.</summary>
    public class NoiseSourceTests
    {
        private static HadsHardwareSettling Settling { get { return HadsHardwareSettling.Instance; } }

        [Fact]
        public void TheNoiseSourceManagerDrivesTheUsbSmartSource()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                NoiseSourceManager manager = (NoiseSourceManager)hardwareManager.GetHardware("NoiseSourceManager", null);
                Assert.True(manager.ValidHardware);

                // EXTERNAL (a discrete source) neither powers the USB source nor reads its EEPROM.
                Assert.Equal(NoiseSourceType.EXTERNAL, manager.NoiseSourceType);
                manager.PowerOn = true;
                Assert.False(manager.PowerOn);
                Assert.Equal(0ul, hardwareManager.GetLatch("UsbNsDriveStatus").Value);
                Assert.Empty(manager.GetSnsCalData(EepromFormatType.SNSSDKTYPE));

                manager.NoiseSourceType = NoiseSourceType.INTERNAL;
                Settling.WaitForSettling(false, false);
                manager.PowerOn = true;
                Assert.True(manager.PowerOn);
                Assert.Equal(1ul, hardwareManager.GetLatch("UsbNsDriveStatus").Value);
                Assert.InRange(Settling.CurrentSettlingTimeSec(false, false), 0.0, 0.000015);
                Assert.Equal(31.0, manager.SnsTemperature);

                // The ENR table from the EEPROM's cal file, by frequency in kHz.
                Hashtable formatted = manager.GetSnsCalData(EepromFormatType.SNSSDKTYPE);
                Assert.Equal("EX-NS1", formatted["ModelNumber"]);
                Assert.Equal(3, formatted["FreqPointsNumber"]);
                Assert.Equal(15.0, (double)((Hashtable)formatted["FreqPointsTable"])[1000000.0], 3);
                // The raw blocks: a 33-byte index and the data image (132 header bytes, the point
                // block of 4 + 44 per point, 4 more and the 2-byte DAC level 1800 at the end).
                Hashtable raw = manager.GetSnsCalData(EepromFormatType.Raw);
                byte[] data = (byte[])raw["EepromData"];
                Assert.Equal(33, raw["EepromIndexLength"]);
                Assert.Equal(132 + 4 + 3 * 44 + 4 + 2, data.Length);
                Assert.Equal(1800, data[data.Length - 2] * 256 + data[data.Length - 1]);
                Assert.Empty(manager.GetSnsCalData(EepromFormatType.PHX));
                Assert.Empty(manager.GetSnsCalData(EepromFormatType.None));

                // Writing the blocks back sets the DAC level they hold.
                manager.SetSnsCalData((byte[])raw["EepromIndex"], data);
                Assert.Equal(1800ul, hardwareManager.GetLatch("UsbNsVoltageDac").Value);
            }
            finally
            {
                Settling.WaitForSettling(false, false);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ThePreampCorrectsByFrequencyAndTemperatureAndReportsOverloads()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ExternalUsbPreamp preamp = (ExternalUsbPreamp)hardwareManager.GetHardware("ExternalUsbPreamp", null);
                ExternalUsbPreampCompensator compensator = (ExternalUsbPreampCompensator)hardwareManager.GetHardware("ExternalUsbPreampCompensator", null);
                Assert.Equal("EX-PA1", preamp.Model);

                // Gain 20 dB at 10 MHz and 19 dB at 1 GHz, interpolated between and held outside.
                Assert.Equal(-19.505050505, preamp.GetFlatnessCorAtFreq(5e8), 6);
                Assert.Equal(-20.0, preamp.GetFlatnessCorAtFreq(1e6));
                Assert.Equal(8.0, preamp.GetNFCorAtFreq(10e9));
                Assert.Equal(preamp.GetFlatnessCorAtFreq(3e9), compensator.GetRFCorAtFreq(3e9), 9);
                // At 28 degrees, 3 above the cal temperature: -0.02 dB and +0.01 dB per degree.
                Assert.Equal(-0.06, preamp.GetFlatnessTempCorrection(5e8), 9);
                Assert.Equal(0.03, preamp.GetNFTempCorrection(5e8), 9);

                // A low band path with the preamp on takes the low band preamp limit (-30 dBm) plus
                // 10 dB of mechanical attenuation, above the detector floor: -20 dBm at the input.
                Assert.True(compensator.SetupOverloadThreshold(
                    new List<FreqRespBand> { new FreqRespBand(MixFreqBandRouteSelectEnum.RFBand0, 1e6, 3e9) },
                    new List<bool> { true }, 10, -1, false, false));
                double threshold = preamp.OverLoadThreshold;
                preamp.SetOverloadDetector(-20);
                Assert.Equal(threshold, preamp.OverLoadThreshold);
                Assert.True(threshold < 0);
                // A high band path with neither the preamp, the low noise path nor the preselector
                // bypass takes the nominal high band limit (-8 dBm) plus the 10 dB: 2 dBm.
                Assert.True(compensator.SetupOverloadThreshold(
                    new List<FreqRespBand> { new FreqRespBand(MixFreqBandRouteSelectEnum.UWBand1, 3.6e9, 8e9) },
                    new List<bool> { false }, 10, -1, false, false));
                threshold = preamp.OverLoadThreshold;
                preamp.SetOverloadDetector(2);
                Assert.Equal(threshold, preamp.OverLoadThreshold);

                // The overload monitor reports what the event latch says.
                hardwareManager.GetLatch("UsbPaOverloadEvent").Set(1);
                Assert.True(SpinWait.SpinUntil(() => StatusReporter.Instance.GetExternalUsbPreampOverload(), 2000));
                Assert.True(SpinWait.SpinUntil(() => hardwareManager.GetLatch("UsbPaErrLed").Value == 1, 2000));
                hardwareManager.GetLatch("UsbPaOverloadEvent").Set(0);
                Assert.True(SpinWait.SpinUntil(() => !StatusReporter.Instance.GetExternalUsbPreampOverload(), 2000));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void StoppingThePreampOverloadMonitorEndsItsWaitForAnOverloadEvent()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Latch eventLatch = new Latch("UsbPaOverloadEvent");
                eventLatch.Bind(hardwareManager);
                ExternalUsbPreampOLMonitor monitor = new ExternalUsbPreampOLMonitor();
                monitor.OLEventLatch = eventLatch;
                monitor.Start();

                // No overload event comes, so the monitor waits in the event latch call.
                Assert.True(System.Threading.Tasks.Task.Run(monitor.Stop).Wait(5000));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
