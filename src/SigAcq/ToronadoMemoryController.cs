using System;
using System.Linq;

using Agilent.Physics;

namespace HADS.SigAcq
{
    /// <summary>
    /// Reads the memory module's SPD EEPROM, converts its timing and geometry into controller latch
    /// values in 90 MHz clocks, and caches the module size.
    /// </summary>
    public class ToronadoMemoryController : LogicalMeasHW
    {
		// Define all the specification constants from standard tables
		private const int TMRD_SPEC = 2;			// SDRAM mode register configuration is 2 clocks
		private const int BURST_LEN_CODE = 2;		// Value for a burst length that is 4 clocks
		private const int DRIVE_ST_CODE = 0;		// Value for normal drive strength
		private const int TWR_SPEC = 2;				// SDRAM write recovery time is 2 clocks
		private const int TWTR_SPEC = 1;			// SDRAM write to read turn around is 1 clock
		private const int RESET_DELAY_SPEC = 18000;	// 200us = 18000 * 11.1ns for 90MHz clock
		private const int TREFC_PERIOD_SPEC = 1406;	// 15.625us = 1406 * 11.1ns for 90MHz clock

		private const int SPD_BYTES = 64;

		// Define all the constants based on physical layout rules of the SPD in the SDRAM
		private const int SPD_CHECKSUM_BYTE = 63;
		private const int SPD_CHECK_LENGTH = 63;

		private const int TRAS_BYTE = 30;			// Offset of TRAS field in Micron DDR SPD
		private const int TRAS_MAX = 10;			// Maximum value specified by SSTL_2
		private const int TRAS_MIN = 1;				// Minimum value specified by SSTL_2

		private const int TRCD_BYTE = 29;			// Offset of TRCD field in Micron DDR SPD
		private const int TRCD_MAX = 5;				// Maximum value specified by SCTL_2
		private const int TRCD_MIN = 2;				// Minimum value specified by SCTL_2

		private const int TRRD_BYTE = 28;			// Offset of TRRD field in Micron DDR SPD
		private const int TRRD_MAX = 3;				// Maximum value specified by SCTL_2
		private const int TRRD_MIN = 2;				// Minimum value specified by SCTL_2

		private const int TRP_BYTE = 27;			// Offset of TRP field in Micron DDR SPD
		private const int TRP_MAX = 4;				// Maximum value specified by SSTL_2
		private const int TRP_MIN = 1;				// Minimum value specified by SSTL_2

		private const int TRC_BYTE = 41;			// Offset of TRC field in Micron DDR SPD
		private const int TRC_MAX = 12;				// Maximum value specified by SSTL_2
		private const int TRC_MIN = 3;				// Minimum value specified by SCTL_2

		private const int TRFC_BYTE = 42;			// Offset of TRFC field in Micron DDR SPD
		private const int TRFC_MAX = 24;			// Maximum value specified by SSTL_2
		private const int TRFC_MIN = 2;				// Minimum value specified by SSTL_2

		private const int NCAS_LATENCY_BYTE = 18;	// Offset of NCAS_LATENCY field in Micron DDR SPD

		private const int COL_BITS_BYTE = 4;		// Offset of COLUMN_BITS field in Micron DDR SPD
		private const int ROW_BITS_BYTE = 3;		// Offset of ROW_SPEC field in Micron DDR SPD
		private const int LO_NIBBLE_MASK = 0x0F;
		private const int HI_NIBBLE_SHIFT = 4;

		private const int ATTRIBUTES_BYTE = 21;		// Offset of MODULE_ATTRIBUTES field in Micron DDR SPD
		private const int ATTRIBUTES_DEFAULT_VALUE = 32;
		private const int REGISTERED_BUFFERED_MASK = 0x03; // Mask to check for either buffered address paths or registered clocks/commands/addresses

		private const int BANK_COUNT_BYTE = 5;		// Offset of the NO_BANKS field in Micron DDR SPD
		private const int BANK_DENSITY_BYTE = 31;	// Offset of the BANK_DENSITY field in Micron DDR SPD

		// Constants for converting SPD clocks to time
		private const int TEN_MHZ_CLOCK_FREQ = 9;	// 10MHz / 90MHz
		private const int TEN_MHZ_TO_GHZ_DIVISOR = 100;
		private const int QUARTER_SHIFT = 2;
		private const int QUARTER_MASK = 0x03;
		private const int QUARTER_TIMES_TEN = 25;

