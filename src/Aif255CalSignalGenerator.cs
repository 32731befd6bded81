/*
 * Drives a calibration signal source with two outputs, a step generator and a CW synthesizer, by
 * writing to hardware latches. Bind attaches every latch and looks up the clock-distribution and
 * diagnostics objects by name. Init sets m_ValidHardware only if all of them are present, and the
 * other methods use those objects directly. The step generator is loaded either with a table of
 * words in calibration memory or with high and low tick counts, and its clock is switched through
 * the clock-distribution object. ProgramCwGenerator clamps a frequency in MHz, derives divider
 * values, writes six control registers from 5 down to 0, and then polls the diagnostics status
 * until a lock bit is set or a DelayTimer of 1.0 runs out.
 */
namespace HADS
{
    using System;
    using Agilent.Physics;
    using Agilent.Physics.Timing;

    public class Aif255CalSignalGenerator : CalSignalGenerator
    {
        // Cw Generator Constants
        private const double CW_GENERATOR_PHASE_DET_FREQ_MHZ = 4.0;
        private const double CW_GENERATOR_REF_FREQ_MHZ = 100.0;
        private const double CW_GENERATOR_FREQ_RESOLUTION_500KHZ = 1.0;
        /// <summary>
        /// Requests below 137.5 or above 4400 are clamped to these limits in ProgramCwGenerator.
        /// The minimum also anchors the divide-by-a bands, which double from it: 275, 550, 1100 and
        /// 2200.
        /// </summary>
        private const double CW_GENERATOR_MIN_FREQ_MHZ = 137.5;
        private const double CW_GENERATOR_MAX_FREQ_MHZ = 4400.0;
        
        // Step Generator Constants
        private const int STEP_GENERATOR_MAX_SAMPLES = 256;
        /// <summary>
        /// Mask for bit 8 (value 256) of the diagnostics RealTimeStatus word; ProgramCwGenerator
        /// waits until this bit is set.
        /// </summary>
        private const ushort CW_GENERATOR_LOCKED = 256;
        /// <summary>
        /// Values written to ml_CwGeneratorPowerControl by EnableCwGeneratorOutput: 0 when enabling
        /// and 1 when disabling.
        /// </summary>
        private const byte CW_GENERATOR_PWR_UP = 0;
        private const byte CW_GENERATOR_PWR_DOWN = 1;
        
        // Cw Generator Latch Addresses
        public Latch ml_CwGeneratorPowerControl;
        /// <summary>
        /// ProgramCwGenerator writes one 32-bit word to each of Control5 through Control0, in
        /// descending order.
        /// </summary>
        public Latch ml_CwGeneratorControl0;
        public Latch ml_CwGeneratorControl1;
        public Latch ml_CwGeneratorControl2;
        public Latch ml_CwGeneratorControl3;
        public Latch ml_CwGeneratorControl4;
        public Latch ml_CwGeneratorControl5;

        // Step Generator Latch Addresses
        private const byte STEP_GENERATOR_OUTPUT_EN = 1;
        private const byte STEP_GENERATOR_OUTPUT_DISABLE = 0;
        private const byte STEP_GENERATOR_PROGRAM_EN = 1;
        private const byte STEP_GENERATOR_PROGRAM_DISABLE = 0;
        private const byte STEP_GENERATOR_RESET_EN = 1;
        private const byte STEP_GENERATOR_RESET_DISABLE = 0;
        
        /// <summary>
        /// ml_StepGeneratorMode holds an Aif255StepGeneratorOutputModes value as a byte; the other
        /// step latches are written by ProgramStepGenerator and EnableStepGeneratorOutput.
        /// </summary>
        public Latch ml_StepGeneratorMode;
        public Latch ml_StepGeneratorOutputEnable;
        public Latch ml_StepGeneratorProgramEnable;
        public Latch ml_StepGeneratorCalibrationData;
        public Latch ml_StepGeneratorMaximumAddress;
        public Latch ml_StepGeneratorAddressCounterReset;
        public Latch ml_StepGeneratorHighCount;
        public Latch ml_StepGeneratorLowCount;
        
        /// <summary>
        /// The enable and program methods use the clock-distribution object to switch the step and
        /// CW generator clocks. ProgramCwGenerator reads lock status through the diagnostics
        /// object.
        /// </summary>
        private Aif255ClockDistribution m_Aif255ClockDistribution = null;
        private Aif255Diagnostics m_Aif255Diagnostics = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public Aif255CalSignalGenerator()
        {
            // Stays false until Init finds every latch bound and both helper objects present.
            m_ValidHardware = false;
        }
        
