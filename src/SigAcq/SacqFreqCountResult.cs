/*
 * Holds the IF frequency count of an acquisition and copies it from another result of the same
 * type. copyType has no effect on the count and is only passed on to the base copy.
 */
namespace HADS.SigAcq
{
    using Agilent.Physics;
    using Agilent.Physics.Logging;
    // Frequency Count result structure
    // This class has a method to copy from anoter instance
    public class SacqFreqCountResult : SacqBaseResult
    {
        private double m_IFFreqCount;

        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            SacqFreqCountResult src = source as SacqFreqCountResult;
            if (src != null)  // verify dynamic cast
            {
                m_IFFreqCount = src.m_IFFreqCount;
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, "Warning: SacqFreqCountResult::copyFrom()source not same class.");
            }
            // Called whether or not the type check passed.
            base.copyFrom(source, copyType);
        }

        public double IFFreqCount
        {
            get { return m_IFFreqCount; }
            set { m_IFFreqCount = value; }
        }
    }
}
