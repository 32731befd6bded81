using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using HADS.CompensatorAttributeType;

namespace HADS
{
    /// <summary>
    /// Compensator that performs gain compensation.
    /// </summary>
    [CompensatorType(CompensatorType.GainCompensator, CompensatorImplementationType.HardwareCompensation)]
    public abstract class GainCompensator : Compensator
    {
        /// <summary>
        /// Public flag with no use in this class; its meaning rests with subclasses and callers.
        /// </summary>
        public bool AlignHighBandPaths;

        /// <summary>
        /// Gets the measured mech attenuator gain value at 0 dB attenuator setting
        /// </summary>
        public abstract double ReferenceMechAttenValueInDB { get; }

        /// <summary>
        /// Gets the mearued elec attenuator gain value at 0 dB attenuator setting
        /// </summary>
        public abstract double ReferenceElecAttenValueInDB { get; }

        /// <summary>
        /// Gets a reference AIF attenuator value used to adjust other AIF atten values in multi-atten mode.
        /// </summary>
        public abstract double ReferenceAifAttenValueInDB { get; }

        /// <summary>
        /// Gets the total system gain for the current instrument state.
        /// (Ideally that should give zero).
        /// </summary>
        public abstract double CurrentSystemGainInDB { get; }

        /// <summary>
        /// Gets the flatness loss for the current instrument state.
        /// </summary>
        public abstract double CurrentFlatnessLossInDB { get; }

        /// <summary>
        /// Gets the measured headroom level for the current setup.
        /// </summary>
        public abstract double CurrentClippingHeadroomInDB { get; }

        /// <summary>
        /// Gets the measured AIF step gain value
        /// </summary>
        public abstract double MeasuredAifStepGainValueInDB { get; }
    
        /// <summary>
        /// Gets the measured ac path mech atten value
        /// </summary>
        public abstract double MeasuredMechAttenACPathValueInDB { get; }
        
        /// <summary>
        /// Gets and sets the value of the external generator atten in dB.
        /// </summary>
        public abstract double ExternalAttenInDB { get; set; }

        /// <summary>
        /// Gets the fraction of the ADC Range used to add the dither in Dbs (Specialized).
        /// </summary>
        public abstract double CurrentDitherLevelFractionInDB { get; }

        /// <summary>
        /// Initializes a full sweep for all the segments
        /// </summary>
        /// <param name="segments">The sweep segments.</param>
        public abstract void InitializeFullSweep(SweepSegmentInfo[] segments);

        /// <summary>
        /// Setup for a single sweep segment.
        /// </summary>
        /// <param name="segment">The sweep segment to be setup</param>
        public abstract void SetupSweep(SweepSegmentInfo segment);

        /// <summary>
        /// Gets the total path gain for the current state.
        /// </summary>
        /// <returns>The current total path gain in terms of dBs</returns>
        public abstract double GetTotalPathGainInDB();

        /// <summary>
        /// Gets the total path gain for the given segment.
        /// </summary>
        /// <param name="segment">The segment to use to compute the AIF Atten value</param>
        /// <returns>The current total path gain in terms of Dbs</returns>
        public abstract double GetTotalPathGainInDB(SweepSegmentInfo segment);

        /// <summary>
        /// Gets the total path gain for the given state.
        /// </summary>
        /// <param name="eAtten">The elec atten state.</param>
        /// <param name="eAttenValue">The elec atten value</param>
        /// <param name="preampRoute">The preamp state</param>
        /// <param name="mixingBand">The mixing band</param>
        /// <param name="autoFEGain">The AutoConfig FE Gain</param>
        /// <returns>The total path gain state.</returns>
        public abstract double GetTotalPathGainInDB(bool eAtten, int eAttenValue,
            FESignalRoute.PreampRouteSelectEnum preampRoute,
            MixFreqBandRouteSelectEnum mixingBand, double autoFEGain);

        /// <summary>
        /// Gets the gain through the FrontEnd (FE).
        /// </summary>
        /// <returns>The current gain through the FrontEnd</returns>
        public abstract double GetFEGainInDB();

        /// <summary>
        /// Gets the gain through the AIF (Analog IF) path.
        /// </summary>
        /// <returns>The current gain through the AIF.</returns>
        public abstract double GetIFGainInDB();        

        /// <summary>
        /// Sets the AIF reference state.
        /// </summary>
        public abstract void SetAIFReferenceState();

        /// <summary>
        /// Gets the measured, corrected and delua'ed mech atten value in dBs for a given attenValue.
        /// </summary>
        /// <param name="attenValue">The attenuator value in 2dB steps. Range: 0 - 70 dB.</param>
        /// <returns>The measured, corrected and delua'ed mech atten value in dB</returns>
        public abstract double GetMeasuredMechAttenValueInDB(int attenValue);

