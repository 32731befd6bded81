using System;
using System.IO;
using System.Linq;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>
    /// J31: EMC time-domain scans and monitor spectra on the T2 digitizer (the platform of
    /// hardware.T2.xml with its EMC generator block).
    /// </summary>
    public class J31EmcTests
    {
        private const string Td = "SacqT2EMCTimeDomainGenerator";
        private const string Ms = "SacqT2EMCMonitorSpectrumGenerator";
        private const string Rx = "T2Receiver.ReceiverApi.ReceiverApi";

        private static string[] Run(HardwareManager hardwareManager, params string[] steps)
        {
            return steps.Select(step => HadsExample.Program.RunStep(hardwareManager, step)).ToArray();
        }

        private static double[] Trace(SacqEMCTimeDomainResult result, int detector)
        {
            return ((double[])result.Signals[detector].Data.Buffer).Take(32).ToArray();
        }

        [Fact]
        public void EmcScansFromTheStartGiveDetectorTracesAndMeterAndBarReadings()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                SacqT2EMCTimeDomainGenerator td = (SacqT2EMCTimeDomainGenerator)hardwareManager.GetHardware(Td, null);
                AbortHandler abort = new AbortHandler();

                // Without the B40 (or DP2) option the generators offer no DIF40 path, so there are
                // no sample rate limits to set the receiver up with.
                Assert.Equal(new[] { "done", "True" }, Run(hardwareManager, "@emcTdResult.SetDataBufferSize(@emcTdConfig)", Td + ".EarlyConfigure(@emcTdConfig,@emcTdResult)"));
                Assert.Throws<Exception>(() => td.LateConfigure(abort));

                // The host's part: the product with the B40 option; the generators register again.
                PathModelOptions.Instance.Build(TestHost.Dir, "Example", "Example", new[] { "B40" }, "EX0000001");
                td.Init();
                hardwareManager.GetHardware(Ms, null).Init();

                // Time domain: the receiver's channel 0 holds the detector words of the data file
                // (four detectors interleaved, 32 samples each).
                string words = string.Join(";", File.ReadAllLines(Path.Combine(TestHost.Dir, "data", "t2-emc-detectors.txt")));
                Assert.Equal(new[] { "done", "True", "True", "True", "sacqReturnOK", "done", "sacqReturnOK", "done", "sacqReturnOK" },
                    Run(hardwareManager, Rx + ".Channels[0].Put(" + words + ")", Td + ".SupportedAcquisition(@emcTdConfig)",
                        Td + ".EarlyConfigure(@emcTdConfig,@emcTdResult)", Td + ".LateConfigure(@abort)", Td + ".SetupTrigger(@abort)",
                        Rx + ".RaiseEvent(TriggerArmedA)", Td + ".ArmTrigger(@abort)", Rx + ".RaiseEvent(TriggerA)", Td + ".VerifyTrigger(@abort)"));
                // The measurement hands in its RF compensation per bin (-2 dB).
                ((SacqEMCTimeDomainConfig)td.CurrentConfig).RFCompensationGetter = (rf, ifc) => Enumerable.Repeat(-2.0, 32).ToArray();
                Assert.Equal(new[] { "True", "True", "True" }, Run(hardwareManager, Td + ".AutoRetrieval(@abort)", Td + ".PostAcquire()", Td + ".DoneWithHw()"));

                SacqEMCTimeDomainResult tdResult = (SacqEMCTimeDomainResult)td.CurrentResult;
                double floor = -174 + 10 * Math.Log10(120e3);
                double[] peak = Trace(tdResult, 0), average = Trace(tdResult, 1), rms = Trace(tdResult, 2), sample = Trace(tdResult, 3);
                // Each frame's halves are swapped (raw sample 4 is bin 20); a word w is 10 log(w^2) + 10 dB.
                Assert.Equal(68.0, peak[20], 9);
                Assert.Equal(28.0, peak[0], 9);
                Assert.Equal(10 * Math.Log10(300.0 * 300.0) + 8, average[20], 9);
                Assert.Equal(48.0, average[3], 9);
                // The bin after a peak sits at the half-bin edge of the parabola: 5 dB lower, pulled back to 85 %.
                Assert.Equal(23.75, peak[21], 9);
                // A zero word is the noise floor of the RBW, and nothing ends below it.
                Assert.Equal(floor, rms[5], 9);
                Assert.Equal(floor, rms[21], 9);
                Assert.All(sample, v => Assert.Equal(28.0, v, 9));
                Assert.Equal(32, tdResult.AcquiredPoints);
                // 32 bins of 60 kHz (120 kHz RBW, 2 bins a RBW).
                Assert.Equal(1 / 1.92e6, tdResult.ActualSamplePeriod, 15);
                Assert.Equal(Agilent.CommonBaseband.HWControl.EMC.EMCState.SweepCompleted, ((T2Receiver)hardwareManager.GetHardware("T2Receiver", null)).ReceiverApi.ReceiverApi.EMC.EMCCurrentState);

                // Monitor spectrum: the receiver's EMC part holds its meter and bar readings.
                Assert.Equal(new[] { "done", "done", "done", "True", "True", "sacqReturnOK", "done", "sacqReturnOK", "done", "sacqReturnOK", "True" },
                    Run(hardwareManager, Rx + ".PutEMCMeterReadings(10;20;30;40)", Rx + ".PutEMCBarReadings(11;21;31;41)",
                        "@emcMsResult.SetDataBufferSize(@emcMsConfig)", Ms + ".EarlyConfigure(@emcMsConfig,@emcMsResult)", Ms + ".LateConfigure(@abort)",
                        Ms + ".SetupTrigger(@abort)", Rx + ".RaiseEvent(TriggerArmedA)", Ms + ".ArmTrigger(@abort)", Rx + ".RaiseEvent(TriggerA)",
                        Ms + ".VerifyTrigger(@abort)", Ms + ".AutoRetrieval(@abort)"));
                SacqEMCMonitorSpectrumResult msResult = (SacqEMCMonitorSpectrumResult)((SacqT2EMCMonitorSpectrumGenerator)hardwareManager.GetHardware(Ms, null)).CurrentResult;
                // Two detectors shown: the readings beyond are trimmed to the minimum.
                Assert.Equal(new[] { 10.0, 20.0, double.MinValue, double.MinValue }, msResult.MeterReadings);
                Assert.Equal(new[] { 11.0, 21.0, double.MinValue, double.MinValue }, msResult.BarReadings);
                Assert.True(msResult.MeterUpdated);

                // The next dwell: no new meter readings (kept, not updated); the EMI average bar is
                // the mean voltage of its last readings (21 and 41 dB), the peak bar is as read.
                Assert.Equal(new[] { "done", "True", "True", "done", "done", "sacqReturnOK", "True", "True" },
                    Run(hardwareManager, Rx + ".PutEMCBarReadings(15;41;31;41)", Ms + ".NextConfigureBeforeSignalPathSetup(@emcMsConfig,1)",
                        Ms + ".NextConfigure(@emcMsConfig,@emcMsResult,1)", Rx + ".RaiseEvent(TriggerArmedA)", Rx + ".RaiseEvent(TriggerA)", Ms + ".VerifyNextTrigger(@abort,1)",
                        Ms + ".AutoRetrieval(@abort)", Ms + ".DoneWithHw()"));
                Assert.False(msResult.MeterUpdated);
                Assert.Equal(new[] { 10.0, 20.0 }, msResult.MeterReadings.Take(2));
                Assert.Equal(15.0, msResult.BarReadings[0], 9);
                Assert.Equal(20 * Math.Log10((Math.Pow(10, 21 / 20.0) + Math.Pow(10, 41 / 20.0)) / 2), msResult.BarReadings[1], 9);
                Assert.Equal(Agilent.CommonBaseband.HWControl.EMC.EMCState.START, ((T2Receiver)hardwareManager.GetHardware("T2Receiver", null)).ReceiverApi.ReceiverApi.EMC.EMCCurrentState);
            }
            finally
            {
                PathModelOptions.Instance.Build(TestHost.Dir, "Example", "Example", new string[0], "EX0000001");
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
