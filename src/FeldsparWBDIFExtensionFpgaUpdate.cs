/*
 * Updates the flash of an extension device from a Xilinx MCS file, which uses Intel HEX records.
 * UpdateAssembly parses the file into runs of contiguous data records and sends each run to the
 * device as a file under /tmp through FeldsparWBDIFUtil. It then runs one erase command and one
 * program command per file. Bind sets m_Util, which also decides whether the object counts as
 * programmable, so it must run before UpdateAssembly. Parsing checks every record's checksum and
 * length and handles both extended-address record types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Agilent.Physics;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// Interface for FPGAUpdate commands
    /// </summary>
    public class FeldsparWBDIFExtensionFpgaUpdate : FPGAUpdate
    {
        private FeldsparWBDIFUtil m_Util;

        /// <summary>
        /// ControlCode version latch
        /// </summary>
        public Latch ml_Version;

        /// <summary>
        /// The control code version read from the version latch
        /// </summary>
        public override ushort ControlCodeVersion
        {
            get 
            {
                ushort retVal = 0;
                this.ml_Version.Get(ref retVal);
                return retVal; 
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The version latch is bound outside the try, so its failure propagates, while a
            // failure in base.Bind is swallowed.
            ml_Version.Bind(hwMgr);
            try
            {
                base.Bind(hwMgr);
            }
            catch (System.Exception)
            {
                // do nothing.
            }
            finally
            {
                // Runs even when base.Bind threw; the object is marked programmable only when the
                // utility hardware is found.
                m_Util = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;

                if (m_Util != null)
                {
                    this.m_IsProgramable = true;
                }
            }
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            m_Util = hwMgr.GetHardware("FeldsparWBDIFUtil") as FeldsparWBDIFUtil;

            // stop recursion. Bind or UpdateAssembly can call us.
            return false;
        }

        /// <summary>
        /// Stages each data chunk on the device as a file, erases the flash once, then writes each
        /// file at its address. Parse failures end the update silently, exceptions are passed on to
        /// the caller, and the log is never output.
        /// </summary>
        public override void UpdateAssembly(string srcFile)
        {
            StringBuilder sbLog = new StringBuilder();
            
            try 
            {
                List<DataChunk> dataChunks;
                // A parse failure returns with nothing sent to the device.
                if (!GenerateDataChunks(srcFile, out dataChunks))
                    return;
                
                List<FileChunk> fileChunks = new List<FileChunk>();
                
                // Transfer chunks to device and save filenames.
                foreach (DataChunk dataChunk in dataChunks)
                {
                    // The address names the file, e.g. a chunk at 0x00F00000 goes to
                    // /tmp/wbdifExtensionImage_0x00F00000.
                    string devFilename = string.Format("/tmp/wbdifExtensionImage_0x{0:X8}", dataChunk.Address);
                    // Each transfer gets one minute, 60000 ms.
                    int timeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds;
                    m_Util.SendBytesToFile(dataChunk.Data, devFilename, timeout);

                    // All chunks are on the device before the erase below, so an exception during
                    // transfer stops the update with the flash not yet erased.
                    fileChunks.Add(new FileChunk() { Address = dataChunk.Address, Filename = devFilename });
                }
                
                // Erase the device.
                SendCommand(sbLog, "Erase", "/flash/opt/feldspar/bin/progExtensionFlash -d/dev/extension -e");

                // Program memory.
                foreach (FileChunk fileChunk in fileChunks)
                {
                    // The address goes in as a decimal number here, e.g. 0x00F00000 becomes
                    // -a15728640, while the file name carries it in hex.
                    string command = string.Format(
                        "/flash/opt/feldspar/bin/progExtensionFlash -d/dev/extension -a{0} -f{1} -c",
                        fileChunk.Address,
                        fileChunk.Filename);

                    SendCommand(sbLog, string.Format("Write {0}", fileChunk.Filename), command);
                }
           }
           catch (System.Exception)
           {
                // Passes any exception on unchanged.
                throw;
            }
        }

        /// <summary>
        /// Appends the header, the command's response and its exit code to log; a non-zero exit
        /// code is only logged, not treated as failure.
        /// </summary>
        private void SendCommand(StringBuilder log, string logHeader, string command)
        {
            log.AppendLine(string.Format("{0}:", logHeader));
            // Perform the command with an extra long timout (30 mins).
            const int longTimeout = 30 * 60 * 1000;  // 30 Minutes

            int exitCode;
            StringBuilder sbResponse = new StringBuilder();
            exitCode = m_Util.SendCommand(command, sbResponse, longTimeout);

            log.Append(sbResponse.ToString());
            log.AppendLine();
            log.AppendLine(string.Format("{0} exited with code {1}.", logHeader, exitCode));
        }

        private static bool GenerateDataChunks(string srcFile, out List<DataChunk> dataChunks)
        {
            // Strict ASCII encoding that throws on characters it cannot encode; the regex lets
            // only hex digits into the data text.
            Encoding strict7bitAscii = Encoding.GetEncoding(Encoding.ASCII.WebName, new EncoderExceptionFallback(), new DecoderExceptionFallback());

            List<HexChunk> hexStringSets;
            bool success = ParseMcsFile(srcFile, out hexStringSets);

            // Chunks are built from whatever was parsed, even when parsing failed, and the caller
            // checks only the returned flag. Each chunk's bytes are the ASCII hex text of its
            // records joined, two characters per data byte, not decoded binary.
            dataChunks = new List<DataChunk>(
                    from stringSet in hexStringSets
                    select new DataChunk()
                              {
                                  Address = stringSet.Address,
                                  Data = strict7bitAscii.GetBytes(string.Concat(stringSet.Lines))
                              }
                );

            return success;
        }

        /// <summary>
        /// Parses a xilinx formatted MCS file along with its HEX data into a structure
        /// for preprocessing before transmittal. 
        /// </summary>
        protected static bool ParseMcsFile (string srcFile, out List<HexChunk> hexStringSets)
        {
            using (StreamReader srcFileStream = new StreamReader(srcFile))
            {
                // A record is a colon followed by hex pairs: count, 16-bit address, type, data and
                // checksum; the lazy data group leaves the last pair to the checksum, and the
                // whole pair run is captured as hex for the checksum.
                Regex mcsLine = new Regex(@"^:(?<hex>(?<count>[0-9A-F]{2})(?<address>[0-9A-F]{4})(?<type>[0-9A-F]{2})(?<data>([0-9A-F]{2})*?)(?<checksum>[0-9A-F]{2}))$",
                                          RegexOptions.ExplicitCapture);

                hexStringSets = new List<HexChunk>();

                List<string> currentStringSet = null;
                uint currentAddress = 0;
                uint biasAddress = 0;

                string line;
                while ((line = srcFileStream.ReadLine()) != null)
                {
                    // Upper-casing lets lower-case hex match the pattern.
                    line = line.ToUpper();
                    Match mcsLineMatch = mcsLine.Match(line);

                    if (mcsLineMatch.Success)
                    {
                        string hex = mcsLineMatch.Groups["hex"].Value;
                        byte count = byte.Parse(mcsLineMatch.Groups["count"].Value, System.Globalization.NumberStyles.HexNumber);
                        ushort address = ushort.Parse(mcsLineMatch.Groups["address"].Value, System.Globalization.NumberStyles.HexNumber);
                        byte type = byte.Parse(mcsLineMatch.Groups["type"].Value, System.Globalization.NumberStyles.HexNumber);
                        string data = mcsLineMatch.Groups["data"].Value;

                        // A bad checksum, or a data length that differs from count, ends parsing
                        // with false.
                        if (!VerifyChecksum(hex))
                            return false;
                        if (data.Length != 2 * count)
                            return false;
                        
                        switch (type)
                        {
                            case 0x00: // Data Record.
                                // A record continues the current chunk only if its full address
                                // equals the end of the previous data; e.g. 16 bytes at 0x0000 set
                                // the end to 0x0010, so a record at 0x0010 is appended and one at
                                // 0x0020 starts a new chunk.
                                if (address + biasAddress != currentAddress || currentStringSet == null)
                                {
                                    currentAddress = address + biasAddress;
                                    currentStringSet = new List<string>();
                                    hexStringSets.Add(new HexChunk() {Address = currentAddress, Lines = currentStringSet});
                                }

                                currentStringSet.Add(data);
                                currentAddress += count;
                                break;
                            
                            case 0x02: // Extended Segment Address
                                if (count != 2) return false;
                                
                                // The segment base is shifted left 4 bits, e.g. data 1000 gives a
                                // bias of 0x10000.
                                biasAddress = uint.Parse(data, System.Globalization.NumberStyles.HexNumber) << 4;
                                break;
                            
                            case 0x04: // Extended Linear Address.
                                if (count != 2) return false;

                                // These are the upper 16 address bits, e.g. data 00F0 gives a bias
                                // of 0x00F00000.
                                biasAddress = uint.Parse(data, System.Globalization.NumberStyles.HexNumber) << 16;
                                break;

                            case 0x01: // Terminal Record.
                                // Only the end-of-file record makes parsing succeed; lines after
                                // it are never read.
                                return true;

                            default:   // Error.
                                return false;
                        }
                    }
                    else
                        return false;
                }
            }

            // Reaching the end of the file without an end-of-file record fails.
            return false;
        }

        private static bool VerifyChecksum(string hex)
        {
            byte checksum = 0;
            // Adds every byte, the checksum included, modulo 256; a valid record sums to 0, e.g.
            // 02 00 00 04 00 F0 plus checksum 0A gives 0x100, which wraps to 0.
            for (int i = 0; i < hex.Length; i += 2)
            {
                checksum += byte.Parse(hex.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
            }

            if (checksum != 0x00)
                return false;
            
            return true;
        }

        protected struct HexChunk
        {
            public uint Address { get; set; }
            public List<string> Lines { get; set; }
        }

        protected struct DataChunk
        {
            public uint Address { get; set; }
            public byte[] Data { get; set; }
        }

        protected struct FileChunk
        {
            public uint Address { get; set; }
            public string Filename { get; set; }
        }

        public override string UpdateFormat()
        {
            return "mcs";
        }
    }
}
