using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Agilent.SAPhysics.Interfaces12;
using Agilent.SAPhysics.DSPSignal;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Timing;

// Digital Data Flow For Millimeter
// Data from digitiser 1 is routed to the I & Q channels.
// Data from digitiser 2 is routed to the D & Z channels.
// Currently these are joined at the dec-by-two stage.

namespace HADS.SigAcq
{
    public class FeldsparWBDIFDualIQGenerator : SacqIQGenerator
    {
        //Resources & Settings ---------------------------------------------------------------------------
        protected double[] m_RxGainCompensation;
        protected HWCapabilitiesContainer m_HWCapabilitiesContainer;
        protected T2DigitalIf m_T2DigitalIf;
        protected Aif255DBFSDetector m_DBFSDetector;
        protected Aif255NCOControl m_LowNcoControl;
        protected Aif255NCOControl m_HighNcoControl;
        protected FeldsparWBDIFOverloadDetector m_OverloadDetector;
        protected List<FeldsparWBDIFReceiver> m_FeldsparWBDIFReceiver;
        protected FeldsparWBDIFTrigger m_FeldsparWBDIFTrigger;
        protected DifCapabilitiesManagerFeldsparWBDIF m_DifCapabilitiesManager;
        private List<ReceiverFractionalTrigger> m_FeldsparWBDIFFractionalTrigger;
        private SystemDelayCompensator m_SystemDelayCompensator;
        private List<TriggerOutRouter> m_TrigOutRouter;
        private FeldsparWBDIFDualIQCompensator m_DualCompensator;
        private FeldsparWBDIFIfFreqRespCompensator m_feldsparWBDIFIfFreqRespCompensator;
        private FeldsparWBDIFExtendedIfFreqRespCompensator m_feldsparWBDIFExtendedIfFreqRespCompensator;
        private FeldsparChirpIfFreqRespCompensator m_FeldsparWBDIFChirpIfFreqRespCompensator;
        private FeldsparChirpIfFreqRespCompensator m_FeldsparWBDIFDualChirpIfFreqRespCompensator;
        private FeldsparWBDIFAdcScaleCompensator m_feldsparWBDIFAdcScaleCompensator;
        private HardbopControl m_hardbopControl;

        //Variables --------------------------------------------------------------------------------------
        private SacqIQConfig m_IQConfig;
        private SacqIQResult m_IQResult;
        private DualDeepCaptureInfo m_CaptureInfo;
        private const int sm_StitchingDelay = -0x80;
        private DateTime m_ReceiverStartTime;
        private FeldsparWBDIFDualIFCompensatorLOAlignInfo m_LOAlignment;

        //Properties ---------------------------------------------------------------------------------------------
        public override bool ValidHardware
        {
            get
            {
                if (m_FeldsparWBDIFReceiver == null || m_FeldsparWBDIFReceiver.Count != 2)
                    return false;
                for (int iRcvr = 0; iRcvr < m_FeldsparWBDIFReceiver.Count; iRcvr++)
                {
                    if (!m_FeldsparWBDIFReceiver[iRcvr].ValidHardware)
                        return false;
                }

                return true;
            }
        }

        public override DeepCaptureInfo CurrentCaptureInfo
        {
            get
            {
                if (m_FeldsparWBDIFReceiver == null)
                    return null;
                m_CaptureInfo.CaptureInfos.Clear();
                for (int iRcvr = 0; iRcvr < m_FeldsparWBDIFReceiver.Count; iRcvr++)
                {
                    m_CaptureInfo.CaptureInfos.Add(m_FeldsparWBDIFReceiver[iRcvr].CurrentCaptureInfo);
                }
                m_CaptureInfo.Generator = this;
                m_CaptureInfo.IsDualAcquisition = true;
                return m_CaptureInfo;
            }
        }

        protected virtual SacqIQConfig IQConfig
        {
            get
            {
                return m_IQConfig;
            }
        }

        protected virtual SacqIQResult IQResult
        {
            get
            {
                return m_IQResult;
            }
        }

