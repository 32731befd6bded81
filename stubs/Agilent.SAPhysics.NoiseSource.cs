// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.NoiseSource that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.NoiseSource
{
    /// <summary>The form in which a smart noise source's EEPROM cal data is handed out: none, the raw
    /// index and data blocks, the PHX form, or the formatted table (model, serial, cal date, ENR per
    /// frequency).</summary>
    public enum EepromFormatType { None, Raw, PHX, SNSSDKTYPE }
    /// <summary>The kind of noise source driven: INTERNAL is a smart source whose ENR the analyzer
    /// reads from it, EXTERNAL a discrete source driven by the +28 V output.</summary>
    public enum NoiseSourceType { INTERNAL, EXTERNAL }

}
