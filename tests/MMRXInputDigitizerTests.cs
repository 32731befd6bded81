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
    /// The MMRX input digitizer family of the start: its receiver, trigger, capabilities
    /// container, generator, flatness compensator and thermometer, with the route and
    /// gain compensator they work with. The card's driver device gives the words of data/mmrx-adc.txt.
    /// </summary>
    public class MMRXInputDigitizerTests
    {
        /// <summary>The 16 samples of a cycle in data/mmrx-adc.txt.</summary>
        private static readonly float[] Sine = { 0, 3827, 7071, 9239, 10000, 9239, 7071, 3827, 0, -3827, -7071, -9239, -10000, -9239, -7071, -3827 };

        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        private static T Get<T>(HardwareManager hardwareManager, string name) where T : LogicalMeasHW
        {
            return (T)hardwareManager.GetHardware(name, null);
        }

        /// <summary>A config of one channel of blockSize samples and its result, a float ADC signal of points.</summary>
        private static SacqMMRXInputDigitizerResult Request(int blockSize, int points, out SacqMMRXInputDigitizerConfig config)
        {
            config = new SacqMMRXInputDigitizerConfig { AdcDitherMode = ADCDitherMode.On };
            config.MMRXInputDigitizerConfigArray[0].BlockSize = blockSize;
            config.MMRXInputDigitizerConfigArray[0].SampleRate = 625e3;
            SacqMMRXInputDigitizerResult result = new SacqMMRXInputDigitizerResult();
            ADCSignal signal = new ADCSignal();
            signal.Data.DataType = DataType.Float;
            result.MMRXInputDigitizerResultArray[0].ReceiverSignal = signal;
            result.MMRXInputDigitizerResultArray[0].SetDataBufferSize(points);
            return result;
        }

        [Fact]
        public void AnAcquisitionThroughTheGeneratorUnpacksTheCapturedWordsHighHalfFirst()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqMMRXInputDigitizerGenerator generator = Get<SacqMMRXInputDigitizerGenerator>(hardwareManager, "SacqMMRXInputDigitizerGenerator");
                // Init registered the digitizer's 625 kSPS clock with the hardware capabilities.
                HWCapabilitiesContainer capabilities = Get<HWCapabilitiesContainer>(hardwareManager, "HWCapabilitiesContainer");
                Assert.Contains(capabilities.GetDifCapabilitiesContainers(), d => d.Name == "MMRXInputDigitizer" && d.MaxSampleRate == 625e3);
                Assert.True(generator.ValidHardware);

                SacqMMRXInputDigitizerConfig config;
                SacqMMRXInputDigitizerResult result = Request(32, 32, out config);
                AbortHandler abort = new AbortHandler();
                Assert.True(generator.SupportedAcquisition(config));
                Assert.True(generator.EarlyConfigure(config, result));
                Assert.True(generator.LateConfigure(abort));
                Assert.Equal(1ul, Latch(hardwareManager, "MMRXDitherEnable"));
                Assert.Equal(1ul, Latch(hardwareManager, "MMRXIntTriggerDetectEnable"));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
                // The trigger arms itself (auto-arm), external triggering off, no pre-trigger data.
                Assert.Equal(1ul, Latch(hardwareManager, "MMRXAutoArm"));
                Assert.Equal(1ul, Latch(hardwareManager, "MMRXDisablePretriggerData"));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.ArmTrigger(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.VerifyTrigger(abort));
                Assert.True(generator.AutoRetrieval(abort));
                Assert.True(generator.PostAcquire());
                Assert.True(generator.DoneWithHw());

                ADCSignal signal = result.MMRXInputDigitizerResultArray[0].ReceiverSignal;
                Assert.Equal(Sine.Concat(Sine), (float[])signal.Data.Buffer);
                Assert.True(signal.Packed);
                Assert.False(result.DataLost);
                // The capture started with the ADC clock on and ended with FIR off and the clock gated.
                Assert.Equal(1ul, Latch(hardwareManager, "MMRXIntTrigger"));
                Assert.Equal(0ul, Latch(hardwareManager, "MMRXFirEnable"));
                Assert.Equal(1ul, Latch(hardwareManager, "MMRXAdcClockDisable"));
                Assert.Equal(0ul, Latch(hardwareManager, "MMRXAutoArm"));
                Assert.Equal(0ul, Latch(hardwareManager, "MMRXIntTriggerDetectEnable"));

                // The card's temperature sensor: 0x0C80 holds 100 counts of a quarter degree.
                Assert.Equal(25.0, Get<Thermometer>(hardwareManager, "MMRXInputDigitizerThermometer").TemperatureReading);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AFirstEarlyConfigureWithAConfigOfAnotherTypeIsRefused()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqMMRXInputDigitizerGenerator generator = Get<SacqMMRXInputDigitizerGenerator>(hardwareManager, "SacqMMRXInputDigitizerGenerator");
                Assert.False(generator.EarlyConfigure(new SacqADCConfig(), new SacqADCResult()));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheGeneratorLimitsPointsAndRefusesBadRequestsAndReportsOverloadAndDataLoss()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqMMRXInputDigitizerGenerator generator = Get<SacqMMRXInputDigitizerGenerator>(hardwareManager, "SacqMMRXInputDigitizerGenerator");
                AbortHandler abort = new AbortHandler();
                SacqMMRXInputDigitizerConfig config;
                SacqMMRXInputDigitizerResult result = Request(0, 32, out config);

                // A block of 0 becomes the 2 points of one word; more than 4M points are cut to 4M.
                Assert.True(generator.PreviewSetupData(config, result));
                Assert.Equal(2, result.MMRXInputDigitizerResultArray[0].AcquiredPoints);
                config.MMRXInputDigitizerConfigArray[0].BlockSize = 5000000;
                config.MMRXInputDigitizerConfigArray[0].SampleRate = 2e8;
                Assert.True(generator.PreviewSetupData(config, result));
                Assert.Equal(4000000, result.MMRXInputDigitizerResultArray[0].AcquiredPoints);
                Assert.Equal(1e8, result.MMRXInputDigitizerResultArray[0].SampleRate);

                // An invalid dither mode fails the configuration and leaves the receiver unprogrammed.
                config.AdcDitherMode = ADCDitherMode.Invalid;
                Assert.True(generator.EarlyConfigure(config, result));
                Assert.False(generator.LateConfigure(abort));
                Assert.Equal(0ul, Latch(hardwareManager, "MMRXIntTriggerDetectEnable"));

                // More channels asked for than the result holds: the configuration fails and no data are read.
                config = new SacqMMRXInputDigitizerConfig { AdcDitherMode = ADCDitherMode.Off };
                config.MMRXInputDigitizerConfigArray = new[] { new SacqReceiverAdcChannelConfig(), new SacqReceiverAdcChannelConfig() };
                Assert.True(generator.EarlyConfigure(config, result));
                Assert.False(generator.LateConfigure(abort));
                Assert.False(generator.AutoRetrieval(abort));

                // An acquisition with the FIR over range and data lost latched reports both.
                result = Request(4, 4, out config);
                Assert.True(generator.EarlyConfigure(config, result));
                Assert.True(generator.LateConfigure(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));
                Assert.True(generator.AutoRetrieval(abort));
                hardwareManager.GetLatch("MMRXFirOverRangeRequest").Set((byte)1);
                hardwareManager.GetLatch("MMRXIntDataLostStatus").Set((byte)1);
                Assert.True(generator.PostAcquire());
                Assert.True(result.FIROverRange);
                Assert.False(result.ADCOverRange);
                Assert.True(result.DataLost);
                generator.DoneWithHw();
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        /// <summary>An abort handler that reports an abort at its first fetch of the abort event only.</summary>
        private class AbortAtFirstFetch : AbortHandler
        {
            private bool m_Fetched;
            public override System.Threading.AutoResetEvent getAbortEvent(ref bool abortFlag)
            {
                System.Threading.AutoResetEvent abortEvent = base.getAbortEvent(ref abortFlag);
                abortFlag = !m_Fetched;
                m_Fetched = true;
                return abortEvent;
            }
        }

        [Fact]
        public void AnEntryWithoutDataFailsTheRetrievalThoughTheLastEntryGotItsData()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SacqMMRXInputDigitizerGenerator generator = Get<SacqMMRXInputDigitizerGenerator>(hardwareManager, "SacqMMRXInputDigitizerGenerator");
                AbortHandler abort = new AbortHandler();
                SacqMMRXInputDigitizerConfig config, second;
                SacqMMRXInputDigitizerResult result = Request(4, 4, out config), other = Request(4, 4, out second);
                config.MMRXInputDigitizerConfigArray = new[] { config.MMRXInputDigitizerConfigArray[0], second.MMRXInputDigitizerConfigArray[0] };
                result.MMRXInputDigitizerResultArray = new[] { result.MMRXInputDigitizerResultArray[0], other.MMRXInputDigitizerResultArray[0] };
                Assert.True(generator.EarlyConfigure(config, result));
                Assert.True(generator.LateConfigure(abort));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, generator.SetupTrigger(abort));

                // The first entry's read is aborted before it starts; the second one reads its samples.
                Assert.False(generator.AutoRetrieval(new AbortAtFirstFetch()));
                Assert.Equal(Sine.Take(4), (float[])result.MMRXInputDigitizerResultArray[1].ReceiverSignal.Data.Buffer);
                generator.DoneWithHw();
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheThermometerReadsItsTenBitWindowAndNothingWhenNoReplyCame()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Thermometer thermometer = Get<Thermometer>(hardwareManager, "MMRXInputDigitizerThermometer");
                // Bits 5 to 14 only: 0x8C9F holds 100 counts (25 degrees) with bits set around them.
                hardwareManager.GetLatch("MMRXSpiDataReceive").Set(0x8C9Fu);
                Assert.Equal(25.0, thermometer.TemperatureReading);
                Assert.Equal(0x4F40ul, Latch(hardwareManager, "MMRXSpiControl"));
                // The SPI port is left disabled after a read.
                Assert.Equal(0ul, Latch(hardwareManager, "MMRXSpiRxIrpEnable"));
                // No receive interrupt: the read times out and gives the invalid-reading marker.
                hardwareManager.GetLatch("MMRXSpiRxIrpStatus").Set((byte)0);
                Assert.Equal(Thermometer.INVALID_TEMPERATURE_READING, thermometer.TemperatureReading);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheRouteAndGainCompensatorFollowTheirCalTablesPerGainRange()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                MMRXInputDigitizerSignalRoute route = Get<MMRXInputDigitizerSignalRoute>(hardwareManager, "MMRXInputDigitizerSignalRoute");
                // Calibration input: the calibrator's power per gain range from the AC table (Gain2: high).
                route.SetupMMRXInputAcqSignalRoute(MMRXInputDigitizer.MMRXInputMode.MMRXInput_Calibration, MMRXInputDigitizer.GainRangeSetting.Gain2, false, false);
                Assert.Equal(new ulong[] { 1, 1, 1, 2 }, new[] { "MMRXCalEnable", "MMRXCalPowerLow", "MMRXCalConnected", "MMRXGainControl" }.Select(n => Latch(hardwareManager, n)));
                route.SetupMMRXInputAcqSignalRoute(MMRXInputDigitizer.MMRXInputMode.MMRXInput_Calibration, MMRXInputDigitizer.GainRangeSetting.Gain1, true, false);
                Assert.Equal(0ul, Latch(hardwareManager, "MMRXCalPowerLow"));
                Assert.Equal(1ul, Latch(hardwareManager, "MMRXDitherEnable"));
                // The external input disconnects the calibrator.
                route.SetupMMRXInputAcqSignalRoute(MMRXInputDigitizer.MMRXInputMode.MMRXInput_External, MMRXInputDigitizer.GainRangeSetting.Gain2, false, true);
                Assert.Equal(new ulong[] { 0, 0, 0, 1 }, new[] { "MMRXCalEnable", "MMRXCalPowerLow", "MMRXCalConnected", "MMRXDcCoupleEnable" }.Select(n => Latch(hardwareManager, n)));

                // Gain range 0, AC: 1.25 of full scale (32768) over the 0.5 dB temperature drift.
                MMRXInputDigitizerGainCompensator gain = Get<MMRXInputDigitizerGainCompensator>(hardwareManager, "MMRXInputDigitizerGainCompensator");
                gain.ComputeGainCompensation(0, false);
                Assert.Equal(1.25 * 32768 / Math.Pow(10, 0.5 / 20), gain.CalculatedGain, 9);
                gain.GainCorrection = false;
                gain.ComputeGainCompensation(0, false);
                Assert.Equal(1 / Math.Pow(10, 0.5 / 20), gain.CalculatedGain, 9);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        /// <summary>The gain of the compensator's filter for a tone of frequency hz (at 625 kSPS): the RMS of the
        /// second half of the corrected points over that of the tone.</summary>
        private static double Filtered(MMRXInputDigitizerFreqRespCompensator compensator, MMRXInputFlatData flatness, double hz, int points)
        {
            int acquired = compensator.GetFlatnessAcquisitionPoints(flatness, points, 1);
            float[] source = Enumerable.Range(0, acquired).Select(i => (float)Math.Sin(2 * Math.PI * hz * i / 625e3)).ToArray();
            float[] corrected = new float[points];
            compensator.Compensate(compensator.GetFlatnessFFTFilterMSize(flatness, 1), 1, flatness, source, 0, corrected, 0, points);
            return Math.Sqrt(corrected.Skip(points / 2).Average(v => (double)v * v) * 2);
        }

        [Fact]
        public void TheFlatnessFilterFollowsItsTableAndAsksForTheFilterTail()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                MMRXInputDigitizerFreqRespCompensator compensator = Get<MMRXInputDigitizerFreqRespCompensator>(hardwareManager, "MMRXInputDigitizerFreqRespCompensator");
                MMRXInputFlatData flatness = compensator.GetMMRXInputFlatnessData(MMRXInputDigitizer.GainRangeSetting.Gain0, false);
                Assert.True(flatness.isFlatnessReady);
                // 5000 points and the 1000-tap filter's tail: 1000 plus one 15384-point hop.
                Assert.Equal(16384, compensator.GetFlatnessAcquisitionPoints(flatness, 5000, 1));
                // The table: 0 dB up to 100 kHz, -6 dB from 200 kHz.
                Assert.Equal(1.0, Filtered(compensator, flatness, 50e3, 5000), 2);
                Assert.Equal(Math.Pow(10, -6.0 / 20), Filtered(compensator, flatness, 250e3, 5000), 2);

                // A range without a table is not ready and asks for no extra points.
                MMRXInputFlatData noTable = compensator.GetMMRXInputFlatnessData(MMRXInputDigitizer.GainRangeSetting.Gain1, false);
                Assert.False(noTable.isFlatnessReady);
                Assert.Equal(5000, compensator.GetFlatnessAcquisitionPoints(noTable, 5000, 1));

                // A changed table is read again on the next request: reading stops at the first
                // frequency that does not rise, so a table whose first frequency is 0 has no points.
                Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile file = (Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile)Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("MMRXInputDigitizer_ACPathFlatnessCalGain0");
                double first = file[0];
                try
                {
                    file.SetValue(0, 0.0, true);
                    Assert.False(compensator.GetMMRXInputFlatnessData(MMRXInputDigitizer.GainRangeSetting.Gain0, false).isFlatnessReady);
                }
                finally
                {
                    file.SetValue(0, first, true);
                }
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
