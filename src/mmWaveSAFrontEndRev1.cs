namespace HADS
{
    /// <summary>
    /// First mm-wave front end revision. It routes through the one switch control latch word of
    /// the microwave front end (band 0 routes, microwave bands 1 to 4, external mixing X1 and X2);
    /// a band with no word there writes 0. Rev2 adds the second, shift-register latch and the
    /// doubler sub-bands.
    /// </summary>
    public class mmWaveSAFrontEndRev1 : uWaveSAFrontEnd
    {
        public mmWaveSAFrontEndRev1() : base()
        {
        }
    }
}