		// Define all the physical latch member objects
		public EepromLatch mel_SpdTable;

		public Latch ml_MemCtrl_tRAS;
		public Latch ml_MemCtrl_tRCD;
		public Latch ml_MemCtrl_tRRD;
		public Latch ml_MemCtrl_tRP;
		public Latch ml_MemCtrl_tRC;
		public Latch ml_MemCtrl_tRFC;
		public Latch ml_MemCtrl_tMRD;
		public Latch ml_MemCtrl_CASlat;
		public Latch ml_MemCtrl_CASlat2;
		public Latch ml_MemCtrl_BurstLen;
		public Latch ml_MemCtrl_DriveSt;
		public Latch ml_MemCtrl_tWR;
		public Latch ml_MemCtrl_tWTR;
		public Latch ml_MemCtrl_ColBits;
		public Latch ml_MemCtrl_RowBits;
		public Latch ml_MemCtrl_RegDIMM;
		public Latch ml_MemCtrl_ResetDelay;
		public Latch ml_MemCtrl_RefPeriod;
		public Latch ml_MemCtrl_Init;

		// Composite cached values
		private UInt32 m_SdRamSize;		// size in MB

		public ToronadoMemoryController()
		{
			m_SdRamSize = 0;			// assume cold boot, nothing latched.
		}

		public virtual UInt32 MinCaptureSamples { get { return 1; } }
		/// <summary>
		/// A 256 MB size gives 256 * 1,048,576 / 8 = 33,554,432 samples at 8 bytes each. UInt32
		/// arithmetic wraps at 4096 MB and above.
		/// </summary>
		public virtual UInt32 MaxCaptureSamples { get { return m_SdRamSize * 0x00100000 / 8; } }

		public UInt32 SDRAMSize { get { return m_SdRamSize; } }

		public override void Bind(HardwareManager hardwareManager)
		{
			mel_SpdTable.Bind(hardwareManager);

			ml_MemCtrl_tRAS.Bind(hardwareManager);
			ml_MemCtrl_tRCD.Bind(hardwareManager);
			ml_MemCtrl_tRRD.Bind(hardwareManager);
			ml_MemCtrl_tRP.Bind(hardwareManager);
			ml_MemCtrl_tRC.Bind(hardwareManager);
			ml_MemCtrl_tRFC.Bind(hardwareManager);
			ml_MemCtrl_tMRD.Bind(hardwareManager);
			ml_MemCtrl_CASlat.Bind(hardwareManager);
			ml_MemCtrl_CASlat2.Bind(hardwareManager);
			ml_MemCtrl_BurstLen.Bind(hardwareManager);
			ml_MemCtrl_DriveSt.Bind(hardwareManager);
			ml_MemCtrl_tWR.Bind(hardwareManager);
			ml_MemCtrl_tWTR.Bind(hardwareManager);
			ml_MemCtrl_ColBits.Bind(hardwareManager);
			ml_MemCtrl_RowBits.Bind(hardwareManager);
			ml_MemCtrl_RegDIMM.Bind(hardwareManager);
			ml_MemCtrl_ResetDelay.Bind(hardwareManager);
			ml_MemCtrl_RefPeriod.Bind(hardwareManager);
			ml_MemCtrl_Init.Bind(hardwareManager);
		}

