// Stand-in for the host framework: the types of namespace Agilent.Common.LogicalHardware that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Common.LogicalHardware
{
    public partial class EntityCollection<T>
    {
        public void Remove(T arg0) { }
    }
    /// <summary>The probe cal file: probe rows by index, read from and written to the data file like any cal
    /// file. The probe look-ups below are still the draft's (BBIQProbeManager is not in the build yet).</summary>
    public partial class ProbeCalFile : global::Agilent.SAPhysics.AlignData.KeyedCalFile<int, global::Agilent.Common.LogicalHardware.ProbeRow>
    {
        /// <summary>Nobody listens to this file's rows.</summary>
        protected override void OnItemChanged(int index, global::Agilent.Common.LogicalHardware.ProbeRow value) { }
        protected override global::Agilent.Common.LogicalHardware.ProbeRow ReadValue(global::System.Xml.Linq.XElement row) { return ReadColumns<global::Agilent.Common.LogicalHardware.ProbeRow>(row); }
        protected override void WriteValue(global::System.Xml.Linq.XElement row, global::Agilent.Common.LogicalHardware.ProbeRow value) { WriteColumns(row, value); }
        public global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters GetUserProbeInfo(int detectedProbeID, string model, string serial, int arg3) { return default; }
        public double GetUserProbeImpedance(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
        public object GetNominalProbeAttenuation(int detectedProbeID, string model) { return default; }
        public object GetUserProbeAttenuation(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
        public object GetUserProbeCoupling(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
        public object GetUserProbeDifferential(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
        public int GetMeasuredProbeOffsetDac(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
        public object GetUserProbeCalibrated(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
        public object GetUserProbeDescription(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
        public void SetUserProbeAttenuation(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key, double attenuation) { }
        public void SetUserProbeCoupling(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key, string couplingString) { }
        public static global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters BuildCalProbeKeyParameters(int id, string model, string serialNumber, int index, double impedance, double gain) { return default; }
        public void SetMeasuredProbeOffsetDac(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key, int measuredOffsetDac) { }
        public static global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters BuildProbeKeyParameters(int id, string model, string serialNumber, int index) { return default; }
        public double GetUserProbeOffsetSlope(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
        public object GetUserProbeModel(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
        public object GetUserProbeSerialNumber(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
        public global::Agilent.Common.LogicalHardware.ProbeRow[] GetProbeRows(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
        public void writeBasicProbesDataToDisk(global::Agilent.Common.LogicalHardware.ProbeRow row) { }
        public void SetUserProbeCalibrated(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key, double calibrationDate) { }
        public double this[global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key, int x] { get => default; set { } }
        public void writeProbesDataToDisk(global::Agilent.Common.LogicalHardware.ProbeRow row) { }
        public global::Agilent.Common.LogicalHardware.ProbeRow[] GetProbeRowsForPort(int index) { return default; }
        public global::System.Collections.Generic.List<int> GetCoefficientIndices(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { return default; }
    }
    public partial class ProbeCorrectionFilterCoeffsValue
    {
    }
    public partial class ProbeRow
    {
        public int ProbeID { get; set; }
        public double Attenuation { get; set; }
        public double Calibrated { get; set; }
        public string Coupling { get; set; }
        public string Description { get; set; }
        public bool Differential { get; set; }
        public double Gain { get; set; }
        public double Impedance { get; set; }
        public int InputPort { get; set; }
        public string ProbeModel { get; set; }
        public string ProbeSerialNumber { get; set; }
        public int MeasuredOffsetDac { get; set; }
        public object OffsetSlope { get; set; }
        public global::Agilent.Common.LogicalHardware.EntityCollection<global::Agilent.Common.LogicalHardware.ProbeCorrectionFilterCoeffsValue> ProbeCorrectionFilterCoeffsValues { get; set; }
    }

}
