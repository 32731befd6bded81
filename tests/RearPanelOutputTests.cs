/*
 * Sets up the rear-panel analog demodulation, audio, video-out and digital-bus controls in the
 * simulated host and checks the DIF and T2 latch values they write. Each test gets its controls by
 * name from a freshly started host, drives them, and reads the latches back against values worked
 * out from the gain, offset and bandwidth formulas in the comments. Written detects whether a
 * latch was written at all, so tests call it once to clear the pending state before the action
 * they check. The last test changes the FIFO-full latch and sets it back in its finally block.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AnalogDemod;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>Rear-panel analog demodulation, audio, video and digital-bus outputs.</summary>
    public class RearPanelOutputTests
    {
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        private static T Get<T>(HardwareManager hardwareManager, string name) where T : LogicalMeasHW
        {
            // The cast throws InvalidCastException if the named hardware is of another type.
            return (T)hardwareManager.GetHardware(name, null);
        }

        /// <summary>True when the latch was written since the last call (waits for nothing).</summary>
        private static bool Written(string name)
        {
            ulong wait = 0;
            // The latch is read through the HwMgr instance rather than the manager the tests hold,
            // and a zero wait means the check does not block.
            return HwMgr.HardwareManager.Instance.GetLatch(name).Ctrl(Agilent.Physics.Logging.SrqnCmdCodes.Read_Wait_Pending_LastShot, ref wait) == 0;
        }

        [Fact]
        public void FmDemodulationWithAudioVideoOutAndTheDigitalBusDriveTheirOutputs()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ToronadoAnalogDemodControl demod = Get<ToronadoAnalogDemodControl>(hardwareManager, "ToronadoAnalogDemodControl");
                demod.AnalogDemodType = DemodType.FM;
                demod.IfBW = 100e3;
                demod.LPF = (LPF)15000;
                demod.DeEmphasisEnable = true;
                demod.DeEmphasis = 75e-6;
                demod.StartDemod();
                Assert.True(demod.GetDemodStatus());
                // De-emphasis: the frequency detector bandwidth is log2(15 MHz / (pi x 15 kHz)) - 1,
                // the carrier is tracked and the reconstructed IF DAC runs from the demodulator.
                Assert.Equal(7ul, Latch(hardwareManager, "DifFreqOffFreqDetBw"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifFreqOffCarrTrack"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifDacSelDacSource"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifHoldSuppress"));
                // Audio enable is a separate control from the demodulator and writes its own
                // latch.
                Get<ToronadoAudioControl>(hardwareManager, "DIFAudioControl").AudioEnable = true;
                Assert.Equal(1ul, Latch(hardwareManager, "DifAudioAudioEnable"));

                // Linear video out at 1 dB/div, reference 0 dBm: offset 1 = (192.659 - 1) / 0.005879492
                // counts, pre-VBW gain 2^4, reconstructed IF gain 55 (written inverted on the T2 digital IF:
                // 255 - 55) and enabled.
                ToronadoVideoOut video = Get<ToronadoVideoOut>(hardwareManager, "ToronadoVideoOut");
                video.SetVideoOut(AnalogOutType.Interpolated, ScaleType.Linear, 1, 0, 0, 10, false);
                // The calculation is 192.659 - 1 = 191.659, and 191.659 / 0.005879492 = 32597.88,
                // which is written as 32597, so the fraction is dropped.
                Assert.Equal(32597ul, Latch(hardwareManager, "DifSelPreVbwPreVbwOffset1"));
                Assert.Equal(4ul, Latch(hardwareManager, "DifSelPreVbwPreVbwGain1"));
                // The recon gain is written inverted: 255 - 55 = 200.
                Assert.Equal(200ul, Latch(hardwareManager, "DifAudioReconGain"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifAudioReconEnable"));
                // Hold sets the DAC output hold; CleanVideoOut afterwards turns the reconstructed
                // IF output off.
                video.HoldVideoOut();
                Assert.Equal(1ul, Latch(hardwareManager, "DifDacOutputHold"));
                video.CleanVideoOut();
                Assert.Equal(0ul, Latch(hardwareManager, "DifAudioReconEnable"));

                // The Toronado bus forwards ADC 1 data when enabled; the T2 bus resets its full
                // messenger FIFO.
                DigitalBusOut bus = Get<DigitalBusOut>(hardwareManager, "DigitalBusOut");
                bus.Enabled = true;
                Assert.True(bus.Enabled);
                Assert.Equal(1ul, Latch(hardwareManager, "DifDigitalBusOutEnable"));
                Assert.Equal(3ul, Latch(hardwareManager, "DifDigitalBusOutSource"));
                DigitalBusOut t2Bus = Get<DigitalBusOut>(hardwareManager, "T2DigitalBusOut");
                t2Bus.Enabled = true;
                Assert.Equal(1ul, Latch(hardwareManager, "T2DigitalBusOutSelect"));
                // This first call only clears any earlier write, so the assertion after the reset
                // sees the reset's own write.
                Written("T2DigitalBusMessengerFifoReset");
                t2Bus.ResetMessengerFIFO();
                // The reset is written here because the bus is enabled and the FIFO-full latch
                // reads non-zero after host start.
                Assert.True(Written("T2DigitalBusMessengerFifoReset"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void SublogVideoUsesTheAnalogLogGainAndTheDoubleScalingTypesForceTheirScale()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ToronadoVideoOut video = Get<ToronadoVideoOut>(hardwareManager, "ToronadoVideoOut");
                // Sublog log video (not interpolated): no offset, distiller 2, gain 1.1 V/dB, so
                // 403.16 x (1.1 - 1.067) + 0.5 rounds to 13, inverted on the T2 digital IF: 255 - 13.
                video.SetVideoOut(AnalogOutType.LogVideo, ScaleType.Sublog, 10, 0, 0, 10, false);
                // Log video has no offset, so the offset latch reads 0, and the pre-VBW gain is 0.
                Assert.Equal(0ul, Latch(hardwareManager, "DifSelPreVbwPreVbwOffset1"));
                Assert.Equal(2ul, Latch(hardwareManager, "DifBvwCtlSelDist1"));
                Assert.Equal(0ul, Latch(hardwareManager, "DifSelPreVbwPreVbwGain1"));
                Assert.Equal(242ul, Latch(hardwareManager, "DifAudioReconGain"));

                // Double scaling non-interpolated is sublog whatever the caller asks: zero reference
                // 0.828, so the offset is (192.659 - 0.828) / 0.005879492.
                video.SetVideoOut(AnalogOutType.DoubleScalingNonInterpolated, ScaleType.Linear, 1, 0, 0, 10, false);
                // The calculation is 191.831 / 0.005879492 = 32627.14, written as 32627; distiller
                // 2 shows the sublog path, the same as in the first case.
                Assert.Equal(32627ul, Latch(hardwareManager, "DifSelPreVbwPreVbwOffset1"));
                Assert.Equal(2ul, Latch(hardwareManager, "DifBvwCtlSelDist1"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AStoppedDemodulatorIgnoresUpdatesAndStoppingSilencesTheAudio()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ToronadoAnalogDemodControl demod = Get<ToronadoAnalogDemodControl>(hardwareManager, "ToronadoAnalogDemodControl");
                ToronadoAudioControl audio = Get<ToronadoAudioControl>(hardwareManager, "DIFAudioControl");
                demod.AnalogDemodType = DemodType.AM;
                demod.StartDemod();
                audio.AudioEnable = true;
                // StopDemod also turns off the audio that was enabled through the audio control,
                // stops carrier tracking and holds the DAC output.
                demod.StopDemod();
                Assert.False(demod.GetDemodStatus());
                Assert.Equal(0ul, Latch(hardwareManager, "DifAudioAudioEnable"));
                Assert.Equal(0ul, Latch(hardwareManager, "DifFreqOffCarrTrack"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifDacOutputHold"));

                // This clears pending writes so that only the updates below are detected.
                Written("DifSelPreVbwPreVbwOffset1");
                demod.UpdateDemodGain();
                demod.UpdateDemodDecimation();
                // Neither update writes the offset once the demodulator is stopped.
                Assert.False(Written("DifSelPreVbwPreVbwOffset1"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnAmDemodWhoseGainLeavesANegativeOffsetWritesItInTwosComplement()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // (0 - (40 - 47.142) - 0 - 9.542) / 0.005879492 = -408 counts.
                ToronadoAnalogDemodControl demod = Get<ToronadoAnalogDemodControl>(hardwareManager, "ToronadoAnalogDemodControl");
                demod.AnalogDemodType = DemodType.AM;
                demod.UserGain = 40;
                demod.StartDemod();
                // (7.142 - 9.542) / 0.005879492 = -408.2, written as -408. The cast compares the
                // low 32 bits: 2^32 - 408 = 4294966888.
                Assert.Equal(unchecked((uint)-408), (uint)Latch(hardwareManager, "DifSelPreVbwPreVbwOffset1"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnFmDemodWithDeEmphasisAndAFullLowpassLeavesTheDetectorBandwidthAtZero()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // log2(15 MHz / (pi x 5 MHz)) - 1 is below 0, so the widest setting.
                ToronadoAnalogDemodControl demod = Get<ToronadoAnalogDemodControl>(hardwareManager, "ToronadoAnalogDemodControl");
                demod.AnalogDemodType = DemodType.FM;
                demod.LPF = LPF.Full;
                demod.DeEmphasisEnable = true;
                demod.DeEmphasis = 75e-6;
                demod.StartDemod();
                // 15e6 / (pi x 5e6) = 0.955; log2 of that is -0.066, minus 1 gives -1.07, which is
                // held at 0.
                Assert.Equal(0ul, Latch(hardwareManager, "DifFreqOffFreqDetBw"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheT2MessengerFifoIsResetOnlyWhenEnabledAndFullAndDisablingMutesTheBuses()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                DigitalBusOut t2Bus = Get<DigitalBusOut>(hardwareManager, "T2DigitalBusOut");
                Written("T2DigitalBusMessengerFifoReset");
                // The bus is not enabled yet, so no reset is written.
                t2Bus.ResetMessengerFIFO();
                Assert.False(Written("T2DigitalBusMessengerFifoReset"));

                t2Bus.Enabled = true;
                // The bus is enabled but the full latch is set to 0, so still no reset is written.
                hardwareManager.GetLatch("T2DigitalBusMessengerFifoFull").Set(0);
                Written("T2DigitalBusMessengerFifoReset");
                t2Bus.ResetMessengerFIFO();
                Assert.False(Written("T2DigitalBusMessengerFifoReset"));

                // Disabling clears the T2 select latch. The Toronado bus, once disabled, gets
                // enable 0 and source 5, unlike the source 3 it gets when enabled.
                t2Bus.Enabled = false;
                Assert.False(t2Bus.Enabled);
                Assert.Equal(0ul, Latch(hardwareManager, "T2DigitalBusOutSelect"));
                DigitalBusOut bus = Get<DigitalBusOut>(hardwareManager, "DigitalBusOut");
                bus.Enabled = true;
                bus.Enabled = false;
                Assert.Equal(0ul, Latch(hardwareManager, "DifDigitalBusOutEnable"));
                Assert.Equal(5ul, Latch(hardwareManager, "DifDigitalBusOutSource"));
            }
            finally
            {
                // The full latch is set back to 1, the value under which an enabled bus's reset is
                // written.
                hardwareManager.GetLatch("T2DigitalBusMessengerFifoFull").Set(1);
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
