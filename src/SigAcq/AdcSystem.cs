using System;
using Agilent.Physics;
using System.Timers;
using Agilent.SAPhysics;
using Agilent.Physics.NativeWrapper;

namespace HADS.SigAcq
{
    /// <summary>
    /// Base for ADC status handling; StatusInterrupt is the handler that subclasses supply.
    /// </summary>
    public abstract class AdcSystem : LogicalMeasHW
    {
        // Secure assumption: SNS connection affects calibration, SNS disconnection does not
        // hence, the lost of references
        protected bool m_PrevConnState;

        protected bool m_SNSConnected;

        // Control status interrupt conditions & handles
        protected ushort m_SRQnMask;

        /// <summary>
        /// Setting this to non-zero causes the system to poll the LatchAccess register to attempt to detect changes.
        /// </summary>
        protected uint m_LatchAccessMarker;

        // this is included so we can track if someone hacks in via
        // the api (commands tab) to run the card differently than spec (optimum) parameters
        protected uint m_PerformanceMarker;

        // Constructor
        public AdcSystem()
            : base()
        {
            m_PrevConnState = false;
            m_SNSConnected = false;
            m_SRQnMask = 0;
            m_LatchAccessMarker = 0;
            m_PerformanceMarker = 0;

            // Status reports go through the shared StatusReporter singleton.
            m_StatusReporter = StatusReporter.Instance;
        }

        public abstract void StatusInterrupt(Object obj, EventArgs ev);

        /// <summary>
        /// The base class has no dither; the setter ignores its value.
        /// </summary>
        public virtual bool DitherOn
        {
            get { return false; }
            set { return; }
        }

        public virtual int DitherGainDAC
        {
            get { return 0; }
            set { return; }
        }

        /// <summary>
        /// Bit masks for the SRQn status word. Some names share a value (SNSpowerOn and SRQEnable
        /// are both 1), and SNSstatus covers the connected and disconnected bits. MaxMSecWait is a
        /// time in ms, not a mask.
        /// </summary>
        protected enum SRQnValues
        {
            SNSpowerOff = 0x0000,
            SNSpowerOn = 0x0001,
            SRQEnable = 0x0001,
            SNSconnected = 0x0002,
            SNSdisconnected = 0x0004,
            SNSstatus = 0x0006,
            RefUnlocked = 0x0008,
            MaxMSecWait = 500
        };


    }
}
