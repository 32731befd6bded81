using System;
using Agilent.Physics;


namespace HADS.SigAcq
{
    public class MemoryController : LogicalMeasHW
    {
        // Public Constants
        public const ulong OneMegaByte = 0X100000; //1024*1024
        public const ulong BytesPerNumber = 8; // Real (8bytes) Numbers only
        public const ulong NumberOfChannels = 2;

        // Constants for the memory configuration calculations
        private ulong m_SdRamSizeInMegaBytes;  // private local copy of the size
        private double m_MaxSamplesAllowedByMemory;
        private const UInt32 SpdBytes = 64;
        private const UInt32 SpdChecksumByte = 63;
        private const int SpdCheckLength = 63;
        private const UInt32 tRASByte = 30;
        private const UInt32 tRASMax = 18;
        private const UInt32 tRASMin = 4;
        private const UInt32 tRCDByte = 29;
        private const UInt32 tRCDMax = 6;
        private const UInt32 tRCDMin = 2;
        private const UInt32 tRRDByte = 28;
        private const UInt32 tRRDMax = 4;
        private const UInt32 tRRDMin = 2;
        private const UInt32 tRPByte = 27;
        private const UInt32 tRPMax = 6;
        private const UInt32 tRPMin = 1;
        private const UInt32 tRCByte = 41;
        private const UInt32 tRCAuxByte = 40;
        private const UInt32 tRCMax = 24;
        private const UInt32 tRCMin = 5;
        protected const UInt32 tRFCByte = 42;
        private const UInt32 tRFCAuxByte = 40;
        private const UInt32 tRFCMax = 63;
        private const UInt32 tRFCMin = 6;
        private const UInt32 tRTPByte = 38;
        private const UInt32 tRTPMax = 3;
        private const UInt32 tRTPMin = 2;
        private const UInt32 CASLatencyByte = 18;
        private const UInt32 CASLatencyMax = 5;
        private const UInt32 CASLatencyMin = 2;
        private const UInt32 tWRByte = 36;
        private const UInt32 tWRMax = 6;
        private const UInt32 tWRMin = 2;
        private const UInt32 tWTRByte = 37;
        private const UInt32 tWTRMax = 3;
        private const UInt32 tWTRMin = 2;
        private const UInt32 ColBitsByte = 4;
        private const UInt32 ColBitsMax = 7;
        private const UInt32 ColBitsMin = 3;
        private const UInt32 BankBitsByte = 17;
        private const UInt32 BankBitsMax = 1;
        private const UInt32 BankBitsMin = 0;
        private const UInt32 RowBitsByte = 3;
        private const UInt32 RowBitsMax = 5;
        private const UInt32 RowBitsMin = 2;
        private const UInt32 RegDimmByte = 21;
        private const UInt32 RegDimmMax = 1;
        private const UInt32 RegDimmMin = 0;
        private const UInt32 RefPeriodByte = 12;
        private const UInt32 RefPeriodMax = 65535;
        private const UInt32 RefPeriodMin = 10;
        private const UInt32 RTTByte = 22;
        private const UInt32 RTTMax = 3;
        private const UInt32 RTTMin = 0;
        private const UInt32 NumberOfRanksByte = 5;
        private const UInt32 NumberOfRanksMax = 7;
        private const UInt32 NumberOfRanksMin = 0;
        private const UInt32 RankDensityByte = 31;
        private const UInt32 RankDensityMax = 128;
        private const UInt32 RankDensityMin = 1;

        private const UInt32 tMRDSpec = 2;
        private const UInt32 tXSNRSpec = 15;
        private const UInt32 CASLatSpec = 4;
        private const UInt32 AddLatSpec = 0;
        private const UInt32 tFAWSpec = 7;
        private const UInt32 DriveStrengthCode = 0;
        private const UInt32 QOFFEnable = 0;
        private const UInt32 AutoRefreshEnable = 1;
        private const UInt32 BurstLenCode = 1;
        private const UInt32 BurstTypeCode = 0;
        private const UInt32 RedundantDQSEnable = 0;
        private const UInt32 DifferentialDQSEnable = 0;
        private const UInt32 RTTSpec = 2;
        private const UInt32 ResetDelaySpec = 25000;
        private const UInt32 ReadToWriteSpec = 1;
        private const UInt32 ReadToReadSpec = 0;
        private const UInt32 WriteToWriteSpec = 0;
        private const UInt32 VTTEnableSpec = 1;

