using System;
using System.Linq;
using System.Diagnostics;

using Agilent.Physics.Logging;
using Agilent.Physics.Instrument;
using Agilent.Physics.Instrument.Chip;
using Agilent.Physics.Timing;
using Agilent.Physics.BasicMath;

namespace HADS
{
    /// <summary>
    /// Models the Genova Ref Board series with the phase noise improvement for lower resolution bandwiths based
    /// on using a wider loop bandwidth reference PLL and the 20 timebase voltage detector with an attenuator
    /// </summary>
    public class GenovaFrequencyReferencePlusP2 : GenovaFrequencyReferencePlusP1
    {
        /// <summary>
        /// Largest attenuator code; every write is clamped to it, and reaching it (or 0) ends the
        /// tuning loops.
        /// </summary>
        private const int MAXTIMEBASEATTENUATION = 31;

        // Voltage Scaling for for the Detector circuit = (3 * .410 + 20 * .504)/(3 + 20 + 30) - 5 * .745/45 = .405
        // (3*.410 + 20*.504)/(93) - (.745/9) = (1.23 + 10.08)/93 - (5 / 9) * (.745/5)
        // = 0.1511 
        private const double TimebaseDetectorVoltageScaling = 0.1511;   
        private const int DiagMuxExtTimebaseVoltageLatchValue = 0;
        private const int DiagMuxIntTimebaseVoltageLatchValue = 1;
        private const double ExtRefAmpTargetPower = 0.8720125;

        /// <summary>
        /// Latch that controls the 20MHz Detector switch indicator board
        /// </summary>
        public Latch TimebaseAttenuatorLatch;

        /// <summary>
        /// 20 MHz Doubler Voltage - 
        /// </summary>
        public Latch Timebase20MHzDoublerAdc;

        private uint m_AttenuatorSetting;

        /// <summary>
        /// reads the external voltage detector
        /// </summary>
        public double ExternalRefVoltage
        {
            get
            {
                // The read switches the diagnostic mux to the external detector; it is put back on
                // the internal channel afterwards, since other readers expect that routing.
                double volt = ReadDiagADC(DiagMuxExtTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling);
                DiagMuxLatch.Set(DiagMuxIntTimebaseVoltageLatchValue);
                return volt;
            }
        }

        /// <summary>
        ///  if the timebase is routed through a non-bypassed attenuator this will provide the attenuation
        /// </summary>
        public override int TimeBaseSourceAttenuation
        {
            get
            {
                return (int)TimebaseAttenuatorLatch.Value;
            }
        }

        /// <summary>
        /// Reads the 20 MHz Timebase voltage detector after the d
        /// </summary>
        protected double Timebase20MHzDoublerVoltage
        {
            get
            {
                return (int)Timebase20MHzDoublerAdc.Value * DiagADCCountToVoltScaling;
            }
        }

         /// <summary>
        /// Attenuator setting when routing an external reference through the attenuator
        /// </summary>
        protected uint AttenuatorSetting
        {
            get { return m_AttenuatorSetting; }
            set
            {
                // m_sync forces a write even when the value is unchanged, so the latch can be made
                // to match the cached setting.
                if (value != m_AttenuatorSetting || m_sync)
                {
                    m_AttenuatorSetting = Math.Min(value, MAXTIMEBASEATTENUATION);
                    TimebaseAttenuatorLatch.Set(m_AttenuatorSetting);

                }
            }
        }


        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            TimebaseAttenuatorLatch.Bind(hwMgr);
            Timebase20MHzDoublerAdc.Bind(hwMgr);
        }

        /// <summary>
        /// Make the fractional-N divider setting and programs presto's switching speed mode
        /// </summary>
        protected override void ProgramDividerAndPresto()
        {
            switch (m_TimebaseSource)
            {
                case GenovaFrequencyReference.TimebaseSource.InternalReference:
                case GenovaFrequencyReference.TimebaseSource.ExternalPulseReference:
                    EnableHighPerformanceMode();
                    return;
                case GenovaFrequencyReference.TimebaseSource.ExternalReference:
                    // 10 MHz, or 100 MHz without phase sync, uses the x1 divider path; any other
                    // frequency goes through the fractional-N divider.
                    if(ExternalReferenceFrequency == 10e6 || (ExternalReferenceFrequency == 100e6 && !RefSyncPhaseEnable))
                        EnableHighPerformanceMode();
                    else
                    {
                        TimebaseMultEnabled = false;
                        ReferenceDivider = FindFreqDividerNumber(ExternalReferenceFrequency);
                        ClearReferenceAttenuation();
                        m_PhaseDetFreq = ExternalReferenceFrequency / ReferenceDivider;
                        // The sweep runs at twice the phase detector frequency and starts at 600e6
                        // to match the Div2 mode set just before.
                        PllDivideMode = PllDivMode.Div2;

                        ReferenceLOFracNSweepInfo sweepInfo = new ReferenceLOFracNSweepInfo(2 * m_PhaseDetFreq);
                        sweepInfo.Start.Freq = 600e6;
                        m_FracN.SetupSweep(sweepInfo);
                    }
                    return;
                // Nothing is programmed while auto-sense is still finding the source.
                case GenovaFrequencyReference.TimebaseSource.AutoSenseExternalReference:
                    return;
            }
        }

