/*
 * Drives the calibration signals on hardware where the 50 MHz drive level may go to a separate cal
 * source instead of a latch, and stores a 50 MHz reference record in EEPROM. Bind resolves the
 * hardware objects, binds the latches and hooks cal-file change events. Those events push new
 * drive-level targets and amplitude targets into hardware as they arrive. The enable and disable
 * paths inherited from the base class call the overridden control methods below. WriteCalFile and
 * ReadCalFile turn a four-row cal file into a 16-byte EEPROM record with a checksum, and back
 * again. Bind must run first, because several hardware fields are used without null checks.
 */
using System;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Hardware;

namespace HADS
{
    public class CalSignalsLiteP2 : CalSignalsLite
    {
        #region INSTANCE FIELDS
        /// <summary>
        /// This is separate from the base class field of the same name. Only this class's cal-file
        /// handler sets it, and only the override below reads it. It stays 0 until a row 1 value
        /// arrives, so Init writes 0 to the drive level until then.
        /// </summary>
        private int m_Cal50ALCDriveLevelTarget;

        // Instantiated for note it's hardware for Rev 3. 
        public CALSource m_CALSource;

        // For EEPROM
        public EepromLatch Ref50MHzFreqDACAdjustLatch; 

        /// <summary>
        /// Bind looks these up by name with "as", so each one is null if the hardware is missing or
        /// of another type. Later uses of the front-end and diagnostics objects throw in that case.
        /// </summary>
        private EconomyRFPreampGainRev1 m_RFPreampGain1;
        private EconomyUWaveSAFrontEndRev3 m_UWFrontEnd3;
        private SAFecDiagnosticsEconUWRev1 m_SAFecDiagnosticsEconUWRev1;
        private SAFec22Pt5MHZReading m_SAFec22Pt5MHZReading;

        /// <summary>
        /// This is the record length given to the EEPROM base class. Synchronize fills offsets 2 to
        /// 15: the DateTime takes 8 bytes, then the frequency DAC, amplitude and temperature take 2
        /// bytes each. Synchronize never touches bytes 0 and 1.
        /// </summary>
        private const int CAL50MHzBYTELEN = 16;

        // Used to index the long structure for the above EEPROM.
        private const int FREQDACINDEX = 10;
        private const int AMPLITUDEINDEX = 12;
        private const int TEMPRETUREINDEX = 14;

        /// <summary>
        /// Ref50MHzFreqFileNum (601) is the only file number that WriteCalFile and ReadCalFile
        /// accept. The other three values match rows 1 to 3 of the EEPROM switch.
        /// </summary>
        private enum EepromCalDataEnum : int {
            FreqDACIndex = 1,
            AmpLevelIndex = 2,
            TempretureAtTimeOfCalIndex = 3,
            Ref50MHzFreqFileNum = 601
        }

        #endregion INSTANCE FIELDS

        #region INSTANCE PROPERTIES

        public override int Cal50ALCDriveLevelTarget {
            get {
                return m_Cal50ALCDriveLevelTarget;
            }
        }

        /// <summary>
        /// When a cal source was found, its DAC is the drive level. Otherwise the latch is used,
        /// but only if it exists and is bound. With neither, the getter returns 0 and the setter
        /// does nothing.
        /// </summary>
        public override int Cal50ALCDriveLevel {
            get {
                int retVal = 0;
                if (m_CALSource != null) {
                    retVal = m_CALSource.DACValue;
                }
                else { 
                    if (Cal50ALCDriveLevelLatch != null && Cal50ALCDriveLevelLatch.Bound) {
                        Cal50ALCDriveLevelLatch.Get(ref retVal);
                    }
                }
                return retVal;
            }
            set {
                if (m_CALSource != null) {
                    m_CALSource.DACValue = value;
                }
                else { 
                    if (Cal50ALCDriveLevelLatch != null && Cal50ALCDriveLevelLatch.Bound) {
                        Cal50ALCDriveLevelLatch.Set(value);
                    }
                }
            }
        }

