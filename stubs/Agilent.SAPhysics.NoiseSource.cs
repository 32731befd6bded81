// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.NoiseSource that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.NoiseSource
{
    public enum EepromFormatType { None, Raw, PHX }

}
