/*
 * Drives a front-panel LED latch that shows the selected signal input. Setting CurrentSignalInput
 * maps the input to a LedValue and assigns CurrentLedValue. That setter writes the latch only when
 * the value differs from the cached one. Bind must run before either setter can reach the
 * hardware.
 */
using Agilent.Physics;

namespace HADS
{
    public class FrontPanelPortSelectionLed : LogicalMeasHW
    {
        public Latch LedControl;

        private Agilent.Physics.SignalInput m_CurrentSignalInput;
        private LedValue m_CurrentLedValue;

        public LedValue CurrentLedValue
        {
            set
            {
                // A repeated value skips the latch write, so the hardware is written only on a
                // change.
                if (m_CurrentLedValue != value)
                {
                    m_CurrentLedValue = value;
                    LedControl.Set((ushort)m_CurrentLedValue);
                }
            }
            get { return m_CurrentLedValue; }
        }

        public Agilent.Physics.SignalInput CurrentSignalInput
        {
            set
            {
                m_CurrentSignalInput = value;
                switch (m_CurrentSignalInput)
                {
                    case Agilent.Physics.SignalInput.RfIn:
                        CurrentLedValue = LedValue.MainRF;
                        break;
                    case Agilent.Physics.SignalInput.Sec2In:
                        CurrentLedValue = LedValue.SecondaryRF;
                        break;
                    case Agilent.Physics.SignalInput.Milter:
                        CurrentLedValue = LedValue.ExtMixer;
                        break;
                    // Any input other than the three listed, including new enum members, shows as
                    // Other.
                    default:
                        CurrentLedValue = LedValue.Other;
                        break;
                }
            }
            get { return m_CurrentSignalInput; }
        }

        //IBindableHW interface
        public override void Bind(HardwareManager hdwMgr)
        {
            LedControl.Bind(hdwMgr);
        }

        public override void Init()
        {
            base.Init();
            // This sets only the cache, without writing the latch. A later request for Other is
            // therefore treated as unchanged and is not written.
            m_CurrentLedValue = LedValue.Other;
        }

        /// <summary>
        /// Each value is cast to ushort and written to LedControl as is.
        /// </summary>
        public enum LedValue
        {
            MainRF = 0x0,
            ExtMixer = 0x1,
            SecondaryRF = 0x2,
            Other = 0x3
        }
    }
}
