/*
 * Drives an analyzer's front-end signal path by setting switches, attenuators, preamp and band
 * routes, LOs and IF filters on hardware objects that Bind looks up by name from a
 * HardwareManager. Any of these objects may be absent, so most members null-check them and then
 * either do nothing or return a fixed default. Init sets m_sync so the InputRoute and
 * CouplingRoute setters write the hardware even when the stored value already matches.
 * SetupFESignalRoute applies one measurement configuration, and SetupSweep applies each sweep
 * segment: first the band, LO and preamp route through SetupSignalRoute, then hop RAM, switched IF
 * filter and external mixer LO. Launch then rewinds the hop RAMs, and the Economy subclass
 * replaces SetupFESignalRoute with a reduced sequence.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.SpecAlign;
using Keysight.Physics;

namespace HADS
{
	/// <summary>
	/// Spectrum Analyzer specific FESignalRoute class
	/// </summary>
	public class SAFecSignalRoute : FESignalRoute
	{
		protected FrontEnd				 m_FrontEnd;
		protected SAFecHopRam			 m_FecHopRam;
		protected SecondLO				 m_SecondLO;
		protected IFMuxSignalRoute       m_IFMuxSignalRoute;
		protected SwitchedIFFilter       m_SwitchedIFFilter;
		/// <summary>
		/// RF preselector state stored by the SetRFPresel* methods and read only by SetupSweep for
		/// RFBand0 segments; a nulling index of -1 means the preselector variant of the filter
		/// setup is not used.
		/// </summary>
		private   bool                   m_RfPreselectorEnabled = false;
		private   int                    m_RfPreselectorLONullingIndex;
		private   int                    m_RfPreselectorLastBandBreakIndex;
		protected ExternalMixLo			m_ExternalMixLo;
		protected BasicSwitch			m_WBFrontEndFilterBypass;
		protected LowNoiseInputSwitch	m_lowNoiseInputSwitch;
		
		private BasicSwitch				m_RFCalInputSwitch;
		private BasicSwitch				m_DCSwitch;
		private InputSwitchBypass		m_InputBypassSwitch;
		private Gain					m_MechAtten;
		private Gain					m_VWMechAtten;
		private HardwareStatistics		m_hardwareStatistics;
		private RFIOControl				m_RFIOControl			= null;
		private RFIO8Control			m_RFIO8Control			= null;
		private RFIO8RxPath				m_RFIO8RxPath			= null;
		private GainScheduler			m_GainScheduler;
		private Gain					m_FrontEndAttenuator;
		private LOFilterOnFrontEnd		m_LOFilterOnFrontEnd	= null;
		private HADS.SigAcq.ToronadoTrigger	m_ToronadoTrigger		= null;
		private VWFeSignalRoute			m_vwFeSignalRoute		= null;
		/// <summary>
		/// First IF routing chosen per segment in SetupSignalRoute and consumed by the
		/// MixFreqBandRoute setter, which pushes it to the front end and uses it to pick the second
		/// LO output state.
		/// </summary>
		private VariableIFRoutingEnum	m_firstIFRoute;

		private Synthesizer				m_Synthesizer;
        private FrontPanelPortSelectionLed m_PortSelectionLeds = null;

		
		private InputRouteSelectEnum	m_InputRoute;
		private CouplingRouteSelectEnum	m_CouplingRoute;
		/// <summary>
		/// Records the bypass requested by the last SetupFESignalRoute call, not a hardware
		/// readback.
		/// </summary>
		private bool					m_lowBandSwitchBypassed;
		private bool					m_AutoFEGainEnabled;
		private double					m_AutoFEGain;

		public SAFecSignalRoute()
		{
			PhysicsTrace.Trace(TraceEventType.Information,
							   "Constructing SAFecSignalRoute object");
		}


		/// <summary>
		/// Setter only: false disables the trigger's frame sync when that object is bound, and true
		/// has no effect here.
		/// </summary>
		public override bool SignalPathDependencies
		{
			set
			{
				// Disable the ToronadoTrigger frame sync when this is set to false
				if (false == value && null != m_ToronadoTrigger)
				{ 
					m_ToronadoTrigger.DisableFrameSync();
				}
			}
		}

		#region FESignalRoute Overrides

        public override InputRouteSelectEnum InputRoute
		{
			get { return m_InputRoute; }
			// Hardware is written only when the route changes or while m_sync is set during Init,
			// so Init always forces the switch to match the stored route.
			set
			{
				if (value != m_InputRoute || m_sync)
				{
					// With no cal switch bound nothing is written and m_InputRoute keeps its old
					// value, so the getter still returns the previous route.
					if (null != m_RFCalInputSwitch)
					{
						// Only Cal closes the cal switch; UserInput, UserInput2 and any other
						// route open it, and each write is counted in the hardware statistics.
						if (value != InputRouteSelectEnum.UserInput && 
							value == InputRouteSelectEnum.Cal)
						{
							m_RFCalInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
							m_hardwareStatistics.IncrementCalSwitch();
						}
						else
						{
							m_RFCalInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							m_hardwareStatistics.IncrementCalSwitch();
						}
						m_InputRoute = value;
					}
				}
			}
		}

        public override InputRouteSelectEnum[] InputRouteOptions
		{
            // Returns every declared enum value, whatever hardware is bound; the other *Options
            // getters below work the same way.
            get { return (InputRouteSelectEnum[])Enum.GetValues(typeof(InputRouteSelectEnum)); }
		}

        public override CouplingRouteSelectEnum CouplingRoute
		{
			get { return m_CouplingRoute; }
			set
			{
				// Same change-or-sync rule as InputRoute; without a DC switch the stored coupling
				// is not updated.
				if (value != m_CouplingRoute || m_sync)
				{
					if (null != m_DCSwitch)
					{
						// DC opens the DC switch, while AC and any unlisted value close it.
						switch (value)
						{
							case CouplingRouteSelectEnum.DC:
								m_DCSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
								m_hardwareStatistics.IncrementCouplingSwitch();
								break;
							case CouplingRouteSelectEnum.AC:
							default:
								m_DCSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
								m_hardwareStatistics.IncrementCouplingSwitch();
								break;
						}
						m_CouplingRoute = value;
					}
				}
			}
		}

        public override CouplingRouteSelectEnum[] CouplingRouteOptions
		{
            get { return (CouplingRouteSelectEnum[])Enum.GetValues(typeof(CouplingRouteSelectEnum)); }
		}

		public override double MechAttenValueInDB
		{
			get
			{
				// 70 dB is reported when no mechanical attenuator is bound, and the setter is then
				// ignored.
				double attenValue = 70.0;
				if (null != m_MechAtten)
				{
					attenValue = m_MechAtten.CurrentValueInDB;
				}
				return attenValue;
			}
			set
			{
				if (null != m_MechAtten)
				{
					m_MechAtten.CurrentValueInDB = value;
				}
			}
		}

		public override double SecondInputMechAttenValueInDB
		{
			get
			{
				double value = 20.0;
				if (null != m_VWMechAtten)
				{
					value =  m_VWMechAtten.CurrentValueInDB;
				}
				// Without the second-input attenuator the getter reports 0 dB; otherwise it
				// reports the attenuator's current value.
				if (null == m_VWMechAtten)
				{
					value = 0.0;
				}

				return value;
			}
			set
			{
				if (null != m_VWMechAtten)
				{
					// The requested value is applied only while InputRoute is UserInput2; on any
					// other route the attenuator is driven to its maximum, so callers must set
					// InputRoute before this property.
					if (InputRoute != InputRouteSelectEnum.UserInput2)
					{
						// If input not set to estate set the attenusatro to max atten
						m_VWMechAtten.CurrentValueInDB = m_VWMechAtten.MaxValueInDB;
						return;
					}
					m_VWMechAtten.CurrentValueInDB = value;
				}
			}
		}

        public override  ElecAttenRouteSelectEnum ElecAttenRoute
		{
			get
			{
                // Without a front end the electronic attenuator is reported as bypassed and
                // setting it does nothing.
                if (m_FrontEnd == null)
				{
                    return ElecAttenRouteSelectEnum.ElecAttenBypass;
				}

				return m_FrontEnd.ElecAttenRoute;
			}
			set
			{
				if (null != m_FrontEnd)
				{
					m_FrontEnd.ElecAttenRoute = value;
				}
			}
		}

        public override ElecAttenRouteSelectEnum[] ElecAttenRouteOptions
		{
            get { return (ElecAttenRouteSelectEnum[])Enum.GetValues(typeof(ElecAttenRouteSelectEnum)); }
		}

        public override  double ElecAttenValueInDB
		{
			get
			{
				// Reports 0 dB when no front end is bound.
				if (null == m_FrontEnd)
				{
					return 0.0;
				}

                return m_FrontEnd.ElecAttenValueInDB;
			}
			set
			{
				if (null != m_FrontEnd)
				{
					m_FrontEnd.ElecAttenValueInDB = value;
				}
			}
		}

		/// <summary>
		/// Stored value only; nothing here writes hardware, and SetupSignalRoute passes the
		/// segment's auto gain to the gain scheduler instead.
		/// </summary>
		public override double AutoFEGainValueInDB
		{
			get
			{
				return m_AutoFEGain;
			}
			set
			{
				m_AutoFEGain = value;
			}
		}

		/// <summary>
		/// Stored flag only; SetupFESignalRoute and SetupSignalRoute read it to choose between
		/// manual attenuation and preamp settings and the gain scheduler.
		/// </summary>
		public override bool AutoFEGainEnabled
		{
			get
			{
				return m_AutoFEGainEnabled;
			}
			set
			{
				m_AutoFEGainEnabled = value;
			}
		}

		public override PreampRouteSelectEnum PreampRoute
		{
			get
			{
				// Reports PreampBypass when no front end is bound.
				if (null == m_FrontEnd)
				{
					return PreampRouteSelectEnum.PreampBypass;
				}

				return m_FrontEnd.PreampRoute;
			}
			set
			{
				if (null != m_FrontEnd)
				{
					m_FrontEnd.PreampRoute = value;
				}
			}
		}

        public override PreampRouteSelectEnum[] PreampRouteOptions
		{
            get { return (PreampRouteSelectEnum[])Enum.GetValues(typeof(PreampRouteSelectEnum)); }
		}

		public double FrontEndAttenValueInDB
		{
			get
			{
				// Same 70 dB fallback as MechAttenValueInDB, but for the front-end attenuator.
				double attenValue = 70.0;
				if (null != m_FrontEndAttenuator)
				{
					attenValue = m_FrontEndAttenuator.CurrentValueInDB;
				}
				return attenValue;
			}
			set
			{
				if (null != m_FrontEndAttenuator)
				{
					m_FrontEndAttenuator.CurrentValueInDB = value;
				}
			}
		}


        public override ECalRouteSelectEnum ECalRoute
		{
			get
			{
				// Reports FEInput when no front end is bound.
				if (null == m_FrontEnd)
				{
                    return ECalRouteSelectEnum.FEInput;
				}
				return m_FrontEnd.ECalRoute;
			}
			set
			{
				if (null != m_FrontEnd)
				{
					m_FrontEnd.ECalRoute = value;
				}
			}
		}

        public override ECalRouteSelectEnum[] ECalRouteOptions
		{
            get { return (ECalRouteSelectEnum[])Enum.GetValues(typeof(ECalRouteSelectEnum)); }
		}

        public override MixFreqBandRouteSelectEnum MixFreqBandRoute
		{
			get
			{
				// InvalidBand is reported when no front end is bound.
				if (null == m_FrontEnd)
				{
                    return MixFreqBandRouteSelectEnum.InvalidBand;
				}

				return m_FrontEnd.MixFreqBandRoute;
			}
			set
			{
				if (null != m_FrontEnd)
				{
					// The first IF route is pushed before the band, so m_firstIFRoute must already
					// be set for the segment, as SetupSignalRoute does.
					m_FrontEnd.FirstIFRoute = m_firstIFRoute;
					m_FrontEnd.MixFreqBandRoute = value;
				}
				if (null != m_SecondLO)
				{
					// Switches on the band read back through the getter, not on the requested
					// value; with no front end this reads InvalidBand and the second LO main
					// output is turned off.
					switch(MixFreqBandRoute)
					{
						// Example: RFBand2 with the Normal first IF route turns the main output
						// on, while RFBand2 with FirstIFEqual322pt5 turns it off; all bands other
						// than RFBand0 to RFBand3 turn it off.
						case MixFreqBandRouteSelectEnum.RFBand0:
						case MixFreqBandRouteSelectEnum.RFBand1:
						case MixFreqBandRouteSelectEnum.RFBand2:
						case MixFreqBandRouteSelectEnum.RFBand3:
							// Turn on the SecondLO when we're below ~1.66 or above ~1.2
							// or when firstIFRoute is First_IF = Equal_322_pt_5 then fourth lo output is routes to
							// switched iFilter for alternative IFFrequency = 322.5Mhz
							if(m_firstIFRoute == VariableIFRoutingEnum.FirstIFEqual322pt5)
							{
								m_SecondLO.SecondLOMainOutput = false;
							}
							else
							{
								m_SecondLO.SecondLOMainOutput = true;
							}
							break;
		
						default:
							// Turn off
							m_SecondLO.SecondLOMainOutput = false;
							break;
					}
				}
			}
		}

        public override MixFreqBandRouteSelectEnum[] MixFreqBandRouteOptions
		{
            get { return (MixFreqBandRouteSelectEnum[])Enum.GetValues(typeof(MixFreqBandRouteSelectEnum)); }
		}

		// properties
		// Get's and Set's IFMux path based
		public AuxIFOutType AuxIFOutType
		{
			get
			{
				// Reports AuxOutDisable when no IF mux is bound.
				if (null == m_IFMuxSignalRoute)
				{
					return AuxIFOutType.AuxOutDisable;
				}
				return m_IFMuxSignalRoute.AuxIFOutputMux;
			}
			set
			{
				if (null != m_IFMuxSignalRoute)
				{
					m_IFMuxSignalRoute.AuxIFOutputMux = value;
				}
			}
		}

		public override bool LowBandSwitchBypassed
		{
			get { return m_lowBandSwitchBypassed; }
		}

		public FrontEnd FrontEnd
		{
			get { return m_FrontEnd; }
		}

		public override double SystemDelay
		{
			// Uses the band, electronic attenuator and preamp routes as currently reported by
			// their getters.
			get { return GetSystemDelay(MixFreqBandRoute, ElecAttenRoute, PreampRoute); }
		}

		#endregion

		#region Configuration Methods
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);
            // Each lookup uses "as", so a missing object or one of another type leaves the field
            // null; this is why the rest of the class null-checks its hardware.
            m_RFCalInputSwitch = hwMgr.GetHardware("RFCalInputSwitch") as BasicSwitch;
            m_DCSwitch = hwMgr.GetHardware("DCSwitch") as BasicSwitch;
            m_InputBypassSwitch = hwMgr.GetHardware("InputSwitchBypass") as InputSwitchBypass;
            m_MechAtten = hwMgr.GetHardware("MechAttenuator") as Gain;
            m_VWMechAtten = hwMgr.GetHardware("ShastaMechanicalAttenuator") as Gain;
            m_FrontEnd = hwMgr.GetHardware("FrontEnd") as FrontEnd;
            m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLO;	
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as HADS.SigAcq.ToronadoTrigger;
            m_IFMuxSignalRoute = hwMgr.GetHardware("IFMuxSignalRoute") as IFMuxSignalRoute;
            m_SwitchedIFFilter = hwMgr.GetHardware("SwitchedIFFilter") as SwitchedIFFilter;	
            m_ExternalMixLo = hwMgr.GetHardware("ExternalMixLo") as ExternalMixLo;
            m_FecHopRam = hwMgr.GetHardware("FECHopRam") as SAFecHopRam;
            m_RFIOControl = hwMgr.GetHardware("RFIOControl") as RFIOControl;

            m_RFIO8Control = hwMgr.GetHardware("RFIO8Control") as RFIO8Control;
            m_RFIO8RxPath = hwMgr.GetHardware("RFIO8RxPath") as RFIO8RxPath;

            m_GainScheduler = hwMgr.GetHardware("GainScheduler") as GainScheduler;
            m_LOFilterOnFrontEnd = hwMgr.GetHardware("LOFilterOnFrontEnd") as LOFilterOnFrontEnd;	
            m_WBFrontEndFilterBypass = hwMgr.GetHardware("WBFrontEnd500MHzFilterSwitch") as BasicSwitch;
            m_lowNoiseInputSwitch = hwMgr.GetHardware("LowNoiseInputSwitch") as LowNoiseInputSwitch;
            m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;

            m_vwFeSignalRoute = hwMgr.GetHardware("VWFeSignalRoute") as VWFeSignalRoute;

            // A direct cast, so an object of another type throws InvalidCastException here, while
            // a missing one stays null.
            m_Synthesizer = (Synthesizer)hwMgr.GetHardware("Synthesizer");
		}

        /// <summary>
        /// Refreshes only the two RFIO8 objects and the port selection LEDs, and always returns
        /// false; the LED field is assigned only here.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_RFIO8Control = hwMgr.GetHardware("RFIO8Control") as RFIO8Control;
            m_RFIO8RxPath = hwMgr.GetHardware("RFIO8RxPath") as RFIO8RxPath;
            m_PortSelectionLeds = hwMgr.GetHardware("FrontPanelPowerSelectionLed") as FrontPanelPortSelectionLed;

            return false;
        }

		public override void Init()
		{
			// While m_sync is true the route setters write hardware even if the value is
			// unchanged, so every switch is forced to a known state.
			m_sync = true;

            InputRoute = InputRouteSelectEnum.UserInput;
			CouplingRoute = CouplingRouteSelectEnum.AC;
            ECalRoute = ECalRouteSelectEnum.FEInput;

            ElecAttenRoute = ElecAttenRouteSelectEnum.ElecAttenBypass;
			PreampRoute = PreampRouteSelectEnum.PreampBypass;
            // m_firstIFRoute still holds its default here, so a front end that reports RFBand0
            // gets the second LO main output turned on.
            MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;

			AutoFEGainEnabled = false;
			AutoFEGainValueInDB = 0.0;

			m_RfPreselectorEnabled = false;
			// -1 keeps SetupSweep on the non-preselector filter setup, and 18 is the last
			// band-break index passed along once the preselector is enabled.
			m_RfPreselectorLONullingIndex = -1;
			m_RfPreselectorLastBandBreakIndex = 18;

			m_sync = false;
		}

        public override void PreviewFullSweep(IList<SweepSegmentInfo> segments)
		{
        }

        public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
		{
			// Needs at least one segment: with both the external mixer LO and the IF mux bound, an
			// empty list throws ArgumentOutOfRangeException at segments[0].
			if(null != m_ExternalMixLo && null != m_IFMuxSignalRoute )
			{
				// Set to a safe position for band opposite all the break cross so we don't enable a high ref power level
				m_ExternalMixLo.ResetToLowPowerState(segments[0].MixFreqBandRoute);
			}
        }

        /// <summary>
        /// This and the next two setters only store values; they take effect at the next SetupSweep
        /// of an RFBand0 segment.
        /// </summary>
        public override void SetRFPreselEnabled(bool RFPreselEnabled)
		{
			m_RfPreselectorEnabled = RFPreselEnabled;
        }

        public override void SetRFPreselLONullingIndex(int RFPreselLONullingIndex)
		{
			m_RfPreselectorLONullingIndex = RFPreselLONullingIndex;
        }

        public override void SetRFPreselLastBandBreakIndex(int RFPreselLastBandBreakIndex)
		{
			m_RfPreselectorLastBandBreakIndex = RFPreselLastBandBreakIndex;
        }

        public override void SetupSweep(SweepSegmentInfo segmentInfo)
		{
			// Segments without LO segments skip the band, LO and preamp routing but still run the
			// hop RAM, IF filter and external mixer setup below.
			if (segmentInfo.LOSegments.Count > 0)
			{
				// per-trace set-up
				SetupSignalRoute(segmentInfo);			
			}
			// per-sweep set-up
			if (null != m_FecHopRam)
			{
				m_FecHopRam.SetupSweep(segmentInfo);
			}

			if(null != m_SwitchedIFFilter)
			{
				// Example: for RFBand0 with the preselector enabled and nulling index 3, the
				// preselector setup gets 3 and the last band-break index; with index -1 the plain
				// setup runs, and any other band just turns IM LO nulling off.
				if (segmentInfo.MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
				{	
					if( true == m_RfPreselectorEnabled && -1 != m_RfPreselectorLONullingIndex)
					{
						m_SwitchedIFFilter.SetupSweepRFPreselectorEnabled(segmentInfo, m_RfPreselectorLONullingIndex, m_RfPreselectorLastBandBreakIndex);
					} 
					else 
					{
						m_SwitchedIFFilter.SetupSweep(segmentInfo);
					}
				}
				else
				{
					m_SwitchedIFFilter.SetIMLONullingOff();
				}
			}
			else
			{
				PhysicsTrace.Trace(TraceEventType.Information,
					"SAFecSignalRoute::SetupSweep: The SwitchedIFFilter is null!");
			}

			// The external mixer LO is set up only when the IF mux is bound as well, so the trace
			// below is written when either one is missing.
			if(null != m_ExternalMixLo && null != m_IFMuxSignalRoute )
			{
				// Set up the external mixer and the rf mix lo
				m_ExternalMixLo.SetupSweep(segmentInfo);
			}
			else
			{
				PhysicsTrace.Trace(TraceEventType.Information,
					"SAFecSignalRoute::SetupSweep: The ExternalMixLo is null!");
			}
		}

		public override void Launch()
		{
			if (null != m_FecHopRam)
			{
				// Rewinds the front-end hop RAM and, when present, the RFIO hop RAM so the sweep
				// starts at the first entry.
				m_FecHopRam.ResetSweep();
			}

			if (null != m_RFIOControl)
			{
				// Reset the RFIO hop ram to the first entry
				m_RFIOControl.Reset();
			}
		}

		/// <summary>
		/// Order matters: InputRoute is chosen before SecondInputMechAttenValueInDB, which depends
		/// on it, and feConfig.IFMuxInput is written before SetupIFMUXSignalRoute reads feConfig.
		/// </summary>
		public override void SetupFESignalRoute(FESignalRouteConfig feConfig)
		{
			// ECal and NoiseSource change only the ECal route and IF mux input, and IF1OffBoard
			// only the IF mux input, so they keep the previous input route.
			switch(feConfig.SignalInput)
			{
				case SignalInput.CalDiode:						// CalDiode
				case SignalInput.CalSourceSignalPath:			// CalSoure path
				case SignalInput.CalSourceLowBandPresel:		// CalSource LowBandPresel
				case SignalInput.Unknown:						// Unknown
                    ECalRoute = ECalRouteSelectEnum.FEInput;										        
                    InputRoute = InputRouteSelectEnum.Cal;
					feConfig.IFMuxInput = IFMuxInput.FE_IFIn;
					break;

				case SignalInput.ECal:							// E-Cal
                    ECalRoute = ECalRouteSelectEnum.ECal;
					feConfig.IFMuxInput = IFMuxInput.FE_IFIn;
					break;

				case SignalInput.NoiseSource:					// Noise Source
                    ECalRoute = ECalRouteSelectEnum.ECal;
					feConfig.IFMuxInput = IFMuxInput.FE_IFIn;
					break;

				case SignalInput.IF1OffBoard:					// 1st IF
					feConfig.IFMuxInput = IFMuxInput.FirstIFOut;
				    break;

				case SignalInput.RFIO1MainInput:				// Coaxial RF
					ECalRoute = ECalRouteSelectEnum.FEInput;								       
                    // With a DDSSynthesizer the coaxial main input uses UserInput2, which also
                    // lets the second-input attenuator take its requested value instead of its
                    // maximum.
                    if (m_Synthesizer is DDSSynthesizer)
                    {
                        InputRoute = InputRouteSelectEnum.UserInput2;
                    }
                    else
                    {
                        InputRoute = InputRouteSelectEnum.UserInput;
                    }
					feConfig.IFMuxInput = IFMuxInput.FE_IFIn;
					break;
				case SignalInput.Off:							// Signal off
				case SignalInput.External:						// External input on rear panel
				default:
					ECalRoute = ECalRouteSelectEnum.FEInput;
					InputRoute = InputRouteSelectEnum.UserInput;
					feConfig.IFMuxInput = IFMuxInput.FE_IFIn;
					break;
			}

			if (null != m_RFIOControl)
			{
				SetupRFIOSignalInPath(feConfig);
			}

			SetupExtSwitchBoxSignalInPath(feConfig);

			if (true == feConfig.DCCoupled)
			{
				// Configure the RF Switches for DC path
                CouplingRoute = CouplingRouteSelectEnum.DC;
			}
			else
			{
				// Configure the RF Switches for AC path
                CouplingRoute = CouplingRouteSelectEnum.AC;
			}

			AutoFEGainEnabled = feConfig.AutoFEGainEnabled;
			AutoFEGainValueInDB = feConfig.AutoFEGain;

			// With auto gain enabled, all four attenuators keep their previous settings here.
			if (false == AutoFEGainEnabled)
			{
				// User must specify Total Attenuation (a pure Attenuation value >= 0 dB)
				MechAttenValueInDB = feConfig.MechAttenSetting;
				FrontEndAttenValueInDB = feConfig.FrontEndAttenSetting;

				// When EAtten is false, the route is bypassed but the stored electronic
				// attenuation value is left unchanged.
				if (true == feConfig.EAtten)
				{
                    ElecAttenRoute = ElecAttenRouteSelectEnum.ElecAtten;
					ElecAttenValueInDB = feConfig.EAttenSetting;
				}
				else
				{
                    ElecAttenRoute = ElecAttenRouteSelectEnum.ElecAttenBypass;
				}

				// Forced to the attenuator maximum unless the input route chosen above is
				// UserInput2.
				SecondInputMechAttenValueInDB = feConfig.SecondInputMechanicalAttenSetting;
			}

			SetupIFMUXSignalRoute(feConfig);

			if (null != m_SwitchedIFFilter)
			{
				// The filter receives the whole configuration before the filter selection is
				// applied.
				m_SwitchedIFFilter.Config = feConfig;
				m_SwitchedIFFilter.SetFilterSelect(feConfig.IFPathSelection);
			}


			if (null != m_InputBypassSwitch)
			{
				// Configure the input and low band switch bypass states.

				m_lowBandSwitchBypassed = feConfig.LowBandSwitchBypass;

				// If the low band switch bypass is valid and user wants to bypass lowband switch.
				if (true == feConfig.LowBandSwitchBypass && true == m_InputBypassSwitch.LowBandSwitchBypass)
				{
					if (m_InputBypassSwitch.SwitchPosition != BasicSwitch.PositionEnum.Opened)
					{
						m_InputBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
						m_hardwareStatistics.IncrementInputSwitchBypassSwitch();
					}
				}
				else
				{
					// Low band switch bypass is invalid or user does not want to bypass lowband switch.
					if (m_InputBypassSwitch.SwitchPosition != BasicSwitch.PositionEnum.Closed)
					{
						m_InputBypassSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						m_hardwareStatistics.IncrementInputSwitchBypassSwitch();
					}
				}

				// A readback mismatch is only traced as critical; nothing is reverted or thrown.
				if (!m_InputBypassSwitch.SwitchStateValid())
				{
					PhysicsTrace.Trace(TraceEventType.Critical,
									   "Warning InputBypassSwitch set to invalid state based on Readback");
				}
			}
			else
			{
				m_lowBandSwitchBypassed = false;
			}

			if (null != m_WBFrontEndFilterBypass)
			{
				if (null != m_lowNoiseInputSwitch)
				{
					// Done every time the filter switch is present, before that switch is moved.
					m_lowNoiseInputSwitch.Route25VToAlternateSwitch();
				}

				if (feConfig.Route500MHzFilter)
				{
					//Route500MHzFilter: Closed
					m_WBFrontEndFilterBypass.SwitchPosition = BasicSwitch.PositionEnum.Closed;
				}
				else
				{
					//Route500MHzFilter: Opened
					m_WBFrontEndFilterBypass.SwitchPosition = BasicSwitch.PositionEnum.Opened;
				}
			}

            // The LED field is set only by ReBind, so this stays skipped until ReBind has found
            // the LEDs.
            if (null != m_PortSelectionLeds)
            {
                m_PortSelectionLeds.CurrentSignalInput = feConfig.SignalInput;
            }
		}

        public override void UpdateFESignalRoute(FESignalRouteConfig feConfig, MixFreqBandRouteSelectEnum band)
		{
			// This is a NOOP for SA. It's here to comply with the abstract base class.
		}

        public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
		{
			// This is a NOOP for SA. It's here to comply with the abstract base class.
			Trace.Assert(false, "Not implememented");
		}

		public override void Tune(double centerFrequency)
		{
			// This is a NOOP for SA. It's here to comply with the abstract base class.
			Trace.Assert(false, "Not implememented");
		}

		public virtual double GetSystemDelay(MixFreqBandRouteSelectEnum band, ElecAttenRouteSelectEnum eAtten, PreampRouteSelectEnum preamp)
		{
			// Reports zero delay when no front end is bound.
			if ( m_FrontEnd == null)
			{
				return 0.0;
			}
			return m_FrontEnd.GetSystemDelay(band, eAtten, preamp);
		}

		public override System.Collections.ArrayList GetPreampEnabledBandList()
		{
			if (null != m_FrontEnd)
			{
				return m_FrontEnd.GetPreampEnabledBandList();
			}

			// Unlike the other front-end members, this one throws when no front end is bound
			// instead of returning a default.
			throw (new Exception("Front End is NULL"));
		}
		#endregion

		#region VW SignalRouteWiring
		public override IList<Tuple<double, double, int>> BandBreaks()
		{
			// Uses the second-input route's band breaks when it is bound, otherwise the base class
			// list; CanMergeBandBreak below follows the same rule.
			if (null != m_vwFeSignalRoute)
			{
				return m_vwFeSignalRoute.BandBreaks();
			}
			else
			{
				return base.BandBreaks();
			}
		}

		public override bool CanMergeBandBreak(int subBand, int nextSubBand)
		{
			if (null != m_vwFeSignalRoute)
			{
				return m_vwFeSignalRoute.CanMergeBandBreak(subBand, nextSubBand);
			}
			else
			{
				return base.CanMergeBandBreak(subBand, nextSubBand);
			}
		}
		#endregion

		/// <summary>
		/// Sets the second LO frequency, then the first IF route, then the band, which consumes
		/// that route, then second-input routing based on the InputRoute chosen earlier by
		/// SetupFESignalRoute.
		/// </summary>
		protected void SetupSignalRoute(SweepSegmentInfo segment)
		{
			if (null != m_SecondLO)
			{
				m_SecondLO.SetupSecondLOFreq(segment.VariableSecondLOFreq);
			}
			// The route is decided again for each segment, so a Normal segment after a 322.5 one
			// switches the front end back.
			if( segment.ImageShiftType == ImageShiftFrequency.alternateSegmentWithShiftedInputAndOutputFrequency ||
				segment.SoftwarePreselectionState == SoftwarePreselectionType.Alternate3225Segment)
			{
				m_firstIFRoute = VariableIFRoutingEnum.FirstIFEqual322pt5;
			}
			else
			{
				m_firstIFRoute = VariableIFRoutingEnum.Normal;
			}
			MixFreqBandRoute = segment.MixFreqBandRoute;

			if (null != m_vwFeSignalRoute)
			{
				if (InputRoute == InputRouteSelectEnum.UserInput2)
				{
					m_vwFeSignalRoute.CurrentInput = VWFeSignalRoute.FrontEndInputSelectionEnum.VWBandWaveguideInput;
				}
				else
				{
					m_vwFeSignalRoute.CurrentInput = VWFeSignalRoute.FrontEndInputSelectionEnum.CoaxialInput;
				}
				m_vwFeSignalRoute.SetupSignalRoute(segment);
			}

			AutoFEGainEnabled = segment.AutoFEGainEnabled;
			AutoFEGainValueInDB = segment.AutoFEGain;

			// With auto gain enabled, the preamp and low-noise routes are not written, and the
			// second-input attenuator gets 20 dB only when the route is UserInput2, otherwise its
			// maximum.
			if (true == segment.AutoFEGainEnabled)
			{
				// Vector wave guide mechanical attenuator
				SecondInputMechAttenValueInDB = 20.0;

				m_GainScheduler.Schedule(segment.AutoFEGain);
			}
			else
			{
				// Setup the preamp path
				switch (segment.PreAmpModeSetting)
				{
					case PreAmpMode.OnHigh:
						PreampRoute = PreampRouteSelectEnum.Preamp;
						break;

					case PreAmpMode.OnLow:
						// The low flag is written only in this case, before the route is set.
						m_FrontEnd.PreAmpLowFlag = true;
						PreampRoute = PreampRouteSelectEnum.RFPreampOnly;
						break;

					case PreAmpMode.Off:
						PreampRoute = PreampRouteSelectEnum.PreampBypass;
						break;

					case PreAmpMode.Low:
						PreampRoute = PreampRouteSelectEnum.LowNoisePreamp;
						break;

					case PreAmpMode.On:
						PreampRoute = PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp;
						break;
				}

				if (null != m_FrontEnd)
				{
					// The low-noise route follows the preamp route and is chosen from the
					// segment's band.
					m_FrontEnd.SetLowNoiseSignalRoute(segment.MixFreqBandRoute);
				}
			}

			if (null != m_LOFilterOnFrontEnd)
			{
				m_LOFilterOnFrontEnd.SetupLOFilterRoute(segment);
			}
		}

		private void SetupIFMUXSignalRoute(FESignalRouteConfig feConfig)
		{
			if (null != m_IFMuxSignalRoute)
			{
				// Relies on feConfig.IFMuxInput having been set by the input switch in
				// SetupFESignalRoute.
				m_IFMuxSignalRoute.SetupIFMuxRoute(feConfig);
			}
		}

		private void SetupRFIOSignalInPath(FESignalRouteConfig feConfig)
		{
			SignalInput input = feConfig.SignalInput;

			if (null != m_RFIOControl)
			{
				// Sequencing is used when either side has its flag set and a non-null list; the
				// other side's list may then be null and is passed on as it is.
				if ((true == feConfig.SequencedInput && null != feConfig.RfioSignalInputs) ||
					(true == feConfig.SequencedOutput && null != feConfig.RfioSignalOutputs))
				{
					SetupRFIOSignalPaths(feConfig.SequencedInput, feConfig.RfioSignalInputs,
										 feConfig.SequencedOutput, feConfig.RfioSignalOutputs);
				}
				else
				{
					// Disable sequencing
					m_RFIOControl.DisableSequencing();

					// Only the external mixer inputs set a front-panel RF path here; any other
					// input leaves the RFIO path unchanged.
					switch (input)
					{
						case SignalInput.ExternalMixerCoaxialInput:
						case SignalInput.ExternalHybridIFInput:
						case SignalInput.ExternalMixerDynamicRangeInput:
							// Setup to use front panel RF IN with external mixer (user can override in GUI)
							m_RFIOControl.SetupAnaRfPathIn(feConfig.SignalInput);
							break;
					}
				}
			}
			else
			{
				switch (input)
				{
					case SignalInput.ExternalHybridIFInput:
					case SignalInput.ExternalMixerDynamicRangeInput:
						// External hybrid mixer not supported (incompatible hardware)
						HadsErrorBuilder.Instance.insertReport(ReportEnumType.REPORT_WARNING, "SignalInput");
						break;
				}
			}
		}

		private void SetupRFIOSignalPaths(bool sequencedInput, SignalInput[] inputs,
			bool sequencedOutput, CRFSourceRFIO[] outputs)
		{
			if (null != m_RFIOControl)
			{
				// Passes both flags and lists to the RFIO control in one call.
				m_RFIOControl.SetupRfioSequence(sequencedInput, inputs, sequencedOutput, outputs);
			}
		}

		private void SetupExtSwitchBoxSignalInPath(FESignalRouteConfig feConfig)
		{
			if (null != m_RFIO8Control &&
				true == feConfig.UseExternalSwitchBox)
			{
				ExternalSignalInput[] externalRxInSwitch = feConfig.ExternalRxInSwitch;
				bool[] externalRxPreampOn = feConfig.ExternalRxPreampOn;

				int nRxInSwitch = (null != externalRxInSwitch) ? externalRxInSwitch.Length : 0;
				int nRxPreamp = (null != externalRxPreampOn) ? externalRxPreampOn.Length : 0;

				// Example: three switch entries but an empty or null preamp list gives a warning
				// and sets no path.
				if (nRxInSwitch < 1 || nRxPreamp < 1)
				{
					HadsErrorBuilder.Instance.insertReport(ReportEnumType.REPORT_WARNING, "SetupExtSwitchBoxSignalInPath");
				}
				else
				{
					// The first entries set the static path; with sequencing, all entries are
					// loaded into the Rx hop RAM.
					m_RFIO8Control.SetupAnaRfPathIn(externalRxInSwitch[0], externalRxPreampOn[0]);

					if (true == feConfig.ExternalSwitchBoxSequenced)
					{
						m_RFIO8RxPath.LoadRxHopRam(externalRxInSwitch, externalRxPreampOn);
					}
				}
			}
		}

	}

	/// <summary>
	/// Economy version of FESignalRoute class
	/// </summary>
	public class SAFecSignalRouteEconomy : SAFecSignalRoute
	{
		#region FESignalRoute Overrides
		/// <summary>
		/// Reduced setup: the coaxial main input always uses UserInput, and there is no RFIO,
		/// switch box, IF mux, switched filter, bypass, 500 MHz filter, LED or second-input step.
		/// </summary>
		public override void SetupFESignalRoute(FESignalRouteConfig feConfig)
		{
			switch(feConfig.SignalInput)
			{
				case SignalInput.CalDiode:						// CalDiode
				case SignalInput.CalSourceSignalPath:			// CalSoure path
				case SignalInput.CalSourceLowBandPresel:		// CalSource LowBandPresel
				case SignalInput.Unknown:						// Unknown
                    ECalRoute = ECalRouteSelectEnum.FEInput;										        
                    InputRoute = InputRouteSelectEnum.Cal;
					feConfig.IFMuxInput = IFMuxInput.FE_IFIn;
					break;

				case SignalInput.ECal:							// E-Cal
                    ECalRoute = ECalRouteSelectEnum.ECal;
					feConfig.IFMuxInput = IFMuxInput.FE_IFIn;
					break;

				case SignalInput.NoiseSource:					// Noise Source
                    ECalRoute = ECalRouteSelectEnum.ECal;
					feConfig.IFMuxInput = IFMuxInput.FE_IFIn;
					break;

				case SignalInput.IF1OffBoard:					// 1st IF
					feConfig.IFMuxInput = IFMuxInput.FirstIFOut;
				    break;

				case SignalInput.RFIO1MainInput:				// Coaxial RF
					ECalRoute = ECalRouteSelectEnum.FEInput;								       
                    InputRoute = InputRouteSelectEnum.UserInput;
					feConfig.IFMuxInput = IFMuxInput.FE_IFIn;
					break;

				case SignalInput.Off:							// Signal off
				case SignalInput.External:						// External input on rear panel
				default:
					ECalRoute = ECalRouteSelectEnum.FEInput;
					InputRoute = InputRouteSelectEnum.UserInput;
					feConfig.IFMuxInput = IFMuxInput.FE_IFIn;
					break;
			}

			if (true == feConfig.DCCoupled)
			{
				// Configure the RF Switches for DC path
                CouplingRoute = CouplingRouteSelectEnum.DC;
			}
			else
			{
				// Configure the RF Switches for AC path
                CouplingRoute = CouplingRouteSelectEnum.AC;
			}

			AutoFEGainEnabled = feConfig.AutoFEGainEnabled;
			AutoFEGainValueInDB = feConfig.AutoFEGain;

			if (false == AutoFEGainEnabled)
			{
				// User must specify Total Attenuation (a pure Attenuation value >= 0 dB)
				MechAttenValueInDB = feConfig.MechAttenSetting;
				FrontEndAttenValueInDB = feConfig.FrontEndAttenSetting;

				// The route comes from the setting value, not the EAtten flag: exactly 0 bypasses,
				// 6 writes 6 dB and then selects ElecAtten, and a negative value leaves both route
				// and value unchanged.
				if (0.0 == feConfig.EAttenSetting)
				{
                    ElecAttenRoute = ElecAttenRouteSelectEnum.ElecAttenBypass;
				}
				else if (feConfig.EAttenSetting > 0.0)
				{
                    ElecAttenValueInDB = feConfig.EAttenSetting;
                    ElecAttenRoute = ElecAttenRouteSelectEnum.ElecAtten;
				}
			}

		}
		#endregion
	}
}
