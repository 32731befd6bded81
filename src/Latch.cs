using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Base latch class
    /// </summary>
    public abstract class LatchBase
    {
        /// <summary>
        /// Name of the latch
        /// </summary>
        protected string m_Name;

        /// <summary>
        /// Number of bytes in the latch
        /// </summary>
        protected int m_NumberOfBytes;

        /// <summary>
        /// Bound flag for latch class
        /// </summary>
        protected bool m_Bound;

        /// <summary>
        /// True if hardware is bound else false. 
        /// </summary>
        public bool Bound
        {
            get { return m_Bound; }
        }

        /// <summary>
        /// Latch name property
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        /// <summary>
        /// Number of bytes in latch
        /// </summary>
        public int NumberOfBytes
        {
            get { return m_NumberOfBytes; }
        }
    }

    /// <summary>
    /// Latch
    /// </summary>
    public class Latch : LatchBase
    {
        /// <summary>
        /// This stays null until a bind succeeds. Every call on an unbound Latch throws
        /// NullReferenceException.
        /// </summary>
        private HwMgr.Latches.Latch m_InternalLatch;

        /// <summary>
        /// Latch default constructor
        /// </summary>
        public Latch() 
        {
            // An unbound latch reports zero bytes until Bind succeeds.
            m_InternalLatch     = null;
            m_Bound             = false;
            m_Name              = "";
            m_NumberOfBytes     = 0; 
        }

        /// <summary>
        /// Latch class constructor
        /// </summary>
        /// <param name="name">Latch name label</param>
        public Latch(string name) 
        {
            m_InternalLatch     = null;
            m_Bound             = false;
            m_Name              = name;
            m_NumberOfBytes     = 0; 
        }

        /// <summary>
        /// Latch constructor that takes an existing latch object and uses bind method
        /// </summary>
        /// <param name="name">Latch name label</param>
        /// <param name="unmanagedLatch">unmanaged latch</param>
        public Latch(string name, HwMgr.Latches.Latch unmanagedLatch)
        {
            m_InternalLatch     = unmanagedLatch;
            m_Bound             = true;
            m_Name              = name;
            // This constructor takes the latch as already bound and reads its size immediately, so
            // a null unmanagedLatch throws here.
            m_NumberOfBytes     = m_InternalLatch.NumBytes; 
        }

        /// <summary>
        /// Latch given by address, frame, access mode and width instead of a name. Its name is made
        /// of all four, "Address0x{address:X2}.Frame{first}.{second}.{mode}.{numberOfBytes}", e.g.
        /// new Latch(new Latch.Address(0x10), new Latch.Frame(0, 1), Latch.ReadWriteMode.Read, 2)
        /// is "Address0x10.Frame0.1.Read.2", and Bind ties it to the model latch of that name.
        /// Latches made with equal arguments therefore share one model latch.
        /// </summary>
        /// <param name="address">Latch address</param>
        /// <param name="frame">Frame within the address</param>
        /// <param name="mode">Access mode</param>
        /// <param name="numberOfBytes">Width in bytes</param>
        public Latch(Address address, Frame frame, ReadWriteMode mode, int numberOfBytes)
            : this(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Address0x{0:X2}.Frame{1}.{2}.{3}.{4}",
                                 address.Value, frame.First, frame.Second, mode, numberOfBytes))
        {
        }

        /// <summary>
        /// Latch given by a key of the framework's register-key table (LatchKey) and an element of
        /// that register. Its name is "key.element", e.g. "ADR_REFDB_SRQ_STATUS.0", and Bind ties
        /// it to the model latch of that name. The latch type does not enter the name.
        /// </summary>
        /// <param name="key">Register key</param>
        /// <param name="element">Element index within the register</param>
        /// <param name="type">Latch type</param>
        public Latch(string key, int element, LatchType type)
            : this(key + "." + element.ToString(System.Globalization.CultureInfo.InvariantCulture))
        {
        }

        /// <summary>
        /// Latch given by a register key and a field key of the same table; its name is
        /// "key.field", e.g. "ADR_REFDB_2400MPLL_DISABLE_LATCH.DISABLE_LATCH_VALUE".
        /// </summary>
        /// <param name="key">Register key</param>
        /// <param name="field">Field key within the register</param>
        /// <param name="type">Latch type</param>
        public Latch(string key, string field, LatchType type)
            : this(key + "." + field)
        {
        }

        /// <summary>
        /// Address of a latch given by address and frame
        /// </summary>
        public class Address
        {
            private int m_Value;

            /// <summary>
            /// Address constructor
            /// </summary>
            /// <param name="value">Address</param>
            public Address(int value)
            {
                m_Value = value;
            }

            /// <summary>
            /// Address value
            /// </summary>
            public int Value
            {
                get { return m_Value; }
            }
        }

        /// <summary>
        /// Frame within a latch address, given as two numbers
        /// </summary>
        public class Frame
        {
            private int m_First;
            private int m_Second;

            /// <summary>
            /// Frame constructor
            /// </summary>
            /// <param name="first">First frame number</param>
            /// <param name="second">Second frame number</param>
            public Frame(int first, int second)
            {
                m_First = first;
                m_Second = second;
            }

            /// <summary>
            /// First frame number
            /// </summary>
            public int First
            {
                get { return m_First; }
            }

            /// <summary>
            /// Second frame number
            /// </summary>
            public int Second
            {
                get { return m_Second; }
            }
        }

        /// <summary>
        /// Access mode of a latch given by address and frame
        /// </summary>
        public enum ReadWriteMode
        {
            Read,
            Write,
            ReadWrite,
            ReadOnWrite
        }

        /// <summary>
        /// Type of a latch given by a register key
        /// </summary>
        public enum LatchType
        {
            ByteQueueType,
            IndirectType
        }

        /// <summary>
        /// Lock property for latch class
        /// </summary>
        public bool Lock
        {
            get { return m_InternalLatch.Lock; }
            set { m_InternalLatch.Lock = value; }
        }

        /// <summary>
        /// NumberOfElements property for latch class
        /// </summary>
        public int NumberOfElements
        {
            get { return m_InternalLatch.NumElements; }
        }

        /// <summary>
        /// ContinuousDataStream property for latch class
        /// </summary>
        public bool ContinuousDataStream
        {
            get { return m_InternalLatch.ContinuousDataStream;  }
        }

        /// <summary>
        /// Value property for latch class
        /// </summary>
        public ulong Value
        {
            // The result of Get is ignored, so a failed read returns 0 and is indistinguishable
            // from a real zero.
            get
            {
                ulong val = 0;
                Get(ref val);
                return val;
            }
        }

        /// <summary>
        /// UsesFloatingPointValues property for latch class
        /// </summary>
        public bool UsesFloatingPointValues
        {
            get { return m_InternalLatch.UsesFloatingPointValues;  }
        }

        /// <summary>
        /// Bind method 
        /// </summary>
        /// <param name="hardwareManager">HardwareManager object</param>
        public void Bind(HardwareManager hardwareManager)
        {
            // The name goes through CheckLatchName before lookup, so the latch that is looked up
            // may differ from m_Name.
            m_InternalLatch = HwMgr.HardwareManager.Instance.GetLatch( hardwareManager.CheckLatchName(m_Name) );
            if (m_InternalLatch != null)
            {
                m_Bound = true;
                m_NumberOfBytes = m_InternalLatch.NumBytes;
            }
            else
            {
                // A failed lookup leaves m_Bound unchanged, and m_InternalLatch is now null even
                // if the latch was bound before.
                throw new Exception("Latch.Bind() - Failed to bind to latch: " + m_Name);
            }
        }

        /// <summary>
        /// Bind method 
        /// </summary>
        /// <param name="name">Latch name label</param>
        /// <param name="hardwareManager">HardwareManager object</param>
        public void Bind(string name, HardwareManager hardwareManager)
        {
            // The name is replaced before binding and is kept even if the bind fails.
            m_Name = name;
            Bind(hardwareManager);
        }

        /// <summary>
        /// Set method for byte data
        /// </summary>
        /// <param name="value">byte value</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public virtual bool Set(byte value)
        {
            return m_InternalLatch.Set(value);
        }

        /// <summary>
        /// Set method for ushort data
        /// </summary>
        /// <param name="value">ushort value</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public virtual bool Set(ushort value)
        {
            return m_InternalLatch.Set(value);
        }

        /// <summary>
        /// Set method for uint data
        /// </summary>
        /// <param name="value">uint value</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public virtual bool Set(uint value)
        {
            return m_InternalLatch.Set(value);
        }

        /// <summary>
        /// Set method for int data
        /// </summary>
        /// <param name="value">int value</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public virtual bool Set(int value)
        {
            return m_InternalLatch.Set(value);
        }

        /// <summary>
        /// Set method for ulong data
        /// </summary>
        /// <param name="value">ulong value</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public virtual bool Set(ulong value)
        {
            return m_InternalLatch.Set(value);
        }

        /// <summary>
        /// Set method for single precision float value
        /// </summary>
        /// <param name="value">single precision float value</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public virtual bool SetReal(float value)
        {
            return m_InternalLatch.SetFloating(value);
        }

        /// <summary>
        /// Set method for double precision float value
        /// </summary>
        /// <param name="value">double precision float value</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public virtual bool SetReal(double value)
        {
            return m_InternalLatch.SetFloating(value);
        }

        /// <summary>
        /// Set a range of count bytes to the latch
        /// </summary>
        /// <param name="count">Number of bytes to be set to the latch</param>
        /// <param name="buffer">Buffer of bytes to be written</param>
        /// <param name="targetStartPos">Target start position</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Set(int count, byte[] buffer, uint targetStartPos)
        {
            return m_InternalLatch.Set(count, buffer, targetStartPos);
        }

        /// <summary>
        /// Set a range of count ushorts to the latch
        /// </summary>
        /// <param name="count">Number</param>
        /// <param name="buffer">Buffer of ushorts to be written</param>
        /// <param name="targetStartPos">Target start position</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Set(int count, ushort[] buffer, uint targetStartPos)
        {
            return m_InternalLatch.Set(count, buffer, targetStartPos);
        }

        /// <summary>
        /// Set a range of count uints to the latch
        /// </summary>
        /// <param name="count">Number of uints to be set to the latch</param>
        /// <param name="buffer">Buffer of bytes to be written</param>
        /// <param name="targetStartPos">Target start position</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Set(int count, uint[] buffer, uint targetStartPos)
        {
            return m_InternalLatch.Set(count, buffer, targetStartPos);
        }

        /// <summary>
        /// Set a range of count ints to the latch
        /// </summary>
        /// <param name="count">Number</param>
        /// <param name="buffer">Buffer of ints to be written</param>
        /// <param name="targetStartPos">Target start position</param>
        /// <param name="bufferOffset">Start position in the buffer</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Set(int count, int[] buffer, uint targetStartPos, uint bufferOffset)
        {
            // The ints are copied bit for bit into uints, so -1 is written as 0xFFFFFFFF.
            // bufferOffset and count are in elements and are converted to bytes by multiplying by
            // 4. Buffer.BlockCopy throws if offset + count goes past the buffer.
            uint[] temp_buffer = new uint[count];
            Buffer.BlockCopy(buffer, 4 * (int)bufferOffset, temp_buffer, 0, 4 * count);
            return m_InternalLatch.Set(count, temp_buffer, targetStartPos);
        }

        /// <summary>
        /// Set a range of count ulongs to the latch
        /// </summary>
        /// <param name="count">Number</param>
        /// <param name="buffer">Buffer of ulongs to be written</param>
        /// <param name="targetStartPos">Target start position</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Set(int count, ulong[] buffer, uint targetStartPos)
        {
            return m_InternalLatch.Set(count, buffer, targetStartPos);
        }

        /// <summary>
        /// Set entire byte array array to the latch
        /// </summary>
        /// <param name="buffer">Buffer of bytes to be written</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Set(byte[] buffer)
        {
            // The whole array is written starting at latch position 0.
            return m_InternalLatch.Set(buffer.Length, buffer, 0);
        }

        /// <summary>
        /// Set entire ushort array to the latch
        /// </summary>
        /// <param name="buffer">Buffer of ushorts to be written</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Set(ushort[] buffer)
        {
            return m_InternalLatch.Set(buffer.Length, buffer, 0);
        }

        /// <summary>
        /// Set entire uint array to the latch
        /// </summary>
        /// <param name="buffer">Buffer of uints to be written</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Set(uint[] buffer)
        {
            return m_InternalLatch.Set(buffer.Length, buffer, 0);
        }

        /// <summary>
        /// Set entire ulong array to the latch
        /// </summary>
        /// <param name="buffer">Buffer of ulongs to be written</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Set(ulong[] buffer)
        {
            return m_InternalLatch.Set(buffer.Length, buffer, 0);
        }

        /// <summary>
        /// Get byte value from latch
        /// </summary>
        /// <param name="value">Holds return value on success</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(ref byte value)
        {
            return m_InternalLatch.Get(ref value);
        }

        /// <summary>
        /// Get ushort value from latch
        /// </summary>
        /// <param name="value">Holds return value on success</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(ref ushort value)
        {
            return m_InternalLatch.Get(ref value);
        }

        /// <summary>
        /// Get uint value from latch
        /// </summary>
        /// <param name="value">Holds return value on success</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(ref uint value)
        {
            return m_InternalLatch.Get(ref value);
        }

        /// <summary>
        /// Get int value from latch
        /// </summary>
        /// <param name="value">Holds return value on success</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(ref int value)
        {
            return m_InternalLatch.Get(ref value);
        }

        /// <summary>
        /// Get ulong value from latch
        /// </summary>
        /// <param name="value">Holds return value on success</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(ref ulong value)
        {
            return m_InternalLatch.Get(ref value);
        }

        /// <summary>
        /// Get single precision float value from latch
        /// </summary>
        /// <param name="value">Holds return value on success</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool GetReal(ref float value)
        {
            return m_InternalLatch.GetFloating(ref value);
        }

        /// <summary>
        /// Get double precision float value from latch
        /// </summary>
        /// <param name="value">Holds return value on success</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool GetReal(ref double value)
        {
            return m_InternalLatch.GetFloating(ref value);
        }

        /// <summary>
        /// Get range of bytes from latch
        /// </summary>
        /// <param name="count">Number of bytes to get from latch</param>
        /// <param name="buffer">buffer to hold data</param>
        /// <param name="targetStartPos">Target start position</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(int count, byte[] buffer, uint targetStartPos)
        {
            return m_InternalLatch.Get(count, buffer, targetStartPos);
        }

        /// <summary>
        /// Get range of bytes from latch
        /// </summary>
        /// <param name="count">Number of bytes to get from latch</param>
        /// <param name="buffer">Buffer to hold data</param>
        /// <param name="targetStartPos">Target start position</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(int count, ushort[] buffer, uint targetStartPos)
        {
            return m_InternalLatch.Get(count, buffer, targetStartPos);
        }

        /// <summary>
        /// Get range of bytes from latch
        /// </summary>
        /// <param name="count">Number of bytes to get from latch</param>
        /// <param name="buffer">Buffer to hold data</param>
        /// <param name="targetStartPos">Target start position</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(int count, uint[] buffer, uint targetStartPos)
        {
            return m_InternalLatch.Get(count, buffer, targetStartPos);
        }

        /// <summary>
        /// Get range of bytes from latch
        /// </summary>
        /// <param name="count">Number of bytes to get from latch</param>
        /// <param name="buffer">Buffer to hold data</param>
        /// <param name="targetStartPos">Target start position</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(int count, ulong[] buffer, uint targetStartPos)
        {
            return m_InternalLatch.Get(count, buffer, targetStartPos);
        }

        /// <summary>
        /// Get range of ints from latch
        /// </summary>
        /// <param name="count">Number of ints to get from latch</param>
        /// <param name="buffer">Buffer to hold data</param>
        /// <param name="targetStartPos">Target start position</param>
        /// <param name="bufferOffset">Start position in the buffer</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(int count, int[] buffer, uint targetStartPos, uint bufferOffset)
        {
            // The read uses a uint buffer, and its bits are copied into the int buffer at
            // bufferOffset. On failure the caller's buffer is left unchanged.
            uint[] temp_buffer = new uint[count];
            if (m_InternalLatch.Get(count, temp_buffer, targetStartPos))
            {
                Buffer.BlockCopy(temp_buffer, 0, buffer, 4 * (int)bufferOffset, 4 * count);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Get range of bytes from latch
        /// </summary>
        /// <param name="buffer">Buffer to hold data</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(byte[] buffer)
        {
            return m_InternalLatch.Get(buffer);
        }

        /// <summary>
        /// Get range of bytes from latch
        /// </summary>
        /// <param name="buffer">Buffer to hold data</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(ushort[] buffer)
        {
            return m_InternalLatch.Get(buffer);
        }

        /// <summary>
        /// Get range of bytes from latch
        /// </summary>
        /// <param name="buffer">Buffer to hold data</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(uint[] buffer)
        {
            return m_InternalLatch.Get(buffer);
        }

        /// <summary>
        /// Get range of bytes from latch
        /// </summary>
        /// <param name="buffer">Buffer to hold data</param>
        /// <returns>Returns true on success, otherwise returns false</returns>
        public bool Get(ulong[] buffer)
        {
            return m_InternalLatch.Get(buffer);
        }

        /// <summary>
        /// Latch control method - simple method
        /// </summary>
        /// <returns>Latch Manager Error - LM_NO_ERR on success, otherwise error type</returns>
        public int Ctrl()
        {
            // This is Ctrl with function 0.
            return m_InternalLatch.Ctrl(0);
        }

        /// <summary>
        /// Latch control method
        /// </summary>
        /// <param name="function">Function</param>
        /// <returns>Latch Manager Error - LM_NO_ERR on success, otherwise error type</returns>
        public int Ctrl(int function)
        {
            return m_InternalLatch.Ctrl(function);
        }

        /// <summary>
        /// Latch control method 
        /// </summary>
        /// <param name="function">Function to be executed</param>
        /// <param name="data">Data to be passed</param>
        /// <returns>Latch Manager Error - LM_NO_ERR on success, otherwise error type</returns>
        public int Ctrl(int function, ref uint data)
        {
            // The data is widened to ulong for the call. On return, only the low 32 bits are kept.
            ulong temp = data;
            int error = m_InternalLatch.Ctrl(function, ref temp);
            data = (uint)temp;
            return error;
        }

        /// <summary>
        /// Latch control method 
        /// </summary>
        /// <param name="function">Function to be executed</param>
        /// <param name="data">Data to be passed</param>
        /// <returns>Latch Manager Error - LM_NO_ERR on success, otherwise error type</returns>
        public int Ctrl(int function, ref ulong data)
        {
            return m_InternalLatch.Ctrl(function, ref data);
        }

        /// <summary>
        /// Latch control method 
        /// </summary>
        /// <param name="function">Function to be executed</param>
        /// <param name="data">Data to be passed</param>
        /// <returns>Latch Manager Error - LM_NO_ERR on success, otherwise error type</returns>
        public int Ctrl(int function, ref int data)
        {
            // Casting through uint avoids sign extension, so -1 goes down as 0xFFFFFFFF rather
            // than as all 64 bits set. On return, the low 32 bits are reinterpreted as a signed
            // int.
            ulong temp = (uint)data;
            int error = m_InternalLatch.Ctrl(function, ref temp);
            data = (int)temp;
            return error;
        }
    }
}
