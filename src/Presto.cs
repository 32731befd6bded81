using System;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Provides basic control of the Presto FracN ASIC.
    /// </summary>
    public class Presto : LogicalMeasHW, IFracN
    {
        /// <summary>
        /// Hop RAM slot sizes. With 3 slots a set holds Start, Increment and Stop. With 5 slots it
        /// also holds PreStart and PostStop, in the order SetupHopRam writes them. 0 means the Hop
        /// RAM is not used.
        /// </summary>
        private enum MiscConst
        {
            /// <summary>
            /// Hop RAM starting address.
            /// </summary>
            HopRamStart = 0,

            /// <summary>
            /// Number of sweep record frequencies for no Hop RAM use.
            /// </summary>
            NoHopRamFreqs = 0,

            /// <summary>
            /// Minimum number of sweep record frequencies for Hop RAM use.
            /// </summary>
            HopRamMinFreqs = 3,

            /// <summary>
            /// Maximum number of sweep record frequencies for Hop RAM use.
            /// </summary>
            HopRamMaxFreqs = 5
        }

        /// <summary>
        /// Provides enumeration of seed values.
        /// </summary>
        public enum SetValue
        {
            /// <summary>
            /// Dither Reset
            /// </summary>
            DitherReset = 0,

            /// <summary>
            /// Dither Normal Operation
            /// </summary>
            DitherNormal = 1,

            /// <summary>
            /// Dither Suspend
            /// </summary>
            DitherSuspend = 0,

            /// <summary>
            /// Dither Run
            /// </summary>
            DitherRun = 1,

            /// <summary>
            /// Delta Sigma Order 0
            /// </summary>
            DitherOrder0 = 0,

            /// <summary>
            /// Delta Sigma Order 1
            /// </summary>
            DitherOrder1 = 1,

            /// <summary>
            /// Delta Sigma Order 2
            /// </summary>
            DitherOrder2 = 3,

            /// <summary>
            /// Delta Sigma Order 3
            /// </summary>
            DitherOrder3 = 7,

            /// <summary>
            /// Delta Sigma Order 4
            /// </summary>
            DitherOrder4 = 15,


            /// <summary>
            /// Spur Correct process off
            /// </summary>
            SpurCorrectNone = 0,

            /// <summary>
            /// Spur Correct process on using PRBS dither input
            /// </summary>
            SpurCorrectPRBS = 1,

            /// <summary>
            /// Spur Correct process on using Unity dither input
            /// </summary>
            SpurCorrectUnity = 2,


            /// <summary>
            /// Null to DIAGOUT
            /// </summary>
            NullToDiagout = 0,

            /// <summary>
            /// Frequency bus to DIAGOUT
            /// </summary>
            FreqBusToDiagout = 9,


            /// <summary>
            /// Diagnostic to DIAGOUT update rate = Fref
            /// </summary>
            DiagUpdateFref = 0,

            /// <summary>
            /// Diagnostic to DIAGOUT update rate = Fref / 8
            /// </summary>
            DiagUpdateFref8 = 1,

            /// <summary>
            /// Diagnostic to DIAGOUT update rate = Fref / 64
            /// </summary>
            DiagUpdateFref64 = 2,

            /// <summary>
            /// Diagnostic to DIAGOUT update rate = Fref / 256
            /// </summary>
            DiagUpdateFref256 = 3,

            /// <summary>
            /// Diagnostic to DIAGOUT disable
            /// </summary>
            DiagoutDisable = 0,

            /// <summary>
            /// Diagnostic to DIAGOUT enable
            /// </summary>
            DiagoutEnable = 1,


            /// <summary>
            /// Sweep Type = RAM
            /// </summary>
            SweepConfigRam = 0,

            /// <summary>
            /// Sweep Type = Normal
            /// </summary>
            SweepConfigReg = 1,

            /// <summary>
            /// SWPRUN suspend
            /// </summary>
            SwprunSuspend = 0,

            /// <summary>
            /// SWPRUN run
            /// </summary>
            SwprunRun = 1,

            /// <summary>
            /// SWPRST_N reset
            /// </summary>
            SwprstNReset = 0,

            /// <summary>
            /// SWPRST_N armed
            /// </summary>
            SwprstNArmed = 1,

            /// <summary>
            /// PreStart disable
            /// </summary>
            PreStartDisable = 0,

            /// <summary>
            /// PreStart enable
            /// </summary>
            PreStartEnable = 1,


            /// <summary>
            /// PostStop disable
            /// </summary>
            PostStopDisable = 0,

            /// <summary>
            /// PostStop enable
            /// </summary>
            PostStopEnable = 1,


            /// <summary>
            /// Divider select = ESOT
            /// </summary>
            DividerSelectESOT = 0,

            /// <summary>
            /// Divider select = Octane
            /// </summary>
            DividerSelectOctane = 1,

            /// <summary>
            /// External divider = Octane pulse width 12.2
            /// </summary>
            OctanePulseWidth122 = 0,

            /// <summary>
            /// External divider = Octane pulse width 5.8
            /// </summary>
            OctanePulseWidth58 = 1,

            /// <summary>
            /// External divider = Octane pulse width 1.0
            /// </summary>
            OctanePulseWidth10 = 2,

            /// <summary>
            /// External divider = Octane pulse width 0.2
            /// </summary>
            OctanePulseWidth2 = 3
        }

        public Latch DeltaSigmaOrderLatch;
        public Latch SpurCorrectionLatch;
        public Latch LDFREQLatch;
        public Latch DitherRunLatch;
        public Latch DitherResetLatch;
        public Latch FREQHOPLatch;
        public Latch SweepConfigLatch;
        public Latch PostStopEnableLatch;
        public Latch PreStartEnableLatch;
        public Latch STEPSTRBLatch;
        public Latch SWPRUNLatch;
        public Latch SWPRST_NLatch;
        public Latch PreStartFreqLatch;
        public Latch StartFreqLatch;
        public Latch IncrementFreqLatch;
        public Latch StopFreqLatch;
        public Latch PostStopFreqLatch;
        public Latch StepFreqLatch;
        public Latch HopStartLatch;
        public Latch HopRamPtrLatch;
        public Latch HopStopLatch;
        public Latch RamLoadFreqLatch;
        public Latch DeltaPhaseStrobeLatch;
        public Latch PhaseOffsetClearLatch;
        public Latch PhaseModulationModeLatch;
        public Latch FM_PMSelectLatch;
        public Latch DeltaPhaseLatch;
        public Latch DiagnosticAddressLatch;
        public Latch DiagnosticDataStrobeLatch;
        public Latch DiagnosticUpdateRateLatch;
        public Latch DIAGOUTEnableLatch;
        public Latch DiagnosticReadLatch;
        public Latch DiagnosticWriteLatch;
        public Latch PrescalerControlLatch;
        public Latch DividerSelectLatch;
        public Latch SYNCGatesFREQHOPLatch;
        public Latch SYNCGatesSTEPSTRBLatch;
        public Latch SYNCGatesSWPRUNLatch;
        public Latch SYNCGatesSWPRST_NLatch;
        public Latch SYNCGatesLDFREQLatch;
        public Latch VersionLatch;

        /// <summary>
        /// Set in the constructor and replaced by subclasses. It is only read when SetupHopRamUse
        /// recomputes the set count.
        /// </summary>
        protected int m_HopRamSize;
        private FracNrole m_Role;
        private int m_HopRamFreqs;
        private int m_HopRamSets;
        private int m_HopRamStop;
        private FracNSweepInfo[] m_fracNSweeps;
        private SweepConfig m_SweepConfig;
        /// <summary>
        /// One-based pass over the sweep list. Pass p holds sweep entries (p-1)*m_HopRamSets up to
        /// p*m_HopRamSets-1 in Hop RAM.
        /// </summary>
        private int m_SweepDataPassNum;
        /// <summary>
        /// One-based index of the segment last set by SetSegment. 0 means none has been set since
        /// InitializeFullSweep.
        /// </summary>
        private int m_SegmentSetCount;
        /// <summary>
        /// Last step value written to StepFreqLatch. StepFreqLatch is rewritten only when this
        /// changes.
        /// </summary>
        private double m_LastStepVal;
        /// <summary>
        /// These two flags mirror the PreStart/PostStop enable latches so the enable latches are
        /// written only on change. They must start equal to the hardware power-up state.
        /// </summary>
        private bool m_PreStartEnabled;
        private bool m_PostStopEnabled;
        private int m_PhaseModulationMode;
        private int m_FM_PMSelect;
        private int m_DeltaPhase;
        private ushort m_DitherOrder;
        private bool m_ModulationAvailable;

        /// <summary>
        /// Constructs a <c>Presto</c> instance.
        /// </summary>
        public Presto()
        {
            m_Role = FracNrole.Uninitialized;
            // 2048 entries with 5 slots per set gives 409 sets; the last used address
            // (m_HopRamStop) is 409*5-1 = 2044.
            m_HopRamSize = 2048;
            m_HopRamFreqs = (int)MiscConst.HopRamMaxFreqs;
            m_fracNSweeps = null;
            m_SweepConfig = SweepConfig.Normal;
            m_SweepDataPassNum = 0;
            m_SegmentSetCount = 0;
            m_ModulationAvailable = true;

            // The set count is computed here from the current size and slot count. It is
            // recomputed whenever InitForSynth or InitForRef changes the slot count.
            SetupHopRamUse();
            m_LastStepVal = 0;
            m_PreStartEnabled = true;   // Hardware default is PreStart enabled
            m_PostStopEnabled = true;   // Hardware default is PostStop enabled
        }

        /// <summary>
        /// Gets/sets the Presto sweep ram type (normal or RAM).
        /// </summary>
        public SweepConfig SweepConfig
        {
            get { return m_SweepConfig; }
            set { m_SweepConfig = value; }
        }

        /// <summary>
        /// Gets the fracN sweeps under the FracN ASIC cognizance.
        /// </summary>
        public FracNSweepInfo[] FracNSweeps
        {
            get { return m_fracNSweeps; }
        }

        /// <summary>
        /// Gets the fracN ASIC role.
        /// </summary>
        public FracNrole Role
        {
            get { return m_Role; }
        }

        /// <summary>
        /// Gets/sets phase/frequency modulation mode latch value.
        /// </summary>
        /// <remarks>This property is part of the modulation API that applies only to synthesizer role LOs</remarks>
        public int PhaseModulationMode
        {
            get
            {
                if (!m_ModulationAvailable)
                    throw new Exception("Modulation type not support by this presto instance");
                return m_PhaseModulationMode;
            }
            set
            {
                if (!m_ModulationAvailable)
                    throw new Exception("Modulation type not support by this presto instance");
                // While m_sync is set (during InitForRole) the latch is written even when the
                // value is unchanged, so the hardware matches the cached value.
                if (value != m_PhaseModulationMode || m_sync)
                {
                    m_PhaseModulationMode = value;
                    PhaseModulationModeLatch.Set((ushort)value);
                }
            }
        }

        /// <summary>
        /// Gets/sets FM_PMSelect latch value.
        /// </summary>
        /// <remarks>This property is part of the modulation API that applies only to synthesizer role LOs</remarks>
        public int FM_PMSelect
        {
            get
            {
                if (!m_ModulationAvailable)
                    throw new Exception("Modulation type not support by this presto instance");

                return m_FM_PMSelect;
            }
            set
            {
                if (!m_ModulationAvailable)
                    throw new Exception("Modulation type not support by this presto instance");

                if (value != m_FM_PMSelect || m_sync)
                {
                    m_FM_PMSelect = value;
                    FM_PMSelectLatch.Set((ushort)value);
                }
            }
        }

        /// <summary>
        /// Sets DeltaPhase latch value.
        /// </summary>
        /// <remarks>This property is part of the modulation API that applies only to synthesizer role LOs</remarks>
        public int DeltaPhase
        {
            set
            {
                if (!m_ModulationAvailable)
                    throw new Exception("Modulation type not support by this presto instance");

                m_DeltaPhase = value;
                DeltaPhaseLatch.Set((ushort)value);
            }
        }

        /// <summary>
        /// Must be set before Bind. When false, the modulation latches are never bound and the
        /// modulation members throw.
        /// </summary>
        public bool ModulationAvailable
        {
            get { return m_ModulationAvailable; }
            set { m_ModulationAvailable = value; }
        }

        /// <summary>
        /// Strobes phase accumulator.
        /// </summary>
        /// <remarks>This method is part of the modulation API that applies only to synthesizer LOs</remarks>
        public void StrobePhaseAccumulator()
        {
            // 0-1-0 pulse on the strobe latch, ending low.
            DeltaPhaseStrobeLatch.Set(0);
            DeltaPhaseStrobeLatch.Set(1);
            DeltaPhaseStrobeLatch.Set(0);
        }

        /// <summary>
        /// Sets dither run state.
        /// </summary>
        /// <remarks>This property should be overriden for user specific configurations.</remarks>
        public virtual int DitherRun  // property writer
        {
            set
            {
                // 15 selects order 4 and 0 selects reset. Any other value restores m_DitherOrder,
                // which InitForRole sets to order 3 (7).
                if (value == (int)SetValue.DitherOrder4)
                {
                    DeltaSigmaOrderLatch.Set((int)SetValue.DitherOrder4);
                }
                else if (value == (int)SetValue.DitherReset)
                {
                    DeltaSigmaOrderLatch.Set((ushort)SetValue.DitherReset);
                }
                else
                {
                    DeltaSigmaOrderLatch.Set(m_DitherOrder);
                }
            }
        }

        /// <summary>
        /// Sets the sweep step value.
        /// </summary>
        public NFInfo Step
        {
            set
            {
                StepFreqLatch.Set(value.Bits);
                // Records the step so SetupSweep and SetSegment skip writing an unchanged step.
                m_LastStepVal = value.NF;
            }
        }

        public void DoStep()
        {
            StrobeSTEPSTRB();
        }

        /// <summary>
        /// Sets the prescaler value.
        /// </summary>
        /// <remarks>Should be implementer specific; see code for this</remarks>
        public virtual int PreScaler  // property writer
        {
            set
            {
            }
        }

        /// <summary>
        /// Binds pokes for the device driver.
        /// </summary>
        /// <param name="hwMgr">The hardware manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            DeltaSigmaOrderLatch.Bind(hwMgr);
            SpurCorrectionLatch.Bind(hwMgr);
            LDFREQLatch.Bind(hwMgr);
            DitherRunLatch.Bind(hwMgr);
            DitherResetLatch.Bind(hwMgr);
            FREQHOPLatch.Bind(hwMgr);
            SweepConfigLatch.Bind(hwMgr);
            PostStopEnableLatch.Bind(hwMgr);
            PreStartEnableLatch.Bind(hwMgr);
            STEPSTRBLatch.Bind(hwMgr);
            SWPRUNLatch.Bind(hwMgr);
            SWPRST_NLatch.Bind(hwMgr);
            PreStartFreqLatch.Bind(hwMgr);
            StartFreqLatch.Bind(hwMgr);
            IncrementFreqLatch.Bind(hwMgr);
            StopFreqLatch.Bind(hwMgr);
            PostStopFreqLatch.Bind(hwMgr);
            StepFreqLatch.Bind(hwMgr);
            HopStartLatch.Bind(hwMgr);
            HopRamPtrLatch.Bind(hwMgr);
            HopStopLatch.Bind(hwMgr);
            RamLoadFreqLatch.Bind(hwMgr);


            // The modulation latches are only bound when modulation is available. Those latches
            // are only written on the same condition.
            if (m_ModulationAvailable)
            {
                DeltaPhaseStrobeLatch.Bind(hwMgr);
                PhaseOffsetClearLatch.Bind(hwMgr);
                PhaseModulationModeLatch.Bind(hwMgr);
                FM_PMSelectLatch.Bind(hwMgr);
                DeltaPhaseLatch.Bind(hwMgr);
            }
            DiagnosticAddressLatch.Bind(hwMgr);
            DiagnosticDataStrobeLatch.Bind(hwMgr);
            DiagnosticUpdateRateLatch.Bind(hwMgr);
            DIAGOUTEnableLatch.Bind(hwMgr);
            DiagnosticReadLatch.Bind(hwMgr);
            DiagnosticWriteLatch.Bind(hwMgr);
            PrescalerControlLatch.Bind(hwMgr);
            DividerSelectLatch.Bind(hwMgr);
            SYNCGatesFREQHOPLatch.Bind(hwMgr);
            SYNCGatesSTEPSTRBLatch.Bind(hwMgr);
            SYNCGatesSWPRUNLatch.Bind(hwMgr);
            SYNCGatesSWPRST_NLatch.Bind(hwMgr);
            SYNCGatesLDFREQLatch.Bind(hwMgr);
            VersionLatch.Bind(hwMgr);
        }

        /// <summary>
        /// Initializes the Presto ASIC for a specific fracN role.
        /// </summary>
        /// <param name="role">Role of the ASIC.</param>
        /// <param name="InitialStartFreq">Initial start frequency; used to support sweeps, used as a simple CW for nonsweeping situations.</param>
        /// <param name="InitialRefFreq">Initial reference frequency.</param>
        /// <exception cref="System.Exception">Undefined role.</exception>
        public void InitForRole(FracNrole role, double InitialStartFreq, double InitialRefFreq)
        {
            // Forces the cached-value setters to write their latches during initialization.
            m_sync = true;

            // Must be set before the role init, which writes m_DitherOrder into
            // DeltaSigmaOrderLatch.
            m_DitherOrder = (ushort)SetValue.DitherOrder3;

            // Loads the start frequency for every role, including Uninitialized. A zero reference
            // frequency throws here before any role state changes.
            PowerUpInit(InitialStartFreq, InitialRefFreq);

            switch (role)
            {
                case FracNrole.SynthesizerLO:
                    InitForSynth();
                    break;
                case FracNrole.ReferenceLO:
                    InitForRef(InitialStartFreq, InitialRefFreq);
                    break;
                case FracNrole.Uninitialized:
                    break;
                default:
                    throw new Exception("Presto::InitForRole(), Undefined Role");
            }

            // The role is recorded only after its init succeeded. If the init throws, the previous
            // role is kept.
            m_Role = role;

            m_sync = false;
        }

        /// <summary>
        /// Writes a normal FracN sweep down using the ASIC RAM.
        /// </summary>
        /// <remarks>This method should be overridden for user implemenation specific sweeps, and only acts to load the data.
        /// Note also that the sweep data set required is a commonn data array in order to support multiple FracN ASIC sweeping,
        /// whether independent or phase referenced.</remarks>
        public virtual void InitializeFullSweep(FracNSweepInfo[] fracNSweeps)
        {
            if (fracNSweeps is null)
                throw new Exception("Presto::InitializeFullSweep(), Resource allocation error");

            // With 3 slots per set there is no room for PreStart or PostStop, so entries carrying
            // them are rejected. Every entry must have an active Start in both modes.
            if (m_HopRamFreqs == (int)MiscConst.HopRamMinFreqs)
            {
                for (int i = 0; i < fracNSweeps.Length; i++)
                {
                    FracNSweepInfo sweepEntry = fracNSweeps[i];
                    if (false == sweepEntry.Start.Active || true == sweepEntry.PreStart.Active || true == sweepEntry.PostStop.Active)
                        throw new Exception("Presto::InitializeFullSweep(), Invalid data record");
                }
            }
            else if (m_HopRamFreqs == (int)MiscConst.HopRamMaxFreqs)
            {
                for (int i = 0; i < fracNSweeps.Length; i++)
                {
                    if (false == fracNSweeps[i].Start.Active)
                        throw new Exception("Presto::InitializeFullSweep(), Invalid data record");
                }
            }
            else
            {
                throw new Exception("Presto::InitializeFullSweep(), Invalid Hop RAM use model");
            }

            // This check runs after the per-entry loops, which pass trivially on an empty array.
            if (fracNSweeps.Length == 0)
                throw new Exception("Presto::InitializeFullSweep(), Empty data set");

            m_fracNSweeps = null;
            // The array is kept by reference, not copied. Later changes by the caller affect
            // reloads of Hop RAM.
            m_fracNSweeps = fracNSweeps;

            // Starts at pass 1, so SetupHopRam loads the first m_HopRamSets entries.
            m_SweepDataPassNum = 1;
            m_SegmentSetCount = 0;
            SetupHopRam();
        }

        /// <summary>
        /// Sets the sweep segment in the FracN ASIC.
        /// </summary>
        /// <remarks>This FracN ASIC configuration method is used when the FracN ASIC uses the HOP RAM feature.</remarks>
        /// <param name="segNum">Sweep segment number; zero selects the next segment, otherwise one based segment number in the sweep definition.</param>
        /// <exception cref="System.Exception">FracN Sweep parameter range error.</exception>
        public int SetSegment(int segNum)
        {
            if (m_fracNSweeps is null)
                throw new Exception("Presto::SetSegment(), Resource allocation error");

            bool wrtLDFREQ = false;

            // A positive segNum jumps to that segment: the counter is set one below it and then
            // incremented below. segNum 0 advances to the next segment. Values above the sweep
            // length throw.
            if (segNum > 0)
            {
                if (segNum > m_fracNSweeps.Length) throw new Exception("Presto::SetSegment(), Parameter range error");

                if (m_SegmentSetCount != (segNum - 1))
                {
                    m_SegmentSetCount = segNum - 1;
                    wrtLDFREQ = true;
                }
            }

            // The first segment after a full-sweep load always reloads the sweep registers.
            if (m_SegmentSetCount == 0)
                wrtLDFREQ = true;

            // The first call after SetupSweep switches the chip to RAM sweep mode. It then sets
            // PreStart/PostStop enables to match the slot count.
            if (SweepConfig.RAM != SweepConfig)
            {
                SweepConfigLatch.Set((ushort)SetValue.SweepConfigRam);

                SweepConfig = SweepConfig.RAM;
                wrtLDFREQ = true;

                if ((int)MiscConst.HopRamMinFreqs == m_HopRamFreqs)
                {
                    if (m_PreStartEnabled)
                    {
                        PreStartEnableLatch.Set((ushort)SetValue.PreStartDisable);
                        m_PreStartEnabled = false;
                    }
                    if (m_PostStopEnabled)
                    {
                        PostStopEnableLatch.Set((ushort)SetValue.PostStopDisable);
                        m_PostStopEnabled = false;
                    }
                }
                else if ((int)MiscConst.HopRamMaxFreqs == m_HopRamFreqs)
                {
                    if (m_PreStartEnabled == false)
                    {
                        PreStartEnableLatch.Set((ushort)SetValue.PreStartEnable);
                        m_PreStartEnabled = true;
                    }
                    if (m_PostStopEnabled == false)
                    {
                        PostStopEnableLatch.Set((ushort)SetValue.PostStopEnable);
                        m_PostStopEnabled = true;
                    }
                }
                else
                {
                    throw new Exception("Presto::InitializeFullSweep(), Invalid Hop RAM use model");
                }
            }

            // Past the last segment the counter wraps to 1. Hop RAM is reloaded only if the sweep
            // did not fit in one pass.
            m_SegmentSetCount += 1;
            if (m_SegmentSetCount > m_fracNSweeps.Length)
            {
                m_SegmentSetCount = 1;
                if (m_fracNSweeps.Length > m_HopRamSets)
                {
                    m_SweepDataPassNum = 1;
                    SetupHopRam();
                    wrtLDFREQ = true;
                }
            }
            else
            {
                // Reloads when the segment falls outside the current pass window. For example,
                // with 409 sets segment 410 gives pass (410+408)/409 = 2, covering entries 409 to
                // 817.
                if ((m_SegmentSetCount > (m_SweepDataPassNum * m_HopRamSets)) || (m_SegmentSetCount <= ((m_SweepDataPassNum - 1) * m_HopRamSets)))
                {
                    m_SweepDataPassNum = (m_SegmentSetCount + m_HopRamSets - 1) / m_HopRamSets;
                    SetupHopRam();
                    wrtLDFREQ = true;
                }
            }

            // Zero-based index of the segment now selected.
            FracNSweepInfo fracNinfo = m_fracNSweeps[m_SegmentSetCount - 1];

            if (fracNinfo.Step.Active)
            {
                // The step is compared by its NF value. A matching value skips the latch write.
                if (fracNinfo.Step.NF != m_LastStepVal)
                {
                    StepFreqLatch.Set(fracNinfo.Step.Bits);
                    m_LastStepVal = fracNinfo.Step.NF;
                }
            }
            else
            {
                if (0 != m_LastStepVal)
                {
                    StepFreqLatch.Set((ulong)0);
                    m_LastStepVal = 0;
                }
            }

            if (wrtLDFREQ)
            {
                SWPRST_NLatch.Set((ushort)SetValue.SwprstNArmed);
                SWPRUNLatch.Set((ushort)SetValue.SwprunSuspend);
                // Offset of the segment's set in Hop RAM. For example, segment 3 with 5 slots
                // gives ((3-1)%409)*5 = 10, and segment 410 gives 0 after the reload.
                HopRamPtrLatch.Set((ushort)(((m_SegmentSetCount - 1) % m_HopRamSets) * m_HopRamFreqs));
                // The pointer is written before and after the SWPRST_N pulse, with sweep run
                // suspended.
                ResetSWPRST_N();
                HopRamPtrLatch.Set((ushort)(((m_SegmentSetCount - 1) % m_HopRamSets) * m_HopRamFreqs));
            }

            // Returns the one-based segment now selected.
            return m_SegmentSetCount;
        }

        /// <summary>
        /// Sets the sweep start, increment, and stop points in the FracN ASIC.
        /// </summary>
        /// <remarks>This method should be overridden for user specific configurations.</remarks>
        /// <remarks>This FracN ASIC configuration method is used when the FracN ASIC doesn't use the HOP RAM feature.</remarks>
        /// <remarks>PreStart, Start, Increment, Stop Sweep data record component in Hz, PostStop</remarks>
        /// <exception cref="System.Exception">FracN sweep data record without an active start frequency.</exception>
        public virtual void SetupSweep(FracNSweepInfo sweepInfo)
        {
            // This call switches back to register sweep mode if SetSegment left the chip in RAM
            // mode.
            if (SweepConfig.Normal != SweepConfig)
            {
                SweepConfigLatch.Set((ushort)SetValue.SweepConfigReg);

                SweepConfig = SweepConfig.Normal;
            }

            if (sweepInfo.Start.Active)
            {
                StartFreqLatch.Set(sweepInfo.Start.Bits);

                if (sweepInfo.Increment.Active)
                {
                    IncrementFreqLatch.Set(sweepInfo.Increment.Bits);
                }
                else
                {
                    // With no increment the increment register is zeroed. With no stop, the stop
                    // equals the start, so the sweep holds one frequency.
                    IncrementFreqLatch.Set((ulong)0);
                }

                if (sweepInfo.Stop.Active)
                {
                    StopFreqLatch.Set(sweepInfo.Stop.Bits);
                }
                else
                {
                    StopFreqLatch.Set(sweepInfo.Start.Bits);
                }

                if (sweepInfo.PreStart.Active)
                {
                    // The PreStart/PostStop enables follow the record and are written only when
                    // the cached state differs.
                    if (m_PreStartEnabled == false)
                    {
                        PreStartEnableLatch.Set((ushort)SetValue.PreStartEnable);
                        m_PreStartEnabled = true;
                    }
                    PreStartFreqLatch.Set(sweepInfo.PreStart.Bits);
                }
                else
                {
                    if (m_PreStartEnabled)
                    {
                        PreStartEnableLatch.Set((ushort)SetValue.PreStartDisable);
                        m_PreStartEnabled = false;
                    }
                }

                if (sweepInfo.PostStop.Active)
                {
                    if (m_PostStopEnabled == false)
                    {
                        PostStopEnableLatch.Set((ushort)SetValue.PostStopEnable);
                        m_PostStopEnabled = true;
                    }
                    PostStopFreqLatch.Set(sweepInfo.PostStop.Bits);
                }
                else
                {
                    if (m_PostStopEnabled)
                    {
                        PostStopEnableLatch.Set((ushort)SetValue.PostStopDisable);
                        m_PostStopEnabled = false;
                    }
                }

                if (sweepInfo.Step.Active)
                {
                    if (sweepInfo.Step.NF != m_LastStepVal)
                    {
                        StepFreqLatch.Set(sweepInfo.Step.Bits);
                        m_LastStepVal = sweepInfo.Step.NF;
                    }
                }
                else
                {
                    if (0 != m_LastStepVal)
                    {
                        StepFreqLatch.Set((ulong)0);
                        m_LastStepVal = 0;
                    }
                }

                // Configure latches
                SWPRST_NLatch.Set((ushort)SetValue.SwprstNArmed);
                DitherRunLatch.Set((ushort)SetValue.DitherSuspend);
                // Dither is held suspended and reset while LDFREQ loads the new registers. It is
                // released only afterwards, so it restarts from the new settings.
                DitherResetLatch.Set((ushort)SetValue.DitherReset);

                // Configure new frequency state and load frequency registers from latches
                StrobeLDFREQ();

                // Start loaded configuration
                DitherResetLatch.Set((ushort)SetValue.DitherNormal);
                DitherRunLatch.Set((ushort)SetValue.DitherRun);
            }
            else
                throw new Exception("Presto::SetupSweep(), Invalid data record");
        }

        /// <summary>
        /// Resets the SWPRST_N latches
        /// </summary>
        /// <remarks>This handles the one shot active low reset requirement.</remarks>
        public void ResetSWPRST_N()
        {
            SWPRST_NLatch.Set((ushort)SetValue.SwprstNReset);
            SWPRST_NLatch.Set((ushort)SetValue.SwprstNArmed);
        }

        /// <summary>
        /// Loads the initial start frequency into the LO registers.
        /// </summary>
        public void PowerUpInit(double InitialStartFreq, double InitialRefFreq)
        {
            // The zero check guards against NFFreqInfo being built with a zero reference
            // frequency.
            if (InitialRefFreq == 0)
                throw new Exception("Presto::PowerUpInit(), Resource allocation error");

            // The value is converted to register bits using the given reference frequency.
            NFFreqInfo initSweep = new NFFreqInfo(InitialRefFreq)
            {
                Freq = InitialStartFreq
            };

            // Configure latches
            SWPRST_NLatch.Set((ushort)SetValue.SwprstNArmed);
            DitherRunLatch.Set((ushort)SetValue.DitherSuspend);
            DitherResetLatch.Set((ushort)SetValue.DitherReset);

            // Set LO parameter registers at the latches
            StartFreqLatch.Set(initSweep.Bits);

            // Configure new frequency state and load frequency registers from latches
            StrobeLDFREQ();

            // Start loaded configuration
            DitherResetLatch.Set((ushort)SetValue.DitherNormal);
            DitherRunLatch.Set((ushort)SetValue.DitherRun);
        }

        /// <summary>
        /// Initialize the FracN for synthesizer role.
        /// </summary>
        /// <remarks>Full initialization is divided into two parts - part one performs the compile time initialization,
        /// part two configures the FracN ASIC for operation; together they define the PowerUp state of the FracN ASICs, thus the LOs.
        /// Compile time initialization is separated into two components - the <c>Latch</c> components and property members.
        /// The <c>Latch</c> components are configured by using class object constructor configuration parameters which assure the proper 
        /// enabling of COMINIT, as most do.
        /// In addition w.r.t. compile time initialization, there are also a number of property variables also initialized.  These are
        /// initialized with values in a constructor for this class.
        /// Part two, configuration of the ASIC for operation, occurs after the COMINIT is enabled by the hardware managrt Reset method.
        /// This is done by writing the COMINIT latches, and the <c>Latch</c> classes perform this function.
        /// The case of operational characteristics which are part <c>Latch</c> and part property is discussed on a case by case basis.
        /// In such a case, the operational setting is first established in the constructor by initializing the properties' values,
        /// and now thereafter, the <c>Latch</c> can be written from the property value with the help of the <c>Latch</c> class.
        /// 
        /// This method initializes the FracN for synthesizer role use as an LO synthesizer to be swept.
        /// </remarks>
        private void InitForSynth()
        {
            DeltaSigmaOrderLatch.Set(m_DitherOrder);
            SpurCorrectionLatch.Set((ushort)SetValue.SpurCorrectPRBS);
            ClearPhaseAccum();
            DiagnosticAddressLatch.Set((ushort)SetValue.FreqBusToDiagout);
            DiagnosticUpdateRateLatch.Set((ushort)SetValue.DiagUpdateFref64);
            DIAGOUTEnableLatch.Set((ushort)SetValue.DiagoutEnable);

            // Synth role starts with PreStart/PostStop off. SetSegment turns them on when the chip
            // enters RAM mode with 5 slots per set.
            PreStartEnableLatch.Set((ushort)SetValue.PreStartDisable);
            m_PreStartEnabled = false;
            PostStopEnableLatch.Set((ushort)SetValue.PostStopDisable);
            m_PostStopEnabled = false;

            // Five slots per set, with the set count recomputed for this instance's Hop RAM size.
            m_HopRamFreqs = (int)MiscConst.HopRamMaxFreqs;
            SetupHopRamUse();
        }

        /// <summary>
        /// Initialize the FracN for reference role.
        /// </summary>
        /// <remarks>Full initialization is divided into two parts - part one performs the compile time initialization,
        /// part two configures the FracN ASIC for operation; together they define the PowerUp state of the FracN ASICs, thus the LOs.
        /// Compile time initialization is separated into two components - the <c>Latch</c> components and property members.
        /// The <c>Latch</c> components are configured by using class object constructor configuration parameters which assure the proper 
        /// enabling of COMINIT, as most do.
        /// In addition w.r.t. compile time initialization, there are also a number of property variables also initialized.  These are
        /// initialized with values in a constructor for this class.
        /// Part two, configuration of the ASIC for operation, occurs after the COMINIT is enabled by the hardware managrt Reset method.
        /// This is done by writing the COMINIT latches, and the <c>Latch</c> classes perform this function.
        /// The case of operational characteristics which are part <c>Latch</c> and part property is discussed on a case by case basis.
        /// In such a case, the operational setting is first established in the constructor by initializing the properties' values,
        /// and now thereafter, the <c>Latch</c> can be written from the property value with the help of the <c>Latch</c> class.
        /// 
        /// This method initializes the FracN for reference role use without the Hop RAM.
        /// </remarks>
        /// <param name="InitialStartFreq">Start frequency of the reference sweep record.</param>
        /// <param name="InitialRefFreq">Reference frequency of the FracN ASIC.</param>
        /// <exception cref="System.Exception">Presto::InitForRef(), Resource allocation error</exception>
        private void InitForRef(double InitialStartFreq, double InitialRefFreq)
        {
            if (InitialRefFreq == 0)
                throw new Exception("Presto::InitForRef(), Resource allocation error");

            PreStartEnableLatch.Set((ushort)SetValue.PreStartDisable);
            m_PreStartEnabled = false;

            PostStopEnableLatch.Set((ushort)SetValue.PostStopDisable);
            m_PostStopEnabled = false;

            // The reference role does not use Hop RAM, so set count and stop are 0. It is driven
            // through SetupSweep only.
            m_HopRamFreqs = (int)MiscConst.NoHopRamFreqs;
            SetupHopRamUse();

            DeltaSigmaOrderLatch.Set(m_DitherOrder);
            SpurCorrectionLatch.Set((ushort)SetValue.SpurCorrectPRBS);

            if (m_ModulationAvailable)
            {
                DeltaPhaseStrobeLatch.Set((ushort)(SetValue.NullToDiagout));
                PhaseOffsetClearLatch.Set((ushort)(SetValue.NullToDiagout));

                PhaseModulationMode = (int)SetValue.DitherNormal;
                // FM_PMSelect is written as 2|1 = 3.
                FM_PMSelect = (int)SetValue.SpurCorrectUnity | 1;
                // DeltaPhase is set before it is strobed, so the strobe takes up 1000.
                DeltaPhase = 1000;
                StrobeDeltaPhase();
            }

            DiagnosticAddressLatch.Set((ushort)SetValue.NullToDiagout);
            DiagnosticDataStrobeLatch.Set((ushort)SetValue.NullToDiagout);
            DiagnosticUpdateRateLatch.Set((ushort)SetValue.DiagUpdateFref);
            DIAGOUTEnableLatch.Set((ushort)SetValue.DiagoutDisable);
            DiagnosticWriteLatch.Set((ushort)SetValue.NullToDiagout);

            DividerSelectLatch.Set((ushort)SetValue.DividerSelectOctane);
            PrescalerControlLatch.Set((ushort)SetValue.OctanePulseWidth2);

            SYNCGatesSWPRUNLatch.Set((ushort)SetValue.SwprunSuspend);
            SYNCGatesSWPRST_NLatch.Set((ushort)SetValue.SwprstNReset);
            SYNCGatesLDFREQLatch.Set((ushort)SetValue.SwprstNReset);

            // Only Start is active, so SetupSweep zeroes the increment, uses the start as the
            // stop, and disables PreStart/PostStop.
            ReferenceLOFracNSweepInfo fracNrefInfo = new ReferenceLOFracNSweepInfo(InitialRefFreq)
            {
                Start =
            {
                Freq = InitialStartFreq
            }
            };
            SetupSweep(fracNrefInfo);
        }

        /// <summary>
        /// Generate StrobeFREQHOP on FrecN ASIC.
        /// </summary>
        private void StrobeFREQHOP()
        {
            // Leaves the latch at 1 after a 0-to-1 transition.
            FREQHOPLatch.Set((ushort)SetValue.SwprunSuspend);
            FREQHOPLatch.Set((ushort)SetValue.SwprunRun);
        }

        /// <summary>
        /// Generate LDFREQ on FrecN ASIC.
        /// </summary>
        /// <remarks>LDFREQ assures the start frequency, step frequency and stop frequency registered are latched in as a group into the LO</remarks>
        private void StrobeLDFREQ()
        {
            // Leaves the latch at 1 after a 0-to-1 transition. Start, step and stop take effect
            // together on this edge.
            LDFREQLatch.Set((ushort)SetValue.SwprunSuspend);
            LDFREQLatch.Set((ushort)SetValue.SwprunRun);
        }

        /// <summary>
        /// Strobe the step width value into a FracN ASIC.
        /// </summary>
        /// <remarks>STEPSTRB latches and prepares a set value step width value set prior into a FracN, and STEPSTRB enables this data into effect/enforcement.</remarks>
        private void StrobeSTEPSTRB()
        {
            // Reverse polarity to the other strobes: goes 1 then 0 and leaves the latch low.
            STEPSTRBLatch.Set((ushort)SetValue.SwprunRun);
            STEPSTRBLatch.Set((ushort)SetValue.SwprunSuspend);
        }

        /// <summary>
        /// Clear a FracN's phase accumulated value.
        /// </summary>
        /// <remarks>This is part of the LO modulation API.</remarks>
        private void ClearPhaseAccum()
        {
            if (m_ModulationAvailable)
            {
                // 1-then-0 pulse that leaves the clear latch at 0.
                PhaseOffsetClearLatch.Set((ushort)1);
                PhaseOffsetClearLatch.Set((ushort)SetValue.NullToDiagout);
            }
        }

        /// <summary>
        /// Strobe a FracN's phase step value.
        /// </summary>
        /// <remarks>This is part of the LO modulation API.</remarks>
        private void StrobeDeltaPhase()
        {
            DeltaPhaseStrobeLatch.Set((ushort)SetValue.NullToDiagout);
            DeltaPhaseStrobeLatch.Set((ushort)1);
            DeltaPhaseStrobeLatch.Set((ushort)SetValue.NullToDiagout);
        }

        /// <summary>
        /// Setup a FracN's Hop RAM for active sweeping operation.
        /// </summary>
        /// <exception cref="System.Exception">FracN Sweep configuration error.</exception>
        private void SetupHopRam()
        {
            if (m_fracNSweeps is null)
                throw new Exception("Presto::SetupHopRam(), Resources allocation error");

            uint ramSetCount = 0;
            // The pointer is reset so the RamLoadFreqLatch writes fill Hop RAM from address 0, one
            // slot per write.
            HopRamPtrLatch.Set((ushort)0);

            // Loads at most m_HopRamSets entries, starting at the first entry of the current pass.
            for (int i = ((m_SweepDataPassNum - 1) * m_HopRamSets); i < m_fracNSweeps.Length; i++)
            {
                if (ramSetCount >= m_HopRamSets) break;

                FracNSweepInfo sweepEntry = m_fracNSweeps[i];
                if (true == sweepEntry.Start.Active)
                {
                    RamLoadFreqLatch.Set(sweepEntry.Start.Bits);
                    if (sweepEntry.Increment.Active)
                    {
                        RamLoadFreqLatch.Set(sweepEntry.Increment.Bits);
                    }
                    else
                    {
                        RamLoadFreqLatch.Set((ulong)0);
                    }
                    if (sweepEntry.Stop.Active)
                    {
                        RamLoadFreqLatch.Set(sweepEntry.Stop.Bits);
                    }
                    else
                    {
                        RamLoadFreqLatch.Set(sweepEntry.Start.Bits);
                    }
                    if (sweepEntry.PreStart.Active)
                    {
                        if ((int)MiscConst.HopRamMaxFreqs == m_HopRamFreqs)
                        {
                            RamLoadFreqLatch.Set(sweepEntry.PreStart.Bits);
                        }
                        else
                        {
                            throw new Exception("Presto::SetupHopRam(), Invalid data record");
                        }
                    }
                    else
                    {
                        // In 5-slot mode a missing PreStart is filled with the start and a missing
                        // PostStop with the stop (or start). This keeps every set exactly 5 slots
                        // long.
                        if ((int)MiscConst.HopRamMaxFreqs == m_HopRamFreqs)
                        {
                            RamLoadFreqLatch.Set(sweepEntry.Start.Bits);
                        }
                    }
                    if (sweepEntry.PostStop.Active)
                    {
                        if ((int)MiscConst.HopRamMaxFreqs == m_HopRamFreqs)
                        {
                            RamLoadFreqLatch.Set(sweepEntry.PostStop.Bits);
                        }
                        else
                        {
                            throw new Exception("Presto::SetupHopRam(), Invalid data record");
                        }
                    }
                    else
                    {
                        if ((int)MiscConst.HopRamMaxFreqs == m_HopRamFreqs)
                        {
                            if (true == sweepEntry.Stop.Active)
                            {
                                RamLoadFreqLatch.Set(sweepEntry.Stop.Bits);
                            }
                            else
                            {
                                RamLoadFreqLatch.Set(sweepEntry.Start.Bits);
                            }
                        }
                    }
                    ramSetCount++;
                }
                else
                {
                    throw new Exception("Presto::SetupHopRam(), Invalid data record");
                }
            }

            HopStartLatch.Set((ushort)(int)MiscConst.HopRamStart);
            // Last address used by this pass. For example, 409 full sets of 5 give 2044, and a
            // final pass of 2 sets gives 9.
            HopStopLatch.Set((ushort)((ramSetCount * m_HopRamFreqs) - 1));
            // The pointer is left at the first set. SetSegment then moves it to the selected
            // segment's set.
            HopRamPtrLatch.Set((ushort)0);
        }

        /// <summary>
        /// Sets up FracN for Hop RAM use modeling.
        /// </summary>
        private void SetupHopRamUse()
        {
            if (m_HopRamFreqs != (int)MiscConst.NoHopRamFreqs)
            {
                // Integer division drops any leftover entries that cannot hold a whole set. For
                // example, 16384/5 gives 3276 sets with stop 16379.
                m_HopRamSets = (m_HopRamSize / m_HopRamFreqs);
                m_HopRamStop = (m_HopRamSets * m_HopRamFreqs) - 1;
            }
            else
            {
                m_HopRamSets = 0;
                m_HopRamStop = 0;
            }
        }
    }
}
