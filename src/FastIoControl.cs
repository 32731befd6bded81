/*
 * Starts and stops a device-side transfer on a bridge device by writing small command mailboxes to
 * its channel. Bind resolves the device from DeviceName and HardwareSuffix and clears m_dmaActive,
 * so it must run before StartSending or StopSending. The flag makes the two calls alternate: a
 * start while active and a stop while idle write nothing.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using Agilent.CommonBaseband.HWControl;

namespace HADS
{
    public class FastIoControl : LogicalMeasHW
    {
        public string DeviceName;

        private HwMgr.Devices.NonTransparentBridgeDevice devInfo;

        private Boolean m_dmaActive;

        public override void Bind(HardwareManager hwMgr)
        {
            // The as cast yields null when the extension found is not a
            // NonTransparentBridgeDevice.
            devInfo = HwMgr.HardwareManager.Instance.GetPciDeviceExtension(
                DeviceName, HardwareSuffix) as HwMgr.Devices.NonTransparentBridgeDevice;
            m_dmaActive = false;
        }
        public override void Init()
        {

        }

        public void StartSending(UInt32 physicalAddress, UInt32 physicalSize, UInt32 captureLength)
        {
            // Only the first 14 bytes are sent: two command bytes, then address, size and length
            // as 32-bit values in BitConverter's host byte order at offsets 2, 6 and 10.
            Byte[] mailbox = new Byte[20];
            mailbox[0] = 9;
            mailbox[1] = 12;     // command: StartSending

            // parameters
            System.Buffer.BlockCopy(BitConverter.GetBytes(physicalAddress),
                0, mailbox, 2, 4);                          // user module data BAR0 address
            System.Buffer.BlockCopy(BitConverter.GetBytes(physicalSize),
                0, mailbox, 6, 4);                          // block length in bytes
            System.Buffer.BlockCopy(BitConverter.GetBytes(captureLength),
                0, mailbox, 10, 4);                         // sweep length in bytes

            // While a transfer is active, new parameters are dropped until StopSending clears the
            // flag.
            if (!m_dmaActive)
            {
                devInfo.WriteToDevice(devInfo.Channel, mailbox, 14, -1, null);
                m_dmaActive = true;
            }
        }

        public void StopSending()
        {
            Byte[] mailbox = new Byte[20];
            mailbox[0] = 10;
            mailbox[1] = 0;     // command: StopSending
            if (m_dmaActive)
            {
                // Only the two command bytes go to the device.
                devInfo.WriteToDevice(devInfo.Channel, mailbox, 2, -1, null);
                m_dmaActive = false;
            }
        }
    }
}
