/*
 * Defines plain records for PAA settings, calibration data and alignment points, a three-field
 * hashtable key, and IfBwSwitchingGain, which measures how much the IF gain shifts when the
 * digital IF bandwidth moves away from a reference bandwidth. IfBwSwitchingGain must be bound to
 * its hardware with Bind before getGainError is called. getGainError builds a key from the current
 * IF bandwidth, signal route, dither mode and attenuation, and looks up a cached BandwidthInfo.
 * Only when that entry reports Expired does it run two acquisition loops on an internal
 * calibration tone: one at the reference bandwidth and one at the target bandwidth. It then stores
 * the difference of their mean levels and puts every hardware setting it changed back in a finally
 * block.
 */
using System;
using System.Text;
using Agilent.SAPhysics.Mapack;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics;
using Agilent.Physics.Timing;

namespace HADS.SigAcq
{
    #region Inner Classes
    #region PAADefaultSetting
    /// <summary>
    /// Holds four PAA default values (temperature delta, time delta in seconds, reference RBW in
    /// Hz, sleep time in ms) as read/write properties with no validation.
    /// </summary>
    public class PAADefaultSetting
    {
        #region Data Members
        private double m_TemperatureDelta;
        private double m_TimeDeltaInSecond;
        private double m_RBWReferenceInHz;
        private double m_SleepTimeInMilliSecond;
        #endregion

        #region Constructor, Indexers, and Properties
        /// <summary>
        /// Every value starts at zero, so a caller that sets nothing gets zero deltas and no sleep.
        /// </summary>
        public PAADefaultSetting()
        {
            m_TemperatureDelta      = 0;
            m_TimeDeltaInSecond     = 0;
            m_RBWReferenceInHz      = 0.0;
            m_SleepTimeInMilliSecond = 0.0;
        }

        public Double TemperatureDelta
        {
            get {return m_TemperatureDelta;}
            set {m_TemperatureDelta = value;}
        }

        public Double TimeDeltaInSecond
        {
            get {return m_TimeDeltaInSecond;}
            set {m_TimeDeltaInSecond = value;}
        }

        public Double RBWReferenceInHz
        {
            get {return m_RBWReferenceInHz;}
            set {m_RBWReferenceInHz = value;}
        }

        public Double SleepTimeInMilliSecond
        {
            get { return m_SleepTimeInMilliSecond; }
            set { m_SleepTimeInMilliSecond = value; }
        }
        #endregion    
    } // End of class PAADefaultSetting
    #endregion PAADefaultSetting

    #region PAACalibrationDataInformation
    /// <summary>
    /// Holds one calibration row for one frequency. It carries the frequency band, a DAC value, one
    /// preamp-on value at 30 dB, and 36 preamp-off values covering 0 to 70 dB in 2 dB steps, each
    /// exposed as a plain property.
    /// </summary>
    public class PAACalibrationDataInformation
    {
        #region Data Members
        private Double                     m_Frequency;
        private MixFreqBandRouteSelectEnum m_FrequencyBand;
        private int                        m_DACValue;
        private Double                     m_PreampOn_30dB;
        private Double                     m_PreampOff_0dB;
        private Double                     m_PreampOff_2dB;
        private Double                     m_PreampOff_4dB;
        private Double                     m_PreampOff_6dB;
        private Double                     m_PreampOff_8dB;
        private Double                     m_PreampOff_10dB;
        private Double                     m_PreampOff_12dB;
        private Double                     m_PreampOff_14dB;
        private Double                     m_PreampOff_16dB;
        private Double                     m_PreampOff_18dB;
        private Double                     m_PreampOff_20dB;
        private Double                     m_PreampOff_22dB;
        private Double                     m_PreampOff_24dB;
        private Double                     m_PreampOff_26dB;
        private Double                     m_PreampOff_28dB;
        private Double                     m_PreampOff_30dB;
        private Double                     m_PreampOff_32dB;
        private Double                     m_PreampOff_34dB;
        private Double                     m_PreampOff_36dB;
        private Double                     m_PreampOff_38dB;
        private Double                     m_PreampOff_40dB;
        private Double                     m_PreampOff_42dB;
        private Double                     m_PreampOff_44dB;
        private Double                     m_PreampOff_46dB;
        private Double                     m_PreampOff_48dB;
        private Double                     m_PreampOff_50dB;
        private Double                     m_PreampOff_52dB;
        private Double                     m_PreampOff_54dB;
        private Double                     m_PreampOff_56dB;
        private Double                     m_PreampOff_58dB;
        private Double                     m_PreampOff_60dB;
        private Double                     m_PreampOff_62dB;
        private Double                     m_PreampOff_64dB;
        private Double                     m_PreampOff_66dB;
        private Double                     m_PreampOff_68dB;
        private Double                     m_PreampOff_70dB;        
        #endregion

