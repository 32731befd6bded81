using Agilent.Physics.Logging;
using System.Diagnostics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Used to configure a frequency count acquisition.
    /// </summary>
    public class SacqFreqCountConfig : SacqBaseConfig
    {

        /// <summary>
        /// Copy all the data from one acquisition to another then call copyFrom() in the base class.
        /// </summary>
        /// <param name="source"></param>
        public override void copyFrom(SacqBaseConfig source)
        {
            // The base fields are copied whatever the source type; this subclass has no fields of
            // its own to copy.
            if (!(source is SacqFreqCountConfig))
            {
                PhysicsTrace.Trace(TraceEventType.Information, "Warning: SacqFreqCountConfig::copyFrom()source not same type.");
            }
            base.copyFrom(source);
        }
        /// <summary>
        /// Constructor.  Sets m_SacqReqType.
        /// </summary>
        public SacqFreqCountConfig()
        {
            // Marks this request as a frequency count acquisition.
            m_SacqReqType = SacqReqTypes.FreqCountAcq;
        }
    }
}
