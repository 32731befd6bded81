/*
 * Extends the base result with a scale factor, an actual delay and a minimum recovery, and copies
 * these three values before passing the rest of the copy to the base class.
 */
namespace HADS.SigAcq
{
    public class SacqListSeqPwrAccResult : SacqBaseResult
    {
        double m_ScaleFactor = 0;
        double m_ActualDelay = 0;
        double m_MinRecovery = 0;

        public double ScaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }

        public double ActualDelay
        {
            get { return m_ActualDelay; }
            set { m_ActualDelay = value; }
        }

        public double MinRecovery
        {
            get { return m_MinRecovery; }
            set { m_MinRecovery = value; }
        }

        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            // source must be a SacqListSeqPwrAccResult; for any other type the cast gives null and
            // the next line throws.
            SacqListSeqPwrAccResult sacqResultSource = source as SacqListSeqPwrAccResult;
          
            this.ScaleFactor = sacqResultSource.ScaleFactor;
            m_ActualDelay = sacqResultSource.m_ActualDelay;
            m_MinRecovery = sacqResultSource.m_MinRecovery;
          
            base.copyFrom(source, copyType);
        }
    }
}
