/*
 * Exposes one latch as an on/off signal connection and binds it to the hardware.
 */
using Agilent.Physics;

namespace HADS
{
    public class SignalConnection : LogicalMeasHW
    {
        public Latch m_Switch1;

        public SignalConnection()
        {

        }

        public bool SignalOn
        {
            get
            {
                bool isSignalOn = true;

                // Any nonzero latch value reads as on. Setting writes 1 for on and 0 for off.
                if (m_Switch1.Value == 0)
                {
                    isSignalOn = false;
                }

                return isSignalOn;
            }

            set
            {
                m_Switch1.Set(((value) ? 1 : 0));
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            m_Switch1.Bind(hwMgr);
        }
    }
}
