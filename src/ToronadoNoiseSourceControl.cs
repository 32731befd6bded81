/*
 * Controls two noise sources: an external source (DNS) through one power latch, and a smart noise
 * source (SNS) through a supply latch, a DAC power-down latch, a DAC level latch, a temperature
 * latch and two EEPROM latches. Bind checks for the required hardware and subscribes to the status
 * reporter's connection events, and Init selects internal mode with DNS power off. Connection
 * events switch the SNS supply. GetSnsCalData reads and parses the EEPROM, marks the device as an
 * SNS and loads its stored DAC value; only after that will PowerOn and SnsTemperature work with
 * the SNS. Each power change queues a settling time with HadsHardwareSettling.
 */
using System;
using System.Collections;
using System.Text;
using System.Net;
using Agilent.Physics;
using Agilent.SAPhysics;
using HADS.SigAcq;
using NoiseSource = Agilent.SAPhysics.NoiseSource;

/// <summary>
/// The manager of Noise Source Power and Controls
/// </summary>
namespace HADS
{
    /// <summary>
    /// NoiseSourceMode decides which source the power, temperature and settling members act on:
    /// EXTERNAL means the DNS latch, and any other mode means the SNS.
    /// </summary>
    public class ToronadoNoiseSourceControl:LogicalMeasHW, INoiseSource
    {
        /*Commands to read or write the Serial EEPROM internal to Noise Source */
        const int SNSEEPROMINDEXLEN = 33;
        /// <summary>
        /// Offset in the 33-byte index block of the two-byte, big-endian header length that
        /// ReadEeprom reads first.
        /// </summary>
        const int SNSHEADERBLOCKSIZE = 9;
        /// <summary>
        /// Offset in the index block of the big-endian size of the frequency data block, which
        /// ReadEeprom checks against points × 44 + 4.
        /// </summary>
        const int SNSFREQDATABLOCKSIZE = 16;
        /// <summary>
        /// Offset in the index block of the big-endian last-block address. Minus 33 it gives the
        /// data-area offset of the stored DAC value, and it also enters the raw data length.
        /// </summary>
        const int SNSLASTBLOCKADDR = 26;
        /// <summary>
        /// Offset in the index block of the big-endian last-block size. Added to the last-block
        /// address minus 33, it gives the raw data length.
        /// </summary>
        const int SNSLASTBLOCKSIZE = 30;
        /* Constants of E4000A SNS */
        const int SNSMODELNUMOFFSET = 0;
        /// <summary>
        /// Model number, serial number and calibration date are fixed-width ASCII fields inside the
        /// first 44 header bytes; the model number starts at offset 0.
        /// </summary>
        const int SNSMODELNUMLEN = 16;
        /// <summary>
        /// The serial number follows directly after the 16-character model number, at offset 16.
        /// </summary>
        const int SNSSERIALNUMOFFSET = SNSMODELNUMOFFSET+SNSMODELNUMLEN;
        const int SNSSERIALNUMLEN = 10;
        /// <summary>
        /// The calibration date field is 8 characters long and starts at offset 36.
        /// </summary>
        const int SNSCALDATEOFFSET = 36;
        const int SNSCALDATELEN = 8;
        /// <summary>
        /// Bytes per calibration point, also used as the number of header bytes decoded as ASCII.
        /// </summary>
        const int SNSPERFREQPOINTSIZE = 44;
        /// <summary>
        /// From this control code version on, NewDifCPLD reports true, which removes the
        /// requirement that the SNS supply be on before reading.
        /// </summary>
        const int NEWCPLDVERSION = 5;
        /**********************************************************************/
        // Latches
        public Latch ml_DNSpower;

