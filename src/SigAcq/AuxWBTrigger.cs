using System;

using Agilent.Physics;
using Agilent.Physics.Timing;
using Keysight.Physics.Hardware;
using Keysight.Physics.IVIDriverAdapter;

namespace HADS.SigAcq
{
    public class AuxWBDIFTrigger : LogicalMeasHW
    {
		protected AuxWBDIFReceiver m_AuxWBDIFReceiver;
        protected AuxWBAifTriggerRoute m_AuxWBAifTriggerRoute;
		protected ToronadoTrigger m_ToronadoTrigger;
		protected bool m_ValidHardware = false;

        #region Limits
        // trigger delay constraints
        // code assumes min. <= 0.0 <= max
        public double DelayMinSecs
        {
            get
            {
                double rslt = 0.0;

                if (m_AuxWBDIFReceiver != null && m_AuxWBDIFReceiver.ValidHardware)
                {
                    // The limit is one sample period at the maximum interleaving rate, scaled by
                    // 1e9. The fallback of -312.5e-3 is used until a valid receiver is bound, and
                    // it keeps min <= 0 <= max.
                    rslt = -1.0e9 / m_AuxWBDIFReceiver.DriverAdapter.MaxInterleavingSampleRate;
                }
                else
                {
                    rslt = -312.5e-3;
                }

                return rslt;
            }
        }

        public double DelayMaxSecs
        {
            get
            {
                double rslt = 0.0;

                if (m_AuxWBDIFReceiver != null && m_AuxWBDIFReceiver.ValidHardware)
                {
                    rslt = 1.0e9 / m_AuxWBDIFReceiver.DriverAdapter.MaxInterleavingSampleRate;
                }
                else
                {
                    rslt = 312.5e-3;
                }

                return rslt;
            }
        }

        // min level constraints ensure |trigger level| >= 0
        public double ExtLevelMin{ get{ return -5.0;} }
        public double ExtLevelMax{ get{ return 5.0;} }

        public double LevelMin{ get{ return -100.0;} }
        public double LevelMax{ get{ return 12.0;} }

        public double HoldoffMinSecs { get { return 0; } }
        public double HoldoffMaxSecs
        {
            get
            {
                double rslt = 0.0;

                if (m_AuxWBDIFReceiver != null && m_AuxWBDIFReceiver.ValidHardware)
                {
                    // Just under 4e9 sample periods at the maximum interleaving rate. The fallback
                    // of 1249.99999968750e-3 is used when no valid receiver is bound.
                    rslt = 3.999999999e9 / m_AuxWBDIFReceiver.DriverAdapter.MaxInterleavingSampleRate;
                }
                else
                {
                    rslt = 1249.99999968750e-3;
                }

                return rslt;
            }
        }
        #endregion

        #region Constants
		// the 'generic' trigger level means -10 dBm IF level - i.e. -50 dBm input
		private const double m_levelRatioDefault = 0.5; // 'generic' trigger level for EXT input
        // identifying input and settled ports should match backus LoDsp setup code
        private const int m_inputPort = 1;
        private const int m_settledPort = 2;
        #endregion

        public virtual bool ValidHardware { get { return m_ValidHardware; } }

        /// <summary>
        /// The Toronado trigger is looked up only here. ReBind refreshes the receiver and route but
        /// leaves m_ToronadoTrigger as it is.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Cleared on every bind. It stays false until Init finds all three parts present and
            // valid.
            m_ValidHardware = false;
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
            ReBind(hwMgr);
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
                    m_AuxWBDIFReceiver = hwMgr.GetHardware("AuxWBDIFReceiver") as AuxWBDIFReceiver;
                    m_AuxWBAifTriggerRoute = hwMgr.GetHardware("AuxWideBandAifTriggerRoute") as AuxWBAifTriggerRoute;
            // This always returns false, even when both lookups succeed.
            return false;
        }

