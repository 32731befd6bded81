/*
 * Reads the RFIO8 detector power and temperature ADCs for eight ports and writes the detector DAC
 * references and temperature-compensation adjustments. Bind attaches every latch and must precede
 * DoOrderedInit and any reading. DoOrderedInit writes the same default to both four-port groups.
 * TemperatureReading converts a raw ADC tick from the port 0 sensor to degrees Celsius.
 * GetPortPowerLevelAdcTick copies all eight raw power ticks into a caller-supplied array.
 */
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Logging;

namespace HADS
{
    public class RFIO8PwrDetector : LogicalMeasHW
    {
        /// <summary>
        /// Written to both adjustment latches (ports 0-3 and 4-7) by DoOrderedInit.
        /// </summary>
        public const uint DEFAULT_TEMP_COMP = 5000; // No Temperature compensation
        public const uint DEFAULT_DAC_REF = 0x3FAA; //0 dBm

        #region LatchRead Members

        public Latch m_Rfio8DetPwrPort0;
        public Latch m_Rfio8DetPwrPort1;
        public Latch m_Rfio8DetPwrPort2;
        public Latch m_Rfio8DetPwrPort3;
        public Latch m_Rfio8DetPwrPort4;
        public Latch m_Rfio8DetPwrPort5;
        public Latch m_Rfio8DetPwrPort6;
        public Latch m_Rfio8DetPwrPort7;
        public Latch m_Rfio8DetTempPort0;
        public Latch m_Rfio8DetTempPort1;
        public Latch m_Rfio8DetTempPort2;
        public Latch m_Rfio8DetTempPort3;
        public Latch m_Rfio8DetTempPort4;
        public Latch m_Rfio8DetTempPort5;
        public Latch m_Rfio8DetTempPort6;
        public Latch m_Rfio8DetTempPort7;

        #endregion LatchRead Members

        #region LatchWrite Members

        public Latch m_Rfio8Det0123DacReference;
        public Latch m_Rfio8Det4567DacReference;
        public Latch m_Rfio8DetAdjPorts0123;
        public Latch m_Rfio8DetAdjPorts4567;

        #endregion LatchWrite Members

        #region Methods

        /// <summary>
        /// Each get performs a fresh hardware read of port 0. Worked example: tick 2048 gives 2048
        /// * 3.3 / 4096 = 1.65 V, and (1.65 - 1.275) / 0.005 = 75.0 degrees.
        /// </summary>
        public virtual double TemperatureReading
        {
            get
            {
                // Temperature Reading in degree Celsius
                // Equation is based on TI TMP35 temperature sensor
                //  voltage = ((tick/4096)*3.3 v
                //  temperature = ((voltage - 1.275v)/0.005)

                return ((((double)GetPort0TempSensorAdcTick()) * 3.3 / 4096) - 1.275) / 0.005;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Initialize the LatchRead access objects.
            m_Rfio8DetPwrPort0.Bind(hwMgr);
            m_Rfio8DetPwrPort1.Bind(hwMgr);
            m_Rfio8DetPwrPort2.Bind(hwMgr);
            m_Rfio8DetPwrPort3.Bind(hwMgr);
            m_Rfio8DetPwrPort4.Bind(hwMgr);
            m_Rfio8DetPwrPort5.Bind(hwMgr);
            m_Rfio8DetPwrPort6.Bind(hwMgr);
            m_Rfio8DetPwrPort7.Bind(hwMgr);
            m_Rfio8DetTempPort0.Bind(hwMgr);
            m_Rfio8DetTempPort1.Bind(hwMgr);
            m_Rfio8DetTempPort2.Bind(hwMgr);
            m_Rfio8DetTempPort3.Bind(hwMgr);
            m_Rfio8DetTempPort4.Bind(hwMgr);
            m_Rfio8DetTempPort5.Bind(hwMgr);
            m_Rfio8DetTempPort6.Bind(hwMgr);
            m_Rfio8DetTempPort7.Bind(hwMgr);

            // Initialize the LatchWrite access objects.
            m_Rfio8Det0123DacReference.Bind(hwMgr);
            m_Rfio8Det4567DacReference.Bind(hwMgr);
            m_Rfio8DetAdjPorts0123.Bind(hwMgr);
            m_Rfio8DetAdjPorts4567.Bind(hwMgr);
        }

        public void DoOrderedInit()
        {
            // Default calibration.
            m_Rfio8Det0123DacReference.Set(1);
            m_Rfio8Det4567DacReference.Set(1);
            m_Rfio8DetAdjPorts0123.Set(DEFAULT_TEMP_COMP);
            m_Rfio8DetAdjPorts4567.Set(DEFAULT_TEMP_COMP);
        }

        // This does only port 0 for now
        public ushort GetPort0TempSensorAdcTick() // temperature on port 0 fet
        {
            ushort tempAdc = 0; // return value initialized to zero

            // The local starts at 0 so that a defined value is passed by ref into the latch read.
            m_Rfio8DetTempPort0.Get(ref tempAdc);

            return tempAdc;
        }

        /// <summary>
        /// The array must hold at least 8 elements, or an IndexOutOfRangeException is thrown at the
        /// first missing index; each ushort tick widens to int, and one temporary is reused for
        /// every port.
        /// </summary>
        public void GetPortPowerLevelAdcTick(int[] powerReading)
        {
            ushort tempAdc = 0;

            m_Rfio8DetPwrPort0.Get(ref tempAdc);
            powerReading[0] = tempAdc;

            m_Rfio8DetPwrPort1.Get(ref tempAdc);
            powerReading[1] = tempAdc;

            m_Rfio8DetPwrPort2.Get(ref tempAdc);
            powerReading[2] = tempAdc;

            m_Rfio8DetPwrPort3.Get(ref tempAdc);
            powerReading[3] = tempAdc;

            m_Rfio8DetPwrPort4.Get(ref tempAdc);
            powerReading[4] = tempAdc;

            m_Rfio8DetPwrPort5.Get(ref tempAdc);
            powerReading[5] = tempAdc;

            m_Rfio8DetPwrPort6.Get(ref tempAdc);
            powerReading[6] = tempAdc;

            m_Rfio8DetPwrPort7.Get(ref tempAdc);
            powerReading[7] = tempAdc;
        }

        #endregion Methods
    }
}
