/*
 * Extends the LC and SHF control register with two more past-sample dither correction pairs, a
 * timing correction pair, and four fixed-point coefficients that share one scale field. It also
 * adds an array type whose elements are this extended register. Bind runs the base Bind first,
 * which binds the inherited fields and builds their float views, then binds the new fields and
 * builds three more views. The coefficient method picks the one shared scale that lets all four
 * values fit their fields.
 */
using Agilent.Physics;
using System;
using System.Linq;
using System.ComponentModel;

namespace HADS.Manzanita
{
    public class LCAndSHFControlRegisterRev2 : LCAndSHFControlRegister
    {
        SignedLatchHelper m_shfDitherCorrPast2;
        UnsignedLatchHelper m_shfDitherScalePast2;

        SignedLatchHelper m_shfDitherCorrPast3;
        UnsignedLatchHelper m_shfDitherScalePast3;

        SignedLatchHelper m_shfTimingCorr;
        UnsignedLatchHelper m_shfTimingScale;

        SignedFixedPointLatchHelper m_shfHDDp;
        SignedFixedPointLatchHelper m_shfHDpDp;
        SignedFixedPointLatchHelper m_shfHDDDp;
        SignedFixedPointLatchHelper m_shfHDDpDp;
        SignedLatchHelper m_shfHDDScale;

        FloatLatchHelper m_shfDitherPast2Float;
        FloatLatchHelper m_shfDitherPast3Float;
        FloatLatchHelper m_shfTimingFloat;

        /// <summary>
        /// Prescale for the timing view only, since the two extra dither views use the inherited
        /// ShfPrescale. Bind copies both into the views, so set them beforehand.
        /// </summary>
        int m_timingPrescale;

        //constructor
        public LCAndSHFControlRegisterRev2()
        {

        }

        //methods
        public override void Bind(HardwareManager hwMgr)
        {
            // Base Bind runs first and binds the inherited fields with its own wrapper, and this
            // method then builds a second wrapper for the fields it adds.
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr = new LatchHelperHardwareManager(hwMgr, this);
            m_shfDitherCorrPast2.Bind(lhHwMgr);
            m_shfDitherScalePast2.Bind(lhHwMgr);
            m_shfDitherCorrPast3.Bind(lhHwMgr);
            m_shfDitherScalePast3.Bind(lhHwMgr);
            m_shfTimingCorr.Bind(lhHwMgr);
            m_shfTimingScale.Bind(lhHwMgr);

            m_shfHDDp.Bind(lhHwMgr);
            m_shfHDpDp.Bind(lhHwMgr);
            m_shfHDDDp.Bind(lhHwMgr);
            m_shfHDDpDp.Bind(lhHwMgr);
            m_shfHDDScale.Bind(lhHwMgr);

            m_shfDitherPast2Float = new FloatLatchHelper(m_shfDitherCorrPast2, m_shfDitherScalePast2, ShfPrescale);
            m_shfDitherPast3Float = new FloatLatchHelper(m_shfDitherCorrPast3, m_shfDitherScalePast3, ShfPrescale);
            m_shfTimingFloat = new FloatLatchHelper(m_shfTimingCorr, m_shfTimingScale, TimingPrescale);

        }

        //properties
        public SignedLatchHelper ShfDitherCorrPast2
        {
            get { return m_shfDitherCorrPast2; }
            set { m_shfDitherCorrPast2 = value; }
        }
        public UnsignedLatchHelper ShfDitherScalePast2
        {
            get { return m_shfDitherScalePast2; }
            set { m_shfDitherScalePast2 = value; }
        }
        public FloatLatchHelper ShfDitherPast2Float
        {
            get { return m_shfDitherPast2Float; }
        }