        /// <summary>
        /// Determines the setting for the Timebase Multiplier Gain Switch and the 20MHz Detector HPM based
        /// on based on input power (for Ext Ref) or voltage (Int Ref)
        /// </summary>
        protected void SetupReferenceAttenuation()
        {
            int loopCount;
            // if routing internal ref through the attenuator attempt to set the input level to 0.5V
            // the equation is: YIG Power = 20*log(AttenuatorSetting / Measured 20MHz Detector Voltage) 
            // attenuator setting = 10log(Measured 20MHz Detector Voltage/ YIG Power) 
            if (m_TimebaseSource == GenovaFrequencyReference.TimebaseSource.InternalReference ||
                m_TimebaseSource == GenovaFrequencyReference.TimebaseSource.ExternalPulseReference)
            {
                // Multiplier gain is set low and a middle attenuation is applied before reading,
                // so the first reading lies in range for the correction.
                TimebaseMultGainLatch.Set(0);
                AttenuatorSetting = 4;
                SystemTimer.Tarry(0.002);
                // Target for the Timebase Voltage is anywhere between 0.2 and 0.5 V
                double timeBaseVolt = Timebase20MHzDoublerVoltage;
                loopCount = 0;
                while (timeBaseVolt < 0.2 || timeBaseVolt > 0.5)
                {
                    // Stops at either end of the attenuator, where a further step cannot move the
                    // level, and after three corrections.
                    if (AttenuatorSetting == 0 || AttenuatorSetting == MAXTIMEBASEATTENUATION || loopCount++ >= 3)
                        break;
                    // dB error against 0.5 V; for example 0.25 V gives about 6 dB, so attenuation
                    // falls by 6 to 4 - 6 = -2, clamped to 0.
                    double calculatedEqSetting = 20 * Math.Log10(0.5 / timeBaseVolt);
                    double calculatedSetting = AttenuatorSetting - calculatedEqSetting;
                    if (calculatedSetting < 0)
                        calculatedSetting = 0;
                    else if (calculatedSetting > MAXTIMEBASEATTENUATION)
                        calculatedSetting = MAXTIMEBASEATTENUATION;
                    else calculatedSetting = Math.Ceiling(calculatedSetting);
                    AttenuatorSetting = (uint)(calculatedSetting);
                    // Waits 2 ms for the detector to settle before reading again.
                    SystemTimer.Tarry(0.002);
                    timeBaseVolt = Timebase20MHzDoublerVoltage;
                }
                // loopCount can reach 3 on the last correction even if it succeeded, so the trace
                // can appear after a good result.
                if(loopCount >= 3)
                    PhysicsTrace.Trace(TraceEventType.Critical, "Unable to setup attenuator for Internal reference in three tries");

            }
            else if(ReferenceDivider == 1)
            {
                bool wasMultHi = TimebaseMultGainLatch.Value != 0;
                TimebaseMultGainLatch.Set(0);
                // After switching the multiplier gain down from high, waits for the detector to
                // settle before measuring input power.
                if (wasMultHi)
                    SystemTimer.Tarry(0.001);
                double externalRefPower = CalculateExternalRefInputPower();
                bool solutionFound = false;
                // With strong input (4 or more on the fitted power scale) zero attenuation is
                // tried first, and kept if the doubler detects above 0.2 V.
                if (externalRefPower >= 4)
                {
                    AttenuatorSetting = 0;
                    SystemTimer.Tarry(0.002);
                    if (Timebase20MHzDoublerVoltage > 0.2)
                        solutionFound = true;
                }
                if (!solutionFound)
                {
                    // determine the power based upon successive approximation using two equations
                    AttenuatorSetting = 3;
                    // Otherwise uses high multiplier gain with 3 of attenuation as the start for
                    // the successive approximation.
                    TimebaseMultGainLatch.Set(1);
                    SystemTimer.Tarry(0.01);
                }

                
                loopCount = 0;
                double timeBaseVolt = Timebase20MHzDoublerVoltage;
                while (!solutionFound)
                {
   
                    if (loopCount++ >= 5 || AttenuatorSetting == 0 || AttenuatorSetting == MAXTIMEBASEATTENUATION)
                        break;
                    double calculatedEqTimebasePower= CalculateEquivalentInputPower(timeBaseVolt);

                    double pwrError = ExtRefAmpTargetPower - calculatedEqTimebasePower; //(which is likely to be negative)
                    // Corrections within 1 of the target are not applied; the loop just reads
                    // again.
                    if (Math.Abs(pwrError) > 1)
                    {
                        // A negative error, meaning too much power, raises the attenuation by its
                        // magnitude, rounded up.
                        int calculatedSetting = (int)Math.Ceiling(AttenuatorSetting - pwrError); 
                        if (calculatedSetting < 0)
                            calculatedSetting = 0;
                        else if (calculatedSetting > MAXTIMEBASEATTENUATION)
                            calculatedSetting = MAXTIMEBASEATTENUATION;
                        AttenuatorSetting = (uint)(calculatedSetting);
                    }
                    SystemTimer.Tarry(0.002);
                    timeBaseVolt = Timebase20MHzDoublerVoltage;
                    // should usually find a solution within 0.1V of this
                    if (timeBaseVolt >= 0.44 && timeBaseVolt <= 0.5)
                        solutionFound = true;
                }
                if(!solutionFound && loopCount >= 5)
                    PhysicsTrace.Trace(TraceEventType.Critical, "Unable to setup attenuator for External reference in five tries");

            }
            else
            {
                // With a divided external reference the attenuator is bypassed.
                AttenuatorSetting = 0;
            }
        }

