/*
 * Defines the abstract ADC dither control that derived hardware classes implement: the current
 * dither mode and level in dB, binding to the hardware manager, and previews of the mode and level
 * a request would produce.
 */
using Agilent.Physics;

namespace HADS.SigAcq
{
   public abstract class AdcDither : LogicalMeasHW
    {
        public abstract ADCDitherMode Dither
        {
            get;
            set;
        }

        public abstract double CurrentDitherLevelFractionInDB
        {
            get;
        }

        public abstract override void Bind(HardwareManager hardwareManager);

        public abstract ADCDitherMode PreviewDitherMode(ADCDitherMode mode);
        public abstract double PreviewDitherLevelFractionInDB(ADCDitherMode mode);
        public virtual bool HighAvailable { get { return false; } }
        public virtual ADCDitherMode PreviewDitherMode(ADCDitherMode mode, double ifbw)
        {
            // The ifbw argument is ignored here. A HIGH request previews as LOW, and any other
            // mode comes back unchanged, unless a derived class overrides this method.
            if (mode == ADCDitherMode.HIGH)
            {
                return ADCDitherMode.LOW;
            }
            else
            {
                return mode;
            }
        }
    }
}
