/*
 * Connects the 1 GHz auxiliary IF path to the digitizer. It does this by closing the AIF140 IF
 * path switch, routing the AIF255 IF input to its bypass output, enabling the IF input and tuning
 * the auxiliary receiver's NCO. All hardware is found by name in Bind. Every property tolerates
 * missing hardware: getters return defaults and setters do nothing. Init sets ValidHardware only
 * when the input switch, both muxes and the attenuator are present. The AIF140 path switch, the
 * AIF255 route and the receiver are optional. SetupTiltPath maps a mixer frequency band to one of
 * four tilt-compensation mux paths.
 */
using Agilent.Physics;

using HADS.Registry;
using HADS.SigAcq;

namespace HADS
{
	public class Aif1GHzSignalRoute : AifSignalRoute
	{
		/// <summary>
		/// These fields are protected, so subclasses can reach the tilt mux, the attenuator and the
		/// receiver directly.
		/// </summary>
		protected BasicMux m_Aif1GHzTiltCompensation;
        protected Gain m_Aif1GHzVarAttenuator;
        protected AuxWBDIFReceiver m_AuxWBDIFReceiver;

        private BasicSwitch m_Aif1GHzIfInputEnabled;
        private BasicMux m_Aif1GHzDigitizerInput;
        private BasicSwitch m_Aif140IfPathSwitch;
        private Aif255SignalRoute m_Aif255SignalRoute;

        private double m_IfGainAdjustment;
        private int m_IfGainOffset;

        private bool m_ValidHardware;

		public Aif1GHzSignalRoute()
		{
            m_IfGainAdjustment = 0;
            m_IfGainOffset = 0;
		}

        public virtual bool IfInputEnabled
        {
            get
            {
                bool muxState = false;

                if (m_Aif1GHzIfInputEnabled != null)
                {
                    // When the switch is missing, the getter reports false, which is the same as
                    // an open switch.
                    muxState = (m_Aif1GHzIfInputEnabled.SwitchPosition == BasicSwitch.PositionEnum.Closed);
                }

                return muxState;
            }
            set
            {
                if (m_Aif1GHzIfInputEnabled != null)
                {
                    if (value)
                    {
                        m_Aif1GHzIfInputEnabled.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    }
                    else
                    {
                        m_Aif1GHzIfInputEnabled.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    }
                }
            }
        }
        public virtual Aif1GHzDigitizerInputs DigitizerInput
        {
            get
            {
                Aif1GHzDigitizerInputs muxState = Aif1GHzDigitizerInputs.IfInput;

                if (m_Aif1GHzDigitizerInput != null)
                {
                    // The mux position is cast straight to the enum, so the enum values must equal
                    // the mux positions. The getter returns IfInput when the mux is missing.
                    muxState = (Aif1GHzDigitizerInputs)m_Aif1GHzDigitizerInput.CurrentMuxValue;
                }

                return muxState;
            }
            set
            {
                if (m_Aif1GHzDigitizerInput != null)
                {
                    m_Aif1GHzDigitizerInput.CurrentMuxValue = (int)value;
                }
            }
        }
        public Aif1GHzIfTilt TiltCompensationPath
        {
            get
            {
                Aif1GHzIfTilt muxState = Aif1GHzIfTilt.Path1;

                if (m_Aif1GHzTiltCompensation != null)
                {
                    // This uses the same direct cast as DigitizerInput. When the tilt mux is
                    // missing, the getter returns Path1.
                    muxState = (Aif1GHzIfTilt)m_Aif1GHzTiltCompensation.CurrentMuxValue;
                }

                return muxState;
            }
            set
            {
                if (m_Aif1GHzTiltCompensation != null)
                {
                    m_Aif1GHzTiltCompensation.CurrentMuxValue = (int)value;
                }
            }
        }
        public override double AifVarAttenInDB
        {
            get
            {
                // When the attenuator is missing, the value reads as 0 dB and writes are dropped.
                double atten = 0;
                if (m_Aif1GHzVarAttenuator != null)
                {
                    atten = m_Aif1GHzVarAttenuator.CurrentValueInDB;
                }
                return atten;
            }
            set
            {
                if (m_Aif1GHzVarAttenuator != null)
                {
                    m_Aif1GHzVarAttenuator.CurrentValueInDB = value;
                }
            }
        }

        public override double ReferenceAifVarAttenInDB
        {
            get
            {
                double atten = 0;
                if (m_Aif1GHzVarAttenuator != null)
                {
                    // This reports the attenuator's reference value rather than its current
                    // setting, and returns 0 when the attenuator is missing.
                    atten = m_Aif1GHzVarAttenuator.RefValueInDB;
                }
                return atten;
            }
        }

