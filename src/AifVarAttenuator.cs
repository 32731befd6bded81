using System;
using System.Linq;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    /// <summary>
    /// A class that supports AIF variable attenuators.
    /// </summary>
    public class AifVarAttenuator : Gain {

        #region Member variables

        /// <summary>
        /// The minimum available attenuator setting.
        /// </summary>
        public double MinAttenInDB;
        /// <summary>
        /// The maximum attenuator setting that the hardware can accept.
        /// </summary>
        public double MaxAttenInDB;

        /// <summary>
        /// Hardware min attenuator setting available in dB for this attenuator.
        /// </summary>
        public double HwMinAttenInDB;

        /// <summary>
        /// Hardware max attenuator setting available in dB for this attenuator.
        /// </summary>
        public double HwMaxAttenInDB;

        /// <summary>
        ///  The hardware reference level of this attenuator in dB.
        /// </summary>
        public double RefAttenInDB;

        /// <summary>
        /// The hardware step setting in dB of this attenuator.
        /// </summary>
        public double AttenStepInDB;

        #endregion

        #region Methods

         /// <summary>
        /// Inherited from IMeasHardware
        /// </summary>
        public override void Bind(HardwareManager hardwareManager) {
            // Bind the base class latches
            this.BindBaseLatches(hardwareManager);

            // Create the mapping table.
            int numberOfAttenSteps = (int)((this.MaxAttenInDB - this.MinAttenInDB) / AttenStepInDB) + 1;
            // The map covers only the soft range. Latch values are the dB values truncated, so a
            // fractional step maps several dB keys to one latch value.
            double attenValue = this.MinAttenInDB;
            int latchValue = 0;
            for (int index = 0; index < numberOfAttenSteps; index++) {
                latchValue = (int)attenValue;

                this.InitValueMap(attenValue, latchValue);

                // Go the next
                attenValue += AttenStepInDB;
            }

            // Set max/min attenuator setting
            this.MinValueInDB = MinAttenInDB;
            this.MaxValueInDB = MaxAttenInDB;

            // Support info
            this.HwMinValueInDB = HwMinAttenInDB;
            this.HwMaxValueInDB = HwMaxAttenInDB;
            this.RefValueInDB = RefAttenInDB;
            this.StepValueInDB = AttenStepInDB;
        }
        
        /// <summary>Inherited from IMeasHardware</summary>
        public override void Init() {
            this.Sync = true;
            // Force the value to update correctly.
            this.CurrentValueInDB = this.RefValueInDB;
            this.Sync = false;
        }

        /// <summary>
        /// Write a value in dB, but only clip it if its beyond the hw limities.
        /// This should only be used if this class is outside of the main sweep 
        /// configuration, otherwise the soft limits can cause attenuator state 
        /// inconsistency.
        /// </summary>
        /// <param name="valueInDB">The value in dB for the attenuator</param>
        public virtual void SetLatchNoSWLimit(double valueInDB) {
            // If valueInDB is greater than the supported hw atten
            if(valueInDB > this.HwMaxValueInDB) {
                // Clip it to the supported hw atten.
                valueInDB = this.HwMaxValueInDB;
            }
            // If valueInDB is less than the supported hw min atten
            else if(valueInDB < this.HwMinValueInDB) {
                // Clip it to the supported hw min atten.
                valueInDB = this.HwMinValueInDB;
            }

            // Convert a value in dB to its corresponding latch value
            int latchVal = this.ConvertToLatchValue(valueInDB);            
            // This writes directly, with no lock check, no change test and no settling.
            this.SetLatch(latchVal);
        }

        protected virtual int ConvertToLatchValue(double valueInDB) {
            // For class derivation
            return (int)valueInDB;
        }

        #endregion
    }
}
