using Agilent.PhysicsServices;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    /// <summary>
    /// Summary to be included so it can be seen in the generated help file.
    /// FrontEnd is an abstract class
    /// </summary>
    public abstract class FrontEnd : LogicalMeasHW
   
    {
        // class constructor
        protected FrontEnd()
            : base()
        { }

        // static constructor
        static FrontEnd()
        {
      
        }


        /// <summary>
        /// Public field with no accessor; nothing in this class reads or writes it, so its meaning
        /// is set entirely by derived classes and callers.
        /// </summary>
        public bool PreAmpLowFlag;


        // Front End - Electronic Attenuator
        protected FESignalRoute.ElecAttenRouteSelectEnum m_ElecAttenRoute;
        /// <summary>
        /// Holds the attenuation in dB as a double so fractional steps survive; it is stored as
        /// given, with no range check.
        /// </summary>
        protected double m_ElecAttenValueInDB;

        // Front End - Preamp
        protected FESignalRoute.PreampRouteSelectEnum m_PreampRoute;

        // Front End CAL
        protected FESignalRoute.ECalRouteSelectEnum m_ECalRoute;

        // 1st IF Route
        protected MixFreqBandRouteSelectEnum m_MixFreqBandRoute ;
        /// <summary>
        /// Backs FirstIFRoute; the name differs from the property, so search for both when tracing
        /// the first IF switch state.
        /// </summary>
        protected VariableIFRoutingEnum m_variableIFRoute;
        /// <summary>
        /// This property sets/gets the electronic attenuator route
        /// </summary>
        public virtual FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
        {
            get { return m_ElecAttenRoute; }
            // Stores the route only; no hardware is touched here, so a derived class must override
            // to drive the switch.
            set { m_ElecAttenRoute = value; }
        }

        /// <summary>
        /// This property sets/gets the electronic attenuator value
        /// </summary>
        public virtual double ElecAttenValueInDB
        {
            get { return m_ElecAttenValueInDB; }
            set { m_ElecAttenValueInDB = value; }
        }

        /// <summary>
        /// This property sets/gets the preamp route
        /// </summary>
        public virtual FESignalRoute.PreampRouteSelectEnum PreampRoute
        {
            get { return m_PreampRoute; }
            set { m_PreampRoute = value; }
        }

        /// <summary>
        /// This property sets/gets the ECal route
        /// </summary>
        public virtual FESignalRoute.ECalRouteSelectEnum ECalRoute
        {
            get { return m_ECalRoute; }
            set { m_ECalRoute = value; }
        }

        /// <summary>
        /// This property sets/gets the first IF route switch setting.
        /// </summary>
        public virtual VariableIFRoutingEnum FirstIFRoute
        {
            // Returns the variable IF routing field, not a separate first-IF field; FirstIFRoute
            // and m_variableIFRoute are the same state.
            get { return m_variableIFRoute; }
            set { m_variableIFRoute = value; }
        }

        /// <summary>
        /// This property sets/gets the Mixer/Freq Band route switch setting.
        /// </summary>
        public virtual MixFreqBandRouteSelectEnum MixFreqBandRoute
        {
            get { return m_MixFreqBandRoute; }
            set { m_MixFreqBandRoute = value; }
        }

        /// <summary
        /// Returns the system delay for the signal path
        /// <summary/>
        /// <returns> system delay in seconds </returns>
        public virtual double GetSystemDelay(MixFreqBandRouteSelectEnum band, FESignalRoute.ElecAttenRouteSelectEnum eAtten, FESignalRoute.PreampRouteSelectEnum preamp)
        {
            // The arguments are ignored and the delay is always zero; derived classes that model a
            // real path must override this.
            return 0.0;                                     // simulated delay is zero
        }

        /// <summary>
        /// This method sets the sweep reset flag.
        /// </summary>
        public virtual void ResetSweep()
        {            
        }

        /// <summary>
        /// Static, so one list is shared by every FrontEnd instance; setting it from one instance
        /// changes what all others return.
        /// </summary>
        static protected System.Collections.ArrayList m_PreampEnabledBandList ;
        /// <summary>
        /// Get PreampEnabledBandList
        /// </summary>
        /// <returns></returns>
        public virtual System.Collections.ArrayList GetPreampEnabledBandList()
        {
            // Returns null until a derived SetPreampEnabledBandList fills the list; callers must
            // handle null.
            if (m_PreampEnabledBandList == null)
                return null ;
            return m_PreampEnabledBandList;
        }

        /// <summary>
        /// This method sets the lookup tables that are indexed to the current frequency band with the path required for that frequency band and timing parameters.
        /// </summary>
        public virtual void SetPreampEnabledBandList()
        {
        }

        /// <summary>
        /// This method sets the low noise mixer/FB signal route.
        /// </summary>
        /// <param name="mixBand"></param>
        public virtual void SetLowNoiseSignalRoute (MixFreqBandRouteSelectEnum mixBand)
        {
        }

    }
}