        public override void Init()
        {
            // Init only ever sets the flag to true. A later failure does not clear it; only Bind
            // does.
            if (m_AuxWBDIFReceiver != null && m_AuxWBDIFReceiver.ValidHardware &&
				m_ToronadoTrigger != null && m_ToronadoTrigger.ValidHardware &&
                m_AuxWBAifTriggerRoute != null && m_AuxWBAifTriggerRoute.ValidHardware)
            {
                 m_ValidHardware = true;
            }
        }

        // The following functions are derived from Impulse50MHzATrigger
        // They are re-vectored here to use the AuxWB receiver.
        public virtual bool SetupTrigger(SacqTriggerConfig trigConfig, AbortHandler abortHandle)
        {
			bool retvalue = true;

			// When the hardware is not valid, nothing is configured and false is returned without
			// throwing.
			if (ValidHardware)
			{
				switch (trigConfig.TriggerType)
				{
					case TriggerSource.INTERNALSWEEP:
						if (trigConfig.InternalFreeRun)
						{
							// Free run uses the receiver's own auto source. The software trigger
							// is fired later in ArmTrigger.
							trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.AuxWBDIF;
							ConfigureInternalAutoTrigger(trigConfig);
							retvalue = true;
						}
						else
						{
							trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
							ConfigureIntSwpToExternalTriggerPort(trigConfig);
                            // In this case the result comes from the Toronado setup. Every other
                            // source returns true.
                            retvalue = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
						}
						break;
					case TriggerSource.EXTERNAL:
						trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.AuxWBDIF;
						ConfigureExternalTriggerToExternalTriggerPort(trigConfig, false);
						retvalue = true;
						break;

					case TriggerSource.IFMAGNITUDE:
						trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.AuxWBDIF;
						ConfigureIFMagTrigger(trigConfig);
						retvalue = true;
						break;

                    // Card cage triggers do not set TriggerControlRoute, so whatever route the
                    // config already holds is kept. That route decides holdoff handling and the
                    // later arm and verify paths.
                    case TriggerSource.EXSS:
                    case TriggerSource.EXSL:
                        ConfigureCardCageTriggerToExternalTriggerPort(trigConfig);
						retvalue = true;
						break;

                    default:
						// Any other source throws, but only when the hardware is valid.
						throw new InvalidOperationException("Invalid trigger type");
				}
            }
            else
                retvalue = false;

			return retvalue;
        }

        /// <returns>the setting to write to hardware or use in the alignment calculation</returns>
        public UInt32 GetLoDitherAlignmentDelayValue()
        {
            return m_AuxWBDIFReceiver.DriverAdapter.LODitherAlignmentDelay;
        }

        /// <summary>
        /// this delay value is the setting  
        /// </summary>
        public uint LoDitherTriggerDelaySetting
        {
            get
            {
         		return m_AuxWBDIFReceiver.DriverAdapter.LODitherTriggerTDiff;
 
            }
        }

        protected void ConfigureInternalAutoTrigger(SacqTriggerConfig trigConfig)
        {
            if (m_AuxWBDIFReceiver != null)
            {
                m_AuxWBDIFReceiver.DriverAdapter.TriggerDelay = 0.0;
                m_AuxWBDIFReceiver.DriverAdapter.TriggerSourceAuto();
            }

            if (m_AuxWBAifTriggerRoute != null)
                m_AuxWBAifTriggerRoute.SetupInternalTrigger(m_settledPort, trigConfig);
        }
        protected void ConfigureIntSwpToDefaultIOPort(SacqTriggerConfig trigConfig)
        {
            if (m_AuxWBDIFReceiver != null)
            {
                m_AuxWBDIFReceiver.DriverAdapter.TriggerSourceExternal(m_inputPort, -1, m_levelRatioDefault, TriggerSlopeEnum.Negative);
                ConfigureTriggerDelayHoldoffAndGlitchMask(trigConfig, false);
            }

            if (m_AuxWBAifTriggerRoute != null)
                m_AuxWBAifTriggerRoute.SetupIntSwpToIOPortIn(m_inputPort, -1, trigConfig);
        }
        protected void ConfigureIntSwpToExternalTriggerPort(SacqTriggerConfig trigConfig)
        {
            if (m_AuxWBDIFReceiver != null)
            {
                // Port 0 is used with the default level ratio on a positive slope. The matching
                // method for the default IO port uses m_inputPort with a negative slope.
                m_AuxWBDIFReceiver.DriverAdapter.TriggerSourceExternal(0, -1, m_levelRatioDefault, TriggerSlopeEnum.Positive);
                ConfigureTriggerDelayHoldoffAndGlitchMask(trigConfig, false);
            }

            if (m_AuxWBAifTriggerRoute != null)
                m_AuxWBAifTriggerRoute.SetupIntSwpToExtTriggerIn(-1, trigConfig);
		}

