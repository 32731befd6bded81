using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.Physics.Utility;

namespace HADS
{
    //--------------------------------------------------------------------------------------------------------
    // Aif255ClockDistribution.cs
    //--------------------------------------------------------------------------------------------------------

    public class Aif255ClockDistribution : LogicalMeasHW
    {
        // Enums
        #region Enums

        // These const are clock distribution specific
        private const int AD9510_NUM_OUTPUTS_DIVIDERS   = 8;
        /// <summary>
        /// This is a count of status polls with no delay between them, not a time.
        /// </summary>
        private const int AD9518_VCO_CAL_MAX_TRIES      = 500;
        /// <summary>
        /// The R counter, N counter and control words below are written as whole values. Changing
        /// one may need matching changes to the others.
        /// </summary>
        private const uint AD4360_RCOUNTER_SETTING      = 0x340021;     // Reference frequency = 100 MHz
        private const uint AD4360_NCOUNTER_SETTING      = 0x3002;           
        private const uint AD4360_CTRL_SETTING          = 0xFE128;

        private const ushort PRESCALER_DIV_BY_2         = 0x1;
        /// <summary>
        /// Two bits, both set and cleared together by Setup2400MHzPrescaler.
        /// </summary>
        private const ushort PRESCALER_LOAD_BITMASK     = 0x300;    

        private const ushort S6_LOCKED_TO_FREQREF_CLK   = 0x2;   // STATUS2_BITMASK
        private const ushort S6_LOCKED_TO_ONBOARD_CLK   = 0x80;  // STATUS2_BITMASK
        /// <summary>
        /// All four bits must be set for the step synthesizer setup to count as good.
        /// </summary>
        private const ushort STEP_SYNTH_STATUS_OK       = 0x74;  // STEP_SYNTH_STATUS_BITMASK

        private const byte V6_LOCKED_TO_CLK_SRC         = 0x80;  // V6_CLOCK_STATUS_BITMASK

        private const byte SEL_CLK_PATH_BITMASK             = 0x4;
        private const byte SEL_CLK_SRC_BITMASK              = 0x2;
        private const byte BCKP_CLK_OSC_EN_BITMASK          = 0x1;
        private const byte BCKP_CLK_SYNTH_EN_BITMASK        = 0x10;
        private const byte CW_SYNTH_CLK_EN                  = 0x8;
        /// <summary>
        /// The enable and disable values for the CW and step clocks are whole register values, not
        /// bit masks, and they are checked by exact read-back.
        /// </summary>
        private const byte CW_SYNTH_CLK_DISABLE             = 0xA;
        private const byte STEP_SYNTH_EN_BITMASK            = 0x4;
        private const byte STEP_SYNTH_CLK_EN                = 0x8;
        private const byte STEP_SYNTH_CLK_DISABLE           = 0xA;
        private const byte PHASE_REF_FANOUT_EN_BITMASK      = 0x1;
        private const byte PHASE_REF_EN_BITMASK             = 0x2;    
        private const byte ALC_REF_VOLTAGE_DEFAULT          = 0x80;
        private const byte ALC_REF_VOLTAGE_ISOLATION        = 0x0;    
        private const byte AD9518_VCO_CAL_DONE              = 0x40;     // AD9518_PLL_STATUS_BITMASK
        private const byte AD9510_SEL_CLK2_INPUT            = 0x1A;
        private const byte AD9510_STROBE_UPDATE_REG         = 0x01;
        private const byte ALL_ONES                         = 0xFF;
        #endregion

        // Private members
        #region Private members

        // Clock distribution latches
        public Latch ml_ClockCalibratorSignalControl;
        public Latch ml_ClockPhaseAlignmentControl;
        public Latch ml_SerialICResetPowerDownControl;
        public Latch ml_PrescalerControl;
        public Latch ml_ParallelToSerialPclkDcmReset;
        public Latch ml_V6SoftReset;
        public Latch ml_V6ClockSelection;
        public Latch ml_AD5160;                          // RADAR_REFERENCE_SOURCE_ADJUST
        public Latch ml_AD4360Control;
        public Latch ml_AD4360RCounter;
        public Latch ml_AD4360NCounter;
        public Latch ml_AD9518ControlConfiguration;
        public Latch ml_AD9518PfdCpControl;
        public Latch ml_AD9518RCounterLSB;
        public Latch ml_AD9518RCounterMSB;
        public Latch ml_AD9518ACounter;
        public Latch ml_AD9518BCounterLSB;
        public Latch ml_AD9518BCounterMSB;
        public Latch ml_AD9518PllControl1;
        public Latch ml_AD9518PllControl2;
        public Latch ml_AD9518PllControl3;
        public Latch ml_AD9518PllControl4;
        public Latch ml_AD9518PllControl5;
        public Latch ml_AD9518PllControl6;
        public Latch ml_AD9518PllControl7;
        public Latch ml_AD9518PllControl8;
        public Latch ml_AD9518UpdateRegisters;             // AD9518_UPDATE_REGISTERS_CONTROL
        public Latch ml_AD9518VcoDivider;
        public Latch ml_AD9518InputClks;
        public Latch ml_AD9518PllStatus;
        public Latch ml_AD9518LvPeclOutput0;                 // AD9518_LVPECL_OUTPUT_0
        public Latch ml_AD9518LvPeclOutput1;                 // AD9518_LVPECL_OUTPUT_1
        public Latch ml_AD9518LvPeclOutput2;                 // AD9518_LVPECL_OUTPUT_2
        public Latch ml_AD9518LvPeclOutput3;                 // AD9518_LVPECL_OUTPUT_3
        public Latch ml_AD9518LvPeclOutput4;                 // AD9518_LVPECL_OUTPUT_4
        public Latch ml_AD9518LvPeclOutput5;                 // AD9518_LVPECL_OUTPUT_5
        public Latch ml_AD9518Divider0Control2;              // AD9518_OUTPUT0_DIVIDER_CONTROL_2
        public Latch ml_AD9518Divider1Cycles;                // AD9518_OUTPUT1_DIVIDER_CYCLES
        public Latch ml_AD9518Divider1Control1;              // AD9518_OUTPUT1_DIVIDER_CONTROL_1
        public Latch ml_AD9518Divider1Control2;              // AD9518_OUTPUT1_DIVIDER_CONTROL_2
        public Latch ml_AD9518Divider2Cycles;                // AD9518_OUTPUT2_DIVIDER_CYCLES
        public Latch ml_AD9518Divider2Control1;              // AD9518_OUTPUT2_DIVIDER_CONTROL_1
        public Latch ml_AD9518Divider2Control2;              // AD9518_OUTPUT2_DIVIDER_CONTROL_2
        public Latch ml_AD9510ClockControl;                  // AD9510_CLOCK_CONTROL
        public Latch ml_AD9510ClockOutput0Level;            // AD9510_OUTOUT_0_LEVEL
        public Latch ml_AD9510ClockOutput1Level;            // AD9510_OUTOUT_1_LEVEL
        public Latch ml_AD9510ClockOutput2Level;            // AD9510_OUTOUT_2_LEVEL
        public Latch ml_AD9510ClockOutput3Level;            // AD9510_OUTOUT_3_LEVEL
        public Latch ml_AD9510ClockOutput4Level;            // AD9510_OUTOUT_4_LEVEL
        public Latch ml_AD9510ClockOutput5Level;            // AD9510_OUTOUT_5_LEVEL
        public Latch ml_AD9510ClockOutput6Level;            // AD9510_OUTOUT_6_LEVEL
        public Latch ml_AD9510ClockOutput7Level;            // AD9510_OUTOUT_7_LEVEL
        public Latch ml_AD9510Divider0CycleControl;          // AD9510_DIVIDER_0_CYCLE_CONTROL
        public Latch ml_AD9510Divider1CycleControl;          // AD9510_DIVIDER_1_CYCLE_CONTROL
        public Latch ml_AD9510Divider2CycleControl;          // AD9510_DIVIDER_2_CYCLE_CONTROL
        public Latch ml_AD9510Divider3CycleControl;          // AD9510_DIVIDER_3_CYCLE_CONTROL
        public Latch ml_AD9510Divider4CycleControl;          // AD9510_DIVIDER_4_CYCLE_CONTROL
        public Latch ml_AD9510Divider5CycleControl;          // AD9510_DIVIDER_5_CYCLE_CONTROL
        public Latch ml_AD9510Divider6CycleControl;          // AD9510_DIVIDER_6_CYCLE_CONTROL
        public Latch ml_AD9510Divider7CycleControl;          // AD9510_DIVIDER_7_CYCLE_CONTROL
        public Latch ml_AD9510Divider0NoSync;                // AD9510_DIVIDER_0_NO_SYNC_BUT_INVERT
        public Latch ml_AD9510Divider1NoSync;                // AD9510_DIVIDER_1_NO_SYNC_BUT_INVERT
        public Latch ml_AD9510Divider2NoSync;                // AD9510_DIVIDER_2_NO_SYNC_BUT_INVERT
        public Latch ml_AD9510Divider3NoSync;                // AD9510_DIVIDER_3_NO_SYNC_BUT_INVERT
        public Latch ml_AD9510Divider4NoSync;                // AD9510_DIVIDER_4_NO_SYNC_BUT_INVERT
        public Latch ml_AD9510Divider5NoSync;                // AD9510_DIVIDER_5_NO_SYNC_BUT_INVERT
        public Latch ml_AD9510Divider6NoSync;                // AD9510_DIVIDER_6_NO_SYNC_BUT_INVERT
        public Latch ml_AD9510Divider7NoSync;                // AD9510_DIVIDER_7_NO_SYNC_BUT_INVERT
        public Latch ml_AD9510LvPeclOutput1;                 // AD9510_LVPECL_OUTPUT_1
        public Latch ml_AD9510LvPeclOutput2;                 // AD9510_LVPECL_OUTPUT_2
        public Latch ml_AD9510SoftSync;                      // AD9510_SYNC_AND_UPDATE_SELECTION
        public Latch ml_AD9510UpdateRegisters;               // AD9510_UPDATE_REGISTER_CONTROL
        public Latch[] ml_AD9510ClockOutputLevels;
        public Latch[] ml_AD9510DividerCycleControls;
        public Latch[] ml_AD9510DividerSyncValues;

