using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;

namespace HADS.SigAcq
{
   /// <summary>
   /// abstract class provides ADC data capture abilities
   /// </summary>
   public abstract class SacqAdcGenerator : SacqGenerator
   {
      /// <summary>
      /// default constructor
      /// </summary>
      public SacqAdcGenerator()
         : base()
      {
      }

      /// <summary>
      /// setup DMA without starting data capturing
      /// </summary>
      /// <param name="offset">it gives the target address of memory data acquisition</param>
      /// <returns>zero when it is successful. if it is not success, it gets non zero return</returns>
      virtual public int SetupDmaOnly(int offset) { return 0; }
      /// <summary>
      /// start perform DMA and read data into Front Panel Array Memory
      /// </summary>
      /// <returns>true if it is successfully. if it is not success, it gets false return</returns>
      virtual public bool PerformDma() { return false; }
      /// <summary>
      /// compute the ADC full scale voltage based on the Front Panel Array specification values
      /// </summary>
      /// <param name="externalScaling">gets external scaling factor such as preampliifer gain</param>
      /// <returns>ADC full scale voltage in RMS (root mean square) values</returns>
      virtual public double DeriveScaling(double externalScaling) { return 0.0; }
      /// <summary>
      /// deriving ADC scaling factor from related signal path interested at Front Panel Array
      /// </summary>
      /// <param name="sigPathGain">signal path gain in dB unit</param>
      /// <returns>ADC scaling factor</returns>
      virtual public double DeriveADCScaling(double sigPathGain) { return 1.0; }
   }
}
