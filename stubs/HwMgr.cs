// Stand-in for the host framework's hardware model manager (namespace HwMgr). It reads the
// instrument's devices file (plain XML, see example/devices.Example.xml) into latches (and IVI device entries) that keep
// what is written to them; no instrument is reached.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace HwMgr
{
    /// <summary>The framework's hardware model: the latches read from a devices file.</summary>
    public class HardwareManager
    {
        private static readonly HardwareManager s_Instance = new HardwareManager();
        private readonly List<global::HwMgr.Latches.Latch> m_Latches = new List<global::HwMgr.Latches.Latch>();
        private readonly List<global::HwMgr.Latches.EepromLatch> m_EepromLatches = new List<global::HwMgr.Latches.EepromLatch>();
        private readonly List<string> m_ErrorList = new List<string>();
        private readonly List<global::HwMgr.Devices.IviDevice> m_IviDevices = new List<global::HwMgr.Devices.IviDevice>();
        private readonly List<global::HwMgr.Devices.NonTransparentBridgeDevice> m_Bridges = new List<global::HwMgr.Devices.NonTransparentBridgeDevice>();
        private readonly List<global::HwMgr.Devices.CrfsSerialDevice> m_SerialDevices = new List<global::HwMgr.Devices.CrfsSerialDevice>();
        private readonly List<XElement> m_SourceEntries = new List<XElement>();
        private readonly List<XElement> m_InstrumentEntries = new List<XElement>();
        private readonly Dictionary<string, int[]> m_InstrumentWaveforms = new Dictionary<string, int[]>();
        private readonly List<global::HwMgr.Devices.DriverDevice> m_DriverDevices = new List<global::HwMgr.Devices.DriverDevice>();
        private byte[] m_SourceFlash;

        public static HardwareManager Instance { get { return s_Instance; } }

        /// <summary>The latches of the model built last.</summary>
        public IList<global::HwMgr.Latches.Latch> Latches { get { return m_Latches; } }

        /// <summary>The EEPROM latches (and JTAG ports) of the model built last.</summary>
        public IList<global::HwMgr.Latches.EepromLatch> EepromLatches { get { return m_EepromLatches; } }

        /// <summary>The signal source entries of the model built last (&lt;KnownSource/&gt; and &lt;Source/&gt;
        /// elements, read by the source driver library's stand-in).</summary>
        public IList<XElement> SourceEntries { get { return m_SourceEntries; } }

        /// <summary>The USB instruments of the model built last (&lt;UsbInstrument id serial address identity
        /// waveform&gt; with &lt;Setting name value/&gt; children), read by UsbScanner and the VISA stand-in.</summary>
        public IList<XElement> InstrumentEntries { get { return m_InstrumentEntries; } }

        /// <summary>The waveform words of the USB instrument at that VISA address (its waveform file), or none.</summary>
        public int[] InstrumentWaveform(string address)
        {
            int[] words;
            return address != null && m_InstrumentWaveforms.TryGetValue(address, out words) ? words : new int[0];
        }

        /// <summary>What the source board's flash holds from address 0 at the start (devices file &lt;Flash file/&gt;), or null (erased).</summary>
        public byte[] SourceFlash { get { return m_SourceFlash; } }

        /// <summary>Problems met while building the model.</summary>
        public IList<string> ErrorList { get { return m_ErrorList; } }

        /// <summary>
        /// Reads the devices file: &lt;Devices&gt; holds &lt;Latch name bytes elements address value
        /// stream float selectedBy selectMask/&gt; (selectedBy: a latch whose value picks the value read, given by
        /// &lt;Read select value/&gt; children; see Latch.SelectBy), &lt;EepromLatch name bytes header hardwareId text
        /// file/&gt; (text or file: the content it holds; hardwareId: the board id a header gives) and &lt;JtagPort
        /// name clock/&gt; elements (with &lt;Psoc idcode temperature/&gt; children: the PSoCs on its chain), the
        /// source board's flash content (&lt;Flash file/&gt;, SourceFlash), the bridges to embedded cards
        /// (&lt;BridgeDevice name suffix path/&gt; with &lt;Channel name file/&gt; children, GetPciDeviceExtension),
        /// the driver devices (&lt;DriverDevice path sourceLatch heldInterrupts/&gt; with &lt;Capture source
        /// samples whenLatch/&gt; children, GetDriverDevice) and the signal source entries (SourceEntries); the
        /// vendorId and deviceId attributes of a latch's parent element give its
        /// device's PCI identity. A missing or malformed file leaves an empty model and an entry in ErrorList.
        /// </summary>
        public void Build(string path, string[] options, bool simulated, global::Agilent.Test.Physics.HardwareDiscoveryRequirementsFactory requirementsFactory, int debugLevel)
        {
            m_Latches.Clear();
            m_EepromLatches.Clear();
            m_IviDevices.Clear();
            m_Bridges.Clear();
            m_SerialDevices.Clear();
            m_SourceEntries.Clear();
            m_InstrumentEntries.Clear();
            m_InstrumentWaveforms.Clear();
            m_DriverDevices.Clear();
            m_SourceFlash = null;
            m_ErrorList.Clear();
            XElement root;
            try
            {
                root = XDocument.Load(path).Root;
            }
            catch (Exception ex)
            {
                m_ErrorList.Add("HwMgr.HardwareManager.Build() - " + path + ": " + ex.Message);
                return;
            }
            var selected = new List<XElement>();
            foreach (XElement e in root.Descendants())
            {
                string name = (string)e.Attribute("name");
                if (e.Name.LocalName == "IviDevice")   // <IviDevice name suffix resource/>
                {
                    m_IviDevices.Add(new global::HwMgr.Devices.IviDevice { Name = name, Suffix = (string)e.Attribute("suffix") ?? "", DeviceResource = (string)e.Attribute("resource") });
                    continue;
                }
                if (e.Name.LocalName == "SerialDevice")   // <SerialDevice name suffix/>: a source board's serial bus
                {
                    m_SerialDevices.Add(new global::HwMgr.Devices.CrfsSerialDevice { Name = name, Suffix = (string)e.Attribute("suffix") ?? "" });
                    continue;
                }
                if (e.Name.LocalName == "BridgeDevice")   // <BridgeDevice name suffix path/>
                {
                    string suffix = (string)e.Attribute("suffix") ?? "";
                    var bridge = new global::HwMgr.Devices.NonTransparentBridgeDevice { Name = name, Suffix = suffix, Bound = true,
                        PathName = (string)e.Attribute("path") ?? @"\\.\" + name + suffix };
                    // <Channel name file/>: a channel on the bridge; a read gets the bytes of the file.
                    foreach (XElement c in e.Elements("Channel"))
                        if (c.Attribute("file") != null)
                            bridge.GetChannel((string)c.Attribute("name")).Put(ReadContent(path, (string)c.Attribute("file")) ?? new byte[0]);
                    m_Bridges.Add(bridge);
                    continue;
                }
                if (e.Name.LocalName == "DriverDevice")   // <DriverDevice path sourceLatch heldInterrupts><Capture source samples/></DriverDevice>
                {
                    var device = new global::HwMgr.Devices.DriverDevice((string)e.Attribute("path"));
                    device.HeldInterrupts = e.Attribute("heldInterrupts") == null ? 0u : (uint)ReadLong(e, "heldInterrupts");
                    device.SourceLatch = (string)e.Attribute("sourceLatch");
                    foreach (XElement capture in e.Elements("Capture"))
                        if (capture.Attribute("whenLatch") != null)
                            device.SetSamples(ReadInt(capture, "source", 0), (string)capture.Attribute("whenLatch"), ReadSamples(path, (string)capture.Attribute("samples")));
                        else
                            device.SetSamples(ReadInt(capture, "source", 0), ReadSamples(path, (string)capture.Attribute("samples")));
                    m_DriverDevices.Add(device);
                    continue;
                }
                if (e.Name.LocalName == "UsbInstrument")   // <UsbInstrument id serial address identity waveform><Setting name value/></UsbInstrument>
                {
                    m_InstrumentEntries.Add(e);
                    if (e.Attribute("waveform") != null)
                        m_InstrumentWaveforms[(string)e.Attribute("address") ?? ""] = ReadSamples(path, (string)e.Attribute("waveform"));
                    continue;
                }
                if (e.Name.LocalName == "Setting" && e.Parent != null && e.Parent.Name.LocalName == "UsbInstrument")
                    continue;
                if (e.Name.LocalName == "Flash")   // <Flash file/>: what the source board's flash holds from address 0
                {
                    m_SourceFlash = ReadContent(path, (string)e.Attribute("file"));
                    continue;
                }
                if (e.Name.LocalName == "KnownSource" || e.Name.LocalName == "Source")
                {
                    m_SourceEntries.Add(e);
                    continue;
                }
                if (e.Name.LocalName != "Latch" && e.Name.LocalName != "EepromLatch" && e.Name.LocalName != "JtagPort")
                    continue;
                if (string.IsNullOrEmpty(name))
                {
                    m_ErrorList.Add("HwMgr.HardwareManager.Build() - latch without a name in " + path);
                    continue;
                }
                if (GetLatch(name) != null || GetEepromLatch(name) != null)
                {
                    m_ErrorList.Add("HwMgr.HardwareManager.Build() - duplicate latch " + name);
                    continue;
                }
                int bytes = ReadInt(e, "bytes", 1);
                if (e.Name.LocalName == "JtagPort")
                {
                    // <Psoc idcode temperature/> children: the PSoCs on its chain, the first nearest TDI.
                    var devices = new List<global::HwMgr.Latches.PsocDevice>();
                    foreach (XElement d in e.Elements("Psoc"))
                        devices.Add(new global::HwMgr.Latches.PsocDevice((uint)ReadLong(d, "idcode"), ReadInt(d, "temperature", 25)));
                    m_EepromLatches.Add(new global::HwMgr.Latches.JtagPort(name, bytes, e.Attribute("clock") == null ? 1.0e6 : ReadLong(e, "clock"), devices));
                    continue;
                }
                if (e.Name.LocalName == "EepromLatch")
                {
                    var eeprom = new global::HwMgr.Latches.EepromLatch(name, bytes, (bool?)e.Attribute("header") ?? false);
                    eeprom.HardwareId = (string)e.Attribute("hardwareId") ?? "";
                    // The content it holds: text (ASCII) or the bytes of a file beside the devices file.
                    byte[] content = e.Attribute("text") != null ? System.Text.Encoding.ASCII.GetBytes((string)e.Attribute("text"))
                        : e.Attribute("file") != null ? ReadContent(path, (string)e.Attribute("file")) : null;
                    if (content != null && !eeprom.Set(content.Length, content, 0))
                        m_ErrorList.Add("HwMgr.HardwareManager.Build() - content larger than EEPROM latch " + name);
                    m_EepromLatches.Add(eeprom);
                    continue;
                }
                var latch = new global::HwMgr.Latches.Latch(name, bytes, ReadInt(e, "elements", 1), ReadInt(e, "address", 0),
                    (bool?)e.Attribute("stream") ?? false, (bool?)e.Attribute("float") ?? false);
                if (e.Attribute("value") != null)
                    latch.Set((ulong)ReadLong(e, "value"));
                if (e.Parent != null && e.Parent.Attribute("vendorId") != null && e.Parent.Attribute("deviceId") != null)
                    latch.DeviceIdentity = (uint)ReadLong(e.Parent, "vendorId") | ((uint)ReadLong(e.Parent, "deviceId") << 16);
                if (e.Attribute("selectedBy") != null)
                    selected.Add(e);
                m_Latches.Add(latch);
            }
            // selectedBy="latch": the latch reads the value its <Read select value/> child gives for the
            // value the selecting latch (declared anywhere in the file) holds, or with selectMask for
            // the last value written to it with a bit of the mask set.
            foreach (XElement e in selected)
            {
                var latch = GetLatch((string)e.Attribute("name"));
                var selectedBy = GetLatch((string)e.Attribute("selectedBy"));
                if (selectedBy == null)
                {
                    m_ErrorList.Add("HwMgr.HardwareManager.Build() - no latch " + (string)e.Attribute("selectedBy") + " selects " + latch.Name);
                    continue;
                }
                latch.SelectBy(selectedBy, e.Attribute("selectMask") == null ? 0 : (ulong)ReadLong(e, "selectMask"));
                foreach (XElement read in e.Elements("Read"))
                    latch.SetSelected((ulong)ReadLong(read, "select"), (ulong)ReadLong(read, "value"));
            }
        }

        private byte[] ReadContent(string devicesPath, string file)
        {
            try
            {
                return File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(devicesPath)), file));
            }
            catch (Exception ex)
            {
                m_ErrorList.Add("HwMgr.HardwareManager.Build() - " + file + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>The 32-bit words of a text file beside the devices file (signed or unsigned decimal,
        /// or 0x hex, separated by white space or commas; a line from '#' on is a comment).</summary>
        private int[] ReadSamples(string devicesPath, string file)
        {
            byte[] content = ReadContent(devicesPath, file);
            if (content == null)
                return new int[0];
            var samples = new List<int>();
            foreach (string line in System.Text.Encoding.ASCII.GetString(content).Split('\n'))
            {
                string text = line.Contains('#') ? line.Substring(0, line.IndexOf('#')) : line;
                foreach (string item in text.Split(new[] { ' ', '\t', '\r', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    samples.Add(item.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? (int)uint.Parse(item.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                        : (int)(uint)long.Parse(item, CultureInfo.InvariantCulture));
            }
            return samples.ToArray();
        }

        private static int ReadInt(XElement e, string attribute, int defaultValue)
        {
            return e.Attribute(attribute) == null ? defaultValue : (int)ReadLong(e, attribute);
        }

        private static long ReadLong(XElement e, string attribute)
        {
            string text = ((string)e.Attribute(attribute)).Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return long.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return long.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>Releases every latch that waits on a control call.</summary>
        public void AbortIO()
        {
            foreach (var latch in m_Latches)
                latch.Cancel();
        }

        /// <summary>The latch of that name, or null.</summary>
        public global::HwMgr.Latches.Latch GetLatch(string name)
        {
            return m_Latches.Find(l => l.Name == name);
        }

        /// <summary>The IVI device of that name and hardware suffix in the model, or null.</summary>
        public global::HwMgr.Devices.IviDevice GetIviDevice(string name, string suffix)
        {
            return m_IviDevices.Find(d => d.Name == name && d.Suffix == (suffix ?? ""));
        }

        /// <summary>The EEPROM latch of that name, or null.</summary>
        public global::HwMgr.Latches.EepromLatch GetEepromLatch(string name)
        {
            return m_EepromLatches.Find(l => l.Name == name);
        }

        /// <summary>The bridge extension (or serial bus device) of the named PCI device that the devices file lists, or null.</summary>
        public global::HwMgr.Devices.HardwareDevice GetPciDeviceExtension(string name, string suffix)
        {
            return (global::HwMgr.Devices.HardwareDevice)m_Bridges.Find(d => d.Name == name && d.Suffix == (suffix ?? ""))
                ?? m_SerialDevices.Find(d => d.Name == name && d.Suffix == (suffix ?? ""));
        }

        /// <summary>The driver device of that path in the model, or null.</summary>
        public global::HwMgr.Devices.DriverDevice GetDriverDevice(string path)
        {
            return m_DriverDevices.Find(d => string.Equals(d.Path, path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The named PCI device: a bridge of the devices file (its ExtensionInfo), else none (null).</summary>
        public global::HwMgr.Devices.PciDevice GetPciDevice(string name, string suffix)
        {
            var bridge = m_Bridges.Find(d => d.Name == name && d.Suffix == (suffix ?? ""));
            return bridge == null ? null : new global::HwMgr.Devices.PciDevice { ExtensionInfo = bridge };
        }

        /// <summary>The device file of the named device: that of a bridge the devices file lists, else none (null).</summary>
        public string GetDevicePathName(string name, string suffix)
        {
            global::HwMgr.Devices.NonTransparentBridgeDevice bridge = m_Bridges.Find(d => d.Name == name && d.Suffix == (suffix ?? ""));
            return bridge == null ? null : bridge.PathName;
        }

        /// <summary>The bridge whose device file is path, or null.</summary>
        public global::HwMgr.Devices.NonTransparentBridgeDevice GetBridgeByPath(string path)
        {
            return m_Bridges.Find(d => string.Equals(d.PathName, path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The headers of the EEPROM latches that carry one.</summary>
        public List<global::HwMgr.Devices.ManagedEepromHeader> GetEepromHeaders()
        {
            var headers = new List<global::HwMgr.Devices.ManagedEepromHeader>();
            foreach (var latch in m_EepromLatches)
                if (latch.IsHeader)
                    headers.Add(new global::HwMgr.Devices.ManagedEepromHeader(ParseEeHeader(latch)) { HardwareIdString = latch.HardwareId });
            return headers;
        }

        /// <summary>The header text held in an EEPROM latch: its bytes up to the first zero.</summary>
        public static string ParseEeHeader(global::HwMgr.Latches.EepromLatch latch)
        {
            byte[] data = new byte[latch.NumBytes];
            latch.Get(data.Length, data, 0);
            int end = Array.IndexOf(data, (byte)0);
            return System.Text.Encoding.ASCII.GetString(data, 0, end < 0 ? data.Length : end);
        }
    }
}

namespace HwMgr
{
    /// <summary>
    /// The USB bus scan: the attached USB instruments of the model (devices file &lt;UsbInstrument id serial/&gt;),
    /// by their vendor/product id string (e.g. "VID_1234&amp;PID_5678"). An id with none attached is not a key.
    /// </summary>
    public partial class UsbScanner
    {
        private static readonly UsbScanner s_Instance = new UsbScanner();
        public static UsbScanner Instance { get { return s_Instance; } }

        public Dictionary<string, List<global::Agilent.Physics.Device.UsbDevice>> Devices
        {
            get
            {
                var devices = new Dictionary<string, List<global::Agilent.Physics.Device.UsbDevice>>();
                foreach (XElement e in HardwareManager.Instance.InstrumentEntries)
                {
                    string id = (string)e.Attribute("id") ?? "";
                    if (!devices.ContainsKey(id))
                        devices[id] = new List<global::Agilent.Physics.Device.UsbDevice>();
                    devices[id].Add(new global::HwMgr.Devices.InstrumentUSBDevice { ID = (string)e.Attribute("serial") });
                }
                return devices;
            }
        }
    }

    public partial class HardwareManagerException : global::System.Exception
    {
    }
    public partial class HardwareRequiredAttribute : global::System.Attribute
    {
    }
    public partial class OverlapInfo<T> : global::HwMgr.OverlapInfoBase
    {
        public void SetupBuffer(T[] data, T offset) { }
        public global::HwMgr.SafePinnedObject PinnedDataBuffer { get; set; }
        public void ClearOverlap() { }
        public bool WaitForCompletion { get; set; }
        public void CleanupBuffer() { }
        public T[] Data { get; set; }
        /// <summary>Signalled when the overlapped call completes (manual reset).</summary>
        public global::System.Threading.EventWaitHandle WaitHandle { get; set; } = new global::System.Threading.ManualResetEvent(false);
    }
    public partial class OverlapInfoBase
    {
        public void ClearOverlap() { }
    }
    /// <summary>A buffer (or value) handed to a driver call: Target, with Length elements from Offset.</summary>
    public partial class SafePinnedObject
    {
        public SafePinnedObject(uint target, int length, int offset) { Target = target; Length = length; Offset = offset; }
        public SafePinnedObject(object target, int length, int offset) { Target = target; Length = length; Offset = offset; }
        public SafePinnedObject(byte[] target, int length, int offset) { Target = target; Length = length; Offset = offset; }
        public SafePinnedObject(int target) { Target = target; }
        public SafePinnedObject(sbyte[] buffer) { Target = buffer; }
        public SafePinnedObject(object target, object length, object innerLowerBound) { Target = target; }
        public SafePinnedObject(uint target) { Target = target; }
        public SafePinnedObject(object target) { Target = target; }
        public SafePinnedObject() { }
        /// <summary>The pinned object; a driver call that gives back a value (a status) writes it here.</summary>
        public object Target { get; internal set; }
        public int Length { get; }
        public int Offset { get; }
    }

}
