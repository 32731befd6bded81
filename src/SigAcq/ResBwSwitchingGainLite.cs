/*
 * Measures and caches the gain error for each combination of IF bandwidth, IF signal route and ADC
 * dither mode. getGainError returns the compensator's reference-path delta directly for the
 * reference configuration. Otherwise it looks up a BandwidthInfo in m_SavedGains. When that entry
 * has expired and the current bucket starts a segment, it saves the front-end, attenuator, cal
 * signal, synthesizer, second LO and tracking generator settings and switches to the 22.5 MHz comb
 * cal path. It then runs the base-class measurement, restores everything in finally, and re-runs
 * the bucket generator's early and late configuration. Bind must run first because it fills every
 * hardware field.
 */
using System;
using System.Collections;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.PhysicsServices;
using Agilent.SAPhysics.AlignData.CorUtilities;
using Keysight.SAPhysics.CaptureObject;
using HADS.TrackingGeneratorEnums;

namespace HADS.SigAcq
{
	public class ResBwSwitchingGainLite : ResBwSwitchingGain
	{
		/// <summary>
		/// Ten-minute lifetime given to each new BandwidthInfo; a cached delta older than this is
		/// remeasured at the next segment start.
		/// </summary>
		private readonly TimeSpan sm_AlignInterval = new TimeSpan(0, 10, 0);

		private SacqBucketGenerator m_BucketGenerator;

		private SAAifSignalRoute m_AifSignalRoute;
		private AlignmentSequenceGenerator m_SequenceGenerator;
		private GainCompensator m_GainCompensator;
		private RFCalInputSwitch m_RFCalInputSwitch;
		private SAFrontEndLite m_FrontEnd;
		private CalSignalsLite m_CalSignal;
        /// <summary>
        /// This field and m_synthDoubleVCO are both looked up under "Synthesizer", so at most one
        /// matches the cast. The code uses this one when non-null and otherwise uses the double-VCO
        /// one without a null check.
        /// </summary>
        private SynergyVCOSynthesizer m_synthSynergyVCO;
        private DoubleVCOLiteSynthesizer m_synthDoubleVCO;
        private Gain m_MechAtt;
		private Gain m_ElecAtt;
		private SecondLO m_SecondLO;
		/// <summary>
		/// Maps a HashtableKey of (IfBw, route, dither mode) to its BandwidthInfo.
		/// </summary>
		private Hashtable m_SavedGains;

		private TrackingGeneratorLite m_TrackingGeneratorLite;

		public ResBwSwitchingGainLite()
		{
			m_SavedGains = new Hashtable();
		}

		public override void Bind(HardwareManager hwMgr)
		{			
			// Each `as` cast gives null on a type mismatch. Only the tracking generator, second LO
			// and Synergy synthesizer are null-checked before use; the rest are dereferenced
			// directly in getGainError.
			m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRoute;
			m_BucketGenerator = hwMgr.GetHardware("SacqBucketGenerator") as SacqBucketGenerator;		
			m_SequenceGenerator = hwMgr.GetHardware("SequenceGenerator") as AlignmentSequenceGenerator;			
			m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;
			m_RFCalInputSwitch = hwMgr.GetHardware("RFCalInputSwitch") as RFCalInputSwitch;
			m_FrontEnd = hwMgr.GetHardware("FrontEnd") as SAFrontEndLite;
			m_CalSignal = hwMgr.GetHardware("CalSignals") as CalSignalsLite;					
            m_synthSynergyVCO = hwMgr.GetHardware("Synthesizer") as SynergyVCOSynthesizer;
            m_synthDoubleVCO = hwMgr.GetHardware("Synthesizer") as DoubleVCOLiteSynthesizer;
			m_MechAtt = hwMgr.GetHardware("MechAttenuator") as Gain;
			m_ElecAtt = hwMgr.GetHardware("ElecAttenuator") as Gain;
			m_SecondLO = hwMgr.GetHardware("SecondLO") as SecondLO;

			m_TrackingGeneratorLite = hwMgr.GetHardware("TrackingGenerator") as TrackingGeneratorLite;

			base.Bind(hwMgr);
		}

		public override void Clear()
		{
			// After clearing, every key gets a fresh entry whose zero timestamp counts as expired,
			// so each combination is remeasured at its next segment start.
			m_SavedGains.Clear();
			base.Clear();
		}

