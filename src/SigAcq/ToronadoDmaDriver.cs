using System;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.PhysicsServices.SelfTest;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.BasicMath;

namespace HADS.SigAcq
{
    /// <summary>
    /// Driver interface class (C# unmanaged object) to control the Toronado's DMA hardware device driver.
    /// </summary>
    public class ToronadoDmaDriver : LogicalMeasHW
    {
        #region typedefs, enums, inners

        /// <summary>
        /// Values are written straight to the source-select latch in SetupCapture, so the numbering
        /// must match what the hardware decodes.
        /// </summary>
        public enum AcqSource
        {
            BktAcq  = 0,                    // Normal / log IF processing bucket acquisition
            IQAcq   = 1,                    // Debug IQ data acquisition
            ADCAcq  = 2,                    // Normal / log IF processing ADC acquisition
            FastADCAcq = 3                  // Debug fast ADC data acquisition
        }

        /// <summary>
        /// Counts are in samples per channel, Points multiply by Channels, and Size multiplies
        /// Points by SizeOfPoint. For example, 100 counts on 2 channels of bucket data give 200
        /// points and 800 bytes.
        /// </summary>
        public class CaptureConfig
        {
            #region data

            private AcqSource m_AcqType;                // Input capture source
            private bool m_SoftwareGateCtrl;            // Flag to indicate if software maintains gate state
            private uint m_PreTriggerCount;             // Pre-trigger capth in points (not samples, multiple, ie, 256, of channel)
            private uint m_PostTriggerCount;            // Post-trigger capth in points (not samples, multiple, ie, 256, of channel)
            private uint m_DiscardedCount;              // # of points to discard after trigger before data capture (gate delay)
            private uint m_StaleDataCount;              // # points of stale data capth due to DMA alignment restrictions (not visible to user)
            private uint m_AutoDiscardedCount;          // # of count to be auto-discarded by hardware (with bucket skip silicon fix)
            private uint m_Channels;                    // Number of channels captured
            private double m_UpdateInterval;            // Interval in seconds between incremental transfers to caller
            private uint m_BucketLength;                // Bucket length in samples
            private ulong m_SweepLength;                // Single acp/buffer length in samples
            private bool m_TGState;
            private SourceTriggerSource m_TGTriggerType;
            private bool m_ContinuousCapture;
            /// <summary>
            /// Continuous capture resets the capture state machines only when this is true, so
            /// later acquisitions keep running on the state left by the first.
            /// </summary>
            private bool m_IsFirstAcquisition;          // Flag set when acquisition is first acquisition in measurement
            private bool m_RFPreselStepMode;
            /// <summary>
            /// Set by SetupCapture when incremental pre-trigger capture is armed; TriggerOffset
            /// then skips reading the trigger address latch.
            /// </summary>
            private bool m_PreTriggerAdjusted;

            /// <summary>
            /// Counted in TotalCount and PostTriggerPoints, but never added to StaleDataCount in
            /// GetCaptureBufferEnd.
            /// </summary>
            private uint m_additionalPostTriggerCount;  // Used to capture some additional data to allow for filter flush

            #endregion

            #region public methods

            /// <summary>
            /// Reset all capture configuration data to default values.
            /// </summary>
            public void Reset()
            {
                m_AcqType = AcqSource.BktAcq;
                m_SoftwareGateCtrl = false;
                m_PreTriggerCount = 0;
                m_PostTriggerCount = 0;
                m_DiscardedCount = 0;
                m_StaleDataCount = 0;
                m_AutoDiscardedCount = 0;
                m_Channels = 1;
                m_UpdateInterval = 0;
                m_BucketLength = 0;
                m_SweepLength = 0;
                m_TGState = false;
                m_TGTriggerType = SourceTriggerSource.BusTriggerLine0;
                m_ContinuousCapture = false;
                m_IsFirstAcquisition = true;
                m_RFPreselStepMode = false;
                m_PreTriggerAdjusted = false;
                // Reset also clears the additional post-trigger count, which the constructor
                // leaves at its field default of zero, so both start in the same state.
                m_additionalPostTriggerCount = 0;
            }

            #endregion

            #region constructors

            /// <summary>
            /// Default constructor, defaults all configuration data to disabled/default states.
            /// </summary>
            public CaptureConfig()
            {
                m_AcqType = AcqSource.BktAcq;
                m_SoftwareGateCtrl = false;
                m_PreTriggerCount = 0;
                m_PostTriggerCount = 0;
                m_DiscardedCount = 0;
                m_StaleDataCount = 0;
                m_AutoDiscardedCount = 0;
                m_Channels = 1;
                m_UpdateInterval = 0;
                m_BucketLength = 0;
                m_SweepLength = 0;
                m_TGState = false;
                m_TGTriggerType = SourceTriggerSource.BusTriggerLine0;
                m_ContinuousCapture = false;
                m_IsFirstAcquisition = true;
                m_RFPreselStepMode = false;
                m_PreTriggerAdjusted = false;
            }

            #endregion

            #region properties

            public AcqSource AcqType
            {
                get { return m_AcqType; }
                set { m_AcqType = value; }
            }

            public bool SoftwareGateCtrl
            {
                get { return m_SoftwareGateCtrl; }
                set { m_SoftwareGateCtrl = value; }
            }

            public uint PreTriggerCount
            {
                get { return m_PreTriggerCount; }
                set { m_PreTriggerCount = value; }
            }

            public uint PostTriggerCount
            {
                get { return m_PostTriggerCount; }
                set { m_PostTriggerCount = value; }
            }

            public uint DiscardedCount
            {
                get { return m_DiscardedCount; }
                set { m_DiscardedCount = value; }
            }

            public uint StaleDataCount
            {
                get { return m_StaleDataCount; }
                set { m_StaleDataCount = value; }
            }

            public uint AutoDiscardedCount
            {
                get { return m_AutoDiscardedCount; }
                set { m_AutoDiscardedCount = value; }
            }

            public uint Channels
            {
                get { return m_Channels; }
                set { m_Channels = value; }
            }

            public double UpdateInterval
            {
                get { return m_UpdateInterval; }
                set { m_UpdateInterval = value; }
            }

            public uint BucketLength
            {
                get { return m_BucketLength; }
                set { m_BucketLength = value; }
            }

            public ulong SweepLength
            {
                get { return m_SweepLength; }
                set { m_SweepLength = value; }
            }

            public uint PreTriggerPoints
            {
                get { return m_PreTriggerCount * m_Channels; }
            }

