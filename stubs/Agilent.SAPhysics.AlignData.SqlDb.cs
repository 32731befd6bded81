// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.AlignData.SqlDb that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.AlignData.SqlDb
{
    public partial class CycleSlipTimerCountLatch
    {
        public static void Set(int arg0) { }
    }
    public partial class LoadTimerCountLatch
    {
        public static void Set(ushort arg0) { }
    }
    public partial class LoLoopGainControlLatch
    {
        public static void Set(int arg0) { }
    }
    public partial class LoSLW_SLN_LoopBWSelectLatch
    {
        public static void Set(int arg0) { }
    }
    public partial class LOStrobeLatch
    {
        public static byte DataAcqCountLoad { get; set; }
        public static byte SegmentControl { get; set; }
        public static byte CycleSlipTimerCount { get; set; }
        public static byte AutoSweep { get; set; }
    }
    public partial class LoVcoBandsFilterSwitchLatch
    {
        public static void Set(int arg0) { }
    }
    public partial class PostSweepDelayCounterLatch
    {
        public static void Set(uint postSweepDelay) { }
    }
    public partial class SegmentControlLatch
    {
        public static void Set(object latchValue) { }
    }
    public partial class StartCountLatch
    {
        public static void Set(int arg0) { }
    }
    public partial class StepStrobeCountLatch
    {
        public static void Set(byte arg0) { }
    }
    public partial class StrobeLatch
    {
        public static void Set(byte arg0) { }
    }
    public partial class SweepDelayCounterLatch
    {
        public static void Set(uint sweepDelay) { }
    }
    public partial class SyncMode
    {
        public static byte Auto { get; set; }
        public static byte External { get; set; }
    }
    public partial class VcoBandCtrlLatch
    {
        public static void Set(int arg0) { }
    }

}
