// Stand-in for the host framework: the types of namespace Agilent.Physics.Services.Applications that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Services.Applications
{
    public partial class CRFSPulseRouting
    {
        public static byte Bypass { get; set; }
    }

}
