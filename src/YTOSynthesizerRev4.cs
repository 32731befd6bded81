using System.IO.Ports;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.SA.Physics.LogicalHardware;
using Agilent.SA.Physics;
using Agilent.PhysicsServices;
using Agilent.SA.Physics.AlignmentHardware.CalFiles;

namespace HADS

{
    public class YTOSynthesizerRev4 : YTOSynthesizerRev3
    {
        #region YTO Overrides
        /// <summary>
        /// Calculate a BIAS DAC value for the sub-range
        /// </summary>
        public override byte SRDBiasDACValue(double offsetFreq)
        {
            // the Bias DAC value has been pre-determined to center each sub-range within the passband
            return (byte)SrdBiasDacMidRange;
        }

        /// <summary>
        /// Override the calculation required to adapat to PSD 1.3. 
        /// </summary>
        protected override double SamplerPositiveRaw(uint MUXChannel)
        {
            // Rev5 overrides this with 348.0 in place of 825.0. The other arguments match.
            return ConvertAdc(
                AnalogMuxAdcReading(MUXChannel),
                100.0,
                825.0,
                LargeResistance,
                0.0);
        }

        #endregion YTO overrides
    }
}
