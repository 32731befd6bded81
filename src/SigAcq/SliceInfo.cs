/*
 * Groups slice counters, slice positions and the first slice's time as public fields, with no
 * behavior.
 */
using System;

namespace HADS.SigAcq
{
public class SliceInfo
{
    public long MaxSliceAvailable;
    public long CurrentSliceNumber;
    public uint CurrentNumberOfSlices;
    public UInt64 FirstSliceTime;
    public long FirstSliceNumber;
    public long SpillOver;
}
}
