using System;
using Agilent.Physics;
using Keysight.Physics.IVIDriverAdapter;
using HwMgr.Devices;

namespace HADS
{
    /// <summary>
    /// Thermometer component of agilent U5303 data converter
    /// </summary>
    public class U5303Thermometer : Thermometer
    {
        /// <summary>
        /// IVI device name 
        /// </summary>
        public string DeviceName;

        /// <summary>
        /// A double holding the most recently measured temperature value.
        /// </summary>            
        private double m_TemperatureReading;

        /// <summary>
        /// A double holding the most recently measured ADC temperature value.
        /// </summary>            
        private double m_ADCTemperatureReading;

        /// <summary>
        /// A double holding the most recently measured Carrier Trac temperature value.
        /// </summary>            
        private double m_CarrierTracTemperatureReading;

        /// <summary>
        /// Agilent U5303A driver adapter.
        /// </summary>
        protected MD2DriverAdapter m_MD2DriverAdapter;

        /// <summary>
        /// Constructor for the U5303 converter temperature sensor.
        /// </summary>
        public U5303Thermometer()
        {
            // Only this field is preset to the invalid marker. The ADC and Carrier Trac fields
            // start at 0.0 and return that until a successful read.
            this.m_TemperatureReading = Thermometer.INVALID_TEMPERATURE_READING;
        }

        /// <summary>
        /// Gets the temperature of the U5303 D/63A board.
        /// </summary>
        public override double TemperatureReading
        {
            get
            {
                // Without a connected driver, the last good or initial value is returned instead
                // of throwing.
                if (ValidHardware)
                {
                    m_TemperatureReading = m_MD2DriverAdapter.GetTemperatureReading();
                }
                return m_TemperatureReading;
            }
        }

        /// <summary>
        /// Property that returns the ADC temperature value.
        /// </summary>
        public double ADCCoreTemperature
        {
            get
            {
                if (this.ValidHardware)
                {
                    this.m_ADCTemperatureReading = this.m_MD2DriverAdapter.GetADCCoreTemperatureReading();
                }
                return this.m_ADCTemperatureReading;
            }
        }

        /// <summary>
        /// Property that returns the Carrier Trac temperature value.
        /// </summary>
        public double CarrierTracTemperature
        {
            get
            {
                if (this.ValidHardware)
                {
                    this.m_CarrierTracTemperatureReading = this.m_MD2DriverAdapter.GetCarrierTracTemperatureReading();
                }
                return this.m_CarrierTracTemperatureReading;
            }
        }

        /// <summary>
        /// Creates an IVI driver client
        /// </summary>
        public override void Init()
        {
            try
            {
                // this driver supports multi-instance, so the instance can be null
                m_MD2DriverAdapter = MD2DriverAdapter.Instance;

                // if the driver has not yet been instantiated and this is not a simulation 
                if (m_MD2DriverAdapter == null && !SimulatedHardware)
                {
                    // get the IVI device from the HardwareManager which has already loaded some of the important details
                    // about this device from the FPGA
                    IviDevice dev = HwMgr.HardwareManager.Instance.GetIviDevice(DeviceName, HardwareSuffix);
                    // instantiate the MD2DriverAdapter
                    m_MD2DriverAdapter = MD2DriverAdapter.GetAdapterFromResource(dev.DeviceResource, SimulatedHardware);
                }

                // if there was a problem connecting, report it
                if (!ValidHardware && !SimulatedHardware)
                {
                    String msg = "Aux WBDIF connection failed - It is possible that no custom FPGA was found or that there is a bad IVI driver installation";
                    if (m_MD2DriverAdapter != null)
                    {
                        string constructionErrors = m_MD2DriverAdapter.GetConstructionErrorMessages();
                        // The adapter's own construction errors replace the generic message only
                        // when they are non-empty.
                        if (!((constructionErrors == null) || (constructionErrors == "")))
                        {
                            msg = constructionErrors;
                        }
                    }

                    // this is an error that can be handled with a message box
                    HadsErrorBuilder.Instance.insertConstructionReport(Agilent.Physics.ReportEnumType.ModuleMissing, msg);
                }
            }
            catch (System.Exception e)
            {
                // this is an error that can be handled with a message box
                HadsErrorBuilder.Instance.insertConstructionReport(Agilent.Physics.ReportEnumType.DriverInitFailure, e.Message);
            }
        }
        
        /// <summary>
        /// Property that returns the validity of the thermometer. Used to determine
        /// the validity of the logical hardware data member. The hardware will not be
        /// valid if a driver adapter was not found.
        /// </summary>
        public virtual Boolean ValidHardware
        {
            get
            {
                Boolean validHardware = false;

                if (m_MD2DriverAdapter != null)
                {
                    // use driver to determine connection status
                    validHardware = m_MD2DriverAdapter.Connected;
                }

                return validHardware;
            }
        }

        /// <summary>
        /// Passes a reference to the HardwareManager to 
        /// bind hardware instruments
        /// </summary>
        /// <param name="hardwareManager">Reference to HardwareManager</param>
        public override void Bind(HardwareManager hardwareManager)
        {
        }

    }
}
