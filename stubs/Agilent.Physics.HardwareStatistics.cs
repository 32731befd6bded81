// Stand-in for the host framework: the types of namespace Agilent.Physics.HardwareStatistics that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.HardwareStatistics
{
    public partial class EDataAcqSegmentTypeEnum
    {
        public static global::HADS.SegmentType Normal { get; set; }
    }

}
