/*
 * Keeps a byte-array shadow of a hardware latch register, plus a mask of the bits that have been
 * written through Set. Get and Set pack and unpack bit fields in that shadow, with register bit 0
 * in the last byte. Synchronize writes the shadow to hardware and reads it back, comparing only
 * masked bits and retrying up to five times. Update copies hardware into the shadow.
 * ManzanitaSplitField joins two unsigned helpers into one wider value, and ManzanitaTestPoint
 * selects test points through latches before reading a dual voltmeter. The derived registers bind
 * their field helpers against themselves after allocating the shadow.
 */
using System;
using System.IO;
using Agilent.Physics;
using System.ComponentModel;

namespace HADS.Manzanita
{
    public class ManzanitaRegisterException : Exception
    {
        public ManzanitaRegisterException(string msg) : base(msg) {}
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ManzanitaRegister : LogicalMeasHW
    {
        /// <summary>
        /// This buffer contains the current state of the 
        /// Manzanita latch register
        /// </summary>
        private byte[] m_buffer;

        /// <summary>
        /// This mask indicates the active bits in the m_buffer state
        /// </summary>
        private byte[] m_mask;

        /// <summary>
        /// Its byte count sizes the shadow and mask. If it is null, Bind allocates nothing, and Get
        /// and Set cannot be used.
        /// </summary>
        private Latch m_latch;

        /// <summary>
        /// Starts true so the first Synchronize writes to hardware even if no field has changed
        /// yet.
        /// </summary>
        private bool m_bufferChanged = true;

        /// <summary>
        /// When true, every Set ends with Synchronize(false), pushing each field change to hardware
        /// at once.
        /// </summary>
        private bool m_synchronizeImmediately;

        public ManzanitaRegister()
        {
        }

        public Latch Latch
        {
            get { return m_latch; }
            set { m_latch = value; }
        }

        public bool BufferChanged
        {
            get { return m_bufferChanged; }
        }

        public bool SynchronizeImmediately
        {
            get { return m_synchronizeImmediately; }
            set { m_synchronizeImmediately = value; }
        }

        /// <summary>
        /// The new buffer and mask are all zero, and hardware contents are not read until Update.
        /// Binding again discards any earlier shadow state and mask.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            if (m_latch != null)
            {
                m_latch.Bind(hwMgr);

                int length = m_latch.NumberOfBytes;

                m_buffer = new byte[length];
                m_mask = new byte[length];
            }
        }

        /// <summary>
        /// The changed flag is cleared after the write returns, whether or not validation
        /// succeeded.
        /// </summary>
        public virtual void Synchronize(bool force)
        {
            Synchronize(force, m_latch);
            m_bufferChanged = false;
        }

        protected void Synchronize(bool force, Latch latch)
        {
            // The non-short-circuit `|` still combines the flags correctly. The write is skipped
            // unless something changed or force is true.
            if (latch != null && (m_bufferChanged | force))
            {
                bool validated = true;

                // The latch passed in must have no more bytes than m_buffer, because the
                // comparison loop indexes m_buffer and m_mask by its byte count.
                byte[] readbuffer = new byte[latch.NumberOfBytes];

                for (int retry = 0; retry < 5; retry++)
                {
                    if (!latch.Set(m_buffer))
                        throw new ManzanitaRegisterException(string.Format("Could not set the latch {0}.", latch.Name));

                    if (!latch.Get(readbuffer))
                        throw new ManzanitaRegisterException(string.Format("Could not read the latch {0}.", latch.Name));

                    // Only masked bits are compared. Example: with mask 0x0F, a shadow of 0x35 and
                    // a readback of 0xA5 both give 0x05, so they match.
                    for (int byteIndex = 0; byteIndex < latch.NumberOfBytes; byteIndex++)
                    {
                        int bMask = m_buffer[byteIndex] & m_mask[byteIndex];
                        int rbVal = readbuffer[byteIndex] & m_mask[byteIndex];
                        validated = (bMask == rbVal);
                        if (!validated)
                            break;
                    }

                    if (validated)
                        break;
                }

                if (!validated)
                {
                    // After five failed attempts, the error is reported through insertError rather
                    // than thrown.
                    insertError(ReportEnumType.ERR_FATAL, string.Format("Error validating latch {0}", latch.Name));
                }
            }
        }


