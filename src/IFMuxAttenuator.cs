/*
 * Maps 0 to 31 dB one-to-one onto latch codes 0 to 31; Init presets 15 dB with 3 ms settling.
 */
namespace HADS
{
	public class IFMuxAttenuator : Gain
	{
		public IFMuxAttenuator()
		{
			for ( int i = 0; i <= 31; i = i + 1 )
				InitValueMap (i, i, true);

			MinValueInDB = 0.0;
			MaxValueInDB = 31.0;
			StepValueInDB = 1.0;
		}

		public override void Init()
		{
			Sync = true;

			CurrentValueInDB = 15.0;
			SettlingInMilliSecs = 3.0;

			Sync = false;
		}
	}
}
