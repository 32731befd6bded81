// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.ExternalSourceDriver that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.ExternalSourceDriver
{
    /// <summary>
    /// A driver of one source. It keeps what it is told (the setups, RF state, triggering and the
    /// point reached) and talks to no instrument. Settle times and the mechanical attenuator warning
    /// come from the library's entry for the source's model (SourceInfoUtility).
    /// </summary>
    public partial class BaseSourceDriver
    {
        private object[] m_SavedState;

        public int CurrentPoint { get; set; }
        /// <summary>The CW, step sweep and list sweep setups last given.</summary>
        public global::Agilent.SAPhysics.SourceControl.SetupCwData CwSetup { get; private set; }
        public global::Agilent.SAPhysics.SourceControl.SetupStepSweepData StepSweepSetup { get; private set; }
        public global::Agilent.SAPhysics.SourceControl.SetupListSweepData ListSweepSetup { get; private set; }
        public bool RFOn { get; private set; }
        public global::Agilent.Physics.SourceTriggerSource TriggerSource { get; private set; }
        public global::Agilent.Physics.TriggerSlope TriggerSlope { get; private set; }
        public global::Agilent.Physics.TriggerOutPolarity TriggerPolarity { get; private set; }
        /// <summary>True once the driver has let the source go.</summary>
        public bool Released { get; private set; }

        /// <summary>Lets the source go, first recalling the state saved when asked to.</summary>
        public void Release(bool abortCleanUp, bool recallSavedState)
        {
            if (recallSavedState)
                RecallState();
            Released = true;
        }
        public global::Agilent.SAPhysics.SourceControl.SetupCwData SetupCw(global::Agilent.SAPhysics.SourceControl.SetupCwData data, bool forceSetup, bool checkSetup) { CwSetup = data; return data; }
        public global::Agilent.SAPhysics.SourceControl.SetupStepSweepData SetupStepSweep(global::Agilent.SAPhysics.SourceControl.SetupStepSweepData data, bool forceSetup, bool checkSetup) { StepSweepSetup = data; CurrentPoint = 0; return data; }
        public global::Agilent.SAPhysics.SourceControl.SetupListSweepData SetupListSweep(global::Agilent.SAPhysics.SourceControl.SetupListSweepData data, bool forceSetup, bool checkSetup) { ListSweepSetup = data; CurrentPoint = 0; return data; }
        public void RFOutputOn(bool turnRFOn) { RFOn = turnRFOn; }
        /// <summary>Steps the source to its next point.</summary>
        public void PointTriggerSource() { CurrentPoint++; }
        /// <summary>Returns the source to its first point.</summary>
        public void Retrace() { CurrentPoint = 0; }
        public void SetupTriggering(global::Agilent.Physics.SourceTriggerSource source, global::Agilent.Physics.TriggerSlope slope, global::Agilent.Physics.TriggerOutPolarity polarity)
        {
            TriggerSource = source;
            TriggerSlope = slope;
            TriggerPolarity = polarity;
        }
        /// <summary>Back to the source's preset: no setups, RF off, first point, default triggering.</summary>
        public void Preset()
        {
            CwSetup = null;
            StepSweepSetup = null;
            ListSweepSetup = null;
            RFOn = false;
            CurrentPoint = 0;
            SetupTriggering(default(global::Agilent.Physics.SourceTriggerSource), default(global::Agilent.Physics.TriggerSlope), default(global::Agilent.Physics.TriggerOutPolarity));
        }
        public void SaveState() { m_SavedState = new object[] { CwSetup, StepSweepSetup, ListSweepSetup, RFOn, TriggerSource, TriggerSlope, TriggerPolarity }; }
        /// <summary>Restores the state last saved; nothing when none was saved.</summary>
        public void RecallState()
        {
            if (m_SavedState == null)
                return;
            CwSetup = (global::Agilent.SAPhysics.SourceControl.SetupCwData)m_SavedState[0];
            StepSweepSetup = (global::Agilent.SAPhysics.SourceControl.SetupStepSweepData)m_SavedState[1];
            ListSweepSetup = (global::Agilent.SAPhysics.SourceControl.SetupListSweepData)m_SavedState[2];
            RFOn = (bool)m_SavedState[3];
            SetupTriggering((global::Agilent.Physics.SourceTriggerSource)m_SavedState[4], (global::Agilent.Physics.TriggerSlope)m_SavedState[5], (global::Agilent.Physics.TriggerOutPolarity)m_SavedState[6]);
        }
        public double GetSettleTimePerPointSecs(global::Agilent.Physics.SourceTriggerSource triggerSource) { return PreviewSettleTimePerPointSecs(SourceInfo, triggerSource); }
        /// <summary>The settle time per point of the source's model (its settle attribute; 0 when not given).</summary>
        public static double PreviewSettleTimePerPointSecs(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource, global::Agilent.Physics.SourceTriggerSource triggerSource)
        {
            var model = global::Agilent.Physics.Attributes.SourceInfoUtility.KnownModel(selectedSource.Model);
            return model == null || model.Attribute("settle") == null ? 0.0 : (double)model.Attribute("settle");
        }
        /// <summary>True when the amplitude range crosses the level where the model's mechanical attenuator
        /// switches (its mechAttenBreak attribute); a model without one never warns.</summary>
        public static bool PreviewMechAttenWarning(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource, double amplitudeStart, double amplitudeStop)
        {
            var model = global::Agilent.Physics.Attributes.SourceInfoUtility.KnownModel(selectedSource.Model);
            if (model == null || model.Attribute("mechAttenBreak") == null)
                return false;
            double level = (double)model.Attribute("mechAttenBreak");
            return global::System.Math.Min(amplitudeStart, amplitudeStop) < level && level <= global::System.Math.Max(amplitudeStart, amplitudeStop);
        }
        public global::Agilent.Physics.Attributes.SourceCapability SourceCapability { get; set; }
        /// <summary>The source this driver was opened for.</summary>
        public global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource SourceInfo { get; set; }

        public override string ToString()
        {
            return GetType().Name + " " + SourceInfo + ": RF " + (RFOn ? "on" : "off") + ", point " + CurrentPoint + ", trigger " + TriggerSource
                + (CwSetup != null ? ", CW set up" : "") + (StepSweepSetup != null ? ", step sweep of " + StepSweepSetup.NumberPoints + " points" : "")
                + (ListSweepSetup != null ? ", list sweep set up" : "") + (Released ? ", released" : "");
        }
    }
    /// <summary>Driver for the calibration signal source used as a stimulus.</summary>
    public partial class CalSourceDriver : BaseSourceDriver
    {
        public CalSourceDriver(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource) { SourceInfo = selectedSource; SourceCapability = global::Agilent.Physics.Attributes.SourceInfoUtility.GetSourceCapability(selectedSource); }
    }
    /// <summary>Driver for the signal-generator family of sources.</summary>
    public partial class EsgPsgMxgSourceDriver : BaseSourceDriver
    {
        public EsgPsgMxgSourceDriver(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource) { SourceInfo = selectedSource; SourceCapability = global::Agilent.Physics.Attributes.SourceInfoUtility.GetSourceCapability(selectedSource); }
    }
    /// <summary>Driver for the other maker's sources.</summary>
    public partial class RSSMRDriver : BaseSourceDriver
    {
        public RSSMRDriver(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource) { SourceInfo = selectedSource; SourceCapability = global::Agilent.Physics.Attributes.SourceInfoUtility.GetSourceCapability(selectedSource); }
    }
    /// <summary>A source the host can drive: maker, model and VISA address as found by a scan. Two entries
    /// for the same maker, model and address are the same source.</summary>
    public partial class CompatibleSource
    {
        public string Model { get; set; }
        public string VisaAddress { get; set; }
        public CompatibleSource(string manufacturer, string model, string arg2, global::Agilent.Physics.Attributes.VisaInterfaceType[] visaInterfaceString, string visaAddress, string serialNumber)
        {
            Manufacturer = manufacturer;
            Model = model;
            VisaAddress = visaAddress;
        }
        public string Manufacturer { get; set; }
        public CompatibleSource() { }

        public override bool Equals(object obj)
        {
            var other = obj as CompatibleSource;
            return other != null && other.Manufacturer == Manufacturer && other.Model == Model && other.VisaAddress == VisaAddress;
        }
        public override int GetHashCode() { return (Manufacturer + "|" + Model + "|" + VisaAddress).GetHashCode(); }
        public override string ToString() { return Manufacturer + " " + Model + " at " + VisaAddress; }
    }

}
