// Stand-in for the host framework: the types of namespace Agilent.Common.LogicalHardware that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
using System.Linq;
namespace Agilent.Common.LogicalHardware
{
    /// <summary>
    /// The probe cal file: one row per probe setting (probe id, model, serial number and input port, and
    /// for a calibration row its impedance and gain) with its correction filter coefficients, read from
    /// and written to the data file (a row's coefficients are its &lt;Coefficient index value/&gt;
    /// children). A probe key finds the rows of a probe on a port, a calibration key (with impedance and
    /// gain) the rows of one calibration; a look-up the file has no row for gives nothing (null, or the
    /// probe's "no offset DAC" value -99999999).
    /// </summary>
    public partial class ProbeCalFile : global::Agilent.SAPhysics.AlignData.KeyedCalFile<int, global::Agilent.Common.LogicalHardware.ProbeRow>
    {
        /// <summary>Nobody listens to this file's rows.</summary>
        protected override void OnItemChanged(int index, global::Agilent.Common.LogicalHardware.ProbeRow value) { }
        protected override global::Agilent.Common.LogicalHardware.ProbeRow ReadValue(global::System.Xml.Linq.XElement row)
        {
            var value = ReadColumns<global::Agilent.Common.LogicalHardware.ProbeRow>(row);
            foreach (var coefficient in row.Elements("Coefficient"))
                value.ProbeCorrectionFilterCoeffsValues.Add(new ProbeCorrectionFilterCoeffsValue { Index = (int)coefficient.Attribute("index"), Value = (double)coefficient.Attribute("value") });
            return value;
        }
        protected override void WriteValue(global::System.Xml.Linq.XElement row, global::Agilent.Common.LogicalHardware.ProbeRow value)
        {
            WriteColumns(row, value);
            foreach (var coefficient in value.ProbeCorrectionFilterCoeffsValues)
                row.Add(new global::System.Xml.Linq.XElement("Coefficient", new global::System.Xml.Linq.XAttribute("index", coefficient.Index), new global::System.Xml.Linq.XAttribute("value", coefficient.Value)));
        }

        public static global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters BuildProbeKeyParameters(int id, string model, string serialNumber, int index)
        {
            return new global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters { Id = id, Model = model, SerialNumber = serialNumber, InputPort = index, Impedance = double.NaN, Gain = double.NaN };
        }
        public static global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters BuildCalProbeKeyParameters(int id, string model, string serialNumber, int index, double impedance, double gain)
        {
            return new global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters { Id = id, Model = model, SerialNumber = serialNumber, InputPort = index, Impedance = impedance, Gain = gain };
        }

        /// <summary>New rows handed out by GetProbeRows that are not written yet; they count as rows of the file once filled.</summary>
        private readonly global::System.Collections.Generic.List<global::Agilent.Common.LogicalHardware.ProbeRow> m_NewRows = new global::System.Collections.Generic.List<global::Agilent.Common.LogicalHardware.ProbeRow>();
        /// <summary>The rows of the key, in index order (then the new rows not written yet).</summary>
        private global::System.Collections.Generic.List<global::Agilent.Common.LogicalHardware.ProbeRow> Rows(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key)
        {
            var rows = new global::System.Collections.Generic.List<global::Agilent.Common.LogicalHardware.ProbeRow>();
            if (key != null)
                foreach (var row in GetTable().OrderBy(r => r.Key).Select(r => r.Value).Concat(m_NewRows.ToArray()))
                    if (row.ProbeID == key.Id && row.ProbeModel == key.Model && row.ProbeSerialNumber == key.SerialNumber && row.InputPort == key.InputPort
                        && (double.IsNaN(key.Impedance) || (row.Impedance == key.Impedance && row.Gain == key.Gain)))
                        rows.Add(row);
            return rows;
        }
        private global::Agilent.Common.LogicalHardware.ProbeRow First(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key)
        {
            return Rows(key).FirstOrDefault();
        }

