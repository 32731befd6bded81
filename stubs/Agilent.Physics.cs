// Stand-in for the host framework's core services (namespace Agilent.Physics): the error and
// construction reports, the settings store and the shared enums. Reports are kept for the host.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Agilent.Physics
{
    /// <summary>Collects the reports and construction reports that hardware objects raise.</summary>
    public class HadsErrorBuilder
    {
        private static readonly HadsErrorBuilder s_Instance = new HadsErrorBuilder();
        private readonly List<string> m_Reports = new List<string>();
        private readonly List<string> m_ConstructionReports = new List<string>();

        public static HadsErrorBuilder Instance { get { return s_Instance; } }

        /// <summary>Reports as "type: text", oldest first.</summary>
        public IList<string> Reports { get { lock (m_Reports) return m_Reports.ToArray(); } }

        /// <summary>Construction reports as "type: text", oldest first.</summary>
        public IList<string> ConstructionReports { get { lock (m_Reports) return m_ConstructionReports.ToArray(); } }

        private void Add(List<string> list, object type, string text)
        {
            lock (m_Reports)
                list.Add(type + ": " + text);
        }

        public void insertReport(ReportEnumType reportType, string reportString) { Add(m_Reports, reportType, reportString); }
        public void insertError(ReportEnumType reportType, string reportString) { Add(m_Reports, reportType, reportString); }
        public void insertConstructionReport(ReportEnumType reportType, string reportString) { Add(m_ConstructionReports, reportType, reportString); }
        /// <summary>A construction error with its code, title and text (and any extra detail).</summary>
        public void insertConstructionError(global::Keysight.Physics.HadsError error, string title, string text, string detail) { Add(m_ConstructionReports, error, title + ": " + text + (string.IsNullOrEmpty(detail) ? "" : " (" + detail + ")")); }
        /// <summary>A construction warning with its code, title and text (and any extra detail).</summary>
        public void insertConstructionWarning(int code, string title, string text, string detail) { Add(m_ConstructionReports, "Warning " + code, title + ": " + text + (string.IsNullOrEmpty(detail) ? "" : " (" + detail + ")")); }

        public void Clear()
        {
            lock (m_Reports)
            {
                m_Reports.Clear();
                m_ConstructionReports.Clear();
            }
        }
    }

    /// <summary>
    /// The instrument's settings store. Values come from environment variables named
    /// HADS_&lt;name&gt;, e.g. HADS_SimulatedHardware=true.
    /// </summary>
    public class RegistryAccess
    {
        private static readonly RegistryAccess s_Instance = new RegistryAccess();

        public static RegistryAccess Instance { get { return s_Instance; } }

        public string GetSAPhysicsRegistryValue(string name)
        {
            return Environment.GetEnvironmentVariable("HADS_" + name);
        }

        public string GetStringSAPhysicsRegistryValue(string name)
        {
            return GetSAPhysicsRegistryValue(name);
        }

        public bool GetBoolSAPhysicsRegistryValue(string name)
        {
            string value = GetSAPhysicsRegistryValue(name);
            return value != null && (value.Trim() == "1" || string.Equals(value.Trim(), "true", StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The culture that the framework's threads run under.</summary>
    public static class PhysicsCulture
    {
        public static CultureInfo DefaultCulture { get { return CultureInfo.InvariantCulture; } }
    }
}

namespace Agilent.Physics
{
    /// <summary>The host's abort handler for one operation: hands out the event that is set when the operation is
    /// aborted and tells whether an abort has been asked for. Nothing here asks for one, so the event stays unset.</summary>
    public partial class AbortHandler
    {
        private readonly global::System.Threading.AutoResetEvent m_abortEvent = new global::System.Threading.AutoResetEvent(false);
        private bool m_abortRequested;
        public virtual global::System.Threading.AutoResetEvent getAbortEvent(ref bool abortFlag) { abortFlag = m_abortRequested; return m_abortEvent; }
        public virtual void releaseAbortEvent() { }
        public virtual bool abortRequested() { return m_abortRequested; }
    }
    /// <summary>How a capture accumulates blocks; the names of no accumulation share its value.</summary>
    public enum AccumulationModeEnum { None = 0, Off = 0, OFF = 0 }
    /// <summary>How a receiver channel accumulates its samples; None and Off are names of no accumulation.</summary>
    public enum AccumulationModes { None, Off = None, On, Normalized, Sum, Histogram }
    public partial class AcquisitionController
    {
    }
    public enum AcquisitionType { FFTMeasurement, FFTSweep, FFT, Swept }
    public enum ADCAutoRangeMode { AdcAutoRangeAlways }
    public enum ADCDitherMode { NarrowBand, WideBand, Off, DitherHigh, DitherLow, DitherMedium, ADC_DITHER_NO_IF_STEP_GAIN, ADC_DITHER_IF_STEP_GAIN, ADCDITHER_NORMAL, HIGH, LOW, Disabled, PreAdc, Auto, High, AdcDitherEnabled, DitherOff, Invalid, On, OffMode, MinimumDither, HighDither, SigmaDelta, ADCDitherOn, ENUM_UNDEF, ON }
    public enum AnalogOutType { Interpolated, DoubleScalingNonInterpolated, DoubleScalingInterpolated, FreqResponse, Off, PossibleValues, ScreenVideo, LogVideo, LinearVideo, None, CwFrequency, ExtAmplitude, ExtFrequency, ExtOptimizedSpan }
    public enum AnalogOutZeroSpanState { NormalSweep, Off, PossibleValues, PlusPadded, Padded, NoPad, KeepTargetSweepTime, KeepUserSweepTime }
    public enum AutoManual { Auto, Manual, autom, AutoMode, MANUAL, manual }
    public enum AuxIFOutType { CalLOOut_1_Divide_By_7, AuxOutDisable, FullRate, Off, IF, LogVideo, ArbIF }
    /// <summary>The B2 trigger-out types; the host passes them cast into a TriggerOutType.</summary>
    public enum B2TriggerOutType { TriggerIn, TriggerDone, SweepWidthTrigger, TriggerArm }
    /// <summary>Options of a step calibration, combined as flags.</summary>
    [global::System.Flags]
    public enum CalOptions { None = 0, Feldspar = 1, AdjusterOff = 2, AdjusterOn = 4, Validate = 8, DisableErrorDetection = 16, EnableNfs = 32 }
    public enum CalSequenceEnum { MAG_SEQ0, MAG_SEQ1, MAG_SEQ2, MAG_SEQ3, MAG_SEQ4, MAG_SEQ5, MAG_SEQ6, MAG_SEQ7, WIDE_ALIGN, LOW_MODE_ALIGN, EXT_322MHZ_INT_LO_SEQ }
    public enum CaptureBitPackingEnum { None, Bit32, Auto, Bitpacking16, Enable_16BitPacking, Full, OneBit, Packed, On }
    public enum CaptureType { Burst }
    public enum ChannelFilterShapeEnum { NONE, CUSTOM, ZEROSPAN, GAUSSIAN, RAISEDCOSINE, ROOTCOSINE, ROOTSHORTNYQUIST, SHORTNYQUIST, PULSE, Gaussian, None, EqualIntegerOSR, FLATTOP, User, Off, FaultInjection, FilterNone, PossibleValues, OFF, USER, Custom, Boxcar }
    public partial class ConfigAssignableAttribute : global::System.Attribute
    {
    }
    /// <summary>
    /// A source's control stream: while Enabled, the source keeps its calls in Buffer (from
    /// Count on) instead of doing them, for the DMA to send to the board later. Count is the
    /// number of words in use. Connect, Disconnect and Send reach no board.
    /// </summary>
    public partial class ControlStream
    {
        public int Count { get; set; }
        public bool Enabled { get; set; }
        public int[] Buffer { get; set; } = new int[65536];
        public void Connect() { }
        public void Disconnect() { }
        public void Send(int[] buffer, int start, int count) { }
        /// <summary>Keeps the words at Count (the buffer grows when full).</summary>
        public void Keep(params int[] words)
        {
            if (Count + words.Length > Buffer.Length)
            {
                int[] larger = new int[global::System.Math.Max(Buffer.Length * 2, Count + words.Length)];
                global::System.Array.Copy(Buffer, larger, Count);
                Buffer = larger;
            }
            global::System.Array.Copy(words, 0, Buffer, Count, words.Length);
            Count += words.Length;
        }
        /// <summary>Sends count entries of the stream (-1: all) to the receiver; no board takes them.</summary>
        public void Send(int count, global::System.Threading.WaitHandle abortEvent) { }
    }
    public enum CRFSModulationType { CRFSModulationType_QAM, CRFSModulationType_AM, CRFSModulationType_FM, CRFSModulationType_PM, IQOff, IQOn, AMOnIQOff, IQOnAMOff, ImmMaximum, None, Amplitude, Frequency, Phase }
    public enum CRFSNextTriggerAction { ContinueFromCurrentTimeStep, None, AbortSignal, CompleteCurrentSequence, CompleteCurrentSignal }
    public enum CRFSourceInputMode { Off, AmModulation, IQInput, PhaseNoise, UserFile, Immediate, IQ, Digital_CW }
    public enum CRFSourceOutputMode { Off, Marker, Modulation, Preview, Normal, MainPath, AlternatePath }
    public enum CRFSourceRFIO { RFO, ANALOG_IQ_OUT, RFIO2, RFIO1, NONE, RFOut, Output, RF2_Output, RF0_Output, RF1_Output, Direct_JtagTest_Output, CRFSourceRFIOError, CRFSourceRFIO3, CRFSourceRFIO1, CRFSourceRFIO2, GpsPort }
    public enum CRFSourceServiceCommand { SetIGain, SetQGain, SetIDacGain, SetQDacGain, SetIOffset, SetQOffset, SetIQRmsThroughWaveformType, SetIQRmsTarget, SetIQDcI, SetIQDcQ, SetIQCenterFrequency, SetIQImbalance, GetIGain, GetQGain, GetIDacGain, GetQDacGain, GetIOffset, GetQOffset, GetIQImbalance, GetIQRmsTarget, GetIDCValue, GetQDCValue, IQ_SERVICE_GAIN_AMP_BIAS1, IQ_SERVICE_GAIN_IP, IQ_SERVICE_GAIN_QP }
    public enum CRFSPlaybackMode { Repeat, AbortAlways, AlwaysExact, Exact, Immediate, TimeBased, RecordCount, TriggeredAutoAdvance, ContinuousAutoAdvance }
    public enum CRFSTriggerOutput { NoTrigger, None, TrigOutDataMarker, TrigOutMarkerBit }
    public enum CRFSTriggerOutSelection { SequenceOrUserData, UserDefinedDataMark }
    public enum CRFSTriggerSource { NoTrigWaitOrIQDACData, Continuous, None, PXI, PXI0, Controller, LevelTrigger, EdgeTrigger, RepeatedLoop, NoArbTrig, Ctrl, TriggerIn, Keyboard }
    public enum CRFSWaveformType { NORMAL, IQ_WAVEFORM, CW, REAL, NoQualifier, List, NoWaveform, BlockRAM, ArbWaveform, Sequence, AsPrevious, Sweep, Continuous, Arb, GatedSequence, Block, OneWaveform }
    /// <summary>What a custom construction policy gives for one board: its index, latch suffix and object suffix (a value, filled field by field).</summary>
    public partial struct CustomConstructionInfo
    {
        public int BoardIndex;
        public string LatchSuffix;
        public string LHWOSuffix;
    }
    public enum DetectorMode { RMSAVG, Normal, SampleWB, SampleNB, EnvelopeNB, PosPeak, AVPeak, CAvg, EnvelopeWB, QPeak, Voltmeter, QuasiPeak, RMSAvg, AverageLog, AverageVoltageLog, AverageVoltageSqaured, AverageVoltageLinear, NormalAutoPeak, Neg, NegAutoPeak, Sample, Average, RosenfellNeg, RosenfellPos, MaxPeak, AVG, PSDAVG, SIMAVG, SAMPLE, POS, NEG, PSD, ZERODEEMBED, OffSample, PossibleValues, STRMCH1, STRMCH2, STRMCLRWRITE, RMS, sample, Positive, Negative, RosenFell, AverageBase2, LogAmp_PosPeakBase2, PosPeakBase2, Rosenfell }
    public enum EmiBand { None, EmiBandA, EmiBandB, EmiBandC, EmiBandD, EmiBandE, EnumEmiBand_None }
    public enum EMIDetector { sacqEMC_Average_EMI, MaxPeak, Peak, QPeak, Average, RMS, Sample, PeakHold, NegativePeak, Detector_CISPR }
    public enum ExternalSignalInput { ECAL8, External_NONE, PORT4, PORT8, PORT1, PORT2, PORT3, PORT5, PORT6, PORT7, EXT_OPT_MAX }
    /// <summary>
    /// The two external trigger out gates that the shared trigger manager lends (arm gate, trigger
    /// gate). The routers name a lent gate by the signal it passes unsynchronised, so those names
    /// share its value, as do the two spellings of no gate.
    /// </summary>
    public enum ExtTrigOutGate { None, ExtArmGate, ExtTrigGate, NONE = None, GateArmNotSynched = ExtArmGate, GateTrigNotSynched = ExtTrigGate }
    public partial class FastCap
    {
        public uint Mode { get; set; }
        public int Ctrl { get; set; }
        public int Len { get; set; }
        public int DblBuf { get; set; }
        public int ReadClr { get; set; }
        public void Apply(bool forceWrite) { }
    }
    /// <summary>One field of an ARB sequence: Length samples of a data source (a memory segment, a
    /// long waveform or the terminate code) in a data format, with the data marks it raises. It keeps
    /// what it is given.</summary>
    public partial class Field
    {
        public Field(bool loop, global::Agilent.CommonBaseband.HWControl.ArbDataFormat format, global::Agilent.CommonBaseband.HWControl.ArbDataSource source, uint length, int arg4, int arg5, global::Agilent.CommonBaseband.HWControl.MemorySegment memorySegment, int dataMarks)
        {
            Loop = loop; Format = format; Source = source; Length = length; Arg4 = arg4; Arg5 = arg5; MemorySegment = memorySegment; DataMarks = dataMarks;
        }
        public bool Loop { get; }
        public global::Agilent.CommonBaseband.HWControl.ArbDataFormat Format { get; }
        public global::Agilent.CommonBaseband.HWControl.ArbDataSource Source { get; }
        public uint Length { get; }
        public int Arg4 { get; }
        public int Arg5 { get; }
        public global::Agilent.CommonBaseband.HWControl.MemorySegment MemorySegment { get; }
        public int DataMarks { get; }
    }
    /// <summary>The fields of a sequence, in order.</summary>
    public partial class FieldList : global::System.Collections.Generic.List<global::Agilent.Physics.Field>
    {
    }
    /// <summary>Capabilities of a digitizer FPGA; callers keep and compare their names.</summary>
    public enum FpgaCapability { NotSet, DDR, Standard, INTERNAL, EspH, DCBypass4900 }
    public enum FrequencyReferenceLockStatus { Locked, Undetermined, NotApplicable, Unlocked, Vcxo100MHzUnlocked, Vcxo100MHzLocked, SecondLOUnlocked, SecondLOLocked, Ref100MHzFailedToLock, Ref100MHzLock, SecondLOFailedToLock, SecondLOLock, Lock, FailedToLock, Unknown, UnlockedUnknownCause, LockedFullValidation, Ref100MHzUnlocked, Ref100MHzLocked, VCXOUnlocked, VCXOLocked }
    public enum FrequencyReferenceType { AnalogSource, Internal, ExternalRF, InternalReference, ExternalPulse, ExternalReference, Internal10MHz, ExternalPPS, UnknownType, InternalSingleSynthesizer, ExternalDivided }
    /// <summary>The gate methods. GMLogAmp, the method of a gate config that nobody set (the
    /// ungated alignment acquisitions keep it), is the gate switched off: it shares Disable's value.
    /// TriggeredGate, the frequency counter's gate that one CPU trigger opens for its length, is the
    /// digitizer gate's Disable method too (with source None, which GateAndImmediateTrigger names).</summary>
    public enum GateMethod { Gate, Hardware, Software, FullGate, None, UnGated, NUDGE, SupersweepGate, Hybrid, VideoAveragingGating, Normal, LO, CPU, FSM, Disable, TriggeredModeHardware, LODivert, GMLogAmp = Disable, TriggeredGate = Disable }
    public enum GateSlope { Positive, Negative, GSPositive }
    public enum GateSource { RFBurstGateTrigger, IQ_RBW, Ext1, Ext2, ExtRF, LO, Periodic, FreeRun, BurstCarrier, Frame, None, Video, WidebandTvTrigger, IF1, External1, External2, AlwaysArmed, ExternalMD0, ExternalMD1, ExternalMD2, ExternalMD3, ExternalMD4, ExternalMD5, ExternalMD6, ExternalMD7, GateSourceOff, GSRF, GateAndImmediateTrigger = None }
    public enum GateType { Peak, Gated, Edge, Time, UnGated, LOMODE, Off, SWEEP, Rising, Pulsed, Auto, LevelSensitive, GatedPeriod, PeriodComplete, GTStandard }
    public partial class GeneralRequirement
    {
        public object Name { get; set; }
    }
    public partial interface ICustomConstructionPolicy
    {
    }
    /// <summary>A channel filter as a receiver combines it: length, delay, mode and time-domain taps.</summary>
    public interface IFilterSpec
    {
        double Delay { get; set; }
        int TapCount { get; set; }
        global::Agilent.CommonBaseband.HWControl.Filter.FilterModes Mode { get; set; }
        /// <summary>Writes the taps into coef (complex taps interleaved, real part first).</summary>
        void GetTimeCoef(double[] coef);
    }
    /// <summary>The IF path types the host names (analog, digital and wideband IF paths). The names the code takes for
    /// one path share its value: DIF40 and sacqDAQSecondIF (the EMC generators' names) are the 40 MHz wideband digital IF.</summary>
    public enum IFTypes { Default, EvenOptions, Normal, NarrowBand, TwentyFiveMhz, Fifty, AuxiliaryWideBand, Acquisition, DIF_160_Wide, DIF_1G, DIF_40_Medium, DIF_25_Narrow, Signal, UWBIFOUT, OneGHzWide, BYPASS, NARROW, SHORT, DUAL_HALF_BW, MED, WIDE, TRIWIDE, WidebandIF1, DigitalIFPathIQAC, DigitalIFPathIQEX, All, AuxWideBand, WideBand, MedBandWide, DirectDigitizeIF, MBIF, AuxilliaryWBIF, WBIF, Zif, Hif, ZifNarrowBand, WideIF, Digital, IF_10p7MHz, WBandIF70, NBandIF70, ESG_SNBandIF70, NBandIF, NBIF, MBIF2Cascaded, MBIF1Cascaded, Detector, DigRaw, SVALandAnalysisIQ, SVALandMagPhase, ADCRaw, ContinuousUnDecimated, ContinuousDecimated, Video, IfAD, LOW_IF_255MHZ, IFType1, Full, DCBypassWideband, DCBypassUltraWideband, Standard, sacqDAQ, sacqNative, sacqT2DAQ, ExternalWBDIF, Auto, AnalogDefault, AnalogWideBand, DigitalWideBand, Wide, Narrow, DigitalLowDefault, DigitalLowNarrow, DigitalLowAuxiliary, EWB, DigitalIFNB, DigitalIFMB, DigitalIF, DigitalIFWB, RF, Synthetic, Millimeter, INTERNAL1, WBDIF, NarrowBandIF, WIDEBAND_ANALOG_IF, Arbitrary, IF, DIF25, DIF10, BWVEX, DIF80, ExternalDIF, Dir4G, DirAux, EnumIFTypes_None, Direct3G, Direct25, WideBandwidth, DIF400, Type4kMHz, Wideband, DIF100, wideIfPulse, MultiBand, DualWideBand, Undefined, DIF40 = DigitalWideBand, sacqDAQSecondIF = DigitalWideBand }
    public enum IQStreamingState { On, Play, Off, LeaveOn, Disabled, OFF, DATA_READY_ONLY, GLITCH_THEN_DATA_READY }
    /// <summary>The LO modes. Names the code takes for one mode share its value: the DDS synthesizer,
    /// segment and controller names of its wideband, narrow wideband and low noise PLL modes (the
    /// transition mode is the standard DDS mode), the YTO loop modes (SLN, SLW, DLN, DLW; the
    /// dual-loop ones are dual-loop YTO configurations) and the wide- and narrow-loop modes of the
    /// double VCO families.</summary>
    public enum LOMode { StepStep, SynthNonTracking, NormalNonTracking, PLL, PLLAmplitudeCorrected, PLLSweptDDS, XOnly, DDS, WBPLLW, XOnlyDDS, StandardDDS, LNPLL, WBPLLW_WO_PLL, XOnlyPLL, WBPLLN, WBPLLNNoSSM, ExternalPhaseLock, ExternalPhaseLockAssisted, SingleWide, LoMode1Copy, DualWide, FilteredDualVCO, AlignmentDualVCO, AlignmentDualYTO, DecoupledFilteredDualVCO, SingleSlow, DualSlow, SingleLoop, FineTuned, SingleLoopDigital, DualLoop, DualLoopLowBW, Fast, StepTuned, ConstantBandwidth, Normal, MidBandwidth, Narrowband, NbRemote, Norm, NormalTracking, SynthTracking, FineTune, Coarse, Tune, Mode1, Mode0, Mode2, Mode3, WBPLLSweptDDS = WBPLLW, LowNoisePLLSweptDDS = LNPLL, XOnlySweptDDS = XOnlyPLL, SweptSingle = SingleSlow, SteppedLow = SingleSlow, SweptStepsSingle = SingleWide, SteppedWide = SingleWide, DualSingle = DualSlow, DeepLow = DualSlow, FilteredDualYTO = DualSlow, Dual = DualWide, DeepWide = DualWide, DecoupledFilteredDualYTO = DualWide, Normal_100MHz = Fast, Averaging = Fast, ExternalMixing_25MHz = FineTune, Ultra = FineTune, LowPhaseNoise_200MHz = Norm, Free = Norm, LowPhaseNoiseForFFT_50MHz = Coarse, Phase = Coarse, Stepped = WBPLLW, WBPLL = WBPLLN, Wide_NarrowNarrow = WBPLLN, Narrow = LNPLL, Wide_Narrow = StandardDDS }
    public partial class MaskField
    {
        public int Run0 { get; set; }
        public int Trig0 { get; set; }
        public int Idle0 { get; set; }
        public int Run1 { get; set; }
        public int Trig1 { get; set; }
        public int Idle1 { get; set; }
        public int SyncTrig { get; set; }
        public int Pulse { get; set; }
    }
    public partial class Meas0
    {
        public int Ctrl { get; set; }
        public int BlocksRegister { get; set; }
        public int Blocks { get; set; }
        public int Hist { get; set; }
        public int TrigDelay { get; set; }
        public int MagTrigMode { get; set; }
        public int Pack { get; set; }
        public int Accumulate { get; set; }
        public void Apply(bool forceWrite) { }
        public int IShift { get; set; }
        public int QShift { get; set; }
        public int BlockFill { get; set; }
        public uint Sum { get; set; }
        public uint SampleSelectEnable { get; set; }
        public int SegmentCount { get; set; }
    }
    public partial class MemoryManager
    {
        /// <summary>A segment of count elements; the stand-in gives each caller an array of its own.</summary>
        public static global::Agilent.Common.MemoryManager.ArraySegmentEx<double> GetSegmentDouble(int count) { return new global::Agilent.Common.MemoryManager.ArraySegmentEx<double>(new double[count], 0, count); }
        public static global::Agilent.Common.MemoryManager.ArraySegmentEx<int> GetSegmentInt(int count) { return new global::Agilent.Common.MemoryManager.ArraySegmentEx<int>(new int[count], 0, count); }
        public static object ArrayManagerDouble { get; set; }
        public static global::Agilent.Common.MemoryManager.ArraySegmentEx<float> GetSegmentFloat(int count) { return new global::Agilent.Common.MemoryManager.ArraySegmentEx<float>(new float[count], 0, count); }
        public static void ClearSegment(object compensationbuffer1) { }
    }
    public enum MuxConnections { None, DISABLE_ALL, WB_IF1_1, MIXED_DECIMATED, Off, A2I, A2T, B2T }
    public enum OffLowMedHigh { Off, OFF }
    public enum OutputDataTypeEnum { Complex, dbl, flt, fpt, MagSquared, ComplexFloat32, POLAR, I_ONLY, Q_ONLY, IQ }
    /// <summary>An abort handler for one of several parallel tasks: it answers with the abort state of the handler it was made from.</summary>
    public partial class ParallelAbortHandler : global::Agilent.Physics.AbortHandler, global::System.IDisposable
    {
        private readonly global::Agilent.Physics.AbortHandler m_parent;
        public ParallelAbortHandler(global::Agilent.Physics.AbortHandler abortHandler) { m_parent = abortHandler; }
        public override global::System.Threading.AutoResetEvent getAbortEvent(ref bool abortFlag) { return m_parent != null ? m_parent.getAbortEvent(ref abortFlag) : base.getAbortEvent(ref abortFlag); }
        public override void releaseAbortEvent() { if (m_parent != null) m_parent.releaseAbortEvent(); }
        public override bool abortRequested() { return m_parent != null ? m_parent.abortRequested() : base.abortRequested(); }
        public void Dispose() { }
    }
    public enum PeriodTrigSyncSource { RFBurstPeriodSync, Video, FrameSyncGSM, FrameSyncEDGE, FrameSyncNADC, FrameSyncVideo, RFBurst, ExtTrig2Port, ExtTrig1Port, CardCageTrigger, Trigger, WideBandInternalTVTrigger, Frame, External1, BurstCarrier, CXAXMTrigger1, CXAXMTrigger2, CXAXMTrigger3, CXAXMTrigger4, CXAXMTrigger5, CXAXMTrigger6, CXAXMTrigger7, CXAXMTrigger8, EdgeTrigger, Internal, Lan, VideoTrig, AoTimerTrig, BackPlaneTrig, GetFrameSyncFromFPGA, GsmSync, PacketSync, LTESync, Ieee80211aSync, SignalIdDownlinkSync, Off, SACQ_SENT_SPEED_FAST, SACQ_SENT_SPEED_FASTEST, SACQ_SENT_SPEED_NORMAL, SACQ_SENT_SPEED_SLOW, SACQ_SENT_SPEED_SLOWEST, SACQ_SENT_PERIOD_FROM_RECEIVER, None, FreeRun, PeriodicExternal, PeriodicInternal, Digital0, Aux0, RFBurstTrigger, ExtPXITrigIn0, ExtPXITrigIn7, Calibrator, Fixed10Mhz, PpsOut, PulseOut, Line, EventLink, Pass, P2PTrigSyncPeriod, TDMA, Pulse, ExternalSweptTrigger, ExternalGatedTrigger, ExternalSettletTrigger, WBBurstArbExtTrig, AnalogIQ, WidebandModuleEventTrigger, WidebandModuleExtRefClock, WidebandModuleADCOutClock, WidebandModuleSettletSyncPulse, WidebandModuleMarker, WidebandModuleMarkerBar, WidebandModuleIntanfermentApRt, WidebandModuleIntanferment40MHz, RFWBBurst, ExtSrc, ExtSrcEdge, External3, ExtInput2, ExtInput1, PSFrame }
    public enum PowerChannelFilterType { BoxCar, RootRaisedCosine, Fast, Normal }
    /// <summary>How a channel power is measured: FFT in the receiver's hardware or in software, or by power accumulation.</summary>
    public enum PowerMeasurementMethod { HardwareFft, PowerAccumulation, SoftwareFft }
    /// <summary>Whether the power measurement picks its resolution bandwidth or is given it.</summary>
    public enum PowerResolutionBandwidthMode { Auto, Manual }
    /// <summary>The detector of a power measurement.</summary>
    public enum PowerDetectorType { Average, Peak }
    public enum PowerRequestFunction { WeightedHardware, WeightedSoftware, SoftwareBoxCar, Power, Peak, Frequency, XdBBandwidth, SpectralDensity, OccupiedBandwidth }
    public enum PreAmpMode { Off, OnHigh, OnLow, Low, On, Placeholders, None, preAmpOn, preAmpOff }
    /// <summary>A measured step of a step calibration: the complex samples of the step response.</summary>
    public partial class RawStepResult
    {
        public global::Agilent.CommonBaseband.DspLib.Complex[] StepData { get; set; }
    }
    public enum RBWType { Gaussian, FFT, FlatTop, Gaussian10dB, Gaussian60dB, Flattop, Custom }
    public enum ReceiverExternalTrigger { SignalTriggerA, None, RxTrigIn1, RxTrigIn2, RxTrigIn3, FrontPanelTrigger, Trigger0 }
    public partial class ReceiverMemoryManager
    {
        /// <summary>A new segment of the receiver's capture memory (its size and kind are not kept by the stand-in).</summary>
        public global::Agilent.CommonBaseband.HWControl.CaptureMemorySegment Allocate(int size, object memoryType) { return new global::Agilent.CommonBaseband.HWControl.CaptureMemorySegment(); }
    }
    public partial class ReceiverOptions
    {
        public static object Adc { get; set; }
        public static object Off { get; set; }
        public static object None { get; set; }
        public static object NoAbort { get; set; }
        public static object ADCOnly { get; set; }
        public static object IF10000 { get; set; }
        public static object NORMAL { get; set; }
    }
    public partial class ReceiverTriggerRegister
    {
        public int Mask { get; set; }
        public bool Level { get; set; }
        public int Stretch { get; set; }
        public global::Agilent.Physics.MaskField MaskField { get; set; } = new global::Agilent.Physics.MaskField();
        public bool Invert { get; set; }
    }
    public enum ReportEnumType { PhysicsProgrammingError, Warning, ER_MISMATCH, REPORT_MEAS_CFGR_ERROR_TUNING_TIMED_OUT, TestFailure, PHYSICS_ERROR_LM, CONSTRUCTION_ERROR, ERR_FATAL, ERROR_DETECTED, HW_ERR_T_INITIALIZATION_FAILED, REPORT_MEAS_CFGR_WARNING_LICENSE_REPORTER, Driver, HardwareError, ModuleMissing, DriverInitFailure, InternalFailure, TERMINAL_CONSTRUCTION_ERROR, ReportError, FpgaVersionFail, CalDataFail, ERR_SW_BUG, REPORT_ERROR, Report_Failure, LogicError, REPORT_WARNING, Fatal, HWFailure, InvalidParameter, InstrumentFault, SRQ_FATAL, GUI_FATAL, ERRORMSG, RE_BinarySacq_BackEnd_Adjusted_Value, ERRORTYPE, HARDWARE_FAILURE, AudioDigitizerRecieverTruncation, HARDWARE, Critical, ERROR, FETAL, HardwareFailure, REPORT_HAL_INIT_FAILED, REPORT_HAL_INIT_EXCEPTION, WARNING_LOG, Alert, CalibrationError, Error, WARNING, eRptListSeqResultsInvalid, rptMEAS, rptSIGACQ, Physics_AcquisitionHWLimitMet, RequestedConfigNotSettable, ERROR_CLASS_SOFTWARE_HARD }
    public partial class RequirementsFactory
    {
        public RequirementsFactory(string arg0) { }
        public void Build() { }
        public void Bind(string[] arg0, string[] arg1, string productFamily, string[] options) { }
        public global::System.Collections.ArrayList GetValidRequirements() { return default; }
        public RequirementsFactory() { }
    }
    /// <summary>Preselector filter bands; RFPRESEL_BAND_NONE (-1) is no band lock, the filter band follows the sweep.</summary>
    public enum RFPresel_BandLockEnum { RFPRESEL_BAND_NONE = -1, Unknown, RadiatedF1, RadiatedF2, RadiatedF3, RadiatedF4, RadiatedF5, RadiatedF6, RadiatedHP, Default, RFPRESEL_BANDLOCK_MIN, RFPRESEL_BANDLOCK_RADIATED_1, RFPRESEL_BANDLOCK_RADIATED_2, RFPRESEL_BANDLOCK_RADIATED_3, RFPRESEL_BANDLOCK_RADIATED_4, RFPRESEL_BANDLOCK_RADIATED_5, RFPRESEL_BANDLOCK_RADIATED_6, RFPRESEL_BANDLOCK_RADIATED_7, RFPRESEL_BANDLOCK_RADIATED_8, RFPRESEL_BANDLOCK_RADIATED_9, RFPRESEL_BANDLOCK_RADIATED_10, RFPRESEL_BANDLOCK_RADIATED_11, RFPRESEL_BANDLOCK_RADIATED_12, RFPRESEL_BANDLOCK_RADIATED_13, RFPRESEL_BANDLOCK_RADIATED_14, RFPRESEL_BANDLOCK_RADIATED_15, RFPRESEL_BANDLOCK_RADIATED_16, RFPRESEL_BANDLOCK_RADIATED_17, RFPRESEL_BANDLOCK_RADIATED_18, RFPRESEL_BANDLOCK_RADIATED_19, RFPRESEL_BANDLOCK_RADIATED_20, RFPRESEL_BANDLOCK_RADIATED_21, RFPRESEL_BANDLOCK_RADIATED_22, RFPRESEL_BANDLOCK_RADIATED_23, RFPRESEL_BANDLOCK_RADIATED_24, RFPRESEL_BANDLOCK_RADIATED_25, RFPRESEL_BANDLOCK_RADIATED_26, RFPreselFilter13G9, RFPreselFilter14G8, RFPreselFilter15G7, RFPreselFilter16G0, RFPreselFilter17G1, RFPreselFilter18G2, RFPreselFilter19G3, RFPreselFilter20G4, RFPreselFilter21G5, RFPreselFilter22G6, RFPreselFilter23G, RFPreselFilter24G, RFPreselFilter25G, RFPreselFilter26G4, RFPreselFilter27G5, RFPreselFilter28G6, RFPreselFilter29G7, RFPreselFilter30G8, RFPreselFilter31G9, RFPreselFilter32G0, RFPreselFilter33G1, RFPreselFilter34G2, RFPreselFilter35G3, RFPreselFilter25G1_Clip, RFPreselFilter26G1_Clip, RFPreselFilter27G1_Clip, RFPreselFilter28G1_Clip, RFPreselFilter29G1_Clip, RFPreselFilter30G1_Clip, RFPreselFilter31G1_Clip, RFPreselFilter32G1_Clip, RFPreselFilter33G1_Clip, RFPreselFilter34G1_Clip, RFPreselFilter351G1_Clip, RFPreselFilter352G1_Clip, RFPreselFilter36G1_Clip, RFPreselFilter353G1_Clip, RFPreselFilter354G1_Clip, RFPreselFilter355G1_Clip, RFPreselFilter356G1_Clip, RFPreselFilter357G1, RFPreselFilter358G1, RFPreselFilter24G1_Clip, RFOPTLO, RFULLO, Band1, Band2, Band3, Band4, Band5, Band6, Band7, Band8, Band9, RFPRESEL_BAND_RADIATED_3GHZ, RFPRESEL_BAND_RADIATED_3_6GHZ, RFPRESEL_BAND_CONDUCTED_150KHZ, RFPRESEL_BAND_CONDUCTED_1MHZ, RFPRESEL_BAND_CONDUCTED_2MHZ, RFPRESEL_BAND_CONDUCTED_5MHZ, RFPRESEL_BAND_CONDUCTED_8MHZ, RFPRESEL_BAND_CONDUCTED_11MHZ, RFPRESEL_BAND_CONDUCTED_14MHZ, RFPRESEL_BAND_CONDUCTED_17MHZ, RFPRESEL_BAND_CONDUCTED_20MHZ, RFPRESEL_BAND_CONDUCTED_24MHZ, RFPRESEL_BAND_CONDUCTED_28MHZ, RFPRESEL_BAND_RADIATED_70MHZ, RFPRESEL_BAND_RADIATED_150MHZ, RFPRESEL_BAND_RADIATED_300MHZ, RFPRESEL_BAND_RADIATED_600MHZ, RFPRESEL_BAND_RADIATED_1GHZ, RFPRESEL_BAND_RADIATED_2GHZ, UNDEFINED_BAND, Filt_3DOT28GHzPBF_CH, Filt_3DOT6GHzPBF_CH1, Filt_3DOT6GHzPBF_CH2, Filt_TestBand, Filt_6GHzEBF_DIF, Filt_6GHzLPF_SE, Filt_7DOT5GHzPBF_CH3, Filt_7DOT5GHzPBF_CH4, Filt_10GHzLPF, Filt_13GHzPBF_CH5, Filt_13GHzPBF_CH6, Filt_13GHzPBF_CH7, Filt_13GHzPBF_CH8, Filt_13GHzPBF_CH9, Filt_15GHzEBF_DIF, Filt_20GHzLPF_SE, Filt_26DOT5GHzLPF_SE, Filt_65GHzLPF_DIF, Filt_34GHzPBF_CH, Filt_35DOT2GHzPBF_CH10, Filt_35DOT2GHzPBF_CH11, Filt_40GHzEBF_DIFF, Filt_43DOT5GHzPBF_CH12, Filt_43DOT5GHzPBF_CH13, Filt_50GHzLPF_SE, Filt_55GHzLPF_DIF, Filt_150kHzLowOverloadRadPath, Filt_500MHzLowOverloadRadPath, Filt_30MHzLowOverloadRadPath, Filt_100MHzLowOverloadRadPath, Filt_150kHzLowOverloadCondPath, Filt_500MHzLowOverloadCondPath, Filt_30MHzLowOverloadCondPath, Filt_100MHzLowOverloadCondPath, Filt_EmiBypassedPath, Filt_EmiDefault, Filt_150kHzLowOverloadOn1024DAC_RadPath, Filt_150kHzLowOverloadOn1024DAC_CondPath, Filt_3DotX8GHzBypassedPath_RadPath, Filt_3DotX8GHzBypassedPath_CondPath, Filt_Band0To3DotX8GHzBypassedPath_RadPath, Filt_Band0To3DotX8GHzBypassedPath_CondPath, Filt_EmiBypassedPath_SampleMode, Filt_NoBand, RF_PRESEL_BANDLOCK_BAND_UNDEFINED, None, LowBand1, HighBand1_1, HighBand1_2, WideBand1, LowPass, HighBand2_1, HighBand2_2, HighBand2_3, HighBand2_4, HighBand2_5, HighBand2WideBand, LowPass_StartBand1, HighBand2_6, HighBand2_7, RFPresel_FR3_20000000_3600000000_HighBand, RFPresel_AutoBandLock, RFPresel_FR4_0_150000_Radiated, RFPresel_FR4_150000_12000000_Radiated, RFPresel_FR4_12000000_30000000_Radiated, RFPresel_FR4_30000000_52000000_Radiated, RFPresel_FR4_52000000_75000000_Radiated, RFPresel_FR4_75000000_120000000_Radiated, RFPresel_FR4_120000000_165000000_Radiated, RFPresel_FR4_165000000_210000000_Radiated, RFPresel_FR4_210000000_255000000_Radiated, RFPresel_FR4_255000000_300000000_Radiated, RFPresel_FR4_300000000_475000000_Radiated, RFPresel_FR4_475000000_650000000_Radiated, RFPresel_FR4_650000000_825000000_Radiated, RFPresel_FR4_825000000_1000000000_Radiated, RFPresel_FR4_1000000000_1600000000_Radiated, RFPresel_FR4_1600000000_2500000000_Radiated, HighBand2_8, HighBand2_9, Radiated_1G_1000000000_2000000000, Radiated_3G7_2000000000_3600000000, NotSupportedInHW, Conducted_Cxx20_150000, Conducted_Cxx150000_1000000, Conducted_Cxx1000000_2000000, Conducted_Cxx2000000_3000000, Conducted_Cxx3000000_5000000, Conducted_Cxx5000000_8000000, Conducted_Cxx8000000_11000000, Radiated_R9_10000000_30000000, Radiated_R8_30000000_70000000, Radiated_R7_70000000_150000000, Radiated_R6_150000000_300000000, Radiated_R5_300000000_600000000, Radiated_R4_600000000_1000000000, RF1_InputThru, NotLocked }
    public enum RFPresel_CalPathEnum { RFPRESEL_CALPATH_INPUTPORT, RFPRESEL_CALPATH_NONE, RFPRESEL_CALPATH_YTF, RFPresel_CA_LISN_OUT_Path, RFPresel_CA_EXTERNAL_OUT_Path, RFPresel_CA_RADIATED_OUT_Path, Through }
    /// <summary>
    /// The receiver's real-time spectrum part: which measurements run, the FFT window and overlap,
    /// histogram and display settings. It keeps what it is set to; nothing reaches a board.
    /// </summary>
    public partial class RTSA
    {
        /// <summary>Measurements the real-time part can run; several may be active at once.</summary>
        [global::System.Flags]
        public enum MeasurementType { None = 0, RTSA = 1, RawFFTBufferIO = 2, RawPvTBufferIO = 4, HistogramFFTBufferIO = 8, Spectrogram = 16, PowerVsTime = 32, Histogram = 64, FMT = 128 }
        /// <summary>Where the frequency mask trigger is: off, armed with its pre-trigger collected, or triggered.</summary>
        public enum FMTTriggerStateType { Disabled, PreTriggered, Triggered }
        public FMTTriggerStateType FMTTriggerState { get; set; }
        /// <summary>Slices after (positive) or before (negative) the trigger that a power-versus-time capture starts.</summary>
        public int TriggerDelaySlices { get; set; }
        /// <summary>Whether the power-versus-time capture triggers on magnitude, and whether its trigger is aligned with the spectrogram's.</summary>
        public bool PvTMagnitudeTrigger { get; set; }
        public bool AlignPvTSpectrogramTrigger { get; set; }
        /// <summary>Pre-trigger slices the last trigger found collected, and the bin of the trigger within its slice (none without a board).</summary>
        public long PreTriggerSlicesCollected() { return 0; }
        public long PreTriggerSliceBin() { return 0; }
        /// <summary>The lengths the current FFT window can take (here the one set).</summary>
        public int[] WindowLengths { get { return new[] { WindowLength }; } }
        /// <summary>The window's resolution bandwidth in FFT bins: the stand-in's window (none) is rectangular, one bin.</summary>
        public double WindowRbwRatio { get { return 1.0; } }
        /// <summary>The smallest amplitude scale the display takes (1: no scaling).</summary>
        public double MinAmplitudeScale() { return 1.0; }
        public global::Agilent.Physics.RTSA.MeasurementType ActiveMeasurements { get; set; }
        public bool IsMeasurementActive(global::Agilent.Physics.RTSA.MeasurementType measurement) { return (ActiveMeasurements & measurement) == measurement; }
        public bool Available { get; set; }
        public bool AutoSwapping { get; set; }
        public bool CompressOverflowHistogram { get; set; }
        public bool FFTBlockingEnabled { get; set; }
        public bool LinearMode { get; set; }
        public double LinearMultiplier { get; set; }
        public bool OverlapEnabled { get; set; }
        public int OverlapPoints { get; set; }
        public global::Agilent.SAPhysics.RealTimeSA.FFTWindowType Window { get; set; }
        public int WindowLength { get; set; }
        public int WindowShiftFactor { get; set; }
        public int GainShiftFactor { get; set; }
        public int FrequencyBins { get; set; }
        public int AmplitudeBins { get; set; }
        public int NumFFTsPerUpdate { get; set; }
        public double HistogramUpdateRate { get; set; }
        public int PvTSamplesPerBin { get; set; }
        public int PostTriggerSlices { get; set; }
        public global::System.Tuple<long, uint> PvTTriggerLocation { get; set; }
        public global::Agilent.CommonBaseband.HWControl.DetectorModeType DetectorMode { get; set; }
        public global::Agilent.CommonBaseband.HWControl.DetectorModeType PvtDetectorMode { get; set; }
        /// <summary>Display scaling, kept in the units the caller converts to (dB offset, amplitude scale).</summary>
        public double DisplayOffset { get; set; }
        public double DisplayMultiplier { get; set; }
        public double AmplitudeOffsetToDisplayOffset(double amplitudeOffset) { return amplitudeOffset; }
        public double AmplitudeScaleToDisplayMultiplier(double amplitudeScale) { return amplitudeScale; }
        public double FMTAmplitudeOffset { get; set; }
        public double FMTCenterFrequency { get; set; }
        public int FMTDisplayedBinsStart { get; set; }
        public int FMTDisplayedBinsStop { get; set; }
        /// <summary>Keeps the FFT window and its length; the IF bandwidth and the RBW limit are not used by the stand-in.</summary>
        public void SetupWindow(global::Agilent.SAPhysics.RealTimeSA.FFTWindowType window, int windowLength, double ifBandwidth, double maxRbw)
        {
            Window = window;
            WindowLength = windowLength;
        }
        /// <summary>
        /// Fits the slice time to whole 1024-point FFTs advanced by (1024 - overlapPoints) samples at
        /// acquisitionRate: returns the slice time used, with the samples per slice, the FFTs per
        /// slice and the overlap used.
        /// </summary>
        public double AdjustSliceTime(double acquisitionRate, double clockRate, double requestedSliceTime, out uint timeStep, out uint fftsPerUpdate, uint overlapPoints, out uint overlap)
        {
            overlap = overlapPoints < 1024 ? overlapPoints : 0;
            uint pointsPerFFT = 1024 - overlap;
            double fftTime = pointsPerFFT / acquisitionRate;
            fftsPerUpdate = (uint)global::System.Math.Max(1.0, global::System.Math.Ceiling(requestedSliceTime / fftTime));
            timeStep = fftsPerUpdate * pointsPerFFT;
            return fftsPerUpdate * fftTime;
        }
    }
    public enum ScaleType { Sublog, Linear, LOG }
    /// <summary>One entry of a channel's ARB sequence list: its fields, the marks it raises, the
    /// entry that follows, how often it repeats, whether a trigger advances it and whether it plays
    /// until aborted. It keeps what it is given.</summary>
    public partial class Sequence
    {
        public Sequence(global::Agilent.Physics.FieldList fields, int marks, int nextSequence, int repetitions, bool triggeredAdvance)
            : this(fields, marks, nextSequence, repetitions, triggeredAdvance, false) { }
        public Sequence(global::Agilent.Physics.FieldList fields, int marks, int nextSequence, int repetitions, bool triggeredAdvance, bool continuousAbort)
        {
            FieldList = fields; Marks = marks; NextSequence = nextSequence; Repetitions = repetitions; TriggeredAdvance = triggeredAdvance; ContinuousAbort = continuousAbort;
        }
        public int NextSequence { get; set; }
        public global::Agilent.Physics.FieldList FieldList { get; set; }
        public bool TriggeredAdvance { get; set; }
        public int Marks { get; set; }
        public int Repetitions { get; set; }
        public bool ContinuousAbort { get; set; }
    }
    /// <summary>A channel's ARB sequence list, in play order.</summary>
    public partial class SequenceList : global::System.Collections.Generic.List<global::Agilent.Physics.Sequence>
    {
    }
    public partial class SettledWait
    {
        public static object never { get; set; }
        public static object Enabled { get; set; }
        public static object Disabled { get; set; }
    }
    /// <summary>
    /// The two shared card-cage trigger lines that the shared trigger manager lends (or none).
    /// Each board's code names the lines in its own words (its line 1 and line 2), so those names
    /// share the line's value, as do the spellings of no line.
    /// </summary>
    public enum SharedCardCageTrigger { None, Gaz2Trig_1, Gaz2Trig_2, Trigger, Sync, Both, Off = None, NONE = None, OFF = None, NotConnected = None, NoTrigger = None, TrigLine_None = None, Trigger_A = Gaz2Trig_1, Trig1 = Gaz2Trig_1, TRIG_1 = Gaz2Trig_1, TRIG_OUT1 = Gaz2Trig_1, T2SHRD1DATA = Gaz2Trig_1, ScctTrigger1 = Gaz2Trig_1, TrigLine0 = Gaz2Trig_1, TrigLine_0 = Gaz2Trig_1, Card1 = Gaz2Trig_1, Cctrig01 = Gaz2Trig_1, Lo1 = Gaz2Trig_1, Trigger_B = Gaz2Trig_2, Trig2 = Gaz2Trig_2, TRIG_2 = Gaz2Trig_2, TRIG_OUT2 = Gaz2Trig_2, T2SHRD2DATA = Gaz2Trig_2, ScctTrigger2 = Gaz2Trig_2, TrigLine1 = Gaz2Trig_2, TrigLine_1 = Gaz2Trig_2, Card2 = Gaz2Trig_2, Cctrig23 = Gaz2Trig_2, Lo2 = Gaz2Trig_2 }
    public enum SignalInput { Preselected100MHzOut, Preselected30MHzOut, Preselected321point4MHzOut, Preselected64MHzOut, Unused, ArbitraryPath, ExternalMixerTestPath, ExternalMixerY, ExternalMixer2, ExternalMixer3, SecondInput, RfIn, Sec2In, Milter, InputConnector, IBHNRF, IBHNRFSecondary, ExternalMixer, Rf50Ohm2, CalDiode, CalSourceSignalPath, CalSourceLowBandPresel, Unknown, ECal, NoiseSource, IF1OffBoard, RFIO1MainInput, Off, External, RFInput, ExternalMixerCoaxialInput, ExternalHybridIFInput, ExternalMixerDynamicRangeInput, SignalInput2, SignalInput4, SignalInput3, Input2, Power_Split_1, Power_Split_2, Power_Split_3 }
    /// <summary>The commands a source takes (Source.Command, or written to its FPGA's command register).</summary>
    public enum SourceCommand { Start = 1, Abort = 2, Thrust = 3 }
    /// <summary>Events a source raises, one bit each; All is every bit.</summary>
    [global::System.Flags]
    public enum SourceEvent
    {
        TIMER = 1 << 0, PrelevelComp = 1 << 1, Fault = 1 << 2, apoLoadComplete = 1 << 3, apoSyncPoint = 1 << 4, apoPreLoadPulse = 1 << 5,
        WaitingForTrigger = 1 << 6, Triggered = 1 << 7, ControlStreamState = 1 << 8, Trigger = 1 << 9, All = ~0
    }
    /// <summary>
    /// Which marks raise a source signal or trigger generator: Mask is the whole mask word and each
    /// mark is a field of it (DataMark the four data marker bits 0-3, then one bit each for the
    /// period, sequence, control and trigger marks), so Mask = 0 clears them all.
    /// </summary>
    public partial class SourceMarkMask
    {
        public int Mask { get; set; }
        public int DataMark { get { return Mask & 0xF; } set { Mask = (Mask & ~0xF) | (value & 0xF); } }
        public int PeriodMark { get { return Bit(4); } set { SetBit(4, value); } }
        public int SequenceMark { get { return Bit(5); } set { SetBit(5, value); } }
        public int CtrlMark { get { return Bit(6); } set { SetBit(6, value); } }
        public int TrigMark { get { return Bit(7); } set { SetBit(7, value); } }
        private int Bit(int bit) { return (Mask >> bit) & 1; }
        private void SetBit(int bit, int value) { Mask = (Mask & ~(1 << bit)) | ((value & 1) << bit); }
    }
    public enum SourceTriggerSource { Internal_ASG, External1, External2, BusTriggerLine0, PossibleValues, SSBuiltIn, External, TSPoint }
    /// <summary>A filter of a standard shape. The host designs its taps from shape, alpha and
    /// bandwidth; that design is not had here, so GetTimeCoef writes no taps.</summary>
    public partial class StandardFilterSpec : global::Agilent.Physics.IFilterSpec
    {
        public double Alpha { get; set; }
        public double Bandwidth { get; set; }
        public double Delay { get; set; }
        public global::Agilent.CommonBaseband.HWControl.Filter.FilterShapes Shape { get; set; }
        public int TapCount { get; set; }
        public global::Agilent.CommonBaseband.HWControl.Filter.FilterModes Mode { get; set; }
        public void GetTimeCoef(double[] coef) { }
    }
    public enum SyncConfig { source, destination, none, SyncHierarchical, SyncNormal, SyncWithInsyncIn, LostOfWorld, InternalSettling, ExternalSettling, Local }
    public partial class SyncModes
    {
        public static object Slave { get; set; }
        public static object CyclesSynchronized { get; set; }
        public static object Normal { get; set; }
        public static object Paired { get; set; }
    }
    public partial class SyncScopes
    {
        public static object AllChannels { get; set; }
        public static object FME_SCOPE { get; set; }
        public static object STANDARD { get; set; }
        public static object Acquisition { get; set; }
        public static object SynchronizeBasic { get; set; }
        public static object SynchronizeOptimal { get; set; }
        public static global::Agilent.Physics.SyncScopes LocalMultiChannel { get; set; }
        public static global::Agilent.Physics.SyncScopes Global { get; set; }
        public static global::Agilent.Physics.SyncScopes Local;
        public static global::Agilent.Physics.SyncScopes Instrument;
    }
    public enum TriggerModeEnum { External, HIP_Trigger, ForcedSmart, Normal, SACQ_RISING_EDGE, Single, CONTINUOUS, LASERTRIGG, Arm_External, SingleShot, TriggeredContinuous, Triggered, TriggeredWideTrigger, None, Edge, Level }
    /// <summary>
    /// Trigger output polarity. The routers name the two polarities in their own words (normal or
    /// positive going, inverted or negative going); those names share a value.
    /// </summary>
    public enum TriggerOutPolarity { Normal, Invert, Low, Positive = Normal, PositiveGoing = Normal, Negative = Invert, NegativeGoing = Invert }
    public enum TriggerOutType { Internal, Sweeping, Measuring, SharedCardCageTrigLine, CpuSlave, LO_Unlocked, PLL1locked, NotApplicable, SyncTrigOuput, TriggerOutHardwareReset, HardwareTrigger, FixedTrigger, CpuTrig, TRIGGEROUTTYPE_UNKNOWN, LoonArm, InternalSweep, CpuOut, SweepIn, FreqCounter, MeasParam1, ComplexPair, TwistRec, SweepArm, TriggerOutOff, AlwaysHigh, IQMeasurement, outputOff, outputMarkerTrigger, OFF, RUN0_1, TRIG1, IDLE1, RUN0, TRIG0, IDLE0, SYNC0 }
    public enum TriggerSlope { Positive, Negative }
    public partial class TriggerSlopes
    {
        public static object Positive { get; set; }
        public static object Negative { get; set; }
    }
    /// <summary>
    /// Trigger sources. The sweep trigger (Toronado) and the trigger board in front of it (DIF)
    /// read the same trigger configuration under their own names for external trigger 1 and 2, RF
    /// burst and frame, and the T2 trigger hands its DIF the card-cage lines under another name;
    /// those names share a value.
    /// </summary>
    public enum TriggerSource { OFF, EXT1, VIDEO, TriggerSourceAdcOverload, FREERUN, EXTERNAL, EXTERNAL2, FRAME, IFPOWER, RF, OFFSET, RFRELATIVE, LINE, LineTriggerRising, TriggerLineIfAvailableElseRfBurstRising, ExternalTrigger1Rising, ExternalTrigger2Rising, CardCageTrigger1Rising, CardCageTrigger2Rising, RFBurstTrigger, Video, IF_I_Trigger, Free, External2, External1, Frame, TimeQualifiedLine, ExternalPlus7V, Line, HardwareCal, Table, INTERNAL, RF_WB, InternalSweep, ReceiverRuntimeErrors, Immediate, FMTune, LocalOscillatorFail, Magnitude, FeldsparDSub2Main, ApbFMT, WidebandBurst, RFBurst, FMReceiver, External, PRETSSYNCIN, HardwareTrigger, HighBand, Ext_frame, FreeRun, PERIODIC, PSEUDOEXTERNAL, FRAMEgsm, FRAMEedge, NADCpdc, PERIOD, FMT, IntSweep, FE_I_Trigger, FE_Q_Trigger, PXIBACK, ContinuousWave, Lo, Period, IQBurst, ExtTrig2, ExtTrig1, AnyPeriod, Msec, Step, IFCarTrigger, SourceCorBBpulse, LO_Ditheering_Sweep, ExternalPerSweep, ExternalPerBurst, ExternalWithSync, Internal, Gpib, EssentialIF, LineTrigger, FpgaFrameSync, INTERNALSWEEP, IFMAGNITUDE, EXSS, EXSL, MagnitudeTrigger, SingleTrigAllChanDirect, ExternalA, ExternalB, GsmSync, PacketSync, LTEFrameTrig, Ieee80211aSync, SignalIdDownlinkSync, ToronadoTrig, ADCRx1Level, ADCRx2Level, Contingent1Video2, Contingent2Video1, TGSync, Periodic, PolarisExt, SpecAn, Contingent2Video, Contingent1Video, FrameTags, FalseColorTag, RfAndIfRF, RfAndIfAndFrameTags, QualifiedContinuousCal, RfOversweep, SACQ_Immediate, External_Received_FMT, IF_Mag, LocalPairedSth1, RemotePairedSth1, SACQ_Line, SACQ_Frame, SACQ_ARB_0, RemoteFpgaMaskBase, SACQ_ARB_1, IqStreaming, None, FrequencyMask, IFPowerSweep, P2PAcrossGap, ManualMode, MultiRFBurst, IFPower, Freerun, DisplayLine, EXTERNAL1, GatedLO, GatedExt, FrameSyncExternalPeriodic, FrameSyncInternalPeriodic, FrameSyncDigital0, Auto, RfBurstTrig, CardCageTrig1, PXITriggerBus0, PXITriggerBus7, IterativePeriodic_Adaptive, IterativePeriodic_Fixed, Calibrator, Fixed10MhzRefIn, PpsOut, PulseOut, SweepFunction, IQ_Internal, IQ_External, AnalogLink, AnalogPass, P2TSync, TDMA_PERIOD_SYNC, AnalogPulse, FastFrequencyTuning, ExternalFrame, ExternalLine, WBRFBurst, SweptCwTtl2WithTriggerDelay, ExternalTrigger1WithTriggerDelay, ExternalTrigger2WithTriggerDelay, FixedPrfTtl2WithTriggerDelay, CardCageTrigLine0, CardCageTrigLine1, ExternalFront, ExternalRear, CRFSource, Free_Run, FrameTrigOut, FreqMask, Spectrogram, IO1BasebandTrig25, IO2BasebandTrig30, FeldsparDSub2Adc, TriggerFreeRun, TriggerAnaI, TriggerLineIn, TriggerRffcInAlt, TriggerExt1InAlt, TriggerExt2InAlt, TriggerTVTrigger, TriggerTVTrigBoth, TriggerTVTrigOdd, TriggerTVTrigTvOdd, TriggerTVTrigTvEven, TriggerTVTrigBothAlt, TriggerTVTrigOddAlt, TriggerTVTrigTvOddAlt, TriggerTVTrigTvEvenAlt, TriggerFrameAlt, TriggerWBBurstArb, TriggerWideBwDelay, IFStrobe, RFWBBurst, CardCageTrig2, RFWBBurstArm, SingleTI, PeriodicSyncOut, HwSweep, InternalCal, ExtTrigger2, ExtTrigger1, Triggered, GateIn, InputLevel, InputLevelNeg, ReceiverMagnitude, ReceiverLevelInPhaseNeg, ReceiverLevelInPhasePos, ReceiverMagnitudeNeg, ReceiverLevelQuadNeg, ReceiverLevelQuadPos, FeAutoMatching, TriggerAuto, Bin1, Bin2, VID, TV, Chan1InternalADC, Chan2InternalADC, InternalChanAADC, InternalChanBADC, InternalChanAMagnitude, InternalChanBMagnitude, InternalChanAI, InternalChanBI, InternalChanAQ, InternalChanBQ, PowerSearch, InternalTimeQualified, InternalFreqMaskTrigger, ExternalMagnitude, Imiever, Vtuned, FMI, Accumulation, FrameMultiplexedTrigger, Bucket, CardCage1, CardCage2, Full, TriggerExt1In = ExtTrigger1, TriggerExt2In = ExtTrigger2, TriggerRffcIn = RfBurstTrig, TriggerFrame = Frame, CardCageTrigger1 = CardCageTrig1, CardCageTrigger2 = CardCageTrig2, Mag_Chan1, Input_1, Input_2, Mag_DDC_A, Mag_DDC_B, DDC_A_I, DDC_B_I, DDC_A_Q, DDC_B_Q, CommonAceq, IQDataReady, OverrangeMask, Scpiq, External_1, External_2, Block_Valid, End_Try_Sequence }
    /// <summary>Inputs of a digital trigger source mux; callers write the value to the mux latch.</summary>
    public enum TriggerSourceMux { Off, Sweep_Arm, Sweep_Trig_, LineTrig_TriggerInLine, ExternalTrig }
    public enum TriggerTimeQualificationCriteria { None, PassForDuration, FailForDuration, PassForDurationWithHoldoff, FailForDurationWithHoldoff }
    public enum TVTriggerField { All, Any, Odd, Even }
    public enum TVTriggerStandard { RGB, TV_BTA1114_1125_139_C, TV_BTA1114_1125_239_C, TV_BTA1114_1125_439_C, TV_BTA1114_1125_24_C, TV_ARIB_STD_B24HDTV }
    public enum VBWAverageType { Power, Voltage, Log, VBW_LINEAR, Linear, VOLTAGE, LOGPOWER, POWER }
    /// <summary>A firmware version such as "17.17.0.0": parsed when made, so a malformed text fails at once;
    /// it reads back as the same dotted text.</summary>
    public partial class Version
    {
        private readonly global::System.Version m_Value;
        public Version(string version) { m_Value = global::System.Version.Parse(version); }
        public Version() { m_Value = new global::System.Version(0, 0, 0, 0); }
        public override string ToString() { return m_Value.ToString(); }
    }
    /// <summary>The IF calibration of the wideband digitizer (an IF calibration with a flat bandwidth it keeps).</summary>
    public partial class WbdifCalibration : global::Agilent.CommonBaseband.HWControl.IFCalibration
    {
        private double m_FlatBw;
        public double GetFlatBw() { return m_FlatBw; }
        public void SetFlatBw(double flatBw) { m_FlatBw = flatBw; }
    }
    /// <summary>The zero-span channel filter. Its taps come from the host's zero-span set-up, which is
    /// not had here, so GetTimeCoef writes no taps.</summary>
    public partial class ZeroSpanChannelFilterSpec : global::Agilent.Physics.IFilterSpec
    {
        public double Delay { get; set; }
        public int TapCount { get; set; }
        public global::Agilent.CommonBaseband.HWControl.Filter.FilterModes Mode { get; set; }
        public void GetTimeCoef(double[] coef) { }
    }

}

namespace Agilent.Physics
{
    /// <summary>Where the framework's files are; set once by the host.</summary>
    public class PhysicsPath
    {
        private static readonly PhysicsPath s_Instance = new PhysicsPath();

        public static PhysicsPath Instance { get { return s_Instance; } }

        public string Path { get; set; }
    }

    /// <summary>
    /// Turns the host's family-model text into the product family. The host's model table is not
    /// available, so the family is the text given.
    /// </summary>
    public class PhysicsModelFamilyConverter
    {
        private static readonly PhysicsModelFamilyConverter s_Instance = new PhysicsModelFamilyConverter();

        public static PhysicsModelFamilyConverter Instance { get { return s_Instance; } }

        public string GetFamilyFromModel(string familyModel)
        {
            return familyModel ?? "";
        }
    }
}
