namespace HADS 
{
	using Agilent.Physics;
	using Agilent.Physics.SAManagementLayer.Agm;

	/// <summary>
	/// VCO LO Harmonic conversion utility
	/// </summary>
	public class SynergySynthLOFreqInfo : VCOSynthLOFreqInfo
	{	
		public SynergySynthLOFreqInfo(LODataAcqSegment loDataAcqSegment) : base(loDataAcqSegment) {}

		/// <summary>
		/// FracN Freq derived from the LO Freq divided by the VCO Harmonic.
		/// </summary>
		public override double FracNFreq 
		{
			get 
			{ 
				// Unlike the parent, this divides by any VCO harmonic, not only 8.
				return LOFreq / (double)VCOHarmonic;				
			}
			set 
			{ 
				LOFreq = value * (double)VCOHarmonic;
			}
		}

		/// <summary>
		/// LO Freq
		/// </summary>
		public override double LOFreq 
		{
			get 
			{ 
				// Bands up to 3 put the LO above the input by IF; higher bands put it below.
				if (RFBand <= 3)
					return Freq + IFFreq; 
				else
					return Freq - IFFreq; 
			}
			set 
			{ 
				if (RFBand <= 3)
					Freq = value - IFFreq; 
				else
					Freq = value + IFFreq; 
			}
		}
	}
}
