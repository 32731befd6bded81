using System;
using System.Collections.Generic;
using System.Linq;

using Agilent.PhysicsServices;
using Agilent.Physics.NativeWrapper;

namespace HADS
{
    /// <summary>
    ///   Front End Signal Route base class
    /// <summary/>
    public class FESignalRoute : SweptLogicalMeasHW
    {
        #region Method

        /// <summary>
        /// Configures logical device with appropriate hardware device needed for control.
        /// </summary>
        /// <param name="hwMgr">Collection of hardware</param>
        public override void Bind(HardwareManager hwMgr)
        {
        }


        #region Front End Signal Route Control (MainFrame) APIs


        /// <summary>
        /// Sets Signal Path Dependencies
        /// </summary>
        public virtual bool SignalPathDependencies
        {
            // Setter only, with no getter; the base discards the value and derived classes decide
            // what it drives.
            set { }
        }


        /// <summary>
        /// Front End input routing
        /// </summary>
        public enum InputRouteSelectEnum
        {
            UserInput, 
            UserInput2, 
            Cal,
        }
        public virtual InputRouteSelectEnum InputRoute
        {
            // Base always reports UserInput and ignores sets, so reading back after a set does not
            // confirm the route.
            get { return InputRouteSelectEnum.UserInput; }
            set { }
        }
        public virtual InputRouteSelectEnum[] InputRouteOptions
        {
            // Null, not an empty array, means no options are published; check for null before
            // enumerating.
            get { return null ;}
        }

        /// <summary>
        /// Coupling routing (DC/AC)
        /// </summary>
        public enum CouplingRouteSelectEnum { DC, AC };
        public virtual CouplingRouteSelectEnum CouplingRoute
        {
            // Base always reports AC coupling regardless of any value set.
            get { return CouplingRouteSelectEnum.AC; }
            set { }
        }
        public virtual CouplingRouteSelectEnum[] CouplingRouteOptions
        {
            get { return null; }
        }
		

        /// <summary>
        /// Setting of the mechanical attenuator in dB
        /// </summary>
        public virtual double MechAttenValueInDB
        {
            get { return 0.0; }
            set { }
        }
        
		// Second Input mechanical attenuation value
        public virtual double SecondInputMechAttenValueInDB
        {
            set { }
            // Always 0.0 here, while FESignalRouteConfig defaults its second-input mechanical
            // attenuation to 20 dB; the two are not linked.
            get { return 0.0; }
        }
        
        /// <summary>
        /// Electronic Attenuator routing (Electronic Atten not Bypassed/ Electronic atten bypassed)
        /// </summary>
        public enum ElecAttenRouteSelectEnum { ElecAtten, ElecAttenBypass };
        public virtual ElecAttenRouteSelectEnum ElecAttenRoute
        {
            // Default reports the electronic attenuator as bypassed, so callers see no electronic
            // attenuation unless overridden.
            get { return ElecAttenRouteSelectEnum.ElecAttenBypass; }
            set { }
        }
        public virtual ElecAttenRouteSelectEnum[] ElecAttenRouteOptions
        {
            get { return null; }
        }
        
        /// <summary>
        /// Setting of the electronic attenuator in dB
        /// </summary>
        public virtual double ElecAttenValueInDB
        {
            get { return 0.0; }
            set { }
        }
		
        public virtual double AutoFEGainValueInDB
        {
            get{ return 0.0; }
            // Setter discards the value; AutoFEGainEnabled likewise always reads false in the
            // base.
            set{ return; }
        }

        public virtual bool AutoFEGainEnabled
        {
            get { return false; }
            set { return; }
        }
        /// <summary>
        /// Electronic attenuation values, single or in list (duplicate of BasebandAnalyzerSweepDescriptor).
        /// </summary>
        public virtual double HWAccListElecAttenValuesInDB
        {
            // Write-only; the base keeps no copy of the list value.
            set { }
        }

        /// <summary>
        /// Preamp routing (Preamp not bypassed / Preamp bypassed)
        /// </summary>
        public enum PreampRouteSelectEnum { RFPreampOnly, Preamp, PreampBypass, LowNoisePreamp, LowNoiseAndFrontEndPreamp };
        public virtual PreampRouteSelectEnum PreampRoute
        {
            // Base reports the preamp bypassed, matching FESignalRouteConfig's default of Preamp
            // off.
            get { return PreampRouteSelectEnum.PreampBypass; }
            set { }
        }
        public virtual PreampRouteSelectEnum[] PreampRouteOptions
        {
            get { return null; }
        }