        #region Constructor, Indexers, and Properties
        /// <summary>
        /// All values default to 0.0 and the band to RFBand0, so a row that is never filled reads
        /// as zero at every attenuation step.
        /// </summary>
        public PAACalibrationDataInformation()  
        {
            m_Frequency       = 0.0;
            m_FrequencyBand   = MixFreqBandRouteSelectEnum.RFBand0;
            m_DACValue        = 0;
            m_PreampOn_30dB   = 0.0;
            m_PreampOff_0dB   = 0.0;
            m_PreampOff_2dB   = 0.0;
            m_PreampOff_4dB   = 0.0;
            m_PreampOff_6dB   = 0.0;
            m_PreampOff_8dB   = 0.0; 
            m_PreampOff_10dB  = 0.0;
            m_PreampOff_12dB  = 0.0;
            m_PreampOff_14dB  = 0.0;
            m_PreampOff_16dB  = 0.0;
            m_PreampOff_18dB  = 0.0;
            m_PreampOff_20dB  = 0.0;
            m_PreampOff_22dB  = 0.0;
            m_PreampOff_24dB  = 0.0;
            m_PreampOff_26dB  = 0.0;
            m_PreampOff_28dB  = 0.0;
            m_PreampOff_30dB  = 0.0;
            m_PreampOff_32dB  = 0.0;
            m_PreampOff_34dB  = 0.0;
            m_PreampOff_36dB  = 0.0;
            m_PreampOff_38dB  = 0.0;
            m_PreampOff_40dB  = 0.0;
            m_PreampOff_42dB  = 0.0;
            m_PreampOff_44dB  = 0.0;
            m_PreampOff_46dB  = 0.0;
            m_PreampOff_48dB  = 0.0;
            m_PreampOff_50dB  = 0.0;
            m_PreampOff_52dB  = 0.0;
            m_PreampOff_54dB  = 0.0;
            m_PreampOff_56dB  = 0.0;
            m_PreampOff_58dB  = 0.0;
            m_PreampOff_60dB  = 0.0;
            m_PreampOff_62dB  = 0.0;
            m_PreampOff_64dB  = 0.0;
            m_PreampOff_66dB  = 0.0;
            m_PreampOff_68dB  = 0.0;
            m_PreampOff_70dB  = 0.0;    
        }

        public Double Frequency
        {
            set { m_Frequency = value; }
            get { return m_Frequency; }
        }

        public MixFreqBandRouteSelectEnum FrequencyBand
        {
            set { m_FrequencyBand = value; }
            get { return m_FrequencyBand; }
        }

        public int DACValue
        {
            set { m_DACValue = value; }
            get { return m_DACValue; }
        }

        public Double PreampOn_30dB
        {
            set { m_PreampOn_30dB = value; }
            get { return m_PreampOn_30dB; }
        }

        public Double PreampOff_0dB
        {
            set { m_PreampOff_0dB = value; }
            get { return m_PreampOff_0dB; }
        }

        public Double PreampOff_2dB
        {
            set { m_PreampOff_2dB = value; }
            get { return m_PreampOff_2dB; }
        }

        public Double PreampOff_4dB
        {
            set { m_PreampOff_4dB = value; }
            get { return m_PreampOff_4dB; }
        }

        public Double PreampOff_6dB
        {
           set { m_PreampOff_6dB = value; }
           get { return m_PreampOff_6dB; }
        }

        public Double PreampOff_8dB
        {
            set { m_PreampOff_8dB = value; }
            get { return m_PreampOff_8dB; }
        }

        public Double PreampOff_10dB
        {
            set { m_PreampOff_10dB = value; }
            get { return m_PreampOff_10dB; }
        }

        public Double PreampOff_12dB 
        {
            set { m_PreampOff_12dB = value; }
            get { return m_PreampOff_12dB; }
        }

        public Double PreampOff_14dB
        {
            set { m_PreampOff_14dB = value; }
            get { return m_PreampOff_14dB; }
        }

        public Double PreampOff_16dB 
        {
            set { m_PreampOff_16dB = value; }
            get { return m_PreampOff_16dB; }
        }

        public Double PreampOff_18dB 
        {
            set { m_PreampOff_18dB = value; }
            get { return m_PreampOff_18dB; }
        }

        public Double PreampOff_20dB 
        {
            set { m_PreampOff_20dB = value; }
            get { return m_PreampOff_20dB; }
        }

        public Double PreampOff_22dB 
        {
            set { m_PreampOff_22dB = value; }
            get { return m_PreampOff_22dB; }
        }

        public Double PreampOff_24dB 
        {
            set { m_PreampOff_24dB = value; }
            get { return m_PreampOff_24dB; }
        }

        public Double PreampOff_26dB 
        {
            set { m_PreampOff_26dB = value; }
            get { return m_PreampOff_26dB; }
        }

        public Double PreampOff_28dB 
        {
            set { m_PreampOff_28dB = value; }
            get { return m_PreampOff_28dB; }
        }

        public Double PreampOff_30dB 
        {
            set { m_PreampOff_30dB = value; }
	        get { return m_PreampOff_30dB; }
        }

        public Double PreampOff_32dB 
        {
            set { m_PreampOff_32dB = value; }
	        get { return m_PreampOff_32dB; }
        }

        public Double PreampOff_34dB 
        {
             set { m_PreampOff_34dB = value; }
	         get { return m_PreampOff_34dB; }
        }

        public Double PreampOff_36dB 
        {
            set { m_PreampOff_36dB = value; }
            get { return m_PreampOff_36dB; }
        }

        public Double PreampOff_38dB 
        {
            set { m_PreampOff_38dB = value; }
            get { return m_PreampOff_38dB; }
        }

        public Double PreampOff_40dB  
        {
            set { m_PreampOff_40dB = value; }
            get { return m_PreampOff_40dB; }
        }

        public Double PreampOff_42dB 
        {
            set { m_PreampOff_42dB = value; }
            get { return m_PreampOff_42dB; }
        }

        public Double PreampOff_44dB 
        {
            set { m_PreampOff_44dB = value; }
            get { return m_PreampOff_44dB; }
        }

        public Double PreampOff_46dB 
        {
            set { m_PreampOff_46dB = value; }
            get { return m_PreampOff_46dB; }
        }

        public Double PreampOff_48dB 
        {
            set { m_PreampOff_48dB = value; }
            get { return m_PreampOff_48dB; }
        }

        public Double PreampOff_50dB
        {
            set { m_PreampOff_50dB = value; }
            get { return m_PreampOff_50dB; }
        }

        public Double PreampOff_52dB  
        {
            set { m_PreampOff_52dB = value; }
            get { return m_PreampOff_52dB; }
        }

        public Double PreampOff_54dB 
        {
            set { m_PreampOff_54dB = value; }
            get { return m_PreampOff_54dB; }
        }

        public Double PreampOff_56dB 
        {
            set { m_PreampOff_56dB = value; }
            get { return m_PreampOff_56dB; }
        }

