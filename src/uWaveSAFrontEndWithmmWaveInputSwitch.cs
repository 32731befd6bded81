/*
 * Extends the microwave front end with an mm-wave input switch that takes over the preamp switch
 * handling. Setting MixFreqBandRoute stores the route through SetMixFreqBandRoute and points the
 * switch at RF for HighBand. For any other band it reapplies the stored preamp route through the
 * overridden SetHBPreampSwitch, and GetHBPreampRoute reads the route back from the switch
 * position. Bind must run first, since the switch is found there.
 */
namespace HADS
{
	public class uWaveSAFrontEndWithmmWaveInputSwitch : uWaveSAFrontEnd
	{
		protected mmWaveInputSwitch m_mmWaveInputSwitch;

		public uWaveSAFrontEndWithmmWaveInputSwitch() { }

		public override MixFreqBandRouteSelectEnum MixFreqBandRoute
		{
			get
			{
				return base.MixFreqBandRoute;
			}

			set
			{
				SetMixFreqBandRoute(value);

				if (null != m_mmWaveInputSwitch)
				{
					if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.HighBand)
					{
						m_mmWaveInputSwitch.SwitchPosition = mmWaveInputSwitch.HiLowBandSwitchEnum.RF;
					}
				}

				if (m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.HighBand)
				{
					// Only Preamp and PreampBypass act; any other preamp route leaves the switch
					// as it was.
					switch (m_PreampRoute)
					{
						case FESignalRoute.PreampRouteSelectEnum.Preamp:
							{
								SetHBPreampSwitch(true);
								break;
							}
						case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
							{
								SetHBPreampSwitch(false);
								break;
							}
					}
				}
			}
		}

		public override void Bind(HardwareManager hdwMgr)
		{
			base.Bind(hdwMgr);
			m_mmWaveInputSwitch = hdwMgr.GetHardware("mmWaveInputSwitch") as mmWaveInputSwitch;
		}

		protected override void SetHBPreampSwitch(bool arg)
		{
			if (null != m_mmWaveInputSwitch)
			{
				if (arg == true)
				{
					m_mmWaveInputSwitch.SwitchPosition = mmWaveInputSwitch.HiLowBandSwitchEnum.mmWavePreamp;
				}
				else
				{
					m_mmWaveInputSwitch.SwitchPosition = mmWaveInputSwitch.HiLowBandSwitchEnum.mmWaveThru;
				}
			}
		}

		protected override FESignalRoute.PreampRouteSelectEnum GetHBPreampRoute()
		{
			// With no switch bound, the route reads as PreampBypass.
			FESignalRoute.PreampRouteSelectEnum route = FESignalRoute.PreampRouteSelectEnum.PreampBypass;

			if (null != m_mmWaveInputSwitch)
			{
				if (m_mmWaveInputSwitch.SwitchPosition == mmWaveInputSwitch.HiLowBandSwitchEnum.mmWavePreamp)
				{
					route = FESignalRoute.PreampRouteSelectEnum.Preamp;
				}
				else
				{
					route = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
				}
			}

			return route;
		}
	}
}
