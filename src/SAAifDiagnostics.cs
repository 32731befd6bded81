/*
 * Reads eight AIF diagnostic ADC test points, switches the RF and IF detectors, and moves two
 * calibration files between the align-data database and EEPROM. Each voltage property picks a port
 * latch through ReadDiagADC and multiplies the raw count by a shared count-to-volt factor and a
 * per-port factor. Bind resolves the latches and detector switches, and Init then forces both
 * detectors off with Sync raised so the switches are really written. WriteCalFile and ReadCalFile
 * dispatch on the file number. The BCT gain path packs five values into an 18-byte record through
 * the nested BctGainData and guards it with a byte-swapped checksum.
 */
using System;
using System.Linq;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Logging;
using Agilent.SAPhysics;

namespace HADS
{
    /// <summary>
    /// Analog hardware class for the SA AIF Diagnostics 
    /// </summary>
    public class SAAifDiagnostics : LogicalMeasHW
    {
        /// <summary>
        /// BCT gain byte length
        /// </summary>
        private const int BCTGAINBYTELEN = 0x12;

        /// <summary>
        /// BCT gain curve index 1
        /// </summary>
        private const int BCTGAINCURVEINDEX1 = 0X0A;

        /// <summary>
        /// BCT gain curve index 2
        /// </summary>
        private const int BCTGAINCURVEINDEX2 = 0X0C;

        /// <summary>
        /// BCT gain curve index 3
        /// </summary>
        private const int BCTGAINCURVEINDEX3 = 0X0E;

        /// <summary>
        /// BCT DAC gain offset
        /// </summary>
        private const int BCTGAINOFFSETINDEX = 0x10;

        #region Private Structures

        /// <summary>
        /// In-memory image of the BCT gain EEPROM record. Date/time sits at bytes 2–9, KG1 at
        /// 10–11, KG2 at 12–13, KG3 at 14–15 and the DAC value at 16–17, which fills BCTGAINBYTELEN
        /// (18 bytes). Bytes 0 and 1 are never touched by this class.
        /// </summary>
        private class BctGainData : EepromCalData
        {
            /// <summary>
            /// These fields hold values that are already in network byte order: the write path
            /// swaps before storing and the read path swaps after fetching.
            /// </summary>
            private ulong m_DateTime;
            private ushort m_CurveKg1;
            private short m_CurveKg2;
            private short m_CurveKg3;
            private ushort m_DacVal;
            /// <summary>
            /// Passes the latch and the record length to the base class; the BCT paths always pass
            /// BCTGAINBYTELEN.
            /// </summary>
            public BctGainData(EepromLatch eepromLatch, int byteCount)
                : base(eepromLatch, byteCount) { }

            public ulong DateTime { get { return m_DateTime; } set { m_DateTime = value; } }
            public ushort CurveKg1 { get { return m_CurveKg1; } set { m_CurveKg1 = value; } }
            public short CurveKg2 { get { return m_CurveKg2; } set { m_CurveKg2 = value; } }
            public short CurveKg3 { get { return m_CurveKg3; } set { m_CurveKg3 = value; } }
            public ushort DacVal { get { return m_DacVal; } set { m_DacVal = value; } }

