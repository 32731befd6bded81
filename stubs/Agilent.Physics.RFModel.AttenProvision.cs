// Stand-in for the host framework: the types of namespace Agilent.Physics.RFModel.AttenProvision that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.RFModel.AttenProvision
{
    public enum BbiqInput { I, IBar, Q, QBar }
    /// <summary>How a baseband I/Q input pair is calibrated: balanced (differential) or with the complementary leg off.</summary>
    public enum InputConfig { Balanced, BalCmplxDisabled }
    public partial class StepCalCompensation
    {
        public StepCalCompensation(double[] arg0) { }
        public StepCalCompensation() { }
    }

}
