/*
 * Holds the settings for one IF bandwidth as public mutable fields; the response code reads ifBw,
 * coarseDec, fineDec and alignCode from it.
 */
namespace HADS.SigAcq {
    public class ToronadoIfBwInfo {
        public double ifBw;
        public int coarseDec;
        public int fineDec;
        public int alignCode;
        public int rbwpdsfDelay;
        public int rbwIQDelay;
        public int rbwGateDelay;
        public double noiseBWFactor;
        public double overSwpComp;
        public ToronadoIfBwInfo(double bw, int coarse, int fine, int acode, int rbwDelay, int iqDelay, int gateDelay, double nbwf, double ovrswp) {
            ifBw = bw;
            coarseDec = coarse;
            fineDec = fine;
            alignCode = acode;
            rbwpdsfDelay = rbwDelay;
            rbwIQDelay = iqDelay;
            rbwGateDelay = gateDelay;
            noiseBWFactor = nbwf;
            overSwpComp = ovrswp;
        }

        /// <summary>
        /// Sets every field to -1.
        /// </summary>
        public ToronadoIfBwInfo() {
            ifBw = -1.0;
            coarseDec = -1;
            fineDec = -1;
            alignCode = -1;
            rbwpdsfDelay = -1;
            rbwIQDelay = -1;
            rbwGateDelay = -1;
            noiseBWFactor = -1.0;
            overSwpComp = -1.0;
        }

        /// <summary>
        /// Copies this object's fields into rhs (not from it), then returns this rather than rhs.
        /// </summary>
        public ToronadoIfBwInfo Assign(ref ToronadoIfBwInfo rhs) {
            rhs.ifBw = ifBw;
            rhs.coarseDec = coarseDec;
            rhs.fineDec = fineDec;
            rhs.alignCode = alignCode;
            rhs.rbwpdsfDelay = rbwpdsfDelay;
            rhs.rbwIQDelay = rbwIQDelay;
            rhs.rbwGateDelay = rbwGateDelay;
            rhs.noiseBWFactor = noiseBWFactor;
            rhs.overSwpComp = overSwpComp;

            return this;
        }
    }
}
