/*
 * Keeps an ADC's correction coefficients in a calibration file and copies them into the ADC's
 * registers. The cal file is one flat array of value/default pairs. CalFileIndex lays it out per
 * slice, and the Set/Get accessors read and write it. ManzanitaCoefficientsItemChanged turns any
 * index back into a slice and a field and writes the matching register. Ten compensation flags
 * choose, per group, whether the hardware gets the calibrated value or its default, and
 * Synchronize replays every entry through that handler. Bind must run before Init, which
 * subscribes the handler; UpdateCoeffs copies RC coefficients from the registers back into the
 * file.
 */
using System;
using System.Linq;
using System.IO;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.LogicalHardware;
using Agilent.Physics.HardwareManager;
namespace HADS
{
    /// <summary>
    /// Derives from LogicalMeasHW, so Bind, Init and Shutdown are its lifecycle hooks. Every
    /// register access goes through the ADC objects fetched in Bind.
    /// </summary>
    public class ManzanitaCoefficientsCompensator : LogicalMeasHW
    {
        /// <summary>
        /// Number of per-slice blocks, slices 0 to 7. Slice number 8 has only unshared-coefficient
        /// and full-rate-bypass entries, placed after slice 7's block.
        /// </summary>
        public const int SliceMax = 8;
        /// <summary>
        /// RC coefficient count per slice. Value and default alternate, so the first 2 * 31 = 62
        /// entries of each slice hold them.
        /// </summary>
        public const int CoeffMax = 31;
        /// <summary>
        /// Static coefficients use numbers from 5 up to but not including 31, which is 26
        /// coefficients. That is why StOffsetSlice0 sits 52 entries after StCoeff5Slice0.
        /// </summary>
        public const int StCoeffMin = 5;
        /// <summary>
        /// Exclusive upper bound. The St accessors subtract StCoeffMin, so coefficient 5 lands on
        /// StCoeff5Slice0.
        /// </summary>
        public const int StCoeffMax = 31;
        /// <summary>
        /// Five dither terms per slice. The handler writes terms 0 to 2 on any ADC, and terms 3 and
        /// 4 only when the ADC is a ManzanitaAdcRevB.
        /// </summary>
        public const int ShfDitherMax = 5;
        /// <summary>
        /// Length of each LcHd2, LcHd3 and LcBypass block, which are four value/default pairs each.
        /// </summary>
        public const int LcHdCoeffMax = 4;
        /// <summary>
        /// Twelve unshared chopper coefficients per slice, plus another twelve for slice 8 at
        /// UnsharedCoeff8.
        /// </summary>
        public const int UnsharedCoeffMax = 12;
        public const int SharedCoeffMax = 2;
        public const int IIRCoeffMax = 3;
        /// <summary>
        /// Item numbers in the calibration file. Each field takes two neighbouring entries: the
        /// even one is the live value and the odd one its default. Every block start is even, so
        /// parity alone marks a default. Slice 0 spans 0 to 219, so Coeff0Slice1 = 220 is the
        /// stride and slice n starts at n * 220 (Coeff0Slice2 = 220 + 220 = 440). The slice 8
        /// entries start at 1760, RCCoeffsGood is 1786 and CalFileEnd is 1788.
        /// </summary>
        private enum CalFileIndex
        {
            Coeff0Slice0 = 0,
            Coeff0Slice0Default = Coeff0Slice0 + 1,
            /// <summary>
            /// 62, the first entry after the 31 RC coefficient pairs.
            /// </summary>
            OffsetSlice0 = CoeffMax * 2,
            OffsetSlice0Default = OffsetSlice0 + 1,
            GainSlice0 = OffsetSlice0 + 2,
            GainSlice0Default = GainSlice0 + 1,
            /// <summary>
            /// 66, where the static coefficients start. RevertToDefaults treats anything below this
            /// offset within a slice (coefficients, offset at 62 and gain at 64) as an RC entry.
            /// </summary>
            StCoeff5Slice0 = GainSlice0 + 2,
            StCoeff5Slice0Default = StCoeff5Slice0 + 1,
            /// <summary>
            /// 118 = 66 + 2 * 26, the first entry after static coefficients 5 through 30.
            /// </summary>
            StOffsetSlice0 = StCoeff5Slice0 + 52,
            StOffsetSlice0Default = StOffsetSlice0 + 1,
            ShfGainSlice0 = StOffsetSlice0 + 2,
            ShfGainSlice0Default = ShfGainSlice0 + 1,
            ShfDitherSlice0 = ShfGainSlice0 + 2,
            ShfDitherSlice0Default = ShfDitherSlice0 + 1,
            /// <summary>
            /// 132 = 122 + 2 * ShfDitherMax.
            /// </summary>
            ShfOffsetSlice0 = ShfDitherSlice0 + 10,
            ShfOffsetSlice0Default = ShfOffsetSlice0 + 1,
            ShfPrngCtrlSlice0 = ShfOffsetSlice0 + 2,
            ShfPrngCtrlSlice0Default = ShfPrngCtrlSlice0 + 1,
            ShfBypassSlice0 = ShfPrngCtrlSlice0 + 2,
            ShfBypassSlice0Default = ShfBypassSlice0 + 1,
            ShfTimingSlice0 = ShfBypassSlice0 + 2,
            ShfTimingSlice0Default = ShfTimingSlice0 + 1,
            LcHd20Slice0 = ShfTimingSlice0 + 2,
            LcHd20Slice0Default = LcHd20Slice0 + 1,
            LcHd30Slice0 = LcHd20Slice0 + 2 * LcHdCoeffMax,
            LcHd30Slice0Default = LcHd30Slice0 + 1,
            LcBypassSlice0 = LcHd30Slice0 + 2 * LcHdCoeffMax,
            LcBypassSlice0Default = LcBypassSlice0 + 1,
            ShfHDDpSlice0 = LcBypassSlice0 + 2 * LcHdCoeffMax,
            ShfHDDpSlice0Default = ShfHDDpSlice0 + 1,
            ShfHDpDpSlice0 = ShfHDDpSlice0 + 2,
            ShfHDpDpSlice0Default = ShfHDpDpSlice0 + 1,
            ShfHDDDpSlice0 = ShfHDpDpSlice0 + 2,
            ShfHDDDpSlice0Default = ShfHDDDpSlice0 + 1,
            ShfHDDpDpSlice0 = ShfHDDDpSlice0 + 2,
            ShfHDDpDpSlice0Default = ShfHDDpDpSlice0 + 1,
            ShfHDDScaleSlice0 = ShfHDDpDpSlice0 + 2,
            ShfHDDScaleSlice0Default = ShfHDDScaleSlice0 + 1,
            /// <summary>
            /// 174; the unshared block runs to 197. Slice 8's block at UnsharedCoeff8 is decoded
            /// into this same range by the handler.
            /// </summary>
            UnsharedCoeff0 = ShfHDDScaleSlice0 + 2,
            UnsharedCoeff0Default = UnsharedCoeff0 + 1,
            SharedCoeff0 = UnsharedCoeff0 + 2 * UnsharedCoeffMax,
            SharedCoeff0Default = SharedCoeff0 + 1,
            IIRKCoeff0 = SharedCoeff0 + 2 * SharedCoeffMax,
            IIRKCoeff0Default = IIRKCoeff0 + 1,
            FIRCoeff = IIRKCoeff0 + 2 * IIRCoeffMax,
            FIRCoeffDefault = FIRCoeff + 1,
            IIRShiftTc0 = FIRCoeff + 2,
            IIRShiftTc0Default = IIRShiftTc0 + 1,
            /// <summary>
            /// 216 and 217 in each slice. FullRateBypass8 is decoded into these two offsets.
            /// </summary>
            FullRateBypass0 = IIRShiftTc0 + 2 * IIRCoeffMax,
            FullRateBypass0Default = FullRateBypass0 + 1,
            SliceRateBypass0 = FullRateBypass0 + 2,
            SliceRateBypass0Default = SliceRateBypass0 + 1,
            /// <summary>
            /// 220, the size of one slice's block and the stride that every per-slice accessor
            /// multiplies the slice number by.
            /// </summary>
            Coeff0Slice1 = SliceRateBypass0 + 2,
            Coeff0Slice1Default = Coeff0Slice1 + 1,
            Coeff0Slice2 = Coeff0Slice1 + Coeff0Slice1,
            Coeff0Slice2Default = Coeff0Slice2 + 1,
            Coeff0Slice3 = Coeff0Slice2 + Coeff0Slice1,
            Coeff0Slice3Default = Coeff0Slice3 + 1,
            Coeff0Slice4 = Coeff0Slice3 + Coeff0Slice1,
            Coeff0Slice4Default = Coeff0Slice4 + 1,
            Coeff0Slice5 = Coeff0Slice4 + Coeff0Slice1,
            Coeff0Slice5Default = Coeff0Slice5 + 1,
            Coeff0Slice6 = Coeff0Slice5 + Coeff0Slice1,
            Coeff0Slice6Default = Coeff0Slice6 + 1,
            Coeff0Slice7 = Coeff0Slice6 + Coeff0Slice1,
            Coeff0Slice7Default = Coeff0Slice7 + 1,
            /// <summary>
            /// 1760, right after slice 7 ends at 1759. It holds 12 value/default pairs for the
            /// slice beyond SliceMax.
            /// </summary>
            UnsharedCoeff8 = Coeff0Slice7 + Coeff0Slice1,
            UnsharedCoeff8Default = UnsharedCoeff8 + 1,
            /// <summary>
            /// 1784, immediately after the 24 slice 8 unshared entries.
            /// </summary>
            FullRateBypass8 = UnsharedCoeff8 + 2 * UnsharedCoeffMax,
            FullRateBypass8Default = FullRateBypass8 + 1,
            /// <summary>
            /// 1786. Synchronize stops before this index and the handler returns early for it, so
            /// this flag has no register.
            /// </summary>
            RCCoeffsGood = FullRateBypass8 + 2,
            RCCoeffsGoodDefault = RCCoeffsGood + 1,
            /// <summary>
            /// 1788, one past the last entry; RevertToDefaults loops up to it.
            /// </summary>
            CalFileEnd = RCCoeffsGoodDefault + 1
        }
 
