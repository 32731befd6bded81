/*
 * Drives the analog IF hardware: it chooses what feeds the IF (the user signal or a calibration
 * comb or CW signal), the IF filter latch, the prefilter (narrow or wide crystal, narrow or wide
 * LC, or bypass) and the anti-alias switch, and loads the variable gain DAC for the chosen
 * combination. Bind looks up switches, DACs, muxes and gain blocks by name and subscribes to
 * calibration files. Their row-change handlers fill tuning values, measured bandwidths, bandwidth
 * thresholds, path delays and per-dither gain DAC maps. Callers then run Init, and
 * SetupIFSignalPath per measurement turns an AIF configuration into filter choices, while
 * PreviewAIFBW predicts the resulting bandwidth without touching hardware. Each filter setter
 * stores its choice, re-derives the reported route from the three filter fields and reapplies the
 * gain DAC, and the Sync flag makes guarded setters write hardware even when the value is
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Agilent.Physics;
using Agilent.SAPhysics.IQPairs;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	/// Controls the analog IF signal route: input selection, IF filter, prefilter and anti-alias filter.
	/// </summary>
	public class SAAifSignalRoute : AifSignalRoute 
	{
		#region Protected Constants
		// Toronado uses a separate narrow bandwidth
		// filter that is 30KHz -3dB bandwidth.  Genova uses only one
		// narrow bandwidth filter and its bandwidth can shrink to
		// as small as 30KHz.
		private const double TORONADO_REFERENCE_IFBW_IN_HZ = 30000.0;
        /// <summary>
        /// Bandwidth above which GetIFWideMaxEnabled picks the wide path when neither IF wide nor
        /// the time-domain flag is set: a 12 MHz IFBW goes wide, while 8 MHz and exactly 10 MHz
        /// stay narrow. Exposed through NarrowIFBWThresholdInHz.
        /// </summary>
        private const double sm_NarrowIFBWThresholdInHz = 10000000.0;
        /// <summary>
        /// Bandwidth reported for the wide path. PreviewAIFBW returns it for the wide path or a
        /// bypassed prefilter, and Init caps the IFWIDEMAX hardware capability to it, so a stored
        /// 40 MHz becomes 25 MHz while 20 MHz is kept.
        /// </summary>
        private const double sm_WideIFBWInHz = 25000000.0;
        #endregion

        /// <summary>
        /// Inclusive range of calibration row indices accepted by AnalogIfPathDelaysRowChanged.
        /// Rows 1, 2 and 3 fill the narrow-band, wide-band and SAW path delays, and any other row
        /// is ignored.
        /// </summary>
        private const int sm_startAIFPathDelayIndex         = 1;
        private const int sm_stopAIFPathDelayIndex          = 3;
        
        /// <summary>
        /// Same inclusive row range for the RF burst trigger delay table, handled by
        /// AnalogIfPathRFBurstTriggerDelaysRowChanged with the same row-to-path mapping.
        /// </summary>
        private const int sm_startAIFRFBurstPathDelayIndex  = 1;
        private const int sm_stopAIFRFBurstPathDelayIndex   = 3;

        #region Hardware member declarations
        
		/// <summary>
		/// Latch holding the IF filter register. It is assigned from outside this class, and Bind
		/// calls its Bind without a null check, so it must be set before Bind. The setter writes
		/// one of the three register settings, and the getter decodes them back when ReadLatchValue
		/// is set.
		/// </summary>
		public Latch IFFilterLatch;
		/// <summary>
		/// Closed for the narrow anti-alias filter and opened for any other choice. Bind finds it
		/// under the name AntiAliasingFilterSwitch; when it is null, AntiAliasFilter only records
		/// the choice.
		/// </summary>
		public BasicSwitch m_AntiAliasingFilterSwitch;

		/// <summary>
		/// Variable attenuator found by Bind. When it is absent, AifVarAttenInDB reports a fixed
		/// value and ignores writes.
		/// </summary>
		public Gain m_AifVarAtten;
		/// <summary>
		/// Two-state step gain block. SetStepGain and the StepGain setter only ever drive it to its
		/// minimum or its maximum, and StepGain reads as enabled only when it sits exactly at the
		/// maximum.
		/// </summary>
		public Gain m_AifStepGain;

		/// <summary>
		/// Calibration signal source driven by IFInputRoute. A calibration route selects a sequence
		/// type and then enables it; the user input route disables it.
		/// </summary>
		public AlignmentSequenceGenerator m_SequenceGenerator;
		#endregion

		#region Enums
        /// <summary>
        /// Current selections. The IFFilter getter can overwrite m_IFFilter when it reads the latch
        /// back. m_AifSignalRoute is not stored by its own setter; SetAifSignalRouteState derives
        /// it from the three filter fields after every filter change.
        /// </summary>
        public AifSignalRouteEnums.IFInputRouteSelectEnum m_IFInputRoute;
        public AifSignalRouteEnums.AntiAliasFilterSelectEnum m_AntiAliasFilter;
        public AifSignalRouteEnums.IFFilterSelectEnum m_IFFilter;        
        public AifSignalRouteEnums.AifSignalRouteSelectEnum m_AifSignalRoute;

        /// <summary>
        /// Every value of each enum, in ascending order of underlying value as Enum.GetValues
        /// returns them, filled once in the constructor. The matching Options properties hand out
        /// these same array instances on every call.
        /// </summary>
        public AifSignalRouteEnums.IFInputRouteSelectEnum[] m_ArrIFInputRouteSelect;
        public AifSignalRouteEnums.IFCalSignalLevelSelectEnum[] m_ArrIFCalSignalLevel;
        public AifSignalRouteEnums.AntiAliasFilterSelectEnum[] m_ArrAntiAliasFilter;
        public AifSignalRouteEnums.IFFilterSelectEnum[] m_ArrIFFilter;
        public AifSignalRouteEnums.PrefilterSelectEnum[] m_ArrPrefilter;
        public AifSignalRouteEnums.AifSignalRouteSelectEnum[] m_ArrAifSignalRoute;
        public AifSignalRouteEnums.StepGainSelectEnum[] m_ArrStepGain;

		#endregion
        /// <summary>
        /// Only fills the option arrays. Hardware references stay null until Bind, and the
        /// selection fields keep their default enum values until Init pushes a known state to the
        /// hardware.
        /// </summary>
        public SAAifSignalRoute()
            : base()
        {
            // initialize arrays of enum types
            m_ArrIFInputRouteSelect = (AifSignalRouteEnums.IFInputRouteSelectEnum[])
                Enum.GetValues(typeof(AifSignalRouteEnums.IFInputRouteSelectEnum));

            m_ArrIFCalSignalLevel = (AifSignalRouteEnums.IFCalSignalLevelSelectEnum[])
                Enum.GetValues(typeof(AifSignalRouteEnums.IFCalSignalLevelSelectEnum));

            m_ArrAntiAliasFilter = (AifSignalRouteEnums.AntiAliasFilterSelectEnum[])
                Enum.GetValues(typeof(AifSignalRouteEnums.AntiAliasFilterSelectEnum));

            m_ArrIFFilter = (AifSignalRouteEnums.IFFilterSelectEnum[])
                Enum.GetValues(typeof(AifSignalRouteEnums.IFFilterSelectEnum));

            m_ArrPrefilter = (AifSignalRouteEnums.PrefilterSelectEnum[])
                Enum.GetValues(typeof(AifSignalRouteEnums.PrefilterSelectEnum));

            m_ArrAifSignalRoute = (AifSignalRouteEnums.AifSignalRouteSelectEnum[])
                Enum.GetValues(typeof(AifSignalRouteEnums.AifSignalRouteSelectEnum));

            m_ArrStepGain = (AifSignalRouteEnums.StepGainSelectEnum[])
                Enum.GetValues(typeof(AifSignalRouteEnums.StepGainSelectEnum));
        }

        #region Protected/private members declarations
        /// <summary>
        /// Gain block whose latch SetAifVarGainDac writes with a raw DAC value from one of the
        /// dither maps; AifVarGainInDB reads and writes the same block in dB instead.
        /// </summary>
        protected Gain m_AifVarGain;

        /// <summary>
        /// Gain DAC values per filter combination, one map per dither mode, keyed by
        /// AssembleVarGainMapKey. AifMainGainAdjustDacRowChanged fills them from rows 23–33 (high),
        /// 1–11 (low) and 12–22 (off). A combination with no entry leaves the DAC as it is.
        /// </summary>
        protected Dictionary<int, int> m_DitherHighVariableGainDacMap = new Dictionary<int, int>();
        protected Dictionary<int, int> m_DitherLowVariableGainDacMap = new Dictionary<int, int>();
        protected Dictionary<int, int> m_DitherOffVariableGainDacMap = new Dictionary<int, int>();
        
        protected Boolean m_ifWideMaxEnabledState;
        /// <summary>
        /// Milliseconds queued with the hardware settling service each time the IF filter setter
        /// runs. The value is truncated to a whole unsigned number there, so 2.7 ms queues 2 ms.
        /// </summary>
        protected double m_AifRouteSettlingTimeInMilliSecs;
        /// <summary>
        /// Register values written to and decoded from IFFilterLatch for the SAW,
        /// moderate-bandwidth and bypass filters, replaceable through the matching properties. The
        /// getter tests bypass first, then SAW, then moderate, so if two settings share a value the
        /// earlier one wins.
        /// </summary>
        protected int m_AifSawFilterRegisterSetting = 1;
        protected double m_IFGainAdjust = 0.0;
        protected int m_IFGainOffset = 0;

        //register setting for bandwidth moderate filter. 0 - bypass, 1 - SAW, 2 - Crystal
        protected int m_AifModerateBWFilterRegisterSetting = 2;

        protected int m_AifBypassFilterRegisterSetting = 0;

        /// <summary>
        /// Dither hardware. It stores the dither mode that picks the gain DAC map, and its
        /// PreviewDitherMode turns the requested mode and IFBW into the mode actually applied.
        /// </summary>
        protected SigAcq.AdcDither m_AdcDither;

        /// <summary>
        /// Prefilter switch network. The Prefilter setter changes hardware only when these four
        /// switches, the LC shift switch, the LC tune DAC and the three crystal DACs are all
        /// present. The LC fine tune DAC is optional and is written only when found.
        /// </summary>
        private BasicSwitch m_PrefilterSwitch;
        private BasicSwitch m_LCXTSwitch;
        private BasicSwitch m_LCWideNarrowSwitch;
        private BasicSwitch m_XTWideNarrowSwitch;

        /// <summary>
        /// Input and calibration switches. IFInputRoute needs both the cal switch and the clamp
        /// switch plus the sequence generator, while IFCalSignalLevel uses the cal level switch on
        /// its own.
        /// </summary>
        private BasicSwitch m_IFCalSwitch;
        private BasicSwitch m_SignalClampSwitch;
        private BasicSwitch m_CalSignalLevelSwitch;
        private BasicSwitch m_LCShiftSwitch;

        /// <summary>
        /// m_WBCalOutputMux backs AifCalOutput. When m_Dif40IfPathMux is present, SetupIFSignalPath
        /// writes a fixed value to it at the start of every call.
        /// </summary>
        private BasicMux m_WBCalOutputMux;
        private BasicMux m_Dif40IfPathMux;

        /// <summary>
        /// Prefilter tuning DACs. The Prefilter setter and the calibration row handlers load them
        /// from the wide or narrow tune, pull and symmetry values below.
        /// </summary>
        private Dac8Bit m_LCTuneDac;
        private Dac8Bit m_LCFineTuneDac;
        private Dac8Bit m_CrystalCenterDac;
        private Dac8Bit m_CrystalPullDac;
        private Dac8Bit m_CrystalSymmetryDac;

        /// <summary>
        /// Frequency reference whose 300 MHz output Init switches on. Init uses it without a null
        /// check, so Bind must have found it.
        /// </summary>
        private GenovaFrequencyReference m_FreqRef;

        private AifSignalRouteEnums.IFCalSignalLevelSelectEnum m_IFCalSignalLevel;//enum
        private AifSignalRouteEnums.PrefilterSelectEnum m_Prefilter;//enum

        /// <summary>
        /// Measured bandwidth of the currently selected prefilter, copied from calibration data (or
        /// the bypass threshold for bypass), not the bandwidth that was requested.
        /// </summary>
        private double m_PrefilterBandWidthInHz;//hertz
        /// <summary>
        /// LC and crystal tuning values, shift states and measured bandwidths, filled row by row by
        /// LCPrefilterRowChanged and XtalPrefilterRowChanged. Until its row arrives, each keeps its
        /// default of 0 or Opened.
        /// </summary>
        private int m_wideLCTune;
        private int m_wideLCFineTune;
        private int m_narrowLCTune;
        private int m_narrowLCFineTune;
        private BasicSwitch.PositionEnum m_wideLCShiftedState;
        private BasicSwitch.PositionEnum m_narrowLCShiftedState;
        private double m_wideLCMeasuredBandWidth;
        private double m_narrowLCMeasuredBandWidth;
        private int m_wideXtalTune;
        private int m_narrowXtalTune;
        private int m_wideXtalPull;
        private int m_narrowXtalPull;
        private int m_wideXtalSymmetry;
        private int m_narrowXtalSymmetry;
        private double m_wideXtalMeasuredBandWidth;
        private double m_narrowXtalMeasuredBandWidth;
        /// <summary>
        /// Upper bandwidth limits for each prefilter choice, filled by
        /// AifPrefilterThreeDBMinimumWidthRowChanged. The bandwidth-to-filter chains test them in
        /// the order narrow crystal, wide crystal, narrow LC, wide LC, so they pick the narrowest
        /// suitable filter only when the values rise in that order. All start at 0.
        /// </summary>
        private double m_prefilterBypassThresholdBandWidth;
        private double m_wideLCThresholdBandWidth;
        private double m_narrowLCThresholdBandWidth;
        private double m_wideXtalThresholdBandWidth;
        private double m_narrowXtalThresholdBandWidth;

        /// <summary>
        /// Path delays per IF filter from calibration rows 1–3. SystemDelay and RFBurstDelay pick
        /// one by the current IFFilter, and each stays 0 until its row arrives.
        /// </summary>
        private double m_narrowBandPathDelay;
        private double m_narrowBandPathRfBurstDelay;
        private double m_wideBandPathDelay;
        private double m_wideBandPathRfBurstDelay;
        private double m_sawFilterPathDelay;
        private double m_sawFilterPathRfBurstDelay;

        #endregion
        #region Public Properties
        public AifSignalRouteEnums.IFCalSignalLevelSelectEnum IFCalSignalLevel
        {
            get
            {
                return m_IFCalSignalLevel;
            }
            set
            {
                // Skips the hardware when nothing changed, unless Sync forces a rewrite as Init
                // does. Most selection setters in this class use the same guard.
                if ((value != m_IFCalSignalLevel) ||
                    Sync )
                    {

                    // Low closes the level switch; High and any other value open it. Without the
                    // switch, only the stored level changes.
                    if ( m_CalSignalLevelSwitch != null )
                    {
                        if (value == AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalLow)
                            m_CalSignalLevelSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        else
                            m_CalSignalLevelSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    }

                    m_IFCalSignalLevel = value;
                }
            }
        }
        
        public AifSignalRouteEnums.IFCalSignalLevelSelectEnum[] IFCalSignalLevelOptions
        {
            get
            {
                return m_ArrIFCalSignalLevel;
            }
        }
        
        /// <summary>
        /// Selects what feeds the IF: the user signal, or one of the CW or comb calibration
        /// sequences from the sequence generator.
        /// </summary>
        public virtual AifSignalRouteEnums.IFInputRouteSelectEnum IFInputRoute
        {
            get
            {
                return m_IFInputRoute;
            }
            set
            {
                if ((value != m_IFInputRoute) ||
                    Sync )
                {
                    // Set the hardware if available.
                    if (m_IFCalSwitch != null &&
                        m_SignalClampSwitch != null &&
                        m_SequenceGenerator != null)
                        {
                        // Hardware is touched only when the cal switch, clamp switch and sequence
                        // generator were all found; otherwise only m_IFInputRoute changes. Every
                        // calibration case closes both switches, sets the sequence type and then
                        // enables the generator, so the sequence is chosen before it starts.
                        switch (value)
                        {
                            // The 22.5 MHz CW signal follows the same switch pattern as the comb
                            // cases and differs only in the sequence type selected.
                            case AifSignalRouteEnums.IFInputRouteSelectEnum.IF22pt5MHzCWCal:
                                m_SignalClampSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_IFCalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.CW22pt5MHzSignal;
                                m_SequenceGenerator.EnableAlignmentSequence = true;
                                break;
                            case AifSignalRouteEnums.IFInputRouteSelectEnum.IFLCWideCombCal:
                                m_SignalClampSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_IFCalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifLCWideCombAlignmentSeq;
                                m_SequenceGenerator.EnableAlignmentSequence = true;
                                break;
                            case AifSignalRouteEnums.IFInputRouteSelectEnum.IFLCNarrowCombCal:
                                m_SignalClampSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_IFCalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifLCNarrowCombAlignmentSeq;
                                m_SequenceGenerator.EnableAlignmentSequence = true;
                                break;
                            case AifSignalRouteEnums.IFInputRouteSelectEnum.IFXtalWideCombCal:
                                m_SignalClampSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_IFCalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifXtalWideCombAlignmentSeq;
                                m_SequenceGenerator.EnableAlignmentSequence = true;
                                break;
                            case AifSignalRouteEnums.IFInputRouteSelectEnum.IFXtalNarrowCombCal:
                                m_SignalClampSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_IFCalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifXtalNarrowCombAlignmentSeq;
                                m_SequenceGenerator.EnableAlignmentSequence = true;
                                break;
                            case AifSignalRouteEnums.IFInputRouteSelectEnum.IFXtalWideSymmetryCombCal:
                                m_SignalClampSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_IFCalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifXtalWideSymmetryCombAlignmentSeq;
                                m_SequenceGenerator.EnableAlignmentSequence = true;
                                break;
                            case AifSignalRouteEnums.IFInputRouteSelectEnum.IFXtalNarrowSymmetryCombCal:
                                m_SignalClampSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_IFCalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifXtalNarrowSymmetryCombAlignmentSeq;
                                m_SequenceGenerator.EnableAlignmentSequence = true;
                                break;
                            // The user input opens both switches and disables the generator,
                            // leaving its last sequence type selected. Unknown values are handled
                            // the same way by the default case.
                            case AifSignalRouteEnums.IFInputRouteSelectEnum.UserInput:
                                m_SignalClampSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_IFCalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_SequenceGenerator.EnableAlignmentSequence = false;
                                break;
                            default:
                                m_SignalClampSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_IFCalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_SequenceGenerator.EnableAlignmentSequence = false;
                                break;
                        }
                    }

                    // Stored after the hardware writes. An exception from a switch or the
                    // generator leaves the previous route recorded.
                    m_IFInputRoute = value;
                }

            }
        }
        
        public AifSignalRouteEnums.IFInputRouteSelectEnum[] IFInputRouteOptions
        {
            get
            {
                return m_ArrIFInputRouteSelect;
            }
        }

        /// <summary>
        /// IF filter selection. Reading it can query the latch. Writing it drives the latch, queues
        /// settling time and refreshes the derived route and the gain DAC.
        /// </summary>
        public virtual AifSignalRouteEnums.IFFilterSelectEnum IFFilter
        {
            get
            {
                // With ReadLatchValue set and a bound latch, the register is read and decoded, and
                // the cached m_IFFilter is overwritten with the result. With the defaults 0, 1 and
                // 2, a latch value of 1 decodes to SAW. Otherwise the cached value is returned
                // unchanged.
                if (ReadLatchValue)
                {
                    if ((IFFilterLatch != null) && IFFilterLatch.Bound)
                    {
                        int val = 0;

                        IFFilterLatch.Get(ref val);
                        
                        if (val == m_AifBypassFilterRegisterSetting)
                        {
                            m_IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass;
                        }
                        else if (val == m_AifSawFilterRegisterSetting)
                        {
                            m_IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
                        }
                        else if (val == m_AifModerateBWFilterRegisterSetting)
                        {
                            m_IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
                        }
                        else
                        {
                            // A register value matching none of the three configured settings
                            // cannot be mapped back, so the read throws rather than report a
                            // filter. SystemDelay, RFBurstDelay, SetAifSignalRouteState and
                            // SetAifVarGainDac read this getter and see the same exception.
                            throw new Exception("Invalid AIF Filter setting");
                        }
                    }
                }
                return m_IFFilter;
            }
            set
            {
                // Runs when the choice changes or Sync is set. The latch is written only when it
                // exists and is bound, but the settling time, the stored choice, the route state
                // and the gain DAC are updated either way.
                if ((value != m_IFFilter) || this.Sync)
                {
                    if ((IFFilterLatch != null) && IFFilterLatch.Bound)
                    {
                        // Each filter writes its configurable register setting, so changing
                        // AifSawFilterRegisterSetting and its siblings changes what reaches the
                        // latch on the next write.
                        switch (value)
                        {
                            case AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW:
                                IFFilterLatch.Set(m_AifModerateBWFilterRegisterSetting);
                                break;
                            
                            case AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw:
                                IFFilterLatch.Set(m_AifSawFilterRegisterSetting);
                                break;
                           
                            case AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass:
                            default:
                                // don't need to check for invalid inputs, since
                                // this is an enum.

                                IFFilterLatch.Set(m_AifBypassFilterRegisterSetting);
                                break;
                        }
                    }

                    // Queue settling time.
                    HadsHardwareSettling.Instance.QueueSettlingTimemSec((UInt32)m_AifRouteSettlingTimeInMilliSecs);

                    // Set before SetAifSignalRouteState and SetAifVarGainDac because both read the
                    // current filter selection to derive the route and the gain map key.
                    m_IFFilter = value;

                    SetAifSignalRouteState();
                    SetAifVarGainDac();
                }
            }
        }

        public AifSignalRouteEnums.IFFilterSelectEnum[] IFFilterOptions
        {
            get
            {
                return m_ArrIFFilter;
            }
        }


        /// <summary>
        /// Prefilter selection. Each case sets the four routing switches, the LC tune, fine tune
        /// and shift, and the crystal center, pull and symmetry DACs, so the filter not in use is
        /// left on its wide calibration values.
        /// </summary>
        public AifSignalRouteEnums.PrefilterSelectEnum Prefilter
        {
            get
            {
                return m_Prefilter;
            }
            set
            {
                if ( (value != m_Prefilter) || 
                      Sync  )
                {
                  // Without the full set of switches and DACs, no case runs and
                  // m_PrefilterBandWidthInHz keeps its old value. The new choice is still stored,
                  // and the route state and gain DAC are still refreshed.
                  if ((m_PrefilterSwitch != null)
                     && (m_LCXTSwitch != null)
                     && (m_LCWideNarrowSwitch != null)
                     && (m_XTWideNarrowSwitch != null)
                     && (m_LCShiftSwitch != null)
                     && (m_LCTuneDac != null)
                     && (m_CrystalCenterDac != null)
                     && (m_CrystalPullDac != null)
                     && (m_CrystalSymmetryDac != null)
                     )
                        switch (value)
                        {

                            // Narrow crystal closes the prefilter switch, the LC/crystal switch
                            // and the crystal wide/narrow switch. The crystal DACs take the narrow
                            // calibration values while the LC side stays on its wide values.
                            case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow:
                                m_PrefilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_LCXTSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_LCWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_XTWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_LCTuneDac.CurrentDacValue = m_wideLCTune;
                                m_LCShiftSwitch.SwitchPosition = m_wideLCShiftedState;
                                m_CrystalCenterDac.CurrentDacValue = m_narrowXtalTune;
                                m_CrystalPullDac.CurrentDacValue = m_narrowXtalPull;
                                m_CrystalSymmetryDac.CurrentDacValue = m_narrowXtalSymmetry;
                                m_PrefilterBandWidthInHz = m_narrowXtalMeasuredBandWidth;
                                if (m_LCFineTuneDac != null)
                                {
                                    m_LCFineTuneDac.CurrentDacValue = m_wideLCFineTune;
                                }
                                break;

                            // Differs from narrow crystal only in that the crystal wide/narrow
                            // switch is opened and the crystal DACs use the wide values and wide
                            // measured bandwidth.
                            case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide:
                                m_PrefilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_LCXTSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_LCWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_XTWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_LCTuneDac.CurrentDacValue = m_wideLCTune;
                                m_LCShiftSwitch.SwitchPosition = m_wideLCShiftedState;
                                m_CrystalCenterDac.CurrentDacValue = m_wideXtalTune;
                                m_CrystalPullDac.CurrentDacValue = m_wideXtalPull;
                                m_CrystalSymmetryDac.CurrentDacValue = m_wideXtalSymmetry;
                                m_PrefilterBandWidthInHz = m_wideXtalMeasuredBandWidth;
                                if (m_LCFineTuneDac != null)
                                {
                                    m_LCFineTuneDac.CurrentDacValue = m_wideLCFineTune;
                                }
                                break;

                            // Narrow LC opens the LC/crystal switch and closes the LC wide/narrow
                            // switch. The LC tune, fine tune and shift use the narrow values, and
                            // the crystal DACs stay on their wide values.
                            case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow:
                                m_PrefilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_LCXTSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_LCWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_XTWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_LCTuneDac.CurrentDacValue = m_narrowLCTune;
                                m_LCShiftSwitch.SwitchPosition = m_narrowLCShiftedState;
                                m_CrystalCenterDac.CurrentDacValue = m_wideXtalTune;
                                m_CrystalPullDac.CurrentDacValue = m_wideXtalPull;
                                m_CrystalSymmetryDac.CurrentDacValue = m_wideXtalSymmetry;
                                m_PrefilterBandWidthInHz = m_narrowLCMeasuredBandWidth;
                                if (m_LCFineTuneDac != null)
                                {
                                    m_LCFineTuneDac.CurrentDacValue = m_narrowLCFineTune;
                                }
                                break;

                            // The narrow LC routing with the LC wide/narrow switch opened and
                            // every DAC on its wide values.
                            case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide:
                                m_PrefilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                m_LCXTSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_LCWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_XTWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_LCTuneDac.CurrentDacValue = m_wideLCTune;
                                m_LCShiftSwitch.SwitchPosition = m_wideLCShiftedState;
                                m_CrystalCenterDac.CurrentDacValue = m_wideXtalTune;
                                m_CrystalPullDac.CurrentDacValue = m_wideXtalPull;
                                m_CrystalSymmetryDac.CurrentDacValue = m_wideXtalSymmetry;
                                m_PrefilterBandWidthInHz = m_wideLCMeasuredBandWidth;
                                if (m_LCFineTuneDac != null)
                                {
                                    m_LCFineTuneDac.CurrentDacValue = m_wideLCFineTune;
                                }
                                break;


                            // Opens all four switches and parks every DAC on its wide value. With
                            // no filter in the path, the reported bandwidth is the bypass
                            // threshold rather than a measured value.
                            case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass:
                                m_PrefilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_LCXTSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_LCWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_XTWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_LCTuneDac.CurrentDacValue = m_wideLCTune;
                                m_LCShiftSwitch.SwitchPosition = m_wideLCShiftedState;
                                m_CrystalCenterDac.CurrentDacValue = m_wideXtalTune;
                                m_CrystalPullDac.CurrentDacValue = m_wideXtalPull;
                                m_CrystalSymmetryDac.CurrentDacValue = m_wideXtalSymmetry;
                                if (m_LCFineTuneDac != null)
                                {
                                    m_LCFineTuneDac.CurrentDacValue = m_wideLCFineTune;
                                }
                                m_PrefilterBandWidthInHz = m_prefilterBypassThresholdBandWidth;
                                break;

                            // Unlisted values are handled exactly like bypass.
                            default:
                                m_PrefilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_LCXTSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_LCWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_XTWideNarrowSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_LCTuneDac.CurrentDacValue = m_wideLCTune;
                                m_LCShiftSwitch.SwitchPosition = m_wideLCShiftedState;
                                m_CrystalCenterDac.CurrentDacValue = m_wideXtalTune;
                                m_CrystalPullDac.CurrentDacValue = m_wideXtalPull;
                                m_CrystalSymmetryDac.CurrentDacValue = m_wideXtalSymmetry;
                                if (m_LCFineTuneDac != null)
                                {
                                    m_LCFineTuneDac.CurrentDacValue = m_wideLCFineTune;
                                }
                                m_PrefilterBandWidthInHz = m_prefilterBypassThresholdBandWidth;
                                break;
                        }

                    // Stored before SetAifSignalRouteState and SetAifVarGainDac, which both read
                    // it.
                    m_Prefilter = value;

                    SetAifSignalRouteState();
                    SetAifVarGainDac();
                }
            }
        }
        
        public AifSignalRouteEnums.PrefilterSelectEnum[] PrefilterOptions
        {
            get
            {
                return m_ArrPrefilter;
            }
        }


        /// <summary>
        /// Direct access to the prefilter switch only, reporting false when the switch is missing.
        /// The setter leaves m_Prefilter, the reported bandwidth, the route state and the gain DAC
        /// unchanged, so Prefilter can disagree with the switch afterwards.
        /// </summary>
        public Boolean PrefilterState
        {
            get
            {
                // returns false if prefilter state could not be determined
                Boolean prefilterState = false;
                if (m_PrefilterSwitch != null)
                {
                    prefilterState = (m_PrefilterSwitch.SwitchPosition == BasicSwitch.PositionEnum.Closed);
                }
                return prefilterState;
            }
            set
            {
                if (m_PrefilterSwitch != null)
                {
                    if (value)
                    {
                        m_PrefilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    }
                    else
                    {
                        m_PrefilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    }
                }
            }

        }


        /// <summary>
        /// Get returns the measured bandwidth of the selected filter. Set picks a filter from a
        /// requested bandwidth and applies it through Prefilter, so the value read back generally
        /// differs from the value written.
        /// </summary>
        public double PrefilterBandWidthInHz
        {
            get
            {
                return m_PrefilterBandWidthInHz;

            }
            set
            {
                // Picks the narrowest filter whose threshold is at or above the request, and a
                // value equal to a threshold selects that filter. With thresholds of 50 kHz, 150
                // kHz, 1 MHz and 4 MHz, a 125 kHz request fails the first test and selects wide
                // crystal, and 5 MHz selects bypass. While all thresholds are still 0, any
                // positive request selects bypass, and 0 or less selects narrow crystal.
                if (value <= m_narrowXtalThresholdBandWidth)
                {
                    Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow;
                }
                else if (value <= m_wideXtalThresholdBandWidth)
                {
                    Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide;
                }
                else if (value <= m_narrowLCThresholdBandWidth)
                {
                    Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow;
                }
                else if (value <= m_wideLCThresholdBandWidth)
                {
                    Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide;
                }
                else
                {
                    Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
                }

            }

        }


        /// <summary>
        /// Anti-alias filter choice. Narrow closes the switch, and wide or any other value opens
        /// it; the route state and gain DAC are refreshed afterwards.
        /// </summary>
        public virtual AifSignalRouteEnums.AntiAliasFilterSelectEnum AntiAliasFilter
        {
            get
            {
                return m_AntiAliasFilter;
            }
            set
            {
                if ((value != m_AntiAliasFilter) || this.Sync)
                {
                    if ((m_AntiAliasingFilterSwitch != null))
                    {
                        if (value == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow)
                        {
                            m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        }
                        else
                        {
                            m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        }
                    }

                    // Stored even without the switch, so the derived route and the gain map key
                    // follow the requested filter.
                    m_AntiAliasFilter = value;
                    SetAifSignalRouteState();
                    SetAifVarGainDac();
                }
            }
        }
        
        public AifSignalRouteEnums.AntiAliasFilterSelectEnum[] AntiAliasFilterOptions
        {
            get
            {
                return m_ArrAntiAliasFilter;
            }
        }


        /// <summary>
        /// Composite route. Setting it applies a fixed IF filter, prefilter and anti-alias triple
        /// through the three setters. Reading it returns the route last derived from the actual
        /// filter fields, which can be AifSignalRouteInvalid.
        /// </summary>
        public virtual AifSignalRouteEnums.AifSignalRouteSelectEnum AifSignalRoute
        {
            get
            {
                return m_AifSignalRoute;
            }
            set
            {
                // The value is not stored here. Each of the three nested setters calls
                // SetAifSignalRouteState, so m_AifSignalRoute passes through intermediate,
                // possibly invalid routes and ends at the one derived from the final triple. Each
                // nested setter skips parts already in place unless Sync is set, and the gain DAC
                // can be rewritten up to three times.
                if ((value != m_AifSignalRoute) || this.Sync)
                {
                    // The inverse of SetAifSignalRouteState. The narrow-band routes use the
                    // moderate-bandwidth IF filter and the ACPR routes use the SAW. Prefilters run
                    // narrow crystal, wide crystal, narrow LC, wide LC, bypass, all with the
                    // narrow anti-alias filter, so AcprFft gives SAW, narrow LC and narrow
                    // anti-alias.
                    switch (value)
                    {
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept1:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
                            break;
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept2:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
                            break;
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept3:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
                            break;
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept4:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
                            break;
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandDemod:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
                            break;
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprSweptNarrow:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
                            break;
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprSwept:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
                            break;
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprFft:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
                            break;
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprFftWide:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
                            break;
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprBypass:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
                            break;
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.WideBandDemod:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide;
                            break;
                        // WideBandDemod and unknown values, including AifSignalRouteInvalid,
                        // select the bypass IF filter, the bypass prefilter and the wide
                        // anti-alias filter, which derives back to WideBandDemod.
                        default:
                            IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass;
                            Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
                            AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide;
                            break;
                    }
                }
            }
        }
        
        public AifSignalRouteEnums.AifSignalRouteSelectEnum[] AifSignalRouteOptions
        {
            get
            {
                return m_ArrAifSignalRoute;
            }
        }


        /// <summary>
        /// Kept out of XML serialization because the value lives in the mux, not in a field. Get
        /// casts the mux value straight to the enum and reports CalPassthrough when the mux is
        /// missing; set writes the enum's integer value and does nothing without the mux.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public AifSignalRouteEnums.CalOutputEnum AifCalOutput
        {
            get
            {
                AifSignalRouteEnums.CalOutputEnum caloutput = AifSignalRouteEnums.CalOutputEnum.CalPassthrough;
                if (m_WBCalOutputMux != null)
                {
                    caloutput = (AifSignalRouteEnums.CalOutputEnum)m_WBCalOutputMux.CurrentMuxValue;
                }
                return caloutput;
            }
            set
            {
                if (m_WBCalOutputMux != null)
                {
                    m_WBCalOutputMux.CurrentMuxValue = ((int)value);
                }
            }
        }




        /// <summary>
        /// Step gain as a two-state switch over a ranged gain block. Get reports enabled only when
        /// the current gain equals the maximum exactly, so an intermediate value reads as disabled.
        /// Setting enabled drives it to the maximum, and any other value drives it to the minimum.
        /// </summary>
        public AifSignalRouteEnums.StepGainSelectEnum StepGain
        {
            get
            {
                AifSignalRouteEnums.StepGainSelectEnum stepgain = AifSignalRouteEnums.StepGainSelectEnum.StepGainDisabled;
                if (  m_AifStepGain != null && 
                    (m_AifStepGain.CurrentValueInDB == m_AifStepGain.MaxValueInDB) )
                    stepgain = AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled;
                return stepgain;
            }
            set
            {
                if (m_AifStepGain != null)
                {
                    if ( value == AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
                        m_AifStepGain.CurrentValueInDB = m_AifStepGain.MaxValueInDB;
                    else // (value == AifSignalRouteEnums.StepGainSelectEnum.StepGainDisabled)
                        m_AifStepGain.CurrentValueInDB = m_AifStepGain.MinValueInDB;
                }

            }

        }
        
        public AifSignalRouteEnums.StepGainSelectEnum[] StepGainOptions
        {
            get
            {
                return m_ArrStepGain;
            }
        }

        /// <summary>
        /// IF gain left after the step gain, computed in SetupIFSignalPath. For example, a
        /// requested 12 dB with the step gain at 10 dB leaves 2 dB.
        /// </summary>
        public override double IFGainAdjust
        {
            get
            {
                return m_IFGainAdjust;
            }
        }

        /// <summary>
        /// Offset copied unchanged from the last AIF configuration passed to SetupIFSignalPath.
        /// </summary>
        public override int IFGainOffset
        {
            get
            {
                return m_IFGainOffset;
            }
        }

        public override double AifVarAttenInDB
        {
            get
            {
                // if no attenuator present, AIF var atten is 15
                double avaInDB = 15.0;
                if (m_AifVarAtten != null)
                {
                    avaInDB = m_AifVarAtten.CurrentValueInDB;
                }
                return avaInDB;
            }
            set
            {
                if (m_AifVarAtten != null)
                {
                    m_AifVarAtten.CurrentValueInDB = value;
                }
            }
        }

        /// <summary>
        /// Var gain in dB. It reads 0 when the gain block is missing, and writes are dropped then.
        /// SetAifVarGainDac sets the same block through raw DAC values instead.
        /// </summary>
        public double AifVarGainInDB
        {
            get
            {
                double avgInDB = 0.0;
                if (m_AifVarGain != null)
                {
                    avgInDB = m_AifVarGain.CurrentValueInDB;
                }

                return avgInDB;
            }
            set
            {
                if (m_AifVarGain != null)
                {
                    m_AifVarGain.CurrentValueInDB = value;
                }

            }
        }


        /// <summary>
        /// ADC dither mode, reading DitherOff when there is no dither hardware. Setting it
        /// reapplies the gain DAC, because the DAC map is chosen by dither mode.
        /// </summary>
        public ADCDitherMode AifDitherMode
        {
            get
            {
                return (m_AdcDither != null) ? m_AdcDither.Dither : ADCDitherMode.DitherOff;
            }
            set
            {
                if ((value != m_AdcDither.Dither) ||
                    Sync)
                {
                    m_AdcDither.Dither = value;

                    // Must follow the store above, because SetAifVarGainDac reads AifDitherMode to
                    // pick the high, low or off map.
                    SetAifVarGainDac();
                }
            }
        }

        /// <summary>
        /// Settling time used by the IF filter setter. A new value takes effect on the next filter
        /// change and queues nothing by itself.
        /// </summary>
        public double AifRouteSettlingTimeInMilliSecs
        {
            get
            {
                return m_AifRouteSettlingTimeInMilliSecs;
            }

            set
            {
                if (m_AifRouteSettlingTimeInMilliSecs != value)
                {
                    m_AifRouteSettlingTimeInMilliSecs = value;
                }
            }
        }

        // registers
        public virtual int AifModerateBWFilterRegisterSetting
        {
            get
            {
                return m_AifModerateBWFilterRegisterSetting;
            }
            // Changing a register setting does not rewrite the latch. It affects the next IF
            // filter write and how the latch is decoded on read.
            set
            {
                m_AifModerateBWFilterRegisterSetting = value;
            }
        }

        // registers
        public virtual int AifSawFilterRegisterSetting
        {
            get
            {
                return m_AifSawFilterRegisterSetting;
            }
            set
            {
                m_AifSawFilterRegisterSetting = value;
            }
        }
       
        public virtual int AifBypassFilterRegisterSetting
        {
            get
            {
                return m_AifBypassFilterRegisterSetting;
            }
            set
            {
                m_AifBypassFilterRegisterSetting = value;
            }
        }

        /// <summary>
        /// Returns true if ADC Dither is high is avaiable.
        /// </summary>
        public virtual bool ADCDitherHighAvailable
        {
            // False when there is no dither hardware; otherwise the hardware's own report.
            get
            {
				bool ret = false;
				if (m_AdcDither != null)
				{
					ret = m_AdcDither.HighAvailable;
				}
				return ret;
            }
        }

        public double NarrowIFBWThresholdInHz
        {
            get
            {
                return sm_NarrowIFBWThresholdInHz;
            }
        }

        public double WideIFBWInHz
        {
            get
            {
                return sm_WideIFBWInHz;
            }
        }

        /// <summary>
        /// Forwards the digital IF's reference IF bandwidth rather than keeping a value in this
        /// class.
        /// </summary>
        public double ReferenceIFBWInHz
        {
            get
            {
                return SigAcq.ToronadoDigitalIf.ReferenceIFBWInHz;
            }
        }

        /// <summary>
        /// Path delay for the current IF filter, taken from rows 1–3 of the path delay table. It is
        /// 0 until the row arrives and for any unlisted filter. Reading IFFilter may query the
        /// latch and can throw on an unknown register value.
        /// </summary>
        public double SystemDelay
        {
            get
            {
                double systemDelayInSeconds = 0.0;
                switch (IFFilter)
                {
                    case AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW:
                        systemDelayInSeconds += m_narrowBandPathDelay;
                        break;
                    case AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass:
                        systemDelayInSeconds += m_wideBandPathDelay;
                        break;
                    case AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw:
                        systemDelayInSeconds += m_sawFilterPathDelay;
                        break;
                }
                return systemDelayInSeconds;
            }

        }

        /// <summary>
        /// Same selection as SystemDelay, drawing on the RF burst trigger delay table instead.
        /// </summary>
        public double RFBurstDelay
        {
            get
            {
                double rfBurstTriggerDelayInSeconds = 0.0;
                switch (IFFilter)
                {
                    case AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW:
                        rfBurstTriggerDelayInSeconds += m_narrowBandPathRfBurstDelay;
                        break;
                    case AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass:
                        rfBurstTriggerDelayInSeconds += m_wideBandPathRfBurstDelay;
                        break;
                    case AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw:
                        rfBurstTriggerDelayInSeconds += m_sawFilterPathRfBurstDelay;
                        break;
                }

                return rfBurstTriggerDelayInSeconds;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Wires this route to calibration data and hardware. Each cal file is looked up by name,
        /// and when a file is missing or of another type its handler is not attached. The fields
        /// that handler would fill then stay at their defaults, since values reach them only
        /// through these row-change handlers.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            BasicCalFile widCalFile = AlignDataFactory.Instance.GetCalFile("LCPrefilter") as BasicCalFile;
            if (widCalFile != null)
            {
                widCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(LCPrefilterRowChanged);
            }

            BasicCalFile xtalCalFile = AlignDataFactory.Instance.GetCalFile("XtalPrefilter") as BasicCalFile;
            if (xtalCalFile != null)
            {
                xtalCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(XtalPrefilterRowChanged);
            }

            BasicCalFile aifcalFile = AlignDataFactory.Instance.GetCalFile("AifMainGainAdjustDac") as BasicCalFile;
            if (aifcalFile != null)
            {
                aifcalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(AifMainGainAdjustDacRowChanged);
            }

            BasicCalFile aifprefiltercalFile = AlignDataFactory.Instance.GetCalFile("AifPrefilterThreeDBMinimumWidth") as BasicCalFile;
            if (aifprefiltercalFile != null)
            {
                aifprefiltercalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(AifPrefilterThreeDBMinimumWidthRowChanged);
            }

            BasicCalFile pathDelaysCalFile = AlignDataFactory.Instance.GetCalFile("AnalogIfPathDelays") as BasicCalFile;
            if ( pathDelaysCalFile != null)
            {
                pathDelaysCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(AnalogIfPathDelaysRowChanged);
            }

            BasicCalFile rfBurstPathDelaysCalFile = AlignDataFactory.Instance.GetCalFile("AnalogIfPathRFBurstTriggerDelays") as BasicCalFile;
            if (rfBurstPathDelaysCalFile != null)
            {
                rfBurstPathDelaysCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(AnalogIfPathRFBurstTriggerDelaysRowChanged);
            }

            // IFFilterLatch is used without a null check, so it must be assigned before Bind.
            IFFilterLatch.Bind(hwMgr);

            // Each lookup uses as, so a missing or wrongly typed device leaves the reference null.
            // Most users of these references check for null and then only record the selection.
            m_PrefilterSwitch = hwMgr.GetHardware("PrefilterSwitch") as BasicSwitch;
            m_LCXTSwitch = hwMgr.GetHardware("LCXTSwitch") as BasicSwitch;
            m_LCWideNarrowSwitch = hwMgr.GetHardware("LCWideNarrowSwitch") as BasicSwitch;
            m_XTWideNarrowSwitch = hwMgr.GetHardware("XTWideNarrowSwitch") as BasicSwitch;

            m_AntiAliasingFilterSwitch = hwMgr.GetHardware("AntiAliasingFilterSwitch") as BasicSwitch;

            m_IFCalSwitch = hwMgr.GetHardware("IFCalSwitch") as BasicSwitch;
            m_SignalClampSwitch = hwMgr.GetHardware("SignalClampSwitch") as BasicSwitch;
            m_CalSignalLevelSwitch = hwMgr.GetHardware("CalSignalLevelSwitch") as BasicSwitch;
            m_LCShiftSwitch = hwMgr.GetHardware("LCShiftSwitch") as BasicSwitch;

            m_LCTuneDac = hwMgr.GetHardware("LCTuneDac") as Dac8Bit;
            m_LCFineTuneDac = hwMgr.GetHardware("LCFineTuneDac") as Dac8Bit;
            m_CrystalCenterDac = hwMgr.GetHardware("CrystalCenterDac") as Dac8Bit;
            m_CrystalPullDac = hwMgr.GetHardware("CrystalPullDac") as Dac8Bit;
            m_CrystalSymmetryDac = hwMgr.GetHardware("CrystalSymmetryDac") as Dac8Bit;

            m_AifVarAtten = hwMgr.GetHardware("AifVarAttenuator") as Gain;
            m_AifVarGain = hwMgr.GetHardware("AifVarGain") as Gain;
            m_AifStepGain = hwMgr.GetHardware("AifStepGain") as Gain;

            // The sequence generator, frequency reference, dither hardware and cal output mux come
            // from the same manager, and Init requires the frequency reference.
            m_SequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
            m_FreqRef = hwMgr.GetHardware("FrequencyReference") as GenovaFrequencyReference;
            m_AdcDither = hwMgr.GetHardware("AdcDither") as SigAcq.AdcDither;
            m_WBCalOutputMux = hwMgr.GetHardware("Dif40WBCalOutputMux") as BasicMux;

            // Mux to determine whether we should use Analog or Digital IF
            m_Dif40IfPathMux = hwMgr.GetHardware("Dif40IfPathMux") as BasicMux;
        }

        // Set up the IF default state.
        public override void Init()
        {
            // Sync forces each setter called below to write hardware even when the requested value
            // equals the cached one, so the hardware matches the fields. It is cleared at the end.
            Sync = true;

            // Uses m_FreqRef without a null check, so Bind must have found FrequencyReference.
            m_FreqRef.Ref300MHZOutput = true;

            IFInputRoute = AifSignalRouteEnums.IFInputRouteSelectEnum.UserInput;
            IFCalSignalLevel = AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalLow;

            // Pushes the moderate-bandwidth IF filter, the narrow crystal prefilter and the narrow
            // anti-alias filter, together with the matching gain DAC setting.
            AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept1;

            // bound the IFWideMax capability to the largest
            // ifbw value the SA can achieve.
            HwCapabilitiesCalFile hwCapabilitiesCalFile =
                AlignDataFactory.Instance.GetCalFile("HWCapabilities") as HwCapabilitiesCalFile;

            if (hwCapabilitiesCalFile != null)
            {
                // Caps the stored IFWIDEMAX capability at the wide IF bandwidth, so 40 MHz becomes
                // 25 MHz. Lower values are kept, and nothing happens when the capabilities file is
                // missing.
                if (hwCapabilitiesCalFile[HwCapabilitiesCalFile.HwCapabilitiesColumn.IFWIDEMAX] > WideIFBWInHz)
                {
                    hwCapabilitiesCalFile[HwCapabilitiesCalFile.HwCapabilitiesColumn.IFWIDEMAX] = WideIFBWInHz;
                }
            }

            Sync = false;
        }

        /// <summary>
        /// Puts the step gain in its minimum state for a segment whose mix band route value exceeds
        /// 6 and whose step gain is positive. When the block's maximum is above 0 dB, the 0 dB
        /// request selects the minimum. Any other segment leaves the step gain alone.
        /// </summary>
        public void UpdateIFSignalPath(SweepSegmentInfo segment)
        {
            if ( (int)segment.MixFreqBandRoute > 6 // harmonic mixing
                && segment.VWBandStepGain > 0.0)
            {
                SetStepGain(0.0); //selectIFPath not called until t = 31usec so settling time 31usec is not added
            }
        }

        /// <summary>
        /// Applies one AIF configuration. The input mux, dither mode, step gain and gain
        /// bookkeeping are set first, then either the wide path or the filtered path. Every filter
        /// choice goes through the property setters, so the route state and gain DAC follow
        /// automatically.
        /// </summary>
        public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            // select the single/dual IF input to the ADC
            if (m_Dif40IfPathMux != null)
            {
                m_Dif40IfPathMux.CurrentMuxValue = 1;
            }

            if (m_AdcDither != null)
            {
                // The dither hardware may adjust the requested mode for the IFBW. Assigning it
                // through AifDitherMode reapplies the gain DAC when the mode changes.
                AifDitherMode = m_AdcDither.PreviewDitherMode(aifConfig.DitherMode, aifConfig.IFBW);
            }

            // Avoid a low variable gain situation

            SetStepGain(aifConfig.IFGain);
            // The step gain is chosen first so the remainder uses its actual state. With a 10 dB
            // maximum, a 12 dB request gives step gain 10 dB and adjust 2 dB; an 8 dB request puts
            // the step gain at its minimum, leaving 8 dB less that minimum. Without the block, the
            // whole request becomes the adjust.
            m_IFGainAdjust = aifConfig.IFGain - ((m_AifStepGain != null) ? m_AifStepGain.CurrentValueInDB : 0.0);
            m_IFGainOffset = aifConfig.IFGainOffset;

            // Determine which IF Filter to use.
            // determine what filter is needed for the settings, and set the switches accordingly.
            if ((GetIFWideMaxEnabled(
                    aifConfig.IFBW,
                    aifConfig.IFWide,
                    (aifConfig.EMCTimeDomainMode)) && aifConfig.IFType != IFTypes.DigitalIFPathIQAC) || aifConfig.IFType == IFTypes.DigitalIFPathIQEX)
            {
                // Reached when GetIFWideMaxEnabled says wide and the IF type is not
                // DigitalIFPathIQAC, or whenever the IF type is DigitalIFPathIQEX. The filters are
                // all bypassed or wide, and the configuration's prefilter and ACP settings are
                // ignored.
                IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass;
                Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
                AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide;
                return;
            }
            else
            {
                // On the filtered path, the ACP filter flag picks the SAW; otherwise the
                // moderate-bandwidth filter is used.
                if (aifConfig.IFACPFilter == true)
                {
                    IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
                }
                else
                {
                    IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
                }

                // Off bypasses the prefilter. On hands the explicit bandwidth to
                // PrefilterBandWidthInHz, which picks the narrowest filter whose threshold covers
                // it.
                if (aifConfig.PrefilterMode == Agilent.SAPhysics.IQPairs.PreFilterEnable.Off)
                {
                    Prefilter = AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
                }
                else if (aifConfig.PrefilterMode == Agilent.SAPhysics.IQPairs.PreFilterEnable.On)
                {
                    PrefilterBandWidthInHz = aifConfig.PrefilterBW;
                }
                else // prefilterAuto
                {
                    //if we get here the prefilter is set to AUTO
                    //the rbwshape will determine selection.

                    // Gauss(k) width can be calculated k*RBW .  or k*IFBW
                    // Flat(3dB) can be calculated 1.25* IFBW.
        
                    // determine the width of the IFBW filter our of the IFBW and rbw
                    switch (aifConfig.IFBWShape)
                    {
                        // In auto mode the three listed shapes all request 1.25 × IFBW, so a 100
                        // kHz IFBW asks for 125 kHz.
                        case Agilent.Physics.RBWType.FlatTop:
                                          PrefilterBandWidthInHz = 1.25 * aifConfig.IFBW;
                                          break;

                        case Agilent.Physics.RBWType.Gaussian10dB:
                                          PrefilterBandWidthInHz = 1.25 * aifConfig.IFBW;
                                          break;

                        case Agilent.Physics.RBWType.Gaussian60dB:
                                          PrefilterBandWidthInHz = 1.25 * aifConfig.IFBW;
                                          break;
                        // Any other shape requests 0 Hz, which selects the narrow crystal filter
                        // whenever its threshold is 0 or more.
                        default:          PrefilterBandWidthInHz = 0;
                                          break;
                    }
                }

                // Every filtered path uses the narrow anti-alias filter, set last, after the IF
                // filter and prefilter.
                AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;

                return;
            }
        }

        /// <summary>
        /// Predicts the bandwidth SetupIFSignalPath would produce, without touching hardware or
        /// state. It returns 25 MHz for the wide path or a bypassed prefilter; otherwise it returns
        /// the measured bandwidth of the filter the same threshold chain selects.
        /// </summary>
        public double PreviewAIFBW(AIFSignalRouteConfig aifConfig)
        {
            double newAifBW = 0;
            if ((GetIFWideMaxEnabled(
                    aifConfig.IFBW,
                    aifConfig.IFWide,
                    aifConfig.EMCTimeDomainMode) && aifConfig.IFType != IFTypes.DigitalIFPathIQAC) || aifConfig.IFType == IFTypes.DigitalIFPathIQEX)
            {
                newAifBW = WideIFBWInHz;
            }
            else
            {
                // Off starts from the bypass threshold bandwidth, which then goes through the
                // chain below like any request. On uses the explicit bandwidth, and auto uses 1.25
                // × IFBW for every filter shape.
                if (aifConfig.PrefilterMode == Agilent.SAPhysics.IQPairs.PreFilterEnable.Off)
                {
                    newAifBW = m_prefilterBypassThresholdBandWidth;
                }
                else if (aifConfig.PrefilterMode == Agilent.SAPhysics.IQPairs.PreFilterEnable.On)
                {
                    newAifBW = aifConfig.PrefilterBW;
                }
                else // prefilterAuto
                {
                    // Flat(3dB) width can be calculated 1.25* IFBW.
                    newAifBW = 1.25 * aifConfig.IFBW;
                }
                // Same threshold chain as the PrefilterBandWidthInHz setter, but returning the
                // chosen filter's measured bandwidth. With crystal thresholds of 50 kHz and 150
                // kHz, a 125 kHz request returns the measured wide crystal bandwidth.
                if (newAifBW <= m_narrowXtalThresholdBandWidth)
                {
                    newAifBW = m_narrowXtalMeasuredBandWidth;
                }
                else if (newAifBW <= m_wideXtalThresholdBandWidth)
                {
                    newAifBW = m_wideXtalMeasuredBandWidth;
                }
                else if (newAifBW <= m_narrowLCThresholdBandWidth)
                {
                    newAifBW = m_narrowLCMeasuredBandWidth;
                }
                else if (newAifBW <= m_wideLCThresholdBandWidth)
                {
                    newAifBW = m_wideLCMeasuredBandWidth;
                }
                else    // bypass prefilter
                {
                    newAifBW = WideIFBWInHz;
                }
            }
            
            return newAifBW;
        }

        /// <summary>
        /// Decides whether the wide IF path is wanted. The time-domain flag and ifWide take
        /// precedence over the bandwidth test.
        /// </summary>
        public Boolean GetIFWideMaxEnabled(double ifBw, Boolean ifWide, Boolean TDSMode)
        {
		    bool ifWideMaxFlag = false;

		    // When either flag is set, the result is simply ifWide. Time-domain mode with ifWide
		    // false therefore returns false even for a 12 MHz IFBW.
		    if (TDSMode || ifWide == true)
		    {
                ifWideMaxFlag = ifWide;
		    }
		    else
		    {
			    // Otherwise the path goes wide only when the IFBW exceeds 10 MHz; exactly 10 MHz
			    // stays narrow.
			    if (ifBw > NarrowIFBWThresholdInHz)
			        ifWideMaxFlag = true;
			    else
			        ifWideMaxFlag = false;
		    }

		    return ifWideMaxFlag;
	    }      
        // Set step gain to the given value or to the next state, if the
        // given value is inbetween.
        public void SetStepGain(
            double noRoundingIfGain)
        {
            // Maps the request onto the block's two states and does nothing without the block.
            // Anything below the maximum, including values between the minimum and maximum,
            // selects the minimum, and the maximum or more selects the maximum. With a 10 dB
            // maximum, 9.9 dB selects the minimum.
            if (m_AifStepGain != null)
            {
                if (noRoundingIfGain < m_AifStepGain.MaxValueInDB)
                {
                    m_AifStepGain.CurrentValueInDB = m_AifStepGain.MinValueInDB;
                }
                else
                {
                    m_AifStepGain.CurrentValueInDB = m_AifStepGain.MaxValueInDB;
                }
            }
        }
		
        // Returns the maximum filter width for the filter setting that can
        // accommodate the requested prefilter BW
        public virtual double GetPrefilterBWThreshold(double requestedPrefilterBW)
        {   
            // Returns the threshold of the filter the PrefilterBandWidthInHz setter would pick,
            // not its measured bandwidth. With crystal thresholds of 50 kHz and 150 kHz, a 60 kHz
            // request returns 150 kHz. Requests above the wide LC threshold return the bypass
            // threshold.
            double prefilterBWThreshold = 0;

            if (requestedPrefilterBW <= m_narrowXtalThresholdBandWidth)
            {
                prefilterBWThreshold = m_narrowXtalThresholdBandWidth;
            }
            else if (requestedPrefilterBW <= m_wideXtalThresholdBandWidth)
            {
                prefilterBWThreshold = m_wideXtalThresholdBandWidth;
            }
            else if (requestedPrefilterBW <= m_narrowLCThresholdBandWidth)
            {
                prefilterBWThreshold = m_narrowLCThresholdBandWidth;
            }
            else if (requestedPrefilterBW <= m_wideLCThresholdBandWidth)
            {
                prefilterBWThreshold = m_wideLCThresholdBandWidth;
            }
            else
            {
                prefilterBWThreshold = m_prefilterBypassThresholdBandWidth;
            }

            return prefilterBWThreshold;
        }

        // Returns the maximum filter width for the requested prefilter setting
        public double GetPrefilterBWThreshold(AifSignalRouteEnums.PrefilterSelectEnum prefilter)
        {   
            // Threshold for an explicit prefilter choice. A value not listed in the switch returns
            // 0.
            double prefilterBWThreshold = 0;

            switch (prefilter)
            {
                case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow:
                                     prefilterBWThreshold = m_narrowXtalThresholdBandWidth;
                                     break;

                case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide:
                                     prefilterBWThreshold = m_wideXtalThresholdBandWidth;
                                     break;

                case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow:
                                     prefilterBWThreshold = m_narrowLCThresholdBandWidth;
                                     break;

                case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide:
                                     prefilterBWThreshold = m_wideLCThresholdBandWidth;
                                     break;

                case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass:
                                     prefilterBWThreshold = m_prefilterBypassThresholdBandWidth;
                                     break;
            }

            return prefilterBWThreshold;
        }

        /// <summary>
        /// Loads the variable gain DAC for the current filter triple and dither mode. The map is
        /// chosen by dither mode, and DitherOff shares the off map with any other mode.
        /// </summary>
        public virtual void SetAifVarGainDac()
        {
            Boolean adjustVarGain = false;
            int newVarGain;
            // Built from the current getters, so this reading of IFFilter may query the latch.
            int keyForMap = AssembleVarGainMapKey(IFFilter, Prefilter, AntiAliasFilter);

            // Choose the maps based on the Dither Mode
            if (AifDitherMode == ADCDitherMode.DitherHigh)
            {
                if (m_DitherHighVariableGainDacMap.TryGetValue(keyForMap, out newVarGain))
                {
                    adjustVarGain = true;
                }
            }
            else if (AifDitherMode == ADCDitherMode.DitherLow)
            {
                if (m_DitherLowVariableGainDacMap.TryGetValue(keyForMap, out newVarGain))
                {
                    adjustVarGain = true;
                }
            }
            else // (AifDitherMode == ADCDitherMode.DitherOff) (or DitherOSUsed)
            {
                if (m_DitherOffVariableGainDacMap.TryGetValue(keyForMap, out newVarGain))
                {
                    adjustVarGain = true;
                }
            }

            // When the chosen map has no entry for the key, for example before its calibration row
            // arrives, or when the gain block is missing, the DAC is left as it was.
            if (adjustVarGain)
            {
                if (m_AifVarGain != null)
                {
                    m_AifVarGain.SetLatchValue(newVarGain);
                }
            }
        }

        /// <summary>
        /// Packs the three selections into one decimal-style key: hundreds for the IF filter, tens
        /// for the prefilter and units for the anti-alias filter. Underlying values 2, 1 and 0 give
        /// 210. Keys stay distinct only while the prefilter and anti-alias values lie between 0 and
        /// 9.
        /// </summary>
        public int AssembleVarGainMapKey(
            AifSignalRouteEnums.IFFilterSelectEnum ifFilterArg, 
            AifSignalRouteEnums.PrefilterSelectEnum prefilterArg, 
            AifSignalRouteEnums.AntiAliasFilterSelectEnum antiAliasFilterArg)
        {
            return ((100 * (int)ifFilterArg) + (10 * (int)prefilterArg) + (int)antiAliasFilterArg);
        }
        #endregion

        #region Local private members and methods
		#region Support dump information to a file
        /// <summary>
        /// Appends a readable snapshot of the route to a file. It records a timestamp, the derived
        /// route with its relevant DACs, the var atten and var gain in dB and raw, the cal level
        /// and the step gain. A null or empty file name writes nothing.
        /// </summary>
        public virtual void WriteCurrentSetupToFile(string filename)
        {
            System.IO.StreamWriter file = null;

            if ((filename != null) && (!filename.Equals("")))
            {   // open for append, creating if not exist (at end of change history section)
                file = System.IO.File.AppendText(filename);
            }
            if (file != null)
            {
                // The writer is closed in finally, so an exception while building the text still
                // releases the file, though nothing is written in that case.
                try
                {
                    System.Text.StringBuilder bldr = new System.Text.StringBuilder();

                    bldr.Append("Date:           ");
                    bldr.Append(System.DateTime.Now.ToString());
                    bldr.Append(System.Environment.NewLine);

                    // Uses the derived route. Crystal routes list the crystal DACs, and LC routes
                    // list the LC DACs, with fine tune only when present. Demod and bypass routes
                    // print only the route name, and an invalid route prints no route line at all.
                    switch (AifSignalRoute)
                    {
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept1:
                            bldr.Append(    "Signal Route:   NarrowBandSwept1");
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Ctr DAC:   ");
                            bldr.Append(m_CrystalCenterDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Pull DAC:  ");
                            bldr.Append(m_CrystalPullDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Sym DAC:   ");
                            bldr.Append(m_CrystalSymmetryDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            break;

                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept2:
                            bldr.Append(    "Signal Route:   NarrowBandSwept2");
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Ctr DAC:   ");
                            bldr.Append(m_CrystalCenterDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Pull DAC:  ");
                            bldr.Append(m_CrystalPullDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Sym DAC:   ");
                            bldr.Append(m_CrystalSymmetryDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            break;

                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept3:
                            bldr.Append(    "Signal Route:   NarrowBandSwept3");
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "LC Tune DAC:    ");
                            bldr.Append(m_LCTuneDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            if (m_LCFineTuneDac != null)
                            {
                                bldr.Append("LC Fine Tune DAC:");
                                bldr.Append(m_LCFineTuneDac.CurrentDacValue);
                                bldr.Append(System.Environment.NewLine);
                            }
                            break;

                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept4:
                            bldr.Append(    "Signal Route:   NarrowBandSwept4");
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "LC Tune DAC:    ");
                            bldr.Append(m_LCTuneDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            if (m_LCFineTuneDac != null)
                            {
                                bldr.Append("LC Fine Tune DAC:");
                                bldr.Append(m_LCFineTuneDac.CurrentDacValue);
                                bldr.Append(System.Environment.NewLine);
                            }
                            break;

                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandDemod:
                            bldr.Append(    "Signal Route:   NarrowBandDemod");
                            bldr.Append(System.Environment.NewLine);
                            break;

                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprSweptNarrow:
                            bldr.Append(    "Signal Route:   AcprSweptNarrow");
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Ctr DAC:   ");
                            bldr.Append(m_CrystalCenterDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Pull DAC:  ");
                            bldr.Append(m_CrystalPullDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Sym DAC:   ");
                            bldr.Append(m_CrystalSymmetryDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            break;

                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprSwept:
                            bldr.Append(    "Signal Route:   AcprSwept");
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Ctr DAC:   ");
                            bldr.Append(m_CrystalCenterDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Pull DAC:  ");
                            bldr.Append(m_CrystalPullDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "Xtal Sym DAC:   ");
                            bldr.Append(m_CrystalSymmetryDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            break;

                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprFft:
                            bldr.Append(    "Signal Route:   AcprFft");
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "LC Tune DAC:    ");
                            bldr.Append(m_LCTuneDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            if (m_LCFineTuneDac != null)
                            {
                                bldr.Append("LC Fine Tune DAC:");
                                bldr.Append(m_LCFineTuneDac.CurrentDacValue);
                                bldr.Append(System.Environment.NewLine);
                            }
                            break;
                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprFftWide:
                            bldr.Append(    "Signal Route:   AcprFftWide");
                            bldr.Append(System.Environment.NewLine);
                            bldr.Append(    "LC Tune DAC:    ");
                            bldr.Append(m_LCTuneDac.CurrentDacValue);
                            bldr.Append(System.Environment.NewLine);
                            if (m_LCFineTuneDac != null)
                            {
                                bldr.Append("LC Fine Tune DAC:");
                                bldr.Append(m_LCFineTuneDac.CurrentDacValue);
                                bldr.Append(System.Environment.NewLine);
                            }
                            break;
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprBypass:
                            bldr.Append(    "Signal Route:   AcprBypass");
                            bldr.Append(System.Environment.NewLine);
                            break;

                        case AifSignalRouteEnums.AifSignalRouteSelectEnum.WideBandDemod:
                            bldr.Append(    "Signal Route:   WideBandDemod");
                            bldr.Append(System.Environment.NewLine);
                            break;

                        default:
                            break;
                    }

                    bldr.Append("Var Atten(dB):  ");
                    bldr.Append(m_AifVarAtten.CurrentValueInDB);
                    bldr.Append(System.Environment.NewLine);


                    bldr.Append ("Var Gain (dB):  ");
                    bldr.Append (m_AifVarGain.CurrentValueInDB);
                    bldr.Append(System.Environment.NewLine);

                    bldr.Append ("Var Gain (DAC):  ");
                    bldr.Append (m_AifVarGain.GetLatchValue()); // note: no synchronized latch gets defined for this, so
                                                                // it dependes on the I/O order at the exact moment the latch address is switched
                    bldr.Append(System.Environment.NewLine);

                    // Only High prints High; every other level prints Low.
                    if (m_IFCalSignalLevel == AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalHigh)
                    {
                        bldr.Append("Cal Signal:     High");
                        bldr.Append(System.Environment.NewLine);
                    }
                    else
                    {
                        bldr.Append("Cal Signal:     Low");
                        bldr.Append(System.Environment.NewLine);
                    }

                    // Uses the StepGain getter, so a gain between the minimum and maximum prints
                    // Disabled.
                    if (StepGain == AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
                    {
                        bldr.Append("Step Gain:      Enabled");
                        bldr.Append(System.Environment.NewLine);
                    }
                    else
                    {
                        bldr.Append("Step Gain:      Disabled");
                        bldr.Append(System.Environment.NewLine);
                    }

                    file.Write(bldr.ToString());
                    file.Flush();
                }
                finally
                {
                    file.Close();
                }
            }
        }

        //
        // AIF Path Delays
        //

        protected void AnalogIfPathDelaysRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Handler for the path delay table. Rows 1 to 3 fill the narrow-band, wide-band and
            // SAW delays read by SystemDelay, and other rows are ignored. A new value takes effect
            // the next time SystemDelay is read.
            int rowIndex = e.Index;
            if ((rowIndex >= sm_startAIFPathDelayIndex) && (rowIndex <= sm_stopAIFPathDelayIndex))
            {
                double val = e.Value;

                if (rowIndex == 1)          m_narrowBandPathDelay = val;
                else if (rowIndex == 2)     m_wideBandPathDelay = val;
                else if (rowIndex == 3)     m_sawFilterPathDelay = val;
            }
        }

        //
        // AIF Path RF Burst Trigger Delays
        //

        protected void AnalogIfPathRFBurstTriggerDelaysRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Same row mapping and range check for the RF burst trigger delays read by
            // RFBurstDelay.
            int rowIndex = e.Index;
            if ((rowIndex >= sm_startAIFRFBurstPathDelayIndex) && (rowIndex <= sm_stopAIFRFBurstPathDelayIndex))
            {
                double val = e.Value;

                if (rowIndex == 1)          m_narrowBandPathRfBurstDelay = val;
                else if (rowIndex == 2)     m_wideBandPathRfBurstDelay = val;
                else if (rowIndex == 3)     m_sawFilterPathRfBurstDelay = val;
            }
        }
        #endregion
        /// <summary>
        /// Recomputes the reported route from the filter selections, starting from
        /// AifSignalRouteInvalid so that any combination not matched below reports invalid.
        /// </summary>
        protected virtual void SetAifSignalRouteState()
        {
            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.AifSignalRouteInvalid;

            // valid combs of filter selction are applied to the hardware
            // this adjusts the reporting state to reflect actual conditions
            if (m_AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide)
            {
                // The wide anti-alias filter is valid only with both the IF filter and the
                // prefilter bypassed, giving WideBandDemod. IFFilter is read through its getter
                // here and may be read back from the latch.
                if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass) &&
                    (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass))
                {
                    m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.WideBandDemod;
                }
            }
            else
            {
                // With the narrow anti-alias filter, the moderate-bandwidth IF filter gives the
                // five narrow-band routes and the SAW gives the five ACPR routes. A bypass IF
                // filter with the narrow anti-alias filter stays invalid.
                if (m_IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW)
                {
                    switch (m_Prefilter)
                    {
                        case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow:
                            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept1;
                            break;
                        case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide:
                            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept2;
                            break;
                        case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow:
                            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept3;
                            break;
                        case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide:
                            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept4;
                            break;
                        case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass:
                            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandDemod;
                            break;
                    }
                }
                else if (m_IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                {
                    switch (m_Prefilter)
                    {
                        case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow:
                            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprSweptNarrow;
                            break;
                        case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide:
                            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprSwept;
                            break;
                        case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow:
                            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprFft;
                            break;
                        case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide:
                            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprFftWide;
                            break;
                        case AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass:
                            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprBypass;
                            break;
                    }

                }
            }
        }

        /// <summary>
        /// Calibration handler for LC prefilter rows. Rows 1/2 are wide and narrow tune, 3/4 wide
        /// and narrow shift state, 5/6 wide and narrow measured bandwidth, and 7/8 wide and narrow
        /// fine tune. DAC values are truncated toward zero by the cast, so 127.9 becomes 127.
        /// </summary>
        private void LCPrefilterRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;
            if (rowIndex > 0)
            {
                double val = e.Value;

                switch (rowIndex)
                {
                    case 1: m_wideLCTune = (int)val;
                        break;
                    case 2: m_narrowLCTune = (int)val;
                        break;
                    // A shift value of exactly 0 opens the shift switch; any other value,
                    // including a negative one, closes it.
                    case 3: if (val == 0)
                            {
                                m_wideLCShiftedState = BasicSwitch.PositionEnum.Opened;
                            }
                            else
                            {
                                m_wideLCShiftedState = BasicSwitch.PositionEnum.Closed;
                            }
                            break;
                    case 4: if (val == 0)
                            {
                                m_narrowLCShiftedState = BasicSwitch.PositionEnum.Opened;
                            }
                            else
                            {
                                m_narrowLCShiftedState = BasicSwitch.PositionEnum.Closed;
                            }
                            break;
                    case 5: m_wideLCMeasuredBandWidth = val;
                        break;
                    case 6: m_narrowLCMeasuredBandWidth = val;
                        break;
                    case 7: m_wideLCFineTune = (int)val;
                        break;
                    case 8: m_narrowLCFineTune = (int)val;
                        break;
                    default:
                        break;
                }

                // The Dac and Switch objects can be null in Halval BON3.  Need to check before using.

                if (m_LCTuneDac != null && m_LCShiftSwitch != null)
                {
                    // When an LC prefilter is active, the new calibration goes to the hardware and
                    // the reported bandwidth at once. With a crystal or bypass selection, the LC
                    // DACs also sit on the wide values but are refreshed only the next time the
                    // Prefilter setter runs.
                    if (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide)
                    {
                        m_LCTuneDac.CurrentDacValue = m_wideLCTune;
                        if (m_LCFineTuneDac != null)
                        {
                            m_LCFineTuneDac.CurrentDacValue = m_wideLCFineTune;
                        }
                        m_LCShiftSwitch.SwitchPosition = m_wideLCShiftedState;

                        m_PrefilterBandWidthInHz = m_wideLCMeasuredBandWidth;
                    }
                    else if (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow)
                    {
                        m_LCTuneDac.CurrentDacValue = m_narrowLCTune;
                        if (m_LCFineTuneDac != null)
                        {
                            m_LCFineTuneDac.CurrentDacValue = m_narrowLCFineTune;
                        }
                        m_LCShiftSwitch.SwitchPosition = m_narrowLCShiftedState;

                        m_PrefilterBandWidthInHz = m_narrowLCMeasuredBandWidth;
                    }

                }
            }
        }

        /// <summary>
        /// Crystal prefilter rows. Rows 1/2 are wide and narrow center tune, 3/4 wide and narrow
        /// pull, 5/6 wide and narrow symmetry, and 7/8 wide and narrow measured bandwidth, with DAC
        /// values truncated to int. Rows of 0 or below are ignored, and rows above 8 store nothing.
        /// </summary>
        private void XtalPrefilterRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;
            if (rowIndex > 0)
            {
                double val = e.Value;

                switch (rowIndex)
                {
                    case 1: m_wideXtalTune = (int)val;
                        break;
                    case 2: m_narrowXtalTune = (int)val;
                        break;
                    case 3: m_wideXtalPull = (int)val;
                        break;
                    case 4: m_narrowXtalPull = (int)val;
                        break;
                    case 5: m_wideXtalSymmetry = (int)val;
                        break;
                    case 6: m_narrowXtalSymmetry = (int)val;
                        break;
                    case 7: m_wideXtalMeasuredBandWidth = val;
                        break;
                    case 8: m_narrowXtalMeasuredBandWidth = val;
                        break;
                    default:
                        break;
                }

                // The Dac objects can be null in Halval BON3.  Need to check before using.

                if ((m_CrystalCenterDac != null)
                    && (m_CrystalPullDac != null)
                    && (m_CrystalSymmetryDac != null))
                {
                    // Reapplies the crystal DACs only while a crystal prefilter is selected. LC
                    // and bypass selections pick up new wide crystal values at the next Prefilter
                    // change.
                    if (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide)
                    {
                        m_CrystalCenterDac.CurrentDacValue = m_wideXtalTune;
                        m_CrystalPullDac.CurrentDacValue = m_wideXtalPull;
                        m_CrystalSymmetryDac.CurrentDacValue = m_wideXtalSymmetry;
                        m_PrefilterBandWidthInHz = m_wideXtalMeasuredBandWidth;
                    }
                    else if (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow)
                    {
                        m_CrystalCenterDac.CurrentDacValue = m_narrowXtalTune;
                        m_CrystalPullDac.CurrentDacValue = m_narrowXtalPull;
                        m_CrystalSymmetryDac.CurrentDacValue = m_narrowXtalSymmetry;
                        m_PrefilterBandWidthInHz = m_narrowXtalMeasuredBandWidth;
                    }
                }
            }
        }


        /// <summary>
        /// Fills the three gain DAC maps from 33 rows in blocks of 11: rows 1–11 dither low, 12–22
        /// dither off and 23–33 dither high. Within a block, positions 1–5 pair the
        /// moderate-bandwidth filter with the narrow crystal, wide crystal, narrow LC, wide LC and
        /// bypass prefilters, 6–10 do the same with the SAW, and 11 is the all-bypass wide
        /// combination. For example, row 14 is dither off, moderate filter, narrow LC.
        /// </summary>
        private void AifMainGainAdjustDacRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Set when the row's filter combination is the one currently selected, so the live DAC
            // follows the new calibration.
            Boolean gainDacNeedsUpdate = false;
            int rowIndex = e.Index;

            if (rowIndex > 0)
            {
                double val = e.Value;

                int keyForMap = 0;

                switch (rowIndex)
                {
                    case 1:
                    case 12:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 2:
                    case 13:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 3:
                    case 14:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 4:
                    case 15:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 5:
                    case 16:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 6:
                    case 17:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 7:
                    case 18:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 8:
                    case 19:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 9:
                    case 20:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw, 
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 10:
                    case 21:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw, 
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 11:
                    case 22:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass, 
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide))
                            gainDacNeedsUpdate = true;

                        break;
                    case 23:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 24:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 25:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow,AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 26:
                        keyForMap = AssembleVarGainMapKey( AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 27:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 28:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw, 
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 29:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide,AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow );
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 30:
                        keyForMap = AssembleVarGainMapKey(
                            AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 31:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw, 
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 32:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
                            gainDacNeedsUpdate = true;

                        break;
                    case 33:
                        keyForMap = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass,
                            AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide);
                        if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass)
                            && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass)
                            && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide))
                            gainDacNeedsUpdate = true;

                        break;
                }

                // The row's block picks the map; rows above 33 fall outside every block and store
                // nothing. The value is cast to int, which truncates any fraction.
                if ((rowIndex >= 1) && (rowIndex <= 11))
                {
                    m_DitherLowVariableGainDacMap[keyForMap] = (int)val;
                }
                else if ((rowIndex >= 12) && (rowIndex <= 22))
                {
                    m_DitherOffVariableGainDacMap[keyForMap] = (int)val;
                }
                else if ((rowIndex >= 23) && (rowIndex <= 33))
                {
                    m_DitherHighVariableGainDacMap[keyForMap] = (int)val;
                }

                // SetAifVarGainDac reads the map for the current dither mode. A row for another
                // dither mode that matches the current filters therefore rewrites the DAC with the
                // unchanged current-mode value.
                if (gainDacNeedsUpdate)
                {
                    SetAifVarGainDac();
                }
            }
        }

        /// <summary>
        /// Threshold rows are 1 narrow crystal, 2 wide crystal, 3 narrow LC, 4 wide LC and 5
        /// bypass. New thresholds do not reselect the prefilter; they apply to the next
        /// bandwidth-based choice in PrefilterBandWidthInHz, PreviewAIFBW and
        /// GetPrefilterBWThreshold.
        /// </summary>
        private void AifPrefilterThreeDBMinimumWidthRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;
            if (rowIndex > 0)
            {
                double val = e.Value;

                // Rows outside 1 to 5 match no case and change nothing.
                switch (rowIndex)
                {
                    case 5:
                        m_prefilterBypassThresholdBandWidth = val;
                        break;
                    case 4:
                        m_wideLCThresholdBandWidth = val;
                        break;
                    case 3:
                        m_narrowLCThresholdBandWidth = val;
                        break;
                    case 2:
                        m_wideXtalThresholdBandWidth = val;
                        break;
                    case 1:
                        m_narrowXtalThresholdBandWidth = val;
                        break;
                }
            }
        }
        #endregion
    }
}
