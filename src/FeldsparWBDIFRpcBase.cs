/*
 * Builds request and reply calls on top of a FeldsparWBDIFIoChannel, writing big-endian fields
 * through a BinaryWriter and reading replies through a BinaryReader over the same stream. A call
 * runs in a fixed order. Function takes m_Lock and writes the call header, each Arg appends a
 * typed argument, any Reply reads an extra reply, and Result flushes the request, reads the final
 * reply and releases the lock. Holding the lock across the whole sequence keeps calls from
 * different threads from interleaving on the shared channel.
 */
using System;
using System.Threading;
using System.IO;
using System.Net;

namespace HADS
{
    public class FeldsparWBDIFRpcBase
    {
        /// <summary>
        /// The 200 read timeout replaces the channel's 10 ms default so reply reads can wait
        /// longer; writes keep the default.
        /// </summary>
        public FeldsparWBDIFRpcBase(string pathName, string channelName)
        {
            m_Lock = new object();

            m_Channel = new FeldsparWBDIFIoChannel(pathName, channelName);
            m_MemoryStream = new MemoryStream();
            m_Writer = new BinaryWriter(m_Channel);
            m_Reader = new BinaryReader(m_Channel);

            m_Channel.ReadTimeout = 200;
        }


        /// <summary>
        /// Sends call 0 with one int argument of 1 and one expected reply, then reads that reply
        /// into a one-byte buffer. When no reply arrives, the channel returns 0 bytes, the reader
        /// throws EndOfStreamException, and Result turns that into false.
        /// </summary>
        public bool TestConnection()
        {
            byte[] Buffer = new byte[1];

            m_IoTimeout = 10;
            // Pushes out anything already queued in the writer and the channel before the test
            // call starts.
            FlushBuffer();
            Function(0, 1, 0);
            Arg(1);
            bool retVal = Result(Buffer);
            m_IoTimeout = -1;
            return retVal;
        }

        // Where:
        //    uint Function(IntPtr handle, uint which, uint numArgs, uint numReplies, va args)

        protected void Function(short which, int numArgs, int numReplies)
        {
            // Enters m_Lock and leaves it held; the matching Result, or a Reply that fails,
            // releases it. Every Function must therefore be followed by one of these on the same
            // thread. The header is seven bytes: a zero byte, then which, numArgs and numReplies
            // as 16-bit values. HostToNetworkOrder swaps the bytes so that the little-endian
            // BinaryWriter puts the high byte first; which = 1 goes out as 00 01. The short casts
            // cut numArgs and numReplies to 16 bits.
            byte argumentCountType = 0;

            Monitor.Enter(m_Lock);
            //Write the starting argument count
            m_Writer.Write(argumentCountType);
            //Write which
            ushort networkWhich = (ushort)IPAddress.HostToNetworkOrder(which);
            m_Writer.Write(networkWhich);

            ushort networkNumArgs = (ushort)IPAddress.HostToNetworkOrder((short)numArgs);
            m_Writer.Write(networkNumArgs);

            ushort networkNumReplies = (ushort)IPAddress.HostToNetworkOrder((short)numReplies);
            m_Writer.Write(networkNumReplies);
        }

        /// <summary>
        /// Each argument starts with a 2-byte type code and a 4-byte length, both big-endian, and
        /// the value follows.
        /// </summary>
        protected void AddArgHeader(ArgumentType argType, int length)
        {
            short argumentType = IPAddress.HostToNetworkOrder((short)argType);
            m_Writer.Write(argumentType);
            m_Writer.Write(IPAddress.HostToNetworkOrder(length));
        }

        /// <summary>
        /// Adds a ten-byte argument: type IntType, length 4, then the value in big-endian order.
        /// </summary>
        protected void Arg(int value)
        {
            int networkValue = IPAddress.HostToNetworkOrder(value);
            AddArgHeader(ArgumentType.IntType, 4);
            m_Writer.Write(networkValue);
        }

        /// <summary>
        /// The value is reinterpreted as int for the byte swap, so values above int.MaxValue keep
        /// their bit pattern.
        /// </summary>
        protected void Arg(uint value)
        {
            uint networkValue = (uint)IPAddress.NetworkToHostOrder((int)value);
            AddArgHeader(ArgumentType.UIntType, 4);
            m_Writer.Write(networkValue);
        }

        /// <summary>
        /// BinaryWriter.Flush also flushes the channel, and that is what pushes a partly filled
        /// 512-byte buffer to the device.
        /// </summary>
        protected void FlushBuffer()
        {
            m_Writer.Flush();
        }

