using System;
using Agilent.Metrology.MeasurementSupport;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.PhysicsConstants;

namespace HADS
{
	public class Aif255DualVoltmeterException : System.Exception
	{
		/// <summary>
		/// This is thrown when the latch read or the latch write fails. Read and Align let it propagate
		/// to the caller.
		/// </summary>
		public Aif255DualVoltmeterException(string msg) : base(msg) {}
	}

	/// <summary>
	///		The AIF255 dual voltmeter is a hardware module with two operations.
	///		The first is a trigger and it is the only operation that has a
	///		time domain impact on the system.  The second operation is latch
	///		reads that return the voltmeter values sampled calls on earlier
	///		trigger event. In HADS version 2.3, the dual voltmeter is part
	///		of a hardware pack, the hardware pack does not enforce the 270
	///		nanosecond clock delay mechanism described in the WDS, consequently
	///		the voltmeter has a two call cycle with two reads at different times
	///		to help enforce this clock delay.  In later versions of HADS, this
	///		device has been split back into a monolithic device so the clock
	///		delay can be implemented on a per transaction basis.
	/// </summary>
	public class Aif255DualVoltmeter: LogicalMeasHW
	{
		/// <summary>
		/// The mux, averages and settling time are cached here. They are written to the hardware
		/// only when a setter has marked them changed, not on every read.
		/// </summary>
		private Aif255DualVoltmeterMux m_MuxSetting;
		private double m_NegAdcScale;
		private double m_PosAdcScale;
		private double m_NegAdcOffset;
		private double m_PosAdcOffset;
		private int m_MuxSettlingTime;  // in milliseconds
		private byte m_Averages;
		private bool m_LatchChange;
		private bool m_MuxChange;

		public Latch ml_DualVoltmeterWrite = new Latch(new Latch.Address(0x20),  new
						Latch.Frame(15,10), Latch.ReadWriteMode.Write, 3);
		public Latch ml_DualVoltmeterQuery = new Latch(new Latch.Address(0x20),  new
						Latch.Frame(9,0), Latch.ReadWriteMode.Read, 4);

		/// <summary>
		/// Constructor
		/// </summary>
		public Aif255DualVoltmeter()
		{
			// The default scale spreads 5.5 V over the full 16-bit range: 5.5 / 65536 is about
			// 8.39e-5 V per count. For example, a count of 10000 reads as about 0.839 V until
			// Align replaces it.
			m_PosAdcScale = m_NegAdcScale = (5.5)/(32768.0*2);  // 16 bit signed ADC,
			// converts the raw adc value into volts.
			m_PosAdcOffset = m_NegAdcOffset = 0;  // 0 offset
			m_MuxSetting = Aif255DualVoltmeterMux.ACOM0; // clk 0
			m_MuxSettlingTime = 1;  // in milliseconds
			// Both flags start true so that the first Read always writes the latch, even if no
			// setter was called.
			m_MuxChange = m_LatchChange = true;  // force latch on the first call
			m_Averages = 0;
		} // constructor

		/// <summary>
		///		Binds the latches.
		/// </summary>
		/// <param name="hardwareManager">
		///		Instance of type <see cref="HardwareManager"/> that creates the
		///		paths to the physical device.
		/// </param>
		public override void Bind(HardwareManager hardwareManager)
		{
			ml_DualVoltmeterWrite.Bind(hardwareManager);
			ml_DualVoltmeterQuery.Bind(hardwareManager);
		} // Bind

