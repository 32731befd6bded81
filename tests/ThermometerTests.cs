using System.Linq;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Read a thermometer.</summary>
    public class ThermometerTests
    {
        private static double Reading(HardwareManager hardwareManager, string name)
        {
            return ((Thermometer)hardwareManager.GetHardware(name, null)).TemperatureReading;
        }

        [Fact]
        public void ThermometersConvertTheirLatchCountsToDegrees()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // 12-bit count over 2.5 V at 100 degrees per volt: 1024 counts is 62.5 degrees.
                hardwareManager.GetLatch("DCBiasTempData").Set(1024u);
                Assert.Equal(62.5, Reading(hardwareManager, "DCBiasThermometer"));
                // Remote sensor: raw 560 * 0.125 - 40.
                Assert.Equal(30.0, Reading(hardwareManager, "RefBoardThermometer"));
                // MAX6627: the count sits above 3 flag bits, 1/16 degree per count, signed.
                hardwareManager.GetLatch("Max6627Temperature").Set((ushort)0xFF00);
                Assert.Equal(-2.0, Reading(hardwareManager, "MAX6627TempSensor"));
                // The front end sensor (10 mV per degree on an 8-bit ADC of 2.5 V over 256
                // counts) is selected first; only the low 8 bits of the ADC latch are data.
                hardwareManager.GetLatch("FecDiag8BitAdc").Set((ushort)0x140);
                Assert.Equal(62.5, Reading(hardwareManager, "FrontEndThermometer"), 9);
                Assert.Equal(1ul, hardwareManager.GetLatch("FecDiagSelFeTemperature").Value);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheDigitalSensorReadsSignedQuarterDegreesAndTellsLimitsAndOneShotReads()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                DigitalThermometer thermometer = (DigitalThermometer)hardwareManager.GetHardware("DigitalThermometer", null);
                // Init: quarter degree resolution, continuous conversion.
                Assert.Equal(0xE4ul, hardwareManager.GetLatch("DigThermConfig").Value);

                // The high byte is whole degrees (two's complement), the top nibble of the low
                // byte sixteenths: 0xFE40 is -2 + 0.25.
                hardwareManager.GetLatch("DigThermTempData").Set((ushort)0xFE40);
                Assert.Equal(-1.75, thermometer.TemperatureReading);

                double reading = 0;
                hardwareManager.GetLatch("DigThermTempData").Set((ushort)0x7800);
                Assert.True(thermometer.CheckTemperatureLimits(true, ref reading));
                Assert.Equal(120.0, reading);
                hardwareManager.GetLatch("DigThermTempData").Set((ushort)0x1940);
                Assert.False(thermometer.CheckTemperatureLimits(true, ref reading));
                Assert.Equal(25.25, reading);
                // Without the one-shot try the sensor is read again, not the last reading reused.
                hardwareManager.GetLatch("DigThermTempData").Set((ushort)0x7800);
                Assert.True(thermometer.CheckTemperatureLimits(false, ref reading));
                Assert.Equal(120.0, reading);
                // Below the -55 degree limit a read is invalid, and an invalid read warns.
                hardwareManager.GetLatch("DigThermTempData").Set((ushort)0xC800);
                Assert.True(thermometer.CheckTemperatureLimits(true, ref reading));
                Assert.Equal(Thermometer.INVALID_TEMPERATURE_READING, reading);

                // In one-shot mode a read starts a conversion (bit 4) and waits it out.
                thermometer.OperationMode = DigitalThermometer.OperationModes.OneShot;
                Assert.Equal(0xE5ul, hardwareManager.GetLatch("DigThermConfig").Value);
                hardwareManager.GetLatch("DigThermTempData").Set((ushort)0x1A00);
                Assert.Equal(26.0, thermometer.TemperatureReading);
                Assert.Equal(0xF5ul, hardwareManager.GetLatch("DigThermConfig").Value);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void StrobedSensorsStrobeTheAdcAndTheThermistorSignExtendsItsElevenBitCount()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // Whole degrees: 0x1A80 / 256.
                Assert.Equal(26.0, Reading(hardwareManager, "StrobedThermometer"));
                Assert.Equal(1ul, hardwareManager.GetLatch("StrobedTempStrobe").Value);

                // The thermistor's input is the 11-bit signed count over 8, through its
                // polynomial: 0 gives the constant term, count 0x400 is -128.
                hardwareManager.GetLatch("ThermistorValue").Set((ushort)0);
                Assert.Equal(37.982952414336, Reading(hardwareManager, "StrobedThermistor"), 9);
                hardwareManager.GetLatch("ThermistorValue").Set((ushort)0x400);
                double x = -128;
                double expected = 0.000000219903 * System.Math.Pow(x, 5) - 0.000030283088 * System.Math.Pow(x, 4)
                    + 0.001681768021 * System.Math.Pow(x, 3) - 0.043370479229 * x * x + 1.851575505191 * x + 37.982952414336;
                Assert.Equal(expected, Reading(hardwareManager, "StrobedThermistor"), 6);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ADigitizerThermometerWithoutItsDriverReportsTheMissingModuleAndReadsInvalid()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                HadsErrorBuilder.Instance.Clear();
                U5303Thermometer thermometer = (U5303Thermometer)TestHost.Construct(
                    "<Hardware><U5303ADCThermometer><Name>AdcThermometer</Name><DeviceName>U5303</DeviceName></U5303ADCThermometer></Hardware>")[0];
                thermometer.Bind(hardwareManager);
                thermometer.Init();
                Assert.False(thermometer.ValidHardware);
                Assert.Contains(HadsErrorBuilder.Instance.ConstructionReports, r => r.Contains("ModuleMissing"));
                Assert.Equal(Thermometer.INVALID_TEMPERATURE_READING, thermometer.TemperatureReading);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheRfioEnvironmentSensorWaitsForItsConversionsAndTimesOutWhenNoneCompletes()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                RFIOEnvironmentSensor sensor = (RFIOEnvironmentSensor)hardwareManager.GetHardware("RFIOEnvironmentSensor", null);
                // Ratiometric count: raw / 2048 - 4096 degrees.
                Assert.Equal(25.5, sensor.TemperatureReading);
                // Offset unipolar capacitance: half positive scale is 4.096 pF.
                Assert.Equal(4.096e-12, sensor.CapacitorReading, 15);
                // Init enabled both converters (chopped temperature, differential capacitance).
                Assert.Equal(1ul, hardwareManager.GetLatch("RfioEnvVtEn").Value);
                Assert.Equal(1ul, hardwareManager.GetLatch("RfioEnvCapEn").Value);

                hardwareManager.GetLatch("RfioEnvRdyVt").Set((byte)1);
                System.Exception timeout = Assert.ThrowsAny<System.Exception>(() => sensor.TemperatureReading);
                Assert.Contains("conversion timed out", timeout.Message);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
