// Stand-in for the host framework: the types of namespace Agilent.Physics.HardwareStatistics that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.HardwareStatistics
{
    // src/ imports this namespace; the segment type it compared with is HADS.SegmentType.

}