        protected void ConfigureCardCageTriggerToExternalTriggerPort(SacqTriggerConfig trigConfig)
        {
            if (m_AuxWBDIFReceiver != null)
            {
                m_AuxWBDIFReceiver.DriverAdapter.TriggerSourceExternal(0, -1, m_levelRatioDefault, TriggerSlopeEnum.Positive);
                ConfigureTriggerDelayHoldoffAndGlitchMask(trigConfig, false);
            }

            if (m_AuxWBAifTriggerRoute != null)
                m_AuxWBAifTriggerRoute.SetupCardCageTriggerToExtTriggerIn(-1, trigConfig.CurrentCardCageTrigger);
        }

		protected void ConfigureIFMagTrigger(SacqTriggerConfig trigConfig)
		{
            if (m_AuxWBDIFReceiver != null)
			{
                // trigger mag and trigger slope settings overlap. Therefore, separate trigger slope from mag as follows
				double levelRatio = Math.Pow(10.0, (trigConfig.TriggerLevel - 10.0)/20.0) / trigConfig.ReceiverALevelCompensation; // IF level at ADC
                TriggerSlopeEnum slope = TriggerSlopeEnum.Positive;
                if (trigConfig.TriggerSlopeInvert)
				{
					slope = TriggerSlopeEnum.Negative;
				}
                m_AuxWBDIFReceiver.DriverAdapter.TriggerSourceIFMag(m_settledPort, levelRatio, slope);
                ConfigureTriggerDelayHoldoffAndGlitchMask(trigConfig, true);
			}

            if (m_AuxWBAifTriggerRoute != null)
                m_AuxWBAifTriggerRoute.SetupInternalTrigger(m_settledPort, trigConfig);
        }

        protected void ConfigureExternalTriggerToExternalTriggerPort(SacqTriggerConfig trigConfig, 
                                                                     bool useDefaultTriggerLevel)
        {
            if (m_AuxWBDIFReceiver != null)
			{
				// Since using the rear panel EXT input here, the trigger slope needs defining from both types
                TriggerSlopeEnum slope = TriggerSlopeEnum.Positive;
                if (trigConfig.TriggerSlopeInvert)
				{
					slope = TriggerSlopeEnum.Negative;
				}

				// manual choice in the config level, default if doing cal.
			    double triggerLevel = trigConfig.TriggerLevel;
				if (useDefaultTriggerLevel)
				{
					// In calibration the default ratio of 0.5 replaces the configured level.
					triggerLevel = m_levelRatioDefault;
				}
                m_AuxWBDIFReceiver.DriverAdapter.TriggerSourceExternal(0, m_settledPort, triggerLevel, slope);
                ConfigureTriggerDelayHoldoffAndGlitchMask(trigConfig, false);
			}

            if (m_AuxWBAifTriggerRoute != null)
                m_AuxWBAifTriggerRoute.SetupRearPanelToExtTriggerIn(m_settledPort, trigConfig);
        }

