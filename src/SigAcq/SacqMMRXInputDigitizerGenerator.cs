/*
 * Runs one digitizer acquisition through the SacqGenerator stages using the receiver, trigger and
 * overload detector found at Bind. EarlyConfigure stores the config and result, then stops the
 * trigger and receiver. LateConfigure applies dither, fills each result entry with a limited
 * sample rate, point count and packing, and sets up the receiver. The trigger stages come next.
 * AutoRetrieval reads data into each result entry, and PostAcquire records overload and data-lost
 * flags. LateConfigure, the trigger stages, AutoRetrieval and PostAcquire all read the m_Config
 * and m_Result stored by EarlyConfigure.
 */
using System;

using Agilent.Physics;

namespace HADS.SigAcq
{
    public class SacqMMRXInputDigitizerGenerator : SacqGenerator
    {
        private MMRXInputDigitizerReceiver m_MMRXInputDigitizerReceiver;
        private MMRXInputDigitizerTrigger m_MMRXInputDigitizerTrigger;
        private MMRXInputDigitizerOverloadDetector m_MMRXInputDigitizerOverloadDetector;
        private HWCapabilitiesContainer m_HWCapabilitiesContainer;
        private SacqMMRXInputDigitizerCapabilitiesContainer m_MMRXInputDigitizerSacqCapability;

        /// <summary>
        /// These are set only by EarlyConfigure and stay null until then. DoneWithHw and
        /// AutoRetrieval do nothing while they are null.
        /// </summary>
        private SacqMMRXInputDigitizerConfig m_Config = null;
        private SacqMMRXInputDigitizerResult m_Result = null;
      
        public SacqMMRXInputDigitizerGenerator()
        {
            m_MMRXInputDigitizerReceiver = null;
            m_MMRXInputDigitizerTrigger = null;
            m_MMRXInputDigitizerOverloadDetector = null;

            m_Config = null;
            m_Result = null;
        }

        public override bool ValidHardware
        {
            get
            {
                // Needs Bind to have found both objects, and is true only when both report valid
                // hardware.
                return ((m_MMRXInputDigitizerReceiver.ValidHardware == true) &&
                        (m_MMRXInputDigitizerTrigger.ValidHardware == true)) ? true : false;
            }
        }

        public override SacqBaseConfig CurrentConfig
        {
            get
            {
                return m_Config;
            }
        }
        public override SacqBaseResult CurrentResult
        {
            get
            {
                return m_Result;
            }
        }


        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_MMRXInputDigitizerReceiver = hwMgr.GetHardware("MMRXInputDigitizerReceiver") as MMRXInputDigitizerReceiver;
            m_MMRXInputDigitizerTrigger = hwMgr.GetHardware("MMRXInputDigitizerTrigger") as MMRXInputDigitizerTrigger;
            m_MMRXInputDigitizerOverloadDetector = hwMgr.GetHardware("MMRXInputDigitizerOverloadDetector") as MMRXInputDigitizerOverloadDetector;

            m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            // A direct cast, so a wrong type throws here, unlike the as-casts above, which leave
            // the field null.
            m_MMRXInputDigitizerSacqCapability = (SacqMMRXInputDigitizerCapabilitiesContainer)hwMgr.GetHardware("SacqMMRXInputDigitizerCapabilitiesContainer");
        }
        
        public override void Init()
        {
            // Adds a new entry to the shared capabilities container that advertises one request
            // name and this digitizer's maximum sample rate.
            var difContainer = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();
            var tmpDifSupportedRequests = new string[] { "MMRXInputDigitizer" };

            difContainer.Name = "MMRXInputDigitizer";
            difContainer.MaxSampleRate = m_MMRXInputDigitizerSacqCapability.MaxSampleRate;
            difContainer.SupportedAcquisitionRequests = tmpDifSupportedRequests;
        }

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            // Accepts only MMRXInputDigitizerAcq requests. Every other request type gives false.
            if (config.SacqReqType == SacqReqTypes.MMRXInputDigitizerAcq)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// A failed cast only makes the return false, and the fields may then be null or stale, so
        /// the trigger is shut down with the trigger config of the config passed in.
        /// </summary>
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            bool status = true;

            try
            {
                m_Config = (SacqMMRXInputDigitizerConfig)config;
                m_Result = (SacqMMRXInputDigitizerResult)result;
            }
            catch (InvalidCastException)
            {
                status = false;
            }

            // Runs even after a failed cast, so auto-arm is switched off and the receiver is
            // stopped before any new setup.
            if (m_MMRXInputDigitizerTrigger != null)
            {
                m_MMRXInputDigitizerTrigger.ShutdownTrigger(config.TriggerConfig);
            }
            if (m_MMRXInputDigitizerReceiver != null)
            {
                m_MMRXInputDigitizerReceiver.Stop();
            }
            
