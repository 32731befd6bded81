/*
 * Tests the Manzanita ADC and its compensators through the latches of a started test host:
 * register sync at initialize, flash-stage coefficient encoding and update, clock delay splitting,
 * background calibration gears, the test point voltmeter and the EEPROM image load. Each test
 * starts its own host, works on hardware fetched by name, and shuts the host down in a finally
 * block. Anything a test changes in shared calibration data (a coefficient, a calibration
 * parameter) is put back in its finally block, so later tests still see the values the file
 * supplies.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.Physics;
using HADS;
using HADS.Manzanita;
using Xunit;

namespace HadsTests
{
    /// <summary>Configure and calibrate the Manzanita ADC.</summary>
    public class ManzanitaAdcTests
    {
        /// <summary>
        /// Returns a latch's value as a number, for single-field control and status latches.
        /// </summary>
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        /// <summary>The byte image of a register latch (the register's bit 0 is in its last byte).</summary>
        private static byte[] Bytes(HardwareManager hardwareManager, string name)
        {
            // Wide registers are compared as bytes, since they do not fit in the ulong that Latch
            // returns.
            Latch latch = hardwareManager.GetLatch(name);
            byte[] bytes = new byte[latch.NumberOfBytes];
            // Get fills the buffer from the latch; a false return fails the test instead of
            // comparing a zeroed buffer.
            Assert.True(latch.Get(bytes));
            return bytes;
        }

        /// <summary>
        /// Throws InvalidCastException if the named hardware is of another type, which fails the
        /// test at the lookup.
        /// </summary>
        private static T Get<T>(HardwareManager hardwareManager, string name) where T : LogicalMeasHW
        {
            return (T)hardwareManager.GetHardware(name, null);
        }

        [Fact]
        public void InitializeSyncsTheRegistersAndAnUpdateTakesTheChipsCoefficientsIntoTheFile()
        {
            HardwareManager hardwareManager = TestHost.Start();
            ManzanitaAdc adc = Get<ManzanitaAdc>(hardwareManager, "ManzanitaAdc");
            ManzanitaCoefficientsCompensator coefficients = Get<ManzanitaCoefficientsCompensator>(hardwareManager, "ManzanitaCoefficientsCompensator");
            // The coefficient file is written to the temp folder and deleted in the finally block.
            string file = Path.Combine(Path.GetTempPath(), "hads-j26-rccoeffs.txt");
            try
            {
                // Initialize checks the chip revision and then writes the registers; Initialized
                // and the register latches below show it got past the revision check.
                adc.Initialize(true);
                Assert.True(adc.Initialized);
                Assert.Equal(1ul, Latch(hardwareManager, "ManzanitaResetN"));
                Assert.Equal(0ul, Latch(hardwareManager, "ManzanitaXReset"));
                Assert.Equal(1ul, Latch(hardwareManager, "ManzanitaThLeakageDisable"));
                Assert.Equal((ulong)ManzanitaRevision.RevisionB, Latch(hardwareManager, "ManzanitaV6ChipId"));

                // Synchronize writes the coefficients from the calibration file into the flash
                // coefficient latches.
                coefficients.Synchronize();
                // Coefficient 30 of slice 0 is the last of its flash stage register (bits 336-359):
                // 8180.53125 with 8 fractional bits is 0x1FF488.
                byte[] flash = Bytes(hardwareManager, "ManzanitaFlashAdcCoefficients0");
                Assert.Equal(new byte[] { 0x1F, 0xF4, 0x88 }, flash.Take(3).ToArray());

                // The chip's background calibration moves it to 8181 (0x1FF500); an update takes it
                // into the file only while the ADC is powered.
                flash[1] = 0xF5;
                flash[2] = 0x00;
                // Writing the moved bytes back to the latch stands in for the chip's background
                // calibration changing the register.
                hardwareManager.GetLatch("ManzanitaFlashAdcCoefficients0").Set(flash);
                coefficients.UpdateCoeffs();
                // The ADC is not yet powered, so the update keeps the file's value.
                Assert.Equal(8180.53125, coefficients.GetCoeffs(0, 30));
                // Powering the ADC through the PSoC is the condition the second UpdateCoeffs needs
                // to read the chip back.
                Assert.True(Get<Aif255PSoCControl>(hardwareManager, "Aif255PSoCControl").SetPSoCARunState(PSoCRunStates.ADC_Power_On));
                coefficients.UpdateCoeffs();
                Assert.Equal(8181.0, coefficients.GetCoeffs(0, 30));

                // The file gets the updated value 8181 as its first entry, followed by the other
                // coefficients.
                coefficients.WriteRCCoeffs(file);
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(33, lines.Length);
                Assert.StartsWith("8181 8183.80859375 ", lines[0]);
                Assert.Equal("-0.375 -0.25 -0.125 0 0.125 0.25 0.375 0.5 ", lines[31]);
            }
            finally
            {
                // Restores the coefficient the update changed, so the file value 8180.53125 that
                // the next test expects is back.
                coefficients.SetCoeffs(0, 30, 8180.53125);
                File.Delete(file);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AGroupWithItsCompensationOffTakesTheDefaultsOfTheFile()
        {
            HardwareManager hardwareManager = TestHost.Start();
            ManzanitaCoefficientsCompensator coefficients = Get<ManzanitaCoefficientsCompensator>(hardwareManager, "ManzanitaCoefficientsCompensator");
            ManzanitaRCCoefficientsCompensator rc = Get<ManzanitaRCCoefficientsCompensator>(hardwareManager, "ManzanitaRCCoefficientsCompensator");
            try
            {
                // Switching the RC compensator off also switches the coefficients compensator off,
                // as the next assertion checks.
                rc.CompensationState = false;
                Assert.False(coefficients.CompensationState);
                // With compensation off the defaults are written: 0x200000 with 8 fractional bits
                // is 8192.
                Assert.Equal(new byte[] { 0x20, 0x00, 0x00 }, Bytes(hardwareManager, "ManzanitaFlashAdcCoefficients0").Take(3).ToArray());
                // Switching it back on writes the calibrated 0x1FF488 (8180.53125) again.
                rc.CompensationState = true;
                Assert.Equal(new byte[] { 0x1F, 0xF4, 0x88 }, Bytes(hardwareManager, "ManzanitaFlashAdcCoefficients0").Take(3).ToArray());
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AChipOfAnUnsupportedRevisionIsLeftUnwritten()
        {
            HardwareManager hardwareManager = TestHost.Start();
            ManzanitaAdc adc = Get<ManzanitaAdc>(hardwareManager, "ManzanitaAdc");
            try
            {
                // Chip id 3 is a revision the initialize does not support; the scramble latch is
                // preset so that any write to it would show.
                hardwareManager.GetLatch("ManzanitaChipId").Set((byte)3);
                hardwareManager.GetLatch("ManzanitaDataScramble").Set((byte)0xA5);
                adc.Initialize(true);

                Assert.False(adc.Initialized);
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Contains("Manzanita version not supported"));
                // The scramble latch keeps 0xA5 and the revision B chip id stays 0, so the
                // initialize stopped before writing any register.
                Assert.Equal(0xA5ul, Latch(hardwareManager, "ManzanitaDataScramble"));
                Assert.Equal(0ul, Latch(hardwareManager, "ManzanitaV6ChipId"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ClockDelaysSplitIntoACoarsePartOfSpareRegister4AndAFinePartOfTheTimingRegister()
        {
            HardwareManager hardwareManager = TestHost.Start();
            ManzanitaAdc adc = Get<ManzanitaAdc>(hardwareManager, "ManzanitaAdc");
            ManzanitaClockCompensator clock = Get<ManzanitaClockCompensator>(hardwareManager, "ManzanitaClockCompensator");
            try
            {
                // Synchronize writes the clock delays from the calibration file into the timing
                // and spare 4 register latches.
                clock.Synchronize();
                // Read the registers back from their latches.
                adc.AnalogTimingRegister.Update();
                adc.AnalogSpare4Register.Update();
                // The unsigned delay 40 splits into coarse 2 and fine 8: 2 x 16 + 8 = 40.
                Assert.Equal(40u, adc.AnalogTimingRegister.CkPhaseRefDelay.Value);
                Assert.Equal(2u, adc.AnalogSpare4Register.CkPhaseRefDelayC.Value);
                Assert.Equal(8u, adc.AnalogTimingRegister.CkPhaseRefDelayF.Value);
                // A signed delay of -10 in 3 + 4 bits: coarse 7, fine 6.
                Assert.Equal(-10, adc.AnalogTimingRegister.Ck3mTH2Delay.Items[0].Value);
                // As 7 bits, -10 is 118 (binary 1110110): the top 3 bits give coarse 7 and the low
                // 4 bits give fine 6.
                Assert.Equal(7u, adc.AnalogSpare4Register.Ck3mTH2DelayC.Items[0].Value);
                Assert.Equal(6u, adc.AnalogTimingRegister.Ck3mTH2DelayF.Items[0].Value);
                Assert.Equal(-2, adc.AnalogTimingRegister.Ck2gInBias.Value);
                // The glitch free mode held while the registers were written is off again.
                Assert.False(adc.GlitchFreeMode);

                // With clock compensation off the registers get their defaults: 64 for the phase
                // reference delay and 0 for the signed delay.
                clock.CompensationState = false;
                adc.AnalogTimingRegister.Update();
                Assert.Equal(64u, adc.AnalogTimingRegister.CkPhaseRefDelay.Value);
                Assert.Equal(0, adc.AnalogTimingRegister.Ck3mTH2Delay.Items[0].Value);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheGearChoosesTheBackgroundCalibrationSlotAndTheCalibrationControl()
        {
            HardwareManager hardwareManager = TestHost.Start();
            ManzanitaAdc adc = Get<ManzanitaAdc>(hardwareManager, "ManzanitaAdc");
            ManzanitaBackgroundCalibrationCompensator background = Get<ManzanitaBackgroundCalibrationCompensator>(hardwareManager, "ManzanitaBackgroundCalibrationCompensator");
            try
            {
                // The track gear sets the PSoC calibration control to 1, enables background
                // calibration and turns on the dither.
                background.SetGearWithSync(ManzanitaGear.track);
                Assert.Equal(1ul, Latch(hardwareManager, "Aif255PsocDbgCalControl"));
                Assert.True(adc.BackgroundCalibrationEnable);
                // Every back-end stage takes its add/sub radix, stage 7 too.
                BackgroundCalibrationBRegister slice = adc.BackgroundCalibrationBRegisterArr.Items[3];
                // Each item of the add/sub radix array must hold 2; checking every stage catches a
                // loop that stops one stage short.
                Assert.All(slice.AddSubStgRadix.Items, stage => Assert.Equal(2u, stage.Value));
                Assert.Equal(Enable.On, adc.DisturbanceGenerationRegister.DitherEnable.Assert);

                // The off gear reverses all three: control 0, background calibration disabled,
                // dither off.
                background.SetGearWithSync(ManzanitaGear.off);
                Assert.Equal(0ul, Latch(hardwareManager, "Aif255PsocDbgCalControl"));
                Assert.False(adc.BackgroundCalibrationEnable);
                Assert.Equal(Enable.Off, adc.DisturbanceGenerationRegister.DitherEnable.Assert);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithoutAConverterABackgroundCalibrationParameterIsKeptInTheCalFileOnly()
        {
            HardwareManager hardwareManager = TestHost.Start();
            // A compensator bound where there is no converter, beside the started one.
            ManzanitaBackgroundCalibrationCompensator background = (ManzanitaBackgroundCalibrationCompensator)TestHost.Construct(
                "<Hardware><ManzanitaBackgroundCalibrationCompensator><Name>Background</Name></ManzanitaBackgroundCalibrationCompensator></Hardware>")[0];
            // An empty hardware manager holds no converter, so the compensator has no ADC register
            // to write.
            background.Bind(new HardwareManager());
            background.Init();
            // The original value is saved so the finally block can put the calibration file back
            // as it was.
            uint intMaxGain = background.IntMaxGain;
            try
            {
                // The new value is kept and read back, though there is no converter to take it.
                background.IntMaxGain = intMaxGain + 1;
                Assert.Equal(intMaxGain + 1, background.IntMaxGain);
            }
            finally
            {
                background.IntMaxGain = intMaxGain;
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheTestPointSelectsItsTestBusAndReadsTheDualVoltmeter()
        {
            HardwareManager hardwareManager = TestHost.Start();
            ManzanitaTestPoint testPoint = Get<ManzanitaTestPoint>(hardwareManager, "ManzanitaTestPoint");
            try
            {
                double positive, negative;
                // Reading an A1 test point sets control A1 to 2 and the slice select latch to 128,
                // and writes the mux selection to the voltmeter frame.
                testPoint.Read(ManzanitaVoltageTestSelectA1.DDAC_Power_Supply, 4, out positive, out negative);
                Assert.Equal(2ul, Latch(hardwareManager, "ManzanitaTestControlA1"));
                Assert.Equal(128ul, Latch(hardwareManager, "ManzanitaSliceTestSelect"));
                // The frame bytes are the voltmeter mux input vTestA1, the value 4 passed to Read,
                // and 1.
                Assert.Equal(new byte[] { (byte)Aif255DualVoltmeterMux.vTestA1, 4, 1 }, Bytes(hardwareManager, "Address0x20.Frame15.10.Write.3"));
                // +5958 and -5958 counts of 5.5 V / 65536.
                Assert.Equal(0.5, positive, 3);
                Assert.Equal(-0.5, negative, 3);

                // X1 selects one point per bit; slice 2 is bit 1 of the slice select.
                testPoint.Read(ManzanitaVoltageTestSelectX1.VDD12_Stage01to02Bias, 4, 2, out positive, out negative);
                // An X1 read clears the A1 selection, so only one test bus drives the voltmeter.
                Assert.Equal(0ul, Latch(hardwareManager, "ManzanitaTestControlA1"));
                Assert.Equal(4ul, Latch(hardwareManager, "ManzanitaTestControlX1"));
                Assert.Equal(2ul, Latch(hardwareManager, "ManzanitaSliceTestSelect"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheBackupStateLoadsTheChipImageAndAnImageErrorFailsTheLoad()
        {
            HardwareManager hardwareManager = TestHost.Start();
            ManzanitaImageApi api = Get<ManzanitaImageApi>(hardwareManager, "ManzanitaImageApi");
            try
            {
                // Turning the backup state compensation on issues the load-from-EEPROM command,
                // which the command latch records.
                Get<ManzanitaBackupStateCompensator>(hardwareManager, "ManzanitaBackupStateCompensator").CompensationState = true;
                Assert.Equal((ulong)ManzanitaImageApi.ManzanitaImageApiCommands.LoadImageFromEeprom, Latch(hardwareManager, "ManzanitaImageApiCommand"));

                // An error code preset in the error latch makes the next load return false and
                // report the code by name.
                hardwareManager.GetLatch("ManzanitaImageApiError").Set((byte)PSoCStandardErrorCodes.Error_Timeout);
                Assert.False(api.LoadImageFromEeprom());
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Contains("Error_Timeout"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
