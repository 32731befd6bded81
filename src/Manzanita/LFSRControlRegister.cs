/*
 * Binds an LFSR seed field and the flip enables for dither, chop, flash permute, flash threshold
 * dither and CMOS threshold dither. It binds the base register first, then every helper through
 * one wrapper that pairs the hardware manager with this register.
 */
using Agilent.Physics;

namespace HADS.Manzanita
{
    public class LFSRControlRegister : ManzanitaRegister
    {
        UnsignedLatchHelper m_seedLFSR;
        OnOffLatchHelper m_ditherFlipEn;
        OnOffLatchHelper m_chopFlipEn;
        OnOffLatchHelper m_flashPermuteFlipEn;
        OnOffLatchHelper m_flashThreshDithFlipEn;
        /// <summary>
        /// The CMOS enable is an array helper, unlike the four single on/off flip enables above it.
        /// </summary>
        OnOffLatchHelperArr m_cmosThreshDithFlipEn;

        public LFSRControlRegister()
        {

        }
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr = new LatchHelperHardwareManager(hwMgr, this);
            m_seedLFSR.Bind(lhHwMgr);
            m_ditherFlipEn.Bind(lhHwMgr);
            m_chopFlipEn.Bind(lhHwMgr);
            m_flashPermuteFlipEn.Bind(lhHwMgr);
            m_flashThreshDithFlipEn.Bind(lhHwMgr);
            m_cmosThreshDithFlipEn.Bind(lhHwMgr);
        }

        /// <summary>
        /// The setter swaps the helper object, and a helper assigned after Bind is not bound by
        /// this register until Bind is called again.
        /// </summary>
        public UnsignedLatchHelper SeedLFSR
        {
            get { return m_seedLFSR; }
            set { m_seedLFSR = value; }
        }
        public OnOffLatchHelper DitherFlipEn
        {
            get { return m_ditherFlipEn; }
            set { m_ditherFlipEn = value; }
        }
        public OnOffLatchHelper ChopFlipEn
        {
            get { return m_chopFlipEn; }
            set { m_chopFlipEn = value; }
        }
        public OnOffLatchHelper FlashPermuteFlipEn
        {
            get { return m_flashPermuteFlipEn; }
            set { m_flashPermuteFlipEn = value; }
        }
        public OnOffLatchHelper FlashThreshDithFlipEn
        {
            get { return m_flashThreshDithFlipEn; }
            set { m_flashThreshDithFlipEn = value; }
        }
        public OnOffLatchHelperArr CmosThreshDithFlipEn
        {
            get { return m_cmosThreshDithFlipEn; }
            set { m_cmosThreshDithFlipEn = value; }
        }

    }

}
