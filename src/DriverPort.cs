using System;
using System.Collections.Generic;
using Agilent.Physics;
using NativeWrapper;
using HwMgr;
using Agilent.CommonBaseband.HWControl;


namespace HADS
{
    /// <summary>
    /// Base class containing the common functionality of the Receiver proxy objects.
    /// This class provides the serialization capability common to derived classes.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(FeldsparWBDIFDriverPort))]
    [System.Xml.Serialization.XmlInclude(typeof(FeldsparDirectDriverPort))]
    public abstract class DriverPort : Agilent.CommonBaseband.HWControl.Port, Agilent.CommonBaseband.HWControl.IPort
    {
        /// <summary>
        /// Offsets returned by latch lookup are in bytes, and dividing by 4 turns them into 32-bit
        /// register indices.
        /// </summary>
        protected const uint m_indexScale = 4;

        protected AbortHandler m_currentAbortHandler;
        protected IOSession m_Session;

        protected const uint c_eventClearAddr = 0x18;
        protected List<System.Threading.WaitHandle> m_optWaitEvents;

        protected ReceiverLatchList m_LatchList;
        protected uint m_receiverMask;

        protected abstract bool RXOutFIFOCheck(uint target);
        protected abstract bool RXInFIFOCheck(uint target);

        public abstract void ReadFifo(uint target, int length, int[] data, int offset);
        public abstract void ReadFifo(uint target, int length, int[] data, int offset, int msTimeout, System.Threading.WaitHandle abortEvent);
        public abstract void ReadFifo(uint target, int length, IntPtr data, int msTimeout, System.Threading.WaitHandle abortEvent);
        public abstract void WriteFifo(uint target, int length, int[] data, int offset, int msTimeout, System.Threading.WaitHandle abortEvent);

        public abstract void Wait(int microSeconds);

        public abstract void SetDeviceInfo(HwMgr.Devices.HardwareDevice devInfoIn);
        public abstract HwMgr.Devices.HardwareDevice GetDeviceInfo();

        public abstract void FlushFifo(uint target, int length, int msTimeout, System.Threading.WaitHandle abortEvent);
        public abstract uint CheckFifo(uint target, int msTimeout, System.Threading.WaitHandle abortEvent);

        public abstract void ClearEvents(int eventMask);
        public abstract int WaitForEvent(int eventMask, int msTimeout, System.Threading.WaitHandle abortEvent);

        public DriverPort()
        {
            m_LatchList = null;
            m_currentAbortHandler = null;
            // The receiver target starts with xbar 1. Its bits are masked off the target before
            // latch lookup.
            m_receiverMask = BuildTarget(1, 0, 0);
        }

        public DriverPort(ReceiverLatchList latchListIn)
        {
            m_LatchList = latchListIn;
            m_receiverMask = BuildTarget(1, 0, 0);
        }

        public virtual bool ValidHardware
        {
            get
            {
                return ((m_Session != null) && (m_LatchList != null));
            }
        }


        #region required IPort methods

        public virtual void Connect(string server)
        {

        }
        
        public virtual void Disconnect()
        {

        }

        /// <summary>
        /// Hook for buffering subsequent register accesses; does nothing in this class.
        /// </summary>
        public virtual void BeginBuffering()
        {

        }
        public virtual void EndBuffering()
        {

        }
        #endregion


        public void ConfigureForReceiver()
        {
            try
            {
                // Setting the mask under the port mutex keeps it from changing while an access is
                // resolving a target.
                this.Mutex.WaitOne();
                m_receiverMask = BuildTarget(1, 0, 0);
            }
            finally
            {
               this.Mutex.ReleaseMutex();
            }
        }

