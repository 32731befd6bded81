// Stand-in for the host framework: the types of namespace Agilent.Physics.RFModeling that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.RFModeling
{
    /// <summary>An object that holds a hardware state for the RF model to evaluate.</summary>
    public partial interface IRFStateContainer
    {
        RFState RFState { get; }
    }
    /// <summary>A hardware state: named parameter values (numbers or on/off flags).</summary>
    public partial class RFState
    {
        private readonly global::System.Collections.Generic.Dictionary<string, object> m_Values = new global::System.Collections.Generic.Dictionary<string, object>();
        public object this[string name] { get { return m_Values[name]; } set { m_Values[name] = value; } }
        internal bool TryGetValue(string name, out object value) { return m_Values.TryGetValue(name, out value); }
    }
    /// <summary>
    /// A front end's RF model as read from the model file: a base gain and noise figure and, per
    /// state parameter, the dB each unit of its value adds (an on flag counts 1, off 0). The
    /// output of the front end must stay at or below MaxOutputPower_dBm.
    /// </summary>
    public partial class RFModel
    {
        internal string Name;
        internal double MaxOutputPower_dBm;
        internal double BaseGain_dB;
        internal double BaseNoiseFigure_dB;
        internal readonly global::System.Collections.Generic.List<global::System.Tuple<string, double, double>> Terms = new global::System.Collections.Generic.List<global::System.Tuple<string, double, double>>();
        public double Gain_dB(double frequency_Hz, RFState state) { return Sum(state, BaseGain_dB, 1); }
        public double NoiseFigure_dB(double frequency_Hz, RFState state) { return Sum(state, BaseNoiseFigure_dB, 2); }
        private double Sum(RFState state, double total, int item)
        {
            foreach (var term in Terms)
            {
                object value;
                if (state.TryGetValue(term.Item1, out value) && value != null)
                    total += (item == 1 ? term.Item2 : term.Item3) * (value is bool ? ((bool)value ? 1.0 : 0.0) : global::System.Convert.ToDouble(value, global::System.Globalization.CultureInfo.InvariantCulture));
            }
            return total;
        }
    }

}
