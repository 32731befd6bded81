/*
 * Drives the RFIO8 front-panel, transmit and receive LEDs and the USB connection-status watchdog
 * through Latch objects. Bind must be called first so that each latch is attached to the hardware
 * manager. DoOrderedInit then forces the connection-status indication and clears every front-panel
 * LED. Receive LEDs are one-hot, with one bit per input port.
 */
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Logging;
using Agilent.Physics.Utility;

namespace HADS
{
    public class RFIO8Leds : LogicalMeasHW
    {
        #region LatchIo Members

        public Latch m_Rfio8XmtLeds;
        public Latch m_Rfio8RcvLedsAll;
        public Latch m_Rfio8FpLedsAll;
        public Latch m_Rfio8ConnectionStatusWatchDogKick;
        public Latch m_Rfio8ConnectionStatusWatchDogDisable;


        #endregion LatchIo Members

        #region Methods

        public override void Bind(HardwareManager hwMgr)
        {
            // Initialize the LatchIo access objects.
            m_Rfio8XmtLeds.Bind(hwMgr);
            m_Rfio8RcvLedsAll.Bind(hwMgr);
            m_Rfio8FpLedsAll.Bind(hwMgr);
            m_Rfio8ConnectionStatusWatchDogKick.Bind(hwMgr);
            m_Rfio8ConnectionStatusWatchDogDisable.Bind(hwMgr);
        }

        public void DoOrderedInit()
        {
            // Initialize the LEDS
            UsbConnectionStatusForceOn();
            // Forcing the connection status comes before the LEDs are cleared, so the watchdog
            // latches are set before any LED write.
            SetAllLeds(0);
        }

        public void SetAllLeds(int val)
        {
            m_Rfio8FpLedsAll.Set(val);
        }

        public void SetXmtLeds(int val)
        {
            m_Rfio8XmtLeds.Set(val);
        }

        public void SetRcvLeds(ExternalSignalInput sigInput)
        {
            // ECAL8 has no receive LED of its own, so it turns all receive LEDs off.
            if (sigInput == ExternalSignalInput.ECAL8)
            {
                m_Rfio8RcvLedsAll.Set(0);
            }
            else
            {
                int port = (int)sigInput;
                // One-hot bit from the enum value, e.g. an input whose value is 3 writes 1 << 3 =
                // 8, lighting only that port's LED.
                m_Rfio8RcvLedsAll.Set(1 << port);
            }
        }

        public void UsbConnectionStatusForceOn()
        {
            // The kick is pulsed 1 then 0 while the disable latch is 0, and the disable latch is
            // set to 1 only afterwards; the four writes must keep this order.
            m_Rfio8ConnectionStatusWatchDogDisable.Set(0);
            m_Rfio8ConnectionStatusWatchDogKick.Set(1);
            m_Rfio8ConnectionStatusWatchDogKick.Set(0);
            m_Rfio8ConnectionStatusWatchDogDisable.Set(1);
        }

        #endregion Methods
    }
}
