// Stand-in for the host framework: the types of namespace Agilent.Physics.RFModeling.AutoRanging that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.RFModeling.AutoRanging
{
    public enum RangingMode { LowestGain, RFRange }
    public partial class RFModelStore
    {
        public static global::Agilent.Physics.RFModeling.AutoRanging.RFModelStore Deserialize(string xmlFilename) { return default; }
        public void Bind() { }
        public object GetRFModel(string rFModelName) { return default; }
    }

}
