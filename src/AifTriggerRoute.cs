/*
 * Holds the shared card-cage trigger signal for an AIF trigger route, storing each assignment and
 * passing it to the subclass's SetSignal to drive hardware.
 */
using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
    public abstract class AifTriggerRoute : LogicalMeasHW
    {
        private SharedCardCageTrigger  m_Signal;

        public abstract bool ValidHardware
        {
            get;
        }

       
        public SharedCardCageTrigger Signal
        {
            set
            {
                m_Signal = value;
                SetSignal(value);
            }

            get
            {
                return m_Signal;
            }
        }

        /// <summary>
        /// Implement the initialization for this trigger route
        /// </summary>
        public override void Init()
        {
            // Forces the signal to OFF through the setter before base initialization runs.
            Signal = SharedCardCageTrigger.OFF;

            base.Init();
        }

        //Configures signal state
        protected abstract void SetSignal(SharedCardCageTrigger value);
    }
}
