/*
 * Runs ARB playback through the generator's phases. PreConfigure decides from the DMA thread
 * status and the requested waveform type whether playback already under way is kept running. Every
 * later phase reads that decision from m_KeepArbRunning, so PreConfigure must run first for each
 * new config. Configure always sets up the RF signal path, then either reapplies ALC or programs
 * the feldspar source. SetupTrigger and ArmTrigger program and start playback only when nothing is
 * being kept. Path setup fetches a calibration result that the source and external-switch actions
 * share, and they may run in parallel.
 */
using System;
using System.Threading.Tasks;
using Agilent.Physics;

namespace HADS.SigGen
{
    public class SigGenArbGenerator : SigGenBaseGenerator
    {
        protected SigGenArbFeldsparSource m_SigGenArbFeldsparSource;
        /// <summary>
        /// These two actions are run together by Parallel.Invoke when the external switch box is in
        /// use.
        /// </summary>
        private Action[] m_parallelSetupActions;
        /// <summary>
        /// Holds the calibration result only while SetupSignalPath runs, and it is set to null when
        /// that method ends. Both setup actions read it, so they work only when called from inside
        /// that method.
        /// </summary>
        private CRFSCalibrationResult m_currentResult;
        /// <summary>
        /// Set to true only when AsPrevious is requested while the DMA thread is in non-CS mode or
        /// at the end of CS.
        /// </summary>
        private bool m_KeepArbRunning;

        public SigGenArbGenerator()
        {
            m_KeepArbRunning = false;
            m_parallelSetupActions = new Action[] { ParallelConfigureSource, ParallelConfigureExtSwitch };
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // The same object is stored in both the base-class field and the typed field. A wrong
            // type makes the cast throw InvalidCastException, while a null result passes through
            // and is caught by Init.
            m_SigGenBaseFeldsparSource = m_SigGenArbFeldsparSource = (SigGenArbFeldsparSource)hwMgr.GetHardware("SigGenArbFeldsparSource");
        }

        public override void Init()
        {
            base.Init();
            // Hardware stays valid only if the base Init left it valid and the source exists and
            // reports valid. The "&& true" term leaves the base result unchanged.
            if ((m_SigGenArbFeldsparSource == null) || (!m_SigGenArbFeldsparSource.ValidHardware))
            {
                m_ValidHardware = false;
            }
            else
            {
                m_ValidHardware = m_ValidHardware && true;
            }
        }

        public override SigGenReturnCode PreviewSetup(SigGenBaseConfig config, SigGenBaseResult result)
        {
            return SigGenReturnCode.Success;
        }

        public override SigGenReturnCode PreConfigure(SigGenBaseConfig config, SigGenBaseResult result, AbortHandler abortHandler)
        {
            SigGenReturnCode rtnCode = SigGenReturnCode.Success;

            m_Config = config;
            m_Result = result;

            // Only the first segment's requested step decides whether to keep playing.
            CRFSWaveformType reqWaveformtype = m_Config.SourceSegmentInfoList[0].RequestedSourceStep.WaveformType;
            // When the thread is Idle or in CS mode, nothing is playing that could be kept, so
            // AsPrevious is rejected. A status outside the four listed leaves m_KeepArbRunning at
            // its value from the previous call.
            switch (m_SigGenDmaThread.ThreadStatus)
            {
                case DmaThreadStatus.Idle:
                case DmaThreadStatus.InCSMode:
                    {
                        if (reqWaveformtype == CRFSWaveformType.AsPrevious) //there's no previous!
                        {
                            insertError(ReportEnumType.InvalidParameter,
                               "WaveformType parameter is invalid. " +
                               "\"AsPrevious\" is not supported in \"MXGMode\" if the source is idle or " +
                               "executing a List Sequence");
                            return SigGenReturnCode.Failure;
                        }
                        m_KeepArbRunning = false;

                        break;
                    }
                case DmaThreadStatus.InNonCSMode:
                case DmaThreadStatus.EndOfCS:
                    {
                        // In non-CS mode or at the end of CS, AsPrevious keeps the running ARB,
                        // and any other type starts afresh.
                        if (reqWaveformtype == CRFSWaveformType.AsPrevious)
                        {
                            m_KeepArbRunning = true;
                        }
                        else
                        {
                            m_KeepArbRunning = false;
                        }

                        break;
                    }
            }

            // For a new waveform, the source state is reset and the trigger is shut down before
            // Configure programs anything.
            if (!m_KeepArbRunning)
            {
                //reset the state of the feldsparsource hardware, and make sure trigger is shutdown.
                m_SigGenBaseFeldsparSource.ResetState();
                m_SigGenTrigger.ShutdownTrigger();
            }

            return rtnCode;
        }

        public override SigGenReturnCode Configure(AbortHandler abortHandler)
        {
            SigGenReturnCode rtnCode = SigGenReturnCode.Success;

            // The signal path is set up in both cases. When the ARB is kept, only ALC is reapplied
            // and the feldspar source is left as it was.
            rtnCode = SetupSignalPath();

            if (rtnCode == SigGenReturnCode.Success)
            {
                if (m_KeepArbRunning)
                {
                    SetALCAfterChangingRFState();
                    return rtnCode;
                }
                rtnCode = SetupFeldsparSource();
            }

            return rtnCode;
        }

