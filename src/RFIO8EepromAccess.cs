using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using System.Collections;

using System.Diagnostics;
using System.Xml.XPath;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;
using HwMgr;
using HwMgr.Devices;
using HwMgr.CommonIO.IO;
using Agilent.Physics.LogicalHardware;
using Agilent.Physics;
using System.Threading.Tasks;


namespace HADS
{
    // **************************************************************************************************
    /// <summary>
    /// Class to provide access/update/save to nv memory on rfio8
    /// </summary>

    public class RFIO8EepromAccess : LogicalMeasHW
    {
        protected const uint MIN_PROG_FPGA_VER = 0x400;
        protected const uint SPARE_TIRE_FPGA_VER = 0x400;
        protected const uint WORKING_SOFTBOOT_FPGA_VER = 0x405;
        protected const uint DEFAULT_EXPECTED_FPGA_VER = 0xdeadbeef;

        // eeprom layout
        protected const int DATASET_SIZE_ADDRESS = 0;
        protected const int CHECKSUM_SIZE_ADDRESS = 64;
        protected const int CHECKSUM_DATA_ADDRESS = 128;
        protected const int DATASET_DATA_ADDRESS = 256;

        // hardware latches
        public Latch m_Rfio8FpgaVersion;
        public EepromLatch m_Rfio8EeTxFreqIndex;
        public EepromLatch m_Rfio8EeTxStepCal0;
        public EepromLatch m_Rfio8EeTxStepCal1;
        public EepromLatch m_Rfio8EeTxStepCal2;
        public EepromLatch m_Rfio8EeTxStepCal3;
        public EepromLatch m_Rfio8EeTxStepCal4;
        public EepromLatch m_Rfio8EeTxStepCal5;
        public EepromLatch m_Rfio8EeTxStepCal6;
        public EepromLatch m_Rfio8EeTxStepCal7;
        public EepromLatch m_Rfio8EeTxDetectorFreqIndex;
        public EepromLatch m_Rfio8EeTxDetector0;
        public EepromLatch m_Rfio8EeTxDetector1;
        public EepromLatch m_Rfio8EeTxDetector2;
        public EepromLatch m_Rfio8EeTxDetector3;
        public EepromLatch m_Rfio8EeTxDetector4;
        public EepromLatch m_Rfio8EeTxDetector5;
        public EepromLatch m_Rfio8EeTxDetector6;
        public EepromLatch m_Rfio8EeTxDetector7;
        public EepromLatch m_Rfio8EeRxFreqIndex;
        public EepromLatch m_Rfio8EeRxPathCal0;
        public EepromLatch m_Rfio8EeRxPathCal1;
        public EepromLatch m_Rfio8EeRxPathCal2;
        public EepromLatch m_Rfio8EeRxPathCal3;
        public EepromLatch m_Rfio8EeRxPathCal4;
        public EepromLatch m_Rfio8EeRxPathCal5;
        public EepromLatch m_Rfio8EeRxPathCal6;
        public EepromLatch m_Rfio8EeRxPathCal7;
        public EepromLatch m_Rfio8CalTemps;
        public EepromLatch m_Rfio8GpsFreqIndex;
        public EepromLatch m_Rfio8GpsOutLoss;
        public EepromLatch m_Rfio8EeTxInputCor0;
        public EepromLatch m_Rfio8EeTxInputCor1;
        public EepromLatch m_Rfio8EeTxInputCor2;
        public EepromLatch m_Rfio8EeTxInputCor3;
        public EepromLatch m_Rfio8EeTxInputCor4;
        public EepromLatch m_Rfio8EeTxInputCor5;
        public EepromLatch m_Rfio8EeTxInputCor6;
        public EepromLatch m_Rfio8EeTxInputCor7;
        public EepromLatch m_Rfio8EeTxBiasSteps;
        public EepromLatch m_Rfio8EeFPGAConfig;
        public Latch m_Rfio8SoftReboot;

        protected uint m_RequiredFPGAVersion;

        //shared constants and members
        protected const System.Diagnostics.TraceEventType m_ePerformanceEventType = TraceEventType.Information;
        protected CodeTimer m_timer;
        protected string m_connectedSerialNumber;
        protected string m_connectedModel;
        protected Guid m_DeviceGUID;
        protected Dictionary<int, int> m_fileNumElements;
        protected Dictionary<int, EepromLatch> m_eeLatches;
        protected object m_SyncObject;
        // support to make sure hardcoded data loads ok
        protected bool m_requiredDataLoadedOk;
        protected bool m_FpgaVersionOk;
        protected int m_done;
        // item lists
        protected int[] m_dbLoadItems;
        protected RFIO8Logger m_log;
        protected readonly int[] m_dbLoadItemsNormal = new int[]
        {
            5010,5011,5012,5013,5014,5015,5016,5017,5018,            //PayLoad: TxFreq, TxAtten
            5110,5111,5112,5113,5114,5115,5116,5117,5118,            //Payload: RxFreq, RxPath
            5209,5210,5211,5219,5222,5223,                            //Payload: Bias, Temps, and GPS
            5230,5231,5232,5233,5234,5235,5236,5237                  //Payload: BB InputCor
        };

        protected readonly int[] m_dbLoadItemsPb2 = new int[]
        {
            5010,5011,5012,5013,5014,5015,5016,5017,5018, 5020, 5021, 5022, 5023, 5024, 5025, 5026, 5027,           //PayLoad: TxFreq, TxAtten, Absolute Power
            5110,5111,5112,5113,5114,5115,5116,5117,5118,            //Payload: RxFreq, RxPath
            5209,5210,5211,5219,5222,5223,                            //Payload: Bias, Temps, and GPS
            5230,5231,5232,5233,5234,5235,5236,5237                  //Payload: BB InputCor
        };

        protected RFIO8CalData m_calData = new RFIO8CalData();
        protected HardwareManager m_HardwareManager = new HardwareManager();
        protected RFIO8Leds m_Leds = new RFIO8Leds();

