using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	///  LO FPGA update for Super clusters: 50 MHz base oscillator, PTS counter fix
	/// </summary>	
	public class VCOSynthesizerRev3 : VCOSynthesizerRev2
	{
		/// <summary>
		/// Sets the pretune rate to the float table and calls BaseVcoSynthInit instead of the
		/// parent Init, bypassing Rev2's version check.
		/// </summary>
		public override void Init()
		{
			SafeStateLatch.Set(0);
			ControlPretuneRate.Set((ushort) PretuneRateState.FloatTable);
			BaseVcoSynthInit();
			ControlFastLock = 0;

			#region parameter validation
			ushort requiredFpgaVersion = 0x023D;
			// Simulator returns 0 for FPGA Version
			if ((ControlCodeVersion < requiredFpgaVersion) && !SimulatedHardware)
			{
				throw new Exception(string.Format("Incorrect LO FPGA version, required version = 0x{0,4:X} current version = 0x{1,4:X}",
					requiredFpgaVersion, ControlCodeVersion));
			}
			#endregion parameter validation
		}
	}
}