        // Public Latch variables for this channel
        public EepromLatch mel_SpdTable;
        public Latch ml_MemCtrl_tRAS;
        public Latch ml_MemCtrl_tRCD;
        public Latch ml_MemCtrl_tRRD;
        public Latch ml_MemCtrl_tRP;
        public Latch ml_MemCtrl_tRC;
        public Latch ml_MemCtrl_tRFC;
        public Latch ml_MemCtrl_tRTP;
        public Latch ml_MemCtrl_tMRD;
        public Latch ml_MemCtrl_tXSNR;
        public Latch ml_MemCtrl_CASlat;
        public Latch ml_MemCtrl_tWR;
        public Latch ml_MemCtrl_tWTR;
        public Latch ml_MemCtrl_AddLat;
        public Latch ml_MemCtrl_tFAW;
        public Latch ml_MemCtrl_ColBits;
        public Latch ml_MemCtrl_BankBits;
        public Latch ml_MemCtrl_RowBits;
        public Latch ml_MemCtrl_RegDIMM;
        public Latch ml_MemCtrl_DriveSt;
        public Latch ml_MemCtrl_QOff;
        public Latch ml_MemCtrl_RefPeriod;
        public Latch ml_MemCtrl_AutoRefEn;
        public Latch ml_MemCtrl_BurstLen;
        public Latch ml_MemCtrl_BurstType;
        public Latch ml_MemCtrl_RedundantDQSEn;
        public Latch ml_MemCtrl_DiffDQSEn;
        public Latch ml_MemCtrl_RTT;
        public Latch ml_MemCtrl_ResetDelay;
        public Latch ml_MemCtrl_ReadToWrite;
        public Latch ml_MemCtrl_ReadToRead;
        public Latch ml_MemCtrl_WriteToWrite;
        public Latch ml_MemCtrl_VTTEnable;
        public Latch ml_MemCtrl_Init;
        public Latch ml_MemCtrl_SetupEnable;

        // constructor
        public MemoryController()
        {
            // Clear local copies first -- will be overwritte during setup
            m_SdRamSizeInMegaBytes = 0;                
        }

        public ulong AvailableMemoryInMegaBytes
        {
            get { return m_SdRamSizeInMegaBytes; }
        }

        public double MaxSamplesAllowedByMemory
        {
            get { return m_MaxSamplesAllowedByMemory; }
        }

        // Virtual Getters (with defaults, can be overriden in subclass)
        protected virtual double ClockFreqInGHz
        {
            get { return c_ClockFreqInGHz; }
        }
        private const double c_ClockFreqInGHz = 0.125;


