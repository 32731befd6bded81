// Stand-in for the host framework: the types of namespace Agilent.Common.DataTypes that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Common.DataTypes
{
    public partial class FilterDesign
    {
        public static global::Agilent.CommonBaseband.DspLib.Complex[] MagnitudeFilterFit(global::Agilent.Common.MemoryManager.ArraySegmentEx<double> x_axisH, global::Agilent.Common.MemoryManager.ArraySegmentEx<double> y_axisD, double adcSampleRate, int fitOrder, bool arg4) { return default; }
    }

}
