using System;
using System.Text;
using Agilent.Physics.Logging;
using System.IO;

namespace HADS
{
    public class JtagToIlb
    {
        protected class LenVal
        {
            public Int16 Len;
            public byte[] Val;
        }

        protected EepromLatch m_EepromLatch;
        protected FileStream m_InStream;            /* JTAG Vector File (contains binary data) */

        //=========================================================================
        // JtagToIlb - constructor; inits things
        //=========================================================================
        protected JtagToIlb(EepromLatch targetDevice)
        {
            m_EepromLatch = targetDevice;
        }

        //======================================================================
        // This function will do shifts only. If tdoCaptured is not null, it'll
        // store the captured tdo. Upon calling this function, the serial
        // interface must be in IR-Shift or DR-Shift state.
        //
        // Use this function if your instrument has a serial clock in/out interface.
        //======================================================================= 
        protected bool ShiftJtagIoData(int numBits, LenVal tdi,
                                  LenVal tdoCaptured, int exitShift)
        {
            byte[] request = null;       /* EEPROM Queue */
            int iStart = 0;
            int val_len = tdi.Len;
            int offset = 0;
            // The first two bytes of the request are kept for the final TMS-exit step; the shifted
            // data begins after them when exitShift is 1.
            int lastByteOffset = exitShift * 2;

            // When the exit shift makes the last bit start a new byte (numBits 9, exitShift 1: 2
            // bytes vs 1), the first tdi byte carries only that bit and is kept out of the block
            // copy.
            if (GetAsNumberOfBytes(numBits) > GetAsNumberOfBytes(numBits - exitShift))
            {
                val_len--;
                iStart = 1;                     // skip the first 0x00

                if (tdoCaptured != null)
                {
                    tdoCaptured.Val[0] = 0x00;        // clear the first 0x00
                }
            }

            bool success;
            try
            {
                // Layout is the reserved exit bytes, then the data bytes, then one trailing 0x01
                // byte.
                int buf_size = val_len + lastByteOffset + 1;
                request = new byte[buf_size];                   // max buffer size allowable

                if (numBits - exitShift > 0)
                {
                    System.Buffer.BlockCopy(tdi.Val, iStart, request, lastByteOffset, val_len);
                    request[buf_size - 1] = 0x01;
                }

                // only need to do this on the last JTAG message of a Shift IO sequence
                if (exitShift != 0)
                {
                    // With numBits 12, offset is 2, so tdi byte 0 is shifted right by 2 to put the
                    // exit bit in place.
                    offset = (numBits + 7) % 8;        // how many bits in the last byte
                    request[0] = (byte)(tdi.Val[0] >> offset);
                    request[1] = 0x03;    // Add command for EMU to send SET_TMS(0x0003)
                }

                if (tdoCaptured != null)
                {   // if caller wants to get back tdoCaptured Data
                    // Get reads the captured bits back into request, so the copies below read from
                    // the same buffer that was sent.
                    success = m_EepromLatch.Get(buf_size, request, numBits - exitShift);
                    
                    if (success)
                    {
                        if (numBits - exitShift > 0)
                        {
                            System.Buffer.BlockCopy(request, lastByteOffset, tdoCaptured.Val, iStart, val_len);
                        }

                        if (exitShift != 0)
                        {
                            // The exit bit captured in request[0] is shifted back to its position
                            // and merged with whatever the block copy left in byte 0.
                            tdoCaptured.Val[0] = (byte)(tdoCaptured.Val[0] | (byte)(request[0] << offset));
                        }

                        // Len is set only on success, so a caller can treat Len 0 as a failed
                        // capture.
                        tdoCaptured.Len = tdi.Len;    // Len only set at the very end of the send/receive
                    }
                    else
                    {
                        tdoCaptured.Len = 0;        // indicates an error
                    }
                }
                else
                {
                    success = m_EepromLatch.Set(buf_size, request, numBits - exitShift);
                }
            }
            finally
            {
                // Only the local reference is dropped; success is always assigned before this
                // point unless Get or Set throws.
                request = null;
            }


            return success;
        }

