/*
 * Swaps the codes: Bind maps 20 dB to code 0 and 0 dB to code 3.
 */
namespace HADS
{
    public class EconomyUWPreampGainP2 : EconomyUWPreampGain
    {
        public EconomyUWPreampGainP2()
        {
            m_EnablePALatchValue = 0;
            m_DisablePALatchValue = 3;

            m_MaxLatchSetting = 0;
            m_MinLatchSetting = 3;
            
        }
    }
}