        /// <summary> 
        /// Gets/Sets the Mode Output of the StepGenerator
        /// </summary>
        public Aif255StepGeneratorOutputModes StepGeneratorOutputMode
        {
            get
            {
                byte dataValue = 0;
                // The latch is read back as a byte and cast to the enum. A hardware value with no
                // matching member comes back as an unnamed enum value rather than an error.
                ml_StepGeneratorMode.Get(ref dataValue);
                return (Aif255StepGeneratorOutputModes)dataValue;
            }
            set
            {
                ml_StepGeneratorMode.Set((byte)value);
            }
        }

        /// <summary> 
        /// Sets the High Count for the Step Generator
        /// </summary>
        public uint StepGeneratorHighCount
        {
            set
            {
                // Write-only, with no range check. ProgramStepGenerator(uint, uint) sets it
                // together with the low count.
                ml_StepGeneratorHighCount.Set(value);
            }
        }
        
        /// <summary> 
        /// Sets the Low Count for the Step Generator
        /// </summary>
        public uint StepGeneratorLowCount
        {
            set
            {
                ml_StepGeneratorLowCount.Set(value);
            }
        }

        /// <summary>
        /// Gets the size of the StepGenerator memory
        /// </summary>
        protected override int StepGeneratorMemorySize
        {
            get
            {
                // Fixed at 256 words, which matches the 0-255 maximum address that
                // ProgramStepGenerator writes.
                return STEP_GENERATOR_MAX_SAMPLES;
            }
        }
        
        /// <summary>
        /// Bind to required hardware entities:
        /// Latches for Hardware Control
        /// </summary>
        /// <param name="hardwareManager">Hardware Manager reference</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            ml_CwGeneratorPowerControl.Bind(hardwareManager);
            ml_CwGeneratorControl0.Bind(hardwareManager);
            ml_CwGeneratorControl1.Bind(hardwareManager);
            ml_CwGeneratorControl2.Bind(hardwareManager);
            ml_CwGeneratorControl3.Bind(hardwareManager);
            ml_CwGeneratorControl4.Bind(hardwareManager);
            ml_CwGeneratorControl5.Bind(hardwareManager);
            ml_StepGeneratorMode.Bind(hardwareManager);
            ml_StepGeneratorOutputEnable.Bind(hardwareManager);
            ml_StepGeneratorProgramEnable.Bind(hardwareManager);
            ml_StepGeneratorCalibrationData.Bind(hardwareManager);
            ml_StepGeneratorMaximumAddress.Bind(hardwareManager);
            ml_StepGeneratorAddressCounterReset.Bind(hardwareManager);
            ml_StepGeneratorHighCount.Bind(hardwareManager);
            ml_StepGeneratorLowCount.Bind(hardwareManager);
            // The as casts give null instead of throwing when a name is missing or the object has
            // another type; Init reports that case.
            m_Aif255ClockDistribution = hardwareManager.GetHardware("Aif255ClockDistribution") as Aif255ClockDistribution;
            m_Aif255Diagnostics = hardwareManager.GetHardware("Aif255Diagnostics") as Aif255Diagnostics;
         }

        /// <summary>
        /// One-time init function.
        /// This allows all Hardware entities to be bound before the 
        /// Hardware Object initializes.
        /// </summary>
        public override void Init()
        {
            // Every latch must be non-null and report Bound, and both helper objects must have
            // been found. Any single missing item leaves m_ValidHardware false.
            if (
                (ml_CwGeneratorPowerControl != null && ml_CwGeneratorPowerControl.Bound) &&
                (ml_CwGeneratorControl0 != null && ml_CwGeneratorControl0.Bound) &&
                (ml_CwGeneratorControl1 != null && ml_CwGeneratorControl1.Bound) &&
                (ml_CwGeneratorControl2 != null && ml_CwGeneratorControl2.Bound) &&
                (ml_CwGeneratorControl3 != null && ml_CwGeneratorControl3.Bound) &&
                (ml_CwGeneratorControl4 != null && ml_CwGeneratorControl4.Bound) &&
                (ml_CwGeneratorControl5 != null && ml_CwGeneratorControl5.Bound) &&
                (ml_StepGeneratorMode != null && ml_StepGeneratorMode.Bound) &&
                (ml_StepGeneratorOutputEnable != null && ml_StepGeneratorOutputEnable.Bound) &&
                (ml_StepGeneratorProgramEnable != null && ml_StepGeneratorProgramEnable.Bound) &&
                (ml_StepGeneratorCalibrationData != null && ml_StepGeneratorCalibrationData.Bound) &&
                (ml_StepGeneratorMaximumAddress != null && ml_StepGeneratorMaximumAddress.Bound) &&
                (ml_StepGeneratorAddressCounterReset != null && ml_StepGeneratorAddressCounterReset.Bound) &&
                (ml_StepGeneratorHighCount != null && ml_StepGeneratorHighCount.Bound) &&
                (ml_StepGeneratorLowCount != null && ml_StepGeneratorLowCount.Bound) &&
                (m_Aif255ClockDistribution != null) &&
                (m_Aif255Diagnostics != null))
            {
                m_ValidHardware = true;
            }

            if (!m_ValidHardware)
            {
                // The failure is reported through insertError rather than thrown, so Init returns
                // normally either way.
                insertError(ReportEnumType.HARDWARE, "Aif255CalSignalGenerator.Init() - Initialization failed. Required hardware does not exist");
            }
        }

