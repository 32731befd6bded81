// Stand-in for an outside library of the host framework: the types of namespace NativeWrapper that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace NativeWrapper
{
    public partial class Dsp
    {
        /// <summary>The standard filter shapes of FilterStdResponse.</summary>
        public enum FilterTypes { KaiserWindow }
        /// <summary>
        /// The magnitude response of a standard low-pass shape over bins 0..correctionFilterSize-1: 1 up to the cutoff
        /// bin, a raised-cosine roll-off over width times the cutoff (bins) after it, and 0 beyond.
        /// </summary>
        public static double[] FilterStdResponse(FilterTypes kaiserWindow, double cutoff, double width, int correctionFilterSize)
        {
            double[] response = new double[correctionFilterSize];
            double transition = width * cutoff;
            for (int i = 0; i < correctionFilterSize; i++)
            {
                response[i] = i <= cutoff ? 1.0
                    : i >= cutoff + transition ? 0.0
                    : 0.5 * (1.0 + global::System.Math.Cos(global::System.Math.PI * (i - cutoff) / transition));
            }
            return response;
        }
        /// <summary>
        /// In-place discrete Fourier transform of length complex points held as interleaved real and imaginary
        /// parts. Sign 1 is the forward transform (exp(-j2 pi kn/N)), sign -1 the inverse (exp(+j2 pi kn/N)); neither
        /// is scaled.
        /// </summary>
        public static void fft(double[] flatnessFilterInitialTaps, int length, int arg2)
        {
            double[] result = new double[2 * length];
            for (int k = 0; k < length; k++)
            {
                double re = 0, im = 0;
                for (int n = 0; n < length; n++)
                {
                    double a = -arg2 * 2.0 * global::System.Math.PI * (((long)k * n) % length) / length;
                    double c = global::System.Math.Cos(a), s = global::System.Math.Sin(a);
                    re += flatnessFilterInitialTaps[2 * n] * c - flatnessFilterInitialTaps[2 * n + 1] * s;
                    im += flatnessFilterInitialTaps[2 * n] * s + flatnessFilterInitialTaps[2 * n + 1] * c;
                }
                result[2 * k] = re;
                result[2 * k + 1] = im;
            }
            global::System.Array.Copy(result, flatnessFilterInitialTaps, 2 * length);
        }
    }
    public partial class IFeldsparAlignment
    {
        public bool CorrectionEnabled { get; set; }
    }
    public partial class IoControlCodes
    {
        public static object AvailDataControl { get; set; }
        public static object ExecControl { get; set; }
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
    /// A session on a device file. A path of the model's driver devices (HwMgr DriverDevice) opens
    /// that device, another path an existing file; any other path fails to open. On a driver device a
    /// control call waits for one of its interrupts and a read takes its capture memory; both complete
    /// as the device gives them (see DriverDevice). A session on the path of a bridge of the model is
    /// bound by its first control call to the channel whose (zero padded ASCII) name that call hands
    /// in; its writes go to the channel and its reads take what the channel was given, both pending
    /// until EndIO (a read with nothing to take times out).
    /// </summary>
    public partial class IOSession : global::System.IDisposable
    {
        private readonly global::HwMgr.Devices.DriverDevice m_Device;
        private readonly global::HwMgr.Devices.NonTransparentBridgeDevice m_Bridge;
        private global::HwMgr.Devices.NonTransparentBridgeDevice.NamedChannel m_Channel;
        public IOSession(string deviceName, string hardwareSuffix) { }
        public global::NativeWrapper.IOResult BeginRead(object data, uint arg1, object readFifoContext)
        {
            global::HwMgr.SafePinnedObject pinned = data as global::HwMgr.SafePinnedObject;
            if (m_Channel != null)
            {
                var channel = m_Channel;
                var read = new global::NativeWrapper.IOResult { IOPending = true };
                read.Complete = timeout =>
                {
                    int n = channel.Take((byte[])pinned.Target, pinned.Offset, (int)arg1, timeout);
                    read.NumBytesTransferred = (uint)n;
                    return n > 0 ? global::NativeWrapper.IOResult.IOStatus.Success : global::NativeWrapper.IOResult.IOStatus.Timeout;
                };
                return read;
            }
            int[] buffer = pinned != null ? pinned.Target as int[] : null;
            if (m_Device == null || buffer == null)
                return new global::NativeWrapper.IOResult { IOPending = false, CompletedSynchronously = false, ErrorCode = 1 };
            m_Device.Read(buffer, pinned.Offset, (int)(arg1 / sizeof(int)));
            return Pending(true, arg1);
        }
        /// <summary>Waits for the I/O or one of the handles: 0 when the I/O completed, i + 1 when handle i
        /// was signalled, WaitHandle.WaitTimeout (258) when the time ran out (-1: no limit).</summary>
        public int EndIO(object ioResult, global::System.Collections.Generic.List<global::System.Threading.WaitHandle> waitHandles, int waitMsTimeout)
        {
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
        public bool CancelIO() { return true; }
        public bool GetResult(global::NativeWrapper.IOResult ioResult, out uint retVal)
        {
            retVal = ioResult == null ? 0 : ioResult.NumBytesTransferred;
            return ioResult != null && ioResult.IsCompleted && ioResult.ErrorCode == 0;
        }
        public int GetLastError() { return 0; }
        public global::NativeWrapper.IOResult BeginWrite(object pinnedDataBuffer, uint arg1, global::HwMgr.OverlapInfo<int> writeFifoContext)
        {
            if (m_Channel == null)
                return default;
            var pinned = (global::HwMgr.SafePinnedObject)pinnedDataBuffer;
            m_Channel.Write((byte[])pinned.Target, pinned.Offset, (int)arg1);
            var write = new global::NativeWrapper.IOResult { IOPending = true, NumBytesTransferred = arg1 };
            write.Complete = timeout => global::NativeWrapper.IOResult.IOStatus.Success;
            return write;
        }
        /// <summary>The driver's control that waits for an interrupt (IOCTL_PHYSICS_WAIT4IRQ).</summary>
        public const uint WaitForInterruptControl = 0x00226014;
        /// <summary>A control call of the device: the wait for the interrupts of its input word is
        /// pending until the device raises one; any other control (clearing interrupts, ...) completes
        /// at once.</summary>
        public global::NativeWrapper.IOResult BeginControl(uint iOCTL_PHYSICS_WAIT4IRQ, global::HwMgr.SafePinnedObject arg1, object pinnedDataBuffer, object ctxEventP)
        {
            if (m_Bridge != null && arg1.Target is byte[])
            {
                byte[] name = (byte[])arg1.Target;
                int end = global::System.Array.IndexOf(name, (byte)0);
                m_Channel = m_Bridge.GetChannel(global::System.Text.Encoding.ASCII.GetString(name, 0, end < 0 ? name.Length : end));
                return new global::NativeWrapper.IOResult { IsCompleted = true, CompletedSynchronously = true };
            }
            if (m_Device == null)
                return new global::NativeWrapper.IOResult { IOPending = false, CompletedSynchronously = false, ErrorCode = 1 };
            uint bits = arg1 != null && (arg1.Target is uint || arg1.Target is int) ? global::System.Convert.ToUInt32(arg1.Target is int ? (uint)(int)arg1.Target : arg1.Target) : 0u;
            return Pending(iOCTL_PHYSICS_WAIT4IRQ != WaitForInterruptControl || (bits & m_Device.HeldInterrupts) == 0, 0);
        }
        public IOSession(string pathName, global::System.IO.FileAccess readWrite, global::System.IO.FileShare readWrite2, bool arg3)
        {
            m_Bridge = global::HwMgr.HardwareManager.Instance.GetBridgeByPath(pathName);
            if (m_Bridge != null)
                return;
            m_Device = global::HwMgr.HardwareManager.Instance.GetDriverDevice(pathName);
            if (m_Device == null && !global::System.IO.File.Exists(pathName))
                throw new global::System.IO.FileNotFoundException("no device " + pathName, pathName);
        }
        public void Dispose() { }
        public global::NativeWrapper.IOResult Read(global::HwMgr.SafePinnedObject arg0, uint arg1) { return default; }
        public IOSession(object fd, bool arg1) { }
        public global::NativeWrapper.IOResult BeginControl(object execControl, global::HwMgr.SafePinnedObject arg1, global::HwMgr.SafePinnedObject arg2) { return default; }
        public global::NativeWrapper.IOResult BeginRead(global::HwMgr.SafePinnedObject inBuffer, uint readCount) { return default; }
        public IOSession() { }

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
