// Stand-in for the host framework: the types of namespace Keysight.Physics that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Keysight.Physics
{
    /// <summary>Names of the framework's own cal files.</summary>
    public static class FileId
    {
        public const string GlobalConstants = "GlobalConstants";
    }
    /// <summary>A view of a cal file of doubles as an array: indices are the file's row indices, and the indexer
    /// reads a row live (NaN when it is missing).</summary>
    public partial class CalFileSmartArray
    {
        private readonly global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile m_CalFile;
        public CalFileSmartArray(global::Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile) { m_CalFile = calFile; }
        public int[] indices { get { return m_CalFile == null ? new int[0] : m_CalFile.Indices.ToArray(); } }
        public double this[int i] { get { return m_CalFile == null ? double.NaN : m_CalFile.GetValue(i); } }
    }
    public enum Enum_AlignmentInfo { Bool_NoiseModelAlignmentData, Ts_NoiseModelAlignmentData, Bool_NotApplyTC }
    public partial class FlatnessCalFileChangedEventArgs : global::System.EventArgs
    {
    }
    public enum FlatnessTypes { Reference, Relative, Port, Coupling, IF }
    /// <summary>Codes of the errors raised while hardware objects are constructed.</summary>
    public enum HadsError { FlatnessPieceError }
    public enum ImageProtectMode { None, Shift, ShiftAndMore, ShiftAndMix, Higher }
    public enum ImageShiftFrequency { ImageShiftFreq_None, ImageShiftFreqLow, ImageShiftFreqHigh, ImageShiftFreqYIG, ImageShiftFreqYig9925, Normal, LowShift, HighImage, MMW, Above, Below, MixAlternate, Mix322_5, Mix9922_5, None, Upper322, Upper99225, NoImageShift, alternateSegmentWithShiftedInputAndOutputFrequency, NB_IF, LOW_BAND_INTERNAL_MIXING, ImageShiftFreq_10MHz, ImageShiftFreq_20MHz, ImageShiftFreq_30MHz, Identity, Alternate, Alternate9922_5, Lower, LowerHigher, Higher }
    public enum UserSweepTypeEnum { USERSWEEPTYPE_FULLBW, USERSWEEPTYPE_ALTERNATEMIX, USERSWEEPTYPE_ALTERNATE32_5, USERSWEEPTYPE_ALTERNATE99_25, HarmonicInvIn, HarmonicInvOut, OutOfBand, ModulatedM5, InvalidSweepType, UseVirtualMixerSweep, VectorWaveformSweep, NORM, RGNormalSpectrum, RGImageShift10MHz, RGImageShift20MHz, RGImageShift30MHz, UsEd_LSSwept }

}
