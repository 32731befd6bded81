/*
 * Holds one band path's noise-model terms as plain read-write properties: input, back-end, flat,
 * sloped and LO noise densities, plus a reference temperature and a temperature slope. Row-change
 * handlers create an instance on first use for a key, then fill one term each as their files
 * report.
 */
namespace HADS
{
    using System.Runtime.CompilerServices;

    public class NoiseModelParameters
    {
        private double m_backEndNoiseDensityNPRU;
        private double m_eLONoiseDensityNPRU;
        private double m_flatInputNoiseNPRU;
        private double m_inputNoiseDensityNPRU;
        private double m_noiseCorrectionTempSlope;
        private double m_slopedInputNoiseNPRU;
        private double m_tempAtNoiseCorrectionAdj;

        /// <summary>
        /// Every term starts at zero, so a term not yet reported adds no noise, and a zero slope
        /// yields a 0 dB temperature correction.
        /// </summary>
        public NoiseModelParameters()
        {
            this.m_inputNoiseDensityNPRU = 0.0;
            this.m_backEndNoiseDensityNPRU = 0.0;
            this.m_flatInputNoiseNPRU = 0.0;
            this.m_slopedInputNoiseNPRU = 0.0;
            this.m_tempAtNoiseCorrectionAdj = 0.0;
            this.m_noiseCorrectionTempSlope = 0.0;
            this.m_eLONoiseDensityNPRU = 0.0;
        }

        public double BackEndNoiseDensity
        {
            get
            {
                return this.m_backEndNoiseDensityNPRU;
            }
            set
            {
                this.m_backEndNoiseDensityNPRU = value;
            }
        }

        public double FlatInputNoiseDensity
        {
            get
            {
                return this.m_flatInputNoiseNPRU;
            }
            set
            {
                this.m_flatInputNoiseNPRU = value;
            }
        }

        public double InputNoiseDensity
        {
            get
            {
                return this.m_inputNoiseDensityNPRU;
            }
            set
            {
                this.m_inputNoiseDensityNPRU = value;
            }
        }

        public double LONoiseDensity
        {
            get
            {
                return this.m_eLONoiseDensityNPRU;
            }
            set
            {
                this.m_eLONoiseDensityNPRU = value;
            }
        }

        public double NoiseCorrectionTempSlope
        {
            get
            {
                return this.m_noiseCorrectionTempSlope;
            }
            set
            {
                this.m_noiseCorrectionTempSlope = value;
            }
        }

        public double SlopedInputNoiseDensity
        {
            get
            {
                return this.m_slopedInputNoiseNPRU;
            }
            set
            {
                this.m_slopedInputNoiseNPRU = value;
            }
        }

        /// <summary>
        /// Reference temperature that CalculateDANL subtracts from the current temperature before
        /// multiplying by NoiseCorrectionTempSlope.
        /// </summary>
        public double TempAtNoiseCorrectionAdj
        {
            get
            {
                return this.m_tempAtNoiseCorrectionAdj;
            }
            set
            {
                this.m_tempAtNoiseCorrectionAdj = value;
            }
        }
    }
}
