/*
 * Turns calibration-file rows into gain corrections and IF attenuator settings for an RF signal
 * path. Bind looks up hardware objects by name and subscribes handlers to calibration-file change
 * events. Init sizes the IF attenuator tables and loads the high-band and temperature-slope files.
 * The handlers store each row into a field, list or hash table chosen by its row index. The
 * per-path helpers then pick one of those values by IF type and dual-IF setting.
 * ComputeAifAttenForAllSegments writes an IF attenuation into each sweep segment and SetupSweep
 * programs the attenuator from it. The GetFEGainInDB and GetIFGainInDB families sum measured
 * losses and system gains into a total path gain.
 */
using Agilent.Physics;
using Agilent.Physics.Logging;
using Keysight.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFileItem;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS.AifSignalRouteEnums;
using HADS.SigAcq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System;

namespace HADS
{
	/// <summary>
	/// Gain compensator for this signal path. Its state lives in protected fields filled by
	/// calibration-file event handlers and hardware lookups. The gain queries read those fields, so
	/// values stay at their initializers until the matching row has been delivered.
	/// </summary>
	public class SAGainCompensator : GainCompensator
	{
		#region member variables

		/// <summary>
		/// Hardware abstractions resolved by name in Bind. Each stays null when the hardware
		/// manager has no such object or it has another type, which is how the code tells which IF
		/// paths and front-end parts this instrument has.
		/// </summary>
		protected AifSignalRoute m_AuxWBAifSignalRoute;
		protected AifSignalRoute m_WBAifSignalRoute;
		protected Dif40SignalRoute m_Dif40SignalRoute;
		protected SAAifSignalRoute m_AifSignalRoute;
        /// <summary>
        /// Selects which family of per-path system gains, attenuators and references the gain and
        /// attenuation methods use. Set only through the IFType property.
        /// </summary>
        protected IFTypes m_IFType;
        /// <summary>
        /// Distinguishes dual from single wideband IF operation; for WideBand it selects the
        /// DualWBIF gain fields and the Aif500 instead of the Aif255 attenuation file.
        /// </summary>
        protected AIFSignalRouteConfig.DualIFConfiguration m_DualIFSetting;
		protected Gain m_RFPreampGain;
		protected Gain m_UWPreampGain;
		protected Gain m_MechAttenuator;
		protected Gain m_AifVarAttenuator;
		protected FESignalRoute m_FESignalRoute;
		protected FreqRespCompensator m_freqRespComp;
		protected RFIOControl m_RFIOControl;
		protected Gain m_ElecAttenuator;
		protected EconomyPAACompensator m_PAACompensator;

        /// <summary>
        /// Count constant declared with the other fields.
        /// </summary>
        protected uint NUM_FREQ_BANDS = 5;
		/// <summary>
		/// Clipping headroom for the current segment's mixing band, set in SetupSweepIntMix from
		/// the headroom list.
		/// </summary>
		protected double m_CurrentClippingHeadroomInDB;
		/// <summary>
		/// System gain chosen by SetupSystemGain for the current front-end route; GetIFGainInDB
		/// adds it when compensation is on.
		/// </summary>
		protected double m_CurrentSystemGainInDB;
		/// <summary>
		/// Alignment temperature that goes with m_CurrentSystemGainInDB; bypass routes set it to a
		/// fixed 25.
		/// </summary>
		protected double m_CurrentSystemGainTempInC = 25;
		/// <summary>
		/// Copied by SetupSystemGain from whichever per-path snapshot matches the chosen system
		/// gain, and subtracted from the live AIF path delta in GetCurrentAifRefPathGainDelta.
		/// </summary>
		protected double m_CurrentSysGainAifPathGainDelta; // Current system gain air path gain delta.
		/// <summary>
		/// Narrowband low-band nominal system gain with its alignment temperature and the AIF path
		/// delta snapshot taken when the row arrived.
		/// </summary>
		protected double m_lowBandNominalSystGainInDB = 0;
		protected double m_tempLowBandNominalSystGainInC = 25;
		protected double m_LowBandNominalSysGainAifPathGainDelta = 0;
		/// <summary>
		/// Narrowband low-band preamp system gain, temperature and delta snapshot, filled from row
		/// 1 of the low-band alternate-paths file.
		/// </summary>
		protected double m_lowBandPreampSystGainInDB = 0;
		protected double m_tempLowBandPreampSystGainInC = 25;
		protected double m_LowBandPreampSysGainAifPathGainDelta = 0;
		/// <summary>
		/// Flatness loss of the current segment, rebuilt in SetupSweepIntMix from the segment's
		/// minimum flatness loss and temperature term, each only if that correction is enabled.
		/// </summary>
		protected double m_CurrentFlatnessLossInDB = 0;
		/// <summary>
		/// Live calibration item created in Bind. Every narrowband system gain handler copies its
		/// Value into a per-path delta field, so later drift can be measured against the value seen
		/// at alignment.
		/// </summary>
		protected CalFileDoubleItem m_CurrentAifPathGainDelta;
		/// <summary>
		/// Measured mechanical attenuator loss on the AC-coupled path, taken from the mechanical
		/// attenuator file row that maps to index 36 after the date row is skipped.
		/// </summary>
		protected double m_MeasuredMechAttenACPathValueInDB;
        protected double m_rfpMeasuredMechAttenACPathValueInDB;
        /// <summary>
        /// IF attenuation computed per RF preselector filter band, indexed by the band's integer
        /// value. Allocated in Bind only when both the front end and RF preselector exist, and
        /// reset to 0 at the start of ComputeAifAttenForAllSegments.
        /// </summary>
        protected double[] m_rfpCalculatedAifAttenValueInDBPerPath;
        /// <summary>
        /// Clipping headroom per mixing band, indexed by the integer value of the band enum; row n
        /// of the headroom file lands at index n - 1.
        /// </summary>
        protected List<double> m_clippingHeadroomInDB;
		/// <summary>
		/// Measured electronic attenuator loss per step, filled by
		/// ElecAttenMeasuredAttenuationRowChanged. It is created in Bind only when the electronic
		/// attenuator exists.
		/// </summary>
		protected List<double> m_measuredElecAttenValueInDB;
		/// <summary>
		/// Declared list for auto-gain measurements; GetMeasuredAutoGainValueInDB returns 0 without
		/// reading it.
		/// </summary>
		protected List<double> m_measuredAutoGainValueInDB;
        /// <summary>
        /// RF-preselector counterparts of the measured electronic and mechanical attenuator tables,
        /// used by the RF preselector gain paths.
        /// </summary>
        protected List<double> m_rfpMeasuredElecAttenValueInDB;
		/// <summary>
		/// Measured mechanical attenuator loss per step, indexed by setting divided by step size.
		/// </summary>
		protected List<double> m_measuredMechAttenValueInDB;
        protected List<double> m_rfpMeasuredMechAttenValueInDB;
		/// <summary>
		/// Reusable buffer for the system gain offset key, cleared and rebuilt for each recomputed
		/// segment.
		/// </summary>
		protected StringBuilder m_HashIndex;
		/// <summary>
		/// System gain offsets keyed by mixing band name plus an optional "PA1" (preamp) or "EA1"
		/// (electronic attenuator) suffix, as built by SystemGainOffsetRowChanged.
		/// </summary>
		protected Hashtable m_SystemGainOffsetHT;

		/// <summary>
		/// Variable attenuators of the medium-band, wideband and auxiliary wideband IF paths; they
		/// supply the min and max limits in ComputeAifAttenForAllSegments.
		/// </summary>
		protected Gain m_Dif40AifVarAttenuator;
		protected Gain m_WBAifVarAtten;
		protected Gain m_AuxWBAifVarAtten;
		/// <summary>
		/// Microwave preselector; its route decides between the preselected and preselector-bypass
		/// high-band gains.
		/// </summary>
		protected Preselector m_Preselector;

		/// <summary>
		/// ADC dither; its current dither level fraction is added to the narrowband IF gain.
		/// </summary>
		protected AdcDither m_AdcDither;
        /// <summary>
        /// Narrowband system gains per front-end path, each filled from one row of its calibration
        /// file.
        /// </summary>
        protected double m_lowBandEAttenSystGainInDB = 0;
        protected double m_highBandNominalSystGainInDB = 0;
        protected double m_highBandPreampSystGainInDB = 0;
        protected double m_highBandPreselBypassSystGainInDB = 0;
        protected double m_highBandPreampPreselBypassSystGainInDB = 0;
        protected double m_lowNoiseHighBandNominal = 0;
        protected double m_lowNoisePreselBypassHighBandNominal = 0;
        protected double m_eCalSystGainInDB = 0;

        // Mech atten bypass
        protected double m_lowBandMechAttenBypassSystGain;
        /// <summary>
        /// Narrowband gains for routes with the mechanical attenuator bypassed, filled by
        /// BypassPathSystemGainsRowChanged.
        /// </summary>
        protected double m_highBandMechAttenBypassSystGain;
        protected double m_lowNoiseMechAttenBypassSystGain;
        protected double m_lowBandMechAttenBypassPreampSystGain;
        protected double m_highBandMechAttenBypassPreampSystGain;
        protected double m_highBandMechAttenBypassPreampPreselBypassSystGain;
        protected double m_highBandMechAttenBypassPreselBypassSystemGain;

        /// <summary>
        /// Medium-band IF versions of the per-path system gains, returned by the helpers for
        /// IFTypes.MedBandWide.
        /// </summary>
        protected double m_MBIF_EcalSystemGainInDB = 0;
        protected double m_MBIF_LowBandNominalSystemGainInDB = 0;
        protected double m_MBIF_LowBandPreampSystemGainInDB = 0;
        protected double m_MBIF_LowBandElecAttenSystemGainInDB = 0;
        protected double m_MBIF_HighBandNominalSystemGainInDB = 0;
        protected double m_MBIF_HighBandPreampSystemGainInDB = 0;
        protected double m_MBIF_HighBandPreselBypassSystemGainInDB = 0;
        protected double m_MBIF_HighBandPreampPreselBypassSystemGainInDB = 0;
        protected double m_MBIF_LowNoiseHighBandNominal = 0;
        protected double m_MBIF_LowNoisePreselBypassHighBandNominal = 0;

        // Mech atten bypass
        protected double m_MBIF_lowBandMechAttenBypassSystGain;
        /// <summary>
        /// Medium-band IF gains for mechanical-attenuator bypass routes.
        /// </summary>
        protected double m_MBIF_highBandMechAttenBypassSystGain;
        protected double m_MBIF_lowNoiseMechAttenBypassSystGain;
        protected double m_MBIF_lowBandMechAttenBypassPreampSystGain;
        protected double m_MBIF_highBandMechAttenBypassPreampSystGain;
        protected double m_MBIF_highBandMechAttenBypassPreampPreselBypassSystGain;
        protected double m_MBIF_highBandMechAttenBypassPreselBypassSystemGain;

        /// <summary>
        /// Wideband IF system gains used when the dual-IF setting is not Dual.
        /// </summary>
        protected double m_WBIF_EcalSystemGainInDB = 0;
        protected double m_WBIF_LowBandNominalSystemGainInDB = 0;
        protected double m_WBIF_LowBandPreampSystemGainInDB = 0;
        protected double m_WBIF_LowBandElecAttenSystemGainInDB = 0;
        protected double m_WBIF_HighBandNominalSystemGainInDB = 0;
        protected double m_WBIF_HighBandPreampSystemGainInDB = 0;
        protected double m_WBIF_HighBandPreselBypassSystemGainInDB = 0;
        protected double m_WBIF_HighBandPreampPreselBypassSystemGainInDB = 0;
        protected double m_WBIF_LowNoiseHighBandNominal = 0;
        protected double m_WBIF_LowNoisePreselBypassHighBandNominal = 0;

        // Mech atten bypass
        protected double m_WBIF_lowBandMechAttenBypassSystGain;
        /// <summary>
        /// Wideband IF gains for mechanical-attenuator bypass routes.
        /// </summary>
        protected double m_WBIF_highBandMechAttenBypassSystGain;
        protected double m_WBIF_lowNoiseMechAttenBypassSystGain;
        protected double m_WBIF_lowBandMechAttenBypassPreampSystGain;
        protected double m_WBIF_highBandMechAttenBypassPreampSystGain;
        protected double m_WBIF_highBandMechAttenBypassPreampPreselBypassSystGain;
        protected double m_WBIF_highBandMechAttenBypassPreselBypassSystemGain;

        /// <summary>
        /// Wideband IF system gains used when the dual-IF setting is Dual.
        /// </summary>
        protected double m_DualWBIF_EcalSystemGainInDB = 0;
        protected double m_DualWBIF_LowBandNominalSystemGainInDB = 0;
        protected double m_DualWBIF_LowBandPreampSystemGainInDB = 0;
        protected double m_DualWBIF_LowBandElecAttenSystemGainInDB = 0;
        protected double m_DualWBIF_HighBandNominalSystemGainInDB = 0;
        protected double m_DualWBIF_HighBandPreampSystemGainInDB = 0;
        protected double m_DualWBIF_HighBandPreselBypassSystemGainInDB = 0;
        protected double m_DualWBIF_HighBandPreampPreselBypassSystemGainInDB = 0;
        protected double m_DualWBIF_LowNoiseHighBandNominal = 0;

        /// <summary>
        /// Auxiliary wideband IF system gains, returned by the helpers for IFTypes.AuxWideBand.
        /// </summary>
        protected double m_AuxWBIF_EcalSystemGainInDB = 0;
        protected double m_AuxWBIF_LowBandNominalSystemGainInDB = 0;
        protected double m_AuxWBIF_LowBandPreampSystemGainInDB = 0;
        protected double m_AuxWBIF_LowBandElecAttenSystemGainInDB = 0;
        protected double m_AuxWBIF_HighBandNominalSystemGainInDB = 0;
        protected double m_AuxWBIF_HighBandPreampSystemGainInDB = 0;
        protected double m_AuxWBIF_HighBandPreselBypassSystemGainInDB = 0;
        protected double m_AuxWBIF_HighBandPreampPreselBypassSystemGainInDB = 0;
        protected double m_AuxWBIF_LowNoiseHighBandNominal = 0;
        protected double m_AuxWBIF_LowNoisePreselBypassHighBandNominal = 0;

        /// <summary>
        /// AIF path delta snapshots taken when the low-noise and mechanical-attenuator bypass
        /// narrowband gains arrive; SetupSystemGain copies one into
        /// m_CurrentSysGainAifPathGainDelta.
        /// </summary>
        protected double m_lowNoiseHighBandPathDelta;
        protected double m_lowBandMechAttenBypassPathDelta;
        protected double m_highBandMechAttenBypassPathDelta;
        protected double m_lowNoiseMechAttenBypassPathDelta;
        protected double m_lowBandMechAttenBypassPreampPathDelta;
        protected double m_highBandMechAttenBypassPreampPathDelta;
        protected double m_highBandMechAttenBypassPreampPreselBypassPathDelta;
        protected double m_highBandMechAttenBypassPreselBypassPathDelta;

        /// <summary>
        /// RF preselector hardware; when present Bind subscribes its calibration files and sizes
        /// its tables.
        /// </summary>
        protected RFPreselector m_RFPreselector;
        
        /// <summary>
        /// RF preselector low-band nominal system gains for narrowband, medium-band and wideband
        /// IF.
        /// </summary>
        protected double m_rfpreselLowBandNominalSystGainInDB = 0.0;
        protected double m_MBIF_rfpreselLowBandNominalSystGainInDB = 0.0;
        protected double m_WBIF_rfpreselLowBandNominalSystGainInDB = 0.0;
        /// <summary>
        /// RF preselector low-band gain with the electronic attenuator, from
        /// RFPreselLowBandAltPathsSystemGain.
        /// </summary>
        protected double m_rfpreselLowBandEAttenSystGainInDB = 0.0;
        /// <summary>
        /// Per-filter gain deltas keyed by band path strings: P0 without preamp, P1 with preamp,
        /// and P0 with electronic attenuation.
        /// </summary>
        protected Hashtable m_RFPFilterDeltaP0Ht;
        protected Hashtable m_RFPFilterDeltaP1Ht;
        protected Hashtable m_RFPFilterDeltaEAttenP0Ht;
        /// <summary>
        /// Offset subtracted from front-end gain whenever the RF preselector reports signal input 2
        /// selected.
        /// </summary>
        protected double m_rfpresel2ndInputOffsetInDB = 0.0;
        /// <summary>
        /// Alignment temperatures of the RF preselector low-band gains, returned by
        /// GetRFPreselTemperatureOfSystemGain.
        /// </summary>
        protected double m_rfpTempLowBandNominalSystGainInC = 25;
        protected double m_rfpTempLowBandEAttenSystGainInC = 25;
        /// <summary>
        /// Temperature slopes for RF preselector input paths and for the bypass route on input 2,
        /// keyed by strings from BandPathHashKey.
        /// </summary>
        protected Hashtable m_RFPreselSystemGainTempSlopeHT;
        protected Hashtable m_RFPreselBypassRf2SystemGainTempSlopeHT;

        /// <summary>
        /// Set in Bind when the medium-band, wideband or auxiliary wideband IF route exists.
        /// </summary>
        protected bool m_AlignMBIFPath = false;
        protected bool m_AlignWBIFPath = false;
        protected bool m_AlignAuxWBIFPath = false;

        /// <summary>
        /// Alignment temperatures per path, filled by TempOfSystemGainRowChanged from named rows;
        /// most start at 25.
        /// </summary>
        protected double m_tempLowBandEAttenSystGainInC = 25;
        protected double m_tempHighBandNominalSystGainInC = 25;
        protected double m_tempHighBandPreampSystGainInC = 25;
        protected double m_tempHighBandPreselBypassSystGainInC = 25;
        protected double m_tempHighBandPreampPreselBypassSystGainInC = 25;
        protected double m_tempECalSystGainInC = 25;
        protected double m_tempLowNoiseHighBandNominalGainInC = 0;
        protected double m_tempLowBandLowNoisePreampSystGainInC;
        protected double m_tempHighBandLowNoisePreampSystGainInC;
        protected double m_tempHighBandLowNoisePreampPreselBypassSystGainInC;

        /// <summary>
        /// Mechanical attenuator reference; GetFEGainInDB adds it minus the measured AC-path value
        /// when AC coupling is selected.
        /// </summary>
        protected double m_ReferenceMechAttenValueInDB = 10;
        /// <summary>
        /// Narrowband AIF attenuator reference, replaced by row 3 of ThirdConvAlignTools; used when
        /// compensation is off.
        /// </summary>
        protected double m_ReferenceAifAttenValueInDB = 4;
        /// <summary>
        /// References for the bands selected by UWBand7 and UWBand8, set by VWIFVarAttenRowChanged.
        /// </summary>
        protected double m_VReferenceAifAttenValueInDB;
        protected double m_WReferenceAifAttenValueInDB;
        /// <summary>
        /// Wideband reference for the Aif140 route, taken from row 2 of Aif140AlignTools.
        /// </summary>
        protected double m_ReferenceWBAifAttenValueInDB;
        /// <summary>
        /// Medium-band reference, reported only when the medium-band route exists.
        /// </summary>
        protected double m_ReferenceDif40AifAttenValueInDB = 21;
        /// <summary>
        /// External attenuation, subtracted first by every front-end gain method.
        /// </summary>
        protected double m_ExternalAttenInDB;
        /// <summary>
        /// Measured narrowband AIF attenuator loss per step, created in Init.
        /// </summary>
        protected List<double> m_measuredAifAttenValueInDB;
        /// <summary>
        /// Medium-band measured attenuation keyed by the attenuator setting itself rather than by
        /// step index.
        /// </summary>
        protected Dictionary<double, double> m_measuredDif40AifAttenValueInDB;
        /// <summary>
        /// Measured wideband attenuator loss, indexed directly by setting for the Aif140 route.
        /// </summary>
        protected List<double> m_measuredWBAifAttenValueInDB;

        /// <summary>
        /// Measured AIF step gain, added to narrowband IF gain when step gain is enabled.
        /// </summary>
        protected double m_MeasuredAifStepGainValueInDB;
        /// <summary>
        /// AIF path delta snapshots for the electronic-attenuator, ECal and high-band narrowband
        /// gains.
        /// </summary>
        protected double m_EAttenSysGainAifPathGainDelta = 0.0;
        protected double m_ECalSysGainAifPathGainDelta = 0.0;
        protected double m_HighBandNominalSysGainAifPathGainDelta = 0.0;
        protected double m_HighBandPreampSysGainAifPathGainDelta = 0.0;
        protected double m_HighBandPreampPreselBypassSysGainAifPathGainDelta = 0.0;
        protected double m_HighBandPreselBypassSysGainAifPathGainDelta = 0.0;

        /// <summary>
        /// Wideband AIF path gain from row 1 of WBAIFPathGains.
        /// </summary>
        protected double m_WBAIFPathGainDelta = 0.0;

        protected double m_systemGainOffset = 0.0;
        /// <summary>
        /// Selected system gain temperature slope table; only stored and returned by its property.
        /// </summary>
        protected int m_SysGainTempSlopeTableNum = 41; //set to default all temp slope off
        /// <summary>
        /// Flatness index bounds for the current segment.
        /// </summary>
        protected int m_startFlatnessIndexForCurrSegment;
        protected int m_stopFlatnessIndexForCurrSegment;
        
        // System Gain Temperature Slope
        protected Hashtable m_SystemGainTempSlopeHT;

        // System Gain mode mixer slope correction
        protected Hashtable m_SystemGainTempSlopeMixingModeHT;

        // P-cal System Gain Temperature Slope
        protected double[] m_tcOffsetBxNorm;

        // PAA calibration
        protected Hashtable m_SystemGainTempSlopePAAHT;
        protected double[] m_tcOffsetBxNormPAA;
        
        /// <summary>
        /// Values from VWBandRefIFAtten that GetSystemGainInDBPerPath returns as the system gain
        /// for UWBand7 and UWBand8.
        /// </summary>
        protected double m_VBandIF_VarAtten = 0.0;
        protected double m_WBandIF_VarAtten = 0.0;
        /// <summary>
        /// Default IF attenuator settings for external mixing per IF path. Calibration rows can
        /// replace them, and SetupSweepExtMix applies them for mixer models other than the one it
        /// tests for.
        /// </summary>
        protected double m_NBIF_VarAtten = 15.0;
        protected double m_MBIF_VarAtten = 15.0;
        protected double m_WBIF_VarAtten = 15.0;
        protected double m_XWBIF_VarAtten = 15.0;
        protected double m_AuxWBIF_VarAtten = 15.0;

        /// <summary>
        /// External mixer LO; when present Bind subscribes the external mixing files.
        /// </summary>
        protected ExternalMixLo m_ExternalMixLo;

        /// <summary>
        /// Calibration files kept open and read on demand for the Aif255 (single), Aif500 (dual)
        /// and 1 GHz auxiliary routes, with the date in row 0.
        /// </summary>
        protected BasicCalFile m_Aif255AttenMeasuredAttenuationCalFile;
        protected BasicCalFile m_Aif500AttenMeasuredAttenuationCalFile;
        protected BasicCalFile m_Aif1GHzAttenMeasuredAttenuationCalFile;

