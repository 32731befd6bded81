// Stand-in for the host framework: the types of namespace Agilent.Physics.Attributes that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Attributes
{
    public partial class SourceCapability
    {
    }
    /// <summary>
    /// The source driver library's table of known source models and its scans for attached sources.
    /// Both come from the devices file (HwMgr model): &lt;KnownSource manufacturer model settle
    /// mechAttenBreak/&gt; is a model the library knows (settle: seconds per point; mechAttenBreak:
    /// the level in dBm where its mechanical attenuator switches), &lt;Source manufacturer model
    /// address serial/&gt; a source attached to the instrument. An address is only a name: nothing is
    /// dialled. A scan gives the attached sources of known models.
    /// </summary>
    public partial class SourceInfoUtility
    {
        private static global::System.Collections.Generic.IEnumerable<global::System.Xml.Linq.XElement> Entries(string kind)
        {
            return global::System.Linq.Enumerable.Where(global::HwMgr.HardwareManager.Instance.SourceEntries, e => e.Name.LocalName == kind);
        }

        private static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource Source(global::System.Xml.Linq.XElement e)
        {
            return new global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource((string)e.Attribute("manufacturer"), (string)e.Attribute("model"), "",
                new global::Agilent.Physics.Attributes.VisaInterfaceType[0], (string)e.Attribute("address"), (string)e.Attribute("serial"));
        }

        /// <summary>The library's entry for the model, or null.</summary>
        internal static global::System.Xml.Linq.XElement KnownModel(string model)
        {
            return global::System.Linq.Enumerable.FirstOrDefault(Entries("KnownSource"), e => (string)e.Attribute("model") == model);
        }

        private static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource[] Scan(string addressPrefix)
        {
            var found = new global::System.Collections.Generic.List<global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource>();
            foreach (var e in Entries("Source"))
                if (KnownModel((string)e.Attribute("model")) != null && ((string)e.Attribute("address") ?? "").StartsWith(addressPrefix))
                    found.Add(Source(e));
            return found.ToArray();
        }

        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource[] AllCompatibleSources
        {
            get { return global::System.Linq.Enumerable.ToArray(global::System.Linq.Enumerable.Select(Entries("KnownSource"), Source)); }
        }
        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource[] ScanSources { get { return Scan(""); } }
        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource CheckCompatibleSource(string visaAddress)
        {
            return global::System.Linq.Enumerable.FirstOrDefault(ScanSources, s => s.VisaAddress == visaAddress);
        }
        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource[] ScanUSBSources() { return Scan("USB"); }
        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource[] ScanGpibSources() { return Scan("GPIB"); }
        public static global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource[] ScanLanSources() { return Scan("TCPIP"); }
        /// <summary>The capability of a source of a known model; null for a model the library does not know.</summary>
        public static global::Agilent.Physics.Attributes.SourceCapability GetSourceCapability(global::Agilent.SAPhysics.ExternalSourceDriver.CompatibleSource selectedSource)
        {
            return KnownModel(selectedSource.Model) == null ? null : new global::Agilent.Physics.Attributes.SourceCapability();
        }
    }
    public enum VisaInterfaceType { ILB }

}
