using System;
using Agilent.Physics.AgilentCardCage.DriverWrapper.WI5CMD2;
using Agilent.SA.Common.Shared.SignalWaiting;
using Agilent.Physics;
using Agilent.Physics.AgilentCardCage.DriverWrapper.WI5CMD2.Exceptions;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.AgilentCardCage.DriverWrapper.ToronadoMD2.Exceptions;
using Agilent.Physics.AgilentCardCage.DriverWrapper.WI5CMD2.Enums;
using Agilent.Physics.AgilentCardCage.DriverWrapper.WI5CMD2.Structs;
using Agilent.CommonBaseband.ExecutionModel;
using HwMgr.Devices;
using HadsHardware.Msos;
using Agilent.Stm.DigitalModulation.IqDl;
using HADS.SigAcq;
using Keysight.Physics.IVIDriverAdapter;

namespace HADS.SigAcq
{
    public class ExternalWBDIFTrigger : LogicalMeasHW
    {
        private const double m_levelRatioDefault = 0.5; // no substance
        private const int m_inputPort = 1;    // We know the front panel SWEEP BNC
        private const int m_settledPort = 2;    // We don't actual know if the Fieldfox has any back panel connectors 

        /// <summary>
        /// pointer to driver
        /// </summary>
        protected ExternalWBDIFReceiver m_ExternalWBDIFReceiver = null;

        /// <summary>
        /// pointer to driver
        /// </summary>
        protected ToronadoTrigger m_ToronadoTrigger = null;

        protected bool m_ValidHardware = false;

        #region public

        public double DelayMinSecs
        {
            get
            {
                return 0.0;
            }
        }
        public double DelayMaxSecs
        {
            get
            {
                return 0.0;
            }
        }

        public double ExtLevelMin
        {
            get
            {
                return -5.0;
            }
        }
        public double ExtLevelMax
        {
            get
            {
                return 5.0;
            }
        }

        public double LevelMin
        {
            get
            {
                return -100;
            }
        }
        public double LevelMax
        {
            get
            {
                return +12;
            }
        }

        public double HoldoffMinSecs
        {
            get
            {
                return 0.0;
            }
        }
        public double HoldoffMaxSecs
        {
            get
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Accesor for valid hardware flag
        /// </summary>
        virtual public bool ValidHardware
        {
            get
            {
                return m_ValidHardware;
            }
        }

        /// <summary>
        /// Bind HadsHardware interface
        /// This will be called once at instrument initialization, after
        /// HardwareManager has instantiated all devices
        /// </summary>
        /// <param name="hwMgr">pointer to hardware manager</param>
        override public void Bind(HardwareManager hwMgr)
        {
            m_ValidHardware = false;
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
            ReBind(hwMgr);
        }

        /// <summary>
        /// ReBind Hardware interface
        /// This will be called when the mode is entered
        /// </summary>
        /// <param name="hwMgr">pointer to hardware manager</param>
        /// <Returns>true if hardware has changed</Returns>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_ExternalWBDIFReceiver = hwMgr.GetHardware("ExternalWBDIFReceiver") as ExternalWBDIFReceiver;
            return false;  // no change - placeholder for optional hardware
        }

        /// <summary>
        /// Initialize the hardware
        /// This is where we establish the communication the with driver (FE or Receiver)
        /// </summary>
        override public void Init()
        {
            // This trigger is valid only when both the receiver and the Toronado trigger exist and
            // report valid hardware. Otherwise SetupTrigger returns false.
            if ((m_ExternalWBDIFReceiver != null) && (m_ExternalWBDIFReceiver.ValidHardware) &&
                (m_ToronadoTrigger != null) && (m_ToronadoTrigger.ValidHardware))
            {
                m_ValidHardware = true;
            }
        }

        /// <summary>
        /// Core responsiblity of this Method is to turn triggering off,
        /// setup 5113's trigger, or arms the trigger depending upon the trigger configuration
        /// passed into this method.
        /// 
        /// Third party receiver/FEs such as HighGain500 will also need to configure 
        /// external triggers here, as they will need to either:
        ///     a) Rout trigger signals to the triggering receiver.
        ///     b) configure a post-trigger delay on the receiver (w/r/t trigger from WBDIF receiver)
        /// </summary>
        /// <param name="trigConfig"></param>
        /// <returns></returns>
        virtual public bool SetupTrigger(SacqTriggerConfig trigConfig, AbortHandler abortHandle)
        {
            bool success = true;

            if (ValidHardware)
            {
                switch (trigConfig.TriggerType)
                {
                    case TriggerSource.Auto:
                        // Free-run auto triggering stays inside the receiver. Auto triggering that
                        // is not free-run goes to the Toronado trigger, and the route set here
                        // decides who arms in ArmTrigger.
                        if (trigConfig.InternalFreeRun)
                        {
                            trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ExternalWBDIF;
                            ConfigureInternalAutoTrigger(trigConfig);
                            success = true;
                        }
                        else
                        {
                            trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                            success = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
                        }
                        break;

                    case TriggerSource.External:
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ExternalWBDIF;
                        ConfigureExternalTriggerToExternalTriggerPort(trigConfig);
                        success = true;
                        break;

                    case TriggerSource.IF_Mag: // 1-gage IF trigger; must be internal trigger of receiver
                        trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ExternalWBDIF;
                        ConfigureIFMagTrigger(trigConfig);
                        success = true;
                        break;

                    default:
                        throw new InvalidOperationException("Invalid trigger type");
                } // swtich
            }
            else
                success = false;

            return success;
        }

