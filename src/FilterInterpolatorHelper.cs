/*
 * Compares complex filter responses in the frequency domain and builds zone index tables. GetFFT
 * turns complex time samples into a spectrum with bin 0 at -Fs/2, and TrimFrequencyVector cuts a
 * spectrum in place down to the band fc ± bw/2. GetMagError reduces two equal-length spectra to
 * one dB error figure, and GetMagnitudeError trims both spectra before calling it. Most methods
 * overwrite the vectors they are given.
 */
using System;

using System.Collections.Generic;


using Agilent.CommonBaseband.DspLib;

using Agilent.SA.BackusDsp;



namespace HADS

{
    static public class FilterInterpolatorHelper

    {

        static public double GetMagnitudeError(DspVector refVec, DspVector measVec, double Fs, double bw, double fc)

        {

            double magavg = 0;



            TrimFrequencyVector(refVec, Fs, bw, fc);

            TrimFrequencyVector(measVec, Fs, bw, fc);



            magavg = GetMagError(refVec, measVec);

            

            return magavg;

        }



        /// <summary>
        /// Both inputs are overwritten. Each bin's power ratio is folded to at least 1 by the log,
        /// abs and exp steps; 1 is subtracted and the result squared; the bins are averaged. If
        /// every ratio is 2 or 0.5, each bin gives 1, and the result is 10·log10(2) ≈ 3.01 dB.
        /// </summary>
        static public double GetMagError(DspVector refVec, DspVector measVec)

        {

            double magavg = 0;



            refVec.Inplace_MagnitudeSquared();

            measVec.Inplace_MagnitudeSquared();



            measVec.Binary_Divide(measVec, refVec);

            measVec.Inplace_Log10();

            measVec.Inplace_Abs();

            measVec.Inplace_Exp10();

            measVec.Inplace_Offset(-1);

            measVec.Inplace_MagnitudeSquared();

            measVec.Stat_Mean(measVec);



            magavg = measVec.ArraySegmentDouble[0];

            magavg = 10 * Math.Log10(1 + Math.Sqrt(magavg));

            return magavg;

        }



        static public DspVector GetFFT(Complex[] h)

        {

            DspVector hff = new DspVector();

            // Packs the samples as interleaved real and imaginary doubles, 2N values for N points.
            Agilent.Common.MemoryManager.ArraySegmentEx<double> vvect = Agilent.Physics.MemoryManager.GetSegmentDouble(2 * h.Length);

            int pidx = 0;

            int hidx = 0;

            for (; hidx < h.Length; )

            {

                vvect[pidx++] = h[hidx].re;

                vvect[pidx++] = h[hidx++].im;

            }

            hff.SetData(vvect, true);

            hff.Inplace_FFT(Agilent.SA.BackusDsp.DirectionType.Forward);

            // Moves DC to the middle so index 0 holds -Fs/2, the layout TrimFrequencyVector
            // expects.
            hff.Inplace_SwapHalves();



            return hff;

        }

		/// <summary>
		/// Reverses GetFFT by undoing the half swap before the inverse transform; H is modified in
		/// place.
		/// </summary>
		static public Complex[] GetIFFT(DspVector H)

		{

			H.Inplace_SwapHalves();

			H.Inplace_FFT(DirectionType.Reverse);

			Complex[] retVal = new Complex[H.Points];

			int i = 0;

			for (int j = 0; i < H.Points;)

			{

				double re = H.ArraySegmentDouble[j++];

				double im = H.ArraySegmentDouble[j++];

				retVal[i++] = new Complex(re, im);

			}

			return retVal;

		}

        

        /// <summary>
        /// Keeps the bins whose frequencies lie inside [fc - bw/2, fc + bw/2] by shifting them to
        /// the front and shrinking Points. With Fs = 100, 100 points, fc = 0 and bw = 20, the bin
        /// width is 1, istart = 40, iend = 60, and 21 bins remain.
        /// </summary>
        static public void TrimFrequencyVector(DspVector src, double Fs, double bw, double fc)

        {

            double start = fc - bw / 2;

            double end = fc + bw / 2;

            double fres = Fs / src.Points;

            double fstart = -Fs / 2;

            int istart = (int)Math.Ceiling((start - fstart) / fres);

            int iend = (int)Math.Floor((end - fstart) / fres);

            int iLen = iend - istart + 1;

            int dstidx = 0;

            // Each complex bin takes two doubles, so the source index is twice the bin index.
            int srcidx = 2 * istart;

            while (dstidx < 2 * iLen)

            {

                src.ArraySegmentDouble[dstidx++] = src.ArraySegmentDouble[srcidx++];

            }



            src.Points = iLen;

        }



        static public DspVector GetFrequencyVector(Complex[] h, double Fs, double bw, double fc)

        {

            DspVector hff = GetFFT(h);

            TrimFrequencyVector(hff, Fs, bw, fc);

            return hff;

        }

        /// <summary>
        /// Rebuilds the index arrays, handed back through the ref parameters, when the zone size
        /// changed or either array is null.
        /// </summary>
        static public void SetZoneSize(int newZoneSize, int currentZoneSize, int[] inputZones, int[] inputOffsets, ref int[] inputIndices, int[] outputZones, int[] outputOffsets, ref int[] outputIndices)

        {

            // When the zone size is unchanged and both arrays exist, nothing is rebuilt. Each flat
            // index is zone * size + offset, so zone 2, offset 3, size 8 gives 19.
            if (newZoneSize != currentZoneSize || inputIndices == null || outputIndices == null)

            {

                outputIndices = null;

                int numOutputIndices = outputZones.Length;

                List<int> indices = new List<int>();

                for (int i = 0; i < numOutputIndices; i++)

                {

                    // Output entries whose offset does not fit the zone size are dropped rather
                    // than mapped.
                    if (outputOffsets[i] < newZoneSize)

                    {

                        indices.Add(outputZones[i] * newZoneSize + outputOffsets[i]);

                    }

                }

                outputIndices = indices.ToArray();





                int numInputindices = inputZones.Length;

                inputIndices = new int[numInputindices];

                for (int i = 0; i < numInputindices; i++)

                {

                    // An input offset that does not fit the zone size empties both index arrays.
                    if (inputOffsets[i] >= newZoneSize)

                    {

                        inputIndices = new int[0];

                        outputIndices = new int[0];

                        return;

                    }



                    inputIndices[i] = inputZones[i] * newZoneSize + inputOffsets[i];

                    if (outputOffsets[i] < newZoneSize)

                    {

                        indices.Add(outputZones[i] * newZoneSize + outputOffsets[i]);

                    }



                }



            }

        }

    }
}
