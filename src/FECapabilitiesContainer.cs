/*
 * Collects front-end capability figures into one object that other code reads through getters:
 * attenuator ranges and steps, preamp gains and presence flags. The constructor starts every
 * figure at zero and every flag at false. Bind looks up two gain devices by name, and Init then
 * copies their min, max and step into the mechanical and electronic attenuator fields, so Init
 * must follow Bind to pick them up. The two AddFrontEndCapability overloads fill the other flags
 * and figures one enumerated capability at a time. The mechanical attenuator figures can be
 * written both by Init and by the double overload, and whichever runs last is kept.
 */
using Agilent.Physics;

namespace HADS
{
    public class FECapabilitiesContainer : LogicalMeasHW
    {
        // Members

        private Gain m_MechAttenuator;
        /// <summary>
        /// Gain devices resolved in Bind. Either one stays null when the lookup yields no Gain, and
        /// Init then skips it.
        /// </summary>
        private Gain m_ElecAttenuator;
        /// <summary>
        /// Mechanical attenuator range and step in dB, from m_MechAttenuator in Init or from the
        /// double AddFrontEndCapability overload.
        /// </summary>
        private double m_MechAttenMinInDB;
        private double m_MechAttenMaxInDB;
        private double m_MechAttenStepInDB;

        /// <summary>
        /// Electronic attenuator range and step in dB. Only Init writes these, so they stay 0.0
        /// when no ElecAttenuator is bound.
        /// </summary>
        private double m_ElecAttenMinInDB;
        private double m_ElecAttenMaxInDB;
        private double m_ElecAttenStepInDB;

        /// <summary>
        /// UW preamp step, max and min gain in dB, written only by the double AddFrontEndCapability
        /// overload.
        /// </summary>
        private double m_UWPreampStepInDB;
        private double m_UWPreampMaxInDB;
        private double m_UWPreampMinInDB;

        /// <summary>
        /// RF preamp step, max and min gain in dB, also written only by the double overload.
        /// </summary>
        private double m_RFPreampStepInDB;
        private double m_RFPreampMaxInDB;
        private double m_RFPreampMinInDB;
        
        /// <summary>
        /// Presence flags; false reads as the feature being absent until the bool overload reports
        /// otherwise for the capabilities it handles.
        /// </summary>
        private bool m_MechanicalAttenuatorBypassPresent = false;
        private bool m_LowBandSwitchBypassPresent = false;
        private bool m_PreselectorPresent = false;
        private bool m_PreselectorBypassPresent = false;

        // New front end interface (Portofino)
        private bool m_AutoFeGainPresent = false;
        /// <summary>
        /// Auto FE gain step and limits stay zero until the double overload supplies them. Its
        /// presence flag and m_AutoRfRangePresent come from the bool overload.
        /// </summary>
        private double m_AutoFeGainStepInDB = 0.0;
        private double m_AutoFeGainMin = 0.0;
        private double m_AutoFeGainMax = 0.0; 
        private bool m_AutoRfRangePresent    = false;

        /// <summary>
        /// Electronic attenuator figures for the newer front end, kept apart from
        /// m_ElecAttenMinInDB and its siblings, which come from the bound ElecAttenuator device.
        /// </summary>
        private bool m_FeElectAttenuatorPresent  = false;
        private double m_FeElectAttenuatorStepInDB = 0.0;
        private double m_FeElectAttenuatorMin = 0.0;
        private double m_FeElectAttenuatorMax = 0.0;

        // Constructor

        public FECapabilitiesContainer()
        {
            // Zero and false stand for a capability not yet reported. These values repeat the
            // field initialisers.
            m_MechAttenMinInDB = 0.0;
            m_MechAttenMaxInDB = 0.0;
            m_MechAttenStepInDB = 0.0;

            m_ElecAttenMinInDB = 0.0;
            m_ElecAttenMaxInDB = 0.0;
            m_ElecAttenStepInDB = 0.0;

            m_UWPreampStepInDB = 0.0;
            m_UWPreampMaxInDB = 0.0;
            m_UWPreampMinInDB = 0.0;

            m_RFPreampStepInDB = 0.0;
            m_RFPreampMaxInDB = 0.0;
            m_RFPreampMinInDB = 0.0;

            m_MechanicalAttenuatorBypassPresent = false;
            m_LowBandSwitchBypassPresent = false;
            m_PreselectorPresent = false;
            m_PreselectorBypassPresent = false;

            // Defaults for new FE
            m_AutoFeGainPresent = false;
            m_AutoFeGainStepInDB = 0.0;
            m_AutoFeGainMin = 0.0;
            m_AutoFeGainMax = 0.0; 
            m_AutoRfRangePresent = false;

            m_FeElectAttenuatorPresent = false;
            m_FeElectAttenuatorStepInDB = 0.0;
            m_FeElectAttenuatorMin = 0.0;
            m_FeElectAttenuatorMax = 0.0;
        }

