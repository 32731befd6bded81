using System;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;
using static HadsTests.TestHost;

namespace HadsTests
{
    /// <summary>
    /// The amplitude probability distribution (APD) and the IQ
    /// capture of the T2 IQ generators, started with the T2 platform (hardware.T2.xml).
    /// </summary>
    public class ApdTests
    {
        private const string Rx = "T2ReceiverApiWrapper.ReceiverApi";

        /// <summary>The acquisition protocol from EarlyConfigure to PostAcquire, the board raising its trigger events and giving the channel's words from a data file.</summary>
        private static string[] Acquire(HardwareManager hardwareManager, string generator, string config, string result, string dataFile)
        {
            return Run(hardwareManager, generator + ".EarlyConfigure(" + config + "," + result + ")", generator + ".LateConfigure(@abort)",
                generator + ".PreAlign(@abort)", generator + ".SetupTrigger(@abort)", Rx + ".RaiseEvent(TriggerArmedA)",
                generator + ".ArmTrigger(@abort)", Rx + ".RaiseEvent(TriggerA)", generator + ".VerifyTrigger(@abort)",
                Rx + ".Channels[0].Put(<" + dataFile + ")", generator + ".AutoRetrieval(@abort)", generator + ".PostAcquire()");
        }

        [Fact]
        public void AnApdAndAnAdcCaptureFromTheT2StartGiveTheHistogramAndTheReceiverWords()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                // IQ: with no option codes the DIF40 path has no capability, so the preview refuses
                // the capture (the unlicensed branch).
                Assert.Equal(new[] { "True", "done", "False" }, Run(hardwareManager, "SacqT2IQGenerator.SupportedAcquisition(@t2IqConfig)",
                    "@t2IqResult.SetDataBufferSize(@t2IqConfig)", "SacqT2IQGenerator.PreviewSetupData(@t2IqConfig,@t2IqResult)"));
                string[] ok = { "True", "True", "True", "sacqReturnOK", "done", "sacqReturnOK", "done", "sacqReturnOK", "done", "True", "True" };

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

                // A deep capture on channel 1 ends with channel 1's event (the abort, 2 s on,
                // only ends a wait for another event).
                ReceiverEvents channel1Done = (ReceiverEvents)0x20000000;
                receiver.RaiseEvent(channel1Done);
                AbortHandler abort = new AbortHandler();
                bool aborted = false;
                using (new System.Threading.Timer(_ => abort.getAbortEvent(ref aborted).Set(), null, 2000, System.Threading.Timeout.Infinite))
                    Assert.True(((T2Receiver)hardwareManager.GetHardware("T2Receiver", null)).VerifyCaptureComplete(abort, channel1Done));

                // Raw ADC (the IQ file's words as ADC words): shifted down by the 16 spare bits
                // (arithmetic), two interleaved ADC channels of 100 MHz: 5 ns. Bit 0 of an even word
                // is its over-range flag: 741455 (word 2) has it.
                Assert.Equal(new[] { "True", "done" }, Run(hardwareManager, "SacqT2AdcGenerator.SupportedAcquisition(@adcConfig)", "@adcResult.SetDataBufferSize(@adcConfig)"));
                Assert.Equal(ok, Acquire(hardwareManager, "SacqT2AdcGenerator", "@adcConfig", "@adcResult", "data/t2-iq.txt"));
                Assert.Equal(new[] { "True", "[16, 0, 11, 11, 0, 16, -12, 11, -16, 0, -12, -12, 0, -16, 11, -12]", "5E-09", "True" },
                    Run(hardwareManager, "SacqT2AdcGenerator.DoneWithHw()", "@adcResult.Signal.Data.Buffer", "@adcResult.ActualSamplePeriod", "@adcResult.ADCOverRange"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
        private static SacqApdConfig ApdConfig(double ifBw, IFTypes ifType, double centerAmptd, double measTime)
        {
            SacqApdConfig config = new SacqApdConfig();
            config.IfBw = ifBw;
            config.IfBwType = IfBwTypeSELECT.ifbwGAUSSIAN;
            config.IFType = ifType;
            config.UseCorrections = false;
            config.CenterAmptd = centerAmptd;
            config.MeasTime = measTime;
            config.TriggerConfig.TriggerType = TriggerSource.TriggerFreeRun;
            return config;
        }

        [Fact]
        public void TheApdTakesItsRequestsRateOffsetAndBlocksByItsRules()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                SacqT2ApdGenerator generator = (SacqT2ApdGenerator)hardwareManager.GetHardware("SacqT2ApdGenerator", null);
                Receiver receiver = ((ReceiverApiWrapper)hardwareManager.GetHardware("T2ReceiverApiWrapper", null)).ReceiverApi;
                AbortHandler abort = new AbortHandler();

                // Only APD requests, on the default low or the wideband digital IF.
                Assert.True(generator.SupportedAcquisition(ApdConfig(1e6, IFTypes.DigitalLowDefault, 0, 1e-3)));
                Assert.True(generator.SupportedAcquisition(ApdConfig(1e6, IFTypes.DigitalWideBand, 0, 1e-3)));
                Assert.False(generator.SupportedAcquisition(ApdConfig(1e6, IFTypes.DigitalLowNarrow, 0, 1e-3)));
                SacqIQConfig iq = new SacqIQConfig();
                iq.IFType = IFTypes.DigitalWideBand;
                Assert.False(generator.SupportedAcquisition(iq));

                // From 1 MHz of IF bandwidth on the rate is 10 MS/s, whatever the bandwidth; below,
                // the IQ generator's table rate (1.5 MS/s for 100 kHz Gaussian).
                SacqApdResult result = new SacqApdResult();
                generator.PreviewSetupData(ApdConfig(5e6, IFTypes.DigitalWideBand, 0, 1e-3), result);
                Assert.Equal(1e-7, result.ActualSamplePeriod, 15);
                generator.PreviewSetupData(ApdConfig(1e5, IFTypes.DigitalWideBand, 0, 1e-3), result);
                Assert.Equal(1 / 1.5e6, result.ActualSamplePeriod, 15);

                // A center amplitude 6 dB below the receiver's scale gives the positive offset,
                // truncated toward zero (261246.8 counts). The offset is set once per receiver setup: a second
                // trigger setup keeps it, the next configure sets it anew.
                SacqApdConfig config = ApdConfig(1e6, IFTypes.DigitalWideBand, -16, 1e-3);
                Assert.True(generator.EarlyConfigure(config, result));
                Assert.True(generator.LateConfigure(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
                Assert.Equal(261246, receiver.APD.FeldsparOffsetOutA);
                config.CenterAmptd = -4;
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
                Assert.Equal(261246, receiver.APD.FeldsparOffsetOutA);
                Assert.True(generator.LateConfigure(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
                Assert.Equal(-261247, receiver.APD.FeldsparOffsetOutA);

                // 300 s at 10 MS/s is 3e9 samples: the block is halved (and the count doubled)
                // until it is at most 1e9, 7.5e8 x 4.
                Assert.True(generator.EarlyConfigure(ApdConfig(1e6, IFTypes.DigitalWideBand, -4, 300), result));
                Assert.True(generator.LateConfigure(abort));
                Assert.Equal(750000000, receiver.Channels[0].BlockSize);
                Assert.Equal(4, receiver.Channels[0].BlocksPerCapture);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
