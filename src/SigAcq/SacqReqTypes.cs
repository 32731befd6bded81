/*
 * Kinds of signal acquisition request; UnknownAcq is 0 and the rest count upward from 1 in the
 * order declared.
 */
namespace HADS.SigAcq
{
	public enum SacqReqTypes
	{
		UnknownAcq = 0,
		ADCAcq,
		IQAcq,
		SAAcq,
		FFTAcq,
		FreqCountAcq,
		BBIQAcq,
		ListSeqAcq,
		HardwareFFTAcq,
		IQStreamAcq,
		RealTimeSAAcq,
		EMCTimeDomainAcq,      //2527H
		EMCMonitorSpectrumAcq,
		ApdAcq,
		ChirpCalAlignmentAcq, //C2565H
		PowerAcq, //x3157H
		RepeatedIQAcq,
		MMRXInputDigitizerAcq
	}
}
