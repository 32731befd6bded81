using System;
using Agilent.Physics;

namespace HADS
{
  /// <summary>
  /// Registers a 3 component LO frequency with a LoDataAcqSegment
  /// </summary>
  public class DDSSynthLOFreqInfo : LOFreqInfo, ICloneable
  {

    /// <summary>
    /// Only constructor.  Registers a 3 component LO frequency with a
    /// LoDataAcqSegment
    /// </summary>
    public DDSSynthLOFreqInfo(LODataAcqSegment loDataAcqSegment)
      : base(loDataAcqSegment) { }

    /// <summary>
    /// 
    /// </summary>
    public override double FracNFreq
    {
      get { throw new Exception("DDSSynthLOFreqInfo::get_FracNFreq() not applicable"); }
      set { throw new Exception("DDSSynthLOFreqInfo::set_FracNFreq() not applicable"); }
    }

    /// <summary>
    /// 
    /// </summary>
    public decimal DDSFreq
    {
      get
      {
        decimal ddsFreq;
        // Added for LO dithering feature. 
        DDSSynthLODataAcqSegment loDataAcqSegment = m_loSegment as DDSSynthLODataAcqSegment;

        // Crystal-only modes use a fixed ratio of 2 or 4 by band. Every other mode uses ESOT over
        // Divider from the owning segment, which must be a DDSSynthLODataAcqSegment with nonzero
        // ESOT.
        switch (LOMode)
        {
          case LOMode.XOnlyDDS:
          case LOMode.XOnlySweptDDS:
            if (this.LOBand == 0)
            {
              ddsFreq = (decimal)LOFreq / 2.0m;
            }
            else   // LO band = 1
            {
              ddsFreq = (decimal)LOFreq / 4.0m;
            }
            break;
            
          default:
            // Changed Divider/ESOT value to decimal for LO dithering feature. 
            // Avoid overflow when shifting multiplication order first.
            ddsFreq = ((decimal)LOFreq * loDataAcqSegment.Divider) / loDataAcqSegment.ESOT;
            break;
        }
        return ddsFreq;
      }
      set
      {
        // Added for LO dithering feature. 
        DDSSynthLODataAcqSegment loDataAcqSegment = m_loSegment as DDSSynthLODataAcqSegment;

        switch (LOMode)
        {
          case LOMode.XOnlyDDS:
          case LOMode.XOnlySweptDDS:
            if (this.LOBand == 0)
            {
              LOFreq = (double)(value * 2.0m);
            }
            else // LOband = 1;
            {
              LOFreq = (double)(value * 4.0m);
            }
            break;

          default:
            //  m_loSegment typecast to DDSSynthLODataAcqSegment.
            LOFreq = (double)((value / loDataAcqSegment.Divider) * loDataAcqSegment.ESOT);
            break;
        }
      }
    }

    /// <summary>
    /// 
    /// </summary>
    protected int LOBand
    {
      //  m_loSegment directly.
      get { return (m_loSegment.LOBand); }
    }
  }
}
