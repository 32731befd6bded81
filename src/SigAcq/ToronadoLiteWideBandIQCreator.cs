/*
 * After the base wideband retrieval fills the interleaved I/Q buffer, negates each Q value when
 * the front end routes through UWBand4, UWBand5 or UWBand6; Bind supplies that front end, and
 * without it no inversion happens.
 */
using System;

using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
    public class ToronadoLiteWideBandIQCreator : ToronadoWideBandIQCreator
    {
        private SAFrontEndLite m_FrontEnd;
		public ToronadoLiteWideBandIQCreator()
			: base()
        {
            m_FrontEnd = null;
        }

		public override void Bind(HardwareManager hwMgr)
		{
			m_FrontEnd = (SAFrontEndLite)hwMgr.GetHardware("FrontEnd");
			base.Bind(hwMgr);
		}

		public override bool AutoRetrieval(AbortHandler abortHandler)
		{
			bool bResult = base.AutoRetrieval(abortHandler);

			if (m_FrontEnd != null)
			{
				MixFreqBandRouteSelectEnum ibBand = m_FrontEnd.MixFreqBandRoute;
				if (ibBand == MixFreqBandRouteSelectEnum.UWBand4 || ibBand == MixFreqBandRouteSelectEnum.UWBand5 || ibBand == MixFreqBandRouteSelectEnum.UWBand6)
				{
					double[] dbuf = (double[])m_IQResult.Signal.Data.Buffer;
					int offset = m_IQResult.Signal.Data.Offset;
					// Invert Q
					for (int i = 0; i < m_IQConfig.AcquisitionPoints * 2; i += 2)
						dbuf[offset + i + 1] = 0.0D - dbuf[offset + i + 1];
				}
			}
			return bResult;
		}
    }
}
