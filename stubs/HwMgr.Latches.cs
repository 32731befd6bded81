// Stand-in for the host framework's latch layer (namespace HwMgr.Latches): a latch is a block of
// memory that keeps what is written to it and reads it back; no instrument is reached.
using System;
using System.Threading;

namespace HwMgr.Latches
{
    /// <summary>
    /// A model latch of NumElements elements of NumBytes bytes each (a continuous data stream is
    /// one block of NumBytes bytes). Scalar writes go to element 0 and are cut to its width.
    /// </summary>
    public class Latch
    {
        private readonly byte[] m_Data;
        private readonly int m_Address;
        private readonly object m_Sync = new object();
        private int m_PendingWrites;
        private bool m_Cancelled;

        public Latch(string name, int numBytes, int numElements, int address, bool continuousDataStream, bool usesFloatingPointValues)
        {
            Name = name;
            NumBytes = numBytes;
            NumElements = numElements;
            m_Address = address;
            ContinuousDataStream = continuousDataStream;
            UsesFloatingPointValues = usesFloatingPointValues;
            m_Data = new byte[continuousDataStream ? numBytes : numBytes * Math.Max(1, numElements)];
        }

        public string Name { get; }
        public int NumBytes { get; }
        public int NumElements { get; }
        /// <summary>The PCI identity of the latch's device (vendor id in the low 16 bits, device id in the
        /// high 16), from the vendorId and deviceId attributes of its Device element; 0 when not given.</summary>
        public uint DeviceIdentity { get; set; }
        public bool ContinuousDataStream { get; }
        public bool UsesFloatingPointValues { get; }
        public bool Lock { get; set; }

        private int Width { get { return ContinuousDataStream ? 1 : NumBytes; } }

        private bool Write(int index, ulong value, int width)
        {
            lock (m_Sync)
            {
                int offset = index * width;
                if (index < 0 || offset + width > m_Data.Length)
                    return false;
                for (int i = 0; i < width; i++)
                    m_Data[offset + i] = (byte)(value >> (8 * i));
                m_PendingWrites++;
                Monitor.PulseAll(m_Sync);
                return true;
            }
        }

        private bool Read(int index, out ulong value, int width)
        {
            value = 0;
            lock (m_Sync)
            {
                int offset = index * width;
                if (index < 0 || offset + width > m_Data.Length)
                    return false;
                for (int i = 0; i < width && i < 8; i++)
                    value |= (ulong)m_Data[offset + i] << (8 * i);
                return true;
            }
        }

        /// <summary>The latch whose value selects the value this latch reads and keeps (devices file:
        /// selectedBy), or null: a scalar write is kept for the selection of the moment and a scalar read
        /// gives the value kept for it, or the latch's own value when none is kept.</summary>
        public Latch SelectedBy { get; set; }
        private readonly System.Collections.Generic.Dictionary<ulong, ulong> m_Selected = new System.Collections.Generic.Dictionary<ulong, ulong>();

        /// <summary>Keeps value as the one this latch reads while its selecting latch holds selection.</summary>
        public void SetSelected(ulong selection, ulong value)
        {
            int width = Math.Min(8, ContinuousDataStream ? m_Data.Length : NumBytes);
            lock (m_Sync) { m_Selected[selection] = width >= 8 ? value : value & ((1UL << (8 * width)) - 1); }
        }

        private bool WriteScalar(ulong value)
        {
            if (SelectedBy == null)
                return Write(0, value, Math.Min(8, ContinuousDataStream ? m_Data.Length : NumBytes));
            SelectedBy.ReadScalar(out ulong selection);
            SetSelected(selection, value);
            return true;
        }

        private bool ReadScalar(out ulong value)
        {
            if (SelectedBy != null)
            {
                SelectedBy.ReadScalar(out ulong selection);
                lock (m_Sync)
                    if (m_Selected.TryGetValue(selection, out value))
                        return true;
            }
            return Read(0, out value, Math.Min(8, ContinuousDataStream ? m_Data.Length : NumBytes));
        }

        public bool Set(byte value) { return WriteScalar(value); }
        public bool Set(ushort value) { return WriteScalar(value); }
        public bool Set(uint value) { return WriteScalar(value); }
        public bool Set(int value) { return WriteScalar((uint)value); }
        public bool Set(ulong value) { return WriteScalar(value); }
        public bool SetFloating(float value) { return WriteScalar(BitConverter.SingleToUInt32Bits(value)); }
        public bool SetFloating(double value) { return WriteScalar(BitConverter.DoubleToUInt64Bits(value)); }