		/// <summary>
		/// Any SPD field the controller cannot represent throws before InitMemCtrl runs, so the
		/// reset pulse is never issued on bad data.
		/// </summary>
		public void SetupMemoryController(double resetWaitInSecs)
		{
			byte[] spdBytes = new byte[SPD_BYTES];

			mel_SpdTable.Get(SPD_BYTES, spdBytes, 0);


			// if SPD is erased, spdBytes will be array of 0 -- 
			// Signifies a cold-boot state
			if (spdBytes[SPD_CHECKSUM_BYTE] == 0 &&
				spdBytes[NCAS_LATENCY_BYTE] == 0 &&
				spdBytes[BANK_COUNT_BYTE] == 0)
			{
				// This path leaves all timing latches untouched and skips the reset pulse.
				m_SdRamSize = 256;		// Assume minimum config support; all support need is for a few seconds of hw verification test.
				return;
			}

			// Fixed values are latched before the checksum test, so they are written even when the
			// checksum then throws.
			SetFixedMemoryValues();

			// Converter as exact as possible real-time SPD contents into physical latches
			Byte chksum = ComputeSpdChecksum(spdBytes, SPD_CHECK_LENGTH);
			// A checksum mismatch throws before any SPD-derived latch is written.
			if (spdBytes[SPD_CHECKSUM_BYTE] != chksum)
			{
				throw new System.Exception("ToronadoMemoryController.SetupMemoryController() - SPD EEPROM checksum error");
			}

			Set_tRAS(spdBytes[TRAS_BYTE]);
			Set_tRCD(spdBytes[TRCD_BYTE]);
			Set_tRRD(spdBytes[TRRD_BYTE]);
			Set_tRP(spdBytes[TRP_BYTE]);
			Set_tRC(spdBytes[TRC_BYTE]);
			Set_tRFC(spdBytes[TRFC_BYTE]);

			Set_nCASlatency(spdBytes[NCAS_LATENCY_BYTE]);

			Set_ColBits(spdBytes[COL_BITS_BYTE]);
			Set_RowBits(spdBytes[ROW_BITS_BYTE]);

			Set_RegisteredBuffered(spdBytes[ATTRIBUTES_BYTE]);

			Set_MemorySize(spdBytes[BANK_COUNT_BYTE], spdBytes[BANK_DENSITY_BYTE]);

			// The reset runs last, so the controller restarts with every latch already set.
			InitMemCtrl(resetWaitInSecs);
		}

		// Special routine to make sure latches need to toggle the reset signal
		private void InitMemCtrl(double resetWaitInSecs)
		{
			// Driving the line low first guarantees a rising edge even if it was left high.
			ml_MemCtrl_Init.Set(0);
			ml_MemCtrl_Init.Set(1);
			// Blocks the calling thread for the whole reset wait.
			Agilent.Physics.Timing.SystemTimer.Tarry(resetWaitInSecs);
			ml_MemCtrl_Init.Set(0);
		}

		private void SetFixedMemoryValues()
		{
			ml_MemCtrl_tMRD.Set(TMRD_SPEC);
			ml_MemCtrl_BurstLen.Set(BURST_LEN_CODE);
			ml_MemCtrl_DriveSt.Set(DRIVE_ST_CODE);
			ml_MemCtrl_tWR.Set(TWR_SPEC);
			ml_MemCtrl_tWTR.Set(TWTR_SPEC);
			ml_MemCtrl_ResetDelay.Set(RESET_DELAY_SPEC);
			ml_MemCtrl_RefPeriod.Set(TREFC_PERIOD_SPEC);
		}

		/// <summary>
		/// Translate SPD whole number field into a rounded up numclocks field
		/// </summary>
		/// <param name="val">Byte value of clock specification directly from SPD</param>
		/// <returns>number of 90MHz clocks needed for specification</returns>
		private UInt32 DecodeWhole(byte val)
		{
			// f = 1/(10 * val) GHz; f = 1000/(10*val) MHz == 100/val
			// roundup(t(ns) * f(100MHz))
			// roundup((val * 10)ns * 100/val)
			return (((UInt32)val * TEN_MHZ_CLOCK_FREQ + (TEN_MHZ_TO_GHZ_DIVISOR - 1)) / TEN_MHZ_TO_GHZ_DIVISOR);
		}

		/// <summary>
		/// Translate SPD *quarter* number field into a rounded up numclocks field
		/// </summary>
		/// <param name="val">Byte value of clock specification directly from SPD</param>
		/// <returns>number of 90MHz clocks needed for specification</returns>
		private UInt32 DecodeQuarters(byte val)
		{
			// f = 1/(10 * val) GHz; f = 1000/(10*val) MHz == 100/val
			// roundup(t(ns) * f(100MHz))
			// roundup((val[7:2] * 10)ns * 100/val[7:2]) * roundup(val[1:0] * 25 * 100/1000 ns)
			return (UInt32)(
				((
					((((long)val >> QUARTER_SHIFT) * TEN_MHZ_TO_GHZ_DIVISOR) + ((val & QUARTER_MASK) * QUARTER_TIMES_TEN))
					* (long)TEN_MHZ_CLOCK_FREQ)
				+ ((TEN_MHZ_TO_GHZ_DIVISOR * 100) - 1)
				) / (TEN_MHZ_TO_GHZ_DIVISOR * 100));
		}

