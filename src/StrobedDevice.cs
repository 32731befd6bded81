using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Representation of a strobed device containing a Delta Sigma A/D converter
    /// </summary>
    public abstract class StrobedDevice : Thermometer
    {
        // Class variables initiated from XML
        public Latch StrobeLatch;
        /// <summary>
        /// Both latches must be set before Bind is called, because Bind does not check them for
        /// null.
        /// </summary>
        public Latch ValueLatch;

        /// <summary>
        /// Binds all device latches to the hardware
        /// </summary>
        /// <param name="hardwareManager">Hardware manager</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            StrobeLatch.Bind(hardwareManager);
            ValueLatch.Bind(hardwareManager);
        }

        /// <summary>
        /// Reads the ADC
        /// </summary>
        /// <returns>Raw ADC value</returns>
        protected ushort GetStrobedReading()
        {
            ushort data = 0;

            // Writing 1 to the strobe starts a conversion. The value latch is read only after the
            // wait below.
            StrobeLatch.Set(1);

            // The 0.1 wait must cover the ADC conversion time, or a stale value is read.
            SystemTimer.Tarry(0.1);      // waits for ADC conversion

            ValueLatch.Get(ref data);   // should return a 16-bit data value

            return data;
        } // GetStrobedReading
    } // StrobedDevice
}
