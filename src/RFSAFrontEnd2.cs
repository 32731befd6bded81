using System;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.HWControl;

namespace HADS
{
	/// <summary>
	/// RF front end with a second switch latch that carries the same route word as the first.
	/// </summary>
	public class RFSAFrontEnd2 : HADS.SAFrontEnd
	{
		public RFSAFrontEnd2() : base()
		{
		}

		/// <summary>
		/// Private method to determine is the LO is being generated internally or externally
		/// </summary>
		/// <param name="mixingRoute">MixFreqBandRouteSelectEnum</param>
		/// <returns>bool</returns>
		private bool InternalMixing(MixFreqBandRouteSelectEnum mixingRoute)
		{
			// Returns false for the external mixer bands.
			return (!HADS.ExternalMixLo.IsExtMixBand(mixingRoute));
		}


		/// <summary>
		/// MixFreqBandRoute - This property sets the mixer frequency band route.
		/// When the mixer frequency band is not the RF band, then there are also
		/// several control lines that need to be changed dependent upon the band.
		/// Setting this property up with a different band may entail a multiple
		/// prefixed settling times including sweep filter, front end switches, 
		/// and LO power. The method is careful about the actual setting 
		/// of the hardware because when transition LO power from external to internal
		/// it must be set so that the front end path selection is not received inadvertently
		/// </summary>
		public override MixFreqBandRouteSelectEnum MixFreqBandRoute
		{
			get
			{
				return m_MixFreqBandRoute;
			}
			set
			{
				MixFreqBandRouteSelectEnum oldMixFreqBand = m_MixFreqBandRoute;
				
				// The band is stored first because the helpers below read m_MixFreqBandRoute.
				m_MixFreqBandRoute = value;

				// Determine if the LO Power is switching from Internal to External mix
				m_SettleLOPowerPriorToChangingFERoute = !InternalMixing(m_MixFreqBandRoute) && InternalMixing(oldMixFreqBand);
				// Determine if the LO Power is switching from External to Internal mix
				m_SetFERoutePriorToChangingLOPower = InternalMixing(m_MixFreqBandRoute) && !InternalMixing(oldMixFreqBand);

				// This flag also makes SetLO2SweptPowerControlDac ask the DAC to settle during the
				// call.
				if (m_SettleLOPowerPriorToChangingFERoute == true)
				{
					SetLOPowerAndMixerBias(m_MixFreqBandRoute);
					SetFEControlLatches();	
				}
				else if (m_SetFERoutePriorToChangingLOPower == true)
				{
					// Going from external to internal mixing, the route is switched first and the
					// second latch settles in place before LO power changes.
					SettleInline = true;	// coordinate the settling between this and base class
					SetFEControlLatches();
					SettleInline = false;

					// Whatever the order, both the latches and the LO power end up written.
					SetLOPowerAndMixerBias(m_MixFreqBandRoute);
				}
				else
				{
					SetFEControlLatches();
					SetLOPowerAndMixerBias(m_MixFreqBandRoute);
				}
			}
		}

		protected override void SetLO2SweptPowerControlDac(int dacSetting)
		{
			if (m_LO2SweptPowerControlDac != null)
			{
				// The second argument is true only while changing from internal to external
				// mixing.
				m_LO2SweptPowerControlDac.SetCurrentDacValue(dacSetting, m_SettleLOPowerPriorToChangingFERoute);
			}
		}

		private bool SettleInline
		{
			get { return m_SettleInline; }
			set { m_SettleInline = value; }
		}

