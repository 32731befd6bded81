/*
 * Adds nothing to SAFrontEndLite; its constructor only calls the base constructor.
 */
namespace HADS
{
	public class SAFrontEndLiteRev1 :  SAFrontEndLite
	{
		public SAFrontEndLiteRev1() : base()
		{
		}
	}
}
