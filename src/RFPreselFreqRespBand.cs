/*
 * Pairs a frequency response band, built from a mix band and start and stop frequencies, with an
 * RF preselector band-lock value, and exposes both read-only.
 */
using Agilent.Physics;

namespace HADS
{
	public class RFPreselFreqRespBand
	{
      RFPresel_BandLockEnum m_rfpreselBand;


      // FreqRespBand Stuff ...
      FreqRespBand m_freqRespBand;

        public RFPreselFreqRespBand(RFPresel_BandLockEnum rfpreselBand, MixFreqBandRouteSelectEnum band, double start, double stop)
		{
          m_freqRespBand = new FreqRespBand(band, start, stop);
          m_rfpreselBand = rfpreselBand;
		}

      /// <summary>
      /// A default instance has an empty FreqRespBand and BAND_UNDEFINED as its band lock.
      /// </summary>
      public RFPreselFreqRespBand()
      {
        m_freqRespBand = new FreqRespBand();
        m_rfpreselBand = RFPresel_BandLockEnum.RF_PRESEL_BANDLOCK_BAND_UNDEFINED;
      }

      public void CopyParameters(RFPreselFreqRespBand arg)
      {
          m_freqRespBand.CopyParameters(arg.FreqRespBand);
          m_rfpreselBand = arg.FilterBand;
      }

      /// <summary>
      /// Copies only the frequency band; the existing band lock is kept.
      /// </summary>
      public void CopyParameters(FreqRespBand arg)
      {
          m_freqRespBand.CopyParameters(arg);
      }

      public RFPresel_BandLockEnum FilterBand
      {
          get
          {
              return m_rfpreselBand;
          }
      }

      public FreqRespBand FreqRespBand
      {
          get
          {
              return m_freqRespBand;
          }
      }
    }
}
