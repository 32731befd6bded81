using System;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.Mapack;

namespace HADS.SigAcq
{
    /// <summary>
    /// ToronadoAdcCapture: an SacqAdcCaptureGenerator that uses Toronado.
    /// 
    /// </summary>
    public class SacqT2AdcGenerator : SacqAdcGenerator
    {
        #region SacqToronadoAdcCapure Member
        public Latch ml_RampSignal;
        public Latch ml_RampReset;
        public Latch ml_CaptureMemorySelect;
        public Latch ml_CaptureMemoryReset;
        public Latch ml_AdcSelect;
        #endregion


        #region Construction and Destruction
        /// <summary>
        /// Constructor
        /// </summary>
        public SacqT2AdcGenerator()
        {
            m_T2DmaDriver = null;
            m_FeldsparT2Trigger = null;
            ml_RampSignal = null;
            ml_RampReset = null;
            m_Config = null;
            m_Result = null;
            m_T2Receiver = null;
            m_OverloadDetector = null;

            m_CaptureConfig = new ToronadoDmaDriver.CaptureConfig();
        }
        #endregion

        #region Properties
        public override bool ValidHardware
        {
            // Throws if Bind has not set both drivers.
            get { return (m_T2DmaDriver.ValidHardware && m_FeldsparT2Trigger.ValidHardware) != false; }
        }
        #endregion

        #region Bindable Methods

        /// <summary>
        /// Implementation of the IBindable interface
        /// </summary>
        /// <returns>Nothing</returns>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_T2DmaDriver = (ToronadoDmaDriver)hwMgr.GetHardware("ToronadoDmaDriver");
            m_FeldsparT2Trigger = (FeldsparT2Trigger)hwMgr.GetHardware("FeldsparT2Trigger");
            m_BusCtrl = (ILBControl)hwMgr.GetHardware("ILBControl");
            m_T2Receiver = (T2Receiver)hwMgr.GetHardware("T2Receiver");
            m_TrigOutRouter = hwMgr.GetHardware("FeldsparT2TriggerOutRouter") as TriggerOutRouter;
            m_OverloadDetector = hwMgr.GetHardware("T2IQOverloadDetector") as OverloadDetector;

            ml_RampSignal.Bind(hwMgr);
            ml_RampReset.Bind(hwMgr);
            ml_CaptureMemorySelect.Bind(hwMgr);
            ml_CaptureMemoryReset.Bind(hwMgr);
            ml_AdcSelect.Bind(hwMgr);
        }
        #endregion

        #region SacqGenerator Methods

        /// <summary>
        /// Check for type of acquisition
        /// </summary>
        /// <param name="config"></param>
        /// <returns> bool if this acquisition mode is supported</returns>
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            // Supports ADC acquisitions on every IF type except Dir4G and DirAux.
            if (config.SacqReqType == SacqReqTypes.ADCAcq)
            {
                if (config.IFType != IFTypes.Dir4G && config.IFType != IFTypes.DirAux)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Early configure
        /// Prepare to setup
        /// Do any thing to hardware while we know this routine will be call beore execute routine
        /// (Example: Receiver Configuration need spend time to write into hardware, therefore put in this routines
        /// so that the transition time will be improved,if you put receiver configuration in the latter part of
        /// executions,the tansition time can not be save )
        /// </summary>
        /// <param name="config">current configuration</param>
        /// <param name="result">current result</param>
        /// <returns> bool if we are succed in resetup</returns>
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            bool bResult = true;

            try
            {
                m_Config = (SacqADCConfig)config;
                m_Result = (SacqADCResult)result;
            }
            catch (InvalidCastException)
            {
                // After a failed cast, m_Config keeps its earlier value, or stays null, so the
                // shutdown below takes the trigger config of the config passed in.
                bResult = false;
            }

            if (m_FeldsparT2Trigger != null)
            {
                // Stops any trigger left from a previous acquisition before the new setup starts.
                m_FeldsparT2Trigger.ShutdownTrigger(config.TriggerConfig);
            }

            if (m_BusCtrl != null)
            {
                m_BusCtrl.SyncIo();
            }

            return bResult;
        }


