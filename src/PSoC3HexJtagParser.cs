/*
 * Programs a microcontroller on a JTAG chain from an Intel Hex image. processHexFile parses the
 * file into a sorted map of data records keyed by file address plus one, and getHexFileData reads
 * that map through a one-record cache. PsocJtagProgram derives the scan lengths from the target's
 * chain position, posts a reset and test-mode-key sequence to the interface, and retries the reset
 * with growing timeouts until the device acknowledges. It then checks the IDCODE, erases flash and
 * writes the user NVL bytes. Next it loads each row into one of two SRAM buffers and starts a DMA
 * channel for it, then verifies flash, writes the write-once NVL bytes, programs and verifies the
 * protection row and compares the checksum. Device accesses share scratch scan buffers, and later
 * steps depend on m_FlashRows and m_BytesPerRow being set by earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;

using Agilent.SAPhysics;
using Agilent.PhysicsServices;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// This class provides a way to transfer information from a Hex file
    /// to a PSoC 3 target device through a JTAG bus.  The Hex file contains 
    /// Intel format records.  This class is specifically designed to support a
    /// PSoC 3 Hex file that contains data destined for the flash, the NV latches, and ECC.
    /// The basic operation consists of creating a collection of information from the Hex file, 
    /// reading an identification code (IDCODE) from the target device, 
    /// and then operating on the Flash, NV latches, and ECC in the target device.
    /// 
    /// PSoC devices contain Flash memory, which is the non-volatile memory where the 
    /// PSoC application program will be stored. They also contain both user and write 
    /// once NV latches to store configuration information.  They also contain an area 
    /// of Flash memory to store checksum data and Flash protection data.
    /// </summary>

    public class PSoC3HexJtagParser : JtagToIlb
    {
        #region Private Constants
        ///////////////////////
        //JTAG bits/bytes definitions
        ///////////////////////
        const int PSoC3_IDCODEbitLen = 32;

        //Definitions for buffered I/O device interface
        //Eeprom JTAG data buffer must contain IO buffer length (int32)
        //  and bit length (int32), in addition to the payload data.
        const int IoBufHeaderByteLen = 8;
        //Eeprom control requires 8 bytes to post a hard reset
        const int InterfaceResetByteLen = 8;
        //Specify a library command to enter Test-Logic-Reset (TLR) from the Run state or Pause state.
        const int TAPtoTLRbyteLen = 2;
        /// <summary>
        /// Bit count written into the header of the two-byte Test-Logic-Reset image; each posted
        /// buffer carries both a byte length and a bit length, so this stays 5 while the payload is
        /// TAPtoTLRbyteLen bytes.
        /// </summary>
        const int TAPtoTLRbitLen = 5;
        /// <summary>
        /// encodeTMSbuffer takes SWDtoJTAGByteLen - 1 = 16 steps from this value, most significant
        /// bit first, after the count byte.
        /// </summary>
        const uint PSoC3_SWDtoJTAG = 0b_0011_1100_1110_0111;
        const int SWDtoJTAGByteLen = 17;
        //These constants define TMS data to navigate the JTAG TAP
        const uint TLRtoShiftIR = 0b01100;
        /// <summary>
        /// Each TMS byte length is the step count plus one leading count byte; 6 here yields the
        /// five steps 0, 1, 1, 0, 0 of TLRtoShiftIR.
        /// </summary>
        const int TLRtoShiftIRbyteLen = 6;
        const uint ExitXRtoShiftDR = 0b01100;
        const int ExitXRtoShiftDRbyteLen = 5;
        /// <summary>
        /// Only the low ten bits of this value are used, because a byte length of 11 gives ten
        /// steps and encodeTMSbuffer starts at bit 9.
        /// </summary>
        const uint ExitXRtoRTItoShiftDR = 0b001000000100;
        const int ExitXRtoRTItoShiftDRbyteLen = 11;
        const uint ExitXRtoShiftIR = 0b011100;
        const int ExitXRtoShiftIRbyteLen = 6;

        //These constants define bit values for IR scans
        const int PSoC3_IRbitLen = 4;
        /// <summary>
        /// Instructions are 4 bits per device; encodeIRbuffer loads BYPASS into every other device
        /// on the chain and one of IDCODE, DPACC or APACC into the target.
        /// </summary>
        const int PSoC3_BYPASScmd = 0xF;
        const int PSoC3_IDCODEcmd = 0xE;
        const int PSoC3_DPACCcmd = 0xA;
        const int PSoC3_APACCcmd = 0xB;

        //These constants define bit values for DR scans
        const uint OneByteAccess = 0x00;
        /// <summary>
        /// Values written to the debug port configuration register by setByteAccessMode;
        /// programFlash switches to four-byte access for whole-word row loads and returns to
        /// one-byte access when it finishes.
        /// </summary>
        const uint FourByteAccess = 0x04;
        
        //Reset
        const uint TC_PM_CTRL_RegAddr   = 0x00050214;    // TestControler register TC_PMctrl
        /// <summary>
        /// Bit 6 (0x40) is sent as data at the start of the posted reset sequence;
        /// prepareDeviceReset sets the transfer address to TC_PM_CTRL just before that sequence
        /// runs.
        /// </summary>
        const uint gen_tcr_bit          = 1 << 6;        // generate Test controler reset

        //Program & Debug
        const uint TMKeyAdrs            = 0x00050210;
        const uint ProgramTMKey         = 0xEA7E30A9;       // Access key for test-mode programming
        const uint DoCAdrs              = 0x00050220;
        const uint DoCData              = 0xB3;
        const uint HaltCpuAdrs          = 0x000046EA;
        const uint HaltCpuData          = 0x01;
        const uint SSenableAdrs         = 0x000043A0;         
        const uint SSenableData         = 0xBF;
        const uint IMOsetAdrs           = 0x00004200;         
        const uint IMOsetData           = 0x02;    //Set 24MHz
        /// <summary>
        /// SPC commands, their parameter bytes and their result bytes all pass through this
        /// register; see writeSPC_CPU_DATAcmd and readSPC_CPU_DATA.
        /// </summary>
        const uint SPC_CPU_DATA         = 0x00004720;
        //Read&Write Operation
        const uint KeyByte1             = 0xB6;
        /// <summary>
        /// The second key byte sent is (KeyByte2 + opcode) &amp; 0xFF, so it differs for each
        /// command.
        /// </summary>
        const uint KeyByte2             = 0xD3;

        //SPC commands
        const uint OpCodeCmdMask        = 0xFF;
        /// <summary>
        /// Opcodes are sent as the third byte of a command by writeSPC_CPU_DATAcmd; the caller then
        /// writes the parameter bytes one by one.
        /// </summary>
        const uint LoadByteOpCode       = 0x0;
        const uint LoadBytesOpCode      = 0x1;
        const uint LoadRowOpCode        = 0x2;
        const uint ReadByteOpCode       = 0x3;
        const uint ReadBytesOpCode      = 0x4;
        const uint EraseAndWriteRowOpCode = 0x5;
        const uint WriteNVLOpCode       = 0x6;
        const uint WriteRowOpCode       = 0x7;
        const uint EraseSectorOpCode    = 0x8;
        const uint EraseAllOpCode       = 0x9;
        const uint ReadHiddenRowOpCode  = 0xA;
        const uint ProgProtectRowOpCode = 0xB;
        const uint GetChecksumOpCode    = 0xC;
        const uint ReadDieTempOpCode    = 0xE;
        /// <summary>
        /// Sent as the single parameter byte of the die-temperature command in readDieTemp.
        /// </summary>
        const uint DieTempSamples       = 3;

        const uint SPC_SR               = 0x00004722;
        /// <summary>
        /// Every pollSPC_SR call in this class uses this one-second limit.
        /// </summary>
        const double SPC_SR_Timeout      = 1.0;  //units = s
        /// <summary>
        /// pollSPC_SR compares the whole status byte for equality, so these are exact values rather
        /// than bit masks: a status of 0x03 matches neither.
        /// </summary>
        const byte SPC_DataReady  = 0x01;
        const byte SPC_Idle       = 0x02;

        //PSoC3 Configuration Control
        const uint DriveModeAdrs0       = 0x00005112;
        const uint DriveModeData0       = 0x00;
        const uint DriveModeAdrs1       = 0x00005113;
        const uint DriveModeData1       = 0x04;
        const uint DriveModeAdrs2       = 0x00005114;
        const uint DriveModeData2       = 0x00;
        const uint GPIO_XRES_PinAdrs    = 0x00005110;
        const uint GPIO_XRES_PinData    = 0x04;
        /// <summary>
        /// Array IDs go in the first parameter byte of read-byte, load-byte and write-NVL commands;
        /// for read and load the second parameter is the byte index 0 to 3.
        /// </summary>
        const uint UserNVLarrayID       = 0x80;
        const uint WriteOnceNVLarrayID  = 0xF8;
        const int NVLdataLen           = 4;
        /// <summary>
        /// Byte 3, bit 3 (0x08) of the user NVL data decides whether rows carry 256 or 288 bytes,
        /// and a change in it forces test-mode re-entry.
        /// </summary>
        const uint NVLeccEnIndx         = 3;
        const uint NVLeccEnMask         = 0x08;
        /// <summary>
        /// Two SRAM row buffers, chosen by row parity in programFlash; each buffer's first word
        /// holds the load-row command, and row data starts four bytes in.
        /// </summary>
        const uint EvenRowSRAMadrs      = 0x00000000;
        const uint OddRowSRAMadrs       = 0x00000200;
        const uint FlashArrayID         = 0x00;

        //PSoC3 ECC Configuration Control in Flash
        const uint EccSRAMadrs          = 0x00800000;

        //Program Operations
        const uint LoadRowFourByteOpCode = 0x0002D5B6;
        const uint NOPsAndKeyByte1      = 0xB6000000;
        /// <summary>
        /// The low bytes 0xDA and 0x07 equal (KeyByte2 + WriteRowOpCode) &amp; 0xFF and
        /// WriteRowOpCode. Likewise, the low three bytes of LoadRowFourByteOpCode are KeyByte1,
        /// (KeyByte2 + LoadRowOpCode) &amp; 0xFF and LoadRowOpCode, and NOPsAndKeyByte1 carries
        /// KeyByte1 in its top byte.
        /// </summary>
        const uint ProgramRowOpCode     = 0x000007DA;

        //PSoC3 PHUB peripheral addresses
        const uint PHUB_CH0_STATUS      = 0x00007018;
        const uint PHUB_CH0_BASIC_CFG   = 0x00007010;
        const uint PHUB_CFGMEM0_CFG0    = 0x00007600;
        const uint PHUB_CFGMEM0_CFG1    = 0x00007604;
        const uint PHUB_TDMEM0_ORIG_TD0 = 0x00007800;
        const uint PHUB_TDMEM0_ORIG_TD1 = 0x00007804;
        const uint PHUB_CH0_ACTION      = 0x00007014;
        /// <summary>
        /// Per-channel strides used by enableDMArequest: channel n's CH registers sit n * 0x10
        /// above channel 0's, and its CFGMEM and TDMEM entries sit n * 8 above.
        /// </summary>
        const uint CH_Ofst              = 0x10;
        const uint MEM_Ofst             = 0x08;
        const uint TDMEM_AdrsOfst       = 0x200;

        /// <summary>
        /// enableDMArequest adds m_BytesPerRow to this, e.g. 0x01FF000F + 288 = 0x01FF012F.
        /// </summary>
        const uint BaseTransferCount    = 0x01FF000F;

        //JTAG Data definitions
        const uint DP_AP_Write          = 0x00000000;
        /// <summary>
        /// encodeDPAPaccess lays out 1 read/write bit, 2 register-select bits and 32 data bits, 35
        /// bits per DPACC/APACC scan before any bypass bits.
        /// </summary>
        const uint DP_AP_Read           = 0x00000001;
        const int DP_AP_RnWShift       = 1;
        const int DP_AP_RegisterSelectShift = 2;

        //Register Select Values for DPACC and APACC
        const uint DPACC_DBGPRT_CFG     = 0x00000001;

        /// <summary>
        /// Register selects used with an address (1) or with data (3) on APACC; DPACC_DBGPRT_CFG is
        /// used only together with the DPACC instruction in setByteAccessMode.
        /// </summary>
        const uint APACC_TRNS_ADDR      = 0x00000001;
        const uint APACC_DATA_RW        = 0x00000003;

        const int DP_AP_DataShift      = 32;

        /// <summary>
        /// Responses carry a 3-bit acknowledge ahead of the data; readAckResponseOK accepts only
        /// the value 2 (binary 010).
        /// </summary>
        const int AckMask              = 0x7;
        const int AckBits              = 3;
        const int AckOK                = 2;

        /// <summary>
        /// Bounds both loops in testModeEntry: nine timeout steps with nine attempts each, so up to
        /// 81 reset attempts.
        /// </summary>
        const uint TestModeLoopMax      = 9;

        //These constants specify the Hex file parsing result
        const int NoError = 0;
        /// <summary>
        /// Parse results inside processHexFile; NoEof marks a file that ends without an end-of-file
        /// record.
        /// </summary>
        const int NoEof = -1;
        const int IllFormedLine = -2;
        const int ChecksumFailed = -3;
        //These constants specify the Hex file record types
        const int DataRcrd = 0;
        /// <summary>
        /// Only data, end-of-file and extended linear address records are accepted; any other
        /// record type fails the parse.
        /// </summary>
        const int EofRcrd = 1;
        const int ExtndAdrsRcrd = 4;

        /// <summary>
        /// FileAdrs defines the file address space. Each type of data in the Hex file uses a unique address space.
        /// </summary>
        const uint NullFileAdrs = 0x0;
        /// <summary>
        /// NullFileAdrs and FlashDataFileAdrs are both zero, so flash data sits at file address 0
        /// upward, with row r starting at 256 * r.
        /// </summary>
        const uint FlashDataFileAdrs = 0x0;
        const uint EccDataFileAdrs = 0x80000000;
        const uint UserNVLConfigFileAdrs = 0x90000000;
        const uint WriteOnceNVLConfigFileAdrs = 0x90100000;
        const uint ChksumFileAdrs = 0x90300000;
        const uint FlashProtectFileAdrs = 0x90400000;
        /// <summary>
        /// getHexFileData reads four bytes from here, and compareFileToDeviceIdCode treats them as
        /// most significant byte first.
        /// </summary>
        const uint IdCodeFileAdrs = 0x90500002;

        /// <summary>
        /// Flash row size
        /// </summary>
        const int FlashBytesPerRow = 256;
        /// <summary>
        /// When ECC is stored as data, a row is 256 + 32 = 288 bytes.
        /// </summary>
        const int EccBytesPerRow = 32;
        /// <summary>
        /// Row counts chosen from the device IDCODE: 256 rows of 256 bytes is 64 KB, 128 rows is 32
        /// KB and 64 rows is 16 KB.
        /// </summary>
        const int FlashRows64k = 256;
        const int FlashRows32k = 128;
        const int FlashRows16k = 64;

        //Timeout on entering Test Mode after reset
        const double BootWaitTime = 0.000068;
        /// <summary>
        /// testModeEntry's timeout starts at 0.0004 s and grows by 0.00001 s per outer step,
        /// reaching 0.00048 s on the ninth; setupIoBuffers converts BootWaitTime into a bit count.
        /// </summary>
        const double TestEntryTimeLimit = 0.0004;
        const double TestEntryTimeIncrement = 0.00001;
        #endregion Private Constants

        #region Private Fields
        /// <summary>
        /// Set by compareFileToDeviceIdCode; when true, programFlash reverses the bytes of each
        /// data word before writing it.
        /// </summary>
        bool m_BigEndian;
        /// <summary>
        /// Bypass bits of these devices fill the lowest positions of the last buffer byte ahead of
        /// the target's bits, so every scan encoder and decoder offsets by this count.
        /// </summary>
        int m_DownstreamDevices;
        /// <summary>
        /// These devices only add bits at the high end of each scan buffer.
        /// </summary>
        int m_UpstreamDevices;
        /// <summary>
        /// Row count taken from the IDCODE; it bounds programming, verification and the checksum
        /// row count, and sets the protection data length to m_FlashRows / 4 bytes.
        /// </summary>
        int m_FlashRows;
        /// <summary>
        /// Either 256 or 288, set by programDeviceConfigNVL; it must be set before programFlash,
        /// which uses it as the loop bound, for the trailing command offsets and for the DMA
        /// transfer count.
        /// </summary>
        int m_BytesPerRow;
        /// <summary>
        /// Bounds of the cached record m_DataRcrd in key space (file address + 1); getHexFileData
        /// indexes the record by key - m_MinCacheAdrs.
        /// </summary>
        uint m_MinCacheAdrs;
        uint m_MaxCacheAdrs;
        /// <summary>
        /// Filled by readDieTemp and passed to row programming and to protection row programming.
        /// </summary>
        uint m_DieTempSign;
        uint m_DieTempMagnitude;
        /// <summary>
        /// IR and DR lengths for the whole chain, computed in setupIoBuffers from the chain counts;
        /// every scan uses them.
        /// </summary>
        int m_IRbits;
        int m_IRbytes;
        /// <summary>
        /// Prebuilt IR image that selects APACC on the target and BYPASS on the others.
        /// </summary>
        byte[] m_APACC_IRbuf;
        int m_DRbits;
        int m_DRbytes;
        /// <summary>
        /// Scratch buffers that many helpers reuse: each caller re-encodes them just before a scan,
        /// and readAPACCbyte overwrites m_DPAPACC_DataBuf with the received response.
        /// </summary>
        byte[] m_APACC_AdrsBuf;
        byte[] m_DPAPACC_DataBuf;
        /// <summary>
        /// Prebuilt address scans for SPC_CPU_DATA and SPC_SR, plus a read request with zero data
        /// that collects results.
        /// </summary>
        byte[] m_APACC_SPCDATAadrsBuf;
        byte[] m_APACC_SPCSRadrsBuf;
        byte[] m_APACC_QueryBuf;
        /// <summary>
        /// Boot wait length reported by the interface; the byte count includes one extra byte that
        /// holds the trailing 0x01.
        /// </summary>
        int m_BootWaitBits;
        int m_BootWaitBytes;
        byte[] m_BootWaitBuf;
        /// <summary>
        /// Reset and TMS images built by setupIoBuffers; each TMS buffer starts with its step
        /// count.
        /// </summary>
        byte[] m_ResetBuf;
        byte[] m_TAPtoTLRbuf;
        byte[] m_SWDtoJTAGbuf;
        byte[] m_TLRtoShiftIRbuf;
        byte[] m_ExitXRtoShiftDRbuf;
        byte[] m_ExitXRtoRTItoShiftDRbuf;
        byte[] m_ExitXRtoShiftIRbuf;
        /// <summary>
        /// Data records keyed by file address plus one, kept sorted so that cacheHexFileData can
        /// binary search the keys.
        /// </summary>
        SortedList<uint, List<byte>> m_AdrsData;
        /// <summary>
        /// The record currently cached by getHexFileData; processHexFile also uses it while
        /// building each record.
        /// </summary>
        List<byte> m_DataRcrd;
        #endregion Private Fields

        #region Private Methods
        //////////////////////////////////////////////////////////////////
        // Private methods
        //////////////////////////////////////////////////////////////////
        /// <summary>
        /// This method initializes some of the buffers that store commands 
        /// for the target device interface. It then calls allocateTestModeBytes to initialize
        /// the remainder of the buffers.
        /// </summary>
        void setupIoBuffers()
        {
            int byteVal;

            // The reset image is seven zero bytes followed by 0x03; its posted header gives (8 -
            // 1) * 8 = 56 bits.
            for (byteVal = 0; byteVal < (IoBufHeaderByteLen - 1); byteVal++)
            {
                m_ResetBuf[byteVal] = 0x00;
            }
            m_ResetBuf[byteVal] = 0x03;

            // The Test-Logic-Reset image is 0x00, 0x03, posted with TAPtoTLRbitLen bits.
            for (byteVal = 0; byteVal < (TAPtoTLRbyteLen-1); byteVal++)
            {
                m_TAPtoTLRbuf[byteVal] = 0x00;
            }
            m_TAPtoTLRbuf[byteVal] = 0x03;

            // TMS images are encoded only here, into the fixed-size arrays from the constructor;
            // later helpers reuse them unchanged.
            encodeTMSbuffer(TLRtoShiftIR, TLRtoShiftIRbyteLen, m_TLRtoShiftIRbuf);
            encodeTMSbuffer(PSoC3_SWDtoJTAG, SWDtoJTAGByteLen, m_SWDtoJTAGbuf);
            encodeTMSbuffer(ExitXRtoShiftDR, ExitXRtoShiftDRbyteLen, m_ExitXRtoShiftDRbuf);
            encodeTMSbuffer(ExitXRtoShiftIR, ExitXRtoShiftIRbyteLen, m_ExitXRtoShiftIRbuf);
            encodeTMSbuffer(ExitXRtoRTItoShiftDR, ExitXRtoRTItoShiftDRbyteLen, m_ExitXRtoRTItoShiftDRbuf);
            
            //Setup IR bit buffer to access APACC instruction
            m_IRbits = (PSoC3_IRbitLen * (m_UpstreamDevices + m_DownstreamDevices + 1));
            // Each device contributes 4 IR bits. For example, one upstream and two downstream
            // devices give 4 * 4 = 16 bits, which is 2 bytes.
            m_IRbytes = (m_IRbits + 7) / 8;
            m_APACC_IRbuf = new byte[m_IRbytes];
            encodeIRbuffer(PSoC3_APACCcmd, m_IRbytes, m_APACC_IRbuf);

            //Setup DR bit buffers for APACC and DPACC accesses
            m_DRbits = m_UpstreamDevices + m_DownstreamDevices + DP_AP_DataShift + DP_AP_RegisterSelectShift + DP_AP_RnWShift;
            // Each bypassed device adds one DR bit to the 35-bit access. For example, one upstream
            // and two downstream give 1 + 2 + 35 = 38 bits, (38 + 7) / 8 = 5 bytes.
            m_DRbytes = (m_DRbits + 7) / 8;
            m_APACC_AdrsBuf = new byte[m_DRbytes];
            m_DPAPACC_DataBuf = new byte[m_DRbytes];
            m_APACC_SPCDATAadrsBuf = new byte[m_DRbytes];
            m_APACC_SPCSRadrsBuf = new byte[m_DRbytes];
            m_APACC_QueryBuf = new byte[m_DRbytes];

            // These must be encoded after the chain sizes are known. Here m_APACC_AdrsBuf and
            // m_DPAPACC_DataBuf hold the test-mode key address and key, which bufferTestModeIoData
            // copies into the posted sequence before later code reuses both buffers.
            encodeDPAPaccess(TMKeyAdrs, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            encodeDPAPaccess(ProgramTMKey, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            encodeDPAPaccess(SPC_CPU_DATA, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_SPCDATAadrsBuf);
            encodeDPAPaccess(SPC_SR, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_SPCSRadrsBuf);
            // A read with zero data; shifting it returns the result of the previous access.
            encodeDPAPaccess(0x0, APACC_DATA_RW, DP_AP_Read, m_DRbytes, m_APACC_QueryBuf);

            //Setup buffer containing boot wait time
            double seconds = BootWaitTime;
                
            // The interface converts the wait time into a bit count; a result of 1 is treated as
            // an error.
            m_BootWaitBits = m_EepromLatch.Ctrl(1, ref seconds);
            if (1 == m_BootWaitBits)
            {
                throw new Exception("PSoC3HexJtagParser.setupIoBuffers(): Inappropriate EepromAddress");
            }
            // One byte more than the bits need, so the last byte can hold 0x01 after the zero
            // fill. For example, 20 bits give 3 + 1 = 4 bytes, the last being 0x01.
            m_BootWaitBytes = ((m_BootWaitBits+7)/8) + 1;
            m_BootWaitBuf = new byte[m_BootWaitBytes];
            for (byteVal = 0; byteVal < (m_BootWaitBytes - 1); byteVal++)
            {
                m_BootWaitBuf[byteVal] = 0x00;
            }
            m_BootWaitBuf[byteVal] = 0x01;


            // Space is requested before bufferTestModeIoData posts the data; a total of zero or
            // less stops setup with an exception.
            if (0 >= allocateTestModeBytes())
            {
                throw new Exception("PSoC3HexJtagParser.setupIoBuffers(): allocateTestModeBytes() failure");
            }
            bufferTestModeIoData();

            return;
        }

        /// <summary>
        /// This method allocates secondary buffers to the reset, JTAG,
        /// and DPACC/APACC buffers that were initialized in 
        /// setupIoBuffers.
        /// </summary>
        /// <returns>
        /// An integer value that reflects the number of bytes allocated.
        /// </returns>
        int allocateTestModeBytes()
        {
            int totalBytes;
            int bytesToAlloc;

            // Requests follow the same order and sizes as the items posted by
            // bufferTestModeIoData, and scans, raw images and TMS sequences each use their own
            // control code. Adding or removing a posted item needs a matching request here.
            totalBytes = 0;
            
            bytesToAlloc = m_DRbytes;
            totalBytes += m_EepromLatch.Ctrl(34, ref bytesToAlloc);
            
            bytesToAlloc = TAPtoTLRbyteLen;
            totalBytes += m_EepromLatch.Ctrl(35, ref bytesToAlloc);

            bytesToAlloc = m_BootWaitBytes;
            totalBytes += m_EepromLatch.Ctrl(35, ref bytesToAlloc);

            bytesToAlloc = InterfaceResetByteLen;
            totalBytes += m_EepromLatch.Ctrl(35, ref bytesToAlloc);

            // TMS sizes come from byte 0 of each TMS buffer, its step count, and not from the
            // array length.
            bytesToAlloc = m_SWDtoJTAGbuf[0];
            totalBytes += m_EepromLatch.Ctrl(33, ref bytesToAlloc);
            
            bytesToAlloc = TAPtoTLRbyteLen;
            totalBytes += m_EepromLatch.Ctrl(35, ref bytesToAlloc);

            bytesToAlloc = m_TLRtoShiftIRbuf[0];
            totalBytes += m_EepromLatch.Ctrl(33, ref bytesToAlloc);

            bytesToAlloc = m_IRbytes;
            totalBytes += m_EepromLatch.Ctrl(34, ref bytesToAlloc);

            bytesToAlloc = m_ExitXRtoShiftDRbuf[0];
            totalBytes += m_EepromLatch.Ctrl(33, ref bytesToAlloc);

            bytesToAlloc = m_DRbytes;
            totalBytes += m_EepromLatch.Ctrl(34, ref bytesToAlloc);

            bytesToAlloc = m_ExitXRtoShiftDRbuf[0];
            totalBytes += m_EepromLatch.Ctrl(33, ref bytesToAlloc);

            bytesToAlloc = m_DRbytes;
            totalBytes += m_EepromLatch.Ctrl(34, ref bytesToAlloc);

            bytesToAlloc = m_ExitXRtoShiftDRbuf[0];
            totalBytes += m_EepromLatch.Ctrl(33, ref bytesToAlloc);

            // The summed results go into a final control call, whose result is what setupIoBuffers
            // checks.
            return m_EepromLatch.Ctrl(36, ref totalBytes);
        }

        /// <summary>
        /// This method buffers the contents of the DPAPACC_DataBuf, IO 
        /// Buffers, and TMS buffers in the target device interface, called from setupIoBuffers.
        /// </summary>
        void bufferTestModeIoData()
        {
            byte[] DPAPwriteToSPC_ControlReg;
            byte[] JTAGtestLogicReset;
            byte[] JTAGirScan;
            byte[] JTAGdrScan;
            int byteToAdd;
            int arrayVal;

            //Test controller reset request
            DPAPwriteToSPC_ControlReg = new byte[m_DRbytes];
            // First posted item: a data scan writing gen_tcr_bit. It carries no address of its
            // own, because prepareDeviceReset shifts the TC_PM_CTRL address scan just before each
            // resetProgramTestMode call.
            encodeDPAPaccess(gen_tcr_bit, APACC_DATA_RW, DP_AP_Write, m_DRbytes, DPAPwriteToSPC_ControlReg);
            // Each posted buffer is an 8-byte header, byte length then bit length as BitConverter
            // produces them, followed by a copy of the payload. The copy keeps later re-encoding
            // of the scratch buffers from changing these arrays.
            byte[] DPAPwriteGen_tcr_bit = new byte[IoBufHeaderByteLen + m_DRbytes];
            Buffer.BlockCopy(BitConverter.GetBytes(m_DRbytes), 0, DPAPwriteGen_tcr_bit, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(m_DRbits), 0, DPAPwriteGen_tcr_bit, 4, 4);
            for (arrayVal = 0; arrayVal < m_DRbytes; arrayVal++)
            {
                DPAPwriteGen_tcr_bit[arrayVal + IoBufHeaderByteLen] = DPAPwriteToSPC_ControlReg[arrayVal];
            }
            m_EepromLatch.Ctrl(38, DPAPwriteGen_tcr_bit);

            // After the reset request the posted order is: Test-Logic-Reset, boot wait, interface
            // reset, SWD-to-JTAG TMS, Test-Logic-Reset again, TMS to Shift-IR, APACC instruction,
            // then the key address scan and the key data scan.
            JTAGtestLogicReset = new byte[IoBufHeaderByteLen + TAPtoTLRbyteLen];
            Buffer.BlockCopy(BitConverter.GetBytes(TAPtoTLRbyteLen), 0, JTAGtestLogicReset, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(TAPtoTLRbitLen), 0, JTAGtestLogicReset, 4, 4);
            for (byteToAdd = 0; byteToAdd < TAPtoTLRbyteLen; byteToAdd++)
            {
                JTAGtestLogicReset[byteToAdd + IoBufHeaderByteLen] = m_TAPtoTLRbuf[byteToAdd];
            }
            m_EepromLatch.Ctrl(39, JTAGtestLogicReset);

            // The same variable is reused for the boot wait image; its header gives the byte count
            // and the bit count returned by the interface.
            JTAGtestLogicReset = new byte[IoBufHeaderByteLen + m_BootWaitBytes];
            Buffer.BlockCopy(BitConverter.GetBytes(m_BootWaitBytes), 0, JTAGtestLogicReset, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(m_BootWaitBits), 0, JTAGtestLogicReset, 4, 4);
            for (byteToAdd = 0; byteToAdd < m_BootWaitBytes; byteToAdd++)
            {
                 JTAGtestLogicReset[byteToAdd + IoBufHeaderByteLen] = m_BootWaitBuf[byteToAdd];
            }
            m_EepromLatch.Ctrl(39, JTAGtestLogicReset);


            // Interface reset image, with a header bit count of (8 - 1) * 8 = 56.
            JTAGtestLogicReset = new byte[IoBufHeaderByteLen + InterfaceResetByteLen];
            Buffer.BlockCopy(BitConverter.GetBytes(InterfaceResetByteLen), 0, JTAGtestLogicReset, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes((InterfaceResetByteLen - 1) * 8), 0, JTAGtestLogicReset, 4, 4);
            for (byteToAdd = 0; byteToAdd < InterfaceResetByteLen; byteToAdd++)
            {
                JTAGtestLogicReset[byteToAdd + IoBufHeaderByteLen] = m_ResetBuf[byteToAdd];
            }
            m_EepromLatch.Ctrl(39, JTAGtestLogicReset);

            //send the TMS for the SWD to JTAG switch
            m_EepromLatch.Ctrl(37, m_SWDtoJTAGbuf);
 
            JTAGtestLogicReset = new byte[IoBufHeaderByteLen + TAPtoTLRbyteLen];
            Buffer.BlockCopy(BitConverter.GetBytes(TAPtoTLRbyteLen), 0, JTAGtestLogicReset, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(TAPtoTLRbitLen), 0, JTAGtestLogicReset, 4, 4);
            for (byteToAdd = 0; byteToAdd < TAPtoTLRbyteLen; byteToAdd++)
            {
                JTAGtestLogicReset[byteToAdd + IoBufHeaderByteLen] = m_TAPtoTLRbuf[byteToAdd];
            }
            m_EepromLatch.Ctrl(39, JTAGtestLogicReset);

            //send the TMS to get the TAP controller from Test-Logic-Reset to ShiftIR
            m_EepromLatch.Ctrl(37, m_TLRtoShiftIRbuf);
            
            //Send the APACC instruction to the IR
            JTAGirScan = new byte[IoBufHeaderByteLen + m_IRbytes];
            // The IR scan copies m_APACC_IRbuf, so the target holds APACC for the key writes that
            // follow.
            Buffer.BlockCopy(BitConverter.GetBytes(m_IRbytes), 0, JTAGirScan, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(m_IRbits), 0, JTAGirScan, 4, 4);
            for (byteToAdd = 0; byteToAdd < m_IRbytes; byteToAdd++)
            {
                JTAGirScan[byteToAdd + IoBufHeaderByteLen] = m_APACC_IRbuf[byteToAdd];
            }
            m_EepromLatch.Ctrl(38, JTAGirScan);

            //send the TMS to get the TAP controller to ShiftDR
            m_EepromLatch.Ctrl(37, m_ExitXRtoShiftDRbuf);

            //Send the APACC_AdrsBuf to the DR    
            JTAGdrScan = new byte[IoBufHeaderByteLen + m_DRbytes];
            // Address scan for TMKeyAdrs, as encoded in setupIoBuffers.
            Buffer.BlockCopy(BitConverter.GetBytes(m_DRbytes), 0, JTAGdrScan, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(m_DRbits), 0, JTAGdrScan, 4, 4);
            for (byteToAdd = 0; byteToAdd < m_DRbytes; byteToAdd++)
            {
                JTAGdrScan[byteToAdd + IoBufHeaderByteLen] = m_APACC_AdrsBuf[byteToAdd];
            }
            m_EepromLatch.Ctrl(38, JTAGdrScan);

            //send the TMS to get the TAP controller back to ShiftDR
            m_EepromLatch.Ctrl(37, m_ExitXRtoShiftDRbuf);

            //Send the DPAP_DataBuf to the DR    
            JTAGdrScan = new byte[IoBufHeaderByteLen + m_DRbytes];
            // Data scan carrying ProgramTMKey. The sequence ends with the TMS to Shift-DR, so
            // resetProgramTestMode can shift the query that returns this write's acknowledge.
            Buffer.BlockCopy(BitConverter.GetBytes(m_DRbytes), 0, JTAGdrScan, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(m_DRbits), 0, JTAGdrScan, 4, 4);
            for (byteToAdd = 0; byteToAdd < m_DRbytes; byteToAdd++)
            {
                JTAGdrScan[byteToAdd + IoBufHeaderByteLen] = m_DPAPACC_DataBuf[byteToAdd];
            }
            m_EepromLatch.Ctrl(38, JTAGdrScan);

            //send the TMS to get the TAP controller back to ShiftDR
            m_EepromLatch.Ctrl(37, m_ExitXRtoShiftDRbuf);
            return;
        }

        /// <summary>
        /// This method resets the PSoC device and puts it into the programming
        /// test mode. The attempt is repeated with growing timeouts until the
        /// device acknowledges the test mode key.
        /// </summary>
        /// <returns>
        /// True if the device entered test mode.
        /// </returns>
        bool testModeEntry()
        {
            // This starting value is overwritten on the first pass.
            double timeoutVal = TestEntryTimeLimit;
            int iterationCount;
            
            //This test requires more processing time and occasionally
            //the JTAG driver is pre-empted.  Save the current priority and get back to it.
            ThreadPriority oldPriority = Thread.CurrentThread.Priority;

            bool functionResult = false;
            int i = 0;
            try
            {
                // Priority is raised only inside the try; the finally restores the saved value
                // even when switchSWDtoJTAG or prepareDeviceReset throws.
                Thread.CurrentThread.Priority = ThreadPriority.Highest;

                while (i < TestModeLoopMax)
                {
                    // Worked values: i = 0 gives 0.0004 s, and i = 8 gives 0.0004 + 8 * 0.00001 =
                    // 0.00048 s.
                    timeoutVal = TestEntryTimeLimit + (i * TestEntryTimeIncrement);
                    
                    for (iterationCount = 0; iterationCount < TestModeLoopMax; ++iterationCount)
                    {
                        // Each attempt repeats the interface reset and the SWD-to-JTAG switch,
                        // then sets the reset register address, before the posted sequence is
                        // triggered; without this, a retry would start from whatever TAP state and
                        // transfer address the failed attempt left behind.
                        switchSWDtoJTAG();
                        prepareDeviceReset();

                        functionResult = resetProgramTestMode(timeoutVal);

                        if (functionResult == true)
                        {
                            break;
                        }
                    }
                    // A success also breaks the outer loop; otherwise all 81 attempts fail and
                    // false is returned.
                    if (functionResult == true)
                    {
                        break;
                    }
                    i++;
                }
            }
            finally
            {
                Thread.CurrentThread.Priority = oldPriority;
            }
        
            return functionResult;
        }

        /// <summary>
        /// This method puts the internal state of the target PSoC 3 device into a programming mode.
        /// </summary>
        /// <returns>
        /// A void return value.
        /// </returns>
        void configureTargetDevice()
        {
            // Set DPU into byte-access mode
            setByteAccessMode(OneByteAccess);
            // Set DoC to access on-chip SRAM/registers
            enableOnChipAccess();
            // Halt CPU.
            haltCPU();
            // Power subsystems.
            enableSubSystems();
            // Set IMO to run at 24 MHz.
            setIMO_24MHz();
            return;
        }

        /// <summary>
        /// Compare the identification code (IDCODE) from PSoC device with that in Hex file
        /// </summary>
        void compareFileToDeviceIdCode()
        {
            JtagToIlb.LenVal instrRegRcvr = new JtagToIlb.LenVal();
            JtagToIlb.LenVal dataRegRcvr = new JtagToIlb.LenVal();

            //Setup for receive of IDCODE values            
            int devBits = m_UpstreamDevices + m_DownstreamDevices + PSoC3_IDCODEbitLen;
            // Each bypassed device still adds one bit in this mode, so the scan is 32 bits plus
            // one per other device.
            int devBytes = (devBits + 7) / 8;
            byte[] instrData = new byte[m_IRbytes];
            byte[] dataInData = new byte[devBytes];
            byte[] dataOutData = new byte[devBytes];

            // Zero bits are shifted in; only the bits received back are used.
            for(int byteVal=0; byteVal<devBytes; byteVal++)
            {
                dataInData[byteVal] = 0x0;
                dataOutData[byteVal] = 0x0;
            }

            //Prepare the Instruction buffer for an IDCODE
            encodeIRbuffer(PSoC3_IDCODEcmd, m_IRbytes, instrData);

            //Get the file IDCODE
            byte[] hexFileData = new byte[4];
            // The file must hold four bytes at IdCodeFileAdrs; getHexFileData reads them from the
            // records keyed one higher.
            if (!getHexFileData(IdCodeFileAdrs, 4, hexFileData))
            {
                throw new Exception("IDCODE missing from Hex file");
            }
            uint hexFileIdCode = BitConverter.ToUInt32(hexFileData, 0);
            // Reads the four file bytes most significant first on a little-endian host. For
            // example, bytes 12 34 56 78 give 0x78563412 from ToUInt32, then 0x12345678 after the
            // swap.
            hexFileIdCode = (uint)System.Net.IPAddress.HostToNetworkOrder((int)(hexFileIdCode));


            //Setup to scan the ID Code
            m_EepromLatch.Ctrl(17, m_ExitXRtoShiftIRbuf);
            // The IR is loaded with IDCODE for the target and BYPASS elsewhere, so the next APACC
            // work must reselect APACC, as eraseAllFlash does.
            instrRegRcvr.Val = instrData;
            instrRegRcvr.Len = (short)m_IRbytes;
            ShiftJtagIoData(m_IRbits, instrRegRcvr, null, 1);
            m_EepromLatch.Ctrl(17, m_ExitXRtoShiftDRbuf);

            // The same LenVal object now carries the outgoing zero bits, while dataRegRcvr
            // receives the bits shifted out.
            instrRegRcvr.Val = dataInData;
            instrRegRcvr.Len = (short)devBytes;
            dataRegRcvr.Val = dataOutData;
            dataRegRcvr.Len = (short)devBytes;
            ShiftJtagIoData(devBits, instrRegRcvr, dataRegRcvr, 1);
                                
            // Reassembles the 32 IDCODE bits starting at bit m_DownstreamDevices of the last byte,
            // moving to the previous byte after bit 7. With three downstream devices, IDCODE bits
            // 0-4 come from bits 3-7 of the last byte and bits 5-12 from the byte before.
            uint fileChipIdCode=0;
            const int fileChipIdCodeLen = 4;
            int byteIdx = devBytes - 1;
            int bitPos = m_DownstreamDevices;
            for (int idBit = 0; idBit < fileChipIdCodeLen * 8; ++idBit)
            {
                while (7 < bitPos)
                {
                    --byteIdx;
                    bitPos -= 8;
                }
                fileChipIdCode |= (uint)((dataOutData[byteIdx]>>bitPos) & 1) << idBit;
                ++bitPos;
            }

            // A mismatch stops programming before anything is erased.
            if (hexFileIdCode != fileChipIdCode)
            {
                throw new Exception(string.Format("File IDCODE 0x{0,8:x} incorrect for device with IDCODE 0x{1,8:x}", hexFileIdCode, fileChipIdCode));
            }
         
            //Determine Endian-ness of the target device
            if ((long)(fileChipIdCode) == System.Net.IPAddress.HostToNetworkOrder((long)fileChipIdCode))
            {
                // The flag decides whether programFlash reverses each data word with
                // reOrderIntBytes.
                m_BigEndian = true;
            }
            else
            {
                m_BigEndian = false;
            }

            //Determine number of rows
            switch (fileChipIdCode)
            {
                // IDCODEs are matched exactly; this first group gets 64 rows.
                case 0x0E064069:
                case 0x0E06E069:
                case 0x0E074069:
                case 0x0E077069:
                case 0x1E07B069:
                case 0x1E082069:
                case 0x1E085069:
                case 0x1E099069:
                    m_FlashRows = FlashRows16k;
                    break;
                case 0x0E04E069:
                case 0x0E04F069:
                case 0x0E068069:
                case 0x1E006069:
                case 0x1E007069:
                case 0x1E008069:
                case 0x1E00A069:
                case 0x1E00E069:
                case 0x1E010069:
                case 0x1E013069:
                case 0x1E02C069:
                case 0x1E03C069:
                case 0x1E03E069:
                case 0x1E03F069:
                case 0x1E050069:
                case 0x1E051069:
                case 0x1E059069:
                case 0x1E05A069:
                case 0x1E05E069:
                case 0x1E06C069:
                case 0x1E081069:
                case 0x1E086069:
                case 0x1E08B069:
                case 0x1E090069:
                case 0x1E096069:
                case 0x1E09E069:
                case 0x1E0A3069:
                case 0x1E0A6069:
                    m_FlashRows = FlashRows32k;
                    break;

                case 0x1E015069:
                case 0x1E01B069:
                case 0x1E01E069:
                case 0x1E023069:
                case 0x1E024069:
                case 0x1E025069:
                case 0x1E027069:
                case 0x1E028069:
                case 0x1E032069:
                case 0x1E034069:
                case 0x1E043069:
                case 0x1E044069:
                case 0x1E046069:
                case 0x1E049069:
                case 0x1E04A069:
                case 0x1E04C069:
                case 0x1E053069:
                case 0x1E055069:
                case 0x1E05B069:
                case 0x1E063069:
                case 0x1E066069:
                case 0x1E069069:
                case 0x1E07A069:
                case 0x1E07D069:
                case 0x1E080069:
                case 0x1E083069:
                case 0x1E08A069:
                case 0x1E093069:
                case 0x1E095069:
                case 0x1E0A2069:
                // default shares this branch, so every IDCODE not listed in the first two groups
                // gets 256 rows.
                default:
                    m_FlashRows = FlashRows64k;
                    break;
            }
        }
        /// <summary>
        /// Erase all Flash rows, even the protected ones
        /// </summary>
        void eraseAllFlash()
        {
            JtagToIlb.LenVal instrRegRcvr = new JtagToIlb.LenVal();

            //Write ERASE_ALL to SPC_CPU_DATA
            m_EepromLatch.Ctrl(17, m_ExitXRtoShiftIRbuf);
            // APACC is reselected because compareFileToDeviceIdCode left IDCODE in the instruction
            // register; without this the following data scans would target the IDCODE register.
            instrRegRcvr.Val = m_APACC_IRbuf;
            instrRegRcvr.Len = (short)m_IRbytes;
            ShiftJtagIoData(m_IRbits, instrRegRcvr, null, 1);
            // Erase-all takes no parameter bytes; the only check is that SPC_SR reaches idle
            // within one second.
            writeSPC_CPU_DATAcmd(EraseAllOpCode);

            //Poll SPC_SR waiting for idle
            if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
            {
                throw new Exception("PSoC3 Flash erase operation failure");
            }
        }

        /// <summary>
        /// Program device configuration Nonvolatile Latches (NVL)
        /// </summary>
        void programDeviceConfigNVL()
        {
            // byteVal receives the four bytes read from the device, and hexFileData the four bytes
            // from the file.
            byte[] byteVal = new byte[4];
            byte[] hexFileData = new byte[4];
            bool writeNVL = false;
            bool configureV2 = false;

            if (!getHexFileData(UserNVLConfigFileAdrs, 4, hexFileData))
            {
                throw new Exception("User NVL configuration data missing from Hex file");
            }
            // Runs before the NVL read, writing the three drive-mode registers and the XRES pin
            // register through the APACC helpers.
            pullUpDriveMode();

            //Read the contents of the target device
            for (int index = 0; index < 4; index++)
            {
                // Read-byte command, then the array ID and the byte index as parameters. The
                // result is collected after data-ready, and the SPC must return to idle before the
                // next index.
                writeSPC_CPU_DATAcmd(ReadByteOpCode);
                encodeDPAPaccess(UserNVLarrayID, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
                encodeDPAPaccess((uint)index, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
                //Poll SPC_SR bit 0 : SPC Data Ready Status bit
                if (!pollSPC_SR(SPC_DataReady, SPC_SR_Timeout))
                {
                    throw new Exception("PSoC3 NVL data read operation failure");
                }
                byteVal[index] = readSPC_CPU_DATA();
                //poll SPC_SR waiting for idle
                if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
                {
                    throw new Exception("PSoC3 NVL data read operation failure");
                }
            }
            //Compare the contents of the target with the hex file
            if ((byteVal[NVLeccEnIndx] & NVLeccEnMask) != (hexFileData[NVLeccEnIndx] & NVLeccEnMask))
            {
                //ECC configuration changes: the JTAG controller must be reinitialized afterwards
                writeNVL = true;
                // A change in byte 3, bit 3 forces all four bytes to be rewritten and test mode to
                // be re-entered.
                configureV2 = true;
            }
            else
            {
                // Reached only when the ECC enable bit matches; any differing byte sets writeNVL,
                // and then all four bytes are reloaded.
                for (int index = 0; index < 4; index++)
                {
                    if (byteVal[index] != hexFileData[index])
                    {
                        writeNVL = true;
                    }
                }
            }

            //If needed, load the NVL bytes
            if (writeNVL)
            {
                //Set new Nonvolatile Latches and Write to the target device
                for (int index = 0; index < 4; index++)
                {
                    // Load-byte for each index: array ID, index, then the new value, each written
                    // to SPC_CPU_DATA; the SPC must be idle before the next byte.
                    writeSPC_CPU_DATAcmd(LoadByteOpCode);
                    encodeDPAPaccess(UserNVLarrayID, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                    writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
                    encodeDPAPaccess((uint)index, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                    writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
                    //write hexFileData to SPC_CPU_DATA
                    encodeDPAPaccess(hexFileData[index], APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                    writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

                    if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
                    {
                        throw new Exception("PSoC3 NVL data load operation failure");
                    }
                }
                //Write NVL bytes to the device
                writeSPC_CPU_DATAcmd(WriteNVLOpCode);
                // Write-NVL commits the loaded bytes of the array named by its single parameter.
                encodeDPAPaccess(UserNVLarrayID, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

                if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
                {
                    throw new Exception("PSoC3 NVL data write operation failure");
                }

                //If ECC configuration mode changed, the JTAG controller must be
                //reinitialized
                if (configureV2)
                {
                    // Re-entry repeats the whole reset and key sequence, so configureTargetDevice
                    // must follow to redo byte access mode, DoC, CPU halt, subsystem enable and
                    // IMO setup.
                    if (!testModeEntry())
                    {
                        throw new Exception("PSoC3 JTAG Test Mode Entry error");
                    }
                    configureTargetDevice();
                }
            }
            //Rows hold the ECC bytes as data unless the ECC enable bit is set
            if (0 != (hexFileData[NVLeccEnIndx] & NVLeccEnMask))
            {
                // Decided from the file value, not the device; for example, byte 3 = 0x08 gives
                // 256 and byte 3 = 0x00 gives 288.
                m_BytesPerRow = FlashBytesPerRow;
            }
            else
            {
                m_BytesPerRow = FlashBytesPerRow + EccBytesPerRow;
            }
        }

        /// <summary>
        /// Program Flash rows, including ECC data.
        /// </summary>
        void programFlash()
        {
            //Read die temperature a couple times to let the device settle
            readDieTemp();
            // The second reading supplies the values used in every row's trailing word.
            readDieTemp();

            //Set DPU into 4-byte access mode
            setByteAccessMode(FourByteAccess);

            // Loop through all of the rows for programming 
            byte[] chunkBuf = new byte[4];
            // Every row up to m_FlashRows is written; if the file lacks any 4-byte chunk of a row,
            // this throws before that row is finished.
            for (int row = 0; row < m_FlashRows; row++)
            {
                //Switch between even and odd rows
                bool evenRow;
                // Even rows use SRAM buffer 0x0000 and DMA channel 0; odd rows use 0x0200 and
                // channel 1.
                if ((row % 2) == 0)
                {
                    evenRow = true;
                    encodeDPAPaccess(EvenRowSRAMadrs, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
                }
                else
                {
                    evenRow = false;
                    encodeDPAPaccess(OddRowSRAMadrs, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
                }
                // The load-row command word goes to the buffer's first word at offset 0; row data
                // follows from offset 4.
                encodeDPAPaccess(LoadRowFourByteOpCode, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);

                //Encode each set of 4 bytes for the target address space
                for (int chunkVal = 0; chunkVal < m_BytesPerRow; chunkVal += 4)
                {
                    uint hexFileAdrs;
                    // Flash bytes come from file address 256 * row + offset. The ECC tail (offsets
                    // 256-287, present only when m_BytesPerRow is 288) comes from EccDataFileAdrs
                    // + 32 * row + (offset - 256). Example: row 3, offset 8 reads 0x308; row 3,
                    // offset 260 reads 0x80000064.
                    if (chunkVal < FlashBytesPerRow)
                    {
                        hexFileAdrs = (uint)((FlashBytesPerRow * row) + chunkVal);
                    }
                    else
                    {
                        hexFileAdrs = (uint)(EccDataFileAdrs + ((EccBytesPerRow * row) + (chunkVal - FlashBytesPerRow)));
                    }
                    if (!getHexFileData(hexFileAdrs, 4, chunkBuf))
                    {
                        throw new Exception(string.Format("Flash Data at address 0x{0,8:x} missing from Hex file",
                                                          hexFileAdrs));
                    }
                    //write bytes of flash (and ecc) data for each row
                    uint dataWord = BitConverter.ToUInt32(chunkBuf, 0);
                    // Words are read from the file with BitConverter, so this reversal applies
                    // only when m_BigEndian was set.
                    if (m_BigEndian)
                    {
                        dataWord = reOrderIntBytes(dataWord);
                    }

                    // The SRAM address is base + 4 + offset; for example, odd row offset 8 goes to
                    // 0x0200 + 12 = 0x020C.
                    encodeDPAPaccess((uint)(chunkVal + 4) + (evenRow ? EvenRowSRAMadrs : OddRowSRAMadrs),
                                     APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
                    encodeDPAPaccess(dataWord, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                    writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);
                }
                //write NOPs and second KEYBYTE1
                encodeDPAPaccess((uint)(m_BytesPerRow + 4) + (evenRow ? EvenRowSRAMadrs : OddRowSRAMadrs), APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
                // After the data come the NOPs/key word at base + m_BytesPerRow + 4, the
                // program-row command at + 8 and the temperature/row word at + 12. With 288-byte
                // rows in the even buffer, the last word is at 0x012C.
                encodeDPAPaccess(NOPsAndKeyByte1, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);

                //write program row command
                encodeDPAPaccess((uint)(m_BytesPerRow + 8) + (evenRow ? EvenRowSRAMadrs : OddRowSRAMadrs), APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
                encodeDPAPaccess(ProgramRowOpCode, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);

                //write die temperature and row number
                encodeDPAPaccess((uint)(m_BytesPerRow + 12) + (evenRow ? EvenRowSRAMadrs : OddRowSRAMadrs), APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);

                // Magnitude occupies bits 16-23, sign bits 8-15 and the row number the low byte.
                // For example, sign 0x00, magnitude 0x19 and row 5 give 0x00190005.
                encodeDPAPaccess((m_DieTempMagnitude << 16) | (m_DieTempSign << 8) |
                                        (uint)(row & 0xFF), APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);

                //enable DMA request
                enableDMArequest(evenRow ? 0 : 1);
            }

            //poll SPC_SR waiting for SPC_Idle
            if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
            {
                throw new Exception("PSoC3 final Flash programming DMA request failure");
            }

            // Restores one-byte access so the SPC command traffic that follows runs in the mode it
            // had before this method.
            setByteAccessMode(OneByteAccess);
            return;
        }

        /// <summary>
        /// Reads back every row with the SPC read-bytes command and compares it with the file,
        /// throwing on the first mismatch with its byte and row. When rows carry ECC as data, each
        /// row's 32 ECC bytes are read from EccSRAMadrs + 32 * row and compared too; row 2's come
        /// from 0x00800040 and from file address 0x80000040.
        /// </summary>
        void verifyFlash()
        {
            byte[] targetData = new byte[FlashBytesPerRow];
            byte[] fileData = new byte[FlashBytesPerRow];
            uint hexFileAdrs;

            for (int i = 0; i < m_FlashRows; ++i)
            {
                hexFileAdrs = (uint)(FlashBytesPerRow * i);
                readFlashData(hexFileAdrs, FlashBytesPerRow, targetData);
                if (!getHexFileData(hexFileAdrs, FlashBytesPerRow, fileData))
                {
                    throw new Exception(string.Format("VerifyFlash(): Data at address 0x{0,8:x} missing from Hex file",
                                                      hexFileAdrs));
                }
                for (int j = 0; j < FlashBytesPerRow; ++j)
                {
                    if (targetData[j] != fileData[j])
                    {
                        throw new Exception(string.Format("Flash compare error: Byte {0} of Row {1} ", j, i)
                                            + string.Format("SRAM = 0x{0:x2} File = 0x{1:x2}", targetData[j], fileData[j]));
                    }
                }
                // m_BytesPerRow above 256 means programFlash wrote the ECC tail as row data.
                if (m_BytesPerRow > FlashBytesPerRow)
                {
                    hexFileAdrs = (uint)(EccDataFileAdrs + (EccBytesPerRow * i));
                    uint targetAdrs = (uint)(EccSRAMadrs + (EccBytesPerRow * i));
                    readFlashData(targetAdrs, EccBytesPerRow, targetData);
                    if (!getHexFileData(hexFileAdrs, EccBytesPerRow, fileData))
                    {
                        throw new Exception(string.Format("VerifyFlash(): Data at address 0x{0,8:x} missing from Hex file",
                                                      hexFileAdrs));
                    }
                    for (int j = 0; j < EccBytesPerRow; ++j)
                    {
                        if (targetData[j] != fileData[j])
                        {
                            throw new Exception(string.Format("ECC config compare error: Byte {0} of Row {1} ", j, i)
                                                + string.Format("SRAM = 0x{0:x2} File = 0x{1:x2}", targetData[j], fileData[j]));
                        }
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Same read, compare, load and write sequence as the user NVL, but for the write-once
        /// array and without test-mode re-entry. The device bytes are read first and the file bytes
        /// fetched afterwards, and nothing is written when all four match.
        /// </summary>
        void programWriteOnceNVL()
        {
            byte[] byteVal = new byte[4];
            uint fileConfig;
            byte[] hexFileData = new byte[4];

            //Read the contents of the target device
            for (int index = 0; index < 4; index++)
            {
                writeSPC_CPU_DATAcmd(ReadByteOpCode);
                encodeDPAPaccess(WriteOnceNVLarrayID, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
                encodeDPAPaccess((uint)index, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

                //Poll SPC_SR bit 0 : SPC Data Ready Status bit
                if (!pollSPC_SR(SPC_DataReady, SPC_SR_Timeout))
                {
                    throw new Exception("PSoC3 Write Once NVL data ready operation failure");
                }
                byteVal[index] = readSPC_CPU_DATA();

                //poll SPC_SR waiting for idle
                if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
                {
                    throw new Exception("PSoC3 Write Once NVL byte read operation failure");
                }
            }
            // fileConfig holds the device's four bytes; both sides are converted with ToUInt32 on
            // the same host, so the comparison is byte for byte.
            fileConfig = BitConverter.ToUInt32(byteVal, 0);

            //Compare the contents of the target with the hex file
            if (!getHexFileData(WriteOnceNVLConfigFileAdrs, 4, hexFileData))
            {
                throw new Exception("Write Once NVL configuration data missing from Hex file");
            }

            if (BitConverter.ToUInt32(hexFileData, 0) != fileConfig)
            {
                //Load the Write Once NVL bytes
                for (int index = 0; index < 4; index++)
                {
                    writeSPC_CPU_DATAcmd(LoadByteOpCode);
                    encodeDPAPaccess(WriteOnceNVLarrayID, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                    writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
                    encodeDPAPaccess((uint)index, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                    writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
                    //write hexFileData to SPC_CPU_DATA
                    encodeDPAPaccess(hexFileData[index], APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                    writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

                    if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
                    {
                        throw new Exception("PSoC3 Write Once NVL load byte operation failure");
                    }
                }
                //Write WriteOnce NVL bytes to the device
                writeSPC_CPU_DATAcmd(WriteNVLOpCode);
                encodeDPAPaccess(WriteOnceNVLarrayID, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

                if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
                {
                    throw new Exception("PSoC3 Write Once NVL write operation failure");
                }
            }

            return;
        }
        /// <summary>
        /// Builds the protection row in the SPC: load-row with parameter 0, m_FlashRows / 4 bytes
        /// from the file, zero padding up to m_BytesPerRow, then program-protect-row with two zero
        /// bytes followed by the die temperature sign and magnitude. With 256 rows that is 64 file
        /// bytes plus 192 zero bytes, or 224 with 288-byte rows.
        /// </summary>
        void programFlashProtect()
        {
            byte[] protectRowData;
            int rowLen;
            protectRowData = new byte[1];
            rowLen = m_FlashRows / 4;
            int protectRowAdrs = 0;

            // A fresh reading for the program-protect command's last two parameters.
            readDieTemp();

            //load the protection row
            writeSPC_CPU_DATAcmd(LoadRowOpCode);

            encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            //write protection data from hex file to SPC_CPU_DATA
            for (; protectRowAdrs < rowLen; protectRowAdrs++)
            {
                // Protection bytes are read one at a time from consecutive file addresses.
                if (!getHexFileData((uint)(FlashProtectFileAdrs + protectRowAdrs), 1, protectRowData))
                {
                    throw new Exception("Flash Protect data missing from Hex file");
                }

                encodeDPAPaccess(protectRowData[0], APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
            }
            for (; protectRowAdrs < m_BytesPerRow; protectRowAdrs++)
            {
                encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
                writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
            }

            //program the protection row
            writeSPC_CPU_DATAcmd(ProgProtectRowOpCode);

            //write 2 zero bytes
            encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            //write die temp
            encodeDPAPaccess(m_DieTempSign, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            encodeDPAPaccess(m_DieTempMagnitude, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            //check operation completion
            if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
            {
                throw new Exception("PSoC3 Program Flash Protect operation failure");
            }

            return;
        }

        /// <summary>
        /// Reads the hidden protection row with two zero parameters and compares its first
        /// m_FlashRows / 4 bytes with the file. The remaining result bytes up to 256 are read and
        /// discarded.
        /// </summary>
        void verifyFlashProtect()
        {
            int protectRowLen;
            int protectRowAdrs;
            byte[] protectRowCache;
            byte[] protectRowData;

            protectRowAdrs = 0;
            protectRowLen = m_FlashRows / 4;
            protectRowCache = new byte[protectRowLen];
            protectRowData = new byte[protectRowLen];

            if (!getHexFileData(FlashProtectFileAdrs, protectRowLen, protectRowData))
            {
                throw new Exception("Flash Protect data missing from Hex file");
            }

            writeSPC_CPU_DATAcmd(ReadHiddenRowOpCode);
            encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
            encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
            if (!pollSPC_SR(SPC_DataReady, SPC_SR_Timeout))
            {
                throw new Exception("PSoC3 Flash Protect read operation failure");
            }
            // The first byte needs readSPC_CPU_DATA to point the transfer address at SPC_CPU_DATA;
            // later bytes reuse that address through readAPACCbyte.
            protectRowCache[protectRowAdrs++] = readSPC_CPU_DATA();
            for (; protectRowAdrs < protectRowLen; protectRowAdrs++)
            {
                protectRowCache[protectRowAdrs] = readAPACCbyte();
            }
            // Reads up to FlashBytesPerRow whatever m_BytesPerRow is.
            for (; protectRowAdrs < FlashBytesPerRow; protectRowAdrs++)
            {
                readAPACCbyte();
            }

            for (int i = 0; i < protectRowLen; ++i)
            {
                if (protectRowCache[i] != protectRowData[i])
                {
                    throw new Exception(string.Format("Flash Protect Data compare error: Byte {0} ", i)
                                        + string.Format("Data = 0x{0:x2} File = 0x{1:x2}",
                                                        protectRowCache[i], protectRowData[i]));
                }
            }

            return;
        }

        /// <summary>
        /// Compare the device checksum with the one in the Hex file
        /// </summary>
        void validateChecksum()
        {
            byte[] fileChecksum = new byte[2];
            byte[] deviceChecksum = new byte[4];

            // The two file bytes are compared with bytes 2 and 3 of the four bytes the device
            // returns.
            if (!getHexFileData(ChksumFileAdrs, 2, fileChecksum))
            {
                throw new Exception("Checksum data missing from Hex file");
            }

            // Four zero parameter bytes precede the row count.
            writeSPC_CPU_DATAcmd(GetChecksumOpCode);
            encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
            encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
            encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
            encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
            //number of rows to include
            encodeDPAPaccess((uint)(m_FlashRows - 1), APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            // The count is sent as rows minus one, e.g. 255 for 256 rows.
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            if (!pollSPC_SR(SPC_DataReady, SPC_SR_Timeout))
            {
                throw new Exception("PSoC3 Checksum SPC_SR not Ready");
            }
            // Result bytes are read in order: byte 0 through readSPC_CPU_DATA, bytes 1-3 through
            // readAPACCbyte.
            deviceChecksum[0] = readSPC_CPU_DATA();
            for (int byteVal = 1; byteVal < 4; byteVal++)
            {
                deviceChecksum[byteVal] = readAPACCbyte();
            }
            if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
            {
                throw new Exception("PSoC3 Checksum SPC_SR not Idle");
            }

            // Device byte 2 must equal file byte 0 and device byte 3 must equal file byte 1;
            // device bytes 0 and 1 are not checked.
            if ((deviceChecksum[2] != fileChecksum[0]) || (deviceChecksum[3] != fileChecksum[1]))
            {
                throw new Exception(string.Format("Checksum compare error: File = 0x{0:x2}{1:x2} ", fileChecksum[0], fileChecksum[1])
                                    + string.Format("Data = 0x{0:x2}{1:x2}", deviceChecksum[2], deviceChecksum[3]));
            }
        }

        /// <summary>
        /// Set the access size of the debug port, then select the APACC instruction again
        /// </summary>
        void setByteAccessMode(uint mode)
        {
            byte[] instrData = new byte[m_IRbytes];
            JtagToIlb.LenVal regRcvr = new JtagToIlb.LenVal();

            // The mode goes to the DPACC register select, so the IR must hold DPACC during this
            // scan; the encoding overwrites m_DPAPACC_DataBuf.
            encodeIRbuffer(PSoC3_DPACCcmd, m_IRbytes, instrData);
            encodeDPAPaccess(mode, DPACC_DBGPRT_CFG, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);

            m_EepromLatch.Ctrl(17, m_ExitXRtoShiftIRbuf);
            regRcvr.Val = instrData;
            regRcvr.Len = (short)m_IRbytes;
            ShiftJtagIoData(m_IRbits, regRcvr, null, 1);

            m_EepromLatch.Ctrl(17, m_ExitXRtoShiftDRbuf);
            regRcvr.Val = m_DPAPACC_DataBuf;
            regRcvr.Len = (short)m_DRbytes;
            ShiftJtagIoData(m_DRbits, regRcvr, null, 1);

            // APACC is reselected last, so the APACC helpers that follow work without changing the
            // IR.
            m_EepromLatch.Ctrl(17, m_ExitXRtoShiftIRbuf);
            regRcvr.Val = m_APACC_IRbuf;
            regRcvr.Len = (short)m_IRbytes;
            ShiftJtagIoData(m_IRbits, regRcvr, null, 1);
        }

        /// <summary>
        /// One address scan and one data scan through writeAPACCAdrsData; configureTargetDevice
        /// calls this after setting byte access mode.
        /// </summary>
        void enableOnChipAccess()
        {
            encodeDPAPaccess(DoCAdrs, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            encodeDPAPaccess(DoCData, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);
        }

        void haltCPU()
        {
            encodeDPAPaccess(HaltCpuAdrs, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            encodeDPAPaccess(HaltCpuData, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);
        }

        void enableSubSystems()
        {
            encodeDPAPaccess(SSenableAdrs, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            encodeDPAPaccess(SSenableData, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);
        }

        void setIMO_24MHz()
        {
            encodeDPAPaccess(IMOsetAdrs, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            encodeDPAPaccess(IMOsetData, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);
        }

        /// <summary>
        /// Configure the drive modes of the XRES pin
        /// </summary>
        void pullUpDriveMode()
        {
            // Four address/data writes in a fixed order: three drive-mode registers, then the XRES
            // pin register.
            encodeDPAPaccess(DriveModeAdrs0, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            encodeDPAPaccess(DriveModeData0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);

            encodeDPAPaccess(DriveModeAdrs1, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            encodeDPAPaccess(DriveModeData1, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);

            encodeDPAPaccess(DriveModeAdrs2, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            encodeDPAPaccess(DriveModeData2, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);

            encodeDPAPaccess(GPIO_XRES_PinAdrs, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            encodeDPAPaccess(GPIO_XRES_PinData, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);
        }

        /// <summary>
        /// Read the die temperature sign and magnitude
        /// </summary>
        void readDieTemp()
        {
            // One parameter, the sample count 3. The two result bytes, sign first and then
            // magnitude, are read after data-ready and followed by an idle check.
            writeSPC_CPU_DATAcmd(ReadDieTempOpCode);
            encodeDPAPaccess(DieTempSamples, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            if (!pollSPC_SR(SPC_DataReady, SPC_SR_Timeout))
            {
                throw new Exception("PSoC3 Die temperature data ready failure");
            }
            m_DieTempSign = readSPC_CPU_DATA();
            m_DieTempMagnitude = readAPACCbyte();

            if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
            {
                throw new Exception("PSoC3 Die temperature read operation failure");
            }
        }

        /// <summary>
        /// Setup a PHUB DMA channel to move the loaded row from SRAM to the SPC and start it
        /// </summary>
        void enableDMArequest(int channel)
        {
            //Write PHUB_CH{n}_STATUS
            encodeDPAPaccess(PHUB_CH0_STATUS + ((uint)channel * CH_Ofst), APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            // Channel n's registers are offset by n * CH_Ofst; for channel 1 the status register
            // is 0x7028 and it receives 256.
            encodeDPAPaccess((uint)(channel * 256), APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);
            //Write PHUB_CH{n}_BASIC_CFG
            encodeDPAPaccess(PHUB_CH0_BASIC_CFG + ((uint)channel * CH_Ofst), APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            encodeDPAPaccess(0x21, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);

            //Write PHUB_CFGMEM{n}_CFG0
            encodeDPAPaccess(PHUB_CFGMEM0_CFG0 + ((uint)channel * MEM_Ofst), APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            // CFGMEM and TDMEM entries step by 8 per channel; channel 1's CFG0 is 0x7608.
            encodeDPAPaccess(0x80, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);
            //Write PHUB_CFGMEM{n}_CFG1
            encodeDPAPaccess(PHUB_CFGMEM0_CFG1 + ((uint)channel * MEM_Ofst), APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);

            //Write PHUB_TDMEM{n}_ORIG_TD0
            encodeDPAPaccess(PHUB_TDMEM0_ORIG_TD0 + ((uint)channel * MEM_Ofst), APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            // The transfer count follows m_BytesPerRow: 0x01FF010F for 256-byte rows and
            // 0x01FF012F for 288-byte rows.
            encodeDPAPaccess(BaseTransferCount + (uint)m_BytesPerRow, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);

            //Write PHUB_TDMEM{n}_ORIG_TD1
            encodeDPAPaccess(PHUB_TDMEM0_ORIG_TD1 + ((uint)channel * MEM_Ofst), APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            // The channel step 0x200 equals the odd-row SRAM offset; channel 0 gives 0x47200000
            // and channel 1 gives 0x47200200.
            encodeDPAPaccess(0x47200000 + ((uint)channel * TDMEM_AdrsOfst), APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);

            // The SPC must be idle before this channel is started; after the last row,
            // programFlash does a final idle poll of its own.
            if (!pollSPC_SR(SPC_Idle, SPC_SR_Timeout))
            {
                throw new Exception(string.Format("PSoC3 DMA request failure during DMA channel {0} setup", channel));
            }

            //Write PHUB_CH{n}_ACTION
            encodeDPAPaccess(PHUB_CH0_ACTION + ((uint)channel * CH_Ofst), APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);
            // Writing 1 to the action register is the last step, after the channel's configuration
            // and descriptor writes.
            encodeDPAPaccess(1, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_AdrsBuf, m_DPAPACC_DataBuf);
        }

        /// <summary>
        /// Reset the interface, switch the device port from SWD to JTAG and go to Test-Logic-Reset
        /// </summary>
        void switchSWDtoJTAG()
        {
            // Sends the 56-bit interface reset image, the SWD-to-JTAG TMS steps and the 5-bit
            // Test-Logic-Reset, the same three items that sit in the middle of the posted
            // sequence.
            m_EepromLatch.Set(InterfaceResetByteLen, m_ResetBuf, (InterfaceResetByteLen - 1) * 8);
            m_EepromLatch.Ctrl(17, m_SWDtoJTAGbuf);
            m_EepromLatch.Set(TAPtoTLRbyteLen, m_TAPtoTLRbuf, TAPtoTLRbitLen);
        }

        /// <summary>
        /// Select the test controller power management register for the reset
        /// </summary>
        void prepareDeviceReset()
        {
            JtagToIlb.LenVal regRcvr = new JtagToIlb.LenVal();

            // Encodes the TC_PM_CTRL address into the shared address buffer; the posted sequence
            // begins with the matching data scan.
            encodeDPAPaccess(TC_PM_CTRL_RegAddr, APACC_TRNS_ADDR, DP_AP_Write, m_DRbytes, m_APACC_AdrsBuf);

            // switchSWDtoJTAG leaves the TAP in Test-Logic-Reset, so the
            // Test-Logic-Reset-to-Shift-IR path is used here instead of the Exit path.
            m_EepromLatch.Ctrl(17, m_TLRtoShiftIRbuf);
            regRcvr.Val = m_APACC_IRbuf;
            regRcvr.Len = (short)m_IRbytes;
            ShiftJtagIoData(m_IRbits, regRcvr, null, 1);

            m_EepromLatch.Ctrl(17, m_ExitXRtoShiftDRbuf);
            regRcvr.Val = m_APACC_AdrsBuf;
            regRcvr.Len = (short)m_DRbytes;
            ShiftJtagIoData(m_DRbits, regRcvr, null, 1);

            // Finishes with the Exit-to-Shift-DR TMS under control code 18, just before the posted
            // sequence with its gen_tcr_bit data scan is triggered.
            m_EepromLatch.Ctrl(18, m_ExitXRtoShiftDRbuf);
        }

        /// <summary>
        /// Run the buffered reset and test mode key sequence and check the acknowledge
        /// </summary>
        /// <returns>
        /// True if the device acknowledged within the timeout.
        /// </returns>
        bool resetProgramTestMode(double timeout)
        {
            JtagToIlb.LenVal queryRcvr = new JtagToIlb.LenVal();
            JtagToIlb.LenVal responseRcvr = new JtagToIlb.LenVal();
            bool ackOK;
            bool timedOut;

            try
            {
                // A fresh response buffer is used for each attempt; the query is the shared
                // zero-data read.
                responseRcvr.Len = (short)m_DRbytes;
                responseRcvr.Val = new byte[m_DRbytes];
                queryRcvr.Val = m_APACC_QueryBuf;
                queryRcvr.Len = (short)m_DRbytes;

                // The timer starts before the posted sequence is triggered; if the sequence
                // outlasts the timeout, the attempt fails even with a good acknowledge.
                Agilent.Physics.Timing.DelayTimer delay = new Agilent.Physics.Timing.DelayTimer(timeout);
                m_EepromLatch.Ctrl(40);
                timedOut = delay.DelayDone();

                // Shifting the read request returns the acknowledge of the last posted scan, the
                // key write.
                ShiftJtagIoData(m_DRbits, queryRcvr, responseRcvr, 1);
                ackOK = readAckResponseOK(m_DRbytes, responseRcvr.Val);
            }
            catch (Exception)
            {
                // Any exception from the interface counts as a failed attempt, which lets
                // testModeEntry retry.
                ackOK = false;
                timedOut = true;
            }

            // Success needs both a good acknowledge and completion within the timeout.
            return ackOK && !timedOut;
        }

        /// <summary>
        /// Encode TMS bits, most significant first; the first byte holds the number of TMS steps
        /// </summary>
        void encodeTMSbuffer(uint TMSvalue, int bytelen, byte[] bufPtr)
        {
            // Walks bytelen - 1 bits from bit bytelen - 2 down to bit 0, writing 0x03 for a 1 and
            // 0x01 for a 0, then stores the step count in byte 0. Example: 0b01100 with bytelen 6
            // gives 5, 0x01, 0x03, 0x03, 0x01, 0x01.
            int tmsCount = 0;
            for (uint tmsMask = 1u << (bytelen - 2); tmsMask != 0; tmsMask /= 2)
            {
                tmsCount++;
                if ((TMSvalue & tmsMask) != 0)
                {
                    bufPtr[tmsCount] = 0x03;
                }
                else
                {
                    bufPtr[tmsCount] = 0x01;
                }
            }
            bufPtr[0] = (byte)tmsCount;
        }

        /// <summary>
        /// Encode the instruction for the target device and BYPASS for all other devices in the chain
        /// </summary>
        void encodeIRbuffer(int cmd, int byteLen, byte[] bufPtr)
        {
            // Fills from the last byte backwards with two 4-bit instructions per byte, even
            // devices in the low nibble and odd devices in the high nibble. Downstream BYPASS
            // codes come first, then the command, then upstream BYPASS. With one device on each
            // side and APACC 0xB, byte 1 = 0xBF and byte 0 = 0x0F.
            int numDevices = m_DownstreamDevices + m_UpstreamDevices + 1;
            int downstreamLeft = m_DownstreamDevices;
            int upstreamLeft = m_UpstreamDevices;
            bool cmdPending = true;
            int byteIdx;

            for (int byteVal = 0; byteVal < byteLen; byteVal++)
            {
                bufPtr[byteVal] = 0x00;
            }

            byteIdx = byteLen - 1;
            for (int device = 0; device < numDevices; device++)
            {
                byte irVal = 0;
                if (downstreamLeft > 0)
                {
                    irVal = PSoC3_BYPASScmd;
                    downstreamLeft--;
                }
                else if (cmdPending)
                {
                    irVal = (byte)cmd;
                    cmdPending = false;
                }
                else if (upstreamLeft > 0)
                {
                    irVal = PSoC3_BYPASScmd;
                    upstreamLeft--;
                }

                if ((device % 2) == 0)
                {
                    bufPtr[byteIdx] = irVal;
                }
                else
                {
                    bufPtr[byteIdx] |= (byte)(irVal << 4);
                    byteIdx--;
                }
            }
        }

        /// <summary>
        /// Encode a DPACC/APACC scan: read/write bit, register select and 32 data bits
        /// </summary>
        void encodeDPAPaccess(uint dataVal, uint regSlct, uint rw, int byteLen, byte[] bufPtr)
        {
            // Places bits from bit m_DownstreamDevices of the last byte upward, moving to the
            // previous byte after bit 7: read/write bit, two select bits, then data bits 0-31.
            // With two downstream devices, one upstream and 5 bytes: read/write is at byte 4 bit
            // 2, select at bits 3-4, data bits 0-2 at bits 5-7, and data bit 31 at byte 0 bit 4.
            int byteIdx;
            int bitPos;

            // The zero fill also sets every bypass bit, including the upstream bit at byte 0 bit 5
            // in the example, to 0.
            for (int byteVal = 0; byteVal < byteLen; byteVal++)
            {
                bufPtr[byteVal] = 0x00;
            }

            byteIdx = byteLen - 1;
            bitPos = m_DownstreamDevices;
            while (bitPos > 7)
            {
                bitPos -= 8;
                byteIdx--;
            }

            // rw is expected to be 0 or 1; a larger value would set bits that belong to the
            // register select.
            bufPtr[byteIdx] = (byte)(rw << bitPos++);

            for (int bit = 0; bit < DP_AP_RegisterSelectShift; bit++)
            {
                if (bitPos > 7)
                {
                    bitPos -= 8;
                    byteIdx--;
                }
                bufPtr[byteIdx] |= (byte)(((regSlct >> bit) & 1) << bitPos);
                bitPos++;
            }

            for (int bit = 0; bit < DP_AP_DataShift; bit++)
            {
                if (bitPos > 7)
                {
                    bitPos -= 8;
                    byteIdx--;
                }
                bufPtr[byteIdx] |= (byte)(((dataVal >> bit) & 1) << bitPos);
                bitPos++;
            }
        }

        /// <summary>
        /// Write the key bytes and the command to SPC_CPU_DATA
        /// </summary>
        void writeSPC_CPU_DATAcmd(uint opcode)
        {
            // Three writes to SPC_CPU_DATA: KeyByte1, (KeyByte2 + opcode) & 0xFF, then the opcode.
            // ReadBytesOpCode 4 sends 0xB6, 0xD7, 0x04, and GetChecksumOpCode 0xC sends 0xB6,
            // 0xDF, 0x0C. The caller writes the parameters afterwards.
            encodeDPAPaccess(KeyByte1, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
            encodeDPAPaccess((KeyByte2 + opcode) & OpCodeCmdMask, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
            encodeDPAPaccess(opcode, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);
        }

        /// <summary>
        /// Check the acknowledge bits of a DPACC/APACC scan
        /// </summary>
        bool readAckResponseOK(int byteLen, byte[] bufPtr)
        {
            //The acknowledge fits in the last byte
            if (5 >= m_DownstreamDevices)
            {
                // With at most five downstream devices, the three acknowledge bits (positions
                // m_DownstreamDevices to + 2) lie inside the last byte; five devices use bits 5-7.
                return AckOK == (AckMask & (bufPtr[byteLen - 1] >> m_DownstreamDevices));
            }

            // Otherwise the bits are gathered one at a time across bytes; six downstream devices
            // take bits 6 and 7 of the last byte and bit 0 of the byte before.
            int byteIdx = byteLen - 1;
            byte ackVal = 0;
            int bitPos = m_DownstreamDevices;
            for (int bit = 0; bit < AckBits; bit++)
            {
                while (bitPos > 7)
                {
                    byteIdx--;
                    bitPos -= 8;
                }
                ackVal |= (byte)(((bufPtr[byteIdx] >> bitPos) & 1) << bit);
                bitPos++;
            }
            return AckOK == (AckMask & ackVal);
        }

        void writeAPACCAdrsData(byte[] adrsBufr, byte[] dataBufr)
        {
            JtagToIlb.LenVal regRcvr = new JtagToIlb.LenVal();

            // Two full DR scans, address then data, each after the Exit-to-Shift-DR TMS. Callers
            // that write several bytes to one register resend the same address scan each time.
            m_EepromLatch.Ctrl(17, m_ExitXRtoShiftDRbuf);
            regRcvr.Val = adrsBufr;
            regRcvr.Len = (short)m_DRbytes;
            ShiftJtagIoData(m_DRbits, regRcvr, null, 1);

            m_EepromLatch.Ctrl(17, m_ExitXRtoShiftDRbuf);
            regRcvr.Val = dataBufr;
            regRcvr.Len = (short)m_DRbytes;
            ShiftJtagIoData(m_DRbits, regRcvr, null, 1);
        }

        /// <summary>
        /// Read the data byte returned by the previous APACC access
        /// </summary>
        byte readAPACCbyte()
        {
            JtagToIlb.LenVal queryRcvr = new JtagToIlb.LenVal();
            JtagToIlb.LenVal responseRcvr = new JtagToIlb.LenVal();
            byte dataByte = 0;

            // Uses m_ExitXRtoRTItoShiftDRbuf for the TMS, unlike the write helpers, which use
            // m_ExitXRtoShiftDRbuf.
            m_EepromLatch.Ctrl(17, m_ExitXRtoRTItoShiftDRbuf);
            queryRcvr.Val = m_APACC_QueryBuf;
            queryRcvr.Len = (short)m_DRbytes;
            // The response lands in m_DPAPACC_DataBuf, replacing its previous encoding; callers
            // re-encode it before their next write.
            responseRcvr.Val = m_DPAPACC_DataBuf;
            responseRcvr.Len = (short)m_DRbytes;
            ShiftJtagIoData(m_DRbits, queryRcvr, responseRcvr, 1);

            //The data bits follow the acknowledge bits
            int byteIdx = m_DRbytes - 1;
            // Data follows the 3 acknowledge bits, and only the low 8 data bits are taken. With
            // two downstream devices, data bits 0-2 are bits 5-7 of the last byte and data bits
            // 3-7 are bits 0-4 of the byte before.
            int bitPos = m_DownstreamDevices + AckBits;
            for (int bit = 0; bit < 8; bit++)
            {
                while (bitPos > 7)
                {
                    byteIdx--;
                    bitPos -= 8;
                }
                dataByte |= (byte)(((m_DPAPACC_DataBuf[byteIdx] >> bitPos) & 1) << bit);
                bitPos++;
            }
            return dataByte;
        }

        /// This function reads the SPC status register until it reports the desired state or the timeout expires.
        bool pollSPC_SR(byte doneStatus, double timeout)
        {
            JtagToIlb.LenVal regRcvr = new JtagToIlb.LenVal();
            byte status;

            // Sets the transfer address to SPC_SR, then discards one read, because a read returns
            // the result of the previous access.
            m_EepromLatch.Ctrl(17, m_ExitXRtoShiftDRbuf);
            regRcvr.Val = m_APACC_SPCSRadrsBuf;
            regRcvr.Len = (short)m_DRbytes;
            ShiftJtagIoData(m_DRbits, regRcvr, null, 1);
            readAPACCbyte();

            // At least one status read happens after the timer starts. The loop ends on an exact
            // match or when the timer expires, and the last status read decides the result.
            Agilent.Physics.Timing.DelayTimer delay = new Agilent.Physics.Timing.DelayTimer(timeout);
            do
            {
                status = readAPACCbyte();
            } while ((status != doneStatus) && !delay.DelayDone());

            return status == doneStatus;
        }

        byte readSPC_CPU_DATA()
        {
            JtagToIlb.LenVal regRcvr = new JtagToIlb.LenVal();

            // Same pattern as pollSPC_SR: address scan, one discarded read, then the value. The
            // transfer address stays at SPC_CPU_DATA, so callers read further result bytes with
            // readAPACCbyte.
            m_EepromLatch.Ctrl(17, m_ExitXRtoShiftDRbuf);
            regRcvr.Val = m_APACC_SPCDATAadrsBuf;
            regRcvr.Len = (short)m_DRbytes;
            ShiftJtagIoData(m_DRbits, regRcvr, null, 1);
            readAPACCbyte();

            return readAPACCbyte();
        }

        void readFlashData(uint memAdrs, int numBytes, byte[] data)
        {
            // Read-bytes parameters are a zero byte, address bits 16-23, 8-15 and 0-7, then the
            // count minus one. For example, 0x00800040 with 32 bytes sends 0x00, 0x80, 0x00, 0x40,
            // 0x1F.
            writeSPC_CPU_DATAcmd(ReadBytesOpCode);

            encodeDPAPaccess(0, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            encodeDPAPaccess((memAdrs >> 16) & OpCodeCmdMask, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            encodeDPAPaccess((memAdrs >> 8) & OpCodeCmdMask, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            encodeDPAPaccess(memAdrs & OpCodeCmdMask, APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            encodeDPAPaccess((uint)(numBytes - 1), APACC_DATA_RW, DP_AP_Write, m_DRbytes, m_DPAPACC_DataBuf);
            writeAPACCAdrsData(m_APACC_SPCDATAadrsBuf, m_DPAPACC_DataBuf);

            if (!pollSPC_SR(SPC_DataReady, SPC_SR_Timeout))
            {
                throw new Exception("PSoC3 Flash data read operation failure");
            }

            data[0] = readSPC_CPU_DATA();
            // data must hold at least numBytes bytes; the first byte comes through
            // readSPC_CPU_DATA and the rest through readAPACCbyte.
            for (int byteVal = 1; byteVal < numBytes; byteVal++)
            {
                data[byteVal] = readAPACCbyte();
            }
        }

        /// <summary>
        /// Parse the Intel Hex file into a sorted collection of data records
        /// </summary>
        void processHexFile(string srcHexFile)
        {
            StreamReader hexReader;
            string hexLine;
            // After the loop, fileAdrs holds the key of the last data record and byteCount holds
            // the count of the last line read.
            uint fileAdrs = NullFileAdrs;
            uint recordAdrs;
            uint extndAdrs = 0;
            uint lineCount = 0;
            int lineIdx;
            int parseErr = NoError;
            ushort byteCount = 0;
            byte chksum;
            bool eofFound = false;

            // Earlier records are dropped first, so a failed parse leaves nothing from a previous
            // file.
            clearHexFileData();
            try
            {
                // Both m_InStream and the reader are closed in the finally below; an open failure
                // is rethrown with the path as its message and the original exception as inner
                // exception.
                m_InStream = new FileStream(srcHexFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                hexReader = new StreamReader(srcHexFile);
            }
            catch (Exception ex)
            {
                throw new Exception(srcHexFile, ex);
            }

            try
            {
                // Reading stops at the end-of-file record, and any lines after it are ignored.
                while (!eofFound && (hexReader.Peek() >= 0))
                {
                    lineCount++;
                    // ToUpper lets decodeByteVal accept lowercase hex digits. An empty line throws
                    // at the first-character check.
                    hexLine = hexReader.ReadLine().ToUpper();
                    lineIdx = 0;
                    // Every byte after the colon, the checksum included, is added to chksum, and a
                    // valid line sums to 0 modulo 256. For :0300300002337A1E the bytes before the
                    // checksum sum to 0xE2, and 0xE2 + 0x1E = 0x100 leaves 0.
                    chksum = 0;

                    if (':' != hexLine[lineIdx++])
                    {
                        parseErr = IllFormedLine;
                        break;
                    }
                    byteCount = decodeByteVal(hexLine, ref lineIdx, ref chksum);
                    recordAdrs = decodeByteVal(hexLine, ref lineIdx, ref chksum);
                    // The record address is big-endian: the first pair is the high byte.
                    recordAdrs <<= 8;
                    recordAdrs |= decodeByteVal(hexLine, ref lineIdx, ref chksum);
                    int recordType = decodeByteVal(hexLine, ref lineIdx, ref chksum);

                    switch (recordType)
                    {
                        case DataRcrd:
                            // Data records with a zero byte count are rejected.
                            if (byteCount == 0)
                            {
                                parseErr = IllFormedLine;
                            }
                            else
                            {
                                // Each record gets its own list, which m_AdrsData then keeps.
                                m_DataRcrd = new List<byte>(byteCount);
                                for (int byteVal = 0; byteVal < byteCount; byteVal++)
                                {
                                    m_DataRcrd.Add(decodeByteVal(hexLine, ref lineIdx, ref chksum));
                                }
                                //record checksum
                                decodeByteVal(hexLine, ref lineIdx, ref chksum);
                                //Record addresses are stored one above the file address
                                fileAdrs = (extndAdrs << 16) | (recordAdrs + 1);
                                // The key is the 32-bit address plus one; extended 0x9050 with
                                // record address 0x0002 gives 0x90500003. SortedList.Add throws on
                                // a second record at the same address, ending the parse with that
                                // exception instead of the line-numbered one.
                                m_AdrsData.Add(fileAdrs, m_DataRcrd);
                            }
                            break;
                        case EofRcrd:
                            // For the end-of-file record only the checksum byte is read, and its
                            // count and address must both be zero.
                            decodeByteVal(hexLine, ref lineIdx, ref chksum);
                            eofFound = true;
                            if ((byteCount != 0) || (recordAdrs != 0))
                            {
                                parseErr = IllFormedLine;
                            }
                            break;
                        case ExtndAdrsRcrd:
                            // The two data bytes become the upper 16 bits of every later data
                            // record's address.
                            extndAdrs = decodeByteVal(hexLine, ref lineIdx, ref chksum);
                            extndAdrs <<= 8;
                            extndAdrs |= decodeByteVal(hexLine, ref lineIdx, ref chksum);
                            decodeByteVal(hexLine, ref lineIdx, ref chksum);
                            if ((2 != byteCount) && (recordAdrs != 0))
                            {
                                parseErr = IllFormedLine;
                            }
                            break;
                        default:
                            parseErr = IllFormedLine;
                            break;
                    }

                    if (parseErr != NoError)
                    {
                        break;
                    }
                    // The checksum is checked only after the record type has passed.
                    if (chksum != 0)
                    {
                        parseErr = ChecksumFailed;
                        break;
                    }
                    // Characters left after the checksum, trailing spaces included, fail the line.
                    if (hexLine.Length != lineIdx)
                    {
                        parseErr = IllFormedLine;
                        break;
                    }
                }

                // A file that runs out without an end-of-file record is an error even when every
                // line parsed.
                if (!eofFound && (parseErr == NoError))
                {
                    parseErr = NoEof;
                }

                if (parseErr == NoError)
                {
                    // With at least one data record, the cache bounds point at the last one.
                    // Because the end-of-file line's count is zero, the maximum ends one below the
                    // minimum, an empty range, so the first getHexFileData lookup goes to
                    // cacheHexFileData.
                    m_MinCacheAdrs = fileAdrs;
                    m_MaxCacheAdrs = fileAdrs + byteCount - 1u;
                    return;
                }

                m_MinCacheAdrs = m_MaxCacheAdrs = 0;
                // The message gives the number of the line where parsing stopped.
                throw new Exception(string.Format("Error at line {0} in {1}", lineCount.ToString(), srcHexFile));
            }
            finally
            {
                hexReader.Close();
                m_InStream.Close();
            }
        }

        /// <summary>
        /// Decode two hex characters into a byte and add it to the line checksum
        /// </summary>
        byte decodeByteVal(string str, ref int indx, ref byte chksum)
        {
            // Reads two characters, high nibble first, and advances indx by two. A character
            // outside 0-9 and A-F throws, and a line that ends early throws on the index. The byte
            // is added to chksum with 8-bit wraparound.
            byte byteVal = 0;
            for (int nibble = 0; nibble < 2; nibble++)
            {
                byteVal <<= 4;
                char hexChar = str[indx++];
                if ((hexChar >= '0') && (hexChar <= '9'))
                {
                    byteVal |= (byte)(hexChar - '0');
                }
                else if ((hexChar >= 'A') && (hexChar <= 'F'))
                {
                    byteVal |= (byte)(hexChar - 'A' + 10);
                }
                else
                {
                    throw new Exception();
                }
            }
            chksum = (byte)(chksum + byteVal);
            return byteVal;
        }

        void clearHexFileData()
        {
            // Sets each stored list reference to null before clearing the map itself.
            IList<uint> keys = m_AdrsData.Keys;
            for (int keyIdx = 0; keyIdx < keys.Count; keyIdx++)
            {
                m_AdrsData[keys[keyIdx]] = null;
            }
            m_AdrsData.Clear();
        }

        /// <summary>
        /// Copy data of the Hex file starting at the given file address
        /// </summary>
        /// <returns>
        /// False if the file holds no data for one of the addresses.
        /// </returns>
        bool getHexFileData(uint fileAdrs, int numBytes, byte[] data)
        {
            // Copies the requested bytes one at a time and recaches whenever the key leaves
            // [m_MinCacheAdrs, m_MaxCacheAdrs]. A request may therefore span adjacent records but
            // not a gap; on a gap it returns false with data only partly filled.
            bool dataFound = true;

            //Record addresses are stored one above the file address
            fileAdrs++;
            for (int byteVal = 0; byteVal < numBytes; byteVal++)
            {
                if ((m_MinCacheAdrs > fileAdrs) || (m_MaxCacheAdrs < fileAdrs))
                {
                    if (!cacheHexFileData(fileAdrs))
                    {
                        dataFound = false;
                        break;
                    }
                }
                // Index within the cached record: for a record keyed 0x11 and file address 0x14,
                // the key is 0x15 and the index is 4.
                data[byteVal] = m_DataRcrd[(int)(fileAdrs - m_MinCacheAdrs)];
                fileAdrs++;
            }
            return dataFound;
        }

        /// <summary>
        /// Make the data record holding the given address the cached record
        /// </summary>
        bool cacheHexFileData(uint fileAdrs)
        {
            bool recordFound = false;

            // Fast path: the key is the start of a record.
            if (m_AdrsData.TryGetValue(fileAdrs, out m_DataRcrd))
            {
                m_MinCacheAdrs = fileAdrs;
                m_MaxCacheAdrs = fileAdrs + (uint)m_DataRcrd.Count - 1;
                recordFound = true;
            }
            else
            {
                //Search the record with the highest start address below fileAdrs
                IList<uint> keys = m_AdrsData.Keys;
                // Binary search for the largest key not above fileAdrs: each key at or below it
                // updates nearestDist when closer and moves the search right, and keys above it
                // move it left. nearestIdx stays at Count when no key qualifies.
                int nearestIdx = keys.Count;
                uint nearestDist = uint.MaxValue;
                int lowIdx = 0;
                int highIdx = m_AdrsData.Count - 1;
                while (lowIdx <= highIdx)
                {
                    int midIdx = (lowIdx + highIdx) / 2;
                    if (fileAdrs < keys[midIdx])
                    {
                        highIdx = midIdx - 1;
                    }
                    else
                    {
                        if ((fileAdrs - keys[midIdx]) < nearestDist)
                        {
                            nearestDist = fileAdrs - keys[midIdx];
                            nearestIdx = midIdx;
                        }
                        lowIdx = midIdx + 1;
                    }
                }

                if (nearestIdx < m_AdrsData.Count)
                {
                    int recordLen = m_AdrsData[keys[nearestIdx]].Count;
                    // The candidate must still cover the address. With 16-byte records keyed 0x01
                    // and 0x11, a lookup of 0x15 finds 0x11, and since 0x11 + 16 = 0x21 > 0x15 it
                    // caches 0x11-0x20. A lookup of 0x30 finds 0x11, but 0x21 is not above 0x30,
                    // so it fails. The long casts keep the sum from wrapping.
                    if ((long)keys[nearestIdx] + recordLen > (long)fileAdrs)
                    {
                        m_DataRcrd = m_AdrsData[keys[nearestIdx]];
                        m_MinCacheAdrs = keys[nearestIdx];
                        m_MaxCacheAdrs = m_MinCacheAdrs + (uint)recordLen - 1;
                        recordFound = true;
                    }
                }

                if (!recordFound)
                {
                    // After a miss the cache is emptied, so the next lookup searches again.
                    m_DataRcrd = null;
                    m_MinCacheAdrs = 0;
                    m_MaxCacheAdrs = 0;
                }
            }
            return recordFound;
        }

        uint reOrderIntBytes(uint src)
        {
            // Reverses the four bytes; for example, 0x11223344 becomes 0x44332211.
            return ((src & 0x000000FF) << 24) | ((src & 0x0000FF00) << 8)
                 | ((src & 0x00FF0000) >> 8) | ((src & 0xFF000000) >> 24);
        }
        
        #endregion Private Methods
#region Constructors
        //////////////////////////////////////////////////////////////////
        // Constructor
        //////////////////////////////////////////////////////////////////

        public PSoC3HexJtagParser(EepromLatch trgtDevice): base(trgtDevice)
        {
            // Only the fixed-size images are allocated here. Scan buffers whose size depends on
            // the chain wait for setupIoBuffers, which needs the chain counts that PsocJtagProgram
            // sets.
            m_MinCacheAdrs = 0;
            m_MaxCacheAdrs = 0;
            m_ResetBuf = new byte[InterfaceResetByteLen];
            m_TAPtoTLRbuf = new byte[TAPtoTLRbyteLen];
            m_SWDtoJTAGbuf = new byte[SWDtoJTAGByteLen];
            m_TLRtoShiftIRbuf = new byte[TLRtoShiftIRbyteLen];
            m_ExitXRtoShiftDRbuf = new byte[ExitXRtoShiftDRbyteLen];
            m_ExitXRtoRTItoShiftDRbuf = new byte[ExitXRtoRTItoShiftDRbyteLen];
            m_ExitXRtoShiftIRbuf = new byte[ExitXRtoShiftIRbyteLen];

            m_AdrsData = new SortedList<uint, List<byte>>();
        }
        /// <summary>
        /// Clears the record map once: m_ResetBuf serves as the flag and is set to null, so the
        /// body runs a single time.
        /// </summary>
        ~PSoC3HexJtagParser()
        {
            if (m_ResetBuf != null)
            {
                clearHexFileData();
                m_ResetBuf = null;
            }
        }
#endregion Constructors
#region Public Properties and Methods
        //////////////////////////////////////////////////////////////////
        // Public methods
        //////////////////////////////////////////////////////////////////
        /// <summary>
        /// This method programs a PSoC 3 target device.
        /// </summary>
        /// <param name="srcHexFile">
        /// The file that contains the Hex data to be programmed into the target.
        /// </param>
        /// <param name="numChainDevices">
        /// The number of devices in the JTAG chain.  The JTAG interface allows more than one device to be connected.
        /// </param>
        /// <param name="deviceChainPosition">
        /// The position of the PSoC 3 device in the JTAG chain.
        /// </param>
        /// <returns>
        /// An integer return value.
        /// </returns>
        public int PsocJtagProgram(string srcHexFile, int numChainDevices,
                                   int deviceChainPosition)
        {
            //Process Hex file into structure
            processHexFile(srcHexFile);

            //Set Number of upstream and downstream devices
            m_UpstreamDevices = deviceChainPosition - 1;
            // The counts come from the 1-based position: three devices with the target second give
            // one upstream and one downstream device, and position 1 of 3 gives none upstream and
            // two downstream.
            m_DownstreamDevices = numChainDevices - deviceChainPosition;
            // processHexFile runs before this try, so a bad file throws without the closing
            // control call. Inside, the order matters: setupIoBuffers needs the chain counts,
            // compareFileToDeviceIdCode sets m_FlashRows, and programDeviceConfigNVL sets
            // m_BytesPerRow for programFlash and the protection row.
            try
            {
                //Setup DPAPACCbuffers for assigned number of devices
                setupIoBuffers();
                //Put the PSoC device into programming test mode
                if (!testModeEntry())
                {
                    throw new Exception("PSoC3 JTAG Test Mode Entry error");
                }

                configureTargetDevice();                                    //End of setup 

                compareFileToDeviceIdCode();                                //Start of device programming operations

                eraseAllFlash();

                programDeviceConfigNVL();

                programFlash();

                verifyFlash();

                programWriteOnceNVL();

                programFlashProtect();

                verifyFlashProtect();

                validateChecksum();
            }
            finally
            {
                // The closing control call runs whether programming succeeded or threw.
                m_EepromLatch.Ctrl(41);
            }
            // Failures surface only as exceptions, so reaching this line always returns 0.
            return 0;
        }


    }
#endregion Public Properties and Methods
}
