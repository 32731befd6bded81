using System;
using System.Threading;
using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Abstract base class for Feldspar trigger.
    /// </summary>
    public abstract class FeldsparTriggerBase : LogicalMeasHW
    {
        /// <summary>
        /// The name of the receiver trigger hardware to look up in the hardware manager
        /// </summary>
        [ConfigAssignable]
        public string ReceiverTriggerName;

        /// <summary>
        /// Pointer to the toronado trigger hardware.
        /// </summary>
        protected ToronadoTrigger             m_ToronadoTrigger;
        /// <summary>
        /// The receiver trigger
        /// </summary>
        protected FeldsparReceiverTrigger     m_RxTrig;
        /// <summary>
        /// Chirp sweep configuration controls the output of the triggering system going to the rest of the SACQ
        /// </summary>
        protected ChirpSweepConfig            m_chirpConfig;

        /// <summary>
        /// true if this trigger hardware is valid.
        /// </summary>
        protected bool m_ValidHardware;

        /// <summary>
        /// Sets up the trigger.
        /// </summary>
        /// <param name="trigConfig">Sacq trigger configuration data.</param>
        /// <param name="rxChan">Index of the receiver channel to apply to the trigger configuration</param>
        /// <param name="abortHandle">Abort handler object.</param>
        /// <returns>True if its successfull.</returns>
        public abstract bool SetupTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle);

        /// <summary>
        /// Constructor for Feldspar trigger base.
        /// </summary>
        public FeldsparTriggerBase()
        {
            m_ValidHardware = false;
        }


        #region " Properties"

        /// <summary>
        /// Checks if the hardware is valid.
        /// </summary>
        public virtual bool ValidHardware
        {
            get
            {
                // Ensure valid hardware.
                if (m_ToronadoTrigger != null)
                {
                    // Once false, the flag stays false: a single read that sees the toronado
                    // hardware invalid latches it off until Bind runs again.
                    m_ValidHardware = m_ValidHardware && m_ToronadoTrigger.ValidHardware;

                }

                return m_ValidHardware;
            }
        }

        #endregion


        #region " Setup trigger methods "

        /// <summary>
        /// Binds this logical device to a physical device.
        /// </summary>
        /// <param name="hwMgr">Hardware manager object.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Check our toronado trigger.
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
            m_chirpConfig = hwMgr.GetHardware("ChirpSweepConfig") as ChirpSweepConfig;
            // ReBind sets m_RxTrig, so it must run before the check below or ValidHardware would
            // never become true.
            ReBind(hwMgr);
            // Valid Hardware
            if (m_RxTrig != null && m_ToronadoTrigger != null)
            {
                // Set only when both parts are bound; nothing here resets it to false if a later
                // Bind finds them missing.
                m_ValidHardware = true;
            }
        }

        /// <summary>
        /// rebind
        /// </summary>
        /// <param name="hardwareManager"></param>
        /// <returns></returns>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            // Check our receiver trigger.

            m_RxTrig = hardwareManager.GetHardware(ReceiverTriggerName) as FeldsparReceiverTrigger;


            // Always reports false; callers cannot use the result to tell whether the receiver
            // trigger was found.
            return false;
        }

        /// <summary>
        /// Init
        /// </summary>
        public override void Init()
        {

        }

        /// <summary>
        /// Arms the toronado and receiver trigger.
        /// </summary>
        /// <param name="trigConfig">Sacq trigger configuration data.</param>
        /// <param name="rxChan">Index of the receiver channel to apply to the trigger configuration</param>
        /// <param name="abortHandle">Abort handler object.</param>
        /// <returns>True if its successfull.</returns>
        public virtual bool ArmTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle)
        {
            // The receiver is armed first because it sets the sweep channel selection and
            // measurement bandwidth that the toronado arming relies on.
            bool retVal = false;
            // Arm Receiver Trigger first because it sets all swp chan selection and measurement bandwidth
            retVal = ArmRxTrigger(trigConfig, rxChan, abortHandle);
            // Arm Toronado Trigger, if it needs it, once Receiver Trigger is waiting
            ArmToronadoTrigger(trigConfig, abortHandle, ref retVal);
            return retVal;
        }

        /// <summary>
        /// Arms the Receiver trigger.
        /// </summary>
        /// <param name="trigConfig">Sacq trigger configuration data.</param>
        /// <param name="rxChan">Index of the receiver channel to apply to the trigger configuration</param>
        /// <param name="abortHandle">Abort handler object.</param>
        /// <returns>True if its successfull.</returns>
        public bool ArmRxTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle)
        {
            bool retVal = true;
            // With no receiver trigger bound, arming counts as success, so a missing receiver is
            // not reported here.
            if (m_RxTrig != null)
            {
                // Verify receiver trigger
                if (m_RxTrig.VerifyTriggerArm(trigConfig, abortHandle, rxChan) != SacqReturnCODE.sacqReturnOK)
                {
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Arms the Toronado trigger.
        /// </summary>
        /// <param name="trigConfig">Sacq trigger configuration data.</param>
        /// <param name="abortHandle">Abort handler object.</param>
        /// <param name="retVal">A bool indicating success.</param>
        public void ArmToronadoTrigger(SacqTriggerConfig trigConfig, AbortHandler abortHandle, ref bool retVal)
        {
            // Runs only when the receiver armed and the route is the synchronised toronado path;
            // the toronado result then replaces retVal.
            if (retVal == true && m_ToronadoTrigger != null && trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger)
            {
                retVal = m_ToronadoTrigger.ArmTrigger(trigConfig, abortHandle);
            }
            else if (
                (retVal == true)
                &&
                (trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync)
                &&
                trigConfig.PairedSync
                &&
                (m_ToronadoTrigger != null)
            )             //paired sweeps with independently-owned drivers.
            {
                // Like the branch above, this branch runs only when m_ToronadoTrigger is bound.
                m_ToronadoTrigger.ReleaseIntSwp(trigConfig);
                trigConfig.SignalWaitForTriggerState(true);
            }
            else if (retVal == true)
            {
                // For any other route the sweep is only told that it is waiting for a trigger; no
                // hardware is armed.
                trigConfig.SignalWaitForTriggerState(true);
            }

        }

        #endregion

        #region " Verify and Shutdown methods "

        /// <summary>
        /// Verify trigger. This moves the trigger to the armed state, does not signal the swp yet.
        /// </summary>
        /// <param name="trigConfig">Sacq trigger configuration data.</param>
        /// <param name="rxChan">RX channel index to look for a trigger.</param>
        /// <param name="abortHandle">Abort handler object.</param>
        /// <returns>Sacq return code.</returns>
        public virtual SacqReturnCODE VerifyTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle)
        {
            SacqReturnCODE retCode = SacqReturnCODE.sacqReturnOK;

            // Converts auto trigger time to ms, and passes it to the receiver trigger.
            // Need to handle cases where user sets autoTrigger time to 0, or set to some number 
            // between 0 and 1 ms since we need an intger in ms to pass to the receiver trigger.
            int autoTriggerMs = (int)(trigConfig.AutoTrigger * 1000);
            if (autoTriggerMs == 0)
            {
                // Zero means no auto trigger: the receiver waits until a real trigger or an abort.
                autoTriggerMs = Timeout.Infinite;
            }

            // Both triggers must be bound even on routes that never poll the toronado hardware.
            if( m_ToronadoTrigger == null || m_RxTrig == null)
            {
                retCode = SacqReturnCODE.sacqReturnRESOURCE_MISSING;
            }
            else
            {
                //we cannot poll a registered piece of hardware if we're not controlling the swp.
                if (trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger)
                {
                    //verify toronado has been triggered
                    retCode = VerifyToronadoTrigger(trigConfig, abortHandle);
                }

                if (retCode == SacqReturnCODE.sacqReturnOK)
                {
                    //verify receiver trigger
                    retCode = m_RxTrig.VerifyTrigger(abortHandle, rxChan, autoTriggerMs);
                    // A timeout is not a failure: the trigger is forced and the caller gets
                    // AUTOTRIGGERED so acquisition still goes on.
                    if (retCode == SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT)
                    {
                        m_RxTrig.ForceTrigger(rxChan);
                        retCode = SacqReturnCODE.sacqReturnAUTOTRIGGERED;
                    }
                }
            }

            // On non-toronado routes the triggered state is signalled here even if verification
            // failed or hardware was missing.
            if (trigConfig.TriggerControlRoute != SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger)
            {
                trigConfig.SignalWaitForTriggerState( false );
                trigConfig.SignalTriggeredState( true );
            }


            return retCode;
        }

        /// <summary>
        /// Separated out in case toronado sweep has previously been setup.
        /// </summary>
        /// <param name="trigConfig">Sacq trigger configuration data.</param>
        /// <param name="abortHandle">Abort handler object.</param>
        /// <returns>Sacq return code.</returns>
        public virtual SacqReturnCODE VerifyToronadoTrigger(SacqTriggerConfig trigConfig, AbortHandler abortHandle)
        {
            return m_ToronadoTrigger.VerifyTrigger(trigConfig, abortHandle);
        }

        /// <summary>
        /// Shuts down the trigger.
        /// </summary>
        /// <param name="trigConfig">Sacq trigger configuration data.</param>
        /// <returns>True if its successfull.</returns>
        public virtual bool ShutdownTrigger(SacqTriggerConfig trigConfig)
        {
            // Set the state back in case it was lost while signaling.
            if (m_chirpConfig != null)
            {
                // The filter route is restored before shutdown in case signalling left it in
                // another state.
                m_chirpConfig.SetupFilterRoute(true);
            }
            return ShutdownTrigger(trigConfig, true);
        }

        /// <summary>
        /// Shuts down the trigger system.
        /// </summary>
        /// <param name="trigConfig">Sacq trigger configuration data.</param>
        /// <param name="stopReceiver">Should we stop the receiver</param>
        /// <returns>True if its successfull.</returns>
        public virtual bool ShutdownTrigger(SacqTriggerConfig trigConfig, bool stopReceiver)
        {
            // Shutdown toronado trigger.
            if (m_ToronadoTrigger != null)
            {
                m_ToronadoTrigger.ShutdownTrigger(trigConfig);
            }

            // Shutdown receiver trigger.
            // Don't stop receiver immediately, because we still need it to accumulate
            // data until we are done.
            // NOTE: this means the caller to stop the trigger must stop the receiver!
            if (m_RxTrig != null & stopReceiver)
            {
                m_RxTrig.ShutdownTrigger();
            }

            // Both state flags are always cleared, whatever was bound, so the sweep never stays
            // waiting or triggered.
            trigConfig.SignalWaitForTriggerState( false );
            trigConfig.SignalTriggeredState( false );

            // Always true; shutdown failures in the hardware calls are not reported.
            return true;
        }

        #endregion

        #region " Trigger Configuration methods "

        /// <summary>
        /// Sets up the timing.
        /// </summary>
        /// <param name="config">Timing configuration data.</param>
        /// <returns>True if its successfull.</returns>
        public virtual bool SetupTiming(ToronadoTrigger.TimingConfig config)
        {
            // False when no toronado hardware is bound, without calling SetupTiming.
            return ( m_ToronadoTrigger != null && m_ToronadoTrigger.SetupTiming(config));
        }

        /// <summary>
        /// Wait for the receiver channel associated with this trigger to settle. In order for the settle control to work, the 
        /// receiver power LNA also has to be in control. The paired receiver trigger paired with the swp receiver trigger will 
        /// also hold off.
        /// </summary>
        /// <param name="trigConfig">Sacq trigger configuration data.</param>
        /// <param name="abortHandler">Abort handler object.</param>
        /// <param name="chanIdx">Receiver channel controlled by this trigger.</param>
        /// <returns>True if its successfull.</returns>
        public virtual SacqReturnCODE WaitForSettled(SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx)
        {
            if (m_RxTrig != null)
            {
                return m_RxTrig.WaitForSettle(trigConfig, abortHandler, chanIdx);
            }
            // A missing receiver trigger is a failure here, unlike arming, which treats it as
            // success.
            return SacqReturnCODE.sacqReturnFAILURE;

        }

        /// <summary>
        /// Gets the trigger delay remainder in seconds.
        /// </summary>
        /// <param name="rxChan">Index to receiver channel to start data collection</param>
        /// <returns>The delay in seconds.</returns>
        public double GetTriggerDelayRemainderInSecs(int rxChan)
        {
            // Zero delay is returned when no receiver trigger is bound.
            double retVal = 0.0;
            if (m_RxTrig != null)
            {
                retVal = m_RxTrig.GetTriggerDelayRemainderInSecs(rxChan);
            }
            return retVal;
        }
        #endregion

    }


}
