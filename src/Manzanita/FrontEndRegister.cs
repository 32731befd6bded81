/*
 * Binds four front-end fields, two unsigned adjustments and two leak-disable flags, through a
 * wrapper that pairs the hardware manager with this register after the base register binds.
 */
using Agilent.Physics;


namespace HADS.Manzanita
{
    public class FrontEndRegister : ManzanitaRegister
    {
        UnsignedLatchHelper m_chargeCompAdj;
        UnsignedLatchHelper m_ddacFullScaleAdj;
        /// <summary>
        /// The two leak flags use different helper types: Th1 is a ReadOnlyLatchHelper and Th2 an
        /// OnOffLatchHelper. The property setters replace the helper objects, not their field
        /// values.
        /// </summary>
        ReadOnlyLatchHelper m_th1DisableLeak;
        OnOffLatchHelper m_th2DisableLeak;

        public FrontEndRegister()
        {

        }
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr = new LatchHelperHardwareManager(hwMgr, this);
            m_chargeCompAdj.Bind(lhHwMgr);
            m_ddacFullScaleAdj.Bind(lhHwMgr);
            m_th1DisableLeak.Bind(lhHwMgr);
            m_th2DisableLeak.Bind(lhHwMgr);
        }

        public UnsignedLatchHelper ChargeCompAdj
        {
            get { return m_chargeCompAdj; }
            set { m_chargeCompAdj = value; }
        }
        public UnsignedLatchHelper DdacFullScaleAdj
        {
            get { return m_ddacFullScaleAdj; }
            set { m_ddacFullScaleAdj = value; }
        }
        public ReadOnlyLatchHelper Th1DisableLeak
        {
            get { return m_th1DisableLeak; }
            set { m_th1DisableLeak = value; }
        }
        public OnOffLatchHelper Th2DisableLeak
        {
            get { return m_th2DisableLeak; }
            set { m_th2DisableLeak = value; }
        }

    }
}
