/*
 * Gain subclass that only adds an Init driving the attenuator to its maximum setting.
 */
using System.Linq;
using System.Xml.Serialization;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace HADS
{
    public class ElecAttenuator : Gain {

        #region Constructors

        public ElecAttenuator() {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Inherited from IMeasHardware
        /// </summary>
        public override void Init() {
            // CurrentValueInDB clips to MaxValueInDB. It writes only when unlocked and the mapped
            // latch differs from the value read back.
            this.Sync = true;
            // Force the value to update correctly.
            CurrentValueInDB = MaxValueInDB;
            this.Sync = false;
        }

        #endregion
    }
}