        // re-declare the binding call (since none was inherrited)
        public override void Bind(HardwareManager hwMgr)
        {
            if (mel_SpdTable != null)
            {
                mel_SpdTable.Bind(hwMgr);
            }
            ml_MemCtrl_tRAS.Bind(hwMgr);
            ml_MemCtrl_tRCD.Bind(hwMgr);
            ml_MemCtrl_tRRD.Bind(hwMgr);
            ml_MemCtrl_tRP.Bind(hwMgr);
            ml_MemCtrl_tRC.Bind(hwMgr);
            ml_MemCtrl_tRFC.Bind(hwMgr);
            ml_MemCtrl_tRTP.Bind(hwMgr);
            ml_MemCtrl_tMRD.Bind(hwMgr);
            ml_MemCtrl_tXSNR.Bind(hwMgr);
            ml_MemCtrl_CASlat.Bind(hwMgr);
            ml_MemCtrl_tWR.Bind(hwMgr);
            ml_MemCtrl_tWTR.Bind(hwMgr);
            ml_MemCtrl_AddLat.Bind(hwMgr);
            ml_MemCtrl_tFAW.Bind(hwMgr);
            ml_MemCtrl_ColBits.Bind(hwMgr);
            ml_MemCtrl_BankBits.Bind(hwMgr);
            ml_MemCtrl_RowBits.Bind(hwMgr);
            ml_MemCtrl_RegDIMM.Bind(hwMgr);
            ml_MemCtrl_DriveSt.Bind(hwMgr);
            ml_MemCtrl_QOff.Bind(hwMgr);
            ml_MemCtrl_RefPeriod.Bind(hwMgr);
            ml_MemCtrl_AutoRefEn.Bind(hwMgr);
            ml_MemCtrl_BurstLen.Bind(hwMgr);
            ml_MemCtrl_BurstType.Bind(hwMgr);
            ml_MemCtrl_RedundantDQSEn.Bind(hwMgr);
            if (ml_MemCtrl_DiffDQSEn != null)
            {
                ml_MemCtrl_DiffDQSEn.Bind(hwMgr);
            }
            ml_MemCtrl_RTT.Bind(hwMgr);
            ml_MemCtrl_ResetDelay.Bind(hwMgr);
            ml_MemCtrl_ReadToWrite.Bind(hwMgr);
            ml_MemCtrl_ReadToRead.Bind(hwMgr);
            ml_MemCtrl_WriteToWrite.Bind(hwMgr);
            if (ml_MemCtrl_VTTEnable != null)
            {
                ml_MemCtrl_VTTEnable.Bind(hwMgr);
            }
            ml_MemCtrl_Init.Bind(hwMgr);
            ml_MemCtrl_SetupEnable.Bind(hwMgr);
        }



