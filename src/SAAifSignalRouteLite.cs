/*
 * Controls the analog IF signal path: it picks the IF filter, prefilter and anti-alias filter
 * settings from a measurement configuration or a named route, drives the wideband-out switch, and
 * writes a main gain adjust DAC value taken from calibration data. Bind must run first to look up
 * the hardware elements and subscribe to calibration file changes. Init then forces the default
 * routing with m_sync set, so every setter writes hardware even when its value is unchanged.
 * Calibration rows arriving through AifMainGainAdjustDacRowChanged fill two maps keyed by filter
 * combination, one for dithered and one for undithered operation. SetAifVarGainDac reads the map
 * that matches the current dither mode, and SetAifSignalRouteState derives the route name back
 * from the filters after the WB-out switch changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using Agilent.PhysicsServices;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.HardwareManagerHADS;

namespace HADS
{
	/// <summary>
	/// Overrides the base route so that every named route bypasses the prefilter, ADC dither high
	/// is reported unavailable, and the gain DAC value depends on dither mode as well as on the
	/// filter combination.
	/// </summary>
	public class SAAifSignalRouteLite : SAAifSignalRoute
	{
		/// <summary>
		/// Browsable(false) keeps these public latch fields out of property-grid views; each starts
		/// as null.
		/// </summary>
		[Browsable(false)]
		public Latch AIFControlAllLatch = null;
		[Browsable(false)]
		public Latch AIFATTControlLatch = null;
		[Browsable(false)]
		public Latch AIFImageFilterSwitchLatch = null;
		[Browsable(false)]
		public Latch AIFAliasFilterSwitchLatch = null;
		[Browsable(false)]
		public Latch AIFStepGainLatch = null;
		[Browsable(false)]
		public Latch AIFTestLEDLatch = null;
		[Browsable(false)]
		public Latch AIFAddLEDLatch = null;
		[Browsable(false)]
		public Latch AIFWBOutSwitchLatch = null;
		[Browsable(false)]
		public Latch RFSwitchAllLatch = null;

		private Gain m_AifVarGain = null;
		/// <summary>
		/// Starts at the enum's zero value, WBOutEnabled, until Init or a caller sets it.
		/// </summary>
		private AifWBOutSelectEnum m_AifWBOut;
		/// <summary>
		/// Main gain DAC settings for dithered operation, keyed by AssembleVarGainMapKey of IF
		/// filter, prefilter and anti-alias filter. Filled from calibration rows 1 to 11 and read
		/// by SetAifVarGainDac when dither is High or Medium.
		/// </summary>
		private Dictionary<int, int> m_DitherOnVariableGainDacMap = new Dictionary<int, int>();
		/// <summary>
		/// Same keys as the dithered map, filled from calibration rows 12 to 22 and read for every
		/// other dither mode.
		/// </summary>
		private Dictionary<int, int> m_DitherOffVariableGainDacMap = new Dictionary<int, int>();
		/// <summary>
		/// Written only by SetupIFSignalPath from aifConfig.IFBW, so it reads zero until the first
		/// path setup.
		/// </summary>
		protected double m_currentIFBWInHz;

		/// <summary>
		/// Fills cached enum arrays and clears gain state only; hardware stays unbound until Bind
		/// and unset until Init.
		/// </summary>
		public SAAifSignalRouteLite() : base()
		{
			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing SAAifSignalRouteLite object");
			// Each array holds every declared value of its enum type, in the ascending numeric
			// order that Enum.GetValues returns.
			m_ArrIFInputRouteSelect = (AifSignalRouteEnums.IFInputRouteSelectEnum[])Enum.GetValues(typeof(AifSignalRouteEnums.IFInputRouteSelectEnum));
			m_ArrIFCalSignalLevel = (AifSignalRouteEnums.IFCalSignalLevelSelectEnum[])Enum.GetValues(typeof(AifSignalRouteEnums.IFCalSignalLevelSelectEnum));
			m_ArrAntiAliasFilter = (AifSignalRouteEnums.AntiAliasFilterSelectEnum[])Enum.GetValues(typeof(AifSignalRouteEnums.AntiAliasFilterSelectEnum));
			m_ArrIFFilter = (AifSignalRouteEnums.IFFilterSelectEnum[])Enum.GetValues(typeof(AifSignalRouteEnums.IFFilterSelectEnum));
			m_ArrPrefilter = (AifSignalRouteEnums.PrefilterSelectEnum[])Enum.GetValues(typeof(AifSignalRouteEnums.PrefilterSelectEnum));
			m_ArrAifSignalRoute = (AifSignalRouteEnums.AifSignalRouteSelectEnum[])Enum.GetValues(typeof(AifSignalRouteEnums.AifSignalRouteSelectEnum));
			m_ArrStepGain = (AifSignalRouteEnums.StepGainSelectEnum[])Enum.GetValues(typeof(AifSignalRouteEnums.StepGainSelectEnum));
			m_DitherOnVariableGainDacMap    = new Dictionary<int, int>();
			m_DitherOffVariableGainDacMap   = new Dictionary<int, int>();
			// The leftover IF gain stays zero until SetupIFSignalPath computes it from the step
			// gain actually set.
			m_IFGainAdjust = 0.0;
		}

		public enum AifWBOutSelectEnum
		{
			WBOutEnabled,
			WBOutDisabled
		}

		/// <summary>
		/// Row indices of the AifMainGainAdjustDac calibration file (row 0 holds the column
		/// headers). Rows 1-11 are the dithered settings and rows 12-22 the same eleven filter
		/// combinations without dither, in the same order as the rows SAAifSignalRoute reads from
		/// that file.
		/// </summary>
		public enum MainGainAdjustDacTable
		{
			IFBypassAaNarrowDefaultWbOut = 1,
			IFBypassAaNarrowWidePrefilter = 2,
			IFBypassAaNarrowLcNarrowPrefilter = 3,
			IFBypassAaNarrowLcWidePrefilter = 4,
			IFBypassAaNarrowBypassPrefilter = 5,
			IFSawAaNarrowDefaultWbOut = 6,
			IFSawAaNarrowWidePrefilter = 7,
			IFSawAaNarrowLcNarrowPrefilter = 8,
			IFSawAaNarrowLcWidePrefilter = 9,
			IFSawAaNarrowBypassPrefilter = 10,
			IFBypassAaWideBypassPrefilter = 11,
			/// <summary>
			/// Each no-dither row is its dithered counterpart plus 11, and the row-changed handler
			/// maps both to the same filter-combination key.
			/// </summary>
			IFBypassAaNarrowDefaultWbOutNoDither = 12,
			IFBypassAaNarrowWidePrefilterNoDither = 13,
			IFBypassAaNarrowLcNarrowPrefilterNoDither = 14,
			IFBypassAaNarrowLcWidePrefilterNoDither = 15,
			IFBypassAaNarrowBypassPrefilterNoDither = 16,
			IFSawAaNarrowDefaultWbOutNoDither = 17,
			IFSawAaNarrowWidePrefilterNoDither = 18,
			IFSawAaNarrowLcNarrowPrefilterNoDither = 19,
			IFSawAaNarrowLcWidePrefilterNoDither = 20,
			IFSawAaNarrowBypassPrefilterNoDither = 21,
			IFBypassAaWideBypassPrefilterNoDither = 22
		}

		[Category("Router Parameters"),
		 Description("Current IF BW in Hz.  Set by IFBW parameters"),
		 ReadOnly(true)]
		public virtual double CurrentIFBWInHz
		{
			get
			{
				return m_currentIFBWInHz;
			}
		}

		#region Virtual Property The Physics SA AIF Signal Route Settings.

		/// <summary>
		/// Gets or sets an enumerated state for the IF Input Route (using the IF input connector or internal calibration signal).
		/// </summary>
		[Category("Aif Signal Route Settings"), Description("Gets or sets an enumerated state for the Aif Input Route."), DisplayName("IFInputRoute")]
		public override AifSignalRouteEnums.IFInputRouteSelectEnum IFInputRoute 
		{
			get { return this.m_IFInputRoute; }
			set 
			{
				// Acting when m_sync is set lets Init push the route to the sequencer even if the
				// stored value already matches.
				if ((value != this.m_IFInputRoute) || m_sync)
				{
					//There is a limitation in SA, where IFInputRoute and IFCalSignalLevel cannot be switched within the same sequence.
					//If we are enabling the AIF cal signal path, we must enable the sequence that switches would take place in this method rather
					//than SetupIFSignalPath(). Similarly, if we are switching off the AIF cal signal path, we must disable that sequence in this method rather
					//than SetupIFSignalPath(). This works because there is only one sequence type, so it can either be enabled or disabled.
					if(m_SequenceGenerator != null)
					{
						// Each calibration route sets its own alignment sequence type before
						// enabling the sequence, so the type is in place when it starts. UserInput
						// and any other value only disable it.
						switch(value)
						{
							case AifSignalRouteEnums.IFInputRouteSelectEnum.IF22pt5MHzCWCal:
								//enable the alignment sequencer
								m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.CW22pt5MHzSignal;
								m_SequenceGenerator.EnableAlignmentSequence = true;
								break;
							case AifSignalRouteEnums.IFInputRouteSelectEnum.IFLCWideCombCal:
								//enable the alignment sequencer
								m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifLCWideCombAlignmentSeq;
								m_SequenceGenerator.EnableAlignmentSequence = true;
								break;
							case AifSignalRouteEnums.IFInputRouteSelectEnum.IFLCNarrowCombCal:
								//enable the alignment sequencer
								m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifLCNarrowCombAlignmentSeq;
								m_SequenceGenerator.EnableAlignmentSequence = true;
								break;
							case AifSignalRouteEnums.IFInputRouteSelectEnum.IFXtalWideCombCal:
								//enable the alignment sequencer
								m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifXtalWideCombAlignmentSeq;
								m_SequenceGenerator.EnableAlignmentSequence = true;
								break;
							case AifSignalRouteEnums.IFInputRouteSelectEnum.IFXtalNarrowCombCal:
								//enable the alignment sequencer
								m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifXtalNarrowCombAlignmentSeq;
								m_SequenceGenerator.EnableAlignmentSequence = true;
								break;
							case AifSignalRouteEnums.IFInputRouteSelectEnum.IFXtalWideSymmetryCombCal:
								//enable the alignment sequencer
								m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifXtalWideSymmetryCombAlignmentSeq;
								m_SequenceGenerator.EnableAlignmentSequence = true;
								break;
							case AifSignalRouteEnums.IFInputRouteSelectEnum.IFXtalNarrowSymmetryCombCal:
								//enable the alignment sequencer
								m_SequenceGenerator.AlignmentSequence = AlignmentSequenceGenerator.AlignmentSequenceTypes.AifXtalNarrowSymmetryCombAlignmentSeq;
								m_SequenceGenerator.EnableAlignmentSequence = true;
								break;
							case AifSignalRouteEnums.IFInputRouteSelectEnum.UserInput:
								//disable the alignment sequencer
								m_SequenceGenerator.EnableAlignmentSequence = false;
								break;
							default:
								//disable the alignment sequencer
								m_SequenceGenerator.EnableAlignmentSequence = false;
								break;
						}
					}
					// Stored even when m_SequenceGenerator is null, for example before Bind, in
					// which case the sequencer is left alone.
					this.m_IFInputRoute = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets an enumerated state for the IF Signal Route (using primarily for setting the IF Filters).
		/// </summary>
		[Category("Aif Signal Route Settings"), Description("Gets or sets an enumerated state for the Aif Signal Route."), DisplayName("AifSignalRoute")]
		public override AifSignalRouteEnums.AifSignalRouteSelectEnum AifSignalRoute 
		{ 
			get 
			{ 
				return this.m_AifSignalRoute; 
			}
			set 
			{
				if (value != this.m_AifSignalRoute || m_sync)
				{
					// NarrowBandSwept4 and NarrowBandDemod pick the moderate-bandwidth IF filter.
					// WideBandDemod bypasses the IF filter and uses the wide anti-alias filter.
					// All other listed routes use the SAW filter with the narrow anti-alias
					// filter, and every case bypasses the prefilter.
					switch (value)
					{
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept1:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
							// The route is stored after the three filter assignments, so the field
							// holds the requested value when the setter returns.
							this.m_AifSignalRoute = value;
							break;
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept2:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
							this.m_AifSignalRoute = value;
							break;
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept3:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
							this.m_AifSignalRoute = value;
							break;
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept4:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
							this.m_AifSignalRoute = value;
							break;
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandDemod:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
							this.m_AifSignalRoute = value;
							break;
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprSweptNarrow:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
							this.m_AifSignalRoute = value;
							break;
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprSwept:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
							this.m_AifSignalRoute = value;
							break;
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprFft:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
							this.m_AifSignalRoute = value;
							break;
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprFftWide:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
							this.m_AifSignalRoute = value;
							break;
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprBypass:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
							this.m_AifSignalRoute = value;
							break;
						case AifSignalRouteEnums.AifSignalRouteSelectEnum.WideBandDemod:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide;
							this.m_AifSignalRoute = value;
							break;
						// Unknown routes get the wideband filter set but are recorded as
						// AifSignalRouteInvalid instead of the requested value.
						default:
							IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass;
							Prefilter = HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass;
							AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide;
							this.m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.AifSignalRouteInvalid;
							break;
					}
				}
			}
		}

		[Category("Aif Signal Route Settings"), Description("Gets or sets an enumerated state for the Aif WB Out Switch."), DisplayName("AifWBOut")]
		public AifWBOutSelectEnum AifWBOut 
		{ 
			get 
			{ 
				return this.m_AifWBOut; 
			} 
			set 
			{
				// With m_sync clear, setting WBOutEnabled on a fresh object writes nothing to the
				// switch, because that is already the stored default.
				if (value != this.m_AifWBOut || m_sync)
				{
					switch (value)
					{
						case AifWBOutSelectEnum.WBOutEnabled:
							// Enabled closes the anti-aliasing filter switch; disabled and any
							// out-of-range value open it.
							m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
							break;
						case AifWBOutSelectEnum.WBOutDisabled:
							m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							break;
						default:
							m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							break;
					}
					// Stored before the follow-up calls. SetAifSignalRouteState then renames the
					// route from the current filters, and SetAifVarGainDac rewrites the gain DAC
					// for that filter combination.
					this.m_AifWBOut = value;
					SetAifSignalRouteState();
					SetAifVarGainDac();
				}
			}
		}

		#endregion

		#region Virtual Property AIF SIGNAL ROUTE parameter functions (require FPGA/HWM)

		/// <summary>
		/// Gets is the ADC Dither High is available (based on model option).
		/// </summary>
		[Category("AIF SIGNAL ROUTE Parameters (require FPGA/HWM)"), Description("Gets is the ADC Dither High is available (based on model option)."), ReadOnly(true)]
		public override bool ADCDitherHighAvailable 
		{
			get 
			{ 
				// Always false for this route, so callers never get the high dither option here.
				return false; 
			}
		}
		#endregion
		#region Virtual Methods
		/// <summary>
		/// Bind the AifSignalRoute components to the physical Physics.XML elements. 
		/// Supported Functions and FunctionParameters are defined in the HardwareManager and are returned via  
		/// IHardware.GetHardware() relative to a Function name given as an argument in the implementation.
		/// </summary>
		/// <param name="hwMgr">SA Hardware Manager</param>
		/// <returns>void</returns>
		public override void Bind(HardwareManager hwMgr)
		{
			BasicCalFile calFile;

			//Setup up the ItemChanged event handler for the AIFMainGainAdjustDac cal file.
			calFile = AlignDataFactory.Instance.GetCalFile("AifMainGainAdjustDac") as BasicCalFile;
			if (null != calFile) { calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(AifMainGainAdjustDacRowChanged); }

			//Setup up the ItemChanged event handler for the AnalogIfPathDelays cal file.
			calFile = AlignDataFactory.Instance.GetCalFile("AnalogIfPathDelays") as BasicCalFile;
			if (null != calFile) { calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(AnalogIfPathDelaysRowChanged); }

			//Setup up the ItemChanged event handler for the AnalogIfPathRfBurstTriggerDelays cal file.
			calFile = AlignDataFactory.Instance.GetCalFile("AnalogIfPathRFBurstTriggerDelays") as BasicCalFile;
			if (null != calFile) { calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(AnalogIfPathRFBurstTriggerDelaysRowChanged); }

			// The hardware lookups use "as", so a missing or mistyped element leaves the field
			// null rather than throwing. SetAifVarGainDac checks m_AifVarGain for null and
			// SetupIFSignalPath m_AdcDither; other members such as m_AntiAliasingFilterSwitch are
			// used without a null check.
			IFFilterLatch.Bind(hwMgr);
			m_AntiAliasingFilterSwitch = hwMgr.GetHardware("AntiAliasingFilterSwitch") as BasicSwitch;
			m_AifVarAtten = hwMgr.GetHardware("AifVarAttenuator") as Gain;
			m_AifVarGain = hwMgr.GetHardware("AifVarGain") as Gain;
			m_AifStepGain = hwMgr.GetHardware("AifStepGain") as Gain;
			// The IFInputRoute setter drives this element; until the lookup succeeds, that setter
			// only stores the route.
			m_SequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
			m_AdcDither = hwMgr.GetHardware("AdcDither") as HADS.SigAcq.AdcDither;
		}

		/// <summary>
		/// Initialize the AifSignalRoute structure.
		/// </summary>
		/// <param>void</param>
		/// <returns>void</returns>
		public override void Init()
		{
			// we need reload alignment routing.
			this.m_sync = true;

			// AifWBOut runs last, so its SetAifVarGainDac call sees the WideBandDemod filters set
			// just before: IF bypass, prefilter bypass and wide anti-alias.
			this.IFInputRoute = AifSignalRouteEnums.IFInputRouteSelectEnum.UserInput;
			this.IFCalSignalLevel = AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalLow;
			this.AifSignalRoute = HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.WideBandDemod;
			// Opens the anti-aliasing filter switch and, through SetAifSignalRouteState,
			// re-derives the route name from the filters just chosen.
			this.AifWBOut = AifWBOutSelectEnum.WBOutDisabled;

			// done setup all alignment routing.
			this.m_sync = false;
		}

		/// <summary>
		/// Setup the Analog IF Path based on the measurement configuration.
		/// </summary>
		/// <param name="ifPath"/>
		/// <param name="aifConfig"/>
		/// <returns>void</returns>
		public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig) 
		{
			// Without a bound AdcDither element, AifDitherMode keeps its previous value, and that
			// value still decides which DAC map SetAifVarGainDac uses.
			if (m_AdcDither != null)
			{
				AifDitherMode = m_AdcDither.PreviewDitherMode(aifConfig.DitherMode, aifConfig.IFBW);
			}

			//Set the current IFBW.
			this.m_currentIFBWInHz = aifConfig.IFBW;

			//Set the Step Gain.
			SetStepGain(aifConfig.IFGain);
			// Keeps the part of the requested IF gain that the step gain did not supply, read back
			// from the hardware element. For example, a requested 20 dB with 18 dB of step gain
			// set leaves 2 dB.
			this.m_IFGainAdjust = (aifConfig.IFGain - this.m_AifStepGain.CurrentValueInDB);

			//Set the IF Filters.
			if (GetIFWideMaxEnabled(aifConfig.IFBW, aifConfig.IFWide, aifConfig.EMCTimeDomainMode))
			{
				// Taken when GetIFWideMaxEnabled accepts the IFBW, IFWide and EMC time-domain
				// settings; Prefilter is not touched on this branch.
				IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass;
				AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide;
			}
			else //Normal Mode.
			{
				// An ACP filter request, or an IFBW at or below 30 kHz, picks the SAW filter;
				// anything wider picks the moderate-bandwidth filter. For example, 10 kHz gives
				// SAW and 100 kHz gives moderate BW.
				if (aifConfig.IFACPFilter) { IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw; }
				else if (aifConfig.IFBW <= 30.0e3) { IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw; }
				else { IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW; }

				// Any RF burst trigger, gate or period sync source swaps a bandwidth-chosen SAW
				// filter for the moderate-bandwidth one, while an explicit ACP filter request
				// keeps SAW. For example, 10 kHz with an RF burst trigger ends on moderate BW.
				if ((aifConfig.TriggerSourceSetting == TriggerSource.RFBurstTrigger) ||
					(aifConfig.GateTrigSource == GateSource.RFBurstGateTrigger) ||
					(aifConfig.PeriodTrigSyncSource == PeriodTrigSyncSource.RFBurstPeriodSync)) 
				{
					if ((IFFilter == HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw) && (!aifConfig.IFACPFilter)) 
					{
						IFFilter = HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
					}
				}

				// Every normal-mode setup ends with the narrow anti-alias filter; Prefilter is not
				// changed here.
				this.AntiAliasFilter = HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
			}
		}

		///<summary>
		///Prefilters are not used on this path; the threshold is always 0.
		///</summary>
		public override double GetPrefilterBWThreshold(double requestedPrefilterBW)
		{
			return 0.0;
		}

		#endregion

		#region Other Virtual Methods

        public override void WriteCurrentSetupToFile(string filename)
        {
        }
        #endregion

		#region AIF Main Gain Adjust DAC Calibration File Events.

		/// <summary>
		/// Event handler for item added event of the AIFMainGainAdjustDac calibration file. 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void AifMainGainAdjustDacRowChanged(System.Object sender, CalFileChangedEventArgs e)
		{
			// Set only when the changed row's filter combination is the one currently selected, so
			// a live calibration edit rewrites the DAC only for the active path.
			bool executeSetAifVarGainDac = false;
			int index = e.Index; 

			//Key = 0 is column headers check for Index to be valid.
			if (index <= 0) { return; }

			double value = e.Value;
			int mapKey = 0;

			// Rows 1 to 5 map to the moderate-BW IF filter and rows 6 to 10 to the SAW filter,
			// both with the narrow anti-alias filter; row 11 maps to IF bypass with the wide
			// anti-alias filter. For example, rows 3 and 14 both give moderate-BW IF, LC narrow
			// prefilter and narrow anti-alias.
			switch(index)
			{
				case (int)MainGainAdjustDacTable.IFBypassAaNarrowDefaultWbOut:      
				case (int)MainGainAdjustDacTable.IFBypassAaNarrowDefaultWbOutNoDither:
					mapKey = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
					if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW) && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow) && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))
					{ executeSetAifVarGainDac = true; }
					break;
				case (int)MainGainAdjustDacTable.IFBypassAaNarrowWidePrefilter:     
				case (int)MainGainAdjustDacTable.IFBypassAaNarrowWidePrefilterNoDither:
					mapKey = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
					if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW) && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide) && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow)) 
					{ executeSetAifVarGainDac = true; }
					break;
				case (int)MainGainAdjustDacTable.IFBypassAaNarrowLcNarrowPrefilter: 
				case (int)MainGainAdjustDacTable.IFBypassAaNarrowLcNarrowPrefilterNoDither:
					mapKey = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
					if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW) && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow) && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow)) 
					{ executeSetAifVarGainDac = true; }
					break;
				case (int)MainGainAdjustDacTable.IFBypassAaNarrowLcWidePrefilter:  
				case (int)MainGainAdjustDacTable.IFBypassAaNarrowLcWidePrefilterNoDither:
					mapKey = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
					if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW) && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide) && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))  
					{ executeSetAifVarGainDac = true; }
					break;
				case (int)MainGainAdjustDacTable.IFBypassAaNarrowBypassPrefilter:  
				case (int)MainGainAdjustDacTable.IFBypassAaNarrowBypassPrefilterNoDither:
					mapKey = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
					if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW) && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass) && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))  
					{ executeSetAifVarGainDac = true; }
					break;
				case (int)MainGainAdjustDacTable.IFSawAaNarrowDefaultWbOut:         
				case (int)MainGainAdjustDacTable.IFSawAaNarrowDefaultWbOutNoDither:
					mapKey = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
					if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw) && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow) && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow)) 
					{ executeSetAifVarGainDac = true; }
					break;
				case (int)MainGainAdjustDacTable.IFSawAaNarrowWidePrefilter:        
				case (int)MainGainAdjustDacTable.IFSawAaNarrowWidePrefilterNoDither:
					mapKey = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
					if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw) && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide) && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow)) 
					{ executeSetAifVarGainDac = true; }
					break;
				case (int)MainGainAdjustDacTable.IFSawAaNarrowLcNarrowPrefilter:
				case (int)MainGainAdjustDacTable.IFSawAaNarrowLcNarrowPrefilterNoDither:
					mapKey = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
					if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw) && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow) && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow)) 
					{ executeSetAifVarGainDac = true; }
					break;
				case (int)MainGainAdjustDacTable.IFSawAaNarrowLcWidePrefilter: 
				case (int)MainGainAdjustDacTable.IFSawAaNarrowLcWidePrefilterNoDither:
					mapKey = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
					if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw) && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide) && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))  
					{ executeSetAifVarGainDac = true; }
					break;
				case (int)MainGainAdjustDacTable.IFSawAaNarrowBypassPrefilter: 
				case (int)MainGainAdjustDacTable.IFSawAaNarrowBypassPrefilterNoDither:
					mapKey = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow);
					if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw) && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass) && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow))  
					{ executeSetAifVarGainDac = true; }
					break;
				case (int)MainGainAdjustDacTable.IFBypassAaWideBypassPrefilter:          
				case (int)MainGainAdjustDacTable.IFBypassAaWideBypassPrefilterNoDither:
					mapKey = AssembleVarGainMapKey(AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass, AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass, AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide);
					if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass) && (Prefilter == AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass) && (AntiAliasFilter == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide))  
					{ executeSetAifVarGainDac = true; }
					break;
				// Rows above 22 fall through with mapKey 0; the range checks below then store
				// nothing and no DAC write follows.
				default:
					break;
			}

			// The row number, not the case, picks the target map: rows 1 to 11 go to the dithered
			// map and rows 12 to 22 to the undithered one. Row 14 therefore lands in
			// m_DitherOffVariableGainDacMap.
			if ((index >= (int)MainGainAdjustDacTable.IFBypassAaNarrowDefaultWbOut) && (index <= (int)MainGainAdjustDacTable.IFBypassAaWideBypassPrefilter))
			{
				// The calibration value is truncated toward zero when stored, for example 123.9
				// becomes 123.
				m_DitherOnVariableGainDacMap[mapKey] = (int)value;
			}
			else if ((index > (int)MainGainAdjustDacTable.IFBypassAaWideBypassPrefilter) && (index <= (int)MainGainAdjustDacTable.IFBypassAaWideBypassPrefilterNoDither))
			{
				m_DitherOffVariableGainDacMap[mapKey] = (int)value;
			}
			// SetAifVarGainDac reads the map for the current dither mode. A matching row edited in
			// the other map therefore only rewrites the DAC with its unchanged current value.
			if (executeSetAifVarGainDac)
			{
				SetAifVarGainDac();
			}
		}

		/// <summary>
		/// Set the Main Gain Adjust DAC setting based on IF path and Prefilter.
		/// </summary>
		public override void SetAifVarGainDac()
		{
			bool executeSetAifVarGainDac = false;
			int varGainSetting = 0;

			// The key is built from the three current filter selections the same way the
			// calibration handler builds it, so a lookup succeeds only once that combination's row
			// has been loaded.
			int mapKey = AssembleVarGainMapKey(IFFilter, Prefilter, AntiAliasFilter);

			// High and Medium dither use the dithered table; every other mode, including off, uses
			// the undithered table.
			if ((this.AifDitherMode == ADCDitherMode.DitherHigh) ||
				(this.AifDitherMode == ADCDitherMode.DitherMedium))
			{
				if (m_DitherOnVariableGainDacMap.ContainsKey(mapKey))
				{
					varGainSetting = m_DitherOnVariableGainDacMap[mapKey];
					executeSetAifVarGainDac = true;
				}
			}
			else
			{
				if (m_DitherOffVariableGainDacMap.ContainsKey(mapKey))
				{
					varGainSetting = m_DitherOffVariableGainDacMap[mapKey];
					executeSetAifVarGainDac = true;
				}
			}
			// No map entry or no bound element means no write, and the DAC keeps whatever value it
			// last held.
			if (executeSetAifVarGainDac && null != m_AifVarGain) { m_AifVarGain.SetLatchValue(varGainSetting); }
		}

		#endregion

		#region Private/Protected methods
		/// <summary>
		/// Power-On/Preset/Recall Mode.
		/// </summary>
		protected override void SetAifSignalRouteState()
		{
			// Starts as invalid, so any filter combination without a named route ends there.
			this.m_AifSignalRoute = HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.AifSignalRouteInvalid;

			//Demodulation Modes.
			if (m_AntiAliasFilter == HADS.AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide)
			{
				if ((this.IFFilter == HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass) && (this.Prefilter == HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass))
				{ this.m_AifSignalRoute = HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.WideBandDemod; }
			}
			else //Default and Narrow Modes
			{
				// With the narrow anti-alias filter the prefilter is ignored: moderate BW names
				// NarrowBandDemod and SAW names AcprBypass, so the SAW and narrow filters of
				// NarrowBandSwept1 read as AcprBypass here. An IF bypass in this branch stays
				// invalid.
				if (this.m_IFFilter == HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW) { this.m_AifSignalRoute = HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandDemod; }
				else if (m_IFFilter == HADS.AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw) { this.m_AifSignalRoute = HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.AcprBypass; }
			}
		}

		#endregion
	}
}
