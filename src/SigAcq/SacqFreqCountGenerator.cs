using Agilent.Common.Equipment;
using Agilent.Common.Equipment.Collections.Arrays;

using Agilent.Physics;

using Agilent.Physics.Logging;
using Agilent.Physics.HardwareManager;

namespace HADS.SigAcq
{
   /// <summary>
   /// class defines the functionality for Frequency Count
   /// </summary>
   public class SacqFreqCountGenerator : SacqGenerator
   {
      /// <summary>
      /// default constructor
      /// </summary>
      public SacqFreqCountGenerator() : base()
      {
      }

      /// <inheritdoc cref="SupportedAcquisition" />
      override public bool SupportedAcquisition(SacqBaseConfig config)
      {
         // Only frequency-count requests are accepted.
         if (config.SacqReqType == SacqReqTypes.FreqCountAcq)
            return true;
         return false;
      }
      /// <inheritdoc cref="Bind" />
      override public void Bind(HardwareManager hwMgr)
      {
      }

   }
}
