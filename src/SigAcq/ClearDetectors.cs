using System;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.SAPhysics.DSPSignal;

/// <summary>
/// Daughter state used by the Sacq to clear out the detectors in the sequencer by doing a dummy sweep.
/// </summary>

namespace HADS.SigAcq
{
    /// <summary>
    /// Clears the sequencer detectors by running a throwaway quick sweep with triggers out and
    /// internal sweep disabled, then restores the prior state.
    /// </summary>
    public class ClearDetectors: SnapshotAlignment
    {
        // sacq bucket generator
        private SacqBucketGenerator m_BucketGenerator;

        // trigger output router
        private ToronadoTriggerOutRouter m_TrigOutRouter;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_BucketGenerator = hwMgr.GetHardware("SacqBucketGenerator") as SacqBucketGenerator;
            m_TrigOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as ToronadoTriggerOutRouter;
        }

        public void Clear(SacqBucketConfig config, SacqBucketResult result, AbortHandler abortHandler)
        {
            // Make sure we don't re-enter this
            config.ClearDetectorsFromPriorAbort = false;

            // Setup a bucket config with a 0 Hz sweep time for a quick sweep
            SacqBucketConfig bucketConfig = new SacqBucketConfig();
            // config has already been dereferenced above, so a null config throws before this
            // check.
            if (config != null)
            {
                bucketConfig.copyFrom(config);
            }

            // Zero sweep rate and a 1 µs sweep time keep the dummy sweep as short as possible; the
            // one detector and the discarded bucket keep its output out of real results.
            bucketConfig.SweepRate = 0;
            bucketConfig.AcquisitionPoints = 10;
            bucketConfig.BucketLengthCount = 2;
            bucketConfig.CompLagDelay = 0;
            bucketConfig.CompLeadDelay = 3;
            bucketConfig.CompensateZeroSpanTriggerDelay = false;
            bucketConfig.DiscardBuckets = 1;
            bucketConfig.Interpolating = false;
            bucketConfig.NumDetectors = 1;
            bucketConfig.SegSweeptime = 0.000001;
            bucketConfig.SweepLength = 82;
            bucketConfig.SweepTime = 0.000001;
            // An immediate trigger with no delay, no settling and no auto trigger means the sweep
            // never waits on an external event.
            bucketConfig.TriggerConfig.TriggerType = TriggerSource.Immediate;
            bucketConfig.TriggerConfig.UseSettled = false;
            bucketConfig.TriggerConfig.AutoTrigger = 0.0;
            bucketConfig.TriggerConfig.TriggerDelaySec = 0.0;
            // Make sure we don't send any triggers out while running this.
            bool saveTrig1OutEnable = m_TrigOutRouter.EnableTrigger1Out;
            // Saved so the caller's routing is restored after the sweep.
            bool saveTrig2OutEnable = m_TrigOutRouter.EnableTrigger2Out;
            m_TrigOutRouter.EnableTrigger1Out = false;
            m_TrigOutRouter.EnableTrigger2Out = false;

            // Nothing to do with this result. So we create a dummy one to satisfy the interface.
            SacqBucketResult bucketResult = new SacqBucketResult();
            bucketResult.Signal = new BucketSignal(bucketConfig.AcquisitionPoints, m_SegmentedMemoryPool);

            bool seqResult = true;
            UInt32 intSwp = 0;
            // Internal sweep enable is saved and forced off during the dummy sweep, then put back
            // afterwards.
            ml_IntSwpEnable.Get(ref intSwp);
            ml_IntSwpEnable.Set(0);
            // Execute a dummy bucket sweep
            // Note: post processing (result) and hardware deletion are disregarded so we just throw away the results.
            seqResult &= m_BucketGenerator.EarlyConfigure(bucketConfig, bucketResult)
                      & m_BucketGenerator.LateConfigure(abortHandler)
                      & m_BucketGenerator.SetupTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK
                      & m_BucketGenerator.ArmTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK
                      & m_BucketGenerator.VerifyTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK
                      & m_BucketGenerator.AutoRetrieval(abortHandler)
                      & m_BucketGenerator.DoneWithHw();
            // Runs even when a step failed, so the generator is released; seqResult is not
            // returned.
            m_BucketGenerator.FinalPostProcess();

            ml_IntSwpEnable.Set(intSwp);

            // Restore the acquisition to the original state;
            m_BucketGenerator.EarlyConfigure(config, result);
            // restore the trigger routing
            m_TrigOutRouter.EnableTrigger1Out = saveTrig1OutEnable;
            m_TrigOutRouter.EnableTrigger2Out = saveTrig2OutEnable;
            
       }
    }
}
