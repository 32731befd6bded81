/*
 * Drives a Manzanita ADC through a set of hardware latches and named logical register objects, and
 * derives per-slice DDAC dither and chop values from an LFSR. The expected call order is: assign
 * the public latch fields, call Bind to bind them and fetch each register object by name from the
 * hardware manager, call Init to record whether everything was found, then call Initialize.
 * Initialize releases reset, runs the sync and XReset sequence, checks the chip revision and
 * pushes all registers. Most mode properties write fields on the shared register objects and then
 * call Synchronize(false) on the ones they touched. CorrelatorMode keeps the LC and SHF bypass
 * states in fields so that leaving the mode can put them back.
 */
using System;
using System.IO;

using System.Linq;

using System.Numerics;
using Agilent.Physics;
using Agilent.Physics.Latch;
using Agilent.Physics.RF.Compensation.Analyzer;
using Agilent.Physics.Timing;
using HADS.Manzanita;

namespace HADS
{
    /// <summary>
    /// P15 Modification for HADS
    /// Description:
    ///     Class to deal with Manzanita ADC chip as well as all the registers related to it
    /// </summary>

    public class ManzanitaAdc : LogicalMeasHW
    {
        /// <summary>
        /// ResetN is active low, so asserting it writes 0 and releasing it writes 1; XReset has the
        /// opposite polarity, with 1 asserting it.
        /// </summary>
        const byte RESETN_ASSERTED = 0;
        const byte RESETN_DEASSERTED = 1;
        const byte XRESET_ASSERTED = 1;
        const byte XRESET_DEASSERTED = 0;
        const byte TH_LEAKAGE_DISABLE_ASSERTED = 1;
        const byte TH_LEAKAGE_DISABLE_DEASSERTED = 0;
        const byte FREEZE_CLK_DIV_STATE_MACHINE = 1;
        const byte UNFREEZE_CLK_DIV_STATE_MACHINE = 0;

        // BBE latches
        public Latch ml_ResetN = null;
        /// <summary>
        /// Like ml_ResetN above, these latch fields start null and are assigned from outside. Bind
        /// calls Bind on all seven latches, including ml_PSocDBGCalControl below, without a null
        /// check, so each one must be set before Bind runs.
        /// </summary>
        public Latch ml_THLeakageDisable = null;
        public Latch ml_SXResetDisable = null;
        public Latch ml_XReset = null;
        /// <summary>
        /// ml_ChipId is only read, by ChipId, while ml_V6ManzanitaChipId is both read and written;
        /// VerifyRevision copies a verified chip ID into it.
        /// </summary>
        public Latch ml_ChipId = null;
        public Latch ml_V6ManzanitaChipId = null;

        // AIF255 hardware containing latch
        public Latch ml_PSocDBGCalControl = null;

        // Logical Hardware controllers
        private Aif255ClockDistribution m_Aif255ClockDistribution = null;
        /// <summary>
        /// Each of these is filled by Bind from a name lookup cast with 'as', so a missing entry or
        /// one of another type leaves the field null; Init then reports the hardware as invalid.
        /// </summary>
        private ManzanitaTestPoint m_TestPoint = null;
        private AnalogTimingRegister m_AnalogTimingRegister = null;
        private AnalogSpare0Register m_AnalogSpare0Register = null;
        private AnalogSpare2Register m_AnalogSpare2Register = null;
        private AnalogSpare4Register m_AnalogSpare4Register = null;
        private DisturbanceGenerationRegister m_DistGenRegister = null;
        private BackgroundCalibrationARegisterArr m_BackgroundCalibrationARegisterArr;
        private BackgroundCalibrationBRegisterArr m_BackgroundCalibrationBRegisterArr;
        private RadixConverterControlRegisterArr m_RadixConverterControlRegisterArr = null;
        private LFSRControlRegister m_LFSRControlRegister = null;
        private FrontEndRegister m_FrontEndRegister = null;
        private AnalogDACControlRegister m_AnalogDACControlRegister = null;
        private FlashAdcStageCoefficientsArr m_FlashAdcStageCoefficientsArr = null;
        private CmosPipelineCoefficientsArr m_CmosPipelineCoefficientsArr = null;
        private RadixConverterStaticCoefficientsArr m_RadixConverterStaticCoefficientsArr = null;
        private LCAndSHFControlRegisterArr m_LCAndSHFControlRegisterArr = null;
        private CalibrationControllerRegister m_CalibrationControllerRegister = null;
        private OutputDecimateControlRegister m_OutputDecimateControlRegister = null;
        private RawDataModeRegister m_RawDataModeRegister = null;
        private DataScrambleRegister m_DataScrambleRegister = null;
        /// <summary>
        /// The LFSR is neither looked up by Bind nor checked by Init. It is set through the LFSR
        /// property and must be present before GenerateDitherChop is called, which reads and
        /// rewinds its state.
        /// </summary>
        private Lfsr m_lfsr = null;

        // Supplimentary Variables
        private ManzanitaRevision m_ExpectedRevision;
        private double m_SampleRate = 0;
        private int m_Bits = 0;
        /// <summary>
        /// Set to true only by Init when every latch and register was found; Initialize does
        /// nothing to the chip while it is false.
        /// </summary>
        private bool m_ValidHardware = false;
        /// <summary>
        /// Cleared at the start of every Initialize call and set again only after the revision
        /// check passes, so a failed re-initialization makes Initialized read false.
        /// </summary>
        private bool m_Initialized;
        private bool m_CorrelatorMode = false;
        /// <summary>
        /// Hold the LC and SHF bypass states captured when CorrelatorMode is turned on, to be
        /// written back when it is turned off; before any capture both hold false.
        /// </summary>
        private bool m_LcBypassSaveState;
        private bool m_ShfBypassSaveState;
            
        /// <summary>
        /// Constructor which initializes local variables
        /// </summary>
        public ManzanitaAdc()
        {
            m_ValidHardware = false;
            m_Initialized = false;
        }
        
        /// <summary>
        /// Getter for whether ADC bypass is enabled
        /// </summary>
        /// <returns> True if the Manzanita ADC alignments are bypassed, false otherwise</returns>
        public virtual Boolean BypassAdcAlignments
        {
            // Fixed at false here, so alignments are never reported as bypassed unless a derived
            // class overrides this property.
            get
            {
                return false;
            }
        }
        
