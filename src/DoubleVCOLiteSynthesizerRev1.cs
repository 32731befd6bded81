/*
 * Adds no members, so it behaves exactly like DoubleVCOLiteSynthesizer.
 */
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class DoubleVCOLiteSynthesizerRev1 : DoubleVCOLiteSynthesizer
    {
        public DoubleVCOLiteSynthesizerRev1()
        {
        }
    }
}
