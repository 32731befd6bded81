namespace HADS 
{
	using System;

	using Agilent.Physics;
	using Agilent.Physics.SAManagementLayer.Agm;

	/// <summary>
	/// The base class for calculating LO freq for specific ExternalMixerLOSynthesizer.
	/// </summary>
	public abstract class LOFreqInfo : ICloneable 
	{
		/// <summary>
		/// Leaves no segment set; assign LOSegment before reading any frequency, since the segment
		/// getters read it directly.
		/// </summary>
		public LOFreqInfo()
		{
		}

		/// <summary>
		/// Defines VCO/LO Freq for each specific SynthesizerId
		/// </summary>
		public double Freq 
		{
			get { return m_Freq; }
			set { m_Freq = value; }
		}
		
		/// <summary>
		/// Normalized Freq for NF Interpolation Accuracy.
		/// Do NFFloor() or NFCeiling() prior to read
		/// </summary>
		public abstract double FracNFreq 
		{
			get;
			set;
		}

		/// <summary>
		/// LO Freq
		/// </summary>
		public virtual double LOFreq 
		{
			get 
			{
				// Zero means no LO harmonic; a negative value means the LO is above the input and
				// mixes as Freq + IF, a positive value below it as Freq - IF.
				int loHarmonic = LOHarmonic;

				if ( loHarmonic == 0 )		// LOSequence = 0 Case
					if ( LOMultiplier > 1 )
						if ( LOMultiplierHarmonic > 0 )			// Harmonic Mixing on the Multiplier
							return ((Freq - IFFreq) / (double)LOMultiplier / (double)LOMultiplierHarmonic);	
						else									// Anharmonic Mixing on the Multiplier
							return ((Freq + IFFreq) / (double)LOMultiplier / (double)(-1 * LOMultiplierHarmonic));	
					else
						return Freq + IFFreq;		// Normal
				else if ( loHarmonic < 0 )
					return ((Freq + IFFreq) / (double)(-1 * loHarmonic));

				// E.g. Freq 10 GHz, IF 0.3 GHz, harmonic 2 gives LO 4.85 GHz.
				return ((Freq - IFFreq) / (double)loHarmonic);
			}
			// Inverts the getter branch by branch, so writing then reading LOFreq returns the same
			// value under the same segment.
			set 
			{
				int loHarmonic = LOHarmonic;

				if ( loHarmonic == 0 )			//LOSequence = 0 Case
					if ( LOMultiplier > 1 )
						if ( LOMultiplierHarmonic > 0 )							// Harmonic Mixing on the Multiplier
							Freq = value * (double)LOMultiplier * (double)LOMultiplierHarmonic + IFFreq;		
						else													// Anharmonic Mixing on the Multiplier
							Freq = -1 * (double)LOMultiplierHarmonic * (double)LOMultiplier * value - IFFreq;		
					else
						Freq = value - IFFreq;				// Normal
				else if ( loHarmonic < 0 )
					Freq = -1 * (double) loHarmonic * value - IFFreq;
				else
					Freq = (double) loHarmonic * value + IFFreq;
			}
		}

		/// <summary>
		/// VCO Freq
		/// </summary>
		public virtual double VCOFreq 
		{
            // By default the VCO runs at the LO frequency; subclasses divide by the VCO harmonic.
            get { return LOFreq; }
			set 
			{ 
				LOFreq = value; 
			}
		}

		/// <summary>
		/// External access to the current LO DataAcqSegment
		/// </summary>
		public LODataAcqSegment LOSegment 
		{
			set 
			{ 
				m_loSegment = value; 
			}
		}

		/// <summary>
		/// The current IF Freq from the current LO DataAcqSegment
		/// </summary>
		protected double IFFreq 
		{
			get 
			{ 
				return m_loSegment.IFFreq; 
			}
		}

		/// <summary>
		/// The current LOHarmonic from the current LO DataAcqSegment
		/// </summary>
		protected int LOHarmonic 
		{
			get 
			{ 
				return m_loSegment.LOHarmonic; 
			}
		}

		/// <summary>
		/// The current VCOHarmonic from the current LO DataAcqSegment
		/// </summary>
		protected int VCOHarmonic 
		{
			get 
			{ 
				return m_loSegment.VCOHarmonic; 
			}
		}

		/// <summary>
		/// The current Ref Freq from the current LO DataAcqSegment
		/// </summary>
		protected double RefFreq 
		{
			get 
			{ 
				return m_loSegment.RefFreq; 
			}
		}

		/// <summary>
		/// The current RFBand from the current LO DataAcqSegment
		/// </summary>
		protected int RFBand 
		{
			get 
			{ 
				return m_loSegment.RFBand; 
			}
		}

		/// <summary>
		/// The current LOMode from the current LO DataAcqSegment
		/// </summary>
		protected LOMode LOMode 
		{
			get 
			{ 
				return m_loSegment.LOMode; 
			}
		}

		protected int LOMultiplier
		{
			get
			{
				return m_loSegment.LOMultiplier;
			}
		}

		protected int LOMultiplierHarmonic
		{
			get
			{
				return m_loSegment.LOMultiplierHarmonic;
			}
		}
		
		public object Clone()
		{
			// Shallow copy: the clone shares the same segment object.
			return MemberwiseClone();		
		}
		
		public void NFFloor()
		{
			// Rounds down to a whole multiple of RefFreq; e.g. ref 50 MHz and 1.23 GHz give 1.2
			// GHz.
			int i = (int)Math.Floor(new NFFreqInfo(RefFreq) { Freq = FracNFreq }.NF);
			FracNFreq = (double)i * RefFreq;
		}
		
		public void NFCeiling()
		{
			// Rounds up to a whole multiple of RefFreq; e.g. ref 50 MHz and 1.23 GHz give 1.25
			// GHz.
			int i = (int)Math.Ceiling(new NFFreqInfo(RefFreq) { Freq = FracNFreq }.NF);
			FracNFreq = (double)i * RefFreq;
		} 
		
		protected LOFreqInfo(LODataAcqSegment loDataAcqSegment)
		{
			m_loSegment = loDataAcqSegment;
		}
	
		protected LODataAcqSegment m_loSegment;
		
		private double m_Freq;
	}
}
