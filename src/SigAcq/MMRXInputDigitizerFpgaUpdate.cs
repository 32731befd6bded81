/*
 * Loads an FPGA image from an .mcs file of Intel HEX text records and writes it through an EEPROM
 * latch. UpdateAssembly checks the extension, then ParseMcsFile validates each record and groups
 * consecutive data records into chunks with absolute start addresses. GenerateDataChunksHexParsed
 * converts each chunk's hex text into bytes, and each chunk is then written at its address.
 * ControlCodeVersion reads the running version from a separate latch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Globalization;
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class MMRXInputDigitizerFpgaUpdate : LogicalMeasHW
    {
        public Latch ml_FpgaVersion;

        /// <summary>
        /// Receives every chunk write in UpdateAssembly; IsProgramable reports true only when this
        /// latch is non-null and bound.
        /// </summary>
        public EepromLatch ml_FpgaUpdateAddress;

        public MMRXInputDigitizerFpgaUpdate()
        {
        }

        public override void Bind(HardwareManager hwMgr)
        {
            ml_FpgaVersion.Bind(hwMgr);
            ml_FpgaUpdateAddress.Bind(hwMgr);
        }

        public override void Init() { }

        public override bool IsProgramable()
        {
            if (ml_FpgaUpdateAddress != null && ml_FpgaUpdateAddress.Bound)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Return the controlcode getter or Version Number
        /// </summary>
        public override ushort ControlCodeVersion
        {
            get
            {
                // Stays 0 when the version latch is missing or unbound, so 0 also means no version
                // could be read.
                ushort version = 0;

                if (ml_FpgaVersion != null && ml_FpgaVersion.Bound)
                {
                    this.ml_FpgaVersion.Get(ref version);
                }

                return version;
            }
        }

        public override void UpdateAssembly(string srcFile)
        {
            // The check is case-sensitive, so a name ending in ".MCS" is rejected.
            if (!srcFile.EndsWith(".mcs"))
            {
                throw new Exception("Wrong FPGA file extension");
            }

            List<DataChunk> dataChunks;
            if (GenerateDataChunksHexParsed(srcFile, out dataChunks) == false)
            {
                throw new Exception("Could not parse file into data chunks");
            }

            foreach (DataChunk chunk in dataChunks)
            {
                // Chunks are written in file order, each in one call with its full byte length and
                // absolute start address.
                ml_FpgaUpdateAddress.Set(chunk.Data.Length, chunk.Data, (int)chunk.Address);
            }
        }

        protected struct DataChunk
        {
            public UInt32 Address { get; set; }
            public Byte[] Data { get; set; }
        }

        protected struct HexChunk
        {
            public UInt32 Address { get; set; }
            public List<string> Lines { get; set; }
        }

        protected static bool GenerateDataChunksHexParsed(string srcFile, out List<DataChunk> dataChunks)
        {
            dataChunks = null;
            List<HexChunk> hexChunks;
            if (!ParseMcsFile(srcFile, out hexChunks))
            {
                return false;
            }

            dataChunks = new List<DataChunk>();
            foreach (HexChunk hexChunk in hexChunks)
            {
                DataChunk dataChunk = new DataChunk();
                dataChunk.Address = hexChunk.Address;
                // ParseMcsFile checks that each line holds exactly count*2 hex digits, so the
                // joined text has an even length and splits into two-digit bytes; e.g. "0A1B" and
                // "FF" join to "0A1BFF", giving 0x0A, 0x1B, 0xFF.
                string data = string.Concat(hexChunk.Lines);
                byte[] dataBytes = new byte[data.Length / 2];
                int j = 0;
                for (int i = 0; i < data.Length; i += 2)
                {
                    string str = data.Substring(i, 2);
                    dataBytes[j++] = byte.Parse(str, NumberStyles.AllowHexSpecifier);
                }
                dataChunk.Data = dataBytes;
                dataChunks.Add(dataChunk);
            }

            return true;
        }

        /// <summary>
        /// Returns true only on reaching an end-of-file record (type 01), and lines after it are
        /// not read. A line that fails the pattern (including a blank line), a bad checksum, a
        /// length mismatch, an unknown record type, or reaching the end of the file without that
        /// record all return false.
        /// </summary>
        protected static bool ParseMcsFile(string srcFile, out List<HexChunk> hexStringSets)
        {
            using (StreamReader ms = new StreamReader(srcFile))
            {
                // The pattern is anchored at both ends, so the lazy data group leaves the last two
                // digits for the checksum; the hex group spans every byte the checksum covers.
                Regex lineRegex = new Regex("^:(?<hex>(?<count>[0-9A-F]{2})(?<address>[0-9A-F]{4})(?<type>[0-9A-F]{2})(?<data>([0-9A-F]{2})*?)(?<checksum>[0-9A-F]{2}))$", RegexOptions.ExplicitCapture);

                hexStringSets = new List<HexChunk>();
                List<string> hexStrings = null;
                UInt32 address = 0;
                UInt32 segment = 0;
                String line;
                while ((line = ms.ReadLine()) != null)
                {
                    // Uppercasing lets lowercase hex digits match the uppercase-only pattern.
                    Match lineMatch = lineRegex.Match(line.ToUpper());
                    if (lineMatch.Success)
                    {
                        string hex = lineMatch.Groups["hex"].Value;
                        Byte count = Byte.Parse(lineMatch.Groups["count"].Value, NumberStyles.HexNumber);
                        UInt16 addr = UInt16.Parse(lineMatch.Groups["address"].Value, NumberStyles.HexNumber);
                        Byte type = Byte.Parse(lineMatch.Groups["type"].Value, NumberStyles.HexNumber);
                        string data = lineMatch.Groups["data"].Value;
                        if (!VerifyChecksum(hex))
                        {
                            return false;
                        }
                        if (data.Length != count * 2)
                        {
                            return false;
                        }
                        switch (type)
                        {
                            case 0:
                                // A chunk starts at the first data record and whenever a record's
                                // absolute address does not continue the previous one; e.g. after
                                // a 16-byte record at 0x0000, a record at 0x0010 joins the chunk
                                // but one at 0x0100 opens a new chunk.
                                if ((addr + segment) != address || hexStrings == null)
                                {
                                    address = addr + segment;
                                    hexStrings = new List<string>();
                                    hexStringSets.Add(new HexChunk() { Address = address, Lines = hexStrings });
                                }
                                hexStrings.Add(data);
                                address += count;
                                break;
                            case 0x02:
                                if (count != 2)
                                {
                                    return false;
                                }
                                // The extended segment value is shifted left by 4, so data "1000"
                                // adds a base of 0x10000 to later record addresses.
                                segment = UInt32.Parse(data, NumberStyles.HexNumber) << 4;
                                break;
                            case 0x04:
                                if (count != 2)
                                {
                                    return false;
                                }
                                // The extended linear value supplies the upper 16 bits, so data
                                // "0001" gives a base of 0x10000.
                                segment = UInt32.Parse(data, NumberStyles.HexNumber) << 16;
                                break;
                            case 0x01:
                                return true;
                            default:
                                return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// All bytes of a record, checksum included, must sum to zero modulo 256, and the byte
        /// accumulator wraps on its own; e.g. for ":0100000041BE", 01+00+00+00+41+BE = 0x100, which
        /// wraps to 0.
        /// </summary>
        private static bool VerifyChecksum(string hex)
        {
            byte calcChecksum = 0;
            for (int i = 0; i < hex.Length; i += 2)
            {
                calcChecksum += byte.Parse(hex.Substring(i, 2), NumberStyles.HexNumber);
            }

            if (calcChecksum != 0)
            {
                return false;
            }

            return true;
        }
    }
}