        public virtual void ConfigureForSource()
        {
            try
            {
                this.Mutex.WaitOne();
                // Xbar 3 selects the source. Both 1 and 3 are accepted by WriteRegister.
                m_receiverMask = BuildTarget(3, 0, 0);
            }
            finally
            {
                this.Mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Causes length 32-bit registers to be read from this device, starting at target.
        /// The values read are placed into the array data starting at index 0.
        /// </summary>
        public void Read(uint target, int length, int[] data)
        {
            Read(target, length, data, 0);
        }

        /// <summary>
        /// Causes length 32-bit registers to be read from this device, starting at target.
        /// The values read are placed into the array data starting at index offset.
        /// </summary>
        /// <param name="target">16 bits {xbar, device, function}</param>
        /// <param name="length">number of 32-bit registers to be read.</param>
        /// <param name="data">input data array where read values written into.</param>
        /// <param name="offset">start index in data array.</param>
        public void Read(uint target, int length, int[] data, int offset)
        {
            // The mutex is taken before try, so the finally block releases it only after it was
            // acquired.
            this.Mutex.WaitOne();
            try
            {
                // A pending abort returns without touching the hardware and leaves data unchanged.
                if ((m_currentAbortHandler != null) && m_currentAbortHandler.abortRequested())
                {
                    return;
                }

                // Output FIFO targets are read with zero timeout and no abort event, instead of
                // going through a latch.
                if (RXOutFIFOCheck(target))
                {
                    ReadFifo(target, length, data, offset, 0, null);
                }
                else if (m_LatchList != null)
                {
                    uint outPort = 0;
                    // Lookup ignores the receiver/source bits, so the same latch serves both
                    // configurations.
                    Latch targetLatch = m_LatchList.Find(target & ~m_receiverMask, ref outPort);
                    if (targetLatch != null)
                    {
                        targetLatch.Get(length, data, outPort / m_indexScale, (uint)offset);
                    }
                    else
                    {
                        throw new System.Exception("DriverPort::ReadRegister(), invalid latch index into latch array list");
                    }
                }

            }
            finally
            {
                this.Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// reads a register from device at the target address.
        /// </summary>
        /// <param name="target">target address to read from.</param>
        /// <returns>register value read.</returns>
        public override int ReadRegister(uint target)
        {
            this.Mutex.WaitOne();
            uint outPort = 0;
            int tempVal = 0;
            try
            {
                if ((m_currentAbortHandler != null) && m_currentAbortHandler.abortRequested())
                {
                    // An abort returns 0, which cannot be told apart from a register that reads 0.
                    return tempVal;
                }

                if (m_LatchList != null)
                {
                    Latch targetLatch = m_LatchList.Find(target & ~m_receiverMask, ref outPort);
                    if (targetLatch != null)
                    {
                        uint[] tempValue = new uint[1];
                        targetLatch.Get(1, tempValue, outPort / m_indexScale );
                        tempVal = (int)tempValue[0];
                        return tempVal;
                    }
                    else
                    {
                        throw new System.Exception("DriverPort::ReadRegister(), invalid latch index into latch array list");
                    }
                }
            }
            finally
            {
                this.Mutex.ReleaseMutex();
            }
            // This is reached only when no latch list is set, and then it returns 0.
            return tempVal;
        }
        /// <summary>
        /// Causes length 32-bit registers to be written to this device, starting at target.
        /// The values written are read from the array data starting at index 0.
        /// </summary>
        public void Write(uint target, int length, int[] data)
        {
            Write(target, length, data, 0);
        }
        /// <summary>
        /// Causes length 32-bit registers to be written to this device, starting at target.
        /// The values written are read from the array data starting at index offset.
        /// </summary>
        /// <param name="target">16 bits {xbar, device, function}</param>
        /// <param name="length">number of 32-bit registers to be written.</param>
        /// <param name="data">input data array where write values read from.</param>
        /// <param name="offset">start index in data array.</param>
        public void Write(uint target, int length, int[] data, int offset)
        {
            this.Mutex.WaitOne();
            try
            {
                if ((m_currentAbortHandler != null) && m_currentAbortHandler.abortRequested())
                {
                    return;
                }

                if (RXInFIFOCheck(target))
                {
                    WriteFifo(target, length, data, offset, 0, null);
                }
                else if (m_LatchList != null)
                {
                    uint outPort = 0;
                    Latch targetLatch = m_LatchList.Find(target & ~m_receiverMask, ref outPort);
                    if (targetLatch != null)
                    {
                        targetLatch.Set(length, data, outPort / m_indexScale, (uint)offset);
                    }
                    else
                    {
                        throw new System.Exception("DriverPort::Write(), invalid latch index into latch array list");
                    }
                }

            }
            finally
            {
                this.Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Writes a register of the device at the target address.
        /// </summary>
        /// <param name="target">target address to write to.</param>
        /// <param name="data">data to be written.</param>
       public override void WriteRegister(uint target, int data)
        {
            this.Mutex.WaitOne();
            try
            {
                if ((m_currentAbortHandler != null) && m_currentAbortHandler.abortRequested())
                {
                    return;
                }

                if (m_LatchList != null)
                {
                    uint xbar, device, function;
                    uint latchIndex = 0;
                    Latch targetLatch = m_LatchList.Find(target & ~m_receiverMask, ref latchIndex);
                    // Writes are applied only for xbar 1 or 3. Other targets return silently, even
                    // when no latch exists.
                    ParseTarget(target, out xbar, out device, out function);
                    
                    if (xbar == (uint)1 || xbar == (uint)3)
                    {
                        if (targetLatch != null)
                        {
                            uint[] tempValue = new uint[1];
                            tempValue[0] = (uint)data;
                            targetLatch.Set(1, tempValue, latchIndex / m_indexScale);
                        }
                        else
                        {
                            throw new System.Exception("DriverPort::WriteRegister(), invalid latch index into latch array list");
                        }
                    }
                }
            }
            finally
            {
                this.Mutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Sets the current interrupt mask for this device
        /// </summary>
        /// <param name="intMask">
        /// An integer which bits determine if the device should enable(1) or disable(0) it's
        /// possible interrupt lines
        /// </param>
        protected override void SetInterruptMask(uint device, int intMask)
        {

        }

        public virtual void SetDeviceHandle(IOSession sessionIn)
        {
            m_Session = sessionIn;
            // The handle is stored before the null check, so a null session is still assigned
            // before the exception is thrown.
            if (m_Session == null)
            {
                throw new System.Exception("DriverPort::SetDeviceHandle(), Invalid Handle");
            }
            // Every new session gets a fresh, empty wait list.
            m_optWaitEvents = new List<System.Threading.WaitHandle>();
        }

        public virtual void SetLatchList(ReceiverLatchList latchListIn)
        {
            this.m_LatchList = latchListIn;
        }

        /// <summary>
        /// Sets the abort handler that is checked before each register access.
        /// </summary>
        public virtual void SetAbortHandler(AbortHandler newAbortHandler)
        {
            m_currentAbortHandler = newAbortHandler;
        }

   

        public virtual void PostAcqCleanup()
        {

        }
        public virtual void CancelIO()
        {

        }

        /// <summary>
        /// Sets the control block for reads to use.  Controls blocking/overlapped reads.  If overlapped, sets the event or callback to call and the autoreset flag.
        /// </summary>
        /// <param name="overlapInfo">From/To which to read/write, and whether read/write occurs or not.</param>
        public virtual void SetReadOverlapInfo(HwMgr.OverlapInfoBase overlapInfo)
        {
        }

        /// <summary>
        /// Sets the control block for writes to use.  Controls blocking/overlapped writes.  If overlapped, sets the event or callback to call and the autoreset flag.
        /// </summary>
        /// <param name="overlapInfo">From/To which to read/write, and whether read/write occurs or not.</param>
        public virtual void SetWriteOverlapInfo(HwMgr.OverlapInfoBase overlapInfo)
        {
        }

        /// <summary>
        /// Sets the control block for event notify to use.  Controls blocking/overlapped event notify calls.  If overlapped, sets the event or callback to call and the autoreset flag.
        /// </summary>
        /// <param name="overlapInfo">From/To which to read/write, and whether read/write occurs or not.</param>
        public virtual void SetEventOverlapInfo(HwMgr.OverlapInfoBase overlapInfo)
        {
        }

        /// <summary>
        /// Tests to see if prior enabled read overlapped IO is done.  Caller must wait their own thread for completeness.
        /// </summary>
        /// <returns>Whether read IO is still pending or not.</returns>
        public virtual bool WaitForReadOverlapDone(int msTimeout)
        {
            // Typically prior read events set to autoreset, so nothing to do here.
            return true;
        }

        /// <summary>
        /// Tests to see if prior enabled write overlapped IO is done.  Caller must wait their own thread for completeness.
        /// </summary>
        /// <returns>Whether write IO is still pending or not.</returns>
        public virtual bool WaitForWriteOverlapDone(int msTimeout)
        {
            // Typically prior write events set to autoreset, so nothing to do here.
            return true;
        }

        /// <summary>
        /// Tests to see if prior enabled event notify overlapped IO is done.  Caller must wait their own thread for completeness.
        /// </summary>
        /// <returns>Whether read IO is still pending or not.</returns>
        public virtual bool WaitForEventOverlapDone(int msTimeout)
        {
            // Typically prior notify events set to autoreset, so nothing to do here.
            return true;
        }

    }

}
