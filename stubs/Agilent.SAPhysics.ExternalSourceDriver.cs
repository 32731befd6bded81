// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.ExternalSourceDriver that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.ExternalSourceDriver
{
    public partial class BaseSourceDriver
    {
        public int CurrentPoint { get; set; }
        public void Release(bool abortCleanUp, bool recallSavedState) { }
        public global::Agilent.SAPhysics.SourceControl.SetupCwData SetupCw(global::Agilent.SAPhysics.SourceControl.SetupCwData data, bool forceSetup, bool checkSetup) { return default; }
        public global::Agilent.SAPhysics.SourceControl.SetupStepSweepData SetupStepSweep(global::Agilent.SAPhysics.SourceControl.SetupStepSweepData data, bool forceSetup, bool checkSetup) { return default; }
        public global::Agilent.SAPhysics.SourceControl.SetupListSweepData SetupListSweep(global::Agilent.SAPhysics.SourceControl.SetupListSweepData data, bool forceSetup, bool checkSetup) { return default; }
        public void RFOutputOn(bool turnRFOn) { }
        public void PointTriggerSource() { }
        public void Retrace() { }
        public void SetupTriggering(global::Agilent.Physics.SourceTriggerSource source, global::Agilent.Physics.TriggerSlope slope, global::Agilent.Physics.TriggerOutPolarity polarity) { }
        public void Preset() { }
        public void SaveState() { }
        public void RecallState() { }
        public double GetSettleTimePerPointSecs(global::Agilent.Physics.SourceTriggerSource triggerSource) { return default; }
        public static double PreviewSettleTimePerPointSecs(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource, global::Agilent.Physics.SourceTriggerSource triggerSource) { return default; }
        public static bool PreviewMechAttenWarning(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource, double amplitudeStart, double amplitudeStop) { return default; }
        public global::Agilent.Physics.Attributes.SourceCapability SourceCapability { get; set; }
        /// <summary>The source this driver was opened for.</summary>
        public global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource SourceInfo { get; set; }
    }
    /// <summary>Driver for the calibration signal source used as a stimulus.</summary>
    public partial class CalSourceDriver : BaseSourceDriver
    {
        public CalSourceDriver(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource) { SourceInfo = selectedSource; }
    }
    /// <summary>Driver for the signal-generator family of sources.</summary>
    public partial class EsgPsgMxgSourceDriver : BaseSourceDriver
    {
        public EsgPsgMxgSourceDriver(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource) { SourceInfo = selectedSource; }
    }
    /// <summary>Driver for the other maker's sources.</summary>
    public partial class RSSMRDriver : BaseSourceDriver
    {
        public RSSMRDriver(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource) { SourceInfo = selectedSource; }
    }
    /// <summary>A source the host can drive: maker, model and VISA address as found by a scan.</summary>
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
    }

}