        protected void JtagWaitTime(int microsec)
        {
            // The delay is sent as the 4 bytes of microsec in machine byte order, with zero bits
            // to shift.
            m_EepromLatch.Set(4, System.BitConverter.GetBytes(microsec), 0);
        }
        //======================================================================
        protected Int16 GetAsNumberOfBytes(int numBits)
        {
            // Rounds up: 1 to 8 bits give 1 byte, 9 bits give 2.
            return (Int16)((numBits + 7)/8);
        }

        /// <summary>
        /// Reads Val as big-endian, byte 0 most significant; more than 4 bytes shifts the leading
        /// ones out of the int.
        /// </summary>
        protected int GetLenValue(LenVal lenVal)
        {               
            int retVal = 0;
            for (Int16 i = 0; i < lenVal.Len; i++)
            {
#pragma warning disable 675
                retVal <<= 8;
#pragma warning restore 675
                retVal |= (int)lenVal.Val[i];
            }
            return retVal;
        }

        //======================================================================
        protected bool EqualLenVal(LenVal tdoExpected, LenVal tdoCaptured, 
                                    LenVal tdoMask)
        {
            byte expected, captured, mask;
            
            bool equal = true;
            // Compares from the last byte down and stops at the first difference; tdoCaptured and
            // tdoMask must hold at least tdoExpected.Len bytes.
            Int16 msbyte = (Int16)(tdoExpected.Len - 1);	// tdoExpected.val_len must be the same size as tdoCaptured.val_len

            for (; equal && (msbyte >= 0); msbyte--)
            {
                expected = tdoExpected.Val[msbyte];
                captured = tdoCaptured.Val[msbyte];
                // A null mask compares every bit.
                if (tdoMask != null)
                {
                    mask = tdoMask.Val[msbyte];
                    expected = (byte)(expected & mask);
                    captured = (byte)(captured & mask);
                }

                if (expected != captured)
                {
                    equal = false;          
                }
            }
            return equal;
        }

        /// <summary>
        /// Adds big-endian values from the last byte back; lenVal2 and result must hold at least
        /// lenVal1.Len bytes, and a carry out of byte 0 is dropped.
        /// </summary>
        protected void AddLenVal(LenVal result, LenVal lenVal1, LenVal lenVal2)
        {
            //lenVal1.val_len >= lenVal2.val_len
            result.Len = lenVal1.Len;
            byte carry = 0;
            ushort sum;
            for (Int16 i = (Int16)(lenVal1.Len - 1); i >= 0; i--)
            {
                byte b1 = lenVal1.Val[i];
                ushort b2;
#pragma warning disable 675
                b2 = lenVal2.Val[i];
#pragma warning restore 675
                sum = (ushort)(b1 + b2 + carry);
                // For 0xFF + 0x01 the sum is 0x100, so the byte stored is 0x00 and carry is 1.
                carry = (byte)((sum > 0xFF) ? 1 : 0);
                result.Val[i] = (byte)sum;
            }
        }

        //======================================================================
        // PrintLenVal -- will print 80 columns on each line of debug log
        protected void PrintLenVal(string appendData, LenVal lenVal, System.Diagnostics.TraceEventType traceLevel)
        {
            if (lenVal != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(appendData);            
                int i, hi, lo;
                for (i = 0; i < lenVal.Len; i++)
                {
                    hi = lenVal.Val[i] >> 4;
                    lo = lenVal.Val[i] & 0xF;
                    sb.Append(hi.ToString("X"));
                    sb.Append(lo.ToString("X"));
              
                    // The first flush comes after 81 bytes because i starts at 0; later flushes
                    // come every 80 bytes.
                    if ((i > 0) && ((i % 80) == 0))
                    {     // columns of 2 hex chars (80 per line of debug log)
                        PhysicsTrace.Trace(traceLevel, sb.ToString());
                        sb.Clear();
                    }
                }
                // Writes the remaining bytes, or just appendData when Len is 0.
                PhysicsTrace.Trace(traceLevel, sb.ToString());
            }
        }

    }
}