        //blank ctor
        public RFIO8EepromAccess()
        {
            m_dbLoadItems = m_dbLoadItemsNormal;
            m_log = new RFIO8Logger();
            m_requiredDataLoadedOk = false;
            m_FpgaVersionOk = false;
            m_calData = new RFIO8CalData();
            m_fileNumElements = new Dictionary<int, int>();
            m_eeLatches = new Dictionary<int, EepromLatch>();
            m_SyncObject = new object();
            m_connectedSerialNumber = "";
            m_connectedModel = "";
            m_timer = new CodeTimer();
            m_RequiredFPGAVersion = DEFAULT_EXPECTED_FPGA_VER;
            // OPTION PB1
            m_fileNumElements.Add(5010, 240);
            m_fileNumElements.Add(5011, 30720);
            m_fileNumElements.Add(5012, 30720);
            m_fileNumElements.Add(5013, 30720);
            m_fileNumElements.Add(5014, 30720);
            m_fileNumElements.Add(5015, 30720);
            m_fileNumElements.Add(5016, 30720);
            m_fileNumElements.Add(5017, 30720);
            m_fileNumElements.Add(5018, 30720);
            m_fileNumElements.Add(5020, 240);
            m_fileNumElements.Add(5021, 240);
            m_fileNumElements.Add(5022, 240);
            m_fileNumElements.Add(5023, 240);
            m_fileNumElements.Add(5024, 240);
            m_fileNumElements.Add(5025, 240);
            m_fileNumElements.Add(5026, 240);
            m_fileNumElements.Add(5027, 240);
            m_fileNumElements.Add(5110, 240);
            m_fileNumElements.Add(5111, 480);
            m_fileNumElements.Add(5112, 480);
            m_fileNumElements.Add(5113, 480);
            m_fileNumElements.Add(5114, 480);
            m_fileNumElements.Add(5115, 480);
            m_fileNumElements.Add(5116, 480);
            m_fileNumElements.Add(5117, 480);
            m_fileNumElements.Add(5118, 480);
            m_fileNumElements.Add(5209, 2);
            m_fileNumElements.Add(5210, 120);
            m_fileNumElements.Add(5211, 960);
            m_fileNumElements.Add(5212, 960);
            m_fileNumElements.Add(5213, 960);
            m_fileNumElements.Add(5214, 960);
            m_fileNumElements.Add(5215, 960);
            m_fileNumElements.Add(5216, 960);
            m_fileNumElements.Add(5217, 960);
            m_fileNumElements.Add(5218, 960);
            m_fileNumElements.Add(5219, 16);
            m_fileNumElements.Add(5222, 240);
            m_fileNumElements.Add(5223, 240);
            m_fileNumElements.Add(5230, 240);
            m_fileNumElements.Add(5231, 240);
            m_fileNumElements.Add(5232, 240);
            m_fileNumElements.Add(5233, 240);
            m_fileNumElements.Add(5234, 240);
            m_fileNumElements.Add(5235, 240);
            m_fileNumElements.Add(5236, 240);
            m_fileNumElements.Add(5237, 240);

        }

        /// <summary>
        /// Expected FPGA version property, Hex string
        /// </summary>
        public string ExpectedFPGAHexVersion
        {
            get { uint execVersion = m_RequiredFPGAVersion; return execVersion.ToString("X"); }
            set 
            {
                uint parsedVersion;
                // An unparsable hex string is ignored and the previous value kept.
                if (uint.TryParse(value, NumberStyles.HexNumber, null, out parsedVersion)) 
                {
                    m_RequiredFPGAVersion = parsedVersion;// success! value updated.
                }
            }
        }

        /// <summary>
        /// public property to report if the data was loaded as expected
        /// </summary>
        public bool DataLoadedOk
        {
            get { return m_requiredDataLoadedOk; }
        }

        /// <summary>
        /// public property to report the required FPGA version
        /// </summary>
        public int RequiredFPGAVersion
        {
            // The cast turns the 0xdeadbeef default into a negative int, and that value never
            // equals a real FPGA version read from the latch.
            get { return (int)m_RequiredFPGAVersion; }
        }

        /// <summary>
        /// public property to report the connected serial number
        /// </summary>
        public string ConnectedSerialNumber
        {
            get { return m_connectedSerialNumber; }
        }

        /// <summary>
        /// public property to report the connected model
        /// </summary>
        public string ConnectedModel
        {
            get { return m_connectedModel; }
        }

        /// <summary>
        /// public property to report if expected FPGA version was loaded
        /// </summary>
        public bool FpgaVersionOk
        {
            get { return m_FpgaVersionOk; }
        }

        /// <summary>
        /// Min programmable FPGA version uint
        /// </summary>
        public uint MinProgrammableFPGAVersion
        {
            get { return MIN_PROG_FPGA_VER; }
        }