        public virtual void SetupMemoryController()
        {
            // Check the SPD for the signatures first -- if all of the signatures
            //  are zero, then there is no valid SPD and the setting is 
            //  assumed to be for a 256 MByte SDRAM
            //        
            // Assumes the following  SPD Locations are valid
            //     Byte 0     : SPD bytes used
            //     Byte 1     : SPD revision
            //     Byte 2     : Memory type       -- must be 7 for DDR2
            //     Byte 3     : Row address bits
            //     Byte 4     : Column address bits
            //     Byte 5     : Number of ranks
            //     Byte 9     : Min SPD bus cycle
            //     Byte 12    : Refresh information
            //     Byte 14    : Data width
            //     Byte 15    : Data Width     -- must be 0 to match 72 bit bus
            //     Byte 16    : Voltage level  -- must be 1 for std SSTL 1.8V
            //     Byte 17    : Number of Banks  
            //     Byte 18    : Supported CAS Latencies
            //     Byte 21    : Module attributes
            //     Byte 22    : Device attributes
            //     Byte 23    : Min Cycle time at max CAS
            //     Byte 25    : Min Cycle time at max CAS  -1
            //     Byte 27    : Min Cycle time at max CAS  -2
            //     Byte 30    : tRAS in ns
            //     Byte 31    : (2 Ranks MSNibble/1 Rank LSNibble) 8x Logical Bank Density in MB
            //     Byte 36    : tWR WRITE recovery time in ns
            //     Byte 37    : tWTR WRITE to READ command delay in ns
            //     Byte 38    : tRTP READ to PRECHARGE command in ns
            //     Byte 41    : tRC Row Cycle Time in ns
            //     Byte 42    : tRFC Refresh Cycle Time in ns
            //
            byte[] spdData = new byte[SpdBytes]; // local copy of the SPD data

            // Reads SpdBytes (64) bytes into spdData, so every byte index used below has to stay
            // under 64.
            ReadSpdData(SpdBytes, spdData);

            // A blank SPD, meaning the checksum, CAS latency and bank bytes are all zero, is taken
            // to be a 256 MB module. The timing latches are skipped, but
            // MaxSamplesAllowedByMemory is still computed from the default size.
            if ((spdData[SpdChecksumByte] == 0) && (spdData[CASLatencyByte] == 0) && (spdData[BankBitsByte] == 0))
            {
                // set our size to the default 256MB size
                m_SdRamSizeInMegaBytes = 256;
            }
            else
            {

                // Checksum the SPD first
                if (spdData[SpdChecksumByte] != ComputeSpdChecksum(spdData, SpdCheckLength))
                {
                    // Any checksum mismatch aborts setup before a single latch has been written.
                    throw new Exception("SPD EPROM Checksum error");
                }

                // Validate SPD content now anything set to zero is not checked and uses
                // internal settings.  Validation ranges and latches specified are in the 
                // TOP Level Specification under the SD RAM Initialization Section
                // Start loading SPD Derived settings/validation checks
                Set_tMRD(spdData);
                Set_tXSNR(spdData);
                Set_CASlat(spdData);
                Set_ADDLat(spdData);
                Set_tFAW(spdData);
                Set_DriveSt(spdData);
                Set_QOff(spdData);
                Set_AutoRefEn(spdData);
                Set_BurstLen(spdData);
                Set_BurstType(spdData);
                Set_RedundantDQSEn(spdData);
                Set_RTT(spdData);
                Set_ResetDelay(spdData);
                Set_ReadToWrite(spdData);
                Set_ReadToRead(spdData);
                Set_WriteToWrite(spdData);
                Set_VTTEnable(spdData);


                // Check more complicated SPD Dependencies
                //  tRAS - Minimum acive to precharge time.  Interpret in clock cycles
                Set_tRAS(spdData[tRASByte]);

                //  tRCD - Minimum acitve to read write command
                Set_tRCD(spdData[tRCDByte]);

                //  tRRD - Minimum  Activation Interval
                Set_tRRD(spdData[tRRDByte]);

                //  tRP 
                Set_tRP(spdData[tRPByte]);

                //  tRC 
                Set_tRC(spdData[tRCByte], spdData[tRCAuxByte]);

                //  tRFC 
                Set_tRFC(spdData[tRFCByte], spdData[tRFCAuxByte]);

                //  tRTP
                Set_tRTP(spdData[tRTPByte]);

                //  tWR
                Set_tWR(spdData[tWRByte]);

                //  tWTR
                Set_tWTR(spdData[tWTRByte]);

                //  ColBits
                Set_ColBits(spdData[ColBitsByte]);

                //  BankBits
                Set_BankBits(spdData[BankBitsByte]);

                //  RowBits
                Set_RowBits(spdData[RowBitsByte]);

                //  RegDim
                Set_RegDimm(spdData[RegDimmByte]);

                //  Refresh Period
                Set_RefPeriod(spdData[RefPeriodByte]);

                //  Memory Ranks and density
                Set_MemorySize(spdData[NumberOfRanksByte], spdData[RankDensityByte]);

            }

            // Calculate the max number of 8 byte samples that can be transferred
            //  at one time with this memory controller setting...
            //     Total Bytes/Channel = 16 Bytes/Sample
            m_MaxSamplesAllowedByMemory = (AvailableMemoryInMegaBytes / (2*BytesPerNumber)) * OneMegaByte;

        } // End of SetupMemoryController


        // This function initialises the memory controller after been setup.
        public virtual void InitMemCtrl()
        {
            // Setup is enabled first, then Init is pulsed high and back low. The controller sees
            // one init edge.
            ml_MemCtrl_SetupEnable.Set(1);
            ml_MemCtrl_Init.Set(1);
            ml_MemCtrl_Init.Set(0);
        }


        /// <summary>
        /// Overridable so a subclass can supply SPD bytes without the EEPROM latch. The base
        /// version requires mel_SpdTable to be bound, even though Bind tolerates it being null.
        /// </summary>
        protected virtual void ReadSpdData(UInt32 len, byte[] bytes)
        {
            mel_SpdTable.Get((int)len, bytes, 0);
        }


        /// <summary>
        /// This method returns a value which is within a given range.  If the given 
        /// value is greater than the upper value of the given range, the return value
        /// is the upper value of the given range.  If the given value is smaller than 
        /// the lower value of the given range, the return value is the lower given value.
        /// </summary>
        /// <param name="val">Actual value of interest</param>
        /// <param name="min">Minimum allowed value</param>
        /// <param name="max">Maximum allowed value</param>
        /// <returns>Value within the given range</returns>
        /// 
        protected UInt32 LimitValue(UInt32 val, UInt32 min, UInt32 max)
        {
            UInt32 value = val;

            if (value > max)
            {
                value = max;
            }
            else if (value < min)
            {
                value = min;
            }
            return value;
        }

