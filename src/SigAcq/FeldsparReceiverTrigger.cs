using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.RFModel;
using FPGA = Agilent.CommonBaseband.HWControl.RxFpga;
using SAPhysics = Agilent.SAPhysics;
using System;
using System.Diagnostics;
using System.Reflection;

namespace HADS.SigAcq
{
    public class FeldsparReceiverTrigger: LogicalMeasHW
    {
        #region Constructor
        
        /// <summary> 
        /// Constructor for FeldsparReceiverTrigger 
        /// </summary>
        public FeldsparReceiverTrigger()
        {
            m_TriggerHysteresisAdc = 0.020625;
            m_TriggerHysteresisMagnitude = 0.000625;
            m_AlternateRunEvent = 0;
            m_FMTAmplitudeBins = 225;
            m_FMTFrequencyBins = 821;

            // The arrays are first sized from the default bin count. SetupFMTArrays grows them if
            // the channel reports more bins.
            m_FMTUpperMaskAmplitudeValues = new int[m_FMTFrequencyBins];
            m_FMTLowerMaskAmplitudeValues = new int[m_FMTFrequencyBins];
        }

        #endregion //Constructor
        
        #region Instance Variables 
        //These instance variables are to be kept public because they are referenced in the customer.xml or other parts of the code.
        public string
            RxApiWrapper;           //Reference to the FPGA which holds the function maps and registers for this Receiver

        #endregion //Instance Variables 
        
        #region Private Consts

        private const double sm_MinimumTimeDurationForFMT = 15e-6;
        #endregion //Private Consts

        #region Protected Variables

        /// <summary>
        /// Logical reference to the receiver API object
        /// Should not be accessed outside the get because of threading concerns
        /// </summary>
        protected ReceiverApiWrapper m_ReceiverApi;
        #endregion //Protected Variables

        #region Private Variables

        private ReceiverEvents m_AlternateRunEvent;
        private double m_TriggerHysteresisMagnitude;
        private double m_TriggerHysteresisAdc;
        private double[] m_TriggerDelayRemainderInSecs;
        private int m_FMTAmplitudeBins;
        private int m_FMTFrequencyBins;
        private int[] m_FMTUpperMaskAmplitudeValues;
        private int[] m_FMTLowerMaskAmplitudeValues;
        #endregion //Private Variables

        #region Public Properties 

        /// <summary>
        /// Logical reference to the receiver API object
        /// The import is that the API object creates the register driver object which includes the port and remap items
        /// </summary>
        public virtual ReceiverApiWrapper ReceiverApi
        {
            get { return m_ReceiverApi; }
        }

        /// <summary>
        /// Lower limit setting for setting the trigger delay in seconds
        /// </summary>
        public double DelayMinSecs
        {
            get
            {
                // This is the negated signed maximum, so the delay range is symmetric in ADC
                // samples.
                int ADCClockMinSamples = -Int32.MaxValue; // -2147483647
                return ADCClockMinSamples / m_ReceiverApi.AdcSampleRate;
            }
        }

        /// <summary>
        /// Upper limit setting for setting the trigger delay in seconds
        /// </summary>
        public double DelayMaxSecs
        {
            get
            {
                int ADCClockMaxSamples = Int32.MaxValue; // 2147483647
                return ADCClockMaxSamples / m_ReceiverApi.AdcSampleRate;
            }
        }

        /// <summary>
        /// Lower limit setting for setting the trigger level in volts for ADC external trigger sources
        /// </summary>
        public double ADCLevelMinVolts
        {
            get
            {
                return -1.0;
            }
        }

        /// <summary>
        /// Upper limit setting for setting the trigger level in volts for ADC external trigger sources
        /// </summary>
        public double ADCLevelMaxVolts
        {
            get
            {
                return 1.0;
            }
        }

