/*
 * Analyses step-calibration captures and formats a status message. SetStepCalMagnitudeData reduces
 * a capture to a step magnitude and an LO magnitude. SetStepCalJitterData analyses a second
 * capture and divides its step magnitude by the stored one, so it must follow the first call. The
 * validation result comes from the caller through the constructor or Result and only selects the
 * message and IsStepCalError; it is never computed here.
 */
using System;
using System.Text;
using Agilent.CommonBaseband.DspLib;

namespace HADS
{
    public class StepCalValidationHelper
    {
        private StepCalValidationResult m_result;
        private double m_stepMagnitude;
        private double m_LOMagnitude;
        private double m_jitterRatio;
        private Complex[] m_stepCalMagnitudeData;
        private Complex[] m_stepCalJitterData;

        public StepCalValidationHelper(StepCalValidationResult result)
        {
            m_result = result;
        }

        public StepCalValidationResult Result
        {
            get { return m_result; }
            set { m_result = value; }
        }

        public double LOMagnitude
        {
            get { return m_LOMagnitude; }
        }

        public double StepMagnitude
        {
            get { return m_stepMagnitude; }
        }

        public double JitterRatio
        {
            get { return m_jitterRatio; }
        }

        public Complex[] StepCalMagnitudeData
        {
            get { return m_stepCalMagnitudeData; }
        }

        public Complex[] StepJitterData
        {
            get { return m_stepCalJitterData; }
        }

        public bool IsStepCalError
        {
            get { return m_result != StepCalValidationResult.stepCalOkay; }
        }

        public void SetStepCalMagnitudeData(Complex[] value)
        {
            StepCalAnalyze(value, out m_stepMagnitude, out m_LOMagnitude);
            m_stepCalMagnitudeData = value;
        }

        public void SetStepCalJitterData(Complex[] value)
        {
            double mag = 0, LO = 0;
            StepCalAnalyze(value, out mag, out LO);
            m_stepCalJitterData = value;
            // Before SetStepCalMagnitudeData, m_stepMagnitude is 0, so the ratio comes out
            // infinite or NaN under double division. Example: magnitudes 2.0 then 0.1 give 0.05.
            m_jitterRatio = mag / m_stepMagnitude;
        }

        public String GenerateInfoString()
        {
            StringBuilder info = new StringBuilder();
            // Results without a case yield an empty string.
            switch (m_result)
            {
                case (StepCalValidationResult.stepCalOkay):
                    info.Append("Step Cal Signal is valid.");
                    // Arguments are ordered magnitude, jitter, LO, so {2} prints LO and {1} the
                    // jitter ratio.
                    info.AppendFormat("  Magnitude - {0:F4}, LO - {2:F4}, Jitter Ratio - {1:F2}", m_stepMagnitude, m_jitterRatio, m_LOMagnitude);
                    break;
                case (StepCalValidationResult.stepCalTooLow):
                    info.Append("Step Cal Signal too low.");
                    info.AppendFormat("  Magnitude - {0:F4}, LO - {1:F4}", m_stepMagnitude, m_LOMagnitude);
                    break;
                case (StepCalValidationResult.stepCalJitter):
                    info.Append("Step Cal Signal is jittering.");
                    info.AppendFormat("  Magnitude - {0:F4}, LO - {2:F4}, Jitter Ratio - {1:F2}", m_stepMagnitude, m_jitterRatio, m_LOMagnitude);
                    break;
                case (StepCalValidationResult.stepCalMeasurementError):
                    info.Append("Step Cal unknown measurement error");
                    break;
                case (StepCalValidationResult.stepCalBadHardware):
                    info.Append("Step Cal invalid Digital IF hardware");
                    break;
                case (StepCalValidationResult.stepCalOverload):
                    info.Append("Step Cal Signal overload");
                    break;
            }
            return info.ToString();
        }

        /// <summary>
        /// Uses the first sample as the LO reference, finds the largest distance of any later
        /// sample from it, and splits the later samples at half that distance. Samples at or beyond
        /// it go into a running mean for the step level; the rest join the first sample in a
        /// running mean for the LO level. stepMag is the distance between the two means and loMag
        /// the magnitude of their midpoint. Example: 0, 0, 2, 2 gives max 2, LO mean 0, step mean
        /// 2, stepMag 2, loMag 1. An empty array throws on stepCalData[0].
        /// </summary>
        private void StepCalAnalyze(Complex[] stepCalData, out double stepMag, out double loMag)
        {
            Complex first = stepCalData[0];
            double max = 0;
            for (int i = 1; i < stepCalData.Length; i++)
            {
                double d = (stepCalData[i] - first).Mag();
                if (d > max)
                    max = d;
            }
            double halfMag = max / 2;
            Complex loVector = first;
            double lCount = 1;
            Complex stepVector = new Complex();
            double sCount = 0;
            for (int i = 1; i < stepCalData.Length; i++)
            {
                // If every sample equals the first, halfMag is 0 and all later samples land here,
                // so stepMag comes out 0.
                if ((stepCalData[i] - first).Mag() >= halfMag)
                {
                    sCount++;
                    // Incremental mean: with n samples the old mean is weighted (n-1)/n and the
                    // new sample 1/n, so no running sum is kept.
                    stepVector = ((sCount - 1) / sCount) * stepVector + (1 / sCount) * stepCalData[i];
                }
                else
                {
                    lCount++;
                    loVector = ((lCount - 1) / lCount) * loVector + (1 / lCount) * stepCalData[i];
                }
            }
            stepMag = (stepVector - loVector).Mag();
            loMag = ((stepVector / 2) + (loVector / 2)).Mag();
        }
    }
}
