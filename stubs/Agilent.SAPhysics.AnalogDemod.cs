// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.AnalogDemod that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.AnalogDemod
{
    public enum DemodType { AM, FM, PM }
    public enum HPF { Hz20, Hz50, Hz300, Hz3404, Hz0 }
    public enum LPF { Full }
    public partial class UserTraceInfo
    {
        /// <summary>The user traces, in order; callers use them as trace (detector) indices.</summary>
        public enum TraceNumber { TraceA, TraceB, TraceC }
    }

}