        public SignedLatchHelper ShfDitherCorrPast3
        {
            get { return m_shfDitherCorrPast3; }
            set { m_shfDitherCorrPast3 = value; }
        }
        public UnsignedLatchHelper ShfDitherScalePast3
        {
            get { return m_shfDitherScalePast3; }
            set { m_shfDitherScalePast3 = value; }
        }
        public FloatLatchHelper ShfDitherPast3Float
        {
            get { return m_shfDitherPast3Float; }
        }

        public SignedLatchHelper ShfTimingCorr
        {
            get { return m_shfTimingCorr; }
            set { m_shfTimingCorr = value; }
        }
        public UnsignedLatchHelper ShfTimingScale
        {
            get { return m_shfTimingScale; }
            set { m_shfTimingScale = value; }
        }
        public FloatLatchHelper ShfTimingFloat
        {
            get { return m_shfTimingFloat; }
        }

        public SignedFixedPointLatchHelper ShfHDDp
        {
            get { return m_shfHDDp; }
            set { m_shfHDDp = value; }
        }
        public SignedFixedPointLatchHelper ShfHDpDp
        {
            get { return m_shfHDpDp; }
            set { m_shfHDpDp = value; }
        }
        public SignedFixedPointLatchHelper ShfHDDDp
        {
            get { return m_shfHDDDp; }
            set { m_shfHDDDp = value; }
        }
        public SignedFixedPointLatchHelper ShfHDDpDp
        {
            get { return m_shfHDDpDp; }
            set { m_shfHDDpDp = value; }
        }
        public SignedLatchHelper ShfHDDScale
        {
            get { return m_shfHDDScale; }
            set { m_shfHDDScale = value; }
        }

        public int TimingPrescale
        {
            get { return m_timingPrescale; }
            set { m_timingPrescale = value; }
        }

        /// <summary>
        /// Chooses one scale exponent for four coefficients, starting at the scale field's Max. All
        /// four are multiplied by 2^Max, then halved together as the scale drops, stopping at the
        /// first scale where every value lies within its field's Min and Max, or at the scale's
        /// Min. The ref arguments come back scaled, ready to write. Example: with a scale range of
        /// 0..3, a field Max of 1.0 and HDDp = 0.2, 0.2*8 = 1.6 is too big, and one halving gives
        /// 0.8 at scale 2.
        /// </summary>
        public void CalculateDynamicLinearityCorrectorCoeffs(ref double HDDp, ref double HDpDp, ref double HDDDp, ref double HDDpDp, out int HDDScale)
        {
            HDDScale = ShfHDDScale.Max;

            double multiplyBack = Math.Pow(2.0, HDDScale);
            HDDp *= multiplyBack;
            HDpDp *= multiplyBack;
            HDDDp *= multiplyBack;
            HDDpDp *= multiplyBack;

            // If the scale reaches Min while a value is still outside its range, the loop ends and
            // the values are returned unclamped.
            while ((HDDScale > ShfHDDScale.Min) && ((HDDp > ShfHDDp.Max) || (HDDp < ShfHDDp.Min)
                || (HDpDp > ShfHDpDp.Max) || (HDpDp < ShfHDpDp.Min)
                || (HDDDp > ShfHDDDp.Max) || (HDDDp < ShfHDDDp.Min)
                || (HDDpDp > ShfHDDpDp.Max) || (HDDpDp < ShfHDDpDp.Min)))
            {
                --HDDScale;

                HDDp *= 0.5;
                HDpDp *= 0.5;
                HDDDp *= 0.5;
                HDDpDp *= 0.5;
            }
        }

    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
        public class LCAndSHFControlRegisterRev2Arr : LCAndSHFControlRegisterArr
    {
        /// <summary>
        /// Shares the base class's array field. Because the getter uses 'as', it returns null when
        /// the stored array was created as a base-type array. Storing a base-type element into a
        /// Rev2 array held here throws ArrayTypeMismatchException.
        /// </summary>
        public LCAndSHFControlRegisterRev2[] Items2
        {
            get { return m_items as LCAndSHFControlRegisterRev2[]; }
            set { m_items = value; }
        }
    }
}
