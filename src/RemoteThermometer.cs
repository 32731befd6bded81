using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Representation of a remote thermometer
    /// </summary>
    public class RemoteThermometer : Thermometer
    {
        // Class variables initiated from XML
        public Latch TemperatureLatch;
        /// <summary>
        /// Both of these are set from XML. The defaults give reading = raw * 1 - 0, so the raw
        /// value passes through unchanged.
        /// </summary>
        public double ScaleFactor;
        public double Offset;

        /// <summary>
        /// Default constructor
        /// </summary>
        public RemoteThermometer()
        {
            ScaleFactor = 1;
            Offset = 0;
        }

         /// <summary>
        /// Read the temperature of the sensor
        /// </summary>
        public override double TemperatureReading
        {
            get
            {
                // Integer latches are scaled from Value, while floating-point latches are read
                // through GetReal. Both use the same scale and offset.
                if (!TemperatureLatch.UsesFloatingPointValues)
                {
                    return (double)TemperatureLatch.Value * ScaleFactor - Offset;
                }
                else
                {
                    Double data = 0;
                    TemperatureLatch.GetReal(ref data);
                    return data * ScaleFactor - Offset;
                }
                
            }
        }

        /// <summary>
        /// Binds all sensor latches to the hardware
        /// </summary>
        /// <param name="hardwareManager">Hardware manager</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            TemperatureLatch.Bind(hardwareManager);
        }
    } // RemoteThermometer
}
