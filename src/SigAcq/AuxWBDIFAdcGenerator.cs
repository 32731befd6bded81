/*
 * Acquires raw ADC samples through an external digital IF receiver and its trigger, as one stage
 * of a staged acquisition sequence. Bind looks up the receiver, trigger, capability and detector
 * objects from the hardware manager by name, and ReBind refreshes only the receiver and trigger.
 * EarlyConfigure stores the ADC config and result that the later steps read, so it must succeed
 * before LateConfigure, SetupTrigger, ArmTrigger, VerifyTrigger, AutoRetrieval, DoneWithHw and
 * PostAcquire. The trigger is shut down early, then set up and armed, the receiver is started,
 * data is fetched, the hardware is stopped and the overload and dBFS status are reported.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.Interfaces;

namespace HADS.SigAcq {
    public class AuxWBDIFAdcGenerator : SacqAdcGenerator {
        #region Public Members
        public override bool ValidHardware {
            // Hardware counts as valid only when the last bind found a receiver and that receiver
            // reports itself valid.
            get { return this.m_AuxWBDIFReceiver != null && m_AuxWBDIFReceiver.ValidHardware; }
        }

        public override void Bind(HardwareManager hwMgr) {
            base.Bind(hwMgr);
            // Reuses ReBind's lookups so that the receiver and trigger are fetched in one place;
            // its return value is ignored here.
            ReBind(hwMgr);
            m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerAuxWBDIF") as DifCapabilitiesManagerAuxWBDIF;
            m_OverloadDetector = hwMgr.GetHardware("AuxWBDIFOverloadDetector") as OverloadDetector;
            m_DBFSDetector = hwMgr.GetHardware("AuxWBDIFDBFSDetector") as AuxWBDIFDBFSDetector;
        }

        public override bool ReBind(HardwareManager hwMgr) {
            // An "as" cast leaves the field null when the name is missing or the object has
            // another type.
            m_AuxWBDIFReceiver = hwMgr.GetHardware("AuxWBDIFReceiver") as AuxWBDIFReceiver;
            m_AuxWBDIFTrigger = hwMgr.GetHardware("AuxWBDIFTrigger") as AuxWBDIFTrigger;

            // if re-binding is to happen return true
            return false;
        }

        public override bool SupportedAcquisition(SacqBaseConfig config) {
            // Only ADC acquisitions on the external DIF path are accepted, so an IQ request on the
            // same IF type returns false.
            if (config.SacqReqType == SacqReqTypes.ADCAcq && config.IFType == IFTypes.ExternalDIF) {
                return true;
            }
            return false;
        }

        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result) {
            SacqADCResult adcResult = (SacqADCResult)result;
            SacqADCConfig adcConfig = (SacqADCConfig)config;
            // The receiver fills the preview result first, and then the IF type and a video
            // decimation of 1 are forced over whatever it set.
            m_AuxWBDIFReceiver.PreviewSetup(adcConfig, adcResult);
            adcResult.ActualIFType = IFTypes.ExternalDIF;
            adcResult.ActualVideoDecimation = 1;
            return true;
        }

        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result) {
            try {
                // Parenthesized casts throw on a wrong type, and the exception is caught so the
                // method returns false; a null config passes the cast and only skips the trigger
                // shutdown.
                m_Config = (SacqADCConfig)config;
                m_Result = (SacqADCResult)result;
            } catch (System.InvalidCastException) {
                return false;
            }

            if (m_Config != null) {
                if (m_AuxWBDIFTrigger != null) {
                    // Shuts down any earlier trigger before the new acquisition is configured.
                    m_AuxWBDIFTrigger.ShutdownTrigger(m_Config.TriggerConfig);
                }
            }

            return true;
        }

        /// <summary>
        /// Receiver setup uses the config stored by EarlyConfigure; a missing receiver or a failed
        /// setup returns false.
        /// </summary>
        public override bool LateConfigure(AbortHandler abortHandler) {
            if (m_AuxWBDIFReceiver == null) {
                return false;
            }

            // Configure the receiver
            if (!m_AuxWBDIFReceiver.SetupReceiver(m_Config)) {
                return false;
            }

            return true;
        }

        public override bool PreAlign(AbortHandler abortHandler) {
            return true;
        }

        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler) {
            // Starts as a trigger-config failure and becomes OK only when the trigger setup
            // succeeds.
            SacqReturnCODE retVal = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
            // Trigger mode and level compensation are overwritten in the stored config on every
            // call, whatever was requested.
            m_Config.TriggerConfig.TriggerMode = TriggerModeEnum.Arm_External;
            m_Config.TriggerConfig.ReceiverALevelCompensation = 1.0;
            if (m_Config.TriggerConfig.TriggerType == TriggerSource.FreeRun && m_Config.TriggerConfig.InternalFreeRun) {
                m_Config.TriggerConfig.IsFirstAcquisition = false;
            }

            if (m_Config != null) {
                if (m_AuxWBDIFTrigger != null && m_AuxWBDIFTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler)) {
                    // The receiver is started only after the trigger setup has succeeded.
                    m_AuxWBDIFReceiver.Start(false);
                    retVal = SacqReturnCODE.sacqReturnOK;
                }
            }
            return retVal;
        }

        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler) {
            // Needs the config stored by EarlyConfigure, because the trigger settings are read
            // from it.
            if (m_AuxWBDIFTrigger != null && m_AuxWBDIFTrigger.ArmTrigger(m_Config.TriggerConfig, abortHandler)) {
                return SacqReturnCODE.sacqReturnOK;
            }
            return SacqReturnCODE.sacqReturnFAILURE;
        }

        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler) {
            // Without a bound trigger the result is an acquisition failure; otherwise the
            // trigger's own code is passed back.
            SacqReturnCODE returnCODE = SacqReturnCODE.sacqReturnACQ_FAILURE;
            if (m_AuxWBDIFTrigger != null) {
                returnCODE = m_AuxWBDIFTrigger.VerifyTrigger(m_Config.TriggerConfig, abortHandler);
            }

            return returnCODE;
        }

        public override bool AutoRetrieval(AbortHandler abortHandler) {
            bool retVal = true;
            // Data is fetched only when both a config and a result were stored, and the receiver's
            // return value becomes the over-range flag.
            if (m_Config != null && m_Result != null) {
                // this retrieves the ADC data!
                m_Result.ADCOverRange = this.m_AuxWBDIFReceiver.GetADCData(m_Result, abortHandler);
            }

            // The fields below are filled whether or not data was fetched, and the method returns
            // true in every case.
            m_Result.AcquiredPoints = m_Config.AcquisitionPoints;
            // The sample period is derived from the receiver's sample rate and is also copied into
            // the signal, which is marked packed with unit scale.
            m_Result.ActualSamplePeriod = 1 / m_AuxWBDIFReceiver.GetSampleRate();
            m_Result.ActualIFType = IFTypes.ExternalDIF;

            m_Result.Signal.SamplePeriod = m_Result.ActualSamplePeriod;
            m_Result.Signal.ScaleValue = 1.0;
            m_Result.Signal.Packed = true;

            return retVal;
        }

        public override bool DoneWithHw() {
            if (m_AuxWBDIFReceiver != null) {
                // The receiver is stopped and cleaned up before the trigger is shut down.
                m_AuxWBDIFReceiver.Stop();
                m_AuxWBDIFReceiver.CleanUpAcquisition();
            }

            if (m_AuxWBDIFTrigger != null) {
                m_AuxWBDIFTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            return true;
        }

        public override bool PostAcquire() {
            if (m_OverloadDetector != null) {
                // The over-range flag recorded by AutoRetrieval is pushed to the overload
                // detector, which then reports it.
                m_OverloadDetector.UpdatedStatus = m_Result.ADCOverRange;
                m_OverloadDetector.ReportStatus();
            }

            if (m_DBFSDetector != null) {
                // The dBFS reading is copied into the result only when a detector was bound.
                m_Result.DBFS = m_DBFSDetector.DBFS;
            }


            return true;
        }
        #endregion

        #region Protected Members
        /// <summary>
        /// Aux WBDIF Receiver hardware
        /// </summary>
        protected AuxWBDIFReceiver m_AuxWBDIFReceiver;

        /// <summary>
        /// Aux WBDIF trigger hardware
        /// </summary>
        protected AuxWBDIFTrigger m_AuxWBDIFTrigger;

        /// <summary>
        /// Capability containers
        /// </summary>
        protected HWCapabilitiesContainer m_HWCapabilitiesContainer;
        protected DifCapabilitiesManagerAuxWBDIF m_DifCapabilitiesManager;

        /// <summary>
        ///  Overload detector
        /// </summary>
        protected OverloadDetector m_OverloadDetector;

        /// <summary>
        /// DBFS detector
        /// </summary>
        protected AuxWBDIFDBFSDetector m_DBFSDetector;
        #endregion

        #region Private Members
        /// <summary>
        /// Config and result stored by EarlyConfigure and shared by all later acquisition steps.
        /// </summary>
        private SacqADCConfig m_Config;
        private SacqADCResult m_Result;
        #endregion
    }
}
