using System;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using HADS;
using HADS.SigAcq;
using Xunit;

namespace HadsTests
{
    /// <summary>Configure, arm and verify acquisition triggers and compute the system delays.</summary>
    public class TriggerTests
    {
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        private static T Get<T>(HardwareManager hardwareManager, string name) where T : LogicalMeasHW
        {
            return (T)hardwareManager.GetHardware(name, null);
        }

        private static SacqTriggerConfig Config(TriggerSource source, double level, bool slopeInvert)
        {
            SacqTriggerConfig config = new SacqTriggerConfig();
            config.TriggerType = source;
            config.TriggerLevel = level;
            config.TriggerSlopeInvert = slopeInvert;
            config.AutoTrigger = 0.01;
            return config;
        }

        [Fact]
        public void ExternalAndVideoTriggersAreSetUpArmedAndVerifiedAndTheirDelaysComputed()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                ToronadoTrigger trigger = Get<ToronadoTrigger>(hardwareManager, "ToronadoTrigger");

                // External trigger 1, 1.5 V, falling edge, 1 us holdoff: the DIF routes and levels it,
                // the sweep trigger takes it from the DIF; both wait for the LO to settle.
                SacqTriggerConfig external = Config(TriggerSource.ExtTrigger1, 1.5, true);
                external.TriggerHoldoff = 1e-6;
                Assert.True(trigger.SetupTrigger(external, null));
                Assert.Equal(1ul, Latch(hardwareManager, "DifExtExtSweepTrigMux"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifExtExtSweepTrigInv"));
                Assert.Equal(166ul, Latch(hardwareManager, "DifExtExtTrigLevel1"));
                Assert.Equal(8ul, Latch(hardwareManager, "DifExtExtSweepArmMux"));
                Assert.Equal(3ul, Latch(hardwareManager, "DifTrgSweepTrigMux"));
                Assert.Equal(30ul, Latch(hardwareManager, "DifTrgTriggerHoldoff"));
                Assert.True(trigger.ArmTrigger(external, null));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, trigger.VerifyTrigger(external, null));
                Assert.True(trigger.ShutdownTrigger(external));

                // The video trigger at -30 dBm, rising edge: internal to the sweep trigger (the DIF
                // mux is off); arming writes the magnitude levels with 170 counts of hysteresis below.
                SacqTriggerConfig video = Config(TriggerSource.TriggerAnaI, -30, false);
                video.TrigData = SacqTriggerConfig.TrigDataType.LogMag;
                video.VideoOffset = -100;
                video.VideoScale = 0.01 / 65536;
                Assert.True(trigger.SetupTrigger(video, null));
                Assert.Equal(0ul, Latch(hardwareManager, "DifExtExtSweepTrigMux"));
                Assert.Equal(0ul, Latch(hardwareManager, "DifTrgSweepTrigMux"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifPreVbwTrigMode"));
                Assert.True(trigger.ArmTrigger(video, null));
                Assert.Equal(7000ul, Latch(hardwareManager, "DifTrgMagTrgHiLvl"));
                Assert.Equal(6830ul, Latch(hardwareManager, "DifTrgMagTrgLoLvl"));
                Assert.Equal(SacqReturnCODE.sacqReturnOK, trigger.VerifyTrigger(video, null));

                // The delays: the sweep trigger's input path delays (TriggerDelays) and the IQ
                // trigger latency, the full-bandwidth system delay plus the trigger, front end and
                // preselector delays.
                Assert.Equal(120e-9, trigger.GetSystemDelay(TriggerSource.ExtTrigger1), 15);
                Assert.Equal(45e-9, trigger.GetSystemDelay(TriggerSource.TriggerAnaI), 15);
                SystemDelayCompensator delays = Get<SystemDelayCompensator>(hardwareManager, "SystemDelayCompensator");
                FESignalRoute frontEnd = Get<FESignalRoute>(hardwareManager, "FESignalRoute");
                double expected = 2.5e-6 + 120e-9 + frontEnd.SystemDelay
                    + (frontEnd.MixFreqBandRoute > MixFreqBandRouteSelectEnum.RFBand0 ? Get<Preselector>(hardwareManager, "Preselector").SystemDelay : 0);
                Assert.Equal(expected, delays.GetIQTriggerLatency(IFTypes.Full, TriggerSource.ExtTrigger1), 15);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheSharedTriggerManagerLendsEachLineAndGateToOneOwner()
        {
            SharedTriggerManager manager = SharedTriggerManager.Instance;
            SharedCardCageTrigger a = manager.RequestSharedCardCageTriggerLine("OwnerA");
            SharedCardCageTrigger b = manager.RequestSharedCardCageTriggerLine("OwnerB");
            try
            {
                Assert.Equal(SharedCardCageTrigger.Gaz2Trig_1, a);
                Assert.Equal(SharedCardCageTrigger.Gaz2Trig_2, b);
                // An owner asking again keeps its line; a third user gets none.
                Assert.Equal(SharedCardCageTrigger.Gaz2Trig_2, manager.RequestSharedCardCageTriggerLine("OwnerB"));
                Assert.Equal(SharedCardCageTrigger.None, manager.RequestSharedCardCageTriggerLine("OwnerC"));
                // Only the owner frees a line.
                manager.ReleaseSharedCardCageTriggerLine("OwnerC", a);
                Assert.Equal(SharedCardCageTrigger.Gaz2Trig_1, manager.GetSCCTByUserName("OwnerA"));
                manager.ReleaseSharedCardCageTriggerLine("OwnerA", a);
                Assert.Equal(SharedCardCageTrigger.None, manager.GetSCCTByUserName("OwnerA"));
                // Asking again, the owner of the second line keeps it; the freed first line goes to the next user.
                Assert.Equal(SharedCardCageTrigger.Gaz2Trig_2, manager.RequestSharedCardCageTriggerLine("OwnerB"));
                Assert.Equal(SharedCardCageTrigger.Gaz2Trig_1, manager.RequestSharedCardCageTriggerLine("OwnerC"));

                ExtTrigOutGate arm = manager.RequestExtTrigOutGate("OwnerA");
                Assert.Equal(ExtTrigOutGate.ExtArmGate, arm);
                Assert.Equal(ExtTrigOutGate.ExtTrigGate, manager.RequestExtTrigOutGate("OwnerB"));
                Assert.Equal(ExtTrigOutGate.None, manager.RequestExtTrigOutGate("OwnerC"));
                manager.ReleaseExtTrigOutGate("OwnerB", arm);
                Assert.Equal(ExtTrigOutGate.None, manager.RequestExtTrigOutGate("OwnerC"));
                // Asking again, the owner of the trigger gate keeps it; the freed arm gate goes to the next user.
                manager.ReleaseExtTrigOutGate("OwnerA", arm);
                Assert.Equal(ExtTrigOutGate.ExtTrigGate, manager.RequestExtTrigOutGate("OwnerB"));
                Assert.Equal(ExtTrigOutGate.ExtArmGate, manager.RequestExtTrigOutGate("OwnerC"));
            }
            finally
            {
                foreach (string user in new[] { "OwnerA", "OwnerB", "OwnerC" })
                {
                    manager.ReleaseSharedCardCageTriggerLine(user, SharedCardCageTrigger.Gaz2Trig_1);
                    manager.ReleaseSharedCardCageTriggerLine(user, SharedCardCageTrigger.Gaz2Trig_2);
                    manager.ReleaseExtTrigOutGate(user, ExtTrigOutGate.ExtArmGate);
                    manager.ReleaseExtTrigOutGate(user, ExtTrigOutGate.ExtTrigGate);
                }
            }
        }

        [Fact]
        public void TheDifRoutesEachSourceWithItsPolarityLevelAndSettledArm()
        {
            HardwareManager hardwareManager = TestHost.Start();
            SharedTriggerManager manager = SharedTriggerManager.Instance;
            try
            {
                DifTrigger dif = Get<DifTrigger>(hardwareManager, "DifTrigger");

                // Levels are clamped to the 8-bit DAC.
                Assert.True(dif.SetupTrigger(Config(TriggerSource.ExtTrigger2, 10, false)));
                Assert.Equal(2ul, Latch(hardwareManager, "DifExtExtSweepTrigMux"));
                Assert.Equal(255ul, Latch(hardwareManager, "DifExtExtTrigLevel2"));
                Assert.Equal(0ul, Latch(hardwareManager, "DifExtExtSweepTrigInv"));
                dif.SetupTrigger(Config(TriggerSource.ExtTrigger2, -10, false));
                Assert.Equal(0ul, Latch(hardwareManager, "DifExtExtTrigLevel2"));

                // The RF burst path inverts the other way; its burst carrier gain DAC follows the
                // cal file curve of the detector's level: -20 dBm + front-end gain 9.63 - factor 2
                // + the AIF attenuator's reference 10 - 3 = -5.37 dB, 100 - 10.74 + 2.88 = 92.
                Assert.True(dif.SetupTrigger(Config(TriggerSource.RfBurstTrig, -20, false)));
                Assert.Equal(6ul, Latch(hardwareManager, "DifExtExtSweepTrigMux"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifExtExtSweepTrigInv"));
                Assert.Equal(92ul, Latch(hardwareManager, "BctGainDac"));
                dif.SetupTrigger(Config(TriggerSource.RfBurstTrig, -40, false));
                Assert.Equal(114ul, Latch(hardwareManager, "BctGainDac"));
                // Any other source resets the burst DAC to its minimum.
                dif.SetupTrigger(Config(TriggerSource.ExtTrigger1, 0, false));
                Assert.Equal(0ul, Latch(hardwareManager, "BctGainDac"));

                // A frame trigger synchronised to a borrowed card-cage line listens on that line.
                SacqTriggerConfig frame = Config(TriggerSource.Frame, 0, false);
                frame.FrameSyncMode = PeriodTrigSyncSource.CardCageTrigger;
                manager.RequestSharedCardCageTriggerLine("Other");
                frame.CurrentCardCageTrigger = manager.RequestSharedCardCageTriggerLine("Frame");
                Assert.True(dif.SetupTrigger(frame));
                Assert.Equal(4ul, Latch(hardwareManager, "DifExtExtSweepTrigMux"));

                // Without sync the settled condition is folded into the trigger mux code.
                SacqTriggerConfig noSync = Config(TriggerSource.CardCageTrig1, 0, false);
                noSync.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;
                Assert.True(dif.SetupTrigger(noSync));
                Assert.Equal(3ul + 8ul, Latch(hardwareManager, "DifExtExtSweepTrigMux"));
                Assert.Equal(0ul, Latch(hardwareManager, "DifExtExtSweepArmMux"));

                // A source the DIF does not drive turns its mux off and reports failure.
                Assert.False(dif.SetupTrigger(Config(TriggerSource.TriggerAnaI, 0, false)));
                Assert.Equal(0ul, Latch(hardwareManager, "DifExtExtSweepTrigMux"));
            }
            finally
            {
                manager.ReleaseSharedCardCageTriggerLine("Other", SharedCardCageTrigger.Gaz2Trig_1);
                manager.ReleaseSharedCardCageTriggerLine("Frame", SharedCardCageTrigger.Gaz2Trig_2);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheB2TriggerSynchronizesOptimallyOnlyWhenEveryChannelTakesTheAdcI()
        {
            HardwareManager hardwareManager = TestHost.Start();
            object basic = SyncScopes.SynchronizeBasic, optimal = SyncScopes.SynchronizeOptimal;
            try
            {
                SyncScopes.SynchronizeBasic = "Basic";
                SyncScopes.SynchronizeOptimal = "Optimal";
                B2Trigger trigger = Get<B2Trigger>(hardwareManager, "B2Trigger");
                Receiver receiver = Get<ReceiverApiWrapper>(hardwareManager, "BBIQReceiverApiWrapper").ReceiverApi;
                foreach (ReceiverChannel channel in receiver.Channels)
                    channel.InputDataSelect = ReceiverChannel.DataSelection.AdcI;
                Assert.True(trigger.SetupTrigger(Config(TriggerSource.Input_1, 0, false), 0, new AbortHandler()));
                Assert.Equal("Optimal", receiver.SyncScope);
                // One channel on another input: basic sync for all.
                receiver.Channels[1].InputDataSelect = ReceiverChannel.DataSelection.Off;
                Assert.True(trigger.SetupTrigger(Config(TriggerSource.Input_1, 0, false), 0, new AbortHandler()));
                Assert.Equal("Basic", receiver.SyncScope);
            }
            finally
            {
                SyncScopes.SynchronizeBasic = basic;
                SyncScopes.SynchronizeOptimal = optimal;
                hardwareManager.ShutdownHardware();
            }
        }

        /// <summary>Adds and binds a real-time SA receiver trigger on the wideband receiver, whose receiver it gives back.</summary>
        private static FeldsparRealTimeSAReceiverTrigger RtsaTrigger(HardwareManager hardwareManager, out Receiver receiver)
        {
            LogicalMeasHW[] objects = TestHost.Construct("<Hardware><FeldsparRealTimeSAReceiverTrigger><Name>RtsaReceiverTrigger</Name>"
                + "<RxApiWrapper>FeldsparWBDIFReceiverApiWrapper</RxApiWrapper><RTSAReceiver>FeldsparWBDIFReceiver</RTSAReceiver></FeldsparRealTimeSAReceiverTrigger></Hardware>");
            hardwareManager.AddHardware(objects, new System.Text.StringBuilder());
            FeldsparRealTimeSAReceiverTrigger trigger = (FeldsparRealTimeSAReceiverTrigger)objects[0];
            trigger.Bind(hardwareManager);
            receiver = Get<ReceiverApiWrapper>(hardwareManager, "FeldsparWBDIFReceiverApiWrapper").ReceiverApi;
            return trigger;
        }

        [Fact]
        public void TheRealTimeSAReceiverTriggerSetsUpATriggerConfigWithoutSlices()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Receiver receiver;
                FeldsparRealTimeSAReceiverTrigger trigger = RtsaTrigger(hardwareManager, out receiver);

                // A plain trigger config (not the real-time SA one) still sets up the magnitude trigger.
                trigger.SetupInternalTrigger(Config(TriggerSource.MagnitudeTrigger, -20, false), 0, new AbortHandler());
                Assert.Equal(ReceiverChannel.TriggerSources.Level, receiver.Channels[0].TriggerSource);
                Assert.True(receiver.RTSA.PvTMagnitudeTrigger);
                // The external setup gives the caller's trigger delay back.
                SacqTriggerConfig external = Config(TriggerSource.ExternalA, 1, false);
                external.TriggerDelaySec = 1e-6;
                trigger.SetupExternalTrigger(external, 0, new AbortHandler());
                Assert.Equal(1e-6, external.TriggerDelaySec);
                Assert.False(receiver.RTSA.PvTMagnitudeTrigger);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        /// <summary>An abort handler whose abort event is set; it counts the events handed out and not given back.</summary>
        private class CountingAbortHandler : AbortHandler
        {
            public int Held;
            private readonly System.Threading.AutoResetEvent m_Event = new System.Threading.AutoResetEvent(true);
            public override System.Threading.AutoResetEvent getAbortEvent(ref bool abortFlag) { Held++; return m_Event; }
            public override void releaseAbortEvent() { Held--; }
        }

        [Fact]
        public void AnAbortedPreTriggerSearchOfTheRealTimeSAReceiverTriggerGivesItsAbortEventBack()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                Receiver receiver;
                FeldsparRealTimeSAReceiverTrigger trigger = RtsaTrigger(hardwareManager, out receiver);

                // A pre-trigger of one slice, auto swapping, no FMT: the trigger came, and the search
                // for its slice is aborted. Every abort event taken is given back.
                receiver.Channels[0].TriggerFMTCondition = ReceiverChannel.TriggerConditionsForFMT.TriggerDisabled;
                receiver.RTSA.AutoSwapping = true;
                receiver.RTSA.TriggerDelaySlices = -1;
                receiver.RaiseEvent(ReceiverEvents.ADCTriggered);
                CountingAbortHandler abort = new CountingAbortHandler();
                Assert.Equal(SacqReturnCODE.sacqReturnABORTED, trigger.VerifyTrigger(abort, 0, 1000));
                Assert.Equal(0, abort.Held);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithoutItsTriggerModeCalDataTheRFBurstTriggerLeavesItsLevelDacAtTheMaximum()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                LogicalMeasHW[] objects = TestHost.Construct("<Hardware><Dac12Bit><Name>IFMuxRFBurstTrigLevelDac</Name><DacLatch><Name>LO2SweptPowerControlDac</Name></DacLatch></Dac12Bit>"
                    + "<IFMuxSignalRoute><Name>IFMuxSignalRoute</Name><m_IFMuxArbIFVcoFreq><Name>BctGainDac</Name></m_IFMuxArbIFVcoFreq></IFMuxSignalRoute>"
                    + "<RFBurstTrigger><Name>RFBurstTrigger</Name><m_BctTriggerDacReadBack><Name>BctTriggerDac</Name></m_BctTriggerDacReadBack>"
                    + "<m_RelBctTriggerEnable><Name>BctTriggerDac</Name></m_RelBctTriggerEnable><m_RelBctTriggerLevel><Name>BctTriggerDac</Name></m_RelBctTriggerLevel>"
                    + "<m_RelBctTriggerPeakHoldTime><Name>BctTriggerDac</Name></m_RelBctTriggerPeakHoldTime>"
                    + "<m_RelBctTriggerPeakHoldClear><Name>BctTriggerDac</Name></m_RelBctTriggerPeakHoldClear></RFBurstTrigger></Hardware>");
                hardwareManager.AddHardware(objects, new System.Text.StringBuilder());
                foreach (LogicalMeasHW lhwo in objects) lhwo.Bind(hardwareManager);
                RFBurstTrigger trigger = (RFBurstTrigger)objects[2];

                // No IFMuxRFBurst*TriggerMode cal file: no table to step through, at -20 dBm or +20 dBm.
                trigger.RFBurstTriggerDac = 100;
                trigger.SetRFBurstTriggerLevel(-20);
                Assert.Equal(4095, trigger.RFBurstTriggerDac);
                trigger.RFBurstTriggerDac = 100;
                trigger.SetRFBurstTriggerLevel(20);
                Assert.Equal(4095, trigger.RFBurstTriggerDac);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheAuxWidebandTriggerGivesTheLoDitherAlignmentDelayAndTriggerDelayOfItsDriver()
        {
            HardwareManager hardwareManager = TestHost.Start();
            Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter saved = Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.Instance;
            try
            {
                Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.Instance = new Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter
                    { Connected = true, LODitherAlignmentDelay = 5, LODitherTriggerTDiff = 7 };
                LogicalMeasHW[] objects = TestHost.Construct("<Hardware><AuxWBDIFReceiver><Name>AuxWBDIFReceiver</Name></AuxWBDIFReceiver>"
                    + "<AuxWBDIFTrigger><Name>AuxWBDIFTrigger</Name></AuxWBDIFTrigger></Hardware>");
                hardwareManager.AddHardware(objects, new System.Text.StringBuilder());
                foreach (LogicalMeasHW lhwo in objects) lhwo.Bind(hardwareManager);
                objects[0].Init();
                AuxWBDIFTrigger trigger = (AuxWBDIFTrigger)objects[1];
                Assert.Equal(5u, trigger.GetLoDitherAlignmentDelayValue());
                Assert.Equal(7u, trigger.LoDitherTriggerDelaySetting);
            }
            finally
            {
                Keysight.Physics.IVIDriverAdapter.MD2DriverAdapter.Instance = saved;
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithNoTriggerTheSweepIsStartedByTheAutoTrigger()
        {
            HardwareManager hardwareManager = TestHost.Start();
            HwMgr.Devices.DriverDevice board = HwMgr.HardwareManager.Instance.GetDriverDevice(@"\\.\Toronado");
            try
            {
                ToronadoTrigger trigger = Get<ToronadoTrigger>(hardwareManager, "ToronadoTrigger");
                SacqTriggerConfig external = Config(TriggerSource.ExtTrigger1, 1, false);
                Assert.True(trigger.SetupTrigger(external, null));
                // The sweep trigger interrupt (0x20) does not come.
                board.HeldInterrupts = 0x20;
                Assert.Equal(SacqReturnCODE.sacqReturnAUTOTRIGGERED, trigger.VerifyTrigger(external, null));
                // The trigger source is disabled and the sweep started by software (edge mode).
                Assert.Equal(0xFul, Latch(hardwareManager, "DifTrgSweepTrigMux"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifTrgSweepTrigMode"));
            }
            finally
            {
                board.HeldInterrupts = 0;
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void SystemDelaysLeaveOutThePathForUncompensatedTriggersAndAlwaysAddTheExtraDelay()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SystemDelayCompensator delays = Get<SystemDelayCompensator>(hardwareManager, "SystemDelayCompensator");
                delays.ExtraDelay = 1e-9;
                Assert.Equal(1e-9, delays.GetIQTriggerLatency(IFTypes.Full, TriggerSource.ExternalPerSweep), 15);
                Assert.Equal(1e-9, delays.GetIQTriggerLatency(IFTypes.Full, TriggerSource.Immediate), 15);
                // The wideband DC bypass path takes cal row 3 and the wideband IF route's delay, not
                // the narrowband IF route.
                double wideband = delays.GetIQTriggerLatency(IFTypes.DCBypassWideband, TriggerSource.TriggerAnaI);
                double full = delays.GetIQTriggerLatency(IFTypes.Full, TriggerSource.TriggerAnaI);
                Assert.Equal(0.8e-6 - 2.5e-6 + Get<Aif255SignalRoute>(hardwareManager, "WideBandAifSignalRoute").SystemDelay, wideband - full, 15);
                // From the start: the full path's delay (cal row 1), the trigger input's and the front
                // end's (band 0: no preselector); the default start has no analog IF route (prefilter).
                // A per-sweep external trigger takes only the trigger input's delay.
                string[] steps = TestHost.Run(hardwareManager, "SystemDelayCompensator.GetSystemDelay(ExtTrigger1)", "SystemDelayCompensator.GetSystemDelay(ExternalPerSweep)");
                Assert.Equal(2.5e-6 + 120e-9 + Get<FESignalRoute>(hardwareManager, "FESignalRoute").SystemDelay, double.Parse(steps[0], System.Globalization.CultureInfo.InvariantCulture), 15);
                Assert.Equal(Get<ToronadoTrigger>(hardwareManager, "ToronadoTrigger").GetSystemDelay(TriggerSource.ExternalPerSweep), double.Parse(steps[1], System.Globalization.CultureInfo.InvariantCulture), 15);
                // The frequency mask trigger compensation is the negated cal line.
                Assert.Equal(-(2 * 1e-8 + 5e-9), delays.GetFMTTriggerDelayCompensation(1e-8), 15);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