        /// <summary>
        /// Binds numeric ids to Sweep hw latches.
        /// </summary>
        /// <param name="hwMgr"> hardware manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            m_HardwareManager = hwMgr;
            m_log.CreateLog("E:\\RFIO8Log.txt", false);
            try
            {
                m_calData.MapCalFiles();
                // PB2 preloads cache range 0..116 and also loads the 5020-5027 files; other
                // options preload two narrower ranges.
                if (PathModelOptions.Instance.IsOption("PB2"))
                {
                    // pre-load the first tx caches
                    int strt = 0;
                    int stop = 116;
                    m_calData.PreloadTxCaches(strt, stop);
                    m_dbLoadItems = m_dbLoadItemsPb2;
               }
                else
                {
                    // pre-load the first tx caches
                    int strt = 7;
                    // Here stop = 7 + 32 + 1 = 40.
                    int stop = strt + 32 + 1;
                    m_calData.PreloadTxCaches(strt, stop);
                    strt = 71;
                    stop = 116;
                    m_calData.PreloadTxCaches(strt,stop);
                }
                m_Leds = (RFIO8Leds)hwMgr.GetHardware("RFIO8Leds");

                m_Rfio8FpgaVersion.Bind(hwMgr);
                m_Rfio8EeTxFreqIndex.Bind(hwMgr);
                m_Rfio8EeTxStepCal0.Bind(hwMgr);
                m_Rfio8EeTxStepCal1.Bind(hwMgr);
                m_Rfio8EeTxStepCal2.Bind(hwMgr);
                m_Rfio8EeTxStepCal3.Bind(hwMgr);
                m_Rfio8EeTxStepCal4.Bind(hwMgr);
                m_Rfio8EeTxStepCal5.Bind(hwMgr);
                m_Rfio8EeTxStepCal6.Bind(hwMgr);
                m_Rfio8EeTxStepCal7.Bind(hwMgr);
                m_Rfio8EeTxDetectorFreqIndex.Bind(hwMgr);
                m_Rfio8EeTxDetector0.Bind(hwMgr);
                m_Rfio8EeTxDetector1.Bind(hwMgr);
                m_Rfio8EeTxDetector2.Bind(hwMgr);
                m_Rfio8EeTxDetector3.Bind(hwMgr);
                m_Rfio8EeTxDetector4.Bind(hwMgr);
                m_Rfio8EeTxDetector5.Bind(hwMgr);
                m_Rfio8EeTxDetector6.Bind(hwMgr);
                m_Rfio8EeTxDetector7.Bind(hwMgr);
                m_Rfio8EeRxFreqIndex.Bind(hwMgr);
                m_Rfio8EeRxPathCal0.Bind(hwMgr);
                m_Rfio8EeRxPathCal1.Bind(hwMgr);
                m_Rfio8EeRxPathCal2.Bind(hwMgr);
                m_Rfio8EeRxPathCal3.Bind(hwMgr);
                m_Rfio8EeRxPathCal4.Bind(hwMgr);
                m_Rfio8EeRxPathCal5.Bind(hwMgr);
                m_Rfio8EeRxPathCal6.Bind(hwMgr);
                m_Rfio8EeRxPathCal7.Bind(hwMgr);
                m_Rfio8EeTxInputCor0.Bind(hwMgr);
                m_Rfio8EeTxInputCor1.Bind(hwMgr);
                m_Rfio8EeTxInputCor2.Bind(hwMgr);
                m_Rfio8EeTxInputCor3.Bind(hwMgr);
                m_Rfio8EeTxInputCor4.Bind(hwMgr);
                m_Rfio8EeTxInputCor5.Bind(hwMgr);
                m_Rfio8EeTxInputCor6.Bind(hwMgr);
                m_Rfio8EeTxInputCor7.Bind(hwMgr);
                m_Rfio8CalTemps.Bind(hwMgr);
                m_Rfio8GpsFreqIndex.Bind(hwMgr);
                m_Rfio8GpsOutLoss.Bind(hwMgr);
                m_Rfio8EeFPGAConfig.Bind(hwMgr);
                m_Rfio8SoftReboot.Bind(hwMgr);
                m_Rfio8EeTxBiasSteps.Bind(hwMgr);

                // Maps file numbers to latches. 5020-5027 have no entry here, so lookups for them
                // during a PB2 load throw KeyNotFoundException, which SmartUpdateFromFlash
                // catches. Add fails if Bind runs twice on one instance.
                m_eeLatches.Add(5010, m_Rfio8EeTxFreqIndex);
                m_eeLatches.Add(5011, m_Rfio8EeTxStepCal0);
                m_eeLatches.Add(5012, m_Rfio8EeTxStepCal1);
                m_eeLatches.Add(5013, m_Rfio8EeTxStepCal2);
                m_eeLatches.Add(5014, m_Rfio8EeTxStepCal3);
                m_eeLatches.Add(5015, m_Rfio8EeTxStepCal4);
                m_eeLatches.Add(5016, m_Rfio8EeTxStepCal5);
                m_eeLatches.Add(5017, m_Rfio8EeTxStepCal6);
                m_eeLatches.Add(5018, m_Rfio8EeTxStepCal7);
                m_eeLatches.Add(5209, m_Rfio8EeTxBiasSteps);
                m_eeLatches.Add(5210, m_Rfio8EeTxDetectorFreqIndex);
                m_eeLatches.Add(5211, m_Rfio8EeTxDetector0);
                m_eeLatches.Add(5212, m_Rfio8EeTxDetector1);
                m_eeLatches.Add(5213, m_Rfio8EeTxDetector2);
                m_eeLatches.Add(5214, m_Rfio8EeTxDetector3);
                m_eeLatches.Add(5215, m_Rfio8EeTxDetector4);
                m_eeLatches.Add(5216, m_Rfio8EeTxDetector5);
                m_eeLatches.Add(5217, m_Rfio8EeTxDetector6);
                m_eeLatches.Add(5218, m_Rfio8EeTxDetector7);
                m_eeLatches.Add(5219, m_Rfio8CalTemps);
                m_eeLatches.Add(5222, m_Rfio8GpsFreqIndex);
                m_eeLatches.Add(5223, m_Rfio8GpsOutLoss);
                m_eeLatches.Add(5230, m_Rfio8EeTxInputCor0);
                m_eeLatches.Add(5231, m_Rfio8EeTxInputCor1);
                m_eeLatches.Add(5232, m_Rfio8EeTxInputCor2);
                m_eeLatches.Add(5233, m_Rfio8EeTxInputCor3);
                m_eeLatches.Add(5234, m_Rfio8EeTxInputCor4);
                m_eeLatches.Add(5235, m_Rfio8EeTxInputCor5);
                m_eeLatches.Add(5236, m_Rfio8EeTxInputCor6);
                m_eeLatches.Add(5237, m_Rfio8EeTxInputCor7);
                m_eeLatches.Add(5110, m_Rfio8EeRxFreqIndex);
                m_eeLatches.Add(5111, m_Rfio8EeRxPathCal0);
                m_eeLatches.Add(5112, m_Rfio8EeRxPathCal1);
                m_eeLatches.Add(5113, m_Rfio8EeRxPathCal2);
                m_eeLatches.Add(5114, m_Rfio8EeRxPathCal3);
                m_eeLatches.Add(5115, m_Rfio8EeRxPathCal4);
                m_eeLatches.Add(5116, m_Rfio8EeRxPathCal5);
                m_eeLatches.Add(5117, m_Rfio8EeRxPathCal6);
                m_eeLatches.Add(5118, m_Rfio8EeRxPathCal7);
            }
            catch (Exception e)
            {
                m_log.Write("RFIO8EepromAccess:Bind failed", System.Diagnostics.TraceEventType.Critical);
                throw e;
            }
        }

