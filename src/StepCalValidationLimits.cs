/*
 * Holds two step-cal thresholds, a step magnitude limit and a jitter ratio limit, set at
 * construction and changeable through the properties; it performs no comparison itself.
 */
namespace HADS
{
    public class StepCalValidationLimits
    {
        private double m_stepMagnitudeLimit;
        private double m_jitterRatioLimit;

        /// <summary>
        /// Step magnitude comes first, then jitter ratio.
        /// </summary>
        public StepCalValidationLimits(double stepMag, double jitterRatio)
        {
            m_stepMagnitudeLimit = stepMag;
            m_jitterRatioLimit = jitterRatio;
        }

        public double StepMagnitudeLimit
        {
            get { return m_stepMagnitudeLimit; }
            set { m_stepMagnitudeLimit = value; }
        }

        public double JitterRatioLimit
        {
            get { return m_jitterRatioLimit; }
            set { m_jitterRatioLimit = value; }
        }
    }
}
