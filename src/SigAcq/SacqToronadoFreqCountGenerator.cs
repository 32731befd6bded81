/*
 * Runs a frequency count acquisition on hardware objects that Bind looks up by name from the
 * HardwareManager. EarlyConfigure stores the config and result objects and shuts down the trigger.
 * LateConfigure then programs prefilter compensation, the IF bandwidth, free-run timing, the
 * trigger and a clamped gate. SetupTrigger, ArmTrigger and VerifyTrigger restart the count, wait
 * for the trigger, gate end and count done, and AutoRetrieval turns the count registers into an IF
 * frequency in m_Result. PostAcquire records ADC overload and DoneWithHw stops trigger, gate and
 * count; most of these read m_Config without a null check, so a successful EarlyConfigure must
 * come first.
 */
using System;
using Agilent.SAPhysics.Interfaces30;
using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Toronado Frequency Counter
    /// </summary>
    public class SacqToronadoFreqCountGenerator : SacqFreqCountGenerator
    {
        /// <summary>
        /// Equal to 2^31; AutoRetrieval divides the shifted DeltaPhase register by it to get a
        /// signed fraction in [-1, 1).
        /// </summary>
        public const double CONST_2_31 = 2147483648.0; //        (2.0 ^ 31);
        /// <summary>
        /// Upper limit in seconds that LateConfigure applies to the gate duration.
        /// </summary>
        public const double MAX_GATE_LENGTH = .559;

        /// <summary>
        /// These hardware objects stay null until Bind runs.
        /// </summary>
        protected ToronadoDigitalIf m_ToronadoDigitalIf;
        protected ToronadoAdcSystem m_ToronadoAdcSystem;
        protected ToronadoTrigger m_ToronadoTrigger;
        protected ToronadoGate m_ToronadoGate;
        protected SAAifSignalRoute m_AifSignalRoute;

        /// <summary>
        /// Armed in SetupTrigger and read back in PostAcquire.
        /// </summary>
        protected OverloadDetector m_OverloadDetector;

        /// <summary>
        /// Binds no hardware, so Bind must run before ValidHardware or any acquisition method.
        /// </summary>
        public SacqToronadoFreqCountGenerator()
        {
            m_ToronadoDigitalIf = null;
            m_ToronadoAdcSystem = null;
            m_ToronadoTrigger = null;
            m_ToronadoGate = null;

            this.m_Config = null;
            this.m_Result = null;
        }

        #region Validation related methods
        /// <summary>
        /// Dereferences the trigger and gate without a null check, so it throws if called before
        /// Bind or if either lookup returned null; only the signal route is tested for null.
        /// </summary>
        public override bool ValidHardware
        {
            get
            {
                return (this.m_ToronadoTrigger.ValidHardware &&
                        this.m_ToronadoGate.ValidHardware &&
                        this.m_AifSignalRoute!=null);
            }
        }
        #endregion

        #region Configuration related methods

        protected SacqFreqCountConfig m_Config;
        protected SacqFreqCountResult m_Result;
        protected ChirpSweepConfig m_chirpConfig;

        /// <summary>
        /// The direct casts throw InvalidCastException on an object of the wrong type, and a null
        /// lookup just leaves the field null. The chirp config uses "as", so a missing or wrongly
        /// typed object gives null, which LateConfigure treats as no chirp filter.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            this.m_ToronadoDigitalIf = (ToronadoDigitalIf)hwMgr.GetHardware("ToronadoDigitalIf");
            this.m_ToronadoAdcSystem = (ToronadoAdcSystem)hwMgr.GetHardware("ToronadoAdcSystem");
            this.m_ToronadoTrigger = (ToronadoTrigger)hwMgr.GetHardware("ToronadoTrigger");
            this.m_ToronadoGate = (ToronadoGate)hwMgr.GetHardware("ToronadoGate");
            this.m_AifSignalRoute =
            (SAAifSignalRoute)hwMgr.GetHardware("AifSignalRoute");
            this.m_OverloadDetector = (OverloadDetector)hwMgr.GetHardware("OverloadDetector");
            this.m_BusCtrl = (ILBControl)hwMgr.GetHardware("ILBControl");
            this.m_chirpConfig = hwMgr.GetHardware("ChirpSweepConfig") as ChirpSweepConfig;
        }

        /// <summary>
        /// Returns false when either cast fails, but still shuts down the trigger and syncs the
        /// bus. If only the result cast fails, m_Config is already replaced while m_Result keeps
        /// its previous value.
        /// </summary>
        public override bool EarlyConfigure(SacqBaseConfig config, SacqBaseResult result)
        {
            bool success = false;
            try
            {
                this.m_Config = (SacqFreqCountConfig)config;
                this.m_Result = (SacqFreqCountResult)result;
                success = true;
            }
            catch (InvalidCastException) { }

            //  shutdown trigger & reset the trigger system
            if (m_ToronadoTrigger != null)
            {
                // If the cast above failed, m_Config keeps its previous value, or null on first
                // use, so the trigger config of the config passed in is used.
                m_ToronadoTrigger.ShutdownTrigger(config.TriggerConfig);
            }

            if (m_BusCtrl != null)
            {
                m_BusCtrl.SyncIo();
            }

            return success;
        }

        /// <summary>
        /// This is the normal configuration routine.  Called after setting sweep specific parameters.
        /// </summary>
        /// <param name="abortHandler"></param>
        /// <returns></returns>
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            // Each failing hardware step returns false at once, so later steps are skipped and
            // settings already written stay in the hardware.
            bool success = true;

            //  configure prefilter compensation
            if (m_ToronadoDigitalIf != null && m_AifSignalRoute != null && m_Config.UsePrefilterCompensation)
            {
                m_ToronadoDigitalIf.SetPrefilterCompensation(
                        m_Config.IfBw,
                        m_Config.IfBwType,
                        m_AifSignalRoute.PrefilterBandWidthInHz,
                        m_AifSignalRoute.Prefilter);
            }

            // A DIFInvQ of 2 leaves the current InvQ setting untouched; any other value is written
            // through.
            if (m_Config.DIFInvQ != 2)
            {
                m_ToronadoDigitalIf.InvQ = m_Config.DIFInvQ;
            }

            //  Set the IF filter bandwidth
            this.m_ToronadoDigitalIf.VideoDecimation = (uint)m_Config.VideoDecimation;
            // Stores whatever bandwidth SetIfBandwidth reports, not the requested IfBw.
            m_Result.ActualIFBW = m_ToronadoDigitalIf.SetIfBandwidth(
                m_Config.IfBw,
                m_Config.IfBwType,
                m_Config.SacqReqType);

            //  set timing to free-run (don't sync to sweep)
            ToronadoTrigger.TimingConfig timingConfig = new ToronadoTrigger.TimingConfig();
            // Reset first so any timing field not set below has its reset value; sweep length 1
            // with zero bucket length and zero compensation delays gives the free-running timing.
            timingConfig.Reset();
            timingConfig.SweepLength = 1;
            timingConfig.BucketLength = 0;
            timingConfig.CompLagDelay = 0;
            timingConfig.CompLeadDelay = 0;
            this.m_ToronadoDigitalIf.MixMod = 0;
            if (!m_ToronadoTrigger.SetupTiming(timingConfig))
            {
                return false;
            }

            // configure the trigger system
            if (!m_ToronadoTrigger.SetupTrigger(m_Config.TriggerConfig, abortHandler))
            {
                return false;
            }

            //  minimum gate time, scaled by the IF bandwidth
            double minTime = (0.15 / m_Config.IfBw); // sec

            //  adjust the gate length and gate delay to take into account
            //  the prefilter setling time
            double testGate = m_Config.GateConfig.GateDuration;

            // The chirp filter delay is added before clamping, so the limits below bound the total
            // gate time rather than the requested duration alone.
            if (m_chirpConfig != null && m_chirpConfig.UseChirpFilter)
            {
                // Start by adding the chirp filter delay
                testGate +=
                    m_ToronadoDigitalIf.PreviewTriggerDelayDueToChirpInSec(
                m_Config.IfBw,
                m_Config.IfBwType,
                SacqCaptureSELECT.sacqFreqCountcapture,
                0.0
                        );
            }

            // Lower limit is 0.15 / IfBw; for example an IfBw of 100 Hz gives 1.5 ms, so a
            // requested 1 ms gate becomes 1.5 ms.
            if (testGate < minTime)
            {

                testGate = minTime;
            }
            // Checked after the minimum, so it wins when 0.15 / IfBw exceeds 0.559 s (IfBw below
            // about 0.268 Hz); a requested 0.8 s gate becomes 0.559 s.
            if (testGate > MAX_GATE_LENGTH)
            {
                // hardware can't handle more than the max gate length
                testGate = MAX_GATE_LENGTH;
            }
            // Writes the clamped value back into m_Config's gate configuration, which SetupGate
            // then reads.
            m_Config.GateConfig.GateDuration = testGate;

            //  set up the gate timing and lag
            if (!m_ToronadoGate.SetupGate(m_Config.GateConfig))
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// Nothing to align for a frequency count; always succeeds.
        /// </summary>
        public override bool PreAlign(AbortHandler abortHandler)
        {
            return true;
        }

        #endregion

        #region Trigger, Acquisition and Post Acquisition related methods

        /// <summary>
        /// Disables the count, pulses the clear bit high then low, and re-enables it, so each
        /// acquisition counts from a cleared state; the overload detector is armed here so
        /// PostAcquire sees this acquisition's status.
        /// </summary>
        public override SacqReturnCODE SetupTrigger(AbortHandler abortHandler)
        {
            //  clear the frequency count algorithm
            this.m_ToronadoDigitalIf.FreqCountEnable = false;
            this.m_ToronadoDigitalIf.FreqCountClear = true;
            this.m_ToronadoDigitalIf.FreqCountClear = false;
            this.m_ToronadoDigitalIf.FreqCountEnable = true;
            m_OverloadDetector.Arm();
            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// A false from the hardware trigger is reported as a trigger failure.
        /// </summary>
        public override SacqReturnCODE ArmTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE returnCode = SacqReturnCODE.sacqReturnOK;

            if (!m_ToronadoTrigger.ArmTrigger(m_Config.TriggerConfig, abortHandler))
            {
                return SacqReturnCODE.sacqReturnTRIGGER_FAILURE;
            }
            return returnCode;
        }

        /// <summary>
        /// Any non-OK trigger result is returned unchanged. After a verified trigger, only a
        /// triggered gate with GateAndImmediateTrigger source is accepted; every other gate setup
        /// returns SPEC_INVALID without enabling the gate.
        /// </summary>
        public override SacqReturnCODE VerifyTrigger(AbortHandler abortHandler)
        {
            SacqReturnCODE sacqReturnCode = this.m_ToronadoTrigger.VerifyTrigger(m_Config.TriggerConfig, abortHandler);

            //  if trigger verified
            if (sacqReturnCode == SacqReturnCODE.sacqReturnOK)
            {
                //  arm the gate if triggered gate used
                if (m_Config.GateConfig.GateMethod == GateMethod.TriggeredGate &&
                    GateSource.GateAndImmediateTrigger == m_Config.GateConfig.GateSource)
                {
                    // The return value of EnableGate is not checked; a gate problem shows up in
                    // VerifyGateEnd below.
                    m_ToronadoGate.EnableGate(m_Config.GateConfig, abortHandler);
                }
                else
                {
                    sacqReturnCode = SacqReturnCODE.sacqReturnSPEC_INVALID;
                    return sacqReturnCode;
                }
            }
            else
            {
                return sacqReturnCode;
            }

            // wait for gate to finish
            if (!this.m_ToronadoGate.VerifyGateEnd(abortHandler) ||
                !this.m_ToronadoDigitalIf.VerifyCountDone(abortHandler))
            {
                // The || short-circuits, so the count-done check only runs after the gate end is
                // verified.
                return SacqReturnCODE.sacqReturnTRIGGER_FAILURE;
            }

            return SacqReturnCODE.sacqReturnOK;
        }

        /// <summary>
        /// Normal data retrieval and conversion to output baseband frequency count.
        /// </summary>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            // Returns false without reading any register when config or result is null.
            bool success = false;
            double ifFreqCount = 0.0;

            if (this.m_Config != null && this.m_Result != null)
            {
                // The shifts keep only low register bits as signed or unsigned values: zcount
                // keeps 29 bits signed, dPhase 17 bits as a signed fraction of a cycle, cPeriod 29
                // bits unsigned.
                int zcount = this.m_ToronadoDigitalIf.ZeroCrossCount;
                int dPhase = this.m_ToronadoDigitalIf.DeltaPhase;
                uint cPeriod = this.m_ToronadoDigitalIf.CountPeriod;
                double clockRate = ToronadoDigitalIf.SampleClockRate;

                //  unpack & normalize the data to the ADC clock rate
                double nZcrossCount = ((double)(zcount << 3)) / 8.0;
                // For example a dPhase of 0x8000 shifts to 2^30, giving 0.5.
                double nDphase = ((double)(dPhase << 15)) / CONST_2_31;
                double nCperiod = ((double)(cPeriod << 3)) / 8.0;

                // With zcount 1000, nDphase 0.5 and cPeriod 4000 this gives clockRate × 1000.5 /
                // 4000, about 0.2501 × clockRate. A zero nCperiod gives infinity or NaN, not an
                // exception.
                ifFreqCount = clockRate * ((nZcrossCount + nDphase) / nCperiod);
                this.m_Result.IFFreqCount = ifFreqCount;

                success = true;
            }
            return success;
        }

        /// <summary>
        /// Anything to do after the measurement portion of the acquisition
        /// </summary>
        /// <returns></returns>
        public override bool PostAcquire()
        {
            // ReportStatus is called before Overloaded is read, and the flag is copied into the
            // result.
            bool success = true;
            //  look for ADC overload
            m_OverloadDetector.ReportStatus();
            m_Result.ADCOverRange = m_OverloadDetector.Overloaded;

            return success;
        }

        public override bool FinalPostProcess()
        {
            return true;
        }


        /// <summary>
        /// Do anything to shut down HW after last trigger.
        /// </summary>
        /// <returns></returns>
        public override bool DoneWithHw()
        {
            // Each hardware object is null-checked but m_Config is not. The count clear is pulsed
            // as in SetupTrigger, but the count is left disabled.
            bool success = true;

            //  shutdown the trigger
            if (m_ToronadoTrigger != null)
            {
                m_ToronadoTrigger.ShutdownTrigger(m_Config.TriggerConfig);
            }

            //  shut down any active gate
            if (m_ToronadoGate != null)
            {
                m_ToronadoGate.ShutdownGate();
            }
            //  shutdown the frequency count algorithm

            if (m_ToronadoDigitalIf != null)
            {
                this.m_ToronadoDigitalIf.FreqCountEnable = false;
                this.m_ToronadoDigitalIf.FreqCountClear = true;
                this.m_ToronadoDigitalIf.FreqCountClear = false;
            }

            return success;
        }


        #endregion

        #region Signal and Marker Preview

        /// <summary>
        /// Only previews values without configuring hardware. Any exception, such as a result that
        /// is not a SacqFreqCountResult or an unbound digital IF, gives false, and result fields
        /// already written stay.
        /// </summary>
        public override bool PreviewSetupData(SacqBaseConfig config, SacqBaseResult result)
        {
            bool success = true;

            try
            {
                SacqFreqCountResult freqResult = (SacqFreqCountResult)result;
                result.ActualIFBW = this.m_ToronadoDigitalIf.PreviewIfBandwidth(
                    config.IfBw, config.IfBwType);
                result.DecimationRatio = m_ToronadoDigitalIf.PreviewIQDecRate(
                    config.IfBw, config.IfBwType, config.VideoDecimation);
                result.IfBwDelay = m_ToronadoDigitalIf.PreviewIfBwDelay(
                    config.IfBw, config.IfBwType, SacqCaptureSELECT.sacqFreqCountcapture);
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }

        #endregion
    }
}
