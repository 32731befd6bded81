using Agilent.Physics;
using Agilent.Physics.ClassFactory;
using Agilent.Physics.HardwareManager;
// Override ClassFactory ref to the Agilent.Physics.HardwareManager ref


namespace HADS.SigAcq
{
    /// <summary>
    /// Digital output bus. Streaming mode is driven through a latch, along with the green and red
    /// front-panel LEDs.
    /// </summary>
    public class FeldsparWBDIFDigitalBusOut : DigitalBusOut
    {
        // streaming mode -- EM-1 specific where their the green LED happens to be the streaming mode latch.
        public Latch ml_StreamingMode;
        public Latch ml_GreenLed;
        public Latch ml_RedLed;
        private FeldsparWBDIFExtensionChannel m_FeldsparWBDIFExtensionChannel;

        /// <summary>
        /// These are the raw values written to the streaming-mode latch.
        /// </summary>
        private enum StreamState
        {
            Off = 0,
            Ramp = 1,
            Streaming = 2
        };

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }

            set
            {
                base.Enabled = value;
                if (value)
                {
                    // Enable the digital output engine
                    // Typically the streaming it only enabled when the digital 
                    // engine is enabled.  Reinvoke the LO streaming marks to the enabled state.
                    SetStreamingMode(OnState);
                    // By default the FPGA we have will always have the clock out
                    // enabled.  Control the EM-1 LED by the digital engine enable state.
                    ml_GreenLed.Set(0);
                }
                else
                {
                    // Disable the digital output engine
                    // StreamingMarks should not be active when this is disabled.
                    OnState = IQStreamingState.Play;
                    // Streaming is forced Off after OnState is updated, whatever OnState held.
                    SetStreamingMode(IQStreamingState.Off);
                    ml_GreenLed.Set(1);
                }
            }
        }

        private IQStreamingState m_OnState;
        // When enabled this is the streaming mode that is active.
        public IQStreamingState OnState
        {
            get
            {
                return m_OnState;
            }
            set
            {
                // Off is never stored. An Off request becomes Play, so enabling always starts some
                // streaming mode.
                if (value == IQStreamingState.Off)
                {
                    m_OnState = IQStreamingState.Play;
                }
                else
                {
                    m_OnState = value;
                }
            }
        }

        // This function sets up the correct streaming bit depending on the state.
        private void SetStreamingMode(IQStreamingState state)
        {
            switch (state)
            {
                case IQStreamingState.Off:
                // Any unlisted state falls through to Off.
                default:
                    ml_StreamingMode.Set((uint)StreamState.Off);
                    if (m_FeldsparWBDIFExtensionChannel != null)
                    {
                        m_FeldsparWBDIFExtensionChannel.DisableMarks();
                    }
                    break;

                case IQStreamingState.Play:
                    // engage streaming
                    ml_StreamingMode.Set((uint)StreamState.Streaming);
                    if (m_FeldsparWBDIFExtensionChannel != null)
                    {
                        m_FeldsparWBDIFExtensionChannel.EnableMarks();
                    }
                    break;

                // LeaveOn only ramps. Marks stay disabled until a Play state is set.
                case IQStreamingState.LeaveOn:
                    // do some ramping before engaging streaming
                    ml_StreamingMode.Set((uint)StreamState.Ramp);
                    if (m_FeldsparWBDIFExtensionChannel != null)
                    {
                        m_FeldsparWBDIFExtensionChannel.DisableMarks();
                    }
                    break;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Bind EM-1 specific
            ml_StreamingMode.Bind(hwMgr);
            ml_GreenLed.Bind(hwMgr);
            ml_RedLed.Bind(hwMgr);
            m_FeldsparWBDIFExtensionChannel = hwMgr.GetHardware("FeldsparWBDIFExtensionChannel") as FeldsparWBDIFExtensionChannel;
        }

        public override void Init()
        {
            // turn both EM-1 LEDs off
            ml_GreenLed.Set(1);
            ml_RedLed.Set(1);
            // The setter turns streaming off and writes 1 to the green LED again.
            Enabled = false;
        }

        public override void ResetMessengerFIFO()
        {
            // EM-1 is pre-messenger -- nothing to do here.
        }
    }
}
