/*
 * Abstract contract for hardware objects that list available captures and store a given capture.
 */
using System.Collections.Generic;
using Agilent.SAPhysics.CapturePlayback;

namespace HADS
{
    public abstract class CaptureManagerClient : LogicalMeasHW
    {
        public abstract List<Capture> GetCaptures();
        public abstract void StoreCapture(Capture cap);
    }
}
