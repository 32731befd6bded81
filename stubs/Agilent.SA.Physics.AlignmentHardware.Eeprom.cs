// Stand-in for the host framework: the types of namespace Agilent.SA.Physics.AlignmentHardware.Eeprom that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SA.Physics.AlignmentHardware.Eeprom
{
    public partial class ReferenceR
    {
        public int Reference10M { get; set; }
    }
}
