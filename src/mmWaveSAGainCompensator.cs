/*
 * Supplies the preamp gain for the mmWave input path by overriding SAGainCompensator. Bind looks
 * up the mmWave input switch after the base binding, and GetPreampGain returns its preamp route
 * gain.
 */
using Agilent.PhysicsServices;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.Service;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.CalFileItem;
using CalFile = Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;

namespace HADS
{
   public class mmWaveSAGainCompensator : SAGainCompensator
   {
       #region mmWave compensation variables
     private mmWaveInputSwitch m_mmWaveInputSwitch = null;
       #endregion
      public override void Bind(HardwareManager hwMgr)
      {
          base.Bind(hwMgr);
          m_mmWaveInputSwitch = hwMgr.GetHardware("mmWaveInputSwitch") as mmWaveInputSwitch;
      }

      protected override double GetPreampGain()
      {
          double defPreampGain = 0.0;
          // Dereferenced without a null check, so Bind must have found the switch.
          defPreampGain += m_mmWaveInputSwitch.PreampRouteGain;
          return defPreampGain;
      }

   }
}
