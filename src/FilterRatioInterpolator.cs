using System;
using System.Xml.Linq;
using Agilent.CommonBaseband.HWControl;
using ArrayOfMethods = Agilent.CommonBaseband.DspLib.ComplexVectorMath;
using Agilent.CommonBaseband.DspLib;
using Agilent.SA.BackusDsp;
using BackusStepCal = Agilent.CommonBaseband.HWControl.StepCalComplexResult[];
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using System.Collections.Generic;

namespace HADS
{
    /// <summary>
    /// The Ratio Interpolator uses provides a ratio model list by mapping current
    /// states to closest states in cal state list, alters the cal table in order
    /// to use the ratio list, then unalters the cal state list to match its orginal 
    /// state after the interpolation is complete.
    /// </summary>
    public class FilterRatioInterpolator : IFilterInterpolator
    {
        #region RatioHeaderOffset

        private class RatioHeaderOffset
        {
            public const int ReferenceZone = 0;
            public const int ReferenceOffset = 1;
            public const int MeasureZone = 2;
            public const int MeasureOffset = 3;
            public const int NumberOfRatioStates = 4;
            public const int WorseErrorZone = 5;
            public const int WorseErrorOffset = 6;
            public const int MaxError = 7;
            public const int Fc = 8;
            public const int Bw = 9;
            public const int DynamicErrorState = 10;				
            public const int Reserved1 = 11;
            public const int Reserved2 = 12;
            public const int Reserved3 = 13;
            public const int Reserved4 = 14;
            public const int Reserved5 = 15;
            public const int FirstInputEntry = 16;
        }

        #endregion RatioHeaderOffset

        private int m_referenceZone;
        private int m_referenceOffset;
        private int m_referenceState;
        private int m_measureZone;
        private int m_measureOffset;
        private int m_measureState;
        private int m_worseErrorZone;
        private int m_worseErrorOffset;
        private int m_worseErrorState;
        private double m_maxError;
        private double m_fc;
        private double m_bw;
        private bool m_dynamicErrorState;
        private System.Collections.Generic.List<int> m_inputZones;
        private System.Collections.Generic.List<int> m_inputOffsets;
        private System.Collections.Generic.List<int> m_inputStates;
        private System.Collections.Generic.List<int> m_outputZones;
        private System.Collections.Generic.List<int> m_outputOffsets;
        private System.Collections.Generic.List<int> m_outputStates;
        private int m_zoneSize;
        private string m_calTable;
        private int m_tableOffset;

        private enum EvalType
        {
            NoEval = 0,
            TestEval = 1,
            FullEval = 2
        }

        /// <summary>
        /// constructor extract data from calibration file.
        /// </summary>
        /// <param name="CalFile">The name of the calibration file
        /// containing the FilterInterpolatorDirect cal table.</param>
        /// <param name="index">Index used to offset the starting point in the calibration file</param>
        public FilterRatioInterpolator(string CalFile, ref int index)
        {
            // cast to basic cal file for fast access.
            // any filter using this will have a basiccalfile
			m_calTable = CalFile;
			m_tableOffset = index;

			BasicCalFile calTable = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile(m_calTable) as BasicCalFile;

			// Header layout starts at index: each field is read from index plus its
			// RatioHeaderOffset constant, so the reads here and the writes in CreateCoeffs must
			// stay in step with those constants.
			m_referenceZone = (int)calTable[index];
			m_referenceOffset = (int)calTable[index + RatioHeaderOffset.ReferenceOffset];
			m_measureZone = (int)calTable[index + RatioHeaderOffset.MeasureZone];
			m_measureOffset = (int)calTable[index + RatioHeaderOffset.MeasureOffset];
			int numStates = (int)calTable[index + RatioHeaderOffset.NumberOfRatioStates];
			m_worseErrorZone = (int)calTable[index + RatioHeaderOffset.WorseErrorZone];
			m_worseErrorOffset = (int)calTable[index + RatioHeaderOffset.WorseErrorOffset];
			m_maxError = calTable[index + RatioHeaderOffset.MaxError];
			m_fc = calTable[index + RatioHeaderOffset.Fc];
			m_bw = calTable[index + RatioHeaderOffset.Bw];
			// The flag is stored as a double and is on only when it equals exactly 1; any other
			// value, including 2, leaves the worst error state fixed to the one read from the
			// table.
			m_dynamicErrorState = calTable[index + RatioHeaderOffset.DynamicErrorState] == 1;
			m_inputZones = new System.Collections.Generic.List<int>(numStates);
			m_inputOffsets = new System.Collections.Generic.List<int>(numStates);
			m_outputZones = new System.Collections.Generic.List<int>(numStates);
			m_outputOffsets = new System.Collections.Generic.List<int>(numStates);
			// Slots 11 to 15 are reserved, so the state lists begin at offset 16. The four lists
			// follow one another in blocks of numStates entries: all input zones, then input
			// offsets, then output zones, then output offsets.
			index = index + RatioHeaderOffset.FirstInputEntry;
			for (int i = 0; i < numStates; i++)
			{
				m_inputZones.Add((int)calTable[index++]);
			}
			for (int i = 0; i < numStates; i++)
			{
				m_inputOffsets.Add((int)calTable[index++]);
			}
			for (int i = 0; i < numStates; i++)
			{
				m_outputZones.Add((int)calTable[index++]);
			}
			for (int i = 0; i < numStates; i++)
			{
				// On return the ref index points just past this interpolator's data, so the caller
				// can build the next interpolator from the same table. For example, with numStates
				// 3 the block is 16 + 4 * 3 = 28 entries long.
				m_outputOffsets.Add((int)calTable[index++]);
			}
        }

