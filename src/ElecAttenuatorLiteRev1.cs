/*
 * Drives the electronic attenuator of a paired electronic and mechanical design. Each request of 0
 * to 40 dB is added to the mechanical attenuator's current value, capped at 50 dB, rounded down to
 * an even value and written to the mechanical attenuator's ElecValueInDB. Bind links the two
 * objects, and the setter dereferences m_MechAttenLite, so Bind must run before Init or any
 * assignment.
 */
using Agilent.Physics.HardwareManager;

namespace HADS
{
	public class ElecAttenuatorLiteRev1 : ElecAttenuator
	{
		protected MechAttenuatorLiteRev1 m_MechAttenLite;
		protected HardwareStatistics m_hardwareStatistics;
		protected double m_CurrentValueInDB;

		/// <summary>
		/// The ElecAttenuatorLiteRev1 constructor.
		/// </summary>
		public ElecAttenuatorLiteRev1()
		{
			/* InitValueMap format: 
			 * 		InitValueMap (double valueInDB, int latchValue, bool isCorrected) */
			/* Note!!! The latch value is used as enumerator, not as magnitude */
			InitValueMap( 40.0, 20, true );
			InitValueMap( 39.0, 19, true );
			InitValueMap( 38.0, 18, true );
			InitValueMap( 37.0, 17, true );
			InitValueMap( 36.0, 16, true );
			InitValueMap( 35.0, 15, true );
			InitValueMap( 34.0, 14, true );
			InitValueMap( 33.0, 13, true );
			InitValueMap( 32.0, 12, true );
			InitValueMap( 31.0, 11, true );
			InitValueMap( 30.0, 10, true );
			InitValueMap( 29.0, 9, true );
			InitValueMap( 28.0, 8, true );
			InitValueMap( 27.0, 7, true );
			InitValueMap( 26.0, 6, true );
			InitValueMap( 25.0, 5, true );
			InitValueMap( 24.0, 4, true );
			InitValueMap( 23.0, 3, true );
			InitValueMap( 22.0, 2, true );
			InitValueMap( 21.0, 1, true );
			InitValueMap( 20.0, 0, true );
			// From 20 dB up the latch code is the dB value minus 20; below 20 dB it is the dB
			// value plus 32, so 19 dB gives 51 and 0 dB gives 32.
			InitValueMap( 19.0, 51, true );
			InitValueMap( 18.0, 50, true );
			InitValueMap( 17.0, 49, true );
			InitValueMap( 16.0, 48, true );
			InitValueMap( 15.0, 47, true );
			InitValueMap( 14.0, 46, true );
			InitValueMap( 13.0, 45, true );
			InitValueMap( 12.0, 44, true );
			InitValueMap( 11.0, 43, true );
			InitValueMap( 10.0, 42, true );
			InitValueMap(  9.0, 41, true );
			InitValueMap(  8.0, 40, true );
			InitValueMap(  7.0, 39, true );
			InitValueMap(  6.0, 38, true );
			InitValueMap(  5.0, 37, true );
			InitValueMap(  4.0, 36, true );
			InitValueMap(  3.0, 35, true );
			InitValueMap(  2.0, 34, true );
			InitValueMap(  1.0, 33, true );
			InitValueMap(  0.0, 32, true );

			m_sync = true;												/* The system is in initialization process */

			MaxValueInDB = 40.0;										/* Maximum attenuator value is 40 dB */
			MinValueInDB = 0.0;											/* Minimum attenuator value is 0 dB */
			StepValueInDB = 1.0;										/* Step value is 1 dB */

			m_sync = false;												/* Back to normal mode */
		}

		#region Properties

		public override double CurrentValueInDB
		{
			get
			{
				return m_CurrentValueInDB;
			}
			set
			{
				double valueInDB;

				GetLatchValue();
				// The request is first capped at 40 dB and then the combined total at 50 dB; when
				// the second cap applies the stored electronic share shrinks too, e.g. 30 with the
				// mechanical part at 30 gives a total of 50 and stores 20.
				if( value > 40.0 )
					value = 40.0;

				valueInDB = value + m_MechAttenLite.CurrentValueInDB;
				if( valueInDB > 50.0 )
				{
					valueInDB = 50.0;
					value = 50.0 - m_MechAttenLite.CurrentValueInDB;
				}

				// Odd totals drop to the next even value before they reach the mechanical part,
				// e.g. 15 with the mechanical part at 30 sends 44 while 15 is stored; the int cast
				// truncates, so 45.5 also counts as odd and sends 44.5.
				if( ((int)valueInDB)%2 != 0 )
					m_MechAttenLite.ElecValueInDB = valueInDB - 1.0;
				else
					m_MechAttenLite.ElecValueInDB = valueInDB;
				m_CurrentValueInDB = value;
			}
		}

		#endregion

		#region Methods

		public override void Bind( HardwareManager hwMgr )
		{
			m_MechAttenLite = hwMgr.GetHardware( "MechAttenuator" ) as MechAttenuatorLiteRev1;
			m_hardwareStatistics = hwMgr.GetHardware( "HardwareStatistics" ) as HardwareStatistics;
			BindBaseLatches( hwMgr );
		}

		public override void Init()
		{
			m_sync = true;
			// Init goes through the setter, so 0 dB sends the mechanical attenuator its own
			// current value rounded down to even.
			CurrentValueInDB = 0.0;
			m_sync = false;
		}
		#endregion
	} /* End ElecAttenuatorLiteRev1 */
} /* End namespace HADS */
