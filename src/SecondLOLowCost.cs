/*
 * Second LO variant that has only the 1200 MHz reference and 4800 MHz LO ALC pots. Testpoints and
 * settings for the other multiplier chains return -1 or do nothing, and Bind nulls their latches
 * after the base binding. Init loads the two pot values from the pots EEPROM image. Calibration
 * file 623 reads and writes that 16-byte image, a timestamp and two pot bytes guarded by a
 * byte-swapped checksum, through PotsData. File 614 is passed to the inherited fault-detective
 * routines.
 */
using System;
using System.Text;
using Agilent.Physics.Logging;
using System.Diagnostics;
using Agilent.SAPhysics.AlignData.CalFiles;
using System.Net;
using Agilent.SAPhysics;

namespace HADS
{
    public class SecondLOLowCost : SecondLOPerfP2
    {
        /// <summary>
        /// Diagnostic mux selections passed to ReadDiagADC by the two 1200 MHz testpoints below.
        /// </summary>
        public const int DiagMuxRef1200AlcLatchValue = 0x2;
        public const int DiagMuxRef1200RfLatchValue = 0x3;
        public const int REF1200MHZALCPOTVALUE = 0x2;
        /// <summary>
        /// The pots EEPROM image is 16 bytes. Offsets 11 and 14 hold the 1200 MHz and 4800 MHz pot
        /// bytes; ReadDigitalPotEEPROM and PotsData.Synchronize both rely on these offsets.
        /// </summary>
        private const int SECONDLOPOTSEEPROMBYTELEN = 16;
        private const int REF1200MHZALCINDEX = 11;
        private const int LO4800MHZALCINDEX = 14;

        #region Testpoints

        [AnalogDebugTestpointAttribute("2ndLoRef1200AlcDriveVoltage")]
        public double Ref1200AlcDriveVoltage
        {
            get
            {
                // Uses a fixed scaling of 3.15 rather than the multiplier detector scaling used by
                // the RF detector testpoint.
                return this.ReadDiagADC(
                    DiagMuxRef1200AlcLatchValue,
                    3.15);
            }
        }

        [AnalogDebugTestpointAttribute("2ndLoRef1200RfDetectorVoltage")]
        public double Ref1200RfDetectorVoltage
        {
            get
            {
                return this.ReadDiagADC(
                    DiagMuxRef1200RfLatchValue,
                    DiagMuxMultDetVoltageScaling);
            }
        }

        /// <summary>
        /// This and the following voltage testpoints return -1 without reading any hardware.
        /// </summary>
        [AnalogDebugTestpointAttribute("2ndLo300NltlALCDriveVolts")]
        public override double NLTL300ALCDriveVoltage
        {
            get
            {
                return -1;
            }
        }

        [AnalogDebugTestpointAttribute("2ndLo300NltlRFDetectorVolts")]
        public override double NLTL300RFDetectorVoltage
        {
            get
            {
                return -1;
            }
        }

        [AnalogDebugTestpointAttribute("2ndLo2400RefALCDriveVolts")]
        public override double Ref2400ALCDriveVoltage
        {
            get
            {
                return -1;
            }
        }

        [AnalogDebugTestpointAttribute("2ndLo2400RefRFDetectorVolts")]
        public override double Ref2400RFDetectorVoltage
        {
            get
            {
                return -1;
            }
        }

        [AnalogDebugTestpointAttribute("2ndLo2400LOALCDriveVolts")]
        public override double Lo2400ALCDriveVoltage
        {
            get
            {
                return -1;
            }
        }

        [AnalogDebugTestpointAttribute("2ndLo2400LORFDetectorVolts")]
        public override double Lo2400RFDetectorVoltage
        {
            get
            {
                return -1;
            }
        }

        [AnalogDebugTestpointAttribute("2ndLoDRO4800TuneVolt")]
        public override double DRO4800TuneVoltage
        {
            get
            {
                return -1;
            }
        }

        #endregion

        #region Getter Setter

        public override SecondLO.DROTuneSource DROTuneSelection
        {
            get
            {
                //selects the internal spectrum generator board 
                //logic as the source for the DRO and Mult oven tune voltage

                return SecondLO.DROTuneSource.InternalPLL;
            }
            set
            {
                // don't use the external DRO tuning in Perf.
            }
        }

        /// <summary>
        /// These level and bias properties read as -1 and discard writes. None of them touches a
        /// latch, and Bind leaves the gain and level DAC latches null.
        /// </summary>
        public override int PLLGainDriveLevel
        {
            get
            {
                return -1;
            }
            set
            {
            }
        }

        public override int NLTL300MALCRefVoltValue
        {
            get
            {
                return -1;
            }
            set
            {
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
            }
        }

        public override int Vco2400MAlcRefVoltValue
        {
            get
            {
                return -1;
            }
            set
            {
            }
        }

        #endregion

        #region Bind & Init