        /// <summary>
        /// Execute configure
        /// Allows for measurement type configuration
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            bool bResult = true;

            if (!SetupReceiver(m_Config, m_Result))
                return false;

            if (m_Config.UseRamp)
            {
                // Pulses reset high then low before the ramp is enabled, so the ramp starts again
                // from its reset state.
                ml_RampReset.Set(1);
                ml_RampReset.Set(0);
                ml_RampSignal.Set(1);
            }
            else
                ml_RampSignal.Set(0);

            //	Timing setup
            m_CaptureConfig.Reset();

            ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();
            timingConfig.SweepLength = (UInt64)m_Config.AcquisitionPoints;

            // For Time Capture
            m_CaptureConfig.PostTriggerCount  = (uint)m_Config.AcquisitionPoints;
            m_CaptureConfig.SweepLength = timingConfig.SweepLength;

            if (!m_FeldsparT2Trigger.SetupTiming(timingConfig))
                return false;

            return bResult;
        }


        /// <summary>
        /// PreAlign
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override bool PreAlign(AbortHandler abortHandler)
        {
            return true;
        }


        /// <summary>
        /// SetupTrigger
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            // ADC captures always take a single trigger, whatever mode the caller set.
            m_Config.TriggerConfig.TriggerMode = TriggerModeEnum.SingleShot;
            if (!m_FeldsparT2Trigger.SetupTrigger(m_Config.TriggerConfig, 0, abortHandler))
                return SacqReturnCODE.sacqReturnTRIGCONFIG_FAILURE;

            // The receiver starts here, after the trigger is set up, without waiting for settling.
            m_T2Receiver.ReceiverApi.ReceiverApi.SyncMode = SyncModes.CyclesSynchronized;
            m_T2Receiver.ReceiverApi.ReceiverApi.WaitForSettle = SettledWait.never;
            m_T2Receiver.Start(true);
            
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// ArmTrigger
        /// It will be invoked once Sweep time and Gate gate is calculated.
        /// The reason to separate ArmTrigger method from SetupTrigger is due to BIF Configuration.
        /// For higher Bandwidth selection, ADC clock is set to be 200 MHz and interdiction frequency for
        /// 40,80 MHZ Bandwidth is located around the 100 MHz. Out analyzer don't want to record the Interdiction
        /// and it records initial 300 point which include interdiction after trigger has been made.
        /// In order to move the interdiction point out from recording region, sleggs need to delay sweep time
        /// per gate time, which we can obtain after Predicted time has been calculated.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            m_FeldsparT2Trigger.ArmTrigger(m_Config.TriggerConfig, 0, abortHandler);
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// VerifyTrigger
        /// It will be invoked in Execute() after SetupTiming() is made.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            m_FeldsparT2Trigger.VerifyTrigger(m_Config.TriggerConfig, 0, abortHandler);
            if (m_TrigOutRouter != null)
            {
                // Paired with MeasuringStopped in AutoRetrieval.
                m_TrigOutRouter.MeasuringStarted();
            }
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Auto Retrieval
        /// </summary>
        /// <param name="abortHandler">Current abortHandle for passing paramer from high level</param>
        /// <returns> bool if data available </returns>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool bResult = false;


            if (m_Config != null && m_Result != null)
            {
                bResult = m_T2Receiver.GetRawData(0, m_Result, abortHandler);

                if (m_TrigOutRouter != null)
                {
                    m_TrigOutRouter.MeasuringStopped();
                }

                // A short capture counts as a failure even when GetRawData succeeds.
                if (m_Result.Signal.NumberOfPoints < m_Config.AcquisitionPoints)
                {
                    bResult = false;
                }
                
                if (bResult)
                {
                    // Scale and copy ADC data to result that will be copied Back to
                    // the UDS.
                    int numPoints = (int)m_CaptureConfig.TotalPoints;

                    //  The minumum of copy size between the destination and source buffer
                    numPoints = Math.Min(m_Result.Signal.Data.Length, numPoints);
                    int numberOfBits = 16;
                    
                    // The Direct3G ADC gives 14 bits and every other path gives 16; this sets the
                    // shift in ScaleAndCopy.
                    if (m_Config.IFType == IFTypes.Direct3G)
                    {
                        numberOfBits = 14;
                    }
                    
                    m_Result.ADCOverRange = ScaleAndCopy(
                        m_Result.Signal,
                        numPoints,
                        numberOfBits);

                    m_Result.AcquiredPoints = m_Config.AcquisitionPoints;
                    // Interleaving two ADC channels doubles the rate, so the period is 1 / (clock
                    // rate * 2).
                    m_Result.ActualSamplePeriod = 1.0 / (T2AdcSystem.UndecimatedSampleClockRate * NUMBER_OF_CHANNEL);
                    m_Result.ActualIFType = m_Config.IFType;

                    m_Result.Signal.SamplePeriod = m_Result.ActualSamplePeriod;
                    m_Result.Signal.ScaleValue = 1.0;
                    m_Result.Signal.Packed = true;
                }
            }

            return bResult;
        }

        public override bool PostAcquire()
        {
            bool bResult = true;

            if ( m_OverloadDetector != null )
            {
                // Needs AutoRetrieval to have filled m_Result; otherwise the over-range flag from
                // an earlier capture is reported.
                m_OverloadDetector.UpdatedStatus = m_Result.ADCOverRange;
                m_OverloadDetector.ReportStatus();
            }

            return bResult;
        }
        /// <summary>
        /// Done With Hardware
        /// </summary>
        /// <returns>bool if successful</returns>
        public override bool DoneWithHw()
        {
            bool bResult = true;

            if (m_T2Receiver != null)
            {
                m_T2Receiver.Stop();
            }
            
            if (m_FeldsparT2Trigger != null)
            {
                // Throws if m_Config is null, that is, if no configure step has run.
                m_FeldsparT2Trigger.ShutdownTrigger( m_Config.TriggerConfig );
            }
            
            return bResult;
        }


        /// <summary>
        /// FinalPostProcess
        /// </summary>
        /// <returns>bool if successful</returns>
        public override bool FinalPostProcess()
        {
            bool bResult = true;

            return bResult;
        }

        #endregion


        #region PreviewSetup Method
        /// <summary>
        /// Sets up the minimal configuration require to produce valid output from 
        /// the PVTCaptureGenerator based on the current MsmtContext.  This is a virtual
        /// member which can be overridden with a derived generator, but cannot overriden
        /// by an external SacqGenerator.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public override Boolean PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            Boolean res = true;

            try
            {
                SacqADCConfig adcConfig = (SacqADCConfig)config;
                SacqADCResult adcResult = (SacqADCResult)result;

                // Uses the same period formula as AutoRetrieval, so the preview matches a real
                // capture.
                adcResult.ActualSamplePeriod = 1.0 / ( T2AdcSystem.UndecimatedSampleClockRate * NUMBER_OF_CHANNEL );
            }
            catch (Exception)
            {
                res = false;
            }
         
           return res;
        }

        /// <summary>
        /// Set up Receiver
        /// </summary>
        /// <param name="adcConfig"></param>
        /// <param name="adcResult"></param>
        /// <returns></returns>
        /// 
        private Boolean SetupReceiver(SacqADCConfig adcConfig, SacqADCResult adcResult)
        {
            bool bResult = true;

            SacqReceiverConfig receiverConfig = new SacqReceiverConfig();
            if (bResult)
            {
                if (m_T2DmaDriver != null)
                {   // DMA driver might not be instantiated for NI based ADC
                    // The capture is disabled while the receiver is reconfigured.
                    m_T2DmaDriver.CaptureEnable = false;
                }

                if (ml_CaptureMemorySelect != null && ml_CaptureMemorySelect.Bound != false)
                {
                    ml_CaptureMemorySelect.Set(1);
                }

                if (ml_AdcSelect != null && ml_AdcSelect.Bound != false)
                {
                    if (m_Config.IFType == IFTypes.Direct3G)
                    {
                        receiverConfig.IFType = IFTypes.Direct3G;
                        // Latch value 1 selects the Direct3G ADC and 0 selects the Direct25 ADC;
                        // the receiver IF type is set to match.
                        ml_AdcSelect.Set(1);
                    }
                    else
                    {
                        receiverConfig.IFType = IFTypes.Direct25;
                        ml_AdcSelect.Set(0);
                    }
                }

                receiverConfig.AdcDirect = true;
                receiverConfig.ReceiverChannelConfigArray[0].SampleRate = T2AdcSystem.UndecimatedSampleClockRate;
                receiverConfig.ReceiverChannelConfigArray[0].ChannelDataInput = Agilent.SAPhysics.BBIQ.InputModeEnum.InputADC0;
                receiverConfig.ReceiverChannelConfigArray[0].AuxiliaryMuxConnection = AuxiliaryMuxConnections.None;
                receiverConfig.ReceiverChannelConfigArray[0].OutputDataType = OutputDataTypeEnum.Complex;
                receiverConfig.ReceiverChannelConfigArray[0].BitPacking = CaptureBitPackingEnum.Enable_16BitPacking;
                // Two channels share the acquisition, so each block is half of it. For example,
                // 1000 points gives a block of 500.
                receiverConfig.ReceiverChannelConfigArray[0].BlockSize = adcConfig.AcquisitionPoints / NUMBER_OF_CHANNEL;

                receiverConfig.ReceiverChannelConfigArray[1].ChannelDataInput = Agilent.SAPhysics.BBIQ.InputModeEnum.InputADC2;
                receiverConfig.ReceiverChannelConfigArray[1].AuxiliaryMuxConnection = AuxiliaryMuxConnections.None;

                if (m_T2Receiver != null)
                {
                    receiverConfig.SynchUpReceiver = false;

                    bResult = m_T2Receiver.PreSetupReceiver();
                    // Only the result of SetupReceiver is returned; a PreSetupReceiver failure is
                    // overwritten.
                    bResult = m_T2Receiver.SetupReceiver(receiverConfig);	// must do this twice for PreSetup to work
                }
            }

            return bResult;
        }

        /// <summary>
        /// ScaleAndCopy: scale the data to correct integer values.  Note destination's data 
        ///  buffer must be correctly allocated to accommodate SacqADCResult::ActualPointsAcquired.
        ///  Scaling is based on estimated IQ clock rate (SacqADCResult::ActualSamplePeriod).
        /// 
        /// Inputs:			count: number of data sample
        ///					numberOfBits: the actual number of ADC samples
        /// destination:	
        ///					m_pADCResult->Signal.SetScale( 1.0f );
        ///					Data buffer is valid. Non null.
        /// </summary>
        /// <param name="destination">ADCSignal as destination</param>
        /// <returns> boolean the whether over range occurs. </returns>
        private Boolean ScaleAndCopy(
            ADCSignal destination,
            int count,
            int numberOfBits
            )
        {
            bool bResult = false;

            // With 16 bits the shift is 16, and with 14 bits it is 18.
            int shift = 32 - numberOfBits;

            int[] dest = (int[])destination.Data.Buffer;
            int offset = destination.Data.Offset;
            
            for (int i = 0; i < count; i++)
            {
                // Checks the flag bit before the shift, since the shift drops it; only even
                // indices are checked, and checking stops after the first hit.
                if (!bResult && (i % 2 == 0 && (dest[offset + i] & 0x01) != 0))
                {
                    bResult = true;
                }

                int ii = dest[offset + i];

                // An arithmetic right shift keeps the sign, so negative samples stay negative.
                ii = ii >> shift;
                dest[offset + i] = ii;
            }

            return bResult;
        }
        #endregion


        #region T2 driver handle, it's used to pass TWIN properties to T2 module
        ToronadoDmaDriver m_T2DmaDriver;
        FeldsparT2Trigger m_FeldsparT2Trigger;
        T2Receiver m_T2Receiver;
        OverloadDetector m_OverloadDetector;
        TriggerOutRouter m_TrigOutRouter;
        private SacqADCConfig m_Config;
        private SacqADCResult m_Result;
        private ToronadoDmaDriver.CaptureConfig m_CaptureConfig;
        private const int NUMBER_OF_CHANNEL = 2;
        #endregion
    };
}
