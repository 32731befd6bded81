/*
 * Drives the ILB bus control, the fast IO sender and the status reporter through their latches and
 * events. It checks what reaches the latches, the bridge mailbox and the event handlers. Each
 * hardware test starts its own host and shuts it down in finally. StatusReporter is a single
 * instance that outlives a host, so tests that change its flags restore them.
 */
using System;
using System.Threading;
using HADS;
using Xunit;

namespace HadsTests
{
    /// <summary>Service bus interrupts and publish instrument status.</summary>
    public class BusInterruptTests
    {
        [Fact]
        public void AnSrqFiresTheInterruptEventAndAnLOUnlockAbortsAfterItsTimeout()
        {
            HardwareManager hardwareManager = TestHost.Start();
            ILBControl ilb = (ILBControl)hardwareManager.GetHardware("ILBControl", null);
            ManualResetEventSlim interrupt = new ManualResetEventSlim();
            ManualResetEventSlim abort = new ManualResetEventSlim();
            // The handlers only signal, so the asserts stay on the test thread and each Wait
            // reports whether its event came within the timeout.
            ilb.SRQnInterrupt += (s, e) => interrupt.Set();
            ilb.LOUnlockAbort += (s, e) => abort.Set();
            try
            {
                // The board raises SRQn by writing to the bus SRQ latch.
                hardwareManager.GetLatch("IlbSrqn").Set((byte)1);
                Assert.True(interrupt.Wait(2000));

                StatusReporter.Instance.SetLOUnlock();
                Assert.True(StatusReporter.Instance.GetLOUnlockAbortPending());
                hardwareManager.GetLatch("IlbSrqn").Set((byte)1);
                // The abort must not come within the first second but must come within the next
                // three, so its timeout lies between about 1 and 4 s; once raised, the pending
                // flag is cleared.
                Assert.False(abort.Wait(1000));
                Assert.True(abort.Wait(3000));
                Assert.False(StatusReporter.Instance.GetLOUnlockAbortPending());
            }
            finally
            {
                // The unlock is cleared even when an assert fails; otherwise later tests would
                // start with an abort pending.
                StatusReporter.Instance.ClearLOUnlock();
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void IoWaitSendsTheBitsOfTheDelayAndSyncIoNeedsANonZeroSyncLatch()
        {
            HardwareManager hardwareManager = TestHost.Start();
            ILBControl ilb = (ILBControl)hardwareManager.GetHardware("ILBControl", null);
            try
            {
                // 1.0 as an IEEE 754 double is 0x3FF0000000000000, so the wait latch holds the raw
                // bits of the delay rather than a scaled count.
                ilb.IoWait(1.0);
                Assert.Equal(0x3FF0000000000000ul, hardwareManager.GetLatch("IlbWait").Value);

                ilb.SyncIo();
                // Zeroing the sync latch makes the next SyncIo throw, with the latch's error as
                // the inner exception.
                hardwareManager.GetLatch("IlbSync").Set((byte)0);
                Exception ex = Assert.Throws<Exception>(() => ilb.SyncIo());
                Assert.Contains("IlbSyncLatch.Get() error", ex.InnerException.Message);
                Assert.False(ilb.JTAGcapable());
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void FastIoSendsOneStartMailboxUntilItIsStopped()
        {
            HardwareManager hardwareManager = TestHost.Start();
            FastIoControl fastIo = (FastIoControl)hardwareManager.GetHardware("FastIo", null);
            HwMgr.Devices.NonTransparentBridgeDevice bridge = (HwMgr.Devices.NonTransparentBridgeDevice)HwMgr.HardwareManager.Instance.GetPciDeviceExtension("WbdifBridge", "");
            try
            {
                // A start while sending and a stop while stopped write nothing, so only the first
                // start and the first stop reach the bridge.
                fastIo.StartSending(0x12345678, 4096, 65536);
                fastIo.StartSending(0x1, 1, 1);
                fastIo.StopSending();
                fastIo.StopSending();

                Assert.Equal(2, bridge.Written.Count);
                // After 9 comes 12, the count of payload bytes that follow: 0x12345678, 4096 and
                // 65536 as little-endian 32-bit words. The stop message carries 0 payload bytes.
                Assert.Equal(new byte[] { 9, 12, 0x78, 0x56, 0x34, 0x12, 0, 0x10, 0, 0, 0, 0, 1, 0 }, bridge.Written[0]);
                Assert.Equal(new byte[] { 10, 0 }, bridge.Written[1]);
            }
            finally
            {
                hardwareManager.ShutdownHardware();
            }
        }

        [Fact]
        public void StatusChangesRaiseTheStatusEventsOnlyOnTransitions()
        {
            int updates = 0;
            EventHandler handler = (s, e) => updates++;
            StatusReporter.Instance.OnStatusUpdate += handler;
            try
            {
                // Clearing first makes the flag start false, and the count is reset afterwards
                // because that clear may itself have raised an update.
                StatusReporter.Instance.ClearAdcOverload();
                updates = 0;
                StatusReporter.Instance.SetAdcOverload();
                // Setting a flag that is already set raises nothing, so two sets count once and
                // the clear brings the count to two.
                StatusReporter.Instance.SetAdcOverload();
                Assert.True(StatusReporter.Instance.GetAdcOverload());
                Assert.Equal(1, updates);
                StatusReporter.Instance.ClearAdcOverload();
                Assert.Equal(2, updates);
            }
            finally
            {
                StatusReporter.Instance.OnStatusUpdate -= handler;
            }
        }
    }
}