        /// <summary>
        /// CAL signal routing
        /// </summary>
        public enum ECalRouteSelectEnum { FEInput, ECal };
        public virtual ECalRouteSelectEnum ECalRoute
        {
            get { return ECalRouteSelectEnum.FEInput; }
            set { }
        }
        public virtual ECalRouteSelectEnum[] ECalRouteOptions
        {
            get { return null; }
        }


        /// <summary>
        /// Mixer Freq Band route(s)
        /// </summary>
        public virtual MixFreqBandRouteSelectEnum MixFreqBandRoute
        {
            // InvalidBand signals that no band route is known; derived classes must override to
            // report a real band.
            get { return MixFreqBandRouteSelectEnum.InvalidBand; }
            set { }
        }
        public virtual MixFreqBandRouteSelectEnum[] MixFreqBandRouteOptions
        {
            get { return null; }
        }

        /// <summary>
        /// System Delay
        /// </summary>
        public virtual double SystemDelay
        {
            get { return 0; }
        }

        /// <summary>
        /// Low band switch bypassed, clears the Low-band switch from the RF input path in DRA - Agilent.SA implementation
        /// </summary>
        public virtual bool LowBandSwitchBypassed
        {
            get { return false; }
        }

        /// <summary>
        /// Property for preselector bypass
        /// </summary>
        public virtual bool MechAttenBypassed
        {
            get { return false; }
        }

        private Agilent.Physics.SignalInput m_SignalInput;
        /// <summary>
        /// configured input routing path
        /// </summary>
        public virtual Agilent.Physics.SignalInput SignalInput
        {
            // Unlike the other routes this one is stored, so a value set here reads back
            // unchanged.
            get { return m_SignalInput; }
            set { m_SignalInput = value; }
        }

		/// <summary>
        /// Method that gives the preview of the full plan to HAL, Called before prepare and BOI
        /// </summary>
        /// <param name="segments"></param>
        public virtual void PreviewFullSweep(IList<SweepSegmentInfo> segments)
        {
        }
		
		/// <summary>
        /// Method that gives the segments to HAL, Called after prepare and BOI.
        /// </summary>
        /// <param name="segments"></param>
        public virtual void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {
        }

        /// <summary>
        /// Method that gives one segment to HAL
        /// </summary>
        /// <param name="UnnamedParameter1"></param>
        public virtual void SetupSweep(SweepSegmentInfo UnnamedParameter1)
        {
        }

        /// <summary>
        /// Method that tells the driver whether the RF Presel is enabled or disabled.
        /// </summary>
        /// <param name="RFPreselEnabled"></param>
        public virtual void SetRFPreselEnabled(bool RFPreselEnabled)
        {
        }

        /// <summary>
        /// Method that tells the driver where the Nulling occurs in the sweep list.
        /// </summary>
        /// <param name="RFPreselLONullingIndex"></param>
        public virtual void SetRFPreselLONullingIndex(int RFPreselLONullingIndex)
        {
        }

        /// <summary>
        /// Method that tells the driver where the last band break occurs in the sweep list.
        /// </summary>
        /// <param name="RFPreselLastBandBreakIndex"></param>
        public virtual void SetRFPreselLastBandBreakIndex(int RFPreselLastBandBreakIndex)
        {
        }
		
        /// <summary>
        /// Method that launches the sweep and waits for it to complete
        /// </summary>
        public virtual void Launch()
        {
        }

        /// <summary>
        /// Base ignores the configuration; nothing is applied to hardware unless a derived class
        /// overrides.
        /// </summary>
        public virtual void SetupFESignalRoute(FESignalRouteConfig feConfig)
        {
            // Stubbed for call from CrossPlatformDevApp
        }

        //LO Null
        public virtual void UpdateFESignalRoute(FESignalRouteConfig feConfig, MixFreqBandRouteSelectEnum band)
        {
            // Stubbed for call from CrossPlatformDevApp
        }
        #endregion

        //Fix for FSeg, zone touch is broken for all the INV NI red markers.
        public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
        {
            // Stubbed for call from CrossPlatformDevApp
        }