        // Clocks                                       
        private GenovaFrequencyReferencePerf    m_FrequencyReference;

        // Diagnostics
        private Aif255Diagnostics m_Aif255Diagnostics;

        private bool m_Initialized;
        private bool m_ValidHardware;
        private bool m_StepGeneratorClockEnabled;

        // AD9510 values in order of channels 
        // 1 Step Cal
        // 2 Wide CW Cal
        // 3 Narrow CW Cal
        // 4 Wide CW Meas
        // 5 Narrow CW Meas
        // 6 ADC
        // 7 DDC
        // 8 DUC
        // Values for each channel are : Level, Divider Value, Divider Sync
        readonly byte[] AD9510_OUTPUT_LEVELS_ENABLE = new byte[AD9510_NUM_OUTPUTS_DIVIDERS] {0x8, 0xA, 0xA, 0xA, 0x2, 0x2, 0x2, 0x2};
        /// <summary>
        /// Indexed the same as AD9510_OUTPUT_LEVELS_ENABLE. Entries 0 to 3 and 4 to 7 use different
        /// off values, matching the two groups of enable values.
        /// </summary>
        readonly byte[] AD9510_OUTPUT_LEVELS_DISABLE = new byte[AD9510_NUM_OUTPUTS_DIVIDERS] {0xA, 0xA, 0xA, 0xA, 0x3, 0x3, 0x3, 0x3};
        /// <summary>
        /// Index i is channel i+1 in the list above, so index 0 is Step Cal. All four tables must
        /// keep that order and have AD9510_NUM_OUTPUTS_DIVIDERS entries.
        /// </summary>
        readonly byte[] AD9510_DIVIDER_VALUES = new byte[AD9510_NUM_OUTPUTS_DIVIDERS] { 0x0, 0x55,0x55,0x55,0x55,0x11,0x11,0x11};
        /// <summary>
        /// Every output gets the same sync value, and EnableAD9510 reads each one back after
        /// writing it.
        /// </summary>
        readonly byte[] AD9510_DIVIDER_SYNC_VALUES = new byte[AD9510_NUM_OUTPUTS_DIVIDERS] {0x1, 0x1, 0x1, 0x1, 0x1, 0x1, 0x1, 0x1};

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Aif255ClockDistribution()
        {
            // All three flags start false, so nothing is valid or initialized until Init and
            // Initialize succeed.
            m_Initialized = false;
            m_ValidHardware = false;
            m_StepGeneratorClockEnabled = false;

        }

        // Helper members
        #region Helper members

        // Divider cycle control bits all get recorded in the clock status structure so they can be restored
        // when a measurement restarts. As a result, we need to increment the latch count.
        public byte GetAD9510ClockOutputLevel(int whichOutput)
        {
            byte status = 0;
            // whichOutput indexes the array built in Bind, so it must be 0 to 7. Calling before
            // Bind, or with any other index, throws.
            for (int tries = 0; tries < 10; tries++)
            {
                // Each failed read reports an SRQ_FATAL and waits 0.25 s, so ten failures cost
                // about 2.5 s and raise ten errors. status starts at 0; if every read fails, the
                // method returns whatever the failed reads left there, with no failure signal.
                if (ml_AD9510ClockOutputLevels[whichOutput].Get(ref status))
                    break;
                insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.GetAD9510ClockOutputLevel() - Clock output level register {0} latch read failed", whichOutput.ToString()));
                SystemTimer.Tarry(0.25);
            }
            return status;
        }

        // Divider cycle control bits all get restored when a measurement restarts. 
        // We need to attempt several times to set the latch in case there are Ethernet errors.
        public void SetAD9510ClockOutputLevel(int whichOutput, byte arg)
        {
            for (int tries = 0; tries < 10; tries++)
            {
                // A write failure is only reported. After ten failures the method returns
                // normally, so callers that care read the register back, as EnableAD9510 does.
                if (ml_AD9510ClockOutputLevels[whichOutput].Set(arg))
                    break;
                insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.SetAD9510ClockOutputLevel() - Clock output level register {0} latch write failed", whichOutput.ToString()));
                SystemTimer.Tarry(0.25);
            }
        }

        // Divider cycle control bits all get recorded in the clock status structure so they can be restored
        // when a measurement restarts. As a result, we need to increment the latch count.
        public byte GetAD9510DividerCycleControl(int whichDivider)
        {
            byte status = 0;
            // whichDivider must be 0 to 7. The array exists only after Bind has run.
            for (int tries = 0; tries < 10; tries++)
            {
                if (ml_AD9510DividerCycleControls[whichDivider].Get(ref status))
                    break;
                insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.GetAD9510DividerCycleControl() - Divider cycle control register {0} latch read failed", whichDivider.ToString()));
                SystemTimer.Tarry(0.25);
            }
            return status;
        }

        // Divider cycle control bits all get restored when a measurement restarts. 
        // We need to attempt several times to set the latch in case there are Ethernet errors.
        public void SetAD9510DividerCycleControl(int whichDivider, byte arg)
        {
            for (int tries = 0; tries < 10; tries++)
            {
                if (ml_AD9510DividerCycleControls[whichDivider].Set(arg))
                    break;
                insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.SetAD9510DividerCycleControl() - Divider cycle control register {0} latch write failed", whichDivider.ToString()));
                SystemTimer.Tarry(0.25);
            }
        }