        /// <summary>
        /// Gets the output states that may be outside of the mask.
        /// Excludes the worse error test state.
        /// </summary>
        /// <returns>list of output states</returns>
        public virtual System.Collections.Generic.List<int> GetOutputStates()
        {
            // Return filter of all input states except worse error state,
            // since worse error state may not have a ratio state associated
            System.Collections.Generic.List<int> outputBuffer = new System.Collections.Generic.List<int>(m_outputStates);
            // Remove the worse error state so no ratios are applied to it
            outputBuffer.Remove(m_worseErrorState);
            return outputBuffer;
        }

        /// <summary>
        /// Gets the states that are needed to apply the ratios. This includes both input
        /// and output states. The ratio is applied to the input state to give the output state
        /// </summary>
        /// <returns>a List of all required states</returns>
        public virtual System.Collections.Generic.List<int> GetCoeffGenStates()
        {
            System.Collections.Generic.List<int> outputBuffer = new System.Collections.Generic.List<int>();
            // Output states come first and input states second, and duplicates are kept. A state
            // that is both an input and an output appears twice.
            outputBuffer.AddRange(m_outputStates);
            outputBuffer.AddRange(m_inputStates);
            return outputBuffer;
        }

        /// <summary>
        /// Gets the error found when creating the coeff table
        /// </summary>
        /// <returns>the error found when creating the coeff table</returns>
        public virtual double GetModelError()
        {
            return m_maxError;
        }

        /// <summary>
        /// Gets the worst error state found when creating the coeff table
        /// </summary>
        /// <returns>Thworst error state found when creating the coeff table</returns>
        public virtual int GetWorstErrorState()
        {
            return m_worseErrorState;
        }

        /// <summary>
        /// Sets the zone size of the filter being worked on.
        /// Not used by all filter interpolators.
        /// </summary>
        /// <param name="zoneSize">the zone size of the filter</param>
        public virtual void SetZoneSize(int zoneSize)
        {
            // no need to recalculate if the zone size is the same and
            // the buffers exist already
            if ((zoneSize != m_zoneSize || m_inputStates == null || m_outputStates == null))
            {
                System.Collections.Generic.List<int> inputStateBuffer =
                    new System.Collections.Generic.List<int>(m_inputZones.Count);
                System.Collections.Generic.List<int> outputStateBuffer =
                    new System.Collections.Generic.List<int>(m_inputZones.Count);
                // Check that offsets are less than zone size
                // More robust would be to convert the in offsets and check 
                // that they are also valid
                if ((m_referenceOffset < zoneSize) && (m_measureOffset < zoneSize))
                {
                    m_referenceState = ((zoneSize * m_referenceZone) + m_referenceOffset);
                    m_measureState = ((zoneSize * m_measureZone) + m_measureOffset);
                    // When the worst error offset does not fit the zone size, the state is set to
                    // -1, which matches no output state.
                    m_worseErrorState = m_worseErrorOffset < zoneSize ? (zoneSize * m_worseErrorZone) + m_worseErrorOffset : -1;

                    // convert state offsets to absolute states using zone size
                    // convert from zone and offset to zones and offset for this
                    // different zone size
                    int lim = m_outputZones.Count;
                    for (int i = 0; i < lim; i++)
                    {
                        // A pair is dropped unless both offsets fit. This keeps the two lists the
                        // same length and index-aligned, because EvaluateRatios pairs them by
                        // position.
                        if (m_inputOffsets[i] < zoneSize &&
                            m_outputOffsets[i] < zoneSize)
                        {
                            inputStateBuffer.Add((m_inputZones[i] * zoneSize) +
                                m_inputOffsets[i]);
                            outputStateBuffer.Add((m_outputZones[i] * zoneSize) +
                                m_outputOffsets[i]);
                        }
                    }
                }
                // emptys the lists memory not needed
                inputStateBuffer.TrimExcess();
                outputStateBuffer.TrimExcess();
                m_inputStates = inputStateBuffer;
                m_outputStates = outputStateBuffer;
                // The zone size is recorded even when the lists came out empty, so a repeat call
                // with the same size does not rebuild them.
                m_zoneSize = zoneSize;
            }
        }

