/*
 * Wraps the PSoC run-state, error-status and firmware-revision latches. Each property access
 * retries its latch up to ten times, inserting an error and waiting 0.25 s after every failed
 * attempt. SetPSoCARunState writes the target state, then polls the current state and the error
 * status every 200 ms. Polling stops when the target is reached, an error code appears, or 60 s
 * pass. Init checks that every latch exists and was bound by Bind.
 */
using Agilent.PhysicsServices;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>PSOC control.</summary>
    public class Aif255PSoCControl : LogicalMeasHW
    {
        #region Members
        /// <summary>Target PSOC run state</summary>
        public Latch ml_PSoCATargetRunState;

        /// <summary>Current PSOC run state</summary>
        public Latch ml_PSoCACurrentRunState;

        /// <summary>Current PSOC run state error code</summary>
        public Latch ml_PSoCARunStateErrorStatus;

        /// <summary>Current PSOC A code revision</summary>
        public Latch ml_PSoCACodeRevision;

        /// <summary>Current PSOC D code revision</summary>
        public Latch ml_PSoCDCodeRevision;

        /// <summary>Current PSOC MA code revision</summary>
        public Latch ml_PSoCMACodeRevision;

        /// <summary>Current PSOC MD code revision</summary>
        public Latch ml_PSoCMDCodeRevision;

        // Variables
        private bool m_ValidHardware = false;
        #endregion Members

        #region Constructors
        /// <summary>Default constructor.</summary>
        public Aif255PSoCControl()
        {

        }
        #endregion Constructors

        #region Properties
        /// <summary>Gets and sets the target psoc run state</summary>
        public PSoCRunStates TargetPSoCRunState
        {
            // If all ten reads fail, the getter still returns whatever temp holds, after about 2.5
            // s of waits and ten error reports.
            get
            {
                // temp starts at 0. It is cast and returned whether or not a read succeeded.
                byte temp = 0;
                for (int ii = 0; ii < 10; ++ii)
                {
                    if (ml_PSoCATargetRunState.Get(ref temp))
                        break;
                    insertError(ReportEnumType.ER_MISMATCH, "Aif255PSocControl.TargetPSoCRunState() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }

                return (PSoCRunStates)temp;
            }

            // After ten failed writes the setter returns without signalling its caller.
            // SetPSoCARunState then simply polls until its error or timeout check ends the wait.
            set
            {
                byte temp = (byte)value;

                for (int ii = 0; ii < 10; ++ii)
                {
                    if (ml_PSoCATargetRunState.Set(temp))
                        break;
                    insertError(ReportEnumType.ER_MISMATCH, "Aif255PSocControl.TargetPSoCRunState() - Latch write failed");
                    SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>Current PSOC run state.</summary>
        public PSoCRunStates CurrentPSoCRunState
        {
            get
            {
                byte temp = 0;

                for (int ii = 0; ii < 10; ++ii)
                {
                    if (ml_PSoCACurrentRunState.Get(ref temp))
                        break;
                    insertError(ReportEnumType.ER_MISMATCH, "Aif255PSocControl.CurrentPSoCRunState() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                // A C# enum cast does not validate, so a byte outside the defined PSoCRunStates
                // values is passed through unchanged.
                return (PSoCRunStates)temp;
            }
        }

        /// <summary>Current PSOC run state.</summary>
        public PSoCRunStateErrorCodes PSoCRunStateErrorStatus
        {
            get
            {
                byte temp = 0;

                for (int ii = 0; ii < 10; ++ii)
                {
                    if (ml_PSoCARunStateErrorStatus.Get(ref temp))
                        break;
                    insertError(ReportEnumType.ER_MISMATCH, "Aif255PSocControl.PSoCRunStateErrorStatus() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }
                // SetPSoCARunState treats any value other than Error_Okay as a failed transition.
                return (PSoCRunStateErrorCodes)temp;
            }
        }

        /// <summary>Current PSOC A code revision</summary>
        public ushort PSoCACodeRevision
        {
            get
            {
                // The revision reads use the same retry pattern with a 16-bit value, which stays
                // at its starting 0 unless a read fills it.
                ushort code = 0;
                for (int ii = 0; ii < 10; ++ii)
                {
                    if (ml_PSoCACodeRevision.Get(ref code))
                        break;
                    insertError(ReportEnumType.ER_MISMATCH, "Aif255PSocControl.PSoCACodeRevision() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }

                return code;
            }
        }

        /// <summary>Current PSOC D code revision</summary>
        public ushort PSoCDCodeRevision
        {
            get
            {
                ushort code = 0;

                for (int ii = 0; ii < 10; ++ii)
                {
                    if (ml_PSoCDCodeRevision.Get(ref code))
                        break;
                    insertError(ReportEnumType.ER_MISMATCH, "Aif255PSocControl.PSoCDCodeRevision() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }

                return code;
            }
        }

        /// <summary>Current PSOC MA code revision</summary>
        public ushort PSoCMACodeRevision
        {
            get
            {
                ushort code = 0;

                for (int ii = 0; ii < 10; ++ii)
                {
                    if (ml_PSoCMACodeRevision.Get(ref code))
                        break;
                    insertError(ReportEnumType.ER_MISMATCH, "Aif255PSocControl.PSoCMACodeRevision() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }

                return code;
            }
        }

        /// <summary>Current PSOC MD code revision</summary>
        public ushort PSoCMDCodeRevision
        {
            get
            {
                ushort code = 0;

                for (int ii = 0; ii < 10; ++ii)
                {
                    if (ml_PSoCMDCodeRevision.Get(ref code))
                        break;
                    insertError(ReportEnumType.ER_MISMATCH, "Aif255PSocControl.PSoCMDCodeRevision() - Latch read failed");
                    SystemTimer.Tarry(0.25);
                }

                return code;
            }
        }
        #endregion Properties

        #region Functions
        /// <summary>Bind to hardware.</summary>
        /// <param name="hardwareManager">The hardware manager.</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            // These calls only bind the latches. Whether each bind worked is checked later in
            // Init.
            ml_PSoCATargetRunState.Bind(hardwareManager);
            ml_PSoCACurrentRunState.Bind(hardwareManager);
            ml_PSoCARunStateErrorStatus.Bind(hardwareManager);
            ml_PSoCACodeRevision.Bind(hardwareManager);
            ml_PSoCDCodeRevision.Bind(hardwareManager);
            ml_PSoCMACodeRevision.Bind(hardwareManager);
            ml_PSoCMDCodeRevision.Bind(hardwareManager);
        }

        /// <summary>Initialize the AIF255</summary>
        public override void Init()
        {
            // All seven latches must be non-null and bound. A single missing latch leaves
            // m_ValidHardware false.
            if ((ml_PSoCATargetRunState != null) && ml_PSoCATargetRunState.Bound &&
                (ml_PSoCACurrentRunState != null) && ml_PSoCACurrentRunState.Bound &&
                (ml_PSoCARunStateErrorStatus != null) && ml_PSoCARunStateErrorStatus.Bound &&
                (ml_PSoCACodeRevision != null) && ml_PSoCACodeRevision.Bound &&
                (ml_PSoCDCodeRevision != null) && ml_PSoCDCodeRevision.Bound &&
                (ml_PSoCMACodeRevision != null) && ml_PSoCMACodeRevision.Bound &&
                (ml_PSoCMDCodeRevision != null) && ml_PSoCMDCodeRevision.Bound)
            {
                m_ValidHardware = true;
            }
            // This check has no SimulatedHardware test, so the error is reported in simulation as
            // well.
            if (!m_ValidHardware)
            {
                insertError(ReportEnumType.ER_MISMATCH, "Aif255PSoCControl.Init() - Initialization failed. Required hardware does not exist");
            }
        }

        /// <summary>Set the psoc run state</summary>
        /// <param name="targetRunState">The target run state to configure psoc</param>
        /// <returns>true if successful, otherwise false</returns>
        public bool SetPSoCARunState(PSoCRunStates targetRunState)
        {
            // Defaults to true, so simulated hardware, or a target already reached, returns
            // success without writing the latch.
            bool retVal = true;

            if (!SimulatedHardware)
            {
                PSoCRunStates currentRunState = CurrentPSoCRunState;

                // The target latch is written only when a transition is actually needed.
                if (currentRunState != targetRunState)
                {
                    TargetPSoCRunState = targetRunState;                        // Transition into new Run State

                    // The 60 s limit covers the whole transition and is checked once per 200 ms
                    // poll.
                    DelayTimer dlyTmr = new DelayTimer(60.0);
                    // The loop's first test uses the state read before the write. For example, if
                    // the target shows up on the third poll, the call returns true after about 0.6
                    // s.
                    while (currentRunState != targetRunState)
                    {
                        // Allow 200ms for run state transition between PSoC run states
                        SystemTimer.Tarry(0.2);

                        // check for any error during run-state
                        PSoCRunStateErrorCodes error = PSoCRunStateErrorStatus;
                        // The error status is checked before the timeout, so an error code is
                        // reported in preference to a timeout on the same poll. The message shows
                        // the state from the previous poll.
                        if (error != PSoCRunStateErrorCodes.Error_Okay)
                        {
                            insertError(ReportEnumType.ER_MISMATCH, string.Format("Aif255PSocControl.SetPSoCARunState() - {0} - {1} error occurred in PSoC run state ({2}) while transitioning to PSoC run state ({3})",
                                (int)error, error.ToString("G"), currentRunState, targetRunState));
                            retVal = false;
                            break;
                        }
                        else if (dlyTmr.DelayDone())
                        {
                            insertError(ReportEnumType.ER_MISMATCH, string.Format("Aif255PSocControl.SetPSoCARunState() - Timeout occurred transitioning to PSoC run state ({0})", targetRunState));
                            retVal = false;
                            break;
                        }

                        // Re-reading here lets the loop condition see the state after the latest
                        // wait.
                        currentRunState = CurrentPSoCRunState;
                    }
                }
            }

            // Returns false only on an error code or a timeout. Latch read failures during polling
            // are reported but do not by themselves change the result.
            return retVal;
        }
        #endregion Functions
    }
}
