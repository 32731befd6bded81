/*
 * Presents a storage device reached over an RPC channel as a source and store of captures. Bind
 * has to run first: it finds the PCI device's bridge info and opens the channel on its path, and
 * both ValidHardware and Setup use that channel. Setup tests the connection once, opens the device
 * and caches its handle and addresses. GetCaptures runs Setup itself, reads the device's user
 * directory and rebuilds one Capture from it, with CaptureBinder limiting the types it may create.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using HADS.SigAcq;
using Agilent.Common.MemoryManager;
using Agilent.SAPhysics.CapturePlayback;
using HADS.StreamStore;

namespace HADS
{
    public class ConduantStorageArray : CaptureManagerClient
    {
        public string DeviceName;
        
        private HwMgr.Devices.NonTransparentBridgeDevice devInfo;

        private ConduantStreamStoreRpc m_Channel = null;
        private Boolean m_HardwareTested;
        private Boolean m_HardwareValid;
        private Boolean m_Opened;
        private SSHandle XlrDeviceHandle;
        private UInt32 m_PhysicalAddress;
        private UInt32 m_PhysicalSize;
        private uint m_UserAddress;
        private uint m_RecordSize;

        public ConduantStorageArray()
        {    
            m_HardwareTested = false;
            m_Opened = false;
        }

        /// <summary>
        /// The connection is tested on the first read only, and the result is cached. Later reads
        /// never test again, even if the device goes away.
        /// </summary>
        public Boolean ValidHardware
        {
            get
            {
                if (!m_HardwareTested)
                {
                    m_HardwareValid = m_Channel.TestConnection();
                    m_HardwareTested = true;
                }
                return m_HardwareValid;
            }
        }

        /// <summary>
        /// Physical address of start of acquisition memory
        /// </summary>
        public uint PhysicalRecorderAddress
        {
            get { return m_PhysicalAddress; }
        }

        /// <summary>
        /// Physical length of acquisition memory
        /// </summary>
        public uint PhysicalRecorderSize
        {
            get { return m_PhysicalSize; }
        }

        /// <summary>
        /// Record size in bytes
        /// </summary>
        public uint RecordSize
        {
            get { return m_RecordSize; }
        }

        /// <summary>
        /// The bridge device's path name is the RPC port name. If the PCI device's extension info
        /// is not a bridge device, devInfo is null and reading PathName throws
        /// NullReferenceException.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            HwMgr.Devices.PciDevice pciDevice = 
                HwMgr.HardwareManager.Instance.GetPciDevice(DeviceName, HardwareSuffix);
            devInfo = pciDevice.ExtensionInfo as HwMgr.Devices.NonTransparentBridgeDevice;
            string portName = devInfo.PathName;
            m_Channel = new ConduantStreamStoreRpc(portName);
        }

        public override void Init()
        {
        }

        /// <summary>
        /// The abort handler is never read, so GetCaptures can pass null.
        /// </summary>
        public void Setup(Agilent.Physics.AbortHandler abortHandler)
        {
            if (ValidHardware)
            {
                SSHandle handle;
                m_Opened = m_Channel.XLROpen(1, out handle);
                // The handle and the addresses are written only after a successful open. After a
                // failed open they keep any earlier values, and m_Opened is false.
                if (m_Opened)
                {
                    m_PhysicalAddress = m_Channel.XLRGetBaseAddr(handle);
                    m_PhysicalSize = m_Channel.XLRGetBaseRange(handle);
                    m_UserAddress = m_Channel.XLRGetWindowAddr(handle);
                    XlrDeviceHandle = handle;
                }
            }
        }

        public Boolean StartRecording()
        {
            return false;
        }

        public Boolean StopRecording()
        {
            return false;
        }

        public override List<Capture> GetCaptures()
        {
            List<Capture> rtn = new List<Capture>();
            // Setup runs on every call, so every call tests validity and reopens the device.
            Setup(null);
            if (m_Opened)
            {
                // The buffer is sized from the reported directory length and filled from offset 0.
                uint length = m_Channel.XLRGetUserDirLength(XlrDeviceHandle);
                Byte[] buffer = new Byte[length];
                if (m_Channel.XLRGetUserDir(XlrDeviceHandle, length, 0, buffer))
                {
                    BinaryReader reader = new BinaryReader(new MemoryStream(buffer));
                    // The directory begins with two Int32 lengths, followed by the two blocks in
                    // that order. For example, lengths 8 and 120 put the first block at bytes 8 to
                    // 15 and the stream block at bytes 16 to 135. ReadBytes returns fewer bytes,
                    // and does not throw, if the buffer ends early.
                    int formatterLength = reader.ReadInt32();
                    int streamLength = reader.ReadInt32();
                    Byte[] formatter = reader.ReadBytes(formatterLength);
                    Byte[] streamdata = reader.ReadBytes(streamLength);
                    MD5 md5 = System.Security.Cryptography.MD5.Create();
                    Byte[] hash = md5.ComputeHash(streamdata);
                    BinaryFormatter outer = new BinaryFormatter();
                    // Others write the user directory too, so the formatter may make a Capture only.
                    outer.Binder = new CaptureBinder();
                    MemoryStream ms = new MemoryStream(streamdata);
                    // If the object is not a Capture, "as" yields null and that null is still
                    // added. A type the binder refuses throws SerializationException out of
                    // GetCaptures.
                    Capture cap = outer.Deserialize(ms) as Capture;
                    rtn.Add(cap);
                    
                }
            }
            return rtn;
        }

        /// <summary>
        /// Serializes the capture with BinaryFormatter into a memory stream, then copies the stream
        /// into a local byte array.
        /// </summary>
        public override void StoreCapture(Capture cap)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            MD5 md5 = MD5.Create();
            formatter.Serialize(stream, cap);
            md5.ComputeHash(stream);
            Byte[] data = stream.ToArray();
        }

        public virtual void ReadCapture(CapturePlaybackSettings settings, CapturePlaybackResults results, ArraySegmentEx<Int32> arraySegment)
        {
           
        }

        /// <summary>
        /// Binds the one type a user directory holds, Capture, and refuses any other type it names.
        /// </summary>
        private class CaptureBinder : SerializationBinder
        {
            /// <summary>
            /// Only the full type name is compared. The assembly name is ignored, so a matching
            /// name from any assembly binds to the local Capture type.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName != typeof(Capture).FullName)
                {
                    throw new SerializationException(String.Format("ConduantStorageArray: user directory type {0} is not a capture", typeName));
                }
                return typeof(Capture);
            }
        }

    }
}
