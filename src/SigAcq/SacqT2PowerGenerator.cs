/*
 * Measures channel power from the receiver's baseband chain in one of three ways: a hardware FFT
 * detector in the EMC engine, a software FFT over raw captured samples, or per-channel power
 * accumulation behind a digital LO. Bind looks up the hardware objects by name and Init takes the
 * receiver API from them. For each acquisition the caller then runs EarlyConfigure, LateConfigure,
 * SetupTrigger, ArmTrigger, VerifyTrigger, AutoRetrieval and PostAcquire in that order.
 * EarlyConfigure stores the config and result that every later step reads, and LateConfigure
 * routes the IF, sets up the trigger and programs the receiver for the chosen method.
 * AutoRetrieval turns captured data into per-channel results, and PostAcquire reports overload,
 * builds the optional spectrum trace and releases the FFT engine. Raw data, scaled data, the
 * spectrum-trace channel and the receiver gain compensation are kept in fields between these
 * phases, so calling them out of order reads stale or null state.
 */
namespace HADS.SigAcq
{
    using Agilent.Common.MemoryManager;
    using Agilent.CommonBaseband.HWControl;
    using static Agilent.CommonBaseband.HWControl.EMC;
    using static Agilent.CommonBaseband.HWControl.Filter;
    using static Agilent.CommonBaseband.HWControl.RxFpga;
    using Agilent.Physics;
    using Agilent.Physics.Timing;
    using Agilent.PhysicsDSPServices;
    using Agilent.SA.BackusDsp;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Physics = Agilent.Physics;

    /// <summary>
    /// Each acquisition phase after EarlyConfigure reads m_Config and m_Result, so that method must
    /// run first for every new request.
    /// </summary>
    public class SacqT2PowerGenerator : SacqPowerGenerator
    {
        /// <summary>
        /// Channel 0 carries every measurement made here; channel 1 is touched only to reset its
        /// data selection in LateConfigure.
        /// </summary>
        private const int CHANNEL0 = 0;
        private const int CHANNEL1 = 1;
        /// <summary>
        /// Fixed dB offsets: m_hardwareFftGain_dB is one term of hardwareGainOffset_dB in
        /// AutoRetrievalForHardwareFft, and m_softwareFftGain_dB is the offset handed to
        /// CreateCompensatedChannelFilterWeights on the software FFT path.
        /// </summary>
        private const double m_hardwareFftGain_dB = 13.002;
        private const double m_softwareFftGain_dB = 6.75;
        private const double m_powerAccumulationGain_dB = 0.0;
        /// <summary>
        /// Used as a floor wherever a log of zero power gives negative infinity, so reported values
        /// stay finite.
        /// </summary>
        private const double MIN_POWER_DBM = -200;// The min power values are to match the T1 level of min power in a 1 Hz (dBm/Hz)

        /// <summary>
        /// Started in EarlyConfigure and stopped in PostAcquire, so ActualMeasurementTime_s covers
        /// the whole configure, trigger and retrieval sequence.
        /// </summary>
        private Agilent.Physics.Timing.CodeTimer m_CodeTimer = new Agilent.Physics.Timing.CodeTimer();

        /// <summary>
        /// Set only by EarlyConfigure through direct casts, which throw InvalidCastException if the
        /// caller passes another config or result type.
        /// </summary>
        private SacqPowerConfig m_Config;
        private SacqPowerResult m_Result;
        /// <summary>
        /// Built by CreateCompensatedChannelFilterWeights when a spectrum, noise-correction or
        /// spur-suppression trace is needed, and null otherwise; its StartBin is the reference for
        /// indexing those traces, and its weights drive the plotted spectrum.
        /// </summary>
        private SacqPowerChannelConfig m_spectrumTraceChannel;

        /// <summary>
        /// Assigned in Init from m_T2Receiver, so it stays null until Init has run.
        /// </summary>
        private Agilent.CommonBaseband.HWControl.Receiver m_Receiver;
        /// <summary>
        /// These fields are filled in Bind with "as" casts, so a missing or differently typed
        /// hardware object leaves the field null rather than throwing.
        /// </summary>
        private T2Receiver m_T2Receiver;
        private T2DifTrigger m_T2DifTrigger;
        private DifCapabilitiesManager m_DifCapabilitiesManager;

        private OverloadDetector m_OverloadDetector;
        private FeldsparIfFreqRespCompensator m_DIF40FreqRespCompensator;
        private FeldsparIfFreqRespCompensator m_DIF25FreqRespCompensator;
        private WidebandRFtoIFCompensator m_FeldsparT2Dif40RfToIfFrequencyResponseCompensator;
        private WidebandRFtoIFCompensator m_FeldsparT2Dif25RfToIfFrequencyResponseCompensator;
        private ToronadoTrigger m_ToronadoTrigger;
        private T2DigitalIf m_T2DigitalIf;
        private SystemDelayCompensator m_SystemDelayCompensator;
        private Dif40SignalRoute m_Dif40SignalRoute;

        /// <summary>
        /// Per-bin weighted power of the channel being processed, overwritten for each channel; the
        /// occupied and x-dB bandwidth searches read it back, and its length of HARDWARE_FFT_LENGTH
        /// bounds how many bins a channel can have.
        /// </summary>
        private double[] hardwareFftPowerArray_mW = new double[HARDWARE_FFT_LENGTH]; //holds calculations for powers of each channel in hardware fft mode
        /// <summary>
        /// HARDWARE_FFT_LENGTH equals 1 &lt;&lt; HARDWARE_FFT_ORDER (1024); the order also serves
        /// as an RBW threshold in GetWindow and as the minimum FFT order on the software FFT path.
        /// </summary>
        private const int HARDWARE_FFT_ORDER = 10;
        private const int HARDWARE_FFT_LENGTH = 1024;
        /// <summary>
        /// Added in dB to the software FFT peak response and to every software FFT spectrum point.
        /// </summary>
        private double m_softwareFftWindowAreaOffset_dB = 3.24; //20log10(0.69209/0.5)  

        /// <summary>
        /// Keeps one FFT window per supported RBW width, in bins, in a static dictionary, so each
        /// window is built once and shared by all instances.
        /// </summary>
        private static class FastPowerFftWindows
        {
            /// <summary>
            /// Keys are only the snapped widths chosen below, so the dictionary never holds more
            /// entries than there are distinct snapped values.
            /// </summary>
            private static System.Collections.Generic.Dictionary<int, IEmcFftWindow> m_dict = new System.Collections.Generic.Dictionary<int, IEmcFftWindow>(20);

            /// <summary>
            /// returns the fft windows for Channels other than 0 and 1
            /// and returns the fft window based on the resolution bandwidth that
            /// was configured in the OSA SCPI
            /// </summary>
            /// <param name="desiredRbw_bins">Desired RBW (without window).</param>
            /// <param name="actualRbw_bins">Actual RBW (without window).</param>
            /// <returns>Needed to know what RBW that was used is. It can be used later.</returns>
            public static IEmcFftWindow GetWindow(int desiredRbw_bins, out int actualRbw_bins)
            {
                // A request equal to an already cached width is used as is; only snapped widths
                // are stored, so any other request goes through the table below.
                if (m_dict.ContainsKey(desiredRbw_bins))
                {
                    actualRbw_bins = desiredRbw_bins;
                }
                else
                {
                    // Rounds the request down to the nearest supported width: anything up to 2,
                    // including zero or negative, becomes 2, values 3 to 10 are kept, 11 to 14
                    // become 10, and so on up to 750 for 750 and above; for example 42 becomes 30
                    // and 24 becomes 20.
                    if (desiredRbw_bins <= 2)
                    {
                        actualRbw_bins = 2;
                    }
                    else if (desiredRbw_bins <= HARDWARE_FFT_ORDER)
                    {
                        actualRbw_bins = desiredRbw_bins;
                    }
                    else if (desiredRbw_bins < 15)
                    {
                        actualRbw_bins = HARDWARE_FFT_ORDER;
                    }
                    else if (desiredRbw_bins < 20)
                    {
                        actualRbw_bins = 15;
                    }
                    else if (desiredRbw_bins < 30)
                    {
                        actualRbw_bins = 20;
                    }
                    else if (desiredRbw_bins < 50)
                    {
                        actualRbw_bins = 30;
                    }
                    else if (desiredRbw_bins < 75)
                    {
                        actualRbw_bins = 50;
                    }
                    else if (desiredRbw_bins < 100)
                    {
                        actualRbw_bins = 75;
                    }
                    else if (desiredRbw_bins < 150)
                    {
                        actualRbw_bins = 100;
                    }
                    else if (desiredRbw_bins < 200)
                    {
                        actualRbw_bins = 150;
                    }
                    else if (desiredRbw_bins < 300)
                    {
                        actualRbw_bins = 200;
                    }
                    else if (desiredRbw_bins < 500)
                    {
                        actualRbw_bins = 300;
                    }
                    else if (desiredRbw_bins < 750)
                    {
                        actualRbw_bins = 500;
                    }
                    else
                    {
                        actualRbw_bins = 750;
                    }

                    // The window is created only on the first request for this width; width 2 gets
                    // a Kaiser window and every other width a Gaussian one, both sized for
                    // HARDWARE_FFT_LENGTH points.
                    if (!m_dict.ContainsKey(actualRbw_bins)) 
                    {
                        IEmcFftWindow window;
                        if (actualRbw_bins == 2)
                        {
                            window = KaiserWindow.CreateForGivenRbw(HARDWARE_FFT_LENGTH, actualRbw_bins);
                        }
                        else
                        {
                            window = GaussianWindow.CreateForGivenRbw(HARDWARE_FFT_LENGTH, actualRbw_bins);
                        }                        
                        m_dict.Add(actualRbw_bins, window);
                    }
                }
                // actualRbw_bins tells the caller which width the returned window really has, so
                // the caller can recompute its sample rate.
                return m_dict[actualRbw_bins];
            }
        }

        /// <summary>
        /// Bind calls Bind on each of these latches, so all four must already be assigned by then
        /// or Bind throws NullReferenceException.
        /// </summary>
        public Latch ml_CaptureEnable;
        public Latch ml_CaptureMemorySelect;
        public Latch ml_DifSourceSelect;
        public Latch ml_AdcSelect;

        /// <summary>
        /// Filled by GetMoonstoneReceiverData with 2 * BlockSize values and reallocated only when
        /// that size changes; the hardware FFT path reads detector words from it, and the software
        /// FFT path scales it into m_scaledData.
        /// </summary>
        private int[] m_rawData;

        /// <summary>
        /// scaled data.
        /// </summary>
        private float[] m_scaledData;

        /// <summary>
        /// Linear gain factor computed in AutoRetrieval; the hardware FFT and power accumulation
        /// paths convert it with 20*log10 (an amplitude ratio), while the software FFT path passes
        /// it to ScaleData as a scale factor.
        /// </summary>
        private double m_RxGainCompensation;
        
        /// <summary>
        /// Always reports valid hardware, whatever was found in Bind.
        /// </summary>
        public override bool ValidHardware
        {
            get { return true; }
        }

        public override SacqBaseConfig CurrentConfig
        {
            get { return m_Config; }
        }

        public override SacqBaseResult CurrentResult
        {
            get { return m_Result; }
        }

        /// <summary>
        /// DIF40 selects the wide-band IF, and every other IF type uses the low-bandwidth one; like
        /// the properties below, this reads m_Config and so works only after EarlyConfigure.
        /// </summary>
        protected double IFFrequency
        {
            get
            {
                if (m_Config.IFType == IFTypes.DIF40) return m_T2Receiver.WideBandwidthIfFrequency;
                else return m_T2Receiver.LowBandwidthIfFrequency;
            }
        }

        /// <summary>
        /// Wide-band input rate for DIF40, narrow-band rate for every other IF type; written to
        /// channel 0 by each method's configure step.
        /// </summary>
        protected double InputSampleRate
        {
            get
            {
                if (m_Config.IFType == IFTypes.DIF40) return m_T2Receiver.InputSampleRateWideBand;
                else return m_T2Receiver.InputSampleRateNarrowBand;
            }
        }

