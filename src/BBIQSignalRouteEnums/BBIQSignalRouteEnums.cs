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

	/// <summary>
	/// Values written to the input and differential switch latches of the baseband I/Q route: 1
	/// closes a switch, 0 opens it.
	/// </summary>
	public enum BBIQSwitchEnums
	{
		IPositiveDisable = 0,
		IPositiveEnable = 1,
		QPositiveDisable = 0,
		QPositiveEnable = 1,
		InputSingleEnded = 0,
		InputDifferential = 1
	}

	/// <summary>
	/// Value of an input's "on" LED latch (I, Q).
	/// </summary>
	public enum BBIQInputEnableLedValueEnum
	{
		Disabled = 0,
		Enabled = 1
	}

	/// <summary>
	/// Value of an input's differential LED latch (I-bar, Q-bar): lit when the complementary input
	/// is in use.
	/// </summary>
	public enum BBIQInputDifferentialEnableLedValueEnum
	{
		Disabled = 0,
		Enabled = 1
	}

	/// <summary>
	/// Value of the calibrator output LED latch.
	/// </summary>
	public enum BBIQCalOutEnableLedValueEnum
	{
		Off = 0,
		Enabled = 1
	}

	/// <summary>
	/// Relay word bits of input 1 (the Q relays, K201 group) on the Rev1 board for each termination
	/// and configuration; they lie within the input's mask of the relay word (99: bits 0, 1, 5, 6).
	/// Bits 0 and 1 terminate the positive and negative legs in 50 ohms, bit 5 routes the
	/// differential path and bit 6 the single-ended path.
	/// </summary>
	public enum BBIQRelayQ201MaskEnum
	{
		Input1Rev1Single1Meg = 0x40,
		Input1Rev1Diff1Meg = 0x20,
		Input1Rev1Single50 = 0x41,
		Input1Rev1Diff50 = 0x23
	}

	/// <summary>
	/// Relay word bits of input 2 (the I relays, K201 group) on the Rev1 board, within the input's
	/// mask (284: bits 2, 3, 4, 8): bits 2 and 3 terminate the legs in 50 ohms, bit 4 routes the
	/// differential path and bit 8 the single-ended path.
	/// </summary>
	public enum BBIQRelayI201MaskEnum
	{
		Input2Rev1Single1Meg = 0x100,
		Input2Rev1Diff1Meg = 0x10,
		Input2Rev1Single50 = 0x104,
		Input2Rev1Diff50 = 0x1C
	}

	/// <summary>
	/// SPI relay word bits of input 1 (the Q relays, K17 group) on the Rev1 board, within the
	/// input's mask (783: bits 0-3, 8, 9): bits 0 and 1 select 50 ohms on the positive and negative
	/// legs, bits 2 and 3 the 1 megohm attenuators, bit 8 the single-ended and bit 9 the
	/// differential amplifier input.
	/// </summary>
	public enum BBIQSpiRelayQ17MaskEnum
	{
		Input1Rev1Single50 = 0x101,
		Input1Rev1Diff50 = 0x203,
		Input1Rev1Single1Meg = 0x104,
		Input1Rev1Diff1Meg = 0x20C
	}

	/// <summary>
	/// SPI relay word bits of input 2 (the I relays, K17 group) on the Rev1 board, within the
	/// input's mask (3312: bits 4-7, 10, 11), laid out as those of input 1 four bits (amplifier
	/// inputs two bits) higher.
	/// </summary>
	public enum BBIQSpiRelayI17MaskEnum
	{
		Input2Rev1Single50 = 0x410,
		Input2Rev1Diff50 = 0x830,
		Input2Rev1Single1Meg = 0x440,
		Input2Rev1Diff1Meg = 0x8C0
	}
}
