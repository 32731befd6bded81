/*
 * Programs a default source step and then lets service commands override or read back individual
 * IQ calibration values and DAC constants. Bind fetches the calibrator, the CRFS hardware and the
 * source API wrapper by name, and every other method uses them, so Bind must run first. Init fills
 * the shared step settings with fixed defaults, asks the calibrator for a result and passes both,
 * with a fresh latch set, through each hardware setup call before programming the step. SetIQ,
 * GetIQ and ClearCalOverrides all refresh the latch set, and SetIQ and ClearCalOverrides also
 * change the same step settings and calibration result that Init built.
 */
using System;
using System.Collections.Generic;
using Agilent.SAPhysics.CRFSPlay;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.Physics.HardwareManager;

namespace HADS.SigGen
{
    /// <summary>
    /// Miscelaneous services that set internal defaults for some
    /// of the RF parameters prior to attempting to take MXG measurements.
    /// </summary>
    public class SigGenService : LogicalMeasHW
    {
		#region Overrides of LogicalMeasHW
        /// <summary>
        /// Creates the step settings with its own TimeStepData so Init can write frequency and
        /// amplitude into it straight away; the calibration result stays null until Init or a
        /// calibrating service command fills it.
        /// </summary>
        public SigGenService()
        {
            this.m_CurrentStepSettings = new CWSourceSegmentInfo();
            this.m_CurrentStepSettings.RequestedSourceStep = new Agilent.SAPhysics.CRFSPlay.TimeStepData();
            this.m_CalResult = null;
        }

        /// <summary>
        /// Every service method reads or changes the object held here, so replacing it changes
        /// which settings later calls calibrate against.
        /// </summary>
        public CWSourceSegmentInfo CurrentStepSettings
        {
            get { return this.m_CurrentStepSettings; }
            set { this.m_CurrentStepSettings = value; }
        }

        /// <summary>
        /// Physics-specific-
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // These lookups are the only place the three references are set; Init and every public
            // method dereference them.
            this.m_CRFSCalibrator = ((CRFSCalibrator)(hwMgr.GetHardware("CRFSCalibrator")));
            this.m_CRFSHardware = ((CRFSHardware)(hwMgr.GetHardware("CRFSHardware")));
            this.m_SourceApi = ((SourceApiWrapper)(hwMgr.GetHardware("SourceApiWrapper")));

        }

        public override void Init()
        {
            // The latch set returned here is handed to each Setup call below and kept in a field
            // so later service commands can reuse it.
            this.m_LatchSet = this.m_CRFSHardware.SetHardwareState(0);
            this.m_CurrentStepSettings.RequestedSourceStep.Frequency = 1e+009;
            this.m_CurrentStepSettings.RequestedSourceStep.Amplitude = -100;
            this.m_CurrentStepSettings.RFPath = CRFSourceRFIO.RFOut;
            this.m_CurrentStepSettings.TargetOpStageAttenuation = -2;
            // The calibration result must be computed from the defaults above before any Setup
            // call, because each Setup call takes it; ProgramStep runs last, after every Setup
            // call has written into the latch set.
            this.m_CalResult = this.m_CRFSCalibrator.GetCalibrationResult(this.m_CurrentStepSettings);
            this.m_CRFSHardware.SetupSynthesizer(this.m_CurrentStepSettings, this.m_CalResult, this.m_LatchSet);
            this.m_CRFSHardware.SetupModulator(this.m_CurrentStepSettings, this.m_CalResult, this.m_LatchSet);
            this.m_CRFSHardware.SetupAttenuator(this.m_CurrentStepSettings, this.m_CalResult, this.m_LatchSet);
            this.m_CRFSHardware.SetupOutputAttenuator(this.m_CurrentStepSettings, this.m_CalResult, this.m_LatchSet);
            this.m_CRFSHardware.SetupALCLoop(this.m_CurrentStepSettings, this.m_CalResult, this.m_LatchSet);
            this.m_CRFSHardware.ProgramStep();
        }
        #endregion

