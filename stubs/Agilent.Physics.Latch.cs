// Stand-in for the host framework: the types of namespace Agilent.Physics.Latch that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Latch
{
    /// <summary>How a track-and-hold is forced: hold-off (normal tracking and holding) or track.</summary>
    public enum TrackingState
    {
        ForceHoldOff,
        ForceTrack
    }

}
