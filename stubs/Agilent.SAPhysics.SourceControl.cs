// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.SourceControl that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.SourceControl
{
    public partial class SetupCwData
    {
    }
    public partial class SetupListSweepData
    {
    }
    public partial class SetupStepSweepData
    {
        public int NumberPoints { get; set; }
    }

}
