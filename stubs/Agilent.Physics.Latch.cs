// Stand-in for the host framework: the types of namespace Agilent.Physics.Latch that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Latch
{
    public partial class TrackingState
    {
        public static uint ForceTrack { get; set; }
        public static uint ForceHoldOff { get; set; }
    }

}