        /// <summary>
        /// The comb drive level is the diagnostics object's PSControl. On set it is narrowed to
        /// short without a check, so 40000 becomes -25536.
        /// </summary>
        public override int Cal22pt5CombDriveLevel {
            get {
                return m_SAFecDiagnosticsEconUWRev1.PSControl;
            }
            set {
                m_SAFecDiagnosticsEconUWRev1.PSControl = (short)value;
            }
        }
        #endregion INSTANCE PROPERTIES

        #region INSTANCE METHODS

        /// <summary>
        /// This replaces the base Bind entirely. The 22.5 MHz drive latch, the 50/22.5 switch latch
        /// and the diagnostic mux latch are not bound here. Each latch that is bound must already
        /// be non-null.
        /// </summary>
        public override void Bind(HardwareManager hwMgr) {
           
            Cal50OutputLatch.Bind(hwMgr);

            DiagADCChan0Latch.Bind(hwMgr);
            DiagADCChan3Latch.Bind(hwMgr);
            Cal50ALCDriveLevelLatch.Bind(hwMgr); // Legacy use

            Ref50MHzFreqDACAdjustLatch.Bind(hwMgr); // EEPROM

            // Whether this lookup succeeds decides where the drive level is written and which 50
            // MHz cal file is subscribed below.
            m_CALSource = hwMgr.GetHardware("CALSource") as CALSource;

            // Instantiate necessary classes.
            m_UWFrontEnd3 = hwMgr.GetHardware("FrontEnd") as EconomyUWaveSAFrontEndRev3;
            m_RFPreampGain1 = hwMgr.GetHardware("RFPreampGain") as EconomyRFPreampGainRev1;
            m_SAFecDiagnosticsEconUWRev1 = hwMgr.GetHardware("SAFecDiagnostics") as SAFecDiagnosticsEconUWRev1;
            m_alignmentSequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
            m_SAFec22Pt5MHZReading = hwMgr.GetHardware("SAFec22Pt5MHZReading") as SAFec22Pt5MHZReading;
            
            // Setup CalFile handlers:-----------------------------------------------

            BasicCalFile tmpReference;

            // "CalibratorLevel22Pt5MHz"

            tmpReference = AlignDataFactory.Instance.GetCalFile("CalibratorLevel22Pt5MHz") as BasicCalFile;
            // This subscribes this class's own private handler. The base class handler of the same
            // name is not attached.
            if (tmpReference != null) {
                tmpReference.ItemChanged += CalibratorLevel22Pt5MHzRowChanged;
            }
            
            // Note that the internal cal source and the 50MHz cal are in the same
            // path; they're mutually exclusive; they can NOT coexist.

            if (m_CALSource == null) { // Check for internal cal source

                // Set up event handler for "CalibratorLevel50MHz"

                tmpReference = AlignDataFactory.Instance.GetCalFile("CalibratorLevel50MHz") as BasicCalFile;

                // Only one of the two 50 MHz cal files is subscribed. Both end in
                // CalibratorLevelRowChange, so rows 1 and 2 mean the same in either file.
                if (tmpReference != null) {
                    tmpReference.ItemChanged += CalibratorLevel50MHzRowChanged;
                }
            }
            else {

                // Set up event handler for "CalSourceCalibratorLevel50MHz"

                tmpReference = AlignDataFactory.Instance.GetCalFile("CALSourceCalibratorLevel50MHz") as BasicCalFile;

                if (tmpReference != null) {
                    tmpReference.ItemChanged += CALSourceCalibratorLevel50MHzRowChanged;
                }
            }
        }

        #region PROTECTED INSTANCE METHODS

        /// <summary>
        /// Unlike the base version, this leaves the switch latch and the settling time alone.
        /// CalSignalState therefore queues whatever settling time the field already holds, for
        /// example 0 after a CalNoSignal change.
        /// </summary>
        protected override void cal50MHzControl(bool state) {

            if (state) {
                if (m_CALSource != null) {
                    // The DAC is loaded with the cal-file target before RF is turned on, so the
                    // output starts at that drive level. The target is 0 if no row 1 value has
                    // arrived.
                    m_CALSource.DACValue = Cal50ALCDriveLevelTarget;
                    m_CALSource.OutputFrequency = 50e6;
                    m_CALSource.CALSourceRFOn = true;                    
                }
                // Else, CALOUT is implemented below.
                Cal50OutputLatch.Set(1);
            }
            else {
                // OFF State.
                if (m_CALSource != null) {
                    // Only RF is switched off. The DAC value and the frequency stay as they were
                    // for the next enable.
                    m_CALSource.CALSourceRFOn = false;
                }
                // Else, CALOUT is implemented below.
                Cal50OutputLatch.Set(0);
            }
        }

