using System;
using HwMgr;
using HwMgr.Latches;

namespace HADS
{
    /// <summary>
    /// Latch writer that either writes the latch directly or, while the source is in control-stream
    /// mode, pushes the value onto the slug bus under the port mutex.
    /// </summary>
    public class StreamableLatch
    {
        private Latch m_Latch;
        /// <summary>
        /// Static, so every instance shares the wrapper fetched by the first Bind call.
        /// </summary>
        private static SourceApiWrapper m_sourceApi;

        public string Name
        {
            get { return m_Name; }
            set
            {
                m_Name = value;
                // m_Latch is created in the constructor, so setting the name before Bind is
                // allowed.
                m_Latch.Name = value;
            }
        }

        private void AddToStream(UInt32 val)
        {
            try
            {
                Byte buf8;
                UInt16 buf16;
                UInt32 data = 0;
                UInt32 buf32 = 0;

                // Holds the active port mutex across the whole shadow-update-and-bus-write
                // sequence so other writers cannot interleave between the steps.
                m_sourceApi.SourceApi.ActivePort.Mutex.WaitOne();

                UInt32 byteAddress = (UInt32)m_Latch.Ctrl(0);  // get the address
                long latchSize = m_Latch.Ctrl(1);	// get the size of the latch
                // While data-only mode is on, Set updates the shadow register only; the bus write
                // below then pushes that value out.
                int dataMode = 1;

                m_Latch.Ctrl(2, ref dataMode);  // Turn on data only mode.

                m_Latch.Set(val);   // write the new value to the shadownreg.

                // now write to the slugbus - giving it the interdimensional address
                if (latchSize == 0)
                {
                    // 1 byte latch
                    m_Latch.Ctrl(3, ref buf32);	// get data from shadow
                    buf8 = (Byte)(buf32 & 0xff);
                    m_sourceApi.SourceApi.TxFpga.SlugBus.Write(byteAddress, buf8, 8);
                }
                else if (latchSize == 1)
                {
                    // 2 byte latch
                    m_Latch.Ctrl(3, ref buf32);	// get data from shadow
                    buf16 = (UInt16)(buf32 & 0xffff);
                    m_sourceApi.SourceApi.TxFpga.SlugBus.Write(byteAddress, buf16, 16);
                }
                else if (latchSize == 2)
                {
                    // 4 byte latch
                    m_Latch.Ctrl(3, ref data);	// get data from shadow
                    m_sourceApi.SourceApi.TxFpga.SlugBus.Write(byteAddress, data, 32);
                }
                else if (latchSize == 3)
                {
                    // 2 byte presto
                    m_Latch.Ctrl(3, ref buf32);	// get data from shadow
                    buf16 = (UInt16)(buf32 & 0xffff);
                    m_sourceApi.SourceApi.TxFpga.SlugBus.WritePresto(byteAddress, buf16);
                }
                else
                {
                    throw (new Exception("Bad latch type in addToStream"));
                }
            }
            finally
            {
                //we want to clear this whether or not the above code succeeds... hence the try/finally
                int data = 0;
                // Data-only mode is turned off and the mutex released even if a write throws. If
                // WaitOne itself threw, ReleaseMutex here would also throw.
                m_Latch.Ctrl(2, ref data); //Always turn off boolean.);
                m_sourceApi.SourceApi.ActivePort.Mutex.ReleaseMutex();
            }
        }

