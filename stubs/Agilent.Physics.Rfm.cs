// Stand-in for the host framework: the types of namespace Agilent.Physics.Rfm that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Rfm
{
    public partial class PreampModeEnum
    {
        public static global::Agilent.Physics.PreAmpMode NormalGain { get; set; }
    }

}
