using Agilent.Physics;
using Keysight.Physics.IVIDriverAdapter;
using HwMgr.Devices;
namespace HADS
{
    /// <summary>
    /// Carrier TRAC component of agilent U5303 data converter
    /// </summary>
    public class U5303CarrierTracThermometer : U5303Thermometer
    {
        /// <summary>
        /// A double holding the most recently measured temperature value.
        /// </summary>            
        private double m_TemperatureReading;

        /// <summary>
        /// Constructor for the U5303 thermometer.
        /// </summary>
        public U5303CarrierTracThermometer()
        {
            this.m_TemperatureReading = Thermometer.INVALID_TEMPERATURE_READING;
        }

        /// <summary>
        /// Gets the Carrier TRAC temperature of the U5303 D/63A board.
        /// </summary>
        public override double TemperatureReading
        {
            get
            {
                if (ValidHardware)
                {
                    // Reports the Carrier Trac reading through TemperatureReading. On invalid
                    // hardware it keeps returning the invalid marker set in the constructor.
                    m_TemperatureReading = m_MD2DriverAdapter.GetCarrierTracTemperatureReading();
                }
                return m_TemperatureReading;
            }
        }
    }
}