        #region Private data members
        #region Compensation states
        /// <summary>
        /// Each flag governs one group of fields in ManzanitaCoefficientsItemChanged: true sends
        /// the calibrated even entries to the hardware, false sends the odd defaults. All ten start
        /// true. This one covers RC coefficients, offset and gain.
        /// </summary>
        private bool m_rcCompensationState = true;
        /// <summary>
        /// Covers static coefficients and static offset.
        /// </summary>
        private bool m_staticRCCompensationState = true;
        private bool m_shfGainCompensationState = true;
        private bool m_shfDitherCompensationState = true;
        private bool m_shfOffsetCompensationState = true;
        private bool m_shfTimingCompensationState = true;
        /// <summary>
        /// Covers the ShfPrngCtrl and ShfBypass enable bits.
        /// </summary>
        private bool m_shfOtherCompensationState = true;
        private bool m_staticLCCompensationState = true;
        /// <summary>
        /// Covers the ShfHDDp, ShfHDpDp, ShfHDDDp, ShfHDDpDp and ShfHDDScale fields.
        /// </summary>
        private bool m_dynamicLCCompensationState = true;
        /// <summary>
        /// Covers all chopper filter fields: unshared, shared, IIRK, FIR, IIR shift, full-rate
        /// bypass and slice-rate bypass.
        /// </summary>
        private bool m_chopperCompensationState = true;
        #endregion

        /// <summary>
        /// Set in Bind. Every register write goes through this object, and UpdateCoeffs reads
        /// coefficients back from it.
        /// </summary>
        private ManzanitaAdc m_manzanita;
        /// <summary>
        /// The same object as m_manzanita when that is a ManzanitaAdcRevB, otherwise null. Fields
        /// that exist only in the RevB register set are skipped while it is null, and their values
        /// stay only in the cal file.
        /// </summary>
        private ManzanitaAdcRevB m_manzanitaRevB;
        /// <summary>
        /// Read in UpdateCoeffs so that coefficients are read back only while the ADC power state
        /// is on.
        /// </summary>
        private Aif255PSoCControl m_Aif255PSoCControl;
        /// <summary>
        /// Flat array of doubles indexed by CalFileIndex. Its ItemChanged event is what pushes
        /// changed entries to the hardware.
        /// </summary>
        private BasicCalFile m_calFile;
        /// <summary>
        /// Stored so that UpdateCoeffs can remove and re-add exactly the delegate that Init
        /// subscribed.
        /// </summary>
        private BasicCalFile.ItemChangedEventHandler m_eventHandler;
        #endregion

