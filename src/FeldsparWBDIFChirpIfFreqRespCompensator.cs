/*
 * Single wideband IF path compensator: it binds one receiver wrapper and the wideband variable
 * attenuator, uses one compensation state per attenuator step and exposes the wrapper's calibrator
 * as its IF calibration.
 */
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.IFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class FeldsparWBDIFChirpIfFreqRespCompensator : FeldsparChirpIfFreqRespCompensator
    {
        public override IFCalibration Calibration { get { return m_ReceiverApiWrapper.Calibrator as IFCalibration; } }

        // overridden base class property
        public override int NumberOfStates
        {
            get
            {
                // Reads the attenuator bound in Bind, so using this before Bind throws.
                return m_IfStepAttenuator.NumberOfAttenuatorSteps;
            }
        }

        /// <summary>
        /// ReBind runs first to fetch the receiver wrapper, then the attenuator is fetched, and
        /// base.Bind runs last with both in place.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            ReBind(hardwareManager);

            m_IfStepAttenuator = hardwareManager.GetHardware("WideBandAifVarAttenuator") as Gain;
            
            base.Bind(hardwareManager);
        }

        public override bool ReBind(HardwareManager hardwareManager)
        {
            m_ReceiverApiWrapper = hardwareManager.GetHardware("FeldsparWBDIFReceiverApiWrapper") as ReceiverApiWrapper;

            return (base.ReBind(hardwareManager));
        }

    } // end of class declaration
} // end of namespace HADS
