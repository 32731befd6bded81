/*
 * Controls a DDS-based LO synthesizer board through hardware latches and the Griffin device
 * registers. Bind looks up hardware objects, binds every latch and hooks the bus and cal-file
 * events. Init then powers and configures the board. Tune or Sweep build sweep segment lists,
 * which SetupFullSweep and ProgramSegmentPage load into segment RAM before EnableSSM starts the
 * sweep state machine. The nested SegmentControl, LoopGain and LoopControl classes pack each
 * segment's register words. StatusInterrupt services bus interrupts by swapping paired unlock and
 * relock bits in m_InterruptMask, and AlignYTOPretuneDAC updates the pretune slope and offset that
 * the FLL and delay-compensation math read.
 */
namespace HADS
{
    using Agilent.Physics.Timing;
    using Agilent.Physics.Logging;
    using Agilent.Physics.InitShutdown;
    using Agilent.Physics.NativeBus;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using Agilent.Physics;
    using Agilent.SAPhysics;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Synthesizer interface for HADS h/w revision 0
    /// </summary>
    public class DDSSynthesizerRev0 : DDSSynthesizer
    {
        /// <summary>
        /// Per-segment control word. LatchValue masks each byte to its field width and shifts it
        /// into place, so a field never spills into its neighbour. With LastSegment 1, SyncMode 3
        /// and RefDivide 8 the word is 1 + (3 &lt;&lt; 3) + (8 &lt;&lt; 8) = 2073. Bits 14, 15, 18,
        /// 19 and 21 are never set. A RefDivide above 31 keeps only its low five bits, so 40
        /// becomes 8.
        /// </summary>
        private class SegmentControl
        {
            public byte LastSegment;
            public byte LOGateEnable;
            public byte ZeroSpan;
            public byte SyncMode;
            public byte LOReadyEnable;
            public byte ErrorMode;
            public byte GatedSwpstatusEnable;
            public byte RefDivide;
            public byte RefDivideX2;
            public byte ExtendLOReady;
            public byte StopFreqHold;
            public byte PretuneDACSampHold;
            public byte LODitherOn;
            public uint LatchValue
            {
                get
                {
                    return (LastSegment & 1U)
                        | ((LOGateEnable & 1U) << 1)
                        | ((ZeroSpan & 1U) << 2)
                        | ((SyncMode & 3U) << 3)
                        | ((LOReadyEnable & 1U) << 5)
                        | ((ErrorMode & 1U) << 6)
                        | ((GatedSwpstatusEnable & 1U) << 7)
                        | ((RefDivide & 31U) << 8)
                        | ((RefDivideX2 & 1U) << 13)
                        | ((ExtendLOReady & 1U) << 16)
                        | ((StopFreqHold & 1U) << 17)
                        | ((PretuneDACSampHold & 1U) << 20)
                        | ((LODitherOn & 1U) << 22);
                }
            }
        }

        /// <summary>
        /// Loop-gain word of 14 bits. The main loop fields occupy bits 0 to 6, and the FL fields
        /// repeat the same layout in bits 7 to 13. Example: LoopGainAtten 3, FLLoopGainAtten 7 and
        /// FLInt1Disable 1 give 3 + (7 &lt;&lt; 7) + (1 &lt;&lt; 13) = 9091. The cast to ushort
        /// loses nothing because the highest bit used is 13.
        /// </summary>
        private class LoopGain
        {
            public byte LoopGainAtten;
            public byte LbwNarrow;
            public byte LbwMid;
            public byte PllLpfSelect;
            public byte Int1Disable;
            public byte FLLoopGainAtten;
            public byte FLLbwNarrow;
            public byte FLLbwMid;
            public byte FLPllLpfSelect;
            public byte FLInt1Disable;
            public ushort LatchValue
            {
                get
                {
                    return (ushort)((LoopGainAtten & 7)
                        | ((LbwNarrow & 1) << 3)
                        | ((LbwMid & 1) << 4)
                        | ((PllLpfSelect & 1) << 5)
                        | ((Int1Disable & 1) << 6)
                        | ((FLLoopGainAtten & 7) << 7)
                        | ((FLLbwNarrow & 1) << 10)
                        | ((FLLbwMid & 1) << 11)
                        | ((FLPllLpfSelect & 1) << 12)
                        | ((FLInt1Disable & 1) << 13));
                }
            }
        }

        /// <summary>
        /// Loop-control word. EsotDivide fills bits 0 to 7 unmasked, which is exactly one byte, and
        /// the other fields sit above it up to bit 19. Example: EsotDivide 24, XAtten 15, LoopMode
        /// 1 and FastSweep 1 give 24 + (15 &lt;&lt; 8) + (1 &lt;&lt; 12) + (1 &lt;&lt; 16) = 73496.
        /// </summary>
        private class LoopControl
        {
            public byte EsotDivide;
            public byte XAtten;
            public byte LoopMode;
            public byte XBand;
            public byte FastSweep;
            public byte NoiseFilter;
            public byte RefBPF;
            public uint LatchValue
            {
                get
                {
                    return EsotDivide
                        | ((XAtten & 15U) << 8)
                        | ((LoopMode & 3U) << 12)
                        | ((XBand & 3U) << 14)
                        | ((FastSweep & 1U) << 16)
                        | ((NoiseFilter & 1U) << 17)
                        | ((RefBPF & 3U) << 18);
                }
            }
        }

        /// <summary>
        /// Bit values shared by the interrupt status, enable and clear registers. Bit 0 (SRQEnable)
        /// is the master enable: InterruptEnableMask adds it on its own and InterruptClear strips
        /// it, so it is never stored in m_InterruptMask.
        /// </summary>
        private class LOInterrupts
        {
            public const ushort SRQEnable = 1;
            public const ushort Relock = 2;
            public const ushort LockError = 4;
            public const ushort AutoLockFailed = 16;
            public const ushort AutoLockRelock = 32;
            public const ushort DBTempSensorError = 2048;
            /// <summary>
            /// Equals 20. EnableSSM arms these two bits, so a lock error or a failed auto lock
            /// raises an interrupt while the sweep runs.
            /// </summary>
            public const ushort SSMIntrps = (ushort)(AutoLockFailed | LockError);
            /// <summary>
            /// Equals 2102. StatusInterrupt's fallback branch limits the mask to these bits after
            /// an unexpected interrupt.
            /// </summary>
            public const ushort SupportedInterrupts = (ushort)(DBTempSensorError | AutoLockRelock | AutoLockFailed | LockError | Relock);
        }

        private class MiscLOControlConsts
        {
            /// <summary>
            /// Griffin writes place the register address in the low 7 bits and the data above them,
            /// so addresses must stay below 128.
            /// </summary>
            public const int GriffinRegAddrBits = 7;
            public const int XModeBands = 4;
            /// <summary>
            /// Starting attenuation for each of the XModeBands entries in m_XModeAttenBits. 15 is
            /// the largest value the 4-bit XAtten field of LoopControl holds.
            /// </summary>
            public const int XModeAttenP0 = 15;
            /// <summary>
            /// Upper bound on correction passes in ZeroIntegratorVoltage.
            /// </summary>
            public const int ZeroIntegratorLoopMax = 100;
            /// <summary>
            /// SegmentControl.SyncMode values: ProgramLOSegmentRAM uses 0 for segments with
            /// Sync.Auto and 3 for all others.
            /// </summary>
            public const int SyncModeAuto = 0;
            public const int SyncModeIntSwp = 3;
            /// <summary>
            /// Clamp range for the delay-compensation DAC code in SetDelayComp. The mid-range 2048
            /// is the code for zero compensation, since SetDelayComp adds 2048 to its signed
            /// result.
            /// </summary>
            public const int DelayCompMinimum = 0;
            public const int DelayCompMidRange = 2048;
            public const int DelayCompMaximum = 4095;
            public const int UnlockTimerDefault = 20;
            public const int UnlockTimerWBPLLN = 200;
            public const int DefaultAutoLockCount = 50000;
            public const int MaxAutoLockCount = 65535;
            /// <summary>
            /// Largest sweep delay count (24 bits). ProgramLOSegmentRAM clamps SweepDelay to it.
            /// </summary>
            public const int MaxSweepDelay = 0xFFFFFF;
            /// <summary>
            /// Lock-timer counts chosen by PLLLockTimerCount: 15000 for Wide_NarrowNarrow, 1 for
            /// Wide_Narrow, and 5000 for every other mode.
            /// </summary>
            public const int LockTimerDefault = 5000;
            public const int LockTimerWBPLLN = 15000;
            /// <summary>
            /// Bit 29 of LOStatus. WaitForLock treats the auto lock as done once this bit is set.
            /// </summary>
            public const int AutoLockDoneStatus = 0x20000000;
            /// <summary>
            /// VRef value that GriffinInfosRowChanged substitutes for cal-file rows 4 and 5.
            /// </summary>
            public const int GriffinP0VrefABDacVal = 42000;
            /// <summary>
            /// Number of load-and-lock attempts ProgramSegmentPage makes before giving up.
            /// </summary>
            public const int MaxLoLockAttemtps = 6;
            /// <summary>
            /// StepStrobeMode written for any segment with a nonzero StepStrobeCount.
            /// </summary>
            public const int GatedLOStepStrobeMode = 1;
        }

        #region Griffin read addresses
        /// <summary>
        /// Griffin register addresses for reads. ReadGriffin puts such an address on
        /// ml_GriffinReadAddr before reading the data latch.
        /// </summary>
        protected const byte GriffinNcgfaReadAddress = 10;
        protected const byte GriffinMarkAReadAddress = 26;
        protected const byte GriffinGateReadAddress = 48;
        protected const byte GriffinMarkCReadAddress = 49;
        protected const byte GriffinFinc0AReadAddress = 21;
        protected const byte GriffinFinc1AReadAddress = 22;
        protected const byte GriffinFinc2AReadAddress = 23;
        protected const byte GriffinFinc3AReadAddress = 24;
        #endregion

        #region Misc Constants  for YTO Pretune
        /// <summary>
        /// Alignment frequencies in MHz. AlignYTOPretuneDAC tunes to them (times 1e6) and fits the
        /// pretune line through the two DAC codes it finds. SetFLLPretuneSlopeAndOffset uses the
        /// low one as its reference point.
        /// </summary>
        private const double YTOPretuneAlignFreqLow = 3800.0;
        private const double YTOPretuneAlignFreqHigh = 8800.0;
        /// <summary>
        /// Settle time, in seconds, given to a transition segment whose start and stop LO
        /// frequencies are equal.
        /// </summary>
        private const double YTOwait = 0.0015;
        #endregion

        #region Misc Constants for LO Group functions
        /// <summary>
        /// Lock wait bound in seconds. WaitForLock polls every PollWaitPeriod, so 1.0 / 1e-4 gives
        /// 10000 polls.
        /// </summary>
        private const double ProgramLOControllerLockWait = 1.0;
        private const double ProgramLOControllerDebugWait = 60.0;
        #endregion

        #region Misc Constants for Griffin functions
        /// <summary>
        /// Wait after requesting a skew-register read in ReadGriffinSkewReg.
        /// </summary>
        public const double SkewReadWait = 5.0e-5;
        /// <summary>
        /// Poll interval (100 µs) for the power-status and lock-done loops.
        /// </summary>
        private const double PollWaitPeriod = 1.0e-4;
        /// <summary>
        /// Power-off time when InitGriffin cycles a board that is already powered.
        /// </summary>
        private const double DBResetWait = 0.5;
        private const double DBPowerOnWait = 0.0025;
        /// <summary>
        /// Waits after starting skew training and around the FIFO clear in InitGriffinFastPort.
        /// </summary>
        private const double SkewTrainingWait = 0.5;
        private const double FlushGriffinWait = 0.5;
        /// <summary>
        /// Per-attempt step of extra delay in ProgramSegmentPage: attempt index i waits i × 5 ms
        /// after loading.
        /// </summary>
        private const double LoopShortReleaseWait = 5.0e-3;
        /// <summary>
        /// ZeroIntegratorVoltage succeeds once the integrator reads within ±0.2 V.
        /// </summary>
        private const double MaxIntegratorVoltageDeviation = 0.2;
        /// <summary>
        /// 1.023 ms. At the 1 MHz count clock below this is 1023 counts, the largest value
        /// ProgramLOSegmentRAM writes to ml_SweepStartUnlockMaskTimer.
        /// </summary>
        private const double MaxSweepStartUnlockDelay = 1023 / 1e6;
        private const double SweepStartUnlockMaskCountClockRate = 1e6;
        #endregion

        #region Registers
        /// <summary>
        /// Hardware register latches. Each is bound in Bind and must be bound before Init or any
        /// other method touches it.
        /// </summary>
        public Latch ml_SafeStateLatch;
        public Latch ml_StatusLatch;
        public Latch ml_GriffinWrite;
        public Latch ml_GriffinReadAddr;
        public Latch ml_GriffinRead;
        public Latch ml_GriffinStatus;
        public Latch ml_GriffinStatusMask;
        public Latch ml_SegmentStartCount;
        public Latch ml_SegmentControl;
        public Latch ml_LoopCtrl;
        public Latch ml_LoopGain;
        public Latch ml_PretuneSlope;
        public Latch ml_PretuneOffset;
        public Latch ml_DelayComp;
        public Latch ml_PostSweepDelayCounter;
        public Latch ml_PostGateDelayCounter;
        public Latch ml_MBCtrlDDSDivSync;
        public Latch ml_MBCtrlDBPwrOn;
        public Latch ml_MBCtrlPLLShort;
        public Latch ml_MBCtrlDBThermProtectEn;
        public Latch ml_MBCtrlAutoLockTrigger;
        public Latch ml_MBCtrlMainCoilPrechargeDisable;
        public Latch ml_StatusDBPwrStatus;
        public Latch ml_SCDtoSCLStrobe;
        public Latch ml_AD9520Ctrl;
        public Latch ml_SweepDelayCounter;
        public Latch ml_SkipIntSwpCount;
        public Latch ml_StepStrobeCount;
        public Latch ml_StepStrobeDelay;
        public Latch ml_StepStrobeMode;
        public Latch ml_PLLLockTimer;
        public Latch ml_SweepStartUnlockMaskTimer;
        public Latch ml_InterruptsStatus;
        public Latch ml_InterruptsEnable;
        public Latch ml_InterruptsClear;
        public Latch ml_SRQStatus;
        public Latch ml_SRQEnable;
        public Latch ml_FPGAVersion;
        public Latch ml_SegCntr;
        public Latch ml_DebugTC;
        #endregion

        /// <summary>
        /// Supplies ml_Strobe, ml_CtrlSSMEn and the other control latches used below, plus the
        /// Griffin power-up, reset and ADC setup calls.
        /// </summary>
        protected GriffinDDSControl m_DDSControl = null;
        /// <summary>
        /// Bus controller. When it is null, SRQ interrupts are not hooked and IoDelay falls back to
        /// SystemTimer.Tarry.
        /// </summary>
        protected ILBControl m_BusCtrl = null;

        #region Attenuator variables
        /// <summary>
        /// Attenuation code per X-mode band, indexed by a segment's LOBand in Narrow and
        /// default-mode segments.
        /// </summary>
        protected uint[] m_XModeAttenBits;
        #endregion

