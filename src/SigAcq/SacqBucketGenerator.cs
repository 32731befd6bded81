namespace HADS.SigAcq
{
    // Has any functionality that is common (or identical) for all
    // hardware types
    public abstract class SacqBucketGenerator : SacqGenerator
    {
        public SacqBucketGenerator()
        {
        }

        // Abstract method for special incremental update support.
        // The child classes needs either shared memory or post update system support to receive any incremental updates.
        // Child class should implement the abstract incremental update method to perform an actual update in to the running result.
        // Child classes needs to encapsulate internal result, and execute incremental update on the result buffer b/o running aquisition uses the data.
        // Hence the incremental updates can scale across any form of acquistion and post processing.
        public abstract void IncrementalUpdate(object sender, IncrementalUpdateEventArgs eventArgs);

        // Check for valid configuration
        public override bool SupportedAcquisition(SacqBaseConfig config)
        {
            if (config.SacqReqType == SacqReqTypes.SAAcq)
                return true;

            return false;
        }
    }
}
