/*
 * Wraps remote calls to a stream-store service over the base RPC class. Each method names a
 * command number from Cmds, declares its argument and reply counts, sends its arguments, reads its
 * replies and then reads the integer result. SSHandle carries the handle from XLROpen into the
 * other calls and converts implicitly to and from int and uint.
 */
namespace HADS.StreamStore
{
    public class SSHandle
    {
        uint handle;

        SSHandle(uint value)
        {
            handle = value;
        }

        /// <summary>
        /// The int conversions reinterpret the bits in an unchecked context, so a negative int
        /// becomes a large uint and converts back unchanged.
        /// </summary>
        public static implicit operator SSHandle(int value)
        {
            return new SSHandle((uint)value);
        }
        public static implicit operator int(SSHandle handle)
        {
            return (int)handle.handle;
        }
        public static implicit operator SSHandle(uint value)
        {
            return new SSHandle(value);
        }
        public static implicit operator uint(SSHandle handle)
        {
            return handle.handle;
        }
    }

    public class ConduantStreamStoreRpc : FeldsparWBDIFRpcBase
    {
        public ConduantStreamStoreRpc(string pathName) : base(pathName, "StreamStoreRpc")
        {
        }


        private enum Cmds
        {
            XlrOpen=1,
            XlrGetBaseAddr=2,
            XlrGetBaseRange=3,
            XlrGetWindowAddr=4,
            XLRGetUserDirLength=5,
            XLRGetUserDir=6,
        };

        /// <summary>
        /// The counts given to Function (one argument, one reply) match the Arg and Reply calls
        /// that follow. The reply is read before Result, and success means a result of zero.
        /// </summary>
        public bool XLROpen(uint devIndex, out SSHandle XlrHandle)
        {
            Function((int)Cmds.XlrOpen, 1, 1);
            Arg(devIndex);
            int xlrHandle;
            Reply(out xlrHandle);
            int result = Result();

            XlrHandle = (SSHandle)xlrHandle;

                    
            return result == 0;
        }

        public uint XLRGetBaseAddr(SSHandle XlrHandle)
        {
            // The handle is sent as an int. The returned value is the result itself cast to uint;
            // no separate status is read.
            int v = XlrHandle;
            Function((int)Cmds.XlrGetBaseAddr, 1, 0);
            Arg(v);
            return (uint)Result();
        }

        public uint XLRGetBaseRange(SSHandle XlrHandle)
        {
            int v = XlrHandle;
            Function((int)Cmds.XlrGetBaseRange, 1, 0);
            Arg(v);
            return (uint)Result();
        }

        public uint XLRGetWindowAddr(SSHandle XlrHandle)
        {
            int v = XlrHandle;
            Function((int)Cmds.XlrGetWindowAddr, 1, 0);
            Arg(v);
            return (uint)Result();
        }

        public uint XLRGetUserDirLength(SSHandle XlrHandle)
        {
            int v = XlrHandle;
            Function((int)Cmds.XLRGetUserDirLength, 1, 0);
            Arg(v);
            return (uint)Result();
        }

        /// <summary>
        /// Declares three arguments and one reply, which is read into the caller's buffer. Returns
        /// true when the result is zero.
        /// </summary>
        public bool XLRGetUserDir(SSHandle XlrHandle, uint length, uint offset, byte[] buffer)
        {
            int v = XlrHandle;
            Function((int)Cmds.XLRGetUserDir, 3, 1);
            Arg(v);
            Arg(length);
            Arg(offset);
            Reply(buffer);
            return Result() == 0;
        }

    }
}
