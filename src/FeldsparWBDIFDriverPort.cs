/*
 * Gives a receiver driver port on top of a non-transparent bridge device, handling two data FIFOs
 * and an interrupt-driven event stream. The data-port targets built in the constructor map to
 * device channels 0 and 1, and every FIFO operation waits on the event supplied by the shared
 * abort handler. SetDeviceInfo must be called first; until it supplies a matching device, I/O
 * calls return without acting. Events flow from the background EventMonitor thread through
 * SignalEvents to subscribers such as EventCallback, which sets per-bit AutoResetEvents that
 * WaitForEvent and ClearEvents create lazily. EventSubscribe merges masks under eventMutex and
 * pushes them to hardware through SetInterruptMask, which opens the event channel and starts the
 * monitor on first use.
 */
using System;
using Agilent.SAP.SelxNative;
using HwMgr.Devices;
using System.Threading;
using Agilent.Physics;
using Agilent.CommonBaseband.DspLib;

namespace HADS
{
    public class FeldsparWBDIFDriverPort : DriverPort
    {
        // We need to know the address of data port 'FIFOs. 
        // It is the HW value but shifted by 16
        // Channel 0 = 0:1:2:0
        // Channel 1 = 0:1:3:0
        // Which is the same as for HAST.
        uint m_dataMaskChannel0;
        uint m_dataMaskChannel1;
        uint m_dataMaskWrite;


        // For FIFO read/writes
        private HwMgr.Devices.NonTransparentBridgeDevice devInfo = null;
        /// <summary>
        /// Opened lazily by SetInterruptMask through OpenEventStream; null means the event stream
        /// is not yet open and the monitor thread has not started.
        /// </summary>
        private NonTransparentBridgeDevice.NonTransparentBridgeChannel m_eventChannel = null;
        /// <summary>
        /// Device number recorded by SetInterruptMask; the monitor passes it to SignalEvents and
        /// ReInit replays it.
        /// </summary>
        private int m_eventDevice = 0;
        private System.Threading.Thread m_eventThread;

        /// <summary>
        /// Nesting depth of BeginBuffering/EndBuffering; Wait uses hardware timing only while it is
        /// above zero.
        /// </summary>
        private int m_BufferCount = 0;

        /// <summary>
        /// Pairs one ReceiverEvents flag value with an AutoResetEvent that stays null until some
        /// caller first waits on or clears that flag.
        /// </summary>
        private struct EventBits
        {
            public uint bit;
            public System.Threading.AutoResetEvent waitEvent;
        }

        private EventBits[] m_EventBits;
        /// <summary>
        /// Union of every mask passed to EventSubscribe, after the reserved low bits are removed.
        /// </summary>
        private uint m_CurrentEventMask;
        /// <summary>
        /// Last mask given to SetInterruptMask, kept before the reserved bits are cleared, so
        /// ReInit can write it again.
        /// </summary>
        private uint m_CurrentInterruptMask;

        /// <summary>
        /// One delegate shared by every flag subscription, created on first need so each
        /// subscription routes to the same EventCallback.
        /// </summary>
        Agilent.CommonBaseband.HWControl.PortEventDelegate m_EventDelegate = null;

        public FeldsparWBDIFDriverPort()
        {
            devInfo = null;
            m_dataMaskChannel0 = Agilent.CommonBaseband.HWControl.Port.BuildTarget(1, 2, 0);
            m_dataMaskChannel1 = Agilent.CommonBaseband.HWControl.Port.BuildTarget(1, 3, 0);
            m_eventChannel = null;

            // Turns each ReceiverEvents member into its numeric flag: Enum.Format with "x" gives
            // the hex digits of the underlying value, and parsing them as hex returns that value,
            // so a member worth 0x20 gives 32.
            System.Array bits = Enum.GetValues(typeof(Agilent.CommonBaseband.HWControl.ReceiverEvents));
            m_EventBits = new EventBits[bits.Length];
            for (int i = 0; i < m_EventBits.Length; i++)
            {
                m_EventBits[i].bit = UInt32.Parse(Enum.Format(
                        typeof(Agilent.CommonBaseband.HWControl.ReceiverEvents), bits.GetValue(i), "x"),
                        System.Globalization.NumberStyles.AllowHexSpecifier);
                m_EventBits[i].waitEvent = null;
            }
            m_CurrentEventMask = 0;
            m_CurrentInterruptMask = 0;
        }