        private void AddToStream(UInt64 val)
        {
            try
            {
                m_sourceApi.SourceApi.ActivePort.Mutex.WaitOne();
                UInt32 byteAddress;
                int latchSize;
                int dataMode = 1;

                byteAddress = (UInt32)m_Latch.Ctrl(0);  // get the address
                latchSize = m_Latch.Ctrl(1);	// get the size of the latch

                m_Latch.Ctrl(2, ref dataMode);  // Turn on data only mode.

                m_Latch.Set(val);   // write the new value to the shadownreg.

                // now write to the slugbus - giving it the interdimensional address
                if (latchSize == 4)
                {
                    // 8 byte presto
                    m_Latch.Ctrl(3, ref val);	// get data from shadow
                    m_sourceApi.SourceApi.TxFpga.SlugBus.WritePresto64(byteAddress, val);
                }
                else
                {
                    throw (new Exception("Bad latch type in addToStream"));
                }
            }
            finally
            {
                //we want to clear this whether or not the above code succeeds... hence the try/finally
                int data = 0;
                m_Latch.Ctrl(2, ref data); //Always turn off boolean.);
                m_sourceApi.SourceApi.ActivePort.Mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Unlike the other overloads, forceWrite has no default here and must be passed.
        /// </summary>
        public void Set(byte val, bool forceWrite)
        {
            try
            {
                // The mode lock is held until the stream write finishes, so the control-stream
                // mode cannot change between the check and the write.
                m_sourceApi.LockControlStreamMode();
                if (m_sourceApi.GetCurrentControlStreamMode())
                {   //we need to keep this locked the entire tiem until we've completed writing out the stream
                    AddToStream(val);
                }
                else
                    if (!forceWrite)
                    {
                        //if we don't want to force the new val to be set from the hw regardless, check first to see if the new val is diff than the current val
                        byte curVal = new byte();
                        m_Latch.Get(ref curVal);
                        if (curVal != val)
                        {
                            m_Latch.Set(val);
                        }
                    }
                    else
                    {
                        m_Latch.Set(val);
                    }
            }
            finally
            {
                m_sourceApi.UnlockControlStreamMode();
            }
        }

        public void Set(UInt16 val, bool forceWrite = true)
        {
            try
            {
                m_sourceApi.LockControlStreamMode();
                if (m_sourceApi.GetCurrentControlStreamMode())
                {   //we need to keep this locked the entire tiem until we've completed writing out the stream
                    AddToStream(val);
                }
                else
                    if (!forceWrite)
                    {
                        //if we don't want to force the new val to be set from the hw regardless, check first to see if the new val is diff than the current val
                        UInt16 curVal = new UInt16();
                        m_Latch.Get(ref curVal);
                        if (curVal != val)
                        {
                            m_Latch.Set(val);
                        }
                    }
                    else
                    {
                        m_Latch.Set(val);
                    }
            }
            finally
            {
                m_sourceApi.UnlockControlStreamMode();
            }
        }

        public void Set(UInt32 val, bool forceWrite = true)
        {
            try
            {
                m_sourceApi.LockControlStreamMode();
                if (m_sourceApi.GetCurrentControlStreamMode())
                {   //we need to keep this locked the entire tiem until we've completed writing out the stream
                    AddToStream(val);
                }
                else
                    if (!forceWrite)
                    {
                        //if we don't want to force the new val to be set from the hw regardless, check first to see if the new val is diff than the current val
                        UInt32 curVal = new UInt32();
                        m_Latch.Get(ref curVal);
                        if (curVal != val)
                        {
                            m_Latch.Set(val);
                        }
                    }
                    else
                    {
                        m_Latch.Set(val);
                    }
            }
            finally
            {
                m_sourceApi.UnlockControlStreamMode();
            }
        }

        public void Set(int val, bool forceWrite = true)
        {
            try
            {
                m_sourceApi.LockControlStreamMode();
                if (m_sourceApi.GetCurrentControlStreamMode())
                {   //we need to keep this locked the entire tiem until we've completed writing out the stream
                    // A negative int is reinterpreted as uint; for example, -1 is streamed as
                    // 0xFFFFFFFF.
                    AddToStream((uint)val);
                }
                else
                    if (!forceWrite)
                    {
                        //if we don't want to force the new val to be set from the hw regardless, check first to see if the new val is diff than the current val
                        int curVal = new int();
                        m_Latch.Get(ref curVal);
                        if (curVal != val)
                        {
                            m_Latch.Set(val);
                        }
                    }
                    else
                    {
                        m_Latch.Set(val);
                    }
            }
            finally
            {
                m_sourceApi.UnlockControlStreamMode();
            }
        }
        public void Set(UInt64 val, bool forceWrite = true)
        {
            try
            {
                m_sourceApi.LockControlStreamMode();
                if (m_sourceApi.GetCurrentControlStreamMode())
                {   //we need to keep this locked the entire tiem until we've completed writing out the stream
                    AddToStream(val);
                }
                else
                    if (!forceWrite)
                    {
                        //if we don't want to force the new val to be set from the hw regardless, check first to see if the new val is diff than the current val
                        UInt64 curVal = new UInt64();
                        m_Latch.Get(ref curVal);
                        if (curVal != val)
                        {
                            m_Latch.Set(val);
                        }
                    }
                    else
                    {
                        m_Latch.Set(val);
                    }
            }
            finally
            {
                m_sourceApi.UnlockControlStreamMode();
            }
        }


        public void Get(ref byte val)
        {
            m_Latch.Get(ref val);
        }
        public void Get(ref UInt16 val)
        {
            m_Latch.Get(ref val);
        }
        public void Get(ref UInt32 val)
        {
            m_Latch.Get(ref val);
        }
        public void Get(ref int val)
        {
            m_Latch.Get(ref val);
        }
        public void Get(ref UInt64 val)
        {
            m_Latch.Get(ref val);
        }
        public StreamableLatch()
        {
            m_Latch = new Latch();
        }
        public void Bind(HardwareManager hwMgr)
        {
            // Only the first Bind fetches the wrapper; later calls reuse it whatever hwMgr is
            // passed.
            if (m_sourceApi == null)
            {
                m_sourceApi = (SourceApiWrapper)hwMgr.GetHardware("SourceApiWrapper");
            }
            m_Latch.Bind(hwMgr);
        }
        private string m_Name;
    }

}
