/*
 * Drives the IF route and the two mixer NCOs of a started hardware manager, through script steps
 * and direct calls, and checks the latches and NCO frequencies that result. Each test that starts
 * the manager shuts it down in a finally block, so a failed assertion still releases the hardware.
 * An NCO word counts phase steps of 2.4 GHz / 2^32, rounded to the nearer step. The channel 1
 * offset holds that count, the phase increment eight times it and the channel 7 offset seven times
 * it, each kept to 32 bits.
 */
using System;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Route the IF path and tune the digital NCO.</summary>
    public class IFRouteTests
    {
        /// <summary>
        /// Reads a latch's current value; GetLatch throws for an unknown name, so a misspelled
        /// latch fails the test rather than reading 0.
        /// </summary>
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        [Fact]
        public void TheWidebandIFPathSetsTheDspOutputTheMixerNcosAndTheIFMux()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Aif255NCOControl low = (Aif255NCOControl)hardwareManager.GetHardware("Aif255LowMixerNCOControl", null);
                Aif255NCOControl high = (Aif255NCOControl)hardwareManager.GetHardware("Aif255HighMixerNCOControl", null);
                // The start's @ifPath (first IFs 100 and 250 MHz) in single IF with 6 dB IF gain;
                // the IF mode reads back what was written.
                Assert.Equal(new[] { "0", "done", "IfInputToSignalPath", "6" }, TestHost.Run(hardwareManager, "WideBandAifSignalRoute.IfSignalRoute",
                    "WideBandAifSignalRoute.SetupIFSignalPath(@ifPath,@aifSingle)", "WideBandAifSignalRoute.IfSignalRoute", "WideBandAifSignalRoute.IFGainAdjust"));
                Assert.Equal(0ul, Latch(hardwareManager, "Aif255RxDspControl"));
                // 100 MHz is 178956970.67 phase steps of 2.4 GHz / 2^32; the nearer step wins.
                Assert.Equal(178956971ul, Latch(hardwareManager, "Aif255LowMixerNcoChannel1Offset"));
                // 8 × 178956971 = 1431655768 stays under 2^32, so nothing wraps for this
                // frequency.
                Assert.Equal(8ul * 178956971, Latch(hardwareManager, "Aif255LowMixerNcoPhaseIncrement"));
                Assert.Equal(7ul * 178956971, Latch(hardwareManager, "Aif255LowMixerNcoChannel7Offset"));
                Assert.Equal((ulong)Aif255IfSignalRoutes.IfInputToSignalPath, Latch(hardwareManager, "Aif255SignalPathModeWrite"));

                // Dual IF (@aifDual: 1 us sample period, 160 MHz IF bandwidth) takes the second IF;
                // the mixers sit 205 bins / (1024 * sample period) either side of it.
                TestHost.Run(hardwareManager, "WideBandAifSignalRoute.SetupIFSignalPath(@ifPath,@aifDual)");
                // 205 / 1.024e-3 s = 200195.3125 Hz, which puts the low NCO at 249799804.6875 Hz
                // and the high one at 250200195.3125 Hz.
                double delta = 205 / (512.0 * 1e-6 * 2);
                Assert.Equal(4ul, Latch(hardwareManager, "Aif255RxDspControl"));
                Assert.Equal(250e6 - delta, low.CurrentFrequency);
                Assert.Equal(250e6 + delta, high.CurrentFrequency);
                Assert.Equal(high.ActualCurrentFrequency - 250e6, high.DeltaFrequency);
                Assert.Equal(410.0, low.ReferenceBin);
                // PredictFrequency reproduces, to six decimals, the rounded frequency the NCO
                // actually took.
                Assert.Equal(low.PredictFrequency(250e6 - delta), low.ActualCurrentFrequency, 6);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void NcoPhaseWordsWrapAt32BitsAndAnUnchangedFrequencyIsNotRewritten()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Aif255NCOControl nco = (Aif255NCOControl)hardwareManager.GetHardware("Aif255HighMixerNCOControl", null);
                // 322.5 MHz: 577136230 steps; 8 and 7 times that pass 2^32 and wrap.
                Assert.True(nco.SetFrequency(322.5e6));
                Assert.Equal(577136230ul, Latch(hardwareManager, "Aif255HighMixerNcoChannel1Offset"));
                // 8 × 577136230 = 4617089840; less 2^32, that leaves 322122544.
                Assert.Equal((8ul * 577136230) % (1ul << 32), Latch(hardwareManager, "Aif255HighMixerNcoPhaseIncrement"));
                Assert.Equal((7ul * 577136230) % (1ul << 32), Latch(hardwareManager, "Aif255HighMixerNcoChannel7Offset"));
                // 322.5 MHz is 577136230.4 steps, rounded down, so the NCO runs about 0.22 Hz
                // below the request.
                Assert.Equal(577136230 * 2.4e9 / Math.Pow(2, 32), nco.ActualCurrentFrequency);

                // The load latch is cleared before the same frequency is asked for again: the call
                // still succeeds, and the latch staying 0 shows the unchanged word was not written
                // again.
                hardwareManager.GetLatch("Aif255HighMixerNcoLoad").Set((byte)0);
                Assert.True(nco.SetFrequency(322.5e6));
                Assert.Equal(0ul, Latch(hardwareManager, "Aif255HighMixerNcoLoad"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnNcoWithoutItsLatchesRefusesANewFrequency()
        {
            // Built from XML that gives only a name, the NCO has no latches to write, so
            // SetFrequency fails and the frequency stays 0.
            Aif255NCOControl nco = (Aif255NCOControl)TestHost.Construct(
                "<Hardware><Aif255NCOControl><Name>Nco</Name></Aif255NCOControl></Hardware>")[0];
            nco.Init();
            Assert.False(nco.SetFrequency(10e6));
            Assert.Equal(0.0, nco.CurrentFrequency);
        }
    }
}
