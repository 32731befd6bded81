using Susie.ConfigRegMgmt;

namespace HADS
{
    /// <summary>
    /// Summary description for CalSignalP2.
    ///
    /// This is the specific P2 implementation of the CalSignals.
    /// This class combines the P2 cal boards and non-H/WBD splitter.
    ///
    /// There are 3 boards that are controlled in this class.
    /// 1) High Power Switch Board - This can switch 300MHz Comb and Source
    ///    Select Switch.
    ///    The High Power Switch Board will route the 300 Comb OR our 50MHz CWs
    ///    out the 322 MHz Comb connector NOT our 322 Comb! The caveman wants
    ///    his comb back!
    /// 2) The source select switch can be connected to the 322 MHz Comb, 300
    ///    MHz Comb, Ecal or external.
    ///    The 300MHz Source Select switch can be connected to either the 300 MHz
    ///    Comb, Ecal or external.
    /// 3) Noise, Ecal and Cal Switch Board - used to route EcalIn to cal path.
    /// 4) Noise, Ecal and Cal Board Source Switch Board - used to route noise diode,
    ///    cal source and external input signals to the cal path.
    ///
    /// </summary>
    public class CalSignalsP2 : CalSignals
    {
        /// <summary>
        /// The four hardware references below are resolved by name in Bind and may each be null on
        /// a given front end; every use is null-guarded, so a missing part is skipped silently
        /// rather than raising.
        /// </summary>
        private AlignmentSequenceGenerator m_alignmentSequenceGenerator;
        private BasicSwitch m_ECalSourceSwitch;
        private SAAifSignalRoute m_AifSignalRoute;
        private Aif140SignalRoute m_WBAIFSignalRoute;

        /// <summary>
        /// Perform the hardware binding using the hardware mgr.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // The "as" casts yield null when a named item is absent or of another type, which is
            // why no method here assumes any of these fields is set.
            m_alignmentSequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
            m_ECalSourceSwitch = hwMgr.GetHardware("ECalSourceSelectSwitch") as BasicSwitch;
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
            m_WBAIFSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as Aif140SignalRoute;

        }

