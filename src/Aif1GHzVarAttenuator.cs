/*
 * Maps each hardware attenuation step to a latch code of twice its dB value during Bind, then
 * copies the configured working, hardware, reference and step values into the generic value
 * ranges. The Locked property reaches the value latch only once that latch is bound.
 */
using System;

namespace HADS
{
    public class Aif1GHzVarAttenuator : AifVarAttenuator
    {
        public override bool Locked
        {
            get
            {
                Boolean ret = false;

                // Without a bound value latch the attenuator reports unlocked and ignores lock
                // requests.
                if ((ValueLatch != null) && ValueLatch.Bound)
                {
                    ret = ValueLatch.Lock;
                }

                return ret;
            }

            set
            {
                if ((ValueLatch != null) && ValueLatch.Bound)
                {
                    ValueLatch.Lock = value;
                }
            }
        }  
    
        public override void Bind(HardwareManager hardwareManager)
        {
            // Add each attenuation step of the hardware range to value map
            BindBaseLatches(hardwareManager);

            // For example, a 0 to 31.5 dB range in 0.5 dB steps gives 63 + 1 = 64 map entries; the
            // cast truncates the step count.
            int numAtts = (int)((HwMaxAttenInDB - HwMinAttenInDB) / AttenStepInDB) + 1;
            double valInDb = HwMinAttenInDB;
            int latchValue = 0;
            for (int i = 0; i < numAtts; i++)
            {
               latchValue = ConvertToLatchValue(valInDb);
               InitValueMap(valInDb, latchValue, true);

                valInDb += AttenStepInDB;
            }
            MinValueInDB = MinAttenInDB;
            MaxValueInDB = MaxAttenInDB;       

            // Sets the working and hardware ranges for the Aif VAtten.
            HwMinValueInDB = HwMinAttenInDB;
            HwMaxValueInDB = HwMaxAttenInDB;

            RefValueInDB = RefAttenInDB;

            StepValueInDB = AttenStepInDB;
        }

        /// <summary>
        /// converts the dB value to hardware latches.
        /// </summary>
        protected override int ConvertToLatchValue(double valueInDB)
        {
            // Each 0.5 dB is one latch unit, so 31.5 dB gives 63, and anything below a half-dB
            // step is truncated.
            return (int)(valueInDB * 2);
        }
    }
}
