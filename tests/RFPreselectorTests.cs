/*
 * Drives the preselector, its conducted step attenuator and the LISN user port through a freshly
 * started hardware manager, and each test shuts the manager down in a finally block. Most checks
 * run a text step through the example program and then read the raw latch it wrote, so each
 * expected number is a register encoding rather than a physical quantity. The coupled-sweep test
 * calls the preselector object directly instead and inspects the segments that PreviewFullSweep
 * fills in. Status flags live in the shared StatusReporter singleton, so the overload test clears
 * them on the way out.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Physics.Timing;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Control the RF (EMC) preselector filter bank.</summary>
    public class RFPreselectorTests
    {
        private static string Step(HardwareManager hardwareManager, string step)
        {
            return HadsExample.Program.RunStep(hardwareManager, step);
        }

        /// <summary>
        /// Returns the latch's current value as a ulong, so the assertions compare against the raw
        /// register encoding.
        /// </summary>
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        [Fact]
        public void FromTheStartABandLockTuningTdsOverloadSecondInputAndLisnSetTheirLatches()
        {
            // Each test starts its own hardware manager and shuts it down in the finally block, so
            // a failed assertion does not leave it running.
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                HardwareStatistics statistics = (HardwareStatistics)hardwareManager.GetHardware("HardwareStatistics", null);
                // The switch-cycle counter is read before any step so that the check further down
                // can demand exactly one more cycle.
                int secondInputCycles = statistics.RFPresel2ndInputSwitch;

                // A radiated band takes the filter path (thru open, filter switch closed) and the
                // band's step attenuation, 2 dB in 0.5 dB bits.
                Step(hardwareManager, "RFPreselector.RFPreselBandLock=Radiated_R7_70000000_150000000");
                Assert.Equal(0ul, Latch(hardwareManager, "RFPreselThruPathSwitch"));
                Assert.Equal(1ul, Latch(hardwareManager, "RFPreselFilterPathSwitch"));
                Assert.Equal(4ul, Latch(hardwareManager, "RadVarStepAtt"));

                // The radiated filter is tuned to 100 MHz on a 16-bit, 4 GHz scale, not swept.
                Step(hardwareManager, "RFPreselector.RadiatedFilterTuningFrequency=100e6");
                // 100e6 / 4e9 * 65536 = 1638.4 and the latch holds 1638, so the fraction is
                // dropped; a fixed tuning also clears the sweep enable and holds the sweep in
                // reset.
                Assert.Equal(1638ul, Latch(hardwareManager, "RadCenterFrequency"));
                Assert.Equal(0ul, Latch(hardwareManager, "RadSweepEnable"));
                Assert.Equal(1ul, Latch(hardwareManager, "RadResetSweep"));

                // A radiated lock whose band has no stored temperature slope gives the TDS
                // threshold uncorrected (full scale without overload data) instead of failing.
                Step(hardwareManager, "RFPreselector.ConfigurePreselOverloadDACforTDS(100e6,120e3)");
                Assert.Equal(1023ul, Latch(hardwareManager, "RadiatedOverloadDac"));

                // The conducted band opens the filter path switch again and writes the same 2 dB,
                // as 4, to the conducted attenuator latch rather than the radiated one.
                Step(hardwareManager, "RFPreselector.RFPreselBandLock=Conducted_Cxx150000_1000000");
                Assert.Equal(0ul, Latch(hardwareManager, "RFPreselFilterPathSwitch"));
                Assert.Equal(4ul, Latch(hardwareManager, "CondVarStepAtt"));

                // Without a band lock the TDS threshold is the full-scale radiated DAC value.
                Step(hardwareManager, "RFPreselector.RFPreselBandLock=RFPRESEL_BAND_NONE");
                Step(hardwareManager, "RFPreselector.ConfigurePreselOverloadDACforTDS(100e6,120e3)");
                Assert.Equal(1023ul, Latch(hardwareManager, "RadiatedOverloadDac"));

                // Selecting the second input drives its switch latch to 0 and counts one cycle in
                // the statistics, which is compared with the count taken at the start.
                Step(hardwareManager, "RFPreselector.RfSignalInput2Selected=true");
                Assert.Equal(0ul, Latch(hardwareManager, "RFPreselFilter2ndInputSwitch"));
                Assert.Equal(secondInputCycles + 1, statistics.RFPresel2ndInputSwitch);

                // The type and line settings are followed by ProcessOutput, which is the call
                // after which the user port latch is checked.
                Step(hardwareManager, "RFPreselLISNControl.LISNType=VPPLISN_50_UH");
                Step(hardwareManager, "RFPreselLISNControl.UserPortLine=UP1");
                Step(hardwareManager, "RFPreselLISNControl.ProcessOutput()");
                Assert.Equal(0x1eul, Latch(hardwareManager, "UserPortWrite"));

                // A segment the preselector does not take (microwave) bypasses it: thru path closed.
                Step(hardwareManager, "RFPreselector.RFPreselectorRoute=Preselected");
                Assert.Equal(0ul, Latch(hardwareManager, "RFPreselThruPathSwitch"));
                // A band lock of -1 clears the lock, so PreviewFullSweep assigns bands per segment
                // of the emc sweep, and SetupSweep on its second segment then applies that
                // assignment.
                Step(hardwareManager, "RFPreselector.BandLock=-1");
                Step(hardwareManager, "RFPreselector.PreviewFullSweep(@emc,70e6,80e6)");
                Step(hardwareManager, "RFPreselector.SetupSweep(@emc[1])");
                Assert.Equal(1ul, Latch(hardwareManager, "RFPreselThruPathSwitch"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheCoupledPreviewTakesTheBandOfTheBandBreakAndCapsTheLoRateWhileABandLockOverridesEverySegment()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The preselector object is fetched directly so the test can pass a sweep list to
                // PreviewFullSweep and read the segment objects it fills in.
                RFPreselector rfPreselector = (RFPreselector)hardwareManager.GetHardware("RFPreselector", null);
                rfPreselector.BandLock = -1;
                // The emc sweep comes from the example sweep file; as the asserts show, segment 0
                // gets a radiated band and segment 1 stays inactive when nothing is locked.
                List<SweepSegmentInfo> sweep = HadsExample.Program.ReadSweeps(System.IO.Path.Combine(TestHost.Dir, "sweeps.Example.xml"))["emc"];

                rfPreselector.PreviewFullSweep(sweep, 70e6, 80e6);
                RFPreselectorSegment emc = (RFPreselectorSegment)sweep[0].RFPreselectorSegments[0];
                LODataAcqSegment lo = (LODataAcqSegment)sweep[0].LOSegments[0];
                Assert.True(emc.RFPreselectorActive);
                Assert.Equal(RFPresel_BandLockEnum.Radiated_R7_70000000_150000000, emc.Band);
                // The 70..150 MHz filter tracks at most 20 GHz/s, so the LO is slowed to it.
                Assert.Equal(20e9, lo.SweepRate);
                Assert.Equal(20e9, lo.MaximumSweepRate);
                // Pre-sweep time is 1e6 / 20e9 = 5e-5 s, the time taken to cover 1 MHz at the
                // capped rate.
                Assert.Equal(1e6 / 20e9, emc.PreSweepTime, 12);
                Assert.False(((RFPreselectorSegment)sweep[1].RFPreselectorSegments[0]).RFPreselectorActive);

                // A conducted lock: every LO segment, the microwave one too, sits on the segment
                // start; a radiated lock sits on the radiated tuning frequency.
                rfPreselector.RFPreselBandLock = RFPresel_BandLockEnum.Conducted_Cxx150000_1000000;
                rfPreselector.PreviewFullSweep(sweep, 70e6, 80e6);
                foreach (SweepSegmentInfo segment in sweep)
                {
                    RFPreselectorSegment locked = (RFPreselectorSegment)segment.RFPreselectorSegments[0];
                    Assert.True(locked.RFPreselectorActive);
                    Assert.Equal(RFPresel_BandLockEnum.Conducted_Cxx150000_1000000, locked.Band);
                    // Start and stop both equal the segment start, so under a conducted lock the
                    // preselector sits at one frequency instead of sweeping.
                    Assert.Equal(segment.StartFreq, locked.StartFreq);
                    Assert.Equal(segment.StartFreq, locked.StopFreq);
                }
                // With the tuning frequency set and a radiated lock applied, the preview parks
                // segment 1, which is inactive without a lock, at 90 MHz with a sweep rate of 0.
                rfPreselector.RadiatedFilterTuningFrequency = 90e6;
                rfPreselector.RFPreselBandLock = RFPresel_BandLockEnum.Radiated_R7_70000000_150000000;
                rfPreselector.PreviewFullSweep(sweep, 70e6, 80e6);
                Assert.Equal(90e6, ((RFPreselectorSegment)sweep[1].RFPreselectorSegments[0]).StartFreq);
                Assert.Equal(0.0, ((RFPreselectorSegment)sweep[1].RFPreselectorSegments[0]).SweepRate);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void OverloadAndSwitchErrorsAreReportedWhenTheyComeAndClearedWhenTheyGo()
        {
            HardwareManager hardwareManager = TestHost.Start();
            // StatusReporter is one shared instance, so the flags this test raises are cleared in
            // finally to keep them out of other tests.
            StatusReporter status = StatusReporter.Instance;
            try
            {
                // Conducted overload, bypass switch error and second-input switch error bits.
                hardwareManager.GetLatch("InterruptsStatus").Set(1u | 4u | 8u);
                // Setting the route is the step after which all three flags are checked as raised.
                Step(hardwareManager, "RFPreselector.RFPreselectorRoute=Preselected");
                Assert.True(status.GetRFPreselOverload());
                Assert.True(status.GetRFPreselBypassSwitchError());
                Assert.True(status.GetRFPreselRF2SwitchError());

                // With the latch cleared and the route set again, now bypassed, all three flags
                // drop, so they follow the latch rather than staying set until cleared.
                hardwareManager.GetLatch("InterruptsStatus").Set(0u);
                Step(hardwareManager, "RFPreselector.RFPreselectorRoute=Bypassed");
                Assert.False(status.GetRFPreselOverload());
                Assert.False(status.GetRFPreselBypassSwitchError());
                Assert.False(status.GetRFPreselRF2SwitchError());
            }
            finally
            {
                status.ClearRFPreselOverload();
                status.ClearRFPreselBypassSwitchError();
                status.ClearRFPreselRF2SwitchError();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void StepAttenuationIsWrittenInHalfDecibelBitsClampedAt15Point5AndOtherStepsAreRefused()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // 11.5 dB / 0.5 dB = 23 half-decibel steps.
                Step(hardwareManager, "ConductedControl.ConductedVarStepAtt=11.5");
                Assert.Equal(23ul, Latch(hardwareManager, "CondVarStepAtt"));
                // 20 dB is above the 15.5 dB ceiling and is clamped: 15.5 / 0.5 = 31.
                Step(hardwareManager, "ConductedControl.ConductedVarStepAtt=20");
                Assert.Equal(31ul, Latch(hardwareManager, "CondVarStepAtt"));
                // 3.3 dB is not a multiple of 0.5 dB; ThrowsAny followed by IsType pins the
                // exception to exactly ArgumentException, and the latch keeps the 31 written
                // before.
                Exception ex = Assert.ThrowsAny<Exception>(() => Step(hardwareManager, "ConductedControl.ConductedVarStepAtt=3.3"));
                Assert.IsType<ArgumentException>(ex);
                Assert.Equal(31ul, Latch(hardwareManager, "CondVarStepAtt"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheLisnUserPortByteFollowsLineAndHighPassOrTheCustomOutput()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                RFPreselLISNControl lisn = (RFPreselLISNControl)hardwareManager.GetHardware("RFPreselLISNControl", null);
                // Right after start-up, before any LISN setting, the user port latch reads 0x1f.
                Assert.Equal(0x1ful, Latch(hardwareManager, "UserPortWrite"));
                lisn.LISNType = LISNType.VPPLISN_50_UH;
                lisn.UserPortLine = UserPortLine.UP2;
                lisn.HighPassFilterMode = true;
                // With type, line UP2 and high-pass mode set, ProcessOutput writes 0x0d.
                lisn.ProcessOutput();
                Assert.Equal(0x0dul, Latch(hardwareManager, "UserPortWrite"));

                // With the custom port enabled, ProcessOutput writes CustomOutput unchanged,
                // whatever the type, line and high-pass settings.
                lisn.CustomUserPortEnabled = true;
                lisn.CustomOutput = 0x55;
                lisn.ProcessOutput();
                Assert.Equal(0x55ul, Latch(hardwareManager, "UserPortWrite"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