        /// <summary>
        /// clears the decounpling path for the reference input and turns off the timebase attenuator
        /// </summary>
        protected void ClearReferenceAttenuation()
        {
            AttenuatorSetting = 0;
        }

        private void EnableHighPerformanceMode()
        {

            // The multiplier is on for the internal reference and for a 10 MHz external one; a 100
            // MHz external reference runs without it.
            if (InternalRefEnabled || (!InternalRefEnabled && ExternalReferenceFrequency == 10e6))
                TimebaseMultEnabled = true;
            else TimebaseMultEnabled = false;
            ReferenceDivider = 1;
            // Attenuation is tuned after the divider is set to 1, since SetupReferenceAttenuation
            // only tunes the external path when ReferenceDivider is 1.
            SetupReferenceAttenuation();

            PllDivideMode = PllDivMode.Div6;
            m_PhaseDetFreq = 100e6;
        }

        private double CalculateExternalRefInputPower()
        {
            double freqMHz = ExternalReferenceFrequency / 1e6;
            double[] eqFitCoef = new double[4];
            // Coefficients of a cubic in ln(ADC counts), each linear in the reference frequency in
            // MHz.
            eqFitCoef[0] = -0.0009624703 * freqMHz + 0.2522954;
            eqFitCoef[1] = 0.01623512 * freqMHz - 4.085434;
            eqFitCoef[2] = -0.09019944 * freqMHz + 27.99064;
            eqFitCoef[3] = 0.1845949 * freqMHz - 81.25266;
            // the first read doesn't work correctly as it is always reading a little less than 10 counts more 
            // than the previous direct-diode detector voltage, so reject the result when this pattern occurs.
            double oldReading = ReadDiagADCRaw(DiagMuxExtTimebaseVoltageLatchValue);
            int loopCounter = 0;
            bool goodResult = false;
            do
            {
                SystemTimer.Tarry(300e-6);
                double newReading = ReadDiagADCRaw(DiagMuxExtTimebaseVoltageLatchValue);
                // A reading within 10 counts of the previous one counts as settled; at most about
                // 11 extra reads are made, and the result is used even if it never settles.
                if (Math.Abs(newReading - oldReading) < 10)
                    goodResult = true;
                oldReading = newReading;
                loopCounter++;
            } while (!goodResult && loopCounter <= 10);
            // The result is read once more after settling; a zero count makes the logarithm
            // negative infinity.
            double lnVolt = Math.Log(ReadDiagADCRaw(DiagMuxExtTimebaseVoltageLatchValue));
            // Returns the mux to the internal channel for later reads.
            DiagMuxLatch.Set(DiagMuxIntTimebaseVoltageLatchValue);    // setup for later usage
            return eqFitCoef[0] * lnVolt * lnVolt * lnVolt + eqFitCoef[1] * lnVolt * lnVolt
                + eqFitCoef[2] * lnVolt + eqFitCoef[3];
        }

        private double CalculateEquivalentInputPower(double voltage)
        {
            // Fifth-order polynomial fit from doubler detector voltage to equivalent input power,
            // on the same scale as ExtRefAmpTargetPower.
            return 1382.81 * MathFunctions.FastPow(voltage, 5) - 2491.26 * MathFunctions.FastPow(voltage, 4) + 1767.81 * MathFunctions.FastPow(voltage, 3) -
                635.736 * MathFunctions.FastPow(voltage, 2) + 139.872 * voltage - 18.6153;
        }
		
    }
}
