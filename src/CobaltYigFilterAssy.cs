/*
 * Converts calibration-file rows to and from fixed-layout byte images held behind EEPROM latches,
 * for three file numbers: tuning coefficients, aligned delay compensation and fault-detective
 * data. WriteCalFile and ReadCalFile dispatch on the file number. The write path copies each row
 * into a nested EepromCalData subclass, byte-swaps multi-byte values with HostToNetworkOrder, sets
 * a checksum and calls Write. The read path calls Read, compares checksums and reverses the
 * mapping. Each nested class's Synchronize fixes where its fields sit in the byte buffer, and
 * EepromCalDataEnum fixes which row index maps to which field.
 */
using System;
using System.Diagnostics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Calibration;
using System.Net;

namespace HADS
{
    public class CobaltYigFilterAssy:LogicalMeasHW
    {
        #region Public variables

        /// <summary>
        /// Handed to the inherited fault-detective read and write helpers for file number 256, and
        /// otherwise only bound.
        /// </summary>
        public EepromLatch YtfFaultDetLatch;
        /// <summary>
        /// Backing latch for the 274-byte tuning image; each read or write wraps it in a fresh
        /// YtfCoefficientAlignData.
        /// </summary>
        public EepromLatch YtfTuningCoefficientsLatch;
        /// <summary>
        /// Backing latch for the 78-byte delay-compensation image used by file number 194.
        /// </summary>
        public EepromLatch YtfDelayCompCoefficientsLatch;

        #endregion

        #region Private constants

        /// <summary>
        /// Tuning image layout in bytes: 2–3 temperature, 4–11 date/time, 12–15 slope, 16–17
        /// offset, then 128 ushort offsets at 18–273, which ends exactly at 274; Synchronize does
        /// not write bytes 0–1.
        /// </summary>
        private const int YTFCOEFFICIENTBYTELEN = 274;
        private const int TUNETEMPINDEX = 2;
        private const int TUNEDATETIMEINDEX = 4;
        private const int TUNESLOPEINDEX = 12;
        private const int TUNEOFFSETINDEX = 16;
        private const int YTFOFFSETINDEX = 18;
        private const int YTFOFFSETLEN = 128;
        /// <summary>
        /// Delay image layout: 2–3 temperature, 4–11 date/time, 12 aligned flag, 13–45 the 33 byte
        /// coefficients, 46–67 the 11 short coefficients; Synchronize leaves bytes 0–1 and 68–77
        /// alone.
        /// </summary>
        private const int YTFDELAYCOMPBYTELEN = 78;
        private const int DELAYCOMPTEMPINDEX = 2;
        private const int DELAYCOMPDATETIMEINDEX = 4;
        private const int DELAYCOEFFSALIGNEDINDEX = 12;
        private const int DELAYCOMPBYTECOEFFINDEX = 13;
        private const int DELAYCOMPBYTECOEFFLEN = 33;
        private const int DELAYCOMPSHORTCOEFFINDEX = 46;
        private const int DELAYCOMPSHORTCOEFFLEN = 11;

        #endregion

        #region Bindings

        /// <summary>
        /// Passes the hardware manager to each of the three EEPROM latches; the Rev1 subclass calls
        /// this first and then binds its own latches.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            YtfFaultDetLatch.Bind(hwMgr);
            YtfTuningCoefficientsLatch.Bind(hwMgr);
            YtfDelayCompCoefficientsLatch.Bind(hwMgr);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Chooses the encoder by file number; any number other than 254, 194 or 256 is only traced
        /// at Information level, nothing is written and no exception reaches the caller.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            if (EepromCalDataEnum.TuningCoefficientFileNum == fileN)
            {
            WriteCobaltYtfCoefficientAlignData(file);
            }
            else if (EepromCalDataEnum.AlignedDelayCompFileNum == fileN)
            {
            WriteCobaltYtfDelayCompAlignData(file);
            }
            else if (EepromCalDataEnum.FaultDetectiveFileNum == fileN)
            {
                WriteFaultDetectiveData(file, YtfFaultDetLatch);
            }
            else
            {
                    PhysicsTrace.Trace(TraceEventType.Information, String.Format("CobaltYigFilterAssy::WriteCalFile: File number {0} not supported", fileN));
            }
        }