        public Double PreampOff_58dB 
        {
            set { m_PreampOff_58dB = value; }
            get { return m_PreampOff_58dB; }
        }

        public Double PreampOff_60dB 
        {
            set { m_PreampOff_60dB = value; }
            get { return m_PreampOff_60dB; }
        }

        public Double PreampOff_62dB 
        {
            set { m_PreampOff_62dB = value; }
            get { return m_PreampOff_62dB; }
        }

        public Double PreampOff_64dB 
        {
            set { m_PreampOff_64dB = value; }
            get { return m_PreampOff_64dB; }
        }

        public Double PreampOff_66dB 
        {
            set { m_PreampOff_66dB = value; }
            get { return m_PreampOff_66dB; }
        }

        public Double PreampOff_68dB 
        {
            set { m_PreampOff_68dB = value; }
            get { return m_PreampOff_68dB; }
        }

        public Double PreampOff_70dB 
        {
           set { m_PreampOff_70dB = value; }
           get { return m_PreampOff_70dB; }
        }
        #endregion
    }
    #endregion PAACalibrationDataInformation

    #region PAAAlignmentPointInformation
    /// <summary>
    /// Records one alignment point: its index, DAC value, band, preamp route, frequency, mechanical
    /// and electronic attenuation, and the measured and calibrated amplitudes. No property checks
    /// or derives anything; every value is stored exactly as set.
    /// </summary>
    public class PAAAlignmentPointInformation
    {
        #region Data Members
        private int                        m_Index;
        private int                        m_DACValue;
        private MixFreqBandRouteSelectEnum m_FrequencyBand;
        private FESignalRoute.PreampRouteSelectEnum       m_PreampRoute;
        private Double                     m_Frequency;
        private Double                     m_MechAttenuator;
        private Double                     m_ElecAttenuator;
        private Double                     m_AmplitudeMeasured;
        private Double                     m_AmplitudeCalibrated;
        #endregion

        #region Constructor, Indexers, and Properties
        /// <summary>
        /// The defaults are index 0, band RFBand0 and preamp bypassed, with all numbers at zero.
        /// </summary>
        public PAAAlignmentPointInformation()
        {
            m_Index               = 0;
            m_DACValue            = 0;
            m_FrequencyBand       = MixFreqBandRouteSelectEnum.RFBand0;
            m_PreampRoute         = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
            m_Frequency           = 0.0;
            m_MechAttenuator      = 0.0;
            m_ElecAttenuator      = 0.0;
            m_AmplitudeMeasured   = 0.0;
            m_AmplitudeCalibrated = 0.0;
        }

        public int Index
        {
            get { return m_Index; }
            set { m_Index = value; }
        }

        public int DACValue
        {
            get { return m_DACValue; }
            set { m_DACValue = value; }
        }

        public MixFreqBandRouteSelectEnum FrequencyBand
        {
            get { return m_FrequencyBand; }
            set { m_FrequencyBand = value; }
        }

        public FESignalRoute.PreampRouteSelectEnum PreampRoute
        {
            get { return m_PreampRoute; }
            set { m_PreampRoute = value; }
        }

        public Double Frequency
        {
            get { return m_Frequency; }
            set { m_Frequency = value; }
        }

        public Double MechAttenuator
        {
            get { return m_MechAttenuator; }
            set { m_MechAttenuator = value; }
        }

        public Double ElecAttenuator
        {
            get { return m_ElecAttenuator; }
            set { m_ElecAttenuator = value; }
        }

        public Double AmplitudeMeasured
        {
            get { return m_AmplitudeMeasured; }
            set { m_AmplitudeMeasured = value; }
        }

        public Double AmplitudeCalibrated
        {
            get { return m_AmplitudeCalibrated; }
            set { m_AmplitudeCalibrated = value; }
        }
        #endregion
    }
    #endregion PAAAlignmentPointInformation

    #region HashtableKey
    /// <summary>
    /// A key made of a preamp route, an attenuator value and a temperature factor, each reduced to
    /// a short index. Inside IfBwSwitchingGain the unqualified name HashtableKey resolves to that
    /// class's nested key, not this one.
    /// </summary>
    public class HashtableKey
    {
        #region Data Members
        private short m_PreampRouteIndex;
        private short m_AttenuatorValueIndex;
        private short m_TemperatureFactorIndex;
        #endregion

        #region Constructor, Indexers, and Properties
        /// <summary>
        /// The casts truncate toward zero, so attenuator values of 10.2 and 10.8 both become index
        /// 10 and produce equal keys.
        /// </summary>
        public HashtableKey(FESignalRoute.PreampRouteSelectEnum PreampRoute, double AttenuatorValue, int TemperatureFactor)
        {
            m_PreampRouteIndex      = (short)(int)PreampRoute;
            m_AttenuatorValueIndex  = (short)AttenuatorValue;
            m_TemperatureFactorIndex = (short)TemperatureFactor;
        }

        public override int GetHashCode()
        {
            // Beware of numbers <0, because they promote to 32 bits sign extended,
            // and then collide with other numbers.
            return (ushort)(m_PreampRouteIndex << 16) |
                (ushort)(m_AttenuatorValueIndex << 8) |
                (ushort)m_TemperatureFactorIndex;
        }
        #endregion Constructors

        #region TypeCast methods
        // Must cast this as the more specific type!
        public override bool Equals(System.Object arg)   // Not object
        {
            // Two keys are equal when all three short indices match.
            HashtableKey aHashtableKey = (HashtableKey)arg;

            return ((m_PreampRouteIndex == aHashtableKey.m_PreampRouteIndex) &&
                (m_AttenuatorValueIndex == aHashtableKey.m_AttenuatorValueIndex) &&
                (m_TemperatureFactorIndex == aHashtableKey.m_TemperatureFactorIndex));
        }
        #endregion
    }
    #endregion HashtableKey

