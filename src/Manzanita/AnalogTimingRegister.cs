/*
 * Presents a timing register with thirty latch helpers: on/off disables, signed bias fields,
 * read-only fields, and unsigned delay fields. Several delay fields come as pairs, an F-suffixed
 * field next to an unsuffixed one, and some of these pairs use array helpers. Bind binds the base
 * register, then gives one shared wrapper, pairing the manager with this register, to each helper
 * in declaration order. The properties only store and return helper references.
 */
namespace HADS.Manzanita
{
    public class AnalogTimingRegister : ManzanitaRegister
    {
        /// <summary>
        /// RefDelayAdj is the only field here outside the clock-prefixed groups apart from the two
        /// disable switches.
        /// </summary>
        private UnsignedLatchHelper m_refDelayAdj;
        private OnOffLatchHelper m_syncDisable;
        private OnOffLatchHelper m_phaseMonDisable;
        /// <summary>
        /// The Ck2gInBias, Ck2gDDACBias and Ck2gSyCkBias fields use SignedLatchHelper, unlike the
        /// unsigned delay fields around them.
        /// </summary>
        private SignedLatchHelper m_ck2gInBias;
        /// <summary>
        /// Four of the eight Ck2gTH1 fields, here and in the next three lines, use
        /// ReadOnlyLatchHelper. The other four use UnsignedLatchHelper, so code that handles TH1
        /// fields deals with two helper types.
        /// </summary>
        private ReadOnlyLatchHelper m_ck2gTH1SwDC;
        private ReadOnlyLatchHelper m_ck2gTH1CmDelC;
        private ReadOnlyLatchHelper m_ck2gTH1LSFWd;
        private ReadOnlyLatchHelper m_ck2gTH1CmDC;
        private UnsignedLatchHelper m_ck2gTH1CmDelF;
        private UnsignedLatchHelper m_ck2gTH1CmDel;
        private UnsignedLatchHelper m_ck2gTH1DelC;
        private UnsignedLatchHelper m_ck2gTH1DelF;
        private SignedLatchHelper m_ck2gDDACBias;
        /// <summary>
        /// Within the Ck2gDDAC group only the DC field is read-only. The bias field is signed and
        /// the three delay fields are unsigned.
        /// </summary>
        private ReadOnlyLatchHelper m_ck2gDDACDC;
        private UnsignedLatchHelper m_ck2gDDACDelC;
        private UnsignedLatchHelper m_ck2gDDACDelF;
        private UnsignedLatchHelper m_ck2gDDACDel;
        private SignedLatchHelper m_ck2gSyCkBias;
        private UnsignedLatchHelper m_ck1gDDMxDelayF;
        private UnsignedLatchHelper m_ck1gDDMxDelay;
        /// <summary>
        /// The 6m, 3mADC and 3mTH2 delays are arrays, each stored as an F-suffixed array followed
        /// by an unsuffixed array.
        /// </summary>
        private UnsignedLatchHelperArr m_ck6mDelayF;
        private UnsignedLatchHelperArr m_ck6mDelay;
        private UnsignedLatchHelperArr m_ck3mADCDelayF;
        private UnsignedLatchHelperArr m_ck3mADCDelay;
        private UnsignedLatchHelperArr m_ck3mTH2DelayF;
        /// <summary>
        /// This is the only array with signed elements. Its partner m_ck3mTH2DelayF is unsigned, so
        /// the two halves of this pair do not share a helper type.
        /// </summary>
        private SignedLatchHelperArr m_ck3mTH2Delay;
        private UnsignedLatchHelper m_ck3mSXClkDelayF;
        private UnsignedLatchHelper m_ck3mSXClkDelay;
        private UnsignedLatchHelper m_ckPhaseRefDelayF;
        private UnsignedLatchHelper m_ckPhaseRefDelay;

