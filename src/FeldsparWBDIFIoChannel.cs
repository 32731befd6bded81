/*
 * Presents a named device channel as a non-seekable Stream with a 512-byte buffer in each
 * direction. The constructor opens an IOSession on the path and binds it to the channel with a
 * control request. Writes collect in the write buffer and go to the device through WriteToDevice
 * when the buffer fills or Flush runs. Reads are served from the read buffer, which ReadFromDevice
 * refills with one device transfer whenever it runs dry. Both device helpers wait on session I/O
 * for up to the stream's timeout and cancel the request when the wait times out.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using Agilent.Physics;
using HwMgr;
using NativeWrapper;

namespace HADS
{
    public class FeldsparWBDIFIoChannel : Stream
    {
        /// <summary>
        /// The session is bound before any buffer is allocated, so a failed bind throws out of the
        /// constructor and no channel object is returned. The channel name is sent as ASCII in a
        /// zero-filled 64-byte block, through BeginControl with an empty output buffer. A name
        /// whose encoding is longer than 64 bytes makes CopyTo throw ArgumentException before any
        /// I/O is done.
        /// </summary>
        public FeldsparWBDIFIoChannel(string pathName, string channelName)
        {
            m_PathName = pathName;
            m_ChannelName = channelName;

            byte[] nameBytes = System.Text.Encoding.ASCII.GetBytes(channelName);
            byte[] localName = new byte[64];
            nameBytes.CopyTo(localName, 0);
            m_Session = new IOSession(m_PathName, FileAccess.ReadWrite, FileShare.ReadWrite, true);
            NativeWrapper.IOResult ioResult = m_Session.BeginControl(bindControlCode,
                new SafePinnedObject(localName, 0, 0), new SafePinnedObject(null, 0, 0), null);
            // A pending bind is waited on for up to 1000, in the same unit as the stream timeouts,
            // with no extra wait handles. A status of 258, which this file treats as a timeout,
            // cancels the request and throws. Any other wait status falls through to GetResult,
            // which decides success.
            if (ioResult.IOPending)
            {
                if (m_Session.EndIO(ioResult, null, 1000) == 258)
                {
                    m_Session.CancelIO();
                    throw new Exception("FeldsparWBDIFIoChannel: bind timed out");
                }
                uint nBytesReturned;
                if (!m_Session.GetResult(ioResult, out nBytesReturned))
                {
                    throw new Exception("FeldsparWBDIFIoChannel: failed to bind to channel");
                }
            }
            else
            {
                // A bind that finished at once still goes through GetResult, so a synchronous
                // failure throws the same bind error.
                uint nBytesReturned;
                if (!m_Session.GetResult(ioResult, out nBytesReturned))
                {
                    throw new Exception("FeldsparWBDIFIoChannel: failed to bind to channel");
                }
            }

            // Both buffers start empty. m_WritePosition at 0 means nothing is waiting to be sent,
            // and m_ReadPosition equal to m_ReadEnd means the first Read goes straight to the
            // device.
            m_WriteBuffer = new byte[m_BufferSize];
            m_WritePosition = 0;
            m_WriteTimeout = 10; // 10 mSec
            m_ReadBuffer = new byte[m_BufferSize];
            m_ReadPosition = m_ReadEnd = 0;
            m_ReadTimeout = 10; // 10 mSec

            return;
        }

        /// <summary>
        /// Stream.Dispose suppresses finalization, so this runs only for a channel that was never
        /// disposed. It closes the session without flushing, so any bytes still in the write buffer
        /// are dropped.
        /// </summary>
        ~FeldsparWBDIFIoChannel()
        {
            if (m_Session != null)
                m_Session.Dispose();
        }

        /// <summary>
        /// The disposing check keeps Flush out of a Dispose(false) call. The finally block disposes
        /// the session even when Flush throws, and nulling m_Session makes a second Dispose go
        /// straight to the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_Session != null)
            {
                try
                {
                    if (disposing)
                        Flush();
                }
                finally
                {
                    m_Session.Dispose();
                    m_Session = null;
                }
            }
            base.Dispose(disposing);
        }
        // Stream overrides

        public override bool CanWrite
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }


        public override bool CanRead
        {
            get { return true; }
        }

        /// <summary>
        /// The channel has no position or length, which matches CanSeek returning false; Position,
        /// Length, SetLength and Seek all throw NotSupportedException.
        /// </summary>
        public override long Position
        {
            get { throw (new System.NotSupportedException()); }
            set { throw (new System.NotSupportedException()); }
        }

        public override long Length
        {
            get { throw (new System.NotSupportedException()); }
        }

        public override bool CanTimeout
        {
            get { return true; }
        }

        /// <summary>
        /// The setters store any value without a check. The stored timeouts are passed to the
        /// device waits in Flush and Read, so a new value takes effect from the next device
        /// transfer.
        /// </summary>
        public override int WriteTimeout
        {
            get { return m_WriteTimeout; }
            set
            {
                m_WriteTimeout = value;
                return;
            }
        }

        public override int ReadTimeout
        {
            get { return m_ReadTimeout; }
            set
            {
                m_ReadTimeout = value;
                return;
            }
        }

        /// <summary>
        /// Copies the caller's bytes into the write buffer in pieces that fit the space left, and
        /// flushes each time the buffer reaches 512 bytes. Device writes started from Write are
        /// therefore always full 512-byte blocks. For example, 700 bytes written into an empty
        /// buffer copy 512, flush them, then copy the last 188, which stay buffered until the next
        /// Flush or fill. If a flush fails, IOException leaves Write, and the parts of this call
        /// copied before it are already consumed.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int length)
        {
            int count = length;
            while (length > 0)
            {
                count = length;
                if ((count + m_WritePosition) > m_BufferSize)
                    count = m_BufferSize - m_WritePosition;
                Array.Copy(buffer, offset, m_WriteBuffer, m_WritePosition, count);
                m_WritePosition += count;
                offset += count;
                if (m_WritePosition >= m_BufferSize)
                    Flush();
                length -= count;
            }
            return;
        }

        /// <summary>
        /// Hands out buffered bytes first, and goes to the device only when the buffer is empty and
        /// the caller still wants more. Each refill is a single device transfer of up to 512 bytes.
        /// Example: with 3 bytes buffered and 10 requested, Read copies 3, refills with 512, copies
        /// 7, leaves 505 buffered and returns 10. When a refill fails or times out, the loop stops
        /// and returns the count copied so far, which is 0 if nothing was buffered.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int length)
        {
            int count = length;
            int numRead = 0;
            while (length > 0)
            {
                int available = m_ReadEnd - m_ReadPosition;
                count = length;
                if (count > available)
                    count = available;
                if (count > 0)
                    Array.Copy(m_ReadBuffer, m_ReadPosition, buffer, offset, count);
                length -= count;
                m_ReadPosition += count;
                offset += count;
                numRead += count;
                if ((m_ReadPosition == m_ReadEnd) && (length > 0))
                {
                    int numReceived;
                    if (!ReadFromDevice(m_ReadBuffer, m_BufferSize, m_ReadTimeout, null, false, out numReceived))
                        break;
                    // The refill overwrites the whole buffer, which is why it waits until every
                    // buffered byte has been handed out.
                    m_ReadPosition = 0;
                    m_ReadEnd = numReceived;
                }
            }

            return numRead;
        }

        public override void SetLength(long length)
        {
            throw (new System.NotSupportedException());
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw (new System.NotSupportedException());
        }

        /// <summary>
        /// An empty buffer sends nothing. Otherwise all buffered bytes go out in one WriteToDevice
        /// call, which may take several device transfers.
        /// </summary>
        public override void Flush()
        {
            if (m_WritePosition > 0)
            {
                // A failed or timed-out write throws and leaves the buffered data in place.
                if (!WriteToDevice(m_WriteBuffer, m_WritePosition, m_WriteTimeout, null))
                    throw new IOException("FeldsparWBDIFIoChannel: write to device failed");
                m_WritePosition = 0;
            }
            return;
        }

        // worker functions

        private bool WriteToDevice(byte[] buffer, int numBytes, int timeOut, AbortHandler abortHandle)
        {
            // Sends exactly numBytes from the start of buffer. After a partial transfer,
            // BeginWrite is issued again at offset numDone for whatever is left: if a 512-byte
            // write reports 300 bytes, the next request starts at 300 for 212. Returns true only
            // when numLeft reaches zero, and numBytes of 0 returns true without any I/O. A wait
            // that ends abandoned or timed out, an I/O error, or a failed synchronous result
            // returns false.
            int numBytesWritten;
            int numLeft = numBytes;
            int numDone = 0;
            uint numBytesTransferred = 0;

            // With an abort handler, its event is added to the wait, and every return after
            // getAbortEvent releases it. Flush passes null, so waitOn stays null and EndIO waits
            // only on the write itself.
            List<System.Threading.WaitHandle> waitOn = null;
            bool result = false;
            if (abortHandle != null)
            {
                waitOn = new List<System.Threading.WaitHandle>();
                waitOn.Add(abortHandle.getAbortEvent(ref result));
                // A true result from getAbortEvent ends the call with false before any write is
                // started.
                if (result)
                {
                    abortHandle.releaseAbortEvent();
                    return false;
                }
            }
            while (numLeft > 0)
            {
                NativeWrapper.IOResult ioResult = m_Session.BeginWrite(new SafePinnedObject(buffer, numLeft, numDone),
                    (uint)numLeft, null);
                if (ioResult.IOPending)
                {
                    // Status 1 and 258 cancel the outstanding write before returning, so no
                    // request is left pending on the session. Status 0 is a completed wait, and
                    // its ErrorCode decides success.
                    int ioStatus = m_Session.EndIO(ioResult, waitOn, timeOut);
                    if ((ioStatus == 1) ||
                        (ioStatus == 258))
                    {
                        // WaitAbandoned or WaitTimeout
                        m_Session.CancelIO();
                        if (abortHandle != null)
                        {
                            // Must release the AbortHandler when we are done with event
                            abortHandle.releaseAbortEvent();
                        }
                        return false;
                    }
                    else if (ioStatus == 0)
                    {
                        // We've just completed the IO
                        if (ioResult.ErrorCode != 0)
                        {
                            if (abortHandle != null)
                            {
                                // Must release the AbortHandler when we are done with event
                                abortHandle.releaseAbortEvent();
                            }
                            return false;
                        }
                        numBytesTransferred = ioResult.NumBytesTransferred;
                    }
                    numBytesWritten = (int)numBytesTransferred;
                    numLeft -= numBytesWritten;
                    numDone += numBytesWritten;
                }
                else
                {
                    // A write that completes at once takes its count from the session result.
                    if (!m_Session.GetResult(ioResult, out numBytesTransferred))
                    {
                        if (abortHandle != null)
                        {
                            // Must release the AbortHandler when we are done with event
                            abortHandle.releaseAbortEvent();
                        }
                        return false;
                    }
                    numBytesWritten = (int)numBytesTransferred;
                    numLeft -= numBytesWritten;
                    numDone += numBytesWritten;
                }
            }
            if (abortHandle != null)
            {
                // Must release the AbortHandler when we are done with event
                abortHandle.releaseAbortEvent();
            }
            return true;
        }

        /// <summary>
        /// Follows the same abort, wait, cancel and release handling as WriteToDevice, but for
        /// reads. With fill false, the loop stops after the first successful transfer, so
        /// numReturned is whatever that one transfer delivered, up to numBytes. With fill true, it
        /// keeps reading at offset numDone until numBytes have arrived. numReturned is 0 on every
        /// failure, because it is set at the start and overwritten only on success.
        /// </summary>
        private bool ReadFromDevice(byte[] buffer, int numBytes, int timeOut, AbortHandler abortHandle,
            bool fill, out int numReturned)
        {
            int numBytesRead;
            int numLeft = numBytes;
            int numDone = 0;
            uint numBytesTransferred = 0;

            List<System.Threading.WaitHandle> waitOn = null;
            bool result = false;
            numReturned = 0;
            if (abortHandle != null)
            {
                waitOn = new List<System.Threading.WaitHandle>();
                waitOn.Add(abortHandle.getAbortEvent(ref result));
                if (result)
                {
                    abortHandle.releaseAbortEvent();
                    return false;
                }
            }

            while (numLeft > 0)
            {
                NativeWrapper.IOResult ioResult = m_Session.BeginRead(new SafePinnedObject(buffer, numLeft, numDone),
                    (uint)numLeft, null);
                if (ioResult.IOPending)
                {
                    int ioStatus = m_Session.EndIO(ioResult, waitOn, timeOut);
                    if ((ioStatus == 1) ||
                        (ioStatus == 258))
                    {
                        // WaitAbandoned or WaitTimeout
                        m_Session.CancelIO();
                        if (abortHandle != null)
                        {
                            // Must release the AbortHandler when we are done with event
                            abortHandle.releaseAbortEvent();
                        }
                        return false;

                    }
                    else if (ioStatus == 0)
                    {
                        // We've just completed the IO
                        if (ioResult.ErrorCode != 0)
                        {
                            if (abortHandle != null)
                            {
                                // Must release the AbortHandler when we are done with event
                                abortHandle.releaseAbortEvent();
                            }
                            return false;
                        }
                        numBytesTransferred = ioResult.NumBytesTransferred;
                    }
                    numBytesRead = (int)numBytesTransferred;
                    numLeft -= numBytesRead;
                    numDone += numBytesRead;
                }
                else
                {
                    if (!m_Session.GetResult(ioResult, out numBytesTransferred))
                    {
                        if (abortHandle != null)
                        {
                            // Must release the AbortHandler when we are done with event
                            abortHandle.releaseAbortEvent();
                        }
                        return false;
                    }
                    numBytesRead = (int)numBytesTransferred;
                    numLeft -= numBytesRead;
                    numDone += numBytesRead;
                }
                // Read passes false here, so each refill is a single transfer.
                if (!fill)
                    break;
            }
            if (abortHandle != null)
            {
                // Must release the AbortHandler when we are done with event
                abortHandle.releaseAbortEvent();
            }
            numReturned = numDone;
            return true;
        }

        // member var's

        private string m_PathName;
        private string m_ChannelName;
        /// <summary>
        /// Owned by this stream; it is null after Dispose.
        /// </summary>
        private IOSession m_Session;

        private byte[] m_WriteBuffer;
        /// <summary>
        /// Count of bytes in m_WriteBuffer that have not been sent yet. It never exceeds
        /// m_BufferSize, because Write flushes as soon as the count reaches that size.
        /// </summary>
        private int m_WritePosition;
        private int m_WriteTimeout;

        private int m_ReadTimeout;
        private byte[] m_ReadBuffer;
        /// <summary>
        /// The unread bytes are m_ReadBuffer from m_ReadPosition up to m_ReadEnd; equal values mean
        /// the buffer is empty.
        /// </summary>
        private int m_ReadPosition;
        private int m_ReadEnd;

        /// <summary>
        /// Size of both buffers and of each refill request.
        /// </summary>
        private const int m_BufferSize = 512;
        /// <summary>
        /// Control code for the bind request issued by the constructor.
        /// </summary>
        private const uint bindControlCode = 2271256u;
    }
}
