/*
 * Runs several peer real-time SA generators as one duplicate acquisition, one peer per receiver.
 * Most lifecycle calls go out to every peer in the list that ReBind fetched. Per-receiver configs
 * are made by pushing the peer's list index onto a config. Boolean results are ANDed, and for
 * return codes the last non-OK code wins. Bind must run first because it calls ReBind.
 * SetupTrigger finishes setup on each peer, programs and settles the shared trigger, then starts
 * the receivers in parallel. ArmNextTrigger re-sets up and re-arms only the peers that report
 * needing a new trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics.IFConfiguration;
using Agilent.Physics.Timing;
using System.Threading.Tasks;

namespace HADS.SigAcq
{
    public class FeldsparWBDIFDuplicateRealTimeSAGenerator : FeldsparWBDIFIQGenerator
    {
        /// <summary>
        /// Peer generators. A peer's position in this list is the receiver index pushed onto
        /// configs in PreviewSetupData, EarlyConfigure and NextConfigure.
        /// </summary>
        private IList<FeldsparWBDIFRealTimeSAGenerator> m_RTSAGenerators;
        /// <summary>
        /// Its SyncLO flag sets PairedSync on the trigger config, is passed to each receiver start,
        /// and decides whether the low NCO is restarted.
        /// </summary>
        private FeldsparWBDIFDualIQCompensator m_DualCompensator;
        /// <summary>
        /// Restarted only when SyncLO is set. The as cast in Bind leaves it null when the lookup
        /// result is not an Aif255NCOControl.
        /// </summary>
        protected Aif255NCOControl m_LowNcoControl;
        /// <summary>
        /// Shared config exposed through IQConfig. SetConfig, EarlyConfigure and NextConfigure
        /// assign it, and the trigger methods read its TriggerConfig.
        /// </summary>
        private SacqRealTimeSAConfig m_rtsaConfig;

        protected override SacqIQConfig IQConfig { get { return m_rtsaConfig; } }

        /// <summary>
        /// Returns all capture info
        /// </summary>
        public override DeepCaptureInfo CurrentCaptureInfo
        {
            get
            {
                // A new object is built on every read, so each caller gets a snapshot of the
                // peers' current captures.
                RealTimeSADuplexCaptureInfo duplexCapInfo = new RealTimeSADuplexCaptureInfo();
                duplexCapInfo.Captures.Clear();
                foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
                {
                    // A peer whose capture info is not real-time SA info is left out instead of
                    // causing a failure.
                    RealTimeSACaptureInfo capInfo = gen.CurrentCaptureInfo as RealTimeSACaptureInfo;
                    if (capInfo != null)
                        duplexCapInfo.Captures.Add(capInfo);
                }
                return duplexCapInfo;
            }
        }

        protected override void SetConfig(SacqBaseConfig configIn)
        {
            // The direct cast throws InvalidCastException for any other config type. NextConfigure
            // catches that exception.
            m_rtsaConfig = (SacqRealTimeSAConfig)configIn;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // ReBind fills the peer list and the shared trigger before the compensator and NCO are
            // looked up.
            ReBind(hwMgr);
            m_DualCompensator = hwMgr.GetHardware("WBDIFDualIQCompensator") as FeldsparWBDIFDualIQCompensator;
            m_LowNcoControl = hwMgr.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            base.ReBind(hwMgr);
            // Each rebind replaces the whole list. The order returned here defines the receiver
            // indices.
            m_RTSAGenerators = hwMgr.GetHardwareList<FeldsparWBDIFRealTimeSAGenerator>("WBDIFDuplicatePeerRealTimeSAGenerator");
            // Assigns the base-class trigger field that SetupTrigger and ArmTrigger use.
            m_FeldsparWBDIFTrigger = hwMgr.GetHardware("FeldsparWBDIFRealTimeSADualTrigger") as FeldsparWBDIFTrigger;
            return false;
        }

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            // Returns true only for a real-time SA request on WBDIF whose config has AuxiliaryMode
            // set. A non-auxiliary real-time SA request returns false.
            if (config.SacqReqType == SacqReqTypes.RealTimeSAAcq && config.IFType == Agilent.Physics.IFTypes.WBDIF)
            {
                SacqRealTimeSAConfig rtsaConfig = (SacqRealTimeSAConfig)config;
                if (rtsaConfig == null)
                    return false;

                if (rtsaConfig.AuxiliaryMode)
                    return true;
            }
            return false;
        }

        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {

            bool bSuccess = true;
            SacqRealTimeSAConfig rtsaConfig = (SacqRealTimeSAConfig)config;
            SacqRealTimeSAResult rtsaResult = (SacqRealTimeSAResult)result;

            // Each peer sees config and result narrowed to its own receiver index. The finally
            // pops both even if the peer throws, so the next peer starts from the unpushed state.
            for (int receiverIndex = 0; receiverIndex < m_RTSAGenerators.Count; receiverIndex++)
            {
                try
                {
                    rtsaConfig.PushConfig(receiverIndex);
                    rtsaResult.PushConfig(receiverIndex);
                    // &= still calls the remaining peers after a failure. The result is true only
                    // if every peer succeeded.
                    bSuccess &= m_RTSAGenerators[receiverIndex].PreviewSetupData(config, result);
                }
                finally
                {
                    rtsaConfig.PopConfig();
                    rtsaResult.PopConfig();
                }
            }
            // The duplicate dual-IF route is recorded on the result even when a peer's preview
            // failed.
            result.DualIFSetting = AIFSignalRouteConfig.DualIFConfiguration.Duplicate;
            return bSuccess;
        }

        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            bool bSuccess = true;
            int receiverIndex = 0;

            // The as cast stores null if config is not a real-time SA config.
            m_rtsaConfig = config as SacqRealTimeSAConfig;

            foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
            {
                // loop through the group of generators
                //    create a duplicate temporary config object
                //    copy all config specifics from the desired config
                //       into the temporary config and push it for this receiver
                //    clone the result for this receiver when possible

                // call the Configure function recording whether or not it succeeded

                // repeat until all generators have been called. bSuccess will return true only
                //   if ALL successful

                SacqRealTimeSAConfig tmpConfig = new SacqRealTimeSAConfig();
                // Each peer gets its own copy of the config, so receiver-index pushes never pile
                // up on the caller's object. The result is cloned per receiver only if it is a
                // real-time SA result; otherwise the shared result is passed.
                SacqBaseResult tmpResult = result;
                tmpConfig.copyFrom(config);
                // Because this is a reference assignment, every temporary config points at the
                // caller's single trigger config object.
                tmpConfig.TriggerConfig = config.TriggerConfig;
                tmpConfig.PushConfig(receiverIndex);
                SacqRealTimeSAResult dualResult = result as SacqRealTimeSAResult;
                if (dualResult != null)
                {
                    tmpResult = dualResult.CloneConfig(receiverIndex);
                }
                bSuccess &= gen.EarlyConfigure(tmpConfig, tmpResult);

                // Keeps the index in step with list order, so the first peer is receiver 0, the
                // second receiver 1, and so on.
                receiverIndex++;
            }

            return bSuccess;
        }

        public override bool LateConfigure(Agilent.Physics.AbortHandler abortHandler)
        {
            bool bSuccess = true;

            foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
            {
                // An abort stops the loop before the next peer. Peers already configured keep
                // their state, and the returned flag covers only the peers that ran.
                if (abortHandler.abortRequested())
                {
                    break;
                }
                bSuccess &= gen.LateConfigure(abortHandler);
            }
            return bSuccess;
        }

        public override bool PreAlign(Agilent.Physics.AbortHandler abortHandler)
        {
            bool bSuccess = true;
            foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
            {
                if (abortHandler.abortRequested())
                {
                    break;
                }
                bSuccess &= gen.PreAlign(abortHandler);
            }
            return bSuccess;
        }

        public override SacqReturnCODE SetupTrigger(Agilent.Physics.AbortHandler abortHandler)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;
            // The shared trigger is always set up at index 0.
            int triggerIndex = 0;

            // All Generators must arm before any can trigger.
            if (m_FeldsparWBDIFTrigger != null)
            {
                // Every peer finishes its own trigger setup before the shared trigger is
                // programmed. If there is no shared trigger, nothing happens and OK is returned.
                foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
                {
                    gen.DoFinishTriggerSetup(abortHandler);
                }

                // PairedSync on the shared trigger config is made to match SyncLO before the
                // trigger is programmed.
                if (m_DualCompensator.SyncLO)
                {
                    IQConfig.TriggerConfig.PairedSync = true;
                }
                else
                {
                    IQConfig.TriggerConfig.PairedSync = false;
                }

                // A false result maps to TRIGCONFIG_FAILURE, and no receiver is started.
                if (m_FeldsparWBDIFTrigger.SetupTrigger(IQConfig.TriggerConfig, triggerIndex, abortHandler))
                {
                    returnCode = m_FeldsparWBDIFTrigger.WaitForSettled(IQConfig.TriggerConfig, abortHandler, -1);
                    // A non-OK settle code is returned at once, so receivers never start on a
                    // trigger that did not settle.
                    if (returnCode != SacqReturnCODE.sacqReturnOK)
                    {
                        return returnCode; 
                    }
                    // start all the receivers in parallel
                    SacqReturnCODE parallelRetCode = SacqReturnCODE.sacqReturnOK;
                    // Receivers start concurrently. Each gets its own ParallelAbortHandler that
                    // wraps the caller's handler and is disposed after its start. Any non-OK code
                    // is kept; if several peers fail, the write that lands last decides the code.
                    Parallel.ForEach(m_RTSAGenerators, gen =>
                    {
                        using (var parallelAbortHandler = new Agilent.Physics.ParallelAbortHandler(abortHandler))
                        {
                            SacqReturnCODE ret = gen.DoStartReceiver(parallelAbortHandler, m_DualCompensator.SyncLO);
                            if (ret != SacqReturnCODE.sacqReturnOK)
                            {
                                parallelRetCode = ret;
                            }
                        }
                    });
                    returnCode = parallelRetCode;

                    // The low NCO is restarted only after every receiver has started, and only
                    // with SyncLO set.
                    if (m_DualCompensator.SyncLO)
                    {
                        m_LowNcoControl.Restart();
                    }
                }
                else
                {
                    returnCode = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
                }
            }
            return returnCode;
        }

        public override SacqReturnCODE ArmTrigger(Agilent.Physics.AbortHandler abortHandler)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;
            // Arms only the shared trigger, at index 0, using the current IQConfig trigger config.
            // A false result maps to generic FAILURE.
            if (!m_FeldsparWBDIFTrigger.ArmTrigger(IQConfig.TriggerConfig, 0, abortHandler))
            {
                returnCode = SacqReturnCODE.sacqReturnFAILURE;
            }
            return returnCode;
        }

        public override bool NextConfigure(SacqBaseConfig config, SacqBaseResult result, int loopCount)
        {
            bool success = true;

            try
            {
                // With loopCount 0 nothing is done and true is returned. Later loops build
                // per-receiver configs as EarlyConfigure does, but without the explicit
                // TriggerConfig assignment.
                if (loopCount > 0)
                {
                    SetConfig(config);

                    int receiverIndex = 0;
                    foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
                    {
                        SacqRealTimeSAConfig tmpConfig = new SacqRealTimeSAConfig();
                        SacqBaseResult tmpResult = result;
                        tmpConfig.copyFrom(config);
                        tmpConfig.PushConfig(receiverIndex);
                        SacqRealTimeSAResult dualResult = result as SacqRealTimeSAResult;
                        if (dualResult != null)
                        {
                            tmpResult = dualResult.CloneConfig(receiverIndex);
                        }
                        success &= gen.NextConfigure(tmpConfig, tmpResult, loopCount);
                        receiverIndex++;
                    }
                }

            }
            catch (System.InvalidCastException)
            {
                // Any InvalidCastException inside the block, whether from SetConfig or from a
                // peer, becomes a false result instead of propagating.
                success = false;
            }
            return success;
        }

        public override SacqReturnCODE ArmNextTrigger(Agilent.Physics.AbortHandler abortHandler, int loopCount)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;
            // Only the peers collected here are set up, synced, re-armed and unblocked below.
            List<FeldsparWBDIFRealTimeSAGenerator> armedList = new List<FeldsparWBDIFRealTimeSAGenerator>();
            foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
            {
                // A peer that needs a new trigger is shut down and queued for re-arming.
                // Otherwise, if it needs an FMT poll, only the shared trigger state is updated.
                if (gen.NewTriggerRequired(loopCount, true))
                {

                    gen.ShutdownForNextTrigger(abortHandler);
                    armedList.Add(gen);
                }
                else if (gen.NewFMTPollRequired(loopCount))
                {
                    // On loop 0, poll-only peers are not flagged for trigger verification.
                    if (loopCount != 0)
                    {
                        gen.TriggerVerifyNeeded = true;
                    }

                    // Marks the shared trigger config as not triggered and waiting for a trigger.
                    // This runs once for each peer that polls.
                    m_rtsaConfig.TriggerConfig.SignalTriggeredState(false);
                    m_rtsaConfig.TriggerConfig.SignalWaitForTriggerState(true); 
                }
            }

            // config only changes state, it doesn't program the hw
            // the setuptrigger does the actual programming for FeldsparWBDIFIQGenerator
            foreach (FeldsparWBDIFRealTimeSAGenerator gen in armedList)
            {
                // Unlike poll-only peers, re-armed peers are flagged for verification on every
                // loop, including loop 0.
                gen.TriggerVerifyNeeded = true;
                gen.SetupTrigger(abortHandler);
                gen.SyncHardware(); // and reset the TimeReference
            }

            // A significant amount of time can pass between the separate individual
            // arms above, and the *Rx triggers below.
            // Only do the LO2 reset after the SetupTrigger(s), since they may have
            // needed to setup the download of the LO2 tables. This avoids complication
            // of order dependency, which both SetupTrigger and this function would have.
            if ((armedList.Count > 0) && (m_DualCompensator.SyncLO))
            {
                // Runs after every SetupTrigger call in the loop above, and only when at least one
                // peer was re-armed.
                m_LowNcoControl.Restart();
            }

            // tell the receivers to arm - this is legacy code that could easily use
            // the ArmTrigger method, but rather is done seperate due to scaling 
            // dependencies.
            bool armedOk = true;
            foreach (FeldsparWBDIFRealTimeSAGenerator gen in armedList)
            {
                gen.IQStreamingArmTriggerSetup();
                // &= lets every re-armed peer try to arm. Any false makes the method return
                // FAILURE.
                armedOk &= gen.TriggerController.ArmRxTrigger(m_rtsaConfig.TriggerConfig, 0, abortHandler);
            }

            // apparently, there's no FMT equivalent of arm on Toronado
            if (armedList.Count > 0)
            {
                // Only the first re-armed peer's controller gets this call. armedOk is passed by
                // ref, so the call can change the combined result.
                armedList[0].TriggerController.ArmToronadoTrigger(m_rtsaConfig.TriggerConfig, abortHandler, ref armedOk);
            }

            if (!armedOk)
            {
                returnCode = SacqReturnCODE.sacqReturnFAILURE;
            }

            // now that need those pesky Rx trigger bits is over, unblock magnitude trigger so
            // it can use the Rx triggers
            foreach (FeldsparWBDIFRealTimeSAGenerator gen in armedList)
            {
                FeldsparWBDIFTrigger currTrigger = gen.TriggerController;
                // Only controllers of the duplicate real-time SA trigger type have their magnitude
                // trigger unblocked; others are skipped.
                FeldsparWBDIFDuplicateRealTimeSATrigger eyeTrigger = currTrigger as FeldsparWBDIFDuplicateRealTimeSATrigger;
                if (eyeTrigger != null)
                {
                    eyeTrigger.UnblockMagnitudeTrigger();
                }
            }
            return returnCode;
        }

        public override SacqReturnCODE VerifyNextTrigger(Agilent.Physics.AbortHandler abortHandler, int loopCount)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;
            foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
            {
                // Every peer is verified even after one fails, and the last non-OK code is
                // returned.
                SacqReturnCODE rCode = gen.VerifyNextTrigger(abortHandler, loopCount);
                if (rCode != SacqReturnCODE.sacqReturnOK)
                {
                    returnCode = rCode; 
                }
            }
            return returnCode;
        }

        public override SacqReturnCODE WaitForAcquisitionComplete(Agilent.Physics.AbortHandler abortHandler, int loopCount)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;
            foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
            {
                // Waits on every peer in list order. A failure does not stop the wait on later
                // peers, and the last non-OK code wins.
                SacqReturnCODE rCode = gen.WaitForAcquisitionComplete(abortHandler, loopCount);
                if (rCode != SacqReturnCODE.sacqReturnOK)
                {
                    returnCode = rCode; 
                }
            }
            return returnCode;
        }
        
        public override bool AutoRetrieval(Agilent.Physics.AbortHandler abortHandler)
        {
            bool bSuccess = true;
            foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
            {
                // Every peer retrieves its data, even after an earlier failure.
                bSuccess &= gen.AutoRetrieval(abortHandler);
            }
            return bSuccess;
        }

        public override bool PostAcquire()
        {
            bool bSuccess = true;
            foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
            {
                bSuccess &= gen.PostAcquire();
            }
            return bSuccess;
        }

        public override SacqReturnCODE StopLastAcquisition(Agilent.Physics.AbortHandler abortHandler, int loopCount)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;
            foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
            {
                // Every peer is stopped even if an earlier stop failed, so no receiver is left
                // running.
                SacqReturnCODE rCode = gen.StopLastAcquisition(abortHandler, loopCount);
                if (rCode != SacqReturnCODE.sacqReturnOK)
                {
                    returnCode = rCode;
                }
            }
            return returnCode;
        }

        public override bool DoneWithHw()
        {
            bool success = true;
            foreach (FeldsparWBDIFRealTimeSAGenerator gen in m_RTSAGenerators)
            {
                // Every peer releases its hardware. The result is true only if all of them
                // returned true.
                success &= gen.DoneWithHw();
            }
            return success;
        }
    }
}
