/*
 * Maps compensator state numbers to combinations of IF path, step-gain setting and
 * variable-attenuator value. It drives the hardware into a given state and converts states to and
 * from text. Init builds the layout for n attenuator steps: states 0 to n−1 are the DIF25 path
 * with step gain on, and n to 2n−1 the DIF10 path with step gain on. The next 2n states repeat
 * both with step gain off, giving 4n in all. DecodeState, GetStateFromString and
 * GetStateFromHardware use the offsets Init stores, so Init must run after Bind and before them.
 */
using System;
using System.Runtime.InteropServices;
using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.CommonBaseband.HWControl;
using HADS;
using HADS.SigAcq;
using HADS.AifSignalRouteEnums;
using HADS.RFModel;

namespace HADS
{
    public class FeldsparT2DIF25FreqRespCompensator : FeldsparT2FreqRespCompensator
    {
        const int MaxNumberofAttenStates = 23; //1dB/Attenuation step
        /// <summary>
        /// Equals n after Init; adding it selects the DIF10 path.
        /// </summary>
        protected int dif10PathOffset;
        /// <summary>
        /// Equals 2n after Init; adding it selects step gain off.
        /// </summary>
        protected int noStepGainOffset;

        SAAifSignalRoute m_AifSignalRoute;
        Gain m_AifVarAtten;
        Gain m_AifStepGain;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FeldsparT2DIF25FreqRespCompensator()
        {
            m_stepCalSampleRate = 100.0E6;
        }

        //-------------------------------------------------------------------------
        // Bind
        //-------------------------------------------------------------------------
        public override void Bind(HardwareManager hwMgr)
        {
            // The route is hard-cast and throws InvalidCastException for another type, while the
            // two gain objects use as. These references are resolved before the base binds.
            m_AifSignalRoute = (SAAifSignalRoute)hwMgr.GetHardware("AifSignalRoute");
            m_AifVarAtten = hwMgr.GetHardware("AifVarAttenuator") as Gain;
            m_AifStepGain = hwMgr.GetHardware("AifStepGain") as Gain;

            base.Bind(hwMgr);
        }

        //-------------------------------------------------------------------------
        // Init
        //-------------------------------------------------------------------------
        public override void Init()
        {
            // The attenuator's step count n is doubled twice: n = 20 gives a DIF10 offset of 20, a
            // no-step-gain offset of 40 and 80 states.
            m_compensatorStates = m_AifVarAtten.NumberOfAttenuatorSteps;
            dif10PathOffset = m_compensatorStates;
            m_compensatorStates *= 2;
            noStepGainOffset = m_compensatorStates;
            m_compensatorStates *= 2;

            base.Init();
        }