        private SignalConnection m_SynthLODrive = null;
        private SignalConnection m_Ref2400MHzPLLGainZero = null;
        private SignalConnection m_Ref2400MHzPLLPole = null;
        private SignalConnection m_RefToLOSelect = null;
        private SecondLOPlus m_Reference = null;

        private HWCapabilitiesContainer m_HWCapability = null;

        /// <summary>
        /// DDS frequency registers for segment start, stop, post-stop, step and sweep increment.
        /// SetRefFrequency keeps their RefFreq in step, and ProgramDDSSegmentFrequencies writes
        /// them for each segment.
        /// </summary>
        protected DDSFrequency m_DDSSegStartFreq = null;
        private DDSFrequency m_DDSSegStopFreq = null;
        private DDSFrequency m_DDSSegPostStopFreq = null;
        private DDSFrequency m_DDSSegStepFreq = null;
        private DDSFrequency m_DDSSegIncrFreq = null;
        private DDSSynthMainADC m_MainADC = null;

        /// <summary>
        /// Reference frequency in Hz. It starts at 0 so that the first SetRefFrequency call always
        /// programs the hardware.
        /// </summary>
        protected double m_RefFreq;
        /// <summary>
        /// Pretune line in which frequency (MHz) = offset + slope × DAC code. The constructor sets
        /// it from defaults and AlignYTOPretuneDAC replaces it.
        /// </summary>
        private double m_YTOPretuneSlope;
        private double m_YTOPretuneOffset;
        /// <summary>
        /// Multiplier on the delay-compensation code, set from DDSSweepControl row 0.
        /// </summary>
        private double m_DelayCompScale;

        /// <summary>
        /// Kept so Shutdown can unsubscribe the same delegate from SRQnInterrupt.
        /// </summary>
        private EventHandler m_EventHandler;
        /// <summary>
        /// Last enable mask written, without the SRQEnable bit. StatusInterrupt and the power code
        /// derive new masks from it.
        /// </summary>
        private ushort m_InterruptMask;
        /// <summary>
        /// Cached FPGA version; 0 means it has not been read yet.
        /// </summary>
        private ushort m_FpgaVersion;

        /// <summary>
        /// 2^72 exceeds the ulong range but fits in decimal.
        /// </summary>
        private readonly decimal TwoRaisedTo72D = decimal.Parse("4722366482869645213696");
        private readonly decimal TwoRaisedTo18D = decimal.Parse("262144");

        /// <summary>
        /// True only between a successful InitGriffin and a power-down. It decides whether the
        /// temperature-sensor interrupt stays armed.
        /// </summary>
        private bool m_GriffinPoweredOn;
        /// <summary>
        /// Set after InitGriffin trains the fast port, so the next InitGriffinFastPort call only
        /// reads back the skew registers instead of training again.
        /// </summary>
        private bool m_SkewTrainingDoneDuringInit;

        /// <summary>
        /// Constructor
        /// </summary>
        public DDSSynthesizerRev0()
        {
            // Initialize to zero
            m_XModeAttenBits = new uint[MiscLOControlConsts.XModeBands];
            // Every band starts at the maximum attenuation code.
            for (int Index = 0; Index < MiscLOControlConsts.XModeBands; Index++)
                m_XModeAttenBits[Index] = MiscLOControlConsts.XModeAttenP0;
            m_RefFreq = 0.0;

            m_SkewTrainingDoneDuringInit = false;
            m_GriffinPoweredOn = false;

            // Default pretune line until AlignYTOPretuneDAC succeeds.
            m_YTOPretuneSlope = sm_DefaultYTOPretuneSlope;
            m_YTOPretuneOffset = sm_DefaultYTOPretuneOffset;

            m_DelayCompScale = 1.0;

            m_StatusReporter = StatusReporter.Instance;            
        }

        //The following are made public to the Analog Debugger
        [AnalogDebugTestpoint("DDSSpurDataDDSStart")]
        public double SpurStart
        {
            // Any exception while reading sm_SavedSpurData makes this and the other spur test
            // points read 0 instead of failing the debugger.
            get
            {
                try
                {
                    return sm_SavedSpurData.SpurLoLimitDdsFreq;
                }
                catch
                {
                    return 0;
                }
            }
        }
        [AnalogDebugTestpoint("DDSSpurDataDDSStop")]
        public double SpurStop
        {
            get
            {
                try
                {
                    return sm_SavedSpurData.SpurHiLimitDdsFreq;
                }
                catch
                {
                    return 0;
                }
            }
        }
        [AnalogDebugTestpoint("DDSSpurDataDDSHarm")]
        public int SpurDDSHarm
        {
            get
            {
                try
                {
                    return sm_SavedSpurData.SpurDdsHarm;
                }
                catch
                {
                    return 0;
                }
            }
        }
        [AnalogDebugTestpoint("DDSSpurDataClkHarm")]
        public int SpurClkHarm
        {
            get
            {
                try
                {
                    return sm_SavedSpurData.SpurClkHarm;
                }
                catch
                {
                    return 0;
                }
            }
        }
        [AnalogDebugTestpoint("DDSSpurDataXMode")]
        public int SpurXMode
        {
            get
            {
                try
                {
                    return sm_SavedSpurData.AvoidXOnly;
                }
                catch
                {
                    return 0;
                }
            }
        }
        [AnalogDebugTestpoint("DDSSpurEffectiveBW")]
        public double SpurEffectiveBW
        {
            get { return sm_SavedSpurBW; }
        }
        [AnalogDebugTestpoint("DDSSpurFreqOffset")]
        public double SpurOffset
        {
            get { return sm_SavedSpurOffset; }
        }
        [AnalogDebugTestpoint("DDSPLLRefDivide")]
        public int RefDivide
        {
            // Exposes the R and N values the base class saved last.
            get { return DDSSynthesizer.sm_SavedR; }
        }
        [AnalogDebugTestpoint("DDSPLLEsotN")]
        public int EsotN
        {
            get { return DDSSynthesizer.sm_SavedN; }
        }

        /// <summary>
        /// Setting the mask first turns SRQ off and stores the value without bit 0. Bit 0 is added
        /// back only if any interrupt remains, so a mask of 0 leaves SRQ disabled. Example: 0x0814
        /// is stored as 0x0814 and written as 0x0815, while 0x0001 is stored and written as 0.
        /// </summary>
        protected ushort InterruptEnableMask
        {
            set
            {
                ml_SRQEnable.Set((ushort)0);
                ushort IntMask = m_InterruptMask = (ushort)(value & ~LOInterrupts.SRQEnable);
                if (IntMask != 0)
                {
                    IntMask |= LOInterrupts.SRQEnable;
                }
                ml_InterruptsEnable.Set(IntMask);
            }
        }
        /// <summary>
        /// A value of 0 means clear everything pending: the setter reads InterruptStatus, drops bit
        /// 0 and writes the rest only if any remain. A nonzero value clears just those bits, again
        /// without bit 0, so writing SRQEnable alone (1) behaves like 0.
        /// </summary>
        protected ushort InterruptClear
        {
            set
            {
                ushort IntVal = (ushort)(value & ~LOInterrupts.SRQEnable);
                if (IntVal == 0)
                {
                    IntVal = (ushort)(InterruptStatus & ~LOInterrupts.SRQEnable);
                    if (IntVal != 0)
                        ml_InterruptsClear.Set(IntVal);
                }
                else
                {
                    ml_InterruptsClear.Set(IntVal);
                }
            }
        }
        /// <summary>
        /// Raw interrupt status, read from the hardware on each access.
        /// </summary>
        protected ushort InterruptStatus
        {
            get
            {
                ushort Status = 0;
                ml_InterruptsStatus.Get(ref Status);
                return Status;
            }
        }
        protected ushort SRQStatus
        {
            get
            {
                ushort Status = 0;
                ml_SRQStatus.Get(ref Status);
                return Status;
            }
        }

        /// <summary>
        /// Must run before Init. It looks up each named hardware object; the 'as' casts leave a
        /// field null when an object is missing or of another type. It also registers this object
        /// as Synthesizer.thisLO, hooks the SRQ interrupt when a bus controller exists, subscribes
        /// to four cal files' ItemChanged events and binds every latch. Only the DDSInitInfos and
        /// DDSConfigOptions handlers are kept in fields.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            Synthesizer.thisLO = this;
            m_SynthLODrive = hwMgr.GetHardware("SynthLODrive") as SignalConnection;
            m_Ref2400MHzPLLGainZero = hwMgr.GetHardware("Ref2400MHzPLLGainZeroSwitch") as SignalConnection;
            m_Ref2400MHzPLLPole = hwMgr.GetHardware("Ref2400MHzPLLPoleSwitch") as SignalConnection;
            m_RefToLOSelect = hwMgr.GetHardware("Ref4800MHz7200MHzSwitch") as SignalConnection;
            m_Reference = hwMgr.GetHardware("SecondLO") as SecondLOPlus;

            m_DDSControl = hwMgr.GetHardware("GriffinDDSControl") as GriffinDDSControl;
            m_DDSSegStartFreq = hwMgr.GetHardware("DDSSegStartFreq") as DDSFrequency;
            m_DDSSegStopFreq = hwMgr.GetHardware("DDSSegStopFreq") as DDSFrequency;
            m_DDSSegPostStopFreq = hwMgr.GetHardware("DDSSegPostStopFreq") as DDSFrequency;
            m_DDSSegStepFreq = hwMgr.GetHardware("DDSSegStepFreq") as DDSFrequency;
            m_DDSSegIncrFreq = hwMgr.GetHardware("DDSSegIncrFreq") as DDSFrequency;
            m_MainADC = hwMgr.GetHardware("DDSSynthMainADC") as DDSSynthMainADC;

            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            if (m_BusCtrl != null)
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);

            AlignDataFactory Align = AlignDataFactory.Instance;

            BasicCalFile Cal = Align.GetCalFile("DDSInitInfos") as BasicCalFile;
            if (Cal != null)
            {
                Cal.ItemChanged += m_GriffinInfoHandler = new BasicCalFile.ItemChangedEventHandler(GriffinInfosRowChanged);
            }