        /// <summary>
        /// This enables the sequence but keeps whatever AlignmentSequence is already selected. The
        /// front-end calls have no null check, so a missing FrontEnd of this type throws here.
        /// </summary>
        protected override void cal22pt5MHzCombForAlignControl(bool state) {

            if (state) {           //Turn ON CALOUT to sense
                if (m_alignmentSequenceGenerator != null) {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }
                // Lets the ADC be set to background mode. only available on Ver600.
                m_UWFrontEnd3.EnableCalibratorForAifFlatnessPhase();
            }
            else {                  //Turn OFF CALOUT to sense
                if (m_alignmentSequenceGenerator != null) {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }
                m_UWFrontEnd3.DisableCalibratorForAifFlatnessPhase();
            }

            // The 50 MHz output is cleared in both the on and off cases, so it is never left on
            // alongside the comb path.
            Cal50OutputLatch.Set(0);        // Code Ver 13.65.26. Turn off the other path.
            CalSwitchSettlingTimeInMilliSecs = 8; // msec
        }

        /// <summary>
        /// This differs from the for-align variant only in resetting the sequence type to the
        /// default before enabling it.
        /// </summary>
        protected override void cal22pt5MHzCombControl(bool state) {

            if (state) {           //Turn ON CALOUT to sense
                // Code Ver 13.65.26: Use AlignmentSequence as before b/c the contruct can be switched to yPTS for front end.
                if (m_alignmentSequenceGenerator != null) {
                    m_alignmentSequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.DefaultAlignmentSeq;
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }
                // Lets the ADC be set to background mode. only available on Ver600.
                m_UWFrontEnd3.EnableCalibratorForAifFlatnessPhase();
            }
            else {                  //Turn OFF CALOUT to sense
                if (m_alignmentSequenceGenerator != null) {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }
                m_UWFrontEnd3.DisableCalibratorForAifFlatnessPhase();
            }

            Cal50OutputLatch.Set(0);        // Code Ver 13.65.26. Turn off the other path.
            CalSwitchSettlingTimeInMilliSecs = 8; // msec
        }

        /// <summary>
        /// No mux selection is written, and diagMuxSelection is ignored. Every caller reads the
        /// same channel and applies its own scale. For example, 1000 counts times 0.00122073 gives
        /// 1.22073.
        /// </summary>
        protected override double ReadDiagADC(int diagMuxSelection, double scalingValue) {
            uint bits = 0;

            DiagADCChan3Latch.Get(ref bits); //Ver 600/200 P2+ hardware. Same as Old DiagADCChan0!

            return bits * scalingValue;
        }
        #endregion PROTECTED INSTANCE METHODS

        #region PRIVATE INSTANCE METHODS

        /// <summary>
        /// Row 1 sets the comb drive level and row 2 the amplitude target. Any other row is
        /// ignored.
        /// </summary>
        private void CalibratorLevel22Pt5MHzRowChanged(object sender, CalFileChangedEventArgs e) {
            int index = e.Index;
            int i = (int)e.Value; // latch wants an int.

            if (index == 1) {     // Cal ALCDriveLevelTarget

                // Some 295 only has this not implemented. This hardware is not a 350, so:

                if (m_SAFec22Pt5MHZReading is SAFec22Pt5MHZReading1) {
                    // Only this reading-hardware type uses the file value, truncated so that 150.7
                    // becomes 150. Any other type, including null, gets a fixed 150 regardless of
                    // the file.
                    Cal22pt5CombDriveLevel = i; // AD5330 SmartDAC
                }
                else {

                    // 11/17/08: Hardwired - no need to override m_alignmentSequenceGenerator's cal file anymore from UFlatness file.

                    Cal22pt5CombDriveLevel = 150;
                }
            }
            else if (index == 2) { // Cal CalAmplitude
                Cal22Pt5MHzAmplitudeTarget = e.Value;
            }
        }
       
