/*
 * Converts between a double and a pair of mantissa and exponent fields, where value = mantissa *
 * 2^(exponent - prescale), and builds arrays of such converters element by element.
 */
using Agilent.Physics;
using System;
using System.Linq;
using System.ComponentModel;

//this file defines classes related to float handling: FloatLatchHelper
namespace HADS.Manzanita
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class FloatLatchHelper
    {
        IMantissa m_mantissa;
        IExponent m_exponent;
        int m_preScale;

        double m_min;
        double m_max;

        public FloatLatchHelper(IMantissa mantissa, IExponent exponent, int preScale)
        {
            m_mantissa = mantissa;
            m_exponent = exponent;
            m_preScale = preScale;

            // Both limits use the largest exponent, which gives the widest magnitudes the pair can
            // reach.
            m_max = m_mantissa.MantissaMax * Math.Pow(2, m_exponent.ExponentMax - m_preScale);
            m_min = m_mantissa.MantissaMin * Math.Pow(2, m_exponent.ExponentMax - m_preScale);
        }

        public double FloatValue
        {
            get
            {
                return m_mantissa.Mantissa * Math.Pow(2, m_exponent.Exponent - m_preScale);
            }
            set
            {
                // Encoding starts at the smallest exponent, which keeps the most fractional bits,
                // and halves the mantissa per exponent step until it fits. Example: mantissa
                // -128..127, exponent 0..7, prescale 10, value 0.5 gives 512, 256, 128, then 64
                // fits at exponent 3. Reading back gives 64 * 2^(3-10) = 0.5.
                int exp = m_exponent.ExponentMin;
                double mant = value * Math.Pow(2, m_preScale - exp);

                while ((mant > m_mantissa.MantissaMax || mant < m_mantissa.MantissaMin) && exp < m_exponent.ExponentMax)
                {
                    ++exp;
                    mant *= 0.5;
                }

                // If the mantissa is still out of range at the top exponent, it is clamped to the
                // nearest limit and a warning is reported, so the stored value saturates instead
                // of failing.
                if ((mant > m_mantissa.MantissaMax || mant < m_mantissa.MantissaMin))
                {
                    double newVal = Math.Min(Math.Max(mant, m_mantissa.MantissaMin), m_mantissa.MantissaMax);
                    HadsErrorBuilder.Instance.insertReport(ReportEnumType.Warning,
                        String.Format("FloatLatchHelper::set_FloatValue - value out of range at {0}, coercing to {1}", mant, newVal));
                    mant = newVal;
                }

                m_mantissa.Mantissa = mant;
                m_exponent.Exponent = exp;

            }
        }
        public double Max
        {
            get { return m_max; }
        }
        public double Min
        {
            get { return m_min; }
        }

        public override string ToString()
        {
            return String.Format("Value = {0}, Max = {1}, Min = {2}", this.FloatValue, this.Max, this.Min);
        }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class FloatLatchHelperArr
    {
        FloatLatchHelper[] m_items;

        public FloatLatchHelperArr(IMantissa[] mantissas, IExponent[] exponents, int[] preScale)
        {
            // The array is sized by the mantissa array, so exponents and preScale must have at
            // least as many entries.
            m_items = new FloatLatchHelper[mantissas.Length];
            for (int i = 0; i < mantissas.Length; i++)
            {
                m_items[i] = new FloatLatchHelper(mantissas[i], exponents[i], preScale[i]);
            }
        }

        public FloatLatchHelper[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
    }
}