        /// <summary>
        /// Enables/Disables the Cal Step Generator Output
        /// </summary>
        /// <param name="enable">true=Output is Enabled, false=Output is Disabled</param>
        public override void EnableStepGeneratorOutput(bool enable)
        {
            if (enable)
            {
                // The clock is switched on only if it is not already running, and always before
                // the output is enabled.
                if (m_Aif255ClockDistribution.StepGeneratorClockEnabled != true)
                {
                    m_Aif255ClockDistribution.EnableStepGeneratorClock(true);
                }
                ml_StepGeneratorOutputEnable.Set(STEP_GENERATOR_OUTPUT_EN);
            }
            else
            {
                // Disabling runs in the reverse order: the output goes off first, then the step
                // generator clock.
                ml_StepGeneratorOutputEnable.Set(STEP_GENERATOR_OUTPUT_DISABLE);
                m_Aif255ClockDistribution.EnableStepGeneratorClock(false);
            }
        }

        /// <summary>
        /// Enables/Disables the Cal CW Generator Output
        /// </summary>
        /// <param name="enable">true=Output is Enabled, false=Output is Disabled</param>
        public override void EnableCwGeneratorOutput(bool enable)
        {
            if (enable)
            {
                // Enabling turns the clock on before powering up; disabling powers down before
                // stopping the clock.
                m_Aif255ClockDistribution.EnableCwGeneratorClock(true);
                ml_CwGeneratorPowerControl.Set(CW_GENERATOR_PWR_UP);
            }
            else
            {
                ml_CwGeneratorPowerControl.Set(CW_GENERATOR_PWR_DOWN);
                m_Aif255ClockDistribution.EnableCwGeneratorClock(false);
            }
        }
   
        /// <summary>
        /// Loads the Calibration memory with the calibration data.
        /// </summary>
        /// <param name="count">Number of words to be programmed</param>
        /// <param name="data">The calibration data to be loaded in the Sample Rate Interpolator</param>
        public override void ProgramStepGenerator(int count, ushort [] data)
        {
            //  Set the mode as Calibration Ram : e.g. this is typically called in calibration scenarios
            m_Aif255ClockDistribution.EnableStepGeneratorClock(true);
            // The output is left disabled when this method returns, so a caller must call
            // EnableStepGeneratorOutput(true) afterwards to use the new table.
            StepGeneratorOutputMode =  Aif255StepGeneratorOutputModes.CalibrationMemory;
            ml_StepGeneratorOutputEnable.Set(STEP_GENERATOR_OUTPUT_DISABLE);
            // The caller keeps count within 1..StepGeneratorMemorySize so the address falls in
            // 0..255. For example, count 100 sets a maximum address of 99.
            ml_StepGeneratorMaximumAddress.Set(count-1); //from 0-255
            ml_StepGeneratorProgramEnable.Set(STEP_GENERATOR_PROGRAM_EN);

            // The address-counter reset is set and then cleared before any data is written, so the
            // words are loaded from the counter's reset position.
            ml_StepGeneratorAddressCounterReset.Set(STEP_GENERATOR_RESET_EN);
            ml_StepGeneratorAddressCounterReset.Set(STEP_GENERATOR_RESET_DISABLE);

            // Each Set writes one word. data must hold at least count elements; otherwise indexing
            // throws IndexOutOfRangeException before program enable is cleared.
            for (int i = 0; i < count; i++)
            {
                ml_StepGeneratorCalibrationData.Set(data[i]);
            }

            // Program enable is cleared only after the last word has been written.
            ml_StepGeneratorProgramEnable.Set(STEP_GENERATOR_PROGRAM_DISABLE);
        }

