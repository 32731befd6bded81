// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.BBIQ that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.BBIQ
{
    public partial class BbiqCalibration
    {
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
    public enum InputConfigEnum { Single, Double, Diff, BalCmplxDisabled, Balanced }
    public enum InputImpedanceEnum { Input1MegaOhm, Input50pt0Ohms, Ohm1M, Ohm50, High, Impedance1M, ImpedanceHI_Z }
    public enum InputModeEnum { NoInput, OnlyInput1, OnlyInput2, Invalid, Off, SingleA, SingleB, MeasurementCapture, InputADC0, InputADC2, SingleEnded, ChannelInputNone, BBIQ, IN_PHASE_IN, REAL_IN, OFF, QUADRATURE_IN }
    public partial class RFPreselectorRoutes
    {
        public static object SaEnabled { get; set; }
    }

}
