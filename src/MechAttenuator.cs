using System;

namespace HADS
{
	/// <summary>
	/// Mechanical attenuator whose latch word carries one bit per switched pad; changed bits are
	/// counted as wear.
	/// </summary>
	public class MechAttenuator : Gain 
	{
		/// <summary>
		/// Values of this enum are written directly to FreqRangeLatch.
		/// </summary>
		private enum FreqRangeValue
		{
			freq26_5GHz = 0,
			freq50GHz = 1,
			freqAuto = 2,
		};

		/// <summary>
		/// Bit masks for each pad in the latch word; note that 6 dB is 0x08 and 10 dB is 0x04.
		/// </summary>
		private enum AttenLatchValue
		{
			attenA2dB = 0x01,
			attenB2dB = 0x02,
			atten6dB = 0x08,
			atten10dB = 0x04,
			atten20dB = 0x10,
			atten30dB = 0x20,
		};

		MechAttenuator.FreqRangeValue m_FreqRangeValue = FreqRangeValue.freqAuto;
		private HardwareStatistics m_HardwareStatistics;
		public Latch FreqRangeLatch = null;

		public MechAttenuator()
		{
			// 2 dB steps from 70 down to 0; each latch code is the OR of the pad bits in use.
			InitValueMap(70,63, true);

			InitValueMap(68,62, true);

			InitValueMap(66,60, true);

			InitValueMap(64,55, true);

			InitValueMap(62,53, true);

			InitValueMap(60,52, true);

			InitValueMap(58,58, true);

			InitValueMap(56,56, true);

			InitValueMap(54,51, true);

			InitValueMap(52,49, true);

			InitValueMap(50,48, true);

			InitValueMap(48,46, true);

			InitValueMap(46,44, true);

			InitValueMap(44,39, true);

			InitValueMap(42,37, true);

			InitValueMap(40,36, true);

			InitValueMap(38,42, true);

			InitValueMap(36,40, true);

			InitValueMap(34,35, true);

			InitValueMap(32,33, true);

			InitValueMap(30,32, true);

			InitValueMap(28,26, true);

			InitValueMap(26,24, true);

			InitValueMap(24,19, true);

			InitValueMap(22,17, true);

			InitValueMap(20,16, true);

			InitValueMap(18,14, true);

			InitValueMap(16,12, true);

			InitValueMap(14,7, true);

			InitValueMap(12,5, true);

			InitValueMap(10,4, true);

			InitValueMap(8,10, true);

			InitValueMap(6, 8, true);

			InitValueMap(4, 3, true);

			InitValueMap(2, 1, true);

			InitValueMap(0, 0, true);

			// The values 43, 299 and 779 lie outside the 0 to 70 range and act only as keys that
			// select special latch codes.
			InitValueMap(43, 2, true); // pseudo setting for pre-amp path (for heterodyne mode only), where pre-amp on - 25 dB
			InitValueMap(299, 6, true); // pseudo setting for cal path (both heterodyne mode and baseband mode) - 20 dB + 10 dB
			InitValueMap(779, 20, true); // pseudo setting for M/W heterodyne mode

			MinValueInDB = 0.0;
			MaxValueInDB = 70.0;
			StepValueInDB = 2.0;
		}

		/* Public Properties */

		public ushort FreqRange
		{
			get
			{
				return (ushort)m_FreqRangeValue;
			}
			set
			{
				// 0 and 1 select fixed ranges; any other value falls back to auto.
				if (value == 0)
					m_FreqRangeValue = FreqRangeValue.freq26_5GHz;
				
				else
				{
					if (value == 1)
						m_FreqRangeValue = FreqRangeValue.freq50GHz;
					
					else
						m_FreqRangeValue = FreqRangeValue.freqAuto;
				}
				
				// The latch is written only when it exists and is bound, so the value can be set
				// before Bind.
				if ((FreqRangeLatch != null) && (FreqRangeLatch.Bound))
					FreqRangeLatch.Set((ushort)m_FreqRangeValue);
			}
		}