        /// <summary>
        /// Switches the SNS supply; setSNSPower writes 1 for on and 0 for off.
        /// </summary>
        public Latch ml_SNSpower;
        public Latch ml_SNSpowerDown;//Used with SNSdac, for DAC on/off configuration, DAC on: 1, off : 0
		public Latch ml_SNSdac;	//Sets the operating current for the Agilent E4000A Smart Noise Source.
		public Latch ml_SNStemperature;	//Descibes the SNS temperature senser value, for +/- 60 C, there are 240 integrals (two's compliment).
        public EepromLatch ml_SNSeepromIndex;	//Provides eeprom index length and index info, the last Index points to the final data block addr.
        public EepromLatch ml_SNSeeprom;//Provides 2 kbyte reading/writing, never call its Get() method without specifying the pointer and size, otherwise a problem might happen.
#region Private Variables.
        /// <summary>
        /// EXTERNAL sends calls to the DNS; INTERNAL, which Init sets, sends them to the SNS.
        /// </summary>
        private NoiseSource.NoiseSourceType m_NStype;
        /// <summary>
        /// Format used by the next ReadEeprom; None produces an empty table without any hardware
        /// access.
        /// </summary>
        private NoiseSource.EepromFormatType m_EepromFormatType;
        /// <summary>
        /// Holds true after PowerOn switched the DAC on (latch written 0) and false after it
        /// switched it off (latch written 1); the PowerOn getter returns it as it is.
        /// </summary>
        private bool m_SNSpowerDown;// Power down bit for SNS, the user can not access directly, only the internal functions could do it.
        private Int16 m_SNSdac;//Not used.
        /// <summary>
        /// Set by Bind only when both the digital IF and an ADC system are found. PowerOn,
        /// SnsTemperature, Init and the power setters return early while it is false, and
        /// NewDifCPLD can clear it.
        /// </summary>
        private bool m_ValidHardware;
        /// <summary>
        /// Replaced on every ReadEeprom; which keys it holds depends on the format.
        /// </summary>
        private Hashtable m_EepromData;// Analyzed SNS device calibration data block
        /// <summary>
        /// Cache for NewDifCPLD: -1 means not checked yet, 0 means false and 1 means true.
        /// </summary>
        private int m_newCPLD;
        /// <summary>
        /// Varibales for SNS connection listen.
        /// </summary>
        private bool m_SNSConnected;
        /// <summary>
        /// Set to true only by ReadEeprom, when the model number starts with N400; PowerOn and
        /// SnsTemperature throw while it is false.
        /// </summary>
        private bool m_isSNS;
        /// <summary>
        /// Holds the last value written by setSNSPower.
        /// </summary>
        private bool m_SNSPowerOn;
        /// <summary>
        /// Variable for DNS power status
        /// </summary>
        private bool m_DNSPowerOn;
        /// <summary>
        /// Time recording when set SNS/DNS power.
        /// </summary>
        private DateTime m_SNSPowerSwitchTime;
        /// <summary>
        /// Time the SNS DAC was last switched on; SettleAdditionalBasedOnFreq measures from it.
        /// </summary>
        private DateTime m_SNSDacSwitchTime;
        /// <summary>
        /// Time of the last DNS power write; used both to choose the turn-on settling time and for
        /// the extra low-frequency settling.
        /// </summary>
        private DateTime m_DNSPowerSwitchTime;
        /// <summary>
        /// Keeps the delegate that Bind subscribes to OnConnectionEvent.
        /// </summary>
        private EventHandler m_EventHandler;
#endregion 
        /// <summary>
        /// Found in Bind; its ControlCodeVersion decides what NewDifCPLD returns.
        /// </summary>
        private AdcSystem m_AdcSystem;
        public ToronadoNoiseSourceControl()
        {
            m_newCPLD = -1;//make sure it won't be zero.
        }
#region INoiseSource Members

