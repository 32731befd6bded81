// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.BBIQ that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.BBIQ
{
    /// <summary>
    /// The calibration of a baseband I/Q receiver: the calibrator output period, per-leg gains and
    /// DC offsets, I/Q skew, the input configurations and a correction filter per input; it keeps
    /// what it is given.
    /// </summary>
    public partial class BbiqCalibration : global::NativeWrapper.IFeldsparAlignment
    {
        private readonly global::System.Collections.Generic.Dictionary<global::Agilent.Physics.RFModel.AttenProvision.BbiqInput, global::System.Tuple<double[], int>> m_CorrectionFilters =
            new global::System.Collections.Generic.Dictionary<global::Agilent.Physics.RFModel.AttenProvision.BbiqInput, global::System.Tuple<double[], int>>();
        /// <summary>Period of the calibrator output in sample clocks; 0 is a constant (DC or off) output.</summary>
        public int CalOutPeriod { get; set; }
        public double DCOffsetI { get; set; }
        public double DCOffsetQ { get; set; }
        public double GainIp { get; set; } = 1.0;
        public double GainIn { get; set; } = 1.0;
        public double GainQp { get; set; } = 1.0;
        public double GainQn { get; set; } = 1.0;
        /// <summary>Skew of the I and Q paths, in samples.</summary>
        public double SkewI { get; set; }
        public double SkewQ { get; set; }
        public global::Agilent.Physics.RFModel.AttenProvision.InputConfig InputConfigI { get; set; }
        public global::Agilent.Physics.RFModel.AttenProvision.InputConfig InputConfigQ { get; set; }
        /// <summary>Keeps the correction filter (taps, null: none) and its delay of an input.</summary>
        public void SetCorrectionFilter(global::Agilent.Physics.RFModel.AttenProvision.BbiqInput input, double[] coefficients, int delay)
        {
            m_CorrectionFilters[input] = global::System.Tuple.Create(coefficients, delay);
        }
        public static global::Agilent.SAPhysics.AlignData.StepCalResult CalibrateFrequencyResponse(object receiverApi, global::Agilent.Physics.RFModel.AttenProvision.BbiqInput inputToCalibrate, int numberOfAverages, object calibrationOptions, object arg4, global::System.Threading.AutoResetEvent resetEvent) { return default; }
        public static double[] CorrectionToFrequencyResponse(double[] filterCoeffs) { return default; }
    }
    /// <summary>The parts of a calibration that wait to be applied to the receiver.</summary>
    [global::System.Flags]
    public enum CalApplyMask { None = 0, Frequency = 1, ATTEN_SCALING_IN_TABLE = 2 }
    public partial class CaptureMemoryType
    {
        public static object ContinuousLeft { get; set; }
        public static object Persistent { get; set; }
    }
    /// <summary>What the baseband I/Q calibrator outputs.</summary>
    public enum CalOutputEnum { Disabled, PeriodicDC, Sine10MHz, Square10MHz, HighDC }
    /// <summary>How an input is driven; Diff is another name of Double (differential).</summary>
    public enum InputConfigEnum { Single, Double, Diff = Double, BalCmplxDisabled, Balanced }
    /// <summary>
    /// An input's impedance: 50 ohm (Input50pt0Ohms, Ohm50) or 1 megohm (Input1MegaOhm, Ohm1M, High,
    /// Impedance1M are names of it); ImpedanceHI_Z is a value of its own.
    /// </summary>
    public enum InputImpedanceEnum { Input50pt0Ohms, Ohm50 = Input50pt0Ohms, Input1MegaOhm, Ohm1M = Input1MegaOhm, High = Input1MegaOhm, Impedance1M = Input1MegaOhm, ImpedanceHI_Z }
    public enum InputModeEnum { NoInput, OnlyInput1, OnlyInput2, Invalid, Off, SingleA, SingleB, MeasurementCapture, InputADC0, InputADC2, SingleEnded, ChannelInputNone, BBIQ, IN_PHASE_IN, REAL_IN, OFF, QUADRATURE_IN }

}
