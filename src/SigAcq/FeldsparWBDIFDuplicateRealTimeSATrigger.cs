/*
 * Only the trigger whose Suffix is "0" runs the base verification; every other suffix reports OK
 * without checking. It also forwards magnitude-trigger unblocking to m_RxTrig.
 */
namespace HADS.SigAcq
{
    public class FeldsparWBDIFDuplicateRealTimeSATrigger : FeldsparWBDIFRealTimeSATrigger
    {

        public override SacqReturnCODE VerifyToronadoTrigger(SacqTriggerConfig trigConfig, Agilent.Physics.AbortHandler abortHandle)
        {
            if (Suffix == "0")
            {
                return base.VerifyToronadoTrigger(trigConfig, abortHandle);
            }
            return SacqReturnCODE.sacqReturnOK;
        }

        public void UnblockMagnitudeTrigger()
        {
            m_RxTrig.UnblockMagnitudeTrigger();
        }
    }
}
