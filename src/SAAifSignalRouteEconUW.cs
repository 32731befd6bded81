/*
 * Configures the IF path for a signal route: SetupIFSignalPath records the IF bandwidth, sets the
 * step gain and the leftover gain adjustment, then chooses the IF filter and the anti-alias filter
 * from the configuration. Assigning AntiAliasFilter moves the anti-aliasing switch, recomputes the
 * route through SetAifSignalRouteState and refreshes the variable-gain DAC. SetAifSignalRouteState
 * maps the anti-alias filter, IF filter and prefilter combination to a route, defaulting to
 * invalid. IFFilter is always assigned before AntiAliasFilter, so the route is computed from the
 * new IF filter.
 */
namespace HADS
{
    /// <summary>
    ///   SAAifSignalRouteEconUW is the ECO version which framework isn't controlled by the PSLS
    /// </summary>
    public class SAAifSignalRouteEconUW : SAAifSignalRouteLite
    {
        /// <summary>
        /// Returns the bandwidth stored by the last SetupIFSignalPath call, not a value read from
        /// hardware.
        /// </summary>
        public override double CurrentIFBWInHz
        {
            get { return m_currentIFBWInHz; }
        }

        public override AifSignalRouteEnums.AntiAliasFilterSelectEnum AntiAliasFilter
        {
            get { return m_AntiAliasFilter; }
            set
            {
                // Repeating the current value does nothing unless Sync is set, which forces the
                // switch, route and DAC to be rewritten.
                if (value != m_AntiAliasFilter || Sync)
                {
                    // Without a switch, only the stored selection, the route and the DAC are
                    // updated.
                    if (m_AntiAliasingFilterSwitch != null)
                    {
                        // Wide closes the switch and Narrow opens it; any other value falls back
                        // to Closed, the same as Wide.
                        if (value == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide)
                        {
                            m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        }
                        else if (value == AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow)
                        {
                            m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        }
                        else
                        {
                            m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        }
                    }

                    // Stored first because SetAifSignalRouteState reads m_AntiAliasFilter, not the
                    // incoming value.
                    m_AntiAliasFilter = value;
                    SetAifSignalRouteState();

                    // Runs after the route is recomputed.
                    SetAifVarGainDac();
                }
            }
        }

        public override void Init()
        {
            base.Init();
            // After base initialisation the switch is forced Closed (the Wide position);
            // m_AntiAliasFilter is left as it is.
            m_AntiAliasingFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
        }

        public override void SetupIFSignalPath(IFPathSelection ifPath, AIFSignalRouteConfig aifConfig)
        {
            if (m_AdcDither != null)
            {
                // Dither is previewed from the requested mode and bandwidth, and only when a
                // dither object exists.
                AifDitherMode = m_AdcDither.PreviewDitherMode(aifConfig.DitherMode, aifConfig.IFBW);
            }

            m_currentIFBWInHz = aifConfig.IFBW;

            SetStepGain(aifConfig.IFGain);
            // The part of the requested gain the step gain did not supply; for example, a 10 dB
            // request with the step gain at 8 dB leaves 2 dB.
            m_IFGainAdjust = aifConfig.IFGain - m_AifStepGain.CurrentValueInDB;

            // In wide-max mode the IF filter is bypassed and the wide anti-alias filter is used.
            if (GetIFWideMaxEnabled(aifConfig.IFBW, aifConfig.IFWide, aifConfig.EMCTimeDomainMode))
            {
                IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass;
                AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide;
            }
            else
            {
                if (aifConfig.IFACPFilter)
                {
                    IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
                }
                else
                {
                    // The limit is inclusive: 30000 Hz selects Saw, 30001 Hz selects ModerateBW.
                    if (aifConfig.IFBW <= 30000.0)
                    {
                        IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw;
                    }
                    else
                    {
                        IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
                    }
                }

                // With video triggering, IQ_RBW gating or video period sync, a Saw chosen only
                // because of bandwidth is replaced by ModerateBW; an ACP-requested Saw is kept.
                if (aifConfig.TriggerSourceSetting == Agilent.Physics.TriggerSource.Video ||
                    aifConfig.GateTrigSource == Agilent.Physics.GateSource.IQ_RBW ||
                    aifConfig.PeriodTrigSyncSource == Agilent.Physics.PeriodTrigSyncSource.Video)
                {
                    // sweep trigger(video bandwidth) may conflict with multi-trigger mode
                    if ((IFFilter == AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw) &&
                        !aifConfig.IFACPFilter)
                    {
                        IFFilter = AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW;
                    }
                }

                // Every path that is not wide-max uses the narrow anti-alias filter.
                AntiAliasFilter = AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterNarrow;
            }
        }

        protected override void SetAifSignalRouteState()
        {
            // Starts as invalid so that any combination not matched below stays invalid.
            m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.AifSignalRouteInvalid;
            if (AifSignalRouteEnums.AntiAliasFilterSelectEnum.AAFilterWide == m_AntiAliasFilter)
            {
                // Swept AA filter, IFFilter must constrain to use PrefilterBypass
                if (AifSignalRouteEnums.IFFilterSelectEnum.IFFilterBypass == IFFilter &&
                    AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass == Prefilter)
                {
                    m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.WideBandDemod;
                }
            }
            else
            {
                // In the narrow case, ModerateBW maps to NarrowBandSwept4 and Saw maps to
                // NarrowBandSwept1; any other IF filter, such as Bypass, leaves the route invalid.
                if (AifSignalRouteEnums.IFFilterSelectEnum.IFFilterModerateBW == m_IFFilter)
                {
                    //in N9020B, NarrowBandSwept4 used for IFFilterModerateBW. In driver,
                    //we need to check IFFilter, in this case, not aifsignalroute for Filter4.
                    //In Brick memory design, we don't need to PSL to switch filter4

                    m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept4;
                }
                else if (AifSignalRouteEnums.IFFilterSelectEnum.IFFilterSaw == m_IFFilter)
                {
                    m_AifSignalRoute = AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept1;
                }
            }
        }
    }
}