        #region Public methods
        #region Public properties
        /// <summary>
        /// Stored as 1.0 or 0.0 at index 1786, and any nonzero value reads back as true. Neither
        /// the handler nor Synchronize sends it to the hardware.
        /// </summary>
        public bool RCCoeffsGood
        {
            get
            {
                return (m_calFile[(int)CalFileIndex.RCCoeffsGood] == 0) ? false : true;
            }
            set
            {
                m_calFile[(int)CalFileIndex.RCCoeffsGood] = (true == value) ? 1.0 : 0.0;
            }
        }
        /// <summary>
        /// The default partner at 1787. RevertToDefaults copies it over RCCoeffsGood.
        /// </summary>
        public bool RCCoeffsGoodDefault
        {
            get
            {
                return (m_calFile[(int)CalFileIndex.RCCoeffsGoodDefault] == 0) ? false : true;
            }
            set
            {
                m_calFile[(int)CalFileIndex.RCCoeffsGoodDefault] = (true == value) ? 1.0 : 0.0;
            }
        }
        /// <summary>
        /// True only when all ten flags are true. UpdateCoeffs checks this, so turning off any
        /// single group stops the read-back.
        /// </summary>
        public bool CompensationState
        {
            get
            {
                // The non-short-circuit & reads every flag, which gives the same result as && here
                // because they are plain fields.
                return m_rcCompensationState
                    & m_staticRCCompensationState
                    & m_shfGainCompensationState
                    & m_shfDitherCompensationState
                    & m_shfOffsetCompensationState
                    & m_shfTimingCompensationState
                    & m_shfOtherCompensationState
                    & m_staticLCCompensationState
                    & m_dynamicLCCompensationState
                    & m_chopperCompensationState;
            }
            // Forces all ten flags to the same value and resynchronizes once. If only some flags
            // differ, all are still set. If every flag already equals value, nothing is written
            // and the hardware is not touched.
            set
            {
                // Set the compensation state for blocks that are currently enabled
                // that are being changed
                if ((m_rcCompensationState != value)
                    || (m_staticRCCompensationState != value)
                    || (m_shfGainCompensationState != value)
                    || (m_shfDitherCompensationState != value)
                    || (m_shfOffsetCompensationState != value)
                    || (m_shfTimingCompensationState != value)
                    || (m_shfOtherCompensationState != value)
                    || (m_staticLCCompensationState != value)
                    || (m_dynamicLCCompensationState != value)
                    || (m_chopperCompensationState != value))
                {
                    m_rcCompensationState = value;
                    m_staticRCCompensationState = value;
                    m_shfGainCompensationState = value;
                    m_shfDitherCompensationState = value;
                    m_shfOffsetCompensationState = value;
                    m_shfTimingCompensationState = value;
                    m_shfOtherCompensationState = value;
                    m_staticLCCompensationState = value;
                    m_dynamicLCCompensationState = value;
                    m_chopperCompensationState = value;
                    // One full pass sends either value or default entries for every group,
                    // according to the new flags.
                    Synchronize();
                }
            }
        }
        // Commands for RC compensation
        public bool RCCompensationState
        {
            get
            {
                return m_rcCompensationState;
            }
            set
            {
                // Only a real change resynchronizes. Synchronize replays every cal file entry, not
                // just the RC block, so each toggle costs a full pass over all 1786 entries.
                if (m_rcCompensationState != value)
                {
                    m_rcCompensationState = value;
                    Synchronize();
                }
            }
        }
        // Command for static RC compensation
        public bool StaticRCCompensationState
        {
            get
            {
                return m_staticRCCompensationState;
            }
            set
            {
                // Takes effect on the static coefficient and static offset registers through the
                // Synchronize call below.
                if (m_staticRCCompensationState != value)
                {
                    m_staticRCCompensationState = value;
                    Synchronize();
                }
            }
        }
        // Commands for SHF compensation
        public bool ShfGainCompensationState
        {
            get
            {
                return m_shfGainCompensationState;
            }
            set
            {
                // Only the ShfGain field of each slice depends on this flag.
                if (m_shfGainCompensationState != value)
                {
                    m_shfGainCompensationState = value;
                    Synchronize();
                }
            }
        }
        public bool ShfOffsetCompensationState
        {
            get
            {
                return m_shfOffsetCompensationState;
            }
            set
            {
                // Only the ShfOffsetCorr register of each slice depends on this flag.
                if (m_shfOffsetCompensationState != value)
                {
                    m_shfOffsetCompensationState = value;
                    Synchronize();
                }
            }
        }
        public bool ShfDitherCompensationState
        {
            get
            {
                return m_shfDitherCompensationState;
            }
            set
            {
                // Governs dither terms 0 to 4 of every slice.
                if (m_shfDitherCompensationState != value)
                {
                    m_shfDitherCompensationState = value;
                    Synchronize();
                }
            }
        }
        public bool ShfTimingCompensationState
        {
            get
            {
                return m_shfTimingCompensationState;
            }
            set
            {
                // ShfTiming has a register only on RevB hardware, so on other ADCs this toggle
                // changes no register.
                if (m_shfTimingCompensationState != value)
                {
                    m_shfTimingCompensationState = value;
                    Synchronize();
                }
            }
        }
        public bool ShfOtherCompensationState
        {
            get
            {
                return m_shfOtherCompensationState;
            }
            set
            {
                // Governs the ShfPrngCtrl and ShfBypass enable bits of every slice.
                if (m_shfOtherCompensationState != value)
                {
                    m_shfOtherCompensationState = value;
                    Synchronize();
                }
            }
        }
        // Command for static LC compensation
        public bool StaticLCCompensationState
        {
            get
            {
                return m_staticLCCompensationState;
            }
            set
            {
                // Governs LcHd2, LcHd3 and LcBypass for every slice.
                if (m_staticLCCompensationState != value)
                {
                    m_staticLCCompensationState = value;
                    Synchronize();
                }
            }
        }
        // Command for dynamic LC compensation
        public bool DynamicLCCompensationState
        {
            get
            {
                return m_dynamicLCCompensationState;
            }
            set
            {
                // All fields under this flag exist only on RevB hardware.
                if (m_dynamicLCCompensationState != value)
                {
                    m_dynamicLCCompensationState = value;
                    Synchronize();
                }
            }
        }
        // Commands for chopper compensation
        public bool ChopperCompensationState
        {
            get
            {
                return m_chopperCompensationState;
            }
            set
            {
                // Also governs the slice 8 unshared coefficients and full-rate bypass.
                if (m_chopperCompensationState != value)
                {
                    m_chopperCompensationState = value;
                    Synchronize();
                }
            }
        }
        #endregion Public properties

        #region LogicalHW overrides
        /// <summary>
        /// Must run before Init and before any accessor, because m_calFile stays null until here.
        /// The as casts give null instead of throwing when the hardware manager returns a different
        /// type.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_manzanita = hwMgr.GetHardware("ManzanitaAdc") as ManzanitaAdc;
            // Null for an ADC that is not a ManzanitaAdcRevB; the handler checks this before every
            // RevB-only register.
            m_manzanitaRevB = m_manzanita as ManzanitaAdcRevB;
            m_Aif255PSoCControl = hwMgr.GetHardware("Aif255PSoCControl") as Aif255PSoCControl;
            // This direct cast throws InvalidCastException if the factory returns a cal file of
            // another type.
            m_calFile = (BasicCalFile)AlignDataFactory.Instance.GetCalFile("Aif255AdcCoefficients");
        }
        public override void Init()
        {
            // Creating the delegate once and keeping it lets UpdateCoeffs unsubscribe this same
            // handler later.
            m_eventHandler = new BasicCalFile.ItemChangedEventHandler(ManzanitaCoefficientsItemChanged);
            // From here on, change events from the cal file are routed to the hardware. Calling
            // Init again would add a second subscription, and the handler would then run twice per
            // event.
            m_calFile.ItemChanged += m_eventHandler;
        }
        /// <summary>
        /// Does nothing, so the handler stays subscribed to the cal file.
        /// </summary>
        public override void Shutdown()
        {
        }
        #endregion LogicalHW overrides

        /// <summary>
        /// Copies RC coefficients 5 through 30, plus offset and gain, for slices 0 to 7 from the
        /// ADC registers into the cal file. This is the opposite direction from the handler. It
        /// does nothing unless the ADC is initialized, powered on and every compensation flag is
        /// true; otherwise the registers may hold default values written by the handler.
        /// </summary>
        public void UpdateCoeffs()
        {
            PSoCRunStates powerState = m_Aif255PSoCControl.CurrentPSoCRunState;
            if (m_manzanita.Initialized && (powerState == PSoCRunStates.ADC_Power_On) && CompensationState)
            {
                // Turn off events while we make sure that the hardware has the same values as the cal file
                m_calFile.ItemChanged -= m_eventHandler;

                // Make sure that background calibration is turned off while we
                // write to the RC registers
                bool bgCalState = m_manzanita.BackgroundCalibrationEnable;
                // The previous state is saved just above and restored after the loop, so the
                // caller's background calibration setting survives.
                m_manzanita.BackgroundCalibrationEnable = false;
                
                // Read back existing RC coefficients
                m_manzanita.Update();
                // Set the RC calibration coefficients
                for (int s = 0; s < SliceMax; s++)
                {
                    // The loop starts at StCoeffMin, so RC coefficients 0 to 4 in the cal file
                    // keep whatever they held.
                    for (int co = StCoeffMin; co < StCoeffMax; co++)
                    {
                        double fval;
                        // Coefficient numbers run through the CMOS pipeline stages first and then
                        // continue into the flash ADC stages. With, say, 20 CMOS entries, co = 23
                        // reads flash coefficient 3.
                        if (co < m_manzanita.CmosPipelineCoefficientsArr.Items[s].Coeffs.Items.Length)
                        {
                            // Cmos coefficients
                            fval = m_manzanita.CmosPipelineCoefficientsArr.Items[s].Coeffs.Items[co].FloatValue;
                        }
                        else
                        {
                            // FlashAdc coefficients
                            int reloffset = co - m_manzanita.CmosPipelineCoefficientsArr.Items[s].Coeffs.Items.Length;
                            // This is the same split the handler uses when writing, so a round
                            // trip lands on the same register.
                            fval = m_manzanita.FlashAdcStageCoeffientsArr.Items[s].Coeffs.Items[reloffset].FloatValue;
                        }
                        // With the handler detached, these cal file writes do not echo back into
                        // the registers being read.
                        SetCoeffs(s, co, fval);
                    }
                    // Offset and gain come from the CMOS pipeline record, where the handler also
                    // writes them.
                    SetOffset(s, m_manzanita.CmosPipelineCoefficientsArr.Items[s].Offset.FloatValue);
                    SetGain(s, m_manzanita.CmosPipelineCoefficientsArr.Items[s].Gain.FloatValue);
                }
                
                // Restore the background calibration state
                m_manzanita.BackgroundCalibrationEnable = bgCalState;
                
                // Re-enable events to keep the hardware in sync with the cal file
                m_calFile.ItemChanged += m_eventHandler;
            }
        }