        protected virtual void Set_tMRD(byte[] spdData)
        {
            ml_MemCtrl_tMRD.Set(tMRDSpec);
        }

        protected virtual void Set_tXSNR(byte[] spdData)
        {
            ml_MemCtrl_tXSNR.Set(tXSNRSpec);
        }

        protected virtual void Set_CASlat(byte[] spdData)
        {
            ml_MemCtrl_CASlat.Set(CASLatSpec);
        }

        protected virtual void Set_ADDLat(byte[] spdData)
        {
            ml_MemCtrl_AddLat.Set(AddLatSpec);
        }

        protected virtual void Set_tFAW(byte[] spdData)
        {
            ml_MemCtrl_tFAW.Set(tFAWSpec);
        }

        protected virtual void Set_DriveSt(byte[] spdData)
        {
            ml_MemCtrl_DriveSt.Set(DriveStrengthCode);
        }

        protected virtual void Set_QOff(byte[] spdData)
        {
            ml_MemCtrl_QOff.Set(QOFFEnable);
        }

        protected virtual void Set_AutoRefEn(byte[] spdData)
        {
            ml_MemCtrl_AutoRefEn.Set(AutoRefreshEnable);
        }

        protected virtual void Set_BurstLen(byte[] spdData)
        {
            ml_MemCtrl_BurstLen.Set(BurstLenCode);
        }

        protected virtual void Set_BurstType(byte[] spdData)
        {
            ml_MemCtrl_BurstType.Set(BurstTypeCode);
        }

        protected virtual void Set_RedundantDQSEn(byte[] spdData)
        {
            ml_MemCtrl_RedundantDQSEn.Set(RedundantDQSEnable);
        }

        protected virtual void Set_RTT(byte[] spdData)
        {
            ml_MemCtrl_RTT.Set(RTTSpec);
        }

        protected virtual void Set_ResetDelay(byte[] spdData)
        {
            ml_MemCtrl_ResetDelay.Set(ResetDelaySpec);
        }

        protected virtual void Set_ReadToWrite(byte[] spdData)
        {
            ml_MemCtrl_ReadToWrite.Set(ReadToWriteSpec);
        }

        protected virtual void Set_WriteToWrite(byte[] spdData)
        {
            ml_MemCtrl_WriteToWrite.Set(WriteToWriteSpec);
        }

        protected virtual void Set_ReadToRead(byte[] spdData)
        {
            ml_MemCtrl_ReadToRead.Set(ReadToReadSpec);
        }

        protected virtual void Set_VTTEnable(byte[] spdData)
        {
            ml_MemCtrl_VTTEnable.Set(VTTEnableSpec);
        }

        protected virtual void Set_RefPeriod(byte val)
        {
            UInt32 refPeriod = 0;
            // The 0x7F mask drops bit 7 of the refresh byte, so only the low seven bits select the
            // period. Codes 6 and above throw.
            switch (val & ClearLastBitMask)
            {
                case 0:
                    refPeriod = 1954;
                    break;
                case 1:
                    refPeriod = 489;
                    break;
                case 2:
                    refPeriod = 977;
                    break;
                case 3:
                    refPeriod = 3907;
                    break;
                case 4:
                    refPeriod = 7813;
                    break;
                case 5:
                    refPeriod = 15625;
                    break;
                default:
                    throw new Exception("SPD Specifies unsupported Reference Period");
            }
            ml_MemCtrl_RefPeriod.Set(refPeriod);
        }

        private void Set_tRAS(byte val)
        {
            // Converts whole nanoseconds to clocks and rounds up. At 0.125 GHz, 45 ns becomes
            // ceil(5.625) = 6 clocks.
            UInt32 temp = ChangeNanoSecsToClocks(val);
            temp = LimitValue(temp, tRASMin, tRASMax);
            ml_MemCtrl_tRAS.Set(temp);
        }

