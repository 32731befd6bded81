/*
 * Drives an external USB noise source through hardware latches and keeps its calibration data in
 * two forms: a text file stored in an EEPROM and a binary index/data image. Bind attaches the
 * latches and the thermometer. Init then clears cached fields, reads the EEPROM header to learn
 * the file size, reads and parses the text file into header strings and CalRow points, and builds
 * a formatted Hashtable and a raw byte-image Hashtable from them. It also picks the turn-off
 * settling time from the model and registers the device. SetSnsCalData runs the reverse path: it
 * parses a binary index and data block, regenerates the text file, writes it back and pushes the
 * DAC level to its latches.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.CalData;
using Agilent.SAPhysics.DataStructures;
using Agilent.SAPhysics.FlexLogging;
using Agilent.SAPhysics.NoiseSource;
#endregion

namespace HADS
{
    public class ExternalUsbNoiseSource : LogicalMeasHW, INoiseSource
    {
        #region Public Methods

        /// <summary>
        /// Binds the latches and both EEPROM latches to the hardware manager, then looks up the
        /// thermometer by name. The `as` cast leaves m_Thermometer null if the found hardware is
        /// not a RemoteThermometer. Must run before Init, because Init reads the EEPROM latches.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_DriveStatusLatch.Bind(hwMgr);
            m_DriveStatusLatch.Bind(hwMgr);
            m_FwDateLatch.Bind(hwMgr);
            m_FwRevisionLatch.Bind(hwMgr);
            m_LedGreenLatch.Bind(hwMgr);
            m_LedBlueLatch.Bind(hwMgr);
            m_LedRedLatch.Bind(hwMgr);
            m_MaxDacLatch.Bind(hwMgr);
            m_CurrentUsageLatch.Bind(hwMgr);
            m_VoltageDacLatch.Bind(hwMgr);
            m_SaveVoltageDacLatch.Bind(hwMgr);

            m_CalDataEepromLatch.Bind(hwMgr);
            m_CardInfoEepromLatch.Bind(hwMgr);

            m_Thermometer = hwMgr.GetHardware("UsbNoiseSourceThermometer") as RemoteThermometer;
        }

        /// <summary>
        /// Order matters. ClearMixerData must empty the tables first, because LoadToFormattedTable
        /// and LoadToRawTable use Hashtable.Add, which throws on a key already present. ReadCalData
        /// must come before SetConnection so that RegisterDevice publishes the model and serial
        /// parsed from the EEPROM.
        /// </summary>
        public override void Init()
        {
            ClearMixerData();
            ReadCalData();
            SetConnection(true);
            // m_CurrentPowerState starts false, so on the first Init this assignment matches the
            // cached state and writes nothing to the drive latch. It only switches the source off
            // when power was turned on before this Init.
            PowerOn = false;
        }

        public override void Dismiss()
        {
            // Clears the connected status and removes the registry entry unconditionally,
            // resetting m_DeviceGuid so that a later Init registers again.
            SetConnection(false);
        }

        /// <summary>
        /// Returns the cached tables themselves, not copies, so changes a caller makes show up in
        /// later calls. None gives a fresh empty table and Raw gives the byte-image table. Every
        /// other format value falls through to the formatted table.
        /// </summary>
        public Hashtable GetSnsCalData(EepromFormatType format)
        {
            if (format == EepromFormatType.None)
            {
                return new Hashtable();
            }

            return format == EepromFormatType.Raw ? m_RawCalDataTable : m_FormattedCalDataTable;
        }

        /// <summary>
        /// Takes a raw image in the layout LoadToRawTable produces and loads it into the cached
        /// fields and points. It then converts that to the text form and writes it to the cal
        /// EEPROM. ParseRawTable throws before anything is written if the data block length
        /// disagrees with the index. Afterwards the parsed DAC level goes to the voltage DAC latch
        /// and 0 is written to the save latch.
        /// </summary>
        public void SetSnsCalData(byte[] indexBlock, byte[] dataBlock)
        {
            ParseRawTable(indexBlock, dataBlock);
            string calData = CreateCalFile();
            WriteCalFileData(calData);
            m_VoltageDacLatch.Set(m_DacLevel);
            m_SaveVoltageDacLatch.Set((byte)0);
        }

        /// <summary>
        /// ReadCalData upper-cases the parsed model before testing it against these entries, so the
        /// match ignores case. A matching model gets the 15000 us turn-off settling time instead of
        /// 500 us.
        /// </summary>
        readonly string[] MODELS_WITH_SLOW_SETTLING = { "U1830B", "U1831B", "U1831C" };

        public void SettleAdditionalBasedOnFreq(double lowFreq)
        {
        }

        #endregion

        #region Public Properties

        public string SerialNumber
        {
            get { return m_SN; }
        }

        public string Model
        {
            get { return m_Model; }
        }

        /// <summary>
        /// Reads the latch only while the cached value is null or whitespace. A non-empty result is
        /// therefore cached for the object's life, while an empty one is retried on every access.
        /// The string ends at the first NUL or 0xFF byte, so bytes 'A','B',0x00 yield "AB".
        /// </summary>
        public string FirmwareDate
        {
            get
            {
                if (string.IsNullOrWhiteSpace(m_FwDate))
                {
                    byte[] result = new byte[m_FwDateLatch.NumberOfBytes];
                    m_FwDateLatch.Get(result.Length, result, 0);
                    int latchLength = result.Length;
                    for (int i = 0; i < result.Length; i++)
                    {
                        if (result[i] == '\0' || result[i] == 0xFF)
                        {
                            latchLength = i;
                            break;
                        }
                    }
                    m_FwDate = Encoding.ASCII.GetString(result, 0, latchLength);
                }
                return m_FwDate;
            }
        }

        /// <summary>
        /// Same lazy read and NUL/0xFF termination as FirmwareDate, using the revision latch.
        /// </summary>
        public string FirmwareRevision
        {
            get
            {
                if (string.IsNullOrWhiteSpace(m_FwRevision))
                {
                    byte[] result = new byte[m_FwRevisionLatch.NumberOfBytes];
                    m_FwRevisionLatch.Get(result.Length, result, 0);
                    int latchLength = result.Length;
                    for (int i = 0; i < result.Length; i++)
                    {
                        if (result[i] == '\0' || result[i] == 0xFF)
                        {
                            latchLength = i;
                            break;
                        }
                    }
                    m_FwRevision = Encoding.ASCII.GetString(result, 0, latchLength);
                }
                return m_FwRevision;
            }
        }

        /// <summary>
        /// Not cached: each access reads the current-usage latch as a real value into a local that
        /// starts at 0.
        /// </summary>
        public float CurrentUsage
        {
            get
            {
                float result = 0;
                m_CurrentUsageLatch.GetReal(ref result);
                return result;
            }
        }

        /// <summary>
        /// Delegates to the thermometer found in Bind, so Bind must have located a
        /// RemoteThermometer.
        /// </summary>
        public double SnsTemperature
        {
            get { return m_Thermometer.TemperatureReading; }
        }

        public bool ValidHardware
        {
            get { return true; }
        }

        /// <summary>
        /// The setter acts only when the requested state differs from the cached one. It writes 1
        /// or 0 to the drive status latch and queues the settling delay for that direction. It then
        /// reads the latch back, so the cached state reflects what the hardware reports; any
        /// readback other than 1 counts as off.
        /// </summary>
        public bool PowerOn
        {
            get { return m_CurrentPowerState; }
            set
            {
                if (m_CurrentPowerState != value)
                {
                    byte nsPower = (byte)(value ? 1 : 0);
                    m_DriveStatusLatch.Set(nsPower);
                    QueueSettlingForPowerSwitch(value);
                    m_DriveStatusLatch.Get(ref nsPower);
                    m_CurrentPowerState = (nsPower == 1);
                }
            }
        }
       
        public NoiseSourceType NoiseSourceMode
        {
            get { return m_CurrentMode; }
            set { m_CurrentMode = value; }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resets every parsed string to empty, replaces both cal tables with new ones and restores
        /// the default turn-off settling time. An empty or unreadable EEPROM therefore leaves these
        /// defaults in place.
        /// </summary>
        private void ClearMixerData()
        {
            m_EepromData = String.Empty;
            m_SN = String.Empty;
            m_Model = String.Empty;
            m_CalDate = String.Empty;
            m_TrackingNum = String.Empty;
            m_CalTemp = String.Empty;
            m_CalHumidity = String.Empty;
            m_OptionNumber = String.Empty;
            m_CalDueDate = String.Empty;
            m_CalPlace = String.Empty;

            m_FormattedCalDataTable = new Hashtable();
            m_RawCalDataTable = new Hashtable();
            m_TurnOffSettleTime_us = TURN_OFF_SETTLE_TIME_US;
        }

        /// <summary>
        /// Turning on queues 15 us. Turning off queues m_TurnOffSettleTime_us, which ReadCalData
        /// sets to 500 or 15000 us depending on the model.
        /// </summary>
        private void QueueSettlingForPowerSwitch(bool powerOn)
        {
            uint settleTime_us = powerOn ?  TURN_ON_SETTLE_TIME_US : m_TurnOffSettleTime_us;
            HadsHardwareSettling.Instance.QueueSettlingTimeuSec(settleTime_us);
        }

        /// <summary>
        /// Makes a new GUID for each registration and keeps it in m_DeviceGuid. Its string form is
        /// the key under which the model and serial are published, and DeregisterDevice removes by
        /// that same key.
        /// </summary>
        private void RegisterDevice()
        {
            m_DeviceGuid = Guid.NewGuid();
            var deviceParams = new Hashtable();
            deviceParams.Add("ID", m_DeviceGuid);
            deviceParams.Add("Type", USBDeviceType.DeviceNoiseSource);
            deviceParams.Add("Model", m_Model);
            deviceParams.Add("Serial", m_SN);
            UsbDevicesContainer.Instance.AddUsbDevicesInfo(m_DeviceGuid.ToString(), deviceParams);
        }

        private void DeregisterDevice()
        {
            UsbDevicesContainer.Instance.RemoveUsbDevicesInfo(m_DeviceGuid.ToString());
            m_DeviceGuid = Guid.Empty;
        }

        /// <summary>
        /// Connecting registers only when m_DeviceGuid is empty, so repeated Init calls without a
        /// Dismiss add no second entry. Disconnecting always clears the status and deregisters.
        /// </summary>
        private void SetConnection(bool isConnected)
        {
            if(isConnected && m_DeviceGuid == Guid.Empty)
            {
                StatusReporter.Instance.SetUSBDeviceConnected();
                RegisterDevice();
            }
            else if(!isConnected)
            {
                StatusReporter.Instance.ClearUSBDeviceConnected();
                DeregisterDevice();
            }
        }

       #endregion

        #region Cal Data File Methods

        /// <summary>
        /// Runs only when the header reading returns true. The text is parsed and both tables are
        /// built only if it is non-blank. The settling-time choice runs either way and falls back
        /// to 500 us when no model was parsed.
        /// </summary>
        private void ReadCalData()
        {
            if (ReadEepromHeader())
            {
                ReadCalFileData();

                if (!String.IsNullOrWhiteSpace(m_EepromData))
                {
                    ParseCalFile();
                    LoadToFormattedTable();
                    LoadToRawTable();
                }

                if(MODELS_WITH_SLOW_SETTLING.Contains(m_Model.ToUpper()))
                {
                    m_TurnOffSettleTime_us = TURN_OFF_SLOW_SETTLE_TIME_US;
                }
                else
                {
                    m_TurnOffSettleTime_us = TURN_OFF_SETTLE_TIME_US;
                }
            }
        }

        /// <summary>
        /// Splits the EEPROM text on CRLF, dropping blank lines, and classifies each line by its
        /// first character. Lines starting with '#' or '!' are skipped, '[' lines are header
        /// fields, and other lines containing a comma are calibration points. Lines matching none
        /// of these are ignored. m_CalPoints is replaced with the points in file order.
        /// </summary>
        private void ParseCalFile()
        {
            var calPoints = new List<CalRow>();
            string[] calDataLines = m_EepromData.Split(new string[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in calDataLines)
            {
                if (line.StartsWith("#") || line.StartsWith("!"))
                {
                    // Skip comment line
                }
                else if (line.StartsWith("["))
                {
                    // Try to parse file header info like SN, Model, etc
                    string[] headerLine = line.Split(' ');
                    // Only headers whose value has no spaces split into exactly two parts.
                    // '[Serialnumber 12345]' gives '[serialnumber' and '12345]', and the value is
                    // then trimmed of spaces and ']'. '[Filetype ENR]' and '[Version 1.1]' match
                    // no key below and are ignored.
                    if (headerLine.Length == 2)
                    {
                        string headerProperty = headerLine[0].ToLower();
                        // Keys are matched by substring in the order below, so the first listed
                        // word a key contains decides which field it sets.
                        if (headerProperty.Contains("serialnumber"))
                        {
                            m_SN = headerLine[1].Trim(new char[] { ' ', ']' });
                        }
                        else if (headerProperty.Contains("model"))
                        {
                            m_Model = headerLine[1].Trim(new char[] { ' ', ']' });
                        }
                        else if (headerProperty.Contains("current"))
                        {
                            var calCurrent = headerLine[1].Trim(new char[] { ' ', ']' });
                            // int.Parse throws on a non-integer value, and nothing between here
                            // and Init catches it.
                            m_DacLevel = int.Parse(calCurrent);
                        }
                        else if (headerProperty.Contains("caldate"))
                        {
                            m_CalDate = headerLine[1].Trim(new char[] { ' ', ']' });
                        }
                        else if (headerProperty.Contains("trackingnum"))
                        {
                            m_TrackingNum = headerLine[1].Trim(new char[] { ' ', ']' });
                        }
                        else if (headerProperty.Contains("temperature"))
                        {
                            m_CalTemp = headerLine[1].Trim(new char[] { ' ', ']' });
                        }
                        else if (headerProperty.Contains("humidity"))
                        {
                            m_CalHumidity = headerLine[1].Trim(new char[] { ' ', ']' });
                        }
                    }
                }
                else if (line.Contains(","))
                {
                    string[] lineEntries = line.Split(',');
                    // Each point needs exactly 11 fields. A line with any other count is traced at
                    // Critical level and skipped, and the other points are kept.
                    if (lineEntries.Length != 11)
                    {
                        PhysicsTrace.Trace(TraceEventType.Critical, string.Format("ExternalUsbNoiseSource.ParseCalFile(): Expected 11 entries on line, only found {0}.  Line: {1}", lineEntries.Length, line));
                        continue;
                    }
                    // The first field is in Hz and is stored as whole kHz by truncation: 1500000
                    // and 1500999 both become 1500. The remaining ten fields are parsed as floats
                    // in the order of CalRow's fields.
                    CalRow aRow = new CalRow();
                    // File format Freq (Hz), then the rest of the values, write as a struct to a list to be converted into an array
                    aRow.Freq_kHz = (int)(double.Parse(lineEntries[0]) / 1000);
                    aRow.Enr = float.Parse(lineEntries[1]);
                    aRow.EnrUncertainty = float.Parse(lineEntries[2]);
                    aRow.OnRefMagnitude = float.Parse(lineEntries[3]);
                    aRow.OnRefPhase = float.Parse(lineEntries[4]);
                    aRow.OffRefMagnitude = float.Parse(lineEntries[5]);
                    aRow.OffRefPhase = float.Parse(lineEntries[6]);
                    aRow.OnRefMagnitudeUncertainty = float.Parse(lineEntries[7]);
                    aRow.OnRefPhaseUncertainty = float.Parse(lineEntries[8]);
                    aRow.OffRefMagnitudeUncertainty = float.Parse(lineEntries[9]);
                    aRow.OffRefPhaseUncertainty = float.Parse(lineEntries[10]);

                    calPoints.Add(aRow);
                }
            }

            m_CalPoints = calPoints.ToArray();
        }

        /// <summary>
        /// Rebuilds the text form that ParseCalFile reads: the Filetype and Version lines, header
        /// lines for serial, model, cal date, tracking number, temperature, humidity and DAC
        /// current, then one CSV line per point from CalRow.ToString. Header lines after the first
        /// two carry an extra newline, which ParseCalFile drops as an empty entry. Option number,
        /// due date and place get no line here.
        /// </summary>
        private string CreateCalFile()
        {
            var calData = new StringBuilder();
            calData.AppendLine("[Filetype ENR]");
            calData.AppendLine("[Version 1.1]");
            calData.AppendLine(string.Format("[Serialnumber {0}]" + Environment.NewLine, m_SN));
            calData.AppendLine(string.Format("[Model {0}]" + Environment.NewLine, m_Model));

            calData.AppendLine(string.Format("[Caldate {0}]" + Environment.NewLine, m_CalDate));
            calData.AppendLine(string.Format("[Trackingnum {0}]" + Environment.NewLine, m_TrackingNum));
            calData.AppendLine(string.Format("[Temperature {0}]" + Environment.NewLine, m_CalTemp));
            calData.AppendLine(string.Format("[Humidity {0}]" + Environment.NewLine, m_CalHumidity));
            calData.AppendLine(string.Format("[Current {0}]" + Environment.NewLine, m_DacLevel));

            foreach (var p in m_CalPoints)
            {
                calData.AppendLine(p.ToString());
            }

            return calData.ToString();
        }

        /// <summary>
        /// Fills the keys ModelNumber, SerialNumber, CalDate, FreqPointsNumber and FreqPointsTable.
        /// FreqPointsTable maps each point's kHz frequency, as a double, to its ENR. Hashtable.Add
        /// throws if two points share the same kHz value.
        /// </summary>
        private  void LoadToFormattedTable()
        {
            m_FormattedCalDataTable.Add("ModelNumber", m_Model);
            m_FormattedCalDataTable.Add("SerialNumber", m_SN);
            m_FormattedCalDataTable.Add("CalDate", m_CalDate);
            m_FormattedCalDataTable.Add("FreqPointsNumber", m_CalPoints.Length);
       
            Hashtable freqPointsTable = new Hashtable();
            foreach (var p in m_CalPoints)
            {
                freqPointsTable.Add((double)p.Freq_kHz, (double)p.Enr);
            }
            m_FormattedCalDataTable.Add("FreqPointsTable", freqPointsTable);
        }
     
        /// <summary>
        /// Builds a 33-byte index and a data block. Each 16-bit number is made big-endian by
        /// HostToNetworkOrder before BitConverter.GetBytes, and the rest of the index stays zero.
        /// With n points the index holds 33 at byte 5, 132 at 9, 165 at 12, 44n+4 at 16, 44n+169 at
        /// 19, 4 at 23, 44n+173 at 26 and 2 at 30. For n = 2 the DAC offset is 261, and 261 less
        /// the 33-byte index is 228.
        /// </summary>
        private void LoadToRawTable()
        {
            #region Raw Index Table Generation

            byte[] indexTable = new byte[RAW_INDEX_LENGTH];

            // Index length = 33
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)RAW_INDEX_LENGTH)), 0, indexTable, 5, 2);

            // Next 2 bytes - offset to number freq points = 132
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)RAW_FREQ_COUNT_OFFSET)), 0, indexTable, 9, 2);

            // Next 2 bytes - 165
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)165)), 0, indexTable, 12, 2);

            // Next 2 bytes - freq points length
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)(RAW_BYTES_PER_FREQ_POINT * m_CalPoints.Length + 4))), 0, indexTable, 16, 2);

            // Next 2 bytes - offset past the freq points
            Int16 freq_length = (Int16)(RAW_BYTES_PER_FREQ_POINT * m_CalPoints.Length + 4 + RAW_FREQ_COUNT_OFFSET + RAW_INDEX_LENGTH);
            // Offset past the points, counted from the start of the index: the point block, plus
            // the 132-byte string header, plus the 33-byte index.
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(freq_length)), 0, indexTable, 19, 2);

            // Next 2 bytes - 4
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)4)), 0, indexTable, 23, 2);

            // Next 2 bytes - offset to DAC level
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)(freq_length + 4))), 0, indexTable, 26, 2);

            // Final 2 bytes - length of DAC level
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)(2))), 0, indexTable, 30, 2);

            m_RawCalDataTable.Add("EepromIndex", indexTable);
            m_RawCalDataTable.Add("EepromIndexLength", indexTable.Length);

            #endregion

            #region Raw Data Table Generation

            // The data block is the 132-byte string header, a 4-byte count/scale prefix, 44 bytes
            // per point, 4 bytes left zero and the 2-byte DAC level. That totals 44n+142 bytes, or
            // 230 for n = 2.
            int dataOffset = RAW_FREQ_COUNT_OFFSET;
            int freqByteCount = (RAW_BYTES_PER_FREQ_POINT * m_CalPoints.Length) + 4;
            int fileLength = dataOffset + freqByteCount + 4 + 2;

            // String fields are copied as ASCII at the fixed RAW_* offsets and cut to their field
            // length. Shorter strings leave the rest of the field zero, because a new array starts
            // zeroed. The point count goes at byte 132 and the constant 1000 at byte 134, both
            // big-endian.
            byte[] dataTable = new byte[fileLength];

            // Image Model
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(Model), 0, dataTable, RAW_MODEL_INDEX, Math.Min(Model.Length, RAW_MODEL_LENGTH));

            // Image SerialNumber
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(SerialNumber), 0, dataTable, RAW_SN_INDEX, Math.Min(SerialNumber.Length, RAW_SN_LENGTH));

            // Image OptionNumber
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(m_OptionNumber), 0, dataTable, RAW_OPTION_INDEX, Math.Min(m_OptionNumber.Length, RAW_OPTION_LENGTH));

            // Image CalibrationDate
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(m_CalDate), 0, dataTable, RAW_CAL_DATE_INDEX, Math.Min(m_CalDate.Length, RAW_CAL_DATE_LENGTH));

            // Image CalibrationDueDate
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(m_CalDueDate), 0, dataTable, RAW_CAL_DUE_INDEX, Math.Min(m_CalDueDate.Length, RAW_CAL_DUE_LENGTH));

            // Image CalibrationPlace
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(m_CalPlace), 0, dataTable, RAW_CAL_PLACE_INDEX, Math.Min(m_CalPlace.Length, RAW_CAL_PLACE_LENGTH));

            // Image TrackingNumber
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(m_TrackingNum), 0, dataTable, RAW_TRACKING_NUMBER_INDEX, Math.Min(m_TrackingNum.Length, RAW_TRACKING_NUMBER_LENGTH));

            // CalibrationTemperature
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(m_CalTemp), 0, dataTable, RAW_CAL_TEMP_INDEX, Math.Min(m_CalTemp.Length, RAW_CAL_TEMP_LENGTH));

            // CalibrationHumidity
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(m_CalHumidity), 0, dataTable, RAW_CAL_HUMIDITY_INDEX, Math.Min(m_CalHumidity.Length, RAW_CAL_HUMIDITY_LENGTH));

            // Freq Count
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)m_CalPoints.Length)), 0, dataTable, RAW_FREQ_COUNT_OFFSET, 2);

            // Freq Hz/Bit Count - always 1000
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)1000)), 0, dataTable, RAW_FREQ_HZ_PER_BIT_OFFSET, 2);

            // Points start right after the 4-byte count/scale prefix, at byte 136, each as the 44
            // bytes from CalRow.ConvertToBytes.
            int curFileOffset = RAW_FREQ_COUNT_OFFSET + 4;
            // Write all Freq Points
            for (int i = 0; i < m_CalPoints.Length; i++)
            {
                 Buffer.BlockCopy(m_CalPoints[i].ConvertToBytes(), 0, dataTable, curFileOffset + (i * RAW_BYTES_PER_FREQ_POINT), RAW_BYTES_PER_FREQ_POINT);
            }

            // DAC Level
            curFileOffset = fileLength - 2;
            // The DAC level fills the last two bytes: 228 and 229 for n = 2.
            Buffer.BlockCopy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)m_DacLevel)), 0, dataTable, curFileOffset, 2);

            m_RawCalDataTable.Add("EepromData", dataTable);
            m_RawCalDataTable.Add("EepromDataLength", dataTable.Length);

            #endregion
        }

        /// <summary>
        /// Checks that the DAC offset at index byte 26 plus the DAC length at byte 30, minus the
        /// 33-byte index, equals the data length. For the n = 2 image that is 261 + 2 - 33 = 230. A
        /// mismatch throws before any field changes.
        /// </summary>
        private void ParseRawTable(byte[] indexBlock, byte[] dataBlock)
        {
            // Verify the datablock is the proper length
            if (IPAddress.NetworkToHostOrder(BitConverter.ToInt16(indexBlock, RAW_OPTION_INDEX)) + IPAddress.NetworkToHostOrder(BitConverter.ToInt16(indexBlock, 30)) - RAW_INDEX_LENGTH != dataBlock.Length)
            {
                throw new Exception("ExternalUsbNoiseSource.ParseRawTable: Data block length incorrect");
            }
           
            int freqPointOffset = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(indexBlock, 9));
            int freqPointCountOffset = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(indexBlock, 12));
            int freqPointByteLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(indexBlock, 16));
            // (byte length - 4) / 44, so 92 gives 2 points; integer division drops any remainder.
            int freqPointCount = (freqPointByteLength - 4) / RAW_BYTES_PER_FREQ_POINT;
            int dacValueOffset = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(indexBlock, RAW_OPTION_INDEX));
            int dacValueLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(indexBlock, 30));

            // Parse strings from the file
            m_Model = Encoding.ASCII.GetString(dataBlock, RAW_MODEL_INDEX, RAW_MODEL_LENGTH).Trim();
            // As with the model, each string is read at its fixed offset and length, trimmed of
            // whitespace, and replaces whatever ParseCalFile had set.
            m_SN = Encoding.ASCII.GetString(dataBlock, RAW_SN_INDEX, RAW_SN_LENGTH).Trim();
            m_OptionNumber = Encoding.ASCII.GetString(dataBlock, RAW_OPTION_INDEX, RAW_OPTION_LENGTH).Trim();
            m_CalDate = Encoding.ASCII.GetString(dataBlock, RAW_CAL_DATE_INDEX, RAW_CAL_DATE_LENGTH).Trim();
            m_CalDueDate = Encoding.ASCII.GetString(dataBlock, RAW_CAL_DUE_INDEX, RAW_CAL_DUE_LENGTH).Trim();
            m_CalPlace = Encoding.ASCII.GetString(dataBlock, RAW_CAL_PLACE_INDEX, RAW_CAL_PLACE_LENGTH).Trim();
            m_TrackingNum = Encoding.ASCII.GetString(dataBlock, RAW_TRACKING_NUMBER_INDEX, RAW_TRACKING_NUMBER_LENGTH).Trim();
            m_CalTemp = Encoding.ASCII.GetString(dataBlock, RAW_CAL_TEMP_INDEX, RAW_CAL_TEMP_LENGTH).Trim();
            m_CalHumidity = Encoding.ASCII.GetString(dataBlock, RAW_CAL_HUMIDITY_INDEX, RAW_CAL_HUMIDITY_LENGTH).Trim();

            // Points are read starting 4 bytes past the block offset from index byte 9, which is
            // 136 in the image LoadToRawTable builds. Each CalRow constructor copies its values
            // out of the scratch array, so the array can be reused on the next pass.
            m_CalPoints = new CalRow[freqPointCount];
            byte[] freqPointData = new byte[RAW_BYTES_PER_FREQ_POINT];
			int curFileOffset = freqPointOffset + 4; 
            for (int i = 0; i < freqPointCount; i++)
            {
                Buffer.BlockCopy(dataBlock, curFileOffset + (i * RAW_BYTES_PER_FREQ_POINT), freqPointData, 0, RAW_BYTES_PER_FREQ_POINT);
                m_CalPoints[i] = new CalRow(freqPointData);
            }

            // The DAC offset in the index counts the index itself
            m_DacLevel = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(dataBlock, dacValueOffset - RAW_INDEX_LENGTH));
        }

        /// <summary>
        /// Reads m_CalFileByteCount bytes, as set by ReadEepromHeader or WriteCalFileData, and
        /// keeps the text up to the first NUL within m_CalFileLength. Without a NUL it keeps
        /// exactly m_CalFileLength characters. Exceptions are traced and swallowed, leaving
        /// m_EepromData empty after ClearMixerData, so ReadCalData then skips parsing.
        /// </summary>
        private void ReadCalFileData()
        {
            var buffer = new byte[m_CalFileByteCount + 1];
            try
            {
                m_CalDataEepromLatch.Get(m_CalFileByteCount, buffer, 0);

                int i;
                for (i = 0; i < m_CalFileLength; i++)
                {
                    if (buffer[i] == '\0')
                    {
                        break;
                    }
                }
                m_EepromData = Encoding.ASCII.GetString(buffer, 0, i);
            }
            catch(Exception ex)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, String.Format("ReadCalFileData() exception: {0}", ex.Message));
            }
            
        }
  
        /// <summary>
        /// Records the new length and rounds the byte count up to whole 64-byte blocks, so a later
        /// read uses the new size. For example, 300 characters give 300 × 0.015625 = 4.6875, whose
        /// ceiling 5 means 320 bytes. The text is copied as ASCII with a zero tail, which
        /// ReadCalFileData treats as the end. Write errors are traced, not thrown.
        /// </summary>
        private void WriteCalFileData(string calData)
        {
            m_CalFileLength = calData.Length;
            m_CalFileByteCount = (int)(Math.Ceiling(m_CalFileLength * 0.015625) * 64);
            var buffer = new byte[m_CalFileByteCount];

            Encoding.ASCII.GetBytes(calData, 0, calData.Length, buffer, 0);
            for (int i = calData.Length; i < m_CalFileByteCount; i++)
            {
                buffer[i] = 0x00;
            }

            try
            {
                m_CalDataEepromLatch.Set(m_CalFileByteCount, buffer, 0);
            }
            catch(Exception ex)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, String.Format("WriteCalFileData(string) exception: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Reads the 64-byte card-info EEPROM, keeps the bytes before the first NUL or 0xFF,
        /// decodes them as UTF-8 and splits on commas. The second field is the cal text length in
        /// hex, rounded up to 64-byte blocks: "1A3" is 419, ceil(419 / 64) = 7, so 448 bytes are
        /// read. An empty header or one without a comma returns false. A latch or parse exception
        /// is traced and not rethrown.
        /// </summary>
        private bool ReadEepromHeader()
        {
            bool headerFound = true;
            byte[] eepromHeader = new byte[m_EEHeaderSize];
            var encoding = new UTF8Encoding();

            try
            {
                m_CardInfoEepromLatch.Get((int)m_EEHeaderSize, eepromHeader, 0);
                int length;
                for (length = 0; length < eepromHeader.Length; length++)
                {
                    if (eepromHeader[length] == '\0' || eepromHeader[length] == (byte)0xff)
                    {
                        break;
                    }
                }

                if (length < 1)
                {
                    return false;
                }
                string[] header = encoding.GetString(eepromHeader, 0, length).Split(',');
                if (header.Length < 2)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, "ReadEepromHeader: Poorly formed header");
                    return false;
                }

                m_CalFileLength = Convert.ToInt32(header[1], 16);
                //Round to next 64 byte blocks
                m_CalFileByteCount = (int)(Math.Ceiling((double)m_CalFileLength / m_EntrySize) * m_EntrySize);
            }
            catch (Exception ex)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "ReadEepromHeader exception: " + ex.Message);
            }

            return headerFound;
        }
        #endregion

        #region External Constants

        /// <summary>
        /// Guid.Empty means no registration is active; SetConnection tests it to avoid registering
        /// twice.
        /// </summary>
        Guid m_DeviceGuid = Guid.Empty;

        #endregion
        #region RawIndex/Data Table Constants

        /// <summary>
        /// 64 bytes: the block size the cal text length is rounded up to, and the number of header
        /// bytes read from the card-info EEPROM.
        /// </summary>
        private const UInt64 m_EntrySize = 0x40;
        private const UInt64 m_EEHeaderSize = 0x40;

        /// <summary>
        /// Each field of the raw data block follows the previous one: model at 0 (16 bytes), serial
        /// at 16 (10), option at 26 (10), cal date at 36 (8), due date at 44 (8), place at 52 (32),
        /// tracking number at 84 (16), temperature at 100 (16) and humidity at 116 (16). The point
        /// count then sits at 132 and the Hz-per-bit value at 134.
        /// </summary>
        private const int RAW_MODEL_INDEX = 0;
        private const int RAW_MODEL_LENGTH = 16;

        private const int RAW_SN_INDEX = RAW_MODEL_INDEX + RAW_MODEL_LENGTH;
        private const int RAW_SN_LENGTH = 10;

        private const int RAW_OPTION_INDEX = RAW_SN_INDEX + RAW_SN_LENGTH;
        private const int RAW_OPTION_LENGTH = 10;

        private const int RAW_CAL_DATE_INDEX = RAW_OPTION_INDEX + RAW_OPTION_LENGTH;
        private const int RAW_CAL_DATE_LENGTH = 8;

        private const int RAW_CAL_DUE_LENGTH = 8;

        private const int RAW_CAL_DUE_INDEX = RAW_CAL_DATE_INDEX + RAW_CAL_DATE_LENGTH;

        private const int RAW_CAL_PLACE_INDEX = RAW_CAL_DUE_INDEX + RAW_CAL_DUE_LENGTH;
        private const int RAW_CAL_PLACE_LENGTH = 32;

        private const int RAW_TRACKING_NUMBER_INDEX = RAW_CAL_PLACE_INDEX + RAW_CAL_PLACE_LENGTH;
        private const int RAW_TRACKING_NUMBER_LENGTH = 16;

        private const int RAW_CAL_TEMP_INDEX = RAW_TRACKING_NUMBER_INDEX + RAW_TRACKING_NUMBER_LENGTH;
        private const int RAW_CAL_TEMP_LENGTH = 16;

        private const int RAW_CAL_HUMIDITY_INDEX = RAW_CAL_TEMP_INDEX + RAW_CAL_TEMP_LENGTH;
        private const int RAW_CAL_HUMIDITY_LENGTH = 16;

        private const int RAW_FREQ_COUNT_OFFSET = RAW_CAL_HUMIDITY_INDEX + RAW_CAL_HUMIDITY_LENGTH;
        private const int RAW_FREQ_HZ_PER_BIT_OFFSET = RAW_FREQ_COUNT_OFFSET + 2;

        /// <summary>
        /// Eleven 4-byte values per point: one int frequency and ten floats, in CalRow field order.
        /// </summary>
        private const int RAW_BYTES_PER_FREQ_POINT = 44;

        /// <summary>
        /// Offsets stored in the index count from the start of the index, so ParseRawTable
        /// subtracts this size to address the data block.
        /// </summary>
        private const int RAW_INDEX_LENGTH = 33;
        #endregion
        #region Cal Row Struct

        // Struct to hold cal factors in order they are read from the Eeprom.
        // Provides convenience functions for writing to raw bytes on demand.
        // with correct httonl conversions as necessary.  LINT banned costly 
        // conversions from in-class to out-of-class, so operate simply on out structure 
        public struct CalRow
        {
            // File format Freq (Hz), then the rest of the values
            public int Freq_kHz;
            public float Enr;
            public float EnrUncertainty;
            public float OnRefMagnitude;
            public float OnRefPhase;
            public float OffRefMagnitude;
            public float OffRefPhase;
            public float OnRefMagnitudeUncertainty;
            public float OnRefPhaseUncertainty;
            public float OffRefMagnitudeUncertainty;
            public float OffRefPhaseUncertainty;

            /// <summary>
            /// Static, so it is shared by every CalRow. The byte constructor and ConvertToBytes set
            /// it from BitConverter.IsLittleEndian before converting, since HandleEndianness reads
            /// it.
            /// </summary>
            static bool m_IsLittleEndian;

            // SNS data reported as Big Endian, mixai reported as Little Endian
            // Convert BitConverter.GetBytes() from Host order to Network order if the host system is Little Endian
            public static byte[] HandleEndianness(Byte[] input)
            {
                // On a big-endian host the bytes are already big-endian and pass through
                // unchanged. On a little-endian host a reversed copy is returned and the input is
                // left unchanged: for 1000, the bytes E8 03 00 00 become 00 00 03 E8.
                if (!m_IsLittleEndian)
                {
                    return input;
                }

                var output = (byte[])input.Clone();
                Array.Reverse(output);
                return output;
            }
            /// <summary>
            /// Copies length bytes starting at offset into a new array, then applies the
            /// single-array form, so the caller's array is not changed. Throws if offset + length
            /// runs past the input.
            /// </summary>
            public static Byte[] HandleEndianness(Byte[] input, int offset, int length)
            {
                var output = new Byte[length];
                for (int i = 0; i < length; i++)
                {
                    output[i] = input[i+offset];
                }
                return HandleEndianness(output);
            }
            // Convert BitConverter.GetBytes() to Host order from Network order if the host system is Little Endian
            public CalRow(Byte[] arr )
            {
                // Reads a 44-byte big-endian record: the int frequency at offset 0, then the ten
                // floats every 4 bytes in field order up to offset 40. An array shorter than 44
                // bytes makes a copy throw.
                m_IsLittleEndian = BitConverter.IsLittleEndian;

                Freq_kHz = BitConverter.ToInt32(HandleEndianness(arr, 0, 4), 0);
                Enr = BitConverter.ToSingle(HandleEndianness(arr,4,4), 0);
                EnrUncertainty = BitConverter.ToSingle(HandleEndianness(arr,8,4),0);
                OnRefMagnitude = BitConverter.ToSingle(HandleEndianness(arr,12,4),0);
                OnRefPhase = BitConverter.ToSingle(HandleEndianness(arr,16,4),0);
                OffRefMagnitude = BitConverter.ToSingle(HandleEndianness(arr,20,4),0);
                OffRefPhase = BitConverter.ToSingle(HandleEndianness(arr,24,4),0);
                OnRefMagnitudeUncertainty = BitConverter.ToSingle(HandleEndianness(arr,28,4),0);
                OnRefPhaseUncertainty = BitConverter.ToSingle(HandleEndianness(arr,32,4),0);
                OffRefMagnitudeUncertainty = BitConverter.ToSingle(HandleEndianness(arr,36,4),0);
                OffRefPhaseUncertainty = BitConverter.ToSingle(HandleEndianness(arr,40,4),0);
            }

            /// <summary>
            /// Inverse of the byte constructor: each field is converted by BitConverter, put in
            /// big-endian order and placed at the same offset, giving the 44 bytes LoadToRawTable
            /// writes per point.
            /// </summary>
            public byte[] ConvertToBytes()
            {
                m_IsLittleEndian = BitConverter.IsLittleEndian;

                Byte[] output = new Byte[RAW_BYTES_PER_FREQ_POINT];

                Buffer.BlockCopy(HandleEndianness(BitConverter.GetBytes(Freq_kHz)), 0, output, 0, 4);
                Buffer.BlockCopy(HandleEndianness(BitConverter.GetBytes(Enr)), 0, output, 4, 4);
                Buffer.BlockCopy(HandleEndianness(BitConverter.GetBytes(EnrUncertainty)), 0, output, 8, 4);
                Buffer.BlockCopy(HandleEndianness(BitConverter.GetBytes(OnRefMagnitude)), 0, output, 12, 4);

                Buffer.BlockCopy(HandleEndianness(BitConverter.GetBytes(OnRefPhase)), 0, output, 16, 4);
                Buffer.BlockCopy(HandleEndianness(BitConverter.GetBytes(OffRefMagnitude)), 0, output, 20, 4);
                Buffer.BlockCopy(HandleEndianness(BitConverter.GetBytes(OffRefPhase)), 0, output, 24, 4);
                Buffer.BlockCopy(HandleEndianness(BitConverter.GetBytes(OnRefMagnitudeUncertainty)), 0, output, 28, 4);

                Buffer.BlockCopy(HandleEndianness(BitConverter.GetBytes(OnRefPhaseUncertainty)), 0, output, 32, 4);
                Buffer.BlockCopy(HandleEndianness(BitConverter.GetBytes(OffRefMagnitudeUncertainty)), 0, output, 36, 4);
                Buffer.BlockCopy(HandleEndianness(BitConverter.GetBytes(OffRefPhaseUncertainty)), 0, output, 40, 4);

                return output;  
            }

            /// <summary>
            /// Writes the eleven values in cal-file order and turns kHz back into Hz as a double,
            /// so 1500 becomes 1500000. Values are formatted with the current culture, the same
            /// culture the parse calls in ParseCalFile use.
            /// </summary>
            public override string ToString()
            {
                return String.Join(",", (Freq_kHz * 1e3), Enr, EnrUncertainty,
                    OnRefMagnitude, OnRefPhase, OffRefMagnitude, OffRefPhase,
                    OnRefMagnitudeUncertainty, OnRefPhaseUncertainty,
                    OffRefMagnitudeUncertainty, OffRefPhaseUncertainty);
            }
        }

        #endregion

        /// <summary>
        /// One EEPROM latch holds the calibration text. The other holds the header whose second
        /// comma field gives that text's length.
        /// </summary>
        protected EepromLatch m_CalDataEepromLatch;
        protected EepromLatch m_CardInfoEepromLatch;

        protected Latch m_DriveStatusLatch;
        protected Latch m_FwDateLatch;
        protected Latch m_FwRevisionLatch;
        protected Latch m_LedGreenLatch;
        protected Latch m_LedBlueLatch;
        protected Latch m_LedRedLatch;
        protected Latch m_MaxDacLatch;
        protected Latch m_CurrentUsageLatch;
        protected Latch m_VoltageDacLatch;
        protected Latch m_SaveVoltageDacLatch;

        protected RemoteThermometer m_Thermometer;

        /// <summary>
        /// Cal text as read from the EEPROM. It is empty when the read failed or found nothing, and
        /// ReadCalData then skips parsing.
        /// </summary>
        private string m_EepromData;

        private string m_SN;
        private string m_Model;

        /// <summary>
        /// DAC level taken from the '[Current ...]' header line or from the raw image's last two
        /// bytes. It is written back in both forms and sent to the voltage DAC latch.
        /// </summary>
        private int m_DacLevel;
        private string m_CalDate;
        private string m_TrackingNum;
        private string m_CalTemp;
        private string m_CalHumidity;

        /// <summary>
        /// These three fields are set only by ParseRawTable and written only into the raw image;
        /// the text form has no lines for them.
        /// </summary>
        private string m_OptionNumber;
        private string m_CalDueDate;
        private string m_CalPlace;

        private string m_FwDate;
        private string m_FwRevision;

        /// <summary>
        /// Calibration points in file order. ParseCalFile or ParseRawTable must set this before
        /// LoadToFormattedTable, LoadToRawTable or CreateCalFile read it.
        /// </summary>
        private CalRow[] m_CalPoints;

        private Hashtable m_FormattedCalDataTable;
        private Hashtable m_RawCalDataTable;

        /// <summary>
        /// Character length of the cal text, and that length rounded up to whole 64-byte blocks.
        /// ReadEepromHeader sets them on read and WriteCalFileData on write.
        /// </summary>
        private int m_CalFileLength;
        private int m_CalFileByteCount;

        /// <summary>
        /// Settling delays in microseconds, queued after a power switch: 15 for on, and 500 or
        /// 15000 for off.
        /// </summary>
        private const UInt32 TURN_ON_SETTLE_TIME_US = 15;
        private const UInt32 TURN_OFF_SETTLE_TIME_US = 500;
        private const UInt32 TURN_OFF_SLOW_SETTLE_TIME_US = 15000;
        private UInt32 m_TurnOffSettleTime_us;

        NoiseSourceType m_CurrentMode;
        /// <summary>
        /// Last state read back from the drive latch. It stays false until PowerOn first changes
        /// it.
        /// </summary>
        private bool m_CurrentPowerState;
    }
}
