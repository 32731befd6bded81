// Stand-in for the host framework's latch layer (namespace HwMgr.Latches): a latch is a block of
// memory that keeps what is written to it and reads it back (a latch selected by another reads the value kept for that latch's value,
// or for the mode last written to it); no instrument is reached.
using System;
using System.Linq;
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

        /// <summary>Raised after a scalar write, with the value written (a latch selected through a mask follows it).</summary>
        private event Action<ulong> Written;

        /// <summary>The latch whose value selects the value this latch reads and keeps (devices file:
        /// selectedBy), or null: a scalar write is kept for the selection of the moment and a scalar read
        /// gives the value kept for it, or the latch's own value when none is kept.</summary>
        public Latch SelectedBy { get; private set; }
        private readonly System.Collections.Generic.Dictionary<ulong, ulong> m_Selected = new System.Collections.Generic.Dictionary<ulong, ulong>();
        private ulong m_SelectMask;
        private ulong m_MaskedSelection;

        /// <summary>Has selectedBy select this latch's value. With a mask (devices file: selectMask) the
        /// selection is the last value written to selectedBy with a bit of the mask set, masked (a board's
        /// debug capture of the mode last selected); other writes leave it as it is.</summary>
        public void SelectBy(Latch selectedBy, ulong mask)
        {
            SelectedBy = selectedBy;
            m_SelectMask = mask;
            if (mask != 0)
                selectedBy.Written += written => { if ((written & mask) != 0) m_MaskedSelection = written & mask; };
        }

        private ulong Selection()
        {
            ulong selection = m_MaskedSelection;
            if (m_SelectMask == 0)
                SelectedBy.ReadScalar(out selection);
            return selection;
        }

        /// <summary>Keeps value as the one this latch reads while its selecting latch holds selection.</summary>
        public void SetSelected(ulong selection, ulong value)
        {
            int width = Math.Min(8, ContinuousDataStream ? m_Data.Length : NumBytes);
            lock (m_Sync) { m_Selected[selection] = width >= 8 ? value : value & ((1UL << (8 * width)) - 1); }
        }

        private bool WriteScalar(ulong value)
        {
            bool ok = true;
            if (SelectedBy == null)
                ok = Write(0, value, Math.Min(8, ContinuousDataStream ? m_Data.Length : NumBytes));
            else
                SetSelected(Selection(), value);
            if (ok && Written != null)
                Written(value);
            return ok;
        }

        private bool ReadScalar(out ulong value)
        {
            if (SelectedBy != null)
            {
                ulong selection = Selection();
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
        /// <summary>The hardware id of the board whose header this is (devices file: hardwareId); empty when not given.</summary>
        public string HardwareId { get; set; } = "";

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
    /// rate in Hz, with the devices on its chain as children, the first nearest TDI). The third argument of
    /// Set and Get is the number of bits to clock, not a start position. With no device on the chain TDO is
    /// wired back to TDI, so a capture (Get) gives back the bits it shifted out and nothing is clocked.
    /// Every transfer is kept, in order, in Shifted.
    /// </summary>
    public class JtagPort : EepromLatch
    {
        private readonly System.Collections.Generic.List<JtagTransfer> m_Shifted = new System.Collections.Generic.List<JtagTransfer>();
        private readonly System.Collections.Generic.List<byte[]> m_Queue = new System.Collections.Generic.List<byte[]>();

        public JtagPort(string name, int numBytes, double clock, System.Collections.Generic.IList<PsocDevice> devices) : base(name, numBytes, false)
        {
            Clock = clock;
            Devices = devices;
        }

        /// <summary>The TCK rate in Hz.</summary>
        public double Clock { get; }

        /// <summary>The devices on the chain, the first nearest TDI; none: TDO is wired to TDI.</summary>
        public System.Collections.Generic.IList<PsocDevice> Devices { get; }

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

        /// <summary>One TCK through the chain: each device takes the TDO of the one before it; gives the last one's TDO.</summary>
        private int ClockChain(int tms, int tdi)
        {
            foreach (PsocDevice device in Devices)
                tdi = device.Clock(tms, tdi);
            return tdi;
        }

        /// <summary>Clocks bits of the dataBytes bytes at offset (the last byte's bit 0 first) with tms, the
        /// last bit with lastTms; gives the TDO bits in the same places.</summary>
        private byte[] Shift(byte[] data, int offset, int dataBytes, int bits, int tms, int lastTms)
        {
            byte[] tdo = new byte[dataBytes];
            for (int bit = 0; bit < bits; bit++)
            {
                int index = dataBytes - 1 - bit / 8;
                int tdi = (data[offset + index] >> (bit % 8)) & 1;
                tdo[index] |= (byte)(ClockChain(bit == bits - 1 ? lastTms : tms, tdi) << (bit % 8));
            }
            return tdo;
        }

        /// <summary>
        /// Clocks a request of count bytes: the data bytes of bits bits, then the TMS level of those clocks
        /// (3 high, 1 low); when the request has two bytes more, they come first and are one more clock after
        /// the data (its TDI bit, its TMS level). A capture puts the TDO bits in their places.
        /// </summary>
        private void Scan(byte[] buffer, int count, int bits, bool capture)
        {
            int dataBytes = (bits + 7) / 8;
            int exit = count - dataBytes - 1 == 2 ? 2 : 0;
            if (Devices.Count == 0 || count < exit + dataBytes + 1)
                return;
            int tms = buffer[exit + dataBytes] == 3 ? 1 : 0;
            byte[] tdo = Shift(buffer, exit, dataBytes, bits, tms, tms);
            int exitTdo = exit == 2 ? ClockChain(buffer[1] == 3 ? 1 : 0, buffer[0] & 1) : 0;
            if (capture)
            {
                Buffer.BlockCopy(tdo, 0, buffer, exit, dataBytes);
                if (exit == 2)
                    buffer[0] = (byte)exitTdo;
            }
        }

        /// <summary>Clocks TMS steps (a count, then 3 for high or 1 for low each) with TDI low.</summary>
        private void Steps(byte[] steps)
        {
            for (int i = 1; i <= steps[0] && i < steps.Length; i++)
                ClockChain(steps[i] == 3 ? 1 : 0, 0);
        }

        /// <summary>Runs a queued block: 37 TMS steps; 38 and 39 an 8-byte header (byte and bit lengths) and
        /// the payload, 38 a scan whose last bit leaves the shift state, 39 a request as Set takes it.</summary>
        private void Run(byte[] block)
        {
            if (block[0] == 37)
            {
                Steps(block.Skip(1).ToArray());
                return;
            }
            int bytes = BitConverter.ToInt32(block, 1), bits = BitConverter.ToInt32(block, 5);
            if (bytes < (bits + 7) / 8 || block.Length < 9 + bytes)
                return;
            if (block[0] == 38)
                Shift(block, 9, bytes, bits, 0, 1);
            else
                Scan(block.Skip(9).ToArray(), bytes, bits, false);
        }

        /// <summary>Clocks out bits of the count bytes of buffer.</summary>
        public override bool Set(int count, byte[] buffer, int bits)
        {
            if (!Keep("Set", count, buffer, bits))
                return false;
            Scan(buffer, count, bits, false);
            return true;
        }

        /// <summary>Clocks out bits of the count bytes of buffer and reads what comes back on TDO into
        /// buffer (with no device, the same bits).</summary>
        public override bool Get(int count, byte[] buffer, int bits)
        {
            if (!Keep("Get", count, buffer, bits))
                return false;
            Scan(buffer, count, bits, true);
            return true;
        }

        /// <summary>40 runs the queued blocks in order, 41 drops them; these and any other call without data
        /// succeed with 0.</summary>
        public override int Ctrl(int function)
        {
            lock (m_Shifted) { m_Shifted.Add(new JtagTransfer("Ctrl " + function, 0, new byte[0])); }
            if (function == 40 && Devices.Count > 0)
                m_Queue.ForEach(Run);
            if (function == 41)
                m_Queue.Clear();
            return 0;
        }

        /// <summary>
        /// Control calls with data: 1 gives the TCK clocks that a wait of data seconds takes; 33, 34 and 35
        /// give the bytes that a queued block of data steps or bytes takes (an 8-byte header, the byte and bit
        /// lengths, then the payload); 36 reserves data bytes of queue and gives that number. A block of bytes
        /// is kept in Shifted and succeeds with 0: 17 and 18 clock TMS steps now, 37 queues TMS steps, 38 a
        /// scan and 39 a request (see Run).
        /// </summary>
        public override int Ctrl(int function, ref object data)
        {
            byte[] block = data as byte[];
            if (block != null)
            {
                Keep("Ctrl " + function, block.Length, block, 0);
                if ((function == 17 || function == 18) && Devices.Count > 0 && block.Length > 0)
                    Steps(block);
                if (function >= 37 && function <= 39)
                    m_Queue.Add(new[] { (byte)function }.Concat(block).ToArray());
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

    /// <summary>
    /// A PSoC on a JTAG chain (devices file: &lt;Psoc idcode temperature/&gt; in a JtagPort; temperature, the
    /// die's in degrees C, 25 when not given), modelled from what the PSoC programmer shifts and expects.
    /// Its TAP (IEEE 1149.1 states) takes a 4-bit instruction: 0xE gives the IDCODE (32 bits), 0xA and 0xB
    /// are the debug port and access port scans (35 bits: read bit, 2 register bits, 32 data bits; a scan
    /// captures the OK acknowledge 2 and, above it, the result of the read before it), any other is a 1-bit
    /// bypass. Debug port register 1 sets the access size (4: four bytes, else one). Access port register 1
    /// is the address, register 3 reads and writes the memory at it (little endian), which keeps what is
    /// written, but for three places: the SPC data register (0x4720) takes commands (key 0xB6, key 0xD3 plus
    /// the opcode, the opcode, its parameters) and gives their output byte by byte, the SPC status (0x4722)
    /// reads 1 while output waits, else 2 (idle), and a DMA channel's action register (0x7014 + 0x10 n) set
    /// moves the bytes of its descriptor (0x7800 + 8 n: the count less one in the low half of the first word;
    /// the source address in the low half of the second, the destination register in its high half).
    /// </summary>
    public class PsocDevice
    {
        private enum Tap { Reset, Idle, SelectDR, CaptureDR, ShiftDR, Exit1DR, PauseDR, Exit2DR, UpdateDR, SelectIR, CaptureIR, ShiftIR, Exit1IR, PauseIR, Exit2IR, UpdateIR }

        /// <summary>The state a clock leads to, with TMS low and with TMS high.</summary>
        private static readonly Tap[,] s_Next =
        {
            { Tap.Idle, Tap.Reset }, { Tap.Idle, Tap.SelectDR }, { Tap.CaptureDR, Tap.SelectIR }, { Tap.ShiftDR, Tap.Exit1DR },
            { Tap.ShiftDR, Tap.Exit1DR }, { Tap.PauseDR, Tap.UpdateDR }, { Tap.PauseDR, Tap.Exit2DR }, { Tap.ShiftDR, Tap.UpdateDR },
            { Tap.Idle, Tap.SelectDR }, { Tap.CaptureIR, Tap.Reset }, { Tap.ShiftIR, Tap.Exit1IR }, { Tap.ShiftIR, Tap.Exit1IR },
            { Tap.PauseIR, Tap.UpdateIR }, { Tap.PauseIR, Tap.Exit2IR }, { Tap.ShiftIR, Tap.UpdateIR }, { Tap.Idle, Tap.SelectDR },
        };
        private const int IdcodeIr = 0xE, DebugPortIr = 0xA, AccessPortIr = 0xB;
        private const uint SpcData = 0x4720, SpcStatus = 0x4722, DmaAction = 0x7014, DmaConfig = 0x7600, DmaDescriptors = 0x7800;

        private Tap m_State = Tap.Reset;
        private int m_Ir = IdcodeIr;
        private ulong m_Shift;
        private int m_Length = 1;
        private uint m_ReadResult;
        private int m_AccessBytes = 1;
        private readonly uint[] m_DebugPort = new uint[4];
        private readonly uint[] m_AccessPort = new uint[4];
        private readonly System.Collections.Generic.Dictionary<uint, byte> m_Memory = new System.Collections.Generic.Dictionary<uint, byte>();
        private readonly System.Collections.Generic.SortedDictionary<uint, byte> m_Flash = new System.Collections.Generic.SortedDictionary<uint, byte>();
        private readonly System.Collections.Generic.Dictionary<byte, byte[]> m_Nvl = new System.Collections.Generic.Dictionary<byte, byte[]>();
        private readonly byte[] m_Latch = new byte[288];
        private readonly byte[] m_ProtectRow = new byte[256];
        private readonly System.Collections.Generic.Queue<byte> m_Output = new System.Collections.Generic.Queue<byte>();
        private readonly System.Collections.Generic.List<byte> m_Command = new System.Collections.Generic.List<byte>();

        public PsocDevice(uint idcode, int temperature)
        {
            Idcode = idcode;
            Temperature = temperature;
        }

        public uint Idcode { get; }
        public int Temperature { get; }

        /// <summary>The flash bytes written: row r byte i at 256 r + i, a row's ECC bytes at 0x800000 + 32 r + i.</summary>
        public System.Collections.Generic.IDictionary<uint, byte> Flash { get { return m_Flash; } }

        /// <summary>The 4 bytes of a nonvolatile latch array (0x80 user, 0xF8 write once); they come as zeros.</summary>
        public byte[] Nvl(byte array)
        {
            byte[] nvl;
            if (!m_Nvl.TryGetValue(array, out nvl))
                m_Nvl[array] = nvl = new byte[4];
            return nvl;
        }

        /// <summary>A flash row's bytes: 256, or 288 (its ECC bytes as data) unless the user NVL enables ECC (byte 3, bit 3).</summary>
        private int RowBytes { get { return (Nvl(0x80)[3] & 0x08) != 0 ? 256 : 288; } }

        /// <summary>One TCK: gives TDO (in a shift state the register's first bit), shifts TDI in and moves by TMS.</summary>
        public int Clock(int tms, int tdi)
        {
            bool shifting = m_State == Tap.ShiftDR || m_State == Tap.ShiftIR;
            int tdo = shifting ? (int)(m_Shift & 1) : 0;
            if (shifting)
                m_Shift = (m_Shift >> 1) | ((ulong)(tdi & 1) << (m_Length - 1));
            m_State = s_Next[(int)m_State, tms & 1];
            switch (m_State)
            {
                case Tap.Reset: m_Ir = IdcodeIr; break;
                case Tap.CaptureIR: m_Shift = 1; m_Length = 4; break;
                case Tap.UpdateIR: m_Ir = (int)(m_Shift & 0xF); break;
                case Tap.CaptureDR:
                    if (m_Ir == IdcodeIr) { m_Shift = Idcode; m_Length = 32; }
                    else if (m_Ir == DebugPortIr || m_Ir == AccessPortIr) { m_Shift = 2 | ((ulong)m_ReadResult << 3); m_Length = 35; }
                    else { m_Shift = 0; m_Length = 1; }
                    break;
                case Tap.UpdateDR:
                    if (m_Ir == DebugPortIr || m_Ir == AccessPortIr)
                        Access(m_Ir == DebugPortIr, (m_Shift & 1) != 0, (int)(m_Shift >> 1) & 3, (uint)(m_Shift >> 3));
                    break;
            }
            return tdo;
        }

        private void Access(bool debugPort, bool read, int register, uint data)
        {
            uint[] registers = debugPort ? m_DebugPort : m_AccessPort;
            if (!debugPort && register == 3)
            {
                uint address = m_AccessPort[1];
                if (read)
                {
                    m_ReadResult = 0;
                    for (int i = 0; i < m_AccessBytes; i++)
                        m_ReadResult |= (uint)ReadByte(address + (uint)i) << (8 * i);
                }
                else
                    for (int i = 0; i < m_AccessBytes; i++)
                        WriteByte(address + (uint)i, (byte)(data >> (8 * i)));
                return;
            }
            if (read)
                m_ReadResult = registers[register];
            else
                registers[register] = data;
            if (debugPort && register == 1 && !read)
                m_AccessBytes = data == 4 ? 4 : 1;
        }

        private byte ReadByte(uint address)
        {
            byte value;
            if (address == SpcData)
                return m_Output.Count > 0 ? m_Output.Dequeue() : (byte)0;
            if (address == SpcStatus)
                return (byte)(m_Output.Count > 0 ? 1 : 2);
            return m_Memory.TryGetValue(address, out value) ? value : (byte)0;
        }

        private void WriteByte(uint address, byte value)
        {
            if (address == SpcData)
            {
                Spc(value);
                return;
            }
            m_Memory[address] = value;
            if (address >= DmaAction && address < DmaConfig && (address - DmaAction) % 0x10 == 0 && (value & 1) != 0)
            {
                uint descriptor = DmaDescriptors + 8 * ((address - DmaAction) / 0x10);
                uint count = Word(descriptor) & 0xFFFF, moves = Word(descriptor + 4);
                for (uint i = 0; i <= count; i++)
                    WriteByte(moves >> 16, ReadByte((moves & 0xFFFF) + i));
            }
        }

        private uint Word(uint address)
        {
            return (uint)(ReadByte(address) | ReadByte(address + 1) << 8 | ReadByte(address + 2) << 16 | ReadByte(address + 3) << 24);
        }

        /// <summary>The parameters each SPC command takes, as the programmer writes them; -1: no such command.</summary>
        private int Parameters(byte opcode)
        {
            switch (opcode)
            {
                case 0x0: return 3;               // load byte: array, byte, value
                case 0x2: return 1 + RowBytes;    // load row: array, the row's bytes
                case 0x3: return 2;               // read byte: array, byte
                case 0x4: return 5;               // read bytes: array, address (3 bytes, high first), count less one
                case 0x6: return 1;               // write NVL: array
                case 0x7: return 5;               // write row: array, row (2 bytes), die temperature (2)
                case 0x9: return 0;               // erase all
                case 0xA: return 2;               // read hidden (protection) row: array, row
                case 0xB: return 4;               // program protection row: array, row, die temperature (2)
                case 0xC: return 5;               // checksum: array, 3 bytes, last row
                case 0xE: return 1;               // die temperature: samples
                default: return -1;
            }
        }

        /// <summary>Takes a byte written to the SPC data register; bytes before a key are skipped.</summary>
        private void Spc(byte value)
        {
            m_Command.Add(value);
            if (m_Command[0] != 0xB6 || (m_Command.Count >= 3 && (m_Command[1] != (byte)(0xD3 + m_Command[2]) || Parameters(m_Command[2]) < 0)))
            {
                m_Command.Clear();
                return;
            }
            if (m_Command.Count < 3 || m_Command.Count < 3 + Parameters(m_Command[2]))
                return;
            byte[] p = m_Command.Skip(3).ToArray();
            byte opcode = m_Command[2];
            m_Command.Clear();
            switch (opcode)
            {
                case 0x0: m_Latch[p[1] % m_Latch.Length] = p[2]; break;
                case 0x2: Buffer.BlockCopy(p, 1, m_Latch, 0, p.Length - 1); break;
                case 0x3: m_Output.Enqueue(Nvl(p[0])[p[1] & 3]); break;
                case 0x4:
                    for (int i = 0; i <= p[4]; i++)
                        m_Output.Enqueue(FlashByte((uint)(p[1] << 16 | p[2] << 8 | p[3]) + (uint)i));
                    break;
                case 0x6: Buffer.BlockCopy(m_Latch, 0, Nvl(p[0]), 0, 4); break;
                case 0x7:
                    uint row = (uint)(p[1] << 8 | p[2]);
                    for (int i = 0; i < RowBytes; i++)
                        m_Flash[i < 256 ? 256 * row + (uint)i : 0x800000 + 32 * row + (uint)(i - 256)] = m_Latch[i];
                    break;
                case 0x9: m_Flash.Clear(); Array.Clear(m_ProtectRow, 0, m_ProtectRow.Length); break;
                case 0xA: foreach (byte b in m_ProtectRow) m_Output.Enqueue(b); break;
                case 0xB: Buffer.BlockCopy(m_Latch, 0, m_ProtectRow, 0, m_ProtectRow.Length); break;
                case 0xC:
                    uint sum = Checksum(256u * (p[4] + 1u));
                    for (int i = 3; i >= 0; i--)
                        m_Output.Enqueue((byte)(sum >> (8 * i)));
                    break;
                case 0xE:
                    m_Output.Enqueue((byte)(Temperature < 0 ? 1 : 0));
                    m_Output.Enqueue((byte)Math.Abs(Temperature));
                    break;
            }
        }

        private byte FlashByte(uint address)
        {
            byte value;
            return m_Flash.TryGetValue(address, out value) ? value : (byte)0;
        }

        /// <summary>The sum of the flash bytes below address (ECC bytes aside).</summary>
        private uint Checksum(uint address)
        {
            uint sum = 0;
            foreach (var b in m_Flash)
                if (b.Key < address)
                    sum += b.Value;
            return sum;
        }

        /// <summary>The IDCODE, the flash bytes written and their checksum, and the user NVL.</summary>
        public override string ToString()
        {
            return string.Format("PSoC 0x{0:X8}: {1} flash bytes, checksum 0x{2:X8}, user NVL {3}", Idcode, m_Flash.Count, Checksum(0x800000), BitConverter.ToString(Nvl(0x80)));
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
