// Stand-in for the host framework: the types of namespace Agilent.Physics.DataTypes that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.DataTypes
{
}
