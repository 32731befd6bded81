using System;
using System.Linq;
using Agilent.Physics;

using System.Diagnostics;
using System.Xml.Serialization;

using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace HADS.SigAcq
{
	/// <summary>
	/// Class T2AdcSystem, is based on AdcSystem with that class's exposed interface. This class hides all
	/// hardware access mechanisms as it is intended to sit between the user and the hardware instances. At the
	/// same time, it is only the user interface that should be in opertional use, which makes sense - this
	/// should all be completely transparent!
	/// </summary>
	public class T2AdcSystem : AdcSystem
	{
        private enum CalFileNumbers
        {
            FaultDetectiveFileNum = 501,
        }

		private ILBControl m_BusCtrl;
		private EventHandler m_EventHandler;

		// the Latches of interest
		public Latch ml_SyncClockSource;
		public Latch ml_ILBctrlVersion;

        public Latch InterruptsStatusLatch;
        public Latch InterruptsEnableLatch;
        public Latch InterruptsClearLatch;

		// Dither stuff
		public Latch ml_DitherState;
		public Latch ml_SoftReset;

		public Latch RealTimeStatusLatch;

		/// <summary>
		/// Dither gain DAC latch
		/// </summary>
		public Latch ml_DitherGainDAC;

		public EepromLatch ml_FaultDetLatch;
		public EepromLatch ml_JTAGioPort;

		public Latch ml_Dif40Adc2Gain;

		private const double sm_SampleClockRate = 1.0e8;

        protected enum ProgSupport
        {
            FirstProgramableVersion = 0x11
        }

        protected enum RtStatus
		{
			RtSNSconnected = 1
		}


		/// <summary>
		/// Constructor for AdcSystem class - Exposed since it is serializable
		/// </summary>
		public T2AdcSystem()
		{
			m_BusCtrl = null;
			m_EventHandler = null;
		}

        /// <summary>
        /// Dither state, on or off
        /// </summary>
        public override Boolean DitherOn
        {
            get
            {
            // The corresponding Register value
				Byte serialData = 0;
                if (this.ml_DitherState != null && this.ml_DitherState.Bound)
                {
                    this.ml_DitherState.Get(ref serialData);
                }

                // When the latch is unbound this reads as off.
                return serialData != 0;
            }
            set
            {
                if (this.ml_DitherState != null && this.ml_DitherState.Bound)
                {
                    byte oldValue = 0;
                    byte newValue = (byte)(value ? 1 : 0);

                    this.ml_DitherState.Get(ref oldValue);
                    // The write is skipped when the value is unchanged, so the hardware sees
                    // writes only on real changes.
                    if (oldValue != newValue)
                    {
                        this.ml_DitherState.Set(newValue);
                    }
                }
            }
        }

		/// <summary>
		/// The dither gain doesn't have an API as such, but turns out to be important, so add one
		/// </summary>
		public override int DitherGainDAC
		{
			get
			{
                // When the latch is unbound, int.MaxValue is returned as the sign that no value
                // was read.
                int serialData = int.MaxValue;

				if (this.ml_DitherGainDAC != null && this.ml_DitherGainDAC.Bound)
				{
					this.ml_DitherGainDAC.Get(ref serialData);
				}

				return serialData;
			}
			set
			{
				if (this.ml_DitherGainDAC != null && this.ml_DitherGainDAC.Bound)
				{
                    int oldValue = 0;

                    this.ml_DitherGainDAC.Get(ref oldValue);
                    if (oldValue != value)
                    {
                        this.ml_DitherGainDAC.Set(value);
                    }
				}
			}
		}

		/// <summary>
		/// Bind all the latches of interest
		/// </summary>
		/// <param name="hwMgr">target hardware manager item</param>
		public override void Bind(HardwareManager hwMgr)
		{
			InterruptsStatusLatch.Bind(hwMgr);
			InterruptsEnableLatch.Bind(hwMgr);
			InterruptsClearLatch.Bind(hwMgr);

			ml_ILBctrlVersion.Bind(hwMgr);

			RealTimeStatusLatch.Bind(hwMgr);

			ml_FaultDetLatch.Bind(hwMgr);
			ml_JTAGioPort.Bind(hwMgr);

            // Sync clock source
            this.ml_SyncClockSource.Bind(hwMgr);
            
            this.ml_DitherState.Bind(hwMgr);

			// Soft Reset
			ml_SoftReset.Bind(hwMgr);

			this.ml_DitherGainDAC.Bind(hwMgr);

			this.ml_Dif40Adc2Gain.Bind(hwMgr);

			// Subscribe to the ILB controller's SRQ interrupt
			m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
			if (m_BusCtrl != null)
			{
				// The handler is kept so that Shutdown can unsubscribe this same delegate
				// instance.
				m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);
			}

		}

		/// <summary>
		/// Implement the hardware intialization required, Dither and whatever that might be intended in the future. 
		/// WARNING: This API is only called once by composite, specifically as the modules are loaded and this cannot
		/// therefore be reapplied to reset the hardware as a whole!
		/// </summary>
		public override void Init()
		{
			// Latch must be defined...
            if (this.ml_SoftReset != null && this.ml_SoftReset.Bound)
            {
				// Perform the Soft Reset sequence.
                // Down ...

                this.ml_SoftReset.Set(1);

                // Up...
                this.ml_SoftReset.Set(0);
            }

            // SyncClock ...
            if (this.ml_SyncClockSource != null && this.ml_SyncClockSource.Bound)
            {
                // External SyncPort ...
                this.ml_SyncClockSource.Set(1);
            }

			// Ensure all interrupts are switched off
			this.InterruptsEnableLatch.Set((ushort)0);
		}

		/// <summary>
		/// A way to implement any post use cleanup that requires hardware access. Note since it would normally be
		/// at the time that hardware is about to be Disposed off.
		/// </summary>
		public override void Shutdown()
		{
			// Disable the interrupts first
			this.InterruptsEnableLatch.Set((ushort)0);

            // Don't bother about in this situation, since the m_BusCtrl probably won't even have had this object populated!
            if (m_BusCtrl != null && m_EventHandler != null)
            {
                // Removing the delegate stops StatusInterrupt from firing on an instance that has
                // been shut down.
                m_BusCtrl.SRQnInterrupt -= m_EventHandler;
            }
            // And In any case, null it, since we don't need it further
            m_EventHandler = null;
		}

        /// <summary>
        /// Write the cal file; only the fault detective file number is supported.
        /// </summary>
        /// <param name="fileN">Cal File file number</param>
        /// <param name="file">Cal file</param>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
			if ((int)CalFileNumbers.FaultDetectiveFileNum != fileN)
			{
				PhysicsTrace.Trace(TraceEventType.Information, String.Format("T2AdcSystem::WriteCalFile: File number {0} not supported", fileN));
			}
        }

        /// <summary>
        /// Read the cal file; only the fault detective file number is supported.
        /// </summary>
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
			if ((int)CalFileNumbers.FaultDetectiveFileNum != fileN)
			{
				PhysicsTrace.Trace(TraceEventType.Information, String.Format("T2AdcSystem::ReadCalFile: File number {0} not supported", fileN));
			}
        }

		/// <summary>
		/// Interrupt handler assigned to ILBController when ADsystem binds to tell us it is ready.
		/// </summary>
		/// <param name="obj">Which is the Bus controller</param>
		/// <param name="ev">An unused parameter</param>
		public override void StatusInterrupt(object obj, System.EventArgs ev)
		{
			// A zero mask means interrupts were never armed, and then the interrupt is ignored.
			if (m_SRQnMask != 0)
			{
				ushort interruptType = 0;
				InterruptsStatusLatch.Get(ref interruptType);

				// Power (bit value 1), connect (2) or disconnect (4) status leads to handling. Enable is zeroed first so that no
				// further SRQ arrives while the handler debounces.
				if ((interruptType & 0x07) != 0)
				{
					// Disarm Power/Connect interrupt
					InterruptsEnableLatch.Set((ushort)0);

					HandleSRQ(interruptType);
				}


			}
		}

        /// <summary>
        /// Waits for the SNS connection state to be stable, then rearms the interrupts.
        /// </summary>
        /// <param name="SRQstatus">Serial data from the interrupt status register.</param>
		public virtual void HandleSRQ(ushort SRQstatus)
		{
			// Need to debounce the connect event since in the process of connecting, its not infrequent to have loss events that occur
			DelayTimer stableConnectedTimer = new DelayTimer(0.5);
			// Loops until the connection state has held for 0.5 s. Every change restarts the
			// timer, so a bouncing connector keeps this thread here.
			do
			{
				// Check whether we have a new connection by reading the status bits from the hardware register
				bool state = SNSisConnected();
				if (m_PrevConnState != state)
				{
					// The previous state is updated here, so ArmInterrupts sees a settled state.
					m_PrevConnState = state;
					stableConnectedTimer.SetDelay(0.5);
				}
			} while (!stableConnectedTimer.DelayDone());

			// Rearm the SNS connect/disconnect interrupts
			ArmInterrupts(SRQstatus);
		}

		/// <summary>
		/// Provide access of the current state of the SNC connection
		/// </summary>
		public Boolean SNSisConnected()
		{
			ushort serialData = 0;
			RealTimeStatusLatch.Get(ref serialData);
			// Bit 0 of the real-time status register is the sensor-connected flag.
			return (((serialData & (ushort)RtStatus.RtSNSconnected)) != 0);
        }

        /// <summary>
        /// Undecimated sample clock rate
        /// </summary>
        public static Double UndecimatedSampleClockRate
        {
		    // This is 1.0e8, that is 100 MHz before decimation.
		    get { return T2AdcSystem.sm_SampleClockRate; }
        }

		/// <summary>
		/// Instance of this control code revision
		/// </summary>
		public override ushort ControlCodeVersion
		{
			get
			{
				ushort version = 0;
				// Returns 0 when the latch is unbound, so Rev2 and Rev3 then skip arming
				// interrupts.
				if (ml_ILBctrlVersion.Bound)
				{
					ml_ILBctrlVersion.Get(ref version);
				}
				return version;
			}
		}
		public int Dif40Adc2Gain
		{
			set
			{
				if (ml_Dif40Adc2Gain != null && ml_Dif40Adc2Gain.Bound)
				{
                    int oldValue = 0;

                    ml_Dif40Adc2Gain.Get(ref oldValue);
                    
                    if (oldValue != value)
                    {
                        this.ml_Dif40Adc2Gain.Set(value);
                    }
				}
			}
		}


		/// <summary>
		/// Setup interrupt synchronization mechanism
		/// </summary>
		/// <param name="SRQstatus">the serialized value in the Interrupt Register that drives the mechanism</param>
		protected void ArmInterrupts(ushort SRQstatus)
		{

			// Interrupts clear
			InterruptsClearLatch.Set(SRQstatus);

			// The mask is chosen from the present state, so only the opposite transition raises
			// the next interrupt.
			if (SNSisConnected())
			{
				m_SNSConnected = true;
				// Bit value 4 watches for a disconnect.
				m_SRQnMask = 4;			// Watch for a disconnect
				m_StatusReporter.SetSNSConnected();
			}
			else
			{
				// We are disconnected so want to be notified when we connect.
				m_SNSConnected = false;
				// Bit value 2 watches for a connect.
				m_SRQnMask = 2;
				m_StatusReporter.ClearSNSConnected();
			}

			// Enable interrupts if a mask has been chosen
			if (m_SRQnMask != 0)
			{
				// enable the chosen connect/disconnect along with the power interrupt
				InterruptsEnableLatch.Set(m_SRQnMask | 1);
			}

		}

	}
}
