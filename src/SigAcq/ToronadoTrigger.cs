/*
 * Drives the sweep-trigger logic of a digital IF board through named register latches and two
 * device-driver sessions. Bind wires the latches, opens the DMA and trigger driver sessions on
 * real hardware, and subscribes to calibration-file changes that fill the delay fields returned by
 * the Get...Delay methods. For each measurement, SetupTiming and SetupTrigger write the timing,
 * trigger-source, glitch-mask, frame-sync and holdoff latches and keep the pre-trigger count,
 * trigger mode and auto-trigger time in fields. ArmTrigger uses those fields to load delays and
 * start a sweep, and VerifyTrigger and the VerifySweep... methods block on driver interrupt
 * requests. Afterwards the start-address methods and FirstSampleIndex turn the hardware trigger
 * position into a DMA buffer address and a first sample index.
 */
namespace HADS.SigAcq
{
    using Agilent.Physics;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
	using Agilent.SAPhysics.AlignData;
	using Agilent.SAPhysics.AlignData.CalFiles;
    using Agilent.Physics.Timing;
	using Agilent.Physics.Logging;

    /// <summary>
    /// Holds all trigger state for one board. The public ml_ latch fields must be assigned before
    /// Bind, and the m_ fields carry values from one setup, arm or verify call to the next.
    /// </summary>
    public class ToronadoTrigger : LogicalMeasHW
    {
        /// <summary>
        /// Companion trigger object looked up by DifTriggerName. It may stay null in simulation,
        /// and SetupTrigger forwards the configuration to it only when it is present.
        /// </summary>
        protected DifTrigger m_DifTrigger;
        private ToronadoDigitalIf m_ToronadoDigitalIf;
        private ToronadoDmaDriver m_ToronadoDmaDriver;
        /// <summary>
        /// Chosen in Init from the board's control-code version. It selects which trigger-enable
        /// delay latch pair ArmTrigger writes and which maximum count that delay is clamped to.
        /// </summary>
        private bool m_UseWideDelay;
        /// <summary>
        /// Set by SetupTrigger when a frame sync source is chosen. ArmTrigger turns frame sync on
        /// only when this is true, because SetupTrigger always turns it off first.
        /// </summary>
        private bool m_FrameSyncEnabled;
        /// <summary>
        /// Auto-trigger wait in seconds, used by VerifyTrigger. A value of 0 means the wait has no
        /// limit.
        /// </summary>
        private double m_AutoTriggerTime;
        /// <summary>
        /// Last frame trigger offset applied. SetFrameTriggerOffset does nothing when asked for the
        /// same offset again, and otherwise computes its adjustment relative to this value.
        /// </summary>
        private double m_FrameTriggerOffset;
        /// <summary>
        /// Hysteresis in threshold-latch units that ArmTrigger adds to or subtracts from the
        /// level-trigger thresholds. The default is 170.
        /// </summary>
        private uint m_MagnitudeTriggerHysteresis;
        /// <summary>
        /// First-bucket LSB written by SetupTiming. AdjustForLsb compares it with the last LSB the
        /// hardware reports.
        /// </summary>
        private uint m_sBktLsbIn;
        /// <summary>
        /// Pre-trigger count from SetupTiming. A nonzero value switches ArmTrigger to pre-trigger
        /// mode and sizes the pre-trigger byte span in the start-address methods.
        /// </summary>
        private uint m_PreTriggerCount;
        private uint m_PostTriggerCount;
        /// <summary>
        /// Holdoff in clocks last written to the holdoff latch, so SetupTrigger rewrites the latch
        /// only when the value changes.
        /// </summary>
        private uint m_Swp_Holdoff;
        /// <summary>
        /// Trigger mode that ArmTrigger loads into the sweep control word. Whenever it differs from
        /// m_LastTriggerMode, ArmTrigger first writes the mode field as Disarmed. Setting
        /// m_LastTriggerMode to Disarmed elsewhere therefore forces that disarm step on the next
        /// arm.
        /// </summary>
        private uint m_TriggerMode;
        private uint m_LastTriggerMode;
        /// <summary>
        /// Calibrated per-source delays, filled by TriggerDelaysRowChanged and returned by
        /// GetSystemDelay.
        /// </summary>
        private double m_ExtTrigger1Delay;
        private double m_ExtTrigger2Delay;
        private double m_RfBurstTriggerDelay;
        private double m_VideoTriggerDelay;
        private double m_WBBurstTriggerDelay;
        /// <summary>
        /// Master/slave delays filled by the three MasterSlave...RowChanged handlers. The Narrow
        /// fields are extras that GetMasterSlaveTriggerDelayNarrow adds on top of the base values.
        /// </summary>
        private double m_MasterSlaveTriggerDelayExt;
        private double m_MasterSlaveTriggerDelayFree;
        private double m_MasterSlaveTriggerDelayVideo;
        private double m_MasterSlavePostTriggerDelayExt;
        private double m_MasterSlavePostTriggerDelayFree;
        private double m_MasterSlavePostTriggerDelayVideo;
        private double m_MasterSlaveTriggerDelayExtNarrow;
        private double m_MasterSlaveTriggerDelayFreeNarrow;
        private double m_MasterSlaveTriggerDelayVideoNarrow;
        private NativeWrapper.IOSession m_ToronadoIOSession;	// to deal with this failing in the constructor
        private NativeWrapper.IOSession m_TriggerIOSession;   // To deal with this failing in the constructor
        /// <summary>
        /// Copied from the trigger configuration by ArmTrigger, in pre-trigger mode only, for
        /// SetContinuousCaptureStartAddress, which runs later from VerifyTrigValid.
        /// </summary>
        private bool m_IsFirstAcquisition;
        private uint m_StripChartStartAddress;
        private bool m_StripChartMode;
        private bool m_ClickMode;
        private double m_StripChartUISweepTime;

        /// <summary>
        /// True when the sweep trigger mux reads back as either external input, ExtTrig0 or
        /// ExtTrig1. The latch is read on every call, so the result reflects the last mux write.
        /// TV, frame, analog and free-run sources count as not external, and the result is false
        /// when the mux latch is absent.
        /// </summary>
        public bool IsTriggerExternalToToronado
        {
            get
            {
                bool isExt = false;
                if (ml_SweepTrigMux != null)
                {
                    int latchVal = 0; ml_SweepTrigMux.Get(ref latchVal);
                    isExt = ((latchVal == (int)TriggerConsts.ExtTrig0) || (latchVal == (int)TriggerConsts.ExtTrig1));
                }
                return isExt;
            }
        }

		/// <summary>
		/// True only after Bind has opened the trigger driver session, which it never does for
		/// simulated hardware.
		/// </summary>
		public bool ValidHardware
		{
			get { return (null != m_TriggerIOSession); }
		}

        // Timing parameters. Availability is HW dependent.
        public uint BucketLength
        {
            // Raw latch value. SetupTiming and ArmTrigger store the bucket length minus one, so
            // this getter returns one less than the configured bucket length.
            get { uint val = 0; ml_BucketLength.Get(ref val); return val; }
            set { ml_BucketLength.Set(value); }
        }

        public uint CompLagDelay
        {
            get { uint val = 0; ml_CompLagDelay.Get(ref val); return val; }
            set { ml_CompLagDelay.Set(value); }
        }

        /// <summary>
        /// 64-bit sweep length latch, which SetupTiming writes without any adjustment.
        /// </summary>
        public UInt64 SweepLength
        {
            get { UInt64 val = 0; ml_SweepLength.Get(ref val); return val; }
            set { ml_SweepLength.Set(value); }
        }

        public uint MagnitudeTriggerHysteresis
        {
            get { return m_MagnitudeTriggerHysteresis; }
            set { m_MagnitudeTriggerHysteresis = value; }
        }

        /// <summary>
        /// Fixed range limits reported to callers. They are constants and do not depend on the
        /// bound hardware.
        /// </summary>
        public double DelayMin
        {
            get { return -128.0; }
        }

        public double DelayMax
        {
            get { return 128.0; }
        }

        public double LevelMin
        {
            get { return -100.0; }
        }

        public double LevelMax
        {
            get { return +100.0; }
        }

        public double RFBurstLevelMin
        {
            get { return -50.0; }
        }

        public double RFBurstLevelMax
        {
            get { return -10.0; }
        }

        public double ExtLevelMin
        {
            get { return -5.0; }
        }

        public double ExtLevelMax
        {
            get { return 5.0; }
        }

        /// <summary>
        /// These limits are constants as well. SetupTrigger clamps holdoff and glitch-mask counts
        /// with the TriggerConsts maxima, not with these properties.
        /// </summary>
        public double PeriodMax
        {
            get { return 0.559240533333; }
        }

        public double PeriodMin
        {
            get { return 0; }
        }

        public double HoldoffMax
        {
            get { return 0.559235; }
        }

        public double HoldoffMin
        {
            get { return 0; }
        }

        public double OffsetMax
        {
            get { return 0.559240533333; }
        }

        public double OffsetMin
        {
            get { return 0; }
        }

        public double GlitchMaskMax
        {
            get { return 0.5592406; }
        }

        public double GlitchMaskMin
        {
            get { return 0; }
        }

        /// <summary>
        /// Public latch handles that must be assigned before Bind. Bind calls Bind on each of them,
        /// so a null latch that it does not null-check throws NullReferenceException there. The
        /// latches Bind does null-check are optional.
        /// </summary>
        public Latch ml_PreVbwTrigMode;
        public Latch ml_SweepTrigMux;
        public Latch ml_SweepTrigMode;
        public Latch ml_SweepLevelTrig;
        public Latch ml_SweepTrigInvert;
        public Latch ml_SweepCpuStart;
        public Latch ml_FreeRunPeriod;
        public Latch ml_SweepArmMux;
        public Latch ml_SweepArmInvert;
        public Latch ml_SweepControl;
        public Latch ml_StartNewSweep;
        public Latch ml_TriggerHoldoff;
        public Latch ml_FrameSyncSource;
        public Latch ml_FrameSyncInvert;
        public Latch ml_FrameAdjustEnable;
        public Latch ml_FrameAdjust;
        public Latch ml_FrameLength;
        public Latch ml_FrameFraction;
        public Latch ml_FrameSyncEnable;
        public Latch ml_FrameSyncGlitchHiCounter;
        public Latch ml_FrameSyncGlitchHiCounterEnable;
        public Latch ml_FrameSyncGlitchLoCounter;
        public Latch ml_FrameSyncGlitchLoCounterEnable;
        public Latch ml_MagTrgHiLvl;
        public Latch ml_MagTrgLoLvl;
        public Latch ml_AuxTrgHiLvl;
        public Latch ml_AuxTrgLoLvl;
        public Latch ml_SweepLength;
        public Latch ml_SweepCount;
        public Latch ml_BucketLength;
        public Latch ml_TrigBucketCount;
        public Latch ml_CompLagDelay;
        public Latch ml_CompLeadDelay;
        public Latch ml_PostSweepCapture;
        public Latch ml_PostSweepCaptureEnable;
        public Latch ml_DetectorEnable;
        public Latch ml_PreTriggerDelay;
        public Latch ml_PostTriggerDelay;
        public Latch ml_BucketLsbIn;
        public Latch ml_BucketLsbLast;
        public Latch ml_TriggerEnableQualified;
        public Latch ml_TriggerQualifyMux;
        public Latch ml_TriggerEnableDelay;
        public Latch ml_TriggerEnableDelayEnable;
        public Latch ml_TriggerEnableWideDelay;
        public Latch ml_TriggerEnableWideDelayEnable;
        public Latch ml_TriggerGlitchHiCounter;
        public Latch ml_TriggerGlitchHiCounterEnable;
        public Latch ml_TriggerGlitchLoCounter;
        public Latch ml_TriggerGlitchLoCounterEnable;
        public Latch ml_DifBusyStatus;
        public Latch ml_IntSwpStatus;
        public Latch ml_FrameAdjustStatus;
        public Latch ml_SweepArmStatus;
        public Latch ml_ListUnsettledTimeEnable;
        public Latch ml_ListUnsettledTime;
        public Latch ml_ListSegmentTimeEnable;
        public Latch ml_ListSegmentTime;
        public Latch ml_TriggerIntClrSweepEnd;
        public Latch ml_TrigOutSync;
        public Latch ml_SweepTrigToIntSwp;
        public Latch ml_BbiqPartialSampleMux;
        public Latch ml_BbiqPartialSampleEnable;
        public Latch ml_ContinuousCapture;
        public Latch ml_Cb0Trigger;
        public Latch ml_Dma0BufferAddress;
        public Latch ml_Cb0End;
        public Latch ml_IntClearTrigValid;
        public Latch ml_TvLine;
        public Latch ml_TvStandard;
        public Latch ml_TvPeriodicTrigEn;
        /// <summary>
        /// Hardware-manager name of the companion DifTrigger object, looked up in Bind.
        /// </summary>
        public string DifTriggerName;

        /// <summary>
        /// Trigger driver path. Bind appends HardwareSuffix to it before opening the session, and
        /// the open-failure exception messages report it.
        /// </summary>
        public string DriverName;
        /// <summary>
        /// Static, so the last TV field and line are shared by every instance. SetupTrigger
        /// rewrites the TV line latch only when either value changes, and Init resets both so the
        /// next TV setup writes the line.
        /// </summary>
        private static TVTriggerField m_lastTvTrigField = TVTriggerField.Any;
        private static double m_lastTvLine = 0;
        /// <summary>
        /// Start-address misalignment in 4-byte words. SetCaptureStartAddress sets it and
        /// FirstSampleIndex adds it to the first sample index.
        /// </summary>
        private uint m_sixtyFourByteBoundaryAlignment;
		/// <summary>
		/// Inclusive row range of the TriggerDelays calibration file that TriggerDelaysRowChanged
		/// maps to delay fields.
		/// </summary>
		const int sm_startTriggerDelayIndex = 1;
		const int sm_stopTriggerDelayIndex = 5;