    #region IfBwSwitchingGain
    /// <summary>
    /// Measures and caches the gain offset between the reference IF bandwidth and a target
    /// bandwidth. The cache is keyed on bandwidth, route, dither and variable attenuation, and each
    /// entry is reused until its BandwidthInfo expires. The virtual hooks let derived classes save
    /// and restore extra state and adjust the acquisition config.
    /// </summary>
    public class IfBwSwitchingGain : SnapshotAlignment
    {
        #region Data Members
        /// <summary>
        /// The number of complex points read and averaged per pass. This matches the
        /// AcquisitionPoints set on the alignment config.
        /// </summary>
        private const  int           sm_AcqCount           = 20;
        /// <summary>
        /// A pass counts as stable only when the standard deviation of its 20 magnitudes, in dB, is
        /// at or below this value.
        /// </summary>
        private const  double        sm_DeviationTolerance = 0.1;
        /// <summary>
        /// Each unstable pass adds this many seconds (1 ms) to the RBW settling time before the
        /// next pass.
        /// </summary>
        private const  double        sm_SettlingTimeIncrease = 0.001;
        /// <summary>
        /// Once loopCount passes this value and the pass is still unstable, success is cleared.
        /// Each loop therefore runs at most 12 passes (loopCount 0 through 11).
        /// </summary>
        private const  int           sm_MaxLoopCount = 10;

        /// <summary>
        /// The age limit handed to each new BandwidthInfo, which governs when a cached delta is
        /// measured again.
        /// </summary>
        private readonly TimeSpan    sm_AlignInterval = new TimeSpan(0, 10, 0); // 600 seconds
        private SacqIQGenerator      m_IQGenerator;
        private SAAifSignalRoute     m_AifSignalRoute;
        private AlignmentSequenceGenerator m_SequenceGenerator;
        private GainCompensator      m_GainCompensator;
        private TriggerOutManager    m_TriggerOutManager;
        private IFFreqRespCompensator m_IFFreqRespCompensator;
        private ToronadoAnalogDemodControl   m_ToronadoAnalogDemodControl;
        private CompensatorList       m_CompensatorList;
        private ToronadoTrigger      m_ToronadoTrigger;

        /// <summary>
        /// The largest change in mean level, in dB, between two consecutive passes that still
        /// counts as settled. It is protected so derived classes can change it.
        /// </summary>
        protected double             m_AmplitudeDelta = 0.01;
        /// <summary>
        /// Maps a nested HashtableKey to its BandwidthInfo. Entries are written only by
        /// getGainError and removed only by Clear.
        /// </summary>
        private System.Collections.Hashtable   m_SavedGains;
        #endregion

        #region Constructors and Hardware
        public IfBwSwitchingGain() : base()
        {
            m_SavedGains = new System.Collections.Hashtable();
        }

        /// <summary>
        /// Each device is looked up by name and cast with as, so a missing or differently typed
        /// entry leaves its field null. getGainError null-checks only the IF frequency-response
        /// compensator, the Toronado trigger and the analog demod control; it uses the others
        /// directly, so Bind must find them.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_AifSignalRoute        = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
            m_IQGenerator           = hwMgr.GetHardware("SacqIQGenerator") as SacqIQGenerator;
            m_SequenceGenerator     = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;
            m_GainCompensator       = hwMgr.GetHardware("GainCompensator") as GainCompensator;
            m_TriggerOutManager     = hwMgr.GetHardware("TriggerOutManager") as TriggerOutManager;
            m_IFFreqRespCompensator = hwMgr.GetHardware("IFFreqRespCompensator") as IFFreqRespCompensator;
            m_ToronadoAnalogDemodControl = hwMgr.GetHardware("ToronadoAnalogDemodControl") as ToronadoAnalogDemodControl;
            m_ToronadoTrigger       = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
            m_CompensatorList       = hwMgr.GetHardware("CompensatorList") as CompensatorList;
        }
        #endregion

        #region Clear     
        /// <summary>
        /// Clears the saved database.
        /// </summary>
        public virtual void Clear()
        {
            // Empties the cache, so the next getGainError call measures again for every key.
            m_SavedGains.Clear();
        }
        #endregion

        #region GainError
        /// <summary>
        /// Leaves the internal sweep disabled during the alignment and uses the bound IQ generator.
        /// </summary>
        public virtual double getGainError(AbortHandler abortHandler)
        {
            return getGainError(abortHandler, false);
        }

        /// <summary>
        /// Uses the IQ generator obtained in Bind.
        /// </summary>
        public virtual double getGainError(AbortHandler abortHandler, bool intSweepOnDuringAlignment)
        {
            return getGainError(m_IQGenerator, abortHandler, intSweepOnDuringAlignment);
        }

