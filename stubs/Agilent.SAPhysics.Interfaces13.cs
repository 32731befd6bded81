// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.Interfaces13 that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.Interfaces13
{
    // Nothing of this namespace is used now (the LO segment sync compares with HADS.Sync); declared for the using lines.

}
