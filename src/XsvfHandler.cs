/*
 * Runs a binary XSVF programming file against a Xilinx configuration EEPROM by reading one command
 * byte at a time and driving the JTAG TAP through the latch inherited from JtagToIlb. XsvfExecute
 * resets the TAP and then calls XsvfRun repeatedly; each call reads an opcode and dispatches to an
 * XsvfDo handler, which consumes that command's operand bytes and updates the shared XsvfInfo
 * record. Shift handlers walk the TAP with XsvfGotoTapState and clock data through
 * ShiftJtagIoData. TMS bits are not sent one at a time: they build up as a pending run (TmsCode,
 * TmsCount), which XsvfCommand flushes before any shift, any wait or any change of TMS value.
 * Execution stops at XCOMPLETE or at the first error code, and XsvfCleanup then issues a final TMS
 * transition.
 */
using System;
using System.IO;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Xml.Serialization;

using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
	/// <summary>
	/// Each instance holds one open XSVF file and one XsvfInfo state record. The constructor opens
	/// the file and XsvfExecute reads it forward from the current position.
	/// </summary>
	public class XsvfHandler : JtagToIlb
	{
		#region Constants

		/// <summary>
		/// Upper bound on any shift, in bytes. Each LenVal buffer is allocated one byte larger, and
		/// XSIR, XSIR2 and XSDRSIZE reject longer lengths with XSVF_ERROR_DATAOVERFLOW.
		/// </summary>
		public const int XILINXCONFIGEEPROM_MAXBYTES = 7000;

		/// <summary>
		/// Error codes double as indexes into XSVF_ERROR_NAME. XSVF_ERROR_LAST is one past the last
		/// named code, and XsvfExecute maps any code at or above it to the Unknown entry.
		/// </summary>
		public const int XSVF_ERROR_NONE		= 0;
		public const int XSVF_ERROR_UNKNOWN		= 1;
		public const int XSVF_ERROR_TDOMISMATCH	= 2;
		public const int XSVF_ERROR_MAXRETRIES	= 3;
		public const int XSVF_ERROR_ILLEGALCMD	= 4;
		public const int XSVF_ERROR_ILLEGALSTATE	= 5;
		public const int XSVF_ERROR_DATAOVERFLOW	= 6;
		public const int XSVF_ERROR_IO_EXCEPTION	= 7;
		public const int XSVF_ERROR_LAST		= 8;

		public const int XSTATE_RESET	= 0;
		public const int XSTATE_RUNTEST	= 1;

		/// <summary>
		/// Operand values of XENDIR and XENDDR. XsvfDoXENDXR maps 0 to Run-Test/Idle and 1 to the
		/// matching pause state, and rejects any other value.
		/// </summary>
		public const int XENDXR_RUNTEST	= 0;
		public const int XENDXR_PAUSE	= 1;

		/// <summary>
		/// Opcodes as read from the file; each value also indexes XSVF_COMMAND_NAME. XSETSDRMASKS
		/// and XSDRINC have opcodes and names but no case in XsvfRun, so they end up as illegal
		/// commands.
		/// </summary>
		public const byte XCOMPLETE		= 0;
		public const byte XTDOMASK		= 1;
		public const byte XSIR			= 2;
		public const byte XSDR			= 3;
		public const byte XRUNTEST		= 4;
		public const byte XREPEAT		= 7;
		public const byte XSDRSIZE		= 8;
		public const byte XSDRTDO		= 9;
		public const byte XSETSDRMASKS	= 10;
		public const byte XSDRINC		= 11;
		public const byte XSDRB			= 12;
		public const byte XSDRC			= 13;
		public const byte XSDRE			= 14;
		public const byte XSDRTDOB		= 15;
		public const byte XSDRTDOC		= 16;
		public const byte XSDRTDOE		= 17;
		public const byte XSTATE		= 18;
		public const byte XENDIR		= 19;
		public const byte XENDDR		= 20;
		public const byte XSIR2			= 21;
		public const byte XCOMMENT		= 22;
		public const byte XWAIT			= 23;
		public const byte XLASTCMD		= 24;

		/// <summary>
		/// TAP states are numbered so that the DR side is 2 to 8 and the IR side is 9 to 15,
		/// mirrored step for step. XsvfShift relies on Exit1 being Shift plus one, and
		/// XsvfGotoTapState takes the IR branch for any target at or above XTAPSTATE_SELECTIR.
		/// </summary>
		public const byte XTAPSTATE_RESET		= 0;
		public const byte XTAPSTATE_RUNTEST		= 1;
		public const byte XTAPSTATE_SELECTDR	= 2;
		public const byte XTAPSTATE_CAPTUREDR	= 3;
		public const byte XTAPSTATE_SHIFTDR		= 4;
		public const byte XTAPSTATE_EXIT1DR		= 5;
		public const byte XTAPSTATE_PAUSEDR		= 6;
		public const byte XTAPSTATE_EXIT2DR		= 7;
		public const byte XTAPSTATE_UPDATEDR	= 8;
		/// <summary>
		/// Shares the value 9 with XTAPSTATE_SELECTIR, the first IR-side state.
		/// </summary>
		public const byte XTAPSTATE_IRSTATES	= 9;
		public const byte XTAPSTATE_SELECTIR	= 9;
		public const byte XTAPSTATE_CAPTUREIR	= 10;
		public const byte XTAPSTATE_SHIFTIR		= 11;
		public const byte XTAPSTATE_EXIT1IR		= 12;
		public const byte XTAPSTATE_PAUSEIR		= 13;
		public const byte XTAPSTATE_EXIT2IR		= 14;
		public const byte XTAPSTATE_UPDATEIR	= 15;

		#endregion Constants

		/// <summary>
		/// Holds all run state shared by the handlers and the TMS batching code. XsvfShiftOnly,
		/// XsvfCommand, XsvfTmsTransition and XsvfWaitTime reach it through this field rather than
		/// through a parameter.
		/// </summary>
		private XsvfInfo m_XsvfInfo;
		/// <summary>
		/// The file is read strictly forward, so every handler must consume exactly its own operand
		/// bytes for the next ReadByte in XsvfRun to land on an opcode.
		/// </summary>
		private BinaryReader m_Reader;

		/// <summary>
		/// Indexed by error codes 0 to 7, so it must stay in step with the XSVF_ERROR_ constants.
		/// </summary>
		private readonly string[] XSVF_ERROR_NAME = new string[]
		{
			"No error",
			"ERROR: Unknown",
			"ERROR: TDO mismatch",
			"ERROR: TDO mismatch and exceeded max retries",
			"ERROR: Unsupported XSVF command",
			"ERROR: Illegal state specification",
			"ERROR: Data overflows allocated XILINXCONFIGEEPROM_MAXBYTES buffer size",
			"ERROR: I/O Error"
		};

		/// <summary>
		/// Indexed by opcode, with 24 entries for opcodes 0 to 23. XsvfRun sends any opcode not
		/// below this length straight to XsvfDoIllegalCmd, so the table length sets the highest
		/// opcode that gets dispatched.
		/// </summary>
		private readonly string[] XSVF_COMMAND_NAME = new string[]
		{
			"XCOMPLETE",
			"XTDOMASK",
			"XSIR",
			"XSDR",
			"XRUNTEST",
			"Reserved5",
			"Reserved6",
			"XREPEAT",
			"XSDRSIZE",
			"XSDRTDO",
			"XSETSDRMASKS",
			"XSDRINC",
			"XSDRB",
			"XSDRC",
			"XSDRE",
			"XSDRTDOB",
			"XSDRTDOC",
			"XSDRTDOE",
			"XSTATE",
			"XENDIR",
			"XENDDR",
			"XSIR2",
			"XCOMMENT",
			"XWAIT"
		};

		/// <summary>
		/// Indexed by the XTAPSTATE_ values 0 to 15 for trace messages.
		/// </summary>
		private readonly string[] XSVF_TAP_STATE = new string[]
		{
			"RESET",
			"RUNTEST/IDLE",
			"DRSELECT",
			"DRCAPTURE",
			"DRSHIFT",
			"DREXIT1",
			"DRPAUSE",
			"DREXIT2",
			"DRUPDATE",
			"IRSELECT",
			"IRCAPTURE",
			"IRSHIFT",
			"IREXIT1",
			"IRPAUSE",
			"IREXIT2",
			"IRUPDATE"
		};
				
		#region Contructors

		public XsvfHandler (
			string sourceXsvfFile,
			EepromLatch targetDevice
			) : base(targetDevice)
		{
			m_XsvfInfo = new XsvfInfo();
			// Each buffer holds XILINXCONFIGEEPROM_MAXBYTES plus one bytes. XsvfReadVal writes
			// from index 0 and sets Len, so the length checks against the maximum keep reads
			// inside the buffer.
			m_XsvfInfo.Tdi.Val		= new byte[XILINXCONFIGEEPROM_MAXBYTES + 1];
			m_XsvfInfo.Tdi.Len		= 0;
			m_XsvfInfo.TdoExpected.Val	= new byte[XILINXCONFIGEEPROM_MAXBYTES + 1];
			m_XsvfInfo.TdoExpected.Len	= 0;
			m_XsvfInfo.TdoCaptured.Val	= new byte[XILINXCONFIGEEPROM_MAXBYTES + 1];
			m_XsvfInfo.TdoCaptured.Len	= 0;
			m_XsvfInfo.TdoMask.Val	= new byte[XILINXCONFIGEEPROM_MAXBYTES + 1];
			m_XsvfInfo.TdoMask.Len	= 0;
			// Opens the file read-only while allowing other readers. The reader and stream are
			// closed in the finalizer below.
			m_InStream = new FileStream (sourceXsvfFile, FileMode.Open, FileAccess.Read, FileShare.Read);
			m_Reader = new BinaryReader (m_InStream);
		}

		#endregion Contructors

		#region Deconstructors

		/// <summary>
		/// On finalization, closes the reader and stream and drops the four buffers. All of this is
		/// skipped when m_XsvfInfo is already null, and m_XsvfInfo is cleared last.
		/// </summary>
		~XsvfHandler ()
		{
			if (m_XsvfInfo != null)
			{
				// remove .NET stream object and cause use of the underlying source file to be closed
				m_Reader?.Close();
				m_InStream?.Close();
			
				// deallocate memory allocated from within the free store
				m_XsvfInfo.TdoMask.Val = null;
				m_XsvfInfo.TdoCaptured.Val = null;
				m_XsvfInfo.TdoExpected.Val = null;
				m_XsvfInfo.Tdi.Val = null;
				m_XsvfInfo = null;
			}
		}

		#endregion Deconstructors

		#region Xilinx XSVF to EEPROM Protected methods

		/// <summary>
		/// Execute XSVF file contents on Xilinx EEPROM
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		public int XsvfExecute ()
		{
			try
			{
				// Resets XsvfInfo and issues five TMS-high steps toward Test-Logic-Reset. Those
				// bits stay pending until the first later transition with a different code flushes
				// them.
				XsvfInitialize(m_XsvfInfo);
				// Each pass runs one command. XsvfRun rechecks the same two conditions, so the
				// loop ends on the first nonzero error code or on XCOMPLETE.
				while (XSVF_ERROR_NONE == m_XsvfInfo.ErrorCode && 0 == m_XsvfInfo.Complete)
				{
					XsvfRun(m_XsvfInfo);
				}
				if (XSVF_ERROR_NONE != m_XsvfInfo.ErrorCode)
				{
					// Codes outside the named range fall back to Unknown, which keeps the name
					// lookup inside the table.
					int err = m_XsvfInfo.ErrorCode < XSVF_ERROR_LAST ? m_XsvfInfo.ErrorCode : XSVF_ERROR_UNKNOWN;
					// CommandCount includes the failing opcode, so a failure on the third command
					// read reports 3.
					string msg = "XsvfHandler.XsvfExecute() - " + XSVF_ERROR_NAME[err] + " ERROR at or near XSVF command " +
						m_XsvfInfo.CommandCount.ToString() + ". See line " + m_XsvfInfo.CommandCount.ToString() +
						" in the XSVF ASCII file";
					PhysicsTrace.Trace(TraceEventType.Critical, msg);
					// This exception is caught by the catch below and thrown again with the
					// "Unhandled exception occurred" prefix, so callers see the XSVF error text
					// nested inside that message. The same catch wraps the end-of-stream exception
					// from BinaryReader.
					throw new Exception(msg);
				}
				else
				{
					PhysicsTrace.Trace(TraceEventType.Information, "XsvfHandler.XsvfExecute() - Successfully completed XSVF execution");
				}
			}
			catch (Exception ex)
			{
				throw new Exception("XsvfHandler.XsvfExecute() - Unhandled exception occurred: " + ex.Message);
			}
			finally
			{
				// Runs after success and after failure, so the final TMS transition is issued even
				// when execution threw. An exception raised here replaces any exception already
				// propagating.
				XsvfCleanup();
			}

			// Reached only when no error was recorded, because every error path throws, so the
			// value returned here is XSVF_ERROR_NONE.
			return m_XsvfInfo.ErrorCode;
		}

		/// <summary>
		/// Initalize members of the xsvfInfo structure to their default (initial) vales and reset the TAP
		/// </summary>
		/// <param name="xsvfInfo"></param>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfInitialize (XsvfInfo xsvfInfo)
		{
			// XsvfInfoInit always returns 0, so the TAP reset below always runs.
			xsvfInfo.ErrorCode = XsvfInfoInit(xsvfInfo);
			if (XSVF_ERROR_NONE == xsvfInfo.ErrorCode)
			{
				xsvfInfo.ErrorCode = XsvfGotoTapState(ref xsvfInfo.TapState, XTAPSTATE_RESET);
			}

			return xsvfInfo.ErrorCode;
		}

		/// <summary>
		/// Initalize members of the xsvfInfo structure to their default (initial) vales
		/// </summary>
		/// <param name="xsvfInfo"></param>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfInfoInit(XsvfInfo xsvfInfo)
		{
			int successIndicator = 0;

			Debug.Assert(null != xsvfInfo);

			// set the default initial values
			xsvfInfo.TmsCode		= 3;
			// TmsCode 3 with TmsCount 1 counts one TMS-high bit as already pending. The reset in
			// XsvfInitialize adds five more, so the first TMS-low transition afterwards flushes a
			// run of 6 through XsvfCommand.
			xsvfInfo.TmsCount		= 1;
			xsvfInfo.Complete		= 0;
			xsvfInfo.Command		= 0;
			xsvfInfo.CommandCount	= 0;
			xsvfInfo.ErrorCode		= XSVF_ERROR_NONE;
			xsvfInfo.MaxRepeat		= 0;
			xsvfInfo.TapState		= XTAPSTATE_RESET;		// initially Test-Logic-Reset
			xsvfInfo.EndIR			= XTAPSTATE_RUNTEST;
			xsvfInfo.EndDR			= XTAPSTATE_RUNTEST;
			xsvfInfo.ShiftLengthBits	= 0;
			xsvfInfo.ShiftLengthBytes	= 0;
			xsvfInfo.RunTestTime	= 0;

			return successIndicator;
		}

		/// <summary>
		/// Run the XSVF file contents on the source Xilinx EEPROM target ILB
		/// </summary>
		/// <param name="xsvfInfo"></param>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfRun (XsvfInfo xsvfInfo)
		{
			if (0 == xsvfInfo.ErrorCode && 0 == xsvfInfo.Complete)
			{
				// BinaryReader.ReadByte throws at end of stream, so a file without XCOMPLETE ends
				// in an exception rather than a clean stop.
				xsvfInfo.Command = m_Reader.ReadByte();
				++xsvfInfo.CommandCount;
				// Opcodes 24 and above never reach the switch. Among in-range opcodes, 5, 6, 10
				// and 11 fall to the default case.
				if (xsvfInfo.Command < (byte) XSVF_COMMAND_NAME.Length)
				{
					PhysicsTrace.Trace(TraceEventType.Information, "XsvfHandler.XsvfRun() - Executing command: " + XSVF_COMMAND_NAME[xsvfInfo.Command]);
					#region Switch
					switch (xsvfInfo.Command)
					{
						case XCOMPLETE:
							XsvfDoXCOMPLETE(xsvfInfo);
							break;
						case XTDOMASK:
							XsvfDoXTDOMASK(xsvfInfo);
							break;
						case XSIR:
							XsvfDoXSIR(xsvfInfo);
							break;
						case XSDR:
							XsvfDoXSDR(xsvfInfo);
							break;
						case XRUNTEST:
							XsvfDoXRUNTEST(xsvfInfo);
							break;
						case XREPEAT:
							XsvfDoXREPEAT(xsvfInfo);
							break;
						case XSDRSIZE:
							XsvfDoXSDRSIZE(xsvfInfo);
							break;
						case XSDRTDO:
							XsvfDoXSDRTDO(xsvfInfo);
							break;
						// The B, C and E variants share one handler, which reads Command again to
						// choose the end state.
						case XSDRB:
							XsvfDoXSDRBCE(xsvfInfo);
							break;
						case XSDRC:
							XsvfDoXSDRBCE(xsvfInfo);
							break;
						case XSDRE:
							XsvfDoXSDRBCE(xsvfInfo);
							break;
						// These share one handler, which reads Command again to choose the end
						// state.
						case XSDRTDOB:
							XsvfDoXSDRTDOBCE(xsvfInfo);
							break;
						case XSDRTDOC:
							XsvfDoXSDRTDOBCE(xsvfInfo);
							break;
						case XSDRTDOE:
							XsvfDoXSDRTDOBCE(xsvfInfo);
							break;
						case XSTATE:
							XsvfDoXSTATE(xsvfInfo);
							break;
						// XENDIR and XENDDR share one handler, which reads Command to decide which
						// end state to set.
						case XENDIR:
							XsvfDoXENDXR(xsvfInfo);
							break;
						case XENDDR:
							XsvfDoXENDXR(xsvfInfo);
							break;
						case XSIR2:
							XsvfDoXSIR2(xsvfInfo);
							break;
						case XCOMMENT:
							XsvfDoXCOMMENT(xsvfInfo);
							break;
						case XWAIT:
							XsvfDoXWAIT(xsvfInfo);
							break;
						default:
							XsvfDoIllegalCmd(xsvfInfo);
							break;
					}
					#endregion Switch
				}
				else
				{
					XsvfDoIllegalCmd(xsvfInfo);
				}
			}

			return xsvfInfo.ErrorCode;
		}

		/// <summary>
		/// Perform post-XSVF file EEPROM Xilinx processing cleanup activities
		/// </summary>
		private void XsvfCleanup ()
		{
			try
			{
				// The code 0 never matches TmsCode, which is only ever 1 or 3. So this first
				// flushes any pending run through XsvfCommand, then makes the separate latch write
				// in XsvfTmsTransition's zero branch.
				XsvfTmsTransition(0);
			}
			catch (Exception ex)
			{
				throw new Exception("XsvfHandler.XsvfCleanup() - Unhandled exception occurred: " + ex.Message);
			}
		}

		#endregion Xilinx XSVF to EEPROM Protected methods

		#region Xilinx XSVF to EEPROM Private methods

		#region XSVF Command Handling

		/// <summary>
		/// Perform handling of the XCOMPLETE (stop) XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXCOMPLETE (XsvfInfo xsvfInfo)
		{
			int successIndicator = 0;

			// The XsvfExecute loop and XsvfRun both stop dispatching once this is nonzero.
			xsvfInfo.Complete = 1;

			return successIndicator;
		}

		/// <summary>
		/// Perform handling of the XTDOMASK XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXTDOMASK (XsvfInfo xsvfInfo)
		{
			int successIndicator = 0;
			PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfDoXTDOMASK() - TDO Mask = " + xsvfInfo.TdoMask);
			// Reads ShiftLengthBytes bytes, so the mask length comes from the latest XSDRSIZE. The
			// mask is kept and used in later XSDR and XSDRTDO comparisons.
			XsvfReadVal(xsvfInfo.TdoMask, xsvfInfo.ShiftLengthBytes);

			return successIndicator;
		}

		/// <summary>
		/// Perform handling of the XSIR (scan IR chain) XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXSIR (XsvfInfo xsvfInfo)
		{
			int err = XSVF_ERROR_NONE;
			// The length is a single byte, so XSIR covers at most 255 bits, which is 32 bytes,
			// well under the buffer maximum.
			byte shiftLengthBits = m_Reader.ReadByte();
			short shiftLengthBytes = XsvfGetAsNumBytes(shiftLengthBits);
			PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfDoXSIR() - XSIR length = " + shiftLengthBits);
			if (shiftLengthBytes > XILINXCONFIGEEPROM_MAXBYTES)
			{
				err = XSVF_ERROR_DATAOVERFLOW;
			}
			else
			{
				XsvfReadVal(xsvfInfo.Tdi, shiftLengthBytes);
				// IR shifts pass no expected value or mask, so XsvfShift captures TDO but never
				// compares or retries, and it ends in EndIR.
				err= XsvfShift (ref xsvfInfo.TapState, XTAPSTATE_SHIFTIR, shiftLengthBits, xsvfInfo.Tdi, xsvfInfo.TdoCaptured, null, null, xsvfInfo.EndIR, xsvfInfo.RunTestTime, 0);
			}
			if (XSVF_ERROR_NONE != err)
			{
				xsvfInfo.ErrorCode = err;
			}

			return err;
		}

		/// <summary>
		/// Perform handling of the XSIR2 (scan IR chain) XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXSIR2 (XsvfInfo xsvfInfo)
		{
			int err = XSVF_ERROR_NONE;

			// The two length bytes are read into the TDI buffer and converted by GetLenValue. The
			// buffer is then overwritten with the shift data itself.
			XsvfReadVal(xsvfInfo.Tdi, 2);
			int shiftLengthBits = GetLenValue(xsvfInfo.Tdi);
			short shiftLengthBytes = XsvfGetAsNumBytes(shiftLengthBits);
			PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfDoXSIR() - XSIR2 length = " + shiftLengthBits.ToString());
			if (shiftLengthBytes > XILINXCONFIGEEPROM_MAXBYTES)
			{
				err = XSVF_ERROR_DATAOVERFLOW;
			}
			else
			{
				XsvfReadVal(xsvfInfo.Tdi, shiftLengthBytes);
				err = XsvfShift(ref xsvfInfo.TapState, XTAPSTATE_SHIFTIR, shiftLengthBits, xsvfInfo.Tdi, xsvfInfo.TdoCaptured, null, null, xsvfInfo.EndIR, xsvfInfo.RunTestTime, 0);
			}
			if (XSVF_ERROR_NONE != err)
			{
				xsvfInfo.ErrorCode = err;
			}

			return err;
		}

		/// <summary>
		/// Perform handling of the XSDR (scan DR chain) XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXSDR (XsvfInfo xsvfInfo)
		{
			// Uses the length from the last XSDRSIZE. It compares against whatever TdoExpected and
			// TdoMask still hold from earlier XSDRTDO and XTDOMASK commands, and retries up to
			// MaxRepeat times.
			XsvfReadVal(xsvfInfo.Tdi, xsvfInfo.ShiftLengthBytes);
			int err = XsvfShift(ref xsvfInfo.TapState, XTAPSTATE_SHIFTDR, xsvfInfo.ShiftLengthBits, xsvfInfo.Tdi, xsvfInfo.TdoCaptured, xsvfInfo.TdoExpected, xsvfInfo.TdoMask, xsvfInfo.EndDR, xsvfInfo.RunTestTime, xsvfInfo.MaxRepeat);
			if (XSVF_ERROR_NONE != err)
			{
				xsvfInfo.ErrorCode = err;
			}

			return err;
		}

		/// <summary>
		/// Perform handling of the XRUNTEST XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXRUNTEST (XsvfInfo pXsvfInfo)
		{
			int successIndicator = 0;

			// Four operand bytes are read into the TDI buffer and converted to the Run-Test/Idle
			// wait, which later shifts use and which XsvfShift traces in microseconds.
			XsvfReadVal(pXsvfInfo.Tdi, 4);
			pXsvfInfo.RunTestTime = GetLenValue(pXsvfInfo.Tdi);
			PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfDoXSIR() - XRUNTEST = " + pXsvfInfo.RunTestTime.ToString());

			return successIndicator;
		}

		/// <summary>
		/// Perform handling of the XREPEAT XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXREPEAT (XsvfInfo xsvfInfo)
		{
			int successIndicator = 0;

			// Sets the retry limit for later TDO mismatches; 0 allows only one attempt.
			xsvfInfo.MaxRepeat = m_Reader.ReadByte();
			PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfDoXREPEAT() - XREPEAT = " + xsvfInfo.MaxRepeat.ToString());

			return successIndicator;
		}

		/// <summary>
		/// Perform handling of the XSDRSIZE XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? success: Failure;</returns>
		private int XsvfDoXSDRSIZE (XsvfInfo pXsvfInfo)
		{
			int err = XSVF_ERROR_NONE;

			XsvfReadVal(pXsvfInfo.Tdi, 4);
			pXsvfInfo.ShiftLengthBits = GetLenValue(pXsvfInfo.Tdi);
			// Bits round up to whole bytes; for example, 12 bits give 2 bytes. On overflow the
			// sizes are still stored, but the error code stops the run before they are used.
			pXsvfInfo.ShiftLengthBytes = XsvfGetAsNumBytes(pXsvfInfo.ShiftLengthBits);
			PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfDoXREPEAT() - XSDRSIZE = " + pXsvfInfo.ShiftLengthBits.ToString());
			if (pXsvfInfo.ShiftLengthBytes > XILINXCONFIGEEPROM_MAXBYTES)
			{
				err = XSVF_ERROR_DATAOVERFLOW;
				pXsvfInfo.ErrorCode = err;
			}

			return err;
		}

		/// <summary>
		/// Perform handling of the XSDRTDO (scan and capture) XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXSDRTDO (XsvfInfo xsvfInfo)
		{
			// Reads TDI and then the expected TDO, each ShiftLengthBytes long, and shifts with the
			// stored mask, RunTestTime and MaxRepeat.
			int err = XsvfBasicXSDRTDO(ref xsvfInfo.TapState, xsvfInfo.ShiftLengthBits, xsvfInfo.ShiftLengthBytes, xsvfInfo.Tdi, xsvfInfo.TdoCaptured, xsvfInfo.TdoExpected, xsvfInfo.TdoMask, xsvfInfo.EndDR, xsvfInfo.RunTestTime, xsvfInfo.MaxRepeat);
			if (XSVF_ERROR_NONE != err)
			{
				xsvfInfo.ErrorCode = err;
			}

			return err;
		}

		/// <summary>
		/// Perform handling of the XSDRB, XSDRC and XSDRE XSVF commands 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXSDRBCE (XsvfInfo xsvfInfo)
		{
			// XSDRE ends in EndDR. XSDRB and XSDRC end in Shift-DR, which equals the start state,
			// so XsvfShift keeps the TAP in Shift-DR after the last bit. No TDO is captured, and
			// the zero wait and zero retry count disable waiting and retries.
			byte endState = (byte) (XSDRE == xsvfInfo.Command ? xsvfInfo.EndDR : XTAPSTATE_SHIFTDR);
			int err = XsvfBasicXSDRTDO(ref xsvfInfo.TapState, xsvfInfo.ShiftLengthBits, xsvfInfo.ShiftLengthBytes, xsvfInfo.Tdi, null, null, null, endState, 0, 0);
            if (XSVF_ERROR_NONE != err)
			{
				xsvfInfo.ErrorCode = err;
			}

			return err;
		}

		/// <summary>
		/// Perform handling of the XSDRTDOB, XSDRTDOC and XSDRTDOE XSVF commands 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXSDRTDOBCE (XsvfInfo xsvfInfo)
		{
			// Same end-state choice as XsvfDoXSDRBCE. Here TDO is captured and compared with the
			// expected value read from the file, with no mask, no wait and no retries.
			byte endState = (byte) ((XSDRTDOE == xsvfInfo.Command) ? xsvfInfo.EndDR : XTAPSTATE_SHIFTDR);
			int err = XsvfBasicXSDRTDO(ref xsvfInfo.TapState, xsvfInfo.ShiftLengthBits, xsvfInfo.ShiftLengthBytes, xsvfInfo.Tdi, xsvfInfo.TdoCaptured, xsvfInfo.TdoExpected, null, endState, 0, 0);
            if (XSVF_ERROR_NONE != err)
			{
				xsvfInfo.ErrorCode = err;
			}

			return err;
		}

		/// <summary>
		/// Perform handling of the XSTATE XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXSTATE (XsvfInfo xsvfInfo)
		{
			// The target state comes straight from the file. A value of 0 triggers the five-step
			// reset rather than a walk through the states.
			byte value = m_Reader.ReadByte();	//1 byte
			int err = XsvfGotoTapState (ref xsvfInfo.TapState, value);
			if (XSVF_ERROR_NONE != err)
			{
				xsvfInfo.ErrorCode = err;
			}

			return err;
		}

		/// <summary>
		/// Perform handling of the XENDIR and XENDDR XSVF commands 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXENDXR (XsvfInfo xsvfInfo)
		{
			int err = XSVF_ERROR_NONE;
			byte rst = m_Reader.ReadByte();
			if (XENDXR_RUNTEST != rst && XENDXR_PAUSE != rst) err = XSVF_ERROR_ILLEGALSTATE;
			else
			{
				if (XENDIR == xsvfInfo.Command)
				{
					// For example, XENDIR 0 sets EndIR to Run-Test/Idle, and XENDDR 1 sets EndDR
					// to Pause-DR.
					xsvfInfo.EndIR = (byte) (XENDXR_RUNTEST == rst ? XTAPSTATE_RUNTEST : XTAPSTATE_PAUSEIR);
					PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfDoXENDXR() - ENDIR state = " + XSVF_TAP_STATE[xsvfInfo.EndIR]);
				}
				else
				{
					xsvfInfo.EndDR = (byte) (XENDXR_RUNTEST == rst ? XTAPSTATE_RUNTEST : XTAPSTATE_PAUSEDR);
					PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfDoXENDXR() - ENDDR state = " + XSVF_TAP_STATE[xsvfInfo.EndDR]);
				}
			}
			if (XSVF_ERROR_NONE != err)
			{
				xsvfInfo.ErrorCode = err;
			}

			return err;
		}

		/// <summary>
		/// Perform handling of the XCOMMENT XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXCOMMENT (XsvfInfo pXsvfInfo)
		{
			// The comment text runs up to and including its zero byte; it is skipped, so the next
			// command byte is read after it.
			while (0 != m_Reader.ReadByte())
			{
			}
			// ErrorCode is already zero whenever XsvfRun dispatches, so this leaves it unchanged.
			pXsvfInfo.ErrorCode = XSVF_ERROR_NONE;

			return pXsvfInfo.ErrorCode;
		}

		/// <summary>
		/// Perform handling of the XWAIT XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoXWAIT (XsvfInfo xsvfInfo)
		{
			int successIndicator = 0;

			// The operands are, in order, a one-byte wait state, a one-byte end state and a
			// four-byte wait time, all read through the TDI buffer.
			XsvfReadVal(xsvfInfo.Tdi, 1);
			byte waitState = xsvfInfo.Tdi.Val[0];
			XsvfReadVal(xsvfInfo.Tdi, 1);
			byte EndState = xsvfInfo.Tdi.Val[0];
			XsvfReadVal(xsvfInfo.Tdi, 4);
			int waitTime = GetLenValue(xsvfInfo.Tdi);
			// Each move is skipped when the TAP is already in that state, which avoids the pause
			// re-entry that XsvfGotoTapState would otherwise perform.
			if (xsvfInfo.TapState != waitState)
			{
				XsvfGotoTapState(ref xsvfInfo.TapState, waitState);
			}
			XsvfWaitTime(waitTime);
			if (xsvfInfo.TapState != EndState)
			{
				XsvfGotoTapState(ref xsvfInfo.TapState, EndState);
			}

			return successIndicator;
		}

		/// <summary>
		/// Perform handling of the illegal (unknown command) XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfDoIllegalCmd (XsvfInfo xsvfInfo)
		{
			// The name lookup is guarded because opcodes at or above the table length also arrive
			// here.
			string command = xsvfInfo.Command < (byte) XSVF_COMMAND_NAME.Length ? XSVF_COMMAND_NAME[xsvfInfo.Command] : "Unknown";
			PhysicsTrace.Trace(TraceEventType.Error, "XsvfHandler.XsvfDoIllegalCmd() - Encountered unsupported command: " + xsvfInfo.Command + ",  " + command);
			xsvfInfo.ErrorCode = XSVF_ERROR_ILLEGALCMD;

			return xsvfInfo.ErrorCode;
		}

		/// <summary>
		/// Perform the requested shift XSVF command logic 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfShift (ref byte tapState, byte startState, int numBits, LenVal tdi, LenVal tdoCaptured, LenVal tdoExpected, LenVal tdoMask, byte endState, int runTestTime, byte maxRepeat)
		{
			int successIndicator = XSVF_ERROR_NONE;
			int exitShift;
			byte repeatCount = 0;
			bool compareError = false;
			// exitShift is zero only when the shift ends in its own start state; the B and C
			// data-register variants do this to chain several shifts without leaving Shift-DR.
			// When it is nonzero, the last bit exits the shift state.
			if (startState == endState)
			{
				exitShift = 0;
			}
			else
			{
				exitShift = 1;
			}
			PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfShift() - Shift length = " + numBits.ToString());
			PrintLenVal("XsvfHandler.XsvfShift() - TDI = ", tdi, TraceEventType.Verbose);
			PrintLenVal("XsvfHandler.XsvfShift() - TDO Expected = ", tdoExpected, TraceEventType.Verbose);
			// A zero-length shift moves no data; it only waits in Run-Test/Idle when a wait is
			// set.
			if (0 == numBits)
			{
				if (0 < runTestTime)
				{
					XsvfGotoTapState(ref tapState, XTAPSTATE_RUNTEST);
					PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfShift() - Wait = " + runTestTime.ToString() + " usec");
					XsvfWaitTime(runTestTime);
				}
			}
			else
			{
				do
				{
					// Each attempt starts by walking to Shift-DR or Shift-IR. That walk ends with
					// a TMS-low step, which is the condition XsvfShiftOnly checks.
					XsvfGotoTapState(ref tapState, startState);
					if (!XsvfShiftOnly(numBits, tdi, tdoCaptured, exitShift))
					{
						// A failed low-level shift returns at once, with no retries and no further
						// TAP movement.
						return XSVF_ERROR_IO_EXCEPTION;
					}
					// Only callers that supply both buffers get a comparison. IR shifts and the B,
					// C and E data shifts leave compareError false.
					if (tdoExpected != null && tdoCaptured != null)
					{
						compareError = !EqualLenVal(tdoExpected, tdoCaptured, tdoMask);
					}
					if (0 != exitShift)
					{
						// The final bit was shifted with TMS high, so the TAP has already moved
						// from Shift to Exit1, the next state number.
						tapState = (byte)(tapState + 1);
						PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfShift() - TAP state = " + XSVF_TAP_STATE[tapState]);
						// A retry needs a mismatch, a nonzero wait and retries left. It goes from
						// Exit1-DR to Pause-DR and back through Exit2-DR to Shift-DR, then
						// lengthens the wait by a quarter: for example, 1000 becomes 1250 and then
						// 1562.
						if ( compareError && (0 < runTestTime) && (repeatCount < maxRepeat) )
						{
							PrintLenVal("XsvfHandler.XsvfShift() - TDO Expected = ", tdoExpected, TraceEventType.Verbose);
							PrintLenVal("XsvfHandler.XsvfShift() - TDO Captured = ", tdoCaptured, TraceEventType.Verbose);
							PrintLenVal("XsvfHandler.XsvfShift() - TDO Mask = ", tdoMask, TraceEventType.Verbose);
							PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfShift() - Retry " + (repeatCount + 1).ToString());
							XsvfGotoTapState(ref tapState, XTAPSTATE_PAUSEDR);
							XsvfGotoTapState(ref tapState, XTAPSTATE_SHIFTDR);
							runTestTime += runTestTime >> 2;
						}
						else
						{
							XsvfGotoTapState(ref tapState, endState);
						}
					}
					// The wait runs after every attempt, retries included, and walks to
					// Run-Test/Idle first, so the next attempt re-enters the shift state from
					// there.
					if (0 < runTestTime)
					{
						XsvfGotoTapState(ref tapState, XTAPSTATE_RUNTEST);
						PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfShift() - Wait = " + runTestTime.ToString() + " usec");
						XsvfWaitTime(runTestTime);
					}
					// A match ends the loop. Otherwise the post-increment test below allows
					// maxRepeat plus one attempts: with maxRepeat 2 there are three attempts, and
					// repeatCount ends at 3.
					if (!compareError)
					{
						break;
					}
				} while (repeatCount++ < maxRepeat);
			}
			if (compareError)
			{
				PrintLenVal("XsvfHandler.XsvfShift() - TDO Expected = ", tdoExpected, TraceEventType.Warning);
				PrintLenVal("XsvfHandler.XsvfShift() - TDO Captured = ", tdoCaptured, TraceEventType.Warning);
				PrintLenVal("XsvfHandler.XsvfShift() - TDO Mask = ", tdoMask, TraceEventType.Warning);
				// repeatCount exceeds maxRepeat only after every attempt has been used. With
				// maxRepeat 0, a single mismatch is reported as a plain TDO mismatch.
				if (0 != maxRepeat && repeatCount > maxRepeat)
				{
					successIndicator = XSVF_ERROR_MAXRETRIES;
				}
				else
				{
					successIndicator = XSVF_ERROR_TDOMISMATCH;
				}
			}
			else if (tdoCaptured != null && tdoExpected == null)
			{
				PrintLenVal("XsvfHandler.XsvfShift() - TDO Captured = ", tdoCaptured, TraceEventType.Verbose);
			}

			return successIndicator;
		}

		/// <summary>
		/// Low-level shift of the JTAG TAP IR/DR register (including shift on destination register if successful)
		/// </summary>
		/// <returns>successIndicator == 0 ? true : false;</returns>
		private bool XsvfShiftOnly (int numBits, LenVal tdi, LenVal tdoCaptured, int exitShift)
		{
			// The TAP must have reached the shift state through a TMS-low step, which
			// XsvfTmsTransition records as code 1; any other code throws.
			if (1 != m_XsvfInfo.TmsCode)
			{
				throw (new Exception(XSVF_ERROR_NAME[XSVF_ERROR_ILLEGALSTATE]));
			}
			if (0 < m_XsvfInfo.TmsCount)
			{
				// Flushes the pending TMS run so the TAP is in the shift state before any data is
				// clocked.
				XsvfCommand();
			}
			bool successIndicator = ShiftJtagIoData(numBits, tdi, tdoCaptured, exitShift);
			if (0 != exitShift)
			{
				// The exit bit went out with the data, so the recorded run becomes TMS-high with
				// nothing pending. The next high transition then counts up from zero.
				m_XsvfInfo.TmsCode = 3;
				m_XsvfInfo.TmsCount = 0;
			}

			PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfShiftOnly() - Shift " + numBits.ToString() + " bits");
			return successIndicator;
		}

		/// <summary>
		/// Perform actual handling step of an XSDRTDO, XSDRTDOB, XSDRTDOC or XSDRTDOE XSVF command 
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfBasicXSDRTDO (ref byte tapState, int shiftLengthBits, short shiftLengthBytes, LenVal tdi, LenVal tdoCaptured, LenVal tdoExpected, LenVal tdoMask, byte endState, int runTestTime, byte maxRepeat)
		{
			int successIndicator = XSVF_ERROR_NONE;
			// Expected TDO follows TDI in the file, so this read order matches the file layout.
			XsvfReadVal(tdi, shiftLengthBytes);
			if (tdoExpected != null)
			{
				XsvfReadVal(tdoExpected, shiftLengthBytes);
			}
			successIndicator = XsvfShift(ref tapState, XTAPSTATE_SHIFTDR, shiftLengthBits, tdi, tdoCaptured, tdoExpected, tdoMask, endState, runTestTime, maxRepeat);
		 
			return successIndicator;
		}

		/// <summary>
		/// Move the JTAG TAP state machine to the requested target state
		/// </summary>
		/// <returns>successIndicator == 0 ? Success: Failure;</returns>
		private int XsvfGotoTapState (ref byte tapState, byte targetState)
		{
			int successIndicator = XSVF_ERROR_NONE;

			if (targetState == XTAPSTATE_RESET)
			{
				// Five TMS-high steps reach Test-Logic-Reset from any state, so the current state
				// is not consulted.
				for (int i = 0; i < 5; i++)
				{
					XsvfTmsTransition(3);
				}
				tapState = XTAPSTATE_RESET;
				PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfGotoTapState() - TMS Reset Sequence -> Test-Logic-Reset");
				PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfGotoTapState() - TAP State = " + XSVF_TAP_STATE[tapState]);
			}
			else
			{
				// The Exit2 states are reachable only from the matching pause state. Any other
				// request for them fails without moving the TAP.
				if ((targetState != tapState) &&
					((targetState == XTAPSTATE_EXIT2DR && tapState != XTAPSTATE_PAUSEDR) || 
					 (targetState == XTAPSTATE_EXIT2IR && tapState != XTAPSTATE_PAUSEIR)))
				{
					successIndicator = XSVF_ERROR_ILLEGALSTATE;
				}
				else
				{
					// For example, when already in Pause-DR the walk runs Exit2-DR, Update-DR,
					// Select-DR, Capture-DR, Exit1-DR and back to Pause-DR.
					if (targetState == tapState)
					{
						// already paused: leave the pause state so that it is entered again
						if (XTAPSTATE_PAUSEDR == targetState)
						{
							XsvfTmsTransition(3);
							tapState = XTAPSTATE_EXIT2DR;
							PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfGotoTapState() - TAP State = " + XSVF_TAP_STATE[tapState]);
						}
						else if (XTAPSTATE_PAUSEIR == targetState)
						{
							XsvfTmsTransition(3);
							tapState = XTAPSTATE_EXIT2IR;
							PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfGotoTapState() - TAP State = " + XSVF_TAP_STATE[tapState]);
						}
					}
					// Each step sends one TMS bit and moves one state along the TAP graph, taking
					// the branch that leads toward the target.
					while (targetState != tapState)
					{
						switch (tapState)
						{
							case XTAPSTATE_RESET:
								XsvfTmsTransition(1);
								tapState = XTAPSTATE_RUNTEST;
								break;
							case XTAPSTATE_RUNTEST:
								XsvfTmsTransition(3);
								tapState = XTAPSTATE_SELECTDR;
								break;
							case XTAPSTATE_SELECTDR:
								// IR-side targets are numbered 9 and up, so one comparison chooses
								// between the DR and IR columns.
								if (XTAPSTATE_SELECTIR <= targetState)
								{
									XsvfTmsTransition(3);
									tapState = XTAPSTATE_SELECTIR;
								}
								else
								{
									XsvfTmsTransition(1);
									tapState = XTAPSTATE_CAPTUREDR;
								}
								break;
							case XTAPSTATE_CAPTUREDR:
								if (XTAPSTATE_SHIFTDR == targetState)
								{
									XsvfTmsTransition(1);
									tapState = XTAPSTATE_SHIFTDR;
								}
								else
								{
									XsvfTmsTransition(3);
									tapState = XTAPSTATE_EXIT1DR;
								}
								break;
							case XTAPSTATE_SHIFTDR:
								XsvfTmsTransition(3);
								tapState = XTAPSTATE_EXIT1DR;
								break;
							case XTAPSTATE_EXIT1DR:
								if (targetState == XTAPSTATE_PAUSEDR)
								{
									XsvfTmsTransition(1);
									tapState = XTAPSTATE_PAUSEDR;
								}
								else
								{
									XsvfTmsTransition(3);
									tapState = XTAPSTATE_UPDATEDR;
								}
								break;
							case XTAPSTATE_PAUSEDR:
								XsvfTmsTransition(3);
								tapState = XTAPSTATE_EXIT2DR;
								break;
							case XTAPSTATE_EXIT2DR:
								if (targetState == XTAPSTATE_SHIFTDR)
								{
									XsvfTmsTransition(1);
									tapState = XTAPSTATE_SHIFTDR;
								}
								else
								{
									XsvfTmsTransition(3);
									tapState = XTAPSTATE_UPDATEDR;
								}
								break;
							case XTAPSTATE_UPDATEDR:
								if (targetState == XTAPSTATE_RUNTEST)
								{
									XsvfTmsTransition(1);
									tapState = XTAPSTATE_RUNTEST;
								}
								else
								{
									XsvfTmsTransition(3);
									tapState = XTAPSTATE_SELECTDR;
								}
								break;
							case XTAPSTATE_SELECTIR:
								XsvfTmsTransition(1);
								tapState = XTAPSTATE_CAPTUREIR;
								break;
							case XTAPSTATE_CAPTUREIR:
								if (XTAPSTATE_SHIFTIR == targetState)
								{
									XsvfTmsTransition(1);
									tapState = XTAPSTATE_SHIFTIR;
								}
								else
								{
									XsvfTmsTransition(3);
									tapState = XTAPSTATE_EXIT1IR;
								}
								break;
							case XTAPSTATE_SHIFTIR:
								XsvfTmsTransition(3);
								tapState = XTAPSTATE_EXIT1IR;
								break;
							case XTAPSTATE_EXIT1IR:
								if (XTAPSTATE_PAUSEIR == targetState)
								{
									XsvfTmsTransition(1);
									tapState = XTAPSTATE_PAUSEIR;
								}
								else
								{
									XsvfTmsTransition(3);
									tapState = XTAPSTATE_UPDATEIR;
								}
								break;
							case XTAPSTATE_PAUSEIR:
								XsvfTmsTransition(3);
								tapState = XTAPSTATE_EXIT2IR;
								break;
							case XTAPSTATE_EXIT2IR:
								if (XTAPSTATE_SHIFTIR == targetState)
								{
									XsvfTmsTransition(1);
									tapState = XTAPSTATE_SHIFTIR;
								}
								else
								{
									XsvfTmsTransition(3);
									tapState = XTAPSTATE_UPDATEIR;
								}
								break;
							case XTAPSTATE_UPDATEIR:
								if (XTAPSTATE_RUNTEST == targetState)
								{
									XsvfTmsTransition(1);
									tapState = XTAPSTATE_RUNTEST;
								}
								else
								{
									XsvfTmsTransition(3);
									tapState = XTAPSTATE_SELECTDR;
								}
								break;
							// An unknown current state records an error and sets the state to the
							// target, which ends the loop.
							default:
								successIndicator = XSVF_ERROR_ILLEGALSTATE;
								tapState = targetState;
                                break;
						}
                        PhysicsTrace.Trace(TraceEventType.Verbose, "XsvfHandler.XsvfGotoTapState() - TAP State = " + XSVF_TAP_STATE[tapState]);
                    }
				}
			}

			return successIndicator;
		}

		/// <summary>
		/// Send TMS command to shift the XSVF instruction into the Xilinx EEPROM
		/// </summary>
		private void XsvfCommand ()
		{
			// Byte 1 carries the TMS code and the third Set argument carries the pending count. A
			// run is sent in chunks of at most eight; for example, 19 pending go out as 8, 8 and
			// 3.
			byte[] transfer = new byte[2];
			transfer[0] = 0;
			transfer[1] = m_XsvfInfo.TmsCode;

			while (0 < m_XsvfInfo.TmsCount / 8)
			{
				m_EepromLatch.Set(2, transfer, 8);
				m_XsvfInfo.TmsCount -= 8;
			}
			if (0 < m_XsvfInfo.TmsCount)
			{
				m_EepromLatch.Set(2, transfer, m_XsvfInfo.TmsCount);
				m_XsvfInfo.TmsCount = 0;
			}
		}

		/// <summary>
		/// Send TMS command to shift the XSVF instruction into the Xilinx EEPROM
		/// </summary>
		/// <param name="tms"></param>
		private void XsvfTmsTransition (byte tms)
		{
			// When the code matches the pending run, the run just gets one longer. A different
			// code flushes the run first.
			if (m_XsvfInfo.TmsCode != tms)
			{
				if (0 < m_XsvfInfo.TmsCount)
				{
					XsvfCommand();
				}
				// Code 0 is not stored as a run. It is written directly with first argument 0x01
				// and a zero count, and TmsCode keeps its value.
				if (0 == tms)
				{
					m_EepromLatch.Set (0x01, BitConverter.GetBytes((Int16) tms), 0);
				}
				else
				{
					// The new code starts a run of one, which the next flush sends.
					m_XsvfInfo.TmsCode = tms;
					m_XsvfInfo.TmsCount = 1;
				}
			}
			else
			{
				++m_XsvfInfo.TmsCount;
			}

			return;
		}

		/// <summary>
		/// Read bytes from the XSVF file into the given length/value buffer
		/// </summary>
		/// <param name="plv"></param>
		/// <param name="numBytes"></param>
		private void XsvfReadVal (LenVal plv, short numBytes)
		{
			// Len is set before reading. A numBytes of 0 reads nothing and leaves Val unchanged.
			plv.Len = numBytes;
			int i = 0;
			byte[] value = plv.Val;
			for (; 0 < numBytes; )
			{
				value[i++] = m_Reader.ReadByte();
				--numBytes;
			}

			return;
		}

		/// <summary>
		/// Wait the specified amount of time in micro seconds
		/// </summary>
		/// <param name="microsec"></param>
		private void XsvfWaitTime (int microsec)
		{
			// Pending TMS bits are flushed first so the TAP is in its target state before the wait
			// starts.
			if (0 < m_XsvfInfo.TmsCount)
			{
				XsvfCommand();
			}
			base.JtagWaitTime(microsec);

			return;
		}

		/// <summary>
		/// Convert bit length to byte length
		/// </summary>
		/// <param name="numBits"></param>
		/// <returns>converted length in bytes</returns>
		private short XsvfGetAsNumBytes (int numBits)
		{
			// Rounds up: 1 to 8 bits give 1 byte, 9 bits give 2, and 0 gives 0.
			return (short) ((numBits + 0x07) / 0x08);
		}

		#endregion Xilinx XSVF to EEPROM Private methods

		#region XsvfInfo

		/// <summary>
		/// Mutable run state shared by all handlers. XsvfInfoInit resets the scalar fields but not
		/// the buffers.
		/// </summary>
		private class XsvfInfo
		{
			public byte Complete;
			public byte Command;
			/// <summary>
			/// Counts the opcodes read so far; XsvfExecute reports it in the failure message.
			/// </summary>
			public int CommandCount;
			public int ErrorCode;
			/// <summary>
			/// TmsCode is the TMS value of the pending run (1 or 3 as used here), and TmsCount is
			/// how many steps of it are waiting for XsvfCommand.
			/// </summary>
			public byte TmsCode;
			public int TmsCount;
			/// <summary>
			/// Tracks the TAP state as last driven by this code. It is passed by ref into
			/// XsvfGotoTapState and XsvfShift.
			/// </summary>
			public byte TapState;
			public byte EndIR;
			public byte EndDR;
			/// <summary>
			/// MaxRepeat, RunTestTime and the two shift lengths are set by XREPEAT, XRUNTEST and
			/// XSDRSIZE. They persist for every later data command until changed.
			/// </summary>
			public byte MaxRepeat;
			public int RunTestTime;
			public int ShiftLengthBits;
			public short ShiftLengthBytes;
			/// <summary>
			/// Tdi also serves as scratch space for numeric operands such as lengths and wait
			/// times.
			/// </summary>
			public LenVal Tdi = new LenVal();
			public LenVal TdoExpected = new LenVal();
			public LenVal TdoCaptured = new LenVal();
			public LenVal TdoMask = new LenVal();

			public XsvfInfo ()
			{
			}
		}

		#endregion XsvfInfo
	}
		#endregion XSVF Command Handling
}
