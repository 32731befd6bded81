using System;

namespace HADS
{
    /// <summary>
    /// Managed wrapper over a hardware-manager EEPROM latch. Until Bind succeeds or the binding
    /// constructor is used, m_InternalLatch is null and every Set, Get, Ctrl and Header call will
    /// throw.
    /// </summary>
    public class EepromLatch : LatchBase
    {
        private HwMgr.Latches.EepromLatch m_InternalLatch;

        public EepromLatch()
        {
            m_InternalLatch = null;
            m_Bound = false;
            m_Name = "";
            m_NumberOfBytes = 0;
        }

        public EepromLatch(string name)
        {
            m_InternalLatch = null;
            m_Bound = false;
            m_Name = name;
            m_NumberOfBytes = 0;
        }

        /// <summary>
        /// intended for latches that were auto instantiated by the hw mgr, i.e. "un named" 
        /// </summary>
        public EepromLatch(string name, HwMgr.Latches.EepromLatch unmanagedLatch)
        {
            // Already bound, so the byte count is taken straight from the supplied latch; a null
            // latch throws here.
            m_InternalLatch = unmanagedLatch;
            m_Bound = true;
            m_Name = name;
            m_NumberOfBytes = m_InternalLatch.NumBytes;
        }

        /// <summary>
        /// EEPROM latch given by a key of the framework's register-key table (LatchKey) and an
        /// element of that register. As for Latch, its name is "key.element", e.g.
        /// "ADR_REFDB_EEPROM_POTS_ADJUST.0", and Bind ties it to the model EEPROM latch of that
        /// name. The latch type does not enter the name.
        /// </summary>
        /// <param name="key">Register key</param>
        /// <param name="element">Element index within the register</param>
        /// <param name="type">Latch type</param>
        public EepromLatch(string key, int element, Latch.LatchType type)
            : this(key + "." + element.ToString(System.Globalization.CultureInfo.InvariantCulture))
        {
        }

        /// <summary>
        /// If the latch is the first latch in an EE-SPROM device, this property returns the header descriptor of the device. If the
        /// latch is not the first latch in a device, null is returned.
        /// </summary>
        public HwMgr.Devices.ManagedEepromHeader Header
        {
            get
            {
                // Only the first latch of a device carries a header; all other latches yield null.
                if (m_InternalLatch.IsHeader)
                    return new HwMgr.Devices.ManagedEepromHeader(HwMgr.HardwareManager.ParseEeHeader(m_InternalLatch));
                return null;
            }
        }

        /// <summary>
        /// binds to the eeprom latch contanined by "this" with the specified hw mgr
        /// </summary>
        /// <param name="hardwareManager"></param>
        public new void Bind(HardwareManager hardwareManager)
        {
            // The lookup goes through the HardwareManager singleton, not the hardwareManager
            // argument, so that argument has no effect on which manager is used.
            m_InternalLatch = HwMgr.HardwareManager.Instance.GetEepromLatch(m_Name);

            // A failed lookup leaves m_Bound and m_NumberOfBytes unchanged, but m_InternalLatch is
            // now null.
            if (m_InternalLatch == null)
            {
                throw new Exception("EepromLatch.Bind() - Failed to bind to latch: " + m_Name);
            }
            else
            {
                m_Bound = true;
                m_NumberOfBytes = m_InternalLatch.NumBytes;
            }
        }

        /// <summary>
        /// binds to the eeprom latch with the specified name using the given hw mgr and updates the internal latch name with the given name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="hardwareManager"></param>
        public void Bind(string name, HardwareManager hardwareManager)
        {
            // The name is overwritten before binding, so a failed bind still leaves the new name
            // in place.
            m_Name = name;
            Bind(hardwareManager);
        }

        /// <summary>
        /// Set the data in the latch. See IDL reference.
        /// </summary>
        /// <param name="count"></param>
        /// <param name="buffer"></param>
        /// <param name="targetStartPos"></param>
        /// <returns>1 if ok otherwise 0</returns>
        public bool Set(int count, byte[] buffer, int targetStartPos = 0)
        {
            return m_InternalLatch.Set(count, buffer, targetStartPos);
        }

        /// <summary>
        /// Get the data in the latch. See IDL reference.
        /// </summary>
        /// <param name="count"></param>
        /// <param name="buffer"></param>
        /// <param name="targetStartPos"></param>
        /// <returns>1 if ok otherwise 0</returns>
        public bool Get(int count, byte[] buffer, int targetStartPos = 0)
        {
            return m_InternalLatch.Get(count, buffer, targetStartPos);
        }

        public int Ctrl(int function = 0)
        {
            return m_InternalLatch.Ctrl(function);
        }

        public int Ctrl(int function, ref uint data)
        {
            // Values go through an object reference because the underlying Ctrl takes ref object;
            // the cast back assumes the callee returns the same boxed type.
            object objectdata = data;
            int retval = m_InternalLatch.Ctrl(function, ref objectdata);
            data = (uint)objectdata;
            return retval;
        }

        public int Ctrl(int function, ref int data)
        {
            object objectdata = data;
            int retval = m_InternalLatch.Ctrl(function, ref objectdata);
            data = (int)objectdata;
            return retval;
        }

        public int Ctrl(int function, ref double data)
        {
            object objectdata = data;
            int retval = m_InternalLatch.Ctrl(function, ref objectdata);
            data = (double)objectdata;
            return retval;
        }

        public int Ctrl(int function, byte[] buffer)
        {
            object objectbuffer = buffer;
            int retval = m_InternalLatch.Ctrl(function, ref objectbuffer);
            // Only the overlap is copied back: if the callee returns a longer array it is
            // truncated, and if shorter, the tail of buffer keeps its old contents.
            System.Buffer.BlockCopy((Array)objectbuffer, 0, buffer, 0, Math.Min(buffer.Length, ((Array)objectbuffer).Length));

            return retval;
        }
    }
}
