/*
 * When the base load reports band 0 as not loaded, rewrites band 0's correction points in place.
 * The mean of all points is built and subtracted from each point, but each point keeps its own
 * first coefficient.
 */
using System;
using System.Collections;
using System.Linq;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Keysight.Physics;

using CompensatorType = HADS.CompensatorAttributeType.CompensatorType;
using ImplementationType = HADS.CompensatorAttributeType.CompensatorImplementationType;

namespace HADS
{
    public class WidebandRFtoIFCorrectorCompensator : WidebandRFtoIFCompensator
    {
        protected override bool[] loadAllTables()
        {
            bool[] result = base.loadAllTables();

            // result[0] is band 0's load status, and only a false value triggers the rewrite.
            if (!result[0])
            {
                // Band 0's slot, read directly since the lookup returns null with compensation off.
                FixCorrections(correctionValues[0]);
            }

            return result;
        }

        private void FixCorrections(ArrayList corrections)
        {
            WidebandRfToIfCorrectionPoint sum = new WidebandRfToIfCorrectionPoint(0);
            for (int i = 0; i < corrections.Count; i++)
            {
                WidebandRfToIfCorrectionPoint current = (WidebandRfToIfCorrectionPoint)corrections[i];

                sum = WidebandRfToIfCorrectionPoint.Add(sum, current);
            }
            // Scaling the running sum by 1/Count turns it into the mean point.
            sum.Scale(1.0 / corrections.Count);

            for (int i = 0; i < corrections.Count; i++)
            {
                WidebandRfToIfCorrectionPoint current = (WidebandRfToIfCorrectionPoint)corrections[i];
                WidebandRfToIfCorrectionPoint updatedPoint = WidebandRfToIfCorrectionPoint.Subtract(current, sum);
                // Restoring index 0 after the subtraction means only the coefficients from index 1
                // onward are shifted by the mean.
                updatedPoint.Coefficients[0] = current.Coefficients[0];
                corrections[i] = updatedPoint;
            }
        }
    }
}