        /// <summary>
        /// Hardware capabilities; its maximum flat IF bandwidth chooses the wideband measurement
        /// point for external mixing.
        /// </summary>
        protected HWCapabilitiesContainer m_HwCapabilities;
        /// <summary>
        /// External mixing targets and user min/max settings, keyed by measurement point numbers
        /// 322, 250, 300, 750 and 877.
        /// </summary>
        protected Dictionary<int, int> m_ExtMixAifAttenTargets;
        protected Dictionary<int, int> m_ExtMixAifMinSettings;
        protected Dictionary<int, int> m_ExtMixAifMaxSettings;
        
		#endregion

		/// <summary>
		/// Allocates every lookup table so handlers and queries can index them before any
		/// calibration row arrives. The lists begin empty and are filled by the row handlers.
		/// </summary>
		public SAGainCompensator()
		{
			Agilent.Physics.Logging.PhysicsTrace.Trace(TraceEventType.Information, "Constructing SAGainCompensator object");

			m_clippingHeadroomInDB = new List<double>();
			m_SystemGainOffsetHT = new Hashtable();
            m_SystemGainTempSlopeHT = new Hashtable();
            m_SystemGainTempSlopePAAHT = new Hashtable();
            m_SystemGainTempSlopeMixingModeHT = new Hashtable();
            // Fixed sizes: 22 normalized offsets for the main slope file and 11 for the PAA file.
            m_tcOffsetBxNorm = new double[22];
            m_tcOffsetBxNormPAA = new double[11];
			m_HashIndex = new StringBuilder();
            m_RFPFilterDeltaP0Ht = new Hashtable();
            m_RFPFilterDeltaP1Ht = new Hashtable();
            m_RFPFilterDeltaEAttenP0Ht = new Hashtable();
            m_RFPreselSystemGainTempSlopeHT = new Hashtable();
            m_RFPreselBypassRf2SystemGainTempSlopeHT = new Hashtable();   
        	m_ExtMixAifAttenTargets = new Dictionary<int, int>();
			m_ExtMixAifMinSettings = new Dictionary<int, int>();
			m_ExtMixAifMaxSettings = new Dictionary<int, int>();
           
        }

        /// <summary>
        /// Mechanical attenuator reference, 10 dB unless the field is changed.
        /// </summary>
        public override double ReferenceMechAttenValueInDB
        {
            get { return m_ReferenceMechAttenValueInDB; }
        }

        /// <summary>
        /// Minimum setting of the electronic attenuator, or 0 when none was bound.
        /// </summary>
        public override double ReferenceElecAttenValueInDB
        {
            get
            {
                double value = 0.0;
                if (null != m_ElecAttenuator)
                {
                    value = m_ElecAttenuator.MinValueInDB;
                }
                return value;
            }
        }
        public override double ReferenceAifAttenValueInDB
        {
            get { return m_ReferenceAifAttenValueInDB; }
        }
        public override double CurrentSystemGainInDB
        {
            get { return m_CurrentSystemGainInDB; }
        }
        public override double CurrentFlatnessLossInDB
        {
            get { return m_CurrentFlatnessLossInDB; }
        }

        public override double CurrentClippingHeadroomInDB
        {
            get { return m_CurrentClippingHeadroomInDB; }
        }

        /// <summary>
        /// Step gain measured by AifMeasuredStepGainRowChanged from row 1 of AifStepGain.
        /// </summary>
        public override double MeasuredAifStepGainValueInDB
        {
            get
            {
                return m_MeasuredAifStepGainValueInDB;
            }
        }

        public override double MeasuredMechAttenACPathValueInDB
        {
            get { return m_MeasuredMechAttenACPathValueInDB; }
        }

        /// <summary>
        /// AC-path mechanical attenuator value measured through the RF preselector path.
        /// </summary>
        public double RFPreselMeasuredMechAttenACPathValueInDB
        {
            get { return m_rfpMeasuredMechAttenACPathValueInDB; }
        }

        public override double ExternalAttenInDB
        {
            get { return m_ExternalAttenInDB; }
            set { m_ExternalAttenInDB = value; }
        }
        
        /// <summary>
        /// Live dither fraction from the ADC dither hardware, or 0 without it.
        /// </summary>
        public override double CurrentDitherLevelFractionInDB
        {
            get 
            {
                double dCurrDitherLevel = 0;
                if (m_AdcDither != null)
                {
                    dCurrDitherLevel = m_AdcDither.CurrentDitherLevelFractionInDB;
                }
                return dCurrDitherLevel;
            }
        }
        
        /// <summary>
        /// Turning compensation off immediately pushes every bound IF attenuator to its reference
        /// value via SetAIFReferenceState; turning it on leaves the attenuators until the next
        /// SetupSweep.
        /// </summary>
        public override bool CompensationState
        {
            get { return m_CompensationState; }
            set 
            {
                m_CompensationState = value;
                if (!m_CompensationState)
                {
                    SetAIFReferenceState();
                }
            }
        }

        /// <summary>
        /// Write-only IF type and dual-IF setting; both steer which per-path values the gain
        /// methods read.
        /// </summary>
        public override IFTypes IFType
        {
            set { m_IFType = value; }
        }
        
		public override AIFSignalRouteConfig.DualIFConfiguration DualIFSetting
        {
            set { m_DualIFSetting = value; }
        }

        /// <summary>
        /// V and W band references, both set from VWBandRefIFAtten rows 1 and 2.
        /// </summary>
        public double VBandReferenceAttenValueInDB
        {
            get { return m_VReferenceAifAttenValueInDB; }
        }

        public double WBandReferenceAttenValueInDB
        {
            get { return m_WReferenceAifAttenValueInDB; }
        }

        /// <summary>
        /// The reference depends on the wideband route type: Aif140 uses the aligned value from its
        /// tools file, Aif255 asks its attenuator, and any other route or none gives 0.
        /// </summary>
        public override double ReferenceWBAifAttenValueInDB
        {
            get 
            { 
                if (m_WBAifSignalRoute is Aif140SignalRoute)
                {
                    return m_ReferenceWBAifAttenValueInDB;
                }
                else if (m_WBAifSignalRoute is Aif255SignalRoute)
                {
                    return m_WBAifVarAtten.RefValueInDB;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Reference of the auxiliary wideband route, or 0 when that route is absent.
        /// </summary>
        public override double ReferenceAuxWBAifAttenValueInDB
        {
            get
            {
                double value = 0.0;
                if (m_AuxWBAifSignalRoute != null)
                {
                    value = m_AuxWBAifSignalRoute.ReferenceAifVarAttenInDB;
                }
                return value;
            }
        }

        /// <summary>
        /// Reports the medium-band reference (21 dB by default) only when the medium-band route
        /// exists, else 0.
        /// </summary>
        public override double ReferenceDif40AifAttenValueInDB
        {
            get 
            {
                double dReferenceDifAifAttenValueInDB = 0.0;
                if (null != m_Dif40SignalRoute)
                {
                    dReferenceDifAifAttenValueInDB = m_ReferenceDif40AifAttenValueInDB;
                }
                return dReferenceDifAifAttenValueInDB;
            }
        }

        public int SysGainTempSlopeTableNum
        {
            get
            {
                return m_SysGainTempSlopeTableNum;
            }
            set
            {
                m_SysGainTempSlopeTableNum = value;
            }
        }

        /// <summary>
        /// Temperature of the alignment behind the current system gain, as chosen by
        /// SetupSystemGain.
        /// </summary>
        public double TempOfCurrentSystemGainAlignment
        {
            get
            {
                return m_CurrentSystemGainTempInC;
            }
        }

        protected double RFPreselLowBandElecAttenSystemGainInDB
        {
            get
            {
                return m_rfpreselLowBandEAttenSystGainInDB;
            }
        }

#region Public functions

		/***************************************************************************/
		/// <summary>
		/// Binds to necessary hardware abstractions
		/// </summary>
		/// <returns></returns>
		public override void Bind(HardwareManager hwMgr)
		{
			// Each lookup uses an "as" cast, so a missing or differently typed object leaves the
			// field null; later code uses these nulls to tell which paths exist.
			m_MechAttenuator = hwMgr.GetHardware("MechAttenuator") as Gain;
			m_ElecAttenuator = hwMgr.GetHardware("ElecAttenuator") as Gain;
			m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as Gain;
			m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;
			
            m_AifVarAttenuator = hwMgr.GetHardware("AifVarAttenuator") as Gain;
            
			m_Dif40AifVarAttenuator = hwMgr.GetHardware("Dif40VarAttenuator") as Gain;
            m_WBAifVarAtten = hwMgr.GetHardware("WideBandAifVarAttenuator") as Gain;
			m_AuxWBAifVarAtten = hwMgr.GetHardware("AuxWideBandAifVarAttenuator") as Gain;

			m_FESignalRoute = hwMgr.GetHardware("FESignalRoute") as FESignalRoute;
			
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
			m_Dif40SignalRoute = hwMgr.GetHardware("MediumBandAifSignalRoute") as Dif40SignalRoute;
			m_WBAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
            m_AuxWBAifSignalRoute = hwMgr.GetHardware("AuxWideBandAifSignalRoute") as AifSignalRoute;
			
            m_Preselector = hwMgr.GetHardware("Preselector") as Preselector;
			m_freqRespComp = hwMgr.GetHardware("FrequencyResponseCompensator") as FreqRespCompensator;
			m_AdcDither = hwMgr.GetHardware("AdcDither") as AdcDither;
            m_RFPreselector = hwMgr.GetHardware("RFPreselector") as RFPreselector;
            m_RFIOControl = hwMgr.GetHardware("RFIOControl") as RFIOControl;
			m_ExternalMixLo = hwMgr.GetHardware("ExternalMixLo") as ExternalMixLo;
      m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
			m_PAACompensator = hwMgr.GetHardware("EconomyPAACompensator") as EconomyPAACompensator;

            // Create a new CalFileDoubleItem.
            m_CurrentAifPathGainDelta = AlignDataFactory.Instance.CalFileDoubleItemFactory("AifPathGains", 3, false);

			// Hook in Cal file item changed event handlers for monitoring the Cal files of interest
			// LowBandNominalPathSystemGain.cal
			BasicCalFile lowBandNominalPathSystemGainCalFile = AlignDataFactory.Instance.GetCalFile("LowBandNominalPathSystemGain") as BasicCalFile;
			if(null != lowBandNominalPathSystemGainCalFile)
			{
				lowBandNominalPathSystemGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(LowBandNominalPathSystemGainRowChanged);
			}
			// LowBandAltPathsSystemGain.cal
			BasicCalFile lowBandAltPathsSystemGainCalFile = AlignDataFactory.Instance.GetCalFile("LowBandAltPathsSystemGain") as BasicCalFile;
			if(null != lowBandAltPathsSystemGainCalFile)
			{
				lowBandAltPathsSystemGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(LowBandAltPathsSystemGainRowChanged);
			}
			// HighBandNominalPathSystemGain.cal
			BasicCalFile highBandNominalPathSystemGainCalFile = AlignDataFactory.Instance.GetCalFile("HighBandNominalPathSystemGain") as BasicCalFile;
			if(null != highBandNominalPathSystemGainCalFile)
			{
				highBandNominalPathSystemGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(HighBandNominalPathSystemGainRowChanged);
			}
			// ECalPathSystemGain.cal
			BasicCalFile eCalPathSystemGainCalFile = AlignDataFactory.Instance.GetCalFile("ECalPathSystemGain") as BasicCalFile;
			if(null != eCalPathSystemGainCalFile)
			{
				eCalPathSystemGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ECalPathSystemGainRowChanged);
			}
			// ClippingHeadroom.cal
			BasicCalFile clippingHeadroomCalFile = AlignDataFactory.Instance.GetCalFile("ClippingHeadroom") as BasicCalFile;
			if(null != clippingHeadroomCalFile)
			{
				clippingHeadroomCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ClippingHeadroomRowChanged);
			}
			// ThirdConvAlignTools.cal
			BasicCalFile thirdConvAlignToolsCalFile = AlignDataFactory.Instance.GetCalFile("ThirdConvAlignTools") as BasicCalFile;
			if(null != thirdConvAlignToolsCalFile)
			{
				thirdConvAlignToolsCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ThirdConvAlignToolsRowChanged);
			}
			// ElecAttenMeasuredAttenuation.cal
			BasicCalFile elecAttenMeasuredAttenuationCalFile = AlignDataFactory.Instance.GetCalFile("ElecAttenMeasuredAttenuation") as BasicCalFile;
			if(null != elecAttenMeasuredAttenuationCalFile)
			{
				elecAttenMeasuredAttenuationCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ElecAttenMeasuredAttenuationRowChanged);
			}
			// MechAttenMeasuredAttenuation.cal
			BasicCalFile mechAttenMeasuredAttenuationCalFile = AlignDataFactory.Instance.GetCalFile("MechAttenMeasuredAttenuation") as BasicCalFile;
			if(null != mechAttenMeasuredAttenuationCalFile)
			{
				mechAttenMeasuredAttenuationCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MechAttenMeasuredAttenuationRowChanged);
			}
			// AifAttenMeasuredAttenuation.cal
			BasicCalFile aifAttenMeasuredAttenuationCalFile = AlignDataFactory.Instance.GetCalFile("AifAttenMeasuredAttenuation") as BasicCalFile;
			if(null != aifAttenMeasuredAttenuationCalFile)
			{
				aifAttenMeasuredAttenuationCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(AifAttenMeasuredAttenuationRowChanged);
			}
			
            // AifStepGain.cal
            BasicCalFile AifMeasuredStepGainCalFile = AlignDataFactory.Instance.GetCalFile("AifStepGain") as BasicCalFile;
            if (null != AifMeasuredStepGainCalFile)
            {
                AifMeasuredStepGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(AifMeasuredStepGainRowChanged);
            }
			
            // VWBandRefIFAtten.cal
			BasicCalFile vWIFVarAtten = AlignDataFactory.Instance.GetCalFile("VWBandRefIFAtten") as BasicCalFile;
			if(null != vWIFVarAtten)
			{
				vWIFVarAtten.ItemChanged += new BasicCalFile.ItemChangedEventHandler(VWIFVarAttenRowChanged);
			}
		
            // TempOfSystemGainAlignment.cal
			StringIndexedCalFile tempOfSystemGainCalFile = AlignDataFactory.Instance.GetCalFile("TempOfSystemGainAlignment") as StringIndexedCalFile;
			if(null != tempOfSystemGainCalFile)
			{
				tempOfSystemGainCalFile.ItemChanged += new StringIndexedCalFile.StringIndexedItemChangedEventHandler(TempOfSystemGainRowChanged);
			}
            
