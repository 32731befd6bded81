/*
 * An on/off enum and two interfaces, each exposing a settable mantissa or exponent with its
 * read-only maximum and minimum.
 */
namespace HADS.Manzanita
{
	public enum Enable
	{
		Off = 0,
		On = 1
	}
	public interface IMantissa
	{
		double Mantissa
		{
			get;
			set;
		}
		double MantissaMax
		{
			get;
		}
		double MantissaMin
		{
			get;
		}
	}
	public interface IExponent
	{
		int Exponent
		{
			get;
			set;
		}
		int ExponentMax
		{
			get;
		}
		int ExponentMin
		{
			get;
		}
	}
}
