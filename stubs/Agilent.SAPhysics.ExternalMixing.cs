// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.ExternalMixing that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.ExternalMixing
{
    /// <summary>Which IF path an external mixer setup uses (compared and used in case labels).</summary>
    public enum ExternalMixerIFPath { IFPath1, IFPath2, IFPath3, UpperSideband }
    /// <summary>A cal file of external mixer band rows by index; the indexer reads one column of a row.</summary>
    public partial class MixerCalFile : global::Agilent.SAPhysics.AlignData.KeyedCalFile<int, MixerCalFile.MixerRow>
    {
        /// <summary>Nobody listens to this file's rows.</summary>
        protected override void OnItemChanged(int index, MixerRow value) { }
        protected override MixerRow ReadValue(global::System.Xml.Linq.XElement row) { return ReadColumns<MixerRow>(row); }
        protected override void WriteValue(global::System.Xml.Linq.XElement row, MixerRow value) { WriteColumns(row, value); }

        /// <summary>One column of one row; a row the file does not hold reads as NaN.</summary>
        public double this[int index, MixerColumn column]
        {
            get
            {
                MixerRow row = GetValue(index);
                return row == null ? double.NaN : (double)typeof(MixerRow).GetProperty(column.ToString()).GetValue(row, null);
            }
        }

        public enum MixerColumn { Harmonic, LODoubler, MinFreq, MaxFreq, CutoffMinFreq, CutoffMaxFreq, LpfMinLoFreq, LpfMaxLoFreq }

        public partial class MixerRow
        {
            public double Harmonic { get; set; }
            public double LODoubler { get; set; }
            public double MinFreq { get; set; }
            public double MaxFreq { get; set; }
            public double CutoffMinFreq { get; set; }
            public double CutoffMaxFreq { get; set; }
            public double LpfMinLoFreq { get; set; }
            public double LpfMaxLoFreq { get; set; }
        }
    }
    public enum MixerSelection { ExternalU3751, ExternalU3751E06, ExternalU3751E11, ExternalU3751HotSwap, ExternalU3751E05, ExternalU3751E10, ExternalN5991E49, ExternalN5991E50, ExternalN5991E47, ExternalN5991E48, ExternalU3751E37, ExternalU3751E38, KeysightMxgEmxEsgHarmonicMixing, None, UserDefined, MMW_102, MMW_102_CT, MMW_102_BT }
    public partial class MixerSetup
    {
        public int m_NumBands { get; set; }
        public global::Agilent.SAPhysics.ExternalMixing.MixerSelection m_MixerID { get; set; }
        public int[] m_Harmonic { get; set; }
        public int[] m_HarmonicShadow { get; set; }
        public bool[] m_LODoublerShadow { get; set; }
        public double[] m_MinFreq { get; set; }
        public double[] m_MaxFreq { get; set; }
        public double[] m_CutoffMinFreq { get; set; }
        public double[] m_CutoffMaxFreq { get; set; }
        public double[] m_LpfMinLoFreq { get; set; }
        public double[] m_LpfMaxLoFreq { get; set; }
        public double m_ClipMinFreq { get; set; }
        public double m_ClipMaxFreq { get; set; }
        public global::System.Guid m_LOBandID { get; set; }
        public global::System.Guid m_LOBandSigID { get; set; }
        public int MaxBands { get; set; }
        public bool[] m_LODoubler { get; set; }
        public virtual int NumBands { get; set; }
        public virtual global::Agilent.SAPhysics.ExternalMixing.MixerSelection MixerID { get; set; }
        public virtual int[] Harmonic { get; set; }
        public virtual double[] MinFreq { get; set; }
        public virtual double[] MaxFreq { get; set; }
        public virtual double ClipMinFreq { get; set; }
        public virtual double ClipMaxFreq { get; set; }
        public virtual global::System.Guid LOBandID { get; set; }
        public virtual global::System.Guid LOBandSigID { get; set; }
        public bool[] LODoubler { get; set; }
        public MixerSetup(global::Agilent.SAPhysics.ExternalMixing.MixerSetup setup) { }
        public bool SetupArraysChanged() { return default; }
        public MixerSetup(object mixerSetup) { }
        public void Clear() { }
        public global::Agilent.SAPhysics.ExternalMixing.ExternalMixerIFPath IFPath { get; set; }
        public double AuxIFFrequency { get; set; }
        public double MixerBias { get; set; }
        public MixerSetup() { }
    }
    public partial class RFC
    {
        public static global::Agilent.SAPhysics.ExternalMixing.RouteSelection RouteSelection { get; set; }
    }
    public partial class RouteSelection
    {
        public int SPA { get; set; }
    }
    /// <summary>A cal file of strings by integer index; a row it does not hold reads as null.</summary>
    public partial class StringValueCalFile : global::Agilent.SAPhysics.AlignData.KeyedCalFile<int, string>
    {
        public delegate void ItemChangedEventHandler(object sender, StringValueCalFileChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected override void OnItemChanged(int index, string value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new StringValueCalFileChangedEventArgs { Index = index, Value = value });
            }
        }
    }
    public partial class StringValueCalFileChangedEventArgs : global::System.EventArgs
    {
        public int Index { get; set; }
        public string Value { get; set; }
    }

}