        /// <summary>
        /// Gets the measured, corrected and delua'ed autogain value in dB.
        /// </summary>
        /// <param name="gainValue">autogain value in 2dB steps. Range: -20 to 30 dB</param>
        /// <returns>The measured, corrected and delua'ed autogain value in dB</returns>
        public abstract double GetMeasuredAutoGainValueInDB(double gainValue);
       
        /// <summary>
        /// Gets the measured, corrected and delua'ed mech atten value in dB for a given attenuator value.
        /// </summary>
        /// <param name="attenValue">The attenuator value in 2dB steps. Range: 0 - 20 dB</param>
        /// <returns>The measured, corrected and delua'ed mech atten value in dB for a given attenuator value</returns>
        public abstract double GetRFPreselMeasuredMechAttenValueInDB(int attenValue);

        /// <summary>
        /// Gets the measured, corrected and delua'ed elec atten value in dBs for a given attenValue.
        /// </summary>
        /// <param name="attenValue">The attenuator value in 2dB steps. Range: 0 - 24 dB or 26 - 70 dB.</param>
        /// <returns>The measured, corrected and delua'ed elec atten value in dBs.</returns>
        public abstract double GetMeasuredElecAttenValueInDB(int attenValue);

        /// <summary>
        /// Gets the measured, corrected and delua'ed elec atten value in dB for a given attenuator value(RF Preselector).
        /// </summary>
        /// <param name="attenValue">The attenuator value in 2dB steps. Range: 0 - 24 dB or 26 - 30 dB.</param>
        /// <returns>The measured, corrected and delua'ed elec atten value in dB.</returns>
        public abstract double GetRFPreselMeasuredElecAttenValueInDB(int attenValue);

        /// <summary>
        /// Gets the measured(gain state), corrected and delua'ed total full scale AIF atten value in dB for a given attenValue.
        /// </summary>
        /// <param name="attenValue">The attenuator value in 2dB steps. Range: 0 - 46 dB</param>
        /// <returns>The measured(gain state), corrected and delua'ed total full scale AIF atten value in dB</returns>
        public abstract double GetMeasuredAifAttenValueInDB(int attenValue);

        /// <summary>
        /// Gets the system gain for a given path
        /// </summary>
        /// <param name="freqBand">The mixing band used</param>
        /// <param name="preselector">preselector state</param>
        /// <param name="preamp">preamp state</param>
        /// <param name="eAtten">eAtten used for YIGOff.</param>
        /// <param name="lowNoisePath">the low noise path state</param>
        /// <returns></returns>
        public abstract double GetSystemGainInDBPerPath(MixFreqBandRouteSelectEnum freqBand, bool preselector, bool preamp, bool eAtten, bool lowNoisePath, Agilent.Physics.IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfigSoftwarePreselectionType, SoftwarePreselectionType segmentType, Keysight.Physics.ImageShiftFrequency imageShiftType);

        /// <summary>
        /// Gets the system gain for a given RF preselector path
        /// </summary>
        /// <param name="preamp">preamp state</param>
        /// <param name="eAtten">eAtten used for YIGOff.</param>
        /// <param name="lowNoisePreamp">the low noise path state</param>
        public abstract double GetRFPreselSystemGainInDBPerPath(bool preamp, bool eAtten, bool lowNoisePreamp, Agilent.Physics.RFPresel_BandLockEnum rfpreselBand, Agilent.Physics.IFTypes ifType);
        
        /// <summary>
        /// Returns the nominal input port gain.
        /// </summary>
        /// <returns>The nominal input port gain</returns>
        public abstract double GetNominalInputPortGainInDB();

        /// <summary>
        /// Returns the nominal input port gain.
        /// </summary>
        /// <param name="signalInput"></param>
        /// <returns>The nominal input port gain</returns>
        public abstract double GetNominalInputPortGainInDB(Agilent.Physics.SignalInput signalInput);

        /// <summary>
        /// Computes the AIF Atten value for each visible segment
        /// </summary>
        /// <param name="segments">The sweep setup parameters</param>
        /// <param name="preselector">preselector state</param>
        /// <param name="eAtten">elec atten state</param>
        /// <param name="eAttenValue">elec atten value</param>
        /// <param name="lowBandSwitchOff">ignore atten pts of all segments whose stop freq < 3.6GHz</param>
        public abstract void ComputeAifAttenForAllSegments(IList<SweepSegmentInfo> segments, bool preselector, bool eAtten, int eAttenValue, bool lowBandSwitchOff, AIFSignalRouteConfig.DualIFConfiguration dualConfig, bool lowNoisePreampEnabled);

