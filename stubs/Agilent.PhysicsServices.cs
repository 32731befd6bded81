// Stand-in for the host framework: the types of namespace Agilent.PhysicsServices that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.PhysicsServices
{
    /// <summary>Bits of a board's JTAG chain select latch: the PSoC devices and the (QFP) programmable
    /// logic devices; both together select the full chain.</summary>
    public partial class JtagChain
    {
        public const byte PSoC = 2;
        public const byte QFP = 1;
    }
    /// <summary>Chain lengths: the IF digitizer board's PSoC chain holds its four PSoCs.</summary>
    public partial class PJChainOrder
    {
        public const int AIF_LB_PSOC_DEV = 4;
    }
    public partial class StoredFpgaInfo
    {
        public bool SlotUsed { get; set; }
        public string ImageName { get; set; }
        public string InstallDate { get; set; }
        public string InternalFileName { get; set; }
    }
    /// <summary>Keeps one XML serializer per type.</summary>
    public partial class XmlSerializerCache
    {
        private readonly global::System.Collections.Generic.Dictionary<global::System.Type, global::System.Xml.Serialization.XmlSerializer> m_Serializers = new global::System.Collections.Generic.Dictionary<global::System.Type, global::System.Xml.Serialization.XmlSerializer>();
        public static global::Agilent.PhysicsServices.XmlSerializerCache Current { get; } = new global::Agilent.PhysicsServices.XmlSerializerCache();
        public global::System.Xml.Serialization.XmlSerializer GetSerializer(global::System.Type type)
        {
            lock (m_Serializers)
            {
                global::System.Xml.Serialization.XmlSerializer serializer;
                if (!m_Serializers.TryGetValue(type, out serializer))
                {
                    serializer = new global::System.Xml.Serialization.XmlSerializer(type);
                    m_Serializers.Add(type, serializer);
                }
                return serializer;
            }
        }
    }

}
