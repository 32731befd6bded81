/*
 * Holds the digitizer's maximum sample rate, copied at construction from
 * MMRXInputDigitizerReceiver's static sample clock rate and exposed as MaxSampleRate. Bind only
 * looks up the receiver with an as-cast, which leaves the field null when the type does not match.
 */
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class SacqMMRXInputDigitizerCapabilitiesContainer : LogicalMeasHW
    {
        private double m_MMRXInputDigitizerSampleClockRate;
        private MMRXInputDigitizerReceiver m_MMRXInputDigitizerReceiver;

        public SacqMMRXInputDigitizerCapabilitiesContainer()
        {
            m_MMRXInputDigitizerSampleClockRate = MMRXInputDigitizerReceiver.MMRXInputDigitizerSampleClockRate;
        }

        public double MaxSampleRate
        {
            get { return m_MMRXInputDigitizerSampleClockRate; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            m_MMRXInputDigitizerReceiver = hwMgr.GetHardware("MMRXInputDigitizerReceiver") as MMRXInputDigitizerReceiver;
            
        }
    }
}
