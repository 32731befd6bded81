/*
 * A latch reads into a 32- or 64-bit reference, writes a 32-bit value, and returns a bool for each
 * call.
 */
namespace HADS.Manzanita
{
	public interface ILatch
	{
		bool Get(ref uint value);
		bool Get(ref ulong value);

		bool Set(uint value);
	}
}
