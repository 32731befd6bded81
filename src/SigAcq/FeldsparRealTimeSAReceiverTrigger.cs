/*
 * Configures and checks triggers for a real-time spectrum analyzer receiver, where the trigger may
 * be delayed or pre-triggered by a count of spectrogram slices. Setup stores the config's
 * pre-trigger slice offset, clears pending master-time events and writes the slice, PvT magnitude
 * and alignment settings to the receiver's RTSA block. VerifyTriggerArm fires software triggers
 * for some sources and, when the delay slice count is negative, waits until enough buffers have
 * swapped. VerifyTrigger then waits for the ADC, gauss-bar, FMT or real-time event. With
 * auto-swapping and a negative delay, it scans each swapped slice through VerifySliceTrigger,
 * using the stored offset.
 */
using System;
using System.Linq;
using System.Threading;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;

namespace HADS.SigAcq
{
    public class FeldsparRealTimeSAReceiverTrigger : FeldsparReceiverTrigger
    {
        /// <summary>
        /// Hardware-manager name of the receiver that ReBind resolves into m_Receiver.
        /// </summary>
        public string RTSAReceiver;
        /// <summary>
        /// Null when the named hardware is missing or is not a FeldsparWBDIFReceiver, because of
        /// the as cast in ReBind.
        /// </summary>
        private FeldsparWBDIFReceiver m_Receiver;
        /// <summary>
        /// Written by both setup methods and passed to CheckForTrigger on every slice scanned in
        /// VerifySliceTrigger.
        /// </summary>
        private uint m_PretriggerSliceOffset = 0;

        /// <summary>
        /// The base binding runs first, then ReBind resolves the named receiver.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            ReBind(hwMgr);
        }

