using Agilent.Common.Equipment;
using Agilent.Common.Equipment.Collections.Arrays;

using Agilent.Physics;

using Agilent.Physics.Logging;
using Agilent.Physics.HardwareManager;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS.SigAcq
{
   /// <summary>
   /// abstract class provides basic IQ Generator
   /// </summary>
   public abstract class SacqIQGenerator : SacqGenerator
   {
      /// <summary>
      /// calibration data name
      /// </summary>
      public string CalFileName;
      /// <summary>
      /// calibration data index
      /// </summary>
      public int CalFileIndex;

      /// <summary>
      /// scaling factor
      /// </summary>
      protected double m_ScalingFactor;

      /// <summary>
      /// default constructor
      /// </summary>
      public SacqIQGenerator() : base()
      {
         // The sentinel makes the next SetCalFileDatum call write the datum.
         m_ScalingFactor = double.MinValue;
      }

      /// <inheritdoc cref="ReadData" />
      virtual public void ReadData(CapturePlaybackSettings settings, CapturePlaybackResults results) { }

      /// <summary>
      /// Given an IF bandwidth, sample time, IF bandwidth type, IF path determine the IF Bandwidth that
      /// would result when capturing.
      ///
      /// The IF bandwidth is set for the given band.  The IF bandwidth type (Normal, Best, SuperFast, NarrowMax,
      /// WideMax) is for allowing the instrument to put the uwave filter into a bypass version of the IF
      /// bandwidth when trigger delay being greater than 4 microseconds or being less than -4 microseconds.
      /// 
      /// The static model of the IF is used to find the trigger point when the IF bandwidth is bypassed.
      ///
      /// An arbitrary trigger delay cannot be handled.  An arbitrary trigger delay is making use of the ability
      /// of the PNA coded sweep to adjust the trigger.  This adjustment is determined at the end of the sweep.
      /// In order to take advantage of the coded sweep in front panel access in order to task PNA specific
      /// triggering the arbitrary trigger delay is requested.  An error is returned.  The SigAcq needs to be told
      /// arbitrary true and the trigger character false then receive an error of unsettable trigger.
      ///
      /// If going to use a trigger delay which must be handled arbitrarily and all the available trigger sources
      /// can be handled by the coded sweep at the PNA then set arbitrary and trigger rising to false.
      /// </summary>
      /// <param name="requestedBw">requested IF bandwidth in Hertz</param>
      /// <param name="requestedSampleTime">requested sample time in seconds</param>
      /// <param name="ifbwType">IF bandwidth type (Normal, Best, SuperFast, NarrowMax, WideMax)</param>
      /// <param name="ifWideMax">True if IF Bandwidth type is WideMax</param>
      /// <param name="ifPath">IF path (using MSA IFTypes)</param>
      /// <param name="arbitrary"> true if arbitrary trigger</param>
      /// <returns>expected IF Bandwidth, -1 if error or cannot set, 0 if no error and have preview</returns>
      virtual public double PreviewIfBandwidth(double requestedBw, double requestedSampleTime, IfBwTypeSELECT ifbwType, bool ifWideMax, IFTypes ifPath, bool arbitrary)
      {
         // The base gives 0, which means no preview is available.
         return 0;
      }

      /// <summary>
      /// Pass over the Calibration Scalar for being used with the calibration data.
      /// </summary>
      /// <param name="datum">Calibration Scalar</param>
      protected virtual void SetCalFileDatum(double datum)
      {
         // The cal file is only written when a file name is set and the datum has changed since
         // the last write by this instance. The cached value is updated only after SetValue
         // returns.
         if ((CalFileName != null) && (m_ScalingFactor != datum))
         {
            // The 'as' cast gives null when the cal file is not a BasicCalFile, and the call on
            // the next line then throws.
            BasicCalFile calFile =  AlignDataFactory.Instance.GetCalFile(CalFileName) as BasicCalFile;
            calFile.SetValue(CalFileIndex, datum, true);

            m_ScalingFactor = datum;
         }
      }

   }
}
