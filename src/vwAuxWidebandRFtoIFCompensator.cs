/*
 * Auxiliary wideband compensator whose base constructor receives addVWBands set true.
 */
namespace HADS
{
    public class vwAuxWidebandRFtoIFCompensator : AuxWidebandRFtoIFCompensator
    {
        public vwAuxWidebandRFtoIFCompensator() : base(true)
        {
        }
    }
}
