/*
 * Programs a receiver's per-channel trigger hardware from a SacqTriggerConfig, and for some
 * sources hands the same config on to the Toronado trigger object m_ToronadoTrigger. Bind must run
 * first: it looks up the receiver API wrapper and the capabilities container, and each hardware
 * method skips its work while the wrapper or its ReceiverApi is null. SetupTrigger walks all
 * receiver channels and turns the config's mode, source, delay, level, holdoff, period, slope and
 * hysteresis into channel settings. It also records which channel later verification should use
 * and whether a settling delay is needed. ArmTrigger and VerifyTrigger then defer to the base
 * class with that recorded channel instead of the caller's rxChan, ApplyTriggerLevelStableDelay
 * waits out a negative level-stable setting, and the properties report fixed or hardware-derived
 * configuration limits.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Physics = Agilent.Physics;



namespace HADS.SigAcq
{
    //This class configures the receiver module's trigger hardware
    public class B2Trigger : FeldsparTriggerBase
    {
        // member vars
        private ReceiverApiWrapper m_ReceiverApi;
        /// <summary>
        /// Capabilities container found by Bind; when present, its MaxCaptureSamples sets
        /// HoldoffMaxSecs.
        /// </summary>
        private SacqB2BBIQCapabilitiesContainer m_B2Capabilities;
        /// <summary>
        /// Set when SetupTrigger maps the source to the common trigger line; it makes SetupTrigger
        /// skip level and level-stable programming and forward the config to m_ToronadoTrigger.
        /// </summary>
        private bool m_ToronadoTriggerSource;
        /// <summary>
        /// Hysteresis applied to every source except Input_1 and Input_2; 0.000625 unless changed
        /// through TriggerHysteresisMagnitude.
        /// </summary>
        private double m_TriggerHysteresisMagnitude;
        /// <summary>
        /// Hysteresis for the raw ADC sources Input_1 and Input_2; 0.020625 unless changed through
        /// TriggerHysteresisAdc.
        /// </summary>
        private double m_TriggerHysteresisAdc;
        /// <summary>
        /// Last GlitchMaskHigh value recorded by SetupTrigger; when negative, its magnitude is the
        /// wait used by ApplyTriggerLevelStableDelay.
        /// </summary>
        private double m_CurrentTriggerLevelStable;
        /// <summary>
        /// Cleared at the start of each SetupTrigger and set only when GlitchMaskHigh differs from
        /// m_CurrentTriggerLevelStable and is negative.
        /// </summary>
        private bool m_TriggerLevelStableDelayEnabled;
        /// <summary>
        /// Channel index handed to the base ArmTrigger and VerifyTrigger: 0 by default, 1 after a
        /// DDC B-path source is chosen.
        /// </summary>
        private int  m_TriggerVerifyChannel;


        public B2Trigger()
        {
            m_TriggerHysteresisAdc       = 20.625/1E3;
            m_TriggerHysteresisMagnitude = 0.625/1e3;
            // Double.MinValue is the most negative double, so the first GlitchMaskHigh seen
            // compares unequal and gets recorded.
            m_CurrentTriggerLevelStable  = Double.MinValue;
        }

        #region Public Properties


        public bool ToronadoTriggerSource
        {
            // Reports the source decision of the last SetupTrigger; false before any call.
            get { return m_ToronadoTriggerSource; }
        }

        public override bool ValidHardware
        {
            get
            {
                // Valid only if the receiver API is bound and reports valid hardware; an absent
                // Toronado object does not lower the result, but a present one must also report
                // valid.
                bool valid = false;
                if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                {
                    valid = m_ReceiverApi.ValidHardware;
                }

                if (m_ToronadoTrigger != null)
                {
                    valid = valid && m_ToronadoTrigger.ValidHardware;
                }
                return valid;
            }
        }


        // Trigger configuration constraints
        public double DelayMinSecs
        {
            // Fixed delay limits in seconds, independent of the bound hardware and sample rate.
            get { return -102.2; }
        }

        public double DelayMaxSecs
        {
            get { return 21.47; }
        }

        public double LevelMin
        {
            get
            {
                // Falls back to 0.0 for both LevelMin and LevelMax when there is no Toronado
                // trigger object, giving an empty range.
                double levelMin = 0.0f;
                if (m_ToronadoTrigger != null)
                {
                    levelMin = m_ToronadoTrigger.LevelMin;
                }
                return levelMin;
            }
        }

        public double LevelMax
        {
            get
            {
                double levelMax = 0.0f;
                if (m_ToronadoTrigger != null)
                {
                    levelMax = m_ToronadoTrigger.LevelMax;
                }
                return levelMax;
            }
        }

        // "external" for Toronado triggering is referred to as "extended"
        public double ExtLevelMin
        {
            get
            {
                // Same fallback as LevelMin: 0.0 when there is no Toronado object.
                double levelMin = 0.0f;
                if (m_ToronadoTrigger != null)
                {
                    levelMin = m_ToronadoTrigger.ExtLevelMin;
                }
                return levelMin;
            }
        }
        public double ExtLevelMax
        {
            get
            {
                double levelMax = 0.0f;
                if (m_ToronadoTrigger != null)
                {
                    levelMax = m_ToronadoTrigger.ExtLevelMax;
                }
                return levelMax;
            }
        }


        public double InputLevelMinVolts
        {
            // Fixed span for Input levels; LimitTriggerLevel clamps Input and DDC I/Q levels to
            // the same -1 to 1 range.
            get { return -1.0; }
        }

        public double InputLevelMaxVolts
        {
            get { return 1.0; }
        }

        public double MagLevelMinVolts
        {
            // Magnitude levels cannot be negative; LimitTriggerLevel clamps Mag_DDC_A and
            // Mag_DDC_B to this 0 to 1 range.
            get { return 0.0; }
        }

        public double MagLevelMaxVolts
        {
            get { return 1.0; }
        }

        public double PeriodMinSamples
        {
            get { return 0; }
        }

        public double PeriodMaxSamples
        {
            // Upper bound matches the int cast that SetupTrigger applies to FramePeriod.
            get { return int.MaxValue; }
        }

        // Trigger holdoff in seconds: ideally would be limited based on sample rate, 
        // but this property getter is static and doesn't yet reference other properties.
        public double HoldoffMinSecs
        {
            get { return 0.0f; }
        }
        public double HoldoffMaxSecs
        {
            get
            {
                // Uses largest sampling rate listed in Rx spec
                double holdoffMax = 134217728.0 /B2Receiver.MaxSampleClockRate;

                // With capabilities bound, MaxCaptureSamples replaces the fixed 134217728-sample
                // count; either way the sample count divided by B2Receiver.MaxSampleClockRate
                // gives seconds.
                if (m_B2Capabilities != null)
                {
                    holdoffMax = m_B2Capabilities.MaxCaptureSamples /B2Receiver.MaxSampleClockRate;
                }

                return holdoffMax;
            }
        }

        // Trigger glitch mask in seconds
        public double GlitchMaskMinSamples
        {
            get { return 0; }
        }

        public double GlitchMaskMaxSamples
        {
            // The largest value a 16-bit unsigned count can hold.
            get { return ushort.MaxValue; }
        }

        public double TriggerHysteresisMagnitude
        {
            get { return m_TriggerHysteresisMagnitude; }
            // Takes effect on the next SetupTrigger, which copies it into each non-ADC channel's
            // TriggerHysteresis.
            set { m_TriggerHysteresisMagnitude = value; }
        }

        public double TriggerHysteresisAdc
        {
            get { return m_TriggerHysteresisAdc; }
            // Takes effect on the next SetupTrigger for Input_1 and Input_2 sources only.
            set { m_TriggerHysteresisAdc = value; }
        }
 
        #endregion

        #region Public Methods

        public override void Bind(HardwareManager hwMgr)
        {
            // The as casts yield null for an object of another type, and a null wrapper makes
            // SetupTrigger, ArmTrigger and VerifyTrigger skip all hardware access.
            m_ReceiverApi      = hwMgr.GetHardware("BBIQReceiverApiWrapper") as ReceiverApiWrapper;
            m_B2Capabilities  = hwMgr.GetHardware("SacqBBIQCapabilitiesContainer") as SacqB2BBIQCapabilitiesContainer;
            base.Bind(hwMgr);
        }

        public override void Init()
        {
            //no initialization to do here
        }

        // Method to setup trigger. Overridden from FeldsparTriggerBase.
        public override bool SetupTrigger(SacqTriggerConfig config, int rxChan, Agilent.Physics.AbortHandler abortHandler)
        {
            // Stays true unless the Toronado setup below fails; with no receiver API the method
            // returns true without touching hardware.
            bool ok = true;
            // Per-call state is reset so the previous call's source choice, verify channel and
            // delay flag do not carry over.
            m_ToronadoTriggerSource = false;
            m_TriggerLevelStableDelayEnabled = false;
            m_TriggerVerifyChannel = 0;

            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
                bool allChannelsAdcI = true;
                // Each channel gets the full configuration; with no channels the loop is skipped
                // and allChannelsAdcI stays true.
                for (int index = 0; index < m_ReceiverApi.ReceiverApi.Channels.Length; index++)
                {
                    // Read from the channel's current data selection, which this method never
                    // changes; it feeds the synchronisation choice after the loop.
                    bool channelIsAdcI = m_ReceiverApi.ReceiverApi.Channels[index].InputDataSelect == Agilent.CommonBaseband.HWControl.ReceiverChannel.DataSelection.AdcI;

                    // With zero holdoff, None maps to Off, Edge to OneShot and Level to Armed, and
                    // any other mode leaves the channel's mode unchanged; any nonzero holdoff
                    // forces Armed.
                    if (config.TriggerHoldoff == 0.0F)
                    {
                        switch (config.TriggerMode)
                        {
                            case Physics.TriggerModeEnum.None:
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerMode = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerModes.Off;
                                break;
                            case Physics.TriggerModeEnum.Edge:
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerMode = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerModes.OneShot;
                                break;
                            case Physics.TriggerModeEnum.Level:
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerMode = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerModes.Armed;
                                break;
                        }
                    }
                    else
                    {
                        m_ReceiverApi.ReceiverApi.Channels[index].TriggerMode = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerModes.Armed;
                    }

                    // Magnitude hysteresis is the default; only the raw ADC sources Input_1 and
                    // Input_2 switch to the ADC value.
                    double triggerLevelHysteresis = m_TriggerHysteresisMagnitude;

                    switch ((Physics.TriggerSource)config.TriggerType)
                    {
                        // Each receiver-side case writes config.TriggerControlRoute, so the
                        // caller's config object is changed as a side effect.
                        case Physics.TriggerSource.Mag_Chan1:
                            config.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                            m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.BypassedAdcMag;
                            break;

                        case Physics.TriggerSource.Input_1:
                            config.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                            m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.AdcI;
                            triggerLevelHysteresis = m_TriggerHysteresisAdc;
                            break;

                        case Physics.TriggerSource.Input_2:
                            config.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
                            m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.AdcQ;
                            triggerLevelHysteresis = m_TriggerHysteresisAdc;
                            break;

                        // A-path DDC sources drive only channel 0 and disable the trigger on every
                        // other channel; m_TriggerVerifyChannel stays 0.
                        case Physics.TriggerSource.Mag_DDC_A:
                            config.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;

                            // Select correct channel for mag trigger
                            if (index == 0)
                            {
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.DdcMag;
                            }
                            // For non-B2 IQ signal path, index 0 is enabled (Signal Path A).  For dual IQ signal path, index 0 represents Signal Path B - disable trigger.
                            else
                            {
                                //disable this channel
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.Disabled;
                            }
                            break;
                        // B-path sources mirror the A path on channel 1 and also move arming and
                        // verification to channel 1.
                        case Physics.TriggerSource.Mag_DDC_B:
                            config.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;

                            // Select correct channel for mag trigger
                            if (index == 1)
                            {
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.DdcMag;
                            }
                            // For non-B2 IQ signal path, index 1 is disabled (Signal Path A, for non-B2).  For dual IQ signal path, index 1 represents Signal Path B.
                            else
                            {
                                //disable this channel
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.Disabled;
                            }
                            m_TriggerVerifyChannel = 1;
                            break;

                        case Physics.TriggerSource.DDC_A_I:
                            config.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;

                            // Select correct channel for I trigger
                            if (index == 0)
                            {
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.DdcI;
                            }
                            // For non-B2 IQ signal path, index 0 is enabled (Signal Path A).  For dual IQ signal path, index 0 represents Signal Path B - disable trigger.
                            else
                            {
                                //disable this channel
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.Disabled;
                            }
                            break;

                        case Physics.TriggerSource.DDC_B_I:
                            config.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;

                            // Select correct channel for I trigger
                            if (index == 1)
                            {
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.DdcI;
                            }
                            // For non-B2 IQ signal path, index 1 is disabled (Signal Path A, for non-B2).  For dual IQ signal path, index 1 represents Signal Path B.
                            else
                            {
                                //disable this channel
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.Disabled;
                            }
                            m_TriggerVerifyChannel = 1;
                            break;

                        case Physics.TriggerSource.DDC_A_Q:
                            config.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;

                            // Select correct channel
                            if (index == 0)
                            {
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.DdcQ;
                            }
                            // For non-B2 IQ signal path, index 0 is enabled (Signal Path A).  For dual IQ signal path, index 0 represents Signal Path B - disable trigger.
                            else
                            {
                                //disable this channel
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.Disabled;
                            }
                            break;

                        case Physics.TriggerSource.DDC_B_Q:
                            config.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;

                            // Select correct channel
                            if (index == 1)
                            {
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.DdcQ;
                            }
                            // For non-B2 IQ signal path, index 1 is disabled (Signal Path A, for non-B2).  For dual IQ signal path, index 1 represents Signal Path B.
                            else
                            {
                                //disable this channel
                                m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.Disabled;
                            }

                            m_TriggerVerifyChannel = 1;
                            break;

                        // The common trigger goes through the Toronado trigger with
                        // synchronisation.
                        case Physics.TriggerSource.CommonAceq:
                            m_ToronadoTriggerSource = true;
                            config.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
                            // Setting the flag above means the level and level-stable writes
                            // further down are skipped for this source.
                            m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.CommonTrigger;
                            break;

                        // These sources use the common trigger without synchronisation and also
                        // turn off UseSettled on the config.
                        case Physics.TriggerSource.IQDataReady:
                        case Physics.TriggerSource.FrequencyMask:
                        case Physics.TriggerSource.OverrangeMask:
                        case Physics.TriggerSource.Scpiq:
                            m_ToronadoTriggerSource = true;
                            config.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;
                            config.UseSettled = false;
                            m_ReceiverApi.ReceiverApi.Channels[index].TriggerSource = Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources.CommonTrigger;
                            break;

                        // These sources and unlisted values change neither the route nor the
                        // channel's TriggerSource, so the channel keeps its previous source while
                        // the settings below are still written.
                        case Physics.TriggerSource.External_1:
                        case Physics.TriggerSource.External_2:
                        case Physics.TriggerSource.Block_Valid:
                        case Physics.TriggerSource.End_Try_Sequence:
                        default:
                            break;
                    }

                    // Seconds times the channel's sample rate, truncated toward zero: 2e-6 s at a
                    // rate of 100e6 gives 200; a negative delay gives a negative count.
                    m_ReceiverApi.ReceiverApi.Channels[index].TriggerDelay = (int)(config.TriggerDelaySec * m_ReceiverApi.ReceiverApi.Channels[index].SampleRate);

                    // Toronado can not perfrom the PostTrigger Level Arm Detection So it's skiped here
                    if (!m_ToronadoTriggerSource)
                    {
                        // Set the trigger level
                        m_ReceiverApi.ReceiverApi.Channels[index].TriggerLevel       = this.CalculateTriggerLevel(config);

                        // Set up the PostTrigger arm detection
                        m_ReceiverApi.ReceiverApi.Channels[index].TriggerLevelStable = (int)(config.GlitchMaskHigh * m_ReceiverApi.ReceiverApi.Channels[index].SampleRate);

                        // Track whether we need to apply the workaround or not
                        if (config.GlitchMaskHigh != m_CurrentTriggerLevelStable)
                        {
                            // GlitchMaskHigh was converted to a sample count the same way as the
                            // delay; the stored value and the delay flag change only when it
                            // differs from the last recorded one, e.g. -0.002 enables a later wait
                            // of 0.002.
                            m_CurrentTriggerLevelStable = config.GlitchMaskHigh;
                            if (m_CurrentTriggerLevelStable < 0.0)
                            {
                                m_TriggerLevelStableDelayEnabled = true;
                            }
                        }
                    }
                    
                    // Holdoff seconds are scaled by the input sample rate and ADC samples per
                    // clock: 1e-3 s at 250e6 with 4 per clock gives 1,000,000; zero holdoff gives
                    // 0, matching the mode choice above.
                    m_ReceiverApi.ReceiverApi.Channels[index].TriggerHoldoff     = (uint)(config.TriggerHoldoff * m_ReceiverApi.ReceiverApi.Channels[index].InputSampleRate * m_ReceiverApi.AdcSamplesPerClock);
                    // FramePeriod is cast straight to int, dropping any fraction.
                    m_ReceiverApi.ReceiverApi.Channels[index].TriggerPeriod      = (int)(config.FramePeriod);
                    // The frame offset is applied through the API call with the channel index
                    // rather than through a channel property.
                    m_ReceiverApi.ReceiverApi.TimeShift(config.FrameTrigOffset, index);
                    // Invert selects the negative slope; otherwise the slope is positive.
                    m_ReceiverApi.ReceiverApi.Channels[index].TriggerSlope       = (config.TriggerSlopeInvert == true) ? Agilent.Physics.TriggerSlopes.Negative : Agilent.Physics.TriggerSlopes.Positive;

                    /* all others in setters which is not supported in IVI adapter */
                    m_ReceiverApi.ReceiverApi.Channels[index].TriggerHysteresis = triggerLevelHysteresis;

                    // One channel not on AdcI is enough to drop to basic synchronisation. The
                    // event clearing below uses the first path's set for index 0 and the second
                    // path's set for every other index.
                    allChannelsAdcI &= channelIsAdcI;

                    // for dual IQ
                    if (index == 0)
                    {
                        // Clear Trigger Events for first Signal Path
                        m_ReceiverApi.ReceiverApi.ClearEvents(
                                Agilent.CommonBaseband.HWControl.ReceiverEvents.Scpiq
                                | Agilent.CommonBaseband.HWControl.ReceiverEvents.Overrange
                                | Agilent.CommonBaseband.HWControl.ReceiverEvents.TriggerInput
                                | Agilent.CommonBaseband.HWControl.ReceiverEvents.TriggerPostTrigger);
                    }
                    else
                    {
                        // Clear Trigger Events for second Signal Path
                        m_ReceiverApi.ReceiverApi.ClearEvents(
                                    Agilent.CommonBaseband.HWControl.ReceiverEvents.Scpiq2
                                    | Agilent.CommonBaseband.HWControl.ReceiverEvents.Overrange2
                                    | Agilent.CommonBaseband.HWControl.ReceiverEvents.TriggerInput2
                                    | Agilent.CommonBaseband.HWControl.ReceiverEvents.TriggerPostTrigger2);
                    }
                }

                // synchroptimize works only if all enabled channels are set to IDataPath = ADC, so capture the sum of the channel settings...
                if (allChannelsAdcI)
                {
                    m_ReceiverApi.ReceiverApi.SyncScope = Agilent.Physics.SyncScopes.SynchronizeOptimal;
                }
                else
                {
                    m_ReceiverApi.ReceiverApi.SyncScope = Agilent.Physics.SyncScopes.SynchronizeBasic;
                }

                // Runs once after all channels are programmed, and only for a Toronado source; its
                // result becomes the return value. A Toronado source with no Toronado object still
                // returns true.
                if (m_ToronadoTrigger != null && m_ToronadoTriggerSource)
                {
                    ok = m_ToronadoTrigger.SetupTrigger(config, abortHandler);
                }

            }

            return ok;
        }


        public override bool ArmTrigger(SacqTriggerConfig trigger, int rxChan, Agilent.Physics.AbortHandler abortHandler)
        {
            // Unlike SetupTrigger, arming reports false when the receiver API is not bound.
            bool ok = false;
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {

                // rxChan is ignored in favour of the channel recorded by the last SetupTrigger, so
                // SetupTrigger must run first for B-path sources to be armed on channel 1.
                ok = base.ArmTrigger(trigger, m_TriggerVerifyChannel, abortHandler);
            }

            return ok;
        }

        public override SacqReturnCODE VerifyTrigger(SacqTriggerConfig trigger, int rxChan, Agilent.Physics.AbortHandler abortHandler)
        {
            // Defaults to OK, so an unbound receiver API passes verification with no hardware
            // check.
            SacqReturnCODE retVal = SacqReturnCODE.sacqReturnOK;
            //transition: no analog class to associate this with
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
                // Buffers are flushed and settling is waited for before the base verification runs
                // on m_TriggerVerifyChannel rather than rxChan.
                FlushIoBuffers();
                HadsHardwareSettling.Instance.WaitForSettling(false, false);
                retVal = base.VerifyTrigger(trigger, m_TriggerVerifyChannel, abortHandler);
            }
            return retVal;
        }

        #endregion


        #region Private Methods

        // Public to support ReceiverTuneMgr
        public void ApplyTriggerLevelStableDelay()
        {
            // Does nothing unless the last SetupTrigger set the flag; the wait is the magnitude of
            // the stored negative GlitchMaskHigh, e.g. -0.005 gives Tarry(0.005).
            if (m_TriggerLevelStableDelayEnabled)
            {
                // perform an unconditional delay so that the trigger will actually be armed
                SystemTimer.Tarry(Math.Abs(m_CurrentTriggerLevelStable));
            }
        }

        /// <summary>
        /// Scales the configured level by the compensation factor for the chosen source, then
        /// clamps it: Mag_DDC_A level 0.8 with compensation 1.5 gives 1.2, which is clamped to 1.0.
        /// </summary>
        private double CalculateTriggerLevel(SacqTriggerConfig trigger)
        {
            // Get the compensated trigger level
            double compensatedTriggerLevel = 1.0F;

            // The initial 1.0 is always replaced, because every source reaches a case or the
            // default.
            switch ((Physics.TriggerSource)trigger.TriggerType)
            {
                case Physics.TriggerSource.Mag_DDC_A:
                    compensatedTriggerLevel = trigger.TriggerLevel * trigger.ReceiverALevelCompensation;
                    break;
                case Physics.TriggerSource.Mag_DDC_B:
                    compensatedTriggerLevel = trigger.TriggerLevel * trigger.ReceiverBLevelCompensation;
                    break;
                case Physics.TriggerSource.Input_1:
                case Physics.TriggerSource.DDC_A_I:
                case Physics.TriggerSource.DDC_B_I:
                    compensatedTriggerLevel = trigger.TriggerLevel * trigger.Input1LevelCompensation;
                    break;
                case Physics.TriggerSource.Input_2:
                case Physics.TriggerSource.DDC_A_Q:
                case Physics.TriggerSource.DDC_B_Q:
                    compensatedTriggerLevel = trigger.TriggerLevel * trigger.Input2LevelCompensation;
                    break;
                default:
                    // Other sources, including Mag_Chan1 and the common trigger, keep the raw
                    // level, which LimitTriggerLevel then passes through unclamped.
                    compensatedTriggerLevel = trigger.TriggerLevel;
                    break;
            }

            return LimitTriggerLevel(trigger.TriggerType, compensatedTriggerLevel);
        }

        //limit limits the trigger level into valid FX length
        private double LimitTriggerLevel(Physics.TriggerSource triggerSource, double level)
        {
            // Magnitude sources are clamped to 0 to 1 and signed sources to -1 to 1: Input_2 level
            // -0.5 with compensation 2.5 gives -1.25, which becomes -1.0; values in range and all
            // other sources pass through unchanged.
            double limitedTriggerLevel = level;
            switch (triggerSource)
            {
                case Physics.TriggerSource.Mag_DDC_A:
                case Physics.TriggerSource.Mag_DDC_B:
                {
                    if (limitedTriggerLevel > 1.0)
                    {
                        limitedTriggerLevel = 1.0;
                    }
                    if (limitedTriggerLevel < 0.0)
                    {
                        limitedTriggerLevel = 0.0;
                    }
                    break;
                }
                case Physics.TriggerSource.Input_1:
                case Physics.TriggerSource.Input_2:
                case Physics.TriggerSource.DDC_A_I:
                case Physics.TriggerSource.DDC_A_Q:
                case Physics.TriggerSource.DDC_B_I:
                case Physics.TriggerSource.DDC_B_Q:
                {
                    if (limitedTriggerLevel > 1.0)
                    {
                        limitedTriggerLevel = 1.0;
                    }
                    if (limitedTriggerLevel < -1.0)
                    {
                        limitedTriggerLevel = -1.0;
                    }
                    break;
                }
                default:
                    break;
            }

            return limitedTriggerLevel;
        }


        #endregion
    }
}