            // SystemGainOffset.cal
            BasicCalFile systemGainOffsetCalFile = AlignDataFactory.Instance.GetCalFile("SystemGainOffset") as BasicCalFile;
            if (null != systemGainOffsetCalFile)
            {
                systemGainOffsetCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemGainOffsetRowChanged);
            }
		
            // RF preselector calibration files matter only when the RF preselector is bound.
            if (null != m_RFPreselector)
            {
                // RFPreselLowBandNominalPathSystemGain.cal
                BasicCalFile rfPreselLowBandNominalPathSystemGainCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselLowBandNominalPathSystemGain") as BasicCalFile;
                if(null != rfPreselLowBandNominalPathSystemGainCalFile)
                {
                    rfPreselLowBandNominalPathSystemGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselLowBandNominalPathSystemGainRowChanged);
                }
                // RFPreselLowBandAltPathsSystemGain.cal
                BasicCalFile rfPreselLowBandAltPathsSystemGainCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselLowBandAltPathsSystemGain") as BasicCalFile;
                if(null != rfPreselLowBandAltPathsSystemGainCalFile)
                {
                    rfPreselLowBandAltPathsSystemGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselLowBandAltPathsSystemGainRowChanged);
                }
                // RFPreselMechAttenMeasuredAttenuation.cal
                BasicCalFile rfPreselMechAttenMeasuredAttenuationCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselMechAttenMeasuredAttenuation") as BasicCalFile;
                if(null != rfPreselMechAttenMeasuredAttenuationCalFile)
                {
                    rfPreselMechAttenMeasuredAttenuationCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselMechAttenMeasuredAttenuationRowChanged);
                }
                // RFPreselElecAttenMeasuredAttenuation.cal
                BasicCalFile rfPreselElecAttenMeasuredAttenuationCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselElecAttenMeasuredAttenuation") as BasicCalFile;
                if(null != rfPreselElecAttenMeasuredAttenuationCalFile)
                {
                    rfPreselElecAttenMeasuredAttenuationCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselElecAttenMeasuredAttenuationRowChanged);
                }

                // RFPreselConductedDeltaP0.cal
                BasicCalFile rfPreselConductedDeltaP0CalFile = AlignDataFactory.Instance.GetCalFile("RFPreselConductedDeltaP0") as BasicCalFile;
                if(null != rfPreselConductedDeltaP0CalFile)
                {
                    rfPreselConductedDeltaP0CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselConductedDeltaP0RowChanged);
                }

                // RFPreselConductedDeltaEAttenP0.cal
                BasicCalFile rfPreselConductedDeltaEAttenP0CalFile = AlignDataFactory.Instance.GetCalFile("RFPreselConductedDeltaEAttenP0") as BasicCalFile;
                if(null != rfPreselConductedDeltaEAttenP0CalFile)
                {
                    rfPreselConductedDeltaEAttenP0CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselConductedDeltaEAttenP0RowChanged);
                }

                // RFPreselConductedDeltaP1.cal
                BasicCalFile rfPreselConductedDeltaP1CalFile = AlignDataFactory.Instance.GetCalFile("RFPreselConductedDeltaP1") as BasicCalFile;
                if(null != rfPreselConductedDeltaP1CalFile)
                {
                    rfPreselConductedDeltaP1CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselConductedDeltaP1RowChanged);
                }

                // RFPreselRadiatedDeltaP0.cal
                BasicCalFile rfPreselRadiatedDeltaP0CalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedDeltaP0") as BasicCalFile;
                if(null != rfPreselRadiatedDeltaP0CalFile)
                {
                    rfPreselRadiatedDeltaP0CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRadiatedDeltaP0RowChanged);
                }

                // RFPreselRadiatedDeltaEAttenP0.cal
                BasicCalFile rfPreselRadiatedDeltaEAttenP0CalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedDeltaEAttenP0") as BasicCalFile;
                if(null != rfPreselRadiatedDeltaEAttenP0CalFile)
                {
                    rfPreselRadiatedDeltaEAttenP0CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRadiatedDeltaEAttenP0RowChanged);
                }

                // RFPreselRadiatedDeltaP1.cal
                BasicCalFile rfPreselRadiatedDeltaP1CalFile = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedDeltaP1") as BasicCalFile;
                if(null != rfPreselRadiatedDeltaP1CalFile)
                {
                    rfPreselRadiatedDeltaP1CalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRadiatedDeltaP1RowChanged);
                }

                // RFPreselSecondRfGainOffset.cal
                BasicCalFile rfPreselSecondRfGainOffsetCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselSecondRfGainOffset") as BasicCalFile;
                if(null != rfPreselSecondRfGainOffsetCalFile)
                {
                    rfPreselSecondRfGainOffsetCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselSecondRfGainOffsetRowChanged);
                }

                // RFPreselSystemGainTempSlope.cal
                BasicCalFile rfPreselRFPreselSystemGainTempSlopeCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselSystemGainTempSlope") as BasicCalFile;
                if(null != rfPreselRFPreselSystemGainTempSlopeCalFile)
                {
                    rfPreselRFPreselSystemGainTempSlopeCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselSystemGainTempSlopeRowChanged);
                }

                // RFPreselBypassRf2SystemGainTempSlope.cal
                BasicCalFile rfPreselRFPreselBypassRf2SystemGainTempSlopeCalFile = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2SystemGainTempSlope") as BasicCalFile;
                if(null != rfPreselRFPreselBypassRf2SystemGainTempSlopeCalFile)
                {
                    rfPreselRFPreselBypassRf2SystemGainTempSlopeCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselBypassRf2SystemGainTempSlopeRowChanged);
                }
            }

            {
                // Bypass-path gains are subscribed for every instrument, whatever its hardware.
                BasicCalFile bypassPathSystemGainsCalFile = AlignDataFactory.Instance.GetCalFile("BypassPathSystemGains") as BasicCalFile;
                if(null != bypassPathSystemGainsCalFile)
                {
                    bypassPathSystemGainsCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(BypassPathSystemGainsRowChanged);
                }
            }

            // The medium-band attenuation file is subscribed only when that route exists, which
            // also marks the path for alignment.
            if (null != m_Dif40SignalRoute)
            {
                // Dif40AttenMeasuredAttenuation.cal
                BasicCalFile dif40AttenMeasuredAttenuationCalFile = AlignDataFactory.Instance.GetCalFile("Dif40AttenMeasuredAttenuation") as BasicCalFile;
                if (null != dif40AttenMeasuredAttenuationCalFile)
                {
                    dif40AttenMeasuredAttenuationCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(Dif40AttenMeasuredAttenuationRowChanged);
                }
                m_AlignMBIFPath = true;
            }

            if(null != m_WBAifSignalRoute)
            {
                // WBAIFPathGains.cal
                BasicCalFile wbAifPathGainsCalFile = AlignDataFactory.Instance.GetCalFile("WBAIFPathGains") as BasicCalFile;
                if (null != wbAifPathGainsCalFile)
                {
                    wbAifPathGainsCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(WBAIFPathGainsRowChanged);
                }            
                
                // For Aif140 the measured attenuation arrives through events into
                // m_measuredWBAifAttenValueInDB. For Aif255 the two attenuation files are kept and
                // read row by row in GetMeasuredWBAifAttenValueInDB.
                if (m_WBAifSignalRoute is Aif140SignalRoute)
                {
                    // Aif140AttenMeasuredAttenuation.cal
                    BasicCalFile aif140AttenMeasuredAttenuationCalFile = AlignDataFactory.Instance.GetCalFile("Aif140AttenMeasuredAttenuation") as BasicCalFile;
                    if (null != aif140AttenMeasuredAttenuationCalFile)
                    {
                        aif140AttenMeasuredAttenuationCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(WBAifAttenMeasuredRowChanged);
                    }
                    
                    // Aif140AlignTools.cal
                    BasicCalFile aif140AlignToolsCalFile = AlignDataFactory.Instance.GetCalFile("Aif140AlignTools") as BasicCalFile;
                    if (null != aif140AlignToolsCalFile)
                    {
                        aif140AlignToolsCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(WBAifAlignToolsRowChanged);
                    }
                }
                else if (m_WBAifSignalRoute is Aif255SignalRoute)
                {
                    // Aif255AttenMeasuredAttenuation.cal
                    m_Aif255AttenMeasuredAttenuationCalFile = AlignDataFactory.Instance.GetCalFile("Aif255AttenMeasuredAttenuation") as BasicCalFile;
                    // Aif500AttenMeasuredAttenuation.cal
                    m_Aif500AttenMeasuredAttenuationCalFile = AlignDataFactory.Instance.GetCalFile("Aif500AttenMeasuredAttenuation") as BasicCalFile;
                }
                m_AlignWBIFPath = true;
            }

            if (null != m_AuxWBAifSignalRoute)
            {
                // Aif1GHzAttenMeasuredAttenuation.cal
                m_Aif1GHzAttenMeasuredAttenuationCalFile = AlignDataFactory.Instance.GetCalFile("Aif1GHzAttenMeasuredAttenuation") as BasicCalFile;

                m_AlignAuxWBIFPath = true;
            }

			// Allocated memory for the measured attenuations
			if(m_ElecAttenuator != null)
			{
				// Number of settings from min to max inclusive, e.g. 0 to 30 dB in 2 dB steps
				// gives 16. It only sets the list capacity; Count stays 0 until handlers insert
				// rows.
				int elecAttenNumMeasurements = (int)((m_ElecAttenuator.MaxValueInDB - m_ElecAttenuator.MinValueInDB)/m_ElecAttenuator.StepValueInDB) + 1;
				m_measuredElecAttenValueInDB = new List<double>(elecAttenNumMeasurements);
			}
			if(m_MechAttenuator != null)
			{
				int mechAttenNumMeasurements = (int)((m_MechAttenuator.MaxValueInDB - m_MechAttenuator.MinValueInDB)/m_MechAttenuator.StepValueInDB) + 1;
				m_measuredMechAttenValueInDB = new List<double>(mechAttenNumMeasurements);
			}
            if (null != m_Dif40AifVarAttenuator)
			{
				// The medium-band table is keyed by setting, so it needs no size up front.
				m_measuredDif40AifAttenValueInDB = new Dictionary<double, double>();
			}
            if ((null != m_RFPreselector) && (null != m_MechAttenuator))
            {
                // The RF preselector keeps its own measured mechanical and electronic tables with
                // the same sizes as the standard ones.
                int rfpMechAttenNumMeasurements = (int)((m_MechAttenuator.MaxValueInDB - m_MechAttenuator.MinValueInDB)/m_MechAttenuator.StepValueInDB) + 1;
                m_rfpMeasuredMechAttenValueInDB = new List<double>(rfpMechAttenNumMeasurements);
            }
            if ((null != m_RFPreselector) && (null != m_ElecAttenuator))
            {
                int rfpElecAttenNumMeasurements = (int)((m_ElecAttenuator.MaxValueInDB - m_ElecAttenuator.MinValueInDB)/m_ElecAttenuator.StepValueInDB) + 1;
                m_rfpMeasuredElecAttenValueInDB = new List<double>(rfpElecAttenNumMeasurements);
            }
            if ((null != m_FESignalRoute) && (null != m_RFPreselector))
            {
                // allocate memory to store the AIF atten calculated for each of the preselected paths 
                m_rfpCalculatedAifAttenValueInDBPerPath = new double[RFPreselector.FiltersBandRouteOptions.Length];
            }

            // External mixing IF parameter and attenuation files are subscribed only when an
            // external mixer LO exists.
            if (null != m_ExternalMixLo)
            {
				BasicCalFile pFile = AlignDataFactory.Instance.GetCalFile("ExtMixIFParameters") as BasicCalFile;
				if (null != pFile)
				{
					pFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMixIFParametersRowChanged);
				}

				pFile = AlignDataFactory.Instance.GetCalFile("ExtMix140IFParameters") as BasicCalFile;
				if (null != pFile)
				{
					pFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMix140IFParametersRowChanged);
				}

				pFile = AlignDataFactory.Instance.GetCalFile("ExtMixAifAtten") as BasicCalFile;
				if (null != pFile)
				{
					pFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMixAifAttenRowChanged);
				}
			}
		}

		/// <summary>
		/// Runs after Bind because it sizes tables from attenuators that Bind resolved. The
		/// temperature-slope files are both subscribed and loaded here, so values already in the
		/// files are available before any change event.
		/// </summary>
		public override void Init()
		{
			// Allocated memory for the measured attenuations
			if(m_AifVarAttenuator != null)
			{
				// Capacity from the attenuator's step count; rows fill the list later.
				int aifAttenNumMeasurements = m_AifVarAttenuator.NumberOfAttenuatorSteps;
				m_measuredAifAttenValueInDB = new List<double>(aifAttenNumMeasurements);
			}
            if (null != m_WBAifVarAtten)
			{
				int measuredWBAifAttenArraySize = m_WBAifVarAtten.NumberOfAttenuatorSteps;
				m_measuredWBAifAttenValueInDB = new List<double>(measuredWBAifAttenArraySize);
			}

            // Hook in Cal file item changed event handlers for monitoring the Cal files of interest
            if (this.AlignHighBandPaths)
            {
                // HighBandNominalPathAlignedSystemGain.cal
                BasicCalFile highBandNominalPathAlignedSystemGainCalFile = AlignDataFactory.Instance.GetCalFile("HighBandNominalPathAlignedSystemGain") as BasicCalFile;
                if (null != highBandNominalPathAlignedSystemGainCalFile)
                {
                    highBandNominalPathAlignedSystemGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(HighBandNominalPathAlignedSystemGainRowChanged);
                }
                // HighBandAltPathsAlignedSystemGain.cal
                BasicCalFile highBandAltPathsAlignedSystemGainCalFile = AlignDataFactory.Instance.GetCalFile("HighBandAltPathsAlignedSystemGain") as BasicCalFile;
                if (null != highBandAltPathsAlignedSystemGainCalFile)
                {
                    highBandAltPathsAlignedSystemGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(HighBandAltPathsAlignedSystemGainRowChanged);
                }
            }
            else
            {
                // HighBandAltPathsSystemGain.cal
                BasicCalFile highBandAltPathsSystemGainCalFile = AlignDataFactory.Instance.GetCalFile("HighBandAltPathsSystemGain") as BasicCalFile;
                if (null != highBandAltPathsSystemGainCalFile)
                {
                    highBandAltPathsSystemGainCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(HighBandAltPathsSystemGainRowChanged);
                    m_highBandPreampSystGainInDB = highBandAltPathsSystemGainCalFile[1];
                    m_highBandPreselBypassSystGainInDB = highBandAltPathsSystemGainCalFile[2];
                }
            }

            // SystemGainTempSlope.cal
            BasicCalFile systemGainTempSlopeCalFile = AlignDataFactory.Instance.GetCalFile("SystemGainTempSlope") as BasicCalFile;
            if(null != systemGainTempSlopeCalFile)
            {
                systemGainTempSlopeCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemGainTemperatureSlopeRowChanged);
                List<int> indices = systemGainTempSlopeCalFile.Indices;
                for (int i = 0; i < indices.Count; ++i)
                {
                    string pKey;
                    int index = indices[i];
                    double val = systemGainTempSlopeCalFile.GetValue(index);
                    if (index == 0)
                    {
                        pKey = "DateTime";
                    }
                    else
                    {
                        pKey = HADS.BandPathHashKey.BuildBandPathHashKey(index);  
                        // Rows 1, 5, 9, ... are also stored as per-band offsets. For example row 9
                        // goes to slot (9 - 1) / 4 = 2, and row 205 goes to slot (205 - 201) / 4 +
                        // 11 = 12.
                        if ((index - 1) % 4 == 0)
                        {
                            if ( index < 100 ) // for band 0-4, and wbif
                            {
                                m_tcOffsetBxNorm[(index - 1) / 4] = val;
                            }
                            else if ( ( index > 200 ) && 
                                 ( index < 250 ) ) // for XwbIF
                            {
                                      m_tcOffsetBxNorm[((index - 201) / 4) + 11] = val;
                            }
                        }
                    }
                    m_SystemGainTempSlopeHT[pKey] = val;
                }
            }

            // SystemGainTempMixingModeSlope.cal
            BasicCalFile systemGainTempSlopePAACalFile = AlignDataFactory.Instance.GetCalFile("SystemGainTempMixingModeSlope") as BasicCalFile;
            if (null != systemGainTempSlopePAACalFile)
            {
                systemGainTempSlopePAACalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemGainTemperatureSlopeMixingModeRowChanged);
                List<int> indices = systemGainTempSlopePAACalFile.Indices;
                for (int i = 0; i < indices.Count; ++i)
                {
                    int index = indices[i];
                    if (index != 0 )
                    {
                        int pKey = HADS.BandPathHashKey.BuildMixingModePathHashKey(index);
                        m_SystemGainTempSlopeMixingModeHT[pKey] = systemGainTempSlopePAACalFile[index];
                    }          
                }
            }

            // PAA slopes are loaded only when a PAA compensator exists, using the same key and
            // offset layout as the main slope file.
            if (null != m_PAACompensator)
            {
                // SystemGainTempSlopePAA.cal
                BasicCalFile systemGainTempSlopePAACalFile1 = AlignDataFactory.Instance.GetCalFile("SystemGainTempSlopePAA") as BasicCalFile;
                if (null != systemGainTempSlopePAACalFile1)
                {
                    systemGainTempSlopePAACalFile1.ItemChanged += new BasicCalFile.ItemChangedEventHandler(SystemGainTemperatureSlopePAARowChanged);

                    List<int> indices = systemGainTempSlopePAACalFile1.Indices;
                    for (int i = 0; i < indices.Count; ++i)
                    {
                        string pKey;
                        int index = indices[i];
                        double val = systemGainTempSlopePAACalFile1.GetValue(index);
                        if (index == 0)
                        {
                            pKey = "DateTime";
                        }
                        else
                        {
                            pKey = HADS.BandPathHashKey.BuildBandPathHashKey(index);
                            if (((index - 1) % 4 == 0) & 
                                ( index < 100 )  ) // this array only defined for band 0-4, and wbif
                            {
                                m_tcOffsetBxNormPAA[(index - 1) / 4] = val;
                            }
                        }
					    m_SystemGainTempSlopePAAHT[pKey] = val;
                    }
                }
            }
		}

        /// <summary>
        /// Both full-sweep hooks are empty.
        /// </summary>
        public void PreviewFullSweep(SweepSegmentInfo[] segments)
        {
        }
        
		public override void InitializeFullSweep(SweepSegmentInfo[] segments)
		{
		}

		/// <summary>
		/// Bands flagged by ExternalMixLo as external mixing bands take the external-mixer setup;
		/// all others take the internal setup.
		/// </summary>
		public override void SetupSweep(SweepSegmentInfo segment)
		{
            if( !ExternalMixLo.IsExtMixBand(segment.MixFreqBandRoute) )
            {
                SetupSweepIntMix( segment );
            }
            else
            {
                SetupSweepExtMix( segment );
            }
        }

		public virtual void SetupSweep(double startFrequency, double stopFrequency, 
			double sweepTime, int nBuckets)
		{
        }

    	public virtual void Tune(double centerFrequency)
		{
			System.Diagnostics.Trace.Assert(false, "Not implememented");
        }

		/// <summary>
		/// Total gain is front-end gain plus IF gain for the current hardware state.
		/// </summary>
		public override double GetTotalPathGainInDB()
		{
            return GetFEGainInDB() + GetIFGainInDB();
        }

        /// <summary>
        /// Only the segment IF gain is returned; no front-end term is included.
        /// </summary>
        public override double GetTotalPathGainInDB(SweepSegmentInfo segment)
        {
            return GetIFGainInDB(segment);
        }

		/// <summary>
		/// Front-end and IF gain for a hypothetical path given by the arguments instead of the live
		/// routes.
		/// </summary>
		public override double GetTotalPathGainInDB(bool eAtten, int eAttenValue, FESignalRoute.PreampRouteSelectEnum preamp, MixFreqBandRouteSelectEnum mixingBand, double autoFEGain)
		{
			return GetFEGainInDB(eAtten, eAttenValue, preamp, mixingBand, autoFEGain) +  GetIFGainInDB(eAtten, eAttenValue, preamp, mixingBand);
		}

        /// <summary>
        /// Sums losses and gains in dB from the live front-end state. Returns 0 when there is no
        /// front end. External attenuation and any second-input offset are always subtracted.
        /// Mechanical, AC-path, RFIO and second-input terms apply only outside ECal.
        /// </summary>
        public override double GetFEGainInDB()
        {
            double totalFEGain = 0.0;
            
            // If no front end has been created, this must be an instrument that has
            // no front end, like Dante's Peak or Santa Fe, so just return 0.
            if (m_FESignalRoute == null)
            {
                return totalFEGain;
            }

            totalFEGain -= this.ExternalAttenInDB;

            if (null != m_RFPreselector &&
                m_RFPreselector.RfSignalInput2Selected)
            {
                totalFEGain -= m_rfpresel2ndInputOffsetInDB;
            }

            if (m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
            {
                // Mechanical attenuation is skipped only for user input 2 on bands at or above
                // UWBand7.
                if ((m_FESignalRoute.InputRoute != FESignalRoute.InputRouteSelectEnum.UserInput2) || (m_FESignalRoute.MixFreqBandRoute < MixFreqBandRouteSelectEnum.UWBand7))
                {
                    totalFEGain -= GetMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);

                    if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
                    {
                        // AC coupling adds reference minus measured AC-path loss; with reference
                        // 10 and a measured 10.4 this adds -0.4 dB.
                        totalFEGain += this.ReferenceMechAttenValueInDB - this.MeasuredMechAttenACPathValueInDB;
                    }
                }

                // Auto gain is always 0 in this class.
                totalFEGain += GetMeasuredAutoGainValueInDB(m_FESignalRoute.AutoFEGainValueInDB);
            
                if (m_RFIOControl != null)
                {
                    totalFEGain += m_RFIOControl.NominalRfioGainIndB;
                }

                // The second input's mechanical attenuator applies to user input 2, and to the cal
                // input when the 50 ohm second RF input is selected.
                if ((m_FESignalRoute.InputRoute == FESignalRoute.InputRouteSelectEnum.UserInput2) || 
                    ((m_FESignalRoute.InputRoute == FESignalRoute.InputRouteSelectEnum.Cal) &&
                    (m_FESignalRoute.SignalInput == SignalInput.Rf50Ohm2)))
                {
                    totalFEGain -= m_FESignalRoute.SecondInputMechAttenValueInDB;
                }
            }

            if (m_FESignalRoute.MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
            {
                // band 0 has some gains associated with electrical atten and preamps
                if (m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
                {
                    if (!m_FESignalRoute.AutoFEGainEnabled)
                    {
                        // Subtracting the nominal value then adding nominal minus measured leaves
                        // minus the measured loss. For 6 dB set and 6.2 dB measured the net is
                        // -6.2 dB.
                        if (m_FESignalRoute.ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
                        {
                            totalFEGain -= m_FESignalRoute.ElecAttenValueInDB;
                            totalFEGain += m_FESignalRoute.ElecAttenValueInDB -
                                this.GetMeasuredElecAttenValueInDB((int)m_FESignalRoute.ElecAttenValueInDB);
                        }

                        // The preamps below incorporate both correction and component gain.
                        if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp ||
                            m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.PreampBypass ||
                            m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp)
                        {
                            if (m_RFPreampGain != null)
                            {
                                totalFEGain += m_RFPreampGain.CurrentValueInDB;
                            }
                        }

                        if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp ||
                            m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp)
                        {
                            totalFEGain += GetPreampGain();
                        }
                    }
                }
            }
            else
            {
                // the front end gain for all mixing frequency routes except band 0
                // is handled by the preamp gain  
                if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp ||
                    m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp ||
                    m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp)
                {
                    totalFEGain += GetPreampGain();
                }
            }

            return totalFEGain;
        }

        /// <summary>
        /// Parametric version for previewing a path. Differences from the live version: the auto
        /// gain comes from the argument, and mechanical attenuation applies whatever the input.
        /// There is no second-input mechanical term. Preamps count at their maximum gain, the RF
        /// preamp in band 0 and the microwave preamp elsewhere.
        /// </summary>
        public double GetFEGainInDB(bool elecAtten, int elecAttenValue, FESignalRoute.PreampRouteSelectEnum preampRoute, MixFreqBandRouteSelectEnum mixingBand, double autoFEGain)
        {
            double totalFEGain = 0.0;

            // If no front end has been created, this must be an instrument that has
            // no front end, like Dante's Peak or Santa Fe, so just return 0.
            if (m_FESignalRoute == null)
            {
                return totalFEGain;
            }

            totalFEGain -= this.ExternalAttenInDB;

			if (null != m_RFPreselector &&
                m_RFPreselector.RfSignalInput2Selected)
			{
				totalFEGain -= m_rfpresel2ndInputOffsetInDB;
			}

            if (m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
            {
                totalFEGain -= GetMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);
                totalFEGain += GetMeasuredAutoGainValueInDB(autoFEGain);

                if (m_RFIOControl != null)
                {
                    totalFEGain += m_RFIOControl.NominalRfioGainIndB;
                }

                if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
                {
                    totalFEGain += this.ReferenceMechAttenValueInDB - this.MeasuredMechAttenACPathValueInDB;
                }
            }

            if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                // band 0 has some gains associated with electrical atten and preamps
                if (m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
                {
                    if (!m_FESignalRoute.AutoFEGainEnabled)
                    {
                        // As in the live version, the two electronic attenuator lines net to minus
                        // the measured loss for elecAttenValue.
                        if (elecAtten)
                        {
                            totalFEGain -= elecAttenValue;
                            totalFEGain += elecAttenValue -
                                this.GetMeasuredElecAttenValueInDB(elecAttenValue);
                        }

                        if ((preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp ||
                            preampRoute == FESignalRoute.PreampRouteSelectEnum.PreampBypass))
                        {
                            if (m_RFPreampGain != null)
                            {
                                totalFEGain += m_RFPreampGain.MaxValueInDB;
                            }
                        }
                    }
                }
            }
            else
            {
                // the front end gain for all mixing frequency routes except band 0
                // is handled by the preamp gain  
                if (preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                {
                    if (m_UWPreampGain != null)
                    {
                        totalFEGain += m_UWPreampGain.MaxValueInDB;
                    }
                }
            }

            return totalFEGain;
        }

        /// <summary>
        /// Front-end gain along the RF preselector path, using the RF preselector tables for
        /// mechanical and electronic loss. In band 0 outside ECal the electronic attenuator term is
        /// applied even when auto front-end gain is on.
        /// </summary>
        public double GetRFPreselFEGainInDB()
        {
            double totalFEGain = 0.0;
            
            // If no front end has been created, this must be an instrument that has
            // no front end, like Dante's Peak or Santa Fe, so just return 0.
            if(m_FESignalRoute == null)
            {
                 return totalFEGain;
            }

            totalFEGain -= this.ExternalAttenInDB;

			if (null != m_RFPreselector &&
                m_RFPreselector.RfSignalInput2Selected)
			{
				totalFEGain -= m_rfpresel2ndInputOffsetInDB;
			}

            if (m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
            {
                totalFEGain -= GetRFPreselMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);

                if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
                {
                    totalFEGain += this.ReferenceMechAttenValueInDB - this.RFPreselMeasuredMechAttenACPathValueInDB;
                }
            }
            

            if (m_FESignalRoute.MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
            {
                // band 0 has some gains associated with electrical atten and preamps
                if (m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
                {
                    if (m_FESignalRoute.ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
                    {
                        totalFEGain -= m_FESignalRoute.ElecAttenValueInDB;
                        totalFEGain += m_FESignalRoute.ElecAttenValueInDB - 
                            this.GetRFPreselMeasuredElecAttenValueInDB( (int)m_FESignalRoute.ElecAttenValueInDB );
                    }

                    // The preamps below incorporate both correction and component gain.
                    if (null != m_RFPreselector)
                    {                        
                        // Rev1 hardware adds fixed gains from two flags: with the user preamp
                        // state set, 25 dB when the preamp state is on or 5 dB when off; without
                        // it, 20 or 0 dB. Other revisions add 20 dB only when the preamp state is
                        // on.
                        if ( m_RFPreselector.RFPreselRevName.Contains("Rev1"))
                        {
                            // fix for user states
                            if (m_RFPreselector.RFPreselUIState) // user selected preamp
                            {
                                totalFEGain += m_RFPreselector.RFPreselPreampState ? 25 : 5; // software preselection is ON or OFF
                            }
                            else
                            {
                                totalFEGain += m_RFPreselector.RFPreselPreampState ? 20 : 0; // software preselection state is opposite as the user state
                            }
                        }
                        else
                        {
                            if (m_RFPreselector.RFPreselPreampState) // only factor in preamp state which is always opposite to RF out state
                            {
                                totalFEGain += 20; 
                            }
                        }

                        // Low-noise preamp routes add GetPreampGain on top of the preselector
                        // preamp gain.
                        if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp ||
                            m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp)
                        {
                            totalFEGain += GetPreampGain();
                        }
                    }
                }
            }

            return totalFEGain;
        }


        /// <summary>
        /// Argument-driven form of GetRFPreselFEGainInDB. In band 0 outside ECal it reads
        /// m_RFPreselector's revision and states, so the RF preselector must be bound for that
        /// case.
        /// </summary>
        public double GetRFPreselFEGainInDB( bool eAtten, int eAttenValue, FESignalRoute.PreampRouteSelectEnum preampRoute, MixFreqBandRouteSelectEnum mixingBand )
		{
            double totalFEGain = 0.0;
            
            // If no front end has been created, this must be an instrument that has
            // no front end, like Dante's Peak or Santa Fe, so just return 0.
            if(m_FESignalRoute == null)
            {
                 return totalFEGain;
            }

            totalFEGain -= this.ExternalAttenInDB;

			if (null != m_RFPreselector &&
                m_RFPreselector.RfSignalInput2Selected)
			{
				totalFEGain -= m_rfpresel2ndInputOffsetInDB;
			}

            if (m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
            {
                totalFEGain -= GetRFPreselMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);

                if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
                {
                   totalFEGain += this.ReferenceMechAttenValueInDB - this.RFPreselMeasuredMechAttenACPathValueInDB;
                }
            }

            if (mixingBand == MixFreqBandRouteSelectEnum.RFBand0 )
            {
                // band 0 has some gains associated with electrical atten and preamps
                if (m_FESignalRoute.ECalRoute != FESignalRoute.ECalRouteSelectEnum.ECal)
                {
                    if (eAtten )
                    {
                        totalFEGain -= eAttenValue;
                        totalFEGain += eAttenValue -
                            this.GetRFPreselMeasuredElecAttenValueInDB(eAttenValue);
                    }

                    // The preamps below incorporate both correction and component gain.
                    if (m_RFPreselector.RFPreselRevName.Contains("Rev1"))
                    {
                        if (m_RFPreselector.RFPreselPreampState) 
                        {
                            if (m_RFPreselector.RFPreselUIState) // user selected preamp
                            {
                                totalFEGain += 25; // software preselection is ON 
                            }
                            else
                            {
                                totalFEGain += 20; // software preselection state is opposite as the user state
                            }
                        }
                        else
                        {
                            if (m_RFPreselector.RFPreselUIState)
                            {
                                totalFEGain += 5; // OFF
                            }
                            else
                            {
                                totalFEGain += 0; // OFF
                            }                            
                        }                        
                    }
                    else
                    {
                        if (m_RFPreselector.RFPreselPreampState) // only factor in preamp state which is always opposite to RF out state -- rev2, rev3
                        {
                            totalFEGain += 20; 
                        }
                    }                                       

                    if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoisePreamp ||
                        m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.LowNoiseAndFrontEndPreamp)
                    {
                          totalFEGain += GetPreampGain();
                    }
                }
            }

            return totalFEGain;
		}

        /// <summary>
        /// RF preselector total gain: preselector front-end gain plus the ordinary IF gain.
        /// </summary>
        public override double GetRFPreselTotalPathGainInDB()
        {
            return GetRFPreselFEGainInDB() + GetIFGainInDB();
        }

        public override double GetRFPreselTotalPathGainInDB(bool eAtten, int eAttenValue,
           FESignalRoute.PreampRouteSelectEnum preampRoute, MixFreqBandRouteSelectEnum mixingBand)
        {
            return GetRFPreselFEGainInDB(eAtten, eAttenValue, preampRoute, mixingBand) + GetIFGainInDB(eAtten, eAttenValue, preampRoute, mixingBand);
        }

		/// <summary>
		/// IF gain for the current IF type. With compensation off the gain is minus the reference
		/// attenuation. With it on, the current system gain minus the measured loss at the present
		/// attenuator setting. For example 12 dB system gain with a setting of 10 measured as 10.3
		/// gives 1.7 dB. No AIF route gives 0.
		/// </summary>
		public override double GetIFGainInDB()
		{
			double totalIFGain = 0.0;
			
			// If no AIF has been creataed, this must be an instrument that has no
			// front end, like Dante's Peak or Santa Fe, so just return 0.
			if (m_AifSignalRoute == null)
			{
				return totalIFGain;
			}
			
            switch (m_IFType)
            {
                // The auxiliary wideband measured loss is taken only when that route exists;
                // otherwise just the system gain is used.
                case IFTypes.AuxWideBand:
                    // Account for AIF and attenuator.
                    if (false == CompensationState)
                    {
                        // Adjust to the attenuation value, when the compensation is off
                        totalIFGain -= ReferenceAuxWBAifAttenValueInDB;
                    }
                    else
                    {
                        // Adjust to the attenuation value based on the alignment
                        totalIFGain += this.CurrentSystemGainInDB;
                        if( m_AuxWBAifSignalRoute != null )
                        {
                            totalIFGain -= GetMeasuredAuxWBAifAttenValueInDB((int)m_AuxWBAifSignalRoute.AifVarAttenInDB);
                        }
                    }
                    break;

				case IFTypes.WideBand:
					// Account for AIF and attenuator.
					if (false == CompensationState)
					{
						// Adjust the IF Gain to the attenuation value i.e. if the compensation in off.
						totalIFGain -= ReferenceWBAifAttenValueInDB;
				    }
					else
					{
						// Adjust the IF Gain to the attenuation value, including compensations
                        totalIFGain += this.CurrentSystemGainInDB;
                        if( m_WBAifSignalRoute != null )
                        {
						    totalIFGain -= GetMeasuredWBAifAttenValueInDB((int)m_WBAifSignalRoute.AifVarAttenInDB, m_DualIFSetting);
                        }
					}
					break;

				
                // Medium-band lookup is keyed by the exact attenuator setting, not by step index.
                case IFTypes.MedBandWide:
                    // Account for AIF and attenuator.
                    if( false == CompensationState )
                    {
                        // Adjust to the attenuation value, when the compensation is off
                        totalIFGain -= ReferenceDif40AifAttenValueInDB;
                    }
                    else
                    {
                        // Adjust to the attenuation value based on the alignment
                        totalIFGain += this.CurrentSystemGainInDB;
                        totalIFGain -= GetMeasuredDif40AifAttenValueInDB( m_Dif40SignalRoute.AifVarAttenInDB );
                    }
                    break;
                
                // Every other IF type uses the narrowband AIF attenuator, plus the measured step
                // gain when step gain is enabled and the ADC dither fraction when dither hardware
                // exists.
                default:
                    if (m_AifSignalRoute.StepGain == AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
					{
						totalIFGain += MeasuredAifStepGainValueInDB;
					}


					// Account for AIF and attenuator.
					if (CompensationState == false)
					{
						// Adjust the IF Gain to the attenuation value i.e. if the compensation in off.
						totalIFGain -= ReferenceAifAttenValueInDB;
					}
					else
					{
						// Adjust the IF Gain to the attenuation value, including compensations
                        totalIFGain += this.CurrentSystemGainInDB;
						// The setting is truncated to int before the step lookup.
						totalIFGain -= GetMeasuredAifAttenValueInDB((int)m_AifSignalRoute.AifVarAttenInDB);
					}

					if (null != m_AdcDither)
					{
						totalIFGain += m_AdcDither.CurrentDitherLevelFractionInDB;
					}           
                    break;
            }
   
			return totalIFGain;
        }

        /// <summary>
        /// Segment form: the same per-IF-type terms as GetIFGainInDB() but with no system gain
        /// term. The segment argument is not read.
        /// </summary>
        public virtual double GetIFGainInDB(SweepSegmentInfo segment)
        {
            double totalIFGain = 0.0;

            // If no AIF has been creataed, this must be an instrument that has no
            // front end, like Dante's Peak or Santa Fe, so just return 0.
            if (m_AifSignalRoute == null)
            {
                return totalIFGain;
            }
			
            switch (m_IFType)
            {
                case IFTypes.AuxWideBand:
                    // Account for AIF and attenuator.
                    if (false == CompensationState)
                    {
                        // Adjust to the attenuation value, when the compensation is off
                        totalIFGain -= ReferenceAuxWBAifAttenValueInDB;
                    }
                    else
                    {
                        // Adjust to the attenuation value based on the alignment
                        if( m_AuxWBAifSignalRoute != null )
                        {
                            totalIFGain -= GetMeasuredAuxWBAifAttenValueInDB((int)m_AuxWBAifSignalRoute.AifVarAttenInDB);
                        }
                    }
                    break;

				case IFTypes.WideBand:
					// Account for AIF and attenuator.
					if (false == CompensationState)
					{
						// Adjust the IF Gain to the attenuation value i.e. if the compensation in off.
						totalIFGain -= ReferenceWBAifAttenValueInDB;
				    }
					else
					{
                        totalIFGain -= GetMeasuredWBAifAttenValueInDB((int)m_WBAifSignalRoute.AifVarAttenInDB, m_DualIFSetting);
					}
					break;

				
                case IFTypes.MedBandWide:
                    // Account for AIF and attenuator.
                    if (false == CompensationState)
                    {
                        // Adjust to the attenuation value, when the compensation is off
                        totalIFGain -= ReferenceDif40AifAttenValueInDB;
                    }
                    else
                    {
                        totalIFGain -= GetMeasuredDif40AifAttenValueInDB( m_Dif40SignalRoute.AifVarAttenInDB );
                    }
                    break;
                
                default:
                    if (m_AifSignalRoute.StepGain == AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
					{
						totalIFGain += MeasuredAifStepGainValueInDB;
					}


					// Account for AIF and attenuator.
					if (CompensationState == false)
					{
						// Adjust the IF Gain to the attenuation value i.e. if the compensation in off.
						totalIFGain -= ReferenceAifAttenValueInDB;
					}
					else
					{
                        totalIFGain -= GetMeasuredAifAttenValueInDB((int)m_AifSignalRoute.AifVarAttenInDB);
					}

					if (null != m_AdcDither)
					{
						totalIFGain += m_AdcDither.CurrentDitherLevelFractionInDB;
					}
                    break;
            }

            return totalIFGain;
        }


        /// <summary>
        /// IF gain for a path given by arguments. It looks up the system gain for that path instead
        /// of using m_CurrentSystemGainInDB. The live microwave preselector route is passed as the
        /// preselector flag, and dual-IF is fixed to Single for the lookup.
        /// </summary>
        public double GetIFGainInDB(bool eAtten, int eAttenValue, 
			FESignalRoute.PreampRouteSelectEnum preampRoute, MixFreqBandRouteSelectEnum mixingBand)
		{
			double totalIFGain = 0.0;
			
			// If no AIF has been created, this must be an instrument that has no
			// front end, like Dante's Peak or Santa Fe, so just return 0.
			if (m_AifSignalRoute == null)
			{
				return totalIFGain;
			}

            bool rfpreselSegStateSegment = false;
            if (null != m_Preselector)
            {
                rfpreselSegStateSegment = (m_Preselector.PreselectorRoute == Preselector.PreselectorRouteSelectEnum.Presel);
            }

            // The value passed as GetSystemGainInDBPerPath's preamp flag is true for every preamp
            // route except PreampBypass.
            bool preselectorBypassed = (preampRoute == FESignalRoute.PreampRouteSelectEnum.PreampBypass) ? false : true;

            double systemGainInDB = GetSystemGainInDBPerPath(mixingBand, rfpreselSegStateSegment, preselectorBypassed, eAtten, m_FESignalRoute.LowBandSwitchBypassed, m_IFType, AIFSignalRouteConfig.DualIFConfiguration.Single, SoftwarePreselectionType.none, ImageShiftFrequency.None);

            switch (m_IFType)
            {
                case IFTypes.AuxWideBand:
                    // Account for AIF and attenuator.
                    if (CompensationState)
                    {
                        // Adjust the IF Gain to the attenuation value, including compensations
                        totalIFGain += systemGainInDB;
                        if (m_AuxWBAifSignalRoute != null)
                        {
                            totalIFGain -= GetMeasuredAuxWBAifAttenValueInDB((int)m_AuxWBAifSignalRoute.AifVarAttenInDB);
                        }
                    }
                    else
                    {
                        // Adjust the IF Gain to the attenuation value i.e. if the compensation in off.
                        totalIFGain -= ReferenceAuxWBAifAttenValueInDB;
                    }
                    break;
    
				case IFTypes.WideBand:
					// Account for AIF and attenuator.
					if (CompensationState)
					{
						// Adjust the IF Gain to the attenuation value, including compensations
                        totalIFGain += systemGainInDB;
						totalIFGain -= GetMeasuredWBAifAttenValueInDB((int)m_WBAifSignalRoute.AifVarAttenInDB, m_DualIFSetting);
					}
					else
					{
						// Adjust the IF Gain to the attenuation value i.e. if the compensation in off.
						totalIFGain -= ReferenceWBAifAttenValueInDB;
				    }
					break;

					
                case IFTypes.MedBandWide:
                    // Account for AIF and attenuator.
                    if (CompensationState)
                    {
                        // Adjust the IF Gain to the attenuation value, including compensations
                        totalIFGain += systemGainInDB;
                        totalIFGain -= GetMeasuredDif40AifAttenValueInDB((int)m_Dif40SignalRoute.AifVarAttenInDB);
                    }
                    else
                    {
                        // Adjust the IF Gain to the attenuation value i.e. if the compensation in off.
                        totalIFGain -= ReferenceDif40AifAttenValueInDB;
                    }
                    break;
                
                default:
                    if (m_AifSignalRoute.StepGain == AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
					{
						totalIFGain += MeasuredAifStepGainValueInDB;
					}


					// Account for AIF and attenuator.
					if (CompensationState)
					{
						// Adjust the IF Gain to the attenuation value, including compensations
                        totalIFGain += systemGainInDB;
						totalIFGain -= GetMeasuredAifAttenValueInDB((int)m_AifSignalRoute.AifVarAttenInDB);
					}
					else
					{
						// Adjust the IF Gain to the attenuation value i.e. if the compensation in off.
						totalIFGain -= ReferenceAifAttenValueInDB;
				    }

					if (null != m_AdcDither)
					{
						totalIFGain += m_AdcDither.CurrentDitherLevelFractionInDB;
					}
                    break;
            }
   
			return totalIFGain;
		}

        /// <summary>
        /// Looks up measured loss by step index; with 2 dB steps a 10 dB setting reads index 5.
        /// Integer division truncates settings between steps. An empty or missing table gives 0.
        /// </summary>
        public override double GetMeasuredMechAttenValueInDB(int attenValue)
		{
			double attenMeasured = 0;
			// Get measured atten value
			if(m_measuredMechAttenValueInDB != null && m_measuredMechAttenValueInDB.Count > 0)
			{
				attenMeasured = m_measuredMechAttenValueInDB[attenValue / (int)m_MechAttenuator.StepValueInDB];
			}
			return attenMeasured;
		}

		public override double GetMeasuredAutoGainValueInDB(double gainValue)
		{
			return 0;
		}

        /// <summary>
        /// RF preselector table, still indexed with the standard mechanical attenuator's step size.
        /// </summary>
        public override double GetRFPreselMeasuredMechAttenValueInDB(int attenValue)
		{
                double attenMeasured = 0;
                // Get measured atten value
                if(m_rfpMeasuredMechAttenValueInDB != null && m_rfpMeasuredMechAttenValueInDB.Count > 0)
                {
                    attenMeasured = m_rfpMeasuredMechAttenValueInDB[attenValue / (int)m_MechAttenuator.StepValueInDB];
                }
                return attenMeasured; 
        }

        /// <summary>
        /// Same step-index rule for the electronic attenuator; e.g. 1 dB steps read index eAtten
        /// directly.
        /// </summary>
        public override double GetMeasuredElecAttenValueInDB(int attenValue)
        {
            double attenMeasured = 0;
            // Get measured atten value
            if (m_measuredElecAttenValueInDB != null && m_measuredElecAttenValueInDB.Count > 0)
            {
                attenMeasured = m_measuredElecAttenValueInDB[attenValue / (int)m_ElecAttenuator.StepValueInDB];
            }
            return attenMeasured;
        }

        public override double GetRFPreselMeasuredElecAttenValueInDB(int attenValue)
        {
            double attenMeasured = 0;
            // Get measured atten value
            if(m_rfpMeasuredElecAttenValueInDB != null && m_rfpMeasuredElecAttenValueInDB.Count > 0)
            {
                attenMeasured = m_rfpMeasuredElecAttenValueInDB[attenValue / (int)m_ElecAttenuator.StepValueInDB];
            }
            return attenMeasured;
        }

		/// <summary>
		/// Same step-index rule for the narrowband AIF attenuator.
		/// </summary>
		public override double GetMeasuredAifAttenValueInDB(int attenValue)
		{
			double attenMeasured = 0;
			// Get measured atten value
			if( m_measuredAifAttenValueInDB != null && m_measuredAifAttenValueInDB.Count > 0)
			{
				attenMeasured = m_measuredAifAttenValueInDB[attenValue / (int)m_AifVarAttenuator.StepValueInDB];
			}
			return attenMeasured;
		}

        /// <summary>
        /// Picks a system gain from the route flags. Band 0 checks preamp, then electronic
        /// attenuator, then nominal. Bands up to UWBand6 choose preamp or not, preselected or
        /// bypassed, and low-noise when the low-band switch is off. UWBand7 and UWBand8 return
        /// their IF attenuator values from VWBandRefIFAtten, and any other band returns 0.
        /// </summary>
        public override double GetSystemGainInDBPerPath(MixFreqBandRouteSelectEnum freqBand, bool preselector, bool preamp, bool eAtten, bool lowBandSwitchOff, IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig, SoftwarePreselectionType segmentType, ImageShiftFrequency imageShiftType)
        {
            double systemGainInDB = 0.0;

            if (freqBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                if (preamp)
                {
                    systemGainInDB = LowBandPreampSystemGainInDB(ifType, dualConfig);
                }
                else if (eAtten)
                {
                    systemGainInDB = LowBandElecAttenSystemGainInDB(ifType, dualConfig);
                }
                else
                {
                    systemGainInDB = LowBandNominalSystemGainInDB(ifType, dualConfig);
                }
            }
            else if (freqBand <= MixFreqBandRouteSelectEnum.UWBand6)
            {
                if (preamp)
                {
                    if (preselector)
                    {
                        systemGainInDB = HighBandPreampSystemGainInDB(ifType, dualConfig);
                    }
                    else
                    {
                        systemGainInDB = HighBandPreampPreselBypassSystemGainInDB(ifType, dualConfig);
                    }
                }
                else
                {
                    if (preselector)
                    {
                        if (lowBandSwitchOff)
                        {
                            systemGainInDB = LowNoiseHighBandNominal(ifType, dualConfig);
                        }
                        else
                        {
                            systemGainInDB = HighBandNominalSystemGainInDB(ifType, dualConfig);
                        }					
                    }
                    else
                    {
                        if (lowBandSwitchOff)
                        {
                            systemGainInDB = LowNoisePreselBypassHighBandNominal(ifType);
                        }
                        else
                        {
                            systemGainInDB = HighBandPreselBypassSystemGainInDB(ifType, dualConfig);
                        }					
                    }
                }						
            }
            else if (freqBand == MixFreqBandRouteSelectEnum.UWBand7)
            {
                systemGainInDB = m_VBandIF_VarAtten;
            }
            else if (freqBand == MixFreqBandRouteSelectEnum.UWBand8)
            {
                systemGainInDB = m_WBandIF_VarAtten;
            }
            else
            {
                systemGainInDB = 0.0d;
            }

            return systemGainInDB;
        }
        
        /// <summary>
        /// Port gain of the live signal input, or 0 without RFIO control or front end.
        /// </summary>
        public override double GetNominalInputPortGainInDB()
        {
            double portGain = 0.0d;

            if (m_RFIOControl != null  && m_FESignalRoute != null )
            {
                portGain = m_RFIOControl.GetNominalInputPortGainInDB(m_FESignalRoute.SignalInput);
            }
            
            return portGain; 
        }

        public override double GetNominalInputPortGainInDB(Agilent.Physics.SignalInput signalInput)
        {
            double portGain = 0.0d;

            if (m_RFIOControl != null)
            {
                portGain = m_RFIOControl.GetNominalInputPortGainInDB(signalInput);
            }
            
            return portGain; 
        }

        /// <summary>
        /// Writes an IF attenuation into each segment's AifAttenValue. For internal mixing it is
        /// the system gain plus clipping headroom plus an electronic attenuator term minus flatness
        /// loss, plus a per-path offset, less IF gain adjustments, clamped to the attenuator's
        /// range. External mixing bands use stored targets. With compensation off it writes the
        /// reference. Segments that repeat the previous band reuse the last result.
        /// </summary>
        public override void ComputeAifAttenForAllSegments(IList<SweepSegmentInfo> segments, bool preselector, bool eAtten, int eAttenValue, 
            bool lowBandSwitchOff, AIFSignalRouteConfig.DualIFConfiguration dualConfig, bool lowNoisePreampEnabled)
        {    
            MixFreqBandRouteSelectEnum lastMixFreqBandRoute = MixFreqBandRouteSelectEnum.InvalidBand;
            double flatnessLoss;
            double systemGainInDB;
            Agilent.Physics.RFPresel_BandLockEnum rfpreselBand = Agilent.Physics.RFPresel_BandLockEnum.UNDEFINED_BAND;
            bool lastRfpreselSegState = false;
            bool lastRfpreselPreampState = false;

            // Clears the per-band preselector results so bands not visited in this sweep read 0.
            if (null != m_RFPreselector)
            {
                for (int i = 0; i < m_rfpCalculatedAifAttenValueInDBPerPath.Length; ++i)
                {
                    m_rfpCalculatedAifAttenValueInDBPerPath[i] = 0.0;
                }
            }
            
            // Double.MinValue marks that no value has been computed yet, which forces computation
            // for the first segment.
            double t = System.Double.MinValue;
            SoftwarePreselectionType lastSoftwarePreselectionSetting = SoftwarePreselectionType.none;
            double maxAIFAttenValueInDB = 0.0;
            double minAIFAttenValueInDB = 0.0;
            double minAttenValueInDB = 0.0f;
            // Attenuator limits and the compensation-off reference for the active IF type. A
            // missing auxiliary attenuator leaves all three at 0.
            switch (m_IFType)
            {
                case IFTypes.AuxWideBand:
                    if (null != m_AuxWBAifVarAtten)
                    {
                        maxAIFAttenValueInDB = m_AuxWBAifVarAtten.MaxValueInDB;
                        minAIFAttenValueInDB = m_AuxWBAifVarAtten.MinValueInDB;
                        minAttenValueInDB = ReferenceAuxWBAifAttenValueInDB;
                    }
                    break;
                case IFTypes.WideBand:
                    maxAIFAttenValueInDB = m_WBAifVarAtten.MaxValueInDB;
                    minAIFAttenValueInDB = m_WBAifVarAtten.MinValueInDB;
                    minAttenValueInDB = ReferenceWBAifAttenValueInDB;
                    break;
                case IFTypes.MedBandWide:
                    maxAIFAttenValueInDB = m_Dif40AifVarAttenuator.MaxValueInDB;
                    minAIFAttenValueInDB = m_Dif40AifVarAttenuator.MinValueInDB;
                    minAttenValueInDB = ReferenceDif40AifAttenValueInDB;
                    break;
                case IFTypes.NarrowBand:
                default:
                    maxAIFAttenValueInDB = m_AifVarAttenuator.MaxValueInDB;
                    minAIFAttenValueInDB = m_AifVarAttenuator.MinValueInDB;
                    minAttenValueInDB = ReferenceAifAttenValueInDB;
                    break;
            }

            for (int i = 0; i < segments.Count; ++i)
            {
                SweepSegmentInfo segI = segments[i];
                MixFreqBandRouteSelectEnum currMixFreqBandRoute = segI.MixFreqBandRoute;
                SoftwarePreselectionType softwarePreselectionSetting = segI.SoftwarePreselectionState;
                ImageShiftFrequency imageShiftType= segI.ImageShiftType;
                // Bands from UWBand7 up, software preselection, and image shift all force a fresh
                // computation for every segment.
                bool multipleSTP = ( (int)currMixFreqBandRoute >= (int)MixFreqBandRouteSelectEnum.UWBand7) || ((SoftwarePreselectionType.none != softwarePreselectionSetting) || (ImageShiftFrequency.None != imageShiftType));
				
                if (null != m_RFPreselector)
                {
                    // The first RF preselector segment decides the state. The state turns on when
                    // an active band-0 segment moves to a new filter band and turns off when the
                    // segment leaves band 0. A band-0 segment on the same filter band keeps the
                    // previous state.
                    if (((int)m_RFPreselector.RFPreselectorRoute == 0) && (segI.RFPreselectorSegments.Count > 0))  // for sweep/measui applications
                    {
                        RFPreselectorSegment pRFPreselectorSegment = (RFPreselectorSegment)segI.RFPreselectorSegments[0]; // assume only one rfpresel segment per sweep segment
                       
                        if ((pRFPreselectorSegment.Band != rfpreselBand) &&
                            (currMixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0) &&
                            pRFPreselectorSegment.RFPreselectorActive )
                        {
                            lastRfpreselPreampState = pRFPreselectorSegment.RFPreselPreampMode;
                            lastRfpreselSegState = true;
                            rfpreselBand = pRFPreselectorSegment.Band;
                        }
                        else if(currMixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
                        {
                            lastRfpreselSegState = false;
                            lastRfpreselPreampState = false;
                        }                        
                    }
                }

                // Recompute on the first segment, on a band or software preselection change, on
                // every RF preselector segment, or when the segment forces it. Otherwise the last
                // t is reused.
                if ((t == System.Double.MinValue ) ||
                    (lastMixFreqBandRoute != currMixFreqBandRoute) ||
                    (lastSoftwarePreselectionSetting != softwarePreselectionSetting) ||
                    (lastRfpreselSegState) || multipleSTP )
                {
                    // At times the mixer band (say H1 to H2, changes but we stay within the same IF band, 
                    // technically we should need to redo this loop since it is based on the total clipping headroom which standover up changing within 
                    // the IF band. Only if the IF Band changes do we really need to go though this loop again
                    lastMixFreqBandRoute = currMixFreqBandRoute;

                    // Internal mixing with compensation on uses the full equation; the external
                    // mixing X bands go to the target branch below.
                    if ((m_CompensationState) &&
                        (segI.MixFreqBandRoute != MixFreqBandRouteSelectEnum.ExMxBandX1) &&
                        (segI.MixFreqBandRoute != MixFreqBandRouteSelectEnum.ExMxBandX2) &&
                        (segI.MixFreqBandRoute != MixFreqBandRouteSelectEnum.ExMxBandX2A) &&
                        (segI.MixFreqBandRoute != MixFreqBandRouteSelectEnum.ExMxBandX2B) )
                    {    
                        // Get the flatnesss loss for the current segment
                        if (m_freqRespComp == null)
                        {
                            flatnessLoss = 0.0;
                        }
                        else if (m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                        {
                            flatnessLoss = segI.MinFlatnessLoss + segI.FlatnessTempComp;
                        }
                        else if (m_freqRespComp.FlatnessCorrections && !m_freqRespComp.TemperatureCorrections)
                        {
                            flatnessLoss = segI.MinFlatnessLoss;
                        }
                        else if (!m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                        {
                            flatnessLoss = segI.FlatnessTempComp;
                        }
                        else
                        {
                            flatnessLoss = 0.0;
                        }
                        
                        // Get system gain factors IF Gain - Total system gain, not including AIF and
                        // attenuators
                        bool preampEnabled = false;
                        if (lastRfpreselSegState)
                        {
                            preampEnabled = lastRfpreselPreampState;
                        }

                        // RF preselector segments take their gain from the preselector filter
                        // deltas with the preselector's preamp mode. Other segments use the route
                        // flags with the preamp flag from the segment's amplitude setting.
                        if (lastRfpreselSegState)
                        {
                            systemGainInDB = GetRFPreselSystemGainInDBPerPath(preampEnabled, eAtten, lowNoisePreampEnabled, rfpreselBand, m_IFType);
                        }
                        else
                        {
                            if (segI.PreAmpModeSetting == AmplitudeSt.AMP_PREAMP)
                            {
                                preampEnabled = true;
                            }
                            systemGainInDB = GetSystemGainInDBPerPath(lastMixFreqBandRoute, preselector, preampEnabled, eAtten, lowBandSwitchOff, m_IFType, dualConfig, softwarePreselectionSetting, imageShiftType);
                        }

                        // Get the clipping headroom per the current freq. segment
                        double segClipHeadroom = GetClippingHeadroomPerPathInDB(lastMixFreqBandRoute);

                        // Get the electrical atten factor
                        double eAttenValueMeasured = 0.0;
                        // Electronic attenuator term is the setting minus its measured loss; 6 dB
                        // set with 6.2 dB measured gives -0.2. It applies only to RF preselector
                        // segments or band 0, and only when the table exists.
                        if (lastRfpreselSegState && null != m_rfpMeasuredElecAttenValueInDB)
                        {
                            eAttenValueMeasured = ((double)eAttenValue) - m_rfpMeasuredElecAttenValueInDB[eAttenValue];
                        }
                        else if( lastMixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0 && null != m_measuredElecAttenValueInDB)
                        {
                            eAttenValueMeasured = ((double)eAttenValue) - m_measuredElecAttenValueInDB[eAttenValue];
                        }

                        // Calculate the AIF atten per the equation in section 3.10.2 of the system spec.
                        t = systemGainInDB + segClipHeadroom + eAttenValueMeasured - flatnessLoss;

                        // Auxiliary wideband replaces the equation with a fixed value: 8 dB for
                        // the Gen2 1 GHz route in band 0, otherwise 0.
                        if( IFTypes.AuxWideBand == m_IFType )
                        {
                            if ((m_AuxWBAifSignalRoute is Aif1GHzSignalRouteGen2) && (MixFreqBandRouteSelectEnum.RFBand0 == segI.MixFreqBandRoute))
                            {
                                t = 8.0;
                            }
                            else
                            {
                                t = 0;
                            }
                        }

                        // Use hash table to reflect what was selected by AIFPath to read the offset from file

                        if (m_HashIndex.Length > 0)
                        {
                            m_HashIndex.Remove(0, m_HashIndex.Length);
                        }
                        m_HashIndex.Append(lastMixFreqBandRoute.ToString());
                        if (preampEnabled)
                        {
                            m_HashIndex.Append("PA1");
                        }
                        if (eAtten)
                        {
                            m_HashIndex.Append("EA1");
                        }

                        t = t + Convert.ToDouble(m_SystemGainOffsetHT[m_HashIndex.ToString()]);

                        // Removes each route's IF gain adjustment; the narrowband route also adds
                        // its IF gain offset. The Gen2 1 GHz auxiliary route gets no adjustment.
                        switch (this.m_IFType )
                        {
                            case IFTypes.AuxWideBand:
                                if( (m_AuxWBAifSignalRoute != null) &&
                                    !(m_AuxWBAifSignalRoute is Aif1GHzSignalRouteGen2) )
                                {
                                    t -= m_AuxWBAifSignalRoute.IFGainAdjust;
                                }
                                break;
                            case IFTypes.WideBand:
                                if (m_WBAifSignalRoute != null)
                                {
                                    t -= m_WBAifSignalRoute.IFGainAdjust;
                                }
                                break;
                            case IFTypes.MedBandWide:
                                t -= m_Dif40SignalRoute.IFGainAdjust;
                                break;
                            default:
                                t -= m_AifSignalRoute.IFGainAdjust;
                                t += m_AifSignalRoute.IFGainOffset;
                                break;
                        }
                        
						{
							// Handle over and under range for the IFVarAtten
							if (t < minAIFAttenValueInDB)
							{
								t = minAIFAttenValueInDB;
							}
							else if (t > maxAIFAttenValueInDB)
							{
								t = maxAIFAttenValueInDB;
							}
						}

                        // RF preselector results are also saved per filter band for
                        // SetupSweepIntMix to read back.
                        if (lastRfpreselSegState)
                        {   // preselector executes only for MixFreqBandRouteSelectEnum.RFBand0
                            segI.AifAttenValue = t;
                            m_rfpCalculatedAifAttenValueInDBPerPath[(int)rfpreselBand] = t;
                        }
                        else
                        {
                            segI.AifAttenValue = t;
    					}
                    }
                    else if (m_CompensationState)
                    {
                        int flatMeasPointIndex = 0;
                        switch (this.m_IFType)
                        {
                            case IFTypes.NarrowBand:
                            case IFTypes.Zif:
                            case IFTypes.Hif:
                            case IFTypes.ZifNarrowBand:
                                flatMeasPointIndex = 322;
                                break;
                            case IFTypes.MedBandWide:
                                flatMeasPointIndex = 250;
                                break;
                            case IFTypes.WideBand:
                            case IFTypes.AuxWideBand:                                
                                if (m_HwCapabilities.MaxIFBWFlat > 160.0e6)
                                {
                                    if (m_DualIFSetting == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                                    {
                                        flatMeasPointIndex = 877;
                                    }
                                    else
                                    {
                                        flatMeasPointIndex = 750;                                        
                                    }
                                }
                                else
                                {
                                	flatMeasPointIndex = 300;
                                }
                                break;
                        }

                        if (flatMeasPointIndex != 0)
                        {
                            int targetVarAtten = 0;
                            // With no stored target for this point the loop moves straight to the
                            // next segment, leaving this segment's AifAttenValue unchanged.
                            if (!m_ExtMixAifAttenTargets.ContainsKey(flatMeasPointIndex))
                            {
                                continue;
                            }
                            targetVarAtten = m_ExtMixAifAttenTargets[flatMeasPointIndex];

                            // Get the flatnesss loss for the current segment
                            if (m_freqRespComp == null)
                            {
                                flatnessLoss = 0.0;
                            }
                            else if (m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            {
                                flatnessLoss = segI.MinFlatnessLoss + segI.FlatnessTempComp;
                            }
                            else if (m_freqRespComp.FlatnessCorrections && !m_freqRespComp.TemperatureCorrections)
                            {
                                flatnessLoss = segI.MinFlatnessLoss;
                            }
                            else if (!m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            {
                                flatnessLoss = segI.FlatnessTempComp;
                            }
                            else
                            {
                                flatnessLoss = 0.0;
                            }

                            // Target minus flatness, truncated toward zero: a target of 12 with
                            // 1.7 dB flatness gives 10.
                            int newValue = (int)(targetVarAtten - flatnessLoss);

                            // Check for user-defined EM AIF min setting
                            if (m_ExtMixAifMinSettings.ContainsKey(flatMeasPointIndex))
                            {
                                newValue = System.Math.Max(newValue, m_ExtMixAifMinSettings[flatMeasPointIndex]);
                            }
                            // Check for user-defined EM AIF max setting
                            if (m_ExtMixAifMaxSettings.ContainsKey(flatMeasPointIndex))
                            {
                                newValue = System.Math.Min(newValue, m_ExtMixAifMaxSettings[flatMeasPointIndex]);
                            }

                            newValue = (int)System.Math.Max(newValue, minAIFAttenValueInDB);
                            newValue = (int)System.Math.Min(newValue, maxAIFAttenValueInDB);

                            segI.AifAttenValue = newValue;
                        }
                    }
                    else if (lastRfpreselSegState)
                    {
                        segI.AifAttenValue = minAttenValueInDB;
                        m_rfpCalculatedAifAttenValueInDBPerPath[(int)rfpreselBand] = minAttenValueInDB;
                    }
                    else
                    {
                        segI.AifAttenValue = minAttenValueInDB;
                    }
                }
                else
                {
                    // Repeated band: reuse the last computed t.
                    segI.AifAttenValue = t;
                }

                lastSoftwarePreselectionSetting = softwarePreselectionSetting;
            }
        }

		/// <summary>
		/// Preview form of ComputeAifAttenForAllSegments for a given IF type. It always subtracts
		/// both flatness terms and applies no IF gain adjustment, no auxiliary override and no
		/// external mixing branch. It does not update the per-band preselector array.
		/// </summary>
		public override void PreviewAifAttenForAllSegments( IList<SweepSegmentInfo> segments, bool preselector, bool eAtten, int eAttenValue, bool lowNoisePath, IFTypes ifType, bool useRfPreselector, AIFSignalRouteConfig.DualIFConfiguration dualConfig, bool lowNoisePreampEnabled )
		{   
            MixFreqBandRouteSelectEnum lastMixFreqBandRoute = MixFreqBandRouteSelectEnum.InvalidBand;
		        
            double flatnessLoss;
            double systemGainInDB;
            Agilent.Physics.RFPresel_BandLockEnum rfpreselBand = Agilent.Physics.RFPresel_BandLockEnum.UNDEFINED_BAND;
            bool lastRfpreselSegState = false;
            bool lastRfpreselPreampState = false;
             
            double t = System.Double.MinValue;
            double maxAIFAttenValueInDB = 0.0;
            double minAIFAttenValueInDB = 0.0;
            switch (ifType)
            {
                case IFTypes.AuxWideBand:
                    if (null != m_AuxWBAifVarAtten)
                    {
                        maxAIFAttenValueInDB = m_AuxWBAifVarAtten.MaxValueInDB;
                        minAIFAttenValueInDB = m_AuxWBAifVarAtten.MinValueInDB;
                    }
                    break;
                case IFTypes.WideBand:
                    maxAIFAttenValueInDB = m_WBAifVarAtten.MaxValueInDB;
                    minAIFAttenValueInDB = m_WBAifVarAtten.MinValueInDB;
                    break;
                case IFTypes.MedBandWide:
                    maxAIFAttenValueInDB = m_Dif40AifVarAttenuator.MaxValueInDB;
                    minAIFAttenValueInDB = m_Dif40AifVarAttenuator.MinValueInDB;
                    break;
                case IFTypes.NarrowBand:
                default:
                    maxAIFAttenValueInDB = m_AifVarAttenuator.MaxValueInDB;
                    minAIFAttenValueInDB = m_AifVarAttenuator.MinValueInDB;
                    break;                
            }

            for (int i = 0; i < segments.Count; ++i)
            {
                SweepSegmentInfo segI = segments[i];
                MixFreqBandRouteSelectEnum currMixFreqBandRoute = segI.MixFreqBandRoute;

                if ((null != m_RFPreselector && segI.RFPreselectorSegments.Count > 0) & useRfPreselector)
                {
                    RFPreselectorSegment pRFPreselectorSegment = (RFPreselectorSegment)segI.RFPreselectorSegments[0]; // assume only one rfpresel segment per sweep segment
                    if ((pRFPreselectorSegment.Band != rfpreselBand) &&
                        (currMixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0) &&
                        pRFPreselectorSegment.RFPreselectorActive)
                    {
                        lastRfpreselPreampState = pRFPreselectorSegment.RFPreselPreampMode;
                        lastRfpreselSegState = true;
                        rfpreselBand = pRFPreselectorSegment.Band;
                    }
                    else if (currMixFreqBandRoute != MixFreqBandRouteSelectEnum.RFBand0)
                    {
                        lastRfpreselSegState = false;
                        lastRfpreselPreampState = false;
                    }
                }

                // When the RF preselector is requested but this segment is not in a preselector
                // state, the method returns and later segments are not written.
                if (!lastRfpreselSegState & useRfPreselector)
                {
                    return;
                }

                // Recompute on the first segment, a band change, or any RF preselector segment;
                // otherwise reuse t.
                if ((t == System.Double.MinValue) || (lastMixFreqBandRoute != currMixFreqBandRoute) ||
                    lastRfpreselSegState)
                {
                    // At times the mixer band (say H1 to H2, changes but we stay within the same IF band, 
                    // technically we should need to redo this loop since it is based on the total clipping headroom which standover up changing within 
                    // the IF band. Only if the IF Band changes do we really need to go though this loop again
                    lastMixFreqBandRoute = currMixFreqBandRoute;


                    // Get the flatnesss loss for the current segment
                    flatnessLoss = segI.MinFlatnessLoss + segI.FlatnessTempComp;
                        
                    // Get system gain factors IF Gain - Total system gain, not including AIF and
                    // attenuators
                    bool preampEnabled = false;
                    if (lastRfpreselSegState)
                    {
                        preampEnabled = lastRfpreselPreampState;
                    }
                    

                    if (lastRfpreselSegState)
                    {
                        systemGainInDB = GetRFPreselSystemGainInDBPerPath(preampEnabled, eAtten, lowNoisePreampEnabled, rfpreselBand, ifType);
                    }
                    else
                    {
                        if (segI.PreAmpModeSetting == AmplitudeSt.AMP_PREAMP)
                        {
                            preampEnabled = true;
                        }
                        systemGainInDB = GetSystemGainInDBPerPath(lastMixFreqBandRoute, preselector, preampEnabled, eAtten, lowNoisePath, ifType, dualConfig, segI.SoftwarePreselectionState, segI.ImageShiftType);
                    }

                    // Get the clipping headroom per the current freq. segment
                    double segClipHeadroom = GetClippingHeadroomPerPathInDB(lastMixFreqBandRoute);

                    // Get the electrical atten factor
                    double eAttenValueMeasured = 0.0;
                    if (lastRfpreselSegState && null != m_rfpMeasuredElecAttenValueInDB)
                    {
                        eAttenValueMeasured = ((double)eAttenValue) - m_rfpMeasuredElecAttenValueInDB[eAttenValue];
                    }
                    else if (lastMixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0 && null != m_measuredElecAttenValueInDB)
                    {
                        eAttenValueMeasured = ((double)eAttenValue) - m_measuredElecAttenValueInDB[eAttenValue];
                    }

                    // Calculate the AIF atten per the equation in section 3.10.2 of the system spec.
                    t = systemGainInDB + segClipHeadroom + eAttenValueMeasured - flatnessLoss;

                    // Use hash table to reflect what was selected by AIFPath to read the offset from file

                     if (m_HashIndex.Length > 0)
                     {
                         m_HashIndex.Remove(0, m_HashIndex.Length);
                     }
                     m_HashIndex.Append(lastMixFreqBandRoute.ToString());
                     if (preampEnabled)
                     {
                         m_HashIndex.Append("PA1");
                     }
                     if (eAtten)
                     {
                         m_HashIndex.Append("EA1");
                     }

                     // Offset from the same key scheme; an absent key adds 0.
                     t = t + Convert.ToDouble(m_SystemGainOffsetHT[m_HashIndex.ToString()]);
					
					// Handle over and under range for the IFVarAtten
					if (t < minAIFAttenValueInDB)
					{
						t = minAIFAttenValueInDB;
					}
					else if (t > maxAIFAttenValueInDB)
					{
						t = maxAIFAttenValueInDB;
					}

                    if(lastRfpreselSegState)
                    {
                        segI.AifAttenValue = t;
                    }
                    else
                    {
                        segI.AifAttenValue = t;
					}
                }
                else
                {
                    segI.AifAttenValue = t;
                }
            }
        }

        /// <summary>
        /// Returns the live array, not a copy, so callers see later recomputations.
        /// </summary>
        public override double[] GetRFPreselCalculatedAifAttenForAllSegments()
        {
            return m_rfpCalculatedAifAttenValueInDBPerPath;
        }

        /// <summary>
        /// Index is the band enum's integer value. Values outside the list, including negative ones
        /// made huge by the uint cast, give 0.
        /// </summary>
        public override double GetClippingHeadroomPerPathInDB(MixFreqBandRouteSelectEnum arg)
        {
            uint i = (uint)arg;
            double segClipHeadroom = 0.0;

            if ( (null != m_clippingHeadroomInDB) && (i < m_clippingHeadroomInDB.Count) )
            {
                segClipHeadroom = m_clippingHeadroomInDB[(int)i];
            }
            
            return segClipHeadroom;
        }

        /// <summary>
        /// Picks the alignment temperature matching the path that GetSystemGainInDBPerPath would
        /// select. A missing preselector counts as preselected. Preselector bypass with the
        /// low-band switch off matches no case and returns 0.
        /// </summary>
        public override double GetTemperatureOfSystemGain(FlatnessSignalRouteConfig flatnessSignalPathConfig, MixFreqBandRouteSelectEnum band, bool preamp, bool preselector, bool preselectorAbsent)
        {
            bool eAtten = flatnessSignalPathConfig.EAtten;
            bool lowBandSwitchOff = flatnessSignalPathConfig.LowBandSwitchOff;
            double tempOfSysGain = 0.0;
            if (band == MixFreqBandRouteSelectEnum.RFBand0)
            {
                if (preamp)
				{
					tempOfSysGain = m_tempLowBandPreampSystGainInC;
				}
				else if (eAtten)
				{
					tempOfSysGain = m_tempLowBandEAttenSystGainInC;
				}
				else
				{
					tempOfSysGain = m_tempLowBandNominalSystGainInC;
				}
			}
			else
			{
				if (preamp)
				{
					if (preselector || preselectorAbsent)
					{
						tempOfSysGain = m_tempHighBandPreampSystGainInC;
					}
					else
					{
						tempOfSysGain = m_tempHighBandPreampPreselBypassSystGainInC;
					}
				}
				else
				{
					if (preselector || preselectorAbsent)
					{
						if (lowBandSwitchOff)
						{
							tempOfSysGain = m_tempLowNoiseHighBandNominalGainInC;
						}
						else
						{
							tempOfSysGain = m_tempHighBandNominalSystGainInC;
						}
					}
					else
					{
						if (!lowBandSwitchOff)
						{
							tempOfSysGain = m_tempHighBandPreselBypassSystGainInC;
						}
					}
				}
			}

			return tempOfSysGain;
		}

        /// <summary>
        /// RF preselector path temperature: electronic attenuator or nominal.
        /// </summary>
        public override double GetRFPreselTemperatureOfSystemGain(bool eAtten)
        {
            double tempOfSysGain = 0.0;
            if (eAtten)
            {
                tempOfSysGain = m_rfpTempLowBandEAttenSystGainInC;
            }
			else
			{
				tempOfSysGain = m_rfpTempLowBandNominalSystGainInC;
			}
						
			return tempOfSysGain;
        }

        public override double GetSystemGainTemperatureSlope(string hashIndex)
        {
            double SystemGainTempSlope = 0.0;
            if (null != m_SystemGainTempSlopeHT && null != hashIndex)
            {
                SystemGainTempSlope = Convert.ToDouble(m_SystemGainTempSlopeHT[hashIndex]);
            }
            return SystemGainTempSlope;
        }

        public override double GetSystemGainTemperatureMixingModeSlope(int hashIndex)
        {
            double SystemGainTempSlope = 0.0;
            if (null != m_SystemGainTempSlopeMixingModeHT)
            {
				SystemGainTempSlope = Convert.ToDouble(m_SystemGainTempSlopeMixingModeHT[hashIndex]);
            }
            return SystemGainTempSlope;
        }

        public override double GetSystemGainTemperatureSlopePAA(string hashIndex)
        {
            double SystemGainTempSlope = 0.0;
            if (null != m_SystemGainTempSlopePAAHT && null != hashIndex)
            {
				SystemGainTempSlope = Convert.ToDouble(m_SystemGainTempSlopePAAHT[hashIndex]);
            }
            return SystemGainTempSlope;
        }

		public override double GetRFPreselSystemGainTemperatureSlope(string hashIndex)
		{
			double SystemGainTempSlope = 0.0;
			if (null != m_RFPreselSystemGainTempSlopeHT && null != hashIndex )
			{
				SystemGainTempSlope = Convert.ToDouble(m_RFPreselSystemGainTempSlopeHT[hashIndex]);
			}
			return SystemGainTempSlope;
		}

        public override double GetRFPreselBypassRf2SystemGainTemperatureSlope(string hashIndex)
        {
            double SystemGainTempSlope = 0.0;
            if (null != m_RFPreselBypassRf2SystemGainTempSlopeHT && null != hashIndex )
			{
				SystemGainTempSlope = Convert.ToDouble(m_RFPreselBypassRf2SystemGainTempSlopeHT[hashIndex]);
			}
			return SystemGainTempSlope;
        }


        /// <summary>
        /// 1 when the narrowband route has step gain enabled, else 0.
        /// </summary>
        public override int GetAifStepGainState()
        {
            if (m_AifSignalRoute.StepGain == AifSignalRouteEnums.StepGainSelectEnum.StepGainEnabled)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Dither level for a given mode without changing hardware, or 0 without dither.
        /// </summary>
        public override double GetDitherLevelFractionInDB(Agilent.Physics.ADCDitherMode dither)
        {
            double ditherLevelValue = 0.0;

            if (null != m_AdcDither)
            {
                ditherLevelValue = m_AdcDither.PreviewDitherLevelFractionInDB(dither);
            }
            return ditherLevelValue;
        }

        /// <summary>
        /// Base low-band gain plus the filter-band delta. Preamp uses the nominal gain with the P1
        /// delta, electronic attenuation uses its own gain with the EAtten P0 delta, and otherwise
        /// nominal with P0. Keys are the band's ToString, so the handlers' keys must produce the
        /// same strings; a missing key adds 0.
        /// </summary>
        public override double GetRFPreselSystemGainInDBPerPath(bool rfpreselPreamp, bool eAtten, bool lowNoisePreamp, Agilent.Physics.RFPresel_BandLockEnum rfpreselBand, Agilent.Physics.IFTypes ifType)
        {
            double totalSystemGainInDB = 0.0;
            double tempDeltaDb = 0.0;
            if (rfpreselPreamp)
            {
                tempDeltaDb = Convert.ToDouble(m_RFPFilterDeltaP1Ht[rfpreselBand.ToString()]);
                totalSystemGainInDB = RFPreselLowBandNominalSystemGainInDB(ifType) + tempDeltaDb;
            }
            else if (eAtten)
            {
                tempDeltaDb = Convert.ToDouble(m_RFPFilterDeltaEAttenP0Ht[rfpreselBand.ToString()]);
                totalSystemGainInDB = RFPreselLowBandElecAttenSystemGainInDB + tempDeltaDb;
            }
            else
            {
                tempDeltaDb = Convert.ToDouble(m_RFPFilterDeltaP0Ht[rfpreselBand.ToString()]);
                totalSystemGainInDB = RFPreselLowBandNominalSystemGainInDB(ifType) + tempDeltaDb;
            }
            return totalSystemGainInDB; 
        }

        /// <summary>
        /// Clamps to the electronic attenuator range; with no attenuator the value passes
        /// unchanged. The int cast truncates fractional limits.
        /// </summary>
        public override int LimitEAtten(int eAtten)
        {
            if (null != m_ElecAttenuator)
            {
                if (eAtten < m_ElecAttenuator.MinValueInDB)
                {
                    eAtten = (int)m_ElecAttenuator.MinValueInDB;
                }
                else if (eAtten > m_ElecAttenuator.MaxValueInDB)
                {
                    eAtten = (int)m_ElecAttenuator.MaxValueInDB;
                }
            }

            return eAtten;
        }

        /// <summary>
        /// Same clamp for the mechanical attenuator.
        /// </summary>
        public override int LimitMAtten(int mAtten)
        {
            if (null != m_MechAttenuator)
            {
                if (mAtten < m_MechAttenuator.MinValueInDB)
                {
                    mAtten = (int)m_MechAttenuator.MinValueInDB;
                }
                else if (mAtten > m_MechAttenuator.MaxValueInDB)
                {
                    mAtten = (int)m_MechAttenuator.MaxValueInDB;
                }
            }

            return mAtten;
        }

        /// <summary>
        /// Sets every bound IF attenuator to its reference; called when compensation is switched
        /// off.
        /// </summary>
        public override void SetAIFReferenceState()
        {
            if (null != m_AuxWBAifSignalRoute)
            {
                m_AuxWBAifSignalRoute.AifVarAttenInDB = ReferenceAuxWBAifAttenValueInDB;
            }
            if (null != m_WBAifSignalRoute)
            {
                m_WBAifSignalRoute.AifVarAttenInDB = ReferenceWBAifAttenValueInDB;
            }
            if (null != m_Dif40SignalRoute)
            {
                m_Dif40SignalRoute.AifVarAttenInDB = ReferenceDif40AifAttenValueInDB;
            }
            if (null != m_AifVarAttenuator)
            {
                m_AifVarAttenuator.CurrentValueInDB = ReferenceAifAttenValueInDB;
            }
        }

        /// <summary>
        /// Reads the 1 GHz file at setting divided by step plus 1, row 0 being the date. With 0.5
        /// dB steps a 10 dB setting reads row 21. Other route types or no file give 0.
        /// </summary>
        public override double GetMeasuredAuxWBAifAttenValueInDB(double attenValue)
        {
            double attenMeasured = 0;
            if ((m_AuxWBAifSignalRoute is Aif1GHzSignalRoute) && (null != m_Aif1GHzAttenMeasuredAttenuationCalFile))
            {
                // Attenuation step size is m_AuxWBAifVarAtten.StepValueInDB
                double multFactor = 1.0 / m_AuxWBAifVarAtten.StepValueInDB;

                // Get to target array index for the handed atten value
                int doubledAttenValue = (int)(attenValue * multFactor) + 1;

                attenMeasured = m_Aif1GHzAttenMeasuredAttenuationCalFile[doubledAttenValue];
            }
            return attenMeasured; // really value in dB
        }

        /// <summary>
        /// Aif140 indexes the event-filled list directly by setting and returns 0 beyond its end.
        /// Aif255 reads row setting + 1 from the Aif255 file, or from the Aif500 file when dual-IF
        /// is Dual.
        /// </summary>
        public override double GetMeasuredWBAifAttenValueInDB(int attenValue, AIFSignalRouteConfig.DualIFConfiguration dualIFSetting)
        {
            double attenMeasured = 0.0;
            if ((m_WBAifSignalRoute is Aif140SignalRoute) && 
                (null != m_measuredWBAifAttenValueInDB &&
                attenValue < m_measuredWBAifAttenValueInDB.Count))
            {
                attenMeasured = m_measuredWBAifAttenValueInDB[attenValue];
            } 
            else if ((m_WBAifSignalRoute is Aif255SignalRoute) && 
                (dualIFSetting != AIFSignalRouteConfig.DualIFConfiguration.Dual) &&
                (null != m_Aif255AttenMeasuredAttenuationCalFile))
            {
                // Note that the attenuator step size is 1 dB so explicit conversion is not needed.
                int steppedAttenValue = attenValue + 1;
                attenMeasured = m_Aif255AttenMeasuredAttenuationCalFile[steppedAttenValue];
            }
            else if ((m_WBAifSignalRoute is Aif255SignalRoute) && 
                (dualIFSetting == AIFSignalRouteConfig.DualIFConfiguration.Dual) &&
                (null != m_Aif500AttenMeasuredAttenuationCalFile))
            {
                // Note that the attenuator step size is 1 dB so explicit conversion is not needed.
                int steppedAttenValue = attenValue + 1;
                attenMeasured = m_Aif500AttenMeasuredAttenuationCalFile[steppedAttenValue];
            }
            return attenMeasured; // really value in dB
        }

        /// <summary>
        /// Exact-key lookup; a setting not delivered by the calibration file gives 0.
        /// </summary>
        public override double GetMeasuredDif40AifAttenValueInDB(double attenValue)
        {
            double attenMeasured = 0;
            if (m_measuredDif40AifAttenValueInDB != null && m_measuredDif40AifAttenValueInDB.ContainsKey(attenValue))
            {
                attenMeasured = (double)m_measuredDif40AifAttenValueInDB[attenValue];
            }
            return attenMeasured; // really value in dB
        }

        /// <summary>
        /// For narrowband, ZIF and HIF returns how far the live AIF path gain has moved since the
        /// current system gain was aligned: live 0.3 with snapshot 0.1 gives 0.2. Wideband types
        /// log a critical trace and return 0, as do all other types.
        /// </summary>
        public override double  GetCurrentAifRefPathGainDelta()
        {
	        if( m_IFType == IFTypes.NarrowBand  ||
		        m_IFType == IFTypes.Zif           ||
			    m_IFType == IFTypes.Hif )
	        {
                return m_CurrentAifPathGainDelta.Value - m_CurrentSysGainAifPathGainDelta;
	        }
	        else if( m_IFType == IFTypes.AuxWideBand ||
	                 m_IFType == IFTypes.WideBand ||
		        m_IFType == IFTypes.MedBandWide )
	        {
		        PhysicsTrace.Trace(TraceEventType.Critical, "WB IF gain error has not been worked out yet.  Please revisit the SAGainCompensator.");  
		        return 0.0;
	        }

	        return 0.0;
        }

        /// <summary>
        /// Normalized offset for a band, indexed by the band's integer value.
        /// </summary>
        public override double GetTcOffsetBxNorm(MixFreqBandRouteSelectEnum band) 
        { 
            return m_tcOffsetBxNorm[(int)band]; 
        }

#endregion // Public functions

#region Protected functions

        /// <summary>
        /// Hook for low-noise preamp gain; 0 here, and virtual so a subclass can supply a value.
        /// </summary>
        protected virtual double GetPreampGain()
        {
            return 0.0;
        }

#region Cal File Event Handlers

		/// <summary>
		/// Row 1 sets the narrowband nominal gain and snapshots the AIF path delta; rows 2 to 5 set
		/// medium-band, wideband, dual wideband and auxiliary wideband gains.
		/// </summary>
		protected void LowBandNominalPathSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double value = e.Value;

			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;
			
			switch (index)
			{
				case 1:
					m_lowBandNominalSystGainInDB = value;
					m_LowBandNominalSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
					break;
				case 2:
					m_MBIF_LowBandNominalSystemGainInDB = value;
					break;
				case 3:
					m_WBIF_LowBandNominalSystemGainInDB = value;
					break;
                case 4:
                    m_DualWBIF_LowBandNominalSystemGainInDB = value;
                    break;
                case 5:
                    m_AuxWBIF_LowBandNominalSystemGainInDB = value;
                    break;
			}
		}

		/// <summary>
		/// Odd rows from 3 on hold preamp gains and even rows electronic attenuator gains, in order
		/// medium-band, wideband, dual wideband and auxiliary wideband. Only rows 1 and 2, the
		/// narrowband pair, snapshot the delta.
		/// </summary>
		protected void LowBandAltPathsSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double value = e.Value;

			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;

			switch (index)
			{
				case 1:
					m_lowBandPreampSystGainInDB = value;
					m_LowBandPreampSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
					break;
				case 2:
					m_lowBandEAttenSystGainInDB = value;
					m_EAttenSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
					break;
                case 3:
                    m_MBIF_LowBandPreampSystemGainInDB = value;
                    break;
                case 4:
                    m_MBIF_LowBandElecAttenSystemGainInDB = value;
                    break;
                case 5:
                    m_WBIF_LowBandPreampSystemGainInDB = value;
                    break;
                case 6:
                    m_WBIF_LowBandElecAttenSystemGainInDB = value;
                    break;
                case 7:
                    m_DualWBIF_LowBandPreampSystemGainInDB = value;
                    break;
                case 8:
                    m_DualWBIF_LowBandElecAttenSystemGainInDB = value;
                    break;
				case 9:
					m_AuxWBIF_LowBandPreampSystemGainInDB = value;
					break;
				case 10:
					m_AuxWBIF_LowBandElecAttenSystemGainInDB = value;
					break;
			}
		}


        /// <summary>
        /// Only row 1 is used.
        /// </summary>
        protected void HighBandNominalPathSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double value = e.Value;

			// Only the nominal gain row is used
			if(index != 1) return;

			m_highBandNominalSystGainInDB = value;
			m_HighBandNominalSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
		}

        /// <summary>
        /// Row 1 is the narrowband high-band preamp gain and row 2 the preselector-bypass gain,
        /// each with a delta snapshot.
        /// </summary>
        protected void HighBandAltPathsSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double value = e.Value;

			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;

			switch (index)
			{
			case 1:
				m_highBandPreampSystGainInDB = value;
				m_HighBandPreampSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
				break;

			case 2:
				m_highBandPreselBypassSystGainInDB = value;
				m_HighBandPreselBypassSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
				break;
			}
		}

        /// <summary>
        /// ECal rows follow the low-band nominal layout: 1 narrowband with snapshot, then
        /// medium-band, wideband, dual wideband, auxiliary wideband.
        /// </summary>
        protected void ECalPathSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;
			double value = e.Value;

			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;

			switch (index)
			{
			case 1:
				m_eCalSystGainInDB = value;
				m_ECalSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
				break;
			case 2:
				m_MBIF_EcalSystemGainInDB = value;
				break;
			case 3:
				m_WBIF_EcalSystemGainInDB = value;
				break;
            case 4:
                m_DualWBIF_EcalSystemGainInDB = value;
                break;
            case 5:
                m_AuxWBIF_EcalSystemGainInDB = value;
                break;
			}
		}

		/// <summary>
		/// Row n goes to index n - 1. Rows must arrive without gaps, since List.Insert throws when
		/// the index exceeds Count.
		/// </summary>
		protected void ClippingHeadroomRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;

			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;

			if(m_clippingHeadroomInDB != null)
			{		
				--index;
				double val = e.Value;
				if(index < m_clippingHeadroomInDB.Count)
				{
					m_clippingHeadroomInDB[index] = val;
				}
				else
				{
					m_clippingHeadroomInDB.Insert(index, val);
				}
			}
		}


		/// <summary>
		/// Only row 3 is used, as the narrowband AIF reference.
		/// </summary>
		protected void ThirdConvAlignToolsRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;

			if( index == 3 )
			{
				m_ReferenceAifAttenValueInDB = e.Value;
			}
		}

		/// <summary>
		/// Same row n to index n - 1 rule, and the same no-gap requirement on insert.
		/// </summary>
		protected void ElecAttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;

			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;


			if(m_measuredElecAttenValueInDB != null)
			{		
				--index;
				double val = e.Value;
				if(index < m_measuredElecAttenValueInDB.Count)
				{
					m_measuredElecAttenValueInDB[index] = val;
				}
				else
				{
					m_measuredElecAttenValueInDB.Insert(index, val);
				}
			}
		}

		/// <summary>
		/// After dropping the date row, index 36 is the AC coupling path and goes to its own field;
		/// all other rows fill the step table.
		/// </summary>
		protected void MechAttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;

			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;

			// Adjust the array index.
			--index;

			double val = e.Value;
			if(index == 36) // mech atten AC coupling path
			{
				m_MeasuredMechAttenACPathValueInDB = val;
			}
			else
			{
				if( m_measuredMechAttenValueInDB != null)
				{		
					if(index < m_measuredMechAttenValueInDB.Count)
					{
						m_measuredMechAttenValueInDB[index] = val;
					}
					else
					{
						m_measuredMechAttenValueInDB.Insert(index, val);
					}
				}
			}
		}

		/// <summary>
		/// Narrowband AIF measurements, row n to index n - 1.
		/// </summary>
		protected void AifAttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;

			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;


			if(m_measuredAifAttenValueInDB != null)
			{		
				--index;
				double val = e.Value;
				if(index < m_measuredAifAttenValueInDB.Count)
				{
					m_measuredAifAttenValueInDB[index] = val;
				}
				else
				{
					m_measuredAifAttenValueInDB.Insert(index, val);
				}
			}
		}

		/// <summary>
		/// Wideband Aif140 measurements, same layout.
		/// </summary>
		protected void WBAifAttenMeasuredRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;

			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;


			if(m_measuredWBAifAttenValueInDB != null)
			{		
				--index;
				double val = e.Value;
				if(index < m_measuredWBAifAttenValueInDB.Count)
				{
					m_measuredWBAifAttenValueInDB[index] = val;
				}
				else
				{
					m_measuredWBAifAttenValueInDB.Insert(index, val);
				}
			}
		}
		
		/// <summary>
		/// Row 2 is the wideband reference attenuation.
		/// </summary>
		protected void WBAifAlignToolsRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int pAlignToolsIndex = e.Index;
			if( pAlignToolsIndex == 2 ) // wb ref if attenuator row/index
			{
				m_ReferenceWBAifAttenValueInDB = e.Value;
			}
		}

        /// <summary>
        /// Only row 1 holds the step gain.
        /// </summary>
        protected void AifMeasuredStepGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index != 1)
            {
                return;
            }
            m_MeasuredAifStepGainValueInDB = e.Value;
        }
        

        /// <summary>
        /// Row 1 feeds both the UWBand7 gain and the V reference, row 2 both the UWBand8 gain and
        /// the W reference.
        /// </summary>
        protected void VWIFVarAttenRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int pCalFileIndex = e.Index;

			if (pCalFileIndex == 0)
				return;

			switch (pCalFileIndex)
			{
			case 1:
			    m_VBandIF_VarAtten = e.Value;
                m_VReferenceAifAttenValueInDB = e.Value;
				break;
			case 2:
			    m_WBandIF_VarAtten = e.Value;
                m_WReferenceAifAttenValueInDB = e.Value;
				break;
            }
		}


		/// <summary>
		/// Maps each named row to its temperature field; unknown names are ignored.
		/// </summary>
		protected void TempOfSystemGainRowChanged(object sender, StringIndexedCalFileChangedEventArgs e)
		{
			string index = e.Index;
			double value = e.Value;

			if (index.CompareTo("LowBandNominal") == 0)
			{
				m_tempLowBandNominalSystGainInC = value;
			}
			else if (index.CompareTo("LowBandPreamp") == 0)
			{
				m_tempLowBandPreampSystGainInC = value;
			}
			else if (index.CompareTo("LowBandElecAtten") == 0)
			{
				m_tempLowBandEAttenSystGainInC = value;
			}
			else if (index.CompareTo("HighBandNominal") == 0)
			{
				m_tempHighBandNominalSystGainInC = value;
			}
			else if (index.CompareTo("HighBandPreamp" ) == 0)
			{
				m_tempHighBandPreampSystGainInC = value;
			}
			else if (index.CompareTo("HighBandPreselectorBypass") == 0)
			{
				m_tempHighBandPreselBypassSystGainInC = value;
			}
			else if (index.CompareTo("ECal" ) == 0)
			{
				m_tempECalSystGainInC = value;
			}
			else if (index.CompareTo("LowNoiseHighBandPathNominal") == 0)
			{
				m_tempLowNoiseHighBandNominalGainInC = value;
            }
            else if (index.CompareTo("RFPreselLowBandNominal") == 0)
            {
                m_rfpTempLowBandNominalSystGainInC = value;
            }
            else if (index.CompareTo("RFPreselLowBandElecAtten") == 0)
            {
                m_rfpTempLowBandEAttenSystGainInC = value;
            }
			else if (index.CompareTo("HighBandPreselBypassPreamp" ) == 0)
			{
				m_tempHighBandPreampPreselBypassSystGainInC = value;
			}
			else if (index.CompareTo("LowBandLowNoisePreamp" ) == 0)
			{
				m_tempLowBandLowNoisePreampSystGainInC = value;
			}
			else if (index.CompareTo("HighBandLowNoisePreamp" ) == 0)
			{
				m_tempHighBandLowNoisePreampSystGainInC = value;
			}
			else if (index.CompareTo("HighBandPreselBypassLowNoisePreamp" ) == 0)
			{
				m_tempHighBandLowNoisePreampPreselBypassSystGainInC = value;
			}

		}

        /// <summary>
        /// Stores the slope under its key, then mirrors rows 1, 5, ... into the offset array. Rows
        /// up to 44 go to slot (row - 1) / 4, and rows 201 to 249 go to that quotient from row 201
        /// plus 11.
        /// </summary>
        protected void SystemGainTemperatureSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            string pKey;
            if (e.Index == 0)
            {
                pKey = "DateTime";
            }
            else
            {
                pKey = HADS.BandPathHashKey.BuildBandPathHashKey(e.Index);
            }
            m_SystemGainTempSlopeHT[pKey] = e.Value; 
            if ((e.Index - 1) % 4 == 0)
            {
                if ( e.Index <= 44 ) // for band 0-4, and wbif
                {
                     m_tcOffsetBxNorm[(e.Index - 1) / 4] = e.Value;
                }
                else if ( ( e.Index > 200 ) && 
                         ( e.Index < 250 ) ) // for XwbIF
                {
                          m_tcOffsetBxNorm[((e.Index - 201) / 4) + 11] = e.Value;
                }
            }
        }

        /// <summary>
        /// PAA slopes: same key rule, offsets only for rows up to 44.
        /// </summary>
        protected void SystemGainTemperatureSlopePAARowChanged(object sender, CalFileChangedEventArgs e)
        {
            string pKey;
            if (e.Index == 0)
            {
                pKey = "DateTime";
            }
            else
            {
                pKey = HADS.BandPathHashKey.BuildBandPathHashKey(e.Index);
            }
			m_SystemGainTempSlopePAAHT[pKey] = e.Value; 
			if (((e.Index - 1) % 4 == 0) & 
                ( e.Index <= 44 )) // this array only defined for band 0-4, and wbif
			{
                m_tcOffsetBxNormPAA[(e.Index - 1) / 4] = e.Value;
			}
        }

        /// <summary>
        /// Mixing-mode slopes, integer keys, row 0 ignored.
        /// </summary>
        protected void SystemGainTemperatureSlopeMixingModeRowChanged(object sender, CalFileChangedEventArgs e)
		{
			if ( e.Index != 0 )
			{
				int pKey = HADS.BandPathHashKey.BuildMixingModePathHashKey(e.Index);
                m_SystemGainTempSlopeMixingModeHT[pKey] = e.Value;            
            }
        }

        /// <summary>
        /// Converts a row number into the offset key. index % 5 selects the band: 1 RFBand0, 2
        /// UWBand1, 3 UWBand2, 4 UWBand3, 0 UWBand4. Rows 6 to 10 add "PA1" and rows above 10 add
        /// "EA1". Row 7 gives "UWBand1PA1", row 12 "UWBand1EA1".
        /// </summary>
        protected void SystemGainOffsetRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index != 0)
            {
                StringBuilder pKey = new StringBuilder();
                double val = e.Value;
                bool isPreamp = ((index > 5) && (index < 11));
                bool isElecAtt = (index > 10);

                switch (index % 5)
                {
                    case 0:
                        {
                            pKey.Append(MixFreqBandRouteSelectEnum.UWBand4.ToString());
                            break;
                        }
                    case 1:
                        {
                            pKey.Append(MixFreqBandRouteSelectEnum.RFBand0.ToString());
                            break;
                        }
                    case 2:
                        {
                            pKey.Append(MixFreqBandRouteSelectEnum.UWBand1.ToString());
                            break;
                        }
                    case 3:
                        {
                            pKey.Append(MixFreqBandRouteSelectEnum.UWBand2.ToString());
                            break;
                        }
                    case 4:
                        {
                            pKey.Append(MixFreqBandRouteSelectEnum.UWBand3.ToString());
                            break;
                        }
                }
                if (isPreamp)
                {
                    pKey.Append("PA1");
                }
                else if (isElecAtt)
                {
                    pKey.Append("EA1");
                }
                m_SystemGainOffsetHT[pKey.ToString()] = val;
            }
        }

        /// <summary>
        /// Row 1 is the wideband AIF path gain.
        /// </summary>
        protected void WBAIFPathGainsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index == 1)
            {
                m_WBAIFPathGainDelta = e.Value;
            }
        }

        /// <summary>
        /// Converts the row number to the attenuator setting and keys the measurement by that
        /// setting; needs the medium-band attenuator bound.
        /// </summary>
        protected void Dif40AttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

            // Get out if index is 0 i.e. the date/time
            if (index <= 0) return;

            if (m_measuredDif40AifAttenValueInDB != null)
            {
                double steppedAttenValue = m_Dif40AifVarAttenuator.GetAttenuatorSettingFromIndex(index);
                m_measuredDif40AifAttenValueInDB[steppedAttenValue] = e.Value;
            }
        }

        /// <summary>
        /// Rows 1 to 4 set medium-band, wideband, dual wideband and auxiliary wideband high-band
        /// nominal gains.
        /// </summary>
        protected void HighBandNominalPathAlignedSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            // Get out if index is 0 i.e. the date/time
            if (index <= 0) return;

            switch (index)
            {
                case 1:
                    m_MBIF_HighBandNominalSystemGainInDB = value;
                    break;
                case 2:
                    m_WBIF_HighBandNominalSystemGainInDB = value;
                    break;
                case 3:
                    m_DualWBIF_HighBandNominalSystemGainInDB = value;
                    break;
                case 4:
                    m_AuxWBIF_HighBandNominalSystemGainInDB = value;
                    break;
            }
        }

        /// <summary>
        /// Rows 1 to 4 and 13 are narrowband gains. Those holding preamp, preselector bypass,
        /// low-noise or preamp with bypass also snapshot the AIF path delta. Rows 5 to 8 are
        /// medium-band and 9 to 12 wideband. Rows 14 to 20 cover medium-band, wideband and dual
        /// wideband variants, and rows 21 to 25 auxiliary wideband.
        /// </summary>
        protected void HighBandAltPathsAlignedSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            // Get out if index is 0 i.e. the date/time
            if (index <= 0) return;

            switch (index)
            {
                // Preamp
                case 1:
                    m_highBandPreampSystGainInDB = value;
                    m_HighBandPreampSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                    break;

                // Preselector Bypass
                case 2:
                    m_highBandPreselBypassSystGainInDB = value;
                    m_HighBandPreselBypassSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                    break;

                // Low noise preamp
                case 3:
                    m_lowNoiseHighBandNominal = value;
                    m_lowNoiseHighBandPathDelta = m_CurrentAifPathGainDelta.Value;
                    break;
                // Low noise preselector bypass
                case 4:
                    m_lowNoisePreselBypassHighBandNominal = value;
                    break;

                case 5:
                    m_MBIF_HighBandPreampSystemGainInDB = value;
                    break;
                case 6:
                    m_MBIF_HighBandPreselBypassSystemGainInDB = value;
                    break;
                case 7:
                    m_MBIF_LowNoiseHighBandNominal = value;
                    break;
                case 8:
                    m_MBIF_LowNoisePreselBypassHighBandNominal = value;
                    break;

                case 9:
                    m_WBIF_HighBandPreampSystemGainInDB = value;
                    break;
                case 10:
                    m_WBIF_HighBandPreselBypassSystemGainInDB = value;
                    break;
                case 11:
                    m_WBIF_LowNoiseHighBandNominal = value;
                    break;
                case 12:
                    m_WBIF_LowNoisePreselBypassHighBandNominal = value;
                    break;
                case 13:
                    m_highBandPreampPreselBypassSystGainInDB = value;
                    m_HighBandPreampPreselBypassSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                    break;
                case 14:
                    m_MBIF_HighBandPreampPreselBypassSystemGainInDB = value;
                    break;
                case 15:
                    m_WBIF_HighBandPreampPreselBypassSystemGainInDB = value;
                    break;
                case 16:
                    m_DualWBIF_HighBandPreampSystemGainInDB = value;
                    break;
                case 17:
                    m_DualWBIF_HighBandPreselBypassSystemGainInDB = value;
                    break;
                case 18:
                    m_DualWBIF_LowNoiseHighBandNominal = value;
                    break;
                case 20:
                    m_DualWBIF_HighBandPreampPreselBypassSystemGainInDB = value;
                    break;
                case 21:
                    m_AuxWBIF_HighBandPreampSystemGainInDB = value;
                    break;
                case 22:
                    m_AuxWBIF_HighBandPreselBypassSystemGainInDB = value;
                    break;
                case 23:
                    m_AuxWBIF_LowNoiseHighBandNominal = value;
                    break;
                case 24:
                    m_AuxWBIF_LowNoisePreselBypassHighBandNominal = value;
                    break;
                case 25:
                    m_AuxWBIF_HighBandPreampPreselBypassSystemGainInDB = value;
                    break;
            }
        }

        /// <summary>
        /// Rows come in groups of ten: the first row of a group is narrowband with a delta
        /// snapshot, the next medium-band, the next wideband. Row 0 matches no case and is ignored.
        /// </summary>
        protected void BypassPathSystemGainsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            switch (index)
            {
                case 1:
                    m_lowNoiseMechAttenBypassSystGain = value;
                    m_lowNoiseMechAttenBypassPathDelta = m_CurrentAifPathGainDelta.Value;
                    break;

                case 2:
                    m_MBIF_lowNoiseMechAttenBypassSystGain = value;
                    break;

                case 3:
                    m_WBIF_lowNoiseMechAttenBypassSystGain = value;
                    break;

                case 11:
                    m_lowBandMechAttenBypassPreampSystGain = value;
                    m_lowBandMechAttenBypassPreampPathDelta = m_CurrentAifPathGainDelta.Value;
                    break;

                case 12:
                    m_MBIF_lowBandMechAttenBypassPreampSystGain = value;
                    break;

                case 13:
                    m_WBIF_lowBandMechAttenBypassPreampSystGain = value;
                    break;

                case 14:
                    m_highBandMechAttenBypassPreampSystGain = value;
                    m_highBandMechAttenBypassPreampPathDelta = m_CurrentAifPathGainDelta.Value;
                    break;

                case 15:
                    m_MBIF_highBandMechAttenBypassPreampSystGain = value;
                    break;

                case 16:
                    m_WBIF_highBandMechAttenBypassPreampSystGain = value;
                    break;

                case 21:
                    m_lowBandMechAttenBypassSystGain = value;
                    m_lowBandMechAttenBypassPathDelta = m_CurrentAifPathGainDelta.Value;
                    break;

                case 22:
                    m_MBIF_lowBandMechAttenBypassSystGain = value;
                    break;

                case 23:
                    m_WBIF_lowBandMechAttenBypassSystGain = value;
                    break;

                case 24:
                    m_highBandMechAttenBypassSystGain = value;
                    m_highBandMechAttenBypassPathDelta = m_CurrentAifPathGainDelta.Value;
                    break;

                case 25:
                    m_MBIF_highBandMechAttenBypassSystGain = value;
                    break;

                case 26:
                    m_WBIF_highBandMechAttenBypassSystGain = value;
                    break;

                case 31:
                    m_highBandMechAttenBypassPreampPreselBypassSystGain = value;
                    m_highBandMechAttenBypassPreampPreselBypassPathDelta = m_CurrentAifPathGainDelta.Value;
                    break;

                case 32:
                    m_MBIF_highBandMechAttenBypassPreampPreselBypassSystGain = value;
                    break;

                case 33:
                    m_WBIF_highBandMechAttenBypassPreampPreselBypassSystGain = value;
                    break;

                case 41:
                    m_highBandMechAttenBypassPreselBypassSystemGain = value;
                    m_highBandMechAttenBypassPreselBypassPathDelta = m_CurrentAifPathGainDelta.Value;
                    break;

                case 42:
                    m_MBIF_highBandMechAttenBypassPreselBypassSystemGain = value;
                    break;

                case 43:
                    m_WBIF_highBandMechAttenBypassPreselBypassSystemGain = value;
                    break;
            }
        }

        /// <summary>
        /// Row 1 sets the narrowband RF preselector gain and also the shared low-band nominal delta
        /// snapshot; rows 2 and 3 set medium-band and wideband.
        /// </summary>
        protected void RFPreselLowBandNominalPathSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
			
			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;
			
			switch (index)
			{
    			case 1:
                    m_rfpreselLowBandNominalSystGainInDB = value;
                    m_LowBandNominalSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
                    break;
			    case 2:
				    m_MBIF_rfpreselLowBandNominalSystGainInDB = value;
				    break;
			    case 3:
				    m_WBIF_rfpreselLowBandNominalSystGainInDB = value;
				    break;
			}
        }

        /// <summary>
        /// Any row after the date sets the electronic attenuator gain and its delta snapshot.
        /// </summary>
        protected void RFPreselLowBandAltPathsSystemGainRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;
			
			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;
			
			m_rfpreselLowBandEAttenSystGainInDB = value;
			m_EAttenSysGainAifPathGainDelta = m_CurrentAifPathGainDelta.Value;
        }

        /// <summary>
        /// Same layout as the standard mechanical file: index 36 is the AC path, others fill the RF
        /// preselector table.
        /// </summary>
        protected void RFPreselMechAttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;

			// Adjust the array index.
			--index;

			double val = e.Value;
			if(index == 36) // mech atten AC coupling path
			{
                m_rfpMeasuredMechAttenACPathValueInDB = val;
			}
			else
			{
                if( m_rfpMeasuredMechAttenValueInDB != null)
                {		
                    if(index < m_rfpMeasuredMechAttenValueInDB.Count)
                    {
                        m_rfpMeasuredMechAttenValueInDB[index] = val;
                    }
                    else
                    {
                        m_rfpMeasuredMechAttenValueInDB.Insert(index, val);
                    }
				}
			}
        }

        /// <summary>
        /// RF preselector electronic attenuator table, row n to index n - 1.
        /// </summary>
        protected void RFPreselElecAttenMeasuredAttenuationRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;

			// Get out if index is 0 i.e. the date/time
			if(index <= 0) return;


			if(m_rfpMeasuredElecAttenValueInDB != null)
			{		
				--index;
				double val = e.Value;
				if(index < m_rfpMeasuredElecAttenValueInDB.Count)
				{
					m_rfpMeasuredElecAttenValueInDB[index] = val;
				}
				else
				{
					m_rfpMeasuredElecAttenValueInDB.Insert(index, val);
				}
			}
        }

        /// <summary>
        /// Rows 0 and 1 are skipped, -99999 marks a row with no measurement, and row n maps to
        /// filter band n - 2 before the key is built.
        /// </summary>
        protected void RFPreselConductedDeltaP0RowChanged(object sender, CalFileChangedEventArgs e)
        {
            string pKey = "DateTime";
            int index = e.Index;

            // Get out if index is 0 i.e. the date/time
            if (index <= 0 + 1) return;

            if (e.Value == -99999.0)
            {
                return;
            }
            
            // Convert input index to RFPresel Band.
            index = index - 2;

            pKey = BandPathHashKey.GetConductedBandPathKey(index);

            m_RFPFilterDeltaP0Ht[pKey] = e.Value;
        }

        /// <summary>
        /// Same layout, storing the electronic attenuator deltas.
        /// </summary>
        protected void RFPreselConductedDeltaEAttenP0RowChanged(object sender, CalFileChangedEventArgs e)
        {
            string pKey = "DateTime";
            int index = e.Index;

            // Get out if index is 0 i.e. the date/time
            if (index <= 0 + 1) return;

            if (e.Value == -99999.0)
            {
                return;
            }
            
            // Convert input index to RFPresel Band.
            index = index - 2;

            pKey = BandPathHashKey.GetConductedBandPathKey(index);

            m_RFPFilterDeltaEAttenP0Ht[pKey] = e.Value;
        }

        /// <summary>
        /// Same layout, storing preamp (P1) deltas.
        /// </summary>
        protected void RFPreselConductedDeltaP1RowChanged(object sender, CalFileChangedEventArgs e)
        {
            string pKey = "DateTime";
            int index = e.Index;

            // Get out if index is 0 i.e. the date/time
            if (index <= 0 + 1) return;

            if (e.Value == -99999.0)
            {
                return;
            }

            // Convert input index to RFPresel Band.
            index = index - 2;

            pKey = BandPathHashKey.GetConductedBandPathKey(index);

            m_RFPFilterDeltaP1Ht[pKey] = e.Value;
        }

        /// <summary>
        /// Radiated rows share the P0 table but use radiated keys.
        /// </summary>
        protected void RFPreselRadiatedDeltaP0RowChanged(object sender, CalFileChangedEventArgs e)
        {
            string pKey = "DateTime";
            int index = e.Index;

            // Get out if index is 0 i.e. the date/time
            if (index <= 0 + 1) return;

            if (e.Value == -99999.0)
            {
                return;
            }
            
            // Convert input index to RFPresel Band.
            index = index - 2;

            pKey = BandPathHashKey.GetRadiatedBandPathKey(index);

            m_RFPFilterDeltaP0Ht[pKey] = e.Value;
        }

        protected void RFPreselRadiatedDeltaEAttenP0RowChanged(object sender, CalFileChangedEventArgs e)
        {
            string pKey = "DateTime";
            int index = e.Index;

            // Get out if index is 0 i.e. the date/time
            if (index <= 0 + 1) return;

            if (e.Value == -99999.0)
            {
                return;
            }
            
            // Convert input index to RFPresel Band.
            index = index - 2;

            pKey = BandPathHashKey.GetRadiatedBandPathKey(index);

            m_RFPFilterDeltaEAttenP0Ht[pKey] = e.Value;
        }

        protected void RFPreselRadiatedDeltaP1RowChanged(object sender, CalFileChangedEventArgs e)
        {
            string pKey = "DateTime";
            int index = e.Index;

            // Get out if index is 0 i.e. the date/time
            if (index <= 0 + 1) return;

            if (e.Value == -99999.0)
            {
                return;
            }
            
            // Convert input index to RFPresel Band.
            index = index - 2;

            pKey = BandPathHashKey.GetRadiatedBandPathKey(index);

            m_RFPFilterDeltaP1Ht[pKey] = e.Value;
        }

        /// <summary>
        /// Row 1 is the offset applied when signal input 2 is selected.
        /// </summary>
        protected void RFPreselSecondRfGainOffsetRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index == 1)
            {
                m_rfpresel2ndInputOffsetInDB = e.Value;
            }
        }

        /// <summary>
        /// Row 0 skipped; other rows keyed by RF preselector input path.
        /// </summary>
        protected void RFPreselSystemGainTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            // Get out if index is 0
            if (index == 0) return;

            string pKey = BandPathHashKey.BuildRFPreselInputPathHashKey(index);
            m_RFPreselSystemGainTempSlopeHT[pKey] = value; 
        }

        /// <summary>
        /// Row 0 is stored under "DateTime"; other rows under band path keys.
        /// </summary>
        protected void RFPreselBypassRf2SystemGainTempSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            // for index == 0
            string pKey = "DateTime";
            if (index != 0)
            {
                pKey = BandPathHashKey.BuildBandPathHashKey(index);
            }
            m_RFPreselBypassRf2SystemGainTempSlopeHT[pKey] = value;
        }

        /// <summary>
        /// Rows 1, 5 and 13 set the narrowband, medium-band and extra-wideband external mixing
        /// attenuator defaults.
        /// </summary>
        protected void ExtMixIFParametersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            // Get out if index is 0 i.e. the date/time
            if (index <= 0) return;

            switch (index)
            {
                case 1:
                    m_NBIF_VarAtten = value;
                    break;
                case 5:
                    m_MBIF_VarAtten = value;
                    break;
                case 13:
                    m_XWBIF_VarAtten = value;
                    break;
            }
        }

        /// <summary>
        /// Row 1 sets the wideband external mixing default.
        /// </summary>
        protected void ExtMix140IFParametersRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            // Get out if index is 0 i.e. the date/time
            if (index <= 0) return;

            switch (index)
            {
                case 1:
                    m_WBIF_VarAtten = value;
                    break;
            }
        }

        /// <summary>
        /// Each measurement point uses three rows: index / 3 picks the point (322, 250, 300, 750,
        /// 877) and index % 3 picks target, min or max. Row 7 gives 7 / 3 = 2 (point 300) and 7 % 3
        /// = 1 (min). Rows 15 and above are ignored.
        /// </summary>
        protected void ExtMixAifAttenRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            int val = (int)e.Value;
            int band = 0;
            switch (index / 3)
            {
                case 0:
                    band = 322;
                    break;
                case 1:
                    band = 250;
                    break;
                case 2:
                    band = 300;
                    break;
                case 3:
                    band = 750;
                    break;
                case 4:
                    band = 877;
                    break;
                default:
                    return;
            }
            switch (index % 3)
            {
                case 0:
                    m_ExtMixAifAttenTargets[band] = val;
                    break;
                case 1:
                    m_ExtMixAifMinSettings[band] = val;
                    break;
                case 2:
                    m_ExtMixAifMaxSettings[band] = val;
                    break;
            }
        }