        public virtual double getGainError(SacqIQGenerator iqGenerator, 
                                           AbortHandler abortHandler, bool intSweepOnDuringAlignment)
        {      
            // The generator's current config and result are kept so that the finally block can
            // reconfigure it exactly as it was.
            SacqIQConfig origConfig = iqGenerator.CurrentConfig as SacqIQConfig;
            SacqIQResult origResult = iqGenerator.CurrentResult as SacqIQResult;
            ADCDitherMode ditherMode = m_AifSignalRoute.AifDitherMode;
            AifSignalRouteEnums.AifSignalRouteSelectEnum aifRoute = m_AifSignalRoute.AifSignalRoute;
            // The attenuation is truncated to whole dB before it goes into the key, so 10.7 dB and
            // 10.2 dB share a cache entry.
            int varAttenInDB = (int)m_AifSignalRoute.AifVarAttenInDB;

            // The bandwidth computed from the current config's parameters is both part of the
            // cache key and the bandwidth measured in the second loop.
            double ifBw = iqGenerator.PreviewIfBandwidth(origConfig.IfBw, origConfig.SampleTime, origConfig.IfBwType, origConfig.IfWideMax, origConfig.IFType, origConfig.ArbitrarySampleRate);
            HashtableKey key = new HashtableKey(ifBw, aifRoute, ditherMode, varAttenInDB);

            // The Hashtable indexer yields null for a key it does not hold, and the cast of null
            // succeeds, so a cache miss reaches the null check.
            BandwidthInfo bwInfo = (BandwidthInfo)this.m_SavedGains[key];
            if (bwInfo == null)
            {
                // A new entry is not put in the table here; it is stored only after the
                // measurement below succeeds or fails.
                bwInfo = new BandwidthInfo(sm_AlignInterval);
            }
   
            // A measurement runs only when the entry reports Expired; otherwise the stored Delta
            // is returned without touching the hardware.
            if (bwInfo.Expired)
            {
                // A snapshot of every compensator's state, which the finally block restores
                // whatever happens in the try.
                System.Collections.Hashtable origCompensatorStates = m_CompensatorList.SaveState();
           
                if (m_IFFreqRespCompensator != null)
                {
                    // The compensator stays locked for the whole measurement and is unlocked first
                    // thing in the finally block.
                    m_IFFreqRespCompensator.Lock();
                    bool savedIFCompState = m_IFFreqRespCompensator.CompensationState;
                }

                // These locals start with defined values because the finally block writes them
                // back to the hardware.
                double prevRBWSettling = 0d;
                HADS.AifSignalRouteEnums.StepGainSelectEnum stepGain = HADS.AifSignalRouteEnums.StepGainSelectEnum.StepGainDisabled;
                HADS.AifSignalRouteEnums.IFInputRouteSelectEnum ifInputRoute = HADS.AifSignalRouteEnums.IFInputRouteSelectEnum.UserInput;
                HADS.AifSignalRouteEnums.IFCalSignalLevelSelectEnum ifCalSignalLevel = HADS.AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalHigh;
                AlignmentSequenceGenerator.AlignmentSequenceTypes alignmentIQSeq = AlignmentSequenceGenerator.AlignmentSequenceTypes.CW22pt5MHzSignal;
                bool enableAlignmentIQSeq = false;

                // Trigger out settings:
                TriggerOutConfig savedTrigger1OutConfig = new TriggerOutConfig();
                TriggerOutConfig savedTrigger2OutConfig = new TriggerOutConfig();
                TriggerOutType savedTrigger1OutType = TriggerOutType.AlwaysHigh;
                TriggerOutType savedTrigger2OutType = TriggerOutType.AlwaysHigh;
                bool success = true;

                CodeTimer calConfigureCodetimer = new CodeTimer();
       
                StringBuilder strBDcbias = new StringBuilder();

                // Any failure inside the try stores a zero delta and rethrows, while the finally
                // block restores all saved hardware state.
                try
                {
                    // Disable IF and RF comp for this alignment
                    m_CompensatorList.SetState(CompensatorListTypes.RFCompensation, false);
                    // RF and IF compensation are both turned off so that the acquisitions see the
                    // raw IF path.
                    m_CompensatorList.SetState(CompensatorListTypes.IFCompensation, false);

                    if (intSweepOnDuringAlignment == false)
                    {
                        // The internal sweep is switched off unless the caller asked to keep it
                        // running; the finally block switches it back on with Set(1).
                        ml_IntSwpEnable.Set(0);
                    }

                    // Set trigger for sequence generator
                    savedTrigger1OutConfig.copyFrom(m_TriggerOutManager.CurrentTrigger1OutConfig);
                    // The current trigger-out configs are copied, their settings saved, and both
                    // outputs switched to IQMeasurement. The same config objects are reused to
                    // restore the saved settings later.
                    savedTrigger2OutConfig.copyFrom(m_TriggerOutManager.CurrentTrigger2OutConfig);
                    savedTrigger1OutType = savedTrigger1OutConfig.TriggerOutSetting;
                    savedTrigger2OutType = savedTrigger2OutConfig.TriggerOutSetting;
                    savedTrigger1OutConfig.TriggerOutSetting = TriggerOutType.IQMeasurement;
                    savedTrigger2OutConfig.TriggerOutSetting = TriggerOutType.IQMeasurement;
                    m_TriggerOutManager.SetupTrigger1Out(savedTrigger1OutConfig);
                    m_TriggerOutManager.SetupTrigger2Out(savedTrigger2OutConfig);

                    // Save and change the IF signal route settings:
                    stepGain = m_AifSignalRoute.StepGain;
                    ifInputRoute = m_AifSignalRoute.IFInputRoute;
                    ifCalSignalLevel = m_AifSignalRoute.IFCalSignalLevel;           
                    alignmentIQSeq = m_SequenceGenerator.AlignmentSequence;
                    enableAlignmentIQSeq = m_SequenceGenerator.EnableAlignmentSequence;

                    // The global RBW settling time is overwritten on every pass, so its original
                    // value is kept for the finally block.
                    prevRBWSettling = HadsHardwareSettling.Instance.RBWSettlingTimeSec;
                    // This hook runs after the route settings are captured and before dither,
                    // route and step gain are changed, so an override sees the caller's original
                    // state.
                    saveCurrentState();
                    // The reference measurement always uses dither on, the NarrowBandSwept3 route
                    // and step gain disabled, whatever the caller had set.
                    m_AifSignalRoute.AifDitherMode = ADCDitherMode.ADCDitherOn;
                    m_AifSignalRoute.AifSignalRoute = HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept3;
                    m_AifSignalRoute.StepGain = HADS.AifSignalRouteEnums.StepGainSelectEnum.StepGainDisabled;

                    // Switches the IF input to the internal CW calibration tone at the high level,
                    // so both loops measure the same known signal.
                    this.EnableCalibaratorForFastAlingment();

                    // This config describes the reference acquisition: 20 points at the reference
                    // IF bandwidth with a flattop filter, no video decimation, and triggering on
                    // the settled IF strobe.
                    SacqIQConfig alignConfig = new SacqIQConfig();
                    alignConfig.DIFHwType = DIFHwTypes.BorisHWConfig;
                    alignConfig.AcquisitionPoints = 20;
                    alignConfig.IfBw = ToronadoDigitalIf.ReferenceIFBWInHz;
                    alignConfig.IfBwType = IfBwTypeSELECT.ifbwFLATTOP;
                    alignConfig.IfWideMax = false;
                    alignConfig.VideoDecimation = 1;
                    alignConfig.VideoDecimationMode = AutoManual.Manual;
                    alignConfig.TriggerDelaySec = 0.0;
                    alignConfig.UseCorrections = false;             // Don't apply Pgain corrections - we want the raw IF measurement.
                    alignConfig.TriggerConfig.TriggerType = TriggerSource.IFStrobe;
                    alignConfig.TriggerConfig.UseSettled = true;
                    alignConfig.TriggerConfig.AutoTrigger = 0;
                    // The front-end gain is taken from the gain compensator's current dither level
                    // fraction. It is read again before the second loop because that loop runs
                    // with the caller's dither mode.
                    alignConfig.FeGain = m_GainCompensator.CurrentDitherLevelFractionInDB;
                    // This hook runs after the config is complete and before EarlyConfigure, so an
                    // override can change any field.
                    AdjustSettingInAcq(alignConfig);
       
                    // Set up for actual acquisition and processing       
                    SacqIQResult iqResult = new SacqIQResult();
                    // The result buffer holds AcquisitionPoints complex samples, stored
                    // interleaved as real and imaginary values.
                    iqResult.Signal = new IQSignal(alignConfig.AcquisitionPoints, m_SegmentedMemoryPool);

                    // The magnitude array is reused by both loops for their 20 values in dB.
                    double[] magnitude = new double[sm_AcqCount];

                    double mean = 0.0;
                    double std = 0.0;
                    // The reference loop starts at the reference settling time and adds
                    // sm_SettlingTimeIncrease after each unstable pass.
                    double ifBWSettling = ToronadoDigitalIf.ReferenceIFBWSettlingInSecs; // For initial loop
                    int loopCount = 0;

                    // to set the Hardware structures.
                    success &= (iqGenerator.EarlyConfigure(alignConfig, iqResult));
                    double prevDoneRead = 0.0;

                    bool settled = false;

                    do
                    {
                        calConfigureCodetimer.Start();
                        mean = 0.0;
                        success &= (iqGenerator.LateConfigure(abortHandler));
                        // The settling time is applied after LateConfigure and before the trigger
                        // is set up, so each pass uses the value raised by the previous pass.
                        HadsHardwareSettling.Instance.RBWSettlingTimeSec = ifBWSettling;
                        success &= (iqGenerator.SetupTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK);
                        success &= (iqGenerator.ArmTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK); // verify that these were successful
						success &= (iqGenerator.VerifyTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK);
                        success &= (iqGenerator.AutoRetrieval(abortHandler));
                        success &= (iqGenerator.DoneWithHw());
                        success &= (iqGenerator.FinalPostProcess());

                        // Get acquisition:
                        double[] acqData = (double[])iqResult.Signal.Data.Buffer;
                        int offset = iqResult.Signal.Data.Offset;
                        // Sample i is read from offset + 2i (real) and offset + 2i + 1
                        // (imaginary).
                        for (int iGainAcqPoint = 0; iGainAcqPoint < IfBwSwitchingGain.sm_AcqCount; iGainAcqPoint++)
                        {
                            double reAmp = acqData[offset + iGainAcqPoint * 2];
                            double imAmp = acqData[offset + iGainAcqPoint * 2 + 1];
                            double magSquared = reAmp * reAmp + imAmp * imAmp;
                            if (magSquared != 0.0)
                            {
                                // The power in dB is offset by 10. For example, re = 0.1 and im =
                                // 0 give magSquared = 0.01, so 10 * (-2) + 10 = -10.
                                magnitude[iGainAcqPoint] = 10 * Math.Log10(magSquared) + 10;
                                mean += magnitude[iGainAcqPoint];
                            }
                            else
                            {
                                // A zero sample would make Log10 return negative infinity, so it
                                // is floored at -174 dB to keep the mean and standard deviation
                                // finite.
                                magnitude[iGainAcqPoint] = -174.0;
                                mean += -174.0;
                            }
                        }
                        mean = mean / IfBwSwitchingGain.sm_AcqCount;

                        // The spread of the 20 magnitudes around this pass's mean.
                        std = FindStandardDeviation(mean, magnitude, IfBwSwitchingGain.sm_AcqCount);

                        // The first pass can never be settled because it has nothing to compare
                        // with, so at least two passes always run. For example, means of -10.000
                        // and -10.005 differ by 0.005, which is under the default 0.01, so the
                        // second pass is settled.
                        settled = (loopCount > 0) && Math.Abs(mean - prevDoneRead) < m_AmplitudeDelta;
       
                        if (loopCount > 0)
                        {
                            // For each pass after the first, records the standard deviation, the
                            // change in mean and the elapsed time.
                            strBDcbias.Append(String.Format("{0:e}", std));
                            strBDcbias.Append(",");
                            strBDcbias.Append(Math.Abs(mean - prevDoneRead));
                            strBDcbias.Append(",");    
                            strBDcbias.Append(String.Format("Time: {0} sec", calConfigureCodetimer.Stop()));
                        }

                        // An unstable or unsettled pass lengthens the settling time. After
                        // loopCount 10 it clears success, which ends the loop and later triggers
                        // the throw.
                        if ((std > sm_DeviationTolerance) || !settled)
                        {
                            ifBWSettling += IfBwSwitchingGain.sm_SettlingTimeIncrease;
                            if (loopCount > IfBwSwitchingGain.sm_MaxLoopCount)
                            {
                                success = false;
                            }
                        }

                        prevDoneRead = mean;

                        loopCount++;
                    } while (((std > sm_DeviationTolerance) || !settled) && success);

                    // Set the switch back 
                    m_AifSignalRoute.AifDitherMode = ditherMode;
                    // The caller's dither mode and route are put back so that the target
                    // measurement reflects the caller's configuration.
                    m_AifSignalRoute.AifSignalRoute = aifRoute;

                    // Now shift to fast BW
                    alignConfig.IfBw = ifBw;
                    alignConfig.IfBwType = origConfig.IfBwType;
                    alignConfig.IfWideMax = origConfig.IfWideMax;
                    alignConfig.TriggerDelaySec = 0;
                    alignConfig.FeGain = m_GainCompensator.CurrentDitherLevelFractionInDB;

                    loopCount = 0;
                    double sweptMean = 0.0;
                    // The settling time starts at the larger of the caller's RBW settling time and
                    // the reference settling time.
                    ifBWSettling = Math.Max(prevRBWSettling, ToronadoDigitalIf.ReferenceIFBWSettlingInSecs);

                    // set up the hardware structures
                    success &= (iqGenerator.EarlyConfigure(alignConfig, iqResult));
                    double compensatedDoneRead = 0;
                    settled = false;
                    do
                    {
                        calConfigureCodetimer.Start();
                        sweptMean = 0.0;
                        // After the first pass, the trigger from the previous pass is shut down
                        // before the hardware is reconfigured.
                        if ((loopCount > 0) && (m_ToronadoTrigger != null))
                        {
                            m_ToronadoTrigger.ShutdownTrigger(alignConfig.TriggerConfig);
                        }
                        success &= (iqGenerator.LateConfigure(abortHandler));
                        HadsHardwareSettling.Instance.RBWSettlingTimeSec = ifBWSettling;
                        success &= (iqGenerator.SetupTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK);
                        success &= (iqGenerator.ArmTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK); // verify that these were successful
						success &= (iqGenerator.VerifyTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK);
                        success &= (iqGenerator.AutoRetrieval(abortHandler));
                        success &= (iqGenerator.DoneWithHw());
                        success &= (iqGenerator.FinalPostProcess());

                        // Get acquisition:
                        double[] acqData = (double[])iqResult.Signal.Data.Buffer;
                        int offset = iqResult.Signal.Data.Offset;
                        for (int iAcq = 0; iAcq < IfBwSwitchingGain.sm_AcqCount; iAcq++)
                        {
                            double reAmp = acqData[offset + iAcq * 2];
                            double imAmp = acqData[offset + iAcq * 2 + 1];
                            double magSquared = reAmp * reAmp + imAmp * imAmp;
                            if (magSquared != 0.0)
                            {
                                magnitude[iAcq] = 10 * Math.Log10(magSquared) + 10;
                                sweptMean += magnitude[iAcq];
                            }
                            else
                            {
                                magnitude[iAcq] = -174.0;
                                sweptMean += -174.0;
                            }
                        }
                        sweptMean /= IfBwSwitchingGain.sm_AcqCount;

                        std = FindStandardDeviation(sweptMean, magnitude, IfBwSwitchingGain.sm_AcqCount);
                        // As in the reference loop, a noisy pass adds 1 ms of settling time and
                        // fails once loopCount exceeds 10.
                        if (std > sm_DeviationTolerance)
                        {
                            ifBWSettling += IfBwSwitchingGain.sm_SettlingTimeIncrease;
                            if (loopCount > IfBwSwitchingGain.sm_MaxLoopCount)
                            {
                                success = false;
                            }
                        }

                        if (loopCount > 0)
                        {
                            // Records the same per-pass diagnostics as the reference loop.
                            strBDcbias.Append(std);
                            strBDcbias.Append(",");
                            strBDcbias.Append(Math.Abs(sweptMean - compensatedDoneRead));
                            strBDcbias.Append(",");      
                            strBDcbias.Append(String.Format("Time: {0} sec", calConfigureCodetimer.Stop()));
                        }
                        
                        // Settling needs two consecutive target means within m_AmplitudeDelta. An
                        // unsettled pass after loopCount 10 also clears success.
                        settled = (loopCount > 0) && (Math.Abs(sweptMean - compensatedDoneRead) < m_AmplitudeDelta);
                        if (!settled && (loopCount > IfBwSwitchingGain.sm_MaxLoopCount))
                        {
                            success = false;
                        }

                        compensatedDoneRead = sweptMean;

                        loopCount++;
                    } while (((std > sm_DeviationTolerance) || !settled) && success);

                    // A failed measurement is turned into an exception so that the catch block
                    // records a zero delta.
                    if (!success)
                    {
                        throw new Exception();
                    }

                    // The delta is the target-bandwidth mean minus the reference mean, in dB. For
                    // example, -10.30 minus -10.00 gives -0.30.
                    bwInfo.Delta = sweptMean - mean;

                    this.m_SavedGains[key] = bwInfo;
                    // The entry is stored before it is time-stamped; the stamp starts its validity
                    // interval.
                    bwInfo.StampTime();
                }
                catch (Exception)
                {
                    // On failure the entry is stored with a zero delta and its time reset before
                    // the exception is rethrown to the caller.
                    bwInfo.Delta = 0.0;
                    this.m_SavedGains[key] = bwInfo;
                    bwInfo.ResetTime();

                    throw;
                }
                finally
                {
                    // Restoration runs after every measurement attempt, successful or not, and
                    // never runs when a cached entry is returned.
                    if (m_IFFreqRespCompensator != null)
                    {
                        m_IFFreqRespCompensator.Unlock();
                    }

                    // Puts back the compensator states saved before compensation was disabled.
                    m_CompensatorList.RecallState(origCompensatorStates);
                  
                    // Calls the derived-class hook that matches the earlier saveCurrentState call.
                    RecallCurrentState();
                    HadsHardwareSettling.Instance.RBWSettlingTimeSec = prevRBWSettling;
                    m_AifSignalRoute.AifDitherMode = ditherMode;
                    m_AifSignalRoute.AifSignalRoute = aifRoute;
                    m_AifSignalRoute.StepGain = stepGain;
                    m_AifSignalRoute.IFInputRoute = ifInputRoute;
                    m_AifSignalRoute.IFCalSignalLevel = ifCalSignalLevel;
                    m_SequenceGenerator.AlignmentSequence = alignmentIQSeq;
                    m_SequenceGenerator.EnableAlignmentSequence = enableAlignmentIQSeq;
                    // Reconfigures the generator with the config and result captured at the start,
                    // so later acquisitions are not left in the alignment setup.
                    iqGenerator.EarlyConfigure(origConfig, origResult);  // put back original config
                    iqGenerator.LateConfigure(abortHandler);  // put back original config

                    if (intSweepOnDuringAlignment == false)
                    {
                        // Re-enables the internal sweep only when this method disabled it.
                        ml_IntSwpEnable.Set(1);
                    }

                    // restore the trigger out settings:
                    savedTrigger1OutConfig.TriggerOutSetting = savedTrigger1OutType;
                    savedTrigger2OutConfig.TriggerOutSetting = savedTrigger2OutType;
                    m_TriggerOutManager.SetupTrigger1Out(savedTrigger1OutConfig);
                    m_TriggerOutManager.SetupTrigger2Out(savedTrigger2OutConfig);

                    // Restart the ADCache if any Toronado Analog demod is running. 
                    if ((m_ToronadoAnalogDemodControl != null) && 
                        m_ToronadoAnalogDemodControl.GetDemodStatus())
                    {
                        m_ToronadoAnalogDemodControl.ADemodSync = true;
                    }
                }
            }
            // Returns either the freshly measured delta or the cached one.
            return bwInfo.Delta;
        }
        #endregion