        /// <summary>
        /// Nulling happens after base.Bind, so the base binding runs first. Afterwards these fields
        /// are null, and any member that still reads them must be overridden in this class.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            ////Remove the hardware latch
            this.DiagADCChan3Latch = null;

            // Remove 2400M PLL Steering Enable latch
            this.REFDB_2400MPLLSteeringDisableLatch = null;
            
            // Remove PLL Gain Level latch
            this.PLLGainLevelLatch = null;
            
            // Remove the 300MHz NLTL ALC Level DAC latch
            this.REFDB_300MNltlAlcLevelDac = null;
            // Remove the 2400MHz NLTL Bias Level DAC 1 latch
            this.REFDB_2400MNltlLevelDac1 = null;
            // Remove the 2400MHz NLTL Bias Level DAC latch 2
            this.REFDB_2400MNltlLevelDac2 = null;
            // Remove the 2400MHz VCO ALC Level DAC latch
            this.REFDB_2400MVcoLevelDac = null;
        }

        /// <summary>
        /// Runs after base.Init, so the two ALC pot values are the EEPROM readings when Init
        /// returns. Pot index 5 feeds the DRO ALC and index 2 feeds the multiplier ALC.
        /// </summary>
        public override void Init()
        {
            base.Init();
            this.DROALCPotValue = ReadDigitalPotEEPROM(EepromCalDataEnum.LO4800MHzALCPotIndex);
            this.MultALCPotValue = ReadDigitalPotEEPROM(EepromCalDataEnum.REF1200MHzALCPotIndex);
        }

        /// <summary>
        /// Method to read eeprom mapped digital pot values. These potentiometer values store the alc voltage 
        /// of reference and LO multiplier oven ALC voltage info as determined during instrument alignment
        /// 
        /// Calls are to the Eeprom latch, vs M15_POTS_CAL_RECALL. These are supported by the same eset
        /// applied to both latches. But since this model is driven by latches, we access the non-volatile
        /// storage of the POTS file directly, vs the potentiometer latch.
        /// </summary>
        /// <param name="digPotSelection">Defined as 
        /// 2 - REF1200MHzALCPotIndex
        /// 5 - LO4800MHzALCPotIndex </param>
        /// <returns>Specific pots's EEPROM value</returns>
        private int ReadDigitalPotEEPROM(int digPotSelection)
        {
            // A one-byte buffer. For example, selection 5 reads offset 14. Any selection other
            // than the two handled leaves the byte at 0, and the method returns 0.
            byte[] value = new byte[1];

            switch (digPotSelection)
            {
                case EepromCalDataEnum.REF1200MHzALCPotIndex:
                    this.REFDB_PotsAdjustLatch.Get(1, value, REF1200MHZALCINDEX);
                    break;
                case EepromCalDataEnum.LO4800MHzALCPotIndex:
                    this.REFDB_PotsAdjustLatch.Get(1, value, LO4800MHZALCINDEX);
                    break;
            }

            return value[0];
        }

        #endregion

