/*
 * Each test starts the simulated hardware with TestHost.Start, fetches hardware objects by name
 * from the HardwareManager, sets their properties and checks the latch values they write. Latch
 * reads a single latch through the test's manager, while Elements reads array latches through the
 * HwMgr.HardwareManager singleton. The first test moves through the calibrator switching, the step
 * generator and the CAL source in order, on one running host. The second drives the doubler and
 * the tracking generator path of the Rev1 CAL source. The third checks that step generator file
 * errors reach HadsErrorBuilder.Instance.Reports and leave the step generator latches at zero.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.Physics;
using HADS;
using HADS.CALSourceEnums;
using Xunit;

namespace HadsTests
{
    /// <summary>Switch on and level the internal calibrators, program the step cal generator and the CAL source.</summary>
    public class CalSignalTests
    {
        /// <summary>
        /// The shared settling singleton; tests use it to drain queued settling and to read the
        /// settling time the last switching queued.
        /// </summary>
        private static HadsHardwareSettling Settling { get { return HadsHardwareSettling.Instance; } }

        /// <summary>
        /// Returns the latch's current value as read through the manager the test started.
        /// </summary>
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        /// <summary>
        /// Fills a new array with the first count elements of an array latch, starting at element
        /// 0, read through the HwMgr singleton and not through the test's manager.
        /// </summary>
        private static ulong[] Elements(string name, int count)
        {
            ulong[] values = new ulong[count];
            HwMgr.HardwareManager.Instance.GetLatch(name).Get(count, values, 0);
            return values;
        }

        [Fact]
        public void CalSignalsStepGeneratorAndCalSourceDriveTheirLatches()
        {
            HardwareManager hardwareManager = TestHost.Start();
            // The finally block shuts the hardware down even when an assertion throws.
            try
            {
                CalSignals calSignals = (CalSignals)hardwareManager.GetHardware("CalSignals", null);
                // The 50 MHz cal file's drive level reached the ALC DAC at the start.
                Assert.Equal(1200ul, Latch(hardwareManager, "Cal50ALCDriveLevel"));

                // Settling queued by the start's other objects runs out first.
                Settling.WaitForSettling(false, false);
                calSignals.CalSignalSelection = CalSignals.CalSignalTypes.Cal50MHzCw;
                calSignals.CalSignalState = true;
                Assert.Equal(1ul, Latch(hardwareManager, "Cal50Output"));
                Assert.Equal(0ul, Latch(hardwareManager, "Cal50or22pt5Switch"));
                // Switching the 50 MHz output on queues settling; only a window of 4 to 9 ms is
                // asserted, not an exact value.
                Assert.InRange(Settling.CurrentSettlingTimeSec(false, false), 0.004, 0.009);
                // A new selection while on turns the old signal off and the comb on, started by the
                // alignment sequence generator's default sequence.
                calSignals.CalSignalSelection = CalSignals.CalSignalTypes.Cal22pt5MHzComb;
                Assert.Equal(0ul, Latch(hardwareManager, "Cal50Output"));
                Assert.Equal(1ul, Latch(hardwareManager, "Cal50or22pt5Switch"));
                Assert.Equal(1ul, Latch(hardwareManager, "AsgSeqEn"));
                Assert.Equal(64ul, Latch(hardwareManager, "AsgSeqLength"));
                Assert.Equal(1ul, Latch(hardwareManager, "AsgSeqTrigSync"));
                // The base band converter loop through has nothing to switch.
                calSignals.CalSignalSelection = CalSignals.CalSignalTypes.BBCLoopThru;
                Assert.Equal(0ul, Latch(hardwareManager, "AsgSeqEn"));
                Assert.Equal(0ul, Latch(hardwareManager, "Cal50or22pt5Switch"));
                // The signal is switched off before the step generator part so that no calibrator
                // output stays on.
                calSignals.CalSignalState = false;

                CalSignalGenerator generator = (CalSignalGenerator)hardwareManager.GetHardware("CalSignalGenerator", null);
                // The data file lives under the test host's directory; the nine elements read back
                // are compared with the values the file is expected to load.
                generator.ProgramStepGenerator(Path.Combine(TestHost.Dir, "data", "stepcal.txt"));
                Assert.Equal(7ul, Latch(hardwareManager, "StepGenMaxAddress"));
                Assert.Equal(new ulong[] { 0, 0x1000, 0x2000, 0x3000, 0x7FFF, 0x3000, 0x2000, 0x1000, 0 }, Elements("StepGenData", 9));
                // Programming the data leaves the output disabled until EnableStepGeneratorOutput
                // is called.
                Assert.Equal(0ul, Latch(hardwareManager, "StepGenOutputEnable"));
                generator.EnableStepGeneratorOutput(true);
                Assert.Equal(1ul, Latch(hardwareManager, "StepGenOutputEnable"));

                CALSource calSource = (CALSource)hardwareManager.GetHardware("CALSource", null);
                // 1 GHz lies in the band of divider mode 3: the VCO runs at 8 GHz, where the charge
                // pump setting is 9 (R2 bits 24 to 27, written without the low 3 bits).
                calSource.OutputFrequency = 1e9;
                Assert.Equal(3ul, Latch(hardwareManager, "CSSuperFreq"));
                // With the low 3 bits dropped, R2 bits 24 to 27 sit at latch bits 21 to 24, so a
                // shift of 21 and a 4-bit mask recover the charge pump field.
                Assert.Equal(9ul, (Latch(hardwareManager, "CSPLLDivider2") >> 21) & 0xF);
                // 3 GHz: divider mode 1 and a 6 GHz VCO, where the charge pump setting is 7.
                calSource.OutputFrequency = 3e9;
                Assert.Equal(1ul, Latch(hardwareManager, "CSSuperFreq"));
                Assert.Equal(7ul, (Latch(hardwareManager, "CSPLLDivider2") >> 21) & 0xF);
                calSource.CALSourceRFOn = true;
                // 70000 is above the 16-bit range, so the latch holds the clamped maximum of
                // 65535.
                calSource.DACValue = 70000;
                Assert.Equal(65535ul, Latch(hardwareManager, "CSDAC"));
                // With RF on, the VEE switch is set and the disable input is cleared.
                Assert.Equal(1ul, Latch(hardwareManager, "CSTC284VEESwitch"));
                Assert.Equal(0ul, Latch(hardwareManager, "CSTC281DisableIn"));
            }
            finally
            {
                // Settling queued by the test runs out before the hardware is shut down.
                Settling.WaitForSettling(false, false);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void CalSourceDoublesAboveTwentyGigahertzAndHandsThePathToTheTrackingGenerator()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The CAL source configured for the test host is the Rev1 class, which has
                // DoublerMode and the tracking generator path.
                CALSourceRev1 calSource = (CALSourceRev1)hardwareManager.GetHardware("CALSource", null);
                // 24 GHz is above 20 GHz, so the source doubles and sets the mode switch latch.
                calSource.OutputFrequency = 24e9;
                Assert.True(calSource.DoublerMode);
                Assert.Equal(1ul, Latch(hardwareManager, "CSTC285ModeSwitch"));
                // Outside every band the divider mode is 0 (the VCO runs at the output frequency).
                calSource.OutputFrequency = 12e9;
                Assert.False(calSource.DoublerMode);
                Assert.Equal(0ul, Latch(hardwareManager, "CSSuperFreq"));

                calSource.CALSourceRFOn = true;
                calSource.AttenuatorValue = AttenuatorEnum.Attenuator10dB;
                // Enabling the tracking generator takes the path from the CAL source: its RF turns
                // off, VEE goes off, VDD goes on and the stored attenuator setting reaches the
                // latch.
                calSource.TrackingGeneratorRFOn = true;
                Assert.False(calSource.CALSourceRFOn);
                Assert.Equal(0ul, Latch(hardwareManager, "CSTC284VEESwitch"));
                Assert.Equal(1ul, Latch(hardwareManager, "CSTC283VDDSwitch"));
                Assert.Equal((ulong)AttenuatorEnum.Attenuator10dB, Latch(hardwareManager, "CSAttenuatorValue"));
                // Turning the tracking generator off clears the attenuator latch but keeps the setting.
                calSource.TrackingGeneratorRFOn = false;
                Assert.Equal(0ul, Latch(hardwareManager, "CSAttenuatorValue"));
                Assert.Equal(AttenuatorEnum.Attenuator10dB, calSource.AttenuatorValue);
                // With the tracking generator off, the DAC latch is also zero.
                Assert.Equal(0ul, Latch(hardwareManager, "CSDAC"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void StepGeneratorFileErrorsAreReportedAndProgramNothing()
        {
            HardwareManager hardwareManager = TestHost.Start();
            // A GUID in "N" format gives each run its own temp file name, so parallel runs do not
            // share the file.
            string badFile = Path.Combine(Path.GetTempPath(), "hads-step-" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                CalSignalGenerator generator = (CalSignalGenerator)hardwareManager.GetHardware("CalSignalGenerator", null);
                // A file that does not exist is the first error; the unparseable hex token written
                // next is the second.
                generator.ProgramStepGenerator(Path.Combine(TestHost.Dir, "data", "no-such-file.txt"));
                File.WriteAllText(badFile, "0x0010, 0xZZ, 0x0030;");
                generator.ProgramStepGenerator(badFile);

                // Each failure produces one report naming ProgramStepGenerator, so two are
                // expected.
                Assert.Equal(2, HadsErrorBuilder.Instance.Reports.Count(r => r.Contains("ProgramStepGenerator")));
                Assert.Contains(HadsErrorBuilder.Instance.Reports, r => r.Contains("File does not exist"));
                // Neither failing file programs anything, so the maximum address and the first
                // data elements stay zero.
                Assert.Equal(0ul, Latch(hardwareManager, "StepGenMaxAddress"));
                Assert.Equal(new ulong[] { 0, 0 }, Elements("StepGenData", 2));
            }
            finally
            {
                // The temp file is removed before shutdown, whether or not the assertions passed.
                File.Delete(badFile);
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
