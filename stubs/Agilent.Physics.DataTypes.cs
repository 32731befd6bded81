// Stand-in for the host framework: the types of namespace Agilent.Physics.DataTypes that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.DataTypes
{
    public partial class SacqMode
    {
        public static global::Agilent.Physics.DataTypes.SacqReqTypes SacqReqTypes { get; set; }
    }
    public partial class SacqReqTypes
    {
        public global::HADS.SigAcq.SacqReqTypes EMCTimeDomainAcq { get; set; }
        public global::HADS.SigAcq.SacqReqTypes IQAcq { get; set; }
    }

}
