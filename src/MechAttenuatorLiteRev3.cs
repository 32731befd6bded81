/*
 * Realises the mechanical attenuation with five switched sections of 20, 16, 8, 4 and 2 dB, which
 * Bind fetches along with the electronic attenuator and the statistics object. Both
 * CurrentValueInDB and ElecValueInDB end in AllValueInDB. AllValueInDB takes a combined total,
 * splits it greedily from the largest section down and writes only the sections whose state
 * changes. The electronic attenuator calls ElecValueInDB with its own share already added, and
 * CurrentValueInDB adds the electronic share itself, so either path sets the whole total. Bind
 * must run before any setter, and the inherited Init presets 10 dB.
 */
using Agilent.Physics.HardwareManager;

namespace HADS
{
	public class MechAttenuatorLiteRev3 : MechAttenuatorLiteRev2
	{
		public MechAttenuator2Lite m_MechAttenuator2Lite;
		public MechAttenuator4Lite m_MechAttenuator4Lite;
		public MechAttenuator8Lite m_MechAttenuator8Lite;
		public MechAttenuator16Lite m_MechAttenuator16Lite;
		public MechAttenuator20Lite m_MechAttenuator20Lite;

		/// <summary>
		/// 
		/// Mech Attenuator constructor
		/// 
		/// </summary>
		public MechAttenuatorLiteRev3()
		{
			/* InitValueMap format:  InitValueMap (double attenValueInDb, int latchValue, bool isCorrected) */
			/* Note!!! The latch value is used as enumerator, not as magnitude */
			InitValueMap(50.0, 62, true);
			// The setters below never consult this table; AllValueInDB drives the five sections
			// directly.
			InitValueMap(48.0, 60, true);
			InitValueMap(46.0, 58, true);
			InitValueMap(44.0, 56, true);
			InitValueMap(42.0, 54, true);
			InitValueMap(40.0, 52, true);
			InitValueMap(38.0, 50, true);
			InitValueMap(36.0, 48, true);
			InitValueMap(34.0, 46, true);
			InitValueMap(32.0, 44, true);
			InitValueMap(30.0, 42, true);
			InitValueMap(28.0, 40, true);
			InitValueMap(26.0, 38, true);
			InitValueMap(24.0, 36, true);
			InitValueMap(22.0, 34, true);
			InitValueMap(20.0, 32, true);
			InitValueMap(18.0, 18, true);
			InitValueMap(16.0, 16, true);
			InitValueMap(14.0, 14, true);
			InitValueMap(12.0, 12, true);
			InitValueMap(10.0, 10, true);
			InitValueMap( 8.0, 8, true);
			InitValueMap( 6.0, 6, true);
			InitValueMap( 4.0, 4, true);
			InitValueMap( 2.0, 2, true);
			InitValueMap( 0.0, 0, true);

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
				if (value > 50.0)
					value = 50.0;
				m_CurrentValueInDB = value;

				// The stored value is the mechanical share only; the total adds the electronic
				// share, e.g. 30 here with 15 electronic gives 45, which AllValueInDB realises as
				// 44 because the odd remainder is dropped.
				value = value + m_ElecAttenLite.CurrentValueInDB;

				AllValueInDB = value;

			}
		}

		public override double ElecValueInDB
		{
			set 
			{
				if (value > 50.0)
					value = 50.0;

				if ( ((int)value) %2 != 0 )
				{
					AllValueInDB = value-1.0;
				}
				else
					AllValueInDB = value;
			}
		}