        public NoiseSource.NoiseSourceType NoiseSourceMode
        {
            get
            {
                return m_NStype;
            }
            set
            {
                m_NStype = value;
            }
        }
        /// <summary>
        /// True: ON, False: OFF
        /// </summary>
        /// <remarks>
        /// If it is DNS, then the power bit will be set as ON/OFF.
        /// If it is SNS, then the SNS power down bit is cleared for ON and set for OFF.
        /// </remarks>
        public bool PowerOn
        {
            // Returns false when the hardware is invalid. Otherwise it returns the cached DNS
            // state or the cached SNS DAC state, without reading the hardware.
            get
            {
                if (false == m_ValidHardware) return false;
                if (NoiseSource.NoiseSourceType.EXTERNAL == m_NStype)
                {
                    return m_DNSPowerOn;
                }
                else
                {
                    return m_SNSpowerDown;
                }
            }
            // Writes only when the value changes. For the SNS, a request is ignored while
            // disconnected, and it throws unless ReadEeprom has identified an SNS and the SNS
            // supply is on.
            set
            {
                if (false == m_ValidHardware) return;
                if (NoiseSource.NoiseSourceType.EXTERNAL == m_NStype)
                {
                    if (m_DNSPowerOn == value) return;
                    setDNSPower(value);
                }
                else
                {
                    if (m_SNSpowerDown == value) return;
                    if(false == m_SNSConnected) return; // If SNS device not connected, simply return
                    if (false == m_isSNS) throw new Exception("The device connected to the SNS port is not a Smart Noise Source, or it is not fully connected!");
                    if (false == m_SNSPowerOn) throw new Exception("Set SNS DAC Power Error: It needs +28V power supply to be turned on first! Please make a read-eeprom request to turn +28V on");
                    if (true == value)
                    {
                        // The power-down latch is active high, so writing 0 turns the DAC on. The
                        // timestamp feeds SettleAdditionalBasedOnFreq, and 10 µs of settling is
                        // queued.
                        ml_SNSpowerDown.Set(0);
                        m_SNSDacSwitchTime = DateTime.Now;
                        HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)getSNSSettlingTimeuSec(true));
                    }
                    else
                    {
                        // Writing 1 powers the DAC down and queues 80 µs of settling; the DAC
                        // switch time is not updated when switching off.
                        ml_SNSpowerDown.Set(1);
                        HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)getSNSSettlingTimeuSec(false));
                    }
                    m_SNSpowerDown = value;
                }
            }

        }

        public bool ValidHardware
        {
            get
            {
                return m_ValidHardware;
            }
        }

        /// <summary>
        /// Returns 0.0 without reading the sensor when the hardware is invalid, no SNS is connected
        /// or the external source is selected.
        /// </summary>
        public double SnsTemperature
        {
            get
            {
                double temperature = 0.0;
                if (false == m_ValidHardware || false == m_SNSConnected || NoiseSource.NoiseSourceType.EXTERNAL == m_NStype) 
                {
                    return temperature;
                }
                if (false == m_isSNS) throw new Exception("The device connected to the SNS port is not an Agilent, series N400xA SNS, or it is not fully connected!");
                // Unless NewDifCPLD is true, the sensor is read only while the SNS supply is on.
                if (false == NewDifCPLD() && false == m_SNSPowerOn) throw new Exception("SNS Temperature Error: SNS +15V power supply needs to be turned on first!");
                int temperatureInt = 0;
                ml_SNStemperature.Get(ref temperatureInt);
                // A reading of 0x1ff means the sensor failed to initialise; it is not treated as a
                // temperature.
                if (temperatureInt == 0x1ff) //511
                {
                    throw new Exception("SNS temperature sensor failed initialization");
                }
                else if (temperatureInt > 0x1ff)
                {
                    // Readings above 0x1ff are negative: the low nine bits are negated in two's
                    // complement. For example, 0x3FC gives (~0x3FC & 0x1ff) + 1 = 4, which at 0.25
                    // °C per count is -1.0 °C.
                    temperatureInt = ((~(temperatureInt))&0x1ff)+1;
                    temperature = -0.25 * temperatureInt;
                }
                else
                {
                    // Positive readings scale at 0.25 °C per count, so 100 gives 25.0 °C.
                    temperature = 0.25 * temperatureInt;
                }
                return temperature;
            }
        }

        public bool IsSnsConnected
        {
            get
            {
                return m_SNSConnected;
            }
        }
#endregion

#region LogicalMeasHw Members

        /// <summary>
        /// If ToronadoDigitalIf is missing, or no ADC system is found under T2AdcSystem or else
        /// ToronadoAdcSystem, the hardware stays invalid: no latches are bound and no event is
        /// subscribed.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            if (false == hwMgr.GetHardware("ToronadoDigitalIf") is ToronadoDigitalIf)
            {
                m_ValidHardware = false;
                return;
            }
            m_AdcSystem = (hwMgr.GetHardware("T2AdcSystem") as AdcSystem) ?? (hwMgr.GetHardware("ToronadoAdcSystem") as AdcSystem);
            if(null == m_AdcSystem)
            {
                m_ValidHardware = false;
                return;
            }
            m_ValidHardware = true;
            // Add SNS listening
            m_StatusReporter = StatusReporter.Instance;
            // Connection events from the status reporter control the SNS supply through
            // StatusUpdateHandler.
            m_StatusReporter.OnConnectionEvent += m_EventHandler = new EventHandler(StatusUpdateHandler);
            // Toronado
            ml_DNSpower.Bind(hwMgr);
            ml_SNSpower.Bind(hwMgr);
            ml_SNSpowerDown.Bind(hwMgr);
            ml_SNSdac.Bind(hwMgr);
            ml_SNStemperature.Bind(hwMgr);
            ml_SNSeepromIndex.Bind(hwMgr);
            ml_SNSeeprom.Bind(hwMgr);
        }

        /// <summary>
        /// Returns to the internal source with no EEPROM format and forces DNS power off. It clears
        /// the cached SNS DAC state without writing the power-down latch, and restarts both power
        /// switch times from now.
        /// </summary>
        public override void Init()
        {
            if (false == m_ValidHardware) return;// Safty
            m_NStype = NoiseSource.NoiseSourceType.INTERNAL;
            m_EepromFormatType = NoiseSource.EepromFormatType.None;
            setDNSPower(false);
            m_SNSpowerDown = false;

            m_SNSPowerSwitchTime = DateTime.Now;
            m_DNSPowerSwitchTime = DateTime.Now;
        }
