using Agilent.Common.Equipment;
using Agilent.Common.Equipment.Collections.Arrays;
using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.Physics.ExternalMixerUSBMonitor;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Logging;
using System.Linq;

namespace HADS.SigAcq
{
   /// <summary>
   /// class defines the interface of BBIQ Generator
   /// </summary>
   public abstract class SacqBBIQGenerator : SacqGenerator
   {
      /// <summary>
      /// default constructor
      /// </summary>
      public SacqBBIQGenerator() : base()
      {
      }


      #region methods
      /// <summary>
      /// should get called after readying hardware with new setup, perhaps by captureIQ method for example. sets up the dma and let the instrument
      /// make the data and then return 0 for success or nonzero for no-success.
      /// </summary>
      /// <param name="channel"></param>
      /// <param name="offset"></param>
      /// <param name="length"></param>
      /// <returns></returns>
      public virtual int StartDataOutput(int channel, int offset, int length)
      { return 0; }
      /// <summary>
      /// perform DMA and read data IQ  from FrontPanelArrayMemoty 
      /// should perform dma synchronous (like now) , convert short to double 
      /// and put data in given IQ_Element buffer 
      /// if the hw handles multiple channels then just offset into buffer to get right channel.
      /// </summary>    
      /// <param name="channel">a channel of FrontPanelArrayMemoty</param>
      /// <param name="buffer">buffer to receive data IQ</param>
      /// <param name="length">length of buffer</param>
      /// <param name="abortHandler">in case an abort occurs</param>
      virtual public void DataRead(int channel, double[] buffer, int length, AbortHandler abortHandler) { return; }
      /// <inheritdoc cref="DataReadFloat" />
      virtual public void DataReadFloat(int channel, float[] buffer, int length, AbortHandler abortHandler) { return; }

      /// <summary>
      /// performs task (if any) according to output in settings involves result members:
      /// the results IQresults, TriggerPoint, status, MarkerPoints
      /// </summary>
      /// <param name="settings">as passed to captureIQ along with a pre-allocated sufficiently sized IQdata_buffer per user's notion of sufficient</param>
      /// <param name="results">associated with a given captureIQ call</param>
      virtual public void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results) { return; }

      #endregion methods
   }
}
