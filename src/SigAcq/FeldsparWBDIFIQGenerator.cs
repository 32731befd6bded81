using System;
using System.Collections;
using Agilent;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.IQPairs;
using Agilent.SAPhysics.CapturePlayback;
using Agilent.Physics.Measurement;
using Agilent.Physics.Utilities;
using Agilent.Physics.Timing;
using Agilent.Physics.SigAcq;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.RealTimeSA;
using sh = Agilent.CommonBaseband.HWControl;
using sap = Agilent.SAPhysics;
using HADS.Common;

namespace HADS.SigAcq
{
    // We have historical uses where we create a class that contains a family of
    // SigAcq generators that share hardware and some behavior (e.g. XWave and XPath).
    // Originally these families were all subsets of IQGenerators (because the
    // original hardware (hobbes, etc.) was limited in functionality and needed special
    // treatment.  For feldspar, the intent is that there be a single IQGenerator
    // that handles all cases

    // FeldsparWBDIFIQGeneator is the class that forms the common ground for all members
    // of the WBDIF family.

    /// <summary>
    /// The FeldsparWBDIFIQGenerator class coordinates all the classes that handle IQ capture
    /// using the feldspar wideband digital IF.
    /// </summary>
    public class FeldsparWBDIFIQGenerator : SacqIQGenerator
    {
        public FeldsparWBDIFIQGenerator()
            : base()
        {
            m_RxGainCompensation = 1.0;
        }

        /// <summary>
        /// The feldspar current capture information
        /// </summary>
        /// <value>The current capture information.</value>
        public override DeepCaptureInfo CurrentCaptureInfo
        {
            get
            {
                if (m_FeldsparWBDIFReceiver != null)
                {
                    return m_FeldsparWBDIFReceiver.CurrentCaptureInfo;
                }
                return null;
            }
        }

        /// <summary>
        /// The base SacqIQGenerator implement this is a dynamic cast IQConfig
        /// </summary>
        /// <value>The current config.</value>
        public override SacqBaseConfig CurrentConfig
        {
            get { return IQConfig; }
        }

        /// <summary>
        /// The base SacqIQGenerator implement this is a dynamic cast IQResult
        /// </summary>
        /// <value>The current result.</value>
        public override SacqBaseResult CurrentResult
        {
            get { return IQResult; }
        }

        /// <summary>
        /// Access the configuration with IQConfig type.
        /// </summary>
        protected virtual SacqIQConfig IQConfig
        {
            get { return m_IQConfig; }
        }

        /// <summary>
        /// Access the result with IQResult type.
        /// </summary>
        protected virtual SacqIQResult IQResult
        {
            get { return m_IQResult; }
        }

        /// <summary>
        /// Gets the trigger controller that is associated with this acquisition family.
        /// </summary>
        /// <returns>A MarkerController.</returns>
        public FeldsparWBDIFTrigger TriggerController
        {
            get { return m_FeldsparWBDIFTrigger; }
        }

        /// <summary>
        /// Call once after the desired IQGenerator has been bound. This provides a more powerful override of the
        /// ReBind method.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            //call normal rebind
            base.Bind(hwMgr);
            ReBind(hwMgr);

            // Get any other pieces of hardware that are not bound and must be bound at "initialize" time.
            // This is all of the hardware that is in front of the ADC and does not exist on
            //  the DIF
            m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            m_OverloadDetector = hwMgr.GetHardware("FeldsparWBDIFOverloadDetector") as FeldsparWBDIFOverloadDetector;
            m_feldsparWBDIFIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFIfFreqRespCompensator") as FeldsparWBDIFIfFreqRespCompensator;
            m_feldsparWBDIFExtendedIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFExtendedIfFreqRespCompensator") as FeldsparWBDIFExtendedIfFreqRespCompensator;
            m_feldsparWBDIFRfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFRfFreqRespCompensator") as FeldsparWBDIFRfFreqRespCompensator;
            m_feldsparWBDIFRFtoIFCompensator = hwMgr.GetHardware("FeldsparWDIFRFtoIFCompensator") as WidebandRFtoIFCompensator;
            m_feldsparDualWBDIFRFtoIFCompensator = hwMgr.GetHardware("FeldsparDualWDIFRFtoIFCompensator") as DualWidebandRFtoIFCompensator;
            m_feldsparWBDIFAdcScaleCompensator = hwMgr.GetHardware("FeldsparWBDIFAdcScaleCompensator") as FeldsparWBDIFAdcScaleCompensator;
            m_FeldsparWBDIFChirpIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFChirpIfFreqRespCompensator") as FeldsparChirpIfFreqRespCompensator;
            m_FeldsparWBDIFDualChirpIfFreqRespCompensator = hwMgr.GetHardware("FeldsparDualWBDIFChirpIfFreqRespCompensator") as FeldsparChirpIfFreqRespCompensator;
            m_SystemDelayCompensator = hwMgr.GetHardware("SystemDelayCompensator") as SystemDelayCompensator;
            m_hardbopControl = hwMgr.GetHardware("FeldsparWBDIFHardbopControl") as HardbopControl;
            m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerFeldsparWBDIF") as DifCapabilitiesManagerFeldsparWBDIF;
            m_WideBandAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
            m_DBFSDetector = hwMgr.GetHardware("Aif255DBFSDetector") as Aif255DBFSDetector;

            //T2SigAcqClasses
            m_T2DigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as T2DigitalIf;
            m_FeldsparWBDIFDualIQGenerator = hwMgr.GetHardware("WBDIFDualIQGenerator") as FeldsparWBDIFDualIQGenerator;

            // IQ Streaming pieces
            m_WbdifDigitalBusOut = hwMgr.GetHardware("WBDIFExtensionDigitalBusOut") as FeldsparWBDIFDigitalBusOut;
            m_FastIOControl = hwMgr.GetHardware("FeldsparWBDIFFastIOControl") as FeldsparWBDIFFastIOControl;
            m_StreamMarkRouter = hwMgr.GetHardware("FeldsparWBDIFStreamMarkRouter") as FeldsparWBDIFStreamMarkRouter;

        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            m_FeldsparWBDIFReceiver = hwMgr.GetHardware("FeldsparWBDIFReceiver") as FeldsparWBDIFReceiver;
            m_FeldsparWBDIFTrigger = hwMgr.GetHardware("FeldsparWBDIFTrigger") as FeldsparWBDIFTrigger;
            m_TrigOutRouter = hwMgr.GetHardware("FeldsparWBDIFTriggerOutRouter") as TriggerOutRouter;
            m_FeldsparWBDIFFractionalTrigger = hwMgr.GetHardware("WBDIFFractionalTrigger") as ReceiverFractionalTrigger;
            m_feldsparWBDIFUtil = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;
            return false;
        }

