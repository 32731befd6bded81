/*
 * Describes a register of on/off and unsigned helper fields, grouped by the comments below into
 * dither, chop, flash permute, flash and CMOS threshold dither, and debug controls, plus a
 * separate shadow latch. Bind binds the base register, then the shadow latch directly against the
 * hardware manager, then every helper through one wrapper that pairs the manager with this
 * register. The shadow latch is the only field kept outside the helper wrapper, so Synchronize and
 * SaveState handle it explicitly alongside the base register's own work.
 */
using Agilent.Physics;


namespace HADS.Manzanita
{
    public class DisturbanceGenerationRegister : ManzanitaRegister
    {
        //shadow latch
        Latch m_shadowLatch;

        //dither controls
        OnOffLatchHelper m_ditherEnable;
        UnsignedLatchHelperArr m_ddacCode;

        //Chop controls
        OnOffLatchHelper m_chopEnable;
        UnsignedLatchHelper m_chopCode;

        //Flash permute controls
        OnOffLatchHelper m_flashPermuteEn;
        UnsignedLatchHelper m_flashPermuteAddr;

        //Flash threshold dither controls
        OnOffLatchHelper m_flashThreshDitherEn;
        UnsignedLatchHelper m_flashThreshDitherCode;

        //CMOS threshold dither controls
        OnOffLatchHelperArr m_cmosThreshDitherEn;
        UnsignedLatchHelperArr m_cmosThreshDitherCode;

        //general dither controls
        OnOffLatchHelper m_ditherPDF;

        //debug controls
        OnOffLatchHelperArr m_debugModeDither;
        OnOffLatchHelperArr m_debugModeChop;
        OnOffLatchHelper m_debugModeFlashPermute;
        OnOffLatchHelper m_debugModeFlash;
        OnOffLatchHelperArr m_debugModeBEStg;
        UnsignedLatchHelper m_debugTriggerValue;

        public DisturbanceGenerationRegister()
        {

        }
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // As a plain Latch, the shadow latch takes the manager itself, while every helper
            // below is bound through the wrapper.
            m_shadowLatch.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr = new LatchHelperHardwareManager(hwMgr, this);
            m_ditherEnable.Bind(lhHwMgr);
            m_ddacCode.Bind(lhHwMgr);
            m_chopEnable.Bind(lhHwMgr);
            m_chopCode.Bind(lhHwMgr);
            m_flashPermuteEn.Bind(lhHwMgr);
            m_flashPermuteAddr.Bind(lhHwMgr);
            m_flashThreshDitherEn.Bind(lhHwMgr);
            m_flashThreshDitherCode.Bind(lhHwMgr);
            m_cmosThreshDitherEn.Bind(lhHwMgr);
            m_cmosThreshDitherCode.Bind(lhHwMgr);
            m_ditherPDF.Bind(lhHwMgr);
            m_debugModeDither.Bind(lhHwMgr);
            m_debugModeChop.Bind(lhHwMgr);
            m_debugModeFlashPermute.Bind(lhHwMgr);
            m_debugModeFlash.Bind(lhHwMgr);
            m_debugModeBEStg.Bind(lhHwMgr);
            m_debugTriggerValue.Bind(lhHwMgr);
        }

        public override void Synchronize(bool force)
        {
            // The shadow latch is synchronized before the base register's fields, and both get the
            // same force flag.
            Synchronize(force, m_shadowLatch);
            base.Synchronize(force);
        }

        public override void SaveState(System.IO.StreamWriter sw)
        {
            // Saving writes the base register's state first and the shadow latch after it, the
            // reverse of the order Synchronize uses, so the shadow latch's entry follows the base
            // entries in the stream.
            base.SaveState(sw);
            ManzanitaRegister.SaveState(m_shadowLatch, sw);
        }

        /// <summary>
        /// The setter replaces the latch object, and a latch assigned after Bind has not been bound
        /// by this register until Bind runs again.
        /// </summary>
        public Latch ShadowLatch
        {
            get { return m_shadowLatch; }
            set { m_shadowLatch = value; }
        }
        public OnOffLatchHelper DitherEnable
        {
            get { return m_ditherEnable; }
            set { m_ditherEnable = value; }
        }
        /// <summary>
        /// DdacCode is an array helper, unlike ChopCode and the flash codes, which are single
        /// unsigned fields.
        /// </summary>
        public UnsignedLatchHelperArr DdacCode
        {
            get { return m_ddacCode; }
            set { m_ddacCode = value; }
        }
        public OnOffLatchHelper ChopEnable
        {
            get { return m_chopEnable; }
            set { m_chopEnable = value; }
        }
        public UnsignedLatchHelper ChopCode
        {
            get { return m_chopCode; }
            set { m_chopCode = value; }
        }
        public OnOffLatchHelper FlashPermuteEn
        {
            get { return m_flashPermuteEn; }
            set { m_flashPermuteEn = value; }
        }
        public UnsignedLatchHelper FlashPermuteAddr
        {
            get { return m_flashPermuteAddr; }
            set { m_flashPermuteAddr = value; }
        }
        public OnOffLatchHelper FlashThreshDitherEn
        {
            get { return m_flashThreshDitherEn; }
            set { m_flashThreshDitherEn = value; }
        }
        public UnsignedLatchHelper FlashThreshDitherCode
        {
            get { return m_flashThreshDitherCode; }
            set { m_flashThreshDitherCode = value; }
        }
        public OnOffLatchHelperArr CmosThreshDitherEn
        {
            get { return m_cmosThreshDitherEn; }
            set { m_cmosThreshDitherEn = value; }
        }
        public UnsignedLatchHelperArr CmosThreshDitherCode
        {
            get { return m_cmosThreshDitherCode; }
            set { m_cmosThreshDitherCode = value; }
        }
        public OnOffLatchHelper DitherPDF
        {
            get { return m_ditherPDF; }
            set { m_ditherPDF = value; }
        }
        public OnOffLatchHelperArr DebugModeDither
        {
            get { return m_debugModeDither; }
            set { m_debugModeDither = value; }
        }
        public OnOffLatchHelperArr DebugModeChop
        {
            get { return m_debugModeChop; }
            set { m_debugModeChop = value; }
        }
        public OnOffLatchHelper DebugModeFlashPermute
        {
            get { return m_debugModeFlashPermute; }
            set { m_debugModeFlashPermute = value; }
        }
        public OnOffLatchHelper DebugModeFlash
        {
            get { return m_debugModeFlash; }
            set { m_debugModeFlash = value; }
        }
        public OnOffLatchHelperArr DebugModeBEStg
        {
            get { return m_debugModeBEStg; }
            set { m_debugModeBEStg = value; }
        }
        public UnsignedLatchHelper DebugTriggerValue
        {
            get { return m_debugTriggerValue; }
            set { m_debugTriggerValue = value; }
        }

    }
}
