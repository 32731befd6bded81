// Stand-in for the host framework: the types of namespace Agilent.Physics.RFModeling.AutoRanging that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.RFModeling.AutoRanging
{
    public enum RangingMode { LowestGain, RFRange }
    /// <summary>
    /// The RF models of a model file:
    /// &lt;RFModelStore&gt;&lt;RFModel name maxOutputPower_dBm gain_dB noiseFigure_dB&gt;&lt;Term parameter gain_dB noiseFigure_dB/&gt;...
    /// </summary>
    public partial class RFModelStore
    {
        private readonly global::System.Collections.Generic.Dictionary<string, global::Agilent.Physics.RFModeling.RFModel> m_Models = new global::System.Collections.Generic.Dictionary<string, global::Agilent.Physics.RFModeling.RFModel>();
        public static global::Agilent.Physics.RFModeling.AutoRanging.RFModelStore Deserialize(string xmlFilename)
        {
            var store = new RFModelStore();
            var doc = global::System.Xml.Linq.XDocument.Load(xmlFilename);
            var inv = global::System.Globalization.CultureInfo.InvariantCulture;
            foreach (var m in doc.Root.Elements("RFModel"))
            {
                var model = new global::Agilent.Physics.RFModeling.RFModel();
                model.Name = (string)m.Attribute("name");
                model.MaxOutputPower_dBm = double.Parse((string)m.Attribute("maxOutputPower_dBm"), inv);
                model.BaseGain_dB = double.Parse((string)m.Attribute("gain_dB") ?? "0", inv);
                model.BaseNoiseFigure_dB = double.Parse((string)m.Attribute("noiseFigure_dB") ?? "0", inv);
                foreach (var t in m.Elements("Term"))
                    model.Terms.Add(global::System.Tuple.Create((string)t.Attribute("parameter"), double.Parse((string)t.Attribute("gain_dB") ?? "0", inv), double.Parse((string)t.Attribute("noiseFigure_dB") ?? "0", inv)));
                store.m_Models.Add(model.Name, model);
            }
            return store;
        }
        public void Bind() { }
        public global::Agilent.Physics.RFModeling.RFModel GetRFModel(string rFModelName) { return m_Models[rFModelName]; }
    }
    /// <summary>
    /// Picks the state for an input power: a state fits when the power plus its gain stays at or
    /// below the model's maximum output power. LowestGain takes the fitting state of least gain,
    /// RFRange the fitting state of most gain (then least noise figure). No fitting state gives null.
    /// </summary>
    public static partial class AutoRanging
    {
        public static global::Agilent.Physics.RFModeling.IRFStateContainer AutoRange(global::Agilent.Physics.RFModeling.RFModel model, double frequency_Hz, double power, RangingMode mode, global::System.Collections.Generic.IEnumerable<global::Agilent.Physics.RFModeling.IRFStateContainer> states)
        {
            global::Agilent.Physics.RFModeling.IRFStateContainer best = null;
            double bestGain = 0, bestNoiseFigure = 0;
            foreach (var s in states)
            {
                double gain = model.Gain_dB(frequency_Hz, s.RFState);
                if (power + gain > model.MaxOutputPower_dBm)
                    continue;
                double noiseFigure = model.NoiseFigure_dB(frequency_Hz, s.RFState);
                bool better = best == null
                    || (mode == RangingMode.LowestGain ? gain < bestGain
                        : gain > bestGain || (gain == bestGain && noiseFigure < bestNoiseFigure));
                if (better)
                {
                    best = s; bestGain = gain; bestNoiseFigure = noiseFigure;
                }
            }
            return best;
        }
    }

}