		// Care must be taken with Internal IFMag and Card Cage triggering. The glitch mask does not seem to work with internal
		// triggering so the trigger delay needs to be adjusted by the glitch mask so that close to correct result.
		// The Card Cage Trigger delay value is computed in the VSGTrigger class with the glitch mask correction already included.
		private void ConfigureTriggerDelayHoldoffAndGlitchMask(SacqTriggerConfig trigConfig, bool trigInternalToReceiver)
		{
			double trigDelay = trigConfig.TriggerDelaySec;

			// allow hololdoff / glitch mask to be configured, default none. Don't do either for external trigger input as won't work signed correctly anyway (USE OCXO!)
			if (trigConfig.TriggerControlRoute != SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger)
			{
				bool rslt = false;

				if (trigConfig.TriggerHoldoff <= 0)
				{
                    // is zero so ensure is turned off
					m_AuxWBDIFReceiver.DriverAdapter.TriggerHoldoff = 0;
                    m_AuxWBDIFReceiver.DriverAdapter.TriggerHoldoffStyle = MD2DriverAdapter.TriggerHoldoffStyleEnum.Disabled;
				}
				else
				{
					// tells arming routine to not use glitch mask
                    m_AuxWBDIFReceiver.DriverAdapter.TriggerHoldoff = trigConfig.TriggerHoldoff;
                    m_AuxWBDIFReceiver.DriverAdapter.TriggerHoldoffStyle = MD2DriverAdapter.TriggerHoldoffStyleEnum.Standard;
					rslt = true;
				}

				// The glitch mask only stands in for holdoff on IF magnitude triggering, and only
				// when no positive holdoff was set. Otherwise the holdoff style left by the branch
				// above is kept.
				if ( rslt == false && trigConfig.TriggerType == TriggerSource.IFMAGNITUDE)
				{
					// there is no trigger holdoff, so check if the glitch mask value should be used instead
					double glitchMaskTime = 0.0;
					// GlitchMaskHigh wins when both masks are positive; GlitchMaskLow is used only
					// when the high mask is zero or negative.
					if (trigConfig.GlitchMaskHigh > 0.0)
					{
						glitchMaskTime = trigConfig.GlitchMaskHigh;
						if (trigConfig.TriggerSlopeInvert == false)
						{
							// if trigger is positive slope and this delay is wrt internal triggering, glitch mask time added on to the trigger delay
							if (trigInternalToReceiver)
							{
								// The delay is stretched by the mask only when the mask edge
								// matches the trigger slope (high mask with positive slope) and
								// the trigger comes from inside the receiver. For example, a 1e-6
								// s delay with a 2e-6 s high mask is written as 3e-6 s.
								trigDelay += trigConfig.GlitchMaskHigh;
							}
						}
                        m_AuxWBDIFReceiver.DriverAdapter.TriggerHoldoffStyle = MD2DriverAdapter.TriggerHoldoffStyleEnum.GlitchMaskPositive;
                        m_AuxWBDIFReceiver.DriverAdapter.TriggerHoldoff = glitchMaskTime;
					}
					else
					if (trigConfig.GlitchMaskLow > 0.0)
					{
						glitchMaskTime = trigConfig.GlitchMaskLow;
						if (trigConfig.TriggerSlopeInvert == true)
						{
							if (trigInternalToReceiver)
							{
								// Same as the high mask: the low mask is added only for a negative
								// slope with internal triggering.
								trigDelay += trigConfig.GlitchMaskLow;
							}
						}
                        m_AuxWBDIFReceiver.DriverAdapter.TriggerHoldoffStyle = MD2DriverAdapter.TriggerHoldoffStyleEnum.GlitchMaskNegative;
                        m_AuxWBDIFReceiver.DriverAdapter.TriggerHoldoff = glitchMaskTime;
					}
				}
			}
            else
            {
                // ensure holdoff is turned off
                m_AuxWBDIFReceiver.DriverAdapter.TriggerHoldoff = 0;
                m_AuxWBDIFReceiver.DriverAdapter.TriggerHoldoffStyle = MD2DriverAdapter.TriggerHoldoffStyleEnum.Disabled;
            }

            // The delay is written last so that it includes any glitch-mask correction made above.
            // The caller's TriggerDelaySec is not changed.
            m_AuxWBDIFReceiver.DriverAdapter.TriggerDelay = trigDelay;
		}

