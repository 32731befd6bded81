/*
 * Holds a data scramble register's two on/off fields, the scramble enable and the XOR LFSR mode.
 * It binds them through a wrapper that pairs the hardware manager with this register, after the
 * base register has bound.
 */
namespace HADS.Manzanita
{
    public class DataScrambleRegister : ManzanitaRegister
    {
        OnOffLatchHelper m_scrambleEn;
        OnOffLatchHelper m_xorLFSRMode;

        public DataScrambleRegister()
        {

        }
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr = new LatchHelperHardwareManager(hwMgr, this);
            m_scrambleEn.Bind(lhHwMgr);
            m_xorLFSRMode.Bind(lhHwMgr);
        }

        public OnOffLatchHelper XorLFSRMode
        {
            get { return m_xorLFSRMode; }
            set { m_xorLFSRMode = value; }
        }
        public OnOffLatchHelper ScrambleEn
        {
            get { return m_scrambleEn; }
            set { m_scrambleEn = value; }
        }

    }
}