        /// <summary>
        /// Calculates the aif ranges without modifying any state.
        /// </summary>
        /// <param name="segments">The sweep setup parameters.</param>
        /// <param name="preselector">preselector state</param>
        /// <param name="eAtten">elec atten state</param>
        /// <param name="eAttenValue">elec atten value</param>
        /// <param name="lowNoisePath">the low noise path state</param>
        public abstract void PreviewAifAttenForAllSegments(IList<SweepSegmentInfo> segments, bool preselector, bool eAtten, int eAttenValue, bool lowNoisePath, Agilent.Physics.IFTypes ifType, bool useRfPreselector, AIFSignalRouteConfig.DualIFConfiguration dualConfig, bool lowNoisePreampEnabled);

        /// <summary>
        /// Returns the Rf preselector calculated aifAtten value for each visible segment
        /// </summary>
        /// <returns></returns>
        public abstract double[] GetRFPreselCalculatedAifAttenForAllSegments();

        /// <summary>
        /// Gets the clipping headroom level per band
        /// </summary>
        /// <param name="arg">The RFMixingBand.</param>
        /// <returns>The clipping headroom level value in dB</returns>
        public abstract double GetClippingHeadroomPerPathInDB(MixFreqBandRouteSelectEnum arg);

        /// <summary>
        /// Finds gain correction based upon temperature reference and the calibrated temperature of the instrument
        /// </summary>
        /// <param name="flatnessSignalPathConfig">the flatnessSignalPathConfig</param>
        /// <param name="signalPath">the select route</param> 
        /// <param name="preamp">the preamp state</param>        
        /// <param name="preselector">the preselector state</param>
        /// <param name="preselectorAbsent">the preselectorAbsent state</param> 
        /// <returns>double-returns the correction value - preamp only</returns>
        public abstract double GetTemperatureOfSystemGain(FlatnessSignalRouteConfig flatnessSignalPathConfig, MixFreqBandRouteSelectEnum signalPath, bool preamp, bool preselector, bool preselectorAbsent);

        /// <summary>
        /// Returns the calibrated temperature of the instrument
        /// </summary>
        /// <param name="eAtten">eAtten state</param> 
        /// <returns>double-returns the calibrated temperature</returns>
        public  abstract double GetRFPreselTemperatureOfSystemGain(bool eAtten);

        /// <summary>
        /// Get hts slope values from hardware manager
        /// </summary>
        /// <param name="hashIndex"> Unique Signal Path Hash</param>
        /// <returns> double-returns the calibrated slope</returns>
        public abstract double GetSystemGainTemperatureSlope(string hashIndex);

        /// <summary>
        /// Get hts slope values from hardware manager
        /// </summary>
        /// <param name="hashIndex"> Unique Signal Path Hash</param>
        /// <returns> double-returns the calibrated slope</returns>
        public abstract double GetSystemGainTemperatureSlopePAA(string hashIndex);

        /// <summary>
        /// Get hts slope values from hardware manager
        /// </summary>
        /// <param name="hashIndex"> Unique Signal Path Hash</param>
        /// <returns> double-returns the calibrated slope</returns>
        public abstract double GetSystemGainTemperatureMixingModeSlope(int hashIndex);

        /// <summary>
        /// Get hts slope values from hardware manager
        /// </summary>
        /// <param name="hashIndex"> Unique Signal Path Hash</param>
        /// <returns> double-returns the calibrated slope</returns>
        public abstract double GetRFPreselSystemGainTemperatureSlope(string hashIndex);

        /// <summary>
        /// Get hts slope values from hardware manager
        /// </summary>
        /// <param name="hashIndex"> Unique Signal Path Hash</param>
        /// <returns> double-returns the calibrated slope</returns>
        public abstract double GetRFPreselBypassRf2SystemGainTemperatureSlope(string hashIndex);

        /// <summary>
        /// Gets the current AIF Step Gain state i.e. 0 or 1
        /// </summary>
        /// <returns>AIF Step Gain state</returns>
        public abstract int GetAifStepGainState();

        /// <summary>
        /// Returns the delta gain to have a normalised path gain. The current range of bands is from 0 to 66.5 GHz.
        /// And the normalised value is that of band 1 path gain.
        /// </summary>
        /// <returns>The delta gain</returns>
        public abstract double GetCurrentAifRefPathGainDelta();

        /// <summary>
        /// Returns the DitherPower(fraction of the ADC range)
        /// </summary>
        /// <param name="dither">The ADCDitherMode setting whether ADC is off or set to normal or low.</param>
        /// <returns></returns>
        public abstract double GetDitherLevelFractionInDB(Agilent.Physics.ADCDitherMode dither);  

        /// <summary>
        /// Gets the total path gain for the RF Preselector preamp path.
        /// </summary>
        /// <returns>The total path gain state.</returns>
        public abstract double GetRFPreselTotalPathGainInDB();