        private void Set_tRCD(byte val)
        {
            // Bits 7..2 hold whole nanoseconds and bits 1..0 hold quarters. For example, 0x3C is
            // 15.0 ns, which becomes ceil(1.875) = 2 clocks.
            UInt32 temp = DecodeQuarters(val);
            temp = LimitValue(temp, tRCDMin, tRCDMax);
            ml_MemCtrl_tRCD.Set(temp);
        }

        private void Set_tRRD(byte val)
        {
            UInt32 temp = DecodeQuarters(val);
            temp = LimitValue(temp, tRRDMin, tRRDMax);
            ml_MemCtrl_tRRD.Set(temp);
        }

        private void Set_tRP(byte val)
        {
            UInt32 temp = DecodeQuarters(val);
            temp = LimitValue(temp, tRPMin, tRPMax);
            ml_MemCtrl_tRP.Set(temp);
        }

        private void Set_tRC(byte val, byte valAux)
        {
            // The high nibble of the shared byte adds a fractional-ns extension to tRC. For
            // example, 55 ns with nibble 3 gives 55.5 ns * 0.125 = ceil(6.9375) = 7 clocks.
            UInt32 temp = (UInt32)Math.Ceiling((val + ExtensionValuesInNanoSecs((byte)(valAux >> 4))) * ClockFreqInGHz);
            temp = LimitValue(temp, tRCMin, tRCMax);
            ml_MemCtrl_tRC.Set(temp);
        }

        private void Set_tRFC(byte val, byte valAux)
        {
            // Bits 3..1 of the low nibble feed the extension table, and bit 0 adds 256 ns. A
            // shifted code above 5 (6 or 7) is not in the table and adds 0.
            UInt32 temp = (UInt32)Math.Ceiling((val + ExtensionValuesInNanoSecs((byte)((valAux & LoNibbleMask) >> 1)) + (256 * (valAux & 1))) * ClockFreqInGHz);
            temp = LimitValue(temp, tRFCMin, tRFCMax);
            ml_MemCtrl_tRFC.Set(temp);
        }

        private void Set_tRTP(byte val)
        {
            UInt32 temp = DecodeQuarters(val);
            temp = LimitValue(temp, tRTPMin, tRTPMax);
            ml_MemCtrl_tRTP.Set(temp);
        }

        /// <summary>
        /// Set_CASLatency is not called from SetupMemoryController, which uses the fixed
        /// CASLatSpec. The lowest set bit wins, and with none of bits 2 to 5 set the latch gets 0.
        /// </summary>
        private void Set_CASLatency(byte val)
        {
            int temp = 0;

            if ((val & 0x04) != 0) //CL3
            {
                temp = 2;
            }
            else if ((val & 0x08) != 0) //CL4
            {
                temp = 3;
            }
            else if ((val & 0x10) != 0) //CL5
            {
                temp = 4;
            }
            else if ((val & 0x20) != 0) //CL6
            {
                temp = 5;
            }

            ml_MemCtrl_CASlat.Set(temp);
        }

        private void Set_tWR(byte val)
        {
            UInt32 temp = DecodeQuarters(val);

            temp = LimitValue(temp, tWRMin, tWRMax);
            ml_MemCtrl_tWR.Set(temp);
        }

        private void Set_tWTR(byte val)
        {
            UInt32 temp = DecodeQuarters(val);

            temp = LimitValue(temp, tWTRMin, tWTRMax);

            ml_MemCtrl_tWTR.Set(temp);
        }

        private void Set_ColBits(byte val)
        {
            // A non-zero high nibble must equal the low nibble, otherwise the module reports two
            // column widths.
            if ((val & 0xF0) != 0)
            {
                if ((val & 0xF) != ((val & 0xF0) >> 4))
                {
                    throw new Exception("SPD Specifies multiple DIMM column widths");
                }
            }

            UInt32 temp;
            // Maps 8 to 12 column address bits onto the codes 3 to 7.
            switch (val & 0xF)
            {
                case 8:
                    temp = 3;
                    break;
                case 9:
                    temp = 4;
                    break;
                case 10:
                    temp = 5;
                    break;
                case 11:
                    temp = 6;
                    break;
                case 12:
                    temp = 7;
                    break;
                default:
                    throw new Exception("SPD Specifies unsupported DIMM column width");
            }
            ml_MemCtrl_ColBits.Set(temp);
        }

