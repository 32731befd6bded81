namespace HADS
{
    /// <summary>
    /// Subclass for RFPresel noise model parameters
    /// </summary>
    public class RfPreselNoiseModelParameters : NoiseModelParameters
    {
        //The two noise densities for the two LOs in RFPresel, which can be used by some algorithms
        //that are aware of the LOs used for the scan.
        double m_eLONoiseDensity1NPRU;
        double m_eLONoiseDensity2NPRU;

        /// <summary>
        /// constructor
        /// </summary>
        public RfPreselNoiseModelParameters()
        {
            // Both LO densities start at zero, so algorithms that read them before a scan sets
            // them see zero rather than a measured value.
            m_eLONoiseDensity1NPRU = 0;
            m_eLONoiseDensity2NPRU = 0;
        }

        /// <summary>
        /// LO1 Noise denisty 
        /// </summary>
        public double LONoiseDensity1
        {
            get
            {
                // Returns the stored value unchanged; no unit conversion or range check happens
                // here.
                return m_eLONoiseDensity1NPRU;
            }
            set
            {
                m_eLONoiseDensity1NPRU = value;
            }
        }

        /// <summary>
        /// LO2 Noise density
        /// </summary>
        public double LONoiseDensity2
        {
            get
            {
                return m_eLONoiseDensity2NPRU;
            }
            set
            {
                m_eLONoiseDensity2NPRU = value;
            }
        }
    }
}
