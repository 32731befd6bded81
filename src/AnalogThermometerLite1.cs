namespace HADS
{
    /// <summary>
    /// Specialty AnalogThermometerLite that allows you to select the STH chip to read temperatures.
    /// </summary>
    public class AnalogThermometerLite1 : AnalogThermometerLite
    {
        /// <summary>
        /// Data member that points to SAFecDiagnostics.
        /// </summary>
        protected SAFecDiagnosticsEconUWRev1 m_FecDiagnostics;
        /// <summary>
        /// Average of ten front end temperature readings.
        /// </summary>
        public override double TemperatureReading
        {
            get
            {
                double tempReading = 0;
                double reading = 0;
                // Ten back-to-back reads are averaged to smooth single-reading noise. For example,
                // readings summing to 453 give 45.3.
                for (int i = 0; i < 10; i++)
                {
                    tempReading = this.m_FecDiagnostics.FETemperature;
                    reading += tempReading;
                }
                tempReading = reading / 10;
                return tempReading;
            }
        }


        /// <summary>
        /// Call to bind basic hardware to logical component hardware object.
        /// </summary>
        /// <param name="hwMgr">A valid reference to the central hardware manager object.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The "as" cast yields null for a missing or different device, and TemperatureReading
            // would then throw.
            m_FecDiagnostics = hwMgr.GetHardware("SAFecDiagnostics") as SAFecDiagnosticsEconUWRev1;
        }

    }
}
