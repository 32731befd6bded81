namespace HADS
{
    public class FeldsparWBDIFRfFreqRespCompensator : FeldsparRfFreqRespCompensator
    {
        /// <summary>
        /// Gets frequency to be considered passband.  Used in the final processing of the alignment results.
        /// </summary>
        /// <returns>
        /// Returns the total passband bandwidth in Hz.
        /// </returns>
        public override double GetBw()
        {
            double bw = 0;
            if (m_ReceiverApi != null && m_ReceiverApi.ReceiverApi != null)
            {
#pragma warning disable 612, 618
                // Unlike the dual phase compensator, the passband here is the input sample rate
                // itself, not twice it. It is 0 when no receiver is bound.
                bw = m_ReceiverApi.ReceiverApi.Channels[0].InputSampleRate;
#pragma warning restore 612, 618
            }
            return bw;
        }
    }
}