        // driver control codes
        const uint sm_interruptSignalControlCode = 0x00226014;
        const uint sm_interruptClearControlCode = 0x00226018;

        // results returned by EndIO
        const int sm_ioEventSignalled = 0;
        const int sm_ioEventAbandoned = 1;
        const int sm_ioEventTimeout = 2;

        /// <summary>
        /// Sets defaults only; latches, sessions and the DifTrigger are filled by assignment and
        /// Bind. Both trigger-mode fields start Disarmed. Once SetupTrigger sets m_TriggerMode to
        /// EdgeTrigger, the first ArmTrigger therefore writes a disarm step before loading the
        /// mode.
        /// </summary>
        public ToronadoTrigger()
        {
            m_DifTrigger = null;         // may or may not be created.
            m_ToronadoDigitalIf = null;
            m_FrameTriggerOffset = 0;
            m_MagnitudeTriggerHysteresis = 170;
            m_Swp_Holdoff = 0;
            m_TriggerMode = (uint)TriggerConsts.Disarmed;
            m_LastTriggerMode = (uint)TriggerConsts.Disarmed;
        }

        /// <summary>
        /// Closes whichever driver sessions Bind opened; both are null in simulation.
        /// </summary>
        ~ToronadoTrigger()
        {
            if (null != m_ToronadoIOSession)
            {
                m_ToronadoIOSession.Dispose();
            }

            if (null != m_TriggerIOSession)
            {
                m_TriggerIOSession.Dispose();
            }
        }
        /// <summary>
        /// Resolves the companion hardware objects and binds every latch, then opens both driver
        /// sessions on real hardware. Both opens are attempted before either failure is thrown, and
        /// a missing DifTrigger is an error only on real hardware. Finally it subscribes
        /// calibration-file handlers so the delay fields follow row changes; a cal file that is
        /// absent or is not a BasicCalFile is skipped.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_DifTrigger = hwMgr.GetHardware(DifTriggerName) as DifTrigger;                   // may be null
            m_ToronadoDigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            // A direct cast, unlike the two 'as' lookups above, so an object of the wrong type
            // throws InvalidCastException here.
            m_ToronadoDmaDriver = (ToronadoDmaDriver)hwMgr.GetHardware("ToronadoDmaDriver");

            ml_PreVbwTrigMode.Bind(hwMgr);
            ml_SweepTrigMux.Bind(hwMgr);
            ml_SweepTrigMode.Bind(hwMgr);
            ml_SweepLevelTrig.Bind(hwMgr);
            ml_SweepTrigInvert.Bind(hwMgr);
            ml_SweepCpuStart.Bind(hwMgr);
            ml_FreeRunPeriod.Bind(hwMgr);
            ml_SweepArmMux.Bind(hwMgr);
            ml_SweepArmInvert.Bind(hwMgr);
            ml_SweepControl.Bind(hwMgr);
            ml_StartNewSweep.Bind(hwMgr);
            ml_TriggerHoldoff.Bind(hwMgr);
            ml_FrameSyncSource.Bind(hwMgr);
            ml_FrameSyncInvert.Bind(hwMgr);
            ml_FrameAdjustEnable.Bind(hwMgr);
            ml_FrameAdjust.Bind(hwMgr);
            ml_FrameLength.Bind(hwMgr);
            ml_FrameFraction.Bind(hwMgr);
            ml_FrameSyncEnable.Bind(hwMgr);
            ml_FrameSyncGlitchHiCounter.Bind(hwMgr);
            ml_FrameSyncGlitchHiCounterEnable.Bind(hwMgr);
            ml_FrameSyncGlitchLoCounter.Bind(hwMgr);
            ml_FrameSyncGlitchLoCounterEnable.Bind(hwMgr);
            ml_MagTrgHiLvl.Bind(hwMgr);
            ml_MagTrgLoLvl.Bind(hwMgr);
            ml_AuxTrgHiLvl.Bind(hwMgr);
            ml_AuxTrgLoLvl.Bind(hwMgr);
            ml_SweepLength.Bind(hwMgr);
            ml_SweepCount.Bind(hwMgr);
            ml_BucketLength.Bind(hwMgr);
            ml_TrigBucketCount.Bind(hwMgr);
            ml_CompLagDelay.Bind(hwMgr);
            ml_CompLeadDelay.Bind(hwMgr);
            ml_DetectorEnable.Bind(hwMgr);
            ml_PostSweepCapture.Bind(hwMgr);
            ml_PostSweepCaptureEnable.Bind(hwMgr);
            ml_PreTriggerDelay.Bind(hwMgr);
            ml_PostTriggerDelay.Bind(hwMgr);
            ml_BucketLsbIn.Bind(hwMgr);
            ml_BucketLsbLast.Bind(hwMgr);
            ml_TriggerEnableDelay.Bind(hwMgr);
            ml_TriggerEnableDelayEnable.Bind(hwMgr);
            ml_TriggerEnableWideDelay.Bind(hwMgr);
            ml_TriggerEnableWideDelayEnable.Bind(hwMgr);
            ml_TriggerEnableQualified.Bind(hwMgr);
            ml_TriggerQualifyMux.Bind(hwMgr);
            ml_TriggerGlitchHiCounter.Bind(hwMgr);
            ml_TriggerGlitchHiCounterEnable.Bind(hwMgr);
            ml_TriggerGlitchLoCounter.Bind(hwMgr);
            ml_TriggerGlitchLoCounterEnable.Bind(hwMgr);
            ml_DifBusyStatus.Bind(hwMgr);
            ml_IntSwpStatus.Bind(hwMgr);
            ml_FrameAdjustStatus.Bind(hwMgr);
            ml_SweepArmStatus.Bind(hwMgr);
            ml_ListUnsettledTimeEnable.Bind(hwMgr);
            ml_ListUnsettledTime.Bind(hwMgr);
            ml_ListSegmentTimeEnable.Bind(hwMgr);
            ml_ListSegmentTime.Bind(hwMgr);
            ml_TriggerIntClrSweepEnd.Bind(hwMgr);
            ml_ContinuousCapture.Bind(hwMgr);
            ml_Cb0Trigger.Bind(hwMgr);
            ml_Dma0BufferAddress.Bind(hwMgr);
            ml_Cb0End.Bind(hwMgr);
            ml_IntClearTrigValid.Bind(hwMgr);

            // These latches are optional and are bound only when assigned.
            // EnableReceiverTriggerInterpolator also checks Bound before it writes the
            // partial-sample latches.
            if (null != ml_TrigOutSync)
            {
                ml_TrigOutSync.Bind(hwMgr);
            }

            if (null != ml_SweepTrigToIntSwp)
            {
                ml_SweepTrigToIntSwp.Bind(hwMgr);
            }

            if (null != ml_BbiqPartialSampleMux)
            {
                ml_BbiqPartialSampleMux.Bind(hwMgr);
            }

            if (null != ml_BbiqPartialSampleEnable)
            {
                ml_BbiqPartialSampleEnable.Bind(hwMgr);
            }

            if (null != ml_TvLine)
            {
                ml_TvLine.Bind(hwMgr);
            }

            if (null != ml_TvStandard)
            {
                ml_TvStandard.Bind(hwMgr);
            }

            if (null != ml_TvPeriodicTrigEn)
            {
                ml_TvPeriodicTrigEn.Bind(hwMgr);
            }

            m_ToronadoIOSession = null;
			m_TriggerIOSession = null;
			DriverName = DriverName + HardwareSuffix;

            // Simulated hardware skips both sessions, so they stay null and every wait method
            // returns success without blocking.
            if (false == SimulatedHardware)
            {
                try
                {
                    // Session on the driver named by ToronadoDmaDriver; VerifyTrigValid waits on
                    // this session.
                    m_ToronadoIOSession = new NativeWrapper.IOSession(m_ToronadoDmaDriver.DriverName, FileAccess.ReadWrite, FileShare.ReadWrite, true);
                }
                catch
                {
                    m_ToronadoIOSession = null;      // We will throw below if necessary.
                }

                try
                {
                    m_TriggerIOSession = new NativeWrapper.IOSession(DriverName, FileAccess.ReadWrite, FileShare.ReadWrite, true);
                }
                catch
                {
                    m_TriggerIOSession = null;      // We will throw below if necessary.
                }

                if (null == m_ToronadoIOSession)
                {
                    throw new Exception("Unable to open digital IF device driver with path:" + DriverName);
                }

                if (null == m_TriggerIOSession)
                {
                    throw new Exception("Unable to open trigger device driver with path:" + DriverName);
                }

                if (null == m_DifTrigger)
                {
                    throw new Exception("Unable to access associated LogicalMeasHW objects");
                }
            }

			// Event handler for Start Trigger Delay Calibration
			BasicCalFile btd = AlignDataFactory.Instance.GetCalFile("TriggerDelays") as BasicCalFile;
			if (null != btd)
				btd.ItemChanged += new BasicCalFile.ItemChangedEventHandler(TriggerDelaysRowChanged);

            // The same subscription pattern for the three master/slave delay files, whose handlers
            // keep only rows 2 to 4.
            btd = AlignDataFactory.Instance.GetCalFile("MasterSlaveDelays") as BasicCalFile;
			if (null != btd)
				btd.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MasterSlaveDelaysRowChanged);

