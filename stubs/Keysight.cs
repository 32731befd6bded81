// Stand-in for the host framework: the types of namespace Keysight that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Keysight
{
    public partial class Keysight
    {
    }

}
