/*
 * Tests the automatic leveler and its gain scheduler against the simulated hardware. Each test
 * starts its own host and shuts the hardware down in a finally block, so a failed assertion still
 * releases it. The tests check the settings tables and the schedule's effect on the front-end
 * latches. Leveling picks a gain; scheduling that gain then writes the attenuator, preamp and
 * route latches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.Physics.RFModeling.AutoRanging;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Autorange, scheduling the front end gain for an input level.</summary>
    public class AutorangeTests
    {
        /// <summary>
        /// Reads the named latch's current value as an unsigned 64-bit number, so the tests can
        /// compare it with ulong literals.
        /// </summary>
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        [Fact]
        public void AnInputLevelPicksAGainWhoseScheduleSetsTheFrontEnd()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // -5 dBm may see at most -5 dB of gain to stay under the -10 dBm mixer limit; the
                // settings table is kept under @levelSettings. The noise figure is the base 12 dB
                // plus 8 dB electronic and 2 dB mechanical attenuation.
                Assert.Equal(new[] { "True", "-10", "False", "0", "22", "done" }, TestHost.Run(hardwareManager,
                    "AutoLeveler.Level(-5,1e9,RFRange,false,@levelSettings)", "@levelSettings.AutoFeGain", "@levelSettings.ExternalRxPreampOn",
                    "@levelSettings.NominalPower", "@levelSettings.NoiseFigure", "AutoLeveler.GainScheduler.Schedule(-10)"));
                // The leveler owns this scheduler, so its schedule is the one that wrote the
                // latches checked below.
                GainScheduler scheduler = ((AutoLeveler)hardwareManager.GetHardware("AutoLeveler", null)).GainScheduler;
                Assert.Equal(25ul, Latch(hardwareManager, "ElecAttenValue"));
                Assert.Equal(1ul, Latch(hardwareManager, "MechAtten2Value"));
                Assert.Equal(0ul, Latch(hardwareManager, "PreampSwitch"));
                // The mask 0x3F03 keeps bits 0–1 and 8–13 of the route word, so the check ignores
                // the route word's other bits.
                Assert.Equal(0x2400ul, Latch(hardwareManager, "FESwitchControlAll") & 0x3F03);
                Assert.Equal(0, scheduler.GetBandPathIndex(-10));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnOutOfRangeLevelFallsBackToTheLowestGainStateAndTheRangeFollowsTheStates()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                AutoLeveler leveler = (AutoLeveler)hardwareManager.GetHardware("AutoLeveler", null);
                Hashtable settings = new Hashtable();
                // 15 dBm is out of range, so Level returns false but still fills the table with
                // the lowest gain state. The nominal power comes out as -10 - (-20) = 10.
                Assert.False(leveler.Level(15, 1e9, RangingMode.RFRange, false, ref settings));
                Assert.Equal(-20.0, settings["AutoFeGain"]);
                Assert.Equal(10.0, settings["NominalPower"]);

                // The MPA space reaches 16 dB more gain with its preamp on.
                Assert.True(leveler.Level(-30, 1e9, RangingMode.RFRange, true, ref settings));
                Assert.Equal(true, settings["ExternalRxPreampOn"]);
                // The nominal power is the -10 dBm limit minus the chosen gain, minus another 16
                // dB for the preamp.
                Assert.Equal(-10.0 - (double)settings["AutoFeGain"] - 16, settings["NominalPower"]);
                // The power range follows the gain states: -20 to 10 dBm without the preamp. With
                // the preamp, the minimum drops by 16 dB to -36.
                Assert.Equal(-20.0, leveler.GetMinPower(false));
                Assert.Equal(10.0, leveler.GetMaxPower(false));
                Assert.Equal(-36.0, leveler.GetMinPower(true));

                // A RangingMode value outside the defined members is rejected with an exception.
                Assert.Throws<ArgumentOutOfRangeException>(() => leveler.Level(-5, 1e9, (RangingMode)7, false, ref settings));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheFrontEndItemIsBoundThroughTheScheduleAndWritesItsRouteWordToHopRam()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                GainScheduler scheduler = (GainScheduler)hardwareManager.GetHardware("GainScheduler", null);
                SAFecSignalRoute route = (SAFecSignalRoute)hardwareManager.GetHardware("FESignalRoute", null);
                // Scheduling 10 dB selects the preamp route. That sets PreampSwitch and bit 8 of
                // the masked route word: 0x2500 against 0x2400 at -10 dB.
                scheduler.Schedule(10);
                Assert.Equal(FESignalRoute.PreampRouteSelectEnum.Preamp, route.PreampRoute);
                Assert.Equal(0x2500ul, Latch(hardwareManager, "FESwitchControlAll") & 0x3F03);
                Assert.Equal(1ul, Latch(hardwareManager, "PreampSwitch"));

                // Programming the hop RAM for -20 writes that state's route word and attenuator
                // codes to the hop RAM latches.
                scheduler.ProgramHopRam(-20);
                Assert.Equal(0x2400ul, Latch(hardwareManager, "GainSchedHopRamFrontEnd"));
                Assert.Equal(27ul, Latch(hardwareManager, "GainSchedHopRamElecAtten"));
                Assert.Equal(1ul, Latch(hardwareManager, "GainSchedHopRamMechAtten"));

                Dictionary<string, object> settings = scheduler.GetSettings(0);
                Assert.Equal(0.0, settings["ElecAttenuator"]);
                // The schedule has entries only for discrete gains, so an unlisted gain such as 5
                // throws.
                Assert.Throws<KeyNotFoundException>(() => scheduler.Schedule(5));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