        /// <summary>
        /// Returns whatever the base rebind reports; the receiver lookup has no effect on that
        /// value.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_Receiver = hwMgr.GetHardware(RTSAReceiver) as FeldsparWBDIFReceiver;
            return base.ReBind(hwMgr);
        }

        public override void SetupInternalTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
            SacqRealTimeSATriggerConfig rtTriggerConfig = trigConfig as SacqRealTimeSATriggerConfig;

            base.SetupInternalTrigger(trigConfig, chanIdx, abortHandler);

            // A config that is not SacqRealTimeSATriggerConfig has no pre-trigger slice offset, so
            // the offset goes back to 0.
            m_PretriggerSliceOffset = rtTriggerConfig != null ? rtTriggerConfig.PreTriggerSlicesOffset : 0;
            // Clearing stale master-time events means the later waits in VerifyTriggerArm and
            // VerifySliceTrigger see only spectrogram updates that come after this setup.
            m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.MasterTimeTriggered);

            // Set trigger source for internal case.
            if (trigConfig.TriggerType == TriggerSource.MagnitudeTrigger)
            {
                // A magnitude trigger drives channel 0 from a level source and turns on the PvT
                // magnitude trigger. Any other source turns that trigger off, so a setting left
                // from an earlier setup does not remain.
                m_ReceiverApi.ReceiverApi.Channels[0].TriggerSource = ReceiverChannel.TriggerSources.Level;
                m_ReceiverApi.ReceiverApi.RTSA.PvTMagnitudeTrigger = true;
            }
            else
            {
                m_ReceiverApi.ReceiverApi.RTSA.PvTMagnitudeTrigger = false;
            }

            // The slice settings are written only for a real-time config; for other configs the
            // receiver keeps its previous slice values.
            if( (rtTriggerConfig != null) )
            {
                if (m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                {
                    m_ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices = (int)rtTriggerConfig.UpdatesPerTrigger;
                }
                else
                {
                    // for the uC repeated trigger we can't support synchronizing with the start plus 
                    // another trigger after each acquisition.
                    m_ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices = 0; // We can dial this up for up to UpdatesPerTrigger buffers of trigger re-arm over common architecture (really 2 less then UpdatesPerTrigger).
                }
                // A negative slice delay acts as pre-trigger. VerifyTriggerArm and VerifyTrigger
                // both test its sign.
                m_ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices = rtTriggerConfig.TriggerDelaySlices;
                
                m_ReceiverApi.ReceiverApi.RTSA.AlignPvTSpectrogramTrigger = rtTriggerConfig.AlignPvTSpectrogramTrigger;
            }
        }

        /// <summary>
        /// Same slice setup as the internal case, except the magnitude trigger is always off and
        /// the delay in seconds is hidden from the base setup.
        /// </summary>
        public override void SetupExternalTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
            // Explicitly handle any pretrigger offsets.
            SacqRealTimeSATriggerConfig rtTriggerConfig = trigConfig as SacqRealTimeSATriggerConfig;
            // The caller's delay in seconds is saved and zeroed, so the base setup sees no time
            // delay; the slice delay set below is used instead.
            double triggerDelaySec = trigConfig.TriggerDelaySec;
            trigConfig.TriggerDelaySec = 0;

            base.SetupExternalTrigger(trigConfig, chanIdx, abortHandler);

            m_PretriggerSliceOffset = rtTriggerConfig != null ? rtTriggerConfig.PreTriggerSlicesOffset : 0;
            m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.MasterTimeTriggered);
            m_ReceiverApi.ReceiverApi.RTSA.PvTMagnitudeTrigger = false;

            if ((rtTriggerConfig != null) )
            {
                if (m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                {
                    m_ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices = (int)rtTriggerConfig.UpdatesPerTrigger;
                }
                else
                {
                    // for the uC repeated trigger we can't support synchronizing with the start plus 
                    // another trigger after each acquisition.
                    m_ReceiverApi.ReceiverApi.RTSA.PostTriggerSlices = 0; // We can dial this up for up to UpdatesPerTrigger buffers of trigger re-arm over common architecture (really 2 less then UpdatesPerTrigger).
                }
                m_ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices = rtTriggerConfig.TriggerDelaySlices;

                m_ReceiverApi.ReceiverApi.RTSA.AlignPvTSpectrogramTrigger = rtTriggerConfig.AlignPvTSpectrogramTrigger;
            }
            // Restoring the saved value leaves the caller's config as it was on entry.
            trigConfig.TriggerDelaySec = triggerDelaySec;
        }

        /// <summary>
        /// The trigger state stays locked in WaitingToArmTrigger for the base arm, the software
        /// triggers and the pre-trigger wait, and is unlocked at the end on every path that returns
        /// normally.
        /// </summary>
        public override SacqReturnCODE VerifyTriggerArm(SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx)
        {
            trigConfig.SignalWaitingToArmTriggerState(true);

            trigConfig.LockTriggerState(SacqTriggerConfig.TriggerStateType.WaitingToArmTrigger);
            SacqReturnCODE result = base.VerifyTriggerArm(trigConfig, abortHandler, chanIdx);
            // A software trigger is sent only when the base arm succeeded: for a direct single
            // trigger on all channels that is not paired and has FMT disabled, and for an
            // immediate trigger.
            if (result == SacqReturnCODE.sacqReturnOK)
            {
                // Trigger externally.
                if (trigConfig.TriggerType == TriggerSource.SingleTrigAllChanDirect && !trigConfig.PairedSync &&
                        m_ReceiverApi.ReceiverApi.RTSA.FMTTriggerState == RTSA.FMTTriggerStateType.Disabled)
                {
                    // Backus will not allow arming of RTSATrigger if this configuration.
                    m_ReceiverApi.ReceiverApi.Trigger();
                }

                // Trigger internal as well () 
                if (trigConfig.TriggerType == TriggerSource.Immediate)
                {
                    m_ReceiverApi.ReceiverApi.Trigger();
                }
            }

            // The pre-trigger wait below runs whatever the arm result was.
            SacqRealTimeSATriggerConfig rtTrigConfig = trigConfig as SacqRealTimeSATriggerConfig;
            if (rtTrigConfig != null)
            {
                // Handle pre-trigger 
                if (rtTrigConfig.TriggerDelaySlices < 0)
                {
                    // For example, a delay of -4 slices loops until the buffer-swap counter reads
                    // at least 4. Between reads it blocks on the next master-time event, so the
                    // counter is polled once per spectrogram.
                    while (!abortHandler.abortRequested())
                    {
                        m_ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Read();
                        
                        if (m_ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Counter >= (uint)Math.Abs(rtTrigConfig.TriggerDelaySlices))
                        {
                            break;
                        }

                        // wait for next spectrogram
                        VerifyEvent(abortHandler, ReceiverEvents.MasterTimeTriggered, Timeout.Infinite);
                    }
                }
            }

            // Unlock happens before clearing the waiting-to-arm signal, the reverse of the order
            // used at entry.
            trigConfig.UnlockTriggerState(SacqTriggerConfig.TriggerStateType.WaitingToArmTrigger);
            trigConfig.SignalWaitingToArmTriggerState(false);
            return result;
        }

        /// <summary>
        /// The result from the event waits can be replaced later by ABORTED or by the slice scan's
        /// result. A final abort check wins over everything else.
        /// </summary>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler, int chanIdx, int msTimeout)
        {
            SacqReturnCODE result = SacqReturnCODE.sacqReturnOK;
            // With an FMT condition active, the event is awaited only while the FMT state is
            // Disabled; otherwise the event wait is skipped and the result stays OK.
            if (m_ReceiverApi.ReceiverApi.Channels[chanIdx].TriggerFMTCondition != ReceiverChannel.TriggerConditionsForFMT.TriggerDisabled)
            {
                if( m_ReceiverApi.ReceiverApi.RTSA.FMTTriggerState == RTSA.FMTTriggerStateType.Disabled )
                {
                    if (chanIdx == 0)
                    {
                        result = VerifyEvent(abortHandler, ReceiverEvents.ADCTriggered, msTimeout);
                    }
                    else
                    {
                        // no need to look for ADC 2 trigger any more.  Looking for gauss bar 2.
                        result = VerifyEvent(abortHandler, ReceiverEvents.GaussBar2Triggered, msTimeout);
                    }
                    // Moving to PreTriggered means a later call skips this event wait.
                    m_ReceiverApi.ReceiverApi.RTSA.FMTTriggerState = RTSA.FMTTriggerStateType.PreTriggered;
                } 
            }
            else  if (chanIdx == 0)
            {
                result = VerifyEvent(abortHandler, ReceiverEvents.ADCTriggered, msTimeout);
            }
            else
            {
                result = VerifyEvent(abortHandler, ReceiverEvents.GaussBar2Triggered, msTimeout);
            }

            try
            {
                bool bAbort = false;
                // The abort event taken here is released in the finally block, including on the
                // early ABORTED return.
                AutoResetEvent abortEvent = abortHandler.getAbortEvent(ref bAbort);
                if (bAbort)
                {
                    result = SacqReturnCODE.sacqReturnABORTED;
                    return result;
                }

                // Without auto-swapping, the FMT or RTSA trigger is polled until it reports true
                // or an abort is requested.
                if (!m_ReceiverApi.ReceiverApi.RTSA.AutoSwapping)
                {
                    if (m_ReceiverApi.ReceiverApi.Channels[chanIdx].TriggerFMTCondition != ReceiverChannel.TriggerConditionsForFMT.TriggerDisabled)
                    {
                        while (!abortHandler.abortRequested())
                        {
                            if (m_ReceiverApi.ReceiverApi.PollFMTTrigger(abortEvent) == true)
                                break;
                        }
                    }
                    else
                    {
                        while (!abortHandler.abortRequested())
                        {
                            if (m_ReceiverApi.ReceiverApi.PollRTSATrigger(abortEvent) == true)
                                break;
                        }
                    }
                }
                else
                {
                    // With auto-swapping, the wait for the real-time trigger happens only for an
                    // FMT condition or a magnitude trigger; for other sources the event result
                    // above is kept.
                    if (m_ReceiverApi.ReceiverApi.Channels[chanIdx].TriggerFMTCondition != ReceiverChannel.TriggerConditionsForFMT.TriggerDisabled || m_ReceiverApi.ReceiverApi.RTSA.PvTMagnitudeTrigger == true )
                    {
                        // for magnitude trigger, we are always waiting for real-time trigger.
                        // for FMT, when enabled, we even if no trigger in FMT case,
                        // wait here for next real-time trigger in case the real-time trigger has disabled with our FMT settings
                        // This prevents us from returning timeout if we have both FMT and Real-Time trigger
                        m_Receiver.WaitForRTSATrigger(abortHandler);
                    }
                    // The sign is read back from the receiver, not from the config, so it reflects
                    // what setup last wrote.
                    if (m_ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices < 0)
                    {
                        result = VerifySliceTrigger(abortHandler, result);
                    }
                }

                if (abortHandler.abortRequested())
                {
                    result = SacqReturnCODE.sacqReturnABORTED;
                }
            }
            finally
            {
                // release abort event
                abortHandler.releaseAbortEvent();
            }

            return result;
        }

        /// <summary>
        /// Scans every slice from 0 up to the current buffer-swap count and asks the receiver
        /// whether a trigger lies in it, allowing for the pre-trigger offset. It waits for the next
        /// spectrogram between passes until one is found. Returns defaultReturn on success, ABORTED
        /// on abort and TRIGGER_TIMEOUT on a receiver timeout.
        /// </summary>
        private SacqReturnCODE VerifySliceTrigger(AbortHandler abortHandler, SacqReturnCODE defaultReturn)
        {
            SacqReturnCODE returnCode = defaultReturn;

            bool bTriggerFound = false;
            if (m_ReceiverApi.ReceiverApi.RTSA.TriggerDelaySlices < 0)
            {
                try
                {
                    bool bAbort = false;
                    AutoResetEvent abortEvent = abortHandler.getAbortEvent(ref bAbort);
                    if (bAbort)
                    {
                        returnCode = SacqReturnCODE.sacqReturnABORTED;
                        return returnCode;
                    }

                    // Index of the next slice to check. It starts at 0, so slices that swapped
                    // before this call are checked too.
                    long checkPoll = 0;
                    do
                    {
                        m_ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Read();

                        uint nextCheckPoll = m_ReceiverApi.ReceiverApi.RxFpga.PvTBufferSwapCounter.Counter;

                        // For example, if the counter reads 3 and then 5, the first pass checks
                        // slices 0 to 2 and the second checks 3 and 4. No slice is checked twice.
                        for (long ii = checkPoll; ii < nextCheckPoll; ii++)
                        {
                            long triggerOffset = m_Receiver.CheckForTrigger(ii, m_PretriggerSliceOffset, abortHandler);
                            // A return of -1 means no trigger in that slice; any other value ends
                            // the scan.
                            if (triggerOffset != -1)
                            {
                                bTriggerFound = true;
                                break;  // break out of FOR loop
                            }
                        }

                        // After a hit this also advances, but the loop then exits.
                        checkPoll = nextCheckPoll;

                        // The wait uses the abort event, so an abort can end the infinite wait;
                        // the AbortException handler below turns that into ABORTED.
                        if (!bTriggerFound)
                        {
                            // wait for next spectrogram
                            m_Receiver.ReceiverApi.ReceiverApi.WaitForEvent(ReceiverEvents.MasterTimeTriggered, Timeout.Infinite, abortEvent);
                        }

                    } while (!bTriggerFound);      
                }
                catch (AbortException)
                {
                    returnCode = SacqReturnCODE.sacqReturnABORTED;
                }
                catch (Agilent.CommonBaseband.HWControl.TimeoutException)
                {
                    returnCode = SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT;
                }
                finally
                {
                    abortHandler.releaseAbortEvent();
                }
            }

            return returnCode;
        }
    }
}
