// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.ProbeSetup that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.ProbeSetup
{
    /// <summary>How a probe is coupled to the input.</summary>
    public enum ProbeCouplingEnum { UnknownCoupling, Coupling50Ohm, Coupling1MOhm }

}
