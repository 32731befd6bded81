using System;
using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Keeps a latched overload state so that the status reporter sees one set per overload and one
    /// clear when it ends.
    /// </summary>
    public class OverloadDetector : LogicalMeasHW  // Remember that LogicalMeasHW has an inherrited Bind
    {
        // Public Members
        public bool UseHardware;

        // Local Latch variables bound for this channel
        public Latch ml_OverloadIntClear;
        public Latch ml_OverloadIntRequest;

        // locals
        bool m_OverloadStatus;
        bool m_UpdatedStatus;

        // constructor
        public OverloadDetector()
        {
            // Fill with any constructor initializations
            UseHardware = true;
            m_UpdatedStatus = false;
            m_OverloadStatus = false;  // initialise to cleared
        }

        // Public Virtual Variables
        public virtual bool Overloaded
        {
            get
            {
                return m_OverloadStatus;
            }
        }
        public virtual bool UpdatedStatus
        {
            get
            {
                return m_UpdatedStatus;
            }
            set
            {
                // Writes are ignored while UseHardware is true. In simulation they take the place
                // of the hardware request latch.
                if (!UseHardware)
                {
                    m_UpdatedStatus = value;
                }
            }
        }
        public virtual int OverloadMaskDelay
        {
            get
            {
                return 0;
            }
            set
            {
                //ignore all write requests at this level.  Could check for valid requests, but
                //   we could break SIM as well.   Overridden in subclasses to retrieve the 
                //   latched value.
            }
        }

        public virtual UInt64 OverloadRemaskDelay
        {
            get
            {
                return 0;
            }
            set
            {
                //ignore all write requests at this level.  Could check for valid requests, but
                //   we could break SIM as well.   Overridden in subclasses to retrieve the 
                //   latched value.
            }
        }

        // Public Virtual Functions
        public override void Bind(HardwareManager hwMgr)
        {
            // Copy all passed latch pointers to our local ones -- Gets are virtual
            // code only rebinds what are actually passed.
            // NOTE: Base class BindRoutine handles the Bound Anything bound status
            if (ml_OverloadIntClear != null)
            {
                ml_OverloadIntClear.Bind(hwMgr);
            }

            if (ml_OverloadIntRequest != null)
            {
                ml_OverloadIntRequest.Bind(hwMgr);
            }

            // Lastly pick up the status reporter
            m_StatusReporter = StatusReporter.Instance;

        }

        public virtual void Arm()
        {
            // Perform required operations
            if ((UseHardware) && (ml_OverloadIntClear != null) && (ml_OverloadIntClear.Bound))
            {
                ml_OverloadIntClear.Set(1);
            }
        }

        public virtual void ReportStatus()
        {
            //   Read the current state from the hardware.
            //   Send appropriate status to the reporter
            Int32 overloadReported = 0;

            if (UseHardware)
            {
                if ((ml_OverloadIntRequest != null) && (ml_OverloadIntRequest.Bound))
                {
                    // If the request latch is missing or unbound, overloadReported stays 0. That
                    // is read as no overload and clears any active report.
                    ml_OverloadIntRequest.Get(ref overloadReported);
                }
            }
            else
            {
                overloadReported = m_UpdatedStatus ? 1 : 0;
            }

            // Only an exact 1 counts as an overload. Any other value is treated as cleared.
            if (overloadReported == 1)
            {
                //Don't report again if we've already reported
                if(false == m_OverloadStatus)
                {
                    m_StatusReporter.SetAdcOverload();
                    m_OverloadStatus = true;
                }
            }
            else if (m_OverloadStatus == true)
                    {
                m_StatusReporter.ClearAdcOverload();
                m_OverloadStatus = false;
            }
        }
    }
} // namespace HADS.SigAcq
