// Stand-in for the host framework: the types of namespace Agilent.CommonBaseband.HWControl that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>A block of the receiver's capture memory.</summary>
    public partial class CaptureMemorySegment
    {
    }
    public partial class AbortException : global::System.Exception
    {
    }
    public partial class Accumulation
    {
    }
    /// <summary>The receiver hardware family a receiver API or setting is made for.</summary>
    public enum HardwareType { UNKNOWN, B2, Wideband, ST, Monty, PEGASUS }
    public partial class APD
    {
        public bool ApdRunning { get; set; }
        public int FeldsparOffsetOutA { get; set; }
        public int IShift { get; set; }
    }
    public partial class ChannelTypes
    {
        public int IQ { get; set; }
    }
    /// <summary>A filter given by its own taps; complex taps are interleaved, real part first.</summary>
    public partial class CustomFilterSpec : global::Agilent.Physics.IFilterSpec
    {
        public int TapCount { get; set; }
        public global::Agilent.CommonBaseband.HWControl.Filter.FilterModes Mode { get; set; }
        public double Delay { get; set; }
        public double[] Coef { get; set; }
        /// <summary>Copies the taps (twice TapCount values when complex) into coef.</summary>
        public void GetTimeCoef(double[] coef)
        {
            int count = TapCount * (Mode == global::Agilent.CommonBaseband.HWControl.Filter.FilterModes.Complex ? 2 : 1);
            if (Coef != null)
                global::System.Array.Copy(Coef, coef, global::System.Math.Min(count, global::System.Math.Min(Coef.Length, coef.Length)));
        }
    }
    /// <summary>The IF calibration of a T2 (DIF40/DIF25) receiver, on the IF path it is set to.</summary>
    public partial class Dif40Calibration : global::Agilent.CommonBaseband.HWControl.IFCalibration
    {
        /// <summary>The IF path whose calibration the receiver applies.</summary>
        public enum Paths { Dif10, Dif40, STEPCAL1, IAR_IAF, SAR_SAF, MediumBandAif, HighAccuracyAifHighLinearityAif, Bypass, Wideband, Narrowband, LowSrHiFilt }
        public global::Agilent.CommonBaseband.HWControl.Dif40Calibration.Paths Path { get; set; }
        public global::Agilent.SAPhysics.BBIQ.CalApplyMask NeedApply { get; set; }
    }
    /// <summary>The lock a port takes while it changes its event subscriptions.</summary>
    public partial class EventMutex
    {
        private readonly global::System.Threading.Mutex m_Mutex = new global::System.Threading.Mutex();
        public void WaitOne() { m_Mutex.WaitOne(); }
        public void ReleaseMutex() { m_Mutex.ReleaseMutex(); }
    }
    /// <summary>A register port of a board: what a receiver or source API reads and writes through.</summary>
    public interface IPort
    {
        void Connect(string server);
        void Disconnect();
        void BeginBuffering();
        void EndBuffering();
        int ReadRegister(uint target);
        void WriteRegister(uint target, int data);
        /// <summary>Waits the given number of microseconds on the port.</summary>
        void Wait(int microSeconds);
    }
    /// <summary>
    /// Base of a board's register port. A target packs {xbar, device, function}: xbar in bits 24-31,
    /// device in bits 16-23 and the function (register byte address) in bits 0-15. Event
    /// subscribers are kept and called by SignalEvents for the bits of their mask.
    /// </summary>
    public abstract partial class Port
    {
        private readonly global::System.Threading.Mutex m_Mutex = new global::System.Threading.Mutex();
        private readonly global::Agilent.CommonBaseband.HWControl.EventMutex m_EventMutex = new global::Agilent.CommonBaseband.HWControl.EventMutex();
        private readonly global::Agilent.CommonBaseband.HWControl.SubscriberList m_SubscriberList = new global::Agilent.CommonBaseband.HWControl.SubscriberList();
        public global::Agilent.CommonBaseband.HWControl.EventMutex eventMutex { get { return m_EventMutex; } }
        public global::Agilent.CommonBaseband.HWControl.SubscriberList subscriberList { get { return m_SubscriberList; } }
        /// <summary>Calls every subscriber of that device whose mask shares a bit with eventFlags.</summary>
        public void SignalEvents(uint device, int eventFlags) { m_SubscriberList.Signal(this, device, eventFlags); }
        public void ParseTarget(uint target, out uint xbar, out uint device, out uint function) { xbar = (target >> 24) & 0xFF; device = (target >> 16) & 0xFF; function = target & 0xFFFF; }
        public abstract int ReadRegister(uint target);
        public abstract void WriteRegister(uint target, int data);
        protected abstract void SetInterruptMask(uint device, int intMask);
        /// <summary>Keeps the subscription; SignalEvents calls it for the bits of its mask.</summary>
        public virtual void EventSubscribe(global::Agilent.CommonBaseband.HWControl.PortEventDelegate handler, uint device, int mask, bool clear, object subscriberInfo)
        {
            m_EventMutex.WaitOne();
            try
            {
                m_SubscriberList.Add(new global::Agilent.SAP.SelxNative.Subscription(handler, device, mask, subscriberInfo));
            }
            finally
            {
                m_EventMutex.ReleaseMutex();
            }
        }
        public static uint BuildTarget(uint xbar, uint device, uint function) { return ((xbar & 0xFF) << 24) | ((device & 0xFF) << 16) | (function & 0xFFFF); }
        public global::System.Threading.Mutex Mutex { get { return m_Mutex; } }
    }
    public partial class PortEventArgs : global::System.EventArgs
    {
        public int EventFlags { get; set; }
    }
    public delegate void PortEventDelegate(object sender, global::Agilent.CommonBaseband.HWControl.PortEventArgs eventArgs);
    /// <summary>
    /// A receiver channel's FIR filter: shape, mode, length, delay and, for a custom shape, its taps.
    /// Combine cascades two filters into one custom filter.
    /// </summary>
    public partial class Filter
    {
        /// <summary>How taps are applied: Complex taps are interleaved, real part first.</summary>
        public enum FilterModes { Complex, Real, Default, OUTPUT_FILTER, Realtime, Void, AUTO, MANUAL }
        /// <summary>Filter shapes. Off is 0: a setting of 0 means no filter is on (OFF is its other name).
        /// NOT_SPECIFIED keeps the taps loaded last.</summary>
        public enum FilterShapes { Off, Custom, Low, Gaussian, RaisedCosine, RootCosine, RootShortNyquist, ShortNyquist, Pulse, ZeroSpan, None, NOT_SPECIFIED, BypassSOI, Bypass, OFF = Off }

        private double[] m_CustomTaps = new double[0];
        public FilterShapes Shape { get; set; }
        public FilterModes Mode { get; set; }
        public int TapCount { get; set; }
        public double Delay { get; set; }
        public double Alpha { get; set; }
        public double Bandwidth { get; set; }
        /// <summary>Keeps a copy of the taps of a custom shape.</summary>
        public void SetCustomFilterTaps(double[] taps) { m_CustomTaps = (double[])taps.Clone(); }

        /// <summary>
        /// The cascade of two filters: the convolution of their taps, with the delays added. A filter
        /// of no taps passes the other unchanged. The result is complex when either input is.
        /// </summary>
        public static global::Agilent.CommonBaseband.HWControl.CustomFilterSpec Combine(global::Agilent.CommonBaseband.HWControl.CustomFilterSpec first, global::Agilent.Physics.IFilterSpec second)
        {
            if (second.TapCount <= 0)
                return first;
            bool complex = first.Mode == FilterModes.Complex || second.Mode == FilterModes.Complex;
            var result = new global::Agilent.CommonBaseband.HWControl.CustomFilterSpec();
            if (first.TapCount <= 0)
            {
                result.TapCount = second.TapCount;
                result.Delay = second.Delay;
                result.Mode = second.Mode;
                result.Coef = new double[second.TapCount * (second.Mode == FilterModes.Complex ? 2 : 1)];
                second.GetTimeCoef(result.Coef);
                return result;
            }
            double[] a = ComplexTaps(first);
            double[] b = ComplexTaps(second);
            int n = first.TapCount + second.TapCount - 1;
            double[] c = new double[2 * n];
            for (int i = 0; i < first.TapCount; i++)
                for (int k = 0; k < second.TapCount; k++)
                {
                    c[2 * (i + k)] += a[2 * i] * b[2 * k] - a[2 * i + 1] * b[2 * k + 1];
                    c[2 * (i + k) + 1] += a[2 * i] * b[2 * k + 1] + a[2 * i + 1] * b[2 * k];
                }
            result.TapCount = n;
            result.Delay = first.Delay + second.Delay;
            result.Mode = complex ? FilterModes.Complex : first.Mode;
            if (complex)
                result.Coef = c;
            else
            {
                result.Coef = new double[n];
                for (int i = 0; i < n; i++)
                    result.Coef[i] = c[2 * i];
            }
            return result;
        }

        /// <summary>The taps of a filter as interleaved complex values (imaginary parts 0 when real).</summary>
        private static double[] ComplexTaps(global::Agilent.Physics.IFilterSpec filter)
        {
            bool complex = filter.Mode == FilterModes.Complex;
            double[] raw = new double[filter.TapCount * (complex ? 2 : 1)];
            filter.GetTimeCoef(raw);
            if (complex)
                return raw;
            double[] taps = new double[2 * filter.TapCount];
            for (int i = 0; i < filter.TapCount; i++)
                taps[2 * i] = raw[i];
            return taps;
        }
    }
    public partial class ReceiverChannel
    {
        public global::Agilent.CommonBaseband.HWControl.Filter ChannelFilter { get; } = new global::Agilent.CommonBaseband.HWControl.Filter();
        public global::Agilent.CommonBaseband.HWControl.Filter InputFilter { get; } = new global::Agilent.CommonBaseband.HWControl.Filter();
        /// <summary>The data a channel delivers.</summary>
        public enum DataTypes { InShort, PowerAccumulation, IQ, Float, I, STRENGTH_PHASE, power, RealInt, ComplexFixed16, Q, ComplexDouble, ComplexFloat, MagSquared, Magnitude, Unsigned, Spectrum, REAL }
        /// <summary>
        /// Size of the data the channel holds as set up: the units of one capture (block size times
        /// blocks), their type (the output data type, IQ when none is set), bytes per unit (one
        /// 32-bit word) and the bytes used.
        /// </summary>
        public void GetDataInfo(out int numUnitsOfData, out global::Agilent.CommonBaseband.HWControl.ReceiverChannel.DataTypes dataType, out int dataUnitSize, out int numBytesUsed)
        {
            numUnitsOfData = BlockSize * global::System.Math.Max(1, BlocksPerCapture);
            dataType = OutputDataType is global::Agilent.CommonBaseband.HWControl.ReceiverChannel.DataTypes ? (global::Agilent.CommonBaseband.HWControl.ReceiverChannel.DataTypes)OutputDataType : global::Agilent.CommonBaseband.HWControl.ReceiverChannel.DataTypes.IQ;
            dataUnitSize = 4;
            numBytesUsed = numUnitsOfData * dataUnitSize;
        }
        public static int GetDataScaleFactor(object powerAccumulation) { return default; }
        /// <summary>When the frequency mask trigger fires: on the spectrum passing or failing the mask, or on a transition.</summary>
        public enum TriggerConditionsForFMT { None, PassCriteria, FailCriteria, PassToFailTransition, FailToPassTransition, AnyTransition, FailToPassToFailTransition, TriggerDisabled }
        /// <summary>
        /// Scales raw words into scaled: each value times scale, as many as both segments hold. A
        /// power value (DataTypes.power) is a 64-bit accumulation in two words, the low word first;
        /// other types take one word a value. The data size is not used by the stand-in; overRange
        /// is left as it is.
        /// </summary>
        public static void ScaleData<T>(global::System.ArraySegment<int> raw, global::System.ArraySegment<T> scaled, global::Agilent.CommonBaseband.HWControl.ReceiverChannel.DataTypes dataType, object dataSize, double scale, ref bool overRange)
        {
            int words = dataType == global::Agilent.CommonBaseband.HWControl.ReceiverChannel.DataTypes.power ? 2 : 1;
            int n = global::System.Math.Min(raw.Count / words, scaled.Count);
            for (int i = 0; i < n; i++)
            {
                long value = words == 2 ? ((long)raw.Array[raw.Offset + 2 * i + 1] << 32) | (uint)raw.Array[raw.Offset + 2 * i] : raw.Array[raw.Offset + i];
                scaled.Array[scaled.Offset + i] = (T)global::System.Convert.ChangeType(value * scale, typeof(T));
            }
        }
        /// <summary>The receiver's channels: RF (0), the data channel, and IF (1).</summary>
        public const int RF = 0;
        public const int IF = 1;
        public double CenterFrequency { get; set; }
        public global::Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerModes TriggerMode { get; set; }
        public uint TriggerHoldoff { get; set; }
        public bool AutoDataOutput { get; set; }
        public int BlockSize { get; set; }
        public int BlocksPerCapture { get; set; }
        public object OutputDataType { get; set; }
        public global::Agilent.CommonBaseband.HWControl.ReceiverChannel.DataSizes DataSampleSize { get; set; }
        public global::Agilent.CommonBaseband.HWControl.ReceiverChannelAccumulation Accumulation { get; set; } = new global::Agilent.CommonBaseband.HWControl.ReceiverChannelAccumulation();
        public bool FifoMode { get; set; }
        public global::Agilent.CommonBaseband.HWControl.CaptureMemorySegment CaptureSegment { get; set; }
        public bool SyncFreeRun { get; set; }
        public double InputSampleRate { get; set; }
        public double SampleRate { get; set; }
        public int TriggerDelay { get; set; }
        public global::Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerSources TriggerSource { get; set; }
        public global::Agilent.CommonBaseband.HWControl.ReceiverChannel.DataSelection InputDataSelect { get; set; }
        public bool TriggerArmRequired { get; set; }
        public bool ScalingFactorOn { get; set; }
        public double ScalingFactor { get; set; }
        public static global::Agilent.CommonBaseband.HWControl.ChannelTypes ChannelTypes { get; set; }
        public double AccumulationScaleFactor { get; set; }
        public bool ContinuousMode { get; set; }
        public int TriggerPeriod { get; set; }
        public bool GenerateMagnitudeMark { get; set; }
        public double TriggerLevel { get; set; }
        public object TriggerSlope { get; set; }
        public double TriggerHysteresis { get; set; }
        public int TriggerLevelStable { get; set; }
        /// <summary>The trigger-level-stable sample count the hardware can take; the stand-in takes any.</summary>
        public int LimitTriggerLevelStableValue(int samples, object triggerSource, object syncScope) { return samples; }
        public global::Agilent.CommonBaseband.HWControl.ReceiverChannel.TriggerConditionsForFMT TriggerFMTCondition { get; set; }
        public int DisplayedAmplitudeBins { get; set; }
        public int DisplayedFrequencyBins { get; set; }
        public bool TrigFMTMaskChange { get; set; }
        public int[] TrigFMTUpperMaskValues { get; set; }
        public int[] TrigFMTLowerMaskValues { get; set; }
        public int TrigFMTMinFFTCount { get; set; }
        public int TrigFMTCardRoute { get; set; }
        public bool TrigFMTOutputEnabled { get; set; }
        public global::Agilent.CommonBaseband.HWControl.ReceiverChannel.TimeQualifiedTriggerModes TimeQualifiedTriggerMode { get; set; }
        /// <summary>How a trigger is qualified in time: not, on passing or failing for a duration (optionally with holdoff).</summary>
        public enum TimeQualifiedTriggerModes { None, Pass, Fail, PassForDurationWithHoldoff, FailForDurationWithHoldoff }
        public void SetTimeQualifiedTriggerValue1(int triggerValue1, bool fmtEnabled) { }
        public void SetTimeQualifiedTriggerValue2(int triggerValue2, bool fmtEnabled) { }
        /// <summary>
        /// What a channel takes as its input data; Off, OFF, None and Disabled are names of no input.
        /// </summary>
        public enum DataSelection { Off, OFF = Off, None = Off, Disabled = Off, Default, MeasurementCaptureA, SingleA, SingleB, INPHASE_QUADRATURE, INPHASE_IN, QUADRATURE_IN, Accumulation, Zoom, Feldspar, AdcI }
        /// <summary>The width of a channel's data samples.</summary>
        public enum DataSizes { Size32, Size16, Eight, INT, LONG, Bits16, _18_Bit, Bits32, data16 }
        /// <summary>How a channel triggers.</summary>
        public enum TriggerModes { TriggerEnabled, Immediate, Single, ExtraWideTriggered, Continuous, Repetitive, Off, OneShot, Armed }
        /// <summary>Where a channel takes its trigger from.</summary>
        public enum TriggerSources { None, External, Level, Continuous, InternalTriggerAMagnitude, InternalTriggerBMagnitude, ChannelMagnitude, ChannelAInphase, ChannelQuadrature, ExternalTriggerRisingEdge, ExternalTriggerA, SingleArmed, Free, Auto, FEG_AUTOMATCHING, IMMEDIATE, NONE, NORMAL, TRIG0_IN, Void, AutoTrigger, Line, FreeRun, BypassedAdcMag, AdcI, AdcQ, DdcMag, Disabled, DdcI, DdcQ, CommonTrigger, Immediate }
    }
    public partial class ReceiverChannelAccumulation
    {
        public object Mode { get; set; }
        /// <summary>The histogram's magnitude bits (bins are 2^HistogramISize) and whether out-of-range samples are counted.</summary>
        public int HistogramISize { get; set; }
        public bool HistogramOutOfRange { get; set; }
    }
    /// <summary>
    /// Events a receiver raises. The host's numbering is not had here: the values run from 0 to
    /// Count-1 in this order, as ReceiverApiWrapper indexes its wait handles by them.
    /// </summary>
    public enum ReceiverEvents
    {
        None, NoOverloadStatusChanged, FFTBufferSwapIndicator, FFTMemoryReadModeOverflowIndicator,
        RTSAPostTriggerComplete, TRIGGERED, HW_RUNNING, GetData, MasterTimeTriggered, ADCTriggered,
        GaussBar2Triggered, Scpiq, Overrange, TriggerInput, TriggerPostTrigger, Scpiq2, Overrange2,
        TriggerInput2, TriggerPostTrigger2, userReg0Sts, triggered, ADState_IDLE, AdcOverRangelEvent,
        AdcQOverRangelEvent, CaptureCompleteA, CaptureCompleteB, AllDasReady, AllOverrange, Active,
        PortDone0, PortDone1, Waiting, PortOverflow1, ControlStreamDone, PartialProgress, AllBandDataActive,
        SegmentedCaptureEvent, CaptureCompleteEvent, Channel1DataEvent, SegmentedCaptureDoneEvent,
        CommonEvent, TriggerEvent, DataReady, AuxilliaryTimer0, AcquisitionDataAvailable, Channel0DataEvent,
        X42, Rx42, CaptureDone, AcquisitionChannel0, FFTMemoryUnderflow, InternalTriggerAMagnitude, A,
        InternalTriggerBMagnitude, B, ExternalTriggerRisingEdge, TriggerArmedA, TriggerArmedB, TriggerA,
        TriggerB, SettlingInputRisingEdge
    }
    /// <summary>
    /// The IF calibration object of a receiver: step-cal correction filter and adjustment model. A step
    /// measurement is one capture of the receiver's data channel (channel 0) as the channel is set up (its
    /// block size times its blocks, in complex samples: I then Q words), the record that the board's
    /// averager made of the requested averages; its correction filter is as long as the record.
    /// </summary>
    public partial class IFCalibration : global::NativeWrapper.IFeldsparAlignment
    {
        private global::Agilent.CommonBaseband.DspLib.Complex[] m_Adjustment;
        private global::Agilent.CommonBaseband.HWControl.StepCalComplexResult m_CorrectionFilter;
        public double IfFreqShift { get; set; }
        public double AdjFreqShift { get; set; }
        /// <summary>Sets the receiver up for a step measurement: the step is measured through the uncorrected IF, so the correction filter goes off.</summary>
        public void SetUpStepCal(object receiverApi, int arg1, global::Agilent.Physics.CalOptions opt) { CorrectionEnabled = false; }
        /// <summary>
        /// Takes the averaged step record from the receiver's data channel (channel 0): one capture as the
        /// channel is set up. A record the channel does not hold whole did not come before the timeout
        /// (TimeoutException).
        /// </summary>
        public global::Agilent.Physics.RawStepResult MeasureStep(object receiverApi, int arg1, global::Agilent.Physics.CalOptions opt, object arg3)
        {
            global::Agilent.CommonBaseband.HWControl.ReceiverChannel channel = ((global::Agilent.CommonBaseband.HWControl.ReceiverSettings)receiverApi).Channels[0];
            int samples, unitSize, bytes;
            global::Agilent.CommonBaseband.HWControl.ReceiverChannel.DataTypes dataType;
            channel.GetDataInfo(out samples, out dataType, out unitSize, out bytes);
            int[] words = new int[2 * samples];
            if (channel.Take(words, 0, words.Length) < words.Length)
                throw new global::Agilent.CommonBaseband.HWControl.TimeoutException();
            global::Agilent.CommonBaseband.DspLib.Complex[] step = new global::Agilent.CommonBaseband.DspLib.Complex[samples];
            for (int i = 0; i < samples; i++)
                step[i] = new global::Agilent.CommonBaseband.DspLib.Complex(words[2 * i], words[2 * i + 1]);
            return new global::Agilent.Physics.RawStepResult { StepData = step };
        }
        /// <summary>
        /// The correction filter of a measured step s (n samples): the impulse response h[i] = s[i] - s[i-1]
        /// (h[0] = 0, the level before the step being s[0]), the step magnitude |s[n-1] - s[0]| and the tap
        /// of the step's edge (the largest |h|) as the delay. Its spectrum is
        /// C[k] = A[k] magnitude exp(-j 2 pi k delay / n) / H[k] (0 where H[k] is 0; A the loaded adjustment's
        /// spectrum, 1 with none), so the corrected response is a clean step at the delay of unity gain;
        /// the filter is its n taps.
        /// </summary>
        public global::Agilent.CommonBaseband.HWControl.StepCalComplexResult CalculateCorrectionFilter(object raw, object opt)
        {
            global::Agilent.CommonBaseband.DspLib.Complex[] step = ((global::Agilent.Physics.RawStepResult)raw).StepData;
            int n = step.Length;
            global::Agilent.CommonBaseband.DspLib.Complex[] h = new global::Agilent.CommonBaseband.DspLib.Complex[n];
            int delay = 0;
            for (int i = 1; i < n; i++)
            {
                h[i] = step[i] - step[i - 1];
                if (h[i].Mag() > h[delay].Mag())
                    delay = i;
            }
            double magnitude = (step[n - 1] - step[0]).Mag();
            global::Agilent.CommonBaseband.DspLib.Complex[] spectrum = global::Agilent.CommonBaseband.DspLib.Dsp.fft(h, 1);
            global::Agilent.CommonBaseband.DspLib.Complex[] adjustment = null;
            if (m_Adjustment != null)
            {
                adjustment = new global::Agilent.CommonBaseband.DspLib.Complex[n];
                global::System.Array.Copy(m_Adjustment, adjustment, global::System.Math.Min(n, m_Adjustment.Length));
                global::Agilent.CommonBaseband.DspLib.Dsp.fft(adjustment, n, 1);
            }
            global::Agilent.CommonBaseband.DspLib.Complex[] taps = new global::Agilent.CommonBaseband.DspLib.Complex[n];
            for (int k = 0; k < n; k++)
            {
                if (spectrum[k].MagSqr() == 0)
                    continue;
                double angle = -2.0 * global::System.Math.PI * (((long)k * delay) % n) / n;
                taps[k] = new global::Agilent.CommonBaseband.DspLib.Complex(magnitude * global::System.Math.Cos(angle), magnitude * global::System.Math.Sin(angle)) / spectrum[k];
                if (adjustment != null)
                    taps[k] = taps[k] * adjustment[k];
            }
            global::Agilent.CommonBaseband.DspLib.Dsp.fft(taps, n, -1);
            for (int i = 0; i < n; i++)
                taps[i] = new global::Agilent.CommonBaseband.DspLib.Complex(taps[i].re / n, taps[i].im / n);
            return new global::Agilent.CommonBaseband.HWControl.StepCalComplexResult(taps, magnitude, delay);
        }
        public void CreateAdjustment(object coefficients, object coefficients2, out double[] calculatedAdjustmentModel) { calculatedAdjustmentModel = default; }
        public bool CorrectionEnabled { get; set; }
        /// <summary>Loads the correction filter into the receiver's correction path.</summary>
        public void SetCorrectionFilter(global::Agilent.CommonBaseband.HWControl.StepCalComplexResult currentStepCalFilter) { m_CorrectionFilter = currentStepCalFilter; }
        /// <summary>Loads an adjustment model, its complex terms as re, im pairs (none for null), and gives the terms.</summary>
        public global::Agilent.CommonBaseband.DspLib.Complex[] LoadAdjustment(double[] adjustmentModel)
        {
            m_Adjustment = null;
            if (adjustmentModel != null)
            {
                m_Adjustment = new global::Agilent.CommonBaseband.DspLib.Complex[adjustmentModel.Length / 2];
                for (int i = 0; i < m_Adjustment.Length; i++)
                    m_Adjustment[i] = new global::Agilent.CommonBaseband.DspLib.Complex(adjustmentModel[2 * i], adjustmentModel[2 * i + 1]);
            }
            return m_Adjustment;
        }
        public int ncor { get; set; }
        public int N { get; set; }
        public double AdcSampleRate { get; set; }
        public bool ReverseFrequency { get; set; }
        public bool IsBaseband { get; set; }
        /// <summary>Which IF filter path an IF/IQ calibration was made on.</summary>
        public enum CalibrationFilterType { }
        public global::Agilent.CommonBaseband.HWControl.IFCalibration.CalibrationFilterType CurrentFilterType { get; set; }
        /// <summary>Delay of the trigger-adjust all-pass filter; 0 disables it.</summary>
        public double DelayAdjust { get; set; }
    }
    /// <summary>The capture set-up a receiver reports for an acquisition, to be handed back when its data are output.</summary>
    public partial class CaptureSettings
    {
        public global::Agilent.CommonBaseband.HWControl.CaptureSettings.ChannelSettings[] Channel { get; set; }
        /// <summary>A channel's capture set-up: Pack 2 is 32-bit samples.</summary>
        public partial class ChannelSettings { public int Pack { get; set; } }
    }
    /// <summary>Detector of the real-time spectrum hardware.</summary>
    public enum DetectorModeType { Positive, Negative, Average, RMS }
    /// <summary>One entry of a segmented-capture tag buffer: where a segment lies, when it triggered and its average power.</summary>
    public interface ISegmentedCaptureTagBuffer1
    {
        int StartSample { get; set; }
        int EndSample { get; set; }
        long TriggerTime { get; set; }
        double AveragePower { get; set; }
    }
    /// <summary>The calibration object of a receiver on an AIF255 digitizer.</summary>
    public partial class WbAif255Calibration : global::Agilent.Physics.WbdifCalibration
    {
    }
    public partial class Receiver : global::Agilent.CommonBaseband.HWControl.ReceiverSettings
    {
        /// <summary>The receiver's data-path configurations.</summary>
        public enum Configurations { Default, ST, Channel }
        /// <summary>The digital inputs a receiver's data path can take.</summary>
        public enum DigitalInputs { Off, ADC, Lvds }
        public static int FeldsparTapCount { get; set; }
        /// <summary>Samples added to the trigger latency under hierarchical sync.</summary>
        public double HierarchicalSyncLatency { get; set; }
        /// <summary>Stops the receiver; a later run of the control stream starts from the stream's start.</summary>
        public void Stop() { m_StreamRun = 0; }
        public object Calibration { get; set; }
        public global::Agilent.Physics.ReceiverMemoryManager MemoryManager { get; set; } = new global::Agilent.Physics.ReceiverMemoryManager();
        public object SyncScope { get; set; }
        public bool MultiCaptureMode { get; set; }
        public void ClearEvents(global::Agilent.CommonBaseband.HWControl.ReceiverEvents eventsToClear) { }
        public global::Agilent.CommonBaseband.HWControl.Receiver.Configurations Configuration { get; set; }
        public global::Agilent.CommonBaseband.HWControl.Receiver.DigitalInputs DigitalInput { get; set; }
        public object AuxiliaryMuxConnections { get; set; }
        public object Options { get; set; }
        private readonly int[] m_UserRegisters = new int[4];
        private int m_StreamRun;
        /// <summary>Writes one of the four user registers; while the control stream is on (ControlStream.Enabled) the write is kept in the stream (code 4, register, value) for the board to do when it runs the stream.</summary>
        public void WriteUserRegister(int register, int value)
        {
            if (ControlStream.Enabled) ControlStream.Keep(4, register, value);
            else m_UserRegisters[register] = value;
        }
        public int ReadUserRegister(int register) { return m_UserRegisters[register]; }
        /// <summary>The board's end: runs the kept control stream on from where its last run stopped (from its start after a Stop), doing its user register writes in order; a write of register 0 raises userReg0Sts.</summary>
        public void RunControlStream()
        {
            for (; m_StreamRun + 3 <= ControlStream.Count; m_StreamRun += 3)
            {
                m_UserRegisters[ControlStream.Buffer[m_StreamRun + 1]] = ControlStream.Buffer[m_StreamRun + 2];
                if (ControlStream.Buffer[m_StreamRun + 1] == 0) RaiseEvent(global::Agilent.CommonBaseband.HWControl.ReceiverEvents.userReg0Sts);
            }
        }
        public global::Agilent.Physics.ControlStream ControlStream { get; set; } = new global::Agilent.Physics.ControlStream();
        public void Apply(bool needCalSetup) { }
        public global::Agilent.CommonBaseband.HWControl.CaptureSettings GetCaptureSettings() { return default; }
        public double EstimateTransitDelay(int arg0) { return default; }
        public void WaitForEvent(object portDone0) { }
        public void ArmFeldsparChannelSynchronization() { }
        public void Start() { }
        public void TriggerArm(int arg0) { }
        public void Apply() { }
        public void SetTimer(uint arg0) { }
        public static double EstimateTransitDelay(global::Agilent.CommonBaseband.HWControl.Receiver receiver, object cHANNEL0, object cHANNEL02) { return default; }
        public void SaveTriggerState(object cHANNEL1) { }
        public void SetMarkEvent() { }
        public global::Agilent.CommonBaseband.HWControl.RxFpga RxFpga { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga();
        public object ActivePort { get; set; }
        public void StartDataOutput(int arg0, int arg1, int numPoints) { }
        public void GetData(int arg0, double[] dataBuf, out bool overLoadBitSet, double arg3, int arg4, object arg5) { overLoadBitSet = default; }
        public object ExternalTriggerSelect { get; set; }
        public object SyncMode { get; set; }
        public object WaitForSettle { get; set; }
    }
    /// <summary>The settings of a receiver: its own and those of its two channels with their filters.</summary>
    public partial class ReceiverSettings
    {
        /// <summary>The receiver's real-time spectrum part.</summary>
        public global::Agilent.Physics.RTSA RTSA { get; set; } = new global::Agilent.Physics.RTSA();
        /// <summary>The receiver's trigger output registers (outputs 0 to 2).</summary>
        public global::Agilent.Physics.ReceiverTriggerRegister[] TriggerOutput { get; set; } =
            { new global::Agilent.Physics.ReceiverTriggerRegister(), new global::Agilent.Physics.ReceiverTriggerRegister(), new global::Agilent.Physics.ReceiverTriggerRegister() };
        public ReceiverSettings(double inputSampleRate)
        {
            Channels = new global::Agilent.CommonBaseband.HWControl.ReceiverChannel[] { new global::Agilent.CommonBaseband.HWControl.ReceiverChannel(), new global::Agilent.CommonBaseband.HWControl.ReceiverChannel() };
            foreach (var channel in Channels)
                channel.InputSampleRate = inputSampleRate;
        }
        /// <summary>Copies the settings (the value settings of the receiver settings, of each channel and of its filters) from source to destination.</summary>
        public static void Copy(global::Agilent.CommonBaseband.HWControl.ReceiverSettings source, global::Agilent.CommonBaseband.HWControl.ReceiverSettings destination)
        {
            CopyValues(typeof(global::Agilent.CommonBaseband.HWControl.ReceiverSettings), source, destination);
            for (int i = 0; i < global::System.Math.Min(source.Channels.Length, destination.Channels.Length); i++)
            {
                CopyValues(typeof(global::Agilent.CommonBaseband.HWControl.ReceiverChannel), source.Channels[i], destination.Channels[i]);
                CopyValues(typeof(global::Agilent.CommonBaseband.HWControl.Filter), source.Channels[i].InputFilter, destination.Channels[i].InputFilter);
                CopyValues(typeof(global::Agilent.CommonBaseband.HWControl.Filter), source.Channels[i].ChannelFilter, destination.Channels[i].ChannelFilter);
            }
        }
        private static void CopyValues(global::System.Type type, object source, object destination)
        {
            foreach (var property in type.GetProperties(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public))
                if ((property.PropertyType.IsValueType || property.PropertyType == typeof(object)) && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                    property.SetValue(destination, property.GetValue(source));
        }
        public ReceiverSettings(global::Agilent.CommonBaseband.HWControl.HardwareType hardwareType, double inputSampleRate) { }
        public global::Agilent.CommonBaseband.HWControl.ReceiverChannel[] Channels { get; set; }
        public void Reset() { }
        /// <summary>The receiver's amplitude probability distribution (histogram) settings.</summary>
        public global::Agilent.CommonBaseband.HWControl.APD APD { get; set; } = new global::Agilent.CommonBaseband.HWControl.APD();
        public ReceiverSettings() { }
    }
    /// <summary>
    /// The receiver FPGA's register set. Each register keeps what is written or applied to it and
    /// reads back the same; nothing reaches a board.
    /// </summary>
    public partial class RxFpga
    {
        /// <summary>The bits of the FPGA command register (bit positions of the stand-in's register).</summary>
        public static class CommandRegister
        {
            public const int RxOffChA = 1 << 8;
            public const int RxOffChB = 1 << 9;
            public static class Bits
            {
                public const int BBIQFpgaResetDeassert = 1 << 0;
                public const int AdcTClkPllResetAssert = 1 << 1;
                public const int OverRangeEnable = 1 << 2;
                public const int AdcAuxBitsEnable = 1 << 3;
                public const int MemOscPllResetDeassert = 1 << 4;
                public const int MemErrorEnable = 1 << 5;
            }
        }
        /// <summary>The bits of the FPGA control register that start a capture or clear an overrange.</summary>
        public static class ControlRegister
        {
            public static class Bits
            {
                public const int CaptureChAStart = 1 << 0;
                public const int CaptureChBStart = 1 << 1;
                public const int OverRangeClear = 1 << 2;
            }
        }
        /// <summary>Makes the FPGA's registers ready; with no board there is nothing to load.</summary>
        public void Initialize() { }
        /// <summary>Searches the memory clock's data eye; with no board none is found (false).</summary>
        public static bool FindMemoryClockEye(object port, object progress, out int dataWindow, out int controlWindow, out int addrWindow)
        {
            dataWindow = 0;
            controlWindow = 0;
            addrWindow = 0;
            return false;
        }
        public global::Agilent.Physics.Meas0 Meas0 { get; set; } = new global::Agilent.Physics.Meas0();
        public global::Agilent.Physics.FastCap FastCap { get; set; } = new global::Agilent.Physics.FastCap();
        /// <summary>The measurement input mux: which sources feed the measurement instances.</summary>
        public global::Agilent.CommonBaseband.HWControl.RxFpga.MuxRegister Mux { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.MuxRegister();
        /// <summary>The FFT engine's control (the trace pre-shift of the average detector) and its buffer swap counters.</summary>
        public global::Agilent.CommonBaseband.HWControl.RxFpga.FFTControlRegister FFTControl { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.FFTControlRegister();
        public global::Agilent.CommonBaseband.HWControl.RxFpga.CounterRegister FFTBufferSwapCounter { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.CounterRegister();
        public global::Agilent.CommonBaseband.HWControl.RxFpga.CounterRegister PvTBufferSwapCounter { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.CounterRegister();
        /// <summary>The magnitude trigger delays: the packing delay of measurement 0.</summary>
        public global::Agilent.CommonBaseband.HWControl.RxFpga.MagTrigDelayRegister MagTrigDelay { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.MagTrigDelayRegister();
        public partial class FFTControlRegister : global::Agilent.CommonBaseband.HWControl.RxFpga.Register { public int FFTTracePreshiftFactor { get; set; } }
        public partial class CounterRegister : global::Agilent.CommonBaseband.HWControl.RxFpga.Register { public uint Counter { get; set; } }
        public partial class MagTrigDelayRegister : global::Agilent.CommonBaseband.HWControl.RxFpga.Register { public int Meas0PackDelay { get; set; } }
        public partial class MuxRegister : global::Agilent.CommonBaseband.HWControl.RxFpga.Register { public global::Agilent.Physics.MuxConnections Enable { get; set; } }
        public void SetSampleSelect(object activePort, int arg1, global::System.ArraySegment<int> arg2, int arg3) { }
        public void Apply(object activePort, bool arg1) { }
        /// <summary>Optional features an FPGA image may have.</summary>
        public enum Capability { Ddr, HighPerformance, LO, MEMORY_PINGPONG, SOURCEIQ_TIME, OutputSettling }
        public static void Initialize(object iOPort, object wideband) { }
        /// <summary>Sets the memory interface delay of the board behind the port.</summary>
        public static void SetMemoryDelay(object port, int lane, int delay) { }
        /// <summary>The stand-in FPGA image has none of the optional capabilities.</summary>
        public bool HaveCapability(global::Agilent.CommonBaseband.HWControl.RxFpga.Capability capability) { return false; }
        /// <summary>Writes every register to the FPGA; forceWrite also writes those that did not change.</summary>
        public void Apply() { }
        public void Apply(bool forceWrite) { }
        public global::Agilent.CommonBaseband.HWControl.RxFpga.Register Command { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.Register();
        public global::Agilent.CommonBaseband.HWControl.RxFpga.ControlBits Control { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.ControlBits();
        public global::Agilent.CommonBaseband.HWControl.RxFpga.EventRegister Event { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.EventRegister();
        public global::Agilent.CommonBaseband.HWControl.RxFpga.EventRegister EventClear { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.EventRegister();
        public global::Agilent.CommonBaseband.HWControl.RxFpga.PvtControlBits PVTControl { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.PvtControlBits();
        public global::Agilent.CommonBaseband.HWControl.RxFpga.SegmentedCaptureControlRegister SegmentedCaptureControl { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.SegmentedCaptureControlRegister();
        public global::Agilent.CommonBaseband.HWControl.RxFpga.StatusRegister Status { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.StatusRegister();
        /// <summary>The sample count of measurement 0.</summary>
        public global::Agilent.CommonBaseband.HWControl.RxFpga.Register Meas0SampCnt { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.Register();
        public global::Agilent.CommonBaseband.HWControl.RxFpga.FreqDomainBits FreqDomain { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.FreqDomainBits();
        public global::Agilent.CommonBaseband.HWControl.RxFpga.TrigTimeRegister TrigTime { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.TrigTimeRegister();
        /// <summary>One FPGA register: the value written or applied is kept and read back.</summary>
        public partial class Register
        {
            public int Value { get; set; }
            public void Apply() { }
            public void Apply(bool forceWrite) { }
            public int Read() { return Value; }
            public void Write(long value) { Value = unchecked((int)value); }
        }
        public partial class ControlBits : global::Agilent.CommonBaseband.HWControl.RxFpga.Register
        {
            /// <summary>Sets the bits and clears them again (a strobe); the register's other bits stay.</summary>
            public void Pulse(int bits)
            {
                Value |= bits;
                Value &= ~bits;
            }
            public int Meas0_ForceIdle { get; set; }
            public int Meas1_ForceIdle { get; set; }
            public int ADC15Bit { get; set; }
            public int AIF255Mark0 { get; set; }
            public int AIF255Mark1 { get; set; }
            /// <summary>Sets the given bits and clears them again; the register keeps its value.</summary>
            public void Pulse(object bits) { }
        }
        public partial class EventRegister : global::Agilent.CommonBaseband.HWControl.RxFpga.Register
        {
            public int AdcIOverRange { get; set; }
            public int FFTMemoryReadModeOverflow { get; set; }
            public int AdcQOverRange { get; set; }
            /// <summary>The capture complete bits of the event register.</summary>
            public static class Bits
            {
                public const int CaptureCompleteA = 1 << 0;
                public const int CaptureCompleteB = 1 << 1;
            }
        }
        public partial class PvtControlBits : global::Agilent.CommonBaseband.HWControl.RxFpga.Register
        {
            public int TracePreShiftFact { get; set; }
        }
        public partial class SegmentedCaptureControlRegister : global::Agilent.CommonBaseband.HWControl.RxFpga.Register
        {
            /// <summary>What starts a segment of a segmented capture.</summary>
            public enum TriggerSource { External, Magnitude }
            public int StopCapture { get; set; }
        }
        /// <summary>The status register: Settled is 1 once the output settling input has settled.</summary>
        public partial class StatusRegister : global::Agilent.CommonBaseband.HWControl.RxFpga.Register
        {
            public int Settled { get; set; }
            public int FFTFifoOverflow { get; set; }
            /// <summary>The state of measurement 0 (3: idle).</summary>
            public int Meas0State { get; set; }
        }
        /// <summary>The frequency-domain processor: filter enable, selects, marker resets and the four filter coefficients.</summary>
        public partial class FreqDomainBits : global::Agilent.CommonBaseband.HWControl.RxFpga.Register
        {
            public int FiltEn { get; set; }
            public int MagSel { get; set; }
            public int MuxSel { get; set; }
            public int RstMrk0 { get; set; }
            public int RstMrk1 { get; set; }
            public int C0 { get; set; }
            public int C1 { get; set; }
            public int C2 { get; set; }
            public int C3 { get; set; }
            public int Ctrl { get; set; }
        }
        /// <summary>The trigger timer: it runs with the host clock from the time last set.</summary>
        public partial class TrigTimeRegister : global::Agilent.CommonBaseband.HWControl.RxFpga.Register
        {
            private global::System.TimeSpan m_Offset = global::System.TimeSpan.Zero;
            public int ClocksPerTick { get; set; }
            public global::System.DateTime ReadTime() { return global::System.DateTime.Now + m_Offset; }
            public void SetTime() { m_Offset = global::System.TimeSpan.Zero; }
            public void SetTime(global::System.DateTime time) { m_Offset = time - global::System.DateTime.Now; }
        }
    }
    public partial class SampleSelect
    {
        public SampleSelect(int arg0, int arg1, int arg2) { }
        public int ToInt32() { return default; }
        public SampleSelect() { }
    }
    /// <summary>A correction filter of a step calibration: its complex taps, the magnitude of the measured step and the
    /// tap of the filter's delay.</summary>
    public partial class StepCalComplexResult
    {
        public double StepMagnitude { get; set; }
        public global::Agilent.CommonBaseband.DspLib.Complex[] Coefficients { get; set; }
        public int Delay { get; set; }
        public StepCalComplexResult(global::Agilent.CommonBaseband.DspLib.Complex[] filterCoeffs, double stepMagnitude, int delay)
        {
            Coefficients = filterCoeffs;
            StepMagnitude = stepMagnitude;
            Delay = delay;
        }
        public StepCalComplexResult() { }
        /// <summary>A copy for the reversed (negative) IF: the taps conjugated, which mirrors the frequency response.</summary>
        public global::Agilent.CommonBaseband.HWControl.StepCalComplexResult CloneReversed()
        {
            global::Agilent.CommonBaseband.DspLib.Complex[] taps = null;
            if (Coefficients != null)
            {
                taps = new global::Agilent.CommonBaseband.DspLib.Complex[Coefficients.Length];
                for (int i = 0; i < taps.Length; i++)
                {
                    taps[i] = Coefficients[i].Conj();
                }
            }
            return new StepCalComplexResult(taps, StepMagnitude, Delay);
        }
    }
    /// <summary>The event subscriptions of a port.</summary>
    public partial class SubscriberList
    {
        private readonly global::System.Collections.Generic.List<global::Agilent.SAP.SelxNative.Subscription> m_Subscriptions = new global::System.Collections.Generic.List<global::Agilent.SAP.SelxNative.Subscription>();
        public void Add(global::Agilent.SAP.SelxNative.Subscription subscription) { lock (m_Subscriptions) m_Subscriptions.Add(subscription); }
        public void Signal(object sender, uint device, int eventFlags)
        {
            global::Agilent.SAP.SelxNative.Subscription[] subscriptions;
            lock (m_Subscriptions) subscriptions = m_Subscriptions.ToArray();
            foreach (var s in subscriptions)
                if (s.Device == device && (s.Mask & eventFlags) != 0 && s.Handler != null)
                    s.Handler(sender, new global::Agilent.CommonBaseband.HWControl.PortEventArgs { EventFlags = eventFlags });
        }
    }
    public partial class TimeoutException : global::System.Exception
    {
    }

    /// <summary>
    /// The receiver API over a board's port: two channels, the receiver FPGA and the Feldspar part.
    /// Event subscriptions are kept; with no board no event is raised.
    /// </summary>
    public partial class Receiver
    {
        private readonly global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<global::Agilent.CommonBaseband.HWControl.ReceiverEvents, global::NativeWrapper.ReceiverEventDelegate>> m_EventSubscriptions =
            new global::System.Collections.Generic.List<global::System.Collections.Generic.KeyValuePair<global::Agilent.CommonBaseband.HWControl.ReceiverEvents, global::NativeWrapper.ReceiverEventDelegate>>();

        public Receiver(global::Agilent.CommonBaseband.HWControl.IPort port, global::NativeWrapper.IFeldsparAlignment calibrator, double adcClockRate, double fpgaSandboxClockRate,
            double feldsparClockRate, double memoryClockRate, int memorySizeMB, bool invertAdcData, global::Agilent.CommonBaseband.HWControl.HardwareType hardwareType)
        {
            IOPort = port;
            Calibration = calibrator;
            Channels = new global::Agilent.CommonBaseband.HWControl.ReceiverChannel[] { new global::Agilent.CommonBaseband.HWControl.ReceiverChannel(), new global::Agilent.CommonBaseband.HWControl.ReceiverChannel() };
            RxFpga.Adc.Invert = invertAdcData ? 1 : 0;
        }

        /// <summary>The port the receiver reads and writes registers through.</summary>
        public global::Agilent.CommonBaseband.HWControl.IPort IOPort { get; }
        public global::Agilent.CommonBaseband.HWControl.Feldspar Feldspar { get; } = new global::Agilent.CommonBaseband.HWControl.Feldspar();

        /// <summary>Keeps handler as a subscriber of that event.</summary>
        public void EventSubscribe(global::NativeWrapper.ReceiverEventDelegate handler, global::Agilent.CommonBaseband.HWControl.ReceiverEvents receiverEvent, bool resetEvent)
        {
            lock (m_EventSubscriptions)
                m_EventSubscriptions.Add(new global::System.Collections.Generic.KeyValuePair<global::Agilent.CommonBaseband.HWControl.ReceiverEvents, global::NativeWrapper.ReceiverEventDelegate>(receiverEvent, handler));
        }
    }
    public partial class RxFpga
    {
        public global::Agilent.CommonBaseband.HWControl.RxFpga.AdcBits Adc { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.AdcBits();
        /// <summary>The FPGA image version register.</summary>
        public global::Agilent.CommonBaseband.HWControl.RxFpga.Register Version { get; } = new global::Agilent.CommonBaseband.HWControl.RxFpga.Register();
        /// <summary>The ADC input settings: Invert is 1 when the ADC data are inverted.</summary>
        public partial class AdcBits : global::Agilent.CommonBaseband.HWControl.RxFpga.Register
        {
            public int Invert { get; set; }
            public int DitherCtrl { get; set; }
        }
    }

    /// <summary>
    /// The Feldspar part of a receiver: its status registers and the reading of its temperature.
    /// </summary>
    public partial class Feldspar
    {
        /// <summary>Reads the status registers into values; with no board nothing is read and values keep what they hold.</summary>
        public void ReadStatus(int[] values) { }
        /// <summary>The host's conversion of the temperature status word is not had: no temperature (NaN).</summary>
        public static double ComputeTemperature(int statusWord) { return double.NaN; }
    }

    /// <summary>Serial bus rates, in bits per second.</summary>
    public enum BaudRate { RATE_312500 = 312500 }
    /// <summary>The source's slug bus: it keeps the last value written at each address.</summary>
    public partial class SlugBus
    {
        private readonly global::System.Collections.Generic.Dictionary<uint, ulong> m_Written = new global::System.Collections.Generic.Dictionary<uint, ulong>();
        /// <summary>The control stream of the source that owns the bus: while it is on, each write is also kept in it (address, then value).</summary>
        internal global::Agilent.Physics.ControlStream Stream;
        public void Write(uint address, uint value, int bits) { lock (m_Written) m_Written[address] = value; KeepInStream(address, value); }
        public void WritePresto(uint address, ushort value) { lock (m_Written) m_Written[address] = value; KeepInStream(address, value); }
        public void WritePresto64(uint address, ulong value) { lock (m_Written) m_Written[address] = value; KeepInStream(address, (uint)value, (uint)(value >> 32)); }
        private void KeepInStream(uint address, params uint[] value)
        {
            if (Stream != null && Stream.Enabled)
            {
                int[] words = new int[value.Length + 2];
                words[0] = (int)global::Agilent.CommonBaseband.HWControl.Source.StreamCode.SlugWrite;
                words[1] = (int)address;
                for (int i = 0; i < value.Length; i++)
                    words[i + 2] = (int)value[i];
                Stream.Keep(words);
            }
        }
        public global::Agilent.CommonBaseband.HWControl.BaudRate ReadRate { get; set; }
        public global::Agilent.CommonBaseband.HWControl.BaudRate WriteRate { get; set; }
    }
    /// <summary>The source's IQ DAC.</summary>
    public partial class IQDac
    {
        public int InterpolationFactor { get; set; }
        public int IDacGain { get; set; }
        public int IDacOffset { get; set; }
        public int QDacGain { get; set; }
        public int QDacOffset { get; set; }
        /// <summary>Writes the settings to the DAC (no board here: they stay as set).</summary>
        public void Apply(bool force) { }
    }
    /// <summary>The serial bus the source shares with other users; its mutex guards each transfer.</summary>
    public partial class SerialBus
    {
        private readonly global::System.Threading.Mutex m_Mutex = new global::System.Threading.Mutex();
        public global::System.Threading.Mutex Mutex { get { return m_Mutex; } }
    }
    /// <summary>
    /// A board's flash memory, addressed by byte: it keeps what is written and reads it back; a byte
    /// never written reads 0xFF (erased).
    /// </summary>
    public partial class FlashMemory
    {
        private const int PageSize = 4096;
        private readonly global::System.Collections.Generic.Dictionary<long, byte[]> m_Pages = new global::System.Collections.Generic.Dictionary<long, byte[]>();

        /// <summary>Puts the flash interface back in its read state; the data stay.</summary>
        public void Reset() { }

        /// <summary>Reads data.Count elements from the byte address.</summary>
        public void Read<T>(global::System.ArraySegment<T> data, int address) where T : struct
        {
            int size = global::System.Runtime.InteropServices.Marshal.SizeOf<T>();
            byte[] bytes = new byte[data.Count * size];
            lock (m_Pages)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    byte[] page;
                    long at = (long)address + i;
                    bytes[i] = m_Pages.TryGetValue(at / PageSize, out page) ? page[at % PageSize] : (byte)0xFF;
                }
            }
            global::System.Buffer.BlockCopy(bytes, 0, data.Array, data.Offset * size, bytes.Length);
        }

        /// <summary>Writes data.Count elements at the byte address; false for a negative address.</summary>
        public bool Write<T>(global::System.ArraySegment<T> data, int address) where T : struct
        {
            if (address < 0)
                return false;
            int size = global::System.Runtime.InteropServices.Marshal.SizeOf<T>();
            byte[] bytes = new byte[data.Count * size];
            global::System.Buffer.BlockCopy(data.Array, data.Offset * size, bytes, 0, bytes.Length);
            lock (m_Pages)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    byte[] page;
                    long at = (long)address + i;
                    if (!m_Pages.TryGetValue(at / PageSize, out page))
                    {
                        page = new byte[PageSize];
                        for (int j = 0; j < PageSize; j++)
                            page[j] = 0xFF;
                        m_Pages.Add(at / PageSize, page);
                    }
                    page[at % PageSize] = bytes[i];
                }
            }
            return true;
        }
    }

    public partial class TxFpga
    {
        public void Initialize() { }
        public void UpdateFromHardware() { }
        public global::Agilent.CommonBaseband.HWControl.SlugBus SlugBus { get; } = new global::Agilent.CommonBaseband.HWControl.SlugBus();
        public global::Agilent.CommonBaseband.HWControl.IQDac IQDac { get; } = new global::Agilent.CommonBaseband.HWControl.IQDac();
        public global::Agilent.CommonBaseband.HWControl.SerialBus SerialBus { get; } = new global::Agilent.CommonBaseband.HWControl.SerialBus();
        public global::Agilent.CommonBaseband.HWControl.TxFpga.StatusFlags Status { get; } = new global::Agilent.CommonBaseband.HWControl.TxFpga.StatusFlags();
        public global::Agilent.CommonBaseband.HWControl.TxFpga.ErrorFlags Error { get; } = new global::Agilent.CommonBaseband.HWControl.TxFpga.ErrorFlags();
        public global::Agilent.CommonBaseband.HWControl.TxFpga.EventFlags Event { get; } = new global::Agilent.CommonBaseband.HWControl.TxFpga.EventFlags();
        public global::Agilent.CommonBaseband.HWControl.TxFpga.CommandRegister Command { get; } = new global::Agilent.CommonBaseband.HWControl.TxFpga.CommandRegister();
        public global::Agilent.CommonBaseband.HWControl.TxFpga.SyncControlFields SyncControl { get; } = new global::Agilent.CommonBaseband.HWControl.TxFpga.SyncControlFields();
        public global::Agilent.CommonBaseband.HWControl.TxFpga.MarkDelayFields FeldsparMarkDelay { get; } = new global::Agilent.CommonBaseband.HWControl.TxFpga.MarkDelayFields();
        /// <summary>The FPGA's command register; it keeps the last command written.</summary>
        public partial class CommandRegister
        {
            public int Value { get; private set; }
            public void Write(int command) { Value = command; }
        }
        /// <summary>The trigger sync control: TrigEdge 0 rising, 1 falling.</summary>
        public partial class SyncControlFields
        {
            public int TrigEdge { get; set; }
        }
        /// <summary>The delay of the Feldspar's output marks; Apply writes it (to no board here).</summary>
        public partial class MarkDelayFields
        {
            public int OutMarkDelayA { get; set; }
            public void Apply(global::Agilent.CommonBaseband.HWControl.Port port, bool force) { }
        }
        public partial class StatusFlags
        {
            /// <summary>The status word: one bit per flag, Trig in bit 0 up to FeldStat in bit 11 (Stop is 0x10, Pause 0x20).</summary>
            public int Read()
            {
                int[] flags = { Trig, Run, Idle, Sync, Stop, Pause, Arm, CrfsRfd, CrfsDone, Timer, Stall, FeldStat };
                int word = 0;
                for (int i = 0; i < flags.Length; i++)
                    word |= (flags[i] & 1) << i;
                return word;
            }
            public int FeldStat { get; set; }
            public int Stall { get; set; }
            public int Timer { get; set; }
            public int CrfsDone { get; set; }
            public int CrfsRfd { get; set; }
            public int Arm { get; set; }
            public int Pause { get; set; }
            public int Stop { get; set; }
            public int Sync { get; set; }
            public int Idle { get; set; }
            public int Run { get; set; }
            public int Trig { get; set; }
        }
        public partial class ErrorFlags
        {
            public int SlugErr { get; set; }
            public int DspDrop { get; set; }
            public int FadeDrop { get; set; }
            public int FadeOvld { get; set; }
            public int FeldPll { get; set; }
            public int FeldDcm { get; set; }
            public int FeldInPll { get; set; }
            public int MrkErr { get; set; }
            public int DacDrop { get; set; }
            public int DacOvld { get; set; }
            public int IlbErr { get; set; }
        }
        public partial class EventFlags
        {
            public int Error { get; set; }
            public int SlugSrq { get; set; }
            public int CrfsDone { get; set; }
            public int CrfsEvent { get; set; }
            public int FeldStat { get; set; }
            public int Stall { get; set; }
            public int Timer { get; set; }
            public int User1 { get; set; }
            public int User0 { get; set; }
            public int Arm { get; set; }
            public int Pause { get; set; }
            public int Stop { get; set; }
            public int Sync { get; set; }
            public int Idle { get; set; }
            public int Run { get; set; }
            public int Trig { get; set; }
            public int Dma3Done { get; set; }
            public int Dma2Done { get; set; }
            public int Dma1Done { get; set; }
            public int Dma0Done { get; set; }
        }
    }
    /// <summary>
    /// The source API over a board's port: its FPGA, control stream, events and errors. With no
    /// board no event or error is raised, so a wait ends only by its abort handle or its timeout.
    /// </summary>
    public partial class Source
    {
        /// <summary>Opens the source board: its flash holds what the devices file gives it (&lt;Flash file/&gt;), else it is erased.</summary>
        public Source(global::Agilent.CommonBaseband.HWControl.IPort port, global::Agilent.CommonBaseband.HWControl.HardwareType hardwareType)
        {
            ActivePort = port as global::Agilent.CommonBaseband.HWControl.Port;
            TxFpga.SlugBus.Stream = ControlStream;
            byte[] flash = global::HwMgr.HardwareManager.Instance.SourceFlash;
            if (flash != null)
                FlashMemory.Write(new global::System.ArraySegment<byte>(flash), 0);
        }
        /// <summary>The port the source was opened on.</summary>
        public global::Agilent.CommonBaseband.HWControl.Port ActivePort { get; }
        public global::Agilent.CommonBaseband.HWControl.TxFpga TxFpga { get; } = new global::Agilent.CommonBaseband.HWControl.TxFpga();
        public global::Agilent.Physics.ControlStream ControlStream { get; } = new global::Agilent.Physics.ControlStream();
        /// <summary>The source board's flash memory.</summary>
        public global::Agilent.CommonBaseband.HWControl.FlashMemory FlashMemory { get; } = new global::Agilent.CommonBaseband.HWControl.FlashMemory();
        /// <summary>The errors that raise the Fault event.</summary>
        public global::Agilent.Physics.HardwareManager.SourceError ErrorMask { get; set; }
        public void ClearEvents(global::Agilent.Physics.SourceEvent events) { KeepInStream(StreamCode.ClearEvents, (int)events); }
        public void ClearErrors(global::Agilent.Physics.HardwareManager.SourceError errors) { }
        /// <summary>
        /// Waits for one of events. A set abortEvent throws AbortException; the timeout returns no
        /// event when msTimeout is 0 and throws TimeoutException otherwise (-1 waits for ever).
        /// </summary>
        public global::Agilent.Physics.SourceEvent WaitForEvent(global::Agilent.Physics.SourceEvent events, int msTimeout, global::System.Threading.WaitHandle abortEvent)
        {
            if (abortEvent != null)
            {
                if (abortEvent.WaitOne(msTimeout))
                    throw new global::Agilent.CommonBaseband.HWControl.AbortException();
            }
            else
                global::System.Threading.Thread.Sleep(msTimeout);
            if (msTimeout == 0)
                return 0;
            throw new global::Agilent.CommonBaseband.HWControl.TimeoutException();
        }
    }

    /// <summary>
    /// The source API's playback part: two channels (each with its ARB memory and sequence list),
    /// the signals and trigger generators that the marks steer, the user registers, the DAC
    /// constant, the Feldspar part and the 10 MHz timer. It keeps what it is given; Apply and Start
    /// reach no board. While the control stream is on (ControlStream.Enabled), Apply, Start, Stop,
    /// the register writes, commands, timer and waits are kept in the stream instead, in order:
    /// a code (StreamCode) and its operands. A wait outside the stream ends only by its timer
    /// (TIMER, after SetTimer) or, for other events, never: no board raises them.
    /// </summary>
    public partial class Source
    {
        /// <summary>The codes of the calls kept in the control stream.</summary>
        public enum StreamCode { Apply = 1, Start, Stop, WriteUserRegister, Command, WaitForEvent, ClearEvents, SetTimer, LaunchCtrlMark, SlugWrite }
        public enum TrigSource { Continuous, InternalDAC, ControlMarker }
        public enum ExternalTrigger { ExtTrig1, ExtTrig2 }
        public enum ModulationTypes { AM, IQ, IQAM }
        public enum Inputs { Off, IQSignal, ICmplxSignal, QCmplxSignal, ExtMod }
        public enum Outputs { Off, Marker, Modulation, Preview }

        private readonly int[] m_UserRegisters = new int[4];
        private global::System.DateTime m_TimerEnd = global::System.DateTime.MinValue;

        public global::Agilent.Physics.HardwareManager.SourceChannel[] Channels { get; } = { new global::Agilent.Physics.HardwareManager.SourceChannel(), new global::Agilent.Physics.HardwareManager.SourceChannel() };
        public global::Agilent.CommonBaseband.HWControl.SourceSignals Signal { get; } = new global::Agilent.CommonBaseband.HWControl.SourceSignals();
        public global::Agilent.CommonBaseband.HWControl.SourceTriggerGenerator[] TriggerGenerator { get; } = { new global::Agilent.CommonBaseband.HWControl.SourceTriggerGenerator(), new global::Agilent.CommonBaseband.HWControl.SourceTriggerGenerator(), new global::Agilent.CommonBaseband.HWControl.SourceTriggerGenerator() };
        public global::Agilent.CommonBaseband.HWControl.SourceDacConstant DacConstant { get; } = new global::Agilent.CommonBaseband.HWControl.SourceDacConstant();
        public global::Agilent.CommonBaseband.HWControl.Feldspar Feldspar { get; } = new global::Agilent.CommonBaseband.HWControl.Feldspar();
        /// <summary>Marks that reach the outputs without the data delay.</summary>
        public global::Agilent.Physics.SourceMarkMask NoDelayMarks { get; } = new global::Agilent.Physics.SourceMarkMask();
        /// <summary>The delay of the data marks, in 312.5 MHz clocks.</summary>
        public int DataDelayCount { get; set; }
        public bool TriggerQueueEnabled { get; set; }
        public bool SyncAssertQueueEnabled { get; set; }
        /// <summary>Samples a sequence plays before an abort ends it (0: none).</summary>
        public uint SequenceAbortInterval { get; set; }
        public global::Agilent.Physics.CRFSControlLib.DelayedLoad DelayedLoad { get; set; }
        public global::Agilent.CommonBaseband.HWControl.Source.TrigSource TriggerSource { get; set; }
        public global::Agilent.CommonBaseband.HWControl.Source.ExternalTrigger ExternalTriggerSelect { get; set; }

        public void Apply() { KeepInStream(StreamCode.Apply); }
        public void Apply(bool force) { KeepInStream(StreamCode.Apply); }
        public void Start() { KeepInStream(StreamCode.Start); }
        public void Stop() { KeepInStream(StreamCode.Stop); }
        public void LaunchCtrlMark() { KeepInStream(StreamCode.LaunchCtrlMark); }
        /// <summary>Writes one of the four user registers (kept in the stream while it is on).</summary>
        public void WriteUserRegister(int register, int value)
        {
            if (!KeepInStream(StreamCode.WriteUserRegister, register, value))
                m_UserRegisters[register] = value;
        }
        public int ReadUserRegister(int register) { return m_UserRegisters[register]; }
        /// <summary>Gives the FPGA a command (kept in the stream while it is on).</summary>
        public void Command(global::Agilent.Physics.SourceCommand command)
        {
            if (!KeepInStream(StreamCode.Command, (int)command))
                TxFpga.Command.Write((int)command);
        }
        /// <summary>Starts the 10 MHz timer for ticks; its run-out raises TIMER.</summary>
        public void SetTimer(uint ticks)
        {
            if (!KeepInStream(StreamCode.SetTimer, (int)ticks))
                m_TimerEnd = global::System.DateTime.UtcNow.AddSeconds(ticks / 10e6);
        }
        /// <summary>Waits for one of events: TIMER comes when the timer runs out; no other event comes.</summary>
        public global::Agilent.Physics.SourceEvent WaitForEvent(global::Agilent.Physics.SourceEvent events)
        {
            if (KeepInStream(StreamCode.WaitForEvent, (int)events))
                return 0;
            if ((events & global::Agilent.Physics.SourceEvent.TIMER) != 0 && m_TimerEnd != global::System.DateTime.MinValue)
            {
                global::System.TimeSpan left = m_TimerEnd - global::System.DateTime.UtcNow;
                if (left > global::System.TimeSpan.Zero)
                    global::System.Threading.Thread.Sleep(left);
                m_TimerEnd = global::System.DateTime.MinValue;
                return global::Agilent.Physics.SourceEvent.TIMER;
            }
            return WaitForEvent(events, -1, null);
        }
        /// <summary>Keeps the call in the control stream when it is on; true when kept.</summary>
        private bool KeepInStream(StreamCode code, params int[] operands)
        {
            if (!ControlStream.Enabled)
                return false;
            int[] words = new int[operands.Length + 1];
            words[0] = (int)code;
            operands.CopyTo(words, 1);
            ControlStream.Keep(words);
            return true;
        }
    }
    /// <summary>The source's signals, each raised by the marks of its mask; Reset clears every mask.</summary>
    public partial class SourceSignals
    {
        public global::Agilent.Physics.SourceMarkMask User0 { get; } = new global::Agilent.Physics.SourceMarkMask();
        public global::Agilent.Physics.SourceMarkMask User1 { get; } = new global::Agilent.Physics.SourceMarkMask();
        public global::Agilent.Physics.SourceMarkMask SeqAdvance { get; } = new global::Agilent.Physics.SourceMarkMask();
        public global::Agilent.Physics.SourceMarkMask Pause { get; } = new global::Agilent.Physics.SourceMarkMask();
        public global::Agilent.Physics.SourceMarkMask Stop { get; } = new global::Agilent.Physics.SourceMarkMask();
        public global::Agilent.Physics.SourceMarkMask ArbRestart { get; } = new global::Agilent.Physics.SourceMarkMask();
        public global::Agilent.Physics.SourceMarkMask FeldMrk0 { get; } = new global::Agilent.Physics.SourceMarkMask();
        public void Reset()
        {
            foreach (global::Agilent.Physics.SourceMarkMask mask in new[] { User0, User1, SeqAdvance, Pause, Stop, ArbRestart, FeldMrk0 })
                mask.Mask = 0;
        }
    }
    /// <summary>A trigger generator of the source: the marks that fire it, its level, stretch (clocks) and inversion.</summary>
    public partial class SourceTriggerGenerator
    {
        public global::Agilent.Physics.SourceMarkMask Mask { get; } = new global::Agilent.Physics.SourceMarkMask();
        public bool Level { get; set; }
        public int Stretch { get; set; }
        public bool Invert { get; set; }
    }
    /// <summary>The constant the IQ DACs put out while no ARB plays.</summary>
    public partial class SourceDacConstant
    {
        public double I { get; set; }
        public double Q { get; set; }
    }
    /// <summary>How an ARB memory segment's samples are packed.</summary>
    public enum ArbDataFormat { TwoI_16Q_16Mark, IQWithMarkers, LRAWMARK }
    /// <summary>Where a sequence field takes its samples from.</summary>
    public enum ArbDataSource { Memory, LongWaveform, TerminateCode, SrcMem0 }
    /// <summary>
    /// A segment of a source's ARB memory (block RAM or DRAM): Length samples in a data format.
    /// The segment list it is added to gives it its Address (in samples) and keeps its samples.
    /// </summary>
    public partial class MemorySegment
    {
        public MemorySegment(uint length, global::Agilent.CommonBaseband.HWControl.ArbDataFormat dataFormat, bool raw)
        {
            Length = length; DataFormat = dataFormat; Raw = raw; Samples = new int[length * 2];
        }
        public uint Length { get; }
        public global::Agilent.CommonBaseband.HWControl.ArbDataFormat DataFormat { get; }
        public bool Raw { get; }
        public ulong Address { get; internal set; }
        /// <summary>The words written to the segment: two per sample (I then Q with its marks).</summary>
        public int[] Samples { get; }
    }

    /// <summary>
    /// The receiver's acquisition calls: start, apply, data output and reads, segmented capture.
    /// With no board a read fills nothing; a wait ends by an event the board's end raised
    /// (RaiseEvent), by its abort handle or by its timeout.
    /// </summary>
    public partial class Receiver
    {
        private int m_MemorySizeMB;
        public void Start(global::Agilent.CommonBaseband.HWControl.ReceiverSettings settings) { }
        public void Apply(global::Agilent.CommonBaseband.HWControl.ReceiverSettings settings, bool needCalSetup) { }
        /// <summary>A manual trigger.</summary>
        public void Trigger() { }
        public void ResetCapabilities() { }
        /// <summary>Shifts the channel's trigger time by offset seconds.</summary>
        public void TimeShift(double offset, int channel) { }
        public void BlockMagnitudeTrigger(bool block) { }
        public void EnableFMTCrossTrigger(bool enable) { }
        public void SetMemorySize(int megaBytes) { m_MemorySizeMB = megaBytes; }
        public bool CalFilterAutoScaling { get; set; }
        /// <summary>Gain of the calibration filter that auto scaling divides out; with no filter loaded it is 1.</summary>
        public double GetCalFilterScaleFactor() { return 1.0; }
        /// <summary>The digital inputs the receiver's board offers, in the order of DigitalInputs (all of them here).</summary>
        public global::Agilent.CommonBaseband.HWControl.Receiver.DigitalInputs[] AvailableDigitalInputs { get; set; } =
            (global::Agilent.CommonBaseband.HWControl.Receiver.DigitalInputs[])global::System.Enum.GetValues(typeof(global::Agilent.CommonBaseband.HWControl.Receiver.DigitalInputs));
        public global::Agilent.CommonBaseband.HWControl.Receiver.SegmentedCaptureSettings SegmentedCapture { get; } = new global::Agilent.CommonBaseband.HWControl.Receiver.SegmentedCaptureSettings();
        /// <summary>Starts moving histogram memory (from a byte address, length in words) to the data output.</summary>
        public void StartHistogramDataFlush(int startAddress, int length) { }
        public void StartDataOutput(int channel, global::Agilent.CommonBaseband.HWControl.CaptureSettings captureSettings, int offset, int length) { }
        /// <summary>Reads the channel's data memory (raw words, oldest first) into data; with no board nothing more comes, so what the memory lacks is left as it was.</summary>
        public void GetRawData<T>(int channel, global::System.ArraySegment<T> data, int msTimeout, global::System.Threading.WaitHandle abortEvent) { Channels[channel].Take(data.Array, data.Offset, data.Count); }
        public void GetRawData<T>(int channel, T[] data, int msTimeout, global::System.Threading.WaitHandle abortEvent) { Channels[channel].Take(data, 0, data.Length); }
        /// <summary>Reads the channel's data memory (raw words, oldest first) into data, each word times scale; what the memory lacks is left as it was, and no word is over range.</summary>
        public void GetData<T>(int channel, global::System.ArraySegment<T> data, out bool overRange, double scale, int msTimeout, global::System.Threading.WaitHandle abortEvent)
        {
            overRange = false;
            int[] words = new int[data.Count];
            int taken = Channels[channel].Take(words, 0, words.Length);
            for (int i = 0; i < taken; i++)
                data.Array[data.Offset + i] = (T)global::System.Convert.ChangeType(words[i] * scale, typeof(T));
        }
        /// <summary>Reads a channel's data as floats, like the ArraySegment form.</summary>
        public void GetData(int channel, float[] data, out bool overRange, double scale, int msTimeout, global::System.Threading.WaitHandle abortEvent)
        {
            GetData(channel, new global::System.ArraySegment<float>(data), out overRange, scale, msTimeout, abortEvent);
        }
        public global::Agilent.CommonBaseband.HWControl.ReceiverEvents WaitForEvent(global::Agilent.CommonBaseband.HWControl.ReceiverEvents events, int msTimeout)
        {
            return WaitForEvent(events, msTimeout, null);
        }
        private readonly global::System.Collections.Generic.HashSet<global::Agilent.CommonBaseband.HWControl.ReceiverEvents> m_RaisedEvents =
            new global::System.Collections.Generic.HashSet<global::Agilent.CommonBaseband.HWControl.ReceiverEvents>();
        private readonly global::System.Threading.AutoResetEvent m_EventRaised = new global::System.Threading.AutoResetEvent(false);
        /// <summary>The board's end: the board raises an event, which is kept until a wait for it takes it.</summary>
        public void RaiseEvent(global::Agilent.CommonBaseband.HWControl.ReceiverEvents receiverEvent)
        {
            lock (m_RaisedEvents)
                m_RaisedEvents.Add(receiverEvent);
            m_EventRaised.Set();
        }
        /// <summary>
        /// Waits for the event: a raised one is taken and returned. A set abortEvent throws
        /// AbortException; the timeout returns no event when msTimeout is 0 and throws
        /// TimeoutException otherwise (-1 waits for ever).
        /// </summary>
        public global::Agilent.CommonBaseband.HWControl.ReceiverEvents WaitForEvent(global::Agilent.CommonBaseband.HWControl.ReceiverEvents events, int msTimeout, global::System.Threading.WaitHandle abortEvent)
        {
            global::System.Diagnostics.Stopwatch watch = global::System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                lock (m_RaisedEvents)
                    if (m_RaisedEvents.Remove(events))
                        return events;
                int left = msTimeout < 0 ? global::System.Threading.Timeout.Infinite : (int)global::System.Math.Max(0, msTimeout - watch.ElapsedMilliseconds);
                global::System.Threading.WaitHandle[] handles = abortEvent != null
                    ? new global::System.Threading.WaitHandle[] { abortEvent, m_EventRaised } : new global::System.Threading.WaitHandle[] { m_EventRaised };
                int signalled = global::System.Threading.WaitHandle.WaitAny(handles, left);
                if (abortEvent != null && signalled == 0)
                    throw new global::Agilent.CommonBaseband.HWControl.AbortException();
                if (signalled == global::System.Threading.WaitHandle.WaitTimeout)
                {
                    lock (m_RaisedEvents)
                        if (m_RaisedEvents.Remove(events))
                            return events;
                    if (msTimeout == 0)
                        return global::Agilent.CommonBaseband.HWControl.ReceiverEvents.None;
                    throw new global::Agilent.CommonBaseband.HWControl.TimeoutException();
                }
            }
        }
        /// <summary>Segmented capture set-up: segment count, pre/post-trigger and segment lengths, timeout.</summary>
        public partial class SegmentedCaptureSettings
        {
            /// <summary>Whether the board offers segmented capture; false until a board says so.</summary>
            public bool Available { get; set; }
            public bool Enabled { get; set; }
            public int Count { get; set; }
            public int PreTrigger { get; set; }
            public int PostTrigger { get; set; }
            public bool FixedSegmentSize { get; set; }
            public int SegmentSize { get; set; }
            public int TimeoutInMSec { get; set; }
            public global::Agilent.CommonBaseband.HWControl.RxFpga.SegmentedCaptureControlRegister.TriggerSource TriggerSource { get; set; }
        }
    }

    /// <summary>The Feldspar part's mode, OFDM and filter-mode fields; Apply writes them (to no board here).</summary>
    public partial class Feldspar
    {
        public global::Agilent.CommonBaseband.HWControl.Feldspar.ModeFields ModeA { get; } = new global::Agilent.CommonBaseband.HWControl.Feldspar.ModeFields();
        public global::Agilent.CommonBaseband.HWControl.Feldspar.OfdmFields Ofdm { get; } = new global::Agilent.CommonBaseband.HWControl.Feldspar.OfdmFields();
        public global::Agilent.CommonBaseband.HWControl.Feldspar.FilterModeFields FilterMode2 { get; } = new global::Agilent.CommonBaseband.HWControl.Feldspar.FilterModeFields();
        /// <summary>The offset added to output A's I (and Q) data.</summary>
        public global::Agilent.CommonBaseband.HWControl.Feldspar.OffsetFields OffsetOutA { get; } = new global::Agilent.CommonBaseband.HWControl.Feldspar.OffsetFields();
        public void Apply() { }
        public void Apply(global::Agilent.CommonBaseband.HWControl.Port port, bool force) { }
        public int[] Filter2ACoefficients { get; set; }
        public int[] Filter2BCoefficients { get; set; }
        public enum FilterModes { BYPASS_C_D }
        public partial class OffsetFields { public int I { get; set; } public int Q { get; set; } }
        public partial class ModeFields { public int OutputType { get; set; } }
        public partial class OfdmFields { public int Offset { get; set; } }
        public partial class FilterModeFields { public int Function { get; set; } public int TapCount { get; set; } public global::Agilent.CommonBaseband.HWControl.Feldspar.FilterModes Mode { get; set; } }
    }

}
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// The trigger timing adjustments the receiver measured at its last trigger (delays in sample
    /// clocks). With no board nothing is measured and they stay 0.
    /// </summary>
    public partial class TriggerAdjustments
    {
        public double AbsMeasTrigDelay0 { get; set; }
        public double MeasTrigDelay0 { get; set; }
        public double FeldsparDelay0 { get; set; }
        public int AdcPackingDelay { get; set; }
        public int SyncTrigDelay { get; set; }
    }
    public partial class Receiver
    {
        private readonly TriggerAdjustments m_TriggerAdjustments = new TriggerAdjustments();
        /// <summary>The trigger adjustments of the last trigger.</summary>
        public TriggerAdjustments GetTriggerAdjustments() { return m_TriggerAdjustments; }
        /// <summary>The Feldspar delay, the further delay and the trigger interpolator (valid, alpha, beta) of the last trigger; none measured with no board.</summary>
        public void GetTriggerAdjustments(out double feldsparDelay, out double delayMore, out int pidValid, out double pidAlpha, out double pidBeta)
        {
            feldsparDelay = m_TriggerAdjustments.FeldsparDelay0; delayMore = 0; pidValid = 0; pidAlpha = 0; pidBeta = 0;
        }
        /// <summary>The clock phase offsets of channels 1 and 2 against the decimated clocks; 0 with no board.</summary>
        public void GetTriggerAdjustments(out double clkPhaseOffsetCh1, out double clkPhaseOffsetCh2) { clkPhaseOffsetCh1 = 0; clkPhaseOffsetCh2 = 0; }
        /// <summary>The least and greatest trigger adjustment (seconds) of a channel's capture in a segment with its capture settings; none measured with no board.</summary>
        public void GetTriggerAdjustments(int channel, global::Agilent.CommonBaseband.HWControl.CaptureMemorySegment segment, global::Agilent.CommonBaseband.HWControl.CaptureSettings settings, out double minTriggerAdjustment, out double maxTriggerAdjustment) { minTriggerAdjustment = 0; maxTriggerAdjustment = 0; }
    }
}
namespace Agilent.CommonBaseband.HWControl
{
    /// <summary>
    /// The EMC part of a receiver (EMI detectors, monitor spectrum and fast power on the FFT engine):
    /// it keeps the settings it is given. With no board it has no detector compensation to apply.
    /// </summary>
    public partial class EMC
    {
        /// <summary>The measurement the EMC part runs.</summary>
        public enum MeasurementType { None, FastPower, MonitorSpectrum, EMIDetector }
        /// <summary>The detectors an EMI detector channel can be set to.</summary>
        public enum EMIDetectorModeType { ADC5PointTriangular, AccumulatedSquaredMagnitude, RMS, Peak, QPeak, Average, Sample, PeakHold, NPeak }
        /// <summary>Where a swept EMC measurement is.</summary>
        public enum EMCState { EMCIdle, START, NEXT, SweepCompleted }
        private readonly EMIDetectorModeType[] m_DetectorModes = new EMIDetectorModeType[4];
        public bool Available { get; set; } = true;
        public MeasurementType ActiveMeasurement { get; set; }
        public EMCState EMCCurrentState { get; set; }
        public int NumberOfDetectors { get; set; }
        public int NumberOfCaptureBlock { get; set; }
        /// <summary>FFT and window lengths as powers of 2.</summary>
        public int FFTLength { get; set; }
        public int WindowLength { get; set; }
        public int OverlapFactor { get; set; }
        public int DetectorDecimationRate { get; set; } = 1;
        public int MeterBinSwappedIndex { get; set; }
        public global::Agilent.CommonBaseband.HWControl.IEmcFftWindow FftWindow { get; set; }
        public double CenterFrequency { get; private set; }
        public double SampleRate { get; private set; }
        public double DwellTime { get; private set; }
        public double DetectorCompensation { get; private set; } = 1.0;
        public double StandardDetectorOutSampleRate { get; set; }
        /// <summary>The gain of each detector's output (unity).</summary>
        public double[] DetectorScaleFactors { get; } = { 1.0, 1.0, 1.0, 1.0 };
        /// <summary>CISPR peak compensation of the detectors: none is needed with no board's detectors measured.</summary>
        public bool IsCISPRComopensationNeeded { get; set; }
        public int CISPRCompensationQPDIndex { get; set; } = -1;
        public int CISPRCompensationRMSAvgIndex { get; set; } = -1;
        public int CISPRCompensationEMIAvgIndex { get; set; } = -1;
        public bool GetDetectorPeakCompensation(int detector) { return false; }
        public double PeakCompensationQPDandRMSAvg(double peak, double qpd, double rmsAvg, bool log) { return peak; }
        public double PeakCompensationQPDandEMIAvg(double peak, double qpd, double emiAvg, bool log) { return peak; }
        public EMIDetectorModeType GetDetectorMode(int detector) { return m_DetectorModes[detector]; }
        public void SetDetectorMode(EMIDetectorModeType mode, int detector) { m_DetectorModes[detector] = mode; }
        /// <summary>Sets a detector's mode; true when it was taken.</summary>
        public bool SetDetectorModes(EMIDetectorModeType mode, int detector)
        {
            m_DetectorModes[detector] = mode;
            return true;
        }
        public void SetReprogramFPGA(bool reprogram) { }
        public void SetCenterFrequency(double frequency) { CenterFrequency = frequency; }
        public void SetSampleRate(double sampleRate) { SampleRate = sampleRate; }
        public void SetDwellTime(double seconds) { DwellTime = seconds; }
        public void SetDetectorCompensation(double gain) { DetectorCompensation = gain; }
        public void FindCISPRDetectors(double rbw) { }
        /// <summary>The largest spectrum overlap (percent) the FFT engine allows: none without a board.</summary>
        public double FindMaxOverlap(int binsPerRbw, double rbw, int fftSize) { return 0.0; }
        public void SetWindowTaps(int windowLength, int fftSize, int binsPerRbw, double rbw, bool spectrumOnly, bool gaussianOnly) { }
        public void SetTukeyWindowTaps(int windowLength, int fftSize, int binsPerRbw, int overlap, double rbw, bool gaussianOnly) { }
        public void ConfigEMIParameters() { }
        public void ConfigFastPowerParameters() { }
    }
    public partial class Receiver
    {
        private int m_RTSASwaps;
        /// <summary>Swaps the real-time buffers: the FFTs the histogram took (FFTsPerUpdate), and whether the mask trigger fired (not without a board).</summary>
        public int SwapRTSABuffers(global::System.Threading.WaitHandle abortEvent, out bool fmtTriggerDetected)
        {
            fmtTriggerDetected = false;
            RxFpga.FFTBufferSwapCounter.Counter = (uint)++m_RTSASwaps;
            return FFTsPerUpdate();
        }
        /// <summary>Swaps the real-time buffers, the given FFT (histogram) buffer going out to be read: the FFTs the histogram took (FFTsPerUpdate).</summary>
        public int SwapRTSABuffers2(int whichBuffer, global::System.Threading.WaitHandle abortEvent)
        {
            RxFpga.FFTBufferSwapCounter.Counter = (uint)++m_RTSASwaps;
            return FFTsPerUpdate();
        }
        /// <summary>
        /// The FFTs of one histogram update: the count set per update (RTSA.NumFFTsPerUpdate) when the code set
        /// one; else the FFTs of channel 0 in one capture, each FFT as long as the channel's block and the next
        /// starting RTSA.OverlapPoints before its end: the update time (block size times blocks over the sample
        /// rate) over the FFT spacing ((block size - overlap) over the sample rate), rounded up.
        /// </summary>
        private int FFTsPerUpdate()
        {
            if (RTSA.NumFFTsPerUpdate > 0)
                return RTSA.NumFFTsPerUpdate;
            global::Agilent.CommonBaseband.HWControl.ReceiverChannel channel = Channels[0];
            long fftSpacing = channel.BlockSize - RTSA.OverlapPoints;
            if (fftSpacing <= 0)
                return 0;
            long updateSamples = (long)channel.BlockSize * global::System.Math.Max(1, channel.BlocksPerCapture);
            return (int)((updateSamples + fftSpacing - 1) / fftSpacing);
        }
        /// <summary>Stops the real-time measurement (done at once without a board) and clears its state.</summary>
        public bool StopRTSA(global::Agilent.Physics.Timing.DelayWaitHandle waitHandle) { return true; }
        public void ResetRTSA() { m_RTSASwaps = 0; RxFpga.FFTBufferSwapCounter.Counter = 0; RxFpga.PvTBufferSwapCounter.Counter = 0; RTSA.FMTTriggerState = global::Agilent.Physics.RTSA.FMTTriggerStateType.Disabled; }
        /// <summary>Whether the slices after the last trigger are all in, and whether a mask or real-time trigger came: none comes without a board.</summary>
        public bool RTSAPostTriggerComplete() { return false; }
        public bool PollFMTTrigger(global::System.Threading.WaitHandle abortEvent) { return false; }
        public bool PollRTSATrigger(global::System.Threading.WaitHandle abortEvent) { return false; }
        /// <summary>The receiver's EMC part.</summary>
        public global::Agilent.CommonBaseband.HWControl.EMC EMC { get; } = new global::Agilent.CommonBaseband.HWControl.EMC();
        /// <summary>Pauses (true) or lets run the EMC part's short-time FFT engine, which releases it to other measurements.</summary>
        public void EMCPauseSTFFTEngine(global::Agilent.CommonBaseband.HWControl.EMC emc, bool pause, int engine) { }
        private double[] m_EMCMeterReadings = new double[0];
        private double[] m_EMCBarReadings = new double[0];
        /// <summary>The board's end: the EMC part's meter (or bar) readings of its last dwell, one per detector, kept until read.</summary>
        public void PutEMCMeterReadings(double[] readings) { m_EMCMeterReadings = readings; }
        public void PutEMCBarReadings(double[] readings) { m_EMCBarReadings = readings; }
        /// <summary>
        /// Copies up to count meter readings of the last dwell (for the RBW given) into readings and takes them:
        /// true when there were some, false (readings left as they were) when none came since the last read.
        /// </summary>
        public bool GetEMCMeterReadings(int count, double[] readings, double rbw) { return TakeEMCReadings(ref m_EMCMeterReadings, count, readings); }
        /// <summary>The bar readings of the last dwell, as GetEMCMeterReadings.</summary>
        public bool GetEMCBarReadings(int count, double[] readings, double rbw) { return TakeEMCReadings(ref m_EMCBarReadings, count, readings); }
        private static bool TakeEMCReadings(ref double[] held, int count, double[] readings)
        {
            if (held.Length == 0)
                return false;
            global::System.Array.Copy(held, readings, global::System.Math.Min(count, held.Length));
            held = new double[0];
            return true;
        }
    }
    public partial class ReceiverChannel
    {
        private readonly global::System.Collections.Generic.List<int> m_Memory = new global::System.Collections.Generic.List<int>();
        /// <summary>Puts raw words in the channel's data memory, after those already there (what the board's data path would have gathered).</summary>
        public void Put(int[] words) { lock (m_Memory) m_Memory.AddRange(words); }
        /// <summary>Takes up to count words of the data memory, oldest first, into data from offset (as 32-bit words); the number taken.</summary>
        public int Take(global::System.Array data, int offset, int count)
        {
            lock (m_Memory)
            {
                int words = global::System.Math.Min(global::System.Math.Min(count, data.Length - offset) * global::System.Buffer.ByteLength(data) / global::System.Math.Max(1, data.Length) / sizeof(int), m_Memory.Count);
                global::System.Buffer.BlockCopy(m_Memory.GetRange(0, words).ToArray(), 0, data, offset * global::System.Buffer.ByteLength(data) / global::System.Math.Max(1, data.Length), words * sizeof(int));
                m_Memory.RemoveRange(0, words);
                return words;
            }
        }
    }
}
