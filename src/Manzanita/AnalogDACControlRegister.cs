/*
 * Groups the latch helpers of one register: three unsigned two-element arrays, two signed
 * two-element arrays, four unsigned values and one on/off flag, each exposed as a settable
 * property. The helpers are assigned from outside through the properties. Bind then attaches every
 * one of them to a LatchHelperHardwareManager that wraps both the hardware manager and this
 * register, so all ten read and write through the register rather than through the hardware
 * manager directly. The properties must therefore be populated before Bind runs.
 */
using Agilent.Physics.NativeWrapper;

namespace HADS.Manzanita
{
    public class AnalogDACControlRegister : ManzanitaRegister
    {
        public AnalogDACControlRegister()
            : base()
        {
        }

        /// <summary>
        /// Binds the register itself through the base class first, then creates one wrapper shared
        /// by every helper. A helper left unassigned makes its own Bind call fail on a null
        /// reference, so all ten properties need values beforehand.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhmgr = new LatchHelperHardwareManager(hwMgr, this);
            m_flDACIAdj.Bind(lhmgr);
            m_flIFine.Bind(lhmgr);
            m_flIDither.Bind(lhmgr);
            m_viGmAdj.Bind(lhmgr);
            m_viOffsetAdj.Bind(lhmgr);
            m_compTimeAdj04.Bind(lhmgr);
            m_compTimeAdj15.Bind(lhmgr);
            m_compTimeAdj26.Bind(lhmgr);
            m_compTimeAdj37.Bind(lhmgr);
            m_disableGate.Bind(lhmgr);
        }

        // Unsigned 2-element arrays
        private UnsignedLatchHelperArr m_flDACIAdj;
        // Correction
        private UnsignedLatchHelperArr m_flIFine;
        // Threshold dither adjustment
        private UnsignedLatchHelperArr m_flIDither;


        /// <summary>
        /// Each setter only replaces the stored helper object. A helper assigned after Bind has run
        /// is not attached to the register unless Bind is called again.
        /// </summary>
        public UnsignedLatchHelperArr FlDACIAdj
        {
            get { return m_flDACIAdj; }
            set { m_flDACIAdj = value; }
        }
        public UnsignedLatchHelperArr FlIFine
        {
            get { return m_flIFine; }
            set { m_flIFine = value; }
        }
        public UnsignedLatchHelperArr FlIDither
        {
            get { return m_flIDither; }
            set { m_flIDither = value; }
        }
        // Signed 2-element arrays
        // Transimpedance adjustment (GM)
        private SignedLatchHelperArr m_viGmAdj;
        // Offset adjustment
        private SignedLatchHelperArr m_viOffsetAdj;

        public SignedLatchHelperArr ViGmAdj
        {
            get { return m_viGmAdj; }
            set { m_viGmAdj = value; }
        }
        public SignedLatchHelperArr ViOffsetAdj
        {
            get { return m_viOffsetAdj; }
            set { m_viOffsetAdj = value; }
        }
        // 4 unsigned
        private UnsignedLatchHelper m_compTimeAdj04;
        private UnsignedLatchHelper m_compTimeAdj15;
        private UnsignedLatchHelper m_compTimeAdj26;
        private UnsignedLatchHelper m_compTimeAdj37;

        public UnsignedLatchHelper CompTimeAdj04
        {
            get { return m_compTimeAdj04; }
            set { m_compTimeAdj04 = value; }
        }
        public UnsignedLatchHelper CompTimeAdj15
        {
            get { return m_compTimeAdj15; }
            set { m_compTimeAdj15 = value; }
        }
        public UnsignedLatchHelper CompTimeAdj26
        {
            get { return m_compTimeAdj26; }
            set { m_compTimeAdj26 = value; }
        }
        public UnsignedLatchHelper CompTimeAdj37
        {
            get { return m_compTimeAdj37; }
            set { m_compTimeAdj37 = value; }
        }

        // On/Off
        private OnOffLatchHelper m_disableGate;

        public OnOffLatchHelper DisableGate
        {
            get { return m_disableGate; }
            set { m_disableGate = value; }
        }
    }
}
