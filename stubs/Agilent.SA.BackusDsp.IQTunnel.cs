// Stand-in for the host framework: the types of namespace Agilent.SA.BackusDsp.IQTunnel that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SA.BackusDsp.IQTunnel
{
    public partial class PostCaptureReceiver
    {
        public static int Channel0 { get; set; }
    }

}
