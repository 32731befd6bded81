using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS
{
    public class SecondLOPLLControllerP3 : SecondLOPLLControllerP2
    {
        public SecondLOPLLControllerP3()
            : base()
        {
        }

        private double ReadDiagADC(int diagMuxSelection, double scalingValue)
        {
            // Sets the muxes to the indicated setting and takes an ADC reading
            // Returns the result in volts
            uint uintResult = 0;
            // The mux is set before the read so the converter samples the selected source.
            DiagMuxLatch.Set(diagMuxSelection);

            // Typically, diagnostics are read on chan1 of the ADC, unless
            // it is in the RefView HDA, in which case it is on chan3.
            if (diagMuxSelection == 7)
                DiagADCChan3Latch.Get(ref uintResult);
            else
                DiagADCChan1Latch.Get(ref uintResult);

            // Result is counts times DiagADCCountToVoltScaling times the caller's scalingValue;
            // for example 1000 counts at 0.001 V per count with scaling 2 gives 2.0 V.
            return (double)uintResult * DiagADCCountToVoltScaling * scalingValue;
        }
    }
}
