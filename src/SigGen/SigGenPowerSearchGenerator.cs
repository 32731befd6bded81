/*
 * Runs a closed-loop output power search for each configured CW source segment. Configure prepares
 * the RF path and single-setpoint hardware state, then for each segment it sets up the calibrated
 * signal path, configures and starts the source, and runs PowerSearch. PowerSearch reads the ALC
 * loop integrator, measures the reading's sensitivity to a 0.1 dB level step, and steps the AT3
 * attenuator until the remaining error is below one step. It removes that last error by scaling
 * the source level and stores the AT3 value and level in the calibrator's cached result. The
 * trigger, preview, result and post-configure stages do nothing and report success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.Manager.HardwareManager;
using Agilent.Physics.Logging;

using Agilent.SAPhysics;


namespace HADS.SigGen
{
    /// <summary>
    /// Adds power search on top of SigGenArbGenerator; the source wrapper and diagnostics are
    /// fetched separately so PowerSearch can read the ALC and change the level directly.
    /// </summary>
    public class SigGenPowerSearchGenerator : SigGenArbGenerator
    {
        private SigGenDiagnostics m_SigGenDiagnostics;
        private SourceApiWrapper m_SourceWrapper;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            m_SourceWrapper = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
            m_SigGenDiagnostics = (SigGenDiagnostics)hwMgr.GetHardware("SigGenDiagnostics");            
        }

        /// <summary>
        /// Runs the base initialisation first, then marks the hardware invalid if either extra
        /// dependency is missing; otherwise the validity set by base.Init stands.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (m_SourceWrapper == null || m_SigGenDiagnostics == null)
            {
                m_ValidHardware = false;
                return;
            }

            m_ValidHardware = m_ValidHardware;
        }

        public override SigGenReturnCode PreviewSetup(SigGenBaseConfig config, SigGenBaseResult result)
        {
            return SigGenReturnCode.Success;
        }

        /// <summary>
        /// Stops at the first segment that fails and returns that failure code. Exceptions thrown
        /// by PowerSearch are not caught here, so they propagate to the caller.
        /// </summary>
        public override SigGenReturnCode Configure(AbortHandler abortHandler)
        {
            SigGenReturnCode returnCode = SigGenReturnCode.Success;    //normal return value from program

            // The DMA thread must start successfully before any hardware is touched; on failure,
            // its code is returned without further setup.
            returnCode = m_SigGenDmaThread.StartNonCS();
            if (returnCode == SigGenReturnCode.Success)
            {
                // The RF output path is taken from the first segment only and applied once for all
                // segments.
                Agilent.Physics.CRFSourceRFIO sourceRFOut = m_Config.SourceSegmentInfoList[0].RFPath;
              
                if (m_RFIOControl != null)
                {
                    m_RFIOControl.SetupSrcRfPathOut(sourceRFOut);
                }

                int count = m_Config.SourceSegmentInfoList.Count;

                // Sets the hardware to a single setpoint in state 0 with the sequencer off, so
                // each segment below is applied and searched one at a time.
                m_CRFSHardware.SetNumberOfSetpoints(1);
                m_CRFSHardware.SetHardwareState(0); 
                m_CRFSHardware.ApplySequencerMode(false);
                SigGenFeldsparSourceConfig[] feldsparConfig = new SigGenFeldsparSourceConfig[1];
                SigGenFeldsparSourceConfig feldsparConfigPrior = null;
                for (int i = 0; i < count; i++)
                {
                    CWSourceSegmentInfo segmentInfo = m_Config.SourceSegmentInfoList[i];

                    // Drops any cached calibration for this segment so that SetupSignalPath
                    // fetches a fresh result, which PowerSearch later updates.
                    m_CRFSCalibrator.RemoveCacheResult(segmentInfo);

                    returnCode = SetupSignalPath(segmentInfo);
                    if (returnCode != SigGenReturnCode.Success)
                    {
                        break;
                    }
                    // Stops the running source before it is reconfigured for this segment.
                    m_SourceWrapper.SourceApi.Stop();//stop cw

                    feldsparConfig[0] = new SigGenFeldsparSourceConfig();

                    // Each segment's config is built with the previous segment's config as its
                    // prior; the prior is null for the first segment.
                    returnCode = SetupFeldspar(feldsparConfig[0], feldsparConfigPrior, segmentInfo);
                    feldsparConfigPrior = feldsparConfig[0];

                    if (returnCode != SigGenReturnCode.Success)
                    {
                        break;
                    }

                    // A failure in either the source setup or Start stops the loop.
                    returnCode = m_SigGenBaseFeldsparSource.SetupFeldsparSource(feldsparConfig, m_Config);
                    if (returnCode != SigGenReturnCode.Success)
                    {
                        break;
                    }
                    returnCode = m_SigGenArbFeldsparSource.Start(true);
                    if (returnCode != SigGenReturnCode.Success)
                    {
                        break;
                    }

                    returnCode = PowerSearch(segmentInfo);
                    if (returnCode != SigGenReturnCode.Success)
                    {
                        break;
                    }
                }
            }
            return returnCode;
        }

        public override SigGenReturnCode SetupTrigger(AbortHandler abortHandler)
        {
            return SigGenReturnCode.Success;
        }

        public override SigGenReturnCode ArmTrigger(AbortHandler abortHandler)
        {
            //Nothing to do here
            return SigGenReturnCode.Success;

        }

        public override SigGenReturnCode VerifyTrigger(AbortHandler abortHandler)
        {
            //Nothing to do here
            return SigGenReturnCode.Success;
        }

        public override SigGenReturnCode RetrieveResults(AbortHandler abortHandler)
        {
            return SigGenReturnCode.Success;
        }

        public override SigGenReturnCode PostConfigure()
        {
            return SigGenReturnCode.Success;
        }

        /// <summary>
        /// Either returns Success or throws; it never returns a failure code. The 500 ms wait lets
        /// the newly started output settle before the first ALC reading.
        /// </summary>
        private SigGenReturnCode PowerSearch(CWSourceSegmentInfo segmentInfo)
        {
            SigGenReturnCode returnCode = SigGenReturnCode.Success;
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, "SigGenPowerSearchGenerator::PowerSearch begin ");
            System.Threading.Thread.Sleep(500);


            // The first reading is discarded and only the second is used.
            double alcReading = GetAbusAlcLoopIntValue();
            alcReading = GetAbusAlcLoopIntValue();

            // An ALC reading above 8 is treated as unlevelled, and the search aborts before any
            // adjustment.
            if (alcReading > 8)
            {
                throw new Exception("Power search failed: alc unlevel");
            }

            // Probes with a 0.1 dB level decrease to measure how the ALC reading responds.
            double newScaledLevel = SetFeldsparScale(-0.1);

            double alcReadingNew = GetAbusAlcLoopIntValue();
            double slope = 1;
            if (alcReadingNew != alcReading)
            {
                // Slope is in dB per ALC unit. For example, if the reading rises from 2.0 to 2.5
                // after the -0.1 dB step, slope = -0.1 / 0.5 = -0.2. If the reading does not
                // change, slope stays at 1 to avoid dividing by zero.
                slope = -0.1 / (alcReadingNew - alcReading);
            }

            // Undoes the probe step, returning the level to where it was, and takes a fresh
            // reading to start the loop.
            newScaledLevel = SetFeldsparScale(0.1);
            alcReadingNew = GetAbusAlcLoopIntValue();
            int loopLim = 10;

            int at3Value = m_CRFSHardware.HardwareInfo.PostModulationAtten3Latch;
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, String.Format("PowerSearch begin loop:  at3Value {0}, slope {1}", at3Value, slope));

            // Runs at most 10 passes. Each pass either makes one AT3 correction and continues, or
            // finishes with a fine level correction and breaks. If all 10 passes move AT3, no
            // level correction is made.
            do
            {
                // Converts the ALC error to dB with the slope and counts 0.25 dB AT3 steps,
                // rounding down. For example, slope -0.2 and reading 3 give -0.6 / 0.25 = -2.4,
                // which floors to -3, so AT3 rises by 3. Slope 0.05 and reading 3 give 0.6, which
                // floors to 0.
                int at3Delta = (int)Math.Floor(slope * alcReadingNew / 0.25);
                if (at3Delta != 0)
                {
                    at3Value = at3Value - at3Delta;
                    // The AT3 latch accepts 0 to 127, so the value is clamped to that range.
                    if (at3Value < 0)
                    {
                        at3Value = 0;
                    }
                    else if (at3Value > 127)
                    {
                        at3Value = 127;
                    }
                    m_CRFSHardware.PostModulationAtten3Latch.Set(at3Value, true);
                    System.Threading.Thread.Sleep(20);
                    alcReadingNew = GetAbusAlcLoopIntValue();
                    PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, String.Format("PowerSearch loop {0}, at3Value {1}, at3Delta {2}", loopLim, at3Value, at3Delta));
                    continue;
                }
                // The remaining error is below one AT3 step, so it is corrected with the level
                // scale, converting the ALC reading to dB with the measured slope.
                newScaledLevel = SetFeldsparScale(-slope * alcReadingNew);
                alcReadingNew = GetAbusAlcLoopIntValue();
                break;
            } while (--loopLim > 0);

            // The AT3 value and the resulting level are written into the cached calibration result
            // for this segment before the final tolerance check, so they are kept even when the
            // check throws.
            CRFSCalibrationResult cachedResult = m_CRFSCalibrator.GetCacheResult(segmentInfo);

            cachedResult.AT3Attenuator = at3Value;
            cachedResult.iqRuntimeScaling = (float)newScaledLevel;

            // The remaining ALC error must be within ±0.1, or the search throws.
            if (Math.Abs(alcReadingNew) > 0.1)
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, "Power search failed"); 
                throw new Exception("Power search failed: system is not calibrated. need redo open cal.");
            }
            else
            {
                PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, String.Format("PowerSearch end: at3Value {0} newScaledLevel {1}, alcReadingNew {2}", at3Value, newScaledLevel, alcReadingNew));
            }

            return returnCode;
        }

        /// <summary>
        /// Returns Failure, after reporting a hardware error, if any step throws. Temperature
        /// compensation is checked before the calibration result is fetched and applied to the
        /// hardware.
        /// </summary>
        private SigGenReturnCode SetupSignalPath(CWSourceSegmentInfo signalPathConfig)
        {
            SigGenReturnCode returnCode = SigGenReturnCode.Success;
            try
            {
                bool switchboxInUse = m_RFIO8Control != null && signalPathConfig.UseExternalSwitchBox;
                m_CRFSCalibrator.CheckTempComp(switchboxInUse);
                
                CRFSCalibrationResult cachedResult = m_CRFSCalibrator.GetCalibrationResult(signalPathConfig);

                m_CRFSHardware.SetupStep(signalPathConfig, cachedResult);

                //If we want to make sure that there is no leakage through SBOX - turn TX path off on SBOX
                if (switchboxInUse)
                {
                    // When an external GPS output is requested, all switchbox TX paths are
                    // switched off; otherwise the TX path is set from the calibrated switchbox
                    // settings.
                    if (signalPathConfig.UseExternalGpsOut)
                    {
                        m_RFIO8Control.SetupTxAllOff();
                    }
                    else
                    {
                        m_RFIO8Control.SetupTxPathOut(cachedResult.ExternalTxOutOn, cachedResult.ExternalTxAttenStep, 
                                                      cachedResult.ExternalTxLowPowerPath);
                    }
                }

            }
            catch (Exception e)
            {
                insertError(ReportEnumType.HardwareError, e.Message.ToString());
                returnCode = SigGenReturnCode.Failure;
            }

            return returnCode;
        }

        /// <summary>
        /// Reads the ALC loop integrator on RFPP1 through the diagnostics analog bus, passing the
        /// window and read parameters as given, and traces the scaled value.
        /// </summary>
        private double GetAbusAlcLoopIntValue()
        {
            double FabusWndHigh = 2;
            double FabusWndLow = 0;
            double retValue = m_SigGenDiagnostics.ReadAbusScaled((Int32)(AbusSelect.RFPP1), (UInt16)(AbusAddress.AlcLoopIntegrator), FabusWndHigh, FabusWndLow, 2, 20f);
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, String.Format("SigGenPowerSearchGenerator::GetAbusAlcLoopIntValue: {0}",retValue));
            return retValue;         
        }
        /// <summary>
        /// Despite the parameter name, a positive value raises the level and a negative value
        /// lowers it. The dB change becomes an amplitude factor of 10^(dB/20), so -0.1 dB
        /// multiplies the channel 0 level by about 0.98855. The method applies the change, waits 20
        /// ms and returns the new level rather than the factor.
        /// </summary>
        private double SetFeldsparScale(double decreasedDb)
        {
            double scale = Math.Pow(10, decreasedDb / 20);
            double currentLevel = m_SourceWrapper.SourceApi.Channels[0].Level;
            double newLevel = currentLevel * scale;
            m_SourceWrapper.SourceApi.Channels[0].Level = newLevel;
            m_SourceWrapper.SourceApi.Apply();
            System.Threading.Thread.Sleep(20);
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Error, String.Format("SigGenPowerSearchGenerator::SetFeldsparScale: decreasedDb {0}, currentLevel {1}, newLevel {2}", decreasedDb, currentLevel, newLevel));
            return newLevel;
        }

    }



    #region SigGenSequence class

    /// <summary>
    /// Holds an ID and the caller's list of sequence records. The list reference is stored as
    /// given, so later changes to that list appear here.
    /// </summary>
    public class SigGenSequence
    {
        string m_ID;
        List<CRFSArbMemoryConfigure.SequenceRecord> m_SequenceRecords;

        /// <summary>
        /// Starts with an empty ID and a null record list.
        /// </summary>
        public SigGenSequence()
        {
            m_ID = "";
            m_SequenceRecords = null;
        }

        public SigGenSequence(string id, List<CRFSArbMemoryConfigure.SequenceRecord> sequenceRecords)
        {
            m_ID = id;
            m_SequenceRecords = sequenceRecords;
        }

        public string ID
        {
            get
            {
                return m_ID;
            }

            set
            {
                m_ID = value;
            }
        }

        public List<CRFSArbMemoryConfigure.SequenceRecord> SequenceRecords
        {

            get
            {
                return m_SequenceRecords;
            }

            set
            {
                m_SequenceRecords = value;
            }

        }
    }
    #endregion
}
