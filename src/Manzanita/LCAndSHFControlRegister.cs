/*
 * Models a register of SHF correction fields and per-element LC arrays, and derives floating-point
 * views from pairs of them. Each view joins a correction field, used as the mantissa, with a scale
 * field, used as the exponent, and a prescale, so that value = mantissa * 2^(exponent - prescale).
 * Bind first binds every integer field through a wrapper that pairs the manager with this
 * register, then builds the views from those fields. The views are get-only, exist only after
 * Bind, and copy their prescale when built, so the prescales must be set before Bind.
 */
using Agilent.Physics;

namespace HADS.Manzanita
{
    public class LCAndSHFControlRegister : ManzanitaRegister
    {
        SignedLatchHelper m_shfGainCorr;
        UnsignedLatchHelper m_shfGainScale;

        SignedLatchHelper m_shfDitherCorr;
        UnsignedLatchHelper m_shfDitherScale;

        SignedLatchHelper m_shfDitherCorrPast0;
        UnsignedLatchHelper m_shfDitherScalePast0;
        SignedLatchHelper m_shfDitherCorrPast1;
        UnsignedLatchHelper m_shfDitherScalePast1;

        SignedFixedPointLatchHelper m_shfOffsetCorr;
        OnOffLatchHelper m_shfPrngCtrl;
        OnOffLatchHelper m_shfBypass;

        SignedLatchHelperArr m_lcHd2;
        SignedLatchHelperArr m_lcHd3;

        SignedLatchHelperArr m_lcHd2Scale;
        SignedLatchHelperArr m_lcHd3Scale;

        OnOffLatchHelperArr m_lcBypass;
        OnOffLatchHelperArr m_lcPrngCtrl;

        /// <summary>
        /// These float views over the corr/scale pairs above are null until Bind builds them, and
        /// they are rebuilt on every Bind call.
        /// </summary>
        FloatLatchHelper m_shfGainFloat;
        FloatLatchHelper m_shfDitherFloat;
        FloatLatchHelper m_shfDitherPast0Float;
        FloatLatchHelper m_shfDitherPast1Float;

        FloatLatchHelperArr m_lcHd2Float;
        FloatLatchHelperArr m_lcHd3Float;

        /// <summary>
        /// Per-element prescales for the LC float arrays. Each array needs at least as many entries
        /// as the matching mantissa array, because FloatLatchHelperArr indexes it by element.
        /// </summary>
        int[] m_lc2Prescale;
        int[] m_lc3Prescale;

        /// <summary>
        /// This single prescale is shared by all four SHF float views built in this class.
        /// </summary>
        int m_shfPrescale;

        public LCAndSHFControlRegister()
        {

        }
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr = new LatchHelperHardwareManager(hwMgr, this);
            m_shfGainCorr.Bind(lhHwMgr);
            m_shfGainScale.Bind(lhHwMgr);
            m_shfDitherCorr.Bind(lhHwMgr);
            m_shfDitherScale.Bind(lhHwMgr);
            m_shfDitherCorrPast0.Bind(lhHwMgr);
            m_shfDitherScalePast0.Bind(lhHwMgr);
            m_shfDitherCorrPast1.Bind(lhHwMgr);
            m_shfDitherScalePast1.Bind(lhHwMgr);
            m_shfOffsetCorr.Bind(lhHwMgr);
            m_shfPrngCtrl.Bind(lhHwMgr);
            m_shfBypass.Bind(lhHwMgr);
            m_lcHd2.Bind(lhHwMgr);
            m_lcHd3.Bind(lhHwMgr);
            m_lcHd2Scale.Bind(lhHwMgr);
            m_lcHd3Scale.Bind(lhHwMgr);
            m_lcBypass.Bind(lhHwMgr);
            m_lcPrngCtrl.Bind(lhHwMgr);

            // Each view copies ShfPrescale and works out its Min and Max now, so a later change to
            // ShfPrescale does not reach views already built. Example: a mantissa range of
            // -128..127, a scale max of 7 and a prescale of 10 give Max = 127 * 2^(7-10) = 15.875.
            m_shfGainFloat = new FloatLatchHelper(m_shfGainCorr, m_shfGainScale, ShfPrescale);
            m_shfDitherFloat = new FloatLatchHelper(m_shfDitherCorr, m_shfDitherScale, ShfPrescale);
            m_shfDitherPast0Float = new FloatLatchHelper(m_shfDitherCorrPast0, m_shfDitherScalePast0, ShfPrescale);
            m_shfDitherPast1Float = new FloatLatchHelper(m_shfDitherCorrPast1, m_shfDitherScalePast1, ShfPrescale);

