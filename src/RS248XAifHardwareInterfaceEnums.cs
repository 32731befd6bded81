namespace HADS 
{
    /// <summary>
    /// AIF 255 IF input configuration.
    /// </summary>
    public enum Aif255IfSignalRoutes
    {
        /// <summary>
        /// Route the IF MUX to IF-Input.
        /// </summary>
        /// <remarks>
        /// This routes IF-Input to IF-Bypass-Output.
        /// </remarks>
        IfInputToIfBypassOutput = 4,

        /// <summary>
        /// Use the maximum isolation path.
        /// </summary>
        /// <remarks>
        /// This routes the RF front end and calibrator switch to ADC via maximum isolation path.
        /// </remarks>
        MaxIsolationToAdc = 6,

        /// <summary>
        /// Route the IF MUX to IF-Input.
        /// </summary>
        /// <remarks>
        /// This routes IF-Input to SignalPath.
        /// </remarks>
        IfInputToSignalPath = 9,

        /// <summary>
        /// Route the IF MUX to Calibrator.
        /// </summary>
        /// <remarks>
        /// This routes the Calibrator to SignalPath.
        /// </remarks>
        CalibratorToSignalPath = 11,
    }

    /// <summary>
    /// AIF 255 RF output route.
    /// </summary>
    public enum Aif255RfOutputSignalRoutes
    {
        /// <summary>
        /// Route the RF output switch to External-Input.
        /// </summary>
        ExternalInputToRfOutput = 0,

        /// <summary>
        /// Route the RF output switch to Calibrator.
        /// </summary>
        CalibratorToRfOutput = 1,
    }

    /// <summary>
    /// AIF 255 Attenuation plan selection.
    /// </summary>
    public enum Aif255AttenuationPlans
    {
        /// <summary>
        /// Safe level attenuation Plan.
        /// </summary>
        Safe,

        /// <summary>
        /// Full attenuation plan.
        /// </summary>
        Full,
    }

    /// <summary>
    /// The AIF 255 Calibrator sources.
    /// </summary>
    public enum Aif255CalibratorSources
    {
        /// <summary>
        /// Use the step generator for calibration.
        /// </summary>
        StepGenerator,

        /// <summary>
        /// Use the CW generator for calibration.
        /// </summary>
        CwGenerator,
    }

    /// <summary>
    /// Step Generator output options.
    /// </summary>
    public enum Aif255StepGeneratorOutputModes
    {
        /// <summary>
        /// Use Calibration memory output.
        /// </summary>
        CalibrationMemory,

        /// <summary>
        /// Use the base band calibration counter.
        /// </summary>
        BasebandCalibrationCounter,

        /// <summary>
        /// Use the up converted calibration counter.
        /// </summary>
        UpconvertedCalibrationCounter,
    }

    /// <summary>
    /// Clock sources.
    /// </summary>
    public enum Aif255ClockSources
    {
        /// <summary>
        /// Use the on board backup clock.
        /// </summary>
        OnboardBackup,

        /// <summary>
        /// Use the frequency reference oscillator.
        /// </summary>
        FrequencyReference,

        /// <summary>
        /// Use the external clock.
        /// </summary>
        External,
    }

    /// <summary>
    /// ADC Power detector mode selection.
    /// </summary>
    public enum Aif255AdcPowerDetectorMode
    {
        /// <summary>
        /// Use the Root Mean Square mode.
        /// </summary>
        /// <remarks>
        /// POW_MODE = 0.
        /// </remarks>
        Rms,

        /// <summary>
        /// Use the Mean Absolute mode.
        /// </summary>
        /// <remarks>
        /// POW_MODE = 1.
        /// </remarks>
        MeanAbs,

        /// <summary>
        /// Use the Mean mode.
        /// </summary>
        /// <remarks>
        /// POW_MODE = 2.
        /// </remarks>
        Mean,
    }

    /// <summary>
    /// ADC Power detector slice selection.
    /// </summary>
    public enum Aif255AdcPowerDetectorSliceSelect
    {
        /// <summary>
        /// Select slice 0.
        /// </summary>
        /// <remarks>
        /// POW_SLICE_SEL = 0.
        /// </remarks>
        Slice0 = 0,

        /// <summary>
        /// Select slice 1.
        /// </summary>
        /// <remarks>
        /// POW_SLICE_SEL = 1.
        /// </remarks>
        Slice1 = 1,

        /// <summary>
        /// Select slice 2.
        /// </summary>
        /// <remarks>
        /// POW_SLICE_SEL = 2.
        /// </remarks>
        Slice2 = 2,

        /// <summary>
        /// Select slice 3.
        /// </summary>
        /// <remarks>
        /// POW_SLICE_SEL = 3.
        /// </remarks>
        Slice3 = 3,

        /// <summary>
        /// Select slice 4.
        /// </summary>
        /// <remarks>
        /// POW_SLICE_SEL = 4.
        /// </remarks>
        Slice4 = 4,

        /// <summary>
        /// Select slice 5.
        /// </summary>
        /// <remarks>
        /// POW_SLICE_SEL = 5.
        /// </remarks>
        Slice5 = 5,

        /// <summary>
        /// Select slice 6.
        /// </summary>
        /// <remarks>
        /// POW_SLICE_SEL = 6.
        /// </remarks>
        Slice6 = 6,

        /// <summary>
        /// Select slice 7.
        /// </summary>
        /// <remarks>
        /// POW_SLICE_SEL = 7.
        /// </remarks>
        Slice7 = 7,

        /// <summary>
        /// Select all slices.
        /// </summary>
        /// <remarks>
        /// POW_SLICE_SEL = 8.
        /// </remarks>
        AllSlices = 8,
    }

    /// <summary>
    /// AIF 255 ADC power state.
    /// </summary>
    public enum Aif255PowerStates
    {
        /// <summary>
        /// Low power applied to the ADC.
        /// </summary>
        LowPower,

        /// <summary>
        /// Medium power applied to the ADC.
        /// </summary>
        MediumPower,

        /// <summary>
        /// Full power applied to the ADC.
        /// </summary>
        HighPower,
    }

    /// <summary>
    /// AIF 255 Dual Voltmeter Multiplexer settings.
    /// </summary>
    public enum Aif255DualVoltmeterMux
    {
        /// <summary>
        /// Test input.
        /// </summary>
        aTestIn = 0,

        /// <summary>
        /// X3 test voltage.
        /// </summary>
        vTestX3 = 1,

        /// <summary>
        /// X2 test voltage.
        /// </summary>
        vTestX2 = 2,

        /// <summary>
        /// X1 test voltage.
        /// </summary>
        vTestX1 = 3,

        /// <summary>
        /// A3 test voltage.
        /// </summary>
        vTestA3 = 4,

        /// <summary>
        /// A2 test voltage.
        /// </summary>
        vTestA2 = 5,

        /// <summary>
        /// A1 test voltage.
        /// </summary>
        vTestA1 = 6,

        /// <summary>
        /// ADC Input Dc bias.
        /// </summary>
        ainDCbias = 7,

        /// <summary>
        /// ADC Input Dc bias sense.
        /// </summary>
        ainDCbias_sense = 8,

        /// <summary>
        /// ADC Voltage reference.
        /// </summary>
        adcRef_sense = 9,

        /// <summary>
        /// Vref A sense.
        /// </summary>
        vRefA_sense = 10,

        /// <summary>
        /// Vref X sense.
        /// </summary>
        vRefX_sense = 11,

        /// <summary>
        /// ACOM0.
        /// </summary>
        ACOM0 = 12,

        /// <summary>
        /// ACOM1.
        /// </summary>
        ACOM1 = 13,

        /// <summary>
        /// +2.5V Ref Mux.
        /// </summary>
        P2R5vref_mux = 14,

        /// <summary>
        /// ACOM2.
        /// </summary>
        ACOM2 = 15,
    }
}
