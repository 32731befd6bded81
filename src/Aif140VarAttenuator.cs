namespace HADS
{
    public class Aif140VarAttenuator : AifVarAttenuator {

        #region Methods

        /// <summary>Inherited from IMeasHardware</summary>
        /// Initialize it to a safe value.
        public override void Init() {
            // Sync makes the settling setter run even though it always assigns. The 3 ms settling
            // is written to the SMI latch when that latch is bound.
            this.Sync = true;
            this.SettlingInMilliSecs = 3.0;
            this.Sync = false;
        }

        #endregion
    }
}
