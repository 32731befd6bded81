// Stand-in for the host framework's device layer (namespace HwMgr.Devices): the instrument's
// devices are not reached; these types carry what the model read from its devices file.
namespace HwMgr.Devices
{
    /// <summary>The identification header held in an assembly's EEPROM.</summary>
    public class ManagedEepromHeader
    {
        public ManagedEepromHeader(string headerString)
        {
            HeaderString = headerString;
        }

        public string HeaderString { get; }

        /// <summary>The board's hardware id (e.g. "0056.00..."), as the header gives it; empty when unknown.</summary>
        public string HardwareIdString { get; set; } = "";

        /// <summary>The assembly (part) name the header gives; empty when unknown.</summary>
        public string AssemblyName { get; set; } = "";
    }
}

namespace HwMgr.Devices
{
    /// <summary>A source board's serial bus device: it keeps the lock handle it shares with the source API (zero: none).</summary>
    public partial class CrfsSerialDevice : global::HwMgr.Devices.HardwareDevice
    {
        public void SetLockHandle(nint lockHandle) { LockHandle = lockHandle; }
        public nint LockHandle { get; private set; }
        /// <summary>The device's name and board suffix in the devices file.</summary>
        public string Name { get; set; }
        public string Suffix { get; set; }
    }
    public partial class Device
    {
    }
    public partial class HardwareDevice : global::HwMgr.Devices.Device
    {
    }
    public partial class IDriverAdapter
    {
        public float TriggerDelay { get; set; }
        public void TriggerSourceAuto() { }
        public void TriggerSourceExternal(int inputPort, int arg1, double levelRatioDefault, object triggerSlopeNeg) { }
        public void TriggerSourceIFMag(int arg0, double trigLevel, global::Keysight.Physics.IVIDriverAdapter.TriggerSlopeEnum slope) { }
    }
    public partial class InstrumentUSBDevice : global::Agilent.Physics.Device.UsbDevice
    {
        public string ID { get; set; }
    }
    public partial class IviDevice
    {
        public string Name { get; set; }
        public string Suffix { get; set; }
        public object DeviceResource { get; set; }
    }
    public partial class NonTransparentBridgeDevice : global::HwMgr.Devices.HardwareDevice
    {
        public bool Bound { get; set; }
        public void ReadData<T>(int channel, global::System.ArraySegment<T> data, int length, int msTimeout, global::System.Threading.EventWaitHandle waitEvent) { }
        public void ReadData(int channel, global::System.IntPtr data, int length, int msTimeout, global::System.Threading.EventWaitHandle waitEvent) { }
        public void FlushData(int channel, int length, int msTimeout, global::System.Threading.EventWaitHandle waitEvent) { }
        public void WriteData(int[] data, int length, int msTimeout, global::System.Threading.EventWaitHandle waitEvent) { }
        public void Ping(int arg0) { }
        public uint DataAvail(int channel, int msTimeout, global::System.Threading.EventWaitHandle waitEvent) { return default; }
        public void Wait(uint arg0) { }
        /// <summary>The device's name and board suffix in the devices file.</summary>
        public string Name { get; set; }
        public string Suffix { get; set; }
        /// <summary>The messages written to the device, oldest first.</summary>
        public global::System.Collections.Generic.List<byte[]> Written { get; } = new global::System.Collections.Generic.List<byte[]>();
        private readonly global::System.Collections.Generic.Dictionary<string, NamedChannel> m_NamedChannels = new global::System.Collections.Generic.Dictionary<string, NamedChannel>();
        /// <summary>The channel of that name on the bridge (made on first use).</summary>
        public NamedChannel GetChannel(string name)
        {
            lock (m_NamedChannels)
            {
                NamedChannel channel;
                if (!m_NamedChannels.TryGetValue(name, out channel))
                    m_NamedChannels[name] = channel = new NamedChannel();
                return channel;
            }
        }
        /// <summary>
        /// A named channel to the far end of the bridge: it keeps the bytes written to it, and a read
        /// gets the bytes put in for it (by the devices file or a test), in order.
        /// </summary>
        public partial class NamedChannel
        {
            private readonly global::System.Collections.Generic.Queue<byte> m_ToRead = new global::System.Collections.Generic.Queue<byte>();
            public global::System.Collections.Generic.List<byte> Written { get; } = new global::System.Collections.Generic.List<byte>();
            public void Write(byte[] data, int offset, int count)
            {
                lock (Written)
                    for (int i = 0; i < count; i++)
                        Written.Add(data[offset + i]);
            }
            public void Put(byte[] data)
            {
                lock (m_ToRead)
                {
                    foreach (byte b in data)
                        m_ToRead.Enqueue(b);
                    global::System.Threading.Monitor.PulseAll(m_ToRead);
                }
            }
            /// <summary>Takes up to count bytes into data, waiting up to msTimeout (-1: no limit) for the first; the number taken.</summary>
            public int Take(byte[] data, int offset, int count, int msTimeout)
            {
                lock (m_ToRead)
                {
                    if (m_ToRead.Count == 0)
                        global::System.Threading.Monitor.Wait(m_ToRead, msTimeout);
                    int n = 0;
                    while (n < count && m_ToRead.Count > 0)
                        data[offset + n++] = m_ToRead.Dequeue();
                    return n;
                }
            }
        }
        public void WriteToDevice(object eventChannel, byte[] data, int length, int msTimeout, object waitEvent)
        {
            byte[] message = new byte[length];
            global::System.Buffer.BlockCopy(data, 0, message, 0, length);
            lock (Written) Written.Add(message);
        }
        public bool ReadFromDevice(object lclEvent, byte[] data, int length, int arg3, object arg4, bool arg5) { return default; }
        public global::HwMgr.Devices.NonTransparentBridgeDevice.NonTransparentBridgeChannel OpenNewChannel(object arg0, bool arg1) { return default; }
        public void WriteIobToDevice(object eventChannel, int arg1, int arg2) { }
        public void DrainChannel(object eventChannel) { }
        public string PathName { get; set; }
        public bool WriteToDevice(object shellChannel, byte[] cmdBuffer, int len) { return default; }
        public bool WriteToDevice(object cmdChannel, byte[] data, int length, int msTimeout) { return default; }
        public bool ReadFromDevice(object channel, byte[] data, int length, int msTimeout) { return false; }
        public bool DeviceControl(object channel, object availDataControl, object arg2, int arg3, uint[] numBytesBuf, int arg5, out uint bytesReturned, int timeOut) { bytesReturned = default; return default; }
        public object Channel { get; set; }
        public void SetAbortDelay(int arg0) { }
        /// <summary>Brings the device's data channel back in step after a capture; force does so even when it looks settled.</summary>
        public void ResyncChannel(bool force) { }
        public bool ReadFromDevice(object channel, byte[] sendBuffer, int arg2, int arg3, object abortEvent) { return default; }
        public partial class NonTransparentBridgeChannel : global::System.IDisposable
        {
            public void Dispose() { }
            public global::Microsoft.Win32.SafeHandles.SafeFileHandle Fd { get; set; }
            public NonTransparentBridgeChannel(object fd) { }
            public NonTransparentBridgeChannel() { }
        }
    }
    /// <summary>
    /// A device file that a driver session opens by its path (a &lt;DriverDevice path sourceLatch
    /// heldInterrupts/&gt; element of the devices file, with &lt;Capture source samples/&gt; children).
    /// A read of its capture memory gives the samples of the capture source that the latch
    /// SourceLatch selects (Samples when none are given for it) in order, from the first again when
    /// they run out; zeros when it has none. Its interrupts come as soon as they are waited for, i.e.
    /// the instrument triggers and finishes its capture at once, except those whose bits (of the
    /// wait's input word) are in HeldInterrupts: these never come.
    /// </summary>
    public class DriverDevice
    {
        private readonly global::System.Collections.Generic.Dictionary<int, int[]> m_Captures = new global::System.Collections.Generic.Dictionary<int, int[]>();
        public DriverDevice(string path) { Path = path; }
        public string Path { get; }
        /// <summary>The samples of any capture source that has none of its own.</summary>
        public int[] Samples { get; set; } = new int[0];
        /// <summary>The name of the latch whose value is the capture source; null: none.</summary>
        public string SourceLatch { get; set; }
        public uint HeldInterrupts { get; set; }

        /// <summary>Hands in the samples of one capture source.</summary>
        public void SetSamples(int source, int[] samples) { m_Captures[source] = samples; }

        /// <summary>The samples a capture of the selected source gives.</summary>
        public int[] CurrentSamples
        {
            get
            {
                global::HwMgr.Latches.Latch latch = SourceLatch == null ? null : global::HwMgr.HardwareManager.Instance.GetLatch(SourceLatch);
                uint source = 0;
                if (latch != null)
                    latch.Get(ref source);
                int[] samples;
                return latch != null && m_Captures.TryGetValue((int)source, out samples) ? samples : Samples;
            }
        }

        /// <summary>Copies count samples into buffer from offset, as one capture.</summary>
        public void Read(int[] buffer, int offset, int count)
        {
            int[] samples = CurrentSamples ?? new int[0];
            for (int i = 0; i < count && offset + i < buffer.Length; i++)
                buffer[offset + i] = samples.Length == 0 ? 0 : samples[i % samples.Length];
        }
    }
    public partial class PciDevice
    {
        public object ExtensionInfo { get; set; }
    }

}
