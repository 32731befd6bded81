/*
 * Programs an FPGA configuration image from an .mcs file into an SPI EEPROM through a latch, and
 * reports the FPGA version read from a second latch. Bind has to run first, because IsProgramable
 * and ControlCodeVersion only use latches that report Bound. UpdateAssembly checks that the EEPROM
 * can be programmed, requires the .mcs extension, and has GenerateDataChunksHexParsed turn the
 * parsed hex chunks into byte chunks. It then writes each chunk to the EEPROM at that chunk's
 * address. When the EEPROM latch is null or unbound, the update returns without doing anything.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;

namespace HADS
{
    public class Aif1GHzGen2FpgaUpdate : FeldsparWBDIFExtensionFpgaUpdate
    {
        /// <summary>
        /// Stays null until it is assigned from outside; IsProgramable treats a null or unbound
        /// latch as not programmable.
        /// </summary>
        public EepromLatch m_SpiConfEeprom = null;

        public override void Bind(HardwareManager hardwareManager)
        {
            m_SpiConfEeprom.Bind(hardwareManager);

            m_FPGAVersion.Bind(hardwareManager);
        }

        public override bool IsProgramable()
        {
            bool programmable = false;
            if( !( m_SpiConfEeprom == null ) && m_SpiConfEeprom.Bound )
            {
                programmable = true;
            }
            return programmable;
        }

        public override UInt16 ControlCodeVersion
        {
            get
            {
                // Returns 0 when the version latch is missing or unbound, so 0 also stands for an
                // unknown version.
                UInt16 version = 0;

                if (m_FPGAVersion != null && m_FPGAVersion.Bound)
                {
                    m_FPGAVersion.Get(ref version);
                }

                return version;
            }
        }

        public override void UpdateAssembly(string srcFile)
	    {
            // Not being programmable is not an error: the method simply returns with nothing
            // written.
            if( IsProgramable() )
            {
                if (!srcFile.EndsWith(".mcs"))
                {
                    throw new Exception("Wrong FPGA file extension");
                }

                List<DataChunk> dataChunks = null;

                if (!GenerateDataChunksHexParsed(srcFile, out dataChunks))
                {
                    throw new Exception("Could not parse file into data chunks");
                }

                // Process data chunks
                foreach (DataChunk chk in dataChunks)
                {
                    // Each chunk is written at its own parsed address. A failure on one chunk
                    // stops the update and is passed to the caller.
                    m_SpiConfEeprom.Set(chk.Data.Length, chk.Data, (Int32)chk.Address);
                }
            }
        }

        /// <summary>
        /// The format the FPGA file is of, e.g. "mcs", "bit" etc.
        /// </summary>
        public override string UpdateFormat()
        {
            return "mcs";
        }

        protected static bool GenerateDataChunksHexParsed(string srcFile, out List<DataChunk> dataChunks)
        {
            // Left null when ParseMcsFile reports failure, so callers must check the return value
            // before using it.
            dataChunks = null;

            List<HexChunk> hexChunks;

            bool foundChunks = ParseMcsFile(srcFile, out hexChunks);

            if (foundChunks)
            {
                dataChunks = new List<DataChunk>();

                foreach (HexChunk hexChunk in hexChunks)
                {
                    DataChunk nextChunk = new DataChunk();
                    nextChunk.Address = hexChunk.Address;
                    // All of the chunk's hex text lines are joined, and each pair of characters
                    // becomes one byte, for example "1F0A" gives {0x1F, 0x0A}; the address is
                    // copied unchanged.
                    string stream = string.Concat<string>(hexChunk.Lines);
                    byte[] dataChunk = new byte[stream.Length / 2];
                    int dataIndex = 0;

                    for (int i = 0; i < stream.Length; i = i + 2)
                    {
                        string dataElement = stream.Substring(i, 2);
                        dataChunk[dataIndex] = byte.Parse(dataElement, NumberStyles.AllowHexSpecifier);

                        dataIndex++;
                    }

                    nextChunk.Data = dataChunk;

                    dataChunks.Add(nextChunk);
                }
            }

            return foundChunks;
        }
    }
}