        /// <summary>
        /// Getter for whether glitch free mode is on
        /// </summary>
        public bool GlitchFreeMode
        {
            get
            {
                // Reports true only when FreezeDivider and GlitchFilterEn both read On from the
                // register object. Either bit alone gives false, for example after
                // FreezeClockDividerStateMachine(true) with the glitch filter still off.
                bool result = false;

                if (this.AnalogSpare4Register.FreezeDivider.Assert == Enable.On &&
                    this.AnalogSpare4Register.GlitchFilterEn.Assert == Enable.On)
                {
                    result = true;
                }
                return result;
            }
            set
            {
                // Both bits change together and are pushed with a single Synchronize(false).
                // Turning the mode off clears GlitchFilterEn before FreezeDivider, the reverse of
                // the order used to turn it on.
                if(value)
                {
                    this.AnalogSpare4Register.FreezeDivider.Assert = Enable.On;
                    this.AnalogSpare4Register.GlitchFilterEn.Assert = Enable.On;  
                }
                else
                {
                    this.AnalogSpare4Register.GlitchFilterEn.Assert = Enable.Off;
                    this.AnalogSpare4Register.FreezeDivider.Assert = Enable.Off;
                }
                this.AnalogSpare4Register.Synchronize(false);
            }
        }

        /// <summary>
        /// Getter/setter for whether the LC calibration is bypassed
        /// </summary>
        public Boolean LcBypass
        {
            get
            {
                // Starts true and ANDs in each LcBypass bit of every slice, stopping at the first
                // bit that is not On. For example, two slices where one has a single Off bit give
                // false; with no slices or no bits the result stays true.
                Boolean bypassed = true;

                for (int slice = 0; slice < this.LCAndSHFControlRegisterArr.Items.Length; ++slice)
                {
                    for (int i = 0; i < this.LCAndSHFControlRegisterArr.Items[slice].LcBypass.Items.Length; ++i)
                    {
                        bypassed &= this.LCAndSHFControlRegisterArr.Items[slice].LcBypass.Items[i].Assert == Enable.On;
                        if (!bypassed)
                            break;
                    }

                    if (!bypassed)
                        break;
                }

                return bypassed;
            }

            set
            {
                // Writes the same state into every LcBypass bit of every slice, then pushes the
                // whole array with one Synchronize call rather than one call per slice.
                Enable bypass = (value ? Enable.On : Enable.Off);

                for (int slice = 0; slice < this.LCAndSHFControlRegisterArr.Items.Length; ++slice)
                {
                    for (int i = 0; i < this.LCAndSHFControlRegisterArr.Items[slice].LcBypass.Items.Length; ++i)
                    {
                        this.LCAndSHFControlRegisterArr.Items[slice].LcBypass.Items[i].Assert = bypass;
                    }
                }

                this.LCAndSHFControlRegisterArr.Synchronize(false);
            }
        }

        /// <summary>
        /// Getter/setter for whether the SHF calibration is bypassed
        /// </summary>
        public Boolean ShfBypass
        {
            get
            {
                // Uses the same all-slices rule as LcBypass, but each slice has a single ShfBypass
                // bit. Any slice that is not On makes the result false, and an empty array gives
                // true.
                Boolean bypassed = true;

                for (int slice = 0; slice < this.LCAndSHFControlRegisterArr.Items.Length; ++slice)
                {
                    bypassed &= this.LCAndSHFControlRegisterArr.Items[slice].ShfBypass.Assert == Enable.On;

                    if (!bypassed)
                        break;
                }

                return bypassed;
            }
            set
            {
                // Applies one state to every slice's ShfBypass bit, then synchronizes the whole
                // LC/SHF array once, the same array object that LcBypass writes.
                Enable bypass = (value ? Enable.On : Enable.Off);

                for (int slice = 0; slice < this.LCAndSHFControlRegisterArr.Items.Length; ++slice)
                {
                    this.LCAndSHFControlRegisterArr.Items[slice].ShfBypass.Assert = bypass;
                }

                this.LCAndSHFControlRegisterArr.Synchronize(false);
            }
        }

        /// <summary>
        /// Getter/setter for whether the ADC is configured for correlation mode
        /// </summary>
        public Boolean CorrelatorMode
        {
            get
            {
                // Returns the last value written through the setter; the hardware is not read
                // back.
                return m_CorrelatorMode;
            }
            set
            {
                // Entering the mode changes the THLeakageDisable latch directly, while the
                // register field writes below take effect through the four Synchronize calls that
                // follow them.
                if (value) // Processing for entering correlator mode is checked against error output from manzanita0_apply_correlator_config2_ctl.m
                {
                    // Enable leakage current to disable track holds
                    this.THLeakageDisable = Enable.Off;
                    // Th2DisableLeak lives in FrontEndRegister and the Th1 controls live in
                    // AnalogSpare0Register, so both registers are among the four synchronized
                    // below.
                    this.FrontEndRegister.Th2DisableLeak.Assert = Enable.On;

                    // Force track holds to track and disable biasing ("leakage")
                    this.AnalogSpare0Register.Th1ForceHold.Assert = Enable.On;
                    this.AnalogSpare0Register.Th1ForceTrack.Value = (uint)TrackingState.ForceTrack;
                    this.AnalogSpare0Register.Th1DisableLeak.Value = 1;

                    // Set digital calibration dithering and chopping
                    this.DisturbanceGenerationRegister.DitherEnable.Assert = Enable.On;
                    this.DisturbanceGenerationRegister.ChopEnable.Assert = Enable.On;
                    // Dither and chop are turned on while ChopFlipEn is turned off; leaving the
                    // mode reverses all three.
                    this.LFSRControlRegister.ChopFlipEn.Assert = Enable.Off;
                    
                    // Synchronize hardware
                    this.DisturbanceGenerationRegister.Synchronize(false);
                    this.LFSRControlRegister.Synchronize(false);
                    this.FrontEndRegister.Synchronize(false);
                    this.AnalogSpare0Register.Synchronize(false);

                    // The current bypass states must be read before they are forced to true, or
                    // the forced values would be what gets restored on exit. Setting true twice in
                    // a row therefore saves true for both.
                    m_LcBypassSaveState = this.LcBypass;
                    m_ShfBypassSaveState = this.ShfBypass;
                    this.LcBypass = true;
                    this.ShfBypass = true;
                }
                else
                {
                    // Set digital calibration dithering and chopping
                    this.LFSRControlRegister.ChopFlipEn.Assert = Enable.On;
                    // Leaving the mode undoes the entry steps in reverse order and ends with the
                    // THLeakageDisable latch set back to On.
                    this.DisturbanceGenerationRegister.ChopEnable.Assert = Enable.Off;
                    this.DisturbanceGenerationRegister.DitherEnable.Assert = Enable.Off;

                    // Enable track holds and disable biasing ("leakage") to hold off
                    this.AnalogSpare0Register.Th1DisableLeak.Value = 0;
                    this.AnalogSpare0Register.Th1ForceTrack.Value = (uint)TrackingState.ForceHoldOff;
                    this.AnalogSpare0Register.Th1ForceHold.Assert = Enable.Off;
                    this.FrontEndRegister.Th2DisableLeak.Assert = Enable.Off;
                    this.THLeakageDisable = Enable.On;

                    // Synchronize hardware
                    this.DisturbanceGenerationRegister.Synchronize(false);
                    this.LFSRControlRegister.Synchronize(false);
                    this.FrontEndRegister.Synchronize(false);
                    this.AnalogSpare0Register.Synchronize(false);

                    // Writes back the states saved on entry. If the mode was never entered, both
                    // saved fields are false, so LC and SHF bypass are turned off.
                    this.LcBypass = m_LcBypassSaveState;
                    this.ShfBypass = m_ShfBypassSaveState;
                }

                m_CorrelatorMode = value;
            }
        }
        
