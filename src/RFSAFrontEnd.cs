using System;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

using Agilent.Physics.Timing;

namespace HADS
{
	/// <summary>
	/// RF front end where all band 0 routing goes through one switch control latch word.
	/// </summary>
	public class RFSAFrontEnd : HADS.SAFrontEnd
	{
		public RFSAFrontEnd() : base()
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
                // The getter always reports RFBand0 and overwrites the stored band, so a band
                // written through the setter is lost on the next read.
                m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
				return m_MixFreqBandRoute;
			}
			set
			{
				SetMixFreqBandRoute(value);
			}
		}

        public override FESignalRoute.PreampRouteSelectEnum PreampRoute
        {
            get
            {
                // With a low noise route present, the result combines its route with the front end
                // preamp bit; otherwise the latch alone decides.
                if (m_lowNoiseSignalRoute != null)
                {
					FESignalRoute.PreampRouteSelectEnum feControlPreampRouteSelect = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
					LowNoiseSignalRoute.CurrentSignalRoute lnControlSignalRoute = m_lowNoiseSignalRoute.SignalRoute;
					if ((m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
						&& (SwitchControlAllLatch != null)
						&& (SwitchControlAllLatch.Bound))
					{
						// The front end latch only tells preamp from bypass, so the low noise
						// route is needed to tell the combined states apart.
						feControlPreampRouteSelect = ReadBand0PreampRoute();
						if ((lnControlSignalRoute == LowNoiseSignalRoute.CurrentSignalRoute.LowNoisePreamp)
							&& (feControlPreampRouteSelect == FESignalRoute.PreampRouteSelectEnum.Preamp))
						{
							m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp;   
						}
						else if ((lnControlSignalRoute == LowNoiseSignalRoute.CurrentSignalRoute.LowNoisePreamp)
							&& (feControlPreampRouteSelect == FESignalRoute.PreampRouteSelectEnum.PreampBypass))
						{
							m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp;   
						}
						else if (feControlPreampRouteSelect == FESignalRoute.PreampRouteSelectEnum.Preamp)
						{
							m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
						}
						else
						{
							m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
						}
					}
					else
					{
						// Off band 0 or without a bound latch, the reported route comes only from
						// the low noise route.
						switch(lnControlSignalRoute)
						{  
							case LowNoiseSignalRoute.CurrentSignalRoute.MaxSensitivity:
							{
								m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp;
								break;
							}
							case LowNoiseSignalRoute.CurrentSignalRoute.LowNoisePreamp:
							{
								m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp;
								break;
							}
							case LowNoiseSignalRoute.CurrentSignalRoute.HiBandPreamp:
							{
								m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
								break;
							}
							default:
							{
								m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
								break;
							}
						}
					}
                }
                else if (ReadLatchValue)
                {
					// When in "In Band 0", select the preamp bit based on the signal routing
					if ((m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
						&& (SwitchControlAllLatch != null)
						&& (SwitchControlAllLatch.Bound))
					{
						m_PreampRoute = ReadBand0PreampRoute();
					}
					else
					{
						m_PreampRoute = GetHBPreampRoute();
					}
                }
                // If neither a low noise route nor latch readback is available, the last cached
                // value is returned.
                return m_PreampRoute;
            }

            set
            {
                // m_sync forces a rewrite even when the value is unchanged, so the hardware can be
                // resynced to the cache.
                if (value != m_PreampRoute || m_sync)
                {
                    m_PreampRoute = value;
                    // Set the LNC path
                    SetLowNoisePreampPath();
                                        
                    // Off band 0 only the high band preamp switch is driven, and both preamp
                    // routes close it; in band 0 the route is carried by the control latch word.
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
                    else
                    {
                        SetFEControlLatches();
                    }
                }
            }
        }

        /// <summary>
        /// Reports Preamp only when the masked latch word equals RFPreamp exactly; any other word,
        /// including ECal or attenuator, reads as bypass.
        /// </summary>
        private FESignalRoute.PreampRouteSelectEnum ReadBand0PreampRoute()
        {
            FESignalRoute.PreampRouteSelectEnum val;
			uint rs = 0;
			uint latchValue = HADS.RFSAFrontEnd.RFPreamp;
			SwitchControlAllLatch.Get(ref rs);
			// Attenuator bits are masked off first so that the attenuator setting does not spoil
			// the route comparison.
			rs = (rs & m_clearAttenBits);
			if (rs == latchValue)
                val = FESignalRoute.PreampRouteSelectEnum.Preamp;
            else
                val = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
			return val;
        }

        public override FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
        {
            get
            {
				// Start with the control's value
				FESignalRoute.ElecAttenRouteSelectEnum feControlElecAttenRouteSelect = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
				// Without readback or a bound latch the cached value is returned unchanged.
				if (ReadLatchValue && SwitchControlAllLatch != null && SwitchControlAllLatch.Bound)
				{
					uint rs = 0;
					uint latchValue = HADS.RFSAFrontEnd.RFElecAtten;
					SwitchControlAllLatch.Get(ref rs);
					rs = (rs & m_clearAttenBits);
					if (rs == latchValue)
						feControlElecAttenRouteSelect = FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten;
					else
						feControlElecAttenRouteSelect = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
					// The cache is refreshed from hardware so later setters compare against the
					// real state.
					m_ElecAttenRoute = feControlElecAttenRouteSelect;
				}

                return m_ElecAttenRoute;
            }

            set
            {
                if (value != m_ElecAttenRoute || m_sync)
                {
                    m_ElecAttenRoute = value;
                    SetFEControlLatches();
                }
            }
        }


        public override FESignalRoute.ECalRouteSelectEnum ECalRoute
        {
            get
            {
				if (ReadLatchValue && SwitchControlAllLatch != null && SwitchControlAllLatch.Bound)
					{
						uint rs = 0;
						uint latchValue = HADS.RFSAFrontEnd.RFECal;
						SwitchControlAllLatch.Get(ref rs);
						rs = (rs & m_clearAttenBits);
						if (rs == latchValue)
							m_ECalRoute = FESignalRoute.ECalRouteSelectEnum.ECal;
						else
							m_ECalRoute = FESignalRoute.ECalRouteSelectEnum.FEInput;
					}
                return m_ECalRoute;
            }
            set
            {
                if (value != m_ECalRoute || m_sync)
                {
                    m_ECalRoute = value;
                    SetFEControlLatches();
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
			// The handler keeps the mixer bias DAC table in step when the MixerBias cal file row
			// is edited.
			BasicCalFile mixerBiasCalFile = AlignDataFactory.Instance.GetCalFile("MixerBias") as BasicCalFile;
			if (mixerBiasCalFile != null)
			{
				mixerBiasCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MixerBiasRowChanged);
			}
		}

		/// <summary>
		/// This method gets the front end control latch setting for the specied eCal, preamp, and elec atten.
		/// </summary>
		/// <returns>UInt32</returns>
		public override UInt32 GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute, FESignalRoute.PreampRouteSelectEnum preampRoute, FESignalRoute.ElecAttenRouteSelectEnum elecAttenRoute, MixFreqBandRouteSelectEnum mixBand)
		{
			uint returnValue;

			// Priority is ECal, then preamp, then attenuator, then bypass; e.g. ECal together with
			// Preamp yields RFECal. mixBand is ignored here.
			if (eCalRoute == FESignalRoute.ECalRouteSelectEnum.ECal)
				returnValue = RFECal;
			else if (preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp || preampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp)
				returnValue = RFPreamp;
			else if (elecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
				returnValue = RFElecAtten;
			else
				returnValue = RFBypass;
			return returnValue;
		}

		/// <summary>
		/// Private method to set the mixer frequency band routing of the front end.
		/// </summary>
		/// <param name="value">MixFreqBandRouteSelectEnum</param>
		protected void SetMixFreqBandRoute(MixFreqBandRouteSelectEnum value)
		{
			// The band is stored before the latches are written because SetFEControlLatches reads
			// m_MixFreqBandRoute.
			m_MixFreqBandRoute = value;
			SetFEControlLatches();
            SetLOPowerAndMixerBias(m_MixFreqBandRoute);
		}

		/// <summary>
		/// This method gets the front end control latch setting to route the ecal, preamp 
		/// route, and elecAtten route selections to the hardware.
		/// </summary>
		/// <returns>UInt32</returns>
		protected override UInt32 GetFERouteLatchSetting()
		{
			// Band 0 is always passed, so this class only ever produces RF route words.
			UInt32 returnValue = GetFERouteLatchSetting(m_ECalRoute, m_PreampRoute, m_ElecAttenRoute, MixFreqBandRouteSelectEnum.RFBand0);

			// Need to update the elecAtten setting here, because the Preamp route setting may cause the Preamp to be bypassed.
			if (m_ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal
				&& (m_PreampRoute != FESignalRoute.PreampRouteSelectEnum.Preamp && m_PreampRoute != FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp)
				&& m_ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
			{
				m_ElecAtten.CurrentValueInDB = m_ElecAttenValueInDB;
			}
			return returnValue;
		}

		/// <summary>
		/// This method determines of the feRoute setting is a electronic attenuator route
		/// </summary>
		/// <param name="feRoute"></param>
        /// <returns></returns>
        protected override bool IsElecAttenRoute(UInt32 feRoute)
        {
            return (feRoute == RFElecAtten);
        }

		/// <summary>
		/// defines the route latch value for the preamp path.
		/// </summary>
		protected static UInt32 RFPreamp = 0x2500;

		/// <summary>
		/// defines the route latch value for the electronic attenuation path.
		/// </summary>
		protected static UInt32 RFElecAtten = 0x2400;

		/// <summary>
		/// defines the route latch value for the eCal path.
		/// </summary>
		protected static UInt32 RFECal = 0x2401;

		/// <summary>
		/// defines the route latch value for the bypass path.
		/// </summary>
		protected static UInt32 RFBypass = 0x2602;
		
		/// <summary>
		/// This event handler is called when the the mixer biasing is changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void MixerBiasRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			// Cal file index 0 is skipped; index n maps to DAC table slot n-1, e.g. row 3 updates
			// slot 2.
			if (index > 0)
			{
				index--;
				double value = e.Value;
				// Indexes past the end of the table are dropped silently.
				if (index < m_mixerBiasDac.Length)
				{
					m_mixerBiasDac[index] = (int)value;

                    // The live DAC is written only when the edited slot matches the current band's
                    // enum value.
                    if ((int)this.MixFreqBandRoute == index && m_MixerBiasDac != null)
					{
						m_MixerBiasDac.CurrentDacValue = m_mixerBiasDac[index];
					}
				}
			}
		}
	}
}
