using System.Linq;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    public class Aif255VarAttenuator : AifVarAttenuator {

        #region Member variables

        /// <summary>
        /// The latch to write IF attenuation setting.
        /// It's accessed to get/set a current IF att setting.
        /// </summary>
        public Latch ml_IFAttenuationWrite;

        /// <summary>
        /// The latch to query IF attenuatiion setting.
        /// </summary>
        public Latch ml_SignalPathAttenuationQuery;

        /// <summary>
        /// The latch to write IF attenuation setting.
        /// </summary>
        public Latch ml_SignalPathAttenuationWrite;

        /// <summary>
        /// The latch to switch between attenuation plans.
        /// </summary>
        public Latch ml_SignalPathAttenuationPlan;

        /// <summary>
        /// The latch to set an IF attenuation safe minimum.
        /// </summary>
        public Latch ml_SignalPathAttenuationSafeMinimum;

        #endregion

        #region Properties

        /// <summary>
        /// Locking is tied to the write latch, since this class writes through it rather than
        /// through ValueLatch.
        /// </summary>
        public override bool Locked {
            get {
                bool locked = false;
                if (this.ml_IFAttenuationWrite != null && this.ml_IFAttenuationWrite.Bound) {
                    locked = this.ml_IFAttenuationWrite.Lock;
                }
                return locked;
            }

            set {
                if (this.ml_IFAttenuationWrite != null && this.ml_IFAttenuationWrite.Bound) {
                    this.ml_IFAttenuationWrite.Lock = value;
                }
            }
        }

        /// <summary>
        /// The IF attenuation setting plan.
        /// The plan affects what latch needs to be written and how an attenutor setting in dB corresponds to a latch setting value.
        ///  - Full:    Write 3-byte array to write latch.
        ///  - Comesso: Write 3-byte array to write latch.
        ///  - SigPathOnly: Write a latch setting value to write latch.
        /// </summary>
        public Aif255AttenuationPlans AttenuationPlan {
            get {
                // Query the latch to get a current plan.
                byte readValue = 0;
                this.ml_SignalPathAttenuationPlan.Get(ref readValue);
                return (Aif255AttenuationPlans)readValue;
            }

            set {
                this.ml_SignalPathAttenuationPlan.Set((byte)value);
            }
        }

        private bool m_SignalPathOnly;
        /// <summary>
        /// Is this SVA reading/writing only signal path IF atten.
        /// </summary>
        public bool SignalPathOnly {
            get {
                return this.m_SignalPathOnly;
            }
            set {
                this.m_SignalPathOnly = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Inherited from IMeasHardware
        /// </summary>
        public override void Bind(HardwareManager hardwareManager) {
            this.ml_SignalPathAttenuationQuery.Bind(hardwareManager);
            this.ml_IFAttenuationWrite.Bind(hardwareManager);
            this.ml_SignalPathAttenuationWrite.Bind(hardwareManager);
            this.ml_SignalPathAttenuationPlan.Bind(hardwareManager);
            this.ml_SignalPathAttenuationSafeMinimum.Bind(hardwareManager);

            // Create the mapping table.
            int numberOfAttenSteps = (int)((this.HwMaxAttenInDB - this.HwMinAttenInDB) / this.AttenStepInDB) + 1;
            double attenValue = this.HwMinAttenInDB;
            int latchValue = 0;
            for (int index = 0; index < numberOfAttenSteps; index++) {
                latchValue = (int)(attenValue * 4);
                this.InitValueMap(attenValue, latchValue);

                // Go the next
                attenValue += this.AttenStepInDB;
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
            this.AttenuationPlan = Aif255AttenuationPlans.Full;
        }

        /// <summary>
        /// Read a latch value in hex from the bound hardware considering which plan is currently chosen.
        /// </summary>
        /// <returns>Hardware latch value</returns>
        public override int GetLatchValue() {
            byte readValue = 0;

            // If in SigPathOnly plan
            if (this.SignalPathOnly) {
                this.ml_SignalPathAttenuationQuery.Get(ref readValue);
            }
            // If in any other plan
            else {
                // Read latch value.
                byte[] readValues = new byte[]{0,0,0};
                this.ml_IFAttenuationWrite.Get(readValues);
                // Only the middle byte of the three-byte write latch carries the setting, matching
                // SetLatch.
                readValue = readValues[1];
            }

            return readValue;
        }

        /// <summary>
        /// Write a latch value in hex to hardware considering which AttenuationPlan is currently chosen.
        /// </summary>
        /// <param name="latchValue">the hardware latch value</param>
        protected override void SetLatch(int latchValue) {
            // If only the signal path is used then set the latch in a different way
            if (this.SignalPathOnly) {
                this.ml_SignalPathAttenuationWrite.Set(latchValue);
            }
            else {
                // This three-byte write places the setting in the middle byte, with fixed bytes on
                // either side.
                byte[] twobytes = new byte[]{0x00, (byte)latchValue, 0xFF};
                this.ml_IFAttenuationWrite.Set(twobytes);
            }
        }

        protected override int ConvertToLatchValue(double valueInDB) {
            // The factor matches the quarter-dB map built in Bind. For example, 7.25 dB becomes
            // 29.
            return (int)(valueInDB * 4.0);
        }

        #endregion
    }
}
