// Stand-in for the host framework: the types of namespace Agilent.SA.BackusDsp that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SA.BackusDsp
{
    /// <summary>Direction of a transform: time to frequency (forward) or back.</summary>
    public enum DirectionType { Time_To_FREQ, FREQ_To_Time, Forward, Reverse, Inverse }
    public partial class DspVector
    {
        public void SetData(object toCorrect) { }
        public bool IsComplex { get; set; }
        public int Points { get; set; }
        public double Delta { get; set; }
        public void Inplace_FFT(global::Agilent.SA.BackusDsp.DirectionType direction) { }
        public void Inplace_MagnitudeSquared() { }
        public void Binary_Divide(global::Agilent.SA.BackusDsp.DspVector measVec, global::Agilent.SA.BackusDsp.DspVector refVec) { }
        public void Inplace_Log10() { }
        public void Inplace_Abs() { }
        public void Inplace_Exp10() { }
        public void Inplace_Offset(int arg0) { }
        public void Stat_Mean(global::Agilent.SA.BackusDsp.DspVector measVec) { }
        public double[] ArraySegmentDouble { get; set; }
        public void SetData(global::Agilent.Common.MemoryManager.ArraySegmentEx<double> vvect, bool arg1) { }
        public void Inplace_SwapHalves() { }
        public void SetData(float[] sourcebuffer, bool arg1, int totalPointsInBuffer) { }
        public float[] Data { get; set; }
        public int Offset { get; set; }
        public void Inplace_RealDFT() { }
        public void Inplace_Magnitude() { }
        public void Inplace_InverseRealDFT(bool arg0) { }
        public void Binary_Multiply(global::Agilent.SA.BackusDsp.DspVector workVec, global::Agilent.SA.BackusDsp.DspVector filVec) { }
        public DspVector(double[] iqvolts, bool arg1) { }
        public DspVector(global::System.Type arg0, bool arg1, int nReturnedPoints) { }
        public void HighLevel_Resample(global::Agilent.SA.BackusDsp.DspVector vectorToDecimate, global::Agilent.SA.BackusDsp.DspVector iqv, global::Agilent.Physics.Device.DspResampleCoef decimationCoef, global::Agilent.Physics.Device.DspResampleState decimationState) { }
        public DspVector(float[] scaledData, bool arg1) { }
        public void Inplace_WindowKaiser(double arg0, object auto) { }
        public DspVector() { }
    }

}