        private void Set_BankBits(byte val)
        {
            UInt32 temp;

            // Only 4 or 8 banks are accepted, coded as 0 or 1.
            switch (val)
            {
                case 4:
                    temp = 0;
                    break;
                case 8:
                    temp = 1;
                    break;
                default:
                    throw new Exception("SPD Specifies unsupported number of bank bits");
            }
            ml_MemCtrl_BankBits.Set(temp);
        }

        private void Set_RowBits(byte val)
        {
            if ((val & 0xF0) != 0)
            {
                if ((val & 0xF) != ((val & 0xF0) >> 4))
                {
                    throw new Exception("SPD Specifies multiple DIMM row addresses");
                }
            }

            UInt32 temp;
            // Maps 13 to 15 row address bits onto the codes 2 to 4.
            switch (val & 0xF)
            {
                case 13:
                    temp = 2;
                    break;
                case 14:
                    temp = 3;
                    break;
                case 15:
                    temp = 4;
                    break;
                default:
                    throw new Exception("SPD Specifies unsupported DIMM row addresses");
            }
            ml_MemCtrl_RowBits.Set(temp);
        }

        private void Set_RegDimm(byte val)
        {
            if (val != 0)
            {
                ml_MemCtrl_RegDIMM.Set(1);
            }
            else
            {
                ml_MemCtrl_RegDIMM.Set(0);
            }
        }

        private void Set_MemorySize(byte numberOfRanks, byte rankDensity)
        {
            ulong temp = 0;

            // Density byte values 1 to 16 become GB amounts in MB, and 32 to 128 become 128 to 512
            // MB. Any other value, including a byte with several bits set, throws.
            switch (rankDensity)
            {
                case 1:
                    temp = 1 * 1024;
                    break;
                case 2:
                    temp = 2 * 1024;
                    break;
                case 4:
                    temp = 4 * 1024;
                    break;
                case 8:
                    temp = 8 * 1024;
                    break;
                case 16:
                    temp = 16 * 1024;
                    break;
                case 32:
                    temp = 128;
                    break;
                case 64:
                    temp = 256;
                    break;
                case 128:
                    temp = 512;
                    break;
                default:
                    throw new Exception("SPD specifies unsupported DIMM sizes");
            }
            // The low three bits store the rank count minus one. For example, byte 1 with density
            // 128 gives 2 * 512 = 1024 MB.
            m_SdRamSizeInMegaBytes = (UInt32)((numberOfRanks & 0x7) + 1) * temp;
        }

        private UInt32 ChangeNanoSecsToClocks(byte val)
        {
            return (UInt32)Math.Ceiling(val * ClockFreqInGHz);
        }

        private UInt32 DecodeQuarters(byte val)
        {
            return (UInt32)Math.Ceiling((((val >> 2) + (UInt32)(val & 3) * 0.25) * ClockFreqInGHz));
        }

        private double ExtensionValuesInNanoSecs(byte val)
        {
            double value = 0;
            // Codes without a case return 0 ns.
            switch (val)
            {
                case 0:
                    value = 0;
                    break;
                case 1:
                    value = 0.25;
                    break;
                case 2:
                    value = 0.33;
                    break;
                case 3:
                    value = 0.5;
                    break;
                case 4:
                    value = 0.66;
                    break;
                case 5:
                    value = 0.75;
                    break;
            }
            return value;
        }

        // constants for MemoryController class
        private const UInt32 QuarterShift = 2;
        private const UInt32 QuarterMask = 3;
        private const UInt32 HiNibbleShift = 4;
        private const UInt32 LoNibbleMask = 0x0F;
        private const UInt32 FirstBitMask = 1;
        private const UInt32 ClearLastBitMask = 0x7F;
        private const UInt32 FirstThreeBitsMask = 7;
    }
} // namespace HADS.SigAcq
