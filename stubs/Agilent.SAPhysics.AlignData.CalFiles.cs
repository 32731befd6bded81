// Stand-in for the host framework: the types of namespace Agilent.SAPhysics.AlignData.CalFiles that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.SAPhysics.AlignData.CalFiles
{
    /// <summary>One row of a DDS spur cal file.</summary>
    public partial class DDSStandardSpurDataCalRow
    {
        public double SpurLoLimitDdsFreq { get; set; }
        public double SpurHiLimitDdsFreq { get; set; }
        public int SpurDdsHarm { get; set; }
        public int SpurClkHarm { get; set; }
        public int AvoidXOnly { get; set; }
        public DDSStandardSpurDataCalRow(double spurLoLimitDdsFreq, double spurHiLimitDdsFreq, int spurDdsHarm, int spurClkHarm, int avoidXOnly)
        {
            SpurLoLimitDdsFreq = spurLoLimitDdsFreq;
            SpurHiLimitDdsFreq = spurHiLimitDdsFreq;
            SpurDdsHarm = spurDdsHarm;
            SpurClkHarm = spurClkHarm;
            AvoidXOnly = avoidXOnly;
        }
        public DDSStandardSpurDataCalRow() { }
    }
    public partial class M_FracN
    {
        public int DitherRun { get; set; }
        public void SetupSweep(object arg0) { }
        public void InitializeFullSweep(object[] sweepInfo) { }
    }
    /// <summary>The key of a probe's rows in the probe cal file: probe id, model, serial number, input port, and for a calibration the impedance and gain (NaN: any).</summary>
    public partial class ProbeParameters
    {
        public int Id { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public int InputPort { get; set; }
        public double Impedance { get; set; }
        public double Gain { get; set; }
    }
    /// <summary>A cal file of double values by integer index; a row it does not hold reads as NaN.</summary>
    public partial class BasicCalFile : global::Agilent.SAPhysics.AlignData.KeyedCalFile<int, double>
    {
        public delegate void ItemChangedEventHandler(object sender, CalFileChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected override double MissingValue { get { return double.NaN; } }
        protected override void OnItemChanged(int index, double value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new CalFileChangedEventArgs(index, value));
            }
        }
    }
    /// <summary>The index and new value of a changed row of a BasicCalFile.</summary>
    public partial class CalFileChangedEventArgs : global::System.EventArgs
    {
        public CalFileChangedEventArgs() { }
        public CalFileChangedEventArgs(int index, double value) { Index = index; Value = value; }
        public int Index { get; set; }
        public double Value { get; set; }
    }

    /// <summary>A cal file of multiplier input attenuation rows by index.</summary>
    public partial class VWMultiplierInputAttenuationCalFile : global::Agilent.SAPhysics.AlignData.KeyedCalFile<int, VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow>
    {
        public delegate void ItemChangedEventHandler(object sender, VWMultiplierInputAttenuationChangedEventArgs e);
        public event ItemChangedEventHandler ItemChanged;
        protected override void OnItemChanged(int index, VWMultiplierInputAttenuationRow value)
        {
            ItemChangedEventHandler handler = ItemChanged;
            if (handler != null)
            {
                handler(this, new VWMultiplierInputAttenuationChangedEventArgs { Index = index, Value = value });
            }
        }
        protected override VWMultiplierInputAttenuationRow ReadValue(global::System.Xml.Linq.XElement row) { return ReadColumns<VWMultiplierInputAttenuationRow>(row); }
        protected override void WriteValue(global::System.Xml.Linq.XElement row, VWMultiplierInputAttenuationRow value) { WriteColumns(row, value); }

        public partial class VWMultiplierInputAttenuationRow
        {
            public double StartFrequency { get; set; }
            public double StopFrequency { get; set; }
            /// <summary>The attenuator value.</summary>
            public double Value { get; set; }
            public double DetectorValue { get; set; }
            public double Temperature { get; set; }
            public TemperatureTypeSetting TemperatureType { get; set; }
            public MixerState MixingMode { get; set; }
            public Multiplier1Setting MMM_Multiplier1 { get; set; }
            public Multiplier2Setting MMM_Multiplier2 { get; set; }
            public Multiplier2Setting VDubbya_Multiplier3 { get; set; }
            public AttenuationTypeSetting AttenuationType { get; set; }
            public int LOHarmonicNumber { get; set; }
            public IFTypeSetting IFType { get; set; }

            public enum TemperatureTypeSetting { Default, Normal, Hot, Cold }
            public enum MixerState { Normal, Alternate, Mix322_5MHz, MixLO99_225MHz }
            public enum Multiplier1Setting { x0, x1, x2, x3 }
            public enum Multiplier2Setting { x1, x2 }
            public enum AttenuationTypeSetting { Peak, Min, Max }
            public enum IFTypeSetting { Swept, DIF40, Wideband_750, H1G, DIFExternal }
        }
    }
    public partial class VWMultiplierInputAttenuationChangedEventArgs : global::System.EventArgs
    {
        public int Index { get; set; }
        public VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow Value { get; set; }
    }

}
