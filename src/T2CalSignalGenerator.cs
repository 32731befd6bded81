/*
 * Drives a calibration step generator with up to 1024 samples through five latches, with no clock
 * control of its own. Init must follow Bind, and it reports an initialization failure unless all
 * five latches are bound.
 */
using Agilent.Physics;

namespace HADS
{
    public class T2CalSignalGenerator : CalSignalGenerator
    {
        protected override int StepGeneratorMemorySize
        {
            get { return STEP_GENERATOR_MAX_SAMPLES; }
        }
        /// <summary>
        /// Four times the 256-sample limit of the Aif140 generator; the file-based programming path
        /// caps the parsed samples at this value.
        /// </summary>
        private const int STEP_GENERATOR_MAX_SAMPLES = 1024;

        public Latch ml_CalProgramEnableLatch;
        public Latch ml_CalAddressCounterResetLatch;
        public Latch ml_CalMaxAddressLatch;
        public Latch ml_CalDataLatch;
        public Latch ml_CalOutputEnableLatch;

        public T2CalSignalGenerator()
        {
            m_ValidHardware = false;
        }

        #region HardwareObject Members

        public override void Bind(HardwareManager hardwareManager)
        {
            ml_CalProgramEnableLatch.Bind(hardwareManager);
            ml_CalAddressCounterResetLatch.Bind(hardwareManager);
            ml_CalMaxAddressLatch.Bind(hardwareManager);
            ml_CalDataLatch.Bind(hardwareManager);
            ml_CalOutputEnableLatch.Bind(hardwareManager);
        }

        public override void Init()
        {
            m_ValidHardware = ml_CalProgramEnableLatch.Bound && ml_CalAddressCounterResetLatch.Bound && ml_CalMaxAddressLatch.Bound && ml_CalDataLatch.Bound && ml_CalOutputEnableLatch.Bound;

            if (!m_ValidHardware)
            {
                insertError(ReportEnumType.HW_ERR_T_INITIALIZATION_FAILED, "T2CalSignalGenerator.Init() - Required hardware does not exist");
            }
        }

        #endregion

        #region CalSignalGenerator Members

        /// <summary>
        /// Only the output-enable latch changes; the sample memory is untouched.
        /// </summary>
        public override void EnableStepGeneratorOutput(bool enable)
        {
            if(enable)
            {
                ml_CalOutputEnableLatch.Set(1);
            }
            else
            {
                ml_CalOutputEnableLatch.Set(0);
            }
        }

        /// <summary>
        /// Loading sequence: output off, last address (count - 1) set, program mode on, address
        /// counter reset latch pulsed 1 then 0, count words written from data index 0, program mode
        /// off. Output stays disabled until EnableStepGeneratorOutput(true) is called.
        /// </summary>
        public override void ProgramStepGenerator(int count, ushort[] data)
        {
            ml_CalOutputEnableLatch.Set(0);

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