		public override double getGainError(AbortHandler abortHandler)
		{
			SacqBucketConfig acqConfig = m_BucketGenerator.CurrentConfig as SacqBucketConfig;
			SacqBucketResult acqResult = m_BucketGenerator.CurrentResult as SacqBucketResult;

			ADCDitherMode currentDitherMode = m_AifSignalRoute.AifDitherMode;
			HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum currentAifSignalRoute = m_AifSignalRoute.AifSignalRoute;

            // check to see if IF BW selected matches reference IF BW, by doing this, 
            // we are going to bypass the computation of Delta and return the value directly from the GainCompensator
            // Delta is normally only within the DLIRetuneManger's HardwareTelemetry measurement and NOT in the user application measurements
            if (acqConfig.IfBw == m_AifSignalRoute.ReferenceIFBWInHz && // no bandwith change
                (int)currentDitherMode == (int)ADCDitherMode.On &&              // dither on
                currentAifSignalRoute == HADS.AifSignalRouteEnums.AifSignalRouteSelectEnum.NarrowBandSwept3
                ) // Ref Path route
            {
                return m_GainCompensator.GetCurrentAifRefPathGainDelta();
            }

			// IF BW, IF route (e.g. ADC dither vs. direct route)
			HashtableKey key = new HashtableKey(acqConfig.IfBw, currentAifSignalRoute, currentDitherMode);

			// Hashtable returns null for an absent key, so the first request for a combination
			// starts from a new entry with Delta 0.
			SnapshotAlignment.BandwidthInfo info = (SnapshotAlignment.BandwidthInfo)m_SavedGains[key];

			if (info == null)
				info = new SnapshotAlignment.BandwidthInfo(sm_AlignInterval);
			// Measurement happens only at a segment start. Mid-segment an expired entry keeps
			// returning its last Delta, and a brand-new entry returns 0 without being stored.
			if (info.Expired && ((m_BucketGenerator.CurrentConfig as SacqBucketConfig).StartSegment))
			{
				// save states
				AlignmentSequenceGenerator.AlignmentSequenceTypes sequence = m_SequenceGenerator.AlignmentSequence;
				bool enable = m_SequenceGenerator.EnableAlignmentSequence;

                BasicSwitch.PositionEnum calInputRouteVal = m_RFCalInputSwitch.SwitchPosition;
                SAFrontEndLite.FETGCalSelectEnum feRouteVal = m_FrontEnd.CalInputRoute;
				MixFreqBandRouteSelectEnum feBandVal = m_FrontEnd.MixFreqBandRoute;
				FESignalRoute.PreampRouteSelectEnum fePreampVal = m_FrontEnd.PreampRoute;
				FESignalRoute.ElecAttenRouteSelectEnum feAttenVal = m_FrontEnd.ElecAttenRoute;
				double elecAttenVal = m_ElecAtt.CurrentValueInDB;
				CalSignals.CalSignalTypes inputSelect = m_CalSignal.CalSignalSelection;

                if (m_synthSynergyVCO != null) // Proteus case
                    m_synthSynergyVCO.SaveSynthesizerState(); 
                else
                    m_synthDoubleVCO.SaveSynthesizerState(); 

                bool calSignalState = m_CalSignal.CalSignalState;
				double mechAtten = m_MechAtt.CurrentValueInDB;

				// Tracking generator settings are captured only when the internal TG and its RF
				// are both on. The later change and restore test the same condition, so the 0 and
				// RFBand0 defaults are never applied.
				uint trackCenterAtt = 0;
				FrequencyBandEnum tgBand = FrequencyBandEnum.RFBand0;
				if (m_TrackingGeneratorLite != null)
				{
					if (m_TrackingGeneratorLite.InternalTGState && m_TrackingGeneratorLite.InternalTGRFOn)
					{
						tgBand = m_TrackingGeneratorLite.FrequencyBand;
						trackCenterAtt = (uint)m_TrackingGeneratorLite.AttenuatorValue;
					}
				}

				try
				{
					// Sets the alignment path: cal input switch closed, cal input routed in,
					// preamp bypassed, RF band 0, mechanical attenuator at 10 dB, electronic
					// attenuator bypassed at 0 dB, and the 22.5 MHz comb selected and turned on.
					m_RFCalInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
					m_FrontEnd.CalInputRoute = SAFrontEndLite.FETGCalSelectEnum.CalInput;
					m_FrontEnd.PreampRoute = FESignalRoute.PreampRouteSelectEnum.PreampBypass;
					m_FrontEnd.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
					m_MechAtt.CurrentValueInDB = 10;
					m_FrontEnd.ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
					m_ElecAtt.CurrentValueInDB = 0.0;
					m_CalSignal.CalSignalSelection = CalSignals.CalSignalTypes.Cal22pt5MHzComb;

					m_CalSignal.CalSignalState = true;
                    if (m_synthSynergyVCO != null)
                    {
                        // Band locks are cleared (-1) and TG output disabled before tuning the
                        // synthesizer to the 22.5 MHz comb.
                        m_synthSynergyVCO.BandLock = -1;
                        m_synthSynergyVCO.LOBandLock = -1;
                        m_synthSynergyVCO.TGState = false;

                        m_synthSynergyVCO.Tune(22.5e6);
                    }
                    else
                    {
                        m_synthDoubleVCO.BandLock = -1;
                        m_synthDoubleVCO.LOBandLock = -1;
                        m_synthDoubleVCO.TGState = false;

                        m_synthDoubleVCO.Tune(22.5e6);
                    }

                    if (m_SecondLO != null)
                    {
                        double secondLOFreq = 3625e6;	// for tuning synth to 22.5MHz
                        m_SecondLO.SetupSecondLOFreq(secondLOFreq);
                    }

					if (m_TrackingGeneratorLite != null)
					{
						if (m_TrackingGeneratorLite.InternalTGState && m_TrackingGeneratorLite.InternalTGRFOn)
						{
							m_TrackingGeneratorLite.FrequencyBand = FrequencyBandEnum.RFBand0;
							// While measuring, an active internal TG is forced to RF band 0 with
							// attenuator 50.
							m_TrackingGeneratorLite.AttenuatorValue = 50;
						}
					}

					// The entry is stored and time-stamped only after the base measurement
					// returns.
					info.Delta = base.getGainError(abortHandler);
					m_SavedGains[key] = info;
					info.StampTime();
				}
				catch (System.Exception)
				{
					// On failure a zero delta with a cleared timestamp is stored, so the entry
					// stays expired and the next segment start retries; the exception still
					// propagates after the finally block restores the hardware.
					info.Delta = 0.0;
					m_SavedGains[key] = info;
					info.ResetTime();
					throw;
				}
				finally
				{
					// Restore states and reset the bucket configuration
					m_SequenceGenerator.AlignmentSequence = sequence;
					m_SequenceGenerator.EnableAlignmentSequence = enable;

					m_RFCalInputSwitch.SwitchPosition = calInputRouteVal;
                    m_FrontEnd.CalInputRoute = feRouteVal;
					m_FrontEnd.PreampRoute = fePreampVal;
					m_FrontEnd.MixFreqBandRoute = feBandVal;
					m_MechAtt.CurrentValueInDB = mechAtten;
					m_FrontEnd.ElecAttenRoute = feAttenVal;
					m_ElecAtt.CurrentValueInDB = elecAttenVal;
					m_CalSignal.CalSignalState = calSignalState;
                    m_CalSignal.CalSignalSelection = inputSelect;

					// Marking the next acquisition as first and restoring the user's trigger delay
					// lets EarlyConfigure followed by LateConfigure reprogram the user's
					// acquisition after the alignment run.
					acqConfig.IsFirstAcquisition = true;
					acqConfig.TriggerDelaySec = acqConfig.UserTriggerDelay;
					m_BucketGenerator.EarlyConfigure(acqConfig, acqResult);
					m_BucketGenerator.LateConfigure(abortHandler);

                    if (m_synthSynergyVCO != null) // Proteus case
                        m_synthSynergyVCO.RecallSynthesizerState(); 
                    else
                        m_synthDoubleVCO.RecallSynthesizerState(); 
                    // The second LO is restored from the first segment's variable second LO
                    // frequency of whichever synthesizer is in use, after its state has been
                    // recalled.
                    if (m_SecondLO != null)
                    {
                        double secondLOFreq;
                        if (m_synthSynergyVCO != null)
                            secondLOFreq = m_synthSynergyVCO.m_SegmentsInfo[0].VariableSecondLOFreq;
                        else
                            secondLOFreq = m_synthDoubleVCO.m_SegmentsInfo[0].VariableSecondLOFreq;
                        m_SecondLO.SetupSecondLOFreq(secondLOFreq);
                    }

					if (m_TrackingGeneratorLite != null)
					{
						if (m_TrackingGeneratorLite.InternalTGState && m_TrackingGeneratorLite.InternalTGRFOn)
						{
							m_TrackingGeneratorLite.FrequencyBand = tgBand;
							m_TrackingGeneratorLite.AttenuatorValue = (int)trackCenterAtt;
						}
					}
				}
			}

			// Returns either the freshly measured delta or the cached one; this is 0 for a new
			// entry, a failed measurement or a cleared cache.
			return info.Delta;
		}

		public override void AdjustSettingInAcq(SacqBucketConfig alignConfig)
		{
			// disable settled check because the settled check interferes with
			// the final measurement needed by the correction table computation.
			alignConfig.TriggerConfig.UseSettled = false;
		}
	}
}