        protected void ConfigureInternalAutoTrigger(SacqTriggerConfig trigConfig)
        {
            if (m_ExternalWBDIFReceiver != null)
            {
                m_ExternalWBDIFReceiver.DriverAdapter.TriggerDelay = 0.0f;
                m_ExternalWBDIFReceiver.DriverAdapter.TriggerSourceAuto();
            }
        }

        protected void ConfigureIntSwpToDefaultIOPort(SacqTriggerConfig trigConfig)
        {
            if (m_ExternalWBDIFReceiver != null)
            {
                m_ExternalWBDIFReceiver.DriverAdapter.TriggerSourceExternal(m_inputPort, -1, m_levelRatioDefault, TriggerSlopeEnum.TriggerSlopeNeg);
                ConfigureTriggerDelayHoldoffAndGlitchMask(trigConfig, false);
            }
        }

        protected void ConfigureIntSwpToExternalTriggerPort(SacqTriggerConfig trigConfig)
        {
            if (m_ExternalWBDIFReceiver != null)
            {
                m_ExternalWBDIFReceiver.DriverAdapter.TriggerSourceExternal(0, -1, m_levelRatioDefault, TriggerSlopeEnum.TriggerSlopePos);
                ConfigureTriggerDelayHoldoffAndGlitchMask(trigConfig, false);
            }
        }

        protected void ConfigureIFMagTrigger(SacqTriggerConfig trigConfig)
        {
            if (m_ExternalWBDIFReceiver != null)
            {
                double trigLevel;

                // The level in dB is reduced by 10 dB and turned into a linear amplitude, then
                // divided by the receiver compensation. For example, 10 dB with a compensation of
                // 1 gives 1.0, and -10 dB gives 0.1.
                trigLevel = Math.Pow(10, (trigConfig.TriggerLevel - 10.0) / 20.0) / trigConfig.ReceiverALevelCompensation;

                TriggerSlopeEnum slope = TriggerSlopeEnum.TriggerSlopePos;

                if (trigConfig.TriggerSlopeInvert)
                    slope = TriggerSlopeEnum.TriggerSlopeNeg;

                // Port 2 is passed to the IF magnitude trigger source, the same value used as the
                // second port for the external trigger source.
                m_ExternalWBDIFReceiver.DriverAdapter.TriggerSourceIFMag(2, trigLevel, slope);
                ConfigureTriggerDelayHoldoffAndGlitchMask(trigConfig, true);
            }
        }

        protected void ConfigureExternalTriggerToExternalTriggerPort(SacqTriggerConfig trigConfig)
        {
            if (m_ExternalWBDIFReceiver != null)
            {
                TriggerSlopeEnum slope = TriggerSlopeEnum.TriggerSlopePos;

                if (trigConfig.TriggerSlopeInvert)
                    slope = TriggerSlopeEnum.TriggerSlopeNeg;

                m_ExternalWBDIFReceiver.DriverAdapter.TriggerSourceExternal(0, 2, trigConfig.TriggerLevel, slope);
                ConfigureTriggerDelayHoldoffAndGlitchMask(trigConfig, false);
            }
        }


        private void ConfigureTriggerDelayHoldoffAndGlitchMask(SacqTriggerConfig trigConfig, bool trigInternalToReceiver)
        {

            double TriggerDelay = trigConfig.TriggerDelaySec;

            // Glitch-mask compensation applies only once a route has been chosen, and never when a
            // holdoff is set.
            if (trigConfig.TriggerControlRoute != SacqTriggerConfig.TriggerControlRouteType.None)
            {
                bool nonZeroTriggerHoldoff = false;
                if (trigConfig.TriggerHoldoff > 0.0)
                {
                    nonZeroTriggerHoldoff = true;
                }

                if (!nonZeroTriggerHoldoff && trigConfig.TriggerType == TriggerSource.IF_Mag)
                {
                    // IF_Mag shares a glitch mask config from HiGain500
                    if (trigConfig.GlitchMaskHigh > 0.0)
                    {
                        double mask = trigConfig.GlitchMaskHigh;
                        if (!trigConfig.TriggerSlopeInvert)
                        {
                            // The mask time is added to the delay only for a trigger inside the
                            // receiver and only on the edge the mask covers: the high mask for a
                            // rising edge, the low mask for a falling edge.
                            if (trigInternalToReceiver)
                                TriggerDelay += (double)trigConfig.GlitchMaskHigh;
                        }
                    }
                    else if (trigConfig.GlitchMaskLow > 0.0)
                    {
                        double mask = trigConfig.GlitchMaskLow;
                        if (trigConfig.TriggerSlopeInvert)
                        {
                            if (trigInternalToReceiver)
                                TriggerDelay += (double)trigConfig.GlitchMaskLow;
                        }
                    }
                }
            }

            // The delay is always written, even when the route is undefined, so the delay from an
            // earlier setup never stays in place.
            m_ExternalWBDIFReceiver.DriverAdapter.TriggerDelay = TriggerDelay;
        }

