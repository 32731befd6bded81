/*
 * Presents another register as latch helpers: a read-only field, on/off helpers for a divider
 * freeze, a glitch filter enable and a force enable, unsigned duty, delay and force-state fields,
 * and three UnsignedLatchHelperArr delay fields. Bind binds the base register to the manager and
 * then passes one wrapper, pairing the manager with this register, to all thirteen helpers in
 * declaration order. The properties only get and set the stored references.
 */
namespace HADS.Manzanita
{
    public class AnalogSpare4Register : ManzanitaRegister
    {
        private ReadOnlyLatchHelper m_undefined;
        private OnOffLatchHelper m_freezeDivider;
        private OnOffLatchHelper m_glitchFilterEn;
        private UnsignedLatchHelper m_th2Dutyn;
        private UnsignedLatchHelper m_th2Dutyp;
        private UnsignedLatchHelper m_ckPhaseRefDelayC;
        private UnsignedLatchHelper m_ck1gDDMxDelayC;
        /// <summary>
        /// Ck6mDelayC, Ck3mADCDelayC and Ck3mTH2DelayC use the array helper type. Bind still
        /// handles each with a single call, the same as the scalar helpers.
        /// </summary>
        private UnsignedLatchHelperArr m_ck6mDelayC;
        private UnsignedLatchHelper m_ck3mSXClkDelayC;
        private UnsignedLatchHelperArr m_ck3mADCDelayC;
        /// <summary>
        /// This field is exposed through the property Ck3mTH2DelayC, whose name differs from the
        /// field's name, so search for both spellings when renaming.
        /// </summary>
        private UnsignedLatchHelperArr m_ck3TH2DelayC;
        private UnsignedLatchHelper m_th2ForceState;
        private OnOffLatchHelper m_th2ForceEn;

        /// <summary>
        /// Each helper is bound exactly once per call. A field added to this class without a
        /// matching line here is never given the wrapper by this method.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            var hwWrapper = new LatchHelperHardwareManager(hwMgr, this);
            m_undefined.Bind(hwWrapper);
            m_freezeDivider.Bind(hwWrapper);
            m_glitchFilterEn.Bind(hwWrapper);
            m_th2Dutyn.Bind(hwWrapper);
            m_th2Dutyp.Bind(hwWrapper);
            m_ckPhaseRefDelayC.Bind(hwWrapper);
            m_ck1gDDMxDelayC.Bind(hwWrapper);
            m_ck6mDelayC.Bind(hwWrapper);
            m_ck3mSXClkDelayC.Bind(hwWrapper);
            m_ck3mADCDelayC.Bind(hwWrapper);
            m_ck3TH2DelayC.Bind(hwWrapper);
            m_th2ForceState.Bind(hwWrapper);
            m_th2ForceEn.Bind(hwWrapper);
        }
        public ReadOnlyLatchHelper Undefined
        {
            get { return m_undefined; }
            set { m_undefined = value; }
        }
        public OnOffLatchHelper FreezeDivider
        {
            get { return m_freezeDivider; }
            set { m_freezeDivider = value; }
        }
        public OnOffLatchHelper GlitchFilterEn
        {
            get { return m_glitchFilterEn; }
            set { m_glitchFilterEn = value; }
        }
        public UnsignedLatchHelper Th2Dutyn
        {
            get { return m_th2Dutyn; }
            set { m_th2Dutyn = value; }
        }
        public UnsignedLatchHelper Th2Dutyp
        {
            get { return m_th2Dutyp; }
            set { m_th2Dutyp = value; }
        }
        public UnsignedLatchHelper CkPhaseRefDelayC
        {
            get { return m_ckPhaseRefDelayC; }
            set { m_ckPhaseRefDelayC = value; }
        }
        public UnsignedLatchHelper Ck1gDDMxDelayC
        {
            get { return m_ck1gDDMxDelayC; }
            set { m_ck1gDDMxDelayC = value; }
        }
        public UnsignedLatchHelperArr Ck6mDelayC
        {
            get { return m_ck6mDelayC; }
            set { m_ck6mDelayC = value; }
        }
        public UnsignedLatchHelper Ck3mSXClkDelayC
        {
            get { return m_ck3mSXClkDelayC; }
            set { m_ck3mSXClkDelayC = value; }
        }
        public UnsignedLatchHelperArr Ck3mADCDelayC
        {
            get { return m_ck3mADCDelayC; }
            set { m_ck3mADCDelayC = value; }
        }
        /// <summary>
        /// Setting this property stores the array helper as given; it is not bound until Bind runs
        /// again.
        /// </summary>
        public UnsignedLatchHelperArr Ck3mTH2DelayC
        {
            get { return m_ck3TH2DelayC; }
            set { m_ck3TH2DelayC = value; }
        }
        public UnsignedLatchHelper Th2ForceState
        {
            get { return m_th2ForceState; }
            set { m_th2ForceState = value; }
        }
        public OnOffLatchHelper Th2ForceEn
        {
            get { return m_th2ForceEn; }
            set { m_th2ForceEn = value; }
        }
    }
}