        /// <summary>
        /// RouteIFSignal writes this value into ml_AdcSelect, so the ADC choice follows the IF type
        /// of each request.
        /// </summary>
        protected ulong ADCPath
        {
            get
            {
                if (m_Config.IFType == IFTypes.DIF40) return 1; // Wide band ADC
                else return 0; // Narrow Band ADC
            }
        }

        /// <summary>
        /// Chooses the DIF40 or DIF25 compensator by IF type; DIF10, IF and BWVEX requests also get
        /// the DIF25 one.
        /// </summary>
        protected FeldsparIfFreqRespCompensator IfFreqRespCompensator
        {
            get
            {
                if (m_Config.IFType == IFTypes.DIF40)
                    return m_DIF40FreqRespCompensator;
                else
                    return m_DIF25FreqRespCompensator;
            }
        }
        /// <summary>
        /// Same split as IfFreqRespCompensator; both are passed to RFCompensationGetter so the
        /// callback can combine RF and IF responses.
        /// </summary>
        protected WidebandRFtoIFCompensator RFtoIFCompensator
        {
            get
            {
                if (m_Config.IFType == IFTypes.DIF40)
                    return m_FeldsparT2Dif40RfToIfFrequencyResponseCompensator;
                else
                    return m_FeldsparT2Dif25RfToIfFrequencyResponseCompensator;
            }
        }

        /// <summary>
        /// Accepts only power requests whose IF type is IF, DIF25, DIF40, DIF10 or BWVEX; DIF80 and
        /// any other type are refused.
        /// </summary>
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            if (config.SacqReqType != SacqReqTypes.PowerAcq)
            {
                return false;
            }
            switch (config.IFType)
            {
                case IFTypes.IF:
                case IFTypes.DIF25:
                case IFTypes.DIF40:
                case IFTypes.DIF10:
                case IFTypes.BWVEX:
                    return true;
                case IFTypes.DIF80:                
                default:                    
                    return false;
            }
        }

        /// <summary>
        /// The base class binds first, then each hardware object is looked up by its registered
        /// name; a name that is not registered leaves its field null.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            base.Bind(hardwareManager);

            m_T2Receiver = hardwareManager.GetHardware("T2Receiver") as T2Receiver;
            m_T2DifTrigger = hardwareManager.GetHardware("DifTrigger") as T2DifTrigger;
            m_OverloadDetector = hardwareManager.GetHardware("T2IQOverloadDetector") as OverloadDetector;
            m_DIF40FreqRespCompensator = hardwareManager.GetHardware("FeldsparT2DIF40FreqRespCompensator") as FeldsparIfFreqRespCompensator;
            m_DIF25FreqRespCompensator = hardwareManager.GetHardware("FeldsparT2DIF25FreqRespCompensator") as FeldsparIfFreqRespCompensator;
            m_FeldsparT2Dif40RfToIfFrequencyResponseCompensator = hardwareManager.GetHardware("FeldsparT2DIF40RFtoIFCompensator") as WidebandRFtoIFCompensator;
            m_FeldsparT2Dif25RfToIfFrequencyResponseCompensator = hardwareManager.GetHardware("FeldsparT2DIF25RFtoIFCompensator") as WidebandRFtoIFCompensator;
            m_Dif40SignalRoute = hardwareManager.GetHardware("MediumBandAifSignalRoute") as Dif40SignalRoute;
            m_DifCapabilitiesManager = hardwareManager.GetHardware("DifCapabilitiesManagerT2") as DifCapabilitiesManager;
            m_ToronadoTrigger = hardwareManager.GetHardware("ToronadoTrigger") as T2Trigger;
            m_SystemDelayCompensator = hardwareManager.GetHardware("SystemDelayCompensator") as SystemDelayCompensator;
            m_T2DigitalIf = hardwareManager.GetHardware("ToronadoDigitalIf") as T2DigitalIf;

