/*
 * Wraps an external signal source driver so measurement code can set up, trigger and query the
 * source without checking whether a driver exists. Bind fetches the SourceCheck hardware object,
 * and writing SelectedSource asks it to open a driver; every other member forwards to that driver
 * and returns null, 0 or does nothing when none is open. Calls therefore go Bind, then
 * SelectedSource, then setup and trigger calls. SetupStepSweep resets StepCounter and records the
 * point count, and PointTriggerSource then advances the source until that count is used up.
 */
using System;
using System.Diagnostics;
using Logger = Agilent.Physics.Logging.PhysicsTrace;

using Agilent.SAPhysics;
using Agilent.SAPhysics.SourceControl;
using Agilent.Physics;
using Agilent.SAPhysics.ExternalSourceDriver;

namespace HADS
{
    public class ExtSourceControl : LogicalMeasHW
    {
        /// <summary>
        /// Number of triggers issued by PointTriggerSource since the last SetupStepSweep or
        /// SetupListSweep, which both reset it to 0.
        /// </summary>
        public int StepCounter;
        protected BaseSourceDriver m_SourceDriver;
        protected SourceCheck m_SourceCheck;
        /// <summary>
        /// Set only by SetupStepSweep; SetupListSweep leaves it unchanged, so PointTriggerSource
        /// keeps using the last step sweep's count.
        /// </summary>
        protected int m_NumberofStepPoints;

        public ExtSourceControl()
        {
            Logger.Trace(TraceEventType.Information, "Constructing ExtSourceControl object");
        }

        public virtual int CurrentPoint
        {
            get
            {
                int currPoint = 0;

                if (m_SourceDriver != null)
                    currPoint = m_SourceDriver.CurrentPoint;

                return currPoint;
            }
        }

        public virtual void ReleaseSource(bool recallSavedState)
        {
            if (m_SourceDriver != null)
            {
                const bool AbortCleanUp = false;
                // The first argument is passed as false, and the caller's recallSavedState flag is
                // forwarded unchanged.
                m_SourceDriver.Release(AbortCleanUp, recallSavedState);
            }
        }

        public virtual CompatibleSource SelectedSource
        {
            set
            {
                // Write-only; the driver comes from m_SourceCheck, so Bind must already have run
                // before this is set.
                m_SourceDriver = m_SourceCheck.OpenSource(value);
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            m_SourceCheck = hwMgr.GetHardware("SourceCheck") as SourceCheck;
        }

        public override void Init()
        {

        }

        /// <summary>
        /// Returns the driver's result, or null when no source has been selected.
        /// </summary>
        public virtual SetupCwData SetupCw(SetupCwData data, bool forceSetup, bool checkSetup)
        {
            SetupCwData inSetup = null;

            if (m_SourceDriver != null)
                inSetup = m_SourceDriver.SetupCw(data, forceSetup, checkSetup);

            return inSetup;
        }

        public virtual SetupStepSweepData SetupStepSweep(SetupStepSweepData data, bool forceSetup, bool checkSetup)
        {
            SetupStepSweepData inSetup = null;

            StepCounter = 0;
            // Recorded before the driver check, so the trigger limit is updated even when no
            // driver is open.
            m_NumberofStepPoints = data.NumberPoints;
            if (m_SourceDriver != null)
                inSetup = m_SourceDriver.SetupStepSweep(data, forceSetup, checkSetup);
            return inSetup;
        }

        public virtual SetupListSweepData SetupListSweep(SetupListSweepData data, bool forceSetup, bool checkSetup)
        {
            SetupListSweepData inSetup = null;

            StepCounter = 0;
            if (m_SourceDriver != null)
                inSetup = m_SourceDriver.SetupListSweep(data, forceSetup, checkSetup);

            return inSetup;
        }

        public virtual void TestPointTrigger()
        {

        }

        public virtual void RFOutputOn(bool turnRFOn)
        {
            if (m_SourceDriver != null)
                m_SourceDriver.RFOutputOn(turnRFOn);
        }


        public virtual void PointTriggerSource()
        {
            // Stops one short of the point count: with NumberPoints 5, triggers are sent while
            // StepCounter is 0 to 3, so four calls reach the driver and later calls do nothing
            // until the next setup resets the counter.
            if (m_SourceDriver != null && StepCounter < m_NumberofStepPoints - 1)
            {
                m_SourceDriver.PointTriggerSource();
                StepCounter++;
            }
        }


        public virtual void Retrace()
        {
            if (m_SourceDriver != null)
                m_SourceDriver.Retrace();
        }

        public virtual void SetupTriggering(SourceTriggerSource source, TriggerSlope slope, TriggerOutPolarity polarity)
        {
            if (m_SourceDriver != null)
                m_SourceDriver.SetupTriggering(source, slope, polarity);
        }


        public virtual void Preset()
        {
            if (m_SourceDriver != null)
                m_SourceDriver.Preset();
        }

        public virtual void SaveState()
        {
            if (m_SourceDriver != null)
                m_SourceDriver.SaveState();
        }

        public virtual void RecallState()
        {
            if (m_SourceDriver != null)
                m_SourceDriver.RecallState();
        }


        public virtual double GetSettleTimePerPointSecs(SourceTriggerSource triggerSource)
        {
            double settleTimePerPointSecs = 0;

            // Stays 0 when no driver is open.
            if (m_SourceDriver != null)
                settleTimePerPointSecs = m_SourceDriver.GetSettleTimePerPointSecs(triggerSource);

            return settleTimePerPointSecs;
        }


        public virtual double PreviewSettleTimePerPointSecs(CompatibleSource selectedSource, SourceTriggerSource triggerSource)
        {
            double settleTimePerPointSecs = 0;

            // Checked first because the model string is read next.
            if (selectedSource == null)
                throw new Exception("'selectedSource' parameter cannot be null");


            // Hack to handle HS source EOL settle time workaround
            if (!selectedSource.Model.StartsWith("N900066402") &&
                !selectedSource.Model.StartsWith("W131260081") &&
                !selectedSource.Model.StartsWith("W131263081"))
            {
                // Reached only when the model starts with none of the three listed prefixes; for
                // those models the preview is skipped and 0 is returned.
                settleTimePerPointSecs = BaseSourceDriver.PreviewSettleTimePerPointSecs(selectedSource, triggerSource);
            }


            return settleTimePerPointSecs;
        }


        public virtual bool PreviewMechAttenWarning(CompatibleSource selectedSource, double amplitudeStart, double amplitudeStop)
        {
            bool bRetVal = false;
            if (selectedSource == null)
                throw new Exception("'selectedSource' parameter cannot be null");

            if (!selectedSource.Model.StartsWith("N900066402") &&
                !selectedSource.Model.StartsWith("W131260081") &&
                !selectedSource.Model.StartsWith("W131263081"))
            {

                // Same model filter as the settle-time preview: for the three listed prefixes the
                // driver is not asked and false is returned.
                bRetVal = BaseSourceDriver.PreviewMechAttenWarning(selectedSource, amplitudeStart, amplitudeStop);
            }

            return bRetVal;
        }
    }
}
