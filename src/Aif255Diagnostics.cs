using System;
using Agilent.Metrology.MeasurementSupport;
using Agilent.Physics;
using Agilent.Physics.Calibration;
using Agilent.Physics.Logging;
using Agilent.Physics.PhysicsConstants;
using Agilent.Physics.Timing;
namespace HADS
{
	/// <summary>
	///		Diagnostic latch read-write device for the AIF255, used to
	///		setup the AIF255 prior to tests and collect status information
	///		for the AIF255 on test failures.
	/// </summary>
	public class Aif255Diagnostics: LogicalMeasHW
	{
		/// <summary>
		/// Each latch is described by address, frame, access mode and width in bytes. Several
		/// latches share one address and differ only in frame or mode. Changing one address can
		/// therefore move a whole group.
		/// </summary>
		public Latch ml_RealTimeStatus = new Latch(new Latch.Address(0x00), new Latch.Frame(0, 0), Latch.ReadWriteMode.Read, 1);
		public Latch ml_InterruptStatus = new Latch(new Latch.Address(0x01), new Latch.Frame(0, 0), Latch.ReadWriteMode.Read, 1);
		public Latch ml_ReadFromPacketNetwork = new Latch(new Latch.Address(0x04), new Latch.Frame(0, 0), Latch.ReadWriteMode.Read, 24);
		public Latch ml_WriteToPacketNetwork = new Latch(new Latch.Address(0x0C), new Latch.Frame(0, 0), Latch.ReadWriteMode.Write, 12);
		/// <summary>
		/// This latch shares address 0x18 with ml_PSoCDLoopback. The two are told apart only by
		/// access mode and width.
		/// </summary>
		public Latch ml_PacketBufferReadMode = new Latch(new Latch.Address(0x18), new Latch.Frame(0, 0), Latch.ReadWriteMode.ReadWrite, 1);
		public Latch ml_PacketLength = new Latch(new Latch.Address(0x19), new Latch.Frame(0, 0), Latch.ReadWriteMode.Read, 1);
		public Latch ml_LastReadPacketIndex = new Latch(new Latch.Address(0x1A), new Latch.Frame(0, 0), Latch.ReadWriteMode.Read, 1);
		public Latch ml_CurrentPacketIndex = new Latch(new Latch.Address(0x1B), new Latch.Frame(0, 0), Latch.ReadWriteMode.Read, 1);
		public Latch ml_CPLDRevision = new Latch(new Latch.Address(0x1C), new Latch.Frame(0, 0), Latch.ReadWriteMode.Read, 1);
		public Latch ml_PSoCALoopback = new Latch(new Latch.Address(0x11), new Latch.Frame(0, 0), Latch.ReadWriteMode.ReadOnWrite, 8);
		public Latch ml_PSoCDLoopback = new Latch(new Latch.Address(0x18), new Latch.Frame(0, 0), Latch.ReadWriteMode.ReadOnWrite, 8);
		public Latch ml_PSoCMALoopback = new Latch(new Latch.Address(0x10), new Latch.Frame(0, 0), Latch.ReadWriteMode.ReadOnWrite, 8);
		public Latch ml_PSoCMDLoopback = new Latch(new Latch.Address(0x16), new Latch.Frame(0, 0), Latch.ReadWriteMode.ReadOnWrite, 8);
		/// <summary>
		/// The V6 latches all use address 0x10. The second frame value picks the field: clock at 0,
		/// system monitor at 1, memory at 3, revision at 5, loopback at 0x10. The widths of 2 at
		/// frames 1 and 3 end just before the next field.
		/// </summary>
		public Latch ml_V6ClockStatus = new Latch(new Latch.Address(0x10), new Latch.Frame(0, 0), Latch.ReadWriteMode.Read, 1);
		public Latch ml_V6SystemMonitorStatus = new Latch(new Latch.Address(0x10), new Latch.Frame(0, 1), Latch.ReadWriteMode.Read, 2);
		public Latch ml_V6MemoryStatus = new Latch(new Latch.Address(0x10), new Latch.Frame(0, 3), Latch.ReadWriteMode.Read, 2);
		public Latch ml_V6FpgaRevision = new Latch(new Latch.Address(0x10), new Latch.Frame(0, 5), Latch.ReadWriteMode.Read, 2);
		public Latch ml_V6Loopback = new Latch(new Latch.Address(0x10), new Latch.Frame(0, 0x10), Latch.ReadWriteMode.ReadOnWrite, 8);
		/// <summary>
		/// The S6 latches also sit at 0x10, at frames 0, 2 and 3. Real-time status is two bytes
		/// wide, so interrupt status starts at frame 2.
		/// </summary>
		public Latch ml_S6RealTimeStatus = new Latch(new Latch.Address(0x10), new Latch.Frame(0, 0), Latch.ReadWriteMode.Read, 2);
		public Latch ml_S6InterruptStatus = new Latch(new Latch.Address(0x10), new Latch.Frame(0, 2), Latch.ReadWriteMode.Read, 1);
		public Latch ml_S6FpgaRevision = new Latch(new Latch.Address(0x10), new Latch.Frame(0, 3), Latch.ReadWriteMode.Read, 2);
		/// <summary>
		/// This is looked up by name in Bind and is null if the hardware manager has no matching
		/// Aif255PSoCControl. ReadPSoCStatus dereferences it without a check.
		/// </summary>
		private Aif255PSoCControl m_Aif255PSoCControl;
		/// <summary>
		/// This flag is only ever set to true by Init. It stays false until every latch and the
		/// PSoC control are present and bound.
		/// </summary>
		private bool m_ValidHardware;

