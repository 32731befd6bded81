/*
 * Computes the LO frequency from Freq and the segment's IF frequency, adding IF up to RF band 6
 * and subtracting it above, less a fixed offset chosen at construction.
 */
namespace HADS 
{
	using Agilent.Physics;
	using Agilent.Physics.SAManagementLayer.Agm;

	/// <summary>
	/// Summary description for DoubleVCOSynthLOFreqInfo.
	/// </summary>
	public class DoubleVCOSynthLOFreqInfo : SynergySynthLOFreqInfo 
	{
		private bool m_OffsetLOFreq;
		
		public DoubleVCOSynthLOFreqInfo(LODataAcqSegment loDataAcqSegment) : base(loDataAcqSegment) 
		{
			m_OffsetLOFreq = false;
			// Only a DoubleVCOSynthLODataAcqSegment can turn the offset on; any other segment type
			// leaves it off.
			if ( loDataAcqSegment is DoubleVCOSynthLODataAcqSegment )
			{
				DoubleVCOSynthLODataAcqSegment doubleVCOSynthLOSegment = (DoubleVCOSynthLODataAcqSegment) loDataAcqSegment;
				if ( doubleVCOSynthLOSegment.LOFreqOffset ) 
					m_OffsetLOFreq = true;
			}
		}

		/// <summary>
		/// LO Freq
		/// </summary>
		public override double LOFreq 
		{
			get 
			{ 
				double freq, offset  = 0.0;

				if (RFBand <= 6) 
					freq = Freq + IFFreq; 
				else
					freq = Freq - IFFreq; 

				if ( m_OffsetLOFreq )
				{
					if ( RFBand != 1 )
						offset = 1.1920929; 
					else
						offset = 2.3841858; 
				}


				return freq - offset;
			}
			// The setter undoes only the IF step; the offset is not added back.
			set 
			{ 				
				if (RFBand <= 6) 
					Freq = value - IFFreq; 
				else
					Freq = value + IFFreq; 
			}
		}
	}
}
