using System;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Representation of the DS1624 Digital Temperature sensor
    /// </summary>
    public class DigitalThermometer : Thermometer
    {
        /// <summary>
        /// OneShot is the value of bit 0 of the config register, so the enum value is ORed straight
        /// into the latch word.
        /// </summary>
        public enum OperationModes
        {
            Continuous      = 0,
            OneShot         = 1
        }

        /// <summary>
        /// Values 0 to 4 are shifted left one bit into bits 1 to 3 of the config word. For example,
        /// OneQuarterDegC (2) becomes 0x04.
        /// </summary>
        public enum ResolutionSettings
        {
            OneDegC         = 0,
            OneHalfDegC     = 1,
            OneQuarterDegC  = 2,
            OneEighthDegC   = 3,
            OneSixteenthDegC = 4
        }

        // Class variables initiated from XML
        public Latch StatusLatch;
        public Latch TempDataLatch;
        public Latch ConfigLatch;

        // Member variables
        private OperationModes          m_OperationMode;
        private ResolutionSettings      m_Resolution;

        private double                  m_TemperatureReading;
        private double                  m_MaxTemperatureLimit;
        private double                  m_MinTemperatureLimit;
        /// <summary>
        /// This is set only by SetMaxConvTimeInMilliSecs, which runs whenever Resolution is
        /// written, or read while ReadLatchValue is true.
        /// </summary>
        private double                  m_MaxConvTimeInMilliSecs;   // in milliseconds

        /// <summary>
        /// Default constructor
        /// </summary>
        public DigitalThermometer()
        {
            // This starts as the invalid marker until the first read.
            m_TemperatureReading    = INVALID_TEMPERATURE_READING;
        }

        /// <summary>
        /// Read the temperature of the sensor
        /// </summary>
        public override double TemperatureReading
        {
            get
            {
                // A one-shot read returns INVALID_TEMPERATURE_READING unless the sensor is in
                // OneShot mode, and then the continuous register is read instead.
                m_TemperatureReading = GetOneShotTemperatureReadingInDegC();

                if (m_TemperatureReading == INVALID_TEMPERATURE_READING)
                {
                    m_TemperatureReading = GetTemperatureReadingInDegC();
                }

                return m_TemperatureReading;
            }
        } // TemperatureReading

        /// <summary>
        /// Get or set the operation mode of the sensor
        /// </summary>
        public OperationModes OperationMode
        {
            get
            {
                if (ReadLatchValue)
                {
                    ushort data = 0;
                    ConfigLatch.Get(ref data);
                    // Only bit 0 of the config register holds the mode.
                    m_OperationMode = (OperationModes)(data & 0x01);
                }

                return m_OperationMode;
            }

            set
            {
                // Sync forces the write even when the cached value matches, so Init pushes every
                // setting to the hardware.
                if ((m_OperationMode != value) || (Sync))
                {
                    // The word keeps the cached resolution in bits 1 to 3. For example,
                    // OneQuarterDegC with OneShot gives 0xE0 | 0x04 | 0x01 = 0xE5.
                    ushort resolution   = (ushort) (2 * ((ushort)m_Resolution));
                    ushort convLatch    = (ushort) (0xE0 | resolution | ((ushort)value));
                    ConfigLatch.Set(convLatch);
                    m_OperationMode = value;
                }
            }
        } // OperationMode

        /// <summary>
        /// Get or set the resolution of the sensor
        /// </summary>
        public ResolutionSettings Resolution
        {
            get 
            {
                if (ReadLatchValue)
                {
                    ushort data = 0;
                    ConfigLatch.Get(ref data);
                    // Bits 1 to 3 hold the resolution. For example, 0xE5 & 0x0E = 0x04, and 0x04 /
                    // 2 = 2, which is OneQuarterDegC.
                    data = (ushort) ((data & 0x0E) / 2);

                    // Raw codes 5 to 7 have no enum member, so they clamp to the finest
                    // resolution.
                    if (data >= (ushort) ResolutionSettings.OneSixteenthDegC)
                    {
                        m_Resolution = ResolutionSettings.OneSixteenthDegC;
                    }
                    else
                    {
                        m_Resolution = (ResolutionSettings) data;
                    }

                    // The conversion time must follow the resolution read back, or one-shot waits
                    // would use a stale delay.
                    SetMaxConvTimeInMilliSecs(m_Resolution);
                }
                return m_Resolution; 
            }

            set
            {

                // The new value is written together with the cached operation mode, so setting the
                // resolution never changes the mode.
                if ((m_Resolution != value) || (Sync))
                {
                    ushort resolution   = (ushort) (2 * ((ushort)value));
                    ushort convLatch    = (ushort) (0xE0 | resolution | ((ushort)m_OperationMode));
                    ConfigLatch.Set(convLatch);
                    m_Resolution = value;
                    SetMaxConvTimeInMilliSecs(m_Resolution);
                }
            }
        } // Resolution

        /// <summary>
        /// Get or set the minimum limit for temperature reading
        /// </summary>
        public double MinTemperatureLimit
        {
            get { return m_MinTemperatureLimit; }
            set
            {
                // The lower limit is clamped at -55 degrees C. A lower value is raised to -55.
                if (value < -55)
                {
                    value = -55;
                }

                // The limit is only stored locally and is never written to a latch.
                if (m_MinTemperatureLimit != value || m_sync)
                {
                    m_MinTemperatureLimit = value;
                }
            }
        } // MinTemperatureLimit

        /// <summary>
        /// Get or set the maximum limit for temperature reading
        /// </summary>
        public double MaxTemperatureLimit 
        { 
            get { return (m_MaxTemperatureLimit); }
            set
            {
                // The upper limit is clamped at 120 degrees C.
                if (value > 120)
                {
                    value = 120;
                }

                if (m_MaxTemperatureLimit != value || m_sync)
                {
                    m_MaxTemperatureLimit = value;
                }
            }
        }  // MaxTemperatureLimit

        /// <summary>
        /// Binds all sensor latches to the hardware
        /// </summary>
        /// <param name="hardwareManager">Hardware manager</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            StatusLatch.Bind(hardwareManager);
            TempDataLatch.Bind(hardwareManager);
            ConfigLatch.Bind(hardwareManager);
        }

        /// <summary>
        /// Initialize the digital temperature sensor
        /// </summary>
        public override void Init()
        {
            // Resolution is set before OperationMode, so the mode write carries the new resolution
            // bits. While Sync is true, every setter writes even when its value is unchanged.
            Sync = true;

            MinTemperatureLimit = -55.0;
            MaxTemperatureLimit = 120.0;
            // Setting the resolution also sets the one-shot wait time to 300 ms.
            Resolution = ResolutionSettings.OneQuarterDegC;
            OperationMode = OperationModes.Continuous;

            Sync = false;
        } // Init

        /// <summary>
        /// Check for temperature limits.
        /// </summary>
        public bool CheckTemperatureLimits(bool tryOneShot, 
                                           ref Double temperatureReading)
        {
            bool temperatureWarning = false;

            // if asked for, try OneShot reading first 
            if (tryOneShot)
            {
                // When tryOneShot is false, the cached reading is cleared so that a fresh
                // continuous reading is made.
                m_TemperatureReading = GetOneShotTemperatureReadingInDegC();
            }
            else
            {
                m_TemperatureReading = INVALID_TEMPERATURE_READING;
            }

            // if OneShot reading failed, try Continuous reading
            if (m_TemperatureReading == INVALID_TEMPERATURE_READING)
            {
                m_TemperatureReading = GetTemperatureReadingInDegC();
            }

            temperatureReading = m_TemperatureReading;

            // The bounds are inclusive, so a reading equal to a limit raises a warning. An invalid
            // reading of -275 is always below the minimum, so it also warns.
            if ((m_TemperatureReading >= MaxTemperatureLimit) ||
                 m_TemperatureReading <= MinTemperatureLimit)
            {
                temperatureWarning = true;
            }

            return temperatureWarning;
        } // CheckTemperatureLimits

        /// <summary>
        /// Gets temperature in One-Shot mode.
        /// NOTE: The time used in this version is the max conversion time for the
        /// current resolution.
        /// </summary>
        private double GetOneShotTemperatureReadingInDegC()
        {
            double oneShotTemperature = INVALID_TEMPERATURE_READING;

            if (OperationMode == OperationModes.OneShot)
            {
                ushort resolution   = (ushort) (2 * ((ushort)m_Resolution));
                // This differs from the mode write only in bit 4 (0xF0 versus 0xE0). That bit
                // starts a single conversion.
                ushort convLatch    = (ushort) (0xF0 | resolution | ((ushort)m_OperationMode));
                ConfigLatch.Set(convLatch);

                // DelayTimer takes seconds. For example, 300 ms becomes 0.3.
                DelayTimer convTimer = new DelayTimer(m_MaxConvTimeInMilliSecs/1000.0);

                // This busy-waits on the calling thread for the full worst-case conversion time.
                do
                {
                } while (convTimer.DelayDone() == false);

                oneShotTemperature = GetTemperatureReadingInDegC();
            }
            return (oneShotTemperature);
        }

        /// <summary>
        /// Reads the TempDataLatch and returns the value in degree celsius 
        /// </summary>
        private double GetTemperatureReadingInDegC()
        {
            double temperature = INVALID_TEMPERATURE_READING;

            ushort fract    = 0;
            ushort whole    = 0;

            TempDataLatch.Get(ref fract);

            // The high byte is the signed whole degrees and the low byte holds the fraction in its
            // top 4 bits.
            whole   = (ushort) (fract >> 8);
            fract  &= 0xFF;      // keep the low byte

            if ((whole & 0x80) == 0x80)
            {
                // This is the two's complement of a negative byte. For example, 0xFE gives ~0xFE &
                // 0xFF = 1, and -1 - 1 = -2.
                whole       = (ushort) (~whole & 0xFF);
                temperature = -1*(double)whole - 1;
            }
            else
            {
                temperature = (double)whole;
            }

            if (fract != 0)
            {
                // Each unit of the top fraction nibble is 1/16 degree. For example, 0x40 >> 4 = 4,
                // and 4 * 0.0625 = 0.25.
                double fractionVal = (double)((ushort)(fract >> 4)*0.0625);
                temperature = temperature + fractionVal;
            }

            // Readings below the minimum limit are reported as invalid, which makes the callers
            // fall back to another read.
            if (temperature < MinTemperatureLimit)
            {
                temperature = INVALID_TEMPERATURE_READING;
            }

            return temperature;
        } // GetTemperatureReadingInDegC

        /// <summary>
        /// Sets the maximum conversion time in milli seconds
        /// </summary>
        private void SetMaxConvTimeInMilliSecs(ResolutionSettings setting)
        {
            // These times double with each finer resolution step. Unknown values use the
            // half-degree time.
            switch (setting)
            {
                case ResolutionSettings.OneDegC:
                    m_MaxConvTimeInMilliSecs = 75;
                    break;

                case ResolutionSettings.OneQuarterDegC:
                    m_MaxConvTimeInMilliSecs = 300;
                    break;

                case ResolutionSettings.OneEighthDegC:
                    m_MaxConvTimeInMilliSecs = 600;
                    break;

                case ResolutionSettings.OneSixteenthDegC:
                    m_MaxConvTimeInMilliSecs = 1200;
                    break;

                case ResolutionSettings.OneHalfDegC:
                default:
                    m_MaxConvTimeInMilliSecs = 150;
                    break;
            }
        }

    } // DigitalThermometer
}
