/*
 * Mirrors an EEPROM latch as a byte image. Bytes 0–1 hold a checksum and the remaining bytes hold
 * calibration data, which derived classes map to and from their fields through Synchronize. Read
 * fills the image from the latch and then updates the fields. Write updates the image from the
 * fields and then sends it to the latch. The checksum bytes are converted here, before the derived
 * Synchronize runs.
 */
using System;
using System.Linq;
using System.Text;

using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
    public abstract class EepromCalData
    {
        // Constants
        public const int STARTINDEX = 0;
        /// <summary>
        /// The checksum occupies bytes 0 and 1, so calibration data and the date/time field both
        /// begin at byte 2.
        /// </summary>
        public const int BYTEARRAYINDEX = STARTINDEX;
        public const int CHECKSUMINDEX = BYTEARRAYINDEX;
        public const int CALDATALEN = 2;
        public const int CALDATAINDEX = CHECKSUMINDEX + CALDATALEN;
        public const int DATETIMEINDEX = CALDATAINDEX;

        // Public data
        public enum EepromCalDataSyncOptions
        {
            FromFieldsToByteArray = 0,
            FromByteArrayToFields   
        }

        // Abstract methods
        public abstract void Synchronize(EepromCalDataSyncOptions syncDirection);

        // Protected member data
        protected EepromLatch m_EepromLatch;
        protected byte[] m_EepromData;
        protected int m_ByteCount;
        protected Int16 m_CheckSum;
        
        // ------------------ Constructor requires EEPROM instance -------------------
        public EepromCalData(EepromLatch eepromLatch, int byteCount)
        {
            // validate EEPROM latch byte count
            if (eepromLatch.NumberOfBytes != byteCount)
            {
                throw new Exception("EepromCalData() - EEPROM latch, " + eepromLatch.Name + 
                                    ", byte count, " + eepromLatch.NumberOfBytes + 
                                    ", does not match specified byte count, " + byteCount);
            }

            m_EepromLatch = eepromLatch;
            m_ByteCount = byteCount;
            m_EepromData = new byte[m_ByteCount];
        }
        
        // ---------------------------------- Properties ----------------------------------
        public EepromLatch EepromLatch { get { return m_EepromLatch; } }
        public Byte[] EepromData { get { return m_EepromData; } }
        public int ByteCount { get { return m_ByteCount; } }
        
        public Int16 CheckSum
        {
            get
            {
                return m_CheckSum;
            }
            
            set
            {
                m_CheckSum = value;
                // Setting the property writes the value into bytes 0–1 at once, in host byte
                // order, so the image stays current without a synchronize.
                Buffer.BlockCopy(BitConverter.GetBytes(m_CheckSum), 0, 
                                 m_EepromData, 0, CALDATALEN);
            }
        }
        
        // ------------------------------ Public methods -----------------------------------
        public void Read()
        {
            m_EepromLatch.Get(m_ByteCount, m_EepromData, 0);
            BaseSynchronize(EepromCalDataSyncOptions.FromByteArrayToFields);
        }
        
        public void Write()
        {
            BaseSynchronize(EepromCalDataSyncOptions.FromFieldsToByteArray);
            m_EepromLatch.Set(m_ByteCount, m_EepromData, 0);
        }
        
        public Int16 ComputeCheckSum()
        {
            Int16 sum = 0;
            int byteIndex = CALDATAINDEX;
            // Only bytes after the checksum are summed, as whole 16-bit words; with an odd count
            // the last byte is skipped.
            int dataByteCount = m_ByteCount - CALDATAINDEX;

            // update EEPROM byte array from the fields
            Synchronize(EepromCalDataSyncOptions.FromFieldsToByteArray);

            for (int i = 0; i < dataByteCount / 2; i++)
            {
                byte b0 = m_EepromData[byteIndex + (i * 2)];
                UInt16 b1 = m_EepromData[byteIndex + (i * 2) + 1];

                b1 <<= 8;
                b1 |= b0;
                // Each word is built low byte first and then byte-swapped. On a little-endian
                // host, bytes 0x01, 0x02 give 0x0102 = 258, and the method returns -258. The Int16
                // sum wraps on overflow.
                sum += System.Net.IPAddress.HostToNetworkOrder((Int16)b1);
            }

            return (Int16)(-sum);
        }

        // ------------------------------ Non-Public methods -----------------------------------
        private void BaseSynchronize(EepromCalDataSyncOptions syncDirection)
        {
            if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
            {
                m_CheckSum = BitConverter.ToInt16(m_EepromData, CHECKSUMINDEX);
            }
            else
            {
                Buffer.BlockCopy(BitConverter.GetBytes(m_CheckSum), 0, 
                                 m_EepromData, CHECKSUMINDEX, CALDATALEN);
            }
            Synchronize(syncDirection);
        }
    }
}
