// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.DSPSignal that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.DSPSignal
{
    /// <summary>ADC samples: one int per point (packed ADC words), or one float per point when its data type
    /// is set to Float before it is sized.</summary>
    public partial class ADCSignal : global::Agilent.SAPhysics.DSPSignal.Signal
    {
        public double ScaleValue { get; set; }
        public bool Packed { get; set; }
        public bool CopyFrom(global::Agilent.SAPhysics.DSPSignal.ADCSignal signal) { return CopySignal(signal); }
        public ADCSignal(int points) : base(1, DataType.ADCInt, points) { }
        public ADCSignal() : this(0) { }
    }
    public partial class ADCSignalData : global::Agilent.SAPhysics.DSPSignal.Data
    {
    }
    /// <summary>A trace of buckets: one double per point.</summary>
    public partial class BucketSignal : global::Agilent.SAPhysics.DSPSignal.DSPSignal
    {
        public BucketSignal(int acquisitionPoints, global::Agilent.SAPhysics.DSPSignal.SegmentedMemoryPool<double> segmentedMemoryPool) : base(1, DataType.Double, acquisitionPoints) { }
        public void CopyFrom(global::Agilent.SAPhysics.DSPSignal.BucketSignal signal) { CopySignal(signal); }
        public BucketSignal() : this(0, null) { }
    }
    public partial class BucketSignalData : global::Agilent.SAPhysics.DSPSignal.Data
    {
    }
    /// <summary>A signal's values: Length values of Buffer from Offset.</summary>
    public partial class Data
    {
        public global::System.Array Buffer { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
        public global::Agilent.SAPhysics.DSPSignal.DataType DataType { get; set; }
    }
    /// <summary>
    /// A signal holds its points in a buffer of its own (ValuesPerPoint values each: 2 for IQ pairs),
    /// grown by Resize when more points are asked for.
    /// </summary>
    public partial class Signal
    {
        protected Signal(int valuesPerPoint, global::Agilent.SAPhysics.DSPSignal.DataType dataType, int points)
        {
            ValuesPerPoint = valuesPerPoint;
            Data = new global::Agilent.SAPhysics.DSPSignal.Data { DataType = dataType };
            Resize(points);
        }
        public int ValuesPerPoint { get; }
        public global::Agilent.SAPhysics.DSPSignal.Data Data { get; }
        private int m_NumberOfPoints;
        /// <summary>The signal's points; setting it sizes the buffer to them.</summary>
        public int NumberOfPoints { get { return m_NumberOfPoints; } set { if (Data != null) Resize(value); else m_NumberOfPoints = value; } }
        public double SamplePeriod { get; set; }
        public void Resize(int points)
        {
            int length = global::System.Math.Max(0, points) * ValuesPerPoint;
            if (Data.Buffer == null || Data.Buffer.Length < length)
            {
                global::System.Array buffer = Data.DataType == DataType.ADCInt ? (global::System.Array)new int[length]
                    : Data.DataType == DataType.Float || Data.DataType == DataType.float_t ? (global::System.Array)new float[length] : new double[length];
                if (Data.Buffer != null)
                    global::System.Array.Copy(Data.Buffer, Data.Offset, buffer, 0, Data.Length);
                Data.Buffer = buffer;
                Data.Offset = 0;
            }
            Data.Length = length;
            m_NumberOfPoints = global::System.Math.Max(0, points);
        }
        /// <summary>Takes the other signal's points and sample period; false when it is not of the same kind.</summary>
        protected bool CopySignal(global::Agilent.SAPhysics.DSPSignal.Signal other)
        {
            if (other == null || other.GetType() != GetType())
                return false;
            Resize(other.NumberOfPoints);
            global::System.Array.Copy(other.Data.Buffer, other.Data.Offset, Data.Buffer, Data.Offset, other.Data.Length);
            SamplePeriod = other.SamplePeriod;
            return true;
        }
    }
    public partial class DataBuffer<T> : global::Agilent.SAPhysics.DSPSignal.IDataBuffer
    {
        public int Length { get; set; }
    }
    /// <summary>The type of a signal's values; the names of one type share its value.</summary>
    public enum DataType { NormalizedReal, Float, ADCInt, Double, double_t = Double, float_t = Float, DoubleData = Double, Float64 = Double, Float32 = Float }
    /// <summary>A signal of points spaced Xincrement apart (the base of a trace of buckets).</summary>
    public partial class DSPSignal : global::Agilent.SAPhysics.DSPSignal.Signal
    {
        protected DSPSignal(int valuesPerPoint, global::Agilent.SAPhysics.DSPSignal.DataType dataType, int points) : base(valuesPerPoint, dataType, points) { }
        public double Xincrement { get; set; }
    }
    /// <summary>A histogram: one count (int) per bin.</summary>
    public partial class HistogramSignal : global::Agilent.SAPhysics.DSPSignal.Signal
    {
        public HistogramSignal(int bins) : base(1, DataType.ADCInt, bins) { }
        public HistogramSignal() : this(0) { }
        public int HistogramMemorySize { get; set; }
    }
    public partial class HistogramSignalData : global::Agilent.SAPhysics.DSPSignal.Data
    {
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
    /// <summary>IQ pairs: two doubles (I, Q) per point.</summary>
    public partial class IQSignal : global::Agilent.SAPhysics.DSPSignal.Signal
    {
        public IQSignal(int points) : base(2, DataType.Double, points) { }
        public bool CopyFrom(object signal) { return CopySignal(signal as global::Agilent.SAPhysics.DSPSignal.IQSignal); }
        public IQSignal(int acquisitionPoints, global::Agilent.SAPhysics.DSPSignal.SegmentedMemoryPool<double> segmentedMemoryPool) : this(acquisitionPoints) { }
        public IQSignal(global::Agilent.SAPhysics.DSPSignal.SegmentedMemoryPool<double> dataSegmentedMemoryPool) : this(0) { }
        public IQSignal() : this(0) { }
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
        /// <summary>Makes the data size points long, keeping the points it had.</summary>
        public void Resize(int size) { double[] data = DefaultData ?? new double[0]; global::System.Array.Resize(ref data, size); DefaultData = data; }
    }

}
