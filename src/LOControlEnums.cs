namespace HADS
{
	/// <summary>
	/// Loop control band states written to the loop control band latch of the VCO synthesizers.
	/// A state Bn has the value n.
	/// </summary>
	public enum LoopControlBandStates
	{
		B3 = 3,
		B5 = 5,
		B6 = 6,
		B7 = 7
	}

	/// <summary>
	/// Loop control bandwidth states of the VCO synthesizers, narrowest first: B1 (1, the value
	/// used for stepped and zero-span segments), B2 (2) and B4 (4).
	/// </summary>
	public enum LoopControlBandWidthState
	{
		B1 = 1,
		B2 = 2,
		B4 = 4
	}

	/// <summary>
	/// Values of the LO safe state latch. The synthesizers write 0 at Init to leave the safe
	/// state, and SafeLoState before their latches are let go at Shutdown.
	/// </summary>
	public enum HadsLOSafeState
	{
		SafeLoState = 1
	}
}
