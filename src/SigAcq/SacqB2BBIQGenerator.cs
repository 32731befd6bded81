/*
 * Drives the B2 receiver and trigger hardware through a baseband IQ acquisition, as the B2 form of
 * the BBIQ generator. Bind looks up the hardware parts by name, and Init publishes the BBIQ
 * data-format limits taken from the capability containers. EarlyConfigure stores the config and
 * result objects. The later stages of configuring, triggering, retrieving and post-processing read
 * those stored objects, so EarlyConfigure must run before them. A trigger holdoff of zero shuts
 * down the trigger and stops the receiver in EarlyConfigure, and again in DoneWithHw unless a
 * channel uses deep capture. The last methods pass capture playback reads straight to the
 * receiver.
 */
using System;

using Agilent.Physics;


namespace HADS.SigAcq
{
    public class SacqB2BBIQGenerator : SacqBBIQGenerator
    {
        /// <summary>
        /// Every hardware field is null until Bind. The as casts there leave a field null when the
        /// named part is absent or of another type.
        /// </summary>
        private B2Receiver m_B2Receiver;
        private B2Trigger m_B2Trigger;
        private B2OverloadDetector m_B2OverloadDetector;
        private B2TriggerOutRouter m_B2TriggerOutRouter;
        private ReceiverFractionalTrigger m_B2FractionalTrigger;
        private HWCapabilitiesContainer m_HWCapabilitiesContainer;
        private SacqBBIQCapabilitiesContainer m_bbiqSacqCapability;
        /// <summary>
        /// Set by EarlyConfigure and read by every later stage. If a cast there fails, the field
        /// keeps its earlier value.
        /// </summary>
        private SacqBBIQConfig m_Config;
        private SacqBBIQResult m_Result;

        /// <summary>
        /// Only clears fields; the generator cannot work until Bind has run.
        /// </summary>
        public SacqB2BBIQGenerator()
        {
            m_B2Receiver = null;
            m_B2Trigger = null;

            m_Config = null;
            m_Result = null;
        }

        public override bool ValidHardware
        {
            get
            {
                // Reports false before Bind or when no trigger was found; otherwise the trigger's
                // own flag decides.
                bool isValid = false;
                if (m_B2Trigger != null)
                {
                    isValid = m_B2Trigger.ValidHardware;
                }
                return isValid;
            }
        }

        public override SacqBaseConfig CurrentConfig
        {
            get { return m_Config; }
        }
        public override SacqBaseResult CurrentResult
        {
            get { return m_Result; }
        }
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_B2Receiver = hwMgr.GetHardware("B2Receiver") as B2Receiver;
            m_B2Trigger = hwMgr.GetHardware("B2Trigger") as B2Trigger;
            m_B2TriggerOutRouter = hwMgr.GetHardware("B2TriggerOutRouter") as B2TriggerOutRouter;
            m_B2FractionalTrigger = hwMgr.GetHardware("B2FractionalTrigger") as ReceiverFractionalTrigger;
            m_B2OverloadDetector = hwMgr.GetHardware("B2OverloadDetector") as B2OverloadDetector;
            // Inherited bus control field, set here to the "ILBControl" part and used by
            // EarlyConfigure to sync I/O.
            m_BusCtrl = hwMgr.GetHardware("ILBControl") as ILBControl;
            m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            // A direct cast, unlike the as casts above, so a part of another type throws here
            // instead of leaving the field null.
            m_bbiqSacqCapability = (SacqBBIQCapabilitiesContainer)hwMgr.GetHardware("SacqBBIQCapabilitiesContainer");
        }