        //To fix the detector switch following Routing the Signal to the Detector inputs when performing ZeroAllSegments Sweep 
        public override void Tune(double centerFrequency)
        {
            // Stubbed for call from CrossPlatformDevApp
        }

        public virtual System.Collections.ArrayList GetPreampEnabledBandList()
        {
            // Hides FrontEnd's list in meaning only; this class has its own method and always
            // returns null in the base.
            return null;
        }
//The below APIs are required to configure the UI based on the band with which we support.

// Ideally the below  module should be placed under the FESignalRouteConfig but because of the  
// complexity having it in HAL as done for PresetActions.    
        public virtual IList<Tuple<double,double,int>> BandBreaks()  
        {
              // Null means no band breaks are reported; the tuple fields are not named, so derived
              // code defines their order.
              return null;
        }


        public virtual bool CanMergeBandBreak(int subBand, int nextSubBand)
        {
            // Returning false keeps every band break separate unless a derived class allows
            // merging.
            return false;
        }
        #endregion
    }






    /// <summary>

    /// A class that characterizes the Front End Signal Route from the HADS point of view.
    /// </summary>
    [Serializable]
    public class FESignalRouteConfig
    {
        // Member variables
        // signal input path data
        private Agilent.Physics.SignalInput m_SignalInput;
        /// <summary>
        /// Paired with m_SequencedInput; CopyFrom copies the elements into a fresh or reused array
        /// rather than sharing it.
        /// </summary>
        private Agilent.Physics.SignalInput[] m_RfioSignalInputs;
        private bool m_SequencedInput;

        private Agilent.Physics.CRFSourceRFIO[] m_RfioSignalOutputs;
        private bool m_SequencedOutput;

        private IFMuxInput m_IFMuxInput;
        private IFMuxOutput m_IFMuxOutput;
        private Agilent.Physics.IFTypes m_IFType;

        // settings for signal input path
        private bool m_DCCoupled;
        private double m_MechAttenSetting;
        /// <summary>
        /// Double so fractional dB steps are not truncated.
        /// </summary>
        private double m_EAttenSetting;    // double for fractional dB values
        private double m_SecondInputMechanicalAttenSetting;//for second input mechanical attenuator
        private double m_FrontEndAttenSetting;
        private bool m_EAtten;
        private bool m_Preamp;
        private bool m_LowBandSwitchBypass;
        private bool m_MechanicalAttenBypass;

        // for top frame arbitrary IF output
        private Agilent.Physics.AuxIFOutType m_AuxIFOutType;
        private double m_ArbIFOutFreq;

        //External Swit Box and External Mixer
        private Agilent.SAPhysics.ExternalMixing.MixerSetup m_ExternalMixerSetup;
        private bool m_UseExternalSwitchBox;

        // For SCORP external switch box
        private Agilent.Physics.ExternalSignalInput[] m_ExternalRxInSwitch;
        /// <summary>
        /// Expected to line up index by index with m_ExternalRxInSwitch, one preamp state per
        /// sequenced input.
        /// </summary>
        private bool[] m_ExternalRxPreampOn;

        // For VSA post-processing IF path
        private IFPathSelection m_IFPathSelection;


        // Application specific IF path
        private bool m_AutoFEGainEnabled;
        private double m_AutoFEGain;
        private bool m_Route500MHzFilter;
        
        /// <summary>
        /// CopyFrom carries this value over, as it does Route500MHzFilter and the second-input
        /// attenuation.
        /// </summary>
        private Keysight.Physics.ImageShiftFrequency m_ImageShiftType;
        public Keysight.Physics.ImageShiftFrequency ImageShiftType
        {
            get { return m_ImageShiftType; }
            set { m_ImageShiftType = value; }
        }

        public bool Route500MHzFilter
        {
            get { return m_Route500MHzFilter; }
            set { m_Route500MHzFilter = value; }
        }

        /// <summary>
        /// configured signal path
        /// </summary>
        public Agilent.Physics.SignalInput SignalInput
        {
            get { return m_SignalInput; }
            set { m_SignalInput = value; }
        }

        public Agilent.Physics.SignalInput[] RfioSignalInputs
        {
            get { return m_RfioSignalInputs; }
            set { m_RfioSignalInputs = value; }
        }
        