        /// <summary>
        /// Mirror of WriteCalFile: the same three file numbers select the decoder, and any other
        /// number just logs and leaves the file untouched.
        /// </summary>
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            if (EepromCalDataEnum.TuningCoefficientFileNum == fileN)
            {
                ReadCobaltYtfCoefficientAlignData(file);
            }
            else if (EepromCalDataEnum.AlignedDelayCompFileNum == fileN)
            {
                ReadCobaltYtfDelayCompAlignData(file);
            }
            else if (EepromCalDataEnum.FaultDetectiveFileNum == fileN)
            {
                ReadFaultDetectiveData(file, YtfFaultDetLatch);
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Information, String.Format("CobaltYigFilterAssy::ReadCalFile: File number {0} not supported", fileN));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Packs a tuning cal file into the EEPROM image: every row index must land in a known
        /// field, each multi-byte value is stored in network byte order, and the checksum is set
        /// last, before the single Write.
        /// </summary>
        private void WriteCobaltYtfCoefficientAlignData(BasicCalFile file)
        {
            // The file must hold exactly LastYtfOffsetIndex + 1 = 132 rows (indices 0–3 for the
            // scalars plus 128 offsets); a null or differently sized index list is rejected before
            // any EEPROM access.
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.LastYtfOffsetIndex + 1)
            {
                throw new System.Exception(string.Format("CobaltYigFilterAssy::WriteYtfCoefficientAlignData: {0}; DataTable count error", file.FileName));
            }

            // All fields of a new image start at zero, and only indices present in file.Indices
            // overwrite them.
            var ytfCoefficientAlignData = new YtfCoefficientAlignData(YtfTuningCoefficientsLatch);

            foreach (int index in file.Indices)
            {
                var fileData = file[index];

                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // Stored in hundredths of a degree; the +0.5 makes a positive value like
                        // 25.37, whose product may come out as 2536.999..., still truncate to 2537
                        // in the short cast before the swap.
                        ytfCoefficientAlignData.TuneTemp =
                            System.Net.IPAddress.HostToNetworkOrder( (short)( (fileData*100.0) + 0.5 ));
                        break;

                    case EepromCalDataEnum.TuneDateTimeIndex:
                        // Date/time encoding is left to EepromConverter as a 64-bit value, and
                        // unlike the other multi-byte fields it is not byte-swapped here.
                        ytfCoefficientAlignData.TuneDateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(fileData, EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.TuneSlopeIndex:
                        // HostToNetworkOrder has only signed overloads, so the unsigned slope goes
                        // in through UInt32Field, is swapped as Int32Field and read back as
                        // UInt32Field.
                        var tempResult = new Int32ToUInt32();
                        tempResult.UInt32Field = (uint)fileData;
                        tempResult.Int32Field = System.Net.IPAddress.HostToNetworkOrder(tempResult.Int32Field);

                        ytfCoefficientAlignData.TuneSlope = tempResult.UInt32Field;
                        break;

                    case EepromCalDataEnum.TuneOffsetIndex:
                        // The double is truncated to a signed short before swapping.
                        ytfCoefficientAlignData.TuneOffset = System.Net.IPAddress.HostToNetworkOrder((short)fileData);
                        break;

                    default:

                            // Indices 4–131 map to YtfOffsets[0–127]; for example index 10 fills
                            // YtfOffsets[6]. Any index outside that range throws and aborts the
                            // whole write before the EEPROM is touched.
                            if (index >= EepromCalDataEnum.FirstYtfOffsetIndex && index <= EepromCalDataEnum.LastYtfOffsetIndex)
                            {
                                var tempYtfOffset = new Int16ToUInt16();
                                tempYtfOffset.UInt16Field = (ushort)fileData;
                                tempYtfOffset.Int16Field = System.Net.IPAddress.HostToNetworkOrder(tempYtfOffset.Int16Field);

                                // Uses the same unsigned-through-signed swap as the slope.
                                ytfCoefficientAlignData.YtfOffsets[index - EepromCalDataEnum.FirstYtfOffsetIndex] = tempYtfOffset.UInt16Field;
                        }
                        else
                        {
                            throw new System.Exception(string.Format("CobaltYigFilterAssy::WriteYtfCoefficientAlignData: {0}; DataTable overflow", file.FileName));
                        }
                        break;
                }
            }

            // Computed only after the loop has filled every field, then stored in network order to
            // match the NetworkToHostOrder comparison in ReadCobaltYtfCoefficientAlignData.
            ytfCoefficientAlignData.CheckSum = IPAddress.HostToNetworkOrder(ytfCoefficientAlignData.ComputeCheckSum());

