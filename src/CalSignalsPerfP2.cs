using System.Linq;
using Susie.ConfigRegMgmt;

namespace HADS
{
    /// <summary>
    /// CalSignalsPerfP2 implements P2's Cal signal components and logic that differ from other Spike 2 platforms
    /// </summary>
    public class CalSignalsPerfP2 : CalSignalsPerf
    {
        private AifSignalRoute m_WideBandAifSignalRoute;
        private SAAifSignalRoute m_AifSignalRoute;
        private Aif255CalSignalGenerator m_Aif255CalSignalGenerator;

        /// <summary>
        /// As in the base class, the 322 comb drive level is ignored on this variant.
        /// </summary>
        public override int Cal322CombDriveLevel { set { return; } get { return -1; } }

        /// <summary>
        /// Gets the current wideband AIF signal route if it is a 140 MHz route.
        /// </summary>
        protected Aif140SignalRoute Aif140SignalRoute
        {
            get
            {
                // Exactly one of the two typed views is non-null when the wideband route is a 140
                // or 255 route; both are null when it is neither or is absent.
                return m_WideBandAifSignalRoute as Aif140SignalRoute;
            }
        }

        /// <summary>
        /// Gets the current wideband AIF signal route if it is a 255 MHz route.
        /// </summary>
        protected Aif255SignalRoute Aif255SignalRoute
        {
            get
            {
                return m_WideBandAifSignalRoute as Aif255SignalRoute;
            }
        }

        /// <summary>
        /// Initialize modules.
        /// The MCU is booting, set the FPGA on Cal Enable and start the signal chain.
        /// The Tasks are copmleted as part of the RFMB physical driver Init function.
        /// </summary>
        public override void Init()
        {
            base.Init();
            Cal4800Switch0Latch.Set(0);
            // The second interconnect latch is present only on P2 and is cleared here after the
            // base class clears the rest.
            Cal4800Switch1Latch.Set(0);
        }

        /// <summary>
        /// Perform the hardware binding using the hardware mgr.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
            m_WideBandAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
            m_Aif255CalSignalGenerator = hwMgr.GetHardware("Aif255CalSignalGenerator") as Aif255CalSignalGenerator;
        }

        /// <summary>
        /// Turns 4.8 GHz Cal Off/On.
        /// </summary>
        /// <param name="state"></param>
        protected override void cal4800MHzCwControl(bool state)
        {
            if (state)
            {
                // Both interconnect latches go to 1 for the CW and back to 0 for the comb, so the
                // two 4.8 GHz sources take different paths.
                Cal4800Switch0Latch.Set(1); //Set interconnect switch
                Cal4800Switch1Latch.Set(1);
                Cal4800AmpPwrLatch.Set(1);
                Cal4800ForceALCOffLatch.Set(0);	// These turn on the 4.8 GHz CW output
                Cal4800ALCDriveLevel = Cal4800ALCDriveLevelTarget;
            }
            else
            {
                Cal4800ALCDriveLevel = 0;
                Cal4800ForceALCOffLatch.Set(1);	// These turn off the 4.8 GHz CW output
                Cal4800AmpPwrLatch.Set(0);
                Cal4800Switch0Latch.Set(0);
                Cal4800Switch1Latch.Set(0);
            }
            CalSwitchSettlingTimeInMilliSecs = 100;
        }

        /// <summary>
        /// Turn 4.8 GHz Comb Cal Off/On.
        /// </summary>
        /// <param name="state"></param>
        protected override void cal4800MHzCombControl(bool state)
        {
            if (state)
            {
                // The comb needs both interconnect latches at 0 in both branches, undoing any CW
                // routing left behind.
                Cal4800Switch0Latch.Set(0);     //POR default setting
                Cal4800Switch1Latch.Set(0);
                Cal4800CombAmpSwitchLatch.Set(1);
                Cal4800AmpPwrLatch.Set(1);	// HS CAL 4800 MHz COMB AMP - Turn on Pwr
                Cal4800ForceALCOffLatch.Set(0);
                Cal4800ALCDriveLevel = 4095;
            }
            else
            {
                Cal4800Switch0Latch.Set(0);     //POR default setting
                Cal4800Switch1Latch.Set(0);
                Cal4800ALCDriveLevel = 0;
                Cal4800ForceALCOffLatch.Set(1);
                Cal4800AmpPwrLatch.Set(0);
                Cal4800CombAmpSwitchLatch.Set(0);
            }
            CalSwitchSettlingTimeInMilliSecs = 100;
        }