        public bool Get(ref byte value) { bool ok = ReadScalar(out ulong v); value = (byte)v; return ok; }
        public bool Get(ref ushort value) { bool ok = ReadScalar(out ulong v); value = (ushort)v; return ok; }
        public bool Get(ref uint value) { bool ok = ReadScalar(out ulong v); value = (uint)v; return ok; }
        public bool Get(ref int value) { bool ok = ReadScalar(out ulong v); value = (int)v; return ok; }
        public bool Get(ref ulong value) { return ReadScalar(out value); }
        public bool GetFloating(ref float value) { bool ok = ReadScalar(out ulong v); value = BitConverter.UInt32BitsToSingle((uint)v); return ok; }
        public bool GetFloating(ref double value) { bool ok = ReadScalar(out ulong v); value = BitConverter.UInt64BitsToDouble(v); return ok; }

        private bool SetRange(int count, Func<int, ulong> item, int size, uint start)
        {
            int width = ContinuousDataStream ? size : NumBytes;
            for (int i = 0; i < count; i++)
                if (!Write((int)start + i, item(i), width))
                    return false;
            return true;
        }

        private bool GetRange(int count, Action<int, ulong> item, int size, uint start)
        {
            int width = ContinuousDataStream ? size : NumBytes;
            for (int i = 0; i < count; i++)
            {
                if (!Read((int)start + i, out ulong v, width))
                    return false;
                item(i, v);
            }
            return true;
        }

        public bool Set(int count, byte[] buffer, uint start) { return SetRange(count, i => buffer[i], 1, start); }
        public bool Set(int count, ushort[] buffer, uint start) { return SetRange(count, i => buffer[i], 2, start); }
        public bool Set(int count, uint[] buffer, uint start) { return SetRange(count, i => buffer[i], 4, start); }
        public bool Set(int count, ulong[] buffer, uint start) { return SetRange(count, i => buffer[i], 8, start); }
        public bool Get(int count, byte[] buffer, uint start) { return GetRange(count, (i, v) => buffer[i] = (byte)v, 1, start); }
        public bool Get(int count, ushort[] buffer, uint start) { return GetRange(count, (i, v) => buffer[i] = (ushort)v, 2, start); }
        public bool Get(int count, uint[] buffer, uint start) { return GetRange(count, (i, v) => buffer[i] = (uint)v, 4, start); }
        public bool Get(int count, ulong[] buffer, uint start) { return GetRange(count, (i, v) => buffer[i] = v, 8, start); }
        public bool Get(byte[] buffer) { return Get(buffer.Length, buffer, 0); }
        public bool Get(ushort[] buffer) { return Get(buffer.Length, buffer, 0); }
        public bool Get(uint[] buffer) { return Get(buffer.Length, buffer, 0); }
        public bool Get(ulong[] buffer) { return Get(buffer.Length, buffer, 0); }

        /// <summary>
        /// Control calls: 0 gives the address, 1 the size code (0: 1 byte, 1: 2 bytes, 2: 4 bytes,
        /// 4: 8 bytes); the queue-off code releases a waiting call. Others succeed with 0.
        /// </summary>
        public int Ctrl(int function)
        {
            switch (function)
            {
                case 0: return m_Address;
                case 1: return NumBytes >= 8 ? 4 : NumBytes >= 4 ? 2 : NumBytes >= 2 ? 1 : 0;
                case global::Agilent.Physics.Logging.SrqnCmdCodes.Off_Queue_Active: Cancel(); return 0;
                default: return 0;
            }
        }

        /// <summary>
        /// Control calls with data: 0 waits for the next write to this latch (until the model's waits
        /// are aborted) and gives the value written, 0 when one came; 3 reads the value back,
        /// the wait code waits up to data milliseconds (negative: no limit) for a write to this
        /// latch and gives 0 when one came, the identify code gives the device's PCI identity.
        /// Others succeed with 0 and leave data alone.
        /// </summary>
        public int Ctrl(int function, ref ulong data)
        {
            switch (function)
            {
                case 0:
                    int result = WaitForWrite(-1);
                    if (result == 0)
                        ReadScalar(out data);
                    return result;
                case 3: ReadScalar(out data); return 0;
                case global::Agilent.Physics.Logging.SyncIoCmdCodes.SyncIo_Identify_Device: data = DeviceIdentity; return 0;
                case global::Agilent.Physics.Logging.SrqnCmdCodes.Read_Wait_Pending_LastShot: return WaitForWrite((int)data);
                default: return Ctrl(function);
            }
        }

        private int WaitForWrite(int milliseconds)
        {
            lock (m_Sync)
            {
                if (m_PendingWrites == 0 && !m_Cancelled)
                    Monitor.Wait(m_Sync, milliseconds < 0 ? Timeout.Infinite : milliseconds);
                if (m_Cancelled || m_PendingWrites == 0)
                    return 1;
                m_PendingWrites = 0;
                return 0;
            }
        }

        internal void Cancel()
        {
            lock (m_Sync)
            {
                m_Cancelled = true;
                Monitor.PulseAll(m_Sync);
            }
        }
    }

    /// <summary>An EEPROM latch: NumBytes bytes of memory read and written by range. It comes erased:
    /// every byte reads 0xFF until it is written; a header latch reads an empty (zero) header.</summary>
    public class EepromLatch
    {
        private readonly byte[] m_Data;

