/*
 * Estimates FFT scalloping loss in dB from the peak bin and two bins on each side, and also
 * returns the fractional bin.
 */
namespace HADS.SigAcq
{
	public interface IFftScallopingLoss
	{
		double EstimateFftScallopingLoss_dB(double left2BinsPower_dBm, double leftBinPower_dBm, double peakBinPower_dBm, double rightBinPower_dBm, double right2BinsPower_dBm, out double fractionalBin);
	}
}
