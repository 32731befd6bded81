/*
 * Turns Freq into an LO frequency by adding HETBandFrequencyOffset below the HET band break, then
 * scaling by a divider picked from Freq; FracNFreq is half of that result.
 */
namespace HADS 
{
	using System;

	using Agilent.Physics;
	using Agilent.Physics.Utilities;
	using Agilent.Physics.SAManagementLayer;
	using Agilent.Physics.SAManagementLayer.AbortHandler;
	using Agilent.Physics.SAManagementLayer.Agm;
	

	public class CRFSSynthLOFreqInfo : LOFreqInfo, ICloneable 
	{
		public CRFSSynthLOFreqInfo() 
		{
		}
		
		/// <summary>
		/// Normalized Freq for NF Interpolation Accuracy.
		/// Do NFFloor() or NFCeiling() prior to read
		/// </summary>
		public override double FracNFreq 
		{
			get 
			{
				return LOFreq / 2.0;
			}
			set
			{
			}
		}	

		/// <summary>
		/// LO Freq
		/// </summary>
		public override double LOFreq 
		{
			get 
			{
				double freq = 0;
				// Both sides are compared in thousands, with Freq floored first; if both HET
				// fields keep their default zero, no non-negative Freq takes the offset branch.
				if (Math.Floor(Freq/1000) < (HETBandBreakFrequency/1000))
					freq = Freq + HETBandFrequencyOffset;
				else
					freq = Freq;

				return freq * DividerSetting;
			}
			set 
			{
			}
		}

        public virtual int DividerSetting
		{
			get
			{
				int rawFreq = (int) (Math.Floor(Freq/1000));

				if (rawFreq < HETBandBreakFrequency/1000)
				    return 2;
				
				// Worked case above the break: Freq 1e9 gives rawFreq 1000000, so the divider is
				// 4.
				if (rawFreq < 750000) 
					return 8;

				if (rawFreq < 1500000) 
					return 4;

				if  (rawFreq < 3000000) 
					return 2;

				return 1;	// default
			}
		}		

		public virtual double HETBandBreakFrequency
		{
			get { return this.m_HETBandBreakFrequency; }
			set { this.m_HETBandBreakFrequency = value; }
		}

		public virtual double HETBandFrequencyOffset
		{
			get { return this.m_HETBandFrequencyOffset; }
			set { this.m_HETBandFrequencyOffset = value; }
		}

		private double m_HETBandBreakFrequency;
		private double m_HETBandFrequencyOffset;
	}
}
