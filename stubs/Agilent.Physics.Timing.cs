// Stand-in for the host framework: the types of namespace Agilent.Physics.Timing that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Timing
{
    public partial class CalFileTimeConverter
    {
        public static global::System.DateTime CalFileEntryToDateTime(object alignmentTime) { return default; }
    }
    /// <summary>Times named segments of a call stack for profiling; nothing is kept here.</summary>
    public partial class CallStackTimer
    {
        public static void StartSegment(string name) { }
        public static void StopSegment(string name) { }
    }
    public partial class CodeTimer
    {
        public void Start() { }
        public double Stop() { return default; }
    }
    public partial class DataAcqStart
    {
        public double Freq { get; set; }
    }
    public partial class DataAcqStop
    {
        public double Freq { get; set; }
    }
    /// <summary>A delay in seconds that runs from its start on the machine's clock.</summary>
    public partial class DelayTimer
    {
        private readonly global::System.Diagnostics.Stopwatch m_Clock = global::System.Diagnostics.Stopwatch.StartNew();
        private double m_DelaySec;
        public DelayTimer(double delaySec) { m_DelaySec = delaySec; }
        public DelayTimer() { }
        public void SetDelay(double delaySec) { m_DelaySec = delaySec; m_Clock.Restart(); }
        public double TimeLeft() { return global::System.Math.Max(0.0, m_DelaySec - m_Clock.Elapsed.TotalSeconds); }
        public bool DelayDone() { return TimeLeft() <= 0.0; }
    }
    /// <summary>A wait limited to a time (seconds) from its making: the milliseconds still left.</summary>
    public partial class DelayWaitHandle
    {
        private readonly global::System.Diagnostics.Stopwatch m_Clock = global::System.Diagnostics.Stopwatch.StartNew();
        private readonly double m_DelaySec;
        public DelayWaitHandle(bool arg0, double delaySec) { m_DelaySec = delaySec; }
        public DelayWaitHandle(double delaySec, global::System.Threading.EventWaitHandle arg1) { m_DelaySec = delaySec; }
        public int TimeRemainingMs { get { return (int)global::System.Math.Max(0.0, 1000.0 * m_DelaySec - m_Clock.Elapsed.TotalMilliseconds); } }
        public DelayWaitHandle() { }
    }
    /// <summary>A cal file of doubly flatness rows by index, each for one center frequency and band.</summary>
    public partial class DoublyFlatnessCalFile : global::Agilent.SAPhysics.AlignData.KeyedCalFile<int, DoublyFlatnessCalRow>
    {
        public delegate void ItemChangedEventHandler(object sender, DoublyFlatnessCalFileChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected override void OnItemChanged(int index, DoublyFlatnessCalRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new DoublyFlatnessCalFileChangedEventArgs { Value = value });
            }
        }
        protected override DoublyFlatnessCalRow ReadValue(global::System.Xml.Linq.XElement row) { return ReadColumns<DoublyFlatnessCalRow>(row); }
        protected override void WriteValue(global::System.Xml.Linq.XElement row, DoublyFlatnessCalRow value) { WriteColumns(row, value); }

        /// <summary>The rows by (center frequency, band); of rows with the same pair the last index wins.</summary>
        public global::System.Collections.Generic.SortedDictionary<global::System.Tuple<double, int>, DoublyFlatnessCalRow> GetFreqIndexTable()
        {
            var table = new global::System.Collections.Generic.SortedDictionary<global::System.Tuple<double, int>, DoublyFlatnessCalRow>();
            foreach (var row in GetTable())
            {
                table[new global::System.Tuple<double, int>(row.Value.CenterFreq, row.Value.Band)] = row.Value;
            }
            return table;
        }

        /// <summary>The index of the row of this center frequency and band, or -1 when there is none.</summary>
        public int GetIndexForFreqBand(double freq, int band)
        {
            foreach (var row in GetTable())
            {
                if (row.Value.CenterFreq == freq && row.Value.Band == band)
                {
                    return row.Key;
                }
            }
            return -1;
        }
    }
    public partial class DoublyFlatnessCalFileChangedEventArgs : global::System.EventArgs
    {
        public global::Agilent.Physics.Timing.DoublyFlatnessCalRow Value { get; set; }
    }
    public partial class DoublyFlatnessCalRow
    {
        public double PeakGain { get; set; }
        public double CenterGain { get; set; }
        public double CenterFreq { get; set; }
        public double AlignmentTime { get; set; }
        public double DeltaPeak { get; set; }
        public double DeltaCenter { get; set; }
        public int Band { get; set; }
    }
    public partial class IntervalTimer
    {
        public void Dispose() { }
        public IntervalTimer(double arg0) { }
        public bool Enabled { get; set; }
        public void Wait(double sleepTime, int arg1, global::System.Threading.WaitHandle abortEvent, bool arg3) { }
        public void Wait(double sleepTime, int arg1, bool arg2) { }
        public IntervalTimer() { }
    }
    public enum LISNPEarth { Connect }
    public enum LISNTransceiverMode { Disabled, Enabled }
    public enum LISNType { None, VPPLISN_50_UH }
    public enum LISNUserPortDirection { FromLISN }
    public enum LOBand { LOBand1 }
    public partial class Start
    {
        public object VCOFreq { get; set; }
        public double FracNFreq { get; set; }
        public object Freq { get; set; }
        public double LOFreq { get; set; }
    }
    public partial class Stop
    {
        public object VCOFreq { get; set; }
        public double FracNFreq { get; set; }
        public object Freq { get; set; }
        public double LOFreq { get; set; }
    }
    /// <summary>Waits on the machine's clock.</summary>
    public partial class SystemTimer
    {
        public static void Tarry(double seconds)
        {
            if (seconds > 0.0)
                global::System.Threading.Thread.Sleep((int)global::System.Math.Ceiling(seconds * 1000.0));
        }
    }
    public enum UserPortLine { None, UP1, UP2, Cell, Bluetooth }

}
