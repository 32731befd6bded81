/*
 * Checks how gain elements (attenuators, preamps, IF gain and a paired attenuator stage) turn a dB
 * request into latch values and clamp or round requests outside their steps. It also checks the
 * settling time each write queues on the shared settling singleton and the pad switches counted in
 * the hardware statistics. Each test starts the hardware through TestHost, fetches elements by
 * name and shuts down in a finally block. Before a write whose settling is measured, the queue is
 * drained so the reading belongs to that write alone. AddAndInit adds elements built from XML to
 * the started hardware.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Set a gain element (attenuator, IF gain, preamp) in dB.</summary>
    public class GainTests
    {
        /// <summary>
        /// One shared instance for every test, so settling queued in one test stays queued until
        /// something waits it out; that is why several finally blocks wait before shutdown.
        /// </summary>
        private static HadsHardwareSettling Settling { get { return HadsHardwareSettling.Instance; } }

        /// <summary>Adds the objects of the XML to the started hardware, binds and initialises them.</summary>
        private static T[] AddAndInit<T>(HardwareManager hardwareManager, string xml) where T : LogicalMeasHW
        {
            // The fragment is wrapped in a Hardware root so several sibling elements can be built
            // in one call.
            LogicalMeasHW[] objects = TestHost.Construct("<Hardware>" + xml + "</Hardware>");
            StringBuilder errors = new StringBuilder();
            hardwareManager.AddHardware(objects, errors);
            // AddHardware reports problems into the builder rather than throwing, so an empty
            // string is the only sign that every object was accepted.
            Assert.Equal("", errors.ToString());
            // Every object is bound before any is initialised, so an Init that looks up a partner
            // from the same XML finds it already bound.
            foreach (LogicalMeasHW lhwo in objects) lhwo.Bind(hardwareManager);
            foreach (LogicalMeasHW lhwo in objects) lhwo.Init();
            // Only objects of type T come back, in XML order; callers taking [0] rely on that.
            return objects.OfType<T>().ToArray();
        }

        [Fact]
        public void AttenuatorsAndPreampWriteTheirLatchesQueueTheirSettlingAndCountPadSwitches()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Gain mech = (Gain)hardwareManager.GetHardware("MechAtten", null);
                Gain elec = (Gain)hardwareManager.GetHardware("ElecAtten", null);
                Gain preamp = (Gain)hardwareManager.GetHardware("RFPreamp", null);
                HardwareStatistics statistics = (HardwareStatistics)hardwareManager.GetHardware("HardwareStatistics", null);
                // Init presets the mechanical attenuator to 70 dB (every pad in) and the settling
                // time comes from row 1 of its cal file (0.02 s).
                Assert.Equal(63ul, hardwareManager.GetLatch("MechAttenPadValue").Value);
                Assert.Equal(20.0, mech.SettlingInMilliSecs);
                // The counters are cumulative over the host's life, so the test compares against
                // these starting values rather than absolutes.
                int pads10 = statistics.Atten10dB, pads20 = statistics.Atten20dB, pads30 = statistics.Atten30dB;

                // Drains earlier settling so the range check below measures only the 10 dB write.
                Settling.WaitForSettling(false, false);
                mech.CurrentValueInDB = 10;
                Assert.Equal(4ul, hardwareManager.GetLatch("MechAttenPadValue").Value);
                // The mechanical settling is 20 ms; the lower bound leaves room for time passing
                // between the write and the read.
                Assert.InRange(Settling.CurrentSettlingTimeSec(false, false), 0.010, 0.020);
                // A value between the steps takes the nearest step (20 dB), not latch 0 (no pads).
                mech.CurrentValueInDB = 19.6;
                Assert.Equal(16ul, hardwareManager.GetLatch("MechAttenPadValue").Value);
                mech.CurrentValueInDB = 20;
                Assert.Equal(16ul, hardwareManager.GetLatch("MechAttenPadValue").Value);
                // 90 dB is past the top step, so it is held at 70 dB, the all-pads latch.
                mech.CurrentValueInDB = 90;
                Assert.Equal(63ul, hardwareManager.GetLatch("MechAttenPadValue").Value);
                Assert.Equal(70.0, mech.CurrentValueInDB);
                // 70 -> 10 dB keeps the 10 dB pad in; 10 -> 20 dB swaps it for the 20 dB pad;
                // 20 -> 70 dB puts the 10 and 30 dB pads back in.
                Assert.Equal(pads10 + 2, statistics.Atten10dB);
                Assert.Equal(pads20 + 2, statistics.Atten20dB);
                Assert.Equal(pads30 + 2, statistics.Atten30dB);

                Settling.WaitForSettling(false, false);
                // The latch is the dB over 2 at 4 and 8 dB; 15 dB gives 5, the value of 10 dB at
                // that scale, so a request past the top step is held there.
                elec.CurrentValueInDB = 4;
                Assert.Equal(2ul, hardwareManager.GetLatch("ElecAttenStepValue").Value);
                // Electronic settling is far shorter than mechanical, between 0.1 and 1 ms here.
                Assert.InRange(Settling.CurrentSettlingTimeSec(false, false), 0.0001, 0.001);
                elec.CurrentValueInDB = 8;
                Assert.Equal(4ul, hardwareManager.GetLatch("ElecAttenStepValue").Value);
                elec.CurrentValueInDB = 15;
                Assert.Equal(5ul, hardwareManager.GetLatch("ElecAttenStepValue").Value);

                // The preamp is a single on/off switch with a fixed 20 dB gain: 35 dB still turns
                // it on and reads back as 20.
                preamp.CurrentValueInDB = 20;
                Assert.Equal(1ul, hardwareManager.GetLatch("RFPreampValue").Value);
                preamp.CurrentValueInDB = 0;
                Assert.Equal(0ul, hardwareManager.GetLatch("RFPreampValue").Value);
                preamp.CurrentValueInDB = 35;
                Assert.Equal(1ul, hardwareManager.GetLatch("RFPreampValue").Value);
                Assert.Equal(20.0, preamp.CurrentValueInDB);
            }
            finally
            {
                Settling.WaitForSettling(false, false);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void SettleNowWaitsAnUnchangedOrLockedSettingWritesNothingAndQueuesNothing()
        {
            HardwareManager hardwareManager = TestHost.Start();
            // Fetched outside the try block so the finally block can reach it to clear the lock.
            Gain preamp = (Gain)hardwareManager.GetHardware("RFPreamp", null);
            try
            {
                Settling.WaitForSettling(false, false);
                Stopwatch watch = Stopwatch.StartNew();
                // Passing true waits out the settling inline: at least 9 ms elapse and nothing is
                // left in the queue.
                preamp.SetCurrentValueInDB(20, true);
                Assert.True(watch.ElapsedMilliseconds >= 9);
                Assert.Equal(0.0, Settling.CurrentSettlingTimeSec(false, false));

                // Writing the value already set queues no settling.
                preamp.SetCurrentValueInDB(20, false);
                Assert.Equal(0.0, Settling.CurrentSettlingTimeSec(false, false));

                // While locked, the 0 dB write is ignored, so the latch keeps its 20 dB value of 1
                // and no settling is queued.
                preamp.Locked = true;
                preamp.CurrentValueInDB = 0;
                Assert.Equal(1ul, hardwareManager.GetLatch("RFPreampValue").Value);
                Assert.Equal(0.0, Settling.CurrentSettlingTimeSec(false, false));
            }
            finally
            {
                // Clears the lock set above before the hardware is shut down.
                preamp.Locked = false;
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheTwoSwitchPreampTurnsBothSwitchesOnForItsGain()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Gain preamp = (Gain)hardwareManager.GetHardware("UWPreamp", null);
                preamp.CurrentValueInDB = 20;
                Assert.Equal(1ul, hardwareManager.GetLatch("UWPreampLowSwitch").Value);
                Assert.Equal(1ul, hardwareManager.GetLatch("UWPreampHighSwitch").Value);
                Assert.Equal(20.0, preamp.CurrentValueInDB);
                // A negative request turns both switches off together; neither switch is left on
                // alone.
                preamp.CurrentValueInDB = -5;
                Assert.Equal(0ul, hardwareManager.GetLatch("UWPreampLowSwitch").Value);
                Assert.Equal(0ul, hardwareManager.GetLatch("UWPreampHighSwitch").Value);
            }
            finally
            {
                Settling.WaitForSettling(false, false);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheMinimumGainBypassesTheStage()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Gain gain = (Gain)hardwareManager.GetHardware("IFGain", null);
                gain.CurrentValueInDB = 12;
                Assert.Equal(2ul, hardwareManager.GetLatch("IFGainValue").Value);
                Assert.Equal(0ul, hardwareManager.GetLatch("IFGainBypassSwitch").Value);
                // Below the minimum the stage is bypassed: the value latch drops to 0 and the gain
                // reads back as 0 dB.
                gain.CurrentValueInDB = -1;
                Assert.Equal(1ul, hardwareManager.GetLatch("IFGainBypassSwitch").Value);
                Assert.Equal(0ul, hardwareManager.GetLatch("IFGainValue").Value);
                Assert.Equal(0.0, gain.CurrentValueInDB);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void PairedStagesLimitTheTotalAndCountTheFixedPadWhenTheTotalCrosses20dB()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                HardwareStatistics statistics = (HardwareStatistics)hardwareManager.GetHardware("HardwareStatistics", null);
                int before = statistics.FixedAtten;
                // The stages find each other by these names, so the example's objects of those
                // names make way. At power-on the mechanical latch holds 0, which is 20 dB; Init
                // goes to 10 dB and takes the fixed pad out.
                hardwareManager.RemoveHardware(new[] { "MechAttenuator", "ElecAttenuator" }, new System.Text.StringBuilder());
                AddAndInit<LogicalMeasHW>(hardwareManager,
                    "<MechAttenuatorLiteRev1><Name>MechAttenuator</Name><ValueLatch><Name>MechAttenLiteValue</Name></ValueLatch></MechAttenuatorLiteRev1>" +
                    "<ElecAttenuatorLiteRev1><Name>ElecAttenuator</Name><ValueLatch><Name>ElecAttenLiteValue</Name></ValueLatch></ElecAttenuatorLiteRev1>");
                Gain mech = (Gain)hardwareManager.GetHardware("MechAttenuator", null);
                Gain elec = (Gain)hardwareManager.GetHardware("ElecAttenuator", null);
                Assert.Equal(42ul, hardwareManager.GetLatch("MechAttenLiteValue").Value);
                // The fixed pad is counted once per crossing of the 20 dB total: Init moves from
                // 20 to 10 dB (+1), 30 dB crosses upward (+2), 40 dB stays above (still +2).
                Assert.Equal(before + 1, statistics.FixedAtten);

                mech.CurrentValueInDB = 30;
                Assert.Equal(10ul, hardwareManager.GetLatch("MechAttenLiteValue").Value);
                Assert.Equal(before + 2, statistics.FixedAtten);
                mech.CurrentValueInDB = 40;
                Assert.Equal(before + 2, statistics.FixedAtten);

                // 40 + 15 is over the 50 dB total: the electronic part is cut to 10 dB and the
                // mechanical stage gets the total.
                elec.CurrentValueInDB = 15;
                Assert.Equal(10.0, elec.CurrentValueInDB);
                Assert.Equal(30ul, hardwareManager.GetLatch("MechAttenLiteValue").Value);
                // The total falls from 50 to 4 + 10 = 14 dB, crossing 20 dB downward, so the
                // fixed-pad count rises a third time.
                mech.CurrentValueInDB = 4;
                Assert.Equal(36ul, hardwareManager.GetLatch("MechAttenLiteValue").Value);
                Assert.Equal(before + 3, statistics.FixedAtten);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithoutTheFsaOptionTheElectronicAttenuatorIsNotOfferedAndSettlesByTheBitsThatChange()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The host's part: the product with the option codes it hands in (none).
                PathModelOptions.Instance.Build(TestHost.Dir, "Example", "Example", new string[0], "EX0000001");
                HwCapabilitiesCalFile capabilities = (HwCapabilitiesCalFile)AlignDataFactory.Instance.GetCalFile("HWCapabilities");
                HwCapabilitiesCalFile.HwCapabilitiesRow row = capabilities.GetRow();
                // Setting the capability true here lets the assertions after Init show that Init
                // overrides it.
                row.EAtten = true;
                capabilities.SetRow(row);

                EconomyElectronicAttenuatorRev1 atten = AddAndInit<EconomyElectronicAttenuatorRev1>(hardwareManager,
                    "<EconomyRFPreampGainRev1><Name>RFPreampGain</Name><LowSwitchLatch><Name>RFPreampLowSwitch</Name></LowSwitchLatch>" +
                    "<HighSwitchLatch><Name>RFPreampHighSwitch</Name></HighSwitchLatch><LowPreEnableLatch><Name>RFPreampEnable</Name></LowPreEnableLatch></EconomyRFPreampGainRev1>" +
                    "<EconomyElectronicAttenuatorRev1><Name>EAtten</Name><LowBandElecAttLatch><Name>EAttenValue</Name></LowBandElecAttLatch>" +
                    "<SettlingInMilliSecsLowBandAtt2dB>3</SettlingInMilliSecsLowBandAtt2dB><SettlingInMilliSecsLowBandAtt4dB>6</SettlingInMilliSecsLowBandAtt4dB></EconomyElectronicAttenuatorRev1>")[0];
                // After Init without the option, the row reads false with a 7.5 GHz limit, even
                // though true was written before.
                Assert.False(capabilities.GetRow().EAtten);
                Assert.Equal(7.5e9, capabilities.GetRow().EAttenMaxFreq);

                // 4 dB is latch 2 (the 2 dB bit); 6 dB is latch 4: both bits change, so the
                // longer settling of the two is queued. The preamp's switches are set for the
                // attenuator first.
                Settling.WaitForSettling(false, false);
                atten.CurrentValueInDB = 4;
                Assert.Equal(2ul, hardwareManager.GetLatch("EAttenValue").Value);
                Assert.Equal(2ul, hardwareManager.GetLatch("RFPreampLowSwitch").Value);
                Assert.Equal(2ul, hardwareManager.GetLatch("RFPreampHighSwitch").Value);
                Settling.WaitForSettling(false, false);
                atten.CurrentValueInDB = 6;
                Assert.Equal(4ul, hardwareManager.GetLatch("EAttenValue").Value);
                // The XML gives 3 ms for the 2 dB bit and 6 ms for the 4 dB bit; both bits change,
                // so the larger 6 ms is queued, and the window allows for time elapsed since the
                // write.
                Assert.InRange(Settling.CurrentSettlingTimeSec(false, false), 0.004, 0.006);
                // 20 dB is past the top step and is held at 8 dB (latch 6), which reads back as
                // 8.0.
                atten.CurrentValueInDB = 20;
                Assert.Equal(6ul, hardwareManager.GetLatch("EAttenValue").Value);
                Assert.Equal(8.0, atten.CurrentValueInDB);
                // Below the first 2 dB step the attenuator takes its minimum latch value.
                atten.CurrentValueInDB = 1;
                Assert.Equal(0ul, hardwareManager.GetLatch("EAttenValue").Value);
            }
            finally
            {
                Settling.WaitForSettling(false, false);
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
