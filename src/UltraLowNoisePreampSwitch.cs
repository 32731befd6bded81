/*
 * Extends the basic switch with a status latch, read at Init, that sets a connected flag, and
 * initializes the switch Closed rather than Open. Negative sense is the default, so Opened writes
 * latch 1 and Closed writes 0.
 */
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;

using HADS;

namespace HADS
{
    /// <summary>
    /// Used for Palomino (N90xx) Low Noise Path controls 
    /// </summary>
    public class UltraLowNoisePreampSwitch : BasicSwitch
    {
        public Latch BypassStatus;

        bool m_UltraLowNoisePreampSwitchConnected;
        /// <summary>
        /// Mask for the status bits tested at Init: a status of 4 or 8 sets the connected flag, and
        /// 3 does not.
        /// </summary>
        const ulong BypassConnected = 0xC;

        public UltraLowNoisePreampSwitch()
        {
            m_UltraLowNoisePreampSwitchConnected = false;
            SwitchLogic = SenseEnum.Negative;
        }

        public bool UltraLowNoisePreampRouted
        {
            get
            {
                // Reflects the status read at the last Init, not a live read.
                return m_UltraLowNoisePreampSwitchConnected;
            }
        }

        public bool BypassRouted
        {
            get
            {
                bool isBypassRouted = false;
                // Reads the switch latch; true only for the opened position.
                if (SwitchPosition == PositionEnum.Opened)
                {
                    isBypassRouted = true;
                }
                return isBypassRouted;
            }

        }

        #region ILatched

        public override void Bind(HardwareManager hdwMgr)
        {
            base.Bind(hdwMgr);
            BypassStatus.Bind(hdwMgr);
        }

        #endregion

        #region IInitializable

        public override void Init()
        {
            uint bypassStatusValue = 0;

            // base.Init pushes the settling time and forces Open before this method forces Closed
            // below, so the switch can be written twice.
            base.Init();

            BypassStatus.Get(ref bypassStatusValue);
            if ((bypassStatusValue & BypassConnected) != 0)
            {
                m_UltraLowNoisePreampSwitchConnected = true;
            }
            else
            {
                m_UltraLowNoisePreampSwitchConnected = false;
            }

            if (SwitchLogic == SenseEnum.Positive)
            {
                m_latchValueForOpened = 0;
                m_latchValueForClosed = 1;
            }
            else
            {
                m_latchValueForOpened = 1;
                m_latchValueForClosed = 0;
            }


            // this IS Init because initial switch pos may not be Open
            m_sync = true;
            SwitchPosition = PositionEnum.Closed; // also fully sets the switch
            m_sync = false;

        }

        #endregion

    }
}
