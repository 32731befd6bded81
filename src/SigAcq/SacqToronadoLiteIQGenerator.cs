/*
 * Narrowband IQ generator for a lighter front end: after the base LateConfigure, Q inversion is
 * set from the current mixer band route instead of the spectral inversion flag. UWBand4, UWBand5
 * and UWBand6 clear InvQ; every other band sets it.
 */
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class SacqToronadoLiteIQGenerator : SacqToronadoIQGenerator
    {
		SAFrontEndLite m_FrontEnd;

		public override void Bind(HardwareManager hwMgr)
		{
			m_FrontEnd = (SAFrontEndLite)hwMgr.GetHardware("FrontEnd");
			base.Bind(hwMgr);
		}


        //================================================================
        // FUUNCTION: LateConfigure
        // DESCRIPTION: Enables Inv Q on the mixer paths.  Other paths use inv I
        //              Currently, only Bands 4, 5 and 6 are not Q Inverted
        // RETURNS: 
        //
        //================================================================
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            bool useBaseBandSuccess = base.LateConfigure(abortHandler);
            // Without a front end the base InvQ stays; the band override also runs when the base
            // step failed, and the base status is returned unchanged.
            if (m_FrontEnd != null)
            {
                MixFreqBandRouteSelectEnum currentBand = m_FrontEnd.MixFreqBandRoute;
                if (((uint)currentBand == (uint)MixFreqBandRouteSelectEnum.UWBand4)          ||
                    ((uint)currentBand == (uint)MixFreqBandRouteSelectEnum.UWBand5)          ||
                    ((uint)currentBand == (uint)MixFreqBandRouteSelectEnum.UWBand6))
                {
                    m_ToronadoDigitalIf.InvQ = 0;
                }
                else
                {
                    m_ToronadoDigitalIf.InvQ = 1;
                }
            }
            return (useBaseBandSuccess);
        }
    }
}
