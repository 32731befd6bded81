/*
 * Callback shapes and keys for reporting front-end capabilities: one delegate sends a capability
 * with a double, the other sends it with a bool.
 */
namespace HADS
{
    public delegate void FrontEndCapabilityHandler(FrontEndCapabilityEnum capability, double value);

    public delegate void FrontEndComponentHandler(FrontEndCapabilityEnum capability, bool value);

    /// <summary>
    /// Holds both numeric limit and step entries and presence entries, all usable as the key for
    /// either delegate.
    /// </summary>
    public enum FrontEndCapabilityEnum
    {
        RFPreampMinGain,
        RFPreampMaxGain,
        RFPreampStepInDB,
        UWavePreampMinGain,
        UWavePreampMaxGain,
        UWavePreampStepInDB,
        MechAttenMinInDB,
        MechAttenMaxInDB,
        MechAttenStepInDB,
        Preselector,
        PreselectorBypass,
        LowBandSwitchBypass,
        AutoFeGainPresent,
        AutoFeGainStepInDB,
        AutoFeGainMin,
        AutoFeGainMax,
        AutoRfRangePresent,
        FeElectAttenuatorPresent,
        FeElectAttenuatorStepInDB,
        FeElectAttenuatorMin,
        FeElectAttenuatorMax,
    }
}