        /// <summary>
        /// This is used by the interpolator for the fast
        /// results necessary to start instrument operational.
        /// It generates coeff data for the currently selected
        /// set of states in the cal table,not all of the local
        /// oscillator combinations.
        /// </summary>
        /// <param name="stepCalFilterTable">Source coefficient data for interpolation. This is from the
        /// dedicated system path request.</param>
        public virtual void Interpolate(Agilent.CommonBaseband.HWControl.StepCalComplexResult[] stepCalFilterTable)
        {
			// With NoEval, Fs, bw and fc are not used. Ratios are written into the table for every
			// output state except the worst error state.
			EvaluateRatios(stepCalFilterTable, 0, 0, 0, EvalType.NoEval);
        }

         /// <summary>
        /// This is used to create filter coefficients. It is used during initialization
        /// in the factory line and post-build verification software and in developer
        /// sweeps which are run inside of the manufacturing calibration grid.
        /// </summary>
        /// <param name="stepCalFilterTable">Source coefficient data for interpolation. This is from the
        /// dedicated system path request.</param>
		/// <param name="Fs">Sampling frequency.</param>
		/// <returns>Absolute max error of interpolator (magnitude error).</returns>
        public virtual double CreateCoeffs(Agilent.CommonBaseband.HWControl.StepCalComplexResult[] stepCalFilterTable, double Fs)
        {
            // these coefficients used for evaluation of magnitude error
            // interpolated non-ratio coefficients match the responses with these
			m_maxError = EvaluateRatios(stepCalFilterTable, Fs, m_bw, m_fc, EvalType.FullEval);

            // save off calculated max error and into cal table
            BasicCalFile calTable = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile(m_calTable) as BasicCalFile;
            // save off the input state causing the worst error in model.
            calTable[RatioHeaderOffset.WorseErrorZone + m_tableOffset] = m_worseErrorZone;
            calTable[RatioHeaderOffset.WorseErrorOffset + m_tableOffset] = m_worseErrorOffset;
            // save off maximum error value found.
            calTable[RatioHeaderOffset.MaxError + m_tableOffset] = m_maxError;
            return m_maxError;
        }

        /// <summary>
        /// Used for evalation of  interpolated coeffs. No actual modifications. Used
        /// for verificaiton and border testing.
        ///
        /// This is used by the interpolator for the fast
        /// results necessary to start instrument operational.
        /// It generates coeff data for the currently selected
        /// set of states in the cal table,not all of the local
        /// oscillator combinations.
        /// </summary>
        /// <param name="stepCalFilterTable">Source coefficient data for interpolation. This is from the
        /// dedicated system path request.</param>
		/// <param name="Fs">Sampling frequency.</param>
		/// <returns>Absolute max error of interpolator (magnitude error) for these states.</returns>
        public virtual double CheckTestStates(Agilent.CommonBaseband.HWControl.StepCalComplexResult[] stepCalFilterTable, double Fs)
        {
			// TestEval measures error only for the worst error state, so the result is 0 when that
			// state is -1 or has no pair.
			return EvaluateRatios(stepCalFilterTable, Fs, m_bw, m_fc, EvalType.TestEval);
        }

