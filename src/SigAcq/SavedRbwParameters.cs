/*
 * Plain holder for six unsigned values, with no behaviour beyond storing them as public fields.
 */
using Agilent.Physics.NativeWrapper;

namespace HADS.SigAcq
{
    public class SavedRbwParameters
    {
        public uint DecCoarse;
        public uint DecFine;
        public uint DecSquared;
        public uint DecSquared_2;
        public uint InterpScale;
        public uint InterpScale_2;
    }
}