		/* Public Methods */

		public override void Bind(HardwareManager hardwareManager)
		{
			BindBaseLatches(hardwareManager);

			m_HardwareStatistics = hardwareManager.GetHardware( "HardwareStatistics" ) as HardwareStatistics;
			// FreqRangeLatch is optional and is bound only when assigned.
			if ( FreqRangeLatch != null )
				FreqRangeLatch.Bind(hardwareManager);

			Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile calFile 
				= this.m_AlignDataFactory.GetCalFile("MechanicalAttenuatorSettlingTime") 
					as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
			// Settling time follows calibration data when that file exists; otherwise the current
			// value stays.
			if ( calFile != null )
			{
				calFile.ItemChanged 
					+= new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(
					MechanicalAttenuatorSettlingTimeRowChanged );
			}
		}

		public override void Init()
		{
			Sync = true;           /* The system is in initialization process */

			// Preset goes to maximum attenuation, 70 dB.
			CurrentValueInDB = 70.0;
			// Assigns the property to itself so the stored range is written to the latch again.
			FreqRange = this.FreqRange;

			Sync = false;          /* Back to normal mode */
		}
	
		/* SetCurrentValueInDB() only check the mechanical attenuator which counts. */
		public override void SetCurrentValueInDB(double valueInDB, bool settleNow)
		{
			// No write and no counting happen when the new latch code equals the present one.
			int preValue = GetLatchValue();
			int curValue = GetLatchMapping(valueInDB);

			if(preValue != curValue)
			{
				SetLatchValue(curValue, settleNow);
				// Each pad whose bit toggles counts as one switch operation. Example: 0 to 10 dB
				// (latch 0 to 4) counts only the 10 dB pad.
				if(CheckAttenCards(preValue, curValue, (int)AttenLatchValue.attenA2dB))
					m_HardwareStatistics.Increment2dBAttenA();
				if(CheckAttenCards(preValue, curValue, (int)AttenLatchValue.attenB2dB))
					m_HardwareStatistics.Increment2dBAttenB();
				if(CheckAttenCards(preValue, curValue, (int)AttenLatchValue.atten6dB))
					m_HardwareStatistics.Increment6dBAtten();
				if(CheckAttenCards(preValue, curValue, (int)AttenLatchValue.atten10dB))
					m_HardwareStatistics.Increment10dBAtten();
				if(CheckAttenCards(preValue, curValue, (int)AttenLatchValue.atten20dB))
					m_HardwareStatistics.Increment20dBAtten();
				if(CheckAttenCards(preValue, curValue, (int)AttenLatchValue.atten30dB))
					m_HardwareStatistics.Increment30dBAtten();
			}
		}

		/// <summary>
		/// 
		/// Check if a certain attenuator card is switched or not.
		/// 
		/// Called by SetCurrentValueInDB()
		/// 
		/// </summary>
		/// <param name="currentLatchValue">The current latch value.</param>
		/// <param name="newLatchValue">The new latch value.</param>
		/// <param name="attenLatchValue">The minimum latch value of that attenuator card to be checked for. 
		/// E.g. if you want to check if 10 dB attenuator is switched, then this variable is 4 (0x04)</param>
		private bool CheckAttenCards(int currentLatchValue, int newLatchValue, int attenLatchValue)
		{
			// The result is true only when the pad bit differs between the old and new latch
			// values.
			int currentValue = currentLatchValue & attenLatchValue;
			int newValue = newLatchValue & attenLatchValue;

			if(currentValue != 0 && newValue == 0)
				return true;

			if(currentValue == 0 && newValue != 0)
				return true;

			return false;
		}

		private void MechanicalAttenuatorSettlingTimeRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
		{
			// Only row 1 of the calibration file holds this settling time; it is stored in seconds
			// and converted to ms.
			if( e.Index != 1 ) return;
			double newValue = e.Value;
			SettlingInMilliSecs = newValue*1000;
		}
	
	}
}