        /// <summary>
        /// Writes a text table of 33 lines: 31 rows of RC coefficients from number 30 down to 0,
        /// each with one value per slice 0 to 7, then an offset row and a gain row. Values come
        /// from the cal file, not the registers, and each is followed by a single space, so every
        /// line ends in a space. File.CreateText overwrites an existing file.
        /// </summary>
        public void WriteRCCoeffs(string filename)
        {
            StreamWriter outFile = File.CreateText(filename);
            for (int i = CoeffMax - 1; i >= 0; i--)
            {
                // Coefficients from most significant bit to least significant bit
                for (int s = 0; s < SliceMax; s++)
                {
                    // Write(double) formats with the current culture, so the decimal separator
                    // depends on the machine's settings.
                    outFile.Write(GetCoeffs(s, i));
                    outFile.Write(" ");
                }
                outFile.WriteLine();
            }
            // Offset values
            for (int s = 0; s < SliceMax; s++)
            {
                outFile.Write(GetOffset(s));
                outFile.Write(" ");
            }
            outFile.WriteLine();
            // Gain values
            for (int s = 0; s < SliceMax; s++)
            {
                outFile.Write(GetGain(s));
                outFile.Write(" ");
            }
            outFile.WriteLine();
            // Close the file.
            outFile.Close();
        }
        /// <summary>
        /// Calls Update as declared on BaseCalFile on the same cal file object.
        /// </summary>
        public void UpdateDatabase()
        {
            ((BaseCalFile)m_calFile).Update();
        }
        /// <summary>
        /// Replays every entry from 0 to 1785 through the handler directly, which works whether or
        /// not the event subscription is active. For each value/default pair the handler lets
        /// through only the member the current flag selects. SynchronizeRegisters is then called
        /// with background calibration paused, and the earlier background setting is restored.
        /// </summary>
        public void Synchronize()
        {
            // Force calibration file and hardware to be the same
            // If corrections are disabled in the software, the corrections will be cleared
            // in ManzanitaCoefficientsItemChanged
            for (int i = (int)CalFileIndex.Coeff0Slice0; i < (int)CalFileIndex.RCCoeffsGood; i++)
            {
                // Example: i = 1000 decodes to slice 4, offset 120, the ShfGain value. It reaches
                // the register only while m_shfGainCompensationState is true, and i = 1001, its
                // default, only while that flag is false.
                ManzanitaCoefficientsItemChanged(this, new CalFileChangedEventArgs(i, m_calFile[i]));
            }
            // Background calibration is paused around SynchronizeRegisters in the same way as in
            // UpdateCoeffs and RevertToDefaults.
            bool bgCalState = m_manzanita.BackgroundCalibrationEnable;
            m_manzanita.BackgroundCalibrationEnable = false;
            m_manzanita.SynchronizeRegisters();
            m_manzanita.BackgroundCalibrationEnable = bgCalState;
        }

        /// <summary>
        /// Revert the compensation coefficients stored in the cal files
        /// back to their default values as stored in the _Default cal file tags
        /// </summary>
        /// <param name="revertRCCoeffs">Indicates if the RC coefficients are reverted as well (true) or left unchanged (false)</param>
        public void RevertToDefaults(bool revertRCCoeffs)
        {
            // Visits only the even live-value indexes and copies each one's default partner at i +
            // 1 over it. The last step, i = 1786, copies RCCoeffsGoodDefault into RCCoeffsGood.
            for (int i = (int)CalFileIndex.Coeff0Slice0; i < (int)CalFileIndex.CalFileEnd; i += 2)
            {
                // RC entries are offsets below 66 within a slice (coefficients, offset and gain)
                // in slices 0 to 7. Example: i = 284 is slice 1, 284 % 220 = 64, a gain value, so
                // it counts as RC; i = 286 gives 66 and does not; i = 1760 and above never count.
                bool isRcCoeff = (i >= (int)CalFileIndex.Coeff0Slice0) && (i < (int)CalFileIndex.UnsharedCoeff8)
                    && ((i % (int)CalFileIndex.Coeff0Slice1) < (int)CalFileIndex.StCoeff5Slice0);
                // With revertRCCoeffs false, RC entries keep their calibrated values and every
                // other entry reverts.
                if (revertRCCoeffs || !isRcCoeff)
                {
                    m_calFile[i] = m_calFile[i + 1];
                }
            }
            // Unlike Synchronize, this method makes no direct handler calls. What reaches the
            // registers from the copied values depends on the ItemChanged subscription made in
            // Init.
            bool bgCalState = m_manzanita.BackgroundCalibrationEnable;
            m_manzanita.BackgroundCalibrationEnable = false;
            m_manzanita.SynchronizeRegisters();
            m_manzanita.BackgroundCalibrationEnable = bgCalState;
        }

