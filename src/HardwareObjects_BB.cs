/*
 * Makinen variants of the RFIO8 hardware classes. The eight ports are split over two latches,
 * ports 0–3 and ports 4–7. Each port has its own 4-bit nibble, and bit 16 selects the low-power
 * path. The analog IO class turns per-port on/off flags into these words for latch writes,
 * loopback and readback, and the control class builds words of the same layout as hop RAM sequence
 * steps. The EEPROM class adds eight attenuator latches to the base latch table, and the Rx path
 * class adds attenuator latches that are zeroed at init.
 */
using System;
using System.IO;
using System.Threading;

using Agilent.Physics;
using Agilent.Physics.Frontend;
using Agilent.Physics.HardwareManagement;
using Agilent.Physics.Logging;
using Agilent.Physics.Utilities;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.SignalControl;
using Agilent.Common.HardwareControl; // Make sure this comes after Physics Namespaces
                                      // Since Agilent.Common.HardwareControl.ILatch conflicts with legacy HadsHardware.Internal.Components.ILatch

namespace HADS
{
    public class RFIO8AnalogIOControlMakinen : RFIO8AnalogIOControl
    {
        public const int DefaultPortSwitchSetting = 0x1BBBB; // RX and TX Ports are in add-drop mode

        /// <summary>
        /// externalTxOutOn must hold at least eight flags, one per port. With the low-power path
        /// on, bit 16 is set and a port's bit 0 is set when that port is off. With it off, bit 0 is
        /// set when the port is on. Example: low-power off with ports 0 and 2 on gives senddata01 =
        /// 0x101, and low-power on with only port 1 off gives 0x10010.
        /// </summary>
        public override void EnableTxPorts(bool[] externalTxOutOn, bool lowPowerPathOn)
        {
            UInt32 senddata01 = 0;
            UInt32 senddata47 = 0;

            if (lowPowerPathOn)
            { // Low-Power Path is ON
                senddata01 |= (0x00001 << 16);  //Low-Power Path for Port 0
                senddata47 |= (0x00001 << 16);  //Low-Power Path for Port 4
                for (int p = 0; p < 4; p++)
                {       // loop through ports 0,1,2,3
                    if (!externalTxOutOn[p]) senddata01 |= ((UInt32)0x01 << (p * 4));           // set to through path
                    if (!externalTxOutOn[p + 4]) senddata47 |= ((UInt32)0x01 << (p * 4));       // set to ports 4,5,6,7
                }
            }
            else
            {   // Low-Power Path is OFF
                for (int p = 0; p < 4; p++)
                {       // loop through ports
                    if (externalTxOutOn[p]) senddata01 |= ((UInt32)0x01 << (p * 4));            // set through path for Port p
                    if (externalTxOutOn[p + 4]) senddata47 |= ((UInt32)0x01 << (p * 4));        // set through path for Port p+4
                }
            }
            // The mask 0x11111 covers bit 0 of each port nibble plus bit 16, which are the only
            // bits this method computes.
            this.SetMask(m_Rfio8Portswitches0123, senddata01, (UInt32)0x11111);
            this.SetMask(m_Rfio8Portswitches4567, senddata47, (UInt32)0x11111);
        }

        public override void DisableAllTxPorts()
        {
            // Sets every port's bit 0 together with the low-power bit, which opens every port.
            SetMask(m_Rfio8Portswitches0123, (UInt32)0x11111, (UInt32)0x11111);
            SetMask(m_Rfio8Portswitches4567, (UInt32)0x11111, (UInt32)0x11111);
        }

        public override void DoOrderedInit()
        {
            // These are full-word writes, unlike the masked writes in EnableTxPorts. The
            // calibration hot switches are then set to the base class's CHSALLTHRU value.
            m_Rfio8Portswitches0123.Set(DefaultPortSwitchSetting);
            m_Rfio8Portswitches4567.Set(DefaultPortSwitchSetting);

            m_Rfio8CalHotSwitchesAll.Set(CHSALLTHRU);
        }

