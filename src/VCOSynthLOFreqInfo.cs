namespace HADS 
{
	using System;

	using Agilent.Physics;
	using Agilent.Physics.SAManagementLayer.Agm;

	/// <summary>
	/// VCO LO Harmonic conversion utility
	/// </summary>
	public class VCOSynthLOFreqInfo : LOFreqInfo, ICloneable 
	{	
		public VCOSynthLOFreqInfo(LODataAcqSegment loDataAcqSegment) : base(loDataAcqSegment) {}
		
		/// <summary>
		/// VCO Freq derived from the LO Freq divided by the VCO Harmonic.
		/// </summary>
		public override double VCOFreq 
		{
			get 
			{ 
				// E.g. LO 8 GHz with VCO harmonic 4 gives VCO 2 GHz; a VCO harmonic of zero gives
				// infinity.
				return LOFreq / VCOHarmonic; 
			}
			set 
			{ 
				LOFreq = value * VCOHarmonic;
			}
		}

		/// <summary>
		/// FracN Freq corrected for mulitply by 2 = /2 on VCOHarmonic=8.
		/// </summary>
		public override double FracNFreq 
		{
			get 
			{ 
				// Only harmonic 8 halves the FracN frequency; every other harmonic uses the LO
				// directly.
				if ( VCOHarmonic == 8 ) 
					return LOFreq / 2.0; 

				return LOFreq;				
			}
			set 
			{ 
				if ( VCOHarmonic == 8 )
					LOFreq = value * 2.0; 
				else
					LOFreq = value;
			}
		}
	}
}
