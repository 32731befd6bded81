/*
 * Holds two of the chop filter control fields, the unshared coefficient array and the full-rate
 * bypass switch, using the same helper types as the full chop filter register. Bind binds the base
 * register and then gives both helpers one wrapper that pairs the manager with this register.
 */
namespace HADS.Manzanita
{
    public class ChopFilterUnsharedControlRegister : ManzanitaRegister
    {
        private SignedFixedPointLatchHelperArr m_unsharedCoeffs;
        private OnOffLatchHelper m_fullRateBypass;
        public SignedFixedPointLatchHelperArr UnsharedCoeffs
        {
            get { return m_unsharedCoeffs; }
            set { m_unsharedCoeffs = value; }
        }
        public OnOffLatchHelper FullRateBypass
        {
            get { return m_fullRateBypass; }
            set { m_fullRateBypass = value; }
        }

        /// <summary>
        /// Both helpers share one wrapper built after the base binding. A helper replaced later
        /// through its setter needs another call to Bind.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            var hwWrapper = new LatchHelperHardwareManager(hwMgr, this);
            m_unsharedCoeffs.Bind(hwWrapper);
            m_fullRateBypass.Bind(hwWrapper);
        }
    }
}
