// Stand-in for the host framework: the types of namespace Keysight.Physics.IVIDriverAdapter that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Keysight.Physics.IVIDriverAdapter
{
    public partial class MD2DriverAdapter
    {
        public static long MaxOutputSamples { get; set; }
        public double GetADCCoreTemperatureReading() { return default; }
        public double GetCarrierTracTemperatureReading() { return default; }
        public ushort CustomFpgaImageId { get; set; }
        public string DpuFpgaRevision { get; set; }
        public static string CustomFPGAFileLocation() { return default; }
        public static string CustomFPGAFile() { return default; }
        public double GetTemperatureReading() { return default; }
        public static global::Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter Instance { get; set; }
        public static global::Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter GetAdapterFromResource(object deviceResource, bool simulatedHardware) { return default; }
        public string GetConstructionErrorMessages() { return default; }
        public bool Connected { get; set; }
        public uint MaxDbfsDetector { get; set; }
        public uint MinDbfsDetector { get; set; }
        public double DownconverterCoarseDecimation(int arg0) { return default; }
        public bool IsAcqDone() { return default; }
        public bool IsReadBackDone() { return default; }
        public global::Agilent.Common.Licensing.Key.ReferenceSourceEnum ReferenceSource { get; set; }
        public void ReInit(global::Agilent.Common.Licensing.Key.ReferenceSourceEnum value, double arg1, int arg2) { }
        public double DownconverterCoarseSampleRate(int arg0) { return default; }
        public double Range { get; set; }
        public void StartMainAcqReadBack() { }
        public int RecordSize { get; set; }
        public bool IsOverload() { return default; }
        public double AdcScale { get; set; }
        public void LatchRecordAddressPointers() { }
        public double DownconverterSampleRate(int arg0) { return default; }
        public void DownconverterSampleRate(int arg0, double actualSampleRate, bool arg2) { }
        public void CalculateAntiAliasFilter() { }
        public double[] AntiAliasRealData { get; set; }
        public double[] AntiAliasImgData { get; set; }
        public void PreviewAcquisition(object mode, long arg1, ref long actualSampleCapture, double actualSampleRate) { }
        public long StartArbitraryAcqReadBack(object offset) { return default; }
        public void SetNCOFrequency(double frequency) { }
        public double GetNCOFrequency() { return default; }
        public void SetLODitherParameters(object settings) { }
        public uint LODitherTriggerTDiff { get; set; }
        public int[] RealData { get; set; }
        public int[] ImgData { get; set; }
        public void FIRFilterSetLowPass() { }
        public object Mode { get; set; }
        public void ConfigureAcquisition(int arg0, long numPointsPerRecord, double sampleRate, bool spectralInversion) { }
        public bool CalRequired { get; set; }
        public void MeasurementInitiate() { }
        public void Reset() { }
        public double MaxInterleavingSampleRate { get; set; }
        public void SelfTest(ref int testResult, ref string testMessage) { }
        public int CalibrateFull(bool arg0) { return default; }
        public void AbortAcquisition() { }
        public void AbortReadBack() { }
        public long ExtendTo32BitInterval(long totalRequested) { return default; }
        public void GetData(int arg0, long fpgaRequestSize, ref int[] data, ref long samplesRead, ref long sourceDataOffset) { }
        public void SetupNCO(bool spectralInversion) { }
        public static global::Keysight.Physics.IVIDriverAdapter.TriggerSelectEnum TriggerSelectEnum { get; set; }
        public void EnableLODitheringAlignmentTrigger(object external) { }
        public void DisableLODitheringAlignmentTrigger() { }
        public uint LODitherAlignmentDelay { get; set; }
        public double TriggerDelay { get; set; }
        public void TriggerSourceAuto() { }
        public void TriggerSourceExternal(int inputPort, int arg1, double levelRatioDefault, object negative) { }
        public void TriggerSourceIFMag(int settledPort, double levelRatio, global::Keysight.Physics.IVIDriverAdapter.TriggerSlopeEnum slope) { }
        /// <summary>Trigger holdoff in seconds.</summary>
        public double TriggerHoldoff { get; set; }
        public object TriggerHoldoffStyle { get; set; }
        public static global::Keysight.Physics.IVIDriverAdapter.TriggerHoldoffStyleEnum TriggerHoldoffStyleEnum { get; set; }
        public bool IsAcqArmed() { return default; }
        public void SoftwareTrigger() { }
        public bool IsAcqTriggered() { return default; }
        public double GetTriggerOffsetInSamples() { return default; }
        public partial class LoDitherSettings
        {
            public LoDitherSettings(decimal k, decimal n, double griffin_M, double alignmentTriggerDelay) { }
            public LoDitherSettings() { }
        }
        public enum ReceiverMode { CHIRPCAL, ADC, DOWNCONVERTER }
    }
    public partial class TriggerHoldoffStyleEnum
    {
        public object Disabled { get; set; }
        public object Standard { get; set; }
        public object GlitchMaskPositive { get; set; }
        public object GlitchMaskNegative { get; set; }
    }
    public partial class TriggerSelectEnum
    {
        public object External { get; set; }
    }
    public enum TriggerSlopeEnum { Negative, Positive, TriggerSlopeNeg, TriggerSlopePos }

}
