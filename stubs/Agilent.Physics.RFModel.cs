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
        public static global::Agilent.Physics.RFModel.PossibleValues PossibleValues { get; set; } = new global::Agilent.Physics.RFModel.PossibleValues();
    }
    /// <summary>The model's IF bandwidth types: an explicit bandwidth is the digital IF's Gaussian filter.</summary>
    public partial class PossibleValues
    {
        public global::HADS.IfBwTypeSELECT Explicit { get; set; } = global::HADS.IfBwTypeSELECT.ifbwGAUSSIAN;
    }
    public partial class ReconSourceSelect
    {
        public static int ToWBIfIfShaper { get; set; }
    }
    public enum ResultRFPreselectorRouteTypes { RFPreselectionPath }
    public partial class SweptTriggerSource
    {
        public static global::Agilent.Physics.RFModel.SweptTriggerSourcePossibleValues PossibleValues { get; set; } = new global::Agilent.Physics.RFModel.SweptTriggerSourcePossibleValues();
    }
    /// <summary>The model's swept trigger sources, as the sweep trigger names them.</summary>
    public partial class SweptTriggerSourcePossibleValues
    {
        public global::Agilent.Physics.TriggerSource FreeRun { get; set; } = global::Agilent.Physics.TriggerSource.TriggerFreeRun;
        public global::Agilent.Physics.TriggerSource None { get; set; } = global::Agilent.Physics.TriggerSource.None;
    }

}