        ~FeldsparWBDIFDriverPort()
        {
            if (m_eventThread != null)
            {
                // Stops the monitor thread, which otherwise loops forever on blocking reads.
                m_eventThread.Abort();
            }
        }
        #region Driver Port Overrides

        public override bool ValidHardware
        {
            get
            {
                // NOTE: This doesn't assume the HW has been opened.
                bool worked = false;
                if (devInfo != null)
                {
                    worked = devInfo.Bound;
                }
                return worked;
            }
        }

        public override void ReadFifo(uint target, int length, int[] data, int offset)
        {
            ReadFifo(target, length, data, offset, -1, null);
        }

        /// <summary>
        /// Reads length ints into data starting at offset from the channel selected by target. An
        /// unknown target or a missing device returns with data untouched. The wait handle given to
        /// the device comes from the abort handler, not from the abortEvent parameter.
        /// </summary>
        public override void ReadFifo(
            uint target, int length, int[] data, int offset, int msTimeout = -1,
            System.Threading.WaitHandle abortEvent = null)
        {
            if (devInfo == null)
            {
                return;
            }
            int channel;

            if (target == m_dataMaskChannel0)
            {
                channel = 0;
            }
            else if (target == m_dataMaskChannel1)
            {
                channel = 1;
            }
            else
            {
                return;
            }
            try
            {
                EventWaitHandle waitEvent = null;
                bool abortRequested = false;

                if (m_currentAbortHandler != null)
                {
                    waitEvent = m_currentAbortHandler.getAbortEvent(ref abortRequested);
                }
                // An abort already requested skips the read, but the finally block still releases
                // the handle taken from the abort handler.
                if (abortRequested) return;
                devInfo.ReadData<int>(channel, new ArraySegment<int>(data,offset, length), length, msTimeout, waitEvent);
            }
            finally
            {
                if (m_currentAbortHandler != null)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }
            }
        }

