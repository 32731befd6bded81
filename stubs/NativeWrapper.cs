// Stand-in for an outside library of the host framework: the types of namespace NativeWrapper that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace NativeWrapper
{
    public partial class IFeldsparAlignment
    {
        public bool CorrectionEnabled { get; set; }
    }
    /// <summary>Control codes of a bridge channel: the bytes waiting to be read, and the exec of the channel's command.</summary>
    public static partial class IoControlCodes
    {
        public const uint AvailDataControl = 1;
        public const uint ExecControl = 2;
    }
    public partial class IOResult
    {
        public bool IOPending { get; set; }
        public bool CompletedSynchronously { get; set; }
        public int ErrorCode { get; set; }
        public uint NumBytesTransferred { get; set; }
        public bool IsCompleted { get; set; }
        public global::System.Threading.WaitHandle AsyncWaitHandle { get; set; }
        /// <summary>How the session completes a pending I/O within a timeout (ms); gives an IOStatus.</summary>
        internal global::System.Func<int, int> Complete { get; set; }
        /// <summary>What IOSession.EndIO returns: the I/O completed, one of the extra handles was signalled, or the wait timed out.</summary>
        public static class IOStatus
        {
            public const int Success = 0;
            public const int Signaled = 1;
            public const int Timeout = 258;
        }
    }
    /// <summary>
    /// A session on a device file. On a bridge to an embedded card (by its device file, then bound by
    /// a control call to the channel whose zero padded ASCII name it hands in, or by a channel's file)
    /// reads, writes and the exec control are overlapped: they are pending until the card's end gives
    /// the bytes or the command's exit. A path of the model's driver devices (HwMgr DriverDevice)
    /// opens that device: a control call waits for one of its interrupts and a read takes its capture
    /// memory, both as the device gives them (see DriverDevice). A session on a local file reads it;
    /// any other path fails to open.
    /// </summary>
    public partial class IOSession : global::System.IDisposable
    {
        private global::HwMgr.Devices.DriverDevice m_Device;
        private global::HwMgr.Devices.NonTransparentBridgeDevice m_Bridge;
        private global::HwMgr.Devices.NonTransparentBridgeDevice.NonTransparentBridgeChannel m_Channel;
        private global::System.IO.FileStream m_File;
        private readonly global::System.Collections.Generic.List<global::System.Action> m_PendingReads = new global::System.Collections.Generic.List<global::System.Action>();
        private int m_LastError;
        public IOSession(string deviceName, string hardwareSuffix) { }
        public global::NativeWrapper.IOResult BeginRead(object data, uint readCount, object readFifoContext)
        {
            global::HwMgr.SafePinnedObject pinned = data as global::HwMgr.SafePinnedObject;
            if (m_Device != null && pinned != null && pinned.Target is int[])
            {
                m_Device.Read((int[])pinned.Target, pinned.Offset, (int)(readCount / sizeof(int)));
                return Pending(true, readCount);
            }
            if (m_Channel == null || pinned == null)
                return new global::NativeWrapper.IOResult { ErrorCode = 1 };
            var result = new global::NativeWrapper.IOResult { IOPending = true, AsyncWaitHandle = new global::System.Threading.ManualResetEvent(false) };
            var queue = m_Channel.Shared.ToHost;
            global::System.Action serve = null;
            serve = () =>
            {
                byte[] bytes = queue.Take(0, (int)readCount, 0, null);
                if (bytes.Length == 0)
                {
                    queue.WhenData(serve);
                    return;
                }
                lock (m_PendingReads) m_PendingReads.Remove(serve);
                global::System.Buffer.BlockCopy(bytes, 0, (global::System.Array)pinned.Target, pinned.Offset, bytes.Length);
                result.NumBytesTransferred = (uint)bytes.Length;
                result.IsCompleted = true;
                ((global::System.Threading.ManualResetEvent)result.AsyncWaitHandle).Set();
            };
            lock (m_PendingReads) m_PendingReads.Add(serve);
            queue.WhenData(serve);
            return result;
        }
        public global::NativeWrapper.IOResult BeginRead(global::HwMgr.SafePinnedObject inBuffer, uint readCount) { return BeginRead((object)inBuffer, readCount, null); }
        /// <summary>Waits for the I/O or one of the handles: 0 when the I/O completed, i + 1 when handle i
        /// was signalled, WaitHandle.WaitTimeout (258) when the time ran out (-1: no limit). An overlap
        /// info (a receiver transfer's) is complete at once.</summary>
        public int EndIO(object ioResult, global::System.Collections.Generic.List<global::System.Threading.WaitHandle> waitHandles, int waitMsTimeout)
        {
            // An overlap of a receiver transfer: the stand-in receiver does its transfers at once.
            if (ioResult is global::HwMgr.OverlapInfoBase)
                return global::NativeWrapper.IOResult.IOStatus.Success;
            var result = (global::NativeWrapper.IOResult)ioResult;
            if (result.Complete != null)
            {
                if (waitHandles != null && waitHandles.Count > 0 && global::System.Threading.WaitHandle.WaitAny(waitHandles.ToArray(), 0) != global::System.Threading.WaitHandle.WaitTimeout)
                    return global::NativeWrapper.IOResult.IOStatus.Signaled;
                int status = result.Complete(waitMsTimeout);
                result.IsCompleted = status == global::NativeWrapper.IOResult.IOStatus.Success;
                return status;
            }
            var handles = new global::System.Collections.Generic.List<global::System.Threading.WaitHandle>();
            handles.Add(result.AsyncWaitHandle);
            if (waitHandles != null)
                handles.AddRange(waitHandles);
            return global::System.Threading.WaitHandle.WaitAny(handles.ToArray(), waitMsTimeout);
        }
        /// <summary>Cancels the session's pending reads.</summary>
        public bool CancelIO()
        {
            lock (m_PendingReads)
            {
                if (m_Channel == null)
                    return true;
                foreach (global::System.Action serve in m_PendingReads)
                    m_Channel.Shared.ToHost.Forget(serve);
                m_PendingReads.Clear();
            }
            return true;
        }
        /// <summary>The bytes an I/O moved; false while it is pending (last error 996, I/O incomplete).</summary>
        public bool GetResult(global::NativeWrapper.IOResult ioResult, out uint retVal)
        {
            retVal = ioResult == null ? 0 : ioResult.NumBytesTransferred;
            m_LastError = ioResult != null && ioResult.IsCompleted ? 0 : 996;
            return ioResult != null && ioResult.IsCompleted && ioResult.ErrorCode == 0;
        }
        public int GetLastError() { return m_LastError; }
        /// <summary>Sends writeCount bytes of the pinned buffer (from its offset) to the card on the bound channel.</summary>
        public global::NativeWrapper.IOResult BeginWrite(object pinnedDataBuffer, uint writeCount, global::HwMgr.OverlapInfo<int> writeFifoContext)
        {
            global::HwMgr.SafePinnedObject pinned = pinnedDataBuffer as global::HwMgr.SafePinnedObject;
            if (m_Channel == null || pinned == null)
                return new global::NativeWrapper.IOResult { ErrorCode = 1 };
            byte[] bytes = new byte[writeCount];
            global::System.Buffer.BlockCopy((global::System.Array)pinned.Target, pinned.Offset, bytes, 0, bytes.Length);
            m_Bridge.WriteToDevice(m_Channel, bytes, bytes.Length);
            return Completed(writeCount);
        }
        /// <summary>The driver's control that waits for an interrupt (IOCTL_PHYSICS_WAIT4IRQ).</summary>
        public const uint WaitForInterruptControl = 0x00226014;
        /// <summary>
        /// On a bridge session a control call that hands in a name (zero-padded ASCII) binds the session
        /// to that channel. On a driver device the wait for the interrupts of its input word is pending
        /// until the device raises one; any other control (clearing interrupts, ...) completes at once.
        /// </summary>
        public global::NativeWrapper.IOResult BeginControl(uint controlCode, global::HwMgr.SafePinnedObject inBuffer, object pinnedDataBuffer, object ctxEventP)
        {
            if (m_Bridge != null && inBuffer != null && inBuffer.Target is byte[])
            {
                m_Channel = m_Bridge.OpenNewChannel((byte[])inBuffer.Target, true);
                return Completed(0);
            }
            if (m_Device == null)
                return new global::NativeWrapper.IOResult { ErrorCode = 1 };
            uint bits = inBuffer != null && (inBuffer.Target is uint || inBuffer.Target is int) ? global::System.Convert.ToUInt32(inBuffer.Target is int ? (uint)(int)inBuffer.Target : inBuffer.Target) : 0u;
            return Pending(controlCode != WaitForInterruptControl || (bits & m_Device.HeldInterrupts) == 0, 0);
        }
        public IOSession(string pathName, global::System.IO.FileAccess access, global::System.IO.FileShare share, bool arg3)
        {
            m_Bridge = global::HwMgr.HardwareManager.Instance.GetBridgeByPath(pathName);
            if (m_Bridge != null)
                return;
            m_Device = global::HwMgr.HardwareManager.Instance.GetDriverDevice(pathName);
            if (m_Device == null)
                m_File = new global::System.IO.FileStream(pathName, global::System.IO.FileMode.Open, access, share);
        }
        public void Dispose()
        {
            if (m_File != null)
                m_File.Dispose();
            if (m_Channel != null && m_Bridge != null)
                m_Channel.Dispose();
        }
        /// <summary>Reads up to readCount bytes of the local file into the pinned buffer (from its offset).</summary>
        public global::NativeWrapper.IOResult Read(global::HwMgr.SafePinnedObject buffer, uint readCount)
        {
            int count = m_File.Read((byte[])buffer.Target, buffer.Offset, (int)readCount);
            return new global::NativeWrapper.IOResult { IsCompleted = true, NumBytesTransferred = (uint)count };
        }
        /// <summary>A session on the channel whose file is fd.</summary>
        public IOSession(object fd, bool arg1)
        {
            m_Channel = global::HwMgr.Devices.NonTransparentBridgeDevice.NonTransparentBridgeChannel.FromFd(fd);
            if (m_Channel != null)
                m_Bridge = m_Channel.Device;
        }
        /// <summary>The exec control: pending until the channel's command exits; its exit status goes into exitStatus.</summary>
        public global::NativeWrapper.IOResult BeginControl(object execControl, global::HwMgr.SafePinnedObject arg1, global::HwMgr.SafePinnedObject exitStatus)
        {
            if (m_Channel == null || !(execControl is uint) || (uint)execControl != global::NativeWrapper.IoControlCodes.ExecControl)
                return new global::NativeWrapper.IOResult { ErrorCode = 1 };
            var shared = m_Channel.Shared;
            var result = new global::NativeWrapper.IOResult { IOPending = true, AsyncWaitHandle = new global::System.Threading.ManualResetEvent(false) };
            global::System.Threading.ThreadPool.RegisterWaitForSingleObject(shared.Exited, (state, timedOut) =>
            {
                exitStatus.Target = shared.ExitStatus;
                result.IsCompleted = true;
                ((global::System.Threading.ManualResetEvent)result.AsyncWaitHandle).Set();
            }, null, -1, true);
            return result;
        }
        public IOSession() { }

        private static global::NativeWrapper.IOResult Completed(uint bytes)
        {
            return new global::NativeWrapper.IOResult { IOPending = true, IsCompleted = true, NumBytesTransferred = bytes, AsyncWaitHandle = new global::System.Threading.ManualResetEvent(true) };
        }

        private static global::NativeWrapper.IOResult Pending(bool completed, uint bytes)
        {
            return new global::NativeWrapper.IOResult
            {
                IOPending = true,
                IsCompleted = completed,
                NumBytesTransferred = completed ? bytes : 0,
                AsyncWaitHandle = new global::System.Threading.ManualResetEvent(completed),
            };
        }
    }
    /// <summary>What IOSession.EndIO returns, as read by the FIFO ports: completion, abort (an extra handle signalled) or timeout.</summary>
    public enum WaitForCompletionOrAbort { Completion = 0, Abort = 1, Timeout = 258 }
    public partial class NativeWrapper
    {
    }
    public partial class ReceiverEventArgs : global::System.EventArgs
    {
        public int EventFlags { get; set; }
    }
    public delegate void ReceiverEventDelegate(object sender, global::NativeWrapper.ReceiverEventArgs eventArgs);

}