		// Define all the SPD translation routines from memory bytes to cached or latch values

		/// <summary>
		/// Translate the tRAS field from the SPD
		/// </summary>
		/// <param name="val">The trAS byte from the SPD EEPROM</param>
		private void Set_tRAS(byte val)
		{
			UInt32 currentValue = DecodeWhole(val);

			// Clamps the value to the range the latch field accepts instead of rejecting the
			// module.
			if (currentValue > TRAS_MAX)
			{
				currentValue = TRAS_MAX;
			}
			else if (currentValue < TRAS_MIN)
			{
				currentValue = TRAS_MIN;
			}

			ml_MemCtrl_tRAS.Set(currentValue);
		}

		/// <summary>
		/// Translate the tRCD field from the SPD
		/// </summary>
		/// <param name="val">The tRCD byte from the SPD EEPROM</param>
		private void Set_tRCD(byte val)
		{
			UInt32 currentValue = DecodeQuarters(val);

			if (currentValue > TRCD_MAX)
			{
				currentValue = TRCD_MAX;
			}
			else if (currentValue < TRCD_MIN)
			{
				currentValue = TRCD_MIN;
			}

			ml_MemCtrl_tRCD.Set(currentValue);
		}

		/// <summary>
		/// Translate the tRRD field from the SPD
		/// </summary>
		/// <param name="val">The tRRD byte from the SPD EEPROM</param>
		private void Set_tRRD(byte val)
		{
			UInt32 currentValue = DecodeQuarters(val);

			if (currentValue > TRRD_MAX)
			{
				currentValue = TRRD_MAX;
			}
			else if (currentValue < TRRD_MIN)
			{
				currentValue = TRRD_MIN;
			}

			ml_MemCtrl_tRRD.Set(currentValue);
		}


		/// <summary>
		/// Translate the tRP field from the SPD
		/// </summary>
		/// <param name="val">The tRP byte from the SPD EEPROM</param>
		private void Set_tRP(byte val)
		{
			UInt32 currentValue = DecodeQuarters(val);

			if (currentValue > TRP_MAX)
			{
				currentValue = TRP_MAX;
			}
			else if (currentValue < TRP_MIN)
			{
				currentValue = TRP_MIN;
			}

			ml_MemCtrl_tRP.Set(currentValue);
		}


		/// <summary>
		/// Translate the tRC field from the SPD
		/// </summary>
		/// <param name="val">The tRC byte from the SPD EEPROM</param>
		private void Set_tRC(byte val)
		{
			UInt32 currentValue = DecodeWhole(val);

			if (currentValue > TRC_MAX)
			{
				currentValue = TRC_MAX;
			}
			else if (currentValue < TRC_MIN)
			{
				currentValue = TRC_MIN;
			}

			ml_MemCtrl_tRC.Set(currentValue);
		}


		/// <summary>
		/// Translate the tRFC field from the SPD
		/// </summary>
		/// <param name="val">The tRFC byte from the SPD EEPROM</param>
		private void Set_tRFC(byte val)
		{
			UInt32 currentValue = DecodeWhole(val);

			if (currentValue > TRFC_MAX)
			{
				currentValue = TRFC_MAX;
			}
			else if (currentValue < TRFC_MIN)
			{
				currentValue = TRFC_MIN;
			}

			ml_MemCtrl_tRFC.Set(currentValue);
		}


		/// <summary>
		/// Translate the nCASLATENCY field from the SPD
		/// </summary>
		/// <param name="val">The nCASLATENCY byte from the SPD EEPROM</param>
		private void Set_nCASlatency(byte val)
		{
			// For now, just support Micron-standard 2.5/2.0
			int numRatio = 5, denumRatio = 10;

			// 0x80 sets only bit 7, which the loop never examines, so no latency would be found.
			if (val == 0 || val == 0x80)
			{
				throw new System.Exception("ToronadoMemoryController.Set_nCASlatency() - SPD specifies undefined !CAS latency");
			}

			//walk through the bits mapping in bit order to the cas latencies in value order
			for (int bitnum = 0; bitnum < 7 /* match val[0:6] */; bitnum++)
			{
				numRatio += 5; // for val bits representing 1, 1.5, 2, 2.5, 3, ...

				if ((val & (1 << bitnum)) != 0)
				{
					break;
				}
			}

			// The integer part goes here, and CASlat2 flags an extra half clock.
			ml_MemCtrl_CASlat.Set(numRatio / denumRatio);

			// Round up, in this case
			if ((numRatio % denumRatio) != 0)
			{
				ml_MemCtrl_CASlat2.Set(1);
			}
			else
			{
				ml_MemCtrl_CASlat2.Set(0);
			}
		}