        /// <summary>
        /// Same channel mapping and abort handling as the array overload, but the device writes
        /// straight into unmanaged memory at data.
        /// </summary>
        public override void ReadFifo(uint target, int length, IntPtr data, int msTimeout, System.Threading.WaitHandle abortEvent)
        {
            if (devInfo == null)
            {
                return;
            }
            int channel;

            if (target == m_dataMaskChannel0)
            {
                channel = 0;
            }
            else if (target == m_dataMaskChannel1)
            {
                channel = 1;
            }
            else
            {
                return;
            }
            try
            {
                EventWaitHandle waitEvent = null;
                bool abortRequested = false;

                if (m_currentAbortHandler != null)
                {
                    waitEvent = m_currentAbortHandler.getAbortEvent(ref abortRequested);
                }
                if (abortRequested) return;
                devInfo.ReadData(channel, data, length, msTimeout, waitEvent);
            }
            finally
            {
                if (m_currentAbortHandler != null)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }
            }
        }

        /// <summary>
        /// Discards up to length items from the selected channel, using the same target mapping and
        /// abort handling as ReadFifo.
        /// </summary>
        public override void FlushFifo(uint target, int length, int msTimeout, System.Threading.WaitHandle abortEvent)
        {
            if (devInfo == null)
            {
                return;
            }
            int channel;

            if (target == m_dataMaskChannel0)
            {
                channel = 0;
            }
            else if (target == m_dataMaskChannel1)
            {
                channel = 1;
            }
            else
            {
                return;
            }
            try
            {
                EventWaitHandle waitEvent = null;
                bool abortRequested = false;

                if (m_currentAbortHandler != null)
                {
                    waitEvent = m_currentAbortHandler.getAbortEvent(ref abortRequested);
                }
                if (abortRequested) return;
                devInfo.FlushData(channel, length, msTimeout, waitEvent);
            }
            finally
            {
                if (m_currentAbortHandler != null)
                {
                    m_currentAbortHandler.releaseAbortEvent();
                }
            }
        }

        /// <summary>
        /// Unlike the reads, channel is not mapped: all writes go through the device's single write
        /// path and the argument is not used.
        /// </summary>
        public override void WriteFifo(
            uint channel, int length, int[] data, int offset,
            int msTimeout,
            System.Threading.WaitHandle abortEvent)
        {
            if (devInfo != null)
            {
                try
                {
                    EventWaitHandle waitEvent = null;
                    bool abortRequested = false;

                    if (m_currentAbortHandler != null)
                    {
                        waitEvent = m_currentAbortHandler.getAbortEvent(ref abortRequested);
                    }
                    if (abortRequested) return;
                    int[] writeData = data;
                    // The device write takes no offset, so a nonzero offset copies the slice into
                    // a new array; offset 4 with length 10 sends data[4] through data[13].
                    if (offset != 0)
                    {
                        writeData = new int[length];
                        Array.Copy(data, offset, writeData, 0, length);
                    }
                    devInfo.WriteData(writeData, length, msTimeout, waitEvent);
                }
                finally
                {
                    if (m_currentAbortHandler != null)
                    {
                        m_currentAbortHandler.releaseAbortEvent();
                    }
                }
                // Runs after the abort handle is released and only when a device is bound; an
                // abort that skipped the write still reaches this call.
                devInfo.Ping(2000);
            }
        }
        /// <summary>
        /// Returns the amount the device reports as available on the mapped channel, or 0 for an
        /// unknown target, a requested abort or no device.
        /// </summary>
        public override uint CheckFifo(uint target, int msTimeout, System.Threading.WaitHandle abortEvent)
        {
            uint numBytes = 0;

            if (devInfo != null)
            {
                int channel;
                if (target == m_dataMaskChannel0)
                {
                    channel = 0;
                }
                else if (target == m_dataMaskChannel1)
                {
                    channel = 1;
                }
                else
                {
                    return 0;
                }

                try
                {
                    EventWaitHandle waitEvent = null;
                    bool abortRequested = false;

                    if (m_currentAbortHandler != null)
                    {
                        waitEvent = m_currentAbortHandler.getAbortEvent(ref abortRequested);
                    }
                    if (abortRequested) return 0;
                    numBytes = devInfo.DataAvail(channel, msTimeout, waitEvent);
                }
                finally
                {
                    if (m_currentAbortHandler != null)
                    {
                        m_currentAbortHandler.releaseAbortEvent();
                    }
                }
            }
            return numBytes;
        }

        /// <summary>
        /// While buffering, the delay is handed to the device; otherwise the host timer waits,
        /// taking seconds, so 50 microseconds becomes 5e-05. When buffering with no device, no
        /// delay occurs.
        /// </summary>
        public override void Wait(int microSeconds)
        {
            if (m_BufferCount > 0)
            {
                if (devInfo != null)
                {
                    devInfo.Wait((uint)microSeconds);
                }
            }
            else
            {
                Agilent.Physics.Timing.SystemTimer.Tarry((double)microSeconds * 1e-06);
            }
        }

        /// <summary>
        /// Opens the event stream on first use; if that fails, the method returns before recording
        /// the mask, so a later ReInit cannot replay it.
        /// </summary>
        public void SetInterruptMask(uint device, int intMask)
        {
            m_eventDevice = (int)device;
            if (devInfo != null)
            {
                if (m_eventChannel == null)
                {
                    if (!OpenEventStream())
                    {
                        return;
                    }
                }
                m_CurrentInterruptMask = (uint)intMask;
                // For example, 0x3F is written as 0x30.
                intMask &= ~(0x0f);     // The lower 4 bits are reserved.
                try
                {
                    EventWaitHandle waitEvent = null;
                    bool abortRequested = false;

                    if (m_currentAbortHandler != null)
                    {
                        waitEvent = m_currentAbortHandler.getAbortEvent(ref abortRequested);
                    }
                    if (abortRequested) return;
                    // Sends the mask as the four bytes of the int in the machine's byte order.
                    devInfo.WriteToDevice(m_eventChannel, System.BitConverter.GetBytes(intMask), sizeof(int), -1, waitEvent);
                }
                finally
                {
                    if (m_currentAbortHandler != null)
                    {
                        m_currentAbortHandler.releaseAbortEvent();
                    }
                }
            }
        }
        /// <summary>
        /// Waits for any flag in eventMask and returns that flag's value. A timeout returns 0 when
        /// msTimeout is 0 and throws otherwise; a signalled abortEvent throws AbortException.
        /// </summary>
        public override int WaitForEvent(int eventMask, int msTimeout, System.Threading.WaitHandle abortEvent)
        {
            System.Collections.ArrayList waitEvents = new System.Collections.ArrayList();

            if (abortEvent != null)
            {
                // The abort handle goes first so that WaitAny index 0 identifies it.
                waitEvents.Add(abortEvent);
            }
            for (int i = 0; i < m_EventBits.Length; i++)
            {
                if ((eventMask & m_EventBits[i].bit) != 0)
                {
                    if (m_EventBits[i].waitEvent == null)
                    {
                        m_EventBits[i].waitEvent = new System.Threading.AutoResetEvent(false);
                        if (m_EventDelegate == null)
                        {
                            m_EventDelegate = new Agilent.CommonBaseband.HWControl.PortEventDelegate(EventCallback);
                        }
                        // Subscribes only the first time a flag gets a wait handle; later waits
                        // reuse the existing subscription.
                        EventSubscribe(m_EventDelegate, 0x01,
                            (int)m_EventBits[i].bit, false, null);
                    }
                    waitEvents.Add(m_EventBits[i].waitEvent);
                }
            }
            int index;
            WaitHandle[] handles = (WaitHandle[])waitEvents.ToArray(typeof(WaitHandle));

            // WaitAny reports the lowest signalled index, so when several flags are pending, the
            // earliest in ReceiverEvents order is returned and only its AutoResetEvent is
            // consumed.
            index = WaitHandle.WaitAny(handles, msTimeout, false);
            if (index == System.Threading.WaitHandle.WaitTimeout)
            {
                if (msTimeout == 0)
                {
                    return 0;
                }
                throw new Agilent.CommonBaseband.HWControl.TimeoutException();
            }
            if ((abortEvent != null) && (index == 0))
            {
                throw new Agilent.CommonBaseband.HWControl.AbortException();
            }
            // Maps the signalled handle back to its flag by reference comparison against the
            // stored wait handles.
            for (int i = 0; i < m_EventBits.Length; i++)
            {
                if (m_EventBits[i].waitEvent == handles[index])
                {
                    return (int)(m_EventBits[i].bit);
                }
            }
            return 0;
        }

        /// <summary>
        /// Clears pending events so a later WaitForEvent does not return immediately for something
        /// that already happened.
        /// </summary>
        public override void ClearEvents(int eventMask)
        {
            int i;

            // 0x3 << 5 is 0x60, selecting bits 5 and 6, which are cleared through a register write
            // rather than through the wait handles.
            const int generatedEventMask = 0x3 << 5;

            if ((eventMask & generatedEventMask) != 0)
            {
                WriteRegister(Agilent.CommonBaseband.HWControl.Port.BuildTarget(1, 0, 24), generatedEventMask);
                // Dropping those bits keeps the loop below from also processing them.
                eventMask &= ~generatedEventMask;
            }
            for (i = 0; i < m_EventBits.Length; i++)
            {
                if ((m_EventBits[i].bit & eventMask) != 0)
                {
                    if (m_EventBits[i].waitEvent == null)
                    {
                        m_EventBits[i].waitEvent = new System.Threading.AutoResetEvent(false);
                        if (m_EventDelegate == null)
                        {
                            m_EventDelegate = new Agilent.CommonBaseband.HWControl.PortEventDelegate(EventCallback);
                        }
                        // A flag first seen here is subscribed with clear set, so EventSubscribe
                        // clears it in hardware if it is not already enabled.
                        EventSubscribe(m_EventDelegate, 0x01,
                            (int)m_EventBits[i].bit, true, null);
                    }
                    else
                    {
                        // An already signalled AutoResetEvent would otherwise satisfy the next
                        // wait with a stale event.
                        m_EventBits[i].waitEvent.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the wait handle of each flag present in the event word; flags nobody has waited on
        /// or cleared have no handle and are skipped.
        /// </summary>
        public void EventCallback(object sender, Agilent.CommonBaseband.HWControl.PortEventArgs eventArgs)
        {
            int eventFlags = eventArgs.EventFlags;

            for (int i = 0; i < m_EventBits.Length; i++)
            {
                if ((eventFlags & m_EventBits[i].bit) != 0)
                {
                    if (m_EventBits[i].waitEvent != null)
                    {
                        m_EventBits[i].waitEvent.Set();
                    }
                }
            }
        }


        /// <summary>
        /// Adds a subscription and enables its bits in hardware. Holding eventMutex keeps the
        /// read-modify-write of m_CurrentEventMask from interleaving with another subscriber.
        /// </summary>
        public override void EventSubscribe(Agilent.CommonBaseband.HWControl.PortEventDelegate handler,
            uint device, int mask, bool clear, object subscriberInfo)
        {
            mask &= ~(0x0f);     // The lower 4 bits are reserved.
            eventMutex.WaitOne();
            try
            {
                int intMask = (int)m_CurrentEventMask;
                if (clear)
                {
                    // Only bits not already enabled are cleared, so pending events on bits that
                    // are live stay intact: with 0x30 enabled and mask 0x60, the write is 0x40.
                    int tmpClear = mask & ~(intMask);

                    WriteRegister(Agilent.CommonBaseband.HWControl.Port.BuildTarget(device, 0, 24), tmpClear);
                }
                subscriberList.Add(
                    new Subscription(handler, device, mask, subscriberInfo));
                intMask |= mask;
                // The device argument also replaces m_eventDevice, which the monitor uses when
                // signalling.
                SetInterruptMask(device, intMask);
                m_CurrentEventMask = (uint)intMask;
            }
            finally
            {
                eventMutex.ReleaseMutex();
            }
        }
        public override void SetDeviceInfo(HardwareDevice devInfoIn)
        {
            // Any device that is not a NonTransparentBridgeDevice leaves devInfo null, making
            // ValidHardware false and the I/O methods do nothing.
            devInfo = devInfoIn as HwMgr.Devices.NonTransparentBridgeDevice;
        }
        public override HardwareDevice GetDeviceInfo()
        {
            return devInfo;
        }
        /// <summary>
        /// Body of the background thread. It builds its own channel object on the event channel's
        /// descriptor and blocks on reads of one 4-byte event word at a time, passing each word to
        /// SignalEvents. The loop has no exit; it ends only when the thread is aborted or the
        /// process exits.
        /// </summary>
        public virtual void EventMonitor()
        {
            if (m_eventChannel != null)
            {
                HwMgr.Devices.NonTransparentBridgeDevice.NonTransparentBridgeChannel lclEvent = new HwMgr.Devices.NonTransparentBridgeDevice.NonTransparentBridgeChannel(m_eventChannel.Fd);
                while (true)
                {
                    int eventFlags = 0;
                    byte[] data = new byte[4];
                    if (devInfo.ReadFromDevice(lclEvent, data, data.Length, -1, null, true))
                    {
                        eventFlags = BitConverter.ToInt32(data, 0);
                        SignalEvents((uint)m_eventDevice, eventFlags);
                    }
                }
            }
        }
        public override void BeginBuffering()
        {
            m_BufferCount++;
        }
        public override void EndBuffering()
        {
            m_BufferCount--;
        }

        /// <summary>
        /// Writes the last recorded interrupt mask to the device again, for use after hardware has
        /// been reset.
        /// </summary>
        public void ReInit()
        {
            SetInterruptMask((uint)m_eventDevice, (int)m_CurrentInterruptMask);
        }
        #endregion

        /// <summary>
        /// True only for the two data-port targets that ReadFifo maps to channels.
        /// </summary>
        protected override bool RXOutFIFOCheck(uint target) 
        {
            bool isRXOutFIFO = false;
            if ((target == m_dataMaskChannel0) || (target == m_dataMaskChannel1))
            {
                isRXOutFIFO = true;
            }
            return isRXOutFIFO;
        }

        protected override bool RXInFIFOCheck(uint target) 
        {
            // This driver doesn't currently support the RXInFIFO.
            // We execute on DDR3 memory.

            bool isRXInFIFO = false;
            if(target == m_dataMaskWrite)
            {
                isRXInFIFO = true;
            }
            return isRXInFIFO;
        }


        #region Private functions

        private bool OpenEventStream()
        {
            // A null channel makes SetInterruptMask return without writing the mask and without
            // starting the monitor.
            m_eventChannel = devInfo.OpenNewChannel( "feldsparReceiver-event", true);
            if (m_eventChannel == null)
            {
                return false;
            }
            devInfo.WriteIobToDevice(m_eventChannel, 1, 200);
            // Want to drain the outgoing from the open.
            devInfo.DrainChannel(m_eventChannel);

            // Set up monitor thread.
            m_eventThread = new System.Threading.Thread(new ThreadStart(EventMonitor));
            // The thread runs as a background thread so it does not keep the process alive, and
            // with raised priority.
            m_eventThread.Priority = ThreadPriority.AboveNormal;
            m_eventThread.CurrentCulture = PhysicsCulture.DefaultCulture;
            m_eventThread.Name = "FeldsparWBDIFEventMonitor";

            m_eventThread.IsBackground = true;
            m_eventThread.Start();
            return true;
        }

        #endregion
    }
}
