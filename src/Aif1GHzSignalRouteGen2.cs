/*
 * Drives the second-generation 1 GHz auxiliary IF route through two on/off switches, one on the IF
 * input and one choosing what the digitizer sees, on top of the tilt and attenuator parts
 * inherited from Aif1GHzSignalRoute. Bind looks the switches and the capability container up by
 * name. Init must follow Bind: it marks the hardware valid and sets IF1GHzOutPresent only when all
 * four routing parts are present. Each property does nothing, or returns a default, while its
 * switch is missing. SetupIFSignalPath and SetupTiltPath turn a measurement setup into switch
 * states and a tilt path.
 */
using Agilent.Physics;
using Keysight.Physics.IVIDriverAdapter;

namespace HADS
{
    /// <exclude/>
    public class Aif1GHzSignalRouteGen2 : Aif1GHzSignalRoute
    {
        /// <summary>
        /// DigitizerInput reads Closed as IfInput and any other position as Unused; DigitizerInput,
        /// IfOutputSelect and SetupIFSignalPath all write this switch.
        /// </summary>
        private BasicSwitch m_Aif1GHzIfOutputSelect = null;
        /// <summary>
        /// Read by IfInputEnabled and IfInputSelect, where Closed counts as enabled.
        /// </summary>
        private BasicSwitch m_Aif1GHzIfInputSelect = null;

        /// <summary>
        /// Used only by Init, which sets IF1GHzOutPresent once all routing parts are found.
        /// </summary>
        private HWCapabilitiesContainer m_HwCapabilities = null;

        private bool m_ValidHardware = false;

        #region Properties

        /// <summary>
        /// Aif1GHzSignalRouteGen2.IfInputEnabled 
        /// </summary>
        override public bool IfInputEnabled
        {
            get
            {
                bool result = false;
                if (null != m_Aif1GHzIfInputSelect)
                {
                    result = (m_Aif1GHzIfInputSelect.SwitchPosition == BasicSwitch.PositionEnum.Closed);
                }
                return result;
            }
            // Whatever value is given, the input switch is closed. The value only chooses, through
            // DigitizerInput, whether the output switch closes (true) or opens (false). Without
            // the input switch, nothing changes, including the output switch.
            set
            {
                if (null != m_Aif1GHzIfInputSelect)
                {
                    m_Aif1GHzIfInputSelect.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    if (value)
                    {
                        DigitizerInput = Aif1GHzDigitizerInputs.IfInput;
                    }
                    else
                    {
                        DigitizerInput = Aif1GHzDigitizerInputs.Unused;
                    }
                }
            }
        }

        /// <summary>
        /// Aif1GHzSignalRouteGen2.DigitizerInput
        /// </summary>
        override public Aif1GHzDigitizerInputs DigitizerInput
        {
            get
            {
                // Defaults to IfInput, so a missing output switch reads as IfInput; only a present
                // switch in a position other than Closed gives Unused.
                Aif1GHzDigitizerInputs result = Aif1GHzDigitizerInputs.IfInput;
                if (null != m_Aif1GHzIfOutputSelect && (m_Aif1GHzIfOutputSelect.SwitchPosition != BasicSwitch.PositionEnum.Closed))
                {
                    result = Aif1GHzDigitizerInputs.Unused;
                }
                return result;
            }
            set
            {
                if (null != m_Aif1GHzIfOutputSelect)
                {
                    // Any value other than IfInput, Unused included, opens the switch.
                    BasicSwitch.PositionEnum sw = BasicSwitch.PositionEnum.Opened;
                    if (value == Aif1GHzDigitizerInputs.IfInput)
                    {
                        sw = BasicSwitch.PositionEnum.Closed;
                    }

                    m_Aif1GHzIfOutputSelect.SwitchPosition = sw;
                }
            }
        }

        /// <summary>
        /// Aif1GHzSignalRouteGen2.IfOutputSelect
        /// </summary>
        public bool IfOutputSelect
        {
            get
            {
                bool result = false;
                if (null != m_Aif1GHzIfOutputSelect)
                {
                    result = (m_Aif1GHzIfOutputSelect.SwitchPosition == BasicSwitch.PositionEnum.Closed);
                }
                return result;
            }
            set
            {
                if (null != m_Aif1GHzIfOutputSelect)
                {
                    if (value)
                    {
                        m_Aif1GHzIfOutputSelect.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    }
                    else
                    {
                        m_Aif1GHzIfOutputSelect.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    }
                }
            }
        }