        /// <summary>
        /// Refreshes the whole shadow from hardware and clears the changed flag. The mask of
        /// written bits is left as it was.
        /// </summary>
        public void Update()
        {
            if (m_latch != null)
            {
                if (!m_latch.Get(m_buffer))
                    throw new ManzanitaRegisterException("Could not query the latch.");
                m_bufferChanged = false;
            }
        }

        /// <summary>
        /// Gets a bit field
        /// </summary>
        /// <param name="value">The value of the bit field if it has been retrieved, 
        ///     unmolested, otherwise rubbish</param>
        /// <param name="start">The bit at which the bit field starts</param>
        /// <param name="width">The width of the bit field</param>
        /// <returns>Always true</returns>
        public bool Get(ref uint value, uint start, uint width)
        {
            // Example with a 4-byte buffer, start 10 and width 4: byteIndex is 1 and start_mod_8
            // is 2. The index is then flipped to 4-1-1 = 2. One pass takes m_buffer[2] >> 2,
            // giving 6 bits, which covers the width.
            uint byteIndex = (start >> 3);
            uint start_mod_8 = start - (byteIndex << 3);
            //  Make b[0] represent the LSB word
            byteIndex = (uint)m_buffer.Length - 1 - byteIndex;
            uint bit = 0;
            value = 0;
            do
            {
                // Whole bytes are read, and the index walks toward byte 0 because higher register
                // bits live in earlier bytes.
                uint shiftedByte = ((uint)m_buffer[byteIndex--] >> (int)start_mod_8);
                value |= (shiftedByte << (int)bit);
                bit += 8 - start_mod_8;
                start_mod_8 = 0;
            } while (bit < width);
            // Clears bits gathered beyond the field. The long shift keeps width 32 valid.
            value &= (uint)((1L << (int)width) - 1L);
            return true;
        }

        /// <summary>
        /// Follows the same traversal as the uint overload, but accumulates into 64 bits for fields
        /// up to 64 wide.
        /// </summary>
        public bool Get(ref ulong value, uint start, uint width)
        {
            uint byteIndex = (start >> 3);
            uint start_mod_8 = start - (byteIndex << 3);
            //  Make b[0] represent the LSB word
            byteIndex = (uint)m_buffer.Length - 1 - byteIndex;
            uint bit = 0;
            value = 0;
            do
            {
                ulong shiftedByte = ((ulong)m_buffer[byteIndex--] >> (int)start_mod_8);
                value |= (shiftedByte << (int)bit);
                bit += 8 - start_mod_8;
                start_mod_8 = 0;
            } while (bit < width);
            // For width 64, 1ul << 64 wraps to 1 in C#, so no mask is applied and every bit is
            // kept.
            if (width < 64)
                value &= ((1ul << (int)width) - 1ul);
            return true;
        }


        /// <summary>
        /// Sets a bit fields
        /// </summary>
        /// <param name="value">The value of the bit field to be set</param>
        /// <param name="start">The bit at which the bit field starts</param>
        /// <param name="width">The width of the bit field</param>
        /// <returns>Always true</returns>
        public bool Set(uint value, uint start, uint width)
        {
            uint byteIndex = (start >> 3);
            uint start_mod_8 = start - (byteIndex << 3);
            //  Make b[0] represent the LSB word
            byteIndex = (uint)m_buffer.Length - 1 - byteIndex;
            uint val;
            uint bit = 0;
            do
            {
                // Each pass handles the field bits that fit in one byte. Example with start 10 and
                // width 4: nbits = min(6,4) = 4 and mask = 0x0F << 2 = 0x3C.
                byte nbits = (byte)Math.Min(8 - start_mod_8, width - bit);
                byte mask = (byte)(((1 << nbits) - 1) << (int)start_mod_8);
                // On the first byte the value is shifted up to start_mod_8. Later bytes take the
                // next higher value bits, shifted down by bit. Example: value 0xB at start_mod_8 2
                // gives (0xB << 2) & 0x3C = 0x2C.
                if (bit >= start_mod_8)
                    val = (byte)((value >> (int)(bit - start_mod_8)) & mask);
                else
                    val = (byte)((value << (int)(start_mod_8 - bit)) & mask);

                // Out-of-range indexes are skipped rather than written, including the very large
                // value that the uint index wraps to after decrementing past 0.
                if (byteIndex < m_buffer.LongLength && byteIndex < m_mask.LongLength)
                {
                    byte before = m_buffer[byteIndex];
                    byte after = (byte)((before & ~mask) | val);
                    // Rewriting an identical value leaves the changed flag alone, so Synchronize
                    // without force does not touch hardware.
                    if (before != after)
                    {
                        m_buffer[byteIndex] = after;
                        m_bufferChanged = true;
                    }
                    // The field's bits are marked as active for validation even when the value did
                    // not change.
                    m_mask[byteIndex] |= mask;
                }

                byteIndex--;
                start_mod_8 = 0;
                bit += nbits;
            } while (bit < width);
            if (m_synchronizeImmediately)
                Synchronize(false);
            return true;
        }


