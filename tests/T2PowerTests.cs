using System;
using System.IO;
using System.Linq;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>
    /// Channel power on the T2 digitizer platform (hardware.T2.xml): the T2
    /// receiver and its wrapper, memory controller and triggers, and the T2 channel power generator
    /// measuring by software FFT on the IQ words of data/t2-power-iq.txt.
    /// </summary>
    public class T2PowerTests
    {
        private static SacqPowerConfig Config(IFTypes ifType, params SacqPowerChannelConfig[] channels)
        {
            SacqPowerConfig config = new SacqPowerConfig();
            config.IFType = ifType;
            config.CenterFreq_Hz = 1e9;
            config.AcquisitionTime_s = 1e-4;
            config.MeasurementMethod = PowerMeasurementMethod.SoftwareFft;
            config.SyncHW = true;
            config.SyncReceiver = true;
            config.UseCorrections = false;
            config.TriggerConfig.TriggerType = TriggerSource.Free;
            config.ChannelParameters = channels;
            return config;
        }

        private static SacqPowerChannelConfig BoxCar(double offset_Hz)
        {
            return new SacqPowerChannelConfig(1e6, offset_Hz, PowerChannelFilterType.BoxCar, 0.22, PowerRequestFunction.Power);
        }

        /// <summary>The IQ words of the data file (I, Q pairs; '#' starts a comment).</summary>
        private static int[] IqWords()
        {
            return File.ReadAllLines(Path.Combine(TestHost.Dir, "data", "t2-power-iq.txt"))
                .Select(line => line.Split('#')[0])
                .SelectMany(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(int.Parse).ToArray();
        }

        private static SacqPowerResult Measure(HardwareManager hardwareManager, SacqPowerConfig config)
        {
            ReceiverApiWrapper wrapper = (ReceiverApiWrapper)hardwareManager.GetHardware("T2ReceiverApiWrapper", null);
            SacqGenerator generator = (SacqGenerator)hardwareManager.GetHardware("SacqT2PowerGenerator", null);
            SacqPowerResult result = new SacqPowerResult();
            AbortHandler abort = new AbortHandler();
            wrapper.ReceiverApi.Channels[0].Put(IqWords());
            Assert.True(generator.SupportedAcquisition(config));
            Assert.True(generator.EarlyConfigure(config, result));
            Assert.True(generator.LateConfigure(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
            // The board's settled line, which the software FFT waits for before it starts.
            wrapper.ReceiverApi.RaiseEvent(ReceiverEvents.AllBandDataActive);
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.ArmTrigger(abort));
            Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.VerifyTrigger(abort));
            Assert.True(generator.AutoRetrieval(abort));
            Assert.True(generator.PostAcquire());
            Assert.True(generator.DoneWithHw());
            return result;
        }

        [Fact]
        public void TheT2PlatformStartsAndTheChannelPowersComeFromTheIqWords()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                // The receiver found its ADC system (T2AdcSystem_1030) and set its second ADC
                // gain to 0 dB (code 8) at its start; the platform's triggers replaced the
                // example's.
                Assert.Equal(8ul, Latch(hardwareManager, "T2Dif40Adc2Gain"));
                Assert.IsType<T2Trigger>(hardwareManager.GetHardware("ToronadoTrigger", null));
                Assert.IsType<T2DifTrigger>(hardwareManager.GetHardware("DifTrigger", null));
                Assert.Equal(2, ((T2Receiver)hardwareManager.GetHardware("T2Receiver", null)).AvailableChannels);
                // Without option codes (B40 or DP2) the power generator registers no DIF40, DIF25
                // or DIF10 power capabilities.
                HWCapabilitiesContainer capabilities = (HWCapabilitiesContainer)hardwareManager.GetHardware("HWCapabilitiesContainer", null);
                Assert.DoesNotContain(capabilities.GetDifCapabilitiesContainers(),
                    c => c.SupportedAcquisitionRequests != null && c.SupportedAcquisitionRequests.Contains("Power"));

                // Two 1 MHz channels, at the center (the 8000 count tone at 0 Hz) and 2 MHz above
                // (the 800 count tone, bin 200 of 10 kHz): 1024 points at 10.24 MS/s.
                SacqPowerResult result = Measure(hardwareManager, Config(IFTypes.DIF40, BoxCar(0), BoxCar(2e6)));
                Assert.Equal(2, result.SacqChannelResults.Length);
                Assert.Equal(0.1, result.ReceiverGainCompensation, 12);
                Assert.Equal(10.24e6, result.SacqChannelResults[0].SampleRate);
                Assert.Equal(1e-4, result.SacqChannelResults[0].ActualAcquisitionTime, 12);
                Assert.False(result.ADCOverRange);
                // The tones are 20 dB apart. The center one: 0.1 x 8000 over 1024 points
                // (118.27 dB), the software FFT gain of 6.75 dB and the Kaiser window's noise
                // bandwidth over its bins (3.25 dB, the code's window area offset of 3.24 dB).
                Assert.Equal(20.0, result.SacqChannelResults[0].Power - result.SacqChannelResults[1].Power, 2);
                Assert.InRange(result.SacqChannelResults[0].Power, 128.27 - 0.05, 128.27 + 0.05);
                Assert.Equal(PowerRequestFunction.Power, result.SacqChannelResults[0].Function);
                // The wideband (DIF40) path routes the wideband ADC to capture memory 1.
                Assert.Equal(1ul, Latch(hardwareManager, "T2AdcSelect"));
                Assert.Equal(1ul, Latch(hardwareManager, "T2CaptureMemorySelect"));

                // A front end gain of 20 dB takes 20 dB off through the receiver's gain
                // compensation; the narrow band path (DIF25) selects the narrow band ADC.
                SacqPowerConfig gained = Config(IFTypes.DIF25, BoxCar(0), BoxCar(2e6));
                gained.SyncHW = false;
                gained.FeGain = 20;
                SacqPowerResult less = Measure(hardwareManager, gained);
                Assert.Equal(0.01, less.ReceiverGainCompensation, 12);
                Assert.Equal(result.SacqChannelResults[0].Power - 20.0, less.SacqChannelResults[0].Power, 2);
                Assert.Equal(result.SacqChannelResults[1].Power - 20.0, less.SacqChannelResults[1].Power, 2);
                Assert.Equal(0ul, Latch(hardwareManager, "T2AdcSelect"));

                // The frequency function gives the peak's offset from the center in Hz: the 800
                // count tone 2 MHz above.
                SacqPowerChannelConfig peak = new SacqPowerChannelConfig(1e6, 2e6, PowerChannelFilterType.BoxCar, 0.22, PowerRequestFunction.Frequency);
                Assert.Equal(2e6, Measure(hardwareManager, Config(IFTypes.DIF40, peak)).SacqChannelResults[0].FunctionValue, 3);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void PowerIsMeasuredOnTheT2IfTypesAndTheBandwidthCoversTheFarthestChannelEdge()
        {
            SacqT2PowerGenerator generator = new SacqT2PowerGenerator();
            foreach (IFTypes ifType in new[] { IFTypes.IF, IFTypes.DIF25, IFTypes.DIF40, IFTypes.DIF10, IFTypes.BWVEX })
                Assert.True(generator.SupportedAcquisition(Config(ifType, BoxCar(0))));
            Assert.False(generator.SupportedAcquisition(Config(IFTypes.DIF80, BoxCar(0))));
            SacqIQConfig iq = new SacqIQConfig();
            iq.IFType = IFTypes.DIF40;
            Assert.False(generator.SupportedAcquisition(iq));

            // A root raised cosine channel is widened by its alpha: 1 MHz, alpha 0.22 at 2 MHz
            // gives 2 x (2 + 0.61) MHz; a box-car channel by nothing; no channels need nothing.
            SacqPowerChannelConfig rrc = new SacqPowerChannelConfig(1e6, 2e6, PowerChannelFilterType.RootRaisedCosine, 0.22, PowerRequestFunction.Power);
            Assert.Equal(5.22e6, Config(IFTypes.DIF40, BoxCar(0), rrc).TotalBandwidthNeeded, 3);
            Assert.Equal(5e6, Config(IFTypes.DIF40, BoxCar(-2e6), BoxCar(1e6)).TotalBandwidthNeeded, 3);
            Assert.Equal(0.0, Config(IFTypes.DIF40).TotalBandwidthNeeded);
        }

        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            ulong value = 0;
            hardwareManager.GetLatch(name).Get(ref value);
            return value;
        }
    }
}
