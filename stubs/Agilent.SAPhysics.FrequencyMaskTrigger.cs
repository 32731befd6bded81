// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.FrequencyMaskTrigger that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.FrequencyMaskTrigger
{
    public enum TVTriggerSource { NTSC }
    /// <summary>When a frequency-mask trigger fires: on passing, failing or a transition between them.</summary>
    public enum TriggerCriteriaEnum { pass, fail, passToFail, failToPass, anyTransition, failToPassToFail }
    /// <summary>Which masks a frequency-mask trigger judges against.</summary>
    public enum TriggerMaskEnum { none, upperMask, lowerMask, limitLine }
    /// <summary>
    /// A frequency-mask trigger set-up: the FFT window the mask is judged with, the criterion and
    /// masks, the upper and lower mask points and the part of the point table (Size points from
    /// Offset; Size 0 means all).
    /// </summary>
    public partial class FrequencyMaskTriggerSetup
    {
        public global::Agilent.SAPhysics.RealTimeSA.FFTWindowType FFTWindow { get; set; }
        public int FFTWindowLength { get; set; }
        public global::Agilent.SAPhysics.FrequencyMaskTrigger.TriggerCriteriaEnum TriggerCriteria { get; set; }
        public global::Agilent.SAPhysics.FrequencyMaskTrigger.TriggerMaskEnum TriggerMask { get; set; }
        public double[] UpperFrequencyPoints { get; set; }
        public double[] UpperAmplitudePoints { get; set; }
        public double[] LowerFrequencyPoints { get; set; }
        public double[] LowerAmplitudePoints { get; set; }
        public int Size { get; set; }
        public int Offset { get; set; }
    }
    public partial class WaitForTriggerEventArgs : global::System.EventArgs
    {
        public WaitForTriggerEventArgs(bool waitForTriggerState) { }
        public WaitForTriggerEventArgs() { }
    }
    public partial class WaitingToArmTriggerEventArgs : global::System.EventArgs
    {
        public WaitingToArmTriggerEventArgs(bool newState) { }
        public WaitingToArmTriggerEventArgs() { }
    }

}
