/*
 * Builds a gain table for latch codes 0 to 255 whose dB values come from a fixed ratio formula,
 * and keeps the lowest and highest dB seen as the range. The step size reads as zero, and any step
 * that is assigned is ignored.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.PhysicsServices;

namespace HADS
{
    public class AifVarGain : Gain
    {
        public AifVarGain()
        {
            double db = 0;

            InitValueMap(db, 0, true);

            // Worked values: code 0 gives 20*log10(192/1370.88), about -17.07 dB, and code 255
            // gives 20*log10(2117.25/2117.37), about -0.0005 dB. The ratio rises with the code, so
            // these two become Min and Max.
            for (int i = 0; i <= 255; i++)
            {
                //   db = 20*log((i*(7.14 + 0.41) + 192)/(i*7.14*0.41 + 1370.88)) 

                db = 20 * Math.Log10(((double)i * 7.14 + (double)i * 0.41 + 192) / ((double)i * 7.14 * 0.41 + 1370.88));

                InitValueMap(db, i, true);

                // Code 0 seeds both limits so the comparisons below start from a real table value.
                if (i == 0)
                {
                    this.MinValueInDB = db;
                    this.MaxValueInDB = db;
                }

                if (db < this.MinValueInDB)
                {
                    this.MinValueInDB = db;
                }

                if (db > this.MaxValueInDB)
                {
                    this.MaxValueInDB = db;
                }
            }       
        }

        #region IGain

        // This property is disabled as the value is driven by the calfile.
        public override double StepValueInDB
        {
            get
            {
                return 0.0;
            }
            set
            {
                // empty
            }
        }

        #endregion
    }
}
