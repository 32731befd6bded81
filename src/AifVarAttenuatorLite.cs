/*
 * Binds only the base value and settling latches, then replaces the linear dB-to-latch table from
 * AifVarAttenuator with a fixed table for whole dB values 0 to 15. forceUpdate overwrites any
 * existing entry for a key.
 */
using System.Linq;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    public class AifVarAttenuatorLite : AifVarAttenuator {

        #region Methods

        /// <summary>
        /// Inherited from IMeasHardware
        /// </summary>
        public override void Bind(HardwareManager hardwareManager) {
            // Bind the base class latches
            this.BindBaseLatches(hardwareManager);

            // Create the mapping table.
            InitValueMap(0,	    0, true);
            InitValueMap(1,	    8, true);
            InitValueMap(2,	    4, true);
            InitValueMap(3,	    12, true);
            InitValueMap(4,	    2, true);
            InitValueMap(5,	    10, true);
            InitValueMap(6,	    6, true);
            InitValueMap(7,	    14, true);
            InitValueMap(8,	    1, true);
            InitValueMap(9,	    9, true);
            InitValueMap(10,	5, true);
            InitValueMap(11,	13, true);
            InitValueMap(12,	3, true);
            InitValueMap(13,	11, true);
            InitValueMap(14,	7, true);
            InitValueMap(15,	15, true);

            // Set max/min attenuator setting
            this.MinValueInDB = MinAttenInDB;
            // The limits are set after the table exists so their setters can look up the matching
            // latch. A limit that is not one of the sixteen keys leaves its latch at 0.
            this.MaxValueInDB = MaxAttenInDB;

            // Support info
            this.HwMinValueInDB = HwMinAttenInDB;
            this.HwMaxValueInDB = HwMaxAttenInDB;
            this.RefValueInDB = RefAttenInDB;
            this.StepValueInDB = AttenStepInDB;
        }

        #endregion
    }
}
