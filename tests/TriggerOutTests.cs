using System;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Route Trigger 1/2 Out, PXI trigger out and the shared card-cage lines.</summary>
    public class TriggerOutTests
    {
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        private static T Get<T>(HardwareManager hardwareManager, string name) where T : LogicalMeasHW
        {
            return (T)hardwareManager.GetHardware(name, null);
        }

        private static TriggerOutConfig Config(TriggerOutConfig.TriggerOutDataType data, TriggerSource source, TriggerOutType type, TriggerOutPolarity polarity)
        {
            TriggerOutConfig config = new TriggerOutConfig();
            config.TriggerOutDataSetting = data;
            config.TriggerSourceSetting = source;
            config.TriggerOutSetting = type;
            config.TriggerOutPolaritySetting = polarity;
            return config;
        }

        /// <summary>The wideband receiver's API, made as the receiver's Init makes it.</summary>
        private static Receiver WidebandReceiver(HardwareManager hardwareManager)
        {
            ReceiverApiWrapper wrapper = Get<ReceiverApiWrapper>(hardwareManager, "FeldsparWBDIFReceiverApiWrapper");
            wrapper.InstantiateReceiverApi(HardwareType.Wideband);
            return wrapper.ReceiverApi;
        }

        [Fact]
        public void AReceiverDrivenTriggerOutBorrowsACardCageLineAndGateAndGivesThemBack()
        {
            HardwareManager hardwareManager = TestHost.Start();
            SharedTriggerManager shared = SharedTriggerManager.Instance;
            TriggerOutManager manager = Get<TriggerOutManager>(hardwareManager, "TriggerOutManager");
            try
            {
                Receiver receiver = WidebandReceiver(hardwareManager);
                manager.SetupTrigger1Out(Config(TriggerOutConfig.TriggerOutDataType.WBIQ, TriggerSource.IF_I_Trigger, TriggerOutType.Internal, TriggerOutPolarity.Negative));

                // The receiver drives its IF trigger, inverted, onto card-cage line 1; the DIF's
                // gate arm listens on that line and Trigger 1 Out passes the unsynchronised gate.
                Assert.Equal(SharedCardCageTrigger.Gaz2Trig_1, shared.GetSCCTByUserName("WBDIFTriggerOut1"));
                Assert.True(receiver.TriggerOutput[1].Invert);
                Assert.Equal(3ul, Latch(hardwareManager, "DifExtExtGateArmMux"));
                Assert.Equal((ulong)TriggerOutRouter.TrigOutputMux.GateArmNotSynched, Latch(hardwareManager, "DifTrgOutTriggerOneOutMux"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifTrgOutTriggerOneOutEnable"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifTrgOutTriggerOneOutPolarity"));
                // The arm gate is lent to the same owner, so another user gets the trigger gate.
                Assert.Equal(ExtTrigOutGate.ExtTrigGate, shared.RequestExtTrigOutGate("Other"));
                shared.ReleaseExtTrigOutGate("Other", ExtTrigOutGate.ExtTrigGate);

                // Turning the output off masks the receiver's output and gives the line and gate back.
                manager.SetupTrigger1Out(Config(TriggerOutConfig.TriggerOutDataType.WBIQ, TriggerSource.IF_I_Trigger, TriggerOutType.TriggerOutHardwareReset, TriggerOutPolarity.Normal));
                Assert.Equal(SharedCardCageTrigger.None, shared.GetSCCTByUserName("WBDIFTriggerOut1"));
                Assert.Equal(0, receiver.TriggerOutput[1].Mask);
                Assert.Equal(0ul, Latch(hardwareManager, "DifTrgOutTriggerOneOutEnable"));
                Assert.Equal(ExtTrigOutGate.ExtArmGate, shared.RequestExtTrigOutGate("Other"));
                Assert.Equal(TriggerOutType.TriggerOutHardwareReset, manager.CurrentTrigger1OutConfig.TriggerOutSetting);
            }
            finally
            {
                shared.ReleaseExtTrigOutGate("Other", ExtTrigOutGate.ExtArmGate);
                shared.ReleaseSharedCardCageTriggerLine("WBDIFTriggerOut1", SharedCardCageTrigger.Gaz2Trig_1);
                shared.ReleaseExtTrigOutGate("WBDIFTriggerOut1", ExtTrigOutGate.ExtArmGate);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheT2SweepTriggerGivesBackTheCardCageLineOfAStreamMark()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                HADS.SigAcq.ToronadoTrigger trigger = Get<HADS.SigAcq.ToronadoTrigger>(hardwareManager, "ToronadoTrigger");
                Assert.Equal(SharedCardCageTrigger.Gaz2Trig_1, trigger.SetupDifTriggerLine(TriggerSource.External1, 1.0));
                trigger.ShutdownDifTriggerLine();
                Assert.Equal(SharedCardCageTrigger.None, SharedTriggerManager.Instance.GetSCCTByUserName("ToronadoTrigger"));
            }
            finally
            {
                SharedTriggerManager.Instance.ReleaseSharedCardCageTriggerLine("ToronadoTrigger", SharedCardCageTrigger.Gaz2Trig_1);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void WithBothLinesTakenTheOutputIsEnabledButNotRoutedAndItsGateStaysLentUntilOff()
        {
            HardwareManager hardwareManager = TestHost.Start();
            SharedTriggerManager shared = SharedTriggerManager.Instance;
            TriggerOutManager manager = Get<TriggerOutManager>(hardwareManager, "TriggerOutManager");
            shared.RequestSharedCardCageTriggerLine("OwnerA");
            shared.RequestSharedCardCageTriggerLine("OwnerB");
            try
            {
                WidebandReceiver(hardwareManager);
                manager.SetupTrigger1Out(Config(TriggerOutConfig.TriggerOutDataType.WBIQ, TriggerSource.IF_I_Trigger, TriggerOutType.Internal, TriggerOutPolarity.Normal));
                Assert.Equal(1ul, Latch(hardwareManager, "DifTrgOutTriggerOneOutEnable"));
                Assert.NotEqual((ulong)TriggerOutRouter.TrigOutputMux.GateArmNotSynched, Latch(hardwareManager, "DifTrgOutTriggerOneOutMux"));
                Assert.Equal(0ul, Latch(hardwareManager, "DifExtExtGateArmMux"));
                Assert.Equal(ExtTrigOutGate.ExtTrigGate, shared.RequestExtTrigOutGate("OwnerC"));
                shared.ReleaseExtTrigOutGate("OwnerC", ExtTrigOutGate.ExtTrigGate);

                manager.SetupTrigger1Out(Config(TriggerOutConfig.TriggerOutDataType.WBIQ, TriggerSource.IF_I_Trigger, TriggerOutType.TriggerOutHardwareReset, TriggerOutPolarity.Normal));
                Assert.Equal(ExtTrigOutGate.ExtArmGate, shared.RequestExtTrigOutGate("OwnerC"));
                // The lines of the other users were not touched.
                Assert.Equal(SharedCardCageTrigger.Gaz2Trig_1, shared.GetSCCTByUserName("OwnerA"));
                Assert.Equal(SharedCardCageTrigger.Gaz2Trig_2, shared.GetSCCTByUserName("OwnerB"));
            }
            finally
            {
                shared.ReleaseExtTrigOutGate("OwnerC", ExtTrigOutGate.ExtArmGate);
                shared.ReleaseExtTrigOutGate("WBDIFTriggerOut1", ExtTrigOutGate.ExtArmGate);
                shared.ReleaseSharedCardCageTriggerLine("OwnerA", SharedCardCageTrigger.Gaz2Trig_1);
                shared.ReleaseSharedCardCageTriggerLine("OwnerB", SharedCardCageTrigger.Gaz2Trig_2);
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ABasebandTriggerOutIsRoutedByTheB2BoardThroughTheDigitalIfOutputs()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                // The start's @trigOutBBIQ (B2 TriggerArm of external trigger 1, inverted): the B2 board muxes
                // external trigger 1 onto its arm gate out, the DIF's gate arm takes it from card-cage line 1
                // (DifTrigMux.CardTrig1) and Trigger 1 Out passes it, enabled and inverted.
                TestHost.Run(hardwareManager, "TriggerOutManager.SetupTrigger1Out(@trigOutBBIQ)");
                string[] out1 = { "BBIQDigitalTrig1Mux", "BBIQTrig1OutMux", "DifExtExtGateArmMux", "DifTrgOutTriggerOneOutMux", "DifTrgOutTriggerOneOutEnable", "DifTrgOutTriggerOneOutPolarity" };
                Assert.Equal(new ulong[] { (ulong)TriggerSourceMux.ExternalTrig, 23, 3, 23, 1, 1 }, out1.Select(name => Latch(hardwareManager, name)));

                // The same type from the line trigger: the changed source routes the board's mux again.
                TriggerOutManager manager = Get<TriggerOutManager>(hardwareManager, "TriggerOutManager");
                TriggerOutType arm = (TriggerOutType)B2TriggerOutType.TriggerArm;
                manager.SetupTrigger1Out(Config(TriggerOutConfig.TriggerOutDataType.BBIQ, TriggerSource.LineTriggerRising, arm, TriggerOutPolarity.Normal));
                Assert.Equal(new ulong[] { (ulong)TriggerSourceMux.LineTrig_TriggerInLine, 23, 3, 23, 1, 0 }, out1.Select(name => Latch(hardwareManager, name)));
                // A type the board does not know keeps the route and switches the output off.
                manager.SetupTrigger1Out(Config(TriggerOutConfig.TriggerOutDataType.BBIQ, TriggerSource.LineTriggerRising, TriggerOutType.TriggerOutHardwareReset, TriggerOutPolarity.Normal));
                Assert.Equal(new ulong[] { (ulong)TriggerSourceMux.LineTrig_TriggerInLine, 23, 3, 23, 0, 0 }, out1.Select(name => Latch(hardwareManager, name)));

                // Trigger done on output 2 passes the sweep trigger gate through the board's second muxes
                // and the DIF's gate trigger on card-cage line 2.
                manager.SetupTrigger2Out(Config(TriggerOutConfig.TriggerOutDataType.BBIQ, TriggerSource.ExternalTrigger1Rising, (TriggerOutType)B2TriggerOutType.TriggerDone, TriggerOutPolarity.Normal));
                Assert.Equal(new ulong[] { (ulong)TriggerSourceMux.Sweep_Trig_, 24, 4, 24, 1 },
                    new[] { "BBIQDigitalTrig2Mux", "BBIQTrig2OutMux", "DifExtExtGateTrigMux", "DifTrgOutTriggerTwoOutMux", "DifTrgOutTriggerTwoOutEnable" }.Select(name => Latch(hardwareManager, name)));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void SweptOutputsGoToTheToronadoRouterAndThePxiOutIsIgnoredWithoutIt()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                TriggerOutManager manager = Get<TriggerOutManager>(hardwareManager, "TriggerOutManager");
                manager.SetupTrigger2Out(Config(TriggerOutConfig.TriggerOutDataType.SweptBuckets, TriggerSource.InternalSweep, TriggerOutType.InternalSweep, TriggerOutPolarity.Invert));
                Assert.Equal((ulong)TriggerOutRouter.TrigOutputMux.IntSwp, Latch(hardwareManager, "DifTrgOutTriggerTwoOutMux"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifTrgOutTriggerTwoOutEnable"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifTrgOutTriggerTwoOutPolarity"));
                manager.SetupTrigger2Out(Config(TriggerOutConfig.TriggerOutDataType.SweptBuckets, TriggerSource.InternalSweep, TriggerOutType.SweepArm, TriggerOutPolarity.Normal));
                Assert.Equal((ulong)TriggerOutRouter.TrigOutputMux.SweepArm, Latch(hardwareManager, "DifTrgOutTriggerTwoOutMux"));
                Assert.Equal(1ul, Latch(hardwareManager, "DifTrgOutTriggerTwoOutEnable"));
                // A type the router does not know routes the sweep trigger input, switched off.
                manager.SetupTrigger2Out(Config(TriggerOutConfig.TriggerOutDataType.SweptBuckets, TriggerSource.InternalSweep, TriggerOutType.Measuring, TriggerOutPolarity.Normal));
                Assert.Equal((ulong)TriggerOutRouter.TrigOutputMux.SweepTrigInput, Latch(hardwareManager, "DifTrgOutTriggerTwoOutMux"));
                Assert.Equal(0ul, Latch(hardwareManager, "DifTrgOutTriggerTwoOutEnable"));

                // The PXI trigger out is ignored on an instrument without it.
                TriggerOutConfig pxi = Config(TriggerOutConfig.TriggerOutDataType.SweptBuckets, TriggerSource.InternalSweep, TriggerOutType.InternalSweep, TriggerOutPolarity.Invert);
                pxi.PxiTriggerOutputIndex = 2;
                manager.SetupPxiTriggerOut(pxi);
                Assert.Equal(0, Get<ToronadoTriggerOutRouter>(hardwareManager, "ToronadoTriggerOutRouter").PxiTriggerOutMux);

                // Measuring raises the CPU outputs until it stops.
                ToronadoTriggerOutRouter router = Get<ToronadoTriggerOutRouter>(hardwareManager, "ToronadoTriggerOutRouter");
                router.MeasuringStarted();
                Assert.Equal(1ul, Latch(hardwareManager, "DifTrgOutTriggerOneCpuOut"));
                router.MeasuringStopped();
                Assert.Equal(0ul, Latch(hardwareManager, "DifTrgOutTriggerOneCpuOut"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AT2TriggerOutTakenBackFromTheReceiverLeavesItsOutputPulsedAndUndriven()
        {
            HardwareManager hardwareManager = TestHost.Start("hardware.T2.xml");
            try
            {
                T2TriggerOutRouter router = Get<T2TriggerOutRouter>(hardwareManager, "FeldsparT2TriggerOutRouter");
                ReceiverTriggerRegister output = Get<ReceiverApiWrapper>(hardwareManager, "T2ReceiverApiWrapper").ReceiverApi.TriggerOutput[1];
                router.Trigger2Out = TriggerOutType.Sweeping;
                Assert.True(output.Level);
                router.Trigger2Out = TriggerOutType.CpuTrig;
                Assert.False(output.Level);
                Assert.Equal(4096, output.Stretch);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
