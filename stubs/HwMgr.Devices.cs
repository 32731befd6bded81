// Stand-in for the host framework's device layer (namespace HwMgr.Devices): the instrument's
// devices are not reached; these types carry what the model read from its devices file, and a
// bridge to an embedded card carries bytes between the host's end and the card's end.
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
        public double TriggerDelay { get; set; }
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
    /// <summary>
    /// The PCIe bridge (NTB) to an embedded card: named byte channels and two data FIFOs that carry
    /// what one end writes to the other end. The host's end is the calls src/ makes; the card's end
    /// (CardChannel, CardWrite, CardRead, CardExit, CardWriteData, CardReadData) is played by
    /// whoever stands in for the card (a test, or the example host from a script). Nothing answers
    /// by itself: a read waits for bytes the card's end wrote, until its timeout (-1: none) or its
    /// abort event.
    /// </summary>
    public partial class NonTransparentBridgeDevice : global::HwMgr.Devices.HardwareDevice
    {
        private readonly global::System.Collections.Generic.Dictionary<string, NonTransparentBridgeChannel.State> m_Channels = new global::System.Collections.Generic.Dictionary<string, NonTransparentBridgeChannel.State>();
        private readonly NonTransparentBridgeChannel.State[] m_DataFifos = { new NonTransparentBridgeChannel.State("data0"), new NonTransparentBridgeChannel.State("data1") };
        private readonly NonTransparentBridgeChannel.State m_WriteFifo = new NonTransparentBridgeChannel.State("write");
        private NonTransparentBridgeChannel m_Channel;

        /// <summary>Whether the card's driver is bound: true for a bridge that the devices file lists.</summary>
        public bool Bound { get; set; }
        /// <summary>The device's name and board suffix in the devices file.</summary>
        public string Name { get; set; }
        public string Suffix { get; set; }
        /// <summary>The device file a session opens the bridge by.</summary>
        public string PathName { get; set; }
        /// <summary>The messages written to the device's own channel (Channel), oldest first.</summary>
        public global::System.Collections.Generic.List<byte[]> Written { get; } = new global::System.Collections.Generic.List<byte[]>();

        /// <summary>The device's own command channel.</summary>
        public NonTransparentBridgeChannel Channel
        {
            get { lock (m_Channels) return m_Channel ?? (m_Channel = new NonTransparentBridgeChannel(this, GetState(""), false)); }
        }

        /// <summary>Opens the named channel (a name of bytes ends at its first zero). Each open is a new handle on it.</summary>
        public NonTransparentBridgeChannel OpenNewChannel(string name, bool overlapped)
        {
            lock (m_Channels)
            {
                NonTransparentBridgeChannel.State state = GetState(name);
                state.HostHandles++;
                return new NonTransparentBridgeChannel(this, state, true);
            }
        }
        public NonTransparentBridgeChannel OpenNewChannel(byte[] name, bool overlapped)
        {
            int end = global::System.Array.IndexOf(name, (byte)0);
            return OpenNewChannel(global::System.Text.Encoding.ASCII.GetString(name, 0, end < 0 ? name.Length : end), overlapped);
        }

        private readonly global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<byte>> m_WrittenByName =
            new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.List<byte>>();
        /// <summary>The named channel as the card's end sees it (made on first use), whether the host opened it or not.</summary>
        public NamedChannel GetChannel(string name)
        {
            return new NamedChannel(this, name);
        }
        /// <summary>
        /// A named channel seen from the card's end: Put gives the host bytes to read, Written is all
        /// the host ever wrote on a channel of that name, in order.
        /// </summary>
        public partial class NamedChannel
        {
            private readonly NonTransparentBridgeDevice m_Device;
            private readonly string m_Name;
            internal NamedChannel(NonTransparentBridgeDevice device, string name) { m_Device = device; m_Name = name; }
            public global::System.Collections.Generic.List<byte> Written { get { return m_Device.WrittenOn(m_Name); } }
            public void Put(byte[] data) { m_Device.CardChannel(m_Name).CardWrite(data); }
        }
        internal global::System.Collections.Generic.List<byte> WrittenOn(string name)
        {
            lock (m_WrittenByName)
            {
                global::System.Collections.Generic.List<byte> written;
                if (!m_WrittenByName.TryGetValue(name, out written))
                    m_WrittenByName[name] = written = new global::System.Collections.Generic.List<byte>();
                return written;
            }
        }

        /// <summary>The card's end of the named channel (opened by the host or not yet).</summary>
        public NonTransparentBridgeChannel CardChannel(string name)
        {
            return new NonTransparentBridgeChannel(this, GetState(name), false);
        }

        internal NonTransparentBridgeChannel.State GetState(string name)
        {
            lock (m_Channels)
            {
                NonTransparentBridgeChannel.State state;
                if (!m_Channels.TryGetValue(name, out state))
                    m_Channels.Add(name, state = new NonTransparentBridgeChannel.State(name));
                return state;
            }
        }

        /// <summary>A channel the host closed all its handles on is gone: a later open of its name is a new channel.</summary>
        internal void Close(NonTransparentBridgeChannel.State state)
        {
            lock (m_Channels)
            {
                if (--state.HostHandles > 0)
                    return;
                NonTransparentBridgeChannel.State current;
                if (m_Channels.TryGetValue(state.Name, out current) && current == state)
                    m_Channels.Remove(state.Name);
                state.Closed = true;
            }
        }

        /// <summary>Sends length bytes of data to the card on the channel.</summary>
        public bool WriteToDevice(NonTransparentBridgeChannel channel, byte[] data, int length, int msTimeout = -1, global::System.Threading.WaitHandle waitEvent = null)
        {
            if (channel == null)
                return false;
            byte[] message = new byte[length];
            global::System.Buffer.BlockCopy(data, 0, message, 0, length);
            if (channel.Shared == GetState(""))
                lock (Written) Written.Add(message);
            global::System.Collections.Generic.List<byte> written = WrittenOn(channel.Name);
            lock (written) written.AddRange(message);
            channel.Shared.ToCard.Add(message);
            return true;
        }

        /// <summary>
        /// Reads bytes the card sent on the channel into data: length bytes (fill), or at least one
        /// and up to length. False when they do not come within msTimeout or the abort event is set.
        /// </summary>
        public bool ReadFromDevice(NonTransparentBridgeChannel channel, byte[] data, int length, int msTimeout, global::System.Threading.WaitHandle abortEvent = null, bool fill = true)
        {
            if (channel == null)
                return false;
            byte[] bytes = channel.Shared.ToHost.Take(fill ? length : 1, length, msTimeout, abortEvent);
            if (bytes == null)
                return false;
            global::System.Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
            return true;
        }

        /// <summary>Sends an out-of-band value (e.g. end of message) to the card on the channel.</summary>
        public void WriteIobToDevice(NonTransparentBridgeChannel channel, int value, int msTimeout)
        {
            lock (channel.Shared.OutOfBand)
                channel.Shared.OutOfBand.Add(value);
        }

        /// <summary>Discards the bytes the card sent on the channel that the host has not read.</summary>
        public void DrainChannel(NonTransparentBridgeChannel channel)
        {
            channel.Shared.ToHost.Take(0, int.MaxValue, 0, null);
        }

        /// <summary>Control calls on a channel: AvailDataControl gives the number of bytes the card sent that wait to be read.</summary>
        public bool DeviceControl(NonTransparentBridgeChannel channel, uint controlCode, object inBuffer, int inLength, uint[] outBuffer, int outLength, out uint bytesReturned, int msTimeout)
        {
            bytesReturned = 0;
            if (channel == null || controlCode != global::NativeWrapper.IoControlCodes.AvailDataControl)
                return false;
            outBuffer[0] = (uint)channel.Shared.ToHost.Count;
            bytesReturned = 4;
            return true;
        }

        /// <summary>
        /// Reads length elements of the data FIFO (0 or 1) that the card filled. A timeout throws
        /// TimeoutException, a set wait (abort) event AbortException.
        /// </summary>
        public void ReadData<T>(int channel, global::System.ArraySegment<T> data, int length, int msTimeout, global::System.Threading.EventWaitHandle waitEvent) where T : struct
        {
            int size = global::System.Runtime.InteropServices.Marshal.SizeOf<T>();
            byte[] bytes = TakeData(channel, length * size, msTimeout, waitEvent);
            global::System.Buffer.BlockCopy(bytes, 0, data.Array, data.Offset * size, bytes.Length);
        }
        public void ReadData(int channel, global::System.IntPtr data, int length, int msTimeout, global::System.Threading.EventWaitHandle waitEvent)
        {
            byte[] bytes = TakeData(channel, length * 4, msTimeout, waitEvent);
            global::System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data, bytes.Length);
        }
        /// <summary>Discards length 32-bit words of the data FIFO.</summary>
        public void FlushData(int channel, int length, int msTimeout, global::System.Threading.EventWaitHandle waitEvent)
        {
            TakeData(channel, length * 4, msTimeout, waitEvent);
        }
        /// <summary>The number of bytes waiting in the data FIFO.</summary>
        public uint DataAvail(int channel, int msTimeout, global::System.Threading.EventWaitHandle waitEvent)
        {
            return (uint)m_DataFifos[channel].ToHost.Count;
        }
        /// <summary>Sends length 32-bit words to the card's write FIFO.</summary>
        public void WriteData(int[] data, int length, int msTimeout, global::System.Threading.EventWaitHandle waitEvent)
        {
            byte[] bytes = new byte[length * 4];
            global::System.Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            m_WriteFifo.ToCard.Add(bytes);
        }

        private byte[] TakeData(int channel, int count, int msTimeout, global::System.Threading.WaitHandle waitEvent)
        {
            bool aborted;
            byte[] bytes = m_DataFifos[channel].ToHost.Take(count, count, msTimeout, waitEvent, out aborted);
            if (bytes == null)
                throw aborted ? (global::System.Exception)new global::Agilent.CommonBaseband.HWControl.AbortException() : new global::Agilent.CommonBaseband.HWControl.TimeoutException();
            return bytes;
        }

        /// <summary>The card's end: puts 32-bit words into the data FIFO (0 or 1) for the host to read.</summary>
        public void CardWriteData(int channel, int[] words)
        {
            byte[] bytes = new byte[words.Length * 4];
            global::System.Buffer.BlockCopy(words, 0, bytes, 0, bytes.Length);
            m_DataFifos[channel].ToHost.Add(bytes);
        }
        /// <summary>The card's end: the words the host wrote to the write FIFO (taken).</summary>
        public int[] CardReadData()
        {
            byte[] bytes = m_WriteFifo.ToCard.Take(0, int.MaxValue, 0, null);
            int[] words = new int[bytes.Length / 4];
            global::System.Buffer.BlockCopy(bytes, 0, words, 0, words.Length * 4);
            return words;
        }

        /// <summary>Checks the link to the card; the bridge carries nothing for it.</summary>
        public void Ping(int msTimeout) { }
        /// <summary>A delay the card runs among buffered commands; it does not hold the host.</summary>
        public void Wait(uint microSeconds) { }
        public void SetAbortDelay(int milliseconds) { }
        /// <summary>Brings the device's data channel back in step after a capture; the channels here never leave it.</summary>
        public void ResyncChannel(bool force) { }

        /// <summary>
        /// A handle on a channel of the bridge. Fd is the handle's file: a pipe of the operating system
        /// that gets a copy of the bytes the card sent that wait unread when Fd is first asked for and
        /// of all it sends after (an invalid handle where the system has no such file).
        /// </summary>
        public partial class NonTransparentBridgeChannel : global::System.IDisposable
        {
            private static readonly global::System.Collections.Generic.Dictionary<global::Microsoft.Win32.SafeHandles.SafeFileHandle, NonTransparentBridgeChannel> s_ByFd =
                new global::System.Collections.Generic.Dictionary<global::Microsoft.Win32.SafeHandles.SafeFileHandle, NonTransparentBridgeChannel>();
            private readonly bool m_ClosesChannel;

            internal NonTransparentBridgeChannel(NonTransparentBridgeDevice device, State state, bool closesChannel)
            {
                Device = device;
                Shared = state;
                m_ClosesChannel = closesChannel;
            }

            /// <summary>A further handle on the channel whose file is fd.</summary>
            public NonTransparentBridgeChannel(global::Microsoft.Win32.SafeHandles.SafeFileHandle fd)
            {
                NonTransparentBridgeChannel channel = FromFd(fd);
                if (channel == null)
                    throw new global::System.ArgumentException("no bridge channel has this file", "fd");
                Device = channel.Device;
                Shared = channel.Shared;
            }

            /// <summary>The handle whose file is fd, or null.</summary>
            public static NonTransparentBridgeChannel FromFd(object fd)
            {
                NonTransparentBridgeChannel channel = null;
                var handle = fd as global::Microsoft.Win32.SafeHandles.SafeFileHandle;
                if (handle != null)
                    lock (s_ByFd) s_ByFd.TryGetValue(handle, out channel);
                return channel;
            }

            public NonTransparentBridgeDevice Device { get; }
            internal State Shared { get; }
            public string Name { get { return Shared.Name; } }

            public global::Microsoft.Win32.SafeHandles.SafeFileHandle Fd
            {
                get
                {
                    global::Microsoft.Win32.SafeHandles.SafeFileHandle fd = Shared.OpenFile();
                    lock (s_ByFd) s_ByFd[fd] = this;
                    return fd;
                }
            }

            /// <summary>The card's end: puts bytes into the channel for the host.</summary>
            public void CardWrite(byte[] data) { Shared.ToHost.Add(data); Shared.CopyToFile(data); }
            public void CardWrite(string text) { CardWrite(global::System.Text.Encoding.ASCII.GetBytes(text)); }
            /// <summary>The card's end: the bytes the host sent (all that wait, at least one), or null when none come within msTimeout.</summary>
            public byte[] CardRead(int msTimeout) { return Shared.ToCard.Take(1, int.MaxValue, msTimeout, null); }
            /// <summary>The card's end: the command behind the channel exits with status; a waiting exec control completes.</summary>
            public void CardExit(int status) { Shared.Exit(status); }
            /// <summary>The card's end: the number of bytes it sent that the host has not read.</summary>
            public int Unread { get { return Shared.ToHost.Count; } }
            /// <summary>Whether the host closed the channel.</summary>
            public bool IsClosed { get { return Shared.Closed; } }
            /// <summary>The out-of-band values the host sent on the channel, oldest first.</summary>
            public global::System.Collections.Generic.List<int> OutOfBand { get { return Shared.OutOfBand; } }

            private bool m_Disposed;

            /// <summary>Closes the handle; the host's last open handle on a channel closes the channel.</summary>
            public void Dispose()
            {
                if (m_ClosesChannel && Device != null && !m_Disposed)
                    Device.Close(Shared);
                m_Disposed = true;
            }

            /// <summary>What a channel holds: the bytes each way, the out-of-band values and the exit of its command.</summary>
            internal sealed class State
            {
                public State(string name) { Name = name; }
                public string Name { get; }
                public ByteQueue ToCard { get; } = new ByteQueue();
                public ByteQueue ToHost { get; } = new ByteQueue();
                public global::System.Collections.Generic.List<int> OutOfBand { get; } = new global::System.Collections.Generic.List<int>();
                public global::System.Threading.ManualResetEvent Exited { get; } = new global::System.Threading.ManualResetEvent(false);
                public int ExitStatus { get; private set; }
                public bool Closed { get; set; }
                public int HostHandles { get; set; }
                private global::Microsoft.Win32.SafeHandles.SafeFileHandle m_File;
                private global::System.IO.Pipes.AnonymousPipeServerStream m_FileWriter;

                public void Exit(int status)
                {
                    ExitStatus = status;
                    Exited.Set();
                }

                /// <summary>The channel's file: the read end of a pipe (asynchronous), made on first use.</summary>
                public global::Microsoft.Win32.SafeHandles.SafeFileHandle OpenFile()
                {
                    lock (this)
                    {
                        if (m_File == null)
                        {
                            try
                            {
                                m_FileWriter = new global::System.IO.Pipes.AnonymousPipeServerStream(global::System.IO.Pipes.PipeDirection.Out);
                                m_File = global::System.IO.File.OpenHandle("/proc/self/fd/" + m_FileWriter.ClientSafePipeHandle.DangerousGetHandle(),
                                    global::System.IO.FileMode.Open, global::System.IO.FileAccess.Read, global::System.IO.FileShare.ReadWrite, global::System.IO.FileOptions.Asynchronous);
                                m_FileWriter.DisposeLocalCopyOfClientHandle();
                                byte[] waiting = ToHost.Waiting;
                                m_FileWriter.Write(waiting, 0, waiting.Length);
                            }
                            catch (global::System.Exception)
                            {
                                m_FileWriter = null;
                                m_File = new global::Microsoft.Win32.SafeHandles.SafeFileHandle(new global::System.IntPtr(-1), false);
                            }
                        }
                        return m_File;
                    }
                }

                public void CopyToFile(byte[] data)
                {
                    lock (this)
                        if (m_FileWriter != null)
                            m_FileWriter.Write(data, 0, data.Length);
                }
            }

            /// <summary>Bytes in order; a taker waits for them, or for a pending read (IOSession) that it serves.</summary>
            internal sealed class ByteQueue
            {
                private readonly global::System.Collections.Generic.List<byte> m_Bytes = new global::System.Collections.Generic.List<byte>();
                private readonly global::System.Collections.Generic.List<global::System.Action> m_Pending = new global::System.Collections.Generic.List<global::System.Action>();

                public int Count { get { lock (this) return m_Bytes.Count; } }
                /// <summary>The bytes that wait to be taken, left in place.</summary>
                public byte[] Waiting { get { lock (this) return m_Bytes.ToArray(); } }

                public void Add(byte[] data)
                {
                    global::System.Action[] pending;
                    lock (this)
                    {
                        m_Bytes.AddRange(data);
                        global::System.Threading.Monitor.PulseAll(this);
                        pending = m_Pending.ToArray();
                        m_Pending.Clear();
                    }
                    foreach (global::System.Action serve in pending)
                        serve();
                }

                /// <summary>Calls serve once bytes are there (at once when they are).</summary>
                public void WhenData(global::System.Action serve)
                {
                    lock (this)
                    {
                        if (m_Bytes.Count == 0)
                        {
                            m_Pending.Add(serve);
                            return;
                        }
                    }
                    serve();
                }

                public void Forget(global::System.Action serve) { lock (this) m_Pending.Remove(serve); }

                public byte[] Take(int atLeast, int atMost, int msTimeout, global::System.Threading.WaitHandle abortEvent)
                {
                    bool aborted;
                    return Take(atLeast, atMost, msTimeout, abortEvent, out aborted);
                }

                /// <summary>Takes up to atMost bytes once at least atLeast are there; null on timeout (-1: none) or abort.</summary>
                public byte[] Take(int atLeast, int atMost, int msTimeout, global::System.Threading.WaitHandle abortEvent, out bool aborted)
                {
                    aborted = false;
                    global::System.DateTime end = global::System.DateTime.UtcNow.AddMilliseconds(msTimeout);
                    lock (this)
                    {
                        while (m_Bytes.Count < atLeast)
                        {
                            if (abortEvent != null && abortEvent.WaitOne(0))
                            {
                                aborted = true;
                                return null;
                            }
                            int wait = msTimeout < 0 ? 50 : (int)global::System.Math.Min(50, (end - global::System.DateTime.UtcNow).TotalMilliseconds);
                            if (wait <= 0)
                                return null;
                            global::System.Threading.Monitor.Wait(this, wait);
                        }
                        int count = global::System.Math.Min(atMost, m_Bytes.Count);
                        byte[] bytes = m_Bytes.GetRange(0, count).ToArray();
                        m_Bytes.RemoveRange(0, count);
                        return bytes;
                    }
                }
            }
        }
    }
    /// <summary>
    /// A device file that a driver session opens by its path (a &lt;DriverDevice path sourceLatch
    /// heldInterrupts/&gt; element of the devices file, with &lt;Capture source samples whenLatch/&gt;
    /// children). A read of its capture memory gives the samples of the capture source that the latch
    /// SourceLatch selects (Samples when none are given for it) in order, from the first again when
    /// they run out; zeros when it has none. A capture with a whenLatch (a signal that the code
    /// switches in, e.g. a cal signal) takes the place of its source's samples while that latch
    /// reads non-zero. Its interrupts come as soon as they are waited for, i.e.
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

        private readonly global::System.Collections.Generic.Dictionary<int, global::System.Collections.Generic.KeyValuePair<string, int[]>> m_LatchCaptures = new global::System.Collections.Generic.Dictionary<int, global::System.Collections.Generic.KeyValuePair<string, int[]>>();

        /// <summary>Hands in the samples that one capture source gives while the latch latchName reads non-zero.</summary>
        public void SetSamples(int source, string latchName, int[] samples) { m_LatchCaptures[source] = new global::System.Collections.Generic.KeyValuePair<string, int[]>(latchName, samples); }

        /// <summary>The samples a capture of the selected source gives (source 0 on a device without a
        /// source latch).</summary>
        public int[] CurrentSamples
        {
            get
            {
                global::HwMgr.Latches.Latch latch = SourceLatch == null ? null : global::HwMgr.HardwareManager.Instance.GetLatch(SourceLatch);
                uint source = 0;
                if (latch != null)
                    latch.Get(ref source);
                int[] samples;
                global::System.Collections.Generic.KeyValuePair<string, int[]> latchCapture;
                uint switchedIn = 0;
                global::HwMgr.Latches.Latch when = m_LatchCaptures.TryGetValue((int)source, out latchCapture) ? global::HwMgr.HardwareManager.Instance.GetLatch(latchCapture.Key) : null;
                if (when != null)
                    when.Get(ref switchedIn);
                if (switchedIn != 0)
                    return latchCapture.Value;
                return (latch != null || SourceLatch == null) && m_Captures.TryGetValue((int)source, out samples) ? samples : Samples;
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