        /// <summary>
        /// Gets the total path gain for the given state(RF Preselector preamp path).
        /// </summary>
        /// <param name="eAtten">The elec atten state.</param>
        /// <param name="eAttenValue">The elec atten value</param>
        /// <param name="preampRoute">The preamp state</param>
        /// <param name="mixingBand">The mixing band</param>
        /// <returns>The total path gain state.</returns>
        public abstract double GetRFPreselTotalPathGainInDB(bool eAtten, int eAttenValue, FESignalRoute.PreampRouteSelectEnum preampRoute, MixFreqBandRouteSelectEnum mixingBand);
        
        /// <summary>
        /// Limits the E-Atten to cal values.
        /// </summary>
        /// <param name="eAtten">The E-Atten Value</param>
        /// <returns>The limited E-Atten Value.</returns>
        public abstract int LimitEAtten(int eAtten);

        /// <summary>
        /// Limits the Mech-Atten to cal values.
        /// </summary>
        /// <param name="mAtten">The Mech-Atten Value</param>
        /// <returns>The limited Mech-Atten Value.</returns>
        public abstract int LimitMAtten(int mAtten);

        /// <summary>
        /// Sets the IF type.
        /// </summary>
        public virtual Agilent.Physics.IFTypes IFType
        {
            // Setter ignores the value; subclasses that care about the IF type override it.
            set { }
        }

        /// <summary>
        /// Sets the dual IF configuration.
        /// </summary>
        public virtual AIFSignalRouteConfig.DualIFConfiguration DualIFSetting
        {
            // Ignored by default, like IFType.
            set { }
        } 

        /// <summary>
        /// Gets a reference AuxWB AIF attenuator value used to adjust other AuxWB AIF atten values in multi-atten mode.
        /// </summary>
        public virtual double ReferenceAuxWBAifAttenValueInDB
        {
            // The AuxWB, WB and Dif40 members below default to 0 dB, so an unsupported path adds
            // no correction.
            get { return 0; }
        }

        /// <summary>
        /// Gets the measured(gain state), corrected and delua'ed AuxWBAif atten value in dB for a given attenValue.
        /// </summary>
        /// <param name="attenValue">The attenuator value in 2dB steps. Range: 0 - 40 dB</param>
        /// <returns>The measured(gain state), corrected and delua'ed AuxWBAif atten value in dB</returns>
        public virtual double GetMeasuredAuxWBAifAttenValueInDB(double attenValue)
        {
            return 0;
        }
        
        /// <summary>
        /// Gets a reference WBAIF attenuator value used to adjust other WBAIF atten values in multi-atten mode.
        /// </summary>
        public virtual double ReferenceWBAifAttenValueInDB
        {
            get { return 0; }
        }
        /// <summary>
        /// Gets the measured(gain state), corrected and delua'ed WB Aif atten value in dB for a given attenValue.
        /// </summary>
        /// <param name="attenValue">The attenuator value in 2dB steps. Range: 40 - 70 dB</param>
        /// <returns>The measured(gain state), corrected and delua'ed WB Aif atten value in dB</returns>
        public virtual double GetMeasuredWBAifAttenValueInDB(int attenValue, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            return 0;
        }

        /// <summary>
        /// Gets a reference DIF40 AIF attenuator value used to adjust other DIF40 AIF atten values in multi-atten mode.
        /// </summary>
        public virtual double ReferenceDif40AifAttenValueInDB
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the measured(gain state), corrected and delua'ed Dif40Aif atten value in dB for a given attenValue.
        /// </summary>
        /// <param name="attenValue">The attenuator value in 2dB steps. Range: 0 - 20 dB</param>
        /// <returns>The measured(gain state), corrected and delua'ed Dif40Aif atten value in dB</returns>
        public virtual double GetMeasuredDif40AifAttenValueInDB(double attenValue)
        {
            return 0;
        }

        #region IAlignableCompensator Members

        /// <summary>
        /// Computes and returns the slope for AMP Corrected ALC Temperature Compensation Offset alignment.
        /// </summary>
        /// <param name="band">The Mixing band.</param>
        /// <returns>Returns the current TcOffset_Bx.</returns>
        public virtual double GetTcOffsetBxNorm(MixFreqBandRouteSelectEnum band)
        {
            // Default alignment values are zero until a subclass supplies them.
            return 0;
        }

        /// <summary>
        /// Returns the temperature used during the System gain alignment.
        /// </summary>
        /// <returns>The temperature at which the system gain alignment was done.</returns>
        public virtual double GetTempOfCurrentSystemGainAlignment()
        {
            return 0;
        }

        #endregion
    }
}
