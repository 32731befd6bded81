using System;

namespace HADS
{
    /// <summary>
    /// WidebandPreselectorBypassSwitchControl
    /// </summary>
    public class WidebandPreselectorBypassSwitchControl : BasicSwitch
    {

        //
        // Enums
        //

        private enum WidebandSwitchControl
        {
            Preselector = 0,
            PreselectorBypass = 1,
            Preselector500MHz = 2,
            PreselectorBypass500MHz = 3
        }

        /// <summary>
        /// Used as a mask: any of the two low status bits counts as a bypass connection.
        /// </summary>
        private enum SwitchState
        {
            ByassConnected = 3
        }

        //
        // Members
        //

        // Latch Objects
        public Latch BypassStatus;


        // Custom members
        private T2ClockDistribution m_Master10MHzClock;
        private Boolean m_PreselectorBypassConnected;
        private Boolean m_500MHzFilterRouted = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public WidebandPreselectorBypassSwitchControl()
            : base()
        {
            m_PreselectorBypassConnected = false;
            // Negative sense: the base class maps Opened and Closed to the inverted latch levels.
            base.SwitchLogic = BasicSwitch.SenseEnum.Negative;
        }

        //
        // Custom public interface
        //

        /// <summary>
        /// Is the preselector bypass path connected?
        /// </summary>
        public Boolean PreselectorBypass
        {
            get { return this.m_PreselectorBypassConnected; }
        }

        /// <summary>
        /// Is the bypass path routed (switch opened)?
        /// </summary>
        public Boolean BypassRouted
        {
            get
            {
                Boolean isBypassRouted = false;
                // True means the switch is Opened, which this class treats as the bypass being
                // routed.
                if (base.SwitchPosition == BasicSwitch.PositionEnum.Opened)
                    isBypassRouted = true;
                return isBypassRouted;
            }

        }

        /// <summary>
        /// Gets and sets whether the 500 MHz filter is routed
        /// </summary>
        public Boolean WidebandFilterRouted
        {
            get
            {
                return this.m_500MHzFilterRouted;
            }
            set
            {
                this.m_500MHzFilterRouted = value;
            }
        }

        /// <summary>
        /// Binds references to hardware objects, which were stored in member variables
        /// </summary>
        public override void Bind(HardwareManager hdwMgr)
        {
            base.Bind(hdwMgr);

            this.BypassStatus.Bind(hdwMgr);
            
            this.m_Master10MHzClock = hdwMgr.GetHardware("T2ClockDistribution") as T2ClockDistribution;
        }



        /// <summary>
        /// Init
        /// </summary>
        public override void Init()
        {
            base.Init();

            uint bypassStatus = 0;

            // m_sync makes SetSwitchPosition drive the hardware even when the position already
            // matches. The Open-then-Close sequence therefore really toggles the switch before the
            // status is read.
            this.m_sync = true;
            this.SwitchPosition = PositionEnum.Opened;
            this.SwitchPosition = PositionEnum.Closed;

            // Do we have bypass connection? 
            BypassStatus.Get(ref bypassStatus);
            if ((bypassStatus & (uint)SwitchState.ByassConnected) != 0)
                this.m_PreselectorBypassConnected = true;
            else
                this.m_PreselectorBypassConnected = false;

            // Set switch to open 
            this.SwitchPosition = PositionEnum.Opened;

            this.m_sync = false;
        }

        /// <summary>
        /// Sets the switch to the position indicated by the argument.
        /// </summary>
        /// <param name="arg"></param>
        /// <param name="settleNow"></param>
        public override void SetSwitchPosition(PositionEnum arg, Boolean settleNow)
        {
            if (this.m_ValidHardware)
            {
                // A locked latch silently ignores the request.
                if (this.SwitchLatch.Lock)
                    return;

                PositionEnum val = base.SwitchPosition;

                // Repeated requests for the current position are skipped unless Init is forcing a
                // sync.
                if (arg == val && !m_sync)
                    return;

                if (arg == PositionEnum.Opened)
                {
                    this.Open(settleNow);
                }
                else
                {
                    this.Close(settleNow);
                }
            }
        }
   
    }  // end class WidebandPreselectorBypassSwitchControl
}  // end namespace