        public virtual void SaveState(StreamWriter sw)
        {
            SaveState(m_latch, sw);
        }

        /// <summary>
        /// Reads the hardware latch, not the shadow, and writes one line: the name, a colon, then
        /// each byte as two uppercase hex digits in buffer order.
        /// </summary>
        protected static void SaveState(Latch latch, StreamWriter sw)
        {
            if (latch != null)
            {
                byte[] rb = new byte[latch.NumberOfBytes];
                if (!latch.Get(rb))
                    throw new ManzanitaRegisterException(string.Format(
                        "ManzanitaRegister::SaveState unable to read latch {0}",
                        latch.Name));

                sw.Write(string.Format("{0}:", latch.Name));
                for (int buf_idx = 0; buf_idx < rb.Length; buf_idx++)
                {
                    sw.Write(" {0:X2}", rb[buf_idx]);
                }
                sw.WriteLine();
            }
        }
    }

    /// <summary>
    /// Presents two unsigned helpers as one value, with the coarse helper holding the high bits and
    /// the fine helper the low bits.
    /// </summary>
    public class ManzanitaSplitField
    {
        /// <summary>
        /// Holds the lower significant bits
        /// </summary>
        private UnsignedLatchHelper m_fineLatch;

        /// <summary>
        /// Holds the higher significant bits
        /// </summary>
        private UnsignedLatchHelper m_coarseLatch;


        public ManzanitaSplitField(UnsignedLatchHelper coarseLatch, UnsignedLatchHelper fineLatch)
        {
                m_coarseLatch = coarseLatch;
                m_fineLatch = fineLatch;
        }

        public bool Set(uint val)
        {
            // Example with 8 fine bits and 4 coarse bits: 0xABC splits into fine 0xBC and coarse
            // 0xA, and bits above the 12th are dropped. The coarse part is written first.
            uint fineMask = (uint)((1 << (int)m_fineLatch.Bits) - 1);
            uint coarseMask = (uint)((1 << (int)m_coarseLatch.Bits) - 1);
            uint fineval = val & fineMask;
            uint coarseval = val >> (int)m_fineLatch.Bits;
            coarseval &= coarseMask;

            m_coarseLatch.Value = coarseval;
            m_fineLatch.Value = fineval;

            return true;
        }

        public bool Get(ref uint val)
        {
            uint fineval = m_fineLatch.Value;
            uint coarseval = m_coarseLatch.Value;

            // Rebuilds the value from two separate reads. The coarse value is shifted left by the
            // fine width.
            val = (coarseval << (int)m_fineLatch.Bits) | fineval;

            return true;
        }

        public bool Get(ref ulong val)
        {
            uint coarseval = m_coarseLatch.Value;
            uint fineval = m_fineLatch.Value;

            // Widening coarseval before the shift keeps high bits that would be lost in a 32-bit
            // result.
            val = ((ulong)coarseval << (int)m_fineLatch.Bits) | fineval;

            return true;
        }
    }

    public class ManzanitaTestPoint : LogicalMeasHW
    {
        private Aif255DualVoltmeter m_DualVoltmeter;

        /// <summary>
        /// These public latches must be assigned before Bind, because Bind calls Bind on each one
        /// without a null check.
        /// </summary>
        public Latch ml_TestControlA1;
        public Latch ml_TestControlA2;
        public Latch ml_TestControlA3;
        public Latch ml_TestControlX1;
        public Latch ml_TestControlX2;
        public Latch ml_TestControlX3;

        public Latch ml_SliceTestSelect;


        public Aif255DualVoltmeter DualVoltmeter
        {
            get { return m_DualVoltmeter; }
        }

        public ManzanitaTestPoint() : base() { }