		public virtual double AllValueInDB
		{
			set
			{
				int use20dB, use16dB, use8dB, use4dB, use2dB;

				if (value > 50.0)
					value = 50.0;

				// The capped total is kept for the settling wait at the end, because the
				// subtractions below consume value.
				double WriteToHWValue_Mechatten = value;

				//Determine the settings to write to the 5 individual attenuators.
				//Start with the largest attenuator case first and getting smaller.

				if (value >= 20.0)
				{
					use20dB = 1;
					value -= 20.0;
				}
				else use20dB = 0;

				// The split is greedy, e.g. 46 gives 20 + 16 + 8 + 2 and 38 gives 20 + 16 + 2; the
				// sections add up to exactly 50, so every even total up to 50 is reachable and an
				// odd remainder of 1 is dropped.
				if (value >= 16.0)
				{
					use16dB = 1;
					value -= 16.0;
				}
				else use16dB = 0;

				if (value >= 8.0)
				{
					use8dB = 1;
					value -= 8.0;
				}
				else use8dB = 0;

				if (value >= 4.0)
				{
					use4dB = 1;
					value -= 4.0;
				}
				else use4dB = 0;

				if (value >= 2.0)
				{
					use2dB = 1;
					value -= 2.0;
				}
				else use2dB = 0;

				
				// Only a change of the 20 dB section is counted in the statistics; each section is
				// written only when its state differs, so an unchanged total writes nothing.
				if (use20dB == 1)
				{
					if (m_MechAttenuator20Lite.CurrentValueInDB != 20.0)
					{
						m_MechAttenuator20Lite.CurrentValueInDB = 20.0;
						m_hardwareStatistics.IncrementFixedAtten();
					}
				}
				else
				{
					if (m_MechAttenuator20Lite.CurrentValueInDB != 0.0)
					{
						m_MechAttenuator20Lite.CurrentValueInDB = 0.0;
						m_hardwareStatistics.IncrementFixedAtten();
					}
				}

				// This is evaluated before the 8 dB section is written, so it is 1 exactly when
				// that section is about to switch in this call.
				int Special_8dB_case = 0;
				if (use8dB == 1)
				{
					if (m_MechAttenuator8Lite.CurrentValueInDB != 8.0)
					{
						Special_8dB_case = 1;
					}
				}
				else
				{
					if (m_MechAttenuator8Lite.CurrentValueInDB != 0.0)
					{
						Special_8dB_case = 1;
					}
				}
				// The 16 dB section gets 30 ms settling when the 8 dB section also switches in
				// this call and 500 ms otherwise; the time is assigned before the new value is
				// written.
				if (Special_8dB_case == 1)
				{
					if (use16dB == 1)
					{
						if (m_MechAttenuator16Lite.CurrentValueInDB != 16.0)
						{
							m_MechAttenuator16Lite.SettlingInMilliSecs = 30.0;
							m_MechAttenuator16Lite.CurrentValueInDB = 16.0;	
						}
					}
					else
					{
						if (m_MechAttenuator16Lite.CurrentValueInDB != 0.0)
						{
							m_MechAttenuator16Lite.SettlingInMilliSecs = 30.0;
							m_MechAttenuator16Lite.CurrentValueInDB = 0.0;
						}
					}
				}
				else
				{
					if (use16dB == 1)
					{
						if (m_MechAttenuator16Lite.CurrentValueInDB != 16.0)
						{
							m_MechAttenuator16Lite.SettlingInMilliSecs = 500.0;
							m_MechAttenuator16Lite.CurrentValueInDB = 16.0;	
						}
					}
					else
					{
						if (m_MechAttenuator16Lite.CurrentValueInDB != 0.0)
						{
							m_MechAttenuator16Lite.SettlingInMilliSecs = 500.0;
							m_MechAttenuator16Lite.CurrentValueInDB = 0.0;
						}
					}
				}

				
				if (use8dB == 1)
				{
					if (m_MechAttenuator8Lite.CurrentValueInDB != 8.0)
					{
						m_MechAttenuator8Lite.CurrentValueInDB = 8.0;
					}
				}
				else
				{
					if (m_MechAttenuator8Lite.CurrentValueInDB != 0.0)
					{
						m_MechAttenuator8Lite.CurrentValueInDB = 0.0;
					}
				}

				if (use4dB == 1)
				{
					if (m_MechAttenuator4Lite.CurrentValueInDB != 4.0)
					{
						m_MechAttenuator4Lite.CurrentValueInDB = 4.0;
					}
				}
				else
				{
					if (m_MechAttenuator4Lite.CurrentValueInDB != 0.0)
					{
						m_MechAttenuator4Lite.CurrentValueInDB = 0.0;
					}
				}

				if (use2dB == 1)
				{
					if (m_MechAttenuator2Lite.CurrentValueInDB != 2.0)
					{
						m_MechAttenuator2Lite.CurrentValueInDB = 2.0;
					}
				}
				else
				{
					if (m_MechAttenuator2Lite.CurrentValueInDB != 0.0)
					{
						m_MechAttenuator2Lite.CurrentValueInDB = 0.0;
					}
				}

				// A 200 ms pause follows any total of 40 dB or more, whether or not a section
				// changed.
				if (WriteToHWValue_Mechatten >= 40)
					System.Threading.Thread.Sleep(200);
			}
		}


		#endregion

		#region Methods

		public override void Bind( HardwareManager hwMgr )
		{
			// Each as-cast leaves its field null if the named object has another type, and
			// AllValueInDB reads all five section fields.
			m_MechAttenuator2Lite = hwMgr.GetHardware( "MechAttenuator2" ) as MechAttenuator2Lite;
			m_MechAttenuator4Lite = hwMgr.GetHardware( "MechAttenuator4" ) as MechAttenuator4Lite;
			m_MechAttenuator8Lite = hwMgr.GetHardware( "MechAttenuator8" ) as MechAttenuator8Lite;
			m_MechAttenuator16Lite = hwMgr.GetHardware( "MechAttenuator16" ) as MechAttenuator16Lite;
			m_MechAttenuator20Lite = hwMgr.GetHardware( "MechAttenuator20" ) as MechAttenuator20Lite;
			m_ElecAttenLite = hwMgr.GetHardware( "ElecAttenuator" ) as ElecAttenuatorLiteRev3;
			m_hardwareStatistics = hwMgr.GetHardware( "HardwareStatistics" ) as HardwareStatistics;
			BindBaseLatches( hwMgr );
		}
		#endregion methods


	}
}
