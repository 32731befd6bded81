using System;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.AlignmentData;

namespace HADS.SigAcq
{
    // THis generator supports the Feldspar WBDIF EMs.
    public class FeldsparWBDIFAdcGenerator : SacqAdcGenerator
    {
        private FeldsparWBDIFReceiver m_FeldsparWBDIFReceiver;
        private FeldsparWBDIFTrigger m_FeldsparWBDIFTrigger = null;
        private FeldsparWBDIFOverloadDetector m_OverloadDetector = null;
        private Aif255DBFSDetector m_DBFSDetector = null;
        private FeldsparWBDIFDualAdcGenerator m_FeldsparWBDIFDualAdcGenerator = null;
        private HWCapabilitiesContainer m_HWCapabilitiesContainer = null;
        private DifCapabilitiesManagerFeldsparWBDIF m_DifCapabilitiesManager = null;

        public override bool ValidHardware
        {
            get
            {
                // Valid hardware needs both the receiver and the trigger to be bound and to report
                // themselves valid. The detectors and the capability objects are optional.
                return ((m_FeldsparWBDIFReceiver != null))
                    && (m_FeldsparWBDIFTrigger != null)
                    && ((m_FeldsparWBDIFReceiver.ValidHardware)
                    && (m_FeldsparWBDIFTrigger.ValidHardware));
            }
        }

        // private vars
        private SacqADCConfig m_Config = null;

        private SacqADCResult m_Result;

        public override void Bind(HardwareManager hwMgr)
        {
            // call base functions.
            base.Bind(hwMgr);
            ReBind(hwMgr);

            m_OverloadDetector = hwMgr.GetHardware("FeldsparWBDIFOverloadDetector") as FeldsparWBDIFOverloadDetector;
            m_DBFSDetector = hwMgr.GetHardware("Aif255DBFSDetector") as Aif255DBFSDetector;
            m_FeldsparWBDIFDualAdcGenerator = hwMgr.GetHardware("WBDIFDualAdcGenerator") as FeldsparWBDIFDualAdcGenerator;
            m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerFeldsparWBDIF") as DifCapabilitiesManagerFeldsparWBDIF;
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            m_FeldsparWBDIFReceiver = hwMgr.GetHardware("FeldsparWBDIFReceiver") as FeldsparWBDIFReceiver;
            m_FeldsparWBDIFTrigger = hwMgr.GetHardware("FeldsparWBDIFTrigger") as FeldsparWBDIFTrigger;
            // Returns false whether or not the lookups succeeded. Callers cannot tell a failed
            // rebind from this value.
            return false;   // This code is all set and finished
        }

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            if (config.SacqReqType == SacqReqTypes.ADCAcq && config.IFType == IFTypes.Video)
            {
                // The bandwidth limit applies only when a dual generator and the capabilities
                // container were bound. Without them, every video ADC request is accepted.
                if (m_FeldsparWBDIFDualAdcGenerator != null && m_HWCapabilitiesContainer != null)
                {
                    // A direct cast throws on a wrong type rather than yielding null, so the null
                    // test only catches a null config.
                    SacqADCConfig cfg = (SacqADCConfig)config;
                    if (cfg == null)
                        return false;

                    // Don't allow IFBW to be greater than the IF Maximum of the FRU 
                    double maxIFBW = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Video, false)).MaxIFBw;

                    if (m_DifCapabilitiesManager != null && m_DifCapabilitiesManager.Doubler)
                        maxIFBW = maxIFBW / 2.0; // doubler cuts video bandwidth in half if in signal path. 

                    if (config.IfBw > maxIFBW)
                    {
                        return false;
                    }
                }