        /// <summary>
        /// Ends a call: it flushes the request, reads the reply header, and copies argSize reply
        /// bytes into p. The lock is released in every case. Only EndOfStreamException, which the
        /// reader throws when the channel returns no data, becomes false; any other exception
        /// propagates after the lock is released.
        /// </summary>
        protected bool Result(byte[] p)
        {
            ArgumentType argType;
            uint argSize;
            bool retVal = true;

            try
            {
                FlushBuffer();
                ReadArgHeader(out argType, out argSize);
                Array.Copy(m_Reader.ReadBytes((int)argSize), p, (int)argSize);
            }
            catch (EndOfStreamException)
            {
                retVal = false;
            }
            finally
            {
                Monitor.Exit(m_Lock);
            }
            return retVal;
        }

        /// <summary>
        /// Reads a four-byte value after the header and converts it from big-endian. Unlike the
        /// byte[] overload, it lets EndOfStreamException propagate to the caller.
        /// </summary>
        protected int Result()
        {
            int val;
            ArgumentType argType;
            uint argSize;

            try
            {
                FlushBuffer();
                ReadArgHeader(out argType, out argSize);
                val = m_Reader.ReadInt32();
            }
            finally
            {
                // As in the byte[] overload, the lock is released even if the reads above throw.
                Monitor.Exit(m_Lock);
            }

            return IPAddress.NetworkToHostOrder(val);
        }

        /// <summary>
        /// Reads the same six-byte layout that AddArgHeader writes: the type, then the size, both
        /// converted back from big-endian. A reply that is cut short throws EndOfStreamException
        /// from the reader.
        /// </summary>
        protected void ReadArgHeader(out ArgumentType type, out uint size)
        {
            ushort argType = m_Reader.ReadUInt16();
            uint argSize = m_Reader.ReadUInt32();

            type = (ArgumentType)IPAddress.NetworkToHostOrder((short)argType);
            size = (uint)IPAddress.NetworkToHostOrder((int)argSize);
        }

        /// <summary>
        /// Reply releases the lock only when it throws; it is for reading extra replies before the final
        /// Result.
        /// </summary>
        protected void Reply(out int result)
        {
            // Reads the header and then a four-byte big-endian value; the type in the header is
            // not compared, unlike in Reply(byte[]).
            try
            {
                FlushBuffer();
                ArgumentType argType;
                uint argSize;
                ReadArgHeader(out argType, out argSize);
                uint resultValue = m_Reader.ReadUInt32();
                result = IPAddress.NetworkToHostOrder((int)resultValue);
            }
            catch
            {
                // The final Result is not reached after a failed reply, so the lock is released here.
                Monitor.Exit(m_Lock);
                throw;
            }
            return;
        }

        protected void Reply(byte[] buffer)
        {
            // Accepts only a PVoidType reply no larger than buffer. A mismatch throws
            // ArgumentException, which the catch block turns into a lock release before
            // rethrowing. Bytes of buffer past argSize are left unchanged.
            try
            {
                FlushBuffer();
                ArgumentType argType;
                uint argSize;
                ReadArgHeader(out argType, out argSize);
                if (argType != ArgumentType.PVoidType)
                {
                    throw (new ArgumentException("FeldsparWBDIFRpc.Reply: Argument type mismatch"));
                }
                if (argSize > buffer.Length)
                {
                    throw (new ArgumentException("FeldsparWBDIFRpc.Reply: Argument buffer too small"));
                }
                else
                {
                    Array.Copy(m_Reader.ReadBytes((int)argSize), buffer, (int)argSize);
                }
            }
            catch
            {
                // As in Reply(out int), the lock is released when the reply fails.
                Monitor.Exit(m_Lock);
                throw;
            }
            return;
        }
        
        /// <summary>
        /// Type codes are sent and received as 16-bit big-endian values: IntType 0, UIntType 1,
        /// StringType 2, PVoidType 3.
        /// </summary>
        protected enum ArgumentType
        {
            IntType = 0,
            UIntType,
            StringType,
            PVoidType

        };

        // member var's
        protected int m_IoTimeout;
        protected bool m_TimedOut;
        /// <summary>
        /// Held by one thread from Function until Result, or until a Reply that fails.
        /// </summary>
        protected object m_Lock;

        // store the args
        private MemoryStream m_MemoryStream;
        private BinaryWriter m_Writer;
        private BinaryReader m_Reader;
        private FeldsparWBDIFIoChannel m_Channel;
    }
}
