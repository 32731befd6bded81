/*
 * Enumerations classifying a compensator by implementation, hardware or software, and by kind;
 * each ends with an Unknown member as its highest value.
 */
namespace HADS.CompensatorAttributeType
{
	public enum CompensatorImplementationType
	{
		HardwareCompensation = 0,
		SoftwareCompensation = 1,
		UnknownCompensation = 2
	}

	public enum CompensatorType
	{
		RFCompensator = 0,
		IFCompensator = 1,
		GainCompensator = 2,
		DelayCompensator = 3,
		TransformCompensator = 4,
		ExternalMixCompensator = 5,
		AdcCompensator = 6,
		ExternalUsbPreampCompensator = 7,
		UnknownCompensator = 8
	}
}
