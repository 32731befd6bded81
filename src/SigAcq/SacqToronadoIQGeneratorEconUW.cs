/*
 * Narrowband IQ generator for a front end with mixer band routes: after the base LateConfigure, Q
 * inversion is set from the current band instead of the spectral inversion flag. RFBand0, UWBand1
 * and UWBand7 get InvQ 1 and every other band gets 0.
 */
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class SacqToronadoIQGeneratorEconUW : SacqToronadoIQGenerator
    {
		EconomyUWaveSAFrontEndRev1 m_FrontEnd;

		public override void Bind(HardwareManager hwMgr)
		{
			// Bound before base.Bind; the direct cast throws if the object is missing or of
			// another type.
			m_FrontEnd = (EconomyUWaveSAFrontEndRev1)hwMgr.GetHardware("FrontEnd");
			base.Bind(hwMgr);
		}


        //================================================================
        // FUUNCTION: LateConfigure
        // DESCRIPTION: Enables odd-numbered mixer paths to have Inv Q.  Even-numbered paths use inv I
        // RETURNS: 
        //
        //================================================================
        public override bool LateConfigure(AbortHandler abortHandler)
        {
            bool useBaseBandSuccess = base.LateConfigure(abortHandler);
            // Without a front end the base InvQ stays; the band override also runs when the base
            // step failed, and the base status is returned.
            if (m_FrontEnd != null)
            {
                MixFreqBandRouteSelectEnum currentBand = m_FrontEnd.MixFreqBandRoute;
                if (currentBand == MixFreqBandRouteSelectEnum.RFBand0       ||
                    currentBand == MixFreqBandRouteSelectEnum.UWBand1       ||
                    currentBand == MixFreqBandRouteSelectEnum.UWBand7)
                {
                    m_ToronadoDigitalIf.InvQ = 1;
                }
                else
                {
                    m_ToronadoDigitalIf.InvQ = 0;
                }
            }
            return (useBaseBandSuccess);
        }
    }


}
