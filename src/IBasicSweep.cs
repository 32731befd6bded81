/*
 * Sets up a start-to-stop sweep over a time and bucket count, or tunes to one frequency.
 */
namespace HADS
{
    public interface IBasicSweep
    {
        void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets);
        void Tune(double centerFrequency);
    }
}