        /// <summary>
        /// After the system has been initialized this is called for each IQGenerator and
        /// allows it to declare its capabilities and perform any other initialization
        /// that requires access to the instantiated hardware.
        /// </summary>
        public override void Init()
        {
            // set the max bandwidth/sample rate capability for the DifCapabilityContainer
            if (m_WideBandAifSignalRoute is Aif140SignalRoute)
            {
                if (m_FeldsparWBDIFChirpIfFreqRespCompensator != null)
                {
                    // Chirp compensation hardware raises the supported bandwidth to 160 MHz, while
                    // the RF-to-IF compensator stays at 140 MHz.
                    m_DifCapabilitiesManager.AddSupportedRequest("WBDIF", IFTypes.WIDEBAND_ANALOG_IF, DifCapabilitiesManager.BandwidthOptions.B160, "IQPairs");
                    (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Calibration as WbdifCalibration).SetFlatBw(1.6e8);
                    m_FeldsparWBDIFReceiver.ReceiverApi.FlatBandwidth = 1.6e8;
                    m_feldsparWBDIFRFtoIFCompensator.FlatBandwidth = 1.4e8;
                }
                else
                {
                    m_DifCapabilitiesManager.AddSupportedRequest("WBDIF", IFTypes.WIDEBAND_ANALOG_IF, DifCapabilitiesManager.BandwidthOptions.B140, "IQPairs");
                    m_FeldsparWBDIFReceiver.ReceiverApi.FlatBandwidth = 1.4e8;
                    m_feldsparWBDIFRFtoIFCompensator.FlatBandwidth = 1.4e8;
                }

            }
            else if (m_WideBandAifSignalRoute is Aif255SignalRoute)
            {
                m_DifCapabilitiesManager.AddSupportedRequest("WBDIF", IFTypes.WIDEBAND_ANALOG_IF, DifCapabilitiesManager.BandwidthOptions.B255, "IQPairs");
                m_FeldsparWBDIFReceiver.ReceiverApi.FlatBandwidth = 2.55e8;

                m_feldsparWBDIFRFtoIFCompensator.FlatBandwidth = 2.55e8;

                if (m_feldsparDualWBDIFRFtoIFCompensator != null)
                {
                    m_feldsparDualWBDIFRFtoIFCompensator.FlatBandwidth = 5.10e8;
                }

            }
            else
            {
                // Only the 140 and 255 analog IF routes are supported. Any other route stops
                // initialisation.
                throw new Exception("FeldsparWBDIFIQGenerator::Init() - Wide band analog IF not currently supported");
            }

            PathModelOptions pathModelOptions = PathModelOptions.Instance;
            bool ft1 = pathModelOptions.IsOption("FT1");
            bool ft2 = pathModelOptions.IsOption("FT2");
            if ((ft1 || ft2) &&
                (m_FeldsparWBDIFReceiver != null) && (m_FeldsparWBDIFReceiver.ReceiverApi != null) && (m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi != null))
            {
                // The maximum is taken over all wideband DIFs. If there are none, it stays at
                // double.MinValue.
                double maxSampleRate = double.MinValue;
                DifCapabilitiesContainer[] difCaps = m_HWCapabilitiesContainer.GetAllDifsByType(IFTypes.WIDEBAND_ANALOG_IF);
                for (int i = 0; i < difCaps.Length; i++)
                {
                    if (maxSampleRate < difCaps[i].MaxSampleRate)
                    {
                        maxSampleRate = difCaps[i].MaxSampleRate;
                    }
                }

                double fmtSampleRate = maxSampleRate;

                //For T245 FMT correction FFT windows, this is not exactly reducing max sample rate by x2. It is about x1.999. the FIRs used for T245 are 255/127.
                if (m_DifCapabilitiesManager.Doubler)
                {
                    fmtSampleRate = fmtSampleRate / 2.0;
                }

                AddFMTFFTWindowInfoToHWCapability(fmtSampleRate, 0);

                if (m_feldsparDualWBDIFRFtoIFCompensator != null)
                {
                    AddFMTFFTWindowInfoToHWCapability(maxSampleRate, 64);
                }
            }


        }
 