        /// <summary>
        /// Aif1GHzSignalRouteGen2.IfInputSelect
        /// </summary>
        public bool IfInputSelect
        {
            get
            {
                bool result = false;
                if (null != m_Aif1GHzIfInputSelect)
                {
                    result = (m_Aif1GHzIfInputSelect.SwitchPosition == BasicSwitch.PositionEnum.Closed);
                }
                return result;
            }
            set
            {
                if (null != m_Aif1GHzIfInputSelect)
                {
                    if (value)
                    {
                        m_Aif1GHzIfInputSelect.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    }
                    else
                    {
                        m_Aif1GHzIfInputSelect.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    }
                }
            }
        }


        /// <summary>
        /// Indicates if the hardware was found 
        /// </summary>
        public override bool ValidHardware
        {
            get { return m_ValidHardware; }
        }

        #endregion

        #region HADS HW interface

        /// <summary>
        /// Aif1GHzSignalRouteGen2.Bind
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // The 'as' casts leave a field null when the name is absent or the object has another
            // type; Init then leaves ValidHardware false.
            m_Aif1GHzIfOutputSelect = hwMgr.GetHardware("IfOutputSelect") as BasicSwitch;
            m_Aif1GHzIfInputSelect = hwMgr.GetHardware("IfInputSelect") as BasicSwitch;
            m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
        }
        /// <summary>
        /// Aif1GHzSignalRouteGen2.Init
        /// </summary>
        public override void Init()
        {
            // check that we're here
            if ((null != m_Aif1GHzTiltCompensation)
                && (null != m_Aif1GHzVarAttenuator)
                && (null != m_Aif1GHzIfOutputSelect)
                && (null != m_Aif1GHzIfInputSelect))
            {
                // The tilt and attenuator fields are inherited; if any of the four checked fields
                // is null, nothing is set and ValidHardware stays false.
                m_ValidHardware = true;
                m_HwCapabilities.IF1GHzOutPresent = true;
            }

        }

        #endregion

        #region Signal Route Setup 
        public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            base.SetupIFSignalPath(ifPath, aifConfig);
            // Every AuxIF output type except CalLOOut_1_Divide_By_7 closes the output switch. The
            // input switch is closed in both cases, after the base setup has run.
            if (aifConfig.AuxIFOutType != AuxIFOutType.CalLOOut_1_Divide_By_7)
            {
                this.IfOutputSelect = true;
            }
            else
            {
                this.IfOutputSelect = false;
            }
            this.IfInputSelect = true;
        }

        public override void SetupTiltPath(MixFreqBandRouteSelectEnum mixFreqBandRoute)
        {
            // Example: UWBand7 gives Path2 and RFBand0 gives Path1. A band not listed gives Path1
            // when ExternalMixLo.IsExtMixBand accepts it and Path3 otherwise.
            switch (mixFreqBandRoute)
            {
                case MixFreqBandRouteSelectEnum.UWBand1:
                case MixFreqBandRouteSelectEnum.UWBand2:
                case MixFreqBandRouteSelectEnum.UWBand6:
                    TiltCompensationPath = Aif1GHzIfTilt.Path0;
                    break;
                case MixFreqBandRouteSelectEnum.RFBand0:
                case MixFreqBandRouteSelectEnum.UWBand3:
                case MixFreqBandRouteSelectEnum.UWBand4:
                case MixFreqBandRouteSelectEnum.UWBand5:
                case MixFreqBandRouteSelectEnum.UWBand8:
                    TiltCompensationPath = Aif1GHzIfTilt.Path1;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand7:
                    TiltCompensationPath = Aif1GHzIfTilt.Path2;
                    break;
                default:
                    if (ExternalMixLo.IsExtMixBand(mixFreqBandRoute))
                    {
                        TiltCompensationPath = Aif1GHzIfTilt.Path1;
                    }
                    else
                    {
                        TiltCompensationPath = Aif1GHzIfTilt.Path3;
                    }
                    break;
            }
        }
        #endregion
    }

}