        public override FESignalRoute.PreampRouteSelectEnum PreampRoute
        {
            get
            {
                if (ReadLatchValue)
                {
					// When in "In Band 0", select the preamp bit based on the signal routing
					if ((m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
						&& (SwitchControlAllLatch != null)
						&& (SwitchControlAllLatch.Bound))
					{
						uint rs = 0;
						uint latchValue = HADS.RFSAFrontEnd2.RFPreamp;
						SwitchControlAllLatch.Get(ref rs);
						rs = (rs & m_clearAttenBits);
						// Only an exact match with RFPreamp reads as Preamp, so the combined
						// preamp states can never be read back from this class.
						if (rs == latchValue)
							m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.Preamp;
						else
							m_PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
                    }
					else
					{
						m_PreampRoute = GetHBPreampRoute();
					}

                }
                return m_PreampRoute;
            }

            set
            {
                if (value != m_PreampRoute || m_sync)
                {
                    m_PreampRoute = value;
                    // Set the LNC path
                    SetLowNoisePreampPath();

                    if (m_MixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
                    {
                        // LowNoiseAndFrontEndPreamp and LowNoisePreamp have no case here, so off
                        // band 0 they leave the high band switch as it was.
                        switch(m_PreampRoute)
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
                    else
                    {
                        SetFEControlLatches();
                    }
                }
            }
        }

        public override FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
        {
            get
            {
				// Start with the control's value
				if (ReadLatchValue && SwitchControlAllLatch != null && SwitchControlAllLatch.Bound)
					{
						uint rs = 0;
						uint latchValue = HADS.RFSAFrontEnd2.RFElecAtten;
						SwitchControlAllLatch.Get(ref rs);
						rs = (rs & m_clearAttenBits);
						if (rs == latchValue)
							m_ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten;
						else
							m_ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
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
						uint latchValue = HADS.RFSAFrontEnd2.RFECal;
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
		/// Must be assigned before Bind, which calls Bind on it with no null check.
		/// </summary>
		public Latch SwitchControl2AllLatch;

		/// <summary>
		/// Method to set hardware bounds
		/// </summary>
		/// <param name="hdwMgr">Agilent.Physics.HardwareManager</param>
		public override void Bind(HardwareManager hdwMgr)
		{
			base.Bind(hdwMgr);
			SwitchControl2AllLatch.Bind(hdwMgr);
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
		public override UInt32 GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute, FESignalRoute.PreampRouteSelectEnum preampRoute, FESignalRoute.ElecAttenRouteSelectEnum eAttenRoute, MixFreqBandRouteSelectEnum mixBand)
		{
			uint returnValue;

			if (eCalRoute == FESignalRoute.ECalRouteSelectEnum.ECal)
				returnValue = RFECal;
			else if (preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp || preampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp)
				returnValue = RFPreamp;
			else if (eAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
				returnValue = RFElecAtten;
			else
				returnValue = RFBypass;
			return returnValue;
		}

		/// <summary>
		/// This method gets the front end control latch setting to route the ecal, preamp 
		/// route, and elecAtten route selections to the hardware.
		/// </summary>
		/// <returns>UInt32</returns>
		protected override UInt32 GetFERouteLatchSetting()
		{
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
		/// Uses the same priority as GetFERouteLatchSetting but always reapplies the attenuator
		/// value whenever the attenuator route wins.
		/// </summary>
		protected virtual UInt32 GetFERouteShiftRegisterLatchSetting()
		{
			UInt32 returnValue;

			if (m_ECalRoute == FESignalRoute.ECalRouteSelectEnum.ECal)
				returnValue = RFECal;
			else if (m_PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp || m_PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp)
				returnValue = RFPreamp;
			else if (m_ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
			{
				returnValue = RFElecAtten;
				m_ElecAtten.CurrentValueInDB = m_ElecAttenValueInDB;
			}
			else
				returnValue = RFBypass;
			return returnValue;

		}

        /// <summary>
        /// Method to set up the front end control latches
        /// </summary>
        protected override void SetFEControlLatches()
        {
            // The first latch is written by the base class; this adds the second one.
            base.SetFEControlLatches();

			// The route word is built before the comparison so that the attenuator value is
			// reapplied even when the word has not changed.
			uint feRouteRF2 = GetFERouteShiftRegisterLatchSetting();

			// The second latch is written only in band 0 and only when the word differs, so
			// repeated calls add no bus traffic or settling.
			if ((m_FeRouteRF2 != feRouteRF2) && (SwitchControl2AllLatch != null && SwitchControl2AllLatch.Bound && m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0))
			{
				SwitchControl2AllLatch.Set(feRouteRF2);
				
				if (SettleInline)
				{
					// The milliseconds are converted to seconds, e.g. 999 ms gives 0.999 s.
					Agilent.Physics.Timing.SystemTimer.Tarry(m_settlingTimeInMilliSecs / 1000.0);
				}
				else if (m_settlingTimeInMilliSecs > 0)
				{
					// The milliseconds are converted to microseconds, e.g. 5 ms queues 5000 us.
					// The queued wait is skipped when the time is zero or below.
					HADS.HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint) (m_settlingTimeInMilliSecs * 1000));
				}

				// The cache is updated only after a write, so a skipped write makes the next call
				// try again.
				m_FeRouteRF2 = feRouteRF2;
			}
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
		protected static UInt32 RFPreamp = 0x0500;

		/// <summary>
		/// defines the route latch value for the electronic attenuation path.
		/// </summary>
		protected static UInt32 RFElecAtten = 0x0400;

		/// <summary>
		/// defines the route latch value for the eCal path.
		/// </summary>
		protected static UInt32 RFECal = 0x0401;

		/// <summary>
		/// defines the route latch value for the bypass path.
		/// </summary>
		protected static UInt32 RFBypass = 0x0602;

		private bool m_SetFERoutePriorToChangingLOPower = false;
		private bool m_SettleLOPowerPriorToChangingFERoute = false;
		private bool m_SettleInline = false;
		/// <summary>
		/// This stores the control second RF Routing control value.  Used to optimize communications.
		/// </summary>
		protected uint m_FeRouteRF2;
		
		/// <summary>
		/// This event handler is called when the the mixer biasing is changed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void MixerBiasRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Same mapping as in RFSAFrontEnd: row n updates slot n-1 and row 0 is ignored.
			int index = e.Index;
			if (index > 0)
			{
				index--;
				double value = e.Value;
				if (index < m_mixerBiasDac.Length)
				{
					m_mixerBiasDac[index] = (int)value;

                    if ((int)this.MixFreqBandRoute == index && m_MixerBiasDac != null)
					{
						m_MixerBiasDac.CurrentDacValue = m_mixerBiasDac[index];
					}
				}
			}
		}
	}
}