        // Methods

        #region Accessors

        /// <summary>
        /// Get the mechanical attenuation min in dBs
        /// </summary>
        public virtual double MechAttenMinInDB { get { return m_MechAttenMinInDB; } }

        /// <summary>
        /// Get the mechanical attenuation max in dBs
        /// </summary>
        public virtual double MechAttenMaxInDB { get { return m_MechAttenMaxInDB; } }

        /// <summary>
        ///  Get the mechanical attenuation step in dBs
        /// </summary>
        public virtual double MechAttenStepInDB { get { return m_MechAttenStepInDB; } }


        /// <summary>
        /// Get the electronic attenuation min in dBs
        /// </summary>
        public virtual double ElecAttenMinInDB { get { return m_ElecAttenMinInDB; } }

        /// <summary>
        /// Get the electronic attenuation max in dBs
        /// </summary>
        public virtual double ElecAttenMaxInDB { get { return m_ElecAttenMaxInDB; } }

        /// <summary>
        ///  Get the electronic attenuation step in dBs
        /// </summary>
        public virtual double ElecAttenStepInDB { get { return m_ElecAttenStepInDB; } }


        /// <summary>
        /// The getters are virtual, so a derived container can report its own figures without
        /// touching these fields.
        /// </summary>
        public virtual double RFPreampMinInDB { get { return m_RFPreampMinInDB; } }
        public virtual double RFPreampMaxInDB { get { return m_RFPreampMaxInDB; } }
        public virtual double RFPreampStepInDB { get { return m_RFPreampStepInDB; } }

        public virtual double UWPreampMinInDB { get { return m_UWPreampMinInDB; } }
        public virtual double UWPreampMaxInDB { get { return m_UWPreampMaxInDB; } }
        public virtual double UWPreampStepInDB { get { return m_UWPreampStepInDB; } }

        public virtual bool PreselectorBypassPresent { get { return m_PreselectorBypassPresent; } }
        public virtual bool PreselectorPresent { get { return m_PreselectorPresent; } }
        public virtual bool LowBandSwitchBypassPresent { get { return m_LowBandSwitchBypassPresent; } }
        public virtual bool MechanicalAttenuatorBypassPresent { get { return m_MechanicalAttenuatorBypassPresent; } }

        // New front end capabilities
        public virtual bool AutoFeGainPresent        { get { return m_AutoFeGainPresent; } }
        public virtual double AutoFeGainStepInDB     { get { return m_AutoFeGainStepInDB; } }
        public virtual double AutoFeGainMin          { get { return m_AutoFeGainMin; } }
        public virtual double AutoFeGainMax          { get { return m_AutoFeGainMax; } }
        public virtual bool AutoRfRangePresent            { get { return m_AutoRfRangePresent; } }

        public virtual bool FeElectAttenuatorPresent { get { return m_FeElectAttenuatorPresent; } }
        public virtual double FeElectAttenuatorStepInDB { get { return m_FeElectAttenuatorStepInDB; } }
        public virtual double FeElectAttenuatorMin   { get { return m_FeElectAttenuatorMin; } }
        public virtual double FeElectAttenuatorMax   { get { return m_FeElectAttenuatorMax; } }

 
        #endregion

        #region LogicalMeasHW Members

        /// <summary>
        /// The as-casts mean an object that is not a Gain leaves the field null rather than
        /// throwing here.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            m_MechAttenuator = hardwareManager.GetHardware("MechAttenuator") as Gain;
            m_ElecAttenuator = hardwareManager.GetHardware("ElecAttenuator") as Gain;
        }