            Cal = Align.GetCalFile("DDSDebugControl") as BasicCalFile;
            if (Cal != null)
            {
                Cal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DebugControlRowChanged);
            }

            Cal = Align.GetCalFile("DDSSweepControl") as BasicCalFile;
            if (Cal != null)
            {
                Cal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SweepControlRowChanged);
            }

            Cal = AlignDataFactory.Instance.GetCalFile("DDSConfigOptions") as BasicCalFile;
            if (Cal != null)
            {
                Cal.ItemChanged += m_ConfigOptionHandler = new BasicCalFile.ItemChangedEventHandler(DDSConfigRowChanged);
            }

            m_HWCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

            // Latches are bound last; no latch is written in this method.
            ml_SafeStateLatch.Bind(hwMgr);
            ml_StatusLatch.Bind(hwMgr);
            ml_GriffinWrite.Bind(hwMgr);
            ml_GriffinReadAddr.Bind(hwMgr);
            ml_GriffinRead.Bind(hwMgr);
            ml_GriffinStatus.Bind(hwMgr);
            ml_GriffinStatusMask.Bind(hwMgr);
            ml_SegmentStartCount.Bind(hwMgr);
            ml_SegmentControl.Bind(hwMgr);
            ml_LoopCtrl.Bind(hwMgr);
            ml_LoopGain.Bind(hwMgr);
            ml_PretuneSlope.Bind(hwMgr);
            ml_PretuneOffset.Bind(hwMgr);
            ml_DelayComp.Bind(hwMgr);
            ml_DebugTC.Bind(hwMgr);
            ml_PostSweepDelayCounter.Bind(hwMgr);
            ml_PostGateDelayCounter.Bind(hwMgr);
            ml_MBCtrlDDSDivSync.Bind(hwMgr);
            ml_MBCtrlDBPwrOn.Bind(hwMgr);
            ml_MBCtrlPLLShort.Bind(hwMgr);
            ml_MBCtrlDBThermProtectEn.Bind(hwMgr);
            ml_MBCtrlAutoLockTrigger.Bind(hwMgr);
            ml_MBCtrlMainCoilPrechargeDisable.Bind(hwMgr);
            ml_StatusDBPwrStatus.Bind(hwMgr);
            ml_SCDtoSCLStrobe.Bind(hwMgr);
            ml_AD9520Ctrl.Bind(hwMgr);
            ml_SweepDelayCounter.Bind(hwMgr);
            ml_SkipIntSwpCount.Bind(hwMgr);
            ml_StepStrobeCount.Bind(hwMgr);
            ml_StepStrobeDelay.Bind(hwMgr);
            ml_StepStrobeMode.Bind(hwMgr);
            ml_PLLLockTimer.Bind(hwMgr);
            ml_SweepStartUnlockMaskTimer.Bind(hwMgr);
            ml_InterruptsStatus.Bind(hwMgr);
            ml_InterruptsEnable.Bind(hwMgr);
            ml_InterruptsClear.Bind(hwMgr);
            ml_SRQStatus.Bind(hwMgr);
            ml_SRQEnable.Bind(hwMgr);
            ml_FPGAVersion.Bind(hwMgr);
            ml_SegCntr.Bind(hwMgr);
        }

        /// <summary>
        /// Order matters. Interrupts are masked and cleared before the board is touched, and the
        /// reference is set so the DDS frequency objects have a RefFreq. InitGriffin then powers
        /// and configures the board, and the VRef and divider follow. SuppressUnlockReporting stays
        /// true throughout, so a lock failure in ProgramSegmentPage during this time is logged but
        /// does not throw.
        /// </summary>
        public override void Init()
        {
            SuppressUnlockReporting = true;
            base.Init();

            ClearSpurData();

            // Masks every interrupt (SRQ off), then clears whatever is pending.
            InterruptEnableMask = 0;
            InterruptClear = 0;

            //Add LO description capabilities to capability container
            if (m_HWCapability != null)
                m_HWCapability.AddLOCapabilities(Name, LOCapabilityContainer);

            if (m_SynthLODrive != null)
                m_SynthLODrive.SignalOn = true;

            // initialize frequencies for default config
            SetRefFrequency(7.2e9);
            
            // InitGriffin returns early with the board powered off when the power status or the
            // serial link check fails. Init still carries on with the steps below.
            InitGriffin();
            m_DDSControl.InitVRefAnB();
            InitDDSDivider();

            ml_DebugTC.Set((byte)1);

            ml_PostSweepDelayCounter.Set(0u);

            ml_MBCtrlMainCoilPrechargeDisable.Set((byte)1);

            // Unlock reporting resumes, and any unlock flagged during initialization is cleared.
            SuppressUnlockReporting = false;
            ReportClearUnlock();
        }

        /// <summary>
        /// SRQ is disabled first so no interrupt is serviced during teardown. Thermal protection is
        /// released before the board power is cut, and the safe-state latch is written before any
        /// handler is removed. base.Shutdown runs last.
        /// </summary>
        public override void Shutdown()
        {
            ml_SRQEnable.Set((ushort)0);
            ml_MBCtrlDBThermProtectEn.Set(0u);
            ml_MBCtrlDBPwrOn.Set(0u);
            m_GriffinPoweredOn = false;

            ml_MBCtrlMainCoilPrechargeDisable.Set((byte)0);

            //DO NOT UNBIND LATCHES UNTIL AFTER HARDWARE HAS BEEN SET TO SAFE STATE AND IVI DRIVERS HAVE BEEN CLOSED
            ml_SafeStateLatch.Set((byte)HadsLOSafeState.SafeLoState);

            //Remove BusCtrl handlers
            if (m_BusCtrl != null && m_EventHandler != null)
                m_BusCtrl.SRQnInterrupt -= m_EventHandler;
            m_EventHandler = null;

            //Remove CalFile Handlers
            if (m_GriffinInfoHandler != null)
            {
                AlignDataFactory Align = AlignDataFactory.Instance;
                (Align.GetCalFile("DDSInitInfos") as BasicCalFile).ItemChanged -= m_GriffinInfoHandler;
                m_GriffinInfoHandler = null;
            }

            base.Shutdown();
        }

        /// <summary>
        /// Inserts transition segments after every data-acquisition segment that is not in TG
        /// state, leading to the following segment. The following segment is the next one in the
        /// same sweep, or the first of the next sweep. The last such segment of the final sweep is
        /// only remembered. After the walk, transitions from the last visited segment back to the
        /// first are appended to the final sweep. Empty input leaves everything unchanged.
        /// </summary>
        public override void PostPreviewFullSweep(IList<SweepSegmentInfo> segments)
        {
            //Add transition segments
            LODataAcqSegment LastSegment = null, FirstSegment = null;
            LODataAcqSegment Segment, NextSegment;
            SweepSegmentInfo Sweep = new SweepSegmentInfo();
            LODataAcqSegment[] TransitionSegments;

            for (int SweepIndex = 0; SweepIndex < segments.Count; SweepIndex++)
            {
                Sweep = segments[SweepIndex];

                for (int SegIndex = 0; SegIndex < Sweep.LOSegments.Count; SegIndex++)
                {
                    Segment = (LODataAcqSegment)Sweep.LOSegments[SegIndex];
                    if (FirstSegment == null)
                        FirstSegment = Segment;
                    // Transition and other segment types are skipped, which also keeps the loop
                    // from processing segments it has just inserted.
                    if (Segment.SegmentType == SegmentType.DataAcq && !Segment.TGState)
                    {
                        //Add transition segment to end of sweep
                        if (Sweep.LOSegments.Count - 1 == SegIndex)
                        {
                            //End of sweep
                            if (SweepIndex == segments.Count - 1)
                            {
                                LastSegment = Segment;
                                continue;
                            }
                            // At the end of any sweep but the last, the transition leads to the
                            // next sweep's first segment and is inserted at the end of the current
                            // sweep.
                            NextSegment = (LODataAcqSegment)segments[SweepIndex + 1].LOSegments[0];
                        }
                        else
                        {
                            //Middle of sweep
                            NextSegment = (LODataAcqSegment)Sweep.LOSegments[SegIndex + 1];
                        }

                        LastSegment = NextSegment;

                        // Calculate and add any transition segments
                        TransitionSegments = CalcTransitionSegments(Segment, NextSegment);
                        foreach (LODataAcqSegment TransitionSegment in TransitionSegments)
                        {
                            // SegIndex += 1 both sets the insert position just after the current
                            // segment and advances the loop past the inserted segment. Example: a
                            // segment at index 2 with one transition puts the transition at 3, and
                            // the loop resumes at 4.
                            Sweep.LOSegments.Insert(SegIndex += 1, TransitionSegment);
                        }
                    }
                }

            }

            //Add transition from last back to first segment if not a band 0->0 sweep
            if (FirstSegment != null && LastSegment != null)
            {
                // When the first and last segments differ, transitions from the last back to the
                // first are appended to the final sweep.
                if (FirstSegment != LastSegment)
                {
                    TransitionSegments = CalcTransitionSegments(LastSegment, FirstSegment);
                    foreach (LODataAcqSegment TransitionSegment in TransitionSegments)
                    {
                        Sweep.LOSegments.Insert(Sweep.LOSegments.Count, TransitionSegment);
                    }
                }
                else if (FirstSegment.LOMode != LOMode.Tune)
                {
                    /* A zero span sweep should not sweep to a new LO frequency,
                     * but if the zero span is close to an LO band boundary it can cause a massive unlock
                     * Take anything with a >500Hz diff and make a transition */
                    if (Math.Abs(FirstSegment.Start.LOFreq - FirstSegment.Stop.LOFreq) > 500)
                    {
                        // A single non-Tune segment spanning more than 500 Hz gets one transition
                        // from its stop LO frequency back to its start. Apply is called on it, as
                        // CalcTransitionSegments does for the segments it builds.
                        Segment = FillTransitionSegment(FirstSegment.Stop.LOFreq, FirstSegment.Start.LOFreq, FirstSegment);
                        Segment.Apply();
                        Sweep.LOSegments.Insert(Sweep.LOSegments.Count, Segment);
                    }
                }
            }
        }

        /// <summary>
        /// Sweeps set up here allow the noise filter; Tune programs its single segment with the
        /// noise filter disallowed.
        /// </summary>
        public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {
            SetupFullSweep(segments, true);
        }


        /// <summary>
        /// Acts only when SSM is enabled. It clears the enable, run and reset controls, then leaves
        /// only the temperature-sensor interrupt armed (when the board is powered) and clears
        /// pending interrupts, so lock interrupts are not serviced while stopped. SyncIo then
        /// pushes the writes to the bus.
        /// </summary>
        public override void DisableSSM()
        {
            if ((ushort)m_DDSControl.ml_CtrlSSMEn.Value != 0)
            {
                m_DDSControl.ml_CtrlSSMEn.Set((byte)0);
                m_DDSControl.ml_CtrlSwpRun.Set((byte)0);
                m_DDSControl.ml_CtrlSwpRst.Set((byte)0);

                InterruptEnableMask = (ushort)(m_GriffinPoweredOn ? LOInterrupts.DBTempSensorError : 0);
                InterruptClear = 0;

                if (m_BusCtrl != null)
                    m_BusCtrl.SyncIo();
            }
        }

        /// <summary>
        /// Enables SSM for entire ram sweep; Should only be called after entire sweep has been programmed
        /// </summary>
        public override void EnableSSM()
        {
            // Pending interrupts are cleared before the lock interrupts are armed, so a stale lock
            // error does not fire at once. Reset is asserted before the enable. The branch does
            // nothing when SSM is already on.
            if ((ushort)m_DDSControl.ml_CtrlSSMEn.Value == 0)
            {
                InterruptClear = 0;
                InterruptEnableMask = (ushort)(LOInterrupts.SSMIntrps | (m_GriffinPoweredOn ? LOInterrupts.DBTempSensorError : 0));
                m_DDSControl.ml_CtrlSwpRst.Set((byte)1);
                m_DDSControl.ml_CtrlSSMEn.Set((byte)1);

                if (m_BusCtrl != null)
                    m_BusCtrl.SyncIo();
            }
        }

        /// <summary>
        /// When StartCounterNeedsReset is set, SSM is stopped and the segment start count is set to
        /// 0 and loaded with strobe 2, the same pair ProgramLOSegmentRAM uses. Otherwise, for pages
        /// of at most two segments, it counts data-acquisition segments that are neither Tune nor
        /// zero span. It issues strobe 512 when exactly one such segment exists or the hardware
        /// segment counter is not 0. Longer pages get no strobe.
        /// </summary>
        public override void ResetStartCounter()
        {
            if (StartCounterNeedsReset)
            {
                DisableSSM();
                ml_SegmentStartCount.Set((ushort)0);
                m_DDSControl.ml_Strobe.Set((ushort)2);
                if (m_BusCtrl != null)
                    m_BusCtrl.SyncIo();
            }
            else
            {
                int numNonZeroSpanSegs = 0;
                if (LOSegments.CurrentPage.Count <= 2)
                {
                    //Load and Parse LOSegments
                    for (int i = 0; i < LOSegments.CurrentPage.Count; i++)
                    {
                        LODataAcqSegment lo_segment = LOSegments.CurrentPage[i];

                        if ((lo_segment.SegmentType == SegmentType.DataAcq) && ((lo_segment.SweepMode & LOSweepMode.Tune) == 0) && ((lo_segment.SweepMode & LOSweepMode.ZeroSpan) == 0))
                        {
                            numNonZeroSpanSegs++;
                        }
                    }

                    ulong segCounter = ml_SegCntr.Value;

                    if (numNonZeroSpanSegs == 1 || segCounter != 0)
                    {
                        //Strobe each time if start breakpoint at STEP xxx and SSM is masked.
                        m_DDSControl.ml_Strobe.Set(512);
                    }
                }
            }
        }

        public override void SoftwareGateControlBackupStep()
        {
            
        }

        /// <summary>
        /// nBuckets plays no part; the sweep is set up in Stepped mode.
        /// </summary>
        public override void SetupSweep(double startFreq, double stopFreq, double sweepTime, int nBuckets)
        {
            Sweep(startFreq, stopFreq, sweepTime, LOMode.Stepped);
        }

        public override void Tune(double freq)
        {
            Tune(freq, LOMode.Stepped);
        }

        /// <summary>
        /// Uses an exact comparison, so repeating the current frequency writes nothing. Otherwise
        /// the new value goes to all five DDS frequency objects, and the select switch turns on
        /// above 4.9 GHz: on for 7.2e9 and off for 4.8e9.
        /// </summary>
        public override void SetRefFrequency(double refFreq)
        {
            if (refFreq != m_RefFreq)
            {
                m_RefFreq = refFreq;

                m_DDSSegStartFreq.RefFreq = refFreq;
                m_DDSSegStopFreq.RefFreq = refFreq;
                m_DDSSegPostStopFreq.RefFreq = refFreq;
                m_DDSSegStepFreq.RefFreq = refFreq;
                m_DDSSegIncrFreq.RefFreq = refFreq;

                bool selectBrickWall = (refFreq > 4.9e9);
                m_RefToLOSelect.SignalOn = selectBrickWall;
            }
        }

        /// <summary>
        /// Finds the pretune DAC codes that zero the loop integrator at 3800 and 8800 MHz, with up
        /// to five tries each, and fits a line through them. results[0] is 1 on success and -1 or
        /// -2 when the low or high point fails, in which case the method returns at once. It is -3
        /// when the fitted slope lies more than sm_SlopeDeviationLimit from the default, and the
        /// defaults are then restored. results[1] and results[2] hold the slope and offset in use,
        /// results[3] a derived figure, and results[4] stays 0.
        /// </summary>
        public override double[] AlignYTOPretuneDAC()
        {
            double[] results = new double[5];
            bool success = true;
            int i;
            int pdac1 = 0, pdac2 = 0;

            DisableSSM();

            // Calibrate main ADC - should really be done at power on
            m_MainADC.ADCVoffsetAlignment();

            Tune(YTOPretuneAlignFreqLow * 1e6);
            for (i = 0; i < 5; i++)
            {
                PhysicsTrace.Trace(TraceEventType.Information, "DDSSynthesizerRev0::AlignYTOPretuneDAC() - Align low Freq");
                success = ZeroIntegratorVoltage(YTOPretuneAlignFreqLow, ref pdac1);
                if (success)
                    break;
            }
            if (!success)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "DDSSynthesizerRev0::AlignYTOPretuneDAC() - Low Freq test failed");
                results[0] = -1;
                return results;
            }

            // Tune to 8800 MHz
            Tune(YTOPretuneAlignFreqHigh * 1e6);
            for (i = 0; i < 5; i++)
            {
                PhysicsTrace.Trace(TraceEventType.Information, "DDSSynthesizerRev0::AlignYTOPretuneDAC() - Align high Freq");
                success = ZeroIntegratorVoltage(YTOPretuneAlignFreqHigh, ref pdac2);
                if (success)
                    break;
            }
            if (!success)
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "DDSSynthesizerRev0::AlignYTOPretuneDAC() - High Freq test failed");
                results[0] = -2;
                return results;
            }

            // Calculate and verify slope and offset
            m_YTOPretuneSlope = (YTOPretuneAlignFreqHigh - YTOPretuneAlignFreqLow) / (pdac2 - pdac1);
            m_YTOPretuneOffset = YTOPretuneAlignFreqLow - (m_YTOPretuneSlope * pdac1);

            success = (Math.Abs(m_YTOPretuneSlope - sm_DefaultYTOPretuneSlope) <= sm_SlopeDeviationLimit);

            // Log/trace result
            if (!success || PhysicsTrace.TraceLevel.HasFlag((SourceLevels)8))
            {
                StringBuilder msg = new StringBuilder();
                msg.Append("DDSSynthesizerRev0::AlignYTOPretuneDAC(): Slope= ");
                msg.Append(m_YTOPretuneSlope);
                msg.Append(", Offset= ");
                msg.Append(m_YTOPretuneOffset);
                if (!success)
                {
                    msg.Append(".\n  FAIL. Using default slope and offset.");
                    m_YTOPretuneSlope = sm_DefaultYTOPretuneSlope;
                    m_YTOPretuneOffset = sm_DefaultYTOPretuneOffset;
                    results[0] = -3;
                }
                PhysicsTrace.Trace(TraceEventType.Critical, msg.ToString());
            }
            // A passing alignment is marked whether or not verbose tracing took the branch above.
            if (success)
            {
                results[0] = 1;
            }

            // Always updates results array because we want to keep the slope and offset, even if they are incorrect
            results[1] = m_YTOPretuneSlope;
            results[2] = m_YTOPretuneOffset;
            // 5000 divided by the code span scaled by 10 / 0x4000. With codes 3000 and 8000 this
            // is 5000 / 3.0518 = 1638.4.
            results[3] = 5000.0 / (10.0 * (pdac2 - pdac1) / 0x4000);

            return results;
        }

        /// <summary>
        /// Writes 23 to the segment start count, loads it with strobe 2 and expects the segment
        /// counter to read back 23. The outcome is stored as 1.0 or 0.0 in DDSInitInfos row 6. On
        /// failure it also writes -1 to row 1 of DDSFastPortSkewRegisterValues and to row 4 of
        /// DDSYTOPretuneCal. Each SetValue is followed by Update.
        /// </summary>
        private bool CheckSerialLinkBetweenMainAndJYN()
        {
            bool linkOk = false;
            BasicCalFile CalFile = AlignDataFactory.Instance.GetCalFile("DDSInitInfos") as BasicCalFile;
            ml_SegmentStartCount.Set((ushort)23);
            m_DDSControl.ml_Strobe.Set((ushort)2);
            if (ml_SegCntr.Value == 23)
            {
                CalFile.SetValue(6, 1.0, true);
                ((BaseCalFile)CalFile).Update();
                linkOk = true;
            }
            else
            {
                CalFile.SetValue(6, 0.0, true);
                ((BaseCalFile)CalFile).Update();

                CalFile = AlignDataFactory.Instance.GetCalFile("DDSFastPortSkewRegisterValues") as BasicCalFile;
                CalFile.SetValue(1, -1.0, true);
                ((BaseCalFile)CalFile).Update();

                CalFile = AlignDataFactory.Instance.GetCalFile("DDSYTOPretuneCal") as BasicCalFile;
                CalFile.SetValue(4, -1.0, true);
                ((BaseCalFile)CalFile).Update();
            }

            return (linkOk);
        }

        /// <summary>
        /// Thermal protection is off for the whole sequence and is re-enabled only on success. A
        /// board that is already powered is switched off for 0.5 s first. The board is then powered
        /// up and given 0.55 s, and its power status is polled every 100 µs for up to 1 s. A failed
        /// status or link check powers the board off again, logs unless the hardware is simulated,
        /// and returns with m_GriffinPoweredOn false and thermal protection still off.
        /// </summary>
        public override void InitGriffin()
        {
            DelayTimer t = new DelayTimer();
            int status;
            ml_MBCtrlDBThermProtectEn.Set(0u);

            // If griffin was powered on, cycle power first
            if (m_GriffinPoweredOn)
            {
                ml_MBCtrlDBPwrOn.Set(0u);     // Power down DB
                // The flag drops with the power. The mask write after it removes the
                // temperature-sensor interrupt, which a successful init re-arms at the end.
                m_GriffinPoweredOn = false;

                // delay to allow Griffin to power down
                InterruptEnableMask = (ushort)(m_InterruptMask & ~LOInterrupts.DBTempSensorError); // remove this signal from interrupt mask
                IoDelay(DBResetWait);
                ml_MBCtrlDBPwrOn.Set(1u);     // Power up DB
                IoDelay(0.55);
            }
            else
            {
                // Power up DB
                ml_MBCtrlDBPwrOn.Set(1u);

                // Allow time for LVDS to power up
                IoDelay(0.55);
            }
            // Wait for power status
            uint pwr_status = 0;
            // DelayTimer bounds the poll at 1 s; the loop exits as soon as the status is nonzero.
            t.SetDelay(1.0);
            do
            {
                IoDelay(PollWaitPeriod);
                ml_StatusDBPwrStatus.Get(ref pwr_status);
            } while ((pwr_status == 0) && (!t.DelayDone()));
            // Allow time for power rails and LVDS to settle
            SystemTimer.Tarry(DBPowerOnWait);

            if (pwr_status == 0)
            {
                if (!SimulatedHardware)
                {
                    ml_MBCtrlDBPwrOn.Set(0u);     // Power down DB

                    string errStr = ("InitGriffin() - LO DDS status: Power on failure");
                    PhysicsTrace.Trace(TraceEventType.Critical, errStr);
                    PhysicsTrace.PostToLog(EventLogEntryType.Error, errStr);
                }

                return;
            }


            //Check that the inputs and outputs are talking before proceeding any further, before doing anything
            if (false == CheckSerialLinkBetweenMainAndJYN())
            {
                if (!SimulatedHardware)
                {
                    ml_MBCtrlDBPwrOn.Set(0u);     // Power down DB

                    string errStr = ("InitGriffin() - LO DDS status: Serial Link failure");
                    PhysicsTrace.Trace(TraceEventType.Critical, errStr);
                    PhysicsTrace.PostToLog(EventLogEntryType.Error, errStr);
                }

                return;
            }

            // Set only after both checks pass. DisableSSM, EnableSSM and ProgramSegmentPage read
            // it to decide whether to keep the temperature interrupt armed.
            m_GriffinPoweredOn = true;

            m_DDSControl.PowerUp();

            // Reset Griffin
            m_DDSControl.ResetGriffin();

            WriteGriffin(99, 0x0000);
            WriteGriffin(104, 0x98E8);
            WriteGriffin(105, 0x0000);
            WriteGriffin(101, 0x0018);
            WriteGriffin(64, 0x0004);
            m_DDSControl.ml_Strobe.Set((ushort)256);
            WriteGriffin(64, 0x2000);

            // Repeats the configuration block until the low 13 status bits read 0, for at most six
            // passes. Every status read is collected and traced at Error level, even when the
            // first pass succeeds.
            int attempt = 0;
            StringBuilder statusMsg = new StringBuilder();
            statusMsg.Append("Init Griffin status = ");
            do
            {
                WriteGriffin(64, 0x1000);
                WriteGriffin(64, 0x4000);
                WriteGriffin(61, 0x0001);
                WriteGriffin(72, 0x3FFFF);
                WriteGriffin(73, 0x003F);
                WriteGriffin(74, 0x3FFFF);
                WriteGriffin(75, 0x003F);
                WriteGriffin(17, 0x20600);
                WriteGriffin(49, 0x20600);
                WriteGriffin(63, 0x0001);
                WriteGriffin(17, 0x0000);
                WriteGriffin(49, 0x0000);
                WriteGriffin(16, 0x7FFF);
                WriteGriffin(7, 0xD555);

                status = ReadGriffinStatusReg() & 0x1FFF;
                statusMsg.AppendFormat("0x{0:x}, ", status);
                attempt++;
            } while (status != 0 && attempt <= 5);
            PhysicsTrace.Trace(TraceEventType.Error, statusMsg.ToString());

            WriteGriffin(70, 0x0002);
            WriteGriffin(87, 0x00EF);
            WriteGriffin(97, 0x0007);
            WriteGriffin(96, 0x1BF0);
            WriteGriffin(95, 0x0000);
            WriteGriffin(94, 0xEFFF);
            WriteGriffin(93, 0x3FFFF);
            WriteGriffin(92, 0x3FFFF);
            WriteGriffin(91, 0x3FFFF);
            WriteGriffin(90, 0x3FFFF);
            WriteGriffin(89, 0x3FFFF);
            WriteGriffin(88, 0x3FFFF);

            // configure Griffin FastPort.
            InitGriffinFastPort();
            // Set after training, so the next InitGriffinFastPort call, for example from
            // RecoverGriffin, returns the skew registers from this training without training
            // again.
            m_SkewTrainingDoneDuringInit = true;

            // Initialize Griffin dither state
            SetGriffinDither(sm_InitDitherState);
            SetGriffinDEMPermute(sm_InitDEMPermuteState);

            // Initialize variable gate DAC and ADCs
            m_DDSControl.InitADCADS1258();
            m_DDSControl.InitTempSensorADT7461();

            // m_GriffinPoweredOn is always true here, because both failure paths returned earlier.
            // Clearing first keeps a stale temperature event from firing as soon as the bit is
            // armed.
            if (m_GriffinPoweredOn)
            {
                // Enable temperature sensor interrupts
                InterruptClear = LOInterrupts.DBTempSensorError;
                InterruptEnableMask = (ushort)(m_InterruptMask | LOInterrupts.DBTempSensorError);
            }

            ml_MBCtrlDBThermProtectEn.Set(1u);

            m_DDSControl.ml_CtrlDebugSelect.Set((ushort)7);
        }


        /// <summary>
        /// Repeats part of InitGriffin's register setup without cycling power, then reruns
        /// fast-port setup. If the flag set by InitGriffin is still set, that call only reads the
        /// skew registers back.
        /// </summary>
        public override void RecoverGriffin()
        {
            WriteGriffin(101, 0x0014);
            WriteGriffin(101, 0x0018);

            WriteGriffin(64, 0x0004);

            m_DDSControl.ml_Strobe.Set((ushort)256);

            SystemTimer.Tarry(0.001);

            WriteGriffin(64, 0x2000);

            InitGriffinFastPort();
        }

        /// <summary>
        /// Returns 27 values: entries 0 to 23 are the signed skew settings from registers 62 to 73,
        /// 24 is the InMark delay, 25 is the DataInClk delay, and 26 is a flag (1 for success, 0
        /// for failure). Right after InitGriffin it only reads the registers and reports success.
        /// Otherwise training runs, and it retries with the next initial delay from WhitCountVal
        /// while any of entries 0 to 24 is at or below -92 or above 91, for at most six passes.
        /// </summary>
        public override int[] InitGriffinFastPort()
        {
            int[] SkewRegVals = new int[27];

            if (m_SkewTrainingDoneDuringInit)
            {
                m_SkewTrainingDoneDuringInit = false;
                ReadGriffinSkewReg(SkewRegVals);
                SkewRegVals[26] = 1;
                return SkewRegVals;
            }

            bool SkewTestOk;
            int Retry = 0, Timeout = 0;
            int StatReg;
            // Initial delays tried in order after each failed pass. Each is written to register 98
            // as (value << 8) + 0x78, so 0x3a gives 0x3A78, followed by a write of 0x10000.
            int[] WhitCountVal = new int[6] { 0x003a, 0x0026, 0x0044, 0x001c, 0x004e, 0x0012 };

            // Reset Skew Training and Assert Fast Port trim.
            WriteGriffin(65, 0x110);
            WriteGriffin(98, 0x3078);
            WriteGriffin(98, 0x10000);

            do
            {
                StringBuilder buf = new StringBuilder();

                // Initiate Skew Training
                m_DDSControl.ml_CtrlSkewTrainingEn.Set((ushort)1);
                WriteGriffin(64, 0x80);
                IoDelay(SkewTrainingWait);

                // Wait for skew training done
                do
                {
                    StatReg = ReadGriffinStatusReg();
                    StatReg = StatReg & 0x80;
                    // Timeout counts across both waits and all passes; once it reaches 3, each
                    // later wait reads the status only once.
                    Timeout++;
                } while (StatReg == 0 && Timeout < 3);

                if (StatReg == 0)
                    PhysicsTrace.Trace(TraceEventType.Critical, "DDSSynthesizerRev0::InitGriffinFastPort() - Skew Training Done bit not set");
                                
                m_DDSControl.ml_CtrlSkewTrainingEn.Set((ushort)0);

                m_DDSControl.ml_CtrlGriffinFIFOClr.Set((ushort)1);
                IoDelay(SkewTrainingWait);
                m_DDSControl.ml_CtrlGriffinFIFOClr.Set((ushort)0);
                m_DDSControl.ml_CtrlBondingTrainingEn.Set((ushort)1);
                WriteGriffin(64, 0x200);

                do
                {
                    StatReg = ReadGriffinStatusReg();
                    StatReg = StatReg & 0x100;
                    Timeout++;
                } while (StatReg == 0 && Timeout < 3);

                if (StatReg == 0)
                    PhysicsTrace.Trace(TraceEventType.Critical, "DDSSynthesizerRev0::InitGriffinFastPort() - Bonding Training Done bit not set");
                                
                m_DDSControl.ml_CtrlBondingTrainingEn.Set((ushort)0);
                
                // SkewTestOk turns true when a value is out of range, and that is what triggers a
                // retry.
                SkewTestOk = false;
                ReadGriffinSkewReg(SkewRegVals);

                //Report results
                buf.AppendFormat("SkewTraining Try {0} results: ", Retry);
                // The scan stops at the first out-of-range value, so the traced list may end
                // early.
                for (int i = 0; i < 24; i++)
                {
                    buf.AppendFormat("{0}, ", SkewRegVals[i]);
                    if ((SkewRegVals[i] <= -92) || (SkewRegVals[i] > 91))
                    {
                        SkewTestOk = true;
                        break;
                    }
                }
                buf.AppendFormat("InMark delay= {0}, ", SkewRegVals[24]);
                if ((SkewRegVals[24] <= -92) || (SkewRegVals[24] > 91))
                    SkewTestOk = true;
                buf.AppendFormat("InDataClk delay= {0}", SkewRegVals[25]);

                PhysicsTrace.Trace(TraceEventType.Error, buf.ToString());

                //If we got headbound shift the fastport (initial delay setting) and retry
                if (SkewTestOk)
                {
                    int NewVal = WhitCountVal[Retry];

                    WriteGriffin(98, (NewVal << 8) + 0x78);
                    WriteGriffin(98, 0x10000);
                    
                    PhysicsTrace.Trace(TraceEventType.Critical, buf.ToString());
                    PhysicsTrace.Trace(TraceEventType.Critical, String.Format("DDSSynthesizerRev0::InitGriffinFastPort() - Skew training error. Repeat with new initial delay value. Next delay value:{0}", NewVal));
                    Retry++;
                }
            } while (SkewTestOk && Retry < 6);

            // De-assert Fast port trim.
            WriteGriffin(65, 0x112);


            // SkewTestOk still true means every pass, including the sixth, had an out-of-range
            // value.
            if (SkewTestOk)
            {
                SkewRegVals[26] = 0;
                PhysicsTrace.Trace(TraceEventType.Critical, "DDSSynthesizerRev0::InitGriffinFastPort() - Skew training fail with multiple initial delay values.");
            }
            else
            {
                SkewRegVals[26] = 1;
                PhysicsTrace.Trace(TraceEventType.Information, "DDSSynthesizerRev0::InitGriffinFastPort() - Skew training suceessful. Fast Port 0 enabled.");
            }
            return SkewRegVals;
        }

        /// <summary>
        /// onOff 1 selects the dither-on writes and any other value selects the off writes. Both
        /// end with the same register 49, 63, 49 sequence.
        /// </summary>
        public override void SetGriffinDither(int onOff)
        {
            if (onOff == 1)
            {
                WriteGriffin(66, 0x3);
                WriteGriffin(67, 0x3366);
                WriteGriffin(68, 0x99);
                WriteGriffin(69, 0x89);
                WriteGriffin(70, 0x5);
                WriteGriffin(87, 0xCC);

                WriteGriffin(39, 0x20000);
                WriteGriffin(33, 0x1000);
                WriteGriffin(49, 0x200);
                WriteGriffin(63, 0x1);
                WriteGriffin(49, 0x0);
            }
            else
            {
                WriteGriffin(69, 0x0);
                WriteGriffin(87, 0xEF);

                WriteGriffin(49, 0x200);
                WriteGriffin(63, 0x1);
                WriteGriffin(49, 0x0);
            }
        }

        /// <summary>
        /// 0 writes 0x8 to register 80; any other value writes 0.
        /// </summary>
        public override void SetGriffinDEMPermute(int onOff)
        {
            if (onOff == 0)
            {
                WriteGriffin(80, 0x8);
            }
            else
            {
                WriteGriffin(80, 0x0);
            }
        }

        /// <summary>
        /// Both cal-file overrides do nothing in this class.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
        }

        /// <summary>
        /// Builds one zero-span sweep (start = stop = freq, 1 ms) and takes it through the same
        /// preview, transition, programming and SSM-enable steps as a full sweep, with the noise
        /// filter disallowed. Gate, band-lock and TG state are reset first so that earlier settings
        /// do not carry into this segment.
        /// </summary>
        public override void Tune(double freq, Agilent.Physics.LOMode loMode)
        {
            BandLock = -1;
            LOBandLock = -1;
            GateMethod = GateMethod.None;
            GateType = GateType.Auto;
            TGState = false;
            RFPreselStepMode = false;

            SweepSegmentInfo sweep = new SweepSegmentInfo();
            sweep.StartFreq = sweep.StopFreq = freq;
            sweep.SweepTime = 0.001;
            sweep.LOMode = loMode;

            // Picks the first band break whose inclusive range contains freq and throws if none
            // does. With no band breaks at all, the loop body never runs and N stays 0.
            int N;
            for (N = 0; N < BandBreaks.Count; )
            {
                BandBreakInfo bandInfo = BandBreaks[N];
                if (bandInfo.Start <= freq && bandInfo.Stop >= freq)
                    break;
                if (BandBreaks.Count == ++N)
                    throw new Exception("DDSSynthesizerRev1::Tune()");
            }
            sweep.BandBreakIndex = N;

            List<SweepSegmentInfo> sweeps = new List<SweepSegmentInfo>();
            sweeps.Add(sweep);

            PreviewFullSweep(sweeps);

            SweepSegmentInfo[] sweepSegments = new SweepSegmentInfo[1];
            sweepSegments = sweeps.ToArray();

            PostPreviewFullSweep(sweepSegments);

            SetupFullSweep(sweepSegments, false);

            InitNewSweep(sweepSegments[0]);

            EnableSSM();
        }

        /// <summary>
        /// Restricts the sweep to one LO band: the capability interval [freq[X], freq[X+1]) that
        /// contains startFreq, with stopFreq clipped to its upper edge. With no match, BandIndex
        /// stays -1 and stop is not clipped. Two sweeps are queued: the requested one and a return
        /// sweep from stop back to start at one tenth of the sweep time, for example 100 ms forward
        /// and 10 ms back.
        /// </summary>
        public override void Sweep(double startFreq, double stopFreq, double sweepTime, LOMode loMode)
        {
            // Description: Setup the reference generationg and main LO to sweep through the 
            // specified band. (Assumes a narrowband reference and first IF of 160 MHz.) 
            List<SweepSegmentInfo> sweeps = new List<SweepSegmentInfo>();

            SpecifyLOFreqs = true;

            // Calculate the intersections of the selected analyzer frequency span with the required LO frequency ranges and program sweeps accordingly
            IList<CapabilityItem> LOCapabilitiesList;
            SweepSegmentInfo sweep;
            int BandIndex = -1;

            LOCapabilitiesList = CalculateCapability(loMode, PreAmpMode.Off);

            // Find LO band, clip stop to not cross band boundary, only 1 LO band per sweep
            for (int X = 0; X < LOCapabilitiesList.Count - 1; X++)
            {
                double bandLo = LOCapabilitiesList[X].Frequency, bandHi = LOCapabilitiesList[X + 1].Frequency;
                if (startFreq >= bandLo && startFreq < bandHi)
                {
                    // We found the LO band
                    BandIndex = X;

                    // Clip stop to not cross band boundary
                    if (stopFreq > bandHi)
                        stopFreq = bandHi;
                    break;
                }
            }

            // Create first sweep segment
            sweep = new SweepSegmentInfo();
            sweep.RequestedStartFreq = startFreq;
            sweep.StartFreq = startFreq;
            sweep.RequestedStopFreq = stopFreq;
            sweep.StopFreq = stopFreq;
            sweep.SweepTime = sweepTime;
            sweep.LOMode = loMode;
            sweep.BandBreakIndex = BandIndex;
            sweeps.Add(sweep);

            // Create wrap around segment
            sweep = new SweepSegmentInfo();
            sweep.RequestedStartFreq = stopFreq;
            sweep.StartFreq = stopFreq;
            sweep.RequestedStopFreq = startFreq;
            sweep.StopFreq = startFreq;
            sweep.SweepTime = sweepTime / 10.0;
            sweep.LOMode = loMode;
            sweep.BandBreakIndex = BandIndex;
            sweeps.Add(sweep);

            // Preview and pass to rev specific sweep code
            PreviewFullSweep(sweeps);
            SweepSegmentInfo[] sweepSegments = sweeps.ToArray();
            InitializeFullSweep(sweepSegments);

            EnableSSM();
        }

        /// <summary>
        /// Zero or negative waits do nothing. With a bus controller the wait goes through its
        /// IoWait; otherwise it blocks on SystemTimer.Tarry.
        /// </summary>
        protected void IoDelay(double seconds)
        {
            if (seconds > 0.0)
            {
                if (m_BusCtrl != null)
                    m_BusCtrl.IoWait(seconds);
                else
                    SystemTimer.Tarry(seconds);
            }
        }

        /// <summary>
        /// Runs on the bus SRQ event and does nothing unless a mask is set and SRQ is pending. The
        /// SRQ enable is written 0 first, and each mask write below sets bit 0 again whenever any
        /// interrupt stays armed. Only the highest-priority masked cause is handled per call, in
        /// the order LockError, Relock, AutoLockFailed, AutoLockRelock, DBTempSensorError.
        /// </summary>
        private void StatusInterrupt(Object obj, EventArgs ev)
        {
            if (m_InterruptMask != 0 && SRQStatus != 0)
            {
                ml_SRQEnable.Set((ushort)0);

                ushort status = InterruptStatus;
                ushort intVal = (ushort)(status & m_InterruptMask);

                StringBuilder errorString = new StringBuilder();

                if ((intVal & LOInterrupts.LockError) != 0)
                {
                    ReportUnlock();

                    InterruptClear = LOInterrupts.LockError;
                    // The mask swaps LockError for Relock so that the next interrupt reports the
                    // relock; for example, 0x0814 becomes 0x0812. The Relock branch swaps back,
                    // and the AutoLock pair works the same way.
                    InterruptEnableMask = (ushort)((m_InterruptMask & ~LOInterrupts.LockError) | LOInterrupts.Relock);

                    try
                    {
                        // The log entry holds the time, the segment counter and the page size,
                        // followed by a dump of every segment. Any exception while building it
                        // writes a short note instead.
                        ulong x = ml_SegCntr.Value;
                        DateTime y = DateTime.Now;
                        errorString.AppendFormat("{2}: Sweep Unlock, segCounter= {0} of {1}\r\n", x, m_LOSegments.CurrentPage.Count, y);
                        File.AppendAllText("C:\\temp\\UnlockLog.txt", errorString.ToString());
                        DumpLOSegments();
                    }
                    catch
                    {
                        File.AppendAllText("C:\\temp\\UnlockLog.txt", "AppendFormat error in Sweep Unlock\r\n");
                    }
                }
                else if ((intVal & LOInterrupts.Relock) != 0)
                {
                    ReportClearUnlock();

                    InterruptClear = LOInterrupts.Relock;
                    InterruptEnableMask = (ushort)((m_InterruptMask & ~LOInterrupts.Relock) | LOInterrupts.LockError);
                }
                else if ((intVal & LOInterrupts.AutoLockFailed) != 0) 
                {
                    ReportUnlock();

                    InterruptClear = LOInterrupts.AutoLockFailed;
                    InterruptEnableMask = (ushort)((m_InterruptMask & ~LOInterrupts.AutoLockFailed) | LOInterrupts.AutoLockRelock);

                    try
                    {
                        ulong x = ml_SegCntr.Value;
                        DateTime y = DateTime.Now;
                        errorString.AppendFormat("{2}: AutoLock failed, segCounter= {0} of {1}\r\n", x, m_LOSegments.CurrentPage.Count, y);
                        File.AppendAllText("C:\\temp\\UnlockLog.txt", errorString.ToString());
                        DumpLOSegments();
                    }
                    catch
                    {
                        File.AppendAllText("C:\\temp\\UnlockLog.txt", "AppendFormat error in Autolock failure\r\n");
                    }
                }
                else if ((intVal & LOInterrupts.AutoLockRelock) != 0)
                {
                    ReportClearUnlock();

                    InterruptClear = LOInterrupts.AutoLockRelock;
                    InterruptEnableMask = (ushort)((m_InterruptMask & ~LOInterrupts.AutoLockRelock) | LOInterrupts.AutoLockFailed);
                }
                else if ((intVal & LOInterrupts.DBTempSensorError) != 0)
                {
                    // The board is powered off on every temperature event, but the settings are
                    // traced and logged only the first time, while m_GriffinPoweredOn is still
                    // true. The bit then stays out of the mask until InitGriffin re-arms it.
                    ml_MBCtrlDBPwrOn.Set(0u);     // Power down DB

                    if (m_GriffinPoweredOn)
                    {
                        m_GriffinPoweredOn = false;

                        int[] returnVals = m_DDSControl.GetTemperatureSettings();
                        StringBuilder message = new StringBuilder();
                        message.Append("LO DB temperature limit exceeded. LO DDS DAC shut down.\n");
                        message.AppendFormat("LocalHighTemp = {0}; LocalHithTHERM = {1}; ExtHighTemp = {2};",
                                             returnVals[0], returnVals[1], returnVals[2]);
                        message.AppendFormat(" ExtHighTHERM = {0}; THERMHysteresis = {1}",
                                             returnVals[3], returnVals[4]);
                        PhysicsTrace.Trace(TraceEventType.Critical, message.ToString());
                        PhysicsTrace.PostToLog(EventLogEntryType.Error, message.ToString());
                        
                    }

                    InterruptClear = LOInterrupts.DBTempSensorError;
                    InterruptEnableMask = (ushort)(m_InterruptMask & ~LOInterrupts.DBTempSensorError);
                }
                else
                {
                    StringBuilder errStr = new StringBuilder();
                    errStr.AppendFormat("DDSSynthesizerRev0 -- Unanticipated interrupt: Status= 0x{0:x}, Mask= 0x{1:x}", status, m_InterruptMask);
                    PhysicsTrace.Trace(TraceEventType.Critical, errStr.ToString());
                    // Unsupported bits are cleared and the mask is reduced to supported bits. If
                    // intVal holds no unsupported bits, the value written is 0, and the
                    // InterruptClear setter then clears every pending bit.
                    InterruptClear = (ushort)(intVal & ~LOInterrupts.SupportedInterrupts);
                    InterruptEnableMask = (ushort)(m_InterruptMask & LOInterrupts.SupportedInterrupts);
                }
            }
        }

        /// <summary>
        /// Replaces the segment table with one built from the given sweeps, traces every segment
        /// when tracing is at Information or Verbose, selects the page holding the first sweep and
        /// programs it. A zero-span segment is traced with its start LO frequency as both start and
        /// stop.
        /// </summary>
        private void SetupFullSweep(IList<SweepSegmentInfo> segments, bool noiseFilterOK)
        {
            LOSegmentTable newTable = new LOSegmentTable(segments);
            newTable.NoiseFilterOK = noiseFilterOK;
            m_LOSegments = newTable;
            if (PhysicsTrace.TraceLevel.HasFlag((SourceLevels)8))
            {
                PhysicsTrace.Trace(TraceEventType.Critical, "Start,Stop,SweepTime,LOHarmonic");
                for (int cntr = 0; cntr < LOSegments.NumPages; cntr++)
                {
                    foreach (LODataAcqSegment segment in LOSegments.GetPage(cntr))
                    {
                        StringBuilder msg = new StringBuilder();
                        msg.Append(String.Format("LO: {0:E15}", segment.Start.LOFreq));
                        msg.Append(", ");
                        msg.Append(String.Format("{0:E15}", ((segment.SweepMode & LOSweepMode.ZeroSpan) != 0) ? segment.Start.LOFreq : segment.Stop.LOFreq));
                        msg.Append(", ");
                        msg.Append(String.Format("{0:E15}", segment.SweepTime));
                        msg.Append(", ");
                        msg.Append(segment.LOHarmonic);
                        PhysicsTrace.Trace(TraceEventType.Critical, msg.ToString());
                    }
                }
            }
            m_LOSegments.SetCurrentPage(segments[0]);
            ProgramSegmentPage();
        }

        /// <summary>
        /// Loads the current page into segment RAM and waits for auto lock, up to MaxLoLockAttemtps
        /// (6) times. Interrupts are masked and cleared first so loading does not raise lock
        /// errors. On success the unlock state is cleared, the reference loop bandwidth is chosen
        /// and its settle time is queued in ms. On failure the first segment is logged and, unless
        /// SuppressUnlockReporting is set, an exception is thrown.
        /// </summary>
        protected override void ProgramSegmentPage()
        {
            bool NoiseFilterOK;
            bool succeeded = false;
            int i;

            m_LOSegments.SetLoadedPage();

            InterruptEnableMask = (ushort)(m_GriffinPoweredOn ? LOInterrupts.DBTempSensorError : 0); // Mask all interrupts as we load the RAM

            InterruptClear = 0;       // Clear all interrupts

            m_LOSegments = LOSegments;

            for (i = 0; i < MiscLOControlConsts.MaxLoLockAttemtps; i++)
            {
                // The PLL short is written 0 and then 1 at the start of every attempt.
                ml_MBCtrlPLLShort.Set(0u);
                ml_MBCtrlPLLShort.Set(1u);
                if (m_BusCtrl != null)
                    m_BusCtrl.EnableBufferQueue();
                // Bus writes are buffered while the RAM loads. The finally block turns buffering
                // off even if programming throws.
                try
                {
                    NoiseFilterOK = ProgramLOSegmentRAM(LOSegments, LOSegments.NoiseFilterOK);
                }
                finally
                {
                    if (m_BusCtrl != null)
                        m_BusCtrl.DisableBufferQueue();
                }

                m_DDSControl.ml_Strobe.Set((ushort)8);
                m_DDSControl.ml_Strobe.Set((ushort)2);
                m_DDSControl.ml_Strobe.Set((ushort)1);

                // From the second attempt on, the wait grows by 5 ms per attempt (attempt index 2
                // waits 10 ms), unless sm_DefeatShortDelay is set.
                if (i > 0 && DDSSynthesizer.sm_DefeatShortDelay == 0)
                    IoDelay(((double)i) * LoopShortReleaseWait);

                // The short is released here only when ProgramLOSegmentRAM returned false and the
                // low byte of the FPGA version is below 50. ProgramLOSegmentRAM returns true only
                // when no segment used Stepped, Wide_NarrowNarrow, Narrow or Wide_Narrow mode.
                if (!NoiseFilterOK && (FPGAVersion & 0xFF) < 50)
                    ml_MBCtrlPLLShort.Set(0u);

                // The trigger is raised, WaitForLock polls for auto-lock done, and the trigger is
                // dropped before the result is checked.
                ml_MBCtrlAutoLockTrigger.Set(1u);
                succeeded = WaitForLock();
                ml_MBCtrlAutoLockTrigger.Set(0u);

                if (succeeded)
                    break;
            }

            if (succeeded)
            {
                ReportClearUnlock();
                SetRef2400MHzLBW(LOSegments);
                // sm_Ref2400MHzLBWSettleTime is in seconds; for example, 0.02 queues 20 ms.
                HadsHardwareSettling.Instance.QueueSettlingTimemSec((UInt32)(sm_Ref2400MHzLBWSettleTime * 1000));
            }
            else
            {   // First segment never locked. This is non-recoverable.
                ReportUnlock();
                StringBuilder errorString = new StringBuilder();
                try
                {
                    DateTime t = DateTime.Now;
                    errorString.AppendFormat("{5}: Auto lock to segment start freq failed, RFFreq= {0:F6} MHz, DDSFreq= {1}, LOMode= {2}, BandLock= {3}, #Segs= {4}\r\n",
                                            LOSegments.GetPage(0)[0].Start.Freq / 1.0e6, ((DDSSynthLOFreqInfo)LOSegments.GetPage(0)[0].Start).DDSFreq,
                                            LOSegments.GetPage(0)[0].LOMode, BandLock, m_LOSegments.CurrentPage.Count, t);
                    File.AppendAllText("C:\\temp\\UnlockLog.txt", errorString.ToString());
                    DumpLOSegments();
                }
                catch
                {
                    File.AppendAllText("C:\\temp\\UnlockLog.txt", "AppendFormat error during auto lock to first segment start frequency\r\n");
                }


                // During Init unlock reporting is suppressed, so this failure is only logged.
                if (!SuppressUnlockReporting)
                    throw new Exception("LO Unlock");
            }
        }

        /// <summary>
        /// Returns an empty array or one transition segment. A Narrow next segment always gets one.
        /// Otherwise no transition is made when either segment is Tune, when the LO gap exceeds 1
        /// GHz, or when the LO frequency and band are unchanged. Example: a stop at 5.000 GHz and a
        /// next start at 5.002 GHz, both Stepped, give one transition from 5.000 to 5.002 GHz.
        /// </summary>
        private LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
        {
            ArrayList segments = new ArrayList();
            if (nextLoSegment.LOMode != LOMode.Narrow)
            {
                if ((loSegment.LOMode == LOMode.Tune) || (nextLoSegment.LOMode == LOMode.Tune))
                    return (LODataAcqSegment[])segments.ToArray(typeof(LODataAcqSegment));
                if (Math.Abs(loSegment.Stop.LOFreq - nextLoSegment.Start.LOFreq) > 1e9)
                    return (LODataAcqSegment[])segments.ToArray(typeof(LODataAcqSegment));

                // No transition segments needed when LO freqs the same and same ref driver state
                if ((loSegment.Stop.LOFreq == nextLoSegment.Start.LOFreq) && (loSegment.LOBand == nextLoSegment.LOBand))
                    return (LODataAcqSegment[])segments.ToArray(typeof(LODataAcqSegment));
            }

            //add a transition segment
            LODataAcqSegment ts = FillTransitionSegment(loSegment.Stop.LOFreq, nextLoSegment.Start.LOFreq, nextLoSegment);
            ts.Apply();

            segments.Add(ts);

            return (LODataAcqSegment[])segments.ToArray(typeof(LODataAcqSegment));
        }

        /// <summary>
        /// Clones the destination segment and turns the clone into a transition: Auto sync, no
        /// LO-ready or error signalling, manual reference select, Wide_Narrow mode at the maximum
        /// wide sweep rate, and zero delays. DataAcqSweepTime is forced to YTOwait only when start
        /// and stop are equal; otherwise the clone keeps its value.
        /// </summary>
        private LODataAcqSegment FillTransitionSegment(double startLOFreq, double stopLOFreq, LODataAcqSegment fromLOSegment)
        {
            LODataAcqSegment TransitionRecord = (LODataAcqSegment)fromLOSegment.Clone();
            TransitionRecord.SegmentType = SegmentType.Transition;
            TransitionRecord.Sync = HADS.Sync.Auto;
            TransitionRecord.LOReadyEnable = false;


            //give the first segment a 1.5ms settle time, starting on it's first stop frequency
            TransitionRecord.Start.LOFreq = startLOFreq;
            TransitionRecord.Stop.LOFreq = stopLOFreq;
            TransitionRecord.LOMode = LOMode.Wide_Narrow;
            TransitionRecord.SweepRate = sm_MaxSweepRate_WBPLLW;
            TransitionRecord.MaximumSweepRate = sm_MaxSweepRate_WBPLLW;
            if (startLOFreq == stopLOFreq)
                TransitionRecord.DataAcqSweepTime = YTOwait;
            TransitionRecord.LOSegmentErrorMode = LOSegmentErrorMode.None;
            TransitionRecord.ConfigureRefSelect = ConfigureRefSelect.Manual;
            TransitionRecord.ExtendLOReady = false;
            TransitionRecord.PostSweepDelay = 0;
            TransitionRecord.SweepDelay = 0;
            TransitionRecord.SkipIntSwpCount = 0;
            TransitionRecord.PostSweepTime = 0;
            return TransitionRecord;
        }

        /// <summary>
        /// Packs the data above the 7-bit address: addr 64 with data 0x8 gives (0x8 &lt;&lt; 7) +
        /// 64 = 0x440. The shift is done on int; the largest data used, 0x3FFFF, gives 0x1FFFF80
        /// plus the address.
        /// </summary>
        public void WriteGriffin(int addr, int data)
        {
            uint latchValue = (uint)(data << MiscLOControlConsts.GriffinRegAddrBits) + (uint)(addr);
            ml_GriffinWrite.Set(latchValue);
        }

        /// <summary>
        /// The address latch must be written before the data latch is read.
        /// </summary>
        public int ReadGriffin(int addr)
        {
            int DataIn = 0;

            ml_GriffinReadAddr.Set((byte)addr);
            ml_GriffinRead.Get(ref DataIn);
            return DataIn;
        }

        /// <summary>
        /// Read griffin status register.
        /// </summary>
        public override int ReadGriffinStatusReg()
        {
            int DataIn = 0;

            // A write of 0x8 to register 64 precedes every status read, including the polls in
            // InitGriffin and InitGriffinFastPort.
            WriteGriffin(64, 0x8);
            ml_GriffinStatus.Get(ref DataIn);

            return DataIn;
        }
        /// <summary>
        /// Requests the skew registers, waits SkewReadWait, then reads registers 62 to 73, each
        /// holding two 8-bit values at bits 0 to 7 and bits 9 to 16. Values above 128 become
        /// negative by subtracting 256: 0xF0 (240) becomes -16, while 128 stays 128. Entry 24, from
        /// register 77, is converted the same way; entry 25, from register 60, stays unsigned. The
        /// array needs at least 26 entries.
        /// </summary>
        private void ReadGriffinSkewReg(int[] skewRegVals)
        {
            int regVal;

            WriteGriffin(64, 0x40);
            IoDelay(SkewReadWait);

            for (int i = 0; i < 12; i++)
            {
                int dwRegVal = ReadGriffin(62 + i);
                regVal = dwRegVal & 0xFF;
                if (regVal > 128)
                    regVal -= 256;
                skewRegVals[i * 2] = regVal;

                regVal = (dwRegVal >> 9) & 0xFF;
                if (regVal > 128)
                    regVal -= 256;
                skewRegVals[(i * 2) + 1] = regVal;
            }
            //Read Inmark skew register
            regVal = ReadGriffin(77) & 0x00FF;
            skewRegVals[24] = (regVal > 128) ? regVal - 256 : regVal;

            //Read DataInClk skew register
            skewRegVals[25] = ReadGriffin(60) & 0x00FF;
        }


        /// <summary>
        /// Writes the divider device setup, then SetAD9520Divider(16, true) sets a total divide of
        /// 16 with the divide-by-2 stage on.
        /// </summary>
        private void InitDDSDivider()
        {
            WriteAD9520(242, 0x04);
            WriteAD9520(243, 0x04);
            WriteAD9520(246, 0x04);
            WriteAD9520(251, 0x04);
            WriteAD9520(249, 0xA0);
            SetAD9520Divider(16, true);
        }

        /// <summary>
        /// Stops SSM and resets the start count. Then, for each segment of the current page, it
        /// builds the segment-control, loop-gain and loop-control words, updates the per-segment
        /// latches and commits the segment with strobes. A latch is written only when its Value
        /// differs from the new value. Returns true only when every segment took the default
        /// LO-mode branch or the page is empty; any other mode makes the result false for good.
        /// </summary>
        private bool ProgramLOSegmentRAM(LOSegmentTable loSegments, bool noiseFilterOK)
        {
            double loStartFreqDDSFreq;
            double loStopFreqDDSFreq;
            bool refFreqRefDiv2;
            bool loWasTGState = false;
            bool userFilterWideSpan = true;

            const int SYNC_MODE_AUTO = MiscLOControlConsts.SyncModeAuto;
            const int SYNC_MODE_INT_SWP = MiscLOControlConsts.SyncModeIntSwp;

            // Data in
            DDSSynthesizerRev0.SegmentControl segCtrl;
            DDSSynthesizerRev0.LoopGain loopGainCtrl;
            DDSSynthesizerRev0.LoopControl loopControl;
            DDSSynthLODataAcqSegment loSegmentPlus;
            ushort currentIntSweepDCVal;

            DisableSSM();

            ml_SegmentStartCount.Set((ushort)0);
            m_DDSControl.ml_Strobe.Set((ushort)2);

            for (int x = 0; x < loSegments.CurrentPage.Count; x++)
            {
                loSegmentPlus = loSegments.CurrentPage[x] as DDSSynthLODataAcqSegment;

                //Load LO divider and divider info from current page
                segCtrl = new DDSSynthesizerRev0.SegmentControl();

                loopGainCtrl = new DDSSynthesizerRev0.LoopGain();
                loopControl = new DDSSynthesizerRev0.LoopControl();

                // Only the page's final segment carries the LastSegment bit.
                if (x == loSegments.CurrentPage.Count - 1) //Last Segment
                    segCtrl.LastSegment = 1;

                if (loSegmentPlus.Sync == HADS.Sync.Auto)
                    segCtrl.SyncMode = SYNC_MODE_AUTO;
                else
                    segCtrl.SyncMode = SYNC_MODE_INT_SWP;

                if (loSegmentPlus.LOReadyEnable)     //The user want the ReadyForInterrupt after SegmentMeas miniTime
                    segCtrl.LOReadyEnable = 1;   //This should be TRUE if it was not forced to false somewhere else. 
                if ((loSegmentPlus.LOSegmentErrorMode & HADS.LOSegmentErrorMode.LockError) != 0)    //Unlock triggers Ready interrupt
                    segCtrl.ErrorMode = 1;
                if (loSegmentPlus.ExtendLOReady) //The user wants the ready signal to be held low until the next segment begins.
                    segCtrl.ExtendLOReady = 1;

                // SweepDelay is clamped to 24 bits (0xFFFFFF).
                uint sweepDelayCount = loSegmentPlus.SweepDelay;
                if (sweepDelayCount > MiscLOControlConsts.MaxSweepDelay)
                    sweepDelayCount = MiscLOControlConsts.MaxSweepDelay;
                if ((uint)ml_SweepDelayCounter.Value != sweepDelayCount)
                    ml_SweepDelayCounter.Set(sweepDelayCount);

                uint lockTimer = PLLLockTimerCount(loSegmentPlus.LOMode);
                if ((uint)ml_PLLLockTimer.Value != lockTimer)
                    ml_PLLLockTimer.Set(lockTimer);

                // Unlock mask count at 1 MHz: zero span uses 1 and a pre-sweep time over 1.023 ms
                // uses 1023. Otherwise the time is rounded to counts, so 250.4 µs gives 250.
                ushort pllUnlockStartCount;
                if ((loSegmentPlus.SweepMode & LOSweepMode.ZeroSpan) != 0) // Zero span (no sweep)
                {
                    pllUnlockStartCount = 1;      // 1 us -- minimum delay
                    if ((ushort)ml_SweepStartUnlockMaskTimer.Value != pllUnlockStartCount)
                        ml_SweepStartUnlockMaskTimer.Set(pllUnlockStartCount);
                }
                else if (loSegmentPlus.PreSweepTime > MaxSweepStartUnlockDelay)
                {
                    pllUnlockStartCount = 1023;  // ~ 1 ms -- maximum delay
                    if ((ushort)ml_SweepStartUnlockMaskTimer.Value != pllUnlockStartCount)
                        ml_SweepStartUnlockMaskTimer.Set(pllUnlockStartCount);
                }
                else
                {
                    pllUnlockStartCount = (ushort)(loSegmentPlus.PreSweepTime * SweepStartUnlockMaskCountClockRate + 0.5);
                    if ((ushort)ml_SweepStartUnlockMaskTimer.Value != pllUnlockStartCount)
                        ml_SweepStartUnlockMaskTimer.Set(pllUnlockStartCount);
                }

                // Zero span sets the ZeroSpan bit. With Tune as well, the stop frequency is held,
                // and loWasTGState later turns the internal-sweep DC control on.
                if ((loSegmentPlus.SweepMode & LOSweepMode.ZeroSpan) != 0) // Zero span (no sweep)
                {
                    segCtrl.ZeroSpan = 1;
                    if ((loSegmentPlus.SweepMode & LOSweepMode.Tune) != 0) //Freeze the LO
                    {
                        loWasTGState = true;
                        segCtrl.StopFreqHold = 1;
                    }
                }

                //Setup Delay Compensation
                if (loSegmentPlus.ApplyDelayCompensation)
                {
                    // Delay compensation also enables gated sweep status; without it, FastSweep is
                    // set instead. SetDelayComp sets FastSweep too when the sweep is fast.
                    SetDelayComp(loSegmentPlus.Start.LOFreq, loSegmentPlus.Stop.LOFreq, loSegmentPlus.SweepTime, ref loopControl);
                    segCtrl.GatedSwpstatusEnable = 1;
                }
                else
                {
                    loopControl.FastSweep = 1;
                }

                // LO gating applies only to data-acquisition segments of non-list sweeps when the
                // gate method is LO. TG state or RF preselector step mode turns the segment into
                // zero span; otherwise the LO gate bit is set and the post-gate delay follows
                // PostSweepDelay instead of 0.
                bool LOBlankEnable = false;
                if (GateMethod == GateMethod.LO)
                {
                    if (!loSegmentPlus.HwAccListSweep && loSegmentPlus.SegmentType == SegmentType.DataAcq)
                    {
                        if (loSegmentPlus.TGState || loSegmentPlus.RFPreselStepMode)
                        {
                            segCtrl.ZeroSpan = 1;
                        }
                        else
                        {
                            segCtrl.LOGateEnable = 1;    //Set True to Blank during transitional segments for possible sweep unlocks
                            LOBlankEnable = true;      // Zero Span Mode not initiated if LOBlankEnable = true
                        }
                    }
                }

                if (LOBlankEnable)
                {
                    if ((uint)ml_PostGateDelayCounter.Value !=loSegmentPlus.PostSweepDelay)
                    {
                        ml_PostGateDelayCounter.Set(loSegmentPlus.PostSweepDelay);
                    }
                }
                else
                {
                    if ((uint)ml_PostGateDelayCounter.Value != 0)
                        ml_PostGateDelayCounter.Set(0u);
                }

                //Configure Loop/sweepo parameters
                loStartFreqDDSFreq = (double)((DDSSynthLOFreqInfo)loSegmentPlus.Start).DDSFreq;
                loStopFreqDDSFreq = (double)((DDSSynthLOFreqInfo)loSegmentPlus.Stop).DDSFreq;
                // The mode selects the loop setup. Stepped, Wide_NarrowNarrow and Narrow use
                // reference divide x2 when either DDS frequency is at or above RefDivideX2Freq,
                // and Wide_Narrow always uses it. The default branch never uses it and skips
                // SetFLL, so EsotDivide stays 0 and the pretune latches keep their earlier values.
                switch (loSegmentPlus.LOMode)
                {
                    case LOMode.Stepped:
                        SetSCDWBPLL(ref loopGainCtrl, ref loopControl);
                        refFreqRefDiv2 = loStartFreqDDSFreq >= RefDivideX2Freq || loStopFreqDDSFreq >= RefDivideX2Freq; //Both are satisified case same as single condition
                        SetFLL(loSegmentPlus.Divider, loSegmentPlus.ESOT, ref loopGainCtrl, ref loopControl);
                        userFilterWideSpan = false;
                        break;
                    case LOMode.Wide_NarrowNarrow:
                        SetSCDWBPLLNarrow(ref loopGainCtrl, ref loopControl);
                        refFreqRefDiv2 = loStartFreqDDSFreq >= RefDivideX2Freq || loStopFreqDDSFreq >= RefDivideX2Freq; //Both are satisified case same as single condition
                        SetFLL(loSegmentPlus.Divider, loSegmentPlus.ESOT, ref loopGainCtrl, ref loopControl);
                        userFilterWideSpan = false;
                        break;
                    case LOMode.Narrow:
                        SetSCDLNPLL(ref loopGainCtrl, ref loopControl);
                        loopControl.XBand = (byte)loSegmentPlus.LOBand;
                        loopControl.XAtten = (byte)m_XModeAttenBits[loSegmentPlus.LOBand];
                        refFreqRefDiv2 = loStartFreqDDSFreq >= RefDivideX2Freq || loStopFreqDDSFreq >= RefDivideX2Freq; //Both are satisified case same as single condition
                        SetFLL(loSegmentPlus.Divider, loSegmentPlus.ESOT, ref loopGainCtrl, ref loopControl);
                        userFilterWideSpan = false;
                        break;
                    case LOMode.Wide_Narrow:
                        loopControl.LoopMode = 3;
                        refFreqRefDiv2 = true;
                        SetFLL(loSegmentPlus.Divider, loSegmentPlus.ESOT, ref loopGainCtrl, ref loopControl);
                        userFilterWideSpan = false;
                        break;
                    default:
                        refFreqRefDiv2 = false;
                        loopControl.XBand = (byte)loSegmentPlus.LOBand;
                        loopControl.XAtten = (byte)m_XModeAttenBits[loSegmentPlus.LOBand];
                        break;
                }

                // The noise filter needs both the table-level permission and the segment's own
                // flag.
                if (noiseFilterOK && loSegmentPlus.NoiseFilterOn)
                {
                    loopControl.NoiseFilter = 1;
                }
                
                //Setup Reference Divide and Reference Divide x 2
                if (refFreqRefDiv2)
                {
                    // Halving uses integer division, so Divider 17 gives RefDivide 8 with the x2
                    // bit set. SegmentControl keeps only 5 bits of RefDivide.
                    segCtrl.RefDivide = (byte)(loSegmentPlus.Divider / 2);
                    segCtrl.RefDivideX2 = 1;
                }
                else
                {
                    segCtrl.RefDivide = (byte)loSegmentPlus.Divider;
                }

                //Split LO Dither On, output in Segment Control register.  Dither stream output depends upon Griffin PLL1 setting
                SetGriffinLODither(loSegmentPlus);
                if (loSegmentPlus.LoDitherOn)
                    segCtrl.LODitherOn = 1;
                else
                    segCtrl.LODitherOn = 0;

                // Start, stop, step and increment are programmed for this segment before its
                // control words are strobed in.
                SetupDDSFrequencies(loSegmentPlus);

                //Setup Segment control Registers
                if ((uint)ml_PostSweepDelayCounter.Value != loSegmentPlus.PostSweepDelay)
                {
                    ml_PostSweepDelayCounter.Set(loSegmentPlus.PostSweepDelay);
                }

                // A StepStrobeCount of 0 zeroes the step-strobe delay and mode. Otherwise the
                // delay is StepDelay in 100 ns units, rounded (12.34 µs gives 123), and the gated
                // mode is selected.
                ushort stepStrobeCount = (ushort)loSegmentPlus.StepStrobeCount;
                if (stepStrobeCount == 0)
                {
                    if ((uint)ml_StepStrobeDelay.Value != 0)
                        ml_StepStrobeDelay.Set(0u);

                    if ((byte)ml_StepStrobeMode.Value != 0)
                        ml_StepStrobeMode.Set((byte)0);
                }
                else
                {
                    uint dwStepStrobeDelay = (uint)(StepDelay(loSegmentPlus.LOMode) * 1e7 + 0.5);
                    if (dwStepStrobeDelay != (uint)ml_StepStrobeDelay.Value)
                        ml_StepStrobeDelay.Set(dwStepStrobeDelay);

                    if ((byte)ml_StepStrobeMode.Value != MiscLOControlConsts.GatedLOStepStrobeMode)
                        ml_StepStrobeMode.Set((byte)MiscLOControlConsts.GatedLOStepStrobeMode);
                }

                if ((ushort)ml_StepStrobeCount.Value != stepStrobeCount)
                    ml_StepStrobeCount.Set(stepStrobeCount);

                if ((ushort)ml_SkipIntSwpCount.Value != (ushort)loSegmentPlus.SkipIntSwpCount)
                    ml_SkipIntSwpCount.Set((ushort)loSegmentPlus.SkipIntSwpCount);


                //Setup Loop control Registers
                if ((uint)ml_LoopCtrl.Value != loopControl.LatchValue) 
                    ml_LoopCtrl.Set(loopControl.LatchValue);
                if ((uint)ml_SegmentControl.Value != segCtrl.LatchValue)
                    ml_SegmentControl.Set(segCtrl.LatchValue);
                if ((ushort)ml_LoopGain.Value != loopGainCtrl.LatchValue)
                    ml_LoopGain.Set(loopGainCtrl.LatchValue);


                // These strobes come after all of the segment's latch updates in each pass.
                ml_SCDtoSCLStrobe.Set((byte)1);              // Strobe in parallel data
                m_DDSControl.ml_Strobe.Set((ushort)4);
            }

            // Handle internal sweep DC offset
            currentIntSweepDCVal = (ushort)(m_DDSControl.ml_CtrlIntSwpDc.Value);
            // Internal-sweep DC is on if any segment on the page was zero span with Tune, and off
            // otherwise.
            if (loWasTGState)
            {
                if (currentIntSweepDCVal != 1) //If not already on turn it on
                    m_DDSControl.ml_CtrlIntSwpDc.Set((ushort)1);
            }
            else if (currentIntSweepDCVal != 0) //If not already 0 set it to 0
            {
                m_DDSControl.ml_CtrlIntSwpDc.Set((ushort)0);
            }

            // A final strobe 2, the same code used with the start count at the top.
            m_DDSControl.ml_Strobe.Set((ushort)2);

            return userFilterWideSpan;
        }

        /// <summary>
        /// Appends one line per segment from all pages, numbered across pages. Both callers wrap it
        /// in try/catch, so a segment that is not a DDSSynthLODataAcqSegment, which leaves
        /// ddsSegment null, ends the dump through their fallback message.
        /// </summary>
        private void DumpLOSegments()
        {
            StringBuilder errorString = new StringBuilder();
            int offset = 0;
            for (int cntr = 0; cntr < m_LOSegments.NumPages; cntr++)
            {
                foreach (LODataAcqSegment segment in m_LOSegments.GetPage(cntr))
                {
                    DDSSynthLODataAcqSegment ddsSegment = segment as DDSSynthLODataAcqSegment;
                    errorString.AppendFormat("Seg {0}: Mode= {3}, LOStart= {1} M, LOStop= {2} M, ",
                        offset++, ddsSegment.Start.LOFreq / 1.0e6, ddsSegment.Stop.LOFreq / 1.0e6, 
                        ddsSegment.LOMode);
                    errorString.AppendFormat("DDSStart= {0}, DDSStop= {1}, R= {2}, N= {3}\r\n",
                        ((DDSSynthLOFreqInfo)ddsSegment.Start).DDSFreq, ((DDSSynthLOFreqInfo)ddsSegment.Stop).DDSFreq,
                        ddsSegment.Divider, ddsSegment.ESOT);
                    File.AppendAllText("C:\\temp\\UnlockLog.txt", errorString.ToString());
                    errorString.Clear();
                }
            }
        }

        /// <summary>
        /// The step frequency comes from GateBackupNFStep when it is nonzero, else from NFStep when
        /// SweepMode is exactly Stepped (an equality test, not a flag test), else 0. With LO dither
        /// on, start, stop and post-stop all use the dither start frequency and the step is 0.
        /// Otherwise the post-stop frequency equals the stop frequency.
        /// </summary>
        private void SetupDDSFrequencies(DDSSynthLODataAcqSegment ddsLoSegment)
        {
            decimal stopFrequency = ((DDSSynthLOFreqInfo)ddsLoSegment.Stop).DDSFreq;
            decimal stepFrequency;

            if (ddsLoSegment.GateBackupNFStep != 0.0)
            {
                stepFrequency = new decimal((double)ddsLoSegment.GateBackupNFStep);
            }
            else if (ddsLoSegment.SweepMode == LOSweepMode.Stepped)
            {
                stepFrequency = (decimal)ddsLoSegment.NFStep;
            }
            else
            {
                stepFrequency = new decimal(0.0);
            }

            if (ddsLoSegment.LoDitherOn)
            {
                ProgramDDSSegmentFrequencies(ddsLoSegment.LoDitherStartFreq.DDSFreq, ddsLoSegment.LoDitherStartFreq.DDSFreq, ddsLoSegment.LoDitherStartFreq.DDSFreq, new decimal(0), ddsLoSegment.SweepTime);
            }
            else
            {
                ProgramDDSSegmentFrequencies(((DDSSynthLOFreqInfo)ddsLoSegment.Start).DDSFreq, ((DDSSynthLOFreqInfo)ddsLoSegment.Stop).DDSFreq, stopFrequency, stepFrequency, ddsLoSegment.SweepTime);
            }
        }

        /// <summary>
        /// Start is written first. When start and stop differ by less than 0.001, the increment is
        /// the value GetMinFreqIncrement returns, and the stop is pushed out by increment ×
        /// sweepTime × SsmClockFreq so the sweep still advances. Otherwise the increment spreads
        /// the span over sweepTime × SsmClockFreq ticks; with 10000 ticks, a 1 MHz span gives 100
        /// Hz per tick. A sweepTime of 0 or less leaves the increment at 0.
        /// </summary>
        private void ProgramDDSSegmentFrequencies(decimal startFreq, decimal stopFreq, decimal postStopFreq, decimal stepFreq, double sweepTime)
        {
            decimal incrFreq = new decimal(0);

            // Program start frequency        
            m_DDSSegStartFreq.Set(startFreq, false);

            // Calculate size of sweep step
            decimal newStopFreq;
            if (Math.Abs(stopFreq - startFreq) < new decimal(0.001))
            {
                incrFreq = m_DDSSegStartFreq.GetMinFreqIncrement();
                newStopFreq = startFreq + (incrFreq * (decimal)(sweepTime * SsmClockFreq));
            }
            else
            {
                if (sweepTime > 0)
                    incrFreq = (stopFreq - startFreq) / (decimal)(sweepTime * SsmClockFreq);
                newStopFreq = stopFreq;
            }

            m_DDSSegStopFreq.Set(newStopFreq, false);       // Program stop frequency
            m_DDSSegIncrFreq.Set(incrFreq, false);       // Program sweep (freq. increment) frequency
            m_DDSSegPostStopFreq.Set(postStopFreq, false);       // Program post stop frequency
            m_DDSSegStepFreq.Set(stepFreq, false);       // Program next (freq. step) frequency
        }

        /// <summary>
        /// Loads loopControl and the delay compensation latch with correct delay compensation values
        /// </summary>
        /// <param name="loStartFreq">In Hz</param>
        /// <param name="loStopFreq">In Hz</param>
        /// <param name="sweepTime">In seconds</param>
        /// <param name="loopControl">Loop control structure to load with delay compensation values</param>
        private void SetDelayComp(double loStartFreq, double loStopFreq, double sweepTime, ref DDSSynthesizerRev0.LoopControl loopControl)
        {
            // in seconds per DA code
            double daca = ((loStopFreq - loStartFreq) / 1e6) / m_YTOPretuneSlope / 1638.4 * 100e-9 / sweepTime;

            // in DA codes
            double d = daca * 14700.0;

            double bd;

            // Both branches give the same bd, daca × −17787, because 1470 × 12.1 = 14700 × 1.21.
            // When |d| exceeds 2 the only extra effect is FastSweep. Example: 1000 MHz over 10 ms
            // with slope 1 gives daca ≈ 6.10e-6, d ≈ 0.090 and bd ≈ −0.1086.
            if (Math.Abs(d) > 2.0)
            {
                d = daca * 1470.0;
                bd = d * (-12.1);
                loopControl.FastSweep = 1; // yes, this is deliberate
            }
            else
            {
                bd = d * (-1.21);
            }

            // Code 2048 means no compensation. Continuing the example, −0.1086 × 307.97 + 2048 ≈
            // 2014.6, which rounds to 2015. The result is clamped to 0..4095, so the short cast
            // below never changes it.
            int dda = (int)Math.Round(bd * 307.969925 * m_DelayCompScale + 2048.0);
            if (dda < MiscLOControlConsts.DelayCompMinimum)
                dda = MiscLOControlConsts.DelayCompMinimum;
            else if (dda > MiscLOControlConsts.DelayCompMaximum)
                dda = MiscLOControlConsts.DelayCompMaximum;

            ml_DelayComp.Set((int)(short)(dda));
        }

        /// <summary>
        /// Loop mode 2 with gain attenuation 3. The Narrow variant below keeps mode 2 but sets all
        /// the narrow bandwidth bits and attenuation 1, SetSCDLNPLL uses mode 1 with attenuation 3,
        /// and Wide_Narrow sets mode 3 directly in ProgramLOSegmentRAM.
        /// </summary>
        private void SetSCDWBPLL(ref DDSSynthesizerRev0.LoopGain loopGainCtrl, ref DDSSynthesizerRev0.LoopControl loopControl)
        {
            loopControl.LoopMode = 2;
            loopGainCtrl.LoopGainAtten = 3;
        }

        private void SetSCDWBPLLNarrow(ref DDSSynthesizerRev0.LoopGain loopGainCtrl, ref DDSSynthesizerRev0.LoopControl loopControl)
        {
            loopControl.LoopMode = 2;

            loopGainCtrl.LbwNarrow = 1;
            loopGainCtrl.LbwMid = 1;
            loopGainCtrl.PllLpfSelect = 1;
            loopGainCtrl.Int1Disable = 1;
            loopGainCtrl.LoopGainAtten = 1;

        }

        private void SetSCDLNPLL(ref DDSSynthesizerRev0.LoopGain loopGainCtrl, ref DDSSynthesizerRev0.LoopControl loopControl)
        {
            loopControl.LoopMode = 1;
            loopGainCtrl.LoopGainAtten = 3;

        }

        /// <summary>
        /// EsotDivide takes n truncated to a byte. The FL gain attenuation falls linearly from 7 at
        /// n = 24 to 0 at n = 150, rounded and clamped to 0..7; n = 87 gives 63 × 7 / 126 + 0.5 =
        /// 4. The FL first integrator is always disabled, and the pretune slope and offset are then
        /// recomputed for r and n.
        /// </summary>
        private void SetFLL(int r, int n, ref DDSSynthesizerRev0.LoopGain loopGainCtrl, ref DDSSynthesizerRev0.LoopControl loopControl)
        {
            loopControl.EsotDivide = (byte)n;

            int dac = (int)(((150.0 - n) * 7.0 / 126.0) + 0.5);

            if (dac > 7)
                dac = 7;
            else if (dac < 0)
                dac = 0;

            loopGainCtrl.FLInt1Disable = 1;
            loopGainCtrl.FLLoopGainAtten = (byte)(dac);

            SetFLLPretuneSlopeAndOffset(r, n);
        }

        /// <summary>
        /// Converts the YTO pretune line into FLL terms. Algebraically p = 1 / (slope × ref_clk)
        /// and value = −offset / slope, because the 3800 MHz terms cancel. Example: slope 1, offset
        /// 800, r 16, n 24 and a 7.2 GHz reference give ref_clk ≈ 7.41e-4, p ≈ 1350 and value −800,
        /// which wraps to 64736.
        /// </summary>
        private void SetFLLPretuneSlopeAndOffset(int r, int n)
        {
            //Nominal RefClk is 8 MHz
            const double nominalRefClk = 8e6;

            const double DACRange = 5000;
            double pdac_max = (YTOPretuneAlignFreqLow - m_YTOPretuneOffset) / m_YTOPretuneSlope;
            double yto_dac1 = DACRange / m_YTOPretuneSlope;
            double ref_clk = (nominalRefClk * r) / n / m_RefFreq;
            double nref_dac1 = DACRange * ref_clk;
            double nref_dac1a = YTOPretuneAlignFreqLow * ref_clk; // 3800 MHz
            double p = yto_dac1 / nref_dac1;
            double value = pdac_max - (p * nref_dac1a);

            //Wrap negative slope values
            if (value < 0)
                value = value + 65536.0;

            //Write actual FLL values instead of cal file
            ml_PretuneSlope.Set((ushort)(short)Math.Round(p));
            ml_PretuneOffset.Set((ushort)(short)Math.Round(value));

        }

        /// <summary>
        /// The register number goes above the low data byte: register 481 with 0x20 gives 481 × 256
        /// + 32 = 123168. Data is truncated to 8 bits.
        /// </summary>
        private void WriteAD9520(int reg, int data)
        {
            uint LatchValue = (uint)((reg << 8) + ((byte)data));
            ml_AD9520Ctrl.Set(LatchValue);
        }

        /// <summary>
        /// With enableDivider, the divide-by-2 stage is used and the remaining divide is rVal / 2.
        /// The remainder is split into two duty counts, each stored minus 1 in a nibble. Example:
        /// rVal 16 gives 8, split 4 and 4, data (3 &lt;&lt; 4) + 3 = 0x33; rVal 9 without the stage
        /// splits 4 and 5, data 0x34. The divider sync is then toggled 0 to 1.
        /// </summary>
        private void SetAD9520Divider(int rVal, bool enableDivider)
        {
            int rValAdjusted;

            if (enableDivider)
            {
                rValAdjusted = rVal / 2;
                WriteAD9520(481, 0x20);     // Divide by 2
            }
            else
            {
                rValAdjusted = rVal;
                WriteAD9520(481, 0x21);    // Bypass divider
            }

            int SGDuty0 = rValAdjusted / 2;
            int SGDutyN = rValAdjusted - SGDuty0;

            int Data = ((SGDuty0 - 1) << 4) + (SGDutyN - 1);
            WriteAD9520(400, Data);
            WriteAD9520(403, Data);
            WriteAD9520(406, Data);
            WriteAD9520(409, Data);

            WriteAD9520(562, 1);

            ml_MBCtrlDDSDivSync.Set(0u);              // Clear sync
            ml_MBCtrlDDSDivSync.Set(1u);                      // Resync Divider chain
        }

        /// <summary>
        /// Adjusts the pretune offset DAC until the loop integrator reads within ±0.2 V at ytoFreq
        /// (in MHz), using at most 100 passes. The pretune slope latch is set to 0 so that the
        /// offset alone drives the pretune, and it is left at 0 on return. On success pdac receives
        /// the last code written, which includes the correction from the final reading; on failure
        /// pdac is untouched.
        /// </summary>
        private bool ZeroIntegratorVoltage(double ytoFreq, ref int pdac)
        {
            bool success;
            ushort prevPdac = 0;
            double integratorV;
            int loopCount = 0;

            // Temporarily zero and disable pretune & integrator correction
            {
                ml_PretuneOffset.Get(ref prevPdac);
                ml_PretuneSlope.Set(0);
            }

            // The starting code comes from the current line, clamped to 0..16383. For example,
            // 3800 MHz with offset 800 and slope 1 gives 3000.
            double pdacVal = (ytoFreq - m_YTOPretuneOffset) / m_YTOPretuneSlope;

            // Set min/max limits
            if (pdacVal < 0.0)
                pdacVal = 0.0;
            if (pdacVal > (2 * 0x2000 - 1))
                pdacVal = 2 * 0x2000 - 1;

            short pdac1 = (short)Math.Round(pdacVal);

            ml_PretuneOffset.Set((ushort)pdac1);
            ml_SCDtoSCLStrobe.Set((byte)1);

            // Step to next frequency
            m_DDSControl.ml_Strobe.Set((ushort)1);
            do
            {
                // Wait for integrator to track and measure
                double trackTime = 2.0e-3 + Math.Abs(2.0e-6 * (pdac1 - (short)prevPdac) * m_YTOPretuneSlope);
                // Waits 2 ms plus 2 µs per MHz of the last code step (code change × slope); a
                // 3000-code step at slope 1 waits 8 ms.
                IoDelay(trackTime);

                try
                {
                    integratorV = m_MainADC.ReadLoopIntegratorOutputVoltage();
                }
                catch
                {
                    // A failed ADC read counts as ±5 V in the direction of the last code change,
                    // which applies a 250-code correction.
                    if (pdac1 > (short)prevPdac)
                        integratorV = 5.0;
                    else
                        integratorV = -5.0;
                }

                // Correction gain is 100 codes per volt above 10 V, 50 above 4 V and 10 otherwise;
                // for example, 1.5 V adds 15 codes.
                if (Math.Abs(integratorV) > 10.0)
                    pdacVal += (integratorV * 100.0);        // 0.5 mA FSR, 200 ohms, +/-1 V dev -> * 100 DAC codes
                else if (Math.Abs(integratorV) > 4.0)
                    pdacVal += (integratorV * 50.0);
                else
                    pdacVal += (integratorV * 10.0);


                // Set min/max limits
                if (pdacVal < 0.0)
                    pdacVal = 0.0;
                if (pdacVal > (2 * 0x2000 - 1))
                    pdacVal = 2 * 0x2000 - 1;

                // The new code is written even on the pass that meets the limit, before the break.
                prevPdac = (ushort)pdac1;
                pdac1 = (short)Math.Round(pdacVal);

                ml_PretuneOffset.Set((ushort)pdac1);
                ml_SCDtoSCLStrobe.Set((byte)1);

                // Done.  Expect the voltage to be within 0.2V of zero by now.
                if (Math.Abs(integratorV) <= MaxIntegratorVoltageDeviation)
                    break;
            } while (++loopCount < MiscLOControlConsts.ZeroIntegratorLoopMax);

            // Failure also covers running out of passes with the last reading still above 0.2 V.
            if (Math.Abs(integratorV) > MaxIntegratorVoltageDeviation)
            {
                // Fail
                success = false;
            }
            else
            {
                // Success - output PDAC value
                pdac = pdac1;
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Returns true at once when the FPGA version reads 0. Otherwise it polls LOStatus up to
        /// 10000 times, 100 µs apart (about 1 s in all), for the auto-lock-done bit. Each miss is
        /// traced when the trace level includes the Warning bit ((SourceLevels)4).
        /// </summary>
        private bool WaitForLock()
        {
            if (FPGAVersion > 0)
            {
                uint loStatus;
                bool locked = false;
                int timeout = 0;
                int maxPolls = (int)Math.Ceiling(ProgramLOControllerLockWait / PollWaitPeriod);
                while (timeout++ < maxPolls)
                {
                    loStatus = LOStatus;

                    if ((loStatus & MiscLOControlConsts.AutoLockDoneStatus) == MiscLOControlConsts.AutoLockDoneStatus)
                    {
                        locked = true;
                        break;
                    }

                    if (PhysicsTrace.TraceLevel.HasFlag((SourceLevels)4))
                    {
                        StringBuilder errorString = new StringBuilder();
                        errorString.Append("DDSSynthesizerRev0::WaitForLock() LOStatus = ");
                        errorString.Append(loStatus);
                        PhysicsTrace.Trace(TraceEventType.Warning, errorString.ToString());
                    }
                    SystemTimer.Tarry(PollWaitPeriod);
                }
                return locked;
            }

            return true;
        }

        private uint PLLLockTimerCount(LOMode mode)
        {
            if (mode == LOMode.Wide_Narrow)
                return 1;
            else if (mode == LOMode.Wide_NarrowNarrow)
                return MiscLOControlConsts.LockTimerWBPLLN;
            else
                return MiscLOControlConsts.LockTimerDefault;
        }

        #region Properties

        /// <summary>
        /// Read once and cached. While the latch is unbound or reads 0, the value stays 0 and is
        /// read again on the next access.
        /// </summary>
        private ushort FPGAVersion
        {
            get
            {
                if (m_FpgaVersion == 0)
                {
                    if (ml_FPGAVersion.Bound)
                    {
                        ushort fpgaVersion = 0;
                        ml_FPGAVersion.Get(ref fpgaVersion);
                        m_FpgaVersion = fpgaVersion;
                    }
                }
                return m_FpgaVersion;
            }
        }
        #endregion

        #region YTO PreTune Related Latch Properties
        /// <summary>
        /// Raw LO status word; WaitForLock tests bit 29 of it.
        /// </summary>
        public uint LOStatus
        {
            get
            {
                uint LOStatus = 0;
                ml_StatusLatch.Get(ref LOStatus);
                return LOStatus;
            }
        }
        #endregion

        /// This set the LO 2400MHz reference Loop Bandwidth to narrow, to deal with high frequency and high harmonic noise.
        private void SetRef2400MHzLBW(LOSegmentTable loSegments)
        {
            // The last data-acquisition segment on the page decides. The mode is Narrow only when
            // that segment is Wide_NarrowNarrow, so a page ending in a Stepped segment stays Wide,
            // and a page with no such segment also stays Wide. The switches are set only when Bind
            // found both of them.
            FreqRef2400MHzLBWModes selectedMode = FreqRef2400MHzLBWModes.Wide;

            foreach (LODataAcqSegment loSegment in loSegments.CurrentPage)
            {
                DDSSynthLODataAcqSegment ddsLoSegment = loSegment as DDSSynthLODataAcqSegment;

                if (ddsLoSegment.SegmentType == SegmentType.DataAcq)
                {
                    LOMode mode = ddsLoSegment.LOMode;

                    if (mode == LOMode.Wide_NarrowNarrow)
                    {
                        selectedMode = FreqRef2400MHzLBWModes.Narrow;
                    }
                    else
                    {
                        selectedMode = FreqRef2400MHzLBWModes.Wide;
                    }
                }
            }

            if (m_Ref2400MHzPLLGainZero != null && m_Ref2400MHzPLLPole != null)
            {
                if (selectedMode == FreqRef2400MHzLBWModes.Narrow)
                {
                    m_Ref2400MHzPLLGainZero.SignalOn = true;
                    m_Ref2400MHzPLLPole.SignalOn = true;
                }
                else
                {
                    m_Ref2400MHzPLLPole.SignalOn = false;
                    m_Ref2400MHzPLLGainZero.SignalOn = false;
                }
            }
        }

        #region calfile events
        /// <summary>
        /// Rows 4 and 5 are always replaced by GriffinP0VrefABDacVal (42000) before reaching
        /// DDSInitInfosRowChanged; other rows pass through unchanged.
        /// </summary>
        private void GriffinInfosRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int Index = e.Index;
            double Value = e.Value;
            
            // fix the VRef settings
            if (4 == Index || 5 == Index)
            {
                Value = MiscLOControlConsts.GriffinP0VrefABDacVal;
            }

            m_DDSControl.DDSInitInfosRowChanged(Index, Value);
        }

        /// <summary>
        /// Applies DDSDebugControl rows to shared static settings. Rows with no case, such as 5 to
        /// 7, are ignored. Rows 13 and 14 also write the Griffin registers at once.
        /// </summary>
        private void DebugControlRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int Index = e.Index;
            double Value = e.Value;

            switch (Index) 
            {
                case 0:
                    // -1 and 0-10 for HADS, others not valid
                    if (-1 > (int)Value || 10 < (int)Value)
                        Value = -1;
                    // Values are truncated before the range test, so 10.7 is kept as 10, while 11
                    // or -2 becomes -1.
                    DDSSynthesizer.sm_DebugLOMode = (int) Value;
                    break;
                case 1:
                    // Rows 1 and 2 accept only positive values; zero or a negative value leaves
                    // the setting unchanged.
                    if (0 < (int)Value)
                        DDSSynthesizer.sm_XModeClkHarmSpurLimit = (int) Value;
                    break;
                case 2:
                    if (0 < (int)Value)
                        DDSSynthesizer.sm_MaxClkHarmonic = (int) Value;
                    break;
                case 3:
                    // Any nonzero value sets the flag to 1.
                    if (0.0 != Value)
                        DDSSynthesizer.sm_DefeatShortDelay = 1;
                    else
                        DDSSynthesizer.sm_DefeatShortDelay = 0;
                    break;
                case 4:
                    DDSSynthesizer.sm_NoiseFilterMaxSpan = Value;
                    break;
                case 15:
                    DDSSynthesizer.sm_Ref2400MHzLBWSettleTime = Value;
                    break;
                case 8:
                    // Rows 8 to 12 store bandwidths and spans as magnitudes.
                    DDSSynthesizer.sm_SpurEffectiveBW_WBPLLW = Math.Abs(Value);
                    break;
                case 9:
                    DDSSynthesizer.sm_SpurEffectiveBW_WBPLLN = Math.Abs(Value);
                    break;
                case 10:
                    DDSSynthesizer.sm_SpurEffectiveBW_LNPLL = Math.Abs(Value);
                    break;
                case 11:
                    DDSSynthesizer.sm_SpurEffectiveBW_XOnly = Math.Abs(Value);
                    break;
                case 12:
                    DDSSynthesizer.sm_ZeroSpanSpurSpan = Math.Abs(Value);
                    break;
                case 13:
                    DDSSynthesizer.sm_InitDitherState = (int) Value;
                    SetGriffinDither((int) Value);
                    break;
                case 14:
                    DDSSynthesizer.sm_InitDEMPermuteState = (int) Value;
                    SetGriffinDEMPermute((int) Value);
                    break;
                default:
                    break;
            }
        }

        private void SweepControlRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int Index = e.Index;
            double Value = e.Value;
            
            switch (Index) 
            {
                case 0:
                    // Row 0 scales every later delay-compensation code; 1.0 leaves the code
                    // unscaled.
                    m_DelayCompScale = Value;
                    break;
                default:
                    break;
            }            
        }

        private void DDSConfigRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int Index = e.Index;
            double Value = e.Value;

            switch (Index) 
            {
                case (int)ConfigOptions.DDSMinRefFreq:
                    DDSSynthesizer.sm_MinRefFreq = Value;
                    // Max R is the truncated ratio 2.2e9 / min reference; for example, 100 MHz
                    // gives 22.
                    DDSSynthesizer.sm_MaxRValue = (int) (2.2e9/DDSSynthesizer.sm_MinRefFreq);
                    break;
                case (int)ConfigOptions.DDSMaxRefFreq:
                    DDSSynthesizer.sm_MaxRefFreq = Value;
                    // Min R is 0.85e9 / max reference rounded to nearest; for example, 400 MHz
                    // gives 2.125 + 0.5, which truncates to 2.
                    DDSSynthesizer.sm_MinRValue = (int) (0.85e9/DDSSynthesizer.sm_MaxRefFreq + 0.5);
                    break;
                default:
                    break;
            }            
        }
        #endregion

    }
}
