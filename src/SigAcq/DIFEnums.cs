/*
 * Enumerations for the hardware type and the InvQ value; NotNeedToSet (2) sits beside the valid
 * values 0 and 1.
 */
namespace HADS.SigAcq
{
	public enum DIFHwTypes
	{
		UnknownHW = 0,
		BorisHWConfig = 1,
		FeldsparHWConfig = 2
	}

	public enum DIFInvQValue
	{
		ValidValue0 = 0,
		ValidValue1 = 1,
		NotNeedToSet = 2
	}
}