        public override void Init()
        {
            // Requires Bind to have found both the capabilities container and the BBIQ capability
            // object. The new container's fields are filled in below.
            DifCapabilitiesContainer newDataFormatCap = m_HWCapabilitiesContainer.GetNewDifCapabilityContainer();

            String[] supportedAcqRequests = { "BBIQ" };
            String[] supportedChanShapes = {"None",
                                            "RaisedCosine",
                                            "RootCosine",
                                            "ShortNyquist",
                                            "RootShortNyquist",
                                            "Gaussian",
                                            "Custom"};

            String[] supportedCaptureBitPacking = {"Pack32Bits",
                                                   "Pack64Bits"};

            newDataFormatCap.Name = "BBIQ";
            newDataFormatCap.MaxIQPoints = m_bbiqSacqCapability.MaxBlockSize;
            newDataFormatCap.MinIQPoints = 1;  // Skip "DC solution" code as it doesn't work well for SC requests when setting sample rate lower
            newDataFormatCap.MaxSampleRate = m_bbiqSacqCapability.MaxSampleRate; 
            newDataFormatCap.MinSampleRate = m_bbiqSacqCapability.MinSampleRate; 
            newDataFormatCap.SampleRateEnabled = true;
            newDataFormatCap.MinCenterFrequency = m_bbiqSacqCapability.MinCenterFrequency;
            newDataFormatCap.MaxCenterFrequency = m_bbiqSacqCapability.MaxCenterFrequency;
            newDataFormatCap.MinIFGain = m_HWCapabilitiesContainer.BBIQGainIMin;  
            newDataFormatCap.MaxIFGain = m_HWCapabilitiesContainer.BBIQGainIMax;
            newDataFormatCap.IFGainStep = m_HWCapabilitiesContainer.BBIQGainIMax;
            newDataFormatCap.IFGainMultiplier = m_HWCapabilitiesContainer.BBIQGainIMultiplier;
            newDataFormatCap.SupportedAcquisitionRequests = supportedAcqRequests;

            newDataFormatCap.MaxCaptureSamples = m_bbiqSacqCapability.MaxCaptureSamples;
            // The 32-bit packing limit is twice the normal maximum; a maximum of 1000 samples
            // allows 2000 with 32-bit packing.
            newDataFormatCap.MaxCaptureSamples32BitPacking = 2 * newDataFormatCap.MaxCaptureSamples;
            // The minimum is converted from uint to int for the container.
            newDataFormatCap.MinCaptureSamples = (int)m_bbiqSacqCapability.MinCaptureSamples;
            newDataFormatCap.CapturePlaybackSupported = m_bbiqSacqCapability.IsDeepCaptureSupported;
            newDataFormatCap.SupportedChannelFilterShapes = supportedChanShapes;
            newDataFormatCap.HardwareCorrectionsSupported = true;
            newDataFormatCap.SupportedCaptureBitPacking = supportedCaptureBitPacking;
            newDataFormatCap.ADCScaleBits = 16;

            // In simulation, the capture maximum is replaced after the normal values are set. The
            // 32-bit limit is then recomputed from it, giving 268435456.
            if (m_HWCapabilitiesContainer.SimulatedHardware)
            {
                newDataFormatCap.MaxCaptureSamples = 134217728; // 128M for sim checkout due to alloc issues
                newDataFormatCap.MaxCaptureSamples32BitPacking = 2 * newDataFormatCap.MaxCaptureSamples;
            }
        }

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            // Accepts only BBIQ requests; any other request type returns false.
            if (config.SacqReqType == SacqReqTypes.BBIQAcq)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the config and result for later stages. A failed cast returns false but still
        /// reaches the code below, which reads the trigger config of the config passed in.
        /// </summary>
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            // Reads config.TriggerConfig directly, so config must not be null even when a cast
            // fails.
            bool retVal = true;
            try
            {
                m_Config = (SacqBBIQConfig)config;
                m_Result = (SacqBBIQResult)result;
            }
            catch (InvalidCastException)
            {
                retVal = false;
            }
            if (m_B2Trigger != null)
            {
                // Only early shutdown if we are aborting
                if (config.TriggerConfig.TriggerHoldoff == 0 )
                {
                    m_B2Trigger.ShutdownTrigger(config.TriggerConfig);
                }
            }
            if (m_B2Receiver != null)
            {
                if (config.TriggerConfig.TriggerHoldoff == 0)
                {
                    // If we are at start of sweep or if are going to abort (holdoff ==0 )
                    m_B2Receiver.Stop();
                }
            }
            // Called on every EarlyConfigure when bus control is present, after any trigger
            // shutdown and receiver stop.
            if (m_BusCtrl != null)
            {
                m_BusCtrl.SyncIo();
            }


