using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Physics.NativeInterface;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS.AifSignalRouteEnums;


namespace HADS
{
    /// <summary>
    /// Gain compensator for the reduced signal path
    /// </summary>
    public class SAGainCompensatorLite : SAGainCompensator
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SAGainCompensatorLite()
            : base()
        {
            // Seven frequency bands for this variant; headroom values are filled in elsewhere.
            NUM_FREQ_BANDS = 7; // RF 1 and MY 6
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
            
            if (m_MechAttenuator != null)
            {
                // Unlike the Economy1 variant, the table size here uses the mechanical
                // attenuator's own step. For example, 0 to 70 dB in 10 dB steps gives 8 entries.
                int numEntries = (int)((m_MechAttenuator.MaxValueInDB - m_MechAttenuator.MinValueInDB) / m_MechAttenuator.StepValueInDB) + 1;
                m_measuredMechAttenValueInDB = new List<double>(numEntries);
            }
        }   

        /// <summary>
        /// Setup System Gain, AIF atten, and Flatness Correction settings
        /// </summary>
        /// <param name="segment">Sweep segment</param>
        public override void SetupSweep(SweepSegmentInfo segment)
        {
            MixFreqBandRouteSelectEnum mixFreqBand  = MixFreqBandRouteSelectEnum.RFBand0;
            FESignalRoute.PreampRouteSelectEnum preampRoute = FESignalRoute.PreampRouteSelectEnum.RFPreampOnly;

            if (m_FESignalRoute != null)
            {
                preampRoute = m_FESignalRoute.PreampRoute;
                mixFreqBand = m_FESignalRoute.MixFreqBandRoute;
            } else
            {
                // Without route data nothing is updated, so the values from the previous sweep
                // remain.
                return; // return since we don't have the required FE_Route info.
            }

            m_CurrentSystemGainInDB = 0;
            m_CurrentSystemGainTempInC = 0;
            m_CurrentSysGainAifPathGainDelta = 0;

            // Update gain compensation info based on the signal path configuration
            if (((preampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                    || (preampRoute == FESignalRoute.PreampRouteSelectEnum.RFPreampOnly))
                )
            {
                m_CurrentSystemGainInDB = m_lowBandPreampSystGainInDB;
                m_CurrentSystemGainTempInC = m_tempLowBandPreampSystGainInC;
                m_CurrentSysGainAifPathGainDelta = m_LowBandPreampSysGainAifPathGainDelta;
            } else
            {
                m_CurrentSystemGainInDB = m_lowBandNominalSystGainInDB;
                m_CurrentSystemGainTempInC = m_tempLowBandNominalSystGainInC;
                m_CurrentSysGainAifPathGainDelta = m_LowBandNominalSysGainAifPathGainDelta;
            }

            m_CurrentFlatnessLossInDB = 0;

            if (m_freqRespComp != null)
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

            m_CurrentClippingHeadroomInDB = GetClippingHeadroomPerPathInDB(mixFreqBand);
            

            if (CompensationState && m_AifVarAttenuator != null)
            {
                // The attenuator takes whole dB, and rounding up keeps at least the computed
                // attenuation. For example, 12.3 becomes 13.
                m_AifVarAttenuator.CurrentValueInDB = Math.Ceiling(segment.AifAttenValue);
            }
        }

        /// <summary>
        /// Determine current FE gain
        /// </summary>
        /// <returns></returns>
        public override double GetFEGainInDB()
        {
            double gain = 0;
            if (m_FESignalRoute == null)
                return gain;

            gain -= ExternalAttenInDB;   // account for any preset attenuation

            if (m_FESignalRoute.ElecAttenRoute == FESignalRoute.ElecAttenRouteSelectEnum.ElecAtten)
            {
                gain -= GetMeasuredMechAttenValueInDB((int)(m_FESignalRoute.MechAttenValueInDB + m_FESignalRoute.ElecAttenValueInDB));
            }
            else
            {
                // Set elec atten to zero
                if (m_FESignalRoute.ElecAttenValueInDB != 0)
                    m_FESignalRoute.ElecAttenValueInDB = 0;

                gain -= GetMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);
            }

            // The AC-path correction is always applied here, whatever the coupling route.
            gain += ReferenceMechAttenValueInDB - MeasuredMechAttenACPathValueInDB;
            if (m_FESignalRoute.MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)  // RF input
            {
                if ((m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp
                    || m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.RFPreampOnly) 
                    && m_RFPreampGain != null) // backwards compatibile with replay file
                {
                    gain += m_RFPreampGain.CurrentValueInDB;
                }
            }
            else // UW or Micro-wave input with UW preamp enabled
            {
                if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp  && m_UWPreampGain != null)
                {
                    gain += m_UWPreampGain.CurrentValueInDB;
                }
            }

