// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.RealTimeSA that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.RealTimeSA
{
    /// <summary>The real-time results, as bit flags (a configuration holds a set of them).</summary>
    [global::System.Flags]
    public enum ActiveResults { None = 0, Spectrogram = 1, PowerVsTime = 2, Histogram = 4, Spectrum = 8, Pvt = 16, AmodCombined = 32, SpectrumCombined = 64, RevSpectrumCombined = 128, PowerVsTimeRaw = 256 }
    public enum FFTWindowType { FFTWindowTypeNone }
    public partial class SpectrogramPlaybackBuffer
    {
        public double[] SliceData { get; set; }
    }

}
