using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    public class Dif40VarAttenuator : AifVarAttenuator {

        #region Constructors

        public Dif40VarAttenuator() {
            this.m_IndexToDBMap = new Dictionary<int, double>();
        }

        #endregion

        #region Constants and Enums

        /// <summary>
        /// DIF40 step atten 1 min supported value.
        /// </summary>
        private const double MIN_ATTEN1_SETTING_DB = 2.0;

        /// <summary>
        /// DIF40 step atten 1 max supported value.
        /// </summary>
        private const double MAX_ATTEN1_SETTING_DB = 31.5;

        /// <summary>
        /// DIF40 step atten 2 min supported value.
        /// </summary>
        private const double MIN_ATTEN2_SETTING_DB = 2.0;

        /// <summary>
        /// DIF40 step atten 2 max supported value.
        /// </summary>
        private const double MAX_ATTEN2_SETTING_DB = 31.5;

        private const double ATTEN_DELTA = 6.0;
        #endregion

        #region Member variables

        /// <summary>
        /// The latch to step atten 1 with a 0.5dB step.
        /// </summary>
        public Latch ml_StepAtten1;

        /// <summary>
        /// The latch to step atten 2 with a 0.5dB step.
        /// </summary>
        public Latch ml_StepAtten2;

        /// <summary>
        /// Mapping of index value to db value
        /// </summary>
        private Dictionary<int, double> m_IndexToDBMap;

        #endregion

        #region Properties

        /// <summary>
        /// Inherited from IMeasHardware
        /// </summary>
        /// <returns></returns>
        public override bool Locked {
            get {
                bool locked = false;
                // The attenuator counts as locked only if both step latches are bound and both are
                // locked.
                if (this.ml_StepAtten1 != null && this.ml_StepAtten1.Bound && this.ml_StepAtten2 != null && this.ml_StepAtten2.Bound) {
                    locked = this.ml_StepAtten1.Lock && this.ml_StepAtten2.Lock;
                }
                return locked;
            }

            set {
                if (this.ml_StepAtten1 != null && this.ml_StepAtten1.Bound && this.ml_StepAtten2 != null && this.ml_StepAtten2.Bound) {
                    this.ml_StepAtten1.Lock = value;
                    this.ml_StepAtten2.Lock = value;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Inherited from LogicalMeasHW
        /// </summary>
        /// <param name="hardwareManager">A hardware manager</param>
        public override void Bind(HardwareManager hardwareManager) {
            this.ml_StepAtten1.Bind(hardwareManager);
            this.ml_StepAtten2.Bind(hardwareManager);

            // Create the mapping table.
            int numberOfAttenSteps = (int)((this.MaxAttenInDB - this.MinAttenInDB) / AttenStepInDB) + 1;
            double attenValue = this.MinAttenInDB;
            int latchValue = 0;
            // The index starts at MinAttenInDB - 3 and rises by one per step. For example, with
            // min 4 dB and a 0.5 dB step, index 1 is 4.0 dB and index 2 is 4.5 dB.
            int ind = (int)(this.MinAttenInDB - 4.0 + 1);
            for (int i = 0; i < numberOfAttenSteps; i++) {
                // The latch unit is a half dB. For example, 7.5 dB becomes 15.
                latchValue = (int)(attenValue * 2);//latch end with 0.5. index is count*2         
                this.InitValueMap(attenValue, latchValue, true);
                this.InitIndexToDBMap(ind, attenValue);
                // Go the next
                ind++;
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
            this.SettlingInMilliSecs = 3.0;
            this.Sync = false;
        }

        /// <summary>
        /// Read a latch value in hex from the bound hardware
        /// </summary>
        /// <returns>Hardware latch value</returns>
        public override int GetLatchValue() {
            int atten1 = 0;
            int atten2 = 0;
            this.ml_StepAtten1.Get(ref atten1);
            this.ml_StepAtten2.Get(ref atten2);
            // The read-back is the sum of both half-dB latches. This matches the map only when the
            // split adds up exactly to the requested value.
            return atten1 + atten2;
        }

        /// <summary>
        /// Get attenuator setting in dB from IB DIF index
        /// </summary>
        /// <returns>attenuator setting in dB</returns>
        public override double GetAttenuatorSettingFromIndex(int index)
        {
            double attenSettingInDB = -1;
            // An unknown index gives 0 rather than -1, because TryGetValue overwrites the out
            // value on a miss.
            this.m_IndexToDBMap.TryGetValue(index, out attenSettingInDB);
            return attenSettingInDB;
        }

        /// <summary>
        /// Write a latch value in hex to hardware
        /// </summary>
        /// <param name="latchValue">the hardware latch value</param>
        protected override void SetLatch(int latchValue) {
            double valueInDB = (double)latchValue / 2.0;

            // Perform calcultion and also set the hw latches
            this.ComputeAndSetAttenuation(valueInDB);
        }

        protected override int ConvertToLatchValue(double valueInDB) {
            return (int)(valueInDB * 2.0);
        }

        private void ComputeAndSetAttenuation(double valueInDB)
        {
            double atten1InDB = 0.0;
            double atten2InDB = 0.0;
            int atten1Latch = 0;
            int atten2Latch = 0;

            // Case where we approximate the full value with just 1 switch.
            if((valueInDB - 4.0) <= ATTEN_DELTA) {
                atten2InDB = MIN_ATTEN1_SETTING_DB;
                atten1InDB = (valueInDB - atten2InDB);
                // valurInDB = 7.5 -> atten1InDB = 5.5, atten2InDB = 2
            }
            // Case where we approximate the full value with both switches.
            else {
                // Initial calculation
                atten1InDB = (valueInDB / 2.0) + 3; // Sets atten1's to half of attenTotal + 3dB 
                // valueInDB = 36, atten1InDB = 21 (bigger one), atten2InDB = 15 (smaller one)

                // Clipping to hw limits
                atten1InDB = Math.Min(MAX_ATTEN1_SETTING_DB, atten1InDB);
                atten1InDB = Math.Max(MIN_ATTEN1_SETTING_DB, atten1InDB);
                // Round off MIN_ATTEN_STEP. This inevitably introduce an error.
                // If the error is normalized (attenStep connected to the card is always the low one.
                // i.e. atten1InDb is always smaller than atten2InDb,
                // the amount of errors produced from this calculation should be equal to that 
                // of including Power Reference caculation(ComputeAndSetAttenuation).
                //rounding off
                atten1InDB = (0.5) * (Math.Floor(2 * atten1InDB + 0.5));

                // Calculate
                atten2InDB = valueInDB - atten1InDB;

                // Clipping to hw limits
                atten2InDB = Math.Min(MAX_ATTEN2_SETTING_DB, atten2InDB);
                atten2InDB = Math.Max(MIN_ATTEN2_SETTING_DB, atten2InDB);
                // round off MIN_ATTEN_STEP. This inevitably introduce an error.
                //rounding off
                atten2InDB = (0.5) * (Math.Floor(2 * atten2InDB + 0.5));
            }
            atten1Latch = (int)(atten1InDB * 2);//latch end with 0.5. count = value*2  
            atten2Latch = (int)(atten2InDB * 2);//latch end with 0.5. count = value*2  

            // Set the latches 
            this.ml_StepAtten1.Set(atten1Latch);
            this.ml_StepAtten2.Set(atten2Latch);
        }

        private void InitIndexToDBMap(int index, double valueInDB)
        {
            // Add throws on a duplicate index, so calling Bind a second time on the same instance
            // fails.
            this.m_IndexToDBMap.Add(index, valueInDB);
        }

        #endregion
    }
}