#endregion Cal File Event Handlers

#region IF Gain Helper Functions

        /// <summary>
        /// The gain helpers below share one pattern: auxiliary wideband field, wideband dual or
        /// single field, medium-band field, and the narrowband field for every other type.
        /// </summary>
        protected double EcalSystemGainInDB(IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            switch (ifType)
            {
                case IFTypes.AuxWideBand:
                    return m_AuxWBIF_EcalSystemGainInDB;
                case IFTypes.WideBand:
                    if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                    {
                        return m_DualWBIF_EcalSystemGainInDB;
                    }
                    else
                    {
                        return m_WBIF_EcalSystemGainInDB;
                    }
                case IFTypes.MedBandWide:
                    return m_MBIF_EcalSystemGainInDB; 
                case IFTypes.NarrowBand:
                default:
                    return m_eCalSystGainInDB;
            }
        }

        /// <summary>
        /// Single-argument overloads assume a single IF.
        /// </summary>
        protected double EcalSystemGainInDB(IFTypes ifType)
        {
            return EcalSystemGainInDB(ifType, AIFSignalRouteConfig.DualIFConfiguration.Single);
        }

        protected double LowBandNominalSystemGainInDB(IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            switch (ifType)
            {
                case IFTypes.AuxWideBand:
                    return m_AuxWBIF_LowBandNominalSystemGainInDB;
                case IFTypes.WideBand:
                    if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                    {
                        return m_DualWBIF_LowBandNominalSystemGainInDB;
                    }
                    else
                    {
                        return m_WBIF_LowBandNominalSystemGainInDB;
                    }
                case IFTypes.MedBandWide:
                    return m_MBIF_LowBandNominalSystemGainInDB;
                case IFTypes.NarrowBand:
                default:
                    return m_lowBandNominalSystGainInDB;
            }
        }

        protected double LowBandNominalSystemGainInDB(IFTypes ifType)
        {
            return LowBandNominalSystemGainInDB(ifType, AIFSignalRouteConfig.DualIFConfiguration.Single);
        }

        protected double LowBandPreampSystemGainInDB(IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            switch (ifType)
            {
                case IFTypes.AuxWideBand:
                    return m_AuxWBIF_LowBandPreampSystemGainInDB;
                case IFTypes.WideBand:
                    if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                    {
                        return m_DualWBIF_LowBandPreampSystemGainInDB;
                    }
                    else
                    {
                        return m_WBIF_LowBandPreampSystemGainInDB;
                    }
                case IFTypes.MedBandWide:
                    return m_MBIF_LowBandPreampSystemGainInDB;
                case IFTypes.NarrowBand:
                default:
                    return m_lowBandPreampSystGainInDB;
            }
        }

        protected double LowBandPreampSystemGainInDB(IFTypes ifType)
        {
            return LowBandPreampSystemGainInDB(ifType, AIFSignalRouteConfig.DualIFConfiguration.Single);
        }

        protected double LowBandElecAttenSystemGainInDB(IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            switch (ifType)
            {
                case IFTypes.AuxWideBand:
                    return m_AuxWBIF_LowBandElecAttenSystemGainInDB;
                case IFTypes.WideBand:
                    if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                    {
                        return m_DualWBIF_LowBandElecAttenSystemGainInDB;
                    }
                    else
                    {
                        return m_WBIF_LowBandElecAttenSystemGainInDB;
                    }
                case IFTypes.MedBandWide:
                    return m_MBIF_LowBandElecAttenSystemGainInDB;
                case IFTypes.NarrowBand:
                default:
                    return m_lowBandEAttenSystGainInDB;
            }
        }

        protected double LowBandElecAttenSystemGainInDB(IFTypes ifType)
        {
            return LowBandElecAttenSystemGainInDB(ifType, AIFSignalRouteConfig.DualIFConfiguration.Single);
        }

        protected double HighBandNominalSystemGainInDB(IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            switch (ifType)
            {
                case IFTypes.AuxWideBand:
                    return m_AuxWBIF_HighBandNominalSystemGainInDB;
                case IFTypes.WideBand:
                    if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                    {
                        return m_DualWBIF_HighBandNominalSystemGainInDB;
                    }
                    else
                    {
                        return m_WBIF_HighBandNominalSystemGainInDB;
                    }
                case IFTypes.MedBandWide:
                    return m_MBIF_HighBandNominalSystemGainInDB;
                case IFTypes.NarrowBand:
                default:
                    return m_highBandNominalSystGainInDB;
            }
        }

        protected double HighBandPreampSystemGainInDB(IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            switch (ifType)
            {
                case IFTypes.AuxWideBand:
                    return m_AuxWBIF_HighBandPreampSystemGainInDB;
                case IFTypes.WideBand:
                    if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                    {
                        return m_DualWBIF_HighBandPreampSystemGainInDB;
                    }
                    else
                    {
                        return m_WBIF_HighBandPreampSystemGainInDB;
                    }
                case IFTypes.MedBandWide:
                    return m_MBIF_HighBandPreampSystemGainInDB;
                case IFTypes.NarrowBand:
                default:
                    return m_highBandPreampSystGainInDB;
            }
        }

        protected double HighBandPreselBypassSystemGainInDB(IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            switch (ifType)
            {
                case IFTypes.AuxWideBand:
                    return m_AuxWBIF_HighBandPreselBypassSystemGainInDB;
                case IFTypes.WideBand:
                    if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                    {
                        return m_DualWBIF_HighBandPreselBypassSystemGainInDB;
                    }
                    else
                    {
                        return m_WBIF_HighBandPreselBypassSystemGainInDB;
                    }
                case IFTypes.MedBandWide:
                    return m_MBIF_HighBandPreselBypassSystemGainInDB;
                case IFTypes.NarrowBand:
                default:
                    return m_highBandPreselBypassSystGainInDB;
            }
        }

        protected double HighBandPreampPreselBypassSystemGainInDB(IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            switch (ifType)
            {
                case IFTypes.AuxWideBand:
                    return m_AuxWBIF_HighBandPreampPreselBypassSystemGainInDB;
                case IFTypes.WideBand:
                    if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                    {
                        return m_DualWBIF_HighBandPreampPreselBypassSystemGainInDB;
                    }
                    else
                    {
                        return m_WBIF_HighBandPreampPreselBypassSystemGainInDB;
                    }
                case IFTypes.MedBandWide:
                    return m_MBIF_HighBandPreampPreselBypassSystemGainInDB;
                case IFTypes.NarrowBand:
                default:
                    return m_highBandPreampPreselBypassSystGainInDB;
            }
        }

        protected double LowNoiseHighBandNominal(IFTypes ifType, AIFSignalRouteConfig.DualIFConfiguration dualConfig)
        {
            switch (ifType)
            {
                case IFTypes.AuxWideBand:
                    return m_AuxWBIF_LowNoiseHighBandNominal;
                case IFTypes.WideBand:
                    if (dualConfig == AIFSignalRouteConfig.DualIFConfiguration.Dual)
                    {
                        return m_DualWBIF_LowNoiseHighBandNominal;
                    }
                    else
                    {
                        return m_WBIF_LowNoiseHighBandNominal;
                    }
                case IFTypes.MedBandWide:
                    return m_MBIF_LowNoiseHighBandNominal;
                case IFTypes.NarrowBand:
                default:
                    return m_lowNoiseHighBandNominal;
            }
        }

        /// <summary>
        /// No dual distinction here: wideband always returns the single-IF value.
        /// </summary>
        protected double LowNoisePreselBypassHighBandNominal(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.AuxWideBand:
                    return m_AuxWBIF_LowNoisePreselBypassHighBandNominal;
                case IFTypes.WideBand:
                        return m_WBIF_LowNoisePreselBypassHighBandNominal;
                case IFTypes.MedBandWide:
                    return m_MBIF_LowNoisePreselBypassHighBandNominal;
                case IFTypes.NarrowBand:
                default:
                    return m_lowNoisePreselBypassHighBandNominal;
            }
        }

        /// <summary>
        /// RF preselector nominal gain; auxiliary wideband falls to the narrowband value.
        /// </summary>
        protected double RFPreselLowBandNominalSystemGainInDB(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.WideBand:
                    return m_WBIF_rfpreselLowBandNominalSystGainInDB;
                case IFTypes.MedBandWide:
                    return m_MBIF_rfpreselLowBandNominalSystGainInDB;
                case IFTypes.NarrowBand:
                case IFTypes.Zif:
                default:
                    return m_rfpreselLowBandNominalSystGainInDB;
            }
        }

        /// <summary>
        /// Mechanical-attenuator bypass helpers distinguish wideband and medium-band only; all
        /// other types, auxiliary wideband included, use narrowband.
        /// </summary>
        protected double MechAttenBypassLowBand(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.WideBand:
                    return m_WBIF_lowBandMechAttenBypassSystGain;
                case IFTypes.MedBandWide:
                    return m_MBIF_lowBandMechAttenBypassSystGain;
                case IFTypes.NarrowBand:
                case IFTypes.Zif:
                default:
                    return m_lowBandMechAttenBypassSystGain;
            }
        }

        protected double MechAttenBypassHighBand(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.WideBand:
                    return m_WBIF_highBandMechAttenBypassSystGain;
                case IFTypes.MedBandWide:
                    return m_MBIF_highBandMechAttenBypassSystGain;
                case IFTypes.NarrowBand:
                case IFTypes.Zif:
                default:
                    return m_highBandMechAttenBypassSystGain;
            }
        }

        protected double MechAttenAndLowBandSwitchBypass(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.WideBand:
                    return m_WBIF_lowNoiseMechAttenBypassSystGain;
                case IFTypes.MedBandWide:
                    return m_MBIF_lowNoiseMechAttenBypassSystGain;
                case IFTypes.NarrowBand:
                case IFTypes.Zif:
                default:
                    return m_lowNoiseMechAttenBypassSystGain;
            }
        }

        protected double LowBandMechAttenBypassPreamp(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.WideBand:
                    return m_WBIF_lowBandMechAttenBypassPreampSystGain;
                case IFTypes.MedBandWide:
                    return m_MBIF_lowBandMechAttenBypassPreampSystGain;
                case IFTypes.NarrowBand:
                case IFTypes.Zif:
                default:
                    return m_lowBandMechAttenBypassPreampSystGain;
            }
        }

        protected double HighBandMechAttenBypassPreamp(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.WideBand:
                    return m_WBIF_highBandMechAttenBypassPreampSystGain;
                case IFTypes.MedBandWide:
                    return m_MBIF_highBandMechAttenBypassPreampSystGain;
                case IFTypes.NarrowBand:
                case IFTypes.Zif:
                default:
                    return m_highBandMechAttenBypassPreampSystGain;
            }
        }

        protected double MechAttenBypassPreselBypass(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.WideBand:
                    return m_WBIF_highBandMechAttenBypassPreselBypassSystemGain;
                case IFTypes.MedBandWide:
                    return m_MBIF_highBandMechAttenBypassPreselBypassSystemGain;
                case IFTypes.NarrowBand:
                case IFTypes.Zif:
                default:
                    return m_highBandMechAttenBypassPreselBypassSystemGain;
            }
        }

        protected double MechAttenBypassPreampPreselBypass(IFTypes ifType)
        {
            switch (ifType)
            {
                case IFTypes.WideBand:
                    return m_WBIF_highBandMechAttenBypassPreampPreselBypassSystGain;
                case IFTypes.MedBandWide:
                    return m_MBIF_highBandMechAttenBypassPreampPreselBypassSystGain;
                case IFTypes.NarrowBand:
                case IFTypes.Zif:
                default:
                    return m_highBandMechAttenBypassPreampPreselBypassSystGain;
            }
        }



