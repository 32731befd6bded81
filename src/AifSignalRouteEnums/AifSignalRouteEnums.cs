/*
 * Enumerations naming the choices along an IF signal route: the route itself, the anti-alias
 * filter, the calibrator output and its signal level, the IF filter, the input source, the
 * prefilter and step gain. They hold values only, and nothing here links one enum to another.
 */
namespace HADS.AifSignalRouteEnums
{
	public enum AifSignalRouteSelectEnum
	{
		NarrowBandSwept1 = 0,
		NarrowBandSwept2 = 1,
		NarrowBandSwept3 = 2,
		NarrowBandSwept4 = 3,
		NarrowBandDemod = 4,
		AcprSweptNarrow = 5,
		AcprSwept = 6,
		AcprFft = 7,
		AcprFftWide = 8,
		AcprBypass = 9,
		WideBandDemod = 10,
		/// <summary>
		/// The real routes take values 0 through 10, and this marker follows them at 11.
		/// </summary>
		AifSignalRouteInvalid = 11
	}

	public enum AntiAliasFilterSelectEnum
	{
		AAFilterWide = 0,
		AAFilterNarrow = 1
	}

	public enum CalOutputEnum
	{
		CalOff = 0,
		CalPassthrough = 1,
		CalWidebandAlignment = 2
	}

	public enum IFCalSignalLevelSelectEnum
	{
		IFCalSignalHigh = 0,
		IFCalSignalLow = 1
	}

	public enum IFFilterSelectEnum
	{
		IFFilterModerateBW = 0,
		IFFilterSaw = 1,
		IFFilterBypass = 2
	}

	public enum IFInputRouteSelectEnum
	{
		UserInput = 0,
		IF22pt5MHzCWCal = 1,
		IFLCWideCombCal = 2,
		IFLCNarrowCombCal = 3,
		IFXtalWideCombCal = 4,
		IFXtalNarrowCombCal = 5,
		IFXtalWideSymmetryCombCal = 6,
		IFXtalNarrowSymmetryCombCal = 7,
		/// <summary>
		/// The real input routes take values 0 through 7, and this marker follows them at 8.
		/// </summary>
		IFInputRouteInvalid = 8
	}

	public enum PrefilterSelectEnum
	{
		PrefilterLCWide = 0,
		PrefilterLCNarrow = 1,
		PrefilterCrystalWide = 2,
		PrefilterCrystalNarrow = 3,
		PrefilterBypass = 4
	}

	public enum StepGainSelectEnum
	{
		StepGainDisabled = 0,
		StepGainEnabled = 1
	}
}
