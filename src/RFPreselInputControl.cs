/*
 * Drives the preselector input hardware through latches: the preamp and noise-source switches, a
 * DDS, the overload threshold DACs and an interrupt status register. Most setters write a latch
 * only when the value changes, but they also write when m_sync is true, which Init uses to push
 * every default once. Overload reporting takes two calls in order: QueryRFPreselOverloadStatus
 * sets sticky flags from the status bits. ReportRFPreselOverloadStatus then turns changes in those
 * flags into set or clear calls on the status reporter, and clears both the hardware status and
 * the flags. Bind must run before Init or any latch access.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Timing;


namespace HADS
{
	/// <summary>
	/// Summary description for RFPreselInputControl.
	/// Software object for controlling the RFPreselInputControl
	/// hardware object.
	/// </summary>

	public class RFPreselInputControl: LogicalMeasHW
	{
		public Latch CondPreampLatch, RadPreampLatch, NoiseSourceLatch;
		public Latch DDSPowerUpLatch, DDSResetLatch, DDSControlFunction1, DDSControlFunction2,
			DDSFrequencyTuning, DDSIOUpdate;
		public Latch InterruptsStatusLatch, SRQ_StatusLatch, InterruptsEnableLatch,
			SRQ_EnableLatch, InterruptsClearLatch, Reset_OVLD_Conducted, Reset_OVLD_Radiated;
		public Latch ConductedOverloadDacLatch, RadiatedOverloadDacLatch;

		protected bool m_rfpreselPreampState;
		protected bool m_rfpreselNoiseSourceState;
		protected bool m_DDSPowerOn;
		protected double m_DDSFrequency = 0.0;  // in Hz
		protected int m_CondOvdDac;
		protected int m_RadOvdDac;


		/// <summary>
		/// Sticky flags with three entries: index 0 is a conducted or radiated overload, 1 is a
		/// bypass switch error and 2 is an RF2 switch error. They are set only by
		/// QueryRFPreselOverloadStatus and reset only by ReportRFPreselOverloadStatus.
		/// </summary>
		protected bool[] m_InterruptErrorRegister;
		/// <summary>
		/// The state last passed to the status reporter for each index, so each condition is
		/// reported once when it starts and once when it ends.
		/// </summary>
		protected bool[] m_PreviousInterruptErrorRegister;
		protected bool m_rfpreselectorOverloaded;
		/// <summary>
		/// Bit values as read from InterruptStatusRegister; several can be set at once, for example
		/// 0x3 is both overload bits.
		/// </summary>
		[Flags]
		public enum OverloadStatusBitsRegister: int
		{
			ConductedOverloadINT = 1,
			RadiatedOverloadINT = 2,
			BypassSWErrorINT = 4,
			RF2SWErrorINT = 8
		};

		public RFPreselInputControl() : base()
		{
			// ctor
			m_StatusReporter = StatusReporter.Instance;

			// initialize error registers
			m_InterruptErrorRegister = new bool[3];
			m_PreviousInterruptErrorRegister = new bool[3];
		}

		public virtual int RadiatedOverloadThreshold
		{
			get
			{
				// When the DAC latch exists, the getter reads it back and refreshes the cache;
				// otherwise it returns the last value that was set.
				if (RadiatedOverloadDacLatch != null)
				{
					int threshold = 0;
					RadiatedOverloadDacLatch.Get(ref threshold);
					m_RadOvdDac = threshold;
				}
				return m_RadOvdDac;
			}
			set
			{
				// Nothing is written when the value is unchanged or the latch is absent, and in
				// the latter case the cache is not updated either. The interrupt status is cleared
				// before the new threshold is written.
				if (m_RadOvdDac != value && RadiatedOverloadDacLatch != null)
				{
					InterruptStatusClear();
					RadiatedOverloadDacLatch.Set(value);
					m_RadOvdDac = value;
				}
			}
		}

		public virtual int ConductedOverloadThreshold
		{
			get
			{
				if (ConductedOverloadDacLatch != null)
				{
					int threshold = 0;
					ConductedOverloadDacLatch.Get(ref threshold);
					m_CondOvdDac = threshold;
				}
				return m_CondOvdDac;
			}
			set
			{
				if (m_CondOvdDac != value && ConductedOverloadDacLatch != null)
				{
					InterruptStatusClear();
					ConductedOverloadDacLatch.Set(value);
					m_CondOvdDac = value;
				}
			}
		}

		/// <summary>
		/// RFPreselPreampState
		/// </summary>
		public virtual bool RFPreselPreampState
		{
			get
			{
				return m_rfpreselPreampState;
			}
			set
			{
				// m_sync forces a rewrite of an unchanged state. Both preamp latches always switch
				// together, followed by a 20 ms settle.
				if (m_rfpreselPreampState != value || m_sync)
				{
					m_rfpreselPreampState = value;
					if (m_rfpreselPreampState == true)
					{
						CondPreampLatch.Set(1);
						RadPreampLatch.Set(1);
					}
					else
					{
						CondPreampLatch.Set(0);
						RadPreampLatch.Set(0);
					}
					SystemTimer.Tarry(0.02); // Approx 18ms
				}
			}
		}

		/// <summary>
		/// RFPreselNoiseSourceState
		/// </summary>
		public bool RFPreselNoiseSourceState
		{
			get
			{
				return m_rfpreselNoiseSourceState;
			}
			set
			{
				if (m_rfpreselNoiseSourceState != value || m_sync)
				{
					m_rfpreselNoiseSourceState = value;
					if (m_rfpreselNoiseSourceState == true)
					{
						NoiseSourceLatch.Set(1);
					}
					else
					{
						NoiseSourceLatch.Set(0);
					}
				}
			}
		}

		/// <summary>
		/// DDSPowerOn
		/// </summary>
		public bool DDSPowerOn
		{
			get
			{
				return m_DDSPowerOn;
			}
			set
			{
				if (m_DDSPowerOn != value || m_sync)
				{
					m_DDSPowerOn = value;
					if (m_DDSPowerOn == true)
					{
						DDSPowerUpLatch.Set(1);
						// Powering on waits 300 ms and then runs ResetDDS and ConfigureDDS, so
						// every power-up leaves the DDS reset and configured. This setter has no
						// null checks, so the DDS latches must be bound.
						SystemTimer.Tarry(0.030*10);  // 300ms
						ResetDDS();
						ConfigureDDS();
					}
					else
					{
						DDSPowerUpLatch.Set(0);
						SystemTimer.Tarry(0.030 * 10);  // 300ms
					}
				}
			}
		}

		/// <summary>
		/// DDSFrequency
		/// </summary>
		public double DDSFrequency
		{
			get
			{
				return m_DDSFrequency;
			}
			set
			{
				double dblFrequency = value;

				// Don't allow input above to exceed max tuning range
				if (dblFrequency > 60.0e6)
				{
					dblFrequency = 60.0e6;
				}
				else if (dblFrequency < 0.0)
				{
					dblFrequency = 0.0;
				}

				// The tuning word is f / 200 MHz * 2^32, truncated. Worked example: 10 MHz gives
				// 0.05 * 4294967296 = 214748364. The 60 MHz clamp gives 1288490188, which still
				// fits in an int.
				int intFrequencyTuningWord = (int)((dblFrequency / 200.0e6) * 4294967296.0);
				DDSFrequencyTuning.Set(intFrequencyTuningWord);
				m_DDSFrequency = dblFrequency;
				SystemTimer.Tarry(0.010);  // Approx 10ms
			}
		}

		/// <summary>
		/// RFPreselectorOverloaded
		/// </summary>
		public bool RFPreselectorOverloaded
		{
			get
			{
				return m_rfpreselectorOverloaded;
			}
			set
			{
				m_rfpreselectorOverloaded = value;
			}

		}

		/// <summary>
		/// InterruptStatusRegister
		/// </summary>
		public uint InterruptStatusRegister
		{
			get
			{
				uint intValue = 0;
				// Returns 0 when the latch is absent or unbound, which QueryRFPreselOverloadStatus
				// reads as no interrupts.
				if (InterruptsStatusLatch != null && InterruptsStatusLatch.Bound)
					InterruptsStatusLatch.Get(ref intValue);
				return intValue;
			}
		}

		/// <summary>
		/// Bind the physical port
		/// </summary>
		/// <param name="hwMgr">the hardware manager</param>
		public override void Bind(HardwareManager hwMgr)
		{
			// Only the preamp and overload DAC latches may be null here; every other latch is
			// dereferenced directly.
			if (CondPreampLatch != null)
				CondPreampLatch.Bind(hwMgr);
			if (RadPreampLatch != null)
				RadPreampLatch.Bind(hwMgr);

			Reset_OVLD_Conducted.Bind(hwMgr);
			Reset_OVLD_Radiated.Bind(hwMgr);
			InterruptsStatusLatch.Bind(hwMgr);
			SRQ_StatusLatch.Bind(hwMgr);
			InterruptsEnableLatch.Bind(hwMgr);
			SRQ_EnableLatch.Bind(hwMgr);
			InterruptsClearLatch.Bind(hwMgr);
			NoiseSourceLatch.Bind(hwMgr);
			DDSPowerUpLatch.Bind(hwMgr);
			DDSResetLatch.Bind(hwMgr);
			DDSControlFunction1.Bind(hwMgr);
			DDSControlFunction2.Bind(hwMgr);
			DDSFrequencyTuning.Bind(hwMgr);
			DDSIOUpdate.Bind(hwMgr);
			if (ConductedOverloadDacLatch != null)
				ConductedOverloadDacLatch.Bind(hwMgr);
			if (RadiatedOverloadDacLatch != null)
				RadiatedOverloadDacLatch.Bind(hwMgr);
		}

		public override void Init()
		{
			// The flag arrays are replaced, so previously reported conditions are forgotten
			// without calling the reporter's clear methods. With m_sync on, the preamp is written
			// off. The DDS is switched on and then off, which runs the full reset and configure
			// sequence and leaves it powered down, costing roughly 630 ms in waits.
			m_InterruptErrorRegister = new bool[3];
			m_PreviousInterruptErrorRegister = new bool[3];
			m_sync = true;
			RFPreselPreampState = false;
			DDSPowerOn = true;
			DDSPowerOn = false;
			DisableInterrupts();
			m_sync = false;
		}

		/// <summary>
		/// Disables all interrupts.  May need to override in subclasses.
		/// </summary>
		public void DisableInterrupts()
		{
			if (InterruptsEnableLatch != null && InterruptsEnableLatch.Bound)
				InterruptsEnableLatch.Set(0x0u);
		}

		public void ResetDDS()
		{
			// The reset line is pulsed high and then low, followed by a 10 ms wait.
			DDSResetLatch.Set(1);
			DDSResetLatch.Set(0);
			SystemTimer.Tarry(0.010);  // ~10ms
		}

		public void ConfigureDDS()
		{
			// Set control latches for ASK Modulation
			DDSControlFunction1.Set(0x0202);
			// The control words are written first; they are followed by the IO update pulse below.
			DDSControlFunction2.Set(0xa0);
			SystemTimer.Tarry(0.010);  // ~10ms

			// Pulse IO Update Signal
			DDSIOUpdate.Set(1);
			DDSIOUpdate.Set(0);
			SystemTimer.Tarry(0.010);  // ~10ms
		}

		public void ResetHardwareOverload()
		{
			// Each reset line is pulsed 1 then 0, and the pulse is skipped if that line is absent
			// or unbound.
			if (Reset_OVLD_Conducted != null && Reset_OVLD_Conducted.Bound)
			{
				Reset_OVLD_Conducted.Set(1);
				Reset_OVLD_Conducted.Set(0);
			}
			if (Reset_OVLD_Radiated != null && Reset_OVLD_Radiated.Bound)
			{
				Reset_OVLD_Radiated.Set(1);
				Reset_OVLD_Radiated.Set(0);
			}
		}

		public void InterruptStatusClear()
		{
			// Does nothing when the clear latch is absent or unbound.
			if (InterruptsClearLatch != null && InterruptsClearLatch.Bound)
				InterruptsClearLatch.Set(0xFF);
		}

		public void ReportRFPreselOverloadStatus()
		{
			// Each of the three indexes is edge-triggered: the reporter's set call is made only
			// when a flag rises from its previous state, and the clear call only when it falls.
			// Example: two Query/Report cycles that both see an overload call SetRFPreselOverload
			// once; the first later cycle without the bit calls ClearRFPreselOverload.
			if (m_InterruptErrorRegister[0])
			{
				if (m_PreviousInterruptErrorRegister[0] == false)
				{
					m_StatusReporter.SetRFPreselOverload();
					m_PreviousInterruptErrorRegister[0] = true;
				}
			}
			else if (m_PreviousInterruptErrorRegister[0])
			{
				m_StatusReporter.ClearRFPreselOverload();
				m_PreviousInterruptErrorRegister[0] = false;
			}

			if (m_InterruptErrorRegister[1])
			{
				if (m_PreviousInterruptErrorRegister[1] == false)
				{
					m_StatusReporter.SetRFPreselBypassSwitchError();
					m_PreviousInterruptErrorRegister[1] = true;
				}
			}
			else if (m_PreviousInterruptErrorRegister[1] == true)
			{
				m_StatusReporter.ClearRFPreselBypassSwitchError();
				m_PreviousInterruptErrorRegister[1] = false;
			}
			if (m_InterruptErrorRegister[2])
			{
				if (m_PreviousInterruptErrorRegister[2] == false)
				{
					m_StatusReporter.SetRFPreselRF2SwitchError();
					m_PreviousInterruptErrorRegister[2] = true;
				}
			}
			else if (m_PreviousInterruptErrorRegister[2])
			{
				m_StatusReporter.ClearRFPreselRF2SwitchError();
				m_PreviousInterruptErrorRegister[2] = false;
			}
			// After reporting, the hardware status is cleared and the flags are reset, so the next
			// query reflects only interrupts raised since this point.
			InterruptStatusClear();
			for (int intRegister = 0; intRegister < 3; intRegister++)
			{
				m_InterruptErrorRegister[intRegister] = false;
			}
		}


		/// <summary>
		/// Queries the interrupt status register.
		/// </summary>
		public virtual void QueryRFPreselOverloadStatus()
		{
			uint intValue = InterruptStatusRegister;
			// Either overload bit maps to index 0. Example: a value of 0x5 sets indexes 0 and 1.
			// RFPreselectorOverloaded follows only the current read, while the flags are only ever
			// set here, never cleared.
			if (((intValue & (uint)OverloadStatusBitsRegister.ConductedOverloadINT) > 0) ||
				((intValue & (uint)OverloadStatusBitsRegister.RadiatedOverloadINT) > 0))
			{
				m_InterruptErrorRegister[0] = true;
				RFPreselectorOverloaded = true;
			}
			else
			{
				RFPreselectorOverloaded = false;
			}
			if ((intValue & (uint)OverloadStatusBitsRegister.BypassSWErrorINT) > 0)
				m_InterruptErrorRegister[1] = true;
			if ((intValue & (uint)OverloadStatusBitsRegister.RF2SWErrorINT) > 0)
				m_InterruptErrorRegister[2] = true;
		}
	}
}