        public bool SequencedInput
        {
            get { return m_SequencedInput; }
            set { m_SequencedInput = value; }
        }

        /// <summary>
        /// RFIO output path (used for X-series Vector Calibration)
        /// </summary>
        public Agilent.Physics.CRFSourceRFIO[] RfioSignalOutputs
        {
            get { return m_RfioSignalOutputs; }
            set { m_RfioSignalOutputs = value; }
        }

        /// <summary>
        /// The usage of multiple RFIO sources in a sequenced fashion
        /// </summary>
        public bool SequencedOutput
        {
            get { return m_SequencedOutput; }
            set { m_SequencedOutput = value; }
        }

        /// <summary>
        /// IF type (full-rate vs. sample-rate IF path)
        /// </summary>
        public Agilent.Physics.IFTypes IFType
        {
            get { return m_IFType; }
            set { m_IFType = value; }
        }

        /// <summary>
        /// IF Mux Input configured
        /// </summary>
        public IFMuxInput IFMuxInput
        {
            get { return m_IFMuxInput; }
            set { m_IFMuxInput = value; }
        }

        /// <summary>
        /// IF Mux Output configured
        /// </summary>
        public IFMuxOutput IFMuxOutput
        {
            get { return m_IFMuxOutput; }
            set { m_IFMuxOutput = value; }
        }

        /// <summary>
        /// DC Coupling enabled?
        /// </summary>
        public bool DCCoupled
        {
            get { return m_DCCoupled; }
            set { m_DCCoupled = value; }
        }

        /// <summary>
        /// Mechanical attenuation in dB (multiple of 10)
        /// </summary>
        public double MechAttenSetting
        {
            get { return m_MechAttenSetting; }
            set { m_MechAttenSetting = value; }
        }

        // Second input mechnical attenuation
        public double SecondInputMechanicalAttenSetting
        {
            get { return m_SecondInputMechanicalAttenSetting; }
            set { m_SecondInputMechanicalAttenSetting = value; }
        }
                        
        /// <summary>
        /// Enable/disable the Electronic attenuator
        /// </summary>
        public bool EAtten
        {
            get { return m_EAtten; }
            set { m_EAtten = value; }
        }

        /// <summary>
        /// Electronic Attenuation Level in dB (double for fractional dB values)
        /// </summary>
        public double EAttenSetting
        {
            get { return m_EAttenSetting; }
            set { m_EAttenSetting = value; }
        }

        /// <summary>
        /// Enable/disable the Preamp
        /// </summary>
        public bool Preamp
        {
            get { return m_Preamp; }
            set { m_Preamp = value; }
        }

        /// <summary>
        /// Front End attenuation in dB (multiple of 10)
        /// </summary>
        public double FrontEndAttenSetting
        {
            get { return m_FrontEndAttenSetting; }
            set { m_FrontEndAttenSetting = value; }
        }


        /// <summary>
        /// IF output signal type
        /// </summary>
        public Agilent.Physics.AuxIFOutType AuxIFOutType
        {
            get { return m_AuxIFOutType; }
            set { m_AuxIFOutType = value; }
        }

        /// <summary>
        /// Frequency of the Arbitrary Analog IF Output
        /// </summary>
        public double ArbIFOutFreq
        {
            get { return m_ArbIFOutFreq; }
            set { m_ArbIFOutFreq = value; }
        }

        /// <summary>
        /// Low band switch bypassed, clears the switch in the RF input path
        /// </summary>
        public bool LowBandSwitchBypass
        {
            get { return m_LowBandSwitchBypass; }
            set { m_LowBandSwitchBypass = value; }
        }

        /// <summary>
        /// mechanical atten bypassed
        /// </summary>
        public bool MechanicalAttenBypass
        {
            get { return m_MechanicalAttenBypass; }
            set { m_MechanicalAttenBypass = value; }
        }


        /// <summary>
        /// External Mixer setup
        /// </summary>
        public Agilent.SAPhysics.ExternalMixing.MixerSetup ExternalMixerSetup
        {
            get { return m_ExternalMixerSetup; }
            set { m_ExternalMixerSetup = value; }
        }

        /// <summary>
        /// Should we use an external switch box?
        /// </summary>
        public bool UseExternalSwitchBox
        {
            get { return m_UseExternalSwitchBox; }
            set { m_UseExternalSwitchBox = value; }
        }

