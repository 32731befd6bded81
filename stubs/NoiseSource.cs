// Stand-in for an outside library of the host framework: the types of namespace NoiseSource that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace NoiseSource
{
    public partial class EepromFormatType
    {
    }
    public partial class NoiseSource
    {
    }
    public partial class NoiseSourceType
    {
    }

}