        #region EEPROM Calibration Access Methods        

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // Only file numbers 614 and 623 are handled. Any other number is traced at Information
            // level and otherwise ignored, with no exception.
            switch (fileN)
            {
                case EepromCalDataEnum.FaultDetectiveFileNum:
                    WriteFaultDetectiveData(file, REFDB_FaultDetLatch);
                    break;
                case EepromCalDataEnum.PotsAdjustFileNum:
                    WritePotsAdjust(file);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                case EepromCalDataEnum.FaultDetectiveFileNum:
                    ReadFaultDetectiveData(file, REFDB_FaultDetLatch);
                    break;
                case EepromCalDataEnum.PotsAdjustFileNum:
                    ReadPotsAdjust(file);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information, 
                        String.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported", 
                        fileN));
                    break;
            }
        }

        private void WritePotsAdjust(BasicCalFile file)
        {
            // Exactly seven indices are required. The index check below accepts only 0 through 6,
            // so the expected set is those seven values.
            if (file.Indices == null ||
                file.Indices.Count != 7)
            {
                throw new Exception(
                    String.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable count error",
                    file.FileName));
            }

            // Builds a fresh image; only indices 0, 2 and 5 assign a field.
            PotsData eepromData = new PotsData(REFDB_PotsAdjustLatch);

            double calDataTemp = 0;

            foreach (int selection in file.Indices)
            {
                calDataTemp = file[selection];

                switch (selection)
                {
                    case 0:
                        // Index 0 is the timestamp, converted to a UInt64 before being stored.
                        eepromData.DateTime =
                            (ulong)EepromConverter.ConvertCalDataToEepromData(calDataTemp, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.REF1200MHzALCPotIndex:
                        // The double is truncated to a byte, so 127.9 is stored as 127.
                        eepromData.Ref1200MHzAlcPot = (byte)calDataTemp;
                        break;
                    case EepromCalDataEnum.LO4800MHzALCPotIndex:
                        eepromData.Lo4800MHzAlcPot = (byte)calDataTemp;
                        break;
                    // These pot indices are accepted so the count check passes, but they have no
                    // storage in this image and are dropped.
                    case EepromCalDataEnum.NLTL300MHzALCPotIndex:
                    case EepromCalDataEnum.NLTL2400MHzALCPot1Index:
                    case EepromCalDataEnum.NLTL2400MHzALCPot2Index:
                    case EepromCalDataEnum.LO2400MHzALCPotIndex:
                        break;
                    default:
                        throw new Exception(
                            String.Format(
                            "GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable overflow",
                            file.FileName));
                }
            }

            // The checksum is computed over the assembled image and stored in network (big-endian)
            // byte order. ReadPotsAdjust reverses this before comparing.
            eepromData.CheckSum = IPAddress.HostToNetworkOrder(eepromData.ComputeCheckSum());
            eepromData.Write();
        }

        private void ReadPotsAdjust(BasicCalFile file)
        {
            if (file.Indices == null ||
                file.Indices.Count != 7)
            {
                throw new Exception(
                    String.Format(
                    "GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable count error",
                    file.FileName));
            }

            PotsData eepromData = new PotsData(REFDB_PotsAdjustLatch);
            // The image is read from the latch before any file entry is filled, and a checksum
            // mismatch aborts with no entry changed.
            eepromData.Read();

            if (IPAddress.NetworkToHostOrder(eepromData.CheckSum) != eepromData.ComputeCheckSum())
            {
                throw new Exception(
                   String.Format(
                   "GenovaFrequencyReference::ReadPotsAdjust: {0} Checksum failure",
                   REFDB_PotsAdjustLatch.Name));
            }

            foreach (int selection in file.Indices)
            {
                switch (selection)
                {
                    case 0:
                        file[selection] = EepromConverter.ConvertEepromDataToCalData(eepromData.DateTime);
                        break;
                    case EepromCalDataEnum.REF1200MHzALCPotIndex:
                        file[selection] = (double)eepromData.Ref1200MHzAlcPot;
                        break;
                    case EepromCalDataEnum.LO4800MHzALCPotIndex:
                        file[selection] = (double)eepromData.Lo4800MHzAlcPot;
                        break;
                    // Entries for pots without storage keep whatever value the file already held.
                    case EepromCalDataEnum.NLTL300MHzALCPotIndex:
                    case EepromCalDataEnum.NLTL2400MHzALCPot1Index:
                    case EepromCalDataEnum.NLTL2400MHzALCPot2Index:
                    case EepromCalDataEnum.LO2400MHzALCPotIndex:
                        break;
                    default:
                        throw new Exception(
                            String.Format(
                            "GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable overflow",
                            file.FileName));
                }
            }
        }
        #endregion

        #region Enums                
        /// <summary>
        /// Row indices 1–6 used in the pots calibration file, plus the two calibration file numbers
        /// dispatched by ReadCalFile and WriteCalFile.
        /// </summary>
        private class EepromCalDataEnum
        {
            public const int NLTL300MHzALCPotIndex = 0x1;
            public const int REF1200MHzALCPotIndex = 0x2;
            public const int NLTL2400MHzALCPot1Index = 0x3;
            public const int NLTL2400MHzALCPot2Index = 0x4;
            public const int LO4800MHzALCPotIndex = 0x5;
            public const int LO2400MHzALCPotIndex = 0x6;
            public const int LoPhaseDetSenseIndex = 0x1;
            public const int FaultDetectiveFileNum = 614;
            public const int PotsAdjustFileNum = 623;
        }
        #endregion

        /// <summary>
        /// Field view of the 16-byte pots image: bytes 2–9 hold the timestamp, byte 11 holds the
        /// 1200 MHz pot and byte 14 holds the 4800 MHz pot.
        /// </summary>
        private class PotsData : EepromCalData
        {
            public ulong DateTime;
            public byte Ref1200MHzAlcPot;
            public byte Lo4800MHzAlcPot;


            public PotsData(EepromLatch eepromLatch)
                : base(eepromLatch, SECONDLOPOTSEEPROMBYTELEN)
            {
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // The timestamp uses BitConverter, so it is in host byte order, unlike the
                    // checksum, which is stored swapped.
                    DateTime = BitConverter.ToUInt64(this.m_EepromData, 2);
                    Ref1200MHzAlcPot = this.m_EepromData[REF1200MHZALCINDEX];
                    Lo4800MHzAlcPot = this.m_EepromData[LO4800MHZALCINDEX];
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(this.DateTime), 0, this.m_EepromData, 2, 8);
                    // Each pot is widened to a short and only the first byte of its bytes is
                    // copied. On a little-endian host that byte is the pot value itself.
                    Buffer.BlockCopy(BitConverter.GetBytes((short)Ref1200MHzAlcPot), 0, this.m_EepromData, REF1200MHZALCINDEX, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes((short)Lo4800MHzAlcPot), 0, this.m_EepromData, LO4800MHZALCINDEX, 1);
                }
            }
        }
    }
}