        /// <summary>
        /// Determine whether a particular IQGenerator can perform a requested acquisition.
        /// </summary>
        /// <param name="config">Provides the requested acquisition type.</param>
        /// <returns>true if the acquisition is supported.</returns>
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            if (((config.SacqReqType == SacqReqTypes.IQAcq) ||
                           (config.SacqReqType == SacqReqTypes.ChirpCalAlignmentAcq) ||
                          (config.SacqReqType == SacqReqTypes.RepeatedIQAcq)) &&
                                   config.IFType == IFTypes.WIDEBAND_ANALOG_IF)
            {
                // Bandwidth and sample-time limits are checked only when a dual generator is
                // bound. Without one, every matching request is accepted.
                if (m_FeldsparWBDIFDualIQGenerator != null)
                {
                    // This is a direct cast, so a config of the wrong type throws
                    // InvalidCastException rather than reaching the null check.
                    SacqIQConfig tempIqCfg = (SacqIQConfig)config;
                    if (tempIqCfg == null)
                    {
                        return false;
                    }

                    DifCapabilitiesContainer tempDIFCapabilityContainer =
                       m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(
                        new DifCapabilitiesSpecifier(IFTypes.WIDEBAND_ANALOG_IF, tempIqCfg.ExtendIfFlatness));

                    double returnIFBw = tempDIFCapabilityContainer.MaxIFBw;
                    double sampleRate = tempDIFCapabilityContainer.MaxSampleRate;

                    // With the doubler active, each receiver has half the DIF's bandwidth and
                    // sample rate.
                    if (m_DifCapabilitiesManager.Doubler)
                    {
                        returnIFBw = returnIFBw / 2.0;
                        sampleRate = sampleRate / 2.0;
                    }
                    // A positive IF bandwidth takes precedence. The sample time is checked only
                    // when no bandwidth is given.
                    if (config.IfBw > 0)
                    {
                        if ((config.SacqReqType == SacqReqTypes.IQAcq ||
                            config.SacqReqType == SacqReqTypes.ChirpCalAlignmentAcq ||
                            config.SacqReqType == SacqReqTypes.RepeatedIQAcq)
                            && (config.IfBw > returnIFBw))
                        {
                            return false;
                        }
                    }
                    else if (config.SampleTime > 0)
                    {
                        if (config.SacqReqType == SacqReqTypes.IQAcq ||
                          config.SacqReqType == SacqReqTypes.ChirpCalAlignmentAcq ||
                          config.SacqReqType == SacqReqTypes.RepeatedIQAcq)
                        {
                            // A sample time implies a rate of 1/SampleTime. Example: 2 ns is 500
                            // MHz, which is rejected if the limit is lower.
                            if (1.0 / config.SampleTime > sampleRate)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }


            return false;
                                   

        }

        /// <summary>
        /// Preview the setup data for a particular acquisition and return it. This allows the
        /// real-time computation of performance at the time a setting is changed.
        /// </summary>
        /// <param name="config">Contains the requested acquisition parameters.</param>
        /// <param name="result">Contains the setup written by the IQGenerator.</param>
        /// <returns>true if the preview could be generated.</returns>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            SacqIQResult tmpResult = (SacqIQResult)result;
            SacqIQConfig tmpConfiguration = (SacqIQConfig)config;

            SacqChirpCalConfig tmpChirpCalConfiguration = null;
            tmpChirpCalConfiguration = config as SacqChirpCalConfig;
            // Chirp calibration uses its aligned bandwidth as is, with no limiting.
            if (tmpChirpCalConfiguration != null)
            {
                tmpResult.ActualIFBW = tmpChirpCalConfiguration.AlignedIFBW;
            }
            else
            {
                tmpResult.ActualIFBW = LimitIFBw(config.IfBw, tmpConfiguration.ExtendIfFlatness);
            }

            tmpResult.ActualIFType = IFTypes.WIDEBAND_ANALOG_IF;
            tmpResult.ActualVideoDecimation = 1;

            // The limited values are written back into the config, so the receiver preview sees
            // what will actually be used.
            tmpConfiguration.IfBw = tmpResult.ActualIFBW;
            tmpConfiguration.SampleTime = LimitSampleTime(tmpConfiguration.SampleTime,tmpConfiguration.ExtendIfFlatness);

            m_FeldsparWBDIFReceiver.PreviewSetupReceiver(tmpConfiguration, tmpResult);
            DifCapabilitiesContainer tempDif = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(
                       new DifCapabilitiesSpecifier(IFTypes.WIDEBAND_ANALOG_IF, tmpConfiguration.ExtendIfFlatness));
            if (tempDif != null)
            {
                // 32-bit packing changes the capture depth limit.
                if (tmpResult.BitPacking32Bits)
                {
                    tmpResult.ActualMaxCaptureSamples = tempDif.MaxCaptureSamples32BitPacking;
                }
                else
                {
                    tmpResult.ActualMaxCaptureSamples = tempDif.MaxCaptureSamples;
                }
            }
            return true;
        }

        public override bool ValidHardware
        {
            get
            {
                return (m_FeldsparWBDIFReceiver != null && m_FeldsparWBDIFTrigger != null &&
                        m_FeldsparWBDIFReceiver.ValidHardware && m_FeldsparWBDIFTrigger.ValidHardware);
            }
        }


        /// <summary>
        /// Call this once per measurement time to tell the IQGenerator to configure itself.
        /// </summary>
        /// <param name="config">The configuration for the acquisition.</param>
        /// <param name="result">The setup state for the acquisition.</param>
        /// <returns>true if the function succeeded.</returns>
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            bool returnOk = true;
            try
            {
                // A config or result of the wrong type makes this report failure, but the trigger
                // shutdown and state restore below still run; the HB1 event is then not processed.
                this.SetConfig(config);
                this.SetResult(result);
            }
            catch (InvalidCastException)
            {
                returnOk = false;
            }

            //for marker discrepancy problem
            if (m_FeldsparWBDIFTrigger != null)
            {
                // An old trigger is shut down before reconfiguring, so a stale trigger setup
                // cannot affect this measurement.
                m_FeldsparWBDIFTrigger.ShutdownTrigger(config.TriggerConfig);
            }

            // Hardware state changed by earlier debug hooks is restored before the new
            // measurement.
            m_hardbopControl.RestoreState(m_FeldsparWBDIFReceiver.ReceiverApi);

            //HARDBOP
            // HB1
            if (returnOk && IQConfig.HardbopControl != null
                && IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.eHB1))
            {
                ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.eHB1);
            }
            return returnOk;
        }

        /// <summary>
        /// Call this once per measurement time to tell the IQGenerator to configure itself.
        /// Respond to NextConfig event and determine whether we need to restart the digital IF.
        /// </summary>
        /// <param name="config">The configuration for the acquisition.</param>
        /// <param name="result">The setup state for the acquisition.</param>
        /// <param name="loopCount">Number of acquisitions in this capture cycle.</param>
        /// <returns></returns>
        public override bool NextConfigure(SacqBaseConfig config, SacqBaseResult result, int loopCount)
        {
            // Only repeated loops reload the config. The first loop relies on EarlyConfigure.
            if (loopCount > 0)
            {
                SetConfig(config);

                SacqRepeatedIQConfig repeatedConfig = config as SacqRepeatedIQConfig;
                //if named variable exists and is set
                if (repeatedConfig != null && repeatedConfig.UpdateReceiver)
                {
                    // Redo the T2rx configuration.
                    if (!SetupReceiver(null))
                        return false;
                }
            }
            return base.NextConfigure(config, result, loopCount);
        }


        /// <summary>
        /// There is some sort of configuration that requires "open time" data.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            if (this.m_FeldsparWBDIFReceiver == null)
            {
                return false;
            }

            if (!SetupReceiver(abortHandler))
            {
                return false;
            }

            //clear onetime settling factor from deep capture state transitions
            HadsHardwareSettling.Instance.RBWSettlingTimeSec = 0.0;
            m_T2DigitalIf.CurrentAcquisitionType = IQConfig.SacqReqType;

            //HARDBOP
            if (IQConfig.HardbopControl != null
                && IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.eHB3))
            {
                ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.eHB3);
            }

            // The sample period comes from the receiver after SetupReceiver has run, so it must be
            // read here and not earlier. The trigger timing below and the trigger interpolation
            // done in AutoRetrieval both depend on it.
            IQResult.ActualSamplePeriod = 1.0 / m_FeldsparWBDIFReceiver.ReceiverApi.GetSampleRate(0);

            IQResult.ActualIFBW = IQConfig.IfBw;
            IQResult.ActualIFType = IFTypes.WIDEBAND_ANALOG_IF;

            // Trigger needs to be configured in late configure since there is a compensation
            // that is dependent on the sample period that is only computed in SetupReceiver
            if (IQConfig.TriggerConfig.TriggerType == TriggerSource.Immediate &&
                IQConfig.SacqReqType != SacqReqTypes.RealTimeSAAcq)
            {
                ToronadoTrigger.TimingConfig t = new ToronadoTrigger.TimingConfig();
                double ap = IQConfig.AcquisitionPoints;

                t.CompLeadDelay = (uint)IQConfig.CompLeadDelayForChirp;
                t.CompLagDelay = (uint)IQConfig.CompLagDelayForChirp;
                // The sweep length is counted in sample-clock ticks: acquisition points times
                // sample period gives the capture duration, times the sample clock rate gives
                // ticks, plus a fixed pad of 30. Example: 1000 points at a 10 ns sample period is
                // 10 µs, which at a 1 GHz clock gives 10000 + 30 = 10030. The cast truncates
                // before the pad is added.
                t.SweepLength = (ulong)(ap * IQResult.ActualSamplePeriod * ToronadoDigitalIf.SampleClockRate) + 30;  //For T119499, pad the sweep length with 30 samples = 4.4us
                m_FeldsparWBDIFTrigger.SetupTiming(t);
            }

            if (m_FeldsparWBDIFFractionalTrigger != null)
            {
                m_FeldsparWBDIFFractionalTrigger.SetupPulseStretcherForMeas(true);
            }

            return true;
        }

        /// <summary>
        /// Called before alignment.  This is where any I/Q path changes due to config
        /// should be performed.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override bool PreAlign(AbortHandler abortHandler)
        {
            //FOR FELDSPAR WE DO NOT USE THE ABORT HANDLER AT PRESET

            // Configure Filter Coefficient so can do correct RF freq response compensation.
            // freq response compensation is done in SetupReceiver which is called in LateConfigure
            m_feldsparWBDIFRfFreqRespCompensator.DoFreqRespCompensation();

            // The regular, extended and chirp IF compensators are exclusive in that order. Chirp
            // is used only when there is neither a regular nor an extended compensator.
            if (m_feldsparWBDIFExtendedIfFreqRespCompensator != null)
            {
                // If it is to use ext IF freq response comp, it takes control over IF freq response comp
                if (m_feldsparWBDIFExtendedIfFreqRespCompensator.Enabled || IQConfig.ExtendIfFlatness)
                {
                    m_feldsparWBDIFExtendedIfFreqRespCompensator.DoFreqRespCompensation(!IQConfig.SpectralInversion);
                    // Setting CurrentState to -1 on the unused compensator appears to force it to
                    // reapply next time, and the extended path then keeps ExtendIfFlatness set.
                    m_feldsparWBDIFIfFreqRespCompensator.CurrentState = -1;
                    IQResult.IFFlatnessExtended = true;
                    IQConfig.ExtendIfFlatness = true;
                }
                else
                {
                    m_feldsparWBDIFIfFreqRespCompensator.DoFreqRespCompensation(!IQConfig.SpectralInversion);
                    m_feldsparWBDIFExtendedIfFreqRespCompensator.CurrentState = -1;
                    IQResult.IFFlatnessExtended = false;
                }
            }
            else if (m_feldsparWBDIFIfFreqRespCompensator != null)
            {
                m_feldsparWBDIFIfFreqRespCompensator.DoFreqRespCompensation(!IQConfig.SpectralInversion);
            }
            // Configure the chirp freq response compensation
            // BE CAREFUL InverSpectrum here must be the same as what it is in SetUpSettings()
            else if (m_FeldsparWBDIFChirpIfFreqRespCompensator != null)
            {
                m_FeldsparWBDIFChirpIfFreqRespCompensator.DoFreqRespCompensation(!IQConfig.SpectralInversion);
            }
            if (m_FeldsparWBDIFDualChirpIfFreqRespCompensator != null)
            {
                // always set to align chirp freq resp for dual receiver
                m_FeldsparWBDIFDualChirpIfFreqRespCompensator.CurrentState = -1;
            }

            //HARDBOP
            if (IQConfig.HardbopControl != null
                && IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.eHB5))
            {
                ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.eHB5);
            }

            return true;
        }

        /// <summary>
        /// This is called after alignment and before the trigger is given to the IQGenerator.
        /// If trigger configuration must be performed based depending on measurement setup,
        /// it should be done here.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE returnOk = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;

            int streamId = 0;

            //Setup Marks 
            if (m_StreamMarkRouter != null)
            {
                m_StreamMarkRouter.SetupMarks(IQConfig, streamId, abortHandler);
            }

            if (IQConfig != null && m_FeldsparWBDIFTrigger != null)
            {
                // Gain compensation and trigger remapping must run before the trigger is set up,
                // because the trigger level compensation depends on them.
                FinishTriggerSetup(abortHandler);

                if (m_FeldsparWBDIFTrigger.SetupTrigger(IQConfig.TriggerConfig, streamId, abortHandler))
                {
                    //HARDBOP
                    if (IQConfig.HardbopControl != null
                        && IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.eHB4))
                    {
                        ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.eHB4);
                    }
                    // The receiver starts only after the trigger setup succeeds. Otherwise the
                    // trigger configuration failure code is returned.
                    returnOk = StartReceiver(abortHandler);
                }
            }

            return returnOk;
        }

        public void IQStreamingArmTriggerSetup()
        {
            if (m_WbdifDigitalBusOut != null)
            {
                switch (IQConfig.IQStreaming)
                {
                    case IQStreamingState.OFF:
                        break;

                    case IQStreamingState.DATA_READY_ONLY:
                        m_WbdifDigitalBusOut.OnState = IQStreamingState.DATA_READY_ONLY;
                        // Only data-ready mode switches fast I/O to IQ data. Glitch mode leaves it
                        // as it is.
                        m_FastIOControl.FastIOData = FeldsparWBDIFFastIOControl.DataMode.IQData;
                        m_WbdifDigitalBusOut.Enabled = true;
                        break;

                    case IQStreamingState.GLITCH_THEN_DATA_READY:
                        m_WbdifDigitalBusOut.OnState = IQStreamingState.GLITCH_THEN_DATA_READY;
                        m_WbdifDigitalBusOut.Enabled = true;
                        break;

                    default:
                        HadsErrorBuilder.Instance.insertError(ReportEnumType.rptMEAS,
                        String.Format("{0} is not a supported IQStreaming parameter.", IQConfig.IQStreaming));
                        break;
                }
            }
        }


        /// <summary>
        /// All configuration work is complete. Arm the IQGenerator so it will receive the first trigger event.
        /// The external IQ trigger is not currently armed since it must capture a base-level amplitude
        /// before paying attention to triggering.
        /// </summary> 
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            IQStreamingArmTriggerSetup();

            // Streaming outputs are enabled before the trigger is armed, so no data is missed.
            if (m_FeldsparWBDIFTrigger.ArmTrigger(IQConfig.TriggerConfig, 0, abortHandler))
            {
                //HARDBOP
                if (IQConfig.HardbopControl != null
                    && IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.eHB6))
                {
                    ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.eHB6);
                }

                return SacqReturnCODE.sacqReturnOK;
            }
            else
                return SacqReturnCODE.sacqReturnFAILURE;
        }

        /// <summary>
        /// Called by the primary for NSLO, MeasuringStarted event is already in that class.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE returnOk = m_FeldsparWBDIFTrigger.VerifyTrigger(IQConfig.TriggerConfig, 0, abortHandler);

            //HARDBOP
            if (IQConfig.HardbopControl != null &&
                IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.eHB7))
            {
                ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.eHB7);
            }

            if (m_DBFSDetector != null)
            {
                double tempDbfs = m_DBFSDetector.DBFS;
            }
            // Trigger-out routing is moved to its measuring state only after a successful verify.
            if ((returnOk == SacqReturnCODE.sacqReturnOK) && (m_TrigOutRouter != null))
            {
                m_TrigOutRouter.MeasuringStarted();
            }
            return returnOk;
        }

        public override SacqReturnCODE VerifyNextTrigger(AbortHandler abortHandler, int loopCount)
        {
            return VerifyTrigger(abortHandler);
        }

        /// <summary>
        /// This method is called after the hardware has completed a data acquisition.
        /// </summary>
        /// <param name="abortHandler">Control access to acquisition process.</param>
        /// <returns>true if the acquisition data was successfully returned.</returns>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool returnOk = true;

            if (IQConfig != null && IQResult != null && m_FeldsparWBDIFReceiver != null)
            {
                //HARDBOP
                if (IQConfig.HardbopControl != null
                    && IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.eHB11_DATA))
                {
                    ProcessHardbopDataEvent(abortHandler);
                }

                // Gain compensation from FinishTriggerSetup scales the returned data.
                returnOk = m_FeldsparWBDIFReceiver.GetData(0, IQResult, m_RxGainCompensation, abortHandler);
                if (m_FeldsparWBDIFReceiver.CurrentCaptureInfo != null)
                    m_FeldsparWBDIFReceiver.CurrentCaptureInfo.Generator = this;

                // Rever the TriggerOut route
                if (m_TrigOutRouter != null)
                {
                    m_TrigOutRouter.MeasuringStopped();
                }

                IQResult.ReceiverGainCompensation = m_RxGainCompensation;
                //The IQ Streaming actually gets post AIF gain adjustment by this formula  
                IQResult.IQStreamGainCompensation = m_RxGainCompensation / m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.GetCalFilterScaleFactor(); //IQStreaming Gain should be Rx Gain
                IQResult.ActualIFBW = IQConfig.IfBw;
                IQResult.ActualIFType = IQConfig.IFType;
                IQResult.TriggerDelayRemainderInSecs = 0.0;
                IQResult.TriggerInterpTimeInSecs = 0.0;

                if (m_FeldsparWBDIFTrigger != null)
                {
                    IQResult.TriggerDelayRemainderInSecs = m_FeldsparWBDIFTrigger.GetTriggerDelayRemainderInSecs(0);
                }

                if (m_FeldsparWBDIFFractionalTrigger != null)
                {
                    // The fractional trigger position, in samples times the sample period, and the
                    // pulse stretcher delay are both subtracted from the timestamp.
                    IQResult.TriggerInterpTimeInSecs -=
                        m_FeldsparWBDIFFractionalTrigger.GetTriggerAlignmentRatioForDecimatedClocks(0) *
                        IQResult.ActualSamplePeriod;

                    IQResult.TriggerInterpTimeInSecs -= m_FeldsparWBDIFFractionalTrigger.GetPulseStretcherTriggerDelay();

                    // The pulse stretcher is reset after each measurement to match the setup done
                    // in LateConfigure.
                    m_FeldsparWBDIFFractionalTrigger.SetupPulseStretcherForMeas(false);
                }
            }

            //HARDBOP
            if (IQConfig.HardbopControl != null
                && IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.eHB11))
            {
                ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.eHB11);
            }

            return returnOk;
        }

        public override SacqReturnCODE ArmNextTrigger(AbortHandler abortHandler, int loopCount)
        {
            //RepeatedIQ has been restarted in SetupReceiver.
            if (!(IQConfig is SacqRepeatedIQConfig) ||
                (loopCount == 0))
            {
                return SacqReturnCODE.sacqReturnOK;
            }

            SacqRepeatedIQConfig tmpConfig = (SacqRepeatedIQConfig)IQConfig;
            m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Trigger();

            return SacqReturnCODE.sacqReturnOK;
        }

        public override bool DoneWithHw()
        {
            //Shutdown markers 
            if (m_StreamMarkRouter != null)
            {
                m_StreamMarkRouter.ShutdownMarks(IQConfig);
            }

            if (m_WbdifDigitalBusOut != null)
            {
                m_WbdifDigitalBusOut.Enabled = false;
                m_FastIOControl.Reset();
            }

            if (m_FeldsparWBDIFReceiver != null)
            {
                // Shutdown receiver needs to know what went on in measurement
                ShutdownRTSA();
                if (IQConfig.SegmentedCapture)
                {
                    m_FeldsparWBDIFReceiver.StopSegmentedCaptureIO();
                }
                // Deep capture keeps the receiver and trigger running across calls.
                if (!IQConfig.DeepCapture)
                {
                    m_FeldsparWBDIFReceiver.Stop();
                }
                m_FeldsparWBDIFReceiver.CleanUpAcquisition(false);
            }
            if ((m_FeldsparWBDIFTrigger != null) && // e.g. remote triggered by others
                (!IQConfig.DeepCapture))
            {
                m_FeldsparWBDIFTrigger.ShutdownTrigger(IQConfig.TriggerConfig);
            }

            //HARDBOP
            if (IQConfig.HardbopControl != null &&
                IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.eHB8))
            {
                ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.eHB8);
            }

            return true;
        }

        public override bool PostAcquire()
        {
            if (m_OverloadDetector != null)
            {
                m_OverloadDetector.ReportAdcOverloadStatus(IQResult.ADCOverRange);
            }

            if (m_DBFSDetector != null)
            {
                IQResult.DBFS = m_DBFSDetector.DBFS;
            }

            //HARDBOP
            if (IQConfig.HardbopControl != null
                && IQConfig.HardbopControl.IsSubscribed(FeldsparHardbopControl.HardbopEventType.eHB10))
            {
                ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType.eHB10);
            }
            return true;
        }

        public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
        {
            // A zero-length read does nothing.
            if (settings.Length == 0)
            {
                return;
            }
            m_FeldsparWBDIFReceiver.ReadData(settings, results, true);
        }

        protected virtual void SetConfig(SacqBaseConfig configIn)
        {
            m_IQConfig = (SacqIQConfig)configIn;
        }

        protected virtual void SetResult(SacqBaseResult resultIn)
        {
            m_IQResult = (SacqIQResult)resultIn;
        }

        /// <summary>
        /// Configure the receiver - this has been separated out of LateConfigure because it was too
        /// inflexible.  The issue is that we need information about the detailed trigger configuration
        /// to set up the receiver.  T2DigitalIF can only be created in LateConfigure, thus we cannot
        /// create an IQreceiver at preset time and have this being in LateConfigure again required
        /// it to be split.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        protected virtual bool SetupReceiver(AbortHandler abortHandler)
        {
            // Bandwidth and sample time are limited again here, because NextConfigure may call
            // this with a new config.
            IQConfig.CalFilterAutoScaling = true;

            // override ext IF FR compensation if ext IF FR comp is already enabled by UI
            if (m_feldsparWBDIFExtendedIfFreqRespCompensator != null &&
              m_feldsparWBDIFExtendedIfFreqRespCompensator.Enabled)
            {
                // If extended IF flatness is enabled externally, it overrides the config.
                IQConfig.ExtendIfFlatness = true;
            }

            SacqChirpCalConfig tmpChirpCalConfiguration = null;
            tmpChirpCalConfiguration = IQConfig as SacqChirpCalConfig;
            if (tmpChirpCalConfiguration != null)
            {
                IQConfig.IfBw = tmpChirpCalConfiguration.AlignedIFBW;
            }
            else
            {
                IQConfig.IfBw = LimitIFBw(IQConfig.IfBw, IQConfig.ExtendIfFlatness);
            }
            IQConfig.SampleTime = LimitSampleTime(IQConfig.SampleTime, IQConfig.ExtendIfFlatness);

            return m_FeldsparWBDIFReceiver.SetupReceiver(IQConfig);
        }

        // m_RxGainCompensation needs to be enhanced to implement the Auto Range functionality where
        // some subsequence number of deep captures reuse the Rx settings that were used to configure
        // the receiver in the initial gain compensation of the first capture.  Note that some of
        // the initial analysis done in this method should probably be put into the setupreceiver
        // for the first capture (zeroth index) and then also created in a similar routine for determine
        // what adjustment should be made to the Rx gain
        protected virtual void FinishTriggerSetup(AbortHandler abortHandler)
        {
            //GainTable: Calculating gain compensation just once when there are multiple streams (for MIMO for example)
            m_RxGainCompensation = ComputeReceiverGainCompensation(IQConfig);

            // Any remapping of trigger needed here?
            TriggerSource remappedTriggerSource = IQConfig.TriggerConfig.TriggerType;
            // IQ triggers are mapped to the frame sync source so that latency is looked up for the
            // source that is really used. The mapped value itself is not written back to the
            // trigger config.
            if (remappedTriggerSource == TriggerSource.IQ_Internal
                || remappedTriggerSource == TriggerSource.IQ_External)
            {
                switch (IQConfig.TriggerConfig.FrameSyncMode)
                {
                    case PeriodTrigSyncSource.EventLink:
                        remappedTriggerSource = TriggerSource.AnalogLink;
                        break;
                    case PeriodTrigSyncSource.Pass:
                        remappedTriggerSource = TriggerSource.AnalogPass;
                        break;
                    case PeriodTrigSyncSource.P2PTrigSyncPeriod:
                        remappedTriggerSource = TriggerSource.P2TSync;
                        break;
                    case PeriodTrigSyncSource.TDMA:
                        remappedTriggerSource = TriggerSource.TDMA_PERIOD_SYNC;
                        break;
                    case PeriodTrigSyncSource.Pulse:
                        remappedTriggerSource = TriggerSource.AnalogPulse;
                        break;
                    case PeriodTrigSyncSource.None:
                        remappedTriggerSource = TriggerSource.Immediate;
                        break;
                    default:
                        break;
                }
            }
            if (IQConfig is SacqRealTimeSAConfig)
            {
                SacqRealTimeSAConfig realTimeConfig = (SacqRealTimeSAConfig)IQConfig;
                IQConfig.TriggerConfig.PairedSync = realTimeConfig.AuxiliaryMode;
            }
            else
            {
                IQConfig.TriggerConfig.PairedSync = false;
            }
            //Assume only one type of connection is needed for now
            IQConfig.TriggerConfig.TriggerMode = TriggerModeEnum.CONTINUOUS;

            // Latency is taken for the remapped source, not the requested one.
            IQConfig.TriggerConfig.TriggerLatencyAdjust = m_SystemDelayCompensator.GetIQTriggerLatency(IQConfig.IFType,
                                                                                                        remappedTriggerSource);

            IQConfig.TriggerConfig.ReceiverALevelCompensation = m_RxGainCompensation;

            // The FMT setup runs only for plain IQ acquisitions with the fast frequency tuning
            // trigger and RTSA hardware. The same condition gates ShutdownRTSA.
            if (remappedTriggerSource == TriggerSource.FastFrequencyTuning &&
                IQConfig.SacqReqType == SacqReqTypes.IQAcq &&
                m_FeldsparWBDIFReceiver != null && m_FeldsparWBDIFReceiver.ReceiverApi != null &&
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi != null &&
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.Available)
            {
                int displayedAmpBins = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.Channels[0].DisplayedAmplitudeBins;
                int displaydFreqBin = 0;    // box.displayed_band_width;
                int displayedFreqOffsetCenterBin = 0;
                int displayedFreqOffsetEdgeBin = 0;
                int displayedAmplitudeOffsetBin = 0;
                m_FeldsparWBDIFReceiver.GetDisplayFrequencyBins(IQConfig.IfBw,
                                                                m_FeldsparWBDIFReceiver.ReceiverApi.GetSampleRate(0),
                                                                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength,
                                                                AIFSignalRouteConfig.DualIFConfiguration.Single, 
                                                                ref displaydFreqBin, 
                                                                ref displayedFreqOffsetCenterBin, 
                                                                ref displayedFreqOffsetEdgeBin, 
                                                                ref displayedAmplitudeOffsetBin);
                double rtsaGainCompensation =
                    m_FeldsparWBDIFReceiver.SetRtsaGainCompensation(m_RxGainCompensation);

                // For TimeInterleavedMode, the freq offset goes into bardber to calculate
                // the inital DC scale register value. SetRTSAOffset/SetAmpOffset will calculate it
                m_FeldsparWBDIFReceiver.SetupFMTFrequencyAndAmplitudeBinOffsets(0, displayedFreqOffsetEdgeBin,
                    displayedAmplitudeOffsetBin,
                    displayedFreqOffsetCenterBin,
                    IQConfig.TriggerConfig.UserCenterFrequency,
                    0.0,
                    IQConfig.TriggerConfig.UserAmplitudeOffset,
                    rtsaGainCompensation,
                    false);


                // The FMT delay compensation is added to the existing trigger delay, so repeated
                // calls accumulate.
                IQConfig.TriggerConfig.TriggerDelaySec +=
                    m_SystemDelayCompensator.GetFMTTriggerDelayCompensation(IQResult.ActualSamplePeriod);

                if (IQConfig.SegmentedCapture)
                {
                    // FMT must be continuous, for some reason casting it as an LASERTRIGG here makes it work
                    IQConfig.TriggerConfig.TriggerMode = TriggerModeEnum.LASERTRIGG;
                }
            }
        }
        #region Hardbop
        protected void ProcessHardbopEvent(FeldsparHardbopControl.HardbopEventType whichEvent)
        {
            try
            {
                do
                {
                    // also restore the previous settings before apply new ones
                    m_hardbopControl.SetCurrentState(IQConfig.HardbopControl, m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi);

                    // read the registers specified by RegisterReadWriteAddressValuePairs
                    if (IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs != null &&
                        IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs.Count > 0)
                    {
                        for (int index = 0; index < IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs.Count; index++)
                        {

                            ArrayList list = IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs;
                            FeldsparHardbopControl.RegisterAddressValueSpec rec = (FeldsparHardbopControl.RegisterAddressValueSpec)list[index];
                            if (!rec.RegisterWrite)
                            {
                                rec.Value = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.IOPort.ReadRegister(sh.Port.BuildTarget(1, 0, rec.Address));
                                // ArrayList indexing returns a boxed copy of the struct, so the
                                // updated value only takes effect when it is reinserted at the
                                // same index.
                                list.RemoveAt(index);
                                list.Insert(index, rec);
                            }
                        }
                    }
                    // call HB callback
                    IQConfig.HardbopControl.OnHardbopEvent(whichEvent);

                    // apply the new setting
                    m_hardbopControl.ApplyNewState(IQConfig.HardbopControl, m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi);


                    // write the registers specified by RegisterReadWriteAddressValuePairs
                    if (IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs != null &&
                        IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs.Count > 0)
                    {
                        for (int index = 0; index < IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs.Count; index++)
                        {
                            FeldsparHardbopControl.RegisterAddressValueSpec rec = (FeldsparHardbopControl.RegisterAddressValueSpec)IQConfig.HardbopControl.RegisterReadWriteAddressValuePairs[index];
                            if (rec.RegisterWrite)
                            {
                                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.IOPort.WriteRegister(
                                    Port.BuildTarget(1, 0, rec.Address), rec.Value);
                            }
                        }
                    }
                } while (IQConfig.HardbopControl.CallAgain);
            }
            catch (Exception e)
            {
                HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.rptSIGACQ, e.Message);
            }
        }

        protected void ProcessHardbopDataEvent(AbortHandler abortHandler)
        {
            // The data hook restores state once, before the loop, and does not catch exceptions,
            // unlike ProcessHardbopEvent.
            m_hardbopControl.SetCurrentState(IQConfig.HardbopControl, m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi);

            do
            {
                if (IQConfig.HardbopControl.DataBuffer != null)
                {
                    long bufLen = IQConfig.HardbopControl.DataBuffer.Length / 2;

                    CapturePlaybackSettings settingsToSave = new CapturePlaybackSettings(IQConfig.HardbopControl.ReadChannel, 0, (int)bufLen, CapturePlaybackDataSourceEnum.CPDS_BUFFER_IQ_TOANALYZER,
                        1.0, IQConfig.HardbopControl.DataBuffer, null, null, null, null, null, abortHandler);
                    CapturePlaybackResults data = new CapturePlaybackResults();

                    m_FeldsparWBDIFReceiver.ReadData(settingsToSave, data, false);

                }
                IQConfig.HardbopControl.OnHardbopEvent(FeldsparHardbopControl.HardbopEventType.eHB11_DATA);

                m_hardbopControl.ApplyNewState(IQConfig.HardbopControl, m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi);

            } while (IQConfig.HardbopControl.CallAgain);
        }
        #endregion

        /// <summary>
        /// Takes the user-defined IF BW and trims it down to the cutoff
        /// if required.  The override is to account for the slight alteration
        /// of cutoff that is required for chirp compensation, since T2rx needs
        /// to know this new BW in advance of the FIR decimation logic that is
        /// triggered in AutoRetrieval.
        /// The old pipeline:
        ///  HandleSigAcqConfig > IQGenerator.PreviewSetupData> calWriter.PreviewSetupData> T2RX.GetIFBWCutOff
        ///  IQGenerator.AutoRetrieval > T2RX.Go() > aRecFir.DefaultFilter()
        /// </summary>
        /// <param name="bw">The IF BW desired by the user.</param>
        /// <returns></returns>
        protected virtual double LimitIFBw(double bw, bool extendFlatness)
        {
            DifCapabilitiesContainer tempDIFCapabilityContainer =
                        m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(
                                                                          IFTypes.WIDEBAND_ANALOG_IF, extendFlatness));
            bool b2xOption = PathModelOptions.Instance.IsOption("B2X");

            // If requested bw > available bw and either the available bw is below 140 MHz
            // or the B2X option is installed, clamp it to the available bw
            if (tempDIFCapabilityContainer.MaxIFBw < bw && (tempDIFCapabilityContainer.MaxIFBw < 140e6 || b2xOption))
            {
                bw = tempDIFCapabilityContainer.MaxIFBw;
            }
            return bw;
        }

        protected virtual double LimitSampleTime(double st, bool extendFlatness)
        {
            DifCapabilitiesContainer tempDIFCapabilityContainer =
                        m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(
                                                                          IFTypes.WIDEBAND_ANALOG_IF, extendFlatness));

            // This is the rate needed for 140 MHz at the receiver's oversample ratio. The sample
            // time is clamped only when the hardware maximum falls below it.
            double diffExpectedSampleRate = 140e6 * m_FeldsparWBDIFReceiver.OverSampleRatio;
            double minSampleTimeLimit = 1.0 / tempDIFCapabilityContainer.MaxSampleRate;

            if (tempDIFCapabilityContainer.MaxSampleRate < diffExpectedSampleRate)
            {
                if (st < minSampleTimeLimit)
                {
                    // The clamped value is the reciprocal of the maximum sample rate, so a sample
                    // time of zero or below is also raised to this floor.
                    st = minSampleTimeLimit; //100e-9 in normal case. 50e-9 for T245
                }
            }
            return st;
        }

        protected virtual SacqReturnCODE StartReceiver(AbortHandler abortHandler)
        {
            if (IQConfig.SegmentedCapture)
            {
                int numberOfSegments = IQConfig.SegmentCount;
                if (numberOfSegments == 0)
                {
                    // specified unlimited continuous - but we can't write forever to memory on the host,
                    // we lump them together in reasonably large batches
                    numberOfSegments = 10000000;
                }

                // This sets up the initial data structure and connection to the ADC. It is needed
                // for deep from hardware as well as deep from memory.
                m_FeldsparWBDIFReceiver.StartSegmentedCaptureIO(numberOfSegments, abortHandler);
            }
            m_FeldsparWBDIFReceiver.Start(true);
            return SacqReturnCODE.sacqReturnOK;
        }

        private double ComputeReceiverGainCompensation(SacqIQConfig config)
        {
            // The feGain member of the config arrives as -gain, so if all is well
            // then a signal that is 10dB below overload should have feGain
            // equal to -30dB and the gain compensation should be 0dB.
            // The software formula for backing off gain to access dynamic range
            //   dB::softwareCompensation = -(feGain + overloadMargin + residualEMI)
            // In addition to this we need to add in the level
            // adjustments for the differences in the flatness filter gain
            // between low band B and low band WBC
            double computedCompensation;

            if (m_feldsparWBDIFAdcScaleCompensator != null)
            {
                computedCompensation = m_feldsparWBDIFAdcScaleCompensator.Scale; // Start off with compensation provided by ADC scale compensator
            }
            else
            {
                computedCompensation = 1.0;
            }

            // FeGain arrives negated, so negating it here gives the backoff in dB that must be
            // added back.
            double item1 = -config.FeGain;
            item1 += m_FeldsparWBDIFReceiver.ReceiverApi.FlatnessVideoShift;
            // The dB sum is turned into a linear amplitude factor with 10^(dB/20) and multiplied
            // onto the ADC scale. Example: FeGain -30 and video shift 0 give +30 dB, a factor of
            // about 31.62. With a scale of 1.0 the compensation is about 31.62.
            computedCompensation = computedCompensation * Math.Pow(10.0, item1 / 20.0);
            return computedCompensation;
        }

        private void AddFMTFFTWindowInfoToHWCapability(double maxSampleRate, int minLength)
        {
            FFTWindowType[] windows = (FFTWindowType[])Enum.GetValues(typeof(FFTWindowType));
            for (int windowIndex = 0; windowIndex < windows.Length; windowIndex++)
            {
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.Window = windows[windowIndex];
                int[] lengths = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLengths;
                for (int lenIndex = 0; lenIndex < lengths.Length; lenIndex++)
                {
                    m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength = lengths[lenIndex];
                    int windowLength = m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.WindowLength;
                    // Windows no longer than minLength are not recorded. With zero, every positive
                    // length is recorded.
                    if (windowLength > minLength)
                    {
                        m_HWCapabilitiesContainer.AddFmtWindow(windows[windowIndex], windowLength, maxSampleRate);
                    }
                }
            }
        }
        private void ShutdownRTSA()
        {
            if (IQConfig.TriggerConfig.TriggerType == TriggerSource.FastFrequencyTuning &&
                IQConfig.SacqReqType == SacqReqTypes.IQAcq &&
                m_FeldsparWBDIFReceiver != null && m_FeldsparWBDIFReceiver.ReceiverApi != null &&
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi != null &&
                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.RTSA.Available)
            {
                // RTSA is given 0.2 s to stop before it is reset.
                DelayWaitHandle waitHandle = new DelayWaitHandle(false, 0.2);

                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.StopRTSA(waitHandle);

                m_FeldsparWBDIFReceiver.ReceiverApi.ReceiverApi.ResetRTSA();
            }
        }

        #region memberdata

        protected FeldsparWBDIFReceiver m_FeldsparWBDIFReceiver;
        protected FeldsparWBDIFTrigger m_FeldsparWBDIFTrigger;

        // Hardware bound/initialized by IQGenerator
        protected DifCapabilitiesManagerFeldsparWBDIF m_DifCapabilitiesManager;
        protected HWCapabilitiesContainer m_HWCapabilitiesContainer;
        protected double m_RxGainCompensation;
        protected FeldsparWBDIFOverloadDetector m_OverloadDetector;
        protected Aif255DBFSDetector m_DBFSDetector;
        protected T2DigitalIf m_T2DigitalIf;

        private FeldsparWBDIFIfFreqRespCompensator m_feldsparWBDIFIfFreqRespCompensator;
        private FeldsparWBDIFExtendedIfFreqRespCompensator m_feldsparWBDIFExtendedIfFreqRespCompensator;
        private FeldsparWBDIFRfFreqRespCompensator m_feldsparWBDIFRfFreqRespCompensator;
        private FeldsparWBDIFAdcScaleCompensator m_feldsparWBDIFAdcScaleCompensator;
        private WidebandRFtoIFCompensator m_feldsparWBDIFRFtoIFCompensator;
        private DualWidebandRFtoIFCompensator m_feldsparDualWBDIFRFtoIFCompensator;
        private FeldsparChirpIfFreqRespCompensator m_FeldsparWBDIFChirpIfFreqRespCompensator;
        private FeldsparChirpIfFreqRespCompensator m_FeldsparWBDIFDualChirpIfFreqRespCompensator;
        private FeldsparWBDIFUtil m_feldsparWBDIFUtil;
        private HardbopControl m_hardbopControl;
        private AifSignalRoute m_WideBandAifSignalRoute;
        private FeldsparWBDIFDualIQGenerator m_FeldsparWBDIFDualIQGenerator;
        private FeldsparWBDIFDigitalBusOut m_WbdifDigitalBusOut;
        private FeldsparWBDIFFastIOControl m_FastIOControl;
        private FeldsparWBDIFStreamMarkRouter m_StreamMarkRouter;
        private ReceiverFractionalTrigger m_FeldsparWBDIFFractionalTrigger;
        private SystemDelayCompensator m_SystemDelayCompensator;
        private TriggerOutRouter m_TrigOutRouter;


        // Local cache of the configuration
        private SacqIQConfig m_IQConfig;
        private SacqIQResult m_IQResult;
        #endregion
    }
}