        /// <summary>
        /// Turn 50MHz EcalControl Off/On.
        /// </summary>
        /// <param name="state"></param>
        protected virtual void cal50MHzCwECalControl(bool state)
        {
            if (state)
            {
                // All three switches must be present before any is moved, so a partial set leaves
                // every switch in its previous position instead of half-routing the ECal path.
                if ((m_ECalSwitch != null) && (m_ECalSourceSwitch != null) &&
                    (m_Cal322AmpSwitch != null))
                {
                    m_ECalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    m_ECalSourceSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    // The 322 amp switch stays opened in the on case too, so the 322 comb stays
                    // off this path while the 50 MHz CW is routed.
                    m_Cal322AmpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
                // The narrow and wideband AIF routes are set independently, so a unit with only
                // one of them still gets its cal output changed.
                if (m_AifSignalRoute != null)
                {
                    m_AifSignalRoute.AifCalOutput = AifSignalRouteEnums.CalOutputEnum.CalPassthrough;
                }
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalPassThrough;
                }
            }
            else
            {
                if ((m_ECalSwitch != null) && (m_ECalSourceSwitch != null) &&
                     (m_Cal322AmpSwitch != null))
                {
                    m_ECalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    m_ECalSourceSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    m_Cal322AmpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
                if (m_AifSignalRoute != null)
                {
                    m_AifSignalRoute.AifCalOutput = AifSignalRouteEnums.CalOutputEnum.CalOff;
                }

                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
                }
            }

            //Cal50 does not have a Cal50Or322SwitchLatch.
            //So no need to set the source select.

            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Turns 322 Comb EcalControl On/Off.
        /// </summary>
        /// <param name="state"></param>
        protected override void cal322MHzCombECalControl(bool state)
        {
            // The on branch programs the sequence type before enabling it, so the generator never
            // starts with a previously selected sequence.
            if (state)
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.AlignmentSequence =
                        AlignmentSequenceGenerator.AlignmentSequenceTypes.DefaultAlignmentSeq;
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }

                // The ECal source switch is checked here but left untouched; only the ECal and 322
                // amp switches move in this path.
                if ((m_ECalSwitch != null) && (m_ECalSourceSwitch != null) &&
                    (m_Cal322AmpSwitch != null))
                {
                    m_ECalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    m_Cal322AmpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                }

                // A drive level of 2048 turns the 322 comb on and 0 turns it off; the same pair is
                // used in every 322 comb method.
                Cal322CombDriveLevel = 2048;

                if (m_AifSignalRoute != null)
                {
                    m_AifSignalRoute.AifCalOutput = AifSignalRouteEnums.CalOutputEnum.CalPassthrough;
                }
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalPassThrough;
                }
            }
            else
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }

                if ((m_ECalSwitch != null) && (m_ECalSourceSwitch != null) &&
                    (m_Cal322AmpSwitch != null))
                {
                    m_ECalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    m_Cal322AmpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
                Cal322CombDriveLevel = 0;

                if (m_AifSignalRoute != null)
                {
                    m_AifSignalRoute.AifCalOutput = AifSignalRouteEnums.CalOutputEnum.CalOff;
                }

                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
                }
            }

            // Callers wait this many milliseconds after the change before measuring.
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Turn on/off 322 Comb for Align.
        /// </summary>
        /// <param name="state"></param>
        protected override void cal322MHzCombForAlignControl(bool state)
        {
            // Unlike the ECal variant, the sequence type is not set here, so the generator runs
            // whatever sequence was last selected.
            if (state)
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = true;
                }

                if ((m_ECalSwitch != null) && (m_ECalSourceSwitch != null) &&
                    (m_Cal322AmpSwitch != null))
                {
                    m_ECalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    m_Cal322AmpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                }

                Cal322CombDriveLevel = 2048;

                if (m_AifSignalRoute != null)
                {
                    m_AifSignalRoute.AifCalOutput = AifSignalRouteEnums.CalOutputEnum.CalPassthrough;
                }
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalPassThrough;
                }
            }
            else
            {
                if (m_alignmentSequenceGenerator != null)
                {
                    m_alignmentSequenceGenerator.EnableAlignmentSequence = false;
                }

                if ((m_ECalSwitch != null) && (m_ECalSourceSwitch != null) &&
                    (m_Cal322AmpSwitch != null))
                {
                    m_ECalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    m_Cal322AmpSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }

                Cal322CombDriveLevel = 0;

                if (m_AifSignalRoute != null)
                {
                    m_AifSignalRoute.AifCalOutput = AifSignalRouteEnums.CalOutputEnum.CalOff;
                }

                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
                }

            }
            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Turns WideBand step calibrator on/off.
        /// </summary>
        /// <param name="state"></param>
        protected override void calWideBandStepCalControl(bool state)
        {
            // Only the wideband route is touched; without a wideband route this call changes
            // nothing but the settling time.
            if (state)
            {
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalIFStepCal;
                }
            }
            else
            {
                if (m_WBAIFSignalRoute != null)
                {
                    m_WBAIFSignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
                }
            }

            CalSwitchSettlingTimeInMilliSecs = 8;
        }

        /// <summary>
        /// Turns Toronado2 RF step calibrator on/off.
        /// </summary>
        /// <param name="state"></param>
        protected override void calToronado2StepCalControl(bool state)
        {
            // No settling time is assigned here, so the value left by the previous cal signal
            // change stays in effect.
            if (state)
            {
                if (m_AifSignalRoute != null)
                {
                    m_AifSignalRoute.AifCalOutput = AifSignalRouteEnums.CalOutputEnum.CalWidebandAlignment;
                    // The latch is only set when the AIF route exists, and it is not restored in
                    // the off branch.
                    Cal50Or322SwitchLatch.Set(0);         //Cal50 closed
                }
            }
            else
            {
                if (m_AifSignalRoute != null)
                {
                    m_AifSignalRoute.AifCalOutput = AifSignalRouteEnums.CalOutputEnum.CalOff;
                }
            }
        }
    }
}
