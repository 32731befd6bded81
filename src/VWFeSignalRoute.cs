/*
 * Sets up the front-end switches and the LO and IF chain for one sweep segment. SetupSignalRoute
 * sets the internal IF switch first, then the MoMux route, the internal-or-external mixing switch
 * and the coax-or-waveguide input switch. On the waveguide input it hands UWBand7 and UWBand8
 * segments to SetupHighFrequencyLOChain, which passes the segment to the first LO multiplier and
 * the VDubbya multiplier and then picks the IF switch amplifier route. CurrentInput is set from
 * outside and read by both SetupSignalRoute and SetIFSwitchRoute, so it must be set before a
 * segment is routed.
 */
using System;
using System.Collections.Generic;

namespace HADS
{
    /// <summary>
    /// Selects the coaxial or waveguide front-end input and routes the IF and LO multiplier chain
    /// for each sweep segment. Every bound part may be absent; each use is guarded by a null check.
    /// </summary>
    public class VWFeSignalRoute : LogicalMeasHW
    {
        private BasicSwitch m_coaxWaveguideFeInputSelection;
        private BasicSwitch m_internalIFSwitchSelection;
        private BasicSwitch m_internalOrExternalMixingSwitchSelection;
        private VDubbyaMultiplier m_vDubbya;
        private FirstLOMultiplier m_firstLOMultiplier;
        private IFSwitchAmplifierRoute m_ifSwitchAmplifierRoute;
        private MoMuxSignalRoute m_moMuxSignalRoute;
        private HWCapabilitiesContainer m_HwCapabilities;

        public enum FrontEndInputSelectionEnum
        {
            VWBandWaveguideInput,
            CoaxialInput
        };

        /// <summary>
        /// Defaults to VWBandWaveguideInput, the enum's first member.
        /// </summary>
        private FrontEndInputSelectionEnum m_currentInput;
        public FrontEndInputSelectionEnum CurrentInput
        {
            get { return m_currentInput; }
            set { m_currentInput = value; }
        }
        public VWFeSignalRoute()
        {
        }

        /// <summary>
        /// Each lookup uses as, so absent parts or parts of another type leave null fields, which
        /// every later use checks.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            m_vDubbya = hardwareManager.GetHardware("VDubbyaMultiplier") as VDubbyaMultiplier;
            m_firstLOMultiplier = hardwareManager.GetHardware("FirstLOMultiplier") as FirstLOMultiplier;
            m_ifSwitchAmplifierRoute = hardwareManager.GetHardware("IFSwitchAmplifierRoute") as IFSwitchAmplifierRoute;
            m_moMuxSignalRoute = hardwareManager.GetHardware("MoMuxSignalRoute") as MoMuxSignalRoute;
            m_coaxWaveguideFeInputSelection = hardwareManager.GetHardware("VWFrontEndSwitch") as BasicSwitch;
            m_internalIFSwitchSelection = hardwareManager.GetHardware("InternalIFSwitchSelection") as BasicSwitch;
            m_internalOrExternalMixingSwitchSelection = hardwareManager.GetHardware("IntOrExtMixingSwitch") as BasicSwitch;
            m_HwCapabilities = hardwareManager.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
        }

        /// <summary>
        /// Drives the mixing switch Closed and then Opened, leaving it Opened.
        /// </summary>
        public override void Init()
        {
            if (null != m_internalOrExternalMixingSwitchSelection)
            {
                m_internalOrExternalMixingSwitchSelection.SetSwitchPosition(BasicSwitch.PositionEnum.Closed);
                m_internalOrExternalMixingSwitchSelection.SetSwitchPosition(BasicSwitch.PositionEnum.Opened);
            }
        }


        /// <summary>
        /// Passes through the VDubbya band breaks, or returns an empty list when no VDubbya is
        /// bound.
        /// </summary>
        public System.Collections.Generic.IList<System.Tuple<double, double, int>> BandBreaks()
        {
            if (null != m_vDubbya)
            {
                return m_vDubbya.BandBreaks();
            }
            else
            {
                return new List<System.Tuple<double, double, int>>();
            }
        }

