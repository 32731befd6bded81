/*
 * Drives an external USB preamplifier through hardware latches. It reads the preamp's calibration
 * data from EEPROM, turns it into frequency- and temperature-dependent corrections, and watches
 * for overload on a background thread. Bind must run first: it binds every latch field, looks up
 * the thermometer and creates the overload monitor with PreampOverload subscribed. Init then reads
 * the 64-byte EEPROM header, fetches the XML calibration file the header describes, parses it into
 * parallel correction arrays, writes the overload threshold, publishes the tables into four cal
 * files and starts the monitor. Public lookups interpolate the parsed arrays and refresh the
 * cached temperature on a timer, and Dismiss unhooks the handler and asks the monitor loop to end.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections;
using System.Xml.Linq;
using SysTrace = System.Diagnostics.Trace;
using Agilent.SAPhysics;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.CommonBaseband.HWControl;
using System.Collections.Generic;

using System.IO;
namespace HADS
{

    // The UsbPreamp class is the driver for the external, USB A-15 preamp.
    public class ExternalUsbPreamp : LogicalMeasHW  
    {
		
          
        // private variables

        private string m_SerialNumber;
        private string m_Model;

        /// <summary>
        /// Four-character revision tag from the start of the EEPROM header. It selects the header
        /// layout, the text decoding of the cal file, and whether flatness comes from the S21Mag or
        /// the Flatness column.
        /// </summary>
        private string m_EERev;
        /// <summary>
        /// Calibration XML text read from EEPROM up to its first zero byte; ParsePreampCalFileData
        /// parses it.
        /// </summary>
        private string m_XmlCalFile;
        private Guid m_ExtUsbPreampGUID;

        /// <summary>
        /// Rate-limit the temperature read and the overload poll; each timer is re-armed with its
        /// interval after a read.
        /// </summary>
        DelayTimer m_PreampTempDelayTimer;
        DelayTimer m_PreampOverloadDelayTimer;

        /// <summary>
        /// Number of rows parsed from FrequencyTable and the length of each array below; while it
        /// is zero, CorrectionAtFreq returns 0 without touching the arrays.
        /// </summary>
        private int m_TotalCorPoints;

        /// <summary>
        /// Parallel arrays filled row by row from the same Row elements, so index i of each array
        /// belongs to the same calibration point.
        /// </summary>
        private double[] m_Freqs;
        private double[] m_FlatnessCor;
        private double[] m_NFCor;
        private double[] m_Match;

        /// <summary>
        /// Last accepted thermometer reading, kept unchanged when the error latch reports a
        /// failure; temperature corrections use its difference from m_CalibrationTemperature.
        /// </summary>
        private double m_LatestPreampTemperature;
        private double m_CalibrationTemperature;

        /// <summary>
        /// Cubic gain-temperature coefficients in frequency. Cal files with only Tc and Tcf fill
        /// Tc0 and Tc1 from those and leave Tc2 and Tc3 at zero.
        /// </summary>
        private double m_PreampTc0;
        private double m_PreampTc1;
        private double m_PreampTc2;
        private double m_PreampTc3;

        /// <summary>
        /// Quadratic noise-figure temperature coefficients; all three are zeroed when any one of
        /// them is missing.
        /// </summary>
        private double m_PreampNfN0;
        private double m_PreampNfN1;
        private double m_PreampNfN2;

        private double m_OverloadLimit;
        /// <summary>
        /// Last value written to the threshold latch. It starts at 1.0 so that the first write of
        /// any other value reaches the hardware; writing the same value again is skipped.
        /// </summary>
        private double m_OverloadThresholdShadow = 1.0;
        /// <summary>
        /// Threshold as read back from the latch after the last write, not the value that was
        /// requested.
        /// </summary>
        private double m_OverLoadThreshold;

        /// <summary>
        /// Calibration time folded into one number, 0 when CalTime is missing or cannot be
        /// converted; it is stored at key 0 of each published table.
        /// </summary>
        private double m_CalTime;
        /// <summary>
        /// Bytes to read from the cal data EEPROM: the cal file length rounded up to whole 64-byte
        /// entries.
        /// </summary>
        private uint m_TotalBytes;
        /// <summary>
        /// Cal file start in 64-byte entries, set only for revision A.01; other revisions keep 1.
        /// </summary>
        private uint m_CalFileOffset = 1;
        /// <summary>
        /// Cal file length in bytes from the header; it bounds the search for the terminating zero
        /// byte.
        /// </summary>
        private uint m_CalFileLength;

        protected ExternalUsbPreampOLMonitor m_PreampOverloadMonitor;
        protected ExternalUsbPreampOLMonitor.OverloadEventHandler m_OverloadEvent;
        protected BasicCalFile m_ExtUsbFrequenciesFile;
        protected BasicCalFile m_ExtUsbGainFile;
        protected BasicCalFile m_ExtUsbMatchFile;
        protected BasicCalFile m_ExtUsbNoiseFigureFile;

        /// <summary>
        /// Transfer points keyed by input level in dBm at 5 dB steps from -20 to 20, with values in
        /// mV; levels between grid points are interpolated in TC672TransferFunction.
        /// </summary>
        private Dictionary<int, double> m_TC672TransferMap;

        /// <summary>
        /// Seconds passed to the delay timers after each hardware read.
        /// </summary>
        private double m_TempUpdateIntervalSec;
        private double m_OverLoadUpdateIntervalSec;

        /// <summary>
        /// EEPROM entry size in bytes. The header is read as one entry, and cal sizes are rounded
        /// up to multiples of it.
        /// </summary>
        const ulong m_EntrySize = 64;
        const ulong m_EEHeaderSize = 64;




        // ---------------------------------

        // Public methods:
        // ---------------------------------

        public ExternalUsbPreamp( )
        {
            m_TotalBytes = 0;
            m_SerialNumber = "";
            m_Model = "";

            m_PreampTempDelayTimer = new DelayTimer();
            m_PreampOverloadDelayTimer = new DelayTimer();

            m_TC672TransferMap = new Dictionary<int, double>();
            m_TC672TransferMap[-20] = 0.13;
            m_TC672TransferMap[-15] = 0.45;
            m_TC672TransferMap[-10] = 2.00;
            m_TC672TransferMap[-5] = 6.50;
            m_TC672TransferMap[0] = 20.00;
            m_TC672TransferMap[5] = 45.00;
            m_TC672TransferMap[10] = 120.00;
            m_TC672TransferMap[15] = 230.00;
            m_TC672TransferMap[20] = 425.00; 

        
        }

        /// <summary>
        /// Stops the monitor thread when this object is finalized; Stop waits up to one second
        /// before forcing the thread out.
        /// </summary>
        ~ExternalUsbPreamp()
        {
            if (m_PreampOverloadMonitor != null)
            {
                m_PreampOverloadMonitor.Stop();
            }      
        }

        public string SerialNumber
        {
            get
            {
                return m_SerialNumber;
            }
        }
        
        public string Model
        {
            get
            {
                return m_Model;
            }
        }

        public double TempUpdateIntervalSec
        {
            get
            {
                return m_TempUpdateIntervalSec;
            }
            set
            {
                if(m_TempUpdateIntervalSec != value)
                    m_TempUpdateIntervalSec = value;
            }
        }

        public double OverLoadUpdateIntervalSec
        {
            get
            {
                return m_OverLoadUpdateIntervalSec;
            }
            set
            {
                if(m_OverLoadUpdateIntervalSec != value)
                    m_OverLoadUpdateIntervalSec = value;
            }
        }

        public double OverLoadThreshold
        {
            get
            {
                return m_OverLoadThreshold;
            }
            set
            {
                // Compares against the read-back value; SetPaOverloadThresholdVoltage then also
                // skips the write when the value equals the last one written.
                if(m_OverLoadThreshold != value)
                    SetPaOverloadThresholdVoltage(value);
            }
        }

        public double OverloadLimit
        {
            get
            {
                return m_OverloadLimit;
            }
        }

        public double DetectorVoltage
        {
            get
            {
                // The latch holds a 64-bit pattern, which is stored in UInt64Field and read out as
                // DoubleField to give the voltage.
                DoubleToUInt64 detV = default(DoubleToUInt64);
                detV.UInt64Field = m_DetVoltageLatch.Value;
                return detV.DoubleField;
            }
        }

        public double GainTempCompOffset
        {
            get
            {
                return m_PreampTc0;
            }
        }

        public double GainTempCompFirst
        {
            get
            {
                return m_PreampTc1;
            }
        }

        public double GainTempCompSecond
        {
            get
            {
                return m_PreampTc2;
            }
        }

        public double GainTempCompThird
        {
            get
            {
                return m_PreampTc3;
            }
        }

        public double NFTempCompN0
        {
            get
            {
                return m_PreampNfN0;
            }
        }

        public double NFTempCompN1
        {
            get
            {
                return m_PreampNfN1;
            }
        }

        public double NFTempCompN2
        {
            get
            {
                return m_PreampNfN2;
            }
        }

        public double Temperature
        {
            get
            {
                return m_LatestPreampTemperature;
            }
        }

        /// <summary>
        /// Tears down in order: unregister the USB device, drop the overload handler, then end the
        /// monitor loop. The loop sees the null latch or the abort flag at its next check, so a
        /// Ctrl call already waiting finishes first; the thread is not joined here.
        /// </summary>
        public override void Dismiss()
        {
            // Se indica se ha desconectado el preamplificador USB
            StatusChanged(false);

            // Se desuscribe al evento de sobrecarga del preamplificador
            if(m_OverloadEvent != null)
            {
                m_PreampOverloadMonitor.OverloadEvent -= m_OverloadEvent;
                m_OverloadEvent = null;
            }           
            
            // Either of these two settings makes Run leave at its next check.
            m_PreampOverloadMonitor.OLEventLatch = null;
            m_PreampOverloadMonitor.AbortRequest = true;

            // Se limpia la sobrecarga del preamplificador
            m_StatusReporter.ClearExternalUsbPreampOverload();
        }

        /// <summary>
        /// Must run before Init, because Init uses the bound latches, the status reporter and the
        /// monitor created here.
        /// </summary>
        public override void Bind(HardwareManager hwMgr) 
        {
            m_ErrLatch.Bind(hwMgr);
            m_BusyLedLatch.Bind(hwMgr);
            m_ErrLedLatch.Bind(hwMgr);
            m_DetVoltageLatch.Bind(hwMgr);
            m_FwRevLatch.Bind(hwMgr);
            m_MaxEntryLatch.Bind(hwMgr);
            m_OverloadLatch.Bind(hwMgr);
            m_OverloadEventLatch.Bind(hwMgr);
            m_OverloadThresholdVoltageLatch.Bind(hwMgr);

            m_StatusReporter = StatusReporter.Instance;
            // The as cast yields null if the named hardware is not a RemoteThermometer.
            m_UsbPreampThermometer =hwMgr.GetHardware("UsbPreampThermometer") as RemoteThermometer;

            m_CalDataEepromLatch.Bind(hwMgr);
            m_CardInfoEepromLatch.Bind(hwMgr);

            m_PreampOverloadMonitor = new ExternalUsbPreampOLMonitor();
            // The delegate is kept in m_OverloadEvent so that Dismiss can unsubscribe the same
            // instance.
            m_PreampOverloadMonitor.OverloadEvent += m_OverloadEvent = new ExternalUsbPreampOLMonitor.OverloadEventHandler(PreampOverload);
            // The monitor gets the event latch for its blocking wait and the overload latch for a
            // direct read after other errors.
            m_PreampOverloadMonitor.OLEventLatch = m_OverloadEventLatch;
            m_PreampOverloadMonitor.OverloadLatch = m_OverloadLatch;
        }

        /// <summary>
        /// Method that initializes the basic objects of HADS
        /// </summary>
        public override void Init()
        {
            // Se obtiene el archivo estado del HW y cobertura de frecuencias.
            m_ExtUsbFrequenciesFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampFrequencies");
            // The four cal files receive the parsed tables in PreampDataUpdate, which runs only
            // after a recognized header.
            m_ExtUsbGainFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampGain");
            m_ExtUsbMatchFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampMatch");
            m_ExtUsbNoiseFigureFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("ExternalUsbPreampNoiseFigure");
            

            // The busy LED stays on through the EEPROM read and parse and goes off below, on
            // either branch.
            m_BusyLedLatch.Set(1);

            m_OverloadLimit = 7.0;

            // An unrecognized header revision skips the cal data entirely. The arrays stay null
            // and m_TotalCorPoints stays 0, so the correction lookups return 0.
            if (GetPreampEEHeader() == true)
            {
                // Order matters: the header sizes drive the EEPROM read, the text read feeds the
                // parse, and the parse sets the calibration temperature and tables used by the
                // calls after it.
                GetPreampXmlCalFile();
                ParsePreampCalFileData();
                // Takes a first temperature reading if the delay timer allows it.
                PreampTempUpdate();
                // To trigger an update, look above and note it is called if 
                // m_OverLoadThreshold != value
                if (m_OverLoadThreshold < 0)
                    SetPaOverloadThresholdVoltage(m_OverLoadThreshold);
                else
                    SetPaOverloadThresholdVoltage(-0.1234);
                // Reads the overload latch once so that the LED and the reported status match the
                // hardware before the monitor starts.
                PreampOverloadUpdate();
                PreampDataUpdate();
            }
            else
            {
                // Unrecognized header revision: lights the error LED before the busy LED is turned
                // off.
                m_ErrLedLatch.Set(1);
                ulong errCode = 0;
                m_ErrLatch.Get(ref errCode);
            }

            m_BusyLedLatch.Set(0);

            // A thread can be started only once, so Init runs once per Bind, which creates a fresh
            // monitor.
            m_PreampOverloadMonitor.Start();

            // Se indica que el estado del preamplificador está conectado.
            StatusChanged(true);
        }

        /// <summary>
        /// Returns the interpolated flatness with its sign flipped, while GetNFCorAtFreq returns
        /// the stored NF value as is.
        /// </summary>
        public double GetFlatnessCorAtFreq(double argRF)
        {
            return -CorrectionAtFreq(argRF, m_FlatnessCor);
        }

        public double GetNFCorAtFreq(double argRF)
        {
            return CorrectionAtFreq(argRF, m_NFCor);
        }


        /*  FlatnessTemperatureCorrection = (PreampTemperature - CalibrationTemperature) *
                (PreampTc0 + PreampTc1 * Frequency + PreampTc2 * Frequency^2 + PreampTc3 * Frequency^3) */
        public double GetFlatnessTempCorrection(double argRF)
        {
            // May refresh the temperature first, subject to the delay timer. Example: 30 against a
            // calibration at 25 gives t = 5; with Tc0 = 0.01, Tc1 = 1e-11, the other terms zero
            // and argRF = 1e9, the result is 0.05 + 0.05 = 0.1.
            PreampTempUpdate();

            double t = m_LatestPreampTemperature - m_CalibrationTemperature;
            double termOne = t * m_PreampTc0;
            double termTwo = t * m_PreampTc1 * argRF;
            double termThree = t * m_PreampTc2 * argRF * argRF;
            double termFour = t * m_PreampTc3 * argRF * argRF * argRF;

            return termOne + termTwo + termThree + termFour;
        }

        /*NFTemperatureCorrection = (PreampTemperature - CalibrationTemperature) *
                               (PreampNfN0 + PreampNfN1 * Frequency + PreampNfN2 * Frequency^2)*/
        public double GetNFTempCorrection(double argRF)
        {
            // Uses the same temperature difference as the flatness term, times a quadratic in
            // frequency; when the NF coefficients were zeroed during parsing, the result is 0.
            PreampTempUpdate();
            double t = m_LatestPreampTemperature - m_CalibrationTemperature;

            return (m_PreampNfN0 + m_PreampNfN1 * argRF + m_PreampNfN2 * argRF * argRF) * t;
        }

        public void SetOverloadDetector(double levelAtAnalyzerInput)
        {

            double TC672_Vin;                          // maximum voltage out of preamp into TC672 detector, dBm
            TC672_Vin = levelAtAnalyzerInput + 9.0;    // maximum detectable preamp output level with TC672
            // The int cast truncates toward zero, so 3.7 looks up 3 and -3.7 looks up -3.
            double TC672_Vout = TC672TransferFunction( (int) TC672_Vin ) / 1000.0;   // divide by 1000 to convert from mV to V
            // Example: levelAtAnalyzerInput = -6 gives 3 dBm, which interpolates to about 32.5 mV,
            // so the threshold is set to about -0.0325 V. Levels that fall outside -20 to 20 after
            // adding 9 get 0 from the transfer function, giving a threshold of 0.
            SetPaOverloadThresholdVoltage( -TC672_Vout );
       }

        // HW measurements
        
        // ---------------------------------

        // Protected internal  methods:
        // ---------------------------------

        /// <summary>
        /// Lógica de conversión la cual estaba solamente calculada en arreglo de 5 en 5, 
        /// se agrega la lógica para interpolar así se tendrá resolución de unidad en unidad.
        /// Para no cambiar el comportamiento anterior, se deja solo interpolación
        /// para valores que no son múltiplos de 5.
        /// Initial version: 2024-10-03
        /// </summary>
        protected virtual double TC672TransferFunction(int dBmIn)
        {
            // Finds the 5 dB grid points around the input. Example: 7 gives 5 and 10. For -7 the
            // division gives -5, and the negative branch turns that into the pair -10 and -5.
            int lowerMultiple = (dBmIn/5) * 5; // per IEEE, division for positive integers is by truncation
            int upperMultiple = lowerMultiple + 5;
            if (dBmIn < 0) { // correct for truncation int division to negative infinity 
                upperMultiple = lowerMultiple;
                lowerMultiple = upperMultiple - 5;
            }

            // Grid points such as -5 or 10 return straight from the table before the bracket is
            // used.
            if (m_TC672TransferMap.ContainsKey(dBmIn)) {
                return m_TC672TransferMap[dBmIn]; // If the value is multiple which is in the map.
            }
            if (m_TC672TransferMap.ContainsKey(lowerMultiple) && m_TC672TransferMap.ContainsKey(upperMultiple)) {
                // interpolation in X and logarithm(Y), using the two nearest grid points or values of 5 in 5 grid.
                double Xfrac = (dBmIn - lowerMultiple)/5.0;
                // Interpolates log10 of the output linearly. Example: 7 dBm lies 0.4 of the way
                // from 5 (45) to 10 (120); the log values 1.653 and 2.079 give 1.824, so the
                // result is about 66.6 mV.
                double lowerY = Math.Log10(m_TC672TransferMap[lowerMultiple]);
                double upperY = Math.Log10(m_TC672TransferMap[upperMultiple]);
                double newY = lowerY + Xfrac * (upperY - lowerY);
                return Math.Pow(10.0, newY);
            } else {
                // Inputs beyond the table return 0. For example, 22 would need key 25 and -22
                // would need key -25.
                return 0.0; // error condition, dBm out of bounds
            }
        }

        /// <summary>
        /// Registers the preamp with the shared USB device container under a new GUID, storing ID,
        /// type, model and serial; RemoveUSBInfo deletes the entry by the same GUID string.
        /// </summary>
        private void AddUSBInfo()
        {
            Hashtable newUsbHashTable = new Hashtable();

            // Agreggation of USB
            m_ExtUsbPreampGUID = Guid.NewGuid();

            newUsbHashTable.Add("ID", m_ExtUsbPreampGUID);
            
            newUsbHashTable.Add("Type", USBDeviceType.ExternalUsbPreamp);
          
            newUsbHashTable.Add("Model",m_Model);
            
            newUsbHashTable.Add("Serial",m_SerialNumber);

            UsbDevicesContainer.Instance.AddUsbDevicesInfo(m_ExtUsbPreampGUID.ToString(), newUsbHashTable);
        }

        private void RemoveUSBInfo()
        {

            UsbDevicesContainer.Instance.RemoveUsbDevicesInfo(m_ExtUsbPreampGUID.ToString());
        }

        /// <summary>
        /// true adds the device entry and sets the connected flag; false removes both. Init passes
        /// true after parsing, so the entry carries the parsed model and serial, or empty strings
        /// if the header was not recognized.
        /// </summary>
        private void StatusChanged(bool arg)
        {

            if(arg==true)
            {
                //Agregar USB preamp USB al contenedor
                AddUSBInfo();
                
                m_StatusReporter.SetUSBDeviceConnected();
            }
            else
            {
                RemoveUSBInfo();
                m_StatusReporter.ClearUSBDeviceConnected();
            }
        }

        // ---------------------------------
        // Protected and private methods:
        // ---------------------------------

        private bool GetPreampEEHeader()
        {
            // Reads one 64-byte entry from the card-info EEPROM and decodes its layout from the
            // first four characters, with every size field in hexadecimal ASCII; it returns false
            // when the revision tag is not one of the three known ones.
            bool entryValid = true;
            byte[] eepromHeader = new byte[m_EntrySize];
            ASCIIEncoding asciiEnc = new ASCIIEncoding();
            new UTF8Encoding();
            try {
                m_CardInfoEepromLatch.Get((int)m_EntrySize, eepromHeader, 0);
                m_EERev = asciiEnc.GetString(eepromHeader, 0, 4);
                string totalBytesString;
                string calOffsetString;
                string snStr;
                string calLengthString;

                // 1. REV = A, FILE VERSION = P.1
                if (string.Compare(m_EERev, "A.P1") == 0)
                {
                    snStr = asciiEnc.GetString(eepromHeader, 5, 8);
                    totalBytesString = asciiEnc.GetString(eepromHeader, 14, 8);
                    // P1 stores the size as a count of 64-byte entries, e.g. hex 00000010 = 16
                    // entries = 1024 bytes, and the cal file length is taken to be all of it.
                    m_TotalBytes = Convert.ToUInt32(totalBytesString, 16) * (uint)m_EntrySize;
                    m_CalFileLength = m_TotalBytes;
                }
                // 2. REV = A, FILE VERSION = P.2
                else if (string.Compare(m_EERev, "A.P2") == 0)
                {
                    snStr = asciiEnc.GetString(eepromHeader, 5, 8);
                    calLengthString = asciiEnc.GetString(eepromHeader, 14, 8);
                    m_CalFileLength = Convert.ToUInt32(calLengthString, 16);
                    // P2 stores the length in bytes, and the read size rounds it up to whole
                    // entries. For example, 0x3E8 = 1000 bytes gives ceil(15.625) = 16 entries =
                    // 1024 bytes.
                    m_TotalBytes = (uint)(Math.Ceiling((m_CalFileLength / (double)m_EntrySize)) * m_EntrySize);
                }
                // 3. REV = A, REVISION 1
                else if (string.Compare(m_EERev, "A.01") == 0)
                {
                    calOffsetString = asciiEnc.GetString(eepromHeader, 4, 8);
                    calLengthString = asciiEnc.GetString(eepromHeader, 12, 8);
                    // A.01 places the offset right after the revision tag, at byte 4, and converts
                    // it from bytes to entries; its length is in bytes, as for P2.
                    m_CalFileOffset = Convert.ToUInt32(calOffsetString, 16) / (uint)m_EntrySize;
                    m_CalFileLength = Convert.ToUInt32(calLengthString, 16);
                    m_TotalBytes = (uint)(Math.Ceiling((m_CalFileLength / (double)m_EntrySize)) * m_EntrySize);
                }
                else
                {
                    // Any other tag counts as no valid preamp data.
                    m_TotalBytes = 0;
                    entryValid = false;
                }
            }
            catch (Exception e)
            {
                Agilent.Physics.Logging.PhysicsTrace.TraceException("ExternalUsbPreamp:GetPreampEEHeader", e);
            }
            return entryValid;
        }

        /// <summary>
        /// Método que obtiene el archivo de calibración del preamplificador USB A15
        /// </summary>
        private bool GetPreampXmlCalFile()
        {
            // +1 for one byte margin
            byte[] eepromData = new byte[m_TotalBytes + 1];
            ASCIIEncoding asciiEnc = new ASCIIEncoding();
            UTF8Encoding utfEnc = new UTF8Encoding();
            try
            {
                // Reads the whole rounded-up size; the extra byte at the end of the buffer stays
                // zero.
                m_CalDataEepromLatch.Get((int)m_TotalBytes, eepromData, 0);
                // Apply the NULL termination
                int calFileLength;
                // Scans for the first zero byte but not past index m_CalFileLength. For P1, where
                // that index equals m_TotalBytes, it lands on the zero margin byte, so the loop
                // stops inside the buffer.
                for (calFileLength = 0; calFileLength <= m_CalFileLength; calFileLength++)
                {
                    if (eepromData[calFileLength] == 0)
                        break;
                }

                byte[] calFileBytes = new byte[calFileLength];
                Array.Copy(eepromData, calFileBytes, calFileLength);

				// A.01 content is decoded as UTF-8 and older revisions as ASCII. A UTF-8 byte
				// order mark survives decoding as U+FEFF and is stripped before parsing.
				if (string.Compare(m_EERev, "A.01") == 0)
                {
                    
                    m_XmlCalFile = utfEnc.GetString(calFileBytes);
                }
                else
                {
                    m_XmlCalFile = asciiEnc.GetString(calFileBytes);
                }
            }
            catch(Exception e)
            {
                Agilent.Physics.Logging.PhysicsTrace.TraceException("ExternalUsbPreamp:GetPreampXmlCalFile", e);
            }
            
            return true;
        }

        private bool ParsePreampCalFileData()
        {

            // Any exception gives false, including a missing Model, SN or CalTemp element, a
            // missing coefficient or table section, or a row lacking one of its value elements;
            // fields set before the failure keep their new values.
            bool entryValid = true;
            try
            {
                using (var tr = new StringReader(m_XmlCalFile.TrimStart(new char[] { '\xfeff' })))
                {
                    XElement xelement = XDocument.Load(tr).Root;

                    m_Model = (string)(from el in xelement.Elements("Model") select el).First();
                    m_SerialNumber = (string)(from el in xelement.Elements("SN") select el).First();
                    try
                    {
                        // CalTime is optional. Its year, month and day, a dot, then hour and
                        // minute are joined as text and parsed as a number; any failure leaves 0.
                        System.DateTime CalDateTime = (from el in xelement.Elements("CalTime") select (System.DateTime)el).First();
                        string m_CalDateTimeStr = CalDateTime.Year.ToString() + CalDateTime.Month.ToString() + CalDateTime.Day.ToString() + "." + CalDateTime.Hour.ToString() + CalDateTime.Minute.ToString();
                        m_CalTime = Convert.ToDouble(m_CalDateTimeStr);
                    }
                    catch
                    {
                        m_CalTime = 0;
                    }

                    // Required: a missing CalTemp ends the parse with false.
                    m_CalibrationTemperature = (from el in xelement.Elements("CalTemp") select (double)el).First();

                    try
                    {
                        // First() throws InvalidOperationException when one of Tc0 to Tc3 is
                        // absent, which switches to the two-term Tc and Tcf format.
                        m_PreampTc0 = (from el in xelement.Element("GainTemperatureCoefficients").Descendants("Tc0") select (double)el).First();
                        m_PreampTc1 = (from el in xelement.Element("GainTemperatureCoefficients").Descendants("Tc1") select (double)el).First();
                        m_PreampTc2 = (from el in xelement.Element("GainTemperatureCoefficients").Descendants("Tc2") select (double)el).First();
                        m_PreampTc3 = (from el in xelement.Element("GainTemperatureCoefficients").Descendants("Tc3") select (double)el).First();
                    }
                    catch (InvalidOperationException)
                    {
                        m_PreampTc0 = (from el in xelement.Element("GainTemperatureCoefficients").Descendants("Tc") select (double)el).First();
                        m_PreampTc1 = (from el in xelement.Element("GainTemperatureCoefficients").Descendants("Tcf") select (double)el).First();
                        m_PreampTc2 = 0.0;
                        m_PreampTc3 = 0.0;
                    }


                    //Check for valid NF Temp coefficients.  If not, just zero out.
                    bool badNfTcVals = false;

                    // Each coefficient is checked in turn, and the first missing one stops the
                    // checks. All three are then zeroed, so a partial set is never used.
                    var nfTemps = from el in xelement.Element("NoiseFigureTemperatureCoefficients").Descendants("N0") select (double)el;
                    if (nfTemps.Count() < 1)
                    {
                        badNfTcVals = true;
                    }
                    else
                    {
                        m_PreampNfN0 = nfTemps.First();
                        nfTemps = from el in xelement.Element("NoiseFigureTemperatureCoefficients").Descendants("N1") select (double)el;
                        if (nfTemps.Count() < 1)
                        {
                            badNfTcVals = true;
                        }
                        else
                        {
                            m_PreampNfN1 = nfTemps.First();
                            nfTemps = from el in xelement.Element("NoiseFigureTemperatureCoefficients").Descendants("N2") select (double)el;
                            if (nfTemps.Count() < 1)
                            {
                                badNfTcVals = true;
                            }
                            else
                            {
                                m_PreampNfN2 = nfTemps.First();
                            }
                        }
                    }

                    if (badNfTcVals == true)
                    {
                        PhysicsTrace.Trace(TraceEventType.Critical, "USB Preamp: Noise figure temperature coefficients not in expected N0, N1, N2 format.  NF Temp comp disabled");
                        m_PreampNfN0 = m_PreampNfN1 = m_PreampNfN2 = 0;
                    }

                    // Each Row supplies one point to every array, so the arrays have equal length.
                    var freqTable = xelement.Element("FrequencyTable").Descendants("Row");

                    m_Freqs = (from el in freqTable select (double)el.Element("Freq")).ToArray<double>();
                    // A.01 tables name the gain column S21Mag; other revisions call it Flatness.
                    if (string.Compare(m_EERev, "A.01") == 0)
                    {
                        m_FlatnessCor = (from el in freqTable select (double)el.Element("S21Mag")).ToArray<double>();
                    }
                    else
                    {
                        m_FlatnessCor = (from el in freqTable select (double)el.Element("Flatness")).ToArray<double>();
                    }
                    m_Match = (from el in freqTable select (double)el.Element("S11Mag")).ToArray<double>();
                    m_NFCor = (from el in freqTable select (double)el.Element("NF")).ToArray<double>();
                    m_TotalCorPoints = m_Freqs.Length;
                }
            }
            catch (Exception e)
            {
                Agilent.Physics.Logging.PhysicsTrace.TraceException("ExternalUsbPreamp:ParsePreampCalFileData", e);
                entryValid = false;
            }

            return entryValid;
        }

        private void PreampDataUpdate()
        {
            // Each published table holds CalTime at key 0, the point count at key 1 and the values
            // from key 2 onward. For example, three points land at keys 2, 3 and 4 in all four
            // dictionaries.
            Dictionary<int, double> calHeader = new Dictionary<int, double>
            {
                { 0, m_CalTime },
                { 1, m_TotalCorPoints },
            };

            Dictionary<int, double> freqDict = new Dictionary<int, double>(calHeader);
            Dictionary<int, double> flatnessDict = new Dictionary<int, double>(calHeader);
            Dictionary<int, double> matchDict = new Dictionary<int, double>(calHeader);
            Dictionary<int, double> nfDict = new Dictionary<int, double>(calHeader);

            int index = 0;
            // start at 2 because index 0 is CalTime, index 1 is numPoints
            for (int i = 2; index < m_TotalCorPoints; index++, i++)
            {                
                freqDict[i] = m_Freqs[index];
                flatnessDict[i] = m_FlatnessCor[index];
                matchDict[i] = m_Match[index];
                nfDict[i] = m_NFCor[index];
            }

            m_ExtUsbFrequenciesFile.CopyFrom(freqDict);
            m_ExtUsbGainFile.CopyFrom(flatnessDict);
            m_ExtUsbMatchFile.CopyFrom(matchDict);
            m_ExtUsbNoiseFigureFile.CopyFrom(nfDict);
        }

        private double CorrectionAtFreq(double argTargetRF, double[] corArray)
        {
            // Clamps to the end values outside the table, returns an exact match as is, and
            // otherwise interpolates linearly between the bracketing rows.
            double answer = 0;
            // m_Freqs must be in ascending order. With no loaded points the correction is 0.
            if (m_TotalCorPoints == 0)
                return answer;
            double lowestFreq = m_Freqs[0];
            double highestFreq = m_Freqs[m_TotalCorPoints - 1];

            if (argTargetRF <= lowestFreq)
            {
                answer = corArray[0];
            }
            else if (argTargetRF >= highestFreq)
            {
                answer = corArray[m_TotalCorPoints - 1];
            }
            else if (argTargetRF > lowestFreq && argTargetRF < highestFreq)
            {
                // fidx - 1 is never below 0: the target lies above m_Freqs[0], so index 0 passes
                // neither test. Example: freqs 1e9 and 2e9 with values 1 and 3, at target 1.5e9,
                // give 3 + (1 - 3)(-0.5e9)/(-1e9) = 2.
                for (int fidx = 0; fidx < m_TotalCorPoints; fidx++)
                {
                    // cover for the lucky chance of a perfect match
                    if (m_Freqs[fidx] == argTargetRF)
                    {
                        answer = corArray[fidx];
                        break;
                    }
                    else if (m_Freqs[fidx] > argTargetRF)
                    {
                        // calculate y = y1 + (x-x1)/(x2-x1) SLOPE
                        //            x     argTargetRF
                        //            x1    m_Freqs[fidx]
                        //            x2    m_Freqs[fidx-1]
                        //            y1    corArray[fidx - 1]
                        //            y2    corArray[fidx]
                        answer = corArray[fidx] + ((corArray[fidx - 1] - corArray[fidx]) * (argTargetRF - m_Freqs[fidx])) / (m_Freqs[fidx - 1] - m_Freqs[fidx]);
                        break;
                    }
                }
            }

            return answer;
        }

        private void PreampTempUpdate()
        {
            // Reads the thermometer only when the timer has run out, then re-arms it; between
            // reads, callers get the cached value.
            if (m_PreampTempDelayTimer.DelayDone())
            {
                double lastTemp = m_LatestPreampTemperature;
                m_LatestPreampTemperature = m_UsbPreampThermometer.TemperatureReading;
                ulong Latesterr = 0;
                m_ErrLatch.Get(ref Latesterr);
                // A nonzero error latch after the read discards the reading and keeps the previous
                // temperature.
                if (Latesterr != 0)
                {
                    m_LatestPreampTemperature = lastTemp;
                }
                m_PreampTempDelayTimer.SetDelay(m_TempUpdateIntervalSec);
            }
        }

       
        private void SetPaOverloadThresholdVoltage(double value)
        {
            // Skips the latch when the value equals the last write; the shadow is updated before
            // the write.
            if(m_OverloadThresholdShadow != value)
            {
                m_OverloadThresholdShadow = value;
                DoubleToUInt64 Overload = default(DoubleToUInt64);

                // The double's bit pattern is written as a 64-bit value and then read back, and
                // m_OverLoadThreshold takes the read-back value.
                Overload.DoubleField = value;
                m_OverloadThresholdVoltageLatch.Set(Overload.UInt64Field);
                m_OverloadThresholdVoltageLatch.Get(ref Overload.UInt64Field);
                m_OverLoadThreshold = Overload.DoubleField;
            }
        }

        private void PreampOverloadUpdate()
        {
            // One poll of the overload state, rate-limited like the temperature read; a nonzero
            // error latch is treated as no overload.
            if (m_PreampOverloadDelayTimer.DelayDone())
            {
                int Overloadvalue = 0;
                m_OverloadLatch.Get(ref Overloadvalue);
                ulong Latesterr = 0;
                m_ErrLatch.Get(ref Latesterr);

                if (Overloadvalue == 1 && Latesterr == 0)
                {
                    m_ErrLedLatch.Set(1);
                    m_StatusReporter.SetExternalUsbPreampOverload();
                }
                else
                {
                    //No hay sobrecarga.
                    //se apaga el led
                    //se limpia el estado de la sobrecarga del preamplificador
                    m_StatusReporter.ClearExternalUsbPreampOverload();
                    m_ErrLedLatch.Set(0);
                }
                m_PreampOverloadDelayTimer.SetDelay(m_OverLoadUpdateIntervalSec);
            }
        }

        /// <summary>
        /// Handles the monitor's event on the monitor thread. arg 1 means overload, and any other
        /// value clears it, in the same way as PreampOverloadUpdate.
        /// </summary>
        private void PreampOverload(Object sender, int arg)
        {
            if (arg == 1)
            {
                m_ErrLedLatch.Set(1);
                m_StatusReporter.SetExternalUsbPreampOverload();
            }
            else
            {
                //No hay sobrecarga.
                //se apaga el led
                //se limpia el estado de la sobrecarga del preamplificador
                m_StatusReporter.ClearExternalUsbPreampOverload();
                m_ErrLedLatch.Set(0);
            }
        }
        private void interpolTest()
        {
            double[] freq = new double[m_TotalCorPoints];
            double[] flatness = new double[m_TotalCorPoints];
            double[] match = new double[m_TotalCorPoints];
            // lookup of a sweep of freqs
            double offset = 5e6;
            for (int ii = 0; ii < m_TotalCorPoints; ++ii)
            {
                freq[ii] = m_Freqs[ii] + offset;
                flatness[ii] = this.GetFlatnessCorAtFreq(freq[ii]);
                match[ii] = this.GetNFCorAtFreq(freq[ii]);
            }
        }


		
        /// <summary>
        /// Latch that reads the success status of last operation on EEPROM stored on PA FXT board.
        /// @Hardware-Latch: UsbPreamp::EepromCardInfo.ErrorLatch
        /// </summary>
        public Latch m_ErrLatch;

        /// <summary>
        /// Latch that receives and controls the status of the hardware USB Preamp busy led
        /// @Hardware-Latch: UsbPreamp::Logic.BusyLed_Latch
        /// </summary>
        public Latch m_BusyLedLatch;

        /// <summary>
        /// Latch that receives and controls the status of the hardware USB Preamp error led
        /// @Hardware-Latch: UsbPreamp::Logic.ErrLed_Latch
        /// </summary>
        public Latch m_ErrLedLatch;

        /// <summary>
        /// Latch that reads the USB Preamp voltage detector measurement
        /// @Hardware-Latch: UsbPreamp::A2DConverter.VoltageDetector_Latch
        /// </summary>
        public Latch m_DetVoltageLatch;

        /// <summary>
        /// Latch that reads the USB Preamp firmware revision
        /// @Hardware-Latch: UsbPreamp::Misc.FirmwareRev_Latch
        /// </summary>
        public Latch m_FwRevLatch;

        /// <summary>
        /// Latch that reads the usb recommended maximum power level to be applied
        /// @Hardware-Latch: UsbPreamp::Configuration.MaximumEntry
        /// </summary>
        public Latch m_MaxEntryLatch;

        /// <summary>
        /// Latch that reads the status for the OverLoad
        /// @Hardware-Latch: UsbPreamp::A2DConverter.Overload_Latch
        /// </summary>
        public Latch m_OverloadLatch;

        /// <summary>
        /// Latch that reports the USB Preamp overload events
        /// @Hardware-Latch: UsbPreamp::EventRegister.Overload_Event_Latch
        /// </summary>
        public Latch m_OverloadEventLatch;

        /// <summary>
        /// Latch that reads the USB Preamp overload threshold voltage
        /// @Hardware-Latch: UsbPreamp::SettingRegister.OverloadThreshold_Latch
        /// </summary>
        public Latch m_OverloadThresholdVoltageLatch;

        /// <summary>
        /// Object that handles the USB Preamp temperature sensor
        /// </summary>
        public RemoteThermometer m_UsbPreampThermometer;

        /// <summary>
        /// Encapsulated interface for preamp EEPROM CalData
        /// </summary>
        public EepromLatch m_CalDataEepromLatch;

        /// <summary>
        /// Encapsulated interface for USB preamp EEPROM Cardlnfo.
        /// </summary>
        public EepromLatch m_CardInfoEepromLatch;

    }

    /// <summary>
    /// Runs a background loop that blocks on the overload event latch and raises OverloadEvent with
    /// each state it returns. The owner sets both latches before Start. AbortRequest, a null event
    /// latch, a hardware manager exception or a nonzero return ends the loop, and Stop joins the
    /// thread.
    /// </summary>
    public class ExternalUsbPreampOLMonitor
    {

        public delegate void OverloadEventHandler(Object sender, int e);
        public event OverloadEventHandler OverloadEvent;

        private Latch m_OverloadEventLatch;
        private Latch m_OverloadLatch;
        private IntPtr AbortHandle;
        private AutoResetEvent cancel = new AutoResetEvent(false);
        private Thread m_OLMonitorThread;
        private bool m_AbortRequest;
        /// <summary>
        /// Pause after each fired event, in milliseconds.
        /// </summary>
        const int NORMSLEEP = 50;
        int m_loopInterval = NORMSLEEP;
        bool using_abort = true;

        public ExternalUsbPreampOLMonitor()
        {
            // Keeps cancel's raw handle in AbortHandle when a reference on its SafeWaitHandle is
            // taken, otherwise -1; the finalizer releases that reference.
            cancel.SafeWaitHandle.DangerousAddRef(ref using_abort);
            if(using_abort)
                AbortHandle = cancel.SafeWaitHandle.DangerousGetHandle();
            else
                AbortHandle = (IntPtr)(-1);
            
            // The thread is created here but started in Start; as a background thread it does not
            // keep the process alive.
            m_OLMonitorThread = new Thread(new ThreadStart(this.Run));
            m_OLMonitorThread.CurrentCulture = PhysicsCulture.DefaultCulture;
            m_OLMonitorThread.IsBackground = true;
            m_OLMonitorThread.Name = "PA Overload detect thread ";
        }

        ~ExternalUsbPreampOLMonitor()
        {
            cancel.SafeWaitHandle.DangerousRelease();
        }

        void fireOverloadEvent(int state)
        {
            if (OverloadEvent != null)
                OverloadEvent(this, state);
        }

        public bool IsUsingAbortHandle
        {
            get
            {
                return using_abort;
            }
        }

        public bool AbortRequest
        {
            get
            {
               return m_AbortRequest;
            }
            set
            {
                m_AbortRequest = value;
            }
        }

        public Latch OLEventLatch
        {
            get
            {
                return m_OverloadEventLatch;
            }
            set
            {
                m_OverloadEventLatch = value;
            }
        }


        public Latch OverloadLatch
        {
            set
            {
                m_OverloadLatch = value;
            }
        }

        public void Start()
        {
            m_loopInterval = NORMSLEEP;
            // Spins until the thread is alive, so it is running when Start returns; a second Start
            // throws, because a thread can be started only once.
            m_OLMonitorThread.Start();  
            while (m_OLMonitorThread.IsAlive == false) ;  //Make sure it starts running         

        }

        public void Stop()
        {
            try
            {
                // A thread that was never started is left alone.
                if (m_OLMonitorThread != null)
                {
                    // Stop waits one second for the loop to exit on its own. After that it signals
                    // the cancel event, releases a wait in the event latch call (which does not see
                    // the cancel event) and waits with no time limit.
                    if ((m_OLMonitorThread.ThreadState & System.Threading.ThreadState.Unstarted) == 0 && !m_OLMonitorThread.Join(1000))
                    {
                        cancel.Set();
                        if (m_OverloadEventLatch != null)
                            m_OverloadEventLatch.Ctrl(SrqnCmdCodes.Off_Queue_Active);
                        m_OLMonitorThread.Join();
                    }
                }
                else
                {
                    // The catch below also catches this exception and rethrows it wrapped, so
                    // callers see it as the inner exception.
                    throw new Exception("ExternalUsbPreampOLMonitor.Stop() - thread is null");
                }
            }
            catch (Exception e)
            {
                throw new Exception("ExternalUsbPreampOLMonitor.Stop() - Unhandled exception: ", e);
            }
        }

        void Run()
        {
            // eventOverload is passed by reference, so the latch fills in the state that is then
            // fired.
            int eventOverload = 0;
            int ctrlRetval = 0;
            while (!(m_AbortRequest))
            {
                if (m_OverloadEventLatch == null )
                    break;
                try
                {
                    // ctrlRetval returns
                    //    -1 if the overload latch is unbound
                    //    0 if there is a transition event in the overload latch after 
                    //    1 if there is no transition event in the overload latch after until boundless number of milisencond.
                    ctrlRetval = m_OverloadEventLatch.Ctrl(0, ref eventOverload);
                }
                catch (HwMgr.HardwareManagerException) { break; }
                catch (Exception)
                {
                    //An error or binding or whatever has occurred with the event latch.
                    //Let's try to check the actual value of the overload latch and 
                    //see what we get from there
                    if (m_OverloadLatch != null && m_OverloadLatch.Bound)
                    {
                        // A successful direct read counts as a return of 0, and its value is
                        // fired; a failed read counts as 1 and ends the loop. If the overload
                        // latch is unbound, ctrlRetval keeps its previous value.
                        ctrlRetval = (m_OverloadLatch.Get(ref eventOverload)) ? 0 : 1;
                    }
                }
                if (ctrlRetval != 0)
                {
                    // A return value of NZERO indicates something unexpected happened.
                    break;
                }

                // Checked again after the wait, so no event is fired once an abort was requested
                // while Ctrl was blocked.
                if (m_AbortRequest)
                {
                    // A pending abort indicates we are trying to die here!
                    break;
                }
                fireOverloadEvent(eventOverload);
                // m_loopInterval is NORMSLEEP, so fired events are at least 50 ms apart.
                Thread.Sleep(m_loopInterval);
            }
        }
    }

}
