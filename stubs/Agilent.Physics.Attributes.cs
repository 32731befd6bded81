// Stand-in for the host framework: the types of namespace Agilent.Physics.Attributes that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Attributes
{
    public partial class SourceCapability
    {
    }
    public partial class SourceInfoUtility
    {
        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource[] AllCompatibleSources { get; set; }
        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource[] ScanSources { get; set; }
        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource CheckCompatibleSource(string visaAddress) { return default; }
        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource[] ScanUSBSources() { return default; }
        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource[] ScanGpibSources() { return default; }
        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource[] ScanLanSources() { return default; }
        public static global::Agilent.Physics.Attributes.SourceCapability GetSourceCapability(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource) { return default; }
    }
    public enum VisaInterfaceType { ILB }

}
