/*
 * Keeps up to six FPGA image files in a T2 folder under the model path and streams a chosen one to
 * the hardware through two latches. A table of StoredFpgaInfo entries, indexed by slot, is read
 * from FpgaInfo.xml once by LoadDirectoryInfo. Each public method that touches slots calls
 * LoadDirectoryInfo first. StoreImage copies a file into a slot and writes the table back.
 * loadFpgaImage sets the enable latch, pushes the image in chunks through the data latch, then
 * clears enable.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Agilent.Physics;
using Agilent.PhysicsServices;
using System.Collections;
using System.Net;

namespace HADS
{
    
    public class T2FpgaControl : LogicalMeasHW
    {
        /// <summary>
        /// Set to 1 for the whole transfer in loadFpgaImage and back to 0 afterwards.
        /// </summary>
        public Latch m_ReconfigEnable;

        /// <summary>
        /// Receives each byte chunk of the image.
        /// </summary>
        public Latch m_ReconfigData;
        
        /// <summary>
        /// Becomes true only once the table has been read or created, so a failed directory
        /// creation is retried on the next call.
        /// </summary>
        private bool m_DirLoaded;
        
        /// <summary>
        /// Slot table indexed by image number; when created here it always has six entries, and it
        /// stays null if the directory could not be created.
        /// </summary>
        private StoredFpgaInfo[] m_FpgaInfo;

        public T2FpgaControl()
        {
            m_DirLoaded = false;
        }

        /// <summary>
        /// Both latches need binding to the hardware manager before they can be set.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_ReconfigEnable.Bind(hwMgr);
            m_ReconfigData.Bind(hwMgr);
        }

        /// <summary>
        /// Returns one Hashtable per used slot, keyed by the slot index as a string; unused slots
        /// are skipped, so an empty table gives an empty list.
        /// </summary>
        public ArrayList getInstalledFpgaImages()
        {
            ArrayList list = new ArrayList();
            LoadDirectoryInfo();
            if (m_FpgaInfo != null)
            {
                for (int ii = 0; ii < m_FpgaInfo.Length; ii++)
                {
                    if (m_FpgaInfo[ii].SlotUsed)
                    {
                        Hashtable ht = new Hashtable();
                        ht.Add(@"ImageNumber", ii.ToString());
                        // Design, part and build date are not tracked in the table, so they are
                        // reported as empty strings.
                        ht.Add(@"DesignName", @"");
                        ht.Add(@"PartName", @"");
                        ht.Add(@"BuildDate", @"");
                        ht.Add(@"ImageName", m_FpgaInfo[ii].ImageName);
                        ht.Add(@"InstallDate", m_FpgaInfo[ii].InstallDate);
                        list.Add(ht);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Matches the slot 0 that StoreImage never writes to.
        /// </summary>
        public UInt32 getCurrentFpgaImage()
        {
            return 0;  // we will always load to user number zero
        }

        /// <summary>
        /// Returns 0 on success and -1 for a number above 5, an unused slot, a missing table or any
        /// exception during the transfer.
        /// </summary>
        public int loadFpgaImage(UInt32 imageNumber)
        {
            // make sure the image number is valid
            if ((imageNumber < 0) || (imageNumber > 5))
            {
                return -1;
            }
            // make sure the slot is used
            LoadDirectoryInfo();
            if ((m_FpgaInfo == null) || (!m_FpgaInfo[imageNumber].SlotUsed))
            {
                return -1;
            }
            byte[] ByteArray = null;
            FileStream fstrm = null;
            BinaryReader fread = null;
            int result = 0;
            try
            {
                // Same folder that StoreImage copies into, so the internal file name resolves to
                // the stored copy.
                string DirName = Path.Combine(Path.Combine(PathModelOptions.Instance.Path, "FPGA", "Reconfig"), "T2");
                string FileName = Path.Combine(DirName, m_FpgaInfo[imageNumber].InternalFileName);
                // transfer 16K bytes at a time
                UInt32 BytesToSend = (4 * 1024);
                UInt32 BytesLoaded = 0;
                fstrm = File.Open(FileName, FileMode.Open);
                fread = new BinaryReader(fstrm);
                // Create our transfer array
                ByteArray = new byte[BytesToSend * 4];
                m_ReconfigEnable.Set(1);
                // Example: a 20000-byte file is 5000 words, so the first pass sends 16384 bytes
                // and repeats, and the second sends 904 words, 3616 bytes, and ends the loop
                // because it was short. A file of exactly 16384 bytes gives a second pass that
                // sends a zero-length chunk.
                do
                {
                    BytesLoaded = 0;
                    while (BytesLoaded < BytesToSend)
                    {
                        try
                        {
                            // A trailing 1 to 3 bytes that do not fill a word make ReadInt32 throw
                            // and are not sent.
                            int Nextint = fread.ReadInt32();
                            // convert to network byte order
                            Nextint = IPAddress.HostToNetworkOrder(Nextint);
                            // BitConverter writes the swapped value in host order, so on a
                            // little-endian host each word lands in the buffer most significant
                            // byte first.
                            Buffer.BlockCopy(BitConverter.GetBytes(Nextint), 0, ByteArray, ((int)BytesLoaded * 4), 4);
                            BytesLoaded++;
                        }
                        catch
                        {
                            // we normally get an exception at the end of the file, so ignore
                            break;
                        }
                    }
                    // now, send the data to the FPGA
                    m_ReconfigData.Set((int)BytesLoaded * 4, ByteArray, 0);
                }
                while (BytesLoaded == BytesToSend);
            }
            // no-backout opportunity. so handle all exceptions.
            catch { result = -1; }
            finally
            {
                if (ByteArray != null)
                {
                    ByteArray = null;
                }
                if (fstrm != null)
                {
                    fstrm.Close();
                }
            }
            // Enable is cleared even if the transfer stopped partway, and the method returns -1
            // if an exception was caught.
            m_ReconfigEnable.Set(0);
            return result;
        }

        /// <summary>
        /// Slot 0 is refused, so only slots 1 to 5 can be filled; errors are reported through
        /// insertError rather than thrown.
        /// </summary>
        public void StoreImage(string fileName, int slotNumber, string imageName)
        {
            if ((slotNumber <= 0) || (slotNumber >= 6))  // only slots 1-5 are user slots
            {
                insertError(ReportEnumType.ERROR, "slot number is out of range");
                return;
            }
            LoadDirectoryInfo();
            if (m_FpgaInfo != null)
            {
                // The random internal name is made once per slot and then reused, so storing into
                // the same slot again overwrites the same file.
                if (m_FpgaInfo[slotNumber].InternalFileName == null)
                {
                    m_FpgaInfo[slotNumber].InternalFileName = Path.GetRandomFileName();
                }
                string DirName = Path.Combine(Path.Combine(PathModelOptions.Instance.Path, "FPGA", "Reconfig"), "T2");
                string FileName = Path.Combine(DirName, m_FpgaInfo[slotNumber].InternalFileName);
                try
                {
                    File.Copy(fileName, FileName, true /* overwrite */);
                    // ImageName, SlotUsed and InstallDate change only after a successful copy.
                    m_FpgaInfo[slotNumber].ImageName = imageName;
                    m_FpgaInfo[slotNumber].SlotUsed = true;
                    m_FpgaInfo[slotNumber].InstallDate = DateTime.Now.ToString("f");
                }
                catch
                {
                    insertError(ReportEnumType.ERROR, "Failed to copy file to internal storage");
                }
            }
            // Runs even when the copy failed, so a newly generated internal name is saved while
            // the slot stays unused.
            StoreDirectoryInfo();
        }

        /// <summary>
        /// Creates the T2 folder if needed, then loads the table from FpgaInfo.xml or, if there is
        /// no such file, writes a new six-entry default table.
        /// </summary>
        private void LoadDirectoryInfo()
        {
            if (!m_DirLoaded)
            {
                string DirName = Path.Combine(Path.Combine(PathModelOptions.Instance.Path, "FPGA", "Reconfig"), "T2");
                try
                {
                    if (!Directory.Exists(DirName))
                    {
                        Directory.CreateDirectory(DirName);
                    }
                }
                catch
                {
                    insertError(ReportEnumType.ERROR, "Failed to create FGPA reconfiguration directory");
                    // Leaves m_FpgaInfo null, which is why callers test it before use.
                    return;
                }
                string FileName = Path.Combine(DirName, "FpgaInfo.xml");
                if (File.Exists(FileName))
                {
                    FileStream fstrm = new FileStream(FileName, FileMode.Open);
                    try
                    {
                        XmlSerializer serializer = XmlSerializerCache.Current.GetSerializer(typeof(StoredFpgaInfo[]));
                        // The table takes whatever length the file holds.
                        m_FpgaInfo = serializer.Deserialize(fstrm) as StoredFpgaInfo[];
                    }
                    catch
                    {
                        // An unreadable file is replaced in memory by six empty entries; the file
                        // itself is left as it was until the next store.
                        m_FpgaInfo = new StoredFpgaInfo[6];
                        for (int ii = 0; ii < m_FpgaInfo.Length; ii++)
                        {
                            m_FpgaInfo[ii] = new StoredFpgaInfo();
                        }
                        insertError(ReportEnumType.ERROR, "Failed to read FGPA reconfiguration XML directory");
                    }
                    fstrm.Close();
                }
                else
                {
                    // create the array with default entries
                    m_FpgaInfo = new StoredFpgaInfo[6];
                    for (int ii = 0; ii < m_FpgaInfo.Length; ii++)
                    {
                        m_FpgaInfo[ii] = new StoredFpgaInfo();
                    }
                    try
                    {
                        FileStream fstrm = new FileStream(FileName, FileMode.Create);
                        XmlSerializer serializer = XmlSerializerCache.Current.GetSerializer(m_FpgaInfo.GetType());
                        serializer.Serialize(fstrm, m_FpgaInfo);
                        fstrm.Close();
                    }
                    catch
                    {
                        insertError(ReportEnumType.ERROR, "Failed to create FGPA reconfiguration information file");
                    }
                }
                // Also set after a read or write failure, so later calls use the in-memory table
                // rather than the file.
                m_DirLoaded = true;
            }
        }

        private void StoreDirectoryInfo()
        {
            // Serializes the table over FpgaInfo.xml without reading the folder first, so it
            // relies on LoadDirectoryInfo having created it.
            string FileName = Path.Combine(Path.Combine(PathModelOptions.Instance.Path, "FPGA", "Reconfig"), "T2", "FpgaInfo.xml");
            try
            {
                FileStream fstrm = new FileStream(FileName, FileMode.Create);
                XmlSerializer serializer = XmlSerializerCache.Current.GetSerializer(typeof(StoredFpgaInfo[]));
                serializer.Serialize(fstrm, m_FpgaInfo);
                fstrm.Close();
            }
            catch
            {
                insertError(ReportEnumType.ERROR, "Failed to create FGPA reconfiguration information file");
            }
        }
    }
}
