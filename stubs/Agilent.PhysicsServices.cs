// Stand-in for the host framework: the types of namespace Agilent.PhysicsServices that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.PhysicsServices
{
    public partial class JtagChain
    {
        public static byte PSoC { get; set; }
        public static byte QFP { get; set; }
    }
    public partial class PJChainOrder
    {
        public static int AIF_LB_PSOC_DEV { get; set; }
    }
    public partial class StoredFpgaInfo
    {
        public bool SlotUsed { get; set; }
        public string ImageName { get; set; }
        public string InstallDate { get; set; }
        public string InternalFileName { get; set; }
    }
    public partial class XmlSerializerCache
    {
        public static global::Agilent.PhysicsServices.XmlSerializerCache Current { get; set; }
        public global::System.Xml.Serialization.XmlSerializer GetSerializer(global::System.Type arg0) { return default; }
    }

}
