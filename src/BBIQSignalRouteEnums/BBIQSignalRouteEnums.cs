namespace HADS.BBIQSignalRouteEnums
{
	/// <summary>
	/// The four legs of a differential I/Q pair. The Bar entries are the complementary inputs.
	/// </summary>
	public enum BBIQInputEnum
	{
		I_Input = 0,
		IBar_Input = 1,
		Q_Input = 2,
		QBar_Input = 3
	}

	/// <summary>
	/// The values work as a two-bit mask: Input1 = 2, Input2 = 1, BothInputs = 3 = Input1 | Input2,
	/// and NoInputs = 0.
	/// </summary>
	public enum BBIQInputRouteEnum
	{
		BothInputs = 3,
		Input1 = 2,
		Input2 = 1,
		NoInputs = 0
	}
}
