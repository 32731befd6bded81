/*
 * Listens for PCIe hot-plug events on a "hotplug" channel of a non-transparent bridge device and
 * exposes the latest event's fields through the base-class properties. Bind opens the channel.
 * Monitor starts an asynchronous read loop on the channel's file handle. Each completed read is
 * split into the six fields and reported through FireNotify, and only then is the next read
 * started. Every event overwrites the previous event's fields.
 */
using System;
using System.Text;

using Agilent.Physics;
using Microsoft.Win32.SafeHandles;          // SafeFileHandle

using HwMgr;
using HwMgr.Devices;                        // NonTransparentBridgeDevice

using System.IO;

namespace HADS
{
    public class FeldsparWBDIFHotPlugMonitor : PcieHotPlugMonitor
    {
        /// <summary>
        /// Must be set before Bind, which combines it with HardwareSuffix to find the bridge
        /// device.
        /// </summary>
        public string DeviceName = null;

        private NonTransparentBridgeDevice devInfo;
        private NonTransparentBridgeDevice.NonTransparentBridgeChannel hotPlugChannel;
        private byte[] m_Buffer;
        private FileStream m_Stream;

        private string m_Action;
        private string m_SubsystemVendor;
        private string m_SubsystemDevice;
        private string m_Class;
        private string m_Vendor;
        private string m_Device;

        public override string Action { get { return m_Action; } }
        public override string SubsystemVendor { get { return m_SubsystemVendor; } }
        public override string SubsystemDevice { get { return m_SubsystemDevice; } }
        public override string Class { get { return m_Class; } }
        public override string Vendor { get { return m_Vendor; } }
        public override string Device { get { return m_Device; } }

        public override EnumeratorType Enumerator { get { return EnumeratorType.PciNTB; } }

        public override void Bind(HardwareManager hwMgr)
        {
            this.devInfo = HwMgr.HardwareManager.Instance.GetPciDeviceExtension(DeviceName, HardwareSuffix) as NonTransparentBridgeDevice;
            // A single 1024-byte buffer is reused by every read.
            m_Buffer = new byte[1024];
            hotPlugChannel = this.devInfo.OpenNewChannel("hotplug", false);
        }

        public override void Init()
        {
        }

        public override void Monitor(NotifyDelegate delegateIn)
        {
            // No reads are started for simulated hardware, when no channel was opened, or when the
            // handle is invalid.
            if (this.hotPlugChannel != null && !SimulatedHardware)
            {
                SafeFileHandle fd = hotPlugChannel.Fd;
                if (!fd.IsInvalid)
                {
                    // The stream is opened for asynchronous reads with a 512-byte internal buffer,
                    // while each read requests up to 1024 bytes.
                    m_Stream = new System.IO.FileStream(fd, System.IO.FileAccess.Read, 512, true);
                    m_NotifyDelegate = delegateIn;
                    IAsyncResult result = m_Stream.BeginRead(m_Buffer, 0, 1024, new AsyncCallback(ProcessNotification), this);
                }
            }
        }

        /// <summary>
        /// Each completion parses and reports one event, then starts the next read, so monitoring
        /// continues until a read fails or the channel closes.
        /// </summary>
        private static void ProcessNotification(IAsyncResult result)
        {
            FeldsparWBDIFHotPlugMonitor asyncObj = result.AsyncState as FeldsparWBDIFHotPlugMonitor;
            if (asyncObj != null)
            {
                try
                {
                    int numBytesRead = asyncObj.m_Stream.EndRead(result);
                    // A zero-byte read ends the loop without starting another.
                    if (numBytesRead == 0)
                        return;
                    try
                    {
                        asyncObj.ParseBuffer(numBytesRead);
                        asyncObj.FireNotify();
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // A short message is skipped.
                    }
                    // Only one read is outstanding at a time, so the shared buffer and fields are
                    // not overwritten while an event is parsed and reported.
                    result = asyncObj.m_Stream.BeginRead(asyncObj.m_Buffer, 0, 1024, new AsyncCallback(ProcessNotification), asyncObj);
                }
                catch (Exception)
                {
                    // The channel can no longer be read; monitoring ends.
                }
            }
        }

        private void ParseBuffer(int numBytes)
        {
            // Splits on spaces and colons, and empty pieces from adjacent separators still count.
            // Fields 2 to 7 are used, so a message with fewer than eight pieces throws
            // IndexOutOfRangeException, which ProcessNotification skips.
            string[] fields = 
			Encoding.ASCII.GetString(m_Buffer, 0, numBytes).Split(" :".ToCharArray());
            m_Action = fields[2];
            m_SubsystemVendor = fields[3];
            m_SubsystemDevice = fields[4];
            m_Class = fields[5];
            m_Vendor = fields[6];
            m_Device = fields[7];
        }

    }
}