        //-------------------------------------------------------------------------
        // SetupHardwareFromState()
        //-------------------------------------------------------------------------
        public override double SetupHardwareFromState(int state)
        {
            bool dif10Path = false;
            bool stepGainActive = false;
            double atten = 0;
            double mechAttenMove = 0;

            // An out-of-range state yields the −1 attenuation sentinel; the hardware is then left
            // untouched and 0 is returned.
            DecodeState(state, ref dif10Path, ref stepGainActive, ref atten);

            if (atten != -1) //In case a bad state is called.
            {
                m_AifSignalRoute.AifDitherMode = ADCDitherMode.Off;
                m_AifSignalRoute.AifSignalRoute = dif10Path ? AifSignalRouteSelectEnum.NarrowBandDemod : AifSignalRouteSelectEnum.WideBandDemod;
                // The calibration path follows the chosen IF path, and frequency reversal is
                // turned on. Skipped when no receiver API is bound.
                if (m_ReceiverApi != null)
                {
                    var cal = m_ReceiverApi.ReceiverApi.Calibration as Dif40Calibration;
                    cal.Path = dif10Path ? Dif40Calibration.Paths.Dif10 : Dif40Calibration.Paths.Dif40;
                    cal.ReverseFrequency = true;
                }

                m_AifStepGain.CurrentValueInDB = stepGainActive == true ? m_AifStepGain.MaxValueInDB : m_AifStepGain.MinValueInDB;
                m_AifVarAtten.CurrentValueInDB = atten;

                // Compute the portion of the mechanical attenuator to adjust for without incurring a gain step
                double compStepGainOffset = m_AifVarAtten.CurrentValueInDB + (m_AifStepGain.MaxValueInDB - m_AifStepGain.CurrentValueInDB);

                // Turning step gain off adds its whole range to the offset. With step gain from 0
                // to 10 dB and 5 dB attenuation, the offset is 5 dB with step gain on and 15 dB
                // with it off. ChangeMechAtten receives that offset, and its result is returned.
                mechAttenMove = ChangeMechAtten(compStepGainOffset);
            }

            return (mechAttenMove);
        }
        //-------------------------------------------------------------------------
        // GenerateStringFromState()
        //-------------------------------------------------------------------------
        public override string GenerateStringFromState(int state)
        {
            string FeldsparT2DIF25AttenStateAsString = "";
            bool dif10Path = false;
            bool stepGainActive = false;
            double atten = 0;

            // Produces strings such as "DIF10 ATTEN-5.0 ", with a trailing space when step gain is
            // off, or "Not Defined" for out-of-range states. GetStateFromString reads this format
            // back.
            DecodeState(state, ref dif10Path, ref stepGainActive, ref atten);

            if (atten != -1) //In case a bad state is called.
            {
                string compensatorStep = dif10Path ? "DIF10" : "DIF25";
                string stepGain = stepGainActive ? "STEPGAIN" : "";
                FeldsparT2DIF25AttenStateAsString = string.Format("{0} ATTEN-{1:F1} {2}", compensatorStep, atten, stepGain);
            }
            else
            {
                FeldsparT2DIF25AttenStateAsString = "Not Defined";
            }

            return FeldsparT2DIF25AttenStateAsString;
        }

        //-------------------------------------------------------------------------
        // GetStateFromString()
        //-------------------------------------------------------------------------
        public override int GetStateFromString(string state)
        {
            // The number after ATTEN-, up to the next space, gives the attenuator index. DIF10
            // adds the DIF10 offset, and a missing STEPGAIN adds the no-step-gain offset. With n =
            // 20 and 1 dB steps from 0 dB, "DIF10 ATTEN-5.0 " gives 5 + 20 + 40 = 65. ATTEN-
            // matches in any case, but DIF25, DIF10 and STEPGAIN are case-sensitive.
            int mechAttenStep = state.IndexOf("ATTEN-", StringComparison.InvariantCultureIgnoreCase);
            int intState = -1;

            if (mechAttenStep != -1)
            {
                mechAttenStep += 6;
                try
                {
                    string attenText = state.Substring(mechAttenStep);
                    int attenEnd = attenText.IndexOf(' ');
                    if (attenEnd != -1)
                    {
                        attenText = attenText.Substring(0, attenEnd);
                    }
                    // A value that fails to parse leaves −1. An in-range value that is not a whole
                    // number of steps truncates to the lower index.
                    double mechAtten = double.Parse(attenText);
                    if ((mechAtten >= m_AifVarAtten.MinValueInDB) &&
                        (mechAtten <= m_AifVarAtten.MaxValueInDB))
                    {
                        intState = (int)((mechAtten - m_AifVarAtten.MinValueInDB) / m_AifVarAtten.StepValueInDB);
                    }
                }
                catch (Exception)
                {
                    //f Couldn't convert substring to double, Nothing to do here. because intState will still be -1                    
                }
            }

            if (intState != -1)
            {
                // A string naming neither path is rejected with −1.
                if (state.Contains("DIF25") == false)
                {
                    if (state.Contains("DIF10") == true)
                    {
                        intState += dif10PathOffset;
                    }
                    else
                    {
                        intState = -1;
                    }
                }
                if ((state.Contains("STEPGAIN") == false) && (intState != -1))
                {
                    intState += noStepGainOffset;
                }
            }

            return (intState);
        }

