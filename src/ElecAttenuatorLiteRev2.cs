/*
 * Keeps its base's electronic-attenuator behaviour but uses a different latch code table and a
 * Bind that pairs it with MechAttenuatorLiteRev2. Each request up to 40 dB is added to that
 * attenuator's current value, capped at 50 dB, rounded down to even and sent to its ElecValueInDB.
 * Init is inherited, so it also goes through this setter and needs Bind first.
 */
using Agilent.Physics.HardwareManager;

namespace HADS
{
	public class ElecAttenuatorLiteRev2 : ElecAttenuatorLiteRev1
	{
		/// <summary>
		/// The ElecAttenuatorLiteRev2 constructor.
		/// </summary>
		public ElecAttenuatorLiteRev2()
		{
			/* InitValueMap format: 
			 * 		InitValueMap (double valueInDB, int latchValue, bool isCorrected) */
			/* Note!!! The latch value is used as enumerator, not as magnitude */
			InitValueMap( 40.0, 52, true );
			// The base constructor runs first and calls InitValueMap for these same dB values with
			// its own codes, so which codes take effect depends on how InitValueMap handles a
			// repeated dB value.
			InitValueMap( 39.0, 51, true );
			InitValueMap( 38.0, 50, true );
			InitValueMap( 37.0, 49, true );
			InitValueMap( 36.0, 48, true );
			InitValueMap( 35.0, 47, true );
			InitValueMap( 34.0, 46, true );
			InitValueMap( 33.0, 45, true );
			InitValueMap( 32.0, 44, true );
			InitValueMap( 31.0, 43, true );
			InitValueMap( 30.0, 42, true );
			InitValueMap( 29.0, 41, true );
			InitValueMap( 28.0, 40, true );
			InitValueMap( 27.0, 39, true );
			InitValueMap( 26.0, 38, true );
			InitValueMap( 25.0, 37, true );
			InitValueMap( 24.0, 36, true );
			InitValueMap( 23.0, 35, true );
			InitValueMap( 22.0, 34, true );
			InitValueMap( 21.0, 33, true );
			InitValueMap( 20.0, 32, true );
			// Below 20 dB the code equals the dB value; from 20 dB up it is the dB value plus 12,
			// e.g. 25 dB gives 37.
			InitValueMap( 19.0, 19, true );
			InitValueMap( 18.0, 18, true );
			InitValueMap( 17.0, 17, true );
			InitValueMap( 16.0, 16, true );
			InitValueMap( 15.0, 15, true );
			InitValueMap( 14.0, 14, true );
			InitValueMap( 13.0, 13, true );
			InitValueMap( 12.0, 12, true );
			InitValueMap( 11.0, 11, true );
			InitValueMap( 10.0, 10, true );
			InitValueMap(  9.0,  9, true );
			InitValueMap(  8.0,  8, true );
			InitValueMap(  7.0,  7, true );
			InitValueMap(  6.0,  6, true );
			InitValueMap(  5.0,  5, true );
			InitValueMap(  4.0,  4, true );
			InitValueMap(  3.0,  3, true );
			InitValueMap(  2.0,  2, true );
			InitValueMap(  1.0,  1, true );
			InitValueMap(  0.0,  0, true );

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
				if( value > 40.0 )
					value = 40.0;

				valueInDB = value + m_MechAttenLite.CurrentValueInDB;
				// When the sum passes 50 dB the stored electronic share is cut to what is left,
				// e.g. 35 requested with 25 mechanical stores 25.
				if( valueInDB > 50.0 )
				{
					valueInDB = 50.0;
					value = 50.0 - m_MechAttenLite.CurrentValueInDB;
				}

				if( ((int)valueInDB)%2 != 0 )
					m_MechAttenLite.ElecValueInDB = valueInDB - 1.0;
				else
					m_MechAttenLite.ElecValueInDB = valueInDB;
				m_CurrentValueInDB = value;
			}
		}


		#endregion properties

		#region Methods

		public override void Bind( HardwareManager hwMgr )
		{
			// The setter dereferences this field, so the object registered as MechAttenuator must
			// be a MechAttenuatorLiteRev2 or a subclass; otherwise the as-cast leaves it null.
			m_MechAttenLite = hwMgr.GetHardware( "MechAttenuator" ) as MechAttenuatorLiteRev2;
			BindBaseLatches( hwMgr );
		}
		#endregion methods
	} /* End ElecAttenuatorLiteRev2 */
} /* End namespace HADS */