            return status;
        }

        public override bool LateConfigure(AbortHandler abortHandler)
        {
            bool status = true;
            // Returns before m_Config is read if either device was not found at Bind.
            if (m_MMRXInputDigitizerTrigger == null || m_MMRXInputDigitizerReceiver == null)
                return false;

            // An Invalid dither mode marks the call as failed, but the loop below still runs.
            // Every mode other than On turns dither off.
            if (m_Config.AdcDitherMode != ADCDitherMode.Invalid)
            {
                bool bDither;

                if (m_Config.AdcDitherMode == ADCDitherMode.On)
                    bDither = true;
                else
                    bDither = false;

                if (m_MMRXInputDigitizerReceiver != null)
                {
                    m_MMRXInputDigitizerReceiver.Dither = bDither;
                }
            }
            else
            {
                status = false; // internal error
            }

            int resultLength = m_Result.MMRXInputDigitizerResultArray.Length;
            int configLength = m_Config.MMRXInputDigitizerConfigArray.Length;

            // A config array longer than the result array fails the call; the loop below fills
            // only the entries both arrays have.
            if (configLength > resultLength)
            {
                status = false;     // internal error
            }

            if (m_MMRXInputDigitizerReceiver != null)
            {
                // For example, with 3 config entries and 2 result entries, status is already
                // false. Entries 0 and 1 are filled, and SetupReceiver is skipped.
                for (int i = 0; i < configLength && i < resultLength; i++)
                {
                    // The sample rate is limited first because the point count and bit packing are
                    // both computed from the limited rate, not the requested one.
                    m_Result.MMRXInputDigitizerResultArray[i].SampleRate = m_MMRXInputDigitizerReceiver.LimitSampleRate(m_Config.MMRXInputDigitizerConfigArray[i].SampleRate);
                    m_Result.MMRXInputDigitizerResultArray[i].AcquiredPoints = m_MMRXInputDigitizerReceiver.LimitAcquiredPoints(m_Config.MMRXInputDigitizerConfigArray[i],
                                                                                                                                 m_Result.MMRXInputDigitizerResultArray[i].SampleRate);

                    m_Result.MMRXInputDigitizerResultArray[i].BitPacking32Bits = m_MMRXInputDigitizerReceiver.BitPacking32Bits(m_Config.MMRXInputDigitizerConfigArray[i],
                                                                                                                               m_Result.MMRXInputDigitizerResultArray[i].SampleRate);

                }
            }

            // The receiver is set up only when dither and the array lengths were valid. If
            // SetupReceiver fails, the call returns false.
            if (status == true)
            {
                if ((m_MMRXInputDigitizerReceiver == null) ||
                    (!m_MMRXInputDigitizerReceiver.SetupReceiver(m_Config)))
                {
                    return false;
                }
            }

            return status;
        }
        
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            // The trigger's SetupTrigger returns false when its driver session is not open, which
            // is reported as a trigger config failure. Only on success is the overload detector
            // armed and true written to the receiver's data-lost-interrupt clear property.
            if ((m_MMRXInputDigitizerReceiver == null) ||
                (!m_MMRXInputDigitizerTrigger.SetupTrigger(m_Config.TriggerConfig, 0, abortHandler)))
            {
                return SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
            }

            m_MMRXInputDigitizerOverloadDetector.Arm();
            m_MMRXInputDigitizerReceiver.MMRXInputDigitizerClearDataLostInterrupt = true;

            return SacqReturnCODE.sacqReturnOK;
        }

        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            // The trigger's ArmTrigger always returns true, so this stage always reports OK.
            if (m_MMRXInputDigitizerTrigger.ArmTrigger(m_Config.TriggerConfig, 0, abortHandler))
            {
                return SacqReturnCODE.sacqReturnOK;
            }
            else
            {
                return SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
            }
        }

        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            // Any non-OK code from the trigger is passed straight back to the caller.
            SacqReturnCODE trigRet = m_MMRXInputDigitizerTrigger.VerifyTrigger(m_Config.TriggerConfig, 0, abortHandler);

            if (trigRet != SacqReturnCODE.sacqReturnOK)
            {
                return trigRet;
            }

            return SacqReturnCODE.sacqReturnOK;
        }


        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool status = true;

            // With no stored config or result, nothing is read and true is returned.
            if (m_Config != null && m_Result != null)
            {
                int resultLength = m_Result.MMRXInputDigitizerResultArray.Length;
                int configLength = m_Config.MMRXInputDigitizerConfigArray.Length;

                // Unlike LateConfigure, the arrays here must have exactly the same length. A
                // mismatch returns false before any data is read.
                if (resultLength != configLength)
                {
                    status = false;                 // internal error
                }

                if (status == true)
                {
                    for (int i = 0; i < configLength; i++)
                    {
                        // Both flags are cleared for each entry before its data is read. GetData
                        // is asked for the AcquiredPoints count that LateConfigure computed.
                        m_Result.MMRXInputDigitizerResultArray[i].OverLoadDetected = false;
                        m_Result.MMRXInputDigitizerResultArray[i].FirOverRangeDetected = false;

                        if (m_MMRXInputDigitizerReceiver != null)
                        {
                            // A failed GetData of any entry is kept in status.
                            status &= m_MMRXInputDigitizerReceiver.GetData(m_Result.MMRXInputDigitizerResultArray[i], m_Result.MMRXInputDigitizerResultArray[i].AcquiredPoints, true, abortHandler);
                        }
                    }
                }
            }
            return status;
        }

        public override bool PostAcquire()
        {
            // Does nothing until a config and result are stored and the detector was found. The
            // method returns true in every case.
            if (m_Config != null && m_Result != null && m_MMRXInputDigitizerOverloadDetector != null)
            {
                m_MMRXInputDigitizerOverloadDetector.CheckOverloadStatus();

                // The result's over-range flags are written only when the detector reports a
                // problem; otherwise they keep their earlier values.
                if (m_MMRXInputDigitizerOverloadDetector.AdcOverload == true ||
                    m_MMRXInputDigitizerOverloadDetector.FirOverRange == true)
                {
                    m_MMRXInputDigitizerOverloadDetector.ReportAdcOverloadStatus(true);
                    m_Result.ADCOverRange = m_MMRXInputDigitizerOverloadDetector.AdcOverload;
                    m_Result.FIROverRange = m_MMRXInputDigitizerOverloadDetector.FirOverRange;
                }


                m_Result.DataLost = m_MMRXInputDigitizerReceiver.MMRXInputDigitizerDataLostStatus;
            }
            return true;
        }

        public override bool FinalPostProcess()
        {
            return true;
        }

        public override bool DoneWithHw()
        {
            bool status = true;

            // Nothing is shut down before a config has been stored by EarlyConfigure.
            if (m_Config != null)
            {
                if (m_MMRXInputDigitizerTrigger != null)
                {
                    m_MMRXInputDigitizerTrigger.ShutdownTrigger(m_Config.TriggerConfig);
                }
                if (m_MMRXInputDigitizerReceiver != null)
                {
                    m_MMRXInputDigitizerReceiver.Stop();

                }
            }
            return status;
        }


        /// <summary>
        /// Computes the same limited sample rate, point count and packing as LateConfigure, but
        /// into the given result and without storing it or touching receiver setup. A failed cast
        /// or any other exception gives false. Mismatched lengths or a missing receiver leave the
        /// result untouched and still return true.
        /// </summary>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            bool status = true;

            try
            {
                SacqMMRXInputDigitizerResult packedResult = (SacqMMRXInputDigitizerResult)result;
                SacqMMRXInputDigitizerConfig packedConfig = (SacqMMRXInputDigitizerConfig)config;

                int resultLength = packedResult.MMRXInputDigitizerResultArray.Length;
                int configLength = packedConfig.MMRXInputDigitizerConfigArray.Length;

                if (resultLength == configLength && m_MMRXInputDigitizerReceiver != null)
                {
                    for (int i = 0; i < configLength; i++)
                    {
                        packedResult.MMRXInputDigitizerResultArray[i].SampleRate = m_MMRXInputDigitizerReceiver.LimitSampleRate(packedConfig.MMRXInputDigitizerConfigArray[i].SampleRate);
                        packedResult.MMRXInputDigitizerResultArray[i].AcquiredPoints = m_MMRXInputDigitizerReceiver.LimitAcquiredPoints(packedConfig.MMRXInputDigitizerConfigArray[i],
                                                                                                                                        packedResult.MMRXInputDigitizerResultArray[i].SampleRate);

                        packedResult.MMRXInputDigitizerResultArray[i].BitPacking32Bits = m_MMRXInputDigitizerReceiver.BitPacking32Bits(packedConfig.MMRXInputDigitizerConfigArray[i],
                                                                                                                                       packedResult.MMRXInputDigitizerResultArray[i].SampleRate);

                    }
                }
            }
            catch (Exception)
            {
                status = false;
            }

            return status;
        }
    }
}
