/*
 * Holds six public double coefficients, Amp1, Amp2, t1, t2, K1 and K2, which the constructor sets
 * to zero.
 */
namespace HADS
{
    public class BandTailingCoefficient
    {
        public BandTailingCoefficient()
        {
            Amp1 = 0;
            Amp2 = 0;
            t1 = 0;
            t2 = 0;
            K1 = 0;
            K2 = 0;
        }
        public double Amp1;
        public double Amp2;
        public double t1;
        public double t2;
        public double K1;
        public double K2;
    }

}
