namespace HADS 
{
	using System;

	using Agilent.Physics;
	using Agilent.Physics.SAManagementLayer.Agm;

    public class YTOSynthLOFreqInfo : LOFreqInfo, ICloneable 
	{		
		public YTOSynthLOFreqInfo(LODataAcqSegment loDataAcqSegment) : base(loDataAcqSegment) {}

		/// <summary>
		/// This setaer/getter are used to handle alignment for an old, incorrrect
		/// mode for the YTO synth: LOMode.~Tracking, meaning that this is a FracN
		/// LO that is operating above 3.6 GHz, but it's not running in SynthMode.
		///
		/// When this mode was developed, it was assumed that the FracN was multiplying the
		/// YTO output by two. So that is why this is the way this setter/getter are 
		/// currently structured. However, the actual desire is to NOT multiply the FracN
		/// output by two but to instead select a different divider to compensate.
		/// </summary>
		public override double FracNFreq 
		{
			get 
			{ 
				// In tracking modes FracN equals the LO.
				double FracNLOFreq = 0.0;
				switch (LOMode) 
				{
					case LOMode.NormalTracking :
					case LOMode.SynthTracking :
						FracNLOFreq = LOFreq;
						break;
					// Every non-tracking mode, including any mode added later, halves the LO.
					default :
						FracNLOFreq = LOFreq / 2.0;
						break;
				}

				return FracNLOFreq;
			}
			set 
			{ 
				switch (LOMode) 
				{
					case LOMode.NormalTracking :
					case LOMode.SynthTracking :
						LOFreq = value;
						break;
					default :
						// Must stay the inverse of the getter's halving so that set and get
						// round-trip.
						LOFreq = 2.0 * value;
						break;
				}
			}
		}
	}
}
