using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

/// <summary>Namepace for the Hardware Abstraction and Driver Service Layer (HADS)</summary>
namespace HADS
{
    /// <summary>
    /// CRFSEepromAccess provides methods for accessing the Flash Eeprom data for the Pi triathlon hardware.  This calss is for internal use by hte DefaultAlignDataService.
    /// </summary>
    public class CRFSEepromAccess : LogicalMeasHW
    {
        /// <summary>
        /// HW EEPROM Dataset constants shared between the device driver and the CBE DefaultAlignDataService
        /// </summary>
        private static class EepromConsts
        {
            /// <summary>Number of bytes to write each fault detection to eeprom.</summary>
            public const Int32 FAULTDETBYTELEN = 118;
            /// <summary>Starting index</summary>
            public const Int32 STARTINDEX = 0;

            /// <summary>Length of the Assembly string. Unused</summary>
            public const Int32 ASSYBYTELEN = 80;
            /// <summary>Length of the PCB Model name. Unused</summary>
            public const Int32 MODELBYTELEN = 12;
            /// <summary>Length of the serial number string.  Unused</summary>
            public const Int32 SNUMBYTELEN = 12;

            /// <summary>
            /// Flash layout: the dataset length (Int64) is at 0, the checksum length (Int64) at 64,
            /// the checksum bytes at 128 and the serialized dataset at 256. The checksum must
            /// therefore fit in 128 bytes.
            /// </summary>
            public const int DATASET_SIZE_ADDRESS = 0;


            public const int CHECKSUM_SIZE_ADDRESS = 64;
            public const int CHECKSUM_DATA_ADDRESS = 128;
            /// <summary>
            /// Temporary testing address for CalFileDataSet [load/save] to Eeprom
            /// </summary>
            public const int DATASET_DATA_ADDRESS = 256;
            public const double SRC_DATASET_VERSION = 1.0;
            public const int SRC_DATASET_INFO_ADDRESS = 134086656;

        }

        /// <summary>
        /// This is the last dataset read back from flash. It stays null until a read succeeds.
        /// </summary>
        private DataSet m_DataSet;
        private SourceApiWrapper m_SourceApi;
        private CRFSInterruptMonitor m_CRFSInterruptMonitor;

        public CRFSEepromAccess()
        {
            m_DataSet = null;
        }
        /// Binds this instance to the HardwareManager
        public override void Bind(HardwareManager hwMgr)
        {
            m_SourceApi = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
            m_CRFSInterruptMonitor = (CRFSInterruptMonitor)hwMgr.GetHardware("CRFSInterruptMonitor");
        }

        /// <summary>
        /// Interrupt-thread blocking brackets the flash write. Failures are only reported, not
        /// rethrown, unlike WriteCalFile.
        /// </summary>
        public void WriteEepromData()
        {
            try
            {
                m_CRFSInterruptMonitor.BlockInterruptThread();
                WriteDataSetToFlash();

            }
            catch (Exception ex)
            {
                insertError(Agilent.Physics.ReportEnumType.ERR_SW_BUG, ex.Message);
            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }
        }

        /// <summary>
        /// Any failure is logged, and the on-disk tables are not rewritten after a failed read.
        /// </summary>
        public void ReadEepromData()
        {
            try
            {
                GetCalDataFromFlashToAlignDataSet();
                AlignDataFactory.Instance.writeAllTablesToDisk();
            }
            catch (Exception ex)
            {
                insertError(Agilent.Physics.ReportEnumType.ERR_SW_BUG, ex.Message);
            }
        }

        /// <summary>
        /// Writes all Src_ tables, not just one file. Exceptions propagate to the caller after the
        /// interrupt thread is released.
        /// </summary>
        public void WriteCalFile()
        {
            try
            {
                m_CRFSInterruptMonitor.BlockInterruptThread();
                WriteDataSetToFlash();
            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }
        }

        /// <summary>
        /// The file arguments are ignored; the whole source cal set is written from the align-data
        /// factory.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            WriteCalFile();
        }

