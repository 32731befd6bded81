// Stand-in for the host framework: the types of namespace Agilent.Physics.RFModel that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.RFModel
{
    public partial class CapMemSelect
    {
        public static int FromDif { get; set; }
    }
    public partial class DifSourceSelect
    {
        public static int FifoDisabled { get; set; }
        public static int IterpolatorChirpSourceDirect { get; set; }
    }
    public partial class IfBwTypes
    {
        public static global::Agilent.Physics.RFModel.PossibleValues PossibleValues { get; set; }
    }
    public partial class PossibleValues
    {
        public global::HADS.IfBwTypeSELECT Explicit { get; set; }
    }
    public partial class ReconSourceSelect
    {
        public static int ToWBIfIfShaper { get; set; }
    }
    public enum ResultRFPreselectorRouteTypes { RFPreselectionPath }
    public partial class SweptTriggerSource
    {
        public static global::Agilent.Physics.RFModel.SweptTriggerSourcePossibleValues PossibleValues { get; set; }
    }
    public partial class SweptTriggerSourcePossibleValues
    {
        public global::Agilent.Physics.TriggerSource FreeRun { get; set; }
        public global::Agilent.Physics.TriggerSource None { get; set; }
    }

}
