/*
 * Reads the temperature of the MMRX input digitizer over an SPI link exposed as six latches, and
 * converts the 10-bit code to degrees at 0.25 per code. Bind must run first: it binds the latches,
 * fetches the receiver from the hardware manager and, outside simulation, opens an IO session
 * under the receiver's driver name. Without that session, every read reports
 * INVALID_TEMPERATURE_READING. Each reading runs one SPI transaction in GetTemperatureSensorValue:
 * enable the receive interrupt, clear it, write the control word and command, check the receive
 * status once, read and mask the data, then disable and clear again.
 */
using System;

using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    public class MMRXInputDigitizerThermometer : Thermometer
    {
        /// <summary>
        /// GetTemperatureSensorValue combines these into a single control word.
        /// </summary>
        private const uint SPI_CTRL_BAUD_RATE_DIVIDER = 0x40;
        private const uint SPI_CTRL_TEMP_SENSOR_SELECT = 0x4000;
        private const uint SPI_BIT_COUNT = 0xF00;
        private const uint SPI_DATA_RX_INTERRUPT_BIT = 0x20;

        public string DriverName;


        private NativeWrapper.IOSession m_MMRXInputDigitizerIOSession;
        /// <summary>
        /// Caches the last converted value; each TemperatureReading get overwrites it.
        /// </summary>
        private double m_TemperatureReading = INVALID_TEMPERATURE_READING;


        /// <summary>
        /// All six must be assigned before Bind, which calls Bind on each of them; every helper
        /// below does nothing, or returns false or 0, while its latch is null or unbound.
        /// </summary>
        public Latch ml_spiControl;
        public Latch ml_spiDataTransmit;
        public Latch ml_spiDataReceive;
        public Latch ml_spiRxIrpEnable;
        public Latch ml_spiRxIrpStatus;
        public Latch ml_spiRxIrpClear;


        private HADS.SigAcq.MMRXInputDigitizerReceiver m_MMRXInputDigitizerReceiver = null;
        public MMRXInputDigitizerThermometer()
            : base()
        {
            m_MMRXInputDigitizerReceiver = null;
        }
        /// <summary>
        /// Disposes the IO session that Bind opened, if any.
        /// </summary>
        ~MMRXInputDigitizerThermometer()
        {
            if (null != m_MMRXInputDigitizerIOSession)
                m_MMRXInputDigitizerIOSession.Dispose();
        }

        #region Properties
        private bool ValidHardware
        {
            get
            {
                // Hardware is valid only when an IO session opened, which never happens in
                // simulation, so simulated reads report the invalid-reading marker.
                return (null != m_MMRXInputDigitizerIOSession);
            }
        }

        private bool MMRXInputDigitizerSpiInterruptEnabled
        {
            get
            {
                if (ml_spiRxIrpEnable != null && ml_spiRxIrpEnable.Bound)
                {
                    Byte dataByte = 0;
                    ml_spiRxIrpEnable.Get(ref dataByte);
                    SystemTimer.Tarry(0.004);

                    // Only a value of exactly 1 counts as enabled.
                    if (dataByte == (uint)1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false; // default value
                }
            }
            set
            {
                bool enable = value;
                if (ml_spiRxIrpEnable != null && ml_spiRxIrpEnable.Bound)
                {
                    if (enable)
                    {
                        ml_spiRxIrpEnable.Set(1);
                    }
                    else
                    {
                        ml_spiRxIrpEnable.Set(0);
                    }

                    // Each helper that touches a latch, except the status read, pauses with
                    // SystemTimer.Tarry(0.004) afterwards, so one reading waits several times.
                    SystemTimer.Tarry(0.004);
                }
            }
        }

        private bool MMRXInputDigitizerSpiInterruptClear
        {

            set
            {
                bool clear = value;
                if (ml_spiRxIrpClear != null && ml_spiRxIrpClear.Bound)
                {
                    // Writing false does nothing; only true writes 1 to the clear latch.
                    if (clear)
                    {
                        ml_spiRxIrpClear.Set(1);
                        SystemTimer.Tarry(0.004);
                    }
                }
            }
        }

        private bool MMRXInputDigitizerSpiInterruptRxStatus
        {
            get
            {
                if (ml_spiRxIrpStatus != null && ml_spiRxIrpStatus.Bound)
                {
                    Byte dataByte = 0;
                    ml_spiRxIrpStatus.Get(ref dataByte);

                    // A status byte of exactly 1 means the receive interrupt has fired; any other
                    // value, or an unbound latch, reads as not done.
                    if (dataByte == (uint)1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false; // default value
                }
            }

        }

        private uint MMRXInputDigitizerSpiControl
        {
            set
            {
                if (ml_spiControl != null && ml_spiControl.Bound)
                {
                    ml_spiControl.Set(value);
                    SystemTimer.Tarry(0.004);
                }
            }
        }

        private uint MMRXInputDigitizerSpiReadCommandSet
        {
            set
            {
                if (ml_spiDataTransmit != null && ml_spiDataTransmit.Bound)
                {
                    ml_spiDataTransmit.Set(value);
                    SystemTimer.Tarry(0.004);
                }
            }
        }

        private uint MMRXInputDigitizerSpiDataReceived
        {
            get
            {
                if (ml_spiDataReceive != null && ml_spiDataReceive.Bound)
                {
                    uint dataByte = uint.MinValue;
                    ml_spiDataReceive.Get(ref dataByte);
                    SystemTimer.Tarry(0.004);
                    return dataByte;
                }
                else
                {
                    // An unbound receive latch yields 0, which masks to code 0 and reads as 0.0
                    // degrees rather than as the invalid marker.
                    return 0; // default value
                }
            }
        }

        /// <summary>
        /// MMRXInputDigitizerThermometer.TemperatureReading
        /// </summary>
        override public double TemperatureReading
        {
            get
            {
                // uint.MaxValue marks no data. GetTemperatureSensorValue leaves it untouched when
                // the hardware is not valid or the status check fails. A masked code never exceeds
                // 0x3FF, so it cannot collide with the marker.
                uint dataByte = uint.MaxValue;
                this.GetTemperatureSensorValue(ref dataByte);
                if (dataByte == uint.MaxValue)
                {
                    m_TemperatureReading = INVALID_TEMPERATURE_READING;
                    return m_TemperatureReading;
                }
                // Convert ADC codes into Temperature value (C)
                m_TemperatureReading = (dataByte * 250.0) / 1000.0;
                // Example: code 100 gives 100 * 250 / 1000 = 25.0, and the full-scale code 1023
                // gives 255.75.
                return m_TemperatureReading;
            }
        }
        #endregion

        #region HW interface
        /// <summary>
        /// MMRXInputDigitizerThermometer.Bind
        /// </summary>
        override public void Bind(HardwareManager hardwareManager)
        {
            // A direct cast: a missing receiver leaves the field null, and reading its DriverName
            // below then throws inside the try, which is reported as a critical construction
            // error.
            m_MMRXInputDigitizerReceiver = (HADS.SigAcq.MMRXInputDigitizerReceiver)hardwareManager.GetHardware("MMRXInputDigitizerReceiver");
            ml_spiControl.Bind(hardwareManager);
            ml_spiDataTransmit.Bind(hardwareManager);
            ml_spiDataReceive.Bind(hardwareManager);
            ml_spiRxIrpEnable.Bind(hardwareManager);
            ml_spiRxIrpStatus.Bind(hardwareManager);
            ml_spiRxIrpClear.Bind(hardwareManager);

            // Reset first, so a simulated bind, or a real one whose session fails to open, leaves
            // no session and ValidHardware false.
            m_MMRXInputDigitizerIOSession = null;

            DriverName += HardwareSuffix;

            if (SimulatedHardware == false)
            {
                try
                {
                    m_MMRXInputDigitizerIOSession = new NativeWrapper.IOSession(m_MMRXInputDigitizerReceiver.DriverName, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite, true);
                }
                catch (Exception ex)
                {
                    // Failed to construct IO Session
                    m_MMRXInputDigitizerIOSession = null;
                    // Construction failures are reported rather than thrown, so the thermometer
                    // still exists but reports the invalid-reading marker.
                    HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.Critical, ex.Message);
                }
            }
        }
        #endregion

        private void GetTemperatureSensorValue(ref uint temperatureData)
        {
            uint spiControlWriteSetup = 0;
            // Stays 0, so the command written to the transmit latch is the value 0.
            uint spiDataTransmitWriteData = 0;

            bool spi_time_out = false;

            if (ValidHardware)
            {
                // Check if the SPI interface is enabled
                if (MMRXInputDigitizerSpiInterruptEnabled == false)
                {
                    // When the enable latch is unbound, the get returns false and this set does
                    // nothing, so the sequence carries on.
                    MMRXInputDigitizerSpiInterruptEnabled = true;
                }

                // Clear any pending interrupts
                MMRXInputDigitizerSpiInterruptClear = true;

                // 0x40 | 0x4000 | 0xF00 = 0x4F40.
                spiControlWriteSetup = SPI_CTRL_BAUD_RATE_DIVIDER | SPI_CTRL_TEMP_SENSOR_SELECT | SPI_BIT_COUNT;
                MMRXInputDigitizerSpiControl = spiControlWriteSetup;

                // Write READBACK_CMD to the TEMPSENSOR_TXR ( R10 register )
                MMRXInputDigitizerSpiReadCommandSet = spiDataTransmitWriteData;

                // ISR Polls the SPI_STATUS2 ( R8 register ) for the RX INTERRUPT BIT, use it to detect if command has completed
                if (this.MMRXInputDigitizerSpiInterruptRxStatus == false)
                {
                    // The status is sampled once with no retry; when it is not yet set, no data is
                    // read and temperatureData keeps the caller's value.
                    spi_time_out = true;
                }

                if (spi_time_out != true)
                {
                    //Read the SPI_RXR ( R11 register ) for the 10 bit temperature sensor value.
                    temperatureData = this.MMRXInputDigitizerSpiDataReceived;
                    // Keeps bits 5 through 14: raw 3200 >> 5 = 100, and 100 & 0x3FF = 100, which
                    // TemperatureReading turns into 25.0.
                    temperatureData = ((temperatureData >> 5) & 0x3FF);
                }

                // Disable the SPI interface
                this.MMRXInputDigitizerSpiInterruptEnabled = false;
                // Clear the interrupt
                this.MMRXInputDigitizerSpiInterruptClear = true;
            }
        }

    }
}
