using System.Collections.Generic;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.CRFSPlay;
using HADS;
using HADS.SigGen;
using Xunit;

namespace HadsTests
{
    /// <summary>
    /// Generate a signal. The source board's objects come from hardware.SigGen.xml; its cal
    /// tables (caldata/Src_*) have two cal frequencies, 10 and 6010 MHz.
    /// </summary>
    public class SignalGeneratorTests
    {
        private static T Get<T>(HardwareManager hardwareManager, string name) where T : LogicalMeasHW
        {
            return (T)hardwareManager.GetHardware(name, null);
        }

        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        /// <summary>A step on the RF output at 10 dB output attenuation, RF on; the frequency in Hz.</summary>
        private static CWSourceSegmentInfo Step(double frequencyHz, double amplitude, CRFSWaveformType type, CRFSPlaybackMode mode)
        {
            CWSourceSegmentInfo step = new CWSourceSegmentInfo();
            step.RFPath = CRFSourceRFIO.RFO;
            step.TargetOpStageAttenuation = 10;
            step.EnableRf = true;
            step.RequestedSourceStep = new TimeStepData
            {
                Frequency = frequencyHz, Amplitude = amplitude, ID = "seq1", WaveformType = type, PlaybackMode = mode,
                PlayCount = 2, SampleRate = 1e6, TriggerSource = CRFSTriggerSource.Ctrl
            };
            return step;
        }

        /// <summary>Loads the source cal tables and puts sequence seq1 in ARB memory: wfmA (4 samples) 3 times, then wfmB (2) twice.</summary>
        private static void LoadSequence(HardwareManager hardwareManager)
        {
            Get<SigGenService>(hardwareManager, "SigGenService").ReloadCalibrationDataFromDatabase();
            SigGenFeldsparArbManager arb = Get<SigGenFeldsparArbManager>(hardwareManager, "SigGenFeldsparArbManager");
            MemorySegment a = null, b = null;
            Assert.True(arb.CreateDramMemorySegment(ref a, 4, ArbDataFormat.TwoI_16Q_16Mark, false));
            arb.SetArbMemory(a, 0, new System.ArraySegment<int>(new[] { 100, -100, 200, -200, 300, -300, 400, -400 }));
            arb.RegisterArbWaveform("wfmA", 4, CRFSArbMemoryConfigure.DataType.IQModulation, ArbDataFormat.TwoI_16Q_16Mark, a);
            Assert.True(arb.CreateDramMemorySegment(ref b, 2, ArbDataFormat.TwoI_16Q_16Mark, false));
            arb.RegisterArbWaveform("wfmB", 2, CRFSArbMemoryConfigure.DataType.IQModulation, ArbDataFormat.TwoI_16Q_16Mark, b);
            arb.RegisterSequence("seq1", new List<CRFSArbMemoryConfigure.SequenceRecord>
            {
                new CRFSArbMemoryConfigure.SequenceRecord { ID = "wfmA", Repetitions = 3, Marker1Enabled = true },
                new CRFSArbMemoryConfigure.SequenceRecord { ID = "wfmB", Repetitions = 2 }
            });
        }

        private static SigGenBaseConfig Config(CRFSNextTriggerAction next, int repeatCount, params CWSourceSegmentInfo[] steps)
        {
            SigGenBaseConfig config = new SigGenBaseConfig();
            config.NextTriggerAction = next;
            config.RepeatCount = repeatCount;
            config.SourceSegmentInfoList.AddRange(steps);
            return config;
        }