            public uint AdditionalPostTriggerCount
            {
                get { return m_additionalPostTriggerCount; }
                set { m_additionalPostTriggerCount = value; }
            }

            public uint PostTriggerPoints
            {
                // The extra flush count is included here, so the hardware count written in
                // SetupCapture covers it too.
                get { return (m_PostTriggerCount + AdditionalPostTriggerCount) * m_Channels; }
            }

            public uint DiscardedPoints
            {
                get { return m_DiscardedCount * m_Channels; }
            }

            public uint StaleDataPoints
            {
                get { return m_StaleDataCount * m_Channels; }
            }

            public uint PreTriggerSize
            {
                get { return this.PreTriggerPoints * SizeOfPoint(m_AcqType); }
            }

            public uint PostTriggerSize
            {
                get { return this.PostTriggerPoints * SizeOfPoint(m_AcqType); }
            }

            public uint DiscardedSize
            {
                get { return this.DiscardedPoints * SizeOfPoint(m_AcqType); }
            }

            public uint TotalCount
            {
                // Sums counts before the channel multiply; uint arithmetic wraps silently if the
                // parts are large.
                get { return (m_PostTriggerCount + m_PreTriggerCount + m_DiscardedCount + m_StaleDataCount + m_additionalPostTriggerCount); }
            }

            public uint TotalPoints
            {
                get { return this.TotalCount * m_Channels; }
            }

            public uint TotalSize
            {
                get { return this.TotalPoints * SizeOfPoint(m_AcqType); }
            }

            public bool TGState
            {
                get { return m_TGState; }
                set { m_TGState = value; }
            }

            public SourceTriggerSource TGTriggerType
            {
                get { return m_TGTriggerType; }
                set { m_TGTriggerType = value; }
            }

            public bool RFPreselStepMode
            {
                get { return m_RFPreselStepMode; }
                set { m_RFPreselStepMode = value; }
            }

            public bool ContinuousCapture
            {
                get { return m_ContinuousCapture; }
                set { m_ContinuousCapture = value;  }
            }

            public bool IsFirstAcquisition
            {
                get { return m_IsFirstAcquisition; }
                set { m_IsFirstAcquisition = value; }
            }

            public bool PreTriggerAdjusted
            {
                get { return m_PreTriggerAdjusted; }
                set { m_PreTriggerAdjusted = value; }
            }

            #endregion
        }

        #endregion

        #region IncrementalUpdate

        /// <summary>
        /// The IncrementalUpdateHandler delegate will notify the subscribers that
        /// a certain amount of data has been acquired and has been copied to the 
        /// users buffer which is to be processed by the subscribers.
        /// </summary>
        /// <param name="sender">The initiator of the IncrementalUpdate event</param>
        /// <param name="args">The event argmuments for the event being fired</param>
        public delegate void IncrementalUpdateHandler(object sender, IncrementalUpdateEventArgs args);

        /// <summary>
        /// Method to set fire the IncrementalUpdate event.
        /// </summary>
        public event IncrementalUpdateHandler OnIncrementalUpdate;

        #endregion

        #region latches

        public Latch ml_Dma0TrkUseBufAdr;                  // Track use of Dma0 BufferAddress loading
        public Latch ml_ContinuousCapture;                 // Continuous capture mode (yes=1 / no=0)
        public Latch ml_Dma0Remain;                        // Remaining transfer bytes including those transferred
        public Latch ml_Dma0Control;                      // Active dma0 control
        public Latch ml_Dma0BufferAddress;                 // Active dma0 buffer address transfer destination (PREREL or WT_WRAP_MODE Control)
        public Latch ml_Dma0Type;                          // DMA type: wrap_mode (0) or buffer (1)
        public Latch ml_CbSource;                          // Input sample type: ADCAcq=0;IQAcq=1(debug);BktAcq=2;FastADCAcq=3 (debug)

        public Latch ml_ActiveBuffer;                      // Indication of buffer that is currently acquiring data
        public Latch ml_PreTrigger;                        // Signal pre-trigger mode active
        public Latch ml_CaptureChannel;                    // Channel being captured
        public Latch ml_CaptureEnable;                     // Capture mode enabled, ready for trigger

        public Latch ml_CaptureReset;                      // Reset capture state machines, abort funtion
        public Latch ml_BucketSkipEnable;                  // Enable bucket count mode during DMA transfer, Bug #193701 
        public Latch ml_BucketSkipCount;                   // # of buckets (each NOPoints) to be transferred before bucket skip,Bug #193701

        public Latch ml_Cb0Base;                           // Capture buffer base address for each acp DMA transfer
        public Latch ml_Cb0End;                            // Capture buffer end address for each acp DMA transfer

        public Latch ml_Cb1End;

        public Latch ml_Cb0Count;                          // Number of samples to capture
        public Latch ml_Cb0Current;                        // Capture buffer current address last captured
        public Latch ml_Cb0Trigger;                        // Capture buffer trigger address marker

        public Latch ml_IntBuckets;                        // Capture interrupt, number of buckets, active low, 
        public Latch ml_IntClearBucket;                    // Capture interrupt, clear capth interrupt
        public Latch ml_IntClearGateEnd;                   // Capture interrupt, clear gate interrupt
        public Latch ml_IntClearCountDone;                 // Capture interrupt, clear count interrupt
        public Latch ml_Dma0State;                         // DMA state if assigned by ONLINE, See DmaStateTypes in Toronado.cs
        public Latch ml_IntClearCBDone;                    // Capture interrupt, capture buffer done acquisition interrupt

        public Latch ml_LatchTrig;
        #endregion

        #region constants

        /// <summary>
        /// Used both to turn update intervals into sample counts and sweep lengths into timeout
        /// seconds.
        /// </summary>
        private const double TORONADO_SAMPLE_CLOCK_RATE = 30e6;                   // 30 MHz
        private const int TORONADO_MIN_DMA_BURST = 32;                            // Minimum 32 samples for DMA to interrupt

        private const int CB0_CNT_MIN = 0x2;
        private const int RAM_SIZE_BYTE_FACTOR = 1048576;                       // 1MB

        /// <summary>
        /// Byte limit for one driver read; GetData truncates larger requests to this divided by 4,
        /// 16769008 values.
        /// </summary>
        private const uint MAX_READ_COUNT_BYTES = (16769008 * 4) + 3;

        // Device I/O control code to wait for a DMA interrupt
        private const uint DMA_INT_GET = 2252820;

