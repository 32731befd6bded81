using System;
using System.Linq;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;
using static HadsTests.TestHost;

namespace HadsTests
{
    /// <summary>The T2 frequency counter over the Toronado one, borrowing the T2 swept generator's receiver set-up.</summary>
    public class T2FreqCountTests
    {
        private const string Fc = "SacqFreqCountGenerator";

        [Fact]
        public void AT2FrequencyCountFromTheStartSetsTheSweptReceiverAndGivesTheCount()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                // A sweep comes first (the swept generator keeps its configuration), then the count.
                Assert.Equal(new[] { "True", "True", "True", "sacqReturnOK", "sacqReturnOK", "sacqReturnOK", "True", "True", "True" }, Run(hardwareManager,
                    "SacqBucketGenerator.EarlyConfigure(@bucketConfig,@bucketResult)",
                    Fc + ".EarlyConfigure(@fcConfig,@fcResult)", Fc + ".LateConfigure(@abort)", Fc + ".SetupTrigger(@abort)",
                    Fc + ".ArmTrigger(@abort)", Fc + ".VerifyTrigger(@abort)", Fc + ".AutoRetrieval(@abort)",
                    Fc + ".PostAcquire()", Fc + ".DoneWithHw()"));
                Assert.IsType<SacqT2FreqCountGenerator>(hardwareManager.GetHardware(Fc, null));
                // 100000 zero crossings and half a cycle over 300000 clocks of 30 MHz, no chirp: not inverted.
                Assert.Equal("10000050", HadsExample.Program.RunStep(hardwareManager, "@fcResult.IFFreqCount"));

                // The receiver's channel 1 carries the swept IF through the Feldspar input filter
                // taps (delay half their count).
                T2Receiver t2 = (T2Receiver)hardwareManager.GetHardware("T2Receiver", null);
                FeldsparInputFilterTaps taps = (FeldsparInputFilterTaps)hardwareManager.GetHardware("FeldsparInputFilterTaps", null);
                Assert.Equal(t2.SweptBucketIfFrequency, t2.CurrentConfig.ReceiverChannelConfigArray[1].CenterFrequency);
                Assert.Equal(ChannelFilterShapeEnum.Custom, t2.CurrentConfig.ReceiverChannelConfigArray[1].InputFilterShape);
                Assert.Equal((double)(taps.Taps.Length / 2), t2.CurrentConfig.ReceiverChannelConfigArray[1].InputFilterDelay);
                // The DAC output hold is released and the counter left disabled and cleared.
                Assert.Equal(0ul, hardwareManager.GetLatch("DifDacOutputHold").Value);
                Assert.Equal(0ul, hardwareManager.GetLatch("DifFreqCountCntEn").Value);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