        public virtual bool ArmTrigger(SacqTriggerConfig trigConfig, AbortHandler abortHandle)
        {
            // ArmTrigger always returns true. Failure or abort shows up only through the abort
            // handler and the signalled states.
            if (m_AuxWBDIFReceiver != null && m_ToronadoTrigger != null)
            {
                bool triggerArmed = false;

                if (!abortHandle.abortRequested())
                {
                    // The waiting-to-arm state is cleared only when arming succeeds. After an
                    // abort it stays set.
                    trigConfig.SignalWaitingToArmTriggerState(true);

                    // Settling must finish before polling IsAcqArmed. The result of WaitForSettle
                    // is ignored.
                    WaitForSettle(trigConfig, abortHandle);

                    if (!abortHandle.abortRequested())
                    {
                        // Wait for trigger to be armed
                        // From "Driver Interface Specification.pdf" - "When using Timing.mode“CustomSequence” 
                        // or “CustomPeriodicSequence” the user needs to make sure the number of points defined 
                        // in the timing mode Timing.points was acquired, before checking if the acquisition has
                        // completed by using the IsAcqTriggered() or IsAcqArmed() methods, otherwise these 
                        // methods will hang until the number of points are all acquired. IsReY(),IsReYPartial()
                        // and GetRe/ImYRawData() methods will return every ADC sample, where as GetRe/ImYDataWithMarkers() 
                        // removes the dead time inserted between sequences.
                        do
                        {
                            // This busy-polls with no timeout. Only arming or an abort ends the
                            // loop.
                            triggerArmed = m_AuxWBDIFReceiver.DriverAdapter.IsAcqArmed();
                        } while (!triggerArmed && !abortHandle.abortRequested());

                        if (triggerArmed)
                        {
                            if (m_ToronadoTrigger != null && trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger)
                            {
                                m_ToronadoTrigger.ArmTrigger(trigConfig, abortHandle);
                            }
                            else
                            {
                                // no trigger/arming setup in Toronado driver
                                // signal that initiate is waiting for trigger
                                trigConfig.SignalWaitForTriggerState(true);
                            }

                            trigConfig.SignalWaitingToArmTriggerState(false);
                        }
                    }

                    // Software trigger issued
                    // For 'auto' as the method of triggering, the external rear panel input is not connected to the trigger line.
                    // Therefore, automatic IF magnitude recognition (which can cause problems for fast sweeps which are high power) 
                    // is not available in this mode of operation. The hardware cannot correctly unwrap flyback artifacts like the IF magnitude trigger can.
                    // Therefore, a zero trigger delay is used and 'auto' is most appropriate for slow speed sweeps.
                    if (trigConfig.TriggerType == TriggerSource.INTERNALSWEEP && trigConfig.InternalFreeRun && !abortHandle.abortRequested())
                    {
                        m_AuxWBDIFReceiver.DriverAdapter.SoftwareTrigger();
                    }
                }

                // Cancel trigger arming if abort requested
                if (abortHandle.abortRequested())
                {
                    // Re-arm by calling initiate to try again
                    m_AuxWBDIFReceiver.DriverAdapter.AbortAcquisition();
                }
            }
            
            return true;
        }