            return retVal;
        }


        /// <summary>
        /// Needs m_Config and m_Result from EarlyConfigure, and neither is checked for null. A
        /// failed check sets the result false, but the remaining steps still run; only receiver and
        /// trigger setup are skipped once the result is false.
        /// </summary>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            bool retVal = true;
            uint numAvailChannels;
            uint numConfigChannels;

            // Setup Dither
            if (m_Config.AdcDitherMode != ADCDitherMode.ENUM_UNDEF)  // Don't do undefined modes
            {
                bool dither;
                dither = ((m_Config.AdcDitherMode == ADCDitherMode.ON) ? true : false);
                if (m_B2Receiver != null)
                {
                    m_B2Receiver.Dither = dither;
                }
            }
            else
            {
                // An undefined dither mode leaves dither unchanged and fails the stage, which also
                // skips receiver and trigger setup below.
                retVal = false;
            }

            // Setup Sample rate and figure out acquired Acquired points / 32bitpacking
            numAvailChannels = (uint)m_Result.ReceiverChannelResultArray.Length;
            numConfigChannels = (uint)m_Config.ReceiverChannelConfigArray.Length;

            // More configured channels than result slots fails the stage, but the loop below still
            // fills the channels that both arrays share.
            if (numConfigChannels > numAvailChannels)
            {
                retVal = false;
            }

            if (m_B2Receiver != null)
            {
                // Example: 3 configured channels and 2 result slots fill channels 0 and 1 and fail
                // the stage. The sample rate is limited first, because the acquired points and the
                // packing choice are both derived from the limited rate.
                for (uint chan = 0; (chan < numConfigChannels) && (chan < numAvailChannels); chan++)
                {
                    m_Result.ReceiverChannelResultArray[chan].SampleRate = 
                        m_B2Receiver.LimitSampleRate(
                        m_Config.ReceiverChannelConfigArray[chan].SampleRate,
                        m_Config.AdcDirect);
                    m_Result.ReceiverChannelResultArray[chan].AcquiredPoints =
                        m_B2Receiver.LimitAcquiredPoints(m_Config.ReceiverChannelConfigArray[chan],
                        m_Result.ReceiverChannelResultArray[chan].SampleRate);
                    m_Result.ReceiverChannelResultArray[chan].BitPacking32Bits =
                        m_B2Receiver.BitPacking32Bits(m_Config.ReceiverChannelConfigArray[chan],
                        m_Result.ReceiverChannelResultArray[chan].SampleRate);
                }
            }

            if (retVal)
            {
                // Note that sample rate is limited further by SetupReceiver()
                if ((m_B2Receiver == null) || (!m_B2Receiver.SetupReceiver(m_Config)))
                {
                    return false;
                }
                // Trigger setup uses index 0 and runs only after receiver setup has succeeded.
                if ((m_B2Trigger == null) || (!m_B2Trigger.SetupTrigger(m_Config.TriggerConfig, 0, abortHandler)))
                {
                    return false;
                }
            }

            return retVal;
        }



        /// <summary>
        /// Needs the stored config plus a bound receiver and trigger. If any is missing, the
        /// trigger-config failure code is returned; a rejected receiver setup gives the
        /// spec-invalid code.
        /// </summary>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE retVal = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;

            if ((m_Config != null) && (m_B2Trigger != null) && (m_B2Receiver != null))
            {
                if (m_B2Receiver.ApplySetup(m_Config))
                {
                    // If the trigger source is not Toronado(trigger is not scaled),  
                    // the trigger config settings are ignored.
                    if (m_B2Trigger.ToronadoTriggerSource)
                    {
                        // Overwrites the stored config, so the scale and offset seen by later
                        // stages are 1.0 and 0.
                        m_Config.TriggerConfig.VideoScale = 1.0;
                        m_Config.TriggerConfig.VideoOffset = 0;
                    }

                    // The level stable delay is applied before the receiver starts, and OK is
                    // returned only after the start call.
                    m_B2Trigger.ApplyTriggerLevelStableDelay();

                    m_B2Receiver.Start();
                    retVal = SacqReturnCODE.sacqReturnOK;
                }
                else
                {
                    retVal = SacqReturnCODE.sacqReturnSPEC_INVALID;
                }
            }
            return retVal;
        }

        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            // Uses m_B2Trigger and m_Config without null checks, so Bind and EarlyConfigure must
            // have run first.
            if (m_B2Trigger.ArmTrigger(m_Config.TriggerConfig, 0, abortHandler))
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
            // The verify result is passed back unchanged; the router is told that measuring has
            // started only when the result is OK.
            SacqReturnCODE triggerseq = m_B2Trigger.VerifyTrigger(m_Config.TriggerConfig, 0, abortHandler);
            if (m_B2TriggerOutRouter != null)
            {
                if (triggerseq == SacqReturnCODE.sacqReturnOK) // Capture is armed?
                {
                    m_B2TriggerOutRouter.MeasuringStarted();
                }
            }
            return triggerseq;
        }



        /// <summary>
        /// Data Transfer End + B2 transfer code
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            // Returns true without doing anything when the config or result is missing.
            bool retValue = true;
            if ((m_Config != null) && (m_Result != null))
            {
                // Reads the receiver before any null check, so Bind must have found it.
                int availableChannels = m_B2Receiver.AvailableChannels;
                /* Get the number of channels we support */
                int resultChannels = m_Result.ReceiverChannelResultArray.Length;
                /* Get the number of channels that we acquired */
                int configChannels = m_Config.ReceiverChannelConfigArray.Length;

                // The config and result must each cover every available channel, and the config
                // may not have more channels than the result. With 2 available channels, 2
                // configured and 1 result slot fails, and so does 1 configured with 2 result
                // slots.
                if ((resultChannels < availableChannels) || (configChannels < availableChannels) || (configChannels > resultChannels))
                {
                    retValue = false;
                }

                // For each channel
                // Call B2Receiver.GetData

                if (retValue)
                {
                    for (int chan = 0; chan < availableChannels; chan++)
                    {
                        // Set it back to false, will be replaced by GetData if channel used

                        m_Result.ReceiverChannelResultArray[chan].OverLoadDetected = false;
                        // Disabled channels keep the cleared overload flag and are not read.
                        // Because of &=, one failing read makes the result false, but later
                        // channels are still read.
                        if ((m_B2Receiver != null) && m_B2Receiver.EnabledChannels[chan])
                        {
                            // Skip unused channels
                            retValue &= m_B2Receiver.GetData(chan, m_Result.ReceiverChannelResultArray[chan], abortHandler);
                        }
                    }

                    // Measuring stopped is signalled whenever the channel checks passed, whatever
                    // the GetData results were.
                    if (m_B2TriggerOutRouter != null)
                    {
                        m_B2TriggerOutRouter.MeasuringStopped();
                    }
                }
            }


            return retValue;
        }

        /// <summary>
        /// Report overload status and trigger interpolation time    
        /// </summary>
        /// <returns>Always True</returns>
        public override bool PostAcquire()
        {
            // The overload flags are ORed across every result channel, so one channel over range
            // marks the whole acquisition.
            if ((m_Config != null) && (m_Result != null))
            {
                bool overload = false;
                for (int chan = 0; chan < m_Result.ReceiverChannelResultArray.Length; chan++)
                {
                    overload = overload || m_Result.ReceiverChannelResultArray[chan].OverLoadDetected;
                    if (m_B2FractionalTrigger != null && !m_Config.AdcDirect)
                    {
                        // Converts the trigger alignment ratio, given in decimated clocks, to
                        // seconds by dividing by the channel's sample rate. A ratio of 0.25 at
                        // 100e6 samples per second gives 2.5e-9 s. Skipped for ADC direct capture.
                        m_Result.ReceiverChannelResultArray[chan].TriggerInterpolatorTimeInSecs = m_B2FractionalTrigger.GetTriggerAlignmentRatioForDecimatedClocks(chan) / m_Result.ReceiverChannelResultArray[chan].SampleRate;
                    }
                }

                if (m_B2OverloadDetector != null)
                {
                    // The combined flag goes to the detector, and the result takes the detector's
                    // AdcOverload value rather than the local flag.
                    m_B2OverloadDetector.ReportAdcOverloadStatus(overload);
                    m_Result.ADCOverRange = m_B2OverloadDetector.AdcOverload;
                }
            }         
            return true;
        }

        public override bool FinalPostProcess()
        {
            // All the work for getting the data out is done in AutoRetrieval()
            // Nothing to do here for B2
            return true;
        }

        /// <summary>
        ///  Allow certain actions after the final snapshot of data have been retrieved.
        ///  For example, stopping the receiver.
        /// </summary>
        /// <returns>redundant returns of true</returns>
        public override bool DoneWithHw()
        {
            // Nothing is stopped when no config is stored.
            bool retList = true;
            if (m_Config != null)
            {
                bool isDC = false;
                for (int idx = 0; idx < m_Config.ReceiverChannelConfigArray.Length; idx++)
                {
                    // Becomes true if any configured channel uses deep capture.
                    isDC = isDC || m_Config.ReceiverChannelConfigArray[idx].DeepCapture;
                }

                // With deep capture on any channel, the trigger and receiver are left as they are,
                // even when holdoff is zero.
                if (m_B2Trigger != null)
                {
                    // If we are aborting (holdoff == 0 )
                    if (m_Config.TriggerConfig.TriggerHoldoff == 0 && !isDC)
                    {
                        m_B2Trigger.ShutdownTrigger(m_Config.TriggerConfig);
                    }
                }
                if (m_B2Receiver != null)
                {
                    // If we are at start of sweep or we are aborting (holdoff == 0)
                    if (m_Config.TriggerConfig.TriggerHoldoff == 0 && !isDC)
                    {
                        m_B2Receiver.Stop();
                    }
                }
            }
            return retList;
        }

        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            // Fills only the passed-in result with the same limits LateConfigure applies, without
            // storing the config or result. If the counts differ or the receiver is not bound, the
            // result is left as it is and true is returned. Any exception, including a failed
            // cast, returns false.
            bool retList = true;

            try
            {
                SacqBBIQResult resultAsBBIQ = (SacqBBIQResult)result;
                SacqBBIQConfig configAsBBIQ = (SacqBBIQConfig)config;
                uint numChanResults = (uint)resultAsBBIQ.ReceiverChannelResultArray.Length;
                uint numChanConfigs = (uint)configAsBBIQ.ReceiverChannelConfigArray.Length;

                if ((numChanResults == numChanConfigs) && (m_B2Receiver != null))
                {
                    for (int chan = 0; chan < numChanConfigs; chan++)
                    {
                        resultAsBBIQ.ReceiverChannelResultArray[chan].SampleRate =
                            m_B2Receiver.LimitSampleRate(
                            configAsBBIQ.ReceiverChannelConfigArray[chan].SampleRate, configAsBBIQ.AdcDirect);
                        resultAsBBIQ.ReceiverChannelResultArray[chan].AcquiredPoints =
                            m_B2Receiver.LimitAcquiredPoints(configAsBBIQ.ReceiverChannelConfigArray[chan],
                            resultAsBBIQ.ReceiverChannelResultArray[chan].SampleRate);
                        resultAsBBIQ.ReceiverChannelResultArray[chan].BitPacking32Bits =
                            m_B2Receiver.BitPacking32Bits(configAsBBIQ.ReceiverChannelConfigArray[chan],
                            resultAsBBIQ.ReceiverChannelResultArray[chan].SampleRate);
                    }
                }
            }
            catch (Exception)
            {
                retList = false;
            }
            return retList;
        }

        public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
        {
            if (settings.Length == 0) // possible if HW cap table has been set to an unexpected value
            { 
                return;
            }
            // Requires a bound receiver; settings and results are passed through unchanged.
            m_B2Receiver.ReadData(settings, results);
        }

        /// <summary>
        ///   Wrapper for actual DataReadStart
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public override int StartDataOutput(int channel, int offset, int length)
        {
            // Returns the receiver's value as it is and needs Bind to have found the receiver.
            return m_B2Receiver.StartDataOutput(channel, offset, length);
        }

        /// <summary>
        /// Wrapper around actual DataReadTransfer
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="buffer"></param>
        /// <param name="length"></param>
        /// <param name="abortHandler"></param>
        public override void DataRead(int channel, double[] buffer, int length, AbortHandler abortHandler)
        {
            // Fills the caller's buffer through the receiver; the buffer length is not checked
            // here.
            m_B2Receiver.DataRead(channel, buffer, length, abortHandler);
        }

        /// <summary>
        /// Wrapper around actual DataReadTransfer
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="buffer"></param>
        /// <param name="length"></param>
        /// <param name="abortHandler"></param>
        public override void DataReadFloat(int channel, float[] buffer, int length, AbortHandler abortHandler)
        {
            // Same as DataRead but for a float buffer, again with no length check here.
            m_B2Receiver.DataReadFloat(channel, buffer, length, abortHandler);
        }
    }
}