        /// <summary>
        /// Core responsiblity of this method is to make looping data acquisition
        /// looping by preloading the correct mask and replace values,
        /// setting loop, and issuing a run command.
        /// 
        /// Also, third party receiver/FEs such as HighGain500 need to implement
        /// trigger arming in here.
        /// </summary>
        virtual public bool ArmTrigger(SacqTriggerConfig trigConfig, AbortHandler abortHandle)
        {
            if ((m_ExternalWBDIFReceiver != null) && (m_ToronadoTrigger != null))
            {
                // This flag is set, so arming through Toronado and the trigger-state signals
                // below run after the settle wait.
                bool shouldPlayWaveform = true;

                if (abortHandle.abortRequested() == false)
                {
                    trigConfig.SignalWaitingToArmTriggerState(true);

                    WaitForSettle(trigConfig, abortHandle);
                    if (abortHandle.abortRequested() == false)
                    {
                        if (shouldPlayWaveform)
                        {
                            if ((m_ToronadoTrigger != null) && (trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger))
                                m_ToronadoTrigger.ArmTrigger(trigConfig, abortHandle);
                            else	
                                trigConfig.SignalWaitForTriggerState(true);

                            trigConfig.SignalWaitingToArmTriggerState(false);
                        }
                    }
                    if ((trigConfig.TriggerType == TriggerSource.Auto) && (trigConfig.InternalFreeRun == true))
                    {
                        if (abortHandle.abortRequested() == false)
                        {
                        }
                    }
                }
                if (abortHandle.abortRequested() == true)
                {
                }
            }

            return true;
        }

        /// <summary>
        /// Core responsibility of this method is to check whether the trigger was detected
        /// within some keep alive timeout.  This method must additionally provide specific handling
        /// of the case when its required to configure an external receiver for triggering (LowGain500
        /// or HighGain500).
        /// 
        /// Note: that because the resulting state of verify trigger is a prerequisite to ANY measurement taking place.
        /// This method must:
        /// Any settling activities to let the trigger be restored, (ie if the external receiver blanked its output while
        /// detecting the external
        /// </summary>
        /// <param name="abortHandle"></param>
        /// <returns></returns>
        virtual public SacqReturnCODE VerifyTrigger(SacqTriggerConfig trigConfig, AbortHandler abortHandle)
        {
            SacqReturnCODE result = SacqReturnCODE.sacqReturnOK;

            // base method is effectivley a no-op

            return result;
        }

        /// <summary>
        /// Core responsiblity of this method is to shutdown any external receivers impliciated in driving the trigger
		/// for a measurement.
        /// </summary>
        /// <param name="trigConfig"></param>
        virtual public void ShutdownTrigger(SacqTriggerConfig trigConfig)
        {
            if (this.m_ToronadoTrigger != null)
            {
                this.m_ToronadoTrigger.ShutdownTrigger(trigConfig);
            }

			// The wait and triggered states are cleared last, after the Toronado trigger shuts
			// down, so waiters are released.
			trigConfig.SignalWaitForTriggerState(false);
			trigConfig.SignalTriggeredState(false);
        }


        #endregion


        #region Polymorphic_Extensions

        protected virtual SacqReturnCODE WaitForSettle(SacqTriggerConfig trigConfig, AbortHandler abortHandler)
        {
            int result = (int)SacqReturnCODE.sacqReturnOK;

            // Buffers are flushed and settling is waited on only after a route is set. With an
            // undefined route, nothing is waited on.
            if (trigConfig.TriggerControlRoute != SacqTriggerConfig.TriggerControlRouteType.None)
            {
                FlushIoBuffers();
                HadsHardwareSettling.Instance.WaitForSettling(false, false);
            }

            return (SacqReturnCODE)result;
        }

        public void SetupTiming(ToronadoTrigger.TimingConfig timingConfig)
        {
            if (m_ToronadoTrigger != null)
                m_ToronadoTrigger.SetupTiming(timingConfig);
        }

        #endregion
        #region Polymorphic_Extensions

        /// <summary>
        /// convert trigger delay time into corresponding points
        /// in non-triggered mode, another ADC is acquiring samples, hence the delay
        /// </summary>
        /// <returns></returns>
        public double GetTriggerCompensationInSamples()
        {
            double compensation = 0.0;

            if (m_ExternalWBDIFReceiver != null)
            {
                IDriverAdapter driver = m_ExternalWBDIFReceiver.DriverAdapter;
            }

            return compensation;
        }
        #endregion
    }
}