        /// <summary>
        /// Turns WideBand step calibrator on/off.
        /// </summary>
        /// <param name="state"></param>
        protected override void calWideBandStepCalControl(bool state)
        {
            if (state)
            {
                //140MHz signal route
                if (this.Aif140SignalRoute != null)
                {
                    this.Aif140SignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalIFStepCal;
                    Cal50Or322SwitchLatch.Set(0);         //Cal50 closed
                }

                //255MHz signal route
                else if (this.Aif255SignalRoute != null)
                {
                    this.Aif255SignalRoute.RfCalibratorSource = Aif255CalibratorSources.StepGenerator;
                    this.Aif255SignalRoute.RfOutputSignalRoute = Aif255RfOutputSignalRoutes.CalibratorToRfOutput;
                    Cal50Or322SwitchLatch.Set(0);         //Cal50 closed
                }
            }
            else
            {
                
                //140MHz signal route
                if (this.Aif140SignalRoute != null)
                {
                    this.Aif140SignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
                }

                //255MHz signal route
                else if (this.Aif255SignalRoute != null)
                {
                    // For the 255 route, off means stopping the step generator while keeping the
                    // calibrator routed to the RF output, rather than rerouting it.
                    m_Aif255CalSignalGenerator.EnableStepGeneratorOutput(false);
                    this.Aif255SignalRoute.RfCalibratorSource = Aif255CalibratorSources.StepGenerator;
                    this.Aif255SignalRoute.RfOutputSignalRoute = Aif255RfOutputSignalRoutes.CalibratorToRfOutput;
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
            if (state)
            {
                if (m_AifSignalRoute != null)
                {
                    m_AifSignalRoute.AifCalOutput = AifSignalRouteEnums.CalOutputEnum.CalWidebandAlignment;
                    Cal50Or322SwitchLatch.Set(0);         //Cal50 closed
                }

                //140MHz signal route
                if (this.Aif140SignalRoute != null)
                {
                    this.Aif140SignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalPassThrough;
                }

                //255MHz signal route
                else if (this.Aif255SignalRoute != null)
                {
                    this.Aif255SignalRoute.RfOutputSignalRoute = Aif255RfOutputSignalRoutes.ExternalInputToRfOutput;
                }
            }
            else
            {
                if (m_AifSignalRoute != null)
                {
                    m_AifSignalRoute.AifCalOutput = AifSignalRouteEnums.CalOutputEnum.CalOff;
                }

                // The 140 route is preferred when both typed views exist; the 255 route is handled
                // only when the route is not a 140 route.
                if (this.Aif140SignalRoute != null)
                {
                    //140MHz signal route
                    this.Aif140SignalRoute.AifECalOutputRoute = WBAIFECalOutputEnum.ECalOff;
                }

                //255MHz signal route
                else if (this.Aif255SignalRoute != null)
                {
                    m_Aif255CalSignalGenerator.EnableStepGeneratorOutput(false);
                    this.Aif255SignalRoute.RfCalibratorSource = Aif255CalibratorSources.StepGenerator;
                    this.Aif255SignalRoute.RfOutputSignalRoute = Aif255RfOutputSignalRoutes.CalibratorToRfOutput;    //To ensure output disconnected.
                }
            }
        }

        /// <summary>
        /// Turns Toronado2 RF CW OSC calibrator on/off.
        /// </summary>
        /// <param name="state"></param>
        protected override void calWideBandCwControl(bool state)
        {
            if (state)
            {
                //255MHz signal route
                if (this.Aif255SignalRoute != null)
                {
                    this.Aif255SignalRoute.RfCalibratorSource = Aif255CalibratorSources.CwGenerator;
                    this.Aif255SignalRoute.RfOutputSignalRoute = Aif255RfOutputSignalRoutes.CalibratorToRfOutput;
                }
            }
            else
            {
                //255MHz signal route
                if (this.Aif255SignalRoute != null)
                {
                    // No settling time is set for the CW; the value from the previous cal change
                    // stays in effect.
                    m_Aif255CalSignalGenerator.EnableCwGeneratorOutput(false);
                    this.Aif255SignalRoute.RfCalibratorSource = Aif255CalibratorSources.CwGenerator;
                    this.Aif255SignalRoute.RfOutputSignalRoute = Aif255RfOutputSignalRoutes.CalibratorToRfOutput;    //To ensure output disconnected.

                }
            }
        }
 
 
    }
}
