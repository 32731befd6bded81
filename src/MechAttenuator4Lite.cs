namespace HADS
{
	/// <summary>
	/// 
	/// Mechanical Attenuator 4dB Class
	/// 
	/// </summary>
	public class MechAttenuator4Lite : Gain
	{
		/// <summary>
		/// 
		/// Mech Attenuator 4dB constructor
		/// 
		/// </summary>
		public MechAttenuator4Lite()
		{
			// Single 4 dB pad: latch 1 switches it in, latch 0 bypasses it.
			InitValueMap(0.0, 0, true);
			InitValueMap(4.0, 0x01, true);

			MaxValueInDB = 4.0;									/* Maximum attenuator value is 4 dB */
			MinValueInDB = 0.0;									/* Minimum attenuator value is 0 dB */
			StepValueInDB = 4.0;								/* Step value is 4 dB */
		}

		#region Methods

		/// <summary>
		/// 
		/// Mechanical Attenuator 4dB Init
		/// 
		/// This routine is used to initalize the Mech Atten 4dB.
		/// 
		/// </summary>
		public override void Init()
		{
			m_sync = true;					/* The system is in initialization process */

			CurrentValueInDB = 0.0;

			m_sync = false;					/* Back to normal mode */
			// The latch state is not kept by this module, so it is read back from hardware.
			ReadLatchValue = true;			/* This module does not save latch values.  Need to reread from hardware. */
		}
		#endregion methods
	}
}
