/*
 * Computes front-end gain and per-segment IF attenuation for an eleven-band signal path. Bind
 * fetches the preamp and attenuator hardware and reserves the measured mechanical attenuation
 * table. GetFEGainInDB reads that table through GetMeasuredMechAttenValueInDB, which divides by
 * the electronic attenuator step, so Bind must run first. ComputeAifAttenForAllSegments writes an
 * attenuation into every segment from system gain, clipping headroom and flatness loss, clamped to
 * the IF attenuator range.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;


namespace HADS
{
    /// <summary>
    /// Revived needed interface for MXA - it is a subset of functions we placed in the StandardBurstCorrection class
    /// </summary>
    public class SAGainCompensatorEconomy1 : EconomySAGainCompensator
    {

        /// <summary>
        ///  Constructor
        /// </summary>
        public SAGainCompensatorEconomy1()
            : base()
        {
            NUM_FREQ_BANDS = 11;
            m_clippingHeadroomInDB = new List<double>();
           
        }

        /// <summary>
        /// Bind
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;
           
            m_ElecAttenuator = hwMgr.GetHardware("ElecAttenuator") as Gain;

            if (m_MechAttenuator != null)
            {
                // The entry count spans the mechanical range in electronic attenuator steps, so 0
                // to 70 dB in 2 dB steps gives 36 entries. Only the capacity is set here, and
                // Count stays zero until the list is filled, so lookups return 0 until then.
                int numEntries = (int)((m_MechAttenuator.MaxValueInDB - m_MechAttenuator.MinValueInDB) / m_ElecAttenuator.StepValueInDB) + 1;
                m_measuredMechAttenValueInDB = new List<double>(numEntries);
            }
        }
        /// <summary>
        /// Determine current FE gain
        /// </summary>
        /// <returns></returns>
        public override double GetFEGainInDB()
        {
            double gain = 0;
            MixFreqBandRouteSelectEnum mixFreqBand = MixFreqBandRouteSelectEnum.RFBand0;
            if (m_FESignalRoute == null)
                return gain;

            gain -= ExternalAttenInDB;   // account for any preset attenuation

            // With the electronic attenuator in the path, the table is read at the combined
            // mechanical plus electronic setting, so 10 dB plus 6 dB reads the 16 dB entry. The
            // sum is truncated to an int before the lookup.
            if (m_FESignalRoute.ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
            {
                gain -= GetMeasuredMechAttenValueInDB((int)(m_FESignalRoute.MechAttenValueInDB + m_FESignalRoute.ElecAttenValueInDB));
            }
            else
            {
                gain -= GetMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);
            }
            // AC coupling adds the reference mechanical attenuation minus the measured AC-path
            // value, so the gain drops when the AC path measures more loss than the reference.
            if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
            {
                gain += ReferenceMechAttenValueInDB - MeasuredMechAttenACPathValueInDB;
            }

            mixFreqBand = m_FESignalRoute.MixFreqBandRoute;
            // Which preamp counts depends on the band. RF band 0 takes the RF preamp for both
            // Preamp and RFPreampOnly. UW band 1 takes the RF preamp only for Preamp. Every other
            // band takes the UW preamp only for Preamp. A null Gain object leaves the sum
            // unchanged.
            if (mixFreqBand == MixFreqBandRouteSelectEnum.RFBand0)  // RF input
            {
                if ((m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp
                    || m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.RFPreampOnly)
                    && m_RFPreampGain != null) // backwards compatibile with replay file
                {
                    gain += m_RFPreampGain.CurrentValueInDB;
                }
            }
            else if (mixFreqBand == MixFreqBandRouteSelectEnum.UWBand1)
            {
                if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp
                    && m_RFPreampGain != null)
                {
                    gain += m_RFPreampGain.CurrentValueInDB;
                }

            }
            else // UW or Micro-wave input with UW preamp enabled
            {
                if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp
                    && m_UWPreampGain != null)
                {
                    gain += m_UWPreampGain.CurrentValueInDB;
                }
            }

            return gain;
        }

        /// <summary>
        /// Get the actual measured mechanical attenuator value
        /// </summary>
        /// <param name="attenValue"></param>
        /// <returns>Measured attenuator value</returns>
        public override double GetMeasuredMechAttenValueInDB(int attenValue)
        {
            double atten = 0.0;
            // Returns 0 while the table is null or empty. The index is attenValue divided by the
            // step truncated to int, using integer division, so 10 dB and 11 dB with a 2 dB step
            // both read entry 5.
            if (m_measuredMechAttenValueInDB != null && m_measuredMechAttenValueInDB.Count > 0)
            {
                atten = m_measuredMechAttenValueInDB[attenValue / (int)m_ElecAttenuator.StepValueInDB];
            }
            return atten;
        }

        /// <summary>
        /// Comoutes Burst AIF value assuming preselector is in and preamp is out
        /// </summary>
        /// <param name="segments">Sweep segments</param>
        /// <param name="preselector">Preselector state</param>
        /// <param name="eAtten">EAtten state ON or OFF</param>
        /// <param name="eAttenValue">EAtten value</param>
        /// <param name="lowNoisePath">Low noise path flag</param>
        /// <param name="dualConfig">Dual IF configuration</param>
        public override void ComputeAifAttenForAllSegments(IList<SweepSegmentInfo> segments, bool preselector, bool eAtten, int eAttenValue, bool lowNoisePath, AIFSignalRouteConfig.DualIFConfiguration dualConfig, bool lowNoisePreampEnabled)
        {
            if (m_AifVarAttenuator == null)
                return;

            bool preamp;

            double flatnessLoss;
            double systemGain;

            MixFreqBandRouteSelectEnum currentMixFreqBand = MixFreqBandRouteSelectEnum.InvalidBand;

            double tempAifAttenValue = Double.MinValue;

            double aifAttenMaxValue = m_AifVarAttenuator.MaxValueInDB;
            double aifAttenMinValue = m_AifVarAttenuator.MinValueInDB;
            double defaultRefAifAttenValueInDB = ReferenceAifAttenValueInDB;
            // Coupling is read once before the loop, so every segment in the call uses the same
            // coupling.
            FESignalRoute.CouplingRouteSelectEnum couplingRoute = m_FESignalRoute.CouplingRoute;

            int numSegments = segments.Count;

            // Consecutive segments on the same band reuse the value computed for the first of
            // them. A band change, even back to an earlier band, forces a fresh computation.
            for (int i = 0; i < numSegments; i++)
            {
                SweepSegmentInfo segment = segments[i];

                MixFreqBandRouteSelectEnum segmentMixFreqBand = segment.MixFreqBandRoute;
                // Double.MinValue marks that no value has been computed yet. When compensation is
                // off the value never leaves that marker, so every segment takes this branch and
                // receives the reference attenuation.
                if (tempAifAttenValue == double.MinValue || currentMixFreqBand != segmentMixFreqBand)
                {
                    currentMixFreqBand = segmentMixFreqBand;

                    if (CompensationState)
                    {
                        flatnessLoss = 0.0;
                        // PAA compensation is included only when that correction is on. Minimum
                        // flatness loss and temperature compensation are then added as their flags
                        // allow. Without a response compensator, only the starting zero remains.
                        if (m_freqRespComp != null && m_freqRespComp.PAACorrections)
                        {
                            flatnessLoss = segment.FlatnessPAAComp;
                        }

                        if (m_freqRespComp == null)
                            flatnessLoss = 0 + flatnessLoss;
                        else if (m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            flatnessLoss = segment.MinFlatnessLoss + segment.FlatnessTempComp + flatnessLoss;
                        else if (m_freqRespComp.FlatnessCorrections && !m_freqRespComp.TemperatureCorrections)
                            flatnessLoss = segment.MinFlatnessLoss + flatnessLoss;
                        else if (!m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            flatnessLoss = segment.FlatnessTempComp + flatnessLoss;
                        else
                            flatnessLoss = 0 + flatnessLoss;

                        if (segment.PreAmpModeSetting == PreAmpMode.None)
                            preamp = false;
                        else
                            preamp = true;

                        systemGain = GetSystemGainInDBPerPath(currentMixFreqBand, preselector, preamp, eAtten, false);
                        double clippingHeadroom = GetClippingHeadroomPerPathInDB(currentMixFreqBand);

                        // The attenuation absorbs headroom plus system gain, less flatness loss.
                        // For example, headroom of 10, gain of 5 and loss of 3 give 12 dB.
                        tempAifAttenValue = clippingHeadroom + systemGain - flatnessLoss;

                        if (couplingRoute == FESignalRoute.CouplingRouteSelectEnum.DC)
                        {
                            // With DC coupling, a preamp on RF band 0 forces maximum attenuation
                            // and overrides the computed value before clamping.
                            if ((preamp == true) && (currentMixFreqBand == MixFreqBandRouteSelectEnum.RFBand0))
                                tempAifAttenValue = aifAttenMaxValue;
                        }

                        // The value is clamped to the attenuator's range. With a 0 to 10 dB range,
                        // the 12 dB example above becomes 10.
                        if (tempAifAttenValue < aifAttenMinValue)
                            tempAifAttenValue = aifAttenMinValue;
                        else if (tempAifAttenValue > aifAttenMaxValue) 
                            tempAifAttenValue = aifAttenMaxValue;
                        segment.AifAttenValue = tempAifAttenValue;
                    }
                    else
                    {
                        segment.AifAttenValue = defaultRefAifAttenValueInDB;
                    }

                    
                }
                else
                {
                    // Set AIF atten to last computed value since the segments using the same configs (freq bands)
                    // can share the AIF atten value. This check would save computation time.
                    segment.AifAttenValue = tempAifAttenValue;
                }
            }
        }
    }
}
