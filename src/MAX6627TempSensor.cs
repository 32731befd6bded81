/*
 * Reads a temperature from a 16-bit latch that must be assigned to m_TempSensor before Bind. Bind
 * binds the latch and reports a critical error when binding fails.
 */
namespace HADS
{
    /// <exclude/>
    internal class MAX6627TempSensor : Thermometer
    {
        public Latch m_TempSensor;
        public double m_ScaleFactor;

        public MAX6627TempSensor()
        {
            m_TempSensor = null;
            m_ScaleFactor = 16.0;
        }

        public override double TemperatureReading
        {
            get
            {
                ushort dataByte = 0;
                m_TempSensor.Get(ref dataByte);
                // The short cast keeps the sign through the arithmetic shift; raw 3200 gives 400,
                // and 400 divided by 16 gives 25.0.
                return (((short)dataByte >> 3) / m_ScaleFactor);
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            // Get the proper interfaces
            m_TempSensor.Bind(hardwareManager);

            if (m_TempSensor.Bound == false)
            {
                this.insertError(Agilent.Physics.ReportEnumType.Critical, "MAX6627TempSensor.Bind() - Bind failure. Required latches not successfully bound");
            }
        }
    }
}
