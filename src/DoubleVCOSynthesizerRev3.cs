namespace HADS 
{
	using System;

	using Agilent.CommonBaseband.SystemBuilding;
	using Agilent.Physics;
	using Agilent.Physics.SAManagementLayer;
	using Agilent.Physics.SAManagementLayer.AbortHandler;
	using Agilent.Physics.SAManagementLayer.Agm;
	using Agilent.PhysicsImplementation.AlignData;
	using Agilent.PhysicsImplementation.HAD.ExternalMixer;

	/// <summary>
	/// Summary description for DoubleVCOSynthesizerRev3.
	/// </summary>
	public class DoubleVCOSynthesizerRev3 : DoubleVCOSynthesizerRev2
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="loSegment"></param>
		/// <returns></returns>
		/// <remarks>
		/// Changed requirements:
		///		VCO Loop Gain madatory selections based on 1st LO freq selection
		///			Stored in LODataAcqSegmentSynth and written to hardware (2710 hex with MSB first and LSB last) 
		///		[refer to SCPI command SENSe:FREQuency:SYNThesis:VCO:LPGain in "NPM" file, Feb 26, 2004
		///			as of 9279  0x8E1B for 2710 hex when LSB first]
		///	Refer to Recipe 632
		/// </remarks>
		protected override int LoopGain(LODataAcqSegment loSegment) 
		{
			ushort loopGain = 0;
			
			double VCOFreqStart = new DoubleVCOSynthLOFreqInfo(loSegment) { Freq = loSegment.DataAcqStart.Freq }.VCOFreq;
			double VCOFreqStop   = new DoubleVCOSynthLOFreqInfo(loSegment) { Freq = loSegment.DataAcqStop.Freq }.VCOFreq;
			// The midpoint of the VCO span picks the gain; start 2.0 GHz and stop 2.2 GHz give 2.1
			// GHz.
			double VCOFreq = VCOFreqStart + ((VCOFreqStop - VCOFreqStart) / 2.0);
			
			// Unlike Rev2, the lowest range depends on LO mode: NormalNonTracking gives 7 and
			// every other mode gives 6, as in Rev2.
			if (VCOFreq <= LowEndVCOBreakF1 && loSegment.LOMode != LOMode.NormalNonTracking)
			{
				loopGain = 6;
			}
			else if (VCOFreq <= LowEndVCOBreakF1 && loSegment.LOMode == LOMode.NormalNonTracking)
			{
				loopGain = 7;
			}
			else if (VCOFreq <= 2300000000.0 && VCOFreq > LowEndVCOBreakF1)
			{
				loopGain = 7;
			}
				//break F2 (Mandatory Bit)
			else if (VCOFreq <= LowEndVCOBreakF0 && VCOFreq > 2300000000.0) 
			{
				loopGain = 4;
			}
			else if (VCOFreq <= LowEndVCOBreakF && VCOFreq > LowEndVCOBreakF0) 
			{
				loopGain = 5;
			}
			else if (VCOFreq <= 2900000000.0 && VCOFreq > LowEndVCOBreakF) 
			{
				//break F (Mandatory Bit)
				loopGain = 5;
			}
			else if (VCOFreq > 2900000000.0 && loSegment.VCOBand == 0) 
			{
				loopGain = 2;
			}
			else if (VCOFreq <= 3200000000.0 && loSegment.VCOBand == 1) 
			{
				loopGain = 1;
			}
			else if (VCOFreq <= 3400000000.0 && VCOFreq > 3200000000.0)  // CC: HLB-3MQJUH-29D2Y - added back in with the 17 Internal Change List]
			{
				loopGain = 14; 
			} 
			else if (VCOFreq <= 3600000000.0 && VCOFreq > 3400000000.0) 	// CC: HLB-3MQJUH-29D2Y - added back in with the 17 Internal Change List]
			{
				loopGain = 14;  
			}
			else if (VCOFreq <= HighEndVCOBreakF && VCOFreq > 3600000000.0) 
			{
				loopGain = 14;
			}
			else if (VCOFreq <= InitialStartFreq && VCOFreq > HighEndVCOBreakF)  
			{
				loopGain = 13;
			}
			else if (VCOFreq <= HighEndVCOFreqH && VCOFreq > InitialStartFreq) 
			{
				loopGain = 10; //OLD WAS 13, CHANGED TO 10
			}
			else 
			{
				// Any midpoint that no branch accepts throws rather than leaving the gain at zero.
				throw new Exception(String.Format("LoopGain(): Invalid VCOFreq = {0}", VCOFreq));
			}

			return loopGain; 
		}
	}
}