        #region Calibration coefficient accessors
        /// <summary>
        /// Writes RC coefficient index of a slice at slice * 220 + 2 * index, with no range check.
        /// Index 31 would land on the offset entry at 62. Example: SetCoeffs(2, 5, v) writes entry
        /// 440 + 10 = 450.
        /// </summary>
        public void SetCoeffs(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + index * 2] = value;
        }
        /// <summary>
        /// Reads the same entry SetCoeffs writes; WriteRCCoeffs uses it for its table.
        /// </summary>
        public double GetCoeffs(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + index * 2];
        }
        /// <summary>
        /// The default sits one entry above the value, so SetCoeffsDefault(2, 5, v) writes 451.
        /// </summary>
        public void SetCoeffsDefault(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + index * 2 + 1] = value;
        }
        public double GetCoeffsDefault(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + index * 2 + 1];
        }
        /// <summary>
        /// Slice n's offset lives at n * 220 + 62. UpdateCoeffs fills it from the CMOS pipeline
        /// offset register.
        /// </summary>
        public void SetOffset(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.OffsetSlice0] = value;
        }
        public double GetOffset(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.OffsetSlice0];
        }
        public void SetOffsetDefault(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.OffsetSlice0Default] = value;
        }
        public double GetOffsetDefault(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.OffsetSlice0Default];
        }
        /// <summary>
        /// Slice n's gain lives at n * 220 + 64.
        /// </summary>
        public void SetGain(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.GainSlice0] = value;
        }
        public double GetGain(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.GainSlice0];
        }
        public void SetGainDefault(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.GainSlice0Default] = value;
        }
        public double GetGainDefault(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.GainSlice0Default];
        }
        /// <summary>
        /// index is the coefficient number, 5 to 30, not a position. StCoeffMin is subtracted
        /// first, so SetStCoeffs(1, 30, v) writes 220 + 66 + 50 = 336.
        /// </summary>
        public void SetStCoeffs(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.StCoeff5Slice0 + (index - StCoeffMin) * 2] = value;
        }
        public double GetStCoeffs(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.StCoeff5Slice0 + (index - StCoeffMin) * 2];
        }
        public void SetStCoeffsDefault(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.StCoeff5Slice0Default + (index - StCoeffMin) * 2] = value;
        }
        public double GetStCoeffsDefault(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.StCoeff5Slice0Default + (index - StCoeffMin) * 2];
        }
        /// <summary>
        /// Slice n's static offset lives at n * 220 + 118.
        /// </summary>
        public void SetStOffset(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.StOffsetSlice0] = value;
        }
        public double GetStOffset(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.StOffsetSlice0];
        }
        public void SetStOffsetDefault(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.StOffsetSlice0Default] = value;
        }
        public double GetStOffsetDefault(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.StOffsetSlice0Default];
        }
        /// <summary>
        /// Slice n's ShfGain lives at n * 220 + 120.
        /// </summary>
        public void SetShfGain(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfGainSlice0] = value;
        }
        public double GetShfGain(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfGainSlice0];
        }
        public void SetShfGainDefault(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfGainSlice0Default] = value;
        }
        public double GetShfGainDefault(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfGainSlice0Default];
        }
        /// <summary>
        /// Dither term index 0 to 4 sits at n * 220 + 122 + 2 * index. Terms 3 and 4 reach a
        /// register only on RevB hardware.
        /// </summary>
        public void SetShfDither(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfDitherSlice0 + index * 2] = value;
        }
        public double GetShfDither(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfDitherSlice0 + index * 2];
        }
        public void SetShfDitherDefault(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfDitherSlice0Default + index * 2] = value;
        }
        public double GetShfDitherDefault(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfDitherSlice0Default + index * 2];
        }
        /// <summary>
        /// Slice n's ShfOffset lives at n * 220 + 132.
        /// </summary>
        public void SetShfOffset(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfOffsetSlice0] = value;
        }
        public double GetShfOffset(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfOffsetSlice0];
        }
        public void SetShfOffsetDefault(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfOffsetSlice0Default] = value;
        }
        public double GetShfOffsetDefault(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfOffsetSlice0Default];
        }
        /// <summary>
        /// The uint is stored as a double. The handler turns the entry into an enable bit: zero
        /// means Off and anything else On.
        /// </summary>
        public void SetShfPrngCtrl(int slice, uint value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfPrngCtrlSlice0] = value;
        }
        /// <summary>
        /// Convert.ToUInt32 rounds the stored double to the nearest integer, ties to even, and
        /// throws OverflowException if the result is outside the uint range.
        /// </summary>
        public uint GetShfPrngCtrl(int slice)
        {
            return Convert.ToUInt32(m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfPrngCtrlSlice0]);
        }
        public void SetShfPrngCtrlDefault(int slice, uint value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfPrngCtrlSlice0Default] = value;
        }
        public uint GetShfPrngCtrlDefault(int slice)
        {
            return Convert.ToUInt32(m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfPrngCtrlSlice0Default]);
        }
        /// <summary>
        /// Slice n's ShfBypass lives at n * 220 + 136 and becomes an enable bit in the same way as
        /// ShfPrngCtrl.
        /// </summary>
        public void SetShfBypass(int slice, uint value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfBypassSlice0] = value;
        }
        public uint GetShfBypass(int slice)
        {
            return Convert.ToUInt32(m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfBypassSlice0]);
        }
        public void SetShfBypassDefault(int slice, uint value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfBypassSlice0Default] = value;
        }
        public uint GetShfBypassDefault(int slice)
        {
            return Convert.ToUInt32(m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfBypassSlice0Default]);
        }
        /// <summary>
        /// Slice n's ShfTiming lives at n * 220 + 138 and is written to a register only on RevB
        /// hardware.
        /// </summary>
        public void SetShfTiming(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfTimingSlice0] = value;
        }
        public double GetShfTiming(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfTimingSlice0];
        }
        public void SetShfTimingDefault(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfTimingSlice0Default] = value;
        }
        public double GetShfTimingDefault(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfTimingSlice0Default];
        }
        /// <summary>
        /// LcHd2 term index 0 to 3 sits at n * 220 + 140 + 2 * index.
        /// </summary>
        public void SetLcHd2(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcHd20Slice0 + index * 2] = value;
        }
        public double GetLcHd2(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcHd20Slice0 + index * 2];
        }
        public void SetLcHd2Default(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcHd20Slice0Default + index * 2] = value;
        }
        public double GetLcHd2Default(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcHd20Slice0Default + index * 2];
        }
        /// <summary>
        /// LcHd3 term index 0 to 3 sits at n * 220 + 148 + 2 * index.
        /// </summary>
        public void SetLcHd3(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcHd30Slice0 + index * 2] = value;
        }
        public double GetLcHd3(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcHd30Slice0 + index * 2];
        }
        public void SetLcHd3Default(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcHd30Slice0Default + index * 2] = value;
        }
        public double GetLcHd3Default(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcHd30Slice0Default + index * 2];
        }
        /// <summary>
        /// Touches only the first of the four LcBypass pairs, at n * 220 + 156. The handler maps
        /// pairs 0 to 3 to LcBypass items 0 to 3.
        /// </summary>
        public void SetLcBypass(int slice, uint value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcBypassSlice0] = value;
        }
        public uint GetLcBypass(int slice)
        {
            return Convert.ToUInt32(m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcBypassSlice0]);
        }
        public void SetLcBypassDefault(int slice, uint value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcBypassSlice0Default] = value;
        }
        public uint GetLcBypassDefault(int slice)
        {
            return Convert.ToUInt32(m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.LcBypassSlice0Default]);
        }
        /// <summary>
        /// ShfHDDp lives at n * 220 + 164 and has a register only on RevB hardware, as do the next
        /// three ShfHD fields at 166, 168 and 170.
        /// </summary>
        public void SetShfHDDp(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDpSlice0] = value;
        }
        public double GetShfHDDp(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDpSlice0];
        }
        public void SetShfHDDpDefault(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDpSlice0Default] = value;
        }
        public double GetShfHDDpDefault(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDpSlice0Default];
        }
        public void SetShfHDpDp(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDpDpSlice0] = value;
        }
        public double GetShfHDpDp(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDpDpSlice0];
        }
        public void SetShfHDpDpDefault(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDpDpSlice0Default] = value;
        }
        public double GetShfHDpDpDefault(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDpDpSlice0Default];
        }
        public void SetShfHDDDp(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDDpSlice0] = value;
        }
        public double GetShfHDDDp(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDDpSlice0];
        }
        public void SetShfHDDDpDefault(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDDpSlice0Default] = value;
        }
        public double GetShfHDDDpDefault(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDDpSlice0Default];
        }
        public void SetShfHDDpDp(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDpDpSlice0] = value;
        }
        public double GetShfHDDpDp(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDpDpSlice0];
        }
        public void SetShfHDDpDpDefault(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDpDpSlice0Default] = value;
        }
        public double GetShfHDDpDpDefault(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDpDpSlice0Default];
        }
        /// <summary>
        /// ShfHDDScale lives at n * 220 + 172. The int is stored as a double and converted back
        /// with Convert.ToInt32, both here and in the handler.
        /// </summary>
        public void SetShfHDDScale(int slice, int value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDScaleSlice0] = value;
        }
        /// <summary>
        /// Convert.ToInt32 rounds ties to even and throws OverflowException outside the int range.
        /// </summary>
        public int GetShfHDDScale(int slice)
        {
            return Convert.ToInt32(m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDScaleSlice0]);
        }
        public void SetShfHDDScaleDefault(int slice, int value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDScaleSlice0Default] = value;
        }
        public int GetShfHDDScaleDefault(int slice)
        {
            return Convert.ToInt32(m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.ShfHDDScaleSlice0Default]);
        }
        /// <summary>
        /// Slices 0 to 7 use their own block at n * 220 + 174. A slice of 8 or more uses the block
        /// after slice 7 at 1760 + 2 * index. Example: SetUnsharedCoeffs(8, 3, v) writes 1766,
        /// which the handler maps back to userIndex 180 and unshared coefficient 3.
        /// </summary>
        public void SetUnsharedCoeffs(int slice, int index, double value)
        {
            if (slice < SliceMax)
            {
                m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.UnsharedCoeff0 + index * 2] = value;
            }
            else
            {
                m_calFile[(int)CalFileIndex.UnsharedCoeff8 + index * 2] = value;
            }
        }
        /// <summary>
        /// Reads the same entry that SetUnsharedCoeffs writes, using the same slice split.
        /// </summary>
        public double GetUnsharedCoeffs(int slice, int index)
        {
            if (slice < SliceMax)
            {
                return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.UnsharedCoeff0 + index * 2];
            }
            else
            {
                return m_calFile[(int)CalFileIndex.UnsharedCoeff8 + index * 2];
            }
        }
        public void SetUnsharedCoeffsDefault(int slice, int index, double value)
        {
            if (slice < SliceMax)
            {
                m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.UnsharedCoeff0 + index * 2 + 1] = value;
            }
            else
            {
                // The default is one above the value entry in the slice 8 block, so index 3 gives
                // 1767.
                m_calFile[(int)CalFileIndex.UnsharedCoeff8 + (index * 2 + 1)] = value;
            }
        }
        public double GetUnsharedCoeffsDefault(int slice, int index)
        {
            if (slice < SliceMax)
            {
                return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.UnsharedCoeff0 + index * 2 + 1];
            }
            else
            {
                return m_calFile[(int)CalFileIndex.UnsharedCoeff8 + (index * 2 + 1)];
            }
        }
        /// <summary>
        /// Shared coefficients have no slice 8 block. Pairs sit at n * 220 + 198 + 2 * index, with
        /// index 0 or 1.
        /// </summary>
        public void SetSharedCoeffs(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.SharedCoeff0 + index * 2] = value;
        }
        public double GetSharedCoeffs(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.SharedCoeff0 + index * 2];
        }
        public void SetSharedCoeffsDefault(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.SharedCoeff0Default + index * 2] = value;
        }
        public double GetSharedCoeffsDefault(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.SharedCoeff0Default + index * 2];
        }
        /// <summary>
        /// IIRK coefficient index 0 to 2 sits at n * 220 + 202 + 2 * index.
        /// </summary>
        public void SetIIRKCoeffs(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.IIRKCoeff0 + index * 2] = value;
        }
        public double GetIIRKCoeffs(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.IIRKCoeff0 + index * 2];
        }
        public void SetIIRKCoeffsDefault(int slice, int index, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.IIRKCoeff0Default + index * 2] = value;
        }
        public double GetIIRKCoeffsDefault(int slice, int index)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.IIRKCoeff0Default + index * 2];
        }
        /// <summary>
        /// The single FIR coefficient of slice n lives at n * 220 + 208.
        /// </summary>
        public void SetFIRCoeff(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.FIRCoeff] = value;
        }
        public double GetFIRCoeff(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.FIRCoeff];
        }
        public void SetFIRCoeffDefault(int slice, double value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.FIRCoeffDefault] = value;
        }
        public double GetFIRCoeffDefault(int slice)
        {
            return m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.FIRCoeffDefault];
        }
        /// <summary>
        /// IIR shift index 0 to 2 sits at n * 220 + 210 + 2 * index; the uint is stored as a
        /// double.
        /// </summary>
        public void SetIIRShiftTc(int slice, int index, uint value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.IIRShiftTc0 + index * 2] = value;
        }
        public uint GetIIRShiftTc(int slice, int index)
        {
            return Convert.ToUInt32(m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.IIRShiftTc0 + index * 2]);
        }
        public void SetIIRShiftTcDefault(int slice, int index, uint value)
        {
            m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.IIRShiftTc0Default + index * 2] = value;
        }
        public uint GetIIRShiftTcDefault(int slice, int index)
        {
            return Convert.ToUInt32(m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.IIRShiftTc0Default + index * 2]);
        }
        /// <summary>
        /// Stored as 1.0 or 0.0. A slice of 8 or more uses entry 1784, which the handler decodes as
        /// userIndex 216 for slice 8.
        /// </summary>
        public void SetFullRateBypass(int slice, bool value)
        {
            if (slice < SliceMax)
            {
                m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.FullRateBypass0] = (value == true) ? 1.0 : 0.0;
            }
            else
            {
                m_calFile[(int)CalFileIndex.FullRateBypass8] = (value == true) ? 1.0 : 0.0;
            }
        }
        /// <summary>
        /// Any nonzero stored value reads back as true.
        /// </summary>
        public bool GetFullRateBypass(int slice)
        {
            if (slice < SliceMax)
            {
                return (m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.FullRateBypass0] == 0) ? false : true;
            }
            else
            {
                return (m_calFile[(int)CalFileIndex.FullRateBypass8] == 0) ? false : true;
            }
        }
        public void SetFullRateBypassDefault(int slice, bool value)
        {
            if (slice < SliceMax)
            {
                m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.FullRateBypass0Default] = (value == true) ? 1.0 : 0.0;
            }
            else
            {
                m_calFile[(int)CalFileIndex.FullRateBypass8Default] = (value == true) ? 1.0 : 0.0;
            }
        }
        public bool GetFullRateBypassDefault(int slice)
        {
            if (slice < SliceMax)
            {
                return (m_calFile[slice * (int)CalFileIndex.Coeff0Slice1 + (int)CalFileIndex.FullRateBypass0Default] == 0) ? false : true;
            }
            else
            {
                return (m_calFile[(int)CalFileIndex.FullRateBypass8Default] == 0) ? false : true;
            }
        }
        #endregion Calibration coefficient accessors
        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Takes a cal file index and value, works out the slice and the field within it, and
        /// writes the value to the matching ADC register. Within each branch, a value entry goes
        /// through only while its compensation flag is true, and a default entry only while the
        /// flag is false. It runs both from the ItemChanged event and directly from Synchronize.
        /// </summary>
        private void ManzanitaCoefficientsItemChanged(object sender, CalFileChangedEventArgs e)
        {
            CalFileIndex index = (CalFileIndex)e.Index;
            double val = e.Value;
            // Integer division by the 220-entry stride gives the slice. Example: index 1000 gives
            // s = 4 and userIndex = 1000 - 880 = 120, the ShfGain value.
            int s = (int)index / ((int)CalFileIndex.Coeff0Slice1);
            int userIndex = (int)index - s * (int)CalFileIndex.Coeff0Slice1;
            // Entries 1760 to 1787 give s = 8. They are shifted onto the slice-relative offsets of
            // the fields they mirror, so the branches below handle them with s = 8. Example: 1785
            // becomes 216 + 1 = 217, the full-rate bypass default.
            if (s == ManzanitaCoefficientsCompensator.SliceMax)
            {
                if ((int)index < (int)CalFileIndex.FullRateBypass8)
                {
                    userIndex = (int)CalFileIndex.UnsharedCoeff0 + (int)index - (int)CalFileIndex.UnsharedCoeff8;
                }
                else if ((int)index < (int)CalFileIndex.RCCoeffsGood)
                {
                    userIndex = (int)CalFileIndex.FullRateBypass0 + (int)index - (int)CalFileIndex.FullRateBypass8;
                }
                else
                {
                    // RCCoeffsGood and its default, 1786 and 1787, have no register.
                    return;
                }
            }
            else if (s > ManzanitaCoefficientsCompensator.SliceMax)
            {
                // Hardware not configured for slices greater than SliceMax
                return;
            }
            // Every field starts at an even offset, so an odd userIndex is a default entry.
            bool defaultVal = ((userIndex & 1) == 1);
            // The branches test field starts in ascending order, so each condition needs only the
            // upper bound of its block.
            if (userIndex < (int)CalFileIndex.OffsetSlice0)
            {
                // Configure RC coefficients
                if ((defaultVal && m_rcCompensationState) || (!defaultVal && !m_rcCompensationState))
                {
                    // This is a value entry while RC compensation is off, or a default entry while
                    // it is on, so the other member of the pair owns the register. Every branch
                    // below uses the same test with its own flag.
                    return;
                }
                // Pairs are two entries wide, so userIndex 47 gives coefficient 23 and, being odd,
                // is a default.
                int co = userIndex / 2;
                // Coefficients beyond the CMOS pipeline count continue into the flash ADC stage
                // array, matching how UpdateCoeffs reads them.
                if (co < m_manzanita.CmosPipelineCoefficientsArr.Items[s].Coeffs.Items.Length)
                {
                    m_manzanita.CmosPipelineCoefficientsArr.Items[s].Coeffs.Items[co].FloatValue = val;
                }
                else
                {
                    co -= m_manzanita.CmosPipelineCoefficientsArr.Items[s].Coeffs.Items.Length;
                    m_manzanita.FlashAdcStageCoeffientsArr.Items[s].Coeffs.Items[co].FloatValue = val;
                }
            }
            else if (userIndex < (int)CalFileIndex.GainSlice0)
            {
                // Configure offset
                if ((defaultVal && m_rcCompensationState) || (!defaultVal && !m_rcCompensationState))
                {
                    return;
                }
                // Offset is written to the CMOS pipeline record of slice s.
                m_manzanita.CmosPipelineCoefficientsArr.Items[s].Offset.FloatValue = val;
            }
            else if (userIndex < (int)CalFileIndex.StCoeff5Slice0)
            {
                // Configure gain
                if ((defaultVal && m_rcCompensationState) || (!defaultVal && !m_rcCompensationState))
                {
                    return;
                }
                // Gain is written to the CMOS pipeline record of slice s, next to the offset.
                m_manzanita.CmosPipelineCoefficientsArr.Items[s].Gain.FloatValue = val;
            }
            else if (userIndex < (int)CalFileIndex.StOffsetSlice0)
            {
                // Configure static radix converter "st" coefficients
                if ((defaultVal && m_staticRCCompensationState) || (!defaultVal && !m_staticRCCompensationState))
                {
                    return;
                }
                // Subtracting the block start gives position 0 to 25, and the register array is
                // indexed by that position, not by the coefficient number 5 to 30.
                int co = (userIndex - (int)CalFileIndex.StCoeff5Slice0) / 2;
                m_manzanita.RadixConverterStaticCoefficientsArr.Items[s].StCoeffs.Items[co].FloatValue = val;
            }
            else if (userIndex < (int)CalFileIndex.ShfGainSlice0)
            {
                // Configure static radix converter offset
                if ((defaultVal && m_staticRCCompensationState) || (!defaultVal && !m_staticRCCompensationState))
                {
                    return;
                }
                m_manzanita.RadixConverterStaticCoefficientsArr.Items[s].StOffset.FloatValue = val;
            }
            else if (userIndex < (int)CalFileIndex.ShfDitherSlice0)
            {
                // Configure ShfGain
                if ((defaultVal && m_shfGainCompensationState) || (!defaultVal && !m_shfGainCompensationState))
                {
                    return;
                }
                m_manzanita.LCAndSHFControlRegisterArr.Items[s].ShfGainFloat.FloatValue = val;
            }
            else if (userIndex < (int)CalFileIndex.ShfOffsetSlice0)
            {
                // Configure ShfDither
                if ((defaultVal && m_shfDitherCompensationState) || (!defaultVal && !m_shfDitherCompensationState))
                {
                    return;
                }
                // Position 0 to 4. Positions 3 and 4 are dropped without notice when the ADC is
                // not RevB.
                int co = (userIndex - (int)CalFileIndex.ShfDitherSlice0) / 2;
                    if (co == 0)
                    {
                        m_manzanita.LCAndSHFControlRegisterArr.Items[s].ShfDitherFloat.FloatValue = val;
                    }
                    else if (co == 1)
                    {
                        m_manzanita.LCAndSHFControlRegisterArr.Items[s].ShfDitherPast0Float.FloatValue = val;
                    }
                    else if (co == 2)
                    {
                        m_manzanita.LCAndSHFControlRegisterArr.Items[s].ShfDitherPast1Float.FloatValue = val;
                    }
                    else if ((co == 3) && (m_manzanitaRevB != null))
                    {
                        m_manzanitaRevB.LCAndSHFControlRegisterRev2Arr.Items2[s].ShfDitherPast2Float.FloatValue = val;
                    }
                    else if ((co == 4) && (m_manzanitaRevB != null))
                    {
                        m_manzanitaRevB.LCAndSHFControlRegisterRev2Arr.Items2[s].ShfDitherPast3Float.FloatValue = val;
                    }
            }
            else if (userIndex < (int)CalFileIndex.ShfPrngCtrlSlice0)
            {
                // Configure ShfOffset
                if ((defaultVal && m_shfOffsetCompensationState) || (!defaultVal && !m_shfOffsetCompensationState))
                {
                    return;
                }
                m_manzanita.LCAndSHFControlRegisterArr.Items[s].ShfOffsetCorr.FloatValue = val;
            }
            else if (userIndex < (int)CalFileIndex.ShfTimingSlice0)
            {
                // Configure ShfPrngCtrl and ShfBypass
                if ((defaultVal && m_shfOtherCompensationState) || (!defaultVal && !m_shfOtherCompensationState))
                {
                    return;
                }
                // Any nonzero value enables the bit, so 0.5 and -1 both mean On.
                Manzanita.Enable enable = (val == 0) ? Manzanita.Enable.Off : Manzanita.Enable.On;
                // userIndex 134 and 135 are ShfPrngCtrl; 136 and 137 are ShfBypass.
                if (userIndex < (int)CalFileIndex.ShfBypassSlice0)
                {
                    m_manzanita.LCAndSHFControlRegisterArr.Items[s].ShfPrngCtrl.Assert = enable;
                }
                else
                {
                    m_manzanita.LCAndSHFControlRegisterArr.Items[s].ShfBypass.Assert = enable;
                }
            }
            else if (userIndex < (int)CalFileIndex.LcHd20Slice0)
            {
                // Configure ShfTiming
                if ((defaultVal && m_shfTimingCompensationState) || (!defaultVal && !m_shfTimingCompensationState))
                {
                    return;
                }
                // ShfTiming has a register only in the RevB set; on other ADCs the value stays
                // only in the cal file.
                if (m_manzanitaRevB != null)
                {
                    m_manzanitaRevB.LCAndSHFControlRegisterRev2Arr.Items2[s].ShfTimingFloat.FloatValue = val;
                }
            }
            else if (userIndex < (int)CalFileIndex.LcHd30Slice0)
            {
                // Configure LcHd2
                if ((defaultVal && m_staticLCCompensationState) || (!defaultVal && !m_staticLCCompensationState))
                {
                    return;
                }
                // Position 0 to 3 within the LcHd2 block.
                int co = (userIndex - (int)CalFileIndex.LcHd20Slice0) / 2;
                m_manzanita.LCAndSHFControlRegisterArr.Items[s].LcHd2Float.Items[co].FloatValue = val;
            }
            else if (userIndex < (int)CalFileIndex.LcBypassSlice0)
            {
                // Configure LcHd3
                if ((defaultVal && m_staticLCCompensationState) || (!defaultVal && !m_staticLCCompensationState))
                {
                    return;
                }
                // Position 0 to 3 within the LcHd3 block.
                int co = (userIndex - (int)CalFileIndex.LcHd30Slice0) / 2;
                m_manzanita.LCAndSHFControlRegisterArr.Items[s].LcHd3Float.Items[co].FloatValue = val;
            }
            else  if (userIndex < (int)CalFileIndex.ShfHDDpSlice0)
            {
                // Configure LcBypass
                if ((defaultVal && m_staticLCCompensationState) || (!defaultVal && !m_staticLCCompensationState))
                {
                    return;
                }
                Manzanita.Enable enable = (val == 0) ? Manzanita.Enable.Off : Manzanita.Enable.On;
                // Bypass bits 0 to 3 come from userIndex 156 to 163.
                int co = (userIndex - (int)CalFileIndex.LcBypassSlice0) / 2;
                m_manzanita.LCAndSHFControlRegisterArr.Items[s].LcBypass.Items[co].Assert = enable;
            }
            else if (userIndex < (int)CalFileIndex.ShfHDpDpSlice0)
            {
                // Configure ShfHDDp
                if ((defaultVal && m_dynamicLCCompensationState) || (!defaultVal && !m_dynamicLCCompensationState))
                {
                    return;
                }
                // The ShfHD fields and ShfHDDScale exist only in the RevB register set; on other
                // ADCs nothing is written.
                if (m_manzanitaRevB != null)
                {
                    m_manzanitaRevB.LCAndSHFControlRegisterRev2Arr.Items2[s].ShfHDDp.FloatValue = val;
                }
            }
            else if (userIndex < (int)CalFileIndex.ShfHDDDpSlice0)
            {
                // Configure ShfHDpDp
                if ((defaultVal && m_dynamicLCCompensationState) || (!defaultVal && !m_dynamicLCCompensationState))
                {
                    return;
                }
                if (m_manzanitaRevB != null)
                {
                    m_manzanitaRevB.LCAndSHFControlRegisterRev2Arr.Items2[s].ShfHDpDp.FloatValue = val;
                }
            }
            else if (userIndex < (int)CalFileIndex.ShfHDDpDpSlice0)
            {
                // Configure ShfHDDDp
                if ((defaultVal && m_dynamicLCCompensationState) || (!defaultVal && !m_dynamicLCCompensationState))
                {
                    return;
                }
                if (m_manzanitaRevB != null)
                {
                    m_manzanitaRevB.LCAndSHFControlRegisterRev2Arr.Items2[s].ShfHDDDp.FloatValue = val;
                }
            }
            else if (userIndex < (int)CalFileIndex.ShfHDDScaleSlice0)
            {
                // Configure ShfHDDpDp
                if ((defaultVal && m_dynamicLCCompensationState) || (!defaultVal && !m_dynamicLCCompensationState))
                {
                    return;
                }
                if (m_manzanitaRevB != null)
                {
                    m_manzanitaRevB.LCAndSHFControlRegisterRev2Arr.Items2[s].ShfHDDpDp.FloatValue = val;
                }
            }
            else if (userIndex < (int)CalFileIndex.UnsharedCoeff0)
            {
                // Configure ShfHDDScale
                if ((defaultVal && m_dynamicLCCompensationState) || (!defaultVal && !m_dynamicLCCompensationState))
                {
                    return;
                }
                if (m_manzanitaRevB != null)
                {
                    // Convert.ToInt32 rounds the double and throws OverflowException outside the
                    // int range.
                    m_manzanitaRevB.LCAndSHFControlRegisterRev2Arr.Items2[s].ShfHDDScale.Value = Convert.ToInt32(val);
                }
            }
            else if (userIndex < (int)CalFileIndex.SharedCoeff0)
            {
                // Configure UnsharedCoeff
                if ((defaultVal && m_chopperCompensationState) || (!defaultVal && !m_chopperCompensationState))
                {
                    return;
                }
                if (m_manzanitaRevB != null)
                {
                    // Position 0 to 11. For slice 8 it comes from the remapped userIndex.
                    int co = (userIndex - (int)CalFileIndex.UnsharedCoeff0) / 2;
                    // Unshared coefficient registers for measurement slices
                    if (s < m_manzanitaRevB.ChopFilterControlRegisterArr.Items.Length)
                    {
                        // Slices that have an entry in the per-slice chop filter array get their
                        // own register.
                        m_manzanitaRevB.ChopFilterControlRegisterArr.Items[s].UnsharedCoeffs.Items[co].FloatValue = val;
                    }
                    // Unshared coefficient register for trigger slice
                    else
                    {
                        // A slice past the end of that array, such as slice 8, writes the single
                        // unshared register.
                        m_manzanitaRevB.ChopFilterUnsharedControlRegister.UnsharedCoeffs.Items[co].FloatValue = val;
                    }
                }
            }
            else if (userIndex < (int)CalFileIndex.IIRKCoeff0)
            {
                // Configure SharedCoeff
                if ((defaultVal && m_chopperCompensationState) || (!defaultVal && !m_chopperCompensationState))
                {
                    return;
                }
                if (m_manzanitaRevB != null)
                {
                    int co = (userIndex - (int)CalFileIndex.SharedCoeff0) / 2;
                    // Shared coefficients are indexed by s directly. Slice 8 never reaches this
                    // branch, because its entries map only to the unshared and full-rate bypass
                    // blocks.
                    m_manzanitaRevB.ChopFilterControlRegisterArr.Items[s].SharedCoeffs.Items[co].FloatValue = val;
                }
            }
            else if (userIndex < (int)CalFileIndex.FIRCoeff)
            {
                // Configure IIRK
                if ((defaultVal && m_chopperCompensationState) || (!defaultVal && !m_chopperCompensationState))
                {
                    return;
                }
                if (m_manzanitaRevB != null)
                {
                    // Position 0 to 2 within the IIRK block.
                    int co = (userIndex - (int)CalFileIndex.IIRKCoeff0) / 2;
                    m_manzanitaRevB.ChopFilterControlRegisterArr.Items[s].IirkCoeff.Items[co].FloatValue = val;
                }
            }
            else if (userIndex < (int)CalFileIndex.IIRShiftTc0)
            {
                // Configure FIR Coefficient
                if ((defaultVal && m_chopperCompensationState) || (!defaultVal && !m_chopperCompensationState))
                {
                    return;
                }
                if (m_manzanitaRevB != null)
                {
                    // The single FIR coefficient of slice s.
                    m_manzanitaRevB.ChopFilterControlRegisterArr.Items[s].FirCoeff.FloatValue = val;
                }
            }
            else if (userIndex < (int)CalFileIndex.FullRateBypass0)
            {
                // Configure IIR Shift
                if ((defaultVal && m_chopperCompensationState) || (!defaultVal && !m_chopperCompensationState))
                {
                    return;
                }
                if (m_manzanitaRevB != null)
                {
                    int co = (userIndex - (int)CalFileIndex.IIRShiftTc0) / 2;
                    // Convert.ToUInt32 rounds the double and throws OverflowException if the
                    // result is outside the uint range.
                    m_manzanitaRevB.ChopFilterControlRegisterArr.Items[s].IirShiftTc.Items[co].Value = Convert.ToUInt32(val);
                }
            }
            else if (userIndex < (int)CalFileIndex.SliceRateBypass0)
            {
                // Configure Chopfilter Bypass
                if ((defaultVal && m_chopperCompensationState) || (!defaultVal && !m_chopperCompensationState))
                {
                    return;
                }
                if (m_manzanitaRevB != null)
                {
                    Manzanita.Enable enable = (val == 0) ? Manzanita.Enable.Off : Manzanita.Enable.On;
                    // Same split as the unshared coefficients: slice 8, remapped to userIndex 216
                    // or 217, falls through to the unshared register when the per-slice array is
                    // shorter.
                    if (s < m_manzanitaRevB.ChopFilterControlRegisterArr.Items.Length)
                    {
                        m_manzanitaRevB.ChopFilterControlRegisterArr.Items[s].FullRateBypass.Assert = enable;
                    }
                    else
                    {
                        m_manzanitaRevB.ChopFilterUnsharedControlRegister.FullRateBypass.Assert = enable;
                    }
                }
            }
            else
            {
                // Configure Slice Rate Bypass
                if ((defaultVal && m_chopperCompensationState) || (!defaultVal && !m_chopperCompensationState))
                {
                    return;
                }
                if (m_manzanitaRevB != null)
                {
                    Manzanita.Enable enable = (val == 0) ? Manzanita.Enable.Off : Manzanita.Enable.On;
                    // Only userIndex 218 and 219 reach this branch. Slice 8 has no slice-rate
                    // bypass entry, so s is between 0 and 7 here.
                    m_manzanitaRevB.ChopFilterControlRegisterArr.Items[s].SliceRateBypass.Assert = enable;
                }
            }
        }
        #endregion Private methods
    }
}
