/*
 * Small enumerations and one struct for settings: step resolution status, sweep configuration,
 * sync, update target, IF routing, and the IF calibration output and input choices.
 */
namespace HADS
{
	public enum StepResolutionStatus
	{
		NA = 0,
		OK = 1,
		IncreaseStepSize = 2
	}

	public enum SweepConfig
	{
		Normal = 0,
		RAM = 1
	}

	public enum Sync
	{
		Auto = 0,
		IntSweep = 1
	}

	/// <summary>
	/// A default instance has active false and both hints zero.
	/// </summary>
	public struct TimeCorrParms
	{
		public bool active;
		public int fftLenHint;
		public int tailHint;
	}

	public enum UpdateDevice
	{
		XilinxPROM = 0,
		PSoC3Flash = 1
	}

	public enum VariableIFRoutingEnum
	{
		Normal = 0,
		FirstIFEqual322pt5 = 1
	}

	public enum WBAIFECalOutputEnum
	{
		ECalOff = 0,
		ECalPassThrough = 1,
		ECalIFStepCal = 2
	}

	public enum WBAIFInputEnum
	{
		UserInput = 0,
		IF300MHzCW = 1,
		IFCalComb = 2
	}
}
