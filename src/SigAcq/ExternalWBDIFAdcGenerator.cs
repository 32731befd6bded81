using System;

namespace HADS.SigAcq
{
    using Agilent.Physics;
    using Agilent.SAPhysics.DSPSignal;
    using Agilent.PhysicsDSPServices;
    using Keysight.SAPhysics.Interfaces30;


    /// <summary>
    /// An adc generator of SacqADCSource reporting a SacqBaseSignal of double data.
    /// </summary>
    public class ExternalWBDIFAdcGenerator : SacqAdcGenerator
    {
        #region Variables

        /// <summary>
        /// receiver
        /// </summary>
        protected ExternalWBDIFReceiver m_ExternalWBDIFReceiver = null;

        /// <summary>
        /// trigger
        /// </summary>
        protected ExternalWBDIFTrigger m_ExternalWBDIFTrigger = null;

        /// <summary>
        /// capabilities
        /// </summary>
        protected HWCapabilitiesContainer m_HWCapabilitiesContainer;

        /// <summary>
        /// diff capabilities tracker
        /// </summary>
        protected DifCapabilitiesManagerExternalWBDIF m_DifCapabilitiesManager = null;

        /// <summary>
        /// overload detector
        /// </summary>
        protected OverloadDetector m_OverloadDetector;

        /// <summary>
        /// Cached by EarlyConfigure and then read by every later step of the acquisition, so none
        /// of those steps may run before EarlyConfigure has succeeded.
        /// </summary>
        private SacqADCConfig m_Config;
        private SacqADCResult m_Result;

        #endregion Variables

        #region Methods

        /// <summary>
        /// Checks whether a valid hardware is in a valid environment.
        /// </summary>
        public override bool ValidHardware
        {
            get
            {
                // A generator with no bound receiver reports invalid hardware and does not throw.
                return m_ExternalWBDIFReceiver != null ? m_ExternalWBDIFReceiver.ValidHardware : false;
            }
        }

        /// <summary>
        /// Binds with the hardware manager
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // ReBind runs after the base bind, so the receiver and trigger are fetched by name
            // from this manager. A missing or wrongly typed entry leaves the field null because of
            // the "as" cast.
            ReBind(hwMgr);

            // caps
            m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerExternalWBDIF") as DifCapabilitiesManagerExternalWBDIF;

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

            // Returns false on every call, whether or not the lookups found anything.
            return false;
        }

        /// <summary>
        /// Can you do it?  Should a request be sent to this IQ Generator for a given configuration.
        /// </summary>
        /// <param name="config">config to query</param>
        /// <returns>is the config supported?</returns>
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            // Only raw ADC requests on the ExternalWBDIF path are routed here. IQ requests on the
            // same path go to the IQ generator.
            if ((config.SacqReqType == SacqReqTypes.ADCAcq) && (config.IFType == IFTypes.ExternalWBDIF))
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
            // Direct casts throw InvalidCastException if a non-ADC config or result is passed.
            // SupportedAcquisition is expected to have filtered these out.
            SacqADCResult adcResult = (SacqADCResult)result;
            SacqADCConfig adcConfig = (SacqADCConfig)config;

            m_ExternalWBDIFReceiver.PreviewSetup(adcConfig, adcResult);

            adcResult.ActualIFType = IFTypes.ExternalWBDIF;
            // No video decimation is applied to raw ADC data.
            adcResult.ActualVideoDecimation = 1;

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
            try
            {
                m_Config = (SacqADCConfig)config;
                m_Result = (SacqADCResult)result;
            }
            catch (InvalidCastException)
            {
                // A config of the wrong type stops the acquisition here instead of failing later
                // on a null cast.
                return false;
            }

            if (m_Config != null && m_ExternalWBDIFTrigger != null)
            {
                // Shuts down any trigger left over from a previous acquisition before the new one
                // is set up.
                m_ExternalWBDIFTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            return true;
        }

        /// <summary>
        /// Complete signal acquisition configuration
        /// </summary>
        /// <returns>has it failed?</returns>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            if (m_ExternalWBDIFReceiver == null)
            {
                return false;
            }

