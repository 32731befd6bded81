// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.RealTimeSA that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.RealTimeSA
{
    public enum ActiveResults { Spectrogram, PowerVsTime, Histogram, Spectrum, Pvt, None, AmodCombined, SpectrumCombined, RevSpectrumCombined, PowerVsTimeRaw }
    public enum FFTWindowType { FFTWindowTypeNone }
    public partial class SpectrogramPlaybackBuffer
    {
        public double[] SliceData { get; set; }
    }

}
