// Stand-in for the host framework: the types of namespace Agilent.Physics.Dsp that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Dsp
{
    public partial class Complex
    {
        public double re { get; set; }
        public double im { get; set; }
        public global::Agilent.Physics.Dsp.Complex Conj() { return default; }
        public static global::Agilent.Physics.Dsp.LogBase LogBase { get; set; }
        public static global::Agilent.Physics.Dsp.LogAngle LogAngle { get; set; }
        public global::Agilent.Physics.Dsp.Complex Log(object logBase2, object logAngle2) { return default; }
    }
    public partial class LogAngle
    {
        public object LogAngle2 { get; set; }
    }
    public partial class LogBase
    {
        public object LogBase2 { get; set; }
    }
    public partial class RealFilter
    {
        public void SetTaps(double[] coefficients) { }
        public void Offset(double arg0) { }
        public void DownSampleBy2() { }
        public void Synthesize(double[] rfToIfCorrections, int rfToIfCorrectionsSize, double arg2, double arg3) { }
    }

}
