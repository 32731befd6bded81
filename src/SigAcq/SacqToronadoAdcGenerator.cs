/*
 * Runs one ADC capture on the Toronado digitizer as a series of stages called by the
 * signal-acquisition framework. Bind looks up the hardware drivers and latches. EarlyConfigure
 * stores the config and result objects and shuts down the trigger and gate. LateConfigure works
 * out trigger timing and capture counts. SetupTrigger, ArmTrigger and VerifyTrigger program the
 * trigger and the overload detector. AutoRetrieval reads the DMA buffer, rotates it into trigger
 * order and scales it into the result signal, and PostAcquire records the overload state.
 * m_Config, m_Result, m_CaptureConfig and m_RawData carry state between stages, so EarlyConfigure
 * must run before the later stages.
 */
using System;
using System.Linq;

using Agilent.Common.MemoryManager;

using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.DSPSignal;
using Signal = Agilent.SAPhysics.DSPSignal.Signal;

namespace HADS.SigAcq
{
    /// <summary>
    /// SigAcq Generator for use with the Toronado digitizer
    /// </summary>
    public class SacqToronadoAdcGenerator : SacqAdcGenerator
    {
        // IF bandwidth of the digitizer
        const double m_ActualIFBW = 25e6;

        // A simple Set/Reset pair
        public Latch ml_RampSignal;
        /// <summary>
        /// LateConfigure pulses this latch high then low before enabling the ramp signal when
        /// UseRamp is set.
        /// </summary>
        public Latch ml_RampReset;

        /// <summary>
        /// BumpPhase and ResetPhase drive these latches, and ResetPhase polls the status latch. The
        /// constructor does not create any latch, and Bind calls Bind on each one without a null
        /// check, so all six must be assigned before Bind.
        /// </summary>
        public Latch ml_MemReadPhaseChange;
        public Latch ml_MemReadPhaseDirection;
        public Latch ml_MemoryPhaseReset;
        public Latch ml_MemoryPhaseResetStatus;

        // Hardware driver classes
        private ToronadoDigitalIf m_ToronadoDigitalIf;
        /// <summary>
        /// Bind fills these fields. LateConfigure returns false if the trigger, digital IF or DMA
        /// driver is null, but SetupTrigger, PostAcquire and AutoRetrieval use the compensator,
        /// overload detector and fractional trigger without any check.
        /// </summary>
        private ToronadoAdcCompensator m_ToronadoAdcCompensator;
        private ToronadoDmaDriver m_ToronadoDmaDriver;
        private ToronadoTrigger m_ToronadoTrigger;
        private ToronadoGate m_ToronadoGate;
        private ToronadoOverloadDetector m_OverloadDetector;
        private ToronadoFractionalTrigger m_ToronadoFractionalTrigger;
        /// <summary>
        /// Bind looks this one up with "as", so it may be null; every use checks for null first.
        /// </summary>
        private ToronadoTriggerOutRouter m_ToronadoTriggerOutRouter;

        // Sigacq parameters
        private SacqADCConfig m_Config;
        /// <summary>
        /// EarlyConfigure sets both fields, and LateConfigure through DoneWithHw read them.
        /// </summary>
        private SacqADCResult m_Result;

        // Capture data
        ToronadoDmaDriver.CaptureConfig m_CaptureConfig;
        /// <summary>
        /// AutoRetrieval reuses this buffer across acquisitions and reallocates it only when it is
        /// too small.
        /// </summary>
        Agilent.Common.MemoryManager.ArraySegmentEx<int> m_RawData;

        public SacqToronadoAdcGenerator()
        {
            m_ToronadoDigitalIf = null;
            m_ToronadoAdcCompensator = null;
            m_ToronadoDmaDriver = null;
            m_ToronadoTrigger = null;

            ml_RampSignal = null;
            ml_RampReset = null;

            m_Config = null;
            m_Result = null;
            // LateConfigure resets this config at the start of each run instead of replacing it.
            m_CaptureConfig = new ToronadoDmaDriver.CaptureConfig();
        }

