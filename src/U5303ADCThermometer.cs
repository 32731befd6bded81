using Agilent.Physics;
using Keysight.Physics.IVIDriverAdapter;
using HwMgr.Devices;
namespace HADS
{
    /// <summary>
    /// ADC component of agilent U5303 data converter
    /// </summary>
    public class U5303ADCThermometer : U5303Thermometer
    {
        /// <summary>
        /// A double holding the most recently measured temperature value.
        /// </summary>            
        private double m_TemperatureReading;

        /// <summary>
        /// Constructor for the U5303 thermometer.
        /// </summary>
        public U5303ADCThermometer()
        {
            this.m_TemperatureReading = Thermometer.INVALID_TEMPERATURE_READING;
        }

        /// <summary>
        /// Gets the ADC temperature of the U5303 D/63A board.
        /// </summary>
        public override double TemperatureReading
        {
            get
            {
                if (ValidHardware)
                {
                    // Reports the ADC core reading through the common TemperatureReading property,
                    // so callers of the base type get the ADC value.
                    m_TemperatureReading = m_MD2DriverAdapter.GetADCCoreTemperatureReading();
                }
                return m_TemperatureReading;
            }
        }

 
    }
}
