using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Identical to BasicSwitch except it allows specification of whatever values there are
    /// for open and closed settings.
    /// </summary>
    public class SpecifiedValueSwitch : BasicSwitch
    {
        bool m_OpenValueSpecified;
        bool m_ClosedValueSpecified;

        public SpecifiedValueSwitch()
        {
            m_latchValueForOpened = 0;
            m_latchValueForClosed = 1;
            m_OpenValueSpecified = false;
            m_ClosedValueSpecified = false;
        }


        /// <summary>
        /// Setting either value marks it as explicit, so negative logic in Init will not overwrite
        /// it.
        /// </summary>
        public int LatchOpenValue
        {
            get
            {
                return m_latchValueForOpened;
            }
            set
            {
                m_latchValueForOpened = value;
                m_OpenValueSpecified = true;
            }
        }

        public int LatchClosedValue
        {
            get
            {
                return m_latchValueForClosed;
            }
            set
            {
                m_latchValueForClosed = value;
                m_ClosedValueSpecified = true;
            }
        }

        /// <summary>
        /// base.Init is not called, because it would reassign both latch codes and lose the
        /// specified values.
        /// </summary>
        public override void Init()
        {
            SettlingInMilliSecs = SettlingInMilliSecs;      // Has calfile info that must be Inited before SwitchPos below

            // Defaults to original positive settings if not settings were specified in YML
            if (SwitchLogic == SenseEnum.Negative)
            {
                // Only the values that were not specified are flipped for negative logic. Under
                // positive logic the defaults of 0 and 1 are kept.
                if (!m_OpenValueSpecified)
                {
                    m_latchValueForOpened = 1;
                }
                if (!m_ClosedValueSpecified)
                {
                    m_latchValueForClosed = 0;
                }
            }

            // this IS Init because initial switch pos may not be Open
            m_sync = true;
            SwitchPosition = PositionEnum.Opened;
            m_sync = false;
        }
    }
}
