/*
 * Drives a calibration step generator whose sample memory holds up to 256 samples, programmed
 * through five latches bound in Bind. Bind also looks up the shared clock distribution object by
 * name. Enabling output and programming both switch its calibration clock on, and disabling output
 * is the only path here that switches it off. Init must follow Bind, since it marks the hardware
 * valid only when all five latches are bound.
 */
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    public class Aif140CalSignalGenerator: CalSignalGenerator
    {
        protected override int StepGeneratorMemorySize
        {
            get { return STEP_GENERATOR_MAX_SAMPLES; }
        }
        private const int STEP_GENERATOR_MAX_SAMPLES = 256;

        public Latch ml_CalProgramEnableLatch;
        public Latch ml_CalAddressCounterResetLatch;
        public Latch ml_CalMaxAddressLatch;
        public Latch ml_CalDataLatch;
        public Latch ml_CalOutputEnableLatch;

        Aif140ClockDistribution m_ClockDistribution;

        public Aif140CalSignalGenerator()
        {
            m_ValidHardware = false;
        }

        //HAL
        #region HardwareObject Members

        public override void Bind(HardwareManager hardwareManager)
        {
            ml_CalProgramEnableLatch.Bind(hardwareManager);
            ml_CalAddressCounterResetLatch.Bind(hardwareManager);
            ml_CalMaxAddressLatch.Bind(hardwareManager);
            ml_CalDataLatch.Bind(hardwareManager);
            ml_CalOutputEnableLatch.Bind(hardwareManager);

            m_ClockDistribution = hardwareManager.GetHardware("Aif140ClockDistribution") as Aif140ClockDistribution;

        }


        public override void Init()
        {
            m_ValidHardware = ml_CalProgramEnableLatch.Bound && ml_CalAddressCounterResetLatch.Bound && ml_CalMaxAddressLatch.Bound && ml_CalDataLatch.Bound && ml_CalOutputEnableLatch.Bound;

            if (!m_ValidHardware)
            {
                insertError(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, "Aif140CalSignalGenerator.Init() - Required hardware does not exist");
            }
        }

        #endregion

        #region CalSignalGenerator Members

        /// <summary>
        /// The order is mirrored: the clock starts before output is enabled, and output is disabled
        /// before the clock stops.
        /// </summary>
        public override void EnableStepGeneratorOutput(bool enable)
        {
            if(enable)
            {
                m_ClockDistribution.TurnOnCalSigClk();
                ml_CalOutputEnableLatch.Set(1);
            }
            else
            {
                ml_CalOutputEnableLatch.Set(0);
                m_ClockDistribution.TurnOffCalSigClk();
            }
        }

        public override void ProgramStepGenerator(int count, ushort[] data)
        {
            // Programming leaves the clock running but output disabled, so a later
            // EnableStepGeneratorOutput(true) is needed to drive the signal.
            m_ClockDistribution.TurnOnCalSigClk();
            
            ml_CalOutputEnableLatch.Set(0);

            // The latch takes the last address rather than the count, so 256 samples give 255.
            ml_CalMaxAddressLatch.Set(count - 1);

            ml_CalProgramEnableLatch.Set(1);
            ml_CalAddressCounterResetLatch.Set(1);
            ml_CalAddressCounterResetLatch.Set(0);

            ml_CalDataLatch.Set(count, data, 0);

            ml_CalProgramEnableLatch.Set(0);
        }

        #endregion
    }
}
