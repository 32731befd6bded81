using System;
using System.Collections.Generic;

using Agilent.CommonBaseband.HWControl;

using Agilent.Physics;                      // Utilities
using Agilent.PhysicsServices;              // DeviceDefs

using HADS.SigAcq;      // FeldsparReceiverTrigger

namespace HADS
{
    public class FeldsparWBDIFExtendedIfFreqRespCompensator : FeldsparIfFreqRespCompensator
    {
        private Gain m_Aif140VarAtten = null;
        private double m_ExtendedFrequency;
        private bool m_Enabled;

        public FeldsparWBDIFExtendedIfFreqRespCompensator()
        {
            // The extended variant uses the same averaging and step-cal rate as the standard IF
            // compensator.
            m_adjustmentAverages = 1000000;
            m_stepCalAverages = 100000;
            m_stepCalSampleRate = 4e8;
            this.Enabled = false;
        }

        public double ExtendedFrequency
        {
            get { return m_ExtendedFrequency; }
            set { m_ExtendedFrequency = value; }
        }

        public bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);

            this.m_Aif140VarAtten = hwMgr.GetHardware("WideBandAifVarAttenuator") as Gain;
            base.Bind(hwMgr);
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            this.m_ReceiverApi = hwMgr.GetHardware("FeldsparWBDIFReceiverApiWrapper") as ReceiverApiWrapper;
            this.m_ReceiverTrigger = hwMgr.GetHardware("WBDIFFeldsparReceiverTrigger") as FeldsparReceiverTrigger;

            return false;
        }

        public override void Init()
        {
            // There is one compensator state per attenuator step.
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
            // The filter spans ExtendedFrequency centered on 0 IF, for every state.
            return -m_ExtendedFrequency / 2;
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
            return m_ExtendedFrequency / 2;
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
            this.m_Aif140VarAtten.CurrentValueInDB = this.m_Aif140VarAtten.MinValueInDB + state * this.m_Aif140VarAtten.StepValueInDB;
            // The mechanical attenuation set is 12 dB less than the IF attenuator value.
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
            return (int)((this.m_Aif140VarAtten.CurrentValueInDB - this.m_Aif140VarAtten.MinValueInDB) / this.m_Aif140VarAtten.StepValueInDB);
        }

        public bool ExtendAdjustmentModel(FeldsparIfFreqRespCompensator baseCompensator)
        {
            WbdifCalibration receiverCal = m_ReceiverApi.ReceiverApi.Calibration as WbdifCalibration;
            bool result = false;
            // The flat bandwidth is shared calibration state. It is saved here and restored on
            // every path, so only this call sees ExtendedFrequency.
            double tempBW = receiverCal.GetFlatBw();

            // The model is extended only when both base responses exist and the base validation
            // error is within its threshold. Otherwise the result is false.
            if (baseCompensator.RespUp != null && baseCompensator.RespDown != null &&
                baseCompensator.RespUp.Coefficients != null && baseCompensator.RespDown.Coefficients != null &&
                baseCompensator.AdjustmentModelValidationError <= baseCompensator.AdjustmentValidationThreshold)
            {
                receiverCal.SetFlatBw(ExtendedFrequency);
                receiverCal.CreateAdjustment(baseCompensator.RespUp.Coefficients, baseCompensator.RespDown.Coefficients, out m_CalculatedAdjustmentModel);

                result = true;
            }
            receiverCal.SetFlatBw(tempBW);

            return result;
        }

        public bool ExtendStepCal(Dictionary<int, RawStepResult> rawResults)
        {
            WbdifCalibration receiverCal = m_ReceiverApi.ReceiverApi.Calibration as WbdifCalibration;
            double tempBW = receiverCal.GetFlatBw();
            bool result = true;

            CalOptions replyop = new CalOptions();
            replyop = CalOptions.None;
            receiverCal.SetFlatBw(ExtendedFrequency);
            receiverCal.LoadAdjustment(m_AdjustmentModel);

            // Do Pass2
            foreach (KeyValuePair<int, RawStepResult> kvp in rawResults)
            {
                // Each raw step result is turned into a filter with the extended bandwidth and the
                // loaded adjustment model, then stored under its state key.
                StepCalComplexResult calculatedComplexFilter = receiverCal.CalculateCorrectionFilter(kvp.Value, replyop);
                this.StepCalFilterTable[kvp.Key] = calculatedComplexFilter;
            }

            // Setting CurrentState to -1 makes the next use reselect the hardware state instead of
            // trusting a cached one.
            CurrentState = -1;
            receiverCal.SetFlatBw(tempBW);
            // The caller's dictionary is emptied, so the raw results cannot be reused after this
            // call.
            rawResults.Clear();

            return result;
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
            // State 12 is the reference. Every other state is step-calibrated against its filter.
            for (stateIndex = 0; stateIndex < m_compensatorStates; stateIndex++)
            {
                if (stateIndex != 12)
                {
                    StepCalFilter(stateIndex, attenuationFilter12dB);
                }
            }
        }

        private void GetAdjustmentParams(out int passbandValidationPoints, out int requiredAdjustmentTerms)
        {
            //Although the ADC output bandwidths is reduced by the FpgaOutputFilterRatio factor,
            //We need the same degree of freedom to model the data from the ATODs at the input sample rate.
            WbdifCalibration receiverCal = m_ReceiverApi.ReceiverApi.Calibration as WbdifCalibration;
            // The flat bandwidth is changed only to read ncor and N at ExtendedFrequency, then put
            // back.
            double bw = receiverCal.GetFlatBw();
            receiverCal.SetFlatBw(ExtendedFrequency);
            passbandValidationPoints = receiverCal.ncor;
            requiredAdjustmentTerms = receiverCal.N;
            receiverCal.SetFlatBw(bw);
        }
    }
}