        public EepromLatch(string name, int numBytes, bool isHeader)
        {
            Name = name;
            NumBytes = numBytes;
            IsHeader = isHeader;
            m_Data = new byte[numBytes];
            for (int i = 0; i < m_Data.Length && !isHeader; i++)
                m_Data[i] = 0xFF;
        }

        public string Name { get; }
        public int NumBytes { get; }
        public bool IsHeader { get; }

        public virtual bool Set(int count, byte[] buffer, int start)
        {
            if (start < 0 || count < 0 || start + count > m_Data.Length || count > buffer.Length)
                return false;
            Buffer.BlockCopy(buffer, 0, m_Data, start, count);
            return true;
        }

        public virtual bool Get(int count, byte[] buffer, int start)
        {
            if (start < 0 || count < 0 || start + count > m_Data.Length || count > buffer.Length)
                return false;
            Buffer.BlockCopy(m_Data, start, buffer, 0, count);
            return true;
        }

        /// <summary>Control calls reach the device's programming port; none is modelled, all succeed with 0.</summary>
        public virtual int Ctrl(int function) { return 0; }

        public virtual int Ctrl(int function, ref object data) { return 0; }
    }

    /// <summary>
    /// A JTAG port driven through an EEPROM latch (devices file: &lt;JtagPort name clock/&gt;, clock the TCK
    /// rate in Hz). The third argument of Set and Get is the number of bits to clock, not a start position.
    /// No device sits on the chain: TDO is wired back to TDI, so a capture (Get) gives back the bits it
    /// shifted out. Every transfer is kept, in order, in Shifted.
    /// </summary>
    public class JtagPort : EepromLatch
    {
        private readonly System.Collections.Generic.List<JtagTransfer> m_Shifted = new System.Collections.Generic.List<JtagTransfer>();

        public JtagPort(string name, int numBytes, double clock) : base(name, numBytes, false)
        {
            Clock = clock;
        }

        /// <summary>The TCK rate in Hz.</summary>
        public double Clock { get; }

        /// <summary>The transfers made through the port, in order.</summary>
        public System.Collections.Generic.IList<JtagTransfer> Shifted { get { return m_Shifted; } }

        private bool Keep(string call, int count, byte[] buffer, int bits)
        {
            if (count < 0 || count > buffer.Length || bits < 0)
                return false;
            byte[] data = new byte[count];
            Buffer.BlockCopy(buffer, 0, data, 0, count);
            lock (m_Shifted) { m_Shifted.Add(new JtagTransfer(call, bits, data)); }
            return true;
        }

        /// <summary>Clocks out bits of the count bytes of buffer.</summary>
        public override bool Set(int count, byte[] buffer, int bits) { return Keep("Set", count, buffer, bits); }

        /// <summary>Clocks out bits of the count bytes of buffer and reads what comes back on TDO into
        /// buffer: the same bits, as TDO is wired to TDI.</summary>
        public override bool Get(int count, byte[] buffer, int bits) { return Keep("Get", count, buffer, bits); }

        /// <summary>Running (40) or dropping (41) the queued blocks and any other call without data succeed
        /// with 0.</summary>
        public override int Ctrl(int function)
        {
            lock (m_Shifted) { m_Shifted.Add(new JtagTransfer("Ctrl " + function, 0, new byte[0])); }
            return 0;
        }

        /// <summary>
        /// Control calls with data: 1 gives the TCK clocks that a wait of data seconds takes; 33, 34 and 35
        /// give the bytes that a queued block of data steps or bytes takes (an 8-byte header, the byte and bit
        /// lengths, then the payload); 36 reserves data bytes of queue and gives that number. A block of bytes
        /// (TMS steps sent now or blocks queued) is kept in Shifted and succeeds with 0.
        /// </summary>
        public override int Ctrl(int function, ref object data)
        {
            byte[] block = data as byte[];
            if (block != null)
            {
                Keep("Ctrl " + function, block.Length, block, 0);
                return 0;
            }
            switch (function)
            {
                case 1: return (int)Math.Ceiling(Convert.ToDouble(data) * Clock);
                case 33:
                case 34:
                case 35: return 8 + Convert.ToInt32(data);
                case 36: return Convert.ToInt32(data);
                default: return 0;
            }
        }
    }

    /// <summary>One transfer through a JTAG port: the call, the bits clocked and the bytes given.</summary>
    public class JtagTransfer
    {
        public JtagTransfer(string call, int bits, byte[] data)
        {
            Call = call;
            Bits = bits;
            Data = data;
        }

        public string Call { get; }
        public int Bits { get; }
        public byte[] Data { get; }

        public override string ToString()
        {
            return Call + " " + Bits + " bits: " + BitConverter.ToString(Data).Replace('-', ' ');
        }
    }
}
