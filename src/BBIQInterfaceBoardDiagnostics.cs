/*
 * Exposes eleven diagnostic ADC readings as analog debug testpoints: probe-ID voltages,
 * differential monitor voltages and front-panel LED currents. Each getter reads a raw integer from
 * its latch and scales it with one of three conversion helpers, and a null or unbound latch reads
 * as 0. Bind must run first, and every latch field must be assigned before it because Bind calls
 * each one directly.
 */
using Agilent.Physics;
using Agilent.SAPhysics;

namespace HADS
{
	public class BBIQInterfaceBoardDiagnostics : LogicalMeasHW
	{
		#region Constructors
		public BBIQInterfaceBoardDiagnostics()
		{

		}
		#endregion

		#region Data
		public Latch DiagIProbeIdAdcLatch;
		public Latch DiagQProbeIdAdcLatch;
		public Latch DiagIBarProbeIdAdcLatch;
		public Latch DiagQBarProbeIdAdcLatch;

		public Latch DiagIPositiveDiffMonitorAdcLatch;
		public Latch DiagINegativeDiffMonitorAdcLatch;

		public Latch DiagQPositiveDiffMonitorAdcLatch;
		public Latch DiagQNegativeDiffMonitorAdcLatch;

        public Latch DiagIFrontPanelLEDCurrentMonitorAdcLatch;
        public Latch DiagQFrontPanelLEDCurrentMonitorAdcLatch;
        public Latch DiagCalFrontPanelLEDCurrentMonitorAdcLatch;
		#endregion // Data

		#region Properties

		/// <summary>
		/// Each testpoint only reads and scales; none of them writes hardware.
		/// </summary>
		[AnalogDebugTestpoint("IProbeIdVoltageVolts")]
		public virtual double IProbeIdVoltageVolts
		{
			get
			{
				return GetProbeIdReadingInVolts(DiagIProbeIdAdcLatch);
			}
		}

		[AnalogDebugTestpoint("QProbeIdVoltageVolts")]
		public virtual double QProbeIdVoltageVolts
		{
			get
			{
				return GetProbeIdReadingInVolts(DiagQProbeIdAdcLatch);
			}
		}

		[AnalogDebugTestpoint("IBarProbeIdVoltageVolts")]
		public virtual double IBarProbeIdVoltageVolts
		{
			get
			{
				return GetProbeIdReadingInVolts(DiagIBarProbeIdAdcLatch);
			}
		}

		[AnalogDebugTestpoint("QBarProbeIdVoltageVolts")]
		public virtual double QBarProbeIdVoltageVolts
		{
			get
			{
				return GetProbeIdReadingInVolts(DiagQBarProbeIdAdcLatch);
			}
		}

		[AnalogDebugTestpoint("IPositiveDiffMonitorVoltageVolts")]
		public virtual double IPositiveDiffMonitorVoltageVolts
		{
			get
			{
				return GetDifferentialMonitorReadingInVolts(DiagIPositiveDiffMonitorAdcLatch);
			}
		}

		[AnalogDebugTestpoint("INegativeDiffMonitorVoltageVolts")]
		public virtual double INegativeDiffMonitorVoltageVolts
		{
			get
			{
				return GetDifferentialMonitorReadingInVolts(DiagINegativeDiffMonitorAdcLatch);
			}
		}

		[AnalogDebugTestpoint("QPositiveDiffMonitorVoltageVolts")]
		public virtual double QPositiveDiffMonitorVoltageVolts
		{
			get
			{
				return GetDifferentialMonitorReadingInVolts(DiagQPositiveDiffMonitorAdcLatch);
			}
		}

		[AnalogDebugTestpoint("QNegativeDiffMonitorVoltageVolts")]
		public virtual double QNegativeDiffMonitorVoltageVolts
		{
			get
			{
				return GetDifferentialMonitorReadingInVolts(DiagQNegativeDiffMonitorAdcLatch);
			}
		}

		[AnalogDebugTestpoint("IFrontPanelLEDCurrentMonitorAmps")]
		public virtual double IFrontPanelLEDCurrentMonitorAmps
		{
			get
			{
				return GetLEDCurrentReadingInAmps(DiagIFrontPanelLEDCurrentMonitorAdcLatch);
			}
		}

        [AnalogDebugTestpoint("QFrontPanelLEDCurrentMonitorAmps")]
        public virtual double QFrontPanelLEDCurrentMonitorAmps
        {
            get
            {
                return GetLEDCurrentReadingInAmps(DiagQFrontPanelLEDCurrentMonitorAdcLatch);
            }
        }

        [AnalogDebugTestpoint("CalFrontPanelLEDCurrentMonitorAmps")]
        public virtual double CalFrontPanelLEDCurrentMonitorAmps
        {
            get
            {
                return GetLEDCurrentReadingInAmps(DiagCalFrontPanelLEDCurrentMonitorAdcLatch);
            }
        }

		#endregion // Properties

		#region Interface Methods

		public override void Bind(HardwareManager hardwareManager)
		{
			DiagIProbeIdAdcLatch.Bind(hardwareManager);
			DiagQProbeIdAdcLatch.Bind(hardwareManager);
			DiagIBarProbeIdAdcLatch.Bind(hardwareManager);
			DiagQBarProbeIdAdcLatch.Bind(hardwareManager);

			DiagIPositiveDiffMonitorAdcLatch.Bind(hardwareManager);
			DiagINegativeDiffMonitorAdcLatch.Bind(hardwareManager);

			DiagQPositiveDiffMonitorAdcLatch.Bind(hardwareManager);
			DiagQNegativeDiffMonitorAdcLatch.Bind(hardwareManager);

			DiagIFrontPanelLEDCurrentMonitorAdcLatch.Bind(hardwareManager);
			DiagQFrontPanelLEDCurrentMonitorAdcLatch.Bind(hardwareManager);
			DiagCalFrontPanelLEDCurrentMonitorAdcLatch.Bind(hardwareManager);		
		}

		#endregion // Interface Methods

		#region Methods
		/// <summary>
		/// Uses 1.22e-3 V per count, so 1000 counts gives 1.22 V.
		/// </summary>
		private double GetProbeIdReadingInVolts(Latch latch)
		{
			double value = 0.0;
			if ((latch != null) && latch.Bound)
			{
				int lsb = 0;
				// The raw count is read as a signed int before scaling.
				latch.Get(ref lsb);
				value = ((double)lsb) * 1.22e-3;
			}

			return value;
		}

		/// <summary>
		/// Uses 5/4096 V per count, so 2048 counts gives 2.5 V.
		/// </summary>
		private double GetDifferentialMonitorReadingInVolts(Latch latch)
		{
			double value = 0;
			if ((latch != null) && latch.Bound)
			{
				int lsb = 0;
				latch.Get(ref lsb);
				value = ((double)lsb) * (1.0 * 5);
                value = value / 4096;       
			}
			return value;
		}

		/// <summary>
		/// Uses 0.122/1000 = 1.22e-4 A per count, so 1000 counts gives 0.122 A.
		/// </summary>
		private double GetLEDCurrentReadingInAmps(Latch latch)
		{
			double value = 0.0;
			if ((latch != null) && latch.Bound)
			{
				int lsb = 0;
				latch.Get(ref lsb);

				value = ((double)lsb) * 1.22e-1 / 1000.0;
			}

			return value;
		}

		#endregion // Methods

	}
}
