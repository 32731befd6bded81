/*
 * Sweep-related types: PLL mode, an index paired with a ratio, resolution and step-rate status,
 * segment kinds, step-calibration frequencies and validation results.
 */
namespace HADS
{
    public enum PLLMode
    {
        PFD,
        XOR,
        /// <summary>
        /// The loop is run by the fractional-N synthesizer.
        /// </summary>
        FracN,
    }

    public struct RatioIndex
    {
        public int Index;
        public double Ratio;
    }

    /// <summary>
    /// NA is 0, the default value, in both status enums.
    /// </summary>
    public enum ResolutionStatus
    {
        NA,
        OK,
        Stepped,
    }

    public enum StepRateStatus
    {
        NA,
        OK,
        StepRateCountError,
        ResolutionError,
    }

    public enum SegmentType
    {
        DataAcq,
        Transition,
        Retrace,
        Test,
        SetupDual,
        DataOutput,
    }

    public enum StepCalFrequency
    {
        setupFrequency,
        firstModelFrequency,
        secondModelFrequency,
        validationFrequency,
    }

    /// <summary>
    /// stepCalOkay is 5, not 0, so a default value reads as stepCalTooLow.
    /// </summary>
    public enum StepCalValidationResult
    {
        stepCalTooLow,
        stepCalJitter,
        stepCalMeasurementError,
        stepCalOverload,
        stepCalBadHardware,
        stepCalOkay,
        stepCalAbort,
    }
}