            btd = AlignDataFactory.Instance.GetCalFile("MasterSlavePostTriggerDelays") as BasicCalFile;
            if (null != btd)
                btd.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MasterSlavePostTriggerDelaysRowChanged);

            btd = AlignDataFactory.Instance.GetCalFile("MasterSlaveExtraTriggerDelaysNarrowBand") as BasicCalFile;
            if (null != btd)
                btd.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MasterSlaveExtraTriggerDelaysNarrowBandRowChanged);
        }

        /// <summary>
        /// Puts the trigger into a stopped, known state: zero holdoff, a sweep control word with
        /// triggering disabled and CpuStop set, no arm inversion, and the free-run period at
        /// FreeRunCount clocks. The control word is read back first, so bits not named here keep
        /// their values. Init also sets m_UseWideDelay from the board revision, turns off the
        /// partial-sample interpolator and clears the static TV cache. It writes through latches,
        /// so Bind must run first.
        /// </summary>
        public override void Init()
        {
            uint latchval = 0;
            m_FrameSyncEnabled = false;

            ml_TriggerHoldoff.Set((uint)0);
            ml_SweepControl.Get(ref latchval);

            SweepControl sweepControl = new SweepControl(latchval);

            sweepControl.TriggerEnable = 0;
            sweepControl.CpuStop = 1;
            sweepControl.CpuStart = 0;
            sweepControl.GateSweep = 0;
            sweepControl.TrigWithGate = 0;
            sweepControl.HoldoffType = 0;
            sweepControl.LevelTrigger = 0;
            sweepControl.TriggerMode = 0;

            ml_SweepControl.Set((uint)sweepControl);
            ml_SweepArmInvert.Set(0);
            ml_FreeRunPeriod.Set((ushort)(TriggerConsts.FreeRunCount));

            if (null != m_ToronadoDigitalIf)
            {
                uint controlCodeVersion = m_ToronadoDigitalIf.ControlCodeVersion;
                // Revisions at or above WideDelayToronadoRev get the wide trigger-enable delay
                // latch. With no digital IF object, the narrow latch is used.
                m_UseWideDelay = controlCodeVersion >= (uint)TriggerConsts.WideDelayToronadoRev;
            }
            else
            {
                m_UseWideDelay = false;
            }

            EnableBBIQTriggerInterpolator(false);
            m_lastTvTrigField = TVTriggerField.Any;
            m_lastTvLine = 0;
        }

        /// <summary>
        /// Translates a trigger configuration into latch writes without arming. It turns frame sync
        /// off, selects the sweep trigger source and arm qualification per TriggerType, programs
        /// frame length and sync source for frame triggers, forwards to the DifTrigger, writes
        /// glitch masks and holdoff, records the auto-trigger time and clears pending interrupts.
        /// ArmTrigger relies on m_TriggerMode, m_FrameSyncEnabled and m_Swp_Holdoff as left here.
        /// The method always returns true, and the ClearInterrupts result is not used.
        /// </summary>
        public virtual bool SetupTrigger(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            const uint minGlitchMask = (uint)TriggerConsts.LineTrigGlitchCount;
            // Frame sync is turned off first. ArmTrigger turns it back on only if a sync source
            // below sets m_FrameSyncEnabled.
            ml_FrameSyncEnable.Set((uint)0);

            uint latchVal = 0;

            // setup all trigger conditions
            if (null != ml_SweepTrigToIntSwp)
            {
                // The NoSync route sets the SweepTrigToIntSwp latch and every other route clears
                // it. Boards without that latch skip this step.
                if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync)
                {
                    ml_SweepTrigToIntSwp.Set((uint)1);
                }
                else
                {
                    ml_SweepTrigToIntSwp.Set((uint)0);
                }
            }
            ml_SweepControl.Get(ref latchVal);

            // Read-modify-write that clears only the trigger enable, CPU stop and level trigger
            // bits. The mode and the other fields keep their current values until ArmTrigger.
            SweepControl sweepControl = new SweepControl(latchVal);
            sweepControl.TriggerEnable = 0;
            sweepControl.CpuStop = 0;
            sweepControl.LevelTrigger = 0;
            ml_SweepControl.Set((uint)sweepControl);

            // The high mask time becomes loCount and the low one becomes hiCount. Each time is
            // shortened by 100 ns, converted to clocks, rounded up and capped at
            // SweepTrigMaxGlitchCount. A mask of 100 ns or less gives a count of zero or below,
            // which later leaves that glitch counter disabled.
            int loCount = (int)(Math.Ceiling((trigger.GlitchMaskHigh - 1.0e-7) * ToronadoDigitalIf.SampleClockRate));
            if (loCount > (int)TriggerConsts.SweepTrigMaxGlitchCount)
            {
                loCount = (int)TriggerConsts.SweepTrigMaxGlitchCount;
            }

            int hiCount = (int)(Math.Ceiling((trigger.GlitchMaskLow - 1.0e-7) * ToronadoDigitalIf.SampleClockRate));
            if (hiCount > (int)TriggerConsts.SweepTrigMaxGlitchCount)
            {
                hiCount = (int)TriggerConsts.SweepTrigMaxGlitchCount;
            }

            // Holdoff in clocks, truncated. Free run forces it to 0 below, and it is capped at
            // MaxTrigHoldoff before being written.
            uint holdoff = (uint)(trigger.TriggerHoldoff * ToronadoDigitalIf.SampleClockRate);
            // List-mode unsettled and segment timing are turned off for every trigger type.
            ml_ListUnsettledTimeEnable.Set((uint)0);
            ml_ListSegmentTimeEnable.Set((uint)0);

            // Each case picks the sweep trigger mux value. Every case except the TV-field group
            // also chooses between external sweep-arm qualification (UseSettled) and no
            // qualification; both choices set m_TriggerMode to EdgeTrigger.
            switch (trigger.TriggerType)
            {
                case TriggerSource.TriggerFreeRun:
                    {
                        if (trigger.UseSettled)
                        {
                            SetupExtSweepArmMux();
                        }
                        else
                        {
                            ShutoffExtSweepArmMux();
                        }

                        holdoff = 0;
                        // Free run ignores both holdoff and slope inversion.
                        ml_SweepTrigMux.Set((uint)TriggerConsts.FreeRun);
                        SetTriggerPolarity(false);
                    }
                    break;

                case TriggerSource.TriggerAnaI:
                    {
                        if (trigger.UseSettled)
                        {
                            SetupExtSweepArmMux();
                        }
                        else
                        {
                            ShutoffExtSweepArmMux();
                        }

                        // The trigger data type picks both the pre-VBW selector and the
                        // comparator. Log-magnitude and ADC data feed the magnitude trigger;
                        // phase, frequency and video data feed the auxiliary trigger. ArmTrigger
                        // later writes the threshold pair that matches this choice.
                        switch (trigger.TrigData)
                        {
                            case SacqTriggerConfig.TrigDataType.LogMag:
                                {
                                    ml_PreVbwTrigMode.Set((uint)TriggerConsts.LogMagToMag_PhaseToAux);
                                    ml_SweepTrigMux.Set((uint)TriggerConsts.MagTrig);
                                }
                                break;

                            case SacqTriggerConfig.TrigDataType.Phase:
                                {
                                    ml_PreVbwTrigMode.Set((uint)TriggerConsts.AdcToMag);
                                    ml_SweepTrigMux.Set((uint)TriggerConsts.AuxTrig);
                                }
                                break;

                            case SacqTriggerConfig.TrigDataType.Freq:
                                {
                                    ml_PreVbwTrigMode.Set((uint)TriggerConsts.LogMagToMag_FreqToAux);
                                    ml_SweepTrigMux.Set((uint)TriggerConsts.AuxTrig);
                                }
                                break;

                            case SacqTriggerConfig.TrigDataType.Video:
                                {
                                    ml_PreVbwTrigMode.Set((uint)TriggerConsts.LogMagToMag_VideoToAux);
                                    ml_SweepTrigMux.Set((uint)TriggerConsts.AuxTrig);
                                }
                                break;

                            case SacqTriggerConfig.TrigDataType.ADC:
                            default:
                                {
                                    ml_PreVbwTrigMode.Set((uint)TriggerConsts.AdcToMag);
                                    ml_SweepTrigMux.Set((uint)TriggerConsts.MagTrig);
                                }
                                break;
                        }

                        // Only the analog source applies TriggerSlopeInvert to the sweep trigger
                        // invert latch; the other sources force non-inverted polarity.
                        SetTriggerPolarity(trigger.TriggerSlopeInvert);
                    }
                    break;

                case TriggerSource.TriggerLineIn:
                    {
                        if (trigger.UseSettled)
                        {
                            SetupExtSweepArmMux();
                        }
                        else
                        {
                            ShutoffExtSweepArmMux();
                        }

                        // Line input always gets at least LineTrigGlitchCount clocks of masking on
                        // both edges, even when the configured masks are zero. Because both counts
                        // are then above zero, the mux is always ExtTrig1.
                        loCount = Math.Max(loCount, (int)minGlitchMask);
                        hiCount = Math.Max(hiCount, (int)minGlitchMask);

                        ml_SweepTrigMux.Set((uint)TriggerConsts.ExtTrig1);
                        SetTriggerPolarity(false);
                    }
                    break;

                case TriggerSource.TriggerRffcIn:
                case TriggerSource.TriggerRffcInAlt:
                    {
                        if (trigger.UseSettled)
                        {
                            SetupExtSweepArmMux();
                        }
                        else
                        {
                            ShutoffExtSweepArmMux();
                        }

                        // Any glitch masking, or an Rx-driven internal sweep, selects ExtTrig1;
                        // otherwise the plain ExtTrig0 path is used. The Ext1, Ext2 and TV cases
                        // below use the same rule, the TV case without the Rx condition.
                        if ((hiCount > 0) ||
                            (loCount > 0) ||
                            (trigger.RxDrivesIntSwp == true))
                        {
                            ml_SweepTrigMux.Set((uint)TriggerConsts.ExtTrig1);
                        }
                        else
                        {
                            ml_SweepTrigMux.Set((uint)TriggerConsts.ExtTrig0);
                        }

                        SetTriggerPolarity(false);
                    }
                    break;

                case TriggerSource.TriggerExt1In:
                case TriggerSource.TriggerExt1InAlt:
                    {
                        if (trigger.UseSettled)
                        {
                            SetupExtSweepArmMux();
                        }
                        else
                        {
                            ShutoffExtSweepArmMux();
                        }

                        if ((hiCount > 0) ||
                            (loCount > 0) ||
                            (trigger.RxDrivesIntSwp == true))
                        {
                            ml_SweepTrigMux.Set((uint)TriggerConsts.ExtTrig1);
                        }
                        else
                        {
                            ml_SweepTrigMux.Set((uint)TriggerConsts.ExtTrig0);
                        }

                        SetTriggerPolarity(false);
                    }
                    break;

                case TriggerSource.TriggerExt2In:
                case TriggerSource.TriggerExt2InAlt:
                    {
                        if (trigger.UseSettled)
                        {
                            SetupExtSweepArmMux();
                        }
                        else
                        {
                            ShutoffExtSweepArmMux();
                        }

                        if ((hiCount > 0) ||
                           (loCount > 0) ||
                           (trigger.RxDrivesIntSwp == true))
                        {
                            ml_SweepTrigMux.Set((uint)TriggerConsts.ExtTrig1);
                        }
                        else
                        {
                            ml_SweepTrigMux.Set((uint)TriggerConsts.ExtTrig0);
                        }

                        SetTriggerPolarity(false);
                    }
                    break;

                case TriggerSource.TriggerTVTrigger:
                    {
                        if (trigger.UseSettled)
                        {
                            SetupExtSweepArmMux();
                        }
                        else
                        {
                            ShutoffExtSweepArmMux();
                        }

                        if ((hiCount > 0) ||
                            (loCount > 0))
                        {
                            ml_SweepTrigMux.Set((uint)TriggerConsts.ExtTrig1);
                        }
                        else
                        {
                            ml_SweepTrigMux.Set((uint)TriggerConsts.ExtTrig0);
                        }

                        SetTriggerPolarity(false);
                    }
                    break;

                case TriggerSource.TriggerTVTrigBoth:
                case TriggerSource.TriggerTVTrigOdd:
                case TriggerSource.TriggerTVTrigTvOdd:
                case TriggerSource.TriggerTVTrigTvEven:
                case TriggerSource.TriggerTVTrigBothAlt:
                case TriggerSource.TriggerTVTrigOddAlt:
                case TriggerSource.TriggerTVTrigTvOddAlt:
                case TriggerSource.TriggerTVTrigTvEvenAlt:
                    {
                        // TV-field triggers route the mux to TVTrigger and set the standard. They
                        // leave sweep-arm qualification, m_TriggerMode and polarity as they were.
                        int captureLine = (int)trigger.TvTrigLine;
                        TVTriggerField nextField = trigger.TvTrigField;
                        TVTriggerStandard nextStandard = trigger.TvTrigStandard;

                        ml_SweepTrigMux.Set((uint)TriggerConsts.TVTrigger);
                        ml_TvStandard.Set((ushort)nextStandard);

                        int totalLines = 0;
                        // The listed standards are treated as 525-line frames and all others as
                        // 625-line frames.
                        switch (nextStandard)
                        {
                            case TVTriggerStandard.TV_BTA1114_1125_139_C:
                            case TVTriggerStandard.TV_BTA1114_1125_239_C:
                            case TVTriggerStandard.TV_BTA1114_1125_439_C:
                            case TVTriggerStandard.TV_BTA1114_1125_24_C:
                            case TVTriggerStandard.TV_ARIB_STD_B24HDTV:
                                totalLines = 525;
                                break;
                            default:
                                totalLines = 625;
                                break;
                        }

                        if (captureLine < 1)
                        {
                            captureLine = 1;
                        }
                        else if (captureLine > totalLines)
                        {
                            captureLine = totalLines;
                        }

                        // The line latch is written only when the field or line differs from the
                        // static cache. The cache is updated afterwards in either case.
                        if ((nextField != m_lastTvTrigField) || (captureLine != m_lastTvLine))
                        {
                            if ((nextField == TVTriggerField.Odd) ||
                                (nextField == TVTriggerField.Even))
                            {
                                ml_TvLine.Set(captureLine);     // To account for change in the trigger latch layout
                            }
                            else
                            {
                                int firstVHalf = (int)Math.Floor(totalLines / 2.0) + 1;

                                if (captureLine < firstVHalf)
                                {
                                    // Tell the trigger that we want a field that has first 1/2 line in first
                                    // V half of the frame
                                    ml_TvLine.Set(captureLine + firstVHalf); // to account for change in the trigger latch layout
                                }
                                else if (captureLine >= firstVHalf)
                                {
                                    ml_TvLine.Set(captureLine);     // to account for change in the trigger latch layout
                                }
                            }
                        }
                        m_lastTvTrigField = nextField;
                        m_lastTvLine = captureLine;
                    }
                    break;

                case TriggerSource.TriggerFrame:
                case TriggerSource.TriggerFrameAlt:
                    {
                        if (trigger.UseSettled)
                        {
                            SetupExtSweepArmMux();
                        }
                        else
                        {
                            ShutoffExtSweepArmMux();
                        }

                        // Frame triggers use the ASG mux source; the frame period and sync are
                        // programmed in the block after the switch.
                        ml_SweepTrigMux.Set((uint)TriggerConsts.ASG);
                        SetTriggerPolarity(false);

                    }
                    break;

                // Wideband burst, wide-bandwidth delay and any unlisted source fall back to
                // ExtTrig1 with normal polarity.
                case TriggerSource.TriggerWBBurstArb:
                case TriggerSource.TriggerWideBwDelay:
                default:
                    {
                        if (trigger.UseSettled)
                        {
                            SetupExtSweepArmMux();
                        }
                        else
                        {
                            ShutoffExtSweepArmMux();
                        }

                        ml_SweepTrigMux.Set((uint)TriggerConsts.ExtTrig1);
                        SetTriggerPolarity(false);
                    }
                    break;
            }

            // Frame length is programmed for frame triggers and also whenever ForceFrameTrigSync
            // is set.
            if ((trigger.TriggerType == TriggerSource.TriggerFrame) || (trigger.TriggerType == TriggerSource.TriggerFrameAlt) || trigger.ForceFrameTrigSync)
            {
                // Need to set framesync length for gated sweep mode
                double fraction = Math.Round(trigger.FramePeriod * ToronadoDigitalIf.SampleClockRate * 0x10000);
                // fraction holds the frame period in 1/65536 clocks and is split into whole clocks
                // and a 16-bit remainder. For example, 1000.25 clocks gives fraction 65552384,
                // clocks 1000 and fframes 16384, so the length latch gets 999 and the fraction
                // latch 16384. A negative period becomes 0, and anything from 0x1000000 clocks up
                // saturates at 0xFFFFFF and 0xFFFF.
                int clocks = (int)(fraction / 0x10000);
                ushort fframes = (ushort)(fraction - clocks * 0x10000);
                if (fraction < 0)
                {
                    clocks = 0;
                    fframes = 0;
                }
                else if (clocks >= 0x1000000)
                {
                    clocks = 0x00FFFFFF;
                    fframes = 0xFFFF;
                }

                // The length latch takes clocks minus one, or 0 for periods of one clock or less.
                ml_FrameLength.Set((uint)((clocks > 1 ? clocks - 1 : 0)));
                ml_FrameFraction.Set((uint)fframes);

                // The sync mode chooses what resynchronises the frame counter. Each external mode
                // applies the frame glitch masks and enables sync for ArmTrigger.
                switch (trigger.FrameSyncMode)
                {
                    case PeriodTrigSyncSource.ExternalSweptTrigger:
                        ml_FrameSyncSource.Set((ushort)FrameSyncMux.SweepTrig);
                        ml_FrameSyncInvert.Set(0);
                        SetFrameSyncGlitchMasks(trigger.FrameGlitchMaskLow, trigger.FrameGlitchMaskHigh);
                        m_FrameSyncEnabled = true;
                        break;

                    case PeriodTrigSyncSource.ExternalGatedTrigger:
                        ml_FrameSyncSource.Set((ushort)FrameSyncMux.GateTrig);
                        ml_FrameSyncInvert.Set(0);
                        SetFrameSyncGlitchMasks(trigger.FrameGlitchMaskLow, trigger.FrameGlitchMaskHigh);
                        m_FrameSyncEnabled = true;
                        break;

                    case PeriodTrigSyncSource.ExternalSettletTrigger:
                        ml_FrameSyncSource.Set((ushort)FrameSyncMux.SweepArm);
                        ml_FrameSyncInvert.Set(0);
                        SetFrameSyncGlitchMasks(trigger.FrameGlitchMaskLow, trigger.FrameGlitchMaskHigh);
                        m_FrameSyncEnabled = true;
                        break;

                    case PeriodTrigSyncSource.WBBurstArbExtTrig:
                        ml_FrameSyncSource.Set((ushort)FrameSyncMux.SweepTrig);
                        // The base SetupWBBurstSyncSource does nothing.
                        SetupWBBurstSyncSource(trigger);
                        ml_FrameSyncInvert.Set(0);
                        SetFrameSyncGlitchMasks(trigger.FrameGlitchMaskLow, trigger.FrameGlitchMaskHigh);
                        m_FrameSyncEnabled = true;
                        break;

                    // Analog IQ sync mirrors the analog trigger routing: the data type picks the
                    // pre-VBW selector and the magnitude or auxiliary comparator. Slope inversion
                    // goes through the frame-sync invert latch instead of the sweep trigger invert
                    // latch.
                    case PeriodTrigSyncSource.AnalogIQ:
                        switch (trigger.TrigData)
                        {
                            case SacqTriggerConfig.TrigDataType.LogMag:
                                ml_PreVbwTrigMode.Set((uint)TriggerConsts.LogMagToMag_PhaseToAux);
                                ml_FrameSyncSource.Set((ushort)FrameSyncMux.MagTrig);
                                break;

                            case SacqTriggerConfig.TrigDataType.Phase:
                                ml_PreVbwTrigMode.Set((uint)TriggerConsts.AdcToMag);
                                ml_FrameSyncSource.Set((ushort)FrameSyncMux.AuxTrig);
                                break;

                            case SacqTriggerConfig.TrigDataType.Freq:
                                ml_PreVbwTrigMode.Set((uint)TriggerConsts.LogMagToMag_FreqToAux);
                                ml_FrameSyncSource.Set((ushort)FrameSyncMux.AuxTrig);
                                break;

                            case SacqTriggerConfig.TrigDataType.Video:
                                ml_PreVbwTrigMode.Set((uint)TriggerConsts.LogMagToMag_VideoToAux);
                                ml_FrameSyncSource.Set((ushort)FrameSyncMux.AuxTrig);
                                break;

                            case SacqTriggerConfig.TrigDataType.ADC:
                            default:
                                ml_PreVbwTrigMode.Set((uint)TriggerConsts.AdcToMag);
                                ml_FrameSyncSource.Set((ushort)FrameSyncMux.MagTrig);
                                break;
                        }

                        if (trigger.TriggerSlopeInvert)
                        {
                            ml_FrameSyncInvert.Set((uint)1);
                        }
                        else
                        {
                            ml_FrameSyncInvert.Set((uint)0);
                        }

                        SetFrameSyncGlitchMasks(trigger.FrameGlitchMaskLow, trigger.FrameGlitchMaskHigh);
                        m_FrameSyncEnabled = true;
                        break;

                    case PeriodTrigSyncSource.WidebandModuleEventTrigger:
                    case PeriodTrigSyncSource.WidebandModuleExtRefClock:
                    case PeriodTrigSyncSource.WidebandModuleADCOutClock:
                    case PeriodTrigSyncSource.WidebandModuleSettletSyncPulse:
                    case PeriodTrigSyncSource.WidebandModuleMarker:
                    case PeriodTrigSyncSource.WidebandModuleMarkerBar:
                    case PeriodTrigSyncSource.WidebandModuleIntanfermentApRt:
                    case PeriodTrigSyncSource.WidebandModuleIntanferment40MHz:
                        {
                            ml_FrameSyncSource.Set((ushort)FrameSyncMux.SweepTrig);
                            ml_FrameSyncInvert.Set(0);
                            SetFrameSyncGlitchMasks(trigger.FrameGlitchMaskLow, trigger.FrameGlitchMaskHigh);
                            m_FrameSyncEnabled = true;
                        }
                        break;

                    // Without a sync source the frame runs free: masks are cleared, sync stays
                    // disabled, and the trigger offset is applied by adjusting the frame counter
                    // directly.
                    case PeriodTrigSyncSource.None:
                    default:
                        {
                            ml_FrameSyncSource.Set((ushort)FrameSyncMux.SweepTrig); // anything, this won't be used
                            SetFrameSyncGlitchMasks((double)0, (double)0);
                            m_FrameSyncEnabled = false;
                            ml_FrameSyncInvert.Set(0);

                            double off = trigger.FrameTrigOffset;
                            double per = trigger.FramePeriod;
                            // fframes is an integer count of 1/65536 clocks, so any nonzero
                            // remainder rounds fclocks up; in the 1000.25 example fclocks is 1001.
                            int fclocks = clocks + (fframes >= 0.5 ? 1 : 0);
                            SetFrameTriggerOffset(off, per, fclocks);
                        }
                        break;
                }
            }

            // The companion DifTrigger receives the same configuration after the local latches are
            // written.
            if (null != m_DifTrigger)
            {
                m_DifTrigger.SetupTrigger(trigger);
            }

            // Probably need to make an adjustment to the trigger glitch masks when using an external trigger and
            // not the LineIn trigger.
            if ((trigger.TriggerType == TriggerSource.TriggerFreeRun))
            {
                // Free run gets no glitch masking on either edge.
                SetTriggerGlitchMasks(0, 0, trigger.TriggerSlopeInvert);
            }
            else
            {
                // The counts are passed swapped relative to the parameter names. The count from
                // GlitchMaskHigh therefore ends up in the hi counter and the one from
                // GlitchMaskLow in the lo counter, unless SetTriggerGlitchMasks swaps them back
                // for an inverted external input. That swap reads the mux back, so this call has
                // to follow the mux writes above.
                SetTriggerGlitchMasks(hiCount, loCount, trigger.TriggerSlopeInvert);
            }

            if (holdoff > (uint)TriggerConsts.MaxTrigHoldoff)
            {
                holdoff = (uint)TriggerConsts.MaxTrigHoldoff;
            }

            // A changed holdoff resets m_LastTriggerMode, so the next ArmTrigger passes the mode
            // field through Disarmed before reloading it.
            if (holdoff != m_Swp_Holdoff)
            {
                m_LastTriggerMode = (uint)TriggerConsts.Disarmed;
                ml_TriggerHoldoff.Set(holdoff);
                m_Swp_Holdoff = holdoff;
            }

            // Toronado board does not support auto trigger times less than 1 ms
            // set auto trigger time to 1 ms if actual auto trigger time is less than 1 ms
            if (trigger.AutoTrigger < 1.0e-3 && trigger.AutoTrigger > 0)
            {
                m_AutoTriggerTime = 1e-3;   // min acceptable time
            }
            else
            {
                // Zero or negative values are kept as given, and VerifyTrigger then waits without
                // a timeout.
                m_AutoTriggerTime = trigger.AutoTrigger;
            }

            // clear interrupts so when driver is opened by userI/F program
            // the status of interupts will be up to data
            ClearInterrupts(abortHandler);

            return true;
        }

        /// <summary>
        /// The base implementation does nothing.
        /// </summary>
        public virtual void ReleaseIntSwp(SacqTriggerConfig trigger) { }

        /// <summary>
        /// Loads the level thresholds, the pre-trigger or settling delay and the post-trigger
        /// count, reloads the sweep control word and starts a new sweep. It then waits for the
        /// sweep-arm interrupt and marks the trigger as waiting. It reads m_PreTriggerCount and
        /// m_PostTriggerCount from SetupTiming and m_TriggerMode and m_FrameSyncEnabled from
        /// SetupTrigger, so both must run first. The sweep-arm wait result is not checked, and the
        /// method always returns true.
        /// </summary>
        public virtual bool ArmTrigger(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            double settlingCount = 0;
            uint aPreBktCount = 0;
            uint latchValue;
            double timeout = 0;

            // The level trigger thresholds need to be set based on the trigger rising/falling slope
            if ((TriggerSource.TriggerAnaI == trigger.TriggerType) ||
                 ((TriggerSource.TriggerFrame == trigger.TriggerType || TriggerSource.TriggerFrameAlt == trigger.TriggerType) &&
                 (PeriodTrigSyncSource.AnalogIQ == trigger.FrameSyncMode)))
            {
                // The level is scaled to latch units, 0x8000 is added and the sum is shifted right
                // 16 bits, which rounds to the nearest 65536. For example, a scaled value of
                // 0x01000000 gives 256. With the default hysteresis of 170, a rising slope gives
                // hi 256 and lo 86, and an inverted slope gives hi 426 and lo 256.
                uint lVal = (uint)((trigger.TriggerLevel - trigger.VideoOffset) / trigger.VideoScale + 0.5) + 0x8000;
                lVal = lVal >> 16;
                uint loVal = lVal;

                if (trigger.TriggerSlopeInvert)
                {
                    lVal += m_MagnitudeTriggerHysteresis;   // hysteresis
                }
                else
                {
                    loVal -= m_MagnitudeTriggerHysteresis;   // hysteresis
                }

                // The thresholds go to the comparator that SetupTrigger routed the data to:
                // magnitude for LogMag and ADC, auxiliary for the other types.
                if (SacqTriggerConfig.TrigDataType.LogMag == trigger.TrigData || trigger.TrigData == SacqTriggerConfig.TrigDataType.ADC)
                {
                    ml_MagTrgHiLvl.Set(lVal);
                    ml_MagTrgLoLvl.Set(loVal);
                }
                else // (trigger.TrigData == TrigDataType.Phase || TrigDataType.Freq || TrigDataType.Video)
                {
                    ml_AuxTrgHiLvl.Set(lVal);
                    ml_AuxTrgLoLvl.Set(loVal);
                }
            }

            if (m_FrameSyncEnabled)
            {
                ml_FrameSyncEnable.Set((uint)1);
            }

            // Settling time in clocks, shortened by 100 ns and rounded, with a floor of
            // MinTrigDelay clocks.
            settlingCount = (HadsHardwareSettling.Instance.CurrentSettlingTimeSec(trigger.VbwActive) - 1.0e-7) * ToronadoDigitalIf.SampleClockRate + 0.5;     // convert to clocks.
            if (settlingCount < (double)TriggerConsts.MinTrigDelay)
            {
                settlingCount = (double)TriggerConsts.MinTrigDelay;
            }

            aPreBktCount = m_PreTriggerCount;
            // In pre-trigger mode the 100 ns is added back, and the settling delay plus the
            // pre-trigger count goes into the pre-trigger counter instead of delaying the trigger
            // enable. The first acquisition of a continuous capture adds 80 ms of clocks in place
            // of the pre-trigger count. Later continuous acquisitions load a pre-trigger count of
            // 0.
            if (0 < m_PreTriggerCount)
            {
                settlingCount += 1.0e-7 * ToronadoDigitalIf.SampleClockRate;          // and then guarantee trigger is still in effect when first sample taken

                if (trigger.ContinuousCapture && trigger.IsFirstAcquisition)
                {
                    settlingCount += 0.08 * ToronadoDigitalIf.SampleClockRate;  // add 80ms for continuous mode since they don't specify settling times
                }
                else if ((int)settlingCount > 0)
                {
                    settlingCount += (double)m_PreTriggerCount;     // and then capture "pre-trigger" data by delaying trigger point
                }
                else
                {
                    settlingCount = (double)m_PreTriggerCount;      // and then capture "pre-trigger" data by delaying trigger point
                }

                // Cached for SetContinuousCaptureStartAddress, which VerifyTrigValid calls after
                // the trigger-valid interrupt.
                m_IsFirstAcquisition = trigger.IsFirstAcquisition;
                m_StripChartMode = trigger.StripChartMode;
                m_ClickMode = trigger.ClickMode;
                m_StripChartUISweepTime = trigger.StripChartUISweepTime;

                if (trigger.ContinuousCapture && !trigger.IsFirstAcquisition)
                {
                    aPreBktCount = 0;
                }
                else if (settlingCount > (double)TriggerConsts.MaxPreTrigCount)   // this should never happen, but just in case
                {
                    // A count beyond the 32-bit counter is clamped to uint.MaxValue and traced.
                    aPreBktCount = uint.MaxValue;
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "ToronadoTrigger::ArmTrigger: PreTrigger count too large for counter");
                }
                else
                {
                    aPreBktCount = (uint)settlingCount;
                }

                settlingCount = 0;  // in case of pre-trigger - don't delay the trigger - otherwise chart measurements will be messed up
            }

            ml_PreTriggerDelay.Set(aPreBktCount);
            ml_PostTriggerDelay.Set(m_PostTriggerCount);

            // Wide-delay boards use the wide latch limited to MaxTrigDelay2, and other boards use
            // the narrow latch limited to MaxTrigDelay1. A count above the limit is traced and
            // clamped, and a count of 0 disables the delay.
            if (m_UseWideDelay)
            {
                // use the wide delay latch
                if ((int)settlingCount > (int)TriggerConsts.MaxTrigDelay2)
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("ToronadoTrigger::ArmTrigger: Settling count of 0x{0:X} too large for counter", (int)settlingCount));
                    settlingCount = (double)TriggerConsts.MaxTrigDelay2;   // just in case
                }

                if ((int)settlingCount > 0)
                {
                    ml_TriggerEnableWideDelay.Set((int)settlingCount);
                    ml_TriggerEnableWideDelayEnable.Set((uint)1);
                }
                else
                {
                    ml_TriggerEnableWideDelayEnable.Set((uint)0);
                }
            }
            else
            {
                // use the old and small delay latch
                if ((int)settlingCount > (int)TriggerConsts.MaxTrigDelay1)
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("ToronadoTrigger::ArmTrigger: Settling count of 0x{0:X} too large for counter", (int)settlingCount));
                    settlingCount = (double)TriggerConsts.MaxTrigDelay1;   // just in case
                }

                if ((int)settlingCount > 0)
                {
                    ml_TriggerEnableDelay.Set((int)settlingCount);
                    ml_TriggerEnableDelayEnable.Set((uint)1);
                }
                else
                {
                    ml_TriggerEnableDelayEnable.Set((uint)0);
                }
            }

            latchValue = 0;
            ml_SweepControl.Get(ref latchValue);

            // Two writes follow. The first clears the load and start bits and, if the mode changed
            // since the last arm, writes the mode field as Disarmed. The second loads the new mode
            // and the counter-load bits, plus StartPreDelay in pre-trigger mode.
            SweepControl sweepControl = new SweepControl(latchValue);
            sweepControl.StartPreDelay = 0;
            sweepControl.LoadSweepCount = 0;
            sweepControl.LoadBucketCount = 0;
            sweepControl.LoadBucketLsb = 0;
            sweepControl.StartNewSweep = 0;

            if (m_LastTriggerMode != m_TriggerMode)
            {
                sweepControl.TriggerMode = (byte)TriggerConsts.Disarmed;
                m_LastTriggerMode = m_TriggerMode;
            }

            ml_SweepControl.Set((uint)sweepControl);

            if (0 < m_PreTriggerCount)
            {
                sweepControl.StartPreDelay = 0x01;
            }

            sweepControl.TriggerMode = (byte)m_TriggerMode;
            sweepControl.LoadSweepCount = 0x01;
            sweepControl.LoadBucketCount = 0x01;
            sweepControl.LoadBucketLsb = 0x01;
            ml_SweepControl.Set((uint)sweepControl);

            // A nonzero bucket length in the trigger configuration overrides the one SetupTiming
            // wrote, again stored as length minus one.
            if (trigger.BucketLength != 0)
            {
                uint val = (uint)(trigger.BucketLength > 0 ? trigger.BucketLength - 1 : 0);
                ml_BucketLength.Set(val);
            }

            FlushIoBuffers();

            // StartNewSweep and TriggerEnable are set only now, after all counts and the bucket
            // length are in place and FlushIoBuffers has run.
            sweepControl.StartNewSweep = 0x01;
            sweepControl.TriggerEnable = 1;
            ml_SweepControl.Set((uint)sweepControl);

            // Settling clocks converted to milliseconds for the sweep-arm wait. In pre-trigger
            // mode this is 0, and VerifyInterruptBit falls back to its 10 s minimum.
            timeout = (settlingCount / ToronadoDigitalIf.SampleClockRate) * 1000;

            VerifySweepArmBegin(abortHandler, timeout);
            trigger.SignalWaitForTriggerState(true);

            return true;
        }

        /// <summary>
        /// Waits for the trigger interrupt through the trigger driver, up to the auto-trigger time,
        /// with the abort event as an extra wait handle. A signalled wait marks the trigger as
        /// triggered. An abandoned wait cancels the request and reports ABORTED, and a timeout
        /// forces a software sweep start and marks the trigger as triggered. Simulated hardware
        /// returns OK at once, and the abort event is released in the finally block on every path,
        /// early returns included.
        /// </summary>
        public virtual SacqReturnCODE VerifyTrigger(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            SacqReturnCODE retstat = SacqReturnCODE.sacqReturnOK;

            if (m_TriggerIOSession != null)
            {
                // wait for a trigger
                bool abortEventOccurred = false;

                try
                {
                    List<WaitHandle> events = new List<WaitHandle>();

                    if (abortHandler != null)
                    {
                        events.Add(abortHandler.getAbortEvent(ref abortEventOccurred));
                        if (abortEventOccurred)
                        {
                            return SacqReturnCODE.sacqReturnABORTED;
                        }
                    }

                    // Passed as the input buffer of the interrupt-signal request, the slot where
                    // VerifyInterruptBit passes its interrupt bit. The wait limit itself comes
                    // from m_AutoTriggerTime below.
                    uint timeout = 32;
                    NativeWrapper.IOResult result;
                    result = m_TriggerIOSession.BeginControl(sm_interruptSignalControlCode, new HwMgr.SafePinnedObject(timeout, 0, 0), new HwMgr.SafePinnedObject(null, 0, 0), null);

                    if (!result.IOPending)
                    {
                        // operation failed
                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, string.Format("INTERRUPT_SIGNAL error: {0}", m_TriggerIOSession.GetLastError()));
                        return SacqReturnCODE.sacqReturnACQ_FAILURE;
                    }
                    else
                    {
                        // wait for trigger signal or abort

                        int int_timeout = (int)(m_AutoTriggerTime * 1000);  // convert to milliseconds
                        // For example, an auto-trigger time of 0.5 s waits 500 ms, and 0 waits
                        // forever as -1.
                        int_timeout = int_timeout > 0 ? int_timeout : -1;

                        int timeoutStatus = m_TriggerIOSession.EndIO(result, events, int_timeout); //  Specifying '-1' is interpreted as infinity by EndIO().
                        // The waiting state is cleared as soon as EndIO returns, whatever the
                        // result.
                        trigger.SignalWaitForTriggerState(false);

                        switch (timeoutStatus)
                        {
                            case sm_ioEventSignalled:
                                // trigger signal has occurred
                                trigger.SignalTriggeredState(true);
                                break;
                            case sm_ioEventAbandoned:
                                //
                                // wait abandoned; invalid wait condition
                                //

                                // kill IO that was in queue
                                if (!m_TriggerIOSession.CancelIO())
                                {
                                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "CancelIo failed with error: " + m_TriggerIOSession.GetLastError());
                                }

                                return SacqReturnCODE.sacqReturnABORTED;

                            // Both timeout results force the trigger: the mux is disabled, edge
                            // mode is selected with level triggering off, and a 0-1-0 pulse on the
                            // CPU start latch starts the sweep. m_LastTriggerMode is reset so the
                            // next ArmTrigger disarms before reloading the mode. Only
                            // WaitHandle.WaitTimeout reports AUTOTRIGGERED; sm_ioEventTimeout
                            // returns OK.
                            case sm_ioEventTimeout:
                                //
                                // auto-trigger if true and wait condition timed-out
                                //
                                ml_SweepTrigMux.Set((uint)TriggerConsts.Disabled);
                                m_TriggerMode = (uint)TriggerConsts.EdgeTrigger;
                                ml_SweepTrigMode.Set(m_TriggerMode);
                                m_LastTriggerMode = (uint)TriggerConsts.Disarmed;
                                ml_SweepLevelTrig.Set(0);
                                ml_SweepCpuStart.Set(0);
                                ml_SweepCpuStart.Set(1);
                                ml_SweepCpuStart.Set(0);
                                trigger.SignalTriggeredState(true);
                                break;

                            case WaitHandle.WaitTimeout:
                                //
                                //  auto-trigger if true and wait condition timed-out
                                //
                                ml_SweepTrigMux.Set((uint)TriggerConsts.Disabled);
                                m_TriggerMode = (uint)TriggerConsts.EdgeTrigger;
                                ml_SweepTrigMode.Set(m_TriggerMode);
                                m_LastTriggerMode = (uint)TriggerConsts.Disarmed;
                                ml_SweepLevelTrig.Set(0);
                                ml_SweepCpuStart.Set(0);
                                ml_SweepCpuStart.Set(1);
                                ml_SweepCpuStart.Set(0);
                                retstat = SacqReturnCODE.sacqReturnAUTOTRIGGERED;
                                trigger.SignalTriggeredState(true);
                                break;

                            default:
                                // operation failed
                                // kill IO that was in queue
                                m_TriggerIOSession.CancelIO();   // We don't care about return code.
                                return SacqReturnCODE.sacqReturnACQ_FAILURE;
                        }
                    }
                }
                finally
                {
                    if (abortHandler != null)
                    {
                        abortHandler.releaseAbortEvent();
                    }
                }

            } // endif(m_TriggerIOSession != null)

            return retstat;
        }

        /// <summary>
        /// Waits without a time limit on the DMA driver session for the IntTrigValid interrupt,
        /// with the abort event as an extra handle. When the interrupt fires, the
        /// continuous-capture DMA start address is recomputed from the trigger position. The method
        /// returns OK without waiting when the session is null, TRIGGER_TIMEOUT on a wait timeout,
        /// and ACQ_FAILURE when the request cannot be queued or ends with another status.
        /// </summary>
        public SacqReturnCODE VerifyTrigValid(AbortHandler abortHandler)
        {
            SacqReturnCODE retstat = SacqReturnCODE.sacqReturnOK;
            bool abortEventOccurred = false;
            if (null == m_ToronadoIOSession)
            {
                return retstat;
            }

            try
            {
                List<WaitHandle> extraEvents = new List<WaitHandle>();

                if (abortHandler != null)
                {
                    extraEvents.Add(abortHandler.getAbortEvent(ref abortEventOccurred));

                    if (abortEventOccurred)
                    {
                        return SacqReturnCODE.sacqReturnABORTED;
                    }
                }

                uint timeout = (uint)ToronadoTrigger.ToronadoDIFConsts.IntTrigValid;
                NativeWrapper.IOResult result = m_ToronadoIOSession.BeginControl(sm_interruptSignalControlCode, new HwMgr.SafePinnedObject(timeout, 0, 0), new HwMgr.SafePinnedObject(null, 0, 0), null);
                if (result.IOPending)
                {
                    int timeoutStatus = m_ToronadoIOSession.EndIO(result, extraEvents, -1);
                    switch (timeoutStatus)
                    {
                        case sm_ioEventSignalled:
                            // Only this outcome changes the DMA start address.
                            SetContinuousCaptureStartAddress();
                            break;

                        case sm_ioEventAbandoned: // this event should be set when an abort request arrives
                            // kill IO that was in queue
                            if (!m_ToronadoIOSession.CancelIO())
                            {
                                int err = m_ToronadoIOSession.GetLastError();
                                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "CancelIo failed with error: " + err);
                            }

                            return SacqReturnCODE.sacqReturnABORTED;

                        case WaitHandle.WaitTimeout:
                            {
                                retstat = SacqReturnCODE.sacqReturnTRIGGER_TIMEOUT;
                                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Trigger timeout");
                            }
                            break;

                        default:
                            // operation failed
                            // kill IO that was in queue
                            m_ToronadoIOSession.CancelIO();
                            return SacqReturnCODE.sacqReturnACQ_FAILURE;
                    }
                }
                else
                {
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "INTERRUPT_SIGNAL error: " + result.ErrorCode);
                    return SacqReturnCODE.sacqReturnACQ_FAILURE;
                }
            }
            finally
            {
                if (abortHandler != null)
                {
                    abortHandler.releaseAbortEvent();
                }
            }

            return retstat;
        }

        /// <summary>
        /// The four VerifySweep... wrappers each wait for one interrupt bit through
        /// VerifyInterruptBit. Only the arm wait passes a settling time, which can raise the
        /// timeout above its 10 s floor.
        /// </summary>
        public bool VerifySweepBegin(AbortHandler abortHandler)
        {
            return VerifyInterruptBit((uint)TriggerConsts.IntSweepBegin, abortHandler);
        }

        public bool VerifySweepPause(AbortHandler abortHandler)
        {
            return VerifyInterruptBit((uint)TriggerConsts.IntSweepPause, abortHandler);
        }

        public bool VerifySweepEnd(AbortHandler abortHandler)
        {
            return VerifyInterruptBit((uint)TriggerConsts.IntSweepStop, abortHandler);
        }

        public bool VerifySweepArmBegin(AbortHandler abortHandler, double settleValInMs)
        {
            return VerifyInterruptBit((uint)TriggerConsts.IntSweepArmBegin, abortHandler, settleValInMs);
        }

        /// <summary>
        /// Stops triggering with a read-modify-write that clears TriggerEnable and sets CpuStop. It
        /// detaches the sweep trigger from the internal sweep when that latch exists and clears
        /// both trigger state signals. The method always returns true.
        /// </summary>
        public virtual bool ShutdownTrigger(SacqTriggerConfig trigger)
        {
            if (this.ml_SweepControl != null)
            {
                uint latchval = 0;
                ml_SweepControl.Get(ref latchval);

                SweepControl sweepControl = new SweepControl(latchval);
                sweepControl.TriggerEnable = 0;
                sweepControl.CpuStop = 1;
                ml_SweepControl.Set((uint)sweepControl);
            }

            if (ml_SweepTrigToIntSwp != null)
            {
                ml_SweepTrigToIntSwp.Set((uint)0);
            }

            trigger.SignalWaitForTriggerState(false);
            trigger.SignalTriggeredState(false);

            return true;
        }

        /// <summary>
        /// Clears only the enable latch; m_FrameSyncEnabled is left as it is, so the next
        /// ArmTrigger turns sync back on if SetupTrigger enabled it.
        /// </summary>
        public void DisableFrameSync()
        {
            ml_FrameSyncEnable.Set((uint)0);
        }

        /// <summary>
        /// Adjusts the free-running frame counter for a new trigger offset, starting from fClocks,
        /// the frame length in whole clocks. Nothing happens when the offset equals the last one.
        /// The change is taken relative to the previous offset and reduced with IEEERemainder to
        /// within half a period; for example, moving from 0 to 7 ms in a 10 ms frame is done as -3
        /// ms. After toggling the enable latch, the method polls the adjust status.
        /// </summary>
        public void SetFrameTriggerOffset(double fOfst, double fPeriod, int fClocks)
        {
            if (m_FrameTriggerOffset != fOfst)
            {
                double fremainder;

                // use IEEE double precision and fractional super sample periods to adjust offset relative to same time of last call
                if (fPeriod != 0)
                {
                    fremainder = Math.IEEERemainder((fOfst - m_FrameTriggerOffset), fPeriod);
                }
                else
                {
                    fremainder = 0.0;
                }

                // on a full period offset this might not be correct since fremainder == 0
                int adjActual = fClocks + (int)(ToronadoDigitalIf.SampleClockRate * fremainder + (fremainder >= 0 ? 0.5 : -0.5));

                // bound it and set it
                if (adjActual < 0)
                {
                    adjActual = 0;
                }
                else if (adjActual > 0x1000000)
                {
                    adjActual = 0x1000000;
                }

                // The latch takes the count minus one after clamping to 0..0x1000000. The enable
                // latch is written 0 and then 1, so every call produces a fresh low-to-high
                // transition even when the enable was already set.
                ml_FrameAdjust.Set((uint)(adjActual > 1 ? adjActual - 1 : 0));
                ml_FrameAdjustEnable.Set((uint)0);
                ml_FrameAdjustEnable.Set((uint)1);

                // Recorded before the poll, so the new offset counts as applied even if the poll
                // below runs out of time.
                m_FrameTriggerOffset = fOfst;

                // must synchronize and verify that the offset has been taken for accurate pretrigger used in
                // measurement pause
                uint active = 0;
                // Busy-waits on the status latch until it reads 0 or the timer, set to one frame
                // period, expires. Expiry raises no error.
                DelayTimer fTimer = new DelayTimer();
                fTimer.SetDelay(fPeriod);

                do
                {
                    ml_FrameAdjustStatus.Get(ref active);
                }
                while (active != (uint)TriggerConsts.Disarmed && !fTimer.DelayDone());
            }
        }

        /// <summary>
        /// Converts frame-sync mask times to clocks the same way SetupTrigger does for the sweep
        /// trigger: 100 ns shorter, rounded up, capped at FrameSyncMaxGlitchCount. The hiTime count
        /// goes to the hi counter and the loTime count to the lo counter. A count of zero or below
        /// disables its counter, so (0, 0) turns both off.
        /// </summary>
        public void SetFrameSyncGlitchMasks(double loTime, double hiTime)
        {
            int loCount = (int)(Math.Ceiling((hiTime - 1.0e-7) * ToronadoDigitalIf.SampleClockRate));

            if (loCount > (int)TriggerConsts.FrameSyncMaxGlitchCount)
            {
                loCount = (int)TriggerConsts.FrameSyncMaxGlitchCount;
            }

            int hiCount = (int)(Math.Ceiling((loTime - 1.0e-7) * ToronadoDigitalIf.SampleClockRate));

            if (hiCount > (int)TriggerConsts.FrameSyncMaxGlitchCount)
            {
                hiCount = (int)TriggerConsts.FrameSyncMaxGlitchCount;
            }

            if (loCount > 0)
            {
                ml_FrameSyncGlitchHiCounter.Set((uint)loCount);
                ml_FrameSyncGlitchHiCounterEnable.Set((uint)1);
            }
            else
            {
                ml_FrameSyncGlitchHiCounterEnable.Set((uint)0);
            }

            if (hiCount > 0)
            {
                ml_FrameSyncGlitchLoCounter.Set((uint)hiCount);
                ml_FrameSyncGlitchLoCounterEnable.Set((uint)1);
            }
            else
            {
                ml_FrameSyncGlitchLoCounterEnable.Set((uint)0);
            }
        }

        // trigOfst is in samples, not DMA words.
        public uint FirstSampleIndex(ToronadoDmaDriver.CaptureConfig config, uint trigOfst, bool roseNFell)
        {
            // With pre-trigger data the raw offset can gain up to two samples: one for buckets of
            // length 2 or less, then 0 or 1 from AdjustForLsb when roseNFell, or from
            // AdjustTriggerIndex otherwise.
            if (0 < config.PreTriggerCount)
            {
                if (2 >= config.BucketLength)
                {
                    ++trigOfst;
                }

                if (true == roseNFell)
                {
                    trigOfst += AdjustForLsb((0 == (config.PreTriggerCount & 01)));
                }
                else
                {
                    trigOfst += AdjustTriggerIndex(config.BucketLength);
                }
            }

            uint pseudoPreTriggerCount = 0;
            // A pre-trigger count already accounted for elsewhere (PreTriggerAdjusted) is not
            // subtracted again.
            if (config.PreTriggerAdjusted)
            {
                pseudoPreTriggerCount = 0;
            }
            else
            {
                pseudoPreTriggerCount = config.PreTriggerCount;
            }

            // Steps back from the trigger by the pre-trigger count and forward by the alignment
            // words and discarded buckets, then wraps into 0..TotalCount-1. Adding TotalCount
            // before the modulus keeps the unsigned sum right when the pre-trigger count exceeds
            // the offset by less than one record. For example, offset 10, pre-trigger 50,
            // alignment 4, no discards and 1000 total give 964. A TotalCount of 0 throws
            // DivideByZeroException.
            uint firstIndex =
                (trigOfst -                         // hardware trigger offset +
                pseudoPreTriggerCount +             // hardware padding before the trigger +
                SixtFourByteBoundaryAlignment +     // working around channel skewing glitch
                config.DiscardedCount +             // skip discarded buckets
				config.TotalCount) %                // to be sure of the result.
				config.TotalCount;                  // and convert back to buckets


            return firstIndex;
        }

        /// <summary>
        /// Writes the sweep timing latches and stores the pre- and post-trigger counts for
        /// ArmTrigger and the first-bucket LSB for AdjustForLsb. The bucket length latch takes
        /// length minus one, using VariableFirstBucketLength instead of BucketLength when it is
        /// nonzero; for example, 8 is written as 7 and 0 as 0. The detector enable latch receives
        /// lead plus lag delay, post-sweep capture is loaded but left disabled, and
        /// IntClearTrigValid is set. The method always returns true.
        /// </summary>
        public bool SetupTiming(TimingConfig config)
        {
            // set all timing parameters
            ml_SweepLength.Set(config.SweepLength);

            uint val;
            if (config.VariableFirstBucketLength != 0)
            {
                val = (uint)(config.VariableFirstBucketLength > 0 ? config.VariableFirstBucketLength - 1 : 0);
            }
            else
            {
                val = (uint)(config.BucketLength > 0 ? config.BucketLength - 1 : 0);
            }

            ml_BucketLength.Set(val);
            ml_CompLagDelay.Set(config.CompLagDelay);
            ml_CompLeadDelay.Set(config.CompLeadDelay);
            ml_PostSweepCapture.Set(config.PostSweepCapture);
            ml_PostSweepCaptureEnable.Set((uint)0);
            ml_DetectorEnable.Set(config.CompLeadDelay + config.CompLagDelay);
            m_PreTriggerCount = config.PreTriggerDelay;
            m_PostTriggerCount = config.PostTriggerDelay;
            m_sBktLsbIn = config.FirstBucketOdd;
            ml_BucketLsbIn.Set(m_sBktLsbIn);
            ml_IntClearTrigValid.Set((uint)1);
            return true;
        }

        /// <summary>
        /// Returns the calibrated path delay for a trigger source. Only the five listed sources
        /// have one, so the Alt variants, free run and all others return 0. Each value stays 0
        /// until TriggerDelaysRowChanged reports its calibration row.
        /// </summary>
        public double GetSystemDelay(TriggerSource trigger)
        {
            double rtnVal = 0;

            switch (trigger)
            {
                case TriggerSource.TriggerExt1In:
                    rtnVal += m_ExtTrigger1Delay;
                    break;
                case TriggerSource.TriggerExt2In:
                    rtnVal += m_ExtTrigger2Delay;
                    break;
                case TriggerSource.TriggerRffcIn:
                    rtnVal += m_RfBurstTriggerDelay;
                    break;
                case TriggerSource.TriggerAnaI:
                    rtnVal += m_VideoTriggerDelay;
                    break;
                case TriggerSource.TriggerWBBurstArb:
                    rtnVal += m_WBBurstTriggerDelay;
                    break;
                case TriggerSource.TriggerFreeRun:
                default:
                    break;
            }

            return rtnVal;
        }

        /// <summary>
        /// Narrow-band master/slave delay: the base value for the source plus its narrow-band
        /// extra. Ext1 and Ext2 share the external pair, and sources other than external, analog
        /// and free run return 0.
        /// </summary>
        public double GetMasterSlaveTriggerDelayNarrow(TriggerSource trigger)
        {
            double rtnVal = 0;

            switch (trigger)
            {
                case TriggerSource.TriggerExt2In:
                case TriggerSource.TriggerExt1In:
                    rtnVal += m_MasterSlaveTriggerDelayExt;
                    rtnVal += m_MasterSlaveTriggerDelayExtNarrow;
                    break;
                case TriggerSource.TriggerAnaI:
                    rtnVal += m_MasterSlaveTriggerDelayVideo;
                    rtnVal += m_MasterSlaveTriggerDelayVideoNarrow;
                    break;
                case TriggerSource.TriggerFreeRun:
                    rtnVal += m_MasterSlaveTriggerDelayFree;
                    rtnVal += m_MasterSlaveTriggerDelayFreeNarrow;
                    break ;
            }

            return rtnVal;
        }

        /// <summary>
        /// Wide-band variant, returning only the base value with the same source mapping.
        /// </summary>
        public double GetMasterSlaveTriggerDelayWide(TriggerSource trigger)
        {
            double rtnVal = 0;

            switch (trigger)
            {
                case TriggerSource.TriggerExt2In:
                case TriggerSource.TriggerExt1In:
                    rtnVal += m_MasterSlaveTriggerDelayExt;
                    break;
                case TriggerSource.TriggerAnaI:
                    rtnVal += m_MasterSlaveTriggerDelayVideo;
                    break;
                case TriggerSource.TriggerFreeRun:
                    rtnVal += m_MasterSlaveTriggerDelayFree;
                    break;
            }

            return rtnVal;
        }

        /// <summary>
        /// Post-trigger counterpart with the same source mapping; other sources return 0.
        /// </summary>
        public double GetMasterSlavePostTriggerDelay(TriggerSource trigger)
        {
            double rtnVal = 0;

            switch (trigger)
            {
                case TriggerSource.TriggerExt2In:
                case TriggerSource.TriggerExt1In:
                    rtnVal += m_MasterSlavePostTriggerDelayExt;
                    break;
                case TriggerSource.TriggerAnaI:
                    rtnVal += m_MasterSlavePostTriggerDelayVideo;
                    break;

                case TriggerSource.TriggerFreeRun:
                    rtnVal += m_MasterSlavePostTriggerDelayFree;
                    break;
            }

            return rtnVal;
        }

        /// <summary>
        /// Writes the sweep trigger glitch counters, and a count of zero or below disables its
        /// counter. When the slope is inverted and the mux reads back as an external input, the two
        /// counts are exchanged, so this must run after the mux is set. For example, lo 5 and hi 0,
        /// inverted on ExtTrig1, enables only the hi counter, with 5.
        /// </summary>
        public void SetTriggerGlitchMasks(int loCount, int hiCount, bool slopeInvert)
        {
            // switch the loCount and hiCount if using inverting IN signal
            // that has already been though the switch
            if (slopeInvert && IsTriggerExternalToToronado)
            {
                int i = hiCount;
                hiCount = loCount;
                loCount = i;
            }

            if (0 < hiCount)
            {
                ml_TriggerGlitchHiCounter.Set(hiCount);
                ml_TriggerGlitchHiCounterEnable.Set((uint)1);
            }
            else
            {
                ml_TriggerGlitchHiCounterEnable.Set((uint)0);
            }

            if (0 < loCount)
            {
                ml_TriggerGlitchLoCounter.Set(loCount);
                ml_TriggerGlitchLoCounterEnable.Set((uint)1);
            }
            else
            {
                ml_TriggerGlitchLoCounterEnable.Set((uint)0);
            }
        }

        /// <summary>
        /// Returns the same constant latency for every source and sync source.
        /// </summary>
        public virtual double GetSweptTriggerLatency(TriggerSource trig, PeriodTrigSyncSource syncSrc)
        {
            return 1.6666666666666667e-6;
        }

        /// <summary>
        /// Loads a new holdoff, converted to clocks and capped as in SetupTrigger, then restarts
        /// triggering. Qualification is switched off, the mux is set to free run, and the sweep
        /// control mode is written Disarmed and then EdgeTrigger. The mux stays on free run
        /// afterwards, and m_Swp_Holdoff is updated so SetupTrigger sees this holdoff as already
        /// loaded.
        /// </summary>
        public void ReloadTriggerHoldoff(double holdoff)
        {
            uint intHoldoff = (uint)(holdoff * ToronadoDigitalIf.SampleClockRate);

            if (intHoldoff > (uint)TriggerConsts.MaxTrigHoldoff)
            {
                intHoldoff = (uint)TriggerConsts.MaxTrigHoldoff;
            }

            // load holdoff
            ml_TriggerHoldoff.Set(intHoldoff);
            m_Swp_Holdoff = intHoldoff;

            // restart sweep if sweep is in progress
            ml_TriggerEnableQualified.Set((uint)TriggerConsts.Disarmed);
            ml_SweepTrigMux.Set((uint)TriggerConsts.FreeRun);

            uint zlatchValue = 0;
            ml_SweepControl.Get(ref zlatchValue);

            SweepControl sweepControl = new SweepControl(zlatchValue);

            sweepControl.TriggerMode = (byte)TriggerConsts.Disarmed;
            ml_SweepControl.Set((uint)sweepControl);

            sweepControl.TriggerMode = (byte)TriggerConsts.EdgeTrigger;
            ml_SweepControl.Set((uint)sweepControl);
        }

        /// <summary>
        /// True for line input, both external inputs, analog and RF burst; the Alt variants and all
        /// other sources return false.
        /// </summary>
        public static bool SystemPathDelayCompRequired(TriggerSource trig)
        {
            bool rtnStat = false;

            switch (trig)
            {
                case TriggerSource.TriggerLineIn:
                case TriggerSource.TriggerExt2In:
                case TriggerSource.TriggerExt1In:
                case TriggerSource.TriggerAnaI:
                case TriggerSource.TriggerRffcIn:
                    rtnStat = true;
                    break;
                default:
                    break;
            }

            return rtnStat;
        }

        /// <summary>
        /// Rounds a bucket time to an even number of samples, at least 2, and reports the time that
        /// length really takes. A time worth 7 samples gives 4 pairs, so 8 samples. A time worth
        /// 0.4 samples rounds to 0 pairs and is raised to 1 pair, so 2 samples. The method is
        /// static and writes no latch.
        /// </summary>
        public static uint PreviewBucketLength(double desiredBucketTime, ref double actualBucketTime)
        {
            uint bucketLength = (uint)(desiredBucketTime * ToronadoDigitalIf.SampleClockRate / 2 + 0.5);
            if (bucketLength == 0)
            {
                bucketLength = 1;
            }

            uint bucket = bucketLength * 2;

            actualBucketTime = bucket / ToronadoDigitalIf.SampleClockRate;

            return bucket;
        }

        /// <summary>
        /// Uses partial-sample mux selection 0 in both states; Init calls this with false.
        /// </summary>
        public void EnableBBIQTriggerInterpolator(bool enable)
        {
            EnableReceiverTriggerInterpolator(enable, 0);
        }

        /// <summary>
        /// Writes the partial-sample mux and enable only on latches that exist and are bound.
        /// Enabling selects muxSelect and sets the enable, and disabling writes 0 to both. On
        /// boards without these latches nothing is written.
        /// </summary>
        public void EnableReceiverTriggerInterpolator(bool enable, uint muxSelect)
        {
            if (enable)
            {
                if (ml_BbiqPartialSampleMux != null)
                {
                    if (ml_BbiqPartialSampleMux.Bound)
                    {
                        ml_BbiqPartialSampleMux.Set(muxSelect);
                    }
                }
                if (ml_BbiqPartialSampleEnable != null)
                {
                    if (ml_BbiqPartialSampleEnable.Bound)
                    {
                        ml_BbiqPartialSampleEnable.Set((uint)1);
                    }
                }
            }
            else
            {
                if (ml_BbiqPartialSampleMux != null)
                {
                    if (ml_BbiqPartialSampleMux.Bound)
                    {
                        ml_BbiqPartialSampleMux.Set(0);
                    }
                }
                if (ml_BbiqPartialSampleEnable != null)
                {
                    if (ml_BbiqPartialSampleEnable.Bound)
                    {
                        ml_BbiqPartialSampleEnable.Set(0);
                    }
                }
            }
        }

        /// <summary>
        /// Forces the NoSync route before the normal setup, so SetupTrigger sets the
        /// SweepTrigToIntSwp latch. The route change stays in the caller's configuration object.
        /// </summary>
        protected virtual bool SetupTriggerToronadoNoSync(SacqTriggerConfig trigger, AbortHandler abortHandler)
        {
            trigger.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;
            return SetupTrigger(trigger, abortHandler);
        }

        /// <summary>
        /// The base versions of the wideband and DIF trigger-line hooks below either do nothing or
        /// report NoTrigger.
        /// </summary>
        protected virtual void SetupWBBurstSyncSource(SacqTriggerConfig trigger)
        {
            return;
        }

        public virtual SharedCardCageTrigger SetupWBBurstLine(SacqTriggerConfig trigger, double level)
        {
            return SharedCardCageTrigger.NoTrigger;
        }

        public virtual void ShutdownWBBurstLine(SacqTriggerConfig trigger)
        {
        }

        public virtual SharedCardCageTrigger SetupDifTriggerLine(TriggerSource trigger, double level)
        {
            return SharedCardCageTrigger.NoTrigger;
        }

        public virtual void ShutdownDifTriggerLine()
        {
        }

        /// <summary>
        /// Asks the trigger driver to clear pending interrupts and waits for the request to finish,
        /// with no time limit other than the abort event. Returns true on success or when there is
        /// no session. Returns false on abort, on failure, or when the request cannot be queued;
        /// SetupTrigger ignores the result.
        /// </summary>
        private bool ClearInterrupts(AbortHandler abortHandler)
        {
            bool res = false;
            if (null == m_TriggerIOSession)
            {
                return true;
            }
            try
            {
                List<WaitHandle> events = new List<WaitHandle>();

                bool abortEventOccurred = false;

                if (abortHandler != null)
                {
                    events.Add(abortHandler.getAbortEvent(ref abortEventOccurred));
                    if (abortEventOccurred)
                    {
                        // force to reset pretrigger count if something goes wrong
                        return false;
                    }
                }

                NativeWrapper.IOResult result = m_TriggerIOSession.BeginControl(sm_interruptClearControlCode, new HwMgr.SafePinnedObject(null, 0, 0), new HwMgr.SafePinnedObject(null, 0, 0), null);
                if (result.IOPending)
                {
                    int timeoutStatus = m_TriggerIOSession.EndIO(result, events, -1);
                    switch (timeoutStatus)
                    {
                        case sm_ioEventSignalled:

                            res = true;
                            break;

                        case sm_ioEventAbandoned: // this event should be set when an abort request arrives
                                                  // kill IO that was in queue
                            res = false;
                            if (!m_TriggerIOSession.CancelIO())
                            {
                                int err = m_TriggerIOSession.GetLastError();
                                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "CancelIo failed with error: " + err);
                            }
                            break;

                        default:
                            // operation failed
                            // kill IO that was in queue
                            res = false;
                            m_TriggerIOSession.CancelIO();
                            break;
                    }
                }
                else
                {
                    // operation failed
                    res = false;
                }
            }
            finally
            {
                if (abortHandler != null)
                {
                    abortHandler.releaseAbortEvent();
                }
            }

            return res;
        }

        /// <summary>
        /// Returns 1 when the LSBs differ and the pre-trigger count is even, or when they are equal
        /// and it is odd. The hardware's last bucket LSB is compared with the one loaded by
        /// SetupTiming, and the other two combinations return 0.
        /// </summary>
        private uint AdjustForLsb(bool preTrigEven)
        {
            uint activeBktLsb = 0;
            ml_BucketLsbLast.Get(ref activeBktLsb);

            if (m_sBktLsbIn != activeBktLsb)
			{
				if (!preTrigEven)
				{
					return 0;
				}

				return 1;
            }
            else
            {
                if (!preTrigEven)
                {
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Reads the bucket counter at the trigger and returns 1 when it lies in the first half of
        /// the bucket, otherwise 0. The Disarmed and EdgeTrigger constants serve as 0 and 1. With
        /// bucket length 8, counts 0 to 3 give 1 and counts of 4 or more give 0.
        /// </summary>
        private uint AdjustTriggerIndex(uint bktLen)
        {
            uint cnt = (uint)TriggerConsts.Disarmed;
            ml_TrigBucketCount.Get(ref cnt);

            if ((cnt + 1) > (bktLen / 2))
            {
                return (uint)TriggerConsts.Disarmed;
            }
            else
            {
                return (uint)TriggerConsts.EdgeTrigger;
            }
        }

        /// <summary>
        /// Waits on the trigger driver for one interrupt bit, with the abort event as an extra
        /// handle. The limit is the larger of 10 s and the settle time plus 1 s: 0 ms gives 10000
        /// and 25000 ms gives 26000. Returns true when the bit fires or there is no session. Abort,
        /// timeout, a failed queue or any other status returns false, cancelling the request where
        /// one is pending, and the abort event is always released.
        /// </summary>
        private bool VerifyInterruptBit(uint whichBit, AbortHandler abortHandler, double minSettleValInMs = 0)
        {
            if (null != m_TriggerIOSession)
            {
                bool abortEventOccurred = false;
                try
                {
                    List<WaitHandle> events = new List<WaitHandle>();

                    if (abortHandler != null)
                    {
                        events.Add(abortHandler.getAbortEvent(ref abortEventOccurred));
                        if (abortEventOccurred)
                        {
                            return false;
                        }
                    }

                    HwMgr.SafePinnedObject inBuf = new HwMgr.SafePinnedObject(whichBit, 0, 0);

                    NativeWrapper.IOResult result =
                        m_TriggerIOSession.BeginControl(sm_interruptSignalControlCode, inBuf, new HwMgr.SafePinnedObject(null, 0, 0), null);

                    if (result.IOPending)
                    {
                        int int_timeout = (int)Math.Max(10000, (minSettleValInMs + 1000)); // the settling time is added to the maximum time out guard; it is 0 when no settling is requested.
                        int timeoutStatus = m_TriggerIOSession.EndIO(result, events, int_timeout);
                        switch (timeoutStatus)
                        {
                            case sm_ioEventSignalled:
                                {
                                }
                                break;

                            case sm_ioEventAbandoned: // this event should be set when an abort request arrives
                            case WaitHandle.WaitTimeout:
                                {
                                    if (timeoutStatus == WaitHandle.WaitTimeout)
                                    {
                                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "ToronadoTrigger: VerifyInterruptBit timed out!!");
                                    }

                                    // kill IO that was in queue
                                    if (!m_TriggerIOSession.CancelIO())
                                    {
                                        int err = m_TriggerIOSession.GetLastError();
                                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "CancelIo failed with error: " + err);
                                    }
                                    return false;
                                }

                            default:
                                // operation failed
                                // kill IO that was in queue
                                {
                                    m_TriggerIOSession.CancelIO();
                                    return false;
                                }
                        }
                    }
                    else
                    {
                        // operation failed
                        PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "INTERRUPT_SIGNAL error: " + result.ErrorCode);
                        return false;
                    }
                }
                finally
                {
                    if (abortHandler != null)
                    {
                        abortHandler.releaseAbortEvent();
                    }
                }

            }		// endif (m_TriggerIOSession != null)

            return true;
        }

        /// <summary>
        /// Qualifies the trigger with the external sweep-arm input: it selects that input on both
        /// the arm mux and the qualify mux and enables qualification.
        /// </summary>
        private void SetupExtSweepArmMux()
        {
            ml_SweepArmMux.Set((uint)TriggerConsts.ExtSweepArm);
            m_TriggerMode = (uint)TriggerConsts.EdgeTrigger;
            ml_TriggerQualifyMux.Set((uint)TriggerConsts.ExtSweepArm);
            ml_TriggerEnableQualified.Set((uint)1);
        }

        /// <summary>
        /// Turns qualification off, leaving the arm mux on its last selection. Both helpers leave
        /// m_TriggerMode at EdgeTrigger.
        /// </summary>
        private void ShutoffExtSweepArmMux()
        {
            ml_TriggerEnableQualified.Set((uint)TriggerConsts.Disarmed);
            m_TriggerMode = (uint)TriggerConsts.EdgeTrigger;
        }

        private void SetTriggerPolarity(bool invert)
        {
            if (true == invert)
            {
                ml_SweepTrigInvert.Set(1);
            }
            else
            {
                ml_SweepTrigInvert.Set(0);
            }
        }

        /// <summary>
        /// Sets the DMA start address for the next continuous-capture read from the state
        /// ArmTrigger cached. Normally the start lies pre-trigger bytes before the trigger
        /// location, wrapping through the buffer end. In strip chart mode after the first
        /// acquisition, the previous start is instead advanced by one UI sweep time's worth of
        /// bytes. The first acquisition always starts at 20*8*ChannelsUsed, and the result is then
        /// rounded down to 64 bytes, with anything below 64 giving 0.
        /// </summary>
        private void SetContinuousCaptureStartAddress()
        {
            // always read this latch value before setting the DMA code.
            uint trigCurrLoc = 0;   // current DMA buffr location (words)
			uint sampCount = 0;		// number of samples (bucketlength/2)
			uint preTrigBytes = 0;	// bytes from trigger to buffer far end(bktlen/2 * chans * 4 bytes/wrd)
            ml_Cb0Trigger.Get(ref trigCurrLoc);

            uint bktlen = 0;
            ml_BucketLength.Get(ref bktlen);
			// Whole buckets of pre-trigger data. bktlen is the raw latch value, the bucket length
			// minus one, and a latch reading of 0 makes this integer division throw
			// DivideByZeroException.
			sampCount = m_PreTriggerCount / bktlen;

            // For example, 1000 buckets with 2 channels give 1000*2*4 = 8000 bytes.
            preTrigBytes = (uint)(sampCount * this.m_ToronadoDigitalIf.ChannelsUsed * sizeof(int));

            long workaddr;

            uint preTrigCurrEnd = 0;
            ml_Cb0End.Get(ref preTrigCurrEnd);

            if (!m_IsFirstAcquisition && m_StripChartMode)
            {
                double multvalue = 1000.0;
                if (m_ClickMode)
                {
                    multvalue = 2000;
                }
                // Advances by the UI sweep time times 1000, or 2000 in click mode, times the
                // channel count times 4 bytes. Once past the buffer end, it wraps by subtracting
                // the end address.
                m_StripChartStartAddress += (uint)Math.Ceiling((m_StripChartUISweepTime * multvalue) * this.m_ToronadoDigitalIf.ChannelsUsed * sizeof(int));
                if (m_StripChartStartAddress > preTrigCurrEnd)
                {
                    m_StripChartStartAddress = m_StripChartStartAddress - preTrigCurrEnd;
                }

                workaddr = (long)m_StripChartStartAddress;   // this address must be a integer multiple of 64 bytes
            }
            else
            {
                workaddr = (long)trigCurrLoc - (long)preTrigBytes;  // this address must be a integer multiple of 64 bytes
            }

            // A start before the buffer beginning wraps to the end. For example, a trigger at 5000
            // with 8000 pre-trigger bytes and an end of 65536 gives 62536.
            if (workaddr < 0)
            {
                workaddr = preTrigCurrEnd + workaddr;
            }

            // For example, 4 channels give 640 and 2 give 320, while 1 gives 160, which the
            // alignment below rounds down to 128.
            if (m_IsFirstAcquisition)
            {
                workaddr = 20 * 8 * this.m_ToronadoDigitalIf.ChannelsUsed;
                if (m_StripChartMode)
                {
                    m_StripChartStartAddress = (uint)workaddr;
                }
            }

            // The wrapped example, 62536, rounds down to 62528.
            if (workaddr < 64)
            {
                workaddr = 0;
            }
            else
            {
                uint remainArray = (uint)(workaddr % 64);
                if (remainArray != 0)
                {
                    workaddr = workaddr - (int)remainArray;
                }
            }

            ml_Dma0BufferAddress.Set((ulong)workaddr);
        }

        /// <summary>
        /// Single-shot version of the start-address computation. It waits in proportion to the
        /// bucket length, then places the DMA start pre-trigger bytes before the trigger location,
        /// wrapping as in the continuous case. Instead of discarding the misalignment, it records
        /// it in 4-byte words in SixtFourByteBoundaryAlignment, which FirstSampleIndex adds back.
        /// </summary>
        public void SetCaptureStartAddress()
        {
            // always read this latch value before setting the DMA code.
            uint trigCurrLoc = 0;   // current DMA buffer location (words)
			uint sampCount = 0;		// number of samples (bucketlength/2)
			uint preTrigBytes = 0;	// bytes from trigger to buffer far end(bktlen/2 * chans * 4 bytes/wrd)
            uint bktlen = 0;
            uint bktDelayFactor = 5;    // Loop delay by this factor because of latching register reading

            // introduce a delay proportional to the bucket length before reading the trigger location
            ml_BucketLength.Get(ref bktlen);
            // Waits 2*5*bktlen/30e6 seconds before the trigger location is read; for a latch value
            // of 300 that is 100 microseconds.
            SystemTimer.Tarry((2 * (double)bktDelayFactor * (double)bktlen / 30.0e6));

            // always read this latch value before setting the DMA code.
            ml_Cb0Trigger.Get(ref trigCurrLoc);
            // Read the sample count
			sampCount = m_PreTriggerCount / bktlen;

			// Calculate the number of bytes from the trigger to the buffer's far edge
            preTrigBytes = (uint)(sampCount * this.m_ToronadoDigitalIf.ChannelsUsed * sizeof(int));

            // Compute the address of the record's earliest sample
            long workaddr;
            uint preTrigCurrEnd = 0;

			// Get the address of the record's far edge
            ml_Cb0End.Get(ref preTrigCurrEnd);

			// Subtract the sample count to get the staring address
            workaddr = (long)trigCurrLoc - (long)preTrigBytes;

            if (workaddr < 0)
            {
                // Wrap around if the earliest point lies before the start of the buffer.
                workaddr = preTrigCurrEnd + workaddr;
            }

			// Align the start address to a 64-byte boundary
			SixtFourByteBoundaryAlignment = (uint)(workaddr % 64);
            // For example, 62536 leaves 8 bytes, so the address becomes 62528 and the alignment 2
            // words.
            workaddr -= (int)SixtFourByteBoundaryAlignment;
			SixtFourByteBoundaryAlignment /= sizeof(int);

			// The new start address is determined
            ml_Dma0BufferAddress.Set((ulong)workaddr);
        }

		/// <summary>
		/// Holds the value from the last SetCaptureStartAddress; SetContinuousCaptureStartAddress
		/// does not change it.
		/// </summary>
		public uint SixtFourByteBoundaryAlignment
		{
			get { return m_sixtyFourByteBoundaryAlignment; }
			set { m_sixtyFourByteBoundaryAlignment = value; }
		}

		/// <summary>
		/// Maps TriggerDelays rows 1 to 5 to the external input 1, external input 2, RF burst,
		/// video and wideband burst delays. Rows outside that range are ignored.
		/// </summary>
		private void TriggerDelaysRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int row = e.Index;
			if (row >= sm_startTriggerDelayIndex && row <= sm_stopTriggerDelayIndex)
			{
				double dValue = e.Value;
				switch (row)
				{
					case sm_startTriggerDelayIndex:
						m_ExtTrigger1Delay = dValue;
						break;
					case 2:
						m_ExtTrigger2Delay = dValue;
						break;
					case 3:
						m_RfBurstTriggerDelay = dValue;
						break;
					case 4:
						m_VideoTriggerDelay = dValue;
						break;
					case sm_stopTriggerDelayIndex:
						m_WBBurstTriggerDelay = dValue;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Rows 2, 3 and 4 set the external, free-run and video master/slave delays, and all other
		/// rows are ignored.
		/// </summary>
		private void MasterSlaveDelaysRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

			// The first two rows are not relevant.
			if (row < 2)
                return;

            double dValue = e.Value;

			switch (row)
			{
				case 2:
                    m_MasterSlaveTriggerDelayExt = dValue;
					break;
				case 3:
                    m_MasterSlaveTriggerDelayFree = dValue;
					break;
				case 4:
                    m_MasterSlaveTriggerDelayVideo = dValue;
					break;
				default:
					break;
			}
		}

        /// <summary>
        /// The same row mapping, for the post-trigger delays.
        /// </summary>
        private void MasterSlavePostTriggerDelaysRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            // The first two rows are not relevant.
            if (row < 2)
                return;

            double dValue = e.Value;

            switch (row)
            {
                case 2:
                    m_MasterSlavePostTriggerDelayExt = dValue;
                    break;
                case 3:
                    m_MasterSlavePostTriggerDelayFree = dValue;
                    break;
                case 4:
                    m_MasterSlavePostTriggerDelayVideo = dValue;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The same row mapping, for the narrow-band extras that GetMasterSlaveTriggerDelayNarrow
        /// adds.
        /// </summary>
        private void MasterSlaveExtraTriggerDelaysNarrowBandRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;

            // The first two rows are not relevant.
            if (row < 2)
                return;

            double dValue = e.Value;

            switch (row)
            {
                case 2:
                    m_MasterSlaveTriggerDelayExtNarrow = dValue;
                    break;
                case 3:
                    m_MasterSlaveTriggerDelayFreeNarrow = dValue;
                    break;
                case 4:
                    m_MasterSlaveTriggerDelayVideoNarrow = dValue;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Plain value holder passed to SetupTiming. BucketLength and VariableFirstBucketLength are
        /// real lengths, and SetupTiming subtracts one when it writes them. The constructor and
        /// Reset both set every field to 0.
        /// </summary>
        public class TimingConfig
        {
            public UInt64 SweepLength;
            public uint BucketLength;
            public uint CompLagDelay;
            public uint CompLeadDelay;
            public uint PostSweepCapture;
            public uint FirstBucketOdd;
            public uint PreTriggerDelay;
            public uint PostTriggerDelay;
            public uint VariableFirstBucketLength;

            public TimingConfig()
            {
                SweepLength = 0;
                BucketLength = 0;
                CompLagDelay = 0;
                CompLeadDelay = 0;
                PostSweepCapture = 0;
                FirstBucketOdd = 0;
                PreTriggerDelay = 0;
                VariableFirstBucketLength = 0;
                PostTriggerDelay = 0;
            }

            public void Reset()
            {
                SweepLength = 0;
                BucketLength = 0;
                CompLagDelay = 0;
                CompLeadDelay = 0;
                PostSweepCapture = 0;
                FirstBucketOdd = 0;
                PreTriggerDelay = 0;
                PostTriggerDelay = 0;
                VariableFirstBucketLength = 0;
            }
        }

        /// <summary>
        /// Bit-field view of the 32-bit sweep control latch word. Callers read the latch into one,
        /// change named fields and write it back through the implicit uint conversion, so bits
        /// without a property here are written back unchanged. Each setter clears its field and ORs
        /// in the value masked to the field width, so an oversized value cannot spill into a
        /// neighbouring field. Fields: mux bits 0-1, invert 2, mode 4-5, holdoff type 6, level 7,
        /// trigger with gate 8, enable 9, CPU stop 10, CPU start 11, gate sweep 12, pre-delay start
        /// 13, partial sample 15, arm mux 16-17, arm invert 18, load and start bits 24-28.
        /// </summary>
        private class SweepControl
        {
            private uint m_LatchValue;

            public SweepControl()
            {
                m_LatchValue = 0;
            }

            public SweepControl(uint latchValue)
            {
                m_LatchValue = latchValue;
            }

            public byte TriggerMux
            {
                get
                {
                    return (byte)(this.m_LatchValue & (uint)0x0003);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFFFFFC;
                    m_LatchValue |= (uint)(value & (uint)0x0003);
                }
            }
            public byte TriggerInvert
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 2) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFFFFFB;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 2);
                }
            }
            /// <summary>
            /// Two-bit mode field. ArmTrigger writes TriggerConsts mode values here, writing
            /// Disarmed first when the mode has changed.
            /// </summary>
            public byte TriggerMode
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 4) & (uint)0x0003);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFFFFCF;
                    m_LatchValue |= (uint)((value & (uint)0x0003) << 4);
                }
            }

            public byte HoldoffType
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 6) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFFFFBF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 6);
                }
            }
            public byte LevelTrigger
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 7) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFFFF7F;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 7);
                }
            }
            public byte TrigWithGate
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 8) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFFFEFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 8);
                }
            }
            public byte TriggerEnable
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 9) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFFFDFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 9);
                }
            }
            public byte CpuStop
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 10) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFFFBFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 10);
                }
            }
            public byte CpuStart
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 11) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFFF7FF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 11);
                }
            }
            public byte GateSweep
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 12) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFFEFFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 12);
                }
            }
            public byte StartPreDelay
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 13) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFFDFFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 13);
                }
            }
            public byte CpuPartSampEnable
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 15) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFF7FFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 15);
                }
            }

            public byte ArmMux
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 16) & (uint)0x0003);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFCFFFF;
                    m_LatchValue |= (uint)((value & (uint)0x0003) << 16);
                }
            }
            public byte ArmInvert
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 18) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFFFBFFFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 18);
                }
            }

            public byte LoadSweepCount
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 24) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFEFFFFFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 24);
                }
            }
            public byte StartNewSweep
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 25) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFDFFFFFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 25);
                }
            }
            public byte LoadBucketCount
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 26) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xFBFFFFFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 26);
                }
            }
            public byte LoadBucketLsb
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 27) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xF7FFFFFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 27);
                }
            }
            public byte BucketLsbIn
            {
                get
                {
                    return (byte)((this.m_LatchValue >> 28) & (uint)0x0001);
                }
                set
                {
                    m_LatchValue &= (uint)0xEFFFFFFF;
                    m_LatchValue |= (uint)((value & (uint)0x0001) << 28);
                }
            }
            public static implicit operator uint(SweepControl m)
            {
                return m.m_LatchValue;
            }
        }

        protected enum ToronadoDIFConsts
        {
            // trigger valid interrupt bit
            IntTrigValid = 0x80
        }

        /// <summary>
        /// Source selector values written to the FrameSyncSource latch.
        /// </summary>
        public enum FrameSyncMux
        {
            SweepTrig = 0,
            SweepArm = 1,
            GateTrig = 2,
            GateArm = 3,
            MagTrig = 4,
            AuxTrig = 5,
        }

        // ToronadoTrigger Consts
        protected enum TriggerConsts : uint
        {
            // Disarmed - The trigger latch is initialized with the disarmedTrigger bit set true.
            // To place the trigger in the armed state, the disarmedTrigger bit is cleared.
            // After the acquisition has completed, the disarmedTrigger bit is set
            // to put the trigger logic in a known state.
            Disarmed = 0x0000,

            /// <summary>
            /// Mode values for the two-bit SweepControl.TriggerMode field. Disarmed and EdgeTrigger
            /// are also used as plain 0 and 1 elsewhere in the class.
            /// </summary>
            EdgeTrigger = 0x0001,

            StateTrigger = 0x0002,

            DelayedTrigger = 0x0003,

            // trigger data selector values	[PreVbwTrigMode[1..0]]
            AdcToMag = 0x00,

            LogMagToMag_PhaseToAux = 0x01,

            LogMagToMag_FreqToAux = 0x02,

            LogMagToMag_VideoToAux = 0x03,

            // TrigMux (sweepTrigMux) trigger source values
            MagTrig = 0x00,

            AuxTrig = 0x01,

            FrameTrig = 0x02,

            ExtTrig = 0x03,

            /// <summary>
            /// ExtTrig and ExtTrig0 share the value 3. IsTriggerExternalToToronado treats this
            /// value and ExtTrig1 as external inputs.
            /// </summary>
            ExtTrig0 = 0x03,

            ASG = 0x04,

            ExtTrig1 = 0x05,

            FreeRun = 0x06,

            TVTrigger = 0x07,

            LxiAlarmTrigger = 0x08,

            /// <summary>
            /// Written to the mux when VerifyTrigger forces an auto-trigger.
            /// </summary>
            Disabled = 0x0F,

            // TrigWithGate (gateSweep) gating source values
            ExtGateTrig = 0x00,

            ExtGateArm = 0x01,

            ExtSweepTrig = 0x02,

            /// <summary>
            /// SetupExtSweepArmMux writes ExtSweepArm to both the sweep arm mux and the trigger
            /// qualify mux.
            /// </summary>
            ExtSweepArm = 0x03,

            // free run trigger period is two clock cycles
            FreeRunCount = 0x02,

            // maximum trigger holdoff
            MaxTrigHoldoff = 0xFFFFFF,

            // maximum trigger delay sample count
            MaxTrigDelay1 = 0x0FFFFFFF,

            // maximum enable delay for wide BW systems
            MaxTrigDelay2 = 0x7FFFFFFF,

            // maximum pre-trigger sample count
            MaxPreTrigCount = 0xFFFFFFFF,

            // minimum trigger delay sample count
			MinTrigDelay = 20,

			// minimum number of clocks required for an external trigger line to be
			// considered LineIn or RFFC trigger mode.
			LineTrigGlitchCount = 0x08,

            // maximum number of glitch counts
            SweepTrigMaxGlitchCount = 0x00FFFFFF,

            FrameSyncMaxGlitchCount = 0x00FFFFFF,

            RequiredToronadoRev = 0x00003428,   // 13352

            //Revision useful for determining if the 2048 all channel streaming mode is available
            //and also when the wide delay latch was added to Toronado.
            WideDelayToronadoRev = 0x00003429, 	//13353

            /// <summary>
            /// Interrupt bit values passed to VerifyInterruptBit by the VerifySweep... methods.
            /// </summary>
            IntSweepBegin = 0x0001,

            IntSweepPause = 0x0002,

            IntSweepStop = 0x0004,

            IntSweepTrig = 0x0020,

            // actually the 13th bit - used for reverse delay and triggering
            IntSweepArmBegin = 0x1000
        }
    }
}
