/////////////////////////////////////////////////////////////////////////////
//    FILE:   ToronadoAdcCompensator.cs
//
//    DESCRIPTION:
//        Scaling compensator for ADC acquisition data.
/////////////////////////////////////////////////////////////////////////////

using System;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.SAPhysics.DSPSignal;

namespace HADS.SigAcq
{
  /// <summary>
  /// Scales raw ADC words into ADCSignal samples. It only stores the scale factor on the
  /// destination and never multiplies the data.
  /// </summary>
  public class ToronadoAdcCompensator : ToronadoCompensator
  {
    #region Public Methods
    /***************************************************************************/
    /// <summary>
    /// Apply scaling and copy integer data from one buffer to another.
    /// </summary>
    /// <param name="source">
    /// Array segment containing source data
    /// </param>
    /// <param name="sourceOffset">
    /// First source sample index
    /// </param>
    /// <param name="count">
    /// Number of samples to be copied, in ADC samples.  Must be even.  Source buffer requires one
    /// more full s-word than is represented by the count.
    /// </param>
    /// <param name="destination">
    /// Buffer to receive copied data.  The class is responsible for allocating the buffer.
    /// </param>
    /// <param name="destinationOffset">
    /// Index within the destination buffer at which to start.
    /// </param>
    /// <param name="scaleFactor">
    /// scaleFactor needed to invert conversion from ADC counts to rsf-dBm
    /// </param>
    /// <returns>true=success, false=failure</returns>
    /***************************************************************************/
    public bool ScaleAndCopy(ArraySegmentEx<int> source, int sourceOffset, int count, 
        ADCSignal destination, int destinationOffset, double scaleFactor)
    {
      // The scale factor travels with the signal, so the integer samples stay raw counts and a
      // consumer applies ScaleValue later.
      destination.ScaleValue = scaleFactor;
      destination.Packed = true;

      // The destination buffer must already hold int[] with room for destinationOffset + count
      // samples past Data.Offset. Nothing here checks the length.
      int[] dstData = (int[])destination.Data.Buffer;
      int dstOffset = destination.Data.Offset + destinationOffset;
      int i;

      // At the moment, this will look like simple copying, since we are only considering
      // full-length boards.   However, eventually we will want to support the need for the
      // socket adaptor, at which time something more complicated will happen.
      for (i = 0; i < count; i++)
      {
        // extract the upper 16 bits of the (packed) s-word
        dstData[dstOffset + i] = (int)(source[i + sourceOffset] >> 16);
      }

      return true;
    }

    /// <summary>
    /// Reads two 16-bit samples packed into each source int. An even sample index takes the low
    /// half and an odd index takes the high half. For example, sourceOffset 3 and i 0 read the high
    /// half of source[1].
    /// </summary>
    public bool ScaleAndCopyShort(ArraySegmentEx<int> source, int sourceOffset, int count,
        ADCSignal destination, int destinationOffset, double scaleFactor)
    {
      destination.ScaleValue = scaleFactor;
      destination.Packed = true;

      int[] dstData = (int[])destination.Data.Buffer;
      int dstOffset = destination.Data.Offset + destinationOffset;
      int i;

      for (i = 0; i < count; i++)
      {
        // use long to maintain int as 32 bits
        int j = (i + sourceOffset) / 2;
        // This parity test assumes i + sourceOffset is non-negative. A negative sum gives a
        // remainder of -1 and would be treated as even.
        bool odd = ((i + sourceOffset) % 2) == 1;

        // Widening to long keeps the 0xffff0000 mask and the shift from being affected by a
        // negative int's sign bit.
        long temp = source[j];

        if (odd == true)
        {
          // The (short) cast sign-extends the 16-bit half, so 0xFFFF becomes -1 in the
          // destination.
          dstData[dstOffset + i] = (short)((temp & 0xffff0000) >> 16);
        }
        else
        {
          // The low half is also sign-extended through (short). Both halves are signed 16-bit
          // values.
          dstData[dstOffset + i] = (short)(temp & 0x0ffff);
        }
      }

      return true;
    }


    #endregion // Public Methods
  }
}