        /// <summary>
        /// Lower limit setting for setting the trigger level as magnitude
        /// </summary>
        public double MagLevelMinVolts
        {
            get
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Upper limit setting for setting the trigger level as magnitude
        /// </summary>
        public double MagLevelMaxVolts
        {
            get
            {
                return 1.0;
            }
        }

        /// <summary>
        /// Lower limit setting for setting the trigger period in seconds
        /// </summary>
        public double PeriodMinSamples
        {
            get
            {
                // 0 to 2147483647 is supported by FPGA but because we need to use the repeatmask output
                // for SEGA measurements, we only want to allow integers for the moment
                return 0;
            }
        }

        /// <summary>
        /// Upper limit setting for setting the trigger period in seconds
        /// </summary>
        public double PeriodMaxSamples
        {
            get
            {
                // 0 to 2147483647 is supported by FPGA but because we need to use the repeatmask output
                // for SEGA measurements, we only want to allow integers for the moment
                return Int32.MaxValue;
            }
        }

        /// <summary>
        /// Lower limit setting for setting the trigger holdoff in seconds
        /// </summary>
        public double HoldoffMinSecs
        {
            get
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Upper limit setting for setting the trigger holdoff in seconds
        /// </summary>
        public double HoldoffMaxSecs
        {
            get
            {
                // Holdoff is unsigned in ADC samples, so its limit is the full 32-bit range
                // divided by the ADC rate.
                uint ADCClockMaxSamples = UInt32.MaxValue; // 4294967295
                return ADCClockMaxSamples / m_ReceiverApi.AdcSampleRate;
            }
        }

        /// <summary>
        /// Lower limit setting for setting the glitch mask in samples
        /// </summary>
        public int GlitchMaskMinSamples
        {
            get { return 0; }
        }

        /// <summary>
        /// Upper limit setting for setting the glitch mask in samples
        /// </summary>
        public int GlitchMaskMaxSamples
        {
            get { return Int32.MaxValue; }
        }

        /// <summary>
        /// Lower limit setting for setting the glitch mask in seconds
        /// </summary>
        public double GlitchMaskMinSecs
        {
            get { return 0; }
        }

        /// <summary>
        /// Upper limit setting for setting the glitch mask in seconds
        /// </summary>
        public double GlitchMaskMaxSecs
        {
            // The glitch mask limit in seconds uses the unsigned range, while the sample limit
            // uses the signed maximum.
            get { return (double)UInt32.MaxValue / m_ReceiverApi.AdcSampleRate; }
        }

        /// <summary>
        /// Property to set alternate run event to wait for
        /// </summary>
        public ReceiverEvents AlternateRunEvent
        {
            get
            {
                return m_AlternateRunEvent;
            }
            set
            {
                m_AlternateRunEvent = value;
            }
        }
        #endregion //Public Properties 

        #region Public Functions

        /// <summary>
        /// Function to take the HardwareManager object generically and be able to wring the resources that this logical resource needs to operate
        /// </summary>
        /// <param name="hwMgr">
        /// reference to HardwareManager configured for the instrument
        /// </param>
        public override void Bind(HardwareManager hwMgr)
        {
            ReBind(hwMgr);
        }

        /// <summary>
        /// Function to take the HardwareManager object generically and be able to wring the resources that this logical resource needs to operate
        /// </summary>
        /// <param name="hardwareManager">
        /// reference to HardwareManager configured for the instrument
        /// </param>
        /// <returns>
        /// Always false
        /// </returns>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            // The hardware is looked up by the name in RxApiWrapper. If it is absent or of another
            // type, m_ReceiverApi becomes null and the setup methods only trace an error.
            m_ReceiverApi = hardwareManager.GetHardware(RxApiWrapper) as ReceiverApiWrapper;
            return false;
        }

        /// <summary>
        /// Method to enable internal trigger
        /// </summary>
        /// <param name="trigConfig">
        /// Object containing internal trigger information
        /// </param>
        /// <param name="chanIdx">
        /// trigger channels index
        /// </param>
        /// <param name="abortHandler">
        /// Abort event handle used to generate exceptions
        /// </param>
        public virtual void SetupInternalTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
                // Get the Receiver API
                IFCalibration receiverAPI = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;

                //disable trigAdjust allpass filter
                receiverAPI.DelayAdjust = 0;
               
                // Get the channel reference for easier access to the channel
                ReceiverChannel chan = m_ReceiverApi.ReceiverApi.Channels[chanIdx];

                // The remainder array is sized once from the channel count on first setup and
                // reused after that.
                if (m_TriggerDelayRemainderInSecs == null)
                {
                    m_TriggerDelayRemainderInSecs = new double[m_ReceiverApi.ReceiverApi.Channels.Length];
                }

                // setup the sync mode
                SetupSyncModeAndScope(trigConfig);

                double HysteresisMagnitude = m_TriggerHysteresisMagnitude;

                ReceiverChannel.TriggerSources triggerSource = ReceiverChannel.TriggerSources.None;

                // Include the Intranal free run here, so that we don't need to check it over and over again in the following codes.
                if (trigConfig.InternalFreeRun)
                {
                    chan.TriggerSource = ReceiverChannel.TriggerSources.Continuous;
                    if (trigConfig.IsFirstAcquisition)
                    {
                        // Only the first acquisition of a free run needs an arm; later ones run
                        // without one.
                        chan.TriggerArmRequired = true;
                    }
                    else
                    {
                        chan.TriggerArmRequired = false;
                    }

                    chan.TriggerMode = GetTriggerMode(trigConfig);
                    if (trigConfig.TriggerHoldoff > 0.0)
                    {
                        m_ReceiverApi.ReceiverApi.SyncScope = SyncScopes.LocalMultiChannel;
                        chan.TriggerHoldoff = (uint)(trigConfig.TriggerHoldoff * chan.InputSampleRate * m_ReceiverApi.AdcSamplesPerClock);
                    }
                    else
                    {
                        m_ReceiverApi.ReceiverApi.SyncScope = GetSyncScope(trigConfig);
                        chan.TriggerHoldoff = 0;
                    }

                    SetupTriggerDelayAndGlitchMask(trigConfig, chan, chanIdx, true);
                }
                else
                {
                    switch (trigConfig.TriggerType)
                    {
                        case TriggerSource.Chan1InternalADC:
                            triggerSource = ReceiverChannel.TriggerSources.InternalTriggerAMagnitude;
                            HysteresisMagnitude = m_TriggerHysteresisAdc;
                            break;
                        case TriggerSource.Chan2InternalADC:
                            triggerSource = ReceiverChannel.TriggerSources.InternalTriggerBMagnitude;
                            HysteresisMagnitude = m_TriggerHysteresisAdc;
                            break;
                        // The ChanA and ChanB sources only apply to their own channel index. On
                        // the other channel the source stays None.
                        case TriggerSource.InternalChanAADC:
                            if (chanIdx == 0)
                            {
                                triggerSource = ReceiverChannel.TriggerSources.InternalTriggerAMagnitude;
                                HysteresisMagnitude = m_TriggerHysteresisAdc;
                            }
                            break;
                        case TriggerSource.InternalChanBADC:
                            if (chanIdx == 1)
                            {
                                triggerSource = ReceiverChannel.TriggerSources.InternalTriggerAMagnitude;
                                HysteresisMagnitude = m_TriggerHysteresisAdc;
                            }
                            break;
                        case TriggerSource.InternalChanAMagnitude:
                            if (chanIdx == 0)
                            {
                                triggerSource = ReceiverChannel.TriggerSources.ChannelMagnitude;
                            }
                            break;
                        case TriggerSource.InternalChanBMagnitude:
                            if (chanIdx == 1)
                            {
                                triggerSource = ReceiverChannel.TriggerSources.ChannelMagnitude;
                            }
                            break;
                        case TriggerSource.InternalChanAI:
                            if (chanIdx == 0)
                            {
                                triggerSource = ReceiverChannel.TriggerSources.ChannelAInphase;
                            }
                            break;
                        case TriggerSource.InternalChanBI:
                            if (chanIdx == 1)
                            {
                                triggerSource = ReceiverChannel.TriggerSources.ChannelAInphase;
                            }
                            break;
                        case TriggerSource.InternalChanAQ:
                            if (chanIdx == 0)
                            {
                                triggerSource = ReceiverChannel.TriggerSources.ChannelQuadrature;
                            }
                            break;
                        case TriggerSource.InternalChanBQ:
                            if (chanIdx == 1)
                            {
                                triggerSource = ReceiverChannel.TriggerSources.ChannelQuadrature;
                            }
                            break;
                        case TriggerSource.PowerSearch:
                            triggerSource = ReceiverChannel.TriggerSources.ChannelMagnitude;
                            // Power search and time-qualified sources change the caller's config
                            // to triggered continuous, and GetTriggerMode below reads that change.
                            trigConfig.TriggerMode = TriggerModeEnum.TriggeredContinuous;
                            break;
                        case TriggerSource.InternalTimeQualified:
                            triggerSource = ReceiverChannel.TriggerSources.None;
                            // Next line was inserted to fix an FA where FMT stops every so often.
                            trigConfig.TriggerMode = TriggerModeEnum.TriggeredContinuous;
                            break;
                        case TriggerSource.Periodic:
                            triggerSource = ReceiverChannel.TriggerSources.None;
                            break;
                        case TriggerSource.None:
                            triggerSource = ReceiverChannel.TriggerSources.Continuous;
                            break;
                        case TriggerSource.InternalFreqMaskTrigger:
                            triggerSource = ReceiverChannel.TriggerSources.None;
                            break;
                        default:
                            PhysicsTrace.Trace(TraceEventType.Critical, @"FeldsparReceiverTrigger::SetupInternalTrigger() - TriggerType is not one of the internal trigger types");
                            break;
                    }
                    // Mode is read after the switch, so any mode that was overridden above takes
                    // effect.
                    chan.TriggerSource = triggerSource;
                    chan.TriggerMode = GetTriggerMode(trigConfig);
                    // the trigger holdoff control has been moved to ReceiverApi
                    if (trigConfig.TriggerHoldoff == 0.0)
                    {
                        chan.TriggerHoldoff = 0; // Receiver level trigger holdoff off
                        m_ReceiverApi.ReceiverApi.SyncScope = GetSyncScope(trigConfig);
                    }
                    else
                    {
                        m_ReceiverApi.ReceiverApi.SyncScope = SyncScopes.LocalMultiChannel;
                        chan.TriggerHoldoff = (uint)(trigConfig.TriggerHoldoff * chan.InputSampleRate * m_ReceiverApi.AdcSamplesPerClock);
                    }
                    
                    if (trigConfig.HasStreamingMark(TriggerSource.ExternalMagnitude) || trigConfig.SegmentedCapture)
                    {
                        chan.GenerateMagnitudeMark = true;
                    }
                    else
                    {
                        chan.GenerateMagnitudeMark = false;
                    }
                    chan.TriggerLevel = CalculateInternalTriggerLevel(trigConfig);
                    SetupTriggerDelayAndGlitchMask(trigConfig, chan, chanIdx, false);
                    chan.TriggerSlope = trigConfig.TriggerSlopeInvert ? TriggerSlopes.Negative : TriggerSlopes.Positive;
                    // ADC sources use the larger ADC hysteresis; every other source keeps the
                    // magnitude hysteresis.
                    chan.TriggerHysteresis = HysteresisMagnitude;
                    m_ReceiverApi.ReceiverApi.TimeShift(trigConfig.FrameTrigOffset, chanIdx);
                    // The receiver arm is required only for receiver routing with a real source,
                    // and under paired sync only when forced. Otherwise the arm follows
                    // ForceTriggerArm.
                    if (trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver
                        && chan.TriggerSource != ReceiverChannel.TriggerSources.None
                        && (!trigConfig.PairedSync || (trigConfig.PairedSync && trigConfig.ForceTriggerArm)))
                    {
                        chan.TriggerArmRequired = true;
                    }
                    else
                    {
                        chan.TriggerArmRequired = trigConfig.ForceTriggerArm;
                    }
                }
                // Common for Internal FreeRun and Internal Sources
                SetupFrequencyMaskTrigger(trigConfig, chan);
                SetupTimeQualifiedTrigger(trigConfig, chan);

                using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                {
                    // Events are cleared for the configured channel only, so stale events for it
                    // are not taken as new ones.
                    if (chanIdx == 0)
                    {
                        m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.InternalTriggerAMagnitude | ReceiverEvents.A);
                    }
                    else
                    {
                        m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.InternalTriggerBMagnitude | ReceiverEvents.B);
                    }
                }
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "FeldsparReceiverTrigger: Missing Receiver API");
            }
        }

        /// <summary>
        /// Method to enable external trigger
        /// </summary>
        /// <param name="trigConfig">
        /// Object containing external trigger information
        /// </param>
        /// <param name="chanIdx">
        /// trigger channels index
        /// </param>
        /// <param name="abortHandler">
        /// Abort event handle used to generate exceptions
        /// </param>
        public virtual void SetupExternalTrigger(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
                // Get the Receiver API
                IFCalibration receiverAPI = m_ReceiverApi.ReceiverApi.Calibration as IFCalibration;
                
                // Get the channel reference for easier access to the channel
                ReceiverChannel chan = m_ReceiverApi.ReceiverApi.Channels[chanIdx];

                if (m_TriggerDelayRemainderInSecs == null)
                {
                    m_TriggerDelayRemainderInSecs = new double[m_ReceiverApi.ReceiverApi.Channels.Length];
                }

                // setup the sync mode
                SetupSyncModeAndScope(trigConfig);

                // Enable allpass filter, applies trigger delay adjustment in receiver's
                receiverAPI.DelayAdjust = trigConfig.TriggerLatencyAdjust * chan.InputSampleRate;                
                // The rising-edge source is fixed here; inversion is done through TriggerSlope.
                chan.TriggerSource = ReceiverChannel.TriggerSources.ExternalTriggerRisingEdge;
                m_ReceiverApi.ReceiverApi.ExternalTriggerSelect = trigConfig.RxExtTrigSelect;
                chan.TriggerMode = GetTriggerMode(trigConfig);
                
                // I'm using the Receivers internal trigger slope since the early release of the NextGen boards, so there's no reason
                // not to keep using it, but that means I need to change this back for legacy modules that don't support
                // the settled modes.
                switch (trigConfig.TriggerControlRoute)
                {
                    // The external route leaves slope inversion to the external path, so the
                    // receiver always uses a positive slope.
                    case SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig:
                        chan.TriggerSlope = TriggerSlopes.Positive;
                        break;

                    default:
                        chan.TriggerSlope = trigConfig.TriggerSlopeInvert ? TriggerSlopes.Negative : TriggerSlopes.Positive;
                        break;
                }
                

                if (trigConfig.HasStreamingMark(TriggerSource.ExternalMagnitude) || trigConfig.SegmentedCapture)
                {
                    chan.GenerateMagnitudeMark = true;
                }
                else
                {
                    chan.GenerateMagnitudeMark = false;
                }

                if (trigConfig.HasStreamingMark(TriggerSource.ExternalMagnitude))
                {
                    double markTriggerLevel = 0.0;
                    // Mark 1 takes precedence when both marks use external magnitude.
                    if (trigConfig.StreamingMark1Setup.Source == TriggerSource.ExternalMagnitude)
                    {
                        markTriggerLevel = trigConfig.StreamingMark1Setup.Level;
                    }
                    else if (trigConfig.StreamingMark2Setup.Source == TriggerSource.ExternalMagnitude)
                    {
                        markTriggerLevel = trigConfig.StreamingMark2Setup.Level;
                    }
                    // A mark level in dBm is made linear as 10^((dBm-10)/20). Example: 10 dBm
                    // gives 1.0, and -10 dBm gives 0.1.
                    chan.TriggerLevel = CalculateInternalTriggerLevel(trigConfig, trigConfig.FeldsparMarkType, Math.Pow(10.0, (markTriggerLevel - 10.0) / 20.0));
                }
                
                if (trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig)
                {
                    chan.TriggerHoldoff = 0;
                    SetupTriggerDelayAndGlitchMask(trigConfig, chan, chanIdx, true);
                }
                else
                {
                    chan.TriggerHoldoff = (uint)(trigConfig.TriggerHoldoff * chan.InputSampleRate * m_ReceiverApi.AdcSamplesPerClock);
                    SetupTriggerDelayAndGlitchMask(trigConfig, chan, chanIdx, false);
                }

                m_ReceiverApi.ReceiverApi.SyncScope = GetSyncScope(trigConfig);
                // The mode is set twice; this second write reflects the config at this point.
                chan.TriggerMode = GetTriggerMode(trigConfig);
                if (trigConfig.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver)
                {
                    chan.TriggerArmRequired = true;
                }
                else
                {
                    chan.TriggerArmRequired = trigConfig.ForceTriggerArm;
                }
                SetupFrequencyMaskTrigger(trigConfig, chan);
                SetupTimeQualifiedTrigger(trigConfig, chan);

                if (trigConfig.SegmentedCapture)
                {
                    switch (trigConfig.SegmentTrigger)
                    {
                        case TriggerSource.External1:
                        case TriggerSource.External2:
                        case TriggerSource.Imiever:
                        case TriggerSource.Vtuned:
                            m_ReceiverApi.ReceiverApi.SegmentedCapture.TriggerSource = FPGA.SegmentedCaptureControlRegister.TriggerSource.External;
                            break;

                        // The segment level is converted from dBm the same way as the mark, then
                        // scaled and limited as channel A magnitude. Segment magnitude setup runs
                        // last, so its level, hysteresis and slope override the earlier settings.
                        case TriggerSource.ExternalMagnitude:
                            m_ReceiverApi.ReceiverApi.SegmentedCapture.TriggerSource = FPGA.SegmentedCaptureControlRegister.TriggerSource.Magnitude;

                            // convert the dBm back to a linear number for the STA
                            double level = Math.Pow(10.0, (trigConfig.SegmentTriggerLevel - 10) / 20);

                            chan.TriggerLevel = CalculateInternalTriggerLevel(trigConfig, TriggerSource.InternalChanAMagnitude, level);

                            // Set the hysteresis for good triggering on a changing magnitude signal
                            chan.TriggerHysteresis = chan.TriggerLevel * 0.05;

                            switch (trigConfig.SegmentTriggerSlope)
                            {
                                case TriggerSlope.Positive:
                                    chan.TriggerSlope = TriggerSlopes.Positive;
                                    break;
                                // Any slope other than positive is treated as negative.
                                case TriggerSlope.Negative:
                                default:
                                    chan.TriggerSlope = TriggerSlopes.Negative;
                                    break;
                            }
                            break;

                    }
                }

                using (new DriverPortContext(m_ReceiverApi.DevicePort, abortHandler))
                {
                    if (chanIdx == 0)
                    {
                        m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.ExternalTriggerRisingEdge | ReceiverEvents.A);
                    }
                    else
                    {
                        // Channel B clears the internal B magnitude event, not an external edge
                        // event.
                        m_ReceiverApi.ReceiverApi.ClearEvents(ReceiverEvents.InternalTriggerBMagnitude | ReceiverEvents.B);
                    }
                }
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "FeldsparReceiverTrigger: Missing Receiver API");
            }
        }

        /// <summary>
        /// Method to enable external trigger for list measurements
        /// </summary>
        /// <param name="trigConfig">
        /// Object containing external trigger information
        /// </param>
        /// <param name="chanIdx">
        /// trigger channels index
        /// </param>
        /// <param name="abortHandler">
        /// Abort event handle used to generate exceptions
        /// </param>
        public virtual void SetupExternalTriggerForList(SacqTriggerConfig trigConfig, int chanIdx, AbortHandler abortHandler)
        {
        }
        /// <summary>
        /// Method to verify trigger armed state when used with an external gate source.
        /// </summary>
        /// <param name="trigConfig">
        /// Trigger configuration object
        /// </param>
        /// <param name="abortHandler">
        /// Abort event handle used to generate exceptions
        /// </param>
        /// <param name="chanIdx">
        /// Channel Index.
        /// </param>
        /// <returns>
        /// returns SacqReturnCODE.sacqReturnOK if trigger armed event happened or appropriate error code
        /// </returns>
        public virtual SacqReturnCODE VerifyTriggerArm(SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx)
        {
            SacqReturnCODE retCode = SacqReturnCODE.sacqReturnOK;
            // This flag is set for the whole wait and cleared before returning. The early return
            // on a settle failure leaves it set.
            trigConfig.SignalWaitingToArmTriggerState(true);

            if ((retCode = WaitForSettle(trigConfig, abortHandler, chanIdx)) != SacqReturnCODE.sacqReturnOK)
            {
                return retCode;
            }
            
            if (chanIdx == 0)
            {
                // A channel with no input data selected is not waited on and reports OK.
                if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null
                    && m_ReceiverApi.ReceiverApi.Channels[0].InputDataSelect != ReceiverChannel.DataSelection.None)
                {
                    retCode = VerifyEvent(abortHandler, ReceiverEvents.TriggerArmedA, -1);
                }
            }
            else
            {
                if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null
                    && m_ReceiverApi.ReceiverApi.Channels[1].InputDataSelect != ReceiverChannel.DataSelection.None)
                {
                    retCode = VerifyEvent(abortHandler, ReceiverEvents.TriggerArmedB, -1);
                }
            }
            trigConfig.SignalWaitingToArmTriggerState(false);

            return retCode;
        }

        /// <summary>
        /// Method to unblock the magnitude trigger source
        /// </summary>
        public void UnblockMagnitudeTrigger()
        {
            m_ReceiverApi.ReceiverApi.BlockMagnitudeTrigger(false);
        }

        /// <summary>
        /// Method to enable FMT cross trigger between receivers.
        /// </summary>
        /// <param name="enable">
        /// Enables (true) or Disables (false) FMT cross trigger
        /// </param>
        public void EnableFMTCrossTrigger(bool enable)
        {
            m_ReceiverApi.ReceiverApi.EnableFMTCrossTrigger(enable);
        }

        /// <summary>
        /// Method to verify the trigger event arrived
        /// </summary>
        /// <param name="abortHandler">
        /// Owning actions abort handle.
        /// </param>
        /// <param name="chanIdx">
        /// Physical trigger channel.
        /// </param>
        /// <param name="msTimeout">
        /// wait timeout.
        /// </param>
        /// <returns>
        /// SacqReturnCODE holding the status of failure or success
        /// </returns>
        public virtual SacqReturnCODE VerifyTrigger(AbortHandler abortHandler, int chanIdx, int msTimeout)
        {
            SacqReturnCODE retCode = SacqReturnCODE.sacqReturnOK;

            // A non-zero alternate event replaces the per-channel trigger event for every channel.
            if (m_AlternateRunEvent != 0)
            {
                retCode = VerifyEvent(abortHandler, m_AlternateRunEvent, msTimeout);
            }
            else
            {
                if (chanIdx == 0)
                {
                    retCode = VerifyEvent(abortHandler, ReceiverEvents.TriggerA, msTimeout);
                }
                else
                {
                    retCode = VerifyEvent(abortHandler, ReceiverEvents.TriggerB, msTimeout);
                }
            }

            return retCode;
        }

        /// <summary>
        /// Method to wait for both the trigger settle and trigger arm events
        /// </summary>
        /// <param name="trigConfig">
        /// Trigger configuration object
        /// </param>
        /// <param name="abortHandler">
        /// Abort event handle used to generate exceptions
        /// </param>
        /// <param name="chanIdx">
        /// Physical trigger channel.
        /// </param>
        /// <returns>
        /// SacqReturnCODE holding the status of failure or success
        /// </returns>
        public virtual SacqReturnCODE WaitForSettle(SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx)
        {
            SacqReturnCODE retCode = SacqReturnCODE.sacqReturnOK;

            // With an external route the receiver is neither flushed nor armed here; it is only
            // armed when ForceTriggerArm is set.
            if (trigConfig.TriggerControlRoute != SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig)
            {
                // To avoid attempting to allow the receiver data acquisition to settle with the old trigger
                // path being present, any data currently in the FIFO must be flushed so that we can wait for
                // the settling pulse from the new path to indicate a known start of settling.
                FlushIoBuffers();
                HadsHardwareSettling.Instance.WaitForSettling(false, false);
            }

            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
                // If the UseSettled capability is set we need to wait for the settled status bit
                // before requesting the trigger arm so that external trigger outputs can propagate
                // into a measurement path.
                // Added a check to ensure the application wants to "wait" for the "settled" event before waiting, normally this is ON.
                if (trigConfig.UseSettled && m_ReceiverApi.ReceiverApi.RxFpga.HaveCapability(FPGA.Capability.OutputSettling))
                {
                    FPGA.StatusRegister settledStatus = m_ReceiverApi.ReceiverApi.RxFpga.Status;
                    settledStatus.Read();
                    // The status is re-read after each settling edge because an edge alone does
                    // not mean the settled bit is set. The loop ends on the bit or on the first
                    // failed wait; a wait of -1 has no timeout.
                    while (settledStatus.Settled == 0 && retCode == SacqReturnCODE.sacqReturnOK)
                    {
                        retCode = VerifyEvent(abortHandler, ReceiverEvents.SettlingInputRisingEdge, -1);
                        settledStatus.Read();
                    }

                }
                if (trigConfig.TriggerControlRoute != SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig)
                {
                    if (!m_ReceiverApi.ReceiverApi.ControlStream.Enabled)
                    {
                        if(trigConfig.TriggerType == TriggerSource.PowerSearch)
                        {
                            // Mask 3 arms channels A and B together for power search.
                            m_ReceiverApi.ReceiverApi.TriggerArm(3); //trigarm receivers A and B
                        }
                        else if (trigConfig.TriggerType != TriggerSource.FMI && chanIdx != -1
                            && (!trigConfig.PairedSync || (trigConfig.PairedSync && trigConfig.ForceTriggerArm)))
                        {
                            //to prevent the Free Run issue, add the Chan index which is -1 as default to bypass tach arm for Free Run
                            m_ReceiverApi.ReceiverApi.TriggerArm(1 << chanIdx);
                        }
                    }
                    else
                    {
                        // With the control stream enabled the arm is written as a raw command
                        // instead of through TriggerArm.
                        m_ReceiverApi.ReceiverApi.RxFpga.Command.Write(0x800); // trigger arm
                    }
                }
                else if (trigConfig.ForceTriggerArm && m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                {
                        m_ReceiverApi.ReceiverApi.TriggerArm(1 << chanIdx);
                    }
            }
            return retCode;
        }

        /// <summary>
        /// Method to force trigger when arming the source.  Gets around the startup issue with some
        /// of the data sources in the receiver.
        /// </summary>
        /// <param name="chanIdx">
        /// Physical trigger channel.
        /// </param>
        public virtual void ForceTrigger(int chanIdx)
        {
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
                // The receiver is stopped before the source change is applied, then restarted and
                // re-armed only if the channel needs arming.
                m_ReceiverApi.ReceiverApi.Stop();
                m_ReceiverApi.ReceiverApi.Channels[chanIdx].TriggerSource = ReceiverChannel.TriggerSources.Continuous;
                m_ReceiverApi.ReceiverApi.Apply();
                m_ReceiverApi.ReceiverApi.Start();
                if (m_ReceiverApi.ReceiverApi.Channels[chanIdx].TriggerArmRequired)
                {
                    m_ReceiverApi.ReceiverApi.TriggerArm(1 << chanIdx);
                }
            }
        }

        /// <summary>
        /// Method to shutdown trigger, used to power down
        /// </summary>
        public virtual void ShutdownTrigger()
        {
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
                m_ReceiverApi.ReceiverApi.Stop();
                UnblockMagnitudeTrigger();
                EnableFMTCrossTrigger(false);
            }
        }

        /// <summary>
        /// Method to calculate the trigger cost given the settings provided
        /// </summary>
        /// <param name="trigConfig">Trigger configuration data</param>
        /// <param name="channelFilterTaps">The number of taps in the Channel Filter</param>
        /// <param name="sampleRate">The sample rate in samples/sec</param>
        /// <returns>Trigger Cost in Seconds (assumes no FMT running), but >effective acquisition time< if FMT is running</returns>
        public static double CalculateTriggerCost(SacqTriggerConfig trigConfig, int channelFilterTaps, double sampleRate)
        {
            // Cost in filter cycles is about 2N + 6 log2(N) + 10 for N taps. Example: 64 taps
            // gives 128 + 36 + 10 = 174 cycles, which at 10 MHz is 17.4 us.
            double logChannelFilterTaps = 2 * channelFilterTaps + 6 * Math.Log(channelFilterTaps, 2) + 10;
            // Log of zero or a negative count is not finite, so a missing filter costs nothing;
            // this overrides the value computed above.
            if (channelFilterTaps <= 0)
                logChannelFilterTaps = 0;
            double triggerCost = logChannelFilterTaps / sampleRate;
            // Let's be conservative here and assume half the data is throw out on a Flyby because of the statement
            // that it takes about 2xlog2(N) cycles to get through the filters
            if (!trigConfig.InternalFreeRun && 
                trigConfig.TriggerType != TriggerSource.ExternalMagnitude && 
                trigConfig.TriggerType != TriggerSource.InternalChanAMagnitude && 
                trigConfig.TriggerType != TriggerSource.InternalChanBMagnitude)
            {
                triggerCost = triggerCost * 2;
            }
            return triggerCost;
        }


        /// <summary>
        /// Calculates the Minimum FFT Counts required for FMT operation.  
        /// </summary>
        /// <param name="sampleRate">Sample Rate in Samples/sec</param>
        /// <param name="pointsPerFFT">Points per FFT</param>
        /// <returns>Minimum number of FFT counts for full FMT Operation</returns>
        public static int CalculateMinFFTCounts(double sampleRate, double pointsPerFFT)
        {
            int retVal = 1;
            // With the FT2 option a single FFT count is enough; otherwise enough FFTs are needed
            // to cover the minimum FMT duration.
            if (!PathModelOptions.Instance.IsOption("FT2"))
            {
                double minTimeSamples = sm_MinimumTimeDurationForFMT * sampleRate;
                double minBlocksPerFFT = pointsPerFFT;
                // A zero or negative block size or time leaves the result at 1 rather than
                // dividing by zero.
                if (minBlocksPerFFT > 0 && minTimeSamples > 0)
                {
                    // Rounded up so the covered time is never shorter than the minimum. Example:
                    // 15 us at 100 MHz is 1500 samples; with 512 points per FFT that is ceil(2.93)
                    // = 3.
                    retVal = (int)Math.Ceiling(minTimeSamples / minBlocksPerFFT);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Method to get the trigger delay remainder in seconds
        /// </summary>
        /// <param name="chanIdx">
        /// Physical trigger channel.
        /// </param>
        /// <returns>
        /// Remaining trigger delay in seconds.
        /// </returns>
        public virtual double GetTriggerDelayRemainderInSecs(int chanIdx)
        {
            double retVal = 0.0;
            // A channel never set up, or an index past the array, gives 0 rather than throwing. A
            // negative index is not checked.
            if (m_TriggerDelayRemainderInSecs != null && chanIdx < m_TriggerDelayRemainderInSecs.Length)
            {
                retVal = m_TriggerDelayRemainderInSecs[chanIdx];
            }
            return retVal;
        }
        #endregion //Public Functions
        
        #region Internal Functions
        
        /// <summary>
        /// Method to wait for the given event with timeout
        /// </summary>
        /// <param name="abortHandler">Abort event handle to generate exceptions</param>
        /// <param name="verifyEvent">Event to be waited on</param>
        /// <param name="msTimeout">Timeout to wait for the event in millisecs </param>
        /// <returns>SacqReturnCODE holding the status of failure or success</returns>
        public SacqReturnCODE VerifyEvent(AbortHandler abortHandler, ReceiverEvents verifyEvent, int msTimeout)
        {
            Boolean abortRequest = false;
            try
            {
                if(m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
                {
                    // WaitForEvent reports abort and timeout as exceptions, which are turned into
                    // return codes. Any other exception becomes an acquisition failure. When the
                    // API is missing this returns OK without waiting.
                    m_ReceiverApi.ReceiverApi.WaitForEvent(verifyEvent, msTimeout, abortHandler.getAbortEvent(ref abortRequest));
                }
            }
            catch (Agilent.CommonBaseband.HWControl.AbortException)
            {
                // Nothing to do here. 
                return SacqReturnCODE.sacqReturnABORTED;
            }
            catch (Agilent.CommonBaseband.HWControl.TimeoutException)
            {
                return SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT;
            }
            catch // Internal error
            {
                return SacqReturnCODE.sacqReturnACQ_FAILURE;
            }
            finally
            {
                // Be sure to always release/reset the hardware abort handler
                abortHandler.releaseAbortEvent();
            }
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Method to setup the trigger delay and glitch mask.
        /// </summary>
        /// <param name="trigConfig">
        /// Trigger configuration object.
        /// </param>
        /// <param name="rxChannel">
        /// RxFpga channel.
        /// </param>
        /// <param name="chanIdx">
        /// Physical trigger channel.
        /// </param>
        /// <param name="disableTriggerLevelStable">
        /// If true, disables the trigger stable check.
        /// </param>
        private void SetupTriggerDelayAndGlitchMask(SacqTriggerConfig trigConfig, ReceiverChannel rxChannel, int chanIdx, bool disableTriggerLevelStable)
        {
            // Cleared first so a stale remainder from an earlier setup is not left behind for this
            // channel. The array must already exist; both setup methods allocate it before calling
            // here.
            m_TriggerDelayRemainderInSecs[chanIdx] = 0.0;
            // TriggerDelay is whole samples at the channel rate; the cast truncates toward zero,
            // so the fraction lost here is what the remainder at the end of this method records.
            // Example: 1.5 us at 10 MHz gives 15 samples plus the filter adjust.
            rxChannel.TriggerDelay = (int)(trigConfig.TriggerDelaySec * (rxChannel.SampleRate)) + trigConfig.TriggerFilterDelayAdjust;
            // reqDelaySecs is the exact delay asked for, in seconds, including the filter adjust,
            // and is kept in step with every sample added to TriggerDelay below so the remainder
            // stays a true difference.
            double reqDelaySecs = trigConfig.TriggerDelaySec + (double)trigConfig.TriggerFilterDelayAdjust / rxChannel.SampleRate;

            if (disableTriggerLevelStable == true)
            {
                rxChannel.TriggerLevelStable = 0;
            }
            else
            {
                double sampleRateInUse;
                bool postTriggerDelayCanUseADCClock;

                // The external source counts the mask at the input rate and cannot shift the
                // post-trigger delay by it; internal sources use the channel rate.
                if (rxChannel.TriggerSource == ReceiverChannel.TriggerSources.ExternalTriggerRisingEdge)
                {
                    sampleRateInUse = rxChannel.InputSampleRate;
                    postTriggerDelayCanUseADCClock = false;
                }
                else
                {
                    sampleRateInUse = rxChannel.SampleRate;
                    postTriggerDelayCanUseADCClock = true;
                }

                int samples = 0;

                // Only one glitch mask is used: a non-zero high mask wins and the low mask is then
                // ignored.
                if (trigConfig.GlitchMaskHigh != 0.0)
                {
                    if (trigConfig.TriggerSlopeInvert == true)
                    {
                        // A negative count selects the opposite level for the stable check; the
                        // sign follows from the slope and which mask is set, not from the sign of
                        // the input.
                        samples = -1 * (int)(trigConfig.GlitchMaskHigh * sampleRateInUse);
                    }
                    else
                    {
                        samples = (int)(trigConfig.GlitchMaskHigh * sampleRateInUse);
                        // When the mask qualifies the level the trigger fires after, the
                        // post-trigger delay is lengthened by the mask time so the captured data
                        // still lines up with the edge. This is only done off the channel rate;
                        // for the external source it is skipped.
                        if (postTriggerDelayCanUseADCClock == true)
                        {
                            rxChannel.TriggerDelay += (int)(trigConfig.GlitchMaskHigh * rxChannel.SampleRate);
                            reqDelaySecs += trigConfig.GlitchMaskHigh;
                        }
                    }
                }
                else if (trigConfig.GlitchMaskLow != 0.0)
                {
                    if (trigConfig.TriggerSlopeInvert == true)
                    {
                        samples = (int)(trigConfig.GlitchMaskLow * sampleRateInUse);
                        if (postTriggerDelayCanUseADCClock == true)
                        {
                            rxChannel.TriggerDelay += (int)(trigConfig.GlitchMaskLow * rxChannel.SampleRate);
                            reqDelaySecs += trigConfig.GlitchMaskLow;
                        }
                    }
                    else
                    {
                        samples = -1 * (int)(trigConfig.GlitchMaskLow * sampleRateInUse);
                    }
                }

                // input glitch masks are limited when the sample rates are high
                rxChannel.TriggerLevelStable = rxChannel.LimitTriggerLevelStableValue(samples, rxChannel.TriggerSource, m_ReceiverApi.ReceiverApi.SyncScope);
                // The channel may clamp the value at high sample rates; a warning then reports the
                // time that was actually applied.
                if (rxChannel.TriggerLevelStable != samples)
                {
                    double possibleTime = (double)rxChannel.TriggerLevelStable / sampleRateInUse;
                    insertError(ReportEnumType.WARNING, "input glitch mask value is too big and had to be limited - " + possibleTime.ToString());
                }
            }
            // The remainder is requested seconds minus what the whole-sample TriggerDelay
            // delivers. Example: 1.55 us at 10 MHz gives 15 samples, so 0.05 us is left over and
            // is returned by GetTriggerDelayRemainderInSecs. It is also written when the
            // level-stable check is disabled.
            m_TriggerDelayRemainderInSecs[chanIdx] = reqDelaySecs - (double)rxChannel.TriggerDelay / rxChannel.SampleRate;  
        }

        /// <summary>
        /// Method to setup the sync mode and sync scope for the current settings
        /// </summary>
        /// <param name="trigConfig">
        /// Trigger configuration object.
        /// </param>
        private void SetupSyncModeAndScope(SacqTriggerConfig trigConfig)
        {
            Receiver rx = m_ReceiverApi.ReceiverApi;

            // An unlisted sync route leaves the receiver's scope, mode and settle wait as they
            // were.
            switch (trigConfig.CurrentSyncRoute)
            {
                case SyncConfig.InternalSettling:
                    rx.SyncScope = SyncScopes.Global;
                    rx.SyncMode = SyncModes.Normal;
                    rx.WaitForSettle = SettledWait.Enabled;
                    break;
                case SyncConfig.ExternalSettling:
                    rx.SyncScope = SyncScopes.Global;
                    rx.SyncMode = SyncModes.Slave;
                    rx.WaitForSettle = SettledWait.Enabled;
                    break;
                case SyncConfig.Local:
                    // A local route changes only mode and settle wait, not the scope; the scope is
                    // set afterwards by the caller.
                    if (trigConfig.PairedSync)
                    {
                        rx.SyncMode = SyncModes.Paired;
                    }
                    else
                    {
                        rx.SyncMode = SyncModes.Normal;
                    }
                    rx.WaitForSettle = SettledWait.Disabled;
                    break;
            }

        }

        /// <summary>
        /// Method to program both the FMT trigger configuration and the 
        /// amplitude versus frequency masking information
        /// </summary>
        /// <param name="trigConfig">
        /// Trigger configuration object.
        /// </param>
        /// <param name="rxChannel">
        /// RxFpga channel.
        /// </param>
        private void SetupFrequencyMaskTrigger(SacqTriggerConfig trigConfig, ReceiverChannel rxChannel)
        {
            if (trigConfig.FrequencyMaskTriggerSpecification != null
                && (trigConfig.TriggerType == TriggerSource.InternalFreqMaskTrigger || trigConfig.HasStreamingMark(TriggerSource.InternalFreqMaskTrigger)))
            {
                // Program FMT Trigger control to determine if triggering is desired over an amplitude window in frequency.
                switch (trigConfig.FrequencyMaskTriggerSpecification.TriggerCriteria)
                {
                    // An unknown criterion falls back to pass.
                    default:
                    case SAPhysics.FrequencyMaskTrigger.TriggerCriteriaEnum.pass:
                        rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.PassCriteria;
                        break;
                    case SAPhysics.FrequencyMaskTrigger.TriggerCriteriaEnum.fail:
                        rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.FailCriteria;
                        break;
                    case SAPhysics.FrequencyMaskTrigger.TriggerCriteriaEnum.passToFail:
                        rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.PassToFailTransition;
                        break;
                    case SAPhysics.FrequencyMaskTrigger.TriggerCriteriaEnum.failToPass:
                        rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.FailToPassTransition;
                        break;
                    case SAPhysics.FrequencyMaskTrigger.TriggerCriteriaEnum.anyTransition:
                        rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.AnyTransition;
                        break;
                    case SAPhysics.FrequencyMaskTrigger.TriggerCriteriaEnum.failToPassToFail:
                        rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.FailToPassToFailTransition;
                        break;
                }

                // Program FMT trigger to control whether triggering is desired above/below or inside/outside a amplitude mask.
                bool upperMaskEnable = false;
                bool lowerMaskEnable = false;
                switch (trigConfig.FrequencyMaskTriggerSpecification.TriggerMask)
                {
                    case SAPhysics.FrequencyMaskTrigger.TriggerMaskEnum.limitLine:
                        upperMaskEnable = true;
                        lowerMaskEnable = true;
                        break;
                    case SAPhysics.FrequencyMaskTrigger.TriggerMaskEnum.lowerMask:
                        lowerMaskEnable = true;
                        break;
                    case SAPhysics.FrequencyMaskTrigger.TriggerMaskEnum.none:
                    case SAPhysics.FrequencyMaskTrigger.TriggerMaskEnum.upperMask:
                    // An unknown mask choice, or none, falls back to an upper mask only.
                    default:
                        upperMaskEnable = true;
                        break;
                }

                // The bin counts come from the channel before the arrays are built, since
                // SetupFMTArrays sizes and fills them from these fields.
                m_FMTAmplitudeBins = rxChannel.DisplayedAmplitudeBins;
                m_FMTFrequencyBins = rxChannel.DisplayedFrequencyBins;

                // build the upper and lower array of register values for this specific mask and algorithm setup
                rxChannel.TrigFMTMaskChange = SetupFMTArrays(trigConfig, rxChannel.SampleRate, upperMaskEnable, lowerMaskEnable);
                rxChannel.TrigFMTUpperMaskValues = m_FMTUpperMaskAmplitudeValues;
                rxChannel.TrigFMTLowerMaskValues = m_FMTLowerMaskAmplitudeValues;

                // reset the minimum FFT counts in the software in case the overlap points have been 
                // updated, the MinFFTCounts are updated in the Filter Manager so although this is
                // somewhat redundant it is important
                double pointsPerFFT = 1024.0 - m_ReceiverApi.ReceiverApi.RTSA.OverlapPoints;
                rxChannel.TrigFMTMinFFTCount = CalculateMinFFTCounts(rxChannel.SampleRate, pointsPerFFT);
            }
            else
            {
                rxChannel.TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.None;
            }

            switch (trigConfig.CurrentCardCageTrigger)
            {
                case SharedCardCageTrigger.Trigger:
                    // Trigger-only routing uses card route 2; sync, both and unknown values use 1.
                    rxChannel.TrigFMTCardRoute = 0x02;
                    break;
                case SharedCardCageTrigger.Sync:
                case SharedCardCageTrigger.Both:
                default:
                    rxChannel.TrigFMTCardRoute = 0x01;
                    break;
            }

            // enable/disable if just generic or FMT Trigger is true
            // need to set back false or else it will be left at TRUE.
            rxChannel.TrigFMTOutputEnabled = (trigConfig.TriggerType == TriggerSource.InternalFreqMaskTrigger);
        }

        private bool SetupFMTArrays(SacqTriggerConfig trigConfig, double sampleRate, bool upperMaskEnable, bool lowerMaskEnable)
        {
            bool maskArrayContentChanged = false;

            FreqRespUtility freqRespUtility = FreqRespUtility.Instance;

            // retrieve the relevant spec data
            SAPhysics.FrequencyMaskTrigger.FrequencyMaskTriggerSetup triggerSpec = trigConfig.FrequencyMaskTriggerSpecification;

            // make sure that the internal array holding register values can accomodate this setting
            if (m_FMTFrequencyBins > m_FMTUpperMaskAmplitudeValues.Length)
            {
                m_FMTUpperMaskAmplitudeValues = new int[m_FMTFrequencyBins];
            }
            if (m_FMTFrequencyBins > m_FMTLowerMaskAmplitudeValues.Length)
            {
                m_FMTLowerMaskAmplitudeValues = new int[m_FMTFrequencyBins];
            }

            // Get the amplitude mask data settings and update the hardware
            double[] fmtRealFrequencyPoints = triggerSpec.UpperFrequencyPoints;
            double[] fmtRealAmplitudePoints = triggerSpec.UpperAmplitudePoints;
            double[] fmtLowerRealFrequencyPoints = triggerSpec.LowerFrequencyPoints;
            double[] fmtLowerRealAmplitudePoints = triggerSpec.LowerAmplitudePoints;

            // if this mask isn't enabled or the points are not available, disable it
            bool useUpperMask = (upperMaskEnable && (fmtRealFrequencyPoints != null && fmtRealFrequencyPoints.Length > 0) &&
                (fmtRealAmplitudePoints != null && fmtRealAmplitudePoints.Length > 0));
            bool useLowerMask = (lowerMaskEnable && (fmtLowerRealFrequencyPoints != null && fmtLowerRealFrequencyPoints.Length > 0) &&
                (fmtLowerRealAmplitudePoints != null && fmtLowerRealAmplitudePoints.Length > 0));

            // see if we need to use the size and offset setting to reduce the points 
            int sizeToUseInAPTableUp = triggerSpec.Size;
            int offsetToUseInAPTableUp = triggerSpec.Offset;
            int sizeToUseInAPTableLow = triggerSpec.Size;
            int offsetToUseInAPTableLow = triggerSpec.Offset;

            if (useUpperMask)
            {
                // A size of zero means the whole point list is used, and the offset is ignored in
                // that case.
                if (sizeToUseInAPTableUp == 0 || sizeToUseInAPTableUp >= fmtRealFrequencyPoints.Length)
                {
                    sizeToUseInAPTableUp = fmtRealFrequencyPoints.Length;
                    offsetToUseInAPTableUp = 0;
                }
            }
            if (useLowerMask)
            {
                if (sizeToUseInAPTableLow == 0 || sizeToUseInAPTableLow >= fmtLowerRealFrequencyPoints.Length)
                {
                    sizeToUseInAPTableLow = fmtLowerRealFrequencyPoints.Length;
                    offsetToUseInAPTableLow = 0;
                }
            }

            double inputImpedance = trigConfig.InputImpedance;

            bool linearMode = trigConfig.LinearMode;

            int lowestPoint_inRegVal = 0;
            int highestPoint_inRegVal = m_FMTAmplitudeBins - 1;
            double highValue_In_dbm = m_ReceiverApi.ReceiverApi.RTSA.FMTAmplitudeOffset;
            double lowValue_In_dbm = highValue_In_dbm - (trigConfig.AmplitudeScale * 10.0); // Amplitude scale is given in dB/Div, so we need to multiply by the number of divisions.

            // In linear mode the display limits and every mask point are converted to volts before
            // the same linear map is applied, so both ends of the map share the same unit.
            if (linearMode)   // If in linear mode, we need to linearize amplitude values
            {
                highValue_In_dbm = ChangeFromDBMToVolts(highValue_In_dbm, inputImpedance);
                lowValue_In_dbm = ChangeFromDBMToVolts(lowValue_In_dbm, inputImpedance);
            }

            int lowerDisplayedFreqPoints = m_ReceiverApi.ReceiverApi.RTSA.FMTDisplayedBinsStart;
            int upperDisplayedFreqPoints = m_ReceiverApi.ReceiverApi.RTSA.FMTDisplayedBinsStop;

            //Calculate some portions of the math that won't change
            double tempDoubleValue;
            // This sets up a linear map from amplitude to register value: the top of the display
            // maps to the highest bin and the bottom, ten divisions lower, maps to 0. Example: 224
            // bins over 100 dB gives a slope of 2.24 counts per dB.
            double tempDoubleValue_y = ((double)lowestPoint_inRegVal - highestPoint_inRegVal);
            double tempDoubleValue_x = (lowValue_In_dbm - highValue_In_dbm);
            double slope_m_value = tempDoubleValue_y / tempDoubleValue_x;
            double freqBinCenter = m_ReceiverApi.ReceiverApi.RTSA.FMTCenterFrequency; // the receivers FMTCenterFrequency property should be in Hz.
            // Only this many of the 1024 FFT bins are shown, so the mask covers that fraction of
            // the sample rate. Example: 821 of 1024 bins at 100 MHz is about 80.2 MHz, or about
            // 97.7 kHz per bin.
            double freqSpan = (double)m_FMTFrequencyBins / 1024.0;    // 1024.0 is the total points available
            double totalFreqWidth = sampleRate * freqSpan;     // resulting in total FMT width in Hz  

            double freqWidthHz = totalFreqWidth / m_FMTFrequencyBins;

            // Bin 0 sits at the low edge of the span around the FMT center, so bin frequencies
            // rise from the center minus half the width.
            double freqLowestBinEdge = freqBinCenter - (totalFreqWidth / 2.0);

            // we need to determine the limits that we will be checking ampl versus frequency
            // in an effort to catch the active mask and not go beyond either end of it, we're 
            // going to determine the limits here and check them in the loop
            double upperMaskMin = Double.MaxValue;
            double upperMaskMax = Double.MinValue;
            double lowerMaskMin = Double.MaxValue;
            double lowerMaskMax = Double.MinValue;

            if (useUpperMask)
            {
                upperMaskMin = fmtRealFrequencyPoints[offsetToUseInAPTableUp];
                // The size and offset must select points within the array; a size of zero or one
                // larger than the array falls back to using the whole array.
                upperMaskMax = fmtRealFrequencyPoints[offsetToUseInAPTableUp + sizeToUseInAPTableUp - 1];
            }

            if (useLowerMask)
            {
                lowerMaskMin = fmtLowerRealFrequencyPoints[offsetToUseInAPTableLow];
                lowerMaskMax = fmtLowerRealFrequencyPoints[offsetToUseInAPTableLow + sizeToUseInAPTableLow - 1];
            }

            // Convert every frequency point to amplitude value
            for (int freqBin = 0; freqBin < m_FMTFrequencyBins; freqBin++)
            {
                double frequencyInMask = freqLowestBinEdge + (freqBin * freqWidthHz);
                // int.MinValue marks a bin with no mask, meaning it lies outside the displayed
                // bins or outside the mask's frequency range. In-mask values are clamped to
                // between 0 and the highest bin.
                int mapTableValueUp = int.MinValue;
                int mapTableValueDown = int.MinValue;

                // Determine the Mask Values for the two masks
                if (freqBin >= lowerDisplayedFreqPoints && freqBin <= upperDisplayedFreqPoints)
                {
                    if (useUpperMask && (frequencyInMask >= upperMaskMin && frequencyInMask <= upperMaskMax))
                    {
                        double valueAtReqFreq = freqRespUtility.DetermineValue(fmtRealFrequencyPoints, offsetToUseInAPTableUp, sizeToUseInAPTableUp, fmtRealAmplitudePoints, offsetToUseInAPTableUp, sizeToUseInAPTableUp, frequencyInMask);

                        if (linearMode)
                        {
                            valueAtReqFreq = ChangeFromDBMToVolts(valueAtReqFreq, inputImpedance);
                        }

                        double tempDouble = Math.Round(((valueAtReqFreq - highValue_In_dbm) * slope_m_value + highestPoint_inRegVal));

                        // We don't want trace data larger than 8 bit or smaller than 0
                        mapTableValueUp = LimitFMTMapRegister((int)tempDouble, highestPoint_inRegVal);
                    }

                    if (useLowerMask && (frequencyInMask >= lowerMaskMin && frequencyInMask <= lowerMaskMax))
                    {
                        double valueAtReqFreq = freqRespUtility.DetermineValue(fmtLowerRealFrequencyPoints, offsetToUseInAPTableLow, sizeToUseInAPTableLow, fmtLowerRealAmplitudePoints, offsetToUseInAPTableLow, sizeToUseInAPTableLow, frequencyInMask);

                        if (linearMode == true)
                        {
                            valueAtReqFreq = ChangeFromDBMToVolts(valueAtReqFreq, inputImpedance);
                        }

                        tempDoubleValue = Math.Round(((valueAtReqFreq - highValue_In_dbm) * slope_m_value + highestPoint_inRegVal));

                        // We don't want trace data larger than 8 bit or smaller than 0
                        mapTableValueDown = LimitFMTMapRegister((int)tempDoubleValue, highestPoint_inRegVal);
                    }
                }
                // The change flag lets the channel skip reloading the mask registers when nothing
                // differs from the last programming. This relies on the arrays holding the
                // previous contents.
                if (m_FMTUpperMaskAmplitudeValues[freqBin] != mapTableValueUp ||
                    m_FMTLowerMaskAmplitudeValues[freqBin] != mapTableValueDown)
                {
                    maskArrayContentChanged = true;
                }
                m_FMTUpperMaskAmplitudeValues[freqBin] = mapTableValueUp;
                m_FMTLowerMaskAmplitudeValues[freqBin] = mapTableValueDown;
            }

            return maskArrayContentChanged;
        }
        /// <summary>
        /// Clamps to between 0 and the top register value inclusive.
        /// </summary>
        private int LimitFMTMapRegister(int value, int maxRegisterValue)
        {
            int newValue = value;
            if (newValue < 0)
            {
                newValue = 0;
            }

            if (newValue > maxRegisterValue)
            {
                newValue = maxRegisterValue;
            }
            return newValue;
        }

        private double ChangeFromDBMToVolts(double dbm, double inputImpedance)
        {
            // dBm to volts: P = 10^(dBm/10) mW and V = sqrt(P*R), so log10 of V in mV is (dBm + 30
            // + 10 log10 R)/20. Example: 0 dBm into 50 ohm gives 10^(1.35+1.5)/1000, about 0.224
            // V.
            double converted = (dbm + 30 + 10 * Math.Log10(inputImpedance)) / 20;
            converted = Math.Pow(10, converted) / 1000;  // unit:V
            return converted;
        }

        /// <summary>
        /// Function to configure the time qualified trigger conditions
        /// </summary>
        /// <param name="trigConfig">
        /// Time qualified trigger configuration object.
        /// </param>
        /// <param name="rxChannel">
        /// RxFpga channel.
        /// </param>
        private void SetupTimeQualifiedTrigger(SacqTriggerConfig trigConfig, ReceiverChannel rxChannel)
        {
            // Time qualification is only programmed when FMT is active or the source is channel
            // magnitude; otherwise both durations are zeroed and the mode is forced to None.
            if ((rxChannel.TriggerFMTCondition != ReceiverChannel.TriggerConditionsForFMT.None) || (rxChannel.TriggerSource == ReceiverChannel.TriggerSources.ChannelMagnitude))         // time qualified triggering (or BTM) needs FMT enabled underneath
            {
                bool fmtEnabled = (rxChannel.TriggerFMTCondition != ReceiverChannel.TriggerConditionsForFMT.None);

                switch (trigConfig.TimeQualifyCriterion)
                {
                    case TriggerTimeQualificationCriteria.None:
                        rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.None;
                        break;
                    case TriggerTimeQualificationCriteria.PassForDuration:
                        rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.Pass;
                        break;
                    case TriggerTimeQualificationCriteria.FailForDuration:
                        rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.Fail;
                        break;
                    case TriggerTimeQualificationCriteria.PassForDurationWithHoldoff:
                        rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.PassForDurationWithHoldoff;
                        break;
                    case TriggerTimeQualificationCriteria.FailForDurationWithHoldoff:
                        rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.FailForDurationWithHoldoff;
                        break;
                }

                int triggerValue1 = 0;
                int triggerValue2 = 0;

                // Durations stay zero when the mode is None, so stale values from an earlier setup
                // are overwritten as well.
                if (rxChannel.TimeQualifiedTriggerMode != ReceiverChannel.TimeQualifiedTriggerModes.None)
                {
                    double ptsPerFFT = 1024.0 - m_ReceiverApi.ReceiverApi.RTSA.OverlapPoints;
                    triggerValue1 = CalculateTimeQualifiedValue(trigConfig.TimeQualifyDuration1, rxChannel.SampleRate, ptsPerFFT, fmtEnabled);
                    triggerValue2 = CalculateTimeQualifiedValue(trigConfig.TimeQualifyDuration2, rxChannel.SampleRate, ptsPerFFT, fmtEnabled);
                }

                rxChannel.SetTimeQualifiedTriggerValue1(triggerValue1, fmtEnabled);
                rxChannel.SetTimeQualifiedTriggerValue2(triggerValue2, fmtEnabled);
            }
            else
            {
                rxChannel.TimeQualifiedTriggerMode = ReceiverChannel.TimeQualifiedTriggerModes.None;
                rxChannel.SetTimeQualifiedTriggerValue1(0, false);
                rxChannel.SetTimeQualifiedTriggerValue2(0, false);
            }
        }

        /// <summary>
        /// Function to setup the given time based on the parameter being used
        /// </summary>
        /// <param name="timeInSeconds">
        /// Time to be configured in seconds.
        /// </param>
        /// <param name="sampleRate">
        /// Effective FPGA sample rate.
        /// </param>
        /// <param name="pointsPerFFT">
        /// Points used per FFT block
        /// </param>
        /// <param name="fmtEnabled">
        /// set to true if FMT runs under the time qualified trigger and magnitude trigger
        /// </param>
        /// <returns>
        /// Rounded setting value in samples.
        /// </returns>
        private int CalculateTimeQualifiedValue(double timeInSeconds, double sampleRate, double pointsPerFFT, bool fmtEnabled)
        {
            int value = 0;
            if (fmtEnabled == true)
            {
                // One full 1024-point FFT of time is taken off first, since the first result needs
                // a whole block. The remaining time is counted in non-overlapped blocks and the +1
                // puts back that first block. Example: 100 us at 100 MHz with 512 points gives
                // (100 - 10.24) us * 195312.5 = 17.5, truncated to 17, plus 1 is 18.
                double timeInBlocks = timeInSeconds - (1024 / sampleRate);
                double blocksPerSecond = sampleRate / pointsPerFFT;
                value = 1 + (int)(timeInBlocks * blocksPerSecond);    // round down (round up when add "+1")
            }
            else
            {
                // Without FMT underneath the duration is a plain sample count, truncated toward
                // zero.
                value = (int)(timeInSeconds * sampleRate);
            }
            return value;
        }


        /// <summary>
        /// Method to program trigger level, based upon the trigger level stored in the 
        /// trigger configuration.
        /// </summary>
        /// <param name="trigConfig">
        /// Trigger configuration object.
        /// </param>
        /// <returns>
        /// Level in linear volts.
        /// </returns>
        private double CalculateInternalTriggerLevel(SacqTriggerConfig trigConfig)
        {
            return CalculateInternalTriggerLevel(trigConfig, trigConfig.TriggerType, trigConfig.TriggerLevel);
        }

        /// <summary>
        /// Method to program trigger level, based upon the trigger source and the level compensation.
        /// </summary>
        /// <param name="trigConfig">
        /// Trigger configuration object.
        /// </param>
        /// <param name="source">
        /// Select Trigger Source
        /// </param>
        /// <param name="level">
        /// Select Trigger level
        /// </param>
        /// <returns>
        /// Level in linear volts.
        /// </returns>
        private double CalculateInternalTriggerLevel(SacqTriggerConfig trigConfig, TriggerSource source, double level)
        {
            // Each source is divided by its own compensation; sources not listed pass the level
            // through unchanged.
            double trigLevel = 1;
            switch (source)
            {
                case TriggerSource.InternalChanAMagnitude:
                    trigLevel = level / trigConfig.ReceiverALevelCompensation;
                    break;
                case TriggerSource.InternalChanBMagnitude:
                    trigLevel = level / trigConfig.ReceiverBLevelCompensation;
                    break;
                case TriggerSource.Chan1InternalADC:
                case TriggerSource.InternalChanAI:
                case TriggerSource.InternalChanBI:
                case TriggerSource.InternalChanAADC:
                case TriggerSource.InternalChanBADC:
                    trigLevel = level / trigConfig.Input1LevelCompensation;
                    break;
                case TriggerSource.Chan2InternalADC:
                case TriggerSource.InternalChanAQ:
                case TriggerSource.InternalChanBQ:
                    trigLevel = level / trigConfig.Input2LevelCompensation;
                    break;
                default:
                    trigLevel = level;
                    break;
            }
            return LimitInternalTriggerLevel(source, trigLevel);
        }

        /// <summary>
        /// Method to program trigger level, based upon the trigger source
        /// </summary>
        /// <param name="triggerSource">
        /// Trigger source
        /// </param>
        /// <param name="level">
        /// Trigger level
        /// </param>
        /// <returns>
        /// Limited value of internal trigger
        /// </returns>
        private double LimitInternalTriggerLevel(TriggerSource triggerSource, double level)
        {
            double newValue = level;

            switch (triggerSource)
            {
                case TriggerSource.InternalChanAMagnitude:
                case TriggerSource.InternalChanBMagnitude:
                    if (newValue > 1.0)
                    {
                        newValue = 1.0;
                    }
                    if (newValue < 0.0)
                    {
                        newValue = 0.0;
                    }
                    break;
                case TriggerSource.Chan1InternalADC:
                case TriggerSource.Chan2InternalADC:
                case TriggerSource.InternalChanAI:
                case TriggerSource.InternalChanAQ:
                case TriggerSource.InternalChanBI:
                case TriggerSource.InternalChanBQ:
                case TriggerSource.InternalChanAADC:
                case TriggerSource.InternalChanBADC:
                    if (newValue > 1.0)
                    {
                        newValue = 1.0;
                    }

                    if (newValue < -1.0)
                    {
                        newValue = -1.0;
                    }
                    break;
                default:
                    break;
            }
            return newValue;
        }

        #endregion  //Internal Functions

        #region Helper Functions

        /// <summary>
        /// Method to convert SHS TriggerModeEnum values to receiver enum values.
        /// </summary>
        /// <param name="trigConfig">
        /// Trigger configuration object.
        /// </param>
        /// <returns>
        /// Receiver enum trigger mode value.
        /// </returns>
        private ReceiverChannel.TriggerModes GetTriggerMode(SacqTriggerConfig trigConfig)
        {
            // Modes not listed map to single.
            switch (trigConfig.TriggerMode)
            {
                case TriggerModeEnum.Triggered:
                    return ReceiverChannel.TriggerModes.Single;
                case TriggerModeEnum.TriggeredWideTrigger:
                    return ReceiverChannel.TriggerModes.ExtraWideTriggered;
                case TriggerModeEnum.TriggeredContinuous:
                    return ReceiverChannel.TriggerModes.Continuous;
                default:
                    break;
            }
            return ReceiverChannel.TriggerModes.Single;
        }

        /// <summary>
        /// Method to convert SHS SyncScope values to receiver enum values.
        /// </summary>
        /// <param name="trigConfig">
        /// Trigger configuration object.
        /// </param>
        /// <returns>
        /// Receiver enum sync scope value.
        /// </returns>
        private SyncScopes GetSyncScope(SacqTriggerConfig trigConfig)
        {
            // Scopes not listed map to local.
            switch (trigConfig.SyncScope)
            {
                case SacqTriggerConfig.SyncScopeType.Local:
                    return SyncScopes.Local;

                case SacqTriggerConfig.SyncScopeType.LocalMultiChannel:
                    return SyncScopes.LocalMultiChannel;

                case SacqTriggerConfig.SyncScopeType.Instrument:
                    return SyncScopes.Instrument;

                case SacqTriggerConfig.SyncScopeType.Global:
                    return SyncScopes.Global;

                default:
                    break;
            }
            return SyncScopes.Local;
        }

        #endregion //Helper Functions
    }
}