#endregion

		/// <summary>
		/// Internal-mixing setup. It selects the system gain, flatness loss and headroom for the
		/// live route. With compensation on it programs the IF attenuator with the ceiling of the
		/// precomputed attenuation, so 21.3 becomes 22. RF preselector segments on medium-band and
		/// narrowband read the per-filter-band result instead of the segment.
		/// </summary>
		protected virtual void SetupSweepIntMix(SweepSegmentInfo segment)
        {
            // If no front end has been created, this has to be Dante's Peak or
            // Santa Fe, so just return.
            if(m_FESignalRoute == null)
            {
                return;
            }

            // Receive the mixer route select enum so that we can set the compensated system gain.
            MixFreqBandRouteSelectEnum mixRouteEnv = m_FESignalRoute.MixFreqBandRoute;
            bool rfPreselSegSel = false;
            Agilent.Physics.RFPresel_BandLockEnum rfpreselBand = Agilent.Physics.RFPresel_BandLockEnum.UNDEFINED_BAND;
            // RF preselector mode requires compensation on, route 0 and at least one preselector
            // segment.
            if (null != m_RFPreselector && this.m_CompensationState && (int)m_RFPreselector.RFPreselectorRoute == 0 && (segment.RFPreselectorSegments.Count > 0))  // for sweep/measui applications
            {
                rfPreselSegSel = true;
                rfpreselBand = ((RFPreselectorSegment)segment.RFPreselectorSegments[0]).Band;
            }

            // Get the current value of the total system gain factors per
            // path, The total includes the IF Gain – Total system gain, not includingAIF and
            // attenuators.
            SetupSystemGain(segment);

            // Set current flatness loss
            m_CurrentFlatnessLossInDB = 0.0;
            if (null != m_freqRespComp)
            {
                if (m_freqRespComp.FlatnessCorrections)
                {
                    m_CurrentFlatnessLossInDB += segment.MinFlatnessLoss;
                }
                if (m_freqRespComp.TemperatureCorrections)
                {
                    m_CurrentFlatnessLossInDB += segment.FlatnessTempComp;
                }
            }

            // Headroom for the live mixing band, not the segment's.
            m_CurrentClippingHeadroomInDB = GetClippingHeadroomPerPathInDB(mixRouteEnv);

            // Read the calucluated AIF atten from the current segment
            if (this.m_CompensationState)
            {
                switch (this.m_IFType)
                {
                    
                    case IFTypes.AuxWideBand:
                        if (null != m_AuxWBAifSignalRoute)
                        {
                            m_AuxWBAifSignalRoute.AifVarAttenInDB = Math.Ceiling(segment.AifAttenValue);
                            // 1 GHz auxiliary routes also switch their tilt path to the mixing
                            // band, whether or not compensation is on.
                            if (m_AuxWBAifSignalRoute is Aif1GHzSignalRoute)
                            {
                                ((Aif1GHzSignalRoute)m_AuxWBAifSignalRoute).SetupTiltPath(mixRouteEnv);
                            }
                        }
                        break;
                    
                    case IFTypes.WideBand:
                        if (null != m_WBAifSignalRoute)
                        {
                            m_WBAifSignalRoute.AifVarAttenInDB = Math.Ceiling(segment.AifAttenValue);
                        }
                        break;
                   
                    
                    case IFTypes.MedBandWide:
                        if (null != m_Dif40SignalRoute)
                        {
                            if (rfPreselSegSel)
                            {
                                m_Dif40SignalRoute.AifVarAttenInDB = Math.Ceiling(m_rfpCalculatedAifAttenValueInDBPerPath[(int)rfpreselBand]);
                            }
                            else
                            {
                                m_Dif40SignalRoute.AifVarAttenInDB = Math.Ceiling(segment.AifAttenValue);
                            }
                        }
                        break;
                    
                    case IFTypes.NarrowBand:
                    case IFTypes.Hif:
                    case IFTypes.Zif:
                    case IFTypes.ZifNarrowBand:
                       if ((null != m_AifVarAttenuator))
                        {
                            if (rfPreselSegSel)
                            {
                                m_AifVarAttenuator.CurrentValueInDB = Math.Ceiling(m_rfpCalculatedAifAttenValueInDBPerPath[(int)rfpreselBand]);
                            }
                            else
                            {
                                m_AifVarAttenuator.CurrentValueInDB = Math.Ceiling(segment.AifAttenValue);
                            }
                        }
                        break;
                } 
            }
            else if ((IFTypes.AuxWideBand == this.m_IFType) && (null != m_AuxWBAifSignalRoute) && (m_AuxWBAifSignalRoute is Aif1GHzSignalRoute))
            {
                ((Aif1GHzSignalRoute)m_AuxWBAifSignalRoute).SetupTiltPath(mixRouteEnv);
            }
        }

        /// <summary>
        /// Chooses the current system gain, its temperature and delta snapshot from the live route.
        /// ECal comes first, then mechanical-attenuator or low-band-switch bypass, then preamp,
        /// band, preselector and electronic attenuator. Bypass routes record a fixed 25 degree
        /// temperature.
        /// </summary>
        protected virtual void SetupSystemGain(SweepSegmentInfo segment)
        {
            // If no front end has been created, this has to be Dante's Peak or
            // Santa Fe, so just return.
            if(m_FESignalRoute == null)
            {
                return;
            }

            // Receive the mixer route select enum so that we can set the compensated system gain.
            FESignalRoute.PreampRouteSelectEnum preampState = m_FESignalRoute.PreampRoute;
            FESignalRoute.ElecAttenRouteSelectEnum electronicAttenState = m_FESignalRoute.ElecAttenRoute;
            MixFreqBandRouteSelectEnum mixRouteEnv = m_FESignalRoute.MixFreqBandRoute;
            FESignalRoute.ECalRouteSelectEnum eCalPathOn = m_FESignalRoute.ECalRoute;
            bool lowBandSwitchBypassed = m_FESignalRoute.LowBandSwitchBypassed;
            bool mechAttenBypassed = m_FESignalRoute.MechAttenBypassed;

            // With no microwave preselector the high-band path is treated as preselected.
            Preselector.PreselectorRouteSelectEnum PreselSelectionSegment = Preselector.PreselectorRouteSelectEnum.Presel;
            if (null != m_Preselector)
            {
                PreselSelectionSegment = m_Preselector.PreselectorRoute;
            }
            else
            {
                PreselSelectionSegment = Preselector.PreselectorRouteSelectEnum.Presel;
            }

            m_CurrentSystemGainInDB = 0.0;

            // ECal has precedence.
            if (eCalPathOn == FESignalRoute.ECalRouteSelectEnum.ECal)
            {
                m_CurrentSystemGainInDB = EcalSystemGainInDB(m_IFType, m_DualIFSetting);
                m_CurrentSystemGainTempInC = m_tempECalSystGainInC;
                m_CurrentSysGainAifPathGainDelta = m_ECalSysGainAifPathGainDelta;
            }
            else
            {
                // Next look at mech atten and low band switch.
                if (lowBandSwitchBypassed || mechAttenBypassed)
                {
                    if (lowBandSwitchBypassed && !mechAttenBypassed)
                    {
                        m_CurrentSystemGainInDB = LowNoiseHighBandNominal(m_IFType, m_DualIFSetting);
                        m_CurrentSystemGainTempInC = 25;
                        m_CurrentSysGainAifPathGainDelta = m_lowNoiseHighBandPathDelta;

                    }
                    else if (!lowBandSwitchBypassed && mechAttenBypassed)
                    {
                        if (mixRouteEnv == MixFreqBandRouteSelectEnum.RFBand0)
                        {
                            if (preampState == FESignalRoute.PreampRouteSelectEnum.PreampBypass)
                            {
                                m_CurrentSystemGainInDB = MechAttenBypassLowBand(m_IFType);
                                m_CurrentSystemGainTempInC = 25;
                                m_CurrentSysGainAifPathGainDelta = m_lowBandMechAttenBypassPathDelta;
                            }
                            else
                            {
                                m_CurrentSystemGainInDB = LowBandMechAttenBypassPreamp(m_IFType);
                                m_CurrentSystemGainTempInC = 25;
                                m_CurrentSysGainAifPathGainDelta = m_lowBandMechAttenBypassPreampPathDelta;
                            }
                        }
                        else
                        {
                            if (PreselSelectionSegment == Preselector.PreselectorRouteSelectEnum.Presel)
                            {
                                if (preampState == FESignalRoute.PreampRouteSelectEnum.PreampBypass)
                                {
                                    m_CurrentSystemGainInDB = MechAttenBypassHighBand(m_IFType);
                                    m_CurrentSystemGainTempInC = 25;
                                    m_CurrentSysGainAifPathGainDelta = m_highBandMechAttenBypassPathDelta;
                                }
                                else
                                {
                                    m_CurrentSystemGainInDB = HighBandMechAttenBypassPreamp(m_IFType);
                                    m_CurrentSystemGainTempInC = 25;
                                    m_CurrentSysGainAifPathGainDelta = m_highBandMechAttenBypassPreampPathDelta;
                                }
                            }
                            else
                            {
                                if (preampState == FESignalRoute.PreampRouteSelectEnum.PreampBypass)
                                {
                                    m_CurrentSystemGainInDB = MechAttenBypassPreselBypass(m_IFType);
                                    m_CurrentSystemGainTempInC = 25;
                                    m_CurrentSysGainAifPathGainDelta = m_highBandMechAttenBypassPreselBypassPathDelta;
                                }
                                else
                                {
                                    m_CurrentSystemGainInDB = MechAttenBypassPreampPreselBypass(m_IFType);
                                    m_CurrentSystemGainTempInC = 25;
                                    m_CurrentSysGainAifPathGainDelta = m_highBandMechAttenBypassPreampPreselBypassPathDelta;
                                }
                            }
                        }
                    }
                    else
                    {
                        m_CurrentSystemGainInDB = MechAttenAndLowBandSwitchBypass(m_IFType);
                        m_CurrentSystemGainTempInC = 25;
                        m_CurrentSysGainAifPathGainDelta = m_lowNoiseMechAttenBypassPathDelta;
                    }
                }
                // ... then consider pre-amp, mixing freq band, preselector, and AIF route.
                else
                {
                    if (mixRouteEnv == MixFreqBandRouteSelectEnum.RFBand0)
                    {
                        // In band 0 Preamp and PreampBypass both use the preamp gain; otherwise
                        // electronic attenuation, otherwise nominal.
                        if (preampState == FESignalRoute.PreampRouteSelectEnum.Preamp ||
                            preampState == FESignalRoute.PreampRouteSelectEnum.PreampBypass)
                        {
                            m_CurrentSystemGainInDB = LowBandPreampSystemGainInDB(m_IFType, m_DualIFSetting);
                            m_CurrentSystemGainTempInC = m_tempLowBandPreampSystGainInC;
                            m_CurrentSysGainAifPathGainDelta = m_LowBandPreampSysGainAifPathGainDelta;
                        }
                        else if (electronicAttenState == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
                        {
                            m_CurrentSystemGainInDB = LowBandElecAttenSystemGainInDB(m_IFType, m_DualIFSetting);
                            m_CurrentSystemGainTempInC = m_tempLowBandEAttenSystGainInC;
                            m_CurrentSysGainAifPathGainDelta = m_EAttenSysGainAifPathGainDelta;
                        }
                        else
                        {
                            m_CurrentSystemGainInDB = LowBandNominalSystemGainInDB(m_IFType, m_DualIFSetting);
                            m_CurrentSystemGainTempInC = m_tempLowBandNominalSystGainInC;
                            m_CurrentSysGainAifPathGainDelta = m_LowBandNominalSysGainAifPathGainDelta;
                        }

                        // The RF preselector path replaces the system gain with its own per-filter value
                        if (null != m_RFPreselector && m_CompensationState && (int)m_RFPreselector.RFPreselectorRoute == 0 && segment.RFPreselectorSegments.Count > 0)
                        {
                            bool rfpreselLowNoisePreamp = false;
                            bool rfpreselPreamp = false;
                            bool rfpreselElecAtten = false;
                            RFPreselectorSegment pRFPreselectorSegment = (RFPreselectorSegment)segment.RFPreselectorSegments[0];
                            if (electronicAttenState == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
                            {
                                rfpreselElecAtten = true;
                            }
                            else if (pRFPreselectorSegment.RFPreselPreampMode)
                            {
                                rfpreselPreamp = true;
                            }
                            m_CurrentSystemGainInDB = GetRFPreselSystemGainInDBPerPath(rfpreselPreamp, rfpreselElecAtten, rfpreselLowNoisePreamp, pRFPreselectorSegment.Band, m_IFType);
                        }
                    }
                    else
                    {
                        // Outside band 0 only the Preamp route selects preamp gains; each then
                        // splits on preselector bypass.
                        if (preampState == FESignalRoute.PreampRouteSelectEnum.Preamp)
                        {
                            if (PreselSelectionSegment == Preselector.PreselectorRouteSelectEnum.PreselBypass)
                            {
                                m_CurrentSystemGainInDB = HighBandPreampPreselBypassSystemGainInDB(m_IFType, m_DualIFSetting);
                                m_CurrentSystemGainTempInC = m_tempHighBandPreampPreselBypassSystGainInC;
                                m_CurrentSysGainAifPathGainDelta = m_HighBandPreampPreselBypassSysGainAifPathGainDelta;
                            }
                            else
                            {
                                m_CurrentSystemGainInDB = HighBandPreampSystemGainInDB(m_IFType, m_DualIFSetting);
                                m_CurrentSystemGainTempInC = m_tempHighBandPreampSystGainInC;
                                m_CurrentSysGainAifPathGainDelta = m_HighBandPreampSysGainAifPathGainDelta;
                            }
                        }
                        else
                        {
                            if (PreselSelectionSegment == Preselector.PreselectorRouteSelectEnum.PreselBypass)
                            {
                                m_CurrentSystemGainInDB = HighBandPreselBypassSystemGainInDB(m_IFType, m_DualIFSetting);
                                m_CurrentSystemGainTempInC = m_tempHighBandPreselBypassSystGainInC;
                                m_CurrentSysGainAifPathGainDelta = m_HighBandPreselBypassSysGainAifPathGainDelta;
                            }
                            else
                            {
                                m_CurrentSystemGainInDB = HighBandNominalSystemGainInDB(m_IFType, m_DualIFSetting);
                                m_CurrentSystemGainTempInC = m_tempHighBandNominalSystGainInC;
                                m_CurrentSysGainAifPathGainDelta = m_HighBandNominalSysGainAifPathGainDelta;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// External-mixing setup. With compensation on, one mixer model code found in the USB
        /// mixer's model string makes it use the segment's precomputed attenuation. Other models
        /// use the stored external mixing defaults for the active IF type. With compensation off
        /// only the 1 GHz tilt path is set.
        /// </summary>
        protected void SetupSweepExtMix(SweepSegmentInfo segment)
        {
            if (null != m_ExternalMixLo)
            {
                    if (m_CompensationState)
                    {
                        if (!string.IsNullOrWhiteSpace(ExternalMixerUSB.Instance.Model) &&
                            ExternalMixerUSB.Instance.Model.Contains("M1971E"))
                        {
                            // For M1971E, do not use the values computed from the algorithm
                            // Use preselected AIF step
                            switch (m_IFType)
                            {
                                case IFTypes.NarrowBand:
                                case IFTypes.Zif:
                                case IFTypes.Hif:
                                case IFTypes.ZifNarrowBand:
                                    if (m_AifVarAttenuator != null)
                                        m_AifVarAttenuator.CurrentValueInDB = segment.AifAttenValue;
                                    break;
                                case IFTypes.MedBandWide:
                                    if (m_Dif40SignalRoute != null)
                                        m_Dif40SignalRoute.AifVarAttenInDB = segment.AifAttenValue;
                                    break;
                                case IFTypes.WideBand:
                                    if (m_WBAifSignalRoute != null)
                                        m_WBAifSignalRoute.AifVarAttenInDB = segment.AifAttenValue;
                                    break;
                                case IFTypes.AuxWideBand:
                                    if (m_AuxWBAifSignalRoute != null)
                                    {
                                        // For xwbif, set the preselected value in preselect
                                        m_AuxWBAifSignalRoute.AifVarAttenInDB = segment.AifAttenValue;
                                        if (m_AuxWBAifSignalRoute is Aif1GHzSignalRoute)
                                        {
                                            ((Aif1GHzSignalRoute)m_AuxWBAifSignalRoute).SetupTiltPath(segment.MixFreqBandRoute);
                                        }
                                    }
                                    break;
                            }
                        }
                        else	// M1970K
                        {
                            if (m_IFType == IFTypes.AuxWideBand)
                            {
                                if (m_AuxWBAifSignalRoute != null)
                                {
                                    // assume the xwbif variable attenuator is left at its default value during preset
                                    m_AuxWBAifSignalRoute.AifVarAttenInDB = m_AuxWBIF_VarAtten;
                                    if (m_AuxWBAifSignalRoute is Aif1GHzSignalRoute)
                                    {
                                        ((Aif1GHzSignalRoute)m_AuxWBAifSignalRoute).SetupTiltPath(segment.MixFreqBandRoute);
                                    }
                                }
                            }
                            else if (m_IFType == IFTypes.WideBand)
                            {
                                if (m_WBAifSignalRoute != null)
                                {
                                    // assume the wbif variable attenuator is left at its default value during preset
                                    m_WBAifSignalRoute.AifVarAttenInDB = m_WBIF_VarAtten;
                                }
                            }
                            else if (m_IFType == IFTypes.MedBandWide)
                            {
                                if (m_Dif40SignalRoute != null)
                                {
                                    m_Dif40SignalRoute.AifVarAttenInDB = m_MBIF_VarAtten;
                                }
                            }
                            else if (m_IFType == IFTypes.NarrowBand || m_IFType == IFTypes.Zif ||
                                m_IFType == IFTypes.Hif || m_IFType == IFTypes.ZifNarrowBand)
                            {
                                if (m_AifVarAttenuator != null)
                                {
                                    m_AifVarAttenuator.CurrentValueInDB = m_NBIF_VarAtten;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (m_IFType == IFTypes.AuxWideBand)
                        {
                            if (m_AuxWBAifSignalRoute != null)
                            {
                                if (m_AuxWBAifSignalRoute is Aif1GHzSignalRoute)
                                {
                                    ((Aif1GHzSignalRoute)m_AuxWBAifSignalRoute).SetupTiltPath(segment.MixFreqBandRoute);
                                }
                            }
                        }
                    }
            }
        }
        
        protected static int m_conductedTotalFileNumber = 15;
        protected static int m_radiatedTotalFileNumber = 8;

#endregion
    }
}
