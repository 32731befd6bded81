using System;

using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;                      // Utilities
using Agilent.PhysicsServices;              // DeviceDefs

using HADS.SigAcq;      // FeldsparReceiverTrigger

namespace HADS
{
    public class FeldsparWBDIFIfFreqRespCompensator : FeldsparIfFreqRespCompensator
    {
        private Gain m_Aif140VarAtten = null;

        public FeldsparWBDIFIfFreqRespCompensator()
        {
            m_adjustmentAverages = 1000000;
            m_stepCalAverages = 100000;
            m_stepCalSampleRate = 4e8;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);

            this.m_Aif140VarAtten = hwMgr.GetHardware("WideBandAifVarAttenuator") as Gain;
            base.Bind(hwMgr);
        }

        public override bool ReBind(HardwareManager hardwareManager)
        {
            this.m_ReceiverApi = hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper") as ReceiverApiWrapper;
            this.m_ReceiverTrigger = hardwareManager.GetHardware("WBDIFFeldsparReceiverTrigger") as FeldsparReceiverTrigger;

            return false;
        }

        public override void Init()
        {
            m_compensatorStates = m_Aif140VarAtten.NumberOfAttenuatorSteps;
            base.Init();
        }

        /// <summary>
        /// Gets the lowest frequency for which the correction filter will be applied.
        /// </summary>
        /// <param name="state">State Number for which the correction will be applied.</param>
        /// <returns>
        /// Some negative value representing the lower limit of the correction filter at the specified state number.
        /// </returns>
        public override double GetFilterStartFrequency(int state)
        {
            // The standard IF filter always spans ±70 MHz, whatever the state.
            return -70e6;
        }

        /// <summary>
        /// Gets the highest frequency for which the correction filter will be applied.
        /// </summary>
        /// <param name="state">State Number for which the correction will be applied.</param>
        /// <returns>
        /// Some postive value representing the upper limit of the correction filter at the specified state number.
        /// </returns>
        public override double GetFilterStopFrequency(int state)
        {
            return 70e6;
        }

        /// <summary>
        /// Forces the device into a specific configuration. 
        /// </summary>
        /// <param name="state">State Number of the configuration to setup.</param>
        /// <returns>
        /// Always 0.
        /// </returns>
        /// <exception cref="HWException">Thrown when the value cannot be set.</exception>
        /// <exception cref="ArgumentException">Thrown when the state number is invalid.</exception>
        public override double SetupHardwareFromState(int state)
        {
            // A state number maps to attenuation as Min + state × Step. For example, with Min 0
            // and Step 1, state 4 gives 4 dB.
            this.m_Aif140VarAtten.CurrentValueInDB = this.m_Aif140VarAtten.MinValueInDB + state * this.m_Aif140VarAtten.StepValueInDB;
            double mechAtten = this.m_Aif140VarAtten.CurrentValueInDB - 12;
            this.ChangeMechAtten(mechAtten);
            return 0;
        }

        /// <summary>
        /// Get the state number that the device is currently configured to.
        /// </summary>
        /// <returns>
        /// The state number at which the device is currently configured.
        /// </returns>
        /// <exception cref="HWException">Thrown when the device cannot be queried.</exception>
        public override int GetStateFromHardware()
        {
            // This inverts SetupHardwareFromState. Truncation toward zero rounds values between
            // steps down.
            return (int)((this.m_Aif140VarAtten.CurrentValueInDB - this.m_Aif140VarAtten.MinValueInDB) / this.m_Aif140VarAtten.StepValueInDB);
        }

        private int[] GetReducedStates()
        {
            int[] returnArry = { 12 };
            return returnArry;
        }

        private void ProcessAlignmentValues()
        {
            int stateIndex;

            // 20MHz on the IF eventually gets into a filter with 20dB of trouble, so don't be greatly concerned about the 
            // relative amplitudes once we are getting to high frequency ranges
            //  Assuming standard 4MHz passband compensation 0,4,8,12 dB
            StepCalComplexResult attenuationFilter12dB = StepCalFilter(12);
            for (stateIndex = 0; stateIndex < m_compensatorStates; stateIndex++)
            {
                if (stateIndex != 12)
                {
                    StepCalFilter(stateIndex, attenuationFilter12dB);
                }
            }
        }

        public override string GenerateStringFromState(int state)
        {
            string stateString;

            if (state >= 0 && state < m_compensatorStates)
            {
                double setting = (state * this.m_Aif140VarAtten.StepValueInDB) + this.m_Aif140VarAtten.MinValueInDB;
                // The string takes the form ATTEN-4.0, which GetStateFromString parses back.
                stateString = string.Format("ATTEN-{0:F1}", setting);
            }
            else
            {
                stateString = "Not Defined";
            }
            return stateString;
        }

        public override int GetStateFromString(string state)
        {
            // The match ignores case and may occur anywhere in the string. The text after it must
            // be a plain number.
            int charIndex = state.IndexOf("ATTEN-", StringComparison.InvariantCultureIgnoreCase);
            int stateIndex = -1;
            if (charIndex != -1)
            {
                charIndex = charIndex + 6; // get past the "ATTEN-" string
                try
                {
                    double attenuation = double.Parse(state.Substring(charIndex));

                    // Values out of range or that fail to parse return -1. In-range values that
                    // fall between steps round down.
                    if (attenuation >= this.m_Aif140VarAtten.MinValueInDB && attenuation <= this.m_Aif140VarAtten.MaxValueInDB)
                    {
                        stateIndex = (int)((attenuation - this.m_Aif140VarAtten.MinValueInDB) / this.m_Aif140VarAtten.StepValueInDB);
                    }
                }
                catch (Exception)
                {
                }
            }
            return stateIndex;
        }

    }

}
