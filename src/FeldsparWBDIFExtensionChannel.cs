/*
 * Talks to an extension device found by DeviceName and HardwareSuffix: a two-byte command and
 * response reads the two stream mark flags, EnableMarks and DisableMarks send three-byte IRQ_CTRL
 * commands, and SendData and ReceiveData move int arrays. Bind must run first; the mark methods do
 * nothing when no device was found.
 */
using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Logging;



namespace HADS
{
    public class FeldsparWBDIFExtensionChannel : LogicalMeasHW
    {
        const byte GET_EVENTS = 0x40;
        const byte IRQ_CTRL = 0x41;

        private HwMgr.Devices.NonTransparentBridgeDevice m_DevInfo;

        private string m_DeviceName;
        public string DeviceName
        {
            get { return m_DeviceName; }
            set { m_DeviceName = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The as cast leaves m_DevInfo null when the device is missing or of another type.
            m_DevInfo = HwMgr.HardwareManager.Instance.GetPciDeviceExtension(DeviceName, this.HardwareSuffix) as HwMgr.Devices.NonTransparentBridgeDevice; 
        }

        public void GetStreamMarks(out bool mark1, out bool mark2)
        {
            byte[] retData = new byte[2];
            byte[] sndData = new byte[] { GET_EVENTS, 0};

            if (m_DevInfo != null)
            {
                m_DevInfo.WriteToDevice(m_DevInfo.Channel, sndData, 2, -1, null);
                m_DevInfo.ReadFromDevice(m_DevInfo.Channel, retData, 2, -1, null, true);
            }

            // With no device the buffer stays zero, so both marks read as false.
            mark1 = retData[0] != 0;
            mark2 = retData[1] != 0;
 
        }

        public void EnableMarks()
        {
            // Enable and disable differ only in the last byte, 1 or 0.
            byte[] sndData = new byte[] { IRQ_CTRL, 1, 1 };

            if (m_DevInfo != null)
            {
                m_DevInfo.WriteToDevice(m_DevInfo.Channel, sndData, sndData.Length, -1, null);
            }
        }

        public void DisableMarks()
        {
            byte[] sndData = new byte[] { IRQ_CTRL, 1, 0 };

            if (m_DevInfo != null)
            {
                m_DevInfo.WriteToDevice(m_DevInfo.Channel, sndData, sndData.Length, -1, null);
            }
        }
    
        public void SendData(int channel, int[] data)
        {
            m_DevInfo.WriteData(data,data.Length,-1, null);
        }

        public void ReceiveData(int channel, int[] data)
        {
            m_DevInfo.ReadData(channel, new ArraySegment<Int32>(data),data.Length,-1, null);
        }
    }
}
