/*
 * Puts two noise-source drivers behind one API: a Toronado control found in Bind and a USB noise
 * source found in ReBind, either of which may be absent. Each call picks a driver from the
 * selected noise-source type and from whether the Toronado reports a connected SNS. Before using
 * the Toronado, each call copies the selected type into its NoiseSourceMode. The USB source
 * handles power, temperature and settling only for INTERNAL, while the Toronado is preferred
 * whenever its SNS is connected.
 */
using System.Collections;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.SignalControl;
using Agilent.Physics.Frontend;
using Agilent.Physics.Backend;
using Agilent.Physics.HardwareManagement;
using Agilent.Physics.UninstrumentedCommand;
using Agilent.Physics.Utilities;
using Agilent.PhysicsServices;
using Agilent.SAPhysics.NoiseSource;
using HADS.Common.HardwareObjectsAndDrivers.NoiseSource;
using HADS.GendigControl;
using Agilent.SAPlatform.TunableFilterSoftDriver;

namespace HADS
{
    public class NoiseSourceManager : LogicalMeasHW
    {
        /// <summary>
        /// Starts as EXTERNAL. The setter below only stores it, and the value reaches the Toronado
        /// driver on the next call that uses that driver.
        /// </summary>
        private NoiseSourceType m_CurrentNoiseSourceType = NoiseSourceType.EXTERNAL;
        private ToronadoNoiseSourceControl m_ToronadoNS;
        private ExternalUsbNoiseSource m_UsbNS;
        private bool m_Power; 

        public NoiseSourceType NoiseSourceType
        {
            get
            {
                return m_CurrentNoiseSourceType;
            }
            set
            {
                m_CurrentNoiseSourceType = value;
            }
        }

        public bool ValidHardware
        {
            get
            {
                // True when either driver is bound and reports valid hardware.
                bool validHardware = false;

                if (m_ToronadoNS != null && m_ToronadoNS.ValidHardware)
                {
                    validHardware = true;
                }

                if (m_UsbNS != null && m_UsbNS.ValidHardware)
                {
                    validHardware = true;
                }

                return validHardware;
            }
        }

        public double SnsTemperature
        {
            get 
            {
                // Stays 0.0 when no driver qualifies, as with an EXTERNAL type and no connected
                // SNS.
                double snsTemperature = 0.0;

                if (m_ToronadoNS != null && m_ToronadoNS.IsSnsConnected)
                {
                    m_ToronadoNS.NoiseSourceMode = m_CurrentNoiseSourceType;
                    snsTemperature = m_ToronadoNS.SnsTemperature;
                }
                else if(m_UsbNS != null && m_CurrentNoiseSourceType == NoiseSourceType.INTERNAL)
                {
                    snsTemperature = m_UsbNS.SnsTemperature;
                }

                return snsTemperature; 
            }
        }

        public bool PowerOn
        {
            get 
            {
                return m_Power; 
            }            
            set 
            {
                // Nothing happens when the requested state equals the cached one, so the cache
                // must match the hardware for later changes to get through.
                if (m_Power != value)
                {
                    // Toronado NS Power on/off
                    if (m_ToronadoNS != null)
                    {
                        m_ToronadoNS.NoiseSourceMode = m_CurrentNoiseSourceType;

                        // EXTERNAL switches the Toronado whenever it is present. INTERNAL switches
                        // it only when an SNS is connected, and otherwise the cache is just
                        // refreshed from the device.
                        if (m_CurrentNoiseSourceType == NoiseSourceType.EXTERNAL)
                        {
                            m_ToronadoNS.PowerOn = value;
                        }
                        else if (m_ToronadoNS.IsSnsConnected)
                        {
                            m_ToronadoNS.PowerOn = value;
                        }

                        // The cache takes the driver's read-back state, which may differ from the
                        // requested value.
                        m_Power = m_ToronadoNS.PowerOn;
                    }

                    // USB NS Power on/off
                    if (m_UsbNS != null && m_CurrentNoiseSourceType == NoiseSourceType.INTERNAL)
                    {
                        m_UsbNS.PowerOn = value;
                        m_Power = m_UsbNS.PowerOn;
                    }
                }
        }
        }

        public override void Bind(HardwareManager hardwareManager)
        {
            // The as casts leave a field null when the object is absent or of another type, and
            // every member here skips a null driver.
            m_ToronadoNS = hardwareManager.GetHardware("ToronadoNoiseSourceControl") as ToronadoNoiseSourceControl;

            ReBind(hardwareManager); 
        }

        public override bool ReBind(HardwareManager hardwareManager)
        {
            // Only the USB source is looked up again on a rebind, and false is returned in every
            // case.
            m_UsbNS = hardwareManager.GetHardware("ExternalUsbNoiseSource") as ExternalUsbNoiseSource;

            return false;
        }

        public void SetSnsCalData(byte[] eepromIndexBlock, byte[] eepromDataBlock)
        {
            if (m_ToronadoNS != null && m_ToronadoNS.IsSnsConnected)
            {
                m_ToronadoNS.SetSnsCalData(eepromIndexBlock, eepromDataBlock); 
            }
            else if (m_UsbNS != null)
            {
                // The USB source gets the data whenever the Toronado has no SNS connected,
                // whatever the selected type.
                m_UsbNS.SetSnsCalData(eepromIndexBlock, eepromDataBlock); 
            }
        }

        public Hashtable GetSnsCalData(Agilent.SAPhysics.NoiseSource.EepromFormatType format)
        {
            // An EXTERNAL type or the PHX format returns an empty table without touching either
            // driver.
            if (this.m_CurrentNoiseSourceType == NoiseSourceType.EXTERNAL || format == Agilent.SAPhysics.NoiseSource.EepromFormatType.PHX)
            {
                return new Hashtable(); 
            }

            if (m_ToronadoNS != null && m_ToronadoNS.IsSnsConnected)
            {
                m_ToronadoNS.NoiseSourceMode = m_CurrentNoiseSourceType;
                return m_ToronadoNS.GetSnsCalData(format); 
            }
            else if (m_UsbNS != null)
            {
                return m_UsbNS.GetSnsCalData(format); 
            }
            return new Hashtable(); 
        }


        public void SettleAdditionalBasedOnFreq(double startFreq)
        {
            if (this.m_ToronadoNS != null)
            {
                m_ToronadoNS.NoiseSourceMode = m_CurrentNoiseSourceType;

                if (this.m_CurrentNoiseSourceType == NoiseSourceType.EXTERNAL ||
                    (this.m_CurrentNoiseSourceType == NoiseSourceType.INTERNAL && m_ToronadoNS.IsSnsConnected))
                {

                    m_ToronadoNS.SettleAdditionalBasedOnFreq(startFreq);
                }
                
            }

            // For INTERNAL with the SNS connected and a USB source present, both drivers settle.
            if (this.m_UsbNS != null && this.m_CurrentNoiseSourceType == NoiseSourceType.INTERNAL)
            {
                m_UsbNS.SettleAdditionalBasedOnFreq(startFreq);
            }
        }
    }

}