        #region PrepareEnvironment
        /// <summary>
        /// Selects the internal CW calibration input at the high signal level. Derived classes can
        /// override it to use a different stimulus.
        /// </summary>
        public virtual void EnableCalibaratorForFastAlingment()
        {
            m_AifSignalRoute.IFInputRoute = AifSignalRouteEnums.IFInputRouteSelectEnum.IF22pt5MHzCWCal;
            m_AifSignalRoute.IFCalSignalLevel = AifSignalRouteEnums.IFCalSignalLevelSelectEnum.IFCalSignalHigh;
        }
        #endregion

        #region State
        /// <summary>
        /// An empty hook that is called before the alignment changes hardware; override it to save
        /// extra state.
        /// </summary>
        public virtual void saveCurrentState()
        {
        }

        /// <summary>
        /// An empty hook that is called in the finally block; override it to restore what
        /// saveCurrentState saved.
        /// </summary>
        public virtual void RecallCurrentState()
        {
        }

        /// <summary>
        /// An empty hook that can change the reference acquisition config before it is applied.
        /// </summary>
        public virtual void AdjustSettingInAcq(SacqIQConfig alignConfig)
        {
        }
        #endregion

        #region StandardDeviation

        /// <summary>
        /// Returns the population standard deviation (dividing by count, not count - 1) of the
        /// first count values. For example, {1, 3} with an average of 2 gives sqrt((1 + 1) / 2) =
        /// 1.
        /// </summary>
        public double FindStandardDeviation(double average, double[] data, int count)
        {
            double std = 0.0;

            for (int i = 0; i < count; ++i)
            {
                std += (data[i] - average) * (data[i] - average);
            }
            std /= count;
            std = Math.Sqrt(std);
            return std;
        }
        #endregion
        
