/*
 * Converts one raw latch value into a temperature reading by fixed linear scaling, and binds that
 * latch to the hardware.
 */
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Temp sensor on boards like DCBIAS, ENVCTL
    /// </summary>
    public class AnalogThermometer : Thermometer
    {
        public Latch TempDataLatch;

        public override double TemperatureReading
        {
            get
            {
                // For example, a latch value of 1024 gives 1024*250/4096 = 62.5.
                return (TempDataLatch.Value * 100.0 * 2.5 / 4096.0);
            }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            this.TempDataLatch.Bind(hardwareManager);
        }
    }
}
