using Agilent.Physics;
using Agilent.Physics.Tools;
using Agilent.PhysicsServices;

namespace HADS.SigAcq
{
    public class T2DmaDriver : ToronadoDmaDriver
    {
        public Latch ml_Dma0Command;
        public Latch ml_Dma0ScatterGather;

        //---------------------------------------------------------------------
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            ml_Dma0Command.Bind(hwMgr);
            ml_Dma0ScatterGather.Bind(hwMgr);

        }

        public void InitHardware()
        {
            // Set the clock lost mode to asynchronous read reset.  Reset the bus on both active empty and active full.
            ml_Dma0Command.Set(7);

            ml_Dma0Control.Set(8442);
            ml_Dma0Type.Set(6);
            ml_Dma0ScatterGather.Set(1);
        }

        protected override bool GetCaptureBufferEnd(
            out uint captureEnd,
            uint bufferBase,
            uint requiredSize,
            uint maxSize,
            ToronadoDmaDriver.CaptureConfig config)
        {
            bool captureOkay = true;

            // The read size is rounded to 32 bytes. If the points are not 32-byte multiples,
            // rounding can go above requiredSize, and the extra shows up as stale points.
            uint readSizeAlignedBytes = Agilent.Physics.BasicMath.MathFunctions.RoundToNearestMultiple(requiredSize, 32u);

            if (readSizeAlignedBytes > maxSize)
            {
                // Move read size to next smaller DMA sweep that will not roll over the acquisition buffer.
                // This will ensure the buffer is not overwritten before it's read.
                do
                {
                    // Each 32-byte step takes points away from the first non-empty bucket, in this
                    // order: discarded, pre-trigger, post-trigger. The channel count times the
                    // point size must divide 32, otherwise the integer division drops points.
                    readSizeAlignedBytes -= 32u;
                    if (config.DiscardedSize >= 32u)
                        config.DiscardedCount -= 32u / (config.Channels * SizeOfPoint(config.AcqType));
                    else if (config.PreTriggerSize >= 32u)
                        config.PreTriggerCount -= 32u / (config.Channels * SizeOfPoint(config.AcqType));
                    else if (config.PostTriggerSize >= 32u)
                        config.PostTriggerCount -= 32u / (config.Channels * SizeOfPoint(config.AcqType));

                }
                while (readSizeAlignedBytes > maxSize);

                // False means the capture was cut short to fit and is not an error.
                captureOkay = false;       // acq size requested so large, rolled over
            }
            
            if (config.ContinuousCapture)
            {
                // Continuous capture wraps through the whole buffer, so its end is maxSize and not
                // based on bufferBase.
                captureEnd = maxSize;
            }
            else
            {
                captureEnd = bufferBase + readSizeAlignedBytes - 32u;     // push capture end sweep boundary below writing in single capture
            }
      
            // Capture end may actually be a few points later than actual buffer end.  As a result,
            // there will be invalid 'stale' data points at the end of the buffer.  Adjust the
            // DMA point count to account for discarded points appended at the end.

            config.StaleDataCount =
                readSizeAlignedBytes / (config.Channels * SizeOfPoint(config.AcqType))          // DMA Capture Size
                - config.PreTriggerCount - config.PostTriggerCount - config.DiscardedCount - config.AdditionalPostTriggerCount;     // minus known points

            return captureOkay;
        }


    }
}
