/*
 * Plain settable holder for the front-end settings a frequency-response compensator uses:
 * switches, attenuation values, port, IF type and bands. It does no checking; unset members keep
 * their default values, and Bands and Preamps start as null.
 */
using System.Collections.Generic;
using Agilent.Physics;

namespace HADS
{
    public class FreqRespCompensatorParameters
    {
      public FreqRespCompensatorParameters()
      {
      }
      public bool Presel { get; set; }
      public int EAttenSetting { get; set; }
      public int MAttenSetting { get; set; }
      public bool EAtten { get; set; }
      public bool Coupling { get; set; }
      public bool LowBandSwitchOff { get; set; }
      /// <summary>
      /// Virtual, so derived types can supply or check the band list.
      /// </summary>
      public virtual IList<FreqRespBand> Bands { get; set; }
      public bool[] Preamps { get; set; }
      public SignalInput Port { get; set; }
      //No need for SweepMode we dont use sweep within compensation obj.
      public bool MechAttenBypass { get; set; }
      public bool AutoFeGainMode { get; set; }
      public int AutoFeGain { get; set; }
      public IFTypes IFType { get; set; }
      public bool LowNoisePA { get; set; }
      public bool SAtten { get; set; }
      public int SAttenSetting { get; set; }
    }
}
