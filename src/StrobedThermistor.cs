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
                // The 16-bit raw value is shifted into an int and divided by 2^24. For example,
                // raw 0x0800 gives (2048 << 21) / 16777216 = 256.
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