        /// <summary>
        /// Convenience getter/setter for enabling/disabling background ADC calibration
        /// </summary>
        public Boolean BackgroundCalibrationEnable
        {
            get
            {
                // True only when every slice has gain, offset and flash radix enabled, and every
                // flash mismatch and CMOS radix stage of that slice is enabled; the first Off bit
                // ends the scan. The slice count comes from GainEn, and the other four arrays are
                // indexed with the same slice numbers.
                Boolean result = true;

                for (int slice = 0; slice < this.CalibrationControllerRegister.GainEn.Items.Length; ++slice)
                {
                    result &= this.CalibrationControllerRegister.GainEn.Items[slice].Assert == Enable.On;
                    if (!result)
                        break;

                    result &= this.CalibrationControllerRegister.OffsetEn.Items[slice].Assert == Enable.On;
                    if (!result)
                        break;

                    result &= this.CalibrationControllerRegister.FlashRadixEn.Items[slice].Assert == Enable.On;
                    if (!result)
                        break;

                    for (int stage = 0; stage < this.CalibrationControllerRegister.FlashMismatchEn.Items[slice].Items.Length; ++stage)
                    {
                        result &= this.CalibrationControllerRegister.FlashMismatchEn.Items[slice].Items[stage].Assert == Enable.On;
                        if (!result)
                            break;
                    }

                    if (!result)
                        break;

                    // The CMOS radix stage count is taken from each slice's own array, so it need
                    // not match the flash mismatch stage count.
                    for (int stage = 0; stage < this.CalibrationControllerRegister.CmosRadixEn.Items[slice].Items.Length; ++stage)
                    {
                        result &= this.CalibrationControllerRegister.CmosRadixEn.Items[slice].Items[stage].Assert == Enable.On;
                        if (!result)
                            break;
                    }

                    if (!result)
                        break;
                }

                return result;
            }

            set
            {
                Enable enable = (value ? Enable.On : Enable.Off);

                // When disabling, the PSocDBGCalControl latch is turned off before any per-slice
                // enable is cleared. This mirrors the enable path, which turns the latch on only
                // after the registers are written.
                if (enable == Enable.Off)
                    this.PSocDBGCalControl = Enable.Off;

                // Each slice gets the same state for its gain, offset and flash radix bits and for
                // every stage of its flash mismatch and CMOS radix arrays.
                for (int slice = 0; slice < this.CalibrationControllerRegister.GainEn.Items.Length; ++slice)
                {
                    this.CalibrationControllerRegister.GainEn.Items[slice].Assert = enable;
                    this.CalibrationControllerRegister.OffsetEn.Items[slice].Assert = enable;
                    this.CalibrationControllerRegister.FlashRadixEn.Items[slice].Assert = enable;

                    for (int stage = 0; stage < this.CalibrationControllerRegister.FlashMismatchEn.Items[slice].Items.Length; ++stage)
                    {
                        this.CalibrationControllerRegister.FlashMismatchEn.Items[slice].Items[stage].Assert = enable;
                    }

                    for (int stage = 0; stage < this.CalibrationControllerRegister.CmosRadixEn.Items[slice].Items.Length; ++stage)
                    {
                        this.CalibrationControllerRegister.CmosRadixEn.Items[slice].Items[stage].Assert = enable;
                    }
                }

                // This is the same object the CalibrationControllerRegister property returns, and
                // one Synchronize writes every slice.
                this.m_CalibrationControllerRegister.Synchronize(false);

                // Must come after setting the Gain, Offset, Radix enable states in the hardware,
                // or a brief gain/offset mismatch will occur
                if (enable == Enable.On)
                    this.PSocDBGCalControl = Enable.On;
            }
        }

        // Latch wrappers
        /// <summary>
        /// Retrieve version of chip
        /// </summary>
        public ManzanitaRevision ChipId
        {
            get
            {
                // The raw latch byte is cast straight to ManzanitaRevision, so an unknown code
                // becomes an enum value that VerifyRevision rejects. A failed read throws
                // ManzanitaRegisterException at once, with no retry.
                byte value = 0;
                if (!ml_ChipId.Get(ref value))
                {
                    throw new ManzanitaRegisterException("ChipId (SR1) latch query failed");
                }
                else
                    return (ManzanitaRevision)value;
            }
        }

        public ManzanitaRevision V6ChipId
        {
            get
            {
                // Unlike ChipId, failures here throw ManzanitaAdcException. VerifyRevision uses
                // the setter to store a revision that passed its checks.
                byte value = 0;
                if (!ml_V6ManzanitaChipId.Get(ref value))
                {
                    throw new ManzanitaAdcException("V6 Manzanita chip ID latch query failed");
                }
                return (ManzanitaRevision)value;
            }
            set
            {
                if (!ml_V6ManzanitaChipId.Set((byte)value))
                {
                    throw new ManzanitaAdcException("V6 Manzanita chip ID latch write failed");
                }
            }
        }