                return true;
            }
            else
                return false;
        }

        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            SacqADCResult ADCResult = (SacqADCResult)result;
            SacqADCConfig ADCConfig = (SacqADCConfig)config;

            // Call the Preview Setup for receiver just to calculate the actual video decimation.
            m_FeldsparWBDIFReceiver.PreviewSetupReceiver(ADCConfig, ADCResult);

            // we do not use the input config IfType here because it is "VideoOrDirect" which does not indicate our intention of what this generator can do
            // Later when it reaches autoRetrieve it will be assigned the correct config IfType to correspond to the receive pipeline just like we did here
            // But for now, ADC result is used prior to autoRetrieve so make sure to put the correct value here so that we don't end up with conflict later
            ADCResult.ActualIFType = IFTypes.Video;

            // The ADCGenerator does not apply the Actual Video Decimation like the Digitizer Does, so undo any decimation called for by the alignment wizard.
            ADCResult.ActualVideoDecimation = 1;

            return true;
        }

        // This function handles the early phase of ADC aquisition configuration
        // This is called prior to Alignment or LO configuration
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            // Collect local Config & Result information.
            try
            {
                // The config and result are cached here. Every later phase depends on
                // EarlyConfigure having succeeded first.
                m_Config = (SacqADCConfig)config;
                m_Result = (SacqADCResult)result;
            }
            catch (InvalidCastException)
            {
                // Was not able to cast either the Config or Results
                // cannot complete aquisition
                // Error entered already
                return false;
            }

            // Shutdown the trigger if it is the same as the receiver input.
            if ((m_Config != null) && (m_FeldsparWBDIFTrigger != null))
            {
                // Stop the trigger path if the receiver config is changed.
                m_FeldsparWBDIFTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            return true;
        }

        public override bool LateConfigure(AbortHandler abortHandler)
        {
            // Setup the receiver for the acquisition (Do not start)
            if (m_FeldsparWBDIFReceiver == null)
            {
                return false;
            }

            if (!m_FeldsparWBDIFReceiver.SetupReceiver(m_Config))
                return false;

            return true;
        }

        public override bool PreAlign(AbortHandler abortHandler)
        {
            // Do nothing before alignment.
            return true;
        }

        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE RetVal = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
            // Set the trigger mode to HIP trigger
            m_Config.TriggerConfig.TriggerMode = TriggerModeEnum.HIP_Trigger;

            // Workaround limitation of backus not knowing when/what the acquisition config has changed between acquisitions
            // This forces it to setup trigger every time - this is necessary for proper measurement restart
            if ((m_Config.TriggerConfig.TriggerType == TriggerSource.FreeRun) && m_Config.TriggerConfig.InternalFreeRun)
            {
                // The setup is forced to repeat each time so that an internal free-run measurement
                // can be restarted.
                m_Config.TriggerConfig.IsFirstAcquisition = false;  // this forces setup with each acquisition. 
            }

            // Set up trigger as ADC trigger.
            if ((m_Config != null) && (m_FeldsparWBDIFTrigger != null))
            {
                if (m_FeldsparWBDIFTrigger.SetupTrigger(m_Config.TriggerConfig, 0, abortHandler))
                {
                    // setupTrigger was succesfull
                    // Protect against not arming the trigger before running the receiver.
                    // Start the receiver.
                    m_FeldsparWBDIFReceiver.Start(true);
                    RetVal = SacqReturnCODE.sacqReturnOK;
                }
            }
            return RetVal;
        }        

        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            if (m_FeldsparWBDIFTrigger.ArmTrigger(m_Config.TriggerConfig, 0, abortHandler))
                return SacqReturnCODE.sacqReturnOK;
            else
                return SacqReturnCODE.sacqReturnFAILURE;
        }

        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE result = m_FeldsparWBDIFTrigger.VerifyTrigger(m_Config.TriggerConfig, 0, abortHandler);

            if (this.m_DBFSDetector != null)
            {
                double DBFS = this.m_DBFSDetector.DBFS;
            }

            return result;
        }

        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool RetVal = true;

            if ((m_Config != null) && (m_Result != null))
            {
                // Fill in the Det/ADCOverRange part of the ADC signal data
                // morbidly should not get to AutoRetrieval unless Sig DATA was setup
                m_Result.ADCOverRange = m_FeldsparWBDIFReceiver.GetADCData(m_Result, abortHandler);
            }

            // fill in the autoRetrieve things forgot then
            m_Result.AcquiredPoints = m_Config.AcquisitionPoints;
            // The sample period comes from twice the channel 0 rate reported by the receiver. For
            // example, a rate of 100e6 gives a period of 5 ns.
            m_Result.ActualSamplePeriod = 1.0 / (m_FeldsparWBDIFReceiver.ReceiverApi.GetSampleRate(0) * 2);
            m_Result.ActualIFType = IFTypes.Video;
            m_Result.Signal.SamplePeriod = m_Result.ActualSamplePeriod;
            m_Result.Signal.ScaleValue = 1.0;
            m_Result.Signal.Packed = true;
            return RetVal;
        }

        public override bool DoneWithHw()
        {
            // shutdown receiver
            if (m_FeldsparWBDIFReceiver != null)
            {
                m_FeldsparWBDIFReceiver.Stop();
                m_FeldsparWBDIFReceiver.CleanUpAcquisition(false);
            }

            // shutdown trigger if its active.
            if (m_FeldsparWBDIFTrigger != null)
            {
                // Stop the trigger path if the receiver config is changed.
                m_FeldsparWBDIFTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            return true;
        }

        public override bool PostAcquire()
        {
            if (m_OverloadDetector != null)
            {
                // Write back the ADC over-range status
                m_OverloadDetector.ReportAdcOverloadStatus(m_Result.ADCOverRange);
            }

            if (m_DBFSDetector != null)
            {
                // Write back the DBFS level
                m_Result.DBFS = m_DBFSDetector.DBFS;
            }
            return true;
        }
    }
}
