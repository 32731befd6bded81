using System;
using System.Linq;
using System.Threading.Tasks;
using Agilent.Physics;
using HADS;
using Xunit;
using static HadsTests.TestHost;

namespace HadsTests
{
    /// <summary>
    /// A list sequence on the T2 digitizer (hardware.T2.xml): three steps (@lsConfig), each one
    /// power accumulation of 4 points, the powers in the receiver's channel 0 memory from
    /// data/t2-listseq-power.txt. The board's end is played by the steps: it reports trigger B
    /// armed and runs the control stream the receiver set-up built.
    /// </summary>
    public class ListSeqTests
    {
        private const string G = "SacqT2ListSeqGenerator";
        private const string Rx = "T2ReceiverApiWrapper.ReceiverApi";

        /// <summary>The host's part up to the armed sequence: flatness sets of the steps, the receiver's accumulation scale, configure, trigger, power data, arm.</summary>
        private static string[] Prepare(HardwareManager hardwareManager)
        {
            return Run(hardwareManager, "@lsResult.SetDataBufferSize(@lsConfig)", "FeldsparT2FlatnessSetCompensator.StoreSet(0)",
                "FeldsparT2FlatnessSetCompensator.StoreSet(1)", "FeldsparT2FlatnessSetCompensator.StoreSet(2)",
                Rx + ".Channels[0].AccumulationScaleFactor=1e-6", G + ".EarlyConfigure(@lsConfig,@lsResult)", G + ".LateConfigure(@abort)",
                G + ".SetupTrigger(@abort)", Rx + ".Channels[0].Put(<data/t2-listseq-power.txt)", Rx + ".RaiseEvent(TriggerArmedB)",
                G + ".ArmTrigger(@abort)");
        }

        [Fact]
        public void AListSequenceFromTheStartCallsBackEachStepAndGivesItsPowers()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                lock (HadsExample.Callbacks.Calls)
                    HadsExample.Callbacks.Calls.Clear();
                Assert.Equal(new[] { "done", "done", "done", "done", "1E-06", "True", "True", "sacqReturnOK", "done", "done", "sacqReturnOK" }, Prepare(hardwareManager));
                // The set-up kept the user register writes in the control stream: the sequence has not run.
                Assert.Equal(new[] { "0", "0" }, Run(hardwareManager, Rx + ".ReadUserRegister(0)", Rx + ".ReadUserRegister(1)"));
                Assert.Equal(new[] { "done", "sacqReturnOK", "True", "True", "True" }, Run(hardwareManager, Rx + ".RunControlStream()",
                    G + ".VerifyTrigger(@abort)", G + ".AutoRetrieval(@abort)", G + ".PostAcquire()", G + ".DoneWithHw()"));
                Assert.Equal(new[] { "SequencePrepared", "AcquisitionComplete(0)", "DataAvailable(2,0)", "AcquisitionComplete(1)", "DataAvailable(2,1)",
                    "AcquisitionComplete(2)", "DataAvailable(2,2)" }, HadsExample.Callbacks.Calls);
                // The board's last writes: 3 steps done, sequence complete (30).
                Assert.Equal(new[] { "3", "30" }, Run(hardwareManager, Rx + ".ReadUserRegister(0)", Rx + ".ReadUserRegister(1)"));

                // dBm = 10 log10(mean accumulation x scale) + 10 + 20 log10(0.1 receiver gain), the
                // scale 1e-6 times 10^(-attenuation/20): 1e6 at 0 dB, 1e9 at 20 dB, 1e5 at 40 dB.
                Assert.Equal("[-10, 10, -40]", HadsExample.Program.RunStep(hardwareManager, "@lsResult.Signal.DefaultData"));
                Assert.Equal(new[] { "1E-07", "0.1", "False" }, Run(hardwareManager, "@lsResult.Acquisitions[1].PwrAccResults[0].ScaleFactor",
                    "@lsResult.Acquisitions[1].ActualGainCompensation", "@lsResult.ADCOverRange"));
                // The DIF10 path: 1.25 x the 1 MHz RBW, the narrowband ADC, capture filter memory.
                Assert.Equal("1250000", HadsExample.Program.RunStep(hardwareManager, "@lsConfig.Acquisitions[0].SampleRate"));
                Assert.Equal(0ul, hardwareManager.GetLatch("T2AdcSelect").Value);
                Assert.Equal(1ul, hardwareManager.GetLatch("T2CaptureMemorySelect").Value);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public async Task StepsNeedTheirRecoveryAndTheHardwareStepAndTheNoiseSourceSkipsTheAttenuation()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                // A step recovering less than the synthesizer's 5 ms gate recovery is refused.
                Run(hardwareManager, "@lsConfig.Acquisitions[0].AcquisitionRecovery=1e-3");
                Assert.Equal("False", Prepare(hardwareManager)[6]);
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Contains("less than the minimum acquisition recovery time 0.005"));
                Run(hardwareManager, G + ".DoneWithHw()", "@lsConfig.Acquisitions[0].AcquisitionRecovery=6e-3");

                // With the noise source measured, no attenuation scales the powers. The generator
                // waits for the hardware's steps until the board runs the stream.
                Run(hardwareManager, G + ".m_SourceSelectSpectrum.Source=NOISE");
                Assert.Equal("True", Prepare(hardwareManager)[6]);
                Task<string> verify = Task.Run(() => HadsExample.Program.RunStep(hardwareManager, G + ".VerifyTrigger(@abort)"));
                Assert.NotSame(verify, await Task.WhenAny(verify, Task.Delay(300)));
                HadsExample.Program.RunStep(hardwareManager, Rx + ".RunControlStream()");
                Assert.Same(verify, await Task.WhenAny(verify, Task.Delay(10000)));
                Assert.Equal("sacqReturnOK", await verify);
                Assert.Equal(new[] { "True", "True" }, Run(hardwareManager, G + ".AutoRetrieval(@abort)", G + ".DoneWithHw()"));
                Assert.Equal("[-10, 20, -20]", HadsExample.Program.RunStep(hardwareManager, "@lsResult.Signal.DefaultData"));

                // A hardware step counter beyond the sequence is a failure, not an index.
                Run(hardwareManager, Rx + ".WriteUserRegister(0,4)");
                Assert.Equal("sacqReturnFAILURE", HadsExample.Program.RunStep(hardwareManager, G + ".VerifyTrigger(@abort)"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
