using System;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>
    /// J31 (and J29 on the T2 digitizer): the amplitude probability distribution (APD) and the IQ
    /// capture of the T2 IQ generators, started with the T2 platform (hardware.T2.xml).
    /// </summary>
    public class J31ApdTests
    {
        private const string Rx = "T2ReceiverApiWrapper.ReceiverApi";

        private static string[] Run(HardwareManager hardwareManager, params string[] steps)
        {
            return steps.Select(step => HadsExample.Program.RunStep(hardwareManager, step)).ToArray();
        }

        /// <summary>The acquisition protocol from EarlyConfigure to PostAcquire, the board raising its trigger events and giving the channel's words from a data file.</summary>
        private static string[] Acquire(HardwareManager hardwareManager, string generator, string config, string result, string dataFile)
        {
            return Run(hardwareManager, generator + ".EarlyConfigure(" + config + "," + result + ")", generator + ".LateConfigure(@abort)",
                generator + ".PreAlign(@abort)", generator + ".SetupTrigger(@abort)", Rx + ".RaiseEvent(TriggerArmedA)",
                generator + ".ArmTrigger(@abort)", Rx + ".RaiseEvent(TriggerA)", generator + ".VerifyTrigger(@abort)",
                Rx + ".Channels[0].Put(<" + dataFile + ")", generator + ".AutoRetrieval(@abort)", generator + ".PostAcquire()");
        }

        [Fact]
        public void AnIQCaptureAndAnApdFromTheT2StartGiveTheReceiverWordsAndTheHistogram()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                // IQ: 16 pairs of the data file's tone, each word times the receiver's gain
                // compensation (0.1 at 0 dB front end gain); 1 MHz Gaussian at 15 MS/s. The DIF40
                // fractional trigger's pulse stretcher counted 150: (150 - 100) / 100 ADC clocks
                // of 10 ns earlier.
                Assert.Equal(new[] { "True", "done" }, Run(hardwareManager, "SacqT2IQGenerator.SupportedAcquisition(@t2IqConfig)", "@t2IqResult.SetDataBufferSize(@t2IqConfig)"));
                string[] ok = { "True", "True", "True", "sacqReturnOK", "done", "sacqReturnOK", "done", "sacqReturnOK", "done", "True", "True" };
                Assert.Equal(ok, Acquire(hardwareManager, "SacqT2IQGenerator", "@t2IqConfig", "@t2IqResult", "data/t2-iq.txt"));
                Assert.Equal("True", HadsExample.Program.RunStep(hardwareManager, "SacqT2IQGenerator.DoneWithHw()"));
                string[] iq = Run(hardwareManager, "@t2IqResult.Signal.Data.Buffer", "@t2IqResult.AcquiredPoints",
                    "@t2IqResult.ActualSamplePeriod", "@t2IqResult.TriggerInterpTimeInSecs");
                Assert.StartsWith("[104857.6, 0, 74145.5, 74145.5, 0, 104857.6, -74145.5, 74145.5, -104857.6, 0, ", iq[0]);
                Assert.Equal(32, iq[0].Split(',').Length);
                Assert.Equal(new[] { "16", "6.666666666666667E-08", "-5E-09" }, iq.Skip(1).ToArray());

                // APD at -4 dB: 6 dB above the receiver's scale (20 log10(0.1 / 0.316228) dB),
                // 2^18 offset counts per 6.02 dB, negated and truncated: -261247 on the Feldspar
                // output offset. 10 MS/s for 1 ms: one block of 10000 samples into the histogram,
                // the magnitude shifted by the 16 ADC bits and the 2 asked for.
                Assert.Equal("True", HadsExample.Program.RunStep(hardwareManager, "SacqT2ApdGenerator.SupportedAcquisition(@apdConfig)"));
                Assert.Equal(ok, Acquire(hardwareManager, "SacqT2ApdGenerator", "@apdConfig", "@apdResult", "data/t2-apd-histogram.txt"));
                Receiver receiver = ((ReceiverApiWrapper)hardwareManager.GetHardware("T2ReceiverApiWrapper", null)).ReceiverApi;
                Assert.Equal(-261247, receiver.APD.FeldsparOffsetOutA);
                Assert.Equal(-261247, receiver.Feldspar.OffsetOutA.I);
                Assert.True(receiver.APD.ApdRunning);
                Assert.Equal(2, receiver.APD.IShift);
                Assert.Equal(18, receiver.RxFpga.Meas0.IShift);
                Assert.Equal(AccumulationModes.Histogram, receiver.Channels[0].Accumulation.Mode);
                Assert.Equal(ReceiverChannel.DataTypes.STRENGTH_PHASE, receiver.Channels[0].OutputDataType);
                Assert.Equal(10000, receiver.Channels[0].BlockSize);
                Assert.Equal(1, receiver.Channels[0].BlocksPerCapture);
                Assert.Equal(1e7, receiver.Channels[0].SampleRate);
                string[] apd = Run(hardwareManager, "@apdResult.HistogramSignal.Data.Buffer", "@apdResult.ActualSamplePeriod",
                    "@apdResult.ReceiverGainCompensation", "@apdConfig.Offset");
                Assert.StartsWith("[100, 400, 1500, 3000, 3000, 1500, 400, 100, 0, 0, ", apd[0]);
                Assert.Equal(2048, apd[0].Split(',').Length);
                Assert.Equal(new[] { "1E-07", "0.1", "-261247" }, apd.Skip(1).ToArray());

                // Done with the hardware: the APD is stopped and its offset and shift cleared.
                Assert.Equal("True", HadsExample.Program.RunStep(hardwareManager, "SacqT2ApdGenerator.DoneWithHw()"));
                Assert.False(receiver.APD.ApdRunning);
                Assert.Equal(0, receiver.Feldspar.OffsetOutA.I);
                Assert.Equal(16, receiver.RxFpga.Meas0.IShift);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
