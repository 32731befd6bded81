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
    /// <summary>
    /// An external mixer setup: the mixer, the number of bands in use and, per band slot (MaxBands of them),
    /// the harmonic, LO doubler, RF range, cutoffs and LO filter limits; the IF path, aux IF and mixer bias;
    /// and the ids of the band tables built for it. A new setup has no mixer (None) and no bands. The shadow
    /// arrays keep the harmonics and doublers last saved, so SetupArraysChanged tells whether they changed
    /// since. Changing the number of bands drops the band table ids. Two setups are Equal when their mixer,
    /// bands, band values, IF path, aux IF and bias are.
    /// </summary>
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
        public bool[] m_LODoubler { get; set; }
        /// <summary>The number of band slots of a setup.</summary>
        public int MaxBands { get { return m_Harmonic.Length; } }
        public virtual int NumBands
        {
            get { return m_NumBands; }
            set
            {
                if (value != m_NumBands)
                {
                    m_NumBands = value;
                    m_LOBandID = global::System.Guid.Empty;
                    m_LOBandSigID = global::System.Guid.Empty;
                }
            }
        }
        public virtual global::Agilent.SAPhysics.ExternalMixing.MixerSelection MixerID { get { return m_MixerID; } set { m_MixerID = value; } }
        public virtual int[] Harmonic { get { return m_Harmonic; } set { m_Harmonic = value; } }
        public virtual double[] MinFreq { get { return m_MinFreq; } set { m_MinFreq = value; } }
        public virtual double[] MaxFreq { get { return m_MaxFreq; } set { m_MaxFreq = value; } }
        public virtual double ClipMinFreq { get { return m_ClipMinFreq; } set { m_ClipMinFreq = value; } }
        public virtual double ClipMaxFreq { get { return m_ClipMaxFreq; } set { m_ClipMaxFreq = value; } }
        public virtual global::System.Guid LOBandID { get { return m_LOBandID; } set { m_LOBandID = value; } }
        public virtual global::System.Guid LOBandSigID { get { return m_LOBandSigID; } set { m_LOBandSigID = value; } }
        public bool[] LODoubler { get { return m_LODoubler; } set { m_LODoubler = value; } }
        public global::Agilent.SAPhysics.ExternalMixing.ExternalMixerIFPath IFPath { get; set; }
        public double AuxIFFrequency { get; set; }
        public double MixerBias { get; set; }

        public MixerSetup()
        {
            Clear();
        }

        /// <summary>A copy of setup, its band arrays included.</summary>
        public MixerSetup(global::Agilent.SAPhysics.ExternalMixing.MixerSetup setup)
        {
            m_NumBands = setup.m_NumBands;
            m_MixerID = setup.m_MixerID;
            m_Harmonic = (int[])setup.m_Harmonic.Clone();
            m_HarmonicShadow = (int[])setup.m_HarmonicShadow.Clone();
            m_LODoubler = (bool[])setup.m_LODoubler.Clone();
            m_LODoublerShadow = (bool[])setup.m_LODoublerShadow.Clone();
            m_MinFreq = (double[])setup.m_MinFreq.Clone();
            m_MaxFreq = (double[])setup.m_MaxFreq.Clone();
            m_CutoffMinFreq = (double[])setup.m_CutoffMinFreq.Clone();
            m_CutoffMaxFreq = (double[])setup.m_CutoffMaxFreq.Clone();
            m_LpfMinLoFreq = (double[])setup.m_LpfMinLoFreq.Clone();
            m_LpfMaxLoFreq = (double[])setup.m_LpfMaxLoFreq.Clone();
            m_ClipMinFreq = setup.m_ClipMinFreq;
            m_ClipMaxFreq = setup.m_ClipMaxFreq;
            m_LOBandID = setup.m_LOBandID;
            m_LOBandSigID = setup.m_LOBandSigID;
            IFPath = setup.IFPath;
            AuxIFFrequency = setup.AuxIFFrequency;
            MixerBias = setup.MixerBias;
        }

        /// <summary>True when a harmonic or LO doubler differs from its shadow (the values last saved).</summary>
        public bool SetupArraysChanged()
        {
            for (int i = 0; i < MaxBands; i++)
            {
                if (m_Harmonic[i] != m_HarmonicShadow[i] || m_LODoubler[i] != m_LODoublerShadow[i])
                    return true;
            }
            return false;
        }

        /// <summary>Back to no mixer and no bands: every band value 0, no band table ids.</summary>
        public void Clear()
        {
            const int bandSlots = 8;
            m_NumBands = 0;
            m_MixerID = global::Agilent.SAPhysics.ExternalMixing.MixerSelection.None;
            m_Harmonic = new int[bandSlots];
            m_HarmonicShadow = new int[bandSlots];
            m_LODoubler = new bool[bandSlots];
            m_LODoublerShadow = new bool[bandSlots];
            m_MinFreq = new double[bandSlots];
            m_MaxFreq = new double[bandSlots];
            m_CutoffMinFreq = new double[bandSlots];
            m_CutoffMaxFreq = new double[bandSlots];
            m_LpfMinLoFreq = new double[bandSlots];
            m_LpfMaxLoFreq = new double[bandSlots];
            m_ClipMinFreq = 0;
            m_ClipMaxFreq = 0;
            m_LOBandID = global::System.Guid.Empty;
            m_LOBandSigID = global::System.Guid.Empty;
        }

        public override bool Equals(object obj)
        {
            MixerSetup other = obj as MixerSetup;
            return other != null && m_MixerID == other.m_MixerID && m_NumBands == other.m_NumBands
                && global::System.Linq.Enumerable.SequenceEqual(m_Harmonic, other.m_Harmonic)
                && global::System.Linq.Enumerable.SequenceEqual(m_LODoubler, other.m_LODoubler)
                && global::System.Linq.Enumerable.SequenceEqual(m_MinFreq, other.m_MinFreq)
                && global::System.Linq.Enumerable.SequenceEqual(m_MaxFreq, other.m_MaxFreq)
                && global::System.Linq.Enumerable.SequenceEqual(m_CutoffMinFreq, other.m_CutoffMinFreq)
                && global::System.Linq.Enumerable.SequenceEqual(m_CutoffMaxFreq, other.m_CutoffMaxFreq)
                && global::System.Linq.Enumerable.SequenceEqual(m_LpfMinLoFreq, other.m_LpfMinLoFreq)
                && global::System.Linq.Enumerable.SequenceEqual(m_LpfMaxLoFreq, other.m_LpfMaxLoFreq)
                && m_ClipMinFreq == other.m_ClipMinFreq && m_ClipMaxFreq == other.m_ClipMaxFreq
                && IFPath == other.IFPath && AuxIFFrequency == other.AuxIFFrequency && MixerBias == other.MixerBias;
        }

        public override int GetHashCode()
        {
            return (int)m_MixerID ^ (m_NumBands << 8);
        }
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