        // suspend main thread until trigger is verified else return
        // error reporting code on exit
        public virtual SacqReturnCODE VerifyTrigger(SacqTriggerConfig trigConfig, AbortHandler abortHandle)
        {
            // RESOURCE_MISSING is returned only when the receiver or the Toronado trigger is
            // unbound.
            SacqReturnCODE rslt = SacqReturnCODE.sacqReturnRESOURCE_MISSING;

            if (m_AuxWBDIFReceiver != null && m_ToronadoTrigger != null)
            {
                bool trigOccurred = false;
                rslt = SacqReturnCODE.sacqReturnOK; // Default unless something else changes

                if (!abortHandle.abortRequested())
                {
                    DelayTimer autoTrigTimer = null;

                    // AutoTrigger <= 0 means no timer, so the wait below lasts until triggered or
                    // aborted.
                    if (trigConfig.AutoTrigger > 0)
                        autoTrigTimer = new DelayTimer(trigConfig.AutoTrigger);

                    if (m_ToronadoTrigger != null && trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger)
                    {
                        // A non-OK Toronado result skips polling the receiver and is returned as
                        // is, unless an abort overrides it.
                        rslt = m_ToronadoTrigger.VerifyTrigger(trigConfig, abortHandle);
                    }

                    if (rslt == SacqReturnCODE.sacqReturnOK && m_AuxWBDIFReceiver.DriverAdapter != null)
                    {
                        bool continueWaiting = true;
                        do
                        {
                            trigOccurred = m_AuxWBDIFReceiver.DriverAdapter.IsAcqTriggered();

                            // trig hasn't happened try and see if more can be done..
                            continueWaiting = !trigOccurred && !abortHandle.abortRequested() && (autoTrigTimer == null || !autoTrigTimer.DelayDone());
                        } while (continueWaiting);

                        // check outcome
                        if (autoTrigTimer != null && !trigOccurred && !abortHandle.abortRequested())
                        {
                            rslt = SacqReturnCODE.sacqReturnAUTOTRIGGERED;
                        }
                    }

					if (rslt == SacqReturnCODE.sacqReturnAUTOTRIGGERED && m_AuxWBDIFReceiver.DriverAdapter != null)
                    {
                        // The source is switched to auto with zero delay before the software
                        // trigger, so the forced trigger is accepted. That setting stays in place
                        // for later acquisitions.
                        ConfigureInternalAutoTrigger(trigConfig);
                        m_AuxWBDIFReceiver.DriverAdapter.SoftwareTrigger();
						// A forced trigger is reported as occurred so the states below are
						// signalled.
						trigOccurred = true;
                    }
                }

                // cancel trigger verification on user abort
                if (abortHandle.abortRequested() && m_AuxWBDIFReceiver.DriverAdapter != null)
                {
                    m_AuxWBDIFReceiver.DriverAdapter.AbortAcquisition();
                    // An abort overrides any earlier result, including AUTOTRIGGERED.
                    rslt = SacqReturnCODE.sacqReturnABORTED;
                }

                // tell others where we are at now, can support other triggers appropriately
				if (trigOccurred && trigConfig.TriggerControlRoute != SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger)
				{
					trigConfig.SignalWaitForTriggerState(false);
					trigConfig.SignalTriggeredState(true);
				}
            }

            return rslt;
        }

		public virtual void ShutdownTrigger(SacqTriggerConfig trigConfig)
		{
			if (m_ToronadoTrigger != null)
			{
				m_ToronadoTrigger.ShutdownTrigger(trigConfig);
			}
			// Both states are cleared even when no Toronado trigger is bound.
			trigConfig.SignalWaitForTriggerState(false);
			trigConfig.SignalTriggeredState(false);
       	}

        protected virtual SacqReturnCODE WaitForSettle(SacqTriggerConfig trigConfig, AbortHandler abortHandler)
        {
            int rslt = (int)SacqReturnCODE.sacqReturnOK;

            if (trigConfig.TriggerControlRoute != SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger)
            {
                // Buffers are flushed before settling. On the Toronado route both steps are
                // skipped, and the result is always OK.
                FlushIoBuffers(); // every write must be followed by a read - this flushes out non-conforming writes.
                HadsHardwareSettling.Instance.WaitForSettling(false, false); // ask the hardware manager to wait for current settling to complete
            }

            return (SacqReturnCODE)rslt;
        }

        public void SetupTiming(ToronadoTrigger.TimingConfig timingConfig)
        {
            //Setting up timing configuration
			if (m_ToronadoTrigger != null)
			{
				m_ToronadoTrigger.SetupTiming(timingConfig);
			}
        }

        public double GetTriggerCompensationInSamples()
        {
            double triggerCompensation = 0;

            if (m_AuxWBDIFReceiver != null && m_AuxWBDIFReceiver.DriverAdapter != null)
                triggerCompensation = m_AuxWBDIFReceiver.DriverAdapter.GetTriggerOffsetInSamples();

            return triggerCompensation;
        }
    }

    public class ChirpCorrectionFilterDelay
    {
        private double bandWidth;
        private double delayInSamples;
        public ChirpCorrectionFilterDelay(double bw, double delay)
        {
            bandWidth = bw;
            delayInSamples = delay;
        }
        public double delay
        {
            get { return delayInSamples; }
        }
        public double rbw
        {
            get { return bandWidth; }
        }
    }
}