        /// <summary>
        /// Merging needs agreement in both orders, e.g. CanMergeBandBreaks(3, 4) and
        /// CanMergeBandBreaks(4, 3); with no VDubbya bound the answer is false.
        /// </summary>
        public bool CanMergeBandBreak(int subBand, int nextSubBand)
        {
            if (null != m_vDubbya &&
                m_vDubbya.CanMergeBandBreaks(subBand, nextSubBand) &&
                m_vDubbya.CanMergeBandBreaks(nextSubBand, subBand))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void SetupSignalRoute(SweepSegmentInfo segment)
        {
            SetIFSwitchRoute(segment);

            if (null != m_moMuxSignalRoute)
            {
                m_moMuxSignalRoute.SetupMoMuxSignalRoute(segment);
            }

            // The external-mixing band is checked first. The wideband IF case closes the switch
            // only when the capabilities container is bound, reports the output present and the
            // segment asks for it; every other case opens the switch.
            if (null != m_internalOrExternalMixingSwitchSelection)
            {
                if (ExternalMixLo.IsExtMixBand(segment.MixFreqBandRoute) == true)
                {
                    m_internalOrExternalMixingSwitchSelection.SetSwitchPosition(BasicSwitch.PositionEnum.Closed);
                }
                else if (null != m_HwCapabilities && m_HwCapabilities.WidebandIFOutPresent && segment.WidebandIFOut == true)
                {
                    m_internalOrExternalMixingSwitchSelection.SetSwitchPosition(BasicSwitch.PositionEnum.Closed);
                }
                else
                {
                    m_internalOrExternalMixingSwitchSelection.SetSwitchPosition(BasicSwitch.PositionEnum.Opened);
                }
            }

            // Coaxial input opens the front-end switch and leaves the LO chain alone; only the
            // waveguide input closes the switch and may set the chain.
            if (CurrentInput == FrontEndInputSelectionEnum.CoaxialInput)
            {
                if (null != m_coaxWaveguideFeInputSelection)
                {
                    m_coaxWaveguideFeInputSelection.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
            }
            else
            {
                if (null != m_coaxWaveguideFeInputSelection)
                {
                    m_coaxWaveguideFeInputSelection.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                }

                // Only UWBand7 and UWBand8 set the LO chain here; the listed bands and any
                // unlisted one, such as UWBand9, leave the switch with no action.
                switch (segment.MixFreqBandRoute)
                {
                    case MixFreqBandRouteSelectEnum.UWBand7:
                    case MixFreqBandRouteSelectEnum.UWBand8:
                        {
                            SetupHighFrequencyLOChain(segment);
                        }
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand1:
                    case MixFreqBandRouteSelectEnum.UWBand2:
                    case MixFreqBandRouteSelectEnum.UWBand3:
                    case MixFreqBandRouteSelectEnum.UWBand4:
                    case MixFreqBandRouteSelectEnum.UWBand5:
                    case MixFreqBandRouteSelectEnum.UWBand6:
                    case MixFreqBandRouteSelectEnum.UWBand10:
                        break;
                }
            }
        }

        /// <summary>
        /// The first LO multiplier is routed before the VDubbya one, and both before the IF switch
        /// amplifier route.
        /// </summary>
        void SetupHighFrequencyLOChain(SweepSegmentInfo segment)
        {
            if (null != m_firstLOMultiplier)
            {
                m_firstLOMultiplier.SetCurrentMultiplierRoute(segment);
            }

            if (null != m_vDubbya)
            {
                m_vDubbya.SetMultiplierRoute(segment);
            }

            if (null != m_ifSwitchAmplifierRoute)
            {
                // For above or below image shift and for the two alternate preselection segment
                // types, the wideband flag is forced true when no MoMux route is bound. In every
                // other case, and whenever MoMux is bound, the segment's WidebandIFOut is passed
                // through.
                if (segment.ImageShiftType == Keysight.Physics.ImageShiftFrequency.Above || (segment.SoftwarePreselectionState == SoftwarePreselectionType.Alternate3225Segment) ||
                    segment.ImageShiftType == Keysight.Physics.ImageShiftFrequency.Below || (segment.SoftwarePreselectionState == SoftwarePreselectionType.Alternate99225Segment))
                {
                    if (null != m_moMuxSignalRoute)
                    {
                        m_ifSwitchAmplifierRoute.SetIFSwitchSignalRoute(segment.MixFreqBandRoute, segment.WidebandIFOut);
                    }
                    else
                    {
                        m_ifSwitchAmplifierRoute.SetIFSwitchSignalRoute(segment.MixFreqBandRoute, true);
                    }
                }
                else
                {
                    m_ifSwitchAmplifierRoute.SetIFSwitchSignalRoute(segment.MixFreqBandRoute, segment.WidebandIFOut);
                }
            }
        }

        /// <summary>
        /// Coaxial input always opens the IF switch. On waveguide input, UWBand7 to UWBand9 close
        /// it and every other band opens it, the default case included.
        /// </summary>
        void SetIFSwitchRoute(SweepSegmentInfo segment)
        {
            if (null != m_internalIFSwitchSelection)
            {
                if (CurrentInput == FrontEndInputSelectionEnum.CoaxialInput)
                {
                    m_internalIFSwitchSelection.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
                else
                {
                    BasicSwitch.PositionEnum route = BasicSwitch.PositionEnum.Closed;

                    switch (segment.MixFreqBandRoute)
                    {
                        case MixFreqBandRouteSelectEnum.UWBand7:
                        case MixFreqBandRouteSelectEnum.UWBand8:
                        case MixFreqBandRouteSelectEnum.UWBand9:
                            {
                                route = BasicSwitch.PositionEnum.Closed;
                            }
                            break;
                        case MixFreqBandRouteSelectEnum.UWBand1:
                        case MixFreqBandRouteSelectEnum.UWBand2:
                        case MixFreqBandRouteSelectEnum.UWBand3:
                        case MixFreqBandRouteSelectEnum.UWBand4:
                        case MixFreqBandRouteSelectEnum.UWBand5:
                        case MixFreqBandRouteSelectEnum.UWBand6:
                        case MixFreqBandRouteSelectEnum.UWBand10:
                        default:
                            {
                                route = BasicSwitch.PositionEnum.Opened;
                            }
                            break;
                    }

                    m_internalIFSwitchSelection.SwitchPosition = route;
                }
            }
        }
    }
}
