// Stand-in for the host framework: the types of namespace Agilent.Physics.Device that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.Device
{
    public partial class DspResampleCoef
    {
        public DspResampleCoef(global::System.Type arg0) { }
        /// <summary>The resampling factor (input points per output point) of the last Setup.</summary>
        public double Factor { get; private set; } = 1.0;
        public void Setup(double fs, bool arg1, object complexResampling) { Factor = fs; }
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
    /// <summary>
    /// A session to a SCPI instrument by its VISA address: the USB instruments of the devices file
    /// (&lt;UsbInstrument address identity waveform&gt; with &lt;Setting name value/&gt; children). The instrument
    /// keeps what a command sets ("HEADER value") and a query ("HEADER?") reads it back; headers match
    /// without case and leading colon, so a long and a mixed-case form are one setting (short forms are
    /// not expanded). "*RST" brings back the devices file's settings, "*IDN?" gives its identity. A block
    /// query of words gives the instrument's waveform words (16-bit), as many as the setting
    /// "ACQUIRE:POINTS" says, again from the first when they run out. A query of a setting the
    /// instrument does not have fails, as an unanswered query times out. An address the devices file
    /// does not list cannot be opened.
    /// </summary>
    public partial class VisaInstrument : global::System.IDisposable
    {
        private readonly global::System.Xml.Linq.XElement m_Entry;
        private readonly global::System.Collections.Generic.Dictionary<string, string> m_Settings = new global::System.Collections.Generic.Dictionary<string, string>();

        public VisaInstrument(string address)
        {
            Address = address;
            m_Entry = global::System.Linq.Enumerable.FirstOrDefault(global::HwMgr.HardwareManager.Instance.InstrumentEntries, e => (string)e.Attribute("address") == address);
            if (m_Entry == null)
                throw new global::System.IO.IOException("VISA: resource not found: " + address);
            Reset();
        }
        public VisaInstrument() { }

        /// <summary>The VISA address of the session.</summary>
        public string Address { get; }
        /// <summary>The commands sent, oldest first.</summary>
        public global::System.Collections.Generic.List<string> Commands { get; } = new global::System.Collections.Generic.List<string>();
        public bool Disposed { get; private set; }

        private static string Key(string header) { return header.Trim().TrimStart(':').ToUpperInvariant(); }

        private void Reset()
        {
            m_Settings.Clear();
            foreach (var setting in m_Entry.Elements("Setting"))
                m_Settings[Key((string)setting.Attribute("name"))] = (string)setting.Attribute("value");
        }

        public void Dispose() { Disposed = true; }
        public void DoCommand(string command)
        {
            Commands.Add(command);
            string text = command.Trim();
            int space = text.IndexOf(' ');
            if (space > 0)
                m_Settings[Key(text.Substring(0, space))] = text.Substring(space + 1).Trim();
            else if (Key(text) == "*RST")
                Reset();
        }
        private string Query(string query)
        {
            Commands.Add(query);
            string key = Key(query.Trim().TrimEnd('?'));
            if (key == "*IDN")
                return (string)m_Entry.Attribute("identity") ?? "";
            string value;
            if (!m_Settings.TryGetValue(key, out value))
                throw new global::System.TimeoutException("VISA: no answer to " + query);
            return value;
        }
        public global::System.Text.StringBuilder DoQueryString(string query) { return new global::System.Text.StringBuilder(Query(query)); }
        public double DoQueryNumber(string query) { return double.Parse(Query(query), global::System.Globalization.CultureInfo.InvariantCulture); }
        public void DoQueryIEEEBlock_Words(string query, out short[] wfData)
        {
            Commands.Add(query);
            int[] words = global::HwMgr.HardwareManager.Instance.InstrumentWaveform(Address);
            string points;
            int count = m_Settings.TryGetValue("ACQUIRE:POINTS", out points) ? (int)double.Parse(points, global::System.Globalization.CultureInfo.InvariantCulture) : words.Length;
            wfData = new short[words.Length == 0 ? 0 : count];
            for (int i = 0; i < wfData.Length; i++)
                wfData[i] = (short)words[i % words.Length];
        }
    }

}
