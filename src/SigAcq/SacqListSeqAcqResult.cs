/*
 * Holds one acquisition of a list sequence: its gain compensation, its capture settings and an
 * array of power accumulation results. copyFrom copies the first two and then copies or shares the
 * array according to copyType. A source of another type changes nothing here and writes no trace,
 * but the base copy still runs.
 */
namespace HADS.SigAcq
{
    using Agilent.Physics.Logging;
    using HADS.SigAcq;
    using Agilent.CommonBaseband.HWControl;

    // List sequence acquisition result structure
    // This class has a method to copy from anoter SacqListSeqAcqResult instance
    public class SacqListSeqAcqResult : SacqBaseResult
    {
        private double m_ActualGainCompensation;   // [linear] gain compensation at receiver [0...1]
        private SacqListSeqPwrAccResult[] m_PwrAccResults;
		private CaptureSettings m_CaptureSettings;

        public override void copyFrom(SacqBaseResult source, SacqCopyType copyType)
        {
            SacqListSeqAcqResult src = source as SacqListSeqAcqResult;
            if (src != null)  // verify dynamic cast
            {
                ActualGainCompensation = src.ActualGainCompensation;
                // Assigned directly for every copyType.
                CaptureSettings = src.CaptureSettings;

                 if(src.PwrAccResults != null)
                 {
                    switch (copyType)
                    {
                        // Deep builds a new array and a new element per entry, each copied deep,
                        // so later changes to the source's accumulations do not reach this result.
                        case SacqCopyType.Deep:                            
                            {
                                PwrAccResults = new SacqListSeqPwrAccResult[src.PwrAccResults.Length];
                                for (int i = 0; i < PwrAccResults.Length; i++)
                                {
                                    PwrAccResults[i] = new SacqListSeqPwrAccResult();
                                    PwrAccResults[i].copyFrom(src.PwrAccResults[i], copyType);
                                }
                            }
                            break;

                        case SacqCopyType.Shallow:
                        // Shallow, ShallowNoSignal and any other value share the source's array.
                        default:
                        {                        
                            PwrAccResults = src.PwrAccResults;
                        }
                        break;
                    }
                }
                else
                {
                    // A null source array clears this one for every copyType.
                    PwrAccResults = null;
                }
            }
            base.copyFrom(source, copyType);
        }

        public double ActualGainCompensation
        {
            get { return m_ActualGainCompensation; }
            set { m_ActualGainCompensation = value; }
        }

        public SacqListSeqPwrAccResult[] PwrAccResults
        {
            get { return m_PwrAccResults; }
            set { m_PwrAccResults = value; }
        }

        public CaptureSettings CaptureSettings
        {
            get { return m_CaptureSettings; }
            set { m_CaptureSettings = value; }
        }
    }
}