        public override SigGenReturnCode SetupTrigger(AbortHandler abortHandler)
        {
            SigGenReturnCode rtnCode = SigGenReturnCode.Success;

            // A kept ARB keeps the trigger setup it already had.
            if (m_KeepArbRunning)
            {
                return rtnCode;
            }

            // The trigger in/out lines are initialised before the trigger itself is set up from
            // the same config.
            m_SigGenTrigger.InitTrigInTrigOut(m_Config);
            m_SigGenTrigger.SetupTrigger(m_Config);

            return rtnCode;
        }

        public override SigGenReturnCode ArmTrigger(AbortHandler abortHandler)
        {
            SigGenReturnCode rtnCode = SigGenReturnCode.Success;

            if (m_KeepArbRunning)
            {
                return rtnCode;
            }

            //assume Source is using only one channel in Arb playback
            rtnCode = m_SigGenDmaThread.StartNonCS();
            // The DMA thread is started in non-CS mode first, and the source is started only if
            // that succeeds.
            if (rtnCode == SigGenReturnCode.Success)
            {
                rtnCode = m_SigGenArbFeldsparSource.Start(true);
            }

            return rtnCode;
        }

        public override SigGenReturnCode VerifyTrigger(AbortHandler abortHandler)
        {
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

        // Private methods
        private SigGenReturnCode SetupSignalPath()
        {
            SigGenReturnCode statusCode = SigGenReturnCode.Success;
            try
            {
                //Get the calibration data
                CWSourceSegmentInfo sumInfo = m_Config.SourceSegmentInfoList[0];
                // The external box is used only if RFIO8 control exists and the segment asks for
                // it.
                bool useExternalSwitchBox = ((m_RFIO8Control != null) && (sumInfo.UseExternalSwitchBox));

                // Temperature compensation is checked before the calibration result is fetched,
                // and both steps are told whether the box is used.
                m_CRFSCalibrator.CheckTempComp(useExternalSwitchBox);
                m_currentResult = m_CRFSCalibrator.GetCalibrationResult(sumInfo); //get calibration results

                // m_currentResult and m_Config must both be set before this point, because both
                // actions read them.
                if (useExternalSwitchBox)
                {
                    //Execute the parallel actions
                    Parallel.Invoke(m_parallelSetupActions);
                }
                else
                {
                    //Apply the source setup only
                    ParallelConfigureSource();
                }
            }
            catch (AggregateException e)
            {
                //AggregateExceptions are thrown when multiple parallel 
                //tasks throw exceptions 
                System.Collections.ObjectModel.ReadOnlyCollection<Exception> exceptions = e.InnerExceptions;
                // Parallel.Invoke wraps the failures of its actions, and only the first inner
                // message is reported.
                if (exceptions != null && exceptions.Count > 0)
                {
                    insertError(ReportEnumType.InstrumentFault, exceptions[0].Message.ToString());
                }
                else
                {
                    insertError(ReportEnumType.InstrumentFault, e.Message.ToString());
                }
                statusCode = SigGenReturnCode.Failure;
            }
            catch (Exception e)
            {
                // When called directly without the box, ParallelConfigureSource throws plain
                // exceptions, which land here.
                insertError(ReportEnumType.InstrumentFault, e.Message.ToString());
                statusCode = SigGenReturnCode.Failure;
            }

            //not necessary but good to reset this
            m_currentResult = null;

            // This is Failure only after an error has been inserted.
            return statusCode;
        }

        private void SetALCAfterChangingRFState()
        {
            m_SigGenArbFeldsparSource.SetALCAfterStartingMoonstoneARB();
        }

        private void ParallelConfigureSource()
        {
            CWSourceSegmentInfo sumInfo = m_Config.SourceSegmentInfoList[0];
            // Each routing step below is skipped when its control object is absent.
            if (m_RFIOControl != null)
            {
                // For MXG/EXG/Vector(ARB) mode
                m_RFIOControl.SetupSrcRfPathOut(sumInfo.RFPath);
            }

            // The GPS routing switch is closed for external GPS out and opened otherwise.
            if (m_FeGpsRouting != null)
            {
                if (m_Config.SourceSegmentInfoList[0].UseExternalGpsOut)
                {
                    m_FeGpsRouting.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                }
                else
                {
                    m_FeGpsRouting.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                }
            }

            //Turn step-mode off and apply the hardware setup
            m_CRFSHardware.SetNumberOfSetpoints(1);
            m_CRFSHardware.SetHardwareState(0);
            m_CRFSHardware.ApplySequencerMode(false);
            // Step mode goes off: one setpoint, state 0 and no sequencer. The single step is then
            // applied with the calibration result fetched in SetupSignalPath.
            m_CRFSHardware.SetupStep(sumInfo, m_currentResult, true);
        }

        private void ParallelConfigureExtSwitch()
        {
            //First decide whether routing to GPS or GPS Out?
            //If GPS Out, set all attens to 0
            //If GPS, choose routing and set attenuator accordingly
            if (m_Config.SourceSegmentInfoList[0].UseExternalGpsOut)
            {
                m_RFIO8Control.SetupTxAllOff();
            }
            else
            {
                // Uses the calibration result's external on flag, attenuator step and low-power
                // choice, so m_currentResult must already be set.
                m_RFIO8Control.SetupTxPathOut(m_currentResult.ExternalTxOutOn, m_currentResult.ExternalTxAttenStep, m_currentResult.ExternalTxLowPowerPath);
            }
        }

    }
}
