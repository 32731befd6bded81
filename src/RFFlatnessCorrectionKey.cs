/*
 * Builds a value key that describes one RF flatness correction setup: the signal-route settings,
 * the band's mixing details, several path flags and seven temperature and slope numbers. The
 * constructor copies everything once from a FlatnessSignalRouteConfig, a FreqRespBand and its
 * scalar arguments, and it is the only place in this class that assigns the fields. Equals
 * compares the integer, boolean and enum fields exactly and the doubles within an absolute
 * 0.00001. GetHashCode mixes only the exactly compared fields, so any two keys that Equals accepts
 * hash alike, which suits the class to use as a key in hash-based collections.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.AlignData;
using Agilent.Physics.HardwareManager;
using Agilent.SA.Vision;
using Agilent.Physics.AttenCharData;
using Agilent.Physics.RFModel;
using Agilent.Physics.SAValidationServices;
using Keysight.Physics;
using Agilent.Physics.AlignDataRFModel;

namespace HADS {
    /// <summary>
    /// Instances compare by value, so two distinct objects built from the same settings count as
    /// the same key.
    /// </summary>
    public class RFFlatnessCorrectionKey {

        protected bool m_EAtten;
        protected int m_EAttenValue;
        protected int m_MAttenValue;
        /// <summary>
        /// Holds the negation of the config's DCCoupling, so true here means DCCoupling was false.
        /// </summary>
        protected bool m_Coupling;
        protected bool m_Preamp;
        protected MixFreqBandRouteSelectEnum m_band;
        protected SignalInput m_Port;
        protected bool m_Presel;
        protected bool m_PreselectorAbsent;
        protected bool m_LowBandSwitchOff;
        protected bool m_MechAttenBypass;
        protected bool m_FpSecondary;
        protected bool m_AutoFeGainMode;
        protected int m_AutoFeGain;
        protected bool m_RFIOLoopbackCorrections;
        protected IFTypes m_IFType;
        protected bool m_LowNoisePA;
        protected bool m_SAtten;
        protected int m_SAttenValue;
        protected UserSweepTypeEnum m_SMixingMode;
        protected int m_SIFFrequency;
        /// <summary>
        /// The seven doubles from here through m_refSlopeRefTemp are compared with a tolerance in
        /// Equals and are not hashed, while the flags and settings declared after them are compared
        /// exactly.
        /// </summary>
        protected double m_slopeCorr;
        protected double m_slopeRefTemp;
        protected double m_currentSystemGainTemp;
        protected double m_refSystGainTemp;
        protected double m_systGainTempSlope;
        protected double m_refSystGainSlope;
        protected double m_refSlopeRefTemp;
        protected bool m_UseHighBandCalibrator;
        protected bool m_AlignHighBandPaths;

        /// <summary>
        /// Both flatnessSignalPathConfig and bandInfo are dereferenced, so null for either throws
        /// NullReferenceException. Route settings come from the config, while the mixing band,
        /// secondary mixing mode and secondary IF frequency come from bandInfo. All other values
        /// are stored exactly as passed.
        /// </summary>
        public RFFlatnessCorrectionKey(Agilent.SAPhysics.AlignData.FlatnessSignalRouteConfig flatnessSignalPathConfig, FreqRespBand bandInfo, bool Preamp, bool Presel, bool PreselectorAbsent, bool RFIOLoopbackCorrections, double slopeCorr, double slopeRefTemp, double currentSystemGainTemp, double refSystGainTemp, double systGainTempSlope, double refSystGainSlope, double refSlopeRefTemp, bool UseHighBandCalibrator, bool AlignHighBandPaths) {
            this.m_EAtten = flatnessSignalPathConfig.EAtten;
            this.m_EAttenValue = flatnessSignalPathConfig.EAttenSetting;
            this.m_MAttenValue = flatnessSignalPathConfig.MAttenSetting;
            this.m_Coupling = !flatnessSignalPathConfig.DCCoupling;
            this.m_Preamp = Preamp;
            this.m_band = bandInfo.MixingBand;
            this.m_Port = flatnessSignalPathConfig.Port;
            this.m_Presel = Presel;
            this.m_PreselectorAbsent = PreselectorAbsent;
            this.m_LowBandSwitchOff = flatnessSignalPathConfig.LowBandSwitchOff;
            this.m_MechAttenBypass = flatnessSignalPathConfig.MechAttenBypass;
            this.m_FpSecondary = flatnessSignalPathConfig.FpSecondaryRf;
            this.m_AutoFeGainMode = flatnessSignalPathConfig.AutoFeGainMode;
            this.m_AutoFeGain = flatnessSignalPathConfig.AutoFeGain;
            this.m_RFIOLoopbackCorrections = RFIOLoopbackCorrections;
            this.m_IFType = flatnessSignalPathConfig.IfType;
            this.m_LowNoisePA = flatnessSignalPathConfig.UlnpEnabled;
            this.m_slopeCorr = slopeCorr;
            this.m_slopeRefTemp = slopeRefTemp;
            this.m_currentSystemGainTemp = currentSystemGainTemp;
            this.m_refSystGainTemp = refSystGainTemp;
            this.m_systGainTempSlope = systGainTempSlope;
            this.m_refSystGainSlope = refSystGainSlope;
            this.m_refSlopeRefTemp = refSlopeRefTemp;
            this.m_UseHighBandCalibrator = UseHighBandCalibrator;
            this.m_AlignHighBandPaths = AlignHighBandPaths;
            this.m_SAtten = flatnessSignalPathConfig.SAtten;
            this.m_SAttenValue = flatnessSignalPathConfig.SAttenSetting;
            this.m_SMixingMode = bandInfo.SMixingMode;
            this.m_SIFFrequency = bandInfo.SIFFrequency;

        }

        /// <summary>
        /// Every hashed field is tested with == in Equals, so equal keys always produce equal
        /// hashes. XOR lets bool fields cancel each other: if m_Preamp and m_Presel are both true
        /// and every other field contributes 0, each of the two adds 1 and the result is 0, the
        /// same as when both are false. Such collisions only lead to extra Equals calls. The
        /// leading 0 leaves the result unchanged.
        /// </summary>
        public override int GetHashCode() {
            // Floating-point members are compared with a tolerance in Equals, so they are left out of the hash.
            return 0 ^ this.m_EAtten.GetHashCode()
                     ^ this.m_EAttenValue.GetHashCode()
                     ^ this.m_MAttenValue.GetHashCode()
                     ^ this.m_Coupling.GetHashCode()
                     ^ this.m_Preamp.GetHashCode()
                     ^ this.m_band.GetHashCode()
                     ^ this.m_Port.GetHashCode()
                     ^ this.m_Presel.GetHashCode()
                     ^ this.m_PreselectorAbsent.GetHashCode()
                     ^ this.m_LowBandSwitchOff.GetHashCode()
                     ^ this.m_MechAttenBypass.GetHashCode()
                     ^ this.m_FpSecondary.GetHashCode()
                     ^ this.m_AutoFeGainMode.GetHashCode()
                     ^ this.m_AutoFeGain.GetHashCode()
                     ^ this.m_RFIOLoopbackCorrections.GetHashCode()
                     ^ this.m_IFType.GetHashCode()
                     ^ this.m_LowNoisePA.GetHashCode()
                     ^ this.m_UseHighBandCalibrator.GetHashCode()
                     ^ this.m_AlignHighBandPaths.GetHashCode()
                     ^ this.m_SAtten.GetHashCode()
                     ^ this.m_SAttenValue.GetHashCode()
                     ^ this.m_SMixingMode.GetHashCode()
	                 ^ this.m_SIFFrequency.GetHashCode();
        }

        /// <summary>
        /// The doubles use a strict absolute bound. For m_slopeCorr, 0.100004 and 0.1 match because
        /// they differ by 0.000004, while 0.10002 and 0.1 do not because they differ by 0.00002.
        /// The same 0.00001 applies to temperatures and slopes alike, whatever their magnitude.
        /// </summary>
        public override bool Equals(object peerIn) {
            // The as cast yields null both for a null argument and for an object of another type,
            // so the single null check below covers both cases.
            RFFlatnessCorrectionKey peer = peerIn as RFFlatnessCorrectionKey;
            // The && chain stops at the first mismatch. A new exactly compared field belongs both
            // here and in GetHashCode, while a field compared with a tolerance must stay out of
            // the hash to keep equal keys hashing alike.
            return null != peer &&
                        (this.m_EAtten == peer.m_EAtten)
                        && (this.m_EAttenValue == peer.m_EAttenValue)
                        && (this.m_MAttenValue == peer.m_MAttenValue)
                        && (this.m_Coupling == peer.m_Coupling)
                        && (this.m_Preamp == peer.m_Preamp)
                        && (this.m_band == peer.m_band)
                        && (this.m_Port == peer.m_Port)
                        && (this.m_Presel == peer.m_Presel)
                        && (this.m_PreselectorAbsent == peer.m_PreselectorAbsent)
                        && (this.m_LowBandSwitchOff == peer.m_LowBandSwitchOff)
                        && (this.m_MechAttenBypass == peer.m_MechAttenBypass)
                        && (this.m_FpSecondary == peer.m_FpSecondary)
                        && (this.m_AutoFeGainMode == peer.m_AutoFeGainMode)
                        && (this.m_AutoFeGain == peer.m_AutoFeGain)
                        && (this.m_RFIOLoopbackCorrections == peer.m_RFIOLoopbackCorrections)
                        && (this.m_IFType == peer.m_IFType)
                        && (this.m_LowNoisePA == peer.m_LowNoisePA)
                        && (Math.Abs(m_slopeCorr - peer.m_slopeCorr) < 0.00001)
                        && (Math.Abs(m_slopeRefTemp - peer.m_slopeRefTemp) < 0.00001)
                        && (Math.Abs(m_currentSystemGainTemp - peer.m_currentSystemGainTemp) < 0.00001)
                        && (Math.Abs(m_refSystGainTemp - peer.m_refSystGainTemp) < 0.00001)
                        && (Math.Abs(m_systGainTempSlope - peer.m_systGainTempSlope) < 0.00001)
                        && (Math.Abs(m_refSystGainSlope - peer.m_refSystGainSlope) < 0.00001)
                        && (Math.Abs(m_refSlopeRefTemp - peer.m_refSlopeRefTemp) < 0.00001)
                        && (this.m_UseHighBandCalibrator == peer.m_UseHighBandCalibrator)
                        && (this.m_AlignHighBandPaths == peer.m_AlignHighBandPaths)
                        && (this.m_SAtten == peer.m_SAtten)
                        && (this.m_SAttenValue == peer.m_SAttenValue)
                        && (this.m_SMixingMode == peer.m_SMixingMode)
                        && (this.m_SIFFrequency == peer.m_SIFFrequency)
                        ;
        }
    }
}
