using System.Threading;
using Agilent.Physics;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Keep the frequency reference, 2nd LO and sample clocks locked.</summary>
    public class ReferenceClockTests
    {
        private static ulong Latch(HardwareManager hardwareManager, string name)
        {
            return hardwareManager.GetLatch(name).Value;
        }

        /// <summary>The board writes its interrupt status and raises SRQ on its bus (bus 1); returns once
        /// the reference (bound first) has handled it.</summary>
        private static void RaiseSrq(HardwareManager hardwareManager, uint status)
        {
            ILBControl ilb = (ILBControl)hardwareManager.GetHardware("ILBControl_1", null);
            ManualResetEventSlim handled = new ManualResetEventSlim();
            System.EventHandler handler = (s, e) => handled.Set();
            ilb.SRQnInterrupt += handler;
            try
            {
                hardwareManager.GetLatch("RefInterruptsStatus").Set(status);
                hardwareManager.GetLatch("IlbSrqn1").Set((byte)1);
                Assert.True(handled.Wait(2000));
            }
            finally
            {
                ilb.SRQnInterrupt -= handler;
            }
        }

        [Fact]
        public void TheReferenceLocksInternallyThenToAnExternal13MHzReferenceAndTheSecondLOTunes()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                GenovaFrequencyReference reference = (GenovaFrequencyReference)hardwareManager.GetHardware("FrequencyReference_1A10", null);
                StatusReporter status = StatusReporter.Instance;

                // Internal 10 MHz: RF path 0, divide by 2 (latch 1), bias off, the timebase DAC from
                // the Timebase10MHz cal file; the board's status (both PLLs locked) is published.
                Assert.Equal(0ul, Latch(hardwareManager, "RefTimebaseRfPath"));
                Assert.Equal(1ul, Latch(hardwareManager, "RefDivider"));
                Assert.Equal(0ul, Latch(hardwareManager, "RefLOBiasPower"));
                Assert.Equal(8192ul, Latch(hardwareManager, "Ref10MHzTuneDac"));
                Assert.Equal(FrequencyReferenceType.Internal10MHz, status.GetTimebaseState());
                Assert.Equal(FrequencyReferenceType.Internal, status.GetFreqRefSource());
                Assert.Equal(FrequencyReferenceLockStatus.Locked, status.GetFreqRefLockStatus());
                Assert.Equal(FrequencyReferenceLockStatus.Vcxo100MHzLocked, status.Get100MHzFreqRefLockStatus());
                Assert.Equal(FrequencyReferenceLockStatus.SecondLOLocked, status.Get4800MHzSecondLOLockStatus());
                Assert.Equal(0x2100u, status.GetTimebaseDacValue());
                // Armed for the opposite edges: 2nd LO and VCXO unlock, external reference arrival.
                Assert.Equal(0x41003ul, Latch(hardwareManager, "RefInterruptsEnable"));
                // The pots come from the (erased) pot EEPROMs.
                Assert.Equal(255ul, Latch(hardwareManager, "Ref100MHzVcxoTankPot"));
                Assert.Equal(255ul, Latch(hardwareManager, "Ref300MHzAlcPot"));

                // 13 MHz external: divide by 3 (4.33 MHz at the phase detector), RF path 2, bias on;
                // its loop gain (-7.1 dB) is nearest code 3 of the high range (-7 dB).
                reference.ExternalReferenceFrequency = 13e6;
                reference.TimebaseSelection = GenovaFrequencyReference.TimebaseSource.ExternalReference;
                reference.UpdateExternalReferenceState();
                Assert.Equal(2ul, Latch(hardwareManager, "RefTimebaseRfPath"));
                Assert.Equal(2ul, Latch(hardwareManager, "RefDivider"));
                Assert.Equal(1ul, Latch(hardwareManager, "RefLOBiasPower"));
                Assert.Equal(1ul, Latch(hardwareManager, "RefSrqEnable"));
                Assert.Equal(1ul, Latch(hardwareManager, "Ref100MHzPllGainRange"));
                Assert.Equal(3ul, Latch(hardwareManager, "Ref100MHzPllGain"));
                Assert.Equal(FrequencyReferenceType.ExternalRF, status.GetTimebaseState());

                // Back to internal: 5 MHz at the phase detector gives -8.4 dB, code 5 of the low range.
                reference.TimebaseSelection = GenovaFrequencyReference.TimebaseSource.InternalReference;
                reference.UpdateExternalReferenceState();
                Assert.Equal(0ul, Latch(hardwareManager, "RefTimebaseRfPath"));
                Assert.Equal(1ul, Latch(hardwareManager, "RefDivider"));
                Assert.Equal(0ul, Latch(hardwareManager, "Ref100MHzPllGainRange"));
                Assert.Equal(5ul, Latch(hardwareManager, "Ref100MHzPllGain"));
                Assert.Equal(FrequencyReferenceType.Internal10MHz, status.GetTimebaseState());

                // The 2nd LO PLL controller writes the 3.995 GHz command list.
                SecondLOPLLController secondLO = (SecondLOPLLController)hardwareManager.GetHardware("SecondLO", null);
                hardwareManager.GetLatch("SecondLOPllCommand").Set(0u);
                secondLO.SetupSecondLOFreq(3995e6);
                Assert.Equal(3995e6, secondLO.SecondLOFreqInHz);
                Assert.Equal(0x260024B2ul, Latch(hardwareManager, "SecondLOPllCommand"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void AnSrqPublishesLockLossAndRelockAndTheArrivalOfAnExternalReference()
        {
            HardwareManager hardwareManager = TestHost.Start();
            StatusReporter status = StatusReporter.Instance;
            try
            {
                // VCXO unlocked: 100 MHz and overall status unlocked, the relock edge armed instead.
                RaiseSrq(hardwareManager, 0x00001001);
                Assert.Equal(FrequencyReferenceLockStatus.Vcxo100MHzUnlocked, status.Get100MHzFreqRefLockStatus());
                Assert.Equal(FrequencyReferenceLockStatus.Unlocked, status.GetFreqRefLockStatus());
                Assert.Equal(0x40803ul, Latch(hardwareManager, "RefInterruptsEnable"));

                // Relocked while the 2nd LO stays locked: locked again overall.
                RaiseSrq(hardwareManager, 0x00020801);
                Assert.Equal(FrequencyReferenceLockStatus.Vcxo100MHzLocked, status.Get100MHzFreqRefLockStatus());
                Assert.Equal(FrequencyReferenceLockStatus.Locked, status.GetFreqRefLockStatus());
                Assert.Equal(0x41003ul, Latch(hardwareManager, "RefInterruptsEnable"));

                // An external RF reference appears: it is published and its loss is armed.
                hardwareManager.GetLatch("RefRealTimeStatus").Set(0x2u);
                RaiseSrq(hardwareManager, 0x00000003);
                Assert.Equal(FrequencyReferenceType.ExternalRF, status.GetFreqRefSource());
                Assert.Equal(0x41005ul, Latch(hardwareManager, "RefInterruptsEnable"));

                // A status bit that is not armed is not handled.
                RaiseSrq(hardwareManager, 0x00000801);
                Assert.Equal(FrequencyReferenceLockStatus.Vcxo100MHzLocked, status.Get100MHzFreqRefLockStatus());
                Assert.Equal(0x41005ul, Latch(hardwareManager, "RefInterruptsEnable"));
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void TheSecondLOTakesOnlyItsTwoFrequenciesAndTheFilterMarginFlagOnce()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                SecondLOPLLController secondLO = (SecondLOPLLController)hardwareManager.GetHardware("SecondLO", null);
                Assert.Equal(4e9, secondLO.SecondLOFreqInHz);

                // The same frequency again and an unsupported one write nothing.
                hardwareManager.GetLatch("SecondLOPllCommand").Set(0u);
                secondLO.SetupSecondLOFreq(4e9);
                secondLO.SetupSecondLOFreq(4.2e9);
                Assert.Equal(0ul, Latch(hardwareManager, "SecondLOPllCommand"));
                Assert.Equal(4e9, secondLO.SecondLOFreqInHz);

                // The filter margin flag turns the next request into 3.995 GHz, once.
                secondLO.FilterMarginFlag = true;
                secondLO.SetupSecondLOFreq(4e9);
                Assert.Equal(3995e6, secondLO.SecondLOFreqInHz);
                Assert.False(secondLO.FilterMarginFlag);
                secondLO.SetupSecondLOFreq(4e9);
                Assert.Equal(4e9, secondLO.SecondLOFreqInHz);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void ClockDistributionInitialisesOnlyWithThe100MHzReferenceLockedAndAnUnlockedPllIsSeen()
        {
            HardwareManager hardwareManager = TestHost.Start();
            try
            {
                T2ClockDistribution t2 = (T2ClockDistribution)hardwareManager.GetHardware("T2ClockDistribution", null);
                t2.Initialize();
                Assert.True(t2.Initialized);
                Assert.Equal(1ul, Latch(hardwareManager, "Ref100MHzSweptDifSwitch"));
                Assert.Equal(1ul, Latch(hardwareManager, "T2TenMHzShape"));
                Assert.Equal(1ul, Latch(hardwareManager, "T2SoftReset"));

                // The 100 MHz reference does not lock: no 10 MHz shaping, not initialised.
                hardwareManager.GetLatch("T2Ref100Locked").Set((byte)0);
                hardwareManager.GetLatch("T2TenMHzShape").Set((byte)0);
                t2.Initialize();
                Assert.False(t2.Initialized);
                Assert.Equal(0ul, Latch(hardwareManager, "T2TenMHzShape"));

                SRCCPllLockStatus pllLock = (SRCCPllLockStatus)hardwareManager.GetHardware("SRCCPllLockStatus", null);
                Assert.False(pllLock.AnyUnlocked);
                hardwareManager.GetLatch("Fpga200MHzPllLock").Set((byte)0);
                Assert.True(pllLock.AnyUnlocked);
                Assert.Equal(0, pllLock.Fpga200MHzPllLock);
                Assert.Equal(1, pllLock.Fpga100MHzPllLock);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }
    }
}
