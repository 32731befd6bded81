// Stand-in for the host framework: the types of namespace Agilent.Physics.Device that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Device
{
    public partial class DspResampleCoef
    {
        public DspResampleCoef(global::System.Type arg0) { }
        public void Setup(double fs, bool arg1, object complexResampling) { }
        public double GetDelayPoints(bool arg0) { return default; }
        public double GetSettlePoints(bool arg0) { return default; }
        public DspResampleCoef() { }
    }
    public partial class DspResampleState
    {
        public DspResampleState(global::Agilent.Physics.Device.DspResampleCoef decimationCoef, bool arg1) { }
        public void Reset(global::Agilent.Physics.Device.DspResampleCoef decimationCoef) { }
        public DspResampleState() { }
    }
    public partial class MatlabFileMaker
    {
    }
    public partial class ResamplingType
    {
        public static object ComplexResampling { get; set; }
    }
    public partial class UsbDevice
    {
    }
    public partial class VisaInstrument
    {
        public void Dispose() { }
        public void DoCommand(string arg0) { }
        public global::System.Text.StringBuilder DoQueryString(string arg0) { return default; }
        public double DoQueryNumber(string arg0) { return default; }
        public void DoQueryIEEEBlock_Words(string arg0, out short[] wfData) { wfData = default; }
        public VisaInstrument(string arg0) { }
        public VisaInstrument() { }
    }

}
