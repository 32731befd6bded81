using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace HADS
{
	/// <summary>
	/// Low band input bypass switch with status readback
	/// </summary>	
	public class InputSwitchBypass : BasicSwitch
	{
		// bypass switch
		// Dual relay input switch with routing inverter
		public Latch BypassStatus;
		/// <summary>
		/// Status bits 4 and 5 report relay positions A and B; both set together is counted as not
		/// connected.
		/// </summary>
		private const ulong SwitchStateA = 0x10;
		private const ulong SwitchStateB = 0x20;
		private const ulong SwitchNotConnected = 0x30;

		private FrontEndComponentHandler m_FrontEndComponentDelegate;
		private FECapabilitiesContainer m_FECapabilitiesContainer;
		private Boolean m_LowBandSwitchBypassConnected;


		public InputSwitchBypass()
			: base()
		{
			m_LowBandSwitchBypassConnected = false;
			// Negative logic: the switch is driven active-low.
			this.SwitchLogic = SenseEnum.Negative;
		}

		public override void Bind(HardwareManager hdwMgr)
		{
			base.Bind(hdwMgr);
			BypassStatus.Bind(hdwMgr);
			m_FECapabilitiesContainer = hdwMgr.GetHardware("FECapabilitiesContainer") as FECapabilitiesContainer;

			if (m_FECapabilitiesContainer != null)
			{
				m_FrontEndComponentDelegate = m_FECapabilitiesContainer.AddFrontEndCapability;
			}
		}

		public override void Init()
		{
			byte statusreg = 0;
			// The status is read before base.Init, which sets the switch, so it shows the relay as
			// found at power up.
			BypassStatus.Get(ref statusreg);

			base.Init();

            // 801-0026A02 (W1634, W1635)
            //	SwitchStateA: ClosedPositionON = 0x10
            //	SwitchStateB: OpenPositionON = 0x20
			//	Bit 4 indicates if BTB relay is in position A
			//	Bit 5 indicates if BTB relay is in position B

			if (((statusreg & SwitchStateA) != 0) &&
				((statusreg & SwitchStateB) != 0))
				m_LowBandSwitchBypassConnected = false;   // the latch was set up wrong (should be active-low)
			else if (((statusreg & SwitchStateA) != 0))
				m_LowBandSwitchBypassConnected = true;
			else if (((statusreg & SwitchStateB) != 0))
				m_LowBandSwitchBypassConnected = true;
			else
				m_LowBandSwitchBypassConnected = false;

			if (m_FrontEndComponentDelegate != null)
			{
				m_FrontEndComponentDelegate(FrontEndCapabilityEnum.LowBandSwitchBypass, m_LowBandSwitchBypassConnected);
			}
		}

		public Boolean LowBandSwitchBypass
		{
			get { return m_LowBandSwitchBypassConnected; }
		}

		public Boolean BypassRouted
		{
			get
			{
				Boolean bypassRouted = false;
				if (SwitchPosition == PositionEnum.Opened)//Using OpenPosition(false) as bypass switch 
				{
					bypassRouted = true;
				}
				return bypassRouted;
			}
		}

		/// <summary>
		/// Only bits 4-7 are checked; any set bit counts as valid, including the both-bits state
		/// that Init treats as not connected.
		/// </summary>
		public Boolean SwitchStateValid()
		{
			Boolean switchStateValid = true;
			uint statusreg = 0;
			// The register is read fresh on each call instead of using the value cached by Init.
			BypassStatus.Get(ref statusreg);

			statusreg &= 0x000000F0; //Looking at bits 4:7
			if (statusreg == 0)
			{
				//No bits set so switch not connected.
				switchStateValid = false;
			}
			return switchStateValid;
		}

		enum SwitchState { SwitchStateA = 0x10, SwitchStateB = 0x20, NotConnected = 0x30 };

	}
}