        #region public API
        /// <summary>
        /// Specific calibration commands are overwritten.
        /// Values can be restored by calling ->ClearCalOverrides.
        /// Calibrates to the frequency listed in CurrentStepSettings.
        /// </summary>
        public void SetIQ(CRFSourceServiceCommand cmd, double input)
        {
            // The input is truncated toward zero for the DAC cases, so 1.9 becomes 1 and -1.9
            // becomes -1; the later casts to ushort and short wrap out-of-range values in an
            // unchecked context, e.g. 70000 becomes 4464 as a ushort.
            int intInput = (int)input;
            // These three steps run for every command, including ones with no matching case, which
            // then change nothing beyond them.
            this.m_CRFSHardware.SetNumberOfSetpoints(1);
            this.m_CRFSHardware.ApplySequencerMode(false);
            this.m_LatchSet = this.m_CRFSHardware.SetHardwareState(0);
            switch (cmd)
            {
                case CRFSourceServiceCommand.SetIGain:  // 10
                    // Passing true sets the override for this value; ClearCalOverrides passes
                    // false for the same six values, and ProgramIQ pushes the change to the
                    // hardware.
                    this.m_CRFSHardware.HardwareInfo.FeldsparIGain.setCalValue(true, input);
                    this.m_CRFSHardware.ProgramIQ();
                    break;

                case CRFSourceServiceCommand.SetQGain:  // 11
                    this.m_CRFSHardware.HardwareInfo.FeldsparQGain.setCalValue(true, input);
                    this.m_CRFSHardware.ProgramIQ();
                    break;

                case CRFSourceServiceCommand.SetIDacGain:  // 12
                    this.m_CRFSHardware.HardwareInfo.IGainDac.setCalValue(true, (ushort)intInput);
                    this.m_CRFSHardware.ProgramIQ();
                    break;

                case CRFSourceServiceCommand.SetQDacGain:   // 13
                    this.m_CRFSHardware.HardwareInfo.QGainDac.setCalValue(true, (ushort)intInput);
                    this.m_CRFSHardware.ProgramIQ();
                    break;

                case CRFSourceServiceCommand.SetIOffset:   // 14 (signed 16bit)
                    this.m_CRFSHardware.HardwareInfo.IDacOffset.setCalValue(true, (short)intInput);
                    this.m_CRFSHardware.ProgramIQ();
                    break;

                case CRFSourceServiceCommand.SetQOffset:    // 15 (signed 16 bit)
                    this.m_CRFSHardware.HardwareInfo.QDacOffset.setCalValue(true, (short)intInput);
                    this.m_CRFSHardware.ProgramIQ();
                    break;

                case CRFSourceServiceCommand.SetIQRmsThroughWaveformType:   // 16
                    // The waveform type is forced to List only while the calibration result and
                    // modulator setup are computed, then put back so later calibrations see the
                    // original type; m_CalResult keeps the result computed under List.
                    CRFSWaveformType originalWaveformType =
                        this.m_CurrentStepSettings.RequestedSourceStep.WaveformType;
                    this.m_CurrentStepSettings.PlatformRms = input;
                    this.m_CurrentStepSettings.BypassStoredPlatformRms = true;
                    this.m_CurrentStepSettings.RequestedSourceStep.RMS = input;
                    this.m_CurrentStepSettings.RequestedSourceStep.WaveformType = CRFSWaveformType.List;
                    this.m_CalResult = this.m_CRFSCalibrator.GetCalibrationResult(
                        this.m_CurrentStepSettings);
                    this.m_CRFSHardware.SetupModulator(this.m_CurrentStepSettings,
                        this.m_CalResult, this.m_LatchSet);
                    this.m_CurrentStepSettings.RequestedSourceStep.WaveformType = originalWaveformType;
                    this.m_CRFSHardware.ProgramIQ();
                    break;

                case CRFSourceServiceCommand.SetIQRmsTarget:    // 17
                    // The bypass flag is set together with the new target; ClearCalOverrides
                    // clears the flag but leaves IQRmsTarget at its last value.
                    this.m_CurrentStepSettings.BypassStoredIQRmsTarget = true;
                    this.m_CurrentStepSettings.IQRmsTarget = input;
                    this.m_CalResult = this.m_CRFSCalibrator.GetCalibrationResult(
                        this.m_CurrentStepSettings);
                    this.m_CRFSHardware.SetupModulator(this.m_CurrentStepSettings,
                        this.m_CalResult, this.m_LatchSet);
                    this.m_CRFSHardware.ProgramIQ();
                    break;

                case CRFSourceServiceCommand.SetIQDcI:      // 8
                    // need to stop ARB source first, because "IQ" conflicts with that DAC constant
                    m_SourceApi.SourceApi.Stop();
                    // The new constant reaches the hardware only when Apply runs after it.
                    m_SourceApi.SourceApi.DacConstant.I = input;
                    m_SourceApi.SourceApi.Apply();
                    break;

                case CRFSourceServiceCommand.SetIQDcQ:      // 9
                    // need to stop ARB source first, because "IQ" conflicts with that DAC constant
                    m_SourceApi.SourceApi.Stop();
                    m_SourceApi.SourceApi.DacConstant.Q = input;
                    m_SourceApi.SourceApi.Apply();
                    break;

                case CRFSourceServiceCommand.SetIQCenterFrequency:  // 18
                    // Only channel 0 is changed; Apply commits the source state before ProgramIQ
                    // runs.
                    m_SourceApi.SourceApi.Channels[0].CenterFrequency = input;
                    m_SourceApi.SourceApi.Apply();
                    this.m_CRFSHardware.ProgramIQ();
                    break;

                case CRFSourceServiceCommand.SetIQImbalance:        // 19
                    // The new imbalance goes through a fresh calibration result and modulator
                    // setup, as the RMS target case does.
                    this.m_CurrentStepSettings.BypassStoredIQImbalance = true;
                    this.m_CurrentStepSettings.IQImbalance = input;
                    this.m_CalResult = this.m_CRFSCalibrator.GetCalibrationResult(
                        this.m_CurrentStepSettings);
                    this.m_CRFSHardware.SetupModulator(this.m_CurrentStepSettings,
                        this.m_CalResult, this.m_LatchSet);
                    this.m_CRFSHardware.ProgramIQ();
                    break;
            }
        }

