using System;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Base class for temperature sensing devices
    /// </summary>
    public abstract class Thermometer : LogicalMeasHW
    {
        /// <summary>
        /// The value -275 is below absolute zero, so it cannot be a real reading and marks a failed
        /// or rejected read.
        /// </summary>
        public const double INVALID_TEMPERATURE_READING = -275;

        /// <summary>
        /// Abstract property for reading the temperature in degrees celsius
        /// </summary>
        public abstract Double TemperatureReading
        {
            get;
        }

    } // Thermometer
}