		/// <summary>
		/// Translate the COLUMN_BITS field from the SPD
		/// </summary>
		/// <param name="val">The val byte from the SPD EEPROM</param>
		private void Set_ColBits(byte val)
		{
			// When the high nibble is used, it must equal the low nibble, which means both banks
			// share one width.
			if ((val & ~LO_NIBBLE_MASK) != 0 && (val & LO_NIBBLE_MASK) != ((val >> HI_NIBBLE_SHIFT) & LO_NIBBLE_MASK))
			{
				throw new System.Exception("ToronadoMemoryController.Set_ColBits() - SPD Specifies multiple DIMM column widths");
			}

			UInt32 colSpec;

			// A width of 8 to 12 column bits maps to codes 3 to 7.
			switch (val & LO_NIBBLE_MASK)
			{
				case 8: colSpec = 3; break;
				case 9: colSpec = 4; break;
				case 10: colSpec = 5; break;
				case 11: colSpec = 6; break;
				case 12: colSpec = 7; break;
				default: throw new System.Exception("ToronadoMemoryController.Set_ColBits() - SPD specifies unsupported DIMM column width");
			}

			ml_MemCtrl_ColBits.Set(colSpec);
		}


		/// <summary>
		/// Translate the ROW_BITS field from the SPD
		/// </summary>
		/// <param name="val">The val byte from the SPD EEPROM</param>
		private void Set_RowBits(byte val)
		{
			if ((val & ~LO_NIBBLE_MASK) != 0 && (val & LO_NIBBLE_MASK) != ((val >> HI_NIBBLE_SHIFT) & LO_NIBBLE_MASK))
			{
				throw new System.Exception("ToronadoMemoryController.Set_RowBits() - SPD specifies multiple DIMM row addresses");
			}

			UInt32 rowSpec;

			// A count of 11 to 14 row bits maps to codes 0 to 3.
			switch (val & LO_NIBBLE_MASK)
			{
				case 11: rowSpec = 0; break;
				case 12: rowSpec = 1; break;
				case 13: rowSpec = 2; break;
				case 14: rowSpec = 3; break;
				default: throw new System.Exception("ToronadoMemoryController.Set_RowBits() - SPD specifies unsupported DIMM row addresses");
			}

			ml_MemCtrl_RowBits.Set(rowSpec);
		}


		/// <summary>
		/// Translate the MODULE_ATTRIBUTES field from the SPD
		/// </summary>
		/// <param name="val">The ATTRIBUTES byte from the SPD EEPROM</param>
		private void Set_RegisteredBuffered(byte val)
		{
			// Either of the two low attribute bits selects registered mode.
			if (((val & REGISTERED_BUFFERED_MASK) != 0))
			{
				ml_MemCtrl_RegDIMM.Set(1);
			}
			else
			{
				ml_MemCtrl_RegDIMM.Set(0);
			}
		}

		private void Set_MemorySize(byte bankByte, byte sizeByte)
		{
			UInt32 device_size = 0; /* MB */

			if (bankByte == 0)
			{
				throw new System.Exception("ToronadoMemoryController.Set_MemorySize() - SPD specifies undefined bank count");
			}

			// Only single-bit density values are accepted. Here 0x01 means 1024 MB, and 0x02 to
			// 0x80 double from 8 MB.
			switch (sizeByte)
			{
				case 0x1: device_size = 1024; break;

				/* Micron Brand */
				case 0x02: device_size = 8; break;
				case 0x04: device_size = 16; break;
				case 0x08: device_size = 32; break;
				case 0x10: device_size = 64; break;
				case 0x20: device_size = 128; break;
				case 0x40: device_size = 256; break;
				case 0x80: device_size = 512; break;

				default:
					throw new System.Exception("ToronadoMemoryController.Set_MemorySize() - SPD specifies asymmetric DIMM sizes");
			}

			/* member data */
			m_SdRamSize = device_size * (UInt32)bankByte;
		}
	}
}