            return gain;
        }

        /// <summary>
        /// Determine the current IF gain
        /// </summary>
        /// <returns></returns>
        public override double GetIFGainInDB()
        {
            double gain = 0;
            if (m_AifSignalRoute == null)
                return gain;

            if (m_AifSignalRoute.StepGain == StepGainSelectEnum.StepGainEnabled)
                gain += MeasuredAifStepGainValueInDB;

            if (!CompensationState)
            {
                gain -= ReferenceAifAttenValueInDB;
            }
            else
            {
                gain += CurrentSystemGainInDB;
                gain -= GetMeasuredAifAttenValueInDB((int)m_AifSignalRoute.AifVarAttenInDB);
            }
            // Unlike the Enhanced variant, a single current dither level is added whatever the
            // dither mode.
            gain += CurrentDitherLevelFractionInDB;
            
            return gain;
        }

        /// <summary>
        /// Get system gain for signal path.  Differs from base class in that less freedom in signal routing and
        /// in absence of EMI, LowNoisePath selections
        /// </summary>
        /// <param name="freqBand">mixer band</param>
        /// <param name="preselector">preselector</param>
        /// <param name="preamp">preamp</param>
        /// <param name="eAtten">e-atten mode</param>
        /// <param name="lowNoisePath">low noise mode, only set from NGA</param>
        /// <returns>System gain</returns>
        public virtual double GetSystemGainInDBPerPath(MixFreqBandRouteSelectEnum freqBand,
            bool preselector, bool preamp, bool eAtten, bool lowNoisePath)
        {
            double systemGain = 0;
            // This variant has a single low band, so only the preamp state selects the gain.
            if (preamp)
            {
                systemGain = m_lowBandPreampSystGainInDB;
            }
            else
            {
                systemGain = m_lowBandNominalSystGainInDB;
            }
            return systemGain;
        }
        /// <summary>
        /// Computes Burst AIF value assuming preselector is in and preamp is out
        /// </summary>
        /// <param name="segments">Sweep segments</param>
        /// <param name="preselector">Preselector state</param>
        /// <param name="eAtten">EAtten state ON or OFF</param>
        /// <param name="eAttenValue">EAtten value</param>
        /// <param name="lowNoisePath">Low noise path flag</param>
        /// <param name="dualConfig">Dual IF configuration</param>
        public override void ComputeAifAttenForAllSegments(IList<SweepSegmentInfo> segments, bool preselector, bool eAtten, int eAttenValue, bool lowNoisePath, AIFSignalRouteConfig.DualIFConfiguration dualConfig, bool lowNoisePreampEnabled)
        {
            // Segments sharing the same frequency band reuse the last computed AIF atten value
            // to keep the computation time low.

            if (m_AifVarAttenuator == null)
                return;
            
            bool preamp;
            
            double flatnessLoss;
            double systemGain;

            double clippingHeadroom;
            double eAttenCorrectionInDB;

            MixFreqBandRouteSelectEnum currentMixFreqBand = MixFreqBandRouteSelectEnum.InvalidBand;
            
            double tempAifAttenValue = Double.MinValue;

            const double DIGITIZER_OFFSET = 4;
            int numSegments = segments.Count;

            for (int i = 0; i < numSegments; i++)
            {
                SweepSegmentInfo segment = segments[i];

                MixFreqBandRouteSelectEnum segmentMixFreqBand = segment.MixFreqBandRoute;
                if (tempAifAttenValue == Double.MinValue || currentMixFreqBand != segmentMixFreqBand)
                {
                    currentMixFreqBand = segmentMixFreqBand;

                    if (CompensationState)
                    {
                        // Due to the loss of the unified preselector and newly added bands for the Marconi platform
                        // correction factors need to be atleast be applied.. Here the flatness loss is offset by the
                        // zero or some very small value which has to be experimentally determined. The cal on the right
                        // is the max flatness loss for the preset(Say factory). So defauling to the worst case would mean
                        // least value for flatness loss cals i.e. 0 or very small say 0.5 db.
                        if (m_freqRespComp == null)
                            flatnessLoss = 0.0;
                        else if (m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            flatnessLoss = segment.MinFlatnessLoss + segment.FlatnessTempComp;
                        else if (m_freqRespComp.FlatnessCorrections && !m_freqRespComp.TemperatureCorrections)
                            flatnessLoss = segment.MinFlatnessLoss;
                        else if (!m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            flatnessLoss = segment.FlatnessTempComp;
                        else
                            flatnessLoss = 0.0;

                        if (segment.PreAmpModeSetting == PreAmpMode.None)
                            preamp = false;
                        else
                            preamp = true;

                        systemGain = GetSystemGainInDBPerPath(currentMixFreqBand, preselector, preamp, eAtten, false);
                        clippingHeadroom = GetClippingHeadroomPerPathInDB(currentMixFreqBand);
                        eAttenCorrectionInDB = 0.0;

                        // This check is to ensure that the measured EATTEN values outweigh the default EATTEN values from
                        // the UI call backs and makes sure that the appropriate value is being used. The values of 
                        // measuredElecAttenValueINDB is set in Segment to segment configuration.
                        if (currentMixFreqBand == HADS.MixFreqBandRouteSelectEnum.RFBand0 && m_measuredElecAttenValueInDB != null)
                        {
                            // On the RF band, the nominal e-atten setting minus its measured value
                            // corrects the attenuation. eAttenValue indexes the table directly, so
                            // it must fall within the table.
                            eAttenCorrectionInDB = eAttenValue - m_measuredElecAttenValueInDB[eAttenValue];
                        }

                        // ADDED OFFSET to Digitizer - From early measurements we had found that there we a consistent gain of
                        // -6db. This was assumed to be of the Digitizer gain offset. The factory path was corrected to meet the
                        // required spec. But the same was not achieved for in PVT mode since there is no direct way to switch
                        // to preset. So an additional offset to the digitizer gain was added. This is highly experimental and has
                        // to be tested on multiple instruments and more multiple ambient temperatures.
                        tempAifAttenValue = ReferenceAifAttenValueInDB - DIGITIZER_OFFSET + clippingHeadroom + systemGain + eAttenCorrectionInDB - flatnessLoss;

                        // This block would compute the Switch Offsets array for the PreSelector on.
                        if (m_HashIndex.Length > 0)
                            m_HashIndex.Remove(0, m_HashIndex.Length);

                        m_HashIndex.Append(currentMixFreqBand.ToString());
                        if (preamp)
                            m_HashIndex.Append("PA1");

                        tempAifAttenValue += Convert.ToDouble(m_SystemGainOffsetHT[m_HashIndex.ToString()]);

                        // The value is clamped to the attenuator range here. SetupSweep only rounds up.
                        tempAifAttenValue = Math.Max(m_AifVarAttenuator.MinValueInDB, Math.Min(m_AifVarAttenuator.MaxValueInDB, tempAifAttenValue));
                        segment.AifAttenValue = tempAifAttenValue;
                    }
                    else
                    {
                        segment.AifAttenValue = ReferenceAifAttenValueInDB;
                    }

                   
                } 
                else
                {
                    // Set AIF atten to last computed value since the segments using the same configs (freq bands)
                    // can share the AIF atten value. This check would save computation time.
                    segment.AifAttenValue = tempAifAttenValue;
                }
            } // for loop for segments

        }

        /// <summary>
        /// Get temperature of system gain path with root cause reason for using that signal path
        /// </summary>
        /// <param name="band">Current band</param>
        /// <param name="preamp">Front end uses preamp</param>
        /// <param name="preselector">Front end preselector</param>
        /// <param name="preselectorAbsent">Flag for device has no options for preselectors</param>
        /// <returns></returns>
        public override double GetTemperatureOfSystemGain(Agilent.SAPhysics.AlignData.FlatnessSignalRouteConfig flatnessSignalPathConfig, MixFreqBandRouteSelectEnum band, bool preamp, bool preselector, bool preselectorAbsent)
        {
            double temperature = 0;
            if (preamp)
            {
                temperature = m_tempLowBandPreampSystGainInC;
            }
            else
            {
                temperature = m_tempLowBandNominalSystGainInC;
            }
            return temperature;
        }

        /// <summary>
        /// Bounds the atten from min to max configurations of attenuator 
        /// </summary>
        /// <param name="eAtten">Electronic attenuation</param>
        /// <returns>Electronic attenuation value limited to the available electronic attenuator value</returns>
        public override int LimitEAtten(int eAtten)
        {
            if (m_ElecAttenuator != null)
            {
                // Values outside the range are clamped to its ends. Without an electronic
                // attenuator the result is always 0.
                if (eAtten < m_ElecAttenuator.MinValueInDB)
                {
                    eAtten = (int)m_ElecAttenuator.MinValueInDB;
                }
                else if (eAtten > m_ElecAttenuator.MaxValueInDB)
                {
                    eAtten = (int)m_ElecAttenuator.MaxValueInDB;
                }

                return eAtten; 
            }
            return 0;
        }
    }
}