        [Fact]
        public void AnArbSequencePlaysThroughTheGeneratorProtocolWithItsCalibration()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.SigGen.xml");
            try
            {
                LoadSequence(hardwareManager);
                SigGenArbGenerator generator = Get<SigGenArbGenerator>(hardwareManager, "SigGenArbGenerator");
                Assert.True(generator.ValidHardware);
                SigGenBaseConfig config = Config(CRFSNextTriggerAction.AbortSignal, 0,
                    Step(1e9, -10, CRFSWaveformType.Sequence, CRFSPlaybackMode.RecordCount));
                SigGenBaseResult result = new SigGenBaseResult();
                Assert.Equal(SigGenReturnCode.Success, generator.PreviewSetup(config, result));
                Assert.Equal(SigGenReturnCode.Success, generator.PreConfigure(config, result, null));
                Assert.Equal(SigGenReturnCode.Success, generator.Configure(null));
                Assert.Equal(SigGenReturnCode.Success, generator.SetupTrigger(null));
                Assert.Equal(SigGenReturnCode.Success, generator.ArmTrigger(null));
                Assert.Equal(SigGenReturnCode.Success, generator.VerifyTrigger(null));
                Assert.Equal(SigGenReturnCode.Success, generator.RetrieveResults(null));
                Assert.Equal(SigGenReturnCode.Success, generator.PostConfigure());

                // The sequencer plays wfmA 3 times then wfmB twice and wraps; entry 0 carries the
                // pause mark, and the controller's trigger stops and restarts the ARB.
                Source source = Get<SourceApiWrapper>(hardwareManager, "SourceApiWrapper").SourceApi;
                SequenceList sequences = source.Channels[0].Arb.SequenceList;
                Assert.Equal(new[] { 3, 2 }, sequences.Select(s => s.Repetitions));
                Assert.Equal(new[] { 1, 0 }, sequences.Select(s => s.NextSequence));
                Assert.Equal(1, sequences[0].Marks);
                Assert.Equal(1, source.Signal.Stop.CtrlMark);
                Assert.Equal(1e6, source.Channels[0].SampleRate);
                Assert.Equal(DmaThreadStatus.InNonCSMode, Get<SigGenDmaThread>(hardwareManager, "SigGenDmaThread").ThreadStatus);

                // 1 GHz is 0.165 of the way between the cal frequencies. The ALC reference: -10 dBm
                // plus 10 dB attenuation, 60 mdB attenuator and 83 mdB system flatness above the
                // -40 dBm base is row 40.143 (2000 + 50/dB + 10 at the upper frequency).
                Assert.Equal(4009ul, Latch(hardwareManager, "ALCRefDacLatch"));
                Assert.Equal(103ul, Latch(hardwareManager, "ALCLogOffsetLatch"));
                // AT3 is row 40 (40 + 40) plus a quarter-dB step for the 0.143 dB left over.
                Assert.Equal(81ul, Latch(hardwareManager, "PostModulationAtten3Latch"));
                Assert.Equal(0ul, Latch(hardwareManager, "ALCRFOffLatch"));
                Assert.Equal(702ul, Latch(hardwareManager, "VBLODac"));
                // The RF output route on the RFIO module.
                Assert.Equal(7ul, Latch(hardwareManager, "RfioRfSwitchCtrlLatch"));
                // The step is in Hz: the synthesizer's 1 GHz band (harmonic filter 21, above the
                // 375 MHz low band) and the 10 dB output attenuator (latch 1913 >> 1).
                Assert.Equal(21ul, Latch(hardwareManager, "PLLHarmonicFilter"));
                Assert.Equal(0ul, Latch(hardwareManager, "LowBandSwitch1Latch"));
                Assert.Equal(956ul, Latch(hardwareManager, "OutputAttenLatch"));
                // Neither the service's own look-up at the start (1 GHz, -100 dBm) nor the step's failed.
                Assert.DoesNotContain(HadsErrorBuilder.Instance.Reports, r => r.Contains("Invalid CRFS Cal Tables"));
            }
            finally
            {
                // Stops the interrupt monitor's and the DMA thread without aborting them.
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AListSequenceProgramsOneSequencerSetpointPerStepAndRunsTheControlStream()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.SigGen.xml");
            try
            {
                LoadSequence(hardwareManager);
                SigGenListSeqGenerator generator = Get<SigGenListSeqGenerator>(hardwareManager, "SigGenListSeqGenerator");
                SigGenBaseConfig config = Config(CRFSNextTriggerAction.None, 1,
                    Step(1e9, -10, CRFSWaveformType.Sequence, CRFSPlaybackMode.Exact),
                    Step(2e9, -20, CRFSWaveformType.Sequence, CRFSPlaybackMode.Exact));
                SigGenBaseResult result = new SigGenBaseResult();
                Assert.Equal(SigGenReturnCode.Success, generator.PreConfigure(config, result, null));
                Assert.Equal(SigGenReturnCode.Success, generator.Configure(null));
                Assert.Equal(1ul, Latch(hardwareManager, "SequencerEnable"));
                Assert.Equal(0ul, Latch(hardwareManager, "PrestoHopStartAddress"));
                Assert.Equal(1ul, Latch(hardwareManager, "PrestoHopStopAddress"));
                // The last setpoint written: 2 GHz at -20 dBm (row 30.226, 0.332 of the way up).
                Assert.Equal(3515ul, Latch(hardwareManager, "ALCRefDacLatch"));
                Assert.Equal(SigGenReturnCode.Success, generator.ArmTrigger(null));
                // The DMA thread takes the start request on its own thread; the start call can
                // return on the pulse of an earlier status event, before the thread took it.
                SigGenDmaThread thread = Get<SigGenDmaThread>(hardwareManager, "SigGenDmaThread");
                Assert.True(System.Threading.SpinWait.SpinUntil(() => thread.ThreadStatus == DmaThreadStatus.InCSMode, 5000));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheCalibratorCachesItsResultsLimitsTheAmplitudeByPortAndBacksTheAttenuatorOffForHeadroom()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.SigGen.xml");
            try
            {
                CRFSCalibrator calibrator = Get<CRFSCalibrator>(hardwareManager, "CRFSCalibrator");
                // The source board's header (hardware id 0056...) is found at the start: the
                // calibrator has copied the tables in its flash to the cal files and loaded them.
                Assert.Equal(new[] { "EX,SignalSource,EXSRC0056,SRC00042,A.01.00" },
                    ((Agilent.SAPhysics.AlignData.StringCalFile)Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("Src_SerialNumber")).Indices);
                CWSourceSegmentInfo step = Step(1e9, -10, CRFSWaveformType.Sequence, CRFSPlaybackMode.Exact);
                CRFSCalibrationResult first = calibrator.GetCalibrationResult(step);
                Assert.True(first.IsValid);
                Assert.Equal(4009, first.ALCRefDac);
                Assert.Same(first, calibrator.GetCalibrationResult(Step(1e9, -10, CRFSWaveformType.Sequence, CRFSPlaybackMode.Exact)));

                // Only the RF output (and analog IQ out) reaches 24 dBm; the RFIO ports stop at 9.
                CWSourceSegmentInfo rfio = Step(1e9, 12, CRFSWaveformType.Sequence, CRFSPlaybackMode.Exact);
                rfio.RFPath = CRFSourceRFIO.RFIO1;
                rfio.TargetOpStageAttenuation = 0;
                Assert.Equal(9.0, calibrator.GetCalibrationResult(rfio).CompensatedAmplitude);
                CWSourceSegmentInfo rfo = Step(1e9, 12, CRFSWaveformType.Sequence, CRFSPlaybackMode.Exact);
                rfo.TargetOpStageAttenuation = 0;
                Assert.Equal(12.0, calibrator.GetCalibrationResult(rfo).CompensatedAmplitude);

                // +15 dBm behind 20 dB asks 35.2 dBm of the ALC, over its -3 dBm (30000) limit: the
                // attenuation drops to what leaves 6 dB of headroom, (30000 - 15193) / 1000 - 6 = 8.
                CWSourceSegmentInfo loud = Step(1e9, 15, CRFSWaveformType.Sequence, CRFSPlaybackMode.Exact);
                loud.TargetOpStageAttenuation = 20;
                CRFSCalibrationResult backedOff = calibrator.GetCalibrationResult(loud);
                Assert.True(backedOff.IsValid);
                Assert.Equal(8, loud.ActualOpStageAttenuation);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnArbKeepsPlayingOnlyWhenAskedAsPreviousWhileOneRuns()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.SigGen.xml");
            try
            {
                LoadSequence(hardwareManager);
                SigGenArbGenerator generator = Get<SigGenArbGenerator>(hardwareManager, "SigGenArbGenerator");
                SigGenBaseResult result = new SigGenBaseResult();
                // Idle: there is no previous ARB to keep.
                SigGenBaseConfig asPrevious = Config(CRFSNextTriggerAction.AbortSignal, 0,
                    Step(1e9, -10, CRFSWaveformType.AsPrevious, CRFSPlaybackMode.RecordCount));
                Assert.Equal(SigGenReturnCode.Failure, generator.PreConfigure(asPrevious, result, null));
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Contains("\"AsPrevious\" is not supported"));

                SigGenBaseConfig play = Config(CRFSNextTriggerAction.AbortSignal, 0,
                    Step(1e9, -10, CRFSWaveformType.Sequence, CRFSPlaybackMode.RecordCount));
                generator.PreConfigure(play, result, null);
                generator.Configure(null);
                generator.SetupTrigger(null);
                Assert.Equal(SigGenReturnCode.Success, generator.ArmTrigger(null));

                // While it plays, AsPrevious keeps the sequence and only moves the level: the
                // source is not reset, the trigger not set up again.
                SigGenBaseConfig louder = Config(CRFSNextTriggerAction.AbortSignal, 0,
                    Step(1e9, -5, CRFSWaveformType.AsPrevious, CRFSPlaybackMode.RecordCount));
                Assert.Equal(SigGenReturnCode.Success, generator.PreConfigure(louder, result, null));
                Assert.Equal(SigGenReturnCode.Success, generator.Configure(null));
                Assert.Equal(SigGenReturnCode.Success, generator.ArmTrigger(null));
                Assert.Equal(2, Get<SourceApiWrapper>(hardwareManager, "SourceApiWrapper").SourceApi.Channels[0].Arb.SequenceList.Count);
                Assert.Equal(DmaThreadStatus.InNonCSMode, Get<SigGenDmaThread>(hardwareManager, "SigGenDmaThread").ThreadStatus);
                // 5 dB more at the ALC: row 45.143.
                Assert.Equal(4259ul, Latch(hardwareManager, "ALCRefDacLatch"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheAnalogBusReadScalesTheConverterCountAndTimesOutWithoutTheReadCompleteBit()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.SigGen.xml");
            try
            {
                SigGenDiagnostics diagnostics = Get<SigGenDiagnostics>(hardwareManager, "SigGenDiagnostics");
                // Offset binary over +-10 V: 49152 is +5 V; the +32 V check line divides by 6.1.
                Assert.Equal(5.0, diagnostics.ReadAbusScaled("+5VA", 2));
                Assert.Equal(5.0 * 6.097560975609756, diagnostics.ReadAbusScaled("ABUS_+32CHK", 2), 9);
                Assert.Equal(0x000Ful, Latch(hardwareManager, "SrcAbusConfig"));
                Assert.Equal(1ul, Latch(hardwareManager, "SrcAbusDataStrobe"));
                Assert.Equal(0x80ul, Latch(hardwareManager, "SrcCrfsInterruptClear"));

                hardwareManager.GetLatch("SrcCrfsInterruptRead").Set((byte)0);
                System.Exception timeout = Assert.ThrowsAny<System.Exception>(() => diagnostics.ReadAbusScaled("+5VA", 1, 0));
                Assert.Contains("Timed out while attempting to read ABUS", timeout.Message);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheRfioModuleKeepsOneSideOfItsSwitchWordAndSequencesBothSidesInItsHopRam()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.SigGen.xml");
            try
            {
                RFIOControl rfio = Get<RFIOControl>(hardwareManager, "RFIOControl");
                // The source route (RFIO1, route 1) alone is word 1, which the module takes as 7.
                rfio.SetupSrcRfPathOut(CRFSourceRFIO.CRFSourceRFIO1);
                Assert.Equal(7ul, Latch(hardwareManager, "RfioRfSwitchCtrlLatch"));
                Assert.Equal(CRFSourceRFIO.CRFSourceRFIO1, rfio.CurrentSourcePathOut);
                // The receiver route replaces bits 3..2 only: 3 + (3 << 2).
                rfio.SetupAnaRfPathIn(SignalInput.SignalInput3);
                Assert.Equal(15ul, Latch(hardwareManager, "RfioRfSwitchCtrlLatch"));
                Assert.Equal(SignalInput.SignalInput3, rfio.CurrentReceiverPathIn);
                Assert.Equal(CRFSourceRFIO.CRFSourceRFIO1, rfio.CurrentSourcePathOut);

                // Three hop RAM rows from address 0, both sides enabled; the last row is RFIO2's
                // input with the source on RFIO2: (2 << 2) + 2.
                rfio.SetupRfioSequence(true, new[] { SignalInput.RFInput, SignalInput.SignalInput2, SignalInput.SignalInput4 },
                    true, new[] { CRFSourceRFIO.CRFSourceRFIO1, CRFSourceRFIO.CRFSourceRFIO3, CRFSourceRFIO.CRFSourceRFIO2 });
                Assert.Equal(0xFul, Latch(hardwareManager, "RfioHopRamEnableMaskLatch"));
                Assert.Equal(3ul, Latch(hardwareManager, "RfioHopRamStopAddressLatch"));
                Assert.Equal(2ul, Latch(hardwareManager, "RfioHopRamAddressLatch"));
                Assert.Equal(10ul, Latch(hardwareManager, "RfioHopRamWriteSwitchControlAllLatch"));
                // A direct path write turns the sequencing off again.
                rfio.SetupSrcRfPathOut(CRFSourceRFIO.CRFSourceRFIO2);
                Assert.Equal(0ul, Latch(hardwareManager, "RfioHopRamEnableMaskLatch"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