#endregion

        /// <summary>
        /// Connected to the SNS via the serial bus, reply requests and analyze the eeprom data.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public Hashtable GetSnsCalData(NoiseSource.EepromFormatType format)
        {
            // The format is stored before the early return below.
            m_EepromFormatType = format;
            // With no SNS connected, or with the external source selected, an empty table is
            // returned and the EEPROM is not accessed.
            if(false == m_SNSConnected || NoiseSource.NoiseSourceType.EXTERNAL == m_NStype) return new Hashtable();
            // When NewDifCPLD is false, the SNS supply must be on first; ReadEeprom then fills
            // m_EepromData, which is returned.
            if (false == NewDifCPLD() && false == m_SNSPowerOn) throw new Exception("SNS Cal Data Error: SNS +15V power supply needs to be turned on first!");            ReadEeprom();
            return m_EepromData;
        }

        /// <summary>
        /// Asks the status reporter directly whether an SNS is connected instead of using the
        /// cached flag. It then needs the same supply condition as GetSnsCalData before writing
        /// both blocks.
        /// </summary>
        public void SetSnsCalData(Byte[] eepromIndexBlk, Byte[] eepromDataBlk)
        {
            if (null == m_StatusReporter || false == m_StatusReporter.GetSNSConnected()) throw new Exception("SNS Cal Data Error: No SNS Device Connected");
            if (false == NewDifCPLD() && false == m_SNSPowerOn) throw new Exception("SNS Cal Data Error: SNS +15V power supply needs to be turned on first!"); 
			WriteEeprom(eepromIndexBlk,eepromDataBlk);	
        }

        /// <summary>
        /// Only applies below 100 MHz. For DNS it measures from the power switch time, for SNS from
        /// the DAC switch time; nothing happens if that source is off or the SNS is disconnected.
        /// </summary>
        public void SettleAdditionalBasedOnFreq(double lowFrequency)
        {
            if (lowFrequency < 1.0e8)
            {
                DateTime switchTime;
                if (NoiseSource.NoiseSourceType.EXTERNAL == m_NStype)
                {
                    if (false == m_DNSPowerOn) return;
                    switchTime = m_DNSPowerSwitchTime;
                }
                else
                {
                    if (false == m_SNSpowerDown || false == m_SNSConnected) return;
                    switchTime = m_SNSDacSwitchTime;
                }
                // Math.Ceiling(10 × 1000 × 0.12) is 1200 ticks; at 100 ns per tick that is a 120
                // µs window after the switch.
                int ticks = (int)Math.Ceiling(10 * 1000 * 0.12);
                // The part of that window still left. For example, a switch 50 µs ago leaves 70
                // µs, queued as TotalMilliseconds × 1000 µs; once the window has passed nothing is
                // queued.
                TimeSpan thisSwitchPeriod = switchTime.AddTicks(ticks) - DateTime.Now;
                if (thisSwitchPeriod > new TimeSpan(0))
                {
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(thisSwitchPeriod.TotalMilliseconds*1000));
                }
            }
        }
        #region Private Methods

        /// <summary>
        /// Acts only when the connection state changes. A disconnect turns the SNS supply off. A
        /// connect turns it on only when NewDifCPLD is false; otherwise the supply stays off until
        /// ReadEeprom turns it on.
        /// </summary>
        private void StatusUpdateHandler(object obj, EventArgs ev)
        {
            if (null == m_StatusReporter) return;
            if (false == m_StatusReporter.GetSNSConnected())
            {// SNS disconnt power off
                if (true == m_SNSConnected)        // 1, if it was connected SNS before.
                {
                    m_SNSConnected = false;
                    setSNSPower(false);    // turnoff the SNS power.
                }
            }
            else
            {// SNS is connected, power on by default
                if (false == m_SNSConnected)
                {
                    m_SNSConnected = true;
                    if (false == NewDifCPLD())
                    {
                        setSNSPower(true);// Make a SNS power on request.
                    }
                }
            }
        }
        /// <summary>
        /// Read eeprom based on Response Read Command and Command Read eeprom.
        /// </summary>
        private void ReadEeprom()
        {
            // A new table replaces the old one before any check, so a failed read leaves an empty
            // or partly filled table.
            m_EepromData = new Hashtable();
            // With format None the result is an empty table and the hardware is not touched.
            if (NoiseSource.EepromFormatType.None == m_EepromFormatType) return;          
            // The index latch must be exactly 33 bytes to match the offsets used below.
            if (ml_SNSeepromIndex.NumberOfBytes != SNSEEPROMINDEXLEN)
            {
                throw new Exception(String.Format("ToronadoNoiseSourceControl::ReadSNSCalData: {0}; Byte length error", ml_SNSeepromIndex.Name));
            }
            TwoBytesToShort theCmdResp = new TwoBytesToShort();
            // Reads the two-byte header length at index offset 9. EEPROM values are big-endian, so
            // they go through NetworkToHostOrder.
            ml_SNSeepromIndex.Get(sizeof(Int16), theCmdResp.Bytes, SNSHEADERBLOCKSIZE);
            short respDataLen = IPAddress.NetworkToHostOrder(theCmdResp.Value);
            // A header length of zero is treated as no device answering.
            if (0 == respDataLen) throw new Exception("The device on SNS port is unresponsive");
            byte[] eepromHeader = null;
            String theBuf;
            try
            {
                eepromHeader = new byte[respDataLen];
                ml_SNSeeprom.Get(respDataLen, eepromHeader, 0);
                // Only the first 44 header bytes are decoded as ASCII; the model, serial and date
                // fields lie inside them.
                theBuf = Encoding.ASCII.GetString(eepromHeader, 0, SNSPERFREQPOINTSIZE);
            }
            finally
            {
                eepromHeader = null; 
            }
            String modelNum = theBuf.Substring(0, SNSMODELNUMLEN).Trim();
            // The model prefix is the test for a real SNS. Any other device leaves m_isSNS false
            // and throws, so PowerOn and SnsTemperature stay blocked.
            if (modelNum.StartsWith("N400"))
            {
                // The SNS power may still be off here, so turn it on first.
                setSNSPower(true);
                m_isSNS = true;
            }
            else
            {
                m_isSNS = false;
                throw new Exception("The device connected to the SNS port is not an Agilent, series N400xA SNS, or it is not fully connected!");
            }
            // SDK format: the text fields, then the point count stored just after the header, then
            // one frequency and ENR pair per point.
            if (NoiseSource.EepromFormatType.SNSSDKTYPE == m_EepromFormatType)
            {
                m_EepromData.Add("ModelNumber", modelNum);
                String serialNum = theBuf.Substring(SNSSERIALNUMOFFSET, SNSSERIALNUMLEN).Trim();
                m_EepromData.Add("SerialNumber", serialNum);
                String calDate = theBuf.Substring(SNSCALDATEOFFSET, SNSCALDATELEN).Trim();
                m_EepromData.Add("CalDate", calDate);
                ml_SNSeeprom.Get(sizeof(Int16), theCmdResp.Bytes, respDataLen);
                short tablePointNum = IPAddress.NetworkToHostOrder(theCmdResp.Value);
                ml_SNSeepromIndex.Get(sizeof(Int16), theCmdResp.Bytes, SNSFREQDATABLOCKSIZE);
                // The frequency block size in the index must equal points × 44 + 4; for example,
                // 10 points need 444.
                if (IPAddress.NetworkToHostOrder(theCmdResp.Value) != tablePointNum * SNSPERFREQPOINTSIZE + 4)
                {
                    throw new Exception(String.Format("ToronadoNoiseSourceControl::ReadSNSCalData: {0}; Freq Data Block Size error", ml_SNSeepromIndex.Name));
                }
                m_EepromData.Add("FreqPointsNumber", tablePointNum);
                Hashtable tempDataTable = new Hashtable();
                FourBytesToInt CalTableBufInt = new FourBytesToInt();
                FloatToInt32 temStruct = new FloatToInt32();// reinterprets the Int32 bits as a float.
                for (int i = 0; i < tablePointNum; i++)
                {
                    // Point i starts at header length + 4 + i × 44 with a big-endian Int32
                    // frequency; the big-endian bits of a float ENR follow 4 bytes later. Point 1
                    // therefore reads its frequency at header + 48. A repeated frequency makes
                    // Hashtable.Add throw.
                    ml_SNSeeprom.Get(sizeof(Int32), CalTableBufInt.Bytes, (Int32)respDataLen + 4 + i * SNSPERFREQPOINTSIZE);
                    Int32 freq = IPAddress.NetworkToHostOrder(CalTableBufInt.Value);
                    ml_SNSeeprom.Get(sizeof(Int32), CalTableBufInt.Bytes, (Int32)respDataLen + 8 + i * SNSPERFREQPOINTSIZE);
                    temStruct.Int32Field = IPAddress.NetworkToHostOrder(CalTableBufInt.Value);
                    float enr = temStruct.FloatField;
                    tempDataTable.Add(freq, enr);
                }
                m_EepromData.Add("FreqPointsTable", tempDataTable);
            }
            else if(NoiseSource.EepromFormatType.Raw == m_EepromFormatType)
            {
                byte[] eepromIndexBlk = new byte[SNSEEPROMINDEXLEN];
                ml_SNSeepromIndex.Get(SNSEEPROMINDEXLEN, eepromIndexBlk, 0);
                m_EepromData.Add("EepromIndexLength", eepromIndexBlk.Length);
                m_EepromData.Add("EepromIndex", eepromIndexBlk);
                // The raw data length is the last-block address plus the last-block size minus the
                // 33-byte index, both read big-endian. For example, address 256 and size 64 give
                // 287 bytes.
                int eepromDataLen = eepromIndexBlk[SNSLASTBLOCKADDR] * 256 + eepromIndexBlk[SNSLASTBLOCKADDR + 1] + eepromIndexBlk[SNSLASTBLOCKSIZE] * 256 + eepromIndexBlk[SNSLASTBLOCKSIZE + 1] - SNSEEPROMINDEXLEN;
                m_EepromData.Add("EepromDataLength", eepromDataLen);
                byte[] eepromDataBlk = new byte[eepromDataLen];
                ml_SNSeeprom.Get(eepromDataLen, eepromDataBlk, 0);
                m_EepromData.Add("EepromData", eepromDataBlk);
            }            
            // Runs for both formats: the last-block address minus 33 is the data-area offset of
            // the stored DAC setting, which is then written to the DAC latch.
            ml_SNSeepromIndex.Get(sizeof(Int16), theCmdResp.Bytes, SNSLASTBLOCKADDR);
            Int16 calTableReqAddr = (short)(IPAddress.NetworkToHostOrder(theCmdResp.Value) - SNSEEPROMINDEXLEN);// Valid data addr start here
            ml_SNSeeprom.Get(sizeof(Int16), theCmdResp.Bytes, calTableReqAddr);
            Int16 sdkDac = IPAddress.NetworkToHostOrder(theCmdResp.Value);
            setSNSDac(sdkDac);
        }
        // byte array
        private void WriteEeprom(Byte[] eepromIndexBlk,Byte[] eepromDataBlk)
        {
            // Before anything is written, it checks the latch size, the index block length, and
            // that the data block length matches the length implied by the index block (same
            // formula as ReadEeprom).
            if (ml_SNSeepromIndex.NumberOfBytes != SNSEEPROMINDEXLEN)
            {
                throw new Exception(String.Format("ToronadoNoiseSourceControl::ReadSNSCalData: {0}; Byte length error", ml_SNSeepromIndex.Name));
            }
            if (SNSEEPROMINDEXLEN != eepromIndexBlk.Length)
            {
                throw new Exception("WriteEeprom(): Index Block length incorrect");
            }
            int eepromDataLen = eepromIndexBlk[SNSLASTBLOCKADDR] * 256 + eepromIndexBlk[SNSLASTBLOCKADDR + 1] + eepromIndexBlk[SNSLASTBLOCKSIZE] * 256 + eepromIndexBlk[SNSLASTBLOCKSIZE + 1] - SNSEEPROMINDEXLEN;
            if (eepromDataLen != eepromDataBlk.Length)
            {
                throw new Exception("WriteEeprom(): Data Block length incorrect");
            }
            byte[] idxBuf = null;
            byte[] dataBuf = null;
            try
            {
                // Copies both blocks into new buffers of exactly the checked lengths, then writes
                // the index block before the data block.
                idxBuf = new byte[SNSEEPROMINDEXLEN];
                Buffer.BlockCopy(eepromIndexBlk, 0, idxBuf, 0, eepromIndexBlk.Length);
                dataBuf = new byte[eepromDataLen];
                Buffer.BlockCopy(eepromDataBlk, 0, dataBuf, 0, eepromDataBlk.Length);
                ml_SNSeepromIndex.Set(SNSEEPROMINDEXLEN, idxBuf, 0);
                ml_SNSeeprom.Set(eepromDataLen, dataBuf, 0);
            }
            finally
            {
                dataBuf = null;
                idxBuf = null;
            }
        }

        /// <summary>
        /// Ignored when no SNS is connected or the external source is selected. The latch is
        /// written only if it is bound, but the value is cached either way.
        /// </summary>
        private void setSNSDac(Int16 arg)
        {
            if (false == m_SNSConnected || NoiseSource.NoiseSourceType.EXTERNAL == m_NStype) return;
            if(ml_SNSdac.Bound)
            {
                ml_SNSdac.Set(arg);
            }
            m_SNSdac = arg;
        }

        /// <summary>
        /// Writes the supply latch, then queues a settling time chosen from the time since the
        /// previous SNS power switch, and restarts that clock.
        /// </summary>
        private void setSNSPower(bool arg)
        {
            if(false == m_ValidHardware) return;
            ml_SNSpower.Set(arg?1:0);
            m_SNSPowerOn = arg;

            DateTime thisSwitchTime = DateTime.Now;
            double settlingTimeuSec = getSettlingTimeuSec(arg, thisSwitchTime - m_SNSPowerSwitchTime);
            m_SNSPowerSwitchTime = DateTime.Now;           
            HadsHardwareSettling.Instance.QueueSettlingTimeuSec((UInt32)settlingTimeuSec);
        }
		
        /// <summary>
        /// Same pattern for the DNS latch, with its own switch time.
        /// </summary>
        private void setDNSPower(bool arg)
        {
			if (false == m_ValidHardware) return;
			ml_DNSpower.Set(arg?1:0);
            m_DNSPowerOn = arg;
			
            DateTime thisSwitchTime = DateTime.Now;
            double settlingTimeuSec = getSettlingTimeuSec(arg, thisSwitchTime - m_DNSPowerSwitchTime);
            m_DNSPowerSwitchTime = DateTime.Now;           
            HadsHardwareSettling.Instance.QueueSettlingTimeuSec((UInt32)settlingTimeuSec);
        }

        /// <summary>
        /// Decides once whether the ADC system's control code version is at least 5 and caches the
        /// answer in m_newCPLD. Without an ADC system it returns false, marks the hardware invalid,
        /// and checks again on the next call.
        /// </summary>
        private bool NewDifCPLD()
        {
            if (0 > m_newCPLD)
            {
                if(null == m_AdcSystem)
                {
                    m_ValidHardware = false;
                    return false;
                }
                if (m_AdcSystem.ControlCodeVersion >= NEWCPLDVERSION)
                {
                    m_newCPLD = 1;
                }
                else
                {
                    m_newCPLD = 0;
                }
            }
            return 0 != m_newCPLD;
        }

        /// <summary>
        /// Switching off always settles 80 µs. Switching on settles 20 µs if the previous switch
        /// was at most 5 s ago and 3000 µs otherwise; for example, turning on 10 s after the last
        /// switch queues 3000 µs.
        /// </summary>
        private double getSettlingTimeuSec(bool turnon, TimeSpan interval)
        {
            if (false == turnon)
            {
                return 80;
            }
            else if (interval.TotalSeconds <= 5)
            {
                return 20;
            }
            else
            {
                return 3000;
            }
        }

        /// <summary>
        /// SNS DAC settling is 80 µs for off and 10 µs for on, regardless of timing.
        /// </summary>
        private double getSNSSettlingTimeuSec(bool turnon)
        {
            if (false == turnon) return 80;
            return 10;
        }
#endregion
    }
}
