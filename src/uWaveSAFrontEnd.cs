using System;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

using Agilent.Physics.Timing;

namespace HADS
{
	/// <summary>
	/// Microwave front end where the latch word also selects the microwave and external mixer
	/// bands.
	/// </summary>
	public class uWaveSAFrontEnd : RFSAFrontEnd
	{
		public uWaveSAFrontEnd() : base()
		{
		}

		/// <summary>
		/// MixFreqBandRoute - This property sets the mixer frequency band route.
		/// When the mixer frequency band is not the RF band, then there are also
		/// several control lines that need to be changed dependent upon the band.
		/// </summary>
		public override MixFreqBandRouteSelectEnum MixFreqBandRoute
		{
			get
			{
				if (ReadLatchValue && SwitchControlAllLatch != null && SwitchControlAllLatch.Bound)
				{
					uint rs = 0;
					SwitchControlAllLatch.Get(ref rs);
					// Any masked word that matches no band word, including the RF route words,
					// reads as RFBand0.
					rs = (rs & m_clearAttenBits);

					if (rs == Band1)
						m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand1;
					else if (rs == Band2)
						m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand2;
					else if (rs == Band3)
						m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand3;
					else if (rs == Band4)
						m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand4;
					else if (rs == ExtMixLoX1)
						m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.ExMxBandX1;
					else if (rs == ExtMixLoX2)
						m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.ExMxBandX2;
					else
						m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
				}
				return m_MixFreqBandRoute;
			}
			set
			{
				// The base setter writes the band latches and LO power; the RF switch and preamp
				// handling below then use the new band.
				base.MixFreqBandRoute = value;

				SetLowNoisePreampPath();
                if (m_RFSwitch != null)
                {
                    // The RF switch is closed for every band except RFBand0.
                    if (m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
                        m_RFSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    else
                        m_RFSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
				if (m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
				{
					switch(m_PreampRoute)
					{
						case FESignalRoute.PreampRouteSelectEnum.Preamp:
						{
							SetHBPreampSwitch(true);
							break;
						}
						case FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp:
						{
							SetHBPreampSwitch(true);
							break;
						}
						case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
						{
							SetHBPreampSwitch(false);
							break;
						}
						case FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp:
						{
							SetHBPreampSwitch(false);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Method to set hardware bounds
		/// </summary>
		/// <param name="hdwMgr">Agilent.Physics.HardwareManager</param>
		public override void Bind(HardwareManager hdwMgr)
		{
			base.Bind(hdwMgr);
            // Left null when there is no "RFSwitch" hardware of type BasicSwitch, and then switch
            // control is skipped.
            m_RFSwitch = hdwMgr.GetHardware("RFSwitch") as BasicSwitch;
		}

		/// <summary>
		/// This method gets the front end control latch setting for the specied eCal, preamp, and elec atten.
		/// </summary>
		/// <returns>UInt32</returns>
		public override UInt32 GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute, FESignalRoute.PreampRouteSelectEnum preampRoute, FESignalRoute.ElecAttenRouteSelectEnum eAttenRoute, MixFreqBandRouteSelectEnum mixBand)
		{
			uint returnValue = 0;

			if (mixBand == MixFreqBandRouteSelectEnum.RFBand0)
			{
				// Band 0 falls back to the RF route word; for other bands the band word replaces
				// the whole route.
				returnValue = base.GetFERouteLatchSetting (eCalRoute, preampRoute, eAttenRoute, mixBand);
			}
			else
			{
				switch(mixBand)
				{
					case MixFreqBandRouteSelectEnum.UWBand1:
					{
						returnValue = Band1;
						break;
					}
					case MixFreqBandRouteSelectEnum.UWBand2:
					{
						returnValue = Band2;
						break;
					}
					case MixFreqBandRouteSelectEnum.UWBand3:
					{
						returnValue = Band3;
						break;
					}
					case MixFreqBandRouteSelectEnum.UWBand4:
					{
						returnValue = Band4;
						break;
					}
					case MixFreqBandRouteSelectEnum.ExMxBandX1:
					{
						returnValue = ExtMixLoX1;
						break;
					}
					case MixFreqBandRouteSelectEnum.ExMxBandX2:
					{
						returnValue = ExtMixLoX2;
						break;
					}
				}
			}

			// A band with no case, for example a new enum value, yields 0.
			return returnValue;
		}

		/// <summary>
		/// This method gets the front end control latch setting to route the ecal, preamp 
		/// route, and elecAtten route selections to the hardware.
		/// </summary>
		/// <returns>UInt32</returns>
		protected override UInt32 GetFERouteLatchSetting()
		{
			UInt32 returnValue = 0;

			if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
			{
				// Calls the RF version so the attenuator value is still reapplied in band 0.
				returnValue = base.GetFERouteLatchSetting();
			}
			else
			{
				switch(m_MixFreqBandRoute)
				{
					case MixFreqBandRouteSelectEnum.UWBand1:
					{
						returnValue = Band1;
						break;
					}
					case MixFreqBandRouteSelectEnum.UWBand2:
					{
						returnValue = Band2;
						break;
					}
					case MixFreqBandRouteSelectEnum.UWBand3:
					{
						returnValue = Band3;
						break;
					}
					case MixFreqBandRouteSelectEnum.UWBand4:
					{
						returnValue = Band4;
						break;
					}
					case MixFreqBandRouteSelectEnum.ExMxBandX1:
					{
						returnValue = ExtMixLoX1;
						break;
					}
					case MixFreqBandRouteSelectEnum.ExMxBandX2:
					{
						returnValue = ExtMixLoX2;
						break;
					}
				}
			}
			return returnValue;
		}

		/// <summary>
		/// the following are constants to be used to set the
		/// band select values for 	the uWave Front End 
		/// hardware controller latch
		/// </summary> 
		protected static UInt32 Band1 = 0x0200;
		protected static UInt32 Band2 = 0x0A00;
		protected static UInt32 Band3 = 0x3200;
		protected static UInt32 Band4 = 0x3A00;
		/// <summary>
		/// The external mixer words differ from Band1 and Band2 by 0x1001.
		/// </summary>
		protected static UInt32 ExtMixLoX1 = 0x1201;
		protected static UInt32 ExtMixLoX2 = 0x1A01;

		protected BasicSwitch m_RFSwitch;
	}
}
