/*
 * Reads a temperature from one hardware latch as a 16-bit raw count and multiplies it by
 * m_ScaleFactor, which starts at 1.0. ml_Temperature starts null, so it must be assigned before
 * Bind, and Bind must run before TemperatureReading is read.
 */
using Agilent.Physics;

namespace HADS
{
	public class Aif255Thermometer : Thermometer
	{
		#region Constructors
		public Aif255Thermometer()
		{
			ml_Temperature = null;
			m_ScaleFactor = 1.0;

		}
		#endregion

		#region Data
		public Latch ml_Temperature;
		public double m_ScaleFactor;
		#endregion // Data

		#region Properties
		public override double TemperatureReading
		{
			get 
			{
				ushort u16Temp = 0;
				ml_Temperature.Get(ref u16Temp);
                // For example, a raw count of 2000 with a scale factor of 0.125 gives 250.0.
                return (double)u16Temp * m_ScaleFactor;
			}
		}
		#endregion // Properties

		#region Interface Methods
		public override void Bind(HardwareManager hardwareManager)
		{
			ml_Temperature.Bind(hardwareManager);
			

			//Check that the binds were successful.
			if(!ml_Temperature.Bound)
			{
				// A failed bind is reported through insertError rather than being thrown from
				// here.
				insertError( ReportEnumType.ReportError, "Aif255Initialization.Bind() - Bind failure. Required latches not successfully bound");
			}
		}

		#endregion // Interface Methods



	}
}
