/*
 * Reports the preamp gain as the microwave preamp setting's current value in dB.
 */
using Agilent.SAPhysics;

namespace HADS
{
    public class uWaveSAGainCompensator : SAGainCompensator
    {
        protected override double GetPreampGain()
        {
            return 0.0 + this.m_UWPreampGain.CurrentValueInDB;
        }
    }
}
