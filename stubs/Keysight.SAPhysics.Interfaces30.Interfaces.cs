// Stand-in for the host framework: the types of namespace Keysight.SAPhysics.Interfaces30.Interfaces that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Keysight.SAPhysics.Interfaces30.Interfaces
{
    /// <summary>The framework's SA definitions table; src/ names it only in a using alias (SAKATypes) and calls no member.</summary>
    public partial class SAKADefinitions
    {
    }
}