        /// <summary>
        /// Returns the overall Sigacq's ability to execute
        /// </summary>
        public override bool ValidHardware
        {
            // Only the DMA driver and trigger are checked; before Bind both are null and reading
            // this throws.
            get { return (m_ToronadoDmaDriver.ValidHardware && m_ToronadoTrigger.ValidHardware); }
        }

        /// <summary>
        /// Binds the object to the hardware driver layers
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // A direct cast throws InvalidCastException if the registered object has a different
            // type. The trigger-out router further down is the only lookup that tolerates a
            // mismatch.
            m_ToronadoDigitalIf = (ToronadoDigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
            m_ToronadoAdcCompensator = (ToronadoAdcCompensator)hwMgr.GetHardware("ToronadoAdcCompensator");
            m_ToronadoDmaDriver = (ToronadoDmaDriver)hwMgr.GetHardware("ToronadoDmaDriver");
            m_ToronadoTrigger = (ToronadoTrigger)hwMgr.GetHardware("ToronadoTrigger");
            m_ToronadoGate = (ToronadoGate)hwMgr.GetHardware("ToronadoGate");
            m_OverloadDetector = (ToronadoOverloadDetector)hwMgr.GetHardware("OverloadDetector");
            m_ToronadoFractionalTrigger = (ToronadoFractionalTrigger)hwMgr.GetHardware("ToronadoFractionalTrigger");
            // EarlyConfigure uses this bus controller to sync I/O after the shutdowns.
            m_BusCtrl = (ILBControl)hwMgr.GetHardware("ILBControl");
            m_ToronadoTriggerOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as ToronadoTriggerOutRouter;

            ml_RampSignal.Bind(hwMgr);
            ml_RampReset.Bind(hwMgr);
            ml_MemReadPhaseChange.Bind(hwMgr);
            ml_MemReadPhaseDirection.Bind(hwMgr);
            ml_MemoryPhaseReset.Bind(hwMgr);
            ml_MemoryPhaseResetStatus.Bind(hwMgr);
        }

        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            // Accepts only ADC acquisition requests, excluding the DigRaw and both SVA IF types.
            if (config.SacqReqType == SacqReqTypes.ADCAcq &&
                config.IFType != IFTypes.DigRaw &&
                config.IFType != IFTypes.SVALandAnalysisIQ &&
                config.IFType != IFTypes.SVALandMagPhase)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns 1 unless the format is ADCVolts. In that case the result is MagPhaseScale /
        /// 10^(externalScaling/20) * DacFullScaleVRms, times DacToFsAsbaGain on the decimated path.
        /// For example, 20 dB gives 4.1079e-5 / 10 * 0.15107 ≈ 6.206e-7, or about 8.226e-7 when
        /// decimated. m_Result.DecimationRatio is set in LateConfigure, so the decimated factor is
        /// applied only after that stage.
        /// </summary>
        public override double DeriveScaling(double externalScaling)
        {
            //read config for ADC format and whether its is a spectrum acquisition (decimated) or vector (undecimted)
            //where it is Log mag format
            const double MagPhaseScale      = 4.107916742965269e-05; // empirical value.
            const double DacFullScaleVRms   = 0.15107119; // the ADC scale is in Vrms
            // extra factor for the decimated path
            const double DacToFsAsbaGain = 1.325568569;

            double addScaling = 1;
            if (m_Config.ADCFormat == SacqADCConfig.ADCFormatType.ADCVolts)
            {
                addScaling = MagPhaseScale;

                addScaling /= Math.Pow(10.0, externalScaling / 20.0); // V

                //add the dac voltage to the rms value stored in the DAC Rom
                //to derive the total power it the result
                addScaling *= DacFullScaleVRms;

                //if the output is a decimated acquisiton, apply
                //the extra conversion factor
                if (m_Result.DecimationRatio == 3)
                {
                    addScaling *= DacToFsAsbaGain;
                }
            }
            return addScaling;//metric subscaling applied on top of this
        }

