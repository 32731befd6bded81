using Agilent.Physics;
using Agilent.Physics.Tracing;
using Agilent.Physics.Logging;
using System;
using System.Diagnostics;

namespace HADS
{
    /// <summary>
    /// Various error types that may occur while interfacing with the Aif255ClampDetector.
    /// </summary>
    public class Aif255ClampDetectorException : Exception
    {
        /// <summary>
        /// Constructing this exception also writes the error report and trace, even if it is never
        /// thrown.
        /// </summary>
        public Aif255ClampDetectorException(string message)
            : base(message)
        {
            // Error is automatically added to insert into error report
            HadsErrorBuilder.Instance.insertReport(ReportEnumType.PHYSICS_ERROR_LM, message);

            PhysicsTrace.Trace(TraceEventType.Error, message);
        }
    }

    /// <summary>
    /// The Aif255DataReceiver module (in the APC255 ADC Data Receiver Module) is used by
    /// the instrument FW in Receiver Test Mode to get back the current values of captured
    /// power signals.  Control is provided by taking one of three modes of operation:
    /// </summary>
    public class Aif255ClampDetector : LogicalMeasHW
	{
        #region Latches
        public Latch ml_clampDetector = null;
        #endregion

        #region Properties
        public bool IsClamped
        {
            get
            {
                byte isClamped = 0;
                if (!ml_clampDetector.Get(ref isClamped))
                {
                    throw new Aif255ClampDetectorException("Aif255DataReceiver::get_PeakPositiveAdcCode() - Latch read failed");
                }

                // Reports clamped only when both of the low two bits are set. Higher bits are
                // ignored.
                return (isClamped & 0x3) == 0x3;
            }
        }
        #endregion

        public Aif255ClampDetector()
		{
		}

        public override void Bind(HardwareManager hwMgr)
        {
            ml_clampDetector.Bind(hwMgr);
        }
    }
}
