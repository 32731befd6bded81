// Stand-in for an outside library of the host framework: the types of namespace sh that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace sh
{
    public partial class sh
    {
    }

}