		/// <summary>
		///		Interface for a single call interface to the dual
		///		voltmeter in the AIF255.
		/// </summary>
		/// <param name="positiveVoltmeter">
		///		Output value for the positive voltage at the instruments
		///		voltmeter input.
		/// </param>
		/// <param name="negativeVoltmeter">
		///		Output value for the negative voltage at the instruments
		///		voltmeter input.
		/// </param>
		public void Read(out double positiveVoltmeter, out double negativeVoltmeter)
		{
			int positiveAdcValue, negativeAdcValue;
			Read(out positiveAdcValue, out negativeAdcValue);
			// Conversion is volts = scale * count - offset. After Align, the offset equals scale *
			// lowCount, so this works out to scale * (count - lowCount), which measures relative
			// to the ACOM2 reference.
			negativeVoltmeter = m_NegAdcScale*negativeAdcValue - m_NegAdcOffset;  // 270 counts = 16mV per AIF spec v2.0
			positiveVoltmeter = m_PosAdcScale*positiveAdcValue - m_PosAdcOffset;

			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Verbose, "Aif255DualVoltmeter.Read() - Negative voltmeter = " + negativeVoltmeter);
			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Verbose, "Aif255DualVoltmeter.Read() - Positive voltmeter = " + positiveVoltmeter);
		} // Read

		/// <summary>
		///		Interface for a single call interface to the dual
		///		voltmeter in the AIF255.
		/// </summary>
		/// <param name="posAdcValue">
		///		Value of the dual voltmeter ADC for the positive analog input
		///		signal.
		/// </param>
		/// <param name="negAdcValue">
		///		Value of the dual voltmeter ADC for the negative analog input
		///		signal.
		/// </param>
		public void Read(out int posAdcValue, out int negAdcValue)
		{
			// The configuration latch is written only when a setter changed a value since the last
			// write. Unchanged settings therefore cost a single query per read.
			if (m_LatchChange)
			{
				// The byte order must be mux, averages, then settling time, to match the
				// three-byte write latch. Only the low 8 bits of the settling time are sent, so
				// 300 ms goes out as 44.
				byte[] buff = {
							  (byte) m_MuxSetting, // Mux
							  m_Averages,			// # of Averages
							  (byte) m_MuxSettlingTime				// Settling Time
							  }; // buff
				// The change flag is cleared only when the write succeeded, so a failed write is
				// tried again on the next read.
				if (!ml_DualVoltmeterWrite.Set(buff))	// Set it once
				{
					throw new Aif255DualVoltmeterException("Error on AIF255 dual voltmeter latch write");
				} // if
				m_LatchChange = false;  // to avoid duplicate calls
			}
			Query(out posAdcValue, out negAdcValue); // Get value
			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Verbose, "Aif255DualVoltmeter.Read() - Raw negative voltmeter = " + negAdcValue);
			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Verbose, "Aif255DualVoltmeter.Read() - Raw positive voltmeter = " + posAdcValue);
		} // Read

		/// <summary>
		///		Analog to digital conversion that returns a signed value that
		///		can be used to align the dual voltmeter transfer function.
		///		Returns the positive 16 bit, two's complement signed integer,
		///		           and negative 16 bit, two's complement signed integer.
		/// </summary>
		/// <param name="posAdcValue">
		///		Value of the dual voltmeter ADC for the positive analog input
		///		signal.
		/// </param>
		/// <param name="negAdcValue">
		///		Value of the dual voltmeter ADC for the negative analog input
		///		signal.
		/// </param>
		public void Query(out int posAdcValue, out int negAdcValue)
		{
			uint buff = 0;	// To get 4 - 8bit bytes as 32 bits.
			if (!ml_DualVoltmeterQuery.Get(ref buff))  // Read/query the output
			{
				throw new Aif255DualVoltmeterException("Error on AIF255 dual voltmeter latch query");
			} // if
			// The positive channel is in the high 16 bits and the negative channel in the low 16
			// bits. The cast to short sign-extends each half, so 0xFFFF becomes -1 and 0x8000
			// becomes -32768.
			posAdcValue = (short)((buff>>16) & 0x0FFFF);
			negAdcValue = (short)(buff & 0x0FFFF);
		} // Query


		/// <summary>
		///		Method to align the ADC, updates adc scale.
		///		Use correct derivation of the
		///		ADC conversion.   Adc's are 16 bits signed, 2.5v is
		///		mapped to 32767, -2.5V is mapped to -32768
		/// </summary>
		/// <param name="average">
		///		Input value for the averaging performed on the voltmeter ADC
		/// </param>
		public void Align(byte average)
		{
			// Read the low voltage value, ACOM 2.  ACOM 2 voltage is a
			// calibrate lab instrumentation line
			int lowAdcCount;  // raw adc value, negative value
			int lowPosAdcCount;  // raw adc value, positive value
			// Changing Mux marks the latch dirty, so each Read in Align rewrites the configuration
			// before querying. ACOM2 must be read before P2R5VREF because the offset is taken from
			// this low reading.
			Mux = Aif255DualVoltmeterMux.ACOM2;
			Averages = average;
			Read(out lowPosAdcCount, out lowAdcCount);

			// Read the full scale value, P2R5VREF.  P2R5VREF voltage is a
			// calibrate lab instrumentation line
			int fullAdcCount;  // raw adc value for 2.5v, negative
			int fullPosAdcCount;  // raw adc value for 2.5v positive
			Mux = Aif255DualVoltmeterMux.P2R5vref_mux; // 0.9 = P2R5VREF
			Averages = average;
			Read(out fullPosAdcCount, out fullAdcCount);

			// calculate the scale, and the offset
			double tempPosAdcScale = 2.5/((float)(fullPosAdcCount - lowPosAdcCount));
			double tempAdcScale = 2.5/((float)(fullAdcCount - lowAdcCount));
			double tempPosOffset = tempPosAdcScale * ((float)(lowPosAdcCount));
			double tempOffset = tempAdcScale * ((float)(lowAdcCount));

			// set the final values
			PositiveAdcScale = tempPosAdcScale;  // mapped to V
			NegativeAdcScale = tempAdcScale;  // mapped to V
			PositiveAdcOffset = tempPosOffset;  // adjustment to the zero point
			NegativeAdcOffset = tempOffset;  // adjustment to the zero point
		} // Align

		#region Accessors
		/// <summary>
		///		Takes in the input and returns the multiplexer mapping for
		///		the input value.
		/// </summary>
		public Aif255DualVoltmeterMux Mux
		{
			get
			{
				return m_MuxSetting;
			}

			set
			{
				// The OR keeps an earlier pending change. Setting a value and then setting it back
				// before a Read still results in a latch write.
				m_LatchChange = ((m_MuxSetting != value) || m_LatchChange);
				m_MuxChange = ((m_MuxSetting != value) || m_MuxChange);
				m_MuxSetting = value;
			}
		} // Mux

		/// <summary>
		///		Takes in the input and returns the averages performed value
		///		for the input value.
		/// </summary>
		public byte Averages
		{
			get
			{
				return m_Averages;
			}

			set
			{
				// Assigning the same value does not mark the latch dirty. That is why Align can
				// assign Averages twice without forcing an extra write.
				m_LatchChange = ((m_Averages != value) || m_LatchChange);
				m_Averages = value;
			}
		} // Averages

		/// <summary>
		///		Takes in the input and returns the mux settling time value
		///		for the input value.
		/// </summary>
		public int MuxSettlingInMilliseconds
		{
			get
			{
				return m_MuxSettlingTime;
			}

			set
			{
				m_LatchChange = ((m_MuxSettlingTime != value) || m_LatchChange);
				m_MuxSettlingTime = value;
			}
		}  // MuxSettlingInMilliseconds

		/// <summary>
		///		Takes in the input and transfers it to the
		///		PositiveAdcScale correlation.
		/// </summary>
		public double PositiveAdcScale
		{
			get
			{
				return m_PosAdcScale;
			}

			set
			{
				m_PosAdcScale = value;
			}
		} // PositiveAdcScale

		/// <summary>
		///		Takes in the input and transfers it to the
		///	    NegativeAdcScale correlation.
		/// </summary>
		public double NegativeAdcScale
		{
			get
			{
				return m_NegAdcScale;
			}

			set
			{
				m_NegAdcScale = value;
			}
		} // NegativeAdcScale

		/// <summary>
		///		Takes in the input and transfers it to the
		///	    PositiveAdcOffset correlation.
		/// </summary>
		public double PositiveAdcOffset
		{
			get
			{
				return m_PosAdcOffset;
			}

			set
			{
				m_PosAdcOffset = value;
			}
		} // PositiveAdcOffset

		/// <summary>
		///		Takes in the input and transfers it to the
		///	    NegativeAdcOffset correlation.
		/// </summary>
		public double NegativeAdcOffset
		{
			get
			{
				return m_NegAdcOffset;
			}

			set
			{
				m_NegAdcOffset = value;
			}
		} // NegativeAdcOffset
		#endregion
	} // Aif255DualVoltmeter
} // namespace HADS
