/*
 * Drives the second local oscillator variant behind a reference daughterboard and stores its
 * calibration in EEPROM images. Bind attaches the DAC and EEPROM latches and looks up the LO
 * amplifier connection. Init, which needs Bind to have run, clears inherited hardware this variant
 * lacks, loads saved pot settings into the DACs and powers the amplifier. Cal file change events
 * fill the tuning curve coefficients and a validity flag, which later drive the PLL gain choice
 * through the slope of the tuning polynomial. ReadCalFile and WriteCalFile route cal file numbers
 * to packers that turn cal rows into checksummed byte images and back.
 */
using System;
using System.Text;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Logging;
using System.Net;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics.Aliases;
using System.Numerics;

namespace HADS
{
    /// <summary>
    /// Inherits the base second LO and swaps the NLTL and aux output controls for a 300 MHz
    /// multiplier ALC DAC, a 600 MHz SAW tune DAC, a 7200 MHz modulator DAC and a tuning-curve
    /// EEPROM latch.
    /// </summary>
    public class SecondLOPlus : SecondLOPerfP2
    {

        /// <summary>
        /// These three DAC latches and the EEPROM latch are public fields; Bind must run before any
        /// of the value properties below reach them.
        /// </summary>
        public Latch REFDB_300MHzMultAlcLevelDac;
        public Latch REFDB_600MHzSawTuneDac;
        public Latch REFDB_7200MHzModTuneDac;
        /// <summary>
        /// Holds the 51-byte tuning curve image that TuningCurveData packs and unpacks.
        /// </summary>
        public EepromLatch RefDbTuningCurveEepromLatch;

