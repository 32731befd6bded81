// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.AlignData.CalFileItem that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.AlignData.CalFileItem
{
    /// <summary>Amplitude states of a sweep segment.</summary>
    public partial class AmplitudeSt
    {
        /// <summary>The preamp mode of a segment with the preamp on.</summary>
        public const global::Agilent.Physics.PreAmpMode AMP_PREAMP = global::Agilent.Physics.PreAmpMode.preAmpOn;
    }
    /// <summary>A cal file of double values by string index; a row it does not hold reads as NaN.</summary>
    public partial class StringIndexedCalFile : global::Agilent.SAPhysics.AlignData.KeyedCalFile<string, double>
    {
        public delegate void StringIndexedItemChangedEventHandler(object sender, StringIndexedCalFileChangedEventArgs e);
        public event StringIndexedItemChangedEventHandler ItemChanged;
        protected override double MissingValue { get { return double.NaN; } }
        protected override void OnItemChanged(string index, double value)
        {
            StringIndexedItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new StringIndexedCalFileChangedEventArgs { Index = index, Value = value });
            }
        }
    }
    public partial class StringIndexedCalFileChangedEventArgs : global::System.EventArgs
    {
        public string Index { get; set; }
        public double Value { get; set; }
    }
    /// <summary>One row of a cal file of doubles, read live: Value is the row's current value (NaN when the
    /// file or the row is missing).</summary>
    public partial class CalFileDoubleItem
    {
        private readonly global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile m_CalFile;
        private readonly int m_Index;
        public CalFileDoubleItem(global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile, int index)
        {
            m_CalFile = calFile;
            m_Index = index;
        }
        public double Value { get { return m_CalFile == null ? double.NaN : m_CalFile.GetValue(m_Index); } }
    }

}
