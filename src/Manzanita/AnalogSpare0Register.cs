/*
 * Holds eight latch helpers for one register, each exposed through a settable property: one
 * read-only, four signed, two unsigned and one on/off. Bind attaches all eight to a single
 * LatchHelperHardwareManager built from the hardware manager and this register, so every field is
 * accessed through the register. Every helper must be assigned before Bind is called.
 */
using Agilent.Physics.NativeWrapper;

namespace HADS.Manzanita
{
    public class AnalogSpare0Register : ManzanitaRegister
    {
        public AnalogSpare0Register()
            : base()
        {
        }

        /// <summary>
        /// The base class is bound before the wrapper is built. The wrapper is created anew on each
        /// call, so calling Bind again rebinds every helper through a fresh wrapper.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhmgr = new LatchHelperHardwareManager(hwMgr, this);
            m_undefined.Bind(lhmgr);
            m_th1CmDCAux.Bind(lhmgr);
            m_th1SwDCAux.Bind(lhmgr);
            m_th1DisableLeak.Bind(lhmgr);
            m_th1CmDC.Bind(lhmgr);
            m_th1SwDC.Bind(lhmgr);
            m_th1ForceHold.Bind(lhmgr);
            m_th1ForceTrack.Bind(lhmgr);
        }

        // Read-only (4-bit, unsigned)
        private ReadOnlyLatchHelper m_undefined;

        /// <summary>
        /// The helper type is read-only, but this setter can still swap in a different helper
        /// object.
        /// </summary>
        public ReadOnlyLatchHelper Undefined
        {
            get { return m_undefined; }
            set { m_undefined = value; }
        }
        // Signed (16-bit, signed)
        private SignedLatchHelper m_th1CmDCAux;

        public SignedLatchHelper Th1CmDCAux
        {
            get { return m_th1CmDCAux; }
            set { m_th1CmDCAux = value; }
        }
        private SignedLatchHelper m_th1SwDCAux;

        public SignedLatchHelper Th1SwDCAux
        {
            get { return m_th1SwDCAux; }
            set { m_th1SwDCAux = value; }
        }
        // unsigned
        private UnsignedLatchHelper m_th1DisableLeak;

        public UnsignedLatchHelper Th1DisableLeak
        {
            get { return m_th1DisableLeak; }
            set { m_th1DisableLeak = value; }
        }
        // Signed (17-bit, signed)
        private SignedLatchHelper m_th1CmDC;

        public SignedLatchHelper Th1CmDC
        {
            get { return m_th1CmDC; }
            set { m_th1CmDC = value; }
        }
        private SignedLatchHelper m_th1SwDC;

        public SignedLatchHelper Th1SwDC
        {
            get { return m_th1SwDC; }
            set { m_th1SwDC = value; }
        }
        // Disable and force
        private OnOffLatchHelper m_th1ForceHold;

        public OnOffLatchHelper Th1ForceHold
        {
            get { return m_th1ForceHold; }
            set { m_th1ForceHold = value; }
        }
        // unsigned
        private UnsignedLatchHelper m_th1ForceTrack;

        public UnsignedLatchHelper Th1ForceTrack
        {
            get { return m_th1ForceTrack; }
            set { m_th1ForceTrack = value; }
        }
    }
}