        /// <summary>
        /// This variant has no aux output A, so reads always return false and writes are dropped.
        /// </summary>
        public override bool SecondLOAuxOutA
        {
            get
            {
                return false;
            }
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// The NLTL level controls do not exist here; -1 is returned on every read and writes are
        /// ignored, matching Init setting the inherited NLTL DAC latches to null.
        /// </summary>
        public override int NLTL300MALCRefVoltValue
        {
            get
            {
                return -1;
            }
            set
            {
                // do nothing
            }
        }

        public override int NLTL2400MBiasVolt1Value
        {
            get
            {
                return -1;
            }
            set
            {
                // do nothing
            }
        }

        public override int NLTL2400MBiasVolt2Value
        {
            get
            {
                return -1;
            }
            set
            {
                // do nothing
            }
        }

        /// <summary>
        /// Reads and writes the 300 MHz multiplier ALC DAC directly; Init seeds it from the saved
        /// pot byte, so its range is 0 to 255 after start-up.
        /// </summary>
        public int Mult300MHzALCValue
        {
            get
            {
                return (int)REFDB_300MHzMultAlcLevelDac.Value;
            }
            set
            {
                REFDB_300MHzMultAlcLevelDac.Set(value);
            }
        }

        /// <summary>
        /// Accepts -1 as a marker for "not aligned": the DAC keeps its current setting and only the
        /// flag drops to false. Any other value is written to the DAC and marks the SAW as aligned.
        /// </summary>
        public int Saw600MHzResValue
        {
            get
            {
                return (int)REFDB_600MHzSawTuneDac.Value;
            }
            set
            {
                // Because ReadDigitalPotEEPROM returns a single byte (0 to 255), the value loaded
                // in Init can never be -1, so the SAW reads as aligned after Init.
                if (value != -1)
                {
                    REFDB_600MHzSawTuneDac.Set(value);
                    m_SawAligned = true;
                }
                else
                    m_SawAligned = false;
            }
        }
        /// <summary>
        /// Reports whether the last assignment to Saw600MHzResValue was a real setting rather than
        /// -1.
        /// </summary>
        public bool Saw600MHzAligned
        {
            get
            {
                return m_SawAligned;
            }
        }
        /// <summary>
        /// Upper limit for the SAW tune DAC, matching the one-byte pot value held in EEPROM.
        /// </summary>
        public int Saw600MHzResMaxValue
        {
            get
            {
                return 255;
            }
        }

        /// <summary>
        /// Writes pass straight to the 7200 MHz modulator DAC; Init seeds it from the saved pot
        /// byte.
        /// </summary>
        public int Mod7200MHzALCValue
        {
            get
            {
                return (int)REFDB_7200MHzModTuneDac.Value;
            }
            set
            {
                REFDB_7200MHzModTuneDac.Set(value);
            }
        }

        /// <summary>
        /// Looks the cal file up by name on every read; the as-cast yields null if the file exists
        /// but is not a BasicCalFile.
        /// </summary>
        public override BasicCalFile TuningCurveEepromCalFile
        {
            get
            {
                return m_AlignDataFactory.GetCalFile("RefPlusDbTuningCurveCoefficients") as BasicCalFile;
            }

        }
        /// <summary>
        /// Backed by a flag that only RefPlusDbTuningCurveRowChanged sets, so it stays false until
        /// row 1 of the tuning curve cal file reports exactly 1.
        /// </summary>
        public override bool TuningCurveCoefficientsValid
        {
            get { return m_TuningCurveCoefficientsValid; }
        }

        #region IPhysicsBound Overrides
        /// <summary>
        /// Bind second LO hardware
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Base binding runs first so inherited latches are attached before this variant's own
            // hardware.
            base.Bind(hwMgr);
            REFDB_300MHzMultAlcLevelDac.Bind(hwMgr);
            REFDB_600MHzSawTuneDac.Bind(hwMgr);
            REFDB_7200MHzModTuneDac.Bind(hwMgr);
            RefDbTuningCurveEepromLatch.Bind(hwMgr);
            // Init switches this connection on, so Bind must run before Init; if the hardware name
            // is missing or not a SignalConnection the field is null and Init will throw there.
            m_RefToLOAmpOn = hwMgr.GetHardware("Ref4800MHzToLO") as SignalConnection;
        }
        /// <summary>
        /// The initialization function
        /// </summary>
        public override void Init()
        {
            // Base Init runs before the inherited latches are cleared, so they are dropped only
            // after the base class has finished with them.
            base.Init();

            // Clears inherited members for hardware this board lacks, so later use of them fails
            // fast rather than driving absent parts.
            Latch4800MHZDROALCEeprom = null;
            Latch4800MHZREFALCEeprom = null;
            DROTuneSelectLatch = null;
            AuxOutAAmp = null;
            AuxOutASwitch = null;
            REFDB_300MNltlAlcLevelDac = null;
            REFDB_2400MNltlLevelDac1 = null;
            REFDB_2400MNltlLevelDac2 = null;

            // Copies each saved pot byte from the pots EEPROM into its live DAC, restoring the
            // last stored alignment at power-up.
            Mult300MHzALCValue = ReadDigitalPotEEPROM(EepromCalDataEnum.MULT300MHzALCPotIndex);
            Saw600MHzResValue = ReadDigitalPotEEPROM(EepromCalDataEnum.SAW600MHzResPotIndex);
            Mod7200MHzALCValue = ReadDigitalPotEEPROM(EepromCalDataEnum.MOD7200MHzALCPotIndex);

            // Turns on the reference-to-LO amplifier path; the connection comes from Bind.
            m_RefToLOAmpOn.SignalOn = true;

            // Reports a test failure only on real hardware; with simulated hardware an invalid or
            // never-loaded tuning curve passes silently.
            if(!TuningCurveCoefficientsValid && !SimulatedHardware)
                insertError(ReportEnumType.TestFailure, "SecondLO Tuning curve coefficients invalid, run 'SecondLOTuningCurvePretest' alignment and SERV:CAL:STOR 627");

        }
        #endregion

        #region FIELDS
        protected SignalConnection m_RefToLOAmpOn, m_RefToLOSelect;
        /// <summary>
        /// Set by the Saw600MHzResValue setter: true after a real value is written, false after -1.
        /// </summary>
        protected bool m_SawAligned;
        /// <summary>
        /// Filled from row 1 of the tuning curve cal file through the ItemChanged handler; defaults
        /// to false.
        /// </summary>
        private bool m_TuningCurveCoefficientsValid;