        /// <summary>
        /// // default init functionality global, rank 0
        /// </summary>
        public override void Init()      // exported 
        {
        }

        /// <summary>
        /// DoOrderedInit functionality 
        /// </summary>
        public void DoOrderedInit()
        {
            // timing
            m_timer.Start();

            uint fpgaVersion = 0;

            if( false == GetFpgaVersion(ref fpgaVersion) )
            {
                m_FpgaVersionOk = false;
                string message = string.Format("RFIO8EepromAccess: Unable to read FPGA version: 0x{0:X}, expected version: 0x{1:X}", fpgaVersion, RequiredFPGAVersion);
                m_log.Write(message, TraceEventType.Critical);
                return;
            }
            if( fpgaVersion != RequiredFPGAVersion) 
            {
                m_FpgaVersionOk = false;
                string message = string.Format("RFIO8EepromAccess: Found unexpected FPGA version: 0x{0:X}, expected version: 0x{1:X}", fpgaVersion, RequiredFPGAVersion);
                m_log.Write(message, TraceEventType.Critical);
                HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.FpgaVersionFail, message);
                // Versions below 0x102 or at 0xFFFF and above are treated as garbage reads and
                // stop the init. Otherwise anything below 0x400 is still too old. Versions from
                // 0x400 up continue even though they are not the expected one.
                if (fpgaVersion < 0x102 || fpgaVersion >= 0xFFFF)
                {
                    m_log.Write("FPGA version is invalid, exiting RFIO8 init", TraceEventType.Critical);
                    return;
                }
                if (fpgaVersion < 0x400)
                {
                    m_log.Write("FPGA version is below supported version, exiting RFIO8 init", TraceEventType.Critical);
                    return;
                }
            }
            else
            {
                m_FpgaVersionOk = true;
                string message = string.Format("RFIO8EepromAccess: Found FPGA version: 0x{0:X}", fpgaVersion);
                m_log.Write(message, TraceEventType.Information);
            }