        // Interrupt bit masks
        private const uint BUCKET_INTERRUPT_BIT = 1u << 0;
        /// <summary>
        /// Bit masks passed to the wait-for-interrupt control to pick which DMA interrupt to wait
        /// on.
        /// </summary>
        private const uint CAPTURE_BUFFER_DONE_INTERRUPT_BIT = 1u << 4;
        /// <summary>
        /// Also used as the 64-byte alignment unit for capture buffer sizes in GetCaptureBufferEnd.
        /// </summary>
        private const uint GATE_DONE_INTERRUPT_BIT = 1u << 6;

        #endregion

        #region members

        // Has a link to Toronado Memory contorller object
        private ToronadoMemoryController m_ToronadoMemoryController;

        // Name of driver to open, initially provided by the HWI file
        public string DriverName;

        // Driver IO session object, actives only if correct hardware is present
        private NativeWrapper.IOSession m_ToronadoIOSession;

        // Current capture configuration context
        private CaptureConfig m_Config;

        // Software gate control callback
        private GateControlDelegate m_GateControlMethod;

        // Buffer start or base address
        private uint m_BufferBase;

        // Calculated capture timeout
        private double m_CaptureTimeout;

        // Indicates if pre-trigger acquisition mode is enabled
        private bool m_PreTriggerEnabled;

        // Indicates if tracking DMA in use
        private bool m_TrackingDMA;

        // Indicates software is active in gate control
        private bool m_SoftwareGateControl;

        private bool m_TGState;
        private bool m_BusTGState;

        private bool m_RFPreselStepMode;

        /// <summary>
        /// Wait indices returned by EndIO: 0 means the read completed and 258 means timeout; the
        /// others are set per GetData call from the order handles are added.
        /// </summary>
        private int m_IOCompletionEvent;
        private int m_AbortEvent;
        private int m_BucketEvent;
        private int m_GateEndEvent;
        private int m_TimeoutEvent;

        #endregion