        /// <summary>
        /// Reads the Current readback latches rather than the setting latches and tests bit 0 of
        /// the port's nibble. For example, port 6 reads the 4–7 latch with mask 0x100. Bit 16 is
        /// not checked.
        /// </summary>
        public override bool CheckTxPortOn(int port)
        {
            UInt32 param = 0;
            UInt32 bitmask = 0;
            if (port < 4)
            {
                m_Rfio8Portswitches0123Current.Get(ref param);
                bitmask = (UInt32)0x01 << (port * 4);
            }
            else
            {
                m_Rfio8Portswitches4567Current.Get(ref param);
                bitmask = (UInt32)0x01 << ((port - 4) * 4);
            }
            return (param & bitmask) > 0;
        }

        public override bool SetupLoopbackLockTxRx(int port, bool loopbackOn, bool lowPowerPathOn)
        {
            bool result = true;
            // Both latches are unlocked first so the writes below can go through, since an earlier
            // loopback call leaves them locked.
            m_Rfio8Portswitches0123.Lock = false;
            m_Rfio8Portswitches4567.Lock = false;

            if (!loopbackOn)
            {
                // turn the ports back on and release the latch lock in case someone else needs it
                m_Rfio8Portswitches0123.Set(DefaultPortSwitchSetting);
                // Only the result of the 4–7 write is returned, and the latches stay unlocked
                // after this branch.
                result = m_Rfio8Portswitches4567.Set(DefaultPortSwitchSetting);
            }
            else
            {
                // Set the specified port to loopback
                UInt32 senddata01, senddata47;
                if (lowPowerPathOn)
                {
                    // Every port bit and bit 16 start set, then only the selected port's bit is
                    // cleared. For port 5, senddata47 = 0x11111 & ~0x10 = 0x11101, and senddata01
                    // stays 0x11111.
                    senddata01 = senddata47 = 0x11111;
                    // All ports except the selected one are set to through path:
                    if (port < 4)
                        senddata01 &= (UInt32)(~(0x00001  << (port * 4)));
                    else
                        senddata47 &= (UInt32)(~(0x00001 << ((port - 4) * 4)));
                }
                else
                {
                    // All ports the selected one are set to open path:
                    senddata01 = (port < 4) ? ((UInt32)0x01 << (port * 4)) : 0;
                    // Without the low-power path only the selected port's bit is set and the other
                    // latch gets 0. Port 5 gives senddata01 = 0 and senddata47 = 0x10.
                    senddata47 = (port > 3) ? ((UInt32)0x01 << ((port - 4) * 4)) : 0;
                }
                // These are unmasked writes, so they replace the whole port-switch word, not only
                // the bits under 0x11111.
                m_Rfio8Portswitches0123.Set(senddata01);
                result = m_Rfio8Portswitches4567.Set(senddata47);
                // LOCK THESE LATCHES
                m_Rfio8Portswitches0123.Lock = true;
                m_Rfio8Portswitches4567.Lock = true;
            }
            return result;
        }
    }

    public class RFIO8ControlMakinen : RFIO8Control
    {
        /// <summary>
        /// These extra latches are bound in Bind after the base class latches and get fixed values
        /// in DoOrderedInit.
        /// </summary>
        public Latch m_Rfio8EnableMkDownlink;
        public Latch m_Rfio8PortOrder;
        public Latch m_Rfio8RxSeqTrigSrc;
        public Latch m_Rfio8TxSeqTrigSrc;

        public RFIO8ControlMakinen()
        {
            // Marks the base class's hardware type as the Makinen variant when the object is
            // built.
            this.m_Rfio8HwType = Rfio8HwTypeEnum.RFIO8_MAKINEN;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_Rfio8EnableMkDownlink.Bind(hwMgr);
            m_Rfio8PortOrder.Bind(hwMgr);
            m_Rfio8RxSeqTrigSrc.Bind(hwMgr);
            m_Rfio8TxSeqTrigSrc.Bind(hwMgr);
        }