        /// <summary>
        /// Compared with the chip ID during Initialize, so it must be set first; if left unset it
        /// holds the default ManzanitaRevision value.
        /// </summary>
        public ManzanitaRevision ExpectedRevision
        {
            get
            {
                return m_ExpectedRevision;
            }
            set
            {
                m_ExpectedRevision = value;
            }
        }

        public byte ResetN
        {
            set
            {
                // Tries the latch write up to 10 times, logging an error and pausing with
                // Tarry(0.25) after each failure. If all 10 fail it returns without throwing,
                // after 10 logged errors and 10 pauses, so callers cannot tell from this setter
                // that reset did not change.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_ResetN.Set(value))
                    {
                        break;
                    }
                    insertError(ReportEnumType.FETAL, "ManzanitaAdc.ResetN() - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        public byte XReset
        {
            set
            {
                // Uses the same bounded retry as ResetN: up to 10 writes, an error logged and a
                // pause after each failure, and no exception when all of them fail.
                for (int tries = 0; tries < 10; tries++)
                {
                    if (ml_XReset.Set(value))
                    {
                        break;
                    }
                    insertError(ReportEnumType.FETAL, "ManzanitaAdc.XReset() - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        public Enable THLeakageDisable
        {
            get
            {
                byte value = 0;

                // Reads with the same 10-try retry. If every read fails, value keeps its initial 0
                // and the getter returns (Enable)0 rather than signalling the failure.
                for (int tries = 0; tries < 10; ++tries)
                {
                    if (ml_THLeakageDisable.Get(ref value))
                        break;

                    insertError(ReportEnumType.FETAL, "ManzanitaAdc.THLeakageDisable() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return (Enable)value;
            }
            set
            {
                // Writes the enum as a byte with up to 10 tries, logging and pausing after each
                // failure.
                for (int tries = 0; tries < 10; ++tries)
                {
                    if (ml_THLeakageDisable.Set((byte)value))
                        break;

                    insertError(ReportEnumType.FETAL, "ManzanitaAdc.THLeakageDisable() - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        public Enable SXResetDisable
        {
            get
            {
                byte value = 0;

                // Uses the same read and write retry scheme as THLeakageDisable, including the
                // (Enable)0 result when every read fails.
                for (int tries = 0; tries < 10; ++tries)
                {
                    if (ml_SXResetDisable.Get(ref value))
                        break;

                    insertError(ReportEnumType.FETAL, "ManzanitaAdc.SXResetDisable() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return (Enable)value;
            }
            set
            {
                for (int tries = 0; tries < 10; ++tries)
                {
                    if (ml_SXResetDisable.Set((byte)value))
                        break;

                    insertError(ReportEnumType.FETAL, "ManzanitaAdc.SXResetDisable() - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        /// <summary>
        /// Backed by the latch on the AIF255 hardware rather than by a chip register.
        /// BackgroundCalibrationEnable switches it around its register writes, and reads and writes
        /// use the same 10-try retry as the other latch wrappers.
        /// </summary>
        public Enable PSocDBGCalControl
        {
            get
            {
                byte value = 0;

                for (int tries = 0; tries < 10; ++tries)
                {
                    if (ml_PSocDBGCalControl.Get(ref value))
                        break;

                    insertError(ReportEnumType.FETAL, "ManzanitaAdc.PSocDBGCalControl() - Latch read failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }

                return (Enable)value;
            }
            set
            {
                for (int tries = 0; tries < 10; ++tries)
                {
                    if (ml_PSocDBGCalControl.Set((byte)value))
                        break;

                    insertError(ReportEnumType.FETAL, "ManzanitaAdc.PSocDBGCalControl() - Latch write failed");
                    Agilent.Physics.Timing.SystemTimer.Tarry(0.25);
                }
            }
        }

        // Logical hardware getters
        public ManzanitaTestPoint TestPoint
        {
            // These getters return the objects found by Bind. Each is null until Bind has located
            // it, and Init's null checks are the only guard against that.
            get
            {
                return m_TestPoint;
            }
        }

        public DisturbanceGenerationRegister DisturbanceGenerationRegister
        {
            get
            {
                return m_DistGenRegister;
            }
        }

        public AnalogTimingRegister AnalogTimingRegister
        {
            get
            {
                return m_AnalogTimingRegister;
            }
        }

        public FlashAdcStageCoefficientsArr FlashAdcStageCoeffientsArr
        {
            get
            {
                return m_FlashAdcStageCoefficientsArr;
            }
        }

        public CmosPipelineCoefficientsArr CmosPipelineCoefficientsArr
        {
            get 
            {
                return m_CmosPipelineCoefficientsArr;
            }
        }

        public RadixConverterControlRegisterArr RadixConverterControlRegisterArr
        {
            get
            {
                return m_RadixConverterControlRegisterArr;
            }
        }

        public RadixConverterStaticCoefficientsArr RadixConverterStaticCoefficientsArr
        {
            get
            {
                return m_RadixConverterStaticCoefficientsArr;
            }
        }

        public LCAndSHFControlRegisterArr LCAndSHFControlRegisterArr
        {
            get
            {
                return m_LCAndSHFControlRegisterArr;
            }
        }

        public BackgroundCalibrationARegisterArr BackgroundCalibrationARegisterArr
        {
            get
            {
                return m_BackgroundCalibrationARegisterArr;
            }
        }

        public BackgroundCalibrationBRegisterArr BackgroundCalibrationBRegisterArr
        {
            get
            {
                return m_BackgroundCalibrationBRegisterArr;
            }
        }

        public LFSRControlRegister LFSRControlRegister
        {
            get
            {
                return m_LFSRControlRegister;
            }
        }

        public CalibrationControllerRegister CalibrationControllerRegister
        {
            get
            {
                return m_CalibrationControllerRegister;
            }
        }

        public AnalogDACControlRegister AnalogDACControlRegister
        {
            get
            {
                return m_AnalogDACControlRegister;
            }
        }

        public FrontEndRegister FrontEndRegister
        {
            get
            {
                return m_FrontEndRegister;
            }
        }

        public AnalogSpare4Register AnalogSpare4Register
        {
            get
            {
                return m_AnalogSpare4Register;
            }
        }

        public AnalogSpare2Register AnalogSpare2Register
        {
            get
            {
                return m_AnalogSpare2Register;
            }
        }

        public AnalogSpare0Register AnalogSpare0Register
        {
            get
            {
                return m_AnalogSpare0Register;
            }
        }

        public OutputDecimateControlRegister OutputDecimateControlRegister
        {
            get
            {
                return m_OutputDecimateControlRegister;
            }
        }

        public RawDataModeRegister RawDataModeRegister
        {
            get
            {
                return m_RawDataModeRegister;
            }
        }

        public DataScrambleRegister DataScrambleRegister
        {
            get
            {
                return m_DataScrambleRegister;
            }
        }

        // Supplimentary Variables
        public double SampleRate
        {
            get
            {
                return m_SampleRate;
            }
            set
            {
                m_SampleRate = value;
            }
        }

        public int Bits
        {
            get
            {
                return m_Bits;
            }
            set
            {
                m_Bits = value;
            }
        }

        /// <summary>
        /// Eleven dither bits per DDAC. GenerateDitherChop fills bit positions 1 to 11 on top of a
        /// fixed bit 0 and subtracts 2048, which is 2^11, to center the result.
        /// </summary>
        private const int s_NumDDACBits = 11;
        /// <summary>
        /// Stride between slices in s_DDACMasterXorTaps. Each slice owns 21 consecutive tap masks,
        /// and the triangular dither path uses all 21 of them.
        /// </summary>
        private const int s_NumDDACRawBits = 21; // Includes sign bit

        public int DDacBits
        {
            get
            {
                return s_NumDDACBits;
            }
        }

        public bool Initialized { get { return m_Initialized; } }

        /// <summary>
        /// GenerateDitherChop uses this object directly: it reads its Current state, draws bits
        /// from it and writes Current back. Replacing the object changes the bits that method
        /// harvests.
        /// </summary>
        public Lfsr LFSR 
        { 
            get { return m_lfsr; } 
            set { m_lfsr = value; }
        }

        /// <summary>
        /// Binds the latches and looks up the logical hardware used by the ADC
        /// </summary>
        /// <param name="hardwareManager">Hardware manager holding the hardware</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            // Runs before Init, which only checks what this method bound or found; Bind itself
            // reports nothing about missing hardware.
            this.ml_ResetN.Bind(hardwareManager);
            this.ml_XReset.Bind(hardwareManager);
            this.ml_THLeakageDisable.Bind(hardwareManager);
            this.ml_SXResetDisable.Bind(hardwareManager);
            this.ml_ChipId.Bind(hardwareManager);
            this.ml_V6ManzanitaChipId.Bind(hardwareManager);
            this.ml_PSocDBGCalControl.Bind(hardwareManager);
            this.m_Aif255ClockDistribution = hardwareManager.GetHardware("Aif255ClockDistribution") as Aif255ClockDistribution;
            this.m_TestPoint = hardwareManager.GetHardware("ManzanitaTestPoint") as ManzanitaTestPoint;
            this.m_AnalogTimingRegister = hardwareManager.GetHardware("ManzanitaAnalogTimingRegister") as AnalogTimingRegister;
            this.m_AnalogSpare0Register = hardwareManager.GetHardware("ManzanitaAnalogSpare0Register") as AnalogSpare0Register;
            this.m_AnalogSpare2Register = hardwareManager.GetHardware("ManzanitaAnalogSpare2Register") as AnalogSpare2Register;
            this.m_AnalogSpare4Register = hardwareManager.GetHardware("ManzanitaAnalogSpare4Register") as AnalogSpare4Register;
            this.m_DistGenRegister = hardwareManager.GetHardware("ManzanitaDisturbanceGenerationRegister") as DisturbanceGenerationRegister;
            this.m_BackgroundCalibrationARegisterArr = hardwareManager.GetHardware("ManzanitaBackgroundCalibrationARegisterArr") as BackgroundCalibrationARegisterArr;
            this.m_BackgroundCalibrationBRegisterArr = hardwareManager.GetHardware("ManzanitaBackgroundCalibrationBRegisterArr") as BackgroundCalibrationBRegisterArr;
            this.m_RadixConverterControlRegisterArr = hardwareManager.GetHardware("ManzanitaRadixConverterControlRegisterArr") as RadixConverterControlRegisterArr;
            this.m_LCAndSHFControlRegisterArr = hardwareManager.GetHardware("ManzanitaLCAndSHFControlRegisterArr") as LCAndSHFControlRegisterArr;
            this.m_FlashAdcStageCoefficientsArr = hardwareManager.GetHardware("ManzanitaFlashAdcStageCoefficientsArr") as FlashAdcStageCoefficientsArr;
            this.m_CmosPipelineCoefficientsArr = hardwareManager.GetHardware("ManzanitaCmosPipelineCoefficientsArr") as CmosPipelineCoefficientsArr;
            this.m_RadixConverterStaticCoefficientsArr = hardwareManager.GetHardware("ManzanitaRadixConverterStaticCoefficientsArr") as RadixConverterStaticCoefficientsArr;
            this.m_FrontEndRegister = hardwareManager.GetHardware("ManzanitaFrontEndRegister") as FrontEndRegister;
            this.m_LFSRControlRegister = hardwareManager.GetHardware("ManzanitaLFSRControlRegister") as LFSRControlRegister;
            this.m_AnalogDACControlRegister = hardwareManager.GetHardware("ManzanitaAnalogDACControlRegister") as AnalogDACControlRegister;
            this.m_CalibrationControllerRegister = hardwareManager.GetHardware("ManzanitaCalibrationControllerRegister") as CalibrationControllerRegister;
            this.m_OutputDecimateControlRegister = hardwareManager.GetHardware("ManzanitaOutputDecimateControlRegister") as OutputDecimateControlRegister;
            this.m_RawDataModeRegister = hardwareManager.GetHardware("ManzanitaRawDataModeRegister") as RawDataModeRegister;
            this.m_DataScrambleRegister = hardwareManager.GetHardware("ManzanitaDataScrambleRegister") as DataScrambleRegister;
        }
    
        /// <summary>
        /// Inilializes the logical hardware. Called at startup, and should only
        /// be called once. Checks the system configuration file to see if everything
        /// needed is present
        /// </summary>
        public override void Init()
        {
            // Hardware counts as valid only if all seven latches are non-null and bound and all 21
            // objects looked up by Bind are non-null; m_lfsr is not part of the check. The flag is
            // only ever set to true here, never cleared.
            if (  (this.ml_ResetN != null) && this.ml_ResetN.Bound
               && (this.ml_XReset != null) && this.ml_XReset.Bound
               && (this.ml_THLeakageDisable != null) && this.ml_THLeakageDisable.Bound
               && (this.ml_SXResetDisable != null) && this.ml_SXResetDisable.Bound
               && (this.ml_ChipId != null) && this.ml_ChipId.Bound
               && (this.ml_V6ManzanitaChipId != null) && this.ml_V6ManzanitaChipId.Bound
               && (this.ml_PSocDBGCalControl != null) && this.ml_PSocDBGCalControl.Bound
               && this.m_Aif255ClockDistribution != null
               && this.m_TestPoint != null
               && this.m_AnalogTimingRegister != null
               && this.m_AnalogSpare0Register != null
               && this.m_AnalogSpare2Register != null
               && this.m_AnalogSpare4Register != null
               && this.m_DistGenRegister != null
               && this.m_FrontEndRegister != null
               && this.m_LFSRControlRegister != null
               && this.m_BackgroundCalibrationARegisterArr != null
               && this.m_BackgroundCalibrationBRegisterArr != null
               && this.m_RadixConverterControlRegisterArr != null
               && this.m_AnalogDACControlRegister != null
               && this.m_FlashAdcStageCoefficientsArr != null
               && this.m_CmosPipelineCoefficientsArr != null
               && this.m_RadixConverterStaticCoefficientsArr != null
               && this.m_LCAndSHFControlRegisterArr != null
               && this.m_CalibrationControllerRegister != null
               && this.m_OutputDecimateControlRegister != null
               && this.m_RawDataModeRegister != null
               && this.m_DataScrambleRegister != null)
            {
                this.m_ValidHardware = true;
            }
        }

        /// <summary>
        /// Default initialize method. Synchronizes all registers
        /// </summary>
        public void Initialize()
        {
            // Always forces a full register write once the revision is verified.
            Initialize(true);
        }

        /// <summary>
        /// Initializes the logical hardware: releases reset, synchronizes the interface
        /// and verifies the chip revision
        /// </summary>
        /// <param name="syncRegisters">Force a synchronization of all registers</param>
        public void Initialize(Boolean syncRegisters)
        {
            // Clearing the flag first means that any path not reaching the end of the success
            // branch leaves Initialized false, including an exception from the ChipId read.
            m_Initialized = false;
            if (!m_ValidHardware)
            {
                insertError(ReportEnumType.FETAL, "ManzanitaAdc.Initialize() - Initialization failed. Required hardware does not exist");
            }
            else
            {
                // Release reset to chip
                this.ResetN = RESETN_DEASSERTED;

                // Synchronize interface
                this.SynchronizeXsyncInterface();

                // This step is required to enable stabilization of some analog signal (preset values?)
                this.THLeakageDisable = Enable.On;
                // The revision is read only after reset is released and the interface is
                // resynchronized. Registers are force-written only when the chip matches
                // ExpectedRevision, so a mismatched chip receives no register writes.
                if (this.VerifyRevision())
                {
                    if (syncRegisters)
                        this.SynchronizeRegisters(true);

                    // Set flag indicating success
                    m_Initialized = true;
                }
            }
            // Reached on both failure paths, so invalid hardware logs two errors: the
            // missing-hardware message and then this general one. An exception thrown inside
            // VerifyRevision skips this message.
            if (!m_Initialized)
            {
                insertError(ReportEnumType.FETAL, "ManzanitaAdc.Initialize() - Initialization failed. One or more components failed to initialize");
            }
        }


        /// <summary>
        /// Sets the latches to safe level
        /// </summary>         
        public void SafeState()  
        {
            // Holds the chip in reset by driving ResetN to 0 and turns the THLeakageDisable latch
            // Off, leaving registers untouched; Initialize later reverses both.
            this.ResetN = RESETN_ASSERTED;
            this.THLeakageDisable = Enable.Off;
        }

        public void FreezeClockDividerStateMachine(bool freeze)
        {
            // Changes only FreezeDivider, so unfreezing also makes GlitchFreeMode read false even
            // though GlitchFilterEn stays set.
            if (freeze)
            {
                this.m_AnalogSpare4Register.FreezeDivider.Assert = Enable.On;
            }
            else
            {
                this.m_AnalogSpare4Register.FreezeDivider.Assert = Enable.Off;
            }
            this.m_AnalogSpare4Register.Synchronize(false);
        }

        /// <summary>
        /// Synchronize the aif255/wbdc phase sync (XYNC) hardware.  For HADS/BLADES we also
        /// need to pulse the device's XRESET pin high to enable ADC/DDAC operation.
        /// </summary>
        public void SynchronizeXsyncInterface()
        {
            // Phase sync is switched on and then off, XReset is pulsed while it is off with a
            // Tarry(0.1) pause between assert and release, and phase sync is switched back on at
            // the end.
            m_Aif255ClockDistribution.EnablePhaseSyncSignal(true); //Enable Xsync from AIF - low.
            m_Aif255ClockDistribution.EnablePhaseSyncSignal(false);
            this.XReset = XRESET_ASSERTED;
            Agilent.Physics.Timing.SystemTimer.Tarry(0.1);
            this.XReset = XRESET_DEASSERTED;
            m_Aif255ClockDistribution.EnablePhaseSyncSignal(true);
        }

        
        /// <summary>
        /// Synchronizes all the checks if a given register has changed since the last writing of it, and if so it rewrites the
        /// value to the register
        /// </summary>
        public void SynchronizeRegisters()
        {
            // Passes false, so each register takes the non-forced Synchronize path; Initialize
            // uses the forced form instead.
            this.SynchronizeRegisters(false);
        }

        /// <summary>
        /// Synchronizes all the checks if a given register has changed since the last writing of it, and if so it rewrites the
        /// value to the register
        /// </summary>
        /// <param name="force">Forces write isRegistersEqual test</param>
        public virtual void SynchronizeRegisters(bool force)
        {
            // Writes 19 register objects in a fixed order that SaveState(StreamWriter) repeats.
            // The test point and clock distribution objects are not synchronized here, and derived
            // classes may override this method to change the set.
            this.m_DistGenRegister.Synchronize(force);
            this.m_AnalogTimingRegister.Synchronize(force);
            this.m_FlashAdcStageCoefficientsArr.Synchronize(force);
            this.m_CmosPipelineCoefficientsArr.Synchronize(force);
            this.m_RadixConverterControlRegisterArr.Synchronize(force);
            this.m_RadixConverterStaticCoefficientsArr.Synchronize(force);
            this.m_LCAndSHFControlRegisterArr.Synchronize(force);
            this.m_BackgroundCalibrationARegisterArr.Synchronize(force);
            this.m_BackgroundCalibrationBRegisterArr.Synchronize(force);
            this.m_LFSRControlRegister.Synchronize(force);
            this.m_CalibrationControllerRegister.Synchronize(force);
            this.m_AnalogDACControlRegister.Synchronize(force);
            this.m_FrontEndRegister.Synchronize(force);
            this.m_DataScrambleRegister.Synchronize(force);
            this.m_AnalogSpare4Register.Synchronize(force);
            this.m_AnalogSpare2Register.Synchronize(force);
            this.m_AnalogSpare0Register.Synchronize(force);
            this.m_OutputDecimateControlRegister.Synchronize(force);
            this.m_RawDataModeRegister.Synchronize(force);
        }
        
        /// <summary>
        /// Checks the revision register and reports an error if it's not one of the ones
        /// noted
        /// </summary>
        private bool VerifyRevision()
        {
            // Reading ChipId throws on a latch failure, and that exception propagates out through
            // Initialize.
            bool result = true;
            ManzanitaRevision chipId = this.ChipId;

            // Only RevisionA and RevisionB are accepted, and the chip must also match
            // ExpectedRevision. For example, a RevisionB chip with ExpectedRevision set to
            // RevisionA fails with a message naming both. Only on success is the ID copied to the
            // V6 chip ID latch, whose setter throws if the write fails.
            if (chipId != ManzanitaRevision.RevisionA && chipId != ManzanitaRevision.RevisionB)
            {
                insertError(ReportEnumType.FETAL, "ManzanitaAdc.Initialize() - Initialization failed. Manzanita version not supported.");
                result = false;
            }
            else if (chipId != this.m_ExpectedRevision)
            {
                insertError(ReportEnumType.FETAL, 
                    string.Format("ManzanitaAdc.Initialize() - Initialization failed. {0} Manzanita version detected, but expected {1}. Ensure AIF255 assembly hardware ID is correct",
                    chipId.ToString(), m_ExpectedRevision.ToString()));
                result = false;
            }
            else
            {
                // Latch value to memory 
                this.V6ChipId = chipId;
            }

            return result;
        }
        
        /// <summary>
        /// Calculates the DDAC dither/chop values for a slice from the current LFSR state.
        /// The LFSR state is restored before the values are computed.
        /// </summary>
        /// <param name="trianglePDF">Dither method (rectangular vs triangular PDF)</param>
        public void GenerateDitherChop(bool trianglePDF, int slice, out int dither, out int chop)
        {
            // The current LFSR state is saved so the bit harvest below can be undone. This call
            // leaves the generator where it found it, so two calls starting from the same state
            // give the same results.
            int startState = m_lfsr.Current;
            int LFSR_Bits = 0;
            
            // Pre-load the LFSR
            for (int i = 0; i < m_lfsr.Length; i++)
            {
                // Collects m_lfsr.Length bits, with the first bit ending up in the highest
                // position. Because the accumulator is an int, bits beyond 32 push the earliest
                // ones out.
                LFSR_Bits = LFSR_Bits << 1;
                if (m_lfsr.NextBit() == true)
                {
                    LFSR_Bits |= 0x01;
                }
            }
            m_lfsr.Current = startState;
            
            // Generate dither from the LFSR bits
            dither = 0x00000001;                                              // To get +1 to minus integers since we will mask off the nonsense bits
            // bit starts at 1 because bit 0 of dither is the fixed 1 set above, so every result is
            // odd.
            int bit = 1;                                                      // Bit position of the current dither bit
            // Each slice indexes its own run of s_NumDDACRawBits taps; slice 2, for example,
            // starts at tap 42. A slice outside 0 to 7 runs past the 168-entry tap table or the
            // 8-entry chop table and throws.
            int maskStart = slice * s_NumDDACRawBits;       // Start bit

            if (trianglePDF == true)
            {
                // The triangular path builds two sums over bit positions 1 to 10. Taps 0 to 9 of
                // the slice feed posSideDPL, taps 10 to 19 feed negSideDPL, and tap 20 gives a
                // separate 0 or 2 term.
                int posSideDPL = 0x00000000;
                int negSideDPL = 0x00000000;

                for (; bit < (s_NumDDACBits - 1); bit++, maskStart++)
                {
                    // Inside the loop the positive side takes inverted parity and the negative
                    // side plain parity; at the top position, bit 10, this is swapped.
                    posSideDPL += ((1 - XorReduce((LFSR_Bits & s_DDACMasterXorTaps[maskStart]))) << bit);
                    negSideDPL += (      XorReduce((LFSR_Bits & s_DDACMasterXorTaps[maskStart + (s_NumDDACBits - 1)])) << bit);
                }

                posSideDPL += (XorReduce((LFSR_Bits & s_DDACMasterXorTaps[maskStart])) << bit);
                negSideDPL += ((1 - XorReduce((LFSR_Bits & s_DDACMasterXorTaps[maskStart + (s_NumDDACBits - 1)]))) << bit);
                // parityPart is 0 or 2, so the triangular sum runs from 0 to 4094 before the
                // offsets. With all parities 0, posSideDPL is 1022 and negSideDPL is 1024, giving
                // 1 + 2046 - 2048 = -1.
                int parityPart = (XorReduce((LFSR_Bits & s_DDACMasterXorTaps[maskStart + s_NumDDACBits])) << 1);                

                // Accumulate Results and offset by 1 since the triangle PDF result will always cancel itself.
                dither += (posSideDPL + negSideDPL + parityPart);
            }
            else
            {
                // The rectangular path uses only taps 0 to 10 of the slice: inverted parities fill
                // bit positions 1 to 10, and tap 10's plain parity fills bit 11.
                for (; bit < s_NumDDACBits; bit++, maskStart++)
                {
                    dither += ((1 - XorReduce((LFSR_Bits & s_DDACMasterXorTaps[maskStart]))) << bit);
                }

                dither += (XorReduce((LFSR_Bits & s_DDACMasterXorTaps[maskStart])) << bit);
            }
            // Both paths end in the odd range -2047 to 2047. For rectangular dither, all parities
            // 0 give 1 + 2046 + 0 - 2048 = -1, and all parities 1 give 1 + 0 + 2048 - 2048 = 1.
            // Chop is then the 0 or 1 parity of the harvested bits under the slice's own chop
            // mask.
            dither -= 2048;  // To correct the range of the dither
            
            // Generate chop state
            chop = XorReduce(LFSR_Bits & s_ChopMasterXorTaps[slice]);
        }

        /// <summary>
        /// Returns the parity (xor of all bits) of the value
        /// </summary>
        private int XorReduce(int arg)
        {
            // Folding halves with XOR keeps the parity of all 32 bits in the low nibble; sign
            // extension from >> on negative input only reaches the high bits, which are masked
            // off. Bit n of 0x6996 is the parity of n: arg 11 (1011b) selects bit 11, which is 1.
            arg ^= arg >> 16;
            arg ^= arg >> 8;
            arg ^= arg >> 4;
            arg &= 0x0F;
            return (0x6996 >> arg) & 1;
        }


        /// <summary>
        /// Calls the logical hardware's Update method
        /// </summary>
        public void Update()
        {
            // Only the flash ADC stage and CMOS pipeline coefficient arrays are updated; the other
            // register objects are not touched.
            m_FlashAdcStageCoefficientsArr.Update();
            m_CmosPipelineCoefficientsArr.Update();
        }

        public void SaveState(string filename)
        {
            // File.CreateText creates or overwrites the file, and the using block closes it even
            // when SaveState throws. A failed ChipId read, for example, leaves the file empty.
            using (StreamWriter sw = File.CreateText(filename))
            {
                SaveState(sw);
            }
        }

        protected virtual void SaveState(StreamWriter sw)
        {
            // The first line is the chip ID latch name and its two-digit hex value, read live from
            // the chip; the registers follow in the same order SynchronizeRegisters uses.
            sw.WriteLine(string.Format("{0}: {1:X2}", this.ml_ChipId.Name, (byte)this.ChipId));
            this.m_DistGenRegister.SaveState(sw);
            this.m_AnalogTimingRegister.SaveState(sw);
            this.m_FlashAdcStageCoefficientsArr.SaveState(sw);
            this.m_CmosPipelineCoefficientsArr.SaveState(sw);
            this.m_RadixConverterControlRegisterArr.SaveState(sw);
            this.m_RadixConverterStaticCoefficientsArr.SaveState(sw);
            this.m_LCAndSHFControlRegisterArr.SaveState(sw);
            this.m_BackgroundCalibrationARegisterArr.SaveState(sw);
            this.m_BackgroundCalibrationBRegisterArr.SaveState(sw);
            this.m_LFSRControlRegister.SaveState(sw);
            this.m_CalibrationControllerRegister.SaveState(sw);
            this.m_AnalogDACControlRegister.SaveState(sw);
            this.m_FrontEndRegister.SaveState(sw);
            this.m_DataScrambleRegister.SaveState(sw);
            this.m_AnalogSpare4Register.SaveState(sw);
            this.m_AnalogSpare2Register.SaveState(sw);
            this.m_AnalogSpare0Register.SaveState(sw);
            this.m_OutputDecimateControlRegister.SaveState(sw);
            this.m_RawDataModeRegister.SaveState(sw);
        }

        /// <summary>
        /// 168 masks, 21 per slice for eight slices, indexed from slice * s_NumDDACRawBits. Each
        /// entry is ANDed with the harvested LFSR bits and reduced to one parity bit.
        /// </summary>
        private static readonly int[] s_DDACMasterXorTaps = new int[] { 675842, 545793, 659536, 802945, 663570, 819464, 691200, 535072, 663682, 558145,
                                      525080, 541706, 541888, 557256, 552962, 559114, 786632, 704544, 527504, 542768,
                                      787552, 526088, 803200, 827408, 526992, 524696, 688448, 807040, 836096, 525347,
                                      663576, 921601, 667664, 535296, 525968, 558209, 548898, 262337, 917584, 541792,
                                      549890, 528906, 807424, 819584, 671778, 917768, 557097, 529952, 552968, 536612,
                                      688138, 543264, 534017, 655682, 557888, 525186, 791296, 720930, 656672, 529441,
                                      656408, 538752, 524968, 868864, 542016, 558352, 659586, 655472, 534593, 657488,
                                      794696, 796736, 559624, 524744, 540683, 12353, 690688, 722952, 919616, 921728,
                                      573536, 655522, 544960, 655640, 535568, 528426, 689408, 559121, 530435, 573449,
                                      659984, 545824, 529417, 562304, 918048, 811040, 787104, 525704, 788993, 868384,
                                      529665, 811009, 561282, 542849, 528536, 529488, 721416, 723072, 525216, 788744,
                                      753728, 549024, 262336, 557091, 786848, 819728, 135488, 599056, 671824, 528592,
                                      837632, 544000, 540865, 655536, 950400, 856128, 532770, 262209, 544778, 692288,
                                      796688, 541250, 536641, 789000, 575490, 690304, 541072, 559618, 525640, 540739,
                                      675872, 533249, 12420, 545408, 536672, 671754, 559680, 573443, 557384, 983552,
                                      524442, 20804, 561218, 790568, 655664, 535560, 546304, 525338, 527168, 753666,
                                      528899, 791041, 787592, 529728, 536579, 526865, 661512, 541224 };

        /// <summary>
        /// One chop mask per slice, eight in all, used the same way as the DDAC masks.
        /// </summary>
        private static readonly int[] s_ChopMasterXorTaps = new int[] { 262276, 527432, 657680, 786656, 819840, 565251, 524435, 692256 };
    }
}
