using System.Data;
using System;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;

namespace HADS
{
    ///<summary>
    ///CRFSCalDBIndexing provides methods for manipulating indexing functions to find cal values in cal database based cal arrays. 
    //Note: Cal arrays are called cal maps internally.
    ///</summary>

public class CRFSCalDBIndexing
{
    /// <summary>
    /// Linear interpolation over a cal-database array, with out-of-range indices clamped to the
    /// first or last entry.
    /// </summary>
    public static double Interpolate(double x, CalFileBasicArray data, int tableLength)
    {
        //check for out of bounds index
        if (x <= 0)
        {
            return data.GetValue(0);
        }
        else if (x >= tableLength - 1)
        {
            return data.GetValue(tableLength - 1);
        }
        else
        {
            //get nearest indices
            double low = data.GetValue((int)( Math.Floor(x))) ;
            double high = data.GetValue((int)((Math.Ceiling(x))));
            double frac = (x - Math.Floor(x));
            return (high - low) * frac + low ;
        }
    }
    
    /// <summary>
    /// Interpolates within row y of a row-major table whose rows are rowLength long, clamping to
    /// the row's own ends. Example: row 2 of length 5 starts at index 10.
    /// </summary>
    public static double Interpolate2D(double targetIndex, int y, int rowLength, CalFileBasicArray data)
    {
        // Check for edge cases where interpolation won't work
        if (targetIndex <= 0)
        {
            // less than (or equal to) zero, return zero index
            int index1 = y * rowLength + 0;
            return data.GetValue(index1);
        }

        if (targetIndex >= (rowLength - 1))
        {
            // Greater than last index, return last index
            int index1 = y * rowLength + (rowLength - 1);
            return data.GetValue(index1);
        }

        // Good to go... do the interpolation       
        double lowInt = Math.Floor(targetIndex);
        int lowIndex = (int)(y * rowLength + lowInt);
        double lowValue = data.GetValue(lowIndex);
        // Reading lowIndex+1 is within the row because targetIndex is below rowLength-1 here.
        double highValue = data.GetValue(lowIndex + 1);
        double fraction = (targetIndex - lowInt);

        return (highValue - lowValue) * fraction + lowValue;
    }

    /// <summary>
    /// Returns a fractional index into an ascending frequency table. Example: target 150 over {100,
    /// 200} gives 0.5. Targets past the end extrapolate from the last pair.
    /// </summary>
    public static double FreqIndexFromTargetFrequency(int targetFreqkHz,
        CalFileBasicArray freqTable, int tableLength)
    {
        // Find first greater frequency
        int ii = 0;
        for (ii = 0; ii < tableLength - 1; ii++)
        {
            if (freqTable.GetValue(ii) >= targetFreqkHz)
            {
                break;
            }
        }

        int lowIndex = 0;
        double frac = 0;
        if (ii > 0)
        {
            lowIndex = ii - 1;
            // Here "denom" holds the lower frequency and "numerator" holds the interval width; the
            // quotient is the usual (target-low)/(high-low).
            double denom = freqTable.GetValue(lowIndex);
            double numerator = freqTable.GetValue(ii) - denom;
            double indexTmp = targetFreqkHz - denom;
            // Equal neighbouring frequencies yield fraction 1, which selects the upper entry.
            frac = (numerator != 0.0) ? (indexTmp / numerator) : 1.0;
        }

        return lowIndex + frac;
    }

}
}