            /// <summary>
            /// Copies between m_EepromData and the fields with BitConverter in host order. Because
            /// the fields already hold swapped values, the bytes that reach EEPROM end up in
            /// network order.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // The date/time is a 64-bit value starting at offset 2, so it covers bytes 2
                    // through 9, right up to BCTGAINCURVEINDEX1.
                    m_DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    m_CurveKg1 = BitConverter.ToUInt16(m_EepromData, BCTGAINCURVEINDEX1);
                    m_CurveKg2 = BitConverter.ToInt16(m_EepromData, BCTGAINCURVEINDEX2);
                    m_CurveKg3 = BitConverter.ToInt16(m_EepromData, BCTGAINCURVEINDEX3);
                    m_DacVal = BitConverter.ToUInt16(m_EepromData, BCTGAINOFFSETINDEX);
                }
                else
                {
                    // From Fields to Array
                    Buffer.BlockCopy(BitConverter.GetBytes(m_DateTime), 0, m_EepromData, 2, 8);
                    // Each two-byte field is copied to its fixed offset; the byte count of 2
                    // matches the size of the value BitConverter.GetBytes returns for a short or
                    // ushort.
                    Buffer.BlockCopy(BitConverter.GetBytes(m_CurveKg1), 0, m_EepromData, BCTGAINCURVEINDEX1, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(m_CurveKg2), 0, m_EepromData, BCTGAINCURVEINDEX2, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(m_CurveKg3), 0, m_EepromData, BCTGAINCURVEINDEX3, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(m_DacVal), 0, m_EepromData, BCTGAINOFFSETINDEX, 2);
                }
            }
        }

        #endregion

        #region Private fields
        /// <summary>
        /// VGA/RF Detector cal table
        /// </summary>
        private const int BCT_GAIN_CURVE_KG1_INDEX = 1;

        /// <summary>
        /// VGA/RF Detector cal table
        /// </summary>
        private const int BCT_GAIN_CURVE_KG2_INDEX = 2;

        /// <summary>
        /// VGA/RF Detector cal table
        /// </summary>
        private const int BCT_GAIN_CURVE_KG3_INDEX = 3;

        /// <summary>
        /// VGA/RF Detector cal table
        /// </summary>
        private const int BCT_GAIN_OFFSET_DAC_INDEX = 4;

        /// <summary>
        /// Fault Detective data file
        /// </summary>
        private const int FAULT_DETECTIVE_FILE_NUM = 410;
        /// <summary>
        /// VGA/RF Detector cal table
        /// </summary>
        private const int BCT_GAIN_ADJUST_FILE_NUM = 407;

        /// <summary>
        /// The diag ADC count to volt scaling
        /// </summary>
        private readonly double m_diagADCCountToVoltScaling;
        /// <summary>
        /// ADC Diagnostic test points
        /// </summary>
        public Latch DiagAdcPort1ReadRFDetectorLatch;
        /// <summary>
        /// These latches, together with the port 1 latch above, map in order to ReadDiagADC
        /// selections 0 through 7, with port n read at selection n−1.
        /// </summary>
        public Latch DiagAdcPort2ReadIFDetectorLatch;
        public Latch DiagAdcPort3ReadLODetectorLatch;
        public Latch DiagAdcPort4ReadRftDetectorLatch;
        public Latch DiagAdcPort5ReadVrefLatch;
        public Latch DiagAdcPort6ReadVrftLatch;
        public Latch DiagAdcPort7ReadVminusLatch;
        public Latch DiagAdcPort8ReadTemperatureLatch;

        /// <summary>
        /// AIF Fault Detective Data
        /// </summary>
        public EepromLatch AIFFaultDetLatch;

        /// <summary>
        /// AIF BCT Gain Curve Data
        /// </summary>
        public EepromLatch AIFBCTGainCurveDataLatch;

        /// <summary>
        /// RF Detector switch hardware
        /// </summary>
        private BasicSwitch m_RFDetectorSwitch;

        /// <summary>
        /// IF Detector switch hardware
        /// </summary>
        private BasicSwitch m_IFDetectorSwitch;

        /// <summary>
        /// True if the RF detector is enabled
        /// </summary>
        private bool m_RFDetectorEnabled;

        /// <summary>
        /// True if the IF detector is enabled
        /// </summary>
        private bool m_IFDetectorEnabled;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SAAifDiagnostics"/> class.
        /// </summary>
        public SAAifDiagnostics()
        {
            // Common factor applied to every raw count before the per-port factor. For example, a
            // count of 1000 gives 0.6103515625 V.
            m_diagADCCountToVoltScaling = 0.0006103515625;
        }

        #region Public Accessors

        [AnalogDebugTestpoint("AifRFDetectorVolts")]
        public virtual double AifRFDetectorVolts
        {
            get
            {
                // Selection 0 uses unit scaling, so the result is the count times the common
                // factor alone.
                return ReadDiagADC(0, 1.0);
            }
        }

        /// <summary>
        /// Gets the aif IF detector volts.
        /// </summary>
        [AnalogDebugTestpoint("AifIFDetectorVolts")]
        public virtual double AifIFDetectorVolts
        {
            get
            {
                return ReadDiagADC(1, 1.0);
            }
        }

        /// <summary>
        /// Gets the aif LO detector volts.
        /// </summary>
        [AnalogDebugTestpoint("AifLODetectorVolts")]
        public virtual double AifLODetectorVolts
        {
            get
            {
                return ReadDiagADC(2, 1.0);
            }
        }

        /// <summary>
        /// Gets the aif RF trigger detector volts.
        /// </summary>
        [AnalogDebugTestpoint("AifRFTriggerDetectorVolts")]
        public virtual double AifRFTriggerDetectorVolts
        {
            get
            {
                return ReadDiagADC(3, 1.0);
            }
        }

        /// <summary>
        /// Gets the aif10V reference regulator volts.
        /// </summary>
        [AnalogDebugTestpoint("Aif10VReferenceRegulatorVolts")]
        public virtual double Aif10VReferenceRegulatorVolts
        {
            get
            {
                // A count of 3641 gives 3641 × 0.0006103515625 × 4.5 ≈ 10.000 V.
                return ReadDiagADC(4, 4.5);
            }
        }

        /// <summary>
        /// Gets the aif10V rf trigger regulator volts.
        /// </summary>
        [AnalogDebugTestpoint("Aif10VRFTriggerRegulatorVolts")]
        public virtual double Aif10VRFTriggerRegulatorVolts
        {
            get
            {
                return ReadDiagADC(5, 4.5);
            }
        }

        /// <summary>
        /// Gets the minus5V regulator volts.
        /// </summary>
        [AnalogDebugTestpoint("AifMinus5VRegulatorVolts")]
        public virtual double AifMinus5VRegulatorVolts
        {
            get
            {
                // After scaling, 10 is subtracted so the reading can go negative. A count of 1975
                // gives about 5.0013 − 10 ≈ −4.999 V.
                return ReadDiagADC(6, 4.14889845530514) - 10.0;
            }
        }

        /// <summary>
        /// Gets the aiftemperature in Celidus
        /// </summary>
        [AnalogDebugTestpoint("AifTemperatureCelsius")]
        public virtual double AifTemperatureCelsius
        {
            get
            {
                // A count of 409 gives 409 × 0.0006103515625 × 100.0244 ≈ 24.97 °C.
                return ReadDiagADC(7, 100.02442002442002);  // 4.095V=409.5C so, (FS=4096/409.5)=10.00244
            }
        }

        /// <summary>
        /// Enables or disables the RF detector measurement.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [RF detector enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool RFDetectorEnabled
        {
            get
            {
                return m_RFDetectorEnabled;
            }
            set
            {
                // The switch is written only when the requested state differs from the cache, or
                // when m_sync is set. The m_sync case lets Init push the default even though the
                // cached field already starts out false.
                if (value != m_RFDetectorEnabled || m_sync)
                {
                    // If no RF detector switch was bound, only the cached flag changes and nothing
                    // is written to hardware.
                    if (m_RFDetectorSwitch != null)
                    {
                        if (value)
                        {
                            m_RFDetectorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        }
                        else
                        {
                            m_RFDetectorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        }
                    }
                    m_RFDetectorEnabled = value;
                }
            }
        }

        /// <summary>
        /// Enables or disables the IF detector measurement.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [IF detector enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IFDetectorEnabled
        {
            get
            {
                return m_IFDetectorEnabled;
            }
            set
            {
                // Follows the same change-or-sync rule as RFDetectorEnabled; if the IF switch is
                // null, only m_IFDetectorEnabled is updated.
                if (value != m_IFDetectorEnabled || m_sync)
                {
                    if (m_IFDetectorSwitch != null)
                    {
                        if (value)
                        {
                            m_IFDetectorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        }
                        else
                        {
                            m_IFDetectorSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        }
                    }
                    m_IFDetectorEnabled = value;
                }

            }
        }

        #endregion

        #region Logical Hardware Implementation
        /// <summary>
        /// Binds the LogicalHardware to non logical physical hardware.
        /// 
        /// </summary>
        /// <param name="hardwareManager">The hardware manager.</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            //// The ADC
            DiagAdcPort1ReadRFDetectorLatch.Bind(hardwareManager);
            // Every latch field is dereferenced here, so each one must be assigned before Bind
            // runs.
            DiagAdcPort2ReadIFDetectorLatch.Bind(hardwareManager);
            DiagAdcPort3ReadLODetectorLatch.Bind(hardwareManager);
            DiagAdcPort4ReadRftDetectorLatch.Bind(hardwareManager);
            DiagAdcPort5ReadVrefLatch.Bind(hardwareManager);
            DiagAdcPort6ReadVrftLatch.Bind(hardwareManager);
            DiagAdcPort7ReadVminusLatch.Bind(hardwareManager);
            DiagAdcPort8ReadTemperatureLatch.Bind(hardwareManager);
            AIFFaultDetLatch.Bind(hardwareManager);
            AIFBCTGainCurveDataLatch.Bind(hardwareManager);
            // GetHardware with as yields null for a missing or differently typed entry; the
            // detector setters tolerate a null switch.
            m_RFDetectorSwitch = hardwareManager.GetHardware("RFDetectorSwitch") as BasicSwitch;
            m_IFDetectorSwitch = hardwareManager.GetHardware("IFDetectorSwitch") as BasicSwitch;
        }

        /// <summary>
        /// Initializes the hardware.
        /// 
        /// </summary>
        public override void Init()
        {
            // Sync is raised so that both false defaults below reach the switches. Without it, the
            // change test would skip them, because the cached flags already start out false.
            Sync = true;

            // Default diagnostics connections
            RFDetectorEnabled = false;
            IFDetectorEnabled = false;
            Sync = false;
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Reads the diag ADC.
        /// 
        /// </summary>
        /// <param name="diagMuxSelection">The diag mux selection.</param>
        /// <param name="scalingValue">The scaling value.</param>
        /// <returns></returns>
        private double ReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            uint latchValue = 0;

            // A selection outside 0–7 matches no case and leaves latchValue at 0, so the method
            // returns 0.0. The return value of Get is not checked.
            switch (diagMuxSelection)
            {
                case 0:
                    DiagAdcPort1ReadRFDetectorLatch.Get(ref latchValue);
                    break;
                case 1:
                    DiagAdcPort2ReadIFDetectorLatch.Get(ref latchValue);
                    break;
                case 2:
                    DiagAdcPort3ReadLODetectorLatch.Get(ref latchValue);
                    break;
                case 3:
                    DiagAdcPort4ReadRftDetectorLatch.Get(ref latchValue);
                    break;
                case 4:
                    DiagAdcPort5ReadVrefLatch.Get(ref latchValue);
                    break;
                case 5:
                    DiagAdcPort6ReadVrftLatch.Get(ref latchValue);
                    break;
                case 6:
                    DiagAdcPort7ReadVminusLatch.Get(ref latchValue);
                    break;
                case 7:
                    DiagAdcPort8ReadTemperatureLatch.Get(ref latchValue);
                    break;
            }
            // For example, selection 4 with a count of 2000 gives 2000 × 0.0006103515625 × 4.5 ≈
            // 5.493 V.
            return latchValue * m_diagADCCountToVoltScaling * scalingValue;
        }

        #endregion

        /// <summary>
        /// Writes the cal file.
        /// 
        /// </summary>
        /// <param name="calFileNumber">The cal file number.</param>
        /// <param name="calFile">The cal file.</param>
        public override void WriteCalFile(int calFileNumber, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile)
        {
            // File 407 goes to the BCT gain packer and file 410 to the fault-detective writer on
            // AIFFaultDetLatch. Any other number is only traced at Critical level and does not
            // throw.
            switch (calFileNumber)
            {
                case BCT_GAIN_ADJUST_FILE_NUM:
                    WriteBCTGainCurveData(calFile);
                    break;
                case FAULT_DETECTIVE_FILE_NUM:
                    WriteFaultDetectiveData(calFile, this.AIFFaultDetLatch);
                    break;
                default:
                    {
                        string message = string.Format("{0} - CalFile number {1} not supported", "SAAifDiagnostics.WriteCalFile()", calFileNumber);
                        Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, message);
                        break;
                    }
            }
        }

        /// <summary>
        /// Reads the cal file.
        /// 
        /// </summary>
        /// <param name="calFileNumber">The cal file number.</param>
        /// <param name="calFile">The cal file.</param>
        public override void ReadCalFile(int calFileNumber, Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile)
        {
            // Mirrors WriteCalFile: 407 and 410 are the only numbers handled, and any other number
            // is traced without raising an error.
            switch (calFileNumber)
            {
                case BCT_GAIN_ADJUST_FILE_NUM:
                    ReadBCTGainCurveData(calFile);
                    break;
                case FAULT_DETECTIVE_FILE_NUM:
                    ReadFaultDetectiveData(calFile, this.AIFFaultDetLatch);
                    break;
                default:
                    {
                        string message = string.Format("{0} - CalFile number {1} not supported", "SAAifDiagnostics.ReadCalFile()", calFileNumber);
                        Agilent.Physics.Logging.PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, message);
                        break;
                    }
            }
        }

        /// <summary>
        /// Turns the five database values into scaled 16-bit integers and a 64-bit date, each
        /// byte-swapped to network order. It then stores them in a fresh BctGainData, sets the
        /// swapped checksum and writes the record to EEPROM.
        /// </summary>
        private void WriteBCTGainCurveData(Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file)
        {
            // Exactly five indices are required; a null list or any other count throws before
            // anything is written. Duplicate indices still pass this check.
            if ((null == file.Indices) || (5 != file.Indices.Count))
            {
                throw new Exception(string.Format("SAAifDiagnostics.WriteBCTGainCurveData() - {0}; Database table count error",
                    file.FileName));
            }

            // A new record starts with every field at 0. If a duplicate index leaves some position
            // unvisited, that field is written as 0.
            BctGainData eepromData = new BctGainData(this.AIFBCTGainCurveDataLatch, BCTGAINBYTELEN);
            foreach (int index in file.Indices)
            {
                double doubleValue = file.GetValue(index);
                switch (index)
                {
                    // BctGainCurveFile: Date/Time - For some reason this is ulong normal, but requires host to network ordering
                    case BCT_GAIN_CURVE_KG1_INDEX - BCT_GAIN_CURVE_KG1_INDEX:
                        // Index 0 (the KG1 constant minus itself) is the date/time. Its double
                        // value goes through DoubleToInt64 and Int64ToUInt64, with a 64-bit byte
                        // swap in between.
                        DoubleToInt64 doubleToInt64 = new DoubleToInt64();
                        Int64ToUInt64 int64ToUint64 = new Int64ToUInt64();
                        doubleToInt64.DoubleField = doubleValue;
                        int64ToUint64.Int64Field = System.Net.IPAddress.HostToNetworkOrder(doubleToInt64.Int64Field);
                        eepromData.DateTime = int64ToUint64.UInt64Field;
                        break;
                    // -BctGainCurveFile: DB-RF Detector Voltage
                    case BCT_GAIN_CURVE_KG1_INDEX:
                        Int16ToUInt16 int16ToUint16 = new Int16ToUInt16();
                        // KG1 is stored in hundredths, rounded by adding 0.5 before truncation.
                        // 1.236 becomes 124.1 and then 124, but −1.236 becomes −123.1 and then
                        // −123, so negative values lean toward zero.
                        int16ToUint16.Int16Field = System.Net.IPAddress.HostToNetworkOrder((short)((doubleValue * 100.0) + 0.5));
                        eepromData.CurveKg1 = int16ToUint16.UInt16Field;
                        break;
                    // -BctGainCurveFile: Gain Conversion        
                    case BCT_GAIN_CURVE_KG2_INDEX:
                        // KG2 is stored in thousandths, and the rounding bias follows the sign so
                        // both directions round half away from zero. 0.0125 becomes 13 and −0.0125
                        // becomes −13.
                        if (0 > doubleValue)
                        {
                            eepromData.CurveKg2 = System.Net.IPAddress.HostToNetworkOrder((short)((doubleValue * 1000.0) - 0.5));
                        }
                        else
                        {
                            eepromData.CurveKg2 = System.Net.IPAddress.HostToNetworkOrder((short)((doubleValue * 1000.0) + 0.5));
                        }

                        break;
                    // -BctGainCurveFile: Foreshortening
                    case BCT_GAIN_CURVE_KG3_INDEX:
                        // KG3 is stored in ten-thousandths with the same sign-aware rounding.
                        // 0.12345 becomes 1234.5 + 0.5 and then 1235.
                        if (0 > doubleValue)
                        {
                            eepromData.CurveKg3 = System.Net.IPAddress.HostToNetworkOrder((short)((doubleValue * 10000.0) - 0.5));
                        }
                        else
                        {
                            eepromData.CurveKg3 = System.Net.IPAddress.HostToNetworkOrder((short)((doubleValue * 10000.0) + 0.5));
                        }
                        break;
                    case BCT_GAIN_OFFSET_DAC_INDEX:
                        Int16ToUInt16 int16ToUint16Gain = new Int16ToUInt16();
                        // The DAC value is truncated with no rounding or scaling, so 100.9 is
                        // stored as 100.
                        int16ToUint16Gain.Int16Field = System.Net.IPAddress.HostToNetworkOrder((short)doubleValue);
                        eepromData.DacVal = int16ToUint16Gain.UInt16Field;
                        break;

                    // Any index outside 0–4 aborts the write; indices 0 through 4 are the only
                    // accepted ones.
                    default:
                        throw new Exception(string.Format("SAAifDiagnostics.WriteBCTGainCurveData() - {0}; Database table overflow",
                            file.FileName));
                }
            }

            // The checksum is computed over the assembled record and stored byte-swapped;
            // ReadBCTGainCurveData swaps it back before comparing.
            eepromData.CheckSum = System.Net.IPAddress.HostToNetworkOrder(eepromData.ComputeCheckSum());
            eepromData.Write();
        }

        /// <summary>
        /// Reads the BCT gain curve data.
        /// 
        /// </summary>
        /// <param name="file">The file.</param>
        private void ReadBCTGainCurveData(Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file)
        {
            // Uses the same five-index precondition as the write path; it is checked before the
            // EEPROM is read.
            if ((null == file.Indices) || (5 != file.Indices.Count))
            {
                throw new Exception(string.Format("SAAifDiagnostics.ReadBCTGainCurveData() - {0}; Database table count error",
                    file.FileName));
            }

            BctGainData eepromData = new BctGainData(this.AIFBCTGainCurveDataLatch, BCTGAINBYTELEN);

            // Read fills the record from the EEPROM latch, and the checksum is verified before any
            // database value is touched.
            eepromData.Read();

            // Check for invalid data
            short fileCheckSum = System.Net.IPAddress.NetworkToHostOrder(eepromData.CheckSum);
            short calculatedChecksum = eepromData.ComputeCheckSum();
            // On a mismatch the method throws, naming the latch, and the file keeps all of its
            // previous values.
            if (fileCheckSum != calculatedChecksum)
            {
                throw new Exception(string.Format("SAAifDiagnostics.ReadBCTGainCurveData() - {0}; Checksum failure",
                    this.AIFBCTGainCurveDataLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    // BctGainCurveFile: Date/Time - For some reason this is DateTime normal, but requires host to network ordering
                    case BCT_GAIN_CURVE_KG1_INDEX - BCT_GAIN_CURVE_KG1_INDEX:
                        DoubleToInt64 doubleToInt64 = new DoubleToInt64();
                        Int64ToUInt64 int64ToUint64 = new Int64ToUInt64();
                        // Reverses the write path: the raw 64-bit value is swapped back to host
                        // order and reinterpreted through the helper types to restore the stored
                        // double.
                        int64ToUint64.UInt64Field = eepromData.DateTime;
                        doubleToInt64.Int64Field = System.Net.IPAddress.NetworkToHostOrder(int64ToUint64.Int64Field);
                        file.SetValue(index, doubleToInt64.DoubleField, false);
                        break;

                    // -BctGainCurveFile: DB-RF Detector Voltage
                    case BCT_GAIN_CURVE_KG1_INDEX:
                        Int16ToUInt16 int16ToUint16 = new Int16ToUInt16();
                        int16ToUint16.UInt16Field = eepromData.CurveKg1;
                        // Undoes the ×100 scale, so a stored 124 reads back as 1.24. The rounding
                        // from the write path is not recovered.
                        double doubleValue1 = System.Net.IPAddress.NetworkToHostOrder(int16ToUint16.Int16Field) / 100.0;
                        file.SetValue(index, doubleValue1, false);
                        break;

                    // -BctGainCurveFile: Gain Conversion
                    case BCT_GAIN_CURVE_KG2_INDEX:
                        // Divides by 1000, so a stored −13 reads back as −0.013.
                        double doubleValue2 = System.Net.IPAddress.NetworkToHostOrder(eepromData.CurveKg2) / 1000.0;
                        file.SetValue(index, doubleValue2, false);
                        break;

                    // -BctGainCurveFile: Foreshortening
                    case BCT_GAIN_CURVE_KG3_INDEX:
                        // Divides by 10000, so a stored 1235 reads back as 0.1235.
                        double doubleValue3 = System.Net.IPAddress.NetworkToHostOrder(eepromData.CurveKg3) / 10000.0;
                        file.SetValue(index, doubleValue3, false);
                        break;
                    // -BctGainCurveFile: Gain Offset DAC
                    case BCT_GAIN_OFFSET_DAC_INDEX:
                        Int16ToUInt16 int16ToUint16Gain = new Int16ToUInt16();
                        int16ToUint16Gain.UInt16Field = eepromData.DacVal;
                        // The DAC value is only byte-swapped and widened to double, with no
                        // scaling, matching the truncated write.
                        double doubleValue4 = System.Net.IPAddress.NetworkToHostOrder(int16ToUint16Gain.Int16Field);
                        file.SetValue(index, doubleValue4, false);
                        break;
                    // As on the write path, only indices 0–4 are accepted. Values set earlier in
                    // this loop stay in the file when this throws.
                    default:
                        throw new Exception(string.Format("SAAifDiagnostics.ReadBCTGainCurveData() - {0}; Database table overflow",
                            file.FileName));
                }
            }
        }

    }
}
