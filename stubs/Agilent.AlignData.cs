// Stand-in for the host framework: the types of namespace Agilent.AlignData that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.AlignData
{
    public partial class DigitalIfPathPERows
    {
        public static uint DifNarrowBandwidthDelay { get; set; }
    }
    public partial class DigitalIfPathVideoTriggerDelaysAnalogRows
    {
        public static uint DifNarrowBandwidthVideoTriggerDelayAnalog { get; set; }
    }
    public partial class DigitalIfPathVideoTriggerDelaysDigitalRows
    {
        public static uint DifNarrowBandwidthVideoTriggerDelayDigital { get; set; }
    }
    public partial class RFPreselectorRouteSELECT
    {
        public static uint passPreselector { get; set; }
    }

}