        #region HashtableKey
        #region Data Members
        /// <summary>
        /// The cache key used by getGainError. Within IfBwSwitchingGain it hides the
        /// namespace-level HashtableKey of the same name.
        /// </summary>
        public class HashtableKey
        {
            private short m_IfBwIndex;
            private short m_GainPathIndex;
            private short m_Dither;
            private short m_VarAtten;
            #endregion

            #region Constructor, Indexers, and Properties
            public HashtableKey(double ifBw, HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum route, ADCDitherMode dither, int varAtten)
            {
                // Quantises the bandwidth onto a log scale with half-steps of ratio 1.1, so
                // bandwidths within about 5% of each other share an index. For example, 1 MHz
                // gives log base 1.1 of 1e6, about 144.95, so 2 * 144.95 + 0.5 = 290.4, which
                // truncates to 290.
                m_IfBwIndex   = (short)(2.0 * Math.Log(ifBw, 1.1) + 0.5);
                // The route and dither enum values, and the truncated attenuation, are stored as
                // shorts without further scaling.
                m_GainPathIndex = (short)route;
                m_Dither = (short)dither;
                m_VarAtten = (short)varAtten;
            }

            /// <summary>
            /// Packs the bandwidth index above bit 16, the route from bit 10, dither from bit 8 and
            /// attenuation in the low bits. For example, index 290 contributes 290 &lt;&lt; 16.
            /// </summary>
            public override int GetHashCode()
            {
                // Beware of numbers <0, because they promote to 32 bits sign extended,
                // and then collide with other numbers.
                return ((ushort)m_IfBwIndex << 16) |
                    ((ushort)m_GainPathIndex << 10) |
                    ((ushort)m_Dither << 8) |
                    (ushort)m_VarAtten;
            }
            #endregion Constructors

            #region TypeCast methods
            // Must cast this as the more specific type!
            public override bool Equals(System.Object arg)   // Not object
            {
                // Keys are equal only when the bandwidth index, route, dither mode and attenuation
                // all match.
                HashtableKey aHashtableKey = (HashtableKey)arg;

                return ((m_IfBwIndex == aHashtableKey.m_IfBwIndex) &&
                        (m_GainPathIndex == aHashtableKey.m_GainPathIndex) &&
                        (m_Dither == aHashtableKey.m_Dither) &&
                        (m_VarAtten == aHashtableKey.m_VarAtten));
            }
            #endregion
        }
        #endregion        
    }
    #endregion IfBwSwitchingGain
    #endregion Inner Classes
}