        /// <summary>
        /// Physics-specific-
        /// Gets IQ data values based off of the request
        /// </summary>
        public double GetIQ(CRFSourceServiceCommand cmd)
        {
            // Commands without a case return 0, but the latch set is still refreshed.
            double retVal = 0;
            this.m_LatchSet = this.m_CRFSHardware.SetHardwareState(0);
            switch (cmd)
            {
                case CRFSourceServiceCommand.GetIGain:      // 23
                    retVal = this.m_CRFSHardware.HardwareInfo.FeldsparIGain.Value;
                    break;

                case CRFSourceServiceCommand.GetQGain:      // 24
                    retVal = this.m_CRFSHardware.HardwareInfo.FeldsparQGain.Value;
                    break;

                case CRFSourceServiceCommand.GetIDacGain:   // 25
                    retVal = (double)this.m_CRFSHardware.HardwareInfo.IGainDac.Value;
                    break;

                case CRFSourceServiceCommand.GetQDacGain:   // 26
                    retVal = (double)this.m_CRFSHardware.HardwareInfo.QGainDac.Value;
                    break;

                case CRFSourceServiceCommand.GetIOffset:    // 27
                    retVal = (double)this.m_CRFSHardware.HardwareInfo.IDacOffset.Value;
                    break;

                case CRFSourceServiceCommand.GetQOffset:    // 28
                    retVal = (double)this.m_CRFSHardware.HardwareInfo.QDacOffset.Value;
                    break;

                case CRFSourceServiceCommand.GetIQImbalance:   // 30
                    // The imbalance and RMS target are read from the hardware info, not from the
                    // step settings that SetIQ writes.
                    retVal = this.m_CRFSHardware.HardwareInfo.IQImbalance;
                    break;

                case CRFSourceServiceCommand.GetIQRmsTarget:    // 29
                    retVal = this.m_CRFSHardware.HardwareInfo.IQRmsTarget;
                    break;

                case CRFSourceServiceCommand.GetIDCValue:       // 21
                    // The DC values come from the source API, so they show what SetIQDcI,
                    // SetIQDcQ, ResetState-style writes or ClearCalOverrides last set.
                    retVal = m_SourceApi.SourceApi.DacConstant.I;
                    break;

                case CRFSourceServiceCommand.GetQDCValue:       // 22
                    retVal = m_SourceApi.SourceApi.DacConstant.Q;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Physics-specific-
        /// Reloads the calibration database.  Useful for
        /// "learning mode" values.
        /// </summary>
        public void ReloadCalibrationDataFromDatabase()
        {
            // Only the calibrator's stored data is reloaded; nothing is reprogrammed until a later
            // command recomputes the calibration result.
            m_CRFSCalibrator.ReloadSourceCalibrationDatafromDatabase();
        }

        /// <summary>
        /// Resets the CW parameters to arbitrary defaults.
        /// </summary>
        public void ClearCalOverrides()
        {
            this.m_LatchSet = this.m_CRFSHardware.SetHardwareState(0);
            this.m_CurrentStepSettings.BypassStoredIQImbalance = true;

            // Passing false for each of the six values drops any override that SetIQ set with
            // true.
            this.m_CRFSHardware.HardwareInfo.FeldsparIGain.setCalValue(false, 0);
            this.m_CRFSHardware.HardwareInfo.FeldsparQGain.setCalValue(false, 0);
            this.m_CRFSHardware.HardwareInfo.IGainDac.setCalValue(false, 0);
            this.m_CRFSHardware.HardwareInfo.QGainDac.setCalValue(false, 0);
            this.m_CRFSHardware.HardwareInfo.IDacOffset.setCalValue(false, 0);
            this.m_CRFSHardware.HardwareInfo.QDacOffset.setCalValue(false, 0);

            // Platform RMS returns to 1 and imbalance to 0 with their bypass flags cleared, so the
            // next calibration result is built from these values.
            this.m_CurrentStepSettings.BypassStoredPlatformRms = false;
            this.m_CurrentStepSettings.BypassStoredIQRmsTarget = false;
            this.m_CurrentStepSettings.PlatformRms = 1;
            this.m_CurrentStepSettings.BypassStoredIQImbalance = false;
            this.m_CurrentStepSettings.IQImbalance = 0;

            // reset DC envelope RMS value, if any
            this.m_CalResult = this.m_CRFSCalibrator.GetCalibrationResult(this.m_CurrentStepSettings);
            // The calibration result is recomputed after the step fields are reset, so the
            // modulator setup and ProgramIQ use the cleared values.
            this.m_CRFSHardware.SetupModulator(this.m_CurrentStepSettings,
                this.m_CalResult, this.m_LatchSet);

            this.m_CRFSHardware.ProgramIQ();

            // reset DC level back to zero for both DC DAC sources,
            // by writing the values directly to the source API
            m_SourceApi.SourceApi.DacConstant.I = 0;
            // Both DC constants are zeroed together and committed by a single Apply.
            m_SourceApi.SourceApi.DacConstant.Q = 0;
            m_SourceApi.SourceApi.Apply();
        }
        #endregion

		#region Module specific state
        /// <summary>
        /// The step settings object is changed in place by SetIQ and ClearCalOverrides, the latch
        /// set is replaced by every public call, and the calibration result is null until Init or a
        /// calibrating command sets it.
        /// </summary>
        CWSourceSegmentInfo m_CurrentStepSettings;
        CRFSPrestoLatchSet m_LatchSet;
		CRFSCalibrationResult m_CalResult;
        #endregion

		#region Submodule references
        /// <summary>
        /// These are assigned only in Bind.
        /// </summary>
        CRFSCalibrator m_CRFSCalibrator;
        CRFSHardware m_CRFSHardware;
        SourceApiWrapper m_SourceApi;
        #endregion

        #region Utility Functions
        /// <summary>
        /// Converts a value between -1.0 and +1.0 to an
        /// integer between -8388608 and 8388607, inclusive.
        /// </summary>
        /// <param name="dval">Value to convert.  Assumed to be between -1.0 and 1.0 inclusive</param>
        /// <returns>Value, scaled so that +1.0 produces +8388607 (the maximum value held by a signed 24-bit number)</returns>
        private int ToSample(double dval)
        {
            return (int)Math.Round((Math.Min((float)(0x7FFFFF), Math.Max(-0x800000, dval * 0x800000))));
        }
        private double FromSample(int ival)
        {
            return Math.Round((Math.Min(1.0f, Math.Max(-1.0, ival / (double)(8388608)))));
        }
        #endregion
    }
}
