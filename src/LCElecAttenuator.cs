namespace HADS
{
	/// <summary>
	/// Attenuator with a 0 to 70 dB range and no value map; Init only toggles Sync.
	/// </summary>
	public class LCElecAttenuator : Gain
	{
		/// <summary>
		/// 
		/// LCElecAttenuator constructor
		/// 
		/// </summary>
		public LCElecAttenuator()
		{
			MinValueInDB = 0.0;
			MaxValueInDB = 70.0;
			StepValueInDB = 1.0;
		}

		#region Methods

		/// <summary>
		/// 
		/// Method for instrument preset
		/// 
		/// </summary>
		public override void Init()
		{
			// Sync is raised and dropped with nothing set in between.
			Sync = true;
			Sync = false;
		}

		#endregion methods
	}
}
