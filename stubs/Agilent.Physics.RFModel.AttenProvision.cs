// Stand-in for the host framework: the types of namespace Agilent.Physics.RFModel.AttenProvision that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.RFModel.AttenProvision
{
    public enum BbiqInput { I, IBar, Q, QBar }
    public partial class InputConfig
    {
        public static object Balanced { get; set; }
        public static object BalCmplxDisabled { get; set; }
    }
    public partial class StepCalCompensation
    {
        public StepCalCompensation(double[] arg0) { }
        public StepCalCompensation() { }
    }

}