        /// <summary>
        /// Stores the source cal data, including the provided file, to flash memory.
        /// </summary>
        /// <param name="fileN">Index of the file to write</param>
        /// <param name="file">Typed data reference</param>
        public override void WriteCalFile(Int32 fileN, IntegerCalFile file)
        {
            WriteCalFile();
        }

        /// <summary>
        /// Loads the specified file from flash object as type CalFileBasicArray to flash memory.
        /// </summary>
        /// <param name="calFileNumber">Unique Enum Value of the cal data Type</param>
        /// <param name="file">Type to reference the loaded data.  Data will be copied into the file.  object referrence type does not change</param>
        public override void ReadCalFile(Int32 calFileNumber, BasicCalFile file)
        {
            // Without a bound source API this does nothing, and the file is left unchanged.
            if (m_SourceApi == null)
            {
                return;
            }

            try
            {
                m_CRFSInterruptMonitor.BlockInterruptThread();
                GetDataSetFromFlash();
            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }

            // The table is looked up by the cal file's mapped name. If no such table exists in
            // flash, the file is left unchanged.
            String fileName = AlignDataFactory.Instance.CalFileMap[calFileNumber].ToString();
            DataTable table = m_DataSet.Tables[fileName];

            if (table != null)
            {
                Dictionary<int, double> calDict = new Dictionary<int, double>();
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    // The cast requires Index to be stored as int and Value as double. A duplicate
                    // Index throws.
                    calDict.Add((int)row["Index"], (double)row["Value"]);
                }
                file.CopyFrom(calDict);
            }
        }

        public override void ReadCalFile(Int32 calFileNumber, IntegerCalFile file)
        {
            if (m_SourceApi == null)
            {
                return;
            }

            try
            {
                m_CRFSInterruptMonitor.BlockInterruptThread();
                GetDataSetFromFlash();
            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }

            String fileName = AlignDataFactory.Instance.CalFileMap[calFileNumber].ToString();
            DataTable table = m_DataSet.Tables[fileName];

            if (table != null)
            {
                Dictionary<int, int> Dict = new Dictionary<int, int>();
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    // Value must be stored as int for this unboxing cast to succeed.
                    Dict.Add((int)row["Index"], (int)row["Value"]);
                }
                file.CopyFrom(Dict);
            }
        }

        /// <summary>
        /// Returns true when the checksum in flash differs from the one recorded in
        /// Src_SerialNumber, and records the new one. It also returns true for initial versions
        /// below 650 and when nothing has been recorded yet.
        /// </summary>
        public Boolean CalDataChecksumChanged()
        {
            if (m_SourceApi.SourceApi == null)
            {
                throw new Exception("CRFSEepromAccess::CalDataChecksumChanged error:  SourceApi does not exist\r\n");
            }

            byte[] moveItem;
            StringCalFile starter = null;
            byte[] tempArray;
            try
            {
                m_CRFSInterruptMonitor.BlockInterruptThread();
                m_SourceApi.SourceApi.FlashMemory.Reset();

                // Read the dataset checksum size
                tempArray = new byte[8];
                m_SourceApi.SourceApi.FlashMemory.Read<byte>(new ArraySegment<byte>(tempArray),
                                                               EepromConsts.CHECKSUM_SIZE_ADDRESS);
                Int64 dbChecksumSize = BitConverter.ToInt64(tempArray, 0);
                // A zero checksum length means no cal set was ever written.
                if (dbChecksumSize == 0)
                {
                    throw (new Exception("CRFSEepromAccess::ReadDataSetFromFlash error:  cal data is empty\r\n"));
                }

                // Read the dataset checksum
                moveItem = new byte[dbChecksumSize];
                m_SourceApi.SourceApi.FlashMemory.Read<byte>(new ArraySegment<byte>(moveItem),
                                                               EepromConsts.CHECKSUM_DATA_ADDRESS);
            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }

            // Use the device serial number to identify devices, because the eeprom is replaced with each PCA issue.

            if (AlignDataFactory.Instance.InitialVersionNumber < 650)
            {
                // Cannot re-write the versionInformation.ini file because the inscounter has already incremented
                // Force the re-write with a return value of true
                return true;
            }
            else
            {
                starter = AlignDataFactory.Instance.GetCalFile("Src_SerialNumber") as StringCalFile;

                // On the first run the checksum is recorded under the "Starter" index and reported
                // as changed.
                if (starter.Indices.Count == 0)
                {
                    starter.SetValue("Starter", BitConverter.ToString(moveItem), true);
                    return true;
                }
                string ini_value = starter[starter.Indices[0]];
                string chksum_value = BitConverter.ToString(moveItem);

                if (string.Equals(chksum_value, ini_value))
                {
                    return false;
                }
                else
                {
                    starter[starter.Indices[0]] = chksum_value;
                    return true;
                }
            }
        }

        /// <summary>
        /// Copies every flash table with a matching cal file into the align-data factory. The
        /// version and serial-number tables keep their local values.
        /// </summary>
        public void GetCalDataFromFlashToAlignDataSet()
        {
            if (m_SourceApi.SourceApi == null)
            {
                return;
            }

            try
            {
                m_CRFSInterruptMonitor.BlockInterruptThread();
                GetDataSetFromFlash();
            }
            finally
            {
                m_CRFSInterruptMonitor.ReleaseInterruptThread();
            }
            if (m_DataSet == null)
            {
                return;
            }

            //  move cal data into AlignDataFactory
            //  do not move the information tables.
            for (int i = 0; i < m_DataSet.Tables.Count; i++)
            {
                DataTable table = m_DataSet.Tables[i];
                BaseCalFile bcfile = AlignDataFactory.Instance.GetCalFile(table.TableName);
                if (bcfile != null &&
                    !bcfile.FileName.Equals("DatabaseVersion") &&
                    !bcfile.FileName.Equals("VersionInformation") && 
                    !bcfile.FileName.Equals("Src_SerialNumber"))
                {
                    if (bcfile is BasicCalFile)
                    {
                        BasicCalFile basicCalFile = bcfile as BasicCalFile;
                        Dictionary<int, double> calDict = new Dictionary<int, double>();
                        for (int j = 0; j < table.Rows.Count; j++)
                        {
                            DataRow row = table.Rows[j];
                            calDict.Add((int)row["Index"], (double)row["Value"]);
                        }
                        basicCalFile.CopyFrom(calDict);
                    }
                    else if (bcfile is IntegerCalFile)
                    {
                        IntegerCalFile IntegerCalFile = bcfile as IntegerCalFile;
                        Dictionary<int, int> calDict = new Dictionary<int, int>();
                        for (int j = 0; j < table.Rows.Count; j++)
                        {
                            DataRow row = table.Rows[j];
                            calDict.Add((int)row["Index"], (int)row["Value"]);
                        }
                        IntegerCalFile.CopyFrom(calDict);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the length fields, then the checksum, then the dataset. It verifies MD5 before
        /// deserializing, so corrupt flash throws instead of yielding a partial dataset.
        /// </summary>
        private void GetDataSetFromFlash()
        {
            if (m_SourceApi.SourceApi == null)
            {
                return;
            }

            m_SourceApi.SourceApi.FlashMemory.Reset();

            Byte[] tempArray = new Byte[8];
            ArraySegment<Byte> indexSeg = new ArraySegment<byte>(tempArray);
            m_SourceApi.SourceApi.FlashMemory.Read<Byte>(indexSeg, EepromConsts.DATASET_SIZE_ADDRESS);
            Int64 ds_length = BitConverter.ToInt64(tempArray, 0);

            // Read the dataset checksum size
            tempArray = new byte[8];
            m_SourceApi.SourceApi.FlashMemory.Read<byte>(new ArraySegment<byte>(tempArray),
                                                           EepromConsts.CHECKSUM_SIZE_ADDRESS);
            Int64 dbChecksumSize = BitConverter.ToInt64(tempArray, 0);

            // some sort of error checking
            if (ds_length == -1 || dbChecksumSize == 0)
            {
                throw (new Exception("CRFSEepromAccess::ReadDataSetFromFlash error:  cal data is empty\r\n"));
            }

            // Read the dataset checksum
            byte[] dbChecksumData = new byte[dbChecksumSize];
            m_SourceApi.SourceApi.FlashMemory.Read<byte>(new ArraySegment<byte>(dbChecksumData),
                                                           EepromConsts.CHECKSUM_DATA_ADDRESS);

            // Read the dataset
            byte[] byte_ds = new byte[ds_length];
            m_SourceApi.SourceApi.FlashMemory.Read<byte>(new ArraySegment<byte>(byte_ds),
                                                         EepromConsts.DATASET_DATA_ADDRESS);

            MemoryStream target = new MemoryStream(byte_ds);
            BinaryFormatter serializer = new BinaryFormatter();

            bool checksum_comparison = true;
            if (dbChecksumData != null)
            {
                target.Position = 0;

                MD5CryptoServiceProvider checksumObject = new MD5CryptoServiceProvider();
                // The hash is taken over the whole stored array, including zero padding, which
                // matches how the write side hashes it.
                Byte[] calculatedChecksum = checksumObject.ComputeHash(target);
                if (calculatedChecksum.Length != dbChecksumData.Length)
                {
                    checksum_comparison = false;
                }
                for (int i = 0; i < calculatedChecksum.Length && checksum_comparison; i++)
                {
                    checksum_comparison = (calculatedChecksum[i] == dbChecksumData[i]) ? true : false;

                }
            }
            if (!checksum_comparison || dbChecksumData == null)
            {
                throw (new Exception("CRFSEepromAccess::ReadDataSetFromFlash error: checksum error\r\n"));
            }

            // ComputeHash leaves the stream at the end, so it is rewound before deserializing.
            target.Position = 0;
            m_DataSet = (DataSet)serializer.Deserialize(target);
            target.Close();
        }

        /// <summary>
        /// Serializes only the Src_ tables except Src_SerialNumber, then writes them to flash with
        /// an MD5 checksum. It then reloads them, which verifies the write.
        /// </summary>
        private void WriteDataSetToFlash()
        {
            // MEMO:  cannot just use the alignDataFactory dataset, because it has 50+ tables.  
            // we only need those that we want

            // export all dataset to files (serializing )

            // First, make sure that the the cal file dictionaries are up to date.
            // They are not updated until you call cal_file.Update()
            List<string> calFileNames = AlignDataFactory.Instance.GetCalFileNames();
            for (int i = 0; i < calFileNames.Count; i++)
            {
                string calFileName = calFileNames[i];
                // Update() pushes each cal file's dictionary into its table. Without it,
                // FillDataSet would export stale values.
                if (calFileName.StartsWith("Src_") && (!calFileName.Equals("Src_SerialNumber")))
                {
                    AlignDataFactory.Instance.GetCalFile(calFileName).Update();
                }
            }

            AlignDataSet dataSet = AlignDataFactory.Instance.SrcAlignDataSet;
            dataSet.Clear();   // total reset
            // second, fill the data set with information
            AlignDataFactory.Instance.FillDataSet(dataSet, true, false, false);

            // Third, export the information that we want
            // remember, that includes the Ini files!
            DataTableCollection dtc = dataSet.Tables;
            DataSet ds = new DataSet();
            DataTableCollection dtc2 = ds.Tables;
            bool foundit = false;
            for (int i = 0; i < dtc.Count && !foundit; i++)
            {
                DataTable table = dtc[i];
                String name = table.TableName;
                if( name.StartsWith("Src_") && ! name.Equals("Src_SerialNumber"))
                {
                    dtc2.Add( table.Copy() );
                }
            }

            ds.RemotingFormat = SerializationFormat.Binary;

            // fourth, write to binary
            MemoryStream fileContentStream = new MemoryStream();
            BinaryFormatter serializer = new BinaryFormatter();
            serializer.Serialize(fileContentStream, ds);

            // Write to the EEProm
            byte[] byte_ds = fileContentStream.ToArray();
            // Rounds up to the next multiple of 8, and always adds 8 even when already aligned.
            // Example: 100 becomes 104, and 104 becomes 112.
            Int32 eepromByteSize = (Int32)((byte_ds.Length & 0xFFFFFFF8) + 8);
            byte[] ds_byte_array = new byte[eepromByteSize];

            for (int i = byte_ds.Length; i < eepromByteSize; i++)
            {
                ds_byte_array[i] = 0;  // zero fill the rest of the array... otherwise we will get error in ReadEepromData()
            }
            byte_ds.CopyTo(ds_byte_array, 0);

            // The data is written before the size fields, so an interrupted write leaves the old
            // sizes pointing at new bytes. The checksum then fails on read.
            if (!m_SourceApi.SourceApi.FlashMemory.Write<Byte>(new ArraySegment<byte>(ds_byte_array), EepromConsts.DATASET_DATA_ADDRESS))
            {
                throw (new Exception("CRFSEepromAccess::WriteDataSetToFlash error: writing DataSet error\r\n"));
            }

            // write the dataset size
            byte[] ds_length = BitConverter.GetBytes((Int64)ds_byte_array.Length);
            if (!m_SourceApi.SourceApi.FlashMemory.Write<Byte>(new ArraySegment<byte>(ds_length), EepromConsts.DATASET_SIZE_ADDRESS))
            {
                throw (new Exception("CRFSEepromAccess::WriteDataSetToFlash error: writing DataSet size error\r\n"));
            }


            // write the DB checksum
            MD5CryptoServiceProvider checksumObject = new MD5CryptoServiceProvider();
            byte[] checksum = checksumObject.ComputeHash(ds_byte_array);

            // A 16-byte MD5 pads to 24 bytes, which fits below the dataset at 256. The stored size
            // remains 16, so only the real hash is compared.
            Int32 checksumByteSize = (Int32)((checksum.Length & 0xFFFFFFF8) + 8);
            byte[] eeprom_checksum_byte_array = new byte[checksumByteSize];
            for (int i = 0; i < checksumByteSize; i++)
            {
                eeprom_checksum_byte_array[i] = 0;  // zero fill the rest of the array... otherwise we will get error in ReadEepromData()
            }
            checksum.CopyTo(eeprom_checksum_byte_array, 0);

            if (!m_SourceApi.SourceApi.FlashMemory.Write<Byte>(new ArraySegment<byte>(eeprom_checksum_byte_array), EepromConsts.CHECKSUM_DATA_ADDRESS))
            {
                throw (new Exception("CRFSEepromAccess::WriteDataSetToFlash error: writing DataSet checksum error\r\n"));
            }

            // write the DB checksum size
            byte[] checksum_size = BitConverter.GetBytes((Int64)checksum.Length);
            if (!m_SourceApi.SourceApi.FlashMemory.Write<Byte>(new ArraySegment<byte>(checksum_size), EepromConsts.CHECKSUM_SIZE_ADDRESS))
            {
                throw (new Exception("CRFSEepromAccess::WriteDataSetToFlash error: writing DataSet checksum size error\r\n"));
            }

            fileContentStream.Close();

            StringCalFile fc = AlignDataFactory.Instance.GetCalFile("Src_SerialNumber") as StringCalFile;
            // Recording the checksum here keeps CalDataChecksumChanged from reporting this write
            // as a change.
            if (fc.Indices.Count == 0)
            {
                fc.SetValue("Starter", BitConverter.ToString(checksum), true);
            }
            else
            {
                fc[fc.Indices[0]] = BitConverter.ToString(checksum);
            }

            GetDataSetFromFlash();
        }
    }
}
