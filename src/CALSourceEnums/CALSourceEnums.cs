/*
 * Enumerations for a calibration source: attenuator steps, the kinds of amplitude and DAC point, a
 * flat calibration point index, charge-pump currents, divider modes and power-down states. Several
 * reserve -1 for an invalid value.
 */
namespace HADS.CALSourceEnums
{
	/// <summary>
	/// ElementCount, 5, equals the number of members before it, so it can size a per-attenuator
	/// array.
	/// </summary>
	public enum AmpliutdePointEnum
	{
		Attenuator = 0,
		UpperAmplitude = 1,
		UpperDAC = 2,
		LowerAmplitude = 3,
		LowerDAC = 4,
		ElementCount = 5
	}

	public enum AttenuatorEnum
	{
		InvalidValue = -1,
		/// <summary>
		/// Attenuation falls as the value rises: 0 is 35 dB and 7 is 0 dB, in 5 dB steps.
		/// </summary>
		Attenuator35dB = 0,
		Attenuator30dB = 1,
		Attenuator25dB = 2,
		Attenuator20dB = 3,
		Attenuator15dB = 4,
		Attenuator10dB = 5,
		Attenuator5dB = 6,
		Attenuator0dB = 7
	}

	/// <summary>
	/// Frequency comes first, then one group of five per attenuator in AmpliutdePointEnum's order,
	/// running from 0 dB upward. Index = 1 + 5 × step + field; for example, UpperDACof10dB = 1 + 5
	/// × 2 + 2 = 13, and 1 + 5 × 8 gives ElementCount 41.
	/// </summary>
	public enum CalibrationPointEnum
	{
		Frequency = 0,
		Atteruator0dB = 1,
		UpperAmplof0dB = 2,
		UpperDACof0dB = 3,
		LowerAmplof0dB = 4,
		LowerDACof0dB = 5,
		Atteruator5dB = 6,
		UpperAmplof5dB = 7,
		UpperDACof5dB = 8,
		LowerAmplof5dB = 9,
		LowerDACof5dB = 10,
		Atteruator10dB = 11,
		UpperAmplof10dB = 12,
		UpperDACof10dB = 13,
		LowerAmplof10dB = 14,
		LowerDACof10dB = 15,
		Atteruator15dB = 16,
		UpperAmplof15dB = 17,
		UpperDACof15dB = 18,
		LowerAmplof15dB = 19,
		LowerDACof15dB = 20,
		Atteruator20dB = 21,
		UpperAmplof20dB = 22,
		UpperDACof20dB = 23,
		LowerAmplof20dB = 24,
		LowerDACof20dB = 25,
		Atteruator25dB = 26,
		UpperAmplof25dB = 27,
		UpperDACof25dB = 28,
		LowerAmplof25dB = 29,
		LowerDACof25dB = 30,
		Atteruator30dB = 31,
		UpperAmplof30dB = 32,
		UpperDACof30dB = 33,
		LowerAmplof30dB = 34,
		LowerDACof30dB = 35,
		Atteruator35dB = 36,
		UpperAmplof35dB = 37,
		UpperDACof35dB = 38,
		LowerAmplof35dB = 39,
		LowerDACof35dB = 40,
		ElementCount = 41
	}

	public enum CurrentSettingEnum
	{
		InvalidSetting = -1,
		/// <summary>
		/// Setting n is (n + 1) × 5/16 mA, rounded in the name; for example, 15 gives 5.00 mA.
		/// </summary>
		ICP_0pt31mA = 0,
		ICP_0pt63mA = 1,
		ICP_0pt94mA = 2,
		ICP_1pt25mA = 3,
		ICP_1pt57mA = 4,
		ICP_1pt88mA = 5,
		ICP_2pt19mA = 6,
		ICP_2pt50mA = 7,
		ICP_2pt81mA = 8,
		ICP_3pt13mA = 9,
		ICP_3pt44mA = 10,
		ICP_3pt75mA = 11,
		ICP_4pt06mA = 12,
		ICP_4pt38mA = 13,
		ICP_4pt69mA = 14,
		ICP_5pt00mA = 15
	}

	public enum DividerModeEnum
	{
		Invalid = -1,
		/// <summary>
		/// Values 0 to 13 give divisor 2^n; for example, 13 gives 8192. Values 14 and 15 are the
		/// two LF modes.
		/// </summary>
		Divide_1 = 0,
		Divide_2 = 1,
		Divide_4 = 2,
		Divide_8 = 3,
		Divide_16 = 4,
		Divide_32 = 5,
		Divide_64 = 6,
		Divide_128 = 7,
		Divide_256 = 8,
		Divide_512 = 9,
		Divide_1024 = 10,
		Divide_2048 = 11,
		Divide_4096 = 12,
		Divide_8192 = 13,
		Divide_LF_1 = 14,
		Divide_LF_8 = 15
	}

	public enum SFREQPDNEnum
	{
		InvalidState = -1,
		/// <summary>
		/// In state order the values run 7, 3, 1, 0, with one bit fewer set each step.
		/// </summary>
		PDNState0 = 7,
		PDNState1 = 3,
		PDNState2 = 1,
		PDNState3 = 0
	}
}