        /// <summary>
        /// Is the external switch box sequenced over more than one input?
        /// </summary>
        public bool ExternalSwitchBoxSequenced
        {
            get
            {
                // Null or a single input counts as not sequenced; only two or more inputs make it
                // true.
                if (m_ExternalRxInSwitch != null && m_ExternalRxInSwitch.Length > 1)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Input in, in order for sequencing
        /// </summary>
        public Agilent.Physics.ExternalSignalInput[] ExternalRxInSwitch
        {
            get { return m_ExternalRxInSwitch; }
            set { m_ExternalRxInSwitch = value; }
        }

        /// <summary>
        /// Preamp states
        /// </summary>
        public bool[] ExternalRxPreampOn
        {
            get { return m_ExternalRxPreampOn; }
            set { m_ExternalRxPreampOn = value; }
        }

        /// <summary>
        /// Define which IF path the VSA will process in post-processing mode.
        /// </summary>
        public IFPathSelection IFPathSelection
        {
            get { return m_IFPathSelection; }
            set { m_IFPathSelection = value; }
        }





        /// <summary>
        /// Is automatic front end gain enabled?
        /// </summary>
        public bool AutoFEGainEnabled
        {
            get { return m_AutoFEGainEnabled; }
            set { m_AutoFEGainEnabled = value; }
        }

        /// <summary>
        /// Automatic front end gain value
        /// </summary>
        public double AutoFEGain
        {
            get { return m_AutoFEGain; }
            set { m_AutoFEGain = value; }
        }




        public FESignalRouteConfig()
        {
            // initialize property defaults
            m_SignalInput = Agilent.Physics.SignalInput.RFInput;
            m_RfioSignalInputs = null;
            m_SequencedInput = false;

            m_RfioSignalOutputs = null;
            m_SequencedOutput  = false;

            m_IFMuxInput = IFMuxInput.NotUsed;
            m_IFMuxOutput = IFMuxOutput.NotUsed;
            m_IFType = Agilent.Physics.IFTypes.DirectDigitizeIF;
            m_DCCoupled = false;
            m_MechAttenSetting = 0;
            m_EAttenSetting = 0.0;
            // Defaults to 20 dB while every other attenuation defaults to zero; CopyFrom
            // overwrites it.
            m_SecondInputMechanicalAttenSetting = 20.0;//for second input mechanical attenuator
            m_FrontEndAttenSetting = 0.0;
            m_EAtten = false;
            m_Preamp = false;

            m_AuxIFOutType = Agilent.Physics.AuxIFOutType.FullRate;
            m_ArbIFOutFreq = 0.0;

            // external mixer specifics
            m_ExternalMixerSetup = new Agilent.SAPhysics.ExternalMixing.MixerSetup();
            m_UseExternalSwitchBox = false;
            m_ExternalRxInSwitch = null;
            m_ExternalRxPreampOn = null;

            // Null means no IF path selection was made for post-processing.
            m_IFPathSelection = null;

            m_AutoFEGainEnabled = false;
            m_AutoFEGain = 0;
            m_Route500MHzFilter = false;
            m_ImageShiftType = Keysight.Physics.ImageShiftFrequency.NoImageShift;

        }

        /// <summary>
        /// Copy from another FESignalRouteConfig class (Agilent implementation data vs. HADS details)
        /// </summary>
        /// <param name="sourceConfig">The source FESignalRouteConfig class</param>
        public void CopyFrom(FESignalRouteConfig sourceConfig)
        {
            // A null source leaves this object unchanged instead of throwing.
            if (sourceConfig == null)
            {
                return;
            }

            // copy array data
            if ( sourceConfig.m_RfioSignalInputs != null )
            {
                // make sure the dest array is allocated..
                if ( m_RfioSignalInputs == null || m_RfioSignalInputs.Length != sourceConfig.m_RfioSignalInputs.Length)
                {
                    // A new array is made only when the length differs; otherwise the existing
                    // array is overwritten in place, so anyone holding it sees the new values.
                    m_RfioSignalInputs = new Agilent.Physics.SignalInput[sourceConfig.m_RfioSignalInputs.Length];
                }

                // copy the array
                Array.Copy(sourceConfig.m_RfioSignalInputs, m_RfioSignalInputs, sourceConfig.m_RfioSignalInputs.Length);
            }

            // When the source array is null the destination array is kept as it was, not cleared;
            // the same holds for the other three arrays.
            if (sourceConfig.m_RfioSignalOutputs != null )
            {
                // make sure the dest array is allocated..
                if ( m_RfioSignalOutputs == null || m_RfioSignalOutputs.Length != sourceConfig.m_RfioSignalOutputs.Length)
                {
                    m_RfioSignalOutputs = new Agilent.Physics.CRFSourceRFIO[sourceConfig.m_RfioSignalOutputs.Length];
                }

                // copy the array
                Array.Copy(sourceConfig.m_RfioSignalOutputs, m_RfioSignalOutputs, sourceConfig.m_RfioSignalOutputs.Length);
            }

            // copy array data
            if (sourceConfig.m_ExternalRxInSwitch != null)
            {
                // make sure the dest array is allocated..
                if (m_ExternalRxInSwitch == null || m_ExternalRxInSwitch.Length != sourceConfig.m_ExternalRxInSwitch.Length)
                {
                    m_ExternalRxInSwitch = new Agilent.Physics.ExternalSignalInput[sourceConfig.m_ExternalRxInSwitch.Length];
                }

                // copy the array
                Array.Copy(sourceConfig.m_ExternalRxInSwitch, m_ExternalRxInSwitch, sourceConfig.m_ExternalRxInSwitch.Length);
            }

            // copy array data
            if (sourceConfig.m_ExternalRxPreampOn != null)
            {
                // make sure the dest array is allocated..
                if (m_ExternalRxPreampOn == null || m_ExternalRxPreampOn.Length != sourceConfig.m_ExternalRxPreampOn.Length)
                {
                    m_ExternalRxPreampOn = new bool[sourceConfig.m_ExternalRxPreampOn.Length];
                }

                // copy the array
                Array.Copy(sourceConfig.m_ExternalRxPreampOn, m_ExternalRxPreampOn, sourceConfig.m_ExternalRxPreampOn.Length);
            }

            // copy value data
            m_SignalInput = sourceConfig.m_SignalInput;
            // Value fields are copied after the arrays; the order does not matter since they are
            // independent.
            m_SequencedInput = sourceConfig.m_SequencedInput;
            m_SequencedOutput = sourceConfig.m_SequencedOutput;
            m_IFMuxInput = sourceConfig.m_IFMuxInput;
            m_IFMuxOutput = sourceConfig.m_IFMuxOutput;
            m_IFType = sourceConfig.m_IFType;
            m_DCCoupled = sourceConfig.m_DCCoupled;
            m_MechAttenSetting = sourceConfig.m_MechAttenSetting;
            m_EAttenSetting = sourceConfig.m_EAttenSetting;
            m_SecondInputMechanicalAttenSetting = sourceConfig.m_SecondInputMechanicalAttenSetting;
            m_FrontEndAttenSetting = sourceConfig.m_FrontEndAttenSetting;
            m_EAtten = sourceConfig.m_EAtten;
            m_Preamp = sourceConfig.m_Preamp;
            m_LowBandSwitchBypass = sourceConfig.m_LowBandSwitchBypass;
            m_MechanicalAttenBypass = sourceConfig.m_MechanicalAttenBypass;
            m_AuxIFOutType = sourceConfig.m_AuxIFOutType;
            m_ArbIFOutFreq = sourceConfig.m_ArbIFOutFreq;

            // external mixer specifics
            m_ExternalMixerSetup = sourceConfig.m_ExternalMixerSetup;
            // The mixer setup object itself is shared by reference, not cloned, so later edits to
            // it show in both configurations.
            m_UseExternalSwitchBox = sourceConfig.m_UseExternalSwitchBox;
            // Shared by reference like the mixer setup.
            m_IFPathSelection = sourceConfig.m_IFPathSelection;

            m_AutoFEGainEnabled = sourceConfig.m_AutoFEGainEnabled;
            m_AutoFEGain = sourceConfig.m_AutoFEGain;
            m_Route500MHzFilter = sourceConfig.m_Route500MHzFilter;
            m_ImageShiftType = sourceConfig.m_ImageShiftType;

        }
    }
}