        // Interface Methods ------------------------------------------------------------------------------------
        public override void Bind(HardwareManager hwMgr)
        {
            //begin CODD guarded section == DO NOT EDIT BELOW THIS LINE ==
            base.Bind(hwMgr);
            //== DO NOT EDIT ABOVE THIS LINE ==

            //other binds
            ReBind(hwMgr);

            m_HWCapabilitiesContainer = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            m_DifCapabilitiesManager = hwMgr.GetHardware("DifCapabilitiesManagerFeldsparWBDIF") as DifCapabilitiesManagerFeldsparWBDIF;
            m_hardbopControl = hwMgr.GetHardware("FeldsparWBDIFHardbopControl") as HardbopControl;
            m_T2DigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as T2DigitalIf;
            m_SystemDelayCompensator = hwMgr.GetHardware("SystemDelayCompensator") as SystemDelayCompensator;
            m_DBFSDetector = hwMgr.GetHardware("Aif255DBFSDetector") as Aif255DBFSDetector;
            m_OverloadDetector = hwMgr.GetHardware("FeldsparWBDIFOverloadDetector") as FeldsparWBDIFOverloadDetector;
            m_DualCompensator = hwMgr.GetHardware("WBDIFDualIQCompensator") as FeldsparWBDIFDualIQCompensator;
            m_LowNcoControl = hwMgr.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
            m_HighNcoControl = hwMgr.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;
            m_feldsparWBDIFIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFIfFreqRespCompensator") as FeldsparWBDIFIfFreqRespCompensator;
            m_feldsparWBDIFExtendedIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFExtendedIfFreqRespCompensator") as FeldsparWBDIFExtendedIfFreqRespCompensator;
            m_FeldsparWBDIFChirpIfFreqRespCompensator = hwMgr.GetHardware("FeldsparWBDIFChirpIfFreqRespCompensator") as FeldsparChirpIfFreqRespCompensator;
            m_FeldsparWBDIFDualChirpIfFreqRespCompensator = hwMgr.GetHardware("FeldsparDualWBDIFChirpIfFreqRespCompensator") as FeldsparChirpIfFreqRespCompensator;
            m_feldsparWBDIFAdcScaleCompensator = hwMgr.GetHardware("FeldsparWBDIFAdcScaleCompensator") as FeldsparWBDIFAdcScaleCompensator;
            m_LOAlignment = new FeldsparWBDIFDualIFCompensatorLOAlignInfo();
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            m_FeldsparWBDIFReceiver = hwMgr.GetHardwareList<FeldsparWBDIFReceiver>("FeldsparWBDIFReceiver");
            m_FeldsparWBDIFFractionalTrigger = hwMgr.GetHardwareList<ReceiverFractionalTrigger>("WBDIFFractionalTrigger");
            m_TrigOutRouter = hwMgr.GetHardwareList<TriggerOutRouter>("FeldsparWBDIFTriggerOutRouter");
            m_FeldsparWBDIFTrigger = hwMgr.GetHardware("FeldsparWBDIFDualTrigger") as FeldsparWBDIFTrigger;
            m_FeldsparWBDIFReceiver.Reverse();
            m_FeldsparWBDIFFractionalTrigger.Reverse();
            m_TrigOutRouter.Reverse();

            return false;
        }