        public override double IFGainAdjust
        {
            get
            {
                return m_IfGainAdjustment;
            }
        }

        public override int IFGainOffset
        {
            get
            {
                // Nothing in this class changes this field after the constructor, so it reads as
                // 0.
                return m_IfGainOffset;
            }
        }

        public virtual bool ValidHardware
        {
            get
            {
                return m_ValidHardware;
            }
        }

		public override void Bind(HardwareManager hwMgr)
		{
            // Each lookup uses "as", so a part that is missing or has the wrong type leaves its
            // field null. Init and the guarded properties then treat it as absent.
            m_Aif1GHzIfInputEnabled = hwMgr.GetHardware("IfInputEnabled") as BasicSwitch;
            m_Aif1GHzDigitizerInput = hwMgr.GetHardware("DigitizerInputMux") as BasicMux;
            m_Aif1GHzTiltCompensation = hwMgr.GetHardware("IfTiltCompensationMux") as BasicMux;
            m_Aif1GHzVarAttenuator = hwMgr.GetHardware("AuxWideBandAifVarAttenuator") as Gain;
            m_Aif140IfPathSwitch = hwMgr.GetHardware("Aif140IFPathSwitch") as BasicSwitch;
            m_Aif255SignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as Aif255SignalRoute;
            m_AuxWBDIFReceiver = hwMgr.GetHardware("AuxWBDIFReceiver") as AuxWBDIFReceiver;
		}

		public override void Init()
		{
            // Init only ever sets the flag. It stays false if any of these four parts is missing.
            if (m_Aif1GHzIfInputEnabled != null &&
                m_Aif1GHzDigitizerInput != null &&
                m_Aif1GHzTiltCompensation != null &&
                m_Aif1GHzVarAttenuator != null
                )
            {
                m_ValidHardware = true;
            }
		}

        public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            if (m_Aif140IfPathSwitch != null)
            {
                // Closing this switch gives the AIF140 IF path to this route.
                // Aif140SignalRoute.SetupIFSignalPath opens the same switch.
                m_Aif140IfPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
            }

            if (m_Aif255SignalRoute != null)
            {
                // The AIF255 route is set to pass the IF input to its bypass output, which feeds
                // this path.
                m_Aif255SignalRoute.IfSignalRoute = Aif255IfSignalRoutes.IfInputToIfBypassOutput;
            }

            // The digitizer input is selected before the IF input switch is closed.
            DigitizerInput = Aif1GHzDigitizerInputs.IfInput;
			IfInputEnabled = true;

			m_IfGainAdjustment = aifConfig.IFGain;

            if (m_AuxWBDIFReceiver != null)
            {
                // The NCO is tuned to the first IF frequency of the selected path when the
                // receiver is present.
                m_AuxWBDIFReceiver.SetNCOFrequency(ifPath.FirstIFFrequency);
            }
        }

        /// <summary>
        /// Method to setup hardware routes for a given IF and tilt path
        /// </summary>
        public virtual void SetupTiltPath(MixFreqBandRouteSelectEnum mixFreqBandRoute)
        {
            // select tilt compensation based on frequency band
            switch (mixFreqBandRoute)
            {
                // Band 0 uses Path1, bands 1 and 2 use Path0, bands 3 to 5 use Path2 and band 6
                // uses Path3.
                case MixFreqBandRouteSelectEnum.RFBand0:
                    TiltCompensationPath = Aif1GHzIfTilt.Path1;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand1:
                case MixFreqBandRouteSelectEnum.UWBand2:
                    TiltCompensationPath = Aif1GHzIfTilt.Path0;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand3:
                case MixFreqBandRouteSelectEnum.UWBand4:
                case MixFreqBandRouteSelectEnum.UWBand5:
                    TiltCompensationPath = Aif1GHzIfTilt.Path2;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand6:
                    TiltCompensationPath = Aif1GHzIfTilt.Path3;
                    break;
                default:
                    // Whether or not the band is an external-mixing band, any band not listed
                    // above gets Path1.
                    if (ExternalMixLo.IsExtMixBand(mixFreqBandRoute))
                    {
                        // For external mixing the UW route is set up to RF band0 hardware
                        TiltCompensationPath = Aif1GHzIfTilt.Path1;
                    }
                    else
                    {
                        // this band is not supported on all platforms. 
                        // since no hardware route is being preseted here,
                        // just set for RF band0 hardware
                        TiltCompensationPath = Aif1GHzIfTilt.Path1;
                    }
                    break;
            }
        }
    }
}
