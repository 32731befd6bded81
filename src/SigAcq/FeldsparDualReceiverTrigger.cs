using System;
using System.Collections.Generic;
using Agilent.Instruments.Remote;
using Agilent.Physics;
using Agilent.Physics.AgilentCardCage.DriverWrapper.Rei9038;
using Agilent.Physics.AgilentCardCage.DriverWrapper.Rei9038.Enums;
using Agilent.Physics.AgilentCardCage.DriverWrapper.Rei9038.Structs;
using Agilent.Physics.AgilentCardCage.DriverWrapper.ToronadoMD2.Enums;
using Agilent.Physics.Device;
using Agilent.Physics.Logging;
using Agilent.SA.Common.Shared.SignalWaiting;
using Agilent.Physics.Conversion.NameValue;
using Agilent.CommonBaseband.ExecutionModel;
using Agilent.Physics.AgilentCardCage.DriverWrapper.Toronado.Enums;
using Agilent.Physics.AgilentCardCage.DriverWrapper.ToronadoMD2.Exceptions;
using HwMgr.Devices;
using Agilent.Physics.ExceptionClasses;
using Agilent.Physics.AgilentCardCage.ExceptionClasses;
using Agilent.SAPhysics.DSPSignal;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    // Until HADS and Sacq support the new "splitTrigger", we'll run this as a single trigger.

    /// <summary>
    /// This is triggering of 2 feldspar receivers
    /// </summary>
    public class FeldsparDualReceiverTrigger : FeldsparReceiverTrigger
    {
        public string ReceiverTrigger;

        protected List<FeldsparReceiverTrigger> m_TriggerList;

        #region public
        /// <summary>
        /// Bind HadsHardware interface
        /// This will be called once at instrument initialization, after
        /// HardwareManager has instantiated all devices
        /// </summary>
        /// <param name="hwMgr">pointer to hardware manager</param>
        override public void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);
        }

        /// <summary>
        /// ReBind Hardware interface
        /// This will be called when the mode is entered
        /// </summary>
        /// <param name="hwMgr">pointer to hardware manager</param>
        /// <Returns>true if hardware has changed</Returns>
        public override bool ReBind(HardwareManager hwMgr)
        {
            bool changed = false;

            // The list is reversed, so the order of arming and verifying below is the reverse of
            // the order the hardware manager returns.
            m_TriggerList = hwMgr.GetHardwareList<FeldsparReceiverTrigger>(ReceiverTrigger);
            if(m_TriggerList != null)
                m_TriggerList.Reverse();
            return changed;
        }

        /// <summary>
        /// Core repsonsiblity of this method is to  retrieve to receiver API.
        /// 
        /// NOTE: Because the non-canonical dual-receiver triggering will not have one single trigger source, we shall choose to have
        /// this trigger and build-in receiver share the same ReceiverApi.
        /// </summary>
        public override ReceiverApiWrapper ReceiverApi
        {
            get
            {
                // The first receiver in the reversed list provides the shared receiver API. The
                // list must not be empty.
                return m_TriggerList[0].ReceiverApi;
            }
        }

        /// <summary>
        /// Core responsibility of this method is to configure setup an internal trigger routing.
        /// </summary>
        /// <param name="trigConfig">a deep-configuration for additional trigger settings</param>
        /// <param name="chanIdx">a deep-configuration for additional trigger settings</param>
        /// <param name="abortHandler">an abort handler to uniquitously abort the measurement</param> 	
        public override void SetupInternalTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
            for(int i=0; i < m_TriggerList.Count; i++)
                m_TriggerList[i].SetupInternalTrigger(trigConfig, chanIdx, abortHandler);
        }

        /// <summary>
        /// Core responsibility of this method is to match the trigger event from one or more external 
        /// receivers, as routed through the Toronado adapter.
        /// </summary>
        /// <param name="trigConfig">a deep-configuration for additional trigger settings</param>
        /// <param name="chanIdx">a deep-configuration for additional trigger settings</param>
        /// <param name="abortHandler">an abort handler to uniquitously abort the measurement</param> 	
        public override void SetupExternalTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
            for(int i=0; i < m_TriggerList.Count; i++)
            {
                m_TriggerList[i].SetupExternalTrigger(trigConfig, chanIdx, abortHandler);
                // In the dual-FMT case (which has only been validated with SpikeCombinedReceiverTrigger-on-top), we'll
                // need to disable the FMT output on the secondary receiver-trigger.
                if( (i == 1) && (trigConfig.TriggerType == TriggerSource.External_Received_FMT))
                    ((ReceiverSettings)m_TriggerList[i].ReceiverApi.ReceiverApi).Channels[0].TrigFMTOutputEnabled = false;
            }
        }

        /// <summary>
        /// Its unclear this determining the Toronado ports separately makes sense...
        /// </summary>
        public override void SetupExternalTriggerForList(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
        }


        /// <summary>
        /// Core responsibility of this method is to both verify configure and the correct external trigger, and
        /// to wait for settle.  Considering that this operation is iterated against potentially multiple
        /// receivers, this routine occurs in two phases.
        /// </summary>
        /// <param name="abortHandler">externalized abortion mechanism</param>
        /// <param name="chanIdx">to select the measurement channel</param>
        /// <returns>integer-encoded-enum indicating succes or failure of the arm operation</returns>
        public override SacqReturnCODE VerifyTriggerArm(SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx)
        {
            SacqReturnCODE rv = SacqReturnCODE.sacqReturnOK;

            // Async hardware settling.  This is a synchronization mechanism that assumes that what we 
            // are trying to do here is wait for all relevant receiver drivers to actually start executing
            // a trigger.  This is necessary because we can potentially have multiple people asking to VerifyTrigger
            // asynchonously.  Though we've graphically willed that so that serially issued receivers now have parallel
            // execution postques, we must communicate to the HardwareSettling mechanism that we've started
            // up all of them, and now its time to poll on settling.
            trigConfig.SignalWaitingToArmTriggerState(true);

            try
            {
                trigConfig.LockTriggerState(SacqTriggerConfig.TriggerStateType.WaitingToArmTrigger);
                for( int i=0; i < m_TriggerList.Count; i++)
                {
                    SacqReturnCODE rv_loop = m_TriggerList[i].VerifyTriggerArm(trigConfig, abortHandler, chanIdx);
                    if (rv_loop != SacqReturnCODE.sacqReturnOK)
                    {
                        // The first failing receiver ends the arm, and the magnitude unblock and
                        // FMT enable steps below are skipped for all receivers.
                        return rv_loop;
                    }
                }

                // Portion 2 of Double-armed magnitude trigger w/r/t Spike_Range_Change palys.
                if (trigConfig.TriggerType == TriggerSource.IF_Mag)
                {
                    for (int i = 0; i < m_TriggerList.Count; i++)
                        m_TriggerList[i].UnblockMagnitudeTrigger();
                }

                // Portion 2 of Double-FMT triggering w/r/t Spike_Range_Change palys.
                if (trigConfig.TriggerType == TriggerSource.External_Received_FMT)
                {
                    for (int i = 0; i < m_TriggerList.Count; i++)
                        m_TriggerList[i].EnableFMTCrossTrigger(true);
                }

            }
            finally 
            {
				trigConfig.UnlockTriggerState(SacqTriggerConfig.TriggerStateType.WaitingToArmTrigger);

				trigConfig.SignalWaitingToArmTriggerState(false);
			}
            return rv;
        }

        /// <summary>
        /// Verifies that all receivers in question have verified the trigger in question.  This method
        /// allows for the per-receiver verification for independent timeouts per receiver, but then
        /// polls on all receivers for an external abort, regardless of which one is polling.
        /// </summary>
        /// <param name="abortHandler">a handle for the abort mechanism</param>
        /// <param name="chanIdx">chan index, not used</param>
        /// <param name="msTimeout">timeout in either in instrument==>clock_ms or DSP==>sample-clock-count</param>
        /// <returns>SacqReturnCODE.sacqReturnOK if the external trigger has been seen in all receiver devices.</returns>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler, int chanIdx, int msTimeout)
        {
            for (int i = 0; i < m_TriggerList.Count; i++)
            {
                // Each receiver uses its own timeout one after another, so the total wait can
                // reach the count of receivers times msTimeout.
                SacqReturnCODE rv_loop = m_TriggerList[i].VerifyTrigger(abortHandler, chanIdx, msTimeout);
                if (rv_loop != SacqReturnCODE.sacqReturnOK)
                {
                    return rv_loop;
                }
            }
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Trigger all tied triggers as synchronously as possible.
        /// </summary>
        /// <param name="chanIdx"></param>
        public override void ForceTrigger(int chanIdx)
        {
            for (int i = 0; i < m_TriggerList.Count; i++)
            {
                m_TriggerList[i].ForceTrigger(chanIdx);
            }
        }

        /// <summary>
        /// Shutdown all triggers
        /// </summary>
        public override void ShutdownTrigger()
        {
            for (int i = 0; i < m_TriggerList.Count; i++)
            {
                m_TriggerList[i].ShutdownTrigger();
            }
        }

        /// <summary>
        /// PseudoCanonical wait for settle
        /// </summary>
        /// <param name="trigConfig"></param>
        /// <param name="abortHandler"></param>
        /// <param name="chanIdx"></param>
        /// <returns></returns>
        override public SacqReturnCODE WaitForSettle(SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx)
        {
            SacqReturnCODE rv = SacqReturnCODE.sacqReturnOK;

            for (int i = 0; i < m_TriggerList.Count; i++)
            {
                SacqReturnCODE rv_loop = m_TriggerList[i].WaitForSettle(trigConfig, abortHandler, chanIdx);
                if (rv_loop != SacqReturnCODE.sacqReturnOK)
                {
                    return rv_loop;
                }
            }
            return rv;
        }

        public override double GetTriggerDelayRemainderInSecs(int chanIdx)
        {
            // The delay remainder is taken from the first receiver alone, which assumes the paired
            // receivers share the same delay.
            return m_TriggerList[0].GetTriggerDelayRemainderInSecs( chanIdx );
        }

        #endregion
    }

}