        #region constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ToronadoDmaDriver()
            : base()
        {
            m_BufferBase = 0;
            m_GateControlMethod = null;
            m_Config = new CaptureConfig();

            // Setup native calls
            m_IOCompletionEvent = 0;    // IOCompletionEvent;
            // 258 is the Win32 WAIT_TIMEOUT value returned by the wait.
            m_TimeoutEvent = 258;       // IOTimeoutEvent;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ToronadoDmaDriver()
        {
            // If there is any session object then release it
            if (m_ToronadoIOSession != null)
            {
                m_ToronadoIOSession.Dispose();
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Routine to determine minimum size of DMA burst
        /// </summary>
        public static int MinDMABurst { get { return TORONADO_MIN_DMA_BURST; } }

        /// <summary>
        /// Capture mode enabled, ready for trigger.
        /// Reads false when the latch is not bound.
        /// </summary>
        public virtual bool CaptureEnable
        {
            // A missing or unbound latch reads as disabled rather than throwing; the setter has no
            // such guard.
            get
            {
                bool enableResult = false;

                if (ml_CaptureEnable != null)
                {
                    if (ml_CaptureEnable.Bound == true)
                    {
                        int enable = 0;
                        ml_CaptureEnable.Get(ref enable);
                        enableResult = (enable == 1) ? true : false;
                    }
                }

                return (enableResult);
            }
            set
            {
                if (value == true)
                    ml_CaptureEnable.Set(1);
                else
                    ml_CaptureEnable.Set(0);
            }
        }

        /// <summary>
        /// Indication of valid hardware; i.e. is the DMA driver session open?
        /// </summary>
        public bool ValidHardware
        {
            get
            {
                return (m_ToronadoIOSession != null);
            }
        }

        /// <summary>
        /// Indicates of pre-trigger mode is enabled
        /// </summary>
        public bool PreTriggerEnabled
        {
            get
            {
                return m_PreTriggerEnabled;
            }
        }

        /// <summary>
        /// Index of the sample point at which the trigger fired
        /// </summary>
        public uint TriggerOffset
        {
            get
            {
                uint bufferBase = 0;
                uint triggerAddr = 0;
                uint cbSource = 0;

                // Any source other than FastADCAcq counts as 4 bytes per point.
                ml_Cb0Base.Get(ref bufferBase);
                // When pre-trigger was adjusted, triggerAddr stays 0, so the uint subtraction
                // wraps and the result comes from the wrapped value.
                if (m_Config.PreTriggerAdjusted == false)
                {
                    ml_Cb0Trigger.Get(ref triggerAddr);
                }
                ml_CbSource.Get(ref cbSource);

                return (triggerAddr - bufferBase) / SizeOfPoint((AcqSource)cbSource);
            }
        }

        /// <summary>
        /// Bind the device to the backing store
        /// </summary>
        /// <param name="hardwareManager">The Hardware Manager to bind the device to</param>
        public override void Bind(HardwareManager hardwareManager)
        {
            ml_Dma0TrkUseBufAdr.Bind(hardwareManager);
            ml_ContinuousCapture.Bind(hardwareManager);
            ml_Dma0Remain.Bind(hardwareManager);
            ml_Dma0Control.Bind(hardwareManager);
            ml_Dma0BufferAddress.Bind(hardwareManager);
            ml_Dma0Type.Bind(hardwareManager);

            ml_Cb0Base.Bind(hardwareManager);
            ml_Cb0End.Bind(hardwareManager);
            ml_Cb1End.Bind(hardwareManager);
            ml_Cb0Count.Bind(hardwareManager);
            ml_Cb0Current.Bind(hardwareManager);
            ml_Cb0Trigger.Bind(hardwareManager);
            ml_CbSource.Bind(hardwareManager);

            ml_ActiveBuffer.Bind(hardwareManager);
            ml_PreTrigger.Bind(hardwareManager);
            ml_CaptureChannel.Bind(hardwareManager);
            ml_CaptureEnable.Bind(hardwareManager);
            ml_CaptureReset.Bind(hardwareManager);
            ml_BucketSkipEnable.Bind(hardwareManager);
            ml_BucketSkipCount.Bind(hardwareManager);

            ml_IntBuckets.Bind(hardwareManager);
            ml_IntClearBucket.Bind(hardwareManager);
            ml_IntClearGateEnd.Bind(hardwareManager);
            ml_IntClearCountDone.Bind(hardwareManager);
            ml_Dma0State.Bind(hardwareManager);
            ml_IntClearCBDone.Bind(hardwareManager);

            ml_LatchTrig.Bind(hardwareManager);

            // Setup link with the SDRAM otherwise we won't know our limits
            m_ToronadoMemoryController = hardwareManager.GetHardware("ToronadoMemoryController") as ToronadoMemoryController;

            // For invalid platform, there's no driver or Toronado hardware present.
            m_ToronadoIOSession = null;
            // The suffix is appended on every Bind, so calling Bind twice changes the driver name
            // twice.
            DriverName += base.HardwareSuffix;

            // Simulated hardware never opens a session, so ValidHardware is false and GetData
            // returns false at once.
            if (!base.SimulatedHardware)
            {
                // Open handle to DMA Toronado driver
                try
                {
                    m_ToronadoIOSession = new NativeWrapper.IOSession(
                                DriverName,
                                System.IO.FileAccess.ReadWrite,
                                System.IO.FileShare.ReadWrite,
                                true    // overlapped
                                );
                }
                catch
                {
                    // A failed open is treated as no hardware present rather than an error.
                    m_ToronadoIOSession = null;
                }
           }
        }

        /// <summary>
        /// Configure the Toronado DMA capture
        /// </summary>
        /// <param name="config">ref to DMA capture configuration data structure</param>
        /// <param name="setCaptureTimeout">Flag indicating if a capture timeout should be computed</param>
        /// <returns>true when the capture fit in memory, false when its size had to be cut</returns>
        public bool SetupCapture(CaptureConfig config, bool setCaptureTimeout)
        {
            uint additionalCount = 0;
            // The caller's config is kept by reference; GetCaptureBufferEnd and this method write
            // back into it.
            m_Config = config;
            m_BufferBase = 0;

            // Detect the situation that FLUSH samples must be captured
            if ((config.TGState == false) && (config.RFPreselStepMode == false) &&
                ((config.PostTriggerPoints + config.DiscardedPoints) < (2 * config.Channels)))
            {
                // Pads the capture to at least two samples per channel. For example, with 2
                // channels and 1 post-trigger point plus 0 discarded points, 3 extra points are
                // added.
                additionalCount = ((2 * config.Channels) - config.PostTriggerPoints - config.DiscardedPoints);
            }

            // For incremental one-shot pre-trigger capture this overrides any flush padding,
            // extending the count by one full pre-trigger length.
            if (config.UpdateInterval > 0.0 && config.PreTriggerCount > 0 && config.ContinuousCapture == false)
            {
                additionalCount = config.PreTriggerPoints;
            }

            ml_CaptureChannel.Set(config.Channels);
            ml_ActiveBuffer.Set(0);

            ml_Cb0Base.Set(m_BufferBase);
            // Buffer size includes the extra points, converted to bytes with the same point size.
            uint totalSize = config.TotalSize + additionalCount * SizeOfPoint(config.AcqType);
            uint captureEnd = 0;
            // SDRAMSize is in megabytes; the product is in bytes and is uint, so it wraps at 4 GB.
            bool captureOkay = GetCaptureBufferEnd(out captureEnd, m_BufferBase, totalSize, RAM_SIZE_BYTE_FACTOR * m_ToronadoMemoryController.SDRAMSize, config);
            ml_Cb0End.Set(captureEnd);
            // The hardware sample count covers post-trigger, discard and extra points; pre-trigger
            // and stale data are not counted here.
            ml_Cb0Count.Set(config.PostTriggerPoints + config.DiscardedPoints + additionalCount);
            ml_CbSource.Set((uint)config.AcqType);

            // A follow-on continuous acquisition skips this reset so capture already running is
            // not disturbed.
            if ((config.ContinuousCapture == false) || (config.IsFirstAcquisition == true))
            {
                ml_CaptureEnable.Set(0);
                ml_CaptureReset.Set(1);
                ml_CaptureReset.Set(0);
            }

            ml_IntClearCBDone.Set(1);

            m_TrackingDMA = false;
            ml_IntBuckets.Set(0);
            ml_IntClearBucket.Set(1);

            m_SoftwareGateControl = false;
            m_TGState = config.TGState;
            // Only a tracking-generator trigger on bus line 0 uses the gate-end interrupt path in
            // GetData.
            m_BusTGState = m_TGState && (config.TGTriggerType == SourceTriggerSource.BusTriggerLine0);

            m_RFPreselStepMode = config.RFPreselStepMode;

            ml_IntClearGateEnd.Set(1);
            ml_IntClearCountDone.Set(1);

            config.PreTriggerAdjusted = false;
            m_PreTriggerEnabled = false;

            if (config.ContinuousCapture || 
                (config.UpdateInterval > 0.0) ||
                m_TGState ||
                m_RFPreselStepMode)
            {
                // Volunteer incremental updates of data while capture ensues
                // Determine interval in samples that ensues at the update interval, rounding up to a multiple of the minimum DMA burst
                double sampleInterval = config.UpdateInterval * TORONADO_SAMPLE_CLOCK_RATE;
                if (config.BucketLength > 0)
                    sampleInterval /= config.BucketLength;
                sampleInterval *= config.Channels;
                // Rounds the interrupt interval up to the 32-sample DMA minimum. For example, 1 ms
                // at 30 MHz with 1 channel and no bucket length is 30000 samples, which rounds to
                // 30016.
                uint dmaMinInterval = (uint)((Math.Ceiling(sampleInterval / TORONADO_MIN_DMA_BURST) * TORONADO_MIN_DMA_BURST));

                if (config.ContinuousCapture && (config.UpdateInterval == 0.0))
                {
                    // Continuous capture with no update interval interrupts once per buffer, using
                    // the buffer size in points as the count.
                    ml_IntBuckets.Set(totalSize / SizeOfPoint(config.AcqType)); // Interrupt at end of buffer
                }
                else
                {
                    ml_IntBuckets.Set(dmaMinInterval);
                }                
                
                // When RFPreselStepMode is true, DMA interrupt is generated only once, that is, at the Count Done time.
                // When TGState is true and BusTriggerLine0 is chosen, we can set to generate DMA interrupt only once, that is, at the Count Done time.
                // This is to enhance the sweep time of TG because DMA Bucket interrupt is not needed and switching MSO to or back from Gate Mode is very time consuming.
                // For these two cases (RFPreselStepMode, TGState+BusTriggerLine0), GetData() function only waits for the timeout period.
                if (m_TGState || m_RFPreselStepMode)
                {
                    // With no update interval these modes interrupt only once, at count done,
                    // overriding the value set above.
                    if (config.UpdateInterval == 0.0)
                    {
                        ml_IntBuckets.Set(config.Channels * config.PostTriggerCount);
                    }
                }

                // Specify buffer wrap mode for continuous data, else buffer mode
                ml_Dma0Type.Set(0); // wrap_mode

                // Chooses the DMA mode: continuous wraps with a tracked buffer address,
                // pre-trigger leaves the buffer address alone, and the plain case restarts it at
                // 0.
                if (config.ContinuousCapture)
                {
                    ml_PreTrigger.Set(1);
                    ml_ContinuousCapture.Set(1);
                    ml_Dma0TrkUseBufAdr.Set(1); // update tracking dma to use the buffer address ... required for follow-on captures
                }
                else if (config.PreTriggerCount > 0)
                {
                    config.PreTriggerAdjusted = true;
                    ml_PreTrigger.Set(1);
                    ml_ContinuousCapture.Set(0);
                    ml_Dma0TrkUseBufAdr.Set(0);
                    m_PreTriggerEnabled = true;
                }
                else
                {
                    ml_Dma0BufferAddress.Set(0);
                    ml_PreTrigger.Set(0);
                    ml_ContinuousCapture.Set(0);
                    ml_Dma0TrkUseBufAdr.Set(0);
                }

                // Switches GetData to the bucket-interrupt path instead of waiting for buffer
                // done.
                m_TrackingDMA = true;
                ml_IntClearBucket.Set(1);

                m_SoftwareGateControl = config.SoftwareGateCtrl;
                if (m_SoftwareGateControl || m_BusTGState || m_RFPreselStepMode)
                {
                    ml_IntClearGateEnd.Set(1);
                }
            }
            else if (config.PreTriggerCount > 0)
            {
                // Specify buffer mode with just one sweep
                ml_Dma0Type.Set(0x2); // custom
                ml_Dma0BufferAddress.Set(0);

                ml_PreTrigger.Set(1);
                ml_ContinuousCapture.Set(0);
                ml_Dma0TrkUseBufAdr.Set(0);

                m_PreTriggerEnabled = true;
            }
            else
            {
                // single buffer, end of buffer DMA interrupt generated
                // Specify buffer wrap mode with just one sweep
                ml_Dma0Type.Set(0x5); // buffer mode
                ml_Dma0BufferAddress.Set(0);

                ml_PreTrigger.Set(0);
                ml_ContinuousCapture.Set(0);
                ml_Dma0TrkUseBufAdr.Set(0);
            }

            // Enable DSP auto-discarded bucket mode
            if (config.AutoDiscardedCount > 0)
            {
                ml_BucketSkipEnable.Set(1);
                ml_BucketSkipCount.Set(config.AutoDiscardedCount);
            }
            else
            {
                ml_BucketSkipEnable.Set(0);
                ml_BucketSkipCount.Set(0);
            }

            // Compute capture timeout
            if (setCaptureTimeout == true)
            {
                // Timeout is the sweep duration at 30 MHz plus a 20 s margin, so a 30e6-sample
                // sweep gives 21 s.
                m_CaptureTimeout = (double)(config.SweepLength) / TORONADO_SAMPLE_CLOCK_RATE;
                // base estimate from the desired number of samples...
                m_CaptureTimeout +=20.0d; // 20 sec extra for bus source switching
            }
            else
            {
                m_CaptureTimeout = 0.0;
            }

            // Free up DMA engine
            // Note: Needed for special case only where DMA hardware configuration shouldn't be changed with CaptureEnable bit.
            // During the special case (such as TGSweep),  only CaptureEnable bit should be changed or reset.
            ml_CaptureEnable.Set(1);

            // True when the capture fit in memory, false when its size had to be cut
            return captureOkay;
        }

        /// <summary>
        /// Method to configure the hardware DMA engine
        /// to resume data transfer after an overrun
        /// </summary>
        public void LateDMASetup()
        {
            // Specify buffer wrap mode for continuous data
            ml_Dma0TrkUseBufAdr.Set(1);
            ml_Dma0Type.Set(0x0); // wrap_mode
            m_TrackingDMA = true;
        }

        /// <summary>
        /// Method to retrieve the captured data from the driver
        /// </summary>
        /// <param name="buffer">Location to stored the captured data</param>
        /// <param name="count">Total number of 32-bit values to be read</param>
        /// <param name="waitForCompletion">Flag indicating if we should wait for completion or not</param>
        /// <param name="abortHandler">An instance of the abort handler</param>
        /// <returns>True if the data was acquired successfully</returns>
        public bool GetData(ArraySegmentEx<int> buffer, uint count, bool waitForCompletion, AbortHandler abortHandler)
        {
            // verify valid hardware can be found
            if (m_ToronadoIOSession == null)
            {
                return false;                
            }

            // assume failure
            bool isSucessfull = false;

            // for determining operation result
            bool requiresValidation = false;
            bool eventSet = false;
            int bucketCount = 0;
            uint lastBuckets = 0;

            try
            {
                // Initialize vector of events to wait on
                List<WaitHandle> waitHandles = new List<WaitHandle>();

                NativeWrapper.IOResult ioResult_Complete = null;
                NativeWrapper.IOResult ioResult_Buckets = null;
                NativeWrapper.IOResult ioResult_GateEnd = null;
                NativeWrapper.IOResult ioResult_Read = null;


                // Handle order gives abort index 1, bucket 2 and gate end 3 when an abort handler
                // exists; otherwise the bucket is 1 and gate end is 2.
                m_AbortEvent = abortHandler != null ? m_IOCompletionEvent + 1 : 0;
                m_BucketEvent = m_AbortEvent + 1;
                m_GateEndEvent = m_BucketEvent + 1;

                // Add the abort event to the vector of events to watch if the abort handler was provided.
                if (abortHandler != null)
                {
                    // The handle must be added first so its wait index matches m_AbortEvent.
                    waitHandles.Add(abortHandler.getAbortEvent(ref eventSet));

                    if (eventSet == true)
                    {
                        // Abort was signalled....
                        return false;
                    }
                }

                // =============
                // PHASE 1
                // Wait for approx. round trip completion of submitted read request...
                // ==============
                //              A) Toronado: Need to wait for the WAIT_CAPTURE_BUFFER_DONE_CALLBACK_EVENT
                //              B) NI4452:  Nothing
                //              ...well acquisition should have already completed before so just need to round trip read nexus...
                if (waitForCompletion && (m_TrackingDMA == false) && (m_TGState == false) && (m_RFPreselStepMode == false))
                {
                    ioResult_Complete = m_ToronadoIOSession.BeginControl(DMA_INT_GET, new HwMgr.SafePinnedObject(CAPTURE_BUFFER_DONE_INTERRUPT_BIT), new HwMgr.SafePinnedObject(null), null);

                    if (ioResult_Complete.IOPending == true)
                    {
                        int timeout = (int)Math.Ceiling(m_CaptureTimeout * 1000.0);

                        // A zero timeout from SetupCapture becomes an infinite wait.
                        timeout = (timeout > 0) ? timeout : -1;          // timeout may be negative value

                        int waitCallbackEvent = m_ToronadoIOSession.EndIO(ioResult_Complete, waitHandles, timeout);

                        if (waitCallbackEvent == m_IOCompletionEvent)
                        {
                            // Nothing to do, error checking not required
                        }
                        else if (waitCallbackEvent == m_TimeoutEvent || waitCallbackEvent == m_AbortEvent)
                        {
                            if (waitCallbackEvent == m_TimeoutEvent)
                            {
                                PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request timed out");
                            }

                            // Attempt to cancel the IO operation...
                            if (m_ToronadoIOSession.CancelIO() == false)
                            {
                                int errorCode = m_ToronadoIOSession.GetLastError();
                                PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request cancellation failed with error: " + errorCode.ToString());
                            }

                            // Do not proceed to Phase II and return with default failure value of isSucessfull=false...
                            ml_CaptureEnable.Set(0);
                            ml_CaptureReset.Set(1);
                            ml_CaptureReset.Set(0);
                            return false;
                        }
                        else
                        {
                            PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Unknown failure occurred while waiting for device I/O control request to complete");

                            // Attempt to cancel the IO operation...
                            m_ToronadoIOSession.CancelIO();

                            // Do not proceed to Phase II and return with default failure value of isSucessfull=false...
                            return false;
                        }
                    }
                    else
                    {
                        if (ioResult_Complete.CompletedSynchronously == false)
                        {
                            PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request failed with error: " + ioResult_Complete.ErrorCode.ToString());
                            // Do not proceed to Phase II and return with default failure value of isSucessfull=false...
                            return false;
                        }
                        // else, IO request was completed synchronously, so data is ready for us...
                    }
                }
                //              C) Toronado_LF: Nothing
                //              D) Toronado_LF Sweep TuneModTrig: Nothing
                //              E) Toronado_LF Sweep GateTrig: Nothing

                // =============
                // PHASE 2
                // Setup async notifications for remaining events required based upon waitForCompletion or incremental updates ...
                // ==============
                if ((m_TrackingDMA == true) ||
                    (m_TGState == true) ||
                    (m_RFPreselStepMode == true))
                {
                    // STEP 1a: Always wait for the bucket interrupt
                    // NOTE: We should not see differences on this event for the cases of...
                    //              A) Toronado: if waitForCompletion we would have completed this step already as well as...
                    //              B) NI4452: the count should be complete before our driver is unloaded
                    //              C) Toronado_LF: if WaitForCompletion again it is complete, if incremental handler then we will process incrementally for buckets
                    //              D) Toronado_LF Sweep TuneModTrig: TuneMod must end in order hardware to switch off, never the case of update interval > 0.0
                    // NOTE: Also, this is the timing source which determines if our IO operation has completed.
                    ioResult_Read = m_ToronadoIOSession.BeginControl(DMA_INT_GET, new HwMgr.SafePinnedObject(BUCKET_INTERRUPT_BIT), new HwMgr.SafePinnedObject(null), null);

                    if (ioResult_Read.IOPending == false)
                    {
                        if (ioResult_Read.CompletedSynchronously == false)
                        {
                            PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request failed with error: " + ioResult_Read.ErrorCode.ToString());
                            // Do not proceed to Phase II and return with default failure value of isSucessfull=false...
                            return false;
                        }
                        // else, IO request was completed synchronously, so data is ready for us...
                    }
                    
                    // ... wait for completion...either incremental, wait_for_completion, or termination condition (i.e. abort)
                    waitHandles.Add(ioResult_Read.AsyncWaitHandle);

                    // STEP 1b: Always wait for DMA_GATE_PROCESSING_COMPLETE to indicate we need to change to MSO to trigger mode
                    // NOTE: This must be always looking on this event for the cases of...
                    //              A) Toronado: if waitForCompletion this must be posted above before DMA_INT_GET returns so IF must receive GATE_CLOSE too
                    //              B) NI4452: wait for completion must imply gating is in effect
                    //              C) Toronado_LF: not run in software gate mode
                    //              D) Toronado_LF Sweep TuneModTrig: Update Interval must be greater than zero and thus will process the incremental updates
                    if (m_SoftwareGateControl || m_BusTGState || m_RFPreselStepMode)
                    {
                        ioResult_GateEnd = m_ToronadoIOSession.BeginControl(DMA_INT_GET, new HwMgr.SafePinnedObject(GATE_DONE_INTERRUPT_BIT), new HwMgr.SafePinnedObject(null), null);

                        if (ioResult_GateEnd.IOPending == false)
                        {
                            if (ioResult_GateEnd.CompletedSynchronously == false)
                            {
                                PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request failed with error: " + ioResult_GateEnd.ErrorCode.ToString());
                                // Do not proceed to Phase II and return with default failure value of isSucessfull=false...
                                return false;
                            }
                            // else, IO request was completed synchronously, so data is ready for us...
                        }
                        
                        // ... wait for completion (IOComplete if software gating or bus gating)
                        waitHandles.Add(ioResult_GateEnd.AsyncWaitHandle);
                    }

                    //              E) Toronado_LF Sweep GateTrig: Update Interval must be greater than zero and thus will process the incremental updates OR
                    //                          The hardware disables DMA_INT assertion in RFPreselMode and uses only DMA_INT_END_OF_ACC (DMA gate done) for a hardware method.
                }

                // =============
                // PHASE 3
                // Continually read buckets until complete...
                // ==============
                // NDSP's IO max is set to 16769008 int (32-bit) which is 67076032 bytes.  
                // TOSPI's max is 8388303 64-bit quad-words which works out to 67106424 bytes (i.e. 8388303 * 8 which is 30390 greater).
                //
                // ... apparently 67106424 bytes doesn't work with the latest TOSPI patches (but 66,770,616 bytes does)...
                if (count * 4 > MAX_READ_COUNT_BYTES)
                {
                    base.insertWarning(ReportEnumType.Physics_AcquisitionHWLimitMet,
                        "ToronadoDmaDriver.GetData() - Reached maximum amount to be read at once from driver; acquisition truncated");
                    count = MAX_READ_COUNT_BYTES >> 2;
                }

                HwMgr.SafePinnedObject pinnedObject = new HwMgr.SafePinnedObject(buffer.InnerArray(), buffer.Length, buffer.InnerLowerBound);

                ioResult_Read = m_ToronadoIOSession.BeginRead(pinnedObject, count * 4, null);

                if (ioResult_Read.IOPending == true)
                {
                    do
                    {
                        requiresValidation = false;
                        // Waits forever; only read completion, abort, interrupts or an unknown
                        // result end the wait.
                        int waitCallBackEvent = m_ToronadoIOSession.EndIO(ioResult_Read, waitHandles, -1);

                        //-----------------------------------------------------------------
                        // IO completion event is signalled - so all data has been read in.
                        //-----------------------------------------------------------------
                        if (waitCallBackEvent == m_IOCompletionEvent)
                        {
                            // Disable DMA Interrupt first
                            if ( (m_TrackingDMA == true) ||
                                 (m_SoftwareGateControl == true) ||
                                 (m_TGState == true) ||
                                 (m_RFPreselStepMode == true))
                            {
                                // Cancels the pending interrupt waits left behind once the read
                                // has finished.
                                m_ToronadoIOSession.CancelIO();
                            }

                            // This implies all buckets have been moved into the DMA buffer.
                            isSucessfull = true;
                        }
                        //----------------------------------------------------------------
                        // The signal from the abort handler has been detected - cancel the IO
                        //----------------------------------------------------------------
                        else if (waitCallBackEvent == m_AbortEvent)
                        {
                            bool success = m_ToronadoIOSession.CancelIO();

                            if (!success)
                            {
                                int errorCode = m_ToronadoIOSession.GetLastError();
                                PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Read request cancellation failed with error: " + errorCode.ToString());

                                // In any case, we do not wish to wait for the abort...
                            }
                        }
                        else if (waitCallBackEvent == m_GateEndEvent)
                        {
                            if (m_SoftwareGateControl || m_BusTGState || m_RFPreselStepMode)
                            {
                                if (m_GateControlMethod != null)
                                {
                                    // transition gate signal (digital only)
                                    m_GateControlMethod(abortHandler);
                                }


                                ioResult_GateEnd = m_ToronadoIOSession.BeginControl(
                                    DMA_INT_GET, 
                                    new HwMgr.SafePinnedObject(GATE_DONE_INTERRUPT_BIT), 
                                    new HwMgr.SafePinnedObject(null), 
                                    null);

                                if (ioResult_GateEnd.IOPending == false)
                                {
                                    if (ioResult_GateEnd.CompletedSynchronously == false)
                                    {
                                        PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request failed with error: " + ioResult_GateEnd.ErrorCode.ToString());
                                        // Do not proceed to Phase II and return with default failure value of isSucessfull=false...
                                        return false;
                                    }
                                    // else, IO request was completed synchronously, so data is ready for us...
                                }

                                // ... wait for completion
                                waitHandles[m_GateEndEvent - 1] = ioResult_GateEnd.AsyncWaitHandle;
                                // Looping again lets the read keep waiting after the gate has been
                                // switched.
                                requiresValidation = true;
                            }
                        }
                        //--------------------------------------------------------------------------------
                        // incremental accumulation...
                        else if (waitCallBackEvent == m_BucketEvent)
                        {
                            if (m_TrackingDMA == true)
                            {
                                // Normally, the bucket interrupt is enabled all the time...regardless if incremental updates are required or not.
                                // When not required, the software specifies a marginal timeout beyond the expected estimated duration.
                                // Otherwise, the normal case for capture is the number of buckets we dam out are greater than zero 
                                // and there is an event handler provided, ToronadoDmaDriver.OnIncrementalUpdate
                                // to process the data as it becomes available.
                                if (m_TGState == false ||
                                    ((m_TGState == true || m_RFPreselStepMode == true) && m_Config.UpdateInterval > 0.0))
                                {
                                    // Computed before the listener runs, so each listener sees
                                    // buckets the DMA has already written.
                                    uint newBuckets = CalculateDmaBuckets(lastBuckets);
                                    lastBuckets += newBuckets;
                                    bucketCount++;

                                    if (OnIncrementalUpdate != null)
                                    {
                                        // call incremental update routine passing along the latest buckets buffer...
                                        IncrementalUpdateEventArgs args = new IncrementalUpdateEventArgs(bucketCount, (int)newBuckets, buffer);
                                        this.OnIncrementalUpdate(this, args);
                                    }

                                    // issue new request
                                    ioResult_Buckets = m_ToronadoIOSession.BeginControl(DMA_INT_GET, new HwMgr.SafePinnedObject(BUCKET_INTERRUPT_BIT), new HwMgr.SafePinnedObject(null), null);
                                    if (ioResult_Buckets.IOPending == false)
                                    {
                                        if (ioResult_Buckets.CompletedSynchronously == false)
                                        {
                                            PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Device I/O control request failed with error: " + ioResult_Buckets.ErrorCode.ToString());
                                            // Do not proceed to Phase II and return with default failure value of isSucessfull=false...
                                            return false;
                                        }
                                        // else, IO request was completed synchronously, so data is ready for us...
                                    }
                                    // ... wait for completion
                                    waitHandles[m_BucketEvent - 1] = ioResult_Buckets.AsyncWaitHandle;
                                    requiresValidation = true;
                                    // Goes back to the loop test, which is true, to wait for the
                                    // next event.
                                    continue;
                                }
                            }

                            // timed out?
                            if ((m_TrackingDMA == true) &&
                                (m_TGState == false || ((m_TGState == true || m_RFPreselStepMode == true) && m_Config.UpdateInterval == 0.0)))
                            {
                                if (m_TrackingDMA ||
                                     (m_SoftwareGateControl == true) ||
                                     (m_TGState == true) ||
                                     (m_RFPreselStepMode == true))
                                {
                                    // Disable DMA Interrupt first
                                    m_ToronadoIOSession.CancelIO();
                                }

                                // This implies all buckets have been moved into the DMA buffer.
                                isSucessfull = true;
                            }
                        }
                        else
                        {
                            PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Unknown failure occurred while waiting for read request to complete");

                            // Attempt to cancel the IO operation...
                            m_ToronadoIOSession.CancelIO();
                        }
                    } while (requiresValidation);
                }
                else
                {
                    if (ioResult_Read.CompletedSynchronously == false)
                    {
                        PhysicsTrace.Trace(TraceEventType.Critical, "ToronadoDmaDriver.GetData() - Read request failed with error: " + ioResult_Read.ErrorCode.ToString());
                    }
                }
            }
            finally
            {
                // Clean up
                if (abortHandler != null)
                {
                    abortHandler.releaseAbortEvent();
                }
            }

            // An abort, an unknown wake-up or a failed read leaves this false.
            return isSucessfull;
        }

        /// <summary>
        /// Assign a method for capture gate ON/OFF control
        /// </summary>
        /// <param name="callback">Default callback method to be invoked</param>
        public void SetGateControlMethod(GateControlDelegate callback)
        {
            m_GateControlMethod = callback;
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Calculate the size of data point for capture configuration
        /// </summary>
        /// <param name="acqType">capture source type</param>
        /// <returns>Unsigned integer size in bytes of the point based on selected source</returns>
        protected static uint SizeOfPoint(AcqSource acqType)
        {
            uint pointSize = sizeof(int);

            switch (acqType)
            {
                case AcqSource.FastADCAcq:
                    // Fast ADC samples are 16-bit; every other source uses 32 bits per point.
                    pointSize = sizeof(short);
                    break;

                default:
                    break;
            }

            return pointSize;
        }

        /// <summary>
        /// Calculate the end of capture buffer in RAM
        /// </summary>
        /// <param name="captureEnd">output buffer end value</param>
        /// <param name="bufferBase">base or start address</param>
        /// <param name="requiredSize">total required size of acquisition in RAM</param>
        /// <param name="maxSize">maximum allowable size to be acquired</param>
        /// <param name="config">Ref to CaptureConfig data type</param>
        /// <returns>true when the capture fit in memory, false when its size had to be cut</returns>
        protected virtual bool GetCaptureBufferEnd(out uint captureEnd, uint bufferBase, uint requiredSize, uint maxSize, CaptureConfig config)
        {
            bool captureOkay = true;
            // Rounds the size to a multiple of 64 bytes, since the end address is aligned to that
            // unit.
            uint totalSize = MathFunctions.RoundToNearestMultiple(requiredSize, GATE_DONE_INTERRUPT_BIT);

            if (totalSize > maxSize)
            {
                // Shrinks one 64-byte step at a time and takes each step's points from discard
                // first, then pre-trigger, then post-trigger.
                do
                {
                    // Account for NOPoint error in DMA transfer for algorithm that doesn't pay attention to STALE DATA (auto-adjust points)
                    totalSize -= GATE_DONE_INTERRUPT_BIT;

                    // Adjust point counts to conform to configured buffer size...
                    if (config.DiscardedSize >= GATE_DONE_INTERRUPT_BIT)
                    {
                        // Points per channel removed is 64 divided by channels times point size.
                        // With 4 channels of 4 bytes that is 4; with 32 channels it is 0, and the
                        // loop then shrinks only the size.
                        config.DiscardedCount -= GATE_DONE_INTERRUPT_BIT / (config.Channels * ToronadoDmaDriver.SizeOfPoint(config.AcqType));
                    }
                    else if (config.PreTriggerSize >= GATE_DONE_INTERRUPT_BIT)
                    {
                        config.PreTriggerCount -= GATE_DONE_INTERRUPT_BIT / (config.Channels * ToronadoDmaDriver.SizeOfPoint(config.AcqType));
                    }
                    else if (config.PostTriggerSize >= GATE_DONE_INTERRUPT_BIT)
                    {
                        config.PostTriggerCount -= GATE_DONE_INTERRUPT_BIT / (config.Channels * ToronadoDmaDriver.SizeOfPoint(config.AcqType));
                    }
                } while (totalSize > maxSize);

                // False means the size had to be cut to fit memory, and true means it fit.
                captureOkay = false;
            }

            // The Output of GetCaptureBufferEnd is end of buffer (cb0end) ...so it must be less or equal to SDRAM + base...
            if (config.ContinuousCapture == true)
                captureEnd = maxSize;
            else
                captureEnd = bufferBase + totalSize - GATE_DONE_INTERRUPT_BIT;

            // Account for stale points in DMA buffer due to minimal alignment restricion
            uint count = totalSize / (config.Channels * SizeOfPoint(config.AcqType));
            // Stale data absorbs the gap left by the 64-byte rounding; the extra flush count is
            // subtracted here as well.
            config.StaleDataCount = count - config.PreTriggerCount - config.PostTriggerCount - config.DiscardedCount - config.AdditionalPostTriggerCount;

            // True when the capture fit in memory, false when its size had to be cut
            return captureOkay;
        }

        /// <summary>
        /// Calculate delta DMA buckets remaining during an incremental acquisition
        /// </summary>
        /// <param name="totalIncrementalBucketsSent">The total number of buckets read so far by this incremental acquisition</param>
        /// <returns>uint indicating number of buckets read in the last DMA bucket interrupt</returns>
        private uint CalculateDmaBuckets(uint totalIncrementalBucketsSent)
        {
            // Query DMA remaining buckets
            uint remainingBytes = 0;
            uint remainingBuckets = 0;
            uint totalBuckets = 0;

            // Determine total incremental buckets read, partial buckets being ignored...
            ml_Dma0Remain.Get(ref remainingBytes);
            // The division is done in floating point, so partial buckets round up as remaining.
            remainingBuckets = (uint)System.Math.Ceiling((double)remainingBytes / (m_Config.Channels * SizeOfPoint(m_Config.AcqType)));

            // ... why we subtract 1?...so we don't accidentally race ahead of DMA and read invalid data
            // Note: Have to subtract 1 for the triggered case because the total is 1-based while the remainder is 0-based....
            totalBuckets = m_Config.PreTriggerCount + m_Config.PostTriggerCount - 
                          (m_Config.DiscardedCount + remainingBuckets);
            
            if (m_Config.ContinuousCapture == true)
            {
                // Holds one bucket back in continuous mode so the reader never overtakes the DMA.
                if (totalBuckets > 0)
                    totalBuckets--;
            }

            // Gives only the new buckets since the previous call; uint wraps if the total falls
            // below what was already sent.
            return totalBuckets - totalIncrementalBucketsSent;            
        }
        #endregion
    }
}