        public override void DoOrderedInit()
        {
            // The base init runs first, and then the four Makinen latches get their fixed values.
            base.DoOrderedInit();
            this.m_Rfio8EnableMkDownlink.Set(1);
            m_Rfio8PortOrder.Set(1);
            m_Rfio8RxSeqTrigSrc.Set(2);   // Use PulseTriggerTest1 as trigger for RX hop RAM
            m_Rfio8TxSeqTrigSrc.Set(3);   // Use PulseTriggerTest0 as trigger for TX hop RAM
        }

        /// <summary>
        /// Builds one hop RAM Tx step. Each port gets a 4-bit code in its nibble: 0x0B when on and
        /// 0 when off, or, with the low-power path, 0x0A when on, 0x01 when off, and bit 16 set.
        /// Example: the normal path with only port 2 on gives a ports word of 0xB00.
        /// ExternalTxOutOn and ExternalTxAttenStep need eight entries each.
        /// </summary>
        protected override void ComputeTxSequenceStep(CRFSCalibrationResult configArray,
            ref UInt32 pHopRamDataPorts03, ref UInt32 pHopRamDataPorts47,
            ref UInt32 pHopRamDataAtten03, ref UInt32 pHopRamDataAtten47)
        {
            UInt32 txThru, txOpen;
            if (configArray.ExternalTxLowPowerPath)
            {
                txThru = 0x0A;
                txOpen = 0x01 << 0;
                pHopRamDataPorts03 = 0x01 << 16; // Power thru path
                pHopRamDataPorts47 = 0x01 << 16; // Power thru path
            }
            else
            {
                txThru = 0x0B;
                txOpen = 0x00;
                pHopRamDataPorts03 = 0x00;
                pHopRamDataPorts47 = 0x00;
            }
            // The attenuator words are not cleared here, so the values the caller passes in go on
            // to PortTxAttenState03/47 for every port.
            for (int port = 0; port < 4; ++port)
            {
                // decode portswitches for this port
                if (configArray.ExternalTxOutOn[port])
                    pHopRamDataPorts03 |= txThru << (port * 4);            // PORTotx
                else
                    pHopRamDataPorts03 |= txOpen << (port * 4);     // PORTclosed 
                
                if (configArray.ExternalTxOutOn[port + 4])
                    pHopRamDataPorts47 |= txThru << (port * 4);            // PORTotx
                else
                    pHopRamDataPorts47 |= txOpen << (port * 4);     // PORTclosed 
                
                
                // decode attenuator state for this port
                PortTxAttenState03(port, (UInt32)configArray.ExternalTxAttenStep[port], ref pHopRamDataAtten03);
                // The 4–7 helper gets the absolute port number, 4 to 7, while the 0–3 helper gets
                // 0 to 3.
                PortTxAttenState47(port + 4, (UInt32)configArray.ExternalTxAttenStep[port + 4], ref pHopRamDataAtten47);
                
            }
        }

        /// <summary>
        /// Uses the same word layout as the normal Tx step, but only bit 0 of each nibble. The
        /// normal path sets it for ports that are on, and the low-power path sets it for ports that
        /// are off plus bit 16, which matches EnableTxPorts.
        /// </summary>
        protected override void ComputeLoopbackTxSequenceStep(CRFSCalibrationResult configArray,
            ref UInt32 pHopRamDataPorts03, ref UInt32 pHopRamDataPorts47,
            ref UInt32 pHopRamDataAtten03, ref UInt32 pHopRamDataAtten47)
        {
            UInt32 txThru, txOpen;
            if (configArray.ExternalTxLowPowerPath)
            {
                txThru = 0x00;
                txOpen = 0x01 << 0;
                pHopRamDataPorts03 = 0x01 << 16; // Power thru path
                pHopRamDataPorts47 = 0x01 << 16; // Power thru path
            }
            else
            {
                txThru = 0x01 << 0;
                txOpen = 0x00;
                pHopRamDataPorts03 = 0x00;
                pHopRamDataPorts47 = 0x00;
            }
            for (int port = 0; port < 4; ++port)
            {
                // decode portswitches for this port
                if (configArray.ExternalTxOutOn[port])
                    pHopRamDataPorts03 |= txThru << (port * 4);            // PORTotx
                else
                    pHopRamDataPorts03 |= txOpen << (port * 4);     // PORTclosed 

                if (configArray.ExternalTxOutOn[port + 4])
                    pHopRamDataPorts47 |= txThru << (port * 4);            // PORTotx
                else
                    pHopRamDataPorts47 |= txOpen << (port * 4);     // PORTclosed 


                // decode attenuator state for this port
                PortTxAttenState03(port, (UInt32)configArray.ExternalTxAttenStep[port], ref pHopRamDataAtten03);
                PortTxAttenState47(port + 4, (UInt32)configArray.ExternalTxAttenStep[port + 4], ref pHopRamDataAtten47);

            }
        }
    }

