/*
 * Drives a bypass switch through the base switch class and, during Init, reads a status latch to
 * record whether the bypass path reports connected. Init maps Opened and Closed to the latch
 * values 0x0 and 0x3 according to SwitchLogic, which the constructor sets to Negative. It then
 * writes Opened and then Closed, reads the status, and leaves the switch Opened. BypassRouted
 * treats Opened as the routed state.
 */
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.RFModel;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.Interfaces10;

namespace HADS
{
	public class PreselectorBypassSwitch : BasicSwitch
	{
        private enum SwitchState : int
        {
            /// <summary>
            /// The value masks both status bits, so any nonzero overlap counts as connected: a
            /// status of 0x2 gives true.
            /// </summary>
            ByassConnected = 0x00000003, 
        }
		#region Data
		public Latch BypassStatus;
		private T2ClockDistribution m_Master10MHzClock;

        private bool m_PreselectorBypassConnected;
        #endregion // Data
		#region Constructors
		public PreselectorBypassSwitch()
		{
            m_PreselectorBypassConnected = false;
            SwitchLogic = SenseEnum.Negative;
		}
		#endregion

		#region Properties
        /// <summary>
        /// PreselectorBypass
        /// </summary>
        public bool PreselectorBypass
        {
            get
            {
                return m_PreselectorBypassConnected;
            }
        }

        public bool BypassRouted
        {
            get
            {
                bool bBypassRouted = false;
                // Opened means the bypass is routed; with negative logic that position writes
                // latch value 0x0.
                if (SwitchPosition == PositionEnum.Opened)
                {
                    bBypassRouted = true;
                }
                return bBypassRouted;
            }
        }
        #endregion // Properties
		#region Interface Methods
		public override void Bind(HardwareManager hdwMgr)
		{
			base.Bind(hdwMgr);
			BypassStatus.Bind(hdwMgr);
			m_Master10MHzClock = hdwMgr.GetHardware("T2ClockDistribution") as T2ClockDistribution;
		}

		public override void Init()
		{
			base.Init();
			// With negative logic Opened writes 0x0 and Closed writes 0x3; positive logic swaps
			// the two values.
			if (SwitchLogic == SenseEnum.Negative)
			{
				m_latchValueForOpened = 0x0;
				m_latchValueForClosed = 0x3;
			}
			else
			{
				m_latchValueForOpened = 0x3;
				m_latchValueForClosed = 0x0;
			}


			uint connectState = 0;

			m_sync = true;
            SwitchPosition = PositionEnum.Opened;
            SwitchPosition = PositionEnum.Closed;
    
			// Verify the Switch is properly closed
            BypassStatus.Get(ref connectState);
            if ((connectState & (uint)SwitchState.ByassConnected) != 0)
            {
                m_PreselectorBypassConnected = true;
            }
            else
			{
                m_PreselectorBypassConnected = false;
			}
            // The switch is left Opened, so BypassRouted is true after Init.
            SwitchPosition = PositionEnum.Opened;
			m_sync = false;
		}
		#endregion // Interface Methods
	}
}