        /// <summary>The key of the probe on the port when the file has rows for it, else null.</summary>
        public global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters GetUserProbeInfo(int detectedProbeID, string model, string serial, int port)
        {
            global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key = BuildProbeKeyParameters(detectedProbeID, model, serial, port);
            return First(key) == null ? null : key;
        }
        public double GetUserProbeImpedance(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { var row = First(key); return row == null ? double.NaN : row.Impedance; }
        /// <summary>The attenuation of the model's first row; a model the file does not know attenuates by 1.</summary>
        public double GetNominalProbeAttenuation(int detectedProbeID, string model)
        {
            var row = GetTable().OrderBy(r => r.Key).Select(r => r.Value).FirstOrDefault(r => r.ProbeID == detectedProbeID && r.ProbeModel == model);
            return row == null ? 1.0 : row.Attenuation;
        }
        public double GetUserProbeAttenuation(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { var row = First(key); return row == null ? double.NaN : row.Attenuation; }
        public string GetUserProbeCoupling(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { var row = First(key); return row == null ? null : row.Coupling; }
        public bool GetUserProbeDifferential(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { var row = First(key); return row != null && row.Differential; }
        public int GetMeasuredProbeOffsetDac(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { var row = First(key); return row == null ? -99999999 : row.MeasuredOffsetDac; }
        public double GetUserProbeCalibrated(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { var row = First(key); return row == null ? 0.0 : row.Calibrated; }
        public string GetUserProbeDescription(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { var row = First(key); return row == null ? null : row.Description; }
        public double GetUserProbeOffsetSlope(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { var row = First(key); return row == null ? 0.0 : row.OffsetSlope; }
        public string GetUserProbeModel(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { var row = First(key); return row == null ? null : row.ProbeModel; }
        public string GetUserProbeSerialNumber(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key) { var row = First(key); return row == null ? null : row.ProbeSerialNumber; }
        public void SetUserProbeAttenuation(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key, double attenuation) { foreach (var row in Rows(key)) row.Attenuation = attenuation; }
        public void SetUserProbeCoupling(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key, string couplingString) { foreach (var row in Rows(key)) row.Coupling = couplingString; }
        public void SetMeasuredProbeOffsetDac(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key, int measuredOffsetDac) { foreach (var row in Rows(key)) row.MeasuredOffsetDac = measuredOffsetDac; }
        public void SetUserProbeCalibrated(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key, double calibrationDate) { foreach (var row in Rows(key)) row.Calibrated = calibrationDate; }

        /// <summary>The rows of the key; when there are none, one new blank row (ProbeID -1) for the caller to fill and write.</summary>
        public global::Agilent.Common.LogicalHardware.ProbeRow[] GetProbeRows(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key)
        {
            var rows = Rows(key);
            if (rows.Count > 0)
                return rows.ToArray();
            var row = new global::Agilent.Common.LogicalHardware.ProbeRow { ProbeID = -1 };
            m_NewRows.Add(row);
            return new[] { row };
        }
        public global::Agilent.Common.LogicalHardware.ProbeRow[] GetProbeRowsForPort(int index)
        {
            return GetTable().OrderBy(r => r.Key).Select(r => r.Value).Where(r => r.InputPort == index).ToArray();
        }

        /// <summary>Coefficient x of the key's calibration row (NaN when it has none); setting one keeps it in the row.</summary>
        public double this[global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key, int x]
        {
            get
            {
                var row = First(key);
                var coefficient = row == null ? null : row.ProbeCorrectionFilterCoeffsValues.FirstOrDefault(c => c.Index == x);
                return coefficient == null ? double.NaN : coefficient.Value;
            }
            set
            {
                var row = First(key);
                if (row == null)
                    return;
                var coefficient = row.ProbeCorrectionFilterCoeffsValues.FirstOrDefault(c => c.Index == x);
                if (coefficient == null)
                    row.ProbeCorrectionFilterCoeffsValues.Add(coefficient = new ProbeCorrectionFilterCoeffsValue { Index = x });
                coefficient.Value = value;
            }
        }
        /// <summary>The indices of the coefficients of the key's calibration row, or null when the file has no such row.</summary>
        public global::System.Collections.Generic.List<int> GetCoefficientIndices(global::Agilent.SAPhysics.AlignData.CalFiles.ProbeParameters key)
        {
            var row = First(key);
            return row == null ? null : row.ProbeCorrectionFilterCoeffsValues.Select(c => c.Index).OrderBy(i => i).ToList();
        }

        /// <summary>Adds the row to the file (a new row gets the next index) and writes the file.</summary>
        public void writeBasicProbesDataToDisk(global::Agilent.Common.LogicalHardware.ProbeRow row) { Store(row); }
        public void writeProbesDataToDisk(global::Agilent.Common.LogicalHardware.ProbeRow row) { Store(row); }
        private void Store(global::Agilent.Common.LogicalHardware.ProbeRow row)
        {
            var table = GetTable();
            m_NewRows.Remove(row);
            if (!table.ContainsValue(row))
                SetValue(table.Count == 0 ? 0 : table.Keys.Max() + 1, row, false);
            Update();
        }
    }
    /// <summary>One correction filter coefficient of a probe calibration row.</summary>
    public partial class ProbeCorrectionFilterCoeffsValue
    {
        public int Index { get; set; }
        public double Value { get; set; }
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
        public double OffsetSlope { get; set; }
        public global::System.Data.Objects.DataClasses.EntityCollection<global::Agilent.Common.LogicalHardware.ProbeCorrectionFilterCoeffsValue> ProbeCorrectionFilterCoeffsValues { get; } = new global::System.Data.Objects.DataClasses.EntityCollection<global::Agilent.Common.LogicalHardware.ProbeCorrectionFilterCoeffsValue>();
    }

}
