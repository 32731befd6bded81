namespace HADS {

    /// <summary>
    /// AIF 1 GHz GPIO, Inputs to Backplane.
    /// </summary>
    public enum Aif1GHzSGpioInputs {
        /// <summary>
        /// Ordinals follow declaration order, 0 to 7.
        /// </summary>
        Static,
        Int_Swp,
        Trig1,
        Trig2,
        Settled,
        Sync,
        TenMHzClock,
        Unused
    }
    /// <summary>
    /// AIF 1 GHz GPIO, Outputs from Backplane.
    /// </summary>
    public enum Aif1GHzSignalsOutToBackplane {
        /// <summary>
        /// Ordinals follow declaration order, 0 to 3.
        /// </summary>
        StaticOrExternalTrig,
        Gpio1,
        Gpio2,
        Gpio3
    }
    /// <summary>
    /// AIF 1 GHz IF Inputs.
    /// </summary>
    public enum Aif1GHzIfInputs {
        Bypass,
        IfInput,
    }
    /// <summary>
    /// AIF 1 GHz IF Tilt.
    /// </summary>
    public enum Aif1GHzIfTilt {
        Path0,
        Path1,
        Path2,
        Path3,
    }
    /// <summary>
    /// AIF 1 GHz Outputs of Digitizer.
    /// </summary>
    public enum Aif1GHzDigitizerInputs {
        /// <summary>
        /// Unused holds ordinal 1, keeping OneMHzCalibrator at 2 and SynthesizedCalibrator at 3.
        /// </summary>
        IfInput,
        Unused,
        OneMHzCalibrator,
        SynthesizedCalibrator,
    }
    /// <summary>
    /// AIF 1 GHz External Trigger Inputs to Digitizer.
    /// </summary>
    public enum Aif1GHzDigitizerExtTrigInputs {
        Static,
        IntSwp,
        Trig1,
        Trig2,
    }
}
