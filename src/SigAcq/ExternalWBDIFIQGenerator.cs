using System;

namespace HADS.SigAcq
{
    using Agilent.Physics;
    using Agilent.SAPhysics.DSPSignal;
    using Agilent.PhysicsDSPServices;
    using Keysight.SAPhysics.Interfaces30;


    /// <summary>
    /// An iq generator of SacqADCSource reporting a SacqIQSignal of complex double data.
    /// </summary>
    public class ExternalWBDIFIQGenerator : SacqIQGenerator
    {
        public ExternalWBDIFIQGenerator()
        {
            // A neutral gain of 1.0 is used until FinishTriggerSetup computes the real value.
            m_RxGainCompensation = 1.0;
        }

        #region Combined Analyzer Interface Properties and Methods

        public override DeepCaptureInfo CurrentCaptureInfo
        {
            get
            {
                // Null when no receiver is bound.
                return this.m_ExternalWBDIFReceiver == null ? null : this.m_ExternalWBDIFReceiver.CurrentCaptureInfo;
            }
        }

        /// <summary>
        /// provides pass through to config
        /// </summary>
        /// <returns>the current config</returns>
        public override SacqBaseConfig CurrentConfig
        {
            get
            {
                return this.IQConfig;
            }
        }

        /// <summary>
        /// provides pass through to result
        /// </summary>
        /// <returns>the current result</returns>
        public override SacqBaseResult CurrentResult
        {
            get
            {
                return this.IQResult;
            }
        }

        /// <summary>
        /// will clean up after hardware that I've used previously, and is not going to be
        /// used anymore.
        /// </summary>
        public override void Dismiss()
        {
            // Removes the ExternalWBDIF capabilities so that other IF paths no longer see them
            // once this generator is dismissed.
            m_HWCapabilitiesContainer.RemoveDifCapabilityContainer(IFTypes.ExternalWBDIF);
        }
        #endregion Combined Analyzer Interface Properties and Methods

        #region Variables

        /// <summary>
        /// Frequency Shift
        /// </summary>
        public static double FrequencyShift = 0.0;

        /// <summary>
        /// receiver
        /// </summary>
        protected ExternalWBDIFReceiver m_ExternalWBDIFReceiver = null;

        /// <summary>
        /// trigger
        /// </summary>
        protected ExternalWBDIFTrigger m_ExternalWBDIFTrigger = null;

        /// <summary>
        /// diff capabilities tracker
        /// </summary>
        protected DifCapabilitiesManagerExternalWBDIF m_DifCapabilitiesManager = null;

        /// <summary>
        /// capabilities
        /// </summary>
        protected HWCapabilitiesContainer m_HWCapabilitiesContainer;

        /// <summary>
        /// rf response compensation
        /// </summary>
        protected ExternalWBDIFRfFreqRespCompensator m_ExternalWBDIFRfFreqRespCompensator;

        /// <summary>
        /// overload detector
        /// </summary>
        protected OverloadDetector m_OverloadDetector;

        /// <summary>
        /// A host computed value that will be used to compensate for the peculiarities
        /// of the receiver while acquring data.
        /// </summary>
        protected double m_RxGainCompensation;

        /// <summary>
        /// Declared but not read anywhere in this class.
        /// </summary>
        protected T2DigitalIf m_T2DigitalIf;

        private SacqIQConfig m_IQConfig;
        private SacqIQResult m_IQResult;

        /// <summary>
        /// provides pass through to IQ config
        /// </summary>
        /// <returns>the current config</returns>
        protected virtual SacqIQConfig IQConfig
        {
            get
            {
                return this.m_IQConfig;
            }
        }

        /// <summary>
        /// provides pass through to IQ result
        /// </summary>
        /// <returns>the current result</returns>
        protected virtual SacqIQResult IQResult
        {
            get
            {
                return this.m_IQResult;
            }
        }

        #endregion Variables

        #region Methods

        /// <summary>
        /// Checks whether a valid hardware is in a valid environment.
        /// </summary>
        public override bool ValidHardware
        {
            get
            {
                return (m_ExternalWBDIFReceiver != null && m_ExternalWBDIFReceiver.ValidHardware == true);
            }
        }

        /// <summary>
        /// Binds with the hardware manager
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            ReBind(hwMgr);