        /// <summary>
        /// Loads the Counter with the proper pulse rates of high count 
        /// and low counts.
        /// </summary>
        /// <param name="highCount">High count in ticks</param>
        /// <param name="lowCount">Low count in ticks</param>     
        public void ProgramStepGenerator(uint highCount, uint lowCount)
        {
            //  Set the mode as Baseband Calibration Counter
            m_Aif255ClockDistribution.EnableStepGeneratorClock(true);
            // Counter mode leaves the calibration memory as it is. The output stays disabled until
            // EnableStepGeneratorOutput(true) is called.
            StepGeneratorOutputMode = Aif255StepGeneratorOutputModes.BasebandCalibrationCounter;
            ml_StepGeneratorOutputEnable.Set(STEP_GENERATOR_OUTPUT_DISABLE);
            StepGeneratorHighCount = highCount;
            StepGeneratorLowCount = lowCount;
        }
        
        /// <summary>
        /// Loads the Cal CW Generator registers that control the CW output
        /// </summary>
        /// <param name="frequency">frequency of calibration signal</param>
        /// <param name="powerLevel">power level of calibration signal</param>
        public override void ProgramCwGenerator(double frequency, double powerLevel)
        {
            //Enable CW Generator Output
            EnableCwGeneratorOutput(true);
            // Power and clock are turned on and given a short Tarry pause before any register is
            // written.
            SystemTimer.Tarry(0.01);
        
            // Guardband limiting of frequency
            if (frequency < CW_GENERATOR_MIN_FREQ_MHZ)
            {
                frequency = CW_GENERATOR_MIN_FREQ_MHZ;
            }
            else if (frequency > CW_GENERATOR_MAX_FREQ_MHZ)
            {
                frequency = CW_GENERATOR_MAX_FREQ_MHZ;
            }
            
            // Calculate divide by a
            ushort a;
            // a is chosen from octave bands starting at the minimum, each with an inclusive lower
            // bound: 137.5-275 gives 16, 275-550 gives 8, 550-1100 gives 4, 1100-2200 gives 2 and
            // 2200-4400 gives 1. For example, 1000 falls in 550-1100, so a = 4.
            if ((frequency >= CW_GENERATOR_MIN_FREQ_MHZ) && (frequency < (2.0 * CW_GENERATOR_MIN_FREQ_MHZ)))
            {
                a = 16;
            }
            else if ((frequency >= (2.0 * CW_GENERATOR_MIN_FREQ_MHZ)) && (frequency < (2.0 * CW_GENERATOR_MIN_FREQ_MHZ * 2)))
            {
                a = 8;
            }
            else if ((frequency >= (2.0 * CW_GENERATOR_MIN_FREQ_MHZ * 2)) && (frequency < (2.0 * CW_GENERATOR_MIN_FREQ_MHZ * 4)))
            {
                a = 4;
            }
            else if ((frequency >= (2.0 * CW_GENERATOR_MIN_FREQ_MHZ * 4)) && (frequency < (2.0 * CW_GENERATOR_MIN_FREQ_MHZ * 8)))
            {
                a = 2;
            }
            else if ((frequency >= (2.0 * CW_GENERATOR_MIN_FREQ_MHZ * 8)) && (frequency <= CW_GENERATOR_MAX_FREQ_MHZ))
            {
                a = 1;
            }
            else
            {
                // Not reached after clamping, because the bands above cover the full range
                // including 4400 MHz.
                a = 4;
            }
        
            // Calculate frequency divider values
            ushort freqRefAdjMHz = (ushort)(CW_GENERATOR_REF_FREQ_MHZ / (CW_GENERATOR_FREQ_RESOLUTION_500KHZ * a));
            // freqRefAdjMHz is 100/a. freqDivider is the whole part of frequency divided by the
            // step 4/a, and modValue scales the leftover fraction by freqRefAdjMHz and truncates
            // it. With 1000.5 and a = 4: the step is 1, freqRefAdjMHz is 25, freqDivider is 1000,
            // and modValue is 0.5 * 25 = 12.5, cast to 12.
            ushort freqDivider = (ushort)(Math.Floor(frequency / (CW_GENERATOR_PHASE_DET_FREQ_MHZ / a)));
            ushort modValue = (ushort)((Math.Abs((frequency / (CW_GENERATOR_PHASE_DET_FREQ_MHZ / a)) - freqDivider)) * freqRefAdjMHz);


            // Register 5
            uint CwRegister5 = 0x00000005;
            // Registers are written from 5 down to 0, each followed by a Tarry pause. Registers 5,
            // 3 and 2 are fixed words.
            ml_CwGeneratorControl5.Set(CwRegister5);
            SystemTimer.Tarry(0.01);
            
            // Register 4
            int MuxOut = 0x00;
            // log2(a) is truncated, multiplied by 16 to move it above the low nibble, and ORed
            // with 0x81; a = 1 gives 0x81. The four fields then fill register 4 from the top byte
            // down.
            byte RfDividerSel = (byte)(0x81 | (ushort)Math.Log(a, 2) * 16);
            byte RFOutPowerLevel = 0x01;
            byte RFOutputA_Enable = 0x24; 
            uint Cw4Register4 = (uint)MuxOut << 24; 
            Cw4Register4 |= (uint)RfDividerSel <<16; 
            Cw4Register4 |= (uint)RFOutPowerLevel <<8; 
            Cw4Register4 |= (uint)RFOutputA_Enable; 
            ml_CwGeneratorControl4.Set(Cw4Register4);
            SystemTimer.Tarry(0.01);

            // Register 3 0x00008203
            uint Cw4Register3 = 0x00008203; 
            ml_CwGeneratorControl3.Set(Cw4Register3);
            SystemTimer.Tarry(0.01);
            
            //  Register 2 0x78064142
            uint Cw4Register2 = 0x78064142; 
            ml_CwGeneratorControl2.Set(Cw4Register2);
            SystemTimer.Tarry(0.01);
            
            //  Register 1
            int BandSelect = 0x08;
            byte FracMSB = 0x00;        // FracMSB is 0 because resolution of 1
            // CpCurrSetting and FracAModLSB together place freqRefAdjMHz from bit 3 upward, with
            // bit 0 set. With a = 4, freqRefAdjMHz is 25 and register 1 becomes 0x080000C9.
            byte CpCurrSetting = (byte)((freqRefAdjMHz / 32) & 0x7F);
            byte FracAModLSB = (byte)(((freqRefAdjMHz * 8) & 0xF8) | 0x01);
            uint Cw4Register1 = (uint)(BandSelect << 24); //0x08
            Cw4Register1 |= (uint)(FracMSB << 16); //0x00
            Cw4Register1 |= (uint)(CpCurrSetting << 8);
            Cw4Register1 |= FracAModLSB;
            ml_CwGeneratorControl1.Set(Cw4Register1);
            SystemTimer.Tarry(0.01);
        
            //  Register 0
            byte FracAModMSB = (byte)(freqDivider / 512);
            byte FracAModLSB_Bit16 = (byte)(freqDivider / 2 & 0xFF);
            byte ModLSB_Bit16 = (byte)(((freqDivider & 0x01) * 128) | (modValue / 32));
            byte ModLSB = (byte)((modValue & 0x1F) * 8);
            uint Cw4Register0 = (uint)FracAModMSB << 24;
            Cw4Register0 |= (uint)FracAModLSB_Bit16 << 16;
            Cw4Register0 |= (uint)ModLSB_Bit16 << 8;
            Cw4Register0 |= ModLSB;
            ml_CwGeneratorControl0.Set(Cw4Register0);
            SystemTimer.Tarry(0.01);

            // Write register 0 a second time
            ml_CwGeneratorControl0.Set(Cw4Register0);
            
            // Check whether CW Generator is locked until the CW Generator timeout period
            DelayTimer delay = new DelayTimer(1.0);
            // The status is read repeatedly with no pause between reads. If the DelayTimer
            // finishes before the lock bit appears, the error is reported and the loop exits, so
            // the method returns normally in both cases.
            while ((m_Aif255Diagnostics.ReadS6Status().RealTimeStatus & CW_GENERATOR_LOCKED) != CW_GENERATOR_LOCKED)
            {
                if (delay.DelayDone())
                {
                    insertError(ReportEnumType.HARDWARE, "Aif255CalSignalGenerator.ProgramCwGenerator() - CW generator failed to lock within allotted time window");
                    break;
                }
            }
        }
    }
}
