/*
 * Mirrors a calibration file of ADC background-calibration settings into the registers of the
 * "ManzanitaAdc" hardware object, choosing one of four slot sets for each field by gear and
 * compensation state. Bind fetches the hardware and the cal file, and Init subscribes the
 * item-changed handler. From then on the typed properties and indexed accessors read and write
 * cal-file entries at 4 × field ordinal + slot. The handler splits an entry index back into field
 * and slot, ignores slots that are not active, and copies the value into the matching register
 * fields, often into every element of a register array. Synchronize replays every field of the
 * active slot set through that handler, optionally commits the registers, and switches
 * PSocDBGCalControl depending on the gear, while CompensationState and SetGearWithSync trigger
 * that replay when the active slot set changes.
 */
using System;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// ManzanitaAdc BackgroundCalibration specifies the Analog Intermediate Frequency adc background calibration compensator
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.AdcCompensator, 
    CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class ManzanitaBackgroundCalibrationCompensator : Compensator
    {
        /// <summary>
        /// Member order defines the cal-file layout: the member with ordinal n owns entries 4n to
        /// 4n+3, one per slot set. The property offsets (for example SeedLFSR at 224 = 4 × 56) and
        /// the accessor bases 16, 26, 36, 46, 65, 80 and 94 are written against these ordinals, so
        /// inserting or moving a member shifts every later entry out of step with them.
        /// </summary>
        enum CalFileIndex
        {
            IntMaxGain,
            IntMaxOffset,
            IntMaxFlash,
            AddSubOffset,
            AddSubFlashRadix,
            AddSubFlashMismatch,
            AddSubGain,
            MuOffset,
            MuFlashRadix,
            MuFlashMismatch,
            MuGain,
            LatGainFine,
            LatOffsetFine,
            LatGainCoarse,
            LatOffsetCoarse,
            LatFlash,
            /// <summary>
            /// Ordinals 16 to 55 form four blocks of ten per-stage values (IntMaxBEStg, AddSubStg,
            /// MuBEStg, LatBEStg), which the stage accessors address as block base + zero-based
            /// index.
            /// </summary>
            IntMaxBEStg01,
            IntMaxBEStg02,
            IntMaxBEStg03,
            IntMaxBEStg04,
            IntMaxBEStg05,
            IntMaxBEStg06,
            IntMaxBEStg07,
            IntMaxBEStg08,
            IntMaxBEStg09,
            IntMaxBEStg10,
            AddSubStg01Radix,
            AddSubStg02Radix,
            AddSubStg03Radix,
            AddSubStg04Radix,
            AddSubStg05Radix,
            AddSubStg06Radix,
            AddSubStg07Radix,
            AddSubStg08Radix,
            AddSubStg09Radix,
            AddSubStg10Radix,
            MuBEStg01Radix,
            MuBEStg02Radix,
            MuBEStg03Radix,
            MuBEStg04Radix,
            MuBEStg05Radix,
            MuBEStg06Radix,
            MuBEStg07Radix,
            MuBEStg08Radix,
            MuBEStg09Radix,
            MuBEStg10Radix,
            LatBEStg01Radix,
            LatBEStg02Radix,
            LatBEStg03Radix,
            LatBEStg04Radix,
            LatBEStg05Radix,
            LatBEStg06Radix,
            LatBEStg07Radix,
            LatBEStg08Radix,
            LatBEStg09Radix,
            LatBEStg10Radix,
            /// <summary>
            /// Ordinal 56; the change handler has no case for it, so a stored value goes no further
            /// than the cal file.
            /// </summary>
            SeedLFSR,
            DitherFlipEn,
            ChopFlipEn,
            FlashPermuteFlipEn,
            FlashThreshDithFlipEn,
            CmosThreshDithFlipEn,
            GainEn,
            OffsetEn,
            FlashRadixEn,
            /// <summary>
            /// FlashMismatchEn0 to 14 (ordinals 65 to 79) and CmosRadixEn0 to 9 (80 to 89) have no
            /// named properties; SetFlashMismatchEn and SetCmosRadixEn index them from 65 and 80.
            /// </summary>
            FlashMismatchEn0,
            FlashMismatchEn1,
            FlashMismatchEn2,
            FlashMismatchEn3,
            FlashMismatchEn4,
            FlashMismatchEn5,
            FlashMismatchEn6,
            FlashMismatchEn7,
            FlashMismatchEn8,
            FlashMismatchEn9,
            FlashMismatchEn10,
            FlashMismatchEn11,
            FlashMismatchEn12,
            FlashMismatchEn13,
            FlashMismatchEn14,
            CmosRadixEn0,
            CmosRadixEn1,
            CmosRadixEn2,
            CmosRadixEn3,
            CmosRadixEn4,
            CmosRadixEn5,
            CmosRadixEn6,
            CmosRadixEn7,
            CmosRadixEn8,
            CmosRadixEn9,
            DitherEnable,
            ChopEnable,
            FlashPermuteEn,
            FlashThreshDitherEn,
            CmosThreshDitherEn0,
            CmosThreshDitherEn1,
            CmosThreshDitherEn2,
            CmosThreshDitherEn3,
            CmosThreshDitherEn4,
            CmosThreshDitherEn5,
            CmosThreshDitherEn6,
            CmosThreshDitherEn7,
            CmosThreshDitherEn8,
            CmosThreshDitherEn9,
            CmosThreshDitherEn10,
            CmosThreshDitherEn11,
            CmosThreshDitherEn12,
            CmosThreshDitherEn13,
            CmosThreshDitherEn14,
            DitherPDF,
            DdacFullScaleAdj,
            GainScale,
            DitherMultCoef,
            RadixPRNGCtrl,
            /// <summary>
            /// Not a field: its ordinal, 114, is the number of fields that Synchronize replays.
            /// </summary>
            CalFileEnd
        }

        /// <summary>
        /// Null when Bind finds no "ManzanitaAdc". Synchronize and the cal-file handler then do
        /// nothing.
        /// </summary>
        private ManzanitaAdc m_manzanita;
        /// <summary>
        /// Set by Bind; every property, accessor and Synchronize indexes into it, so none of them
        /// may run before Bind.
        /// </summary>
        BasicCalFile m_calFile;
        /// <summary>
        /// Raw gear as stored; slot selection goes through ApparentGear, which caps it at 3 and
        /// treats it as 0 while compensation is off.
        /// </summary>
        ManzanitaGear m_gear;


        #region Compensator Parameters

        /// <summary>
        /// Each property pair addresses one field: the plain form reads or writes the active slot
        /// (ApparentOffset), the Default form always slot 3. With compensation on and gear 1,
        /// IntMaxGain uses entry 2 and IntMaxGainDefault entry 3; with compensation off both use
        /// entry 3 and so name the same value.
        /// </summary>
        public uint IntMaxGain
        {
            // The indexer holds doubles; Convert.ToUInt32 rounds a fractional value to the nearest
            // integer and throws OverflowException for values outside the uint range.
            get { return Convert.ToUInt32(m_calFile[ApparentOffset()]); }
            set { m_calFile[ApparentOffset()] = value; }
        }
        /// <summary>
        /// Default slot: entry 3 of this field, whatever the gear or compensation state.
        /// </summary>
        public uint IntMaxGainDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset()]); }
            set { m_calFile[DefaultOffset()] = value; }
        }
        /// <summary>
        /// Offset +4 selects the next field, ordinal 1; every property below adds 4 × its
        /// CalFileIndex ordinal to the slot offset.
        /// </summary>
        public uint IntMaxOffset
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 4]); }
            set { m_calFile[ApparentOffset() + 4] = value; }
        }
        public uint IntMaxOffsetDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 4]); }
            set { m_calFile[DefaultOffset() + 4] = value; }
        }
        public uint IntMaxFlash
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 8]); }
            set { m_calFile[ApparentOffset() + 8] = value; }
        }
        public uint IntMaxFlashDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 8]); }
            set { m_calFile[DefaultOffset() + 8] = value; }
        }
        public uint AddSubOffset
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 12]); }
            set { m_calFile[ApparentOffset() + 12] = value; }
        }
        public uint AddSubOffsetDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 12]); }
            set { m_calFile[DefaultOffset() + 12] = value; }
        }
        public uint AddSubFlashRadix
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 16]); }
            set { m_calFile[ApparentOffset() + 16] = value; }
        }
        public uint AddSubFlashRadixDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 16]); }
            set { m_calFile[DefaultOffset() + 16] = value; }
        }
        public uint AddSubFlashMismatch
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 20]); }
            set { m_calFile[ApparentOffset() + 20] = value; }
        }
        public uint AddSubFlashMismatchDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 20]); }
            set { m_calFile[DefaultOffset() + 20] = value; }
        }
        public uint AddSubGain
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 24]); }
            set { m_calFile[ApparentOffset() + 24] = value; }
        }
        public uint AddSubGainDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 24]); }
            set { m_calFile[DefaultOffset() + 24] = value; }
        }
        /// <summary>
        /// 28 = 4 × 7, the MuOffset ordinal; the Mu fields occupy ordinals 7 to 10.
        /// </summary>
        public uint MuOffset
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 28]); }
            set { m_calFile[ApparentOffset() + 28] = value; }
        }
        public uint MuOffsetDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 28]); }
            set { m_calFile[DefaultOffset() + 28] = value; }
        }
        public uint MuFlashRadix
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 32]); }
            set { m_calFile[ApparentOffset() + 32] = value; }
        }
        public uint MuFlashRadixDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 32]); }
            set { m_calFile[DefaultOffset() + 32] = value; }
        }
        public uint MuFlashMismatch
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 36]); }
            set { m_calFile[ApparentOffset() + 36] = value; }
        }
        public uint MuFlashMismatchDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 36]); }
            set { m_calFile[DefaultOffset() + 36] = value; }
        }
        public uint MuGain
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 40]); }
            set { m_calFile[ApparentOffset() + 40] = value; }
        }
        public uint MuGainDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 40]); }
            set { m_calFile[DefaultOffset() + 40] = value; }
        }
        /// <summary>
        /// The Lat fine and coarse fields take ordinals 11 to 14 (bases 44 to 56) and LatFlash
        /// ordinal 15 (base 60); the ordinals after it have no named property until SeedLFSR.
        /// </summary>
        public uint LatGainFine
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 44]); }
            set { m_calFile[ApparentOffset() + 44] = value; }
        }
        public uint LatGainFineDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 44]); }
            set { m_calFile[DefaultOffset() + 44] = value; }
        }
        public uint LatOffsetFine
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 48]); }
            set { m_calFile[ApparentOffset() + 48] = value; }
        }
        public uint LatOffsetFineDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 48]); }
            set { m_calFile[DefaultOffset() + 48] = value; }
        }
        public uint LatGainCoarse
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 52]); }
            set { m_calFile[ApparentOffset() + 52] = value; }
        }
        public uint LatGainCoarseDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 52]); }
            set { m_calFile[DefaultOffset() + 52] = value; }
        }
        public uint LatOffsetCoarse
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 56]); }
            set { m_calFile[ApparentOffset() + 56] = value; }
        }
        public uint LatOffsetCoarseDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 56]); }
            set { m_calFile[DefaultOffset() + 56] = value; }
        }
        public uint LatFlash
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 60]); }
            set { m_calFile[ApparentOffset() + 60] = value; }
        }
        public uint LatFlashDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 60]); }
            set { m_calFile[DefaultOffset() + 60] = value; }
        }
        /// <summary>
        /// Jumps to 224 = 4 × 56, past the 40 stage entries at ordinals 16 to 55, which only the
        /// indexed stage accessors reach.
        /// </summary>
        public uint SeedLFSR
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 224]); }
            set { m_calFile[ApparentOffset() + 224] = value; }
        }
        public uint SeedLFSRDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 224]); }
            set { m_calFile[DefaultOffset() + 224] = value; }
        }
        /// <summary>
        /// Ordinals 57 to 61 (bases 228 to 244) feed LFSRControlRegister flip enables, which the
        /// handler casts to Manzanita.Enable.
        /// </summary>
        public uint DitherFlipEn
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 228]); }
            set { m_calFile[ApparentOffset() + 228] = value; }
        }
        public uint DitherFlipEnDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 228]); }
            set { m_calFile[DefaultOffset() + 228] = value; }
        }
        public uint ChopFlipEn
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 232]); }
            set { m_calFile[ApparentOffset() + 232] = value; }
        }
        public uint ChopFlipEnDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 232]); }
            set { m_calFile[DefaultOffset() + 232] = value; }
        }
        public uint FlashPermuteFlipEn
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 236]); }
            set { m_calFile[ApparentOffset() + 236] = value; }
        }
        public uint FlashPermuteFlipEnDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 236]); }
            set { m_calFile[DefaultOffset() + 236] = value; }
        }
        public uint FlashThreshDithFlipEn
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 240]); }
            set { m_calFile[ApparentOffset() + 240] = value; }
        }
        public uint FlashThreshDithFlipEnDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 240]); }
            set { m_calFile[DefaultOffset() + 240] = value; }
        }
        public uint CmosThreshDithFlipEn
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 244]); }
            set { m_calFile[ApparentOffset() + 244] = value; }
        }
        public uint CmosThreshDithFlipEnDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 244]); }
            set { m_calFile[DefaultOffset() + 244] = value; }
        }
        /// <summary>
        /// GainEn, OffsetEn and FlashRadixEn (ordinals 62 to 64) are copied by the handler into
        /// every item of the matching CalibrationControllerRegister array.
        /// </summary>
        public uint GainEn
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 248]); }
            set { m_calFile[ApparentOffset() + 248] = value; }
        }
        public uint GainEnDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 248]); }
            set { m_calFile[DefaultOffset() + 248] = value; }
        }
        public uint OffsetEn
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 252]); }
            set { m_calFile[ApparentOffset() + 252] = value; }
        }
        public uint OffsetEnDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 252]); }
            set { m_calFile[DefaultOffset() + 252] = value; }
        }
        public uint FlashRadixEn
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 256]); }
            set { m_calFile[ApparentOffset() + 256] = value; }
        }
        public uint FlashRadixEnDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 256]); }
            set { m_calFile[DefaultOffset() + 256] = value; }
        }
        /// <summary>
        /// Base 360 = 4 × 90: the 25 fields between 256 and 360 are the indexed FlashMismatchEn and
        /// CmosRadixEn groups.
        /// </summary>
        public uint DitherEnable
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 360]); }
            set { m_calFile[ApparentOffset() + 360] = value; }
        }
        public uint DitherEnableDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 360]); }
            set { m_calFile[DefaultOffset() + 360] = value; }
        }
        public uint ChopEnable
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 364]); }
            set { m_calFile[ApparentOffset() + 364] = value; }
        }
        public uint ChopEnableDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 364]); }
            set { m_calFile[DefaultOffset() + 364] = value; }
        }
        public uint FlashPermuteEn
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 368]); }
            set { m_calFile[ApparentOffset() + 368] = value; }
        }
        public uint FlashPermuteEnDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 368]); }
            set { m_calFile[DefaultOffset() + 368] = value; }
        }
        public uint FlashThreshDitherEn
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 372]); }
            set { m_calFile[ApparentOffset() + 372] = value; }
        }
        public uint FlashThreshDitherEnDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 372]); }
            set { m_calFile[DefaultOffset() + 372] = value; }
        }
        /// <summary>
        /// Base 436 = 4 × 109 skips CmosThreshDitherEn0 to 14 (ordinals 94 to 108), which use the
        /// indexed CmosThreshDitherEn accessors.
        /// </summary>
        public uint DitherPDF
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 436]); }
            set { m_calFile[ApparentOffset() + 436] = value; }
        }
        public uint DitherPDFDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 436]); }
            set { m_calFile[DefaultOffset() + 436] = value; }
        }
        /// <summary>
        /// Ordinal 110; the handler writes it to FrontEndRegister rather than to a calibration
        /// register.
        /// </summary>
        public uint DdacFullScaleAdj
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 440]); }
            set { m_calFile[ApparentOffset() + 440] = value; }
        }
        public uint DdacFullScaleAdjDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 440]); }
            set { m_calFile[DefaultOffset() + 440] = value; }
        }
        public uint GainScale
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 444]); }
            set { m_calFile[ApparentOffset() + 444] = value; }
        }
        public uint GainScaleDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 444]); }
            set { m_calFile[DefaultOffset() + 444] = value; }
        }
        /// <summary>
        /// Unlike the others this pair is a double with no uint conversion, so a fractional
        /// coefficient is kept in the cal file and reaches the register through FloatValue.
        /// </summary>
        public double DitherMultCoef
        {
            get { return m_calFile[ApparentOffset() + 448]; }
            set { m_calFile[ApparentOffset() + 448] = value; }
        }
        public double DitherMultCoefDefault
        {
            get { return m_calFile[DefaultOffset() + 448]; }
            set { m_calFile[DefaultOffset() + 448] = value; }
        }
        /// <summary>
        /// Last field, ordinal 113, with CalFileEnd following at 114.
        /// </summary>
        public uint RadixPRNGCtrl
        {
            get { return Convert.ToUInt32(m_calFile[ApparentOffset() + 452]); }
            set { m_calFile[ApparentOffset() + 452] = value; }
        }
        public uint RadixPRNGCtrlDefault
        {
            get { return Convert.ToUInt32(m_calFile[DefaultOffset() + 452]); }
            set { m_calFile[DefaultOffset() + 452] = value; }
        }
        /// <summary>
        /// Getter / Setter for the Gear.
        /// </summary>
        public ManzanitaGear Gear
        {
            get { return m_gear; }
            // Plain assignment: unlike SetGearWithSync it does not resynchronize, so the hardware
            // keeps the old slot set until something calls Synchronize.
            set { m_gear = value; }
        }

        /// <summary>
        /// The compensation flag decides the slot set: off forces ApparentGear to 0 and so selects
        /// the defaults in slot 3.
        /// </summary>
        public override bool CompensationState
        {
            get { return m_CompensationState; }
            set
            {
                // Only a real change resyncs, so setting the same state twice does not rewrite the
                // registers.
                if (m_CompensationState != value)
                {
                    // Stored before Synchronize runs, because ApparentGear reads this field to
                    // pick the slot that gets replayed.
                    m_CompensationState = value;

                    // With compensation turned off this pushes the defaults and leaves
                    // PSocDBGCalControl Off; turned on with a nonzero gear it pushes that gear's
                    // slot and sets the control On.
                    Synchronize();
                }
            }
        }



        #endregion

        #region CompensatorExtendPoints


        /// <summary>
        /// bind to hw
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The "as" cast leaves this null if the hardware is missing or has another type.
            // Synchronize and the cal-file handler check for null before touching it.
            m_manzanita = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
            // The explicit cast throws InvalidCastException if the factory returns another
            // cal-file type, unlike the "as" lookup above, which yields null.
            m_calFile = (BasicCalFile)Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("Aif255AdcBackgroundCalibration"); 
        }

        /// <summary>
        /// initialize
        /// </summary>
        public override void Init()
        {
            // Needs Bind to have set m_calFile first. Each call adds another subscription, so
            // calling Init twice would run the handler twice for each change.
            m_calFile.ItemChanged +=
                new BasicCalFile.ItemChangedEventHandler(ManzanitaBackgroundCalibrationItemChanged);
        }

        /// <summary>
        /// Manzanita background calibration synchronize with hardware
        /// </summary>
        public void Synchronize()
        {
            // Full replay followed by a register commit.
            Synchronize(true);
        }

        /// <summary>
        /// Manzanita background calibration synchronize with hardware
        /// </summary>
        /// <param name="syncRegisters"></param>
        public void Synchronize(bool syncRegisters)
        {
            // Without the converter there is nothing to program, and the cal file is left as it
            // is.
            if (m_manzanita == null)
            {
                return;
            }

            // Gear 0 or compensation off disables the calibration control before the registers are
            // rewritten; this path does not switch it back on at the end.
            if (ApparentGear() == 0)
            {
                m_manzanita.PSocDBGCalControl = Manzanita.Enable.Off;
            }

            // start is the slot used for every field in the loop. For example, with compensation
            // on and gear 2, start is 1, so the fields read entries 1, 5, 9 and so on up to 453.
            int start = ApparentOffset();
            for (int i = 0; i < (int)(CalFileIndex.CalFileEnd); ++i)
            {
                int idx = i * 4 + start;
                // Reuses the change handler with the value already stored, so a replay and a
                // single item change program registers the same way. With start between 0 and 3,
                // idx - 4i equals start, so the handler's slot check passes for each field.
                this.ManzanitaBackgroundCalibrationItemChanged(this, new CalFileChangedEventArgs(idx, m_calFile[idx]));
            }

            // Passing false stops after the field updates and skips SynchronizeRegisters, leaving
            // the commit to the caller.
            if (syncRegisters)
            {
                m_manzanita.SynchronizeRegisters();
            }

            // The calibration control is switched On only after the new values have been written
            // and, when requested, committed.
            if (ApparentGear() != 0)
            {
                m_manzanita.PSocDBGCalControl = Manzanita.Enable.On;
            }

        }

        

        #endregion
        #region Accessors
        /// <summary>
        /// Individual accessors for the multi elements.
        /// </summary>
        public void SetIntMaxBEStg(int index, uint value)
        {
            // index is zero-based: 0 addresses IntMaxBEStg01 (ordinal 16, base 64) and 9 addresses
            // IntMaxBEStg10 (ordinal 25); larger values address later fields of the layout.
            m_calFile[ApparentOffset() + (4 * (16 + index))] = value;
        }
        /// <summary>
        /// Reads the entry the setter writes; for example, with compensation off, GetIntMaxBEStg(2)
        /// reads 3 + 4 × 18 = 75.
        /// </summary>
        public uint GetIntMaxBEStg(int index)
        {
            return Convert.ToUInt32(m_calFile[ApparentOffset() + (4 * (16 + index))]);
        }
        public void SetIntMaxBEStgDefault(int index, uint value)
        {
            // The Default form uses slot 3 whatever the gear.
            m_calFile[DefaultOffset() + (4 * (16 + index))] = value;
        }
        public uint GetIntMaxBEStgDefault(int index)
        {
            return Convert.ToUInt32(m_calFile[DefaultOffset() + (4 * (16 + index))]);
        }
        /// <summary>
        /// The AddSubStg radix entries start at ordinal 26, directly after the ten IntMaxBEStg
        /// fields; index runs from 0 to 9.
        /// </summary>
        public void SetAddSubStgRadix(int index, uint value)
        {
            m_calFile[ApparentOffset() + (4 * (26 + index))] = value;
        }
        public uint GetAddSubStgRadix(int index)
        {
            return Convert.ToUInt32(m_calFile[ApparentOffset() + (4 * (26 + index))]);
        }
        public void SetAddSubStgRadixDefault(int index, uint value)
        {
            m_calFile[DefaultOffset() + (4 * (26 + index))] = value;
        }
        public uint GetAddSubStgRadixDefault(int index)
        {
            return Convert.ToUInt32(m_calFile[DefaultOffset() + (4 * (26 + index))]);
        }
        /// <summary>
        /// Ordinals 36 to 45; for example, with compensation on, gear 1 and index 4 the entry is 2
        /// + 4 × 40 = 162.
        /// </summary>
        public void SetMuBEStgRadix(int index, uint value)
        {
            m_calFile[ApparentOffset() + (4 * (36 + index))] = value;
        }
        public uint GetMuBEStgRadix(int index)
        {
            return Convert.ToUInt32(m_calFile[ApparentOffset() + (4 * (36 + index))]);
        }
        public void SetMuBEStgRadixDefault(int index, uint value)
        {
            m_calFile[DefaultOffset() + (4 * (36 + index))] = value;
        }
        public uint GetMuBEStgRadixDefault(int index)
        {
            return Convert.ToUInt32(m_calFile[DefaultOffset() + (4 * (36 + index))]);
        }
        /// <summary>
        /// Ordinals 46 to 55, the last stage block before SeedLFSR at 56.
        /// </summary>
        public void SetLatBEStgRadix(int index, uint value)
        {
            m_calFile[ApparentOffset() + (4 * (46 + index))] = value;
        }
        public uint GetLatBEStgRadix(int index)
        {
            return Convert.ToUInt32(m_calFile[ApparentOffset() + (4 * (46 + index))]);
        }
        public void SetLatBEStgRadixDefault(int index, uint value)
        {
            m_calFile[DefaultOffset() + (4 * (46 + index))] = value;
        }
        public uint GetLatBEStgRadixDefault(int index)
        {
            return Convert.ToUInt32(m_calFile[DefaultOffset() + (4 * (46 + index))]);
        }
        /// <summary>
        /// Fifteen flags, index 0 to 14, at ordinals 65 to 79; the handler writes each one into the
        /// same inner position of every outer FlashMismatchEn item.
        /// </summary>
        public void SetFlashMismatchEn(int index, uint value)
        {
            m_calFile[ApparentOffset() + (4 * (65 + index))] = value;
        }
        public uint GetFlashMismatchEn(int index)
        {
            return Convert.ToUInt32(m_calFile[ApparentOffset() + (4 * (65 + index))]);
        }
        public void SetFlashMismatchEnDefault(int index, uint value)
        {
            m_calFile[DefaultOffset() + (4 * (65 + index))] = value;
        }
        public uint GetFlashMismatchEnDefault(int index)
        {
            return Convert.ToUInt32(m_calFile[DefaultOffset() + (4 * (65 + index))]);
        }
        /// <summary>
        /// Ten flags, index 0 to 9, at ordinals 80 to 89, written by the handler into every outer
        /// CmosRadixEn item.
        /// </summary>
        public void SetCmosRadixEn(int index, uint value)
        {
            m_calFile[ApparentOffset() + (4 * (80 + index))] = value;
        }
        public uint GetCmosRadixEn(int index)
        {
            return Convert.ToUInt32(m_calFile[ApparentOffset() + (4 * (80 + index))]);
        }
        public void SetCmosRadixEnDefault(int index, uint value)
        {
            m_calFile[DefaultOffset() + (4 * (80 + index))] = value;
        }
        public uint GetCmosRadixEnDefault(int index)
        {
            return Convert.ToUInt32(m_calFile[DefaultOffset() + (4 * (80 + index))]);
        }
        /// <summary>
        /// Fifteen flags, index 0 to 14, at ordinals 94 to 108; unlike the other indexed groups the
        /// handler writes only one register item for each.
        /// </summary>
        public void SetCmosThreshDitherEn(int index, uint value)
        {
            m_calFile[ApparentOffset() + (4 * (94 + index))] = value;
        }
        public uint GetCmosThreshDitherEn(int index)
        {
            return Convert.ToUInt32(m_calFile[ApparentOffset() + (4 * (94 + index))]);
        }
        public void SetCmosThreshDitherEnDefault(int index, uint value)
        {
            m_calFile[DefaultOffset() + (4 * (94 + index))] = value;
        }
        public uint GetCmosThreshDitherEnDefault(int index)
        {
            return Convert.ToUInt32(m_calFile[DefaultOffset() + (4 * (94 + index))]);
        }


        /// <summary>
        /// Setter for the Gear with a potential sync - this is a split from
        /// regular registers - to avoid adding this to the regular cal file value.
        /// (Assumes that if it is dependent on gear, it needs to be re-synched
        /// when this value is changed.)
        /// </summary>
        public void SetGearWithSync(ManzanitaGear value)
        {
            // Compares apparent gears, not raw ones. With compensation off both are 0, and any
            // gear of 3 or more caps to 3, so moving from 3 to 4 would not resync.
            int old = ApparentGear();

            // Stored before the comparison so ApparentGear sees the new gear; the value is kept
            // even when no resync follows and takes effect at the next Synchronize.
            m_gear = value;

            if (ApparentGear() != old)
            {
                // Rewrites all fields from the newly active slot and switches the calibration
                // control for the new gear.
                Synchronize();
            }
        }
        #endregion

        #region CalFileItemChanged_Handler

        /// <summary>
        /// background calibraiton calfile item changed handler 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ManzanitaBackgroundCalibrationItemChanged(object sender, CalFileChangedEventArgs e)
        {
            // Converted once before the switch. Convert.ToUInt32 rounds a fractional double to the
            // nearest integer and throws OverflowException outside the uint range, and this
            // applies to DitherMultCoef entries too, although that case uses e.Value itself.
            uint value = Convert.ToUInt32(e.Value);
            int offset = 0;

            // Splits the entry index into field and slot. For example, e.Index 93 gives field 23
            // (IntMaxBEStg08) and slot 1, which passes the check below only when start is 1, that
            // is with compensation on and gear 2.
            int index = e.Index / 4;
            int subIndex = e.Index - index * 4;
            int start = ApparentOffset();
            // Writes to another gear's slot set, or to the defaults while they are not active, are
            // ignored here. They reach the hardware only after a later Synchronize selects that
            // set. Without a converter every write stays in the cal file only.
            if (subIndex != start || m_manzanita == null)
            {
                return;
            }
            // The field ordinal picks the target; SeedLFSR has no case, and it and any ordinal
            // past RadixPRNGCtrl reach default and write nothing.
            switch ((CalFileIndex)(index))
            {
                case CalFileIndex.IntMaxGain:
                    // A-array fields are broadcast: every item of
                    // BackgroundCalibrationARegisterArr gets the same value.
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].IntMaxGain.Value = value;
                    break;
                case CalFileIndex.IntMaxOffset:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].IntMaxOffset.Value = value;
                    break;
                case CalFileIndex.IntMaxFlash:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].IntMaxFlash.Value = value;
                    break;
                case CalFileIndex.AddSubOffset:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].AddSubOffset.Value = value;
                    break;
                case CalFileIndex.AddSubFlashRadix:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].AddSubFlashRadix.Value = value;
                    break;
                case CalFileIndex.AddSubFlashMismatch:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].AddSubFlashMismatch.Value = value;
                    break;
                case CalFileIndex.AddSubGain:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].AddSubGain.Value = value;
                    break;
                case CalFileIndex.MuOffset:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].MuOffset.Value = value;
                    break;
                case CalFileIndex.MuFlashRadix:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].MuFlashRadix.Value = value;
                    break;
                case CalFileIndex.MuFlashMismatch:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].MuFlashMismatch.Value = value;
                    break;



                case CalFileIndex.MuGain:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].MuGain.Value = value;
                    break;
                case CalFileIndex.LatGainFine:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].LatGainFine.Value = value;
                    break;
                case CalFileIndex.LatOffsetFine:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].LatOffsetFine.Value = value;
                    break;
                case CalFileIndex.LatGainCoarse:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].LatGainCoarse.Value = value;
                    break;
                case CalFileIndex.LatOffsetCoarse:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].LatOffsetCoarse.Value = value;
                    break;
                case CalFileIndex.LatFlash:
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationARegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationARegisterArr.Items[i].LatFlash.Value = value;
                    break;



                // Stage fields pick one element by their distance from the block's first member,
                // so IntMaxBEStg08 gives offset 7. That element is set in every item of
                // BackgroundCalibrationBRegisterArr.
                case CalFileIndex.IntMaxBEStg01:
                case CalFileIndex.IntMaxBEStg02:
                case CalFileIndex.IntMaxBEStg03:
                case CalFileIndex.IntMaxBEStg04:
                case CalFileIndex.IntMaxBEStg05:
                case CalFileIndex.IntMaxBEStg06:
                case CalFileIndex.IntMaxBEStg07:
                case CalFileIndex.IntMaxBEStg08:
                case CalFileIndex.IntMaxBEStg09:
                case CalFileIndex.IntMaxBEStg10:
                    offset = index - (int)CalFileIndex.IntMaxBEStg01;
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationBRegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationBRegisterArr.Items[i].IntMaxBEStg.Items[offset].Value = value;
                    break;
                case CalFileIndex.AddSubStg01Radix:
                case CalFileIndex.AddSubStg02Radix:
                case CalFileIndex.AddSubStg03Radix:
                case CalFileIndex.AddSubStg04Radix:
                case CalFileIndex.AddSubStg05Radix:
                case CalFileIndex.AddSubStg06Radix:
                case CalFileIndex.AddSubStg07Radix:
                case CalFileIndex.AddSubStg08Radix:
                case CalFileIndex.AddSubStg09Radix:
                case CalFileIndex.AddSubStg10Radix:
                    offset = index - (int)CalFileIndex.AddSubStg01Radix;
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationBRegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationBRegisterArr.Items[i].AddSubStgRadix.Items[offset].Value = value;
                    break;
                case CalFileIndex.MuBEStg01Radix:
                case CalFileIndex.MuBEStg02Radix:
                case CalFileIndex.MuBEStg03Radix:
                case CalFileIndex.MuBEStg04Radix:
                case CalFileIndex.MuBEStg05Radix:
                case CalFileIndex.MuBEStg06Radix:
                case CalFileIndex.MuBEStg07Radix:
                case CalFileIndex.MuBEStg08Radix:
                case CalFileIndex.MuBEStg09Radix:
                case CalFileIndex.MuBEStg10Radix:
                    offset = index - (int)CalFileIndex.MuBEStg01Radix;
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationBRegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationBRegisterArr.Items[i].MuBEStgRadix.Items[offset].Value = value;
                    break;
                case CalFileIndex.LatBEStg01Radix:
                case CalFileIndex.LatBEStg02Radix:
                case CalFileIndex.LatBEStg03Radix:
                case CalFileIndex.LatBEStg04Radix:
                case CalFileIndex.LatBEStg05Radix:
                case CalFileIndex.LatBEStg06Radix:
                case CalFileIndex.LatBEStg07Radix:
                case CalFileIndex.LatBEStg08Radix:
                case CalFileIndex.LatBEStg09Radix:
                case CalFileIndex.LatBEStg10Radix:
                    offset = index - (int)CalFileIndex.LatBEStg01Radix;
                    for (int i = 0; i < m_manzanita.BackgroundCalibrationBRegisterArr.Items.Length; i++)
                        m_manzanita.BackgroundCalibrationBRegisterArr.Items[i].LatBEStgRadix.Items[offset].Value = value;
                    break;

                // The cast to Manzanita.Enable does not check the range, because casting to an
                // enum accepts any number, so the stored value is passed on as it is.
                case CalFileIndex.DitherFlipEn:
                    m_manzanita.LFSRControlRegister.DitherFlipEn.Assert =
                        (Manzanita.Enable)value;
                    break;
                case CalFileIndex.ChopFlipEn:
                    m_manzanita.LFSRControlRegister.ChopFlipEn.Assert =
                        (Manzanita.Enable)value;
                    break;
                case CalFileIndex.FlashPermuteFlipEn:
                    m_manzanita.LFSRControlRegister.FlashPermuteFlipEn.Assert =
                        (Manzanita.Enable)value;
                    break;
                case CalFileIndex.FlashThreshDithFlipEn:
                    m_manzanita.LFSRControlRegister.FlashThreshDithFlipEn.Assert =
                        (Manzanita.Enable)value;
                    break;
                // Unlike the four single flip enables above, this one is an array, and all of its
                // items get the same value.
                case CalFileIndex.CmosThreshDithFlipEn:
                    for (int i = 0; i < m_manzanita.LFSRControlRegister.CmosThreshDithFlipEn.Items.Length; i++)
                        m_manzanita.LFSRControlRegister.CmosThreshDithFlipEn.Items[i].Assert =
                            (Manzanita.Enable)value;
                    break;



                // Enable fields are broadcast to every item of their CalibrationControllerRegister
                // array.
                case CalFileIndex.GainEn:
                    for (int i = 0; i < m_manzanita.CalibrationControllerRegister.GainEn.Items.Length; i++)
                        m_manzanita.CalibrationControllerRegister.GainEn.Items[i].Value = value;
                    break;
                case CalFileIndex.OffsetEn:
                    for (int i = 0; i < m_manzanita.CalibrationControllerRegister.OffsetEn.Items.Length; i++)
                        m_manzanita.CalibrationControllerRegister.OffsetEn.Items[i].Value = value;
                    break;
                case CalFileIndex.FlashRadixEn:
                    for (int i = 0; i < m_manzanita.CalibrationControllerRegister.FlashRadixEn.Items.Length; i++)
                        m_manzanita.CalibrationControllerRegister.FlashRadixEn.Items[i].Value = value;
                    break;
                // Each outer FlashMismatchEn item holds an inner array; offset 0 to 14 selects the
                // inner element, which is set in every outer item.
                case CalFileIndex.FlashMismatchEn0:
                case CalFileIndex.FlashMismatchEn1:
                case CalFileIndex.FlashMismatchEn2:
                case CalFileIndex.FlashMismatchEn3:
                case CalFileIndex.FlashMismatchEn4:
                case CalFileIndex.FlashMismatchEn5:
                case CalFileIndex.FlashMismatchEn6:
                case CalFileIndex.FlashMismatchEn7:
                case CalFileIndex.FlashMismatchEn8:
                case CalFileIndex.FlashMismatchEn9:
                case CalFileIndex.FlashMismatchEn10:
                case CalFileIndex.FlashMismatchEn11:
                case CalFileIndex.FlashMismatchEn12:
                case CalFileIndex.FlashMismatchEn13:
                case CalFileIndex.FlashMismatchEn14:
                    offset = index - (int)CalFileIndex.FlashMismatchEn0;
                    for (int i = 0; i < m_manzanita.CalibrationControllerRegister.FlashMismatchEn.Items.Length; i++)
                        m_manzanita.CalibrationControllerRegister.FlashMismatchEn.Items[i].Items[offset].Value = value;
                    break;
                // Same two-level pattern as FlashMismatchEn, with offset 0 to 9.
                case CalFileIndex.CmosRadixEn0:
                case CalFileIndex.CmosRadixEn1:
                case CalFileIndex.CmosRadixEn2:
                case CalFileIndex.CmosRadixEn3:
                case CalFileIndex.CmosRadixEn4:
                case CalFileIndex.CmosRadixEn5:
                case CalFileIndex.CmosRadixEn6:
                case CalFileIndex.CmosRadixEn7:
                case CalFileIndex.CmosRadixEn8:
                case CalFileIndex.CmosRadixEn9:
                    offset = index - (int)CalFileIndex.CmosRadixEn0;
                    for (int i = 0; i < m_manzanita.CalibrationControllerRegister.CmosRadixEn.Items.Length; i++)
                        m_manzanita.CalibrationControllerRegister.CmosRadixEn.Items[i].Items[offset].Value = value;
                    break;


                // DisturbanceGenerationRegister fields are single values, written once without a
                // loop.
                case CalFileIndex.DitherEnable:
                    m_manzanita.DisturbanceGenerationRegister.DitherEnable.Value = value;
                    break;
                case CalFileIndex.ChopEnable:
                    m_manzanita.DisturbanceGenerationRegister.ChopEnable.Value = value;
                    break;
                case CalFileIndex.FlashPermuteEn:
                    m_manzanita.DisturbanceGenerationRegister.FlashPermuteEn.Value = value;
                    break;
                case CalFileIndex.FlashThreshDitherEn:
                    m_manzanita.DisturbanceGenerationRegister.FlashThreshDitherEn.Value = value;
                    break;

                case CalFileIndex.CmosThreshDitherEn0:
                case CalFileIndex.CmosThreshDitherEn1:
                case CalFileIndex.CmosThreshDitherEn2:
                case CalFileIndex.CmosThreshDitherEn3:
                case CalFileIndex.CmosThreshDitherEn4:
                case CalFileIndex.CmosThreshDitherEn5:
                case CalFileIndex.CmosThreshDitherEn6:
                case CalFileIndex.CmosThreshDitherEn7:
                case CalFileIndex.CmosThreshDitherEn8:
                case CalFileIndex.CmosThreshDitherEn9:
                case CalFileIndex.CmosThreshDitherEn10:
                case CalFileIndex.CmosThreshDitherEn11:
                case CalFileIndex.CmosThreshDitherEn12:
                case CalFileIndex.CmosThreshDitherEn13:
                case CalFileIndex.CmosThreshDitherEn14:
                    // offset 0 to 14 picks one item of the single CmosThreshDitherEn array;
                    // nothing is broadcast here.
                    offset = index - (int)CalFileIndex.CmosThreshDitherEn0;
                    m_manzanita.DisturbanceGenerationRegister.CmosThreshDitherEn.Items[offset].Value = value;
                    break;

                case CalFileIndex.DitherPDF:
                    m_manzanita.DisturbanceGenerationRegister.DitherPDF.Value = value;
                    break;
                case CalFileIndex.DdacFullScaleAdj:
                    // Ordinal 110 goes to FrontEndRegister, the only field routed there.
                    m_manzanita.FrontEndRegister.DdacFullScaleAdj.Value = value;
                    break;
                case CalFileIndex.GainScale:
                    // GainScale, DitherMultCoef and RadixPRNGCtrl are broadcast to every
                    // RadixConverterControlRegisterArr item.
                    for (int i = 0; i < m_manzanita.RadixConverterControlRegisterArr.Items.Length; i++)
                        m_manzanita.RadixConverterControlRegisterArr.Items[i].GainScale.Value = value;
                    break;
                case CalFileIndex.DitherMultCoef:
                    for (int i = 0; i < m_manzanita.RadixConverterControlRegisterArr.Items.Length; i++)
                        m_manzanita.RadixConverterControlRegisterArr.Items[i].DitherMultCoeff.FloatValue = e.Value;
                    break;
                case CalFileIndex.RadixPRNGCtrl:
                    for (int i = 0; i < m_manzanita.RadixConverterControlRegisterArr.Items.Length; i++)
                        m_manzanita.RadixConverterControlRegisterArr.Items[i].RadixPRNGCtrl.Value = value;
                    break;
                // SeedLFSR and CalFileEnd end here, and so would any index past the layout.
                default:
                    break;
            }



        }
        #endregion








        #region Helper_Methods

        /// <summary>
        /// Gets apparent gear value.
        /// </summary>
        /// <returns></returns>
        private int ApparentGear()
        {
            // Compensation off yields 0 whatever the gear; otherwise the gear's numeric value
            // capped at 3. For example, on with gear 5 gives 3, and off with gear 2 gives 0.
            return Math.Min(m_CompensationState ? (int)m_gear : 0, 3);
        }

        /// <summary>
        /// Maps the apparent gear to a slot: gear 0 → 3, 1 → 2, 2 → 1, 3 → 0, so gear 0 shares slot
        /// 3 with the defaults.
        /// </summary>
        private int ApparentOffset()
        {
            return 3 - ApparentGear();
        }


        /// <summary>
        /// Slot 3 holds the defaults; with compensation off or gear 0 it is also the active slot,
        /// so a Default setter then passes the handler's slot check and changes what is pushed to
        /// the hardware.
        /// </summary>
        private int DefaultOffset()
        {
            return 3;
        }

        #endregion

    }

}
