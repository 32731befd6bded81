/*
 * Reads the inherited temperature latch but scales it with configurable factors and averages ten
 * reads; Bind comes from the base thermometer.
 */
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Temp sensor on boards like DCBIAS, ENVCTL
    /// </summary>
    public class AnalogThermometerLite : AnalogThermometer
    {
        public int ADCCountRange;
        public double ADCRefVoltage;
        public double VoltToTempScaleFactor;

        public override double TemperatureReading
        {
            get
            {
                double avgValue = 0;
                double latchValue = 0;

                // Read and average 10 times
                for (int i = 0; i < 10; i++)
                {
                    // Each pass reads TempDataLatch.Value again. If ADCCountRange is left at 0,
                    // the double division gives infinity or NaN instead of throwing.
                    latchValue = TempDataLatch.Value * VoltToTempScaleFactor * ADCRefVoltage / ADCCountRange;
                    avgValue = avgValue + latchValue;
                }
                latchValue = avgValue / 10;
                return latchValue;
            }
        }
    }
}