            m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerExternalWBDIF") as DifCapabilitiesManagerExternalWBDIF;
            m_ExternalWBDIFRfFreqRespCompensator = hwMgr.GetHardware("ExternalWBDIFRfFreqRespCompensator") as ExternalWBDIFRfFreqRespCompensator;

            // overload detector
            m_OverloadDetector = hwMgr.GetHardware("ExternalWBDIFOverloadDetector") as OverloadDetector;
        }
        
        /// <summary>
        /// Re Bind with the hardware manager
        /// </summary>
        /// <param name="hwMgr"></param>
        /// <returns></returns>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_ExternalWBDIFReceiver = hwMgr.GetHardware("ExternalWBDIFReceiver") as ExternalWBDIFReceiver;
            m_ExternalWBDIFTrigger = hwMgr.GetHardware("ExternalWBDIFTrigger") as ExternalWBDIFTrigger;
            
            return false;
        }

        /// <summary>
        /// Initialization of object
        /// </summary>
        public override void Init()
        {
            // Registers ExternalWBDIF IQ-pair requests with the capabilities manager. Bind must
            // have run first, or this dereferences null.
            m_DifCapabilitiesManager.AddSupportedRequest("ExternalWBDIF", IFTypes.ExternalWBDIF, DifCapabilitiesManager.BandwidthOptions.EDC, "IQPairs");
        }

        /// <summary>
        /// Can you do it?  Should a request be sent to this IQ Generator for a given configuration.
        /// </summary>
        /// <param name="config">config to query</param>
        /// <returns>is the config supported?</returns>
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            // Chirp calibration acquisitions on this path are also handled here, alongside
            // ordinary IQ requests.
            if ( ( (config.SacqReqType == SacqReqTypes.IQAcq) && (config.IFType == IFTypes.ExternalWBDIF) ) || 
                    ((config.SacqReqType == SacqReqTypes.ChirpCalAlignmentAcq) && (config.IFType == IFTypes.ExternalWBDIF)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set up the data for the acquisition. Needed for iqgens and adcgens when initiated for other than display.
        /// </summary>
        /// <param name="config">The acquisition configuration</param>
        /// <param name="result">The acquisition result</param>
        /// <returns></returns>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            SacqIQResult iqResult = (SacqIQResult) result;
            SacqIQConfig iqConfig = (SacqIQConfig)config;
            // Chirp calibration configs bypass the bandwidth limit and use their already aligned
            // IF bandwidth.
            SacqChirpCalConfig chirpCalConfig = config as SacqChirpCalConfig;

            if (chirpCalConfig != null)
            {
                iqResult.ActualIFBW = chirpCalConfig.AlignedIFBW;
            }
            else
            {
                iqResult.ActualIFBW = LimitIFBw(config.IfBw, iqConfig.ExtendIfFlatness);
            }
            iqResult.ActualIFType = IFTypes.ExternalWBDIF;
            iqResult.ActualVideoDecimation = 1;
            // The limited bandwidth is written back into the config, so later setup sees the
            // adjusted value and not the requested one.
            iqConfig.IfBw = iqResult.ActualIFBW;
            bool dataIsNotQbd = false;
            // The sample-time limit is looked up with the capabilities for non-extended flatness.
            // LimitSampleTime names this parameter extendFlatness.
            iqConfig.SampleTime = LimitSampleTime(iqConfig.SampleTime, dataIsNotQbd);

            if (m_ExternalWBDIFReceiver != null)
            {
                m_ExternalWBDIFReceiver.PreviewSetup(iqConfig, iqResult);
            }

            return true;
        }

        /// <summary>
        /// Prepare for the measurement - Filter xbar - Not known yet what the best way to
        /// do this is for IQGen since it will likely be data dependent.
        /// </summary>
        /// <param name="config">Current config</param>
        /// <param name="result">Current result</param>
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            bool returnVal = true;

            // Assign current member variables
            try
            {
                // The casts throw on a non-IQ config or result. This is reported as false instead
                // of being propagated.
                SetConfig(config);
                SetResult(result);
            }
            catch (InvalidCastException)
            {
                returnVal = false;
            }

            return returnVal;
        }

        /// <summary>
        /// Complete signal acquisition configuration
        /// </summary>
        /// <returns>has it failed?</returns>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            // Make sure hardware objects are valid
            if (m_ExternalWBDIFReceiver == null)
            {
                return false;
            }

            // Adjust config, setup hardware and result
            if (!SetupReceiver(abortHandler))
            {
                return false;
            }

            // No RBW settling delay is added for this path.
            HadsHardwareSettling.Instance.RBWSettlingTimeSec = 0;

            double samples_sec, finalsample_period;
            m_ExternalWBDIFReceiver.CalculateActualIFBWAndSampleRate(IQConfig.IfBw, IQConfig.SampleTime, out samples_sec, out finalsample_period);
            // For example, 250e6 samples/s gives a 4e-9 s period, and with an oversample ratio of
            // 1.25 the actual IF bandwidth is 200e6 Hz.
            IQResult.ActualSamplePeriod = 1 / samples_sec;  
            IQResult.ActualIFBW = samples_sec/  m_ExternalWBDIFReceiver.OverSampleRatio ;
            IQResult.ActualIFType =	 IFTypes.ExternalWBDIF;

            if (IQConfig.TriggerConfig.TriggerType == TriggerSource.Immediate)
            {
                ToronadoTrigger.TimingConfig config = new ToronadoTrigger.TimingConfig();

                config.CompLeadDelay = (uint) IQConfig.CompLeadDelayForChirp;
                config.CompLagDelay = (uint) IQConfig.CompLagDelayForChirp;
                // Sweep length is the capture duration measured in sample-clock ticks, plus 30
                // ticks of margin. The cast truncates the product before the margin is added.
                config.SweepLength = (ulong)(IQConfig.AcquisitionPoints * IQResult.ActualSamplePeriod * ToronadoDigitalIf.SampleClockRate) + 30;
                m_ExternalWBDIFTrigger.SetupTiming(config);
            }
            return true;
        }

        /// <summary>
        /// Perform alignments at the time of each trigger - This is not needed unless we want to do auto cal on only external mixing path -  
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override bool PreAlign(AbortHandler abortHandler)
        {
            // The FIR filter is loaded before flatness is applied on every trigger.
            m_ExternalWBDIFReceiver.SetupFIRFilter();
            m_ExternalWBDIFReceiver.ApplyFlatness();
            return true;
        }

        /// <summary>
        ///  Setup the acquisition trigger
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;

            if (IQConfig != null && m_ExternalWBDIFTrigger != null && m_ExternalWBDIFReceiver != null)
            {
                // Must run before the trigger is set up, because it writes the gain compensation
                // and trigger mode into the trigger config.
                FinishTriggerSetup(abortHandler);

                if (m_ExternalWBDIFTrigger.SetupTrigger(IQConfig.TriggerConfig, abortHandler))
                {
                    m_ExternalWBDIFReceiver.Start(false);
                    returnCode = SacqReturnCODE.sacqReturnOK;
                }
            }

            return returnCode;
        }

        /// <summary>
        ///  arm trigger and t-sweep so that acquisition can start without any delay after receiving the earliest trigger.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            if (m_ExternalWBDIFTrigger != null && m_ExternalWBDIFTrigger.ArmTrigger(IQConfig.TriggerConfig, abortHandler))
            {
                return SacqReturnCODE.sacqReturnOK;
            }
            return SacqReturnCODE.sacqReturnFAILURE;
        }

        /// <summary>
        /// Inference for trigger firing is confirmed
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnACQ_FAILURE;
            if (m_ExternalWBDIFTrigger != null)
            {
                returnCode = m_ExternalWBDIFTrigger.VerifyTrigger(IQConfig.TriggerConfig, abortHandler);
            }
            return returnCode;
        }

        /// <summary>
        /// AutoRetrieval of baseband data from the DSP in the digital IF
        /// </summary>
        /// <param name="abortHandler">abortHandler</param>
        /// <returns>success?</returns>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool retrieveReturn = true;

            if (IQConfig != null && IQResult != null && m_ExternalWBDIFReceiver != null)
            {
                // The gain compensation applied to the data is the value computed in
                // FinishTriggerSetup, and the same value is recorded in the result.
                retrieveReturn = m_ExternalWBDIFReceiver.GetData(0, IQResult, m_RxGainCompensation, abortHandler);

                IQResult.ReceiverGainCompensation = m_RxGainCompensation;
                // The data is always marked as spectrally inverted.
                m_IQResult.SpectralInversion = true; 
                IQResult.AcquiredPoints = ((Agilent.SAPhysics.DSPSignal.Signal) IQResult.Signal).Data.Length / 2;
                IQResult.TriggerDelayRemainderInSecs = 0.0;
                IQResult.TriggerInterpTimeInSecs = 0.0;
                double period = 1 / m_ExternalWBDIFReceiver.SampleRate;
                IQResult.ActualSamplePeriod = period;

                IQResult.Signal.SamplePeriod = period;            
                if (m_ExternalWBDIFTrigger != null)
                {
                    // The trigger offset in samples is converted to seconds and subtracted. For
                    // example, 10 samples at 4e-9 s gives -4e-8 s.
                    IQResult.TriggerInterpTimeInSecs -= m_ExternalWBDIFTrigger.GetTriggerCompensationInSamples()* IQResult.ActualSamplePeriod;                            
                }
            }
            return retrieveReturn;
        }

        /// <summary>
        /// Stops the receiver and shuts down the trigger after the acquisition, unless a deep capture is running.
        /// </summary>
        /// <returns></returns>
        public override bool DoneWithHw()
        {
            if (m_ExternalWBDIFReceiver != null)
            {
                // During a deep capture the receiver and trigger are left running, and only the
                // per-acquisition cleanup is done.
                if (!IQConfig.DeepCapture)
                {
                    m_ExternalWBDIFReceiver.Stop();
                }
                m_ExternalWBDIFReceiver.CleanUpAcquisition();
            }
            if (m_ExternalWBDIFTrigger != null && !IQConfig.DeepCapture)
            {
                m_ExternalWBDIFTrigger.ShutdownTrigger(IQConfig.TriggerConfig);
            }
            return true;
        }

        /// <summary>
        /// Normal PostAcquisition steps, centralized here, but maybe we should just have done this for preset.
        /// </summary>
        /// <returns></returns>
        public override bool PostAcquire()
        {
            if (m_OverloadDetector != null)
            {
                m_OverloadDetector.UpdatedStatus = IQResult.ADCOverRange;
                m_OverloadDetector.ReportStatus();
            }
            return true;
        }

        #endregion Methods

        public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
        {
            // A zero-length playback request returns without touching the receiver.
            if (settings.Length == 0)
            {
                return;
            }

            m_ExternalWBDIFReceiver.ReadData(settings, results);
        }

        /// <summary>
        /// Sets the configuration of the current acquisition.
        /// </summary>
        /// <param name="configIn"></param>
        protected virtual void SetConfig(SacqBaseConfig configIn)
        {
            // Assign current config member variable
            m_IQConfig = (SacqIQConfig)configIn;
        }

        protected virtual void SetResult(SacqBaseResult resultIn)
        {
            // Assign current member variable
            m_IQResult = (SacqIQResult)resultIn;
        }

        /// <summary>
        /// Sets up the Ewb Receiver object based on the information in the config object.
        /// </summary>
        /// <param name="abortHandler">Object to allow aborting of an acquisition.</param>
        /// <returns>Whether setup was successful.</returns>
        protected virtual bool SetupReceiver(AbortHandler abortHandler)
        {
            bool returnStatus = false;

            IQConfig.IfBw = LimitIFBw(IQConfig.IfBw, IQConfig.ExtendIfFlatness);
            IQConfig.SampleTime = LimitSampleTime(IQConfig.SampleTime, IQConfig.ExtendIfFlatness);
            if (m_ExternalWBDIFReceiver != null)
            {
                returnStatus = m_ExternalWBDIFReceiver.SetupReceiver(IQConfig);
            }

            return returnStatus;
        }

        /// <summary>
        /// Wrap up trigger set-up tasks that can only be done now that the receiver is set up.
        /// </summary>
        /// <param name="abortHandler">Object allowing an acquisition to be easily aborted by the user.</param>
        protected virtual void FinishTriggerSetup(AbortHandler abortHandler)
        {
            m_RxGainCompensation = ComputeReceiverGainCompensation(IQConfig);

            TriggerSource triggerType = IQConfig.TriggerConfig.TriggerType;
            // Only external triggers are remapped by frame-sync mode. With sync Off, an external
            // trigger becomes Immediate.
            if (triggerType == TriggerSource.ExternalA || triggerType == TriggerSource.ExternalB)
            {
                // The mapped trigger type is held only in a local variable and is not written back
                // to the config.
                switch (IQConfig.TriggerConfig.FrameSyncMode)
                {
                    case PeriodTrigSyncSource.GsmSync:
                        triggerType = TriggerSource.GsmSync;
                        break;
                    case PeriodTrigSyncSource.PacketSync:
                        triggerType = TriggerSource.PacketSync;
                        break;
                    case PeriodTrigSyncSource.LTESync:
                        triggerType = TriggerSource.LTEFrameTrig;
                        break;
                    case PeriodTrigSyncSource.Ieee80211aSync:
                        triggerType = TriggerSource.Ieee80211aSync;
                        break;
                    case PeriodTrigSyncSource.SignalIdDownlinkSync:
                        triggerType = TriggerSource.SignalIdDownlinkSync;
                        break;
                    case PeriodTrigSyncSource.Off:
                        triggerType = TriggerSource.Immediate;
                        break;
                    default:
                        break;
                }
            }

            IQConfig.TriggerConfig.PairedSync = false;
            IQConfig.TriggerConfig.TriggerMode = TriggerModeEnum.ForcedSmart;
            IQConfig.TriggerConfig.ReceiverALevelCompensation = m_RxGainCompensation;
        }

        /// <summary>
        /// Limit IF bw requests based on hardware limits.
        /// </summary>
        /// <param name="bw">IF bandwith acquired in hertz from the request.</param>
        /// <param name="extendFlatness">Whether flatness should be extended.</param>
        /// <returns>IF bandwith request limited based on available hardware.</returns>
        protected virtual double LimitIFBw(double bw, bool extendFlatness)
        {
            DifCapabilitiesContainer dif = this.m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.ExternalWBDIF));

            // The bandwidth is clamped only when the hardware maximum is below 1.4e8 Hz. Hardware
            // at or above that passes requests through unchanged.
            if (dif.MaxIFBw < 1.4e8
                && (dif.MaxIFBw < bw))
            {
                bw = dif.MaxIFBw;
            }

            return bw;
        }

        /// <summary>
        /// Limit sample time.
        /// </summary>
        /// <param name="st">Sample time.</param>
        /// <param name="extendFlatness">Extend flatness.</param>
        /// <returns>Limited sample time.</returns>
        protected virtual double LimitSampleTime(double st, bool extendFlatness)
        {
            // Default oversample ratio, used when no receiver is bound.
            double oversamp = 1.25;
            if (m_ExternalWBDIFReceiver != null)
            {
                oversamp = m_ExternalWBDIFReceiver.OverSampleRatio;
            }

            DifCapabilitiesContainer dif = this.m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.ExternalWBDIF, extendFlatness));

            // For example, with an oversample ratio of 1.25 the threshold is 1.75e8 samples/s.
            double maxIFBw = 1.4e8 * oversamp;
            double maxSampleTime = 1 / dif.MaxSampleRate;

            // Sample times shorter than the hardware's minimum period are raised to it, but only
            // when the maximum sample rate is below the threshold.
            if (dif.MaxSampleRate < maxIFBw
                && st < maxSampleTime)
            {
                st = maxSampleTime;
            }

            return st;
        }

        /// <summary>
        /// Compute the receiver gain compensation value.
        /// </summary>
        /// <param name="config">Signal acquisition config.</param>
        /// <returns>Receiver gain compensation value.</returns>
        private double ComputeReceiverGainCompensation(SacqIQConfig config)
        {
            double retValue = 0.1; // Initial scale factor

			// Front-end gain is removed and the flatness video shift is added. For example, 10 dB
			// of gain with a shift of 0 gives 0.1 × 10^(-0.5), about 0.0316.
			double gainDB = -config.FeGain ;			
			gainDB += m_ExternalWBDIFReceiver.FlatnessVideoShift;
            retValue *= Math.Pow(10, gainDB / 20);

            // Falls back to unity if the result underflows to exactly zero.
            if (retValue == 0.0)
            {
                retValue = 1.0;
            }

            return retValue;
        }
    }
}
