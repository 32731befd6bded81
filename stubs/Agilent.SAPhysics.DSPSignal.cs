// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.DSPSignal that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.DSPSignal
{
    public partial class ADCSignal
    {
        public global::Agilent.SAPhysics.DSPSignal.ADCSignalData Data { get; set; }
        public double ScaleValue { get; set; }
        public bool Packed { get; set; }
        public double SamplePeriod { get; set; }
        public bool CopyFrom(global::Agilent.SAPhysics.DSPSignal.ADCSignal signal) { return default; }
        public void Resize(int acquisitionPoints) { }
        public ADCSignal(int sm_DefaultBufferSize) { }
        public int NumberOfPoints { get; set; }
        public ADCSignal() { }
    }
    public partial class ADCSignalData
    {
        public int Length { get; set; }
        public global::System.Array Buffer { get; set; }
        public int Offset { get; set; }
        public global::Agilent.SAPhysics.DSPSignal.DataType DataType { get; set; }
    }
    public partial class BucketSignal
    {
        public global::Agilent.SAPhysics.DSPSignal.BucketSignalData Data { get; set; }
        public BucketSignal(int acquisitionPoints, global::Agilent.SAPhysics.DSPSignal.SegmentedMemoryPool<double> segmentedMemoryPool) { }
        public void CopyFrom(global::Agilent.SAPhysics.DSPSignal.BucketSignal arg0) { }
        public void Resize(int fFTSize) { }
        public int NumberOfPoints { get; set; }
        public double Xincrement { get; set; }
        public BucketSignal() { }
    }
    public partial class BucketSignalData
    {
        public global::System.Array Buffer { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
    }
    public partial class Data
    {
        public global::System.Array Buffer { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
        public global::Agilent.SAPhysics.DSPSignal.DataType DataType { get; set; }
    }
    public partial class DataBuffer<T> : global::Agilent.SAPhysics.DSPSignal.IDataBuffer
    {
        public int Length { get; set; }
    }
    public enum DataType { NormalizedReal, Float, ADCInt, double_t, float_t, DoubleData, Double, Float64, Float32 }
    public partial class DSPSignal : global::Agilent.SAPhysics.DSPSignal.BucketSignal
    {
    }
    public partial class HistogramSignal
    {
        public global::Agilent.SAPhysics.DSPSignal.HistogramSignalData Data { get; set; }
        public int HistogramMemorySize { get; set; }
    }
    public partial class HistogramSignalData
    {
        public global::System.Array Buffer { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
    }
    public partial class IDataBuffer
    {
        public global::System.Array Buffer { get; set; }
        public int Offset { get; set; }
    }
    public partial class IMergedDataBuffer : global::Agilent.SAPhysics.DSPSignal.ADCSignalData
    {
        public uint ActiveBuffer { get; set; }
        public int ThreadBuffer { get; set; }
        public object Buffer { get; set; }
        public object GetBuffer(object activeBuffer) { return default; }
    }
    public partial class IQSignal
    {
        public global::Agilent.SAPhysics.DSPSignal.Data Data { get; set; }
        public double SamplePeriod { get; set; }
        public IQSignal(int arg0) { }
        public bool CopyFrom(object signal) { return default; }
        public void Resize(int acquisitionPoints) { }
        public int NumberOfPoints { get; set; }
        public IQSignal(int acquisitionPoints, global::Agilent.SAPhysics.DSPSignal.SegmentedMemoryPool<double> segmentedMemoryPool) { }
        public IQSignal(global::Agilent.SAPhysics.DSPSignal.SegmentedMemoryPool<double> dataSegmentedMemoryPool) { }
        public IQSignal() { }
    }
    public partial class SegmentedMemoryPool<T>
    {
        public SegmentedMemoryPool(object arrayManagerDouble) { }
        public T[] Allocate(int numPoints, out int offset) { offset = default; return default; }
        public SegmentedMemoryPool() { }
    }
    public partial class TimeRecordSignal
    {
        public double[] DefaultData { get; set; }
        public bool CopyFrom(global::Agilent.SAPhysics.DSPSignal.TimeRecordSignal receiverSignal) { return default; }
        public void Resize(int size) { }
    }

}