		public Aif255Diagnostics()
		{
			m_ValidHardware = false;
		}

		#region Latch request methods
		/// <summary>
		///		Executes a read on the real time status latch. Real time status
		///		holds the real time packet network status.
		/// </summary>
		public byte RealTimeStatus
		{
			// All single-latch getters in this region follow one pattern. They make up to 10
			// attempts with a 0.25 s pause after each failure, so the worst case is about 2.5 s.
			// Every failed attempt is reported. If all attempts fail, the caller gets whatever is
			// left in the local, which starts at 0, and no exception is raised.
			get
			{
				byte usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_RealTimeStatus.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_RealTimeStatus() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // RealTimeStatus

		/// <summary>
		///		Executes a read on the interrupt status latch. Interrupt status
		///		holds interrupt checking data.
		/// </summary>
		public byte InterruptStatus
		{
			get
			{
				byte usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_InterruptStatus.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_InterruptStatus() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // InterruptStatus

		/// <summary>
		///		Executes a read on the packet buffer read mode latch. Specifies
		///		whether to read a specific packet buffer index or execute a look
		///		ahead or look behind read on the PacketBuffer.
		/// </summary>
		public PacketBufferReadModes PacketBufferReadMode
		{
			get
			{
				byte usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_PacketBufferReadMode.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_PacketBufferReadMode() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				// The raw byte is cast straight to the enum. A value with no matching member still
				// comes through as a number rather than failing.
				return (PacketBufferReadModes)usb;
			}
			// The setter retries the same way as the getters: up to 10 writes with a 0.25 s pause
			// and a report per failure. It never throws.
			set
			{
				byte usb = (byte)value;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_PacketBufferReadMode.Set(usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::set_PacketBufferReadMode() - Latch write failed");
					SystemTimer.Tarry(0.25);
				}
			}
		} // PacketBufferReadMode

		/// <summary>
		///		Executes a read on the packet length latch. Pocket length is the
		///		length of the actual packet network within firmware.
		///		The read is in bytes.
		/// </summary>
		public byte PacketLength
		{
			get
			{
				byte usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_PacketLength.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_PacketLength() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // PacketLength

		/// <summary>
		///		Executes a read on the last read packet index latch. This is
		///		the index of the last packet that was sent back to the host via
		///		the read from packet network method.
		/// </summary>
		public byte LastReadPacketIndex
		{
			get
			{
				byte usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_LastReadPacketIndex.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_LastReadPacketIndex() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // LastReadPacketIndex

		/// <summary>
		///		Executes a read on the current packet index latch. This is the
		///		index of the next packet that will be sent back to the host via
		///		the read from packet network method.
		/// </summary>
		public byte CurrentPacketIndex
		{
			get
			{
				byte usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_CurrentPacketIndex.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_CurrentPacketIndex() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // CurrentPacketIndex

		/// <summary>
		///		Executes a read on the CPLD revision latch. This returns the
		///		CPLD revision number.
		/// </summary>
		public byte CPLDRevision
		{
			get
			{
				byte usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_CPLDRevision.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_CPLDRevision() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // CPLDRevision

		/// <summary>
		///		Executes a read on the V6 system monitor status. This returns the
		///		V6 system monitor status. Current valid status are:
		///		
		///		0xAA55:  Request for system monitor status returns the firmware
		///		         status not yet initialized.  Caller needs to check back
		///		         to see if system monitor has been initialized.
		///		0x4242:  DMA SRAM memory ECC self check failed, unable to do DMA
		///		/// ECC check, a hardware error)
		///		0x43434343:  SM DDR controller memory test failed.  This status
		///		             may occur if caller has requested DDR controller
		///		             memory test returned.  But as memory test processing
		///		             began, the PM controller performs a test before
		///		             completion of SM test, returns failure status to
		///		             the SM.
		///		0xDEADBEEF:  Running Dead Task, should not happen
		///		
		///		
		/// </summary>
		public ushort V6SystemMonitorStatus
		{
			// The status codes listed above include values wider than 16 bits, but this latch is
			// two bytes wide. Only the low 16 bits of any code can appear here.
			get
			{
				ushort usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_V6SystemMonitorStatus.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_V6SystemMonitorStatus() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // V6SystemMonitorStatus

		/// <summary>
		///		Executes a read on the V6 memory status. This returns the
		///		V6 microblaze memory pack status. This was generated based on
		///		what this latch returned during development. They do not match
		///		what the documentation says it should return.
		///		
		///		0x01: Memory Check Failed
		///		0x08: Debug, the caller has set the memory status bit to 0x08 waiting for the
		///		      memory status to be updated after initialization/run-time memory test.
		///		0x09: Memory Check Passed,
		///		0x0A:  Running Memory Test First Time.  the Firmware sets this after the
		///		       power-up sequence to help ensure only one memory test runs at
		///		       once during initialization.
		///		0x0B:  Memory Check, Run-time Request, this status byte is available
		///		       for the caller to request the running memory check test,
		///		       by setting this status byte only when the Memory Check
		///		       Request bit is set.
		///		       The caller must first make sure the real-time task
		///		       has the on/off bit set properly.
		///		0x0C: Memory Check Running,
		///		0x0D: Clear Memory Test Status: device driver FPGA shared memory clear
		///		      this memory status (set to 0) to indicate a clear memory test status is
		///		      required for the first memory test.
		///		
		/// </summary>
		public ushort V6MemoryStatus
		{
			get
			{
				ushort usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_V6MemoryStatus.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_V6MemoryStatus() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // V6MemoryStatus

		/// <summary>
		///		Executes a read on the V6 FPGA revision latch. This returns the
		///		V6 FPGA revision.
		/// </summary>
		public ushort V6FpgaRevision
		{
			get
			{
				ushort usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_V6FpgaRevision.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_V6FpgaRevision() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // V6FpgaRevision

		/// <summary>
		///		Executes a read on the V6 Clk status. This returns the
		///		V6 Clock Status.
		/// </summary>
		public byte V6ClockStatus
		{
			get
			{
				byte usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_V6ClockStatus.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_V6ClockStatus() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // V6ClockStatus

		/// <summary>
		///		Executes a read on the S6 real time status latch. S6 real time status
		///		holds the S6 real time packet network status.
		/// </summary>
		public ushort S6RealTimeStatus
		{
			get
			{
				ushort usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_S6RealTimeStatus.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_S6RealTimeStatus() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // S6RealTimeStatus

		/// <summary>
		///		Executes a read on the S6 FPGA revision latch. This returns the
		///		S6 FPGA revision.
		/// </summary>
		public ushort S6FpgaRevision
		{
			get
			{
				ushort usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_S6FpgaRevision.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_S6FpgaRevision() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // S6FpgaRevision

		/// <summary>
		///		Executes a read on the S6 interrupt status latch. Interrupt status
		///		holds S6 interrupt checking data.
		/// </summary>
		public byte S6InterruptStatus
		{
			get
			{
				byte usb = 0;
				for (int lp = 0; lp < 10; lp++)
				{
					if (ml_S6InterruptStatus.Get(ref usb))
					{
						break;
					}
					insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::get_S6InterruptStatus() - Latch read failed");
					SystemTimer.Tarry(0.25);
				}
				return usb;
			}
		} // S6InterruptStatus
		#endregion

		#region Class initialization methods
		/// <summary>
		///		Binds the latches.
		/// </summary>
		/// <param name="hardwareManager">
		///		Instance of type <see cref="HardwareManager"/> that creates the
		///		paths to the physical device.
		/// </param>
		public override void Bind(HardwareManager hardwareManager)
		{
			// Every latch must be bound here before Init runs. Init refuses to mark the hardware
			// valid if any latch reports that it is not bound.
			ml_RealTimeStatus.Bind(hardwareManager);
			ml_InterruptStatus.Bind(hardwareManager);
			ml_ReadFromPacketNetwork.Bind(hardwareManager);
			ml_WriteToPacketNetwork.Bind(hardwareManager);
			ml_PacketBufferReadMode.Bind(hardwareManager);
			ml_PacketLength.Bind(hardwareManager);
			ml_LastReadPacketIndex.Bind(hardwareManager);
			ml_CurrentPacketIndex.Bind(hardwareManager);
			ml_CPLDRevision.Bind(hardwareManager);
			ml_PSoCALoopback.Bind(hardwareManager);
			ml_PSoCDLoopback.Bind(hardwareManager);
			ml_PSoCMALoopback.Bind(hardwareManager);
			ml_PSoCMDLoopback.Bind(hardwareManager);
			ml_V6ClockStatus.Bind(hardwareManager);
			ml_V6SystemMonitorStatus.Bind(hardwareManager);
			ml_V6MemoryStatus.Bind(hardwareManager);
			ml_V6FpgaRevision.Bind(hardwareManager);
			ml_V6Loopback.Bind(hardwareManager);
			ml_S6RealTimeStatus.Bind(hardwareManager);
			ml_S6InterruptStatus.Bind(hardwareManager);
			ml_S6FpgaRevision.Bind(hardwareManager);

			m_Aif255PSoCControl = hardwareManager.GetHardware("Aif255PSoCControl") as Aif255PSoCControl;
		} // Bind

		/// <summary>
		/// Initializes the module.
		/// This method is called during script load(as opposed
		/// to in the constructor) to facilitate module replacement.
		/// That is, the constructor may run under a different script.
		/// </summary>
		public override void Init()
		{
			// Init relies on Bind having been called first. A latch or PSoC control missing from
			// this list is not checked, so a latch added to the class must be added both to Bind
			// and to this test.
			if ((ml_RealTimeStatus != null) && (ml_RealTimeStatus.Bound)
			 && (ml_InterruptStatus != null) && (ml_InterruptStatus.Bound)
			 && (ml_ReadFromPacketNetwork != null) && (ml_ReadFromPacketNetwork.Bound)
			 && (ml_WriteToPacketNetwork != null) && (ml_WriteToPacketNetwork.Bound)
			 && (ml_PacketBufferReadMode != null) && (ml_PacketBufferReadMode.Bound)
			 && (ml_PacketLength != null) && (ml_PacketLength.Bound)
			 && (ml_LastReadPacketIndex != null) && (ml_LastReadPacketIndex.Bound)
			 && (ml_CurrentPacketIndex != null) && (ml_CurrentPacketIndex.Bound)
			 && (ml_CPLDRevision != null) && (ml_CPLDRevision.Bound)
			 && (ml_PSoCALoopback != null) && (ml_PSoCALoopback.Bound)
			 && (ml_PSoCDLoopback != null) && (ml_PSoCDLoopback.Bound)
			 && (ml_PSoCMALoopback != null) && (ml_PSoCMALoopback.Bound)
			 && (ml_PSoCMDLoopback != null) && (ml_PSoCMDLoopback.Bound)
			 && (ml_V6ClockStatus != null) && (ml_V6ClockStatus.Bound)
			 && (ml_V6SystemMonitorStatus != null) && (ml_V6SystemMonitorStatus.Bound)
			 && (ml_V6MemoryStatus != null) && (ml_V6MemoryStatus.Bound)
			 && (ml_V6FpgaRevision != null) && (ml_V6FpgaRevision.Bound)
			 && (ml_V6Loopback != null) && (ml_V6Loopback.Bound)
			 && (ml_S6RealTimeStatus != null) && (ml_S6RealTimeStatus.Bound)
			 && (ml_S6InterruptStatus != null) && (ml_S6InterruptStatus.Bound)
			 && (ml_S6FpgaRevision != null) && (ml_S6FpgaRevision.Bound)
			 && (m_Aif255PSoCControl != null))
			{
				m_ValidHardware = true;
			}
			// Failure is reported rather than thrown, so the object stays usable. Later reads on
			// unbound latches go through their own retry-and-report paths.
			if (!m_ValidHardware)
			{
				insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics.Init() - Initialization failed. Required hardware does not exist");
			}
		} // Init
		#endregion

		#region Public Methods
		/// <summary>
		///		Full ILB status read in single call.
		/// </summary>
		/// <returns>
		///		Structure of type ILBStatus that holds the ILB status.
		/// </returns>
		public ILBStatus ReadILBStatus()
		{
			// Each property makes its own latch access with its own retries. The fields are read
			// one after another, not as a single atomic snapshot.
			return new ILBStatus()
			{
				RealTimeStatus = RealTimeStatus,
				InterruptStatus = InterruptStatus,
				PacketBufferReadMode = (byte)PacketBufferReadMode,
				PacketLength = PacketLength,
				LastReadPacketIndex = LastReadPacketIndex,
				CurrentPacketIndex = CurrentPacketIndex,
				CPLDRevision = CPLDRevision
			};
		} // ReadILBStatus

		/// <summary>
		///		Reads the PSoC status. 
		/// </summary>
		/// <returns>
		///		Returns the PSoC status.
		/// </returns>
		public PSoCStatus ReadPSoCStatus()
		{
			// This throws NullReferenceException if Bind found no Aif255PSoCControl. No validity
			// check is made here.
			return new PSoCStatus()
			{
				PSoCRunState = m_Aif255PSoCControl.CurrentPSoCRunState,
				PSoCTargetRunState = m_Aif255PSoCControl.TargetPSoCRunState,
				PSoCRunStateErrorStatus = m_Aif255PSoCControl.PSoCRunStateErrorStatus,
				PSoCACodeRevision = m_Aif255PSoCControl.PSoCACodeRevision,
				PSoCDCodeRevision = m_Aif255PSoCControl.PSoCDCodeRevision,
				PSoCMACodeRevision = m_Aif255PSoCControl.PSoCMACodeRevision,
				PSoCMDCodeRevision = m_Aif255PSoCControl.PSoCMDCodeRevision
			};
		}

		/// <summary>
		///		Reads the V6 status. 
		/// </summary>
		/// <returns>
		///		Returns the V6 status.
		/// </returns>
		public V6Status ReadV6Status()
		{
			return new V6Status()
			{
				ClockStatus = V6ClockStatus,
				SystemMonitorStatus = V6SystemMonitorStatus, 
				MemoryStatus = V6MemoryStatus, 
				FpgaRevision = V6FpgaRevision
			};
		}

		/// <summary>
		///		Reads the S6 status. 
		/// </summary>
		/// <returns>
		///		Returns the S6 status.
		/// </returns>
		public S6Status ReadS6Status()
		{
			return new S6Status()
			{
				RealTimeStatus = S6RealTimeStatus,
				FpgaRevision = S6FpgaRevision, 
				InterruptStatus = S6InterruptStatus
			};
		}

		/// <summary>
		///		Packet network loopback test method.
		///		Loopback requests based on existence because not all packet
		///		network recipients support all test data loopback lengths.
		/// </summary>
		/// <param name="targetEndpoint">
		///		AIF255 packet network endpont that is to recieve and return the
		///		loopback request.
		/// </param>
		/// <param name="dataLength">
		///		Data length in bytes for the loopback request data being sent to
		///		the targetEndpoint.
		/// </param>
		/// <returns>
		///		Returns true if the returned loopback data matches the sent data
		///		and no latch read failed, otherwise false.
		/// </returns>
		public bool LoopbackRequest(PacketNetworkEndpoints targetEndpoint, LoopbackRequestDataLength dataLength)
		{
			// Any failed loopback read or data mismatch clears this flag. The method reports and
			// continues rather than stopping at the first problem.
			bool pass = true;

			byte usbOneByteWrite = 0;
			ushort usbTwoByteWrite = 0;
			uint usbFourByteWrite = 0;
			ulong usbEightByteWrite = 0;

			// The "Read" variables are set to copies of the sent values. The "Write" variables are
			// then overwritten by the latch Get through ref. So after the exchange, "Write" holds
			// what came back and "Read" holds what was sent.
			byte usbOneByteRead = 0;
			ushort usbTwoByteRead = 0;
			uint usbFourByteRead = 0;
			ulong usbEightByteRead = 0;

			// Generates a random number up to int.MaxValue
			System.Random random = new System.Random();

			#region Randomly Generate Data
			#region Random Data are Generated in Bytes of Specific Lengths
			switch (dataLength)
			{
				#region One Byte Data
				case LoopbackRequestDataLength.OneByte:
					// random.Next() is non-negative and below 2^31. The casts keep only the low
					// bits, so one- and two-byte data cover their full range, while four-byte data
					// never sets the top bit.
					usbOneByteWrite = (byte)random.Next();
					usbOneByteRead = usbOneByteWrite;
					break;
				#endregion

				#region Two Byte Data
				case LoopbackRequestDataLength.TwoByte:
					usbTwoByteWrite = (ushort)random.Next();
					usbTwoByteRead = usbTwoByteWrite;
					break;
				#endregion

				#region Four Byte Data
				case LoopbackRequestDataLength.FourByte:
					usbFourByteWrite = (uint)random.Next();
					usbFourByteRead = usbFourByteWrite;
					break;
				#endregion

				#region Eight Byte Data
				case LoopbackRequestDataLength.EightByte:
					// Three 31-bit values are packed by shifting 31 bits twice. The third value
					// fills bits 0-30 and the second fills bits 31-61. Only the low 2 bits of the
					// first value survive, in bits 62-63, because the rest is shifted past bit 63.
					usbEightByteWrite = (ulong)random.Next();
					usbEightByteWrite <<= 31;
					usbEightByteWrite |= (uint)random.Next();
					usbEightByteWrite <<= 31;
					usbEightByteWrite |= (uint)random.Next();

					usbEightByteRead = usbEightByteWrite;
					break;
				#endregion
			}
			#endregion
			#endregion

			#region Execute Loopback Request on Latch Read
			// A ReadOnWrite latch is read with the send buffer passed by ref. The sent value and
			// the returned value both pass through the same variable.
			switch (targetEndpoint)
			{
				#region PSoC A
				case PacketNetworkEndpoints.PSoCA:
					#region One Byte Data
					// The width of the variable passed to Get selects how many bytes take part in
					// the exchange. Each length needs its own branch with the matching integer
					// type.
					if (dataLength == LoopbackRequestDataLength.OneByte)
					{
						if (!ml_PSoCALoopback.Get(ref usbOneByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCALoopback" +
									" latch read failed, one byte data");
							pass = false;
						}
					}
					#endregion

					#region Two Byte Data
					else if (dataLength == LoopbackRequestDataLength.TwoByte)
					{
						if (!ml_PSoCALoopback.Get(ref usbTwoByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCALoopback" +
									" latch read failed, two byte data");
							pass = false;
						}
					}
					#endregion

					#region Four Byte Data
					else if (dataLength == LoopbackRequestDataLength.FourByte)
					{
						if (!ml_PSoCALoopback.Get(ref usbFourByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCALoopback" +
									" latch read failed, four byte data");
							pass = false;
						}
					}
					#endregion

					#region Eight Byte Data
					else if (dataLength == LoopbackRequestDataLength.EightByte)
					{
						if (!ml_PSoCALoopback.Get(ref usbEightByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCALoopback" +
									" latch read failed, eight byte data");
							pass = false;
						}
					}
					#endregion
					break;
				#endregion
				#region PSoC D
				case PacketNetworkEndpoints.PSoCD:
					#region One Byte Data
					if (dataLength == LoopbackRequestDataLength.OneByte)
					{
						if (!ml_PSoCDLoopback.Get(ref usbOneByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCDLoopback" +
									" latch read failed, one byte data");
							pass = false;
						}
					}
					#endregion

					#region Two Byte Data
					else if (dataLength == LoopbackRequestDataLength.TwoByte)
					{
						if (!ml_PSoCDLoopback.Get(ref usbTwoByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCDLoopback" +
									" latch read failed, two byte data");
							pass = false;
						}
					}
					#endregion

					#region Four Byte Data
					else if (dataLength == LoopbackRequestDataLength.FourByte)
					{
						if (!ml_PSoCDLoopback.Get(ref usbFourByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCDLoopback" +
									" latch read failed, four byte data");
							pass = false;
						}
					}
					#endregion

					#region Eight Byte Data
					else if (dataLength == LoopbackRequestDataLength.EightByte)
					{
						if (!ml_PSoCDLoopback.Get(ref usbEightByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCDLoopback" +
									" latch read failed, eight byte data");
							pass = false;
						}
					}
					#endregion
					break;
				#endregion
				#region PSoC MA
				case PacketNetworkEndpoints.PSoCMA:
					#region One Byte Data
					if (dataLength == LoopbackRequestDataLength.OneByte)
					{
						if (!ml_PSoCMALoopback.Get(ref usbOneByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCMALoopback" +
									" latch read failed, one byte data");
							pass = false;
						}
					}
					#endregion

					#region Two Byte Data
					else if (dataLength == LoopbackRequestDataLength.TwoByte)
					{
						if (!ml_PSoCMALoopback.Get(ref usbTwoByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCMALoopback" +
									" latch read failed, two byte data");
							pass = false;
						}
					}
					#endregion

					#region Four Byte Data
					else if (dataLength == LoopbackRequestDataLength.FourByte)
					{
						if (!ml_PSoCMALoopback.Get(ref usbFourByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCMALoopback" +
									" latch read failed, four byte data");
							pass = false;
						}
					}
					#endregion

					#region Eight Byte Data
					else if (dataLength == LoopbackRequestDataLength.EightByte)
					{
						if (!ml_PSoCMALoopback.Get(ref usbEightByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCMALoopback" +
									" latch read failed, eight byte data");
							pass = false;
						}
					}
					#endregion
					break;
				#endregion
				#region PSoC MD
				case PacketNetworkEndpoints.PSoCMD:
					#region One Byte Data
					if (dataLength == LoopbackRequestDataLength.OneByte)
					{
						if (!ml_PSoCMDLoopback.Get(ref usbOneByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCMDLoopback" +
									" latch read failed, one byte data");
							pass = false;
						}
					}
					#endregion

					#region Two Byte Data
					else if (dataLength == LoopbackRequestDataLength.TwoByte)
					{
						if (!ml_PSoCMDLoopback.Get(ref usbTwoByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCMDLoopback" +
									" latch read failed, two byte data");
							pass = false;
						}
					}
					#endregion

					#region Four Byte Data
					else if (dataLength == LoopbackRequestDataLength.FourByte)
					{
						if (!ml_PSoCMDLoopback.Get(ref usbFourByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCMDLoopback" +
									" latch read failed, four byte data");
							pass = false;
						}
					}
					#endregion

					#region Eight Byte Data
					else if (dataLength == LoopbackRequestDataLength.EightByte)
					{
						if (!ml_PSoCMDLoopback.Get(ref usbEightByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - PSoCMDLoopback" +
									" latch read failed, eight byte data");
							pass = false;
						}
					}
					#endregion
					break;
				#endregion
				#region V6
				case PacketNetworkEndpoints.V6:
					#region One Byte Data
					if (dataLength == LoopbackRequestDataLength.OneByte)
					{
						if (!ml_V6Loopback.Get(ref usbOneByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - V6Loopback" +
									" latch read failed, one byte data");
							pass = false;
						}
					}
					#endregion

					#region Two Byte Data
					else if (dataLength == LoopbackRequestDataLength.TwoByte)
					{
						if (!ml_V6Loopback.Get(ref usbTwoByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - V6Loopback" +
									" latch read failed, two byte data");
							pass = false;
						}
					}
					#endregion

					#region Four Byte Data
					else if (dataLength == LoopbackRequestDataLength.FourByte)
					{
						if (!ml_V6Loopback.Get(ref usbFourByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - V6Loopback" +
									" latch read failed, four byte data");
							pass = false;
						}
					}
					#endregion

					#region Eight Byte Data
					else if (dataLength == LoopbackRequestDataLength.EightByte)
					{
						if (!ml_V6Loopback.Get(ref usbEightByteWrite))
						{
							insertError(ReportEnumType.InternalFailure,
									"Aif255Diagnostics::LoopbackRequest() - V6Loopback" +
									" latch read failed, eight byte data");
							pass = false;
						}
					}
					#endregion
					break;
					#endregion
			}
			#endregion

			#region Compare Loopback Request Data
			// Only the variable pair for the requested length is compared. The other pairs are
			// left at 0 and do not affect the result.
			switch (dataLength)
			{
				#region One Byte Data
				case LoopbackRequestDataLength.OneByte:
					if (usbOneByteWrite != usbOneByteRead)
					{
						insertError(ReportEnumType.InternalFailure,
								string.Format("Aif255Diagnostics::LoopbackRequest() -" +
								" {0} one byte return data, 0x{1,10:X}, does not match sent data," +
								" 0x{2,10:X}", targetEndpoint, usbOneByteWrite.ToString(),
								usbOneByteRead.ToString()));
						pass = false;
					} // if (fail one byte compare)
					break;
				#endregion

				#region Two Byte Data
				case LoopbackRequestDataLength.TwoByte:
					if (usbTwoByteWrite != usbTwoByteRead)
					{
						insertError(ReportEnumType.InternalFailure,
								string.Format("Aif255Diagnostics::LoopbackRequest() -" +
								" {0} two byte return data, 0x{1,10:X}, does not match sent data," +
								" 0x{2,10:X}", targetEndpoint, usbTwoByteWrite.ToString(),
								usbTwoByteRead.ToString()));
						pass = false;
					} // if (fail two byte compare)
					break;
				#endregion

				#region Four Byte Data
				case LoopbackRequestDataLength.FourByte:
					if (usbFourByteWrite != usbFourByteRead)
					{
						insertError(ReportEnumType.InternalFailure,
								string.Format("Aif255Diagnostics::LoopbackRequest() -" +
								" {0} four byte return data, 0x{1,10:X}, does not match sent data," +
								" 0x{2,10:X}", targetEndpoint, usbFourByteWrite.ToString(),
								usbFourByteRead.ToString()));
						pass = false;
					} // if (fail four byte compare)
					break;
				#endregion

				#region Eight Byte Data
				case LoopbackRequestDataLength.EightByte:
					if (usbEightByteWrite != usbEightByteRead)
					{
						insertError(ReportEnumType.InternalFailure,
								string.Format("Aif255Diagnostics::LoopbackRequest() -" +
								" {0} eight byte return data, 0x{1,10:X}, does not match sent data," +
								" 0x{2,10:X}", targetEndpoint, usbEightByteWrite.ToString(),
								usbEightByteRead.ToString()));
						pass = false;
					} // if (fail eight byte compare)
					break;
				#endregion
			}
			#endregion

			return pass;
		} // LoopbackRequest
		
		/// <summary>
		///		Updates the latch reporting packets sent back to the host.
		/// </summary>
		/// <param name="buffer">
		///		Buffer for packet network to save to return buffer.
		/// </param>
		public void ReadFromPacketNetwork(byte[] buffer)
		{
			// On each attempt the latch fills the caller's buffer in place. The
			// ml_ReadFromPacketNetwork latch is declared 24 bytes wide, so the buffer is expected
			// to hold at least that many. After 10 failures the buffer keeps whatever it held
			// before and nothing is thrown.
			for (int lp = 0; lp < 10; lp++)
			{
				if (ml_ReadFromPacketNetwork.Get(buffer))
				{
					break;
				}
				insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::ReadFromPacketNetwork() - Latch read failed");
				SystemTimer.Tarry(0.25);
			}
		} // ReadFromPacketNetwork

		/// <summary>
		///		Sends a custom packet over the packet network.
		/// </summary>
		/// <param name="buffer">
		///		Packet network array to send.
		/// </param>
		public void WriteToPacketNetwork(byte[] buffer)
		{
			// The same bounded retry is used here: up to 10 writes with a 0.25 s pause and a
			// report per failure. The ml_WriteToPacketNetwork latch is declared 12 bytes wide.
			for (int lp = 0; lp < 10; lp++)
			{
				if (ml_WriteToPacketNetwork.Set(buffer))
				{
					break;
				}
				insertError(ReportEnumType.InternalFailure, "Aif255Diagnostics::WriteToPacketNetwork() - Latch write failed");
				SystemTimer.Tarry(0.25);
			}
		} // WriteToPacketNetwork
		#endregion

	} // class Aif255Diagnostics
} // namespace HADS