        /// <summary>
        /// Tuning curve image: bytes 0–1 checksum, 2–9 timestamp, 10 valid flag, then five 8-byte
        /// coefficients at 11, 19, 27, 35 and 43, ending at byte 50 for 51 bytes in all.
        /// </summary>
        const int TUNINGCURVEEEPROMBYTELEN = 51;
        const int VALIDCOEFFSINDEX = 10;
        const int COEFFICIENTAINDEX = 11;
        const int COEFFICIENTBINDEX = 19;
        const int COEFFICIENTCINDEX = 27;
        const int COEFFICIENTDINDEX = 35;
        const int COEFFICIENTEINDEX = 43;
        /// <summary>
        /// Phase detector image: checksum, timestamp, then a 16-bit sense value at bytes 10–11, 12
        /// bytes in total.
        /// </summary>
        const int LOPHASEDETSENSEBYTELEN = 12;
        const int LOPHASEDETSENSEINDEX = 10;
        /// <summary>
        /// Pots image: checksum, timestamp, then six one-byte pot values at offsets 10 to 15, 16
        /// bytes in total.
        /// </summary>
        const int SECONDLOPOTSEEPROMBYTELEN = 16;
        const int MULT300MHZALCINDEX = 10;
        const int REF2400MHZALCINDEX = 11;
        const int SAW600MHZRESINDEX = 12;
        const int MOD7200MHZALCINDEX = 13;
        const int LO4800MHZALCINDEX = 14;
        const int LO2400MHZALCINDEX = 15;

        #endregion

        /// <summary>
        /// This enum is used to define the digital pot eeprom locations and the eeprom cal file numbers.
        /// </summary>
        private enum EepromCalDataEnum
        {
            /// <summary>
            /// Pot selectors 1–6 are the keys used by ReadDigitalPotEEPROM and are not byte
            /// offsets; the offsets come from the constants above.
            /// </summary>
            MULT300MHzALCPotIndex = 1,
            REF2400MHzALCPotIndex = 2,
            SAW600MHzResPotIndex = 3,
            MOD7200MHzALCPotIndex = 4,
            LO4800MHzALCPotIndex = 5,
            LO2400MHzALCPotIndex = 6,
            /// <summary>
            /// Shares the value 1 with MULT300MHzALCPotIndex, so the two compare equal as enum
            /// values.
            /// </summary>
            LoPhaseDetSenseIndex = 1,
            /// <summary>
            /// Cal file numbers dispatched by ReadCalFile and WriteCalFile.
            /// </summary>
            FaultDetectiveFileNum = 614,
            LoPhaseDetSenseFileNum = 615,
            PotsAdjustFileNum = 622,
            TuningCurveFileNum = 627
        }
        /// <summary>
        /// An enumeration of the indices in the AlignData Cal File for the tuning curve coefficients.
        /// </summary>
        private static class EepromCalFileIndex
        {
            /// <summary>
            /// Row numbers in the tuning curve cal file; rows 2 to 6 hold coefficients A to E,
            /// which RefPlusDbTuningCurveRowChanged stores at array positions 0 to 4.
            /// </summary>
            public const int DateTimeIndex = 0;
            public const int ValidCoeffsIndex = 1;
            public const int CoefficientAIndex = 2;
            public const int CoefficientBIndex = 3;
            public const int CoefficientCIndex = 4;
            public const int CoefficientDIndex = 5;
            public const int CoefficientEIndex = 6;
        }



