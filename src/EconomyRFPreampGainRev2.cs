namespace HADS
{
    /// <summary>
    /// This is the RF Preamp gain hardware rev 2. Latch 0xFA, value 2 enables the RF Preamp.
    /// </summary>
    public class EconomyRFPreampGainRev2 : EconomyRFPreampGainRev1
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EconomyRFPreampGainRev2()
            : base()
        {
            m_sync = true;
            // Only the latch words differ from rev 1. Init builds the value map from these, so 0
            // dB maps to 0x0B and 20 dB to 0x02.
            EnablePALatchValue = 0x02;
            DisablePALatchValue = 0x0B;
            EnableLowLatchBits = 0x3;
            EnableHighLatchBits = 0xC;
            LowLatchShift = 0;
            HighLatchShift = 2;
            m_sync = false;
        }
    }
}
