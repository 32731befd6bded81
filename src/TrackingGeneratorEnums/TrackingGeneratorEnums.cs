namespace HADS.TrackingGeneratorEnums
{
	/// <summary>
	/// Possible values for Tracking Generator attenuator
	/// </summary>
	public enum AttenuatorBandEnum
	{
		/// <summary>
		/// Bands 0..10 are valid. InvalidBand is -1, so check for it before using a band as an
		/// index.
		/// </summary>
		ATTBand0 = 0,
		ATTBand1 = 1,
		ATTBand2 = 2,
		ATTBand3 = 3,
		ATTBand4 = 4,
		ATTBand5 = 5,
		ATTBand6 = 6,
		ATTBand7 = 7,
		ATTBand8 = 8,
		ATTBand9 = 9,
		ATTBand10 = 10,
		InvalidBand = -1
	}

	/// <summary>
	/// Possible values for Tracking Generator HWTG Bridge Channel
	/// </summary>
	public enum BridgeChannelEnum
	{
		/// <summary>
		/// InvalidChannel is -1, outside the valid channels 0 and 1.
		/// </summary>
		OutputToRFBoard = 0,
		ReflectedToRFBoard = 1,
		InvalidChannel = -1
	}

	/// <summary>
	/// Possible values for Tracking Generator diagnostic mux: the temperature sensor, the second LO
	/// level and the ALC level.
	/// </summary>
	public enum DiagMuxEnum
	{
		Temperature = 0,
		NPINeed2LOLevel = 1,
		NPINeedALCLevel = 2
	}

	/// <summary>
	/// Possible values for Tracking Generator frequency bands
	/// </summary>
	public enum FrequencyBandEnum
	{
		RFBand0 = 0,
		UWBand1 = 1,
		UWBand2 = 2,
		UWBand3 = 3,
		UWBand4 = 4,
		InvalidBand = -1
	}

	/// <summary>
	/// If the value of this Enum chagnes, you must review,
	/// by hand, the value of HADS.TGTables.GetNormalizePointCount()
	/// </summary>
	public enum FrequencyPointEnum
	{
		/// <summary>
		/// ElementCount (2) is the number of columns per normalize point. It must equal the count
		/// of fields above it.
		/// </summary>
		Frequency = 0,
		DeltaDACValue = 1,
		ElementCount = 2
	}

	/// <summary>
	/// If the value of this Enum changes, you must review,
	/// by hand, the value of HADS.TGTables.GetInflectionPointCount()
	/// </summary>
	public enum InflectionPointEnum
	{
		/// <summary>
		/// ElementCount (4) is the number of columns per inflection point, covering Frequency,
		/// AttValue, DACValue and Amplitude.
		/// </summary>
		Frequency = 0,
		AttValue = 1,
		DACValue = 2,
		Amplitude = 3,
		ElementCount = 4
	}

	/// <summary>
	/// Possible values for Tracking Generator output channels
	/// </summary>
	public enum OutputChannelEnum
	{
		/// <summary>
		/// This enum lists InvalidChannel first, but its value is still -1. The valid channels are
		/// 0..2.
		/// </summary>
		InvalidChannel = -1,
		BridgeChannel = 0,
		Att25dBChannel = 1,
		DirectChannel = 2
	}
}