            ml_CaptureEnable.Bind(hardwareManager);
            ml_CaptureMemorySelect.Bind(hardwareManager);
            ml_DifSourceSelect.Bind(hardwareManager);
            ml_AdcSelect.Bind(hardwareManager);
        }

        /// <summary>
        /// Needs Bind to have found T2Receiver, because it dereferences m_T2Receiver straight away.
        /// </summary>
        public override void Init()
        {
            base.Init();

            m_Receiver = m_T2Receiver.ReceiverApi.ReceiverApi;

            // Registration is conditional; see AddSupportedRequest.
            AddSupportedRequest("Power");
        }

        /// <summary>
        /// Registers DIF40, DIF25 and DIF10 support for the request only when the capabilities
        /// manager was bound and option "B40" or "DP2" is installed; otherwise nothing is
        /// registered.
        /// </summary>
        private void AddSupportedRequest(string request)
        {
            PathModelOptions options = PathModelOptions.Instance;

            if (m_DifCapabilitiesManager != null)
            {
                bool hasDif40Capabilities = false;
                if (options != null)
                {
                    hasDif40Capabilities = options.IsOption("B40") || options.IsOption("DP2"); // wide bandwidth BW option (Option B40 or DP2)
                }
                if (hasDif40Capabilities)
                {
                    m_DifCapabilitiesManager.AddSupportedRequest("DIF40", IFTypes.DIF40, DifCapabilitiesManager.BandwidthOptions.B40, request);
                    m_DifCapabilitiesManager.AddSupportedRequest("DIF25", IFTypes.DIF25, DifCapabilitiesManager.BandwidthOptions.B25, request);
                    m_DifCapabilitiesManager.AddSupportedRequest("DIF10", IFTypes.DIF10, DifCapabilitiesManager.BandwidthOptions.B10, request);
                }
            }
        }
        // For T2, data acquisition is done here for now.
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            // Starting the timer here makes the measured time include every later phase up to
            // PostAcquire.
            m_CodeTimer.Start();
            // Later phases read these fields, so a request that skips EarlyConfigure would run
            // with the previous request's settings.
            m_Config = (SacqPowerConfig)config;
            m_Result = (SacqPowerResult)result;

            return base.EarlyConfigure(config, result);
        }

        /// <summary>
        /// Returns false without calling the base class when trigger setup fails, so the receiver
        /// is then not reprogrammed for this request.
        /// </summary>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            bool success = false;
            // Cleared first because the retrieval paths only ever set the flag to true; without
            // this an overrange from the last acquisition would carry over.
            m_Result.ADCOverRange = false;
            // With no channels, no hardware is touched and the base class decides the outcome.
            if (m_Config.ChannelParameters.Length == 0)
            {
                return base.LateConfigure(abortHandler);
            }
            CallStackTimer.StartSegment("LateConfigure");
            CallStackTimer.StartSegment("RouteIFSignal");
            RouteIFSignal();
            CallStackTimer.StopSegment("RouteIFSignal");
            if (m_Config.SyncHW)
            {
                CallStackTimer.StartSegment("DoFreqRespCompensation");
                // The flag passed is the inverse of SpectralInversion, so the IF response
                // correction follows the spectrum orientation.
                IfFreqRespCompensator.DoFreqRespCompensation(!m_Config.SpectralInversion);
                CallStackTimer.StopSegment("DoFreqRespCompensation");
            }
            // LateConfigureTrigger returns false if external timing or trigger setup fails;
            // success then stays false and the rest is skipped.
            if (LateConfigureTrigger(abortHandler))
            {
                /// Test: need to explicitly set the dataselect option to default data path
                /// artifact moved from MoonstonePower. this may not be the right place to put this.
                m_Receiver.Channels[1].InputDataSelect = ReceiverChannel.DataSelection.Default;

                m_Receiver.ClearEvents(ReceiverEvents.AllDasReady | ReceiverEvents.AllOverrange); // clear the data active events because we may have just turned the receiver on
                // The overrange latch is pulsed clear along with the events, so the next capture
                // reports only overranges that it produced itself.
                m_Receiver.RxFpga.Control.Pulse(ControlRegister.Bits.OverRangeClear);
                // When SyncReceiver is false the method-specific receiver setup is skipped and the
                // last programmed configuration is kept.
                if (m_Config.SyncReceiver)
                {
                    switch (m_Config.MeasurementMethod) 
                    {
                        case Physics.PowerMeasurementMethod.HardwareFft:
                            CallStackTimer.StartSegment("ConfigHardwareFFT");
                            ConfigureReceiverForHardwareFftMethod(abortHandler); 
                            CallStackTimer.StopSegment("ConfigHardwareFFT");
                            break;
                        case Physics.PowerMeasurementMethod.PowerAccumulation: 
                            ConfigureReceiverForPowerAccumulationMethod(abortHandler); 
                            break;
                        case Physics.PowerMeasurementMethod.SoftwareFft:
                            ConfigureReceiverForSoftwareFftMethod(abortHandler);
                            break;
                    }
                }
                
                success = base.LateConfigure(abortHandler);
            }
            CallStackTimer.StopSegment("LateConfigure");
            return success;
        }

        /// <summary>
        /// All trigger setup happens in LateConfigureTrigger; this step only releases the FFT
        /// engine on abort and always reports success.
        /// </summary>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            if (abortHandler.abortRequested())
            {
                CleanupEMC();
            }
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// With no channels, nothing is started and only the base class runs.
        /// </summary>
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            if (m_Config.ChannelParameters.Length == 0)
            {
                return base.ArmTrigger(abortHandler);
            }
            CallStackTimer.StartSegment("ArmTrigger");
            // Hardware FFT: wait for settling, start the receiver, then either fire a software
            // trigger or arm the external trigger.
            if (m_Config.MeasurementMethod == Physics.PowerMeasurementMethod.HardwareFft)
            {
                CallStackTimer.StartSegment("WaitForSettling");
                WaitForSettling(abortHandler);
                CallStackTimer.StopSegment("WaitForSettling");

                m_Receiver.Start();

                // TriggerSource is Free only when LateConfigureTrigger saw a free trigger with the
                // hardware FFT method.
                bool internalTrigger = (m_Receiver.Channels[CHANNEL0].TriggerSource == ReceiverChannel.TriggerSources.Free);
                bool externalTrigger = m_Config.TriggerConfig.TriggerType == Physics.TriggerSource.ExternalFrame ||
                                        m_Config.TriggerConfig.TriggerType == Physics.TriggerSource.ExternalLine;

                if (internalTrigger)
                {
                    // EstimateTransitDelay is divided by the channel sample rate to get seconds,
                    // for example 500 at 1 MHz gives 0.5 ms, and the code waits that long before
                    // Trigger.
                    double transitDelay = m_Receiver.EstimateTransitDelay(CHANNEL0) / m_Receiver.Channels[CHANNEL0].SampleRate; // seconds
                    CallStackTimer.StartSegment("Tarry");
                    SystemTimer.Tarry(transitDelay);
                    CallStackTimer.StopSegment("Tarry");
                    CallStackTimer.StartSegment("Trigger");
                    m_Receiver.Trigger();
                    CallStackTimer.StopSegment("Trigger");
                }
                else if (externalTrigger)
                {
                    // The external-trigger branch returns here, so it skips the abort cleanup and
                    // base.ArmTrigger below; a failed arm returns sacqReturnFAILURE.
                    if (!m_ToronadoTrigger.ArmTrigger(m_Config.TriggerConfig, abortHandler))
                    {
                        CallStackTimer.StopSegment("ArmTrigger");
                        return SacqReturnCODE.sacqReturnFAILURE;
                    }
                    CallStackTimer.StopSegment("ArmTrigger");
                    return SacqReturnCODE.sacqReturnOK;
                }
            } 
            else if (m_Config.MeasurementMethod == Physics.PowerMeasurementMethod.PowerAccumulation)
            {
                // For PowerAccumulation: m_Receiver.Start() will be done later when we start retrieving the data.
            }
            else if (m_Config.MeasurementMethod == Physics.PowerMeasurementMethod.SoftwareFft)
            {
                // Software FFT only settles and starts here; the samples are read later by
                // GetMoonstoneReceiverData during retrieval.
                WaitForSettling(abortHandler);
                m_Receiver.Start();                
            }
            // Any path that reaches this point, power accumulation included, frees the FFT engine
            // if an abort is pending.
            if (abortHandler.abortRequested())
            {
                //Ensure the receiver is done writing before trigggers change and before Retrieval.
                CleanupEMC();
            }
            CallStackTimer.StopSegment("ArmTrigger");
            
            return base.ArmTrigger(abortHandler);


        }

        /// <summary>
        /// External triggers with either FFT method wait for the trigger here; free triggers and
        /// power accumulation fall straight through to signalling the delayed trigger events.
        /// </summary>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            // Only need to verify trigger when external trigger method was used (as opposed to free trigger), and measurement method is not PowerAccumulation
            if (m_Config.TriggerConfig.TriggerType == Physics.TriggerSource.ExternalFrame || m_Config.TriggerConfig.TriggerType == Physics.TriggerSource.ExternalLine)
            {
                if (m_Config.MeasurementMethod == Physics.PowerMeasurementMethod.HardwareFft || m_Config.MeasurementMethod == Physics.PowerMeasurementMethod.SoftwareFft)
                {
                    SacqReturnCODE exitStatus = m_ToronadoTrigger.VerifyTrigger(m_Config.TriggerConfig, abortHandler);
                    // An aborted wait also stops the receiver, so it does not keep capturing after
                    // the request is abandoned.
                    if (exitStatus == SacqReturnCODE.sacqReturnABORTED)
                    {
                        m_Receiver.Stop();
                    }
                    // On any non-OK status, the delayed trigger events are still flushed before
                    // returning, just as on the success path below.
                    if (exitStatus != SacqReturnCODE.sacqReturnOK)
                    {
                        m_Config.TriggerConfig.SignalDelayedTriggerEvents();    // we are about to finish with the trigger configuration for this config
                                                                                // SignalDelayedTriggerEvents must be called before DelayTriggerEvents is set to false
                        m_Config.TriggerConfig.DelayTriggerEvents = false;      // we are finished with the architected behavior, so don't break legacy tests
                        return exitStatus;
                    }
                }
            }
            m_Config.TriggerConfig.SignalDelayedTriggerEvents();    // we are about to finish with the trigger configuration for this config
                                                                    // SignalDelayedTriggerEvents must be called before DelayTriggerEvents is set to false
            m_Config.TriggerConfig.DelayTriggerEvents = false;      // we are finished with the architected behavior, so don't break legacy tests
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Refreshes the front-end gain through its getter when one is registered, so the
        /// compensation uses the gain in force at retrieval time.
        /// </summary>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            if (m_Config.FEGainGetter != null)
            {
                m_Config.FeGain = m_Config.FEGainGetter.Invoke();
            }
            // The flatness video shift is subtracted from the front-end gain before the receiver
            // turns it into a linear compensation factor.
            double fe_compensation = m_Config.FeGain - m_T2Receiver.ReceiverApi.FlatnessVideoShift;
            m_RxGainCompensation = m_T2Receiver.ComputeGainCompensation(fe_compensation);
            if (m_Receiver.CalFilterAutoScaling)
            {
                // For FSL, CalFilterAutoScaling is True. In this mode, the HW detects the digital atten setting and scales down
                // the power involved in the IQ math (including the AGC cal) accordingly, but does not include that scaling in our
                // reported power. Thus, we must divide our RMS gain involved by the cal scale factor.
                // In this mode, the HW also includes the cal into the digital atten after it has scaled the raw ADC power,
                // to ensure maximum resolution to avoid clipping on the measured signal.
                m_RxGainCompensation /= m_T2Receiver.ReceiverApi.ReceiverApi.GetCalFilterScaleFactor();
            }
            // The result is sized and gets the gain compensation even when there are no channels
            // to measure.
            m_Result.SetNumChannels(m_Config.ChannelParameters.Length);
            m_Result.ReceiverGainCompensation = m_RxGainCompensation;

            if (m_Config.ChannelParameters.Length == 0)
            {
                return base.AutoRetrieval(abortHandler);
            }

            // A measurement method not listed here produces no channel results.
            switch (m_Config.MeasurementMethod)
            {
                case Physics.PowerMeasurementMethod.HardwareFft:
                    AutoRetrievalForHardwareFft(abortHandler);
                    break;
                case Physics.PowerMeasurementMethod.PowerAccumulation:
                    AutoRetrievalForPowerAccumulation(abortHandler);
                    break;
                case Physics.PowerMeasurementMethod.SoftwareFft:
                    AutoRetrievalForSoftwareFft(abortHandler);
                    break;
            }

            // The FFT engine is freed on abort before the base class finishes retrieval.
            if (abortHandler.abortRequested())
            {
                //Ensure the receiver is done writing before trigggers change and before Retrieval.
                CleanupEMC();
            }

            return base.AutoRetrieval(abortHandler);
        }

        /// <summary>
        /// Order matters: the overload detector reads the ADCOverRange flag set during retrieval,
        /// the spectrum reuses retrieval buffers, and CleanupEMC then releases the FFT engine on
        /// every acquisition.
        /// </summary>
        public override bool PostAcquire()
        {
            if (m_OverloadDetector != null)
            {
                m_OverloadDetector.UpdatedStatus = m_Result.ADCOverRange;
                m_OverloadDetector.ReportStatus();
            }
            GenerateSpectrumForPlotting();

            m_Result.ActualMeasurementTime_s = m_CodeTimer.Stop();
            CleanupEMC();

            return base.PostAcquire();
        }

        /// <summary>
        /// Always accepts the preview without checking the config.
        /// </summary>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            return true;
        }

        /// <summary>
        /// Writes a latch only when its value differs: capture disabled, capture memory 1, DIF
        /// source 0, and the ADC chosen by ADCPath for the IF type.
        /// </summary>
        private void RouteIFSignal()
        {
            if (ml_CaptureEnable.Value != 0) ml_CaptureEnable.Set(0);
            if (ml_CaptureMemorySelect.Value != 1) ml_CaptureMemorySelect.Set(1);
            if (ml_DifSourceSelect.Value != 0) ml_DifSourceSelect.Set(0);
            if (ml_AdcSelect.Value != ADCPath) ml_AdcSelect.Set(ADCPath);
        }

        /// <summary>
        /// Make a measurement.
        /// This assumes the MSPA power servo system is properly adjusted.
        /// On exit the MSA downconverter and Moonstone configuration state
        /// is undefined. The acquisition control registers are cleared.
        /// </summary>
        /// <param name="channelParameters">Description of the channel.</param>
        /// <param name="acquistionTime_s">acquistion time, sec</param>
        /// <param name="centerFreq_Hz">channel center frequency, Hz</param>
        /// <param name="flatnessCompensation_dB">compensation for within channel flatness (single pole Raised Cosine filter chain)</param>
        /// <param name="blockSize">number of samples to accumulate, #pts.</param>
        /// <param name="rawData">scratch data array for doubles, #pts</param>
        /// <returns></returns>
        private SacqPowerResult.SacqChannelResult MeasurePowerUsingDigitalLoAndPowerAccumulation_dBm(SacqPowerChannelConfig channelParameters,
            double acquistionTime_s, double centerFreq_Hz, double flatnessCompensation_dB, int blockSize, ArraySegment<int> rawData, AbortHandler abortHandler)
        {
            // figure out if the filter needed is the Nyquist filter or the Raised Cosine filter
            // Nyquist filter
            // Use the filter model to reverse engineer the various hardware settings.
            SacqPowerResult.SacqChannelResult result = new SacqPowerResult.SacqChannelResult();
            // Added to the hardware correction only for the Normal (raised-cosine) filter; the
            // Fast filter keeps the correction at 0 dB.
            const double PWR_FARL = 3.272; // dB

            double alpha;
            double filterBandwidthHardwareCorrectdBs = 0.0;

            double accumulationSampleRate;
            double filterBandwidthNyquistRelative;

            // Fast uses the pulse-shaped filter and a rate of bandwidth / 0.8, for example 1 MHz
            // gives 1.25 MHz.
            if (channelParameters.FilterType == PowerChannelFilterType.Fast)
            {
                m_Receiver.Channels[0].ChannelFilter.Shape = FilterShapes.Pulse;
                filterBandwidthNyquistRelative = channelParameters.Bandwidth_Hz / 0.8;
            }
            else if (channelParameters.FilterType == PowerChannelFilterType.Normal)
            {
                // Fl = alpha*Wn + 0.7 
                // Wn=(0.45*BW +/- 0.43)/(alpha + 0.7)
                // The 0.43 offset is for version 1.0.4.
                // The CW meases -0.35 dB with no offset compared with BW/2 as the center frequency,
                // so we don't have to worry about the edges.
                // Note the old calc used (alpha=0.22, Wn=(0.45*BW+/-0.43)/0.92) and that is equiv to (alpha=0.29, WN=(0.45*BW+/-0.43)/0.99)
                alpha = channelParameters.FilterAlpha;// We learned that SPA default is "normal" (0.3)... were using fast (0.2) so changed it to 0.3
                // Normal programs a raised-cosine filter with the channel's alpha and relative
                // bandwidth 0.7, so the rate is 0.45 * bandwidth / 0.7, for example about 642.9
                // kHz for 1 MHz; any other filter type throws NotImplementedException.
                m_Receiver.Channels[0].ChannelFilter.Alpha = alpha;
                m_Receiver.Channels[0].ChannelFilter.Bandwidth = 0.7;
                m_Receiver.Channels[0].ChannelFilter.Shape = FilterShapes.RaisedCosine;
                filterBandwidthNyquistRelative = 0.45 * channelParameters.Bandwidth_Hz / m_Receiver.Channels[0].ChannelFilter.Bandwidth;
                filterBandwidthHardwareCorrectdBs += PWR_FARL;
            }
            else
            {
                throw new NotImplementedException();
            }
            accumulationSampleRate = filterBandwidthNyquistRelative;

            // The rate is capped at MaxRamAccumulatorRate only when more than 2048 points are
            // accumulated; smaller blocks keep the filter-derived rate.
            if (blockSize > 2048 && accumulationSampleRate > m_T2Receiver.MaxRamAccumulatorRate)
            {
                accumulationSampleRate = m_T2Receiver.MaxRamAccumulatorRate;
            }
            // Rounds the sample count up to whole samples, then whole blocks: 1 ms at 1.25 MHz
            // with 4-point blocks is 1250 samples, 313 blocks, and an actual time of 1252 / 1.25
            // MHz = 1.0016 ms.
            double desiredAccumulationTime_s = (double)((int)Math.Ceiling(acquistionTime_s * accumulationSampleRate)) / accumulationSampleRate;

            int blocksPerCapture = (int)Math.Ceiling(desiredAccumulationTime_s * accumulationSampleRate / blockSize);
            double actualAccumulationTime = blocksPerCapture * blockSize / accumulationSampleRate;

            m_Receiver.Channels[0].BlocksPerCapture = blocksPerCapture;
            m_Receiver.Channels[0].BlockSize = blockSize;
            m_Receiver.Channels[0].SampleRate = accumulationSampleRate;

            // Tuning the LO to the IF plus the channel offset brings this channel's centre down to
            // baseband for accumulation.
            double hardwareLoFrequency_Hz = IFFrequency + channelParameters.OffsetFreq_Hz;

            m_Receiver.Channels[0].CenterFrequency = hardwareLoFrequency_Hz;

            // Settings take effect on Apply, so the receiver settles after that, and the Active
            // event is cleared before Start so the wait below sees a new one.
            m_Receiver.Apply();

            WaitForSettling(abortHandler);

            m_Receiver.ClearEvents(ReceiverEvents.Active);
            m_Receiver.Start();

            double accumulationScaleFactor = m_Receiver.Channels[0].AccumulationScaleFactor;

            // Pooled float buffer of blockSize values; it becomes the result's PowerArray, so the
            // result keeps a reference to this array.
            var arraySegment = MemoryManager.GetSegmentFloat(blockSize);
            ArraySegment<float> scaledData = new ArraySegment<float>(arraySegment.InnerArray(), arraySegment.InnerLowerBound, arraySegment.Count);

            double accumulationScale = accumulationScaleFactor;
            // Timeout in milliseconds is one second plus the configured acquisition time, for
            // example 1500 ms for 0.5 s.
            int timeout = 1000 + (int)(m_Config.AcquisitionTime_s * 1000);
            AutoResetEvent abortEvent = new AutoResetEvent(false);
            // If anything in the try block throws, the channel power stays NaN.
            double channelPower = double.NaN;
            try
            {
                // wait for receiver active
                m_Receiver.WaitForEvent(ReceiverEvents.Active, timeout, abortEvent);

                // Data output is started on channel 0 for one block, and that block is read into
                // the caller's scratch segment.
                m_Receiver.StartDataOutput(0, 0, blockSize);
                m_Receiver.GetRawData(0, rawData, timeout, abortEvent);

                bool adcOverRange = false;
                // returns the sum of voltage/scale-factor not the accumulated voltage
                ReceiverChannel.ScaleData<float>(rawData, scaledData, ReceiverChannel.DataTypes.Float, ReceiverChannel.DataSizes.Eight,
                    accumulationScale, ref adcOverRange);
                if (adcOverRange)
                {
                    m_Result.ADCOverRange = true;
                }
                // Each value is added to the linear total, then overwritten in place with its own
                // dB value and the same corrections, so PowerArray ends up holding per-point dB
                // levels.
                double total = 0.0;// store the sum of the square of the voltages in mW, and adjust for LO scaling
                // The linear gain factor becomes dB as an amplitude (20*log10), for example 2.0
                // gives 6.02 dB, and the per-channel flatness compensation is added.
                double iqGainCompensation = 20 * Math.Log10(m_RxGainCompensation) + flatnessCompensation_dB;
                for (int i = 0; i < blockSize; ++i)
                {
                    total += scaledData.Array[i + scaledData.Offset];
                    scaledData.Array[i + scaledData.Offset] = (float)(10.0 * Math.Log10(scaledData.Array[i + scaledData.Offset]) + 10.0 + filterBandwidthHardwareCorrectdBs + iqGainCompensation);//change of formula, see D.14001 HTDD
                }
                // store the average power in2mW;
                total /= (double)blockSize;
                // The mean of the linear values is converted last, for example a mean of 0.001
                // gives -30 + 10 = -20 dB before the filter and gain corrections.
                channelPower = 10.0 * Math.Log10(total) + 10.0 + filterBandwidthHardwareCorrectdBs + iqGainCompensation;//change of formula, see D.14001 HTDD
                m_Receiver.Stop();
            }
            catch (Exception)
            {
            }

            // form the result.
            result.ActualAcquisitionTime = actualAccumulationTime;
            result.SampleRate = accumulationSampleRate;
            result.Function = Physics.PowerRequestFunction.Power;
            result.FunctionValue = channelPower;
            result.Power = channelPower;

            result.PowerArray = scaledData.Array;
            result.PowerArrayOffset = scaledData.Offset;
            result.PowerArrayLength = blockSize;

            return result;
        }

        /// <summary>
        /// Note : This is written solely for Test.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="scaledData"></param>
        private void WriteDataToFile(String fileName, double[] scaledData)
        {
            // Bin spacing is sample rate / 2^FFTLength, for example 153.6 kHz / 1024 = 150 Hz.
            double sampleRate = m_Receiver.Channels[0].SampleRate;
            int fftLength = 1 << m_Receiver.EMC.FFTLength;
            double fft_bin_size_Hz = sampleRate / fftLength;

            // Writes one "MHz offset,dB" line per bin from the most negative frequency to the most
            // positive.
            using (System.IO.StreamWriter file = System.IO.File.CreateText(fileName))
            {
                for (int freq = -(fftLength / 2); freq <= (fftLength / 2) - 1; freq++)
                {
                    // Negative frequencies wrap to the top of the array: with 1024 bins, -512 maps
                    // to 512 and -1 maps to 1023.
                    int binIndex = (freq + fftLength) % fftLength;
                    // Each bin takes four values in the detector output, so only every fourth
                    // element is read, and it is converted with 20*log10 as a voltage.
                    double data = scaledData[binIndex * 4]; // we want RMS voltage, Arrdata.Array[i * (2 * numdetectors)];
                    double scaledResult = 20.0 * Math.Log10(data);
                    double freqOffset = freq * fft_bin_size_Hz;
                    file.Write("{0},{1}\n", freqOffset / 1000000.0, scaledResult);
                }
            }
        }

        /// <summary>
        /// Only settings shared by all channels are made here; filter, rate, block count and LO are
        /// programmed per channel in MeasurePowerUsingDigitalLoAndPowerAccumulation_dBm.
        /// </summary>
        private void ConfigureReceiverForPowerAccumulationMethod(AbortHandler abortHandler)
        {
            m_Receiver.Channels[0].InputSampleRate = InputSampleRate;
            m_Receiver.Channels[0].OutputDataType = ReceiverChannel.DataTypes.Float;
            m_Receiver.Channels[0].Accumulation.Mode = AccumulationModes.Normalized; // We want the square root of the Accumulation. we've m_Config.AcquisitionTime_s = blockSize/accumulationSampleRate

            // The EMC FFT engine is not used for accumulation, so its measurement is turned off.
            m_Receiver.EMC.ActiveMeasurement = MeasurementType.None;
            if (m_Config.SyncHW)
            {
                // flatness is handled by HADS.SigAcq.BbifPowerGenerator.MeasurePowerUsingDigitalLo and by the corresponding echo power getter in physics
                m_T2Receiver.ReceiverApi.CurrentReceiverFlatnessSet.FlatnessData[CHANNEL0].Clear();
                m_T2Receiver.ReceiverApi.CurrentReceiverFlatnessSet.PhaseData[CHANNEL0].Clear();
                m_T2Receiver.ReceiverApi.CorrectionFilterStale = true;
                m_T2Receiver.ReceiverApi.ApplyFlatness(CHANNEL0, false);
            }
        }

        /// <summary>
        /// Chooses the sample rate, RBW and window for the hardware FFT detector, then programs the
        /// EMC engine and channel 0.
        /// </summary>
        private void ConfigureReceiverForHardwareFftMethod(AbortHandler abortHandler)
        {
            double totalBwNeeded = m_Config.TotalBandwidthNeeded;

            // Moonstone constants FFT Length = 10
            int moonstoneRxFFTOrder = HARDWARE_FFT_ORDER;
            int moonstoneRxFFTLength = 1 << moonstoneRxFFTOrder;
            double moonstoneRefBw = 0.8;
            // Residue bins are floor(0.8 * 1024 / 2) * 2 + 1 = 819, about 0.7998 of the FFT, so
            // 100 kHz of total bandwidth needs about 125.03 kHz of sample rate.
            double moonstoneResidueBins = Math.Floor((moonstoneRefBw * moonstoneRxFFTLength) / 2) * 2 + 1;
            double moonstoneResidueBw = moonstoneResidueBins / moonstoneRxFFTLength;
            double requiredSampleRateHz = totalBwNeeded / moonstoneResidueBw;

            // In auto RBW mode with rates under 250 kHz, the rate is raised so the narrowest
            // channel spans about 100 bins, but never above 250 kHz.
            if (m_Config.ResolutionBandwidthMode == Physics.PowerResolutionBandwidthMode.Auto && requiredSampleRateHz < 250E3)
            {
                // The minimum starts larger than any bin count, so the first channel always
                // replaces it.
                double minChannelBw = 2.147483647E9;
                for (int i = 0; i < m_Config.ChannelParameters.Length; ++i)
                {
                    double currentChannelBw = m_Config.ChannelParameters[i].Bandwidth_Hz / requiredSampleRateHz * moonstoneRxFFTLength;
                    if (currentChannelBw < minChannelBw)
                    {
                        minChannelBw = currentChannelBw;
                    }
                }
                if (minChannelBw > 100)
                {
                    // Example: at 125.03 kHz a 50 kHz channel spans about 409.5 bins, so the rate
                    // would become about 512 kHz and is capped at 250 kHz.
                    requiredSampleRateHz = Math.Min(requiredSampleRateHz * minChannelBw / 100, 250E3);
                }
            }

            m_Receiver.EMC.WindowLength = 0; // 1024 length parameters for window
            int desiredRbwInFreqBins = 2; // Note that the HW only allows us to select odd lengths.  RBW is desiredLength+2 bins wide                                            
            // In manual mode, a requested RBW wider than two bins sets the bin count and rescales
            // the rate; for example 3 kHz at 125 kHz gives floor(24.576) = 24 bins and a rate of
            // 1024 * 3000 / 24 = 128 kHz.
            if (m_Config.ResolutionBandwidthMode == Physics.PowerResolutionBandwidthMode.Manual)
            {
                if ((m_Config.ResolutionBandwith_Hz > requiredSampleRateHz / moonstoneRxFFTLength * desiredRbwInFreqBins))
                {
                    desiredRbwInFreqBins = (int)Math.Floor(m_Config.ResolutionBandwith_Hz * moonstoneRxFFTLength / requiredSampleRateHz);
                    requiredSampleRateHz = moonstoneRxFFTLength * m_Config.ResolutionBandwith_Hz / desiredRbwInFreqBins;
                }
            }

            int actualRbwInFreqBins;
            // The bin count is snapped to a supported window width, for example 24 becomes 20.
            m_Receiver.EMC.FftWindow = FastPowerFftWindows.GetWindow(desiredRbwInFreqBins, out actualRbwInFreqBins);

            // When the width was snapped, the rate is recomputed so the RBW stays as requested:
            // 1024 * 3000 / 20 = 153.6 kHz; auto mode asks for 2 bins, gets 2, and skips this.
            if ((actualRbwInFreqBins != desiredRbwInFreqBins) && (actualRbwInFreqBins > 2))
            {
                requiredSampleRateHz = moonstoneRxFFTLength * m_Config.ResolutionBandwith_Hz / actualRbwInFreqBins;
                desiredRbwInFreqBins = actualRbwInFreqBins;
            }

            // The rate must fit one 1024-point FFT into the acquisition time, for example 1.024
            // MHz for 1 ms; the wide-band maximum is applied after this and wins if the two
            // conflict.
            double minimumSampleRateForAcquisition = moonstoneRxFFTLength / m_Config.AcquisitionTime_s; // Nyquist/Moonstone

            if (requiredSampleRateHz < minimumSampleRateForAcquisition)
            {
                requiredSampleRateHz = minimumSampleRateForAcquisition;
            }
            if (requiredSampleRateHz > m_T2Receiver.MaxSampleRateWideBand)
            {
                requiredSampleRateHz = m_T2Receiver.MaxSampleRateWideBand;
            }

            m_Receiver.EMC.ActiveMeasurement = MeasurementType.FastPower;
            m_Receiver.EMC.FFTLength = moonstoneRxFFTOrder;
            // Overlap is floor(1024 * rate / 200e6) + 2 and never less than 2: 153.6 kHz gives 2,
            // 50 MHz gives 258.
            int desiredOverlapFactor = (int)Math.Floor((double)moonstoneRxFFTLength * requiredSampleRateHz / 200.0E6) + 1 + 1;
            desiredOverlapFactor = Math.Max(2, desiredOverlapFactor);

            m_Receiver.EMC.OverlapFactor = desiredOverlapFactor;
            m_Receiver.EMC.NumberOfDetectors = 1;

            // Average maps to the 5-point triangular detector and Peak to accumulated squared
            // magnitude; any other type throws ArgumentException before the receiver is changed.
            EMIDetectorModeType emiDetectorType;
            switch (m_Config.DetectorType)
            {
                case Physics.PowerDetectorType.Average:
                    emiDetectorType = EMIDetectorModeType.ADC5PointTriangular; // In HW this is "average" detection
                    break;
                case Physics.PowerDetectorType.Peak:
                    emiDetectorType = EMIDetectorModeType.AccumulatedSquaredMagnitude; // In HW this is 'peak' detector
                    break;
                default:
                    throw new ArgumentException("Unknown detector type");
            }

            // All four detector slots get the same mode, although only one detector is enabled;
            // retrieval reads the first of each four-value group.
            for (int detector = 0; detector < 4; detector++)
            {
                m_Receiver.EMC.SetDetectorMode(emiDetectorType, detector);
            }
            m_Receiver.EMC.SetDwellTime(m_Config.AcquisitionTime_s);

            // Channel 0 delivers one block of 2048 eight-byte integers per capture, with
            // accumulation off and pulse-shaped filters.
            m_Receiver.Channels[CHANNEL0].InputSampleRate = InputSampleRate;
            m_Receiver.Channels[CHANNEL0].OutputDataType = ReceiverChannel.DataTypes.RealInt;
            m_Receiver.Channels[CHANNEL0].DataSampleSize = ReceiverChannel.DataSizes.Eight;
            m_Receiver.Channels[CHANNEL0].Accumulation.Mode = AccumulationModes.Off;
            m_Receiver.Channels[CHANNEL0].BlocksPerCapture = 1;
            m_Receiver.Channels[CHANNEL0].BlockSize = moonstoneRxFFTLength * 2;
            m_Receiver.Channels[CHANNEL0].SampleRate = requiredSampleRateHz;
            // The LO sits at the IF plus DigitalLoShiftFreq_Hz; the filter weights and the
            // Frequency result subtract CenterFreq_Hz + DigitalLoShiftFreq_Hz to match this.
            m_Receiver.Channels[CHANNEL0].CenterFrequency = IFFrequency + m_Config.DigitalLoShiftFreq_Hz;
            m_Receiver.Channels[CHANNEL0].AutoDataOutput = true;
            m_Receiver.Channels[CHANNEL0].ChannelFilter.Shape = FilterShapes.Pulse;
            m_Receiver.Channels[CHANNEL0].InputFilter.Shape = FilterShapes.Pulse; //so the IQ filter wont affect the Fast Pow measurement 

            // The cast throws InvalidCastException if the receiver calibration is another type;
            // ReverseFrequency follows SpectralInversion.
            Dif40Calibration dif40Cal = (Dif40Calibration)m_Receiver.Calibration;
            dif40Cal.ReverseFrequency = m_Config.SpectralInversion;
            
            // IF, DIF25 and BWVEX use the medium-band path, DIF10 the high-accuracy path, and
            // DIF40 or any other type the bypass path.
            switch (m_Config.IFType)
            {
                case IFTypes.BWVEX:
                case IFTypes.IF:
                case IFTypes.DIF25:
                    dif40Cal.Path = Dif40Calibration.Paths.MediumBandAif;
                    break;
                case IFTypes.DIF10:
                    dif40Cal.Path = Dif40Calibration.Paths.HighAccuracyAifHighLinearityAif;
                    break;
                default:
                    dif40Cal.Path = Dif40Calibration.Paths.Bypass;
                    break;
            }

            m_Receiver.EMC.SetDetectorCompensation(1);

            // Actual RBW is rate / 1024 * bins, for example 153.6 kHz / 1024 * 20 = 3 kHz, and is
            // reported in the result.
            double acq_resolution_bandwidth_Hz = requiredSampleRateHz / moonstoneRxFFTLength * desiredRbwInFreqBins;
            m_Result.ActualResolutionBandwidth_Hz = acq_resolution_bandwidth_Hz;

            // The EMC rate is set before ConfigFastPowerParameters, which is called after every
            // other EMC setting.
            m_Receiver.EMC.SetSampleRate(requiredSampleRateHz);
            m_Receiver.EMC.ConfigFastPowerParameters();

            // With auto scaling on, AutoRetrieval divides the gain compensation by the cal filter
            // scale factor.
            m_Receiver.CalFilterAutoScaling = true;

            // With SyncHW set, hardware flatness on channel 0 is cleared and reapplied empty
            // before the final Apply.
            if (m_Config.SyncHW)
            {
                CallStackTimer.StartSegment("ApplyFlatness");
                // be sure we take the flatness off
                m_T2Receiver.ReceiverApi.CurrentReceiverFlatnessSet.FlatnessData[CHANNEL0].Clear();
                m_T2Receiver.ReceiverApi.CurrentReceiverFlatnessSet.PhaseData[CHANNEL0].Clear();
                m_T2Receiver.ReceiverApi.CorrectionFilterStale = true;
                m_T2Receiver.ReceiverApi.ApplyFlatness(CHANNEL0, false);
                CallStackTimer.StopSegment("ApplyFlatness");
            }

            CallStackTimer.StartSegment("Apply");
            // Apply is the last step, so everything set above reaches the hardware together.
            m_Receiver.Apply();
            CallStackTimer.StopSegment("Apply");

            if (abortHandler.abortRequested())
            {
                //Ensure the receiver is done writing before trigggers change and before Retrieval.
                CleanupEMC();
            }
        }

        /// <summary>
        /// Called on abort from several phases and always from PostAcquire; it pauses the FFT
        /// engine and marks the EMC idle.
        /// </summary>
        private void CleanupEMC()
        {
            // According to the fix in fast power in LSA and also in ML, we should always stop the fast power engine 
            // in order to release it. If not released it will keep consuming the resources of the STFFT engine. ML device does
            // not configure the measurement every time, but it just uses it, so finishing the power measurements will lead to 
            // the STFFT engine for real time spectrum to be held for no good reason.
            m_T2Receiver.ReceiverApi.ReceiverApi.EMCPauseSTFFTEngine(m_T2Receiver.ReceiverApi.ReceiverApi.EMC, true, 1);
            m_T2Receiver.ReceiverApi.ReceiverApi.EMC.EMCCurrentState = EMC.EMCState.EMCIdle;
        }

        /// <summary>
        /// Sizes a power-of-two capture that spans the acquisition time at least at the needed
        /// rate; the FFT itself runs in software during retrieval.
        /// </summary>
        private void ConfigureReceiverForSoftwareFftMethod(AbortHandler abortHandler)
        {
            double totalBwNeeded = m_Config.TotalBandwidthNeeded;

            double flatnessWindowInFreqBins = 0.8;
            // totalBwNeeded  == (length of measured spectrum) + (scalloping gaps) + (pre-and-post-inductions)
            //   totalBwNeeded =~ flatnessWindowInFreqBins * measuredSpectrum + scalloping gaps.
            // requiredSampleRateHz ->  measured spectrum =~ totalBwNeeded/ flatnessWindowInFreqBins because for measured spectrum
            // we only consider the inner 80% of bins (flatnessWindowInFreqBins), not the outer bins where roll stuff happens.
            // Just to be safe we sample at slightly higher than 'measured spectrum' rate.  This increases the
            // time length of the FFT but (importantly) does not increase the RBW because thats dependent on
            // min(measured spectrum after window rate, HW RBW due to window length)
            // The window length constraint will probably usually dominate.
            // Also... this coincidentally (since acqTime and totalBwNeeded are fixed) accounts for factor
            // required to get data from time domain to freq domain (3.62...).
            double requiredSampleRateHz = totalBwNeeded / flatnessWindowInFreqBins;
            // FFT order is the ceiling of log2(samples in the acquisition time), for example 1 ms
            // at 1.25 MHz is 1250 samples, so the order is 11; orders below 10 are raised to 10.
            int moonstoneRxFFTOrder = (int)(System.Math.Ceiling(System.Math.Log(m_Config.AcquisitionTime_s * requiredSampleRateHz) / System.Math.Log(2.0)));

            if (moonstoneRxFFTOrder < HARDWARE_FFT_ORDER)
            {
                moonstoneRxFFTOrder = HARDWARE_FFT_ORDER;
            }

            int windowLength = 1 << moonstoneRxFFTOrder;
            // The rate is then recomputed so exactly 2^order samples fill the acquisition time:
            // 2048 / 1 ms gives 2.048 MHz.
            double desiredSampleRate_Hz = windowLength / m_Config.AcquisitionTime_s;
         
            // The EMC engine is not used, because the FFT is computed from the raw block.
            m_Receiver.EMC.ActiveMeasurement = MeasurementType.None;

            m_Receiver.Channels[CHANNEL0].InputSampleRate = InputSampleRate;
            m_Receiver.Channels[CHANNEL0].OutputDataType = ReceiverChannel.DataTypes.RealInt;
            m_Receiver.Channels[CHANNEL0].Accumulation.Mode = AccumulationModes.Off;
            m_Receiver.Channels[CHANNEL0].BlocksPerCapture = 1;
            m_Receiver.Channels[CHANNEL0].BlockSize = windowLength;
            m_Receiver.Channels[CHANNEL0].SampleRate = desiredSampleRate_Hz; 
            // Unlike the hardware FFT path, no DigitalLoShiftFreq_Hz is added to the LO here.
            m_Receiver.Channels[CHANNEL0].CenterFrequency = IFFrequency;
            m_Receiver.Channels[CHANNEL0].AutoDataOutput = true;
            m_Receiver.Channels[CHANNEL0].ChannelFilter.Shape = FilterShapes.Pulse;
            m_Receiver.Channels[CHANNEL0].InputFilter.Shape = FilterShapes.Pulse;

            // Same calibration path choice as the hardware FFT method; the cast throws if the
            // calibration is another type.
            Dif40Calibration dif40Cal = (Dif40Calibration)m_Receiver.Calibration;
            dif40Cal.ReverseFrequency = m_Config.SpectralInversion;

            switch (m_Config.IFType)
            {
                case IFTypes.BWVEX:
                case IFTypes.IF:
                case IFTypes.DIF25:
                    dif40Cal.Path = Dif40Calibration.Paths.MediumBandAif;
                    break;
                case IFTypes.DIF10:
                    dif40Cal.Path = Dif40Calibration.Paths.HighAccuracyAifHighLinearityAif;
                    break;
                default:
                    dif40Cal.Path = Dif40Calibration.Paths.Bypass;
                    break;
            }

            // With SyncHW set, hardware flatness on channel 0 is cleared before Apply, just as on
            // the other paths.
            if (m_Config.SyncHW)
            {
                // flatness is handled by HADS.SigAcq.BbifPowerGenerator.MeasurePowerUsingDigitalLo and by the corresponding echo power getter in physics
                m_T2Receiver.ReceiverApi.CurrentReceiverFlatnessSet.FlatnessData[CHANNEL0].Clear();
                m_T2Receiver.ReceiverApi.CurrentReceiverFlatnessSet.PhaseData[CHANNEL0].Clear();
                m_T2Receiver.ReceiverApi.CorrectionFilterStale = true;
                m_T2Receiver.ReceiverApi.ApplyFlatness(CHANNEL0, false);
            }

            m_Receiver.Apply();
        }

        /// <summary>
        /// Turns the detector words into per-channel results; filter weights must exist before the
        /// data is read, because CalculateWeightedPower_mW uses both.
        /// </summary>
        private void AutoRetrievalForHardwareFft(AbortHandler abortHandler)
        {
            // Window area correction in dB; it is part of the gain offset and is taken back out of
            // the peak response below.
            double fftWindowAreaCorrection_dB = -10 * Math.Log10(m_Receiver.EMC.FftWindow.ComputeWindowArea());//power normalizaton for window area?  Since window correction gain is window area.
            // The sum of the hardware gain, the full-scale term -20*log10(2^31) (about -186.64
            // dB), the receiver gain in dB, the negated window gain, and the area correction
            // becomes the weight offset.
            double hardwareGainOffset_dB = m_hardwareFftGain_dB + //hardware gain, in digital calc
                                    -20 * Math.Log10(2.147483648E9) + //ADC full-scale scaling (overrange code check)
                                    20 * Math.Log10(m_RxGainCompensation) + //Rx gain adjustments (flatness, digital_atten)
                                    -20 * Math.Log10(m_Receiver.EMC.FftWindow.ComputeGain()) + //the gain reduction due to the window
                                    fftWindowAreaCorrection_dB;


            double sampleRate = m_Receiver.Channels[CHANNEL0].SampleRate;
            int fftLength = 1 << m_Receiver.EMC.FFTLength;
            // Bin spacing is sample rate / FFT length, for example 153.6 kHz / 1024 = 150 Hz.
            double fft_bin_size_Hz = sampleRate / fftLength;

            m_Result.SacqChannelResults = new SacqPowerResult.SacqChannelResult[m_Config.ChannelParameters.Length];

            CallStackTimer.StartSegment("FilterWeights");
            CreateCompensatedChannelFilterWeights(fftLength, fft_bin_size_Hz, hardwareGainOffset_dB);
            CallStackTimer.StopSegment("FilterWeights");

            CallStackTimer.StartSegment("GetData");
            GetMoonstoneReceiverData(abortHandler);
            CallStackTimer.StopSegment("GetData");

            // For each channel, weighted bin powers are stored, summed and searched for the
            // maximum; if every bin is zero, the max bin stays 0.
            for (int i = 0; i < m_Config.ChannelParameters.Length; ++i)
            {
                SacqPowerChannelConfig paramsForThisChannel = m_Config.ChannelParameters[i];
                SacqPowerResult.SacqChannelResult currentChannelResult = new SacqPowerResult.SacqChannelResult();

                int maxBin = 0;
                double max_sq = 0;
                double total = 0;
                for (int j = 0; j < paramsForThisChannel.FilterWeights.NumBins; j++)
                {
                    double calcInBinCompensatedPower = CalculateWeightedPower_mW(paramsForThisChannel, j); // detector type, for HWFFT type measurement is the dectector, for PowAcc, the accumulator type is the detector.
                    hardwareFftPowerArray_mW[j] = calcInBinCompensatedPower;
                    if (calcInBinCompensatedPower > max_sq)
                    {
                        max_sq = calcInBinCompensatedPower;
                        maxBin = j;
                    }
                    total += calcInBinCompensatedPower;
                }

                // A zero total gives negative infinity here, which is replaced by MIN_POWER_DBM
                // wherever it is reported.
                double totaldBm = 10.0 * Math.Log10(total);

                double fractionalBin = 0;

                double response = double.NaN;
                double scallopingLoss_dB = 0;
                // Peak, Frequency and x-dB bandwidth need the peak bin, so the peak level and
                // scalloping correction are computed only for them.
                if (paramsForThisChannel.Function == Physics.PowerRequestFunction.Peak ||
                    paramsForThisChannel.Function == Physics.PowerRequestFunction.Frequency ||
                    paramsForThisChannel.Function == Physics.PowerRequestFunction.XdBBandwidth)
                {
                    // The window area correction was added into every bin through the gain offset,
                    // so it is subtracted again for the single-bin peak level.
                    response = 10.0 * Math.Log10(max_sq) - fftWindowAreaCorrection_dB;
                    CalculateScallopingLoss(paramsForThisChannel, maxBin, max_sq, out scallopingLoss_dB, out fractionalBin);
                    response += scallopingLoss_dB;
                }

                currentChannelResult.Function = paramsForThisChannel.Function;
                switch (paramsForThisChannel.Function)
                {
                    case Physics.PowerRequestFunction.Power:
                        if (double.IsNegativeInfinity(totaldBm))
                            currentChannelResult.FunctionValue = MIN_POWER_DBM;
                        else
                            currentChannelResult.FunctionValue = totaldBm; // user configured no power compensation
                        break;
                    case Physics.PowerRequestFunction.SpectralDensity:
                        double bandwidth = paramsForThisChannel.Bandwidth_Hz;
                        // Example: -30 dBm over 1 MHz gives -30 - 60 = -90 dBm/Hz.
                        double powerSpectralDensity_dBm_per_Hz = totaldBm - 10.0 * Math.Log10(bandwidth);
                        if (double.IsNegativeInfinity(powerSpectralDensity_dBm_per_Hz))
                            currentChannelResult.FunctionValue = MIN_POWER_DBM;
                        else
                            currentChannelResult.FunctionValue = powerSpectralDensity_dBm_per_Hz;
                        break;
                    case Physics.PowerRequestFunction.Frequency:
                        // Frequency is relative to the hardware LO; for example a peak bin at LO +
                        // 3000 Hz with fractional bin 0.25 and 150 Hz bins gives 3037.5 Hz.
                        currentChannelResult.FunctionValue = paramsForThisChannel.FilterWeights.BinFrequencies[maxBin] - (m_Config.CenterFreq_Hz + m_Config.DigitalLoShiftFreq_Hz) + fractionalBin * fft_bin_size_Hz;
                        break;
                    case Physics.PowerRequestFunction.Peak:
                        if (double.IsNegativeInfinity(response))
                            currentChannelResult.FunctionValue = MIN_POWER_DBM;
                        else
                            currentChannelResult.FunctionValue = response;
                        break;
                    case Physics.PowerRequestFunction.OccupiedBandwidth:
                        {
                        // The configured value is used as a fraction (multiplied by 100, then
                        // divided by 100 again); 0.99 leaves 0.5% of the total power on each side
                        // as powerLimit.
                        double occupiedBandwidthPercent = paramsForThisChannel.OccupiedBandwidthPercent * 100;
                        // Search boundaries default to the first and last bin when the cumulative
                        // power never passes the limit.
                        double powerLimit = (1 - occupiedBandwidthPercent / 100) / 2.0 * total;
                        double left_freq = 0.0;
                        double right_freq = paramsForThisChannel.FilterWeights.NumBins - 1;
                        double accPower = 0.0;
                        for (int j = 0; j < paramsForThisChannel.FilterWeights.NumBins; j++)
                        {
                            double nextAccPower = accPower + hardwareFftPowerArray_mW[j];
                            if (nextAccPower > powerLimit)
                            {
                                double xleft = Math.Max((double)j - 0.5, 0.0);
                                double xright = Math.Min((double)j + 0.5, (double)(paramsForThisChannel.FilterWeights.NumBins - 1));
                                double yleft = accPower;
                                double yright = nextAccPower;
                                // InterpolateLinearly is called with power as the x axis and bin
                                // position as the y axis; for example, a limit of 5 between
                                // cumulative powers 3 and 7 across positions 9.5 to 10.5 gives
                                // 10.0.
                                left_freq = InterpolateLinearly(powerLimit, yleft, xleft, yright, xright);
                                break;
                            }
                            accPower = nextAccPower;
                        }
                        accPower = 0.0;
                        // The right edge is found the same way, scanning down from the last bin,
                        // with its half-bin positions mirrored.
                        for (int j = paramsForThisChannel.FilterWeights.NumBins - 1; j >= 0; j--)
                        {
                            double nextAccPower = accPower + hardwareFftPowerArray_mW[j];
                            if (nextAccPower > powerLimit)
                            {
                                double xleft = Math.Min((double)j + 0.5, (double)(paramsForThisChannel.FilterWeights.NumBins - 1));
                                double xright = Math.Max((double)j - 0.5, 0.0);
                                double yleft = accPower;
                                double yright = nextAccPower;
                                right_freq = InterpolateLinearly(powerLimit, yleft, xleft, yright, xright);
                                break;
                            }
                            accPower = nextAccPower;
                        }
                        // The edge positions are in bins, so their difference times the bin
                        // spacing gives hertz.
                        double occupiedBandwidth = (right_freq - left_freq) * fft_bin_size_Hz;
                        currentChannelResult.FunctionValue = occupiedBandwidth;
                        }
                        break;
                    case Physics.PowerRequestFunction.XdBBandwidth:
                        {
                            double xdBBandwidth = paramsForThisChannel.XdBBandwidth;
                            // Target is the peak times 10^(X/10), so X = -3 gives about 0.501 of
                            // the peak power.
                            double targetPower = max_sq * Math.Pow(10, xdBBandwidth / 10.0);
                            double left_freq = 0.0;
                            double right_freq = paramsForThisChannel.FilterWeights.NumBins - 1;

                            double previousPower = 0;
                            double currentPower = 0.0;
                            for (int j = 0; j < paramsForThisChannel.FilterWeights.NumBins; j++)
                            {
                                currentPower = hardwareFftPowerArray_mW[j];
                                if (currentPower > targetPower)
                                {
                                    // interpolate between bin j-1 and bin j to get frequency
                                    double xleft = Math.Max(j - 1, 0);
                                    double xright = j;
                                    // interpolate in dBm
                                    double y1 = 10.0 * Math.Log10(previousPower / 10.0 + double.Epsilon);
                                    double y2 = 10.0 * Math.Log10(currentPower / 10.0 + double.Epsilon);
                                    left_freq = InterpolateLinearly(10.0 * Math.Log10(targetPower / 10.0 + double.Epsilon), y1, xleft, y2, xright);
                                    break;
                                }
                                previousPower = currentPower;
                            }

                            previousPower = 0;
                            // The right edge is found scanning down from the last bin,
                            // interpolating between bin j + 1 and bin j.
                            for (int j = paramsForThisChannel.FilterWeights.NumBins - 1; j >= 0; j--)
                            {
                                currentPower = hardwareFftPowerArray_mW[j];
                                if (currentPower > targetPower)
                                {
                                    // interpolate between bin j + 1 and bin j to get frequency
                                    double xleft = Math.Min(j + 1, paramsForThisChannel.FilterWeights.NumBins - 1);
                                    double xright = j;
                                    // interpolate in dBm
                                    double y1 = 10.0 * Math.Log10(previousPower / 10.0 + double.Epsilon);
                                    double y2 = 10.0 * Math.Log10(currentPower / 10.0 + double.Epsilon);
                                    right_freq = InterpolateLinearly(10.0 * Math.Log10(targetPower / 10.0 + double.Epsilon), y1, xleft, y2, xright);
                                    break;
                                }
                                previousPower = currentPower;
                            }

                            double xdBBW = (right_freq - left_freq) * fft_bin_size_Hz;
                            currentChannelResult.FunctionValue = xdBBW;
                        }
                        break;
                }


                // Total power is reported for every function, floored the same way as the Power
                // result.
                if (double.IsNegativeInfinity(totaldBm))
                    totaldBm = MIN_POWER_DBM;// The min power values are to match the T1 level of min power in a 1 Hz (dBm/Hz)
                currentChannelResult.Power = totaldBm; // current Power+flatness comp.

                currentChannelResult.SampleRate = sampleRate;

                int overlapFactor = m_Receiver.EMC.OverlapFactor;
                int detectorDecimationRate = m_Receiver.EMC.DetectorDecimationRate;
                // Samples consumed are the FFT length plus overlap times (decimation - 1); for
                // example 1024 + 2 * 4 = 1032 samples at 153.6 kHz gives about 6.72 ms.
                int samplesConsumedFraction = fftLength + overlapFactor * (detectorDecimationRate - 1);

                currentChannelResult.ActualAcquisitionTime = samplesConsumedFraction / sampleRate;

                m_Result.SacqChannelResults[i] = currentChannelResult;
            }
        }

        /// <summary>
        /// Corrects the peak only when it has a neighbour on each side; the bins two away are
        /// passed as NaN when they fall outside the channel.
        /// </summary>
        private void CalculateScallopingLoss(SacqPowerChannelConfig channel, int maxBinIndex, double maxSquared, out double scallopingLoss_dB, out double fractionalBin)
        {
            double maxPower_dB = 10.0 * Math.Log10(maxSquared);
            scallopingLoss_dB = 0;
            fractionalBin = 0;
            if (maxBinIndex >= 1 && maxBinIndex <= channel.FilterWeights.NumBins - 2)
            {
                // estimate the gap and peak locations.
                double prevBin_dB = 10.0 * Math.Log10(this.CalculateWeightedPower_mW(channel, maxBinIndex - 1));
                double nextBin_dB = 10.0 * Math.Log10(this.CalculateWeightedPower_mW(channel, maxBinIndex + 1));

                double prevprevBin_dB;
                if (maxBinIndex >= 2)
                {
                    prevprevBin_dB = 10.0 * Math.Log10(this.CalculateWeightedPower_mW(channel, maxBinIndex - 2));
                }
                else
                {
                    prevprevBin_dB = double.NaN;
                }

                double nextnextBin_dB;
                if (maxBinIndex <= channel.FilterWeights.NumBins - 3)
                {
                    nextnextBin_dB = 10.0 * Math.Log10(this.CalculateWeightedPower_mW(channel, maxBinIndex + 2));
                }
                else
                {
                    nextnextBin_dB = double.NaN;
                }
                // The window must implement IFftScallopingLoss, or this cast throws; the estimate
                // returns both the loss in dB and the fractional bin offset of the true peak.
                scallopingLoss_dB = ((IFftScallopingLoss)m_Receiver.EMC.FftWindow).EstimateFftScallopingLoss_dB(prevprevBin_dB, prevBin_dB,
                    maxPower_dB, nextBin_dB, nextnextBin_dB, out fractionalBin);
            }
        }

        /// <summary>
        /// Straight-line value at x through (x1, y1) and (x2, y2); for example x = 5 between (3,
        /// 9.5) and (7, 10.5) gives 10.0, and x1 == x2 gives an infinite or NaN result under double
        /// arithmetic.
        /// </summary>
        private static double InterpolateLinearly(double x, double x1, double y1, double x2, double y2)
        {
            return y1 + (x - x1) / (x2 - x1) * (y2 - y1);
        }

        /// <summary>
        /// Reads one detector word for a channel bin, squares and compensates it, applies optional
        /// noise and spur traces, and scales by the bin weight; it needs the filter weights and
        /// m_rawData to be filled first.
        /// </summary>
        private double CalculateWeightedPower_mW(SacqPowerChannelConfig channel, int bin)
        {
            // get the data, compensate, check for overrange
            int storageIndex;
            double weightWithArea;
            channel.FilterWeights.GetWeightSquared(bin, out storageIndex, out weightWithArea);
            // storageIndex * 4 selects the first of the four values stored per bin.
            int data = m_rawData[storageIndex * 4]; // squared magnitude detector output is stored as array of 4 values, we want the first of these

            // check for over range
            if ((data & 0x1) != 0)
            {
                m_Result.ADCOverRange = true;
            }
            double doubleData = data;

            double compensationWithArea = channel.FilterWeights.GetCompensationSquared(bin);

            // this was affected by the RBW binning, but also the weight and compensation as well.
            double sqmagCompensatedWithWindow = doubleData * doubleData * compensationWithArea;

            if (m_Config.NoiseCorrectionTrace_mW != null)
            {
                // to avoid the last two bins being invalid fake very low power to zero
                // and also -12dB higher than the control trace
                int noiseCorrectionIndex = channel.FilterWeights.StartBin - m_spectrumTraceChannel.FilterWeights.StartBin + bin;

                double noiseCorrected = sqmagCompensatedWithWindow - m_Config.NoiseCorrectionTrace_mW[noiseCorrectionIndex];

                // The corrected value is floored at 10^-1.2 (about -12 dB) of the uncorrected one,
                // for example 1.0 with noise 0.98 gives 0.02, which is raised to 0.063.
                double lowerLimited = sqmagCompensatedWithWindow * Math.Pow(10, -1.2);
                if (lowerLimited > noiseCorrected)
                {
                    sqmagCompensatedWithWindow = lowerLimited;
                }
                else
                {
                    sqmagCompensatedWithWindow = noiseCorrected;
                }
            }
            if (m_Config.SpurSuppressionTrace_mW != null)
            {
                int noiseCorrectionIndex = channel.FilterWeights.StartBin - m_spectrumTraceChannel.FilterWeights.StartBin + bin;

                // The spur trace acts as a ceiling on each bin's power.
                sqmagCompensatedWithWindow = Math.Min(sqmagCompensatedWithWindow, m_Config.SpurSuppressionTrace_mW[noiseCorrectionIndex]);
            }

            return sqmagCompensatedWithWindow * weightWithArea;
        }

        /// <summary>
        /// Measures each channel in turn with its own filter, rate and LO;
        /// MeasurePowerUsingDigitalLoAndPowerAccumulation_dBm reprograms, starts and stops the
        /// receiver for every channel.
        /// </summary>
        private void AutoRetrievalForPowerAccumulation(AbortHandler abortHandler)
        {
            m_Result.SacqChannelResults = new SacqPowerResult.SacqChannelResult[m_Config.ChannelParameters.Length];

            double[] frequencyResponseCompensation;


            // Without a getter, every channel gets 0 dB compensation.
            if (m_Config.RFCompensationGetter == null)
            {
                // if there are no RF compensations, assume 0dB compensation.
                frequencyResponseCompensation = new double[m_Config.ChannelParameters.Length];
            }
            else
            {
                // get the combined RF and IF compensation values from the callback registered by the power domain object
                // Get the compensation values
                double[] frequencies = m_Config.ChannelParameters.Select(chan => m_Config.CenterFreq_Hz + chan.OffsetFreq_Hz).ToArray();

                frequencyResponseCompensation = m_Config.RFCompensationGetter(frequencies, RFtoIFCompensator, IfFreqRespCompensator); // All variables passed to ASA are copies (this includes the lambda).                
            }

            // At least 4 points are accumulated per channel, more when PointsPerChannel asks for
            // it.
            int numDataValues = 4;
            if (m_Config.PointsPerChannel > numDataValues)
            {
                numDataValues = m_Config.PointsPerChannel;
            }

            // One pooled scratch buffer of twice that many ints is reused by every channel.
            var arraySegment = MemoryManager.GetSegmentInt(numDataValues * 2);
            ArraySegment<int> scratch = new ArraySegment<int>(arraySegment.InnerArray(), arraySegment.InnerLowerBound, arraySegment.Count);


            for (int i = 0; i < m_Config.ChannelParameters.Length; ++i)
            {
                SacqPowerChannelConfig paramsForThisChannel = m_Config.ChannelParameters[i];

                m_Result.SacqChannelResults[i] = MeasurePowerUsingDigitalLoAndPowerAccumulation_dBm(
                    paramsForThisChannel, m_Config.AcquisitionTime_s, m_Config.CenterFreq_Hz, frequencyResponseCompensation[i], numDataValues, scratch, abortHandler);

            }
        }
        /// <summary>
        /// Scales the raw block by the gain compensation, then windows, transforms and squares it
        /// in place, so m_scaledData holds bin powers that GenerateSpectrumForPlotting reads later.
        /// </summary>
        private void AutoRetrievalForSoftwareFft(AbortHandler abortHandler)
        {
            double fe_compensation = m_RxGainCompensation;
            GetMoonstoneReceiverData(abortHandler);

            if (m_scaledData == null || m_scaledData.Length != 2*m_Receiver.Channels[CHANNEL0].BlockSize)
                m_scaledData = new float[2*m_Receiver.Channels[CHANNEL0].BlockSize];

            bool adcOverRange = false;
            ArraySegment<float> scaledDataSegment = new ArraySegment<float>(m_scaledData, 0, m_scaledData.Length);

            ReceiverChannel.ScaleData<float>(m_rawData, scaledDataSegment, ReceiverChannel.DataTypes.RealInt,
                ReceiverChannel.DataSizes.Eight, fe_compensation, ref adcOverRange);
            // The flag is assigned from this scaling rather than only set to true, so it reflects
            // just this block.
            m_Result.ADCOverRange = adcOverRange;

            double sampleRate = m_Receiver.Channels[CHANNEL0].SampleRate;
            int fftLength = m_Receiver.Channels[CHANNEL0].BlockSize;
            double fft_bin_size_Hz = sampleRate / fftLength;
            // Half the raw buffer length is the block size, so the time is BlockSize / rate, for
            // example 2048 / 2.048 MHz = 1 ms.
            double actualMeasurementTime = m_rawData.Length / 2 / sampleRate;

            m_Result.SacqChannelResults = new SacqPowerResult.SacqChannelResult[m_Config.ChannelParameters.Length];

            // create a vector of DSP data type and perform DSP functions in place
            DspVector scaledW = new DspVector(m_scaledData, true);
            scaledW.Inplace_WindowKaiser(13.34, WindowCorrType.Auto);
            scaledW.Inplace_FFT(DirectionType.Forward);
            scaledW.Inplace_MagnitudeSquared();

            // Weights are built only after the FFT, using the block size as FFT length and the
            // software gain as offset.
            CreateCompensatedChannelFilterWeights(fftLength, fft_bin_size_Hz, m_softwareFftGain_dB);

            for (int i = 0; i < m_Config.ChannelParameters.Length; ++i)
            {
                SacqPowerChannelConfig paramsForThisChannel = m_Config.ChannelParameters[i];
                SacqPowerResult.SacqChannelResult currentChannelResult = new SacqPowerResult.SacqChannelResult();

                // Same weighted sum and peak search as the hardware path, but with no overrange
                // check or noise and spur correction.
                double max_sq = 0;
                double current_sq = 0;
                double weightWithArea = 0;
                double total = 0;
                int maxBin = 0;
                for (int j = 0; j < paramsForThisChannel.FilterWeights.NumBins; j++)
                {
                    current_sq = 0.0;

                    // get the data, compensate, check for overrange
                    int storageIndex;
                    paramsForThisChannel.FilterWeights.GetWeightSquared(j, out storageIndex, out weightWithArea);

                    double compensationWithArea = paramsForThisChannel.FilterWeights.GetCompensationSquared(j);

                    // this was affected by the RBW binning, but also the weight and compensation as well.
                    current_sq = m_scaledData[storageIndex] * weightWithArea * compensationWithArea;

                    if (current_sq > max_sq)
                    {
                        max_sq = current_sq;
                        maxBin = j;
                    }
                    total += current_sq;
                }

                double totaldBm = 10.0 * Math.Log10(total);
                // The window area offset is applied to the peak level and, in the plotted
                // spectrum, to every bin.
                double response = 10.0 * Math.Log10(max_sq) + m_softwareFftWindowAreaOffset_dB;

                // form the result
                switch (paramsForThisChannel.Function)
                {
                    case Physics.PowerRequestFunction.Peak:
                        currentChannelResult.Function = Physics.PowerRequestFunction.Peak;
                        currentChannelResult.FunctionValue = response; // currentPower in a RBW loaded by  currentChannelResult.Function.
                        break;
                    case Physics.PowerRequestFunction.Power:
                        currentChannelResult.Function = Physics.PowerRequestFunction.Power;
                        currentChannelResult.FunctionValue = totaldBm;
                        break;
                    case Physics.PowerRequestFunction.SpectralDensity:
                        currentChannelResult.Function = Physics.PowerRequestFunction.SpectralDensity;
                        double bandwidth = paramsForThisChannel.Bandwidth_Hz;
                        double powerSpectralDensity_dBm_per_Hz = totaldBm - 10.0 * Math.Log10(bandwidth);
                        if (double.IsNegativeInfinity(powerSpectralDensity_dBm_per_Hz))
                            currentChannelResult.FunctionValue = MIN_POWER_DBM;
                        else
                            currentChannelResult.FunctionValue = powerSpectralDensity_dBm_per_Hz;
                        break;
                    case Physics.PowerRequestFunction.Frequency:
                        currentChannelResult.Function = Physics.PowerRequestFunction.Frequency;
                        // Unlike the hardware FFT path, no fractional bin is added.
                        currentChannelResult.FunctionValue = paramsForThisChannel.FilterWeights.BinFrequencies[maxBin] - (m_Config.CenterFreq_Hz + m_Config.DigitalLoShiftFreq_Hz);
                        break;
                    // OccupiedBandwidth and XdBBandwidth set no Function or FunctionValue on this
                    // path.
                    case Physics.PowerRequestFunction.OccupiedBandwidth:
                        break;
                    case Physics.PowerRequestFunction.XdBBandwidth:
                        break;
                }
                currentChannelResult.Power = totaldBm;
                currentChannelResult.ActualAcquisitionTime = actualMeasurementTime;
                currentChannelResult.SampleRate = sampleRate;

                m_Result.SacqChannelResults[i] = currentChannelResult;
            }

        }

        /// <summary>
        /// Builds FilterWeights for every channel, plus an optional full-span trace channel, then
        /// fetches all flatness compensations in one getter call and hands each channel its slice.
        /// </summary>
        private void CreateCompensatedChannelFilterWeights(int fftLength, double fftBinSpacing_Hz, double offset_dB)
        {
            IEnumerable<SacqPowerChannelConfig> allChannelsToCalculate;

            // T2 proliant can't respect any idea of a frequency outside the receiver tuning range...
            // So when the user asks a measurement that lets the spectrum leak out of the tuning range
            // the user can't change the settings and the machine won't boot since boot uses measurements.
            // Ask for the spectrum just within the measurable bandwidth.
            if (m_Config.IncludePowerSpectrum || m_Config.NoiseCorrectionTrace_mW != null || m_Config.SpurSuppressionTrace_mW != null)
            {
                double totalNoiseBandwidth_Hz = m_Config.TotalBandwidthNeeded;

                // A Fast-filter Peak channel at offset 0 spanning TotalBandwidthNeeded.
                m_spectrumTraceChannel = new SacqPowerChannelConfig(totalNoiseBandwidth_Hz, 0.0, PowerChannelFilterType.Fast, 0.22, Physics.PowerRequestFunction.Peak, -3.01, 0.99);

                // Union is evaluated lazily; both loops below enumerate it in the same order,
                // which keeps the compensation slices lined up with the channels.
                allChannelsToCalculate = m_Config.ChannelParameters.Union(new SacqPowerChannelConfig[] { m_spectrumTraceChannel  });
            }
            else
            {
                m_spectrumTraceChannel = null;
                allChannelsToCalculate = m_Config.ChannelParameters;
            }

            // build a list of all of the frequency deltas the the weighting is required for
            var freqOffsets = new System.Collections.Generic.List<double>();

            foreach (var chan in allChannelsToCalculate)
            {
                // Every channel is weighted against the same LO, CenterFreq_Hz plus
                // DigitalLoShiftFreq_Hz.
                double hardwareLoFreq = m_Config.CenterFreq_Hz + m_Config.DigitalLoShiftFreq_Hz;

                var currentChannel = PowerChannelFilterWeights.GenerateChannelFilterWeights(
                        chan, fftLength, fftBinSpacing_Hz, hardwareLoFreq, offset_dB);

                chan.FilterWeights = currentChannel;
                // Bin frequencies are appended in channel order, so the getter's output is laid
                // out in that same order.
                freqOffsets.AddRange(currentChannel.BinFrequencies);
            }
            if (m_Config.RFCompensationGetter != null)
            {
                double[] flatnessCompensations = m_Config.RFCompensationGetter(freqOffsets.ToArray(), RFtoIFCompensator, IfFreqRespCompensator);

                int compensationStartIndex = 0;
                foreach (var chan in allChannelsToCalculate)
                {
                    int thisChanNumBins = chan.FilterWeights.NumBins;
                    // Slices are consecutive: a 40-bin channel followed by a 60-bin one takes
                    // entries 0 to 39, then 40 to 99.
                    chan.FilterWeights.SetFlatnessCompensations(new ArraySegment<double>(flatnessCompensations, compensationStartIndex, thisChanNumBins));
                    compensationStartIndex += thisChanNumBins;
                }
            }
        }

        /// <summary>
        /// Sizes the buffer to two values per block sample, reallocating only on change, and reads
        /// channel 0 with a one-second-plus-acquisition-time timeout.
        /// </summary>
        private void GetMoonstoneReceiverData(AbortHandler abortHandler)
        {
            if (m_rawData == null || m_rawData.Length != 2*m_Receiver.Channels[CHANNEL0].BlockSize)
                m_rawData = new int[2*m_Receiver.Channels[CHANNEL0].BlockSize];
            int timeout = 1000 + (int)(m_Config.AcquisitionTime_s * 1000);
            bool reinitialized = false;
            m_Receiver.GetRawData(CHANNEL0, m_rawData, timeout, abortHandler.getAbortEvent(ref reinitialized));
            // The abort event taken for the read is released straight after it.
            abortHandler.releaseAbortEvent();
        }

        /// <summary>
        /// Programs channel 0's trigger source from the configured trigger type; external triggers
        /// also get slope, latency and timing setup, and any other type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private bool LateConfigureTrigger(AbortHandler abortHandler)
        {
            CallStackTimer.StartSegment("ConfigureTrigger");
            m_Receiver.Channels[CHANNEL0].TriggerDelay = 0; // should be control by the trigger setup below only

            if (m_Config.TriggerConfig.TriggerType == Physics.TriggerSource.Free)
            {
                // configure the trigger for the diagnóstic rx
                if (m_Config.MeasurementMethod ==  Physics.PowerMeasurementMethod.HardwareFft)
                {
                    // The Hardware FFT process is event triggered so we need to Trigger event by HW
                    m_Receiver.Channels[CHANNEL0].TriggerSource = ReceiverChannel.TriggerSources.Free;
                }
                else
                {
                    /// The Power Accumulation and Software FFT measurements are polling triggered so they
                    /// need to be configured for Line Trigger.
                    m_Receiver.Channels[CHANNEL0].TriggerSource = ReceiverChannel.TriggerSources.Line;
                }
            }
            else if (m_Config.TriggerConfig.TriggerType == Physics.TriggerSource.ExternalFrame || m_Config.TriggerConfig.TriggerType == Physics.TriggerSource.ExternalLine)
            {
                // configure external trigger
                m_Receiver.ExternalTriggerSelect = ReceiverExternalTrigger.FrontPanelTrigger;
                m_Receiver.Channels[CHANNEL0].TriggerSource = ReceiverChannel.TriggerSources.External;
                m_Receiver.Channels[CHANNEL0].TriggerMode = ReceiverChannel.TriggerModes.Single;
                m_Receiver.Channels[CHANNEL0].TriggerDelay = 0; // Should be set only in T2TriggerMath

                if (!m_Config.TriggerConfig.TriggerSlopeInvert)
                {
                    m_Receiver.Channels[CHANNEL0].TriggerSlope = TriggerSlopes.Positive;
                }
                else
                {
                    m_Receiver.Channels[CHANNEL0].TriggerSlope = TriggerSlopes.Negative;
                }

                // get the latency from the system delay calibration data.
                double triggerLatency = m_SystemDelayCompensator.GetIQTriggerLatency(m_Config.IFType, m_Config.TriggerConfig.TriggerType);

                // The calibrated latency is added to the config's delay, so the stored value
                // changes.
                m_Config.TriggerDelaySec += triggerLatency;

                // Negative results are clamped to zero before the delay is converted to an
                // unsigned sample count.
                if (m_Config.TriggerDelaySec < 0)
                {
                    m_Config.TriggerDelaySec = 0;
                }

                // Ensure that the timing objects are set to their default 'zero values', in the event that they were
                // filled with parameters from a previous timing system configuration.  This must be done in case the
                // 'zero values' of the new timing scenario are not equal to the 'zero values' of the previous scenario. 
                ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();
                timingConfig.Reset();

                // Sweep length and post-trigger delay are both counted in sample-clock samples,
                // derived from the acquisition time and the delay.
                timingConfig.SweepLength = (ulong)(ToronadoDigitalIf.SampleClockRate * m_Config.AcquisitionTime_s);    // in samples             
                timingConfig.PostTriggerDelay = (uint)(m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);

                CallStackTimer.StartSegment("SetupTiming");
                // A failed timing or trigger setup closes both timing segments and returns false,
                // which makes LateConfigure fail.
                if (!m_ToronadoTrigger.SetupTiming(timingConfig))
                {
                    CallStackTimer.StopSegment("SetupTiming");
                    CallStackTimer.StopSegment("ConfigureTrigger");
                    return false;
                }
                CallStackTimer.StopSegment("SetupTiming");

                CallStackTimer.StartSegment("SetupTrigger");
                if (!m_ToronadoTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler))
                {
                    CallStackTimer.StopSegment("SetupTrigger");
                    CallStackTimer.StopSegment("ConfigureTrigger");
                    return false;
                }
                CallStackTimer.StopSegment("SetupTrigger");
            }
            else
            {
                CallStackTimer.StopSegment("ConfigureTrigger");
                throw new ArgumentOutOfRangeException("TriggerType not implemented");
            }
            CallStackTimer.StopSegment("ConfigureTrigger");
            return true;
        }

        /// <summary>
        /// Waits for the global hardware settling, then, unless the config ignores it, for the
        /// band-data-active event for up to 1000 ms or until an abort is signalled.
        /// </summary>
        private void WaitForSettling(AbortHandler abortHandler)
        {
            CallStackTimer.StartSegment("HADS");
            HadsHardwareSettling.Instance.WaitForSettling(false, false);
            CallStackTimer.StopSegment("HADS");

            if (!m_Config.IgnoreHardwareSettledLine)
            {
                // The event is cleared first so the wait only succeeds on a new assertion.
                m_Receiver.ClearEvents(ReceiverEvents.AllBandDataActive);
                int timeout = 1000;
                CallStackTimer.StartSegment("Line");
                bool aborted = false;
                var waitHandle = abortHandler.getAbortEvent(ref aborted);
                m_Receiver.WaitForEvent(ReceiverEvents.AllBandDataActive, timeout, waitHandle);
                CallStackTimer.StopSegment("Line");
            }
        }

        /// <summary>
        /// Fills the plotted spectrum from the trace channel's bins; it is cleared when no spectrum
        /// was requested, for power accumulation, or when there are no channels.
        /// </summary>
        private void GenerateSpectrumForPlotting()
        {
            if (!m_Config.IncludePowerSpectrum || m_Config.MeasurementMethod == Physics.PowerMeasurementMethod.PowerAccumulation || 
                m_Config.ChannelParameters.Length == 0)
            {
                m_Result.SpectrumPowerData_dBm = null;
                m_Result.SpectrumStartFreq_Hz = 0;
                m_Result.SpectrumStepFreq_Hz = 0;
                
                return;
            }

            if (m_Config.MeasurementMethod == Physics.PowerMeasurementMethod.HardwareFft)
            {
                m_Result.SpectrumStepFreq_Hz = m_spectrumTraceChannel.FilterWeights.FftBinSpacing_Hz;
                // Start frequency is the trace start bin times the bin spacing, for example -100 *
                // 150 Hz = -15 kHz.
                m_Result.SpectrumStartFreq_Hz = m_spectrumTraceChannel.FilterWeights.StartBin * m_spectrumTraceChannel.FilterWeights.FftBinSpacing_Hz;

                m_Result.SpectrumPowerData_dBm = new double[m_spectrumTraceChannel.FilterWeights.NumBins];
                m_Result.SpectrumPowerData_mW = new double[m_spectrumTraceChannel.FilterWeights.NumBins];

                // Note that this accounts for all mathematical constants ADDED into the numbers. (The detector algorithm uses windows and units that way.)
                double normalize = -10 * Math.Log10(m_Receiver.EMC.FftWindow.ComputeWindowArea());

                for (int i = 0; i < m_spectrumTraceChannel.FilterWeights.NumBins; i++)
                {
                    // Goes through the same compensation, noise and spur steps as the channel
                    // bins, so overrange can also be flagged here.
                    double sqmagCompensatedWithWindow = CalculateWeightedPower_mW(m_spectrumTraceChannel, i); // debug variable
                    m_Result.SpectrumPowerData_mW[i] = sqmagCompensatedWithWindow;
                    double dataLog = 10.0 * Math.Log10(sqmagCompensatedWithWindow) - normalize;
                    if (double.IsNegativeInfinity(dataLog))
                    {
                        dataLog = MIN_POWER_DBM;// The min power values are to match the T1 level of min power in a 1 Hz (dBm/Hz)                        
                    }
                    m_Result.SpectrumPowerData_dBm[i] = dataLog;
                }
            }
            else if (m_Config.MeasurementMethod == Physics.PowerMeasurementMethod.SoftwareFft)
            {
                m_Result.SpectrumStepFreq_Hz = m_spectrumTraceChannel.FilterWeights.FftBinSpacing_Hz;
                m_Result.SpectrumStartFreq_Hz = m_spectrumTraceChannel.FilterWeights.StartBin * m_spectrumTraceChannel.FilterWeights.FftBinSpacing_Hz;

                m_Result.SpectrumPowerData_dBm = new double[m_spectrumTraceChannel.FilterWeights.NumBins];
                m_Result.SpectrumPowerData_mW = new double[m_spectrumTraceChannel.FilterWeights.NumBins];

                int fftLength = m_Receiver.Channels[CHANNEL0].BlockSize;

                for (int rbw = 0; rbw < m_spectrumTraceChannel.FilterWeights.NumBins; ++rbw)
                {
                    // Negative bin indices wrap to the top of the FFT, for example start bin -100
                    // with 2048 bins reads element 1948.
                    int localIndex = rbw + m_spectrumTraceChannel.FilterWeights.StartBin;
                    if (localIndex < 0)
                    {
                        localIndex += fftLength;
                    }

                    double rbwCompensationWithArea = m_spectrumTraceChannel.FilterWeights.GetCompensationSquared(rbw);

                    // Only the flatness compensation is applied here, with no bin weight and no
                    // noise or spur correction.
                    double sqmagCompensatedWithWindow = m_scaledData[localIndex];

                    sqmagCompensatedWithWindow *= rbwCompensationWithArea;

                    m_Result.SpectrumPowerData_mW[rbw] = sqmagCompensatedWithWindow;

                    double dataLog = 10.0 * Math.Log10(sqmagCompensatedWithWindow) + m_softwareFftWindowAreaOffset_dB;
                    if (double.IsNegativeInfinity(dataLog))
                    {
                        dataLog = MIN_POWER_DBM;
                    }
                    m_Result.SpectrumPowerData_dBm[rbw] = dataLog;
                }
            }
        }
    }
}