            // The receiver is set up from the config cached in EarlyConfigure, so LateConfigure
            // must come after it.
            if (!m_ExternalWBDIFReceiver.SetupReceiver(m_Config))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Perform alignments at the time of each trigger - EVICT
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override bool PreAlign(AbortHandler abortHandler)
        {
            // Not Implemented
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
            
            // These trigger settings are forced on every acquisition and overwrite whatever the
            // caller put in the config. A level compensation of 1 means no gain scaling on raw ADC
            // data.
            m_Config.TriggerConfig.TriggerMode = TriggerModeEnum.ForcedSmart;
            m_Config.TriggerConfig.ReceiverALevelCompensation = 1;
            // m_Config is dereferenced here before the null check on the next condition, so it
            // must already be set.
            if (m_Config.TriggerConfig.TriggerType == TriggerSource.Immediate && m_Config.TriggerConfig.InternalFreeRun)
            {
                // External WBDIF option B9F does not support Counting Trigger Holdoff.
                m_Config.TriggerConfig.IsFirstAcquisition = false;
            }
            if (m_Config != null && m_ExternalWBDIFTrigger != null && m_ExternalWBDIFTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler))
            {
                // The receiver is started only after the trigger has accepted its setup. On
                // failure the return code stays TRIGCONFIG_FAILURE.
                m_ExternalWBDIFReceiver.Start(false);
                returnCode = SacqReturnCODE.sacqReturnOK;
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
            // A missing trigger counts as failure and not as success.
            if (m_ExternalWBDIFTrigger != null && m_ExternalWBDIFTrigger.ArmTrigger(m_Config.TriggerConfig, abortHandler))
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
                // With no trigger bound, the result stays ACQ_FAILURE.
                returnCode = m_ExternalWBDIFTrigger.VerifyTrigger(m_Config.TriggerConfig, abortHandler);
            }
            return returnCode;
        }
        
        /// <summary>
        /// AutoRetrieval of baseband data from the DSP in the ADC system
        /// </summary>
        /// <param name="abortHandler">abortHandler</param>
        /// <returns>success?</returns>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool retrieveReturn = true;
            if (m_Config != null && m_Result != null)
            {
                // GetADCData returns the over-range flag, which PostAcquire later passes to the
                // overload detector.
                m_Result.ADCOverRange = m_ExternalWBDIFReceiver.GetADCData(m_Result, abortHandler);
            }

            m_Result.AcquiredPoints = m_Config.AcquisitionPoints;
            // Period is the reciprocal of the receiver rate. For example, 200e6 samples/s gives
            // 5e-9 s.
            m_Result.ActualSamplePeriod = 1 / m_ExternalWBDIFReceiver.SampleRate;
            m_Result.ActualIFType = IFTypes.ExternalWBDIF;
            m_Result.Signal.SamplePeriod = m_Result.ActualSamplePeriod;
            // Samples stay unscaled, and Packed marks them as raw packed ADC words.
            m_Result.Signal.ScaleValue = 1.0;
            m_Result.Signal.Packed = true;

            return retrieveReturn;
        }
        
        /// <summary>
        /// Stops the receiver and shuts down the trigger after the acquisition.
        /// </summary>
        /// <returns></returns>
        public override bool DoneWithHw()
        {
            if (m_ExternalWBDIFReceiver != null)
            {
                m_ExternalWBDIFReceiver.Stop();
                m_ExternalWBDIFReceiver.CleanUpAcquisition();
            }
            if (m_ExternalWBDIFTrigger != null)
            {
                // Uses the cached config, so an acquisition must have been configured first.
                m_ExternalWBDIFTrigger.ShutdownTrigger(m_Config.TriggerConfig);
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
                // Reports the over-range flag captured during AutoRetrieval of the current result.
                m_OverloadDetector.UpdatedStatus = m_Result.ADCOverRange;
                m_OverloadDetector.ReportStatus();
            }
            return true;
        }

        #endregion Methods
    }
}
