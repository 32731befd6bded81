// Stand-in for the host framework's hardware discovery settings (namespace Agilent.Test.Physics):
// the host hands one in; the HwMgr stand-in does no discovery.
namespace Agilent.Test.Physics
{
    /// <summary>What hardware discovery must find; carried, not used, by the stand-in.</summary>
    public class HardwareDiscoveryRequirementsFactory
    {
    }
}