            // Element i pairs the i-th correction mantissa with the i-th scale exponent and the
            // i-th prescale, and a shorter exponent or prescale array throws
            // IndexOutOfRangeException while building.
            m_lcHd2Float = new FloatLatchHelperArr(m_lcHd2.GetMantissaArray(), m_lcHd2Scale.GetExponentArray(), Lc2Prescale);
            m_lcHd3Float = new FloatLatchHelperArr(m_lcHd3.GetMantissaArray(), m_lcHd3Scale.GetExponentArray(), Lc3Prescale);
        }

        public SignedLatchHelper ShfGainCorr
        {
            get { return m_shfGainCorr; }
            set { m_shfGainCorr = value; }
        }
        public UnsignedLatchHelper ShfGainScale
        {
            get { return m_shfGainScale; }
            set { m_shfGainScale = value; }
        }
        /// <summary>
        /// This view is get-only because Bind derives it from ShfGainCorr, ShfGainScale and
        /// ShfPrescale, and replacing either field afterwards does not rebuild it.
        /// </summary>
        public FloatLatchHelper ShfGainFloat
        {
            get { return m_shfGainFloat; }
        }

        public SignedLatchHelper ShfDitherCorr
        {
            get { return m_shfDitherCorr; }
            set { m_shfDitherCorr = value; }
        }
        public UnsignedLatchHelper ShfDitherScale
        {
            get { return m_shfDitherScale; }
            set { m_shfDitherScale = value; }
        }
        public FloatLatchHelper ShfDitherFloat
        {
            get { return m_shfDitherFloat; }
        }

        public SignedLatchHelper ShfDitherCorrPast0
        {
            get { return m_shfDitherCorrPast0; }
            set { m_shfDitherCorrPast0 = value; }
        }
        public UnsignedLatchHelper ShfDitherScalePast0
        {
            get { return m_shfDitherScalePast0; }
            set { m_shfDitherScalePast0 = value; }
        }
        public FloatLatchHelper ShfDitherPast0Float
        {
            get { return m_shfDitherPast0Float; }
        }

        public SignedLatchHelper ShfDitherCorrPast1
        {
            get { return m_shfDitherCorrPast1; }
            set { m_shfDitherCorrPast1 = value; }
        }
        public UnsignedLatchHelper ShfDitherScalePast1
        {
            get { return m_shfDitherScalePast1; }
            set { m_shfDitherScalePast1 = value; }
        }
        public FloatLatchHelper ShfDitherPast1Float
        {
            get { return m_shfDitherPast1Float; }
        }

        public SignedFixedPointLatchHelper ShfOffsetCorr
        {
            get { return m_shfOffsetCorr; }
            set { m_shfOffsetCorr = value; }
        }
        public OnOffLatchHelper ShfPrngCtrl
        {
            get { return m_shfPrngCtrl; }
            set { m_shfPrngCtrl = value; }
        }
        public OnOffLatchHelper ShfBypass
        {
            get { return m_shfBypass; }
            set { m_shfBypass = value; }
        }

        public SignedLatchHelperArr LcHd2
        {
            get { return m_lcHd2; }
            set { m_lcHd2 = value; }
        }
        public SignedLatchHelperArr LcHd3
        {
            get { return m_lcHd3; }
            set { m_lcHd3 = value; }
        }

        public SignedLatchHelperArr LcHd2Scale
        {
            get { return m_lcHd2Scale; }
            set { m_lcHd2Scale = value; }
        }
        public SignedLatchHelperArr LcHd3Scale
        {
            get { return m_lcHd3Scale; }
            set { m_lcHd3Scale = value; }
        }

        public FloatLatchHelperArr LcHd2Float
        {
            get { return m_lcHd2Float; }
        }
        public FloatLatchHelperArr LcHd3Float
        {
            get { return m_lcHd3Float; }
        }

        public OnOffLatchHelperArr LcBypass
        {
            get { return m_lcBypass; }
            set { m_lcBypass = value; }
        }
        public OnOffLatchHelperArr LcPrngCtrl
        {
            get { return m_lcPrngCtrl; }
            set { m_lcPrngCtrl = value; }
        }

        /// <summary>
        /// Bind reads this value when it builds the SHF float views, so set it before Bind.
        /// </summary>
        public int ShfPrescale
        {
            get { return m_shfPrescale; }
            set { m_shfPrescale = value; }
        }
        /// <summary>
        /// Editing entries after Bind does not change the LC float views, since each view copied
        /// its prescale when it was built.
        /// </summary>
        public int[] Lc2Prescale
        {
            get { return m_lc2Prescale; }
            set { m_lc2Prescale = value; }
        }
        public int[] Lc3Prescale
        {
            get { return m_lc3Prescale; }
            set { m_lc3Prescale = value; }
        }
    }
}
