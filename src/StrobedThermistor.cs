using System;

namespace HADS
{
    /// <summary>
    /// Representation of a thermistor attached to an A/D converter
    /// </summary>
    public class StrobedThermistor : StrobedDevice
    {
        /// <summary>
        /// Lazy evaluation of the temperature
        /// </summary>
        public override double TemperatureReading
        {
            get 
            {
                // The raw value is shifted into an int and divided by 2^24: bit 10 lands on the
                // sign bit, so the low 11 bits read as a signed count over 8. For example, raw
                // 0x0010 gives 2 and raw 0x0400 gives -128.
                double       InputVolts = (GetStrobedReading() << 21) / 16777216.0;
                // This fifth-order polynomial maps the input value to degrees C. At an input of 0
                // it returns about 37.98.
                return (0.000000219903 * Math.Pow(InputVolts, 5.0) -
                          0.000030283088 * Math.Pow(InputVolts, 4.0) +
                          0.001681768021 * Math.Pow(InputVolts, 3.0) -
                          0.043370479229 * Math.Pow(InputVolts, 2.0) +
                          1.851575505191 * InputVolts +
                         37.982952414336);
            }

        } // TemperatureReading
    } // StrobedThermistor
}
