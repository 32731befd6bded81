using System;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;

namespace HADS
{
    ///<summary>
    /// CRFSCalIndexing provides methods for manipulating indexing functions to find cal values in baseband based cal arrays. 
    ///</summary>

public class CRFSCalIndexing
{
    /// <summary>
    /// Maps a fractional table index to a value by linear interpolation between the two
    /// neighbouring entries, clamping to the first or last entry outside the table. Example: x =
    /// 1.25 over {10, 20, 40} gives 20 + (40-20)*0.25 = 25.
    /// </summary>
    public static int OneDimensionInterpolate(float x, int[] data)
    {
        //check for out of bounds index
        if (x <= 0)
        {
            return data[0];
        }
        else if (x >= data.Length - 1)
        {
            return data[data.Length - 1];
        }
        else 
        {
            //get nearest indices
            float low = data[(int)(Math.Floor(x))];
            float high = data[(int)((Math.Ceiling(x)))];
            float frac = (float)(x - Math.Floor(x));
            // Rounds half away from zero, so 2.5 becomes 3 and -2.5 becomes -3 rather than
            // banker's rounding to even.
            return (int)Math.Round((high - low) * frac + low ,MidpointRounding.AwayFromZero);
        }
    }

    public static double OneDimensionInterpolate(float x, double[] data)
    {
        //check for out of bounds index
        if (x <= 0)
        {
            return data[0];
        }
        else if (x >= data.Length - 1)
        {
            return data[data.Length - 1];
        }
        else
        {
            //get nearest indices
            double low = data[(int)(Math.Floor(x))];
            double high = data[(int)((Math.Ceiling(x)))];
            double frac = (x - Math.Floor(x));
            return (high - low) * frac + low;
        }
    }

    /// <summary>
    /// Does no bounds check, so x must lie within 0..rowLength-1 and y must be a valid row. An x
    /// past the row end reads into the next row or off the array.
    /// </summary>
    public static int OneDimensionInterpolate(float x, int y, int rowLength, int[] data)
    {
        //get nearest indices
        float low = data[y * rowLength + (int)(Math.Floor(x))];
        float high = data[y * rowLength + (int)((Math.Ceiling(x)))];
        float frac = (float)(x - Math.Floor(x));
        return (int)Math.Round((high - low) * frac + low,MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Returns a fractional index into an ascending frequency table. Example: target 150 over {100,
    /// 200, 300} gives 0 + 50/100 = 0.5.
    /// </summary>
    public static float FreqIndexFromTargetFrequency(int targetFreqkHz, int[] freqIndex)
    {
        int len = freqIndex.Length;

        //find first greater index
        int i = 0;
        // Stops at the last entry, so targets above the table end land on len-1 and extrapolate by
        // a fraction above 1.
        for (i = 0; i < len - 1; i++)
        {
            if (freqIndex[i] >= targetFreqkHz)
            {
                break;
            }
        }

        //find low index
        //continue if valid low index 
        int lowIndex = 0;
        float frac = 0;
        // When the first entry already meets the target, the result is 0 with no extrapolation
        // below the table.
        if (i > 0)
        {
            lowIndex = i - 1;
            float denom = ((float)freqIndex[i]) -
                ((float)freqIndex[lowIndex]);
            float numerator = ((float)targetFreqkHz) -
                ((float)freqIndex[lowIndex]);
            // Duplicate adjacent frequencies would divide by zero, so the upper entry is taken
            // instead.
            frac = (denom != 0.0F) ? (numerator / denom) : 1.0F;
        }

        return lowIndex + frac;
    }    
}
}
