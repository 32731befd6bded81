/*
 * Describes one flatness-correction configuration: route settings taken from a
 * FlatnessSignalRouteConfig plus preamp, band, preselector state, slope and gain-temperature
 * values and high-band options. It only holds values and defines equality and hashing, so
 * instances can be compared or used as dictionary keys.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.Interfaces12;

namespace HADS
{
	public class RFPreselFlatnessCorrectionKey
	{
		protected bool m_EAtten;
		protected int m_EAttenValue;
		protected int m_MAttenValue;
		protected bool m_Coupling;
		protected bool m_Preamp;
		protected MixFreqBandRouteSelectEnum m_band;
		protected SignalInput m_Port;
		protected bool m_Presel;
		protected bool m_PreselectorAbsent;
        protected bool m_LowBandSwitchOff;
		protected bool m_RFIOLoopbackCorrections;
		// slope-related fields
		protected double m_slopeCorr;
		protected double m_slopeRefTemp;
		protected double m_currentSystemGainTemp;
		protected double m_refSystGainTemp;
		protected double m_systGainTempSlope;
		protected double m_refSystGainSlope;
		protected double m_refSlopeRefTemp;
		// high-band related fields
        protected bool m_UseHighBandCalibrator;
        protected bool m_AlignHighBandPaths;
        protected bool m_rfPreselSecondInputSelected;
        protected bool m_rfPreselected;
        protected int m_filterBand;
        protected double m_centerFrequency;

        /// <summary>
        /// Copies the arguments as given, except m_Coupling, which is stored inverted from
        /// DCCoupling, so true means not DC coupled.
        /// </summary>
        public RFPreselFlatnessCorrectionKey(FlatnessSignalRouteConfig flatnessSignalRouteConfig, bool preamp, MixFreqBandRouteSelectEnum band, bool presel, bool preselectorAbsent, int filterBand,
            double centerFrequency, bool RFIOLoopbackCorrections, double slopeCorr, double slopeRefTemp,
            double currentSystemGainTemp, double refSystGainTemp, double systGainTempSlope, double refSystGainSlope,
            double refSlopeRefTemp, bool UseHighBandCalibrator, bool AlignHighBandPaths)
		{
            m_EAtten = flatnessSignalRouteConfig.EAtten;
            m_EAttenValue = flatnessSignalRouteConfig.EAttenSetting;
            m_MAttenValue = flatnessSignalRouteConfig.MAttenSetting;
            m_Coupling = !flatnessSignalRouteConfig.DCCoupling;
            m_Preamp = preamp;
            m_band = band;
            m_Port = flatnessSignalRouteConfig.Port;
            m_Presel = presel;
            m_PreselectorAbsent = preselectorAbsent;
            m_LowBandSwitchOff = flatnessSignalRouteConfig.LowBandSwitchOff;
            m_RFIOLoopbackCorrections = RFIOLoopbackCorrections;
            m_slopeCorr = slopeCorr;
            m_slopeRefTemp = slopeRefTemp;
            m_currentSystemGainTemp = currentSystemGainTemp;
            m_refSystGainTemp = refSystGainTemp;
            m_systGainTempSlope = systGainTempSlope;
            m_refSystGainSlope = refSystGainSlope;
            m_refSlopeRefTemp = refSlopeRefTemp;
            m_UseHighBandCalibrator = UseHighBandCalibrator;
            m_AlignHighBandPaths = AlignHighBandPaths;
            m_rfPreselSecondInputSelected = flatnessSignalRouteConfig.RfPreselSecondInputSelected;
            m_rfPreselected = flatnessSignalRouteConfig.RfPreselected;
            m_filterBand = filterBand;
            m_centerFrequency = centerFrequency;
		}

		/// <summary>
		/// XORs the hashes of the exactly compared fields only. The seven slope and temperature
		/// doubles are left out because Equals accepts them within 0.00001, and hashing them could
		/// give different hashes to keys that compare equal. The two high-band flags are also left
		/// out, which only adds collisions.
		/// </summary>
		public override int GetHashCode()
		{
			return 0x00000000 ^ m_EAtten.GetHashCode() ^ m_EAttenValue.GetHashCode() ^ m_MAttenValue.GetHashCode() ^m_Coupling.GetHashCode() ^ m_Preamp.GetHashCode() ^ m_band.GetHashCode()
				^ m_Port.GetHashCode() ^ m_Presel.GetHashCode() ^ m_PreselectorAbsent.GetHashCode() ^ m_LowBandSwitchOff.GetHashCode() ^ m_RFIOLoopbackCorrections.GetHashCode() ^
                m_rfPreselSecondInputSelected.GetHashCode() ^ m_rfPreselected.GetHashCode() ^ m_filterBand.GetHashCode() ^ m_centerFrequency.GetHashCode();
		}

		/// <summary>
		/// peerIn must be a non-null RFPreselFlatnessCorrectionKey; booleans, integers, band, port
		/// and center frequency must match exactly, and each slope and temperature value within
		/// 0.00001, so 0.5 and 0.500004 match while 0.5 and 0.50002 do not.
		/// </summary>
		public override bool Equals(System.Object peerIn)
		{
			RFPreselFlatnessCorrectionKey peer = peerIn as RFPreselFlatnessCorrectionKey;
			return	peer != null
				&&	m_EAtten == peer.m_EAtten
				&&	m_EAttenValue == peer.m_EAttenValue
				&&	m_MAttenValue == peer.m_MAttenValue
				&&	m_Coupling == peer.m_Coupling
				&&	m_Preamp == peer.m_Preamp
				&&	m_band == peer.m_band
				&&	m_Port == peer.m_Port
				&&	m_Presel == peer.m_Presel
				&&	m_PreselectorAbsent == peer.m_PreselectorAbsent
				&&	m_LowBandSwitchOff == peer.m_LowBandSwitchOff
				&&	m_RFIOLoopbackCorrections == peer.m_RFIOLoopbackCorrections
				&&	System.Math.Abs( m_slopeCorr - peer.m_slopeCorr ) < 0.00001
				&&	System.Math.Abs( m_slopeRefTemp - peer.m_slopeRefTemp ) < 0.00001
				&&	System.Math.Abs( m_currentSystemGainTemp - peer.m_currentSystemGainTemp ) < 0.00001
				&&	System.Math.Abs( m_refSystGainTemp - peer.m_refSystGainTemp ) < 0.00001
				&&	System.Math.Abs( m_systGainTempSlope - peer.m_systGainTempSlope ) < 0.00001
				&&	System.Math.Abs( m_refSystGainSlope - peer.m_refSystGainSlope ) < 0.00001
				&&	System.Math.Abs( m_refSlopeRefTemp - peer.m_refSlopeRefTemp ) < 0.00001
				&&	m_UseHighBandCalibrator == peer.m_UseHighBandCalibrator
				&&	m_AlignHighBandPaths == peer.m_AlignHighBandPaths
                 && m_rfPreselSecondInputSelected == peer.m_rfPreselSecondInputSelected && m_rfPreselected == peer.m_rfPreselected
                 && m_filterBand == peer.m_filterBand
                 && m_centerFrequency == peer.m_centerFrequency;
		}

	}
}