    public class RFIO8EepromAccessMakinen : RFIO8EepromAccess
    {
        /// <summary>
        /// These eight extra EEPROM latches, indexed 0 to 7, are bound and registered in Bind.
        /// </summary>
        public EepromLatch m_Rfio8EeTx7dBDeltaAtten0;
        public EepromLatch m_Rfio8EeTx7dBDeltaAtten1;
        public EepromLatch m_Rfio8EeTx7dBDeltaAtten2;
        public EepromLatch m_Rfio8EeTx7dBDeltaAtten3;
        public EepromLatch m_Rfio8EeTx7dBDeltaAtten4;
        public EepromLatch m_Rfio8EeTx7dBDeltaAtten5;
        public EepromLatch m_Rfio8EeTx7dBDeltaAtten6;
        public EepromLatch m_Rfio8EeTx7dBDeltaAtten7;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_Rfio8EeTx7dBDeltaAtten0.Bind(hwMgr);
            m_Rfio8EeTx7dBDeltaAtten1.Bind(hwMgr);
            m_Rfio8EeTx7dBDeltaAtten2.Bind(hwMgr);
            m_Rfio8EeTx7dBDeltaAtten3.Bind(hwMgr);
            m_Rfio8EeTx7dBDeltaAtten4.Bind(hwMgr);
            m_Rfio8EeTx7dBDeltaAtten5.Bind(hwMgr);
            m_Rfio8EeTx7dBDeltaAtten6.Bind(hwMgr);
            m_Rfio8EeTx7dBDeltaAtten7.Bind(hwMgr);

            // The latches are registered in the base class table under keys 5020 to 5027, for
            // index 0 to 7 in order, only after they are bound.
            m_eeLatches.Add(5020, m_Rfio8EeTx7dBDeltaAtten0);
            m_eeLatches.Add(5021, m_Rfio8EeTx7dBDeltaAtten1);
            m_eeLatches.Add(5022, m_Rfio8EeTx7dBDeltaAtten2);
            m_eeLatches.Add(5023, m_Rfio8EeTx7dBDeltaAtten3);
            m_eeLatches.Add(5024, m_Rfio8EeTx7dBDeltaAtten4);
            m_eeLatches.Add(5025, m_Rfio8EeTx7dBDeltaAtten5);
            m_eeLatches.Add(5026, m_Rfio8EeTx7dBDeltaAtten6);
            m_eeLatches.Add(5027, m_Rfio8EeTx7dBDeltaAtten7);
        }
    }

    public class RFIO8RxPathMakinen : RFIO8RxPath
    {
        public Latch m_Rfio8RxAttnControlAll;
        public Latch m_Rfio8RxAttnBypass;
        public Latch m_Rfio8RxAttnPreamp;
        public Latch m_Rfio8RxAttnEn;
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_Rfio8RxAttnEn.Bind(hwMgr);
            m_Rfio8RxAttnPreamp.Bind(hwMgr);
            m_Rfio8RxAttnBypass.Bind(hwMgr);
            m_Rfio8RxAttnControlAll.Bind(hwMgr);
        }

        public override void DoOrderedInit()
        {
            base.DoOrderedInit();
            // After the base init, the combined attenuator control latch is cleared to 0. The
            // other three latches are only bound here.
            m_Rfio8RxAttnControlAll.Set(0);
        }

    }
}
