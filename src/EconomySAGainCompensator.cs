/*
 * Gain and AIF-attenuator bookkeeping for a front end with eleven frequency bands, built on
 * SAGainCompensatorLite. GetFEGainInDB totals the front-end gain from the current route, the
 * external attenuation, the measured mechanical attenuation and the preamp gains. As a side
 * effect, it forces the electronic attenuator to bypass at 0 dB. The two AIF methods walk sweep
 * segments in order and compute one clamped attenuator value for each run of segments that share a
 * frequency band. They write that value to each segment's AifAttenValue. Bind calls the base Bind
 * before loading the AifPathGains calibration item.
 */
using System;
using System.Collections.Generic;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics;
using System.IO;
using Agilent.Physics.Rfm;

namespace HADS
{
    /// <summary>
    /// SA gain compensator for the economy model
    /// </summary>
    public class EconomySAGainCompensator : SAGainCompensatorLite
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EconomySAGainCompensator()
            : base()
        {
            // Sets the inherited band count to 11. The clipping-headroom list starts empty, and
            // this class adds nothing to it.
            NUM_FREQ_BANDS = 11;
            // Initialize list of differing headroom value by frequency bands
            m_clippingHeadroomInDB = new System.Collections.Generic.List<double>();
        }
        /// <summary>
        /// Bind function automatically called when config is loaded and rebind is executed.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // Runs after the base Bind and replaces m_CurrentAifPathGainDelta with the
            // AifPathGains calibration item built by the align-data factory.
            m_CurrentAifPathGainDelta = AlignDataFactory.Instance.CalFileDoubleItemFactory("AifPathGains", 10, false);
        }

        /// <summary>
        /// Return FE Gain In DB
        /// </summary>
        /// <returns>return FE Gain In DB</returns>
        public override double GetFEGainInDB()
        {
            double feGainInDb = 0;

            MixFreqBandRouteSelectEnum curBand = MixFreqBandRouteSelectEnum.RFBand0;

            // With no front-end route there is nothing to sum, so the gain is reported as 0 dB.
            if (m_FESignalRoute == null)
            {
                return feGainInDb;
            }

            // Include the external attenuator value here
            feGainInDb -= ExternalAttenInDB;

            // Electronic Attenuator Gain
            if (m_FESignalRoute.ElecAttenRoute != FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass)
            {
                // Reading the gain has a side effect. A route that is not bypassed is switched to
                // bypass and its attenuation set to 0 dB, so the electronic attenuator never adds
                // a term to the sum.
                m_FESignalRoute.ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;

                if (m_FESignalRoute.ElecAttenValueInDB != 0.0)
                { m_FESignalRoute.ElecAttenValueInDB = 0.0; }
            }
            else
            {
                // The route is already bypassed, so only a nonzero leftover attenuation value is
                // cleared.
                if (m_FESignalRoute.ElecAttenValueInDB != 0.0)
                { m_FESignalRoute.ElecAttenValueInDB = 0.0; }
            }

            // get the measured mech atten value...
            feGainInDb -= GetMeasuredMechAttenValueInDB((int)m_FESignalRoute.MechAttenValueInDB);
            // The mechanical attenuation setting was truncated to int before its measured loss was
            // looked up, so 10.0 dB looks up step 10. With AC coupling, the reference value minus
            // the measured AC-path attenuation is added back.
            if (m_FESignalRoute.CouplingRoute == FESignalRoute.CouplingRouteSelectEnum.AC)
            {
                feGainInDb += (ReferenceMechAttenValueInDB - MeasuredMechAttenACPathValueInDB);
            }
            curBand = m_FESignalRoute.MixFreqBandRoute;

            // Which preamp gain is added depends on the band. RFBand0 adds the RF preamp gain for
            // both the Preamp and PreampBypass routes. UWBand1 adds the RF preamp gain only for
            // Preamp. Every other band adds the UW preamp gain only for Preamp, and a null gain
            // object adds nothing. Example: 3 dB external, 10.2 dB measured mechanical and RFBand0
            // with a 20 dB preamp gives -3 - 10.2 + 20 = 6.8 dB.
            if (curBand == MixFreqBandRouteSelectEnum.RFBand0)
            {
                // UHF/RF Path
                if ((m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp) || (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.PreampBypass))
                {
                    if (m_RFPreampGain != null)
                        feGainInDb += m_RFPreampGain.CurrentValueInDB;
                }
            }
            else if (curBand == MixFreqBandRouteSelectEnum.UWBand1)
            {
                if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                {
                    if (m_RFPreampGain != null)
                        feGainInDb += m_RFPreampGain.CurrentValueInDB;
                }
            }
            else
            {
                if (m_FESignalRoute.PreampRoute == FESignalRoute.PreampRouteSelectEnum.Preamp)
                {
                    if (m_UWPreampGain != null)
                        feGainInDb += m_UWPreampGain.CurrentValueInDB;
                }
            }

            return feGainInDb;
        }
        
        /// <summary>
        /// Compute the recommended AIF Atten settings
        /// </summary>
        /// <param name="segments">Frequency segments</param>
        /// <param name="lowNoisePath">LNP enable</param>
        public override void ComputeAifAttenForAllSegments(System.Collections.Generic.IList<SweepSegmentInfo> segments, bool preselector, bool eAtten, int eAttenValue, bool lowNoisePath, AIFSignalRouteConfig.DualIFConfiguration dualConfig, bool lowNoisePreampEnabled)
        {
            bool preAmpModeOn;
            double clippingHeadroom;
            double systemGain;

            // InvalidBand together with the double.MinValue sentinel below makes the first segment
            // always compute a value.
            MixFreqBandRouteSelectEnum curFreqBand = MixFreqBandRouteSelectEnum.InvalidBand;
            // Without an AIF variable attenuator the method returns and leaves every segment's
            // AifAttenValue untouched.
            if (m_AifVarAttenuator != null)
            {
                double prevHeadroom = double.MinValue;
                
                double maxValInDB = m_AifVarAttenuator.MaxValueInDB;
                double minValInDB = m_AifVarAttenuator.MinValueInDB;
                // Coupling is read once from the current route and applies to the whole sweep.
                FESignalRoute.CouplingRouteSelectEnum coupling = m_FESignalRoute.CouplingRoute;
                

                foreach (var seg in segments)
                {
                    MixFreqBandRouteSelectEnum mixFreqBandRoute = seg.MixFreqBandRoute;

                    // A value is computed only for the first segment or when the band changes, and
                    // later segments in the same band reuse prevHeadroom. When compensation is
                    // off, prevHeadroom stays at the sentinel, so every segment takes this branch
                    // and gets ReferenceAifAttenValueInDB.
                    if (prevHeadroom == double.MinValue || curFreqBand != mixFreqBandRoute)
                    {
                        curFreqBand = mixFreqBandRoute;

                        if (CompensationState)
                        {
                            double flatness = 0;

                            // The flatness loss follows the frequency-response compensator's
                            // switches. Both on gives MinFlatnessLoss + FlatnessTempComp, and one
                            // on gives just that term. No compensator, or both switches off, gives
                            // 0.
                            if (m_freqRespComp == null)
                            {
                                flatness = 0;
                            }
                            else if (m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            {
                                flatness = seg.MinFlatnessLoss + seg.FlatnessTempComp;
                            }
                            else if (m_freqRespComp.FlatnessCorrections && !m_freqRespComp.TemperatureCorrections)
                            {
                                flatness = seg.MinFlatnessLoss;
                            }
                            else if (!m_freqRespComp.FlatnessCorrections && m_freqRespComp.TemperatureCorrections)
                            {
                                flatness = seg.FlatnessTempComp;
                            }

                            // Any preamp mode other than NormalGain counts as preamp on.
                            preAmpModeOn = (seg.PreAmpModeSetting == PreampModeEnum.NormalGain) ? false : true;
                            systemGain = GetSystemGainInDBPerPath(curFreqBand, preselector, preAmpModeOn, eAtten, false);
                            // Headroom is the band's clipping headroom plus system gain minus
                            // flatness loss, for example 10 + 5 - 2 = 13 dB.
                            clippingHeadroom = GetClippingHeadroomPerPathInDB(curFreqBand) + systemGain - flatness;
                            // DC coupling with the preamp on in RFBand0 forces the attenuator to
                            // its maximum, whatever headroom was computed.
                            if (coupling == FESignalRoute.CouplingRouteSelectEnum.DC)
                            {
                                if (preAmpModeOn && mixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
                                {
                                    //Forcing the AIFAtten Value to MaxValue
                                    clippingHeadroom = maxValInDB;
                                }
                            }

                            // The value is clamped into the attenuator's range. With limits of 0
                            // to 12 dB, the 13 dB above becomes 12 dB.
                            if (clippingHeadroom < minValInDB)
                            {
                                clippingHeadroom = minValInDB;
                            }
                            else if (clippingHeadroom > maxValInDB)
                            {
                                clippingHeadroom = maxValInDB;
                            }
                            // Saved so that later segments in the same band receive the same
                            // setting.
                            prevHeadroom = clippingHeadroom;
                            seg.AifAttenValue = clippingHeadroom;
                        }
                        else
                        {
                            seg.AifAttenValue = ReferenceAifAttenValueInDB;
                        }
                    }
                    else
                    {
                        seg.AifAttenValue = prevHeadroom;
                    }
                }
            }
        }
        /// <summary>
        /// Preview the recommended AIF Atten settings
        /// </summary>
        /// <param name="segments">Frequency segments</param>
        /// <param name="lowNoisePath">LNP enable</param>
        /// <param name="ifType">IF Type</param>
        /// <param name="useRfPreselector">Use RF preselector</param>
        public override void PreviewAifAttenForAllSegments(System.Collections.Generic.IList<SweepSegmentInfo> segments, bool preselector, bool eAtten, int eAttenValue, bool lowNoisePath, IFTypes ifType, bool useRfPreselector, AIFSignalRouteConfig.DualIFConfiguration dualConfig, bool lowNoisePreampEnabled)
        {
            bool preAmpModeOn;
            double clippingHeadroom;
            double systemGain;

            // Uses the same per-band, clamped computation as ComputeAifAttenForAllSegments but
            // ignores CompensationState and the frequency-response switches. Flatness is always
            // MinFlatnessLoss + FlatnessTempComp, so no segment gets the reference value.
            MixFreqBandRouteSelectEnum curFreqBand = MixFreqBandRouteSelectEnum.InvalidBand;

            if (m_AifVarAttenuator != null)
            {
                double prevHeadroom = double.MinValue;
 
                double maxValInDB = m_AifVarAttenuator.MaxValueInDB;
                double minValInDB = m_AifVarAttenuator.MinValueInDB;
                FESignalRoute.CouplingRouteSelectEnum coupling = m_FESignalRoute.CouplingRoute;

                foreach (var seg in segments)
                {
                    MixFreqBandRouteSelectEnum mixFreqBandRoute = seg.MixFreqBandRoute;

                    // As in the compute path, a value is recomputed on the first segment or on a
                    // band change; otherwise the previous clamped value is reused.
                    if (prevHeadroom == double.MinValue || curFreqBand != mixFreqBandRoute)
                    {
                        curFreqBand = mixFreqBandRoute;

                        double flatness = seg.MinFlatnessLoss + seg.FlatnessTempComp;

                        preAmpModeOn = (seg.PreAmpModeSetting == PreampModeEnum.NormalGain) ? false : true;

                        systemGain = GetSystemGainInDBPerPath(curFreqBand, preselector, preAmpModeOn, eAtten, false);
                        clippingHeadroom = GetClippingHeadroomPerPathInDB(curFreqBand) + systemGain - flatness;

                        if (coupling == FESignalRoute.CouplingRouteSelectEnum.DC)
                        {
                            if (preAmpModeOn && mixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
                            {
                                //Forcing the AIFAtten Value to MaxValue
                                clippingHeadroom = maxValInDB;
                            }
                        }

                        // This is the same clamp into the range from MinValueInDB to MaxValueInDB
                        // as in the compute path.
                        if (clippingHeadroom < minValInDB)
                        {
                            clippingHeadroom = minValInDB;
                        }
                        else if (clippingHeadroom > maxValInDB)
                        {
                            clippingHeadroom = maxValInDB;
                        }
                        prevHeadroom = clippingHeadroom;
                        seg.AifAttenValue = clippingHeadroom;
                    }
                    else
                    {
                        // Segments that follow in the same band copy the last computed value.
                        seg.AifAttenValue = prevHeadroom;
                    }
                }
            }
        }

    }
}
