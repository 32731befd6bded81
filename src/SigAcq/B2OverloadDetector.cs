/*
 * Tracks whether the B2 ADC is overloaded and passes only changes in that state to the global
 * status reporter. Bind must run before ReportAdcOverloadStatus, because Bind fetches the
 * reporter.
 */
using Agilent.Physics;
using Agilent.Physics.Data;
using Agilent.Physics.Data.MsgData;
using Agilent.SAPhysics.Interfaces.Digital;
using Agilent.SAPhysics.Interfaces.Instrument;
using HADS.MeasHWLogical;
using System.Collections.Concurrent;

namespace HADS.SigAcq {
    /// <summary>
    /// For detecion of the B2 ADC overload.
    /// </summary>
    public class B2OverloadDetector : LogicalMeasHW {
        /// <summary>
        /// Holds the last reported state, so repeated reports of the same condition skip the
        /// reporter.
        /// </summary>
        private bool m_AdcOverload;

        public B2OverloadDetector() : base() {
            m_AdcOverload = false;
        }

        public bool AdcOverload {
            get { return m_AdcOverload; }
        }

        public override void Bind(HardwareManager hwMgr) {
            m_StatusReporter = global::StatusReporter.Instance;
        }

        public override void Init() {
            m_sync = true;
            m_sync = false;
        }

        /// <summary>
        /// For example, reports of true, true, false call SetAdcOverload once and then
        /// ClearAdcOverload once.
        /// </summary>
        public void ReportAdcOverloadStatus(bool overload) {
            if (overload) {
                if (!m_AdcOverload) {
                    m_StatusReporter.SetAdcOverload();
                    m_AdcOverload = true;
                }
            } else {
                if (m_AdcOverload) {
                    m_StatusReporter.ClearAdcOverload();
                    m_AdcOverload = false;
                }
            }
        }
    }
}
