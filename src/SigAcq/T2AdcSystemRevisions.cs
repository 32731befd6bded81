using System.Linq;
using Agilent.Physics;

using System.Xml.Serialization;

using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace HADS.SigAcq
{
	public class T2AdcSystemRev1 : T2AdcSystem
	{
		/// <summary>
		/// Constructor for AdcSystem class - Exposed since it is serializable
		/// </summary>
		public T2AdcSystemRev1()
		{
		
		}

	}

	/// <summary>
	/// T2AdcSystemRev2 is a derivative of T2AdcSystem. The difference in the REV2 HADS demands subtlely
	/// different behavior from the HADS/SIGMAN hardware - hence the need for a derivative.
	/// </summary>
	public class T2AdcSystemRev2 : T2AdcSystem
	{

		/// <summary>
		/// Initialize function that provides the hook required to ensure that the current state of the
		/// are is arisen properly and that interrupt synchronization is operational. This function is only
		/// called when the instruments boot.
		/// </summary>
		public override void Init()
		{
			// Call base initialization
			base.Init();

			// Initiate here if the CC is capable of firing interrupts at this time of Boot
			if (ControlCodeVersion >= 71)
			{
				// Reads the pending status so that ArmInterrupts can clear exactly the bits that
				// are set.
				ushort serialData = 0;
				InterruptsStatusLatch.Get(ref serialData);

				// Arms only when the control code version is 71 or later; older control code
				// leaves all interrupts disabled, as set by base.Init.
				ArmInterrupts(serialData);
			}
		}
	}

	/// <summary>
	/// T2AdcSystemRev3 is a derivative of T2AdcSystem. The difference in the REV3 HADS demands a bit differnet 
	/// behavior from the HADS/SIGMAN hardware - hence the need for a derivative.
	/// </summary>
	public class T2AdcSystemRev3 : T2AdcSystem
	{
		/// <summary>
		/// Initialize function that provides the hook required to ensure that the current state of the
		/// are is arisen properly and that interrupt synchronization is operational. This function is only
		/// called when the instruments boot.
		/// </summary>
		public override void Init()
		{
			// Call base initialization
			base.Init();

			// Initiate here if the CC is capable of firing interrupts at this time of Boot
			if (ControlCodeVersion >= 83)
			{
				ushort serialData = 0;
				InterruptsStatusLatch.Get(ref serialData);

				// Same as Rev2, but the threshold here is control code version 83.
				ArmInterrupts(serialData);
			}
		}

	}

	
}
