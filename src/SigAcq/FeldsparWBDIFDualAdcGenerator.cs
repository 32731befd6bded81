using System;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.AlignmentData;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    /// <summary>
    /// Dual-ADC capture across two WBDIF receivers. Both are configured, started and read into the
    /// two buffers of a merged signal.
    /// </summary>
    public class FeldsparWBDIFDualAdcGenerator : SacqAdcGenerator
    {
        private List<FeldsparWBDIFReceiver> m_FeldsparWBDIFReceiver = null;
        private FeldsparWBDIFTrigger m_FeldsparWBDIFTrigger = null;
        private FeldsparWBDIFOverloadDetector m_OverloadDetector = null;
        private Aif255DBFSDetector m_DBFSDetector = null;
        public override bool ValidHardware
        {
            get
            {
                // Exactly two receivers are required. Any other count reports invalid hardware.
                if ((m_FeldsparWBDIFReceiver != null) && (m_FeldsparWBDIFReceiver.Count == 2))
                {
                    // Verify that they are all Feldspar WBDIF receivers -- probably not possible not to be based on how this is constructed
                    for (int ii = 0; ii < m_FeldsparWBDIFReceiver.Count; ii++ )
                    {
                        if (!m_FeldsparWBDIFReceiver[ii].ValidHardware)
                        {
                            // It doesn't matter whoc which is not valid -- so return at first
                            return false;
                        }
                    }

                    return ((m_FeldsparWBDIFTrigger != null) && (m_FeldsparWBDIFTrigger.ValidHardware));
                }

                return false;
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
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            // The "as" cast yields null when the list type differs. Reverse() below would then
            // throw.
            m_FeldsparWBDIFReceiver = hwMgr.GetHardwareList<FeldsparWBDIFReceiver>("FeldsparWBDIFReceiver") as List<FeldsparWBDIFReceiver>;
            m_FeldsparWBDIFTrigger = hwMgr.GetHardware("FeldsparWBDIFDualTrigger") as FeldsparWBDIFTrigger;
            // Since it is produced in a sequential manner, put it into a reverse-sequential list.
            m_FeldsparWBDIFReceiver.Reverse();      // Feldspar 2 is first in the list
            return false;   // This code is all set and finished
        }

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            // This is true only for unmatched wideband
            if (config.SacqReqType == SacqReqTypes.ADCAcq &&
                (config.IFType == IFTypes.Video))
            {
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
            m_FeldsparWBDIFReceiver[0].PreviewSetupReceiver(ADCConfig, ADCResult);

            // we do not use the input config IfType here because it is "VideoOrDirect" which does not indicate our intention of what this generator can do
            // Later when it reaches autoRetrieve it will be assigned the correct config IfType to correspond to the receive pipeline just like we did here
            // But for now, ADC result is used prior to autoRetrieve so make sure to put the correct value here so that we don't end up with conflict later
            ADCResult.ActualIFType = IFTypes.Video;

            // The ADCGenerator does not apply the Actual Video Decimation like the Digitizer Does, so undo any decimation called for by the alignment wizard.
            ADCResult.ActualVideoDecimation = 1;

            ADCResult.DualIFSetting = AIFSignalRouteConfig.DualIFConfiguration.Dual;
            return true;
        }

        // This function handles the early phase of ADC aquisition configuration
        // This is called prior to Alignment or LO configuration
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            // Collect local Config & Result information.
            try
            {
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

            for (int ii = 0; ii < m_FeldsparWBDIFReceiver.Count; ii++)
            {
                if (!m_FeldsparWBDIFReceiver[ii].SetupReceiver(m_Config))
                    return false;
            }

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
                m_Config.TriggerConfig.IsFirstAcquisition = false;  // this forces setup with each acquisition. 
            }

            // Set up trigger as ADC trigger.
            if ((m_Config != null) && (m_FeldsparWBDIFTrigger != null))
            {
                // One trigger setup, on index 0, serves both receivers. Both are started only
                // after it succeeds.
                if (m_FeldsparWBDIFTrigger.SetupTrigger(m_Config.TriggerConfig, 0, abortHandler))
                {
                    // setupTrigger was succesfull
                    // Protect against not arming the trigger before running the receiver.
                    // Start the receiver.
                    for (int ii = 0; ii < m_FeldsparWBDIFReceiver.Count; ii++)
                    {
                        m_FeldsparWBDIFReceiver[ii].Start(true);
                    }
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
            int[] sampleOffsets = new int[2];

            if ((m_Config != null) && (m_Result != null))
	        {
                // If Signal.Data is not a merged buffer, merged is null and the first ActiveBuffer
                // write throws.
                Agilent.SAPhysics.DSPSignal.IMergedDataBuffer merged = m_Result.Signal.Data as Agilent.SAPhysics.DSPSignal.IMergedDataBuffer;
                for (int ii = 0; ii < m_FeldsparWBDIFReceiver.Count; ii++)
                {
                    // Active buffers are numbered from 1. Receiver index 0 fills buffer 1 and
                    // index 1 fills buffer 2.
                    merged.ActiveBuffer = (uint)(ii + 1);
                    // ADCOverRange is set if any receiver over-ranges during this capture.
                    m_Result.ADCOverRange = m_FeldsparWBDIFReceiver[ii].GetADCData(m_Result, abortHandler) | (ii > 0 && m_Result.ADCOverRange);
                    // Sample counts are read per receiver only to be traced below. With an empty
                    // list they stay 0.
                    sampleOffsets[ii] = m_FeldsparWBDIFReceiver[ii].ReceiverApi.ReceiverApi.RxFpga.Meas0SampCnt.Read();
                }
                // Fill in the Det/ADCOverRange part of the ADC signal data
                // morbidly should not get to AutoRetrieval unless Sig DATA was setup
            }

            Trace.WriteLine(String.Format("Sample offsets {0:d} {1:d}", sampleOffsets[0], sampleOffsets[1]));
            // fill in the autoRetrieve things forgot then
            m_Result.AcquiredPoints = m_Config.AcquisitionPoints;
            // The sample period comes from receiver 0's rate, doubled, and is applied to the whole
            // merged signal.
            m_Result.ActualSamplePeriod = 1.0 / (m_FeldsparWBDIFReceiver[0].ReceiverApi.GetSampleRate(0) * 2);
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
                for (int ii = 0; ii < m_FeldsparWBDIFReceiver.Count; ii++)
                {
                    m_FeldsparWBDIFReceiver[ii].Stop();
                    m_FeldsparWBDIFReceiver[ii].CleanUpAcquisition(false);
                }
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

    /// <summary>
    /// Trigger and arm timestamps with a delay value. Clone copies all three by value.
    /// </summary>
    public class FeldsparWBDIFDualIFCompensatorTriggerTimeInfo
    {
        public UInt64 triggerTime { get; set; }
        public UInt64 armTime { get; set; }
        public double feldsparDelay { get; set; }

        public FeldsparWBDIFDualIFCompensatorTriggerTimeInfo Clone()
        {
            return new FeldsparWBDIFDualIFCompensatorTriggerTimeInfo()
            {
                triggerTime = this.triggerTime,
                armTime = this.armTime,
                feldsparDelay = this.feldsparDelay
            };
        }
    }

    /// <summary>
    /// LO alignment state for dual IF. The default constructor sets both trigger-time objects to
    /// non-null, and Clone copies them deeply so the clone shares no timing objects.
    /// </summary>
    public class FeldsparWBDIFDualIFCompensatorLOAlignInfo
    {
        public double IFFreq { get; set; }
        public FeldsparWBDIFDualIFCompensatorTriggerTimeInfo triggerTime { get; set; }
        public FeldsparWBDIFDualIFCompensatorTriggerTimeInfo previousTriggerTime { get; set; }
        public Boolean FreezeLoAlign { get; set; }    // The LO code cannot figure out if this is performing a non-first acquisition,
            // so this bool tells us when to reissue an LO command for the dual IF mode.

        public FeldsparWBDIFDualIFCompensatorLOAlignInfo()
        {
            previousTriggerTime = new FeldsparWBDIFDualIFCompensatorTriggerTimeInfo();
            triggerTime = new FeldsparWBDIFDualIFCompensatorTriggerTimeInfo();
        }

        public FeldsparWBDIFDualIFCompensatorLOAlignInfo Clone()
        {
            return new FeldsparWBDIFDualIFCompensatorLOAlignInfo()
            {
                IFFreq = this.IFFreq,
                previousTriggerTime = this.previousTriggerTime.Clone(),
                triggerTime = this.triggerTime.Clone(),
                FreezeLoAlign = this.FreezeLoAlign
            };
        }
    }
}
