using Agilent.PhysicsServices;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    public class FecSpecs : LogicalMeasHW
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FecSpecs()
            : base()
        {
            // Zero means no limit has been loaded yet; Build, Init and Bind here leave it at zero.
            m_MaxPreselectorCurrentInmA = 0.0;            
        }

        // Preselector
        protected double m_MaxPreselectorCurrentInmA;             // maximum preselector current Spec in mA

        /// <summary>
        /// Property storing PreselectorCurrent
        /// </summary>
        public double MaxPreselectorCurrent
        {
            // Value is in mA despite the property name having no unit suffix.
            get { return m_MaxPreselectorCurrentInmA; }
            set { m_MaxPreselectorCurrentInmA = value; }
        }


        public override void Bind(HardwareManager hwMgr)
        {
        }

        public override void Init()
        {
        }

        /// <summary
        ///   Build an FecSpecs for logical SA
        /// <summary/>
        /// <returns> nothing </returns>
        public virtual void Build()
        {
        }
    }
}