        // Divider sync bits all get recorded in the clock status structure so they can be restored
        // when a measurement restarts. As a result, we need to increment the latch count.
        public byte GetAD9510DividerSync(int whichDivider)
        {
            byte status = 0;
            // Same retry rule as the other readers: up to ten tries 0.25 s apart, with an error
            // reported on each failure.
            for (int tries = 0; tries < 10; tries++)
            {
                if (ml_AD9510DividerSyncValues[whichDivider].Get(ref status))
                    break;
                insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.GetAD9510DividerSync() - Divider sync register {0} latch read failed", whichDivider.ToString()));
                SystemTimer.Tarry(0.25);
            }
            return status;
        }

        // Divider sync bits all get restored when a measurement restarts. 
        // We need to attempt several times to set the latch in case there are Ethernet errors.
        public void SetAD9510DividerSync(int whichDivider, byte arg)
        {
            // After ten failed writes the method returns with no indication of failure. Only a
            // read-back catches it.
            for (int tries = 0; tries < 10; tries++)
            {
                if (ml_AD9510DividerSyncValues[whichDivider].Set(arg))
                    break;
                insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.SetAD9510DividerSync() - Divider sync register {0} latch write failed", whichDivider.ToString()));
                SystemTimer.Tarry(0.25);
            }
        }


