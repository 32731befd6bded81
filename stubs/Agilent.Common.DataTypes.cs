// Stand-in for the host framework: the types of namespace Agilent.Common.DataTypes that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
// FilterDesign, which src/ reaches through this namespace as well, is the one of Agilent.Physics.Dsp.
#pragma warning disable
namespace Agilent.Common.DataTypes
{
}
