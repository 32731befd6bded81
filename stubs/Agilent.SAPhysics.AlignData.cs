// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.AlignData that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.AlignData
{
    /// <summary>
    /// The instrument's cal files, one per name, each made once and then kept. The rows of a cal file come from the
    /// data folder named by the setting AlignDataPath (read through RegistryAccess, so the environment variable
    /// HADS_AlignDataPath): the file &lt;name&gt;.xml there, in the form
    /// <code>&lt;CalFile kind="Basic" number="12"&gt;&lt;Row index="0" value="1.5"/&gt;...&lt;/CalFile&gt;</code>
    /// The kind names the class &lt;kind&gt;CalFile that holds the rows (Basic, Integer, String, Synth, ...);
    /// a row of a kind whose value has several columns carries one attribute per column instead of value.
    /// A name with no file (or no folder set) gives an empty BasicCalFile.
    /// </summary>
    public partial class AlignDataFactory
    {
        private static readonly AlignDataFactory s_Instance = new AlignDataFactory();
        private readonly global::System.Collections.Generic.Dictionary<string, BaseCalFile> m_CalFiles = new global::System.Collections.Generic.Dictionary<string, BaseCalFile>();
        private readonly AlignDataSet m_SrcAlignDataSet = new AlignDataSet();

        public static AlignDataFactory Instance { get { return s_Instance; } }

        /// <summary>The version of the installed align data; 0 until the host sets it.</summary>
        public int InitialVersionNumber { get; set; }

        /// <summary>The data set that the source's tables are gathered in.</summary>
        public AlignDataSet SrcAlignDataSet { get { return m_SrcAlignDataSet; } }

        /// <summary>The data folder, ending in a separator; empty when no folder is set.</summary>
        public string getInstallAlignDataPath()
        {
            string path = global::Agilent.Physics.RegistryAccess.Instance.GetStringSAPhysicsRegistryValue("AlignDataPath");
            if (string.IsNullOrEmpty(path))
            {
                return string.Empty;
            }
            return path.EndsWith(global::System.IO.Path.DirectorySeparatorChar.ToString()) ? path : path + global::System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>The data file of a cal file name, or null when no folder is set.</summary>
        internal string DataFilePath(string name)
        {
            string folder = getInstallAlignDataPath();
            return folder.Length == 0 ? null : global::System.IO.Path.Combine(folder, name + ".xml");
        }

        /// <summary>The cal file of this name, read from the data folder the first time it is asked for.</summary>
        public BaseCalFile GetCalFile(string name)
        {
            lock (m_CalFiles)
            {
                BaseCalFile calFile;
                if (!m_CalFiles.TryGetValue(name, out calFile))
                {
                    calFile = BaseCalFile.Open(name, DataFilePath(name));
                    m_CalFiles.Add(name, calFile);
                }
                return calFile;
            }
        }

        /// <summary>The names of the cal files made so far and of those in the data folder, sorted.</summary>
        public global::System.Collections.Generic.List<string> GetCalFileNames()
        {
            global::System.Collections.Generic.SortedSet<string> names;
            lock (m_CalFiles)
            {
                names = new global::System.Collections.Generic.SortedSet<string>(m_CalFiles.Keys, global::System.StringComparer.Ordinal);
            }
            string folder = getInstallAlignDataPath();
            if (folder.Length != 0 && global::System.IO.Directory.Exists(folder))
            {
                foreach (string file in global::System.IO.Directory.GetFiles(folder, "*.xml"))
                {
                    names.Add(global::System.IO.Path.GetFileNameWithoutExtension(file));
                }
            }
            return new global::System.Collections.Generic.List<string>(names);
        }

        /// <summary>The cal file names by file number, over every cal file that has a number.</summary>
        public global::System.Collections.Generic.Dictionary<int, string> CalFileMap
        {
            get
            {
                var map = new global::System.Collections.Generic.Dictionary<int, string>();
                foreach (string name in GetCalFileNames())
                {
                    BaseCalFile calFile = GetCalFile(name);
                    if (calFile.FileNumber != 0 && !map.ContainsKey(calFile.FileNumber))
                    {
                        map.Add(calFile.FileNumber, name);
                    }
                }
                return map;
            }
        }

        /// <summary>Writes every cal file made so far to the data folder.</summary>
        public void writeAllTablesToDisk()
        {
            global::System.Collections.Generic.List<BaseCalFile> calFiles;
            lock (m_CalFiles)
            {
                calFiles = new global::System.Collections.Generic.List<BaseCalFile>(m_CalFiles.Values);
            }
            foreach (BaseCalFile calFile in calFiles)
            {
                calFile.Update();
            }
        }

        /// <summary>Puts one table per cal file (columns Index and Value) with its current rows into the data set,
        /// in place of a table of that name it held; the flags are not used by this stand-in.</summary>
        public void FillDataSet(AlignDataSet dataSet, bool arg1, bool arg2, bool arg3)
        {
            foreach (string name in GetCalFileNames())
            {
                if (dataSet.Tables.Contains(name))
                {
                    dataSet.Tables.Remove(name);
                }
                dataSet.Tables.Add(GetCalFile(name).ToDataTable());
            }
        }

        /// <summary>One row of a cal file of doubles, read live.</summary>
        public global::Agilent.SAPhysics.AlignData.CalFileItem.CalFileDoubleItem CalFileDoubleItemFactory(string name, int index, bool arg2)
        {
            return new global::Agilent.SAPhysics.AlignData.CalFileItem.CalFileDoubleItem(GetCalFile(name) as global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile, index);
        }
    }

    /// <summary>
    /// What every cal file has: its name and number, and the calls that write its rows to the data folder
    /// (Update), read them back from it (Refresh) and tell every row to the listeners (DoNotify).
    /// </summary>
    public abstract partial class BaseCalFile
    {
        public delegate void BlankedEventHandler(object sender);

        /// <summary>Raised when every row of the file is dropped at once.</summary>
        public event BlankedEventHandler Blanked;

        /// <summary>The cal file's name.</summary>
        public string FileName { get; internal set; }

        /// <summary>The cal file's number, the number attribute of its data file (0 when it has none).</summary>
        public int FileNumber { get; set; }

        internal string DataPath { get; set; }

        /// <summary>The kind written to the data file: the class name without "CalFile".</summary>
        internal string Kind
        {
            get
            {
                string name = GetType().Name;
                return name.EndsWith("CalFile") ? name.Substring(0, name.Length - "CalFile".Length) : name;
            }
        }

        /// <summary>Makes the cal file of a name from its data file, or an empty BasicCalFile when there is none.</summary>
        internal static BaseCalFile Open(string name, string dataPath)
        {
            global::System.Xml.Linq.XElement root = null;
            if (dataPath != null && global::System.IO.File.Exists(dataPath))
            {
                root = global::System.Xml.Linq.XDocument.Load(dataPath).Root;
            }
            BaseCalFile calFile = null;
            string kind = root == null ? null : (string)root.Attribute("kind");
            if (!string.IsNullOrEmpty(kind))
            {
                foreach (global::System.Type type in typeof(BaseCalFile).Assembly.GetTypes())
                {
                    if (type.Name == kind + "CalFile" && typeof(BaseCalFile).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        calFile = (BaseCalFile)global::System.Activator.CreateInstance(type, true);
                        break;
                    }
                }
                if (calFile == null)
                {
                    throw new global::System.IO.InvalidDataException(dataPath + ": unknown cal file kind " + kind);
                }
            }
            if (calFile == null)
            {
                calFile = new global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile();
            }
            calFile.FileName = name;
            calFile.DataPath = dataPath;
            if (root != null)
            {
                calFile.FileNumber = (int?)root.Attribute("number") ?? 0;
                calFile.ReadRows(root);
            }
            return calFile;
        }

        /// <summary>Writes the rows to the data file; without a data folder the rows stay in memory only.</summary>
        public void Update()
        {
            if (DataPath == null)
            {
                return;
            }
            var root = new global::System.Xml.Linq.XElement("CalFile", new global::System.Xml.Linq.XAttribute("kind", Kind));
            if (FileNumber != 0)
            {
                root.Add(new global::System.Xml.Linq.XAttribute("number", FileNumber));
            }
            WriteRows(root);
            global::System.IO.Directory.CreateDirectory(global::System.IO.Path.GetDirectoryName(DataPath));
            root.Save(DataPath);
        }

        /// <summary>Drops the rows and reads them again from the data file; tells no row (see DoNotify).</summary>
        public void Refresh()
        {
            ClearRows();
            RaiseBlanked();
            if (DataPath != null && global::System.IO.File.Exists(DataPath))
            {
                ReadRows(global::System.Xml.Linq.XDocument.Load(DataPath).Root);
            }
        }

        /// <summary>Raises the change event once for every row.</summary>
        public abstract void DoNotify();

        protected void RaiseBlanked()
        {
            BlankedEventHandler handler = Blanked;
            if (handler != null)
            {
                handler(this);
            }
        }

        internal abstract void ReadRows(global::System.Xml.Linq.XElement root);
        internal abstract void WriteRows(global::System.Xml.Linq.XElement root);
        internal abstract void ClearRows();
        internal abstract global::System.Data.DataTable ToDataTable();

        /// <summary>The text of a value in a data file (invariant culture).</summary>
        internal static string ToText(object value)
        {
            return value == null ? null : global::System.Convert.ToString(value, global::System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>A value of the given type read from the text of a data file; null text gives null or the
        /// type's default.</summary>
        internal static object FromText(string text, global::System.Type type)
        {
            global::System.Type plain = global::System.Nullable.GetUnderlyingType(type) ?? type;
            if (text == null)
            {
                return type.IsValueType && plain == type ? global::System.Activator.CreateInstance(type) : null;
            }
            if (plain.IsEnum)
            {
                return global::System.Enum.Parse(plain, text);
            }
            return global::System.Convert.ChangeType(text, plain, global::System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Reads a row of several columns: one attribute per property with a public setter.</summary>
        internal static T ReadColumns<T>(global::System.Xml.Linq.XElement element) where T : new()
        {
            T row = new T();
            foreach (global::System.Reflection.PropertyInfo property in typeof(T).GetProperties())
            {
                global::System.Xml.Linq.XAttribute attribute = element.Attribute(property.Name);
                if (property.GetSetMethod() != null && attribute != null)
                {
                    property.SetValue(row, FromText(attribute.Value, property.PropertyType), null);
                }
            }
            return row;
        }

        /// <summary>Writes a row of several columns: one attribute per property that has a value.</summary>
        internal static void WriteColumns(global::System.Xml.Linq.XElement element, object row)
        {
            foreach (global::System.Reflection.PropertyInfo property in row.GetType().GetProperties())
            {
                object value = property.GetSetMethod() != null ? property.GetValue(row, null) : null;
                if (value != null)
                {
                    element.Add(new global::System.Xml.Linq.XAttribute(property.Name, ToText(value)));
                }
            }
        }
    }

    /// <summary>
    /// A cal file whose rows are values by index: what is set is read back, a row set with notify raises the
    /// file's change event (OnItemChanged), and the rows are read from and written to the data file.
    /// </summary>
    public abstract partial class KeyedCalFile<TKey, TValue> : BaseCalFile
    {
        protected readonly global::System.Collections.Generic.SortedDictionary<TKey, TValue> m_Rows = new global::System.Collections.Generic.SortedDictionary<TKey, TValue>();

        /// <summary>The value of a row; a row the file does not hold gives MissingValue.</summary>
        public TValue this[TKey index]
        {
            get { return GetValue(index); }
            set { SetValue(index, value, true); }
        }

        public TValue GetValue(TKey index)
        {
            lock (m_Rows)
            {
                TValue value;
                return m_Rows.TryGetValue(index, out value) ? value : MissingValue;
            }
        }

        /// <summary>Sets a row; with notify, the row is told to the listeners (the change event), also when
        /// it keeps its value.</summary>
        public void SetValue(TKey index, TValue value, bool notify)
        {
            lock (m_Rows)
            {
                m_Rows[index] = value;
            }
            if (notify)
            {
                OnItemChanged(index, value);
            }
        }

        /// <summary>The indices of the rows, in order.</summary>
        public global::System.Collections.Generic.List<TKey> Indices
        {
            get { lock (m_Rows) { return new global::System.Collections.Generic.List<TKey>(m_Rows.Keys); } }
        }

        /// <summary>A copy of the rows.</summary>
        public global::System.Collections.Generic.Dictionary<TKey, TValue> GetTable()
        {
            lock (m_Rows) { return new global::System.Collections.Generic.Dictionary<TKey, TValue>(m_Rows); }
        }

        /// <summary>Makes the rows those of the table: the old rows are dropped (Blanked) and each new one is told.</summary>
        public void CopyFrom(global::System.Collections.Generic.Dictionary<TKey, TValue> table)
        {
            bool hadRows;
            lock (m_Rows)
            {
                hadRows = m_Rows.Count != 0;
                m_Rows.Clear();
            }
            if (hadRows)
            {
                RaiseBlanked();
            }
            foreach (var row in table)
            {
                SetValue(row.Key, row.Value, true);
            }
        }

        public override void DoNotify()
        {
            foreach (var row in GetTable())
            {
                OnItemChanged(row.Key, row.Value);
            }
        }

        /// <summary>What a row the file does not hold reads as.</summary>
        protected virtual TValue MissingValue { get { return default(TValue); } }

        /// <summary>Raises the file's change event for one row.</summary>
        protected abstract void OnItemChanged(TKey index, TValue value);

        /// <summary>Reads the value of one row element (by default its value attribute).</summary>
        protected virtual TValue ReadValue(global::System.Xml.Linq.XElement row)
        {
            return (TValue)FromText((string)row.Attribute("value"), typeof(TValue));
        }

        /// <summary>Writes the value of one row element (by default as its value attribute).</summary>
        protected virtual void WriteValue(global::System.Xml.Linq.XElement row, TValue value)
        {
            row.Add(new global::System.Xml.Linq.XAttribute("value", ToText(value)));
        }

        internal override void ReadRows(global::System.Xml.Linq.XElement root)
        {
            lock (m_Rows)
            {
                foreach (global::System.Xml.Linq.XElement row in root.Elements("Row"))
                {
                    m_Rows[(TKey)FromText((string)row.Attribute("index"), typeof(TKey))] = ReadValue(row);
                }
            }
        }

        internal override void WriteRows(global::System.Xml.Linq.XElement root)
        {
            foreach (var row in GetTable())
            {
                var element = new global::System.Xml.Linq.XElement("Row", new global::System.Xml.Linq.XAttribute("index", ToText(row.Key)));
                WriteValue(element, row.Value);
                root.Add(element);
            }
        }

        internal override void ClearRows()
        {
            lock (m_Rows) { m_Rows.Clear(); }
        }

        internal override global::System.Data.DataTable ToDataTable()
        {
            bool plain = typeof(TValue).IsPrimitive || typeof(TValue) == typeof(string);
            var table = new global::System.Data.DataTable(FileName);
            table.Columns.Add("Index", typeof(TKey));
            table.Columns.Add("Value", plain ? typeof(TValue) : typeof(object));
            foreach (var row in GetTable())
            {
                table.Rows.Add(row.Key, row.Value);
            }
            return table;
        }
    }

    /// <summary>A cal file of integer values by index; a row it does not hold reads as 0.</summary>
    public partial class IntegerCalFile : KeyedCalFile<int, int>
    {
        public delegate void ItemChangedEventHandler(object sender, global::Agilent.SAPhysics.External.IntegerCalFileChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected override void OnItemChanged(int index, int value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new global::Agilent.SAPhysics.External.IntegerCalFileChangedEventArgs { Index = index, Value = value });
            }
        }
    }

    /// <summary>A cal file of strings by string index; a row it does not hold reads as null.</summary>
    public partial class StringCalFile : KeyedCalFile<string, string>
    {
        public delegate void ItemChangedEventHandler(object sender, StringCalFileChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected override void OnItemChanged(string index, string value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new StringCalFileChangedEventArgs { Index = index, Value = value });
            }
        }
    }
    public partial class StringCalFileChangedEventArgs : global::System.EventArgs
    {
        public string Index { get; set; }
        public string Value { get; set; }
    }

    /// <summary>A cal file of synthesizer rows by index. A column the row leaves empty is null, and its get
    /// method throws.</summary>
    public partial class SynthCalFile : KeyedCalFile<int, SynthCalFile.CalRow>
    {
        public delegate void ItemChangedEventHandler(object sender, SynthCalFileChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected override void OnItemChanged(int index, CalRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new SynthCalFileChangedEventArgs { Index = index, Value = value });
            }
        }
        protected override CalRow ReadValue(global::System.Xml.Linq.XElement row) { return ReadColumns<CalRow>(row); }
        protected override void WriteValue(global::System.Xml.Linq.XElement row, CalRow value) { WriteColumns(row, value); }

        public partial class CalRow
        {
            public int? LOHarmonic { get; set; }
            public int? RFBand { get; set; }
            public int? VCOHarmonic { get; set; }
            public int? LOBand { get; set; }
            public double? MaximumSweepRateSLN { get; set; }
            public double? MaximumSweepRateSLW { get; set; }
            public int? LO_Multiplier { get; set; }
            public int? LO_MultiplierHarmonic { get; set; }
            public int? FirstLOMultiplier { get; set; }
            public int? VDubbyaMultiplier { get; set; }
            public int? VCOBand { get; set; }
            public int getLOHarmonic() { return LOHarmonic.Value; }
            public int getVCOBand() { return VCOBand.Value; }
            public int getRFBand() { return RFBand.Value; }
            public int getVCOHarmonic() { return VCOHarmonic.Value; }
            public int getLOBand() { return LOBand.Value; }
            public double getMaximumSweepRateSLN() { return MaximumSweepRateSLN.Value; }
            public double getMaximumSweepRateSLW() { return MaximumSweepRateSLW.Value; }
        }
    }
    public partial class SynthCalFileChangedEventArgs : global::System.EventArgs
    {
        public int Index { get; set; }
        public SynthCalFile.CalRow Value { get; set; }
    }

    /// <summary>A cal file of serial number and checksum rows by file number. A row the file does not hold
    /// reads as a new row with RowFound false.</summary>
    public partial class CheckSumCalFile : KeyedCalFile<int, CheckSumCalFile.CalRow>
    {
        public delegate void ItemChangedEventHandler(object sender, CheckSumCalFileChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected override void OnItemChanged(int index, CalRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new CheckSumCalFileChangedEventArgs { Index = index, Value = value });
            }
        }
        protected override CalRow MissingValue { get { return new CalRow(); } }
        protected override CalRow ReadValue(global::System.Xml.Linq.XElement row)
        {
            CalRow value = ReadColumns<CalRow>(row);
            value.RowFound = true;
            return value;
        }
        protected override void WriteValue(global::System.Xml.Linq.XElement row, CalRow value) { WriteColumns(row, value); }

        /// <summary>Stores the row under the file number.</summary>
        public void SetRow(int fileNum, CalRow row, bool notify)
        {
            row.RowFound = true;
            SetValue(fileNum, row, notify);
        }

        public partial class CalRow
        {
            /// <summary>Whether the row is held by the file.</summary>
            public bool RowFound { get; internal set; }
            public string SerialNumber { get; set; }
            public string CheckSum { get; set; }
        }
    }
    public partial class CheckSumCalFileChangedEventArgs : global::System.EventArgs
    {
        public int Index { get; set; }
        public CheckSumCalFile.CalRow Value { get; set; }
    }

    /// <summary>A cal file of source self-test rows by index. A column the row leaves empty is null, and its
    /// get method throws.</summary>
    public partial class SourceSelfTestCalFile : KeyedCalFile<int, SourceSelfTestCalFile.CalRow>
    {
        public delegate void ItemChangedEventHandler(object sender, SourceSelfTestCalFileChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected override void OnItemChanged(int index, CalRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new SourceSelfTestCalFileChangedEventArgs { Index = index, Value = value });
            }
        }
        protected override CalRow ReadValue(global::System.Xml.Linq.XElement row) { return ReadColumns<CalRow>(row); }
        protected override void WriteValue(global::System.Xml.Linq.XElement row, CalRow value) { WriteColumns(row, value); }

        public partial class CalRow
        {
            public string DetectionNode { get; set; }
            public string TestFrequencyList { get; set; }
            public string Variables { get; set; }
            public double? LowerLimit { get; set; }
            public double? UpperLimit { get; set; }
            public double? Frequency { get; set; }
            public double? LpfFrequency { get; set; }
            public double getLowerLimit() { return LowerLimit.Value; }
            public double getUpperLimit() { return UpperLimit.Value; }
            public double getFrequency() { return Frequency.Value; }
            public double getLpfFrequency() { return LpfFrequency.Value; }
        }
    }
    public partial class SourceSelfTestCalFileChangedEventArgs : global::System.EventArgs
    {
        public int Index { get; set; }
        public SourceSelfTestCalFile.CalRow Value { get; set; }
    }

    /// <summary>
    /// The cal file of the hardware's capabilities: one row of named columns (row index 0). GetRow gives a copy
    /// of it (RowFound false when the file holds none); the column indexer reads and sets one column, and a
    /// changed row raises ItemChanged with the whole row.
    /// </summary>
    public partial class HwCapabilitiesCalFile : KeyedCalFile<int, HwCapabilitiesCalFile.HwCapabilitiesRow>
    {
        public delegate void ItemChangedEventHandler(object sender, HwCapabilitiesChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected override void OnItemChanged(int index, HwCapabilitiesRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new HwCapabilitiesChangedEventArgs { Row = value.Copy() });
            }
        }
        protected override HwCapabilitiesRow MissingValue { get { return new HwCapabilitiesRow(); } }
        protected override HwCapabilitiesRow ReadValue(global::System.Xml.Linq.XElement row)
        {
            HwCapabilitiesRow value = ReadColumns<HwCapabilitiesRow>(row);
            value.RowFound = true;
            return value;
        }
        protected override void WriteValue(global::System.Xml.Linq.XElement row, HwCapabilitiesRow value) { WriteColumns(row, value); }

        /// <summary>A copy of the row.</summary>
        public HwCapabilitiesRow GetRow() { return GetValue(0).Copy(); }

        /// <summary>Makes the row a copy of the given one.</summary>
        public void SetRow(HwCapabilitiesRow row)
        {
            HwCapabilitiesRow value = row.Copy();
            value.RowFound = true;
            SetValue(0, value, true);
        }

        /// <summary>One column of the row, by the column's name.</summary>
        public double this[HwCapabilitiesColumn column]
        {
            get { return global::System.Convert.ToDouble(typeof(HwCapabilitiesRow).GetProperty(column.ToString()).GetValue(GetValue(0), null)); }
            set
            {
                HwCapabilitiesRow row = GetRow();
                global::System.Reflection.PropertyInfo property = typeof(HwCapabilitiesRow).GetProperty(column.ToString());
                property.SetValue(row, global::System.Convert.ChangeType(value, property.PropertyType), null);
                SetRow(row);
            }
        }

        /// <summary>The columns the indexer reaches.</summary>
        public enum HwCapabilitiesColumn { IFWIDEMAX, CalADCModeBW }

        public partial class HwCapabilitiesRow
        {
            /// <summary>Whether the row is held by the file.</summary>
            public bool RowFound { get; internal set; }
            public double MinFreq { get; set; }
            public double MaxFreq { get; set; }
            public double MinIFBW { get; set; }
            public double MaxIFBW { get; set; }
            public double IFWIDEMAX { get; set; }
            public double CalADCModeBW { get; set; }
            public double MaxRFInputLevel { get; set; }
            public double MinMechAtten { get; set; }
            public double MaxMechAtten { get; set; }
            public double MechAttenStep { get; set; }
            public double MinEAtten { get; set; }
            public double MaxEAtten { get; set; }
            public bool EAtten { get; set; }
            public double EAttenMaxFreq { get; set; }
            public double EAttenStep { get; set; }
            public bool RFPreamp { get; set; }
            public double RFPreampMinFreq { get; set; }
            public double RFPreampMaxFreq { get; set; }
            public double RFPreampRFPreselMinFreq { get; set; }
            public bool UWPreamp { get; set; }
            public double UWPreampMaxFreq { get; set; }
            public bool BBIQHwEnabled { get; set; }
            public double MinBBIQ1ChBW { get; set; }
            public double MaxBBIQ1ChBW { get; set; }
            public bool InternalTGState { get; set; }
            public bool InternalTGRFOn { get; set; }
            public double MinInternalTGOutputLevel { get; set; }
            public double MaxInternalTGOutputLevel { get; set; }
            public int MinInternalTGAtten { get; set; }
            public int MaxInternalTGAtten { get; set; }
            public double MinInternalTGFreq { get; set; }
            public double MaxInternalTGFreq { get; set; }
            public double MinInternalTGSweepTime { get; set; }
            public double MaxInternalTGSweepTime { get; set; }
            public int MinInternalTGDACValue { get; set; }
            public int MaxInternalTGDACValue { get; set; }
            public double TGCutOffPoint { get; set; }
            public double LOOverSweptLimitFreq { get; set; }
            public double MaxRFPreselFreq { get; set; }
            public bool IsTuneAndListenSupported { get; set; }
            public bool PxiTriggerSuppported { get; set; }
            public double MinExtRefFreq { get; set; }
            public double MaxExtRefFreq { get; set; }
            public bool LowBandSwitchBypass { get; set; }

            internal HwCapabilitiesRow Copy() { return (HwCapabilitiesRow)MemberwiseClone(); }
        }
    }
    public partial class HwCapabilitiesChangedEventArgs : global::System.EventArgs
    {
        public HwCapabilitiesCalFile.HwCapabilitiesRow Row { get; set; }
    }

    /// <summary>A data set of cal file tables, one table per cal file.</summary>
    public partial class AlignDataSet : global::System.Data.DataSet
    {
    }
    /// <summary>The cal file numbers of the CAL source's files; the PAA cal data is file 2012, the
    /// number that the PAA alignment reads it under.</summary>
    public partial class CalFileNumbers
    {
        public static int CALSourceCalibratorLevel50MHz { get; set; }
        public static int PAACalibrationData { get; set; } = 2012;
    }
    /// <summary>A view of a cal file of doubles as an array by index: GetValue reads the file's row (NaN when
    /// the row is missing or the file has been disconnected).</summary>
    public partial class CalFileBasicArray
    {
        private global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile m_CalFile;
        public CalFileBasicArray(global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile) { m_CalFile = calFile; }
        public CalFileBasicArray() { }
        public global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile CalFile { get { return m_CalFile; } }
        public double GetValue(int index) { return m_CalFile == null ? double.NaN : m_CalFile.GetValue(index); }
        /// <summary>Lets go of the cal file.</summary>
        public void DisconnectCalFile() { m_CalFile = null; }
    }
    /// <summary>An array view of the first rows (size of them) of a cal file of doubles.</summary>
    public partial class CalFileArray : CalFileBasicArray
    {
        public CalFileArray(global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile, int size) : base(calFile) { }
        public CalFileArray() { }
    }
    /// <summary>An array view whose first rows hold an ascending table (e.g. of frequencies) that can be searched.</summary>
    public partial class CalFileSortedSearchArray : CalFileBasicArray
    {
        public CalFileSortedSearchArray(global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile, int size) : base(calFile) { MaxSortSize = size; }
        public CalFileSortedSearchArray() { }
        /// <summary>The number of rows searched.</summary>
        public int MaxSortSize { get; private set; }
        /// <summary>The fractional index of a value in the ascending table: the index of the first row at or above
        /// it, less one, plus the fraction of the way from the row below to it (1 when the two are equal); 0 at or
        /// below the first row. Example: 150 over {100, 200} gives 0.5.</summary>
        public double BinarySearchNearestIndex(double value)
        {
            int low = 0;
            int high = MaxSortSize - 1;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (GetValue(middle) >= value)
                {
                    high = middle;
                }
                else
                {
                    low = middle + 1;
                }
            }
            if (low <= 0)
            {
                return 0.0;
            }
            double below = GetValue(low - 1);
            double width = GetValue(low) - below;
            return (low - 1) + (width != 0.0 ? (value - below) / width : 1.0);
        }
    }
    /// <summary>An array view over rows that need not be contiguous.</summary>
    public partial class CalFileSparseArray : CalFileBasicArray
    {
        public CalFileSparseArray(global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile) : base(calFile) { }
        public CalFileSparseArray() { }
        /// <summary>Reads ahead the rows that are the table's keys; this view reads its file live, so there is
        /// nothing to keep, and the table is left as it is.</summary>
        public void PreCache(global::System.Collections.Generic.Dictionary<int, double> dict) { }
    }
    /// <summary>A view of a checksum cal file by file number.</summary>
    public partial class CalFileSmartCheckSumArray
    {
        private CheckSumCalFile m_CalFile;
        public CalFileSmartCheckSumArray(CheckSumCalFile checkSumFile) { m_CalFile = checkSumFile; }
        public CalFileSmartCheckSumArray() { }
        public CheckSumCalFile CalFile { get { return m_CalFile; } }
        /// <summary>The row of a file number; a new row with RowFound false when there is none.</summary>
        public CheckSumCalFile.CalRow GetValue(int fileNum) { return m_CalFile == null ? new CheckSumCalFile.CalRow() : m_CalFile.GetValue(fileNum); }
        public void DisconnectCalFile() { m_CalFile = null; }
    }
    /// <summary>The USB external mixer monitor. No mixer is plugged into the stand-in: its state stays Off, no
    /// event comes, the detector is not read and the mixer's own corrections are 0.</summary>
    public partial class ExternalMixerUSB
    {
        public static global::Agilent.SAPhysics.AlignData.ExternalMixerUSB Instance { get; set; } = new global::Agilent.SAPhysics.AlignData.ExternalMixerUSB();
        public double RfCorrectionAtFreq(double rfFrequency, int arg1, double ifRefFreq, bool negativeMixing) { return default; }
        public double IFCorrectionAtIFFreq(double ifFreq, double ifRefFreq, double rfFrequency, int arg3, bool negativeMixing) { return default; }
        public double MixerTempCorrection { get; set; }
        public static global::Agilent.SAPhysics.AlignData.ExternalMixerUSB.ExternalMixerState ExtMixState { get; set; }
        public bool HasPLL { get; set; }
        public double PLLFrequency { get; set; }
        public void readDetectorVoltage(ref double detVoltage) { }
        public event global::System.Action<object, global::Agilent.SAPhysics.AlignData.ExternalMixerUSB.ExternalMixerState> StateChangedEvent;
        public event global::System.Action<object, uint> LOLostEvent;
        public event global::System.Action<object, global::Agilent.SAPhysics.AlignData.ExternalMixerUSB.MixerCondition> ConditionChangedEvent;
        public void initUsbMonitor() { }
        public int LoAttenDacMax { get; set; }
        public void setAttenuator(int lOAttenEstimation) { }
        public int LOConnectedThreshold { get; set; }
        public string Model { get; set; }
        public object Serial { get; set; }
        public object MixerType { get; set; }
        public object SupportedIFPaths { get; set; }
        public object MinAuxIfFrequency { get; set; }
        public object MaxAuxIfFrequency { get; set; }
        public object MixerBandIndex(int arg0) { return default; }
        public bool CombinedXmlFormatProvided { get; set; }
        public int CorrectionHashCode { get; set; }
        public global::Agilent.SAPhysics.AlignData.PhaseCorrections GetPhaseCorrections(bool negativeMixing) { return default; }
        public double MinFrequency { get; set; }
        public double MaxFrequency { get; set; }
        public bool HasMultipleIFPaths { get; set; }
        public enum ExternalMixerState { Off, On, LevOn, Locked, Unlocked, ExternalMixer, ExternalMixerCalibration }
        [global::System.Flags]
        public enum MixerCondition { None = 0, PLLLocked = 1, PLLTempUnlocked = 2 }
    }
    /// <summary>
    /// The flatness cal file: flatness entities, each a set of path parameters (FlatnessParameters) with a cal file
    /// number and its values by index. In the data file an entity is
    /// <code>&lt;Entity number="140012" Band="1" Preamp="True" ...&gt;&lt;Row index="0" value="-0.25"/&gt;...&lt;/Entity&gt;</code>
    /// with one attribute per parameter that is set. Numbers and parameters of every flatness file made so far are
    /// known to the static look-ups.
    /// </summary>
    public partial class FlatnessCalFile : BaseCalFile
    {
        private sealed class Entity
        {
            public int Number;
            public FlatnessParameters Parameters;
            public readonly global::System.Collections.Generic.SortedDictionary<int, double> Values = new global::System.Collections.Generic.SortedDictionary<int, double>();
        }

        private static readonly global::System.Collections.Generic.Dictionary<int, FlatnessParameters> s_ParametersByNumber = new global::System.Collections.Generic.Dictionary<int, FlatnessParameters>();
        private readonly global::System.Collections.Generic.List<Entity> m_Entities = new global::System.Collections.Generic.List<Entity>();

        public delegate void ItemChangedEventHandler(object sender, global::Keysight.Physics.FlatnessCalFileChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;

        /// <summary>The parameters of a path, by the names GetFlatnessData gives its arguments.</summary>
        public static FlatnessParameters GetEntityParameters(string attenType, bool preselector, bool pa, bool ac, bool lowBandSwitchOff, bool preselectorAbsent, int band, int atten, bool mechAttenBypass, bool fpSecondaryRf, global::Agilent.Physics.IFTypes ifType, bool lowNoisePA, int sMixingMode, int sIFFrequency)
        {
            FlatnessParameters parameters = GetAttenParameters(attenType, atten);
            parameters.Preselector = preselector;
            parameters.Preamp = pa;
            parameters.ACCoupling = ac;
            parameters.LowBandSwitchOff = lowBandSwitchOff;
            parameters.PreselectorAbsent = preselectorAbsent;
            parameters.Band = band;
            parameters.MechAttenBypass = mechAttenBypass;
            parameters.FpSecondaryRf = fpSecondaryRf;
            parameters.IFType = ifType;
            parameters.LowNoisePA = lowNoisePA;
            parameters.SMixingMode = (global::Keysight.Physics.UserSweepTypeEnum)sMixingMode;
            parameters.SIFFrequency = sIFFrequency;
            return parameters;
        }

        /// <summary>The parameters of an RF preselector path; flatnessSegmentAdjusted and option are not part of them.</summary>
        public static FlatnessParameters GetEntityParameters(string attenType, bool preselector, bool pa, bool ac, bool lowBandSwitchOff, bool preselectorAbsent, int band, int atten, bool flatnessSegmentAdjusted, bool option, global::Agilent.Physics.IFTypes ifType, bool lowNoisePA, bool rfPreselSecondInputSelected, bool rfPreselected, int rfPreselFilterPath)
        {
            FlatnessParameters parameters = GetAttenParameters(attenType, atten);
            parameters.Preselector = preselector;
            parameters.Preamp = pa;
            parameters.ACCoupling = ac;
            parameters.LowBandSwitchOff = lowBandSwitchOff;
            parameters.PreselectorAbsent = preselectorAbsent;
            parameters.Band = band;
            parameters.IFType = ifType;
            parameters.LowNoisePA = lowNoisePA;
            parameters.SecondRFInput = rfPreselSecondInputSelected;
            parameters.RFPreselected = rfPreselected;
            parameters.FilterPath = rfPreselFilterPath;
            return parameters;
        }

        /// <summary>An attenuator type of "elec" sets the electronic attenuator and its value, any other the
        /// mechanical attenuator's value.</summary>
        private static FlatnessParameters GetAttenParameters(string attenType, int atten)
        {
            FlatnessParameters parameters = new FlatnessParameters();
            parameters.EAtten = attenType == "elec";
            if (parameters.EAtten)
            {
                parameters.EAttenValue = atten;
            }
            else
            {
                parameters.MAttenValue = atten;
            }
            return parameters;
        }

        /// <summary>The parameters of the entity with this number, or null when no flatness file has it.</summary>
        public static FlatnessParameters GetParametersForNumber(int number)
        {
            lock (s_ParametersByNumber)
            {
                FlatnessParameters parameters;
                return s_ParametersByNumber.TryGetValue(number, out parameters) ? parameters : null;
            }
        }

        /// <summary>The number of the entity with these parameters, or -1 when no flatness file has it.</summary>
        public static int RfFlatnessToCalFileNumber(FlatnessParameters parameters)
        {
            lock (s_ParametersByNumber)
            {
                foreach (var entry in s_ParametersByNumber)
                {
                    if (SameParameters(entry.Value, parameters))
                    {
                        return entry.Key;
                    }
                }
            }
            return -1;
        }

        /// <summary>The values of the entity with these parameters, in index order; empty when there is none.</summary>
        public global::System.Collections.Generic.List<RFFlatnessValue> FlatnessEntityQuery(FlatnessParameters para)
        {
            var values = new global::System.Collections.Generic.List<RFFlatnessValue>();
            lock (m_Entities)
            {
                foreach (Entity entity in m_Entities)
                {
                    if (SameParameters(entity.Parameters, para))
                    {
                        foreach (var row in entity.Values)
                        {
                            values.Add(new RFFlatnessValue { Index = row.Key, Value = row.Value });
                        }
                        break;
                    }
                }
            }
            return values;
        }

        /// <summary>Sets the values of indices start..stop of the entity with this number from the array, and
        /// tells the change.</summary>
        public void SetFlatnessValueRange(int number, int start, int stop, double[] values)
        {
            lock (m_Entities)
            {
                Entity entity = m_Entities.Find(e => e.Number == number);
                if (entity == null)
                {
                    entity = new Entity { Number = number, Parameters = GetParametersForNumber(number) };
                    m_Entities.Add(entity);
                }
                for (int index = start; index <= stop; index++)
                {
                    entity.Values[index] = values[index - start];
                }
            }
            DoNotify();
        }

        /// <summary>Raises ItemChanged once for the file.</summary>
        public override void DoNotify()
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new global::Keysight.Physics.FlatnessCalFileChangedEventArgs());
            }
        }

        /// <summary>Two parameter sets are the same when every property with a public setter is equal.</summary>
        private static bool SameParameters(FlatnessParameters a, FlatnessParameters b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            foreach (global::System.Reflection.PropertyInfo property in typeof(FlatnessParameters).GetProperties())
            {
                if (property.GetSetMethod() != null && !Equals(property.GetValue(a, null), property.GetValue(b, null)))
                {
                    return false;
                }
            }
            return true;
        }

        internal override void ReadRows(global::System.Xml.Linq.XElement root)
        {
            lock (m_Entities)
            {
                foreach (global::System.Xml.Linq.XElement element in root.Elements("Entity"))
                {
                    Entity entity = new Entity { Number = (int?)element.Attribute("number") ?? 0, Parameters = ReadColumns<FlatnessParameters>(element) };
                    foreach (global::System.Xml.Linq.XElement row in element.Elements("Row"))
                    {
                        entity.Values[(int)row.Attribute("index")] = (double)row.Attribute("value");
                    }
                    m_Entities.Add(entity);
                    lock (s_ParametersByNumber)
                    {
                        s_ParametersByNumber[entity.Number] = entity.Parameters;
                    }
                }
            }
        }

        internal override void WriteRows(global::System.Xml.Linq.XElement root)
        {
            lock (m_Entities)
            {
                foreach (Entity entity in m_Entities)
                {
                    var element = new global::System.Xml.Linq.XElement("Entity", new global::System.Xml.Linq.XAttribute("number", entity.Number));
                    if (entity.Parameters != null)
                    {
                        WriteColumns(element, entity.Parameters);
                    }
                    foreach (var row in entity.Values)
                    {
                        element.Add(new global::System.Xml.Linq.XElement("Row", new global::System.Xml.Linq.XAttribute("index", row.Key), new global::System.Xml.Linq.XAttribute("value", ToText(row.Value))));
                    }
                    root.Add(element);
                }
            }
        }

        internal override void ClearRows()
        {
            lock (m_Entities) { m_Entities.Clear(); }
        }

        /// <summary>One table row per value: Number, Index, Value.</summary>
        internal override global::System.Data.DataTable ToDataTable()
        {
            var table = new global::System.Data.DataTable(FileName);
            table.Columns.Add("Number", typeof(int));
            table.Columns.Add("Index", typeof(int));
            table.Columns.Add("Value", typeof(double));
            lock (m_Entities)
            {
                foreach (Entity entity in m_Entities)
                {
                    foreach (var row in entity.Values)
                    {
                        table.Rows.Add(entity.Number, row.Key, row.Value);
                    }
                }
            }
            return table;
        }
    }
    /// <summary>
    /// The parameters of a flatness path: the front end state (attenuators, preselector, preamps, coupling, port,
    /// band, IF type, mixing mode) and the kind of flatness piece. Two parameter sets are equal when every value
    /// is equal, so they can key a table. A new set has no mixing mode (InvalidSweepType, IF frequency -1) and
    /// the default IF type WidebandIF1.
    /// </summary>
    public partial class FlatnessParameters
    {
        public FlatnessParameters()
        {
            IFType = global::Agilent.Physics.IFTypes.WidebandIF1;
            SMixingMode = global::Keysight.Physics.UserSweepTypeEnum.InvalidSweepType;
            SIFFrequency = -1;
        }
        /// <summary>A copy of the parameters.</summary>
        public FlatnessParameters(global::Agilent.SAPhysics.AlignData.FlatnessParameters parameters)
        {
            foreach (global::System.Reflection.PropertyInfo property in Settable)
            {
                property.SetValue(this, property.GetValue(parameters, null), null);
            }
        }
        /// <summary>The parameters of a signal route for a band: attenuators, coupling, port, switches and IF type from
        /// the route; the filter path of the RF preselector only when the route is RF preselected.</summary>
        public FlatnessParameters(global::Agilent.SAPhysics.AlignData.FlatnessSignalRouteConfig flatnessSignalPathConfig, int band, bool preamp, bool currentPreselectorState, bool currentPreSelectAbsentState, global::Keysight.Physics.UserSweepTypeEnum sMixingMode, int sIFFrequency)
        {
            EAtten = flatnessSignalPathConfig.EAtten;
            EAttenValue = flatnessSignalPathConfig.EAttenSetting;
            MAttenValue = flatnessSignalPathConfig.MAttenSetting;
            SAtten = flatnessSignalPathConfig.SAtten;
            SAttenValue = flatnessSignalPathConfig.SAttenSetting;
            ACCoupling = !flatnessSignalPathConfig.DCCoupling;
            Port = flatnessSignalPathConfig.Port;
            LowBandSwitchOff = flatnessSignalPathConfig.LowBandSwitchOff;
            MechAttenBypass = flatnessSignalPathConfig.MechAttenBypass;
            FpSecondaryRf = flatnessSignalPathConfig.FpSecondaryRf;
            AutoFeGainMode = flatnessSignalPathConfig.AutoFeGainMode;
            AutoFeGain = flatnessSignalPathConfig.AutoFeGain;
            IFType = flatnessSignalPathConfig.IfType;
            LowNoisePA = flatnessSignalPathConfig.UlnpEnabled;
            SecondRFInput = flatnessSignalPathConfig.RfPreselSecondInputSelected;
            RFPreselected = flatnessSignalPathConfig.RfPreselected;
            FilterPath = flatnessSignalPathConfig.RfPreselected ? (int)flatnessSignalPathConfig.RfPreselFilterPath : 0;
            Band = band;
            Preamp = preamp;
            Preselector = currentPreselectorState;
            PreselectorAbsent = currentPreSelectAbsentState;
            SMixingMode = sMixingMode;
            SIFFrequency = sIFFrequency;
        }
        public bool EAtten { get; set; }
        public bool Preselector { get; set; }
        public bool SAtten { get; set; }
        public global::Keysight.Physics.UserSweepTypeEnum SMixingMode { get; set; }
        public int SIFFrequency { get; set; }
        public bool LowNoisePA { get; set; }
        public bool LowBandSwitchOff { get; set; }
        public bool Preamp { get; set; }
        public bool MechAttenBypass { get; set; }
        public global::Agilent.Physics.IFTypes IFType { get; set; }
        public bool FpSecondaryRf { get; set; }
        public bool ACCoupling { get; set; }
        public int MAttenValue { get; set; }
        public global::Keysight.Physics.FlatnessTypes FlatnessType { get; set; }
        public bool AutoFeGainMode { get; set; }
        public int EAttenValue { get; set; }
        public int AutoFeGain { get; set; }
        public int SAttenValue { get; set; }
        public global::Agilent.Physics.SignalInput Port { get; set; }
        public bool Cache { get; set; }
        public int Band { get; set; }
        public bool PreselectorAbsent { get; set; }
        public bool SecondRFInput { get; set; }
        public bool RFPreselected { get; set; }
        public int FilterPath { get; set; }

        /// <summary>Whether the major path is the same: band, IF type and the path switches (everything but the
        /// attenuator values, coupling, port, piece kind and cache flag).</summary>
        public bool MajorEquals(global::Agilent.SAPhysics.AlignData.FlatnessParameters refParam)
        {
            return refParam != null && Band == refParam.Band && IFType == refParam.IFType && EAtten == refParam.EAtten
                && Preselector == refParam.Preselector && Preamp == refParam.Preamp && LowNoisePA == refParam.LowNoisePA
                && LowBandSwitchOff == refParam.LowBandSwitchOff && PreselectorAbsent == refParam.PreselectorAbsent
                && MechAttenBypass == refParam.MechAttenBypass && FpSecondaryRf == refParam.FpSecondaryRf
                && SecondRFInput == refParam.SecondRFInput && RFPreselected == refParam.RFPreselected && FilterPath == refParam.FilterPath
                && AutoFeGainMode == refParam.AutoFeGainMode && SAtten == refParam.SAtten && SMixingMode == refParam.SMixingMode
                && SIFFrequency == refParam.SIFFrequency;
        }

        public override bool Equals(object obj)
        {
            FlatnessParameters other = obj as FlatnessParameters;
            if (other == null)
            {
                return false;
            }
            foreach (global::System.Reflection.PropertyInfo property in Settable)
            {
                if (!Equals(property.GetValue(this, null), property.GetValue(other, null)))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (global::System.Reflection.PropertyInfo property in Settable)
            {
                object value = property.GetValue(this, null);
                hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
            }
            return hash;
        }

        private static global::System.Collections.Generic.IEnumerable<global::System.Reflection.PropertyInfo> Settable
        {
            get
            {
                foreach (global::System.Reflection.PropertyInfo property in typeof(FlatnessParameters).GetProperties())
                {
                    if (property.GetSetMethod() != null)
                    {
                        yield return property;
                    }
                }
            }
        }
    }
    public partial class FlatnessSignalRouteConfig
    {
        public bool EAtten { get; set; }
        public int EAttenSetting { get; set; }
        public int MAttenSetting { get; set; }
        public bool DCCoupling { get; set; }
        public global::Agilent.Physics.SignalInput Port { get; set; }
        public bool LowBandSwitchOff { get; set; }
        public bool RfPreselSecondInputSelected { get; set; }
        public bool RfPreselected { get; set; }
        public bool Presel { get; set; }
        public bool PreselectorAbsent { get; set; }
        public bool MechAttenBypass { get; set; }
        public bool SAtten { get; set; }
        public bool FpSecondaryRf { get; set; }
        public bool AutoFeGainMode { get; set; }
        public int AutoFeGain { get; set; }
        public global::Agilent.Physics.IFTypes IfType { get; set; }
        public bool UlnpEnabled { get; set; }
        public int SAttenSetting { get; set; }
        public global::Agilent.Physics.RFPresel_BandLockEnum RfPreselFilterPath { get; set; }
    }
    public partial class LoSegmentType
    {
        public static global::HADS.SegmentType Data { get; set; }
    }
    /// <summary>The cells of one frequency in the PAA cal data: 40 fields per frequency, in this order
    /// (frequency, band, DAC value, preamp on at 30 dB, preamp off at 0 to 70 dB in 2 dB steps).</summary>
    public partial class PAACalibrationDataFieldNumbers
    {
        public const int FREQUENCY = 0;
        public const int FREQUENCY_BAND = 1;
        public const int DAC_VALUE = 2;
        public const int PREAMP_ON_30dB = 3;
        public const int PREAMP_OFF_0dB = 4;
        public const int PREAMP_OFF_2dB = 5;
        public const int PREAMP_OFF_4dB = 6;
        public const int PREAMP_OFF_6dB = 7;
        public const int PREAMP_OFF_8dB = 8;
        public const int PREAMP_OFF_10dB = 9;
        public const int PREAMP_OFF_12dB = 10;
        public const int PREAMP_OFF_14dB = 11;
        public const int PREAMP_OFF_16dB = 12;
        public const int PREAMP_OFF_18dB = 13;
        public const int PREAMP_OFF_20dB = 14;
        public const int PREAMP_OFF_22dB = 15;
        public const int PREAMP_OFF_24dB = 16;
        public const int PREAMP_OFF_26dB = 17;
        public const int PREAMP_OFF_28dB = 18;
        public const int PREAMP_OFF_30dB = 19;
        public const int PREAMP_OFF_32dB = 20;
        public const int PREAMP_OFF_34dB = 21;
        public const int PREAMP_OFF_36dB = 22;
        public const int PREAMP_OFF_38dB = 23;
        public const int PREAMP_OFF_40dB = 24;
        public const int PREAMP_OFF_42dB = 25;
        public const int PREAMP_OFF_44dB = 26;
        public const int PREAMP_OFF_46dB = 27;
        public const int PREAMP_OFF_48dB = 28;
        public const int PREAMP_OFF_50dB = 29;
        public const int PREAMP_OFF_52dB = 30;
        public const int PREAMP_OFF_54dB = 31;
        public const int PREAMP_OFF_56dB = 32;
        public const int PREAMP_OFF_58dB = 33;
        public const int PREAMP_OFF_60dB = 34;
        public const int PREAMP_OFF_62dB = 35;
        public const int PREAMP_OFF_64dB = 36;
        public const int PREAMP_OFF_66dB = 37;
        public const int PREAMP_OFF_68dB = 38;
        public const int PREAMP_OFF_70dB = 39;
    }
    /// <summary>A mixer's phase corrections: (frequency in MHz, phase in degrees) pairs in ascending frequency.</summary>
    public partial class PhaseCorrections : global::System.Collections.Generic.List<global::System.Tuple<double, double>>
    {
    }
    public partial class PretuneFilterControl
    {
        public static ushort UseFastLockTable { get; set; }
    }
    public partial class PretuneRateState
    {
        public static ushort FloatTable { get; set; }
    }
    public partial class RFFlatnessValue
    {
        public int Index { get; set; }
        public double Value { get; set; }
    }
    public partial class SignalSource
    {
        public static global::Agilent.Physics.SignalInput RF { get; set; }
    }
    public partial class StepCalResult
    {
        public double[] Coefficients { get; set; }
        public double[] AuxData { get; set; }
        public double StepMagnitude { get; set; }
        public double Delay { get; set; }
    }

}