            ytfCoefficientAlignData.Write();
        }

        /// <summary>
        /// Reads the tuning image and fills the file's rows; unlike the delay-comp reader, a
        /// checksum mismatch here throws instead of keeping the file's current values.
        /// </summary>
        private void ReadCobaltYtfCoefficientAlignData(BasicCalFile file)
        {
            // Same 132-row requirement as the writer, checked before the EEPROM is read.
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.LastYtfOffsetIndex + 1)
            {
                throw new System.Exception(string.Format("CobaltYigFilterAssy::ReadYtfCoefficientAlignData: {0}; DataTable count error", file.FileName));
            }

            var ytfCoefficientAlignData = new YtfCoefficientAlignData(YtfTuningCoefficientsLatch);

            ytfCoefficientAlignData.Read();

            // The stored checksum is swapped back to host order before being compared with one
            // recomputed from the fields just read.
            if (IPAddress.NetworkToHostOrder(ytfCoefficientAlignData.CheckSum) != ytfCoefficientAlignData.ComputeCheckSum())
            {
                throw new System.Exception(string.Format("CobaltYigFilterAssy::ReadYtfCoefficientAlignData: {0} Checksum failure", YtfTuningCoefficientsLatch.Name));
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.TuneTemperatureIndex:
                        // Reverses the hundredths encoding: a stored 2537 yields 25.37.
                        file[index] = IPAddress.NetworkToHostOrder(ytfCoefficientAlignData.TuneTemp)/100.0;
                        break;

                    case EepromCalDataEnum.TuneDateTimeIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(ytfCoefficientAlignData.TuneDateTime);
                        break;

                    case EepromCalDataEnum.TuneSlopeIndex:
                        var tempResult = new Int32ToUInt32();
                        tempResult.UInt32Field = ytfCoefficientAlignData.TuneSlope;
                        // Undoes the write-side swap and returns the raw 32-bit slope word as an
                        // unsigned number, not a decoded MHz/Amp value.
                        tempResult.Int32Field = System.Net.IPAddress.NetworkToHostOrder(tempResult.Int32Field);

                        file[index] = tempResult.UInt32Field;
                        break;

                    case EepromCalDataEnum.TuneOffsetIndex:
                        file[index] = IPAddress.NetworkToHostOrder(ytfCoefficientAlignData.TuneOffset);
                        break;

                    default:

                            if (index >= EepromCalDataEnum.FirstYtfOffsetIndex && index <= EepromCalDataEnum.LastYtfOffsetIndex)
                        {
                            var tempYtfOffset = new Int16ToUInt16();
                            tempYtfOffset.UInt16Field = ytfCoefficientAlignData.YtfOffsets[index - EepromCalDataEnum.FirstYtfOffsetIndex];
                            tempYtfOffset.Int16Field = System.Net.IPAddress.NetworkToHostOrder(tempYtfOffset.Int16Field);

                            // Offsets are reported as unsigned values in the range 0–65535.
                            file[index] = tempYtfOffset.UInt16Field;
                        }
                        else
                        {
                            throw new System.Exception(string.Format("CobaltYigFilterAssy::ReadYtfCoefficientAlignData: {0}; DataTable overflow", file.FileName));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Packs a delay-compensation file: indices 0–2 are scalars, 6–49 interleave byte and short
        /// coefficients in groups of four, and indices 3–5 pass the range check but are not stored.
        /// </summary>
        private void WriteCobaltYtfDelayCompAlignData(BasicCalFile file)
        {
            // Requires exactly LastDelayCompIndex + 1 = 50 rows, since LastDelayCompIndex is 6 +
            // 33 + 11 − 1 = 49.
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.LastDelayCompIndex + 1)
            {
                throw new System.Exception(string.Format("CobaltYigFilterAssy::WriteYtfDelayCompAlignData: {0}; DataTable count error", file.FileName));
            }

            var ytfDelayCompAlignData = new YtfDelayCompAlignData(YtfDelayCompCoefficientsLatch);

            foreach (int index in file.Indices)
            {
                var fileData = file[index];

                switch (index)
                {
                    case EepromCalDataEnum.DelayCompTemperatureIndex:
                        // Same hundredths encoding as the tuning temperature.
                        ytfDelayCompAlignData.DelayTemp =
                            System.Net.IPAddress.HostToNetworkOrder((short)((fileData*100.0) + 0.5));
                        break;

                    case EepromCalDataEnum.DelayCompDateTimeIndex:
                        ytfDelayCompAlignData.DelayDateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(fileData, EepromConverter.EepromDataType.UInt64);
                        break;

                    case EepromCalDataEnum.DelayCompAlignedIndex:
                        // Truncated to a single byte and stored at byte 12 without swapping.
                        ytfDelayCompAlignData.DelayCoeffsAligned = (byte)fileData;
                        break;

                    default:

                        // Indices 3–49 pass; anything above 49 or below 0 throws and aborts the
                        // write.
                        if (index > EepromCalDataEnum.DelayCompAlignedIndex && index <= EepromCalDataEnum.LastDelayCompIndex)
                        {
                            // Indices 3, 4 and 5 fall through here with nothing written, so their
                            // file values are dropped.
                            if (index >= EepromCalDataEnum.FirstDelayCompIndex)
                            {
                                var tempUShort = new Int16ToUInt16();

                                // Each group of four consecutive indices holds three byte
                                // coefficients and then one short coefficient; offset/4 picks the
                                // group and offset%4 the slot.
                                int offset = index - EepromCalDataEnum.FirstDelayCompIndex;
                                int modulo = offset/4;
                                int rem = offset%4;

                                if (rem != 3)
                                {
                                    // Three bytes per group: index 10 gives offset 4, group 1,
                                    // slot 0, so byte index 3; the highest byte slot, group 10
                                    // slot 2 (index 48), gives byte 32, the end of the 33-byte
                                    // array.
                                    int byteindex = modulo*3 + rem;
                                    ytfDelayCompAlignData.DelayByteCoeffs[byteindex] = (byte)fileData;
                                }
                                else
                                {
                                    // Slot 3 of group g fills DelayShortCoeffs[g]: index 9 (offset
                                    // 3) fills element 0, and index 49 (offset 43) fills element
                                    // 10, the last of 11.
                                    int shortindex = modulo;
                                    tempUShort.UInt16Field = (ushort)fileData;
                                    tempUShort.Int16Field = System.Net.IPAddress.HostToNetworkOrder(tempUShort.Int16Field);
                                    ytfDelayCompAlignData.DelayShortCoeffs[shortindex] = tempUShort.UInt16Field;
                                }
                            }
                        }
                        else
                        {
                            throw new System.Exception(string.Format("CobaltYigFilterAssy::WriteYtfDelayCompAlignData: {0}; DataTable overflow", file.FileName));
                        }
                        break;
                }
                }
                // Set after all coefficients are placed and stored byte-swapped, to match the
                // reader's NetworkToHostOrder comparison.
                ytfDelayCompAlignData.CheckSum = System.Net.IPAddress.HostToNetworkOrder(ytfDelayCompAlignData.ComputeCheckSum());
                ytfDelayCompAlignData.Write();
            }

        /// <summary>
        /// Reverse of the delay writer with the same index-to-slot mapping; rows 3–5 are left as
        /// they were.
        /// </summary>
        private void ReadCobaltYtfDelayCompAlignData(BasicCalFile file)
        {
            if (file.Indices == null || file.Indices.Count != EepromCalDataEnum.LastDelayCompIndex + 1)
            {
                throw new System.Exception(string.Format("CobaltYigFilterAssy::ReadYtfDelayCompAlignData: {0}; DataTable count error", file.FileName));
            }

            var ytfDelayCompAlignData = new YtfDelayCompAlignData(YtfDelayCompCoefficientsLatch);

            ytfDelayCompAlignData.Read();

            // A mismatch raises no error and touches no row, so the file keeps whatever values it
            // already held.
            if (IPAddress.NetworkToHostOrder(ytfDelayCompAlignData.CheckSum) != ytfDelayCompAlignData.ComputeCheckSum())
            {
                return; //CL71: return the default calfile since first time the regs read from the EEPROM will be 0xFFFFFFFF
            }

            foreach (int index in file.Indices)
            {
                switch (index)
                {
                    case EepromCalDataEnum.DelayCompTemperatureIndex:
                        // Same hundredths decoding as the tuning temperature.
                        file[index] = IPAddress.NetworkToHostOrder(ytfDelayCompAlignData.DelayTemp)/100.0;
                        break;

                    case EepromCalDataEnum.DelayCompDateTimeIndex:
                        file[index] = EepromConverter.ConvertEepromDataToCalData(ytfDelayCompAlignData.DelayDateTime);
                        break;

                    case EepromCalDataEnum.DelayCompAlignedIndex:
                        file[index] = ytfDelayCompAlignData.DelayCoeffsAligned;
                        break;

                    default:

                        if (index > EepromCalDataEnum.DelayCompAlignedIndex && index <= EepromCalDataEnum.LastDelayCompIndex)
                        {
                            if (index >= EepromCalDataEnum.FirstDelayCompIndex)
                            {
                                var tempUShort = new Int16ToUInt16();

                                int offset = index - EepromCalDataEnum.FirstDelayCompIndex;
                                int modulo = offset/4;
                                int rem = offset%4;

                                if (rem != 3)
                                {
                                    // Same group arithmetic as the writer, so each row reads back
                                    // from the slot it was written to.
                                    int byteindex = modulo*3 + rem;
                                    file[index] = ytfDelayCompAlignData.DelayByteCoeffs[byteindex];
                                }
                                else
                                {
                                    int shortindex = modulo;
                                    tempUShort.UInt16Field = ytfDelayCompAlignData.DelayShortCoeffs[shortindex];
                                    tempUShort.Int16Field = System.Net.IPAddress.NetworkToHostOrder(tempUShort.Int16Field);
                                    // Short coefficients come back as unsigned values.
                                    file[index] = tempUShort.UInt16Field;
                                }
                            }
                        }
                        else
                        {
                            throw new System.Exception(string.Format("CobaltYigFilterAssy::ReadYtfDelayCompAlignData: {0}; DataTable overflow", file.FileName));
                        }
                        break;
                }
            }
        }

        #endregion

        #region Internal Classes

        /// <summary>
        /// Typed view of the 274-byte tuning image; Synchronize copies between these fields and the
        /// inherited m_EepromData buffer in either direction.
        /// </summary>
        private class YtfCoefficientAlignData : EepromCalData
        {
            public short TuneTemp; //must encode temp -90.00 to +60.00 with 0.01 degC resolution
            public ulong TuneDateTime;
            public uint TuneSlope; //includes 8 bits of signed exponent and 24 bits of signed mantissa in MHz/Amp, mantissa = uint24(slope * 2^(27-exp - 0.5)), exp = floor(log2(abs(slope))) - 3
            public short TuneOffset; //signed offset in MHz
            /// <summary>
            /// Holds 128 entries, copied as one 256-byte block.
            /// </summary>
            public ushort[] YtfOffsets;

            public YtfCoefficientAlignData(EepromLatch eepromLatch):base(eepromLatch, YTFCOEFFICIENTBYTELEN)
            {
                // Sized so that the 256-byte BlockCopy in Synchronize fits exactly.
                YtfOffsets = new ushort[YTFOFFSETLEN];
            }

            /// <summary>
            /// Any direction other than FromByteArrayToFields is treated as fields-to-bytes.
            /// BitConverter uses host byte order, so values the caller has already swapped end up
            /// big-endian in the buffer on a little-endian host.
            /// </summary>
            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    TuneTemp = BitConverter.ToInt16(m_EepromData, TUNETEMPINDEX);
                    TuneDateTime = BitConverter.ToUInt64(m_EepromData, TUNEDATETIMEINDEX);
                    TuneSlope = BitConverter.ToUInt32(m_EepromData, TUNESLOPEINDEX);
                    TuneOffset = BitConverter.ToInt16(m_EepromData, TUNEOFFSETINDEX);
                    // BlockCopy counts bytes, hence YTFOFFSETLEN*2 for the ushort elements.
                    Buffer.BlockCopy(m_EepromData, YTFOFFSETINDEX, YtfOffsets, 0, YTFOFFSETLEN*2);
                }
                else //if direction == EepromDataSyncOptions.FromFieldsToByteArray
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneTemp), 0, m_EepromData, TUNETEMPINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneDateTime), 0, m_EepromData, TUNEDATETIMEINDEX, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneSlope), 0, m_EepromData, TUNESLOPEINDEX, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes(TuneOffset), 0, m_EepromData, TUNEOFFSETINDEX, 2);
                    Buffer.BlockCopy(YtfOffsets, 0, m_EepromData, YTFOFFSETINDEX, YTFOFFSETLEN*2);
                }
            }
        }

        /// <summary>
        /// Typed view of the 78-byte delay-compensation image, filled and flushed through
        /// Synchronize in the same way as YtfCoefficientAlignData.
        /// </summary>
        private class YtfDelayCompAlignData : EepromCalData
        {
            public short DelayTemp = 0;
            public ulong DelayDateTime = 0;
            public byte DelayCoeffsAligned = 0;
            public byte[] DelayByteCoeffs;
            public ushort[] DelayShortCoeffs;

            public YtfDelayCompAlignData(EepromLatch eepromLatch)
                : base(eepromLatch, YTFDELAYCOMPBYTELEN)
            {
                // Array lengths match the block-copy sizes in Synchronize: 33 bytes and 11 ushorts
                // (22 bytes).
                DelayByteCoeffs = new byte[DELAYCOMPBYTECOEFFLEN];
                DelayShortCoeffs = new ushort[DELAYCOMPSHORTCOEFFLEN];
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    DelayTemp = BitConverter.ToInt16(m_EepromData, DELAYCOMPTEMPINDEX);
                    DelayDateTime = BitConverter.ToUInt64(m_EepromData, DELAYCOMPDATETIMEINDEX);
                    // The aligned flag is a single byte, so it is read directly without
                    // BitConverter.
                    DelayCoeffsAligned = m_EepromData[DELAYCOEFFSALIGNEDINDEX];
                    Buffer.BlockCopy(m_EepromData, DELAYCOMPBYTECOEFFINDEX, DelayByteCoeffs, 0, DELAYCOMPBYTECOEFFLEN);
                    Buffer.BlockCopy(m_EepromData, DELAYCOMPSHORTCOEFFINDEX, DelayShortCoeffs, 0, DELAYCOMPSHORTCOEFFLEN*2);
                }
                else //if direction == EepromDataSyncOptions.FromFieldsToByteArray
                {
                    m_EepromData[DELAYCOEFFSALIGNEDINDEX] = DelayCoeffsAligned;
                    Buffer.BlockCopy(BitConverter.GetBytes(DelayTemp), 0, m_EepromData, DELAYCOMPTEMPINDEX, 2);
                    Buffer.BlockCopy(BitConverter.GetBytes(DelayDateTime), 0, m_EepromData, DELAYCOMPDATETIMEINDEX, 8);
                    Buffer.BlockCopy(DelayByteCoeffs, 0, m_EepromData, DELAYCOMPBYTECOEFFINDEX, DELAYCOMPBYTECOEFFLEN);
                    Buffer.BlockCopy(DelayShortCoeffs, 0, m_EepromData, DELAYCOMPSHORTCOEFFINDEX, DELAYCOMPSHORTCOEFFLEN*2);
                }
            }
        }

        /// <summary>
        /// Row indices into the cal files, plus the file numbers the dispatchers compare against;
        /// tuning and delay indices overlap because they index different files.
        /// </summary>
        private static class EepromCalDataEnum
        {
            public const int TuneTemperatureIndex = 0;
            public const int TuneDateTimeIndex = 1;
            public const int TuneSlopeIndex = 2;
            public const int TuneOffsetIndex = 3;
            public const int FirstYtfOffsetIndex = 4;
            /// <summary>
            /// 4 + 128 − 1 = 131, the last of the 128 offset rows.
            /// </summary>
            public const int LastYtfOffsetIndex = 4 + YTFOFFSETLEN-1;
            public const int DelayCompTemperatureIndex = 0;
            public const int DelayCompDateTimeIndex = 1;
            public const int DelayCompAlignedIndex = 2;
            public const int FirstDelayCompIndex = 6;
            public const int LastDelayCompIndex = FirstDelayCompIndex + DELAYCOMPBYTECOEFFLEN + DELAYCOMPSHORTCOEFFLEN - 1;
            /// <summary>
            /// These four values match the slot numbers offset % 4 produces in the delay mapping,
            /// where slots 0–2 are byte coefficients and slot 3 is the short one.
            /// </summary>
            public const int StepCoeffOffset = 0;
            public const int SlopeCoeffOffset = 1;
            public const int RampCoeffOffset = 2;
            public const int RampTimeCoeffOffset = 3;
            public const int TuningCoefficientFileNum = 254;
            public const int DelayCompCoefficientFileNum = 255;
            public const int FaultDetectiveFileNum = 256;
            public const int AlignedDelayCompFileNum = 194;
        }
        #endregion
    }
}