        /// <summary>
        /// Subscribes change handlers so edits to these cal files update live state; a file that
        /// cannot be found is skipped without error.
        /// </summary>
        protected override void AttachCalFileListeners()
        {
            // The direct cast throws if the file exists but is not a BasicCalFile; the later
            // lookups use as and yield null.
            BasicCalFile l_file = (BasicCalFile)m_AlignDataFactory.GetCalFile("RefPlusDbTuningCurveCoefficients");
            if (l_file != null)
            {
                l_file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RefPlusDbTuningCurveRowChanged);
            }
            l_file = AlignDataFactory.Instance.GetCalFile("REFDBSecondLOPhaseDetSensitivity") as BasicCalFile;
            if (l_file != null)
            {
                l_file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(REFDBSecondLOPhaseDetSensitivityRowChanged);
            }
            l_file = AlignDataFactory.Instance.GetCalFile("RefDbPlusSecondLoPllGainRange") as BasicCalFile;
            if (l_file != null)
            {
                l_file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(REFDBSecondLOPllGainRangeRowChanged);
            }
            l_file = AlignDataFactory.Instance.GetCalFile("SecondLOLoopBandwidth") as BasicCalFile;
            if (l_file != null)
            {
                l_file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SecondLOLoopBandwidthRowChanged);
            }
        }

        /// <summary>
        /// Picks the PLL drive level from the required gain ratio expressed in dB.
        /// </summary>
        protected override void Calculate4800MHZPllGainSetting()
        {
            // Find gain settings, by ratio, closest to what we want

            double ratio = (150000.0) / (PhaseDetSensitivity * DetermineSlopeAtTuneVoltage()); // R vector of ratio gain
            // Continuing the example, 1.0 / 7.85232 gives about 0.12735.
            ratio /= 7.852320000000001;

            // Continuing, 20·log10(0.12735) is about -17.90 dB, the target passed to
            // FindBestRatio.
            double targetRatio = 20.0 * Math.Log10(ratio);
            // The Index of the returned match becomes the drive level.
            RatioIndex ri = FindBestRatio(targetRatio);
            PLLGainDriveLevel = ri.Index;
        }

        //
        // Cal File Management
        //

        protected virtual void RefPlusDbTuningCurveRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Row 0, the timestamp, falls through both branches and is ignored.
            int index = e.Index;
            double val = e.Value;

            // Only an exact 1 marks the coefficients valid; any other value, such as 0 or 0.5,
            // clears the flag.
            if (index == 1)
                m_TuningCurveCoefficientsValid = val == 1 ? true : false;
            else if (index > 1)
            {
                // Shifts cal rows 2 to 6 down to coefficient slots 0 to 4, so slot 0 holds the
                // constant term used by DetermineSlopeAtTuneVoltage.
                m_TuningCurveCoefficients[index - 2] = val;
            }

        }

        /// <summary>
        /// Returns the derivative of the tuning polynomial sum c[i]·V^i at the current DRO tune
        /// voltage, or 120000 when either the slope or the voltage is zero.
        /// </summary>
        private double DetermineSlopeAtTuneVoltage()
        {
            double tuningSlope = 0;
            int k;
            // The voltage is read once, so every term uses the same value.
            double tuneVoltage = DROTuneVoltage;
            k = 1;
            // Starts at 1 because the constant term c[0] has no derivative; k tracks i as the
            // power.
            for (int i = 1; i < m_TuningCurveCoefficients.Length; ++i)
            {
                // Example: with c = {5, 100, 10, 0, 0} and V = 2, the terms are 100·1·1 + 10·2·2 +
                // 0 + 0 = 140.
                tuningSlope += m_TuningCurveCoefficients[i] * k * Math.Pow(tuneVoltage, k - 1);
                k++;
            }

            // The fallback also keeps the division in Calculate4800MHZPllGainSetting away from
            // zero; it applies at V = 0 even when c[1] is nonzero.
            if (tuningSlope == 0 || tuneVoltage == 0)
                return 120000;

            return tuningSlope;
        }

        #region Digital Pot EEPROM

        /// <summary>
        /// Reads one pot byte from the pots EEPROM latch at the offset for the chosen pot, so the
        /// result is always 0 to 255.
        /// </summary>
        private int ReadDigitalPotEEPROM(EepromCalDataEnum digPotSelection)
        {
            // get the Digital Pot value for the specified item.
            byte[] l_data = new byte[1];

            // A selector outside the six pot cases leaves the buffer at its default, so the method
            // returns 0.
            switch (digPotSelection)
            {
                case EepromCalDataEnum.MULT300MHzALCPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, l_data, MULT300MHZALCINDEX);
                        break;
                    }
                case EepromCalDataEnum.REF2400MHzALCPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, l_data, REF2400MHZALCINDEX);
                        break;
                    }
                case EepromCalDataEnum.SAW600MHzResPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, l_data, SAW600MHZRESINDEX);
                        break;
                    }
                case EepromCalDataEnum.MOD7200MHzALCPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, l_data, MOD7200MHZALCINDEX);
                        break;
                    }
                case EepromCalDataEnum.LO4800MHzALCPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, l_data, LO4800MHZALCINDEX);
                        break;
                    }
                case EepromCalDataEnum.LO2400MHzALCPotIndex:
                    {
                        REFDB_PotsAdjustLatch.Get(1, l_data, LO2400MHZALCINDEX);
                        break;
                    }
            }

            return l_data[0];
        }

        #endregion

        #region Cal File EEPROM

        /// <summary>
        /// Write an align data cal file to the EEPROM
        /// </summary>
        /// <param name="fileN">File number of cal file</param>
        /// <param name="file">Cal file reference</param>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // Unknown file numbers are only traced and do not throw, so callers get no failure
            // signal.
            switch (fileN)
            {
                case (int)EepromCalDataEnum.PotsAdjustFileNum:
                    WritePotsAdjust(file);
                    break;
                case (int)EepromCalDataEnum.FaultDetectiveFileNum:
                    WriteFaultDetectiveData(file, REFDB_FaultDetLatch);
                    break;
                case (int)EepromCalDataEnum.LoPhaseDetSenseFileNum:
                    WriteLoPhaseDetSenseAdjust(file);
                    break;
                case (int)EepromCalDataEnum.TuningCurveFileNum:
                    WriteTuningCurveEeprom(file);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>
        /// Read an align data cal file from the EEPROM
        /// </summary>
        /// <param name="fileN">File number of cal file</param>
        /// <param name="file">Cal file reference</param>
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            // Uses the same file numbers as WriteCalFile; an unsupported number is traced and the
            // cal file is left untouched.
            switch (fileN)
            {
                case (int)EepromCalDataEnum.PotsAdjustFileNum:
                    ReadPotsAdjust(file);
                    break;
                case (int)EepromCalDataEnum.FaultDetectiveFileNum:
                    ReadFaultDetectiveData(file, REFDB_FaultDetLatch);
                    break;
                case (int)EepromCalDataEnum.LoPhaseDetSenseFileNum:
                    ReadLoPhaseDetSenseAdjust(file);
                    break;
                case (int)EepromCalDataEnum.TuningCurveFileNum:
                    ReadTuningCurveEeprom(file);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("SecondLoPlus.ReadCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        /// <summary>
        /// Packs the seven pot cal rows (timestamp plus six pot bytes) into the 16-byte pots image
        /// and writes it with a checksum.
        /// </summary>
        private void WritePotsAdjust(BasicCalFile file)
        {
            // Requires exactly seven rows; a file with any other count is rejected before the
            // EEPROM is touched.
            if (file.Indices == null || file.Indices.Count != 7)
                throw new Exception(String.Format("SecondLoPlus.WritePotsAdjust: {0}; DataTable count error", file.FileName));

            HADS.SecondLOPlus.PotsData l_potsData = new HADS.SecondLOPlus.PotsData(REFDB_PotsAdjustLatch);
            double l_dataRead;
            // Each row maps to one field; an index outside 0 to 6 throws before anything is
            // written. If an index repeats, the later value wins and another field keeps its
            // default of 0.
            foreach (int l_i in file.Indices)
            {
                l_dataRead = file[l_i];
                switch (l_i)
                {
                    case 0:
                        // The timestamp goes through EepromConverter as a 64-bit value; the pot
                        // rows below are cast straight to byte, which drops any fractional part.
                        l_potsData.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(l_dataRead, EepromConverter.EepromDataType.UInt64);
                        break;
                    case 1:
                        l_potsData.Mult300MHzAlcPot = (byte)l_dataRead;
                        break;
                    case 2:
                        l_potsData.Ref2400MHzAlcPot = (byte)l_dataRead;
                        break;
                    case 3:
                        l_potsData.Saw600MHzResPot = (byte)l_dataRead;
                        break;
                    case 4:
                        l_potsData.Mod7200MHzAlcPot = (byte)l_dataRead;
                        break;
                    case 5:
                        l_potsData.Lo4800MHzAlcPot = (byte)l_dataRead;
                        break;
                    case 6:
                        l_potsData.Lo2400MHzAlcPot = (byte)l_dataRead;
                        break;
                    default:
                        throw new Exception(String.Format("SecondLoPlus.WritePotsAdjust: {0}; DataTable overflow", file.FileName));
                }
            }
            // The checksum is computed after every field is assigned and is stored in network byte
            // order; ReadPotsAdjust swaps it back before comparing.
            l_potsData.CheckSum = IPAddress.HostToNetworkOrder(l_potsData.ComputeCheckSum());
            l_potsData.Write();
        }

        /// <summary>
        /// Reads the pots image, checks its checksum, then copies the timestamp and six pot bytes
        /// into the cal file's seven rows.
        /// </summary>
        private void ReadPotsAdjust(BasicCalFile file)
        {
            if (file.Indices == null || file.Indices.Count != 7)
                throw new Exception(String.Format("SecondLoPlus.ReadPotsAdjust: {0}; DataTable count error", file.FileName));

            HADS.SecondLOPlus.PotsData l_potsData = new HADS.SecondLOPlus.PotsData(REFDB_PotsAdjustLatch);
            l_potsData.Read();
            // A checksum mismatch throws before any row of the cal file is changed.
            if (IPAddress.NetworkToHostOrder(l_potsData.CheckSum) != l_potsData.ComputeCheckSum())
                throw new Exception(String.Format("SecondLoPlus.ReadPotsAdjust: {0} Checksum failure", REFDB_PotsAdjustLatch.Name));

            // Rows are filled only for the indices the file lists; an index outside 0 to 6 throws
            // partway through, leaving earlier rows already updated.
            foreach (int l_i in file.Indices)
            {
                switch (l_i)
                {
                    case 0:
                        file[l_i] = EepromConverter.ConvertEepromDataToCalData(l_potsData.DateTime);
                        break;
                    case 1:
                        file[l_i] = l_potsData.Mult300MHzAlcPot;
                        break;
                    case 2:
                        file[l_i] = l_potsData.Ref2400MHzAlcPot;
                        break;
                    case 3:
                        file[l_i] = l_potsData.Saw600MHzResPot;
                        break;
                    case 4:
                        file[l_i] = l_potsData.Mod7200MHzAlcPot;
                        break;
                    case 5:
                        file[l_i] = l_potsData.Lo4800MHzAlcPot;
                        break;
                    case 6:
                        file[l_i] = l_potsData.Lo2400MHzAlcPot;
                        break;
                    default:
                        throw new Exception(String.Format("SecondLoPlus.ReadPotsAdjust: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        /// <summary>
        /// Mirror of WriteTuningCurveEeprom: reads the 51-byte image, checks its checksum and fills
        /// the seven tuning curve rows.
        /// </summary>
        protected void ReadTuningCurveEeprom(BasicCalFile file)
        {
            if (file.Indices == null || file.Indices.Count != 7)
                throw new Exception(String.Format("SecondLoPlus.Read10MHzFreqDACAdjust: {0}; DataTable count error", file.FileName));

            HADS.SecondLOPlus.TuningCurveData l_tuningCurveData = new HADS.SecondLOPlus.TuningCurveData(RefDbTuningCurveEepromLatch);
            l_tuningCurveData.Read();
            // A failed checksum throws before any row changes, so the cal file keeps its earlier
            // coefficients.
            if (IPAddress.NetworkToHostOrder(l_tuningCurveData.CheckSum) != l_tuningCurveData.ComputeCheckSum())
                throw new Exception(String.Format("SecondLoPlus.ReadTuningCurveEeprom: {0} Checksum failure - 627", RefDbTuningCurveEepromLatch.Name));

            foreach (int l_i in file.Indices)
            {
                switch (l_i)
                {
                    case EepromCalFileIndex.DateTimeIndex:
                        file[l_i] = EepromConverter.ConvertEepromDataToCalData(l_tuningCurveData.DateTime);
                        break;
                    case EepromCalFileIndex.ValidCoeffsIndex:
                        file[l_i] = l_tuningCurveData.ValidCoefficients;
                        break;
                    case EepromCalFileIndex.CoefficientAIndex:
                        // Coefficients are held in EEPROM as 64-bit raw values and go through
                        // EepromConverter to become cal doubles; the valid flag is a plain byte
                        // copied directly.
                        file[l_i] = EepromConverter.ConvertEepromDataToCalData(l_tuningCurveData.CoefficientA);
                        break;
                    case EepromCalFileIndex.CoefficientBIndex:
                        file[l_i] = EepromConverter.ConvertEepromDataToCalData(l_tuningCurveData.CoefficientB);
                        break;
                    case EepromCalFileIndex.CoefficientCIndex:
                        file[l_i] = EepromConverter.ConvertEepromDataToCalData(l_tuningCurveData.CoefficientC);
                        break;
                    case EepromCalFileIndex.CoefficientDIndex:
                        file[l_i] = EepromConverter.ConvertEepromDataToCalData(l_tuningCurveData.CoefficientD);
                        break;
                    case EepromCalFileIndex.CoefficientEIndex:
                        file[l_i] = EepromConverter.ConvertEepromDataToCalData(l_tuningCurveData.CoefficientE);
                        break;
                    default:
                        throw new Exception(String.Format("SecondLoPlus.TuningCurveCoefficients: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        /// <summary>
        /// Write tuning calibration data to eeprom
        /// </summary>
        /// <param name="file"></param>
        protected void WriteTuningCurveEeprom(BasicCalFile file)
        {
            // Same seven-row layout as the read path: timestamp, valid flag, then coefficients A
            // to E.
            if (file.Indices == null || file.Indices.Count != 7)
                throw new Exception(String.Format("SecondLoPlus.WriteTuningCurveEeprom: {0}; DataTable count error", file.FileName));

            HADS.SecondLOPlus.TuningCurveData l_tuningCurveData = new HADS.SecondLOPlus.TuningCurveData(RefDbTuningCurveEepromLatch);
            double l_dataRead;
            foreach (int l_i in file.Indices)
            {
                // Reads through GetValue, where the read path writes through the indexer.
                l_dataRead = file.GetValue(l_i);
                switch (l_i)
                {
                    case EepromCalFileIndex.DateTimeIndex:
                        l_tuningCurveData.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(l_dataRead, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalFileIndex.ValidCoeffsIndex:
                        l_tuningCurveData.ValidCoefficients = (byte)l_dataRead;
                        break;
                    case EepromCalFileIndex.CoefficientAIndex:
                        l_tuningCurveData.CoefficientA = (ulong)EepromConverter.ConvertCalDataToEepromData(l_dataRead, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalFileIndex.CoefficientBIndex:
                        l_tuningCurveData.CoefficientB = (ulong)EepromConverter.ConvertCalDataToEepromData(l_dataRead, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalFileIndex.CoefficientCIndex:
                        l_tuningCurveData.CoefficientC = (ulong)EepromConverter.ConvertCalDataToEepromData(l_dataRead, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalFileIndex.CoefficientDIndex:
                        l_tuningCurveData.CoefficientD = (ulong)EepromConverter.ConvertCalDataToEepromData(l_dataRead, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalFileIndex.CoefficientEIndex:
                        l_tuningCurveData.CoefficientE = (ulong)EepromConverter.ConvertCalDataToEepromData(l_dataRead, EepromConverter.EepromDataType.UInt64);
                        break;
                    default:
                        throw new Exception(String.Format("SecondLoPlus.WriteTuningCurveEeprom: {0}; DataTable overflow", file.FileName));
                }
            }
            // As with the pots image, the checksum is taken after every field is set and stored in
            // network byte order to match the compare in ReadTuningCurveEeprom.
            l_tuningCurveData.CheckSum = IPAddress.HostToNetworkOrder(l_tuningCurveData.ComputeCheckSum());
            l_tuningCurveData.Write();
        }

        /// <summary>
        /// Maps the 12-byte phase detector image to a timestamp and a 16-bit sense value; the base
        /// class holds the byte array and the latch.
        /// </summary>
        private class LoPhaseDetSenseData : EepromCalData
        {
            public ulong DateTime;
            public ushort LoPhaseDetSense;
            public LoPhaseDetSenseData(EepromLatch eepromLatch)
                : base(eepromLatch, LOPHASEDETSENSEBYTELEN)
            {
            }
            /// <summary>
            /// Synchronizes the internal EepromData (byte[]) with the external fields (this)
            /// </summary>
            /// <param name="direction">The direction of syncing to be performed.</param>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // BitConverter works in host byte order, while the checksum in bytes 0–1 is
                    // swapped to network order by its callers.
                    DateTime = System.BitConverter.ToUInt64(m_EepromData, 2); // bytes 0 - 1 is checksum
                    LoPhaseDetSense = System.BitConverter.ToUInt16(m_EepromData, LOPHASEDETSENSEINDEX);
                }
                else
                {
                    // Writes only bytes 2 to 11, leaving the checksum bytes for the caller to
                    // fill.
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(LoPhaseDetSense), 0, m_EepromData, LOPHASEDETSENSEINDEX, 2);
                }
            }
        }
        /// <summary>
        /// Maps the 16-byte pots image to a timestamp and six one-byte pot values at offsets 10 to
        /// 15.
        /// </summary>
        private class PotsData : EepromCalData
        {
            public ulong DateTime;
            public byte Mult300MHzAlcPot;
            public byte Ref2400MHzAlcPot;
            public byte Saw600MHzResPot;
            public byte Mod7200MHzAlcPot;
            public byte Lo4800MHzAlcPot;
            public byte Lo2400MHzAlcPot;
            public PotsData(EepromLatch eepromLatch)
                : base(eepromLatch, SECONDLOPOTSEEPROMBYTELEN)
            {
            }
            /// <summary>
            /// Synchronizes the internal EepromData (byte[]) with the external fields (this)
            /// </summary>
            /// <param name="direction">The direction of syncing to be performed.</param>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = System.BitConverter.ToUInt64(m_EepromData, 2); // bytes 0 - 1 is checksum
                    Mult300MHzAlcPot = m_EepromData[MULT300MHZALCINDEX];
                    Ref2400MHzAlcPot = m_EepromData[REF2400MHZALCINDEX];
                    Saw600MHzResPot = m_EepromData[SAW600MHZRESINDEX];
                    Mod7200MHzAlcPot = m_EepromData[MOD7200MHZALCINDEX];
                    Lo4800MHzAlcPot = m_EepromData[LO4800MHZALCINDEX];
                    Lo2400MHzAlcPot = m_EepromData[LO2400MHZALCINDEX];
                }
                else
                {
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    // GetBytes on an Int16 gives two bytes and only the first is copied; on a
                    // little-endian host that first byte is the pot value.
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes((Int16)Mult300MHzAlcPot), 0, m_EepromData, MULT300MHZALCINDEX, 1);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes((Int16)Ref2400MHzAlcPot), 0, m_EepromData, REF2400MHZALCINDEX, 1);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes((Int16)Saw600MHzResPot), 0, m_EepromData, SAW600MHZRESINDEX, 1);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes((Int16)Mod7200MHzAlcPot), 0, m_EepromData, MOD7200MHZALCINDEX, 1);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes((Int16)Lo4800MHzAlcPot), 0, m_EepromData, LO4800MHZALCINDEX, 1);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes((Int16)Lo2400MHzAlcPot), 0, m_EepromData, LO2400MHZALCINDEX, 1);
                }
            }
        }
        /// <summary>
        /// Maps the 51-byte tuning curve image to a timestamp, a valid flag and five 64-bit
        /// coefficient words.
        /// </summary>
        private class TuningCurveData : EepromCalData
        {
            public ulong DateTime;
            public byte ValidCoefficients;
            public ulong CoefficientA;
            public ulong CoefficientB;
            public ulong CoefficientC;
            public ulong CoefficientD;
            public ulong CoefficientE;
            public TuningCurveData(EepromLatch eepromLatch)
                : base(eepromLatch, TUNINGCURVEEEPROMBYTELEN)
            {
            }
            /// <summary>
            /// Synchronizes the internal EepromData (byte[]) with the external fields (this)
            /// </summary>
            /// <param name="direction">The direction of syncing to be performed.</param>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // Each coefficient is read as an 8-byte word starting at its offset, so
                    // consecutive offsets must stay 8 apart.
                    DateTime = System.BitConverter.ToUInt64(m_EepromData, 2); // bytes 0 - 1 is checksum
                    ValidCoefficients = m_EepromData[VALIDCOEFFSINDEX];
                    CoefficientA = System.BitConverter.ToUInt64(m_EepromData, COEFFICIENTAINDEX);
                    CoefficientB = System.BitConverter.ToUInt64(m_EepromData, COEFFICIENTBINDEX);
                    CoefficientC = System.BitConverter.ToUInt64(m_EepromData, COEFFICIENTCINDEX);
                    CoefficientD = System.BitConverter.ToUInt64(m_EepromData, COEFFICIENTDINDEX);
                    CoefficientE = System.BitConverter.ToUInt64(m_EepromData, COEFFICIENTEINDEX);
                }
                else
                {
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    // The valid flag uses the same two-byte GetBytes with a one-byte copy as the
                    // pots, placing the low byte at offset 10 on a little-endian host.
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes((Int16)ValidCoefficients), 0, m_EepromData, VALIDCOEFFSINDEX, 1);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(CoefficientA), 0, m_EepromData, COEFFICIENTAINDEX, 8);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(CoefficientB), 0, m_EepromData, COEFFICIENTBINDEX, 8);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(CoefficientC), 0, m_EepromData, COEFFICIENTCINDEX, 8);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(CoefficientD), 0, m_EepromData, COEFFICIENTDINDEX, 8);
                    System.Buffer.BlockCopy(System.BitConverter.GetBytes(CoefficientE), 0, m_EepromData, COEFFICIENTEINDEX, 8);
                }
            }
        }
        #endregion
    }
}
