using System.Linq;
using Agilent.Physics.HardwareManager;

namespace HADS
{
	/// <summary>
	/// Mechanical stage that also receives the even total from the electronic attenuator; it counts
	/// fixed-pad switches when crossing 20 dB.
	/// </summary>
	public class MechAttenuatorLiteRev1 : Gain
	{
		protected ElecAttenuatorLiteRev1 m_ElecAttenLite;
		protected HardwareStatistics	 m_hardwareStatistics;
		protected double m_CurrentValueInDB;

		/// <summary>
		/// 
		/// Mech Attenuator constructor
		/// 
		/// </summary>
		public MechAttenuatorLiteRev1()
		{
			
			/* InitValueMap format:  InitValueMap (double attenValueInDb, int latchValue, bool isCorrected) */
			/* Note!!! The latch value is used as enumerator, not as magnitude */
			InitValueMap(50.0, 30, true);
			InitValueMap(49.0, 29, true);
			InitValueMap(48.0, 28, true);
			InitValueMap(47.0, 27, true);
			InitValueMap(46.0, 26, true);
			InitValueMap(45.0, 25, true);
			InitValueMap(44.0, 24, true);
			InitValueMap(43.0, 23, true);
			InitValueMap(42.0, 22, true);
			InitValueMap(41.0, 21, true);
			InitValueMap(40.0, 20, true);
			InitValueMap(39.0, 19, true);
			InitValueMap(38.0, 18, true);
			InitValueMap(37.0, 17, true);
			InitValueMap(36.0, 16, true);
			InitValueMap(35.0, 15, true);
			InitValueMap(34.0, 14, true);
			InitValueMap(33.0, 13, true);
			InitValueMap(32.0, 12, true);
			InitValueMap(31.0, 11, true);
			InitValueMap(30.0, 10, true);
			InitValueMap(29.0, 9, true);
			InitValueMap(28.0, 8, true);
			InitValueMap(27.0, 7, true);
			InitValueMap(26.0, 6, true);
			InitValueMap(25.0, 5, true);
			InitValueMap(24.0, 4, true);
			InitValueMap(23.0, 3, true);
			InitValueMap(22.0, 2, true);
			InitValueMap(21.0, 1, true);
			InitValueMap(20.0, 0, true);
			InitValueMap(19.0, 51, true);
			InitValueMap(18.0, 50, true);
			InitValueMap(17.0, 49, true);
			InitValueMap(16.0, 48, true);
			InitValueMap(15.0, 47, true);
			InitValueMap(14.0, 46, true);
			InitValueMap(13.0, 45, true);
			InitValueMap(12.0, 44, true);
			InitValueMap(11.0, 43, true);
			InitValueMap(10.0, 42, true);
			InitValueMap( 9.0, 41, true);
			InitValueMap( 8.0, 40, true);
			InitValueMap( 7.0, 39, true);
			InitValueMap( 6.0, 38, true);
			InitValueMap( 5.0, 37, true);
			InitValueMap( 4.0, 36, true);
			InitValueMap( 3.0, 35, true);
			InitValueMap( 2.0, 34, true);
			InitValueMap( 1.0, 33, true);
			InitValueMap( 0.0, 32, true);

			m_sync = true;											/* The system is in initialization process */

			MaxValueInDB = 50.0;									/* Maximum attenuator value is 50 dB */
			MinValueInDB = 0.0;										/* Minimum attenuator value is 0 dB */
			StepValueInDB = 2.0;									/* Step value is 2 dB */

			m_sync = false;											/* Back to normal mode */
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
				// The setting in dB that the latch holds now is compared against the new value in dB.
				int latchCode = GetLatchValue();
				int LatchValue = (int)m_ValueMap.FirstOrDefault(kvp => kvp.Value == latchCode).Key;
				int NewLatchValue = 0;

				if (value > 50.0)
					value = 50.0;

				base.SetCurrentValueInDB(value, false);

				m_CurrentValueInDB = value;
				NewLatchValue = (int)value;

				// A crossing of the 20 boundary in either direction counts one fixed attenuator
				// switch.
				if(LatchValue < 20 && NewLatchValue >= 20 || LatchValue >= 20 && NewLatchValue < 20)
					m_hardwareStatistics.IncrementFixedAtten();
			}	
		}

		public virtual double ElecValueInDB
		{
			set 
			{
				int latchCode = GetLatchValue();
				int LatchValue = (int)m_ValueMap.FirstOrDefault(kvp => kvp.Value == latchCode).Key;
				int NewLatchValue = 0;

				if (value > 50.0)
					value = 50.0;

				// The stage steps in 2 dB, so an odd value is rounded down before it is written.
				if ( ((int)value) %2 != 0 )
				{
					base.SetCurrentValueInDB(value-1.0, false);
				}
				else
					base.SetCurrentValueInDB(value, false);

				NewLatchValue = (int)value;

				if(LatchValue < 20 && NewLatchValue >= 20 || LatchValue >= 20 && NewLatchValue < 20)
					m_hardwareStatistics.IncrementFixedAtten();

			}
		}

		#endregion properties


		#region Methods

		public override void Bind( HardwareManager hwMgr )
		{
			// Mech and elec stages hold references to each other, so both need Bind before either
			// setter is used.
			m_ElecAttenLite = hwMgr.GetHardware( "ElecAttenuator" ) as ElecAttenuatorLiteRev1;
			m_hardwareStatistics = hwMgr.GetHardware( "HardwareStatistics" ) as HardwareStatistics;

			BindBaseLatches( hwMgr );
		}
		/// <summary>
		/// 
		/// Mechanical Attenuator Init 
		/// 
		/// This routine is used to initialize the mechanical attenuator.
		/// 
		/// </summary>
		public override void Init()
		{
			m_sync = true;					/* The system is in initialization process */
			
			// Preset is 10 dB, which runs the setter and may count a switch.
			CurrentValueInDB = 10.0;
			
			m_sync = false;					/* Back to normal mode */
		}
		#endregion methods
	}
}