        /// <summary>
        /// This and the handler below forward to the same method, so each subscribed cal file
        /// behaves alike.
        /// </summary>
        void CalibratorLevel50MHzRowChanged(object sender, CalFileChangedEventArgs e) {
            CalibratorLevelRowChange(sender, e);
        }

        void CALSourceCalibratorLevel50MHzRowChanged(object sender, CalFileChangedEventArgs e) {
            CalibratorLevelRowChange(sender, e);
        }

        /// <summary>
        /// Row 1 truncates, so 1234.9 becomes 1234. It stores the target and writes it to the drive
        /// level at once, through the cal source DAC or the latch. Row 2 keeps the full double
        /// value.
        /// </summary>
        private void CalibratorLevelRowChange(object sender, CalFileChangedEventArgs e) {
            int index = e.Index;
            double value = e.Value;
            if (index == 1) {       // Get ALC DriveLevel Target value
                m_Cal50ALCDriveLevelTarget = (int)value; // latch constraint
                Cal50ALCDriveLevel = m_Cal50ALCDriveLevelTarget;
            }
            else if (index == 2) { // Get Cal Amplitude Value
                Cal50MHzAmplitudeTarget = value;
            }
        }
        #endregion PRIVATE INSTANCE METHODS

        // File/Eeprom reading & Writing. Copied from Genova.cs.
        public override void WriteCalFile(int fileN, BasicCalFile file) {
            // Any other file number is only traced. Nothing is written and no exception is thrown.
            if (fileN == ((int)EepromCalDataEnum.Ref50MHzFreqFileNum)) {
                WriteRef50MHzFreqDACAdjust(file);
            }
            else {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                    "GenovaFrequencyReference::WriteCalFile: File number " + fileN.ToString() +
                    " not supported");
            }
        }