        /// <summary>
		/// Evaluates ratios in filter and interpolate non-ratio coeffs
		/// </summary>
		/// <param name="stepCalFilterTable">Table of stepcal buffers</param>
		/// <param name="Fs">Sampling frequency</param>
		/// <param name="bw">Bandwidth to evaluate</param>
		/// <param name="fc">Center frequency to evaluate</param>
		/// <returns>Magnitude error if checking error</returns>
		private double EvaluateRatios(Agilent.CommonBaseband.HWControl.StepCalComplexResult[] stepCalFilterTable, double Fs, double bw, double fc, EvalType evaluate)
        {
            // these coefficients used to build up the ratio coeffs.
            Agilent.SA.BackusDsp.DspVector referenceFFT = FilterInterpolatorHelper.GetFFT(stepCalFilterTable[m_referenceState].Coefficients);
            Agilent.SA.BackusDsp.DspVector measureFFT = FilterInterpolatorHelper.GetFFT(stepCalFilterTable[m_measureState].Coefficients);
           
			double maxError = 0.0;

			int numOutput = m_inputStates.Count;

			// The input list and the output list are the same length. Entry i of the output list
			// is derived from entry i of the input list.
			for (int i = 0; i < numOutput; i++)
			{
				int outputState = m_outputStates[i];

				// if we aren't evaluating worst error
				// and this is worst error state, skip it
				if ((evaluate != EvalType.NoEval) || (outputState != m_worseErrorState))
				{
					// if we aren't only testing, or if this is the worst error state,
					// create an interpolated coefficient set.
					if (evaluate != EvalType.TestEval || outputState == m_worseErrorState)
					{
						StepCalComplexResult calData = stepCalFilterTable[m_inputStates[i]];
						Agilent.CommonBaseband.DspLib.Complex[] input = calData.Coefficients;
						Agilent.SA.BackusDsp.DspVector inputFFT = FilterInterpolatorHelper.GetFFT(input);

						// Take out the modeled data
						int numPoints = inputFFT.Points;
						for (int iPoint = 0; iPoint < numPoints; iPoint++)
						{
                            // The FFT data is interleaved as real then imaginary, so point n uses
                            // doubles 2n and 2n + 1.
                            int i2 = iPoint << 1;
                            Agilent.CommonBaseband.DspLib.Complex referenceComplex = new Agilent.CommonBaseband.DspLib.Complex(referenceFFT.ArraySegmentDouble[i2], referenceFFT.ArraySegmentDouble[i2 + 1]);
                            // Where the reference is near zero, the input bin is left as it is
                            // rather than divided by a tiny value.
                            if (referenceComplex.Mag() > 1e-7)
                            {
                                Agilent.CommonBaseband.DspLib.Complex inputComplex = new Agilent.CommonBaseband.DspLib.Complex(inputFFT.ArraySegmentDouble[i2], inputFFT.ArraySegmentDouble[i2 + 1]);
                                Agilent.CommonBaseband.DspLib.Complex measureComplex = new Agilent.CommonBaseband.DspLib.Complex(measureFFT.ArraySegmentDouble[i2], measureFFT.ArraySegmentDouble[i2 + 1]);
                                // Each bin gets input * measure / reference, so the input state is
                                // moved by the measured change between the reference and measure
                                // states.
                                inputComplex = (inputComplex * measureComplex) / referenceComplex;
                                inputFFT.ArraySegmentDouble[i2] = inputComplex.re;
                                inputFFT.ArraySegmentDouble[i2 + 1] = inputComplex.im;
                            }
						}

						if (evaluate != EvalType.NoEval)
						{
							// Evaluate max error and store away if its bigger and is a new max error
							double error = FilterInterpolatorHelper.GetMagnitudeError(FilterInterpolatorHelper.GetFFT(stepCalFilterTable[outputState].Coefficients),
								inputFFT, Fs, bw, fc);
							if (error > maxError)
							{
								maxError = error;
								// When the state is dynamic, the worst error tracks the largest
								// error found. DivRem splits it back into zone and offset. For
								// example, state 19 with zone size 8 gives zone 2 and offset 3.
								if (m_dynamicErrorState)
								{
									m_worseErrorState = outputState;
									m_worseErrorZone = Math.DivRem(m_worseErrorState, m_zoneSize, out m_worseErrorOffset);
								}
							}
						}
						else
						{
							// The corrected response replaces the output state's entry. The
							// input's step magnitude and delay are kept. Because this happens in
							// place, an output state that is also a later input feeds its new data
							// forward.
							input = FilterInterpolatorHelper.GetIFFT(inputFFT);
							stepCalFilterTable[outputState] =
								new Agilent.CommonBaseband.HWControl.StepCalComplexResult(input, calData.StepMagnitude, calData.Delay);
						}
					}
				}
			}
			return maxError;
		}
    }
}
