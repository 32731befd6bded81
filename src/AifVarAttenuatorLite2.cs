using System.Collections.Generic;
using Agilent.Physics.Logging;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
namespace HADS
{
    /// <summary>
    /// Logical representation of the Aif Additional Variable Attenuator.
    /// </summary>
    public class AifVarAttenuatorLite2 : AifVarAttenuator
    {
        public override void Bind(HardwareManager hardwareManager)
        {
            BindBaseLatches(hardwareManager);

            // The latch code is the dB value's four bits in reverse order, inverted. Example: 14
            // dB = 1110 reversed is 0111, inverted 1000 = 8.
            InitValueMap(15, 0, true);
            InitValueMap(14, 8, true);
            InitValueMap(13, 4, true);
            InitValueMap(12, 12, true);
            InitValueMap(11, 2, true);
            InitValueMap(10, 10, true);
            InitValueMap(9, 6, true);
            InitValueMap(8, 14, true);
            InitValueMap(7, 1, true);
            InitValueMap(6, 9, true);
            InitValueMap(5, 5, true);
            InitValueMap(4, 13, true);
            InitValueMap(3, 3, true);
            InitValueMap(2, 11, true);
            InitValueMap(1, 7, true);
            InitValueMap(0, 15, true);

            MinValueInDB = MinAttenInDB;
            MaxValueInDB = MaxAttenInDB;

            // Sets the working and hardware ranges for the Aif VAtten.
            HwMinValueInDB = HwMinAttenInDB;
            HwMaxValueInDB = HwMaxAttenInDB;

            RefValueInDB = RefAttenInDB;

            StepValueInDB = AttenStepInDB;
        }

        /// <summary>
        /// Converts the hardware latch value to a dB value.
        /// </summary>
        /// <param name="latchValue">Numeric value representing the hardware attenuator setting.</param>
        public override double GetValueMapping(int latchValue)
        {
            double ret = 0;

            // dB value corresponding to latches at or above the minimum setting.
            if (latchValue >= m_MinLatchSetting)
            {
                ret = m_MinValueInDB;
            }

            // dB value corresponding to latches at or below the maximum setting.
            else if (latchValue <= m_MaxLatchSetting)
            {
                ret = m_MaxValueInDB;
            }
            else
            {
                foreach (KeyValuePair<double, int> entry in m_ValueMap)
                {
                    if (entry.Value == latchValue)
                    {
                        ret = entry.Key;
                        break;
                    }
                }
            }
            return ret;
        }

    }
}