        public override void Init()
        {
            m_RxGainCompensation = new double[m_FeldsparWBDIFReceiver.Count];
            m_DifCapabilitiesManager.SetDoubler();
            if (m_FeldsparWBDIFReceiver != null)
            {
                for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                    if (m_FeldsparWBDIFReceiver[i].ReceiverApi != null)
                    {
                        m_FeldsparWBDIFReceiver[i].ReceiverApi.FlatBandwidth = 255.0E6;
                    }
                }
            }
        }

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            if ((config.SacqReqType == SacqReqTypes.IQAcq && config.IFType == IFTypes.Millimeter) ||
                (config.SacqReqType == SacqReqTypes.ChirpCalAlignmentAcq && config.IFType == IFTypes.Millimeter) ||
                (config.SacqReqType == SacqReqTypes.RepeatedIQAcq && config.IFType == IFTypes.Millimeter))
            {
                return true;
            }
            return false;
        }

        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            //Get local variables for incoming data
            SacqIQResult r = (SacqIQResult)result;
            SacqIQConfig c = (SacqIQConfig)config;

            // Do the following for IFType is Millimeter Only
            r.ActualIFBW = LimitIFBw(config.IfBw);
            r.ActualIFType = IFTypes.Millimeter;
            r.ActualVideoDecimation = 1;
            c.IfBw = r.ActualIFBW; // set config ifBW same as actual if BW
            c.SampleTime = LimitSampleTime(c.SampleTime);
            c.DualIFSetting = AIFSignalRouteConfig.DualIFConfiguration.Dual;
            r.DualIFSetting = AIFSignalRouteConfig.DualIFConfiguration.Dual;
            m_FeldsparWBDIFReceiver[0].PreviewSetupReceiver(c, r);

            // Figure out how much data we can capture - both this & MaxCaptureSamples32BitPacking are per-channel
            DifCapabilitiesContainer dcc = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.Millimeter));
            if (dcc != null)
            {
                if (r.BitPacking32Bits)
                {
                    r.ActualMaxCaptureSamples = dcc.MaxCaptureSamples32BitPacking;
                }
                else
                {
                    r.ActualMaxCaptureSamples = dcc.MaxCaptureSamples;
                }
            }

            return true;
        }


        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            Boolean status = true;
            try
            {
                SetConfig(config);
                SetResult(result);
            }
            catch (InvalidCastException)
            {
                status = false;
            }

            if (m_FeldsparWBDIFTrigger != null)
            {
                // Call trigger shutdown in case we were running a lock trigger and are not doing another DIGRF LOCK sweep
                m_FeldsparWBDIFTrigger.ShutdownTrigger(config.TriggerConfig);
            }

            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
            {
                m_hardbopControl.RestoreState(m_FeldsparWBDIFReceiver[i].ReceiverApi);
            }
            
            return status;
        }

        public override bool LateConfigure(AbortHandler abortHandler)
        {
            if (m_FeldsparWBDIFReceiver == null)
                return false;

            if (!SetupReceiver(abortHandler))
                return false;

            HadsHardwareSettling.Instance.RBWSettlingTimeSec = 0;

            m_T2DigitalIf.CurrentAcquisitionType = IQConfig.SacqReqType;
            IQResult.ActualSamplePeriod = 1 / (2.0 * m_FeldsparWBDIFReceiver[0].ReceiverApi.GetSampleRate(0));
            IQResult.ActualIFBW = IQConfig.IfBw;
            IQResult.ActualIFType = IFTypes.Millimeter;

            if (IQConfig.TriggerConfig.TriggerType == TriggerSource.Period && IQConfig.SacqReqType != SacqReqTypes.RealTimeSAAcq)
            {
                // Enable pulsing for chirps if requested
                var triggerConfig = new ToronadoTrigger.TimingConfig();

                double captureTime = IQConfig.AcquisitionPoints;

                triggerConfig.CompLeadDelay = (UInt32)IQConfig.CompLeadDelayForChirp;
                triggerConfig.CompLagDelay = (UInt32)IQConfig.CompLagDelayForChirp;
                triggerConfig.SweepLength = (UInt64)((captureTime + 1024) * IQResult.ActualSamplePeriod * ToronadoDigitalIf.SampleClockRate) + 30;
                m_FeldsparWBDIFTrigger.SetupTiming(triggerConfig);

            }

            if (m_FeldsparWBDIFFractionalTrigger != null)
            {
                // Enable pulse stretching for I&Q acqs - comps need to disable
                m_FeldsparWBDIFFractionalTrigger[1].SetupPulseStretcherForMeas(true);
            }


            if (IQConfig.IsFirstAcquisition)
            {
                m_LOAlignment.previousTriggerTime.triggerTime = 0;
                m_LOAlignment.FreezeLoAlign = false;
            }

            return true;
        }

        public override bool PreAlign(AbortHandler abortHandler)
        {
            // Disable compensation states, so we don't carry them around
            if (m_feldsparWBDIFIfFreqRespCompensator != null)
            {
                m_feldsparWBDIFIfFreqRespCompensator.CurrentState = -1;
            }
            if (m_feldsparWBDIFExtendedIfFreqRespCompensator != null)
            {
                m_feldsparWBDIFExtendedIfFreqRespCompensator.CurrentState = -1;
            }
            if (m_FeldsparWBDIFChirpIfFreqRespCompensator != null)
            {
                m_FeldsparWBDIFChirpIfFreqRespCompensator.CurrentState = -1;
            }

            if (m_FeldsparWBDIFDualChirpIfFreqRespCompensator != null)
            {
                m_FeldsparWBDIFDualChirpIfFreqRespCompensator.DoFreqRespCompensation(!IQConfig.SpectralInversion);
            }

            return true;
        }

        //Setup digIf for particular sweep
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE retCode = SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;
            int whichSweep = 0;
            if ((IQConfig != null) && (m_FeldsparWBDIFTrigger != null))
            {
                // for some reason, if this is at the end it messes up the feldspardual compensations
                FinishTriggerSetup(abortHandler);

                if (m_FeldsparWBDIFTrigger.SetupTrigger(IQConfig.TriggerConfig, whichSweep, abortHandler) == true)
                {
                    retCode = m_FeldsparWBDIFTrigger.WaitForSettled(IQConfig.TriggerConfig, abortHandler, -1);

                    if (retCode != SacqReturnCODE.sacqReturnOK)
                        return retCode;

                    SacqReturnCODE startRetCode = SacqReturnCODE.sacqReturnOK;
                    Parallel.For(0, m_FeldsparWBDIFReceiver.Count, (rcvrIndex) =>
                    {
                        using (var parallelAbortHandler = new ParallelAbortHandler(abortHandler))
                        {
                            var tmpStartRc = StartReceiver(parallelAbortHandler, rcvrIndex);
                            if (tmpStartRc != SacqReturnCODE.sacqReturnOK)
                                startRetCode = tmpStartRc;
                        }
                    });
                    retCode = startRetCode;

                    m_ReceiverStartTime = DateTime.Now;

                    if (m_DualCompensator.SyncLO)
                    {
                        //Force both LO NCOs to start up at the same exact time
                        m_LowNcoControl.Restart();
                    }
                }
            }
            return retCode;
        }

        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            var rc = SacqReturnCODE.sacqReturnOK;
            int whichSweep = 0;
            if (m_FeldsparWBDIFTrigger.ArmTrigger(IQConfig.TriggerConfig, whichSweep, abortHandler) == false)
                rc = SacqReturnCODE.sacqReturnFAILURE;
            return rc;
        }

        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            var rc = SacqReturnCODE.sacqReturnOK;
            int whichSweep = 0;
            SacqReturnCODE trigRc = m_FeldsparWBDIFTrigger.VerifyTrigger(IQConfig.TriggerConfig, whichSweep, abortHandler);
            if (trigRc != SacqReturnCODE.sacqReturnOK)
                rc = trigRc;

            if (m_DBFSDetector != null)
            {
                double dbfs = m_DBFSDetector.DBFS;
            }

            if (rc == SacqReturnCODE.sacqReturnOK && m_TrigOutRouter != null)
            {
                for (int i = 0; i < m_TrigOutRouter.Count; i++)
                {
                    m_TrigOutRouter[i].MeasuringStarted();
                }
            }
            return rc;
        }


        //Retrieve data from digitiser
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            //Our return code 
            bool status = true;

            long[] sampleOffsets = new long[2];
            bool anyOverRange = false;
            int[] packingDelays = null;
            long[] acquiredPoints = new long[m_FeldsparWBDIFReceiver.Count];
            // Confirm the integrity of our resource and setting pointers
            if (IQConfig != null && IQResult != null && m_FeldsparWBDIFReceiver != null)
            {
                m_CaptureInfo = new DualDeepCaptureInfo();
                
                IMergedDataBuffer sigBuffer = IQResult.Signal.Data as IMergedDataBuffer;

                TimeSpan triggerLapseTime = DateTime.Now - m_ReceiverStartTime;

                double sampleRate = m_FeldsparWBDIFReceiver[0].ReceiverApi.GetSampleRate(0);

                if (m_FeldsparWBDIFReceiver[0].ReceiverApi.ReceiverApi.Channels[0].DataSampleSize == ReceiverChannel.DataSizes._18_Bit)
                {
                    // 18bit sampling has delay used for packing that needs to be taken into account
                    packingDelays = new int[2];
                }

                try
                {

                    Parallel.For(0, m_FeldsparWBDIFReceiver.Count, (Circuit) =>
                    {
                        if (sigBuffer != null)
                        {
                            sigBuffer.ActiveBuffer = (uint)Circuit + 1;
                            sigBuffer.ThreadBuffer = Circuit + 1;
                        }

                        using (var parallelAbortHandler = new ParallelAbortHandler(abortHandler))
                        {
                            if (!m_FeldsparWBDIFReceiver[Circuit].GetData(0, IQResult, m_RxGainCompensation[Circuit], parallelAbortHandler))
                                status = false;
                        }

                        m_TrigOutRouter[Circuit].MeasuringStopped();

                        sampleOffsets[Circuit] = (long)m_FeldsparWBDIFReceiver[Circuit].ReceiverApi.ReceiverApi.RxFpga.Meas0SampCnt.Read();
                        if (m_FeldsparWBDIFReceiver[Circuit].ReceiverApi.ReceiverApi.Channels[0].DataSampleSize == ReceiverChannel.DataSizes._18_Bit)
                        {
                            // 18 bit pulses correct to odd number short
                            sampleOffsets[Circuit] *= 2;
                            packingDelays[Circuit] = m_FeldsparWBDIFReceiver[Circuit].ReceiverApi.ReceiverApi.RxFpga.MagTrigDelay.Meas0PackDelay;
                        }

                        long trigDelay = m_FeldsparWBDIFReceiver[Circuit].ReceiverApi.ReceiverApi.RxFpga.Meas0.TrigDelay;
                        if (trigDelay < 0)
                        {
                            // This compensates for the internal gate-based pretrigger generation method
                            sampleOffsets[Circuit] += trigDelay;
                        }

                        //Determine the receiver trigger delay, if any, by using the triggerLapseTime
                        if (m_FeldsparWBDIFReceiver[Circuit].ReceiverApi.ReceiverApi.Channels[0].TriggerDelay > 0 && Circuit == 0)
                        {
                            TimeSpan delaySpan = new TimeSpan((long)((double)m_FeldsparWBDIFReceiver[Circuit].ReceiverApi.ReceiverApi.Channels[0].TriggerDelay / (1.0E-7 * sampleRate)));
                            triggerLapseTime = triggerLapseTime.Add(delaySpan);
                        }

                        //Correct for any timestamp rollover
                        var rolloverSpan = new TimeSpan((long)((double)((ulong)4294967295 / sampleRate) / 1.0E-7));

                        double sampleOffset = (double)sampleOffsets[Circuit] / sampleRate;

                        TimeSpan meas0Lag = new TimeSpan((long)(sampleOffset / 1E-7));

                        TimeSpan timeSpanToAdd = triggerLapseTime - meas0Lag;

                        if (timeSpanToAdd > rolloverSpan)
                        {
                            long rollsToAdd = (long)(timeSpanToAdd.TotalMilliseconds / rolloverSpan.TotalMilliseconds);
                            sampleOffsets[Circuit] += (rollsToAdd * (long)((ulong)4294967295 + 1));
                        }



                        if (m_IQConfig.DeepCapture)
                        {
                            acquiredPoints[Circuit] = m_FeldsparWBDIFReceiver[Circuit].CurrentCaptureInfo.CaptureSize[0];
                        }
                        else
                        {
                            acquiredPoints[Circuit] = IQResult.AcquiredPoints;
                        }
                    });
                }
                finally
                {
                    if (sigBuffer != null)
                    {
                        sigBuffer.ActiveBuffer = 0;
                        sigBuffer.ThreadBuffer = -1;
                    }
                }

                //see if any of our receivers reported an over range
                for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
                {
                    anyOverRange |= m_FeldsparWBDIFReceiver[i].ADCOverRange;
                }

                IQResult.ReceiverGainCompensation = m_RxGainCompensation[0];
                IQResult.IQStreamGainCompensation = m_RxGainCompensation[0] / m_FeldsparWBDIFReceiver[0].ReceiverApi.ReceiverApi.GetCalFilterScaleFactor();
                IQResult.ActualIFBW = IQConfig.IfBw;
                IQResult.ActualIFType = IQConfig.IFType;
                IQResult.ADCOverRange = anyOverRange;

                if (!IQConfig.DeepCapture)
                {
                    IQResult.ActualSamplePeriod /= 2.0;
                    IQResult.Signal.SamplePeriod /= 2.0;
                }

                IQResult.TriggerDelayRemainderInSecs = 0.0;
                IQResult.TriggerInterpTimeInSecs = 0.0;

                if (m_FeldsparWBDIFTrigger != null)
                {
                    IQResult.TriggerDelayRemainderInSecs = m_FeldsparWBDIFTrigger.GetTriggerDelayRemainderInSecs(0);
                }

                if (m_FeldsparWBDIFFractionalTrigger != null)
                {
                    double alignTimeToClk = m_FeldsparWBDIFFractionalTrigger[1].GetTriggerAlignmentRatioForDecimatedClocks(0) / sampleRate;
                    IQResult.TriggerInterpTimeInSecs -= alignTimeToClk;

                    // We need to fix up interp time with extra when pulse stretched
                    double pulseStretchedInterpTime = m_FeldsparWBDIFFractionalTrigger[1].GetPulseStretcherTriggerDelay();
                    IQResult.TriggerInterpTimeInSecs -= pulseStretchedInterpTime;

                    // Restore previous state of stretcher
                    m_FeldsparWBDIFFractionalTrigger[1].SetupPulseStretcherForMeas(false);
                }

                //Ambient post-processing
                if (!abortHandler.abortRequested())
                {
                    //retrieve our data
                    double[] deltaFreq = new double[] { m_LowNcoControl.DeltaFrequency ,
                                                        m_HighNcoControl.DeltaFrequency};
                    int refBin = (int)m_LowNcoControl.ReferenceBin;
                    double phaseDeltaFactor = m_LowNcoControl.PhaseDeltaFactor;
                    double fsDly, delayMore, pidAlpha, pidBeta, fsDly2;
                    int pidValid;

                    double[] fsDlys = new double[2];
                    m_FeldsparWBDIFReceiver[0].ReceiverApi.ReceiverApi.GetTriggerAdjustments(out fsDly, out delayMore, out pidValid, out pidAlpha, out pidBeta);
                    m_FeldsparWBDIFReceiver[1].ReceiverApi.ReceiverApi.GetTriggerAdjustments(out fsDly2, out delayMore, out pidValid, out pidAlpha, out pidBeta);
                    fsDlys[0] = fsDly;
                    fsDlys[1] = fsDly2;

                    IFCalibration cal = m_FeldsparWBDIFReceiver[0].ReceiverApi.ReceiverApi.Calibration as IFCalibration;
                    IFCalibration.CalibrationFilterType filterType = cal.CurrentFilterType;
                    m_LOAlignment.previousTriggerTime.triggerTime = m_LOAlignment.triggerTime.triggerTime;
                    m_LOAlignment.previousTriggerTime.armTime = m_LOAlignment.triggerTime.armTime;
                    m_LOAlignment.previousTriggerTime.feldsparDelay = m_LOAlignment.triggerTime.feldsparDelay;
                    m_LOAlignment.triggerTime.triggerTime = (ulong)m_FeldsparWBDIFReceiver[0].ReceiverApi.ReceiverApi.RxFpga.TrigTime.Read();
                    m_LOAlignment.triggerTime.armTime = (ulong)sampleOffsets[0];
                    m_LOAlignment.triggerTime.feldsparDelay = fsDly;
                    m_LOAlignment.IFFreq = IFFreq();

                    if (!IQConfig.DeepCapture)
                    {
                        double dualIqOffsetTime = m_DualCompensator.MergeIQStreams(sigBuffer, IQConfig.AcquisitionPoints * 2, sampleRate, m_FeldsparWBDIFReceiver[0].ReceiverApi.AdcClockRate,
                                                            refBin, phaseDeltaFactor, sampleOffsets,
                                                            deltaFreq, fsDlys, filterType,
                                                            !IQConfig.SpectralInversion,
                                            cal.DelayAdjust,
                                            packingDelays,
                                            m_LOAlignment,
                                            acquiredPoints,
                                            0,
                                            abortHandler);

                        IQResult.TriggerInterpTimeInSecs += dualIqOffsetTime;
                    }
                    else
                    {
                        //Get capture info that will be used in ReadData.
                        m_CaptureInfo.SampleOffsets = sampleOffsets;
                        m_CaptureInfo.DeltaFreqs = deltaFreq;
                        m_CaptureInfo.FeldsparDelays = fsDlys;
                        m_CaptureInfo.FilterType = filterType;
                        m_CaptureInfo.SampleRate = sampleRate;
                        m_CaptureInfo.ADCClockRate = m_FeldsparWBDIFReceiver[0].ReceiverApi.AdcClockRate;
                        m_CaptureInfo.SpectralInversion = IQConfig.SpectralInversion;
                        m_CaptureInfo.ReferenceBin = refBin;
                        m_CaptureInfo.PhaseDeltaFactor = phaseDeltaFactor;
                        m_CaptureInfo.FilterDelayAdjust = cal.DelayAdjust;
                        // Shallow clone
                        m_CaptureInfo.PackingDelays = packingDelays;
                        m_CaptureInfo.LOAlignment = m_LOAlignment.Clone();
                        m_CaptureInfo.LOAlignment.FreezeLoAlign = true;
                        m_CaptureInfo.AcquiredPoints = acquiredPoints;
                    }
                }
            }


            return status;
        }

        // The ADC overRange status from the receiver can become unreliable if the hardware is
        // forced to shutdown the digiIF abruptly. To recover properly, we will collect the
        // DBFS level and accept that as the ADCOverRange status if the DBFS is unreasonable.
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
            return true;
        }

        //After acquisition complete, do any hardware shutdown/restore we need before we compensate the data
        public override bool DoneWithHw()
        {
            if (m_FeldsparWBDIFReceiver != null)
            {
                Parallel.For(0, m_FeldsparWBDIFReceiver.Count, (rcvrIndex) =>
                {
                    ShutdownRTSA(m_FeldsparWBDIFReceiver[rcvrIndex]);
                
                    if (!IQConfig.DeepCapture) 
                        m_FeldsparWBDIFReceiver[rcvrIndex].Stop();
                    m_FeldsparWBDIFReceiver[rcvrIndex].CleanUpAcquisition(false);
                });
            }
            if (m_FeldsparWBDIFTrigger != null && !IQConfig.DeepCapture)
            {
                m_FeldsparWBDIFTrigger.ShutdownTrigger(IQConfig.TriggerConfig);
            }
            return true;
        }

        //Called repeatedly on data by SACQ's framework, with separate buffer/offset/length
        //This call may not update the size in the buffer.
        public override void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results)
        {
            if (settings.Length == 0)
                return;
            IMergedDataBuffer outputBuffer = settings.OutputBuffer as IMergedDataBuffer;

            DualDeepCaptureInfo dualCaptureInfo = settings.CaptureInfo as DualDeepCaptureInfo;
            long[] sampleOffsets = new long[2];
            int leadingZeros = (int)(settings.Offset % 2);
            long nSamples = settings.Length;


            settings.Length = settings.Length / 2 + 512;
            settings.Offset = settings.Offset / 2;
            settings.Channel = settings.Channel % 2;

            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
            {
                if (outputBuffer != null)
                {
                    outputBuffer.ActiveBuffer = (uint)(i + 1);
                }

                settings.GainCompensation = dualCaptureInfo.CaptureInfos[i].ReceiverGainCompensation;

                if (outputBuffer.Buffer != null)
                {
                    m_FeldsparWBDIFReceiver[i].ReadData(settings, results, true);
                }

            }

            sampleOffsets[0] = dualCaptureInfo.SampleOffsets[0] + settings.Offset;
            sampleOffsets[1] = dualCaptureInfo.SampleOffsets[1] + settings.Offset;

            if (outputBuffer != null)
            {
                outputBuffer.ActiveBuffer = 0;
                if (outputBuffer.Buffer != null)
                {
                    m_DualCompensator.MergeIQStreams(outputBuffer, nSamples * 2, dualCaptureInfo.SampleRate,
                                                        dualCaptureInfo.ADCClockRate, dualCaptureInfo.ReferenceBin,
                                                        dualCaptureInfo.PhaseDeltaFactor, sampleOffsets, dualCaptureInfo.DeltaFreqs,
                                                        dualCaptureInfo.FeldsparDelays, dualCaptureInfo.FilterType, !dualCaptureInfo.SpectralInversion,
                                                        dualCaptureInfo.FilterDelayAdjust,
                                                        dualCaptureInfo.PackingDelays,
                                                        dualCaptureInfo.LOAlignment,
                                                        dualCaptureInfo.AcquiredPoints,
                                                        leadingZeros,
                                                        settings.AbortHandler);
                }
            }

            results.SamplesRead = nSamples;
        }


        // Helper Methods --------------------------------------------------------------------------------------

        protected virtual void SetConfig(SacqBaseConfig configIn)
        {
            m_IQConfig = (SacqIQConfig)configIn;
        }

        protected virtual void SetResult(SacqBaseResult resultIn)
        {
            m_IQResult = (SacqIQResult)resultIn;
        }

        protected virtual double LimitIFBw(double bw)
        {
            DifCapabilitiesContainer caps = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(
                                             new DifCapabilitiesSpecifier(IFTypes.Millimeter));
            if (caps.MaxIFBw < bw)
                bw = caps.MaxIFBw;
            return bw;
        }

        protected virtual double LimitSampleTime(double st)
        {
            DifCapabilitiesContainer caps = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(
                                             new DifCapabilitiesSpecifier(IFTypes.Millimeter));
            double minSt = 1 / caps.MaxSampleRate;

            if (st < minSt)
                st = minSt;
            return st;
        }

        double IFFreq()
        {
            DifCapabilitiesContainer caps = m_HWCapabilitiesContainer.GetDifCapabilitiesContainer(
                 new DifCapabilitiesSpecifier(IFTypes.Millimeter)); // should be the same for any IF type
            return caps.IFFreq;
        }

        protected virtual bool SetupReceiver(AbortHandler abortHandler)
        {
            bool status = true;

            IQConfig.CalFilterAutoScaling = true;

            IQConfig.IfBw = LimitIFBw(IQConfig.IfBw);
            IQConfig.SampleTime = LimitSampleTime(IQConfig.SampleTime);

            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
            {
                status &= m_FeldsparWBDIFReceiver[i].SetupReceiver(m_IQConfig);
            }

            return status;
        }

        protected virtual void FinishTriggerSetup(AbortHandler abortHandler)
        {
            // Be sure to set up the gain compensation in the trigger config
            // before setting up the receiver per acq.
            for (int i = 0; i < m_FeldsparWBDIFReceiver.Count; i++)
            {
                m_RxGainCompensation[i] = ComputeReceiverGainCompensation(IQConfig, i);
            }
            
            if (m_DualCompensator.SyncLO)
            {
                IQConfig.TriggerConfig.PairedSync = true;
            }
            else
            {
                IQConfig.TriggerConfig.PairedSync = false;
            }

            TriggerSource generatorTriggerType = IQConfig.TriggerConfig.TriggerType;

            //Do period trigger setup.
            if (generatorTriggerType == TriggerSource.IterativePeriodic_Adaptive ||
                    generatorTriggerType == TriggerSource.IterativePeriodic_Fixed)
            {
                switch (IQConfig.TriggerConfig.FrameSyncMode)
                {
                    case PeriodTrigSyncSource.Calibrator:
                        generatorTriggerType = TriggerSource.Calibrator;
                        break;
                    case PeriodTrigSyncSource.Fixed10Mhz:
                        generatorTriggerType = TriggerSource.Fixed10MhzRefIn;
                        break;
                    case PeriodTrigSyncSource.PpsOut:
                        generatorTriggerType = TriggerSource.PpsOut;
                        break;
                    case PeriodTrigSyncSource.PulseOut:
                        generatorTriggerType = TriggerSource.PulseOut;
                        break;
                    case PeriodTrigSyncSource.Line:
                        generatorTriggerType = TriggerSource.Magnitude;
                        break;
                    case PeriodTrigSyncSource.Off:
                        generatorTriggerType = TriggerSource.Period;
                        break;
                    default:
                        break;
                }
            }

            if (IQConfig.SacqReqType == SacqReqTypes.IQAcq)
            {
                IQConfig.TriggerConfig.TriggerFilterDelayAdjust += sm_StitchingDelay;
            }

            IQConfig.TriggerConfig.TriggerMode = TriggerModeEnum.Single;
            // SystemDelayCompensator expects to get the *generator type, not trigger config type*
            IQConfig.TriggerConfig.TriggerLatencyAdjust =
                m_SystemDelayCompensator.GetIQTriggerLatency(IQConfig.IFType, generatorTriggerType);
            IQConfig.TriggerConfig.ReceiverALevelCompensation = m_RxGainCompensation[0];

            if (generatorTriggerType == TriggerSource.SweepFunction && IQConfig.SacqReqType == SacqReqTypes.IQAcq && m_FeldsparWBDIFReceiver != null)
            {
                // Determine if we need a flatness filter adjustment for this span
                double spanHi = 0;

                int minDisplayFrequencyBinInt = 0;
                int displayFrequencyBinsInt = 0;
                int measCount = 0;
                int measIndex = 0;

                double maxBw = double.MinValue;

                for (int iRcvr = 0; iRcvr < m_FeldsparWBDIFReceiver.Count; iRcvr++)
                {
                    if (m_FeldsparWBDIFReceiver[iRcvr].ReceiverApi == null ||
                        m_FeldsparWBDIFReceiver[iRcvr].ReceiverApi.ReceiverApi == null ||
                        m_FeldsparWBDIFReceiver[iRcvr].ReceiverApi.ReceiverApi.RTSA.Available == false)
                    {
                        continue;
                    }

                    double sampleRate = m_FeldsparWBDIFReceiver[iRcvr].ReceiverApi.GetSampleRate(0);
                    double file_size = m_FeldsparWBDIFReceiver[iRcvr].ReceiverApi.ReceiverApi.Channels[0].DisplayedFrequencyBins;
                    double freqSpan = file_size / 1024.0; 
                    double bw = sampleRate * freqSpan;
                    spanHi = bw / 2.0;

                    double ncoShift = bw / file_size;
                    double ncoCorrection = 0;
                    if (iRcvr == 1)
                    {
                        ncoCorrection = ncoShift * (434 - m_HighNcoControl.ReferenceBin);
                    }
                    else
                    {
                        ncoCorrection = ncoShift * (434 - m_LowNcoControl.ReferenceBin);
                    }

                    spanHi -= ncoCorrection;

                    double maxAcceptableBw = m_FeldsparWBDIFReceiver[iRcvr].GetDisplayFrequencyBins(IQConfig.IfBw, sampleRate,
                        m_FeldsparWBDIFReceiver[iRcvr].ReceiverApi.ReceiverApi.RTSA.WindowLength, AIFSignalRouteConfig.DualIFConfiguration.Dual,
                        ref minDisplayFrequencyBinInt, ref displayFrequencyBinsInt, ref measIndex, ref measCount);

                    if (maxBw < maxAcceptableBw)
                        maxBw = maxAcceptableBw;

                    double compensation = m_FeldsparWBDIFReceiver[iRcvr].SetRtsaGainCompensation(m_RxGainCompensation[iRcvr]);
                    m_FeldsparWBDIFReceiver[iRcvr].SetupFMTFrequencyAndAmplitudeBinOffsets(
                             iRcvr, measIndex, measCount, displayFrequencyBinsInt,
                             IQConfig.TriggerConfig.UserCenterFrequency, spanHi, IQConfig.TriggerConfig.UserAmplitudeOffset,
                             compensation, true);
                }

                // Use the larger BW here to prevent ports in ten centers when running RTSA and FMT at the same time.
                if (maxBw > 0 && maxBw != IQConfig.IfBw)
                    IQConfig.IfBw = maxBw;

                IQConfig.TriggerConfig.TriggerDelaySec += m_SystemDelayCompensator.GetFMTTriggerDelayCompensation(IQResult.ActualSamplePeriod);
            }
        }


        protected virtual SacqReturnCODE StartReceiver(AbortHandler abortHandler, int which)
        {
            if (IQConfig.TriggerConfig.TriggerType == TriggerSource.Magnitude)
            {
                m_FeldsparWBDIFReceiver[which].ReceiverApi.ReceiverApi.BlockMagnitudeTrigger(true);
            }

            m_FeldsparWBDIFReceiver[which].Start(true);

            if (m_DualCompensator.SyncLO)
            {
                //Dummy read of control register to keep magnitude circuit blocked for longer
                m_FeldsparWBDIFReceiver[which].ReceiverApi.ReceiverApi.RxFpga.Control.Read();
            }

            return SacqReturnCODE.sacqReturnOK;
        }

        //Computes RX output compensation value
        private double ComputeReceiverGainCompensation(SacqIQConfig config, int which)
        {
            double ratio;
            if (m_feldsparWBDIFAdcScaleCompensator != null)
                ratio = m_feldsparWBDIFAdcScaleCompensator.Scale; //designed to be 1 in defaults
            else
                ratio = 1.0;

            double dBdelta = -config.FeGain;
            dBdelta += m_FeldsparWBDIFReceiver[which].ReceiverApi.FlatnessVideoShift;

            ratio = ratio * Math.Pow(10.0, dBdelta / 20.0);
            return ratio;
        }

        private void ShutdownRTSA(FeldsparWBDIFReceiver receiver)
        {
            if (IQConfig.TriggerConfig.TriggerType == TriggerSource.SweepFunction && IQConfig.SacqReqType == SacqReqTypes.IQAcq)
            {
                var noWait = new DelayWaitHandle(false, 200e-3);

                if (receiver != null)
                {
                    if (receiver.ReceiverApi != null && receiver.ReceiverApi.ReceiverApi != null)
                    {
                        if (receiver.ReceiverApi.ReceiverApi.RTSA.Available)
                        {
                            receiver.ReceiverApi.ReceiverApi.StopRTSA(noWait);
                            receiver.ReceiverApi.ReceiverApi.ResetRTSA();
                        }
                    }
                }
            }
        }
    }
}
