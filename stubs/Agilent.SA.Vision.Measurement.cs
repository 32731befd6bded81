// Stand-in for the host framework: the types of namespace Agilent.SA.Vision.Measurement that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SA.Vision.Measurement
{
    /// <summary>The four-wire delay measurement; src/ imports its static members (using static) and calls none.</summary>
    public static class FourWireDelayMeasurement
    {
    }
}