            // turn off leds
            m_Leds.SetAllLeds(0x0000);
            // get connected eeprom header
            string connectedHeader = ReadEEHeader();
            // With no header found, the serial stays empty and a fixed default model is used, so
            // loading still goes on against an unnamed device.
            if (connectedHeader.Equals(""))
            {
                m_connectedSerialNumber = "";
                m_connectedModel = "E660763009";
                string message = "RFIO8EepromAccess: Unable to read assembly header";
                m_log.Write(message, TraceEventType.Critical);
                HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.CalDataFail, "RFIO8EepromAccess: Unable to read serial number");
            }
            else
            {
                m_log.Write(connectedHeader, TraceEventType.Information);
                // parse serial number
                char[] delimiters = new char[] { ',' };
                string[] headerSegs = connectedHeader.Split(delimiters);
                // The header is comma-separated with the model in field 2 and the serial in field
                // 3; fewer than four fields fall back like a missing header.
                if (headerSegs.Length >= 4)
                {
                    // assign global.
                    m_connectedSerialNumber = headerSegs[3];
                    m_connectedModel = headerSegs[2];
                }
                else
                {
                    m_connectedSerialNumber = "";
                    m_connectedModel = "E660763009";
                }
            }
            m_calData.SetSerialNum(m_connectedSerialNumber);

            //hotplug RnD validate
            m_calData.HotplugAlignmentDataValidate();
            // intialize all other database values
            m_requiredDataLoadedOk = true;

            // there could be ~1.7 mills of database entries to load, force
            // any data read to go to memory so we don't modify the database without
            // a good read.
            m_done = 0;
            int numLoadItems = m_dbLoadItems.Length;
            ParallelOptions options = new ParallelOptions();
            // Limited to two workers; all EEPROM access is serialized by m_SyncObject anyway.
            options.MaxDegreeOfParallelism = 2;
            Parallel.For(0, numLoadItems, options, ParallelReader);

            m_Leds.SetAllLeds(0x0000);

            AddUSBInfo(connectedHeader, fpgaVersion);

            double execTime = m_timer.Stop();
            m_log.Write(string.Format("RFIO8EepromAccess: total hot plug time: {0} sec", execTime), System.Diagnostics.TraceEventType.Information);

        }

        /// <summary>
        /// DoUnplug functionality
        /// </summary>
        public void DoUnplug()
        {
            RemoveUSBInfo();
            // Nulls the cal data after unmapping, so this instance cannot be reused for another
            // hot plug.
            if (null != m_calData)
            {
                m_calData.UnMapAllCalFiles();
                m_calData = null;
            }
        }

        /// <summary>
        /// Update runtime database only from flash when data is different than current.
        /// </summary>
        /// <param name="fileN">int, file</param>
        /// <param name="required">bool, cal file needs to be loaded</param>
        /// <returns>bool, success or failure</returns>
        public bool SmartUpdateFromFlash(int fileN, bool required)
        {
            bool retVal = true;
            try
            {
                string checkSum = GetEECheckSum(fileN);
                // Reads the full file only when the stored serial or checksum differs from the
                // EEPROM, so an unchanged device loads quickly.
                if (false == m_calData.IsHeaderEqual(m_connectedSerialNumber, checkSum, fileN))
                {
                    m_log.Write(string.Format(" Updating database file: {0}", fileN), TraceEventType.Information);
                    ReadCalFile(fileN, m_calData.GetCalFile(fileN));
                    retVal = true;
                }
            }
            catch (Exception e)
            {
                retVal = false;
                // A required file falls back to baseline data and marks the load as failed. An
                // optional file first tries defaults and uses baseline data only when those are
                // not available.
                if (required)
                {
                    string message = string.Format("RFIO8EepromAccess error updating from flash on file: {0}, {1}", fileN, e.Message);
                    m_log.Write(message, TraceEventType.Critical);
                    HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.CalDataFail, message);
                    LoadBaselineDataToDatabase(fileN);
                    m_requiredDataLoadedOk = false;
                }
                else
                {
                    if (false == m_calData.SetDefaults(fileN))
                    {
                        string message = string.Format("WARNING fail on updating from flash on file: {0}, {1}.", fileN, e.Message);
                        LoadBaselineDataToDatabase(fileN);
                        m_log.Write(message, TraceEventType.Information);
                    }
                    else
                    {
                        // Defaults are marked with an invalid checksum so the next hot plug tries
                        // the EEPROM again.
                        m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileN);
                        m_calData.SaveCheckSumsToDisk();
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Write to nv memory.
        /// </summary>
        /// <param name="fileN">File number</param>
        /// <param name="calFile">Cal file base object.</param>
        public override void WriteCalFile(int fileN, BasicCalFile calFile)
        {
            m_timer.Start();

            // write file header first.
            m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileN);
            m_calData.SaveCheckSumsToDisk();

            //get the file size
            int numElements = m_fileNumElements[fileN];

            // convert to an int array
            int[] values = new int[numElements];
            for (int i = 0; i < numElements; ++i)
            {
                values[i] = (int)calFile.GetValue(i);
            }

            //Pack and get checksum for eeprom
            byte[] eepromArray;
            byte[] md5Array;
            PackAndChecksum(values, out eepromArray, out md5Array, DATASET_DATA_ADDRESS);
            //release values
            values = null;

            //write data address [0,31]
            byte[] dataSizebytes = BitConverter.GetBytes((long)(eepromArray.Length - DATASET_DATA_ADDRESS));
            //write check address[32,64]
            byte[] checkSizebytes = BitConverter.GetBytes((long)md5Array.Length);
            dataSizebytes.CopyTo(eepromArray, DATASET_SIZE_ADDRESS);
            checkSizebytes.CopyTo(eepromArray, CHECKSUM_SIZE_ADDRESS);
            //write check address[128,256]
            md5Array.CopyTo(eepromArray, CHECKSUM_DATA_ADDRESS);

            //write packed array and verify all.
            if (false == WriteAndVerifyRawEEprom(fileN, new ArraySegment<byte>(eepromArray), 0x0000) )
            {
                m_log.Write(string.Format("RFIO8EepromAccess::WriteCalFile retry: {0}", fileN), TraceEventType.Warning);
                if( false == WriteAndVerifyRawEEprom(fileN, new ArraySegment<byte>(eepromArray), 0x0000) )
                {
                    m_log.Write(string.Format("RFIO8EepromAccess::WriteCalFile verify data failed: {0}", fileN), TraceEventType.Critical);
                    throw( new Exception("RFIO8EepromAccess::WriteCalFile verify data failed"));
                }
            }

            double execTime = m_timer.Stop();
            m_log.Write(string.Format("WriteCalFile({0}) time: {1} sec", fileN, execTime), System.Diagnostics.TraceEventType.Information);

        }

        /// <summary>
        /// Read cal file from nv memory
        /// </summary>
        /// <param name="fileN">Cal file number</param>
        /// <param name="calFile">Cal file to fill</param>
        public override void ReadCalFile(int fileN, BasicCalFile calFile)
        {

            //get the file size
            int totalElements = m_fileNumElements[fileN];
            int minDataSize = totalElements * 4;  // 4 bytes per element.
            //read the header 
            byte[] headerArray = new byte[DATASET_DATA_ADDRESS];
            ReadRawEEprom(fileN, new ArraySegment<byte>(headerArray), 0x0000);

            //get the data set byte size
            Int64 dbSize = BitConverter.ToInt64(headerArray, DATASET_SIZE_ADDRESS);
            // The stored size must lie between totalElements*4 and four times that; e.g. 240
            // elements allow 960 to 3840 bytes. Anything outside is treated as a corrupt header
            // and the file falls back through SmartUpdateFromFlash's catch.
            if (dbSize < minDataSize || dbSize > (minDataSize * 4))
            {
                throw( new Exception("RFIO8EepromAccess::ReadCalFile cal file unexpected size"));
            }

            //check the checksum size
            Int64 checkSize = BitConverter.ToInt64(headerArray, CHECKSUM_SIZE_ADDRESS);
            // The checksum length must be 1 to 128 bytes, the room between CHECKSUM_DATA_ADDRESS
            // and DATASET_DATA_ADDRESS.
            if( checkSize <= 0 || checkSize > 128 )
            {
                throw( new Exception("RFIO8EepromAccess::ReadCalFile cal data is invalid"));
            }

            //read the data block
            byte[] dataArray = new byte[dbSize];
            ReadRawEEprom(fileN, new ArraySegment<byte>(dataArray), DATASET_DATA_ADDRESS);

            // build a memstream out of the byte array.
            MemoryStream ms = new MemoryStream(dataArray);
            //write to mem stream
            BinaryReader reader = new BinaryReader(ms);
            ms.Position = 0;

            //read each integer space to the cal data array.
            int[] values = new int[totalElements];
            for (int i = 0; i < totalElements; ++i)
            {
                values[i] = reader.ReadInt32();
            }

            //calculate the md5 check sum from the data items.
            //organize and product md5 chuncks
            byte[] dataOut;
            byte[] md5Out;
            // Offset 0 here, so the hash covers the same padded data region that WriteCalFile
            // hashed after its 256-byte header; both sides must pad identically or every read
            // fails.
            PackAndChecksum(values, out dataOut, out md5Out, 0);

            // verify format and checksum
            bool valid = (md5Out.Length == checkSize);
            for (int i = 0; i < md5Out.Length && valid; ++i)
            {
                valid = (md5Out[i] == headerArray[CHECKSUM_DATA_ADDRESS + i]);
            }

            if (false == valid)
            {
                throw( new Exception("RFIO8EepromAccess::ReadDataSetFromFlash checksum error"));
            }

            //write ok header for calfile
            m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileN);

            // convert to dictionary
            calFile.CopyFrom(Int32ArrayToDictionary(values));

            // update the checksums
            string newCheckSum = BitConverter.ToString(headerArray, CHECKSUM_DATA_ADDRESS, (int)checkSize);
            m_calData.WriteCheckSum(newCheckSum, fileN);
            m_calData.SaveCheckSumsToDisk();

        }

        /// <summary>
        /// Get cal database object
        /// </summary>
        /// <returns></returns>
        public RFIO8CalData GetCalData()
        {
            return m_calData;
        }

        /// <summary>
        /// Get FPGA version
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public bool GetFpgaVersion(ref uint version)
        {
            bool retVal = false;
            version = 0;
            if (null != m_Rfio8FpgaVersion)
            {
                retVal = m_Rfio8FpgaVersion.Get(ref version);
            }
            return retVal;
        }


        /// <summary>
        /// UpdateFpga, Eth or USB
        /// </summary>
        /// <param name="ar"></param>
        /// <param name="log"></param>
        public void UpdateFpga(ArraySegment<byte> ar, RFIO8Logger log)
        {
            // timing
            m_timer.Start();

            // FPGA images go at this fixed byte offset in configuration memory, with one retry; a
            // soft reset runs only after a verified write.
            if (false == FpgaWriteVerifyBytes(ar, 0x00400000))
            {
                log.Write("UpdateFpga retrying!", System.Diagnostics.TraceEventType.Critical);
                if (false == FpgaWriteVerifyBytes(ar, 0x00400000))
                {
                    log.Write("UpdateFpga failed second time.", System.Diagnostics.TraceEventType.Critical);
                    throw (new Exception("RFIO8EepromAccess::UpdateFpga checksum error"));
                }
            }
            PerformSoftReset();

            double execTime = m_timer.Stop();
            log.Write(string.Format("UpdateFpga time: {0} sec", execTime), System.Diagnostics.TraceEventType.Information);
        }
 
        /// <summary>
        /// FPGA Soft reset
        /// </summary>
        public void PerformSoftReset()
        {
            // get version
            uint fpgaVersion = 0;
            if (false == GetFpgaVersion(ref fpgaVersion) )
            {
                return;
            }

            // patch for old version
            if (fpgaVersion <= MIN_PROG_FPGA_VER || fpgaVersion >= WORKING_SOFTBOOT_FPGA_VER)
            {
                m_Rfio8SoftReboot.Set(0x442E542E);
                return;
            }

            // Since bad version may not be programmable, expect soft boot version to be updated in nv memory.
            // if the version read back is the same as attempted version, try a second time.
            for (int i = 0; i < 50; ++i)
            {
                m_Rfio8SoftReboot.Set(0x442E542E);
                Thread.Sleep(1);

                // check version
                uint versionNew = 0;
                GetFpgaVersion(ref versionNew);
                // A changed version means the reboot took effect; if it never changes, the method
                // returns quietly after 50 tries.
                if (versionNew != fpgaVersion)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Convert int[] data from eeprom to cal database dictionary 
        /// </summary>
        /// <param name="values">Values from eeprom</param>
        /// <returns>Cal database dictionary</returns>
        protected static Dictionary<int, double> Int32ArrayToDictionary(int[] values)
        {
            Dictionary<int, double> dict = new Dictionary<int, double>();
            for (int i = 0; i < values.Length; ++i)
            {
                dict.Add(i, (double)values[i]);
            }
            return dict;
        }

        /// <summary>
        /// // read from nv memory
        /// </summary>
        /// <param name="num">numeric id</param>
        /// <param name="ar">array reference</param>
        /// <param name="offset">offset to 0</param>
        protected void ReadRawEEprom(int num, ArraySegment<byte> ar, int offset)
        {
            System.Threading.Monitor.Enter(m_SyncObject);
            {
                try
                {
                    byte[] arBytes = new byte[ar.Count];
                    // The lock serializes latch access across the parallel readers and writers.
                    m_eeLatches[num].Get(ar.Count, arBytes, offset);
                    // copy to referenced 
                    Array.Copy(arBytes, 0, ar.Array, ar.Offset, ar.Count);
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_SyncObject);
                }
            }
        }

        /// <summary>
        /// // write array into nv memory
        /// </summary>
        /// <param name="num">numeric id</param>
        /// <param name="ar">array reference</param>
        /// <param name="offset">offset to 0</param>
        protected void WriteRawEEprom(int num, ArraySegment<byte> ar, int offset)
        {
            System.Threading.Monitor.Enter(m_SyncObject);
            {
                try
                {
                    //Copy in to a smaller array just containing what is needed.
                    byte[] arBytes = new byte[ar.Count];
                    Array.Copy(ar.Array, ar.Offset, arBytes, 0, ar.Count);
                    m_eeLatches[num].Set(ar.Count, arBytes, offset);
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_SyncObject);
                }
            }
        }

        /// <summary>
        /// Write to eeprom and verify
        /// </summary>
        /// <param name="num">Cal data file number</param>
        /// <param name="ar">Data array</param>
        /// <param name="offset">offset</param>
        /// <returns></returns>
        protected bool WriteAndVerifyRawEEprom(int num, ArraySegment<byte> ar, int offset)
        {
            byte[] verifyArr = new byte[ar.Count];
            //write
            WriteRawEEprom(num, ar, offset);
            //verify
            ReadRawEEprom(num, new ArraySegment<byte>(verifyArr), offset);
            int index = 0;
            for (int i = ar.Offset; i < ar.Offset + ar.Count; ++i)
            {
                if (ar.Array[i] != verifyArr[index++])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Baseline data in to database.
        /// </summary>
        /// <param name="fileNumber">int, file number</param>
        protected bool LoadBaselineDataToDatabase(int fileNumber)
        {
            bool retVal = true;
            try
            {
                // don't write band header
                if (m_calData.HasCheckSum(fileNumber))
                {
                    return true;
                }

                // the cal data exists in the database
                BasicCalFile calFile = m_calData.GetCalFile(fileNumber);

                // load and write all cal data files.
                string message = string.Format("RFIO8EepromAccess, calfile: {0} did not load from eeprom, loading baseline data to database", fileNumber);
                if (fileNumber == 5010)
                {
                    m_log.Write(message, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempTxFreqData(calFile);
                    // data is loaded in local memory, write to database.
                }
                else if (fileNumber >= 5011 && fileNumber <= 5018)
                {
                    m_log.Write(message, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempTxAttenData(calFile);
                    // data is loaded in local memory, write to database.
                }
                else if (fileNumber >= 5020 && fileNumber <= 5027)
                {
                    m_log.Write(message, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempTx7dBDeltaAttenData(calFile);
                    // data is loaded in local memory, write to database.
                }
                else if (fileNumber == 5110)
                {
                    m_log.Write(message, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();
                    m_calData.GenerateRnDTempRxFreqData(calFile);
                    // data is loaded in local memory, write to database.
                }
                else if (fileNumber >= 5111 && fileNumber <= 5118)
                {
                    m_log.Write(message, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();

                    m_calData.GenerateRnDTempRxPathData(calFile);
                    // data is loaded in local memory, write to database.
                }
                else if (fileNumber == 5219)
                {
                    m_log.Write(message, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();

                    m_calData.GenerateRnDTempCalTemp(calFile);
                    // data is loaded in local memory, write to database.
                }
                else if (fileNumber == 5222)
                {
                    m_log.Write(message, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();

                    m_calData.GenerateRnDTempGPSFreqIndex(calFile);
                    // data is loaded in local memory, write to database.
                }
                else if (fileNumber == 5223)
                {
                    m_log.Write(message, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();

                    m_calData.GenerateRnDTempGPSLoss(calFile);
                    // data is loaded in local memory, write to database.
                }
                else if (fileNumber >= 5230 && fileNumber <= 5237)
                {
                    m_log.Write(message, TraceEventType.Critical);
                    m_calData.WriteFullHeader(m_connectedSerialNumber, "Invalid", fileNumber);
                    m_calData.SaveCheckSumsToDisk();

                    m_calData.GenerateRnDTempInputCor(calFile);
                    // data is loaded in local memory, write to database.
                }
            }
            catch (Exception x)
            {
                PhysicsTrace.TraceException("RFIO8EepromAccess:LoadBaselineDataToDatabase", x);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Read header from EEPROM
        /// </summary>
        /// <returns>string to be parsed</returns>
        protected string ReadEEHeader()
        {
            List<ManagedEepromHeader> eepromHeaders = HwMgr.HardwareManager.Instance.GetEepromHeaders();
            string connectedHeader = "";
            try
            {
                // search the devices list looking for first instance of attached RFIO-8.
                for (int i = 0; i < eepromHeaders.Count; ++i)
                {
                    ManagedEepromHeader header = eepromHeaders[i];
                    string hwid = header.HardwareIdString;
                    // Only the first four characters are compared, "0090" or "0097"; the first
                    // matching header wins.
                    if ( (String.Compare(hwid, 0, "0090.00", 0, 4, StringComparison.CurrentCulture) == 0) ||
                        (String.Compare(hwid, 0, "0097.00", 0, 4, StringComparison.CurrentCulture) == 0) )
                    {
                        connectedHeader = header.HeaderString;
                        // done searching.
                        break;
                    }
                }
            }
            catch (Exception x)
            {
                PhysicsTrace.TraceException("RFIO8EepromAccess:ReadEEHeader", x);
            }
            return connectedHeader;
        }

        /// <summary>
        /// Get checksum from eeprom
        /// </summary>
        /// <param name="fileN">Cal data file number</param>
        /// <returns>md5 string</returns>
        protected string GetEECheckSum(int fileN)
        {
            byte[] checkSizeArr = new byte[8];
            ReadRawEEprom(fileN, new ArraySegment<byte>(checkSizeArr), CHECKSUM_SIZE_ADDRESS);
            Int64 md5Size = BitConverter.ToInt64(checkSizeArr, 0);
            // The same 1-to-128-byte range check as ReadCalFile, so a blank or corrupt size throws
            // before allocating.
            if( md5Size <= 0 || md5Size > 128 )
            {
                throw( new Exception("RFIO8EepromAccess::GetEECheckSum cal data file is invalid"));
            }
            byte[] md5Arr = new byte[md5Size];
            ReadRawEEprom(fileN, new ArraySegment<byte>(md5Arr), CHECKSUM_DATA_ADDRESS);
            // Hyphen-separated hex, the same form ReadCalFile stores as the checksum.
            return BitConverter.ToString(md5Arr);
        }

        /// <summary>
        /// Pack data dictionary and generate checksum
        /// </summary>
        /// <param name="dataIn">input values rounded dictionary double values to int.</param>
        /// <param name="dataOut">memory buffer needed for storing</param>
        /// <param name="md5Out">MD5 checksum for data.</param>
        protected void PackAndChecksum(int[] dataIn, out byte[] dataOut, out byte[] md5Out, int offset)
        {
            // don't overwrite the end of buffer!
            int memAlloc = (int)((dataIn.Length * 4 & 0xFFFFFFF8) + 8);
            memAlloc += offset;
            dataOut = new byte[memAlloc];
            // zero the array so nothing left over
            for (int i = 0; i < memAlloc; ++i)
            {
                dataOut[i] = 0;
            }
            
            // build a memstream out of the byte array.
            MemoryStream ms = new MemoryStream(dataOut);
            //write to mem stream
            BinaryWriter writer = new BinaryWriter(ms);
            // Data starts after the header space; WriteCalFile passes 256 and fills the size and
            // checksum fields into that space afterwards.
            writer.Seek(offset, SeekOrigin.Begin);
            // step through and package the entire dictionary to pseudo-float
            for (int i = 0; i < dataIn.Length; ++i)
            {
                writer.Write(dataIn[i]);
            }
            // The hash runs from the offset to the end, so it covers the values plus the zero
            // padding but not the header.
            ms.Position = offset;

            //calculate the md5 check sum from the entire buffer post cursor.
            MD5 md5 = new MD5CryptoServiceProvider();
            md5Out = md5.ComputeHash(ms);
            ms.Close();
            writer.Close();
        }

        /// <summary>
        /// Add pertinent info to the USB Container
        /// </summary>
        /// <param name="connectedHeader">String from connected eepom</param>
        /// <param name="fpgaVersion">Version of FPGA firmware</param>
        protected void AddUSBInfo(string connectedHeader, uint fpgaVersion)
        {
            int NUMBER_OF_PORTS = 8;

            //add usb device info
            Hashtable table = new Hashtable();
            //alocate id guid;
            m_DeviceGUID = Guid.NewGuid();
            // add required params.
            table.Add("ID", m_DeviceGUID);
            table.Add("Type", USBDeviceType.PSA_Series_Instrument);
            table.Add("HeaderInfo", connectedHeader);
            table.Add("NumberOfPorts", NUMBER_OF_PORTS);
            // validate ports format is <variant>,<serial_number>
            char[] delimiters = new char[] { ',' };
            string[] portParts = connectedHeader.Split(delimiters);
            //Model
            table.Add("Model", m_connectedModel);
            // Serial
            table.Add("Serial", m_connectedSerialNumber);
            table.Add("CalDataLoadedOk", m_requiredDataLoadedOk);
            table.Add("FpgaVersionOk", m_FpgaVersionOk);
            table.Add("FpgaVersion", fpgaVersion);
            // new alignment service - need to track 
            bool needAlignment = m_calData.AlignmentNeeded();
            table.Add("AlignmentNeededAtHotPlug", needAlignment);
            PathModelOptions options = PathModelOptions.Instance;
            // Loss limits are published per option, with PB1 checked before PB2.
            if (options.IsOption("PB1"))
            {
                table.Add("MaxExternalLossDelta", 8.0);
                table.Add("MaxExternalLoss", 20.0 );
                table.Add("MinExternalLoss", 0.0);
            }
            else if (options.IsOption("PB2"))
            {
                table.Add("MaxExternalLossDelta", 20.0);
                table.Add("MaxExternalLoss", 100.0);
                table.Add("MinExternalLoss", 0.0);
            }
            else
            {
                table.Add("MaxExternalLossDelta", 20.0);
                table.Add("MaxExternalLoss", 20.0);
                table.Add("MinExternalLoss", 0.0);
            }
            UsbDevicesContainer.Instance.AddUsbDevicesInfo(m_DeviceGUID.ToString(), table);
        }

        /// <summary>
        /// Remove our info from USB Container
        /// </summary>
        protected void RemoveUSBInfo()
        {
            UsbDevicesContainer.Instance.RemoveUsbDevicesInfo(m_DeviceGUID.ToString());
        }

        /// <summary>
        /// Read one eeprom into local memory.
        /// </summary>
        /// <param name="i"></param>
        protected void ParallelReader(int i)
        {
            int fileN = m_dbLoadItems[i];
            // Files 5209 to 5219 are optional; a failed read of one of them tries defaults and
            // does not clear DataLoadedOk.
            bool req = (fileN < 5209 || fileN > 5219);
            SmartUpdateFromFlash(fileN, req);
            // m_done and the LEDs are shared by the two parallel readers, so they are updated
            // under the same lock used for EEPROM access.
            System.Threading.Monitor.Enter(m_SyncObject);
            {
                try
                {
                    // light led as files are written
                    int runningProgress = ((m_done * 16) / m_dbLoadItems.Length) + 1;
                    // Shifting the 16-bit mask and inverting it lights the top runningProgress
                    // LEDs; 5 gives 0xF800.
                    int ledMask = (0xffff) >> runningProgress;
                    ledMask = ledMask ^ 0xffff;
                    m_Leds.SetAllLeds(ledMask);
                    m_done++;
                }
                finally
                {
                    System.Threading.Monitor.Exit(m_SyncObject);
                }
            }
        }

        /// <summary>
        /// Write to the FPGA memory and verify.
        /// </summary>
        /// <param name="ar">array of bytes</param>
        /// <param name="offset">offset in the FPGA memory</param>
        /// <returns></returns>
        protected bool FpgaWriteVerifyBytes(ArraySegment<byte> ar, int offset)
        {

            //cnvt to array 
            int totalBytes = ar.Count;
            byte[] binFileBytes = new byte[totalBytes];
            //Copy in to a smaller array just containing what is needed.
            Array.Copy(ar.Array, ar.Offset, binFileBytes, 0, totalBytes);
            m_Rfio8EeFPGAConfig.Set(totalBytes, binFileBytes, offset);
            int verifyBytes = totalBytes;
            byte[] verifyArr = new byte[verifyBytes];
            m_Rfio8EeFPGAConfig.Get(verifyBytes, verifyArr, offset);
            //compare values.
            for (int i = 0; i < ar.Count; ++i)
            {
                if (binFileBytes[i] != verifyArr[i])
                {
                    //error read not equal.
                    m_log.Write(string.Format("UpdateFpga verification error found at byte {0}", i), TraceEventType.Critical);
                    return false;
                }
            }
            return true;
        }

    } // End class RFIO8EepromAccess.

} // End namespace HADS
