using System;
using Agilent.Physics;

namespace HADS.SigAcq
{
  public class DetectorInfo
  {
    public int index;
    public int bitfield;
    public int avgCntOffset;
    public const int Unassigned = -1;
    /// <summary>
    /// Each VBW_2 variant is its base value plus 8. Value 7 is not used.
    /// </summary>
    public const int Sample = 0;
    public const int Peak = 1;
    public const int Pit = 2;
    public const int RosenFell = 3;
    public const int MaxMin = 4;
    public const int AverageSum = 5;
    public const int AverageCount = 6;
    public const int SampleVBW_2 = 8;
    public const int PeakVBW_2 = 9;
    public const int PitVBW_2 = 10;
    public const int RosenFellVBW_2 = 11;
    public const int MaxMinVBW_2 = 12;
    public const int AverageSumVBW_2 = 13;
    public const int AverageCountVBW_2 = 14;

    public DetectorInfo()
    {
      index = Unassigned;
      bitfield = Unassigned;
      // -9 marks an unset count offset, separate from Unassigned (-1).
      avgCntOffset = -9;
    }
    public void Reset()
    {
      index = Unassigned;
      bitfield = Unassigned;
      avgCntOffset = -9;
    }
    public void CopyFrom(DetectorInfo src)
    {
      index = src.index;
      bitfield = src.bitfield;
      avgCntOffset = src.avgCntOffset;
    }
  }

  public class VbwInfo
  {
    // Acquisition knows quite a bit about how the various VBWs and detectors
    // have been configured.  However, the bandwidth object does not currently 
    // have that information, and isn't architecturally allowed to probe the Acq
    // object for it.   This simple structure lets the Acq object pass on its 
    // relevant info, so the vbw can be debugged and trace queried if needed.
    // RBW and the nominal filter number will be known by the Bandwidth object.

    public double vbw; // real vbw in Hz for this lower (higher decimation) sweep
    public VBWAverageType avgType; // Linear, log, or power
    public int filters; // number to average (shape)
    public DetectorInfo[] detectors;  // most 2 at the moment, not counting... 

    public VbwInfo()
    {
      vbw = 0;
      // Reset restores filters to 1 for the same reason.
      filters = 1; // even Single or LOSW has one internal corrective adjustment by default
      // Fixed at two entries. Reset relies on every entry being non-null.
      detectors = new DetectorInfo[2];
      detectors[0] = new DetectorInfo();
      detectors[1] = new DetectorInfo();
    }
    public void Reset()
    {
      vbw = 0;
      filters = 1;
      for (int ii = 0; ii < detectors.Length; ii++)
      {
        // an unused detector instance will have all vars
        // set to -1 (invalid)
        detectors[ii].Reset();
      }
    }

  }

}
