namespace HADS
{
    using System;

    /// <summary>
    /// Input attenuation of the LC front end (bound by LCSAFecSignalRoute as
    /// "LCSAFeInputAttenuation"). The setting is given in electronic attenuator steps and written
    /// to the value latch as a whole step count.
    /// </summary>
    public class LCSAFeInputGain : LogicalMeasHW
    {
        /// <summary>
        /// The latch the step count is written to.
        /// </summary>
        public Latch ValueLatch;

        private double m_Gain;

        /// <summary>
        /// Gets or sets the input attenuation in electronic attenuator steps. A fractional value
        /// is rounded to the nearest step before it is written.
        /// </summary>
        public double Gain
        {
            get { return m_Gain; }
            set
            {
                m_Gain = value;
                if (ValueLatch != null && ValueLatch.Bound)
                {
                    ValueLatch.Set((int)Math.Round(value));
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ValueLatch.Bind(hwMgr);
        }
    }
}