        // Gets and sets the clock calibrator latch. This latch controls the select bits for the 6 channel
        // multiplexer that controls various frequency references being routed to the user readable internal signals control register.
        // We need to increment the latch count becase we record read values in the clock status structure so
        // they can be restored when a measurement restarts.
        public byte ClockCalibratorSignalControl
        {
            get
            {
                byte status = 0;
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_ClockCalibratorSignalControl.Get(ref status))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.ClockCalibratorSignalControl() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return status;
            }
            set
            {
                // We need to attempt several times to set the latch in case there are Ethernet errors.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_ClockCalibratorSignalControl.Set(value))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.ClockCalibratorSignalControl() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }


        // Gets and sets the clock calibrator latch. This latch controls the select bits for the channel
        // multiplexer that controls various frequency references used in phase alignment procedures.
        // We need to increment the latch count becase we record read values in the clock status structure so
        // they can be restored when a measurement restarts.
        public byte ClockPhaseAlignmentControl
        {
            get
            {
                byte status = 0;
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_ClockPhaseAlignmentControl.Get(ref status))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.ClockPhaseAlignmentControl() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return status;
            }
            set
            {
                // We need to attempt several times to set the latch in case there are Ethernet errors.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_ClockPhaseAlignmentControl.Set(value))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.ClockPhaseAlignmentControl() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }



        public byte SerialICResetPowerDownControl
        {
            get
            {
                byte status = 0;
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_SerialICResetPowerDownControl.Get(ref status))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.SerialICResetPowerDownControl() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return status;
            }
            set
            {
                // We need to attempt several times to set the latch in case there are Ethernet errors.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_SerialICResetPowerDownControl.Set(value))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.SerialICResetPowerDownControl() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Controls the value of the AD9510 clock control register
        /// Get increments the latch count, since we store this value in the clock status
        /// in case we need to restore it later
        /// </summary>
        public byte AD9510ClockControl
        {
            get
            {
                byte status = 0;
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_AD9510ClockControl.Get(ref status))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.AD9510ClockControl() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return status;
            }
            set
            {
                // We need to attempt several times to set the latch in case there are Ethernet errors.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_AD9510ClockControl.Set(value))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.AD9510ClockControl() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Controls the level of the frequency reference on Clock out 3
        /// Get increments the latch count, since we store the value in the clock status
        /// structure so we can restore the value later when a measurement restarts.
        /// </summary>
        public byte AD9510LvPeclOutput1
        {
            get
            {
                byte status = 0;
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_AD9510LvPeclOutput1.Get(ref status))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.AD9510LvPeclOutput1() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return status;
            }
            set
            {
                // We need to attempt several times to set the latch in case there are Ethernet errors.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_AD9510LvPeclOutput1.Set(value))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.AD9510LvPeclOutput1() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }


        /// <summary>
        /// Controls the level of the Step Cal synthesizer clock
        /// Get increments the latch count, since we store the value in the clock status
        /// structure so we can restore the value later when a measurement restarts.
        /// </summary>
        public byte AD9510LvPeclOutput2
        {
            get
            {
                byte status = 0;
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_AD9510LvPeclOutput2.Get(ref status))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.AD9510LvPeclOutput2() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return status;
            }
            set
            {
                // We need to attempt several times to set the latch in case there are Ethernet errors.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_AD9510LvPeclOutput2.Set(value))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.AD9510LvPeclOutput2() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }


        /// <summary>
        /// Controls the value of the prescaler control register
        /// Get increments the latch count, since we store this value in the clock status
        /// in case we need to restore it later
        /// </summary>
        public ushort PrescalerControl
        {
            get
            {
                ushort status = 0;
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_PrescalerControl.Get(ref status))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.PrescalerControl() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                return status;
            }
            set
            {
                // We need to attempt several times to set the latch in case there are Ethernet errors.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_PrescalerControl.Set(value))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.PrescalerControl() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// These are write-only properties with no getter, so compound assignments cannot be used
        /// on them and writes cannot be read back.
        /// </summary>
        public byte AD5160
        {
            set
            {
                // We need to attempt several times to set the latch in case there are Ethernet errors.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_AD5160.Set(value))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.AD5160() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// These AD4360 words are written as whole 32-bit values. Setup2400MHzSynthesizer sets the
        /// order in which they are written.
        /// </summary>
        public uint AD4360Control
        {
            set
            {
                // We need to attempt several times to set the latch in case there are Ethernet errors.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_AD4360Control.Set(value))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.AD4360Control() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        public uint AD4360RCounter
        {
            set
            {
                // We need to attempt several times to set the latch in case there are Ethernet errors.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_AD4360RCounter.Set(value))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.AD4360RCounter() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

    
        public uint AD4360NCounter
        {
            set
            {
                // We need to attempt several times to set the latch in case there are Ethernet errors.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_AD4360NCounter.Set(value))
                        break;
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.AD4360NCounter() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        #endregion

        #region IClockDistribution members

        /// <summary>
        /// HADS::Aif255ClockDistribution::Initialized - read property
        /// </summary>
        public bool Initialized
        {
            get { return m_Initialized; }
        }

        /// <summary>
        /// HADS::Aif255ClockDistribution::StepGeneratorClockEnabled - read
        /// </summary>
        public bool StepGeneratorClockEnabled
        {
            get { return m_StepGeneratorClockEnabled; }
        }

        #endregion

        /// <summary>
        /// Call only once, by HardwareManager, after all LogicalMeasHW are
        /// constructed, but before any use.  Use this function to bind
        /// to other logical hw, rather than to use static functions to
        /// look up the other hardware parts.
        /// </summary>
        /// <param name="hardwareManager">The HardwareManager instance</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            // Every latch field must already be set before Bind runs; a null field throws here,
            // before Init can check it.
            ml_ClockCalibratorSignalControl.Bind(hardwareManager);
            ml_ClockPhaseAlignmentControl.Bind(hardwareManager);
            ml_SerialICResetPowerDownControl.Bind(hardwareManager);
            ml_PrescalerControl.Bind(hardwareManager);
            ml_ParallelToSerialPclkDcmReset.Bind(hardwareManager);
            ml_V6SoftReset.Bind(hardwareManager);
            ml_V6ClockSelection.Bind(hardwareManager);
            ml_AD5160.Bind(hardwareManager);
            ml_AD4360Control.Bind(hardwareManager);
            ml_AD4360RCounter.Bind(hardwareManager);
            ml_AD4360NCounter.Bind(hardwareManager);
            ml_AD9518ControlConfiguration.Bind(hardwareManager);                        
            ml_AD9518PfdCpControl.Bind(hardwareManager);        
            ml_AD9518RCounterLSB.Bind(hardwareManager);        
            ml_AD9518RCounterMSB.Bind(hardwareManager);        
            ml_AD9518ACounter.Bind(hardwareManager);        
            ml_AD9518BCounterLSB.Bind(hardwareManager);
            ml_AD9518BCounterMSB.Bind(hardwareManager);
            ml_AD9518PllControl1.Bind(hardwareManager);
            ml_AD9518PllControl2.Bind(hardwareManager);
            ml_AD9518PllControl3.Bind(hardwareManager);            
            ml_AD9518PllControl4.Bind(hardwareManager);
            ml_AD9518PllControl5.Bind(hardwareManager);
            ml_AD9518PllControl6.Bind(hardwareManager);
            ml_AD9518PllControl7.Bind(hardwareManager);
            ml_AD9518PllControl8.Bind(hardwareManager);
            ml_AD9518UpdateRegisters.Bind(hardwareManager);
            ml_AD9518VcoDivider.Bind(hardwareManager);
            ml_AD9518InputClks.Bind(hardwareManager);
            ml_AD9518PllStatus.Bind(hardwareManager);            
            ml_AD9518LvPeclOutput0.Bind(hardwareManager);
            ml_AD9518LvPeclOutput1.Bind(hardwareManager);
            ml_AD9518LvPeclOutput2.Bind(hardwareManager);
            ml_AD9518LvPeclOutput3.Bind(hardwareManager);
            ml_AD9518LvPeclOutput4.Bind(hardwareManager);
            ml_AD9518LvPeclOutput5.Bind(hardwareManager);
            ml_AD9518Divider0Control2.Bind(hardwareManager);
            ml_AD9518Divider1Cycles.Bind(hardwareManager);
            ml_AD9518Divider1Control1.Bind(hardwareManager);
            ml_AD9518Divider1Control2.Bind(hardwareManager);
            ml_AD9518Divider2Cycles.Bind(hardwareManager);
            ml_AD9518Divider2Control1.Bind(hardwareManager);            
            ml_AD9518Divider2Control2.Bind(hardwareManager);
            ml_AD9510ClockControl.Bind(hardwareManager);
            ml_AD9510ClockOutput0Level.Bind(hardwareManager);
            ml_AD9510ClockOutput1Level.Bind(hardwareManager);
            ml_AD9510ClockOutput2Level.Bind(hardwareManager);
            ml_AD9510ClockOutput3Level.Bind(hardwareManager);
            ml_AD9510ClockOutput4Level.Bind(hardwareManager);
            ml_AD9510ClockOutput5Level.Bind(hardwareManager);
            ml_AD9510ClockOutput6Level.Bind(hardwareManager);
            ml_AD9510ClockOutput7Level.Bind(hardwareManager);
            ml_AD9510Divider0CycleControl.Bind(hardwareManager);
            ml_AD9510Divider1CycleControl.Bind(hardwareManager);
            ml_AD9510Divider2CycleControl.Bind(hardwareManager);
            ml_AD9510Divider3CycleControl.Bind(hardwareManager);
            ml_AD9510Divider4CycleControl.Bind(hardwareManager);
            ml_AD9510Divider5CycleControl.Bind(hardwareManager);
            ml_AD9510Divider6CycleControl.Bind(hardwareManager);
            ml_AD9510Divider7CycleControl.Bind(hardwareManager);
            ml_AD9510Divider0NoSync.Bind(hardwareManager); 
            ml_AD9510Divider1NoSync.Bind(hardwareManager); 
            ml_AD9510Divider2NoSync.Bind(hardwareManager); 
            ml_AD9510Divider3NoSync.Bind(hardwareManager); 
            ml_AD9510Divider4NoSync.Bind(hardwareManager); 
            ml_AD9510Divider5NoSync.Bind(hardwareManager); 
            ml_AD9510Divider6NoSync.Bind(hardwareManager); 
            ml_AD9510Divider7NoSync.Bind(hardwareManager);                                 
            ml_AD9510LvPeclOutput1.Bind(hardwareManager);
            ml_AD9510LvPeclOutput2.Bind(hardwareManager);
            ml_AD9510SoftSync.Bind(hardwareManager);
            ml_AD9510UpdateRegisters.Bind(hardwareManager);

            // create arrays for accessing same type latches
            ml_AD9510ClockOutputLevels = new Latch[AD9510_NUM_OUTPUTS_DIVIDERS] { 
                ml_AD9510ClockOutput0Level, ml_AD9510ClockOutput1Level, ml_AD9510ClockOutput2Level, ml_AD9510ClockOutput3Level,
                ml_AD9510ClockOutput4Level, ml_AD9510ClockOutput5Level, ml_AD9510ClockOutput6Level, ml_AD9510ClockOutput7Level
            };
            ml_AD9510DividerCycleControls = new Latch[AD9510_NUM_OUTPUTS_DIVIDERS] { 
                ml_AD9510Divider0CycleControl, ml_AD9510Divider1CycleControl, ml_AD9510Divider2CycleControl, ml_AD9510Divider3CycleControl,
                ml_AD9510Divider4CycleControl, ml_AD9510Divider5CycleControl, ml_AD9510Divider6CycleControl, ml_AD9510Divider7CycleControl
            };
            ml_AD9510DividerSyncValues = new Latch[AD9510_NUM_OUTPUTS_DIVIDERS] { 
                ml_AD9510Divider0NoSync, ml_AD9510Divider1NoSync, ml_AD9510Divider2NoSync, ml_AD9510Divider3NoSync,
                ml_AD9510Divider4NoSync, ml_AD9510Divider5NoSync, ml_AD9510Divider6NoSync, ml_AD9510Divider7NoSync
            };

            // GetHardware results are cast with as, so a wrong type or a missing entry gives null.
            // Init then treats the hardware as invalid.
            m_FrequencyReference = hardwareManager.GetHardware("FrequencyReference") as GenovaFrequencyReferencePerf;
            m_Aif255Diagnostics = hardwareManager.GetHardware("Aif255Diagnostics") as Aif255Diagnostics;
        }

        /// <summary>
        /// Init is intended for static sequence, any use that requires
        /// dynamic sequence, should be done in an _HW_FCT.
        /// Call from CM's init
        /// </summary>
        public override void Init()
        {
            // Check if we have all the necessary binding to run sweeps in new block mode.
            if (ml_ClockCalibratorSignalControl != null && ml_ClockCalibratorSignalControl.Bound
                && ml_ClockPhaseAlignmentControl != null && ml_ClockPhaseAlignmentControl.Bound
                && ml_SerialICResetPowerDownControl != null && ml_SerialICResetPowerDownControl.Bound
                && ml_PrescalerControl != null && ml_PrescalerControl.Bound 
                && ml_ParallelToSerialPclkDcmReset != null && ml_ParallelToSerialPclkDcmReset.Bound 
                && ml_V6SoftReset != null && ml_V6SoftReset.Bound 
                && ml_V6ClockSelection != null && ml_V6ClockSelection.Bound 
                && ml_AD5160 != null && ml_AD5160.Bound 
                && ml_AD4360Control != null && ml_AD4360Control.Bound 
                && ml_AD4360RCounter != null && ml_AD4360RCounter.Bound 
                && ml_AD4360NCounter != null && ml_AD4360NCounter.Bound 
                && ml_AD9518ControlConfiguration != null && ml_AD9518ControlConfiguration.Bound 
                && ml_AD9518PfdCpControl != null && ml_AD9518PfdCpControl.Bound 
                && ml_AD9518RCounterLSB != null && ml_AD9518RCounterLSB.Bound 
                && ml_AD9518RCounterMSB != null && ml_AD9518RCounterMSB.Bound 
                && ml_AD9518ACounter != null && ml_AD9518ACounter.Bound 
                && ml_AD9518BCounterLSB != null && ml_AD9518BCounterLSB.Bound 
                && ml_AD9518BCounterMSB != null && ml_AD9518BCounterMSB.Bound 
                && ml_AD9518PllControl1 != null && ml_AD9518PllControl1.Bound 
                && ml_AD9518PllControl2 != null && ml_AD9518PllControl2.Bound 
                && ml_AD9518PllControl3 != null && ml_AD9518PllControl3.Bound 
                && ml_AD9518PllControl4 != null && ml_AD9518PllControl4.Bound 
                && ml_AD9518PllControl5 != null && ml_AD9518PllControl5.Bound 
                && ml_AD9518PllControl6 != null && ml_AD9518PllControl6.Bound 
                && ml_AD9518PllControl7 != null && ml_AD9518PllControl7.Bound 
                && ml_AD9518PllControl8 != null && ml_AD9518PllControl8.Bound 
                && ml_AD9518UpdateRegisters != null && ml_AD9518UpdateRegisters.Bound 
                && ml_AD9518VcoDivider != null && ml_AD9518VcoDivider.Bound 
                && ml_AD9518InputClks != null && ml_AD9518InputClks.Bound 
                && ml_AD9518PllStatus != null && ml_AD9518PllStatus.Bound 
                && ml_AD9518LvPeclOutput0 != null && ml_AD9518LvPeclOutput0.Bound 
                && ml_AD9518LvPeclOutput1 != null && ml_AD9518LvPeclOutput1.Bound                             
                && ml_AD9518LvPeclOutput2 != null && ml_AD9518LvPeclOutput2.Bound 
                && ml_AD9518LvPeclOutput3 != null && ml_AD9518LvPeclOutput3.Bound 
                && ml_AD9518LvPeclOutput4 != null && ml_AD9518LvPeclOutput4.Bound 
                && ml_AD9518LvPeclOutput5 != null && ml_AD9518LvPeclOutput5.Bound 
                && ml_AD9518Divider0Control2 != null && ml_AD9518Divider0Control2.Bound  
                && ml_AD9518Divider1Cycles != null && ml_AD9518Divider1Cycles.Bound  
                && ml_AD9518Divider1Control1 != null && ml_AD9518Divider1Control1.Bound                             
                && ml_AD9518Divider1Control2 != null && ml_AD9518Divider1Control2.Bound 
                && ml_AD9518Divider2Cycles != null && ml_AD9518Divider2Cycles.Bound 
                && ml_AD9518Divider2Control1 != null && ml_AD9518Divider2Control1.Bound                             
                && ml_AD9518Divider2Control2 != null && ml_AD9518Divider2Control2.Bound 
                && ml_AD9510ClockControl != null && ml_AD9510ClockControl.Bound 
                && ml_AD9510ClockOutput0Level != null && ml_AD9510ClockOutput0Level.Bound 
                && ml_AD9510ClockOutput1Level != null && ml_AD9510ClockOutput1Level.Bound 
                && ml_AD9510ClockOutput2Level != null && ml_AD9510ClockOutput2Level.Bound 
                && ml_AD9510ClockOutput3Level != null && ml_AD9510ClockOutput3Level.Bound 
                && ml_AD9510ClockOutput4Level != null && ml_AD9510ClockOutput4Level.Bound 
                && ml_AD9510ClockOutput5Level != null && ml_AD9510ClockOutput5Level.Bound 
                && ml_AD9510ClockOutput6Level != null && ml_AD9510ClockOutput6Level.Bound 
                && ml_AD9510ClockOutput7Level != null && ml_AD9510ClockOutput7Level.Bound                 
                && ml_AD9510Divider0CycleControl != null && ml_AD9510Divider0CycleControl.Bound 
                && ml_AD9510Divider1CycleControl != null && ml_AD9510Divider1CycleControl.Bound 
                && ml_AD9510Divider2CycleControl != null && ml_AD9510Divider2CycleControl.Bound 
                && ml_AD9510Divider3CycleControl != null && ml_AD9510Divider3CycleControl.Bound 
                && ml_AD9510Divider4CycleControl != null && ml_AD9510Divider4CycleControl.Bound 
                && ml_AD9510Divider5CycleControl != null && ml_AD9510Divider5CycleControl.Bound 
                && ml_AD9510Divider6CycleControl != null && ml_AD9510Divider6CycleControl.Bound 
                && ml_AD9510Divider7CycleControl != null && ml_AD9510Divider7CycleControl.Bound 
                && ml_AD9510Divider0NoSync != null && ml_AD9510Divider0NoSync.Bound 
                && ml_AD9510Divider1NoSync != null && ml_AD9510Divider1NoSync.Bound 
                && ml_AD9510Divider2NoSync != null && ml_AD9510Divider2NoSync.Bound 
                && ml_AD9510Divider3NoSync != null && ml_AD9510Divider3NoSync.Bound 
                && ml_AD9510Divider4NoSync != null && ml_AD9510Divider4NoSync.Bound 
                && ml_AD9510Divider5NoSync != null && ml_AD9510Divider5NoSync.Bound 
                && ml_AD9510Divider6NoSync != null && ml_AD9510Divider6NoSync.Bound 
                && ml_AD9510Divider7NoSync != null && ml_AD9510Divider7NoSync.Bound                                 
                && ml_AD9510LvPeclOutput1 != null && ml_AD9510LvPeclOutput1.Bound 
                && ml_AD9510LvPeclOutput2 != null && ml_AD9510LvPeclOutput2.Bound 
                && ml_AD9510SoftSync != null && ml_AD9510SoftSync.Bound 
                && ml_AD9510UpdateRegisters != null && ml_AD9510UpdateRegisters.Bound 
                && m_FrequencyReference != null
                && m_Aif255Diagnostics != null)
                m_ValidHardware = true;



        }

        /// <summary>
        /// Call only once, by HardwareManager, after all LogicalMeasHW are
        /// constructed.  Use this function to initialize any driver or perform
        /// a reset.
        /// </summary>
        public void Initialize(Aif255ClockSources clockSource)
        {
            // m_Initialized is cleared before any work is done, so any failure along the way
            // leaves it false.
            m_Initialized = false;

            if (!m_ValidHardware)
            {
                insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.Initialize() - Initialization failed. Required hardware does not exist");
            }
            else
            {
                // The order is fixed: enable the source, select it, set the ALC, set the
                // prescaler, enable the AD9510 outputs, reset the DCMs, then verify.
                EnableClockSource(clockSource, true);                                
                                
                SelectClockSource(clockSource);

                Setup2400MHzALC(clockSource);               

                Setup2400MHzPrescaler();
            
                // All drop-in reference clocks are used to clock DDC and DUC.
                // We need to ensure that these clocks are stable before resetting
                // the digital clock managers on the DDC and DUC boards.
                if (EnableAD9510(true))
                {
                    // The DCMs are reset only after the AD9510 outputs have been confirmed,
                    // because the DDC and DUC clocks come from those outputs.
                    ResetDCMs();                        // Reset the PCLK DCMs in the V6 FPGA

                    if (VerifyClockSource(clockSource))
                        m_Initialized = true;
                }
            }

            // This general error is raised in addition to any specific error already reported,
            // including when the hardware was invalid.
            if (!m_Initialized)
                insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.Initialize() - Initialization failed. One or more components failed to initialize");
        }

        // Enables or Disables a particular clock source
        // Used to disable all clock sources before an intermode reference.
        public void EnableClockSource(Aif255ClockSources clockSource, bool enabled)
        {
            switch(clockSource)
            {
                case Aif255ClockSources.OnboardBackup:

                    if (enabled)
                    {
                        // A compound assignment on these properties is a retried read followed by
                        // a separate retried write. The other bits are written back as they were
                        // read, and nothing else may touch the register in between.
                        ClockCalibratorSignalControl |= BCKP_CLK_OSC_EN_BITMASK;
                        // Clearing BCKP_CLK_SYNTH_EN_BITMASK enables the backup synthesizer, and
                        // setting it disables it. The polarity is the reverse of
                        // BCKP_CLK_OSC_EN_BITMASK in the other register.
                        SerialICResetPowerDownControl &= unchecked((byte)~BCKP_CLK_SYNTH_EN_BITMASK);  
                        // The synthesizer is programmed only after its power-down bit has been
                        // cleared. Programming it first would write to a part that is still off.
                        Setup2400MHzSynthesizer();                            
                    }
                    else 
                    {
                        ClockCalibratorSignalControl &= unchecked((byte)~BCKP_CLK_OSC_EN_BITMASK);      
                        SerialICResetPowerDownControl |= BCKP_CLK_SYNTH_EN_BITMASK;

                    }
                    break;

                // m_FrequencyReference comes from Bind and is checked only in Init. Reaching here
                // after a failed Init throws on null.
                case Aif255ClockSources.FrequencyReference:

                    if (enabled)
                        m_FrequencyReference.Ref2400MHzOutput = true;
                    else 
                        m_FrequencyReference.Ref2400MHzOutput = false;                    

                    break;

                // The External case acts only when enabled is true; EnableClockSource(External,
                // false) does nothing. Enabling External turns off both of the other sources.
                case Aif255ClockSources.External:

                    if (enabled)
                    {
                        // Disable 2400 clock from the UHG and 
                        // onboard 2400 MHz synthesizer
                        m_FrequencyReference.Ref2400MHzOutput = false;
                        ClockCalibratorSignalControl &= unchecked((byte)~BCKP_CLK_OSC_EN_BITMASK);
                        SerialICResetPowerDownControl |= BCKP_CLK_SYNTH_EN_BITMASK;
                    }

                    break;
            }
        }

        public void SelectClockSource(Aif255ClockSources clockSource)
        {
            // Now enable the clock source again for intmode 2 2400 phase alignment.
            switch (clockSource)
            {
                case Aif255ClockSources.OnboardBackup:
                    
                    // ISOLATE_CLOCK_PATHS = 0, DEK_SYNTH_CLK_SEL = 0, DEK_SYNTH_ENABLE = 1

                    // Isolate paths
                    ClockCalibratorSignalControl &= unchecked((byte)~SEL_CLK_SRC_BITMASK);
                    
                    // Select onboard clock source
                    ClockCalibratorSignalControl |= SEL_CLK_PATH_BITMASK;                                                                     

                    // Select onboard clock source
                    ml_V6ClockSelection.Set(0);

                    break;

                case Aif255ClockSources.FrequencyReference:

                    // ISOLATE_CLOCK_PATHS = 0, DEK_SYNTH_CLK_SEL = 1, DEK_SYNTH_ENABLE = 1

                    // Select 2400 MHz synthesizer
                    ClockCalibratorSignalControl |= SEL_CLK_SRC_BITMASK;
                    
                    // Select synthesizer path
                    ClockCalibratorSignalControl |= SEL_CLK_PATH_BITMASK;    

                    // Select onboard clock source
                    ml_V6ClockSelection.Set(0);

                    break;

                case Aif255ClockSources.External:

                    // Isolate paths 
                    ClockCalibratorSignalControl &= unchecked((byte)~SEL_CLK_SRC_BITMASK);
                    ClockCalibratorSignalControl &= unchecked((byte)~SEL_CLK_PATH_BITMASK);

                    // Default clock source is clocked from +24dBm preamp path.
                    // Path can be changed by external mixer application in ProcessPresets() handler.

                    // Select external clock source
                    ml_V6ClockSelection.Set(1);

                    break;
            }                      
        }

        /// <summary>
        /// Returns true only if the V6 is locked and, for the backup and frequency reference
        /// sources, the S6 reports the matching lock bit.
        /// </summary>
        public bool VerifyClockSource(Aif255ClockSources clockSource)
        {
            bool clocksSynchronized = false;

            bool DesiredClockPresent = false; 
            bool DesiredClockLocked = false;

            // First verify that the V6 is locked to a valid clock source
            if ((m_Aif255Diagnostics.V6ClockStatus & V6_LOCKED_TO_CLK_SRC) == V6_LOCKED_TO_CLK_SRC)
                DesiredClockPresent = true;
           
            // Verify that the S6 has sucessfully locked to the clock source.
            switch(clockSource)
            {               
                case Aif255ClockSources.OnboardBackup:

                    if ((m_Aif255Diagnostics.S6RealTimeStatus & S6_LOCKED_TO_ONBOARD_CLK) == S6_LOCKED_TO_ONBOARD_CLK)
                        DesiredClockLocked = true;

                    break;

                case Aif255ClockSources.FrequencyReference:

                    if ((m_Aif255Diagnostics.S6RealTimeStatus & S6_LOCKED_TO_FREQREF_CLK) == S6_LOCKED_TO_FREQREF_CLK)
                        DesiredClockLocked = true;    // Locked to UHG clock source.

                    break;

                // For External the S6 lock is not checked at all, so the result depends only on
                // the V6 status bit.
                case Aif255ClockSources.External:

                    // S6 will be locked around 500 MHz because we don't no what the preamplifier setting is.
                    // This will need to change when FM or ADFM is added to support external mixers.
                    DesiredClockLocked = true;

                    break;
            }         

            // Both conditions must hold. Each one that fails reports its own error, so one call
            // can raise two errors.
            clocksSynchronized = DesiredClockPresent && DesiredClockLocked;

            if (!clocksSynchronized)
            {                
                // Something bad happened. Run through a few diagnostic checks.                  
                if (!DesiredClockPresent)
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.VerifyClockSource() - V6 FPGA did not successfully lock to clock source");

                if (!DesiredClockLocked)
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.VerifyClockSource() - S6 FPGA did not successfully lock to clock source");    
            }

            return clocksSynchronized;
        }

        
        /// <summary>
        /// Returns false on the first mismatch. The outputs after that one are left as they were,
        /// but the update strobe (and, on enable, the phase sync) still runs.
        /// </summary>
        public bool EnableAD9510(bool enable)
        {
            bool success = true;
            byte regValue = 0;

            if (enable)
            {
                // Configure AD9510 to use clock select pin 2
                AD9510ClockControl = AD9510_SEL_CLK2_INPUT;
                regValue = AD9510ClockControl;
                if (regValue != AD9510_SEL_CLK2_INPUT)
                {
                    insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.SetupAD9510ClockControl() - Write to AD9510 clock control register failed. Set value is {0}. Read back value is {1}", AD9510_SEL_CLK2_INPUT.ToString(), regValue.ToString()));
                    success = false;
                }
                else    // Success. Now configure the AD9510 clock outputs
                {
                    // For each output the level, divider and sync registers are each written and
                    // then read back, in that order. A mismatch stops the whole loop, not just the
                    // current output.
                    for (int i = 0; i < AD9510_NUM_OUTPUTS_DIVIDERS; i++)
                    {
                        SetAD9510ClockOutputLevel(i, AD9510_OUTPUT_LEVELS_ENABLE[i]);
                        regValue  = GetAD9510ClockOutputLevel(i);
                        if (regValue != AD9510_OUTPUT_LEVELS_ENABLE[i])
                        {
                            insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.SetupAD9510ClockOutputs() - Clock output {0} level register latch write failed. Set value is {1}. Read back value is {2}", i.ToString(), AD9510_OUTPUT_LEVELS_ENABLE[i].ToString(), regValue.ToString()));
                            success = false;
                            break;
                        }

                        SetAD9510DividerCycleControl(i, AD9510_DIVIDER_VALUES[i]);
                        regValue = GetAD9510DividerCycleControl(i);
                        if (regValue != AD9510_DIVIDER_VALUES[i])
                        {
                            insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.SetupAD9510ClockOutputs() - Divider {0} cycle control register latch write failed. Set value is {1}. Read back value is {2}", i.ToString(), AD9510_DIVIDER_VALUES[i].ToString(), regValue.ToString()));
                            success = false;
                            break;
                        }
                        
                        SetAD9510DividerSync(i, AD9510_DIVIDER_SYNC_VALUES[i]);
                        regValue = GetAD9510DividerSync(i);
                        if (regValue != AD9510_DIVIDER_SYNC_VALUES[i])
                        {
                            insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.SetupAD9510ClockOutputs() - Divider {0} sync register latch write failed. Set value is {1}. Read back value is {2}", i.ToString(), AD9510_DIVIDER_SYNC_VALUES[i].ToString(), regValue.ToString()));
                            success = false;
                            break;
                        }
                    }
                    // Strobe the update registers bit.
                    ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);

                    // This step will synchronize the outputs and guarantees all edges of output dividers will align
                    PhaseSyncAD9510Outputs();
                }
            }
            else
            {
                // Really just turn off the clock drivers for all channels
                for (int i = 0; i < AD9510_NUM_OUTPUTS_DIVIDERS; i++)
                {
                    SetAD9510ClockOutputLevel(i, AD9510_OUTPUT_LEVELS_DISABLE[i]);
                    regValue = GetAD9510ClockOutputLevel(i);
                    if (regValue != AD9510_OUTPUT_LEVELS_DISABLE[i])
                    {
                        insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.SetupAD9510ClockOutputs() - Clock output {0} level register latch write failed. Set value is {1}. Read back value is {2}", i.ToString(), AD9510_OUTPUT_LEVELS_DISABLE[i].ToString(), regValue.ToString()));
                        success = false;
                        break;
                    }
                }
                // Strobe the update registers bit.
                ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
            }

            return success;
        }


        /// <summary>
        /// Outputs are held in soft sync for 10 ms and then released. Each state change is followed
        /// by its own update strobe so that the dividers restart together.
        /// </summary>
        public void PhaseSyncAD9510Outputs()
        {
            // Disable the clock outputs from the AD9510 and sync the output dividers
            ml_AD9510SoftSync.Set(1);
            // Strobe the update registers bit.
            ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
            // This wait is the only time the outputs spend in sync. Removing it would set and
            // clear the sync back to back.
            SystemTimer.Tarry(0.010);
            // Release the soft sync so the clock outputs run again
            ml_AD9510SoftSync.Set(0);
            // Strobe the update registers bit.
            ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
        }


        /// <summary>
        /// The sequence takes about 0.2 s: write the divide value, set the load bits, then clear
        /// them. Each step needs the previous one to settle first.
        /// </summary>
        public void Setup2400MHzPrescaler()
        {
            // Write a write prescaler load bit to reset the DIV bit
            PrescalerControl = PRESCALER_DIV_BY_2;
            SystemTimer.Tarry(0.1);

            // Write a one to the load bit to resample the prescaler value
            PrescalerControl |= PRESCALER_LOAD_BITMASK;
            SystemTimer.Tarry(0.1);

            // Clear the load bit
            PrescalerControl &= unchecked((ushort)~PRESCALER_LOAD_BITMASK);    
        }

        /// <summary>
        /// The backup and frequency reference sources share the default ALC voltage. Only External
        /// uses the isolation value.
        /// </summary>
        public void Setup2400MHzALC(Aif255ClockSources clockSource)
        {
            switch (clockSource)
            {
                case Aif255ClockSources.OnboardBackup:
                    // No real need to verify that no error occurred since this latch is write only
                    AD5160 = ALC_REF_VOLTAGE_DEFAULT;
                    break;

                case Aif255ClockSources.FrequencyReference:

                    // No real need to verify that no error occurred since this latch is write only
                    AD5160 = ALC_REF_VOLTAGE_DEFAULT;
                    break;

                case Aif255ClockSources.External:

                    // Write ALC required to achieve maximum isolation of 2400 Ref
                    AD5160 = ALC_REF_VOLTAGE_ISOLATION;   
                    break;
            }
        }

        /// <summary>
        /// The R counter and control words go first, and the N counter follows after a 20 ms wait.
        /// Keep N last.
        /// </summary>
        public void Setup2400MHzSynthesizer()
        {
            AD4360RCounter = AD4360_RCOUNTER_SETTING;
            AD4360Control = AD4360_CTRL_SETTING;
            SystemTimer.Tarry(0.02);
            AD4360NCounter = AD4360_NCOUNTER_SETTING;            
        }


        public void ResetDCMs()
        {
            // This will trigger the PCLK DCM reset state machine
            ml_V6SoftReset.Set(1);
        }

        /// <summary>
        /// DisableClockPath() - Gracefully shut down the clock ditribution path
        /// </summary>

        public void DisableClockPath()
        {
            // We can just disable the AD9510 divider values and everything downstream of it
            // reconfiguring it with a write to the clock control to select clock input SEL2            
            // would be far more fragile.           
            EnableAD9510(false);
            
            // This will disable the S6 FPGA PCLK and reset CWClk buffers. 
            // The V6 FPGA is clocked from A2EH. Leave it alone.
            SelectClockSource(Aif255ClockSources.External);

            // This will disable the preamplifier path
            Setup2400MHzALC(Aif255ClockSources.External);

            // Now disable the primary clock sources on panel.
            EnableClockSource(Aif255ClockSources.OnboardBackup, false);
            EnableClockSource(Aif255ClockSources.FrequencyReference, false);       
        }


        public void EnablePhaseSyncSignal(bool enabled)
        {
            if (enabled)
            {                
                // Enabling is two separate read-modify-writes: the fan-out bit is set first, then
                // the reference bit is cleared.
                ClockPhaseAlignmentControl |= PHASE_REF_FANOUT_EN_BITMASK;       // Enable CW phase sync signal                
                ClockPhaseAlignmentControl &= unchecked((byte)~PHASE_REF_EN_BITMASK);           // Connect panel FREQ REF to clock fanout                
            }
            else
            {
                // Disabling sets only the reference bit. The fan-out bit set by the enable path
                // stays set.
                ClockPhaseAlignmentControl |= PHASE_REF_EN_BITMASK;             // Connect panel PHASE ALIGN to clock fanout
            }
        }

        /// <summary>
        /// Should always have the CW generator clock enabled during phase alignment procedures for
        /// any sweep mode.
        /// </summary>
        /// <param name="enabled"></param>
        public void EnableCwGeneratorClock(bool enabled)
        {
            byte regValue;
            
            if (enabled)
            {
                AD9510LvPeclOutput2 = CW_SYNTH_CLK_EN;
                regValue = AD9510LvPeclOutput2;
                // A mismatch is reported, but the strobe still runs, so whatever value the
                // register holds is applied.
                if (regValue != CW_SYNTH_CLK_EN)
                    insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.EnableCwGeneatorClock() - Write to AD9510 LVPECL output register 2 failed. Set value is {0}. Read back value is {1}", CW_SYNTH_CLK_EN.ToString(), regValue.ToString()));

                // Strobe the update registers bit.
                ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
            }
            else
            {
                AD9510LvPeclOutput2 = CW_SYNTH_CLK_DISABLE;
                regValue = AD9510LvPeclOutput2;
                if (regValue != CW_SYNTH_CLK_DISABLE)
                    insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.EnableCwGeneatorClock() - Write to AD9510 LVPECL output register 2 failed. Set value is {0}. Read back value is {1}", CW_SYNTH_CLK_DISABLE.ToString(), regValue.ToString()));

                // Strobe the update registers bit.
                ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
            }
        }


        /// <summary>
        /// Should only enable the step cal synthesizer clock during cal and precal. It should 
        /// be disabled at all other times because it can interfere with round robin ADC and DC cal timing.
        /// </summary>
        /// <param name="enabled"></param>
        public void EnableStepGeneratorClock(bool enabled)
        {
            byte regValue;

            if (enabled)
            {
                AD9510LvPeclOutput1 = STEP_SYNTH_CLK_EN;
                regValue = AD9510LvPeclOutput1;
                // A mismatch is reported, and the strobe and the AD9518 setup still run.
                if (regValue != STEP_SYNTH_CLK_EN)
                    insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.EnableStepGeneratorClock() - Write to AD9510 LVPECL output register 1 failed. Set value is {0}. Read back value is {1}", STEP_SYNTH_CLK_EN.ToString(), regValue.ToString()));

                // Strobe the update registers bit.
                ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);

                // Workaround. Seems like FPGA team finds out of these days that 
                // cw _rst line is tied to some reset flop for OSNR input path.
                // This can cause a shortening of the reset pulse whenever the step clock
                // drives at a duty cycle of 50% and is out of phase with the reset pulse. 
                // This workaround is to toggle the PDWN bit whenever writing to the AD9518
                SerialICResetPowerDownControl &= unchecked((byte)~STEP_SYNTH_EN_BITMASK);                      // Enable step synth PDWN bit in serial interface register
                SetupStepGeneratorClock();
                // The flag is set even if the read-back or the AD9518 setup reported an error. It
                // records the request, not verified hardware state.
                m_StepGeneratorClockEnabled = true;
            }
            else
            {
                // On disable the power-down bit is set first, and the AD9510 output is turned off
                // after it. This is the reverse of the enable order.
                SerialICResetPowerDownControl |= STEP_SYNTH_EN_BITMASK;                      // Disable step synth PDWN bit in serial interface register
                AD9510LvPeclOutput1 = STEP_SYNTH_CLK_DISABLE;
                regValue = AD9510LvPeclOutput1;
                if (regValue != STEP_SYNTH_CLK_DISABLE)
                    insertError(ReportEnumType.SRQ_FATAL, string.Format("Aif255ClockDistribution.EnableStepGeneratorClock() - Write to AD9510 LVPECL output register 1 failed. Set value is {0}. Read back value is {1}", STEP_SYNTH_CLK_DISABLE.ToString(), regValue.ToString()));

                // Strobe the update registers bit.
                ml_AD9510UpdateRegisters.Set(AD9510_STROBE_UPDATE_REG);
                // The flag is cleared even when the read-back mismatches. It is the only place
                // that records the step clock state, because EnableCwGeneratorClock keeps no such
                // flag.
                m_StepGeneratorClockEnabled = false;

            }
        }


        public void SetupStepGeneratorClock()
        {
            // These AD9518 writes are plain Set calls with no retry and no read-back. A failed
            // write shows up only through the PLL status poll or the S6 status check at the end.
            ml_AD9518ControlConfiguration.Set(0x99);
            ml_AD9518PfdCpControl.Set(0x7C);
            ml_AD9518RCounterLSB.Set(0x0A);
            ml_AD9518RCounterMSB.Set(0x00);
            ml_AD9518ACounter.Set(0x06);
            ml_AD9518BCounterLSB.Set(0x12);
            ml_AD9518BCounterMSB.Set(0x00);
            ml_AD9518PllControl1.Set(0x04);
            ml_AD9518PllControl2.Set(0xAC);
            ml_AD9518PllControl4.Set(0x00);
            ml_AD9518PllControl5.Set(0x00);
            ml_AD9518PllControl6.Set(0xA5);
            ml_AD9518PllControl7.Set(0x01);
            ml_AD9518PllControl8.Set(0x00);
            // PllControl3 is written here, strobed, and written again further down with only bit 0
            // different. Each value takes effect through its own update strobe, so keep both
            // writes, both strobes and their order.
            ml_AD9518PllControl3.Set(0x04);       
            ml_AD9518UpdateRegisters.Set(0x01); 
            ml_AD9518VcoDivider.Set(0x01);
            ml_AD9518InputClks.Set(0x02);
            ml_AD9518PllControl3.Set(0x05);
            ml_AD9518UpdateRegisters.Set(0x01);

            // The VCO calibration poll has no delay between reads, so how long it waits depends
            // only on how long each latch read takes. It makes at most 501 reads (tries 0 through
            // 500) before it gives up.
            int tries = 0;
            while(true)
            {
                byte regValue = 0;
                // The return value of Get is ignored, and regValue is reset to 0 on every pass. A
                // failed read therefore counts as "calibration not done" and uses up one try.
                ml_AD9518PllStatus.Get(ref regValue);
                if ((regValue & AD9518_VCO_CAL_DONE) == AD9518_VCO_CAL_DONE)
                    break;
                // On timeout the error is reported and the loop exits, but the outputs and
                // dividers below are still programmed. Callers get no failure value from this
                // method.
                if (tries >= AD9518_VCO_CAL_MAX_TRIES)
                {
                    insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.SetupStepGeneratorClock() - AD9518 VCO calibration failed to complete within allotted time limit");
                    break;
                }
                tries += 1;
            }        
            
            ml_AD9518LvPeclOutput0.Set(0x3);         
            ml_AD9518LvPeclOutput1.Set(0x3);
            ml_AD9518LvPeclOutput2.Set(0x08);
            ml_AD9518LvPeclOutput3.Set(0x3);
            ml_AD9518LvPeclOutput4.Set(0x3);
            ml_AD9518LvPeclOutput5.Set(0x08);   
            ml_AD9518Divider0Control2.Set(0x3);     
            ml_AD9518Divider1Cycles.Set(0x11);
            ml_AD9518Divider1Control1.Set(0x40);
            ml_AD9518Divider1Control2.Set(0x03);
            ml_AD9518Divider2Cycles.Set(0x11);
            ml_AD9518Divider2Control1.Set(0x40);
            ml_AD9518Divider2Control2.Set(0x03);                                     
            ml_AD9518UpdateRegisters.Set(0x01);  

            // We need to reset the DCMs again because enabling the synthesis clock guarantees S6 is  locked to this clock from now on.
            ml_ParallelToSerialPclkDcmReset.Set(0);               // These latches have read back bits 

            // Now ensure no error occurred when we reconfigured the synthesis clock. 
            if ((m_Aif255Diagnostics.ReadS6Status().RealTimeStatus & STEP_SYNTH_STATUS_OK) != STEP_SYNTH_STATUS_OK)
                insertError(ReportEnumType.SRQ_FATAL, "Aif255ClockDistribution.SetupStepGeneratorClock() - AD9518 setup failed");
        }


        public ClockStatus ReadClockStatus()
        {
            // The divider sync values are not recorded; only the levels, divider cycle values and
            // clock control are.
            ClockStatus clockStatus = new ClockStatus();

            // Store the divider values to restore. Divider 0 is never tampered with
            clockStatus.AD9510ClockOutputLevels = new byte[AD9510_NUM_OUTPUTS_DIVIDERS];
            clockStatus.AD9510ClockDividerValues = new byte[AD9510_NUM_OUTPUTS_DIVIDERS];
            for (int i = 0; i < AD9510_NUM_OUTPUTS_DIVIDERS; i++)
            {
                // Each read goes through the retrying helper, so a bad link can take up to about
                // 2.5 s per register, with eight outputs and two registers each.
                clockStatus.AD9510ClockOutputLevels[i] = GetAD9510ClockOutputLevel(i);
                clockStatus.AD9510ClockDividerValues[i] = GetAD9510DividerCycleControl(i);
            }
            clockStatus.AD9510ClockControl = AD9510ClockControl;

            // V6Locked uses the same bit test as VerifyClockSource, but no error is reported here.
            if ((m_Aif255Diagnostics.V6ClockStatus & V6_LOCKED_TO_CLK_SRC) == V6_LOCKED_TO_CLK_SRC)
                clockStatus.V6Locked = true;
            else
                clockStatus.V6Locked = false;            

            // S6Locked is true if either lock bit is set, whichever source was chosen.
            // S6RealTimeStatus is read twice, so the two tests may see different values.
            if (((m_Aif255Diagnostics.S6RealTimeStatus & S6_LOCKED_TO_FREQREF_CLK) == S6_LOCKED_TO_FREQREF_CLK) || ((m_Aif255Diagnostics.S6RealTimeStatus & S6_LOCKED_TO_ONBOARD_CLK) == S6_LOCKED_TO_ONBOARD_CLK))
                clockStatus.S6Locked = true;
            else
                clockStatus.S6Locked = false;
            
                
            return clockStatus;
        }
        

    }
}
