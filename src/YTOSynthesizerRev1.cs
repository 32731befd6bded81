/*
 * Drives a YTO-based band local oscillator through hardware latches. Bind attaches every latch,
 * the calibration-file handlers, the FracN, the bus controller and the reference signals, and Init
 * then brings up the clocks and the control register, so Bind must come first. Calibration rows
 * arrive through ItemChanged handlers and are stored in private fields.
 * ProgramSegmentControlDevices combines those fields with each LO segment's settings to build the
 * LoopControl and SegmentControl words, and ProgramLOController writes them into the sequencer and
 * waits for lock. Tune wraps a single frequency in a one-point sweep and sends it through the same
 * preview, transition and setup path as a full sweep, while the SRD bias searches step a DAC and
 * read offset-loop IF power.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// This class is the N98xx band LO.
    /// 
    /// The synthesizer is a YTO.
    /// </summary>
    public class YTOSynthesizerRev1 : YTOSynthesizer
    {
        #region Eeprom Calibration Data Class and Field Declaration

        // EEPROM layout: the header/checksum ends where the base class puts the data, and each field is an 8-byte word.
        private const int EEPROMHEADCHKSUMLEN = EepromCalData.CALDATAINDEX;
        /// <summary>
        /// Every EEPROM data word is 8 bytes (sizeof UInt64). Every data offset below is
        /// EEPROMHEADCHKSUMLEN plus whole or partial multiples of this size.
        /// </summary>
        private const int GENSIZELEN = sizeof(UInt64);

        /// <summary>
        /// Row numbers inside the three EEPROM-backed calibration files, plus the file numbers that
        /// WriteCalFile and ReadCalFile switch on. Each group starts again at 1 because row 0 of
        /// every file is the timestamp, handled as case 0 by the read and write methods. The same
        /// number therefore means different rows in different files.
        /// </summary>
        protected class EepromCalDataEnum
        {
            /// <summary>
            /// Main-loop pretune file rows. Rows 1-3 map to MlptDacData fields. Rows 4-6 are
            /// accepted by WriteMLPretuneDacCal and ReadMLPretuneDacCal but are neither stored nor
            /// read back.
            /// </summary>
            public const int MLPTDacSlopeIndex = 1;
            public const int MLPTDacOffsetIndex = 2;
            public const int MLPTDacSenseIndex = 3;
            public const int MLPTDacCoeffaIndex = 4;
            public const int MLPTDacCoeffbIndex = 5;
            public const int MLPTDacCoeffcIndex = 6;
            //
            public const int OLPTDacCoeffaIndex = 1;
            public const int OLPTDacCoeffbIndex = 2;
            public const int OLPTDacCoeffcIndex = 3;
            public const int OLPTDacVCOfreq1Index = 4;
            public const int OLPTDacVCOfreq2Index = 5;
            public const int OLPTDacVCOfreq3Index = 6;
            //
            public const int SRDBiasDacCoeffaIndex = 1;
            public const int SRDBiasDacCoeffbIndex = 2;
            public const int SRDBiasDacCoeffcIndex = 3;
            public const int SRDBiasDacPitIndex = 4;
            public const int SRDBiasDacCenterIndex = 5;
            public const int SRDBiasDacTempIndex = 6;
            public const int SRDBiasDacFreqCenterIndex = 7;
            public const int SRDBiasDacFreq1Index = 8;
            public const int SRDBiasDacFreq2Index = 9;
            public const int SRDBiasDacFreq3Index = 10;
            public const int SRDBiasDacFreqPitIndex = 11;
            //
            public const int SRDBiasDacAdjTempIndex = 1;
            public const int SRDBiasDacAdjDacValIndex = 2;
            public const int SRDBiasDacAdjDacIncIndex = 3;
            public const int SRDBiasDacAdjTuneFreqIndex = 4;
            //
            public const int FaultDetectiveFileNum = 741;
            public const int PretuneDACDefaults = 747;
            public const int VCOPretuneDACDefaults = 749;
            public const int SRDBiasDACDefaults = 755;
        }

        /// <summary>
        /// EEPROM image of the main-loop pretune calibration. It holds a timestamp word followed by
        /// six 8-byte words, MLPTDACBYTELEN bytes in all. Synchronize copies between the byte image
        /// m_EepromData and the typed fields in whichever direction is requested.
        /// </summary>
        private class MlptDacData : EepromCalData
        {
            /// <summary>
            /// Timestamp word stored immediately after the header, at offset EEPROMHEADCHKSUMLEN.
            /// Row 0 of the file maps here.
            /// </summary>
            public UInt64 DateTime;
            public UInt64 DacSlope;
            public UInt64 DacOffset;
            public UInt64 DacSensitivity;
            /// <summary>
            /// WriteMLPretuneDacCal never assigns CoeffA-CoeffC, so a fresh object carries their
            /// default of 0 into the fields-to-bytes direction.
            /// </summary>
            public UInt64 CoeffA;
            public UInt64 CoeffB;
            public UInt64 CoeffC;

            /// <summary>
            /// The size passed to the base fixes the length of the byte image. Every offset
            /// constant used in Synchronize must fall inside it.
            /// </summary>
            public MlptDacData(EepromLatch eepromLatch)
                : base(eepromLatch, MLPTDACBYTELEN)
            {
            }

            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                // BitConverter uses the host's byte order for these words. The only values swapped
                // to network order are the checksum and the SRD temperature, and that swap happens
                // in the Write and Read methods.
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // Reads each word from its fixed offset. The order of these lines does not
                    // matter because each field has its own offset constant.
                    DateTime = BitConverter.ToUInt64(m_EepromData, EEPROMHEADCHKSUMLEN);
                    DacSlope = BitConverter.ToUInt64(m_EepromData, MLPTDACSLOPEINDEX);
                    DacOffset = BitConverter.ToUInt64(m_EepromData, MLPTDACOFFSETINDEX);
                    DacSensitivity = BitConverter.ToUInt64(m_EepromData, MLPTDACSENSEINDEX);
                    CoeffA = BitConverter.ToUInt64(m_EepromData, MLPTDACCOEFFAINDEX);
                    CoeffB = BitConverter.ToUInt64(m_EepromData, MLPTDACCOEFFBINDEX);
                    CoeffC = BitConverter.ToUInt64(m_EepromData, MLPTDACCOEFFCINDEX);
                }
                else
                {
                    // Each field is copied as exactly GENSIZELEN bytes to its offset. Reordering
                    // these lines leaves the image unchanged; changing an offset constant moves
                    // the field.
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, EEPROMHEADCHKSUMLEN, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(DacSlope), 0, m_EepromData, MLPTDACSLOPEINDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(DacOffset), 0, m_EepromData, MLPTDACOFFSETINDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(DacSensitivity), 0, m_EepromData, MLPTDACSENSEINDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoeffA), 0, m_EepromData, MLPTDACCOEFFAINDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoeffB), 0, m_EepromData, MLPTDACCOEFFBINDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoeffC), 0, m_EepromData, MLPTDACCOEFFCINDEX, GENSIZELEN);
                }
            }
        }

        /// <summary>
        /// Header plus seven words. With header length H, the image is H + 56 bytes: the timestamp
        /// at H and the data words at H+8, H+16, up to H+48.
        /// </summary>
        private const int MLPTDACBYTELEN = EEPROMHEADCHKSUMLEN + ((1 + 6) * GENSIZELEN);
        /// <summary>
        /// The slope follows the timestamp word, hence the extra GENSIZELEN, giving offset H+8.
        /// Each later field adds another 8 bytes.
        /// </summary>
        private const int MLPTDACSLOPEINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 0 * GENSIZELEN;
        private const int MLPTDACOFFSETINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 1 * GENSIZELEN;
        private const int MLPTDACSENSEINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 2 * GENSIZELEN;
        private const int MLPTDACCOEFFAINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 3 * GENSIZELEN;
        private const int MLPTDACCOEFFBINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 4 * GENSIZELEN;
        private const int MLPTDACCOEFFCINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 5 * GENSIZELEN;

        /// <summary>
        /// Same layout as MlptDacData (H + 56 bytes). It holds the VCO pretune quadratic
        /// coefficients and three VCO frequencies, and every one of the file's six data rows is
        /// stored.
        /// </summary>
        private class OlptDacData : EepromCalData
        {
            public UInt64 DateTime;
            public UInt64 CoeffA;
            public UInt64 CoeffB;
            public UInt64 CoeffC;
            public UInt64 Freq1;
            public UInt64 Freq2;
            public UInt64 Freq3;

            public OlptDacData(EepromLatch eepromLatch)
                : base(eepromLatch, OLPTDACBYTELEN)
            {
            }

            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                // Fields are decoded in place from m_EepromData. The base class owns the buffer
                // and its checksum.
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, EEPROMHEADCHKSUMLEN);
                    CoeffA = BitConverter.ToUInt64(m_EepromData, OLPTDACCOEFFAINDEX);
                    CoeffB = BitConverter.ToUInt64(m_EepromData, OLPTDACCOEFFBINDEX);
                    CoeffC = BitConverter.ToUInt64(m_EepromData, OLPTDACCOEFFCINDEX);
                    Freq1 = BitConverter.ToUInt64(m_EepromData, OLPTDACFREQ1INDEX);
                    Freq2 = BitConverter.ToUInt64(m_EepromData, OLPTDACFREQ2INDEX);
                    Freq3 = BitConverter.ToUInt64(m_EepromData, OLPTDACFREQ3INDEX);
                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, EEPROMHEADCHKSUMLEN, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoeffA), 0, m_EepromData, OLPTDACCOEFFAINDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoeffB), 0, m_EepromData, OLPTDACCOEFFBINDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoeffC), 0, m_EepromData, OLPTDACCOEFFCINDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(Freq1), 0, m_EepromData, OLPTDACFREQ1INDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(Freq2), 0, m_EepromData, OLPTDACFREQ2INDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(Freq3), 0, m_EepromData, OLPTDACFREQ3INDEX, GENSIZELEN);
                }
            }
        }

        /// <summary>
        /// Offsets H+8 through H+48 in steps of 8, the same as the main-loop layout, so both images
        /// have the same length.
        /// </summary>
        private const int OLPTDACBYTELEN = EEPROMHEADCHKSUMLEN + ((1 + 6) * GENSIZELEN);
        private const int OLPTDACCOEFFAINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 0 * GENSIZELEN;
        private const int OLPTDACCOEFFBINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 1 * GENSIZELEN;
        private const int OLPTDACCOEFFCINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 2 * GENSIZELEN;
        private const int OLPTDACFREQ1INDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 3 * GENSIZELEN;
        private const int OLPTDACFREQ2INDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 4 * GENSIZELEN;
        private const int OLPTDACFREQ3INDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 5 * GENSIZELEN;

        /// <summary>
        /// EEPROM image of the SRD bias defaults, with mixed field widths. It holds three
        /// coefficient words, two single-byte DAC values, a 16-bit temperature and five frequency
        /// words. With header length H the fields sit at H+8, H+16, H+24, H+32, H+33, H+34, H+36,
        /// H+44, H+52, H+60 and H+68, for H+76 bytes in all.
        /// </summary>
        private class SrdDefaultData : EepromCalData
        {
            public UInt64 DateTime;
            public UInt64 CoeffA;
            public UInt64 CoeffB;
            public UInt64 CoeffC;
            /// <summary>
            /// DacPit and DacCenter are single bytes. After them the layout no longer falls on
            /// 8-byte boundaries.
            /// </summary>
            public byte DacPit;
            public byte DacCenter;
            /// <summary>
            /// Holds the temperature in hundredths of a degree as a signed value already in network
            /// byte order. WriteSRDBiasDacDefaults and ReadSRDBiasDacDefaults do the scaling and
            /// the swap; Synchronize copies the raw bits.
            /// </summary>
            public ushort ExecTemp;
            public UInt64 FreqCenter;
            public UInt64 Freq1;
            public UInt64 Freq2;
            public UInt64 Freq3;
            public UInt64 FreqPit;

            public SrdDefaultData(EepromLatch eepromLatch)
                : base(eepromLatch, SRDBIASDEFBYTELEN)
            {
            }

            public override void Synchronize(EepromCalDataSyncOptions syncDirection)
            {
                if (syncDirection == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DateTime = BitConverter.ToUInt64(m_EepromData, EEPROMHEADCHKSUMLEN);
                    CoeffA = BitConverter.ToUInt64(m_EepromData, SRDBIASCOEFFAINDEX);
                    CoeffB = BitConverter.ToUInt64(m_EepromData, SRDBIASCOEFFBINDEX);
                    CoeffC = BitConverter.ToUInt64(m_EepromData, SRDBIASCOEFFCINDEX);
                    // Single-byte fields are indexed directly. BitConverter is only used for
                    // multi-byte values.
                    DacPit = m_EepromData[SRDBIASDACPITINDEX];
                    DacCenter = m_EepromData[SRDBIASDACCENTERINDEX];
                    ExecTemp = BitConverter.ToUInt16(m_EepromData, SRDBIASTEMPINDEX);
                    FreqCenter = BitConverter.ToUInt64(m_EepromData, SRDBIASFREQCENTINDEX);
                    Freq1 = BitConverter.ToUInt64(m_EepromData, SRDBIASFREQ1INDEX);
                    Freq2 = BitConverter.ToUInt64(m_EepromData, SRDBIASFREQ2INDEX);
                    Freq3 = BitConverter.ToUInt64(m_EepromData, SRDBIASFREQ3INDEX);
                    FreqPit = BitConverter.ToUInt64(m_EepromData, SRDBIASFREQPITINDEX);

                }
                else
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, EEPROMHEADCHKSUMLEN, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoeffA), 0, m_EepromData, SRDBIASCOEFFAINDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoeffB), 0, m_EepromData, SRDBIASCOEFFBINDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(CoeffC), 0, m_EepromData, SRDBIASCOEFFCINDEX, GENSIZELEN);
                    m_EepromData[SRDBIASDACPITINDEX] = DacPit;
                    m_EepromData[SRDBIASDACCENTERINDEX] = DacCenter;
                    // The length is the 2 bytes of a ushort rather than GENSIZELEN, so the copy
                    // fills exactly the slot between DacCenter and FreqCenter.
                    Buffer.BlockCopy(BitConverter.GetBytes(ExecTemp), 0, m_EepromData, SRDBIASTEMPINDEX, BitConverter.GetBytes(ExecTemp).Length);
                    Buffer.BlockCopy(BitConverter.GetBytes(FreqCenter), 0, m_EepromData, SRDBIASFREQCENTINDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(Freq1), 0, m_EepromData, SRDBIASFREQ1INDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(Freq2), 0, m_EepromData, SRDBIASFREQ2INDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(Freq3), 0, m_EepromData, SRDBIASFREQ3INDEX, GENSIZELEN);
                    Buffer.BlockCopy(BitConverter.GetBytes(FreqPit), 0, m_EepromData, SRDBIASFREQPITINDEX, GENSIZELEN);
                }
            }
        }

        /// <summary>
        /// The total length comes from the last field's offset rather than from a word count,
        /// because the byte and 16-bit fields make the layout uneven. Adding a field after FreqPit
        /// requires changing this line.
        /// </summary>
        private const int SRDBIASDEFBYTELEN = SRDBIASFREQPITINDEX + GENSIZELEN;
        private const int SRDBIASCOEFFAINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 0 * GENSIZELEN;
        private const int SRDBIASCOEFFBINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 1 * GENSIZELEN;
        private const int SRDBIASCOEFFCINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 2 * GENSIZELEN;
        /// <summary>
        /// DacPit, DacCenter and the temperature share the fourth data word's space at +0, +1 and
        /// +2..+3. FreqCenter therefore starts at H+36, not on an 8-byte step from H.
        /// </summary>
        private const int SRDBIASDACPITINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 3 * GENSIZELEN;
        private const int SRDBIASDACCENTERINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 3 * GENSIZELEN + 1;
        private const int SRDBIASTEMPINDEX = EEPROMHEADCHKSUMLEN + GENSIZELEN + 3 * GENSIZELEN + 2;
        private const int SRDBIASFREQCENTINDEX = SRDBIASTEMPINDEX + 2;
        private const int SRDBIASFREQ1INDEX = SRDBIASFREQCENTINDEX + GENSIZELEN;
        private const int SRDBIASFREQ2INDEX = SRDBIASFREQ1INDEX + GENSIZELEN;
        private const int SRDBIASFREQ3INDEX = SRDBIASFREQ2INDEX + GENSIZELEN;
        private const int SRDBIASFREQPITINDEX = SRDBIASFREQ3INDEX + GENSIZELEN;


        #endregion

        #region Enumerations

        /// <summary>
        /// Register values, masks, table indices and FPGA version thresholds, grouped into one
        /// int-backed enum and cast to a number wherever they are used. Many members share a value
        /// (SSM_Enabled and MainPretuneDacCtrlFracN are both 0), which C# allows. Only the numeric
        /// value matters, never the member name.
        /// </summary>
        protected enum LOControlValues : int
        {
            SSM_Enabled = 0,
            SSM_Reset = 1,
            SuccessfulLockCount = 2,

            MainPretuneDacCtrlFracN = 0x00,
            MainPretuneDacCtrlOffset = 0x01,
            SSM_State_Delay = 10,

            LOGateMode = 1,
            NonGateMode = 0,

            PrestoRst = 0x01,
            PrestoRun = 0x00,

            MaxDCMWaitSec = 1,

            /// <summary>
            /// Five rows of pretune settling data. The five row indices below select SLN, SLW, DLN,
            /// DLW and the alignment row used after direct DAC writes.
            /// </summary>
            PretuneDACTableCount = 5,
            /// <summary>
            /// 24 load-timer entries: four LO modes, times three offsets (0, +4, +8), doubled for
            /// SweepAccuracyMode. LoadTimerIndex builds the index.
            /// </summary>
            LoadTimerTableCount = 2 * 3 * 2 * 2,
            PretuneDACTableSLNIndex = 0,
            PretuneDACTableSLWIndex = 1,
            PretuneDACTableDLNIndex = 2,
            PretuneDACTableDLWIndex = 3,
            PretuneDACTableAlignIndex = 4,
            /// <summary>
            /// Row indices in the YTOLODelayCompScaleFactor file: row 0 is the gated DAC limit in
            /// volts and row 1 is the scale factor.
            /// </summary>
            GatedLODelayCompDacLimitIndex = 0,
            DelayCompScaleIndex = 1,
            SrdBiasDacCenterIndex = 1,
            DumpLoUnlockStateIndex = 2,
            Switch4800MHzRefIndex = 4,
            EnableNoiseFilterIndex = 5,
            EnableIntSwpDcIndex = 6,
            EngageIntSwpDcEnableIndex = 7,
            EnablePhaseAccumulatorPresetIndex = 8,

            /// <summary>
            /// Bits 8 and 9 of LOStatus. Init busy-waits until both read 0.
            /// </summary>
            DCMLockBitsMask = 0x300,

            /// <summary>
            /// Number of seconds OLIFVoltage keeps sampling before it throws.
            /// </summary>
            MaxOLIFPwrStableWait = 5,

            // Looking for these bits to be false
            MainLoopLockMask = 0x00020008,
            OffsetLoopLockMask = 0x00000032,
            OffsetLoopLocked = 0,

            /// <summary>
            /// The one masked status bit that must be set for WaitForLock to count a sample as
            /// locked.
            /// </summary>
            LOLocked = 0x00020000,
            /// <summary>
            /// When this bit reads clear, InitializeFullSweep repeatedly tunes near the first
            /// band's top until it sets.
            /// </summary>
            NFDividerStatus = 0x00010000,
            BandEdgeOffset = 200,

            SegmentModeSwept = 0,
            SegmentModeStepped = 1,
            SegmentModeZeroSpan = 3,

            SyncModeAuto = 0,
            SyncModeSync = 1,
            SyncModeDitherReset = 2,
            SyncModeIntSwp = 3,
            Dac8BitDefault = 0x80,

            /// <summary>
            /// Main-loop gain codes returned by getMainLoopGain. Any mode not listed gets the SLW
            /// value.
            /// </summary>
            MainLoopGainSLN = 57,
            MainLoopGainSLW = 51,
            MainLoopGainDLN = 187,
            MainLoopGainDLW = 253,
            /// <summary>
            /// Offset-loop gain codes chosen by OffsetLoopGain from the segment's offset frequency.
            /// Init code is separate.
            /// </summary>
            OffsetLoopGain4500 = 8,
            OffsetLoopGain5000 = 14,
            OffsetLoopGain7000 = 13,
            OffsetLoopGainAbove = 12,
            OffsetLoopGainInit = 11,
            OLGainPLLIntShort = 0,

            MLIFFilterOff = 0,
            MLIFFilterMask = 3,
            /// <summary>
            /// SegmentControl.RefSelect is written as this base minus the segment's RefSelect, then
            /// masked to 3 bits.
            /// </summary>
            RefSelectDivideBase = 9,
            LoopCtrlSingle = 0,
            LoopCtrlDouble = 1,
            MinRefPhaseShiftCtrl = 0,
            /// <summary>
            /// Valid RefPhaseShiftCtrl counts. Writing 0xFF turns the feature off, as Init does.
            /// </summary>
            MaxRefPhaseShiftCtrl = 159,
            DisableRefPhaseShiftCtrl = 0xFF,
            /// <summary>
            /// The SRD bias DAC is 8-bit: 0..255 with mid-scale 128. SRDBiasDACValue and the search
            /// methods keep values within this range.
            /// </summary>
            SrdBiasDacMid = 128,
            SrdBiasDacMax = 255,
            SrdBiasDacMin = 0,


            /// <summary>
            /// Row numbers of the YTOLOUnlockTimers file, matched by YTOLOUnlockTimersRowChanged.
            /// </summary>
            UnlockTimerIndex = 1,
            SLNCycleSlipTimerIndex = 2,
            SLWCycleSlipTimerIndex = 3,
            DLNCycleSlipTimerIndex = 4,
            DLWCycleSlipTimerIndex = 5,
            /// <summary>
            /// Unlock and cycle-slip timer counts saturate at this 24-bit maximum.
            /// </summary>
            Max24BitValue = 0xFFFFFF,

            /// <summary>
            /// Divisor applied to FracN start word times slope in ZeroMLIntegratorVoltage, exposed
            /// as MLPretuneSlopeDivisor.
            /// </summary>
            MLPreTuneSlopeDiv = 4096,
            /// <summary>
            /// The main-loop pretune DAC is 14-bit. Estimates outside 0..0x3FFF fall back to
            /// MLPreTuneDACMid (0x2000).
            /// </summary>
            MLPreTuneDACMax = 0x3FFF,
            MLPreTuneDACMid = 0x2000,
            /// <summary>
            /// DeltaOffset gain in counts per volt. Integrator errors larger than
            /// MLPreTuneJumpStepThrehold (10 V) use 50; smaller errors use 10.
            /// </summary>
            MLPreTuneVoltJumpFactr = 50,
            MLPreTuneVoltStepFactr = 10,
            MLPreTuneJumpStepThrehold = 10,
            /// <summary>
            /// ZeroMLIntegratorVoltage throws if it needs more than this many corrections.
            /// </summary>
            MLPreTuneLoopMax = 200,
            /// <summary>
            /// Extra divisor applied to the slope in ComputeMLPretuneDACVal.
            /// </summary>
            DLMLPreTuneSlopeScale = 64,

            PretuneLPFNarrow = 1,
            PretuneLPFWide = 2,

            /// <summary>
            /// 12-bit delay-compensation and VCO pretune DAC: 4096 counts with mid-scale 2048.
            /// Results are clamped to 0..4095.
            /// </summary>
            DelayCompDacRes = 4096,
            DelayCompDacMid = 2048,

            OffsetLoopAttenInit = 15,
            OffsetLoopFilterBandInit = 7,

            VCOAutoDuneDisabled = 0,
            VCOAutoTuneEnabled = 1,

            OL_IF1_LPF_1_4GHz = 1,
            OL_IF1_LPF_3_8GHz = 0,

            /// <summary>
            /// The load timer latch is 16-bit. Counts larger than this are clamped.
            /// </summary>
            MaxLoadTimerValue = 0xFFFF,
            /// <summary>
            /// Init writes the same values as literals to the PLL counter and direct-control
            /// latches.
            /// </summary>
            PLLACountInit = 0x08,
            PLLBCountInit = 0x16,
            PLLRefCountInit = 0x60,
            PLLFunctionInit = 0x400022,
            /// <summary>
            /// FPGA version thresholds compared with FPGAVersion to enable features or refuse old
            /// builds. Versions at or above FirstP2Version are tested against the ...P2Version
            /// thresholds, and lower versions against the ...P1Version ones.
            /// </summary>
            AutoLockStatusVersion = 0x17,
            LockTimerOldClockVersion = 0x1E,
            LockTimerNewClockVersion = 0x240,
            FirstP2Version = 0x125,
            RemappedPrestoResetP1Version = 0x28,
            RemappedPrestoResetP2Version = 0x128,
            StopFreqHoldWorksP1Version = 0x2D,
            StopFreqHoldWorksP2Version = 0x12D,
            IntSwpDcIsolatesFracN = 0x134,
            PrestoPhasePresetVersion = 0x238,
            /// <summary>
            /// LOControl masks. Init keeps only NoiseEnable and AnalogMUX (InitMask).
            /// ProgramLOController clears INT_SWP_DCEnable, INT_SWP_DC, VCOAutoPretuneEnable,
            /// DelayDACControlSelect and ML_AutoLockEnable (SetupMask). EnableSSM compares the
            /// TestMask bits against SetMask.
            /// </summary>
            LOControlInitMask = 0x7180,
            LOControlSetupMask = 0x10838,
            LOControlSSMEnableTestMask = 0x2860F,
            LOControlSSMEnableSetMask = 0x20200,

            /// <summary>
            /// VCOx2Atten computes 30 minus VCOx2AttenSlope times the VCO frequency, clamps the
            /// result to 0..15 and returns its inverse.
            /// </summary>
            VCOx2AttenPoint = 30,
            VCOx2AttenMax = 15,
            VCOx2AttenMin = 0,
        }


        /// <summary>
        /// Constants that define some of the strobe bit positions for the LO.
        /// </summary>
        public enum StrobeValues : int
        {
            /// <summary>
            /// ProgramLOController pulses Strobe_SCL_SCD_Latch and then Strobe_SCL_RAM_Write once
            /// per segment. It pulses Strobe_Start_Counter after writing 0 to StartCountLatch.
            /// </summary>
            Strobe_SCL_RAM_Write = 1,
            Strobe_SCL_RAM_Read = 0x2,
            Strobe_SCL_SCD_Latch = 0x4,
            Strobe_Start_Counter = 0x8
        }

        //
        // Analog MUX Channels
        //
        private enum AnalogMUXChannel : int
        {
            /// <summary>
            /// Channel numbers written to ControlAnalogMUXChannel before reading
            /// AnalogMUXInputToAdc. Declaration order gives the values 0 through 7.
            /// </summary>
            OffsetLoopIFPower = 0, //for os only
            OffsetLoopIntVoltage,  //for os only
            OffsetLoopPretuneVoltage, //for os only
            OffsetLoopPFDVoltage,  //for os only
            Sampler2NegativeDetector,
            Sampler2PositiveDetector,
            Sampler1NegativeDetector,
            Sampler1PositiveDetector,
        }

        private enum ADCValues : int
        {
            /// <summary>
            /// 12-bit ADC. ConvertAdc maps 4096 counts onto ADCRefVoltage (2.5 V).
            /// </summary>
            ADCCountRange = 4096,
            /// <summary>
            /// Returned by AnalogMuxAdcReading when the MUX select or the read throws. It lies
            /// outside 0..4095 and cannot be confused with a real count.
            /// </summary>
            ErrRtrn = 0x7fff,
        }

        /// <summary>
        /// Bit positions shared by the interrupt status, enable and clear latches. Bit 0 is the SRQ
        /// enable: InterruptEnableMask adds it and InterruptClear strips it.
        /// </summary>
        public class LOInterrupts
        {  // MSB last bitfield
            public const int SRQEnable = 0x1;
            public const int OffsetPDStatusOK = 0x2;
            public const int LockErrorTrue = 0x4;
            public const int MLCycleSlipTrue = 0x8;
            public const int LOReadyTrue = 0x10;
            public const int MainPDStatusOK = 0x20;
            public const int FailToLockErrorTrue = 0x40;
            public const int OLCycleSlipTrue = 0x80;
            public const int DCM50MHzPSError = 0x100;
            public const int DCM10MHzX5Error = 0x200;
            public const int RelockTrue = 0x400;
            public const int Error100MHz = 0x800;
            public const int FailToLockRelockTrue = 0x1000;
        }
        #endregion


        #region Constants

        protected const double LargeResistance = 1.0e6;
        /// <summary>
        /// VCO attenuation slope, 80 per 6000 MHz. At 1.5 GHz the product is 20.
        /// </summary>
        private const double VCOx2AttenSlope = 80.0 / 6000.0e6;

        // This can be refined into it's own class if needed
        private const double ADCMinVoltage = 0.0;
        /// <summary>
        /// Full-scale ADC voltage used by ConvertAdc.
        /// </summary>
        private const double ADCRefVoltage = 2.5;

        /// <summary>
        /// Start frequency passed to the FracN InitForRole call in Init.
        /// </summary>
        private const double InitialStartFreq = 4e9;

        /// <summary>
        /// YTOwait serves as the minimum LoadTimer for segments with dither reset, as the sweep
        /// time of zero-width transitions, and as the shortest wait after programming the
        /// controller.
        /// </summary>
        private const double YTOwait = 1.5e-3;

        // YTO.  The YTO ref max input freq is 148 MHz.
        // The Ref4800MHzOff delay is just the difference between the Ref4800On and Ref100MHzOnly delays.
        //   Measured values were 0.130 and 0.117.
        private const double Ref4800MHzOnSettle = 3e-3;
        /// <summary>
        /// RefSigSetupDelay returns Ref4800MHzOnSettle or Ref4800MHzOffSettle depending on which
        /// way it switched the 4800 MHz reference.
        /// </summary>
        private const double Ref4800MHzOffSettle = 1e-3;

        /// <summary>
        /// Load time given to the first dual-loop segment after a single-loop one when
        /// SweepAccuracyMode is off.
        /// </summary>
        private const double VCOwaitValue = 0.05;

        /// <summary>
        /// WaitForLock polls for at most this long in LockWaitPeriod steps: 1.0 / 1e-4 = 10000
        /// polls.
        /// </summary>
        private const double ProgramLOControllerLockWait = 1.0;
        private const double ProgramLOControllerDebugWait = 60.0;
        private const double LockWaitPeriod = 1e-4;
        private const double InitFullSweepDelay = 500e-6;
        /// <summary>
        /// PretuneDacWait timeout, and the minimum first wait between pretune voltage reads.
        /// </summary>
        private const double MLPtDacTimeout = 0.5;
        private const double MLPtDacReadWait = 0.005;
        /// <summary>
        /// Pre-sweep times longer than 100 µs get a fixed 100-count unlock mask. Shorter times are
        /// converted at SweepStartUnlockMaskCountClockRate.
        /// </summary>
        private const double MaxSweepStartUnlockDelay = 1e-4;
        private const double SweepStartUnlockMaskCountClockRate = 1.0e6;    // from spec page 17
        /// <summary>
        /// Settling time after each SRD bias DAC step, before the IF power is read.
        /// </summary>
        private const double SRDBiasDacWait = .025;
        /// <summary>
        /// SRDBiasDACPeakNext accepts a later peak only if it is less than 0.1 V below the first
        /// peak.
        /// </summary>
        private const double NextPeakThreshold = 0.1;

        private const double OLIFADCWait = 10e-6; // Wait 10us between OL IF power readings
        /// <summary>
        /// OLIFVoltage accepts a reading once it differs from the previous one by less than 5 mV.
        /// </summary>
        private const double OLIFPwrThrehold = 0.005;

        //
        // Phase shift shift feature:
        //   Phase shift control values go from 0 to 159.  The min and max shifts are
        //   -5.0 and 95.0 ns.  With the PLL locked at P1, a phase shift -5.5 will take
        //   165 loops to hit.
        //
        private const double RefPhaseShiftMin = -5e-9;
        private const double RefPhaseShiftMax = 95e-9;
        /// <summary>
        /// Count = time × slope + offset. 95 ns gives 151.05 + 7.95 = 159, and -5 ns gives -7.95 +
        /// 7.95 = 0.
        /// </summary>
        private const double RefPhaseShiftTimeToCountSlope = 1.59e9;    //Equal to (159 - 0) / (95ns - -5ns)
        private const double RefPhaseShiftTimeToCountOfst = 7.95; //Equal to 159 - (95e-9 * 1.59e9);

        //Main Loop Lock Speed up search range
        private const double MainLoopDeltaVoltageThreshold = 2.5;
        private const double MainLoopIntegratorDeltaVoltageThreshold = 0.1;

        // Main Coil
        private const double MainCoilResistance = 0.541; //Ohms
        private const double MainCoilConversion = 60.0; //Amps per volt - Pretune DAC
        // for DLW Sweep Rate Delay compensation
        private const double MainCoilInductance = 0.047; //Henrys
        /// <summary>
        /// ComputeDelayCompensation multiplies sweep-induced current slew by MainCoilInductance /
        /// MainCoilDampingResistance and by SummingNodeVoltageGain to get a voltage.
        /// </summary>
        private const double MainCoilDampingResistance = 250.0; //Ohms
        private const double SummingNodeVoltageGain = 308.51851851851853; //1+Rsum/Rmix at DLW 474.0/1.536;

        private const double DelayCompDACVoltRange = 13.3;  //Due to output amplifier
        /// <summary>
        /// The offset is half the range, so a zero compensation voltage lands at mid-scale: 6.65 /
        /// 13.3 × 4096 = 2048.
        /// </summary>
        private const double DelayCompDACVoltOffset = 6.65; //Due to output amplifier

        /// <summary>
        /// DelayCompScaleRowChanged clamps the scale factor into 0.8..1.2.
        /// </summary>
        private const double MaxDelayCompScaleValue = 1.2;
        private const double MinDelayCompScaleValue = 0.8;
        private const double VCOPretuneDACVoltRange = 10.0; //Due to output amplifier

        /// <summary>
        /// Sentinel meaning "no valid reading". It is used before the first sample and whenever the
        /// offset loop is unlocked. Pit searches use its absolute value, 99.99, as the worst
        /// possible level.
        /// </summary>
        private const double OLIFVoltInit = -99.99;
        private const double SlowLoadTimerClockRate = 1e6; // manual says 1MHz
        /// <summary>
        /// LoadTimerClockRate chooses between these two rates based on FPGA version and sync mode.
        /// </summary>
        private const double FastLoadTimerClockRate = 50e6;

        private const double VCOMinFreq = 1.14e9;
        private const double VCOMaxFreq = 2.3e9;

        /// <summary>
        /// Becomes 50 counts with the 1 MHz clock, or 2500 counts with the 50 MHz clock, when a
        /// segment is programmed directly.
        /// </summary>
        private const double ManualLoadTimerValue = 50e-6; // Value for LoadTimer when not in SSM, should be less than 52us

        // MLIF Spur Effects
        private const double MLIFSpurFreq = 3.3333333333e7;
        private const double MLIFSpurSpan = 2e6;
        #endregion


        #region LO Control and Status Latches

        // LO Control & Status
        public Latch SafeStateLatch;
        /// <summary>
        /// EEPROM latches for the fault detective file and the three calibration images built by
        /// MlptDacData, OlptDacData and SrdDefaultData.
        /// </summary>
        public EepromLatch LoFaultDetLatch;
        public EepromLatch MLPTDacCalLatch;
        public EepromLatch OLPTDacCalLatch;
        public EepromLatch SRDBiasDacDefLatch;
        /// <summary>
        /// Interrupt status, SRQ status, enable and clear registers, reached through
        /// InterruptRegister, SRQStatus, InterruptEnableMask and InterruptClear.
        /// </summary>
        public Latch InterruptsStatusLatch;
        public Latch SRQ_StatusLatch;
        public Latch InterruptsEnableLatch;
        public Latch SRQ_EnableLatch;
        public Latch InterruptsClearLatch;
        /// <summary>
        /// 32-bit lock and DCM status read through LOStatus.
        /// </summary>
        public Latch StatusLatch;

        // ADC values
        public Latch AdcTemperature;
        public Latch AdcMainLoopPreTuneVoltage;
        /// <summary>
        /// Shared ADC input behind the analog MUX. It is only read through AnalogMuxAdcReading,
        /// which keeps the channel select and the read together under the mutex.
        /// </summary>
        public Latch AnalogMUXInputToAdc;
        public Latch AdcMainLoopIntegratorVoltage;
        public Latch AdcVcoPowerDetector;
        public Latch AdcVcoX2PowerDetector;
        public Latch AdcMainCoilSenseVoltage;
        public Latch AdcMainLoopIFPowerDetector;

        /// <summary>
        /// StrobeLatch takes StrobeValues pulses. StartCountLatch is zeroed before each
        /// Strobe_Start_Counter pulse.
        /// </summary>
        public Latch StrobeLatch;
        public Latch StartCountLatch;

        //PLL and Loop Control
        public Latch ControlLatch;
        /// <summary>
        /// DisableSSM writes 1 here and treats a reading of 1 as already disabled. EnableSSM works
        /// through ControlLatch instead.
        /// </summary>
        public Latch ControlSSM;

        //Analog MUX
        public Latch ControlAnalogMUXChannel;

        public Latch StepRateCountLatch;
        public Latch StepCountLatch;    // Needed for 5us sweeps
        public Latch StepStrobeCountLatch;
        /// <summary>
        /// The pretune offset and slope feed the main-loop pretune DAC. DelayCompensationLatch
        /// carries the VCO pretune value for dual-loop segments and the sweep delay compensation
        /// for single-loop ones.
        /// </summary>
        public Latch PretuneOffsetLatch;
        public Latch PretuneSlopeLatch;
        public Latch DelayCompensationLatch;
        public Latch MainLoopGainControl;
        public Latch OffsetLoopGainControl;
        public Latch OffsetLoopPllIntShort;
        public Latch LoopControlLatch;
        public Latch LoopCtrlPretuneLPF;

        //Various counters
        public Latch SegmentControlLatch;
        /// <summary>
        /// Per-segment counters written by ProgramSegmentControlDevices before each RAM write.
        /// </summary>
        public Latch SweepDelayCounterLatch;
        public Latch LoadTimerCountLatch;
        public Latch CycleSlipTimerCountLatch;
        public Latch UnlockTimerLatch;
        /// <summary>
        /// PLL counters. SetADF4113NCount writes B = N / 16 and A = N % 16.
        /// </summary>
        public Latch PLL_DirectControl;
        public Latch PLL_ACounter;
        public Latch PLL_BCounter;
        /// <summary>
        /// 0xFF disables the reference phase shift.
        /// </summary>
        public Latch RefPhaseShiftCtrl;
        public Latch Debug;
        public Latch PostSweepDelayCounterLatch;

        // DC bias levels
        public Latch MainLoopLockAngleDAC;
        public Latch OffsetLoopLockAngleDAC;
        public Latch SRDBiasDAC;
        public Latch MainLoopPhaseDetGainDAC;
        public Latch SkipIntSwpCountLatch;
        /// <summary>
        /// Read back by MLPretuneDAC and by the traces in ZeroMLIntegratorVoltage.
        /// </summary>
        public Latch PretuneDACRead;

        // Latch used only under JTAG simulation
        public Latch SweepStartUnlockMaskCounter;
        /// <summary>
        /// ResetStartCounter reads ScntrValue and pulses SegmentAdvanceStrobe.
        /// ProgramSegmentControlDevices sets SweepStartUnlockMaskCounter, and ProgramLOController
        /// sets GateRetraceDelayCount.
        /// </summary>
        public Latch ScntrValue;
        public Latch SSMState;
        public Latch SegmentAdvanceStrobe;
        public Latch GateRetraceDelayCount;

        public EepromLatch LoJTAGioPort;  // used fo LO firmware update control

        /// <summary>
        /// Reads as 0 when unbound. WaitForLock then reports lock without polling.
        /// </summary>
        public Latch SynthesizerFpgaCodeRev;
        #endregion

        #region PostTune Variables

        // Alignment Files (use values instead of cal file method)
        private BasicCalFile.ItemChangedEventHandler m_LockAngleDACs = null;

        /// <summary>
        /// Each handler delegate is kept so Shutdown and SetupAlignmentEventHandler can detach
        /// exactly the delegate that was attached. A null field means it was never attached.
        /// </summary>
        private BasicCalFile.ItemChangedEventHandler m_PhaseDetGainDAC = null;
        private BasicCalFile.ItemChangedEventHandler m_PretuneDAC = null;
        private BasicCalFile.ItemChangedEventHandler m_PretuneDACDef = null;
        private BasicCalFile.ItemChangedEventHandler m_YTOPrestoSigmaDeltaOrder = null;
        private BasicCalFile.ItemChangedEventHandler m_VCOPretuneDAC = null;
        private BasicCalFile.ItemChangedEventHandler m_VCOPretuneDACDef = null;
        private BasicCalFile.ItemChangedEventHandler m_SRDBiasDACAlign = null;
        private BasicCalFile.ItemChangedEventHandler m_SRDBiasDACDef = null;
        private BasicCalFile.ItemChangedEventHandler m_SRDBiasCenter = null;
        private BasicCalFile.ItemChangedEventHandler m_UnlockTimers = null;
        private BasicCalFile.ItemChangedEventHandler m_PretuneDACSettle = null;
        private BasicCalFile.ItemChangedEventHandler m_DelayCompScale = null;
        private BasicCalFile.ItemChangedEventHandler m_LoadTimerTimes = null;

        /// <summary>
        /// FracN synthesizer for this LO. It may be null, and every use checks for that.
        /// </summary>
        private IFracN m_FracN;
        /// <summary>
        /// Bus controller used for queued writes, I/O waits, JTAG update and the SRQ event. When it
        /// is null, timed sleeps are used instead.
        /// </summary>
        private ILBControl m_BusCtrl;
        private EventHandler m_EventHandler;
        private HWCapabilitiesContainer m_hwCapability = null;
        /// <summary>
        /// Interrupt enable mask without the SRQ bit, as last set through InterruptEnableMask.
        /// </summary>
        private ushort m_SRQnMask = 0;
        /// <summary>
        /// Cached FPGA version. 0 means not yet read, or read from an unbound latch.
        /// </summary>
        private ushort m_FpgaVersion = 0;
        /// <summary>
        /// Limit on how far the delay compensation DAC may be from mid-scale, in counts, before a
        /// full-gate DataAcq segment writes it.
        /// </summary>
        private short m_GatedLODelayCompDacLimit;
        /// <summary>
        /// When true, the next dual-loop programming waits for VCO power-up. Single-loop segment
        /// programming sets it true again.
        /// </summary>
        private bool m_VCOpowerUpWait = true;
        /// <summary>
        /// True when any segment in the table uses dual loop. Set by AdjustLOSegmentDependencies
        /// and acted on by RefSigSetupDelay.
        /// </summary>
        private bool m_4800MHzRefRequired = false;
        /// <summary>
        /// A non-negative value is a fixed SRD bias DAC setting. A negative value
        /// (SrdBiasDacFreqSetting, -1) makes SRDBiasDACValue compute the bias from coefficients. It
        /// starts at 0x80, so a fixed mid value is used until OffsetLoopRestore runs.
        /// </summary>
        private int m_SrdBiasDacSetVal = 0x80;
        /// <summary>
        /// Mid-scale SRD bias. Row 5 of the SRD bias files replaces it, and Init writes it to the
        /// DAC.
        /// </summary>
        private int m_SrdBiasDacMidVal = 0x80;
        /// <summary>
        /// Main-loop pretune calibration from rows 1-3 of the pretune file: slope, offset and
        /// sensitivity.
        /// </summary>
        private double m_PretuneDacSlope = 0.0;
        private double m_PretuneDacOffset = 0.0;
        /// <summary>
        /// Current main-loop pretune offset written by DirectSetMLPretuneDAC.
        /// ZeroMLIntegratorVoltage leaves it at its converged value.
        /// </summary>
        private int m_iPretuneOffset = 0;
        /// <summary>
        /// Sigma-delta order written to m_FracN.DitherRun at the end of each programming pass.
        /// </summary>
        private int m_YTOSigmaDeltaOrder = 1;
        private int m_YTOSigmaDeltaOrderDegrade = 0;
        private double m_PretuneDacSensitivity = 0.0;
        /// <summary>
        /// Delay compensation scale, clamped to 0.8..1.2 on load.
        /// </summary>
        private double m_DelayCompScaleFactor = 1.0;
        /// <summary>
        /// VCO pretune quadratic coefficients used by ComputeVCOPretuneDAC.
        /// </summary>
        private double m_VcoPtDacCoeffA = 0.0;
        private double m_VcoPtDacCoeffB = 0.0;
        private double m_VcoPtDacCoeffC = 0.0;
        /// <summary>
        /// SRD bias quadratic coefficients in offset frequency. When all three are zero,
        /// SRDBiasDACValue uses the mid value.
        /// </summary>
        private double m_SrdBiasDacCoeffA = 0.0;
        private double m_SrdBiasDacCoeffB = 0.0;
        private double m_SrdBiasDacCoeffC = 0.0;
        /// <summary>
        /// Timer counts already converted to ticks by YTOLOUnlockTimersRowChanged.
        /// </summary>
        private uint m_UnlockTimerCount = 0;
        private uint m_SLNCycleSlipTimerCount = 0;
        private uint m_SLWCycleSlipTimerCount = 0;
        private uint m_DLNCycleSlipTimerCount = 0;
        private uint m_DLWCycleSlipTimerCount = 0;
        /// <summary>
        /// Fallback SRD bias used when the quadratic result falls outside 0..255.
        /// </summary>
        private int m_SrdBiasDacPit = 0;
        /// <summary>
        /// m_UseSrdBiasCenter is the working flag. The Save copy holds the configured value so
        /// OffsetLoopRestore can restore it after OffsetLoopTuneAndLock clears the working flag.
        /// </summary>
        private bool m_UseSrdBiasCenter = false;
        private bool m_UseSrdBiasCenterSave = false;
        /// <summary>
        /// Option flags from rows 4, 2, 5, 6 and 8 of the YTOLODualLoopEnable file, in declaration
        /// order.
        /// </summary>
        private bool m_Switch4800MHzReference = true;
        private bool m_DumpStateOnLoUnlock = false;
        private bool m_EnableNoiseFilter = true;
        private bool m_EnableIntSwpDc = true;
        private bool m_EnablePhaseAccumPreset = true;
        /// <summary>
        /// Pretune settling tables indexed SLN, SLW, DLN, DLW, alignment. The delay is the wait
        /// between reads, and VoltDiff is the tolerance that counts as settled.
        /// </summary>
        private double[] m_MainLoopPtDacDelay = new double[5];
        private double[] m_MainLoopPtDacVoltDiff = new double[5];
        /// <summary>
        /// Minimum load times indexed by LoadTimerIndex.
        /// </summary>
        private double[] m_LoadTimerArray = new double[2*3*2*2];
        private SignalConnection m_Ref100MHzClock;
        private SignalConnection m_Ref4800MHzClock;
        private SignalConnection m_SynthLODrive;
        private GenovaFrequencyReference m_FreqRef;
        /// <summary>
        /// Default lock angle and phase-detector gain DAC values. Calibration rows replace them,
        /// and segment spur data can override them per segment.
        /// </summary>
        private byte m_MainLoopLockAngle = 0x80;
        private byte m_OfstLoopLockAngle = 0x80;
        private byte m_MainLoopPhaseDetGain_DLW = 0x80;
        private byte m_MainLoopPhaseDetGain_DLN = 0x80;

        // Offset loop filter band selection per loop control bandwidth
        private uint[] OffsetBPFControl = new uint[] { 3, 6, 5, 7 };

        // Support for SMA control so that sweep is not interrupted and no duplication of code from
        // AutoTune, Source-corrected (Nitro), and user calls
        private System.Threading.Mutex m_MUXlock = new System.Threading.Mutex();
        #endregion



        #region Construction

        /// <summary>
        /// Creates the YTO LO.
        /// </summary>
        public YTOSynthesizerRev1(): base()
        {
            // Takes the shared status reporter. All hardware is attached later in Bind.
            m_StatusReporter = global::StatusReporter.Instance;
        }
        #endregion

        #region Diagnostic Functions
        //Pretune Main Loop DAC
        /// <summary>
        /// Reads from the Pretune DAC (Main Loop).  Writing is performed when the latch is bound.
        /// </summary>
        public override short MLPretuneDAC
        {
            get
            {
                ushort readBack = 0;

                PretuneDACRead.Get(ref readBack);

                // Reinterprets the 16-bit readback as signed, so values 0x8000 and above come back
                // negative.
                return (short) readBack;
            }
        }

        //Temperature in C
        [AnalogDebugTestpoint("YTOLOTemperature")]
        public double Temperature
        {
            get
            {
                // With a 1 Ω input and 1 MΩ ground and offset paths, ConvertAdc returns almost the
                // raw ADC voltage. Dividing by 0.01 scales it: reading 1000 → 0.610 V → about
                // 61.0.
                return (ConvertAdc(AdcReading(AdcTemperature), 1, 1e6, 1e6, 0) / 0.01);
            }
        }

        //Voltage of Pretune Loop
        [AnalogDebugTestpoint("YTOLOMainLoopPretuneVoltage")]
        public double MLPreTuneVoltage
        {
            get
            {
                // Example: reading 2048 gives 1.25 V at the ADC. parR is about 2.401 Ω, so the
                // result is 1.25 / 2.401 × 10 ≈ 5.21 V.
                return (ConvertAdc(AdcReading(AdcMainLoopPreTuneVoltage), VCOPretuneDACVoltRange, 3.16, 10e6, 0));
            }
        }

        //Voltage of Integrator of the Offset Loop
        [AnalogDebugTestpoint("YTOLOOffsetLoopIntegratorVoltage")]
        public double OLIntegratorVoltage
        {
            get
            {
                // Read through the analog MUX, so this takes m_MUXlock. The 5 V offset source
                // moves the zero-volt point up the ADC scale.
                return (ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.OffsetLoopIntVoltage), 16.2, 1.96, 5.11, 5.0));
            }
        }

        //Voltage of Integrator of Main Loop
        [AnalogDebugTestpoint("YTOLOMainLoopIntegratorVoltage")]
        public double MLIntegratorVoltage
        {
            get
            {
                // The offset path to 10 V puts 0 V at about 2101 counts. Mid-scale 2048 reads
                // about -0.41 V.
                return (ConvertAdc(AdcReading(AdcMainLoopIntegratorVoltage), 17.8, 1.78, 11.0, 10.0));
            }
        }

        //VCO Power
        [AnalogDebugTestpoint("YTOLOVCOPower")]
        public double VCOPower
        {
            get
            {
                // Same near-unity conversion as Temperature, without the final scaling.
                return (ConvertAdc(AdcReading(AdcVcoPowerDetector), 1, 1e6, 1e6, 0));
            }
        }

        //VCO Power with X2
        [AnalogDebugTestpoint("YTOLOVCOX2Power")]
        public double VCOX2Power
        {
            get
            {
                return (ConvertAdc(AdcReading(AdcVcoX2PowerDetector), 1, 1e6, 1e6, 0));
            }
        }

        //
        // Offset loop pretune voltage
        //
        [AnalogDebugTestpoint("YTOLOOffsetLoopPretuneVoltage")]
        public double OLPreTuneVoltage
        {
            get
            {
                // Through the MUX with 9.09 Ω in and 1 Ω to ground and no offset, so the ADC
                // voltage is multiplied by about 10.09.
                return (ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.OffsetLoopPretuneVoltage), 9.09, 1, 1e6, 0));
            }
        }

        //
        // Main coil sense voltage
        //
        [AnalogDebugTestpoint("YTOLOMainCoilSenseVoltage")]
        public double MainCoilSenseVoltage
        {
            get
            {
                // Offset path to 15 V, so 0 V sits above the bottom of the ADC scale.
                return (ConvertAdc(AdcReading(AdcMainCoilSenseVoltage), 11.0, 7.5, 12.1, 15.0));
            }
        }

        //
        // Diagnostics methods
        //
        [AnalogDebugTestpoint("YTOLOMainLoopIFPower")]
        public double MLIFPower
        {
            get
            {
                return (ConvertAdc(AdcReading(AdcMainLoopIFPowerDetector), 1, 1e6, 1e6, 0));
            }
        }

        [AnalogDebugTestpoint("YTOLOOffsetLoopIFPower")]
        public double OLIFPower
        {
            get
            {
                // Raw ADC voltage through the MUX. OLIFVoltage repeats this read until it is
                // stable.
                return (ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.OffsetLoopIFPower), 1, 1e6, 1e6, 0));
            }
        }

        [AnalogDebugTestpoint("YTOLOOffsetLoopPFDVoltage")]
        public double OLPFDVoltage
        {
            get
            {
                // Same resistor network and offset as OLIntegratorVoltage, on another MUX channel.
                return (ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.OffsetLoopPFDVoltage), 16.2, 1.96, 5.11, 5.0));
            }
        }

        [AnalogDebugTestpoint("YTOLOSampler2Positive")]
        public double Sampler2Positive
        {
            get
            {
                // SamplerPositiveRaw is virtual, so a derived class can change the raw conversion.
                // The quadratic correction is applied here.
                double Pwr = SamplerPositiveRaw((uint)AnalogMUXChannel.Sampler2PositiveDetector);
                return -0.01352 * Pwr * Pwr + 1.043952 * Pwr + 0.074495;
            }
        }

        [AnalogDebugTestpoint("YTOLOSampler2Negative")]
        public double Sampler2Negative
        {
            get
            {
                // Equal 100 Ω resistors with a 5 V offset reduce the conversion to Vin = 3V - 5.
                // Mid-scale 1.25 V therefore gives -1.25 V before the quadratic correction.
                double volts = ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.Sampler2NegativeDetector), 100, 100, 100, 5.0);
                return 0.01366 * volts * volts + 1.048833 * volts + 0.166553;
            }
        }

        [AnalogDebugTestpoint("YTOLOSampler1Positive")]
        public double Sampler1Positive
        {
            get
            {
                // Same conversion and correction as Sampler2Positive, on the sampler 1 channel.
                double volts = SamplerPositiveRaw((uint)AnalogMUXChannel.Sampler1PositiveDetector);
                return -0.01352 * volts * volts + 1.043952 * volts + 0.074495;
            }
        }

        [AnalogDebugTestpoint("YTOLOSampler1Negative")]
        public double Sampler1Negative
        {
            get
            {
                double volts = ConvertAdc(AnalogMuxAdcReading((uint)AnalogMUXChannel.Sampler1NegativeDetector), 100, 100, 100, 5.0);
                return 0.01366 * volts * volts + 1.048833 * volts + 0.166553;
            }
        }

        #endregion

        #region Properties Declaration

        /// <summary>
        /// Mid Range DAC value for the SRD tuning module
        /// </summary>
        public override int SrdBiasDacMidRange
        {
            // Row 5 of the SRD bias files replaces this value. Init writes it to the DAC as the
            // starting bias.
            get { return m_SrdBiasDacMidVal; }
        }

        /// <summary>
        /// Returns the minimum SRD Bias DAC count
        /// </summary>
        public override uint SrdBiasDacMinCount
        {
            get { return (uint)LOControlValues.SrdBiasDacMin; }
        }

        /// <summary>
        /// Returns the maximum SRD Bias DAC count
        /// </summary>
        public override uint SrdBiasDacMaxCount
        {
            get { return (uint)LOControlValues.SrdBiasDacMax; }
        }

        /// <summary>
        /// Returns the SRD Bias DAC count corresponding to Static Operating Frequency.
        /// </summary>
        public override int SrdBiasDacFreqSetting
        {
            // -1 is not a DAC value. Assigning it to SrdBiasDac switches SRDBiasDACValue to the
            // coefficient formula.
            get { return -1; }
        }

        /// <summary>
        /// Divisor applied to the main loop pretune slope
        /// </summary>
        public override int MLPretuneSlopeDivisor
        {
            // Used in ZeroMLIntegratorVoltage to scale the FracN start word by the slope.
            get { return (int)LOControlValues.MLPreTuneSlopeDiv; }
        }

        /// <summary>
        /// Returns the version of the FPGA Control Code
        /// </summary>
        public override ushort ControlCodeVersion
        {
            get
            {
                ushort retVal = 0;

                // An unbound latch leaves 0. FPGAVersion then keeps re-reading, and WaitForLock
                // skips polling.
                if (SynthesizerFpgaCodeRev.Bound)
                {
                    SynthesizerFpgaCodeRev.Get(ref retVal);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Interrupt enable mask.  The SRQ enable bit is set whenever any interrupt is enabled.
        /// </summary>
        protected ushort InterruptEnableMask
        {
            get { return m_SRQnMask; }
            set
            {
                // SRQ is disabled first, and this setter never turns it back on. The stored mask
                // drops bit 0, and bit 0 is added to the written value only when other bits
                // remain. For example, 0x44 stores 0x44 and writes 0x45, while 0 or 1 writes 0.
                SRQ_EnableLatch.Set((ushort)0);
                ushort mask = m_SRQnMask = (ushort)(value & ~LOInterrupts.SRQEnable);
                if (mask != 0)
                {
                    mask |= LOInterrupts.SRQEnable;
                }
                InterruptsEnableLatch.Set(mask);
            }
        }

        protected ushort InterruptRegister
        {
            get
            {
                ushort retVal = 0;
                InterruptsStatusLatch.Get(ref retVal);
                return retVal;
            }
        }

        protected ushort SRQStatus
        {
            get
            {
                ushort retVal = 0;
                SRQ_StatusLatch.Get(ref retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Clears the given interrupt bits.  Zero clears all pending interrupts.
        /// </summary>
        protected ushort InterruptClear
        {
            set
            {
                // Bit 0 is never cleared here. A request of 0 or 1 expands to every pending bit
                // read from InterruptRegister. If nothing is pending, nothing is written.
                value = (ushort)(value & ~LOInterrupts.SRQEnable);
                if (value == 0)
                {
                    value = (ushort)(InterruptRegister & ~LOInterrupts.SRQEnable);
                }
                if (value != 0)
                {
                    InterruptsClearLatch.Set(value);
                }
            }
        }

        protected ushort FPGAVersion
        {
            get
            {
                // Cached after the first nonzero read. While the latch reads 0, every access reads
                // it again.
                if (m_FpgaVersion == 0)
                {
                    m_FpgaVersion = ControlCodeVersion;
                }
                return m_FpgaVersion;
            }
        }

        /// <summary>
        /// Fixed scale factors used by ComputeVCOPretuneDAC and CalculateTuneVoltage.
        /// </summary>
        private double VCOPretuneDACScale
        {
            get { return 2.3348837209302324; }
        }

        private double VCOPretuneVoltScale1
        {
            get { return 10004.7; }
        }

        private double VCOPretuneVoltScale2
        {
            get { return 10202.800000000001; }
        }

        /// <summary>
        /// Setting -1 (SrdBiasDacFreqSetting) selects formula mode in SRDBiasDACValue. Any value 0
        /// or more is used as a fixed DAC value.
        /// </summary>
        private int SrdBiasDac
        {
            get { return m_SrdBiasDacSetVal; }
            set { m_SrdBiasDacSetVal = value; }
        }

        private uint LOStatus
        {
            get
            {
                uint retVal = 0;
                StatusLatch.Get(ref retVal);
                return retVal;
            }
        }

        /// <summary>
        /// Reads the offset loop IF power until two consecutive readings agree.
        /// </summary>
        private double OLIFVoltage
        {
            get
            {
                double lastVolts;
                // Starting from the -99.99 sentinel forces at least two reads before a match,
                // unless the first reading is itself near -99.99.
                double volts = OLIFVoltInit;
                DelayTimer timeOut = new DelayTimer((int)LOControlValues.MaxOLIFPwrStableWait);

                do
                {
                    lastVolts = volts;
                    volts = OLIFPower;
                    // Two consecutive readings within 5 mV end the loop, and the newer reading is
                    // returned.
                    if (Math.Abs(volts - lastVolts) < OLIFPwrThrehold)
                    {
                        return volts;
                    }
                    // Waits 10 µs between reads. After MaxOLIFPwrStableWait seconds the getter
                    // throws instead of returning a noisy value.
                    SystemTimer.Tarry(OLIFADCWait);
                }
                while (!timeOut.DelayDone());

                throw new Exception("YTOSynthesizerRev1::OLIFVoltage() ADC readings unstable");
            }
        }

        private LODataAcqSegment FirstDataAcqLoSegment
        {
            get
            {
                LODataAcqSegment retVal = null;
                // Returns the first DataAcq segment of the current page, or null if the page has
                // none.
                for (int i = 0; i < LOSegments.CurrentPage.Count; i++)
                {
                    retVal = LOSegments.CurrentPage[i];
                    if (retVal.SegmentType == SegmentType.DataAcq)
                    {
                        break;
                    }
                    retVal = null;
                }
                return retVal;
            }
        }

        private uint OffsetLoopLockStatus
        {
            get
            {
                uint stat;
                // A zero status on the first read is confirmed by a second read 100 µs later, and
                // that second value is returned. A nonzero first read is returned at once, so 0
                // means no error bits on two reads in a row.
                if ((stat = LOStatus & (uint)LOControlValues.OffsetLoopLockMask) == 0)
                {
                    SystemTimer.Tarry(LockWaitPeriod);
                    stat = LOStatus & (uint)LOControlValues.OffsetLoopLockMask;
                }
                return stat;
            }
        }

        /// <summary>
        /// Switches the 4800 MHz reference as required and returns the settling time needed.
        /// </summary>
        private double RefSigSetupDelay
        {
            get
            {
                double delay = 0.0;

                // This getter has side effects: reading it switches the 4800 MHz reference. With
                // switching enabled, the reference follows m_4800MHzRefRequired. The getter
                // returns 3 ms after turning it on, 1 ms after turning it off, and 0 if no change
                // was needed.
                if (m_Switch4800MHzReference)
                {
                    if (m_Ref4800MHzClock != null && m_Ref4800MHzClock.SignalOn != m_4800MHzRefRequired)
                    {
                        if (m_4800MHzRefRequired)
                        {
                            delay = Ref4800MHzOnSettle;
                            m_Ref4800MHzClock.SignalOn = true;
                        }
                        else
                        {
                            delay = Ref4800MHzOffSettle;
                            m_Ref4800MHzClock.SignalOn = false;
                        }
                    }
                }
                else if (m_Ref4800MHzClock != null && !m_Ref4800MHzClock.SignalOn)
                {
                    // With switching disabled the reference is only ever turned on. The 3 ms
                    // settle applies only if it was found off.
                    delay = Ref4800MHzOnSettle;
                    m_Ref4800MHzClock.SignalOn = true;
                }

                return delay;
            }
        }
        #endregion


        #region YTOSynthesizer interface Methods

        public override void Bind(HardwareManager hwMgr)
        {
            // The shared static is pointed at this instance before base.Bind runs.
            Synthesizer.thisLO = this;
            base.Bind(hwMgr);

            // Every latch is bound here. Later code calls Set and Get without checking Bound,
            // except for SynthesizerFpgaCodeRev and LoJTAGioPort.
            SynthesizerFpgaCodeRev.Bind(hwMgr);
            LoJTAGioPort.Bind(hwMgr);

            SafeStateLatch.Bind(hwMgr);
            LoFaultDetLatch.Bind(hwMgr);
            MLPTDacCalLatch.Bind(hwMgr);
            OLPTDacCalLatch.Bind(hwMgr);
            SRDBiasDacDefLatch.Bind(hwMgr);
            InterruptsStatusLatch.Bind(hwMgr);
            SRQ_StatusLatch.Bind(hwMgr);
            InterruptsEnableLatch.Bind(hwMgr);
            SRQ_EnableLatch.Bind(hwMgr);
            InterruptsClearLatch.Bind(hwMgr);
            StatusLatch.Bind(hwMgr);

            AdcTemperature.Bind(hwMgr);
            AdcMainLoopPreTuneVoltage.Bind(hwMgr);
            AnalogMUXInputToAdc.Bind(hwMgr);
            AdcMainLoopIntegratorVoltage.Bind(hwMgr);
            AdcVcoPowerDetector.Bind(hwMgr);
            AdcVcoX2PowerDetector.Bind(hwMgr);
            AdcMainCoilSenseVoltage.Bind(hwMgr);
            AdcMainLoopIFPowerDetector.Bind(hwMgr);

            StrobeLatch.Bind(hwMgr);
            StartCountLatch.Bind(hwMgr);

            ControlLatch.Bind(hwMgr);
            ControlSSM.Bind(hwMgr);

            ControlAnalogMUXChannel.Bind(hwMgr);

            StepRateCountLatch.Bind(hwMgr);
            StepCountLatch.Bind(hwMgr);     // Used in programming 5us sweeps
            StepStrobeCountLatch.Bind(hwMgr);
            PretuneOffsetLatch.Bind(hwMgr);
            PretuneSlopeLatch.Bind(hwMgr);
            DelayCompensationLatch.Bind(hwMgr);
            MainLoopGainControl.Bind(hwMgr);
            OffsetLoopGainControl.Bind(hwMgr);
            OffsetLoopPllIntShort.Bind(hwMgr);
            LoopControlLatch.Bind(hwMgr);
            LoopCtrlPretuneLPF.Bind(hwMgr);

            SegmentControlLatch.Bind(hwMgr);
            SweepDelayCounterLatch.Bind(hwMgr);
            LoadTimerCountLatch.Bind(hwMgr);
            CycleSlipTimerCountLatch.Bind(hwMgr);
            UnlockTimerLatch.Bind(hwMgr);
            PLL_DirectControl.Bind(hwMgr);
            PLL_ACounter.Bind(hwMgr);
            PLL_BCounter.Bind(hwMgr);
            RefPhaseShiftCtrl.Bind(hwMgr);
            Debug.Bind(hwMgr);
            PostSweepDelayCounterLatch.Bind(hwMgr);

            MainLoopLockAngleDAC.Bind(hwMgr);
            OffsetLoopLockAngleDAC.Bind(hwMgr);
            SRDBiasDAC.Bind(hwMgr);
            MainLoopPhaseDetGainDAC.Bind(hwMgr);
            SkipIntSwpCountLatch.Bind(hwMgr);
            PretuneDACRead.Bind(hwMgr);

            // Latch used only under JTAG simulation  
            SweepStartUnlockMaskCounter.Bind(hwMgr);
            ScntrValue.Bind(hwMgr);
            SSMState.Bind(hwMgr);
            SegmentAdvanceStrobe.Bind(hwMgr);
            GateRetraceDelayCount.Bind(hwMgr);

            // Alignment Files
            BasicCalFile file;
            // Handlers are attached only for files the factory returns. Each delegate is kept in a
            // field so Shutdown can remove that exact delegate. PretuneDACRowChanged,
            // VCOPretuneDACRowChanged and SRDBiasDACRowChanged are also attached to alignment
            // files by SetupAlignmentEventHandler.
            file = AlignDataFactory.Instance.GetCalFile("YTOLOLockAngleDACs") as BasicCalFile;
            if (file != null)
                { file.ItemChanged += m_LockAngleDACs = new BasicCalFile.ItemChangedEventHandler(LockAngleDACsRowChanged); }

            file = AlignDataFactory.Instance.GetCalFile("YTOLOPhaseDetGainDAC") as BasicCalFile;
            if (file != null)
                { file.ItemChanged += m_PhaseDetGainDAC = new BasicCalFile.ItemChangedEventHandler(PhaseDetGainDACRowChanged); }

            file = AlignDataFactory.Instance.GetCalFile("YTOPrestoSigmaDeltaOrder") as BasicCalFile;
            if (file != null)
                { file.ItemChanged += m_YTOPrestoSigmaDeltaOrder = new BasicCalFile.ItemChangedEventHandler(YTOPrestoSigmaDeltaOrderRowChanged); }

            file = AlignDataFactory.Instance.GetCalFile("YTOLOPretuneDACDefaults") as BasicCalFile;
            if (file != null)
                { file.ItemChanged += m_PretuneDACDef = new BasicCalFile.ItemChangedEventHandler(PretuneDACRowChanged); }

            file = AlignDataFactory.Instance.GetCalFile("YTOLOVCOPretuneDACDefaults") as BasicCalFile;
            if (file != null)
                { file.ItemChanged += m_VCOPretuneDACDef = new BasicCalFile.ItemChangedEventHandler(VCOPretuneDACRowChanged); }

            file = AlignDataFactory.Instance.GetCalFile("YTOLOSRDBiasDACDefaults") as BasicCalFile;
            if (file != null)
                { file.ItemChanged += m_SRDBiasDACDef = new BasicCalFile.ItemChangedEventHandler(SRDBiasDACRowChanged); }

            // This file's rows are the option flags decoded by YTOLOConfigOptionsRowChanged. Its
            // delegate is held in m_SRDBiasCenter.
            file = AlignDataFactory.Instance.GetCalFile("YTOLODualLoopEnable") as BasicCalFile;
            if (file != null)
                { file.ItemChanged += m_SRDBiasCenter = new BasicCalFile.ItemChangedEventHandler(YTOLOConfigOptionsRowChanged); }

            file = AlignDataFactory.Instance.GetCalFile("YTOLOUnlockTimers") as BasicCalFile;
            if (file != null)
                { file.ItemChanged += m_UnlockTimers = new BasicCalFile.ItemChangedEventHandler(YTOLOUnlockTimersRowChanged); }

            file = AlignDataFactory.Instance.GetCalFile("YTOLOPretuneDACSettling") as BasicCalFile;
            if (file != null)
                { file.ItemChanged += m_PretuneDACSettle = new BasicCalFile.ItemChangedEventHandler(PretuneDACSettlingRowChanged); }

            file = AlignDataFactory.Instance.GetCalFile("YTOLODelayCompScaleFactor") as BasicCalFile;
            if (file != null)
                { file.ItemChanged += m_DelayCompScale = new BasicCalFile.ItemChangedEventHandler(DelayCompScaleRowChanged); }

            file = AlignDataFactory.Instance.GetCalFile("YTOLOLoadTimerTimes") as BasicCalFile;
            if (file != null)
                { file.ItemChanged += m_LoadTimerTimes = new BasicCalFile.ItemChangedEventHandler(LoadTimerTimesRowChanged); }


            m_hwCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

            StringBuilder tempstring = new StringBuilder();
            tempstring.Append("LOFracN_");
            tempstring.Append(Suffix);
            // The FracN is looked up by the name LOFracN_ plus this LO's Suffix. The direct cast
            // throws if the object is another type; a missing object leaves m_FracN null.
            m_FracN = (IFracN)hwMgr.GetHardware(tempstring.ToString());

            // The `as` cast leaves m_BusCtrl null if the controller is missing. The SRQ hookup and
            // every buffered-write path then fall back.
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            if (m_BusCtrl != null)
            {
                // SRQ interrupts from the bus controller go to StatusInterrupt. The delegate is
                // kept so Shutdown can remove it.
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);
            }

            // Signals are optional at bind time. Init throws if the 100 MHz clock or the LO drive
            // is missing.
            m_Ref100MHzClock = hwMgr.GetHardware("Ref100MHzYTOSynth") as SignalConnection;
            m_Ref4800MHzClock = hwMgr.GetHardware("Ref4800MHzToLO") as SignalConnection;
            m_SynthLODrive = hwMgr.GetHardware("SynthLODrive") as SignalConnection;
            m_FreqRef = hwMgr.GetHardware("FrequencyReference") as GenovaFrequencyReference;
        }

        public override void Init()
        {
            // While reporting is suppressed, ProgramSegmentPage makes a single attempt and does
            // not throw on unlock. Reporting is re-enabled near the end of Init.
            SuppressUnlockReporting = true;

            // The safe-state latch is cleared before base initialisation.
            SafeStateLatch.Set((byte)0);

            base.Init();

            if (m_hwCapability != null)
            {
                m_hwCapability.AddLOCapabilities(Name, LOCapabilityContainer);
            }


            // SRQ is held off during bring-up.
            SRQ_EnableLatch.Set((ushort)0);

            // First thing to do is turn on the x50 clock that controls the LO
            // DCM lock to 10MHz that the LO depends on.
            if (m_Ref100MHzClock != null)
                m_Ref100MHzClock.SignalOn = true;
            else
                { throw new Exception("YTOSynthesizerRev1::Init() Missing 100 MHz clock"); }

            // The 4800 MHz reference is optional and starts on. RefSigSetupDelay switches it later
            // as segments require.
            if (m_Ref4800MHzClock != null)
                m_Ref4800MHzClock.SignalOn = true;
            if (m_SynthLODrive != null)
                m_SynthLODrive.SignalOn = true;
            else
                { throw new Exception("YTOSynthesizerRev1::Init() Missing LO Drive from SAFE"); }


            // The first read here also caches FPGAVersion for the version checks below.
            ushort LOFpgaVersion = FPGAVersion;

            // Real hardware older than AutoLockStatusVersion is refused. Simulated hardware skips
            // this check.
            if (((ushort)LOControlValues.AutoLockStatusVersion > LOFpgaVersion) && (false == SimulatedHardware))
                { throw new Exception("YTOSynthesizerRev1::Init() LO FPGA must be updated to 00.00.01.07 or later"); }

            // real time control register value prior to any changes
            LOControl ctrlReg = new LOControl();
            // Starts from the live register, then clears everything except NoiseEnable and
            // AnalogMUX (LOControlInitMask). Only bits 0..18 survive the round trip through
            // LOControl.
            ctrlReg.LatchValue = (uint)ControlLatch.Value;

            // clear out all of the controls that will be set in this method
            ctrlReg.LatchValue &= (uint)LOControlValues.LOControlInitMask;


            //Turn DCM on and leave Offset Ref Divider OUT of reset to block
            //SCL initialization glitches
            ctrlReg.DCM_Enable = 1;
            // SSMMode 1 is the state EnableSSM clears. RefDividerSyncReset and DCM_Enable are the
            // bits EnableSSM expects to find set.
            ctrlReg.SSMMode = 1;
            ctrlReg.RefDividerSyncReset = 1;
            // The PrestoReset was remapped to be a 2-bit field between 1.2 and 1.5.
            // Setting the low bit was equivalent to a PrestoReset.
            if (((((uint)LOControlValues.RemappedPrestoResetP1Version > LOFpgaVersion)) || (((uint)LOControlValues.FirstP2Version <= LOFpgaVersion) && ((uint)LOControlValues.RemappedPrestoResetP2Version > LOFpgaVersion))))
                ctrlReg.NoiseEnable = 0x1;
            else
                ctrlReg.PrestoReset = 1;
            // Older builds (below RemappedPrestoResetP1Version, or P2 builds below
            // RemappedPrestoResetP2Version) use the low NoiseEnable bit as the reset; newer builds
            // use PrestoReset. The reset is asserted with this write and released once the DCM has
            // locked.
            ControlLatch.Set(ctrlReg.LatchValue);

            // Allow DCM to lock after out of reset
            // Wait until PS50 and PS10X5 are locked or a timeout occurs
            DelayTimer TimeOut = new DelayTimer((int)LOControlValues.MaxDCMWaitSec);
            // Busy-polls LOStatus until bits 8 and 9 clear. If MaxDCMWaitSec (1 s) passes first,
            // Init throws with the reset still asserted.
            while ((LOStatus & (uint)LOControlValues.DCMLockBitsMask) != 0)
            {
                if (TimeOut.DelayDone())
                    { throw new Exception("YTOSynthesizerRev1::Init() DCM Unlock Error"); }
            }

            // Same version test as above, now releasing the reset bit.
            if (((((uint)LOControlValues.RemappedPrestoResetP1Version > LOFpgaVersion)) || (((uint)LOControlValues.FirstP2Version <= LOFpgaVersion) && ((uint)LOControlValues.RemappedPrestoResetP2Version > LOFpgaVersion))))
                ctrlReg.NoiseEnable = 0;
            else
                ctrlReg.PrestoReset = 0;
            ControlLatch.Set(ctrlReg.LatchValue);

            // Unlock errors interrupt the LO if they occur for longer than this amount
            UnlockTimerLatch.Set(m_UnlockTimerCount);

            // Turn off the PRS feature.
            RefPhaseShiftCtrl.Set((byte)0xff);

            //Setup latches with default values
            StepCountLatch.Set((ushort)0);


            // Calibrated defaults are written now. ProgramSegmentControlDevices later rewrites
            // them per segment only when spur data or the LO mode calls for another value.
            MainLoopLockAngleDAC.Set(m_MainLoopLockAngle);
            OffsetLoopLockAngleDAC.Set(m_OfstLoopLockAngle);
            MainLoopPhaseDetGainDAC.Set(m_MainLoopPhaseDetGain_DLW);
            // The SRD DAC starts at the calibrated mid value, which is 128 unless row 5 changed
            // it.
            SRDBiasDAC.Set((byte)SrdBiasDacMidRange);

            SegmentControl segCtrl = new YTOSynthesizerRev1.SegmentControl();

            // Written raw. Segments later write 9 minus their RefSelect, so 7 matches a segment
            // RefSelect of 2.
            segCtrl.RefSelect = 7;

            SegmentControlLatch.Set(segCtrl.LatchValue);

            //Various values
            LoopControl ctrlLoop = new YTOSynthesizerRev1.LoopControl();

            ctrlLoop.OffsetFilterBand = (byte)LOControlValues.OffsetLoopFilterBandInit;
            ctrlLoop.PretuneLPFctrl = (byte)LOControlValues.PretuneLPFNarrow;
            ctrlLoop.ML_LoopPolarity = 1;
            ctrlLoop.OL_LoopPolarity = 1;
            ctrlLoop.OL_IF_Filter = 1;
            ctrlLoop.OL_Atten = (byte)LOControlValues.OffsetLoopAttenInit;
            ctrlLoop.OL_IF1_LPF_Select = 0;

            // With these fields the word is 0x7B80F: band 7, narrow pretune filter, both loop
            // polarities, OL IF filter 1 and attenuation 15.
            LoopControlLatch.Set(ctrlLoop.LatchValue);

            PostSweepDelayCounterLatch.Set(0u);

            PLL_ACounter.Set((ushort)0x08);
            PLL_BCounter.Set((ushort)0x16);
            // Two writes to the same latch in this order: PLLRefCountInit (0x60) first, then
            // PLLFunctionInit (0x400022).
            PLL_DirectControl.Set(0x60u);                                           //set to direct
            PLL_DirectControl.Set(0x400022u);


            //
            // Initialize Strobed Data
            //
            StrobeLatch.Set((byte)YTOSynthesizerRev1.StrobeValues.Strobe_SCL_SCD_Latch);

            Debug.Set((byte)0x0);

            // The FracN starts at InitialStartFreq in the synthesizer LO role.
            if (m_FracN != null)
                { m_FracN.InitForRole(FracNrole.SynthesizerLO, InitialStartFreq, YTOSynthLODataAcqSegment.SingleLoopRefFreq); }

            // From here on an unlock during programming is reported and thrown.
            SuppressUnlockReporting = false;

            // This second version check runs after everything is programmed. It fails only on real
            // hardware below StopFreqHoldWorksP1Version.
            if ((LOFpgaVersion < (ushort)LOControlValues.StopFreqHoldWorksP1Version) && !SimulatedHardware)
                { throw new Exception("YTO LO FPGA should be updated to 00.00.02.13 or later"); }
        }

        public override void Shutdown()
        {
            // SRQ is turned off before the interrupt handler is detached.
            SRQ_EnableLatch.Set((ushort)0);
            if (m_BusCtrl != null && m_EventHandler != null)
            {
                m_BusCtrl.SRQnInterrupt -= m_EventHandler;
            }

            m_EventHandler = null;

            // Only handlers that were attached are removed, each from the same file it was
            // attached to. The field is cleared, so a second Shutdown skips it.
            if (m_LockAngleDACs != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOLockAngleDACs")).ItemChanged -= m_LockAngleDACs; m_LockAngleDACs = null; }

            if (m_PhaseDetGainDAC != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOPhaseDetGainDAC")).ItemChanged -= m_PhaseDetGainDAC; m_PhaseDetGainDAC = null; }

            // m_PretuneDAC, m_VCOPretuneDAC and m_SRDBiasDACAlign are set only by
            // SetupAlignmentEventHandler.
            if (m_PretuneDAC != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOPretuneCal")).ItemChanged -= m_PretuneDAC; m_PretuneDAC = null; }

            if (m_PretuneDACDef != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOPretuneDACDefaults")).ItemChanged -= m_PretuneDACDef; m_PretuneDACDef = null; }

            if (m_YTOPrestoSigmaDeltaOrder != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOPrestoSigmaDeltaOrder")).ItemChanged -= m_YTOPrestoSigmaDeltaOrder; m_YTOPrestoSigmaDeltaOrder = null; }

            if (m_VCOPretuneDAC != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOVCOPretuneDACAlign")).ItemChanged -= m_VCOPretuneDAC; m_VCOPretuneDAC = null; }

            if (m_VCOPretuneDACDef != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOVCOPretuneDACDefaults")).ItemChanged -= m_VCOPretuneDACDef; m_VCOPretuneDACDef = null; }

            if (m_SRDBiasDACAlign != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOSRDBiasDACAlign")).ItemChanged -= m_SRDBiasDACAlign; m_SRDBiasDACAlign = null; }

            if (m_SRDBiasDACDef != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOSRDBiasDACDefaults")).ItemChanged -= m_SRDBiasDACDef; m_SRDBiasDACDef = null; }

            if (m_SRDBiasCenter != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLODualLoopEnable")).ItemChanged -= m_SRDBiasCenter; m_SRDBiasCenter = null; }

            if (m_UnlockTimers != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOUnlockTimers")).ItemChanged -= m_UnlockTimers; m_UnlockTimers = null; }

            if (m_PretuneDACSettle != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOPretuneDACSettling")).ItemChanged -= m_PretuneDACSettle; m_PretuneDACSettle = null; }

            if (m_DelayCompScale != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLODelayCompScaleFactor")).ItemChanged -= m_DelayCompScale; m_DelayCompScale = null; }

            if (m_LoadTimerTimes != null)
                { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOLoadTimerTimes")).ItemChanged -= m_LoadTimerTimes; m_LoadTimerTimes = null; }

            // Base shutdown runs last, after every handler is detached.
            base.Shutdown();
        }


        public override bool IsProgramable()
        {
            bool retVal = false;

            // True only with a bus controller that reports JTAG capability and a bound JTAG port
            // latch.
            if (m_BusCtrl != null)
                { retVal = m_BusCtrl.JTAGcapable() && LoJTAGioPort.Bound; }

            return retVal;
        }

        public override void UpdateAssembly(string srcFile)
        {
            // Uses the base update path when JTAG programming is not available.
            if (IsProgramable())
                { m_BusCtrl.AssemblyUpdate(srcFile, LoJTAGioPort); }
            else
                { base.UpdateAssembly(srcFile); }

        }


        /// <summary>
        /// Handles SRQ as a two-state toggle for each kind of error. A LockError swaps its own bit
        /// out of the enable mask for Relock, and Relock swaps back, so each unlock and each relock
        /// is reported once. FailToLockError and FailToLock_and_Relock toggle the same way.
        /// </summary>
        public virtual void StatusInterrupt(object obj, EventArgs ev)
        {
            const int LockError = 0x04;
            const int Relock = 0x400;
            const int FailToLockError = 0x40;
            const int FailToLock_and_Relock = 0x1000;

            ushort consideredBits = 0;

            // Does nothing unless some interrupt is enabled and SRQ status is nonzero.
            if ((m_SRQnMask != 0) && (SRQStatus != 0)) // While SRQ is low
            {
                //Deassert masked SRQ
                SRQ_EnableLatch.Set((ushort)0);


                // these bits are the InterruptsStatusLatch interrupt bits ANDED with the enable mask
                consideredBits = (ushort)(InterruptRegister & InterruptEnableMask);

                // Bits are tested in priority order, and only one event is handled per call.
                // Starting with mask 0x44, a LockError clears 0x04 and sets mask 0x440; the
                // following Relock clears 0x400 and restores 0x44.
                if ((consideredBits & LockError) != 0)
                {
                    PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizer: LockError interrupt");
                    ReportUnlock();
                    //clear all LockError related bits (plus the mask bit)
                    InterruptClear = LockError;
                    //Shorten the mask
                    InterruptEnableMask = (ushort)((InterruptEnableMask & ~LockError) | Relock);
                }
                else if ((consideredBits & Relock) != 0) //Look for next interrupt - LockAgain
                {
                    PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizer:: Relock interrupt");
                    ReportClearUnlock();
                    InterruptClear = Relock;
                    InterruptEnableMask = (ushort)((InterruptEnableMask & ~Relock) | LockError);
                }
                else if ((consideredBits & FailToLockError) != 0)
                {
                    PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizer: FailToLock interrupt");
                    ReportUnlock();
                    //clear all LockError related bits (plus the mask bit)
                    InterruptClear = FailToLockError;
                    //Shorten the mask
                    InterruptEnableMask = (ushort)((InterruptEnableMask & ~FailToLockError) | FailToLock_and_Relock);
                }
                else if ((consideredBits & FailToLock_and_Relock) != 0) //Look for next interrupt - LockAgain
                {
                    PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizer:: FailToLock Relock interrupt");
                    ReportClearUnlock();
                    InterruptClear = FailToLock_and_Relock;
                    InterruptEnableMask = (ushort)((InterruptEnableMask & ~FailToLock_and_Relock) | FailToLockError);
                }
                else
                {
                    //how did I get here.  Clear and shorten the mask
                    PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizer:: Unanticipated interrupt");
                    // Unexpected bits are cleared.
                    InterruptClear = (ushort)(consideredBits & ~(LockError | Relock | FailToLockError));
                    // The mask is cut back to the four lock bits, dropping anything else that was
                    // enabled.
                    InterruptEnableMask &= (ushort)(LockError | Relock | FailToLockError | FailToLock_and_Relock);
                }
            }
        }

        /// <summary>
        /// This funciton is called AFTER the gate initialization routine is called.  The inputed segments have already had a gate method
        /// assigned to them.  The segments IList that is passed in can be modified via insert and remove command on the IList interface.
        /// </summary>
        /// <param name="segments"></param>
        public override void PostPreviewFullSweep(IList<SweepSegmentInfo> segments)
        {
            // Inserts transition LO segments wherever one LO segment ends at a different frequency
            // from where the next begins, both within and across sweep segments. It also adds a
            // wrap-around transition from the end of the sweep back to its start. startSegment is
            // the first LO segment seen; loSegment ends as the source of the wrap transition.
            LODataAcqSegment startSegment = null;
            LODataAcqSegment loSegment = null;
            LODataAcqSegment nextLoSegment = null;
            SweepSegmentInfo seg = null;

            // Add segments to each data acq segment if there is a LO discontinuity
            for (int j = 0; j < segments.Count; j++)
            {
                seg = segments[j];
                for (int i = 0; i < seg.LOSegments.Count; i++)
                {
                    LODataAcqSegment ls = (LODataAcqSegment)seg.LOSegments[i];
                    if (startSegment == null)
                    {
                        startSegment = ls;
                    }

                    // Only DataAcq segments start a transition. Existing transition segments are
                    // stepped over.
                    if (ls.SegmentType == SegmentType.DataAcq)
                    {
                        if (i == seg.LOSegments.Count - 1)
                        {
                            // The last DataAcq segment of the final sweep segment has no
                            // successor. It is kept as the wrap-around source, and no transition
                            // is added here.
                            if (j != segments.Count - 1)
                            {
                                // When crossing into the next sweep segment, the transition is
                                // still inserted at the end of the current segment's list.
                                nextLoSegment = (LODataAcqSegment)segments[j + 1].LOSegments[0];
                            }
                            else
                            {
                                loSegment = ls;
                                continue;
                            }
                        }
                        else
                        {
                            nextLoSegment = (LODataAcqSegment)seg.LOSegments[i + 1];
                        }

                        loSegment = nextLoSegment;
                        LODataAcqSegment[] transitions = CalcTransitionSegments(ls, nextLoSegment);

                        foreach (LODataAcqSegment lo in transitions)
                        {
                            // Pre-incrementing i places each transition directly after ls. The
                            // loop's own increment then steps past it, so a transition never
                            // becomes a source.
                            seg.LOSegments.Insert(++i, lo);
                        }
                    }
                }
            }


            // Add segments if we expect LO discontinuity at the end of last sweep and the start of the first one.
            if (startSegment != null)
            {
                // A wrap transition is added when the sweep ends anywhere other than its first
                // segment, or when that first segment is neither zero span nor fully gated. It is
                // appended to seg, the last sweep segment left over from the loop.
                if (loSegment != startSegment || ((startSegment.SweepMode & LOSweepMode.ZeroSpan) == 0 && startSegment.GateMethod != GateMethod.FullGate))
                {
                    // With no DataAcq segment at all, loSegment is still null.
                    // CalcTransitionSegments then builds a zero-width hop at the start frequency.
                    LODataAcqSegment[] transitions = CalcTransitionSegments(loSegment, startSegment);

                    foreach (LODataAcqSegment lo in transitions)
                    {
                        seg.LOSegments.Insert(seg.LOSegments.Count, lo);
                    }
                }
            }
        }

        public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
          {
            //Power on cal check
            if ((LOStatus & (uint)LOControlValues.NFDividerStatus) == 0)
            {
                //YTONotInit, Initialize YTO. uses PretuneDACsetting which is a power on value
                int i = 0;
                // SpecifyLOFreqs is forced true for these tunes and restored on both the success
                // and the failure path.
                bool save = SpecifyLOFreqs;
                try
                {
                    SpecifyLOFreqs = true;
                    // Tunes 200 MHz below the top of the first band.
                    double freq = BandBreaks[0].Stop - 200e6;
                    do
                    {
                        // The condition 3 > i++ allows up to four Tune calls. The loop stops early
                        // once NFDividerStatus reads set.
                        Tune(freq);
                        if (0 != (LOStatus & (uint)LOControlValues.NFDividerStatus))
                            { break; }
                    } while (3 > i++);
                    SpecifyLOFreqs = save;
                }
                catch
                {
                    // Any exception from Tune is swallowed after the flag is restored, and sweep
                    // setup continues.
                    SpecifyLOFreqs = save;
                }
            }
            // Programs the segment table with sequencer RAM programming enabled.
            SetupFullSweep(segments, true);
          }

        public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
        {
            // Range sweeps must go through the segment interface; this overload always throws.
            throw new Exception("YTOSynthesizerRev1::SetupSweep() Not implemented for this object");
        }

        public override void Tune(double centerFrequency)
        {
            // Defaults to single-loop wide mode.
            Tune(centerFrequency, LOMode.SingleWide);
        }

        public override void DisableSSM()
        {
            // A ControlSSM reading of 1 means SSM is already disabled, so repeated calls write
            // nothing.
            if (1ul != ControlSSM.Value)
            {
                PhysicsTrace.Trace(TraceEventType.Information, "Disable SSM");
                ControlSSM.Set(1u);
                // Disables interrupts and clears every pending one, so no lock event is reported
                // while the sequencer is stopped.
                InterruptEnableMask = 0;
                InterruptClear = 0;
                // SyncIo flushes the writes to hardware. Without a bus controller a 10 ms sleep is
                // used instead.
                if (m_BusCtrl != null)
                { m_BusCtrl.SyncIo(); }
                else
                { System.Threading.Thread.Sleep(10); }
            }
        }

        public override void EnableSSM()
        {
            uint SSMctrl = 0;

            // Within the TestMask bits (SSMMode, MLPLLShort, MainCoilPrechargeDC,
            // INT_SWP_DCEnable, RefDividerSyncReset, SyncAssertDC, PrestoReset, DCM_Enable), the
            // enabled state has only RefDividerSyncReset and DCM_Enable set.
            ControlLatch.Get(ref SSMctrl);
            // If that pattern already holds, nothing is written.
            if (((uint)LOControlValues.LOControlSSMEnableSetMask) != (SSMctrl & ((uint)LOControlValues.LOControlSSMEnableTestMask)))
            {
                PhysicsTrace.Trace(TraceEventType.Resume, "Enable SSM");

                SSMctrl &= ~((uint)LOControlValues.LOControlSSMEnableTestMask);
                SSMctrl |= ((uint)LOControlValues.LOControlSSMEnableSetMask);
                // Stale interrupts are cleared before LockErrorTrue and FailToLockErrorTrue are
                // enabled (mask 0x44, written as 0x45). The control word written next clears
                // SSMMode.
                InterruptClear = 0;
                InterruptEnableMask = (ushort)(LOInterrupts.LockErrorTrue + LOInterrupts.FailToLockErrorTrue);
                ControlLatch.Set(SSMctrl);
                if (m_BusCtrl != null)
                { m_BusCtrl.SyncIo(); }
                else
                { System.Threading.Thread.Sleep(10); }
            }
        }

        public override void ResetStartCounter()
        {
            //For the GATED mode disable, there is a timing issue. So, the start counter needs to be fully reset.
            if (StartCounterNeedsReset)
            {
                // Full reset: stop the sequencer, return the FracN to segment 1, zero the start
                // counter and pulse Strobe_Start_Counter. This is the same tail
                // ProgramLOController runs after lock.
                DisableSSM();

                if (m_FracN != null)
                    { m_FracN.SetSegment(1); }

                StartCountLatch.Set((ushort)0);
                StrobeLatch.Set((byte)StrobeValues.Strobe_Start_Counter);
                if (m_BusCtrl != null)
                {
                    m_BusCtrl.SyncIo();
                }
            }
            else
            {
                // Check to see if there are exactly two segments and the first segment has
                // a segment count that is not zero.  If so, Set the segment advance bit.
                // This is a special case for the auto tune sweep.
                int dataAcqSegCnt = 0;

                // Applies only to two-segment pages. If exactly one segment is a swept DataAcq
                // segment (not Tune, not zero span) and the sequencer counter is nonzero, a
                // segment-advance pulse is sent.
                if (LOSegments.CurrentPage.Count == 2)
                {
                    for (int i = 0; i < LOSegments.CurrentPage.Count; i++)
                    {
                        LODataAcqSegment lo = LOSegments.CurrentPage[i];
                        if ((lo.SegmentType == SegmentType.DataAcq) && (lo.SweepMode & LOSweepMode.Tune) == 0 && (lo.SweepMode & LOSweepMode.ZeroSpan) == 0)
                        {
                            dataAcqSegCnt++;
                        }
                    }

                    // The counter is read even when the segment test has already failed.
                    ulong counterValue = ScntrValue.Value;

                    if (dataAcqSegCnt == 1 && counterValue != 0)
                        SegmentAdvanceStrobe.Set(0x1);
                }
            }
        }

        public override YTOSynthLODataAcqSegment OffsetLoopTuneAndLock(double LOTuneFreq, int SRDBiasDACval)
        {
            YTOSynthLODataAcqSegment firstLOSeg = null;
            uint stat = 0;

            try
            {
                // Center mode is turned off and a fixed SRD bias is set before tuning, so segment
                // programming writes exactly SRDBiasDACval. On success both stay in force until
                // OffsetLoopRestore.
                m_UseSrdBiasCenter = false;

                SrdBiasDac = SRDBiasDACval;

                // Tunes in dual-loop wide mode so the offset loop is active during the check.
                Tune(LOTuneFreq, LOMode.DualWide);

                firstLOSeg = (YTOSynthLODataAcqSegment) FirstDataAcqLoSegment;

                // Any nonzero offset-loop status, confirmed by OffsetLoopLockStatus's double read,
                // throws with the status value.
                if (0 != (stat = OffsetLoopLockStatus))
                {
                    throw new Exception(string.Format("YTOSynthesizerRev1::OffsetLoopTuneAndLock(): Offset loop lock error.  LOStatus = 0x{0:x}", stat));
                }
            }
            catch (Exception e)
            {
                // On any failure, formula mode and the saved center flag are restored before
                // rethrowing.
                SrdBiasDac = SrdBiasDacFreqSetting;
                m_UseSrdBiasCenter = m_UseSrdBiasCenterSave;
                throw e;
            }
            return firstLOSeg;
        }

        public override void OffsetLoopRestore()
        {
            // Returns SRD bias selection to formula mode and to the configured center flag.
            SrdBiasDac = SrdBiasDacFreqSetting;
            m_UseSrdBiasCenter = m_UseSrdBiasCenterSave;
        }

        public override int ZeroMLIntegratorVoltage()
        {
            int iLoops, iDelta;
            double mlIntVoltage;
            ushort val = 0;

            // Traces the DAC readback only when the trace level is above 2.
            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                PretuneDACRead.Get(ref val);
                string.Format("YTOSynthesizerRev1::ZeroMLIntegratorVoltage(): Start, DAC Read = {0:D}", val);
            }

            // Saved so a failed search can restore the previous offset in the field.
            int iSavedOffset = m_iPretuneOffset;

            // The first DataAcq segment's FracN start word seeds the initial estimate.
            LODataAcqSegment loSegment = FirstDataAcqLoSegment;

            FracNSweepInfo FracNInfo = ProgramFracNSweepInfo(loSegment);

            // The wide pretune filter is selected for the search and left wide afterwards.
            LoopCtrlPretuneLPF.Set((uint)LOControlValues.PretuneLPFWide);

            int start = FracNInfo.Start.FreqBus;

            // Initial estimate: start × slope / 4096 + offset, rounded half up. A result outside
            // 0..0x3FFF falls back to mid-scale 0x2000.
            m_iPretuneOffset = (int)(start * m_PretuneDacSlope / MLPretuneSlopeDivisor + m_PretuneDacOffset + 0.5);
            // verify Pretune DAC DAC will be in range
            if ((0 > m_iPretuneOffset) || ((int)LOControlValues.MLPreTuneDACMax < m_iPretuneOffset))
            { m_iPretuneOffset = (int)LOControlValues.MLPreTuneDACMid; }

            // Reference point for the 10000-count drift limit.
            int tempOffset = m_iPretuneOffset;

            DirectSetMLPretuneDAC();
            mlIntVoltage = MLIntegratorVoltage;

            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {

                PretuneDACRead.Get(ref val);
                string.Format("DAC = {0:D}, DAC Read = {0:D}, ", m_iPretuneOffset, val);
                string.Format("Vint = {0:F}, Vtune = {1:F}", mlIntVoltage, MLPreTuneVoltage);
            }


            // Corrects until the step rounds to zero. With the ×10 gain, any |V| below 0.05 gives
            // a delta of 0 (for example, 0.04 × 10 = 0.4 → 0).
            iLoops = (int)LOControlValues.MLPreTuneLoopMax;
            iDelta = DeltaOffset(mlIntVoltage);
            while (Math.Abs(mlIntVoltage) > 0 && Math.Abs(iDelta) > 0)
            {
                m_iPretuneOffset += iDelta;

                // if Offset DAC out of bounds, restore all and return error
                if (Math.Abs(m_iPretuneOffset - tempOffset) > 10000
                    || 0 > m_iPretuneOffset
                    || (int)LOControlValues.MLPreTuneDACMax < m_iPretuneOffset
                    || 0 > (--iLoops))
                {
                    // Failure path, taken when the offset drifts more than 10000 counts, leaves
                    // 0..0x3FFF, or needs more than 200 corrections. The DAC is written to 0, only
                    // the field gets the saved offset back, and the method throws.
                    m_iPretuneOffset = 0;
                    DirectSetMLPretuneDAC();

                    m_iPretuneOffset = iSavedOffset;
                    throw new Exception("YTOSynthesizerRev1::ZeroMLIntegratorVoltage ML Pretune Offset out of range");
                }

                // Each step rewrites the DAC, waits for the pretune voltage to settle, then
                // re-reads the integrator.
                DirectSetMLPretuneDAC();
                mlIntVoltage = MLIntegratorVoltage;
                iDelta = DeltaOffset(mlIntVoltage);

                if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
                {
                    PretuneDACRead.Get(ref val);
                    string.Format("DAC = {0:D}, DAC Read = {0:D}, ", m_iPretuneOffset, val);
                    string.Format("Vint = {0:F}, Vtune = {1:F}", mlIntVoltage, MLPreTuneVoltage);
                }
            }//mlIntVoltage while

            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                PretuneDACRead.Get(ref val);
                string.Format("Final DAC = {0:D}, DAC Read = {0:D}, ", m_iPretuneOffset, val);
                string.Format("Vint = {0:F}, Vtune = {1:F}", mlIntVoltage, MLPreTuneVoltage);
            }

            // Returns the FracN start word used for the estimate, not the final offset. The
            // converged offset remains in m_iPretuneOffset and in the DAC.
            return start;
        }


        public override ushort PeakSRDBiasDAC(int dacVal, int dacExcursion, ref double maxOlIfVolts)
        {
            // Scans dacVal ± dacExcursion, skipping values outside 0..255, and returns the centre
            // of the highest plateau. direction is 0 before the first sample and positive while at
            // the current maximum, where its size counts equal samples. After a fall below the
            // maximum it turns negative but keeps its size.
            int maxDac = dacVal;
            int direction = 0;
            double olIfVolts = OLIFVoltInit;
            double olIfVoltsOld = OLIFVoltInit;
            double olIfVoltsOlder = OLIFVoltInit;

            maxOlIfVolts = OLIFVoltInit;

            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("PeakSRDBiasDAC: DAC {0:d}, Excursion {1:d}", dacVal, dacExcursion));
            }

            for (int srdBiasDac = dacVal - dacExcursion; srdBiasDac <= (dacVal + dacExcursion); srdBiasDac++)
            {
                if (srdBiasDac >= 0 && srdBiasDac <= 255)
                {
                    // Set the value and read the power form the OLIFAmp.
                    SRDBiasDAC.Set((byte)srdBiasDac);
                    StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                    // Waits after each strobe so the IF power has settled before it is read.
                    IoWait(SRDBiasDacWait);
                    olIfVoltsOlder = olIfVoltsOld;
                    olIfVoltsOld = olIfVolts;
                    // An unlocked offset loop scores -99.99, which can never beat a real reading.
                    if (0 == OffsetLoopLockStatus)
                        { olIfVolts = OLIFVoltage; }
                    else
                        { olIfVolts = OLIFVoltInit; }

                    // A new maximum, or the very first sample: record it and restart the plateau
                    // count at 1.
                    if (olIfVolts > maxOlIfVolts || direction == 0)
                    {
                        maxDac = srdBiasDac;
                        maxOlIfVolts = olIfVolts;
                        direction = 1;
                    }
                    else if (olIfVolts < maxOlIfVolts)
                    {
                        // Falling below the maximum keeps the plateau width but marks it negative.
                        direction = -1 * Math.Abs(direction);
                    }
                    else
                    {
                        // A sample equal to the maximum while still on it widens the plateau by
                        // one.
                        if (direction > 0)
                        {
                            direction++;
                        }
                        else
                        {
                            if (direction < 0)
                            {
                                // A return to the maximum after a one-sample dip, with the sample
                                // two back at the maximum and the previous sample a real reading.
                                // The plateau resumes at its old width plus two, which counts the
                                // dipped sample.
                                if (olIfVoltsOlder == maxOlIfVolts && olIfVoltsOld > OLIFVoltInit)
                                {
                                    direction *= -1;
                                    direction++;
                                    direction++;
                                }
                                else if (olIfVoltsOlder < maxOlIfVolts && Math.Abs(direction) == 1 && olIfVoltsOlder < olIfVoltsOld)
                                {
                                    // Otherwise, after a single-step dip that followed a rise,
                                    // this sample becomes the new maximum.
                                    maxDac = srdBiasDac;
                                    maxOlIfVolts = olIfVolts;
                                    direction = 1;
                                }
                            }
                            else // direction == 0
                            {
                                throw new Exception("YTOSynthesizerRev1::PeakSRDBiasDAC() Logic error");
                            }
                        }
                    }


                    if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("This DAC {0:d}, Volts: {1:F6}", srdBiasDac, olIfVolts));
                        sb = new StringBuilder();
                        sb.Append(string.Format("Best DAC: {0:d}, Max Volts: {1:F6}, Same Count: {2:d}", maxDac, maxOlIfVolts, direction));
                    }
                }
            }

            // Moves to the centre of the plateau. Readings 1.0, 1.2, 1.2, 1.2, 1.0 at DACs 10..14
            // leave maxDac 11 and direction -3, so the result is 11 + 3/2 = 12. The DAC itself is
            // left at the last scanned value.
            maxDac += Math.Abs(direction) / 2;

            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("PeakSRDBiasDAC Returned DAC Value: {0:d}", maxDac));
            }

            // If every sample was unlocked, they all tie at -99.99 and the result is the middle of
            // the scanned range.
            return (ushort)maxDac;
        }

        public override ushort PitSRDBiasDAC(int dacVal, int dacExcursion, ref double minOlIfVolts)
        {
            // Mirror of PeakSRDBiasDAC that looks for the lowest reading. The sentinel is +99.99,
            // so unlocked samples never win, and the same plateau count centres the result.
            int minDac = dacVal;
            int direction = 0;
            double olIfVolts = Math.Abs(OLIFVoltInit);
            double olIfVoltsOld = Math.Abs(OLIFVoltInit);
            double olIfVoltsOlder = Math.Abs(OLIFVoltInit);

            minOlIfVolts = Math.Abs(OLIFVoltInit);

            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("PitSRDBiasDAC: DAC {0:d}, Excursion {1:d}", dacVal, dacExcursion));
            }

            for (int srdBiasDac = dacVal - dacExcursion; srdBiasDac <= (dacVal + dacExcursion); srdBiasDac++)
            {
                if (srdBiasDac >= 0 && srdBiasDac <= 255)
                {
                    // Set the value and read the power form the OLIFAmp.
                    SRDBiasDAC.Set((byte)srdBiasDac);
                    StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                    IoWait(SRDBiasDacWait);
                    olIfVoltsOlder = olIfVoltsOld;
                    olIfVoltsOld = olIfVolts;
                    if (0 == OffsetLoopLockStatus)
                        { olIfVolts = OLIFVoltage; }
                    else
                        { olIfVolts = Math.Abs(OLIFVoltInit); }

                    if (olIfVolts < minOlIfVolts || direction == 0)
                    {
                        minDac = srdBiasDac;
                        minOlIfVolts = olIfVolts;
                        direction = 1;
                    }
                    else if (olIfVolts > minOlIfVolts)
                    {
                        direction = -1 * Math.Abs(direction);
                    }
                    else
                    {
                        if (direction > 0)
                        {
                            direction++;
                        }
                        else
                        {
                            if (direction < 0)
                            {
                                if (olIfVoltsOlder == minOlIfVolts && olIfVoltsOld < Math.Abs(OLIFVoltInit))
                                {
                                    direction *= -1;
                                    direction++;
                                    direction++;
                                }
                                else if (olIfVoltsOlder > minOlIfVolts && Math.Abs(direction) == 1 && olIfVoltsOlder > olIfVoltsOld)
                                {
                                    minDac = srdBiasDac;
                                    minOlIfVolts = olIfVolts;
                                    direction = 1;
                                }
                            }
                            else // direction == 0
                            {
                                throw new Exception("YTOSynthesizerRev1::PitSRDBiasDAC() Logic error");
                            }
                        }
                    }


                    if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("This DAC {0:d}, Volts: {1:F6}", srdBiasDac, olIfVolts));
                        sb = new StringBuilder();
                        sb.Append(string.Format("Best DAC: {0:d}, Min Volts: {1:F6}, Same Count: {2:d}", minDac, minOlIfVolts, direction));
                    }
                }
            }

            // Centres on the low plateau. Equal minima at 20, 21, 22 followed by a rise give 20 +
            // 3/2 = 21.
            minDac += Math.Abs(direction) / 2;

            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("PitSRDBiasDAC Returned DAC Value: {0:d}", minDac));
            }

            // As with the peak search, the DAC is left at the last scanned value, not at the
            // returned one.
            return (ushort)minDac;
        }

        public override ushort SRDBiasDACPeakNext(int vector, int dacCenter, int dacInc, ref double volts)
        {

            // Peak at dacCenter to get an initial condition for lastVoltage prior to entering the loop
            //  The lastVoltage depends on the direction so this is for the "else" condition
            double peakLev = 0;
            double sampleLev;
            double maxLev = OLIFVoltInit;
            int retVal = dacCenter;
            int direction = 0;
            volts = OLIFVoltInit;

            // First refines around dacCenter ± dacInc to get the starting peak level, peakLev.
            // dacCenter moves to that peak.
            dacCenter = (int)PeakSRDBiasDAC(dacCenter, dacInc, ref peakLev);

            double lastLev = peakLev;
            int start, inc;

            // vector sets the walk direction: positive steps up from the peak, anything else steps
            // down. Steps are |dacInc|, until the DAC leaves 0..255.
            if (0 < vector)
            {
                start = dacCenter + Math.Abs(dacInc);
                inc = Math.Abs(dacInc);
            }
            else
            {
                start = dacCenter - Math.Abs(dacInc);
                inc = -1 * Math.Abs(dacInc);
            }

            // dacInc must be nonzero, or the walk never moves.
            for (int srdBiasDac = start; srdBiasDac >= 0 && srdBiasDac <= 255; srdBiasDac += inc)
            {
                // Set the value and read the power form the OLIFAmp.
                SRDBiasDAC.Set((byte)srdBiasDac);
                StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                IoWait(SRDBiasDacWait);
                if (0 == OffsetLoopLockStatus)
                    { sampleLev = OLIFVoltage; }
                else
                    { sampleLev = OLIFVoltInit; }

                if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(string.Format("SRDBiasDACPeakNext This DAC {0:d}, Volts: {1:F6}", srdBiasDac, sampleLev));
                }

                // A hump has been passed, so the peak is refined at the previous DAC. A refined
                // peak less than 0.1 V below the first peak is accepted and ends the walk. A lower
                // one is treated as noise, and the walk continues downhill.
                if (direction > 0 && lastLev > sampleLev)
                {
                    // lastVoltage is the peak.  Search for the peak at this new peak and return its voltage.
                    retVal = (int)PeakSRDBiasDAC(srdBiasDac - inc, dacInc, ref volts);

                    // is the new peak high enough to be viewed as a higher peak or is it just noise
                    if ((peakLev - volts) < NextPeakThreshold)
                    {
                        break;
                    }
                    else
                    {
                        // Keep on searching for a higher peak until the noise fails or we are out of range.
                        // reset the direction
                        direction = -1;
                    }
                }
                else if (direction < 0 && lastLev < sampleLev)
                {
                    // found a higher hump, look to see if this is real
                    direction = 1; //looking for a peak
                }
                else if (0 == direction)
                {
                    // The first sample sets the initial slope. Equal levels leave it undecided.
                    if (lastLev > sampleLev)
                    {
                        direction = -1;
                    }
                    else if (lastLev < sampleLev)
                    {
                        direction = 1;
                    }
                }

                // Tracks the highest raw sample, used as the fallback position after the loop.
                if (sampleLev > maxLev)
                {
                    retVal = srdBiasDac;
                    maxLev = sampleLev;
                }

                lastLev = sampleLev;
            }

            // quit early or exit loop, let's see if we have a value for volts
            if (OLIFVoltInit == volts)
            {
                // volts is set only by a refinement, so if no hump was passed at all the method
                // throws.
                throw new Exception("YTOSynthesizerRev1::SRDBiasDACPeakNext() No Peaks Found");
            }

            // check if we have found a higher hump, but this is due to volt swing

            if ((peakLev - volts) >= NextPeakThreshold)
            {
                // The last refined peak is 0.1 V or more below the first. The method re-peaks
                // around retVal, which now holds the latest refined peak or a later higher raw
                // sample, and returns that result.
                retVal = (int)PeakSRDBiasDAC(retVal, dacInc, ref volts);
            }

            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("SRDBiasDACPeakNext Peak DAC {0:d}, Volts: {1:F6}", retVal, volts));
            }

            return (ushort)retVal;
        }

        /// <summary>
        /// This function will perform a pit search over the whole DAC range with an increment of dacInc.
        /// </summary>
        /// <returns></returns>
        public override ushort SRDBiasDACRoughPit(int dacInc)
        {
            // Coarse scan at 0, dacInc, 2·dacInc and so on up to 255, keeping the first lowest
            // reading. dacInc must be positive. If every step is unlocked, nothing beats 99.99 and
            // 0 is returned.
            double volts;          //Latest voltage available
            double lowVolts = Math.Abs(OLIFVoltInit);       //current volts
            int srdDac = 0;
            int retDac = 0;

            for (srdDac = 0; srdDac <= 255; srdDac += dacInc)
            {
                // Set the value and read the power form the OLIFAmp.
                SRDBiasDAC.Set((byte)srdDac);
                StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                IoWait(SRDBiasDacWait);
                if (0 == OffsetLoopLockStatus)
                    { volts = OLIFVoltage; }
                else
                    { volts = Math.Abs(OLIFVoltInit); }

                //
                //Track the data
                //

                if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(string.Format("SRDBiasDACRoughPit This DAC {0:d}, Volts: {1:F6}", srdDac, volts));
                }

                // Strict less-than keeps the earliest DAC when readings tie.
                if (volts < lowVolts)
                {
                    retDac = srdDac;
                    lowVolts = volts;
                }
            }

            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("SRDBiasDACRoughPit Pit DAC {0:d}, Volts: {1:F6}", retDac, lowVolts));
            }
            return (ushort)retDac;
        }

        public override ushort CenterSRDBiasDAC(int dacIncrement, ref ushort dacMid, ref double centerOlIfVolts)
        {
            int direction = 0;
            // Number of coarse samples. dacIncrement 32 gives 255/32 + 1 = 8 samples at 0, 32, …
            // 224. dacIncrement 0 would divide by zero.
            int volt_idx = ((255 / dacIncrement) + 1);
            double[] volts = new double[volt_idx];
            ushort[] dacs = new ushort[volt_idx];
            // dacMid is reported as 128 whatever the scan finds.
            PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizerRev1::CenterSRDBiasDAC");

            // search entire range to find humps and pits used near the end of this procedure
            dacMid = 128;

            int peakCount = 0;
            for (int i = 0; i < volt_idx; i++)
            {
                dacs[i] = (ushort)(i * dacIncrement);

                // Set the value and read the power form the OLIFAmp.
                SRDBiasDAC.Set((byte)(dacs[i]));
                StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                IoWait(SRDBiasDacWait);
                if (0 == OffsetLoopLockStatus)
                    { volts[i] = OLIFVoltage; }
                else
                    { volts[i] = OLIFVoltInit; }

                // track number of humps for peakCount
                if ((direction > 0) && (volts[i - 1] > volts[i]))
                {
                    // A peak is counted at each rise-then-fall turn; a rise that runs to the end
                    // of the range is not counted. volts[i - 1] is read only once direction has
                    // been set, which cannot happen at i = 0.
                    ++peakCount;
                    direction = -1;
                }
                else if ((direction < 0) && (volts[i - 1] < volts[i]))
                {
                    direction = 1;
                }
                else if ((direction == 0) && (i > 0))
                {// initial direction
                    if (volts[i - 1] > volts[i])
                    {
                        direction = -1;
                    }
                    else if (volts[i - 1] < volts[i])
                    {
                        direction = 1;
                    }
                }

                if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(string.Format("DAC: {0:d}, Volts: {1:F6}, ", dacs[i], volts[i]));
                    sb.Append(string.Format("direction: {0:d}, numPeaks: {1:d}", direction, peakCount));
                }
            }

            // 
            // Method A: Noise tolerant high peak search
            // Step 1: Take data, as done above.
            // Step 2: Walk the taken data, find the local peaks, peak search on the taken data to put the SRDBiasDAC on the new peak.
            // Step 3: Check the end point peaks for the case that end points are the low pit


            //
            // Allocate an array to hold the SRDBiasDAC values that corespond to the data values (volts) read at that SRDBiasDAC.
            //
            if ((0 >= peakCount) || (peakCount > volt_idx))
            {
                // No humps at all means a flat or monotonic response, and the method throws.
                throw new Exception(string.Format("YTOSynthesizerRev1::CenterSRDBiasDAC() Irrational peak count {0}", peakCount));
            }

            // The second pass walks the same stored readings, finds the same turns and fills
            // arrays exactly peakCount long. Each hump is refined with a live PeakSRDBiasDAC
            // search around the DAC before the fall.
            double[] tempVolts = new double[peakCount];
            double finalVolt = 0;              // We can use the routine already written to return the final peak.
            ushort[] tempDacs = new ushort[peakCount];

            direction = 0;
            peakCount = 0;
            // The direction tracking here repeats the first pass so the hump indices match.
            for (int j = 0; j < volt_idx; j++)
            {
                if ((direction > 0) && (volts[j - 1] > volts[j]))
                {
                    tempDacs[peakCount] = PeakSRDBiasDAC(dacs[j - 1], dacIncrement, ref finalVolt);
                    tempVolts[peakCount] = finalVolt;

                    if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("CenterSRDBiasDAC Peak DAC {0:d}: {1:d}, Volts: {2:F6}", peakCount, tempDacs[peakCount], tempVolts[peakCount]));
                    }
                    ++peakCount;
                    direction = -1;
                }
                else if ((direction < 0) && (volts[j - 1] < volts[j]))
                {
                    direction = 1;
                }
                else if ((direction == 0) && (j > 0))
                {// initial direction
                    if (volts[j - 1] > volts[j])
                    {
                        direction = -1;
                    }
                    else if (volts[j - 1] < volts[j])
                    {
                        direction = 1;
                    }
                }
            }

            int ret = 0;
            // Picks a refined peak that is lower than both neighbours. The last peak, if nothing
            // is chosen yet, is taken when it is lower than the one before and the first peak is
            // no farther from 0 than it is from 255. Otherwise index 0 is returned. Volts 1.0,
            // 0.6, 0.9 pick index 1; volts 1.0, 0.6 at DACs 40, 200 pick index 1 because 40 ≤ 55.
            for (int i = 1; i < peakCount; ++i)
            {
                if (tempVolts[i] < tempVolts[i - 1])
                {
                    if (i < peakCount - 1)
                    {
                        if (tempVolts[i] < tempVolts[i + 1])
                        {
                            ret = i;
                        }
                    }
                    else if (0 == ret && tempDacs[ret] - (int)LOControlValues.SrdBiasDacMin <= (int)LOControlValues.SrdBiasDacMax - tempDacs[i])
                    { //end point case
                        ret = i;
                    }
                }
            }

            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("CenterSRDBiasDAC Center Peak = {0:d} DAC: {1:d}, Volts: {2:F6}", ret, tempDacs[ret], tempVolts[ret]));
            }

            // Reports the refined voltage of the chosen peak.
            centerOlIfVolts = tempVolts[ret];

            // The returned value is not written back to the DAC here.
            return tempDacs[ret];
        }

        public override byte SRDBiasDACValue(double offsetFreq)
        {
            int val;

            // Fixed mode: a non-negative m_SrdBiasDacSetVal is used directly, clipped at 255.
            if (m_SrdBiasDacSetVal >= 0)
            {
                val = m_SrdBiasDacSetVal;

                if ((int)LOControlValues.SrdBiasDacMax < val)
                {
                    val = (int)LOControlValues.SrdBiasDacMax;
                }
            }
            else
            {
                // Formula mode: center mode, or all three coefficients zero, gives the mid value.
                if (m_UseSrdBiasCenter || (0 == m_SrdBiasDacCoeffA && 0 == m_SrdBiasDacCoeffB && 0 == m_SrdBiasDacCoeffC))
                {
                    val = (ushort)SrdBiasDacMidRange;
                }
                else
                {
                    // Quadratic in offset frequency, rounded half up. A = 0, B = 1e-8, C = 50 at 5
                    // GHz gives 50 + 50 = 100. A result outside 0..255 falls back to the
                    // calibrated pit value.
                    val = (int)(m_SrdBiasDacCoeffA * offsetFreq * offsetFreq + m_SrdBiasDacCoeffB * offsetFreq + m_SrdBiasDacCoeffC + 0.5);

                    if ((0 > val) || ((int)LOControlValues.SrdBiasDacMax < val))
                    {
                        val = m_SrdBiasDacPit;
                    }
                }
            }

            return (byte)val;
        }

        public override bool SRDBiasDACCoefficientsValid(double[] coeff, bool searchRight)
        {
            bool ret = false;

            // Accepts coefficient signs +, -, + when searching right and -, +, - otherwise. A zero
            // in any position fails, and coeff needs at least three entries.
            if (searchRight)
            {
                if (0 < coeff[0] &&
                    0 > coeff[1] &&
                    0 < coeff[2])
                    { ret = true; }
            }
            else
            {
                if (0 > coeff[0] &&
                    0 < coeff[1] &&
                    0 > coeff[2])
                    { ret = true; }
            }

            return ret;
        }

        public override double CalculateTuneVoltage()
        {
            // The integrator is read first, then the pretune voltage.
            double offsetLoopIntegratorVoltage = OLIntegratorVoltage;
            // Blends the two readings: V = (Vpre - Vint) × Scale1 / Scale2 + Vint.
            return (((OLPreTuneVoltage - offsetLoopIntegratorVoltage) * VCOPretuneVoltScale1 / VCOPretuneVoltScale2) + offsetLoopIntegratorVoltage);
        }

        public override void SetupAlignmentEventHandler( YTOSynthAlignments alignment )
        {
            switch (alignment)
            {
                // Swaps the defaults-file handler for the alignment-file handler, so alignment
                // rows now update slope, offset and sensitivity and default rows no longer do.
                case YTOSynthAlignments.MainLoopYTOPretuneDAC:
                    {
                        // Remove original handler so that alignment file is used instead of cal file
                        if (m_PretuneDACDef != null)
                            { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOPretuneDACDefaults")).ItemChanged -= m_PretuneDACDef; m_PretuneDACDef = null; }

                        // Set the alignment handler
                        BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("YTOLOPretuneCal") as BasicCalFile;
                        if (calFile != null)
                            { calFile.ItemChanged += m_PretuneDAC = new BasicCalFile.ItemChangedEventHandler(PretuneDACRowChanged); }

                        break;
                    }
                case YTOSynthAlignments.OffsetLoopVCOPretuneDAC:
                    {
                        // Remove original handler so that alignment file is used instead of cal file
                        if (m_VCOPretuneDACDef != null)
                            { ((BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLOVCOPretuneDACDefaults")).ItemChanged -= m_VCOPretuneDACDef; m_VCOPretuneDACDef = null; }

                        // Set the alignment handler
                        BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("YTOLOVCOPretuneDACAlign") as BasicCalFile;
                        if (calFile != null)
                            { calFile.ItemChanged += m_VCOPretuneDAC = new BasicCalFile.ItemChangedEventHandler(VCOPretuneDACRowChanged); }

                        break;
                    }
                // The SRD alignment handler is added alongside the defaults handler. Rows from
                // either file update the same fields, and the latest write wins.
                case YTOSynthAlignments.OffsetLoopSRDBiasDACAlign:
                    {
                        // Set the alignment handler (no orig handler)
                        BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("YTOLOSRDBiasDACAlign") as BasicCalFile;
                        if (calFile != null)
                            { calFile.ItemChanged += m_SRDBiasDACAlign = new BasicCalFile.ItemChangedEventHandler(SRDBiasDACRowChanged); }

                        break;
                    }
            }

            return;
        }

        #endregion


        #region Protected and Private

        #region Hook Methods

        protected virtual byte getMainLoopGain(LOMode loMode)
        {
            byte retVal;

            // The default label is placed in the middle of the switch. SingleSlow gets 57,
            // DualSlow 187, DualWide 253, and any other mode, SingleWide included, gets 51.
            switch (loMode)
            {
                case LOMode.SingleSlow:
                    retVal = (byte)LOControlValues.MainLoopGainSLN;
                    break;
                default:
                    retVal = (byte)LOControlValues.MainLoopGainSLW;
                    break;
                case LOMode.DualSlow:
                    retVal = (byte)LOControlValues.MainLoopGainDLN;
                    break;
                case LOMode.DualWide:   //YTO has 3db/octave gain slope with freq.  See spec page 21.
                    retVal = (byte)LOControlValues.MainLoopGainDLW;
                    break;
            }

            return retVal;
        }

        protected virtual byte getMainLoopPhaseDetGain(LOMode loMode)
        {
            byte phaseDetGainDac = 0;

            // Only dual-loop modes use a phase-detector gain. Single-loop modes return 0.
            if (LOMode.DualSlow == loMode)
                { phaseDetGainDac = m_MainLoopPhaseDetGain_DLN; }
            else if (LOMode.DualWide == loMode)
                { phaseDetGainDac = m_MainLoopPhaseDetGain_DLW; }

            return phaseDetGainDac;
        }

        protected virtual ushort OffsetLoopGain(YTOSynthLODataAcqSegment loSegment)
        {
            double offsetFreq = loSegment.OffsetFreq;

            // Gain by offset frequency: below 4.5 GHz → 8, below WidebandIFOutputFreq → 14, below
            // 7 GHz → 13, otherwise 12. AdjustLOSegmentDependencies compares these results between
            // neighbours to decide on fast lock.
            ushort retVal = (ushort)LOControlValues.OffsetLoopGainAbove;

            if (offsetFreq < 4500e6)
            {
                retVal = (ushort)LOControlValues.OffsetLoopGain4500;
            }
            else if (offsetFreq < WidebandIFOutputFreq)
            {
                retVal = (ushort)LOControlValues.OffsetLoopGain5000;
            }
            else if (offsetFreq < 7000e6)
            {
                retVal = (ushort)LOControlValues.OffsetLoopGain7000;
            }

            return retVal;
        }

        ///<summary>
        ///This function will read voltage from positive sampler at a MUX to be HW overridden
        ///</summary>
        protected virtual double SamplerPositiveRaw(uint MUXChannel)
        {
            // 0.1 Ω input against two 1 MΩ paths makes parR about 0.1 Ω, so the result is about
            // equal to the ADC voltage.
            return ConvertAdc(AnalogMuxAdcReading(MUXChannel), 0.1, 1e6, 1e6, 0);
        }


        ///<summary>
        ///This function sets a 100MHz level control for N991X to reduce pull into out of band YTO
        ///221 mode (fundamental mode) YTO regions and crystal cic signals
        ///</summary>
        protected virtual void Set100MHzLevelControl()
        {
            //nop
        }

        ///<summary>
        ///This function sets the noise level adjustable from the FMCoil DACs
        ///</summary>
        protected virtual void SetFMCoilNoiseLevel()
        {
            //nop
        }
        #endregion

        #region Digital IO header information
        /// <summary>
        /// Returns the latest ADC reading for a sampler ADC channel via the Output Amplifier MUX.
        /// </summary>
        protected ushort AnalogMuxAdcReading(uint channel)
        {
            // The channel select and the read run under m_MUXlock, so another thread cannot switch
            // the MUX between them. A Mutex must be released on the thread that acquired it.
            ushort retVal = (ushort)ADCValues.ErrRtrn;

            // The wait blocks until no other reader holds the MUX.
            m_MUXlock.WaitOne();
            try
            {
                ControlAnalogMUXChannel.Set(channel);
                retVal = AdcReading(AnalogMUXInputToAdc);
            }
            catch { }
            // Released after the catch-all, so the lock is freed whether the read succeeded or
            // threw. Any exception is swallowed and ErrRtrn (0x7FFF) is returned.
            m_MUXlock.ReleaseMutex();

            return retVal;
        }

        /// <summary>
        /// This function converts the ADC reading to the voltage at the input of the resistive network
        /// made of the input, ground and offset resistors.
        /// </summary>
        protected double ConvertAdc(ushort reading, double inputR, double groundR, double offsetR, double offsetV)
        {
            // ADC count to volts: count / 4096 × 2.5.
            double voltage = ((((double)reading) / ((double)((int)ADCValues.ADCCountRange))) * ADCRefVoltage);
            // Node equation at the ADC pin: Vin / inputR + offsetV / offsetR = V / parR, where
            // parR is the three resistors in parallel.
            double parR = (1 / ((1 / inputR) + (1 / groundR) + (1 / offsetR)));
            // Solved for Vin. With 17.8, 1.78, 11 and 10 V, parR ≈ 1.411, so reading 2048 (1.25 V)
            // gives (0.886 - 0.909) × 17.8 ≈ -0.41 V.
            return (((((voltage) / parR) - (offsetV / offsetR))) * inputR);
        }

        /// <summary>
        /// Returns the raw reading of an ADC channel.
        /// </summary>
        private ushort AdcReading(Latch ADCChannel)
        {
            ushort retVal = 0;
            ADCChannel.Get(ref retVal);
            return retVal;
        }
        #endregion


        #region Alignment Calc and Handlers




        //
        // Alignment Handlers and Calcs
        //
        private void LockAngleDACsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double dacValue = e.Value;

            // Row 1 sets the main-loop lock angle and row 2 the offset-loop angle. The double is
            // truncated to a byte, and other rows are ignored. New values reach hardware at the
            // next segment programming or Init.
            switch (index)
            {
                case 1: m_MainLoopLockAngle = (byte)dacValue; break;
                case 2: m_OfstLoopLockAngle = (byte)dacValue; break;
            }
        }

        private void PhaseDetGainDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double dacValue = e.Value;

            // Row 1 feeds DualWide programming and row 2 DualSlow.
            switch (index)
            {
                case 1: m_MainLoopPhaseDetGain_DLW = (byte)dacValue; break;
                case 2: m_MainLoopPhaseDetGain_DLN = (byte)dacValue; break;
            }
        }

        private void PretuneDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double pretuneVal = e.Value;

            // Rows 1-3 are slope, offset and sensitivity. Slope and offset drive
            // ComputeMLPretuneDACVal, ZeroMLIntegratorVoltage and the SSM pretune latches;
            // sensitivity drives ComputeDelayCompensation.
            switch (index)
            {
                case 1: m_PretuneDacSlope = pretuneVal; break;
                case 2: m_PretuneDacOffset = pretuneVal; break;
                case 3: m_PretuneDacSensitivity = pretuneVal; break;
            }
        }

        private void YTOPrestoSigmaDeltaOrderRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double divideOrderVal = e.Value;

            // Row 1 is truncated to an int and becomes m_FracN.DitherRun at the next controller
            // programming.
            if (1 == index)
            {
                m_YTOSigmaDeltaOrder = (int)divideOrderVal;
            }
            else if (2 == index)
            {
                m_YTOSigmaDeltaOrderDegrade = (int)divideOrderVal;
            }
        }

        private void VCOPretuneDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double vcoPtVal = e.Value;

            // Quadratic VCO pretune coefficients for ComputeVCOPretuneDAC. Other rows are ignored.
            switch (index)
            {
                case 1 : m_VcoPtDacCoeffA = vcoPtVal; break;
                case 2: m_VcoPtDacCoeffB = vcoPtVal; break;
                case 3: m_VcoPtDacCoeffC = vcoPtVal; break;
            }
        }

        private void SRDBiasDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double srdBiasDacVal = e.Value;

            // Shared by the SRD defaults and alignment files. Rows 4 and 5 are rounded half up,
            // for example 127.6 → 128.
            switch (index)
            {
                case 1: m_SrdBiasDacCoeffA = srdBiasDacVal; break;
                case 2: m_SrdBiasDacCoeffB = srdBiasDacVal; break;
                case 3: m_SrdBiasDacCoeffC = srdBiasDacVal; break;
                case 4: m_SrdBiasDacPit = (int)(srdBiasDacVal + 0.5); break;
                case 5: m_SrdBiasDacMidVal = (int)(srdBiasDacVal + 0.5); break;
            }
        }

        private void YTOLOConfigOptionsRowChanged( object sender, CalFileChangedEventArgs e )
        {
            int index = e.Index;
            double dualLoopVal = e.Value;

            switch (index)
            {
                // Row 1 sets both the saved and the working center flag.
                case 1:
                {
                    if (0 == dualLoopVal)
                    {
                        m_UseSrdBiasCenterSave = false;
                    }
                    else
                    {
                        m_UseSrdBiasCenterSave = true;
                    }
                    m_UseSrdBiasCenter = m_UseSrdBiasCenterSave;
                    break;
                }
                case 2:
                {
                    if (0 == dualLoopVal)
                        { m_DumpStateOnLoUnlock = false; }
                    else
                        { m_DumpStateOnLoUnlock = true; }
                    break;
                }
                // Row 3 is accepted and ignored.
                case 3:
                {
                    break;
                }
                case 4:
                {
                    if (0 == dualLoopVal)
                        { m_Switch4800MHzReference = false; }
                    else
                        { m_Switch4800MHzReference = true; }
                    break;
                }
                case 5:
                {
                    if (0 == dualLoopVal)
                        { m_EnableNoiseFilter = false; }
                    else
                        { m_EnableNoiseFilter = true; }
                    break;
                }
                case 6:
                {
                    if (0 == dualLoopVal)
                        { m_EnableIntSwpDc = false; }
                    else
                        { m_EnableIntSwpDc = true; }
                    break;
                }
                case 7:
                {
                    // Row 7 is a one-shot command. A nonzero value writes INT_SWP_DC = 0 and
                    // INT_SWP_DCEnable = 1 to the control latch, then sets row 7 back to 0. A
                    // value of 0 does nothing, so the reset has no further effect here.
                    if (0 != dualLoopVal)
                    {
                        LOControl ctrlItem = new LOControl();
                        ctrlItem.LatchValue = (uint)ControlLatch.Value;
                        ctrlItem.INT_SWP_DC = 0; ctrlItem.INT_SWP_DCEnable = 1;
                        ControlLatch.Set(ctrlItem.LatchValue);
                        BasicCalFile file = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("YTOLODualLoopEnable");
                        // Writes row 7 back to 0 so the command is not left pending.
                        file.SetValue(7, 0, true);
                    }
                    break;
                }
                case 8:
                {
                    if (0 == dualLoopVal)
                        { m_EnablePhaseAccumPreset = false; }
                    else
                        { m_EnablePhaseAccumPreset = true; }
                    break;
                }
            }
        }

        private void YTOLOUnlockTimersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            uint units;
            int index = e.Index;
            double value = e.Value;

            // Converts seconds to ticks at SsmClockFreq / 5. Negative values become 0, and
            // anything above Max24BitValue ticks saturates at 0xFFFFFF. The limit is compared in
            // seconds first, so the multiply cannot overflow uint.
            if (value < 0)
            {
                units = 0;
            }
            else if (value > ((double)LOControlValues.Max24BitValue / (YTOSynthesizer.SsmClockFreq / 5)))
            {
                units = (uint)LOControlValues.Max24BitValue;
            }
            else
            {
                units = (uint)(value * (YTOSynthesizer.SsmClockFreq / 5));
            }

            // Rows 1-5 are the unlock timer, then the SLN, SLW, DLN and DLW cycle-slip timers.
            // Init and ProgramLOController write the unlock count; ProgramSegmentControlDevices
            // picks a cycle-slip count by mode.
            switch (index)
            {
            case (int)LOControlValues.UnlockTimerIndex:
                m_UnlockTimerCount = units;
                break;
            case (int)LOControlValues.SLNCycleSlipTimerIndex:
                m_SLNCycleSlipTimerCount = units;
                break;
            case (int)LOControlValues.SLWCycleSlipTimerIndex:
                m_SLWCycleSlipTimerCount = units;
                break;
            case (int)LOControlValues.DLNCycleSlipTimerIndex:
                m_DLNCycleSlipTimerCount = units;
                break;
            case (int)LOControlValues.DLWCycleSlipTimerIndex:
                m_DLWCycleSlipTimerCount = units;
                break;
            }
        }

        private void PretuneDACSettlingRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int topIndex = 0;
            int index = e.Index;
            double value = e.Value;

            // Two rows per table entry: even rows are delays and odd rows voltage tolerances. Row
            // 7 is entry 3 (DLW) tolerance. Rows 10 and above fall outside the five entries and
            // are ignored.
            topIndex = index / 2;
            if (topIndex < (int)LOControlValues.PretuneDACTableCount)
            {
                if (0 == (index % 2))
                { m_MainLoopPtDacDelay[topIndex] = value; }
                else
                { m_MainLoopPtDacVoltDiff[topIndex] = value; }
            }
        }

        private void DelayCompScaleRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            // Row 0 is a limit in volts, clamped to 0..6.65 and scaled so that 6.65 V equals 2048
            // counts. 3.325 V becomes 1024.
            if (index == (int)LOControlValues.GatedLODelayCompDacLimitIndex)
            {
                if (DelayCompDACVoltOffset < value)
                {
                    value = DelayCompDACVoltOffset;
                }
                else if (0 > value)
                {
                    value = 0;
                }
                m_GatedLODelayCompDacLimit = (short)(value / DelayCompDACVoltOffset * (int)LOControlValues.DelayCompDacMid);
            }
            else if ((int)LOControlValues.DelayCompScaleIndex == index)
            {
                // Row 1 is the scale factor, clamped to 0.8..1.2.
                if (MaxDelayCompScaleValue < value)
                {
                    value = MaxDelayCompScaleValue;
                }
                else if (MinDelayCompScaleValue > value)
                {
                    value = MinDelayCompScaleValue;
                }
                m_DelayCompScaleFactor = value;
            }
        }

        private void LoadTimerTimesRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            // Rows 0..23 fill the LoadTimerIndex table. Higher rows are ignored.
            if (index < (int)LOControlValues.LoadTimerTableCount)
            {
                m_LoadTimerArray[index] = value;
            }
        }

        private double VCOwait(Sync sync)
        {
            // In SweepAccuracyMode the wait is the full 16-bit timer span at the current clock:
            // 65535 / 1e6 ≈ 65.5 ms, or 65535 / 50e6 ≈ 1.31 ms. Otherwise it is 50 ms.
            if (SweepAccuracyMode)
            {
                return ((double)LOControlValues.MaxLoadTimerValue / LoadTimerClockRate(sync));
            }
            else
            {
                return VCOwaitValue;
            }
        }

        private void SetLoadTimer(LODataAcqSegment loSegment)
        {
            // Only raises LoadTimer to the table minimum. A longer time already on the segment is
            // kept.
            int index = LoadTimerIndex(loSegment.LOMode, loSegment.SweepMode);

            if (index < (int)LOControlValues.LoadTimerTableCount)
            {
                // A table entry of 0 (uncalibrated) never raises anything.
                if (loSegment.LoadTimer < m_LoadTimerArray[index])
                {
                    loSegment.LoadTimer = m_LoadTimerArray[index];
                }
            }
        }

        private int LoadTimerIndex(Agilent.Physics.LOMode loMode, LOSweepMode sweepMode)
        {
            int loadTimerIndex;

            // Mode base: SingleSlow 0, DualSlow 2, DualWide 3, any other mode 1. The default label
            // is placed mid-switch.
            switch (loMode)
            {
                case LOMode.SingleSlow:
                    loadTimerIndex = 0;
                    break;
                default:
                    loadTimerIndex = 1;
                    break;
                case LOMode.DualSlow:
                    loadTimerIndex = 2;
                    break;
                case LOMode.DualWide:
                    loadTimerIndex = 3;
                    break;
            }

            // Adds 4 for zero span or stepped, another 4 for Tune, and 12 in SweepAccuracyMode. A
            // DualWide zero-span tune in accuracy mode gives 3 + 4 + 4 + 12 = 23, the last entry.
            if (((sweepMode & LOSweepMode.ZeroSpan) != 0) || ((sweepMode & LOSweepMode.Stepped) != 0))
            {
                loadTimerIndex += 4;
            }

            if ((sweepMode & LOSweepMode.Tune) != 0)
            {
                loadTimerIndex += 4;
            }

            if (SweepAccuracyMode)
            {
                loadTimerIndex += (int)LOControlValues.LoadTimerTableCount / 2;
            }

            return loadTimerIndex;
        }

        #endregion


        #region Synth Interface Implementations
        public override void Tune(double centerFrequency, LOMode loMode)
        {
            // Forces dual-loop support on for this tune. It is restored in finally together with
            // GateMethod and GateType. TGState and RFPreselStepMode are set false and left that
            // way.
            bool dlSetting = YTOSynthesizer.sm_DualLoopEnabled;
            YTOSynthesizer.sm_DualLoopEnabled = true;
            GateMethod gSave = GateMethod;
            GateType gType = GateType;
            SweepSegmentInfo seg;

            try
            {

                BandLock = -1;

                LOBandLock = -1;

                GateMethod = GateMethod.None;
                GateType = GateType.Edge;
                // Gate-related state is cleared so the one-point segment is programmed ungated.
                TGState = false;
                RFPreselStepMode = false;

                seg = new SweepSegmentInfo();
                seg.StartFreq = centerFrequency;
                seg.StopFreq = centerFrequency;
                seg.SweepTime = 1e-3;
                seg.LOMode = loMode;

                BandBreakInfo bbreak;
                int bandIndex = 0;
                while (bandIndex < BandBreaks.Count)
                {
                    bbreak = BandBreaks[bandIndex];
                    if (bbreak.Start <= centerFrequency && bbreak.Stop >= centerFrequency)
                    {
                        break;
                    }
                    if (BandBreaks.Count == ++bandIndex)
                    {
                        throw new Exception("YTOSynthesizerRev1::Tune()");
                    }
                }

                seg.BandBreakIndex = bandIndex;

                List<SweepSegmentInfo> segments = new List<SweepSegmentInfo>();
                segments.Add(seg);

                PreviewFullSweep(segments);
                SweepSegmentInfo[] segArray = new SweepSegmentInfo[1];
                segArray = segments.ToArray();

                PostPreviewFullSweep(segArray);
                SetupFullSweep(segArray, false);

                InitNewSweep(segArray[0]);

            }
            finally
            {
                YTOSynthesizer.sm_DualLoopEnabled = dlSetting;
                GateType = gType;
                GateMethod = gSave;
            }
        }
        #endregion


        #region SegmentTable helpers
        private void SetupFullSweep(IList<SweepSegmentInfo> segments, bool programSSM)
        {
            LOSegmentTable loSegments = new LOSegmentTable(segments);
            loSegments.ProgramSSM = programSSM;

            m_LOSegments = loSegments;

            PhysicsTrace.Trace(TraceEventType.Resume, "YTOSynthesizerRev1::InitializeFullSweep");

            if (PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                StringBuilder sb = new StringBuilder();
                for (int pageNum = 0; pageNum < LOSegments.NumPages; pageNum++)
                {
                    IList<LODataAcqSegment> loSegList = LOSegments.GetPage(pageNum);
                    foreach (LODataAcqSegment lo in loSegList)
                    {
                        sb = new StringBuilder();
                        sb.Append(string.Format("LO: {0:E15}", lo.Start.LOFreq));
                        sb.Append(", ");
                        sb.Append(string.Format("{0:E15}", ((lo.SweepMode & LOSweepMode.ZeroSpan) != 0 ? lo.Start.LOFreq : lo.Stop.LOFreq)));
                        sb.Append(", ");
                        sb.Append(string.Format("{0:E15}", lo.SweepTime));
                        sb.Append(", ");
                        sb.Append(lo.LOHarmonic);
                    }
                }
            }


            AdjustLOSegmentDependencies(loSegments);

            m_LOSegments.SetCurrentPage(segments[0]);

            ProgramSegmentPage();
        }

        protected override void ProgramSegmentPage()
        {
            bool result = false;
            int tries = 0;
            int maxTries = 3;

            m_LOSegments.SetLoadedPage();

            InterruptEnableMask = 0;
            InterruptClear = 0;

            if (SuppressUnlockReporting)
            {
                maxTries = 1;
            }

            while (!result && tries++ < maxTries)
            {
                try
                {
                    result = ProgramLOController(m_LOSegments, m_LOSegments.ProgramSSM);
                }
                catch
                {

                }
            }

            if (result)
            {
                ReportClearUnlock();
            }
            else
            {
                ReportUnlock();
                if (!SuppressUnlockReporting)
                {
                    throw new Exception("LO Unlock");
                }
            }
        }

        private void AdjustLOSegmentDependencies(LOSegmentTable loSegments)
        {
            LOMode prevMode = LOMode.SingleSlow;
            LOMode currentMode = LOMode.SingleSlow;
            YTOSynthLODataAcqSegment lo;

            if (null == loSegments || 0 == loSegments.CurrentPage.Count)
            {
                throw new Exception("YTOSynthesizerRev1::AdjustLOSegmentDependencies: Null LO Segment data");
            }

            if (1 < loSegments.NumPages || 1 < loSegments.GetPage(0).Count)
            {
                m_4800MHzRefRequired = false;

                IList<LODataAcqSegment> loSegList = loSegments.GetPage(loSegments.NumPages - 1);
                YTOSynthLODataAcqSegment prevLoSegment = (YTOSynthLODataAcqSegment) loSegList[loSegList.Count - 1];

                for (int pageNum = 0; pageNum < loSegments.NumPages; pageNum++)
                {
                    foreach (LODataAcqSegment ls in loSegments.GetPage(pageNum))
                    {
                        lo = (YTOSynthLODataAcqSegment)ls;
                        if (Synthesizer.DualLoop(lo.LOMode))
                            { m_4800MHzRefRequired = true; }

                        prevMode = prevLoSegment.LOMode;
                        currentMode = lo.LOMode;

                        if (prevMode != currentMode)
                        {
                            if (Synthesizer.DualLoop(currentMode))
                            {
                                lo.FastLockEnable = false;
                                if (!Synthesizer.DualLoop(prevMode))
                                {
                                    lo.DitherResetEnable = true;
                                    lo.LoadTimer = VCOwait(lo.Sync);
                                }
                                else if (ComputeADF4113NValue(lo.OffsetLoopVCOFreq) != ComputeADF4113NValue(prevLoSegment.OffsetLoopVCOFreq))
                                {
                                    lo.DitherResetEnable = true;
                                }
                            }
                            else // Single Loop
                            {
                                if (Synthesizer.DualLoop(prevMode))
                                {
                                    lo.DitherResetEnable = true;
                                    if (YTOwait > lo.LoadTimer)
                                    {
                                        lo.LoadTimer = YTOwait;
                                    }
                                }
                            }
                        }
                        else // prevMode == currenMode
                        {
                            if (Synthesizer.DualLoop(currentMode))
                            {
                                if (ComputeADF4113NValue(lo.OffsetLoopVCOFreq) != ComputeADF4113NValue(prevLoSegment.OffsetLoopVCOFreq))
                                {
                                    lo.FastLockEnable = false;
                                    lo.DitherResetEnable = true;
                                }
                                else if (OffsetLoopGain(lo) != OffsetLoopGain(prevLoSegment))
                                {
                                    lo.FastLockEnable = false;
                                }
                            }
                        }

                        prevLoSegment = lo;
                    }
                }
            }
            else
            {
                lo = (YTOSynthLODataAcqSegment) loSegments.GetPage(0)[0];
                m_4800MHzRefRequired = Synthesizer.DualLoop(lo.LOMode);
            }
        }

        private bool ProgramLOController(LOSegmentTable loSegments, bool programSSM)
        {
            bool dualLoop = false;
            bool lockDualLoop;
            LODataAcqSegment loSegment;
            LoopControl loopControl = new LoopControl();
            SegmentControl segmentControl = new SegmentControl();
            FracNSweepInfo[] FracNInfo = new DualLoopLOFracNSweepInfo[loSegments.CurrentPage.Count];
            DelayTimer garunteeTime = new DelayTimer();
            LOControl ctrlReg;

            // Set the unlock timer value
            if (UnlockTimerLatch.Value != m_UnlockTimerCount)
            {
                UnlockTimerLatch.Set(m_UnlockTimerCount);
            }
            ctrlReg = new LOControl();
            ctrlReg.LatchValue = (uint)ControlLatch.Value;
            ctrlReg.SSMMode = 1;
            ctrlReg.LatchValue = ctrlReg.LatchValue & ~((uint)LOControlValues.LOControlSetupMask);
            ControlLatch.Set(ctrlReg.LatchValue);

            if (null != m_BusCtrl)
            {
                m_BusCtrl.EnableBufferQueue();
            }

            try
            {
                // Sweep Control: ssmmode DISABLE (enabled below)
                SkipIntSwpCountLatch.Set((byte)0);
                StepRateCountLatch.Set(0);

                if (programSSM)
                {

                    for (int i = 0; i < loSegments.CurrentPage.Count; ++i)
                    {
                        loSegment = loSegments.CurrentPage[i];
                        FracNInfo[i] = ProgramFracNSweepInfo(loSegment);
                    }
                    if (null != m_FracN)
                    {
                        m_FracN.InitializeFullSweep(FracNInfo);
                    }
                    // Start Counter: counter0 = 0;
                    StartCountLatch.Set((ushort)0);
                    // Strobes

                    StrobeLatch.Set((byte)StrobeValues.Strobe_Start_Counter);

                    for (int i = 0; i < loSegments.CurrentPage.Count; ++i)
                    {
                        loopControl = new LoopControl();
                        segmentControl = new SegmentControl();
                        loSegment = loSegments.CurrentPage[i];

                        dualLoop |= ProgramSegmentControlDevices(loSegment, ref loopControl, ref segmentControl, true, true);

                        if (GateMethod.FullGate == GateMethod && (!loSegment.HwAccListSweep))
                        {

                            if (SegmentType.DataAcq == loSegment.SegmentType)
                            {
                                segmentControl.StopFreqHold = 1;
                            }
                            GateRetraceDelayCount.Set((int)(loSegment.GatedBackupTime / 40e-9));
                        }

                        if (i >= loSegments.CurrentPage.Count - 1)
                        {
                            segmentControl.LastSegment = 1;
                        }
                        LoopControlLatch.Set(loopControl.LatchValue);
                        SegmentControlLatch.Set(segmentControl.LatchValue);
                        StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
                        StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_RAM_Write);
                    }

                }
                else
                {
                    loSegment = loSegments.CurrentPage[0];
                    FracNInfo[0] = ProgramFracNSweepInfo(loSegment);
                }

                if (null != m_FracN)
                {
                    m_FracN.DitherRun = m_YTOSigmaDeltaOrder;
                }

            }
            finally
            {
                //Latch all the values then transmit the full set of data to the FPGA
                if (null != m_BusCtrl)
                {
                    m_BusCtrl.DisableBufferQueue();
                }
            }

            garunteeTime.SetDelay(RefSigSetupDelay);

            if (null != m_BusCtrl)
            {
                m_BusCtrl.EnableBufferQueue();
            }

            try
            {
                // Setup the very first LO
                loopControl = new LoopControl();
                segmentControl = new SegmentControl();
                loSegment = loSegments.CurrentPage[0];

                dualLoop |= ProgramSegmentControlDevices(loSegment, ref loopControl, ref segmentControl, false, programSSM);


                LoopControlLatch.Set(loopControl.LatchValue);
                SegmentControlLatch.Set(segmentControl.LatchValue);
                StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);

                PretuneDacSettle(loSegment.LOMode);
                if (null != m_FracN)
                {
                    m_FracN.SetupSweep(FracNInfo[0]);
                }

                if (Synthesizer.DualLoop(loSegment.LOMode))
                {
                    lockDualLoop = true;
                    if (m_VCOpowerUpWait)
                    {
                        IoWait(VCOwait(HADS.Sync.IntSweep));
                        m_VCOpowerUpWait = false;
                    }
                    ctrlReg.VCOAutoPretuneEnable = 1;
                    ctrlReg.DelayDACControlSelect = 0;
                }
                else
                {
                    lockDualLoop = false;
                    ctrlReg.VCOAutoPretuneEnable = 0;
                    ctrlReg.DelayDACControlSelect = 1;
                }

                ctrlReg.ML_AutoLockEnable = 1;
                if (dualLoop && m_EnableIntSwpDc && (FPGAVersion >= (ushort)LOControlValues.IntSwpDcIsolatesFracN))
                    { ctrlReg.INT_SWP_DC = 1; }

                ControlLatch.Set(ctrlReg.LatchValue);

            }
            finally
            {
                if (null != m_BusCtrl)
                {
                    m_BusCtrl.DisableBufferQueue();
                    m_BusCtrl.SyncIo();
                }

                // Wait for the LOREFDETECT_L interrupt to assert
                SystemTimer.Tarry(System.Math.Max(YTOwait, garunteeTime.TimeLeft()));
            }

            bool lockStatus = WaitForLock(lockDualLoop);

            if (programSSM)
            {
                if (null != m_FracN)
                    { m_FracN.SetSegment(1); }

                StartCountLatch.Set((ushort)0);
                StrobeLatch.Set((byte)StrobeValues.Strobe_Start_Counter);
            }

            if ((!lockStatus) && (false == SuppressUnlockReporting))
            {
                uint LazarusStatus = LOStatus;
                throw new Exception(string.Format("LO Unlock: LOStatus = 0x{0:x}", LazarusStatus));
            }

            return lockStatus;
        }

        /// <summary>
        /// This function needs to fill in all values in the LoopControl and SegmentCtrl parameters.  These value will then be appended together
        /// and set to real time to be strobed to the FPGA.  All values needed in the FPGA are selected here even those who are the same as the class
        /// definition. Since they will be saved for Pretune SSM even in begining elements are 0's
        /// </summary>
        private bool ProgramSegmentControlDevices(LODataAcqSegment loSegment, ref LoopControl loopControl, ref SegmentControl segmentControl, bool targetSSM, bool enableNoiseFilter)
        {
            const uint narrowPretuneLPF = (uint)LOControlValues.PretuneLPFNarrow;
            const uint widePretuneLPF = (uint)LOControlValues.PretuneLPFWide;
            bool dualLoop = false;

            YTOSynthLODataAcqSegment loSeg = (YTOSynthLODataAcqSegment)loSegment;
            if (targetSSM && PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Start: {0:E15}, Stop: {1:E15}", loSegment.Start.Freq, ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ? loSegment.Start.Freq : loSegment.Stop.Freq)));
                System.Diagnostics.Trace.WriteLine(string.Format("SweepTime: {0:E15}, SweepRate: {1:E15}", loSegment.SweepTime, loSegment.SweepRate));
                System.Diagnostics.Trace.WriteLine(string.Format("LOStart: {0:E15}, LOStop: {1:E15}, LOMode: {2}", loSegment.Start.LOFreq, loSegment.Stop.LOFreq, loSegment.LOMode));
                System.Diagnostics.Trace.WriteLine(string.Format("Inc: {0:G}, Comp: {1:G}", ((YTOSynthLODataAcqSegment)loSegment).HiResNFIncrement, ((YTOSynthLODataAcqSegment)loSegment).HiResNFCompensation));
            }

            //
            //Setup Loop Controls
            //
            LOMode loMode = loSegment.LOMode;
            uint loopBw = narrowPretuneLPF;  //Default is narrow loop filter

            if (!loSegment.HwAccListSweep)
            {
                if (GateMethod.FullGate == GateMethod)
                {
                    segmentControl.LOGateEnable = 1;
                }
                else
                {
                    segmentControl.LOGateEnable = 0;
                }
            }
            else
            {
                segmentControl.LOGateEnable = 0;
            }


            //
            // Pretune DACs default to Single Loop, Narrow, Mode
            //
            if (Synthesizer.DualLoop(loMode))
            {
                // Pretune DAC and filter bw
                // Mode based Pretune Control
                LOSpurCtrl spurSettings = loSeg.SpurData;
                if (null != spurSettings && 0 <= spurSettings.MLLockAngle)
                {
                    MainLoopLockAngleDAC.Set((byte)(spurSettings.MLLockAngle));
                }
                else if((byte)MainLoopLockAngleDAC.Value != m_MainLoopLockAngle)
                {
                    MainLoopLockAngleDAC.Set(m_MainLoopLockAngle);
                }

                loopControl.DualSingle = (byte)LOControlValues.LoopCtrlDouble;
                loopControl.VCOon = 1;

                byte phaseDetGainDac;
                if (null != spurSettings && (LOMode.DualWide == loMode) && 0 <= spurSettings.MLPhaseDetGainDLW)
                { phaseDetGainDac = (byte)spurSettings.MLPhaseDetGainDLW; }
                else if (null != spurSettings && (LOMode.DualSlow == loMode) && 0 <= spurSettings.MLPhaseDetGainDLN)
                { phaseDetGainDac = (byte)spurSettings.MLPhaseDetGainDLN; }
                else
                { phaseDetGainDac = getMainLoopPhaseDetGain(loMode); }

                if (phaseDetGainDac != MainLoopPhaseDetGainDAC.Value)
                {
                    MainLoopPhaseDetGainDAC.Set(phaseDetGainDac);
                }

                loopControl.OffsetFilterBand = (byte)OffsetBPFControl[loSegment.LoopControlBandWidth];

                double ifDelta = Math.Abs(loSeg.OffsetFreq - SecondLOFreq);
                if (ifDelta < 1.4e9)
                    { loopControl.OL_IF1_LPF_Select = (byte)LOControlValues.OL_IF1_LPF_1_4GHz; }
                if (Math.Abs(ifDelta - (double)(loSeg.CombHarmonic) * 100e6) < YTOSynthLODataAcqSegment.DualLoopRefFreqBreakPoint)
                    { loopControl.OL_IF_Filter = 1; }
                else
                    { loopControl.OL_IF_Filter = 2; }

                double loCenter = (loSegment.Start.LOFreq + ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ? loSegment.Start.LOFreq : loSegment.Stop.LOFreq)) / 2;
                // Slope is zero in most pass bands but this forces sign bit to be set to zero if non-zero in PassBand
                PretuneSlopeLatch.Set((ushort)0);

                ushort ptDacVal = (ushort)ComputeMLPretuneDACVal(loCenter);

                PretuneOffsetLatch.Set(ptDacVal);

                if (targetSSM)
                {
                    // Defeat cap fill/discharge during "double, wide" mode Pretune sweep.
                    segmentControl.PretuneDACSampHold = 1;
                }

                if (null != spurSettings && 0 <= spurSettings.MLIFfilter)
                {
                    loopControl.ML_IF_Filter = (byte)(spurSettings.MLIFfilter & (int)LOControlValues.MLIFFilterMask);
                }
                else
                {
                    loopControl.ML_IF_Filter = (byte)LOControlValues.MLIFFilterOff;
                }


                if(loSeg.OffsetFreq > loCenter)
                { loopControl.ML_LoopPolarity = 1; }

                int lmFlip = 1;

                if(loSeg.OffsetFreq < SecondLOFreq) { lmFlip = 0; }

                int hmFlip = 1;
                if(ifDelta < (100e6 * loSeg.CombHarmonic))
                { hmFlip = 0; }

                if((lmFlip + hmFlip) != 1) { loopControl.OL_LoopPolarity = 1; }

                // LO atten for offset x2 IF chain
                loopControl.OL_Atten = VCOx2Atten(loSeg.OffsetLoopVCOFreq);

                if (enableNoiseFilter && m_EnableNoiseFilter)
                {
                    loopControl.NoiseFilterOn = 1;

                    if ((SegmentType.DataAcq == loSegment.SegmentType) && targetSSM)
                    {   // The purpose here is to adjust the settling time for a noise filter
                        // change.
                        SetLoadTimer(loSegment);
                    }
                }

                // Offset Loop Settings
                if (null != spurSettings && 0 <= spurSettings.OLLockAngle)
                {
                    OffsetLoopLockAngleDAC.Set((byte)(0xff & spurSettings.OLLockAngle));
                }
                else if ((byte)OffsetLoopLockAngleDAC.Value != m_OfstLoopLockAngle)
                {
                    OffsetLoopLockAngleDAC.Set(m_OfstLoopLockAngle);
                }

                OffsetLoopGainControl.Set(OffsetLoopGain(loSeg));

                // VCO pretune DAC
                ushort delayCompDac = ComputeVCOPretuneDAC(loSeg.OffsetLoopVCOFreq);
                DelayCompensationLatch.Set(delayCompDac);

                // SRD Bias
                byte srdPkBias = SRDBiasDACValue(loSeg.OffsetFreq);
                if ((byte)SRDBiasDAC.Value != srdPkBias)
                {
                    SRDBiasDAC.Set(srdPkBias);
                }

                //
                // VCO Ref divide
                SetADF4113NCount(ComputeADF4113NValue(loSeg.OffsetLoopVCOFreq));

                if (targetSSM && PhysicsTrace.ConvertTraceLevelToInt(PhysicsTrace.TraceLevel) > 2)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("LOCenter: {0:E15}, OffsetFreq: {1:E15}", loCenter, loSeg.OffsetFreq));
                    System.Diagnostics.Trace.WriteLine(string.Format("Ref Divisor: {0:D}, ADF4113 N: {1:D}, OffsetGain: {2:D}", loSeg.RefSelect, ComputeADF4113NValue(loSeg.OffsetLoopVCOFreq), OffsetLoopGain(loSeg)));
                    System.Diagnostics.Trace.WriteLine(string.Format("MlPtDAC: {0:D}, SrdBiasDAC: {1:D}, VCOPtDAC: {2:D}", ptDacVal, srdPkBias, delayCompDac));
                }
            }
            //
            // Using Pretune DAC Coefficients or default to Single Loop, Narrow, Mode
            //
            else
            {
                // Mode based Pretune Control

                if ((byte)MainLoopLockAngleDAC.Value != m_MainLoopLockAngle)
                {
                    MainLoopLockAngleDAC.Set(m_MainLoopLockAngle);
                }

                loopControl.DualSingle = (byte)LOControlValues.LoopCtrlSingle;

                //assure PL locking from DC if PL mode changes
                m_VCOpowerUpWait = true;

                // Pretune DAC and filter bw
                loopControl.ML_PD_GainCtrl = 0x01;

                // this variable adjusts the polarity of the pretune error
                loopControl.ML_LoopPolarity = 1;

                OffsetLoopPllIntShort.Set((ushort)LOControlValues.OLGainPLLIntShort);

                if (targetSSM)
                {
                    // Set the conversion factors in the ud and dd built ins.
                    PretuneSlopeLatch.Set( (ushort)(m_PretuneDacSlope + 0.5));
                    PretuneOffsetLatch.Set((ushort)(short)(m_PretuneDacOffset + (m_PretuneDacOffset < 0 ? -0.5 : 0.5)));
                }
                else
                {
                    // 5us sweeps and such don't enter targetSSM.  This sets an initial fixed value for this standalone sweep.
                    PretuneSlopeLatch.Set((ushort)0);
                    ushort ptDacVal = (ushort)ComputeMLPretuneDACVal(loSegment.Start.LOFreq);
                    PretuneOffsetLatch.Set(ptDacVal);
                }

                //
                // Sweeps are not guaranteed to start on segment boundaries, this check only handles the Swept Mode.
                // All combs are non-dual loop mode and can use this portion of the code.
                //
                if (LOSweepMode.Swept == loSegment.SweepMode)
                {
                    if (targetSSM && loSegment.ApplyDelayCompensation && 0 != ((ushort)(m_PretuneDacSlope + 0.5)))
                    {
                        ushort loDelayCompDac = ComputeDelayCompensation(loSegment);

                        //added boolean to lo pretune latch to gate off the DC Block sweeprate delay comp
                        if (GateMethod.FullGate != GateMethod || SegmentType.DataAcq != loSegment.SegmentType
                            || (m_GatedLODelayCompDacLimit < Math.Abs((short)loDelayCompDac - (short)LOControlValues.DelayCompDacMid))
                            )
                        {
                            DelayCompensationLatch.Set(loDelayCompDac);
                            segmentControl.GatedSwpstatusEnable = 1;
                        }
                    }
                    //
                    // These are used to determine which filter bw should be used
                    //
                    if (loSegment.SweepRate > YTOSynthesizer.sm_MaxFundamentalSweepRateSLN)
                    {
                        loopBw = widePretuneLPF;
                    }
                }
                else
                {
                    if (enableNoiseFilter && m_EnableNoiseFilter && 0 != (loSegment.SweepMode & LOSweepMode.Tune) && loSegment.SegmentType == SegmentType.DataAcq)
                    {
                        loopControl.NoiseFilterOn = 1;

                        if (targetSSM)
                        {   // The purpose here is to adjust the settling time for a noise filter
                            // change.
                            SetLoadTimer(loSegment);
                        }
                    }
                }

            }

            byte mainLoopGain = getMainLoopGain(loMode);
            if (mainLoopGain != MainLoopGainControl.Value)
            {
                MainLoopGainControl.Set(mainLoopGain);
            }

            // 100MHz level control set to reduce YTO out of band pull and crystal OCXO feed through
            Set100MHzLevelControl();

            // velocity feed forward and noise grounding relay drive control
            SetFMCoilNoiseLevel();



            StepStrobeCountLatch.Set((byte)loSegment.StepStrobeCount);

            if (0 < loSegment.SkipIntSwpCount)
            {
                segmentControl.IntSwpSkipEnable = 1;
                SkipIntSwpCountLatch.Set((byte)loSegment.SkipIntSwpCount);
            }

            //
            // This is our new synthesizer
            //
            if ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0)
            {
                segmentControl.ZeroSpan = 1;

                if ((FPGAVersion >= (ushort)LOControlValues.StopFreqHoldWorksP2Version
                    || (FPGAVersion < (ushort)LOControlValues.FirstP2Version && FPGAVersion >= (ushort)LOControlValues.RemappedPrestoResetP1Version))
                    && targetSSM && ((loSegment.SweepMode & LOSweepMode.Tune) != 0))
                {
                    segmentControl.StopFreqHold = 1;
                    dualLoop = true;

                    if (FPGAVersion >= (ushort)LOControlValues.PrestoPhasePresetVersion && m_EnablePhaseAccumPreset && ((YTOSynthLODataAcqSegment)loSegment).MLIFeffectivelyCardinal)
                    {
                        segmentControl.PrestoPhasePresetEnable = 1;
                    }
                }

            }
            else if (loSegment.SweepMode == LOSweepMode.Swept)
            {
                if (GateMethod.FullGate == GateMethod)
                {
                    if (GateType.Edge == loSegment.GateType && (!loSegment.HwAccListSweep) && ((loSegment.TGState || loSegment.RFPreselStepMode || loSegment.GateLengthUISecs < loSegment.ShortGateLengthSwitchPoint)))
                    {
                        segmentControl.ZeroSpan = 1;
                        segmentControl.StopFreqHold = 1;
                    }
                }
            }
            else
            {
                throw new Exception("YTOSynthesizerRev1::ProgramSegmentControlDevices: Invalid sweep mode");
            }


            if (0 == (int)loSegment.Sync)
            {
                segmentControl.SyncMode = (byte)LOControlValues.SyncModeAuto;
                loopBw = widePretuneLPF;
            }
            else
            {
                segmentControl.SyncMode = (byte)LOControlValues.SyncModeIntSwp;
            }

            loopControl.PretuneLPFctrl = (byte)loopBw;


            if (loSegment.LOReadyEnable)
            {
                segmentControl.LOReadyEnable = 0x01;
            }
            if (0 != (1 & (int)loSegment.LOSegmentErrorMode))
            {
                segmentControl.ErrorMode = 0x01;
            }

            segmentControl.RefSelect = (byte)((int)LOControlValues.RefSelectDivideBase - loSegment.RefSelect);

            if (targetSSM)
            {
                // Settle out to finalize SSM on DualLoop modes
                if (loSegment.DitherResetEnable)
                {
                    segmentControl.DitherResetEnable = 1;
                    if (YTOwait > loSegment.LoadTimer)
                        { loSegment.LoadTimer = YTOwait; }
                }

                if (!loSegment.FastLockEnable)
                {
                    segmentControl.RobustAutoLock = 1;
                }
            }
            else
            {
                segmentControl.RobustAutoLock = 1;
            }

            // extended LO ready
            if (loSegment.ExtendLOReady)
            {
                segmentControl.ExtendLOReady = 1;
            }

            // LoadTimer contains the stability table times.
            ushort LoadTimerCnt = 0;
            if (false == targetSSM)
            {
                LoadTimerCnt = (ushort)Math.Ceiling(ManualLoadTimerValue * LoadTimerClockRate(loSegment.Sync));
            }
            else if((uint)LOControlValues.MaxLoadTimerValue <= (uint)Math.Ceiling(loSegment.LoadTimer * LoadTimerClockRate(loSegment.Sync)))
            {
                LoadTimerCnt = (ushort)LOControlValues.MaxLoadTimerValue;
            }
            else
            {   // rounds up to avoid potential 3.9999999999999475E-05
                LoadTimerCnt = (ushort)Math.Ceiling(loSegment.LoadTimer * LoadTimerClockRate(loSegment.Sync));
            }            

            LoadTimerCountLatch.Set(LoadTimerCnt);

            if (1 < loSegment.StepRateCount)
            {
                if ((loSegment.SweepMode & LOSweepMode.Tune) != 0 || (loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 || loSegment.SweepMode == LOSweepMode.Stepped || GateMethod.FullGate == GateMethod)
                {
                    uint stepCount = 0;
                    if (GateMethod.FullGate != GateMethod
                        || (GateMethod.FullGate == GateMethod && SegmentType.Transition == loSegment.SegmentType && loSegment.HwAccListSweep))
                    {
                        stepCount = (uint)loSegment.StepCount;
                    }
                    else if (GateMethod.FullGate == GateMethod)
                    {
                        if (loSegment.GatedBackupTime >= 0 || GateType.Time == loSegment.GateType)
                        {
                            // We need to sweep until we reach the turn around point
                            stepCount = YTOSynthesizer.MaxStepCount;
                        }
                        else
                        {
                            // We stop sweeping and hold because we don't need to sweep through the turn around point.
                            stepCount = 0;
                        }
                    }
                    StepCountLatch.Set(stepCount);
                }

                StepRateCountLatch.Set(loSegment.StepRateCount - 1);
            }

            // YTO Interrupt Controls
            if (0 != (loSegment.SweepMode & LOSweepMode.ZeroSpan))
            {
                SweepStartUnlockMaskCounter.Set((ushort)0);
            }
            else if (MaxSweepStartUnlockDelay < loSegment.PreSweepTime)
            {
                SweepStartUnlockMaskCounter.Set((ushort)100); // Force 100us unlock mask on YIG LOs
            }
            else
            {
                SweepStartUnlockMaskCounter.Set((ushort)(loSegment.PreSweepTime * SweepStartUnlockMaskCountClockRate + 0.5));
            }


            // Sweep Control
            uint cycleSlipTimer = 0;
            switch ((int)loMode)
            {
                case (int)LOMode.SingleSlow:
                    cycleSlipTimer = m_SLNCycleSlipTimerCount;
                    break;
                case (int)LOMode.SingleWide:
                    cycleSlipTimer = m_SLWCycleSlipTimerCount;
                    break;
                default:
                    cycleSlipTimer = m_DLNCycleSlipTimerCount;
                    break;
                case (int)LOMode.DualWide:
                    cycleSlipTimer = m_DLWCycleSlipTimerCount;
                    break;
            }

            CycleSlipTimerCountLatch.Set(cycleSlipTimer);

            if (PostSweepDelayCounterLatch.Value != loSegment.PostSweepDelay)
            {
                PostSweepDelayCounterLatch.Set(loSegment.PostSweepDelay);
            }

            SweepDelayCounterLatch.Set(loSegment.SweepDelay);

            return dualLoop;
        }

        private LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
        {
            ArrayList retList = new ArrayList();
            bool reproPrevent;

            if (loSegment != null)
            {
                double loSegStart = ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ? loSegment.Start.LOFreq : loSegment.Stop.LOFreq);
                if (loSegStart == nextLoSegment.Start.LOFreq)
                {
                    return (LODataAcqSegment[])retList.ToArray(typeof(LODataAcqSegment));
                }
            }

            LODataAcqSegment transition;
            reproPrevent = false;
            do
            {
                if (loSegment == null || reproPrevent || (((!Synthesizer.DualLoop(nextLoSegment.LOMode))) && ((Math.Abs(((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ? loSegment.Start.LOFreq : loSegment.Stop.LOFreq) - nextLoSegment.Start.LOFreq) > YTOSynthesizer.sm_SweepHopBreakPoint))))
                {
                    transition = FillTransitionSegment(nextLoSegment.Start.LOFreq, nextLoSegment.Start.LOFreq, nextLoSegment);
                    transition.DitherResetEnable = true;
                    transition.LoadTimer = YTOwait;

                    if (Synthesizer.DualLoop(transition.LOMode))
                    {
                        transition.FastLockEnable = false;
                    }
                    else
                    {
                        transition.Start.NFFloor();
                        if (BandBreaks[nextLoSegment.LOBandIndex].Start > transition.Start.Freq)
                        {
                            transition.Start.LOFreq = nextLoSegment.Start.LOFreq;
                            transition.Start.NFCeiling();
                        }
                    }
                }
                else
                {
                    transition = FillTransitionSegment(((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ? loSegment.Start.LOFreq : loSegment.Stop.LOFreq), nextLoSegment.Start.LOFreq, nextLoSegment);
                }

                try
                {
                    transition.Apply();
                    reproPrevent = false;
                }
                catch (Exception e)
                {
                    if (reproPrevent)
                    {
                        System.Diagnostics.Trace.WriteLine(e.Message);
                        throw e;
                    }
                    reproPrevent = true;
                }
            } while (reproPrevent);

            retList.Add(transition);

            return (LODataAcqSegment[])retList.ToArray(typeof(LODataAcqSegment));
        }

        private LODataAcqSegment FillTransitionSegment(double startLOFreq, double stopLOFreq, LODataAcqSegment fromLOSegment)
        {
            LODataAcqSegment transition = (LODataAcqSegment)fromLOSegment.Clone();
            transition.SegmentType = SegmentType.Transition;
            transition.Sync = HADS.Sync.Auto;
            transition.LOReadyEnable = false;
            transition.Start.LOFreq = startLOFreq;
            transition.Stop.LOFreq = stopLOFreq;

            if (Synthesizer.DualLoop(transition.LOMode))
            {
                transition.LOMode = LOMode.DualWide;
                transition.SweepRate = YTOSynthesizer.sm_MaxFundamentalSweepRateDLW;
                transition.MaximumSweepRate = YTOSynthesizer.sm_MaxFundamentalSweepRateDLW;
                if (startLOFreq == stopLOFreq)
                {
                    transition.DataAcqSweepTime = YTOwait;
                }
            }
            else
            {
                transition.LOMode = LOMode.SingleWide;
                transition.SweepRate = YTOSynthesizer.sm_MaxFundamentalSweepRateSLW;
                transition.MaximumSweepRate = YTOSynthesizer.sm_MaxFundamentalSweepRateSLW;
                if (startLOFreq == stopLOFreq)
                {
                    transition.DataAcqSweepTime = YTOwait;
                }
            }
            //set it to NONE because the DataLOSError does NOT implement Unlock.Set(true) and the go to StateDone
            transition.LOSegmentErrorMode = LOSegmentErrorMode.None;
            transition.ConfigureRefSelect = ConfigureRefSelect.Manual;
            transition.PostSweepDelay = 0;
            transition.SweepDelay = 0;
            transition.SkipIntSwpCount = 0;

            return transition;
        }

        private FracNSweepInfo ProgramFracNSweepInfo(LODataAcqSegment loSegment)
        {
            YTOSynthLODataAcqSegment sa = (YTOSynthLODataAcqSegment)loSegment;
            DualLoopLOFracNSweepInfo fracN = null;

            if (Synthesizer.DualLoop(loSegment.LOMode))
            {
                fracN = new DualLoopLOFracNSweepInfo(1.0);
                fracN.Start.HiResFreq = sa.DualLoopNFStartFreq;
                fracN.Stop.HiResFreq = sa.DualLoopNFStopFreq;
                fracN.PostStop.HiResFreq = sa.DualLoopNFStopFreq;
                fracN.PreStart.SetNF(sa.HiResNFCompensation);
                fracN.Increment.SetNF(sa.HiResNFIncrement);
            }
            else
            {
                fracN = new DualLoopLOFracNSweepInfo(loSegment.RefFreq);
                fracN.Start.Freq = loSegment.Start.FracNFreq;

                if ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0)
                {
                    fracN.Stop.Freq = loSegment.Stop.FracNFreq;
                    fracN.PostStop.Freq = loSegment.Stop.FracNFreq;
                    fracN.Increment.SetNF(sa.HiResNFIncrement);
                    fracN.Step.NF = loSegment.NFStep;
                    fracN.PreStart.SetNF(sa.HiResNFCompensation);
                }
                else if (loSegment.SweepMode == LOSweepMode.Swept)
                {
                    if (GateMethod.FullGate == GateMethod && !loSegment.HwAccListSweep)
                    {
                        fracN.Stop.Freq = loSegment.Stop.FracNFreq;

                        if (GateType.Edge == loSegment.GateType)
                        {
                            if (loSegment.TGState || loSegment.RFPreselStepMode || loSegment.GateLengthUISecs < loSegment.ShortGateLengthSwitchPoint)
                            {
                                fracN.PostStop.Freq = loSegment.GateBackupNFStep * loSegment.RefFreq;
                            }
                            else
                            {
                                fracN.PostStop.Freq = loSegment.Stop.FracNFreq;
                            }
                        }
                        else //GateType.Time
                        {
                            fracN.PostStop.Freq = loSegment.Stop.FracNFreq;
                        }
                    }
                    else
                    {
                        fracN.Stop.Freq = loSegment.DataAcqStop.FracNFreq;
                        fracN.PostStop.Freq = loSegment.Stop.FracNFreq;
                    }
                    fracN.Increment.SetNF(sa.HiResNFIncrement);
                    fracN.PreStart.SetNF(sa.HiResNFCompensation);
                    fracN.Step.NF = loSegment.GateBackupNFStep;

                }
                else if (loSegment.SweepMode == LOSweepMode.Stepped)
                {
                    fracN.Start.Freq = loSegment.Start.FracNFreq;
                    fracN.Stop.Freq = loSegment.Stop.FracNFreq;
                    fracN.PostStop.Freq = loSegment.Stop.FracNFreq;
                    fracN.Increment.SetNF(sa.HiResNFIncrement);
                    fracN.Step.NF = loSegment.NFStep;
                    fracN.GateBackupStep.NF = loSegment.GateBackupNFStep;
                    fracN.PreStart.SetNF(sa.HiResNFCompensation);
                }
                else
                {
                    throw new Exception("Invalid sweep mode");
                }
            }
            return fracN;
        }


        #endregion



        #region YTO Synthesizer calculations

        /// <summary>
        /// Returns the clock rate of the load timer for the given sync mode.
        /// </summary>
        private double LoadTimerClockRate(Sync sync)
        {
            double rate = SlowLoadTimerClockRate;

            if (FPGAVersion < (ushort)LOControlValues.LockTimerOldClockVersion
                || (FPGAVersion >= (ushort)LOControlValues.LockTimerNewClockVersion && 0 == (int)sync))
            {
                rate = FastLoadTimerClockRate;
            }

            return rate;
        }

        /// <summary>
        /// Computes the pretune DAC step needed to drive the main loop integrator voltage to zero.
        /// </summary>
        private int DeltaOffset(double errorVoltage)
        {
            double delta;

            if (Math.Abs(errorVoltage) > (int)LOControlValues.MLPreTuneJumpStepThrehold)
            {
                delta = errorVoltage * (int)LOControlValues.MLPreTuneVoltJumpFactr;
            }
            else
            {
                delta = errorVoltage * (int)LOControlValues.MLPreTuneVoltStepFactr;
            }

            return (int)(delta + (delta >= 0 ? 0.5 : -0.5));
        }

        /// <summary>
        /// Writes m_iPretuneOffset directly to the main loop pretune DAC and waits for it to settle.
        /// </summary>
        private void DirectSetMLPretuneDAC()
        {
            PretuneSlopeLatch.Set((ushort)0);
            PretuneOffsetLatch.Set((ushort)(short)m_iPretuneOffset);
            StrobeLatch.Set((byte)StrobeValues.Strobe_SCL_SCD_Latch);
            PretuneDacSettle();
        }

        private ushort ComputeDelayCompensation(LODataAcqSegment loSegment)
        {
            if ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0)
            {
                return 0;
            }
            double sweepRateGhzPerSec = (loSegment.Stop.LOFreq - loSegment.Start.LOFreq) / (loSegment.SweepTime * 1e9);
            double mainCoilCurrentChangePerSec = m_PretuneDacSensitivity / MainCoilResistance / MainCoilConversion;
            double voltageLimFilteredLowside = sweepRateGhzPerSec / mainCoilCurrentChangePerSec *
                MainCoilInductance / MainCoilDampingResistance * SummingNodeVoltageGain;
            int delayComp = (int)(m_DelayCompScaleFactor * (voltageLimFilteredLowside + DelayCompDACVoltOffset) /
                DelayCompDACVoltRange * (int)LOControlValues.DelayCompDacRes + 0.5);

            if (delayComp >= (int)LOControlValues.DelayCompDacRes)
            {
                delayComp = (int)LOControlValues.DelayCompDacRes - 1;
            }
            else if (0 > delayComp)
            {
                delayComp = 0;
            }

            return (ushort)delayComp;
        }

        private ushort ComputeVCOPretuneDAC(double VCOFreq)
        {
            int VCOPretuneDAC = (int)(((m_VcoPtDacCoeffA * VCOFreq * VCOFreq
                + m_VcoPtDacCoeffB * VCOFreq + m_VcoPtDacCoeffC)
                * VCOPretuneVoltScale2 / VCOPretuneVoltScale1
                / VCOPretuneDACScale / VCOPretuneDACVoltRange)
                * (int)LOControlValues.DelayCompDacRes + 0.5);

            if (VCOPretuneDAC >= (int)LOControlValues.DelayCompDacRes)
            {
                VCOPretuneDAC = (int)LOControlValues.DelayCompDacRes - 1;
            }
            else if (0 > VCOPretuneDAC)
            {
                VCOPretuneDAC = 0;
            }

            return (ushort)VCOPretuneDAC;
        }

        private byte VCOx2Atten(double VCOFreq)
        {
            int retVal = (int)(((int)LOControlValues.VCOx2AttenPoint - VCOx2AttenSlope*VCOFreq) + 0.5);

            if ((int)LOControlValues.VCOx2AttenMax < retVal)
            {
                retVal = (int)LOControlValues.VCOx2AttenMax;
            }
            else if (0 > retVal)
            {
                retVal = 0;
            }

            return (byte)((int)LOControlValues.VCOx2AttenMax - retVal);
        }
        private int ComputeADF4113NValue(double VCOFreq)
        {
            return (int)(VCOFreq * 2.4e-7 + 0.5);
        }

        private void SetADF4113NCount(int N)
        {
            PLL_BCounter.Set((ushort)(N / 16));
            PLL_ACounter.Set((ushort)(N % 16));
        }

        /// <summary>
        /// This function read class members and calculates a DAC value for the main loop pretune DAC from the LO frequency.
        /// </summary>
        /// <param name="loFreq"></param>
        /// <returns></returns>
        private short ComputeMLPretuneDACVal(double loFreq)
        {
            int iOffset = (int)((loFreq / YTOSynthLODataAcqSegment.SingleLoopRefFreq) * m_PretuneDacSlope / (int)LOControlValues.DLMLPreTuneSlopeScale + m_PretuneDacOffset + 0.5);
            // verify Pretune DAC DAC will be in range
            if ((0 > iOffset) || ((int)LOControlValues.MLPreTuneDACMax < iOffset))
            { iOffset = (int)LOControlValues.MLPreTuneDACMid; }

            return (short)iOffset;
        }

        /// <summary>
        /// Check for LO lock on 2 consecutive samples taken LockWaitPeriod apart, for at most
        /// ProgramLOControllerLockWait seconds.
        /// </summary>
        private bool WaitForLock(bool dualLoop)
        {
            if (0 < FPGAVersion)
            {
                uint lockMask;
                uint status;
                bool locked = false;
                int tries = 0;
                int lockedCount = 0;
                int maxTries = (int)Math.Ceiling(ProgramLOControllerLockWait / LockWaitPeriod);

                if (dualLoop)
                    { lockMask = (uint)LOControlValues.MainLoopLockMask | (uint)LOControlValues.OffsetLoopLockMask; }
                else
                    { lockMask = (uint)LOControlValues.MainLoopLockMask; }

                while (tries++ < maxTries)
                {
                    status = LOStatus;
                    if ((status & lockMask) != (uint)LOControlValues.LOLocked)
                    {
                        PhysicsTrace.Trace(TraceEventType.Resume, string.Format("YTOSynthesizerRev1::WaitForLock() LOStatus = 0x{0:x}", status));
                        lockedCount = 0;
                    }
                    else if (2 <= ++lockedCount)
                    {
                        locked = true;
                        break;
                    }
                    SystemTimer.Tarry(LockWaitPeriod);
                }

                return locked;
            }
            else
                { return true; }
        }

        private void IoWait(double sec)
        {
            if (sec > 0.0)
            {
                if (null != m_BusCtrl)
                {
                    m_BusCtrl.IoWait(sec);
                }
                else
                {
                    SystemTimer.Tarry(sec);
                }
            }
        }

        private void PretuneDacSettle()
        {
            PretuneDacWait(m_MainLoopPtDacDelay[(int)LOControlValues.PretuneDACTableAlignIndex],
                            m_MainLoopPtDacVoltDiff[(int)LOControlValues.PretuneDACTableAlignIndex]);
        }

        private void PretuneDacSettle(Agilent.Physics.LOMode mode)
        {
            int ptDacTableIndex = 0;

            switch (mode)
            {
                case LOMode.SingleSlow:
                    ptDacTableIndex = (int)LOControlValues.PretuneDACTableSLNIndex;
                    break;
                case LOMode.SingleWide:
                    ptDacTableIndex = (int)LOControlValues.PretuneDACTableSLWIndex;
                    break;
                default:
                    ptDacTableIndex = (int)LOControlValues.PretuneDACTableDLNIndex;
                    break;
                case LOMode.DualWide:
                    ptDacTableIndex = (int)LOControlValues.PretuneDACTableDLWIndex;
                    break;
            }

            PretuneDacWait(m_MainLoopPtDacDelay[ptDacTableIndex],
                            m_MainLoopPtDacVoltDiff[ptDacTableIndex]);
        }

        private double PretuneDacWait(double delay, double maxDif)
        {
            double Vint;
            int loops = 0;
            double oldTune = 99.99;
            DelayTimer timeOutTimer = new DelayTimer(MLPtDacTimeout);

            do
            {
                Vint = MLPreTuneVoltage;

                if ((Math.Abs((double)(oldTune - Vint))) <= maxDif)
                    break;
                oldTune = Vint;

                if ((0 == loops++) && (delay < MLPtDacReadWait))
                    { SystemTimer.Tarry(MLPtDacReadWait); }
                else
                    { SystemTimer.Tarry(delay); }

            }
            while (false == timeOutTimer.DelayDone());

            return (MLPtDacTimeout - timeOutTimer.TimeLeft());
        }


        #endregion

        #region Hardware Calibration Data related methods

        #region Fault Detective

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                //
                // Fault Detective
                //
                case EepromCalDataEnum.FaultDetectiveFileNum:
                    WriteFaultDetectiveData(file, LoFaultDetLatch);
                    break;

                //
                // Pretune DAC Cal File
                //
                case EepromCalDataEnum.PretuneDACDefaults:
                    WriteMLPretuneDacCal(file);
                    break;

                //
                // VCO Pretune DAC Cal File
                //
                case EepromCalDataEnum.VCOPretuneDACDefaults:
                    WriteOLPretuneDacCal(file);
                    break;

                //
                // SRD Bias DAC Defaults
                //
                case EepromCalDataEnum.SRDBiasDACDefaults:
                    WriteSRDBiasDacDefaults(file);
                    break;

                default:
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("YTOSynthesizerRev1::WriteCalFile: File number {0} not supported", fileN));
                    break;
            }
        }
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            switch (fileN)
            {
                //
                // Fault Detective
                //
                case EepromCalDataEnum.FaultDetectiveFileNum:
                    ReadFaultDetectiveData(file, LoFaultDetLatch);
                    break;

                //
                // Pretune DAC Cal File
                //
                case EepromCalDataEnum.PretuneDACDefaults:
                    ReadMLPretuneDacCal( file );
                    break;

                //
                // VCO Pretune DAC Cal File
                //
                case EepromCalDataEnum.VCOPretuneDACDefaults:
                    ReadOLPretuneDacCal( file );
                    break;

                //
                // SRD Bias DAC Defaults
                //
                case EepromCalDataEnum.SRDBiasDACDefaults:
                    ReadSRDBiasDacDefaults( file );
                    break;

                default:
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("YTOSynthesizerRev1::ReadCalFile: File number {0} not supported", fileN));
                    break;
            }
        }
         #endregion

        #region Pretune DAC Cal File

        private void WriteMLPretuneDacCal(BasicCalFile file)
        {
            if (null == file.Indices || 7 != file.Indices.Count)
            {
                throw new Exception(String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName));
            }

            MlptDacData eeData = new MlptDacData(MLPTDacCalLatch);
            double value;

            foreach (int i in file.Indices)
            {
                value = file[i];
                switch (i)
                {
                    case 0:
                        eeData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.MLPTDacSlopeIndex:
                        eeData.DacSlope = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.MLPTDacOffsetIndex:
                        eeData.DacOffset = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.MLPTDacSenseIndex:
                        eeData.DacSensitivity = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.MLPTDacCoeffaIndex:
                    case EepromCalDataEnum.MLPTDacCoeffbIndex:
                    case EepromCalDataEnum.MLPTDacCoeffcIndex:
                        break;
                    default:
                        throw new Exception(String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile overflow", file.FileName));
                }
            }

            eeData.CheckSum = IPAddress.HostToNetworkOrder(eeData.ComputeCheckSum());

            eeData.Write();
        }

        private void ReadMLPretuneDacCal(BasicCalFile file)
        {
            if (null == file.Indices || 7 != file.Indices.Count)
            {
                throw new Exception(String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName));
            }

            MlptDacData eeData = new MlptDacData(MLPTDacCalLatch);

            eeData.Read();

            if (eeData.ComputeCheckSum() != IPAddress.NetworkToHostOrder(eeData.CheckSum))
            {
                throw new Exception(String.Format("YTOSynthesizerRev1::ReadMLPretuneDacCal: {0} Checksum failure", MLPTDacCalLatch.Name));
            }

            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case 0:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.DateTime);
                        break;
                    case EepromCalDataEnum.MLPTDacSlopeIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.DacSlope);
                        break;
                    case EepromCalDataEnum.MLPTDacOffsetIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.DacOffset);
                        break;
                    case EepromCalDataEnum.MLPTDacSenseIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.DacSensitivity);
                        break;
                    case EepromCalDataEnum.MLPTDacCoeffaIndex:
                    case EepromCalDataEnum.MLPTDacCoeffbIndex:
                    case EepromCalDataEnum.MLPTDacCoeffcIndex:
                        break;
                    default:
                        throw new Exception(String.Format("YTOSynthesizerRev1::ReadMLPretuneDacCal: {0}; CalFile overflow", file.FileName));
                }
            }
        }
        #endregion

        #region VCO Pretune DAC Cal File
        private void WriteOLPretuneDacCal(BasicCalFile file)
        {
            if (null == file.Indices || 7 != file.Indices.Count)
            {
                throw new Exception(String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName));
            }

            OlptDacData eeData = new OlptDacData(OLPTDacCalLatch);
            double value;

            foreach (int i in file.Indices)
            {
                value = file[i];
                switch (i)
                {
                    case 0:
                        eeData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.OLPTDacCoeffaIndex:
                        eeData.CoeffA = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.OLPTDacCoeffbIndex:
                        eeData.CoeffB  = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.OLPTDacCoeffcIndex:
                        eeData.CoeffC = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.OLPTDacVCOfreq1Index:
                        eeData.Freq1 = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.OLPTDacVCOfreq2Index:
                        eeData.Freq2 = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.OLPTDacVCOfreq3Index:
                        eeData.Freq3 = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    default:
                        throw new Exception(String.Format("YTOSynthesizerRev1::WriteOLPretuneDacCal: {0}; CalFile overflow", file.FileName));
                }
            }

            eeData.CheckSum = IPAddress.HostToNetworkOrder(eeData.ComputeCheckSum());

            eeData.Write();
        }

        private void ReadOLPretuneDacCal(BasicCalFile file)
        {
            if (null == file.Indices || 7 != file.Indices.Count)
            {
                throw new Exception(String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName));
            }

            OlptDacData eeData = new OlptDacData(OLPTDacCalLatch);

            eeData.Read();

            if (IPAddress.NetworkToHostOrder(eeData.CheckSum) != eeData.ComputeCheckSum())
            {
                throw new Exception(String.Format("YTOSynthesizerRev1::ReadOLPretuneDacCal: {0} Checksum failure", OLPTDacCalLatch.Name));
            }

            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case 0:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.DateTime);
                        break;
                    case EepromCalDataEnum.OLPTDacCoeffaIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.CoeffA);
                        break;
                    case EepromCalDataEnum.OLPTDacCoeffbIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.CoeffB);
                        break;
                    case EepromCalDataEnum.OLPTDacCoeffcIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.CoeffC);
                        break;
                    case EepromCalDataEnum.OLPTDacVCOfreq1Index:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.Freq1);
                        break;
                    case EepromCalDataEnum.OLPTDacVCOfreq2Index:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.Freq2);
                        break;
                    case EepromCalDataEnum.OLPTDacVCOfreq3Index:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.Freq3);
                        break;
                    default:
                        throw new Exception(String.Format("YTOSynthesizerRev1::ReadOLPretuneDacCal: {0}; CalFile overflow", file.FileName));
                }
            }
        }
        #endregion

        #region SRD Bias DAC Defaults

        private void WriteSRDBiasDacDefaults(BasicCalFile file)
        {
            if (null == file.Indices || 12 != file.Indices.Count)
            {
                throw new Exception(String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName));
            }

            SrdDefaultData eeData = new SrdDefaultData(SRDBiasDacDefLatch);
            double value;

            foreach (int i in file.Indices)
            {
                value = file[i];
                switch (i)
                {
                    case 0:
                        eeData.DateTime = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.SRDBiasDacCoeffaIndex:
                        eeData.CoeffA = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.SRDBiasDacCoeffbIndex:
                        eeData.CoeffB = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.SRDBiasDacCoeffcIndex:
                        eeData.CoeffC = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.SRDBiasDacPitIndex:
                        eeData.DacPit = (byte)(value + 0.5);
                        break;
                    case EepromCalDataEnum.SRDBiasDacCenterIndex:
                        eeData.DacCenter = (byte)(value + 0.5);
                        break;
                    case EepromCalDataEnum.SRDBiasDacTempIndex:
                        LogicalMeasHW.Int16ToUInt16 tvalue = new LogicalMeasHW.Int16ToUInt16();
                        tvalue.UInt16Field = (ushort)(short)(value * 100.0 + (value >= 0 ? 0.5 : -0.5));
                        tvalue.Int16Field = IPAddress.HostToNetworkOrder(tvalue.Int16Field);
                        eeData.ExecTemp = tvalue.UInt16Field;
                        break;
                    case EepromCalDataEnum.SRDBiasDacFreqCenterIndex:
                        eeData.FreqCenter = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.SRDBiasDacFreq1Index:
                        eeData.Freq1 = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.SRDBiasDacFreq2Index:
                        eeData.Freq2 = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.SRDBiasDacFreq3Index:
                        eeData.Freq3 = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    case EepromCalDataEnum.SRDBiasDacFreqPitIndex:
                        eeData.FreqPit = (UInt64)EepromConverter.ConvertCalDataToEepromData(value, EepromConverter.EepromDataType.UInt64);
                        break;
                    default:
                        throw new Exception(String.Format("YTOSynthesizerRev1::WriteSRDBiasDacDefaults: {0}; CalFile overflow", file.FileName));
                }
            }

            eeData.CheckSum = IPAddress.HostToNetworkOrder(eeData.ComputeCheckSum());

            eeData.Write();
        }

        private void ReadSRDBiasDacDefaults(BasicCalFile file)
        {
            if (null == file.Indices || 12 != file.Indices.Count)
            {
                throw new Exception(String.Format("YTOSynthesizerRev1::WriteMLPretuneDacCal: {0}; CalFile count error", file.FileName));
            }

            SrdDefaultData eeData = new SrdDefaultData(SRDBiasDacDefLatch);

            eeData.Read();

            if (IPAddress.NetworkToHostOrder(eeData.CheckSum) != eeData.ComputeCheckSum())
            {
                throw new Exception(String.Format("YTOSynthesizerRev1::ReadSRDBiasDacDefaults: {0} Checksum failure", SRDBiasDacDefLatch.Name));
            }

            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case 0:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.DateTime);
                        break;
                    case EepromCalDataEnum.SRDBiasDacCoeffaIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.CoeffA);
                        break;
                    case EepromCalDataEnum.SRDBiasDacCoeffbIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.CoeffB);
                        break;
                    case EepromCalDataEnum.SRDBiasDacCoeffcIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.CoeffC);
                        break;
                    case EepromCalDataEnum.SRDBiasDacPitIndex:
                        file[i] = eeData.DacPit;
                        break;
                    case EepromCalDataEnum.SRDBiasDacCenterIndex:
                        file[i] = eeData.DacCenter;
                        break;
                    case EepromCalDataEnum.SRDBiasDacTempIndex:
                        LogicalMeasHW.Int16ToUInt16 tvalue = new LogicalMeasHW.Int16ToUInt16();
                        tvalue.UInt16Field = eeData.ExecTemp;
                        tvalue.Int16Field = IPAddress.NetworkToHostOrder(tvalue.Int16Field);
                        file[i] = tvalue.Int16Field / 100.0;
                        break;
                    case EepromCalDataEnum.SRDBiasDacFreqCenterIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.FreqCenter);
                        break;
                    case EepromCalDataEnum.SRDBiasDacFreq1Index:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.Freq1);
                        break;
                    case EepromCalDataEnum.SRDBiasDacFreq2Index:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.Freq2);
                        break;
                    case EepromCalDataEnum.SRDBiasDacFreq3Index:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.Freq3);
                        break;
                    case EepromCalDataEnum.SRDBiasDacFreqPitIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(eeData.FreqPit);
                        break;
                    default:
                        throw new Exception(String.Format("YTOSynthesizerRev1::ReadSRDBiasDacDefaults: {0}; CalFile overflow", file.FileName));
                }
            }
        }

        #endregion
        #endregion Hardware Calibration Data related methods
        #endregion PrivateProtectedMethods

        #region Latch fields
        #region Latch definitions
        private class SegmentControl
        {
            public byte LastSegment;
            public byte LOGateEnable;
            public byte ZeroSpan;
            public byte SyncMode;
            public byte PrestoPhasePresetEnable;
            public byte ErrorMode;
            public byte GatedSwpstatusEnable;
            public byte LOReadyEnable;
            public byte RefSelect;
            public byte PretuneDACSampHold;
            public byte IntSwpSkipEnable;
            public byte DitherResetEnable;
            public byte ExtendLOReady;
            public byte PLLShortEnable;
            public byte StopFreqHold;
            public byte ZeroSpanStepEnable;
            public byte RobustAutoLock;


            public uint LatchValue
            {
                get
                {
                    return (uint)(
                        (LastSegment & 0x01)
                        | ((LOGateEnable & 0x01) << 1)
                        | ((ZeroSpan & 0x01) << 2)
                        | ((SyncMode & 0x03) << 3)
                        | ((PrestoPhasePresetEnable & 0x01) << 5)
                        | ((ErrorMode & 0x01) << 6)
                        | ((GatedSwpstatusEnable & 0x01) << 7)
                        | ((LOReadyEnable & 0x01) << 8)
                        | ((RefSelect & 0x07) << 9)
                        | ((PretuneDACSampHold & 0x01) << 12)
                        | ((IntSwpSkipEnable & 0x01) << 13)
                        | ((DitherResetEnable & 0x01) << 14)
                        | ((ExtendLOReady & 0x01) << 15)
                        | ((PLLShortEnable & 0x01) << 16)
                        | ((StopFreqHold & 0x01) << 17)
                        | ((ZeroSpanStepEnable & 0x01) << 18)
                        | ((RobustAutoLock & 0x01) << 19));
                }
            }
        }

        private class LOControl
        {
            public byte SSMMode;
            public byte MLPLLShort;
            public byte MainCoilPrechargeDC;
            public byte INT_SWP_DCEnable;
            public byte INT_SWP_DC;
            public byte VCOAutoPretuneEnable;
            public byte ForcedLORdy;
            public byte NoiseEnable;
            public byte RefDividerSyncReset;
            public byte SyncAssertDC;
            public byte DelayDACControlSelect;
            public byte AnalogMUX;
            public byte PrestoReset;
            public byte ML_AutoLockEnable;
            public byte DCM_Enable;
            public byte SCLBypassEnable;

            public uint LatchValue
            {
                get
                {
                    return (uint)(
                    (SSMMode & 0x01)
                    | ((MLPLLShort & 0x01) << 1)
                    | ((MainCoilPrechargeDC & 0x01) << 2)
                    | ((INT_SWP_DCEnable & 0x01) << 3)
                    | ((INT_SWP_DC & 0x01) << 4)
                    | ((VCOAutoPretuneEnable & 0x01) << 5)
                    | ((ForcedLORdy & 0x01) << 6)
                    | ((NoiseEnable & 0x03) << 7)
                    | ((RefDividerSyncReset & 0x01) << 9)
                    | ((SyncAssertDC & 0x01) << 10)
                    | ((DelayDACControlSelect & 0x01) << 11)
                    | ((AnalogMUX & 0x07) << 12)
                    | ((PrestoReset & 0x01) << 15)
                    | ((ML_AutoLockEnable & 0x01) << 16)
                    | ((DCM_Enable & 0x01) << 17)
                    | ((SCLBypassEnable & 0x01) << 18));
                }
                set
                {
                    SSMMode = (byte)((value) & 0x01);
                    MLPLLShort = (byte)((value >> 1) & 0x01);
                    MainCoilPrechargeDC = (byte)((value >> 2) & 0x01);
                    INT_SWP_DCEnable = (byte)((value >> 3) & 0x01);
                    INT_SWP_DC = (byte)((value >> 4) & 0x01);
                    VCOAutoPretuneEnable = (byte)((value >> 5) & 0x01);
                    ForcedLORdy = (byte)((value >> 6) & 0x01);
                    NoiseEnable = (byte)((value >> 7) & 0x03);
                    RefDividerSyncReset = (byte)((value >> 9) & 0x01);
                    SyncAssertDC = (byte)((value >> 10) & 0x01);
                    DelayDACControlSelect = (byte)((value >> 11) & 0x01);
                    AnalogMUX = (byte)((value >> 12) & 0x07);
                    PrestoReset = (byte)((value >> 15) & 0x01);
                    ML_AutoLockEnable = (byte)((value >> 16) & 0x01);
                    DCM_Enable = (byte)((value >> 17) & 0x01);
                    SCLBypassEnable = (byte)((value >> 18) & 0x01);
                }
            }
        }

        private class LoopControl
        {
            public byte OffsetFilterBand;
            public byte PretuneLPFctrl;
            public byte VCOon;
            public byte NoiseFilterOn;
            public byte ML_PD_GainCtrl;
            public byte ML_IF_Filter;
            public byte DualSingle;
            public byte ML_LoopPolarity;
            public byte OL_LoopPolarity;
            public byte OL_IF_Filter;
            public byte OL_Atten;
            public byte OL_IF1_LPF_Select;

            public uint LatchValue
            {
                get
                {
                    return (uint)(
                        (OffsetFilterBand & 0x07)
                        | ((PretuneLPFctrl & 0x03) << 3)
                        | ((VCOon & 0x01) << 5)
                        | ((NoiseFilterOn & 0x01) << 6)
                        | ((ML_PD_GainCtrl & 0x01) << 7)
                        | ((ML_IF_Filter & 0x03) << 8)
                        | ((DualSingle & 0x01) << 10)
                        | ((ML_LoopPolarity & 0x01) << 11)
                        | ((OL_LoopPolarity & 0x01) << 12)
                        | ((OL_IF_Filter & 0x03) << 13)
                        | ((OL_Atten & 0x0f) << 15)
                        | ((OL_IF1_LPF_Select & 0x01) << 19)
                        );
                }
            }
        }
        #endregion
        #endregion Latch fields
    }
}
