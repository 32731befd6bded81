/*
 * Predicts the complex filter coefficients of some output states as fixed complex-weighted sums of
 * the coefficients of input states, and fits those weights from measurements. States are stored as
 * zone and offset pairs and become absolute indices only in SetZoneSize, which the other methods
 * depend on having run. The constructor reads one data block from the cal file at the offset
 * passed by ref and leaves that offset just past the block; WriteCalFile writes the same layout
 * back at the same place. CreateCoeffs solves a real linear system per output state and tracks the
 * worst-fitting output, which CheckTestStates later compares with its measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.CommonBaseband.HWControl;
using Mapack;
using Agilent.CommonBaseband.DspLib;
using Agilent.SA.BackusDsp;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class FilterLinearInterpolator: IFilterInterpolator
    {
        /// <summary>
        /// Offsets from the start of the block: eight values and five unused slots, followed by the
        /// input zones, input offsets, output zones and output offsets, each list as long as its
        /// count.
        /// </summary>
        private class LinearHeaderOffset
        {
            public const int NumberOfInputStates                = 0;
            public const int NumberOfOutputStates               = 1;
            public const int WorseErrorZone                     = 2;
            public const int WorseErrorOffset                   = 3;
            public const int MaxError                           = 4;
            public const int Fc                                 = 5;
            public const int Bw                                 = 6;
            public const int DyamicErrorState                   = 7;
            public const int Reserved1                          = 8;
            public const int Reserved2                          = 9;
            public const int Reserved3                          = 10;     
            public const int Reserved4                          = 11;     
            public const int Reserved5                          = 12;     
            public const int FirstInputState                    = 13;
        }
        /// <summary>
        /// Each weight row starts with three unused slots before its re/im pairs, one pair per
        /// input state.
        /// </summary>
        private class CoeffHeaderOffset
        {
            public const int Reserved1                          = 0;
            public const int Reserved2                          = 1;
            public const int Reserved3                          = 2;
            public const int FirstCoeff                         = 3;
        }

        string                                  m_calTable;
        int                                     m_tableOffset;
        double                                  m_maxError;
        int                                     m_worseErrorZone;
        int                                     m_worseErrorOffset;
        int                                     m_worseErrorState;
        List<int>                               m_inputZones;
        List<int>                               m_inputOffsets;
        List<int>                               m_inputStates;
        List<int>                               m_outputZones;
        List<int>                               m_outputOffsets;
        List<int>                               m_outputStates;
        /// <summary>
        /// One weight per output row and input column; rows follow the stored output order,
        /// including outputs that are later skipped because their offset does not fit the zone.
        /// </summary>
        Complex[,]                              m_interpTable;
        double                                  m_fc;
        double                                  m_bw;
        /// <summary>
        /// When set, CreateCoeffs moves the worst-error state to whichever output fits worst.
        /// </summary>
        bool                                    m_dynamicErrorState;
        int                                     m_zoneSize;

        /// <summary>
        /// Real form of the complex fit, two rows per frequency point and two columns per input
        /// state; Y holds the target response in the same interleaved form.
        /// </summary>
        Matrix A;
        Matrix Y;
        /// <summary>
        /// The ref index is the caller's running offset and ends just past this block. With 2
        /// inputs and 3 outputs the block is 13 + 2*2 + 2*3 + 3*(3 + 2*2) = 44 values long.
        /// </summary>
        public FilterLinearInterpolator( string CalFile, ref int index)
        {
            m_calTable = CalFile;
            m_tableOffset = index;
            BasicCalFile filterTableCalFile = AlignDataFactory.Instance.GetCalFile(m_calTable) as BasicCalFile;

            int numInputStates = (int)filterTableCalFile[index];
            int numOutputStates = (int)filterTableCalFile[LinearHeaderOffset.NumberOfOutputStates + index];
            m_worseErrorZone = (int)filterTableCalFile[LinearHeaderOffset.WorseErrorZone + index];
            m_worseErrorOffset = (int)filterTableCalFile[LinearHeaderOffset.WorseErrorOffset + index];
            m_maxError = filterTableCalFile[LinearHeaderOffset.MaxError + index];
            m_fc = filterTableCalFile[LinearHeaderOffset.Fc + index];
            m_bw = filterTableCalFile[LinearHeaderOffset.Bw + index];
            // Only an exact 1.0 enables the dynamic worst-error state, matching the 1 or 0 that
            // WriteCalFile stores.
            m_dynamicErrorState = filterTableCalFile[LinearHeaderOffset.DyamicErrorState + index] == 1.0;

            m_inputZones = new List<int>(numInputStates);
            m_inputOffsets = new List<int>(numInputStates);

            m_outputZones = new List<int>(numOutputStates);
            m_outputOffsets = new List<int>(numOutputStates);

            // Eight fields plus five reserved slots.
            index += LinearHeaderOffset.FirstInputState;

            for (int i = 0; i < numInputStates; i++)
            {
                m_inputZones.Add((int)filterTableCalFile[index++]);
            }
            for (int i = 0; i < numInputStates; i++)
            {
                m_inputOffsets.Add((int)filterTableCalFile[index++]);
            }
            for (int i = 0; i < numOutputStates; i++)
            {
                m_outputZones.Add((int)filterTableCalFile[index++]);
            }
            for (int i = 0; i < numOutputStates; i++)
            {
                m_outputOffsets.Add((int)filterTableCalFile[index++]);
            }

            m_interpTable = new Complex[numOutputStates, numInputStates];
            for (int j = 0; j < numOutputStates; j++)
            {
                // reserved
                index += CoeffHeaderOffset.FirstCoeff;
                for (int i = 0; i < numInputStates; i++)
                {
                    double re = filterTableCalFile[index++];
                    double im = filterTableCalFile[index++];

                    m_interpTable[j, i] = new Complex(re, im);
                }
            }
        }
        /// <summary>
        /// Copy of the outputs without the worst-error state, so that state is left to be measured;
        /// Remove changes nothing when the state is -1 or absent.
        /// </summary>
        public virtual List<int> GetOutputStates()
        {
            List<int> retStates = new List<int>(m_outputStates);

            retStates.Remove(m_worseErrorState);
            return retStates;
        }
        /// <summary>
        /// Outputs first, then inputs; the manager fits only when all of them have been measured.
        /// </summary>
        public virtual List<int> GetCoeffGenStates()
        {
            List<int> calSetStates = new List<int>();

            calSetStates.AddRange(m_outputStates);
            calSetStates.AddRange(m_inputStates);
            return calSetStates;
        }
        
        public virtual double GetModelError()
        {
            return m_maxError;
        }
        public virtual int GetWorstErrorState()
        {
            return m_worseErrorState;
        }
        /// <summary>
        /// Rebuilds the absolute state lists only when the zone size changes or the lists do not
        /// exist yet. A state is zone * zoneSize + offset: with zone size 16, zone 2 and offset 5
        /// give 37. Outputs whose offset does not fit the zone are left out, and if any input
        /// offset exceeds the zone size both lists come out empty, so the other methods do nothing
        /// with this interpolator.
        /// </summary>
        public virtual void SetZoneSize(int zoneSize)
        {
            if (zoneSize != m_zoneSize || m_inputStates == null || m_outputStates == null)
            {
                // -1 marks a worst-error offset that does not fit this zone size, which makes
                // CheckTestStates skip the check.
                m_worseErrorState = ((m_worseErrorOffset < zoneSize)?(zoneSize*m_worseErrorZone+m_worseErrorOffset):-1);

                List<int> inputStates = new List<int>(m_inputZones.Count);
                List<int> outputStates = new List<int>(m_outputZones.Count);

                int inputTableSize = m_inputZones.Count;

                for( int i=0; i < inputTableSize; i++)
                {

                    if (m_inputOffsets[i] <= zoneSize)
                    {
                        inputStates.Add(m_inputZones[i] * zoneSize + m_inputOffsets[i]);
                    }
                    else
                    {
                        inputStates.Clear();
                        break;
                    }
                }
                
                if (inputStates.Count == inputTableSize)
                {
                    inputTableSize = m_outputZones.Count;
                    for (int i = 0; i < inputTableSize; i++)
                    {
                        if (m_outputOffsets[i] < zoneSize)
                        {
                            outputStates.Add(m_outputZones[i] * zoneSize + m_outputOffsets[i]);
                        }
                    }
                }
                inputStates.TrimExcess();
                outputStates.TrimExcess();
                m_inputStates = inputStates;
                m_outputStates = outputStates;
                m_zoneSize = zoneSize;
            }
        }
        /// <summary>
        /// Overwrites each fitting output state, other than the worst-error one, with the weighted
        /// sum of the input states; the new entry takes its step magnitude and delay from the first
        /// input state.
        /// </summary>
        public virtual void Interpolate(StepCalComplexResult[] stepCalFilterTable)
        {
            if (m_inputStates.Count == 0)
            {
                return;
            }
            // The output length follows the first input state; Evaluate reads that many
            // coefficients from every input state.
            int odd = stepCalFilterTable[m_inputStates[0]].Coefficients.Length;

            for (int i = 0; i < m_outputOffsets.Count; i++)
            {
                int outputState = m_zoneSize * m_outputZones[i] + m_outputOffsets[i];
                if (m_worseErrorState != outputState && m_outputOffsets[i] < m_zoneSize)
                {
                    Complex[] output = new Complex[odd];

                    Evaluate(stepCalFilterTable, i, output);
                    stepCalFilterTable[outputState] = new StepCalComplexResult(output, stepCalFilterTable[m_inputStates[0]].StepMagnitude, stepCalFilterTable[m_inputStates[0]].Delay);
                }
            }
        }
        /// <summary>
        /// With no inputs or no outputs it returns the stored error and writes nothing.
        /// </summary>
        public virtual double CreateCoeffs(StepCalComplexResult[] stepCalFilterTable, double Fs)
        {
            if(m_inputStates.Count == 0 || m_outputStates.Count == 0)
            {
                return m_maxError;
            }
            DspVector inputStateFreqVector = FilterInterpolatorHelper.GetFrequencyVector(stepCalFilterTable[m_inputStates[0]].Coefficients, Fs, m_bw, m_fc);
            int inputFreqPoints = inputStateFreqVector.Points;
            int inputStateSize = m_inputZones.Count;
            int outputStateSize = m_outputZones.Count;

            if (A == null || A.Rows != 2* inputFreqPoints || A.Columns != 2*outputStateSize)
            {
                A = new Matrix(2 * inputFreqPoints, 2 * inputStateSize);
            }

            if (Y == null || Y.Rows != 2 * inputFreqPoints)
            {
                Y = new Matrix(2 * inputFreqPoints, 1);
            }

            // Each complex product h·w is written as the real block [re -im; im re] times [w.re;
            // w.im], so solving the real system yields the complex weights; the vector's doubles
            // are interleaved as re, im per point.
            for (int j = 0; j < inputStateSize; j++)
            {
                if (j > 0) 
                {
                    inputStateFreqVector = FilterInterpolatorHelper.GetFrequencyVector(stepCalFilterTable[m_inputStates[j]].Coefficients, Fs, m_bw, m_fc);;
                }
                for (int i = 0; i < inputFreqPoints; i++)
                {
                    int iReal = i << 1;
                    int jReal = j << 1;
                    
                    A[iReal, jReal] = inputStateFreqVector.ArraySegmentDouble[iReal];
                    A[iReal, jReal + 1] = -inputStateFreqVector.ArraySegmentDouble[iReal + 1];
                    A[iReal + 1, jReal] = inputStateFreqVector.ArraySegmentDouble[iReal + 1];
                    A[iReal + 1, jReal + 1] = inputStateFreqVector.ArraySegmentDouble[iReal];
                }
            }
            
            Complex[] fitterResponse = new Complex[stepCalFilterTable[m_inputStates[0]].Coefficients.Length];

            m_maxError = 0.0;
            // j indexes the stored output rows, skipping outputs whose offset does not fit the
            // zone, so it matches the table row.
            for (int j = 0; j < m_outputOffsets.Count; j++)
            {
                if (m_outputOffsets[j] >= m_zoneSize)
                {
                    continue;
                }
                int i = m_zoneSize * m_outputZones[j] + m_outputOffsets[j];

                DspVector outputFilterResponse = FilterInterpolatorHelper.GetFrequencyVector(stepCalFilterTable[i].Coefficients, Fs, m_bw, m_fc);
                for (int k = 0; k < 2 * inputFreqPoints; k++)
                {
                    Y[k, 0] = outputFilterResponse.ArraySegmentDouble[k];
                }

                // Yields one weight pair per input state, in column order; Mapack's Solve gives a
                // least-squares solution when A has more rows than columns.
                Matrix X = A.Solve(Y);
                int index = 0;

                for (int k = 0; k < inputStateSize; k++)
                {
                    double re = X[index++, 0];
                    double im = X[index++, 0];

                    m_interpTable[j, k] = new Complex(re, im);
                }

                // The new weights are checked at once: their evaluated output is compared, through
                // the helper's magnitude error, with the measured response of the same state.
                Evaluate(stepCalFilterTable, j, fitterResponse);

                DspVector fitterFilterResponse = FilterInterpolatorHelper.GetFrequencyVector(fitterResponse, Fs, m_bw, m_fc);
                double magError = FilterInterpolatorHelper.GetMagError(outputFilterResponse, fitterFilterResponse);

                if (magError > m_maxError)
                {
                    m_maxError = magError;
                    if(m_dynamicErrorState)
                    {
                        m_worseErrorState = i;
                        // For example, state 37 with zone size 16 gives zone 2 and offset 5, which
                        // WriteCalFile then stores.
                        m_worseErrorZone = Math.DivRem(m_worseErrorState, m_zoneSize, out m_worseErrorOffset);
                    }
                }
            }
            // Writes the new weights, error and worst-error position into the block; the manager
            // calls Update afterwards.
            WriteCalFile();
            return m_maxError;
        }
        /// <summary>
        /// Measures how well the current weights predict the worst-error state, which
        /// GetOutputStates keeps out of the predicted set so that it gets measured. Returns 0 when
        /// there is no such state or either state list is empty.
        /// </summary>
        public virtual double CheckTestStates(StepCalComplexResult[] stepCalFilterTable, double Fs)
        {
            double magError = 0.0;

            if (m_worseErrorState >= 0 && m_inputStates.Count > 0 && m_outputStates.Count > 0)
            {
                Complex[] fitterResponse = new Complex[stepCalFilterTable[m_worseErrorState].Coefficients.Length];

                // j is the stored output row of the worst state, skipping outputs whose offset
                // does not fit the zone, as in CreateCoeffs.
                int j = 0;
                while (j < m_outputOffsets.Count && (m_outputOffsets[j] >= m_zoneSize || m_zoneSize * m_outputZones[j] + m_outputOffsets[j] != m_worseErrorState))
                {
                    j++;
                }

                Evaluate(stepCalFilterTable, j, fitterResponse); 

                DspVector outputFilterResponse = FilterInterpolatorHelper.GetFrequencyVector(stepCalFilterTable[m_worseErrorState].Coefficients, Fs, m_bw, m_fc);
                DspVector fitterFilterResponse = FilterInterpolatorHelper.GetFrequencyVector(fitterResponse, Fs, m_bw, m_fc);

                magError = FilterInterpolatorHelper.GetMagError(outputFilterResponse, fitterFilterResponse);
            }

            return magError;
        }
        /// <summary>
        /// Each tap j is the sum over input states of that input's tap j times its weight; with two
        /// inputs weighted 0.5 and 0.5, every tap is their average.
        /// </summary>
        private void Evaluate(StepCalComplexResult[] stepCalFilterTable, int outputIndex, Complex[] output)
        {
            Array.Clear(output, 0, output.Length);
            for (int j = 0; j < output.Length; j++)
            {
                for (int i = 0; i < m_inputStates.Count; i++)
                {
                    output[j] += stepCalFilterTable[m_inputStates[i]].Coefficients[j]*m_interpTable[outputIndex,i];
                }
            }
        }
        /// <summary>
        /// Follows the constructor's read order exactly, so the next load sees the same state
        /// lists, weights and worst-error position; the unused slots are filled with -1.
        /// </summary>
        private void WriteCalFile()
        {
            BasicCalFile filterTableCalFile = AlignDataFactory.Instance.GetCalFile(m_calTable) as BasicCalFile;

            int x = m_tableOffset;

            filterTableCalFile[x++] = m_inputZones.Count;
            filterTableCalFile[x++] = m_outputZones.Count;
            filterTableCalFile[x++] = m_worseErrorZone;
            filterTableCalFile[x++] = m_worseErrorOffset;
            filterTableCalFile[x++] = m_maxError;
            filterTableCalFile[x++] = m_fc;
            filterTableCalFile[x++] = m_bw;
            filterTableCalFile[x++] = (m_dynamicErrorState?1:0);

            // skip reserved data
            filterTableCalFile[x++] = -1.0;
            filterTableCalFile[x++] = -1.0;
            filterTableCalFile[x++] = -1.0;
            filterTableCalFile[x++] = -1.0;
            filterTableCalFile[x++] = -1.0;
            int inputTableSize = m_inputZones.Count;
            int outputTableSize = m_outputZones.Count;

            for (int i = 0; i < inputTableSize; i++)
            {
                filterTableCalFile[x++] = m_inputZones[i];
            }
            for (int i = 0; i < inputTableSize; i++)
            {
                filterTableCalFile[x++] = m_inputOffsets[i];
            }
            for (int i = 0; i < outputTableSize; i++)
            {
                filterTableCalFile[x++] = m_outputZones[i];
            }
            for (int i = 0; i < outputTableSize; i++)
            {
                filterTableCalFile[x++] = m_outputOffsets[i];
            }

            for(int j=0; j < outputTableSize; j++)
            {
                // skip reserved data
                filterTableCalFile[x++] = -1.0;
                filterTableCalFile[x++] = -1.0;
                filterTableCalFile[x++] = -1.0;

                for (int i = 0; i < inputTableSize; i++)
                {
                    double re = m_interpTable[j,i].re;
                    double im = m_interpTable[j,i].im;

                    filterTableCalFile[x++] = re;
                    filterTableCalFile[x++] = im;
                }
            }
        }
    }
}
