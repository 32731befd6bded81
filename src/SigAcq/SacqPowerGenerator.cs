using Agilent.Physics;
using Agilent.Physics.Logging;


namespace HADS.SigAcq
{
    /// <summary>
    /// Power Acq Result Generator.
    /// </summary>
    public abstract class SacqPowerGenerator : SacqGenerator
    { }
}
