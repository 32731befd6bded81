using System;
using System.Linq;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>
    /// IQ capture on the external wideband digitizer (a USB oscilloscope recording the
    /// 300 MHz IF, hardware.ExternalWBDIF.xml): its receiver, IQ generator and trigger.
    /// </summary>
    public class ExternalWBDIFTests
    {
        private static SacqIQConfig Config(int points, double ifbw, TriggerSource trigger)
        {
            SacqIQConfig config = new SacqIQConfig();
            config.AcquisitionPoints = points;
            config.IfBw = ifbw;
            config.IFType = IFTypes.ExternalWBDIF;
            config.TriggerConfig.TriggerType = trigger;
            return config;
        }

        [Fact]
        public void AnIQCaptureMixesTheScopeRecordToBasebandAndDecimatesIt()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.ExternalWBDIF.xml");
            try
            {
                // The receiver found the scope on the USB bus and reported it connected.
                Assert.True(StatusReporter.Instance.GetUSBDeviceConnected());
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                Assert.Equal(500e6, capabilities.GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(IFTypes.ExternalWBDIF)).MaxIFBw);

                SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("ExternalWBDIFIQGenerator", null);
                SacqIQConfig config = Config(16, 40e6, TriggerSource.Auto);
                SacqIQResult result = new SacqIQResult();
                result.Signal = new IQSignal();
                result.SetDataBufferSize(config);
                AbortHandler abort = new AbortHandler();
                Assert.True(generator.SupportedAcquisition(config));
                Assert.True(generator.PreviewSetupData(config, result));
                Assert.True(generator.EarlyConfigure(config, result));
                Assert.True(generator.LateConfigure(abort));
                Assert.True(generator.PreAlign(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.ArmTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.VerifyTrigger(abort));
                Assert.True(generator.AutoRetrieval(abort));
                Assert.True(generator.DoneWithHw());

                // 40 MHz IF bandwidth: 50 MS/s, 16 pairs, spectrally inverted.
                Assert.Equal(16, result.AcquiredPoints);
                Assert.Equal(40e6, result.ActualIFBW);
                Assert.Equal(2e-8, result.ActualSamplePeriod, 15);
                Assert.True(result.SpectralInversion);
                // Auto trigger that is not free run goes through the sweep trigger.
                Assert.Equal(SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger, config.TriggerConfig.TriggerControlRoute);

                // The scope's 10 mV tone at 310 MHz lands 10 MHz from the 300 MHz IF; the conjugated
                // mix puts it at -10 MHz (-72 degrees a pair at 50 MS/s, the image's leak moves it by up to 2). Amplitude: half the tone
                // times the video shift of 35, times the decimating filter's gain at 10 MHz
                // (0.9355 for 40 samples of 2 GS/s): 0.1637 V, give or take the image's leak.
                double[] iq = (double[])result.Signal.Data.Buffer;
                for (int i = 0; i < 16; i++)
                {
                    Assert.InRange(Math.Sqrt(iq[2 * i] * iq[2 * i] + iq[2 * i + 1] * iq[2 * i + 1]), 0.1637 - 0.004, 0.1637 + 0.004);
                    if (i > 0)
                    {
                        double step = Math.Atan2(iq[2 * i + 1], iq[2 * i]) - Math.Atan2(iq[2 * i - 1], iq[2 * i - 2]);
                        step = Math.IEEERemainder(step, 2 * Math.PI) * 180 / Math.PI;
                        Assert.InRange(step, -74.5, -69.5);
                    }
                }
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheIQRateComesFromTheBandwidthOrTheSampleTimeAndTheTriggerRoutesByType()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.ExternalWBDIF.xml");
            try
            {
                ExternalWBDIFReceiver receiver = (ExternalWBDIFReceiver)hardwareManager.GetHardware("ExternalWBDIFReceiver", null);
                double rate, ifbw;
                // A bandwidth is oversampled by 1.25; with none the rate is the inverse sample time.
                receiver.CalculateActualIFBWAndSampleRate(40e6, 1e-9, out rate, out ifbw);
                Assert.Equal(50e6, rate);
                Assert.Equal(40e6, ifbw);
                receiver.CalculateActualIFBWAndSampleRate(0.0, 1e-8, out rate, out ifbw);
                Assert.Equal(1e8, rate, 3);
                Assert.Equal(8e7, ifbw, 3);

                // The hardware's 500 MHz maximum is above 140 MHz, so a request is not limited.
                SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("ExternalWBDIFIQGenerator", null);
                SacqIQConfig config = Config(16, 450e6, TriggerSource.Auto);
                SacqIQResult result = new SacqIQResult();
                Assert.True(generator.PreviewSetupData(config, result));
                Assert.Equal(450e6, result.ActualIFBW);
                SacqIQConfig other = Config(16, 40e6, TriggerSource.Auto);
                other.IFType = IFTypes.WBDIF;
                Assert.False(generator.SupportedAcquisition(other));

                // A trigger type the digitizer does not take is refused.
                ExternalWBDIFTrigger trigger = (ExternalWBDIFTrigger)hardwareManager.GetHardware("ExternalWBDIFTrigger", null);
                Assert.True(trigger.ValidHardware);
                Assert.Throws<InvalidOperationException>(() => trigger.SetupTrigger(Config(16, 40e6, TriggerSource.Video).TriggerConfig, new AbortHandler()));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
