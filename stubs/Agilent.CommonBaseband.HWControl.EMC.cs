// Stand-in for the host framework: the types of namespace Agilent.CommonBaseband.HWControl.EMC that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.CommonBaseband.HWControl.EMC
{
    public partial class CallStackTimer
    {
        public static void StartSegment(string arg0) { }
        public static void StopSegment(string arg0) { }
    }
    public enum EMIDetectorModeType { ADC5PointTriangular, AccumulatedSquaredMagnitude }
    /// <summary>The measurement the EMC part of a receiver runs.</summary>
    public enum MeasurementType { None, FastPower, MonitorSpectrum, EMIDetector }
    public partial class WindowCorrType
    {
        public static object Auto { get; set; }
    }

}