        /// <summary>
        /// All thirty helpers are bound in the same order as their declarations. Any helper
        /// replaced through a setter needs another call to Bind.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base binding comes first, before the wrapper that refers to this register is
            // created.
            base.Bind(hwMgr);
            // A single wrapper instance is shared by every helper of this register rather than
            // built per helper.
            var hwWrapper = new LatchHelperHardwareManager(hwMgr, this);
            m_refDelayAdj.Bind(hwWrapper);
            m_syncDisable.Bind(hwWrapper);
            m_phaseMonDisable.Bind(hwWrapper);
            m_ck2gInBias.Bind(hwWrapper);
            m_ck2gTH1SwDC.Bind(hwWrapper);
            m_ck2gTH1CmDelC.Bind(hwWrapper);
            m_ck2gTH1LSFWd.Bind(hwWrapper);
            m_ck2gTH1CmDC.Bind(hwWrapper);
            m_ck2gTH1CmDelF.Bind(hwWrapper);
            m_ck2gTH1CmDel.Bind(hwWrapper);
            m_ck2gTH1DelC.Bind(hwWrapper);
            m_ck2gTH1DelF.Bind(hwWrapper);
            m_ck2gDDACBias.Bind(hwWrapper);
            m_ck2gDDACDC.Bind(hwWrapper);
            m_ck2gDDACDelC.Bind(hwWrapper);
            m_ck2gDDACDelF.Bind(hwWrapper);
            m_ck2gDDACDel.Bind(hwWrapper);
            m_ck2gSyCkBias.Bind(hwWrapper);
            m_ck1gDDMxDelayF.Bind(hwWrapper);
            m_ck1gDDMxDelay.Bind(hwWrapper);
            m_ck6mDelayF.Bind(hwWrapper);
            m_ck6mDelay.Bind(hwWrapper);
            m_ck3mADCDelayF.Bind(hwWrapper);
            m_ck3mADCDelay.Bind(hwWrapper);
            m_ck3mTH2DelayF.Bind(hwWrapper);
            m_ck3mTH2Delay.Bind(hwWrapper);
            m_ck3mSXClkDelayF.Bind(hwWrapper);
            m_ck3mSXClkDelay.Bind(hwWrapper);
            m_ckPhaseRefDelayF.Bind(hwWrapper);
            m_ckPhaseRefDelay.Bind(hwWrapper);
        }
        public UnsignedLatchHelper RefDelayAdj
        {
            get { return m_refDelayAdj; }
            set { m_refDelayAdj = value; }
        }
        public OnOffLatchHelper SyncDisable
        {
            get { return m_syncDisable; }
            set { m_syncDisable = value; }
        }
        public OnOffLatchHelper PhaseMonDisable
        {
            get { return m_phaseMonDisable; }
            set { m_phaseMonDisable = value; }
        }
        public SignedLatchHelper Ck2gInBias
        {
            get { return m_ck2gInBias; }
            set { m_ck2gInBias = value; }
        }
        public ReadOnlyLatchHelper Ck2gTH1SwDC
        {
            get { return m_ck2gTH1SwDC; }
            set { m_ck2gTH1SwDC = value; }
        }
        public ReadOnlyLatchHelper Ck2gTH1CmDelC
        {
            get { return m_ck2gTH1CmDelC; }
            set { m_ck2gTH1CmDelC = value; }
        }
        public ReadOnlyLatchHelper Ck2gTH1LSFWd
        {
            get { return m_ck2gTH1LSFWd; }
            set { m_ck2gTH1LSFWd = value; }
        }
        public ReadOnlyLatchHelper Ck2gTH1CmDC
        {
            get { return m_ck2gTH1CmDC; }
            set { m_ck2gTH1CmDC = value; }
        }
        public UnsignedLatchHelper Ck2gTH1CmDelF
        {
            get { return m_ck2gTH1CmDelF; }
            set { m_ck2gTH1CmDelF = value; }
        }
        public UnsignedLatchHelper Ck2gTH1CmDel
        {
            get { return m_ck2gTH1CmDel; }
            set { m_ck2gTH1CmDel = value; }
        }
        public UnsignedLatchHelper Ck2gTH1DelC
        {
            get { return m_ck2gTH1DelC; }
            set { m_ck2gTH1DelC = value; }
        }
        public UnsignedLatchHelper Ck2gTH1DelF
        {
            get { return m_ck2gTH1DelF; }
            set { m_ck2gTH1DelF = value; }
        }
        public SignedLatchHelper Ck2gDDACBias
        {
            get { return m_ck2gDDACBias; }
            set { m_ck2gDDACBias = value; }
        }
        public ReadOnlyLatchHelper Ck2gDDACDC
        {
            get { return m_ck2gDDACDC; }
            set { m_ck2gDDACDC = value; }
        }
        public UnsignedLatchHelper Ck2gDDACDelC
        {
            get { return m_ck2gDDACDelC; }
            set { m_ck2gDDACDelC = value; }
        }
        public UnsignedLatchHelper Ck2gDDACDelF
        {
            get { return m_ck2gDDACDelF; }
            set { m_ck2gDDACDelF = value; }
        }
        public UnsignedLatchHelper Ck2gDDACDel
        {
            get { return m_ck2gDDACDel; }
            set { m_ck2gDDACDel = value; }
        }
        public SignedLatchHelper Ck2gSyCkBias
        {
            get { return m_ck2gSyCkBias; }
            set { m_ck2gSyCkBias = value; }
        }
        public UnsignedLatchHelper Ck1gDDMxDelayF
        {
            get { return m_ck1gDDMxDelayF; }
            set { m_ck1gDDMxDelayF = value; }
        }
        public UnsignedLatchHelper Ck1gDDMxDelay
        {
            get { return m_ck1gDDMxDelay; }
            set { m_ck1gDDMxDelay = value; }
        }
        public UnsignedLatchHelperArr Ck6mDelayF
        {
            get { return m_ck6mDelayF; }
            set { m_ck6mDelayF = value; }
        }
        public UnsignedLatchHelperArr Ck6mDelay
        {
            get { return m_ck6mDelay; }
            set { m_ck6mDelay = value; }
        }
        public UnsignedLatchHelperArr Ck3mADCDelayF
        {
            get { return m_ck3mADCDelayF; }
            set { m_ck3mADCDelayF = value; }
        }
        public UnsignedLatchHelperArr Ck3mADCDelay
        {
            get { return m_ck3mADCDelay; }
            set { m_ck3mADCDelay = value; }
        }
        public UnsignedLatchHelperArr Ck3mTH2DelayF
        {
            get { return m_ck3mTH2DelayF; }
            set { m_ck3mTH2DelayF = value; }
        }
        /// <summary>
        /// The property type is SignedLatchHelperArr, matching its field. Callers expecting the
        /// unsigned type of Ck3mTH2DelayF will not get it here.
        /// </summary>
        public SignedLatchHelperArr Ck3mTH2Delay
        {
            get { return m_ck3mTH2Delay; }
            set { m_ck3mTH2Delay = value; }
        }
        public UnsignedLatchHelper Ck3mSXClkDelayF
        {
            get { return m_ck3mSXClkDelayF; }
            set { m_ck3mSXClkDelayF = value; }
        }
        public UnsignedLatchHelper Ck3mSXClkDelay
        {
            get { return m_ck3mSXClkDelay; }
            set { m_ck3mSXClkDelay = value; }
        }
        public UnsignedLatchHelper CkPhaseRefDelayF
        {
            get { return m_ckPhaseRefDelayF; }
            set { m_ckPhaseRefDelayF = value; }
        }
        public UnsignedLatchHelper CkPhaseRefDelay
        {
            get { return m_ckPhaseRefDelay; }
            set { m_ckPhaseRefDelay = value; }
        }
    }
}