        /// <summary>
        /// Same format rule as DeriveScaling: ADCVolts gives 0.1 / 10^(sigPathGain/20), so 20 dB
        /// gives 0.01; any other format gives 1.
        /// </summary>
        public override double DeriveADCScaling(double sigPathGain)
        {
            double addGain = 1; // default

            if (m_Config.ADCFormat == SacqADCConfig.ADCFormatType.ADCVolts)
            {
                addGain = 0.1 / Math.Pow(10.0, sigPathGain / 20.0);
            }

            return addGain;
        }

        /// <summary>
        /// A failed cast makes the result false, but the trigger and gate shutdown still runs,
        /// using the settings carried on the incoming config.
        /// </summary>
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            bool success = true;
            try
            {
                m_Config = (SacqADCConfig)config;
                m_Result = (SacqADCResult)result;
            }
            catch (InvalidCastException) { success = false; }

            // Prepare hardware
            if (m_ToronadoTrigger != null) m_ToronadoTrigger.ShutdownTrigger(config.TriggerConfig);
            if (m_ToronadoGate != null)
            {
                m_ToronadoGate.ShutdownGate();
                m_ToronadoGate.EarlyConfigure(config.GateConfig);
            }

            // Syncs bus I/O after the shutdown and early gate writes.
            if (m_BusCtrl != null) m_BusCtrl.SyncIo();

            return success;
        }

        public override bool LateConfigure(AbortHandler abortHandler)
        {
            bool success = true;
            if (m_ToronadoTrigger == null || m_ToronadoDigitalIf == null ||
                m_ToronadoDmaDriver == null)
            {
                return false;
            }

            ToronadoTrigger.TimingConfig trigTiming = new ToronadoTrigger.TimingConfig();
            // The trigger sweep length is exactly the requested point count, whatever the trigger
            // delay.
            trigTiming.SweepLength = (UInt64)m_Config.AcquisitionPoints;

            if (m_Config.UseRamp)
            {
                // Pulses the ramp reset, then turns the ramp on. With UseRamp off the ramp is
                // simply held low.
                this.ml_RampReset.Set(1);
                this.ml_RampReset.Set(0);
                this.ml_RampSignal.Set(1);
            }
            else
            {
                this.ml_RampSignal.Set(0);
            }

            //Configure capture driver
            m_CaptureConfig.Reset();
            double srate;
            // A ratio of 0 or 1 selects the fast undecimated capture. Any other value is forced to
            // 3 and uses the decimated clock. srate follows this choice and is used only for the
            // capture pre-trigger count and its remainder.
            if (m_Config.DecimationRatio == 1 || m_Config.DecimationRatio == 0)
            {
                m_CaptureConfig.AcqType = ToronadoDmaDriver.AcqSource.FastADCAcq;
                m_Result.DecimationRatio = 1;
                srate = ToronadoDigitalIf.UndecimatedSampleClockRate;
            }
            else
            {
                m_CaptureConfig.AcqType = ToronadoDmaDriver.AcqSource.ADCAcq;
                m_Result.DecimationRatio = 3;
                srate = ToronadoDigitalIf.SampleClockRate;
            }
            // Starts with every point after the trigger. A negative delay below moves some of them
            // before the trigger.
            m_CaptureConfig.PostTriggerCount = (UInt32)m_Config.AcquisitionPoints;

            // Set up pre and post trigger delay (so that the raw capture length is adjusted) and
            // the TD remainder (so that we can correct the DDC timestamp at the output of signal
            // preprocessing)
            m_Result.TriggerDelayRemainderInSecs = 0;
            if (m_Config.TriggerDelaySec < 0.0)
            {
                // Rounds to the nearest sample. For example, if -TriggerDelaySec*srate = 12.3,
                // adding 0.5 gives 12.8, which truncates to 12 pre-trigger samples.
                m_CaptureConfig.PreTriggerCount = (UInt32)((-m_Config.TriggerDelaySec * srate) + 0.5);
                // Keeps the total at AcquisitionPoints. If the pre-trigger count reaches or
                // exceeds it, the post-trigger count is clamped to 0 rather than wrapping the
                // unsigned value.
                if (m_CaptureConfig.PostTriggerCount > m_CaptureConfig.PreTriggerCount)
                    m_CaptureConfig.PostTriggerCount -= m_CaptureConfig.PreTriggerCount;
                else
                    m_CaptureConfig.PostTriggerCount = 0;

                // Set up the pretrigger in the trigger generator at the decimated sample clock rate
                trigTiming.PreTriggerDelay = (UInt32)Math.Ceiling(-m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);

                // The amount the preTriggerCount is rounded up above means that the actual raw data to be captured
                // starts a bit earlier than we claimed.
                m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec + m_CaptureConfig.PreTriggerCount / srate;
            }
            else
            {
                // Rounds up in decimated ticks. If TriggerDelaySec*SampleClockRate = 4.2, 5 ticks
                // are used and the remainder is -0.8 ticks expressed in seconds. A zero delay
                // gives 0 ticks and a zero remainder.
                trigTiming.PostTriggerDelay = (UInt32)Math.Ceiling(m_Config.TriggerDelaySec * ToronadoDigitalIf.SampleClockRate);

                // The amount the postTriggerDelay is rounded up above means that the actual raw data to be captured
                // is a bit later than we claimed.
                m_Result.TriggerDelayRemainderInSecs = m_Config.TriggerDelaySec - (trigTiming.PostTriggerDelay / ToronadoDigitalIf.SampleClockRate);
            }

            // The same sweep length goes to the DMA capture and is reported in the result.
            m_CaptureConfig.SweepLength = trigTiming.SweepLength;
            m_Result.SweepLength = trigTiming.SweepLength;
            // Program hardware
            if (!m_ToronadoTrigger.SetupTiming(trigTiming))
            {
                return false;
            }
            // Over-range protection is off only for video-averaging gating.
            bool overRangeProtection = (GateMethod.VideoAveragingGating != m_Config.GateConfig.GateMethod);
            if (!m_ToronadoDmaDriver.SetupCapture(m_CaptureConfig, overRangeProtection))
            {
                return false;
            }

            return success;
        }