        //-------------------------------------------------------------------------
        // GetStateFromHardware
        //-------------------------------------------------------------------------
        public override int GetStateFromHardware()
        {
            int stepGainOffset = 0;

            // The latched attenuation is turned into an index the same way as in
            // GetStateFromString.
            int attenLatchState = (int)((m_AifVarAtten.GetLatchValue() - m_AifVarAtten.MinValueInDB) / m_AifVarAtten.StepValueInDB);
            int state = -1;


            bool dif10Path = m_AifSignalRoute.AifSignalRoute == AifSignalRouteSelectEnum.NarrowBandDemod;
            bool dif25Path = m_AifSignalRoute.AifSignalRoute == AifSignalRouteSelectEnum.WideBandDemod;

            if (m_AifStepGain.CurrentValueInDB == m_AifStepGain.MinValueInDB)  
            {
                stepGainOffset = noStepGainOffset;
            }

            // Returns −1 when the route is neither demod path or when the latched index lies
            // beyond the attenuator's steps.
            if ((attenLatchState < dif10PathOffset) &&
                (dif10Path || dif25Path))
            {
                state = (attenLatchState + (dif10Path ? 1 : 0) * dif10PathOffset + stepGainOffset);
            }
            return (state);
        }

        /// <summary>
        /// States below the DIF10 offset, and the DIF25 states with step gain off, use the ±12.5 MHz
        /// filter around 2.5 MHz. All other states use ±5 MHz.
        /// </summary>
        public override double GetFilterStartFrequency(int state)
        {
            // DIF25 states span −10 to 15 MHz; all other states span −2.5 to 7.5 MHz.
            return 2.5E6 + (IsDif25FilterState(state) ? -12.5E6 : -5.0E6);
        }

        public override double GetFilterStopFrequency(int state)
        {
            return 2.5E6 + (IsDif25FilterState(state) ? 12.5E6 : 5.0E6);
        }

        private bool IsDif25FilterState(int state)
        {
            // True for states in [0, n) and [2n, 3n); states at or above 4n get the narrow filter.
            return state < dif10PathOffset ||
                (state >= noStepGainOffset && state - noStepGainOffset < dif10PathOffset);
        }

        //-------------------------------------------------------------------------
        // DecodeState()
        //-------------------------------------------------------------------------
        private void DecodeState(int state, ref bool dif10Path, ref bool stepGainActive, ref double atten)
        {
            // Outputs start as DIF25 with step gain on, then offsets are removed largest first.
            // With n = 20, state 65 becomes 25 with step gain off, then 5 on the DIF10 path.
            dif10Path = false;
            stepGainActive = true;

            if ((state >= 0) && (state < m_compensatorStates))
            {
                if (state >= noStepGainOffset)
                {
                    state -= noStepGainOffset;
                    stepGainActive = false;
                }
                if (state >= dif10PathOffset)
                {
                    state -= dif10PathOffset;
                    dif10Path = true;
                }
                atten = state * m_AifVarAtten.StepValueInDB + m_AifVarAtten.MinValueInDB;
            }
            else
            {
                atten = -1;
            }
        }

        private void GetAdjustmentParams(ref int passbandValidationPoints, ref int requiredAdjustmentTerms)
        {
            // Leaves the calibration path set to Dif40 after reading the validation point count
            // and the number of adjustment terms.
            Dif40Calibration calibration = m_ReceiverApi.ReceiverApi.Calibration as Dif40Calibration;

            // Over ride the previous DIF selection to ensure the 3G DIF is used for passband validation
            calibration.Path = Dif40Calibration.Paths.Dif40;

            passbandValidationPoints = calibration.ncor;
            requiredAdjustmentTerms = calibration.N;
        }

    }
}