        public override void Bind(HardwareManager hwMgr)
        {
            // The `as` cast yields null if the named hardware has another type. Query uses
            // m_DualVoltmeter directly, so it needs a real instance here.
            m_DualVoltmeter = hwMgr.GetHardware("Aif255DualVoltmeter") as Aif255DualVoltmeter;

            ml_TestControlA1.Bind(hwMgr);
            ml_TestControlA2.Bind(hwMgr);
            ml_TestControlA3.Bind(hwMgr);
            ml_TestControlX1.Bind(hwMgr);
            ml_TestControlX2.Bind(hwMgr);
            ml_TestControlX3.Bind(hwMgr);
            ml_SliceTestSelect.Bind(hwMgr);
        }

        public void Read(ManzanitaVoltageTestSelectA1 testPoint, byte averages, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            // The A selects pass slice 8, which Query turns into bitPosition 1 << 7 = 0x80. The
            // enum value is written unchanged as the test point.
            Query(ml_TestControlA1, (ulong)(int)testPoint, 8, Aif255DualVoltmeterMux.vTestA1, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        public void Read(ManzanitaVoltageTestSelectA2 testPoint, byte averages, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            Query(ml_TestControlA2, (ulong)(int)testPoint, 8, Aif255DualVoltmeterMux.vTestA2, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        public void Read(ManzanitaVoltageTestSelectA3 testPoint, byte averages, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            Query(ml_TestControlA3, (ulong)(int)testPoint, 8, Aif255DualVoltmeterMux.vTestA3, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        public void Read(ManzanitaVoltageTestSelectX1 testPoint, byte averages, byte slice, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            // X1 and X3 select one test point per bit (one-hot), e.g. point 3 gives 0b100. None
            // clears all bits. The other selects write the enum value directly.
            ulong tp = testPoint == ManzanitaVoltageTestSelectX1.None ? 0 : (ulong)(1 << (int)(testPoint - 1));
            Query(ml_TestControlX1, tp, slice, Aif255DualVoltmeterMux.vTestX1, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        public void Read(ManzanitaVoltageTestSelectX2 testPoint, byte averages, byte slice, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            Query(ml_TestControlX2, (ulong)(int)testPoint, slice, Aif255DualVoltmeterMux.vTestX2, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        public void Read(ManzanitaVoltageTestSelectX3 testPoint, byte averages, byte slice, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            // Same one-hot encoding as X1, built with a 64-bit shift. For example, point 5 gives
            // 0x10.
            ulong tp = 1;

            if (testPoint == ManzanitaVoltageTestSelectX3.None)
                tp = 0;
            else
                tp <<= (int)(testPoint - 1);

            Query(ml_TestControlX3, tp, slice, Aif255DualVoltmeterMux.vTestX3, averages, out positiveVoltmeter, out negativeVoltmeter);
        }

        public void Query(Latch testBusLatch, ulong testPoint, byte slice, Aif255DualVoltmeterMux muxsetting, byte averages, out double positiveVoltmeter, out double negativeVoltmeter)
        {
            // A nonzero slice n selects bit n-1, so slice 3 gives 0x04. Slice 0 gives the literal
            // 8.
            byte bitPosition = slice > 0 ? (byte)(1 << (slice - 1)) : (byte)8;

            // When the voltmeter mux changes, every test control is first cleared through
            // SafeState.
            if (m_DualVoltmeter.Mux != muxsetting)
            {
                SafeState();
                m_DualVoltmeter.Mux = muxsetting;
            }

            byte slce = 0;
            ml_SliceTestSelect.Get(ref slce);

            ulong currentTestPoint = 0;
            testBusLatch.Get(ref currentTestPoint);

            m_DualVoltmeter.Averages = averages;

            // Hardware is rewritten only when the slice or test point differs from what is
            // currently latched. In that case an extra read runs first, and only the final read's
            // values reach the caller.
            if (currentTestPoint != testPoint || slce != bitPosition)
            {
                ml_SliceTestSelect.Set(bitPosition);
                testBusLatch.Set(testPoint);

                m_DualVoltmeter.Read(out positiveVoltmeter, out negativeVoltmeter);
            }
            m_DualVoltmeter.Read(out positiveVoltmeter, out negativeVoltmeter);
        }

        /// <summary>
        /// Clears all seven control latches, so no test point or slice stays selected.
        /// </summary>
        public void SafeState()
        {
            ml_TestControlA1.Set(0ul);
            ml_TestControlA2.Set(0ul);
            ml_TestControlA3.Set(0ul);
            ml_TestControlX1.Set(0ul);
            ml_TestControlX2.Set(0ul);
            ml_TestControlX3.Set(0ul);
            ml_SliceTestSelect.Set(0);
        }


        public void AlignDualVoltMeter(byte average)
        {
            // SafeState runs first so no test point is driven during alignment.
            SafeState();
            m_DualVoltmeter.Align(average);
        }

    }

        public class OutputDecimateControlRegister : ManzanitaRegister
        {
            private OnOffLatchHelper m_dataRateMuxSel0;
            private OnOffLatchHelper m_dataRateMuxSel1;

            public OutputDecimateControlRegister() {}

            public override void Bind(HardwareManager hwMgr)
            {
                // base.Bind runs first so the shadow buffers exist before the helpers bind against
                // this register.
                base.Bind(hwMgr);
                LatchHelperHardwareManager lhHwMgr = new LatchHelperHardwareManager(hwMgr, this);
                m_dataRateMuxSel0.Bind(lhHwMgr);
                m_dataRateMuxSel1.Bind(lhHwMgr);
            }


            public OnOffLatchHelper DataRateMuxSel0
            {
                get { return m_dataRateMuxSel0; }
                set { m_dataRateMuxSel0 = value; }
            }
            public OnOffLatchHelper DataRateMuxSel1
            {
                get { return m_dataRateMuxSel1; }
                set { m_dataRateMuxSel1 = value; }
            }
        }

        public class RadixConverterControlRegister : ManzanitaRegister
        {
            private UnsignedLatchHelper m_gainScale;
            private UnsignedFixedPointLatchHelper m_ditherMultCoeff;
            private FloatLatchHelper m_ditherMultCoeffFloat;
            private OnOffLatchHelper m_radixPRNGCtrl;
            private ReadOnlyBigLatchHelper m_corrAccumChop;

            public RadixConverterControlRegister() { }

            public override void Bind(HardwareManager hwMgr)
            {
                base.Bind(hwMgr);
                LatchHelperHardwareManager lhHwMgr = new LatchHelperHardwareManager(hwMgr, this);
                m_gainScale.Bind(lhHwMgr);
                m_ditherMultCoeff.Bind(lhHwMgr);
                m_radixPRNGCtrl.Bind(lhHwMgr);
                m_corrAccumChop.Bind(lhHwMgr);
                // Built after both helpers are bound and rebuilt on every Bind. The property
                // exposes no setter for it.
                m_ditherMultCoeffFloat = new FloatLatchHelper(m_ditherMultCoeff, m_gainScale, 0);
            }

            public UnsignedLatchHelper GainScale
            {
                get { return m_gainScale; }
                set { m_gainScale = value; }
            }
            public UnsignedFixedPointLatchHelper DitherMultCoeff
            {
                get { return m_ditherMultCoeff; }
                set { m_ditherMultCoeff = value; }
            }
            public FloatLatchHelper DitherMultCoeffFloat
            {
                get { return m_ditherMultCoeffFloat; }
            }
            public OnOffLatchHelper RadixPRNGCtrl
            {
                get { return m_radixPRNGCtrl; }
                set { m_radixPRNGCtrl = value; }
            }
            public ReadOnlyBigLatchHelper CorrAccumChop
            {
                get { return m_corrAccumChop; }
                set { m_corrAccumChop = value; }
            }
        }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public class RadixConverterControlRegisterArr : LogicalMeasHW
        {
            private RadixConverterControlRegister[] m_items;

            /// <summary>
            /// Items must be assigned before Bind. Each register binds in index order.
            /// </summary>
            public override void Bind(HardwareManager hwMgr)
            {
                for (int index = 0; index < m_items.Length; index++)
                    m_items[index].Bind(hwMgr);
            }

            public RadixConverterControlRegister[] Items
            {
                get { return m_items; }
                set { m_items = value; }
            }



            /// <summary>
            /// Synchronizes each register in index order with the same force flag.
            /// </summary>
            public void Synchronize(bool force)
            {
                for (int index = 0; index < Items.Length; index++)
                    Items[index].Synchronize(force);
            }

            public void SaveState(StreamWriter sw)
            {
                // Writes one state line per register, in index order, to the same stream.
                for (int index = 0; index < Items.Length; index++)
                    Items[index].SaveState(sw);
            }
        }
}
