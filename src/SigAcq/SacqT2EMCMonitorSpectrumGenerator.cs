/*
 * Runs an EMC monitor-spectrum acquisition by adding meter and bar detector readout on top of the
 * IQ generator base class. SetConfig and SetResult store each request either as the EMC-specific
 * types or as plain IQ types, and the IQConfig and IQResult overrides hand the EMC objects to the
 * base whenever they are set. In a multi-pass acquisition, the receiver's EMC state is moved to
 * NEXT before each later pass, and NextConfigure and VerifyNextTrigger re-apply the config and
 * re-arm the trigger. AutoRetrieval reads and compensates the detector values, and DoneWithHw
 * returns the state to START.
 */
using System;
using Agilent.SAPhysics.Interfaces;
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class SacqT2EMCMonitorSpectrumGenerator : SacqT2IQGenerator
    {

        /// <summary>
        /// When non-null, this selects the EMC path in IQConfig, AutoRetrieval, ComputeSampleRate
        /// and SetupReceiver; SetConfig leaves it null for configs of any other type, so those
        /// requests fall back to the base m_IQConfig.
        /// </summary>
        private SacqEMCMonitorSpectrumConfig m_EMCMonitorSpectrumConfig = null;
        /// <summary>
        /// Holds the meter and bar arrays filled in AutoRetrieval; SetupReceiver and AutoRetrieval
        /// index it directly whenever the EMC config is set, so the two are expected to be assigned
        /// together.
        /// </summary>
        private SacqEMCMonitorSpectrumResult m_EMCMonitorSpectrumResult = null;

        protected override SacqIQConfig IQConfig
        {
            get
            {
                SacqIQConfig tmpIQConfig = null;
                // SetConfig writes m_IQConfig only when the cast to the EMC type fails, so
                // m_IQConfig can still hold an earlier request while the EMC config is active;
                // checking the EMC field first makes it win.
                if(null != m_EMCMonitorSpectrumConfig)
                {
                    tmpIQConfig = m_EMCMonitorSpectrumConfig;
                }
                else
                {
                    tmpIQConfig = m_IQConfig;
                }

                return tmpIQConfig;
            }
        }

        protected override SacqIQResult IQResult
        {
            get
            {
                SacqIQResult tmpIQResult = null;
                if (null != m_EMCMonitorSpectrumResult)
                {
                    tmpIQResult = m_EMCMonitorSpectrumResult;
                }
                else
                {
                    tmpIQResult = m_IQResult;
                }

                return tmpIQResult;
            }
        }

        public override void Init()
        {
            // Goes through this class's own AddSupportedRequest override, which registers the
            // request only when the required bandwidth options are installed.
            AddSupportedRequest("EMCMonitorSpectrum");

            //Set Max bandwidth flat bandwidth capabilities
            if (null != m_T2Receiver && null != m_T2Receiver.ReceiverApi)
            {
                // Each flat-bandwidth assignment has its own null guard, so a missing receiver or
                // compensator skips only its own setting.
                m_T2Receiver.ReceiverApi.FlatBandwidth = sm_MaxIFBW_DIF40;
            }

            if (null != m_DIF25RFtoIFCompensator)
            {
                m_DIF25RFtoIFCompensator.FlatBandwidth = sm_MaxIFBW_DIF25;
            }

            if (null != m_DIF40RFtoIFCompensator)
            {
                m_DIF40RFtoIFCompensator.FlatBandwidth = sm_MaxIFBW_DIF40;
            }
        }

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            // Only the EMC monitor-spectrum request type qualifies, and even then requests for the
            // plain DAQ or native IF types are declined; any other IF type is accepted.
            if ((SacqReqTypes.EMCMonitorSpectrumAcq == config.SacqReqType) 
                && (IFTypes.sacqDAQ != config.IFType) 
                && (IFTypes.sacqNative != config.IFType))
            {
                return true;
            }
            return false;
        }

        public override SacqReturnCODE SetupTrigger(Agilent.Physics.AbortHandler abortHandler)
        {
            // The base trigger setup runs first, and its return code is what the caller sees; the
            // detector gain is applied afterwards without affecting that code. VerifyNextTrigger
            // calls this again on every later pass, so the gain is re-applied each time.
            SacqReturnCODE trigRetCode = base.SetupTrigger(abortHandler);
            m_T2Receiver.SetDetectorGain(m_RxGainCompensation);
            return trigRetCode;
        }

        public override bool PreAlign(Agilent.Physics.AbortHandler abortHandler)
        {
            bool bReturn = true;

            // Gain errors are fetched only when corrections are enabled and an IF-bandwidth
            // alignment exists; for the second-IF DAQ type nothing is fetched and the method still
            // returns true.
            if(IQConfig.UseCorrections && m_IfBwAlignment != null)
            {
                try
                {
                    if (IFTypes.sacqDAQSecondIF != IQConfig.IFType)
                    {
                        m_AmpErrorsIfbwGain = m_IfBwAlignment.getGainError(this, abortHandler, true);
                    }
                }
                catch (Exception)
                {
                    // An exception from the gain-error query is reported as false, and
                    // m_AmpErrorsIfbwGain keeps whatever value it held before.
                    bReturn = false;
                }
            }

            return bReturn;
        }

        public override bool AutoRetrieval(Agilent.Physics.AbortHandler abortHandler)
        {
            // EMC readout happens only after the base retrieval succeeds; when no EMC config is
            // set, the base result is returned unchanged.
            bool bReturn = base.AutoRetrieval(abortHandler);
            if (true == bReturn && null != m_T2Receiver && null != m_EMCMonitorSpectrumConfig)
            {
                // NumDetectors is the count of meaningful slots; the slots from here to the end of
                // both arrays are cleared at the end of this method.
                int displayPoints = m_EMCMonitorSpectrumConfig.NumDetectors;
                // Set center frequency first
                m_T2Receiver.ReceiverApi.ReceiverApi.EMC.SetCenterFrequency(m_EMCMonitorSpectrumConfig.CenterFrequency);
                // Get Meter/Bar readings
                bool meterAvailable = m_T2Receiver.ReceiverApi.ReceiverApi.GetEMCMeterReadings(m_EMCMonitorSpectrumResult.MeterReadings.Length, 
                    m_EMCMonitorSpectrumResult.MeterReadings, 
                    m_EMCMonitorSpectrumConfig.RBW);

                // MeterUpdated reports only whether the meter read succeeded; bar availability
                // stays local and only gates the bar corrections and conversions below.
                m_EMCMonitorSpectrumResult.MeterUpdated = meterAvailable;

                bool barAvailable = m_T2Receiver.ReceiverApi.ReceiverApi.GetEMCBarReadings(m_EMCMonitorSpectrumResult.BarReadings.Length, 
                    m_EMCMonitorSpectrumResult.BarReadings, 
                    m_EMCMonitorSpectrumConfig.RBW);

                // The indices stay at -1 unless CISPR compensation is needed, and the range checks
                // below accept only 0 to 3, so an unset or out-of-range index disables the pairing
                // that uses it.
                int qpdIndex = -1;
                int rmsAvgIndex = -1;
                int emiAvgIndex = -1;

                if (m_T2Receiver.ReceiverApi.ReceiverApi.EMC.IsCISPRComopensationNeeded)
                {
                    qpdIndex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationQPDIndex;
                    rmsAvgIndex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationRMSAvgIndex;
                    emiAvgIndex = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.CISPRCompensationEMIAvgIndex;

                    // we skip the last one because it is always peak when in auto detector condition
                    for (int j = 0; j < m_EMCMonitorSpectrumResult.MeterReadings.Length - 1; ++j)
                    {
                        if (m_T2Receiver.ReceiverApi.ReceiverApi.EMC.GetDetectorPeakCompensation(j))
                        {
                            // When both the QPD/RMS-average and the QPD/EMI-average index pairs
                            // are valid, the RMS-average pairing is used; the EMI-average pairing
                            // is only the fallback.
                            if (qpdIndex >= 0 && qpdIndex <= 3 && rmsAvgIndex >= 0 && rmsAvgIndex <= 3)
                            {
                                if (meterAvailable)
                                {
                                    // Readings are overwritten in place in ascending index order.
                                    // If the QPD or average slot has a lower index than j and was
                                    // compensated earlier in this loop, its already-compensated
                                    // value is the one passed in here.
                                    m_EMCMonitorSpectrumResult.MeterReadings[j] = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandRMSAvg(m_EMCMonitorSpectrumResult.MeterReadings[j],
                                        m_EMCMonitorSpectrumResult.MeterReadings[qpdIndex],
                                        m_EMCMonitorSpectrumResult.MeterReadings[rmsAvgIndex],
                                        false);
                                }

                                if (barAvailable)
                                {
                                    m_EMCMonitorSpectrumResult.BarReadings[j] = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandRMSAvg(m_EMCMonitorSpectrumResult.BarReadings[j],
                                        m_EMCMonitorSpectrumResult.BarReadings[qpdIndex],
                                        m_EMCMonitorSpectrumResult.BarReadings[rmsAvgIndex],
                                        false);
                                }
                            }
                            else if (qpdIndex >= 0 && qpdIndex <= 3 && emiAvgIndex >= 0 && emiAvgIndex <= 3)
                            {
                                if (meterAvailable)
                                {
                                    m_EMCMonitorSpectrumResult.MeterReadings[j] = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandEMIAvg(m_EMCMonitorSpectrumResult.MeterReadings[j],
                                        m_EMCMonitorSpectrumResult.MeterReadings[qpdIndex],
                                        m_EMCMonitorSpectrumResult.MeterReadings[emiAvgIndex],
                                        false);
                                }

                                if (barAvailable)
                                {
                                    m_EMCMonitorSpectrumResult.BarReadings[j] = m_T2Receiver.ReceiverApi.ReceiverApi.EMC.PeakCompensationQPDandEMIAvg(m_EMCMonitorSpectrumResult.BarReadings[j],
                                        m_EMCMonitorSpectrumResult.BarReadings[qpdIndex],
                                        m_EMCMonitorSpectrumResult.BarReadings[emiAvgIndex],
                                        false);
                                }
                            }
                        }
                    }

                }
                // Peak Average Voltage compensation for Average bin card measurements
                if (barAvailable == true)
                {
                    // Only bar readings are converted for EMI-average detectors; the meter
                    // readings for the same slots stay as read. DetectionModes is indexed up to
                    // NumDetectors, so it needs at least that many entries.
                    for(int j = 0; j < displayPoints; ++j)
                    {
                        if(m_EMCMonitorSpectrumConfig.DetectionModes[j] == Agilent.Physics.EMIDetector.sacqEMC_Average_EMI)
                        {
                            m_EMCMonitorSpectrumResult.BarReadings[j] = m_EMCMonitorSpectrumResult.VoltAvgDetAverage(m_EMCMonitorSpectrumResult.BarReadings[j]);
                        }       
                    }
                }

                // Trim the data buffer
                for(int modTemp = displayPoints; modTemp < m_EMCMonitorSpectrumResult.MeterReadings.Length; ++modTemp)
                {
                    // For example, with NumDetectors of 3 and meter arrays of length 5, slots 3
                    // and 4 of both arrays are set to MinValue. BarReadings is indexed with the
                    // meter length, so it must be at least as long.
                    m_EMCMonitorSpectrumResult.MeterReadings[modTemp] = m_EMCMonitorSpectrumResult.MinValue;
                    m_EMCMonitorSpectrumResult.BarReadings[modTemp] = m_EMCMonitorSpectrumResult.MinValue;
                }
            }
            return bReturn;
        }

        public override bool NextConfigureBeforeSignalPathSetup(SacqBaseConfig config, int loopCount)
        {
            // Returns false without touching the EMC state when no receiver API is available.
            bool bReturn = false;
            if (null != m_T2Receiver && null != m_T2Receiver.ReceiverApi)
            {
                // The NEXT state set here pairs with DoneWithHw, which puts the state back to
                // START once the hardware is released.
                bReturn = true;
                // Update EMC state to next detectors 
                m_T2Receiver.ReceiverApi.ReceiverApi.EMC.EMCCurrentState = Agilent.CommonBaseband.HWControl.EMC.EMCState.NEXT;
                // Pause at beginning of STFFT processing
                m_T2Receiver.ReceiverApi.ReceiverApi.EMCPauseSTFFTEngine(m_T2Receiver.ReceiverApi.ReceiverApi.EMC, false, 0);

            }
            return bReturn;
        }

        public override bool NextConfigure(SacqBaseConfig config, SacqBaseResult result, int loopCount)
        {
            bool bReturn = true;

            // On pass 0 the config applied by the initial setup is kept. From pass 1 on, each new
            // config replaces it, which also switches between the EMC and plain IQ paths depending
            // on its type.
            try
            {
                // No need to call SetConfig(config) twice on this
                if (0 < loopCount)
                {
                    SetConfig(config);
                }
            }
            catch (InvalidCastException)
            {
                bReturn = false;
            }

            return bReturn;
        }

        public override SacqReturnCODE VerifyNextTrigger(Agilent.Physics.AbortHandler abortHandler, int loopCount)
        {
            SacqReturnCODE trigRetCode = SacqReturnCODE.sacqReturnOK;
            // Pass 0 only verifies the trigger already armed by the first-pass setup. Later passes
            // rebuild the trigger in the order shutdown, optional LateConfigure, setup, arm and
            // verify, and only the final verify result is returned.
            if (0 == loopCount)
            {
                trigRetCode = VerifyTrigger(abortHandler);
            }
            else
            {
                if (null != m_FeldsparT2Trigger)
                {
                    m_FeldsparT2Trigger.ShutdownTrigger(IQConfig.TriggerConfig, false);
                }

                if (null != m_EMCMonitorSpectrumConfig && m_EMCMonitorSpectrumConfig.SetupHardwareInNextConfigure)
                {
                    // Hardware is reconfigured between passes only when the EMC config asks for
                    // it; plain IQ configs never take this step.
                    LateConfigure(abortHandler);
                }

                SetupTrigger(abortHandler);

                ArmTrigger(abortHandler);
                trigRetCode = VerifyTrigger(abortHandler);
            }
            return trigRetCode;
        }

        public override bool DoneWithHw()
        {
            bool bReturn = false;
            if (null != m_T2Receiver && null != m_T2Receiver.ReceiverApi)
            {
                // Resets the NEXT state used between passes; when no receiver API exists, it
                // returns false and leaves the state alone.
                bReturn = true;
                // Update EMC state to START
                m_T2Receiver.ReceiverApi.ReceiverApi.EMC.EMCCurrentState = Agilent.CommonBaseband.HWControl.EMC.EMCState.START;
            }
            return bReturn;
        }

        // Protected methods

        //config, sets nulls
        protected override void SetConfig(SacqBaseConfig configIn)
        {
            // A config of another type leaves the EMC field null and is stored as an IQ config,
            // which may itself be null; an EMC config leaves m_IQConfig untouched.
            m_EMCMonitorSpectrumConfig = configIn as SacqEMCMonitorSpectrumConfig;
            if (null == m_EMCMonitorSpectrumConfig)
            {
                m_IQConfig = configIn as SacqIQConfig;
            }
        }

        //result, sets nulls
        protected override void SetResult(SacqBaseResult resultIn)
        {
            // Mirrors SetConfig: an EMC result is kept in its own field, and anything else goes to
            // m_IQResult, which the IQResult getter uses only while the EMC field is null.
            m_EMCMonitorSpectrumResult = resultIn as SacqEMCMonitorSpectrumResult;
            if (null == m_EMCMonitorSpectrumResult)
            {
                m_IQResult = resultIn as SacqIQResult;
            }
        }        

        protected override double ComputeSampleRate(SacqIQConfig config)
        {
            SacqEMCMonitorSpectrumConfig emcMonitorSpectrumConfig = config as SacqEMCMonitorSpectrumConfig;

            // If EMCMonitorSpectrumConfig does not apply do default behavior.
            if (null == emcMonitorSpectrumConfig)
            {
                return base.ComputeSampleRate(config);
            }

            // The rate is the FFT size times the bin width. For example, FFTSize 1024, RBW 9000
            // and NumberOfBinsPerRBW 4 give a bin width of 2250 and a raw rate of 2,304,000 before
            // clamping.
            double return_sampleRate = emcMonitorSpectrumConfig.FFTSize;
            // don't compute rate if no resolution bandwidth.
            double minBW = emcMonitorSpectrumConfig.RBW / emcMonitorSpectrumConfig.NumberOfBinsPerRBW;
            // With a zero bin width the rate stays at the bare FFT size instead of becoming zero,
            // and it still goes through the clamp below.
            if (0 != minBW)
            {
                return_sampleRate *= minBW;
            }

            // The limits come from the second-IF DAQ type, whatever IF type the config carries.
            double min_sample_rate = GetMinimumSampleRate(IFTypes.sacqDAQSecondIF);
            double max_sample_rate = GetMaximumSampleRate(IFTypes.sacqDAQSecondIF);

            // Dont allow 0
            if (0 == return_sampleRate)
            {
                // Reached when FFTSize is zero, because a zero bin width skips the multiplication
                // above.
                return_sampleRate = min_sample_rate;
            }

            if (return_sampleRate > max_sample_rate)
            {
                return_sampleRate = max_sample_rate;
            }
            else if (return_sampleRate < min_sample_rate)
            {
                return_sampleRate = min_sample_rate;
            }

            return return_sampleRate;
        }

        protected override bool SetupReceiver(SacqIQConfig iqConfig, SacqIQResult iqResult)
        {
            bool bReturn = true;
            SacqReceiverConfig receiverConfig = PrepareReceiver(iqConfig);
            // Returns false without setting up anything when PrepareReceiver yields no config or
            // no receiver is attached.
            if (null != receiverConfig && null != m_T2Receiver)
            {
                receiverConfig.SynchUpReceiver = false; // no need to synch receiver first, since the accumulate pipeline is bypassed in EMC measurements.
                if (null != m_EMCMonitorSpectrumConfig)
                {
                    receiverConfig.RequestType = m_EMCMonitorSpectrumConfig.SacqReqType;
                    bReturn = m_T2Receiver.SetupReceiver(receiverConfig,m_EMCMonitorSpectrumConfig);
                    // Meter Readings need to be reset when switching measurement. 
                    for (int modCount = 0; modCount < m_EMCMonitorSpectrumConfig.NumDetectors; ++modCount)
                    {
                        // Only the first NumDetectors meter slots are cleared here; the slots
                        // beyond them are cleared at the end of AutoRetrieval.
                        m_EMCMonitorSpectrumResult.MeterReadings[modCount] = m_EMCMonitorSpectrumResult.MinValue;
                    }
                    // Averaging restarts from zero on every receiver setup.
                    m_EMCMonitorSpectrumResult.CurrAvgCount = 0;
                    m_EMCMonitorSpectrumResult.CurrAvgIndex = 0;
                    // The maximum average count depends on the detector output sample rate: 2 at
                    // or below 160, otherwise 16.
                    if (m_T2Receiver.ReceiverApi.ReceiverApi.EMC.StandardDetectorOutSampleRate <= 160)
                    {
                        m_EMCMonitorSpectrumResult.MaxAvgCount = 2;
                    }
                    else
                    {
                        m_EMCMonitorSpectrumResult.MaxAvgCount = 16;
                    }
                }
                else
                {
                    bReturn = m_T2Receiver.SetupReceiver(receiverConfig);
                }

                // Bit packing is set on both the EMC and the plain IQ paths, using the same
                // receiver config.
                iqResult.BitPacking32Bits = m_T2Receiver.BitPacking32Bits(receiverConfig, 0);
            }
            else
            {
                bReturn = false;
            }

            return bReturn;
        }

        protected override void AddSupportedRequest(string request)
        {
            // Does not call the base version: a request is registered only when a capabilities
            // manager exists and either the B40 or the DP2 option is installed; otherwise nothing
            // is registered.
            PathModelOptions myPathModelOptions = PathModelOptions.Instance;

            if (null != m_DifCapabilitiesManager)
            {
                bool bHaveOptions = false;
                if (null != myPathModelOptions)
                {
                    bHaveOptions = myPathModelOptions.IsOption("B40") || myPathModelOptions.IsOption("DP2"); 
                }

                if (true == bHaveOptions)
                {
                    // BandwidthOption is set only in this branch, so without the options it keeps
                    // its earlier value.
                    BandwidthOption = DifCapabilitiesManager.BandwidthOptions.B40;
                    m_DifCapabilitiesManager.AddSupportedRequest("DIF40", IFTypes.sacqDAQSecondIF, BandwidthOption, request);
                }
            }
        }
    }
}