        public override void Init()
        {
            // Each device is read only when Bind found it. Otherwise its fields keep their current
            // values, which are zero unless the double overload set the mechanical ones first.
            if (m_MechAttenuator != null)
            {
                m_MechAttenMinInDB = m_MechAttenuator.MinValueInDB;
                m_MechAttenMaxInDB = m_MechAttenuator.MaxValueInDB;
                m_MechAttenStepInDB = m_MechAttenuator.StepValueInDB;
            }

            if (m_ElecAttenuator != null)
            {
                m_ElecAttenMinInDB = m_ElecAttenuator.MinValueInDB;
                m_ElecAttenMaxInDB = m_ElecAttenuator.MaxValueInDB;
                m_ElecAttenStepInDB = m_ElecAttenuator.StepValueInDB;
            }
        }

        #endregion

        /// <summary>
        /// Called by the HCF to complete the front end capabilities structure based on SCPI discovery of front end settings. 
        /// There is not a one to one mapping of SCPI capabilities to this structure.
        /// </summary>
        /// <param name="capability"></param>
        /// <param name="value"></param>
        public void AddFrontEndCapability(FrontEndCapabilityEnum capability, bool value)
        {
            // Capabilities without a case here, including every numeric one, are ignored.
            switch (capability)
            {
                case FrontEndCapabilityEnum.Preselector:
                    m_PreselectorPresent = value;
                    break;
                case FrontEndCapabilityEnum.PreselectorBypass:
                    m_PreselectorBypassPresent = value;
                    break;
                case FrontEndCapabilityEnum.LowBandSwitchBypass:
                    m_LowBandSwitchBypassPresent = value;
                    break;
                case FrontEndCapabilityEnum.AutoFeGainPresent:
                    m_AutoFeGainPresent = value;
                    break;
                case FrontEndCapabilityEnum.AutoRfRangePresent:
                    m_AutoRfRangePresent = value;
                    break;
                case FrontEndCapabilityEnum.FeElectAttenuatorPresent:
                    m_FeElectAttenuatorPresent = value;
                    break;
           }
        }

        /// <summary>
        ///  Called by the HCF to complete the front end capabilities structure based on SCPI discovery of front end settings. 
        ///  There is not a one to one mapping of SCPI capabilities to this structure.
        /// </summary>
        /// <param name="capability"></param>
        /// <param name="value"></param>
        public void AddFrontEndCapability(FrontEndCapabilityEnum capability, double value)
        {
            // Maps each numeric capability to its field; the enum's MinGain and MaxGain names land
            // in the InDB fields. Unlisted values, including the presence flags, are ignored.
            switch (capability)
            {
                case FrontEndCapabilityEnum.RFPreampMinGain:
                    m_RFPreampMinInDB = value;
                    break;
                case FrontEndCapabilityEnum.RFPreampMaxGain:
                    m_RFPreampMaxInDB = value;
                    break;
                case FrontEndCapabilityEnum.RFPreampStepInDB:
                    m_RFPreampStepInDB = value;
                    break;
                case FrontEndCapabilityEnum.UWavePreampMinGain:
                    m_UWPreampMinInDB = value;
                    break;
                case FrontEndCapabilityEnum.UWavePreampMaxGain:
                    m_UWPreampMaxInDB = value;
                    break;
                case FrontEndCapabilityEnum.UWavePreampStepInDB:
                    m_UWPreampStepInDB = value;
                    break;
                // These three overwrite figures that Init may already have copied from
                // m_MechAttenuator. An Init run afterwards overwrites them in turn, so the call
                // order decides which source is kept.
                case FrontEndCapabilityEnum.MechAttenMinInDB:
                    m_MechAttenMinInDB = value;
                    break;
                case FrontEndCapabilityEnum.MechAttenMaxInDB:
                    m_MechAttenMaxInDB = value;
                    break;
                case FrontEndCapabilityEnum.MechAttenStepInDB:
                    m_MechAttenStepInDB = value;
                    break;
                case FrontEndCapabilityEnum.AutoFeGainStepInDB:
                    m_AutoFeGainStepInDB = value;
                    break;
                case FrontEndCapabilityEnum.AutoFeGainMin:
                    m_AutoFeGainMin = value;
                    break;
                case FrontEndCapabilityEnum.AutoFeGainMax:
                    m_AutoFeGainMax = value;
                    break;
                case FrontEndCapabilityEnum.FeElectAttenuatorStepInDB:
                    m_FeElectAttenuatorStepInDB = value;
                    break;
                case FrontEndCapabilityEnum.FeElectAttenuatorMin:
                    m_FeElectAttenuatorMin = value;
                    break;
                case FrontEndCapabilityEnum.FeElectAttenuatorMax:
                    m_FeElectAttenuatorMax = value;
                    break;
            }
        }
	
    }
}