        public override bool PreAlign(AbortHandler abortHandler)
        {
            return true;
        }

        /// <summary>
        /// The video scale and offset come from the compensator at FeGain + StartFreqRfFlatGain.
        /// They are stored on the trigger config after the trigger is set up, and then the overload
        /// detector is armed.
        /// </summary>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            double VideoScale = 0.0;
            double VideoOffset = 0.0;
            if (!m_ToronadoTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler))
            {
                return SacqReturnCODE.sacqReturnTRIGGER_FAILURE;
            }

            // Setup overload detector
            if (!m_ToronadoAdcCompensator.LogMag_dBm_Factors(ref VideoScale, ref VideoOffset,
                m_Config.FeGain + m_Config.StartFreqRfFlatGain))
            {
                return SacqReturnCODE.sacqReturnRESOURCE_MISSING;
            }
            m_Config.TriggerConfig.VideoScale = VideoScale;
            m_Config.TriggerConfig.VideoOffset = VideoOffset;

            m_OverloadDetector.Arm();

            return SacqReturnCODE.sacqReturnOK;
        }

        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            if (!m_ToronadoTrigger.ArmTrigger(m_Config.TriggerConfig, abortHandler))
            {
                return SacqReturnCODE.sacqReturnTRIGGER_FAILURE;
            }

            return SacqReturnCODE.sacqReturnOK;
        }

        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            // Verify the trigger is ok.
            SacqReturnCODE rc = m_ToronadoTrigger.VerifyTrigger(m_Config.TriggerConfig, abortHandler);
            // A non-OK code is passed back unchanged, and the router is not told that measuring
            // started.
            if (SacqReturnCODE.sacqReturnOK != rc)
                return rc;

            // Measuring is marked as started only after the trigger verifies; AutoRetrieval marks
            // it stopped.
            if (this.m_ToronadoTriggerOutRouter!=null)
                this.m_ToronadoTriggerOutRouter.MeasuringStarted();

            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Returns false before touching hardware if EarlyConfigure has not supplied a config and
        /// result.
        /// </summary>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            bool retrieveSuccess = false;
            uint hwReadCount = 0;
            if (m_Config == null) return false;
            if (m_Result == null) return false;

            // Fill out the results
            m_Result.ActualIFBW = m_ActualIFBW;

            if (m_Result.DecimationRatio == 1)
            {
                // The undecimated path reads half as many words, rounded up, so 1001 points need
                // 501 reads. It is paired with ScaleAndCopyShort below.
                hwReadCount = (UInt32)Math.Ceiling(m_CaptureConfig.TotalPoints / 2.0);
                m_Result.ActualSamplePeriod = 1.0 / ToronadoDigitalIf.UndecimatedSampleClockRate;
                m_Result.Signal.SamplePeriod = m_Result.ActualSamplePeriod;
                m_Result.ActualIFType = IFTypes.ADCRaw;
            }
            else
            {
                hwReadCount = m_CaptureConfig.TotalPoints;
                m_Result.ActualSamplePeriod = 1.0 / ToronadoDigitalIf.SampleClockRate;
                m_Result.Signal.SamplePeriod = m_Result.ActualSamplePeriod;
                m_Result.ActualIFType = IFTypes.ADCRaw;
            }

            // Care is taken to not destroy m_RawData unless the size is positively needed
            // it is recreated
            if (m_RawData == null || (uint)m_RawData.MaxLength < hwReadCount)
            {
                m_RawData = MemoryManager.GetSegmentInt((int)hwReadCount);
            }
            else
            {
                m_RawData.Resize((int)hwReadCount);
            }

            retrieveSuccess = m_ToronadoDmaDriver.GetData(m_RawData, hwReadCount, true, abortHandler);
            
            // Measuring is marked stopped whether or not GetData succeeded.
            if (this.m_ToronadoTriggerOutRouter != null)
                this.m_ToronadoTriggerOutRouter.MeasuringStopped();

            // The acquisition fails if the result signal holds fewer points than were requested.
            if (((Signal)m_Result.Signal).NumberOfPoints < this.m_Config.AcquisitionPoints)
            {
                retrieveSuccess = false;
            }

            if (retrieveSuccess)
            {
                // The scale is derived from the front-end gain, using the decimation ratio already
                // stored in m_Result.
                double calScale = this.DeriveScaling(m_Config.FeGain);

                // Convert the raw data
                UInt32 rotatedIndex = m_ToronadoDmaDriver.TriggerOffset - m_CaptureConfig.PreTriggerPoints;
                // Turns the circular DMA buffer into trigger-relative order. With TotalPoints 100,
                // TriggerOffset 10 and PreTriggerPoints 20, the unsigned subtraction wraps, and
                // the cast back to int gives -10. Adding 1 for the pre-trigger points and 100
                // gives 91, and 91 mod 100 is 91, so copying starts at index 91.
                int rotateIdx = (int)((uint)((int)rotatedIndex + (m_CaptureConfig.PreTriggerPoints > 0 ? 1 : 0) + (int)m_CaptureConfig.TotalPoints) % m_CaptureConfig.TotalPoints);

                // Make sure we don't copy more than the signal object can handle
                int writeCount1 = ((int)(m_CaptureConfig.TotalPoints - rotateIdx));
                // First copy: from rotateIdx to the end of the buffer (9 points in the example),
                // clamped to the signal's capacity.
                writeCount1 = Math.Min(((Signal)m_Result.Signal).Data.Length, writeCount1);
                if (m_Result.DecimationRatio == 1)
                {
                    retrieveSuccess = m_ToronadoAdcCompensator.ScaleAndCopyShort(m_RawData, rotateIdx, writeCount1, m_Result.Signal, 0, calScale);
                }
                else
                {
                    retrieveSuccess = m_ToronadoAdcCompensator.ScaleAndCopy(m_RawData, rotateIdx, writeCount1, m_Result.Signal, 0, calScale);
                }

                // Second copy: the wrapped part from index 0 (91 points in the example), written
                // after the first part and clamped to the remaining capacity.
                int writeCount2 = (int)(m_CaptureConfig.TotalPoints - writeCount1);
                writeCount2 = Math.Min(((Signal)m_Result.Signal).Data.Length - writeCount1, writeCount2);
                if (m_Result.DecimationRatio == 1)
                {
                    retrieveSuccess = m_ToronadoAdcCompensator.ScaleAndCopyShort(m_RawData, 0, writeCount2, m_Result.Signal, writeCount1, calScale);
                }
                else
                {
                    retrieveSuccess = m_ToronadoAdcCompensator.ScaleAndCopy(m_RawData, 0, writeCount2, m_Result.Signal, writeCount1, calScale);
                }

                // The fractional trigger ratio is converted to seconds using the undecimated clock
                // rate.
                m_Result.TriggerInterpTimeInSecs = this.m_ToronadoFractionalTrigger.TriggerInterpolatorRatioForUndecimatedClocks / ToronadoDigitalIf.UndecimatedSampleClockRate;
                // Reports the requested point count as acquired.
                m_Result.AcquiredPoints = m_Config.AcquisitionPoints;
            }

            return retrieveSuccess;
        }

        public override bool PostAcquire()
        {
            bool success = true;
            // ReportStatus runs before Overloaded is read, so the flag reflects the latest
            // acquisition.
            this.m_OverloadDetector.ReportStatus();
            m_Result.ADCOverRange = this.m_OverloadDetector.Overloaded;
            return success;
        }

        public override bool DoneWithHw()
        {
            bool success = true;
            if (m_ToronadoTrigger != null)
            {
                // Needs m_Config from EarlyConfigure whenever a trigger driver is bound.
                m_ToronadoTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            return success;
        }

        public override bool FinalPostProcess()
        {
            return true;
        }

        /// <summary>
        /// Predicts the decimation, sample period and IF type with the same 0/1 rule as
        /// LateConfigure, without touching hardware or this object's state. It reports a continuous
        /// IF type where AutoRetrieval reports ADCRaw. Any exception, such as a wrong config type,
        /// gives false.
        /// </summary>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            bool success = true;
            try
            {
                SacqADCConfig localConfig = (SacqADCConfig)config;

                result.ActualIFBW = m_ActualIFBW;
                if (localConfig.DecimationRatio == 1 ||
                    localConfig.DecimationRatio == 0)
                {
                    result.DecimationRatio = 1;
                    result.ActualSamplePeriod = 1.0 / ToronadoDigitalIf.UndecimatedSampleClockRate;

                    result.ActualIFType = IFTypes.ContinuousUnDecimated;
                }
                else
                {
                    result.DecimationRatio = 3;
                    result.ActualSamplePeriod = 1.0 / ToronadoDigitalIf.SampleClockRate;
                    result.ActualIFType = IFTypes.ContinuousDecimated;
                }
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }
      
        public void BumpPhase(Boolean positive)
        {
           // The direction must be set before the change strobe. The 1 ms wait gives the phase
           // step time to take effect; the change latch is pulsed high then low.
           this.ml_MemReadPhaseDirection.Set(positive?1:0);
           this.ml_MemReadPhaseChange.Set(1);
           this.ml_MemReadPhaseChange.Set(0);
           SystemTimer.Tarry(0.001);
        }
        /// <summary>
        /// Pulses the reset latch, then polls the status latch up to 1000 times with 1 ms waits,
        /// about one second at most. It returns with no indication whether status ever became
        /// non-zero.
        /// </summary>
        public void ResetPhase()
        {
            this.ml_MemoryPhaseReset.Set(1);
            this.ml_MemoryPhaseReset.Set(0);
            Int32 status = 0;
            for (int i = 0; i < 1000; ++i)
            {
                this.ml_MemoryPhaseResetStatus.Get(ref status);
                if (status != 0) break;
                SystemTimer.Tarry(0.001);
            }
        }
    }
}
