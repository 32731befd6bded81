// Stand-in for the host framework: the types of namespace Agilent.Physics.CRFSControlLib that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.CRFSControlLib
{
    /// <summary>When a source loads its next settings: at once (None) or when the control stream reaches them.</summary>
    public enum DelayedLoad { None, ControlStreamLoad }

}
