/*
 * Brings the AIF255 acquisition hardware into a chosen power state. Bind looks up the
 * collaborating hardware objects by name and sets m_ValidHardware only when every one was found,
 * the run-state latch is bound and the hardware is not simulated. Every later entry point checks
 * that flag before touching hardware. PreInit drops to the medium state, while Init chooses high
 * power when the frequency reference reports valid tuning coefficients and medium otherwise. High
 * power steps the PSoC run-state machine to FPGA_Networked, initializes the clock path, safes the
 * ADC, steps to ADC_Power_On, then powers the Manzanita path and the signal route.
 */
using Agilent.PhysicsServices;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>Aif255 initialization control.</summary>
    public class Aif255Initialization : LogicalMeasHW
    {
        #region Members

        /// <summary>Run State Configuration</summary>
        public Latch ml_ConfigureRunStateChecks;

        // Variables
        private Aif255SignalRoute m_Aif255SignalRoute;
        private Aif255ClockDistribution m_Aif255ClockDistribution;
        private Aif255PSoCControl m_Aif255PSoCControl;
        private Aif255DataReceiver m_Aif255DataReceiver;
        private ManzanitaAdc m_ManzanitaAdc;
        private ManzanitaClockCompensator m_ManzanitaClockCompensator;
        private ManzanitaBackgroundCalibrationCompensator m_manzanitaBackgroundCalibrationCompensator;
        private ManzanitaCoefficientsCompensator m_ManzanitaCoefficientsCompensator;
        private ManzanitaBackupStateCompensator m_ManzanitaBackupStateCompensator;
        private GenovaFrequencyReferencePerf m_FrequencyReference;
        private SecondLOPerf m_SecondLO;
        /// <summary>
        /// Written only by Bind. When false, the public entry points skip all hardware access and
        /// may report a mismatch instead.
        /// </summary>
        private bool m_ValidHardware = false;
        /// <summary>
        /// Cleared at the start of each Initialize call. It is set true only after a complete
        /// high-power bring-up, so the medium and low states leave it false even when they succeed.
        /// </summary>
        bool m_Initialized = false;
        #endregion Members

        #region Constructors
        /// <summary>Default constructor.</summary>
        public Aif255Initialization()
        {
        }
        #endregion Constructors

        #region Properties
        /// <summary>Indicates whether or not initialization succeeded</summary>
        public bool Initialized
        {
            // Reads false after a medium or low power transition, and after any failed step of the
            // high-power sequence.
            get { return m_Initialized; }
        }
        #endregion Properties

        #region Functions
        /// <summary>Bind to hardware.</summary>
        /// <param name="hwMgr">The hardware manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The latch is bound first because the validity check below tests its Bound flag.
            ml_ConfigureRunStateChecks.Bind(hwMgr);
            // Each lookup uses 'as', so an entry that is missing or of another type yields null
            // rather than throwing. The combined null check below catches this. The name key here
            // differs from the field name.
            m_Aif255SignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as Aif255SignalRoute;
            m_Aif255ClockDistribution = hwMgr.GetHardware("Aif255ClockDistribution") as Aif255ClockDistribution;
            m_Aif255PSoCControl = hwMgr.GetHardware("Aif255PSoCControl") as Aif255PSoCControl;
            m_Aif255DataReceiver = hwMgr.GetHardware("Aif255DataReceiver") as Aif255DataReceiver;
            m_ManzanitaAdc = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
            m_ManzanitaClockCompensator = hwMgr.GetHardware("ManzanitaClockCompensator") as ManzanitaClockCompensator;
            m_ManzanitaCoefficientsCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
            m_manzanitaBackgroundCalibrationCompensator = hwMgr.GetHardware("ManzanitaBackgroundCalibrationCompensator") as ManzanitaBackgroundCalibrationCompensator;
            m_ManzanitaBackupStateCompensator = hwMgr.GetHardware("ManzanitaBackupStateCompensator") as ManzanitaBackupStateCompensator;
            m_FrequencyReference = hwMgr.GetHardware("FrequencyReference") as GenovaFrequencyReferencePerf;
            m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLOPerf;

            // In simulation this stays false, so every later transition is skipped. The
            // parameterless entry points then also stay silent about the missing hardware.
            if ((!SimulatedHardware) && (m_Aif255SignalRoute != null) &&
                (m_Aif255ClockDistribution != null) && (m_Aif255PSoCControl != null) &&
                (m_Aif255DataReceiver != null) && (m_ManzanitaAdc != null) &&
                (m_ManzanitaClockCompensator != null) && (m_ManzanitaCoefficientsCompensator != null) &&
                (m_manzanitaBackgroundCalibrationCompensator != null) && (m_ManzanitaBackupStateCompensator != null) &&
                (m_FrequencyReference != null) && (m_SecondLO != null) && (ml_ConfigureRunStateChecks != null) && ml_ConfigureRunStateChecks.Bound)
            {
                m_ValidHardware = true;
            }
        }

        /// <summary>Manzanita/FPGA clock and RFIC initialization.</summary>
        public override void Init()
        {
            // Init adds nothing of its own and takes the same coefficient-based choice as a direct
            // call to Initialize.
            Initialize();
        }

        /// <summary>PreInit - Set low power state as quickly as possible.</summary>
        public override void PreInit()
        {
            // Invalid hardware is reported as a mismatch only on real hardware.
            if (m_ValidHardware == false)
            {
                if (!SimulatedHardware)
                {
                    insertError(ReportEnumType.ER_MISMATCH, "Aif255Initialization::PreInit() - Initialization failed. Required hardware does not exist");
                }
            }
            else
            {
                // The medium state networks the FPGA and turns the clock path off without powering
                // the ADCs.
                GoToMediumPowerState();
            }
        }

        /// <summary>Initialize Manzanita/FPGA as quickly as possible.</summary>
        public void Initialize()
        {
            try
            {
                // Cleared first so that a failed run, or a run that ends in a lower power state,
                // never leaves a true value from an earlier call.
                m_Initialized = false;

                if (m_ValidHardware == false)
                {
                    if (!SimulatedHardware)
                    {
                        insertError(ReportEnumType.ER_MISMATCH, "Aif255Initialization::Initialize() - Initialization failed. Required hardware does not exist");
                    }
                }
                else
                {
                    // Look for intercept values in table.  This determines the power-up state
                    if (m_FrequencyReference.TuningCurveCoefficientsValid)
                    {
                        // For example, valid tuning coefficients select high power with the
                        // frequency reference as the clock source. Otherwise the code falls back
                        // to medium power, where no clock source is needed.
                        GoToHighPowerState(Aif255ClockSources.FrequencyReference);
                    }
                    else
                    {
                        GoToMediumPowerState();
                    }
                }
            }
            finally { }
        }

        /// <summary>
        /// Selects the power state explicitly. Unlike the parameterless overload, it reports the
        /// mismatch even for simulated hardware. clockSource is used only for HighPower, and an
        /// unlisted powerState value does nothing and leaves Initialized false.
        /// </summary>
        public void Initialize(Aif255PowerStates powerState, Aif255ClockSources clockSource)
        {
            try
            {
                m_Initialized = false;

                if (m_ValidHardware == false)
                {
                    insertError(ReportEnumType.ER_MISMATCH, "Aif255Initialization::Initialize() - Initialization failed. Required hardware does not exist");
                }
                else
                {
                    switch (powerState)
                    {
                        case Aif255PowerStates.LowPower:
                            GoToLowPowerState();
                            break;
                        case Aif255PowerStates.MediumPower:
                            GoToMediumPowerState();
                            break;
                        case Aif255PowerStates.HighPower:
                            GoToHighPowerState(clockSource);
                            break;
                        default:
                            break;
                    }
                }
            }
            finally { }
        }

        /// <summary>
        /// Each step runs only if the previous one succeeded. The first failure inserts an error
        /// and stops the sequence, leaving m_Initialized false.
        /// </summary>
        private void GoToHighPowerState(Aif255ClockSources clockSource)
        {

            if (!m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.FPGA_Networked))
            {
                insertError(ReportEnumType.ER_MISMATCH, "Aif255Initialization::GoToHighPowerState() - PSoC run state machine failed to reach 'FPGA_Networked' run state");
            }
            else
            {
                // Clock path initialization
                m_Aif255ClockDistribution.DisableClockPath();                           // Turn off clock so VTTs are not changed by low-level code
                m_Aif255ClockDistribution.Initialize(clockSource);                      // Select clock source (Internal/Frequency Reference)
                // Initialize does not return a status, so success is read back from the
                // component's own Initialized flag.
                if (!m_Aif255ClockDistribution.Initialized)
                {
                    insertError(ReportEnumType.ER_MISMATCH, "Aif255Initialization::GoToHighPowerState() - Clock path failed to initialize");
                }
                else
                {
                    // This runs only after the clock path is confirmed, and before the
                    // ADC_Power_On transition below.
                    m_ManzanitaAdc.SafeState();                                     // Must be executed before PSoCMA's PSM (powers down Manzanita)

                    // Perform low-level FPGA initialization
                    //  o Bring FPGA to a high-power operational state (if currently in a low-power state) 
                    //  o Power-down Manzanita devices
                    //  o Power-down internal circuitry within transceiver
                    //  o Transition Manzanita devices to an unknown state
                    //  o Deliver sample clock to Manzanita devices                
                    if (!m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.ADC_Power_On))
                    {
                        insertError(ReportEnumType.ER_MISMATCH, "Aif255Initialization::GoToHighPowerState() - PSoC run state machine failed to reach 'ADC_Power_On' run state");
                    }
                    else
                    {
                        // PowerUpManzanita reports its own errors. The signal route is
                        // initialized, and Initialized set, only when it returns true.
                        if (PowerUpManzanita())
                        {
                            m_Aif255SignalRoute.Initialize();
                            m_Initialized = true;
                        }
                    }
                }
            }
        }

        /// <summary>Turn on the Manzanita signal path.</summary>
        public bool PowerUpManzanita()
        {
            // Manzanita initialization
            m_ManzanitaAdc.Initialize(false);                                       // Perform Manzanita 'Initialize' API function
            // The error text names GoToHighPowerState, although this public method can be called
            // on its own. On failure it returns early, so alignment and the data receiver are not
            // touched.
            if (!m_ManzanitaAdc.Initialized)
            {
                insertError(ReportEnumType.ER_MISMATCH, "Aif255Initialization::GoToHighPowerState() - Manzanita ADC failed to initialize");
                return false;
            }
            // With alignments not bypassed, clock, background calibration and coefficient
            // synchronization run in that order. When bypassed, all three are skipped and only the
            // backup-state compensator's CompensationState is set.
            if (!m_ManzanitaAdc.BypassAdcAlignments)
            {
                m_ManzanitaClockCompensator.Synchronize();                  // Turn on SampleClock 711 for each Manzanita and perform clock alignment
                m_manzanitaBackgroundCalibrationCompensator.Synchronize(false);
                m_ManzanitaCoefficientsCompensator.Synchronize();
            }
            else
            {
                m_ManzanitaBackupStateCompensator.CompensationState = true;
            }

            // Data receiver initialization
            m_Aif255DataReceiver.Initialize();                                      // Perform DataReceiver 'Initialize' API function
            // The method returns true only when both the ADC and the data receiver report
            // themselves initialized.
            if (!m_Aif255DataReceiver.Initialized)
            {
                insertError(ReportEnumType.ER_MISMATCH, "Aif255Initialization::GoToHighPowerState() - Data receiver failed to initialize");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The medium state reaches FPGA_Networked and disables the clock. The Manzanita devices
        /// are not powered here.
        /// </summary>
        private void GoToMediumPowerState()
        {
            // Low-level FPGA Initialization
            //  o Configure FPGA for a Medium power-up state 
            if (!m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.FPGA_Networked))
            {
                insertError(ReportEnumType.ER_MISMATCH, "Aif255Initialization::GoToMediumPowerState() - PSoC run state machine failed to reach 'FPGA_Networked' run state");
            }
            else
            {
                // The clock path is turned off only after the run state was reached. On failure it
                // is left as it was.
                m_Aif255ClockDistribution.DisableClockPath();     // Turn off AIF clock
            }
        }

        /// <summary>
        /// The low state targets All_PSoCs_Networked instead of FPGA_Networked. Otherwise it
        /// matches the medium state.
        /// </summary>
        private void GoToLowPowerState()
        {
            // Low-level FPGA Initialization
            //  o Configure FPGA for a Low power state 
            if (!m_Aif255PSoCControl.SetPSoCARunState(PSoCRunStates.All_PSoCs_Networked))
            {
                insertError(ReportEnumType.ER_MISMATCH, "Aif255Initialization::GoToLowPowerState() - PSoC run state machine failed to reach 'All_PSoCs_Networked' run state");
            }
            else
            {
                m_Aif255ClockDistribution.DisableClockPath();     // Turn off AIF clock
            }
        }

        #endregion Functions
    }
}
