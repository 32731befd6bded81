/*
 * Pairs a frequency with a vector of correction coefficients and combines such points. CompareTo
 * orders them by frequency, Scale multiplies the vector in place, and Add, Subtract and
 * Interpolate build new points, padding the shorter vector with zeros. Arrays are held by
 * reference, so a point built from a caller's array, or returned by Interpolate when only one
 * input exists, shares that array.
 */
using Agilent.SAPhysics.Alignment.HardwareControl;
using System;
using System.Linq;

namespace HADS
{
    public class WidebandRfToIfCorrectionPoint : IComparable
    {
        private double frequency;
        private double[] coefficients;

        public WidebandRfToIfCorrectionPoint(double freq, double[] coefficientsIn)
        {
            this.frequency = freq;
            this.coefficients = coefficientsIn;
        }

        public WidebandRfToIfCorrectionPoint(double freq)
        {
            this.frequency = freq;
        }

        public double[] Coefficients { get { return this.coefficients; } }
        public double Frequency { get { return this.frequency; } }       

        public virtual int CompareTo(Object obj)
        {
            // Compares frequencies only; points at equal frequency compare as 0 whatever their
            // coefficients.
            WidebandRfToIfCorrectionPoint otherPoint = obj as WidebandRfToIfCorrectionPoint;
            if (frequency < otherPoint.frequency)
                return - 1;
            else if (frequency == otherPoint.frequency)
                return 0;
            else
                return 1;
        }

        public void Scale(double scale)
        {
            // Changes the stored array itself, and any other holder of that array sees the change.
            for (int i = 0; i < coefficients.Length; i++)
            {
                coefficients[i] *= scale;
            }
        }

        public static WidebandRfToIfCorrectionPoint Add(WidebandRfToIfCorrectionPoint p1, WidebandRfToIfCorrectionPoint p2)
        {
            // Null vectors count as empty. Example: [1, 2, 3] plus [10, 20] gives [11, 22, 3]; if
            // both are empty or null, the result has null coefficients. The result takes p1's
            // frequency.
            int len = Math.Max(p1.Coefficients != null ? p1.Coefficients.Length : 0, p2.Coefficients != null ? p2.Coefficients.Length : 0);
            double[] coeffs = null;
            if (len > 0)
            {
                coeffs = new double[len];
                // coefficient vectors are not necessarily the same length
                for (int i = 0; i < coeffs.Length; i++)
                {
                    double c1 = (p1.Coefficients != null && i < p1.Coefficients.Length) ? p1.Coefficients[i] : 0.0;
                    double c2 = (p2.Coefficients != null && i < p2.Coefficients.Length) ? p2.Coefficients[i] : 0.0;
                    coeffs[i] = c1 + c2;
                }
            }
			
            return new WidebandRfToIfCorrectionPoint(p1.Frequency, coeffs);
        }

        public static WidebandRfToIfCorrectionPoint Subtract(WidebandRfToIfCorrectionPoint p1, WidebandRfToIfCorrectionPoint p2)
        {
            // Same padding as Add: [1, 2, 3] minus [10, 20] gives [-9, -18, 3].
            int len = Math.Max(p1.Coefficients != null ? p1.Coefficients.Length : 0, p2.Coefficients != null ? p2.Coefficients.Length : 0);
            double[] coeffs = null;
            if (len > 0)
            {
                coeffs = new double[len];
                // coefficient vectors are not necessarily the same length
                for (int i = 0; i < coeffs.Length; i++)
                {
                    double c1 = (p1.Coefficients != null && i < p1.Coefficients.Length) ? p1.Coefficients[i] : 0.0;
                    double c2 = (p2.Coefficients != null && i < p2.Coefficients.Length) ? p2.Coefficients[i] : 0.0;
                    coeffs[i] = c1 - c2;
                }
            }

            return new WidebandRfToIfCorrectionPoint(p1.Frequency, coeffs);
        }

        public static WidebandRfToIfCorrectionPoint Interpolate(double frequency, WidebandRfToIfCorrectionPoint p1, WidebandRfToIfCorrectionPoint p2)
        {
            WidebandRfToIfCorrectionPoint result = null;
            double[] coeffs = null;

            if (p1 != null && p2 != null)
            {
                // Fraction of the way from p1 to p2. Example: p1 at 1e9 with [0], p2 at 3e9 with
                // [4] and a frequency of 2e9 give f = 0.5 and a coefficient of 2. Frequencies
                // outside the pair give f below 0 or above 1, which extrapolates.
                double f = (frequency - p1.frequency) / (p2.frequency - p1.frequency);
                coeffs = new double[Math.Max(p1.coefficients.Length, p2.coefficients.Length)];
                for (int i = 0; i < coeffs.Length; i++)
                {
                    double c1 = (i < p1.coefficients.Length) ? p1.coefficients[i] : 0.0;
                    double c2 = (i < p2.coefficients.Length) ? p2.coefficients[i] : 0.0;
                    coeffs[i] = c2 * f + (1.0 - f) * c1;
                }
            }
            else
                coeffs = p1 == null ? (p2 == null ? null : p2.coefficients) : p1.coefficients;
            
            // With one point null, the other point's array is reused unscaled under the new
            // frequency; with both null, the result is null.
            if (coeffs != null)
                result = new WidebandRfToIfCorrectionPoint(frequency, coeffs);

            return result;
        }
    }
}
