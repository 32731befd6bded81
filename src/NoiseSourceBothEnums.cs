namespace HADS
{
    /// <summary>
    /// Defines the IF bandwidth filter type
    /// </summary>
    public enum IfBwTypeSELECT
    {
        ifbwGAUSSIAN,
        ifbwFLATTOP,
        ifbwCUSTOM,
        /// <summary>
        /// The IF bandwidth is only approximated: a Gaussian channel filter scaled to the sample
        /// rate gives it (SacqT2IQGenerator).
        /// </summary>
        ifbwAPPROXIMATE,
        /// <summary>
        /// ifbwUNKNOWN comes last, so the known types keep their ordinals 0 to 2.
        /// </summary>
        ifbwUNKNOWN
    }

    /// <summary>
    /// User requested setting for Local Oscillator Band control
    /// </summary>
    public enum ConfigureLOBand
    {
        /// <summary>
        /// Auto is 0, so the default lets the driver choose.
        /// </summary>
        Auto,   // Let the driver choose LO Band settings
        Manual  // LO Band settings have been set explicitly before calling CommitSettings
    }

    /// <summary>
    /// User requested setting for Loop Gain control
    /// </summary>
    public enum ConfigureLoopGain
    {
        Auto,   // Let the driver choose Loop Gain settings
        Manual  // Loop Gain settings have been set explicitly before calling CommitSettings
    }

    /// <summary>
    /// User requested setting for Modulus Selection control
    /// </summary>
    public enum ConfigureModulusSelect
    {
        Auto,   // Let the driver choose Modulus Selection settings
        Manual,  // Modulus Selection settings have been set explicitly before calling CommitSettings

    }

    /// <summary>
    /// User requested setting for Reference Dither control
    /// </summary>
    public enum ConfigureRefDither
    {
        Auto,   // Let the driver choose Reference Dither settings
        Manual   // Reference Dither settings have been set explicitly before calling CommitSettings
    }

    /// <summary>
    /// User requested setting for Reference Select control
    /// </summary>
    public enum ConfigureRefSelect
    {
        Auto,   // Let the driver choose Reference Select settings
        Manual  // Reference Select settings have been set explicitly before calling CommitSettings
    }

    /// <summary>
    /// Flags that combine; None means no errors.
    /// </summary>
    [System.Flags]
    public enum LOSegmentErrorMode
    {
        None = 0,
        LockError = 0x1,
        UnlockTimer = 0x2,
    }

    /// <summary>
    /// Indicates the sweep mode
    /// </summary>
    [System.Flags]
    public enum LOSweepMode
    {
        Swept = 0x1,
        Stepped = 0x2,
        ZeroSpan = 0x4,
        Tune = 0x10
    }
}
