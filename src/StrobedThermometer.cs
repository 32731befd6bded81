using System;

namespace HADS
{
    /// <summary>
    /// Representation of a strobed thermometer
    /// </summary>
    public class StrobedThermometer : StrobedDevice
    {
        /// <summary>
        /// Lazy evaluation of the temperature
        /// </summary>
        public override double TemperatureReading
        {
            // This uses integer division, so the result is whole degrees and the fraction is
            // truncated. For example, 0x1A80 / 256 = 26.
            get { return (GetStrobedReading() / 256); }
        } // TemperatureReading
    } // StrobedThermometer
}