        public override void ReadCalFile(int fileN, BasicCalFile file) {
            if (fileN == ((int)EepromCalDataEnum.Ref50MHzFreqFileNum)) {
                ReadRef50MHzFreqDACAdjust(file);
            }
            else {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information,
                    "GenovaFrequencyReference::ReadCalFile: File number " + fileN.ToString() +
                    " not supported");
            }
        }

        /// <summary>
        /// The file must have exactly four rows before anything is built. A row outside 0 to 3
        /// throws inside the loop, before Write, so the EEPROM is left untouched.
        /// </summary>
        protected virtual void WriteRef50MHzFreqDACAdjust(BasicCalFile file) {
            double tempVal;

            if (file.Indices == null || file.Indices.Count != 4) {
                throw new Exception("GenovaFrequencyReference::WriteRefl50MHzFreqDACAdjust: " +
                    file.FileName + "; DataTable count error");
            }

            Cal50MHzData data = new Cal50MHzData(Ref50MHzFreqDACAdjustLatch);

            foreach (int i in file.Indices) {
                tempVal = file.GetValue(i);
                switch (i) {
                    case 0:    //DateTime
                        data.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(tempVal, EepromConverter.EepromDataType.UInt64);
                        break;
                    case 1:    //FreqDac
                        // The value is cast to ushort, its bits are reinterpreted as Int16 and
                        // then swapped to network order. On a little-endian host, 1000 (0x03E8) is
                        // stored as bytes 03 E8.
                        data.FreqDac =
                            (ushort)System.Net.IPAddress.HostToNetworkOrder((Int16)(ushort)tempVal);
                        break;
                    case 2:    //Amplitude
                        // Subtracting 0.5 before truncation gives 12.3456 → 12345.1 → 12345, and
                        // -12.3456 → -12346.1 → -12346.
                        data.Amplitude = System.Net.IPAddress.HostToNetworkOrder((Int16)(tempVal * 1000.0 - 0.5));
                        break;
                    case 3:    //Temperature
                        // Adding 0.5 rounds positive values to the nearest count. For example,
                        // 25.126 → 2513.1 → 2513.
                        data.Temperature = System.Net.IPAddress.HostToNetworkOrder((Int16)(tempVal * 100.0 + 0.5));
                        break;
                    default:
                        throw new Exception("GenovaFrequencyReference::WriteRefl50MHzFreqDACAdjust: " +
                            file.FileName + "; DataTable overflow");
                }//end switch
            }

            // The checksum is computed after all four fields are set and is stored byte-swapped
            // like them. ReadRef50MHzFreqDACAdjust swaps it back before comparing.
            data.CheckSum = System.Net.IPAddress.HostToNetworkOrder(data.ComputeCheckSum());
            data.Write();
        }

        /// <summary>
        /// The checksum is checked before any row is assigned, so a failure throws and leaves the
        /// file's values unchanged.
        /// </summary>
        protected virtual void ReadRef50MHzFreqDACAdjust(BasicCalFile file) {

            if (file.Indices == null || file.Indices.Count != 4) {
                throw new Exception("GenovaFrequencyReference::Read10MHzFreqDACAdjust: " +
                    file.FileName + "; DataTable count error");
            }

            Cal50MHzData data = new Cal50MHzData(Ref50MHzFreqDACAdjustLatch);

            data.Read();

            if (System.Net.IPAddress.NetworkToHostOrder(data.CheckSum) != data.ComputeCheckSum()) {
                throw new Exception("GenovaFrequencyReference::ReadRef50MHzFreqDACAdjust: " +
                    Ref50MHzFreqDACAdjustLatch.Name + " Checksum failure");
            }

            foreach (int i in file.Indices) {
                switch (i) {
                    case 0://DateTime
                        file[i] = EepromConverter.ConvertEepromDataToCalData(data.DateTime);
                        break;
                    case 1://FreqDAC
                        // The converter carries the same 16 bits as both unsigned and signed. This
                        // lets the unsigned DAC value pass through the Int16-only swap: stored
                        // bytes 03 E8 read back as 1000.
                        LogicalMeasHW.Int16ToUInt16 freqDacConverter;
                        freqDacConverter = default(LogicalMeasHW.Int16ToUInt16);
                        freqDacConverter.UInt16Field = data.FreqDac;
                        freqDacConverter.Int16Field = System.Net.IPAddress.NetworkToHostOrder(freqDacConverter.Int16Field);
                        file[i] = freqDacConverter.UInt16Field;
                        break;
                    case 2://Amplitude
                        // The stored count is divided by 1000, undoing the write scaling. For
                        // example, -12346 becomes -12.346.
                        file[i] = (double)(System.Net.IPAddress.NetworkToHostOrder(data.Amplitude)) / 1000.0;
                        break;
                    case 3://Temperature
                        file[i] = (double)(System.Net.IPAddress.NetworkToHostOrder(data.Temperature)) / 100.0;
                        break;
                    default:
                        throw new Exception("GenovaFrequencyReference::Read50MHzFreqDACAdjust: " +
                            file.FileName + "; DataTable overflow");
                }//end switch
            }
        }

        #region PRIVATE INSTANCE METHODS

        /// <summary>
        /// This maps the record fields to fixed byte offsets with BitConverter in host byte order.
        /// The network-order swaps done by the callers decide the byte order actually stored.
        /// </summary>
        private class Cal50MHzData : EepromCalData {
            #region INSTANCE FIELDS

            public UInt64 DateTime;    //64 bits
            public ushort FreqDac;
            public Int16 Amplitude;
            public Int16 Temperature;

            #endregion INSTANCE FIELDS

            public Cal50MHzData(EepromLatch eepromLatch) : base(eepromLatch, CAL50MHzBYTELEN) { }

            #region INSTANCE METHODS

            /// <summary>
            /// Any direction other than FromByteArrayToFields copies the fields into the byte
            /// array.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions direction) {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields) {
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    FreqDac = BitConverter.ToUInt16(m_EepromData, FREQDACINDEX);
                    Amplitude = BitConverter.ToInt16(m_EepromData, AMPLITUDEINDEX);
                    Temperature = BitConverter.ToInt16(m_EepromData, TEMPRETUREINDEX);
                }
                else {
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(FreqDac), 0, m_EepromData, FREQDACINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(Amplitude), 0, m_EepromData, AMPLITUDEINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(Temperature), 0, m_EepromData, TEMPRETUREINDEX, 2);
                }
            }

            #endregion INSTANCE METHODS
        }
        #endregion PRIVATE INSTANCE METHODS

        #endregion INSTANCE METHODS
    }
}
